// Stand-in for Telerik.Web.UI.RadMenuItem (Telerik UI for ASP.NET AJAX): one item of a menu, with its child items.
using System;

namespace Telerik.Web.UI
{
    public class RadMenuItem : ControlItem, IRadMenuItemContainer
    {
        private readonly RadMenuItemCollection items;

        public RadMenuItem()
        {
            items = new RadMenuItemCollection(this);
        }

        public RadMenuItem(string text)
            : this()
        {
            Text = text;
            Value = text;
        }

        public RadMenuItem(string text, string navigateUrl)
            : this(text)
        {
            NavigateUrl = navigateUrl;
        }

        public RadMenuItemCollection Items { get { return items; } }

        /// <summary>The menu or item holding this item.</summary>
        public IRadMenuItemContainer Owner { get; internal set; }

        public RadMenu Menu
        {
            get
            {
                IRadMenuItemContainer owner = Owner;
                while (owner is RadMenuItem) owner = ((RadMenuItem)owner).Owner;
                return owner as RadMenu;
            }
        }

        public string NavigateUrl { get; set; }
        public string Target { get; set; }
        public bool IsSeparator { get; set; }
        public bool PostBack { get; set; } = true;
        public string PostBackUrl { get; set; }
    }
}
