// Stand-in for Telerik.Web.UI.RadMenuEventArgs (Telerik UI for ASP.NET AJAX): the menu item that was clicked.
using System;

namespace Telerik.Web.UI
{
    public class RadMenuEventArgs : EventArgs
    {
        public RadMenuEventArgs(RadMenuItem item)
        {
            Item = item;
        }

        public RadMenuItem Item { get; private set; }
    }
}
