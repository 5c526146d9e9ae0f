/*
 * Presents a client ViewFieldCollection of field names as an IxcCPViewFieldCollection. Reads,
 * counts and Exists work on the collection as already loaded. Add sends the new field to the
 * server at once. Enumeration yields the field names as strings, and the non-generic enumerator
 * goes through the same iterator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPViewFieldCollectionClient : IxcCPViewFieldCollection
    {
        private ViewFieldCollection viewFieldCollection;
        /// <summary>
        /// Taken from the collection so that both share one ClientContext.
        /// </summary>
        private ClientContext context;

        public CPViewFieldCollectionClient(ViewFieldCollection viewFieldCollection)
        {
            this.viewFieldCollection = viewFieldCollection;
            context = (ClientContext)viewFieldCollection.Context;
        }

        #region IxcCPViewFieldCollection Members

        public string this[int iIndex]
        {
            get { return viewFieldCollection[iIndex]; }
        }

        public int Count
        {
            get { return viewFieldCollection.Count; }
        }

        public void Add(IxcCPField field)
        {
            throw new NotImplementedException();
        }

        public void Add(string strField)
        {
            viewFieldCollection.Add(strField);
            // ExecuteQuery on the collection's context saves the added field before the call
            // returns.
            viewFieldCollection.Context.ExecuteQuery();
        }

        public bool Exists(string name)
        {
            // Linear scan with exact, case-sensitive string equality; it returns false for a name
            // that is absent or differs only in case.
            foreach (string f in viewFieldCollection)
            {
                if (f == name)
                {
                    return true;
                }
            }
            return false;
        }

        public void Delete(string strField)
        {
            viewFieldCollection.Remove(strField);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Routes the non-generic enumerator through the explicit generic iterator below, so
            // both yield the same strings.
            return ((System.Collections.Generic.IEnumerable<string>)this).GetEnumerator();
        }

        IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
        {
            foreach (string field in viewFieldCollection)
            {
                yield return field;
            }
        }

        #endregion
    }
}
