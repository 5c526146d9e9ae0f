// Stand-in for Microsoft.SharePoint.SPAlert: a user's alert on a list or an item. An alert made
// with SPAlertCollection.Add joins the farm's alerts when Update is first called; the web and user
// collections then list it.
using System;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public class SPAlert
    {
        private SPList list;
        private SPListItem item;

        internal SPAlert(SPUser user)
        {
            ID = Guid.NewGuid();
            User = user;
            Properties = new SPPropertyBag();
            AlertType = SPAlertType.List;
            EventType = SPEventType.All;
            AlertFrequency = SPAlertFrequency.Immediate;
            Status = SPAlertStatus.On;
            Filter = string.Empty;
            AlertTemplateName = string.Empty;
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public SPUser User { get; set; }
        public int UserId { get { return User == null ? 0 : User.ID; } }
        public SPAlertType AlertType { get; set; }
        public SPEventType EventType { get; set; }
        /// <summary>The event types as bits: 1 add, 2 modify, 4 delete, 8 discussion; all of them for All.</summary>
        public int EventTypeBitmask { get { return EventType == SPEventType.All ? -1 : 1 << (int)EventType; } }
        public SPAlertFrequency AlertFrequency { get; set; }
        /// <summary>When a daily or weekly alert is next sent.</summary>
        public DateTime AlertTime { get; set; }
        public SPAlertStatus Status { get; set; }
        /// <summary>The CAML query an item must match to raise the alert; empty: every item.</summary>
        public string Filter { get; set; }
        public SPPropertyBag Properties { get; private set; }
        public bool AlwaysNotify { get; set; }
        public string DynamicRecipient { get; set; }
        public SPAlertTemplate AlertTemplate { get; set; }
        public string AlertTemplateName { get; set; }

        public SPList List
        {
            get { return list; }
            set { list = value; ParentWebId = value == null ? Guid.Empty : value.ParentWeb.ID; }
        }

        public Guid ListID { get { return list == null ? Guid.Empty : list.ID; } }
        public string ListUrl { get { return list == null ? string.Empty : list.RootFolder.Url; } }

        public SPListItem Item
        {
            get { return item; }
            set { item = value; if (value != null) List = value.ParentList; }
        }

        public int ItemID { get { return item == null ? 0 : item.ID; } }

        internal Guid ParentWebId { get; private set; }

        public void Update()
        {
            if (list == null)
                throw new SPException("The alert has no list.");
            SPAlertCollection.Store(this);
        }

        /// <summary>The web of the alert's list.</summary>
        public SPWeb ParentWeb { get { return list == null ? null : list.ParentWeb; } }
    }
}
