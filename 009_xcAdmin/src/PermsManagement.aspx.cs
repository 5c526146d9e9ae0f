/*
 * Code-behind for a permissions management page that dissolves or deletes group associations,
 * keeps each member group's two sync options consistent, and holds lookup tables that map action
 * and report keys to other names. DissolveAssociation and the checkbox handlers both call
 * GroupMgmtSupport for the change. Each then rebinds xcGridMembers and refreshes the updmembers
 * panel so the grid shows the new state. Selection state is read from the grids' selected rows,
 * and after a dissolve it is reset through SelectedModelGroupMgmtId.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using cpPresenter.IView;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using System.Data.SqlClient;
using cpPresenter.Presenter;
using cpPresenter;
using Telerik.Web.UI;


using galsaRio.Logic;

using Microsoft.SharePoint.Taxonomy;

using xcAdmin.Logic;






namespace xcAdmin
{
    public partial class xcPermsManagement : xcPage, IPermsMgrView, xcIView
    {





        /// <summary>
        /// Takes the delete path, with an action-status report and a results view, only when both
        /// flags are true; any other combination is reported as a plain dissolve.
        /// </summary>
        private void DissolveAssociation(bool blnDeleteMaster, bool blnDeleteMembers)
        {
            string retVal = String.Empty;
            string resultStr = String.Empty;
            try
            {
                retVal = GetSelectedModelId();
                // A new task ID is requested first so that the Master.TaskID passed to
                // DissolveAssoc belongs to this operation.
                this.Master.GetNewTaskID();
                UsrMgrData data = new UsrMgrData();
                GroupMgmtSupport.DissolveAssoc(data, retVal, blnDeleteMaster, blnDeleteMembers, Master.TaskID);

                if (blnDeleteMaster & blnDeleteMembers)
                {
                    resultStr = xcAdminResources.GrpMgr_AssocDeleted + ". " + MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN;
                    showActionResults();
                }
                else
                {
                    resultStr = xcAdminResources.GrpMgr_AssocDissolved;
                }

                SetStatus(resultStr);
            }
            catch (Exception ex)
            {
                // On failure the message uses the same delete-or-dissolve split, and the exception
                // text is shown as a warning instead of being rethrown.
                resultStr = blnDeleteMaster & blnDeleteMembers ? xcAdminResources.GrpMgr_FailedDeleteAssoc : xcAdminResources.GrpMgr_FailedDissolveAssoc;
                ShowMessage("", resultStr + ": " + ex.Message, xcPageProto.AlertType.Warn);
            }
            // This runs after both success and failure. It clears the selected model to "-1",
            // reloads the master groups and both grids, and re-enables the link buttons only if
            // rows are still selected.
            this.SelectedModelGroupMgmtId = "-1";
            this.GetAllMasterGroups();
            ReloadLinkMasterGrid();
            this.xcGridMembers.Rebind();
            this.updmembers.Update();
            SetLinkGroupButtons(GetSelectedMasterRowCount() > 0);
            SetLinkmemberButtons(GetSelectedDependentRowCount() > 0);
        }

        /// <summary>
        /// Returns the GROUPMGMTID cell text of each selected row in the members grid, or an empty
        /// list when no row is selected.
        /// </summary>
        private List<string> GetSelectedDependentIdList()
        {
            List<string> retVal = new List<string>();

            foreach (GridDataItem item in this.xcGridMembers.SelectedItems)
            {
                retVal.Add(item["GROUPMGMTID"].Text);
            }

            return retVal;
        }

        /// <summary>
        /// Shared handler, where bMembershipsChanged tells which box fired. It keeps at least one
        /// option checked. For example, if memberships is unchecked while permissions is already
        /// off, permissions is turned back on and (false, true) is saved.
        /// </summary>
        protected void cbSyncOptions_CheckedChanged(object sender, EventArgs e, bool bMembershipsChanged)
        {
            // The cast chain assumes the checkbox sits directly in a grid cell whose parent is the
            // data row.
            GridDataItem dataItem = ((GridTableCell)((xcCheckBox)sender).Parent).Parent as GridDataItem;
            xcCheckBox cbMembership = (xcCheckBox)dataItem.FindControl("cbSyncMemberships");
            xcCheckBox cbPermissions = (xcCheckBox)dataItem.FindControl("cbSyncPermissions");

            if (bMembershipsChanged && !cbMembership.Checked && !cbPermissions.Checked)           //Both boxes get checked at the same time and Memberships checkbox was unchecked
            {
                cbPermissions.Checked = true;
            }
            else if (!bMembershipsChanged && !cbPermissions.Checked && !cbMembership.Checked)     //Both boxes get checked at the same time and Permissions checkbox was unchecked
            {
                cbMembership.Checked = true;
            }

            string strGroupMgmtId = dataItem["GROUPMGMTID"].Text;

            if (cbMembership != null && cbPermissions != null)
                GroupMgmtSupport.UpdateGroupOptions(strGroupMgmtId, cbMembership.Checked, cbPermissions.Checked);
            this.xcGridMembers.Rebind();
            this.updmembers.Update();
            this.btnUnLinkMembers.Enabled = GetSelectedDependentRowCount() > 0;
        }

        protected void cbSyncMembership_CheckedChanged(object sender, EventArgs e)
        {
            cbSyncOptions_CheckedChanged(sender, e, true);
        }

        protected void cbSyncPermissions_CheckedChanged(object sender, EventArgs e)
        {
            cbSyncOptions_CheckedChanged(sender, e, false);
        }



        #region - permissions management -

        /// <summary>
        /// Keys are action identifiers and values are the operation names they are looked up as.
        /// </summary>
        private Dictionary<string, string> actionxref = new Dictionary<string, string>
            {
                { "DupSiteSecurity", "DuplicateSitePermissions" },
                { "AddUsersToSPGroup", "AddUser2Group" },
                { "DupPermsFromUser", "DuplicateUser" },
                { "DirectUserPerms", "AddUser" },
                { "DelUserPerms", "DeleteUser" },
                { "DelSPGroupPerms", "DeleteGroupPerm" },
                { "DelSPGroup", "DeleteGroup" }
            };

        /// <summary>
        /// Maps report identifiers to report names, each of which has the xcr prefix.
        /// </summary>
        private Dictionary<string, string> reportOperationxref = new Dictionary<string, string>
            {
                { "RptOrphanedDomainUsers", "xcrGhostUsers" },
                { "RptCompUserAnal", "xcrComprehensiveUserReport" },
                { "RptSPGroupAnal", "xcrSPGroupPermissions" },
                { "RptListPerms", "xcrRightsBySiteUserList" },
                { "RptPermChangesSite", "xcrCompRightsChangesBySite" },
                { "RptPermChangesUser", "xcrCompRightsChangesByUser" },
                { "RptSitePermsSite", "xcrRightsBySiteUser" },
                { "RptSitePermsUser", "xcrRightsByUserSite" },
                { "RptCompSitePermsSite", "xcrCompRightsBySiteUser" },
                { "RptCompSitePermsUser", "xcrCompRightsByUserSite" }
            };

        /// <summary>
        /// Public and created empty with each page instance.
        /// </summary>
        public List<string> messages = new List<string>();
        #endregion

        /// <summary>
        /// Public static and not readonly, so any code can reassign these key strings.
        /// </summary>
        public static string NodeSelection = "NODESELECTION";
        public static string CommonScope = "COMMONSCOPE";


    }
}
