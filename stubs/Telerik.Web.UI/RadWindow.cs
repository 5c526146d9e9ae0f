// Stand-in for Telerik.Web.UI.RadWindow (Telerik UI for ASP.NET AJAX): a popup window: a hidden block holding an iframe of NavigateUrl, opened from script.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadWindow : WebControl, INamingContainer
    {
        private ITemplate contentTemplate;
        private readonly PlaceHolder contentContainer = new PlaceHolder();

        public string NavigateUrl { get; set; }
        public string Title { get; set; }
        public string Skin { get; set; }
        public bool Modal { get; set; }
        public bool VisibleOnPageLoad { get; set; }
        public bool VisibleStatusbar { get; set; }
        public bool VisibleTitlebar { get; set; } = true;
        public bool ReloadOnShow { get; set; }
        public bool DestroyOnClose { get; set; }
        public bool ShowContentDuringLoad { get; set; }
        public bool KeepInScreenBounds { get; set; }
        public bool AutoSize { get; set; }
        public bool EnableShadow { get; set; }
        public string OpenerElementID { get; set; }
        public string OnClientClose { get; set; }
        public string OnClientShow { get; set; }
        public string OnClientPageLoad { get; set; }
        public string OnClientBeforeClose { get; set; }
        public System.Web.UI.WebControls.Unit Left { get; set; }
        public System.Web.UI.WebControls.Unit Top { get; set; }
        public WindowBehaviors Behaviors { get; set; } = WindowBehaviors.Default;
        public WindowBehaviors InitialBehaviors { get; set; }
        public RenderMode RenderMode { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate
        {
            get { return contentTemplate; }
            set { contentTemplate = value; }
        }

        public Control ContentContainer { get { EnsureChildControls(); return contentContainer; } }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Controls.Add(contentContainer);
            if (contentTemplate != null)
            {
                contentTemplate.InstantiateIn(contentContainer);
            }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        /// <summary>
        /// Only CssClass, Title, VisibleOnPageLoad and the client ID reach the markup here, with
        /// Title as a plain tooltip attribute. Modal, Behaviors, OpenerElementID and the OnClient
        /// handlers are kept but ignored, unlike Telerik's RadWindow, which applies them on the
        /// client and shows Title in its titlebar.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", ("RadWindow " + CssClass).Trim());
            writer.AddAttribute("title", Title ?? "");
            if (!VisibleOnPageLoad)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(NavigateUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(NavigateUrl));
                writer.AddAttribute(HtmlTextWriterAttribute.Width, Width.IsEmpty ? "100%" : Width.ToString());
                writer.AddAttribute(HtmlTextWriterAttribute.Height, Height.IsEmpty ? "100%" : Height.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    

        public string MinimizeZoneID { get; set; }
        public bool CenterIfModal { get; set; } = true;
    }
}
