// Stand-in for Telerik.Web.UI.RadDropDownList (Telerik UI for ASP.NET AJAX): a drop-down list; here ASP.NET's DropDownList.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadDropDownList : DropDownList
    {
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        public string DefaultMessage { get; set; }
    }
}
