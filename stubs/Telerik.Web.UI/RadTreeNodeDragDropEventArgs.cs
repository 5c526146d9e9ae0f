// Stand-in for Telerik.Web.UI.RadTreeNodeDragDropEventArgs (Telerik UI for ASP.NET AJAX): tree nodes dragged onto a node or an element.
using System;
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class RadTreeNodeDragDropEventArgs : EventArgs
    {
        public RadTreeNodeDragDropEventArgs(RadTreeNode sourceDragNode, RadTreeNode destDragNode, RadTreeViewDropPosition dropPosition)
        {
            SourceDragNode = sourceDragNode;
            DestDragNode = destDragNode;
            DropPosition = dropPosition;
            // DraggedNodes here holds at most the one source node, while in Telerik's tree it
            // lists every dragged node when several selected nodes are dragged together.
            DraggedNodes = sourceDragNode == null ? new List<RadTreeNode>() : new List<RadTreeNode> { sourceDragNode };
        }

        public RadTreeNode SourceDragNode { get; private set; }
        public RadTreeNode DestDragNode { get; private set; }
        public RadTreeViewDropPosition DropPosition { get; private set; }
        public IList<RadTreeNode> DraggedNodes { get; private set; }
        public string HtmlElementID { get; set; }
    }
}
