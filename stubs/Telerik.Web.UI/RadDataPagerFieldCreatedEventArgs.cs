// Stand-in for Telerik.Web.UI.RadDataPagerFieldCreatedEventArgs (Telerik UI for ASP.NET AJAX): a data pager field whose buttons were just made.
using System;

namespace Telerik.Web.UI
{
    public class RadDataPagerFieldCreatedEventArgs : EventArgs
    {
        public RadDataPagerFieldCreatedEventArgs(RadDataPagerFieldItem item)
        {
            Item = item;
        }

        public RadDataPagerFieldItem Item { get; private set; }
    }
}
