// Stand-in for Telerik.Web.UI.GridNeedDataSourceEventArgs (Telerik UI for ASP.NET AJAX): a grid's request for its data.
using System;

namespace Telerik.Web.UI
{
    public class GridNeedDataSourceEventArgs : EventArgs
    {
        public GridNeedDataSourceEventArgs(GridRebindReason rebindReason)
        {
            RebindReason = rebindReason;
        }

        public GridRebindReason RebindReason { get; private set; }
        public bool IsFromDetailTable { get { return RebindReason == GridRebindReason.DetailTableBinding; } }
    }
}
