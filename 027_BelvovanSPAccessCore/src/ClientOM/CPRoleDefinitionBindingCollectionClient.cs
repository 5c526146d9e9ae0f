/*
 * Wraps a client role definition binding collection, so permission levels can be read, added and
 * removed as IxcRoleDefinition wrappers. Add, Remove and RemoveAll only change the binding
 * collection on the client side and never call ExecuteQuery. The caller sends the change, for
 * example by handing this object to a role assignment collection's Add, which reads
 * GetSharePointObject.
 */
using System.Collections.Generic;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPRoleDefinitionBindingCollectionClient : CPBaseObject<RoleDefinitionBindingCollection>, IxcRoleDefinitionBindingCollection
    {
        public CPRoleDefinitionBindingCollectionClient(ClientContext context, RoleDefinitionBindingCollection roleDefinitionBindingCollection)
        {
            this.roleDefinitionBindingCollection = roleDefinitionBindingCollection;
        }

        private RoleDefinitionBindingCollection roleDefinitionBindingCollection;

        public override RoleDefinitionBindingCollection GetSharePointObject()
        {
            return roleDefinitionBindingCollection;
        }

        public IxcRoleDefinition this[int index]
        {
            // A new wrapper is built on every access, so two reads of the same index give
            // different objects. Those objects still compare equal by name and type.
            get { return new CPRoleDefinitionClient(roleDefinitionBindingCollection[index]); }
        }

        public void Add(IxcRoleDefinition roleDefinition)
        {
            // Definitions that are not CPRoleDefinitionClient instances are ignored without an
            // error, both here and in Remove.
            CPRoleDefinitionClient cpRoleDefinition = roleDefinition as CPRoleDefinitionClient;
            if (cpRoleDefinition != null)
            {
                RoleDefinition sprd = cpRoleDefinition.GetRoleDefinition();
                roleDefinitionBindingCollection.Add(sprd);
            }
        }

        public void RemoveAll()
        {
            roleDefinitionBindingCollection.RemoveAll();
        }

        #region IEnumerable<IxcRoleDefinition> Members

        public IEnumerator<IxcRoleDefinition> GetEnumerator()
        {
            foreach (RoleDefinition role in roleDefinitionBindingCollection)
            {
                yield return new CPRoleDefinitionClient(role);
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator defers to the generic one, so both yield
        /// CPRoleDefinitionClient wrappers.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region IxcRoleDefinitionBindingCollection Members


        /// <summary>
        /// Returns the same object as GetSharePointObject, for callers that work through the
        /// interface.
        /// </summary>
        public RoleDefinitionBindingCollection GetBindings()
        {
            return roleDefinitionBindingCollection;
        }

        #endregion



        public void Remove(IxcRoleDefinition roleDefinition)
        {
            CPRoleDefinitionClient cpRoleDefinition = roleDefinition as CPRoleDefinitionClient;
            if (cpRoleDefinition != null)
            {
                RoleDefinition sPRoleDefinition = cpRoleDefinition.GetRoleDefinition();
                roleDefinitionBindingCollection.Remove(sPRoleDefinition);
            }
        }
    }


}
