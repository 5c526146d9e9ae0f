// Stand-in for Telerik.Web.UI.GridCommandEventArgs (Telerik UI for ASP.NET AJAX): a command raised by a control in a grid row.
using System;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs)
            : base(originalArgs)
        {
            Item = item;
            CommandSource = commandSource;
        }

        public GridItem Item { get; private set; }
        public object CommandSource { get; private set; }
        public bool Canceled { get; set; }
        public bool ExecuteCommand(object source) { return true; }
    }
}
