// Stand-in for Microsoft.SharePoint.SPAlert: an alert a user set on a list or item (changes are mailed to the user).
using System;

namespace Microsoft.SharePoint
{
    public class SPAlert
    {
        internal SPAlert(SPWeb web, SPUser user, SPList list, SPListItem item, string title)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            User = user;
            List = list;
            Item = item;
            Title = title;
        }

        public Guid ID { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPUser User { get; private set; }
        public int UserId { get { return User == null ? 0 : User.ID; } }
        public SPList List { get; private set; }
        public Guid ListID { get { return List == null ? Guid.Empty : List.ID; } }
        public SPListItem Item { get; private set; }
        public string Title { get; set; }

        private readonly Microsoft.SharePoint.Utilities.SPPropertyBag properties = new Microsoft.SharePoint.Utilities.SPPropertyBag();

        /// <summary>An alert on an item is an item alert; any other is on its list.</summary>
        public SPAlertType AlertType { get { return Item == null ? SPAlertType.List : SPAlertType.Item; } }

        public int ItemID { get { return Item == null ? 0 : Item.ID; } }

        /// <summary>The changes the alert is sent for; all of them until it is set.</summary>
        public SPEventType EventType { get; set; } = SPEventType.All;

        public SPAlertFrequency AlertFrequency { get; set; } = SPAlertFrequency.Immediate;

        /// <summary>The alert's own settings, by name.</summary>
        public Microsoft.SharePoint.Utilities.SPPropertyBag Properties { get { return properties; } }
    }
}
