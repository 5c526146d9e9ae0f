/*
 * Drives the prompt page for report generation on top of the shared report page base, with
 * rptObj.htParmValues as the parameter table most methods read and write. On the first request the
 * job scheduler hook processes the report, and on later postbacks it only re-renders the prompts
 * while the master's timer is off. DynamicRenderPrompts builds the main and advanced prompt tables
 * from that table, and reset_Click rebuilds it from the query string and configuration before
 * rendering again. ValidateForm checks both tables and report-specific rules, collecting messages
 * in sMessage, and only on success calls PostValidateForm. That method maps combined report names
 * to a concrete report through SetReportName.
 */
using System;
using System.Collections.Generic;
using Telerik.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Lib;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using galsaRio.Logic;

namespace xcAdmin
{
    using REPORTS = Belvovan.Core.OuterModel.CommonProcessing;
    using Belvovan.Core.OuterModel.CommonProcessing;
    using Belvovan.Core.Logic;
    using Belvovan.Core.Logic.Scheduling;
    using Telerik.Reporting;
    using Belvovan.OuterModel.Operations;
    using xcAdmin.Logic;
    using Belvovan.SPAccessAdmin;
    using System.Globalization;

    public class xcReport : xcReportPage
    {
        protected xcPanel pnlAllPrompts;
        protected xcPanel pnlAdvanced;

        public xcAdminActions Master{get { return base.Master; } }

        #region Local Event Methods
        /// <summary>
        /// The base report load runs first so the report object exists before menu setup and the
        /// common postback handling.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
           
