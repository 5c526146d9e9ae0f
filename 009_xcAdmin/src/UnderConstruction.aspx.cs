/*
 * Shows the title query-string parameter in the label after HTML-encoding it, so markup in the
 * parameter appears as literal text.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.Security.Application;

using Belvovan.Lib;

namespace xcAdmin
{
    public partial class UnderConstruction : Belvovan.Lib.xcPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Label1.Text =  Microsoft.Security.Application.Encoder.HtmlEncode(Request.QueryString["title"]) ;
        }
    }
}
