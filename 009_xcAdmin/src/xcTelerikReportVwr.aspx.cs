/*
 * Shows one report in a Telerik viewer. On first load it works out which report and parameters to
 * use, fills the report's data sets and points the viewer at the matching .trdx file. The report
 * state is an xcReportData kept under "rptObjInitial" in the page's Properties store. Postbacks
 * from the expand button and pager change that object and rerun PostProcessInitialReport without
 * reloading data. GetInitialReport either reuses a cached xcReportData found by key or builds one
 * from the query string, and GetLocalReportParameters turns its values into Telerik report
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using cpPresenter.Presenter;
using galsaRio.Logic;
using Belvovan.Core.Logic.Scheduling;
using xcAdmin.Logic;
using Telerik.Reporting;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPAccessCore;
using Telerik.ReportViewer.WebForms;

namespace xcAdmin
{
    public partial class xcTelerikReportVwr : Belvovan.Lib.xcPage
    {
        #region Private Variables

        protected string errorMessage;
        /// <summary>
        /// Lower-case report names whose paging follows the USELARGEREPORTPAGING setting;
        /// PostProcessInitialReport lower-cases the current name before the lookup, so
        /// "xcrGhostUsers" matches.
        /// </summary>
        private List<String> PagedReports = new List<string>() {"xcrrightsbysiteuser", "xcrrightsbyusersite", "xcrcomprightsbysiteuser", "xcrcomprightsbyusersite", "xcrcomprehensiveuserreport", 
                                                                "xcrghostusers", "xcrrightsbyitemuse", "xcrrightsbysiteuserlist",
                                                                "xcrspgrouppermissions", "xcrsitestoragereport"};
        private xcReportData[] reports;
        private xcParameterInfo srpi = new xcParameterInfo();
        #endregion

        #region Properties
        protected Dictionary<string, int> htSubReports = new Dictionary<string, int>();

        /// <summary>
        /// Lazily created report state; every handler reads and writes this same object, so a
        /// change made in one request is seen in the next.
        /// </summary>
        protected xcReportData rptObjInitial
        {
            get { if (Properties["rptObjInitial"] == null) Properties["rptObjInitial"] = new xcReportData(); return (xcReportData)Properties["rptObjInitial"]; }
            set { Properties["rptObjInitial"] = value; }
        }

        /// <summary>
        /// Generated on first read and then kept, so GetInitialReport can find the same cached
        /// report again on a back request.
        /// </summary>
        protected string sCacheKey
        {
            get
            {
                if (Properties["sCacheKey"] == null) Properties["sCacheKey"] = Belvovan.CommonCore.xcCache.GenUniqueKey();
                return (string)Properties["sCacheKey"];
            }
            set { Properties["sCacheKey"] = value; }
        }

        protected string sDrillCacheKey
        {
            get { if (Properties["sDrillCacheKey"] == null) Properties["sDrillCacheKey"] = Belvovan.CommonCore.xcCache.GenUniqueKey(); return (String)Properties["sDrillCacheKey"]; }
            set { Properties["sDrillCacheKey"] = value; }
        }

        public string sRootType
        {
            get { return (string)Properties["sRootType"]; }
            set { Properties["sRootType"] = value; }
        }


        /// <summary>
        /// Defaults to true; GetLocalReportParameters overwrites it from the DrillAsNew parameter,
        /// and it chooses between interactive and print-preview view mode.
        /// </summary>
        public bool bNewReportForm
        {
            get
            {
                if (Properties["bNewReportForm"] == null)
                    Properties["bNewReportForm"] = true;
                return (bool)Properties["bNewReportForm"];
            }
            set { Properties["bNewReportForm"] = value; }
        }

        /// <summary>
        /// Kept so the Select All button, once PostProcessInitialReport shows it, stays visible on
        /// later postbacks through Page_Load.
        /// </summary>
        public bool bSelectAllVisible
        {
            get
            {
                if (Properties["bSelectAllVisible"] == null)
                    Properties["bSelectAllVisible"] = false;
                return (bool)Properties["bSelectAllVisible"];
            }
            set { Properties["bSelectAllVisible"] = value; }
        }

        public bool bHideWordExport
        {
            get
            {
                if (Properties["bHideWordExport"] == null)
                    Properties["bHideWordExport"] = true;
                return (bool)Properties["bHideWordExport"];
            }
            set { Properties["bHideWordExport"] = value; }
        }

        public bool bHideExcelExport
        {
            get
            {
                if (Properties["bHideExcelExport"] == null)
                    Properties["bHideExcelExport"] = false;
                return (bool)Properties["bHideExcelExport"];
            }
            set { Properties["bHideExcelExport"] = value; }
        }
        #endregion

        #region UIControl Event
        /// <summary>
        /// Report loading runs only on the first request; postbacks use the rptObjInitial already
        /// held in Properties.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.GetServerTimeOut(this.Page);

            MenuCommon.PageLoad(this, false);

            btnCSV.Click += new EventHandler(btnCSV_Click);
            btnSelectAll.Click += new EventHandler(btnSelectAll_Click);

            btnSelectAll.Visible = bSelectAllVisible;
            if (!IsPostBack)
            {
                // Reads as isClientOM or RESTRICTSL or (not isClientOM and claims enabled); any
                // one of the three hides the grid button.
                if (SPAccessC.isClientOM || SNames.IsTrue("RESTRICTSL") || !SPAccessC.isClientOM && CoreCommon.IsBelvovanWAPClaimsEnabled())
                {
                    btnOpenGrid.Visible = false;
                }

                rv1.ShowNavigationGroup = false;
                rv1.ShowHistoryButtons = false;
                rv1.ShowRefreshButton = false;

                ProcessInitialReport(false);
            }
            // For Internet Explorer, an X-UA-Compatible "IE=edge" meta tag is inserted as the
            // first header control on every request.
            List<String> browserList = new List<string>();
            browserList.Add("IE");
            browserList.Add("INTERNETEXPLORER");
            String currentBrowser = Request.Browser.Browser.ToUpper();
            if (browserList.Contains(currentBrowser))
            {
                var meta = new HtmlMeta();
                meta.Content = "IE=edge";
                meta.HttpEquiv = "X-UA-Compatible";
                Header.Controls.AddAt(0, meta);
            }
            Title = rptObjInitial.reportTitle;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Executes scripts to toggle the visible state of the item
        /// </summary>
        /// <param name="itemName"></param>
        public void hideTheItem(string itemName)
        {
            // The script key includes the item name, so hiding several items registers several
            // scripts. On postbacks the script is added as a client block and updJS is refreshed
            // so the partial update carries it.
            string sScript = "hideItem('" + itemName + "');";

            if (!IsPostBack)
                ScriptManager.RegisterStartupScript(btnSelectAll, typeof(xcButton), "hideitem" + itemName, sScript, true);
            else
            {
                ScriptManager.RegisterClientScriptBlock(btnSelectAll, typeof(xcButton), "hideitem" + itemName, sScript, true);
                updJS.Update();
            }

        }

        /// <summary>
        /// Flips isExpanded only when the report already has it: "true" in any case becomes "False"
        /// and anything else becomes "True". The report is then re-rendered from existing data.
        /// </summary>
        protected void btnExpand_Click(object sender, EventArgs e)
        {
            if (rptObjInitial.htParmValues.ContainsKey("isExpanded"))
            {
                if (rptObjInitial.htParmValues["isExpanded"].ToString().ToUpper() == "TRUE")
                {
                    rptObjInitial.htParmValues["isExpanded"] = "False";
                }
                else
                {
                    rptObjInitial.htParmValues["isExpanded"] = "True";
                }
            }
            PostProcessInitialReport();
        }

        /// <summary>
        /// The pager index is zero-based while reportPageCounter is one-based, so new index 2 sets
        /// page 3.
        /// </summary>
        protected void rdpPager_PageIndexChanged(object sender, Telerik.Web.UI.RadDataPagerPageIndexChangeEventArgs e)
        {
            rptObjInitial.reportPageCounter = e.NewPageIndex + 1;
            PostProcessInitialReport();
        }

        /// <summary>
        /// Gives the pager the report's total page count as its row count.
        /// </summary>
        protected void rdpPager_TotalRowCountRequest(object sender, Telerik.Web.UI.RadDataPagerTotalRowCountRequestEventArgs e)
        {
            e.TotalRowCount = rptObjInitial.reportTotalPages;
        }

        /// <summary>
        /// Turns the zero-based command argument into a one-based label, so "0" gives
        /// "&lt;span&gt;1&lt;/span&gt;"; a non-numeric argument makes int.Parse throw.
        /// </summary>
        private string GenerateButtonText(string argument)
        {
            return string.Format("<span>{0}</span>", int.Parse(argument) + 1);
        }

        protected void rdpPager_FieldCreated(object sender, Telerik.Web.UI.RadDataPagerFieldCreatedEventArgs e)
        {
            var buttonField = e.Item.Field as Telerik.Web.UI.RadDataPagerButtonField;
            if (buttonField != null && buttonField.FieldType == Telerik.Web.UI.PagerButtonFieldType.Numeric)
            {
                foreach (IButtonControl buttonControl in e.Item.Controls)
                {
                    buttonControl.Text = GenerateButtonText(buttonControl.CommandArgument);
                }
            }
        }

        /// <summary>
        /// Takes the first table of the data set named sSelectDSName; the last match wins, and it
        /// stays null if none matches. It caches that table under report name plus sDTKey with a
        /// lifetime of 5. It then asks the client to run AddNode with the JavaScript-encoded report
        /// name and selection scope.
        /// </summary>
        protected void btnSelectAll_Click(object sender, EventArgs e)
        {
            DataTable dtSelection = null;

            foreach (xcPopulatedDataSet dataSet in rptObjInitial.xcSets)
            {
                if (dataSet.setName == rptObjInitial.sSelectDSName)
                {
                    dtSelection = dataSet.ds.Tables[0];
                }
            }

            var sCacheKey = rptObjInitial.reportName + rptObjInitial.sDTKey;
            Belvovan.CommonCore.xcCache.StoreCacheObject(dtSelection, sCacheKey, 5); 
            ScriptManager.RegisterStartupScript(lblEmpty, lblEmpty.GetType(), "AddNode",
                "AddNode('AddNode(SelectAll," + HttpUtility.JavaScriptStringEncode(rptObjInitial.reportName) + "," + HttpUtility.JavaScriptStringEncode(rptObjInitial.sSelectScope) + ")');", true);

            updJS.Update();
        }

        /// <summary>
        /// Fills in the user name and title when missing, then registers a script that opens the
        /// CallSL helper page in a new window with the unique ID, session ID, and URL-encoded user
        /// and title.
        /// </summary>
        protected void btnOpenGrid_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(rptObjInitial.sCurrentUser))
            {
                rptObjInitial.sCurrentUser = galsaRio.Logic.SPAccess.GetUserName();
            }
            if (string.IsNullOrEmpty(rptObjInitial.reportTitle))
            {
                rptObjInitial.reportTitle = rptObjInitial.GetResourceTitle(rptObjInitial.reportName, SessionId);
            }
            string openReportScript = "window.open('Helper/CallSL.aspx?UniqueId=" + GetUniqueId() + "&SessionId=" + SessionId + "&User=" + Server.UrlEncode(rptObjInitial.sCurrentUser) + "&Title=" + Server.UrlEncode(rptObjInitial.reportTitle) + "', 'ControlPoint', 'status=no,toolbar=no,menubar=no,location=no,scrollbars=yes,resizable=yes');";

            ScriptManager.RegisterStartupScript(btnCSV, typeof(xcButton), "runreportniw", openReportScript, true);
        }

        /// <summary>
        /// x starts as three fixed bytes and is passed by ref so the export can return the file
        /// content through it. An empty Properties store means the cached report is gone, so the
        /// user is told to re-run it. The file is written only when more than one byte comes back.
        /// Response.End runs only after a write, and any exception still propagates.
        /// </summary>
        protected void btnCSV_Click(object sender, EventArgs e)
        {
            bool download = false;
            try
            {
                byte[] x = { 0xEF, 0xBB, 0xBF };
                if (Properties.Count > 0)
                {
                    rptObjInitial.ExportReport2CSV(ref x, null, null, false);
                }
                else
                {
                    throw new Exception("No cached data for download, report has been opened for too long. Please re-run the report and then export to CSV.");
                }
                if (x.Length > 1)
                {
                    
                    Response.Clear();
                    Response.ContentType = "Text/vnd.ms-excel";
                    Response.Charset = "UTF-8";
                    
                    Response.AddHeader("Content-Disposition", "attachment;filename=report.csv");
                    Response.BinaryWrite(x);
                    download = true;
                }
            }
            finally
            {
                if (download) { Response.End(); }
            }
        }
        #endregion


        #region Private Methods

        private void ProcessInitialReport(bool isBack)
        {
            GetInitialReport(isBack);

            rptObjInitial.sURLbase = Page.Request.Url.Scheme + "://" +
                    Page.Request.Url.Authority + Page.Request.Url.Segments[0] + Page.Request.Url.Segments[1] +
                    Page.Request.Url.Segments[2];
            if (rptObjInitial != null)
            {
                if (rptObjInitial.rptSrvc != null)
                {
                    // Stores the report service's node selection in Properties under the selection
                    // controller's key and marks the run as not coming from the scheduler.
                    Properties[SelectionCtrlr.NodeSelection] = rptObjInitial.rptSrvc.selection;
                    rptObjInitial.rptSrvc.isFromScheduler = false;
                }
            }
            rptObjInitial.fillDataSets();
            PostProcessInitialReport();

        }

        /// <summary>
        /// Maps Reports\Telerik\&lt;name&gt; to a physical path when an HTTP context exists, and
        /// otherwise returns the relative path unchanged.
        /// </summary>
        private string GetFullTelerikReportPath(string reportName)
        {
            var context = HttpContext.Current;
            var filePath = string.Empty;
            if (context != null)
            {
                filePath = CoreCommon.getMappedPath("Reports\\Telerik\\" + reportName,
                                                             context);
            }
            else
            {
                filePath = "Reports\\Telerik\\" + reportName;
            }
            return filePath;
        }

        private void PostProcessInitialReport()
        {
            // The Telerik layout has the report definition's name with its extension swapped, so
            // "Users.rdlc" becomes "Users.trdx".
            var filename = rptObjInitial.reportFileName.Replace(".rdlc", ".trdx");        
            var filePath = GetFullTelerikReportPath(filename);

            // Parameters are built before the view mode is chosen because building them sets
            // bNewReportForm from DrillAsNew.
            var parameters = GetLocalReportParameters();

            // xcrWebPartsBySite gets an excludeWebParts value from the lower-cased EXCLUDEWEBPARTS
            // app setting unless one was already supplied.
            if (!rptObjInitial.htParmValues.ContainsKey("excludeWebParts") && rptObjInitial.reportName.Equals("xcrWebPartsBySite"))
            {
                parameters.Add(new ReportParameter("excludeWebParts", ReportParameterType.String, CoreCommon.getAppSettings("EXCLUDEWEBPARTS").ToLower()));

            }
            bool usePagingFromDB = SNames.IsTrueOrDefault("USELARGEREPORTPAGING");
            if(PagedReports.Contains(rptObjInitial.reportName.ToLower()))
            {
                rptObjInitial.reportPaging = usePagingFromDB;
            }

            Telerik.Reporting.InstanceReportSource reportSource = rptObjInitial.CreateReportInstanceSource(filePath, parameters, false);

            rv1.ViewMode = bNewReportForm ? ViewMode.Interactive : ViewMode.PrintPreview;
            var pagingEnabled = false;
            if (rptObjInitial.reportPaging)
            {
                #region Paging Support
                // The pager appears only when paging is on and there is more than one page;
                // otherwise pagingEnabled stays false and the pager is hidden.
                pagingEnabled = rptObjInitial.reportTotalPages > 1;
                #endregion
            }
            rdpPager.Visible = pagingEnabled;
            rv1.ReportSource = reportSource;
            rv1.RefreshReport();

            // These steps run after the viewer refresh. Search results use the session ID as
            // sDTKey, the ghost users report creates a scheduled delete-user job, and a select
            // scope turns on Select All.
            if (rptObjInitial.reportName == "xcrSearchResults")
                rptObjInitial.sDTKey = SessionId;
            if (rptObjInitial.reportName == "xcrGhostUsers")
                rptObjInitial.CreateScheduledDeleteUserJob();
            if (!string.IsNullOrEmpty(rptObjInitial.sSelectScope))
            {
                btnSelectAll.Visible = true;
                bSelectAllVisible = true;
            }
        }

        /// <summary>
        /// Each entry in htParmValues becomes a string parameter, and a null value becomes "".
        /// </summary>
        private List<ReportParameter> GetLocalReportParameters()
        {
            var parameters = new List<ReportParameter>();
            var dataParm = "";
            var parmValue = "";
            bool useOSPS = Belvovan.Lib.LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";

            foreach (KeyValuePair<string, object> pair in rptObjInitial.htParmValues)
            {
                dataParm = pair.Key.ToString();

                if (pair.Value == null)
                    parmValue = "";
                else
                {

                    if (dataParm == "DrillAsNew")
                    {
                        if (pair.Value.ToString().ToUpper() == "TRUE")
                        {
                            bNewReportForm = true;
                        }
                        else
                        {
                            bNewReportForm = false;
                        }
                    }

                    // Dates go through the YYYYMMDD converters, whether they are a DateTime or a
                    // string. An AsOfDate starting with "LAST" or "NOW" passes through as plain
                    // text.
                    if (dataParm == "StartDate" || dataParm == "EndDate" || (dataParm == "AsOfDate" && !pair.Value.ToString().StartsWith("LAST") && !pair.Value.ToString().StartsWith("NOW")))
                    {
                        if (pair.Value is DateTime)
                        {
                            parmValue = rptObjInitial.ConvertDateToYYYYMMDD((DateTime)pair.Value);
                        }
                        else
                        {
                            parmValue = rptObjInitial.ConvertStringDateToYYYYMMDD(pair.Value.ToString());
                        }
                    }
                    else if (dataParm == "Users")
                    {
                        // Users values are replaced by ActionManager's display list, and under
                        // out-of-process session state SessionId is replaced by sDTKey.
                        parmValue = ActionManager.GetDisplayUsersList(pair.Value.ToString());
                    }
                    else if (dataParm == "SessionId" && useOSPS)
                    {
                        parmValue = rptObjInitial.sDTKey;
                    }
                    else
                    {
                        parmValue = pair.Value.ToString();
                    }
                }


                // Only keys accepted by CheckNonParametersFromHT are sent as parameters.
                // SubmissionName and SubmissionDate are also added whenever their value is not
                // empty.
                if (rptObjInitial.CheckNonParametersFromHT(dataParm))
                {
                    parameters.Add(new ReportParameter(dataParm, ReportParameterType.String, parmValue));
                }

                if (dataParm == "SubmissionName" || dataParm == "SubmissionDate")
                {
                    if (parmValue != "")
                    {
                        parameters.Add(new ReportParameter(dataParm, ReportParameterType.String, parmValue));
                    }
                }
            }

          
            return parameters;
        }

        /// <summary>
        /// A back request or a missing XKey falls back to this page's own cache key.
        /// </summary>
        private void GetInitialReport(bool isBack)
        {
            bool useOSPS = Belvovan.Lib.LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";
            string XKey = Request.QueryString["XKey"];

            if (isBack || string.IsNullOrEmpty(XKey))
            {
                XKey = sCacheKey;
            }

            object storedCacheParmValuesObject = null;
            xcReportData tmpxcReport = null;

            if (!string.IsNullOrEmpty(XKey))
            {
                // A cached xcReportData is reused as is; otherwise the report is rebuilt from the
                // query string.
                storedCacheParmValuesObject = xcCache.getStoredCacheObject(XKey, false);
                tmpxcReport = storedCacheParmValuesObject as xcReportData;
                sCacheKey = XKey;
            }

            if (tmpxcReport == null)
            {
                // The REPORT entry names the report and is removed so it is not sent as a
                // parameter. Paging state starts at page 1 of 0 pages.
                rptObjInitial.htParmValues = rptObjInitial.LoadQueryString(this);
                rptObjInitial.reportName = (string)rptObjInitial.htParmValues["REPORT"];
                rptObjInitial.htParmValues.Remove("REPORT");
                rptObjInitial.reportPaging = false;
                rptObjInitial.reportPageCounter = 1;
                rptObjInitial.reportTotalPages = 0;

                // With out-of-process session state, SessionId is added if missing and then used
                // as the data table key sDTKey.
                if (useOSPS)
                {
                    if (!rptObjInitial.htParmValues.ContainsKey("SessionId"))
                        rptObjInitial.htParmValues.Add("SessionId", SessionId);

                    rptObjInitial.sDTKey = (string)rptObjInitial.htParmValues["SessionId"];
                }

                rptObjInitial.PreProcessReport(rptObjInitial.reportName, true);

                // A cached object that is not a report is applied as the tree-node selection; an
                // object of any other type makes the as cast give null.
                if (storedCacheParmValuesObject != null)
                    rptObjInitial.rptSrvc.selection = storedCacheParmValuesObject as List<galsaRio.Logic.PTTreeNode>;

                rptObjInitial.ReconcileParmsAndHash(this, true);

                if (string.IsNullOrEmpty(rptObjInitial.reportTitle))
                {
                    rptObjInitial.reportTitle = rptObjInitial.GetResourceTitle(rptObjInitial.reportName, SessionId);
                }
            }
            else
            {
                rptObjInitial = tmpxcReport;
            }
        }
        #endregion
    }
}
