// Stands in for Microsoft.SharePoint.Client.RoleDefinitionBindingCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<RoleDefinition> local = new List<RoleDefinition>();
        protected RoleDefinitionBindingCollection() { }
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context) { }
        internal IEnumerable<RoleDefinition> Local { get { return local; } }
        public void Add(RoleDefinition roleDefinition)
        {
            local.Add(roleDefinition);
            Added(roleDefinition);
            if (Bound)
                Queue(() => FarmRoles.AddBinding(Server, roleDefinition.Server));
        }
        public void Remove(RoleDefinition roleDefinition)
        {
            local.Remove(roleDefinition);
            Removed(roleDefinition);
            if (Bound)
                Queue(() => FarmRoles.RemoveBinding(Server, roleDefinition.Server));
        }
        public void RemoveAll()
        {
            local.Clear();
            if (Bound)
                Queue(() => FarmRoles.RemoveAllBindings(Server));
        }
    }
}
