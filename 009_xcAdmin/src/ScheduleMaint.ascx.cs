using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Telerik.Web.UI;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class ScheduleMaint : UserControl
    {
        #region Public  and Protected  Members
        /// <summary>
        /// Fixed buffer of 20 error messages. ValidateForm writes into the next free slot after
        /// counting the filled ones, and slot 0 decides elsewhere whether any error exists. It is a
        /// plain field, so it is rebuilt on every request and never kept in ViewState.
        /// </summary>
        public string[] sMessage = new String[20];
        /// <summary>
        /// Set only on the first Update-mode load from CommonC.isThereHistory. It decides whether
        /// History is shown and whether Delete is hidden; it is not kept across postbacks.
        /// </summary>
        public bool bEnableHistory = false;
        /// <summary>
        /// Written by ProcessPeoplePicker and read by ValidateForm. It is true when the picker held
        /// text but no usable email address could be taken from it.
        /// </summary>
        public bool bUsersWithNoEmailSelected = false;
        /// <summary>
        /// Set by the host; when false, DisableControlsForInsertMode hides the Schedule Other
        /// button.
        /// </summary>
        public bool bScheduleDeletionJob = false;

        /// <summary>
        /// The job being edited. It has no default, so it is null until the first-load path in
        /// Page_Load, GetSchedAndDist, GetTemplateContract or initControlsAndObjects assigns it,
        /// and every save handler assumes one of those has run. Objects kept in ViewState must be
        /// serializable.
        /// </summary>
        public xcJobDataContract scheduleData
        {
            get
            {
                return (xcJobDataContract) ViewState["scheduleData"];
            }
            set
            {
                ViewState["scheduleData"] = value;
            }
        }

        /// <summary>
        /// Distribution records for the job. It is null until assigned, which is why
        /// initControlsAndObjects checks for null, while FillScheduleObjectsFromUI expects a list.
        /// </summary>
        public List<xcJobDistributionData> distributionDataCollection
        {
            get
            {
                return (List<xcJobDistributionData>) ViewState["distributionDataCollection"];
            }
            set
            {
                ViewState["distributionDataCollection"] = value;
            }
        }

        /// <summary>
        /// First distribution record, the one the form edits. FillScheduleObjectsFromUI puts it
        /// into slot 0 of distributionDataCollection, and ProcessPeoplePicker rewrites its
        /// sEmailTo.
        /// </summary>
        public xcJobDistributionData distributionData
        {
            get
            {
                return (xcJobDistributionData) ViewState["distributionData"];
            }
            set
            {
                ViewState["distributionData"] = value;
            }
        }

        /// <summary>
        ///   set this property to true, if Schedule Maint UC
        ///   is opened in popup and not inside "Schedule" tab
        /// </summary>
        public bool IsModal
        {
            get
            {
                // Like the getters below, this writes its default into ViewState on the first
                // read, so the default is then persisted with the other state.
                if (ViewState["IsModal"] == null)
                {
                    ViewState["IsModal"] = false;
                }
                return (bool) ViewState["IsModal"];
            }
            set
            {
                ViewState["IsModal"] = value;
            }
        }

        /// <summary>
        /// "Insert" or "Update" after the first Page_Load, and empty before. A successful non-modal
        /// insert and initControlsAndObjects switch it again.
        /// </summary>
        public string FormMaintMode
        {
            get
            {
                if (ViewState["FormMaintMode"] == null)
                {
                    ViewState["FormMaintMode"] = "";
                }
                return (string) ViewState["FormMaintMode"];
            }
            set
            {
                ViewState["FormMaintMode"] = value;
            }
        }

        /// <summary>
        /// Set by the host. The code compares it with "Report" and "Alert" to choose which controls
        /// appear and which distribution rules ValidateForm applies, and copies it into sJobType on
        /// save.
        /// </summary>
        public string ParentActionMode
        {
            get
            {
                if (ViewState["ParentActionMode"] == null)
                {
                    ViewState["ParentActionMode"] = "";
                }
                return (string) ViewState["ParentActionMode"];
            }
            set
            {
                ViewState["ParentActionMode"] = value;
            }
        }

        /// <summary>
        /// Id of the stored job, 0 when none. It comes from the SCHEDULE query string or from
        /// InsertSchedule, and delete_Click and history_Click act on it.
        /// </summary>
        public int nJobId
        {
            get
            {
                if (ViewState["nJobId"] == null)
                {
                    ViewState["nJobId"] = 0;
                }
                return (int) ViewState["nJobId"];
            }
            set
            {
                ViewState["nJobId"] = value;
            }
        }

        /// <summary>
        /// Defaults to true. Page_Load turns it off for the move job codes, and the insert path
        /// stores a recurring flag only when both this and the Recurring checkbox are true.
        /// </summary>
        public bool bAllowRecurring
        {
            get
            {
                if (ViewState["bAllowRecurring"] == null)
                {
                    ViewState["bAllowRecurring"] = true;
                }
                return (bool) ViewState["bAllowRecurring"];
            }
            set
            {
                ViewState["bAllowRecurring"] = value;
            }
        }

        /// <summary>
        /// Only the value "UpdateOnly" matters here; it switches the Add button caption to the
        /// update text.
        /// </summary>
        public string ScheduleConstraint
        {
            get
            {
                if (ViewState["ScheduleConstraint"] == null)
                {
                    ViewState["ScheduleConstraint"] = "";
                }
                return (string) ViewState["ScheduleConstraint"];
            }
            set
            {
                ViewState["ScheduleConstraint"] = value;
            }
        }

        /// <summary>
        /// Job code set by the host. Page_Load branches on literal codes such as "ALERT",
        /// "ManagePolicy" and the move codes, and the code is copied into scheduleData on save.
        /// </summary>
        public string sJobCode
        {
            get
            {
                if (ViewState["sJobCode"] == null)
                {
                    ViewState["sJobCode"] = "";
                }
                return (string) ViewState["sJobCode"];
            }
            set
            {
                ViewState["sJobCode"] = value;
            }
        }

        /// <summary>
        /// Casts the page to xcPageProto on every read, so reading it from a page of another type
        /// throws InvalidCastException.
        /// </summary>
        public string SessionId
        {
            get
            {
                return ((xcPageProto) Page).SessionId;
            }
        }

        /// <summary>
        /// Set to true when the browse button launches the library picker. While it is true,
        /// ValidateForm waits briefly and polls the cache before checking fields.
        /// </summary>
        public bool bGettingList
        {
            get
            {
                if (ViewState["bGettingList"] == null)
                {
                    ViewState["bGettingList"] = false;
                }
                return (bool) ViewState["bGettingList"];
            }
            set
            {
                ViewState["bGettingList"] = value;
            }
        }

        /// <summary>
        /// Parameter XML for the job. It is loaded from the stored job or template and copied into
        /// scheduleData.sParmXml by both save paths.
        /// </summary>
        public string parmXML
        {
            get
            {
                if (ViewState["parmXML"] == null)
                {
                    ViewState["parmXML"] = "";
                }
                return (string) ViewState["parmXML"];
            }
            set
            {
                ViewState["parmXML"] = value;
            }
        }

        /// <summary>
        /// Serialized selection scope. The save paths store it as sJobScopeXml and deserialize it
        /// with xcSchedule.DeserializeSelection for the multi-farm check.
        /// </summary>
        public string selectionXML
        {
            get
            {
                if (ViewState["selectionXML"] == null)
                {
                    ViewState["selectionXML"] = "";
                }
                return (string) ViewState["selectionXML"];
            }
            set
            {
                ViewState["selectionXML"] = value;
            }
        }

        /// <summary>
        /// Defaults to an empty list stored on first read. In Update mode it is filled from the
        /// job's scope XML, and history_Click passes it in the report URL.
        /// </summary>
        public List<galsaRio.Logic.PTTreeNode> selectionList
        {
            get
            {
                if (ViewState["selectionList"] == null)
                {
                    ViewState["selectionList"] = new List<galsaRio.Logic.PTTreeNode>();
                }
                return (List<galsaRio.Logic.PTTreeNode>) ViewState["selectionList"];
            }
            set
            {
                ViewState["selectionList"] = value;
            }
        }

        /// <summary>
        /// Raw text of the people picker. ProcessPeoplePicker strips every resolved entry from it,
        /// so what remains is treated as typed-in addresses.
        /// </summary>
        public string pplEditorText
        {
            get
            {
                if (ViewState["pplEditorText"] == null)
                {
                    ViewState["pplEditorText"] = "";
                }
                return (string) ViewState["pplEditorText"];
            }
            set
            {
                ViewState["pplEditorText"] = value;
            }
        }

        /// <summary>
        /// Recomputed in update_Click; true when the saved start date differs from the picker's
        /// date, which resets the next run.
        /// </summary>
        public bool bStartDateChange
        {
            get
            {
                if (ViewState["bStartDateChange"] == null)
                {
                    ViewState["bStartDateChange"] = false;
                }
                return (bool) ViewState["bStartDateChange"];
            }
            set
            {
                ViewState["bStartDateChange"] = value;
            }
        }

        /// <summary>
        /// Set by the host. When true, and the client object model is not in use, the hierarchy
        /// checkbox and button appear in Report mode and follow cbDistAdmins.
        /// </summary>
        public bool multiReportEligible
        {
            get
            {
                if (ViewState["multiReportEligible"] == null)
                {
                    ViewState["multiReportEligible"] = false;
                }
                return (bool) ViewState["multiReportEligible"];
            }
            set
            {
                ViewState["multiReportEligible"] = value;
            }
        }

        /// <summary>
        /// Timer interval saved before the browse picker sped the master timer up. -1 means nothing
        /// has been saved yet; CheckCacheUpdated writes it back.
        /// </summary>
        public int savedInterval
        {
            get
            {
                if (ViewState["savedInterval"] == null)
                {
                    ViewState["savedInterval"] = -1;
                }
                return (int) ViewState["savedInterval"];
            }
            set
            {
                ViewState["savedInterval"] = value;
            }
        }

        /// <summary>
        /// Master timer enabled state saved by xcBrowseDes_Click and restored by CheckCacheUpdated.
        /// </summary>
        public bool savedTimerStatus
        {
            get
            {
                if (ViewState["savedTimerStatus"] == null)
                {
                    ViewState["savedTimerStatus"] = false;
                }
                return (bool) ViewState["savedTimerStatus"];
            }
            set
            {
                ViewState["savedTimerStatus"] = value;
            }
        }

        /// <summary>
        /// GUID of the web holding the destination library. It is set from the browse cache or a
        /// stored distribution, cleared by clearDist, and copied into distributionData.sWebGuid.
        /// </summary>
        public string WebGuid
        {
            get
            {
                if (ViewState["WebGuid"] == null)
                {
                    ViewState["WebGuid"] = "";
                }
                return (string) ViewState["WebGuid"];
            }
            set
            {
                ViewState["WebGuid"] = value;
            }
        }

        /// <summary>
        /// GUID of the site of the destination library; it follows the same path as WebGuid into
        /// distributionData.sSiteGuid.
        /// </summary>
        public string SiteGuid
        {
            get
            {
                if (ViewState["SiteGuid"] == null)
                {
                    ViewState["SiteGuid"] = "";
                }
                return (string) ViewState["SiteGuid"];
            }
            set
            {
                ViewState["SiteGuid"] = value;
            }
        }

        /// <summary>
        /// GUID of the destination list; it follows the same path as WebGuid into
        /// distributionData.sListGuid.
        /// </summary>
        public string ListGuid
        {
            get
            {
                if (ViewState["ListGuid"] == null)
                {
                    ViewState["ListGuid"] = "";
                }
                return (string) ViewState["ListGuid"];
            }
            set
            {
                ViewState["ListGuid"] = value;
            }
        }

        /// <summary>
        /// Farm chosen for the destination. It is taken from ddFarmsDes when the cache is read and
        /// stored as distributionData.sFarmUrl, and RestoreFarmUI matches it against the dropdown
        /// items.
        /// </summary>
        public string FarmUrl
        {
            get
            {
                if (ViewState["FarmUrl"] == null)
                {
                    ViewState["FarmUrl"] = "";
                }
                return (string) ViewState["FarmUrl"];
            }
            set
            {
                ViewState["FarmUrl"] = value;
            }
        }

        /// <summary>
        /// Key of the cache entry that the browse picker fills. xcBrowseDes_Click makes a new one
        /// for each browse, and GetCacheParameters reads it.
        /// </summary>
        public string cacheID
        {
            get
            {
                if (ViewState["cacheID"] == null)
                {
                    ViewState["cacheID"] = "";
                }
                return (string) ViewState["cacheID"];
            }
            set
            {
                ViewState["cacheID"] = value;
            }
        }

        /// <summary>
        /// Plain auto-property, not kept in ViewState, so the host must set it on every request
        /// before Page_Load reads it. In Report mode it hides every email and administrator
        /// distribution control.
        /// </summary>
        public bool bBAPreventEmail { get; set; }

        /// <summary>
        /// Unlike the other properties, this returns null when absent instead of storing a default.
        /// </summary>
        protected List<xcMoveList.ReturnedParameters> lstReturnedParams
        {
            get
            {
                if (ViewState["lstReturnedParams"] == null)
                {
                    return null;
                }
                return (List<xcMoveList.ReturnedParameters>) ViewState["lstReturnedParams"];
            }
            set
            {
                ViewState["lstReturnedParams"] = value;
            }
        }

        /// <summary>
        /// False when the master is not an xcAdminActions, so controls hosted elsewhere act as if
        /// save-parameters mode is off.
        /// </summary>
        public bool isInSaveParametersMode
        {
            get
            {
                var page = this.Page.Master as xcAdminActions;
                return page != null && page.isInSaveParametersMode;
            }
        }
        #endregion

        #region Public  and Protected  Events
        /// <summary>
        /// Raised by the Add and Update paths. Each handler receives the same scheduleEventArgs and
        /// reports through its isGood flag. At least one handler must be subscribed, because the
        /// invocation list is read without a null check.
        /// </summary>
        public delegate void getParmsDelegate(object sender, xcAdmin.Logic.scheduleEventArgs e);
        public event getParmsDelegate getParmsXML;
        /// <summary>
        /// Raised instead of getParmsXML when PopulateScheduleObject runs as a deletion job
        /// (Schedule Other); it has the same subscription requirement.
        /// </summary>
        public delegate void getParmsDelegate2(object sender, xcAdmin.Logic.scheduleEventArgs e);
        public event getParmsDelegate2 getParmsXML2;
        /// <summary>
        /// Raised at the end of every Page_Load that gets past the scheduling check, after all
        /// controls have been configured.
        /// </summary>
        public delegate void AfterLoadDelegate(object sender, EventArgs e);
        public event AfterLoadDelegate AfterLoad;
        /// <summary>
        /// Raised by add_Click only when PopulateScheduleObject returns true.
        /// </summary>
        public delegate void AfterSaveDelegate(object sender, EventArgs e);
        public event AfterSaveDelegate AfterSave;
        /// <summary>
        /// Raised by the Cancel button, which is visible only when IsModal is true.
        /// </summary>
        public delegate void AfterCancelDelegate(object sender, EventArgs e);
        public event AfterCancelDelegate AfterCancel;
        #endregion

        /// <summary>
        /// Exposes the start date picker so the host can read or preset it.
        /// </summary>
        public xcDateTimePicker txtStartTime
        {
            get
            {
                return dtStart;
            }
        }

        /// <summary>
        ///   property to control the kind of schedule 
        ///   we need. By default, it is disabled.
        ///   It is turned from admin.aspx.cs
        /// </summary>
        public bool AllowMinutesForSchedule
        {
            get
            {
                // Must be true before the first load for the Minutes interval item to be added,
                // because the interval list is built only when the page is not a postback.
                if (ViewState["AllowMinutesForSchedule"] == null)
                {
                    ViewState["AllowMinutesForSchedule"] = false;
                }
                return (bool) ViewState["AllowMinutesForSchedule"];
            }
            set
            {
                ViewState["AllowMinutesForSchedule"] = value;
            }
        }

        #region Page Events
        /// <summary>
        /// Runs on every request. The first-request block builds the lists, picks the mode and
        /// loads data; the rest re-applies captions and handler wiring, which are not persisted
        /// between requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Direct cast: unlike isInSaveParametersMode, this throws if the page's master is not
            // an xcAdminActions.
            var xcMaster = (xcAdminActions) Page.Master;

            // When scheduling is unavailable, it returns before any handler is attached or
            // AfterLoad is raised, so none of the buttons do anything.
            if (!xcMaster.isSchedulingAvailable)
            {
                return;
            }

            // Event wiring is lost between requests, so it is redone on every load. It has to be
            // in place before postback events are raised after Load.
            btnAdd.Click += add_Click;
            btnUpdate.Click += update_Click;
            btnDelete.Click += delete_Click;
            btnHistory.Click += history_Click;
            btnScheduleOther.Click += scheduleOther_Click;
            btnCancel.Click += cancel_Click;

            // Runs on postbacks too, but only while the file name is empty. Reports run from
            // xcExecuteXml get a "<TS>" timestamp token with the Include box checked, and all
            // other reports default to the job code.
            if (ParentActionMode == "Report" && string.IsNullOrEmpty(txtFileName.Text))
            {
                if (Request.Url.LocalPath.EndsWith("/xcExecuteXml.aspx"))
                {
                    txtFileName.Text = "xcExecuteXml<TS>";
                    cbInclude.Checked = true;
                }
                else
                {
                    txtFileName.Text = sJobCode;
                }
            }

            // Everything in this block configures controls whose state ViewState then carries, so
            // doing it again on postback would duplicate list items or overwrite the user's edits.
            if (!IsPostBack) // process for page posting for the first time
            {
                // Starts with the master's browse polling off; xcBrowseDes_Click turns it on.
                xcMaster.runBrowseTimer = false;

                // The picker's inner controls are found by ID and cast directly, so a missing
                // "btnBrowse", "pplEditor" or "pplEditor_checkNames" child throws here.
                var peopleEditorModalOpenBtn = (ImageButton)pckSendToList.FindControl("btnBrowse");
                IxcPeopleEditor ctlPeopleEditor = (IxcPeopleEditor)pckSendToList.FindControl("pplEditor");

                // The picker is allowed to stay empty with its own validator off, because
                // ValidateForm decides whether a recipient is needed.
                ctlPeopleEditor.SetValidatorEnabled(false);
                ctlPeopleEditor.SetAllowEmpty(true);
                ctlPeopleEditor.SetShowButtons(false);
                ctlPeopleEditor.SetEnabled(true);
                peopleEditorModalOpenBtn.Enabled = true;
                peopleEditorModalOpenBtn.Visible = true;

                var peopleEditorResolveNamesButton = (ImageButton)pckSendToList.FindControl("pplEditor_checkNames");
                peopleEditorResolveNamesButton.Enabled = true;
                peopleEditorResolveNamesButton.Visible = true;


                // Clears any messages left from the field initializer.
                sMessage = new string[20];
                btnByHierarchy.Enabled = true;
                cbByHierarchy.Enabled = false;

                // Values are the interval codes stored in scheduleData.sIntervalType, and
                // fillControlsFromObjects selects by these values.
                ddIntervalType.Items.Add(new RadComboBoxItem(xcAdminResources.Hours, "HOURLY"));
                ddIntervalType.Items.Add(new RadComboBoxItem(xcAdminResources.Days, "DAILY"));
                ddIntervalType.Items.Add(new RadComboBoxItem(xcAdminResources.Weeks, "WEEKLY"));
                ddIntervalType.Items.Add(new RadComboBoxItem(xcAdminResources.Months, "MONTHLY"));

                // Minutes is placed first in the list, ahead of Hours.
                if (AllowMinutesForSchedule)
                {
                    ddIntervalType.Items.Insert(0, new RadComboBoxItem(xcAdminResources.Minutes, "MINUTES"));
                    ddIntervalType.SelectedIndex = 1; // default should be 'Days'
                }

                // Fresh, empty objects so that the ViewState-backed properties are never null when
                // later handlers read them.
                scheduleData = new xcJobDataContract();
                distributionData = new xcJobDistributionData();
                distributionDataCollection = new List<xcJobDistributionData>();

                txtLibraryList.Enabled = false;

                // Move operations run once, so the recurrence controls are hidden for them further
                // down, and the insert path will not store a recurring flag.
                if (sJobCode == "MoveList" || sJobCode == "MoveSite" || sJobCode == "Move_Site_to_New_Content_Database"
                    || sJobCode == "MoveListItem")
                {
                    bAllowRecurring = false;
                }

                // Interval starts at "0". ValidateForm accepts it only while Recurring is
                // unchecked, since a recurring job needs 1 or more.
                txtInterval.Text = "0";

                // Email and library sections start visible; fillControlsFromObjects or a report
                // format change may hide them when the format is SPLIST.
                phDistEmailInfo.Visible = true;
                phEmailCheckBoxes.Visible = true;
                phSiteLibUrl.Visible = true;
                lblDestinationSite.Visible = false;

                // Report jobs show the output file, format, administrator distribution and farm
                // controls; all other jobs hide them in the else branch.
                if (ParentActionMode == "Report")
                {
                    txtFileName.Visible = true;
                    btnInfoInclude.Visible = true;
                    txtFileName.Enabled = true;
                    ddReportFormat.Visible = true;
                    ddReportFormat.Enabled = true;
                    cbInclude.Enabled = true;
                    cbInclude.Visible = true;

                    ddReportFormat.Items.Add(new RadComboBoxItem("PDF", "PDF"));
                    ddReportFormat.Items.Add(new RadComboBoxItem("Excel", "EXCEL"));
                    ddReportFormat.Items.Add(new RadComboBoxItem("CSV", "CSV"));
                    // The SharePoint List output format is offered only when the client object
                    // model is not in use.
                    if (!SPAccessC.isClientOM)
                    {
                        ddReportFormat.Items.Add(new RadComboBoxItem("SharePoint List", "SPLIST"));
                    }

                    // Distribute-to-admins is enabled only when checkDistSettings finds at least
                    // one site admin criterion in the app settings.
                    cbDistAdmins.Enabled = checkDistSettings();
                    cbSiteAdmins.Visible = true;
                    cbSiteAdmins.Enabled = true;

                    if (multiReportEligible && !SPAccessC.isClientOM)
                    {
                        cbByHierarchy.Visible = true;
                        btnByHierarchy.Visible = true;
                    }

                    ddFarmsDes.Visible = true;
                    xcLabelFarm.Visible = true;
                    ddFarmsDes.Items.Clear();
                    // Farm list for the destination dropdown. With exactly one farm there is
                    // nothing to choose, so the dropdown is disabled.
                    var farmItems = MenuCommon.GetFarms4DD(false);

                    CPCopyMove.SelectionInitialUI(ddFarmsDes, null, farmItems);
                    if (farmItems.Count == 1)
                    {
                        ddFarmsDes.Enabled = false;
                    }
                }
                else
                {
                    btnInfoInclude.Visible = false;
                    txtFileName.Visible = false;
                    txtFileName.Enabled = false;
                    ddReportFormat.Visible = false;
                    ddReportFormat.Enabled = false;
                    cbInclude.Enabled = false;
                    cbInclude.Visible = false;
                    lblFileName.Visible = false;
                    lblReportFormat.Visible = false;
                    cbByHierarchy.Enabled = false;
                    cbDistAdmins.Visible = false;
                    cbDistAdmins.Enabled = false;
                    cbSiteAdmins.Visible = false;
                    cbSiteAdmins.Enabled = false;
                    cbByHierarchy.Visible = false;
                    btnDistAdmins.Visible = false;
                    btnDistAdmins.Enabled = false;
                    cbDistAdmins.Visible = false;
                    cbDistAdmins.Enabled = false;
                    btnByHierarchy.Visible = false;
                    cbSiteAdmins.Visible = false;
                    cbSiteAdmins.Enabled = false;
                    ddFarmsDes.Visible = false;
                    xcLabelFarm.Visible = false;

                    // ALERT jobs keep the library picker and file name field but hide the
                    // timestamp checkbox; other non-report jobs lose the library picker entirely.
                    if (sJobCode != "ALERT")
                    {
                        txtLibraryList.Visible = false;
                        txtLibraryList.Enabled = false;
                        lblLibraryList.Visible = false;
                        xcBrowseDes.Visible = false;
                        xcBrowseDes.Enabled = false;
                        btnClearList.Visible = false;
                        btnClearList.Enabled = false;
                    }
                    else
                    {
                        lblFileName.Visible = true;
                        txtFileName.Visible = true;
                        txtFileName.Enabled = true;
                        cbInclude.Enabled = false;
                        cbInclude.Visible = false;
                    }

                    // Without recurrence, all interval and end date controls are hidden, not just
                    // disabled.
                    if (!bAllowRecurring)
                    {
                        cbRecurring.Visible = false;
                        btnInfoRecurring.Visible = false;
                        lblInterval.Visible = false;
                        txtInterval.Visible = false;
                        ddIntervalType.Visible = false;
                        lblEnd.Visible = false;
                        dtEnd.Visible = false;
                    }
                }

                // With no current user name, the job is stored with user id 0.
                string currUserName = SPAccessC.GetUserName();
                scheduleData.nUserId = string.IsNullOrEmpty(currUserName) ? 0 : CommonC.GetUserId(currUserName);

                // A numeric SCHEDULE query value opens that job for update; for example,
                // "?SCHEDULE=42" sets nJobId to 42. A non-numeric value such as "abc" falls back
                // to Insert.
                if (Page.Request.QueryString["SCHEDULE"] != null)
                {
                    if (CoreCommon.IsNumeric(Request.QueryString["SCHEDULE"].ToString()))
                    {
                        nJobId = (int) CoreCommon.xc2long(Request.QueryString["SCHEDULE"]);
                        FormMaintMode = "Update";
                        xcMaster.ToggleToolbar("itemSchedule");
                    }
                    else
                    {
                        FormMaintMode = "Insert";
                    }
                }
                else
                {
                    //Insert Mode
                    FormMaintMode = "Insert";

                    // "Schedule Other..." mode shall get data from Page 
                    // instead of db table using nJobId. 
                    // Templates parameters are retrieved dynamically from the session cache.
                    // when cache parameters are retrieved, 'FormMaintMode' will be updated to 'Update'
                    if (isInSaveParametersMode && !string.IsNullOrEmpty(xcMaster.ContractKey))
                    {
                        // In save-parameters mode with a contract key, Add is hidden. A template
                        // that loads switches the form to Update, so it is filled from the
                        // template and not from the database.
                        btnAdd.Enabled = false;
                        btnAdd.Visible = false;

                        if (GetTemplateContract(xcMaster.ContractKey, xcMaster.GovPolicyId))
                        {
                            FormMaintMode = "Update";
                        }
                    }
                }

                // Update covers both a stored job and a loaded template; isInSaveParametersMode
                // tells them apart.
                if (FormMaintMode == "Update")
                {
                    if (!isInSaveParametersMode)
                    {
                        // Loads the job and its distributions first, because the selection, the
                        // control fill and the history check all read scheduleData and nJobId.
                        GetSchedAndDist(nJobId);
                        selectionList = xcSchedule.DeserializeSelection(scheduleData.sJobScopeXml);
                        xcMaster.Selection.Refresh(selectionList);
                        // The common top node of the stored selection seeds the quick search. When
                        // that node is not the farm, tree expansion starts unchecked but can still
                        // be turned on.
                        var topNode = SelectionCommonA.getCommonScope(selectionList);
                        xcMaster.Selection.TreeBuilder.QuickSearch.TopType = topNode.type; xcMaster.Selection.TreeBuilder.QuickSearch.TopGuid = topNode.guid.ToString();
                        if (xcMaster.Selection.TreeBuilder.QuickSearch.TopType != "FARM")
                        {
                            xcMaster.Selection.TreeBuilder.QuickSearch.chkExpand.Checked = false;
                            xcMaster.Selection.TreeBuilder.QuickSearch.chkExpand.Enabled = true;
                        }
                        fillControlsFromObjects(scheduleData, distributionDataCollection);

                        btnAdd.Enabled = false;
                        btnAdd.Visible = false;

                        // A job that already has run history can be viewed but not deleted: Delete
                        // shows only when no history exists.
                        bEnableHistory = CommonC.isThereHistory(nJobId);
                        btnHistory.Enabled = bEnableHistory;
                        btnHistory.Visible = bEnableHistory;
                        cbByHierarchy.Enabled = scheduleData.distToAdmins;
                        btnScheduleOther.Enabled = false;
                        btnScheduleOther.Visible = false;

                        if (bEnableHistory)
                        {
                            btnDelete.Enabled = false;
                            btnDelete.Visible = false;
                        }
                        else
                        {
                            btnDelete.Enabled = true;
                            btnDelete.Visible = true;
                        }
                    }
                    else
                    {
                        // The insert defaults run first and set the dates to now and now plus one
                        // hour; fillControlsFromObjects then overwrites them with the template's
                        // dates. Reversing the order would lose the template values.
                        DisableControlsForInsertMode();
                        fillControlsFromObjects(scheduleData, distributionDataCollection);
                    }

                    // Interval and end date are editable only for a recurring job, matching what
                    // cbRecurring_Click does on later changes.
                    if (scheduleData.Recurring)
                    {
                        txtInterval.Enabled = true;
                        ddIntervalType.Enabled = true;
                        dtEnd.Enabled = true;
                    }
                    else
                    {
                        txtInterval.Enabled = false;
                        ddIntervalType.Enabled = false;
                        dtEnd.Enabled = false;
                    }
                }
                else if (FormMaintMode == "Insert")
                {
                    DisableControlsForInsertMode();
                }

                // Cancel only makes sense in a popup, where AfterCancel lets the host close it.
                btnCancel.Visible = IsModal;

                if (sJobCode == "ALERT")
                {
                    btnHistory.Enabled = false;
                    btnHistory.Visible = false;
                }

                // ManagePolicy hides the job name, description, Active flag and scheduling panel
                // unless it is saving parameters, and always shows the library picker and the
                // violator email options instead of Add.
                if (sJobCode == "ManagePolicy")
                {
                    if (!isInSaveParametersMode)
                    {
                        lblJobName.Visible = false;
                        txtJobName.Visible = false;
                        lblJobDescription.Visible = false;
                        txtJobDescription.Visible = false;
                        cbActive.Visible = false;
                        // the div tag (Additional Job Information) must be made invisible
                        pnlJobInfo.Visible = false;
                        SchedStuff.Visible = false;
                    }

                    ddFarmsDes.Visible = false;
                    xcLabelFarm.Visible = false;
                    ddFarmsDes.Visible = false;
                    txtLibraryList.Visible = true;
                    txtLibraryList.Enabled = true;
                    lblLibraryList.Visible = true;
                    xcBrowseDes.Visible = true;
                    xcBrowseDes.Enabled = true;
                    btnClearList.Visible = true;
                    btnClearList.Enabled = true;
                    btnAdd.Visible = false;
                    chkEmailViolator.Visible = true;
                    chkEmailCustomToViolator.Visible = true;
                }
            }

            // Setting label control text values here for method calls
            lblEmailMessage.Text = xcAdminResources.MessagePrompt;
            // Captions are set on every request, after the first-load block, so they apply in both
            // modes.
            lblSubject.Text = xcAdminResources.SubjectPrompt;
            lblLibraryList.Text = xcAdminResources.AddToLibListPrompt;
            xcBrowseDes.Text = xcAdminResources.SelectBrowseBtnText;
            btnClearList.Text = xcAdminResources.Clear;

            // In a popup the Add button reads OK, because AfterSave hands control back to the
            // host.
            if (ScheduleConstraint == "UpdateOnly")
            {
                btnAdd.Text = xcAdminResources.ScheduleUpdate;
            }
            else
            {
                btnAdd.Text = IsModal ? xcAdminResources.OK : xcAdminResources.Schedule;
            }

            btnCancel.Text = xcAdminResources.Cancel;
            btnHistory.Text = xcAdminResources.ViewHistory;
            btnDelete.Text = xcAdminResources.Delete;
            lblDistDetails.Text = xcAdminResources.DistDetails;
            lblEnd.Text = xcAdminResources.Until;
            lblFileName.Text = xcAdminResources.OutputFileName;
            lblInterval.Text = xcAdminResources.RunEvery;
            lblJobDescription.Text = xcAdminResources.Description;
            lblJobName.Text = isInSaveParametersMode ? xcAdminResources.PolicyRuleName : xcAdminResources.JobName;
            lblReportFormat.Text = xcAdminResources.OutputFileType;
            lblScheduleDetails.Text = xcAdminResources.SchedDetails;
            lblSendTo.Text = xcAdminResources.SendTo;
            lblStart.Text = xcAdminResources.Start;
            cbRecurring.Text = xcAdminResources.Recurring;
            cbActive.Text = xcAdminResources.Active;
            cbInclude.Text = xcAdminResources.IncludeStamp;

            int overrideRefreshInterval = 0;
            // Reads an app setting for the timer. A value of 15 shows the override message with
            // "15" between its two parts, while a value of 10 or less hides the label.
            overrideRefreshInterval = (int) CoreCommon.xc2long(LibCommon.getAppSettings("OVERIDESCHEDULETIMERMINUTES"));
            if (overrideRefreshInterval > 10)
            {
                lblIntervalOverrideMessage.Text = xcAdminResources.lblMessageOverride1 + " " +
                                                    overrideRefreshInterval.ToString() + " " +
                                                    xcAdminResources.lblMessageOverride2;
            }
            else
            {
                lblIntervalOverrideMessage.Visible = false;
            }

            // Setting up Event Handler for internal events
            EventHandler cbRecurring_ClickDelegate = new EventHandler(cbRecurring_Click);
            // The checkbox handlers are attached on every request, and AutoPostBack makes each
            // change post back at once, so the recurrence and admin controls update without a
            // save.
            cbRecurring.CheckedChanged += cbRecurring_ClickDelegate;
            cbRecurring.AutoPostBack = true;
            EventHandler cbInclude_ClickDelegate = new EventHandler(cbInclude_Click);
            cbInclude.CheckedChanged += cbInclude_ClickDelegate;
            cbInclude.AutoPostBack = true;
            EventHandler cbDistAdmins_ClickDelegate = new EventHandler(cbDistAdmins_Click);
            cbDistAdmins.CheckedChanged += cbDistAdmins_ClickDelegate;
            cbDistAdmins.AutoPostBack = true;

            // The keep-version handler is wired only for reports, where cbKeepVersion can be shown
            // for SPLIST output.
            if (ParentActionMode == "Report")
            {
                EventHandler cbKeepVersion_ClickDelegate = new EventHandler(cbKeepVersion_Click);
                cbKeepVersion.CheckedChanged += cbKeepVersion_ClickDelegate;
                cbKeepVersion.AutoPostBack = true;
                // When email is blocked for this report, every administrator option and every
                // email field is hidden, leaving library output as the only distribution.
                if (bBAPreventEmail)
                {
                    cbByHierarchy.Enabled = false;
                    cbDistAdmins.Visible = false;
                    cbDistAdmins.Enabled = false;
                    cbSiteAdmins.Visible = false;
                    cbSiteAdmins.Enabled = false;
                    cbByHierarchy.Visible = false;

                    btnDistAdmins.Visible = false;
                    btnDistAdmins.Enabled = false;
                    cbDistAdmins.Visible = false;
                    cbDistAdmins.Enabled = false;

                    btnByHierarchy.Visible = false;
                    cbSiteAdmins.Visible = false;
                    cbSiteAdmins.Enabled = false;

                    lblEmailMessage.Visible = false;
                    txtEmailMessage.Visible = false;
                    lblSendTo.Visible = false;
                    lblSubject.Visible = false;
                    txtSubject.Visible = false;
                    pckSendToList.Visible = false;
                }
            }

            // Raised last so the host sees the finished control state and can adjust it.
            if (AfterLoad != null)
            {
                AfterLoad(sender, e);
            }
        }

        /// <summary>
        /// Sets insert defaults. Edit-only buttons are hidden, the run window starts now and ends
        /// one hour later (09:00 to 10:00), the job is active, and the recurrence fields stay
        /// disabled until Recurring is checked.
        /// </summary>
        private void DisableControlsForInsertMode()
        {
            btnUpdate.Enabled = false;
            btnUpdate.Visible = false;
            btnDelete.Enabled = false;
            btnDelete.Visible = false;
            btnHistory.Enabled = false;
            btnHistory.Visible = false;
            dtStart.SelectedDate = DateTime.Now;
            dtEnd.SelectedDate = DateTime.Now.AddHours(1);
            cbActive.Checked = true;
            txtInterval.Enabled = false;
            ddIntervalType.Enabled = false;
            dtEnd.Enabled = false;

            if (!bScheduleDeletionJob)
            {
                btnScheduleOther.Enabled = false;
                btnScheduleOther.Visible = false;
            }
        }
        #endregion

        #region Browse , Clear and Cache retrieving methods

        /// <summary>
        /// Polls for the browse result. Only once GetCacheParameters finds the entry does it
        /// refresh the list panel, restore the timer interval and state saved by xcBrowseDes_Click,
        /// and stop the browse polling.
        /// </summary>
        public void CheckCacheUpdated()
        {
            // get cache items from cacheBrowse.aspx , Store them in phBrowseItems and disable eventtimer
            if (GetCacheParameters())
            {                
                // rend the list so we can see what we picked up
                updList.Update();

                // eventTImer
                xcAdminActions xcMaster = ((xcAdminActions) Page.Master);
                xcMaster.TimerMaster.Interval = savedInterval;
                xcMaster.TimerMaster.Enabled = savedTimerStatus;

                hdCacheUpdated.Value = "false";
                xcMaster.runBrowseTimer = false;
            }
        }

        /// <summary>
        /// Returns true when a browse result was found and consumed. A string in the cache means
        /// the browse reported an error: the entry is looked up again with the flag set and false
        /// is returned. An empty cache returns false.
        /// </summary>
        public bool GetCacheParameters()
        {
            object dStore = xcCache.getStoredCacheObject(cacheID, false);
            if (dStore != null)
            {
                if (dStore is string) //Returned with an error
                {
                    xcCache.getStoredCacheObject(cacheID, true);
                    return false;
                }

                // Only the first list element is used. It must exist, or indexing throws, and it
                // holds a comma-separated record.
                List<string> wList = (List<string>) dStore;
                var selectionItems = new List<string>();
                var returnParams = wList[0].Split(',');
                foreach (string param in returnParams)
                {
                    selectionItems.Add(param);
                }

                // The fields are positional: list GUID, library text, site GUID, web GUID. For
                // example, "L1,Docs,S1,W1" fills all four, and "L1,Docs" leaves the site and web
                // GUIDs empty. A first field of "TurnOffTimer" leaves the destination unchanged
                // but still returns true, so the timer is restored.
                if (returnParams[0] != "TurnOffTimer")
                {
                    hdListGuid.Value = ListGuid = selectionItems.Count > 0 ? returnParams[0] : "";
                    txtLibraryList.Text = selectionItems.Count > 1 ? returnParams[1] : "";
                    hdSiteGuid.Value = SiteGuid = selectionItems.Count > 2 ? returnParams[2] : "";
                    hdWebGuid.Value = WebGuid = selectionItems.Count > 3 ? returnParams[3] : "";

                    FarmUrl = ddFarmsDes.SelectedValue;
                }
                // The second lookup with the flag set follows every successful read, before the
                // panel refresh and the return.
                xcCache.getStoredCacheObject(cacheID, true);
                updList.Update();
                return true;
            }
            return false;
        }
        #endregion

        #region Events Processing
        // These functions are for the other UI items like the personality info
        protected void btnInfoInclude_Click(object sender, EventArgs e)
        {
            // Shows the timestamp help text, HTML-encoded, next to its info button through the
            // master's button update panel.
            xcAdminActions xcMaster = (xcAdminActions) Page.Master;
            string sMessage = Server.HtmlEncode(GetLocalResourceObject("TimeStampInstructionResource.Text").ToString());

            MenuCommon.DisplayMessages(new string[] {sMessage}, btnInfoInclude, xcMaster.updButtons,
                                       btnInfoInclude);
        }

        /// <summary>
        /// Shows the recurrence help text next to its info button.
        /// </summary>
        protected void btnInfoRecurring_Click(object sender, EventArgs e)
        {
            xcAdminActions xcMaster = (xcAdminActions)Page.Master;

            MenuCommon.DisplayMessages(
                new string[] {GetLocalResourceObject("RecurringInstructionResource.Text").ToString()}, btnInfoRecurring,
                xcMaster.updButtons, btnInfoRecurring);
        }

        /// <summary>
        /// Shows the site administrator distribution help text next to its button.
        /// </summary>
        protected void btnDistAdmins_Click(object sender, EventArgs e)
        {
            xcAdminActions xcMaster = (xcAdminActions) Page.Master;
            MenuCommon.DisplayMessages(
                new string[] {GetLocalResourceObject("DistributeSiteAdminsInstructionResource.Text").ToString()},
                btnDistAdmins, xcMaster.updButtons, btnDistAdmins);
        }

        /// <summary>
        /// Shows the by-hierarchy help text next to its button.
        /// </summary>
        protected void btnByHierarchy_Click(object sender, EventArgs e)
        {
            xcAdminActions xcMaster = (xcAdminActions) Page.Master;
            MenuCommon.DisplayMessages(
                new string[] {GetLocalResourceObject("ByHierarchyInstructionResource.Text").ToString()}, btnByHierarchy,
                 xcMaster.updButtons, btnByHierarchy);
        }

        /// <summary>
        /// Adds or removes the "&lt;TS&gt;" timestamp token: "Report" becomes "Report&lt;TS&gt;"
        /// when checked and goes back when unchecked. An empty name is left alone. Checking also
        /// clears Keep Version, because the two options exclude each other.
        /// </summary>
        private void cbInclude_Click(Object sender, EventArgs e)
        {
            if (cbInclude.Checked)
            {
                if (!String.IsNullOrEmpty(txtFileName.Text))
                {
                    txtFileName.Text = txtFileName.Text + "<TS>";
                }
                if (cbKeepVersion.Visible)
                {
                    cbKeepVersion.Checked = false;
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(txtFileName.Text))
                {
                    txtFileName.Text = txtFileName.Text.Replace("<TS>", "");
                }
            }
            updSched.Update();
        }

        /// <summary>
        /// The reverse of cbInclude_Click: turning on Keep Version while Include is on strips every
        /// "&lt;TS&gt;" token and unchecks Include.
        /// </summary>
        private void cbKeepVersion_Click(Object sender, EventArgs e)
        {
            if (cbKeepVersion.Checked && cbInclude.Checked)
            {
                txtFileName.Text = txtFileName.Text.Replace("<TS>", "");
                cbInclude.Checked = false;
            }
            updSched.Update();
        }

        /// <summary>
        /// The custom message area is shown only while the violator email option is checked.
        /// </summary>
        public void chkEmailViolator_OnChecked(object sender, EventArgs e)
        {
            if (chkEmailViolator.Checked)
            {
                phCustomMessage.Visible = true;
            }
            else
            {
                phCustomMessage.Visible = false;
            }
            updSched.Update();
        }
        
        /// <summary>
        /// The custom subject and message are editable only while the custom violator email option
        /// is checked. The message box is an HTML control, so its Disabled flag is the inverse of
        /// the checkbox.
        /// </summary>
        public void chkEmailCustomToViolator_OnChecked(object sender, EventArgs e)
        {
            if (chkEmailCustomToViolator.Checked)
            {
                XcLabel7.Enabled = true;
                txtCustomSubject.Enabled = true;
                XcLabel8.Enabled = true;
                txtPolicyCustomMessage.Disabled = false;
            }
            else
            {
                XcLabel7.Enabled = false;
                txtCustomSubject.Enabled = false;
                XcLabel8.Enabled = false;
                txtPolicyCustomMessage.Disabled = true;
            }
            updSched.Update();
        }

        /// <summary>
        /// Recurrence fields follow the checkbox, the same rule that Page_Load applies when loading
        /// a job.
        /// </summary>
        private void cbRecurring_Click(Object sender, EventArgs e)
        {
            bool bQuietlyEnabled = cbRecurring.Checked;

            txtInterval.Enabled = bQuietlyEnabled;
            ddIntervalType.Enabled = bQuietlyEnabled;
            dtEnd.Enabled = bQuietlyEnabled;
        }

        /// <summary>
        /// By-hierarchy is usable only while distribute-to-admins is checked, and unchecking that
        /// also clears By Hierarchy. The hierarchy button is shown or hidden only when
        /// multiReportEligible is true.
        /// </summary>
        private void cbDistAdmins_Click(Object sender, EventArgs e)
        {
            bool bQuietlyEnabled = cbDistAdmins.Checked;

            if (multiReportEligible)
            {
                btnByHierarchy.Visible = bQuietlyEnabled;
                btnByHierarchy.Enabled = bQuietlyEnabled;
                cbByHierarchy.Enabled = bQuietlyEnabled;
            }

            if (!bQuietlyEnabled)
            {
                cbByHierarchy.Checked = false;
                cbByHierarchy.Enabled = bQuietlyEnabled;
            }
            else
            {
                cbByHierarchy.Enabled = bQuietlyEnabled;
            }

            updSched.Update();
        }
        #endregion
        #region Data Movement to and from UI

        /// <summary>
        /// Returns true only when no message was already in sMessage and none is added here.
        /// Earlier messages from parameter controls or the people picker are counted first, so new
        /// messages go after them.
        /// </summary>
        public bool ValidateForm()
        {
            int nMessageCount = 0;
            bool bGood = true;

            // After a library browse, it waits 1.5 seconds and reads the cache once more, so a
            // result that arrives just before saving still fills the destination.
            if (bGettingList)
            {
                System.Threading.Thread.Sleep(1500);
                GetCacheParameters();
            }

            // Counts the messages that are already filled; the count is both the failure signal
            // and the next write position. For example, two earlier messages mean the next one
            // goes into slot 2.
            for (int i = 0; i < sMessage.Length; i++)
            {
                if (!string.IsNullOrEmpty(sMessage[i]))
                {
                    bGood = false;
                    nMessageCount++;
                }
            }

            // Validate Job Name Field
            var xcMaster = this.Page.Master as xcAdminActions;
            // A job name is required except when saving policy parameters, where the name field is
            // used as the rule name and may be blank.
            if (string.IsNullOrEmpty(txtJobName.Text))
            {
                if (xcMaster == null || !xcMaster.isInSaveParametersMode)
                {
                    sMessage[nMessageCount] = xcAdminResources.JobNameBlank;
                    nMessageCount++;
                    bGood = false;
                }
            }

            // Validate Recurring Field 
            if (cbRecurring.Checked)
            {
                // A recurring job needs a whole number of at least 1: "abc" gives the
                // positive-integer message, "0" gives the interval value message, and "3" passes.
                if (!BaseCompareValidator.CanConvert(txtInterval.Text, ValidationDataType.Integer))
                {
                    bGood = false;
                    sMessage[nMessageCount] = xcAdminResources.POSINT;
                    nMessageCount++;
                }
                else
                {
                    if (int.Parse(txtInterval.Text) < 1)
                    {
                        bGood = false;
                        sMessage[nMessageCount] = xcAdminResources.TimeIntervalValue;
                        nMessageCount++;
                    }
                }
            }

            // Validate Schedule Start, and End (if recurring) date 
            if (dtStart.SelectedDate == null)
            {
                sMessage[nMessageCount] = xcAdminResources.MustEnterStartDate;
                nMessageCount = nMessageCount + 1;
                bGood = false;
            }

            if (cbRecurring.Checked)
            {
                if (dtEnd.SelectedDate == null)
                {
                    sMessage[nMessageCount] = xcAdminResources.MustEnterEndDate;
                    nMessageCount = nMessageCount + 1;
                    bGood = false;
                }
            }

            // The comparison is false when either date is null. For a one-time job an earlier end
            // date is silently set to the start, so 10:00 to 09:00 becomes 10:00 to 10:00; for a
            // recurring job it is an error.
            if (dtEnd.SelectedDate < dtStart.SelectedDate)
            {
                if (cbRecurring.Checked)
                {
                    sMessage[nMessageCount] = xcAdminResources.StartEndMisMatch;
                    nMessageCount = nMessageCount + 1;
                    bGood = false;
                }
                else
                {
                    // If not recurring just set the End Date to the Start Date, do not throw an error
                    dtEnd.SelectedDate = dtStart.SelectedDate;
                }
            }

            // Reads the picker text again, so the distribution checks below see the current
            // recipients.
            pplEditorText = pckSendToList.pplEditor.GetUsers(false);
            // gather info for other job types
            if (ddReportFormat.SelectedValue == "SPLIST")
            {
                if (ParentActionMode == "Report" && string.IsNullOrEmpty(txtLibraryList.Text))
                {
                    sMessage[nMessageCount] = xcAdminResources.YouMustSelectADistSite;
                    nMessageCount = nMessageCount + 1;
                    bGood = false;
                }
            }
            else
            {
                //Check for Invalid characters - only do these for the Report Model and Alert Model, nothing else that has to do with the Schedule UI
                if (ParentActionMode == "Report" && !string.IsNullOrEmpty(txtFileName.Text))
                {
                    // For report output, the file name is checked for characters that are not
                    // allowed in file names.
                    if (CPReportsCommon.HasInvalidFileCharactersSchedMaint(txtFileName.Text))
                    {
                        sMessage[nMessageCount] = xcAdminResources.FailedRegexCheck;
                        nMessageCount = nMessageCount + 1;
                        bGood = false;
                    }                    
                }

                // have to have a recipient or initial lib must be filled (an email is required to send the report)
                if ((ParentActionMode == "Alert" && sJobCode == "ALERT") || ParentActionMode == "Report")
                {
                    // Alerts and reports need some target: a library, a picker entry that gave an
                    // email address, or one of the two administrator options. An empty library
                    // with no usable email and neither admin box fails.
                    if (string.IsNullOrEmpty(txtLibraryList.Text))
                    {
                        if (string.IsNullOrEmpty(pplEditorText) || bUsersWithNoEmailSelected)
                        {
                            if (!cbDistAdmins.Checked && !cbSiteAdmins.Checked)
                            {
                                sMessage[nMessageCount] = xcAdminResources.AtLeastOneDist;
                                nMessageCount = nMessageCount + 1;
                                bGood = false;
                            }
                        }
                    }
                }

                // not less than 1 email
                if (ParentActionMode == "Alert" && sJobCode == "ALERT" && bUsersWithNoEmailSelected)
                {
                    // For alerts, any picker text without a usable address is an error, even when
                    // another target exists.
                    sMessage[nMessageCount] = xcAdminResources.UsersWithNoEmailSelected;
                    nMessageCount = nMessageCount + 1;
                    bGood = false;
                }

                // For reports, the same condition is an error only when neither administrator
                // option is checked and the picker is not empty.
                if (ParentActionMode == "Report" && !cbDistAdmins.Checked && !cbSiteAdmins.Checked && bUsersWithNoEmailSelected
                    && !string.IsNullOrEmpty(pplEditorText))
                {
                    sMessage[nMessageCount] = xcAdminResources.UsersWithNoEmailSelected;
                    nMessageCount = nMessageCount + 1;
                    bGood = false;
                }
            }

            // No message is shown here; the callers display sMessage when this returns false.
            return bGood;
        }
        #endregion

        #region Button/Control Click Events
        /// <summary>
        /// Schedule Other goes through the deletion-job path, which raises getParmsXML2. Its result
        /// is ignored and AfterSave is not raised.
        /// </summary>
        protected void scheduleOther_Click(Object sender, EventArgs e)
        {
            PopulateScheduleObject(true, true);
        }

        /// <summary>
        /// Only a successful save raises AfterSave, so a host in a popup closes it only after the
        /// job was stored.
        /// </summary>
        protected void add_Click(Object sender, EventArgs e)
        {
            if (PopulateScheduleObject(true))
            {
                if (AfterSave != null)
                {
                    AfterSave(sender, e);
                }
            }
        }
        #endregion

        #region Populate Schedule object based on Paramter and Action type paramters
        /// <summary>
        ///  Overload for PopulateScheduleObject method
        /// </summary>
        /// <param name="AddMode"></param>
        public bool PopulateScheduleObject(bool AddMode)
        {
            // Same as the two-argument form with isDeleteJob false, so getParmsXML is raised.
            return PopulateScheduleObject(AddMode, false);
        }


        /// <summary>
        ///     Method to validate and Passing parameters been set from UI.
        /// </summary>
        /// <param name="AddMode">Field to enable Add mode</param>
        /// <param name="isDeleteJob">Field to check if it is Delete Job</param>
        /// <returns></returns>        
        public bool PopulateScheduleObject(bool AddMode, bool isDeleteJob)
        {
            // re-initialize the messages on every call, so old error messages do not confuse
            Array.Clear(sMessage, 0,19);

            // The null-conditional cast lets the method run under any master; only the sandbox
            // flag and the selection fallback need it.
            var xcMaster = this.Page.Master as xcAdminActions;
            bool bAllUCIsGood = true;

            // get parameters from their respective user controls
            xcAdmin.Logic.scheduleEventArgs eArgs = new xcAdmin.Logic.scheduleEventArgs();
            // Every handler shares one scheduleEventArgs, and its isGood is ANDed in after each
            // call, so one failing control makes the whole save fail. Handlers get a null sender.
            if (!isDeleteJob)
            {
                foreach (Delegate d in getParmsXML.GetInvocationList())
                {// invokes the parameters.ascx.cs which stores the prop and returns the string.
                    d.DynamicInvoke(null, eArgs);
                    bAllUCIsGood = bAllUCIsGood && eArgs.isGood;
                }
            }
            else
            {
                foreach (Delegate d in getParmsXML2.GetInvocationList())
                {// invokes the parameters.ascx.cs which stores the prop and returns the string.
                    d.DynamicInvoke(null, eArgs);
                    bAllUCIsGood = bAllUCIsGood && eArgs.isGood;
                }
            }

            // Recipients are rebuilt only when a new row or template is being produced and the
            // email section is visible, which it is not for SPLIST output.
            if (AddMode || isInSaveParametersMode)
            {
                // Report Models and Alert Models do not have the Distribution User Control
                //    Some action types use this control
                if (phDistEmailInfo.Visible)
                {
                    ProcessPeoplePicker();
                }
            }

            // A message placed in slot 0 by a parameter control or the picker also counts as a
            // failure, even when every isGood was true.
            if (sMessage.Length>0 && !string.IsNullOrEmpty(sMessage[0]))
            {
                bAllUCIsGood = false;
            }

            // get parameters from the form
            if (bAllUCIsGood)
            {
                // A call that neither adds nor saves parameters skips ValidateForm and only sets
                // the XML, scope, code and type fields. ValidateForm runs only when one of those
                // modes is active.
                if ((!AddMode && !isInSaveParametersMode) || ValidateForm())
                {
                    // Change the selection context if applicable in Save-Parameters mode
                    List<galsaRio.Logic.PTTreeNode> selectionL = null;
                    // In save-parameters mode with no selection XML yet, the master's current
                    // selection is used.
                    if (isInSaveParametersMode && string.IsNullOrEmpty(selectionXML))
                    {
                        // This would occur on the scenario that xcSelect.aspx 
                        // is retrieved from Remote Connect and the 'OK' is selected later.
                        // The previous Selection data live in Session cache
                        selectionL = xcMaster.SelectionList;
                    }
                    else
                    {
                        selectionL = xcSchedule.DeserializeSelection(selectionXML);
                    }

                    // A new multi-farm selection is refused outright unless this is a report. A
                    // report is refused too if filtering the selection for this job code drops any
                    // node: 3 nodes filtered down to 2 fails.
                    if (AddMode && SPAccessC.IsMultiFarmOperation(selectionL))
                    {
                        if (ParentActionMode != "Report")
                        {
                            ((xcPageProto) Page).AlertMsgs.Add(xcAdminResources.NoMultiFarmSelection);
                            DisplayErrorMessages();
                            return false;
                        }

                        var selectionL4Op = SelectionCommon.FilterSelection4Operation(selectionL,sJobCode);
                        if (selectionL.Count > selectionL4Op.Count)
                        {
                            ((xcPageProto)Page).AlertMsgs.Add(xcAdminResources.NOVALIDSELECTION);
                            DisplayErrorMessages();
                            return false;
                        }

                    }

                    scheduleData.sParmXml = parmXML;
                    scheduleData.sJobScopeXml = selectionXML;
                    // select job code in page property field or default
                    scheduleData.sJobCode = sJobCode;
                    scheduleData.sJobType = ParentActionMode;

                    // Sandbox runs are recorded on the contract; InsertSchedule turns that into a
                    // "Sandbox"-prefixed job type.
                    if (xcMaster != null)
                    {
                        scheduleData.IsSandboxJob = xcMaster.CheckBoxRunSandInbox.Checked;
                    }

                    // Insert mode or Scheduleation Parameter mode
                    if (AddMode || isInSaveParametersMode)
                    {
                        // Fill rest of schedule object
                        FillScheduleObjectsFromUI();
                        // A new job first runs at its start time. Its status is "Pending" when
                        // active and "Inactive" otherwise.
                        scheduleData.dtNextRun = scheduleData.dtSchedStart;
                        scheduleData.sScheduleStatus = "Pending";

                        // INSERT
                        int nRecurring = 0;
                        // The booleans are turned into 0 or 1 for the database parameters.
                        // nParentId stays 0, so a new job never has a parent.
                        int nActive = 0;
                        int nIncludeStamp = 0;
                        int nDistToAdmins = 0;
                        int nDistToSiteAdmins = 0;
                        int nRunByHierarchy = 0;
                        int nParentId = 0;
                        int nUseListVersioning = 0;

                        if (scheduleData.Active)
                        {
                            nActive = 1;
                        }
                        else
                        {
                            scheduleData.sScheduleStatus = "Inactive";
                        }

                        if (scheduleData.bIncludeStamp)
                        {
                            nIncludeStamp = 1;
                        }

                        if (scheduleData.bUseListVersioning)
                        {
                            nUseListVersioning = 1;
                        }

                        if (scheduleData.Recurring && bAllowRecurring)
                        {
                            nRecurring = 1;
                        }

                        if (cbByHierarchy.Checked)
                        {
                            nRunByHierarchy = 1;
                        }

                        if (cbDistAdmins.Checked)
                        {
                            nDistToAdmins = 1;
                        }

                        if (cbSiteAdmins.Checked)
                        {
                            nDistToSiteAdmins = 1;
                        }

                        // The Schedule should be pointed at the current farm
                        scheduleData.sFarmGuid = SPAccessC.GetFarmId().ToString();


                        // INSERT CORE
                        if (AddMode)
                        {
                                    // Only Add mode writes to the database. In save-parameters
                                    // mode the filled contract itself is the result.
                                    InsertSchedule(
                                        nRecurring, nActive, nIncludeStamp, nDistToAdmins, nDistToSiteAdmins,
                                        nRunByHierarchy, nParentId, nUseListVersioning);
                        }

                        // Serializes the distribution into scheduleData.Distribution so the
                        // contract carries it. GetTemplateContract reads this back when the
                        // template is opened again.
                        if (isInSaveParametersMode)
                        {
                            // To prepare the object to be returned
                            var distributionStr = galsaRio.Logic.CoreCommon.SerializeObjectToXML(distributionData, typeof(xcJobDistributionData));
                            scheduleData.Distribution = distributionStr;
                        }
                    }
                    // True also covers calls that only set fields and wrote nothing.
                    return true;
                }
            }

            // If we get here, then there was a problem with a ascx send back false so the error messages are not cleared
            // and we don't go any further. Errors will already be loaded into sMessage.

            DisplayErrorMessages();
            // Reached when a parameter control, the picker or ValidateForm failed; sMessage still
            // holds their messages.
            return false;
        }
        #endregion

        #region Populate Processing - Update/Insert
        /// <summary>
        /// Shows sMessage only when the page has no alert messages queued. The multi-farm branches
        /// put their text there, so nothing more is shown for them. An empty slot 0 is filled with
        /// the generic parameter error.
        /// </summary>
        private void DisplayErrorMessages()
        {
            // If we've got error messages, notify the user, otherwise continue
            if (((xcPageProto)Page).AlertMsgs.Count == 0)
            {
                // the memorymethod was used to return an empty string for this 
                // message to pass it through the XML strings and to the pageproto
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }
                MenuCommon.DisplayMessages(sMessage, btnAdd, updButtons, btnAdd);
                return; // skip out of this method
            }
        }

        /// <summary>
        /// Builds the named parameters for the schedule row from scheduleData plus the 0/1 flags,
        /// inserts the row, then inserts one distribution record under the returned job id.
        /// </summary>
        private void InsertSchedule(int nRecurring, int nActive, int nIncludeStamp, int nDistToAdmins,
                                    int nDistToSiteAdmins, int nRunByHierarchy, int parentJobId, int nUseListVersioning)
        {
            Dictionary<string, object> cmdparam = new Dictionary<string, object>();
            cmdparam.Add("@Parms", scheduleData.sParmXml);
            cmdparam.Add("@JobScope", scheduleData.sJobScopeXml);
            // A sandbox job's type gets a prefix: "Report" is stored as "SandboxReport".
            string sJobType =  (scheduleData.IsSandboxJob) ? "Sandbox"+ scheduleData.sJobType : scheduleData.sJobType;

            cmdparam.Add("@JobType", sJobType);
            cmdparam.Add("@JobCode", scheduleData.sJobCode);
            cmdparam.Add("@ReportFormat", scheduleData.sReportFormat);
            cmdparam.Add("@JobName", scheduleData.sJobName);
            cmdparam.Add("@Recurring", nRecurring);
            cmdparam.Add("@Active", nActive);
            cmdparam.Add("@TypeInterval", scheduleData.sIntervalType);
            cmdparam.Add("@OutputFileName", scheduleData.sOutputFileName);
            cmdparam.Add("@Interval", scheduleData.nInterval);
            cmdparam.Add("@StartScheduleDt", scheduleData.dtSchedStart);
            cmdparam.Add("@EndScheduleDt", scheduleData.dtSchedEnd);
            cmdparam.Add("@NextRunDt", scheduleData.dtNextRun);
            cmdparam.Add("@ScheduleJobText", scheduleData.sScheduleJobText);
            cmdparam.Add("@ScheduleStatus", scheduleData.sScheduleStatus);
            cmdparam.Add("@DistToAdmins", nDistToAdmins);
            cmdparam.Add("@DistToSiteCollAdmins", nDistToSiteAdmins);
            cmdparam.Add("@RunByHierarchy", nRunByHierarchy);
            cmdparam.Add("@ParentJobId",parentJobId);
            cmdparam.Add("@UserId", scheduleData.nUserId);
            cmdparam.Add("@IncludeDateTimeStamp", nIncludeStamp);
            cmdparam.Add("@UseListVersioning", nUseListVersioning);



            // Stores the new id on the contract, because the distribution insert and later updates
            // and deletes refer to it.
            scheduleData.nScheduledJobId = CommonC.InsertScheduleRow(cmdparam);

            // Insert Distribution Data 
            distributionData.sDistType = "Both"; // In this case, Both refers to both files both file and Link.In the Publication it is a bit different (file, file zip or link)
            // The single distribution record always gets sequence 1, type "Both" and the subject
            // from the form.
            distributionData.nSequence = 1;
            distributionData.sEmailSubjectLine = txtSubject.Text;

            CommonC.insertJobDistribution(scheduleData.nScheduledJobId, distributionData);

            // nJobId is synced so that Delete and History act on the new row.
            nJobId = scheduleData.nScheduledJobId;

            // Go into update mode after a successful insert
            if (!IsModal)
            {
                // Outside a popup the form turns into an editor for the row it just created:
                // Update and Delete appear, Add is disabled, and the added message is shown.
                this.FormMaintMode = "Update";
                btnUpdate.Visible = true;
                btnAdd.Enabled = false;
                btnUpdate.Enabled = true;
                btnDelete.Enabled = true;
                btnDelete.Visible = true;
                MenuCommon.ShowMessage(btnAdd, "", xcAdminResources.AddedMessage, updButtons);
            }
        }

        #endregion

        #region Update Events

        /// <summary>
        /// Saves changes to an existing job. It always raises getParmsXML with the real sender,
        /// rebuilds recipients and runs ValidateForm, then adjusts status and next run before
        /// writing the schedule and its distribution list.
        /// </summary>
        protected void update_Click(Object sender, EventArgs e)
        {
            // re-initialize the messages on every call, so old error messages do not confuse
            Array.Clear(sMessage, 0, 19);
            // Starts true and is ANDed with each handler's isGood, so one failing parameter
            // control blocks the update.
            bool bGood = true;

            // get parameters from their user controls
            xcAdmin.Logic.scheduleEventArgs eArgs = new xcAdmin.Logic.scheduleEventArgs();
            foreach (Delegate d in getParmsXML.GetInvocationList())
            {// invokes the parameters.ascx.cs which stores the prop and returns the string.
                d.DynamicInvoke(sender, eArgs);
                if (eArgs != null)
                {
                    bGood &= eArgs.isGood;
                }
            }

            // Process the People Picker
            ProcessPeoplePicker();

            // If everything is ok continue
            if (ValidateForm() && bGood)
            {
                // An update also moves the job to the current farm and takes the latest parameter
                // and scope XML.
                scheduleData.sFarmGuid = SPAccessC.GetFarmId().ToString();
                scheduleData.sParmXml = parmXML;
                scheduleData.sJobScopeXml = selectionXML;
                // in some cases, e.g. Duplicate op, in which its original code might have been defined 
                // in case of populating the scheduleData in an earlier adding op.
                // Therefore, we should set the job code in case of Update,
                if (!string.IsNullOrEmpty(sJobCode) && scheduleData.sJobCode != sJobCode)
                {
                    // A non-empty page job code replaces the stored one when they differ.
                    scheduleData.sJobCode = sJobCode;
                }

                bStartDateChange = false;
                // ValidateForm has already refused a null start date, so the picker has a value
                // here. Comparing with the stored start tells whether the next run has to move.
                if (scheduleData.dtSchedStart != dtStart.SelectedDate.Value)
                {
                    bStartDateChange = true;
                }

                // The old Active flag is captured before FillScheduleObjectsFromUI overwrites it,
                // because the reactivation rule below needs both values.
                bool bOldActive = scheduleData.Active;
                FillScheduleObjectsFromUI();

                // Deactivated jobs become "Retired" when their end date has passed and "Inactive"
                // otherwise. Reactivated jobs in either state go back to "Pending", and any other
                // status is left unchanged.
                if (!scheduleData.Active)
                {
                    if (scheduleData.dtSchedEnd < DateTime.Now)
                    {
                        scheduleData.sScheduleStatus = "Retired";
                    }
                    else
                    {
                        scheduleData.sScheduleStatus = "Inactive";
                    }
                }

                if (scheduleData.Active)
                {
                    if (scheduleData.sScheduleStatus == "Inactive" ||
                        scheduleData.sScheduleStatus == "Retired")
                    {
                        scheduleData.sScheduleStatus = "Pending";
                    }
                }

                // A new start date sets the next run to that start if it is in the future, or to
                // now otherwise. At 12:00, a start of 14:00 runs at 14:00 and a start of 08:00
                // runs at 12:00.
                if (bStartDateChange || (!bStartDateChange && !bOldActive && scheduleData.Active))
                {
                    if (scheduleData.dtSchedStart >= DateTime.Now)
                    {
                        scheduleData.dtNextRun = scheduleData.dtSchedStart;
                    }
                    else
                    {
                        scheduleData.dtNextRun = DateTime.Now;
                    }
                }

                // if we are turning the schedule from inactive to acive and the start up date has not been
                // changed we will run it "now" so it gets reset in the timer,
                // base the new next run date has to be the same as when the user last saved off the old date.
                if (!bStartDateChange && !bOldActive && scheduleData.Active)
                {
                    // Reactivation without a start change runs the job now. A past start moves to
                    // now, and an end before the start is pushed to one hour after it. This
                    // overrides the next run that the rule above set for the same case.
                    scheduleData.dtNextRun = DateTime.Now;

                    if (scheduleData.dtSchedStart < DateTime.Now)
                    {
                        scheduleData.dtSchedStart = scheduleData.dtNextRun;
                    }
                    if (scheduleData.dtSchedEnd < scheduleData.dtSchedStart)
                    {
                        scheduleData.dtSchedEnd = scheduleData.dtSchedStart.AddHours(1);
                    }
                }



                // The schedule row is written first, then every record in
                // distributionDataCollection, whose slot 0 is the edited distributionData.
                CommonC.updateJobSchedule(scheduleData.nScheduledJobId, scheduleData);

                CommonC.updateJobDistribution(scheduleData.nScheduledJobId, distributionDataCollection);

                MenuCommon.ShowMessage(btnUpdate, "", xcAdminResources.UpdateComplete, updButtons);
            }
            else
            {
                // Failed validation shows sMessage, using the generic error when a handler failed
                // without a message.
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }
                MenuCommon.DisplayMessages(sMessage, btnAdd, updButtons, btnAdd);
            }
        }
        /// <summary>
        /// Copies every form field into scheduleData and distributionData, then puts
        /// distributionData into slot 0 of the collection. Both date pickers must have values when
        /// it runs.
        /// </summary>
        private void FillScheduleObjectsFromUI()
        {
            scheduleData.dtSchedEnd = dtEnd.SelectedDate.Value;
            scheduleData.dtSchedStart = dtStart.SelectedDate.Value;
            scheduleData.sIntervalType = ddIntervalType.SelectedValue;

            // Error schedule: "Index was outside the bounds of the array" 
            if (txtInterval.Text == null)
            {
                scheduleData.nInterval = 1; // default is '1'
            }
            else
            {
                // The interval is parsed directly, so its text must be an integer even when
                // Recurring is off; the form's "0" default meets that.
                scheduleData.nInterval = int.Parse(txtInterval.Text);
            }

            scheduleData.sJobName = txtJobName.Text;
            scheduleData.sScheduleJobText = txtJobDescription.Text;
            if (cbActive.Checked)
            {
                scheduleData.Active = true;
            }
            else
            {
                scheduleData.Active = false;
            }

            if (cbInclude.Checked)
            {
                scheduleData.bIncludeStamp = true;
            }
            else
            {
                scheduleData.bIncludeStamp = false;
            }

            if (cbRecurring.Checked)
            {
                scheduleData.Recurring = true;
            }
            else
            {
                scheduleData.Recurring = false;
            }

            if (cbDistAdmins.Checked)
            {
                scheduleData.distToAdmins = true;
            }
            else
            {
                scheduleData.distToAdmins = false;
            }

            if (cbSiteAdmins.Checked)
            {
                scheduleData.distToSiteAdmins = true;
            }
            else
            {
                scheduleData.distToSiteAdmins = false;
            }

            if (cbByHierarchy.Checked)
            {
                scheduleData.runByHierarchy = true;
            }
            else
            {
                scheduleData.runByHierarchy = false;
            }

            if (cbKeepVersion.Checked)
            {
                scheduleData.bUseListVersioning = true;
            }
            else
            {
                scheduleData.bUseListVersioning = false;
            }

            // added parentJobId so we can update it.
            scheduleData.parentJobId = 0;
            // Format and file name are copied even for non-report jobs, whose controls are hidden.
            scheduleData.sReportFormat = ddReportFormat.SelectedValue;
            scheduleData.sOutputFileName = txtFileName.Text;

            // Handle Job Distributions Here
            // We only need to update the first record in the Collection of Distribution Objects
            distributionData.sEmailSubjectLine = txtSubject.Text;
            // Only the first distribution is edited here; ProcessPeoplePicker has already filled
            // its sEmailTo.
            distributionData.sEmailMessageText = txtEmailMessage.Text;
            distributionData.nSequence = 1;
            // severs as the Server URL, not site coll url
            distributionData.sFarmUrl = FarmUrl;
            distributionData.sListGuid = ListGuid;
            distributionData.sSiteGuid = SiteGuid;
            distributionData.sWebGuid = WebGuid;
            distributionData.sFolderUrl = txtLibraryList.Text;

            // This may be a refactoring opportunity, Distribution Object is populated in the ProcessPeoplePicker routine
            // So to avoid two calls to that routine just add the list collector after all the calls are completed
            if (distributionDataCollection.Count == 0)
            {
                // An empty collection gains the record. Otherwise the record replaces slot 0,
                // which keeps any later records.
                distributionDataCollection.Add(distributionData);
            }
            else
            {
                distributionDataCollection[0] = distributionData;
            }
        }
        #endregion
        #region Helper Functions


        /// <summary>
        /// Works out the browse page URL. farmURL gets the incoming destUrl before it is replaced.
        /// The base comes from the farm dropdown when shown, or else from the current site, and
        /// errorFound is set when it does not start with "http".
        /// </summary>
        private void GetDestinationBelvovanUrl(ref string destUrl, ref bool errorFound, ref string farmURL)
        {
            farmURL = destUrl;

            if (ddFarmsDes.Visible)
            {
                destUrl = ddFarmsDes.SelectedValue.ToLower().Trim().TrimEnd('/');
            }
            else
            {
                var web = SPAccessA.GetCurrentSite();
                destUrl = web.Url.ToLower().Trim().TrimEnd('/');
            }
            if (!destUrl.StartsWith("http"))
            {
                errorFound = true;
            }
            // The URL is built even on error, but the caller launches nothing when errorFound is
            // set; a message is shown at the browse button instead.
            destUrl = string.Format("{0}{1}xcBrowse.aspx",destUrl, CoreCommon.FSLayoutsBelvovan());

            if (errorFound)
            {
                ShowMessageToUser(xcAdminResources.URLisnotvalid, xcBrowseDes, null, xcBrowseDes);
            }
        }

        /// <summary>
        /// Builds distributionData.sEmailTo from the picker. Resolved entities come first, skipping
        /// repeated logins. The picker text left after removing each entity's description and login
        /// is then scanned for typed-in addresses that were not already added.
        /// </summary>
        private void ProcessPeoplePicker()
        {
            // The flag and the address list are reset on each call, so they describe only the
            // current picker contents.
            bUsersWithNoEmailSelected = false;
            distributionData.sEmailTo = string.Empty;

            // Use this Dictionary object to keep track of unique logins we pass to the Distribution Object, and we don't
            // want to duplicate Emails either.
            var sUsedLogins = new Dictionary<string, string>();

            // User Picker Updates happen as Postback on this Page instead of with each control event(firstrev)
            pplEditorText = pckSendToList.pplEditor.GetUsers(false);

            // The picker may return null; an empty string keeps the Replace and Split calls below
            // working.
            if (pplEditorText == null)
            {
                pplEditorText = string.Empty;
            }

            // We are looping through all of the display names returned to make sure we don't get their email address 
            // incorrectly from sPP if it is a user with the same first and last name or a group where they are assuming
            // can have multiple emails
            List<CPUserEntity> alUI = pckSendToList.pplEditor.GetCPEntities(false, false);

            int nCounter = 0;
            foreach (CPUserEntity u in alUI)
            {
                // The first entity with an email starts the list. Entities without one are skipped
                // and not recorded. Later entities are added only if their login is new.
                if (nCounter == 0)
                {
                    if (!string.IsNullOrEmpty(u.Email))
                    {
                        // check for duplicates
                        distributionData.sEmailTo = u.Email;
                        nCounter++;
                        sUsedLogins.Add(u.Login, u.Email.ToLower().Trim());
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(u.Email) && !sUsedLogins.ContainsKey(u.Login))
                    {
                        distributionData.sEmailTo = string.Format("{0},{1}", distributionData.sEmailTo, u.Email);
                        nCounter++;
                        sUsedLogins.Add(u.Login, u.Email.ToLower().Trim());
                    }
                }

                // Requirement changed to allow none AD/LDAP users to appear in the people picker to be emailed
                // If we filter out on the email they just get lost in the picker and are not emailed
                // if set to null we get a exception
                if (u.Description != null)
                {
                    pplEditorText = pplEditorText.Replace(u.Description + ";", string.Empty);
                    pplEditorText = pplEditorText.Replace(u.Description, string.Empty);
                }

                // People Picker is showing all users login ids as the mail
                pplEditorText = pplEditorText.Replace(u.Login + ";", string.Empty);
                // Resolved logins are removed even when they had no email, so their names do not
                // count as typed-in text.
                pplEditorText = pplEditorText.Replace(u.Login, string.Empty);
            }

            // Finally whatever we have left we can get our Emails from
            // anything left in pplEditorText shold be free form typed in emails, or validated emails like GroupEmail
            // so we will add them to the Email To too.
            string sComNoUser = "";
            // Semicolons and commas both separate entries. Each entry is lowercased and trimmed,
            // and the recorded emails were lowercased too, so a typed-in repeat of a resolved
            // address matches whatever its case.
            pplEditorText = pplEditorText.Replace(";", ",");
            var entities = new List<string>(pplEditorText.Split(','));
         
            foreach (var entity in System.Linq.Enumerable.Select(entities, x => x.ToLower().Trim()))
            {
                if (!string.IsNullOrEmpty(entity) && !sUsedLogins.ContainsValue(entity) && CPReportsCommon.isEmailOkay(entity))
                {
                    if (string.IsNullOrEmpty(sComNoUser))
                    {
                        sComNoUser = entity;
                        nCounter++;
                    }
                    else
                    {
                        sComNoUser = string.Format("{0},{1}", sComNoUser, entity);
                        nCounter++;
                    }
                }
            }

            // Typed-in addresses are appended after the resolved ones, joined by a comma.
            if (!string.IsNullOrEmpty(sComNoUser))
            {
                if (string.IsNullOrEmpty(distributionData.sEmailTo))
                {
                    distributionData.sEmailTo = sComNoUser;
                }
                else
                {
                    distributionData.sEmailTo = string.Format("{0},{1}", distributionData.sEmailTo, sComNoUser);
                }
            }

            // People Picker processing complete
            if (nCounter == 0 && !string.IsNullOrEmpty(pplEditorText))
            {
                // Set only when no address was collected at all and some text is still left after
                // removing the resolved entries.
                bUsersWithNoEmailSelected = true;
            }
        }
        #endregion
        #region Populate Processing - Delete
        /// <summary>
        /// Removes the job's distribution records before the job row, then resets the form to an
        /// empty insert.
        /// </summary>
        protected void delete_Click(Object sender, EventArgs e)
        {
            CommonC.deleteJobDistributionByJob(nJobId, true);
            CommonC.deleteScheduledJobById(nJobId);
            initControlsAndObjects();

            MenuCommon.ShowMessage(btnDelete, "", xcAdminResources.DeletedMessage, updSched);
        }
        #endregion

        #region History and Cancel Events

        protected void history_Click(Object sender, EventArgs e)
        {
            xcAdminActions xcMaster = (xcAdminActions) Page.Master;
            // Opens the job history report for this job. The job name and start date are placed in
            // the query string, and the end date is today.
            string sURI = "xcTelerikReportVwr.aspx";
            string history = string.Format("{0}?REPORT=xcrJobHistory&SessionId={1}&ScheduledJobId={2}&JobName={3}&DASHBOARD=true&NOMS=True&StartDate={4}&EndDate={5}",
                sURI, SessionId, nJobId.ToString(), scheduleData.sJobName, scheduleData.dtSchedStart.ToShortDateString(), DateTime.Now.ToLongDateString());
            // The current selection travels with the report URL before the master shows it.
            history = MenuCommon.PassObjectInURL(selectionList, history);
            xcMaster.ToggleReport(history, true);
        }

        protected void cancel_Click(Object sender, EventArgs e)
        {
            if (AfterCancel != null)
            {
                AfterCancel(sender, e);
            }
        }
        #endregion

        #region Destination URL/Url Click Events
        /// <summary>
        /// The library GUIDs belong to the previous farm, so a farm change clears the chosen
        /// destination.
        /// </summary>
        protected void ddFarmsDes_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Change in farm context, clear folder list and distribution
            clearDist();
        }
        protected void xcBrowseDes_Click(object sender, EventArgs e)
        {
            bGettingList = true;
            // A new cache key for each browse; "N"-style text with 32 hex digits, after the four
            // hyphens are removed from the 36-character GUID string.
            hdCacheID.Value = Guid.NewGuid().ToString().Replace("-", "");
            cacheID = hdCacheID.Value;
            hdCacheUpdated.Value = "false";
            bGettingList = true;

            // "distsite" asks for a SharePoint List destination site and "schl" for a library; the
            // choice follows the visibility of the destination label.
            string destinationType = lblDestinationSite.Visible ? "distsite" : "schl";
            string launchScript = "ScheduleBrowse('@url?Action=@action&SSURL=@ssurl&CID=@cid&FarmID=@farmid&farmURL=@farmurl');";
            string farmURL = string.Empty;

            // The home farm URL is passed as SSURL and, through GetDestinationBelvovanUrl, as
            // farmURL.
            string destUrl = CoreCommon.GetHomeFarmUrl();

            // The home farm URL is kept for SSURL before GetDestinationBelvovanUrl replaces
            // destUrl with the browse page URL.
            string homeUrl = destUrl; // in the scenario where no fram can be found

            bool errorFound = false;
            GetDestinationBelvovanUrl(ref destUrl, ref errorFound, ref farmURL);

            if (!errorFound)
            {
                xcAdminActions xcMaster = (xcAdminActions) Page.Master;
                // The master timer's state is saved first, then the timer is set to 3000 ms so
                // CheckCacheUpdated picks up the browse result quickly.
                savedTimerStatus = xcMaster.TimerMaster.Enabled;
                savedInterval = xcMaster.TimerMaster.Interval;
                xcMaster.TimerMaster.Interval = 3000;
                xcMaster.runBrowseTimer = true;

                // Fills the placeholders in the script template. Each placeholder text appears
                // only once and none contains another, so the order of the replacements does not
                // change the result.
                string instruction = launchScript
                    .Replace("@url", destUrl)
                    .Replace("@action", destinationType)
                    .Replace("@ssurl", homeUrl)
                    .Replace("@cid", cacheID)
                    .Replace("@farmid", SPAccessC.GetFarmId().ToString())
                    .Replace("@farmurl", farmURL);

                // ReSharper disable RedundantTypeArgumentsOfMethod
                ScriptManager.RegisterStartupScript(btnAdd, typeof(xcButton), "alertScript1", instruction, true);
                // ReSharper restore RedundantTypeArgumentsOfMethod

                updButtons.Update();
            }
        }

        /// <summary>
        /// Clears the destination library like clearDist but does not refresh the distribution
        /// panel.
        /// </summary>
        protected void btnClearList_Click(object sender, EventArgs e)
        {
            hdWebGuid.Value = "";
            hdSiteGuid.Value = "";
            hdListGuid.Value = "";
            WebGuid = "";
            SiteGuid = "";
            ListGuid = "";
            txtLibraryList.Text = "";
            FarmUrl = "";
        }

        /// <summary>
        /// Reset distribution settings
        /// </summary>
        public void clearDist()
        {
            // Empties both the hidden fields and the ViewState copies, so neither a postback nor
            // FillScheduleObjectsFromUI keeps the old library.
            hdWebGuid.Value = "";
            hdSiteGuid.Value = "";
            hdListGuid.Value = "";
            WebGuid = "";
            SiteGuid = "";
            ListGuid = "";
            txtLibraryList.Text = "";
            FarmUrl = "";
            updDistribDetails.Update();
        }
        #endregion

        #region Initializing Controls
        /// <summary>
        /// The parameter shadows the nJobId property. It loads the job, its parameter XML and all
        /// distributions; distributionData is replaced only when at least one distribution exists.
        /// </summary>
        protected void GetSchedAndDist(int nJobId)
        {
            scheduleData = CommonC.GetJobScheduleById(nJobId);
            parmXML = scheduleData.sParmXml;
            distributionDataCollection = CommonC.GetJobDistributionById(nJobId);
            if (distributionDataCollection.Count > 0)
            {
                distributionData = distributionDataCollection[0];
            }
        }

        /// <summary>
        /// Populate Controls from Cache(for policy rule Template data), xcJobDataContract object,
        /// and Jobs object
        /// </summary>
        /// <param name="dcKey">key to be used for session cache: policy template</param>
        /// <param name="policyId">govern policy id: policy template</param>
        /// <returns></returns>
        protected bool GetTemplateContract(string dcKey, int policyId)
        {
            // Loads a policy template into scheduleData and returns whether one was found. Policy
            // id -2 reads serialized XML from the cache under elevated privileges; other ids ask
            // GovernancePolicy for the rule unless the key is "-1", which loads nothing.
            var bPopulated = false;

            // Component Store Policy Template 
            // In this case, this will be a xcJobDataContract object
            object oCache = null;
            xcJobDataContract tempDoc = null;

            if (policyId == -2)
            {
                // Although CS should not be the case that goes here

                xcSecurity.RunWithElevatedPrivileges(()=>  
                {
                    oCache = xcCache.getStoredCacheObject(dcKey, false);
                });

                if (oCache != null)
                {
                    tempDoc = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDataContract>(oCache.ToString());
                }

            }
            else
            {
                if (dcKey != "-1") // "-1" indicates a generic schedule
                {
                    // retrieve from Ajax cache by cache key
                    tempDoc = GovernancePolicy.GetPolicyRule(policyId.ToString(), dcKey, SessionId);
                }
            }

            if (tempDoc != null)
            {
                scheduleData = tempDoc;
                // Without a serialized distribution, distributionData and the collection keep
                // whatever they already held.
                if (!string.IsNullOrEmpty(tempDoc.Distribution))
                {
                    distributionData = galsaRio.Logic.CoreCommon.DeserializeXMLToObject<xcJobDistributionData>(tempDoc.Distribution);
                    distributionDataCollection = new List<xcJobDistributionData> {distributionData};
                }

                parmXML = scheduleData.sParmXml;
                // Unset dates, left at DateTime.MinValue, become now and now plus one hour, so the
                // pickers and FillScheduleObjectsFromUI have a real window.
                if (scheduleData.dtSchedStart == DateTime.MinValue)
                {
                    scheduleData.dtSchedStart = DateTime.Now;
                }

                if (scheduleData.dtSchedEnd == DateTime.MinValue)
                {
                    scheduleData.dtSchedEnd = DateTime.Now.AddHours(1);
                }

                bPopulated = true;
            }
            return bPopulated;
        }

        /// <summary>
        /// Copies the contract and its first distribution into the controls. The report format then
        /// decides between library output (SPLIST) and email distribution, which sections are
        /// visible, and which distribution fields are restored.
        /// </summary>
        protected void fillControlsFromObjects(xcJobDataContract j, List<xcJobDistributionData> jobDistData)
        {
            txtJobName.Text = j.sJobName;
            txtFileName.Text = j.sOutputFileName;
            txtJobDescription.Text = j.sScheduleJobText;
            if (j.Active)
            {
                cbActive.Checked = true;
            }
            else
            {
                cbActive.Checked = false;
            }

            if (j.bIncludeStamp)
            {
                cbInclude.Checked = true;
            }
            else
            {
                cbInclude.Checked = false;
            }
            if (j.Recurring)
            {
                cbRecurring.Checked = true;
            }
            else
            {
                cbRecurring.Checked = false;
            }
            if (j.distToAdmins)
            {
                cbDistAdmins.Checked = true;
            }
            else
            {
                cbDistAdmins.Checked = false;
            }
            if (j.distToSiteAdmins)
            {
                cbSiteAdmins.Checked = true;
            }
            else
            {
                cbSiteAdmins.Checked = false;
            }
            if (j.runByHierarchy)
            {
                cbByHierarchy.Checked = true;
            }
            else
            {
                cbByHierarchy.Checked = false;
            }

            if (j.bUseListVersioning)
            {
                cbKeepVersion.Checked = true;
            }
            else
            {
                cbKeepVersion.Checked = false;
            }
            dtStart.SelectedDate = j.dtSchedStart;
            dtEnd.SelectedDate = j.dtSchedEnd;
            // Lists are selected by stored value, so the interval codes and format codes must
            // match the values Page_Load added.
            ddIntervalType.SelectedValue = j.sIntervalType;
            ddReportFormat.SelectedValue = j.sReportFormat;
            txtInterval.Text = j.nInterval.ToString();

            if (ddReportFormat.SelectedValue == "SPLIST")
            {
                lblDestinationSite.Visible = true;
            }
            else
            {
                lblDestinationSite.Visible = false;
            }
            // Email sections are shown only when the output is not a SharePoint List, and Keep
            // Version only when it is.
            phDistEmailInfo.Visible = !lblDestinationSite.Visible;
            phEmailCheckBoxes.Visible = !lblDestinationSite.Visible;

            if (ddReportFormat.Visible)
            {
                lblLibraryList.Visible = !lblDestinationSite.Visible;
            }

            cbKeepVersion.Visible = lblDestinationSite.Visible;

            // Only the first distribution record is shown; later records are not reflected in the
            // form.
            if (jobDistData.Count > 0)
            {
                xcJobDistributionData jd = jobDistData[0];

                // A library destination restores the folder, site, web, list GUID and farm.
                if (ddReportFormat.SelectedValue == "SPLIST")
                {
                    txtLibraryList.Text = jd.sFolderUrl;
                    SiteGuid = jd.sSiteGuid;
                    WebGuid = jd.sWebGuid;
                    ListGuid = jd.sListGuid;
                    FarmUrl = jd.sFarmUrl;
                }
                else
                {
                    txtEmailMessage.Text = jd.sEmailMessageText;
                    txtSubject.Text = jd.sEmailSubjectLine;
                    if (!string.IsNullOrEmpty(jd.sEmailTo))
                    {
                        pckSendToList.pplEditor.SetCommaSeparatedAccounts(jd.sEmailTo);
                    }


                    // An email distribution with both a list and a site GUID also restores its
                    // library destination and selects the saved farm in the dropdown.
                    if (!string.IsNullOrEmpty(jd.sListGuid) && !string.IsNullOrEmpty(jd.sSiteGuid))
                    {
                        txtLibraryList.Text = jd.sFolderUrl;
                        FarmUrl = jd.sFarmUrl;
                        WebGuid = jd.sWebGuid;
                        ListGuid = jd.sListGuid;
                        SiteGuid = jd.sSiteGuid;
                        
                        //Iterate through the list to find the saved server and select it
                        RestoreFarmUI(FarmUrl);
                    }
                }
            }
        }

        private void RestoreFarmUI(string destFarmURL)
        {
            // Selects the first matching item and stops. When no item matches, the current
            // selection stays as it is.
            foreach (RadComboBoxItem radItem in ddFarmsDes.Items)
            {
                // Both sides drop their layouts suffix and trailing slash, so an item value ending
                // in the layouts path plus "xcmain.aspx" matches a saved URL ending in
                // "/_layouts/belvovan".
                if (radItem.Value.ToLower().Replace(CoreCommon.FSLayoutsBelvovan() + "xcmain.aspx", "").TrimEnd('/') ==
                    destFarmURL.ToLower().Replace("/_layouts/belvovan", "").TrimEnd('/'))
                {
                    radItem.Selected = true;
                    break; //We found the one we want, stop looking
                }
            }
        }

        /// <summary>
        /// Resets the form to an empty insert: a new contract, Insert mode, cleared fields and
        /// recipients, the current user's id, Add shown, edit buttons hidden, and a one-hour window
        /// from now. nJobId is not reset.
        /// </summary>
        public void initControlsAndObjects()
        {
            if (distributionDataCollection != null)
                distributionDataCollection.Clear();
            scheduleData = new xcJobDataContract();

            FormMaintMode = "Insert";
            txtJobName.Text = "";
            txtFileName.Text = "";
            pckSendToList.pplEditor.UpdateUsers(new List<galsaRio.Logic.CPUserEntity>());
            cbDistAdmins.Enabled = checkDistSettings();
            txtJobDescription.Text = "";
            string currUserName = "";
            // The user is looked up only when the page has a session id; otherwise the user id is
            // 0.
            if (!string.IsNullOrEmpty(SessionId))
            {
                currUserName = SPAccessC.GetUserName();
            }
            //need the user context (unless this is an unsecure call)
            if (string.IsNullOrEmpty(currUserName))
            {
                scheduleData.nUserId = 0;
            }
            else
            {
                scheduleData.nUserId = CommonC.GetUserId(currUserName);
            }

            // There are cases where we should  disable last job details, will do for Final Score Card
            // these are checked if they are empty for cases where the object needs to be populated from DB                        

            cbByHierarchy.Checked = false; 
            cbDistAdmins.Checked = false;
            cbSiteAdmins.Checked = false;
            cbInclude.Checked = false;
            cbActive.Checked = true;
            cbRecurring.Checked = false;
            btnAdd.Enabled = true;
            btnAdd.Visible = true;
            btnUpdate.Enabled = false;
            btnUpdate.Visible = false;
            btnDelete.Enabled = false;
            btnDelete.Visible = false;
            btnHistory.Enabled = false;
            btnHistory.Visible = false;
            dtStart.SelectedDate = DateTime.Now;
            dtEnd.SelectedDate = DateTime.Now.AddHours(1);
            dtStart.FocusedDate = DateTime.Today;
            dtEnd.FocusedDate = DateTime.Today;
            cbActive.Checked = true;
            txtInterval.Text = "0";
            ddIntervalType.SelectedValue = "HOURLY";
            ddReportFormat.SelectedValue = "PDF";
            
            txtEmailMessage.Text = "";
            txtSubject.Text = "";

            
        }

        /// <summary>
        /// True when the SiteAdminCriteria setting contains "1" or "3", or contains "2" while
        /// SiteAdminPermissionLevel is non-empty. For example, "1,3" gives true, "2" with no
        /// permission level gives false, and an empty setting gives false.
        /// </summary>
        private bool checkDistSettings()
        {
            bool bSiteCriteria = false;
            bool bWss20Site = false;
            bool bCustomCulture = false; //Do not have Culture lookups for all Archived Items
            bool bContentDb = false; // Cannot tell if assocd with a site(s)

            string sSiteAdminRole = galsaRio.Logic.CoreCommon.xc2string(galsaRio.Logic.CoreCommon.getAppSettings("SiteAdminPermissionLevel"));
            string sSiteCriteria = galsaRio.Logic.CoreCommon.xc2string(galsaRio.Logic.CoreCommon.getAppSettings("SiteAdminCriteria"));
            // Substring checks, so a setting like "12" matches both "1" and "2".
            if (sSiteCriteria.Contains("1"))
                bWss20Site = true;
            if (sSiteCriteria.Contains("2") && !string.IsNullOrEmpty(sSiteAdminRole))
                bCustomCulture = true;
            if (sSiteCriteria.Contains("3"))
                bContentDb = true;

            if (bWss20Site || bCustomCulture || bContentDb)
            {
                bSiteCriteria = true;
            }
            else
            {
                bSiteCriteria = false;
            }
            return bSiteCriteria;
        }
        #endregion

        #region Manual Schedule Validation and scope Processing
        /// <summary>
        /// A change of site URL clears the destination library, since its GUIDs belong to the old
        /// site.
        /// </summary>
        protected void txtURL_TextChanged(object sender, EventArgs e)
        {
            // Change in site context, clear folder list and distribution
            clearDist();
        }
        #endregion

        #region Report Format change
        /// <summary>
        /// SPLIST output hides the farm dropdown and clears the destination before a library is
        /// picked. Other formats show the farm dropdown and the email sections.
        /// </summary>
        protected void ddReportFormat_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {            
            // Show Site/Library URL(formerly SPList logic) or Distribution Email tables as appropriate
            if (ddReportFormat.SelectedValue == "SPLIST")
            {
                lblDestinationSite.Visible = true;
                xcLabelFarm.Visible = false;
                ddFarmsDes.Visible = false;
                clearDist();          
            }
            else
            { //--this should be enough for a postback (only has to work for admin.aspx)
                lblDestinationSite.Visible = false;
                xcLabelFarm.Visible = true;
                ddFarmsDes.Visible = true;
            }
            phDistEmailInfo.Visible = !lblDestinationSite.Visible;
            phEmailCheckBoxes.Visible = !lblDestinationSite.Visible;

            // take care for library url
            lblLibraryList.Visible = !lblDestinationSite.Visible;
            // Keep Version is only offered for SharePoint List output, the same rule
            // fillControlsFromObjects applies.
            cbKeepVersion.Visible = lblDestinationSite.Visible;

            updSched.Update();
        }
        #endregion

        #region Shared Template Events
        /// <summary>
        /// Shows a single message at the given control through MenuCommon.DisplayMessages.
        /// </summary>
        private void ShowMessageToUser(string message, WebControl displayControl, UpdatePanel updatePanel,
                                       WebControl focusControl)
        {
            MenuCommon.DisplayMessages(new string[] { message }, displayControl, updatePanel, focusControl);
        }
        #endregion
    }
}
