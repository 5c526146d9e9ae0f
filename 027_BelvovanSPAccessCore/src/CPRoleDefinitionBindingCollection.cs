/*
 * Wraps the role definitions bound to a role assignment, turning each SPRoleDefinition into a
 * CPRoleDefinition when read and unwrapping CPRoleDefinition arguments when adding or removing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    public class CPRoleDefinitionBindingCollection : IxcRoleDefinitionBindingCollection
    {
        private SPRoleDefinitionBindingCollection spRoleDefinitionBindingCollection;

        public CPRoleDefinitionBindingCollection(SPRoleDefinitionBindingCollection spRoleDefinitionBindingCollection)
        {
            this.spRoleDefinitionBindingCollection = spRoleDefinitionBindingCollection;
        }

        /// <summary>
        /// Each read makes a new CPRoleDefinition wrapper, so wrappers from two reads are distinct
        /// objects but compare equal by name and type.
        /// </summary>
        public IxcRoleDefinition this[int index]
        {
            get
            {
                return new CPRoleDefinition(spRoleDefinitionBindingCollection[index]);
            }
        }

        /// <summary>
        /// Only CPRoleDefinition arguments have any effect; other implementations are ignored. A
        /// definition already in the collection is not added again, and a null wrapped collection
        /// makes the call do nothing.
        /// </summary>
        public void Add(IxcRoleDefinition roleDefinition)
        {
            CPRoleDefinition cPRoleDefinition = roleDefinition as CPRoleDefinition;
            if (cPRoleDefinition != null)
            {
                SPRoleDefinition spRoleDefinition = cPRoleDefinition.GetSharePointObject();
                if (spRoleDefinitionBindingCollection != null && !spRoleDefinitionBindingCollection.Contains(spRoleDefinition))
                {
                    spRoleDefinitionBindingCollection.Add(spRoleDefinition);
                }
            }
        }

        public void RemoveAll()
        {
            spRoleDefinitionBindingCollection.RemoveAll();
        }

        public IEnumerator<IxcRoleDefinition> GetEnumerator()
        {
            foreach (SPRoleDefinition spRoleDef in spRoleDefinitionBindingCollection)
            {
                yield return new CPRoleDefinition(spRoleDef);
            }
        }

        /// <summary>
        /// The non-generic enumerator reuses the generic iterator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<IxcRoleDefinition>)this).GetEnumerator();
        }

        /// <summary>
        /// Non-CPRoleDefinition arguments are ignored, as in Add.
        /// </summary>
        public void Remove(IxcRoleDefinition roleDefinition)
        {
            CPRoleDefinition cPRoleDefinition = roleDefinition as CPRoleDefinition;
            if (cPRoleDefinition != null)
            {
                SPRoleDefinition spRoleDefinition = cPRoleDefinition.GetSharePointObject();
                spRoleDefinitionBindingCollection.Remove(spRoleDefinition);
            }
        }
    }
}
