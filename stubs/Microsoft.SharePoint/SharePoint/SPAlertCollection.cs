// Stand-in for Microsoft.SharePoint.SPAlertCollection: the alerts of a web or of a user, taken from
// the farm's alerts each time they are read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPAlertCollection : IEnumerable<SPAlert>
    {
        private static readonly Dictionary<Guid, SPAlert> alerts = new Dictionary<Guid, SPAlert>();

        private readonly Func<SPAlert, bool> belongs;
        private readonly SPUser user;

        internal SPAlertCollection(Func<SPAlert, bool> belongs, SPUser user)
        {
            this.belongs = belongs;
            this.user = user;
        }

        internal static void Store(SPAlert alert)
        {
            lock (alerts) alerts[alert.ID] = alert;
        }

        private List<SPAlert> Items
        {
            get { lock (alerts) return alerts.Values.Where(belongs).ToList(); }
        }

        public int Count { get { return Items.Count; } }

        public SPAlert this[int index] { get { return Items[index]; } }

        public SPAlert this[Guid id]
        {
            get
            {
                SPAlert alert = Items.FirstOrDefault(a => a.ID == id);
                if (alert == null)
                    throw new ArgumentException("There is no alert with the id " + id + ".");
                return alert;
            }
        }

        /// <summary>A new alert of the collection's user; it is kept once Update is called.</summary>
        public SPAlert Add()
        {
            return new SPAlert(user);
        }

        public void Delete(Guid id)
        {
            SPAlert alert = this[id];
            lock (alerts) alerts.Remove(alert.ID);
        }

        /// <summary>Adds an alert for the user on the list (or on one of its items) and returns its id.</summary>
        public Guid Add(SPUser user, SPList list, SPListItem item, string title)
        {
            SPAlert alert = new SPAlert(user);
            alert.List = list;
            alert.Item = item;
            alert.AlertType = item == null ? SPAlertType.List : SPAlertType.Item;
            alert.Title = title;
            alert.Update();
            return alert.ID;
        }

        public IEnumerator<SPAlert> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
