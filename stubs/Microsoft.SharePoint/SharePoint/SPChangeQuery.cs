// Stand-in for Microsoft.SharePoint.SPChangeQuery: which changes a change-log query returns (kinds of change, kinds of object)
// and between which tokens.
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeQuery
    {
        public SPChangeQuery(bool allChangeObjectTypes, bool allChangeTypes)
        {
            Add = allChangeTypes;
            Update = allChangeTypes;
            Delete = allChangeTypes;
            Rename = allChangeTypes;
            Move = allChangeTypes;
            Restore = allChangeTypes;
            Unknown = allChangeTypes;
            GroupMembershipAdd = allChangeTypes;
            GroupMembershipDelete = allChangeTypes;
            RoleAssignmentAdd = allChangeTypes;
            RoleAssignmentDelete = allChangeTypes;
            RoleDefinitionAdd = allChangeTypes;
            RoleDefinitionDelete = allChangeTypes;
            RoleDefinitionUpdate = allChangeTypes;
            SystemUpdate = allChangeTypes;
            Navigation = allChangeTypes;
            ContentTypeAdd = allChangeTypes;
            ContentTypeDelete = allChangeTypes;
            Item = allChangeObjectTypes;
            List = allChangeObjectTypes;
            Web = allChangeObjectTypes;
            Site = allChangeObjectTypes;
            File = allChangeObjectTypes;
            Folder = allChangeObjectTypes;
            Alert = allChangeObjectTypes;
            User = allChangeObjectTypes;
            Group = allChangeObjectTypes;
            ContentType = allChangeObjectTypes;
            Field = allChangeObjectTypes;
            SecurityPolicy = allChangeObjectTypes;
            View = allChangeObjectTypes;
        }

        public bool Add { get; set; }
        public bool Update { get; set; }
        public bool Delete { get; set; }
        public bool Rename { get; set; }
        public bool Move { get; set; }
        public bool Restore { get; set; }
        public bool Unknown { get; set; }
        public bool GroupMembershipAdd { get; set; }
        public bool GroupMembershipDelete { get; set; }
        public bool RoleAssignmentAdd { get; set; }
        public bool RoleAssignmentDelete { get; set; }
        public bool RoleDefinitionAdd { get; set; }
        public bool RoleDefinitionDelete { get; set; }
        public bool RoleDefinitionUpdate { get; set; }
        public bool SystemUpdate { get; set; }
        public bool Navigation { get; set; }
        public bool ContentTypeAdd { get; set; }
        public bool ContentTypeDelete { get; set; }
        public bool Item { get; set; }
        public bool List { get; set; }
        public bool Web { get; set; }
        public bool Site { get; set; }
        public bool File { get; set; }
        public bool Folder { get; set; }
        public bool Alert { get; set; }
        public bool User { get; set; }
        public bool Group { get; set; }
        public bool ContentType { get; set; }
        public bool Field { get; set; }
        public bool SecurityPolicy { get; set; }
        public bool View { get; set; }
        public SPChangeToken ChangeTokenStart { get; set; }
        public SPChangeToken ChangeTokenEnd { get; set; }
        public int FetchLimit { get; set; }
    }
}
