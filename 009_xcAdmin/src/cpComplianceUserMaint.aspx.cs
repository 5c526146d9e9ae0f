/*
 * Lists compliance users in a Telerik grid and lets an admin register, delete, or refresh tokens
 * for them. Every read goes through LoadGrid, which runs PIICommon.GetComplianceUsers under
 * elevated privileges and is called again after each change. Registering takes two requests:
 * ItemCommand stores ParentId and a new TaskId in ViewState and opens a people picker, then the
 * "GetSelectedUser" Ajax request reads the cache entry keyed by those values and opens the
 * registration window. Deleting one row also takes two requests: the row's UserId waits in
 * ViewState while a client confirm dialog runs, and the "ConfirmDelete" Ajax request uses it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web.UI;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.AdminBridge;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.Lib;
using galsaRio.Logic;
using Telerik.Web.UI;
using xcAdmin.Logic;
using Resources;

namespace xcAdmin
{
    public partial class cpComplianceUserMaint : xcPage
    {
        protected UpdatePanel updUserPnl;
        protected RadAjaxManager RadAjaxManager1;
        protected xcGrid grdUsers;

        /// <summary>
        /// Returns true if PII is not among the licensed features
        /// </summary>
        public bool usingTempPIILicense
        {
            get
            {
                // Gets the license stamp for this session and the current version; the property is
                // true when the PII feature value is absent from Features, because IndexOf returns
                // -1.
                return CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true).Features.IndexOf(xcStandardLib.BelvovanValue.getFeature("PII")) < 0;
            }
        }

        /// <summary>
        /// Loads user interface
               /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);

            // Help, title and the first bind happen only on the initial request; postbacks rely on
            // NeedDataSource and the explicit LoadGrid calls.
            if (!IsPostBack)
            {
                Master.SetHelp(Help.cpComplianceUserMaint);
                Master.SetTitle(Title);
    
                LoadGrid();
            }
        }

        /// <summary>
        /// Occurs when the delete button of a row is pressed;
        /// asks to confirm deletion of the user
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdUsers_DeleteCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Get the user id from the row
                    Hashtable hash = ((GridDataItem)e.Item).OwnerTableView.DataKeyValues[e.Item.ItemIndex];
                    // Kept in ViewState because the actual delete runs in a later Ajax request,
                    // after the admin answers the confirm dialog.
                    ViewState["UserId"] = hash["UserId"].ToString();
                    if (!Page.ClientScript.IsStartupScriptRegistered("conScript"))
                        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "conScript", "radconfirm('" + xcAdminResources.DeleteUser + "', promptCallBackFn);", true);
                });
            LoadGrid();
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {
                // The argument is comma-separated, with the action first. For example,
                // "ConfirmDelete,true" deletes the user held in ViewState["UserId"], while
                // "ConfirmDelete,false" deletes nothing.
                string[] args = e.Argument.Split(',');
                switch (args[0].Trim())
                {
                    case "ConfirmDelete":
                        if (args[1].Trim() == "true")
                        {
                           xcSecurity.RunWithElevatedPrivileges(delegate()
                                {
                                    // Delete selected users
                                    PIICommon.DeleteComplianceUsers(ViewState["UserId"].ToString());
                                });
                        }
                        break;

                    // The cache key joins ParentId, "_User" and TaskId as set in ItemCommand,
                    // giving "ComplianceUserMaint_User" followed by the GUID. The cached value is
                    // CPUserEntity XML, and nothing opens when it is missing or fails to
                    // deserialize.
                    case "GetSelectedUser":
                        // Get cached information about the selected users
                        Object complianceUser = xcCache.getStoredCacheObject(ViewState["ParentId"] + "_User" + ViewState["TaskId"], true);
                        // No user - go back
                        if (complianceUser != null)
                        {
                            CPUserEntity registeredUser = CoreCommon.DeserializeXMLToObject<CPUserEntity>(complianceUser.ToString());
                            if (registeredUser != null)
                            {
                                // Register selected user for compliance
                                string url = string.Format("cpRegistrationPII.aspx?SessionId={0}", SessionId);
                                // The login has its claim form removed by DeClaimName and is
                                // lowercased, then sent to the registration page as
                                // "RegisteredUser|login" through PassObjectInURL.
                                string userLogin = (CoreSPCompatible.DeClaimName(registeredUser.Login)).ToLower();
                                url = MenuCommon.PassObjectInURL(string.Format("{0}|{1}", "RegisteredUser", userLogin), url);
                                ScriptManager.RegisterStartupScript(grdUsers, typeof(xcGrid), "RegScript", "OpenRegistrationWindow('" + url + "');", true);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            // Runs for every Ajax request, whatever its argument, so the grid shows deletions and
            // new registrations.
            LoadGrid(); // To show a new entry
        }

        /// <summary>
        /// Loads fresh data in the grid
        /// </summary>
        private void LoadGrid(bool rebind = true)
        {
            // With rebind false only DataSource is set, which is what the NeedDataSource handler
            // passes; the other callers use the default true to bind at once.
            xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    grdUsers.DataSource = PIICommon.GetComplianceUsers();
                    if (rebind) grdUsers.DataBind();
                });
        }

        protected void grdUsers_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            LoadGrid(false);
        }

        protected void grdUsers_SortCommand(object source, GridSortCommandEventArgs e)
        {
            // Sorting and paging refresh the UpdatePanel so the grid is redrawn in the partial
            // postback.
            updUserPnl.Update();
        }

        protected void grdUsers_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            // Page sizes below 1 are cancelled, so the grid cannot switch to showing every row on
            // one page.
            updUserPnl.Update();
            // Prevent showing all rows at once since might be we have too much data
            if (e.NewPageSize < 1) { e.Canceled = true; }
        }

        protected void grdUsers_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            updUserPnl.Update();
        }

        protected void grdUsers_ItemCommand(object source, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "RegSelected":
                case "RegInsert":
                    // Marking the command cancelled stops the grid's own handling, so only the
                    // people picker opens.
                    e.Canceled = true;
                    // Open register account browser
                    ViewState["ParentId"] = "ComplianceUserMaint";
                    // A fresh GUID for each pick makes the cache key read back in GetSelectedUser
                    // unique to this selection.
                    ViewState["TaskId"] = System.Guid.NewGuid().ToString(); 
                    string url = string.Format("PeoplePickerPopUp.aspx?SessionId={0}&TaskId={1}&ParentId={2}", SessionId, ViewState["TaskId"], ViewState["ParentId"]);
                    ScriptManager.RegisterStartupScript(grdUsers, typeof(xcGrid), "RegScript", "OpenSelectUserWindow('" + url + "');", true);
                    break;

                case "DeleteSettings":
                case "RebindGrid":
                    // Process selected users
                    if (grdUsers.SelectedItems.Count > 0)
                    {
                        // Get the selected row properties
                        var users = from row in grdUsers.SelectedItems.Cast<GridDataItem>()
                                    select new { uid = row["UserId"].Text, tok = row["ComplianceRefreshToken"].Text, name = row["UserName"].Text };
                        // Each selected row is handled in turn: DeleteSettings deletes the user,
                        // and RebindGrid refreshes the user's tokens. The grid reloads only when
                        // at least one row was selected.
                        foreach (var user in users)
                        {
                            // Delete settings or refresh tokens for the user
                            if (e.CommandName == "DeleteSettings")
                                PIICommon.DeleteComplianceUsers(user.uid);
                            else PIICommon.RefreshUserTokens(user.uid);
                        }
                        LoadGrid();
                    }
                    break;

                default:
                    break;
            }
        }

        public xcAdminAction Master
        {
            get
            {
                // Casts the master page to xcAdminAction so that Page_Load can call SetHelp and
                // SetTitle.
                return (xcAdminAction)base.Master;
            }
        }
    }
}
