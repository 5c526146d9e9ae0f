// Stand-in for Microsoft.SharePoint.SPItemEventProperties: what an item event receiver is given.
using System;

namespace Microsoft.SharePoint
{
    public class SPItemEventProperties : SPEventPropertiesBase
    {
        private readonly SPItemEventDataCollection afterProperties = new SPItemEventDataCollection();
        private readonly SPItemEventDataCollection beforeProperties = new SPItemEventDataCollection();

        internal SPItemEventProperties(SPEventReceiverType eventType, SPList list, SPListItem listItem, int listItemId)
            : base(eventType, list.ParentWeb.Site.ID)
        {
            List = list;
            ListItem = listItem;
            ListItemId = listItemId;
            SPUser user = list.ParentWeb.CurrentUser;
            UserLoginName = user == null ? "" : user.LoginName;
            UserDisplayName = user == null ? "" : user.Name;
        }

        public SPList List { get; private set; }
        public SPListItem ListItem { get; private set; }
        public int ListItemId { get; private set; }
        public Guid ListId { get { return List.ID; } }
        public string ListTitle { get { return List.Title; } }
        public SPWeb Web { get { return List.ParentWeb; } }
        public Guid WebId { get { return Web.ID; } }
        public string WebUrl { get { return Web.Url; } }
        public string RelativeWebUrl { get { return Web.ServerRelativeUrl; } }
        public string UserLoginName { get; private set; }
        public string UserDisplayName { get; private set; }
        public SPItemEventDataCollection AfterProperties { get { return afterProperties; } }
        public SPItemEventDataCollection BeforeProperties { get { return beforeProperties; } }
        public string AfterUrl { get; internal set; }
        public string BeforeUrl { get; internal set; }
    }
}
