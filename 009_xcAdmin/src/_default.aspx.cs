/*
 * Sends every request for this page on to the main admin page. When the server object model is in
 * use and the configuration root site can be read, it builds an absolute URL from that site.
 * Otherwise it falls back to the bare relative page name.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.SPAccessCore;
using galsaRio.Logic;

namespace xcAdmin
{
    public class _default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            string startingPage = "xcMain.aspx";

            if (!SPAccessC.isClientOM)
            {
                try
                {
                    Microsoft.SharePoint.SPWeb site = SPAccessC.GetCPConfigurationRootSite();
                    if (site != null)
                    {
                        // A slash is added only when the site URL lacks one, so a URL ending in
                        // "a" or in "a/" both give "a/", then the layouts folder, a slash and
                        // xcMain.aspx.
                        startingPage = site.Url + (site.Url.EndsWith("/") ? "" : "/") + CoreCommon.LayoutsBelvovan() + "/" + startingPage;
                    }
                }
                catch { }      // if startingPage throws an exception, then use the relative startingPage name and hope it gets forwarded correctly
            }
            Response.Redirect(startingPage);
        }
    }
}
