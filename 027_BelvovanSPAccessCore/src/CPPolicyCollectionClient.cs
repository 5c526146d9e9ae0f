/*
 * Implements IxcCPPolicyCollection for the client-side access path without supporting any of it:
 * every member throws NotSupportedException, including the native SPPolicyCollection accessor,
 * Add, AnonymousPolicy and both enumerators.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Belvovan.SPAccessCore
{
   public class CPPolicyCollectionClient: IxcCPPolicyCollection
    {
       #region WinCore Specific

       public SPPolicyCollection policyCollection
       {
           get
           {
               throw new System.NotSupportedException();
           }
           set
           {
               throw new System.NotSupportedException();
           }
       }

       #endregion

       #region Ixc Members

       public void Add(string userName, string displayName)
       {
           throw new System.NotSupportedException();
       }

       public SPAnonymousPolicy AnonymousPolicy
       {
           get { throw new System.NotSupportedException(); }
       }

       /// <summary>
       /// This is not an iterator, so the call itself throws, and a foreach over the collection
       /// fails before any policy is read.
       /// </summary>
       public IEnumerator<IxcCPPolicy> GetEnumerator()
       {
           throw new System.NotSupportedException();
       }

       IEnumerator IEnumerable.GetEnumerator()
       {
           throw new System.NotSupportedException();
       }

       #endregion

   
   
   }
}
