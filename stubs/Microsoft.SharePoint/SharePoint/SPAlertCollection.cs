// Stand-in for Microsoft.SharePoint.SPAlertCollection: the alerts set on a web, by position or id.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAlertCollection : IEnumerable<SPAlert>
    {
        private readonly List<SPAlert> alerts = new List<SPAlert>();
        private readonly SPWeb web;

        internal SPAlertCollection(SPWeb web)
        {
            this.web = web;
        }

        public int Count { get { return alerts.Count; } }

        public SPAlert this[int index] { get { return alerts[index]; } }

        public SPAlert this[Guid id] { get { return alerts.Find(a => a.ID == id); } }

        /// <summary>Adds an alert for the user on the list (or on one of its items) and returns its id.</summary>
        public Guid Add(SPUser user, SPList list, SPListItem item, string title)
        {
            SPAlert alert = new SPAlert(web, user, list, item, title);
            alerts.Add(alert);
            return alert.ID;
        }

        public void Delete(Guid idAlert)
        {
            alerts.RemoveAll(a => a.ID == idAlert);
        }

        public IEnumerator<SPAlert> GetEnumerator() { return alerts.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
