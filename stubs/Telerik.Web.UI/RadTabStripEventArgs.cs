// Stand-in for Telerik.Web.UI.RadTabStripEventArgs (Telerik UI for ASP.NET AJAX): the tab that was clicked.
using System;

namespace Telerik.Web.UI
{
    public class RadTabStripEventArgs : EventArgs
    {
        public RadTabStripEventArgs(RadTab tab)
        {
            Tab = tab;
        }

        public RadTab Tab { get; private set; }
    }
}
