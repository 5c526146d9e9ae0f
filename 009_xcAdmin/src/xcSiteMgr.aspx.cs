/*
 * Edits settings on one or more selected site collections: storage quota, portal link, audit
 * options, search settings, and, on version 14 and later, SharePoint Designer and audit log
 * trimming settings. On the first request Page_Load sets up the controls and attaches a
 * LoadComplete handler. That handler calls InitialSettings, which loads the current site's values,
 * and then restores any saved schedule parameters. A Run click validates the input with
 * ValidateInput and builds a CollectionData with SetData, then passes it to
 * Actions.ManageCollections; the schedule's getParmsXML event instead serializes the same data,
 * plus the control states, to XML. The designer and trimming settings are kept in ViewState
 * dictionaries whose keys also name the controls ("cb" or "ctrl" plus the key), so the controls,
 * the dictionaries and CollectionData stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Text;
using Belvovan.SPAccessAdmin;
using xcAdmin.Logic;
using Lib = Belvovan.Lib;
using SPObjects = Belvovan.SPObjects;
using SPAccess = Belvovan.SPAccessCore;
using SPAdmin = Belvovan.SPAccessAdmin;
using SPAccessAdmin = Belvovan.SPAccessAdmin;

namespace xcAdmin
{
    public partial class xcSiteMgr : Lib.xcPage
    {
        /// <summary>
        /// Found again in Page_Load on every request through FindControl("pplEditor"), because a
        /// field does not survive between requests; SetData, ValidateInput, RestorePageControls and
        /// GetUsers all read the chosen users from it.
        /// </summary>
        private SPObjects.IxcPeopleEditor objEditor;

        /// <summary>
        /// Nothing is cached: each read runs GetSPSite again, so the site is resolved afresh from
        /// the current tree selection every time.
        /// </summary>
        protected SPObjects.IxcCPSite spSite
        {
            get
            {
                return GetSPSite();
            }

        }

        /// <summary>
        /// Set to true only by GetSPSite, when a single selected site node is opened;
        /// SetDefaultValues reads spSite before checking this flag, so the flag reflects that same
        /// call.
        /// </summary>
        bool setAuditDefaults = false;
        /// <summary>
        /// Holds the site collection opened by GetSPSite; SetDefaultValues disposes it when it
        /// finishes.
        /// </summary>
        SPObjects.IxcCPSite siteCol;

        public delegate void TaskRun(string taskID);

        /// <summary>
        /// Casts the master page, so this page must run under an xcAdminActions master or the cast
        /// throws InvalidCastException.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get
            {
                return (xcAdminActions)this.Master;
            }
        }
        protected Lib.xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected Lib.xcButton btnRun { get { return myMaster.btnRun; } }
        protected Lib.xcButton btnReset { get { return myMaster.btnReset; } }

        protected TreeBuilder TreeBuilder1 {
            get	{
                return myMaster.TreeBuilderMaster;
            }
        }


        /// <summary>
        /// Each key is also the suffix of a checkbox ID ("cb" + key) inside
        /// titleBoxSharePointDesignerSettings; "ModifySPDesignerSettings" is the master switch and
        /// the others are the settings it gates. The dictionary is created lazily with every value
        /// false and lives in ViewState, so it survives postbacks.
        /// </summary>
        public Dictionary<string, bool> SPDesignerSettingMapping
        {
            get
            {
                if (ViewState["SPDesignerSettingMapping"] == null)
                {
                    ViewState["SPDesignerSettingMapping"] = new Dictionary<string, bool> {
                        { "ModifySPDesignerSettings", false },
                        { "EnableSPDesigner", false },
                        { "EnableDetachingPages", false },
						{ "EnableCustomizingMasterPages", false },
                        { "EnableManagingSiteURLStructure", false }
                    };
                }
                return (Dictionary<string, bool>)ViewState["SPDesignerSettingMapping"];
            }
            set
            {
                ViewState["SPDesignerSettingMapping"] = value;
            }
        }

        /// <summary>
        /// Keys match controls named "ctrl" + key inside titleBoxSPAuditLogTrimming, and the values
        /// have mixed types: the two switches hold bools, TrimRetention holds a number or null, and
        /// ReportStorageLocation holds a string. Callers cast each entry according to its key.
        /// </summary>
        public Dictionary<string, object> SPAuditLogTrimmingMapping
        {
            get
            {
                if (ViewState["SPAuditLogTrimmingMapping"] == null)
                {
                    ViewState["SPAuditLogTrimmingMapping"] = new Dictionary<string, object> {
                        { "ModifySPAuditLogTrimmingSettings", false },
                        { "TrimAuditLog", false },
                        { "TrimRetention", null },
                        { "ReportStorageLocation", string.Empty }
                    };
                }
                return (Dictionary<string, object>)ViewState["SPAuditLogTrimmingMapping"];
            }
            set
            {
                ViewState["SPAuditLogTrimmingMapping"] = value;
            }
        }


        /// <summary>
        /// A ViewState flag that lets saved schedule parameters be pushed into the controls only
        /// once per page lifetime; it reads as false until it is first set.
        /// </summary>
        public bool ControlsDeserialized
        {
            get
            {
                if (ViewState["ControlsDeserialized"] == null) ViewState["ControlsDeserialized"] = false;
                return (bool)ViewState["ControlsDeserialized"];
            }
            set
            {
                ViewState["ControlsDeserialized"] = value;
            }
        }

        /// <summary>
        /// Falls back to "DeleteUser" and stores that value when Properties holds nothing, although
        /// Page_Load normally sets the name first from the query string or to "SetCollection".
        /// </summary>
        public String TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "DeleteUser";
                }
                return (string)Properties["TaskName"];
            }
        }

        /// <summary>
        /// An empty or missing PreventSetSCQuota setting is treated as "true". The value "false"
        /// (in any case) shows the quota section to everyone; any other value shows it only to farm
        /// administrators or to users with an action security override. In restricted mode the
        /// section is always hidden, e.g. "TRUE" becomes "true" and then leads to the per-user
        /// check.
        /// </summary>
        private bool showQuota
        {
            get
            {
                string ShowQuota = (galsaRio.Logic.CoreCommon.getAppSettings("PreventSetSCQuota"));
                if (galsaRio.Logic.CoreCommon.isRunningRestricted())
                {
                    return false;
                }
                if (String.IsNullOrEmpty(ShowQuota)) ShowQuota = "true";
                if (ShowQuota.ToLower() == "false")
                {
                    return true;
                }
                else
                {
                    galsaRio.Logic.CPUserValues cpUser = Belvovan.AdminBridge.Logic.Bridge.DetailsA.GetUserValues(SPAccess.SPAccessC.GetUserName());
                    return cpUser.isUserFarmAdministrator || cpUser.isActionSecurityOverride;
                }
            }
        }

        private bool showSearch
        {
            get
            {
                return !galsaRio.Logic.CoreCommon.isRunningRestricted();
            }

        }


        /// <summary>
        /// Page_Load runs the first-request setup only when the page is not a postback. The people
        /// editor lookup, the request digest, the event wiring and the quota script registration
        /// run on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.PageLoad(this);
            
            string strTitle = Belvovan.CommonCore.xcAdminResources.SSCP;
            if (!IsPostBack)
            {
                // Version 14 and later show the extra search section. The SharePoint Designer and
                // audit trimming boxes are shown too, except on a Foundation-only install; older
                // versions hide all three.
                if (SPAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
                {
                    phSearch2010Visible.Visible = true;
                    titleBoxSharePointDesignerSettings.Visible = !galsaRio.Logic.SPAccess.IsFoundationOnly();
                    titleBoxSPAuditLogTrimming.Visible = !galsaRio.Logic.SPAccess.IsFoundationOnly();
                }
                else
                {
                    phSearch2010Visible.Visible = false;
                    titleBoxSharePointDesignerSettings.Visible = false;
                    titleBoxSPAuditLogTrimming.Visible = false;
                }

                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "SetCollection";
                SetAudit.Mode = xcAdmin.SetAudit.SetAuditMode.SiteCollectionProperties;
                
                // The null check comes before any read of TaskName, so an absent TASK value does
                // not trigger that getter's "DeleteUser" fallback; both a missing and an empty
                // value end up as "SetCollection".
                Properties["TaskName"] = Request.QueryString["TASK"];
                if (Properties["TaskName"] == null || TaskName == "")
                {
                    Properties["TaskName"] = "SetCollection";
                }
                // Called here only for its side effects on this page; its return value is not
                // used.
                Actions.GetRootType(this);
                rbPortalNoProc.Checked = true;
                drpQuotaTemplates.Enabled = false;
                myMaster.pnlPicker.Visible = false;
                TreeBuilder1.trvTB.Mode = "SITE";
                TreeBuilder1.QuickSearch.SetMode("SITE");

                populateQuotes();
                PopulateSearchDropDown();
                myMaster.HelpLink = Resources.Help.SetSiteCollections;

                ControlsDeserialized = false;
                // LoadComplete fires after every control has loaded, so InitialSettings and the
                // restore of schedule parameters see fully built controls. The handler is attached
                // only on the first request.
                LoadComplete += new EventHandler(xcSiteMgr_LoadComplete);

                rbPortal.Text = Belvovan.CommonCore.xcAdminResources.rbPortalText;
                chckLimit.Text = Belvovan.CommonCore.xcAdminResources.chckLimitText;
                chckQuota.Text = Belvovan.CommonCore.xcAdminResources.chckQuotaText;
                chckQuota.ToolTip = Belvovan.CommonCore.xcAdminResources.chckQuotaToolTip;
                chckWarning.Text = Belvovan.CommonCore.xcAdminResources.chckWarningText;
                drpQuotaTemplates.LoadingMessage = Belvovan.CommonCore.xcAdminResources.drpQuotaTemplatesLoadingMessage;
                lblAuditHeader.Text = Belvovan.CommonCore.xcAdminResources.lblAuditHeaderText;
                lblMB1.Text = Belvovan.CommonCore.xcAdminResources.lblMBText;
                lblMB2.Text = Belvovan.CommonCore.xcAdminResources.lblMBText;
                lblPortalAddress.Text = Belvovan.CommonCore.xcAdminResources.lblPortalAddressText;
                lblPortalHeader.Text = Belvovan.CommonCore.xcAdminResources.lblPortalHeaderText;
                lblPortalName.Text = Belvovan.CommonCore.xcAdminResources.lblPortalNameText;
                lblQuotaHeader.Text = Belvovan.CommonCore.xcAdminResources.lblQuotaHeaderText;
                lblValidationQuota.Text = Belvovan.CommonCore.xcAdminResources.lblValidationQuotaText;
                rbNoPortal.Text = Belvovan.CommonCore.xcAdminResources.rbNoPortalText;
                rbPortalNoProc.Text = Belvovan.CommonCore.xcAdminResources.rbPortalNoProcText;

                // Hides the whole quota update panel when the rules in showQuota deny access.
                if (!showQuota)
                {
                    updChoices.Visible = false;
                }
                if (!showSearch)
                {
                    pnlSearch.Visible = false;
                }
                // Generic running and cancelling both follow canRunAsync.
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;

            }
            objEditor = (SPObjects.IxcPeopleEditor)ctrlPeopleEditor.FindControl("pplEditor");
            objEditor.SetAllowEmpty(true);
            ((WebControl)objEditor).TabIndex = 90;
            // A Users query string pre-fills the people editor, but only on the first request. It
            // also locks the quota dropdown and the portal radio buttons.
            if (Request.QueryString["Users"] != null && !IsPostBack)
            {
                string sourceUser = Request.QueryString["Users"];
                if (!String.IsNullOrEmpty(sourceUser))
                {
                    GeneratePeopleEditorClientScript(sourceUser);
                }
                drpQuotaTemplates.Enabled = false;
                rbNoPortal.Enabled = false;
                rbPortal.Enabled = false;
            }
            objEditor.SetValidatorEnabled(false);

            try
            {
                // On postbacks, fetches a form digest with elevated privileges and registers it as
                // the __REQUESTDIGEST hidden field when it is not empty. Any exception is ignored,
                // so the page still renders without it.
                if (IsPostBack)
                {
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        {
                            string strDigest = SPAccessAdmin.SPAccessA.GetFormDigestString();
                            if (strDigest != "")
                            {
                                ClientScript.RegisterHiddenField("__REQUESTDIGEST", strDigest);
                            }
                        };
                    });
                }
            }
            catch
            {
                ;
            }
            myMaster.SetTitle(strTitle);
            // Web Forms events must be wired on every request. When canRunAsync is true, the
            // server-side Cancel and Run handlers are not attached here.
            if (!myMaster.canRunAsync)
            {
                btnCancel.Click += new EventHandler(btnCancel_Click);
            }
            btnReset.Click += new EventHandler(btnReset_Click);
            if (!myMaster.canRunAsync)
            {
                btnRun.Click += new EventHandler(btnRun_Click);
            }
            // The schedule control raises this event when it needs the page's parameters as XML;
            // the handler reports failure through e.isGood.
            myMaster.jobSchedule.getParmsXML += new xcAdmin.ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);

            // Registered on every request so that the client-side quota checkbox handlers exist
            // after full and partial postbacks alike.
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "ToggleQuotaScript", CreateToggleQuotaScripts(), true);
        }

        /// <summary>
        /// Turns a comma-separated list of accounts into one semicolon-separated string. Each entry
        /// passes through DeClaimName, so "a,b" becomes the two declaimed names joined by ";"; a
        /// single account is declaimed on its own. The editor's client ID and the user string go
        /// into the PanelId and UserName hidden fields.
        /// </summary>
        private void GeneratePeopleEditorClientScript(string sUsers)
        {
            string sFlattenedUsers = string.Empty;

            if (sUsers.Contains(","))
            {
                string[] sUsersArray = sUsers.Split(',');
                List<string> unEscaped = new List<string>(sUsersArray.Count());
                foreach (string user in sUsersArray)
                {
                    string unEscapedUser = SPAccess.CoreSPCompatible.DeClaimName((Microsoft.SharePoint.SPWeb)null, user);
                    unEscaped.Add(unEscapedUser);
                }
                sFlattenedUsers = String.Join(";", unEscaped.ToArray());
            }
            else
            {
                sFlattenedUsers = SPAccess.CoreSPCompatible.DeClaimName((Microsoft.SharePoint.SPWeb)null, sUsers);
            }

            string scriptName = "PeopleEditorScript_" + ctrlPeopleEditor.ID;
            PanelId.Value = ((WebControl)objEditor).ClientID;
            UserName.Value = sFlattenedUsers;
            ClientScript.RegisterClientScriptBlock(GetType(), scriptName, string.Empty, true);
        }

        /// <summary>
        /// A new tree selection can change which users apply, so the people editor reloads its
        /// report.
        /// </summary>
        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            ctrlPeopleEditor.xcReport_Reload();
        }


        /// <summary>
        /// Runs only on the first request. InitialSettings first loads the live site values; if the
        /// page is updating a schedule or saving parameters, the stored parameters then overwrite
        /// them, once, guarded by ControlsDeserialized.
        /// </summary>
        void xcSiteMgr_LoadComplete(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {

                InitialSettings();

                if (myMaster.jobSchedule.FormMaintMode == "Update" || myMaster.isInSaveParametersMode)
                {
                    if (!ControlsDeserialized)
                    {
                        string parameterXml = myMaster.jobSchedule.parmXML;
                        if (!string.IsNullOrEmpty(parameterXml))
                        {
                            galsaRio.Logic.CollectionData deserializedData = null;
                            // Parameters saved in the older CollectionDataMirror format are
                            // converted from scheduleData. Any other XML is deserialized directly
                            // into CollectionData.
                            if (parameterXml.Contains("CollectionDataMirror"))
                            {
                                deserializedData = galsaRio.Logic.CoreCommon.PreProcessPreviousDataFormat<galsaRio.Logic.CollectionDataMirror, galsaRio.Logic.CollectionData>(myMaster.jobSchedule.scheduleData);
                            }
                            else
                            {
                                deserializedData = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<galsaRio.Logic.CollectionData>(parameterXml);
                            }
                            RestorePageControls(deserializedData);
                            ControlsDeserialized = true;
                        }
                    }
                }
                // The audit control's mode is applied again after the restore, since
                // RestorePageControls also writes into that control.
                SetAudit.SetMode(xcAdmin.SetAudit.SetAuditMode.SiteCollectionProperties);
            }
        }

        /// <summary>
        /// Builds the data that Run would send, through SetData(true), and adds the checked and
        /// enabled states of the quota and portal controls. RestorePageControls later needs those
        /// states to rebuild the UI exactly as it was.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, Logic.scheduleEventArgs e)
        {
            if (!ValidateInput())
            {
                e.isGood = false;
                return;
            }

            galsaRio.Logic.CollectionData tempData = SetData(true);
            tempData.chckLimitChecked = chckLimit.Checked;
            tempData.chckLimitEnabled = chckLimit.Enabled;
            tempData.chckQuotaChecked = chckQuota.Checked;
            tempData.chckQuotaEnabled = chckQuota.Enabled;
            tempData.chckWarningChecked = chckWarning.Checked;
            tempData.chckWarningEnabled = chckWarning.Enabled;
            tempData.Limit1Text = numLimit.Value.ToString();
            tempData.Limit2Text = numWarning.Value.ToString();
            tempData.Limit1Enabled = numWarning.Enabled;
            tempData.Limit2Enabled = numWarning.Enabled;
            tempData.PortalAddressEnabled = txtPortalAddress.Enabled;
            tempData.PortalNameEnabled = txtPortalName.Enabled;
            tempData.QuotaTemplateEnabled = drpQuotaTemplates.Enabled;
            tempData.rbPortalChecked = rbPortal.Checked;
            tempData.rbPortalNoProcChecked = rbPortalNoProc.Checked;

            // The audit control adds its own control states to the same object, passed by
            // reference.
            SetAudit.RecordPageControls(ref tempData);

            string xmlData = galsaRio.Logic.CoreCommon.SerializeObjectToXML(tempData, typeof(galsaRio.Logic.CollectionData));
            // Drops one leading character when the serialized text does not begin with '<', so the
            // stored parameters start at the markup.
            if (xmlData[0] != '<')
            {
                xmlData = xmlData.Remove(0, 1);
            }
            myMaster.jobSchedule.parmXML = xmlData;
            // The site selection is stored separately from the parameter XML.
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());

            e.isGood = true;
        }

        /// <summary>
        /// Turns null or empty input into "", and trims the rest only when asked, e.g. " abc " with
        /// TrimIt true gives "abc".
        /// </summary>
        private string PrepareStr(string source, bool TrimIt)
        {
            if (!String.IsNullOrEmpty(source))
            {
                if (TrimIt)
                {
                    return source.Trim();
                }
                else
                {
                    return source;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Does nothing when data is null. Order matters: the basic controls are set first, then
        /// the audit control, then search. The version 14 items (scopes, result page, designer and
        /// trimming maps) follow, and last the search controls are enabled or disabled to match the
        /// restored checkboxes.
        /// </summary>
        private void RestorePageControls(galsaRio.Logic.CollectionData data)
        {
            if (data != null)
            {
                objEditor.UpdateUsers(data.users);
                chckQuota.Checked = data.chckQuotaChecked;
                chckQuota.Enabled = data.chckQuotaEnabled;
                string QuotaTemplate = PrepareStr(data.QuotaTemplate, false);
                // An empty saved template selects index 0, the "Select" placeholder that
                // populateQuotes adds first.
                if (QuotaTemplate == string.Empty)
                {
                    drpQuotaTemplates.SelectedIndex = 0;
                }
                else
                {
                    drpQuotaTemplates.SelectedValue = QuotaTemplate;
                }
                drpQuotaTemplates.Enabled = data.QuotaTemplateEnabled;
                chckLimit.Checked = data.chckLimitChecked;
                chckLimit.Enabled = data.chckLimitEnabled;
                chckWarning.Checked = data.chckWarningChecked;
                chckWarning.Enabled = data.chckWarningEnabled;
                // Unparsable saved text becomes 0, e.g. a Limit1Text of "abc" gives numLimit the
                // value 0.
                double tempNumeric = 0;
                double.TryParse(data.Limit1Text, out tempNumeric);
                numLimit.Value = tempNumeric;
                numLimit.Enabled = data.Limit1Enabled;
                tempNumeric = 0;
                double.TryParse(data.Limit2Text, out tempNumeric);
                numWarning.Value = tempNumeric;
                numWarning.Enabled = data.Limit2Enabled;
                rbPortalNoProc.Checked = data.rbPortalNoProcChecked;
                rbNoPortal.Checked = data.clearPortal;
                rbPortal.Checked = data.rbPortalChecked;
                txtPortalAddress.Text = PrepareStr(data.PortalAddress, true);
                txtPortalName.Text = PrepareStr(data.PortalName,true);
                txtPortalAddress.Enabled = data.PortalAddressEnabled;
                txtPortalName.Enabled = data.PortalNameEnabled;
                SetAudit.RestorePageControls(data);

                cbModifySearch.Checked = data.cbSearchSettingsChecked;
                rbUseCustom.Checked = data.rbSearchCustomChecked;            
                rbDoNotUseCustom.Checked = !data.rbSearchCustomChecked;
                if( rbUseCustom.Checked){
                    txtSearchCUrl.Text = data.CustomSearchUrl;
                }

                if (SPAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14) 
                {
                    // A saved scope value that is not among the dropdown items falls back to the
                    // first item.
                    if(ddlSearchScopes.FindItemByValue(data.SearchScope)!=null){
                        ddlSearchScopes.FindItemByValue(data.SearchScope).Selected = true;
                    }
                    else{
                        ddlSearchScopes.Items[0].Selected = true;
                    }

                    if (!String.IsNullOrEmpty(data.SearchResultPageUrl)) {
                        txtSearchResultPage.Text = data.SearchResultPageUrl;;
                    }else{
                        txtSearchResultPage.Text = "/_layouts/OSSSearchResults.aspx";
                    }

                    // The keys are copied first because writing to the dictionary while
                    // enumerating its Keys collection would throw. UpdateSPDesignerControls(null)
                    // then writes the values into the checkboxes, and the change handler
                    // re-derives which boxes are enabled.
                    List<string> keys = new List<string>(SPDesignerSettingMapping.Keys);
                    keys.ForEach(key => SPDesignerSettingMapping[key] = data.GetValueForSPDesignerSetting(key));
                    UpdateSPDesignerControls(null);
                    OnModifySPDesignerSettingsCheckedChanged(null, null);

                    // The same copy-then-write pattern for audit trimming, followed by a refresh
                    // of the control values and their enabled state.
                    List<string> auditTrimmingKeys = new List<string>(SPAuditLogTrimmingMapping.Keys);
                    auditTrimmingKeys.ForEach(key => SPAuditLogTrimmingMapping[key] = data.GetValueForSPAuditLogTrimmingSetting(key));
                    UpdateSPAuditLogControls(null);
                    OnModifySPAuditTrimmingCheckedChanged(null, null);
                }

                // With search editing restored as on, all search inputs are enabled, except the
                // custom URL box when the "do not use custom" option is chosen; version 14 and
                // later also apply the scope rule to the result page box.
                if (cbModifySearch.Checked==true) {
                    rbUseCustom.Enabled = true;
                    rbDoNotUseCustom.Enabled = true;
                    ddlSearchScopes.Enabled = true;
                    txtSearchResultPage.Enabled = true;

                    if (rbDoNotUseCustom.Checked) {
                        txtSearchCUrl.Enabled = false;
                    }
                    else
                    {
                        txtSearchCUrl.Enabled = true;
                    }
                    if (SPAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14) 
                    {
                        SetStateSearchScopeDropdown();
                    }
                }
            }
        }


        protected void Timer1_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks run in order: generic validation on the master page, then this page's
        /// ValidateInput, then SetData. SetData returns null when no site is selected, and that
        /// ends the click. The status shows either the action summary or the exception text; in
        /// both cases the results are shown and Run is hidden.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            if (!myMaster.GenericallyValidated)
            {
                return;
            }

            if (!ValidateInput())
            {
                return;
            }
            Logic.Actions myActions = new Logic.Actions(this.Context);

            galsaRio.Logic.CollectionData CollectionData = SetData(true);
            if (CollectionData == null)
            {
                return;
            }
            try
            {
                // Passes the task ID, the current user's name, the collected data, and the page's
                // GUID and root type.
                myActions.ManageCollections(myMaster.TaskID, SPAccess.SPAccessC.GetUserName(), CollectionData, Actions.GetGuid(this), Actions.GetRootType(this));
                myMaster.SetStatus(Logic.MenuCommon.GetActionStatus(CollectionData) + " " + Belvovan.CommonCore.xcAdminResources.REPORTGEN);
                
            }
            catch (Exception ex)
            {
                myMaster.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(ex));
            }
            myMaster.showRunResults();
            btnRun.Visible = false;
        }

        /// <summary>
        /// Asks the progress monitor to cancel the task under this page's task ID and shows the
        /// "cancelling" status.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            galsaRio.Logic.ProgressMonitor PM = new galsaRio.Logic.ProgressMonitor();
            PM.Cancel(myMaster.TaskID);
            myMaster.SetStatus(Belvovan.CommonCore.xcAdminResources.Cancelling);
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            this.Reset();
        }

        /// <summary>
        /// The dropdown layout comes from populateQuotes: index 0 is "Select", index 1 is the
        /// individual quota, and index 2 and up are named templates. The limit and warning inputs
        /// are editable only for the individual quota; index -1, which chckQuota_CheckedChanged
        /// sets, blanks them.
        /// </summary>
        protected void drpQuotaTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            Lib.LibCommon.ToggleEnable(new System.Web.UI.Control[] { chckWarning, chckLimit, numLimit, numWarning }, drpQuotaTemplates.SelectedIndex == 1);
            if (drpQuotaTemplates.SelectedIndex == -1)
            {
                BlankQuote();
            }
            else if (drpQuotaTemplates.SelectedIndex > 1)
            {
                // Template values come in bytes, with the limit first and the warning second;
                // dividing by 1048576 gives megabytes, e.g. 524288000 bytes becomes 500. A value
                // of 0 or less leaves that input and its checkbox as they were.
                long[] values = SPAccessAdmin.SPAccessA.GetQuotaTemplateValues(drpQuotaTemplates.SelectedValue);
                long divisor = 1048576;
                if (values != null)
                {
                    long DivResult = 0;
                    if (values[0] > 0)
                    {
                        DivResult = values[0] / divisor;
                        numLimit.Value = DivResult;
                        chckLimit.Checked = true;
                    }
                    if (values[1] > 0)
                    {
                        DivResult = values[1] / divisor;
                        numWarning.Value = DivResult;
                        chckWarning.Checked = true;
                    }
                }
            }
            else if (drpQuotaTemplates.SelectedIndex == 1)
            {
                // For the individual quota, the site's current limit and warning are restored from
                // the ViewState values that SetDefaultValues stored.
                if (ViewState["Limit"] != null)
                {
                    SetDouble(numLimit, ViewState["Limit"].ToString());
                }
                if (ViewState["Warning"] != null)
                {
                    SetDouble(numWarning, ViewState["Warning"].ToString());
                }
                chckLimit.Checked = true;
                chckWarning.Checked = true;
            }
            updChoices.Update();

        }

        /// <summary>
        /// Text that cannot be parsed sets the control to 0 rather than leaving its old value.
        /// </summary>
        public static void SetDouble(Telerik.Web.UI.RadNumericTextBox ctrl, string input)
        {
            double tempNumeric = 0;
            double.TryParse(input, out tempNumeric);
            ctrl.Value = tempNumeric;
        }


        protected void rbNoPortal_CheckedChanged(object sender, EventArgs e)
        {
            TogglePortalFields(false);
        }

        protected void rbPortal_CheckedChanged(object sender, EventArgs e)
        {
            TogglePortalFields(true);
        }

        /// <summary>
        /// Unchecking disables the dropdown, clears its selection to -1 and calls the selection
        /// handler directly so that the limit inputs are blanked and locked.
        /// </summary>
        protected void chckQuota_CheckedChanged(object sender, EventArgs e)
        {
            drpQuotaTemplates.Enabled = chckQuota.Checked;
            if (!drpQuotaTemplates.Enabled)
            {
                drpQuotaTemplates.SelectedIndex = -1;
                drpQuotaTemplates_SelectedIndexChanged(null, null);
            }
            if (!chckQuota.Checked)
            {
                BlankQuote();
            }
            updChoices.Update();

        }





        /// <summary>
        /// TogglePortalFields(false) clears both boxes first; the site's portal name and URL, saved
        /// by SetDefaultValues, are then put back for display. Reversing the order would leave the
        /// boxes empty.
        /// </summary>
        protected void rbPortalNoProc_CheckedChanged(object sender, EventArgs e)
        {
            TogglePortalFields(false);
            if (ViewState["PortalUrl"] != null)
            {
                txtPortalAddress.Text = ViewState["PortalUrl"].ToString();
            }
            if (ViewState["PortalName"] != null)
            {
                txtPortalName.Text = ViewState["PortalName"].ToString();
            }
        }
        protected void chckLimit_CheckedChanged(object sender, EventArgs e)
        {

        }
        protected void chckWarning_CheckedChanged(object sender, EventArgs e)
        {
        }


        protected void rbUseCustom_OnCheckedChanged(object sender, EventArgs e)
        {
            if (rbUseCustom.Checked)
            {
                txtSearchCUrl.Enabled = true;
                UpdatePanel2.Update();
            }
        }
        protected void rbDoNotUseCustom_OnCheckedChanged(object sender, EventArgs e)
        {
            if (rbDoNotUseCustom.Checked)
            {
                txtSearchCUrl.Enabled = false;
                UpdatePanel2.Update();  
            }
        }

        /// <summary>
        /// Enables or disables every search input with the checkbox, then narrows the result: three
        /// scope modes never use a result page, so that box stays disabled, and the custom URL box
        /// stays disabled while "do not use custom" is selected.
        /// </summary>
        protected void cbModifySearch_OnCheckedChanged(object sender, EventArgs e)
        {
            if (cbModifySearch.Checked == true)
            {
                rbUseCustom.Enabled = true;
                rbDoNotUseCustom.Enabled = true;
                txtSearchCUrl.Enabled = true;
                txtSearchResultPage.Enabled = true;
                ddlSearchScopes.Enabled = true;
            }
            else
            {
                rbUseCustom.Enabled = false;
                rbDoNotUseCustom.Enabled = false;
                txtSearchCUrl.Enabled = false;
                txtSearchResultPage.Enabled = false;
                ddlSearchScopes.Enabled = false;
            }
            if(ddlSearchScopes.SelectedValue=="HideScopeDD" || ddlSearchScopes.SelectedValue=="ShowDD_NoContextual" || ddlSearchScopes.SelectedValue=="ShowDD_NoContextual_DefaultURL"){
                txtSearchResultPage.Enabled=false;
            }
            if (rbDoNotUseCustom.Checked)
            {
                txtSearchCUrl.Enabled = false;
            }

            UpdatePanel2.Update();
        }

        /// <summary>
        /// The master checkbox sits inside the title box's control tree, so a recursive search
        /// finds it; if it is missing, nothing changes.
        /// </summary>
        protected void OnModifySPDesignerSettingsCheckedChanged(object sender, EventArgs e)
        {
            Control control = FindControlIterative(titleBoxSharePointDesignerSettings, "cbModifySPDesignerSettings");
            if (control != null)
            {
                bool blnChecked = ((Lib.xcCheckBox)control).Checked;
                UpdateSPDesignerControls(blnChecked);
            }
        }

        protected void OnModifySPAuditTrimmingCheckedChanged(object sender, EventArgs e)
        {
            Control control = FindControlIterative(titleBoxSPAuditLogTrimming, "ctrlModifySPAuditLogTrimmingSettings");
            if (control != null)
            {
                bool blnChecked = ((Lib.xcCheckBox)control).Checked;
                UpdateSPAuditLogControls(blnChecked);
            }
        }

        /// <summary>
        /// Returns early while the trim checkbox is disabled, so the retention and location inputs
        /// keep their state. Otherwise those two inputs follow the trim checkbox; the two switch
        /// keys are skipped.
        /// </summary>
        protected void OnTrimAuditLogCheckedChanged(object sender, EventArgs e)
        {
            Control control = FindControlIterative(titleBoxSPAuditLogTrimming, "ctrlTrimAuditLog");
            if (control != null)
            {
                var chckTrim = control as Lib.xcCheckBox;
                bool blnChecked = chckTrim.Checked;
                if (chckTrim.Enabled == false)
                {
                    return; // do not proceed if trim is disabled
                }
                // enable or disable the two other controls
                List<string> keys = new List<string>(SPAuditLogTrimmingMapping.Keys);

                foreach (string key in keys)
                {
                    Control keyControl = FindControlIterative(titleBoxSPAuditLogTrimming, "ctrl" + key);
                    if (key != "ModifySPAuditLogTrimmingSettings" && key != "TrimAuditLog")
                    {
                        if (key == "TrimRetention")
                        {
                            ((Lib.xcNumericTextBox)keyControl).Enabled = blnChecked;
                        }
                        else
                        {
                            if (key == "ReportStorageLocation")
                            {
                                ((Lib.xcTextBox)keyControl).Enabled = blnChecked;
                            }
                        }
                    }
                }
                updSPAuditTrimming.Update();
            }
        }

        /// <summary>
        /// Works in three modes. With mapperOnly, the checkboxes are read into the map. With
        /// allStates set, every checkbox except the master one is enabled or disabled. With
        /// allStates null, the map values are written into the checkboxes. When allStates is given,
        /// the master entry in the map is also set to it, e.g. false disables the three sub-options
        /// and records the master switch as off.
        /// </summary>
        public void UpdateSPDesignerControls(bool? allStates, bool mapperOnly = false)
        {
            List<string> keys = new List<string>(SPDesignerSettingMapping.Keys);

            foreach (string key in keys)
            {
                Control control = FindControlIterative(titleBoxSharePointDesignerSettings, "cb" + key);
                System.Web.UI.WebControls.CheckBox chck = control as System.Web.UI.WebControls.CheckBox;
                if (control != null)
                {
                    if (mapperOnly)
                    {
                        // only the data in backing field is synchronized, not the actually controls
                        SPDesignerSettingMapping[key] = chck.Checked;
                    }
                    else
                    {
                        if (allStates != null)
                        {
                            // enable or disable control
                            if (key != "ModifySPDesignerSettings")
                            {
                                chck.Enabled = allStates.Value;
                            }
                        }
                        else
                        {
                            // synchronize the control states with corresponding values stored in the backing field
                            chck.Checked = SPDesignerSettingMapping[key];
                        }
                    }
                }

            }
            if (allStates != null)
            {
                SPDesignerSettingMapping["ModifySPDesignerSettings"] = allStates.Value;
            }
            updSPDesignerSettings.Update();
        }

        /// <summary>
        /// Uses the same three modes as UpdateSPDesignerControls but picks the control type per
        /// key: checkboxes for the two switches, a numeric box for retention and a text box for the
        /// location. It ends with OnTrimAuditLogCheckedChanged so that retention and location
        /// follow the trim checkbox.
        /// </summary>
        public void UpdateSPAuditLogControls(bool? allStates, bool mapperOnly = false)
        {
            List<string> keys = new List<string>(SPAuditLogTrimmingMapping.Keys);

            foreach (string key in keys)
            {
                Control control = FindControlIterative(titleBoxSPAuditLogTrimming, "ctrl" + key);
                var chck = control as Lib.xcCheckBox;
                var numbrTxtBx = control as Lib.xcNumericTextBox;
                var txtBx = control as Lib.xcTextBox;
                if (control != null)
                {
                    if (mapperOnly)
                    {
                        // only the data in backing field is synchronized, not the actually controls
                        if (key == "ModifySPAuditLogTrimmingSettings" || key == "TrimAuditLog")
                        {
                            SPAuditLogTrimmingMapping[key] = chck.Checked;
                        }
                        else if (key == "TrimRetention")
                        {
                            SPAuditLogTrimmingMapping[key] = numbrTxtBx.Value;
                        }
                        else if (key == "ReportStorageLocation")
                        {
                            SPAuditLogTrimmingMapping[key] = txtBx.Text;
                        }
                    }
                    else
                    {
                        if (allStates != null)
                        {
                            // enable or disable control
                            if (key != "ModifySPAuditLogTrimmingSettings")
                            {
                                if (key == "TrimAuditLog")
                                {
                                    chck.Enabled = allStates.Value;
                                }
                                else if (key == "TrimRetention")
                                {
                                    numbrTxtBx.Enabled = allStates.Value;
                                }
                                else if (key == "ReportStorageLocation")
                                {
                                    txtBx.Enabled = allStates.Value;
                                }
                            }
                        }
                        else
                        {
                            // synchronize the control states with corresponding values stored in the backing field
                            if (key == "ModifySPAuditLogTrimmingSettings" || key == "TrimAuditLog")
                            {
                                chck.Checked = (bool)SPAuditLogTrimmingMapping[key];
                            }
                            else if (key == "TrimRetention")
                            {
                                double result = 0;
                                // A null retention is stored as 0 before parsing. Text that fails
                                // to parse clears the numeric box rather than writing 0.
                                if (SPAuditLogTrimmingMapping[key] == null)
                                {
                                    SPAuditLogTrimmingMapping[key] = 0;
                                }
                                if (Double.TryParse(SPAuditLogTrimmingMapping[key].ToString(), out result))
                                {
                                    numbrTxtBx.Value = result;
                                }
                                else
                                {
                                    numbrTxtBx.Value = null;
                                }
                            }
                            else if (key == "ReportStorageLocation")
                            {
                                txtBx.Text = (string)SPAuditLogTrimmingMapping[key];
                            }
                        }
                    }
                }

            }
            if (allStates != null)
            {
                SPAuditLogTrimmingMapping["ModifySPAuditLogTrimmingSettings"] = allStates.Value;
            }
            OnTrimAuditLogCheckedChanged(null, null);
        }

        /// <summary>
        /// Returns "" when the editor holds no users, after refreshing the panel that contains it.
        /// </summary>
        private string GetUsers(bool blnRun)
        {
            string sUsers = Actions.GetUsers(objEditor);
            if (sUsers == string.Empty)
            {
                UpdatePanel2.Update();
                return "";
            }
            else
            {
                return sUsers;
            }
        }

        /// <summary>
        /// Re-runs the first-load setup, then clears users, status, tree selection and audit
        /// options, and reloads the site's values last so they are what remains on screen.
        /// </summary>
        private void Reset()
        {
            InitialSettings();
            objEditor.UpdateUsers(new ArrayList());
            myMaster.SetStatus("");
            TreeBuilder1.Reset();
            SetAudit.Reset();
            SetDefaultValues();
            UpdatePanel2.Update();
        }

        /// <summary>
        /// The Run button shows for normal runs and the Cancel button in save-parameters mode. A
        /// new task ID is taken, quota inputs are blanked and locked, and the portal choice falls
        /// back to "no processing" before SetDefaultValues reads the site. The designer and
        /// trimming enabled states are then derived again from their master checkboxes.
        /// </summary>
        private void InitialSettings()
        {
            Control[] quoteTextBoxes = new Control[] { numLimit, numWarning, chckLimit, chckWarning, txtPortalAddress, txtPortalName };
            btnCancel.Visible = myMaster.isInSaveParametersMode;
            btnRun.Visible = !myMaster.isInSaveParametersMode;
            myMaster.GetNewTaskID();
            drpQuotaTemplates.SelectedIndex = 0;
            BlankQuote();
            Lib.LibCommon.ToggleEnable(quoteTextBoxes, false);
            rbNoPortal.Checked = false;
            rbPortal.Checked = false;
            // The tooltip text acts as a watermark; SetData and ValidateInput treat an address
            // equal to the tooltip as if nothing had been entered.
            txtPortalAddress.Text = txtPortalAddress.ToolTip;
            txtPortalName.Text = "";
            rbPortalNoProc.Checked = true;
            chckQuota.Checked = false;
            drpQuotaTemplates.Enabled = false;
            SetDefaultValues();
            myMaster.ToggleReport("", false);
            OnModifySPDesignerSettingsCheckedChanged(null, null);
            OnModifySPAuditTrimmingCheckedChanged(null, null);
        }

        private void BlankQuote()
        {
            numLimit.Text = "";
            numWarning.Text = "";
            chckLimit.Checked = false;
            chckWarning.Checked = false;
        }

        /// <summary>
        /// Returns null, after a popup, when no site is selected and the page is not in
        /// save-parameters mode. Otherwise it fills a CollectionData from the users, selection,
        /// quota, portal, audit, search, designer and trimming controls.
        /// </summary>
        public galsaRio.Logic.CollectionData SetData(bool blnRun)
        {
            galsaRio.Logic.CollectionData data = new galsaRio.Logic.CollectionData();
            List<galsaRio.Logic.CPUserEntity> users = objEditor.GetCPEntities();
            data.users.AddRange(users);
            data.selection = myMaster.getSelection();
            if (data.selection.Count == 0 && !myMaster.isInSaveParametersMode)
            {
                Logic.MenuCommon.PopupAlert(Belvovan.CommonCore.xcAdminResources.NoSites, TreeBuilder1.btnDelete);
                TreeBuilder1.Refresh4Popup();
                return null;
            }
            data.blnRun = blnRun;
            bool usesCustomQuota = false;
            data.QuotaTemplate = "";
            // Index 0 ("Select") leaves the template empty; index 1 is the individual quota; index
            // 2 and up is a named template, which also counts as a custom quota.
            if (drpQuotaTemplates.SelectedIndex > 0)
            {
                data.QuotaTemplate = drpQuotaTemplates.SelectedItem.Value;
                usesCustomQuota = drpQuotaTemplates.SelectedIndex > 1;
            }
            if (SPAccessAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                data.IsSP2010 = true;
            }
            else
            {
                data.IsSP2010 = false;
            }
            // Limits are read for a named template, for the individual quota, or whenever the
            // limit checkbox is checked; text that cannot be parsed gives 0. In every other case
            // both limits are -1.
            if (usesCustomQuota || chckLimit.Checked || drpQuotaTemplates.SelectedIndex == 1)
            {
                decimal Val;
                
                decimal.TryParse(numLimit.Text, out Val);
                data.Limit1 = Val;
                decimal.TryParse(numWarning.Text, out Val);
                data.Limit2 = Val;
            }
            else
            {
                data.Limit2 = -1;
                data.Limit1 = -1;
            }
            data.clearPortal = rbNoPortal.Checked;
            if (rbPortal.Checked)
            {
                // The address is kept only when it differs from the watermark text. An empty
                // portal name falls back to the address, e.g. address "/sites/a" with no name
                // gives the name "/sites/a".
                if (txtPortalAddress.Text != txtPortalAddress.ToolTip)
                {
                    data.PortalAddress = txtPortalAddress.Text;
                }
                data.PortalName = txtPortalName.Text;
                if (data.PortalName == "")
                {
                    data.PortalName = data.PortalAddress;
                }
            }
            SetAudit.SetData(data);

            if (cbModifySearch.Checked)
            {
                data.cbSearchSettingsChecked = true;
                if (rbUseCustom.Checked)
                {
                    data.rbSearchCustomChecked = true;
                    data.CustomSearchUrl = txtSearchCUrl.Text;

                }
                else
                {
                    data.rbSearchCustomChecked = false;
                }

                if (data.IsSP2010)
                {
                    data.SearchResultPageUrl = txtSearchResultPage.Text;
                    data.SearchScope = ddlSearchScopes.SelectedValue;
                }
            }
            else
            {
                data.cbSearchSettingsChecked = false;
            }
            // mapperOnly first copies the checkbox states into the map, so the map reflects what
            // the user ticked; the settings are added to the data only when the master switch is
            // on.
            UpdateSPDesignerControls(null, true);
            if (SPDesignerSettingMapping["ModifySPDesignerSettings"])
            {
                data.SetValueOnSPDesignerSetting(SPDesignerSettingMapping);
            }
            // The trimming values are read from their controls in the same way and sent only when
            // their master checkbox is checked.
            UpdateSPAuditLogControls(null, true);
            if ((bool)SPAuditLogTrimmingMapping["ModifySPAuditLogTrimmingSettings"])
            {
                data.SetValueOnSPAuditLogTrimmingSetting(SPAuditLogTrimmingMapping);
            }

            return data;
        }

        /// <summary>
        /// The two fixed items must come first, because the quota logic relies on index 0 meaning
        /// "Select" and index 1 meaning the individual quota. The template names follow in sorted
        /// order.
        /// </summary>
        private void populateQuotes()
        {
            List<string> quoteTemplates = SPAccess.SPAccessC.getQuotaTemplateNames();
            drpQuotaTemplates.Items.Clear();
            drpQuotaTemplates.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.Select, Belvovan.CommonCore.xcAdminResources.Select));
            drpQuotaTemplates.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.IndividualQuota, Belvovan.CommonCore.xcAdminResources.IndividualQuota));
            quoteTemplates.Sort();
            foreach (string tempQuoteTemplate in quoteTemplates)
            {
                drpQuotaTemplates.Items.Add(new Telerik.Web.UI.RadComboBoxItem(tempQuoteTemplate, tempQuoteTemplate));
            }
        }

        /// <summary>
        /// The item values are what get stored and compared; the first item is the fallback when a
        /// stored value matches no item.
        /// </summary>
        private void PopulateSearchDropDown()
        {
            ddlSearchScopes.Items.Clear();
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD1, "HideScopeDD_DefaultContextual"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD2, "HideScopeDD"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD3, "ShowDD"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD4, "ShowDD_DefaultURL"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD5, "ShowDD_DefaultContextual"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD6, "ShowDD_NoContextual"));
            ddlSearchScopes.Items.Add(new Telerik.Web.UI.RadComboBoxItem(Belvovan.CommonCore.xcAdminResources.SearchDD7, "ShowDD_NoContextual_DefaultURL"));
        }

        protected void ddlSearchScopes_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStateSearchScopeDropdown();
            UpdatePanel2.Update();
        }

        /// <summary>
        /// The three listed modes leave no result page to set, so the box is disabled for them and
        /// enabled for every other mode.
        /// </summary>
        private void SetStateSearchScopeDropdown() {
            string selectedValue = ddlSearchScopes.SelectedValue;
            if (selectedValue == "HideScopeDD" || selectedValue == "ShowDD_NoContextual" || selectedValue == "ShowDD_NoContextual_DefaultURL")
            {
                txtSearchResultPage.Enabled = false;
            }
            else
            {
                txtSearchResultPage.Enabled = true;
            }
        }

        /// <summary>
        /// Disabling clears both portal boxes. Enabling puts the watermark back into the address
        /// box and registers a client call to RestoreWatermark; the portal panel is refreshed
        /// either way.
        /// </summary>
        private void TogglePortalFields(bool enable)
        {
            Lib.LibCommon.ToggleEnable(new Control[] { txtPortalAddress, txtPortalName }, enable);

            if (!enable)
            {
                txtPortalAddress.Text = "";
                txtPortalName.Text = "";
            }
            else
            {
                txtPortalAddress.Text = txtPortalAddress.ToolTip;
                string toggleTextboxJS = "RestoreWatermark();";
                System.Web.UI.ScriptManager.RegisterClientScriptBlock(this.txtPortalAddress, txtPortalAddress.GetType(), "RestoreWatermark", toggleTextboxJS, true);
            }
            updPortal.Update();
        }

        /// <summary>
        /// Follows one of two paths. If no quota template, portal change, audit task, search,
        /// designer or trimming change is requested, only the user list can make up a task, so the
        /// users must resolve. Otherwise the quota, portal, audit and search inputs are checked.
        /// Each check writes its own slot in the message array, and only the first failure chooses
        /// the control passed with the messages.
        /// </summary>
        private bool ValidateInput()
        {
            bool bValid = true;
            WebControl ctrlWebControl = null;

            string[] message = new string[15];

            Control tempControl = null;
            tempControl = FindControlIterative(titleBoxSharePointDesignerSettings, "cbModifySPDesignerSettings");
            bool isModifySPDesignerNeeded = tempControl != null && ((Lib.xcCheckBox)tempControl).Checked;
            tempControl = FindControlIterative(titleBoxSPAuditLogTrimming, "ctrlModifySPAuditLogTrimmingSettings");
            bool isModifySPAuditTrimmingNeeded = tempControl != null && ((Lib.xcCheckBox)tempControl).Checked;
            if (drpQuotaTemplates.SelectedIndex <= 0 && rbPortalNoProc.Checked && SetAudit.NoTask() && !cbModifySearch.Checked && !isModifySPDesignerNeeded && !isModifySPAuditTrimmingNeeded)
            { 
                // The first call gets the raw entries and the second only the resolved ones. When
                // nothing resolved but raw entries exist, their logins are fed back as a
                // comma-separated list and resolved once more.
                List<galsaRio.Logic.CPUserEntity> users = objEditor.GetCPEntities(true, true);
                List<galsaRio.Logic.CPUserEntity> sitecolusers = objEditor.GetCPEntities();
                if (sitecolusers.Count == 0 && users.Count != 0)
                {
                    IEnumerable<string> showDialogueUsers = users.Select(i => i.Login);
                    String csvUsers = string.Join(",", showDialogueUsers.ToArray());

                    objEditor.SetCommaSeparatedAccounts(csvUsers);
                    sitecolusers = objEditor.GetCPEntities();
                }
                if (!objEditor.isValidated || (sitecolusers.Count == 0 && users.Count != 0))
                {
                    message[0] = Belvovan.CommonCore.xcAdminResources.NoExactUserMatchWasFound;
                    ctrlWebControl = drpQuotaTemplates;
                    bValid = false;
                    UpdatePanel2.Update();
                }
                if (objEditor.isValidated && users.Count == 0)
                {
                    message[0] = Belvovan.CommonCore.xcAdminResources.NoTask;
                    ctrlWebControl = drpQuotaTemplates;
                    bValid = false;
                }
            }
            else
            {
                int quotaLimit = 0;
                int quotaWarning = 0;
                // A checked quota box with no template chosen is reported as an ignored field.
                if (chckQuota.Checked && (drpQuotaTemplates.SelectedIndex <= 0))
                {
                    message[2] = "\"" + chckQuota.Text + "\" -  " + Belvovan.CommonCore.xcAdminResources.FIELDIGNORED;
                    if (ctrlWebControl == null)
                        ctrlWebControl = drpQuotaTemplates;
                    bValid = false;
                }
                else
                {
                    // For the individual quota, both values must be whole numbers. A warning above
                    // a positive limit is rejected, e.g. limit 100 with warning 150 fails, while a
                    // limit of 0 skips this comparison; a checked value above 999999 is out of
                    // range.
                    if (drpQuotaTemplates.SelectedIndex == 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        if (!Int32.TryParse(numLimit.Text, out quotaLimit))
                        {
                            FormatMessage(sb, "\"" + chckLimit.Text + "\" -  " + Belvovan.CommonCore.xcAdminResources.NOTANUMBER);
                            if (ctrlWebControl == null)
                                ctrlWebControl = numLimit;
                            bValid = false;
                        }
                        if (!Int32.TryParse(numWarning.Text, out quotaWarning))
                        {
                            message[3] = "\"" + chckWarning.Text + "\" -  " + Belvovan.CommonCore.xcAdminResources.NOTANUMBER;
                            if (ctrlWebControl == null)
                                ctrlWebControl = numWarning;
                            bValid = false;
                        }
                        if (chckLimit.Checked && chckWarning.Checked && (quotaLimit > 0) && (quotaWarning > quotaLimit))
                        {
                            message[4] = lblValidationQuota.Text;
                            if (ctrlWebControl == null)
                                ctrlWebControl = numWarning;
                            bValid = false;
                        }
                        if (chckLimit.Checked && quotaLimit > 999999)
                        {
                            message[5] = this.GetLocalResourceObject("ValueOutOfRangeResource").ToString(); ;
                            if (ctrlWebControl == null)
                                ctrlWebControl = numLimit;
                            bValid = false;
                        }
                        if (chckWarning.Checked && quotaWarning > 999999)
                        {
                            message[5] = this.GetLocalResourceObject("ValueOutOfRangeResource").ToString(); ;
                            if (ctrlWebControl == null)
                                ctrlWebControl = numWarning;
                            bValid = false;
                        }
                        message[2] = sb.ToString();
                    }
                }
                if (rbPortal.Checked)
                {
                    if ((txtPortalAddress.Text == "") || (txtPortalAddress.Text == txtPortalAddress.ToolTip))
                    {
                        message[7] = "\"" + lblPortalAddress.Text + "\" -  " + Belvovan.CommonCore.xcAdminResources.EnterValue; ;
                        if (ctrlWebControl == null)
                            ctrlWebControl = numLimit;
                        bValid = false;
                    }
                }
                // &= keeps any earlier failure while still collecting the audit control's message.
                bValid &= SetAudit.ValidateInput(ref message[8]);

                if (cbModifySearch.Checked)
                {
                    if (rbUseCustom.Checked && string.IsNullOrEmpty(txtSearchCUrl.Text.Trim()))
                    {
                        message[9] = Belvovan.CommonCore.xcAdminResources.SearcCenterUrl;
                        bValid = false;
                    }
                    // Version 14 and later also require a search result page whenever search
                    // settings are being changed.
                    if (SPAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14) {
                        if (string.IsNullOrEmpty(txtSearchResultPage.Text.Trim()))
                        {
                            message[10] = Belvovan.CommonCore.xcAdminResources.SearchCenterResultPage;
                            bValid = false;
                        }
                    }
                }

                
            }
            if (!bValid)
            {
                Logic.MenuCommon.DisplayMessages(message, btnRun, myMaster.updButtons, ctrlWebControl);
                updChoices.Update();
            }
            return bValid;
        }

        /// <summary>
        /// Adds a line break between messages, never before the first one.
        /// </summary>
        private void FormatMessage(StringBuilder sb, string warningMessage)
        {
            if (sb.Length > 0) sb.Append(Environment.NewLine);
            sb.Append(warningMessage);
        }

        /// <summary>
        /// Uses the current site unless exactly one node is selected, the master page's
        /// CheckForOtherFarm returns false for it, and its type is "SITE". In that case the site is
        /// opened by its SITEGUID, kept in siteCol and flagged for loading audit defaults; if
        /// opening it fails, the error goes to ThrowNotFoundException.
        /// </summary>
        protected SPObjects.IxcCPSite GetSPSite()
        {
            SPObjects.IxcCPSite mySite = SPAccessAdmin.SPAccessA.GetCurrentSite();
            List<galsaRio.Logic.PTTreeNode> selectionList = myMaster.Selection.SelectionList;
            if (selectionList != null && selectionList.Count > 0)
            {
                if (selectionList.Count > 1 || myMaster.CheckForOtherFarm(selectionList[0]))
                {
                }
                else
                {

                    galsaRio.Logic.PTTreeNode tNode = selectionList[0];
                    if (tNode.type == "SITE")
                    {
                        try
                        {
                            siteCol = SPAccessAdmin.SPAccessA.GetSite(tNode.SITEGUID);
                            setAuditDefaults = true;
                            return siteCol;
                        }
                        catch (Exception x)
                        {
                            galsaRio.Logic.CoreCommon.ThrowNotFoundException(x);
                        }
                    }
                }
            }
            return mySite;
        }

        /// <summary>
        /// Opens the resolved site with elevated privileges and loads its current values into the
        /// controls and ViewState. Quota bytes are converted to megabytes, e.g. 2147483648 bytes
        /// becomes 2048. The using block disposes this site object, and siteCol, opened while
        /// resolving spSite, is disposed at the end.
        /// </summary>
        protected void SetDefaultValues()
        {
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                {
                    using (SPObjects.IxcCPSite cpSite = SPAccessAdmin.SPAccessA.GetSite(spSite.ID))
                    {
                        long divisor = 1048576;
                        long LimitResult = cpSite.QuotaStorageMaximumLevel / divisor;
                        long WarningResult = cpSite.QuotaStorageWarningLevel / divisor;
                        // Saved so that picking the individual quota, or "no processing" for the
                        // portal, can later restore the site's own values.
                        ViewState["Limit"] = LimitResult.ToString();
                        ViewState["Warning"] = WarningResult.ToString();
                        ViewState["PortalName"] = cpSite.PortalName;
                        ViewState["PortalUrl"] = cpSite.PortalUrl;
                        txtPortalName.Text = cpSite.PortalName;
                        txtPortalAddress.Text = cpSite.PortalUrl;

                        if (setAuditDefaults)
                        {
                            bool[] defaults = Belvovan.OuterModel.Operations.CPAudit.GetDefaultValues(cpSite);
                            SetAudit.SetDefaults(defaults);
                        }
                        SPObjects.IxcCPWeb RootWeb = cpSite.RootWeb;

                        cbModifySearch.Checked = false;
                        // A non-empty custom search URL property on the root web selects the
                        // custom option; otherwise the "do not use custom" option is selected and
                        // the URL box is cleared.
                        if (!String.IsNullOrEmpty(RootWeb.AllProperties("SRCH_ENH_FTR_URL")))
                        {
                            txtSearchCUrl.Text = RootWeb.AllProperties("SRCH_ENH_FTR_URL");
                            rbUseCustom.Checked = true;
                            rbDoNotUseCustom.Checked = false;
                        }
                        else
                        {
                            rbDoNotUseCustom.Checked = true;
                            rbUseCustom.Checked = false;
                            txtSearchCUrl.Text = "";
                        }

                        if (SPAdmin.SPACompatible.VersionNumber() >= Belvovan.SPAccessCore.SPVersion.SPV14)
                        {
                            if (ddlSearchScopes.FindItemByValue(RootWeb.AllProperties("SRCH_SITE_DROPDOWN_MODE")) != null)
                            {
                                ddlSearchScopes.FindItemByValue(RootWeb.AllProperties("SRCH_SITE_DROPDOWN_MODE")).Selected = true;
                            }
                            else
                            {
                                // defaults
                                ddlSearchScopes.Items[0].Selected = true;
                            }
                            if (!String.IsNullOrEmpty(RootWeb.AllProperties("SRCH_TRAGET_RESULTS_PAGE")))
                            {
                                txtSearchResultPage.Text = RootWeb.AllProperties("SRCH_TRAGET_RESULTS_PAGE");
                            }
                            else
                            {
                                txtSearchResultPage.Text = "/_layouts/OSSSearchResults.aspx";
                            }

                            // Designer and trimming values are read from the site only on installs
                            // that are not Foundation-only, and each is then pushed into its
                            // controls.
                            if (!galsaRio.Logic.SPAccess.IsFoundationOnly())
                            {
                                List<string> keys = new List<string>(SPDesignerSettingMapping.Keys);
                                keys.ForEach(key =>
                                        SPDesignerSettingMapping[key] = Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.GetSPDesignerSettingForControl(key, cpSite)
                                    );

                                UpdateSPDesignerControls(null);

                                List<string> auditTrimmingKeys = new List<string>(SPAuditLogTrimmingMapping.Keys);
                                auditTrimmingKeys.ForEach(key =>
                                        SPAuditLogTrimmingMapping[key] = Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.GetSPAuditLogTrimmingSettingForControl(key, cpSite)
                                    );

                                UpdateSPAuditLogControls(null);
                            }
                        }
                        // Search editing always starts switched off, so every search input is
                        // locked until the modify-search checkbox is ticked.
                        rbUseCustom.Enabled = false;
                        rbDoNotUseCustom.Enabled = false;
                        txtSearchCUrl.Enabled = false;
                        ddlSearchScopes.Enabled = false;
                        txtSearchResultPage.Enabled = false;

                        if (siteCol != null)
                        {
                            siteCol.Dispose();
                        }
                    }
                }
            });
        }

        protected void btnInfoSpDesignerSettings_Click(object sender, EventArgs e)
        {
            Control control = FindControlIterative(titleBoxSharePointDesignerSettings, "btnInfoSpDesignerSettings");
            System.Web.UI.WebControls.WebControl ctrl = control as System.Web.UI.WebControls.WebControl;
            Logic.MenuCommon.DisplayMessages(new string[] { this.GetLocalResourceObject("SPDesignerSettingsHelp.Text").ToString() }, "<b>SharePoint Designer Settings</b><br/>", ctrl, this.myMaster.updButtons, ctrl);

        }

        /// <summary>
        /// Searches breadth-first, using the linked list as a first-in, first-out queue. Every
        /// direct child is checked before any deeper control, and only children that have controls
        /// of their own are queued. The first match wins; null is returned when nothing matches.
        /// </summary>
        private static Control FindControlIterative(Control root, string id)
        {
            Control ctl = root;
            LinkedList<Control> list = new LinkedList<Control>();

            while (ctl != null)
            {
                if (ctl.ID == id)
                    return ctl;

                foreach (Control child in ctl.Controls)
                {
                    if (child.ID == id)
                        return child;

                    if (child.HasControls())
                        list.AddLast(child);
                }
                if (list.First == null)
                    break;
                ctl = list.First.Value;
                list.Remove(ctl);
            }
            return null;
        }

        
        /// <summary>
        /// Builds jQuery click handlers keyed by client IDs. Ticking the limit box enables the
        /// limit input. Unticking it also unticks the warning box and sets both inputs to 0 and
        /// disables them. The warning box enables or disables only the warning input, and each
        /// client component is checked for null before use.
        /// </summary>
        private string CreateToggleQuotaScripts()
        {
            string jsString = "";
            jsString += "$(\'#" + chckLimit.ClientID + "\').click(function () {";
            jsString += "var numLimit = $find(\"" + numLimit.ClientID + "\");";
            jsString += "var numWarning = $find(\"" + numWarning.ClientID + "\");";
            jsString += "if (this.checked) {";
            jsString += "if (numLimit != null) {";
            jsString += "numLimit.enable();";
            jsString += "}";
            jsString += "}";
            jsString += "else {";
            jsString += "$(\'#" + chckWarning.ClientID + "\').removeAttr('checked');";
            jsString += "if (numLimit != null) {";
            jsString += "numLimit.set_value(0);";
            jsString += "numLimit.disable();";
            jsString += "}";
            jsString += "if (numWarning != null) {";
            jsString += "numWarning.set_value(0);";
            jsString += "numWarning.disable();";
            jsString += "}";
            jsString += "}";
            jsString += "});";

            jsString += "$(\'#" + chckWarning.ClientID + "\').click(function () {";
            jsString += "var numLimit = $find(\"" + numLimit.ClientID + "\");";
            jsString += "var numWarning = $find(\"" + numWarning.ClientID + "\");";

            jsString += "if (this.checked) {";
            jsString += "if (numWarning != null) {";
            jsString += "numWarning.enable();";
            jsString += "}";
            jsString += "}";
            jsString += "else {";
            jsString += "if (numWarning != null) {";
            jsString += "numWarning.disable();";
            jsString += "}";
            jsString += "}";
            jsString += "});";

            return jsString;

        }
    }
}
