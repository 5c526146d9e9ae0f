/*
 * Provides a user control for editing PII rule profiles: it reads each threat level's chosen
 * action from its radio buttons, checkboxes and people pickers and turns it into an Action XML
 * fragment. It can also load a stored profile's XML back into those controls. For mild, moderate
 * and severe levels it keeps three parallel sets of controls that share one MultiView. A
 * per-instance TaskId held in ViewState links the people pickers, the cached rule data and the
 * PIIRulesConfirmation.aspx popup. Add, Save, Delete and Apply each store a list of strings in
 * xcCache under a key built from TaskId, then register script that opens that popup. The Source
 * query value "managecp" decides whether the Add/Save/Delete buttons or the UpdateSavedCheckBox
 * workflow is shown.
 */
namespace xcAdmin.UserControls
{
    #region Namespace
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Messaging;
    using System.Security;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml;
    using Belvovan.CommonCore;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.Core.OuterModel.CommonProcessing;
    using Belvovan.Lib;
    using Belvovan.SPAccessCore;
    using galsaRio.Logic;
    using Telerik.Web.UI;
    #endregion
    public partial class PIIProfileRulesMgmt : System.Web.UI.UserControl
    {
        #region Declarations
        /// <summary>
        /// Set to true on every load when the raw URL contains cpComplianceSummary.aspx. It
        /// controls whether ApplyActionsButton is visible, and the host page may also set it.
        /// </summary>
        public Boolean fromComplianceSummary = false;
        /// <summary>
        /// Profile id to profile name map. Fields do not survive postbacks, so it is rebuilt from
        /// ViewState["CurrentProfiles"] or from PIICommon whenever it is needed.
        /// </summary>
        Dictionary<string, string> profiles = new Dictionary<string, string>();
        #endregion

        #region Properties
        /// <summary>
        /// Created once on the first non-postback load and kept in ViewState, so it stays the same
        /// across postbacks. Picker ids, cache keys ("PIIRules"+TaskId, "ApprovalModeCount"+TaskId,
        /// picker keys) and the popup URL all use it.
        /// </summary>
        public Guid TaskId
        {
            set { ViewState["TaskId"] = value; }
            get
            {
                if (ViewState["TaskId"] == null)
                {
                    // new Guid() is Guid.Empty. Callers that read this before Page_Load assigns it
                    // get that all-zero value instead of an exception.
                    return new Guid();
                }
                return (Guid)ViewState["TaskId"];
            }
        }
        /// <summary>
        /// Stored in ViewState and read back as text. It returns an empty string when unset, and
        /// ApplyActionsButton_Click appends it as the third item of the cached Apply list.
        /// </summary>
        public String SubmissionId
        {
            set { ViewState["SubmissionId"] = value; }
            get
            {
                if (ViewState["SubmissionId"] == null)
                {
                    return string.Empty;
                }
                return ViewState["SubmissionId"].ToString();
            }
        }

        /// <summary>
        /// Stored in ViewState, so the list must stay serializable, which List&lt;string&gt; is.
        /// The getter returns null when it is unset, and ApplyActionsButton_Click treats null or
        /// empty as "no valid selection".
        /// </summary>
        public List<string> ApprovalFilesCount
        {
            set { ViewState["ApprovalFilesCount"] = value; }
            get 
	        {
                if (ViewState["ApprovalFilesCount"] != null)
                    return (List<string>)ViewState["ApprovalFilesCount"];

                return null;    
	        }

        }
        /// <summary>
        /// Validates the profile name and the three levels, caches a six-item list, and returns the
        /// cache key. If anything fails it returns an "Error : " message instead. Every read has
        /// the side effect of writing to the cache again.
        /// </summary>
        public string GetUserActionSelections
        {
            get 
            {
                string action = string.Empty;
                // Rejects the case with no typed text and no selected item, and the case where the
                // combo box still shows the "Enter Unique Name" placeholder.
                if ((string.IsNullOrEmpty(RulesNamesDropDownCustom.Text) && RulesNamesDropDownCustom.SelectedItem == null) ||
                    (!string.IsNullOrEmpty(RulesNamesDropDownCustom.Text) && (RulesNamesDropDownCustom.Text == "Enter Unique Name")))
                {
                    action = "Error : Please either enter a name to create new profile or select an existing profile to update.";
                }
                else
                {
                    string mildLevelXml, moderateLevelXml, severeLevelXml, error = string.Empty;
                    // Builds the three level fragments in order. error is non-empty as soon as one
                    // level fails, and the later levels stay empty.
                    GetRulesDetails(out mildLevelXml, out moderateLevelXml, out severeLevelXml, out error);
                    if (string.IsNullOrEmpty(error))
                    {
                        action = TaskId.ToString();
                        // List layout: [0] TaskId, [1] mild XML, [2] moderate XML, [3] severe XML,
                        // [4] "Add"/"Update"/"NoChange", [5] profile name, or for NoChange
                        // "id$$$name".
                        List<string> tempRulesDetails = new List<string>();
                        tempRulesDetails.Add(action);
                        tempRulesDetails.Add(mildLevelXml);
                        tempRulesDetails.Add(moderateLevelXml);
                        tempRulesDetails.Add(severeLevelXml);
                        // Falls back to an empty map when no profiles were ever loaded into
                        // ViewState, so the Contains check below cannot fail on null.
                        profiles = (Dictionary<string, string>)ViewState["CurrentProfiles"] ?? new Dictionary<string, string>();
                        // A change is recorded when nothing is selected, meaning a typed name, or
                        // when the user ticked UpdateSavedCheckBox to change the selected
                        // profile's saved rules.
                        if ((RulesNamesDropDownCustom.SelectedItem == null) || (UpdateSavedCheckBox.Checked))
                        {
                            // The operation is "Add" only for typed text that matches no existing
                            // profile name. Typed text that equals an existing name, and a ticked
                            // checkbox with a selection, both fall through to "Update".
                            if (!string.IsNullOrEmpty(RulesNamesDropDownCustom.Text) && RulesNamesDropDownCustom.SelectedItem == null && !profiles.Values.Contains(RulesNamesDropDownCustom.Text))
                            {
                                tempRulesDetails.Add("Add");
                                tempRulesDetails.Add(RulesNamesDropDownCustom.Text);
                            }
                            else
                            {
                                tempRulesDetails.Add("Update");
                                tempRulesDetails.Add(RulesNamesDropDownCustom.SelectedItem != null ? RulesNamesDropDownCustom.SelectedItem.Text : RulesNamesDropDownCustom.Text);
                            }
                        }
                        else
                        {
                            // The selected profile is used as it is. Its id and name are joined
                            // with "$$$"; for id 7 and name P1 this gives "7$$$P1".
                            tempRulesDetails.Add("NoChange");
                            tempRulesDetails.Add(RulesNamesDropDownCustom.SelectedItem.Value + "$$$" + RulesNamesDropDownCustom.SelectedItem.Text);
                        }
                        // Example: an Add for "Profile A" with TaskId g gives the key "Profile A -
                        // g". That key is both the cache key and the return value, so the caller
                        // can find the list later.
                        action = tempRulesDetails[5] + " - " + tempRulesDetails[0];
                        // Entries expire after CoreCommon.GetUIChacheExpiration(). Reading this
                        // property twice overwrites the same key.
                        xcCache.StoreCacheObject(tempRulesDetails, action, CoreCommon.GetUIChacheExpiration());
                    }
                    else
                        action = "Error : " + error;
                }
                return action;
            }
        }
        /// <summary>
        /// Lets the host load an existing profile into the screen. Active profiles are selected in
        /// the combo box, while inactive ones are only named in InactiveRuleLabel, and in both
        /// cases the three levels are filled in.
        /// </summary>
        public PIIProfileRules SetUserActionSelections
        {
            set
            {
                if (value.Status == "Active")
                {
                    // FindItemByText returns null when the name is not among the loaded profiles,
                    // so an Active profile must already be in the combo box or this line throws.
                    RulesNamesDropDownCustom.FindItemByText(value.RuleName).Selected = true;
                }
                else
                {
                    InactiveRuleLabel.Text = string.Format(xcAdminResources.PIIInactiveRuleDisplay, value.RuleName);
                }
                // Severe, then moderate, then mild are filled in, the same order
                // RulesNameDropDown_SelectionChanged uses. Each call registers its own
                // initialization script.
                UpdateSevereViewForSelectedProfile(value.SevereLevelActionDetails);
                UpdateModerateViewForSelectedProfile(value.ModerateLevelActionDetails);
                UpdateMildViewForSelectedProfile(value.MildLevelActionDetails);
            }
        }
        #endregion

