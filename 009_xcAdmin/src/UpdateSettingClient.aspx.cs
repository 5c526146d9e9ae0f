/*
 * Page whose every load passes itself to MenuCommon.ProcessLoginResults, which does all of its
 * work.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using System.Data.SqlClient;

using galsaRio.Logic;

namespace xcAdmin
{
    public partial class UpdateSettingClient : xcPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.ProcessLoginResults(this);
        }
    }
}
