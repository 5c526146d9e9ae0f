// Stand-in for Microsoft.SharePoint.SPRoleDefinitionBindingCollection: the permission levels given
// in a role assignment.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPRoleDefinitionBindingCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> bindings = new List<SPRoleDefinition>();

        public int Count { get { return bindings.Count; } }
        public SPRoleDefinition this[int index] { get { return bindings[index]; } }

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!bindings.Exists(b => b.Id == roleDefinition.Id)) bindings.Add(roleDefinition);
        }

        public void Remove(SPRoleDefinition roleDefinition)
        {
            bindings.RemoveAll(b => b.Id == roleDefinition.Id);
        }

        public void RemoveAll()
        {
            bindings.Clear();
        }

        public bool Contains(SPRoleDefinition roleDefinition)
        {
            return bindings.Exists(b => b.Id == roleDefinition.Id);
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return bindings.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
