/*
 * Lets an administrator set the seven daily time windows and eighteen rule records used for
 * anomalous activity detection. On first load it reads both lists through AnomalousActivityActions
 * and copies each entry, by list position, into a fixed set of pickers, checkboxes, text boxes and
 * dropdowns. Ticking a day's checkbox turns its two time pickers on or off and fills in default
 * times. On save it reads the stored lists again, builds new records from the controls and marks
 * each one as created or updated, writes the hours and then the rules, and shows the result in a
 * client-side alert. The load and save code must use the same list positions, or values land in
 * the wrong records.
 */
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class xcAnomalousActivitySetup : xcPage
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            MenuCommon.InitializeApplicationOnBegin();
        }

        /// <summary>
        /// Runs on every request. Controls are filled only on the first GET, so on postbacks they
        /// keep the values the user entered or changed.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
                MenuCommon.PageLoad(this, true);
            InitializeControls();
            // The progress template is rebuilt on every request, including postbacks, so the
            // localized "processing" text is always present.
            UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");
        }

        #region "Methods"
        public void InitializeControls()
        {
            // Everything here reads from storage, so it runs only once. Repeating it on a postback
            // would overwrite the user's edits before btnSave_Click reads them.
            if (!IsPostBack)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "InitializeControls", galsaRio.Logic.CoreCommon.NavigationSwitch);
                this.Master.SetTitle(xcAdminResources.SentinentalSetup);
                this.Master.SetHelp(Resources.Help.SentinelSetup);
                this.InitialSetupTimes();
                this.InitialAADRules();
            }
        }

        /// <summary>
        /// Assumes the stored list holds at least seven entries in day order. Position 0 goes to
        /// the Day1 controls, position 6 to the Day7 controls.
        /// </summary>
        public void InitialSetupTimes()
        {
            List<AADHoursClass> hrs = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivityHours();
            SetUpDay(hrs[0], rtpDay1From, rtpDay1To, cbDay1);
            SetUpDay(hrs[1], rtpDay2From, rtpDay2To, cbDay2);
            SetUpDay(hrs[2], rtpDay3From, rtpDay3To, cbDay3);
            SetUpDay(hrs[3], rtpDay4From, rtpDay4To, cbDay4);
            SetUpDay(hrs[4], rtpDay5From, rtpDay5To, cbDay5);
            SetUpDay(hrs[5], rtpDay6From, rtpDay6To, cbDay6);
            SetUpDay(hrs[6], rtpDay7From, rtpDay7To, cbDay7);
        }

        /// <summary>
        /// Every control is first reset to "off". It is switched on and filled only when active
        /// equals 1, so any other stored value shows as an inactive day.
        /// </summary>
        public void SetUpDay(AADHoursClass d, RadTimePicker rtpf, RadTimePicker rtpt, xcCheckBox chkActive)
        {
            chkActive.Checked = false;
            rtpf.Enabled = false;
            rtpt.Enabled = false;
            if (d.active == 1)
            {
                rtpf.Enabled = true;
                rtpt.Enabled = true;
                rtpf.SelectedTime = d.starttime;
                rtpt.SelectedTime = d.endtime;
                chkActive.Checked = true;
            }
            // The time view is set for every day, active or not, so a day enabled later through
            // its checkbox shows the same picker layout.
            SetTimePickerTimeView(rtpf);
            SetTimePickerTimeView(rtpt);
        }

        /// <summary>
        /// A 30-minute interval gives 24 × 2 = 48 slots. Four columns lay them out as 12 rows.
        /// </summary>
        public void SetTimePickerTimeView(RadTimePicker rtp)
        {
            rtp.TimeView.ShowHeader = false;
            rtp.TimeView.Interval = new TimeSpan(0, 30, 0);
            rtp.TimeView.Columns = 4;
        }

        /// <summary>
        /// Positions 0–5 hold integer thresholds shown in text boxes. Positions 6–17 hold an action
        /// plus an alert email. UpdateRulesProcess saves them with SetupType 1, subtypes 1–6, and
        /// SetupType 2, subtypes 1–12, in this same order.
        /// </summary>
        public void InitialAADRules()
        {
            List<AADSetupClass> setups = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivitySetup();
            //Data review settings
            SetupRules(setups[0], txtSmall);
            SetupRules(setups[1], txtMedium);
            SetupRules(setups[2], txtLarge);
            SetupRules(setups[3], txtNonReliableSmall);
            SetupRules(setups[4], txtNonReliableMedium);
            SetupRules(setups[5], txtNonReliableLarge);
            //Authentiacation review settings
            SetupRules(setups[6], drpSmallAction, txtSmallEmail);
            SetupRules(setups[7], drpMediumAction, txtMediumEmail);
            SetupRules(setups[8], drpLargeAction, txtLargeEmail);
            SetupRules(setups[9], drpSmallNRBAction, txtSmallNRBEmail);
            SetupRules(setups[10], drpMediumNRBAction, txtMediumNRBEmail);
            SetupRules(setups[11], drpLargeNRBAction, txtLargeNRBEmail);
            //Authorization review settings
            SetupRules(setups[12], drpSmallActionNB, txtSmallEmailNB);
            SetupRules(setups[13], drpMediumActionNB, txtMediumEmailNB);
            SetupRules(setups[14], drpLargeActionNB, txtLargeEmailNB);
            SetupRules(setups[15], drpSmallNRBActionNB, txtSmallNRBEmailNB);
            SetupRules(setups[16], drpMediumNRBActionNB, txtMediumNRBEmailNB);
            SetupRules(setups[17], drpLargeNRBActionNB, txtLargeNRBEmailNB);
        }

        /// <summary>
        /// This overload covers the data review rules, which store only the Segma number, shown as
        /// its decimal text.
        /// </summary>
        protected void SetupRules(AADSetupClass sc, xcTextBox txt)
        {
            txt.Text = sc.Segma.ToString();
        }

        /// <summary>
        /// This overload covers the review rules that carry an action choice and an email address.
        /// </summary>
        protected void SetupRules(AADSetupClass sc, xcDropDownList drp, xcTextBox txt)
        {
            SetActionDropDown(drp, sc.ActionRequired);
            SetEmailTextbox(txt, sc.AlertEmail);
        }

        //populates the action dropdown with the proper values and selects the current value
        public void SetActionDropDown(xcDropDownList drp, int actionValue)
        {
            // The option labels come from the page's local resources, so they follow the request
            // culture. The stored values stay the fixed strings "0" and "1".
            string NotRequired = GetLocalResourceObject("drdwAction.NotRequired").ToString();
            string Alert = GetLocalResourceObject("drdwAction.Alert").ToString();
            List<AADActionClass> actions = new List<AADActionClass> { 
                new AADActionClass(NotRequired, "0"),
                new AADActionClass(Alert, "1")
            };
            drp.DataTextField = "ActionText";
            drp.DataValueField = "ActionValue";
            drp.DataSource = actions;
            drp.DataBind();
            // The stored ActionRequired is matched as text against the bound values, so it is
            // expected to be 0 or 1.
            drp.Items.FindItemByValue(actionValue.ToString()).Selected = true;
        }

        public void SetEmailTextbox(xcTextBox txt, string email)
        {
            txt.Text = email;
        }

        public PropertyDict GetControlValues(string controlname)
        {
            PropertyDict thisControlValues = new PropertyDict();
            string currvalue = "";
            string currtext = "";
            thisControlValues.Add("ControlName", controlname);
            thisControlValues.Add("ControlValue", currvalue);
            thisControlValues.Add("ControlText", currtext);
            return thisControlValues;
        }
        #endregion
        #region "Events"
        protected void btnSaveCancel_Click(object sender, System.EventArgs e)
        {
        }
