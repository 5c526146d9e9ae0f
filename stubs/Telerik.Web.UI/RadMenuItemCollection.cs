// Stand-in for Telerik.Web.UI.RadMenuItemCollection (Telerik UI for ASP.NET AJAX): the items of a menu or menu item.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class RadMenuItemCollection : Collection<RadMenuItem>
    {
        private readonly IRadMenuItemContainer owner;

        public RadMenuItemCollection(IRadMenuItemContainer owner)
        {
            this.owner = owner;
        }

        public RadMenuItem FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public RadMenuItem FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }

        protected override void InsertItem(int index, RadMenuItem item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }
    }
}
