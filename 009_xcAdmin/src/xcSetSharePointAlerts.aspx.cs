/*
 * Runs a page that builds a SharePoint alert definition from the alert form control and the master
 * page's item selection, then either inserts it at once or hands it to the job scheduler as
 * serialized XML. Page_Load sets up the master page on first load and re-wires its events on every
 * request. jobSchedule_AfterLoad restores a saved job into the form, and OnLoadComplete adjusts
 * the event-type controls to fit the selected item types. Both run and schedule paths share
 * AlertData, which GetParmValues fills from the form, and the sMessage/nMsg error buffer, which
 * ValidateForm fills.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using galsaRio.Logic;
using xcAdmin.Logic;
using galsaRio;
using Belvovan.CommonCore;

namespace xcAdmin
{
    public class xcSetSharePointAlerts : Belvovan.Lib.xcPage
    {
        #region Local parms

        /// <summary>
        /// Index of the next free slot in sMessage; ValidateForm advances it once per failed check.
        /// </summary>
        protected int nMsg;
        /// <summary>
        /// Set by reference in CheckSelectionTypes; when true, OnLoadComplete forces the event type
        /// to "All" and hides that choice.
        /// </summary>
        protected bool bOnlyItems;
        /// <summary>
        /// Set by reference in CheckSelectionTypes; read in Selection_AfterLoad to turn off
        /// bSuppressDiscussion on the alert form.
        /// </summary>
        public bool bIncludeDiscussion;
        protected System.Web.UI.UpdatePanel updSPMgr;
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected Belvovan.Lib.xcPanel pnlMgr;
        protected SPAlertMaint ctlAlertSet;
        /// <summary>
        /// Error buffer passed to DisplayMessages or copied to the scheduler; ValidateForm can fill
        /// at most three entries (title, users, email), matching its length.
        /// </summary>
        private string[] sMessage = new string[3];
        #endregion Local parms
        #region Properties

        /// <summary>
        /// Casts the page's master page to xcAdminActions, so this page only works under that
        /// master page type.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get
            {
                return (xcAdminActions)Master;
            }
        }

        /// <summary>
        /// Alert being edited, kept in the base page's Properties store under "AlertData"; it is
        /// replaced with a new instance on first load, on reset, and when a saved job is restored.
        /// </summary>
        public xcSharePointAlert AlertData
        {
            get { return ((xcSharePointAlert)Properties["AlertData"]); }
            set { Properties["AlertData"] = value; }
        }

        #endregion Properties
        #region Standard overrides

        /// <summary>
        /// Runs after load so that the selection read by CheckSelectionTypes is current; controls
        /// are only changed when the computed mode differs from the one the form already holds.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            ctlAlertSet.ddEventTypes.Width = 205;
            // Also refreshes bOnlyItems and bIncludeDiscussion, which the branch below relies on.
            string sMode = CheckSelectionTypes();
            if (ctlAlertSet.sRbMode != sMode)
            {
                ctlAlertSet.sRbMode = sMode;
                // On the first request the mode is only recorded here; control enabling and
                // visibility are changed only on postbacks.
                if (IsPostBack)
                {
                    ctlAlertSet.EnableControls();
                    if (bOnlyItems)
                    {
                        // Setting "All" before hiding the dropdown means GetParmValues later reads
                        // "All" as the event.
                        this.ctlAlertSet.ddEventTypes.SelectedValue = "All";
                        this.ctlAlertSet.ddEventTypes.Visible = false;
                        this.ctlAlertSet.lblEventType.Visible = false;
                    }
                    else
                    {
                        this.ctlAlertSet.ddEventTypes.Visible = true;
                        this.ctlAlertSet.lblEventType.Visible = true;
                    }
                    // Both update panels are refreshed explicitly so the partial postback sends
                    // the changed controls back to the browser.
                    this.ctlAlertSet.updRow2.Update();
                    this.ctlAlertSet.updAlert.Update();


                }

            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            string sCaption = Title;

            // Master-page setup runs once; the values set here are expected to persist across
            // postbacks.
            if (!Page.IsPostBack)
            {
                this.AlertData = new xcSharePointAlert();
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "SetSPAlerts";
                myMaster.jobSchedule.bAllowRecurring = true;
                myMaster.SetTitle(sCaption);
                myMaster.Selection.ChooseItems = true;
                myMaster.HelpLink = Resources.Help.SetSPAlerts;
                myMaster.Selection.EnableCheckboxes = false;
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;
                // Generic and cancellable running are both enabled only when the master page can
                // run the job asynchronously.
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;
                myMaster.btnRun.Visible = true;
                myMaster.btnReset.Visible = true;
                myMaster.btnCancel.Visible = false;
            }

            // Event subscriptions are not kept between requests, so they are attached again on
            // every load, postbacks included.
            myMaster.Selection.AfterLoad += Selection_AfterLoad;
            myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
            myMaster.jobSchedule.getParmsXML += jobSchedule_getParmsXML;
            myMaster.btnReset.Click += reset_Click;
            // run_Click is only wired for synchronous runs; when canRunAsync is true this page
            // attaches no handler to btnRun.
            if (!myMaster.canRunAsync)
            {
                myMaster.btnRun.Click += run_Click;
            }
            // Tells the alert form control it is in "Set" mode, on every request.
            ctlAlertSet.FormUseMode = "Set";

        }

        /// <summary>
        /// Synchronous run: reads the form into AlertData first, then validates the form controls;
        /// on success it inserts the alert under a new task ID and hides the Run button.
        /// </summary>
        protected void run_Click(object sender, EventArgs e)
        {
            if (!myMaster.GenericallyValidated)
            {
                return;
            }
            GetParmValues();
            if (ValidateForm())
            {
                myMaster.btnRun.Visible = false;
                string taskID = myMaster.GetNewTaskID();
                SPAlertsCommon.InsertSPAlert(this.AlertData, taskID, false);
                myMaster.showRunResults();
            }
            else
            {
                // Supplies a generic message when validation failed without recording any text.
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }
                MenuCommon.DisplayMessages(sMessage, myMaster.btnRun, myMaster.updButtons, myMaster.btnRun);
            }
        }

        /// <summary>
        /// Clears the form, starts a new empty AlertData and shows the Run button again;
        /// Array.Clear resets sMessage entries 0 and 1.
        /// </summary>
        public void reset_Click(object sender, EventArgs e)
        {
            Array.Clear(sMessage, 0, 2);
            ctlAlertSet.resetForm();
            this.AlertData = new xcSharePointAlert();
            myMaster.btnRun.Visible = true;
            myMaster.ToggleReport("", false);
        }

        /// <summary>
        /// Restores a saved job only on the first load in "Update" mode: the selection tree, the
        /// deserialized AlertData, and every form control that GetParmValues reads.
        /// </summary>
        private void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            myMaster.getSelection();
            if (!Page.IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);

                string parmXml = myMaster.jobSchedule.parmXML;
                this.AlertData = CoreCommon.DeserializeXMLToObject<xcSharePointAlert>(parmXml);
                ctlAlertSet.txtAlertTitle.Text = AlertData.sAlertTitle;

                ctlAlertSet.ddEventTypes.SelectedValue = AlertData.sEvent;
                ctlAlertSet.ddFrequency.SelectedValue = AlertData.sFrequency;
                // Called after the frequency is set so the form can adjust to the restored
                // frequency before the day and time are filled in below.
                ctlAlertSet.CheckFrequency();
                // Turns the stored filter code back into the matching radio button, the reverse of
                // the mapping in GetParmValues; an unknown code leaves no button checked.
                if (this.AlertData.sFilterCode == "Alerts_anything")
                {
                    ctlAlertSet.rbAnything.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_1")
                {
                    ctlAlertSet.rbAlerts1.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_2")
                {
                    ctlAlertSet.rbAlerts2.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_3")
                {
                    ctlAlertSet.rbAlerts3.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_4")
                {
                    ctlAlertSet.rbAlerts4.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_5")
                {
                    ctlAlertSet.rbAlerts5.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_6")
                {
                    ctlAlertSet.rbAlerts6.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_7")
                {
                    ctlAlertSet.rbAlerts7.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_8")
                {
                    ctlAlertSet.rbAlerts8.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_View")
                {
                    ctlAlertSet.rbAlertsView.Checked = true;
                }
                else if (this.AlertData.sFilterCode == "Alerts_0")
                {
                    ctlAlertSet.rbAnyChange.Checked = true;
                }
                // Joins the saved display names with commas for the people editor, e.g. ["Ann",
                // "Bob"] gives "Ann,Bob"; an empty list gives "".
                int nCount = 0;
                string sEnvString = "";
                foreach (string s in this.AlertData.sFullNames)
                {
                    if (nCount == 0)
                    {
                        sEnvString = s;
                    }
                    else
                    {
                        sEnvString = sEnvString + "," + s;
                    }
                    nCount++;
                }
                ctlAlertSet.pckUsers.pplEditor.SetCommaSeparatedAccounts(sEnvString);
                // Only the hour is stored, so a saved 14:30 comes back as today at 14:00; other
                // frequencies leave the day and time controls as they are.
                if (this.AlertData.sFrequency == "Daily")
                {
                    this.ctlAlertSet.rtpTime.SelectedDate = System.DateTime.Today.AddHours(this.AlertData.nHour);
                }
                else if (this.AlertData.sFrequency == "Weekly")
                {
                    this.ctlAlertSet.ddDay.SelectedValue = this.AlertData.sDay;
                    this.ctlAlertSet.rtpTime.SelectedDate = System.DateTime.Today.AddHours(this.AlertData.nHour);
                }
            }
        }

        /// <summary>
        /// On the first load, records the selection-based mode on the alert form and shows
        /// discussion options when the selection includes discussion content.
        /// </summary>
        private void Selection_AfterLoad(object sender, EventArgs e)
        {
            myMaster.getSelection();
            if (!Page.IsPostBack)
            {
                myMaster.Selection.EnableCheckboxes = false;
                ctlAlertSet.sRbMode = CheckSelectionTypes();
                if (bIncludeDiscussion)
                {
                    ctlAlertSet.bSuppressDiscussion = false;
                }
            }
        }

        /// <summary>
        /// Scheduler callback: validation runs before GetParmValues here, the opposite order to
        /// run_Click; on failure the messages are copied into the scheduler's buffer and e.isGood
        /// is set to false so the scheduler can stop.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!ValidateForm())
            {
                sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }
            else
            {
                GetParmValues();
                // The alert and the current selection are serialized separately, and
                // jobSchedule_AfterLoad later restores both in update mode.
                string parmXML = CoreCommon.SerializeObjectToXML(this.AlertData, typeof(xcSharePointAlert));
                myMaster.jobSchedule.parmXML = parmXML;
                myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
                e.isGood = true;
            }
        }

        #endregion Standard overrides
        #region Subroutined

        /// <summary>
        /// Copies every form value into AlertData, overwriting earlier values; the user login,
        /// email and display-name lists are cleared and refilled together, so entry i of each
        /// describes the same person.
        /// </summary>
        private void GetParmValues()
        {
            List<CPUserEntity> li = new List<CPUserEntity>();
            li.Clear();

            AlertData.sFrequency = ctlAlertSet.ddFrequency.SelectedValue;
            AlertData.sEvent = ctlAlertSet.ddEventTypes.SelectedValue;
            AlertData.sAlertTitle = ctlAlertSet.txtAlertTitle.Text;
            li.AddRange(ctlAlertSet.pckUsers.pplEditor.GetCPEntities(false, false));
            AlertData.sUserLogin.Clear();
            AlertData.sUserEmail.Clear();
            AlertData.sFullNames.Clear();
            foreach (CPUserEntity cpu in li)
            {
                AlertData.sUserLogin.Add(cpu.Login);
                AlertData.sUserEmail.Add(cpu.Email);
                AlertData.sFullNames.Add(cpu.DisplayName);
            }
            AlertData.sDay = ctlAlertSet.ddDay.SelectedValue;
            // With no time picked the hour defaults to 0; otherwise only the hour is kept and
            // minutes are dropped.
            if (this.ctlAlertSet.rtpTime.SelectedDate != null)
                AlertData.nHour = this.ctlAlertSet.rtpTime.SelectedDate.Value.Hour;
            else
                AlertData.nHour = 0;
            // Checked in a fixed order, so the first checked button wins; when none of these is
            // checked the filter falls back to "Alerts_0" with the any-change text.
            if (ctlAlertSet.rbAnything.Checked)
            {
                AlertData.sFilterCode = "Alerts_anything";
                AlertData.sFilterText = ctlAlertSet.rbAnything.Text;
            }
            else if (ctlAlertSet.rbAlerts1.Checked)
            {
                AlertData.sFilterCode = "Alerts_1";
                AlertData.sFilterText = ctlAlertSet.rbAlerts1.Text;
            }
            else if (ctlAlertSet.rbAlerts2.Checked)
            {
                AlertData.sFilterCode = "Alerts_2";
                AlertData.sFilterText = ctlAlertSet.rbAlerts2.Text;
            }
            else if (ctlAlertSet.rbAlerts3.Checked)
            {
                AlertData.sFilterCode = "Alerts_3";
                AlertData.sFilterText = ctlAlertSet.rbAlerts3.Text;
            }
            else if (ctlAlertSet.rbAlerts4.Checked)
            {
                AlertData.sFilterCode = "Alerts_4";
                AlertData.sFilterText = ctlAlertSet.rbAlerts4.Text;
            }
            else if (ctlAlertSet.rbAlerts5.Checked)
            {
                AlertData.sFilterCode = "Alerts_5";
                AlertData.sFilterText = ctlAlertSet.rbAlerts5.Text;
            }
            else if (ctlAlertSet.rbAlerts6.Checked)
            {
                AlertData.sFilterCode = "Alerts_6";
                AlertData.sFilterText = ctlAlertSet.rbAlerts6.Text;
            }
            else if (ctlAlertSet.rbAlerts7.Checked)
            {
                AlertData.sFilterCode = "Alerts_7";
                AlertData.sFilterText = ctlAlertSet.rbAlerts7.Text;
            }
            else if (ctlAlertSet.rbAlerts8.Checked)
            {
                AlertData.sFilterCode = "Alerts_8";
                AlertData.sFilterText = ctlAlertSet.rbAlerts8.Text;
            }
            else if (ctlAlertSet.rbAlertsView.Checked)
            {
                AlertData.sFilterCode = "Alerts_View";
                AlertData.sFilterText = ctlAlertSet.rbAlertsView.Text;
            }
            else
            {
                AlertData.sFilterCode = "Alerts_0";
                AlertData.sFilterText = ctlAlertSet.rbAnyChange.Text;
            }

            // Fixed values for every alert created from this page, together with the current
            // selection list.
            AlertData.sStatus = "On";
            AlertData.Item = "";
            AlertData.blnPropagate2Lists = true;
            AlertData.selection = myMaster.Selection.SelectionList;
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, and adds one message to
        /// sMessage for each failed check.
        /// </summary>
        private bool ValidateForm()
        {
            bool bValidated = true;
            if (string.IsNullOrEmpty(ctlAlertSet.txtAlertTitle.Text.Trim()))
            {
                sMessage[nMsg] = xcAdminResources.MustEnterAlertTitle;
                nMsg++;
                bValidated = false;
            }
            // The "no users" message is skipped when the people editor reports multiple matches,
            // so that case falls through to the isValidated check and its message instead.
            if (ctlAlertSet.pckUsers.pplEditor.GetCPEntities(false, false).Count == 0 && !ctlAlertSet.pckUsers.pplEditor.HasMultipleMatches())
            {
                sMessage[nMsg] = xcAdminResources.OneOrMoreUser;
                nMsg++;
                bValidated = false;

            }
            else if (!ctlAlertSet.pckUsers.pplEditor.isValidated)
            {
                sMessage[nMsg] = xcAdminResources.PeopleEditorMultipleMatchesFound;
                nMsg++;
                bValidated = false;
                updSPMgr.Update();
            }
            // The email check runs only when isClientOM is false; in the other case sNotify stays
            // null and the check passes. A non-empty string from GetEmailString counts as a
            // failure.
            string sNotify = null;
            if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
            {
                sNotify = Belvovan.Core.OuterModel.Operations.CPSPAlerts.GetEmailString();
            }
            if (!string.IsNullOrEmpty(sNotify))
            {
                sMessage[nMsg] = xcAdminResources.EmailNotConfigured;
                nMsg++;
                bValidated = false;
            }

            return bValidated;
        }

        /// <summary>
        /// Works out the form mode from the current selection and updates bOnlyItems and
        /// bIncludeDiscussion as a side effect through the ref arguments.
        /// </summary>
        protected string CheckSelectionTypes()
        {
            return Belvovan.Core.OuterModel.Operations.CPSPAlerts.CheckSelectionTypes(myMaster.getSelection(), ref bOnlyItems, ref bIncludeDiscussion);
        }

        #endregion Subroutined
    }
}
