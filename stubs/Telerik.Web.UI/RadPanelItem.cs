// Stand-in for Telerik.Web.UI.RadPanelItem (Telerik UI for ASP.NET AJAX): one item of a panel bar: a header and the controls or child items under it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    public class RadPanelItem : WebControl, INamingContainer
    {
        private readonly RadPanelItemCollection items = new RadPanelItemCollection();

        public RadPanelItem()
            : base(HtmlTextWriterTag.Li)
        {
        }

        public RadPanelItem(string text)
            : this()
        {
            Text = text;
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadPanelItemCollection Items { get { return items; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public string Value { get { return (string)ViewState["Value"] ?? ""; } set { ViewState["Value"] = value; } }
        public string NavigateUrl { get; set; }
        public bool Expanded { get { object o = ViewState["Expanded"]; return o != null && (bool)o; } set { ViewState["Expanded"] = value; } }
        public bool Selected { get { object o = ViewState["Selected"]; return o != null && (bool)o; } set { ViewState["Selected"] = value; } }
        public bool PreventCollapse { get; set; }
        public bool ChildGroupHeight { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
            foreach (RadPanelItem item in items) Controls.Add(item);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rpHeader");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rpContent");
            // The header renders as plain text with no script here, and NavigateUrl is never
            // rendered, so an item opens only when Expanded is set on the server, whereas
            // Telerik's panel bar expands an item or follows its link when its header is clicked.
            if (!Expanded) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            base.RenderContents(writer);
            writer.RenderEndTag();
        }
    }
}
