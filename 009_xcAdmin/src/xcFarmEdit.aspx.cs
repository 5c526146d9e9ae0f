/*
 * Lists farms in a grid and lets the user edit a farm's name and URL or delete a farm, reloading
 * the grid after every command. Grid loading, row binding, updates and deletes run inside
 * RunWithElevatedPrivileges. Deletion takes two requests: the delete command saves the farm GUID
 * in ViewState and registers a radconfirm prompt, and the answer comes back as an AJAX request
 * whose Yes or No sets the second DeleteFarm argument. The ComplianceLimit column shows only when
 * the license stamp lacks the PII feature, and only the current farm's row gets its decrypted
 * limit.
 */
namespace xcAdmin {
    using System;
    using System.Linq;
    using galsaRio.Logic;
    using Belvovan.Core.Logic.Selection;
    using Belvovan.Core.Logic.Details;

    /// <summary>
    /// FarmEdit page
    /// </summary>
    public partial class xcFarmEdit : Belvovan.Lib.xcPage {
        /// <summary>
        /// The current farm guid
        /// </summary>
        private string currentFarmGuid;

        /// <summary>
        /// Gets the master page property
        /// </summary>
        /// <value>The master.</value>
        public xcAdminAction Master {
            // Hides the base Master property with one cast to xcAdminAction; under any other
            // master type the cast throws.
            get { return (xcAdminAction)base.Master; }
        }

        /// <summary>
        /// Gets the current farm guid
        /// </summary>
        /// <value>The home farm GUID.</value>
        public string homeFarmGuid {
            get { return currentFarmGuid; }
        }

        /// <summary>
        /// Bug 43337 - [TR20121119-02] Unable to edit other products compliance periods
        /// Checking against the new version of the license (from 7.5.2478 +) - which always contains the PII feature
        /// </summary>
        /// <value>
        ///   <c>true</c> if [using temporary PII license]; otherwise, <c>false</c>.
        /// </value>
        public bool usingTempPIILicense {
            get {
                // True when the PII feature value is not found in the Features of the license
                // stamp for this session and the current version.
                return CPLicenseActivator.GetStamp(base.SessionId, Common.GetCPCurrentVersion(false), true).Features.IndexOf(xcStandardLib.BelvovanValue.getFeature("PII")) < 0;
            }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e) {
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            // The current farm GUID is read on every request, postbacks included, because
            // ItemDataBound compares each row with it.
            currentFarmGuid = GetCurrentFarmGuid();
            if (!IsPostBack) {
                Master.SetHelp(Resources.Help.xcFarmEdit);
                Master.SetTitle(this.Title);
                LoadGrid();
                // The column's visibility follows the license check and is set on first load only.
                xcGridFarm.MasterTableView.GetColumn("ComplianceLimit").Display = usingTempPIILicense;
            }
        }

