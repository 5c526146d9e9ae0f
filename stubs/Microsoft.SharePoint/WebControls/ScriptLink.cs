// Stand-in for Microsoft.SharePoint.WebControls.ScriptLink: the page's script registration control:
// renders a script reference to the layouts file Name unless it loads on demand; ManageAxdScripts says
// whether it also emits the ASP.NET .axd script references.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ScriptLink : Control
    {
        public bool ManageAxdScripts { get; set; }
        public string Name { get; set; }
        public string Language { get; set; }
        public bool OnDemand { get; set; }
        public bool Localizable { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (OnDemand || string.IsNullOrEmpty(Name)) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/" + (string.IsNullOrEmpty(Language) ? "javascript" : Language));
            writer.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/" + Name);
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.RenderEndTag();
        }
    }
}
