/*
 * Page class whose load handler is empty, so requests run only the standard page lifecycle and add
 * no behaviour of their own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using System.Web.UI.WebControls;

using System.Net.Http;
using System.Net.Http.Headers;



using Telerik.ReportViewer.WebForms;
using Telerik.Reporting;
using Belvovan.CommonCore;


namespace xcAdmin
{
    public partial class TestForm3 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
