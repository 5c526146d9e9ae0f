// Stand-in for Telerik.Web.UI.GridItemSelectableMode (Telerik UI for ASP.NET AJAX): whether a grid row can be selected.
namespace Telerik.Web.UI
{
    public enum GridItemSelectableMode
    {
        None,
        ServerSide,
        ServerAndClientSide,
    }
}
