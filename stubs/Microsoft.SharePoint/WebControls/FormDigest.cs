// Stand-in for Microsoft.SharePoint.WebControls.FormDigest: renders the __REQUESTDIGEST hidden field
// that SharePoint checks on a post back, holding a digest of the current web and time.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class FormDigest : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            SPContext context = SPContext.Current;
            string web = context != null && context.Web != null ? context.Web.ID.ToString("B").ToUpperInvariant() : Guid.Empty.ToString("B");
            string digest = "0x" + web.Replace("-", "").Trim('{', '}') + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " -0000";
            output.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            output.AddAttribute(HtmlTextWriterAttribute.Name, "__REQUESTDIGEST");
            output.AddAttribute(HtmlTextWriterAttribute.Id, "__REQUESTDIGEST");
            output.AddAttribute(HtmlTextWriterAttribute.Value, digest);
            output.RenderBeginTag(HtmlTextWriterTag.Input);
            output.RenderEndTag();
        }
    }
}
