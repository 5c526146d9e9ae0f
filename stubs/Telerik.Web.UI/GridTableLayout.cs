// Stand-in for Telerik.Web.UI.GridTableLayout (Telerik UI for ASP.NET AJAX): the table layout of a grid.
namespace Telerik.Web.UI
{
    public enum GridTableLayout
    {
        Auto,
        Fixed,
    }
}
