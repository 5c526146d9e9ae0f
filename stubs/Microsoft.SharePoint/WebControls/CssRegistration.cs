// Stand-in for Microsoft.SharePoint.WebControls.CssRegistration: registers a style sheet (Name) for the page's CssLink to emit.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// OnInit adds Name to a per-request list in HttpContext.Items, repeating a name registered
    /// twice.
    /// </summary>
    public class CssRegistration : Control
    {
        internal const string ItemsKey = "Microsoft.SharePoint.WebControls.CssRegistration";

        public string Name { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!string.IsNullOrEmpty(Name))
                Registered(Context).Add(Name);
        }

        internal static List<string> Registered(HttpContext context)
        {
            List<string> names = context.Items[ItemsKey] as List<string>;
            if (names == null)
                context.Items[ItemsKey] = names = new List<string>();
            return names;
        }
    }
}
