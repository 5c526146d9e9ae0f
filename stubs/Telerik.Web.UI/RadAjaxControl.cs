// Stand-in for Telerik.Web.UI.RadAjaxControl (Telerik UI for ASP.NET AJAX): the base of the AJAX manager and AJAX panel: a postback whose argument the page's script chose raises AjaxRequest, and the scripts queued in ResponseScripts run when the page returns.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class RadAjaxControl : WebControl, IPostBackEventHandler
    {
        public delegate void AjaxRequestDelegate(object sender, AjaxRequestEventArgs e);

        private readonly List<string> responseScripts = new List<string>();
        private readonly AjaxClientEvents clientEvents = new AjaxClientEvents();

        protected RadAjaxControl(HtmlTextWriterTag tag)
            : base(tag)
        {
            EnableAJAX = true;
        }

        public event AjaxRequestDelegate AjaxRequest;

        public List<string> ResponseScripts { get { return responseScripts; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxClientEvents ClientEvents { get { return clientEvents; } }

        public bool EnableAJAX { get; set; }
        public string LoadingPanelID { get; set; }
        public int RequestQueueSize { get; set; }
        public RenderMode RenderMode { get; set; }

        public void Alert(string message)
        {
            responseScripts.Add("radalert(" + HttpUtility.JavaScriptStringEncode(message, true) + ",0,0,'');");
        }

        public void Redirect(string url)
        {
            responseScripts.Add("window.location.href = " + HttpUtility.JavaScriptStringEncode(url, true) + ";");
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            OnAjaxRequest(new AjaxRequestEventArgs(eventArgument));
        }

        protected virtual void OnAjaxRequest(AjaxRequestEventArgs e)
        {
            if (AjaxRequest != null)
            {
                AjaxRequest(this, e);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.ClientScript.GetPostBackEventReference(this, "");
            }
            if (responseScripts.Count > 0)
            {
                string script = string.Join("\n", responseScripts);
            if (ScriptManager.GetCurrent(Page) != null)
                ScriptManager.RegisterStartupScript(this, GetType(), "ResponseScripts" + ClientID, script, true);
            else
                Page.ClientScript.RegisterStartupScript(GetType(), "ResponseScripts" + ClientID, script, true);
            }
        }

        /// <summary>The client object with ajaxRequest(argument), registered under the control's id.</summary>
        protected void RenderClientObject(HtmlTextWriter writer)
        {
            // ajaxRequest here calls __doPostBack, an ordinary postback, where Telerik's client
            // object sends an AJAX request and updates only the controls set up for it;
            // LoadingPanelID and ClientEvents add nothing to the output here.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write("(function(){var m={ajaxRequest:function(a){__doPostBack('" + UniqueID + "',a);},"
                + "ajaxRequestWithTarget:function(t,a){__doPostBack(t,a);},get_id:function(){return '" + ClientID + "';}};"
                + "window['" + ClientID + "']=m;if(window.Sys&&Sys.Application&&Sys.Application.addComponent){Sys.Application.addComponent(m);}})();");
            writer.RenderEndTag();
        }
    }
}
