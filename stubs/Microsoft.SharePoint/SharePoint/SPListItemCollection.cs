// Stand-in for Microsoft.SharePoint.SPListItemCollection: items returned from a list or a query.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            this.list = list;
            this.items = items;
        }

        public SPList List { get { return list; } }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.Find(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        /// <summary>A new item of the list; it is saved by its Update.</summary>
        public SPListItem Add()
        {
            SPListItem item = list.AddItem();
            items.Add(item);
            return item;
        }

        public void Delete(int index)
        {
            SPListItem item = items[index];
            item.Delete();
            items.RemoveAt(index);
        }

        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
