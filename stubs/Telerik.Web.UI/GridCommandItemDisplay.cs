// Stand-in for Telerik.Web.UI.GridCommandItemDisplay (Telerik UI for ASP.NET AJAX): where a grid table shows its command row.
namespace Telerik.Web.UI
{
    public enum GridCommandItemDisplay
    {
        None,
        Top,
        Bottom,
        TopAndBottom,
    }
}
