/*
 * Shows one server log file in a paged, sortable and filterable grid. On the first GET, OnInit
 * builds a LogParserDataSource from the FType and LFile query values. It does so only after
 * checking that the file is among the known log files for that type, and keeps the source in
 * session so postbacks reuse it. The grid handlers read either a single page or every row,
 * depending on whether a sort or filter is active. Only the columns that apply to the log type are
 * shown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Belvovan.CPCommon;
using CPLicensingCommon;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.Core.Logic.CPLog;
using Belvovan.Core.Logic.CPLog.ODS;
using cpCommonCore = Belvovan.CommonCore;
using cpCommon = Belvovan.Core;
using Telerik.Web.UI;




namespace xcAdmin
{
    public class xcCPLogContentPage : System.Web.UI.Page
    {

        #region Private data members and public property
            
        /// <summary>
        /// Kept in the user's session, so it survives postbacks and is not shared with other users.
        /// A later valid request replaces it for that user.
        /// </summary>
        private LogParserDataSource ods;

        /// <summary>
        /// One key per session, so every instance of this page in the same session shares the
        /// stored source.
        /// </summary>
        private const string OdsSessionKey = "xcCPLogContentPage.ods";

        /// <summary>
        /// Set only on a first GET that has FType; it stays false otherwise.
        /// </summary>
        private bool _requestValidated;

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected RadCodeBlock radCodeBlock;
        protected RadScriptManager radScriptManager;
        protected RadAjaxLoadingPanel radAjaxLoadingPanel;
        protected RadAjaxPanel radAjaxPanel;
        protected xcGrid radGrid;

        protected bool RequestValidated
        {
            get
            {
                return _requestValidated;
            }
            set
            {
                _requestValidated = value;
            }
        }

        #endregion



        #region Page Events



        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Postbacks take the source from session; if it is gone, ods is null and the grid
            // handlers return early.
            if (Page.IsPostBack)
                ods = Session[OdsSessionKey] as LogParserDataSource;

            // A first GET without FType leaves ods null, so the grid stays empty.
            if (!Page.IsPostBack && Request.QueryString["FType"] != null)
            {
                LogParameters typeAndFile = new LogParameters();
                typeAndFile.LogFile = Request.QueryString["LFile"];
                LogCommon.LogFileType fileType;
                if (!EnumExtensions.TryParseEnum<LogCommon.LogFileType>(Request.QueryString["FType"], out fileType, false))
                    fileType = LogCommon.LogFileType.LOG;                   //LOG is the default choice
                typeAndFile.LogType = fileType;

                RequestValidated = ValidateRequest(typeAndFile);

                if (!RequestValidated)
                {
                    // An invalid file ends the request after writing an error, and the stored
                    // source is removed so an earlier file is no longer shown.
                    Response.Write(xcAdminResources.ErrorHappens);
                    LoggingUtil.WriteTrace(TraceLevel.Info, "A log reader GET request containing an invalid URL has been received,  URL: " + HttpContext.Current.Request.Url.ToString(), LoggingUtil.GeneralTraceSwitch);
                    this.Context.ApplicationInstance.CompleteRequest();
                    Session.Remove(OdsSessionKey);
                    return;
                }

                ods = new LogParserDataSource();
                ods.LogTypeAndFile = typeAndFile;
                Session[OdsSessionKey] = ods;
            }
        }

        /// <summary>
        /// Accepts the file only if it exactly matches a known log file. For IIS it collects the
        /// log files of every IIS site; for other types it asks for the list with Guid.Empty.
        /// </summary>
        protected bool ValidateRequest(LogParameters typeAndFile)
        {
            List<string> sFiles = new List<string>();
            if (typeAndFile.LogType.ToString() == "IIS")
            {
                foreach (IISSite site in LogCommon.GetIISSites())
                {
                    foreach (IISSiteLog log in LogCommon.getSiteLogFiles(site.SiteValue))
                    {
                        sFiles.Add(log.LogValue);
                    }
                }
            }
            else
            {
                sFiles = LogCommon.GetLogFileList(Guid.Empty, typeAndFile.LogType);
            }

            foreach (string f in sFiles)
            {
                if (f == typeAndFile.LogFile)
                    return true;
            }

            return false;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (ods != null)
                    ods.SelectCount();
            }
        }

        protected void OnGridNeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            if (ods == null)
                return;

            // Without sort or filter the grid pages itself: page index 2 with size 50 gives start
            // 100 and 50 rows, and VirtualItemCount is the full count. With sort or filter, every
            // row is read from 0 and custom paging is off, so the grid sorts and filters them
            // itself.
            int startIndex = ShouldApplySortFilter() ? 0 : radGrid.CurrentPageIndex * radGrid.PageSize;
            int maximumRows = ShouldApplySortFilter() ? ods.SelectCount() : radGrid.PageSize;

            if (!ShouldApplySortFilter())
                radGrid.VirtualItemCount = ods.SelectCount();
            radGrid.AllowCustomPaging = !ShouldApplySortFilter();
            radGrid.DataSource = ods.Select(startIndex, maximumRows);
        }

        protected void OnGridPreRender(object sender, EventArgs e)
        {
            if (ods == null)
                return;

            // Each FilterType name except All is also a column name. A column is shown only
            // when that filter applies to the current log type.
            foreach (string s in Enum.GetNames(typeof(LogCommon.FilterType)).Where(s => s != LogCommon.FilterType.All.ToString()))
            {
                // GetColumn expects a column named after each filter; it is visible only when
                // GetLogFilters for the log type lists that name.
                radGrid.MasterTableView.GetColumn(s).Visible = LogCommon.GetLogFilters(ods.LogTypeAndFile.LogType).Contains(s);
            }

            // The grid is bound again after column visibility changes.
            radGrid.Rebind();
        }

        /// <summary>
        /// True when a filter expression is set or at least one sort expression exists.
        /// </summary>
        public bool ShouldApplySortFilter()
        {
            return radGrid.MasterTableView.FilterExpression != "" ||
                (from GridSortExpression expression in radGrid.MasterTableView.SortExpressions select expression).Count() > 0;
        }

        #endregion

    }
}
