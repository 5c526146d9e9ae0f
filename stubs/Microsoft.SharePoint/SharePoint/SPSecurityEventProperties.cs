// Stand-in for Microsoft.SharePoint.SPSecurityEventProperties: what a security event receiver is
// given (groups, group members, role definitions and assignments, inheritance).
using System;

namespace Microsoft.SharePoint
{
    public class SPSecurityEventProperties : SPEventPropertiesBase
    {
        internal SPSecurityEventProperties(SPEventReceiverType eventType, SPWeb web, SPObjectType objectType, string scopeUrl, int groupId)
            : base(eventType, web.Site.ID)
        {
            Web = web;
            ObjectType = objectType;
            ScopeUrl = scopeUrl;
            GroupId = groupId;
            SPUser user = web.CurrentUser;
            UserLoginName = user == null ? "" : user.LoginName;
            UserDisplayName = user == null ? "" : user.Name;
        }

        public SPWeb Web { get; private set; }
        public Guid WebId { get { return Web.ID; } }
        public string WebFullUrl { get { return Web.Url; } }
        public SPObjectType ObjectType { get; private set; }
        public string ScopeUrl { get; private set; }
        public int GroupId { get; private set; }
        public string UserLoginName { get; private set; }
        public string UserDisplayName { get; private set; }
    }
}
