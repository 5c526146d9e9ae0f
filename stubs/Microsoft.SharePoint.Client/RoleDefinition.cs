// Stands in for Microsoft.SharePoint.Client.RoleDefinition of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinition : ClientObject
    {
        public int Id { get { return Get<int>(); } }
        public string Name { get { return Get<string>(); } set { Set(value); } }
        public string Description { get { return Get<string>(); } set { Set(value); } }
        public bool Hidden { get { return Get<bool>(); } }
        public int Order { get { return Get<int>(); } }
        [ServerName("Type")]
        public RoleType RoleTypeKind { get { return Get<RoleType>(); } }
        public BasePermissions BasePermissions { get { return Get<BasePermissions>(); } set { Set(value); } }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(ServerValues.Read(Server, "ParentWeb") is object web ? ServerValues.Read(web, "RoleDefinitions") : null, "Delete", ServerValues.Read(Server, "Name"))); }
    }
}
