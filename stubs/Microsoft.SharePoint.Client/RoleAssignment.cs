// Stands in for Microsoft.SharePoint.Client.RoleAssignment of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RoleAssignment : ClientObject
    {
        public int PrincipalId { get { return Get<int>(); } }
        public Principal Member { get { return Child<Principal>("Member"); } }
        public RoleDefinitionBindingCollection RoleDefinitionBindings { get { return Child<RoleDefinitionBindingCollection>("RoleDefinitionBindings"); } }
        public void Update() { Queue(() => ServerValues.Invoke(Server, "Update")); }
        public void DeleteObject() { Queue(() => FarmRoles.DeleteAssignment(Parent.Server, Server)); }
    }
}