            this.ReportPage_Load(sender);
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);
            this.PostBackCommon();
        }
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Only on the first request for the item-level rights report: the picker is switched
            // to list mode when SiteUI is "true", and it is always limited to unique list items
            // chosen by list checkboxes, with a minimum rank of 5.
            if (!IsPostBack && Request.QueryString["REPORT"] == "xcrRightsByItemUser")
            {
                if (Request.QueryString["SiteUI"] == "true")
                {
                    myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                    myMaster.Selection.TreeBuilder.QuickSearch.trv.Mode = "LIST";
                    myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
                    myMaster.Selection.Mode = "LIST";

                    myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = true;
                    this.myMaster.Selection.TreeBuilder.QuickSearch.chkExpand.Visible = false;
                    this.myMaster.Selection.TreeBuilder.SetMode("LIST");
                    this.myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = false;
                    // Opens the picker directly with null arguments once the modes are set, then
                    // clears its target menu.
                    myMaster.Selection.btnPicker_Click(this, null);
                    myMaster.Selection.TreeBuilder.ClearTargetMenu();
                }
                myMaster.Selection.TreeBuilder.ShowUniqueListItemsOnly = true;
                myMaster.Selection.EnableListCheckboxes = true;
                myMaster.Selection.EnableCheckboxes = false;
                myMaster.Selection.ChooseItems = true;

                myMaster.Selection.TreeBuilder.QuickSearch.trv.minimumRank = 5;
            }
            // The user-to-group analysis limits both trees to sites with a minimum rank of 3 and
            // no mixed types.
            if (!IsPostBack && Request.QueryString["REPORT"] == "xcrUserToGroupAnalysis")
            {
                Master.Selection.TreeBuilder.QuickSearch.SetMode("SITE");
                Master.Selection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
                Master.Selection.TreeBuilder.QuickSearch.trv.minimumRank = 3;
                Master.Selection.TreeBuilder.trvTB.Mode = "SITE";
                Master.Selection.TreeBuilder.trvTB.minimumRank = 3;
                Master.Selection.TreeBuilder.trvTB.allowMixedTypes = false;
            }
        }

        private void btnApplyPicker_Click(object sender, EventArgs e)
        {
            // Copies the master's current selection into the report service before the type and
            // Guid are derived from it.
            rptObj.rptSrvc.selection = this.myMaster.getSelection();
            
            rptObj.PopulateTypeAndGuid(this);
        }

        protected override void Jobscheduler_AfterLoad(object sender, EventArgs e)
        {
            // The first request processes the whole report. A postback re-renders the prompts only
            // when the master's timer is off, and PromptsRendered is set in both cases.
            if (!IsPostBack)
            {
                ProcessReport(reportName, reportFileName);
            }
            else
            {
                if (!myMaster.TimerMaster.Enabled)
                {
                    DynamicRenderPrompts();
                }
            }
            PromptsRendered = true;
        }

        protected void XbtnShowHelp_Click(object sender, EventArgs e)
        {
            string help = null;
            string sTitle = null;
            xcParameterInfo xInfo=null;
            try
            {
                ImageButton btnSender = sender as ImageButton;
                // The button ID is the key into dictHelp, which is filled during prompt rendering,
                // so an unknown ID shows nothing.
                if (sender != null && btnSender != null && dictHelp.TryGetValue(btnSender.ID, out xInfo))
                {
                    if (xInfo != null)
                    {
                        help = this.rptObj.GetResource(xInfo.sHelpResourceName);
                        sTitle = this.rptObj.GetResource(xInfo.sResourceName);
                    }

                    // A message appears only when the help text has non-blank content; a title
                    // such as "Scope" is shown as "<b>Scope</b> <br/>" above it, and an empty
                    // title adds no header.
                    if (!String.IsNullOrEmpty(help) && help.Trim()!=String.Empty)
                    {
                        List<string> parameter = new List<string>();
                        parameter.Add(help);
                        string[] szError = parameter.ToArray();
                        MenuCommon.DisplayMessages(szError, String.IsNullOrEmpty(sTitle) ? String.Empty : string.Format("<b>{0}</b> <br/>", sTitle), this.btnRun, myMaster.updButtons, btnRun);
                    }
                }
            }
            catch
            { }
                
             
        }

        public void reset_Click(object sender, EventArgs e)
        {
            // Clears the first 12 message slots left over from the previous validation.
            System.Array.Clear(sMessage, 0, 12);//we have to clear the error message from the previous run

            reportName = originalreportName;

            // Two combined report names map to their site-by-user file, so "xcrRightsBySiteOrUser"
            // gives "xcrRightsBySiteUser.rdlc"; any other name N gives "N.rdlc".
            switch (originalreportName)
            {
                case "xcrRightsBySiteOrUser":
                    reportFileName = "xcrRightsBySiteUser.rdlc";
                    break;
                case "xcrCompRightsBySiteOrUser":
                    reportFileName = "xcrCompRightsBySiteUser.rdlc";
                    break;
                default:
                    reportFileName = reportName + ".rdlc";
                    break;
            }

            if (Users.Visible)
            {
                myPeopleEditor.ProfilePropSelection.Value = string.Empty;
                myPeopleEditor.pplEditor.Clear();
            }

            // clear the html hash
            if (rptObj.reportName != "xcrRightsBySiteUserList")
            {
                rptObj.htParmValues.Clear();
            }
            
            
            // clear the model
            if (rptObj.xcSets != null)
                rptObj.xcSets.Clear();
            // fresh report
            rptObj.needDSClear = false;
            // Parameters are rebuilt in this order: the query string, then configuration values,
            // then reconciliation with the page, which matches the order ProcessReport uses.
            rptObj.htParmValues = rptObj.LoadQueryString(this);
            rptObj.LoadValuesFromConfig(true, true);

            // preload hashtable values as in processReport
            rptObj.ReconcileParmsAndHash(this, false);

            // load all the ui from the hashtable and the model
            tblPrompts.Rows.Clear(); // clear the report prompts
            if (rptObj.hasAdvancedPanel)
            {
                tblAdvPrompts.Rows.Clear();
            }
            // Help entries are cleared before rendering because rendering adds a fresh entry for
            // each help button.
            this.dictHelp.Clear();
            DynamicRenderPrompts();
            // The cached-report toggle is applied except for the three rights-by-site/user reports
            // and only when its control was rendered, which the non-null ID shows.
            if (rptObj.htParmValues.ContainsKey("isCached") && !(rptObj.reportName == "xcrRightsBySiteOrUser") && !(rptObj.reportName == "xcrRightsByUserSite") && !(rptObj.reportName == "xcrRightsBySiteUser") && ctrlCBisCached.ID != null)
            {
                this.InteractiveEnableDisable(ctrlCBisCached);
            }
            if (ctrlCBEnabler.ID != null)
            {
                if (rptObj.htParmValues.ContainsKey("ShowInstances") || rptObj.htParmValues.ContainsKey("IncludeDetails") || rptObj.htParmValues.ContainsKey("isCached"))
                {
                    this.InteractiveEnableDisable(ctrlCBEnabler);
                }
            }
            // When the report has an isCached parameter, both the AD group and SharePoint group
            // options are disabled.
            if (rptObj.htParmValues.ContainsKey("isCached"))
            {
                ctrlCBIncludeADGroups.Enabled = false;
                ctrlCBIncludeSPGroups.Enabled = false;
            }
            myMaster.SetStatus(string.Empty);
            pnlPrompts.Update();
            string url = CoreCommon.FSLayoutsBelvovan() + "xcTelerikReportVwr.aspx";
            // Clears the status, refreshes the prompts and sends the viewer to the Telerik viewer
            // page with false.
            myMaster.ToggleReport(url, false);
        }

        #endregion
        #region Local parameter processing and validation methods
        protected override void DynamicRenderPrompts()
        {
            double minFileNameWidth = 0;
            double minActWebNameWidth = 0;

            double maxFileNameWidth = 0;
            double maxActWebNameWidth = 0;

            bool bActWebNameWidthChanged = false;
            bool bFileNameWidthChanged = false;
            bool bPromptsChanged = false;
            // If needed, clear the report dataset
            // This is done so that the cascading drop down parameters work correctly
            if (rptObj.needDSClear)
            {
                rptObj.ClearReportDataSets();
                rptObj.needDSClear = false;
            }

            // preliminary processing   
            bool isFarm = true;
            string rootType = (string)(rptObj.htParmValues["RootType"]);
            // Only root types "FARM" and "WAP" count as farm scope; any other value, including a
            // missing one, does not.
            if (rootType == "FARM" || rootType == "WAP") // farm only -- need option to include AD Groups
            { isFarm = true; }
            else
            { isFarm = false; }

            bShowADGroups = true;           // controls the showing of AD Groups option  
            bBAPreventRealTime = false;     // controls the showing of Information option

            // Both flags are compared case-insensitively, so "False" hides AD groups and "TRUE"
            // sets the real-time block just as the lower-case forms do.
            if (rptObj.htParmValues.ContainsKey("ShowADGroups") && rptObj.htParmValues["ShowADGroups"].ToString().ToLower() == "false")
            {
                bShowADGroups = false;
            }
            if (rptObj.htParmValues.ContainsKey("BAPreventRealTime") && rptObj.htParmValues["BAPreventRealTime"].ToString().ToLower() == "true")
            {
                bBAPreventRealTime = true;
            }

            // special case for reports from bisearch -- since bisearch does not support
            // real time wanted to show/hide those parms as well -- in case the reports were already closed.
            bool isShowDetailsEnabled = true;
            string DetailEnabledVal = "None";
            // only set to disable if explicitly specified -- else hide based on isFarm
            // that way we can allow detail to be disabled on smaller reports where we need it (smaller reports should always be cached)
            if (rptObj.htParmValues.ContainsKey("isCached"))
            {
                // DetailEnabledVal stays "None" when isCached is absent; otherwise it holds the
                // lower-cased value, and only "false" disables details.
                DetailEnabledVal = rptObj.htParmValues["isCached"].ToString().ToLower();
                if (DetailEnabledVal == "false")
                {
                    isShowDetailsEnabled = false;
                }
            }

            // The main table is rendered first; the advanced table is rendered with the same flags
            // only when the report has an advanced panel.
            renderTableControls(isFarm, isShowDetailsEnabled, DetailEnabledVal, false);

            if (rptObj.hasAdvancedPanel)
            {
                renderTableControls(isFarm, isShowDetailsEnabled, DetailEnabledVal, true);//for advance panel
            }
          

            // set consistent min width property to all controls associted 

            bool _adjustFileNameWidth = minFileNameWidth < maxFileNameWidth & bFileNameWidthChanged;
            bool _adjustActWebNameWidth = minActWebNameWidth < maxActWebNameWidth & bActWebNameWidthChanged;
            if (_adjustFileNameWidth || _adjustActWebNameWidth) 
            {
                Unit uintFileWidth = Unit.Parse(maxFileNameWidth.ToString());
                Unit uintActWebNameWidth = Unit.Parse(maxActWebNameWidth.ToString());

                for (int row = 0; row < tblPrompts.Rows.Count; row++)
                {
                    // We want to make sure that only repeater's datacells are resized.
                    if (_adjustFileNameWidth && tblPrompts.Rows[row].Cells.Count >= 2)
                    {
                        if (tblPrompts.Rows[row].Cells[1].Width.Value < maxFileNameWidth)
                        {
                            tblPrompts.Rows[row].Cells[1].Width = uintFileWidth;
                        }
                    }
                    if (_adjustActWebNameWidth && tblPrompts.Rows[row].Cells.Count >= 4)
                    {
                        if (tblPrompts.Rows[row].Cells[3].Width.Value < maxActWebNameWidth)
                        {
                            tblPrompts.Rows[row].Cells[3].Width = uintActWebNameWidth;
                        }
                    }
                }
            }

            if (!IsPostBack)
            {
                // if changes makes user the report cannot be cached than we 
                // we might be updating pnlPrompts one more time for the below mentioned reports.
                if (rptObj.htParmValues.ContainsKey("isCached") && !(rptObj.reportName == "xcrRightsBySiteOrUser") && !(rptObj.reportName == "xcrRightsByUserSite") && !(rptObj.reportName == "xcrRightsBySiteUser") && ctrlCBisCached.ID != null)
                {
                    // The non-short-circuit "|" makes InteractiveEnableDisable run even after an
                    // earlier change, and bPromptsChanged records whether any call changed a
                    // prompt.
                    bPromptsChanged = InteractiveEnableDisable(ctrlCBisCached) | bPromptsChanged;
                }
                if (ctrlCBEnabler.ID != null)
                {  
                    if (rptObj.htParmValues.ContainsKey("ShowInstances") || rptObj.htParmValues.ContainsKey("IncludeDetails") || rptObj.htParmValues.ContainsKey("isCached"))
                    {
                        bPromptsChanged = InteractiveEnableDisable(ctrlCBEnabler) | bPromptsChanged;
                    }
                }


                // The prompt panel is refreshed on the first request only when an enable/disable
                // pass changed something.
                if (bPromptsChanged)
                    pnlPrompts.Update();
            }
            return;

        }

        protected override void AfterProcessReport(string rname, string rptFileName)
        {
            // Hides the advanced panel for reports that have none.
            if (!rptObj.hasAdvancedPanel)
                pnlAdvanced.Visible = false;
            if (!rptObj.bIsMossInstalled && rname == "xcrSummaryReport")
            {

                // For the summary report without MOSS, a new cache key is made and the report runs
                // at once, as if Run had been clicked.
                sCacheKey = Belvovan.CommonCore.xcCache.GenUniqueKey();
                PromptsRendered = true;
                btnRun_Click(null, null);
            }
        }
        #endregion

        #region Local validation methods
        protected override bool ValidateForm()
        {
            bool success = true;

            bool useProfiles = false;
            bool runCached = false;
            bool hasStartInfo = false; bool hasEndInfo = false;
            DateTime startDate = DateTime.Today; DateTime endDate = DateTime.Today;
            int fMessageCount = 0;

            // The ref values add up across both tables: dates, the shared message index and the
            // profile and cached flags. The advanced table is checked only when the main table
            // passed.
            success = this.ValidateTableContent(tblPrompts, ref hasStartInfo, ref hasEndInfo, ref startDate, ref endDate, ref fMessageCount, ref useProfiles, ref runCached);
            if (rptObj.hasAdvancedPanel && success)
                success = this.ValidateTableContent(tblAdvPrompts, ref hasStartInfo, ref hasEndInfo, ref startDate, ref endDate, ref fMessageCount, ref useProfiles, ref runCached);
            
            // if we are to use profile table names to deetermine whether files exist, and
            // we are running cached - the computation running on the main db will take toooo long.
            if (useProfiles && runCached)	// if both actWeb and runCache controls are there -- && needsActionwebName
            {
                success = false;
                sMessage[fMessageCount++] = Belvovan.CommonCore.xcAdminResources.CachedReportCantUseProfiles;
            }


            if (reportName == "xcrChangeReport")
            {
                if (rptObj.htParmValues.ContainsKey("EventType") && rptObj.htParmValues["EventType"] != null)
                    rptObj.htParmValues["EventTypeNames"] = CPReportsCommon.GetChangeTypeName(CoreCommon.xc2string(rptObj.htParmValues["EventType"]));

                // Start dates more than 60 days back fail; with today as the 100th day of the
                // year, a start on day 39 gives 61 days and fails. This uses the start date from
                // ValidateTableContent, before the date pickers are read below.
                if (DateTime.Today - startDate > TimeSpan.FromDays(60))
                {
                    success = false;
                    sMessage[fMessageCount] = Belvovan.CommonCore.xcAdminResources.ChangeLogDatesError;
                    fMessageCount++;
                }
            }
            else if (reportName == "xcrAuditReport")
            {
                if (Belvovan.SPAccessCore.SPAccessC.isClientOM)
                {
                    // Client object model sites force IsOnline to true, and a missing
                    // "HostedAuditLogReportList" setting adds a message without setting success to
                    // false.
                    if (!rptObj.htParmValues.ContainsKey("IsOnline"))
                        rptObj.htParmValues.Add("IsOnline", true);
                    else rptObj.htParmValues["IsOnline"] = true;
                    if (string.IsNullOrEmpty(CoreCommon.getAppSettings("HostedAuditLogReportList")))
                    {
                        sMessage[fMessageCount] = Belvovan.CommonCore.xcAdminResources.AuditLogReportListNameMissing;
                        fMessageCount++;
                    }
                }
                // Reading from the archive fails validation when the archive schema is out of
                // date.
                if (rptObj.htParmValues["readFromArchive"] != null && Convert.ToBoolean(rptObj.htParmValues["readFromArchive"]) && CPAudit.IsArchiveSchemaUptodate() == false)
                {
                    success = false;
                    sMessage[fMessageCount] = Belvovan.CommonCore.xcAdminResources.UpdateArchiveSchema;
                    fMessageCount++;
                }
                if (rptObj.htParmValues.ContainsKey("EventType") && rptObj.htParmValues["EventType"] != null)
                    rptObj.htParmValues["EventTypeNames"] = CPReportsCommon.GetAuditTypeName(CoreCommon.xc2string(rptObj.htParmValues["EventType"]));
            }

            if (pnlPrompts != null)
            {
                // Workflow analysis names its date prompts "StartedAfter" and "EndedBefore"; every
                // other report uses "StartDate" and "EndDate".
                string startDateWidgetName = reportName == "xcrWorkflowAnalysis" ? "StartedAfter" : "StartDate";
                string endDateWidgetName = reportName == "xcrWorkflowAnalysis" ? "EndedBefore" : "EndDate";
                Control startDateControl = this.SearchControls(pnlPrompts, startDateWidgetName);
                if (startDateControl != null && startDateControl is RadDatePicker)
                {
                    RadDatePicker startDateTimePicker = startDateControl as RadDatePicker;
                    if (startDateTimePicker.SelectedDate != null)
                    {
                        startDate =Convert.ToDateTime(startDateTimePicker.SelectedDate, CultureInfo.CurrentCulture);
                        hasStartInfo = true;
                    }
                }
                Control endDateControl = this.SearchControls(pnlPrompts, endDateWidgetName);
                if (endDateControl != null && endDateControl is RadDatePicker)
                {
                    RadDatePicker endDateTimePicker = endDateControl as RadDatePicker;
                    if (endDateTimePicker.SelectedDate != null)
                    {
                        endDate = Convert.ToDateTime(endDateTimePicker.SelectedDate, CultureInfo.CurrentCulture);
                        hasEndInfo = true;
                    }
                }
            }

            // The range is checked only when both dates are known, so a start of March 5 with an
            // end of March 1 fails.
            if (hasEndInfo && hasStartInfo && startDate > endDate)
            {
                success = false;
                sMessage[fMessageCount] = Belvovan.CommonCore.xcAdminResources.StartEndMisMatch;
                fMessageCount++;

            }

            RunningAutomatically = false;// We are resetting that paramater before we process report, as in Timer_change event "Run" method is getting called automatically again and again

            // Name mapping in PostValidateForm happens only after every earlier check has passed.
            if (success)
                success = this.PostValidateForm();

            return success;
        }

        protected override bool PostValidateForm()
        {
            string concreteReportName = string.Empty;

            switch (originalreportName)
            {
                // GROUPBY "Sites" selects the site-by-user variant and any other value the
                // user-by-site one, so "xcrCompRightsBySiteOrUser" grouped by "Users" becomes
                // "xcrCompRightsByUserSite".
                case "xcrRightsBySiteOrUser":
                case "xcrCompRightsBySiteOrUser":
                        string groupby = rptObj.htParmValues["GROUPBY"].ToString();
                        if(originalreportName == "xcrRightsBySiteOrUser")
                        {
                            concreteReportName = (groupby == "Sites") ? "xcrRightsBySiteUser" : "xcrRightsByUserSite";
                        }
                        else
                            {
                            concreteReportName = (groupby == "Sites") ? "xcrCompRightsBySiteUser" : "xcrCompRightsByUserSite";
                        }
                    SetReportName(concreteReportName);
                    break;
                case "xcrActivityByPostOrUser":
                        // GROUPBY "Post" selects "xcrActivityByPostUser"; any other value selects
                        // "xcrActivityByUserPost".
                        concreteReportName = (rptObj.htParmValues["GROUPBY"].ToString() == "Post") ? "xcrActivityByPostUser" : "xcrActivityByUserPost";
                    SetReportName(concreteReportName);
                    break;
            }
            // Always returns true; report names not listed above are left as they are.
            return true;
        }

        /// <summary>
        /// Keeps the page, rptObj and the scheduled job code on the same report name, and derives
        /// the file name by adding ".rdlc".
        /// </summary>
        private void SetReportName(string name)
        {
            reportName = name;
            reportFileName = reportName + ".rdlc";
            rptObj.reportName = reportName;
            rptObj.reportFileName = reportFileName;
            myMaster.jobSchedule.sJobCode = reportName;
        }
        #endregion

        private int CacheReportFor()
        {
            // Delegates to CoreCommon.CacheReportFor.
            return CoreCommon.CacheReportFor();
        }
       
    }
}
