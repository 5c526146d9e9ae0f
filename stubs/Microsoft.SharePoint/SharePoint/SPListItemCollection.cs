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

        /// <summary>Where the next page starts, when the query was paged and this page was full; else null.</summary>
        public SPListItemCollectionPosition ListItemCollectionPosition { get; internal set; }

        /// <summary>The items as a table: one column per field of the list, one row per item.</summary>
        public System.Data.DataTable GetDataTable()
        {
            System.Data.DataTable table = new System.Data.DataTable(list.Title);
            foreach (SPField field in list.Fields)
                if (!table.Columns.Contains(field.InternalName))
                    table.Columns.Add(field.InternalName, typeof(object));
            foreach (SPListItem item in items)
            {
                System.Data.DataRow row = table.NewRow();
                foreach (SPField field in list.Fields)
                    row[field.InternalName] = item.GetValue(field.InternalName) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = items.Find(i => i.UniqueId == uniqueId);
                if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                return item;
            }
        }

        /// <summary>A new item in the folder at folderUrl; a Folder item makes its folder (see SPList.AddItem).</summary>
        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPListItem item = list.AddItem(folderUrl, underlyingObjectType, leafName);
            items.Add(item);
            return item;
        }
    }
}
