// Stands in for Microsoft.SharePoint.Client.RoleDefinitionCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinition GetByName(string name) { return Member(roles => roles.FirstOrDefault(r => string.Equals((string)ServerValues.Read(r, "Name"), name, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("Permission level '" + name + "' cannot be found.")); }
        public RoleDefinition GetById(int id) { return Member(roles => roles.FirstOrDefault(r => Equals(ServerValues.Read(r, "Id"), id)) ?? throw new ServerException("Permission level cannot be found.")); }
        public RoleDefinition GetByType(RoleType roleType) { return Member(roles => roles.FirstOrDefault(r => string.Equals(Convert.ToString(ServerValues.Read(r, "Type")), roleType.ToString(), StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("Permission level cannot be found.")); }
    }
}
