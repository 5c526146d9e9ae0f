// Stand-in for Telerik.Web.UI.GridItemEventArgs (Telerik UI for ASP.NET AJAX): the row a grid has just created or bound.
using System;

namespace Telerik.Web.UI
{
    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
        public bool Canceled { get; set; }
    

        public GridItemEventArgs(GridItem item, GridItemEventInfo eventInfo)
            : this(item)
        {
            EventInfo = eventInfo;
        }

        /// <summary>What happened to the row, for the grid's ItemEvent.</summary>
        public GridItemEventInfo EventInfo { get; private set; }
    }
}