#endregion

        #region "Alert"

        private void ShowMessage(string title, string message, xcPageProto.AlertType alertType = xcPageProto.AlertType.Information, int oWidth = 0, int oHeight = 0)
        {
            StringBuilder builder = new StringBuilder();
            // An empty title gives just the fixed caption. "Update" gives the caption followed by
            // ": Update".
            string alertTitle = title != "" ? "ControlPoint: " + title : "ControlPoint";

            if (Page.IsPostBack == true)
            {
                builder.Append("<script language='javascript'>");
            }

            // Builds a CSS class such as " icon2" from the enum's integer value. The leading space
            // lets it be appended to the popup's existing class list.
            builder.Append("var imageId = ' icon");
            builder.Append(((int)alertType).ToString());
            builder.Append("';");

            // The message and title go straight into a single-quoted JavaScript literal. Text
            // containing a single quote would end that literal early.
            builder.Append("var oWnd = radalert('");
            builder.Append(message);
            // Zero width and height are passed through unchanged to radalert.
            builder.Append("'," + oWidth + "," + oHeight + ",'");
            builder.Append(alertTitle);
            builder.Append("');");

            builder.Append("var popupElement = oWnd.get_popupElement();");
            builder.Append("popupElement.className = popupElement.className + imageId;");

            builder.Append("</script>");

            string script = builder.ToString();
            // addScriptTags is false because the tags are written into the string above. Because
            // the key "alertCustom" is fixed, a second call in the same response with that type
            // and key is not registered again.
            ScriptManager.RegisterClientScriptBlock(this.Page, typeof(Page), "alertCustom", script, false);
        }
        #endregion

        /// <summary>
        /// Hours are saved first. The rules are saved only if that succeeds, so a failed hours
        /// update leaves the stored rules unchanged and shows the error message.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            bool ret = UpdateHoursProcess();
            if (ret)
                ret = UpdateRulesProcess();
            if (ret)
                ShowMessage("Update", xcAdminResources.DataSaved);
            else
                ShowMessage("Update", xcAdminResources.ErrorHappens);
        }

        /// <summary>
        /// Reads the stored hours again instead of reusing what was shown. Each control pair is
        /// then compared with the current stored record for that position.
        /// </summary>
        protected bool UpdateHoursProcess()
        {
            //loads the old AADHours data
            List<AADHoursClass> OldHrs = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivityHours();
            //neww list containg the updated and/or new hours
            List<AADHoursClass> NewHrs = new List<AADHoursClass>();
            //if there is no old hours load a default new set of hours
            if (OldHrs.Count > 0)
            {
                //determines if the first day determines for updates or new hours are needed
                NewHrs.Add(GetInfoFromPicker(1, rtpDay1From, rtpDay1To, cbDay1.Checked, OldHrs[0]));
                // OldHrs is read by position, so it must hold seven entries whenever it is not
                // empty. GetInfoFromPicker still checks that dayofweek matches before treating an
                // entry as an existing record.
                NewHrs.Add(GetInfoFromPicker(2, rtpDay2From, rtpDay2To, cbDay2.Checked, OldHrs[1]));
                NewHrs.Add(GetInfoFromPicker(3, rtpDay3From, rtpDay3To, cbDay3.Checked, OldHrs[2]));
                NewHrs.Add(GetInfoFromPicker(4, rtpDay4From, rtpDay4To, cbDay4.Checked, OldHrs[3]));
                NewHrs.Add(GetInfoFromPicker(5, rtpDay5From, rtpDay5To, cbDay5.Checked, OldHrs[4]));
                NewHrs.Add(GetInfoFromPicker(6, rtpDay6From, rtpDay6To, cbDay6.Checked, OldHrs[5]));
                NewHrs.Add(GetInfoFromPicker(7, rtpDay7From, rtpDay7To, cbDay7.Checked, OldHrs[6]));
            }
            else
            {
                // When nothing is stored, each day gets a fresh record. GetInfoFromPicker turns a
                // record whose dayofweek does not match into a create entry.
                NewHrs.Add(GetInfoFromPicker(1, rtpDay1From, rtpDay1To, cbDay1.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(2, rtpDay2From, rtpDay2To, cbDay2.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(3, rtpDay3From, rtpDay3To, cbDay3.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(4, rtpDay4From, rtpDay4To, cbDay4.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(5, rtpDay5From, rtpDay5To, cbDay5.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(6, rtpDay6From, rtpDay6To, cbDay6.Checked, new AADHoursClass()));
                NewHrs.Add(GetInfoFromPicker(7, rtpDay7From, rtpDay7To, cbDay7.Checked, new AADHoursClass()));
            }
            // All seven records are sent together, including those still marked with the none
            // status. The call's boolean result becomes the save result.
            return galsaRio.Logic.AnomalousActivityActions.UpdateAADHoursToDataBase(NewHrs);
        }

        /// <summary>
        /// Like the hours, the stored rules are reloaded so that changes are detected against
        /// current data. The SetupType and subtype pairs passed here must match the positions used
        /// by InitialAADRules.
        /// </summary>
        protected bool UpdateRulesProcess()
        {
            //loads the old AADRules setups
            List<AADSetupClass> OldSetups = galsaRio.Logic.AnomalousActivityActions.GetAnomalousActivitySetup();
            //list containing the updated and/or new rules
            List<AADSetupClass> NewSetups = new List<AADSetupClass>();
            //if there are no old setups, create new ones
            if (OldSetups.Count == 0)
            {
                //Data review override settings
                NewSetups.Add(GetInfoFromRules(1, 1, txtSmall, new AADSetupClass())); //Small Small Organization
                // Convert.ToInt32 on these text boxes throws if the text is not an integer, for
                // example empty or "1.5". The exception leaves btnSave_Click before any message is
                // shown, after the hours have already been written.
                NewSetups.Add(GetInfoFromRules(1, 2, txtMedium, new AADSetupClass()));//Small medium Organization
                NewSetups.Add(GetInfoFromRules(1, 3, txtLarge, new AADSetupClass()));//Small Large Organization
                NewSetups.Add(GetInfoFromRules(1, 4, txtNonReliableSmall, new AADSetupClass()));//NonReliable Small Organization
                NewSetups.Add(GetInfoFromRules(1, 5, txtNonReliableMedium, new AADSetupClass()));//NonReliable Medium Organization
                NewSetups.Add(GetInfoFromRules(1, 6, txtNonReliableLarge, new AADSetupClass()));//NonReliable Large Organization
                //Authentiacation review settings
                NewSetups.Add(GetInfoFromRules(2, 1, drpSmallAction, txtSmallEmail, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 2, drpMediumAction, txtMediumEmail, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 3, drpLargeAction, txtLargeEmail, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 4, drpSmallNRBAction, txtSmallNRBEmail, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 5, drpMediumNRBAction, txtMediumNRBEmail, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 6, drpLargeNRBAction, txtLargeNRBEmail, new AADSetupClass()));
                //Authorization review settings
                NewSetups.Add(GetInfoFromRules(2, 7, drpSmallActionNB, txtSmallEmailNB, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 8, drpMediumActionNB, txtMediumEmailNB, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 9, drpLargeActionNB, txtLargeEmailNB, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 10, drpSmallNRBActionNB, txtSmallNRBEmailNB, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 11, drpMediumNRBActionNB, txtMediumNRBEmailNB, new AADSetupClass()));
                NewSetups.Add(GetInfoFromRules(2, 12, drpLargeNRBActionNB, txtLargeNRBEmailNB, new AADSetupClass()));
            }
            else
            {
                //Data review override settings
                NewSetups.Add(GetInfoFromRules(1, 1, txtSmall, OldSetups[0]));
                NewSetups.Add(GetInfoFromRules(1, 2, txtMedium, OldSetups[1]));
                NewSetups.Add(GetInfoFromRules(1, 3, txtLarge, OldSetups[2]));
                NewSetups.Add(GetInfoFromRules(1, 4, txtNonReliableSmall, OldSetups[3]));
                NewSetups.Add(GetInfoFromRules(1, 5, txtNonReliableMedium, OldSetups[4]));
                NewSetups.Add(GetInfoFromRules(1, 6, txtNonReliableLarge, OldSetups[5]));
                //Authentiacation review settings
                NewSetups.Add(GetInfoFromRules(2, 1, drpSmallAction, txtSmallEmail, OldSetups[6]));
                NewSetups.Add(GetInfoFromRules(2, 2, drpMediumAction, txtMediumEmail, OldSetups[7]));
                NewSetups.Add(GetInfoFromRules(2, 3, drpLargeAction, txtLargeEmail, OldSetups[8]));
                NewSetups.Add(GetInfoFromRules(2, 4, drpSmallNRBAction, txtSmallNRBEmail, OldSetups[9]));
                NewSetups.Add(GetInfoFromRules(2, 5, drpMediumNRBAction, txtMediumNRBEmail, OldSetups[10]));
                NewSetups.Add(GetInfoFromRules(2, 6, drpLargeNRBAction, txtLargeNRBEmail, OldSetups[11]));
                //Authorization review settings
                NewSetups.Add(GetInfoFromRules(2, 7, drpSmallActionNB, txtSmallEmailNB, OldSetups[12]));
                NewSetups.Add(GetInfoFromRules(2, 8, drpMediumActionNB, txtMediumEmailNB, OldSetups[13]));
                NewSetups.Add(GetInfoFromRules(2, 9, drpLargeActionNB, txtLargeEmailNB, OldSetups[14]));
                NewSetups.Add(GetInfoFromRules(2, 10, drpSmallNRBActionNB, txtSmallNRBEmailNB, OldSetups[15]));
                NewSetups.Add(GetInfoFromRules(2, 11, drpMediumNRBActionNB, txtMediumNRBEmailNB, OldSetups[16]));
                NewSetups.Add(GetInfoFromRules(2, 12, drpLargeNRBActionNB, txtLargeNRBEmailNB, OldSetups[17]));
            }
            // Returns the outcome reported by the data layer for the whole batch.
            return galsaRio.Logic.AnomalousActivityActions.UpdateAADSetupToDataBase(NewSetups);
        }

        /// <summary>
        /// Unchecking a day clears both pickers to 00:00. GetInfoFromPicker then reads those zeros,
        /// so an inactive day is saved with zero times.
        /// </summary>
        protected void EnableDisableTimePickers(RadTimePicker rtpf, RadTimePicker rtpt, bool active)
        {
            rtpf.Enabled = active;
            rtpt.Enabled = active;
            if (!active)
            {
                rtpf.SelectedTime = System.TimeSpan.Zero;
                rtpt.SelectedTime = System.TimeSpan.Zero;
            }
            else
            {
                // A zero start counts as "not set". Enabling a day that was cleared earlier gives
                // 08:00–17:00, while a day still holding, say, 09:30–18:00 keeps those times.
                if (!rtpf.SelectedTime.HasValue || rtpf.SelectedTime == System.TimeSpan.Zero)
                {
                    rtpf.SelectedTime = new System.TimeSpan(8, 0, 0);
                }
                if (!rtpt.SelectedTime.HasValue || rtpt.SelectedTime == System.TimeSpan.Zero)
                {
                    rtpt.SelectedTime = new System.TimeSpan(17, 0, 0);
                }
            }
        }

        /// <summary>
        /// One handler serves all seven checkboxes and picks the matching picker pair by control
        /// ID. An ID not in the list changes nothing, but the panel is still refreshed.
        /// </summary>
        protected void cbDay_CheckedChanged(object sender, EventArgs e)
        {
            xcCheckBox chk = (xcCheckBox)sender;
            switch (chk.ID)
            {
                case "cbDay1":
                    EnableDisableTimePickers(rtpDay1From, rtpDay1To, chk.Checked);
                    break;
                case "cbDay2":
                    EnableDisableTimePickers(rtpDay2From, rtpDay2To, chk.Checked);
                    break;
                case "cbDay3":
                    EnableDisableTimePickers(rtpDay3From, rtpDay3To, chk.Checked);
                    break;
                case "cbDay4":
                    EnableDisableTimePickers(rtpDay4From, rtpDay4To, chk.Checked);
                    break;
                case "cbDay5":
                    EnableDisableTimePickers(rtpDay5From, rtpDay5To, chk.Checked);
                    break;
                case "cbDay6":
                    EnableDisableTimePickers(rtpDay6From, rtpDay6To, chk.Checked);
                    break;
                case "cbDay7":
                    EnableDisableTimePickers(rtpDay7From, rtpDay7To, chk.Checked);
                    break;
                default: break;
            }
            // Sends the updated picker states back in the partial page update for the updHours
            // panel.
            updHours.Update();
        }

        /// <summary>
        /// Builds the record to save for one day. An existing record keeps its identity and changes
        /// only the fields that differ. Any other record becomes a create.
        /// </summary>
        protected AADHoursClass GetInfoFromPicker(int theday, RadTimePicker rtpf, RadTimePicker rtpt, Boolean active, AADHoursClass oldHrs)
        {
            AADHoursClass newHrs = new AADHoursClass();
            //check to see if it is a new setup or if it needs to be 
            //evaluated for changes
            if (oldHrs.dayofweek == theday)
            {
                //evaluate for changess
                newHrs = oldHrs;
                // An empty picker counts as 00:00, the same value EnableDisableTimePickers stores
                // for inactive days.
                TimeSpan ns = rtpf.SelectedTime.HasValue ? rtpf.SelectedTime.Value : TimeSpan.Zero;
                TimeSpan ne = rtpt.SelectedTime.HasValue ? rtpt.SelectedTime.Value : TimeSpan.Zero;
                // Example: stored start 08:00 and picker 09:00 give starttime 09:00 and status
                // update. If both times and the active flag match, the status stays none.
                if (oldHrs.starttime != ns)
                {
                    newHrs.starttime = ns;
                    if (newHrs.status == (int)crudStatus.none)
                        newHrs.status = (int)crudStatus.update;
                }
                if (oldHrs.endtime != ne)
                {
                    newHrs.endtime = ne;
                    if (newHrs.status == (int)crudStatus.none)
                        newHrs.status = (int)crudStatus.update;
                }
                // The stored active value is compared as a boolean, so any non-zero value counts
                // as active. The new value is written back as 1 or 0.
                if (active != Convert.ToBoolean(oldHrs.active))
                {
                    newHrs.active = Convert.ToInt16(active);
                    if (newHrs.status == (int)crudStatus.none)
                        newHrs.status = (int)crudStatus.update;
                }
            }
            else
            {
                //new day setup
                newHrs.dayofweek = theday;
                newHrs.starttime = rtpf.SelectedTime.HasValue ? rtpf.SelectedTime.Value : TimeSpan.Zero;
                newHrs.endtime = rtpt.SelectedTime.HasValue ? rtpt.SelectedTime.Value : TimeSpan.Zero;
                newHrs.active = Convert.ToInt16(active);
                // theday is 1–7, matching the Day1–Day7 controls that the caller passes with it.
                newHrs.status = (int)crudStatus.create;
            }
            return newHrs;
        }

        /// <summary>
        /// Builds a review rule from an action dropdown and an email box. A SetupType of 0 marks a
        /// rule that has never been stored.
        /// </summary>
        protected AADSetupClass GetInfoFromRules(int SetupType, int SetupSubType, xcDropDownList drp, xcTextBox txt, AADSetupClass oldRules)
        {
            AADSetupClass newRules = new AADSetupClass();
            //if the setup type has never been set its a new overall setup, no old setups existed in the database
            if (oldRules.SetupType == 0)
            {
                //sets up a new setup rule completely
                newRules.SetupId = Guid.NewGuid();
                newRules.SetupType = SetupType;
                newRules.SetupSubType = SetupSubType;
                // SelectedValue is "0" or "1" from SetActionDropDown, giving ActionRequired 0 or
                // 1.
                newRules.ActionRequired = Convert.ToInt32(drp.SelectedValue);
                newRules.AlertEmail = txt.Text;
                newRules.status = (int)crudStatus.create;
            }
            else
            {
                //evaluate for changes
                newRules = oldRules;
                int newActionRequired = Convert.ToInt32(drp.SelectedValue);
                string newAlertEmail = txt.Text;
                if (oldRules.ActionRequired != newActionRequired)
                {
                    newRules.ActionRequired = newActionRequired;
                    if (newRules.status == (int)crudStatus.none)
                        newRules.status = (int)crudStatus.update;
                }
                // The email is compared as exact text, so a change in case or spacing alone counts
                // as an update.
                if (oldRules.AlertEmail != newAlertEmail)
                {
                    newRules.AlertEmail = newAlertEmail;
                    if (newRules.status == (int)crudStatus.none)
                        newRules.status = (int)crudStatus.update;
                }
            }
            return newRules;
        }

        /// <summary>
        /// Builds a data review rule, whose only setting is the integer Segma. Example: a stored
        /// Segma of 3 with the box reading "5" gives Segma 5 and status update.
        /// </summary>
        protected AADSetupClass GetInfoFromRules(int SetupType, int SetupSubType, xcTextBox txt, AADSetupClass oldRules)
        {
            AADSetupClass newRules = new AADSetupClass();
            //if the setup type has never been set its a new overall setup, no old setups existed in the database
            if (oldRules.SetupType == 0)
            {
                //sets up a new setup rule completely
                newRules.SetupId = Guid.NewGuid();
                newRules.SetupType = SetupType;
                newRules.SetupSubType = SetupSubType;
                // Convert.ToInt32 requires integer text. Empty or non-numeric input throws
                // FormatException, and values outside the Int32 range throw OverflowException.
                newRules.Segma = Convert.ToInt32(txt.Text);
                newRules.status = (int)crudStatus.create;
            }
            else
            {
                newRules = oldRules;
                //Only one rule type so we simply check for changes and save
                int newsegma = Convert.ToInt32(txt.Text);
                if (oldRules.Segma != newsegma)
                {
                    newRules.Segma = newsegma;
                    if (newRules.status == (int)crudStatus.none)
                        newRules.status = (int)crudStatus.update;
                }
            }
            return newRules;
        }

        /// <summary>
        /// A cast of the page's master, used in InitializeControls to set the title and help. It
        /// throws InvalidCastException if the page is placed on a different master type.
        /// </summary>
        public xcAdminAction Master { get { return (xcAdminAction)Page.Master; } }


    }
}