        #region Page event handlers

        /// <summary>
        /// Runs on every request. It sets up text and button visibility, and on the first load it
        /// initializes TaskId, the pickers, the profiles and the cache. It registers the popup
        /// script and re-subscribes event handlers every time, because those subscriptions are not
        /// kept across postbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string source = Request.QueryString["Source"];

            // Recomputed on every request, so the flag follows the current URL rather than any
            // earlier value.
            if (Request.RawUrl.Contains("cpComplianceSummary.aspx"))
            {
                fromComplianceSummary = true;
            }
            PageLabel.Text = PageLabel.Text.ToUpper();
            string desc = xcAdminResources.PIIRulesScreenPageDescription;
            // The description resource is a format string with two slots. Outside "managecp" mode
            // it is filled with the add and save texts; in managecp mode both slots are left
            // empty.
            if (String.IsNullOrEmpty(source) || (!string.IsNullOrEmpty(source) && source.ToLower() != "managecp"))
            {
                desc = string.Format(desc, xcAdminResources.PIIRulesScreenPageAddText, xcAdminResources.PIIRulesScreenPageSaveText);
            }
            else
            {
                desc = string.Format(desc, string.Empty, string.Empty);
            }
            ScreenDescLabel.Text = desc;
            ErrorLabel.Text = string.Empty;            

            if (!IsPostBack)
            {
                // TaskId must be set before PopulatePeoplePickerTaskIds and ClearCache, because
                // both read it.
                TaskId = Guid.NewGuid();

                // For users outside the compliance admins group this returns from Page_Load
                // entirely. Pickers, profiles, the popup script and the event handlers are then
                // never set up for that request.
                if (!PIICommon.IsMemberOfComplianceAdminsGroup(SPAccessC.GetUserName(), false))
                {
                    return;
                }
                PopulatePeoplePickerTaskIds();

                PopulateProfiles();
                PopulateQuarantineGroupUser();
                MainView.ActiveViewIndex = 0;
                // Add/Save/Delete appear only when Source is "managecp"; the two conditions here
                // reduce to "Source is not managecp".
                if (String.IsNullOrEmpty(source) || (!string.IsNullOrEmpty(source) && source.ToLower() != "managecp"))
                {
                    AddProfileButton.Visible = false;
                    SaveProfileButton.Visible = false;
                    DeleteProfileButton.Visible = false;
                }

                // Removes approval picker entries and the approval count for the new TaskId, so
                // the screen starts without cached selections.
                ClearCache();
            }
            else
            {
                // Button visibility is set again on postbacks, because
                // RulesNameDropDown_SelectionChanged can make these buttons visible even when
                // Source is not managecp.
                if (String.IsNullOrEmpty(source) || (!string.IsNullOrEmpty(source) && source.ToLower() != "managecp"))
                {
                    AddProfileButton.Visible = false;
                    SaveProfileButton.Visible = false;
                    DeleteProfileButton.Visible = false;
                }
            }
            // The Apply button is shown only when the control sits on the compliance summary page.
            ApplyActionsButton.Visible = fromComplianceSummary;
            // Client function that the Add, Save, Delete and Apply handlers call. It opens
            // PIIRulesConfirmation.aspx with the TaskId and mode in a modal window of the given
            // size and hooks OnRulesClientClose to its close.
            string rulesPageScript = @"function ManageComplianceAction(screentask, screenMode, width, height) {
                                        
                                        var url = 'PIIRulesConfirmation.aspx?TaskId=' + screentask + '&Mode=' + screenMode;
                                        var oWnd = radOpenCP(url, 'MyWindow');
                                        oWnd.setSize(width, height);
                                        oWnd.set_title(screenMode + ' Compliance Action');
                                        oWnd.set_behaviors(Telerik.Web.UI.WindowBehaviors.Move);
                                        oWnd.set_modal(true);
                                        oWnd.add_close(OnRulesClientClose);
                                        oWnd.center(true);
                                        oWnd.setActive(true);
                                        oWnd.set_keepInScreenBounds(true);
                                        return false;
                                    }";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "PoPup", rulesPageScript, true);
            // Subscribed on every request because event handlers are not restored on postback.
            // Only the mild NoAction picker is wired this way.
            Mild_NoAction_PeopleEditor.PeoplePickerOnChange += new PeoplePickerDataChangedEventHandler(MyControl_OnChanged);
            // Builds the help URL from the CP base URL, the layouts path and the resource name,
            // then opens it through the client OpenHelpEx function.
            string userGuidePath = CPCommonA.GetCPBaseURL() + CoreCommon.FSLayoutsBelvovan() + Resources.Help.ComplianceActions;
            this.lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + userGuidePath + "');";

