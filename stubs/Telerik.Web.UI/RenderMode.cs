// Stand-in for Telerik.Web.UI.RenderMode (Telerik UI for ASP.NET AJAX): how a control renders.
namespace Telerik.Web.UI
{
    public enum RenderMode
    {
        Classic,
        Lightweight,
        Native,
        Mobile,
        Auto,
    }
}
