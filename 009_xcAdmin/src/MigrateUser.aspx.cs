/*
 * Code-behind for a page that moves one account's access to another account, with optional
 * excluded users and three option checkboxes. Page_Load wires the master page's buttons and
 * schedule events. On the first load it also sets up three people editors. A run or a schedule
 * save first calls SetData, which fills the shared data field from the controls. ValidatePage then
 * collects messages into AlertMsgs. On success, a run calls Actions.MigrateUsers at once, while a
 * schedule save serializes data and the selection to XML. When an existing schedule is opened for
 * update, AfterLoad reverses that XML back into the controls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

using galsaRio.Logic;
using xcAdmin.Logic;

using Belvovan.SPAccessCore;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.Operations;
namespace xcAdmin
{
    public partial class xcMigrateUser : Belvovan.Lib.xcPage
    {
        xcMigrateUserData data = new xcMigrateUserData();

        
        #region  Page events

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Master.SetTitle(xcAdminResources.MigrateUserTitle);
           
            // Event subscriptions are not kept between requests, so they are attached on every
            // load, postbacks included. When the master can run asynchronously, this page's Run
            // handler is skipped and runGeneric is set instead.
            if (!Master.canRunAsync)
            {
                Master.btnRun.Click += new EventHandler(btnRun_Click);
            }
            Master.btnReset.Click += new EventHandler(btnReset_Click);

            Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);

            if (!IsPostBack)
            {
                Master.btnRun.Visible = true;
                Master.btnReset.Visible = true;

                // Each editor takes at most one entity. ValidatePage adds a second guard in case
                // more than one still arrives.
                ctrlUsersToMigrate.pplEditor.SetMaximumEntities(1);
                ctrlMigrateTo.pplEditor.SetMaximumEntities(1);

                // MRU 1.0
                ctrlUsersToMigrate.pplEditor.SetMultiSelect(false);
                ctrlMigrateTo.pplEditor.SetMultiSelect(false);

                // With empty input allowed and the editor validators off, an empty editor does not
                // stop the postback. The rules are checked later through data.Validate.
                ctrlUsersToMigrate.pplEditor.SetAllowEmpty(true); // This will help to find users in Source SPServer
                ctrlUsersToMigrate.pplEditor.SetValidatorEnabled(false);
                ctrlExcludeUsers.pplEditor.SetAllowEmpty(true);
                ctrlMigrateTo.pplEditor.SetAllowEmpty(true); // This will help to find users in Source SPServer.
                ctrlMigrateTo.pplEditor.SetValidatorEnabled(false);

                Master.btnCancel.Visible = false;

                Master.isSchedulingAvailable = true;
                Master.enforcePolicy = true;
                Master.jobSchedule.sJobCode = "MigrateUser";
                Master.jobSchedule.ParentActionMode = "Action";
                
                // Help
                Master.HelpLink = Resources.Help.MigrateUser;

                Master.runGeneric = Master.canRunAsync;
                Master.canCancel  = Master.canRunAsync;

                lblMigrateTo.Text = GetLocalResourceObject("lblMigrateToResource1.Text").ToString(); 
                lblExclude.Text = GetLocalResourceObject("lblExcludeResource1.Text").ToString();
                cbVerifySid.Text = GetLocalResourceObject("cbVerifySidResource1.Text").ToString();
                cbProcessADGroups.Text = GetLocalResourceObject("cbProcessADGroupsResource1.Text").ToString();
                cbRemoveTargetPerm.Text = GetLocalResourceObject("cbRemoveTargetPermResource1.Text").ToString();

               

            }

        }

        /// <summary>
        /// Raised when the scheduler asks for the job parameters. Setting e.isGood to false with
        /// the alert texts in sMessage tells the scheduler not to accept them.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            SetData();
           
            if (!ValidatePage())
            {
                AlertMsgs.ToArray().CopyTo(Master.jobSchedule.sMessage,0);
                e.isGood = false;
                return;

            }

            Master.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(xcMigrateUserData));

            // The selection is stored in its own XML, apart from the parameters, and AfterLoad
            // restores it through Master.Selection.Refresh.
            Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(Selection1.getSelection(this));
            e.isGood = true;

        }


        /// <summary>
        /// Runs only on the first load of a schedule opened in Update mode. A new schedule keeps
        /// the blank controls.
        /// </summary>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            //SCHEDULE
            if (!IsPostBack)
            {

                if (Master.jobSchedule.FormMaintMode == "Update")
                {

                    data = CoreCommon.DeserializeXMLToObject<xcMigrateUserData>(Master.jobSchedule.parmXML);
                    Master.Selection.Refresh(Master.jobSchedule.selectionList);

                    cbVerifySid.Checked = data.blnVerifySid;
                    cbProcessADGroups.Checked = data.blnProcessADGrps;
                    cbRemoveTargetPerm.Checked = data.blnRemovePermOfTargetAcc;

                    if (data.excludeUsers != string.Empty)
                    { ctrlExcludeUsers.pplEditor.SetCommaSeparatedAccounts(data.excludeUsers); }
                    
                    // MRU 1.0
                    string sMigrateFromValues = "";
                    string sMigrateToValues = "";
                    // Builds two parallel comma lists, one from the keys and one from the values,
                    // so source and target stay matched by position. Each list starts with a
                    // comma: pairs {a→b, c→d} give ",a,c" and ",b,d".
                    foreach (KeyValuePair<string, string> kvp in data.migrateUsers)
                    {
                        sMigrateFromValues = sMigrateFromValues + "," + kvp.Key.ToString();
                        sMigrateToValues = sMigrateToValues + "," + kvp.Value.ToString();
                    }
                    ctrlUsersToMigrate.pplEditor.SetCommaSeparatedAccounts(sMigrateFromValues);
                    ctrlMigrateTo.pplEditor.SetCommaSeparatedAccounts(sMigrateToValues);

                    // Refreshes the update panel so the restored values appear.
                    updMain.Update();
                }
            }
        }

    
        #endregion

        #region  Control events

        

        /// <summary>
        /// handles reset button clicks
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            // Clears every option and editor and shows Run again, which the Run handler hid after
            // its last run.
            cbProcessADGroups.Checked = false;
            cbVerifySid.Checked = false;
            cbRemoveTargetPerm.Checked = false;
            ctrlUsersToMigrate.pplEditor.UpdateUsers(new ArrayList());
            ctrlMigrateTo.pplEditor.UpdateUsers(new ArrayList());
            ctrlExcludeUsers.pplEditor.UpdateUsers(new ArrayList());

            Master.btnRun.Visible = true;
            Master.btnCancel.Visible = false;

        }

        /// <summary>
        /// handles run button click
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // SetData must come first, because ValidatePage checks the data field it fills.
            SetData();

            if (!ValidatePage())
            { return; }
        
            Actions action = new Actions();
            try
            {
                // The new task id is created before the call, because MigrateUsers receives
                // Master.TaskID.
                Master.GetNewTaskID();
                action.MigrateUsers(Master.TaskID, SPAccessC.GetUserName(), data, Actions.GetGuid(this), Actions.GetRootType(this), false);
                // On success the status combines the action's result with the report message. On
                // an exception it shows the exception text. Either way, the run results are shown
                // next.
                Master.SetStatus(MenuCommon.GetActionStatus(action.getDataHolder()) + " " + xcAdminResources.REPORTGEN);

            }
            catch (Exception ex)
            {
                Master.SetStatus(CoreCommon.GetExceptionString(ex));
            }

            Master.showRunResults();

            // Run stays hidden after any attempt until Reset makes it visible again.
            Master.btnRun.Visible = false;
            Master.updButtons.Update();
        }

        private void SetData()
        {
            // The checkbox flags are copied only when SetMigrateData returns true. Otherwise data
            // keeps the flags it already had.
            if (CPUserMgr.SetMigrateData(data, ctrlUsersToMigrate.pplEditor, ctrlMigrateTo.pplEditor, ctrlExcludeUsers.pplEditor))
            {
                data.blnVerifySid = cbVerifySid.Checked;
                data.blnProcessADGrps = cbProcessADGroups.Checked;
                data.blnRemovePermOfTargetAcc = cbRemoveTargetPerm.Checked;
            }
            
        }

        private bool ValidatePage()
        {
            // Replaces AlertMsgs with the list from Validate and then adds to it. Any message at
            // all stops the run or schedule save.
            AlertMsgs = data.Validate();

            // MRU 1.0
            if (ctrlMigrateTo.pplEditor.GetCPEntities(true, true).Count > 1 || ctrlUsersToMigrate.pplEditor.GetCPEntities(true, true).Count > 1)
            {
                AlertMsgs.Add(xcAdminResources.MigrateAlertMultiple);
            }

            if (AlertMsgs.Count > 0)
            {
                SetAlertProperties(Master.btnRun, Master.updButtons);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a 550 by 180 info popup explaining the remove-target-permissions option; it does
        /// not change any data.
        /// </summary>
        protected void imgRemoveTargetPerm_Click(object sender, EventArgs e)
        {
            AlertMsgs.Add(xcAdminResources.MigrateRemoveTargetPermInfo);
            SetAlertProperties(Master.btnRun, "", Master.updButtons, AlertType.Info, null, 550, 180);
        }
        #endregion 
    }
}