            // Handlers on the page's RadAjaxManager are attached per request.
            // RadAjaxManager.GetCurrent returns null when the page has none, and this line needs
            // it to exist.
            RadAjaxManager.GetCurrent(this.Page).AjaxRequest += new RadAjaxControl.AjaxRequestDelegate(RadAjaxManager_AjaxRequest);
        }
        /// <summary>
        /// Switches back to the first, mild view whenever the mild NoAction picker reports a
        /// change.
        /// </summary>
        protected void MyControl_OnChanged(object sender, PeoplePickerDataChangedEventArgs e)
        {
            MainView.ActiveViewIndex = 0;
        }
        /// <summary>
        /// Fills the three quarantine alert list boxes with group users, or shows the group name
        /// and disables group alerting at every level.
        /// </summary>
        private void PopulateQuarantineGroupUser()
        {
            string quarantineGroupName;
            List<string> quarantineGroupUsers = PIICommon.GetQuarantineGroupUsers("Username", out quarantineGroupName);
            // Individual users are listed only when no group name comes back and at least one user
            // does. An empty name with no users falls to the else branch, which shows empty labels
            // and disables the checkboxes.
            if (string.IsNullOrEmpty(quarantineGroupName) && quarantineGroupUsers != null && quarantineGroupUsers.Count > 0)
            {
                foreach (string user in quarantineGroupUsers)
                {
                    this.Mild_Quarantine_Alert_ListBox.Items.Add(new RadListBoxItem(user));
                    this.Moderate_Quarantine_Alert_ListBox.Items.Add(new RadListBoxItem(user));
                    this.Severe_Quarantine_Alert_ListBox.Items.Add(new RadListBoxItem(user));
                }
            }
            else
            {
                Mild_lblDestinationURL.Text = Moderate_lblDestinationURL.Text = Severe_lblDestinationURL.Text = quarantineGroupName;
                Mild_Quarantine_AlertGroup_Checkbox.Enabled = false;
                Moderate_Quarantine_AlertGroup_Checkbox.Enabled = false;
                Severe_Quarantine_AlertGroup_Checkbox.Enabled = false;
            }
        }
        /// <summary>
        /// Loads all profiles into the combo box and caches the map in ViewState. Later postbacks
        /// check names against that map without calling PIICommon again.
        /// </summary>
        private void PopulateProfiles()
        {
            profiles = PIICommon.GetAllPiiRuleProfiles();
            if (profiles != null && profiles.Count > 0)
            {
                // Items are added in order of profile name. Each item's text is the name and its
                // value is the dictionary key.
                foreach (var profileName in profiles.OrderBy(x => x.Value).ToList())
                {
                    RulesNamesDropDownCustom.Items.Add(new Telerik.Web.UI.RadComboBoxItem(profileName.Value, profileName.Key));
                }
                // Written only when at least one profile exists. In other cases ViewState keeps
                // whatever it held before, possibly nothing, and the readers handle null.
                ViewState["CurrentProfiles"] = profiles;
            }
        }
        /// <summary>
        /// Gives all nine alert pickers and the three approval pickers the same TaskId, so their
        /// cached selections share the keys ClearCache removes.
        /// </summary>
        private void PopulatePeoplePickerTaskIds()
        {
            Mild_NoAction_PeopleEditor.PeoplePickerTaskId = Mild_Quarantine_PeopleEditor.PeoplePickerTaskId = Mild_RemoveContent_PeopleEditor.PeoplePickerTaskId =
                Moderate_NoAction_PeopleEditor.PeoplePickerTaskId = Moderate_Quarantine_PeopleEditor.PeoplePickerTaskId = Moderate_RemoveContent_PeopleEditor.PeoplePickerTaskId =
                Severe_NoAction_PeopleEditor.PeoplePickerTaskId = Severe_Quarantine_PeopleEditor.PeoplePickerTaskId = Severe_RemoveContent_PeopleEditor.PeoplePickerTaskId = TaskId;

            Mild_Approval_PeopleEditor.ApprovalPeoplePickerTaskId =
                Moderate_Approval_PeopleEditor.ApprovalPeoplePickerTaskId =
                Severe_Approval_PeopleEditor.ApprovalPeoplePickerTaskId = TaskId;
        }
        /// <summary>
        /// Clears the screen when the client raises an AJAX request with argument "Apply" through
        /// the RadAjaxManager. The IsPostBack check and the event target check keep other AJAX
        /// requests from triggering it.
        /// </summary>
        protected void RadAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (IsPostBack)
            {
                if ((Request.Params.Get("__EVENTARGUMENT") == "Apply") &&
                  (Request.Params.Get("__EVENTTARGET").Contains("RadAjaxManager")))
                {
                    ClearScreen();
                }
            }
        }
        /// <summary>
        /// Navigation handlers between the three views. Each one calls the Set*View method that
        /// selects its view and re-registers that view's client initialization script.
        /// </summary>
        protected void ModerateView_Mild_Click(object sender, EventArgs e)
        {
            SetMildView();
        }
        protected void MildView_Moderate_Click(object sender, EventArgs e)
        {
            SetModerateView();
        }
        protected void SevereView_Moderate_Click(object sender, EventArgs e)
        {
            SetModerateView();
        }
        protected void ModerateView_Severe_Click(object sender, EventArgs e)
        {
            SetSevereView();
        }
        /// <summary>
        /// Shows view 0 and tells the client which mild action is checked so the page can show the
        /// matching panel.
        /// </summary>
        private void SetMildView()
        {
            MainView.ActiveViewIndex = 0;
            string action = string.Empty;
            // The checks run in sequence, so when several are true the later one wins: NoAction
            // over RemoveContent over Approval over Quarantine. When none is checked the script
            // gets an empty string.
            if (Mild_QuarantineButton.Checked)
                action = "Quarantine";
            if (Mild_ApprovalWfButton.Checked)
                action = "Approval";
            if (Mild_RemoveContentButton.Checked)
                action = "RemoveContent";
            if (Mild_NoActionButton.Checked)
                action = "NoAction";
            string script = "MildInitializeView('" + action + "');";
            // Unlike the moderate and severe views, this uses RegisterStartupScript, so the call
            // is emitted after the form's elements instead of before them.
            ScriptManager.RegisterStartupScript(MyId, this.GetType(), "MildView", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Shows view 1 and passes the checked moderate action to ModerateInitializeView, using the
        /// same precedence as SetMildView.
        /// </summary>
        private void SetModerateView()
        {
            MainView.ActiveViewIndex = 1;
            string action = string.Empty;
            if (Moderate_QuarantineButton.Checked)
                action = "Quarantine";
            if (Moderate_ApprovalWfButton.Checked)
                action = "Approval";
            if (Moderate_RemoveContentButton.Checked)
                action = "RemoveContent";
            if (Moderate_NoActionButton.Checked)
                action = "NoAction";
            string script = "ModerateInitializeView('" + action + "');";
            ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "ModerateView", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Shows view 2 and passes the checked severe action to SevereInitializeView, using the
        /// same precedence as SetMildView.
        /// </summary>
        private void SetSevereView()
        {
            MainView.ActiveViewIndex = 2;
            string action = string.Empty;
            if (Severe_QuarantineButton.Checked)
                action = "Quarantine";
            if (Severe_ApprovalWfButton.Checked)
                action = "Approval";
            if (Severe_RemoveContentButton.Checked)
                action = "RemoveContent";
            if (Severe_NoActionButton.Checked)
                action = "NoAction";
            string script = "SevereInitializeView('" + action + "');";

            ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "SevereView", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Handles a combo box change. Picking a saved profile loads its rules; typing a new name
        /// or clearing the box prepares the screen for a new profile. In both cases the screen ends
        /// on the mild view.
        /// </summary>
        protected void RulesNameDropDown_SelectionChanged(object sender, EventArgs e)
        {
            string source = Request.QueryString["Source"];
            bool managecp = !string.IsNullOrEmpty(source) && source.ToLower() == "managecp";

            // A real selection requires a selected item with non-empty text. Free text typed into
            // the combo box leaves SelectedItem null and goes to the else branch.
            if (RulesNamesDropDownCustom.SelectedItem != null && !string.IsNullOrEmpty(RulesNamesDropDownCustom.SelectedItem.Text))
            {
                // Passing false keeps the "ApprovalModeCount" entry, so the files chosen for Apply
                // survive a profile change.
                ClearCache(false);
                // Passing false resets the level controls but keeps the combo box items and the
                // current selection.
                ClearScreen(false);
                if (managecp)
                {
                    AddProfileButton.Visible = false;
                    SaveProfileButton.Visible = true;
                    DeleteProfileButton.Visible = true;
                    CancelProfileButton.Visible = true;
                }
                else
                {
                    // Outside managecp the loaded rules start read-only. The user must tick
                    // UpdateSavedCheckBox, which re-enables the controls through
                    // UpdateSaved_CheckedChanged.
                    UpdateSavedCheckBox.Visible = true;
                    UpdateSavedCheckBox.Checked = false;
                    EnableDisableControls(false);
                }
                // Rules are looked up by the selected item's text, which is the profile name, not
                // its id.
                PIIProfileRules selectedProfileRules = PIICommon.GetSelectedProfileRules(RulesNamesDropDownCustom.SelectedItem.Text);
                UpdateSevereViewForSelectedProfile(selectedProfileRules.SevereLevelActionDetails);
                UpdateModerateViewForSelectedProfile(selectedProfileRules.ModerateLevelActionDetails);
                UpdateMildViewForSelectedProfile(selectedProfileRules.MildLevelActionDetails);
            }
            else
            {
                // Puts back the placeholder text that GetUserActionSelections and ClearScreen
                // recognise as "no name entered".
                if (string.IsNullOrEmpty(RulesNamesDropDownCustom.Text))
                {
                    RulesNamesDropDownCustom.Text = "Enter Unique Name";
                }
                if (managecp)
                {
                    AddProfileButton.Visible = true;
                    SaveProfileButton.Visible = false;
                    DeleteProfileButton.Visible = false;
                    CancelProfileButton.Visible = false;
                }
                else
                {
                    UpdateSavedCheckBox.Visible = false;
                    EnableDisableControls(true);
                }
            }
            MainView.ActiveViewIndex = 0;
        }
        /// <summary>
        /// Checks the mild radio button and fills the alert or approval controls from a level's
        /// Action XML, then registers MildInitializeView with the stored type. This is the reverse
        /// of GetMildLevelResults.
        /// </summary>
        private void UpdateMildViewForSelectedProfile(string mildViewXml)
        {
            XmlDocument lXmlDocument = new XmlDocument();
            // The XML must have an Action root with a Type child. Missing nodes make
            // SelectSingleNode return null, and the following member access throws.
            lXmlDocument.LoadXml(mildViewXml);
            XmlNode ActionsNode = lXmlDocument.SelectSingleNode("/Action");
            string selectedAction = ActionsNode.SelectSingleNode("Type").InnerText;
            switch (selectedAction)
            {
                case "NoAction":
                    Mild_NoActionButton.Checked = true;
                    // NoAction, Quarantine and RemoveContent need an AlertUser node holding a
                    // bool.Parse-able value. Users are read only when it is true.
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Mild_NoAction_AlertUser_CheckBox.Checked = true;
                        Mild_NoAction_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Quarantine":
                    Mild_QuarantineButton.Checked = true;                    
                    // The AlertGroup value is written by Boolean.ToString, so it is "True" or
                    // "False", and bool.Parse accepts either without regard to case.
                    Mild_Quarantine_AlertGroup_Checkbox.Checked = bool.Parse(ActionsNode.SelectSingleNode("AlertGroup").InnerText);
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Mld_Quarantine_AlertUser_Checkbox.Checked = true;
                        Mild_Quarantine_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Approval":
                    Mild_ApprovalWfButton.Checked = true; 
                    // The approval picker receives the whole Action element, not just its users,
                    // and NotificationMessage must be present.
                    Mild_Approval_PeopleEditor.ApprovalPickerUsers = ActionsNode.OuterXml;
                    Mild_Approval_Message_TextBox.Text = ActionsNode.SelectSingleNode("NotificationMessage").InnerText;
                    break;
                case "RemoveContent":
                    Mild_RemoveContentButton.Checked = true;
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Mild_RemoveContent_AlertUser_CheckBox.Checked = true;
                        Mild_RemoveContent_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                // An unknown type checks no radio button, but the script below still sends that
                // type to the client.
                default:
                    break;
            }
            // Registered under a key of its own ("MildViewChange"), separate from SetMildView's
            // "MildView", so both can be registered in one response.
            string script = "MildInitializeView('" + selectedAction + "');";
            ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "MildViewChange", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Same mapping as UpdateMildViewForSelectedProfile, applied to the moderate controls and
        /// ModerateInitializeView.
        /// </summary>
        private void UpdateModerateViewForSelectedProfile(string moderateViewXml)
        {
            XmlDocument lXmlDocument = new XmlDocument();
            lXmlDocument.LoadXml(moderateViewXml);
            XmlNode ActionsNode = lXmlDocument.SelectSingleNode("/Action");
            string selectedAction = ActionsNode.SelectSingleNode("Type").InnerText;
            switch (selectedAction)
            {
                case "NoAction":
                    Moderate_NoActionButton.Checked = true;
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Moderate_NoAction_AlertUser_CheckBox.Checked = true;
                        Moderate_NoAction_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Quarantine":
                    Moderate_QuarantineButton.Checked = true;
                    Moderate_Quarantine_AlertGroup_Checkbox.Checked = bool.Parse(ActionsNode.SelectSingleNode("AlertGroup").InnerText);
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Moderate_Quarantine_AlertUser_Checkbox.Checked = true;
                        Moderate_Quarantine_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Approval":
                    Moderate_ApprovalWfButton.Checked = true;
                    Moderate_Approval_PeopleEditor.ApprovalPickerUsers = ActionsNode.OuterXml;
                    Moderate_Approval_Message_TextBox.Text = ActionsNode.SelectSingleNode("NotificationMessage").InnerText;
                    break;
                case "RemoveContent":
                    Moderate_RemoveContentButton.Checked = true;
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Moderate_RemoveContent_AlertUser_CheckBox.Checked = true;
                        Moderate_RemoveContent_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                default:
                    break;
            }
            string script = "ModerateInitializeView('" + selectedAction + "');";
            ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "ModerateViewChange", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Same mapping as UpdateMildViewForSelectedProfile, applied to the severe controls and
        /// SevereInitializeView.
        /// </summary>
        private void UpdateSevereViewForSelectedProfile(string severeViewXml)
        {
            XmlDocument lXmlDocument = new XmlDocument();
            lXmlDocument.LoadXml(severeViewXml);
            XmlNode ActionsNode = lXmlDocument.SelectSingleNode("/Action");
            string selectedAction = ActionsNode.SelectSingleNode("Type").InnerText;
            switch (selectedAction)
            {
                case "NoAction":
                    Severe_NoActionButton.Checked = true;
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Severe_NoAction_AlertUser_CheckBox.Checked = true;
                        Severe_NoAction_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Quarantine":
                    Severe_QuarantineButton.Checked = true;
                    Severe_Quarantine_AlertGroup_Checkbox.Checked = bool.Parse(ActionsNode.SelectSingleNode("AlertGroup").InnerText);
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Severe_Quarantine_AlertUser_Checkbox.Checked = true;
                        Severe_Quarantine_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                case "Approval":
                    Severe_ApprovalWfButton.Checked = true;
                    Severe_Approval_PeopleEditor.ApprovalPickerUsers = ActionsNode.OuterXml;
                    Severe_Approval_Message_TextBox.Text = ActionsNode.SelectSingleNode("NotificationMessage").InnerText;
                    break;
                case "RemoveContent":
                    Severe_RemoveContentButton.Checked = true;
                    if (bool.Parse(ActionsNode.SelectSingleNode("AlertUser").InnerText))
                    {
                        Severe_RemoveContent_AlertUser_CheckBox.Checked = true;
                        Severe_RemoveContent_PeopleEditor.PickerUsers = ParseUserNode(ActionsNode);
                    }
                    break;
                default:
                    break;
            }
            string script = "SevereInitializeView('" + selectedAction + "');";
            ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "SevereViewChange", script, true);
            MyId.Update();
        }
        /// <summary>
        /// Turns the Users/User elements under an Action node into the picker's map of display name
        /// to "login$$$email". This is the reverse of GetUserDetails.
        /// </summary>
        private Dictionary<string, string> ParseUserNode(XmlNode userNode)
        {
            Dictionary<string, string> users = new Dictionary<string, string>();
            foreach (XmlNode user in userNode.SelectNodes("Users/User"))
            {
                // Dictionary.Add throws if two users share a DisplayName, and every User element
                // needs DisplayName, LoginName and Email children.
                users.Add(user.SelectSingleNode("DisplayName").InnerText, user.SelectSingleNode("LoginName").InnerText + "$$$" + user.SelectSingleNode("Email").InnerText);
            }
            return users;
        }
        /// <summary>
        /// Validates a new profile name, builds the three level fragments, caches them with the
        /// name under "PIIRules"+TaskId, and opens the confirmation popup in Add mode.
        /// </summary>
        protected void AddProfileButton_Click(object sender, EventArgs e)
        {
            string error = string.Empty;
            string mildLevelXml, moderateLevelXml, severeLevelXml;
            mildLevelXml = moderateLevelXml = severeLevelXml = string.Empty;
            // Cast without a fallback, so profiles is null when no profiles were loaded; the
            // uniqueness check below tests for that.
            profiles = (Dictionary<string, string>)ViewState["CurrentProfiles"];
            // Name checks come first: empty text or the resource placeholder gives "enter a name",
            // and an existing name gives "enter a unique name". The levels are built only after
            // both pass.
            if (string.IsNullOrEmpty(RulesNamesDropDownCustom.Text) ||
                (!string.IsNullOrEmpty(RulesNamesDropDownCustom.Text) && (RulesNamesDropDownCustom.Text == xcAdminResources.PIIRulesUniqueName)))
            {
                error = "Please enter a name for the profile";
            }
            else if (profiles != null && profiles.Values.Contains(RulesNamesDropDownCustom.Text))
            {
                error = "Please enter a unique name for the profile";
            }
            else
            {
                GetRulesDetails(out mildLevelXml, out moderateLevelXml, out severeLevelXml, out error);
            }
            if (string.IsNullOrEmpty(error))
            {
                ErrorLabel.Text = string.Empty;
                Guid taskId = TaskId;
                // The popup is given only TaskId, so it depends on this exact key format to find
                // the cached list.
                string cacheName = "PIIRules" + taskId;
                // List layout for Add: [0] new profile name, [1] mild, [2] moderate, [3] severe
                // XML.
                xcCache.StoreCacheObject(new List<string> { RulesNamesDropDownCustom.Text, mildLevelXml, moderateLevelXml, severeLevelXml }, cacheName, CoreCommon.GetUIChacheExpiration());
                // The Add popup opens at 1000 by 600.
                string javaScript = "ManageComplianceAction('" + taskId + "', 'Add', 1000, 600);";
                ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "AddComplianceRule", javaScript, true);
                MyId.Update();
                ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "AddProfileScript", javaScript, true);
                MyId.Update();
            }
            else
            {
                ErrorLabel.Text = error;
            }
            // Success or failure, the screen returns to the mild view, and SetMildView
            // re-registers its initialization script.
            MainView.ActiveViewIndex = 0;
            SetMildView();
        }
        /// <summary>
        /// Rebuilds the three fragments for the selected profile, caches them under
        /// "PIIRules"+TaskId, and opens the popup in Update mode at 800 by 500.
        /// </summary>
        protected void SaveProfileButton_Click(object sender, EventArgs e)
        {
            string error;
            string mildLevelXml, moderateLevelXml, severeLevelXml;
            mildLevelXml = moderateLevelXml = severeLevelXml = string.Empty;
            GetRulesDetails(out mildLevelXml, out moderateLevelXml, out severeLevelXml, out error);
            if (string.IsNullOrEmpty(error))
            {
                ErrorLabel.Text = string.Empty;
                Guid taskId = TaskId;
                string cacheName = "PIIRules" + taskId;
                // Uses SelectedItem.Text, so a profile must be selected. The Save button is made
                // visible only after a selection in managecp mode.
                xcCache.StoreCacheObject(new List<string> { RulesNamesDropDownCustom.SelectedItem.Text, mildLevelXml, moderateLevelXml, severeLevelXml }, cacheName, CoreCommon.GetUIChacheExpiration());
                string javaScript = "ManageComplianceAction('" + taskId + "', 'Update', 800, 500);";
                ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "SaveComplianceRule", javaScript, true);
                MyId.Update();
            }
            else
            {
                ErrorLabel.Text = error;
            }
            MainView.ActiveViewIndex = 0;
            SetMildView();
        }
        /// <summary>
        /// Caches the selected files count and the user's rule choices, then opens the popup in
        /// Apply mode. The popup finds the cached list under "PIIRules"+TaskId.
        /// </summary>
        protected void ApplyActionsButton_Click(object sender, EventArgs e)
        {
            string error = string.Empty;
            List<String> allDocs = new List<string>();
            // Nothing is applied without at least one item in ApprovalFilesCount. The list is
            // cached under "ApprovalModeCount"+TaskId before the rules are validated.
            if (ApprovalFilesCount != null && ApprovalFilesCount.Count > 0)
            {
                Guid taskId = TaskId;
                xcCache.StoreCacheObject(ApprovalFilesCount, "ApprovalModeCount" + taskId, CoreCommon.GetUIChacheExpiration());
            }
            else
            {
                error = "No valid selection found for applying rules";
            }
            if (string.IsNullOrEmpty(error))
            {
                // Reading the property validates the rules and caches the six-item selection list.
                // It returns that list's key, or an "Error : " message to show as is.
                string userSelections = GetUserActionSelections;
                if (!userSelections.StartsWith("Error :"))
                {
                    allDocs.Add("Apply");
                    allDocs.Add(userSelections);
                    ErrorLabel.Text = string.Empty;
                    Guid taskId = TaskId;
                    string cacheName = "PIIRules" + taskId;
                    // Apply list layout: [0] "Apply", [1] key of the cached selection list, [2]
                    // SubmissionId.
                    allDocs.Add(SubmissionId);
                    xcCache.StoreCacheObject(allDocs, cacheName, CoreCommon.GetUIChacheExpiration());

                    string javaScript = "ManageComplianceAction('" + taskId + "', 'Apply', 1000, 600);";
                    ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "ApplyComplianceRule", javaScript, true);
                    MyId.Update();
                }
                else
                {
                    ErrorLabel.Text = userSelections;
                }
            }
            else
            {
                ErrorLabel.Text = error;
            }
            MainView.ActiveViewIndex = 0;
            SetMildView();
        }
        /// <summary>
        /// In managecp mode it reloads the page at the same URL. Otherwise it only resets the combo
        /// box text to the placeholder.
        /// </summary>
        protected void CancelProfileButton_Click(object sender, EventArgs e)
        {
            string source = Request.QueryString["Source"];
            if (!string.IsNullOrEmpty(source) && source.ToLower() == "managecp")
            {
                // Response.Redirect(string) ends the response, so the placeholder assignment below
                // runs only when Source is not managecp.
                Response.Redirect(Request.RawUrl);
            }
            RulesNamesDropDownCustom.Text = "Enter Unique Name";
        }
        /// <summary>
        /// Caches the selected profile's name with three empty XML strings under "PIIRules"+TaskId
        /// and opens a small Delete popup.
        /// </summary>
        protected void DeleteProfileButton_Click(object sender, EventArgs e)
        {
            // Reads SelectedItem.Text directly, so a selected item is required. With no selection
            // this throws instead of showing the message.
            if (string.IsNullOrEmpty(RulesNamesDropDownCustom.SelectedItem.Text))
            {
                ErrorLabel.Text = "Please select a profile to delete";
            }
            else
            {
                ErrorLabel.Text = string.Empty;
                Guid taskId = TaskId;
                string cacheName = "PIIRules" + taskId;
                // Same four-item layout as Add and Update; the XML slots are empty strings because
                // a delete needs only the name.
                xcCache.StoreCacheObject(new List<string> { RulesNamesDropDownCustom.SelectedItem.Text, string.Empty, string.Empty, string.Empty }, cacheName, CoreCommon.GetUIChacheExpiration());
                string javaScript = "ManageComplianceAction('" + taskId + "', 'Delete', 400, 150);";
                ScriptManager.RegisterClientScriptBlock(MyId, this.GetType(), "DeleteComplianceRule", javaScript, true);
                MyId.Update();
            }
        }

        /// <summary>
        /// Builds mild, then moderate, then severe, stopping at the first level that reports an
        /// error. Outputs from that level onward stay empty.
        /// </summary>
        private void GetRulesDetails(out string mildLevelXml, out string moderateLevelXml, out string severeLevelXml, out string error)
        {            
            mildLevelXml = moderateLevelXml = severeLevelXml = string.Empty;
            error = string.Empty;
            mildLevelXml = GetMildLevelResults(out error);
            if (string.IsNullOrEmpty(error))
            {
                moderateLevelXml = GetModerateLevelResults(out error);
                if (string.IsNullOrEmpty(error))
                {
                    severeLevelXml = GetSevereLevelResults(out error);
                }
            }
        }
        /// <summary>
        /// Builds the mild level's Action XML from whichever mild radio button is checked. It
        /// returns an empty string and sets error when a required user is missing or no action is
        /// chosen.
        /// </summary>
        private string GetMildLevelResults(out string error)
        {
            string mildLevelXml = string.Empty;
            Dictionary<String, String> users = new Dictionary<string, string>();
            error = string.Empty;
            // An else-if chain, so the first checked button wins, in the order NoAction,
            // Quarantine, Approval, RemoveContent.
            if (Mild_NoActionButton.Checked)
            {
                // Example: NoAction with alerting off gives
                // "<Action><Type>NoAction</Type><AlertUser>false</AlertUser></Action>" once the
                // closing tag is added below.
                mildLevelXml = "<Action><Type>NoAction</Type>";
                if (Mild_NoAction_AlertUser_CheckBox.Checked)
                {
                    mildLevelXml += "<AlertUser>true</AlertUser>";
                    users = Mild_NoAction_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        mildLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for mild level threats";
                        // Returning here skips the closing tag and the "select an action" check,
                        // so the caller sees only this message.
                        return string.Empty;
                    }
                }
                else
                {
                    mildLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            else if (Mild_QuarantineButton.Checked)
            {
                mildLevelXml = "<Action><Type>Quarantine</Type>";
                // Boolean.ToString writes "True" or "False" here, while AlertUser is written in
                // lowercase. Both forms parse back with bool.Parse.
                mildLevelXml += "<AlertGroup>" + Mild_Quarantine_AlertGroup_Checkbox.Checked.ToString() + "</AlertGroup>";                
                if (Mld_Quarantine_AlertUser_Checkbox.Checked)
                {
                    mildLevelXml += "<AlertUser>true</AlertUser>";
                    users = Mild_Quarantine_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        mildLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for mild level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    mildLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            else if (Mild_ApprovalWfButton.Checked)
            {
                mildLevelXml = "<Action><Type>Approval</Type>";
                // The approval picker returns a ready-made XML fragment. An empty result means no
                // approvers were chosen, which is an error.
                string approvalUsers = Mild_Approval_PeopleEditor.ApprovalPickerUsers;
                string notificationMessage = string.Empty;
                if (!string.IsNullOrEmpty(approvalUsers))
                {
                    // The literal text "Message" counts as no message, so the element below is
                    // written empty.
                    if (!string.IsNullOrEmpty(Mild_Approval_Message_TextBox.Text) && Mild_Approval_Message_TextBox.Text != "Message")
                    {
                        // The escaped message text is put in place of every "@NotificationMessage"
                        // token inside the picker's fragment.
                        approvalUsers = approvalUsers.Replace("@NotificationMessage", SecurityElement.Escape(Mild_Approval_Message_TextBox.Text));
                        notificationMessage = Mild_Approval_Message_TextBox.Text;
                    }
                    // The message is escaped again for this element. With no message the element
                    // is "<NotificationMessage></NotificationMessage>", which the loader reads
                    // back as empty text.
                    mildLevelXml += "<NotificationMessage>" + SecurityElement.Escape(notificationMessage) + "</NotificationMessage>";
                    mildLevelXml += approvalUsers;

                }
                else
                {
                    error = "Please enter appropriate users for approval workflows for mild level threats";
                    return string.Empty;
                }
            }
            else if (Mild_RemoveContentButton.Checked)
            {
                mildLevelXml = "<Action><Type>RemoveContent</Type>";
                if (Mild_RemoveContent_AlertUser_CheckBox.Checked)
                {
                    mildLevelXml += "<AlertUser>true</AlertUser>";
                    users = Mild_RemoveContent_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        mildLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for mild level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    mildLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            // An empty string here means no button was checked, since every error path returned
            // earlier.
            if (!string.IsNullOrEmpty(mildLevelXml))
            {
                mildLevelXml += "</Action>";
            }
            else
            {
                error = "Please select an appropriate action for mild level threats";
            }
            return mildLevelXml;
        }
        /// <summary>
        /// Builds the moderate Action XML. It produces the same shapes as GetMildLevelResults but
        /// with moderate controls and messages.
        /// </summary>
        private string GetModerateLevelResults(out string error)
        {
            string moderateLevelXml = string.Empty;
            Dictionary<String, String> users = new Dictionary<string, string>();
            error = string.Empty;
            if (Moderate_NoActionButton.Checked)
            {
                moderateLevelXml = "<Action><Type>NoAction</Type>";
                if (Moderate_NoAction_AlertUser_CheckBox.Checked)
                {
                    moderateLevelXml += "<AlertUser>true</AlertUser>";
                    users = Moderate_NoAction_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        moderateLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for moderate level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    moderateLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            // These are separate ifs rather than an else-if chain. Each branch replaces the
            // string, so when several are checked the last one wins, unless an earlier branch
            // returned with an error first.
            if (Moderate_QuarantineButton.Checked)
            {
                moderateLevelXml = "<Action><Type>Quarantine</Type>";
                moderateLevelXml += "<AlertGroup>" + Moderate_Quarantine_AlertGroup_Checkbox.Checked.ToString() + "</AlertGroup>";
                if (Moderate_Quarantine_AlertUser_Checkbox.Checked)
                {
                    moderateLevelXml += "<AlertUser>true</AlertUser>";
                    users = Moderate_Quarantine_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        moderateLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for moderate level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    moderateLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            if (Moderate_ApprovalWfButton.Checked)
            {
                moderateLevelXml = "<Action><Type>Approval</Type>";
                string approvalUsers = Moderate_Approval_PeopleEditor.ApprovalPickerUsers;
                string notificationMessage = string.Empty;
                if (!string.IsNullOrEmpty(approvalUsers))
                {
                    if (!string.IsNullOrEmpty(Moderate_Approval_Message_TextBox.Text) && Moderate_Approval_Message_TextBox.Text != "Message")
                    {
                        approvalUsers = approvalUsers.Replace("@NotificationMessage", SecurityElement.Escape(Moderate_Approval_Message_TextBox.Text));
                        notificationMessage = Moderate_Approval_Message_TextBox.Text;
                    }
                    moderateLevelXml += "<NotificationMessage>" + SecurityElement.Escape(notificationMessage) + "</NotificationMessage>";
                    moderateLevelXml += approvalUsers;
                }
                else
                {
                    error = "Please enter appropriate users for approval workflows for moderate level threats";
                    return string.Empty;
                }
            }
            if (Moderate_RemoveContentButton.Checked)
            {
                moderateLevelXml = "<Action><Type>RemoveContent</Type>";
                if (Moderate_RemoveContent_AlertUser_CheckBox.Checked)
                {
                    moderateLevelXml += "<AlertUser>true</AlertUser>";
                    users = Moderate_RemoveContent_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        moderateLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for moderate level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    moderateLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            // Closes the element, or reports that no moderate action was chosen.
            if (!string.IsNullOrEmpty(moderateLevelXml))
            {
                moderateLevelXml += "</Action>";
            }
            else
            {
                error = "Please select an appropriate action for moderate level threats";
            }
            return moderateLevelXml;
        }
        /// <summary>
        /// Builds the severe Action XML. It uses the same separate-if precedence as
        /// GetModerateLevelResults, and its messages name the severe level.
        /// </summary>
        private string GetSevereLevelResults(out string error)
        {
            string severeLevelXml = string.Empty;
            Dictionary<String, String> users = new Dictionary<string, string>();
            error = string.Empty;
            if (Severe_NoActionButton.Checked)
            {
                severeLevelXml = "<Action><Type>NoAction</Type>";
                if (Severe_NoAction_AlertUser_CheckBox.Checked)
                {
                    severeLevelXml += "<AlertUser>true</AlertUser>";
                    users = Severe_NoAction_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        severeLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for severe level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    severeLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            if (Severe_QuarantineButton.Checked)
            {
                severeLevelXml = "<Action><Type>Quarantine</Type>";
                severeLevelXml += "<AlertGroup>" + Severe_Quarantine_AlertGroup_Checkbox.Checked.ToString() + "</AlertGroup>";
                if (Severe_Quarantine_AlertUser_Checkbox.Checked)
                {
                    severeLevelXml += "<AlertUser>true</AlertUser>";
                    users = Severe_Quarantine_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        severeLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for severe level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    severeLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            if (Severe_ApprovalWfButton.Checked)
            {
                severeLevelXml = "<Action><Type>Approval</Type>";
                string approvalUsers = Severe_Approval_PeopleEditor.ApprovalPickerUsers;
                string notificationMessage = string.Empty;
                if (!string.IsNullOrEmpty(approvalUsers))
                {
                    if (!string.IsNullOrEmpty(Severe_Approval_Message_TextBox.Text) && Severe_Approval_Message_TextBox.Text != "Message")
                    {
                        approvalUsers = approvalUsers.Replace("@NotificationMessage", SecurityElement.Escape(Severe_Approval_Message_TextBox.Text));
                        notificationMessage = Severe_Approval_Message_TextBox.Text;
                    }
                    severeLevelXml += "<NotificationMessage>" + SecurityElement.Escape(notificationMessage) + "</NotificationMessage>";
                    severeLevelXml += approvalUsers;
                }
                else
                {
                    error = "Please enter appropriate users for approval workflows for Severe level threats";
                    return string.Empty;
                }
            }
            if (Severe_RemoveContentButton.Checked)
            {
                severeLevelXml = "<Action><Type>RemoveContent</Type>";
                if (Severe_RemoveContent_AlertUser_CheckBox.Checked)
                {
                    severeLevelXml += "<AlertUser>true</AlertUser>";
                    users = Severe_RemoveContent_PeopleEditor.PickerUsers;
                    if (users != null && users.Count > 0)
                    {
                        severeLevelXml += GetUserDetails(users);
                    }
                    else
                    {
                        error = "Please enter appropriate user to be notified for severe level threats";
                        return string.Empty;
                    }
                }
                else
                {
                    severeLevelXml += "<AlertUser>false</AlertUser>";
                }
            }
            if (!string.IsNullOrEmpty(severeLevelXml))
            {
                severeLevelXml += "</Action>";
            }
            else
            {
                error = "Please select an appropriate action for severe level threats";
            }
            return severeLevelXml;
        }
        /// <summary>
        /// Serializes a picker's map into a Users element. Example: key "User A" with value
        /// "login1$$$mail1" gives "&lt;Users&gt;&lt;User&gt;&lt;DisplayName&gt;User
        /// A&lt;/DisplayName&gt;&lt;LoginName&gt;login1&lt;/LoginName&gt;&lt;Email&gt;mail1&lt;/Email&gt;&lt;/User&gt;&lt;/Users&gt;".
        /// </summary>
        private string GetUserDetails(Dictionary<String, String> users)
        {
            string usersXml = string.Empty;
            // Values hold the login and email joined by "$$$". ParseUserNode produces the same
            // format when loading.
            string[] seperators = new string[] { "$$$" };
            usersXml += "<Users>";
            foreach (KeyValuePair<String, String> user in users)
            {
                usersXml += "<User>";
                usersXml += "<DisplayName>" + SecurityElement.Escape(user.Key) + "</DisplayName>";
                // The login is the first non-empty piece after splitting on "$$$".
                // SecurityElement.Escape replaces the XML special characters so names cannot break
                // the markup.
                usersXml += "<LoginName>" + SecurityElement.Escape(user.Value.Split(seperators, StringSplitOptions.RemoveEmptyEntries)[0]) + "</LoginName>";
                // The email is piece 1 of a split that keeps empty entries, so every value needs
                // at least one "$$$" or the index fails.
                usersXml += "<Email>" + SecurityElement.Escape(user.Value.Split(seperators, StringSplitOptions.None)[1]) + "</Email>";
                usersXml += "</User>";
            }
            usersXml += "</Users>";
            return usersXml;
        }
        #endregion

        #region Related to controls
        /// <summary>
        /// Ticking UpdateSavedCheckBox unlocks the level controls for editing a loaded profile;
        /// unticking it locks them again.
        /// </summary>
        public void UpdateSaved_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisableControls(UpdateSavedCheckBox.Checked);
        }

        /// <summary>
        /// Resets every level control to unchecked and empty and re-enables them. When
        /// clearProfiles is true and the combo box has items, it also reloads the profiles and
        /// restores the placeholder.
        /// </summary>
        public void ClearScreen(bool clearProfiles = true)
        {
            ErrorLabel.Text = string.Empty;           

            // The profile list is reloaded only if it already had items, which picks up profiles
            // added or deleted through the popup.
            if (clearProfiles && RulesNamesDropDownCustom != null && RulesNamesDropDownCustom.Items.Count() > 0)
            {
                RulesNamesDropDownCustom.Items.Clear();
                PopulateProfiles();
                UpdateSavedCheckBox.Visible = false;
                RulesNamesDropDownCustom.Text = "Enter Unique Name";
            }
            MainView.ActiveViewIndex = 0;

            Mild_NoActionButton.Checked = false;
            Mild_NoAction_AlertUser_CheckBox.Checked = false;
            Mild_NoAction_PeopleEditor.ClearUsers();
            Mild_QuarantineButton.Checked = false;
            Mild_Quarantine_AlertGroup_Checkbox.Checked = false;
            Mld_Quarantine_AlertUser_Checkbox.Checked = false;
            Mild_Quarantine_PeopleEditor.ClearUsers();
            // The approval pickers are given this fixed string instead of having ClearUsers called
            // on them.
            Mild_Approval_PeopleEditor.ApprovalPickerUsers = "CleanForApplyMode";
            Mild_Approval_Message_TextBox.Text = string.Empty;
            Mild_RemoveContentButton.Checked = false;
            Mild_RemoveContent_AlertUser_CheckBox.Checked = false;
            Mild_RemoveContent_PeopleEditor.ClearUsers();

            Moderate_NoActionButton.Checked = false;
            Moderate_NoAction_AlertUser_CheckBox.Checked = false;
            Moderate_NoAction_PeopleEditor.ClearUsers();
            Moderate_QuarantineButton.Checked = false;
            Moderate_Quarantine_AlertGroup_Checkbox.Checked = false;
            Moderate_Quarantine_AlertUser_Checkbox.Checked = false;
            Moderate_Quarantine_PeopleEditor.ClearUsers();
            Moderate_Approval_PeopleEditor.ApprovalPickerUsers = "CleanForApplyMode";
            Moderate_Approval_Message_TextBox.Text = string.Empty;
            Moderate_RemoveContentButton.Checked = false;
            Moderate_RemoveContent_AlertUser_CheckBox.Checked = false;
            Moderate_RemoveContent_PeopleEditor.ClearUsers();

            Severe_NoActionButton.Checked = false;
            Severe_NoAction_AlertUser_CheckBox.Checked = false;
            Severe_NoAction_PeopleEditor.ClearUsers();
            Severe_QuarantineButton.Checked = false;
            Severe_Quarantine_AlertGroup_Checkbox.Checked = false;
            Severe_Quarantine_AlertUser_Checkbox.Checked = false;
            Severe_Quarantine_PeopleEditor.ClearUsers();
            Severe_Approval_PeopleEditor.ApprovalPickerUsers = "CleanForApplyMode";
            Severe_Approval_Message_TextBox.Text = string.Empty;
            Severe_RemoveContentButton.Checked = false;
            Severe_RemoveContent_AlertUser_CheckBox.Checked = false;
            Severe_RemoveContent_PeopleEditor.ClearUsers();

            // Controls end up enabled; EnableDisableControls also switches to the mild view and
            // registers its script before MyId.Update().
            EnableDisableControls(true);
            MyId.Update();
        }

        /// <summary>
        /// Calls getStoredCacheObject with true on each approval picker key for this TaskId,
        /// ignoring the results. The approval files count key is included only when
        /// clearApprovalCount is true.
        /// </summary>
        private void ClearCache(bool clearApprovalCount = true)
        {
            Guid taskId = TaskId;
            xcCache.getStoredCacheObject("Mild_Approval_PeopleEditor" + taskId, true);
            xcCache.getStoredCacheObject("Moderate_Approval_PeopleEditor" + taskId, true);
            xcCache.getStoredCacheObject("Severe_Approval_PeopleEditor" + taskId, true);
            if (clearApprovalCount)
            {
                xcCache.getStoredCacheObject("ApprovalModeCount" + taskId, true);
            }
        }
        /// <summary>
        /// Sets the enabled state of every radio button, checkbox, text box and picker at all three
        /// levels to saveChanges.
        /// </summary>
        private void EnableDisableControls(bool saveChanges)
        {
            // Calls SetMildView first, so any enable or disable also moves the screen to the mild
            // view and re-sends its initialization script.
            SetMildView();
            Mild_NoActionButton.Enabled = saveChanges;
            Mild_NoAction_AlertUser_CheckBox.Enabled = saveChanges;
            Mild_NoAction_PeopleEditor.EnableControl = saveChanges;

            Mild_QuarantineButton.Enabled = saveChanges;
            Mild_Quarantine_AlertGroup_Checkbox.Enabled = saveChanges;
            Mld_Quarantine_AlertUser_Checkbox.Enabled = saveChanges;
            Mild_Quarantine_PeopleEditor.EnableControl = saveChanges;

            Mild_ApprovalWfButton.Enabled = saveChanges;
            Mild_Approval_PeopleEditor.EnableControl = saveChanges;
            Mild_Approval_Message_TextBox.Enabled = saveChanges;

            Mild_RemoveContentButton.Enabled = saveChanges;
            Mild_RemoveContent_AlertUser_CheckBox.Enabled = saveChanges;
            Mild_RemoveContent_PeopleEditor.EnableControl = saveChanges;

            Moderate_NoActionButton.Enabled = saveChanges;
            Moderate_NoAction_AlertUser_CheckBox.Enabled = saveChanges;
            Moderate_NoAction_PeopleEditor.EnableControl = saveChanges;

            Moderate_QuarantineButton.Enabled = saveChanges;
            Moderate_Quarantine_AlertGroup_Checkbox.Enabled = saveChanges;
            Moderate_Quarantine_AlertUser_Checkbox.Enabled = saveChanges;
            Moderate_Quarantine_PeopleEditor.EnableControl = saveChanges;

            Moderate_ApprovalWfButton.Enabled = saveChanges;
            Moderate_Approval_Message_TextBox.Enabled = saveChanges;
            Moderate_Approval_PeopleEditor.EnableControl = saveChanges;

            Moderate_RemoveContentButton.Enabled = saveChanges;
            Moderate_RemoveContent_AlertUser_CheckBox.Enabled = saveChanges;
            Moderate_RemoveContent_PeopleEditor.EnableControl = saveChanges;

            Severe_NoActionButton.Enabled = saveChanges;
            Severe_NoAction_AlertUser_CheckBox.Enabled = saveChanges;
            Severe_NoAction_PeopleEditor.EnableControl = saveChanges;

            Severe_QuarantineButton.Enabled = saveChanges;
            Severe_Quarantine_AlertGroup_Checkbox.Enabled = saveChanges;
            Severe_Quarantine_AlertUser_Checkbox.Enabled = saveChanges;
            Severe_Quarantine_PeopleEditor.EnableControl = saveChanges;

            Severe_Approval_Message_TextBox.Enabled = saveChanges;
            Severe_ApprovalWfButton.Enabled = saveChanges;
            Severe_Approval_PeopleEditor.EnableControl = saveChanges;

            Severe_RemoveContentButton.Enabled = saveChanges;
            Severe_RemoveContent_AlertUser_CheckBox.Enabled = saveChanges;
            Severe_RemoveContent_PeopleEditor.EnableControl = saveChanges;
        }
        #endregion

    }
}
