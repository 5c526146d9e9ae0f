// Stand-in for Telerik.Web.UI.RadAjaxPage (Telerik UI for ASP.NET AJAX): a page that works with the AJAX manager; here the ASP.NET page itself.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadAjaxPage : Page
    {
    }
}
