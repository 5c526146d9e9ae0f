// Stand-in for Telerik.Web.UI.TreeNodeExpandMode (Telerik UI for ASP.NET AJAX): how a tree node gets its children.

namespace Telerik.Web.UI
{
    public enum TreeNodeExpandMode
    {
        ClientSide,
        ServerSide,
        ServerSideCallBack,
        WebService,
    }
}
