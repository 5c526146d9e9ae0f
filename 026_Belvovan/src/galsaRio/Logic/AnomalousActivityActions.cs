/*
 * Runs the anomalous-activity check for a farm scope and keeps its per-user, per-weekday activity
 * model up to date. ProcessAnomalousActivity reads the last run time, fetches audit events through
 * ReportManager and groups them per login and day. It compares each group with the cached model
 * rows and the setup rows to build audit records. It then saves the changed cache rows, stores the
 * audits, emails alerts, folds pending counts of earlier weekdays into the running mean and
 * deviation, and writes the run log. The rest of the class loads and saves the work-hours, setup
 * and audit tables, each call opening and closing its own admin connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.DirectoryServices.AccountManagement;
using System.Linq;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations.Analysis;
using Microsoft.SharePoint;
using galsaRio.Reports;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Selection;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using quaveRex.Logic.CommonProcessing;


namespace galsaRio.Logic
{
    /// <summary>
    ///     Anomalous Activity Actions
    /// </summary>
    public class AnomalousActivityActions : IDisposable
    {
        #region Declarations

        /// <summary>
        /// Defines the xcAdmin SQL connection.
        /// </summary>
        public const string xcAdminConn = "xcAdmin";

        /// <summary>
        /// Defines a disposed state.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Static, so one value is shared by every instance and thread in the process.
        /// </summary>
        public static bool IsProcessRunning { get; set; }

        #endregion

        #region Constructors

        #endregion

        #region Public Methods

        /// <summary>
        /// Only flips the disposed flag once; later calls return at once, and cleanAll does not
        /// change the outcome.
        /// </summary>
        protected virtual void Dispose(bool cleanAll)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
        }

        /// <summary>
        /// Finalization is suppressed after the flag is set.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fills smtpName and sEmailFrom on the passed contract and returns an empty string when
        /// both were found, or the resource error text(s) otherwise. Server mode reads the
        /// SharePoint web application of the configuration root site; client mode reads the
        /// HOSTEDSMTP and HOSTEDEMAILFROM app settings.
        /// </summary>
        public static string SetMailSettings(xcJobDataContract distjobdata)
        {
            string error = "";

            if (!SPAccessC.isClientOM)
            {
                using (SPSite webSite = new SPSite(SPAccessC.GetCPConfigurationRootSite().Site.ID))
                {
                    try
                    {
                        distjobdata.smtpName = webSite.WebApplication.OutboundMailServiceInstance.Server.Address;
                    }
                    catch
                    {
                        error = xcAdminResources.EmailServerConfigError;
                    }
                    try
                    {
                        // get the outgoing email address
                        distjobdata.sEmailFrom = webSite.WebApplication.OutboundMailSenderAddress;
                        // The sender address is assigned before the check, so an empty address
                        // still lands on the contract while the error text is appended.
                        if (string.IsNullOrEmpty(webSite.WebApplication.OutboundMailSenderAddress))
                        {
                            error += " " + xcAdminResources.EmailOutgoingAddressConfigError;
                        }
                    }
                    catch
                    {
                        // In server mode errors accumulate with a leading space, so a run where
                        // only the sender lookup fails returns text that starts with a space;
                        // callers test only for null or empty.
                        error += " " + xcAdminResources.EmailOutgoingAddressConfigError;
                    }
                }
            }
            else
            {
                // In client mode the sender is read only when the SMTP setting is non-empty, so a
                // missing server yields just the server error.
                distjobdata.smtpName = CoreCommon.getAppSettings("HOSTEDSMTP");
                if (distjobdata.smtpName == "")
                {
                    error = xcAdminResources.EmailServerConfigError;
                }
                else
                {
                    // get the outgoing email address
                    distjobdata.sEmailFrom = CoreCommon.getAppSettings("HOSTEDEMAILFROM");
                    if (distjobdata.sEmailFrom == "")
                    {
                        error = xcAdminResources.EmailOutgoingAddressConfigError;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Returns the time from the LAST_AAD_RUN query for the farm. When the query returns no row
        /// the result stays DateTime.MinValue; when the column is NULL it becomes MinValue plus
        /// 1899 years, which is 1 January 1900.
        /// </summary>
        public static DateTime GetLastAADTime(string farmguid)
        {
            Dictionary<string, object> Params = new Dictionary<string, object>();
            Params.Add("@FARMGUID", farmguid);
            WebDataManager dataReader = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
            CPSqlDataReader reader = dataReader.GetDatareader("MAIN", "SQL_Actions", "LAST_AAD_RUN", Params);
            DateTime endTime = DateTime.MinValue;
            if (reader.Read())
            {
                // Both fallbacks are far in the past, so a first run treats every stored event as
                // new and the caller's date comparison marks the run as a new day.
                if (reader[0] is System.DBNull)
                {
                    DateTime dtnull = DateTime.MinValue;
                    endTime = dtnull.AddYears(1899);
                }
                else
                {
                    endTime = reader.GetDateTime(0);
                }
            }

            // Reader and connection are closed on the normal path only; an exception from Read or
            // GetDateTime skips these calls.
            reader.Close();
            dataReader.CloseAll();
            return endTime;
        }

        /// <summary>
        /// Entry point for a scheduled or manual run over one farm selection. The window runs from
        /// the last logged run time up to one day after now, and the run is logged when any cache
        /// rows were written or a new day began.
        /// </summary>
        public static void ProcessAnomalousActivity(string ScopeType, string ScopeGuid, List<PTTreeNode> aselection)
        {
            string SessionId = SPAccessC.GetUserName();
            bool isScaled = false;
            // Named dtEnd here but passed as the start of the window in the call below.
            DateTime dtEnd = GetLastAADTime(ScopeGuid);
            DateTime stime = DateTime.Now;
            // One day ahead of now, so the window closes past every event already stored; it is
            // passed as the window end.
            DateTime dtStart = stime.AddDays(1);
            List<string> sUsers = new List<string>();
            List<string> sEventTypes = new List<string>() { "Delete", "Update", "View" };
            List<string> sItemTypes = new List<string>() { "Document", "ListItem" };
            string taskid = Guid.NewGuid().ToString();
            string sTaskID = Guid.NewGuid().ToString();
            bool UseArchiveFlag = false;

            // Arguments map by position: the last-run time becomes the overload's dtStart,
            // tomorrow its dtEnd, taskid its SessionId and the current user name its sCurrentUser.
            // Users are left empty and event types and item types are fixed.
            int recsprocessed = ProcessAnomalousActivity(ScopeType, ScopeGuid, dtEnd, dtStart, sUsers, sEventTypes, sItemTypes, UseArchiveFlag, taskid, sTaskID, SessionId, aselection);

            // Runs after the processing call, so pending counts from this run are already saved
            // before earlier weekdays are folded into the model. Example: last run Sunday evening,
            // now Monday, so Monday's day id 1 folds only Sunday rows (DayId 0).
            if (dtEnd.Date < stime.Date)
            {
                isScaled = true;
                // do a daily run
                UpdatePreviousDaysModelRecords((int)stime.DayOfWeek);
            }

            // The log row records the last-run time as start and now as end; the next run reads
            // its time back through GetLastAADTime.
            if (recsprocessed > 0 | isScaled)
            {
                string scope = SelectionCommon.SerializeSelection(aselection);
                InsertAnomalousActivityLog(dtEnd, stime, SessionId, ScopeGuid, scope);
            }
        }

        /// <summary>
        /// Runs one detection pass and returns how many cache rows were inserted or updated. Order
        /// matters: observations must update the cache list before it is saved, and audits are
        /// saved and mailed only after that.
        /// </summary>
        public static int ProcessAnomalousActivity(string ScopeType, string ScopeGuid, DateTime dtStart, DateTime dtEnd, List<string> sUsers, List<string> sEventTypes, List<string> sItemTypes, bool UseArchiveFlag, string SessionId, string sTaskID, string sCurrentUser, List<PTTreeNode> aselection)
        {
            int iCnt = 0;
            int EmailCount = 0;
            int deactivatedusercount = 0;

            List<AADDataClass> AADActivityList = GetAnomalousActivity(ScopeType, ScopeGuid, dtStart, dtEnd, sUsers, sEventTypes, sItemTypes, UseArchiveFlag, SessionId, sTaskID, sCurrentUser, aselection);

            // Day id 8 makes the cache filter DayId < 8, so every cached weekday row is loaded;
            // ProcessAADObservations both reads and changes this list.
            if (AADActivityList.Count > 0)
            {
                //get cached AAD Data
                List<AADCacheDataClass> AADCacheList = GetCachedAnomalousActivity(8);

                //process the data for observations
                List<AADAuditClass>
                    AADAuditRecords = ProcessAADObservations(AADActivityList, AADCacheList, dtStart);

                //save data to db, keeping track of the recs processed
                iCnt = UpdateAADToDataBase(AADCacheList);

                // Every audit record is inserted whatever its action; only ActionRequired 1 sends
                // mail, and 2 and 3 take no further step here.
                if (AADAuditRecords.Count > 0)
                {
                    // process immediate action items / send out email alerts
                    foreach (AADAuditClass Auditrec in AADAuditRecords)
                    {
                        //insert audit record
                        InsertAnomalousActivityAudit(Auditrec);

                        // With the default setup rows AlertEmail is empty, so audit records are
                        // stored but no mail goes out.
                        var SendEmailFlag = string.IsNullOrEmpty(Auditrec.ActionEmail) ? false : true;
                        
                        switch (Auditrec.ActionRequired)
                        {
                            case 1: //email alert
                                if (SendEmailFlag)
                                {
                                    string ActionEmail = Auditrec.ActionEmail;
                                    string UserName = Auditrec.UserName;
                                    // TriggerLevel minus DeltaLevel gives back the expected level,
                                    // which fills the limit placeholder. Example: 45 actions
                                    // against an expected 40 give limit 40 and overage 5.
                                    string TriggerLevel = (Auditrec.TriggerLevel - Auditrec.DeltaLevel).ToString();
                                    string DeltaLevel = (Auditrec.DeltaLevel).ToString();
                                    // The count rises only when SendEmailalert returns an empty
                                    // string, that is, on a send without error.
                                    if (string.IsNullOrEmpty(SendEmailalert(ActionEmail, UserName, TriggerLevel, DeltaLevel)))
                                    {
                                        EmailCount++;
                                    }
                                }
                                break;
                            case 2:
                            case 3:
                                break;
                        }

                    }

                }

                // Telemetry is sent only when cache rows were written; deactivatedusercount is
                // reported as it stands.
                if (iCnt > 0)
                {
                    try
                    {
                        Dictionary<string, string> udcInfo = new Dictionary<string, string> {
                            { "Audit records Total", iCnt.ToString() },
                            { "Email Alerts Total", EmailCount.ToString() },
                            { "User Deactivations Total", deactivatedusercount.ToString() }
                        };
                        Common.PhoneHomeInfo("SentinelTelemetry", "Total Audit Recs, Email Alerts and DeActivated Users", SPAccessC.GetUserName(), udcInfo);

                    }
                    catch (Exception ex)
                    {
                        // A telemetry failure is logged at Verbose level and swallowed so it
                        // cannot fail the run.
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "failed to write stats Info Sentinel, " + ex.Message, xcDataManager.DataSwitch);
                    }
                }
            }
            // Counts cache writes that were attempted, not audit records or mails.
            return iCnt;
        }

        /// <summary>
        /// sends an anomalous activity alert email to the configured recipients
        /// </summary>        
        /// <returns>error string</returns>
        public static string SendEmailalert(string ActionEmail, string UserName, string TriggerLevel, string DeltaLevel)
        {
            // Mail settings come from SetMailSettings; a configuration error is returned unchanged
            // and nothing is sent. Every error, from settings or sending, is traced at Error level
            // with id 1111.
            string error = string.Empty;
            xcJobDataContract distjobdata = new xcJobDataContract();
            string retVal = SetMailSettings(distjobdata);
            if (string.IsNullOrEmpty(retVal))
            {
                // init 
                distjobdata.sEmailSubjectLine = CoreCommon.getAppSettings("AADActivityLevelEmailSubject");
                // Subject and body templates come from app settings; the body placeholders
                // @@UserName@@, @@limit@@ and @@overage@@ are then replaced.
                distjobdata.sEmailMessageText = CoreCommon.getAppSettings("AADActivityLevelEmailBody");
                // customize 
                distjobdata.sEmailMessageText = distjobdata.sEmailMessageText.Replace("@@UserName@@", UserName)
                                                                                .Replace("@@limit@@", TriggerLevel.ToString())
                                                                                .Replace("@@overage@@", DeltaLevel.ToString());
                               
                // Semicolon-separated recipient lists are turned into comma-separated ones before
                // sending.
                string sEMailTo = ActionEmail.Replace(";",",");

                //send email
                string sendError = CoreCommon.sendMail(distjobdata.sEmailFrom, sEMailTo, distjobdata.sEmailSubjectLine, distjobdata.sEmailMessageText, distjobdata.smtpName, null, null);
                // sendMail reports failure through a non-empty return string, which is wrapped
                // with the recipient list.
                if (!string.IsNullOrEmpty(sendError))
                {
                    error = string.Format("Email sent to {0} was not successful. Message: {1}", sEMailTo, sendError);
                }
            }
            else
            {
                error = retVal;
            }

            if (!string.IsNullOrEmpty(error))
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, error, xcDataManager.DataSwitch, 1111);
            }
            return error;
        }
        /// <summary>
        /// Builds a one-node selection for the whole farm: a FARM node with -1 ids, its farm guid
        /// and name copied from itself, and AllChildren set so the report covers everything below
        /// it.
        /// </summary>
        public static List<PTTreeNode> GetFarmSelectionScope(Guid farmguid, string farmname)
        {
            List<PTTreeNode> selections = new List<PTTreeNode>();
            //get the selected object node and add it to the selection list
            PTTreeNode selectedObj = new PTTreeNode(-1,
                                                     farmguid,
                                                     "FARM",
                                                     farmname,
                                                     string.Empty, -1);
            selectedObj.FARMGUID = selectedObj.guid;
            selectedObj.FARMNAME = selectedObj.name;
            selectedObj.AllChildren = true;
            selections.Add(selectedObj);
            return selections;
        }

        /// <summary>
        /// Returns false for built-in accounts and for logins starting with the SharePoint system
        /// account name, compared in lower case; the same rule filters rows in
        /// GetAnomalousActivity.
        /// </summary>
        public static bool ValidUser(string user)
        {
            bool ValidUserFound = true;
            // Two prefixes are checked: one with a single backslash and one with a doubled
            // backslash, for logins stored with the separator escaped.
            if (CoreCommon.IsBuiltin(user) || user.ToLower().StartsWith("sharepoint\\system") || user.ToLower().StartsWith("sharepoint\\\\system"))
            {
                //ignore builtins
                ValidUserFound = false;
            }

            return ValidUserFound;
        }


        /// <summary>
        /// Fetches audit events for the selection and window and returns one AADDataClass per
        /// login, weekday, date and display name, holding the event count and the rows behind it.
        /// Any exception is traced as a warning and the list built so far is returned, usually
        /// empty.
        /// </summary>
        public static List<AADDataClass> GetAnomalousActivity(string ScopeType, string ScopeGuid, DateTime dtStart, DateTime dtEnd, List<string> sUsers, List<string> sEventTypes, List<string> sItemTypes, bool UseArchiveFlag, string SessionId, string sTaskID, string sCurrentUser, List<PTTreeNode> aselection)
        {
            var AADDataList = new List<AADDataClass>();

            try
            {

                // The ReportManager built from the selection is passed to FillAnomalousActivityDS,
                // which fills the DataSet.
                var traverseT = new ReportManager(aselection, false, sTaskID, sCurrentUser);

                DataSet dsNewData = ReportManager.FillAnomalousActivityDS(traverseT, ScopeType, ScopeGuid, dtStart, dtEnd, sUsers, sEventTypes, sItemTypes, UseArchiveFlag,SessionId, sTaskID, sCurrentUser, aselection);

                // Only the first table is used; a DataSet without tables yields an empty list.
                if (dsNewData.Tables.Count > 0)
                {
                    DataTable dsDT = dsNewData.Tables[0];

                    // Login names in the login column are cleaned in place whenever
                    // IsCleanLoginNamesEnabled returns false for this table.
                    if (!UserNameCleaner.IsCleanLoginNamesEnabled(dsDT))
                    {
                        UserNameCleaner.CleanLoginNames(ref dsDT, new List<string> { "login" }, true);
                    }

                    // System and built-in logins are dropped before grouping, matching ValidUser.
                    // A null login would throw here and end the whole fetch through the catch
                    // below.
                    var query = from row in dsDT.AsEnumerable()
                                .Where(row => CoreCommon.IsBuiltin(row.Field<string>("login").ToLower()) == false && !row.Field<string>("login").ToLower().StartsWith("sharepoint\\system") && !row.Field<string>("login").ToLower().StartsWith("sharepoint\\\\system"))
                                group row by new
                                {
                                    // Logins are lowercased for grouping. Weekday is the DayOfWeek
                                    // number, 0 for Sunday to 6 for Saturday. The date string uses
                                    // the current culture's date separator, and
                                    // DetermineAuditRecord parses it with the same culture. Two
                                    // dates on the same weekday form two groups.
                                    login = row.Field<string>("login").ToLower(),
                                    dayofweek = (int)row.Field<DateTime>("eventtime").DayOfWeek,
                                    thedate = row.Field<DateTime>("eventtime").ToString("M/d/yyyy"),
                                    displayname = row.Field<string>("User")
                                }
                                    into grp
                                    orderby grp.Key.login, grp.Key.dayofweek
                                    select new { login = grp.Key.login, thedate = grp.Key.thedate, dayofweek = grp.Key.dayofweek, displayname = grp.Key.displayname, actionstaken = grp.Count(), ColumnValues = grp };

                    if (query != null)
                    {
                        // Count runs the grouping once, and the foreach below runs it again.
                        int xrecs = query.Count();
                        if (xrecs > 0)
                        {
                            foreach (var rec in query)
                            {
                                AADDataList.Add(new AADDataClass
                                {
                                    login = rec.login,
                                    displayname = rec.displayname,
                                    dayofweek = rec.dayofweek,
                                    eventdate = rec.thedate,
                                    actionstaken = rec.actionstaken,
                                    Properties = rec.ColumnValues.ToList()
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Traced on Traverse.TraverseTimingSwitch, not the data switch used by the write
                // methods.
                LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Error filtering anomalous activities: '{0}' - '{1}'", ex.Message, ex.StackTrace), Traverse.TraverseTimingSwitch);
            }

            return AADDataList;
        }
        /// <summary>
        /// Regroups the rows of one activity group, keeping only events strictly after dtEnd, and
        /// copies the last group into a single record. When no row qualifies, the record is
        /// returned as constructed and the caller tests its actionstaken against zero.
        /// </summary>
        public static AADDataClass GetRowsGreaterThanEndDate(List<DataRow> AADRows, DateTime dtEnd)
        {
            AADDataClass AADDataRec = new AADDataClass();
            if (AADRows.Count > 0)
            {
                // Logins are not lowercased here, so rows whose login differs only in case form
                // separate groups.
                var query = from row in AADRows.AsEnumerable()
                            .Where(row => row.Field<DateTime>("eventtime") > dtEnd)
                            group row by new
                            {
                                login = row.Field<string>("login"),
                                dayofweek = (int)row.Field<DateTime>("eventtime").DayOfWeek,
                                thedate = row.Field<DateTime>("eventtime").ToString("M/d/yyyy"),
                                displayname = row.Field<string>("User")
                            }
                                into grp
                                orderby grp.Key.login, grp.Key.dayofweek
                                select new { login = grp.Key.login, thedate = grp.Key.thedate, dayofweek = grp.Key.dayofweek, displayname = grp.Key.displayname, actionstaken = grp.Count(), ColumnValues = grp };

                if (query != null)
                {
                    int xrecs = query.Count();
                    if (xrecs > 0)
                    {
                        // Each pass overwrites the same record, so only the last group in login
                        // and weekday order survives. Rows from one outer group normally form a
                        // single group.
                        foreach (var rec in query)
                        {
                            AADDataRec.login = rec.login;
                            AADDataRec.displayname = rec.displayname;
                            AADDataRec.dayofweek = rec.dayofweek;
                            AADDataRec.eventdate = rec.thedate;
                            AADDataRec.actionstaken = rec.actionstaken;
                            AADDataRec.Properties = rec.ColumnValues.ToList();
                        }
                    }
                }
            }
            // Result is a new object each call; nothing is written back to the input rows.
            return AADDataRec;
        }
        /// <summary>
        /// Loads the cached model table and keeps rows whose DayId is below the given day, with 0
        /// (Sunday) treated as 7. Example: 1 (Monday) keeps only DayId 0, 0 keeps DayIds below 7,
        /// and 8 keeps every weekday.
        /// </summary>
        public static List<AADCacheDataClass> GetCachedAnomalousActivity(int CurrentDayId)
        {
            int DayId = CurrentDayId == 0 ? 7 : CurrentDayId;
            DataTable AADTable = ReportsCommon.GetCachedAnomalousActivity();
            var AADCacheData = new List<AADCacheDataClass>();
            if (AADTable.Rows.Count > 0)
            {

                // Mean and StdDev are read as decimal and converted to double. Every row starts
                // with status none, so only rows later marked create or update are written back.
                AADCacheData = (from row in AADTable.AsEnumerable().Where(row => row.Field<int>("DayId") < DayId)
                                select new AADCacheDataClass
                                {
                                    aadguid = row.Field<Guid>("AADGUID"),
                                    login = row.Field<string>("UserName"),
                                    displayname = row.Field<string>("DisplayName"),
                                    dayofweek = row.Field<int>("DayId"),
                                    actionstaken = row.Field<int>("ActionsTaken"),
                                    observations = row.Field<int>("Observations"),
                                    actionstakenpending = row.Field<int>("ActionsTakenPending"),
                                    observationspending = row.Field<int>("ObservationsPending"),
                                    squaresum = row.Field<int>("SquareSum"),
                                    mean = Convert.ToDouble(row.Field<Decimal>("Mean")),
                                    stddev = Convert.ToDouble(row.Field<Decimal>("StdDev")),
                                    startDate = row.Field<DateTime>("StartDate"),
                                    endDate = row.Field<DateTime>("EndDate"),
                                    status = (int)crudStatus.none
                                }).ToList();
            }
            return AADCacheData;
        }
        /// <summary>
        /// Walks each activity group, matches it to a cache row by login and weekday, and changes
        /// the cache list in place: new rows are added as create and matched rows get pending
        /// counts and are marked update. Audit records are built only when setup rows exist and are
        /// returned for the caller to store.
        /// </summary>
        public static List<AADAuditClass> ProcessAADObservations(List<AADDataClass> AADActivityList, List<AADCacheDataClass> AADCacheList, DateTime dtStart)
        {
            var AADAudits = new List<AADAuditClass>();
            var AADSetup = GetAnomalousActivitySetup();
            var AADHours = GetAnomalousActivityHours();

            //default the reliable baseline threshold
            int confidencethreshold = CoreCommon.xc2Int(CoreCommon.getAppSettings("RELIABLEBASELINE"));
            // An unset or non-numeric RELIABLEBASELINE, read as 0, falls back to 12 observations.
            if (confidencethreshold == 0) confidencethreshold = 12;

            foreach (AADDataClass item in AADActivityList)
            {
                //find the existing data
                int iFoundFlag = AADCacheList.FindIndex(c => c.login == item.login && c.dayofweek == item.dayofweek);
                // Work flag values: 0 off hours, also used when no hours exist or the day is
                // inactive; 1 all events inside working hours; 2 only one end inside.
                int workflag = 0;
                // Hours are indexed by list position using the weekday number, so a non-empty
                // hours list needs at least seven entries ordered by DayId. With the default
                // DayIds 1 to 7, Sunday (0) reads the entry with DayId 1.
                if (AADHours.Count > 0)
                {
                    // Only the first and last event times of the group are tested, not each event.
                    DateTime dbstarttime = item.Properties.AsEnumerable().Select(row => row.Field<DateTime>("eventtime")).Min();
                    DateTime dbendtime = item.Properties.AsEnumerable().Select(row => row.Field<DateTime>("eventtime")).Max();
                    TimeSpan recstarttime = dbstarttime.TimeOfDay;
                    TimeSpan recendtime = dbendtime.TimeOfDay;
                    if (AADHours[item.dayofweek].active ==1)
                    {
                        workflag = 0;
                        // Example with hours 08:00 to 17:00: events at 09:00 and 16:00 give 1; at
                        // 07:30 and 12:00 give 2; at 06:00 and 20:00 give 0 even though the span
                        // covers the working day.
                        if (recstarttime >= AADHours[item.dayofweek].starttime && recstarttime <= AADHours[item.dayofweek].endtime
                            && recendtime >= AADHours[item.dayofweek].starttime && recendtime <= AADHours[item.dayofweek].endtime)
                        {
                            //all during work
                            workflag = 1;
                        }
                        else if ((recstarttime >= AADHours[item.dayofweek].starttime && recstarttime <= AADHours[item.dayofweek].endtime)
                            || (recendtime >= AADHours[item.dayofweek].starttime && recendtime <= AADHours[item.dayofweek].endtime))
                        {
                            // both work and nonworking
                            workflag = 2;
                        }
                    }
                }


                // A second group for the same login and weekday, such as the same weekday a week
                // later, finds the row just added here instead of creating another.
                if (iFoundFlag == -1)
                {

                    // A new row starts with one pending observation and this group's count as
                    // pending actions; its committed mean and deviation stay unset until
                    // UpdatePreviousDaysModelRecords folds them.
                    AADCacheDataClass newAADDataRec = new AADCacheDataClass
                    {
                        login = item.login.ToLower(),
                        displayname = item.displayname,
                        dayofweek = item.dayofweek,
                        observationspending = 1,
                        actionstakenpending = item.actionstaken,
                        status = (int)crudStatus.create
                    };
                    AADCacheList.Add(newAADDataRec);

                    //determine if we need to add an audit record
                    if (AADSetup.Count > 0)
                    {

                        // A new row is always judged against the default limits, never the
                        // personal baseline.
                        var AADAuditRec = DetermineAuditRecord(item.actionstaken, item.eventdate, newAADDataRec, AADSetup, false, workflag);
                        if (AADAuditRec.ActionRequired > 0)
                        {
                            AADAudits.Add(AADAuditRec);
                        }
                    }

                }
                else
                {
                    //get a list of the new rows
                    AADDataClass NewRows = GetRowsGreaterThanEndDate(item.Properties, AADCacheList[iFoundFlag].endDate);

                    //count the updated records
                    if (NewRows.actionstaken > 0)
                    {

                        //determine if reliable baseline has been reached
                        if (AADSetup.Count > 0)
                        {
                            //observations above the threshold mean its true
                            bool confidencebaseline = AADCacheList[iFoundFlag].observations > confidencethreshold ? true : false;
                            // The baseline counts as reliable only above the threshold, so with 12
                            // a row needs 13 committed observations.
                            int obscnt = NewRows.actionstaken;
                            // When the row already has pending observations, pending actions from
                            // earlier runs are added. Example: 20 pending plus 8 new rows are
                            // judged as 28.
                            if (AADCacheList[iFoundFlag].observationspending > 0)
                            {
                                obscnt = AADCacheList[iFoundFlag].actionstakenpending + NewRows.actionstaken;
                            }

                            // The audit event date is taken from the regrouped new rows, not the
                            // outer group.
                            var AADAuditRec = DetermineAuditRecord(obscnt, NewRows.eventdate, AADCacheList[iFoundFlag], AADSetup, confidencebaseline, workflag);
                            if (AADAuditRec.ActionRequired > 0)
                            {
                                AADAudits.Add(AADAuditRec);
                            }
                        }

                        // When the window starts today, a repeat run the same day raises pending
                        // observations to at least 1 instead of adding one. Otherwise each run
                        // adds an observation.
                        if (dtStart.Date == System.DateTime.Today.Date)
                        {
                            if (AADCacheList[iFoundFlag].observationspending == 0)
                            {
                                AADCacheList[iFoundFlag].observationspending = 1;
                            }
                        }
                        else
                        {
                            AADCacheList[iFoundFlag].observationspending = AADCacheList[iFoundFlag].observationspending + 1;
                        }
                        // Pending actions always grow by the new-row count.
                        AADCacheList[iFoundFlag].actionstakenpending = AADCacheList[iFoundFlag].actionstakenpending + NewRows.actionstaken;
                        // A row already marked create keeps that status, so it is inserted rather
                        // than updated.
                        if (AADCacheList[iFoundFlag].status == (int)crudStatus.none)
                        {
                            AADCacheList[iFoundFlag].status = (int)crudStatus.update;
                        }
                    }

                }
            }

            return AADAudits;
        }
        /// <summary>
        /// Determine if the model audit record needs to be created
        /// </summary>
        public static AADAuditClass DetermineAuditRecord(int actionstaken, string eventtime, AADCacheDataClass item, List<AADSetupClass> setup, bool reliablebaseline, int duringworkhrs)
        {
            // Turns an action count into at most one audit record by testing high, then moderate,
            // then low limits. With a reliable baseline the limits are mean plus setup[0..2].Segma
            // deviations, with severities 1 to 3. Otherwise setup[3..5].Segma are the limits
            // themselves, with severities 4 to 6.
            DateTime eventdate;
            // The date string is parsed with the same current culture that built it; if that
            // fails, Convert.ToDateTime is tried and may throw.
            if (!DateTime.TryParseExact(eventtime, "M/d/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out eventdate))
            {
                eventdate = Convert.ToDateTime(eventtime);
            }
            // The setup list must be ordered by type and subtype as GetAnomalousActivitySetup
            // returns it. Positions 0 to 5 are the limit rows and 6 to 17 the action rows, so at
            // least 18 rows are needed.
            int threeTrigger = reliablebaseline ? setup[0].Segma : setup[3].Segma;
            int fiveTrigger = reliablebaseline ? setup[1].Segma : setup[4].Segma;
            int sevenTrigger = reliablebaseline ? setup[2].Segma : setup[5].Segma;

            int idcnt = reliablebaseline ? 1 : 4;
            int lvcnt = reliablebaseline ? 2 : 5;
            int hvcnt = reliablebaseline ? 3 : 6;

                       
            //calculate the expected
            int expectedtriggerlow = reliablebaseline ? (Convert.ToInt32(item.mean + (threeTrigger * item.stddev))) : threeTrigger;
            // Example with mean 20, stddev 4 and Segma 3, 5 and 7: the limits are 32, 40 and 48.
            // Convert.ToInt32 rounds half to even.
            int expectedtriggermod = reliablebaseline ? (Convert.ToInt32(item.mean + (fiveTrigger * item.stddev))) : fiveTrigger;
            int expectedtriggerhi = reliablebaseline ? (Convert.ToInt32(item.mean + (sevenTrigger * item.stddev))) : sevenTrigger;

            // A zero limit becomes the count itself, so that tier cannot fire. A reliable row with
            // mean 0 and stddev 0 therefore raises nothing.
            if (expectedtriggerlow == 0) expectedtriggerlow = actionstaken;
            if (expectedtriggermod == 0) expectedtriggermod = actionstaken;
            if (expectedtriggerhi == 0) expectedtriggerhi = actionstaken;

            AADAuditClass AADAuditRec = new AADAuditClass();

            // With limits 32, 40 and 48, a count of 45 skips high, then fires moderate with
            // expected level 40.
            if (actionstaken > expectedtriggerhi)
            {
                //Highly Anomalous
                AADAuditRec = DetermineIfAuditRecordNeeded(setup, eventdate, item.login, item.displayname, actionstaken, expectedtriggerhi, hvcnt, reliablebaseline, duringworkhrs,8,11,14,17);
            }
            // The next tier is tried whenever no record was made, including when a tier was
            // exceeded but its setup row has no action. A highly anomalous count can thus be
            // reported at a lower tier with that tier's limit.
            if (AADAuditRec.ActionRequired == 0)
            {
                if (actionstaken > expectedtriggermod)
                {
                    //Moderate
                    AADAuditRec = DetermineIfAuditRecordNeeded(setup, eventdate, item.login, item.displayname, actionstaken, expectedtriggermod, lvcnt, reliablebaseline, duringworkhrs, 7, 10, 13, 16);
                }
            }
            if (AADAuditRec.ActionRequired == 0)
            {
                if (actionstaken > expectedtriggerlow)
                {
                    //Idle
                    AADAuditRec = DetermineIfAuditRecordNeeded(setup, eventdate, item.login, item.displayname, actionstaken, expectedtriggerlow, idcnt, reliablebaseline, duringworkhrs, 6, 9, 12, 15);
                }
            }
            return AADAuditRec;
        }

        /// <summary>
        /// The four index arguments pick action rows for work or off hours and reliable or default
        /// limits. Example: the moderate tier passes 7, 10, 13 and 16, so off hours with a reliable
        /// baseline uses row 13.
        /// </summary>
        public static AADAuditClass DetermineIfAuditRecordNeeded(List<AADSetupClass> setuprecs, DateTime eventtime, string user, string displayname, int actionstaken, int expectedlevel, int severity, bool reliablebaseline, int duringworkhrs, int WorkHoursReliable, int WorkHoursNonReliable, int OffWorkHoursReliable, int OffWorkHoursNonReliable)
        {
            AADAuditClass AADAuditRec = new AADAuditClass();
            AADSetupClass setup = new AADSetupClass();

            // Any flag other than 0, 1 or 2 leaves a freshly built setup object and so normally
            // produces no record.
            switch (duringworkhrs)
            {
                case 0: //off work hrs
                    setup = reliablebaseline ? setuprecs[OffWorkHoursReliable] : setuprecs[OffWorkHoursNonReliable];
                    break;
                case 1: //during work hrs
                    setup = reliablebaseline ? setuprecs[WorkHoursReliable] : setuprecs[WorkHoursNonReliable];
                    break;
                // Mixed hours use whichever row asks for the larger action; on a tie the off-hours
                // row wins.
                case 2: //mix
                    if (reliablebaseline)
                    {
                        setup = setuprecs[WorkHoursReliable].ActionRequired > setuprecs[OffWorkHoursReliable].ActionRequired ?
                                            setuprecs[WorkHoursReliable] : setuprecs[OffWorkHoursReliable];
                    }
                    else
                    {
                        setup = setuprecs[WorkHoursNonReliable].ActionRequired > setuprecs[OffWorkHoursNonReliable].ActionRequired ?
                            setuprecs[WorkHoursNonReliable] : setuprecs[OffWorkHoursNonReliable];
                    }
                    break;
            }

            // Callers treat a fresh AADAuditClass, whose ActionRequired is not above 0, as no
            // record.
            if (setup.ActionRequired > 0)
            {
                AADAuditRec = PopulateAuditRecord(eventtime, user, displayname, actionstaken, expectedlevel, severity, setup);
            }
            return AADAuditRec;
        }
        public static AADAuditClass PopulateAuditRecord(DateTime eventtime, string user, string displayname, int actionstaken, int expectedlevel, int severity, AADSetupClass setup)
        {
            string farmguid = "";
            // The farm id is read with elevated privileges; it is fetched again for each audit
            // record.
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPFarm thefarm = SPAccessC.GetFarm();
                farmguid = thefarm.Id.ToString();
            });

            // DeltaLevel is the overage: 45 actions against 40 expected gives 5. Alert email and
            // action code are copied from the chosen setup row.
            AADAuditClass AADAuditRec = new AADAuditClass
            {
                UserName = user.ToLower(),
                displayname = displayname,
                TriggerLevel = actionstaken,
                ExpectedLevel = expectedlevel,
                EventTime = eventtime,
                EventSeverity = severity,
                DeltaLevel = actionstaken - expectedlevel,
                ActionRequired = setup.ActionRequired,
                ActionEmail = setup.AlertEmail,
                FarmGuid = farmguid
            };
            return AADAuditRec;
        }
        /// <summary>
        /// Internal method that updates all records to the database
        /// </summary>
        public static int UpdateAADToDataBase(List<AADCacheDataClass> AADCacheList)
        {
            // Counts rows sent to insert or update; the success value those methods return is
            // ignored, so failed writes are still counted.
            int CommitCnt = 0;

            //process the records
            foreach (AADCacheDataClass item in AADCacheList)
            {
                // Rows with status none are left alone, so only rows marked in
                // ProcessAADObservations or UpdatePreviousDaysModelRecords reach the database.
                switch (item.status)
                {
                    case (int)crudStatus.create:
                        CommitCnt++;
                        InsertAnomalousActivity(item);
                        break;
                    case (int)crudStatus.update:
                        CommitCnt++;
                        UpdateAnomalousActivity(item);
                        break;
                    case (int)crudStatus.none:
                        break;
                }
            } //for each item

            return CommitCnt;
        }

        /// <summary>
        /// Inserts one cache row under a new GUID and returns false, after tracing, if the write
        /// throws; the connection is closed in every case.
        /// </summary>
        public static bool InsertAnomalousActivity(AADCacheDataClass item)
        {
            bool retVal = true;

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);

            Dictionary<string, object> Params = new Dictionary<string, object>();

            try
            {
                // A new GUID is made for each insert, so inserting the same in-memory row twice
                // creates two rows.
                Params.Add("@AADGUID", Guid.NewGuid().ToString());
                Params.Add("@UserName", item.login);
                Params.Add("@DisplayName", item.displayname);
                Params.Add("@DayId", item.dayofweek);
                Params.Add("@ActionsTaken", item.actionstaken);
                Params.Add("@Observations", item.observations);
                Params.Add("@PendingActionsTaken", item.actionstakenpending);
                Params.Add("@PendingObservations", item.observationspending);
                Params.Add("@SquareSum", item.squaresum);
                Params.Add("@Mean", item.mean);
                Params.Add("@StdDev", item.stddev);

                // The trailing true is the same flag the update methods pass as XCTRANSACTION.
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "INSERT_ANOMALOUSACTIVITY_DATA", Params, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error InsertAnomalousActivity: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }
        /// <summary>
        /// Updates the cache row named by its AADGUID, which comes from the loaded table; rows
        /// built in memory with status create go to the insert path instead.
        /// </summary>
        public static bool UpdateAnomalousActivity(AADCacheDataClass item)
        {
            bool retVal = false;

            Dictionary<string, object> Params = new Dictionary<string, object>();

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);


            try
            {
                Params.Add("@AADGUID", item.aadguid);
                Params.Add("@UserName", item.login);
                Params.Add("@DisplayName", item.displayname);
                Params.Add("@DayId", item.dayofweek);
                Params.Add("@ActionsTaken", item.actionstaken);
                Params.Add("@Observations", item.observations);
                Params.Add("@PendingActionsTaken", item.actionstakenpending);
                Params.Add("@PendingObservations", item.observationspending);
                Params.Add("@SquareSum", item.squaresum);
                Params.Add("@Mean", item.mean);
                Params.Add("@StdDev", item.stddev);

                bool XCTRANSACTION = true;
                // retVal becomes true only after ExecuteSQL returns without throwing.
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "UPDATE_ANOMALOUSACTIVITY_DATA", Params, XCTRANSACTION);
                retVal = true;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error UpdateAnomalousActivity: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }
        /// <summary>
        /// Loads the per-weekday working hours ordered by DayId. Start and end are stored as ticks
        /// and read only for active days. Example: 08:00 is 288,000,000,000 ticks.
        /// </summary>
        public static List<AADHoursClass> GetAnomalousActivityHours()
        {

            WebDataManager webDataManager = CommonC.OpenAdminConnection("MAIN");
            Dictionary<string, object> Params = new Dictionary<string, object>();
            DataTable OutputTable = webDataManager.GetDataTable("TraverseSet", "MAIN", "SQL_Actions", "GET_ANOMALOUSACTIVITY_HOURS_DATA", Params);
            webDataManager.CloseAll();
            var AADHours = new List<AADHoursClass>();
           
            if (OutputTable.Rows.Count > 0)
            {

                // Inactive days get zero start and end, so no event time can fall inside them.
                AADHours = (from row in OutputTable.AsEnumerable()
                            select new AADHoursClass
                            {
                                dayofweek = row.Field<int>("DayId"),
                                active = row.Field<byte>("Active"),
                                starttime = row.Field<byte>("Active") == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(row.Field<long>("StartTime")),
                                endtime = row.Field<byte>("Active") == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(row.Field<long>("EndTime")),
                                status = (int)crudStatus.none
                            })
                           .OrderBy(x => x.dayofweek)
                           .ToList();
            }
            else
            {
                // With no stored rows, seven inactive days with DayId 1 to 7 are returned and
                // marked create, so saving them through UpdateAADHoursToDataBase inserts them.
                for (int x = 0; x < 7; x++)
                {
                    var dayHours = new AADHoursClass();
                    dayHours.dayofweek = x + 1;
                    dayHours.starttime = TimeSpan.Zero;
                    dayHours.endtime = TimeSpan.Zero;
                    dayHours.active = 0;
                    dayHours.status = (int)crudStatus.create;
                    AADHours.Add(dayHours);
                }
            }

            return AADHours;
        }

        /// <summary>
        /// Saves rows marked create or update in list order and stops at the first failure, leaving
        /// rows already written in place; returns false on that failure.
        /// </summary>
        public static bool UpdateAADHoursToDataBase(List<AADHoursClass> AADHoursList)
        {
            bool retVal = true;
            foreach (AADHoursClass item in AADHoursList)
            {
                switch (item.status)
                {
                    case (int)crudStatus.create:
                        retVal = InsertAnomalousActivityHours(item);
                        break;
                    case (int)crudStatus.update:
                        retVal = UpdateAnomalousActivityHours(item);
                        break;
                    case (int)crudStatus.none:
                        break;
                }
                // A row with status none leaves retVal as it was, so the loop continues.
                if (!retVal) break;
            }

            return retVal;
        }
        public static bool InsertAnomalousActivityHours(AADHoursClass item)
        {
            bool retVal = true;

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);

            Dictionary<string, object> Params = new Dictionary<string, object>();

            try
            {
                Params.Add("@DayId", item.dayofweek);
                Params.Add("@Active", item.active);
                // Times are stored as tick counts, the same form GetAnomalousActivityHours reads
                // back with TimeSpan.FromTicks.
                Params.Add("@StartTime", item.starttime.Ticks);
                Params.Add("@EndTime", item.endtime.Ticks);
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "INSERT_ANOMALOUSACTIVITY_HOURS_DATA", Params, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error InsertAnomalousActivityHours: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }
        /// <summary>
        /// Updates the hours row matched by DayId, with the same tick encoding as the insert.
        /// </summary>
        public static bool UpdateAnomalousActivityHours(AADHoursClass item)
        {
            bool retVal = false;

            Dictionary<string, object> Params = new Dictionary<string, object>();

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);


            try
            {
                Params.Add("@DayId", item.dayofweek);
                Params.Add("@Active", item.active);
                Params.Add("@StartTime", item.starttime.Ticks);
                Params.Add("@EndTime", item.endtime.Ticks);

                bool XCTRANSACTION = true;
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "UPDATE_ANOMALOUSACTIVITY_HOURS_DATA", Params, XCTRANSACTION);
                retVal = true;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error UpdateAnomalousActivityHours: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }

        /// <summary>
        /// Loads limit and action setup ordered by SetupType then SetupSubType;
        /// DetermineAuditRecord and DetermineIfAuditRecordNeeded rely on that order for positions 0
        /// to 17.
        /// </summary>
        public static List<AADSetupClass> GetAnomalousActivitySetup()
        {

            WebDataManager webDataManager = CommonC.OpenAdminConnection("MAIN");
            Dictionary<string, object> Params = new Dictionary<string, object>();
            DataTable OutputTable = webDataManager.GetDataTable("TraverseSet", "MAIN", "SQL_Actions", "GET_ANOMALOUSACTIVITY_SETUP_DATA", Params);
            webDataManager.CloseAll();
            var AADSetup = new List<AADSetupClass>();
            if (OutputTable.Rows.Count > 0)
            {

                // Rows are read as stored; the count and order of subtypes decide which row each
                // fixed position means.
                AADSetup = (from row in OutputTable.AsEnumerable()
                            select new AADSetupClass
                            {
                                SetupId = row.Field<Guid>("SetupId"),
                                SetupType = row.Field<int>("SetupType"),
                                SetupSubType = row.Field<int>("SetupSubType"),
                                ActionRequired = row.Field<int>("ActionRequired"),
                                AlertEmail = row.Field<string>("AlertEmail"),
                                Segma = row.Field<int>("Segma"),
                                status = (int)crudStatus.none
                            })
                           .OrderBy(x => x.SetupType).ThenBy(x => x.SetupSubType)
                           .ToList();
            }
            else
            {
                // Six default limit rows: reliable multipliers 3, 5 and 7 standard deviations,
                // then default absolute limits of 100, 300 and 500 actions.
                List<int> sgtr = new List<int> { 3, 5, 7, 100, 300, 500 };
                AADSetupClass tmp;
                for (int x = 0; x < 6; x++)
                {
                    tmp = new AADSetupClass();
                    tmp.SetupType = 1;
                    tmp.SetupSubType = x + 1;
                    tmp.Segma = sgtr[x];
                    tmp.status = (int)crudStatus.create;
                    AADSetup.Add(tmp);
                }
                // Twelve default action rows, all with ActionRequired 1 and no email, cover low,
                // moderate and high for each mix of work hours and baseline. Positions 6 to 17
                // follow once the list is sorted.
                for (int x = 0; x < 12; x++)
                {
                    tmp = new AADSetupClass();
                    tmp.SetupType = 2;
                    tmp.SetupSubType = x + 1;
                    tmp.ActionRequired = 1;
                    tmp.AlertEmail = "";
                    tmp.status = (int)crudStatus.create;
                    AADSetup.Add(tmp);
                }
            }
            return AADSetup;
        }

        /// <summary>
        /// Same save loop as UpdateAADHoursToDataBase: create rows insert, update rows update, and
        /// the first failure stops the loop and returns false.
        /// </summary>
        public static bool UpdateAADSetupToDataBase(List<AADSetupClass> AADSetupList)
        {
            bool retVal = true;
            foreach (AADSetupClass item in AADSetupList)
            {
                switch (item.status)
                {
                    case (int)crudStatus.create:
                        retVal = InsertAnomalousActivitySetup(item);
                        break;
                    case (int)crudStatus.update:
                        retVal = UpdateAnomalousActivitySetup(item);
                        break;
                    case (int)crudStatus.none:
                        break;
                }
                if (!retVal) break;
            }

            return retVal;
        }
        public static bool InsertAnomalousActivitySetup(AADSetupClass item)
        {
            bool retVal = true;

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);

            Dictionary<string, object> Params = new Dictionary<string, object>();

            try
            {
                // A new SetupId is made for each insert; the update path needs the SetupId read
                // from the table.
                Params.Add("@SetupId", Guid.NewGuid());
                Params.Add("@SetupType", item.SetupType);
                Params.Add("@SetupSubType", item.SetupSubType);
                Params.Add("@ActionRequired", item.ActionRequired);
                Params.Add("@AlertEmail", item.AlertEmail);
                Params.Add("@Segma", item.Segma);
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "INSERT_ANOMALOUSACTIVITY_SETUP_DATA", Params, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error InsertAnomalousActivityHours: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }
        /// <summary>
        /// Updates the setup row matched by SetupId, sending every editable field.
        /// </summary>
        public static bool UpdateAnomalousActivitySetup(AADSetupClass item)
        {
            bool retVal = false;

            Dictionary<string, object> Params = new Dictionary<string, object>();

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);


            try
            {
                Params.Add("@SetupId", item.SetupId);
                Params.Add("@SetupType", item.SetupType);
                Params.Add("@SetupSubType", item.SetupSubType);
                Params.Add("@ActionRequired", item.ActionRequired);
                Params.Add("@AlertEmail", item.AlertEmail);
                Params.Add("@Segma", item.Segma);


                bool XCTRANSACTION = true;
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "UPDATE_ANOMALOUSACTIVITY_SETUP_DATA", Params, XCTRANSACTION);
                retVal = true;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error UpdateAnomalousActivityHours: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }

        /// <summary>
        /// Returns stored audit rows with an added SeverityName column holding the readable text
        /// for EventSeverity.
        /// </summary>
        public static DataTable GetAnomalousActivityAudits()
        {

            WebDataManager webDataManager = CommonC.OpenAdminConnection("MAIN");
            Dictionary<string, object> Params = new Dictionary<string, object>();
            DataTable OutputTable = webDataManager.GetDataTable("TraverseSet", "MAIN", "SQL_Actions", "GET_ANOMALOUSACTIVITY_AUDIT_DATA", Params);
            webDataManager.CloseAll();
            // AcceptChanges after adding the column and after each row's fill makes rows report as
            // unchanged, so the table carries no pending edits.
            OutputTable.Columns.Add("SeverityName", typeof(string));
            OutputTable.AcceptChanges();

            if (OutputTable.Rows.Count > 0)
            {
                foreach (DataRow orow in OutputTable.Rows)
                {
                    orow["SeverityName"] = GetSeverityName(orow["EventSeverity"].ToString());
                    orow.AcceptChanges();
                }
            }

            return OutputTable;
        }

        /// <summary>
        /// Codes 1 to 3 are personal-baseline limits and 4 to 6 default limits, matching the
        /// severities from DetermineAuditRecord; any other code is returned unchanged.
        /// </summary>
        public static string GetSeverityName(string severitycode)
        {
            string retval = severitycode;
            switch (severitycode)
            {
                case "1":
                    retval = "Exceeds typical daily activity personal limit";
                    break;
                case "2":
                    retval = "Exceeds moderate anomalous activity personal limit";
                    break;
                case "3":
                    retval = "Exceeds highly anomalous activity personal limit";
                    break;
                case "4":
                    retval = "Exceeds typical daily activity default limit";
                    break;
                case "5":
                    retval = "Exceeds moderate anomalous activity default limit";
                    break;
                case "6":
                    retval = "Exceeds highly anomalous activity default limit";
                    break;
            }
            return retval;
        }
        /// <summary>
        /// Stores one audit record; the action code and alert email are not part of the stored row.
        /// </summary>
        public static bool InsertAnomalousActivityAudit(AADAuditClass AuditRec)
        {
            bool retVal = true;

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);

            Dictionary<string, object> Params = new Dictionary<string, object>();

            try
            {
                Params.Add("@EventTime", AuditRec.EventTime);
                Params.Add("@UserName", AuditRec.UserName);
                Params.Add("@DisplayName", AuditRec.displayname);
                Params.Add("@EventSeverity", AuditRec.EventSeverity);
                Params.Add("@TriggerLevel", AuditRec.TriggerLevel);
                Params.Add("@ExpectedLevel", AuditRec.ExpectedLevel);
                Params.Add("@DeltaLevel", AuditRec.DeltaLevel);
                // The farm guid comes from PopulateAuditRecord, not from the scope of the run.
                Params.Add("@FARMGUID", AuditRec.FarmGuid);

                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "INSERT_ANOMALOUSACTIVITY_AUDIT_DATA", Params, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error InsertAnomalousActivityAudit: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }

        public static bool InsertAnomalousActivityLog(DateTime dtStart, DateTime dtEnd, string user, string farmguid, string runscope)
        {
            bool retVal = true;

            var dataWriter = CommonC.OpenAdminConnection(xcAdminConn);

            Dictionary<string, object> Params = new Dictionary<string, object>();

            try
            {
                Params.Add("@FARMGUID", farmguid);
                // The delete is a separate call without the transaction flag; if the insert then
                // fails, the method returns false after the old row was already deleted.
                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "DELETE_AAD_LOG_DATA", Params);

                // ProcessAnomalousActivity passes the previous run time as start and the current
                // run time as end.
                Params.Add("@StartTime", dtStart);
                Params.Add("@EndTime", dtEnd);
                Params.Add("@UserPerformed", user);
                Params.Add("@Scope", runscope);

                dataWriter.ExecuteSQL(xcAdminConn, "SQL_Actions", "INSERT_AAD_LOG_DATA", Params, true);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error InsertAnomalousActivityAudit: {0}", ex.Message), xcDataManager.DataSwitch, 1111);
                retVal = false;
            }
            finally
            {
                dataWriter.CloseAll();
            }

            return retVal;
        }

        /// <summary>
        /// Folds pending counts of earlier weekdays into the committed totals, mean and sample
        /// standard deviation with a Welford-style update, then saves the changed rows. Returns
        /// true when any row was written.
        /// </summary>
        public static bool UpdatePreviousDaysModelRecords(int CurrentDayId)
        {
            bool updated = false;
            // The day filter keeps rows of weekdays before today; Sunday (0) keeps all seven,
            // since GetCachedAnomalousActivity maps it to 7.
            var AADCacheData = GetCachedAnomalousActivity(CurrentDayId);
            if (AADCacheData.Count > 0)
            {
                for (int xrow = 0; xrow < AADCacheData.Count; xrow++)
                {
                    // Rows without pending observations keep their values and status none, so they
                    // are not saved.
                    if (AADCacheData[xrow].observationspending > 0)
                    {
                        double newsum;
                        double thissquare = AADCacheData[xrow].stddev * AADCacheData[xrow].stddev;
                        double oldsum;
                        // The old sum of squares is rebuilt as stddev squared times (n - 1), using
                        // zero when n is 1.
                        if (AADCacheData[xrow].observations - 1 == 0)
                        {
                            oldsum = 0;
                        }
                        else
                        {
                            oldsum = thissquare * (AADCacheData[xrow].observations - 1);
                        }
                        double oldmean = AADCacheData[xrow].mean;


                        // Example: 3 observations, 30 actions, mean 10, stddev 2, then 16 pending
                        // actions over 1 pending observation. The old sum is 4 × 2 = 8, and the
                        // totals become 46 actions over 4 observations, mean 11.5.
                        AADCacheData[xrow].actionstaken = AADCacheData[xrow].actionstaken + AADCacheData[xrow].actionstakenpending;
                        AADCacheData[xrow].observations = AADCacheData[xrow].observations + AADCacheData[xrow].observationspending;
                        AADCacheData[xrow].mean = (double)AADCacheData[xrow].actionstaken / AADCacheData[xrow].observations;

                        // Continuing the example: 8 + (16 - 10) × (16 - 11.5) = 35. The summed
                        // pending actions count as one sample even when more than one observation
                        // was pending.
                        newsum = oldsum + ((AADCacheData[xrow].actionstakenpending - oldmean) * (AADCacheData[xrow].actionstakenpending - AADCacheData[xrow].mean));
                        double newsquare;

                        // Squares the gap between the total action count and the new mean, then
                        // rounds: (46 - 11.5)² = 1190.25 stored as 1190.
                        newsquare = (AADCacheData[xrow].actionstaken - AADCacheData[xrow].mean) * (AADCacheData[xrow].actionstaken - AADCacheData[xrow].mean);
                        AADCacheData[xrow].actionstakenpending = 0;
                        AADCacheData[xrow].observationspending = 0;
                        AADCacheData[xrow].squaresum = Convert.ToInt32(newsquare);
                        // With one observation the deviation is 0. Otherwise it is the square root
                        // of the sum divided by (n - 1): √(35 / 3) ≈ 3.42 in the example.
                        if (AADCacheData[xrow].observations - 1 == 0)
                        {
                            AADCacheData[xrow].stddev = 0;
                        }
                        else
                        {
                            AADCacheData[xrow].stddev = System.Math.Sqrt(newsum / (AADCacheData[xrow].observations - 1));
                        }
                        AADCacheData[xrow].status = (int)crudStatus.update;
                    }
                }
                // Only rows changed in this pass are saved, through the same UpdateAADToDataBase
                // path used by the main run.
                var rows = (from row in AADCacheData.AsEnumerable().Where(row => row.status == (int)crudStatus.update)
                            select row).ToList();
                if (rows.Count > 0)
                {
                    updated = true;
                    UpdateAADToDataBase(rows);
                }
            }
            return updated;
        }
        #endregion



    }
}
