/*
 * Code-behind for the governance categories page. On first load it clears the cached edits for the
 * policy named in the query string, and before rendering it points the help link at a help file
 * under the site's belvovan path.
 */
using System;
using System.Web;
using Belvovan.Core.Logic.Operations.Support;

using Belvovan.Lib;

namespace xcAdmin.Governance
{
    public class Categories : xcPage
    {
        protected xcHyperLink lnkHelp;

        #region Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack == false)
            {
                string polId = Request.QueryString["PolicyID"];
                GovernancePolicy.ClearCache(this.Request.QueryString["SessionId"], polId);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (IsPostBack == false)
            {
                string sBaseUrl = "";
                var sf = HttpContext.Current.Request.Url.AbsoluteUri.ToLower();
                int iPos = sf.IndexOf("/belvovan/");
                if (iPos > -1)
                {
                    sBaseUrl = sf.Substring(0, iPos + 9);
                }
                string sHelpFileUrl = string.Format("{0}/{1}", sBaseUrl, Resources.Help.Categories);
                this.lnkHelp.NavigateUrl = string.Format("javascript:this.OpenHelpEx('{0}');", sHelpFileUrl);
                this.lnkHelp.Visible = true;
            }
        }
        #endregion
    }
}
