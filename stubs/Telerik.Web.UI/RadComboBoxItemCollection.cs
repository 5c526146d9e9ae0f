// Stand-in for Telerik.Web.UI.RadComboBoxItemCollection (Telerik UI for ASP.NET AJAX): the items of a combo box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
        public class RadComboBoxItemCollection : Collection<RadComboBoxItem>
    {
            private readonly RadComboBox owner;

        public RadComboBoxItemCollection(RadComboBox owner)
        {
            this.owner = owner;
        }

        public RadComboBoxItem FindItemByValue(string value)
        {
            return this.FirstOrDefault(i => i.Value == value);
        }

        public RadComboBoxItem FindItemByText(string text)
        {
            return this.FirstOrDefault(i => i.Text == text);
        }

        public RadComboBoxItem FindItemByText(string text, bool ignoreCase)
        {
            return this.FirstOrDefault(i => string.Equals(i.Text, text, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture));
        }

        public int FindItemIndexByValue(string value)
        {
            RadComboBoxItem item = FindItemByValue(value);
            return item == null ? -1 : IndexOf(item);
        }

        public int FindItemIndexByText(string text)
        {
            RadComboBoxItem item = FindItemByText(text);
            return item == null ? -1 : IndexOf(item);
        }

        public void Add(string text)
        {
            Add(new RadComboBoxItem(text));
        }

        public void AddRange(IEnumerable<RadComboBoxItem> items)
        {
            foreach (RadComboBoxItem item in items) Add(item);
        }

        public void Remove(int index)
        {
            RemoveAt(index);
        }

        /// <summary>Orders the items by text, using the owner's sort direction.</summary>
        public void Sort()
        {
            List<RadComboBoxItem> sorted = this.OrderBy(i => i.Text, StringComparer.CurrentCulture).ToList();
            if (owner != null && owner.Sort == RadComboBoxSort.Descending) sorted.Reverse();
            Reset(sorted);
        }

        public void Sort(IComparer comparer)
        {
            List<RadComboBoxItem> sorted = this.ToList();
            sorted.Sort((a, b) => comparer.Compare(a, b));
            Reset(sorted);
        }

        private void Reset(List<RadComboBoxItem> sorted)
        {
            Items.Clear();
            foreach (RadComboBoxItem item in sorted) Items.Add(item);
        }

        protected override void InsertItem(int index, RadComboBoxItem item)
        {
            item.ComboBox = owner;
            base.InsertItem(index, item);
        }
    

        public RadComboBoxItem FindItem(Predicate<RadComboBoxItem> match)
        {
            return this.FirstOrDefault(i => match(i));
        }

        public RadComboBoxItem FindItemByValue(string value, bool ignoreCase)
        {
            return this.FirstOrDefault(i => string.Equals(i.Value, value, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture));
        }
    }
}
