/*
 * Builds and runs parameter prompt pages for reports: it loads a report's definition, turns its
 * parameter list into label and control cells, checks what the user entered and hands the report
 * either to the viewer page or to an asynchronous job. On first load PostBackCommon takes the
 * report and file names and the tree scope from the query string. On every request it sets the
 * title and attaches the button, timer, schedule, selection and checkbox handlers. ProcessReport
 * fills rptObj with parameter definitions and values, renderTableControls lays them out, and
 * ValidateTableContent walks the cells back into rptObj.htParmValues and the sMessage buffer.
 * btnRun_Click leads to ExecuteReport, which either calls AnyReport at once or starts a job that
 * the master's timer polls before AnyReport runs.
 */
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace xcAdmin.Logic
{
    ///<summary>
    /// xcReportPage
    ///</summary>
    public class xcReportPage : Belvovan.Lib.xcPage
    {
        #region Controls on Master

        /// <summary>
        /// Update panel around the prompts; handlers call Update on it after changing prompt
        /// controls on the server so the changed prompts go back in a partial postback.
        /// </summary>
        protected UpdatePanel pnlPrompts;
        /// <summary>
        /// Main prompt table that renderTableControls fills and that InteractiveEnableDisable and
        /// RefetchDropDowns search by parameter name.
        /// </summary>
        protected System.Web.UI.WebControls.Table tblPrompts;
        protected xcLabel lblAdvancedSettings1;
        /// <summary>
        /// Receives the rows for parameters flagged inAdvancedPanel when renderTableControls runs
        /// with advPanel true.
        /// </summary>
        protected System.Web.UI.WebControls.Table tblAdvPrompts;
        public WebControl ctrl;
        public ImageButton ctrlHelp;
        /// <summary>
        /// Read by btnRun_Click; when false, the click first calls Jobscheduler_AfterLoad so
        /// derived pages can prepare their controls.
        /// </summary>
        public bool PromptsRendered;
        public xcTextBox ctrlTB;
        public xcCheckBox ctrlCB;
        public PeopleEditorControl myPeopleEditor;
        /// <summary>
        /// These fields hold the control most recently built or found for a prompt; BindDropDown
        /// and PopulateDDs act on whatever ctrlDDx or ctrlLB holds at that moment, so those fields
        /// must point at the intended control before either is called.
        /// </summary>
        public xcListBox ctrlLB;
        public xcDropDownList ctrlDDx;
        public xcLabel ctrlLabel;
        /// <summary>
        /// In client OM mode PostBackCommon saves the people picker's typed text here on postback,
        /// and rendering and validation write it back into the picker after the picker has been
        /// rebuilt.
        /// </summary>
        public string PeoplePickerTextHolder;
        /// <summary>
        /// Page-level people picker reused for any UserPicker prompt named Users or User; prompts
        /// with other names get a freshly loaded picker instead.
        /// </summary>
        protected PeopleEditorControl Users;

        /// <summary>
                /// Gets the master.
        /// </summary>
        /// <value>The master.</value>
        protected xcAdminActions myMaster
        {
            get { return Master; }
        }

        /// <summary>
        /// Gets the value of <see cref="btnCancel"/>
        /// </summary>
        /// <value>An <see cref="Belvovan.Lib.xcButton"/> control.</value>
        protected Belvovan.Lib.xcButton btnCancel
        {
            // Run, cancel and reset buttons live on the master page; these properties read them
            // through myMaster on each access rather than holding their own references.
            get { return myMaster.btnCancel; }
        }

        /// <summary>
        /// Gets the value of <see cref="btnRun"/>
        /// </summary>
        /// <value>An <see cref="Belvovan.Lib.xcButton"/> control.</value>
        protected Belvovan.Lib.xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        /// <summary>
        /// Gets the value of <see cref="btnReset"/>.
        /// </summary>
        /// <value>An <see cref="Belvovan.Lib.xcButton"/> control.</value>
        protected Belvovan.Lib.xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }

        /// <summary>
        /// Gets the value of <see cref="TreeBuilder1"/>
        /// </summary>
        /// <value>A <see cref="TreeBuilder"/> control.</value>
        protected TreeBuilder TreeBuilder1 { get { return myMaster.TreeBuilderMaster; } }

        #endregion

        #region Data

        #region Public Properties

        /// <summary>
        /// Gets or sets the xc page.
        /// </summary>
        /// <value>The xc page.</value>
        public xcAdminActions Master
        {
            // Casting through object reinterprets the base Master as xcAdminActions; a page placed
            // under a different master type gets an InvalidCastException on first access.
            get { return (xcAdminActions)(object)base.Master; }
        }


        /// <summary>
                /// Gets or sets the report obj.
        /// </summary>
        /// <value>The report obj.</value>
        public xcReportData rptObj
        {
            get
            {
                // The report object lives in the base Properties store and is created empty on
                // first read, so the getter does not return null; ProcessReport, btnRun_Click and
                // AnyReport fill it.
                if (Properties["rptObj"] == null) // populated in load
                {
                    Properties["rptObj"] = new xcReportData();
                }
                return (xcReportData)Properties["rptObj"];
            }
            set
            {
                Properties["rptObj"] = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [b next page].
        /// </summary>
        /// <value><c>true</c> if [b next page]; otherwise, <c>false</c>. this value is set once the reports that are set to run from the UI launcher are run. this is checked aganist in case this page subscribes to IHandlePageReactivation</value>
        public bool bNextPage
        {
            get
            {
                // Kept in ViewState with a default of false; the asynchronous start in
                // ExecuteReport and the hand-off in AnyReport both set it true.
                if (ViewState["bNextPage"] == null)
                {
                    ViewState["bNextPage"] = false;
                }
                return (bool)ViewState["bNextPage"];
            }
            set
            {
                ViewState["bNextPage"] = value;
            }
        }

        /// <summary>
        /// This prevents real-time code running for Business Admins who should use cached data or code for lower priv admins that would normally be real-time
        /// </summary>
        /// <value>
        ///   <c>true</c> if [b BA prevent real time]; otherwise, <c>false</c>.
        /// </value>
        public bool bBAPreventRealTime
        {
            // Not kept in ViewState, so it starts false on each request unless set before
            // rendering; rendering and CachedCheckboxDisabled only act on it together with
            // isUserBAdmin.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether [is user BA].
        /// </summary>
        /// <value><c>true</c> if [is user BA]; otherwise, <c>false</c>.</value>
        public bool isUserBAdmin
        {
            get
            {
                // No caching: each read fetches the current user's name and details again, and
                // renderTableControls reads it repeatedly while laying out prompts.
                bool blAdmin = false;
                string sUser = SPAccessC.GetUserName();
                var cpUser = Belvovan.AdminBridge.Logic.Bridge.DetailsA.GetUserValues(sUser);
                blAdmin = cpUser.isUserBusinessAdministrator;
                return blAdmin;
            }
        }

        /// <summary>
        /// Gets or sets the type of the top.
        /// </summary>
        /// <value>The type of the top.</value>
        public string TopType
        {
            // Stored under the key sRootType in the base Properties store.
            get { return (string)base.Properties["sRootType"]; }
            set { base.Properties["sRootType"] = value; }
        }
        /// <summary>
        /// Gets or sets the top GUID.
        /// </summary>
        /// <value>The top GUID.</value>
        public string TopGuid
        {
            // Stored under the key sRootGuid in the base Properties store.
            get { return (string)base.Properties["sRootGuid"]; }
            set { base.Properties["sRootGuid"] = value; }
        }

        /// <summary>
        /// Gets or sets the parms in XML as serialized from the database.
        /// This is the file as read from the trdx formerly only for scheduled task use but now for general use as well.
        /// </summary>
        /// <value>The s XML parms.</value>
        public string sXMLParms
        {
            get
            {
                // Defaults to an empty string in ViewState, so it survives postbacks and does not
                // read as null.
                if (ViewState["sXMLParms"] == null)
                {
                    ViewState["sXMLParms"] = "";
                }
                return (string)ViewState["sXMLParms"];
            }
            set
            {
                ViewState["sXMLParms"] = value;
            }
        }

        /// <summary>
                /// Gets or sets the XML selection.
        /// </summary>
        /// <value>The XML selection.</value>
        public string sXMLSelection
        {
            get
            {
                // ProcessReport deserializes the selection from this value when it is non-empty
                // and otherwise takes the live selection from the master, so an empty string means
                // no stored selection.
                if (ViewState["sXMLSelection"] == null)
                {
                    ViewState["sXMLSelection"] = "";
                }
                return (string)ViewState["sXMLSelection"];
            }
            set
            {
                ViewState["sXMLSelection"] = value;
            }
        }

        /// <summary>
                /// Serves as intermediate storage for the PageTitle between viewstate initiated loads where the ultimate title is determined.
        /// </summary>
        /// <value>The s potential title.</value>
        public string sPotentialTitle
        {
            get
            {
                // PostBackCommon and ProcessReport both refresh it from GetResourceTitle for the
                // current report name.
                if (ViewState["sPotentialTitle"] == null)
                {
                    ViewState["sPotentialTitle"] = "";
                }
                return (string)ViewState["sPotentialTitle"];
            }
            set
            {
                ViewState["sPotentialTitle"] = value;
            }
        }

        /// <summary>
                /// Gets or sets a value indicating whether [b show AD groups].
        /// </summary>
        /// <value><c>true</c> if [b show AD groups]; otherwise, <c>false</c>.</value>
        public bool bShowADGroups { get; set; }

        /// <summary>
                /// Gets or sets the name of the report.
        /// </summary>
        /// <value>The name of the report.</value>
        public string reportName
        {
            get
            {
                // Set by PostBackCommon on first load from the REPORT query value after its name
                // mapping, then kept in ViewState; for example xcrRightsByUserSite is stored here
                // as xcrRightsBySiteOrUser.
                if (ViewState["reportName"] == null)
                {
                    ViewState["reportName"] = "";
                }
                return (string)ViewState["reportName"];
            }
            set
            {
                ViewState["reportName"] = value;
            }
        }
        /// <summary>
                /// Gets or sets the name of the report file.
        /// </summary>
        /// <value>The name of the report file.</value>
        public string reportFileName
        {
            get
            {
                // Holds the definition file name that TimerMaster_Tick and ExecuteReport pass to
                // AnyReport; PostBackCommon normally sets it to the report name plus .trdx.
                if (ViewState["reportFileName"] == null)
                {
                    ViewState["reportFileName"] = "";
                }
                return (string)ViewState["reportFileName"];
            }
            set
            {
                ViewState["reportFileName"] = value;
            }
        }
        /// <summary>
                /// Gets or sets the name of the originalreport.
        /// </summary>
        /// <value>The name of the originalreport.</value>
        public string originalreportName
        {
            get
            {
                // ReportPage_Load compares this against xcrGhostUsers on the report object it
                // receives.
                if (ViewState["originalreportName"] == null)
                {
                    ViewState["originalreportName"] = "";
                }
                return (string)ViewState["originalreportName"];
            }
            set
            {
                ViewState["originalreportName"] = value;
            }
        }

        /// <summary>
        /// When populating a dataset, this is the cache name that is generated. When running async, the same csche key is passed to the job so that the asynchronous process can retrieve it so it need not be selected a second time.
        /// </summary>
        /// <value>The s cache key.</value>
        public string sCacheKey
        {
            get
            {
                // Generated once through xcCache.GenUniqueKey on first read and then kept in
                // ViewState, so every postback of the same page sees the same key.
                if (ViewState["sCacheKey"] == null)
                {
                    ViewState["sCacheKey"] = xcCache.GenUniqueKey();
                }
                return (string)ViewState["sCacheKey"];
            }
            set
            {
                ViewState["sCacheKey"] = value;
            }
        }

        /// <summary>
        /// Flags when the report should be run as soon as the report page launches.
        /// </summary>
        /// <value><c>true</c> if [running automatically]; otherwise, <c>false</c>.</value>
        public bool RunningAutomatically
        {
            get
            {
                // PostBackCommon sets it when RUNNOW is true; PeopleEditorValidation then falls
                // back to a query string value for an empty picker.
                if (ViewState["RunningAutomatically"] == null)
                {
                    ViewState["RunningAutomatically"] = false;
                }
                return (bool)ViewState["RunningAutomatically"];
            }
            set
            {
                ViewState["RunningAutomatically"] = value;

            }
        }

        /// <summary>
        /// Gets or sets the tree node selections.
        /// </summary>
        /// <value>The tree node selections.</value>
        public List<galsaRio.Logic.PTTreeNode> TreeNodeSelections
        {
            get
            {
                // Reads null until a list has been stored; the setter ignores null, so once set
                // the property can be replaced by another list but not cleared back to null.
                if (Properties["TreeNodeSelections"] == null)
                {
                    return null;
                }
                return (List<galsaRio.Logic.PTTreeNode>)Properties["TreeNodeSelections"];
            }
            set
            {
                if (value != null)
                {
                    if (value != null)
                    {
                        Properties["TreeNodeSelections"] = value;
                    }
                }
            }
        }

        /// <summary>
        /// minimum date for ACTIVITY reports
        /// </summary>
        /// <value>
        /// The min date.
        /// </value>
        public DateTime? MinDate
        {
            get
            {
                // A missing key and a null value both mean no minimum; assigning null removes the
                // key, after which SetDateStart and SetDateEnd disable and empty the date pickers.
                if (!Properties.ContainsKey("MinDate"))
                {
                    return null;
                }
                if (Properties["MinDate"] == null)
                {
                    return null;
                }
                return (DateTime?)Properties["MinDate"];
            }
            set
            {
                if(!value.HasValue)
                {
                    Properties.Remove("MinDate");
                    return;
                }
                Properties["MinDate"] = value;
            }
        }


        #endregion

        /// <summary>
        /// Reports whose people picker shows the profile property custom selection button and
        /// restores a saved profile selection in renderTableControls; the match is on the exact
        /// report name.
        /// </summary>
        public static readonly List<string> reportsThatNeedProfilePropertyOption = new List<string>(new string[] { "xcrRightsBySiteUser", "xcrRightsByUserSite", "xcrCompRightsBySiteUser", "xcrCompRightsByUserSite", 
            "xcrComprehensiveUserReport","xcrRightsBySiteOrUser", "xcrCompRightsBySiteOrUser", "xcrRightsByItemUser", "xcrRightsBySiteUserList", 
            "xcrActivityByUser","xcrActivityByDoc", "xcrSPGroupPermissions", "xcrSocialFeaturesByUser" });


        #region Private Properties

        /// <summary>
        /// Gets or sets a value indicating whether [create delete userjob orphan report].
        /// </summary>
        /// <value>
        /// <c>true</c> if [create delete userjob orphan report]; otherwise, <c>false</c>.
        /// </value>
        private bool CreateDeleteUserjobOrphanReport { get; set; }

        #endregion

        #endregion

        #region Methods
        #region Protected

        /// <summary>
        /// Gets the resource title.
        /// </summary>
        /// <param name="sReportName">Name of the s report.</param>
        /// <returns>A string containing the string form of the report title</returns>
        public string GetResourceTitle(string sReportName)
        {
            // Delegates to rptObj with the session id; PostBackCommon and ProcessReport use the
            // result as the page and header title.
            return rptObj.GetResourceTitle(sReportName, SessionId);
        }

        /// <summary>
                /// Validates the form.
        /// </summary>
        /// <returns>True if the report is valid. False if it is not.</returns>
        protected virtual bool ValidateForm()
        {
            // Base version accepts everything; ExecuteReport uses it as the synchronous validation
            // gate and Schedule_getParmsXML uses it to decide whether to refresh the schedule XML,
            // so derived pages override it to fill parameters and messages.
            return true;
        }

        /// <summary>
        /// Runs on every page Load event
        /// </summary>
        /// <param name="sender">The object on which the Load was called on.</param>
        protected void ReportPage_Load(object sender)
        {
            // Only postbacks raised by the ghost users report are handled; the sender must be an
            // xcReport whose original name matches.
            if (IsPostBack && sender is xcReport)
            {
                xcReport report = sender as xcReport;
                if (report.originalreportName != null && report.originalreportName.Equals("xcrGhostUsers"))
                {
                    string btnName = "ctl00$ContentPlaceHolder1$CreateDeleteJob";
                    // An HTML checkbox posts its name only when it is checked, so the presence of
                    // the CreateDeleteJob field in the form means that box is ticked; without an
                    // HTTP context the flag keeps its previous value.
                    if (HttpContext.Current != null)
                    {
                        if (HttpContext.Current.Request.Form[btnName] != null)
                        {
                            CreateDeleteUserjobOrphanReport = true;
                            return;
                        }
                        else
                        {
                            CreateDeleteUserjobOrphanReport = false;
                        }
                    }
                }
            }
        }

        /// <summary>
                /// Validates the post form.
        /// </summary>
        /// <returns>True if the post form is validated. False if not.</returns>
        protected virtual bool PostValidateForm()
        {
            // Base version always returns true; derived pages override it.
            return true;
        }

        /// <summary>
                /// Dynamics the render prompts.
        /// </summary>
        protected virtual void DynamicRenderPrompts()
        {

        }

        /// <summary>
                /// Afters the process report.
        /// </summary>
        /// <param name="rname">The rname.</param>
        /// <param name="rptFileName">Name of the RPT file.</param>
        protected virtual void AfterProcessReport(string rname, string rptFileName)
        {

        }

        /// <summary>
                /// Handles the Click event of the btnRun control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void btnRun_Click(object sender, EventArgs e)
        {
            // Stops when the master's generic validation failed, before rptObj is touched.
            if (!myMaster.GenericallyValidated)
            {
                return;
            }

            // The live selection and its root type and GUID are copied into rptObj before anything
            // runs, since ExecuteReport and the asynchronous job read them from there.
            rptObj.rptSrvc.selection = myMaster.getSelection();
            rptObj.PopulateTypeAndGuid(this);
            if (IsPostBack)
            {
                // On postback the client status line is cleared and needDSClear is raised on
                // rptObj.
                string js = "SetStatusEx('');";
                ScriptManager.RegisterClientScriptBlock(btnRun, typeof(Belvovan.Lib.xcButton), "clearstatus", js, true);
                rptObj.needDSClear = true;
            }
            if (!PromptsRendered) // Workaround for some controls that failed to activate on button-click when prompts not rendered. Related to parent enablement
            {
                Jobscheduler_AfterLoad(null, null);
            }

            // For the ghost users report the selection is also cached under Selection4Deleted plus
            // the session id, using the UI cache expiration.
            if (rptObj.reportName == "xcrGhostUsers")
            {
                string key = "Selection4Deleted" + SessionId;
                Belvovan.CommonCore.xcCache.StoreCacheObject(rptObj.rptSrvc.selection, key, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());
            }
            ExecuteReport();
        }

        /// <summary>
                /// Handles the Click event of the btnShowHelp control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void btnShowHelp_Click(object sender, EventArgs e)
        {
            // Help buttons are registered in dictHelp under their own ID during
            // renderTableControls; the lookup yields the parameter whose help text is shown with
            // its prompt as a bold heading. A button with no entry, or empty help text, shows
            // nothing, and exceptions from the lookup or display are swallowed.
            string message = null;
            string promptText = null;
            Belvovan.Core.Logic.Scheduling.xcParameterInfo pr = null;
            try
            {

                ImageButton sendButton = sender as ImageButton;
                if (sender != null && sendButton != null)
                {
                    if (dictHelp.TryGetValue(sendButton.ID, out pr)) // default between value is override and help
                    {
                        if (pr != null)
                        {
                            message = rptObj.GetResource(pr.sHelpResourceName);
                            promptText = rptObj.GetResource(pr.sResourceName);
                        }
                    }

                    if (!string.IsNullOrEmpty(message) && message.Trim() != string.Empty)
                    {
                        List<string> msges = new List<string>() { message };
                        MenuCommon.DisplayMessages(msges.ToArray(), string.IsNullOrEmpty(promptText) ? string.Empty : string.Format("<b>{0}</b> <br/>", promptText), btnRun, myMaster.updButtons, btnRun);
                    }
                }
            }
            catch
            {
                ////Do Nothing
            }
        }

        /// <summary>
                /// Schedules the get parms XML.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="scheduleEventArgs"/> instance containing the event data.</param>
        protected virtual void Schedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            bool isValidateForm = ValidateForm(); // annoying work around for mysides Delete report, which on change of the label control sets the value of the checkbox. The checkbox onchange event never gets called on a delete change check , causing an issue
            // Validation messages are copied into the schedule control's message array from index
            // 0; the parameter and selection XML are only regenerated when validation passed,
            // while e.isGood is set true on both paths.
            sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
            if (isValidateForm)
            {
                myMaster.jobSchedule.parmXML = rptObj.turnReportHashtableIntoXML();
                myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            }
            e.isGood = true;
        }

        /// <summary>
        /// Jobs the scheduler_ after load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void Jobscheduler_AfterLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the Tick event of the TimerMaster control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void TimerMaster_Tick(object sender, EventArgs e)
        {
            // Polled by the master's timer once ExecuteReport has started an asynchronous job;
            // only when TimerChecks reports readiness without a cancel are the prompts re-rendered
            // and AnyReport run, and AnyReport still returns early until rptObj has data sets.
            bool bCancelRun = false;
            if (myMaster.TimerChecks(false, out bCancelRun))
            {
                if (!bCancelRun)
                {
                    DynamicRenderPrompts();
                    AnyReport(reportName, reportFileName);
                }
            }
        }

        /// <summary>
        /// Based On the settings for a report in the database and the "Is Cached" checkbox, allows the "Include members of AD groups" option to appear or not
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ctrlCBisCached_Click(object sender, EventArgs e)
        {
            // Acts only when the shared isCached box is the sender and AD group options are shown.
            // Checking isCached unchecks IncludeImplicit, matching the rendering rule that
            // implicit membership is off for cached runs, and the enabler logic then runs with the
            // isCached box as sender so its dependents toggle.
            if (ctrlCBisCached.ID == "isCached" && bShowADGroups)
            {
                if (ctrlCBisCached.Checked)
                {
                    ctrlCBIncludeImplicit.Checked = false;
                }

                ctrlCBEnabler_Click(sender, e);

            }
        }

        /// <summary>
                /// Handles the Click event of the ctrlCBIcludeFoldersItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ctrlCBIcludeFoldersItems_Click(object sender, EventArgs e)
        {

            // Keeps the rule that including folders or items implies including lists: ticking this
            // box ticks IncludeLists, while unticking it leaves IncludeLists as it was.
            if (((Belvovan.Lib.xcCheckBox)sender).Checked && ctrlCBIncludeLists != null)
            {

                ctrlCBIncludeLists.Checked = true;
                pnlPrompts.Update();
            }
        }
        /// <summary>
                /// Handles the Click event of the ctrlCBIcludeList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ctrlCBIcludeList_Click(object sender, EventArgs e)
        {
            // Counterpart of the folders handler: unticking IncludeLists unticks folders or items,
            // so the pair never ends with folders on and lists off.
            if (!((Belvovan.Lib.xcCheckBox)sender).Checked && ctrlCBIncludeFoldersItems != null)
            {
                ctrlCBIncludeFoldersItems.Checked = false;
                pnlPrompts.Update();
            }
        }

        /// <summary>
        /// Handles the event when any of the two checkboxes are clicked in the Activity reports
        /// One must be selected. They can both be selesected
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ctrlCBIncludeGroups_Click(object sender, EventArgs e)
        {
            // For example, unticking IncludeSPGroups while IncludeADGroups is also off ticks
            // IncludeADGroups back on; ticking either box changes nothing here.
            Belvovan.Lib.xcCheckBox ctrlCheck = (Belvovan.Lib.xcCheckBox)sender;
            if (!ctrlCheck.Checked)
            {
                if (ctrlCheck.ID == "IncludeSPGroups" && !ctrlCBIncludeADGroups.Checked)
                {
                    ctrlCBIncludeADGroups.Checked = true; //Also the other checkbox is set to checked
                }
                if (ctrlCheck.ID == "IncludeADGroups" && !ctrlCBIncludeSPGroups.Checked)
                {
                    ctrlCBIncludeSPGroups.Checked = true; //Also the other checkbox is set to checked
                }
                pnlPrompts.Update();
            }
        }

        /// <summary>
        /// If controls on the dialog rely on other controls for enablement, the event that clicking what they rely upon fires, when enabled, ensures the ones waiting for enablement are eval'd correctly and toggled. For a changing drop down, SelectedIndexChanged is used to this end.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ctrlCBEnabler_Click(object sender, EventArgs e)
        {
            // The panel is refreshed only when InteractiveEnableDisable reports a people picker
            // among the dependents, because ordinary dependents are toggled by client script
            // delivered through the master's button panel.
            WebControl tb = (WebControl)sender;
            if (InteractiveEnableDisable(tb))
            {
                pnlPrompts.Update();
            }
        }

        /// <summary>
        /// Populates the DropDowns. Based on the protected web parts overload. Searches the database for a stored proc named the same as a specific report and gets values from it. Used when the source of a particular drop down cannot be made static in the plugin lib.
        /// </summary>
        protected virtual void PopulateDDs()
        {
            // Lists web part names for the farm root through the GET_DD_WEBPARTS_ALL procedure
            // into the current ctrlLB, so ctrlLB must already hold the listbox being built.
            string farmguid = SPAccessC.GetFarmId().ToString();
            Dictionary<string, object> htparms = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetRootParams("FARM", farmguid);
            WebDataManager dm = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
            try
            {
                Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.PopulateDDFromDB("GET_DD_WEBPARTS_ALL", dm, "", htparms, ctrlLB);
                // The first item put in by the fill is dropped, the list is set to sort ascending,
                // and the localized ALL entry with an empty value is inserted at index 0;
                // ListBoxValidation treats an empty value as the all choice.
                ctrlLB.Items[0].Remove();
                ctrlLB.Sort = Telerik.Web.UI.RadListBoxSort.Ascending;
                ctrlLB.Items.Insert(0, new Telerik.Web.UI.RadListBoxItem(xcAdminResources.ALL, ""));
            }
            finally
            {
                // The admin connection is closed whether or not the fill throws.
                dm.CloseAll();
            }
        }


        /// <summary>
                /// Binds the drop down to a data set.
        /// </summary>
        /// <param name="pr">The xcParameterInfo.</param>
        protected virtual void BindDropDown(Belvovan.Core.Logic.Scheduling.xcParameterInfo pr)
        {
            // The data set comes from rptObj when already filled and is filled now otherwise. The
            // binding targets the current ctrlDDx or ctrlLB field, so callers set that field to
            // the intended control first, as renderTableControls and RefetchDropDowns do; only the
            // first table is used.
            Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet xs = GetParameterDataSet(pr);

            if (pr.sControlType == "DropDown" && ctrlDDx != null)
            {
                if (pr.sName == "TaskType")
                {
                    // TaskType prompts always display the TaskFrdlyName column; this overwrites
                    // sSetDisplay on the shared parameter object, so later bindings of the same
                    // parameter use it too.
                    pr.sSetDisplay = "TaskFrdlyName";
                }
                ctrlDDx.DataSource = xs.ds.Tables[0];
                // Looking the column up by name and reading back ColumnName yields the name
                // exactly as the table stores it.
                ctrlDDx.DataTextField = xs.ds.Tables[0].Columns[pr.sSetDisplay].ColumnName.ToString();
                ctrlDDx.DataValueField = xs.ds.Tables[0].Columns[pr.sSetValue].ColumnName.ToString();
                ctrlDDx.DataBind();
            }
            else if (pr.sControlType == "MultiSelectListBox" && ctrlLB != null)
            {
                ctrlLB.DataSource = xs.ds.Tables[0];
                ctrlLB.DataTextField = xs.ds.Tables[0].Columns[pr.sSetDisplay].ColumnName.ToString();
                ctrlLB.DataValueField = xs.ds.Tables[0].Columns[pr.sSetValue].ColumnName.ToString();
                ctrlLB.DataBind();
            }
        }

        /// <summary>
                /// Based on the "enabler" control clicked changes the enablement states of dependent controls. The full functionality relies on certain infrastructure controls being in place.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <returns>
        /// True if changes were made, False if not.
        /// </returns>
        protected virtual bool InteractiveEnableDisable(WebControl ctrl)
        {
            // The parent's state is its Checked value for a checkbox and its Enabled value for
            // anything else, such as a drop down.
            bool isParentOn = true;

            string eventClickedControlName = ctrl.ID;
            Belvovan.Lib.xcCheckBox cb = ctrl as Belvovan.Lib.xcCheckBox;
            if (cb != null)
            {
                if (cb.Checked)
                {
                    isParentOn = true;
                }
                else
                {
                    isParentOn = false;
                }
            }
            else
            {
                // Drop Down
                if (ctrl.Enabled)
                {
                    isParentOn = true;
                }
                else
                {
                    isParentOn = false;
                }
            }

            // tootToTheHighlands starts false and is set per dependent row: ifTrue sets it,
            // ifFalse clears it, and any other rule keeps the value from the previous row.
            bool tootToTheHighlands = false;
            // Dependent controls for the clicked control come from the report definition through
            // rptObj, keyed by the clicked control's ID.
            List<Belvovan.Core.Logic.Scheduling.xcDependentCtrls> xcDepCtrls = rptObj.GetDependentCtrls(eventClickedControlName);
            StringBuilder jsList = new StringBuilder();
            bool hasPeoplePicker = false;
            foreach (Belvovan.Core.Logic.Scheduling.xcDependentCtrls theRow in xcDepCtrls)
            {

                if (theRow.sEnableRule == "ifTrue")
                {
                    tootToTheHighlands = true;
                }

                if (theRow.sEnableRule == "ifFalse")
                {
                    tootToTheHighlands = false;
                }


                // Dependents other than the Users picker are toggled on the client: each gets a
                // ToggleEnabledStateById call with the parent's client ID, the dependent's client
                // ID and the negated flag, so an ifTrue row passes false. The server-side Enabled
                // state of these controls is not changed here.
                if (theRow.sDependentControlId != "Users")// People Picker
                {
                    WebControl otherCtrl = (WebControl)tblPrompts.FindControl(theRow.sDependentControlId);
                    if (otherCtrl != null)
                    {
                        string uniqueIDGeneratedControlID = otherCtrl.ClientID;

                        // A date picker's text input and popup button are separate client
                        // elements, so it gets two calls, one with _popupButton appended to its
                        // client ID and one with _dateInput_text appended.
                        if (otherCtrl is Belvovan.Lib.xcDatePicker)
                        {
                            jsList.Append(string.Format("ToggleEnabledStateById('{0}','{1}',{2}); ", ctrl.ClientID, uniqueIDGeneratedControlID + "_popupButton", (!tootToTheHighlands).ToString().ToLower()));
                            uniqueIDGeneratedControlID = uniqueIDGeneratedControlID + "_dateInput_text";
                        }

                        jsList.Append(string.Format("ToggleEnabledStateById('{0}','{1}',{2}); ", ctrl.ClientID, uniqueIDGeneratedControlID, (!tootToTheHighlands).ToString().ToLower()));
                    }
                }
                else
                {
                    // The people picker is switched on the server instead: for an ifTrue row it
                    // follows the parent, so an unchecked parent disables it, and otherwise it
                    // takes the opposite of the parent's state.
                    PeopleEditorControl uec = (PeopleEditorControl)tblPrompts.FindControl(theRow.sDependentControlId);
                    hasPeoplePicker = true;
                    if (tootToTheHighlands)
                    {
                        PeoplePickerSetEnabled(isParentOn, uec);
                    }
                    else
                    {
                        PeoplePickerSetEnabled(!isParentOn, uec);
                    }
                }
            }
            // The script goes out as a startup script on first load and as a client script block
            // on postbacks, under one fixed key, and the master's button panel is updated so it
            // reaches the browser in a partial postback.
            if (jsList.Length > 0)
            {
                if (!IsPostBack)
                {
                    ScriptManager.RegisterStartupScript(myMaster.btnRun, typeof(Belvovan.Lib.xcButton), "Interactiveenabledisable", jsList.ToString(), true);
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(myMaster.btnRun, typeof(Belvovan.Lib.xcButton), "Interactiveenabledisable", jsList.ToString(), true);
                }
                myMaster.updButtons.Update();
            }
            // True only when a people picker was among the dependents, which tells
            // ctrlCBEnabler_Click to refresh the prompt panel.
            return hasPeoplePicker;
        }

        /// <summary>
                /// Peoples the picker set enabled.
        /// </summary>
        /// <param name="isParentOn">if set to <c>true</c> [is parent on].</param>
        /// <param name="pe">The pe.</param>
        protected virtual void PeoplePickerSetEnabled(bool isParentOn, PeopleEditorControl pe)
        {
            // Sets the editor and all three of its buttons to the same state, so the picker is
            // never left partly enabled.
            pe.pplEditor.SetEnabled(isParentOn);
            pe.ButonBrowse.Enabled = isParentOn;
            pe.ButtonCheckNames.Enabled = isParentOn;
            pe.ButtonCustomSelection.Enabled = isParentOn;
        }



        /// <summary>
                /// Processes the report.
        /// </summary>
        /// <param name="rname">The report file name.</param>
        /// <param name="rptFileName">Name of the RPT file.</param>
        protected virtual void ProcessReport(string rname, string rptFileName)
        {
            // Culture name and culture object are taken from the current thread so resources and
            // parsing in rptObj follow the request's culture.
            rptObj.sCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            rptObj.resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            rptObj.xcParms.Clear(); //The earlier parameter's are still there we are Clearing it

            System.Xml.Linq.XDocument trdxDoc;
            System.Xml.Linq.XDocument xcDefinitionDoc;
            System.Xml.Linq.XDocument exceptionsDoc;
            // The definition file is read into three documents, the report definition, the product
            // definition and the exceptions; rptFileName is replaced by the name the reader
            // returns, and the parameter reader gets it with .trdx removed.
            xcReportData.ReadTelerikReportFiles(rptFileName, out rptFileName, out trdxDoc, out xcDefinitionDoc, out exceptionsDoc);
            rptObj.identifyTelerikDataSets(trdxDoc);
            rptObj.readTelerikReportParameters(trdxDoc, xcDefinitionDoc, exceptionsDoc, rptFileName.Replace(".trdx", ""), rname);

            // The session id becomes the data table key, and a non-empty toScope marks the job as
            // eligible for multi-report scheduling.
            rptObj.sDTKey = SessionId;
            if (!string.IsNullOrEmpty(rptObj.toScope)) { myMaster.jobSchedule.multiReportEligible = true; }

            if (myMaster.jobSchedule.FormMaintMode != "Update") // from cgchedule
            {
                // A normal launch reads parameter values from the query string.
                rptObj.htParmValues = rptObj.LoadQueryString(this);
            }
            else // happens to reports submitted from schedule
            {
                // Update Mode coming from schedule

                rptObj.htParmValues = rptObj.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);

                // In schedule update mode the values come from the stored parameter XML, and the
                // tree's scope follows the operation level: LIST stays LIST, WEB becomes USERMGMNT
                // and anything else SITE; an unknown operation leaves the tree mode as it was.
                galsaRio.Logic.CPOperation reportOperation = galsaRio.Logic.ProtoActions.GetOperation(rname);

                if (reportOperation != null)
                {
                    string scope = reportOperation.Level == "LIST" ? "LIST" : reportOperation.Level == "WEB" ? "USERMGMNT" : "SITE";
                    TreeBuilder1.QuickSearch.SetMode(scope);
                    TreeBuilder1.trvTB.Mode = scope;
                }

            }

            // Comprehensive rights reports get IncludeItems false when no value was supplied, so
            // that prompt always starts with a value.
            if (!rptObj.htParmValues.ContainsKey("IncludeItems") &&  rname.StartsWith("xcrCompRightsBy")) 
            {
                rptObj.htParmValues.Add("IncludeItems", false);
            }


            // Configured values are applied after the query or XML values and before the selection
            // and reconciliation steps.
            rptObj.LoadValuesFromConfig(false, true);

            // A stored selection in sXMLSelection takes precedence over the live tree selection;
            // an empty string means none was stored.
            if (string.IsNullOrEmpty(sXMLSelection))
            {
                rptObj.rptSrvc.selection = myMaster.getSelection();
            }
                // If From Schedule - we read the selection from the xml & populate all fields to the Object Model
            else
            {
                rptObj.rptSrvc.selection = xcSchedule.DeserializeSelection(sXMLSelection); 
            }
            // The report name is set before ReconcileParmsAndHash so reconciliation runs for this
            // report; the title is refreshed next and the derived hooks run last, once parameters
            // and values are settled.
            rptObj.reportName = rname;
            rptObj.ReconcileParmsAndHash(this, false);
            sPotentialTitle = GetResourceTitle(rname);
            myMaster.SetTitle(sPotentialTitle);
            DynamicRenderPrompts();
            AfterProcessReport(rname, rptFileName);
        }

        /// <summary>
                /// Executes the report.
        /// </summary>
        protected virtual void ExecuteReport()
        {
            // The validation gate depends on mode: asynchronous runs pass only if the schedule
            // object can be populated, synchronous runs only if ValidateForm accepts the form.
            myMaster.ScrollToTopBottom(true);

            if ((myMaster.canRunAsync && myMaster.jobSchedule.PopulateScheduleObject(false)) || (!myMaster.canRunAsync && ValidateForm()))
            {
                // The sandbox flag is copied into the job data in both modes.
                myMaster.jobSchedule.scheduleData.IsSandboxJob = myMaster.CheckBoxRunSandInbox.Checked;

                if (myMaster.canRunAsync)
                {
                    // The asynchronous path builds a one-time job from the schedule data with a
                    // fresh task id and DataSet output, hides Run and Reset while showing Cancel,
                    // posts a processing status for the task, enables the master timer that drives
                    // TimerMaster_Tick and submits the job.
                    string taskId = myMaster.GetNewTaskID();
                    galsaRio.Logic.CoreCommon.InitializeOneTimeJob(myMaster.jobSchedule.scheduleData, SPAccessC.GetUserName());  // For generic purposes there is a single generic scheduling path that many plugins use. If one needs to be retroactively pushed from such, some fields need be initialized for validation.
                    rptObj.job4Async = myMaster.jobSchedule.scheduleData;
                    rptObj.job4Async.sReportFormat = "DataSet";
                    rptObj.job4Async.TaskID = taskId;

                    if (SPAccessC.isOnline)
                    {
                        //if online then set the "other user" to the name of the ExternalUser responsible for creating the task.
                        rptObj.job4Async.sOtherUser = this.Page.User.Identity.Name;
                    }

                    btnCancel.Visible = true;
                    btnReset.Visible = false;
                    btnRun.Visible = false;
                    new galsaRio.Logic.ProgressMonitor().SetStatus(taskId, xcAdminResources.Processing1);
                    myMaster.TimerMaster.Enabled = true;
                    cpPresenter.Services.xcScheduleProto.CallProcessJob(rptObj.job4Async, true);
                    bNextPage = true;
                }
                else
                {
                    AnyReport(reportName, reportFileName);
                }
            }
            else
            {
                // On failure a catch-all message fills the first slot when no validator wrote one,
                // so at least one message is displayed.
                if (string.IsNullOrEmpty(sMessage[0]))
                {
                    sMessage[0] = xcAdminResources.ParmCatchAllError;
                }

                MenuCommon.DisplayMessages(sMessage, btnRun, myMaster.updButtons, btnRun);
            }
        }

        ///<summary>
                ///Anies the report.
        ///</summary>
        ///<param name="rname">The report file name.</param>
        ///<param name="rfilename">The rfilename.</param>
        protected virtual void AnyReport(string rname, string rfilename)
        {
            // In asynchronous mode nothing happens until rptObj holds data sets, so an early tick
            // returns with no changes.
            if (myMaster.canRunAsync && !rptObj.isThereDataSets())
            {
                return;
            }


            // The user name is only looked up when there is a session id; with no name the user id
            // is 0 and rptObj.sCurrentUser keeps whatever it held.
            String usrName = "";
            if (!string.IsNullOrEmpty(SessionId))
            {
                usrName = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            }
            if (String.IsNullOrEmpty(usrName))
            {
                rptObj.nUserId = 0;
            }
            else
            {
                rptObj.nUserId = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(usrName);
                rptObj.sCurrentUser = usrName;
            }

            // rptObj receives everything the viewer needs, including the current selection and the
            // page title, before it is attached to the URL.
            rptObj.rptSrvc.sCurrentUser = usrName;
            rptObj.isFarmAdmin = Belvovan.AdminBridge.Logic.Bridge.DetailsA.isUserFarmAdministrator();
            rptObj.rptSrvc.selection = myMaster.getSelection();
            rptObj.reportFileName = rfilename;
            rptObj.reportName = rname;
            rptObj.reportTitle = Page.Title;

            // The viewer URL carries the session id, MenuCommon.PassObjectInURL attaches rptObj to
            // it, and ToggleReport then shows the viewer at that URL.
            string url = "xcTelerikReportVwr.aspx?SessionId=" + SessionId;
            url = MenuCommon.PassObjectInURL(rptObj, url);

            this.bNextPage = true;
            myMaster.ToggleReport(url, true);
        }

        /// <summary>
                /// Handles the SelectionChanged event of the Selection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // Cached data sets are dropped first, and RefetchDropDowns then rebinds every
            // data-set-backed list for the new selection.
            rptObj.xcSets.Clear();
            RefetchDropDowns();
            // The user-to-group analysis report reduces its selection to sites on each changed
            // selection during a postback.
            if (IsPostBack && reportName == "xcrUserToGroupAnalysis")
            {
                UpdateSelection();
            }

            // For activity reports with USEACTIVITYDBDATES on, MinDate is recomputed for the new
            // selection and both date pickers are clamped to it before the panel refreshes.
            if (galsaRio.Logic.SNames.IsTrue("USEACTIVITYDBDATES") && IsPostBack && Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation.IsActivityReport(this.reportName))
            {
                UpdateSelectionForActivities(reportName);
                if (pnlPrompts != null)
                {
                    var startic = this.SearchControls(pnlPrompts, "StartDate");
                    var endic = this.SearchControls(pnlPrompts, "EndDate");
                    SetDateStart(startic);
                    SetDateEnd(endic);
                    pnlPrompts.Update();
                }
            }


        }

        /// <summary>
        /// Sets the date start.
        /// </summary>
        /// <param name="picker">The picker.</param>
        public void SetDateStart(System.Web.UI.Control picker)
        {
            // Missing controls and controls that are not Telerik date pickers are ignored.
            if (picker == null)
            {
                return;
            }

            if (!(picker is Telerik.Web.UI.RadDatePicker)) { return; }
            Telerik.Web.UI.RadDatePicker dpStartDate = picker as Telerik.Web.UI.RadDatePicker;

            // With a MinDate the picker is enabled and its minimum raised; the current date is
            // saved and cleared, then kept if on or after MinDate and otherwise replaced by
            // MinDate. For example, with MinDate ten days ago a chosen date twenty days ago
            // becomes MinDate.
            if (MinDate.HasValue)
            {
                DateTime? currentdate = dpStartDate.SelectedDate;
                dpStartDate.SelectedDate = null;
                dpStartDate.MinDate = MinDate.Value;
                dpStartDate.Enabled = true;

                if (currentdate.HasValue && currentdate.Value >= MinDate.Value)
                {
                    dpStartDate.SelectedDate = currentdate.Value;
                    return;
                }
                dpStartDate.SelectedDate = MinDate.Value;
                return;
            }

            // With no MinDate the picker is disabled, emptied and its minimum lowered to
            // DateTime.MinValue.
            dpStartDate.MinDate = DateTime.MinValue;
            dpStartDate.Enabled = false;
            dpStartDate.SelectedDate = null;
        }


        /// <summary>
                /// Sets the date end.
        /// </summary>
        /// <param name="picker">The picker.</param>
        public void SetDateEnd(System.Web.UI.Control picker)
        {
            if (picker == null)
            {
                return;
            }

            if (!(picker is Telerik.Web.UI.RadDatePicker)) { return; }
            Telerik.Web.UI.RadDatePicker dpEndDate = picker as Telerik.Web.UI.RadDatePicker;

            // Same pattern as SetDateStart, except that a missing date or one before MinDate is
            // replaced by today rather than by MinDate.
            if (MinDate.HasValue)
            {
                DateTime? currentdate = dpEndDate.SelectedDate;
                dpEndDate.SelectedDate = null;
                dpEndDate.MinDate = MinDate.Value;
                dpEndDate.Enabled = true;

                if (currentdate.HasValue && (currentdate.Value >= MinDate.Value )) 
                {
                    dpEndDate.SelectedDate = currentdate.Value;
                    return;
                }
                dpEndDate.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                return;
            }

            dpEndDate.MinDate = DateTime.MinValue;
            dpEndDate.Enabled = false;
            dpEndDate.SelectedDate = null;

        }

        /// <summary>
        /// Searches the control.
        /// </summary>
        /// <param name="Id">The id.</param>
        /// <returns></returns>
        public System.Web.UI.Control SearchControl(string Id)
        {
            // Searches only inside pnlPrompts.
            return this.SearchControls(pnlPrompts, Id);
        }


        /// <summary>
        /// Searches the controls.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="Id">The id.</param>
        /// <returns></returns>
        protected System.Web.UI.Control SearchControls(System.Web.UI.Control content, string Id)
        {
            // A null container or one without children yields null.
            if (content == null)
            {
                return null;
            }
            if (content.Controls.Count == 0)
            {
                return null;
            }
            // Depth-first: for each child in order it first tries FindControl within that child,
            // then compares the child's own ID, then recurses, returning the first hit;
            // string.Format turns a null ID into an empty string so the comparison does not throw.
            foreach (System.Web.UI.Control control in content.Controls)
            {
                var result = control.FindControl(Id);
                if (result != null)
                {
                    return result;
                }
                var idString = string.Format("{0}", control.ID);
                if (idString == Id)
                {
                    return control;
                }
                var found = SearchControls(control, Id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;


        }

        /// <summary>
                /// Handles the AfterLoad event of the Selection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void Selection_AfterLoad(object sender, EventArgs e)
        {
            // For user-to-group analysis a missing or empty list is replaced with an empty one so
            // UpdateSelection can add to it, and only the first load reduces the selection to
            // sites here; postbacks do it in Selection_SelectionChanged.
            if (reportName == "xcrUserToGroupAnalysis")
            {
                if (TreeNodeSelections == null || TreeNodeSelections.Count == 0)
                {
                    TreeNodeSelections = new List<galsaRio.Logic.PTTreeNode>();
                }
                if (!IsPostBack)
                {
                    UpdateSelection();
                }
            }

            // For activity reports MinDate is seeded from the initial selection on first load;
            // later changes are handled in Selection_SelectionChanged.
            if (galsaRio.Logic.SNames.IsTrue("USEACTIVITYDBDATES") && !IsPostBack && Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation.IsActivityReport(this.reportName))
            {
                if (TreeNodeSelections == null || TreeNodeSelections.Count == 0)
                {
                    TreeNodeSelections = new List<galsaRio.Logic.PTTreeNode>();
                }
                UpdateSelectionForActivities(this.reportName);
            }

        }


        /// <summary>
        /// Bad_s the selection resolved message.
        /// </summary>
        private void BadSelectionResolvedMessage()
        {
            // Shows the Irrelevant status text on the client; a postback needs a client script
            // block while the first load uses a startup script, both under the SetStatus key.
            string js = "SetStatusEx('" + xcAdminResources.Irrelevant + "');";
            if (Page.IsPostBack)
            {
                ScriptManager.RegisterClientScriptBlock(Page, typeof(Control), "SetStatus", js, true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, typeof(System.Web.UI.Page), "SetStatus", js, true);
            }

        }


        /// <summary>
        /// Updates the selection.
        /// </summary>
        private void UpdateSelection()
        {
            // Merges the master's current selection into the stored list and removes duplicates by
            // the per-type GUID key from theMatcher.
            TreeNodeSelections.AddRange(Master.SelectionList);
            TreeNodeSelections = TreeNodeSelections.Distinct(theMatcher).ToList<galsaRio.Logic.PTTreeNode>();
            // Every node that is not a SITE is removed; if any were found the selection control is
            // refreshed with only the sites and a status message is shown. For example, a site and
            // a web selected together leave just the site.
            galsaRio.Logic.PTTreeNode[] arrNode = TreeNodeSelections.Where(node => node.type != "SITE").ToArray<galsaRio.Logic.PTTreeNode>();
            if (arrNode != null && arrNode.Count() > 0)
            {
                foreach (galsaRio.Logic.PTTreeNode node in arrNode)
                {
                    TreeNodeSelections.Remove(node);
                }

                List<galsaRio.Logic.PTTreeNode> lstNode = new List<galsaRio.Logic.PTTreeNode>(TreeNodeSelections);
                Master.Selection.Refresh(lstNode);
                BadSelectionResolvedMessage();
            }
            // The stored list ends as a fresh copy of Master.SelectionList.
            TreeNodeSelections = new List<galsaRio.Logic.PTTreeNode>();
            TreeNodeSelections.AddRange(Master.SelectionList);
        }

        /// <summary>
                /// Updates the selection of activities report.
        /// </summary>
        private void UpdateSelectionForActivities(string reportName)
        {
            if (TreeNodeSelections != null)
            {
                TreeNodeSelections.AddRange(Master.SelectionList);
                TreeNodeSelections = TreeNodeSelections.Distinct(theMatcher).ToList<galsaRio.Logic.PTTreeNode>();
            }

            // The stored list ends as a copy of the master's selection; MinDate is recomputed from
            // it through ActivityMinDateOperation only when it has nodes, so an empty selection
            // leaves the previous MinDate in place.
            TreeNodeSelections = new List<galsaRio.Logic.PTTreeNode>();
            TreeNodeSelections.AddRange(Master.SelectionList);
            if (TreeNodeSelections != null && TreeNodeSelections.Count != 0)
            {
                Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation op = new Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation(TreeNodeSelections, reportName);
                op.ProcessMinDate();

                MinDate = op.Mindate;
            }


        }

        /// <summary>
                /// Renders the table controls.
        /// </summary>
        /// <param name="bFarmOrWap">if set to <c>true</c> [b farm or wap].</param>
        /// <param name="bIsCachedFromHt">if set to <c>true</c> [b is cached from ht].</param>
        /// <param name="sCachedFromHt">The cached from ht.</param>
        /// <param name="advPanel"></param>
        protected virtual void renderTableControls(bool bFarmOrWap, bool bIsCachedFromHt, string sCachedFromHt, bool advPanel)
        {
            // Layout counters: seqInRow counts cells in the row being built, each prompt adding a
            // label cell and a control cell, so four cells mean two prompts per row; rowsAdded
            // counts rows emitted, starting at 1 for the row under construction.
            int newRow = 0;
            int rowsAdded = 1;  // new report once we got to the 2nd row, then incremented
            int controlColumn = 0;
            int labelColumn = 0;
            int seqInRow = 0;
            int labelWidth = 150;
            int controlWidth = 150;
            int controlHeight = 0;
            // These track control cell widths, one pair for the first prompt of a row and one pair
            // for the second.
            double maxWidth = 0;
            double maxWidthRest = 0;
            double minWidth = 0;
            double minWidthRest = 0;

            System.DateTime today = DateTime.Today;
            today.ToShortDateString();
            Belvovan.Core.Logic.Scheduling.xcParameterInfo pr = new Belvovan.Core.Logic.Scheduling.xcParameterInfo();
            TableRow trRow = new TableRow();
            trRow.Height = Unit.Pixel(30);
            // Collects the ghost users delete checkboxes by name so their enablement can be linked
            // once every prompt exists.
            Dictionary<string, CheckBox> checkBoxes = null;

            // Parameters are laid out in their rptObj.xcParms order.
            for (int prCount = 0; prCount < rptObj.xcParms.Count; prCount++)
            {
                pr = rptObj.xcParms[prCount];

                // Three parameters are dropped by mode: the audit report's readFromArchive and the
                // file type report's DrillThruNumber in client OM, and the audit report's
                // deleteReport outside it.
                if (SPAccessC.isClientOM && rptObj.reportName == "xcrAuditReport" && pr.sName == "readFromArchive")
                {
                    continue;
                }

                if (!SPAccessC.isClientOM && rptObj.reportName == "xcrAuditReport" && pr.sName == "deleteReport")
                {
                    continue;
                }

                if (SPAccessC.isClientOM && rptObj.reportName == "xcrFileTypeStorageReport" && pr.sName == "DrillThruNumber") //Don't want people be able to use this in ClientOM
                {
                    continue;
                }

                // Hidden parameters get no cells at all.
                if (pr.bHidden)
                {
                    continue;
                }

                // Each call renders only parameters whose inAdvancedPanel matches advPanel, so the
                // main and advanced tables come from separate calls over the same list.
                if (advPanel && pr.inAdvancedPanel == true || !advPanel && pr.inAdvancedPanel == false)
                {
                    labelWidth = 0;
                    controlWidth = 0;
                    controlHeight = 0;
                    // Row, columns, width and height come from the definition as strings; anything
                    // that is not an integer counts as 0, meaning no explicit row and no explicit
                    // size.
                    if (!BaseCompareValidator.CanConvert(pr.sRow, ValidationDataType.Integer))
                    {
                        newRow = 0;
                    }
                    else
                    {
                        newRow = int.Parse(pr.sRow);
                    }
                    if (!BaseCompareValidator.CanConvert(pr.sControlColumn, ValidationDataType.Integer))
                    {
                        controlColumn = 0;
                    }
                    else
                    {
                        controlColumn = int.Parse(pr.sControlColumn);
                    }
                    if (!BaseCompareValidator.CanConvert(pr.sLabelColumn, ValidationDataType.Integer))
                    {
                        labelColumn = 0;
                    }
                    else
                    {
                        labelColumn = int.Parse(pr.sLabelColumn);
                    }

                    if (!BaseCompareValidator.CanConvert(pr.sLabelWidth, ValidationDataType.Integer))
                    {
                        labelWidth = 0;
                    }
                    else
                    {
                        labelWidth = int.Parse(pr.sLabelWidth);
                    }
                    if (!BaseCompareValidator.CanConvert(pr.sControlWidth, ValidationDataType.Integer))
                    {
                        controlWidth = 0;
                    }
                    else
                    {
                        controlWidth = int.Parse(pr.sControlWidth);
                    }

                    if (!BaseCompareValidator.CanConvert(pr.sControlHeight, ValidationDataType.Integer))
                    {
                        controlHeight = 0;
                    }
                    else
                    {
                        controlHeight = int.Parse(pr.sControlHeight);
                    }

                    // A row holding two prompts is closed before the next prompt starts; it is
                    // added only if some cell is visible, so prompts hidden for hosted forms leave
                    // no empty row, and rowsAdded advances either way.
                    if (seqInRow == 4)
                    {
                        if (trRow.Cells.Exists<TableCellCollection, TableCell>(cell => cell.Visible))
                        { // only insert rows with 1 visible cell
                            if (!advPanel)
                            {
                                tblPrompts.Rows.Add(trRow);
                            }
                            else
                            {
                                tblAdvPrompts.Rows.Add(trRow);
                            }
                        }
                        trRow = new TableRow();
                        trRow.Height = Unit.Pixel(30);
                        rowsAdded = rowsAdded + 1;
                        seqInRow = 0;
                    }

                    // A parameter asking for a later row flushes the current row and then empty
                    // rows until rowsAdded reaches it. For example, with rowsAdded 1 and sRow 3
                    // the loop adds the current row and one empty row, leaving rowsAdded at 3.
                    // Nothing is flushed while prCount is 0.
                    if (rowsAdded < newRow) // New row specification
                    {
                        for (int r = rowsAdded; r < newRow; r++)
                        {
                            if (prCount > 0)
                            {
                                if (!advPanel)
                                {
                                    tblPrompts.Rows.Add(trRow);
                                }
                                else
                                {
                                    tblAdvPrompts.Rows.Add(trRow);
                                }
                                trRow = new TableRow();
                                trRow.Height = Unit.Pixel(30);
                                seqInRow = 0;
                                rowsAdded = rowsAdded + 1;
                            }
                        }
                    }

                    // A prompt at label column 3 and control column 4 is pushed into the row's
                    // second half with 75-pixel blank cells: from seqInRow 0 two blanks are added,
                    // from seqInRow 1 one, so its label becomes the third cell.
                    if (labelColumn == 3 && controlColumn == 4 && seqInRow < 2) //Uneven Columns Adjustment
                    {
                        for (int r = seqInRow; r < labelColumn - 1; r++)
                        {
                            TableCell tcCell = new TableCell();
                            tcCell.Text = "";
                            tcCell.Width = 75;
                            trRow.Cells.Add(tcCell);
                            seqInRow++;
                        }
                    }


                    TableCell tdLabel = new TableCell(); //Create Cell with Prompt
                    // The label shows the prompt only for Left orientation; other orientations
                    // leave the cell empty.
                    tdLabel.Text = pr.sLabelOrientation == "Left" ? pr.sPrompt : "";
                    tdLabel.CssClass = "Label";

                    // Workaround to make only New Report prompts visible in different modes of operations---//
                    if (SPAccessC.isClientOM && pr.sName == "ListType")
                    {
                        tdLabel.Text = "";
                    }
                    //---------------------//

                    if (labelWidth > 0)
                    {
                        tdLabel.Width = labelWidth;
                    }

                    // Checkboxes carry their own text, and hidden text box prompts appear as
                    // labels, so their label cell stays empty but keeps a 125-pixel width unless
                    // the definition gives one.
                    if (pr.sControlType == "CheckBox" || pr.sControlType == "CheckBoxSpecial" || pr.sControlType == "CheckBoxEnabler" || pr.sControlType == "CheckBoxExternal" || pr.sName.ToUpper().StartsWith("HIDDEN_TEXTBOX_"))
                    {
                        tdLabel.Text = "";

                        if (labelWidth <= 0)
                        {
                            tdLabel.Width = 125;
                        }
                    }

                    // Cells 0 and 2 are the label positions in a two-prompt row, so labels there
                    // are right-aligned toward their controls.
                    if (seqInRow == 0 || seqInRow == 2)
                    {
                        tdLabel.Style.Add("text-align", "right");
                    }

                    // Labels beside controls other than combo boxes, drop downs and text boxes sit
                    // at the top of their cell.
                    if (pr.sControlType != "ComboBox" && pr.sControlType != "DropDown" && pr.sControlType != "TextBox" && pr.sLabelOrientation == "Left")
                    {
                        tdLabel.Style.Add("vertical-align", "top");
                    }
                    // With AUTHHOSTED set to forms, parameters marked hiddenForHosted keep both
                    // cells but make them invisible, and seqInRow still counts them.
                    if (pr.hiddenForHosted && galsaRio.Logic.CoreCommon.getAppSettings("AUTHHOSTED").ToLower() == "forms")
                    {
                        tdLabel.Visible = false;
                    }

                    trRow.Cells.Add(tdLabel);
                    seqInRow = seqInRow + 1;

                    TableCell td = new TableCell(); //The cell with the control

                    if (pr.hiddenForHosted && galsaRio.Logic.CoreCommon.getAppSettings("AUTHHOSTED").ToLower() == "forms")
                    {
                        td.Visible = false;
                    }

                    WebControl ctrl = null;
                    ImageButton ctrlHelpButton = null;
                    bool isLabelWorthy = false, isChecky = true, ddStyleOrient = false, isDatey = false; ;
                    // ddStyleOrient asks for 3 pixels of left padding on controls of reports
                    // containing a user picker; the user picker branch clears it for itself.
                    if (rptObj.containsUserPicker)
                    {
                        ddStyleOrient = true;
                    }

                    // DateTimePicker shares the DatePicker branch and ComboBox the DropDown
                    // branch; pr.sControlType still holds the original type for the checks inside
                    // those branches.
                    string h_controlType = pr.sControlType;
                    if (h_controlType == "DateTimePicker")
                    {
                        h_controlType = "DatePicker";
                    }
                    else if (h_controlType == "ComboBox")
                    {
                        h_controlType = "DropDown";
                    }

                    // deserveTooltip marks controls that get the Enter-key block after the switch,
                    // and isLabelWorthy marks controls that are named, sized and added to the cell
                    // after it.
                    bool deserveTooltip = false;
                    switch (h_controlType)
                    {
                        case "Label":
                            {
                                ctrlLabel = new xcLabel();
                                ctrlLabel.Text = pr.sPrompt;
                                ctrlLabel.ID = pr.sName;
                                td.Controls.Add(ctrlLabel);
                                ctrl = ctrlLabel;
                                isLabelWorthy = true;
                                // The activity range message uses the older resource text when
                                // USEACTIVITYDBDATES is off, and is hidden on version 16 or later,
                                // when online, or when no tree nodes are selected.
                                if (pr.sName.Equals("RangeDateActivityMessageLabel"))
                                {
                                    if (!galsaRio.Logic.SNames.IsTrue("USEACTIVITYDBDATES"))
                                    {
                                        ctrlLabel.Text = rptObj.GetResource("RANGE_ACTIVITY_LABEL_OLD");
                                    }

                                    bool TextLabelNotVisibe = SPVersion.Version >= 16 || SPAccessC.isOnline;
                                    
                                    if(!TextLabelNotVisibe)
                                    {
                                        TextLabelNotVisibe = TreeNodeSelections == null || TreeNodeSelections.Count == 0;
                                    }

                                    if (TextLabelNotVisibe)
                                    {
                                        ctrlLabel.Visible = false;
                                    }
                                }

                                break;
                            }
                        case "RadioButtonList":
                            {
                                System.Web.UI.WebControls.RadioButtonList myRadioButtonList = new RadioButtonList();
                                if (pr.choiceList != null)
                                {
                                    // The default is the index of the last choice equal to
                                    // sDefaultValue, or the first choice when none matches; empty
                                    // choices are still added but never match.
                                    int i = -1, defaultSelection = 0;
                                    foreach (string chcLst in pr.choiceList)
                                    {
                                        i++;
                                        if (!string.IsNullOrEmpty(chcLst))
                                        {
                                            if (pr.sDefaultValue == chcLst)
                                            {
                                                defaultSelection = i;
                                            }
                                        }
                                        myRadioButtonList.Items.Add(new ListItem(chcLst));
                                    }
                                    if (myRadioButtonList.Items.Count > 0)
                                    {
                                        myRadioButtonList.Items[defaultSelection].Selected = true;
                                    }
                                }
                                // Choices are laid out horizontally in two columns.
                                myRadioButtonList.RepeatDirection = RepeatDirection.Horizontal;
                                myRadioButtonList.RepeatColumns = 2;
                                myRadioButtonList.ID = pr.sName;
                                myRadioButtonList.Width = controlWidth;
                                td.Controls.Add(myRadioButtonList);
                                break;
                            }
                        case "DatePicker":
                            {
                                isDatey = true;

                                Telerik.Web.UI.RadDatePicker dp;
                                if (pr.sControlType == "DateTimePicker")
                                {
                                    dp = new Belvovan.Lib.xcDateTimePicker();
                                }
                                else
                                {
                                    dp = new Belvovan.Lib.xcDatePicker();
                                }

                                dp.Calendar.ShowRowHeaders = false;

                                dp.FocusedDate = DateTime.Today;

                                // A default beginning with =Today is relative to today and depends
                                // on report and parameter; any other default is parsed as a date
                                // and raised to the picker's minimum if below it.
                                if (!string.IsNullOrEmpty(pr.sDefaultValue))
                                {
                                    if (pr.sDefaultValue.StartsWith("=Today"))
                                    {
                                        // Start dates of the 30-day reports begin 30 days back.
                                        // For activity reports with a selection and a MinDate, the
                                        // start is MinDate when less than 30 days of data exist:
                                        // MinDate 12 days ago gives MinDate, MinDate 45 days ago
                                        // gives today minus 30.
                                        if (pr.sName == "StartDate" && pr.sControlType == "DatePicker" && (Minus30Reports.Contains(rptObj.reportName) || Minus30ReportsTodayInclusive.Contains(rptObj.reportName)))
                                        {
                                            if (TreeNodeSelections == null || TreeNodeSelections.Count == 0)
                                            {
                                                dp.SelectedDate = today.AddDays(-30);
                                            }
                                            else
                                            {
                                                if (Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation.IsActivityReport(this.reportName))
                                                {
                                                    if (dp != null)
                                                    {
                                                        if (this.MinDate != null)
                                                        {
                                                            TimeSpan tSpan = DateTime.Today - this.MinDate.GetValueOrDefault();
                                                            if (tSpan.Days >= 30)
                                                            {
                                                                dp.SelectedDate = today.AddDays(-30);
                                                            }
                                                            else
                                                            {
                                                                dp.SelectedDate = this.MinDate;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dp.SelectedDate = today.AddDays(-30);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    dp.SelectedDate = today.AddDays(-30);
                                                }
                                            }
                                        }
                                        else if (pr.sName == "EndDate" && pr.sControlType == "DatePicker" && Minus30Reports.Contains(rptObj.reportName))
                                        {
                                            if (TreeNodeSelections == null || TreeNodeSelections.Count == 0)
                                            {
                                                dp.SelectedDate = today.AddDays(-1);
                                            }
                                            else
                                            {
                                                if (Belvovan.Core.Logic.Operations.Analysis.ActivityMinDateOperation.IsActivityReport(this.reportName))
                                                {
                                                    if (dp != null)
                                                    {
                                                        if (this.MinDate != null)
                                                        {
                                                            TimeSpan span = DateTime.Today - dp.MinDate;
                                                            if (span.Days >= 1)
                                                            {
                                                                if (this.MinDate == DateTime.Today)
                                                                {
                                                                    dp.SelectedDate = DateTime.Today;
                                                                }
                                                                else
                                                                {
                                                                    dp.SelectedDate = today.AddDays(-1);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                dp.SelectedDate = DateTime.Today;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dp.SelectedDate = null;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    dp.SelectedDate = today.AddDays(-1);
                                                }
                                            }
                                        }
                                        else if (pr.sName == "EndDate" && pr.sControlType == "DateTimePicker" && PlusOneReports.Contains(rptObj.reportName))
                                        {
                                            dp.SelectedDate = today.AddDays(1);
                                        }
                                        else if (pr.sName == "EndDate" && rptObj.reportName == "xcrScheduledJobs")
                                        {
                                            dp.SelectedDate = today.AddDays(7);
                                        }
                                        else
                                        {
                                            dp.SelectedDate = today;
                                        }
                                    }
                                    else
                                    {
                                        DateTime theDate = DateTime.Parse(pr.sDefaultValue);
                                        if (theDate < dp.MinDate)
                                        {
                                            theDate = dp.MinDate;
                                        }
                                        dp.SelectedDate = theDate;
                                    }
                                }

                                // Retrieve current values from current selection
                                if (!string.IsNullOrEmpty(pr.sSetName))
                                {
                                    // A parameter tied to a data set takes its date from the first
                                    // row of that set, overriding the default; an empty set leaves
                                    // the default in place.
                                    string theValue = GetParameterDataSetValue(pr);
                                    if (theValue != null)
                                    {
                                        dp.SelectedDate = DateTime.Parse(theValue);
                                    }
                                }

                                // The storage report's AsOfDate is disabled with an explanatory
                                // tooltip when discovery is off.
                                if (pr.sName == "AsOfDate" && rptObj.reportName == "xcStorageReport" && !galsaRio.Logic.CoreCommon.isDiscoveryEnabled)
                                {

                                    dp.Enabled = false;
                                    dp.ToolTip = xcAdminResources.RequiresDiscovery2;
                                }

                                ctrl = dp;
                                isLabelWorthy = true;
                                // Enter in the date input is cancelled on the client so it does
                                // not submit the form.
                                dp.DateInput.Attributes["onkeydown"] = "return (event.keyCode!=13);";

                                break;
                            }
                        case "TextBox":
                            {
                                ctrlTB = new xcTextBox();
                                // =Today becomes today's short date string, and a default of -1,
                                // or 0 for Threshold, shows as an empty box.
                                if (!string.IsNullOrEmpty(pr.sDefaultValue))
                                {
                                    if (pr.sDefaultValue == "=Today")
                                    {
                                        ctrlTB.Text = DateTime.Today.ToShortDateString();
                                    }
                                    else if (pr.sDefaultValue == "-1")
                                    {
                                        ctrlTB.Text = "";
                                    }
                                    else if (pr.sName == "Threshold" && pr.sDefaultValue == "0")
                                    {
                                        ctrlTB.Text = "";
                                    }
                                    else
                                    {
                                        ctrlTB.Text = pr.sDefaultValue;
                                    }
                                }

                                // Retrieve current values from current selection
                                if (!string.IsNullOrEmpty(pr.sSetName))
                                {
                                    // As with dates, a data-set-backed value from the first row
                                    // replaces the default.
                                    string theValue = GetParameterDataSetValue(pr);
                                    if (theValue != null)
                                    {
                                        ctrlTB.Text = theValue;
                                    }
                                }

                                if (!string.IsNullOrEmpty(pr.sControlOption) && pr.sControlOption.ToLower() == "multiline") //Ok
                                {
                                    ctrlTB.TextMode = TextBoxMode.MultiLine;
                                }

                                ctrl = ctrlTB;
                                isLabelWorthy = true;

                                if (rptObj.containsUserPicker)
                                {
                                    ddStyleOrient = true;
                                }
                                deserveTooltip = true;
                                break;
                            }
                        case "HiddenTextBox":
                            // Hidden text box prompts whose names start with HIDDEN_TEXTBOX_ are
                            // rendered as plain labels showing the prompt; other prompts of this
                            // type get no control.
                            if (pr.sName.ToUpper().StartsWith("HIDDEN_TEXTBOX_"))
                            {
                                ctrlLabel = new xcLabel();
                                ctrlLabel.Text = pr.sPrompt;
                                ctrlLabel.ID = pr.sName;
                                td.Controls.Add(ctrlLabel);
                                ctrl = ctrlLabel;
                                isLabelWorthy = true;
                            }
                            break;
                        case "DropDown":
                            {
                                ctrlDDx = new xcDropDownList();

                                if (!string.IsNullOrEmpty(pr.sSetName)) // data set populates
                                {
                                    // BindDropDown binds the drop down just created, because
                                    // ctrlDDx was assigned immediately before.
                                    BindDropDown(pr);
                                    ctrlDDx.ID = pr.sName;

                                    if (pr.sDefaultValue != null)
                                    {
                                        if (isUserBAdmin && bBAPreventRealTime) // one item & only item must be cached data indicator
                                        {
                                            ctrlDDx.Items.Remove(0);
                                        }
                                        else
                                        {
                                            ctrlDDx.SelectedValue = pr.sDefaultValue;
                                        }
                                    }
                                    if (ddStyleOrient)
                                    {
                                        // hack
                                        ctrlDDx.Style.Add("padding-left", "3px");
                                    }
                                    if (controlWidth > 0)
                                    {
                                        ctrlDDx.Width = controlWidth;
                                        td.Width = ctrlDDx.Width;
                                    }
                                    if (controlHeight > 0)
                                    {
                                        ctrlDDx.Height = controlHeight;
                                        td.Height = ctrlDDx.Height;
                                    }
                                    td.Controls.Add(ctrlDDx);
                                }


                                if (pr.sDDValue.Count > 0) // this always gets added for certain reports that use weird non-data set populated dropdowns. Some maint required to differentiate. This should only apply to the other ones.
                                {
                                    // Static choices are appended as label and value pairs from
                                    // the definition, indexed by the label list, so both lists
                                    // must be the same length; only this path sets ctrl, so
                                    // data-set lists are placed in the cell above rather than
                                    // after the switch.
                                    for (int ddCount = 0; ddCount < pr.sDDLabel.Count; ddCount++)
                                    {
                                        ctrlDDx.Items.Add(new Telerik.Web.UI.RadComboBoxItem(pr.sDDLabel[ddCount].ToString(), pr.sDDValue[ddCount].ToString()));
                                    }
                                    if (pr.sDefaultValue != null)
                                    {
                                        ctrlDDx.SelectedValue = pr.sDefaultValue;
                                    }
                                    ctrl = ctrlDDx;
                                    isLabelWorthy = true;
                                }

                                // ComboBox prompts accept typed text, which DropDownListValidation
                                // then checks through Text instead of the selected index.
                                if (pr.sControlType == "ComboBox")
                                {
                                    ctrlDDx.AllowCustomText = true;
                                }
                                break;
                            }
                        case "UserPicker": // Include people picker
                            {

                                // Prompts named Users or User reuse the page's Users control;
                                // other names rely on a picker loaded for them below.
                                bool commonPeoplePicker = (pr.sName == "Users" || pr.sName == "User");

                                if (commonPeoplePicker)
                                {
                                    myPeopleEditor = Users;
                                    myPeopleEditor.Visible = true;
                                }

                                if (SPAccessC.isClientOM)
                                {
                                    // In client OM the browse button is hidden, status changes
                                    // refresh the prompt panel and the text saved by
                                    // PostBackCommon is restored.
                                    myPeopleEditor.ButonBrowse.Visible = false;
                                    myPeopleEditor.pplEditor.SetStatus += new SetStatusDelegate(pplEditor_SetStatus);

                                    if (PeoplePickerTextHolder != null)
                                    {
                                        ((xcTextBox)myPeopleEditor.pplEditor).Text = PeoplePickerTextHolder;
                                    }
                                }
                                else
                                {
                                    if (!commonPeoplePicker)
                                    {
                                        // Outside client OM a picker for any other name is loaded
                                        // from the layouts user control and initialized, and its
                                        // validator is switched off.
                                        myPeopleEditor = (PeopleEditorControl)LoadControl(galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "UserControls/PeopleEditorControl.ascx");
                                        myPeopleEditor.Initialize();
                                    }
                                    myPeopleEditor.pplEditor.SetValidatorEnabled(false);
                                }

                                if (this.IsPostBack)
                                {
                                    // On postbacks the picker is reloaded before its settings are
                                    // applied again.
                                    myPeopleEditor.xcReport_Reload();
                                }

                                // The common picker keeps the ID Users so PostBackCommon and the
                                // validators find it by that name.
                                myPeopleEditor.ID = commonPeoplePicker ? "Users" : pr.sName;
                                myPeopleEditor.pplEditor.SetAllowTypeIn(true);
                                myPeopleEditor.pplEditor.SetEnabled(true);

                                if (pr.bAllowBlank)
                                {
                                    myPeopleEditor.pplEditor.SetAllowEmpty(true);
                                }

                                ((ImageButton)myPeopleEditor.FindControl("pplEditor_checkNames")).Enabled = true;
                                ((ImageButton)myPeopleEditor.FindControl("btnBrowse")).Enabled = true;

                                ddStyleOrient = false;

                                // Width comes from the definition when given, otherwise the cell
                                // is 250 pixels; height is set only when given.
                                if (controlWidth > 0)
                                {
                                    ((WebControl)myPeopleEditor.pplEditor).Width = controlWidth;
                                    td.Width = ((WebControl)myPeopleEditor.pplEditor).Width;
                                }
                                else
                                {
                                    td.Width = 250;
                                }
                                if (controlHeight > 0)
                                {
                                    ((WebControl)myPeopleEditor.pplEditor).Height = controlHeight;
                                    td.Height = ((WebControl)myPeopleEditor.pplEditor).Height;
                                }

                                // On the control point policies report non-farm-admins can still
                                // type names but lose the browse and check-names buttons;
                                // PeopleEditorValidation fills in the current user when they leave
                                // the picker empty.
                                if (reportName == "xcrControlPointPolicies")
                                {
                                    if (Belvovan.AdminBridge.Logic.Bridge.DetailsA.isUserFarmAdministrator())
                                    {
                                        td.Controls.Add(myPeopleEditor);
                                    }
                                    else
                                    {
                                        myPeopleEditor.pplEditor.SetEnabled(true);
                                        myPeopleEditor.ButonBrowse.Enabled = false;
                                        myPeopleEditor.ButtonCheckNames.Enabled = false;
                                        td.Controls.Add(myPeopleEditor);
                                    }
                                }
                                else
                                {
                                    td.Controls.Add(myPeopleEditor);
                                }



                                // SINGLEUSER limits the picker to one entity on the client as well
                                // as in PeopleEditorValidation.
                                if (pr.sValidationType == "SINGLEUSER")
                                {
                                    myPeopleEditor.pplEditor.SetMultiSelect(false);
                                    myPeopleEditor.pplEditor.SetMaximumEntities(1);
                                    myPeopleEditor.MultiSelect = false;
                                }
                                if (!string.IsNullOrEmpty(pr.sDefaultValue))
                                {
                                    myPeopleEditor.pplEditor.SetCommaSeparatedAccounts(pr.sDefaultValue);
                                }
                                // For reports in the profile property list the custom selection
                                // button appears outside client OM, and a saved profile property
                                // is restored into the hidden field as name, value and display
                                // name joined by colons, the same form PeopleEditorValidation
                                // splits.
                                if (reportsThatNeedProfilePropertyOption.Contains(this.reportName))
                                {
                                    if (!SPAccessC.isClientOM)
                                    {
                                        myPeopleEditor.ButtonCustomSelection.Visible = true;
                                    }
                                    HtmlInputHidden hidden = myPeopleEditor.ProfilePropSelection;
                                    if (hidden != null && rptObj.htParmValues.ContainsKey("userProfilePropertyName") && rptObj.htParmValues["userProfilePropertyName"].ToString() != string.Empty)
                                    {
                                        hidden.Value = rptObj.htParmValues["userProfilePropertyName"] + ":" + rptObj.htParmValues["userProfilePropertyValue"] + ":" + rptObj.htParmValues["userProfilePropertyDisplayName"];
                                    }

                                    // The caller is identified by name from the stack; when the
                                    // prompts are rebuilt from a method named reset_Click the
                                    // profile selection and the accounts are cleared.
                                    if (new System.Diagnostics.StackFrame(1, true).GetMethod().Name == "reset_Click")
                                    {
                                        hidden.Value = string.Empty;
                                        myPeopleEditor.pplEditor.SetCommaSeparatedAccounts("");
                                    }
                                }
                                if (pr.sLabelOrientation == "Top")
                                {
                                    td.Style.Add("vertical-align", "top");
                                }

                                break;
                            }
                        case "CheckBoxSpecial"://isCached or IncludeImplicit. Also IncludeADGroups
                            {
                                // Unless CachedCheckboxDisabled has already fixed its state,
                                // isCached is enabled and checked by default when bFarmOrWap is
                                // set or for the three rights reports, with a stored true or false
                                // value overriding the default; elsewhere it is disabled and
                                // unchecked.
                                if (pr.sName == "isCached")
                                {
                                    if (!CachedCheckboxDisabled(ctrlCBisCached))
                                    {
                                        if (bFarmOrWap || rptObj.reportName == "xcrRightsByUserSite" || rptObj.reportName == "xcrRightsBySiteUser" || rptObj.reportName == "xcrRightsBySiteOrUser")
                                        {
                                            ctrlCBisCached.Enabled = true;
                                            ctrlCBisCached.Checked = true; //Default
                                            if (rptObj.htParmValues.ContainsKey("isCached"))
                                            {
                                                ctrlCBisCached.Checked = rptObj.htParmValues["isCached"].ToString().ToLower() == "true";
                                            }
                                        }
                                        else
                                        {
                                            ctrlCBisCached.Enabled = false;
                                            ctrlCBisCached.Checked = false;
                                        }
                                    }

                                    ctrlCB = ctrlCBisCached;
                                }

                                // IncludeImplicit is offered only when AD groups are shown and the
                                // run is not cached, defaulting from the definition; otherwise it
                                // is off, and hidden as well when AD groups are not shown.
                                // Business admins barred from real-time runs always get it off and
                                // disabled.
                                if (pr.sName == "IncludeImplicit")
                                {
                                    if (bShowADGroups)
                                    {
                                        if (ctrlCBisCached.Checked)
                                        {
                                            ctrlCBIncludeImplicit.Enabled = false;
                                            ctrlCBIncludeImplicit.Checked = false;
                                        }
                                        else
                                        {
                                            ctrlCBIncludeImplicit.Enabled = true;
                                            if (pr.sDefaultValue.ToLower() == "true")
                                            {
                                                ctrlCBIncludeImplicit.Checked = true;
                                            }
                                            else
                                            {
                                                ctrlCBIncludeImplicit.Checked = false;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        ctrlCBIncludeImplicit.Enabled = false;
                                        ctrlCBIncludeImplicit.Checked = false;
                                        ctrlCBIncludeImplicit.Visible = false;
                                    }

                                    if (isUserBAdmin && bBAPreventRealTime)
                                    {
                                        ctrlCBIncludeImplicit.Checked = false;
                                        ctrlCBIncludeImplicit.Enabled = false;
                                    }

                                    ctrlCB = ctrlCBIncludeImplicit;
                                }

                                if (pr.sName == "IncludeSPGroups" || pr.sName == "IncludeADGroups")
                                {
                                    // IncludeSPGroups defaults from the definition unless a stored
                                    // value exists, in which case only a stored true checks it;
                                    // IncludeADGroups is checked only by a stored true.
                                    if (pr.sName == "IncludeSPGroups")
                                    {
                                        bool bCheck = pr.sDefaultValue.ToLower() == "true" ? true : false;
                                        if (rptObj.htParmValues.ContainsKey("IncludeSPGroups"))
                                        {
                                            bCheck = false;
                                            if (rptObj.htParmValues["IncludeSPGroups"].ToString().ToLower() == "true")
                                            {
                                                bCheck = true;
                                            }
                                        }
                                        ctrlCBIncludeSPGroups.Checked = bCheck;
                                        ctrlCB = ctrlCBIncludeSPGroups;
                                    }
                                    if (pr.sName == "IncludeADGroups")
                                    {
                                        bool bCheck = false;
                                        if (rptObj.htParmValues.ContainsKey("IncludeADGroups"))
                                        {
                                            if (rptObj.htParmValues["IncludeADGroups"].ToString().ToLower() == "true")
                                            {
                                                bCheck = true;
                                            }
                                        }
                                        ctrlCBIncludeADGroups.Checked = bCheck;
                                        ctrlCB = ctrlCBIncludeADGroups;
                                    }
                                }

                                // Whichever shared checkbox was chosen takes the parameter's ID
                                // and prompt text, so its ID matches the name that validators and
                                // enabler handlers look up.
                                ctrlCB.ID = pr.sName;
                                ctrlCB.Text = pr.sPrompt;
                                ctrlCB.Font.Bold = false;
                                td.Controls.Add(ctrlCB);
                                ctrl = ctrlCB;
                                deserveTooltip = true;
                                break;
                            }
                        case "MultiSelectListBox":
                            {
                                // Did not work for xcrGhostUser in which the listbox was to be applied externally.
                                if (!SPAccessC.isClientOM || pr.sName != "ListType")
                                {
                                    ctrlLB = new xcListBox();
                                    if (controlHeight > 0)
                                    {
                                        ctrlLB.Height = Unit.Pixel(controlHeight);
                                    }
                                    else
                                    {
                                        ctrlLB.Height = Unit.Pixel(110); // default a bit higher. Does not impact offsetting as a performance feature.
                                    }
                                    ctrlLB.SelectionMode = Telerik.Web.UI.ListBoxSelectionMode.Multiple;
                                    ctrlLB.Font.Name = "Tahoma";
                                    ctrlLB.Font.Names = new string[] { "Tahoma" };

                                    if (!string.IsNullOrEmpty(pr.sSetName))
                                    {
                                        BindDropDown(pr);
                                    }

                                    Dictionary<string, int> codeToIndex = new Dictionary<string, int>();  // takes 1ms, but huge memory + performance boost
                                    
                                    // The value-to-index map lets comma-separated defaults be
                                    // applied without scanning the list per value; Dictionary.Add
                                    // needs every non-empty item value to be unique within the
                                    // list.
                                    foreach (Telerik.Web.UI.RadListBoxItem arlbi in ctrlLB.Items)
                                    {
                                        if (!string.IsNullOrEmpty(arlbi.Value))
                                        {
                                            codeToIndex.Add(arlbi.Value, arlbi.Index);
                                        }
                                    }

                                    ctrl = ctrlLB;
                                    isLabelWorthy = true;
                                    // The web parts name list is filled from the database into
                                    // this listbox after any data-set binding.
                                    if (pr.sName == "WebPartsNames")
                                    {
                                        PopulateDDs();
                                    }
                                    if (pr.sDefaultValue != null) // Inforce default
                                    {
                                        // A single default goes through SelectedValue; a list such
                                        // as A,C selects the items with values A and C and ignores
                                        // values not present.
                                        if (!pr.sDefaultValue.Contains(","))
                                        {
                                            ctrlLB.SelectedValue = pr.sDefaultValue;
                                        }
                                        else
                                        {
                                            string[] aDef = pr.sDefaultValue.Split(',');
                                            for (int ddx = 0; ddx < aDef.Length; ddx++)
                                            {
                                                string theGuy = aDef[ddx];
                                                if (codeToIndex.ContainsKey(theGuy))
                                                {
                                                    if (ctrlLB.Items[codeToIndex[theGuy]] != null)
                                                    {
                                                        ctrlLB.Items[codeToIndex[theGuy]].Selected = true;
                                                    }
                                                }
                                            }
                                        }


                                    }
                                    if (ctrlLB.SelectedItems.Count == 0 && pr.sName == "SelectFeatures") //To add trailing All after getting all 
                                    {
                                        ctrlLB.Items[0].Selected = true; //Selecting the ALL option in the list
                                    }

                                    // The activity by document and by user reports select the
                                    // first item when ExcludeFileNames is all and the second when
                                    // it is none, which depends on those items sitting in those
                                    // positions.
                                    if (rptObj.reportName == "xcrActivityByDoc" || rptObj.reportName == "xcrActivityByUser")
                                    {
                                        if (rptObj.htParmValues["ExcludeFileNames"].ToString().ToLower() == "all")
                                        {
                                            ctrlLB.Items[0].Selected = true;
                                        }
                                        if (rptObj.htParmValues["ExcludeFileNames"].ToString().ToLower() == "none")
                                        {
                                            ctrlLB.Items[1].Selected = true;
                                        }
                                    }
                                    deserveTooltip = true;
                                }
                            }
                            break;
                        case "CheckBoxEnabler": //Used for Include Libraries Option and Include Lists Option in FarmHierarchy Report
                            // The enabler box takes its parameter's stored true or false value and
                            // defaults to unchecked; for an isCached enabler,
                            // CachedCheckboxDisabled may keep its own state instead.
                            ctrlCBEnabler.ID = pr.sName;
                            ctrlCBEnabler.Text = pr.sPrompt;
                            if (pr.sName != "isCached" || (pr.sName == "isCached" && !CachedCheckboxDisabled(ctrlCBEnabler)))
                            {
                                ctrlCBEnabler.Enabled = true;
                                ctrlCBEnabler.Checked = false;
                                if (rptObj.htParmValues.ContainsKey(pr.sName) && rptObj.htParmValues[pr.sName].ToString().ToLower() == "true")
                                {
                                    ctrlCBEnabler.Checked = true;
                                }
                                else
                                {
                                    ctrlCBEnabler.Checked = false;
                                }
                            }
                            ctrlCBEnabler.Font.Bold = false;
                            ctrlCB = ctrlCBEnabler;
                            td.Controls.Add(ctrlCB);
                            ctrl = ctrlCB;
                            deserveTooltip = true;
                            break;
                        case "CheckBoxExternal":
                            // The external users checkbox exists only online; otherwise the cell
                            // stays empty.
                            if (!SPAccessC.isOnline)
                                break;

                            ctrlExternalUsers.ID = pr.sName;
                            ctrlExternalUsers.Text = pr.sPrompt;
                            ctrlExternalUsers.Enabled = true;
                            ctrlExternalUsers.Checked = false;
                            ctrlExternalUsers.Font.Bold = false;
                            ctrlCB = ctrlExternalUsers;
                            td.Controls.Add(ctrlCB);
                            ctrl = ctrlCB;
                            deserveTooltip = true;
                            break;
                        default:
                            if (rptObj.reportName == "xcrFarmHierarchy" && pr.sName == "FH_FOLDERSITEMS")//Checkbox Option Include Folders or Items is only used in FarmHierarchy Report
                            {
                                ctrlCBIncludeFoldersItems.ID = pr.sName;
                                ctrlCBIncludeFoldersItems.Text = pr.sPrompt;
                                ctrlCBIncludeFoldersItems.Enabled = true;
                                ctrlCBIncludeFoldersItems.Checked = false;
                                ctrlCB = ctrlCBIncludeFoldersItems;
                            }
                            else if ((rptObj.reportName == "xcrFarmHierarchy" && pr.sName == "IncludeLists"))
                            {
                                ctrlCBIncludeLists.ID = pr.sName;
                                ctrlCBIncludeLists.Text = pr.sPrompt;
                                ctrlCBIncludeLists.Enabled = true;
                                ctrlCBIncludeLists.Checked = false;
                                ctrlCB = ctrlCBIncludeLists;
                            }
                            else
                            {
                                // Any other parameter gets a new checkbox with the parameter's ID
                                // and prompt, unchecked and enabled.
                                ctrlCB = new xcCheckBox();
                                ctrlCB.ID = pr.sName;
                                ctrlCB.Text = pr.sPrompt;
                                ctrlCB.Checked = false;
                                ctrlCB.Enabled = true;
                            }

                            // BA DELETE PROHIBIT
                            if (rptObj.reportName == "xcrGhostUsers")
                            {
                                // Business admins lose the ghost users delete options when
                                // BAPreventDelete is true.
                                if ((pr.sName == "CreateDeleteJob" || pr.sName == "DeleteAlerts" || pr.sName == "DeleteMySites"))
                                {
                                    if (isUserBAdmin && galsaRio.Logic.CoreCommon.getAppSettings("BAPreventDelete").ToLower() == "true")
                                    {
                                        ctrlCB.Visible = false;
                                    }
                                }
                            }

                            if (rptObj.reportName == "xcrGhostUsers" && (pr.sName == "CreateDeleteJob" || pr.sName == "DeleteAlerts" || pr.sName == "DeleteMySites"))
                            {
                                // The three delete options are recorded for linking after the
                                // loop, and the two sub-options right-align their row.
                                if (checkBoxes == null)
                                {
                                    checkBoxes = new Dictionary<string, CheckBox>();

                                }
                                if (pr.sName == "DeleteAlerts" || pr.sName == "DeleteMySites")
                                {
                                    trRow.HorizontalAlign = HorizontalAlign.Right;
                                }
                                checkBoxes.Add(pr.sName, ctrlCB);
                            }

                            if (rptObj.reportName == "xcrGhostUsers" && SPAccessC.isClientOM)
                            {
                                // In client OM the ghost users report disables the
                                // LimitOrphansByType drop down when that is the last one built.
                                string ctrlName = "LimitOrphansByType";

                                if (ctrlDDx != null && ctrlDDx.ID.Equals(ctrlName))
                                {
                                    ctrlDDx.Enabled = false;
                                }
                            }

                            //Run Report Buttons Grayed Out for Navigational Reports in Client OM
                            if (rptObj.reportName == "xcrSummaryReport" && SPAccessC.isClientOM)
                            {
                                // In client OM the summary report disables the last drop down
                                // built and hides the DisplayWMI checkbox.
                                ctrlDDx.Enabled = false;
                                string ctrlName = "DisplayWMI";
                                if (ctrlCB != null && ctrlCB.ID.Equals(ctrlName))
                                {
                                    ctrlCB.Visible = false;
                                }
                            }

                            // IS CACHED - Apply default based on Report Definition. This is based on the prompts collection.
                            if (pr.sName == "isCached" && !CachedCheckboxDisabled(ctrlCB))
                            {
                                // When bFarmOrWap is set the box is enabled: the web parts reports
                                // honour EXCLUDEWEBPARTS and otherwise take the carried-in value
                                // unless sCachedFromHt is None, and other reports follow the
                                // definition. Without it only the web parts and scan results
                                // reports allow caching, and the rest disable and uncheck it.
                                if (bFarmOrWap)
                                {
                                    if (rptObj.reportName == "xcrWebPartsBySite" || rptObj.reportName == "xcrWebPartsByPart")
                                    {
                                        ctrlCB.Enabled = true;
                                        if (galsaRio.Logic.SNames.IsTrue("EXCLUDEWEBPARTS"))
                                        {
                                            ctrlCB.Enabled = false; // based on web.config setting - override default, eg isCached
                                            ctrlCB.Checked = false;
                                        }
                                        else if (sCachedFromHt != "None")
                                        {
                                            ctrlCB.Checked = bIsCachedFromHt;
                                        }
                                        else
                                        {
                                            ctrlCB.Checked = true; //Default
                                            if (pr.sDefaultValue.ToLower() == "true")
                                            {
                                                ctrlCB.Checked = true;
                                            }
                                            else
                                            {
                                                ctrlCB.Checked = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ctrlCB.Enabled = true;
                                        if (pr.sDefaultValue.ToLower() == "true")
                                        {
                                            ctrlCB.Checked = true;
                                        }
                                        else
                                        {
                                            ctrlCB.Checked = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if (rptObj.reportName == "xcrWebPartsBySite" || rptObj.reportName == "xcrWebPartsByPart" || rptObj.reportName == "xcrScanResultsByScope" || rptObj.reportName == "xcrScanResultsByTerms")
                                    {
                                        ctrlCB.Enabled = true;

                                        if (galsaRio.Logic.SNames.IsTrue("EXCLUDEWEBPARTS") && (rptObj.reportName == "xcrWebPartsBySite" || rptObj.reportName == "xcrWebPartsByPart"))
                                        {
                                            ctrlCB.Enabled = false; // based on web.config setting - override default, eg isCached
                                            ctrlCB.Checked = false;
                                        }
                                        else if (sCachedFromHt != "None")
                                        {
                                            ctrlCB.Checked = bIsCachedFromHt;
                                        }
                                        else
                                        {
                                            ctrlCB.Checked = true; //Default
                                        }
                                    }
                                    else
                                    {
                                        ctrlCB.Enabled = false;
                                        ctrlCB.Checked = false;
                                    }
                                }
                            }

                            if (pr.sName == "readFromArchive") // prevent checkbox from being enabled if archive log not configured and discovery is not enabled

                            {
                                // The archive option needs both an archive audit log connection
                                // string and discovery; when either is missing it is disabled with
                                // a tooltip naming the requirement, and when both exist the
                                // parameter's stored columns are set to 3 for layouts that read
                                // this pr later.
                                bool lEnabled = true;
                                string lToolTip = "";

                                if (string.IsNullOrEmpty(Belvovan.Lib.LibCommon.getAppSettings("ArchiveAuditLogConnectionString")))
                                {
                                    lEnabled = false;
                                    lToolTip = "Requires Archive AuditLog Connection Config Setting";
                                }
                                else if (lEnabled && !galsaRio.Logic.CoreCommon.isDiscoveryEnabled)
                                {
                                    lEnabled = false;
                                    lToolTip = xcAdminResources.RequiresDiscovery2;
                                }
                                else
                                {
                                    pr.sControlColumn = "3";
                                    pr.sLabelColumn = "3";
                                }
                                ctrlCB.Enabled = lEnabled;
                                ctrlCB.ToolTip = lToolTip;
                            }

                            if (pr.sName != "readFromArchive" && pr.sName != "isCached")
                            {

                                // Other generic checkboxes start from the definition default,
                                // checked only for a case-insensitive true.
                                if (string.IsNullOrEmpty(pr.sDefaultValue))
                                {
                                    ctrlCB.Checked = false;
                                }
                                else if (pr.sDefaultValue.ToLower() == "true")
                                {
                                    ctrlCB.Checked = true;
                                }
                                else
                                {
                                    ctrlCB.Checked = false;
                                }
                            }

                            if (pr.sName == "DrillAsNew")
                            {
                                // DrillAsNew always starts checked, and its visibility follows
                                // USEINTERACTIVEMODE.
                                ctrlCB.Text = "Open Report in Interactive Mode";
                                ctrlCB.Visible = galsaRio.Logic.CoreCommon.getAppSettings("USEINTERACTIVEMODE").ToLower() == "true" ? true : false;
                                ctrlCB.Checked = true;
                            }

                            // Update for list/library quick search
                            if (pr.sName == "IncludeListsandItems" && (rptObj.htParmValues)["listguid"] != null)
                            {
                                // When a listguid value is present, as from a list quick search,
                                // the list-and-items option is forced on and locked.
                                ctrlCB.Checked = true;
                                ctrlCB.Enabled = false;
                            }
                            ctrlCB.Font.Bold = false;
                            td.Controls.Add(ctrlCB);
                            // Vertical alignment is applied when it is anything but Center and
                            // converts to the page enum.
                            VerticalAlign valign = VerticalAlign.NotSet;
                            if (pr.sVerticalAlignment != Belvovan.Core.Logic.Scheduling.VerticalAlignment.Center && TryGetVerticalAlign(pr.sVerticalAlignment, out valign))
                            {
                                td.VerticalAlign = valign;
                            }
                            ctrl = ctrlCB;
                            deserveTooltip = true;
                            break;
                    }

                    if (ctrl != null && deserveTooltip)
                    {
                        ctrl.Attributes["onkeydown"] = "return (event.keyCode!=13);"; // all these controls can keydown when entering a number and launch report incorrectly on enter button
                    }

                    // Label-worthy controls get the parameter ID, the definition's sizes with the
                    // cell matched to them, extra height and padding for date pickers and the
                    // user-picker padding, and are then added to the cell.
                    if (isLabelWorthy && ctrl != null)
                    {
                        ctrl.ID = pr.sName;
                        ctrl.Visible = isChecky;
                        if (controlWidth > 0)
                        {
                            ctrl.Width = controlWidth;
                            td.Width = ctrl.Width;
                        }
                        if (controlHeight > 0)
                        {
                            ctrl.Height = controlHeight;
                            td.Height = ctrl.Height;
                        }
                        if (isDatey)
                        {
                            ctrl.Style.Add("Height", "24px");
                            ctrl.Style.Add("padding-bottom", "3px");
                        }
                        if (ddStyleOrient)
                        {
                            // hack
                            ctrl.Style.Add("padding-left", "3px");
                        }
                        td.Controls.Add(ctrl);

                    }

                    if (td.Controls.Count > 0)
                    {
                        // The first control in the cell is taken as the prompt control; a help
                        // button is added only when it is a web control and its help resource has
                        // text.
                        ctrl = td.Controls[0] as WebControl;
                        ctrlHelpButton = null;
                        string helpText = null;
                        if (ctrl != null && !string.IsNullOrEmpty(pr.sHelpResourceName))
                        {
                            helpText = rptObj.GetResource(pr.sHelpResourceName);

                            if (!string.IsNullOrEmpty(helpText) && helpText.Trim() != string.Empty)
                            {
                                ctrlHelpButton = new ImageButton();
                                ctrlHelpButton.ImageUrl = "Images/info.png";
                                ctrlHelpButton.Height = Unit.Pixel(18);
                                ctrlHelpButton.Width = Unit.Pixel(18);
                                // The help button ID is the control ID in lower case plus _help,
                                // and dictHelp keeps the first parameter registered under an ID
                                // for btnShowHelp_Click; the button mirrors the control's
                                // visibility and enabled state.
                                ctrlHelpButton.ID = ctrl.ID.ToLower() + "_help";
                                ctrlHelpButton.Visible = ctrl.Visible;
                                ctrlHelpButton.Enabled = ctrl.Enabled;
                                ctrlHelpButton.Style.Add("padding-left", "3px");
                                ctrlHelpButton.Click += new ImageClickEventHandler(btnShowHelp_Click);

                                if (!dictHelp.ContainsKey(ctrlHelpButton.ID))
                                {
                                    dictHelp.Add(ctrlHelpButton.ID, pr);
                                }
                            }
                        }

                        if (ctrlHelpButton != null)
                        {
                            td.Controls.Add(ctrlHelpButton);
                            td.Wrap = false;
                        }
                    }

                    double calccontrolWidth = 0;
                    bool hasHelpButton = false;

                    // The needed cell width is the sum of the controls' widths, a help button
                    // counting only after a sized control, plus 10 pixels, and never less than the
                    // cell's own width; for example a 150-pixel control with an 18-pixel help
                    // button gives 178.
                    for (int i = 0; i < td.Controls.Count; i++)
                    {
                        if (td.Controls[i] is WebControl)
                        {
                            if (td.Controls[i] is ImageButton)
                            {
                                hasHelpButton = true;
                                if (calccontrolWidth > 0)
                                {
                                    calccontrolWidth = calccontrolWidth + (td.Controls[i] as WebControl).Width.Value; // puts a 'barely readable' 5x5 square next tiny square box to help
                                }
                            }
                            else
                            {
                                calccontrolWidth = calccontrolWidth + (td.Controls[i] as WebControl).Width.Value;
                            }
                        }
                    }

                    if (calccontrolWidth > 0)
                    {
                        calccontrolWidth = calccontrolWidth + 10;
                    }
                    if (calccontrolWidth < td.Width.Value)
                    {
                        calccontrolWidth = td.Width.Value;
                    }



                    // After the label cell seqInRow is 1 or 3, so values up to 2 belong to the
                    // row's first prompt and the rest to its second.
                    if (seqInRow <= 2)
                    {
                        if (maxWidth < calccontrolWidth)
                        {
                            maxWidth = calccontrolWidth;
                        }
                        if (minWidth > calccontrolWidth)
                        {
                            minWidth = calccontrolWidth;
                        }
                    }
                    else
                    {
                        if (maxWidthRest < calccontrolWidth)
                        {
                            maxWidthRest = calccontrolWidth;
                        }
                        if (minWidthRest > calccontrolWidth)
                        {
                            minWidthRest = calccontrolWidth;
                        }
                    }

                    trRow.Cells.Add(td);
                    seqInRow = seqInRow + 1;
                }
            }

            // A partly filled last row is flushed into the table chosen by advPanel.
            if (seqInRow > 0)
            {
                if (!advPanel)
                {
                    tblPrompts.Rows.Add(trRow);
                }
                else
                {
                    tblAdvPrompts.Rows.Add(trRow);
                }
            }

            if (rptObj.reportName == "xcrGhostUsers")
            {
                // The delete options are linked only when all three were rendered: CreateDeleteJob
                // posts back on change, and its state, read from the posted form in
                // ReportPage_Load, sets it and enables or disables the two sub-options.
                if (checkBoxes != null && checkBoxes.Count >= 3)
                {
                    CheckBox cBoxFirst = checkBoxes["CreateDeleteJob"];
                    CheckBox cBoxSecond = checkBoxes["DeleteAlerts"];
                    CheckBox cBoxThird = checkBoxes["DeleteMySites"];
                    cBoxFirst.AutoPostBack = true;
                    if (CreateDeleteUserjobOrphanReport)
                    {
                        cBoxFirst.Checked = true;
                        cBoxSecond.Enabled = true;
                        cBoxThird.Enabled = true;

                    }
                    else
                    {
                        cBoxFirst.Checked = false;
                        cBoxSecond.Enabled = false;
                        cBoxThird.Enabled = false;
                    }

                    pnlPrompts.Update();
                }
            }

        }
        /// <summary>
        /// Returns true when it has set the checkbox's state itself, so callers skip their own
        /// defaults. Without discovery the box is disabled, unchecked and given the discovery
        /// tooltip; for business admins barred from real-time runs the shared isCached box is
        /// checked and the given box disabled.
        /// </summary>
        private bool CachedCheckboxDisabled(Belvovan.Lib.xcCheckBox cb)
        {
            if (!galsaRio.Logic.CoreCommon.isDiscoveryEnabled)
            {
                cb.Enabled = false;
                cb.Checked = false;
                cb.ToolTip = xcAdminResources.RequiresDiscovery2;
                return true;
            }
            else if (isUserBAdmin && bBAPreventRealTime)
            { // real-time not allowed for BA when selected for new reporst - cached report has other prompt  - Not applicable for
                ctrlCBisCached.Checked = true;
                cb.Enabled = false;
                return true;
            }
            return false;
        }

        /// <summary>
                /// Validates the table content.
        /// </summary>
        /// <param name="tbl">The TBL.</param>
        /// <param name="bGotStartDt">if set to <c>true</c> [b got start dt].</param>
        /// <param name="bGotEndDt">if set to <c>true</c> [b got end dt].</param>
        /// <param name="compareStart">The compare start.</param>
        /// <param name="compareEnd">The compare end.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="cached"></param>
        /// <returns>A bool telling whether the table content is validated.</returns>
        public virtual bool ValidateTableContent(System.Web.UI.WebControls.Table tbl, ref bool bGotStartDt, ref bool bGotEndDt, ref DateTime compareStart, ref DateTime compareEnd, ref int nMsg, ref bool cached, ref bool profileseld)
        {
            // bReturn starts true and each validator may clear it; messages go into sMessage at
            // nMsg, which the caller supplies and which advances by one per message.
            bool bReturn = true;
            Control ctrl;
            bool bDrillNew = false;

            Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo = new Belvovan.Core.Logic.Scheduling.xcParameterInfo();


            // Only the first 12 of the 20 message slots are cleared here.
            Array.Clear(sMessage, 0, 12);
            int testNum = 0;
            double testNumD = 0;

            string sUsers = "";
            string sListBoxValues = "";

            // Each cell is checked through its first control only, which is the prompt control
            // because help buttons are appended after it; cells without child controls are
            // skipped.
            foreach (TableRow tr in tbl.Rows)
            {
                foreach (TableCell tc in tr.Cells)
                {
                    if (tc.HasControls())
                    {
                        ctrl = tc.Controls[0];
                        // The definition is found by matching the control ID to a parameter name;
                        // a control with no match gets an empty definition.
                        paramInfo = GetParamInfoFromList(ctrl.ID, rptObj);
                        // Dispatch uses the runtime type's full name, so only these exact types
                        // reach the four validators.
                        switch (ctrl.GetType().ToString().Trim())
                        {
                            case "Belvovan.Lib.xcDropDownList":

                                DropDownListValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg);
                                break;

                            case "Belvovan.Lib.xcTextBox":

                                TextBoxValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg, ref testNum, ref testNumD);
                                break;

                            case "Belvovan.Lib.xcCheckBox":

                                CheckBoxValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg, ref bDrillNew, ref cached);
                                break;

                            case "Belvovan.Lib.xcListBox":
                                ListBoxValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg, ref sListBoxValues);
                                break;

                        } // End switch

                        // Date pickers, radio lists and people pickers are matched by type after
                        // the switch; a radio list stores its selected value directly.
                        if (ctrl is Telerik.Web.UI.RadDatePicker)
                        {
                            DatePickerValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg, ref bGotStartDt, ref bGotEndDt, ref compareStart, ref compareEnd);

                        } // end if datepicker

                        else if (ctrl is RadioButtonList)
                        {
                            RadioButtonList rbList = ctrl as RadioButtonList;
                            rptObj.htParmValues[rbList.ID] = rbList.SelectedValue;
                        }

                        else if (ctrl.GetType().BaseType.FullName == "xcAdmin.PeopleEditorControl")
                        {
                            // A people picker is recognised by its base type's full name.
                            PeopleEditorValidation(ref ctrl, rptObj, ref paramInfo, ref bReturn, ref sMessage, ref nMsg, ref sUsers, ref profileseld);
                        }
                    }
                }
            }
            // When no DrillAsNew checkbox was validated, DrillAsNew is stored as true, so re-runs
            // of reports without that prompt still drill as new.
            if (!bDrillNew)
            {
                // Used for re-run
                if (rptObj.htParmValues.ContainsKey("DrillAsNew"))
                {
                    rptObj.htParmValues["DrillAsNew"] = true;
                }
                else
                {
                    rptObj.htParmValues.Add("DrillAsNew", true);
                }
            }
            return bReturn;

        }

        /// <summary>
                /// Handles the ListBox Validations
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="sListBoxValues">The s list box values.</param>
        private void ListBoxValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg, ref string sListBoxValues)
        {

            // Builds a comma-joined list of selected values, skipping NOT_SELECTED items; once an
            // all-style item is met, its text the encoded ALL resource or its value empty or ANY,
            // later selections are ignored.
            int selectedCount =0;
            sListBoxValues = "";
            Belvovan.Lib.xcListBox lb = (Belvovan.Lib.xcListBox)ctrl;
            bool all = false;
            for (int i = 0; i < lb.Items.Count; i++)
            {
                if(!all && lb.Items[i].Selected && lb.Items[i].Value != "NOT_SELECTED")
                {
                    if (selectedCount > 0)
                    {
                        sListBoxValues += "," + lb.Items[i].Value;
                    }
                    else
                    {
                       sListBoxValues = lb.Items[i].Value;
                    }
                    if (lb.Items[i].Text == this.Server.HtmlEncode(xcAdminResources.ALL) || lb.Items[i].Value == "" || lb.Items[i].Value == "ANY")
                    {
                       all = true;
                    }
                    selectedCount++;
                }
            }
            if (selectedCount == 0)
            {
                // No qualifying selection is an error. With ALL (empty value) and X both selected
                // only ALL counts, the joined value is empty and the key is removed; with X and Y
                // selected the value stored is X,Y.
                bReturn = false;
                sMessage[nMsg] = rptObj.GetPromptForParm(lb.ID) + " " + xcAdminResources.MustSelect;
                nMsg += 1;
                return;
            }
            if (!string.IsNullOrEmpty(sListBoxValues))
            {
                rptObj.htParmValues[lb.ID] = sListBoxValues;
            }
            else if (rptObj.htParmValues.ContainsKey(lb.ID))
            {
                rptObj.htParmValues.Remove(lb.ID);
            }
            
            lb.Sort = Telerik.Web.UI.RadListBoxSort.Ascending; //So that the Backend SQL Query receives inputs as 'Any','All' ,'None' ,'Activity','Change', 'Others' ,'Recent' ,'Search'
        }

        /// <summary>
                /// Handles the People Editor Validation
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="sUsers">The s users.</param>
        private void PeopleEditorValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg, ref string sUsers, ref bool profileseld)
        {
            // In client OM the saved typed text is written back into a picker whose ID ends in
            // Users before its users are read.
            PeopleEditorControl uec = (PeopleEditorControl)ctrl;

            if (SPAccessC.isClientOM && uec.ID.EndsWith("Users") && PeoplePickerTextHolder != null)
            {
                ((xcTextBox)uec.pplEditor).Text = PeoplePickerTextHolder;
            }
            sUsers = uec.pplEditor.GetUsers(false);

            // Outside client OM an unresolved picker fails and schedules client-side validation to
            // run again after the delay.
            if (!SPAccessC.isClientOM && !uec.pplEditor.isValidated)
            {
                string theJS = "setTimeout(\"CauseValidation();\", 515);"; // .263 delay between people picker client-side validation and this RadButton onclick. so 515 is a good wait
                ScriptManager.RegisterStartupScript(Master.btnRun, Master.btnRun.GetType(), uec.pplEditor.ClientID(), theJS, true);
                bReturn = false;
                sMessage[nMsg] = xcAdminResources.PeopleEditorMultipleMatchesFound;
                nMsg = nMsg + 1;
            }

            // Auto-run pages fall back to a query string value named after the control when the
            // picker is empty.
            if (RunningAutomatically && string.IsNullOrEmpty(sUsers))
            {
                if (Request.QueryString[ctrl.ID] != null)
                {
                    sUsers = Request.QueryString[ctrl.ID];
                }
            }

            // SINGLEUSER rejects more than one semicolon-separated entry with OnlyOneUser, or a
            // wildcard with WildCardNotValid.
            if (CPExtensions.xc2string(paramInfo.sValidationType).Contains("SINGLEUSER"))
            {
                string[] testTo = sUsers.Split(new char[] { ';' });
                if (testTo.Length > 1 || sUsers.IndexOf('*') > -1)
                {
                    bReturn = false;
                    sMessage[nMsg] = testTo.Length > 1 ? xcAdminResources.OnlyOneUser : xcAdminResources.WildCardNotValid;
                    nMsg = nMsg + 1;
                }
            }

            //Checking for Wildcards
            if (CPExtensions.xc2string(paramInfo.sValidationType).Contains("NOWILDCARD") || SPAccessC.isClientOM)
            {

                // NOWILDCARD, and every client OM run, rejects any asterisk.
                if (sUsers.Contains("*"))
                {
                    bReturn = false;
                    sMessage[nMsg] = xcAdminResources.WildCardNotValid;
                    nMsg = nMsg + 1;
                }
            }

            // REQUIRED is met by entered users, by the parameter default or by a chosen profile
            // property; it fails only when all three are empty.
            if (CPExtensions.xc2string(paramInfo.sValidationType).Contains("REQUIRED"))
            {
                if (string.IsNullOrEmpty(sUsers))
                {
                    if (!string.IsNullOrEmpty(paramInfo.sDefaultValue))
                    {
                        sUsers = paramInfo.sDefaultValue;
                    }
                    else
                    {
                        HtmlInputHidden profPropSel = uec.ProfilePropSelection;
                        if (profPropSel == null || string.IsNullOrEmpty(profPropSel.Value) )
                        {
                            bReturn = false;
                            sMessage[nMsg] = xcAdminResources.MustEnterAUser;
                            nMsg = nMsg + 1;
                        }
                    }
                }

            }

            // Each semicolon-separated entry may hold at most one asterisk, and counting stops at
            // two: ab*;c*d* fails on its second entry while ab*;cd* passes.
            if (sUsers.IndexOf('*') > -1)
            {
                string[] testUsers = sUsers.Split(new char[] { ';' });
                for (int i = 0; i < testUsers.Length; i++)
                {
                    int starPos = 0, starCount = 0;
                    while ((starPos = testUsers[i].IndexOf('*', starPos)) != -1 && starCount < 2)
                    {
                        starCount++;
                        starPos++;
                    }

                    if (starCount > 1)
                    {
                        bReturn = false;
                        sMessage[nMsg] = xcAdminResources.InvalidWildcardString;
                        nMsg = nMsg + 1;
                    }
                }

            }

            // On the control point policies report a non-farm-admin who leaves the picker empty is
            // reported on as the current user.
            if (reportName == "xcrControlPointPolicies" && string.IsNullOrEmpty(sUsers) && !Belvovan.AdminBridge.Logic.Bridge.DetailsA.isUserFarmAdministrator())
            {

                sUsers = SPAccessC.GetUserName();
            }

            rptObj.htParmValues[uec.ID] = sUsers;

            // For userpicker only - we're not storing - just applying hard-wired specialized behavior
            HtmlInputHidden hidden = uec.ProfilePropSelection;
            // The profile selection field holds name, value and display name separated by colons;
            // its parts fill the three profile parameters and raise profileseld, otherwise all
            // three are stored empty so an earlier selection does not remain in htParmValues.
            if (hidden != null && !string.IsNullOrEmpty(hidden.Value))
            {
                profileseld = true;
                string[] values = hidden.Value.Split(new char[] { ':' });
                rptObj.htParmValues["userProfilePropertyName"] = values[0];
                rptObj.htParmValues["userProfilePropertyValue"] = values[1];
                rptObj.htParmValues["userProfilePropertyDisplayName"] = values[2];
            }
            else
            {
                rptObj.htParmValues["userProfilePropertyName"] = string.Empty;
                rptObj.htParmValues["userProfilePropertyValue"] = string.Empty;
                rptObj.htParmValues["userProfilePropertyDisplayName"] = string.Empty;
            }
        }

        /// <summary>
                /// Handles the CheckBox Validations
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="bDrillNew">if set to <c>true</c> [b drill new].</param>
        /// <param name="cached"></param>
        private void CheckBoxValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg, ref bool bDrillNew, ref bool cached)
        {
            // Every checkbox stores its checked state as a bool under its ID.
            Belvovan.Lib.xcCheckBox cb = (Belvovan.Lib.xcCheckBox)ctrl;
            rptObj.htParmValues[cb.ID] = cb.Checked;

            // DrillAsNew is also saved as a personal setting keyed by report name plus DrillAsNew,
            // and marks that the prompt was present.
            if (cb.ID == "DrillAsNew")
            {
                quaveRex.Logic.CommonProcessing.CommonC.SetPersonalValue(rptObj.reportName + "DrillAsNew", cb.Checked.ToString());
                bDrillNew = true;
            }
            // A cached run is rejected when the current selection cannot run from cached data;
            // cached is raised whenever isCached is checked, even when rejected.
            if (cb.ID == "isCached" && cb.Checked)
            {
                if (!Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.CanRunAsCached(Master.Selection.SelectionList))
                {
                    bReturn = false;
                    sMessage[nMsg] = xcAdminResources.CANNOTRUNCACHED;
                    nMsg = nMsg + 1;
                }
            }

            if (cb.ID == "isCached" && cb.Checked)
            {
                cached = true;
            }

        }

        /// <summary>
                /// Handles the Date Picker Validation
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="bGotStartDt">if set to <c>true</c> [b got start dt].</param>
        /// <param name="bGotEndDt">if set to <c>true</c> [b got end dt].</param>
        /// <param name="compareStart">The compare start.</param>
        /// <param name="compareEnd">The compare end.</param>
        private void DatePickerValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg, ref bool bGotStartDt, ref bool bGotEndDt, ref DateTime compareStart, ref DateTime compareEnd)
        {
            // A chosen date is stored as the value; StartDate or StartedAfter and EndDate or
            // EndedBefore also report it for the caller's range comparison.
            Telerik.Web.UI.RadDatePicker dp = ctrl as Telerik.Web.UI.RadDatePicker;
            
            if (dp.SelectedDate != null)
            {
                rptObj.htParmValues[dp.ID] = dp.SelectedDate; // For the report       
                if (dp.ID == "StartDate" || dp.ID == "StartedAfter")
                {
                    bGotStartDt = true;
                    compareStart = dp.SelectedDate.Value;
                }
                if (dp.ID == "EndDate" || dp.ID == "EndedBefore")
                {
                    bGotEndDt = true;
                    compareEnd = dp.SelectedDate.Value;
                }
            }
            else
            {
                // A blank picker fails when blanks are not allowed or the type is PASTPRESENT or
                // DATEVAL.
                if (paramInfo.bAllowBlank == false || paramInfo.sValidationType == "PASTPRESENT" || paramInfo.sValidationType == "DATEVAL")
                {

                    bReturn = false;
                    string addendum = string.Empty;
                    if (dp.ID == "StartDate" || dp.ID == "StartedAfter")
                    {
                        addendum = xcAdminResources.NOTADATE;
                    }
                    if (dp.ID == "EndDate" || dp.ID == "EndedBefore")
                    {
                        addendum = xcAdminResources.NOTADATE;
                    }
                    sMessage[nMsg] = addendum;
                    nMsg = nMsg + 1;
                }
            }
            if (paramInfo.sValidationType == "DATEVAL" || paramInfo.sValidationType == "DATEVALORBLANK") // fall-thru will sometimes get if no selected date. In that case we make sure its not also blank
            {
                if (dp.SelectedDate == null && bReturn)
                {
                    try
                    {
                        // Text that was typed but not accepted as a selected date is parsed; a
                        // parse failure lands in the catch and reports NOTADATE for the prompt. A
                        // blank DATEVALORBLANK picker with an existing stored value has it
                        // replaced by an empty string.
                        if (paramInfo.sValidationType == "DATEVALORBLANK" && !dp.DateInput.IsEmpty || paramInfo.sValidationType == "DATEVAL") // not required but if there, must be a date
                        {
                            DateTime enteredDate = DateTime.Parse(dp.DateInput.Text);
                            rptObj.htParmValues.Add(dp.ID, enteredDate);
                            if (dp.ID == "StartDate")
                            {
                                bGotStartDt = true;
                                compareStart = enteredDate;
                            }
                            if (dp.ID == "EndDate")
                            {
                                bGotEndDt = true;
                                compareEnd = enteredDate;
                            }
                        }
                        else if (paramInfo.sValidationType == "DATEVALORBLANK" && dp.DateInput.IsEmpty && rptObj.htParmValues.ContainsKey(dp.ID))
                        {
                            rptObj.htParmValues[dp.ID] = "";
                        }
                    }
                    catch (Exception)
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(dp.ID) + " " + xcAdminResources.NOTADATE;
                        nMsg = nMsg + 1;
                    }
                }
            }
            // PASTPRESENT rejects a date after today; today itself passes.
            if (paramInfo.sValidationType == "PASTPRESENT")
            {
                if (dp.SelectedDate != null)
                {
                    if (dp.SelectedDate.Value > DateTime.Today)
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(dp.ID) + " " + xcAdminResources.DatePastOrPresent;
                        nMsg = nMsg + 1;
                    }
                }
            }
        }

        /// <summary>
                /// Handles the TextBox Validations
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        /// <param name="testNum">The test num.</param>
        /// <param name="testNumD">The test num d.</param>
        private void TextBoxValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg, ref int testNum, ref double testNumD)
        {
            // The raw text is stored first, so a value failing a later check stays in htParmValues
            // as text; passing numeric checks replace it with a number.
            Belvovan.Lib.xcTextBox tb = (Belvovan.Lib.xcTextBox)ctrl;
            rptObj.htParmValues[tb.ID] = tb.Text;

            // Every text box is screened by CheckInputSQLSecurity regardless of its validation
            // type.
            bool validSQLInput = galsaRio.Logic.CoreCommon.CheckInputSQLSecurity(tb.Text);
            if (!validSQLInput)
            {
                bReturn = false;
                sMessage[nMsg] = string.Format(xcAdminResources.SecurityRisk, tb.Text);
                nMsg = nMsg + 1;
            }

            if (paramInfo.sValidationType.Contains("NOAPOSTROPHE"))
            {
                if (tb.Text.Contains("'"))
                {
                    bReturn = false;
                    sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + "No apostrophe please";
                    nMsg = nMsg + 1;
                }
            }

            // POSINT requires an integer of at least 1, stored as an int: 0 or abc fail and 42 is
            // stored as 42; POSINTLIMITED also requires it to be below 100000001.
            if (paramInfo.sValidationType == "POSINT" || paramInfo.sValidationType == "POSINTLIMITED")
            {
                if (!BaseCompareValidator.CanConvert(tb.Text, ValidationDataType.Integer))
                {
                    bReturn = false;
                    sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.POSINT;
                    nMsg = nMsg + 1;
                }

                else
                {
                    testNum = int.Parse(tb.Text);
                    if (testNum < 1)
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.POSINT;
                        nMsg = nMsg + 1;
                    }
                    else
                    {
                        rptObj.htParmValues[tb.ID] = testNum;
                    }
                }
                // The bReturn check means int.Parse only runs once the text has passed the integer
                // check above.
                if (bReturn && paramInfo.sValidationType == "POSINTLIMITED" && int.Parse(tb.Text) >= 100000001)
                {
                    bReturn = false;
                    sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + string.Format(xcAdminResources.POSINTLIMITED, 100000001.ToString());
                    nMsg = nMsg + 1;
                }

            }
            // M1ORNUMERIC needs a number that is either -1 or at least 1, stored as a double: -1
            // and 2.5 pass, 0.5 and an empty box fail.
            if (paramInfo.sValidationType == "M1ORNUMERIC")
            {
                if (tb.Text == "" || tb.Text == null)
                {
                    bReturn = false;
                    sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.POSINT;
                    nMsg = nMsg + 1;
                }
                else
                {
                    if (!BaseCompareValidator.CanConvert(tb.Text, ValidationDataType.Double))
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.NOTANUMBER;
                        nMsg = nMsg + 1;
                    }
                    else
                    {
                        testNumD = double.Parse(tb.Text);
                        if (testNumD < 1 && testNumD != -1)
                        {
                            bReturn = false;
                            sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.NOTANUMBER;
                            nMsg = nMsg + 1;
                        }
                        else
                        {
                            rptObj.htParmValues[tb.ID] = testNumD;
                        }
                    }
                }
            }

            // Blank-or types accept an empty box or a non-negative number, decimals for the
            // NUMERIC types and integers for the INT types; an empty box stores 0, or -1 for the
            // variants ending in 2, so BLANKORINT2 with no text stores -1 and BLANKORINT with 3.5
            // fails.
            if (paramInfo.sValidationType == "BLANKORNUMERIC" || paramInfo.sValidationType == "BLANKORNUMERIC2" || paramInfo.sValidationType == "BLANKORINT" || paramInfo.sValidationType == "BLANKORINT2")
            {
                ValidationDataType vdt = (paramInfo.sValidationType == "BLANKORNUMERIC" || paramInfo.sValidationType == "BLANKORNUMERIC2") ? ValidationDataType.Double : ValidationDataType.Integer;
                string msg = (paramInfo.sValidationType == "BLANKORNUMERIC" || paramInfo.sValidationType == "BLANKORNUMERIC2") ? xcAdminResources.BLANKORNUMERIC : xcAdminResources.BLANKORINT;
                if (tb.Text != "" && tb.Text != null)
                {
                    // The third argument asks CanConvert to use culture-invariant parsing, and
                    // the parse below uses the invariant culture as well.
                    if (!BaseCompareValidator.CanConvert(tb.Text, vdt, true)) // Apparently passes blank text by default. We know it isnt blank, since we're inside this else structure.
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + msg;
                        nMsg = nMsg + 1;
                    }
                    else
                    {
                        testNumD = (paramInfo.sValidationType == "BLANKORNUMERIC" || paramInfo.sValidationType == "BLANKORNUMERIC2") ? double.Parse(tb.Text, CultureInfo.InvariantCulture) : int.Parse(tb.Text, CultureInfo.InvariantCulture);
                        if (testNumD < 0)
                        {
                            bReturn = false;
                            sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + msg;
                            nMsg = nMsg + 1;
                        }
                        else
                        {
                            rptObj.htParmValues[tb.ID] = testNumD;
                        }
                    }
                }
                else
                {
                    int blankToNegOne = 0;
                    if (paramInfo.sValidationType == "BLANKORNUMERIC2" || paramInfo.sValidationType == "BLANKORINT2")
                    {
                        blankToNegOne = -1;
                    }
                    rptObj.htParmValues[tb.ID] = blankToNegOne;
                }
            }
            // A blank box fails when blanks are not allowed or the type includes NOTBLANK; the
            // file type storage report only requires it when IncludeExtensions holds the Exclude
            // choice.
            if (!paramInfo.bAllowBlank || paramInfo.sValidationType.Contains("NOTBLANK"))
            {
                if (tb.Text == "")
                {
                    if (reportName == "xcrFileTypeStorageReport")
                    {
                        if (CPExtensions.xc2string(rptObj.htParmValues["IncludeExtensions"]) == xcAdminResources.Exclude)
                        {
                            bReturn = false;
                            sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.ExcludeExtensionsRequired;
                            nMsg = nMsg + 1;
                        }
                    }
                    else
                    {
                        bReturn = false;
                        sMessage[nMsg] = rptObj.GetPromptForParm(tb.ID) + " " + xcAdminResources.MustEnter;
                        nMsg = nMsg + 1;
                    }
                }
            }


            // NONE keeps the raw text as the value.
            if (paramInfo.sValidationType == "NONE")
            {
                rptObj.htParmValues[tb.ID] = tb.Text;
            }

        }

        /// <summary>
                /// Handles the DropDownListValidation
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="rptObj">The object model for the current report.</param>
        /// <param name="paramInfo">The parameter info.</param>
        /// <param name="bReturn">if set to <c>true</c> [b return].</param>
        /// <param name="sMessage">The message.</param>
        /// <param name="nMsg">The n MSG.</param>
        private void DropDownListValidation(ref Control ctrl, xcReportData rptObj, ref Belvovan.Core.Logic.Scheduling.xcParameterInfo paramInfo, ref bool bReturn, ref string[] sMessage, ref int nMsg)
        {
            Belvovan.Lib.xcDropDownList ddl = (Belvovan.Lib.xcDropDownList)ctrl;
            string sDDValue = "";
            // A required list fails when nothing is chosen: for lists allowing typed text an empty
            // Text counts as nothing, for others an index of -1.
            if (paramInfo.bAllowBlank == false && ((ddl.AllowCustomText == true && ddl.Text == "") || (ddl.AllowCustomText == false && ddl.SelectedIndex == -1)))
            {
                bReturn = false;
                sMessage[nMsg] = rptObj.GetPromptForParm(ddl.ID) + " " + xcAdminResources.MustSelect;
                nMsg = nMsg + 1;
            }
            else if (paramInfo.sValidationType == "DDMUST")
            {
                // DDMUST treats the first item as a placeholder, so index 0 fails; ChangesFrom
                // adds a second message entry saying no backup exists.
                if (ddl.SelectedIndex == 0)
                {
                    bReturn = false;
                    sMessage[nMsg] = rptObj.GetPromptForParm(ddl.ID) + " - " + xcAdminResources.MustSelect;
                    nMsg = nMsg + 1;
                    if (ddl.ID == "ChangesFrom")
                    {
                        sMessage[nMsg] = sMessage[nMsg] + " " + xcAdminResources.NoBackupExists;
                        nMsg = nMsg + 1;
                    }
                }
            }

            // ChangesTo must come after ChangesFrom unless it is 0, comparing both as integers
            // with the value already stored for ChangesFrom; from 5 to 3 fails and from 5 to 0
            // passes.
            if (ddl.ID == "ChangesTo")
            {
                string chgFrom = rptObj.htParmValues["ChangesFrom"].ToString();
                if (!string.IsNullOrEmpty(chgFrom) && ddl.SelectedValue != "0" && (Convert.ToInt32(chgFrom) >= Convert.ToInt32(ddl.SelectedValue)))
                {
                    bReturn = false;
                    sMessage[nMsg] = xcAdminResources.ChangesFromPrecedeChangesTo;
                    nMsg = nMsg + 1;
                }
            }

            // The value is resolved through rptObj; when it equals the displayed text while the
            // first item is selected it is also screened by CheckInputSQLSecurity.
            sDDValue = rptObj.GetDDvalue(ddl);
            if (sDDValue == ddl.Text && ddl.SelectedIndex == 0)
            {
                bool validSQLInput = galsaRio.Logic.CoreCommon.CheckInputSQLSecurity(sDDValue);
                if (!validSQLInput)
                {
                    bReturn = false;
                    sMessage[nMsg] = string.Format(xcAdminResources.SecurityRisk, sDDValue);
                    nMsg = nMsg + 1;
                }
            }

            // The resolved value is stored in every case, even when a check above failed.
            if (rptObj.htParmValues.ContainsKey(ddl.ID))
            {
                rptObj.htParmValues[ddl.ID] = sDDValue;
            }
            else
            {
                rptObj.htParmValues.Add(ddl.ID, sDDValue);
            }
        }

        /// <summary>
                /// Gets the param info from list.
        /// </summary>
        /// <param name="sID">The s ID.</param>
        /// <param name="r">The r.</param>
        /// <returns>Param Details assoicated with the argument passed</returns>
        protected virtual Belvovan.Core.Logic.Scheduling.xcParameterInfo GetParamInfoFromList(string sID, xcReportData r)
        {
            // Scans every parameter and returns the last one whose name equals the ID, or a new
            // empty definition when none matches.
            Belvovan.Core.Logic.Scheduling.xcParameterInfo ti = new Belvovan.Core.Logic.Scheduling.xcParameterInfo();
            Belvovan.Core.Logic.Scheduling.xcParameterInfo pInfo = new Belvovan.Core.Logic.Scheduling.xcParameterInfo();
            for (int i = 0; r.xcParms.Count > i; i++)
            {
                ti = r.xcParms[i];
                if (ti.sName == sID)
                {
                    pInfo = ti;
                }
            }
            return pInfo;

        }


        /// <summary>
        /// Tries to get Vertical align.
        /// </summary>
        /// <param name="alignment">Current Setting in read-Only.</param>
        /// <param name="align">Alignment to Convert</param>
        /// <returns>True if the alignment could be converted.</returns>
        public static bool TryGetVerticalAlign(Belvovan.Core.Logic.Scheduling.VerticalAlignment alignment, out VerticalAlign align)
        {
            try
            {
                // Converts by enum member name, ignoring case, so Top maps to VerticalAlign.Top; a
                // name with no match in VerticalAlign returns false with NotSet.
                align = (VerticalAlign)Enum.Parse(typeof(VerticalAlign), alignment.ToString(), true);
                return true;
            }
            catch
            {
                align = VerticalAlign.NotSet;
                return false;
            }
        }

        /// <summary>
                /// Posts back common. This is the first method called when each individual report launches and the most versatile. An initialization could be handled separately. This is the single method men knew they could reply upon to respond to the initial rendering. 
        /// </summary>
        public virtual void PostBackCommon()
        {
            // First-load setup of names, scope, scheduling options and auto-run; postbacks skip it
            // and rely on ViewState for the names.
            if (!IsPostBack)
            {
                // Drill-through is on when DrillThruReport contains true in any letter case, for
                // example True.
                bool isDrillThru = Request.QueryString["DrillThruReport"] != null && !(Request.QueryString["DrillThruReport"].ToLower().IndexOf("true") < 0);

                originalreportName = galsaRio.Logic.CoreCommon.xc2string(Request.QueryString["REPORT"]).Trim();


                // WebPart reference may appear as an ID in a hard-coded link or the actual name - hence the dual case. Lets produce and use a real name.
                // 4 Cases - 2 hard coded reports & 2 urll query strings
                switch (originalreportName)
                {
                    // Paired reports share one definition file: both rights orderings use the
                    // site-user file and the combined report name, unless drilling through, where
                    // the file name is the requested name as given. For example,
                    // xcrRightsByUserSite gives file xcrRightsBySiteUser.trdx and report name
                    // xcrRightsBySiteOrUser.
                    case "xcrRightsBySiteOrUser":
                        reportFileName = "xcrRightsBySiteUser.trdx";
                        break;
                    case "xcrCompRightsBySiteOrUser":
                        reportFileName = "xcrCompRightsBySiteUser.trdx";
                        break;
                    case "xcrActivityByPostOrUser":
                        reportFileName = "xcrActivityByPostUser.trdx";
                        break;
                    case "xcrActivityByPostUser":
                    case "xcrActivityByUserPost":
                        reportFileName = isDrillThru ? originalreportName : "xcrActivityByPostUser.trdx";
                        originalreportName = "xcrActivityByPostOrUser";
                        break;
                    case "xcrRightsBySiteUser":
                    case "xcrRightsByUserSite":
                        reportFileName = isDrillThru ? originalreportName : "xcrRightsBySiteUser.trdx";
                        originalreportName = "xcrRightsBySiteOrUser";
                        break;
                    case "xcrCompRightsBySiteUser":
                    case "xcrCompRightsByUserSite":
                        reportFileName = isDrillThru ? originalreportName : "xcrCompRightsBySiteUser.trdx";
                        originalreportName = "xcrCompRightsBySiteOrUser";
                        break;
                    default:
                        reportFileName = originalreportName + ".trdx";
                        break;
                }

                reportName = originalreportName;
                reportFileName = reportFileName.Replace(".rdlc", ".trdx"); // sometimes people think its rdlc, this is an artifact of the clientOM fork. The link says rdlc but its Telerik. I'd rather not change all saved scheduled tasks for example, so this is the cheese solution.

                // Scheduling is offered and Cancel stays hidden until a run starts.
                myMaster.isSchedulingAvailable = true;
                btnCancel.Visible = false;

                // Scope follows the query flags, LISTING=true first giving LIST, then WEBING=true
                // giving USERMGMNT, else SITE, and is applied to both the quick search and the
                // tree.
                string bWebDirective = Request.QueryString["WEBING"];
                string bListDirective = Request.QueryString["LISTING"];
                string bScopeDirective = !string.IsNullOrEmpty(bListDirective) && bListDirective.ToLower() == "true" ? "LIST" : (!string.IsNullOrEmpty(bWebDirective) && bWebDirective.ToLower() == "true") ? "USERMGMNT" : "SITE";
                if (galsaRio.Logic.CoreCommon.xc2string( Request.QueryString["MandatorySubsites"]).ToLower() == "true")
                {
                    myMaster.Selection.MandatorySubsites = true;
                }

                TreeBuilder1.QuickSearch.SetMode(bScopeDirective);
                TreeBuilder1.trvTB.Mode = bScopeDirective; //This time we select all subsites in the tree which we are expanding. So that expanding a Nonexistent Subsite can be prevented

                rptObj.bIsMossInstalled = SPAccessC.isMossInstalled();
                myMaster.jobSchedule.ParentActionMode = "Report";
                myMaster.jobSchedule.sJobCode = reportName;

                // Business admins lose scheduled email when BAPreventScheduledEmail is true; the
                // flag is reset to false first on each first load.
                myMaster.scheduleControl.bBAPreventEmail = false;
                if (galsaRio.Logic.CoreCommon.xc2string(Belvovan.Lib.LibCommon.getAppSettings("BAPreventScheduledEmail")).ToLower() == "true" && isUserBAdmin)
                {
                    myMaster.scheduleControl.bBAPreventEmail = true;
                }

                // Clicking Run shows the loading status and blanks the report frame on the client
                // before the postback.
                btnRun.OnClientClick = "SetStatusEx('" + xcAdminResources.LOADINGREPORTDATA + "');document.getElementById('ReportFrame').src='';";
                myMaster.canCancel = true;

                string runNowString = galsaRio.Logic.CoreCommon.xc2string(Request.QueryString["RUNNOW"]);
                bool runNow;

                bool.TryParse(runNowString, out runNow);
                // RUNNOW=true registers a script that clicks Run on the first client load and then
                // removes its own handler, so later partial postbacks do not click it again, and
                // marks the page as auto-running.
                if (runNow)
                {
                    string scrp = @"<script language='javascript'>
                                        function f(){ 
                                            AutoRunButtonClick(); 
                                            Sys.Application.remove_load(f);
                                        }; 
                                        Sys.Application.add_load(f);
                                 </script>";
                    ScriptManager.RegisterStartupScript(Master.btnRun, typeof(Belvovan.Lib.xcButton), "runreportniw", scrp, false);
                    RunningAutomatically = true;
                }

                // These reports disallow mixed node types in the selection, with a minimum rank of
                // 5 for item rights and 3 for group analysis.
                if (reportName == "xcrRightsByItemUser" || reportName == "xcrUserToGroupAnalysis") //currently this can be selected as a list report
                {
                    myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
                    myMaster.Selection.TreeBuilder.QuickSearch.trv.minimumRank = (reportName == "xcrRightsByItemUser" ? 5 : 3);
                    myMaster.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;

                }
            }

            else if (SPAccessC.isClientOM)
            {
                // On client OM postbacks the typed picker text is saved before rendering rebuilds
                // the picker, and handed to the control as well.
                PeoplePickerTextHolder = ((xcTextBox)Users.pplEditor).Text;  // Easy source
                Users.TextHolder = PeoplePickerTextHolder;
            }

            // These do get called the second time due to viewstate persistence being called first.
            string helpResource = "";
            // The help link prefers an online-specific resource, the report name plus Online, and
            // falls back to the plain report name.
            if (SPAccessC.isOnline)
            {
                helpResource = Resources.Help.ResourceManager.GetString(reportName + "Online", System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            if (string.IsNullOrEmpty(helpResource))
            {
                helpResource = Resources.Help.ResourceManager.GetString(reportName, System.Threading.Thread.CurrentThread.CurrentCulture);
            }

            myMaster.HelpLink = helpResource;
            myMaster.HelpLinkResults = Resources.Help.ResultsB;

            // Most important - Sets the Report Title in the Header Bar
            sPotentialTitle = GetResourceTitle(reportName);
            // The title set here is what AnyReport later copies into rptObj.reportTitle.
            Page.Title = sPotentialTitle;

            // Event handlers added with += are not kept between requests, so they are attached on
            // every request, first load and postback alike.
            btnRun.Click += new EventHandler(btnRun_Click);
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(Schedule_getParmsXML);
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(Jobscheduler_AfterLoad);

            //Hooking on to Checkbox Clicked Event
            EventHandler ctrlSpecialHandler = new EventHandler(ctrlCBisCached_Click);
            // The shared checkboxes post back on change so their server handlers can adjust
            // dependent prompts.
            ctrlCBisCached.CheckedChanged += ctrlSpecialHandler;
            ctrlCBisCached.AutoPostBack = true;

            //Hooking on to Checkbox Clicked Event ctrlCBEnabler
            EventHandler ctrlEnablerHandler = new EventHandler(ctrlCBEnabler_Click);
            ctrlCBEnabler.CheckedChanged += ctrlEnablerHandler;
            ctrlCBEnabler.AutoPostBack = true; //We need Postback to Hide/Show Include Legacy Items Option in the FarmHierarchy Report based on the Include Folders or Items Option

            //Hooking on to Checkbox of Include Folders or Items - FarmHierarchy Report Event
            EventHandler ctrlIncludeFoldersItemsHandler = new EventHandler(ctrlCBIcludeFoldersItems_Click);
            ctrlCBIncludeFoldersItems.CheckedChanged += ctrlIncludeFoldersItemsHandler;
            ctrlCBIncludeFoldersItems.AutoPostBack = true;

            //Hooking on to Checkbox Include Lists of the FarmHierarchy Report
            EventHandler ctrlIncludeListsHandler = new EventHandler(ctrlCBIcludeList_Click);
            ctrlCBIncludeLists.CheckedChanged += ctrlIncludeListsHandler;
            ctrlCBIncludeLists.AutoPostBack = true;

            //This is used in Hooking the two Checkboxes Clicked Event of One was Uncheked it causes postback of the Page!
            ctrlCBIncludeSPGroups.CheckedChanged += new EventHandler(ctrlCBIncludeGroups_Click);
            ctrlCBIncludeSPGroups.AutoPostBack = true;

            ctrlCBIncludeADGroups.CheckedChanged += new EventHandler(ctrlCBIncludeGroups_Click);
            ctrlCBIncludeADGroups.AutoPostBack = true;

            // allow interactively changing selection - central.
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);

            // Selection events keep MinDate and the site-only rule current for the reports that
            // need them.
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);

        }

        /// <summary>
                /// Peoples the picker_ set status.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Belvovan.SPObjects.StatusArgs"/> instance containing the event data.</param>
        protected virtual void pplEditor_SetStatus(object sender, StatusArgs args)
        {
            // Refreshes the prompt panel whenever the client OM picker reports a status change.
            pnlPrompts.Update();
        }


        #endregion

        #region - Refetching DropdDowns

        /// <summary>
                /// Refetches the dropdowns - will need to be decoupled.
        /// </summary>
        protected virtual void RefetchDropDowns()
        {
            // Only prompts bound to a data set are rebound; each control is found in tblPrompts by
            // parameter name and placed in ctrlDDx or ctrlLB, because BindDropDown binds through
            // those fields, and missing controls are skipped.
            for (int i = 0; i < rptObj.xcParms.Count; i++)
            {
                Belvovan.Core.Logic.Scheduling.xcParameterInfo pr = rptObj.xcParms[i];
                if (!string.IsNullOrEmpty(pr.sSetName))
                {
                    if (pr.sControlType == "DropDown")
                    {
                        ctrlDDx = (Belvovan.Lib.xcDropDownList)tblPrompts.FindControl(pr.sName);
                        if (ctrlDDx != null)
                        {
                            BindDropDown(pr);
                        }
                    }
                    else if (pr.sControlType == "MultiSelectListBox")
                    {
                        ctrlLB = (Belvovan.Lib.xcListBox)tblPrompts.FindControl(pr.sName);
                        if (ctrlLB != null)
                        {
                            BindDropDown(pr);
                        }
                    }
                }
            }
        }

        /// <summary>
                /// Gets the value of Parameter Data Set by Parameter Info
        /// </summary>
        /// <param name="pr">The xcParameterInfo.</param>
        /// <returns>The string value of the parameter info specified in the arguments from the dataset.</returns>
        protected virtual string GetParameterDataSetValue(Belvovan.Core.Logic.Scheduling.xcParameterInfo pr)
        {
            // Returns the sSetValue column of the first row as a string, or null when the set has
            // no rows, which callers treat as keeping the default.
            string sReturn = null;

            Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet xs = GetParameterDataSet(pr);
            if (xs.ds.Tables[0].Rows.Count > 0)
            {
                sReturn = (string)(xs.ds.Tables[0].Rows[0][pr.sSetValue]);
            }
            return sReturn;
        }

        /// <summary>
                /// Gets the parameter data set by Parameter Info
        /// </summary>
        /// <param name="pr">The xcParameterInfo.</param>
        /// <returns>The xcPopulatedDataSet based on the parameter info passed</returns>
        protected virtual Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet GetParameterDataSet(Belvovan.Core.Logic.Scheduling.xcParameterInfo pr)
        {
            // Reuses a data set already held in rptObj under the set name and fills it otherwise.
            Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet xs = new Belvovan.Core.Logic.Scheduling.xcPopulatedDataSet();
            if (rptObj.isDSAlreadyThere(pr.sSetName))
            {
                xs = rptObj.getPopulatedDataSet(pr.sSetName);
            }
            else
            {
                xs = rptObj.fillDataSet(pr.sSetName);
            }
            return xs;
        }


        #endregion
        #endregion
        /// <summary>
        /// Maps help button IDs to their parameters; filled during rendering and read by
        /// btnShowHelp_Click.
        /// </summary>
        public Dictionary<string, Belvovan.Core.Logic.Scheduling.xcParameterInfo> dictHelp = new Dictionary<string, Belvovan.Core.Logic.Scheduling.xcParameterInfo>();
        /// <summary>
        /// Shared message buffer for validation: validators write at nMsg and advance it, and
        /// ExecuteReport and Schedule_getParmsXML pass it on for display.
        /// </summary>
        public string[] sMessage = new string[20];
        /// <summary>
        /// Reports whose =Today start date defaults to 30 days back and whose end date defaults to
        /// yesterday.
        /// </summary>
        public string[] Minus30Reports = new string[] { "xcrActivityReport", "xcrTopSiteCollections", "xcrSiteActivityReport", "xcrSocialFeaturesByUser", "xcrInactiveUsers" };
        /// <summary>
        /// Reports that also start 30 days back but keep today as the default end.
        /// </summary>
        public string[] Minus30ReportsTodayInclusive = new string[] { "xcrActivityByDoc", "xcrActivityByUser", "xcrActivityByPostOrUser", "xcrActivityByPostUser", "xcrActivityByUserPost", "xcrActivityByProfile" };
        /// <summary>
        /// Reports whose date-time end defaults to tomorrow.
        /// </summary>
        public string[] PlusOneReports = new string[] { "xcrAuditReport", "xcrChangeReport" };
        /// <summary>
        /// One instance per special checkbox, created with the page and reused by every rendering;
        /// PostBackCommon attaches their change handlers and renderTableControls sets their IDs and
        /// states.
        /// </summary>
        public xcCheckBox ctrlCBisCached = new xcCheckBox();
        public xcCheckBox ctrlCBIncludeImplicit = new xcCheckBox();
        public xcCheckBox ctrlCBEnabler = new xcCheckBox();
        public xcCheckBox ctrlCBIncludeFoldersItems = new xcCheckBox();
        public xcCheckBox ctrlCBIncludeLists = new xcCheckBox();
        public xcCheckBox ctrlExternalUsers = new xcCheckBox();
        public xcCheckBox ctrlCBIncludeSPGroups = new xcCheckBox();
        public xcCheckBox ctrlCBIncludeADGroups = new xcCheckBox();
        /// <summary>
        /// Equality key for removing duplicate selection nodes: FARM nodes by FARMGUID, WAP by
        /// WAPGUID, SITE by SITEGUID, WEB by WEBGUID and anything else by guid, so two SITE nodes
        /// with the same SITEGUID count as one.
        /// </summary>
        Func<galsaRio.Logic.PTTreeNode, object> theMatcher = new Func<galsaRio.Logic.PTTreeNode, object>(node => node.type == "FARM" ? node.FARMGUID : node.type == "WAP" ? node.WAPGUID : node.type == "SITE" ? node.SITEGUID : node.type == "WEB" ? node.WEBGUID : node.guid);
    }
}
