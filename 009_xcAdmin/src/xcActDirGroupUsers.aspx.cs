/*
 * Shows the members of a directory group tied to a SharePoint site, or sends the browser to the
 * site's standard user page when the principal cannot be expanded. On the first request, Page_Load
 * reads the site GUID and the group key or name from the query string and calls ProcessGroup. That
 * call runs elevated when the current user's report security override flags are set. ProcessGroup
 * resolves the principal, fetches the directory data, and fills the grid and labels through
 * ShowGroupMembers and ShowGroupName. It disposes the site afterwards.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Telerik.Web.UI;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using System.Diagnostics;


namespace xcAdmin
{
    public partial class xcActDirGroupUsers : xcPage
    {



        protected void Page_Load(object sender, EventArgs e)
        {
            string siteguid = null;
            string sysuserkey = null;
            string groupname = null;
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);

            var adhelper = new ActDirGroupUser();



            // The group lookup happens only on the first request; postbacks do none.
            if (!IsPostBack)
            {
                siteguid = Request.QueryString["SITEGUID"];
                groupname = Request.QueryString["GROUPNAME"];
                sysuserkey = Request.QueryString["SYSUSERKEY"];

                LoggingUtil.WriteTrace(TraceLevel.Info, "sysuserkey: " + sysuserkey, Traverse.TraverseTimingSwitch);
                //we need site guid and either group share point key or group name
                if (string.IsNullOrEmpty(siteguid) || (string.IsNullOrEmpty(sysuserkey) && string.IsNullOrEmpty(groupname)))
                {
                    // For example, a query with SITEGUID and GROUPNAME but no SYSUSERKEY passes,
                    // while one with only GROUPNAME throws here.
                    throw (new Exception("Site/Group parameter values are missing."));
                }

                var UserValues = RelaxedS.GetCPUserValues(SPAccessC.GetUserName());


                // Either override flag runs the lookup through
                // xcSecurity.RunWithElevatedPrivileges; otherwise it runs as the current user.
                if (UserValues.isReportSecurityOverride || UserValues.isRSOverrideWithPermChecked)
                {
                    xcSecurity.RunWithElevatedPrivileges(() => ProcessGroup(siteguid, sysuserkey, groupname));
                }
                else
                {
                    ProcessGroup(siteguid, sysuserkey, groupname);
                }


            }


        }

        


        /// <summary>
        /// Process group permissions and load report.
        /// </summary>
        private void ProcessGroup(string siteGuid, string sysuserkey, string groupName)
        {
            string ADGroupName = "";
            string message;
            DataView groupview;

            //Get Spsite
            var spSite = CoreSPCompatible.GetSite(new Guid(siteGuid));



            // A malformed SITEGUID makes new Guid throw FormatException before this try, so that
            // case never reaches the finally. On every path through the try, including the
            // redirect below, the finally disposes the site.
            try
            {
                // The SharePoint key is used whenever it is non-null, and the name only when it is
                // null. The site's directory group lookup is tried first, and spSite.GetUser only
                // when that returns null.
                var GetUser = CoreSPCompatible.GetAdGroupFromSite(spSite, sysuserkey ?? groupName);
                if (GetUser == null)
                {
                    GetUser = spSite.GetUser(sysuserkey ?? groupName);
                }

                //check to see if group exist.
                if (GetUser != null)
                {

                    string userlogin = CoreSPCompatible.DeClaimName((Microsoft.SharePoint.SPWeb)null, GetUser.Login);
                    // Upper-casing makes the prefix tests ignore case: "nt authority\authenticated
                    // users" becomes "NT AUTHORITY\..." and is redirected. The redirect goes to
                    // the site's userdisp.aspx by the principal's ID. Principals that are not
                    // domain groups are redirected too, and so is every principal when
                    // SHOWADGROUPS reads "false" in any letter case.
                    string userlogin_upper = userlogin.ToUpper();
                    //if this group GroupName is not configured for AD group details
                    //     We are using NT Authority and all authenticated users!

                    if (LibCommon.getAppSettings("SHOWADGROUPS").ToLower() == "false" || !GetUser.IsDomainGroup || userlogin_upper.StartsWith("NT AUTHORITY") || userlogin_upper.StartsWith("ALL AUTHENTICATED") || userlogin_upper.StartsWith("BUILTIN"))
                    {
                       
                        //redirect to User Display Page.
                        // we cannot show AD details!
                        this.Response.Redirect(spSite.Url + "/_layouts/userdisp.aspx?ID=" + GetUser.ID);

                    }
                    else
                    {


                        // GetGroupData returns the member view and also fills ADGroupName through
                        // ref; both feed the label text below.
                        groupview = ActDirGroupUser.GetGroupData(userlogin, ref ADGroupName);
                        //got Group
                        if (groupview != null)
                        {
                            //binds user view
                            ShowGroupMembers(groupview);
                            var Displaygroupname = groupName;

                            //empty is AD error, so we add it.
                            if ((groupview.Table.Rows.Count == 0) && !string.IsNullOrEmpty(ADGroupName))
                            {
                                // With no rows, groupName "Sales" and ADGroupName "X", the label
                                // reads "Sales", a line break, then "X".
                                Displaygroupname = Displaygroupname + "\r\n" + ADGroupName.Trim();
                            }
                            ShowGroupName(Displaygroupname);

                        }
                        else
                        {

                            // A null view gives the name, " - " and the ADError1 text, followed by
                            // ADGroupName after a blank line when ADGroupName is set.
                            message = groupName + " - " + xcAdminResources.ADError1;
                            if (!string.IsNullOrEmpty(ADGroupName))
                            {
                                message += "\r\n\r\n";
                                message += ADGroupName;
                            }
                            ShowGroupName(message);
                        }


                    }


                }
                else
                {
                    //Invalid user or user cannot be found message
                    ShowGroupName(groupName + " - " + xcAdminResources.AD_NoUserInfo);
                    // When no principal matches, the group caption and warning labels are hidden,
                    // leaving only the name label with its message.
                    lblGroup.Visible = false;
                    lblWarning.Visible = false;
                }






            }
            finally
            {
                if (spSite != null)
                {
                    spSite.Dispose();
                }
            }
        }


        private void ShowGroupMembers(DataView groupView)
        {
            this.grdGroupMembers.DataSource = groupView;
            this.grdGroupMembers.DataBind();
        }
        private void ShowGroupName(string GroupName)
        {
            // The text is HTML-encoded before it reaches the label, so group names and directory
            // messages render as text rather than markup.
            this.lblGroupName.Text = Microsoft.Security.Application.Encoder.HtmlEncode(GroupName);
        }
    }
}
