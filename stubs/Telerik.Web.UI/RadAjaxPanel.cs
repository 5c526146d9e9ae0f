// Stand-in for Telerik.Web.UI.RadAjaxPanel (Telerik UI for ASP.NET AJAX): a panel whose postbacks update it alone; here a block holding its controls, with the same ajaxRequest client object and response scripts as the manager.
using System.Web.UI;

namespace Telerik.Web.UI
{
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadAjaxPanel : RadAjaxControl
    {
        public RadAjaxPanel()
            : base(HtmlTextWriterTag.Div)
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            RenderClientObject(writer);
        }
    }
}
