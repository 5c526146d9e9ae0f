// Stand-in for Microsoft.SharePoint.SPListEventProperties: what a list event receiver is given.
using System;

namespace Microsoft.SharePoint
{
    public class SPListEventProperties : SPEventPropertiesBase
    {
        internal SPListEventProperties(SPEventReceiverType eventType, SPWeb web, SPList list, string listTitle, int templateId)
            : base(eventType, web.Site.ID)
        {
            Web = web;
            List = list;
            ListTitle = listTitle;
            TemplateId = templateId;
            SPUser user = web.CurrentUser;
            UserLoginName = user == null ? "" : user.LoginName;
            UserDisplayName = user == null ? "" : user.Name;
        }

        public SPWeb Web { get; private set; }
        public Guid WebId { get { return Web.ID; } }
        public string WebUrl { get { return Web.Url; } }
        public SPList List { get; private set; }
        public Guid ListId { get { return List != null ? List.ID : ListIdValue; } }
        public string ListTitle { get; private set; }
        public int TemplateId { get; private set; }
        public string UserLoginName { get; private set; }
        public string UserDisplayName { get; private set; }
        internal Guid ListIdValue { get; set; }
    }
}
