// Stand-in for Telerik.Web.UI.RibbonBarMenuItemClickEventArgs (Telerik UI for ASP.NET AJAX): the ribbon menu item that was clicked.
using System;

namespace Telerik.Web.UI
{
    public class RibbonBarMenuItemClickEventArgs : EventArgs
    {
        public RibbonBarMenuItemClickEventArgs(RibbonBarItem item, string index)
        {
            Item = item;
            Index = index;
        }

        public RibbonBarItem Item { get; private set; }
        public string Index { get; private set; }
    }
}
