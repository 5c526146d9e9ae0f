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

        /// <summary>The id of the item the alert is on; 0 for an alert on the whole list.</summary>
        public int ItemID { get { return Item == null ? 0 : Item.ID; } }
    }
}
