// Stand-in for Telerik.Web.UI.RadTabStrip (Telerik UI for ASP.NET AJAX): a tab strip built on ASP.NET's WebControl: a list of tab links; clicking one posts back, selects it, shows its page view in the multi-page named by MultiPageID and raises TabClick.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true, "Tabs")]
    [PersistChildren(false)]
    public class RadTabStrip : WebControl, IPostBackEventHandler
    {
        private readonly RadTabCollection tabs = new RadTabCollection();

        public RadTabStrip()
            : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public RadTabCollection Tabs { get { return tabs; } }

        public string MultiPageID { get; set; }
        public string Skin { get; set; }
        public RenderMode RenderMode { get; set; }
        /// <summary>
        /// AutoPostBack is ignored here: every enabled tab without NavigateUrl renders a postback
        /// link, while in Telerik's tab strip a click posts back and raises TabClick only when
        /// AutoPostBack is true.
        /// </summary>
        public bool AutoPostBack { get; set; }
        public string OnClientTabSelecting { get; set; }
        public string OnClientTabSelected { get; set; }
        public event RadTabStripEventHandler TabClick;

        public int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; return o == null ? (tabs.Count > 0 ? 0 : -1) : (int)o; }
            set
            {
                ViewState["SelectedIndex"] = value;
                for (int i = 0; i < tabs.Count; i++) tabs[i].Selected = i == value;
                RadMultiPage multiPage = MultiPage;
                if (multiPage != null && value >= 0) multiPage.SelectedIndex = value;
            }
        }

        public RadTab SelectedTab { get { int i = SelectedIndex; return i >= 0 && i < tabs.Count ? tabs[i] : null; } }

        public RadTab FindTabByValue(string value) { return tabs.FindTabByValue(value); }
        public RadTab FindTabByText(string text) { return tabs.FindTabByText(text); }

        private RadMultiPage MultiPage
        {
            get { return string.IsNullOrEmpty(MultiPageID) || NamingContainer == null ? null : NamingContainer.FindControl(MultiPageID) as RadMultiPage; }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            int index;
            if (!int.TryParse(eventArgument, out index) || index < 0 || index >= tabs.Count) return;
            SelectedIndex = index;
            if (TabClick != null) TabClick(this, new RadTabStripEventArgs(tabs[index]));
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), tabs.Select(t => (object)new object[] { t.Text, t.Value, t.Enabled, t.Visible, t.NavigateUrl, t.PageViewID }).ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(pair.First);
            if (pair.Second == null) return;
            tabs.Clear();
            foreach (object[] s in (object[])pair.Second)
            {
                tabs.Add(new RadTab((string)s[0], (string)s[1]) { Enabled = (bool)s[2], Visible = (bool)s[3], NavigateUrl = (string)s[4], PageViewID = (string)s[5] });
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsUL");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < tabs.Count; i++)
            {
                RadTab tab = tabs[i];
                if (!tab.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, i == SelectedIndex ? "rtsLI rtsSelected" : "rtsLI");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (!string.IsNullOrEmpty(tab.NavigateUrl))
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(tab.NavigateUrl));
                else if (Page != null && tab.Enabled)
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, i.ToString()));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(tab.Text ?? "");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
