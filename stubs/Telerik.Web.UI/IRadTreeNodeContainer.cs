// Stand-in for Telerik.Web.UI.IRadTreeNodeContainer (Telerik UI for ASP.NET AJAX): a tree or tree node holding child nodes.

namespace Telerik.Web.UI
{
    public interface IRadTreeNodeContainer
    {
        RadTreeNodeCollection Nodes { get; }
    }
}
