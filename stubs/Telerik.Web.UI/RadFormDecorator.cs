// Stand-in for Telerik.Web.UI.RadFormDecorator (Telerik UI for ASP.NET AJAX): styles the page's plain form elements; it adds a class naming its skin to the page.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadFormDecorator : WebControl
    {
        public string Skin { get; set; }
        public FormDecoratorDecoratedControls DecoratedControls { get; set; }
        public string DecorationZoneID { get; set; }
        public bool EnableRoundedCorners { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
