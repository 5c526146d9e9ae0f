// Stand-in for Telerik.Web.UI.ExportInfrastructure.IndexedList (Telerik UI for ASP.NET AJAX): the rows or columns of an exported table, by 1-based index; each is made on first use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class IndexedList<T>
    {
        private readonly Dictionary<int, T> items = new Dictionary<int, T>();
        private readonly Func<int, T> create;
        private readonly Func<int> count;

        internal IndexedList(Func<int, T> create, Func<int> count)
        {
            this.create = create;
            this.count = count;
        }

        public T this[int index]
        {
            get
            {
                T item;
                if (!items.TryGetValue(index, out item))
                {
                    item = create(index);
                    items[index] = item;
                }
                return item;
            }
        }

        /// <summary>The number of rows or columns that hold cells.</summary>
        public int Count { get { return count(); } }

        internal bool Has(int index) { return items.ContainsKey(index); }

        internal void Shift(int start, int by)
        {
            List<KeyValuePair<int, T>> moved = items.Where(p => p.Key >= start).OrderByDescending(p => p.Key).ToList();
            foreach (KeyValuePair<int, T> p in moved) items.Remove(p.Key);
            foreach (KeyValuePair<int, T> p in moved) items[p.Key + by] = p.Value;
        }
    }
}
