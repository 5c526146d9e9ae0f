// Stand-in for Telerik.Web.UI.RadDataPagerTotalRowCountRequestEventArgs (Telerik UI for ASP.NET AJAX): a data pager's question for the number of rows it pages.
using System;

namespace Telerik.Web.UI
{
    public class RadDataPagerTotalRowCountRequestEventArgs : EventArgs
    {
        public int TotalRowCount { get; set; }
    }
}
