// Stand-in for Telerik.Web.UI.RadTreeNodeEventArgs (Telerik UI for ASP.NET AJAX): the tree node an event is about.
using System;

namespace Telerik.Web.UI
{
    public class RadTreeNodeEventArgs : EventArgs
    {
        public RadTreeNodeEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; private set; }
    }
}
