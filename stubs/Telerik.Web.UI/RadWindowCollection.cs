// Stand-in for Telerik.Web.UI.RadWindowCollection (Telerik UI for ASP.NET AJAX): the windows of a window manager.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class RadWindowCollection : Collection<RadWindow>
    {
    }
}
