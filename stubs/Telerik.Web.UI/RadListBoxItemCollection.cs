// Stand-in for Telerik.Web.UI.RadListBoxItemCollection (Telerik UI for ASP.NET AJAX): the items of a list box.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadListBoxItemCollection : Collection<RadListBoxItem>
    {
        private readonly RadListBox owner;

        public RadListBoxItemCollection(RadListBox owner)
        {
            this.owner = owner;
        }

        public RadListBoxItem FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public RadListBoxItem FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }

        public void AddRange(IEnumerable<RadListBoxItem> items)
        {
            foreach (RadListBoxItem item in items.ToList()) Add(item);
        }

        public void Sort()
        {
            List<RadListBoxItem> sorted = this.OrderBy(i => i.Text, StringComparer.CurrentCulture).ToList();
            if (owner != null && owner.Sort == RadListBoxSort.Descending) sorted.Reverse();
            Items.Clear();
            foreach (RadListBoxItem item in sorted) Items.Add(item);
        }

        protected override void InsertItem(int index, RadListBoxItem item)
        {
            item.ListBox = owner;
            base.InsertItem(index, item);
        }
    }
}
