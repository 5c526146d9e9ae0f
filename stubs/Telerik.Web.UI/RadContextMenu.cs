// Stand-in for Telerik.Web.UI.RadContextMenu (Telerik UI for ASP.NET AJAX): a context menu: a menu rendered hidden until script shows it.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadContextMenu : RadMenu
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }
    }
}
