// Stand-in for Telerik.Web.UI.RadDataPagerPageIndexChangeEventArgs (Telerik UI for ASP.NET AJAX): the page a data pager moved to.
using System;

namespace Telerik.Web.UI
{
    public class RadDataPagerPageIndexChangeEventArgs : EventArgs
    {
        public RadDataPagerPageIndexChangeEventArgs(int newPageIndex)
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }
}
