/*
 * Moves SharePoint audit log records into an external archive database and then deletes them from
 * SharePoint, one time window at a time. RunAuditLogTransfer uses the static IsRunning flag to
 * refuse a second run, resolves the acting user, and calls TransferAuditLogs. TransferAuditLogs
 * checks the archive table and the Discovery state before ProcessObjects walks the selected farm,
 * web application or site nodes. For each object, the earliest audit time found in its content
 * databases is the start and GetEndDate gives the end, and ProcessSharePointObject cuts that span
 * into windows of _processInterval hours. Each window is reported, converted to UTC and saved, and
 * only after a successful save is it deleted through the traverser; a task summary is written and
 * the archive connection closed whether or not the transfer fails.
 */
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.Core.Logic.Operations;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// Each instance carries one run's selection and settings, while IsRunning and ConnectionString
    /// are static and so are shared by every instance in the process.
    /// </summary>
    public class AuditTransfer
    {
        /// <summary>
        /// All trace output of the class goes through this switch; the error writes pass the
        /// numbers 660 to 663 so each failure point can be told apart in the log.
        /// </summary>
        public static TraceSwitch AuditTransferSwitch = new TraceSwitch("Archive Audit Log", "Archive Audit Log Switch");
        /// <summary>
        /// Name under which the archive database connection is opened on _dataManager by
        /// AuditLogTableExists, and which RunAuditLogTransfer checks and closes at the end of a
        /// run.
        /// </summary>
        public const string _CONNECTION_NAME = "AUDIT_LOG_TRANSFER_CONNECTION";
        public const string ARCHIVE_AUDIT_CONNECTION_KEY = "ARCHIVEAUDITLOGCONNECTIONSTRING";
        public const string ARCHIVE_AUDIT_INTERVAL_KEY = "ARCHIVEAUDITLOGPROCESSINTERVAL";
        public const string ARCHIVE_AUDIT_WAP_KEY = "ARCHIVEAUDITLOGINCLUDEDWEBAPPLICATIONS";

        private static string _connectionString;
        public static string ConnectionString { get { return _connectionString; } }
        /// <summary>
        /// Archive connection string given at construction; the table check and the save use this
        /// value directly, and it is copied into the static field when a run starts.
        /// </summary>
        private string _instanceConnectionString;

        private string _taskId;
        /// <summary>
        /// Days of recent audit history to keep in SharePoint; GetEndDate turns it into the end of
        /// the archived span, with zero meaning everything up to the end of today.
        /// </summary>
        private int _daysToLeaveInAuditLog;
        /// <summary>
        /// Width of each processing window in hours; a value below one is raised to one when the
        /// first object is processed, and the raised value stays on the field for later objects.
        /// </summary>
        private int _processInterval;
        /// <summary>
        /// Once set by CancelOperation, it suppresses the per-object and final completion messages.
        /// </summary>
        private bool _cancelled = false;
        public static bool IsRunning { get; set; }
        private Belvovan.Lib.WebDataManager _dataManager;
        private List<PTTreeNode> _selection;
        /// <summary>
        /// Anonymous web user name; when the resolved user equals it, the run does not adopt it as
        /// the acting user.
        /// </summary>
        private string _NTAUTHORITY = @"NT AUTHORITY\IUSR";
        /// <summary>
        /// Acting user passed to RelaxedS.SetCPUserValues and to the traverser; it stays empty
        /// unless the second constructor or a successful user lookup in RunAuditLogTransfer sets
        /// it.
        /// </summary>
        private string _currentUser = string.Empty;

        /// <summary>
        /// Leaves the acting user empty, so a run started through this constructor needs
        /// SPAccessC.GetUserName to return a usable, non-anonymous name.
        /// </summary>
        public AuditTransfer(List<PTTreeNode> selection, int daysToLeaveInAuditLog, int processInterval, string connectionString, string taskId)
        {
            _selection = selection;
            _daysToLeaveInAuditLog = daysToLeaveInAuditLog;
            // The static ConnectionString, which the delete pass reads, is set only when a run
            // starts, so constructing another instance does not redirect a running transfer.
            _instanceConnectionString = connectionString;
            _processInterval = processInterval;
            _taskId = taskId;
            _dataManager = new Belvovan.Lib.WebDataManager();
        }

        /// <summary>
        /// Same as the first constructor, but it presets the acting user, which is kept when the
        /// name resolved at run start is the anonymous web user.
        /// </summary>
        public AuditTransfer(List<PTTreeNode> selection, int daysToLeaveInAuditLog, int processInterval, string connectionString, string taskId, string currentUser)
        {
            _selection = selection;
            _daysToLeaveInAuditLog = daysToLeaveInAuditLog;
            _instanceConnectionString = connectionString;
            _processInterval = processInterval;
            _taskId = taskId;
            _currentUser = currentUser;
            _dataManager = new Belvovan.Lib.WebDataManager();
        }

        /// <summary>
        /// Runs the whole transfer on the calling thread. It throws at once if a run is already
        /// marked active; otherwise the outer finally clears IsRunning, including when user
        /// resolution throws, so a failed run does not block the next one.
        /// </summary>
        public void RunAuditLogTransfer()
        {
            // The flag is static, so this check covers runs started from any instance in the same
            // process.
            if (IsRunning)
            {
                throw new Exception("Another archive process is runnig. Only one process can be running at a time.");
            }

            try
            {
                IsRunning = true;
                _connectionString = _instanceConnectionString;

                var curUer = SPAccessC.GetUserName();
                // An empty name or the literal "NA" means no user could be found, and the run
                // stops before any SharePoint object is touched.
                if (string.IsNullOrEmpty(curUer) || string.Compare(curUer, "NA", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    throw new Exception(string.Format("Unable to authenticate"));
                }
                // For the anonymous web user the error is only traced; the run goes on with
                // whatever _currentUser already held.
                if (string.Compare(_NTAUTHORITY, curUer, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    //Log error
                    WriteTrace(string.Format("Login Failed For User {0} ", curUer), TraceLevel.Error);
                }
                else
                {
                    _currentUser = curUer;
                }
                RelaxedS.SetCPUserValues(_currentUser);

                // The inner finally writes the task summary and closes the archive connection even
                // when TransferAuditLogs throws, for example on a failed validation; the exception
                // still reaches the caller afterwards.
                try
                {
                    TransferAuditLogs();
                }
                finally
                {
                    // A new traverser is built here only to carry the task id and the selection
                    // into LogTaskDetail.
                    Traverse trv = new Traverse(false, true, _taskId);
                    trv.selection = _selection;
                    trv.sGOperationCode = "AUDITLOG";
                    LogTaskDetail(trv);

                    // The close runs only when _dataManager reports an open connection under the
                    // archive name.
                    if (_dataManager.GetConnection(_CONNECTION_NAME, false))
                    {
                        _dataManager.CloseConnection(_CONNECTION_NAME);
                    }
                }
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Cancels archive audit log operation
        /// </summary>
        /// <typeparam name="T">a sharepoint object</typeparam>
        /// <param name="sharePointObject">a sharepoint object</param>
        private void CancelOperation<T>(T sharePointObject) where T : class
        {
            // Records the cancellation as a task detail tagged SPAuditEventType.EventsDeleted,
            // then sets the flag that suppresses the completion messages.
            string cancelString = string.Format("Archive Audit Log Operation CANCELLED at {0}", DateTime.Now.ToString());
            OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, sharePointObject, cancelString, false, new Traverse(), SPAuditEventType.EventsDeleted);
            _cancelled = true;
        }
                
        /// <summary>
        /// Rewrites each EventTime in place as UTC. A value of Unspecified kind is treated as local
        /// time by ToUniversalTime, so on a server at UTC+2 a time of 14:30 becomes 12:30.
        /// </summary>
        private void ConvertReportDatesToUTC(DataTable auditReport)
        {
            foreach (DataRow row in auditReport.Rows)
            {
                row["EventTime"] = Convert.ToDateTime(row["EventTime"]).ToUniversalTime();
            }
        }


        /// <summary>
        /// Writes the run's summary record: a one-row table of selection descriptions, serialized
        /// as XML and stored with the task id, the current user name and the "ArchiveAuditLog"
        /// label.
        /// </summary>
        private void LogTaskDetail(Traverse trv)
        {
            DataTable dtTable = new DataTable("TopInfo");

            ReportsCommon.createColumns(new string[] { "Selection" }, dtTable);

            DataRow row = dtTable.NewRow();

            List<string> selectionNames = new List<string>();

            foreach (var node in trv.selection)
            {
                selectionNames.Add(node.type + " - " + node.name + ", " + node.url);
            }
            // Each node is rendered as "type - name, url", the entries are joined with "; ", and
            // CoreCommon.LimitDataString cuts the whole string to 1800 characters.
            row["Selection"] = CoreCommon.LimitDataString(String.Join("; ", selectionNames.ToArray()), 1800);

            dtTable.Rows.Add(row);

            DataSet ds = new DataSet("UserData");
            ds.Tables.Add(dtTable);

            /* get the input variables as xml */
            string inputXML = ds.GetXml();

            // The TASKLOG admin connection is opened on the traverser's own data manager, because
            // WriteTaskInfo writes through trv.DBManager and not through _dataManager.
            CommonC.OpenAdminConnection("TASKLOG", trv.DBManager);

            /* Writeout the summary level detail too */

            OperationBase.TaskWriter.WriteTaskInfo(trv.taskID, inputXML, SPAccessC.GetUserName(), trv.DBManager, "ArchiveAuditLog");
        }

        /// <summary>
        /// Works through the selection one node at a time with a single traverser whose selection
        /// is swapped for each node, and for each web application under a farm node. A failure on
        /// one node is written to the task and the trace, and the loop moves on to the next node.
        /// </summary>
        private void ProcessObjects(ProgressMonitor auditLogTransferMonitor)
        {
            // The farm's web application list is fetched once and shared by the WAP and FARM
            // branches for every node.
            List<SPWebApplication> webApplications = SPAccessC.GetWebApplications();

            using (Traverse traverser = new Traverse(false, false, _taskId))
            {
                traverser.sGOperationCode = "AUDITLOG";
                traverser.ReportLimit = ReportsCommon.ReportLimit(true);

                // When the traverser found no user, or found the anonymous web user, it is
                // switched to _currentUser and SetCurrentUser(false) is called, so later audit
                // queries run under that account.
                if ((string.IsNullOrEmpty(traverser.sCurrentUser)) || string.Compare(_NTAUTHORITY, traverser.sCurrentUser, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    //log error
                    WriteTrace(string.Format("Current user Traverse is empty"), TraceLevel.Error);

                    //Update Traverse User
                    traverser.sCurrentUser = _currentUser;
                    //Reset Relaxed for Traverse
                    traverser.SetCurrentUser(false);
                    WriteTrace(string.Format("Updated the current user {0}", _currentUser), TraceLevel.Verbose);
                }


                foreach (PTTreeNode node in _selection)
                {
                    // Narrowing the selection to this node makes the report and delete calls see
                    // only this object.
                    traverser.selection = new List<PTTreeNode>() { node };

                    string name = string.Empty;
                    object sharePointObject = null;

                    try
                    {
                        // MinValue means no audit data was found; every branch skips processing
                        // while the start stays at MinValue.
                        DateTime startDate = DateTime.MinValue;

                        // Only the web application whose Id equals the node's GUID is processed;
                        // if none matches, nothing happens and no error is written.
                        if (node.type == "WAP")
                        {
                            foreach (SPWebApplication webApplication in webApplications)
                            {
                                if (webApplication.Id == node.guid)
                                {
                                    name = Common.GetDisplayName(SPAccessC.GetCPWap(webApplication));
                                    sharePointObject = webApplication;
                                    startDate = GetStartDateForWap(webApplication);
                                    //Log it
                                    WriteTrace(string.Format("Archive start time for WAP {0} is {1}", name, startDate.ToString()), TraceLevel.Verbose);

                                    if (startDate > DateTime.MinValue)
                                    {

                                        WriteTrace(string.Format("Process the archive data use the user login: {0} - Node Type: {1}", traverser.sCurrentUser, node.type), TraceLevel.Verbose);
                                        ProcessSharePointObject(startDate, traverser, auditLogTransferMonitor, webApplication);
                                    }
                                    
                                    break;
                                }
                            }
                        }
                        else if (node.type == "SITE")
                        {
                            // The site collection is opened, dated, processed window by window and
                            // disposed, all inside one xcSecurity.RunWithElevatedPrivileges call.
                            xcSecurity.RunWithElevatedPrivileges(
                                () =>
                                {
                                    SPSite site = new SPSite(node.guid);
                                    name = site.RootWeb.Title;
                                    sharePointObject = site;
                                    startDate = GetStartDateForSite(site);
                                    //Log it
                                    WriteTrace(string.Format("Archive start time for Site {0} is {1}", site.Url, startDate.ToString()), TraceLevel.Verbose);
                                    if (startDate > DateTime.MinValue)
                                    {
                                        WriteTrace(string.Format("Process the archive data use the user login: {0} - Node Type: {1}", traverser.sCurrentUser, node.type), TraceLevel.Verbose);
                                        ProcessSharePointObject(startDate, traverser, auditLogTransferMonitor, site);
                                    }
                                    site.Dispose();
                                }
                            );
                        }
                        else if (node.type == "FARM")
                        {
                            // Every web application except the Central Administration one is
                            // processed in turn, and the traverser's selection is replaced with a
                            // node built from that web application so that the report and the
                            // delete target it.
                            foreach (SPWebApplication webApplication in webApplications)
                            {
                                if (!webApplication.IsAdministrationWebApplication)
                                {
                                    name = Common.GetDisplayName(SPAccessC.GetCPWap(webApplication));
                                    sharePointObject = webApplication;
                                    startDate = GetStartDateForWap(webApplication);
                                    //Log it
                                    WriteTrace(string.Format("Archive start time for WAP {0} is {1}", name, startDate.ToString()), TraceLevel.Verbose);

                                    NodeFactory nf = new WebApplicationNodeFactory(webApplication);
                                    traverser.selection = new List<PTTreeNode>() { nf.FactoryMethod() };

                                    if (startDate > DateTime.MinValue)
                                    {
                                        WriteTrace(string.Format("Process the archive data use the user login: {0} - Node Type: {1}", traverser.sCurrentUser, node.type), TraceLevel.Verbose);
                                        ProcessSharePointObject(startDate, traverser, auditLogTransferMonitor, webApplication);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), AuditTransferSwitch, 660);
                        OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, sharePointObject, Common.GetExceptionString(ex), true);
                    }
                    finally
                    {
                        // Disposes the object last assigned for this node when it is disposable;
                        // for a farm node that is the last web application visited.
                        IDisposable disposableObject = sharePointObject as IDisposable;
                        if (disposableObject != null)
                        {
                            disposableObject.Dispose();
                        }
                    }
                }
            }
            // The completion trace is written only if no cancel was recorded during the run.
            if (!_cancelled)
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Completed Archive Audit Log Operation at {0}", DateTime.Now.ToString()), AuditTransferSwitch);

        }

        /// <summary>
        /// Processes one web application or site collection: it writes a "processing" detail, then
        /// walks from startDate to GetEndDate in windows of at most _processInterval hours,
        /// checking for a cancel before each window. Any exception, including the row-cap error
        /// from ProcessAuditLogInterval, ends the work on this object and is recorded as an error
        /// detail instead of being rethrown.
        /// </summary>
        private void ProcessSharePointObject<T>(DateTime startDate, Traverse traverser, ProgressMonitor auditLogTransferMonitor, T sharePointObject) where T : class
        {
            string objectName = string.Empty;
            try
            {
                SPWebApplication webApplication = sharePointObject as SPWebApplication;
                SPSite site = sharePointObject as SPSite;

                // Objects of any other type are ignored without a message.
                if (webApplication != null || site != null)
                {
                    if (webApplication != null)
                    {
                        objectName = Common.GetDisplayName(SPAccessC.GetCPWap(webApplication));
                    }
                    else
                    {
                        objectName = site.RootWeb.Title;
                    }

                    OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, sharePointObject, string.Format("Archive Audit Log is processing {0}...", objectName), false);
                    this.WriteTrace(string.Format("Archive Audit Log is processing {0}...", objectName));

                    // A cancel requested before the first window skips the object completely but
                    // still records the cancellation.
                    if (!auditLogTransferMonitor.CheckCancel(_taskId))
                    {
                        auditLogTransferMonitor.SetStatus(_taskId, string.Format("Processing {0} ...", objectName));

                        if (_processInterval < 1)
                        {
							//make sure to set the new value
                            _processInterval = 1;
                        }

                        DateTime endDate = GetEndDate();
                        // Worked case: start 00:00, end 14:00 and interval 6 give the windows
                        // 00:00–06:00, 06:00–12:00 and 12:00–14:00, with the last one clipped to
                        // endDate. If start is already at or past the end, no window runs and the
                        // object is still reported as completed.
                        while (startDate < endDate)
                        {
                            if (auditLogTransferMonitor.CheckCancel(_taskId))
                            {
                                CancelOperation<T>(sharePointObject);
                                break;
                            }
                            
                            DateTime intervalEndDate = DateTime.MinValue;

                            if (startDate.AddHours(_processInterval) > endDate)
                            {
                                intervalEndDate = endDate;
                            }
                            else
                            {
                                intervalEndDate = startDate.AddHours(_processInterval);
                            }

                            ProcessAuditLogInterval(traverser, startDate, intervalEndDate, sharePointObject);
                            startDate = intervalEndDate;
                        }
                    }
                    else
                    {
                        CancelOperation<T>(sharePointObject);
                    }

                    // Once any cancel has set the flag, this message is skipped for this object
                    // and for every later one.
                    if (!_cancelled)
                    {
                        string doneString = string.Format("Completed processing {0}.", objectName);
                        OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, sharePointObject, doneString, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), AuditTransferSwitch, 661);
                OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, sharePointObject, Common.GetExceptionString(ex), true);
            }
        }

        /// <summary>
        /// Handles one window. It reports the object's audit records between the two times without
        /// acting on them, rejects the window if the row count is over the report cap, converts the
        /// times to UTC and saves the rows. Only after a successful save does it rerun the
        /// traverser in action mode with DELETEAUDITLOGS to remove them from SharePoint; an
        /// unsuccessful save leaves the records in place, and the loop continues with the next
        /// window.
        /// </summary>
        private void ProcessAuditLogInterval<T>(Traverse auditLogTraverser, DateTime startDate, DateTime intervalEndDate, T sharePointObject) where T : class
        {
            SPWebApplication webApplication = sharePointObject as SPWebApplication;
            SPSite site = sharePointObject as SPSite;

            if (webApplication != null || site != null)
            {
                this.WriteTrace("Processing audit records between "+ startDate.ToString() + " and " + intervalEndDate.ToString());

                Guid webApplicationGuid = Guid.Empty;
                string type = string.Empty;

                if (webApplication != null)
                {
                    webApplicationGuid = webApplication.Id;
                    type = "WAP";
                }
                else
                {
                    // For a site, this variable holds the site collection ID, and the type "SITE"
                    // tells the traverser to scope the query to it.
                    webApplicationGuid = site.ID;
                    type = "SITE";
                }

                // Clearing Operation and setting isAction to false keep the first pass a read-only
                // report.
                auditLogTraverser.Operation = null;

                auditLogTraverser.runPostProcessReportData = false;

                auditLogTraverser.isAction = false;

                WriteTrace(string.Format("UserLogin: {0} Web Application {1} - Type {2} Processing Audit records between StartDate: {3} - IntervalEndDate: {4}", 
                    auditLogTraverser.oUser.sUser, webApplicationGuid, type, startDate, intervalEndDate),TraceLevel.Verbose);
                DataTable auditReport = RunAuditReport(type, auditLogTraverser, startDate, intervalEndDate, webApplicationGuid);

                WriteTrace(string.Format("Archive audit log retrieved {0} audit records between {1} and {2} and is about to save them.", auditReport == null ? "0" : auditReport.Rows.Count.ToString(), startDate.ToString(), intervalEndDate.ToString()),TraceLevel.Verbose);
                // A null or empty result skips both the save and the delete for this window.
                if (auditReport != null && auditReport.Rows.Count > 0)
                {
                    // When ReportsCommon.Check42Many flags the table, the exception stops this
                    // object, because ProcessSharePointObject catches it; a smaller interval is
                    // needed to get under the cap.
                    if (galsaRio.Reports.ReportsCommon.Check42Many(auditReport, true))
                    {
                        throw new ControlPointException("The number of audit records returned for archiving is over the limit specified in SCHEDULEDREPCAP setting. Please adjust a setting or decrease step interval.");
                    }

                    // The times are converted after the cap check and just before saving, so the
                    // archive receives UTC values.
                    ConvertReportDatesToUTC(auditReport);

                    if (SaveAuditReport(auditReport, sharePointObject))
                    {

                        WriteTrace(string.Format("Archive audit log saved audit records between {0} and {1} and is about to delete them from sharepoint.", startDate.ToString(), intervalEndDate.ToString()),TraceLevel.Verbose);

                        auditLogTraverser.asOfDateEnd = intervalEndDate;
                        auditLogTraverser.Operation = null;

                        // The delete pass uses the same type and ID as the report, so it targets
                        // the same object, and it is bounded at the window end through
                        // asOfDateEnd.
                        auditLogTraverser.isAction = true;

						//Is Action == true
						auditLogTraverser.TraverseFarmbyTypeGuid(SPLevel.SITE,
							"DELETEAUDITLOGS",
							new string[] { },
							new string[] { },
							webApplicationGuid.ToString(), type, false);
						
						
						WriteTrace(string.Format("Archive audit log deleted audit records between {0} and {1}.", startDate.ToString(), intervalEndDate.ToString()),TraceLevel.Verbose);

                        WriteTrace(string.Format("Archive audit log completed processing of audit records between {0} and {1}.", startDate.ToString(), intervalEndDate.ToString()),TraceLevel.Verbose);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the rows through AuditTransferC.SaveAuditReport under
        /// xcSecurity.RunWithElevatedPrivileges, passing the task id and this instance's archive
        /// connection string. An exception is caught, written to the task as an error and traced,
        /// and the method then returns false, which skips the delete for that window.
        /// </summary>
        private bool SaveAuditReport(DataTable auditReport, object spObject)
        {
            bool returnValue = false;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                try
                {
                    WriteTrace("Beginning save process...");

                    WriteTrace(string.Format("Adding task id {0} to audit report data table...", _taskId),TraceLevel.Verbose);

                    returnValue = AuditTransferC.SaveAuditReport(auditReport, _taskId, _instanceConnectionString, AuditTransferSwitch);
                }
                catch (Exception ex)
                {
                    OperationBase.TaskWriter.WriteTaskDetail(_taskId, _dataManager, spObject, Common.GetExceptionString(ex), true);

                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), AuditTransferSwitch, 662);
                }
            }
            );

            return returnValue;
        }

        private void WriteTrace(string message, TraceLevel traceLevel = TraceLevel.Verbose)
        {
            LoggingUtil.WriteTrace(traceLevel, message, AuditTransferSwitch);
        }

        /// <summary>
        /// Opens the TASKLOG admin connection on _dataManager before any task detail is written
        /// through it, then sets the monitor status and validates the environment.
        /// ValidateAuditLogEnvironment throws instead of returning false, so a failed check leaves
        /// this method with an exception and ProcessObjects is not reached.
        /// </summary>
        private void TransferAuditLogs()
        {
            CommonC.OpenAdminConnection("TASKLOG", _dataManager);

            this.WriteTrace(string.Format("Beginning Archive Audit Log Operation at {0}...", DateTime.Now.ToString()),TraceLevel.Verbose);

            ProgressMonitor auditLogTransferMonitor = new ProgressMonitor();

            auditLogTransferMonitor.SetStatus(_taskId, "Starting...");

            bool valid = false;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                valid = ValidateAuditLogEnvironment(auditLogTransferMonitor);
            });

            if (valid)
            {
                ProcessObjects(auditLogTransferMonitor);
            }
        }

        /// <summary>
        /// Returns a local midnight boundary. With 0 days the end is tomorrow at 00:00, so
        /// everything up to now is included; with 30 days it is today at 00:00 minus 30 days. A
        /// negative value pushes the end into the future.
        /// </summary>
        private DateTime GetEndDate()
        {
            if (_daysToLeaveInAuditLog == 0)
            {
                return DateTime.Today.AddDays(1);
            }
            return DateTime.Today.Subtract(new TimeSpan(_daysToLeaveInAuditLog, 0, 0, 0));
        }

        private DateTime GetStartDateForSite(SPSite site)
        {
            DateTime startDate = DateTime.MinValue;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (SPContentDatabase contentDatabase in site.WebApplication.ContentDatabases)
                {
                    string connectionString = contentDatabase.DatabaseConnectionString;
                    try
                    {
                        _dataManager.OpenConnection(contentDatabase.Name, connectionString);
                        string sql = _dataManager.getSQL("SQL_Actions", "GET_MIN_DATE_FOR_SITE");

                        Dictionary<string, object> parms = new Dictionary<string, object>();
                        parms.Add("@siteId", site.ID);
                        using (IDataReader sqlReader = _dataManager.GetDatareaderWParms(contentDatabase.Name, sql, parms))
                        {
                            if (sqlReader.Read())
                            {


                                if (sqlReader["Occurred"] != System.DBNull.Value)
                                {
                                    DateTime sqlDate = Convert.ToDateTime(sqlReader["Occurred"]);
                                    // The earliest time is truncated to the whole hour and
                                    // converted to local time. The loop end dates come from
                                    // DateTime.Today, which is also local.
                                    // step back two hours so that records near the boundary are included
                                    DateTime adjustedDate = new DateTime(sqlDate.Year, sqlDate.Month, sqlDate.Day, sqlDate.Hour, 0, 0).ToLocalTime().Subtract(new TimeSpan(2, 0, 0));
                                    // The adjusted start time is compared here, as in the WAP version.
                                    if (adjustedDate < startDate || startDate.Equals(DateTime.MinValue))
                                    {
                                        startDate = adjustedDate;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (_dataManager.GetConnection(contentDatabase.Name, false))
                        {
                            _dataManager.CloseConnection(contentDatabase.Name);
                        }
                    }
                }
            });

            return startDate;
        }
        /// <summary>
        /// Performs the same search as GetStartDateForSite, but with the parameterless GET_MIN_DATE
        /// query over the web application's databases. Example on a UTC+1 server: Occurred values
        /// of 09:47 and 06:15 become 08:00 and 05:00, because ToLocalTime treats an Unspecified
        /// value as UTC, and the earlier 05:00 is kept.
        /// </summary>
        private DateTime GetStartDateForWap(SPWebApplication wap)
        {
            DateTime startDate = DateTime.MinValue;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (SPContentDatabase contentDatabase in wap.ContentDatabases)
                {
                    string connectionString = contentDatabase.DatabaseConnectionString;
                    try
                    {
                        _dataManager.OpenConnection(contentDatabase.Name, connectionString);
                        string sql = _dataManager.getSQL("SQL_Actions", "GET_MIN_DATE");
                        using (IDataReader sqlReader = _dataManager.GetDatareader(contentDatabase.Name, sql))
                        {
                            if (sqlReader.Read())
                            {

                                if (sqlReader["Occurred"] != System.DBNull.Value)
                                {
                                    DateTime sqlDate = Convert.ToDateTime(sqlReader["Occurred"]);
                                    // step back two hours so that records near the boundary are included
                                    DateTime adjustedDate = new DateTime(sqlDate.Year, sqlDate.Month, sqlDate.Day, sqlDate.Hour, 0, 0).ToLocalTime().Subtract(new TimeSpan(2, 0, 0));
                                    // MinValue also means "not set yet", so the first date found
                                    // always replaces it.
                                    if (adjustedDate < startDate || startDate.Equals(DateTime.MinValue))
                                    {
                                        startDate = adjustedDate;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (_dataManager.GetConnection(contentDatabase.Name, false))
                        {
                            _dataManager.CloseConnection(contentDatabase.Name);
                        }
                    }
                }
            });

            return startDate;
        }

        /// <summary>
        /// Opens the archive connection, runs CHECK_EXTERNAL_AUDIT_TABLE_EXISTENCE and returns true
        /// when TableCount is positive, after closing the reader and running the
        /// CREATE_AUDIT_LOG_TABLES script. Any failure is rethrown as a new Exception that carries
        /// only the original message, and the connection is closed in finally in both cases.
        /// </summary>
        private bool AuditLogTableExists()
        {
            bool returnValue = false;
            try
            {
                _dataManager.OpenConnection(_CONNECTION_NAME, _instanceConnectionString);

                string sql = _dataManager.getSQL("SQL_Actions", "CHECK_EXTERNAL_AUDIT_TABLE_EXISTENCE");

                Belvovan.Datalayer.CPSqlDataReader sqlReader = _dataManager.GetDatareader(_CONNECTION_NAME, sql);

                if (sqlReader != null)
                {
                    sqlReader.Read();
                    if (sqlReader["TableCount"] != null && Convert.ToInt32(sqlReader["TableCount"]) > 0)
                    {
                        returnValue = true;
                        sqlReader.Close();
                        _dataManager.ExecuteSQL(_CONNECTION_NAME, "SQL_Actions", "CREATE_AUDIT_LOG_TABLES");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception in AuditLogTableExists(). " + ex.Message);
            }
            finally
            {
                if (_dataManager.GetConnection(_CONNECTION_NAME, false))
                {
                    _dataManager.CloseConnection(_CONNECTION_NAME);
                }
            }

            return returnValue;
        }

        private string GetSiteCollectionGuidString(List<string> siteCollectionGuids)
        {
            string returnValue = string.Empty;

            foreach (string siteCollectionGuid in siteCollectionGuids)
            {
                if (string.IsNullOrEmpty(returnValue))
                {
                    returnValue = siteCollectionGuid.ToString();
                }
                else
                {
                    returnValue += string.Format(", {0}", siteCollectionGuid);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the AUDITLOG command through the traverser at site level for the given ID and type,
        /// and returns its result table. The window bounds go in as the first two option values,
        /// formatted by DateTime.ToString with the current culture.
        /// </summary>
        private DataTable RunAuditReport(string type, Traverse auditLogTraverser, DateTime asOfDate, DateTime asOfDateEnd, Guid id)
        {
            string cmd = "AUDITLOG";
            string[] cmdOption = new string[]
            {
                "FARMGUID",
                "SERVER",
                "WAP",
                "SITE",
                "WEB",
                "SITEURL",
                "WEBURL",
                "SITEGUID",
                "WEBGUID",
                "LOGIN",
                cmd
            };
            string[] cmdOptionTo = new string[]
            {
                asOfDate.ToString(),
                asOfDateEnd.ToString(),
                string.Empty,
                string.Empty,
                string.Empty,
                null,
                null,
                string.Empty,
                "true",
            };
            
            return auditLogTraverser.TraverseFarmbyTypeGuid(SPLevel.SITE,
                                              cmd,
                                              cmdOption,
                                              cmdOptionTo,
                                              id.ToString(),
                                              type,
                                              false);
        }

        private bool ValidateSiteCollection(Guid siteCollectionGuid)
        {
            bool returnValue = false;
            try
            {
                using (SPSite site = new SPSite(siteCollectionGuid))
                {
                    returnValue = true;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                WriteTrace(string.Format("The site collection with the following Guid does not exist: {0}.  The Archive process will now find the next earlist record from a different site collection.", siteCollectionGuid), TraceLevel.Verbose);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true only when the archive table check passes and Discovery is not running.
        /// Either failure sets the monitor status to the message and throws ControlPointException,
        /// so the method never returns false.
        /// </summary>
        private bool ValidateAuditLogEnvironment(ProgressMonitor auditLogTransferMonitor)
        {
            if (AuditLogTableExists())
            {
                // Any value other than DateTime.MinValue is taken to mean Discovery is in
                // progress.
                if (DiscoveryOperation.isDiscoveryRunning() != DateTime.MinValue)
                {
                    string message = "The Archive Audit Log operation failed to complete because Discovery is running.  Please try again once Discovery has completed";
                    LoggingUtil.WriteTrace(TraceLevel.Error, message, AuditTransferSwitch, 663);
                    auditLogTransferMonitor.SetStatus(_taskId, message);
                    throw new ControlPointException(message);
                }

                return true;
            }
            else
            {
                string message = string.Format("Archive Audit Log Operation failed to complete because the archive table does not exist in the database you selected at {0}", DateTime.Now.ToString());
                WriteTrace(message);
                auditLogTransferMonitor.SetStatus(_taskId, message);
                throw new ControlPointException(message);
            }
        }

    }
}