        /// <summary>
        /// Handles the DeleteCommand event of the xcGridFarms control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridCommandEventArgs"/> instance containing the event data.</param>
        protected void xcGridFarm_DeleteCommand(object source, Telerik.Web.UI.GridCommandEventArgs e) {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                // The GUID is saved in ViewState because the delete itself happens on a later AJAX
                // request, after the user answers the prompt.
                ViewState["FarmGuid"] = (e.Item as Telerik.Web.UI.GridDataItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["FARMGUID"].ToString();
                // The prompt is registered at most once per request, under the key conScript.
                if (!Page.ClientScript.IsStartupScriptRegistered("conScript")) {
                    System.Web.UI.ScriptManager.RegisterStartupScript(Page, Page.GetType(), "conScript", "radconfirm('" + Belvovan.CommonCore.xcAdminResources.DeleteFarmWithData + "', promptCallBackFn);", true);
                }
            }));
            LoadGrid();
        }

        /// <summary>
        /// Handles the CancelCommand event of the xcGridFarms control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridCommandEventArgs"/> instance containing the event data.</param>
        protected void xcGridFarm_CancelCommand(object source, Telerik.Web.UI.GridCommandEventArgs e) {
            LoadGrid();
        }

        /// <summary>
        /// Handles the UpdateCommand event of the xcGridFarms control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridCommandEventArgs"/> instance containing the event data.</param>
        protected void xcGridFarm_UpdateCommand(object source, Telerik.Web.UI.GridCommandEventArgs e) {
            var item = e.Item as Telerik.Web.UI.GridEditableItem;
            // The farm GUID comes from the row's data key, and the name and URL from the edit
            // form's text boxes; the grid is rebound inside the elevated block and loaded again
            // afterwards.
            string farmGuid = item.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["FARMGUID"].ToString();
            var farmNameTb = (item.FindControl("FARMNAMETextBox") as Belvovan.Lib.xcTextBox);
            var farmUrl = (item.FindControl("URLTextBox") as Belvovan.Lib.xcTextBox);
            var farmname = farmNameTb.Text;
            var farmurl = farmUrl.Text;
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                Common.UpdateFarm(farmGuid, farmname, farmurl);
                xcGridFarm.MasterTableView.Rebind();
            }));
            LoadGrid();
        }

        /// <summary>
        /// Radajaxmanagers the1_ ajax request.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        protected void RadAjaxManager1_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e) {
            // Yes and No both delete the farm saved by the delete command and differ only in the
            // boolean passed to DeleteFarm; any other argument just reloads the grid.
            if (e.Argument == "Yes") {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                    Common.DeleteFarm(this.ViewState["FarmGuid"].ToString(), true);
                }));
            }
            else if (e.Argument == "No") {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                    Common.DeleteFarm(this.ViewState["FarmGuid"].ToString(), false);
                }));
            }
            LoadGrid();
        }

        /// <summary>
        /// Loads the grid Filter
        /// </summary>
        private void LoadGrid() {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                // refresh farm resource list filter by res guid list
                this.xcGridFarm.DataSource = Linq.GetFarmDisconnectedList().ToArray();
                this.xcGridFarm.DataBind();
            }));
        }

        /// <summary>
        /// Handles the EditCommand event of the xcGridFarms control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridCommandEventArgs"/> instance containing the event data.</param>
        protected void xcGridFarm_EditCommand(object source, Telerik.Web.UI.GridCommandEventArgs e) {
            LoadGrid();
        }

        /// <summary>
        /// Gets the current farm GUID.
        /// </summary>
        /// <returns>Current farm GUID</returns>
        private string GetCurrentFarmGuid() {
            return galsaRio.Logic.SPAccess.getFarmGuid().ToString();
        }

        /// <summary>
        /// Handles the ItemDataBound event of the xcGridFarm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridItemEventArgs"/> instance containing the event data.</param>
        protected void xcGridFarm_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e) {
            var dataItem = e.Item as Telerik.Web.UI.GridDataItem;
            if (dataItem != null) {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(new Action(delegate {
                    var itemObj = dataItem == null ? null : dataItem.DataItem;
                    var item = itemObj as xcFarm;

                    // Only the current farm's row with a non-empty ComplianceLimit has its cell
                    // replaced by the decrypted value; all other rows keep their bound text.
                    if (item.FARMGUID.ToString() == currentFarmGuid && itemObj != null && item != null && !string.IsNullOrEmpty(item.ComplianceLimit)) {
                        string limit = "";
                        Belvovan.Core.Logic.ActDirGroupUserSupport.Decrypt(item.ComplianceLimit, ref limit);
                        dataItem["ComplianceLimit"].Text = limit;
                    }
                }));
            }
        }

        protected void xcGridFarm_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e) {
            string test = e.CommandName;
            // The RegSelected command is cancelled for the grid; instead it opens the PII
            // registration page in a client window, with the session ID in its query string.
            if (test == "RegSelected") {
                e.Canceled = true;
                string popupScript = string.Format("cpRegistrationPII.aspx?SessionId={0}", base.SessionId);
                System.Web.UI.ScriptManager.RegisterStartupScript(xcGridFarm, typeof(Belvovan.Lib.xcGrid), "RegScript", "OpenRegistrationWindow('" + popupScript + "');", true);
            }
        }

    }
}
