/*
 * Lets a user pick which alert event types to watch, using thirteen checkboxes in three groups:
 * site, site permissions and user permissions. The user can then run alert processing at once over
 * the master page's selection, or save the choice as a scheduled job's parameter XML. Page_Load
 * sets up the master page on the first request and wires the master's selection, schedule and
 * toolbar events on every request. Selection_AfterLoad builds AllBoxes, whose order maps each box
 * to an xcAlertType value. SetAlertData, SetAlertControls, SetData and Reset all depend on that
 * array being built first. Scheduling also pushes audit flags derived from the boxes through
 * SetAuditSetting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using xcAdmin.Logic;
using galsaRio.Logic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public class xcCPAlertsMgr : xcPage
    {
        public delegate void TaskRun(string taskID);

        protected UpdatePanel UpdatePanel2;
        protected UpdatePanel updSite;
        protected UpdatePanel updPermissions;
        protected Timer Timer1;
        protected xcLabel lblSiteHeader;
        protected xcCheckBox chckSiteAdded;
        protected xcCheckBox chckAudit;
        protected ChckSelectDeselect checkSelectSite;
        protected xcCheckBox chckSiteDeleted;
        protected xcLabel lblPermissionsHeader;
        protected xcLabel XcLabel2;
        protected xcLabel XcLabel3;
        protected xcCheckBox chckUnique;
        protected ChckSelectDeselect checkSelectSitePerm;
        protected xcCheckBox chckUserPermChg;
        protected ChckSelectDeselect checkSelectUserPerm;
        protected xcCheckBox chckInherit;
        protected xcCheckBox chckGroupAdd;
        protected xcCheckBox chckSitePermAdd;
        protected xcCheckBox chckGroupDel;
        protected xcCheckBox chckSitePermDel;
        protected xcCheckBox chckMemberAdd;
        protected xcCheckBox chckSitePermChg;
        protected xcCheckBox chckMemberDel;
        protected xcLabel lblAuditWarning;

        /// <summary>
        /// The cast throws InvalidCastException if the page runs under a master of another type, so
        /// every member below that uses myMaster depends on it.
        /// </summary>
        protected xcAdminActions myMaster => (xcAdminActions)Master;

        protected xcButton btnCancel => myMaster.btnCancel;
        protected xcButton btnRun => myMaster.btnRun;
        protected xcButton btnReset => myMaster.btnReset;
        protected TreeBuilder TreeBuilder1 => myMaster.TreeBuilderMaster;

        /// <summary>
        /// Holds the boxes in a fixed order where position i stands for xcAlertType value i + 1. It
        /// is rebuilt on each request in Selection_AfterLoad.
        /// </summary>
        private xcCheckBox[] AllBoxes;
        /// <summary>
        /// Filled by ValidateInput, or by jobSchedule_AfterLoad when an existing job is loaded.
        /// btnRun_Click and Schedule_getParmsXML read it only after ValidateInput has refreshed it.
        /// </summary>
        private xcAlertData alertData;

        public string TaskName
        {
            get
            {
                // Falls back to "DeleteUser" only when the property is still unset. Page_Load
                // stores "SetCollection" instead when the query string gives no TASK.
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "DeleteUser";

                return (string)Properties["TaskName"];
            }
        }
        #region "Page Events"

        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                btnCancel.Visible = false;
                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;

                Properties["TaskName"] = Request.QueryString["TASK"];
                if (Properties["TaskName"] == null || TaskName == "")
                {
                    Properties["TaskName"] = "SetCollection";
                }

                myMaster.pnlPicker.Visible = false;

                TreeBuilder1.trvTB.Mode = "SITE";
                TreeBuilder1.QuickSearch.SetMode("SITE");

                myMaster.HelpLink = Help.SetAlerts;
                myMaster.SetTitle(Title);

                myMaster.jobSchedule.ParentActionMode = "Alert";
                myMaster.jobSchedule.sJobCode = "ALERT";

                myMaster.panelReport.Visible = false;

                myMaster.btnXml.Visible = false;
            }

            // These handlers are attached on every request, postbacks included, because event
            // subscriptions are not kept between requests.
            myMaster.GetNewTaskID();
            myMaster.Selection.AfterLoad += Selection_AfterLoad;
            myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
            myMaster.jobSchedule.getParmsXML += Schedule_getParmsXML;

            if(IsPostBack)
            {
                try
                {
                    // On postbacks a form digest, fetched under elevated privileges, is written to
                    // the hidden field __REQUESTDIGEST. Any failure is swallowed and the page
                    // carries on without it.
                    xcSecurity.RunWithElevatedPrivileges(() => { ClientScript.RegisterHiddenField("__REQUESTDIGEST", SPAccessA.GetFormDigestString()); });
                }
                catch { }
            }

            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnReset.Click += new EventHandler(btnReset_Click);
            btnRun.Click += new EventHandler(btnRun_Click);
        }

        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Only on the first load of a job opened for "Update" are the checkboxes restored from
            // the job's saved parameter XML.
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                string parm = myMaster.jobSchedule.parmXML;
                alertData = new xcAlertData();
                alertData.XMLDeserialize(parm);
                SetAlertControls();
            }
        }

        void Selection_AfterLoad(object sender, EventArgs e)
        {
            // This order fixes the enum mapping. chckSiteAdded is value 1, chckAudit is 3,
            // chckUnique is 4 and chckMemberDel is 13. Reordering or inserting boxes changes what
            // saved jobs restore to.
            xcCheckBox[] siteBoxes = new xcCheckBox[] { chckSiteAdded, chckSiteDeleted, chckAudit };
            List<xcCheckBox> siteAll = new List<xcCheckBox>();
            siteAll.AddRange(siteBoxes);
            xcCheckBox[] siteBoxesPerm = new xcCheckBox[] { chckUnique, chckInherit, chckSitePermAdd, chckSitePermDel, chckSitePermChg };
            siteAll.AddRange(siteBoxesPerm);
            xcCheckBox[] siteUserPerm = new xcCheckBox[] { chckUserPermChg, chckGroupAdd, chckGroupDel, chckMemberAdd, chckMemberDel };
            siteAll.AddRange(siteUserPerm);
            AllBoxes = siteAll.ToArray();

            // Each select/deselect control toggles only its own group. The two permission groups
            // share the updPermissions panel.
            checkSelectSite.AddAssociatedCheckBoxes(siteBoxes);
            checkSelectSite.updPanel = updSite;
            checkSelectSitePerm.AddAssociatedCheckBoxes(siteBoxesPerm);
            checkSelectSitePerm.updPanel = updPermissions;
            checkSelectUserPerm.AddAssociatedCheckBoxes(siteUserPerm);
            checkSelectUserPerm.updPanel = updPermissions;

            if (!IsPostBack)
            {
                myMaster.ToggleToolbar("itemSchedule");
            }
        }

        protected void Timer1_Tick(object sender, EventArgs e)
        {
        }

        bool ValidateInput()
        {
            bool isValid = true;
            string[] array = new string[] { "" };

            // check for valid input
            alertData = SetAlertData();
            // With no box checked the alert list is empty, and the NoTask message is shown beside
            // btnRun while updSite is refreshed.
            if (alertData.alerts.Count == 0)
            {
                array[0] = Belvovan.CommonCore.xcAdminResources.NoTask;
                isValid = false;
            }

            if (!isValid)
            {
                MenuCommon.DisplayMessages(array, btnRun, myMaster.updButtons, chckSiteAdded);
                updSite.Update();
            }

            return isValid;
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            // check if all fields are chosen
            if (!myMaster.GenericallyValidated) return;

            if (!ValidateInput()) return;

            // The look-back start defaults to ten days before now; a start date picked in the
            // schedule control overrides it.
            DateTime timeSince = DateTime.Now.AddDays(-10);
            if (myMaster.jobSchedule.txtStartTime.SelectedDate.HasValue)
            {
                timeSince = myMaster.jobSchedule.txtStartTime.SelectedDate.Value;
            }

            xcCPAlertsMgrData job = new xcCPAlertsMgrData();
            job.EventTypes = alertData.alerts;
            // The text returned for the current selection, event types and start time is shown as
            // the run report.
            myMaster.ResultsLiteral.Text = xcSchedule.ProcessAlertsNow(myMaster.Selection.SelectionList, job, timeSince);
            myMaster.updframe.Update();

            myMaster.ToggleReport("", true);
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            Reset();
        }
        #endregion

        #region "Private Functions"

        /// <summary>
        /// Returns the page to a fresh state: a new task ID, a cleared status, report, tree and
        /// results, and all boxes unchecked.
        /// </summary>
        void Reset()
        {
            myMaster.GetNewTaskID();
            myMaster.SetStatus("");
            myMaster.ToggleReport("", false);
            TreeBuilder1.Reset();
            myMaster.panelReport.Visible = false;
            myMaster.ResultsLiteral.Text = "";
            myMaster.updframe.Update();
            LibCommon.CheckCheckboxes(false, AllBoxes);
            UpdatePanel2.Update();
        }

        #endregion

        #region "Protected Functions"

        /// <summary>
        /// Starts from the "None" flags and walks AllBoxes in order, skipping chckSiteAdded and
        /// chckAudit, so those two never set setAudit here. chckSiteDeleted adds "ChildDelete" and
        /// the loop continues. The first checked permission box adds "SecurityChange" and stops the
        /// loop. For example, chckSiteDeleted plus chckInherit gives None, then ChildDelete, then
        /// SecurityChange.
        /// </summary>
        public CollectionData SetData()
        {
            CollectionData collectionData = new CollectionData();
            Belvovan.OuterModel.Operations.CPAudit.SetAuditFlags(collectionData, "None", false);
            foreach (xcCheckBox box in AllBoxes)
            {
                if (box.Checked && box != chckSiteAdded && box != chckAudit)
                {
                    collectionData.setAudit = true;
                    collectionData.addAudit = true;
                    if (box == chckSiteDeleted)
                    {
                        Belvovan.OuterModel.Operations.CPAudit.SetAuditFlags(collectionData, "ChildDelete", false);
                        continue;
                    }
                    else
                    {
                        Belvovan.OuterModel.Operations.CPAudit.SetAuditFlags(collectionData, "SecurityChange", true);
                        break;
                    }
                }
            }

            return collectionData;
        }
        public xcAlertData SetAlertData()
        {
            xcAlertData alertData = new xcAlertData();
            
            // Values come out in ascending order. For example, chckSiteDeleted (index 1) and
            // chckUnique (index 3) give types 2 and 4.
            for (int i = 0; i < AllBoxes.Length; i++)
            {
                if (AllBoxes[i].Checked)
                {
                    alertData.alerts.Add((xcAlertType)(i + 1));
                }
            }

            return alertData;
        }

        public void SetAlertControls()
        {
            // Every box is cleared first so that boxes absent from the loaded data end up
            // unchecked. Each stored value must lie between 1 and AllBoxes.Length.
            LibCommon.CheckCheckboxes(false, AllBoxes);
            foreach (xcAlertType alert in alertData.alerts)
            {
                AllBoxes[(int)alert - 1].Checked = true;
            }
        }

        void Schedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            // ValidateInput must run first because it refreshes alertData. Short-circuiting means
            // the audit settings are applied only after both validations pass.
            if (!ValidateInput() || !myMaster.scheduleControl.ValidateForm() || !SetAuditSetting())
            {
                e.isGood = false;
                return;
            }

            myMaster.jobSchedule.parmXML = alertData.XMLSerialize();
            myMaster.jobSchedule.selectionXML = Logic.xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }

        /// <summary>
        /// Applies audit settings to the selected collection only when SetData reports setAudit. It
        /// returns true when there is nothing to apply. An exception is written to the status and
        /// yields false, which stops the schedule from being saved.
        /// </summary>
        public bool SetAuditSetting()
        {
            Actions actions = new Actions(Context);
            try
            {
                CollectionData set = SetData();
                if (set != null && set.setAudit)
                {
                    actions.ManageCollections(myMaster.TaskID, xcSecurity.LoginUser.LoginName, set, Actions.GetGuid(this), Actions.GetRootType(this));
                    myMaster.SetStatus(MenuCommon.GetActionStatus(set));

                    myMaster.panelReport.Visible = true;
                    myMaster.ResultsLiteral.Text = "";
                    myMaster.updframe.Update();
                    myMaster.showRunResults();
                }

                return true;
            }
            catch (Exception ex)
            {
                myMaster.SetStatus(CoreCommon.GetExceptionString(ex));
                return false;
            }
        }
        #endregion
    }
}
