/*
 * Drives an admin page that gathers criteria for most/least activity and storage usage reports,
 * either to run at once or to save as a scheduled job. Page_Load picks the mode from the REPORT
 * query value, binds the usage-type, list-template and site-definition lists, applies defaults and
 * wires the handlers; the site and list radio buttons then move rMode between its site and list
 * values and rebuild the usage list. On run or on schedule submit, the report name is derived,
 * ProcessMostLeastReport loads the Telerik definition and the parameter hashtable on rptObj, and
 * ValidateForm writes the form values into that hashtable. Jobscheduler_AfterLoad goes the other
 * way, restoring the controls from a saved job's parameter XML.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint;
using Telerik.Web.UI;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Belvovan.CommonCore;
using Resources;
using galsaRio.Logic;
using xcAdmin.Logic;
using xcAdmin;

namespace velsaRa
{
    /// <summary>
    /// Page class built around rMode, a four-state string: "1" site activity, "2" site storage, "3"
    /// list activity and "4" list storage, matching the branches of GetUsageTypesLocal. Control
    /// visibility, the usage list contents, the derived report name and the parameters ValidateForm
    /// writes all depend on that value and on which date and threshold panels are visible.
    /// </summary>
    public class xcMostLeastReport : xcReportPage
    {
        /// <summary>
        /// Controls bound from the page markup. Activity and storage each have their own date panel
        /// and threshold panel with parallel text boxes; ValidateForm reads the activity boxes
        /// whenever pnlActivityDates is visible and the storage boxes otherwise.
        /// </summary>
        protected System.Web.UI.UpdatePanel upCriteria;
        protected Belvovan.Lib.xcPanel pnlReportParam;
        protected Belvovan.Lib.xcRadioButton rbSiteReportType;
        protected Belvovan.Lib.xcRadioButton rbListReportType;
        protected Belvovan.Lib.xcLabel lblIncludeReport;
        protected Belvovan.Lib.xcListBox lstIncludeReport;
        protected Belvovan.Lib.xcPanel pnlActivityDates;
        protected Belvovan.Lib.xcLabel lblStartDate;
        protected Belvovan.Lib.xcLabel lblEndDate;
        protected Belvovan.Lib.xcDatePicker dtStartDate;
        protected Belvovan.Lib.xcDatePicker dtEndDate;
        protected Belvovan.Lib.xcLabel lblLast30;
        protected Belvovan.Lib.xcPanel pnlStorageThresholds;
        protected Belvovan.Lib.xcLabel lblStorageLimitResultsTo;
        protected Belvovan.Lib.xcTextBox txtStorageBxLimitResultsTo;
        protected Belvovan.Lib.xcLabel lblStorage;
        protected Belvovan.Lib.xcTextBox txtBxStorage;
        protected Belvovan.Lib.xcLabel lblStorageListSize;
        protected Belvovan.Lib.xcTextBox txtStorageBxListSize;
        protected Belvovan.Lib.xcLabel lblLimitToSiteDefinitions;
        protected Belvovan.Lib.xcListBox lstSiteDefinitions;
        protected Belvovan.Lib.xcLabel lblListDefinitions;
        protected Belvovan.Lib.xcListBox lstListDefinitions;
        protected Belvovan.Lib.xcCheckBox chkBxOmitHiddenLists;
        protected Belvovan.Lib.xcPanel pnlStorageActivityDates;
        protected Belvovan.Lib.xcLabel lblStorageStartDate;
        protected Belvovan.Lib.xcLabel lblStorageEndDate;
        protected Belvovan.Lib.xcDatePicker dtStorageStartDate;
        protected Belvovan.Lib.xcDatePicker dtStorageEndDate;
        protected Belvovan.Lib.xcLabel lblStorageLast30;
        protected Belvovan.Lib.xcPanel pnlActivityThresholds;
        protected Belvovan.Lib.xcLabel lblLimitResultsTo;
        protected Telerik.Web.UI.RadNumericTextBox txtBxLimitResultsTo;
        protected Belvovan.Lib.xcLabel lblRequests;
        protected Telerik.Web.UI.RadNumericTextBox txtBxRequests;
        protected Belvovan.Lib.xcLabel lblListSize;
        protected Belvovan.Lib.xcTextBox txtBxListSize;
        protected Belvovan.Lib.xcLabel lblUrlContains;
        protected Belvovan.Lib.xcCheckBox chkBxUseCachedData;
        protected Belvovan.Lib.xcTextBox txtBxUrlContains;
        protected Belvovan.Lib.xcCheckBox chkBxOpenDrillDowns;

        /// <summary>
        /// A plain property, not kept in ViewState, so each request starts it at false; only the
        /// first load sets it, from the RootType entry of rptObj.htParmValues, to true for FARM or
        /// WAP.
        /// </summary>
        public bool bFarmOrWap { get; set; }

        /// <summary>
        /// Defines the type of report being run:  actual acttivty or storage
        /// </summary>
        public string rMode
        {
            // Kept in ViewState so the mode survives postbacks from the radio buttons and the run
            // button.
            get
            {
                // Storing "" on the first read keeps the cast from seeing null; an empty mode
                // matches none of the "1" to "4" branches used elsewhere.
                if (ViewState["rMode"] == null)
                    ViewState["rMode"] = "";
                return (string)ViewState["rMode"];
            }
            set
            {
                ViewState["rMode"] = value;
            }
        }

        // v6.4 added to replace usage of querystring for value to ensure valid page behavior if user clicks into another report from with MostLeast
        public string sReportCodeFromMenu
        {
            // Holds "MostLeastActivity" or "MostLeastStorage" once Page_Load has mapped the drill
            // codes; both report-name methods branch on it and produce null for any other value.
            get
            {
                if (ViewState["sReportCodeFromMenu"] == null)
                    ViewState["sReportCodeFromMenu"] = "";
                return (string)ViewState["sReportCodeFromMenu"];
            }
            set
            {
                ViewState["sReportCodeFromMenu"] = value;
            }
        }

        /// <summary>
        /// Added for File-5 where a dashboard MostLeast report can drill to either MostLeastStorage or MostLeastActivity reports
        /// </summary>
        public string sDrillToReport
        {
            // Keeps the raw REPORT code when it was one of the four drill codes, for example
            // "xcrUsageReportStoList"; Jobscheduler_AfterLoad tests it for the dashboard
            // storage-list case.
            get
            {
                if (ViewState["sDrillToReport"] == null)
                    ViewState["sDrillToReport"] = "";
                return (string)ViewState["sDrillToReport"];
            }
            set
            {
                ViewState["sDrillToReport"] = value;
            }
        }

        // the data needs to be selected from the reporting database but do not calcualte percentages or histogram for dates outside of discovery scope as data will be definitively wrong
        public DateTime? MinDateDiscovery
        {
            // Nullable and read through a nullable cast, so an unset entry reads as null instead
            // of throwing.
            get
            {
                if (ViewState["MinDateDiscovery"] == null)
                    ViewState["MinDateDiscovery"] = null;
                return (DateTime?)ViewState["MinDateDiscovery"];
            }
            set
            {
                ViewState["MinDateDiscovery"] = value;
            }
        }
        /// <summary>
        /// Builds the page on the first request and wires the handlers on every request. First-load
        /// work runs in a fixed order: map the REPORT code, set tree and report mode, show the
        /// panels that fit the mode, bind the lists, register the schedule handlers, then apply
        /// defaults, because SetUIDefaults checks panel visibility and DetermineReportName depends
        /// on rMode and sReportCodeFromMenu.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            // Cleared on every request, so it holds a drill code only during the first load that
            // set it.
            sDrillToReport = "";  // only used for "dashboard"
            if(!IsPostBack)
            {
                sReportCodeFromMenu = Request.QueryString["REPORT"];
                // The four drill codes collapse onto the two menu codes while the original is kept
                // as the drill target; for example "xcrUsageReportActSite" becomes
                // "MostLeastActivity" with sDrillToReport "xcrUsageReportActSite". Any other value
                // passes through unchanged.
                switch (sReportCodeFromMenu)
                {
                    case "xcrUsageReportStoList":
                    case "xcrUsageReportStoSite":
                        sDrillToReport = sReportCodeFromMenu;
                        sReportCodeFromMenu =  ("MostLeastStorage");
                        break;
                    case "xcrUsageReportActList":
                    case "xcrUsageReportActSite":
                        sDrillToReport = sReportCodeFromMenu;
                        sReportCodeFromMenu =  ("MostLeastActivity");
                        break;
                }

                String sWebIn = Request.QueryString["WEBING"];
                String sListing = Request.QueryString["LISTING"];
                // LISTING=true takes precedence over WEBING=true; with neither, the tree works in
                // SITE mode. The comparison is case-insensitive, so "True" also matches.
                String sMode = "SITE";
                if (!String.IsNullOrEmpty(sListing) && sListing.ToLower() == "true")
                {
                    sMode = "LIST";
                }
                else if (!String.IsNullOrEmpty(sWebIn) && sWebIn.ToLower() == "true")
                {
                    sMode = "USERMGMNT";
                }
                // xc2string lets a missing MandatorySubsites value compare as not "true" instead
                // of failing on ToLower.
                if (CoreCommon.xc2string(Request.QueryString["MandatorySubsites"]).ToLower() == "true")
                    myMaster.Selection.MandatorySubsites = true;

                TreeBuilder1.QuickSearch.SetMode(sMode);
                TreeBuilder1.trvTB.Mode = sMode;
                // Both menu codes start in a site mode ("1" or "2"); the list modes are reached
                // only through the list radio button or a restored schedule. Any other REPORT
                // value leaves rMode empty, so neither panel pair is shown below.
                if (sReportCodeFromMenu == "MostLeastActivity")
                {
                    rMode = "1";
                    rbListReportType.Text = velsaRaResources.rbLabelActivityforLists;
                    // Without discovery, cached data cannot be used, so the box is disabled with a
                    // tooltip explaining why rather than hidden.
                    if (!CoreCommon.isDiscoveryEnabled)
                    {
                        chkBxUseCachedData.Enabled = false;
                        chkBxUseCachedData.ToolTip = velsaRaResources.RequiresDiscovery2;
                    }
                }
                else if (sReportCodeFromMenu == "MostLeastStorage")
                {
                    rMode = "2";
                    rbListReportType.Text = velsaRaResources.rbLabelStorageforLists;
                    chkBxUseCachedData.Visible = false;
                }

                // Exactly one date panel and one threshold panel become visible for modes "1" and
                // "2"; ValidateForm and SetUIDefaults rely on this to decide which set of boxes
                // they read and fill.
                pnlActivityDates.Visible = (rMode == "1") ;
                pnlActivityThresholds.Visible = (rMode == "1");

                pnlStorageActivityDates.Visible = rMode == "2";
                pnlStorageThresholds.Visible = rMode == "2";
                // List-only inputs start hidden because both menu modes begin with the site report
                // type selected.
                lstListDefinitions.Visible = false;
                lblLast30.Visible = false;
                lblStorageLast30.Visible = false;
                lblLast30.Text = velsaRaResources.Last30Only;
                lblStorageLast30.Text = velsaRaResources.Last30Only;
                chkBxOmitHiddenLists.Visible = false;
                txtBxListSize.Visible = false;
                lblListSize.Visible = false;
                lblListDefinitions.Visible = false;
                chkBxOmitHiddenLists.Font.Bold = false;
                chkBxUseCachedData.Font.Bold = false;
                chkBxOpenDrillDowns.Font.Bold = false;
                rbListReportType.Font.Bold = false;
                rbSiteReportType.Font.Bold = false;
                lblStorageListSize.Visible = false;
                txtStorageBxListSize.Visible = false;
                // The root type and GUID of the current selection are resolved before the lists
                // are bound.
                TopType = Actions.GetRootType(this);
                TopGuid = Actions.EnsureGuid(TopType, Actions.GetGuid(this));
                // The usage list is rebuilt from the mode just chosen; the other lists are fetched
                // for the current selection and session.
                PopulateUsageTypeList(rMode);
                PopulateOtherLists();
                btnCancel.Visible = false;

                // Enables scheduling on the master page and ties the schedule control to this job
                // code, so saving or editing a job calls back into Schedule_getParmsXML and
                // Jobscheduler_AfterLoad.
                myMaster.setPanelText("itemSchedule", velsaRaResources.Schedule);
                myMaster.isSchedulingAvailable = true;

                myMaster.jobSchedule.ParentActionMode = "Report";
                myMaster.jobSchedule.sJobCode = "xcMostLeastReport";
                myMaster.scheduleControl.bBAPreventEmail = false;
                // BAPreventScheduledEmail applies only when the setting is "true" and the current
                // user is a BA admin; otherwise scheduled email stays allowed.
                if(CoreCommon.xc2string(Belvovan.Lib.LibCommon.getAppSettings("BAPreventScheduledEmail")).ToLower() == "true" && isUserBAdmin)
                {
                    myMaster.scheduleControl.bBAPreventEmail = true;
                }
                myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(Schedule_getParmsXML);
                myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(Jobscheduler_AfterLoad);
                // Resets the default end date to yesterday before SetUIDefaults fills the date
                // pickers with it.
                dtDefaultEnd = DateTime.Today.AddDays(-1);
                string sRootType = (string)rptObj.htParmValues["RootType"];
                bFarmOrWap = true;
                if (sRootType == "FARM" || sRootType == "WAP")
                {
                    bFarmOrWap = true;
                }
                else
                {
                    bFarmOrWap = false;
                }
                myMaster.canCancel = true;
                // The empty name and the computed flag are passed in, but SetUIDefaults recomputes
                // its own flag from the RootType query value.
                SetUIDefaults("", bFarmOrWap);

                // RUNNOW=true registers a startup script that clicks the run button on the client
                // once the page has loaded, causing a normal postback into btnRun_Click; TryParse
                // leaves the flag false for missing or non-boolean text.
                string sRunNow = CoreCommon.xc2string(Request.QueryString["RUNNOW"]);
                bool bRunNow = false;
                bool.TryParse(sRunNow, out bRunNow);
                if (bRunNow)
                {
                    string sScript = "$get('" + btnRun.ClientID + "').click();";
                    System.Web.UI.ScriptManager.RegisterStartupScript(btnRun, typeof(Belvovan.Lib.xcButton), "runreportniw", sScript, true);
                    RunningAutomatically = true;
                }
            }
            // ASP.NET event handlers are not kept between requests, so these subscriptions are
            // repeated on every load; without them postbacks from the radio buttons and buttons
            // would reach no handler.
            rbSiteReportType.CheckedChanged += new EventHandler(rbSite_Click);
            rbSiteReportType.AutoPostBack = true;
            rbListReportType.CheckedChanged += new EventHandler(rbList_Click);
            rbListReportType.AutoPostBack = true;
            myMaster.TimerMaster.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);

            btnRun.Click += new EventHandler(btnRun_Click);
            btnReset.Click += new EventHandler(btnReset_Click);

            // Hide tooltips for this report for now
            dtStartDate.ToolTip = "";
            dtEndDate.ToolTip = "";

            dtStorageEndDate.ToolTip = "";
            dtStorageStartDate.ToolTip = "";

            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(Schedule_getParmsXML);
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(Jobscheduler_AfterLoad);

            // Help link and title follow the site modes only; in modes "3" and "4" sPotentialTitle
            // keeps whatever value it already had.
            if (rMode == "1")
            {
                myMaster.HelpLink = Help.xcrMostLeastActivity;
                sPotentialTitle = velsaRaResources.xcrMostLeastActivity_TITLE;
            }
            else if (rMode == "2")
            {
                myMaster.HelpLink = Help.xcrMostLeastStorage;
                sPotentialTitle = velsaRaResources.xcrMostLeastStorage_TITLE;
            }

            Title = sPotentialTitle;
            myMaster.SetTitle(sPotentialTitle);

        }
        private void Cache_Changed_Click(object sender, EventArgs e)
        {
            if (MinDate != null)
            {
            }
        }
        /// <summary>
        /// Restores the form after the schedule control has loaded. A storage-list drill from the
        /// dashboard fills the controls from query values; editing a saved job (Update mode, first
        /// load) rebuilds mode, lists and inputs from the job's parameter XML. Restored list
        /// selections rely on the item order built by GetUsageTypesLocal, so changing that order
        /// breaks restoring saved jobs.
        /// </summary>
        protected override void Jobscheduler_AfterLoad(object sender, EventArgs e)
        {
            string simpleUsageType = "";
            string sListTemplates = "";
            string sSiteOption = "";

            // added for File-5:  determine if being called from the Dashboard
            string sDrillAeration = Request.QueryString["DASHBOARD"];
            // A missing DASHBOARD value is treated as "false", so the comparison below never runs
            // on null.
            if (String.IsNullOrEmpty(sDrillAeration))
                sDrillAeration = "false";

            // Only the storage-list drill code combined with DASHBOARD=true takes this path; the
            // other drill codes get no special handling here.
            if (sDrillToReport == "xcrUsageReportStoList" && sDrillAeration.ToLower() == "true")  // File-5 situation
            {
                Title = velsaRaResources.xcrMostLeastStorage_TITLE;
                myMaster.SetTitle(velsaRaResources.xcrMostLeastStorage_TITLE);
                rbListReportType.Checked = true;
                chkBxOmitHiddenLists.Visible = true;
                txtBxListSize.Visible = true;
                lstListDefinitions.Visible = true;
                lblListSize.Visible = true;
                lblListDefinitions.Visible = true;
                chkBxUseCachedData.Visible = false;
                pnlActivityDates.Visible = false;
                pnlActivityThresholds.Visible = false;
                pnlStorageActivityDates.Visible = true;
                pnlStorageThresholds.Visible = true;
                rbListReportType.Text = velsaRaResources.rbLabelStorageforLists;
                chkBxUseCachedData.Visible = false;
                // Expects StartDate, EndDate, LimitResultsTo, DrillAsNew and DOCURL in the query
                // string; DateTime.Parse or ToString on a missing value throws.
                dtStorageStartDate.SelectedDate = DateTime.Parse(Request.QueryString["StartDate"]);
                dtStorageEndDate.SelectedDate = DateTime.Parse(Request.QueryString["EndDate"]);
                txtStorageBxLimitResultsTo.Text = Request.QueryString["LimitResultsTo"].ToString();
                // Case-sensitive here: only "True" checks the box, while the saved-job path below
                // compares in lower case.
                if (Request.QueryString["DrillAsNew"].ToString() == "True")
                    chkBxOpenDrillDowns.Checked = true;
                else
                    chkBxOpenDrillDowns.Checked = false;
                chkBxOmitHiddenLists.Checked = false;
                txtBxUrlContains.Text = Request.QueryString["DOCURL"].ToString();
                // Switches to storage-list mode and rebinds the usage list before selecting, since
                // the index refers to the mode "4" order, where position 6 holds "LILS".
                rMode = "4";
                PopulateUsageTypeList(rMode);
                lstIncludeReport.Items[6].Selected = true;

            }
            // Restores only when editing an existing job and only on the first request, so later
            // postbacks keep what the user changed.
            if (myMaster.jobSchedule.FormMaintMode == "Update" && !Page.IsPostBack)
            {
                rptObj.htParmValues = rptObj.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);
                simpleUsageType = (string)rptObj.htParmValues["UsageType"];

                // The saved UsageType is a comma list such as "SMA,WLA"; its codes decide which of
                // the four modes to restore. The checks run in order, so activity-site codes win
                // if codes from several groups were saved together.
                if (simpleUsageType.Contains("SMA") || simpleUsageType.Contains("SLA") || simpleUsageType.Contains("WMA") || simpleUsageType.Contains("WLA"))
                {
                    Title = velsaRaResources.xcrMostLeastActivity_TITLE;
                    myMaster.SetTitle(velsaRaResources.xcrMostLeastActivity_TITLE);
                    rbSiteReportType.Checked = true;
                    rMode = "1";
                    pnlActivityDates.Visible = true;
                    pnlActivityThresholds.Visible = true;
                    pnlStorageActivityDates.Visible = false;
                    pnlStorageThresholds.Visible = false;
                    rbListReportType.Text = velsaRaResources.rbLabelActivityforLists;
                    chkBxOmitHiddenLists.Visible = false;
                    txtBxListSize.Visible = false;
                    lstListDefinitions.Visible = false;
                    lblListSize.Visible = false;
                    lblListDefinitions.Visible = false;
                    lblLast30.Visible = false;
                    lblStorageLast30.Visible = false;
                    PopulateUsageTypeList(rMode);
                    // Indices follow the mode "1" list: 0 is the placeholder, 1 is ALL, then SMA,
                    // SLA, WMA, WLA at 2 to 5. For example, a saved "SMA,WLA" selects items 2 and
                    // 5.
                    if (simpleUsageType.Contains("ALL"))
                    {
                        lstIncludeReport.Items[1].Selected = true;
                    }
                    else
                    {
                        if (simpleUsageType.Contains("WMA"))
                        {
                            lstIncludeReport.Items[4].Selected = true;
                        }
                        if (simpleUsageType.Contains("WLA"))
                        {
                            lstIncludeReport.Items[5].Selected = true;
                        }
                        if (simpleUsageType.Contains("SMA"))
                        {
                            lstIncludeReport.Items[2].Selected = true;
                        }
                        if (simpleUsageType.Contains("SLA"))
                        {
                            lstIncludeReport.Items[3].Selected = true;
                        }
                    }
                    chkBxUseCachedData.Visible = true;
                    // Restores the report name so the job keeps pointing at the same report file
                    // and job code set below.
                    reportName = "xcrUsageReportActSite";
                }
                else if (simpleUsageType.Contains("SLS") || simpleUsageType.Contains("SSS") || simpleUsageType.Contains("WLS") || simpleUsageType.Contains("WSS"))
                {
                    Title = velsaRaResources.xcrMostLeastStorage_TITLE;
                    myMaster.SetTitle(velsaRaResources.xcrMostLeastStorage_TITLE);
                    rbSiteReportType.Checked = true;
                    rMode = "2";
                    txtBxRequests.Visible = false;
                    lblRequests.Visible = false;
                    pnlActivityDates.Visible = false;
                    pnlActivityThresholds.Visible = false;
                    pnlStorageActivityDates.Visible = true;
                    pnlStorageThresholds.Visible = true;
                    rbListReportType.Text = velsaRaResources.rbLabelStorageforLists;
                    chkBxUseCachedData.Visible = false;
                    chkBxOmitHiddenLists.Visible = false;
                    txtBxListSize.Visible = false;
                    lstListDefinitions.Visible = false;
                    lblListSize.Visible = false;
                    lblListDefinitions.Visible = false;
                    lblStorageLast30.Visible = false;
                    lblStorageEndDate.Visible = true;
                    lblStorageStartDate.Visible = true;
                    dtStorageStartDate.Visible = true;
                    dtStorageEndDate.Visible = true;
                    PopulateUsageTypeList(rMode);
                    if (simpleUsageType.Contains("ALL"))
                    {
                        lstIncludeReport.Items[1].Selected = true;
                    }
                    else
                    {
                        // Mode "2" order is WLS, WSS, SLS, SSS at positions 2 to 5, which differs
                        // from the order of the codes in the condition above.
                        if (simpleUsageType.Contains("WLS"))
                        {
                            lstIncludeReport.Items[2].Selected = true;
                        }
                        if (simpleUsageType.Contains("WSS"))
                        {
                            lstIncludeReport.Items[3].Selected = true;
                        }
                        if (simpleUsageType.Contains("SLS"))
                        {
                            lstIncludeReport.Items[4].Selected = true;
                        }
                        if (simpleUsageType.Contains("SSS"))
                        {
                            lstIncludeReport.Items[5].Selected = true;
                        }
                    }
                    reportName = "xcrUsageReportStoSite";
                    chkBxUseCachedData.Visible = false;
                }
                else if (simpleUsageType.Contains("LIMA") || simpleUsageType.Contains("LILA") || simpleUsageType.Contains("PMA") || simpleUsageType.Contains("PLA") || simpleUsageType.Contains("UMA") || simpleUsageType.Contains("ULA"))
                {
                    Title = velsaRaResources.xcrMostLeastActivity_TITLE;
                    myMaster.SetTitle(velsaRaResources.xcrMostLeastActivity_TITLE);
                    rbListReportType.Checked = true;
                    rMode = "3";
                    chkBxOmitHiddenLists.Visible = true;
                    txtBxListSize.Visible = true;
                    lstListDefinitions.Visible = true;
                    lblListSize.Visible = true;
                    lblListDefinitions.Visible = true;
                    chkBxUseCachedData.Visible = true;
                    pnlActivityDates.Visible = true;
                    pnlActivityThresholds.Visible = true;
                    pnlStorageActivityDates.Visible = false;
                    pnlStorageThresholds.Visible = false;
                    rbListReportType.Text = velsaRaResources.rbLabelActivityforLists;
                    // On SPV12 the date pickers are replaced by the last-30-days label;
                    // ValidateForm then sends a fixed range from 30 days ago through yesterday.
                    if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12)
                    {
                        if (pnlActivityDates.Visible)
                        {                            
                            lblLast30.Visible = true;
                            lblEndDate.Visible = false;
                            lblStartDate.Visible = false;
                            dtStartDate.Visible = false;
                            dtEndDate.Visible = false;
                        }

                        if (pnlStorageActivityDates.Visible)
                        {
                            lblStorageLast30.Visible = true;
                            lblStorageEndDate.Visible = false;
                            lblStorageStartDate.Visible = false;
                            dtStorageStartDate.Visible = false;
                            dtStorageEndDate.Visible = false;
                        }
                    }
                    PopulateUsageTypeList(rMode);
                    if (simpleUsageType.Contains("ALL"))
                    {
                        lstIncludeReport.Items[1].Selected = true;
                    }
                    else
                    {
                        // Mode "3" positions: LIMA 2, PMA 3, UMA 4, ULA 5.
                        if (simpleUsageType.Contains("LIMA"))
                        {
                            lstIncludeReport.Items[2].Selected = true;
                        }
                        if (simpleUsageType.Contains("PMA"))
                        {
                            lstIncludeReport.Items[3].Selected = true;
                        }
                        if (simpleUsageType.Contains("UMA"))
                        {
                            lstIncludeReport.Items[4].Selected = true;
                        }
                        if (simpleUsageType.Contains("ULA"))
                        {
                            lstIncludeReport.Items[5].Selected = true;
                        }
                    }
                    reportName = "xcrUsageReportActList";
                }
                else if (simpleUsageType.Contains("LLS") || simpleUsageType.Contains("LSS") || simpleUsageType.Contains("LLIN") || simpleUsageType.Contains("LSIN") || simpleUsageType.Contains("LILS") || simpleUsageType.Contains("LISS"))
                {
                    Title = velsaRaResources.xcrMostLeastStorage_TITLE;
                    myMaster.SetTitle(velsaRaResources.xcrMostLeastStorage_TITLE);
                    rbListReportType.Checked = true;
                    chkBxOmitHiddenLists.Visible = true;
                    txtBxListSize.Visible = true;
                    lstListDefinitions.Visible = true;
                    lblListSize.Visible = true;
                    lblListDefinitions.Visible = true;
                    chkBxUseCachedData.Visible = false;
                    pnlActivityDates.Visible = false;
                    pnlActivityThresholds.Visible = false;
                    pnlStorageActivityDates.Visible = true;
                    pnlStorageThresholds.Visible = true;
                    rbListReportType.Text = velsaRaResources.rbLabelStorageforLists;
                    chkBxUseCachedData.Visible = false;

                    if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12)
                    {
                        lblStorageLast30.Visible = true;
                        lblStorageEndDate.Visible = false;
                        lblStorageStartDate.Visible = false;
                        dtStorageStartDate.Visible = false;
                        dtStorageEndDate.Visible = false;
                    }

                    rMode = "4";
                    PopulateUsageTypeList(rMode);
                    if (simpleUsageType.Contains("ALL"))
                    {
                        lstIncludeReport.Items[1].Selected = true;
                    }
                    else
                    {
                        // Mode "4" positions: LLS 2, LSS 3, LLIN 4, LSIN 5, LILS 6, LISS 7.
                        if (simpleUsageType.Contains("LLS"))
                        {
                            lstIncludeReport.Items[2].Selected = true;
                        }
                        if (simpleUsageType.Contains("LSS"))
                        {
                            lstIncludeReport.Items[3].Selected = true;
                        }
                        if (simpleUsageType.Contains("LLIN"))
                        {
                            lstIncludeReport.Items[4].Selected = true;
                        }
                        if (simpleUsageType.Contains("LSIN"))
                        {
                            lstIncludeReport.Items[5].Selected = true;
                        }
                        if (simpleUsageType.Contains("LILS"))
                        {
                            lstIncludeReport.Items[6].Selected = true;
                        }
                        if (simpleUsageType.Contains("LISS"))
                        {
                            lstIncludeReport.Items[7].Selected = true;
                        }
                    }
                    reportName = "xcrUsageReportStoList";
                }
                // Dates and thresholds go to whichever panel pair the restored mode showed. A
                // stored -1 means no threshold and is shown as an empty box, which ValidateForm
                // turns back into -1.
                if (pnlActivityDates.Visible)
                {
                    dtStartDate.SelectedDate = DateTime.Parse((string)rptObj.htParmValues["StartDate"]);
                    dtEndDate.SelectedDate = DateTime.Parse((string)rptObj.htParmValues["EndDate"]);
                    txtBxLimitResultsTo.Text = rptObj.htParmValues["LimitResultsTo"].ToString();
                    txtBxListSize.Text = rptObj.htParmValues["ThresholdListSize"].ToString();
                    if (rptObj.htParmValues["ThresholdRequestNo"].ToString() == "-1")
                    {
                        txtBxRequests.Text = "";
                    }
                    else
                    {
                        txtBxRequests.Text = rptObj.htParmValues["ThresholdRequestNo"].ToString();
                    }
                }
                else
                {
                    // The storage branch also reveals the storage list-size inputs, which start
                    // hidden on first load.
                    lblStorageListSize.Visible = true;
                    txtStorageBxListSize.Visible = true;
                    dtStorageStartDate.SelectedDate = DateTime.Parse((string)rptObj.htParmValues["StartDate"]);
                    dtStorageEndDate.SelectedDate = DateTime.Parse((string)rptObj.htParmValues["EndDate"]);
                    txtStorageBxLimitResultsTo.Text = rptObj.htParmValues["LimitResultsTo"].ToString();
                    txtStorageBxListSize.Text = rptObj.htParmValues["ThresholdListSize"].ToString();
                    if (rptObj.htParmValues["ThresholdStorage"].ToString() == "-1")
                        txtBxStorage.Text = "";
                    else
                        txtBxStorage.Text = rptObj.htParmValues["ThresholdStorage"].ToString();
                }
                // Booleans come back from the XML as strings, so they are compared in lower case;
                // a missing key throws on the cast or ToLower.
                txtBxUrlContains.Text = (string)rptObj.htParmValues["DOCURL"];
                if (((string)rptObj.htParmValues["isCached"]).ToLower() == "false")
                {
                    chkBxUseCachedData.Checked = false;
                }
                else
                {
                    chkBxUseCachedData.Checked = true;
                }
                if (((string)rptObj.htParmValues["OmitHiddenLists"]).ToLower() == "false")
                {
                    chkBxOmitHiddenLists.Checked = false;
                }
                else
                {
                    chkBxOmitHiddenLists.Checked = true;
                }
                if (((string)rptObj.htParmValues["DrillAsNew"]).ToLower() == "false")
                {
                    chkBxOpenDrillDowns.Checked = false;
                }
                else
                {
                    chkBxOpenDrillDowns.Checked = true;
                }

                // Unless "All" was saved, the default first item is cleared and each item whose
                // value appears in the saved comma list is selected. The match is by substring, so
                // for a saved "AB,C" an item valued "A" is also selected.
                sSiteOption = (string)rptObj.htParmValues["SiteDefinition"];
                if (sSiteOption != "All")
                {
                    lstSiteDefinitions.Items[0].Selected = false;
                    foreach (RadListBoxItem item in lstSiteDefinitions.Items)
                    {
                        if (sSiteOption.Contains(item.Value))
                        {
                            item.Selected = true;
                        }
                    }
                }

                // The Telerik definition file is named after the report, for example
                // "xcrUsageReportStoList.trdx"; the job code follows the same name.
                reportFileName = reportName + ".trdx";
                myMaster.jobSchedule.sJobCode = reportName;

                sListTemplates = rptObj.htParmValues["ListTemplate"].ToString();
                if (sListTemplates != "All")
                {
                    // Saved list templates are restored only for the list modes, where that list
                    // box is visible.
                    if ( rMode == "3" || rMode == "4" )
                    {
                        lstListDefinitions.Items[0].Selected = false;
                        foreach (RadListBoxItem item in lstListDefinitions.Items)
                        {
                            if (sListTemplates.Contains(item.Value))
                            {
                                item.Selected = true;
                            }
                        }
                    }
                }
            }
        }

        // separates when report name is known at run-time
        private string DetermineReportName()
        {
            // Builds the report name from the menu code and mode. Activity uses "Site" only in
            // mode "1" and storage only in mode "2"; any other mode gives "List". For example,
            // "MostLeastStorage" with rMode "4" gives "xcrUsageReportStoList". Returns null when
            // the menu code is neither value.
            string sReportName = null;
            string sBase = "xcrUsageReport";
            string isSite = (rMode == "1") ? "Site" : "List";
            string isStorage = (rMode == "2") ? "Site" : "List";

            if (sReportCodeFromMenu == "MostLeastActivity")
            {
                sReportName = sBase + "Act" + isSite;
            }

            else if (sReportCodeFromMenu == "MostLeastStorage")
            {
                sReportName = sBase + "Sto" + isStorage;
            }
            return sReportName;
        }


        private void DetermineReportNameFromSelection()

        {
            string sReportName = null;
            string sBase = "xcrUsageReport";
            string isSite = (rMode == "1") ? "Site" : "List";
            string isStorage = (rMode == "2") ? "Site" : "List";

            // Same derivation as DetermineReportName, but it also sets reportName, the .trdx file
            // name and the job code. While a saved job is being edited these stay as
            // Jobscheduler_AfterLoad restored them.
            if (myMaster.jobSchedule.FormMaintMode != "Update")
            {
                if (sReportCodeFromMenu == "MostLeastActivity")
                {
                    sReportName = sBase + "Act" + isSite;
                }

                else if (sReportCodeFromMenu == "MostLeastStorage")
                {
                    sReportName = sBase + "Sto" + isStorage;
                }
                reportName = sReportName;
                reportFileName = reportName + ".trdx";
                myMaster.jobSchedule.sJobCode = reportName;
            }
        }



        protected void btnRun_Click(object sender, EventArgs e)
        {

            // Name first, then parameter loading, then execution; ProcessMostLeastReport needs the
            // name and file set by the first call.
            DetermineReportNameFromSelection();  // simplifies code for hybrid sites
            ProcessMostLeastReport(reportName, reportFileName);
            ExecuteReport();
        }

        protected void ProcessMostLeastReport(String rname, String rptFileName)
        {
            // Culture is taken from the current thread so the report's resources and formats match
            // the requesting user.
            rptObj.sCulture = Thread.CurrentThread.CurrentCulture.Name;
            rptObj.resourceCulture = Thread.CurrentThread.CurrentCulture;
            // Parameters from any earlier run on this object are cleared before the definition is
            // read again.
            rptObj.xcParms.Clear();
            rptObj.reportName = rname;
            rptObj.reportFileName = rptFileName;

            XDocument telerikLayout;
            XDocument telerikData;
            XDocument telerikLookups;

            // Reads the layout, data and lookup documents for the report file; the out argument
            // may also replace the local file name used for reading.
            xcReportData.ReadTelerikReportFiles(rptFileName, out rptFileName, out telerikLayout, out telerikData, out telerikLookups);

            rptObj.identifyTelerikDataSets(telerikLayout);
            rptObj.readTelerikReportParameters(telerikLayout, telerikData, telerikLookups, reportFileName.Replace(".trdx", ""), reportName);


            rptObj.sDTKey = this.SessionId;
            // A non-empty scope from the definition makes the job eligible to be scheduled across
            // several reports.
            if (!String.IsNullOrEmpty(rptObj.toScope))
            {
                myMaster.jobSchedule.multiReportEligible = true;
            }
            // New runs take their parameters from the query string; saved jobs take them from the
            // stored XML, and the tree mode is then set from the operation's level (LIST, WEB as
            // USERMGMNT, otherwise SITE).
            if (myMaster.jobSchedule.FormMaintMode != "Update")
            {
                rptObj.htParmValues = rptObj.LoadQueryString(this);
            }
            else
            {
                rptObj.htParmValues = rptObj.turnXMLParametersIntoHashtable(myMaster.jobSchedule.parmXML);
                CPOperation op = ProtoActions.GetOperation(rname);
                if(op != null)
                {
                    String sMod;
                    if (op.Level == "LIST")
                        sMod = "LIST";
                    else if (op.Level == "WEB")
                    {
                        sMod = "USERMGMNT";
                    }
                    else
                    {
                        sMod = "SITE";
                    }
                    TreeBuilder1.QuickSearch.SetMode(sMod);
                    TreeBuilder1.trvTB.Mode = sMod;
                }
            }
            rptObj.LoadValuesFromConfig(false, true);
            // A stored selection, when present, overrides the live selection on the master page.
            if (String.IsNullOrEmpty(sXMLSelection))
            {
                rptObj.rptSrvc.selection = myMaster.getSelection();
            }
            else
            {
                rptObj.rptSrvc.selection = xcSchedule.DeserializeSelection(sXMLSelection);
            }
            // Reconciles the definition's parameters with the hashtable before the form values are
            // written by ValidateForm.
            rptObj.ReconcileParmsAndHash(this, false);
            sPotentialTitle = rMode == "1" ? velsaRaResources.xcrMostLeastActivity_TITLE : velsaRaResources.xcrMostLeastStorage_TITLE;
            myMaster.SetTitle(sPotentialTitle);
            // Unlike the page title above, which is Activity only for mode "1", the ReportTitle
            // parameter groups modes "1" and "3" as activity and "2" and "4" as storage; an empty
            // mode sets no title.
            switch (rMode)
            {
                case "1":
                case "3":
                    rptObj.htParmValues["ReportTitle"] = rptObj.reportTitle = velsaRaResources.xcrMostLeastActivity_TITLE;
                    break;
                case "2":
                case "4":
                    rptObj.htParmValues["ReportTitle"] = rptObj.reportTitle = velsaRaResources.xcrMostLeastStorage_TITLE;
                    break;
            }
        }

        /// <summary>
        /// Hides the list-only inputs, brings back the date pickers in whichever date panel is
        /// visible, and maps a list mode to its site mode ("3" to "1", "4" to "2") with a rebuilt
        /// usage list. A site mode is left as is.
        /// </summary>
        protected void rbSite_Click(object sender, EventArgs e)
        {
            chkBxOmitHiddenLists.Visible = false;
            txtBxListSize.Visible = false;
            lstListDefinitions.Visible = false;
            lblListSize.Visible = false;
            lblListDefinitions.Visible = false;
            lblStorageListSize.Visible = false;
            txtStorageBxListSize.Visible = false;
            if (pnlActivityDates.Visible)
            {
                lblLast30.Visible = false;
                lblEndDate.Visible = true;
                lblStartDate.Visible = true;
                dtStartDate.Visible = true;
                dtEndDate.Visible = true;
            }

            if (pnlStorageActivityDates.Visible)
            {
                lblStorageLast30.Visible = false;
                lblStorageEndDate.Visible = true;
                lblStorageStartDate.Visible = true;
                dtStorageStartDate.Visible = true;
                dtStorageEndDate.Visible = true;
            }
            // Cached data is offered again only when returning to site activity; site storage
            // keeps it hidden.
            if (rMode == "3")
            {
                rMode = "1";
                PopulateUsageTypeList(rMode);
                chkBxUseCachedData.Visible = true;
            }
            if (rMode == "4")
            {
                rMode = "2";
                PopulateUsageTypeList(rMode);
            }
            // The criteria are in an update panel, so it is refreshed explicitly for the partial
            // postback to show these changes.
            upCriteria.Update();
        }
        protected void rbList_Click(object sender, EventArgs e)
        {
            // Shows the list-only inputs for both activity and storage and hides the cached-data
            // option, which is not used for list reports.
            chkBxOmitHiddenLists.Visible = true;
            txtBxListSize.Visible = true;
            lstListDefinitions.Visible = true;
            lblListSize.Visible = true;
            lblListDefinitions.Visible = true;
            lblStorageListSize.Visible = true;
            txtStorageBxListSize.Visible = true;
            chkBxUseCachedData.Visible = false;
            // On SPV12 list reports cover only the last 30 days, so the pickers are swapped for
            // the fixed-range label.
            if (VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12)
            {
                if (pnlActivityDates.Visible)
                {                    
                    lblLast30.Visible = true;
                    lblEndDate.Visible = false;
                    lblStartDate.Visible = false;
                    dtStartDate.Visible = false;
                    dtEndDate.Visible = false;
                }

                if (pnlStorageActivityDates.Visible)
                {
                    lblStorageLast30.Visible = true;
                    lblStorageEndDate.Visible = false;
                    lblStorageStartDate.Visible = false;
                    dtStorageStartDate.Visible = false;
                    dtStorageEndDate.Visible = false;
                }
            }
            // Maps "1" to "3" and "2" to "4"; the second check does not see the first change
            // because "3" is not "2".
            if (rMode == "1")
            {
                rMode = "3";
                PopulateUsageTypeList(rMode);
            }
            if (rMode == "2")
            {
                rMode = "4";
                PopulateUsageTypeList(rMode);
            }
            upCriteria.Update();
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            // Restores defaults, forces the site report type, and runs the site handler so the
            // visibility and mode match the checked radio button.
            SetUIDefaults(reportName, bFarmOrWap);
            rbListReportType.Checked = false;
            rbSiteReportType.Checked = true;
            rbSite_Click(sender, e);

            // Hides any report output shown on the master page.
            myMaster.ToggleReport("", false);
        }

        protected override void AfterProcessReport(String rname, String rptFileName)
        {
        }

        private void SetUIDefaults(String rname, Boolean bFarmOrWap)
        {
            // Only the limit box of the visible threshold panel gets the default of 10; an empty
            // activity limit is also read as 10 by ValidateForm.
            txtBxLimitResultsTo.Text = String.Empty;
            if (pnlActivityThresholds.Visible)
            {
                txtBxLimitResultsTo.Text = "10";
            }
            if (pnlStorageThresholds.Visible)
            {
                txtStorageBxLimitResultsTo.Text = "10";
            }
            txtBxStorage.Text = String.Empty;
            rbSiteReportType.Checked = true;
            txtStorageBxListSize.Text = String.Empty;
            // A missing RootType counts as FARM, which lets cached data default to on when
            // discovery is enabled.
            String sRootType = Request.QueryString["RootType"];
            if (String.IsNullOrEmpty(sRootType))
            {
                sRootType = "FARM";
            }
            // These assignments change the parameter, not the bFarmOrWap property.
            bFarmOrWap = true;
            if (sRootType == "FARM" || sRootType == "WAP")
            {
                bFarmOrWap = true;
            }
            else
            {
                bFarmOrWap = false;
            }
            // Below farm or web application level the cached-data box is unchecked and disabled;
            // at those levels it is checked only when discovery is enabled.
            if (bFarmOrWap)
            {
                chkBxUseCachedData.Checked = bFarmOrWap && CoreCommon.isDiscoveryEnabled;
            }
            else
            {
                chkBxUseCachedData.Checked = false;
                chkBxUseCachedData.Enabled = false;
            }

            if (bFarmOrWap)
            {
                chkBxUseCachedData.Checked = bFarmOrWap && CoreCommon.isDiscoveryEnabled;
            }
            else
            {
                chkBxUseCachedData.Checked = false;
                chkBxUseCachedData.Enabled = false;
            }

            // Hidden lists are omitted by default unless the parameter hashtable already holds
            // OmitHiddenLists, in which case its text decides.
            chkBxOmitHiddenLists.Checked = true;
            if (rptObj.htParmValues.ContainsKey("OmitHiddenLists"))
            {
                if (rptObj.htParmValues["OmitHiddenLists"].ToString().ToLower() == "true")
                {
                    chkBxOmitHiddenLists.Checked = true;
                }
                else
                {
                    chkBxOmitHiddenLists.Checked = false;
                }
            }
            chkBxOpenDrillDowns.Checked = false;

            // When the derived report has a Telerik definition, the drill-down box is relabelled
            // for interactive mode and checked.
            if(xcReportData.AreWeUsingTelerkReport(DetermineReportName()))
            {
                chkBxOpenDrillDowns.Text = "Open Report in Interactive Mode";
                chkBxOpenDrillDowns.Checked = true;
            }

            // Every list is cleared and the first item of each definition list is selected as the
            // default; the usage list is left with nothing selected, so the user must choose
            // before ValidateForm passes.
            foreach (RadListBoxItem item in lstSiteDefinitions.Items)
            {
                item.Selected = false;
            }
            lstSiteDefinitions.Items[0].Selected = true;
            foreach (RadListBoxItem item in lstListDefinitions.Items)
            {
                item.Selected = false;
            }
            lstListDefinitions.Items[0].Selected = true;
            foreach (RadListBoxItem item in lstIncludeReport.Items)
            {
                item.Selected = false;
            }
            // Dates default to a range from 30 days before today through yesterday, for the panel
            // whose thresholds are visible.
            if (pnlActivityThresholds.Visible)
            {
                dtStartDate.SelectedDate = DateTime.Today.AddDays(-30);
                dtEndDate.SelectedDate = dtDefaultEnd;
            }
            if (pnlStorageThresholds.Visible)
            {
                dtStorageStartDate.SelectedDate = DateTime.Today.AddDays(-30);
                dtStorageEndDate.SelectedDate = dtDefaultEnd;
            }
            txtBxUrlContains.Text = String.Empty;
            txtBxRequests.Text = String.Empty;

            upCriteria.Update();
        }

        protected override void Schedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            // Called from ScheduleControl when the Submit Button is pressed
            DetermineReportNameFromSelection();
            ProcessMostLeastReport(reportName, reportFileName);
            bool formOK = ValidateForm();
            // Validation messages are copied into the schedule control's own message array
            // starting at index 0.
            sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
            if (formOK)
            {

                myMaster.jobSchedule.parmXML = rptObj.turnReportHashtableIntoXML();
                myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            }
            // isGood is reported as true whether or not the form passed; an invalid form leaves
            // parmXML and selectionXML unchanged and passes its messages through sMessage.
            e.isGood = true;
        }

        /// <summary>
        /// Checks each input and writes the cleaned values into rptObj.htParmValues, collecting
        /// messages in sMessage. Every check runs even after a failure, so the user sees all
        /// problems at once. Empty thresholds become -1, and the dates come from whichever panel is
        /// visible.
        /// </summary>
        protected override bool ValidateForm()
        {
            bool formOK = true;
            bool hasStart = false;
            bool hasEnd = false;
            DateTime dStart = DateTime.Today;
            DateTime dEnd = DateTime.Today;
            // Clears the first 12 messages; sMessage must have at least 12 elements.
            Array.Clear(sMessage, 0, 12);
            int iErrorMsgCount = 0;

            int ilimit = 10;
            int iLimitNumeric = 0;
            int LIMITDEFAULT = 10;
            // Limit examples: empty gives 10, "abc" gives a not-a-number message, "0" or "-3"
            // gives a positive-integer message, and "25" gives 25. On an error the default of 10
            // is still written.
            String ssLimitResultsTo = pnlActivityDates.Visible ? txtBxLimitResultsTo.Text : txtStorageBxLimitResultsTo.Text;
            String ssLabelLimitResultsTo = pnlActivityDates.Visible ? lblLimitResultsTo.Text : lblStorageLimitResultsTo.Text;
            if (String.IsNullOrEmpty(ssLimitResultsTo))
            {
                ilimit = LIMITDEFAULT;
            }
            else if (!ssLimitResultsTo.IsNumeric())
            {
                formOK = false;
                sMessage[iErrorMsgCount] = ssLabelLimitResultsTo + " " + velsaRaResources.NOTANUMBER;
                iErrorMsgCount++;
            }
            else
            {
                iLimitNumeric = int.Parse(ssLimitResultsTo);
                if (iLimitNumeric <= 0)
                {
                    formOK = false;
                    sMessage[iErrorMsgCount] = ssLabelLimitResultsTo + " " + velsaRaResources.POSINT;
                    iErrorMsgCount++;
                }
                else
                {
                    ilimit = iLimitNumeric;
                }
            }
            rptObj.htParmValues["LimitResultsTo"] = ilimit;
            // Empty list size gives -1; non-numeric text adds a message and also leaves -1.
            int iTLISTSIZE = -1;
            String ssTListSize = pnlActivityDates.Visible ? txtBxListSize.Text : txtStorageBxListSize.Text;
            String ssTListSizeLbl = pnlActivityDates.Visible ? lblListSize.Text : lblStorageListSize.Text;
            if (String.IsNullOrEmpty(ssTListSize))
            {
                iTLISTSIZE = -1;
            }
            else if (!ssTListSize.IsNumeric())
            {
                formOK = false;
                sMessage[iErrorMsgCount] = ssTListSizeLbl + " " + velsaRaResources.NOTANUMBER;
                iErrorMsgCount++;
            }
            else
            {
                iTLISTSIZE = int.Parse(ssTListSize);
            }
            rptObj.htParmValues["ThresholdListSize"] = iTLISTSIZE;


            // Request and storage thresholds are read only when their panel is visible; otherwise
            // -1 is stored.
            int iTNO = -1;
            if (pnlActivityThresholds.Visible)
            {
                if (String.IsNullOrEmpty(txtBxRequests.Text))
                {
                    iTNO = -1;
                }
                else if (!txtBxRequests.Text.IsNumeric())
                {
                    formOK = false;
                    sMessage[iErrorMsgCount] = lblRequests.Text + " " + velsaRaResources.NOTANUMBER;
                    iErrorMsgCount++;
                }
                else
                {
                    iTNO = int.Parse(txtBxRequests.Text);
                }
            }
            rptObj.htParmValues["ThresholdRequestNo"] = iTNO;
            int iTSTORAGE = -1;
            if (pnlStorageThresholds.Visible)
            {
                if (String.IsNullOrEmpty(txtBxStorage.Text))
                {
                    iTSTORAGE = -1;
                }
                else if (!txtBxStorage.Text.IsNumeric())
                {
                    formOK = false;
                    sMessage[iErrorMsgCount] = lblStorage.Text + " " + velsaRaResources.NOTANUMBER;
                    iErrorMsgCount++;
                }
                else
                {
                    iTSTORAGE = int.Parse(txtBxStorage.Text);
                }
            }
            rptObj.htParmValues["ThresholdStorage"] = iTSTORAGE;

            // The cached flag is stored as true only when its box is visible and checked, so list
            // and storage reports always store false.
            rptObj.htParmValues["DOCURL"] = txtBxUrlContains.Text;
            rptObj.htParmValues["OmitHiddenLists"] = chkBxOmitHiddenLists.Checked;
            rptObj.htParmValues["DrillAsNew"] = chkBxOpenDrillDowns.Checked;
            rptObj.htParmValues["isCached"] = chkBxUseCachedData.Visible ? chkBxUseCachedData.Checked : false;
            // added for File-5
            rptObj.htParmValues["DASHBOARD"] = "False";


            // Joins the selected usage codes. Once an item that counts as all is reached, every
            // later item is added whether selected or not, while the placeholder is always
            // skipped. For example, in mode "2" selecting ALL gives "ALL,WLS,WSS,SLS,SSS", and
            // removing "ALL," leaves "WLS,WSS,SLS,SSS"; selecting WLS and SSS gives "WLS,SSS".
            int selCount = 0;
            String selList = "";
            Belvovan.Lib.xcListBox lst = this.lstIncludeReport;
            Boolean foundAll = false;
            for (int i = 0; i < lst.Items.Count; i++)
            {
                if (((!foundAll && lst.Items[i].Selected) || foundAll) && lst.Items[i].Value != "NOT_SELECTED")
                {
                    if (lst.Items[i].Text == Server.HtmlEncode(velsaRaResources.ALL) || lst.Items[i].Value == "" || lst.Items[i].Value == "ANY" || lst.Items[i].Value == "ALL")
                    {
                        foundAll = true;
                    }
                    if (selCount > 0)
                    {
                        selList += "," + lst.Items[i].Value;
                    }
                    else
                    {
                        selList = lst.Items[i].Value;
                    }

                    selCount++;
                }
            }
            // Nothing selected adds a message built from the list's prompt and MustSelect.
            if (selCount == 0)
            {
                formOK = false;
                sMessage[iErrorMsgCount] = rptObj.GetPromptForParm(lst.ID) + " " + velsaRaResources.MustSelect;
                iErrorMsgCount++;
            }
            else
            {
                if (selList.Contains("ALL"))
                {
                    selList = selList.Replace("ALL,", "");
                }
                rptObj.htParmValues["UsageType"] = selList;
            }


            // List templates default to "All"; the loop stops adding after an item that counts as
            // all, so later items are ignored once such an item is selected.
            rptObj.htParmValues["ListTemplate"] = "All";
            selCount = 0;
            selList = "";
            lst = this.lstListDefinitions;
            foundAll = false;
            for (int i = 0; i < lst.Items.Count; i++)
            {
                if (!foundAll && lst.Items[i].Selected && lst.Items[i].Value != "NOT_SELECTED")
                {
                    if (selCount > 0)
                    {
                        selList += "," + lst.Items[i].Value;
                    }
                    else
                    {
                        selList = lst.Items[i].Value;
                    }

                    if (lst.Items[i].Text == Server.HtmlEncode(velsaRaResources.ALL) || lst.Items[i].Value == "" || lst.Items[i].Value == "ANY")
                    {
                        foundAll = true;
                    }
                    selCount++;
                }
            }
            if (selCount == 0)
            {
                formOK = false;
                sMessage[iErrorMsgCount] = rptObj.GetPromptForParm(lst.ID) + " " + velsaRaResources.MustSelect;
                iErrorMsgCount++;
            }
            else
            {
                rptObj.htParmValues["ListTemplate"] = selList;
            }


            // Site definitions follow the same rules as list templates, defaulting to "All".
            rptObj.htParmValues["TITLE"] = "Most/Least";
            rptObj.htParmValues["SiteDefinition"] = "All";
            selCount = 0;
            selList = "";
            lst = this.lstSiteDefinitions;
            foundAll = false;
            for (int i = 0; i < lst.Items.Count; i++)
            {
                if (!foundAll && lst.Items[i].Selected && lst.Items[i].Value != "NOT_SELECTED")
                {
                    if (selCount > 0)
                    {
                        selList += "," + lst.Items[i].Value;
                    }
                    else
                    {
                        selList = lst.Items[i].Value;
                    }

                    if (lst.Items[i].Text == Server.HtmlEncode(velsaRaResources.ALL) || lst.Items[i].Value == "" || lst.Items[i].Value == "ANY")
                    {
                        foundAll = true;
                    }
                    selCount++;
                }
            }
            if (selCount == 0)
            {
                formOK = false;
                sMessage[iErrorMsgCount] = rptObj.GetPromptForParm(lst.ID) + " " + velsaRaResources.MustSelect;
                iErrorMsgCount++;
            }
            else
            {
                rptObj.htParmValues["SiteDefinition"] = selList;
            }


            // AsOfDate is always LAST30; the real range is carried in StartDate and EndDate.
            rptObj.htParmValues["AsOfDate"] = "LAST30";

            // With visible pickers their values are stored; in the SPV12 last-30 layout a fixed
            // range from 30 days ago through yesterday is used instead.
            if (pnlActivityDates.Visible)
            {
                if (dtEndDate.Visible)
                {
                    rptObj.htParmValues["StartDate"] = dtStartDate.SelectedDate;
                    rptObj.htParmValues["EndDate"] = dtEndDate.SelectedDate;
                }
                else
                {
                    rptObj.htParmValues["StartDate"] = DateTime.Today.AddDays(-30);
                    rptObj.htParmValues["EndDate"] = DateTime.Today.AddDays(-1);
                }

                // hasStart and hasEnd record only picker values; if both panels were visible, the
                // storage panel's dates, read later, would win.
                if (dtStartDate.SelectedDate != null)
                {
                    hasStart = true;
                    dStart = (DateTime)dtStartDate.SelectedDate;
                }
                if (dtEndDate.SelectedDate != null)
                {
                    hasEnd = true;
                    dEnd = (DateTime)dtEndDate.SelectedDate;
                }

                // A picker with no selected date has its typed text parsed; a parse failure adds
                // NotStartDate or NotEndDate.
                if (dtEndDate.Visible)
                {
                    if (dtStartDate.SelectedDate == null)
                    {
                        try
                        {
                            DateTime tsd = DateTime.Parse(this.dtStartDate.DateInput.Text);
                            rptObj.htParmValues["StartDate"] = dtStartDate.SelectedDate;

                        }
                        catch (Exception)
                        {
                            formOK = false;
                            sMessage[iErrorMsgCount] = velsaRaResources.NotStartDate;
                            iErrorMsgCount++;
                        }

                    }

                    if (dtEndDate.SelectedDate == null)
                    {
                        try
                        {
                            DateTime ted = DateTime.Parse(this.dtEndDate.DateInput.Text);
                            rptObj.htParmValues["EndDate"] = dtEndDate.SelectedDate;
                        }
                        catch (Exception)
                        {
                            formOK = false;
                            sMessage[iErrorMsgCount] = velsaRaResources.NotEndDate;
                            iErrorMsgCount++;
                        }
                    }
                }
            }
            if (pnlStorageActivityDates.Visible)
            {
                if (dtStorageEndDate.Visible)
                {
                    rptObj.htParmValues["StartDate"] = dtStorageStartDate.SelectedDate;
                    rptObj.htParmValues["EndDate"] = dtStorageEndDate.SelectedDate;
                }
                else
                {
                    rptObj.htParmValues["StartDate"] = DateTime.Today.AddDays(-30);
                    rptObj.htParmValues["EndDate"] = DateTime.Today.AddDays(-1);
                }

                if (dtStorageStartDate.SelectedDate != null)
                {
                    hasStart = true;
                    dStart = (DateTime)dtStorageStartDate.SelectedDate;
                }
                if (dtStorageEndDate.SelectedDate != null)
                {
                    hasEnd = true;
                    dEnd = (DateTime)dtStorageEndDate.SelectedDate;
                }

                if (dtStorageEndDate.Visible)
                {
                    if (dtStorageStartDate.SelectedDate == null)
                    {
                        try
                        {
                            DateTime tsd = DateTime.Parse(this.dtStorageStartDate.DateInput.Text);
                            rptObj.htParmValues["StartDate"] = dtStorageStartDate.SelectedDate;

                        }
                        catch (Exception)
                        {
                            formOK = false;
                            sMessage[iErrorMsgCount] = velsaRaResources.NotStartDate;
                            iErrorMsgCount++;
                        }

                    }

                    if (dtStorageEndDate.SelectedDate == null)
                    {
                        try
                        {
                            DateTime ted = DateTime.Parse(this.dtStorageEndDate.DateInput.Text);
                            rptObj.htParmValues["EndDate"] = dtStorageEndDate.SelectedDate;
                        }
                        catch (Exception)
                        {
                            formOK = false;
                            sMessage[iErrorMsgCount] = velsaRaResources.NotEndDate;
                            iErrorMsgCount++;
                        }
                    }
                }
            }

            // The order check runs only when both dates exist; for example, a start the day after
            // the end adds StartEndMisMatch.
            if (hasEnd && hasStart)
            {
                if (dStart > dEnd)
                {
                    formOK = false;
                    sMessage[iErrorMsgCount] = velsaRaResources.StartEndMisMatch;
                    iErrorMsgCount++;
                }
            }
            return formOK;
        }

        protected void PopulateUsageTypeList(String rMode)
        {
            // Binds the usage list to the rows built for the given mode, with sLabel shown and
            // sValue as the item value. Callers select items afterwards, by index into that row
            // order.
            DataSet ds = new DataSet();
            ds = GetUsageTypesLocal(rMode);
            lstIncludeReport.DataSource = ds.Tables[0];
            lstIncludeReport.DataTextField = ds.Tables[0].Columns["sLabel"].ColumnName.ToString();
            lstIncludeReport.DataValueField = ds.Tables[0].Columns["sValue"].ColumnName.ToString();
            lstIncludeReport.DataBind();
        }

        protected void PopulateOtherLists()
        {
            // List types and site definitions are fetched for this session, culture, master
            // selection, task and current user; site definitions use the Template and TemplateCode
            // columns.
            string sIDCRLCurrentUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            DataSet ds = new DataSet();
            ds = CPReportsCommon.GetListTypes(this.SessionId, Thread.CurrentThread.CurrentCulture.Name, myMaster.SelectionList, false, rptObj.rptSrvc.TaskID, sIDCRLCurrentUser);
            lstListDefinitions.DataSource = ds.Tables[0];
            lstListDefinitions.DataTextField = ds.Tables[0].Columns["sLabel"].ColumnName.ToString();
            lstListDefinitions.DataValueField = ds.Tables[0].Columns["sValue"].ColumnName.ToString();
            lstListDefinitions.DataBind();


            ds = CPReportsCommon.GetSiteDefinitions(this.SessionId, Thread.CurrentThread.CurrentCulture.Name, myMaster.SelectionList, false, rptObj.rptSrvc.TaskID, sIDCRLCurrentUser);
            lstSiteDefinitions.DataSource = ds.Tables[0];
            lstSiteDefinitions.DataTextField = ds.Tables[0].Columns["Template"].ColumnName.ToString();
            lstSiteDefinitions.DataValueField = ds.Tables[0].Columns["TemplateCode"].ColumnName.ToString();
            lstSiteDefinitions.DataBind();
        }
        /// <summary>
        /// Set to yesterday when the page object is created, and reset on first load, so it is
        /// fresh on each request.
        /// </summary>
        public DateTime dtDefaultEnd = DateTime.Today.AddDays(-1);


        public DataSet GetUsageTypesLocal(string setType)
        {
            // Builds parallel value and label lists for one mode. Each mode starts with the
            // NOT_SELECTED placeholder and ALL, then its own codes in a fixed order;
            // Jobscheduler_AfterLoad restores selections by those positions.
            ArrayList alSelected = new ArrayList();
            ArrayList alLabels = new ArrayList();

            if (setType == "1") // activity site
            {
                alSelected.Add("NOT_SELECTED");
                alSelected.Add("ALL");
                alSelected.Add("SMA");
                alSelected.Add("SLA");
                alSelected.Add("WMA");
                alSelected.Add("WLA");
                alSelected.Add("SMA");
                alSelected.Add("SLA");

                alLabels.Add(velsaRaResources.Select);
                alLabels.Add(velsaRaResources.ALL);
                alLabels.Add(velsaRaResources.UsageSiteMostActive);
                alLabels.Add(velsaRaResources.UsageSiteLeastActive);
                alLabels.Add(velsaRaResources.UsageWebMostActive);
                alLabels.Add(velsaRaResources.UsageWebLeastActive);
            }
            else if (setType == "3") // activity list
            {
                alSelected.Add("NOT_SELECTED");
                alSelected.Add("ALL");
                alSelected.Add("LIMA");
                alSelected.Add("PMA");
                alSelected.Add("UMA");
                alSelected.Add("ULA");

                alLabels.Add(velsaRaResources.Select);
                alLabels.Add(velsaRaResources.ALL);
                alLabels.Add(velsaRaResources.UsageListItemMostActive);
                alLabels.Add(velsaRaResources.UsagePageMostActive);
                alLabels.Add(velsaRaResources.UsageUserMostActive);
                alLabels.Add(velsaRaResources.UsageUserLeastActive);
            }
            else if (setType == "2") // storage site
            {
                alSelected.Add("NOT_SELECTED");
                alSelected.Add("ALL");
                alSelected.Add("WLS");
                alSelected.Add("WSS");
                alSelected.Add("SLS");
                alSelected.Add("SSS");

                alLabels.Add(velsaRaResources.Select);
                alLabels.Add(velsaRaResources.ALL);
                alLabels.Add(velsaRaResources.UsageWebLargestStorage);
                alLabels.Add(velsaRaResources.UsageWebSmallestStorage);
                alLabels.Add(velsaRaResources.UsageSiteLargestStorage);
                alLabels.Add(velsaRaResources.UsageSiteSmallestStorage);
            }
            else if (setType == "4") // storage list
            {
                alSelected.Add("NOT_SELECTED");
                alSelected.Add("ALL");
                alSelected.Add("LLS");
                alSelected.Add("LSS");
                alSelected.Add("LLIN");
                alSelected.Add("LSIN");
                alSelected.Add("LILS");
                alSelected.Add("LISS");

                alLabels.Add(velsaRaResources.Select);
                alLabels.Add(velsaRaResources.ALL);
                alLabels.Add(velsaRaResources.UsageListLargestStorage);
                alLabels.Add(velsaRaResources.UsageListSmallestStorage);
                alLabels.Add(velsaRaResources.UsageListLargestItemNo);
                alLabels.Add(velsaRaResources.UsageListSmallestItemNo);
                alLabels.Add(velsaRaResources.UsageListItemLargestStorage);
                alLabels.Add(velsaRaResources.UsageListItemSmallestStorage);
            }
            // Returns a one-table DataSet with sLabel and sValue columns; an unknown mode gives an
            // empty table.
            DataSet Ds = new DataSet();
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add("sLabel", typeof(string));
            dataTable.Columns.Add("sValue", typeof(string));

            // Rows pair labels and values by position and are counted by the labels, so each label
            // row takes the value at the same index.
            for (int i = 0; i < alLabels.Count; ++i)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["sLabel"] = alLabels[i];
                dataRow["sValue"] = alSelected[i];
                dataTable.Rows.Add(dataRow);

            }


            Ds.Tables.Add(dataTable);
            return Ds;
        }

    }
}
