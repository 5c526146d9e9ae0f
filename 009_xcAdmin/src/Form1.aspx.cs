/*
 * Wires the page's load to the shared menu setup, and on button click initializes the admin
 * service and then runs the schedule review inside an elevated-privileges delegate, so the
 * initialization always precedes the review. It also holds helpers that build an LDAP name filter
 * and a directory entry with secure authentication.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Serialization.Json;
using Belvovan.Lib;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using System.Web.Configuration;
using Belvovan.SPAccessAdmin;

namespace xcAdmin
{
    public partial class TestForm1 : Belvovan.Lib.xcPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
        }
        /// <summary>
        /// Joins a category and a name into one AND filter; for example, ("user", "x") gives
        /// "(&amp;(objectCategory=user)(name=x))".
        /// </summary>
        string FormFilter(string objectCategory, string filter)
        {
            string formatter = "(&(objectCategory={0})(name={1}))";
            return string.Format(formatter, objectCategory, filter);
        }

        /// <summary>
        /// Wraps a single user term in an OR, giving "(|(&amp;(objectCategory=user)(name=x)))" for
        /// "x".
        /// </summary>
        string GetFilterString(string sUser)
        {
            string filter = "";

            filter += FormFilter("user", sUser);
            return "(|" + filter + ")";
        }


        public static DirectoryEntry GetDirectoryEntry()
        {
            DirectoryEntry de = new DirectoryEntry("LDAP://CN=Users;DC=SAMPLEDOMAIN");
            de.AuthenticationType = AuthenticationTypes.Secure;
            return de;
        }

        protected void XcButton1_Click(object sender, EventArgs e)
        {
            xcAdmin.Logic.Actions.InitializeAdminService("",48000000);
            xcSecurity.RunWithElevatedPrivileges(() => 
            {
                xcAdmin.Logic.xcSchedule.ReviewSchedule();
            });
        }



        

    }
}
