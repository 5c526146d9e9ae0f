// Stand-in for Telerik.Web.UI.RadAjaxManager (Telerik UI for ASP.NET AJAX): the page's AJAX manager. It renders a client object whose ajaxRequest(argument) posts the page back; the server raises AjaxRequest with that argument and runs the scripts queued in ResponseScripts when the page returns.
using System;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadAjaxManager : RadAjaxControl
    {
        private static readonly object PageKey = new object();
        private readonly AjaxSettingsCollection ajaxSettings = new AjaxSettingsCollection();

        public RadAjaxManager()
            : base(HtmlTextWriterTag.Script)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxSettingsCollection AjaxSettings { get { return ajaxSettings; } }

        public string DefaultLoadingPanelID { get; set; }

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

        protected override void Render(HtmlTextWriter writer)
        {
            RenderClientObject(writer);
        }
    }
}
