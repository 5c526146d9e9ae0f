// Stand-in for Telerik.Web.UI.RadAjaxLoadingPanel (Telerik UI for ASP.NET AJAX): the 'loading' overlay shown during an AJAX request; rendered as a hidden panel.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadAjaxLoadingPanel : Panel
    {
        public string Skin { get; set; }
        public bool Transparency { get; set; }
        public int MinDisplayTime { get; set; }
        public int InitialDelayTime { get; set; }
        public bool IsSticky { get; set; }
        public AjaxLoadingPanelBackgroundPosition BackgroundPosition { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            Style["display"] = "none";
            base.AddAttributesToRender(writer);
        }
    

        public bool EnableSkinTransparency { get; set; } = true;
    }
}
