// Stand-in for Telerik.Web.UI.RadAjaxManager (Telerik UI for ASP.NET AJAX): the page's AJAX manager. It renders a client object whose ajaxRequest(argument) posts the page back; the server raises AjaxRequest with that argument and runs the scripts queued in ResponseScripts when the page returns.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadAjaxManager : Control, IPostBackEventHandler
    {
        private static readonly object PageKey = new object();
        private readonly List<string> responseScripts = new List<string>();
        private readonly AjaxSettingsCollection ajaxSettings = new AjaxSettingsCollection();
        private readonly AjaxClientEvents clientEvents = new AjaxClientEvents();

        public event AjaxRequestDelegate AjaxRequest;

        public List<string> ResponseScripts { get { return responseScripts; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxSettingsCollection AjaxSettings { get { return ajaxSettings; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxClientEvents ClientEvents { get { return clientEvents; } }

        public bool EnableAJAX { get; set; } = true;
        public string DefaultLoadingPanelID { get; set; }
        public int RequestQueueSize { get; set; }

        public static RadAjaxManager GetCurrent(Page page)
        {
            return page == null ? null : page.Items[PageKey] as RadAjaxManager;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.Items[PageKey] = this;
            }
        }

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
            Page.ClientScript.GetPostBackEventReference(this, "");
            if (responseScripts.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this, typeof(RadAjaxManager), "ResponseScripts" + ClientID, string.Join("\n", responseScripts), true);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write("(function(){var m={ajaxRequest:function(a){__doPostBack('" + UniqueID + "',a);},"
                + "ajaxRequestWithTarget:function(t,a){__doPostBack(t,a);},get_id:function(){return '" + ClientID + "';}};"
                + "window['" + ClientID + "']=m;if(window.Sys&&Sys.Application&&Sys.Application.addComponent){Sys.Application.addComponent(m);}})();");
            writer.RenderEndTag();
        }
    }
}
