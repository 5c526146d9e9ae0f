// Stand-in for Telerik.Web.UI.RadListBoxItem (Telerik UI for ASP.NET AJAX): one item of a list box.
using System;

namespace Telerik.Web.UI
{
        public class RadListBoxItem : ControlItem
    {
        public RadListBoxItem()
        {
        }

        public RadListBoxItem(string text)
            : base(text, text)
        {
        }

        public RadListBoxItem(string text, string value)
            : base(text, value)
        {
        }

            private RadListBox owner;
        public RadListBox ListBox { get { return owner; } internal set { owner = value; } }
        public int Index { get { return owner == null ? -1 : owner.Items.IndexOf(this); } }
    

        /// <summary>Takes the item out of its list box.</summary>
        public void Remove()
        {
            if (owner != null) owner.Items.Remove(this);
        }
    }
}
