// Stand-in for Telerik.Web.UI.RadComboBoxItem (Telerik UI for ASP.NET AJAX): one item of a combo box.
using System;

namespace Telerik.Web.UI
{
        public class RadComboBoxItem : ControlItem, IComparable<RadComboBoxItem>
    {
        public RadComboBoxItem()
        {
        }

        public RadComboBoxItem(string text)
            : base(text, text)
        {
        }

        public RadComboBoxItem(string text, string value)
            : base(text, value)
        {
        }

            private RadComboBox owner;
        public RadComboBox ComboBox { get { return owner; } internal set { owner = value; } }
        public int Index { get { return owner == null ? -1 : owner.Items.IndexOf(this); } }
        public bool IsSeparator { get; set; }

        public int CompareTo(RadComboBoxItem other)
        {
            return string.Compare(Text, other == null ? null : other.Text, StringComparison.CurrentCulture);
        }
    

        /// <summary>Takes the item out of its combo box.</summary>
        public void Remove()
        {
            if (owner != null) owner.Items.Remove(this);
        }
    }
}
