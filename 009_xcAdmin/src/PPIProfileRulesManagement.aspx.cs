/*
 * Hosts the compliance profile rules control and lets it open only inside the host application.
 * The first request throws unless the query string carries cm=true (in any case), while postbacks
 * skip the check.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Telerik.Web.UI;
using Belvovan.Lib;

namespace xcAdmin
{
    public partial class PPIProfileRulesManagement : xcPage
    {
        /// <summary>
        /// Casts the master page, so the page must run under xcAdminNoAction or the cast throws.
        /// </summary>
        protected xcAdminNoAction myMaster
        {
            get
            {
                // Ties the page to the master
                return (xcAdminNoAction)Master;
            }
        }

        #region Page Load

        protected void Page_Load(object sender, EventArgs e)
        {
            Title = xcAdminResources.ComplianceActionsTitle;
            if (!IsPostBack)
            {
                bool isCphostedWindow = false;
                if (Request.QueryString["cm"] != null && Request.QueryString["cm"].ToLower() == "true")
                    isCphostedWindow = true;
                
                if(!isCphostedWindow)
                    throw new Exception("ControlPoint's Compliance features can only be accessed from with the ControlPoint application. Please open ControlPoint to utilize these features.");
            }
        }

        #endregion
    }
}
