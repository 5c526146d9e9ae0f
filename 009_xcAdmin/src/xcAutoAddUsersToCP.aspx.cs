/*
 * Lets an administrator choose options for adding users to CP security groups and then run that
 * job at once or save it as a scheduled job. Page_Init creates the controller before Page_Load
 * hands it the postback state and wires the buttons, schedule hooks and selection events to the
 * master page's controls. Each run or save path copies the checkbox and dropdown values into the
 * controller with SetData and checks them with Validate. It then either calls PerformAction or
 * writes serialized parameters and selection to the master's job schedule. The controller can call
 * back through the public view methods to fill lists, apply saved data and set status.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Belvovan.Lib;
using System.Data.Common;
using xcAdmin.Logic;
using System.Web.UI.WebControls;
using cpPresenter.Presenter;
using cpPresenter.IView;
using Belvovan.CommonCore;

namespace xcAdmin
{
    public partial class xcAutoAddUsersToCP : xcPage,IAutoAddUsersToCPView
    {
        #region "Instance variables"

        /// <summary>
        /// Created in Page_Init, so every handler below relies on it existing before Page_Load
        /// runs.
        /// </summary>
        xcAutoAddUsersToCPController controller;
        /// <summary>
        /// One resource string serves as both the browser title and the master page heading.
        /// </summary>
        private string sRealTitle = xcAdminResources.AutoAddUsersToCP;

        #endregion

        #region "Buttons"

        /// <summary>
        /// The buttons belong to the master page and are only exposed here so this page can attach
        /// its handlers.
        /// </summary>
        protected xcButton btnCancel
        {
            get { return Master.btnCancel; }
        }

        protected xcButton btnRun
        {
            get { return Master.btnRun; }
        }

        protected xcButton btnReset
        {
            get { return Master.btnReset; }
        }

        #endregion

        #region "Protected Methods"

        #region "Event Handlers"

        protected void Page_Init(object sender, EventArgs e)
        {
            // The controller gets both this view and the master's controller, and it is built in
            // Init so it exists before InitView is called in Load.
            controller = new xcAutoAddUsersToCPController(this,Master.ctrlr );
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Passing IsPostBack lets the controller treat the first request differently from
            // postbacks.
            controller.InitView(IsPostBack);
            // When the master can run jobs asynchronously, the master handles run and cancel
            // itself, matching runGeneric and canCancel in InitControls. This page then attaches
            // no click handlers of its own.
            if (!Master.canRunAsync)
                btnCancel.Click += new EventHandler(btnCancel_Click);
            // Event subscriptions do not carry over between requests, so they are attached again
            // on every load.
            btnReset.Click += new EventHandler(btnReset_Click);

            if (!Master.canRunAsync)
                btnRun.Click += new EventHandler(btnRun_Click);

            // AfterLoad restores saved settings into the form, and getParmsXML captures the form
            // when the schedule is saved.
            Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            Master.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
        }

        /// <summary>
        /// A new selection can change which permission levels apply, so the list is rebuilt, but
        /// only on postbacks.
        /// </summary>
        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                controller.ResetPermissions();
                controller.SetPermissions();
                // Both controls are disabled first, and only the checkbox comes back, and only
                // when the new list has entries. The dropdown stays off until the checkbox is
                // toggled again.
                chkIncludePermissions.Enabled = false;
                ddlPermissions.Enabled = false;
                if (ddlPermissions.Items.Count > 0)
                {
                    chkIncludePermissions.Enabled = true;
                }
                // Only the permission update panel is refreshed, not the whole page.
                updDirectPerm.Update();
            }
        }

        /// <summary>
        /// Reading SelectedItem on both dropdowns requires each list to have a selected item.
        /// Setting e.isGood to false keeps the schedule from being saved.
        /// </summary>
        protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            controller.SetData(chkIncludeSCAdmins.Checked,
                                chkIncludeOwners.Checked,
                                chkIncludePermissions.Checked,
                                ddlPermissions.SelectedItem.Value,
                                ddlPermissions.SelectedItem.Text,
                                ddlCPSecurityGroups.SelectedItem.Value);

            if (!Validate())
            {
                e.isGood = false;
                return;
            }
            // The parameter and selection XML are written only after validation succeeds.
            Master.jobSchedule.parmXML = controller.SerializeData();
            Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(Master.getSelection());
            e.isGood = true;
        }

        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The permission list is filled before DeserializeData so the saved values have
                // items to match against.
                controller.SetPermissions();
            }
            // Saved parameters and the saved selection are restored only when an existing schedule
            // is opened on the first request.
            if (!IsPostBack && Master.jobSchedule.FormMaintMode == "Update")
            {
                String parmXML = Master.jobSchedule.parmXML;
                
                controller.DeserializeData(parmXML);
                Master.Selection.Refresh(Master.jobSchedule.selectionList);
            }
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // The master's generic checks run first, and the page-specific checks run only after
            // the controller holds the current values.
            if (!Master.GenericallyValidated)
            {
                return;
            }
            controller.SetData(chkIncludeSCAdmins.Checked,
                                chkIncludeOwners.Checked,
                                chkIncludePermissions.Checked,
                                ddlPermissions.SelectedItem.Value,
                                ddlPermissions.SelectedItem.Text,
                                ddlCPSecurityGroups.SelectedItem.Value);
            if (!Validate())
                return;
            
            controller.PerformAction();
            Master.showRunResults();
            // Hiding Run after a run stops the same form from being run again until Reset shows
            // the button.
            btnRun.Visible = false;
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            ResetControls();
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancellation goes through the progress monitor by the master's task ID, and the
            // status only reports that cancelling has started.
            new galsaRio.Logic.ProgressMonitor().Cancel(Master.TaskID);
            Master.SetStatus(xcAdminResources.Cancelling);
        }

        protected void btnHide_Click(object sender, EventArgs e)
        {
            // An empty URL with false just hides the report panel.
            ToggleReport("", false);
        }

        protected void ToggleReport(string sUrl, bool show)
        {
            Master.ToggleReport(sUrl, show);
        }

        #endregion

        #region "New Methods"

        public void InitControls()
        {
            MenuCommon.PageLoad(this, false);
            Title = sRealTitle;
            Master.SetTitle(sRealTitle);
            if (!IsPostBack)
            {
                // The checkbox starts disabled until a selection supplies permission levels.
                chkIncludePermissions.Enabled = false;
            }
            Master.IsSelectionPanelExpanded = true;
            Master.isSchedulingAvailable = true;
            Master.enforcePolicy = true;
            Master.jobSchedule.ParentActionMode = "Action";
            // The job code marks schedules saved from this page as this job type.
            Master.jobSchedule.sJobCode = "AutoAddUsersToCP";
            Master.pnlPicker.Visible = false;
            Master.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
            Master.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
            Master.HelpLink = Resources.Help.AutoAddUsersToCP;
            Master.runTimer = true;
            Master.runGeneric = Master.canRunAsync;
            Master.canCancel = Master.canRunAsync;

            btnCancel.Visible = false;
            // Reset skips validation so an invalid form can still be cleared.
            btnReset.CausesValidation = false;
        }

        protected void chkIncludePermissions_CheckedChanged(object sender, EventArgs e)
        {
            // Turning the option on or off always returns the dropdown to its first level, and the
            // dropdown is enabled only while the box is checked.
            if (ddlPermissions.Items.Count > 0)
            {
                ddlPermissions.Items[0].Selected = true;
            }
            ddlPermissions.Enabled = chkIncludePermissions.Checked;
            updDirectPerm.Update();
        }

        /// <summary>
        /// Saved values are applied only on the first request. Each dropdown first looks for a
        /// saved value match, then a text match, then falls back to the first item, which requires
        /// a non-empty list.
        /// </summary>
        public void SetControls(galsaRio.Logic.AAUser2CPData data)
        {
            if (!IsPostBack)
            {
                btnCancel.Visible = false;
                btnRun.Visible = true;

                chkIncludeOwners.Checked = data.IsOwnersGroupIncluded;
                // The checkbox is enabled here whatever the list holds, so saved settings that
                // include permissions stay editable.
                chkIncludePermissions.Enabled = true;
                chkIncludePermissions.Checked = data.IsPermissionLevelIncluded;
                chkIncludeSCAdmins.Checked = data.IsSiteCollectionAdminsIncluded;
                if (ddlPermissions.Items.FindItemByValue(data.PermissionLevel, true) != null)
                {
                    ddlPermissions.Items.FindItemByValue(data.PermissionLevel, true).Selected = true;
                }
                else if (ddlPermissions.Items.FindItemByText(data.PermissionLevel, true) != null)
                {
                    ddlPermissions.Items.FindItemByText(data.PermissionLevel, true).Selected = true;
                }
                else
                {
                    ddlPermissions.Items[0].Selected = true;
                }
                
                ddlPermissions.Enabled = data.IsPermissionLevelIncluded;

                if (ddlCPSecurityGroups.Items.FindItemByValue(data.CPSecurityGroup, true) != null)
                {
                    ddlCPSecurityGroups.Items.FindItemByValue(data.CPSecurityGroup, true).Selected = true;
                }
                else if (ddlCPSecurityGroups.Items.FindItemByText(data.CPSecurityGroup, true) != null)
                {
                    ddlCPSecurityGroups.Items.FindItemByText(data.CPSecurityGroup, true).Selected = true;
                }
                else
                {
                    ddlCPSecurityGroups.Items[0].Selected = true;
                }
            }
        }

        public void ResetControls()
        {
            Master.SetStatus("");
            btnCancel.Visible = false;
            btnRun.Visible = true;
            chkIncludeOwners.Checked = false;
            chkIncludePermissions.Checked = false;
            chkIncludeSCAdmins.Checked = false;
            // The permissions checkbox is disabled only when there are no levels to choose.
            // Otherwise the dropdown returns to its first entry.
            if (ddlPermissions.Items.Count == 0)
            {
                chkIncludePermissions.Enabled = false;
            }
            else
            {
                ddlPermissions.SelectedIndex = 0;
            }
            ddlPermissions.Enabled = false;
            // Setting index 0 assumes the security group list has at least one entry.
            ddlCPSecurityGroups.SelectedIndex = 0;
            string sUrl = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcAutoAddUsersToCP.aspx";
            ToggleReport(sUrl, false);
            btnRun.Visible = true;
            Master.jobSchedule.ParentActionMode = "Action";
        }

        public bool Validate()
        {
            WebControl wcInvalid = null;

            if (!controller.IsValid())
            {
                AlertMsgs.AddRange(controller.GetErrors());
                // Validation fails only if the controller reports errors. An invalid result with
                // no messages is treated as valid.
                if (AlertMsgs.Count > 0)
                {
                    // The alert is tied to the Run button and the master's button panel, with no
                    // single control marked invalid.
                    SetAlertProperties(btnRun,Master.updButtons,wcInvalid);
                    return false;
                }
            }

            return true;
        }

        public void SetStatus(string message)
        {
            Master.SetStatus(message);
        }

        /// <summary>
        /// Dictionary keys become the shown text and values the stored value, so a key "Contribute"
        /// with value "C" displays Contribute and submits C.
        /// </summary>
        public void SetPermissions(Dictionary<string, string> value)
        {
            ddlPermissions.Items.Clear();
            ddlPermissions.DataSource = value;
            ddlPermissions.DataValueField = "Value";
            ddlPermissions.DataTextField = "Key";
            ddlPermissions.DataBind();
            ddlPermissions.SelectedIndex = 0;
        }

        /// <summary>
        /// Each string is used as both the text and the value, and the first group is preselected.
        /// </summary>
        public void SetCPSecurityGroups(List<string> value)
        {
            ddlCPSecurityGroups.Items.Clear();
            ddlCPSecurityGroups.DataSource = value;
            ddlCPSecurityGroups.DataBind();
            ddlCPSecurityGroups.SelectedIndex = 0;
        }

        #endregion

        /// <summary>
        /// The typed cast throws InvalidCastException if the page runs under a master of another
        /// type.
        /// </summary>
        public new xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }

        #endregion
    }
}
