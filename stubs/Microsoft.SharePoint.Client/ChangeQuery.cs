// Stands in for Microsoft.SharePoint.Client.ChangeQuery of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeQuery
    {
        public ChangeQuery() { }
        public ChangeQuery(bool allChangeObjectTypes, bool allChangeTypes)
        {
            if (allChangeObjectTypes)
                Item = List = Web = Site = User = Group = Field = File = Folder = View = Alert = ContentType = SecurityPolicy = Navigation = true;
            if (allChangeTypes)
                Add = Update = DeleteObject = Rename = Move = Restore = RoleAssignmentAdd = RoleAssignmentDelete = RoleDefinitionAdd = RoleDefinitionUpdate = RoleDefinitionDelete = GroupMembershipAdd = GroupMembershipDelete = SystemUpdate = true;
        }
        public bool Item { get; set; }
        public bool List { get; set; }
        public bool Web { get; set; }
        public bool Site { get; set; }
        public bool User { get; set; }
        public bool Group { get; set; }
        public bool Field { get; set; }
        public bool File { get; set; }
        public bool Folder { get; set; }
        public bool View { get; set; }
        public bool Alert { get; set; }
        public bool ContentType { get; set; }
        public bool SecurityPolicy { get; set; }
        public bool Navigation { get; set; }
        public bool Add { get; set; }
        public bool Update { get; set; }
        public bool DeleteObject { get; set; }
        public bool Rename { get; set; }
        public bool Move { get; set; }
        public bool Restore { get; set; }
        public bool RoleAssignmentAdd { get; set; }
        public bool RoleAssignmentDelete { get; set; }
        public bool RoleDefinitionAdd { get; set; }
        public bool RoleDefinitionUpdate { get; set; }
        public bool RoleDefinitionDelete { get; set; }
        public bool GroupMembershipAdd { get; set; }
        public bool GroupMembershipDelete { get; set; }
        public bool SystemUpdate { get; set; }
        public long FetchLimit { get; set; }
        public ChangeToken ChangeTokenStart { get; set; }
        public ChangeToken ChangeTokenEnd { get; set; }
    }
}
