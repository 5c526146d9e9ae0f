// Stand-in for Telerik.Web.UI.RadAjaxPanel (Telerik UI for ASP.NET AJAX): a panel whose postbacks update it alone; here a plain panel that also runs queued response scripts.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadAjaxPanel : Panel
    {
        private readonly List<string> responseScripts = new List<string>();

        public List<string> ResponseScripts { get { return responseScripts; } }
        public string LoadingPanelID { get; set; }
        public bool EnableAJAX { get; set; } = true;
        public RenderMode RenderMode { get; set; }
        public event AjaxRequestDelegate AjaxRequest;

        public void RaisePostBackEvent(string eventArgument)
        {
            if (AjaxRequest != null) AjaxRequest(this, new AjaxRequestEventArgs(eventArgument));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (responseScripts.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this, typeof(RadAjaxPanel), "ResponseScripts" + ClientID, string.Join("\n", responseScripts), true);
            }
        }
    }
}
