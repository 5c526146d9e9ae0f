// Stand-in for Telerik.Web.UI.RibbonBarButtonClickEventArgs (Telerik UI for ASP.NET AJAX): the ribbon button that was clicked.
using System;

namespace Telerik.Web.UI
{
    public class RibbonBarButtonClickEventArgs : EventArgs
    {
        public RibbonBarButtonClickEventArgs(RibbonBarItem button, string index)
        {
            Button = button;
            Index = index;
        }

        public RibbonBarItem Button { get; private set; }
        public string Index { get; private set; }
    }
}
