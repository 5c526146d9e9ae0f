/*
 * Static helpers that read and write rows in an admin SQL database for the rest of the program.
 * They cover error logs, per-user personalization XML stored by user and key, scheduled jobs with
 * their audits and distribution targets, PII scan submissions, returns and quarantined documents,
 * user-rights mirror rows and hosted site-collection entries. Many methods open their own named
 * connection through OpenAdminConnection, run named SQL statements with a parameter dictionary and
 * close everything in finally. The PII, mirror and three-argument user-lookup helpers instead use
 * a caller's WebDataManager and connection name, so opening, closing and reader disposal stay with
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Threading;
using System.Xml;
using Belvovan.AdminUtils;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPObjects;
using xcStandardLib;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;

namespace quaveRex.Logic.CommonProcessing
{
    /// <summary>
    /// Holds no instance state; every member is static, and connections live only inside each call
    /// or in a manager the caller passes in.
    /// </summary>
    public class CommonC
    {
        /// <summary>
        /// Configuration name of the admin connection string. OpenAdminConnection passes it to
        /// OpenConnection, so changing it redirects the helpers that go through
        /// OpenAdminConnection; LogError uses the same name as a literal and would not follow.
        /// </summary>
        public static string xcAdminConn = "xcAdminConnectionString";
        public const int DBMajorVersion = 4;
        public const int DBMinorVersion = 0;

        /// <summary>
        /// Opens the admin database on a manager the caller owns, registering it under conName so
        /// later calls on that manager refer to it by that name.
        /// </summary>
        public static void OpenAdminConnection(string conName, xcDataManager dbMan)
        {
            OpenConnection(xcAdminConn, conName, dbMan);
        }
        /// <summary>
        /// Looks up the connection string by its configuration name and opens it on dbMan under
        /// conName, with both steps inside RunWithElevatedPrivileges rather than under the current
        /// user's rights.
        /// </summary>
        public static void OpenConnection(string ConnectionStringName, string conName, xcDataManager dbMan)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                 string conStr = GetConnectionString(ConnectionStringName);
                dbMan.OpenConnection(conName, conStr);
             
            }, false);
        }
        

        /// <summary>
        /// Creates a fresh WebDataManager with the admin database open under conName. The caller
        /// owns it and must close it, which the helpers below do with CloseAll or CloseConnection
        /// in finally.
        /// </summary>
        public static WebDataManager OpenAdminConnection(string conName)
        {
            WebDataManager dbMan = new WebDataManager();
            OpenAdminConnection(conName, dbMan);
            return dbMan;
        }

        /// <summary>
        /// Delegates to CoreCommon.GetConnectionString; no caching or change of the value happens
        /// here.
        /// </summary>
        public static string GetConnectionString(string sName)
        {
            return galsaRio.Logic.CoreCommon.GetConnectionString(sName); 
        }

        /// <summary>
        /// If connection string for  Admin is created by xcConfiguration tool, username and password can be missing
        /// Update the connection string with cloud connection standardized username and password
        /// In the cloud environment, we only use sql
        /// </summary>
        public static string UpdateAdminConnectionString(string connString, string cbConnnectionString, TraceSwitch traceSwitch)
        {


            // Parsing the string lets credentials be inspected and replaced by keyword rather than
            // by text search.
            System.Data.SqlClient.SqlConnectionStringBuilder sb = new System.Data.SqlClient.SqlConnectionStringBuilder(connString);
            // Only a SQL-authentication string with no password is changed; with integrated
            // security or a password already present the input comes back untouched. Example:
            // "Data Source=s;Initial Catalog=d;User ID=u" has no password, so it enters this
            // branch.
            if (!sb.IntegratedSecurity && string.IsNullOrEmpty(sb.Password))
            {
                // First choice: copy user and password from the second connection string, whatever
                // server or database that string names.
                if (!string.IsNullOrEmpty(cbConnnectionString))
                {
                    System.Data.SqlClient.SqlConnectionStringBuilder cb = new System.Data.SqlClient.SqlConnectionStringBuilder(cbConnnectionString);
                    sb.UserID = cb.UserID;
                    sb.Password = cb.Password;
                    // The original connection string is added to the trace only when the DEVENV
                    // app setting is exactly "true", and the copied password is masked as **** in
                    // it; otherwise only the message is written.
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Connection string for SQL Server authentication was updated "
                        + ((galsaRio.Logic.CoreCommon.getAppSettings("DEVENV") == "true") ? ": " + connString.Replace(cb.Password, "****") : ""), traceSwitch);
                }
                else if (galsaRio.Logic.CoreCommon.isUseSQLAccount())
                {
                    // Second choice, reached only when no second string was given and
                    // CoreCommon.isUseSQLAccount() is true: credentials come from the SQL operator
                    // account.
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Getting SQL operator credentials from Secure Store", traceSwitch);
                    ADCredentials cred = CPOperator.GetSQLOperator();
                    // Credentials are applied only when a password came back; with an empty
                    // password the builder keeps its original user and still has no password.
                    if (!string.IsNullOrEmpty(cred.Password))
                    {
                        sb.UserID = cred.Username;
                        sb.Password = cred.Password;
                    }
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Connection string for SQL Server authentication was updated "
                        + ((galsaRio.Logic.CoreCommon.getAppSettings("DEVENV") == "true") ? ": " + connString.Replace(cred.Password, "****") : ""), traceSwitch);
                }
                // Reached in both credential branches and when neither applies, so the returned
                // text is the builder's normalized form even if nothing was copied; keyword
                // spelling and order can differ from the input.
                connString = sb.ConnectionString;
            }
            return connString;
        }

        //this is a helper function for LogError(string SessionId, string source, string message, string stackTrace, string user).
        public static void LogError(Exception e, string SessionId, string source)
        {
            // Only the message and stack trace are passed on; the exception type and any inner
            // exceptions are not recorded.
            string msg = e.Message;
            string stk = e.StackTrace;  
            // The user recorded is whoever SPAccessC.GetUserName reports for the current call, not
            // a parameter.
            LogError(SessionId, source, msg, stk, Belvovan.SPAccessCore.SPAccessC.GetUserName());
        }


        #region Personalization

        /// <summary>
        /// Writes one row through NEW_ERROR on a private "ErrorReporting" connection to the admin
        /// database. The whole body sits in a try whose catch writes the failure to trace, so a
        /// logging problem does not propagate to the code that was reporting an error.
        /// </summary>
        public static void LogError(string SessionId, string source, string message, string stackTrace, string user)
        {
            try
            {
                // A new manager is used rather than a caller's, so the log write stays out of any
                // transaction the caller has open on its own manager.
                WebDataManager dbman = new WebDataManager();
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    dbman.OpenConnection("ErrorReporting", GetConnectionString("xcAdminConnectionString"));
                }, false);
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                if (string.IsNullOrEmpty(SessionId))
                    hshParm.Add("'@SessionGuid'", "NULL");
                else
                    hshParm.Add("@SessionGuid", SessionId);
                hshParm.Add("@Source", source);
                hshParm.Add("@ErrorMsg", message.Replace("'", "''"));
                // A null stack trace becomes an empty string so LimitDataString and Replace below
                // get a non-null value.
                string stk = "";
                if (stackTrace != null)
                {
                    stk = stackTrace;
                }
                string slimitedStack = galsaRio.Logic.CoreCommon.LimitDataString(stk, 0);
                hshParm.Add("@ErrorStack", slimitedStack.Replace("'", "''"));
                hshParm.Add("@User", user);
                // Each error row is tagged with the current farm id in string form.
                string sFarmID = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
                hshParm.Add("@FARMGUID", sFarmID);
                try
                {

                    dbman.ExecuteSQL("ErrorReporting", "SQL", "NEW_ERROR", hshParm);
                }
                finally
                {
                    // Closes the connection whether or not the insert succeeded; an exception from
                    // the insert still reaches the outer catch and is traced.
                    dbman.CloseAll();
                }
            }
            catch (Exception ex)
            {
                // Traced at Info level with a local timestamp prefix; only the logging failure is
                // written here, not the error that was being reported.
                LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString() + ": -Logging failed -" + ex.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
        }

        /// <summary>
        /// Replaces a user's stored XML under key with xdoc, or only deletes it when xdoc is null,
        /// as one transaction: delete, optional insert, commit, and on any failure rollback, log
        /// and rethrow wrapped. With neither a manager nor a connection name, a
        /// PersonalizationConnection is opened here and closed in finally; a supplied manager is
        /// left open.
        /// </summary>
        public static void SetOrDeletePersonalInfo(XmlDocument xdoc, string userName, string conName, WebDataManager dbman, string key)
        {
            bool closeCon = false;
            // An empty user name is rejected before any connection is opened.
            if (string.IsNullOrEmpty(userName))
                throw new Exception("SetPersonalInfo: user name is empty");
            if (dbman == null && string.IsNullOrEmpty(conName))
            {
                conName = "PersonalizationConnection";
                closeCon = true;
                dbman = OpenAdminConnection(conName);
            }
            // The transaction is started on conName, so a caller passing its own manager must
            // already have a connection open under that name.
            dbman.BeginTransaction(conName);
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                string sql = "DELETE_PERSON_INFO";
                // The literal ANYUSERNAME selects DELETE_ANYBODY_PERSON_INFO, which gets no
                // @UserId parameter, so no user id is looked up or created for it.
                if (userName == "ANYUSERNAME")
                    sql = "DELETE_ANYBODY_PERSON_INFO";
                else
                    hshParm.Add("@UserId", GetUserId(userName, dbman, conName));
                hshParm.Add("@key", key);
                // Deleting first lets one method serve both set and delete; with xdoc null this is
                // the only statement run.
                dbman.ExecuteSQL(conName, "SQL", sql, hshParm);
                if (xdoc != null)
                {
                    // @Info joins the same dictionary, so the insert also receives @UserId and
                    // @key. Single quotes in the XML are swapped for the @@singlequote@@ token
                    // before storage.
                    hshParm.Add("@Info", xdoc.OuterXml.Replace("'", "@@singlequote@@"));
                    dbman.ExecuteSQL(conName, "SQL", "INSERT_PERSON_INFO", hshParm);
                }
                dbman.CommitTransaction(conName);
            }
            catch (Exception e)
            {
                // Rolled back first; LogError uses its own connection, so the log row survives
                // even though this transaction is undone.
                dbman.RollbackTransaction(conName);
                CommonC.LogError(e, "", "SetPersonalInfo");
                // Rethrown with the cause as InnerException so callers still see the failure after
                // the rollback.
                throw new Exception("SetPersonalInfo:", e);
            }
            finally
            {
                // Only a connection opened in this method is closed; a caller's manager keeps its
                // connection.
                if (closeCon)
                    dbman.CloseConnection(conName);
            }
        }

        /// <summary>
        /// Returns the numeric id for a user name, creating the user row with INSERT_USER when
        /// GET_USER finds none and then calling itself to read the new id. Queries run on the
        /// caller's manager and connection, which may be inside SetOrDeletePersonalInfo's
        /// transaction.
        /// </summary>
        public static int GetUserId(string userName, WebDataManager dbman, string conName)
        {
            var hshUsers = (Dictionary<string, int>)xcCache.getStoredCacheObject("xcAdminUsers", false);
            hshUsers = new Dictionary<string, int>();
            xcCache.StoreCacheObject(hshUsers, "xcAdminUsers", galsaRio.Logic.CoreCommon.GetApplicationTimeout());

            string username = userName.ToLower();
            if (!hshUsers.ContainsKey(username) && Monitor.TryEnter(hshUsers, 100))
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@userName", username);
                CPSqlDataReader dr = null;
                try
                {
                    dr = dbman.GetDatareader(conName, "SQL", "GET_USER", hshParm);
                    int ret = 0;
                    // A missing row or a DBNull id leaves the name out of the dictionary, which
                    // sends control to the insert below.
                    if (dr.Read() && !(dr[0] is DBNull))
                    {
                        dbman.WriteEndTime();
                        ret = (int)dr[0];
                        hshUsers.Add(username, ret);
                    }
                }
                finally
                {
                    // Releases the lock and closes the reader before the insert, so INSERT_USER
                    // runs on a connection with no reader still open.
                    Monitor.Exit(hshUsers);
                    if (dr != null)
                        dr.Close();
                }
                if (!hshUsers.ContainsKey(username))
                {
                    // An insert that reports zero or fewer affected rows throws; otherwise the
                    // recursive call re-runs GET_USER to pick up the new id.
                    if (dbman.ExecuteSQL(conName, "SQL", "INSERT_USER", hshParm) <= 0)
                        throw new Exception("Cannot insert a new user:" + userName);
                    else
                        return GetUserId(userName, dbman, conName);
                }
            }
            return hshUsers[username];
        }
        /// <summary>
        /// Works out an icon path with sAdd inserted before the extension. Example: type "LIB"
        /// forces "images/Documents.gif", and sAdd "_Disabled" turns it into
        /// "images/Documents_Disabled.gif"; passing that result again changes nothing, since the
        /// case-insensitive EndsWith check finds the suffix already there.
        /// </summary>
        public static string AlterImage(string image, string type, string sAdd)
        {
            // Types other than LIB and LIST keep the image passed in.
            if (type == "LIB")
                image = "images/Documents.gif";
            else if (type == "LIST")
                image = "images/Lists.png";
            int dotIndex = image.LastIndexOf(".");
            // A path with no dot, or whose last dot is its first character, gets no suffix.
            if (dotIndex > 0)
            {
                string newImage = image.Substring(0, dotIndex);
                if (!newImage.ToLower().EndsWith(sAdd.ToLower()))
                    image = newImage + sAdd + image.Substring(dotIndex);
            }
            // After suffixing, one specific disabled icon name is mapped to another; for any other
            // name this Replace changes nothing.
            image = image.Replace("site_notinherited_Disabled.png", "site_root_Disabled.png");

            return image;
        }

        /// <summary>
        /// Builds the root tree node for the current farm: the farm id comes from SPAccessC, the
        /// farm record from Linq.GetFarm, and that record's GUID, name and URL are copied onto the
        /// node. The other constructor arguments are fixed values, not taken from the farm.
        /// </summary>
        public static galsaRio.Logic.PTTreeNode getFarmNode()
        {
            Guid idFarm = Belvovan.SPAccessCore.SPAccessC.GetFarmId();
            galsaRio.Logic.xcFarm pFARM = galsaRio.Logic.Linq.GetFarm(idFarm.ToString(), null);

            return new galsaRio.Logic.PTTreeNode(1, idFarm, "FARM", pFARM.FARMNAME
                     , "", 1)
            {
                FARMGUID = pFARM.FARMGUID
               ,
                FARMNAME = pFARM.FARMNAME
                  ,
                url = pFARM.URL
            };
        }

        /// <summary>
        /// Opens the given logging database, reads its earliest entry date with GET_MinMaxTime and
        /// reports whether GivenDate falls on or after midnight of that date. Any exception gives
        /// false, and the reader and connection are released in finally.
        /// </summary>
        public static bool CheckForLogging(string sLoggingConnString, DateTime GivenDate)
        {
            string sLoggingConnName = "WSSLoggingConn";

            xcDataManager dbMan = new xcDataManager();
            CPSqlDataReader dr = null;

            try
            {
                dbMan.OpenConnection(sLoggingConnName, sLoggingConnString);
                dr = dbMan.GetDatareader(sLoggingConnName, "SQL_14", "GET_MinMaxTime");

                // DateTime.MaxValue stands in for "no data": with no row or a NULL MinDate, only a
                // GivenDate on the last representable day would pass.
                DateTime minDate = DateTime.MaxValue;
                if (dr.Read())
                {
                    minDate = (dr["MinDate"] is DBNull) ? DateTime.MaxValue : (DateTime)dr["MinDate"];
                }

                // Only the date part of the minimum is compared. Example: earliest entry at 14:30
                // on some day and GivenDate at 09:00 that same day: GivenDate is later than that
                // day's midnight, so the result is true; a GivenDate on the previous day gives
                // false.
                int returnCode = DateTime.Compare(GivenDate, minDate.Date);
                if (returnCode == 1 || returnCode == 0)
                    return true;
                else return false;
            }
            catch
            {
                // Connection, query and cast failures all count as having no logging data.
                return false;
            }
            finally
            {
                if (dr != null)
                    dr.Close();
                dbMan.CloseConnectionIfExists(sLoggingConnName);
            }
        }
        #endregion

        #region EDMSchedule

        /// <summary>
        /// Returns the first column of GET_CURRENT_AUDIT_ID's first row for the job, or 0 when no
        /// row comes back; insertJobAudit calls it right after its insert to hand back the new
        /// audit id.
        /// </summary>
        public static int GetCurrentAuditId(int nJob)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            int nRet = 0;
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJob);
                CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "GET_CURRENT_AUDIT_ID", hshParm);
                if (dr.Read())
                {
                    nRet = (int)dr[0];
                }
                dr.Close();
            }
            finally
            {
                dbMan.CloseAll();
            }
            return nRet;
        }

        /// <summary>
        /// Looks up a user id by name without creating anything, returning 0 when GET_USER finds no
        /// row. Unlike the three-argument overload, the name is passed as given, not lower-cased,
        /// and no dictionary is consulted.
        /// </summary>
        public static int GetUserId(string sUser)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            int nUserId = 0;
            // Runs the query inside an elevated block, and the connection is closed in finally
            // within that block before the id is returned.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();
                    hshParm.Add("@userName", sUser);
                    CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "GET_USER", hshParm);
                    if (dr.Read())
                    {
                        nUserId = (int)dr[0];
                    }
                    dr.Close();
                }
                finally
                {
                    dbMan.CloseAll();
                }
            }, false);
            return nUserId;
        }

        /// <summary>
        /// True when CHECK_JOB_HISTORY_BY_JOB_ID's first column is above zero; no row counts as
        /// zero, so an unknown job reports no history.
        /// </summary>
        public static bool isThereHistory(int nJobId)
        {
            bool retVal = false;
            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            int cnt = 0;
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobId);
                CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "CHECK_JOB_HISTORY_BY_JOB_ID", hshParm);
                if (dr.Read())
                {
                    cnt = (int)dr[0];
                }
                dr.Close();
            }
            finally
            {
                dbMan.CloseAll();
            }
            if (cnt > 0)
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Maps the reader's current row to a job contract without advancing it, so callers must
        /// call Read first. Columns cast directly, such as SchedStartDtTime, UserId,
        /// ScheduledJobId, JobName, JobScope, JobType and ParentJobId, throw InvalidCastException
        /// when they hold DBNull; columns read through xc2string or xc2long are converted by those
        /// helpers instead.
        /// </summary>
        public static xcJobDataContract GetJobFromDR(CPSqlDataReader dr)
        {
            xcJobDataContract job = new xcJobDataContract();
            job.Active = Convert.ToBoolean(dr["Active"]);
            job.Recurring = Convert.ToBoolean(dr["Recurring"]);
            job.bIncludeStamp = Convert.ToBoolean(galsaRio.Logic.CoreCommon.xc2long(dr["IncludeDateTimeStamp"]));
            job.dtSchedStart = (DateTime)dr["SchedStartDtTime"];
            // A NULL next-run time falls back to the scheduled start, and a NULL end becomes
            // DateTime.MaxValue, meaning no end.
            job.dtNextRun = (dr["NextRunDtTime"] is DBNull) ? job.dtSchedStart : (DateTime)dr["NextRunDtTime"];
            job.dtSchedEnd = (dr["SchedEndDtTime"] is DBNull) ? DateTime.MaxValue : (DateTime)dr["SchedEndDtTime"];
            job.nInterval = (int)galsaRio.Logic.CoreCommon.xc2long(dr["Interval"]);
            job.nUserId = (int)dr["UserId"];
            job.nScheduledJobId = (int)dr["ScheduledJobId"];
            job.sJobCode = galsaRio.Logic.CoreCommon.xc2string(dr["JobCode"]);
            job.sJobName = (string)dr["JobName"];
            job.sScheduleJobText = galsaRio.Logic.CoreCommon.xc2string(dr["ScheduleJobText"]);
            job.sJobScopeXml = (string)dr["JobScope"];
            string jobType = (string)dr["JobType"];
            // A job type containing "Sandbox" sets IsSandboxJob and is stored without that word.
            // Example: "ReportSandbox" gives IsSandboxJob true and sJobType "Report"; "Report"
            // stays as is with the flag false. The match is case-sensitive, so "sandbox" is not
            // detected.
            job.IsSandboxJob = jobType.Contains("Sandbox");
            if (job.IsSandboxJob)
            {
                jobType = jobType.Replace("Sandbox", string.Empty);
            }
            job.sJobType = jobType;
            job.sOutputFileName = galsaRio.Logic.CoreCommon.xc2string(dr["OutputFileName"]);
            job.sReportFormat = galsaRio.Logic.CoreCommon.xc2string(dr["ReportFormat"]);
            job.sParmXml = galsaRio.Logic.CoreCommon.xc2string(dr["ParameterList"]);
            job.sIntervalType = galsaRio.Logic.CoreCommon.xc2string(dr["IntervalType"]);
            job.sScheduleStatus = galsaRio.Logic.CoreCommon.xc2string(dr["ScheduleStatus"]);
            job.distToAdmins = Convert.ToBoolean(dr["DistToAdmins"]);
            job.distToSiteAdmins = Convert.ToBoolean(dr["DistToSiteCollAdmins"]);
            job.runByHierarchy = Convert.ToBoolean(dr["RunByHierarchy"]);
            job.parentJobId = (int)dr["ParentJobId"];
            job.bUseListVersioning = Convert.ToBoolean(galsaRio.Logic.CoreCommon.xc2long(dr["UseListVersioning"]));
            return job;
        }

        /// <summary>
        /// Returns the job with that id, or a freshly constructed contract when GET_SCHEDULE_BY_ID
        /// returns no row, so the result is never null.
        /// </summary>
        public static xcJobDataContract GetJobScheduleById(int nJobNo)
        {
            xcJobDataContract jr = new xcJobDataContract();

            WebDataManager dbMan = OpenAdminConnection("DBCONN");

            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "GET_SCHEDULE_BY_ID", hshParm);

                if (dr.Read())
                {
                    jr = GetJobFromDR(dr);
                    jr.sScheduleStatus = galsaRio.Logic.CoreCommon.xc2string(dr["ScheduleStatus"]);
                }
                dr.Close();
            }
            finally
            {
                dbMan.CloseAll();
            }
            return jr;
        }

        /// <summary>
        /// True when CHECK_ACTIONTAKEN returns at least one row for the submission id; the row's
        /// contents are not read.
        /// </summary>
        public static bool checkActionTakenId(string subDocId)
        {
            string dbConn = "chkact";
            WebDataManager dbMan = OpenAdminConnection(dbConn);
            bool found = false;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    Dictionary<string, object> hshParm = new Dictionary<string, object>();
                    hshParm.Add("@cpDocPiiSubmissionId", subDocId);
                    CPSqlDataReader dr = dbMan.GetDatareader(dbConn, "SQL", "CHECK_ACTIONTAKEN", hshParm);
                    if (dr.Read())
                    {
                        found = true;
                    }
                    dr.Close();
                }
                finally
                {
                    dbMan.CloseAll();
                }
            }, false);
            return found;
        }

        #region BigDataScheduler
        public static int InsertScheduleRow(Dictionary<string, object> hshParm)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            int nRet = 0;
            string sFarmID = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();

            if (!hshParm.ContainsKey("@Interval"))
            {
                hshParm.Add("@Interval", 0);
            }
            if (!hshParm.ContainsKey("@TypeInterval"))
            {
                hshParm.Add("@TypeInterval", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@ReportFormat"))
            {
                hshParm.Add("@ReportFormat", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@Parms"))
            {
                hshParm.Add("@Parms", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@JobName"))
            {
                hshParm.Add("@JobName", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@ScheduleJobText"))
            {
                hshParm.Add("@ScheduleJobText", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@xcGovPolicyInstanceId"))
            {
                hshParm.Add("@xcGovPolicyInstanceId", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@ProvisionRequestKey"))
            {
                hshParm.Add("@ProvisionRequestKey", "@@NULL@@");
            }
            if (!hshParm.ContainsKey("@xcDynamicDataContractId"))
            {
                hshParm.Add("@xcDynamicDataContractId", "@@NULL@@");
            }
            try
            {
                // Added inside the try so the connection is still closed in finally if this Add
                // throws on a duplicate key.
                hshParm.Add("@FARMGUID", sFarmID);
                nRet = dbMan.ExecuteSQL("DBCONN", "SQL", "INSERT_SCHEDULE_REQUEST", hshParm, true);
            }
            finally
            {
                dbMan.CloseAll();
            }
            return nRet;
        }

        /// <summary>
        /// Writes an audit row for a job run with the given status, scope and parameters, stamping
        /// start and end with the same local time, then returns the job's current audit id via
        /// GetCurrentAuditId. The insert's connection is closed before that second call opens its
        /// own, so the id depends on GET_CURRENT_AUDIT_ID seeing the row just written.
        /// </summary>
        public static int insertJobAudit(int nJobNo, string sJobStatus, string sTaskId, string xmlStringSelection, string xmlStringParms)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            DateTime dNow = DateTime.Now;
            // A null or empty task id is sent as the @@NULL@@ placeholder rather than as empty
            // text.
            if (string.IsNullOrEmpty(sTaskId))
                sTaskId = "@@NULL@@";
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                hshParm.Add("@JobStatus", sJobStatus);
                hshParm.Add("@Parms", xmlStringParms);
                hshParm.Add("@JobScope", xmlStringSelection);
                hshParm.Add("@TaskId", sTaskId);
                hshParm.Add("@StartJobDt", dNow);
                hshParm.Add("@EndJobDt", dNow);
                dbMan.ExecuteSQL("DBCONN", "SQL", "INSERT_JOB_AUDIT", hshParm);
            }
            finally
            {
                dbMan.CloseAll();
            }


            return GetCurrentAuditId(nJobNo);
        }

        /// <summary>
        /// Records one usage statistic for a job run: reads a stored stamp blob, wraps it in
        /// BelvovanValue for its ActivationKey, and passes that with the farm id, a new random key,
        /// job code and name, 0/1 flags for scheduler origin and business-administrator status, and
        /// the current UTC time to ProtoTypeInsertStats.
        /// </summary>
        public static void PutStatsInfoPlaceHolder(xcJobDataContract job, galsaRio.Logic.CPUserValues uv)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            byte[] ba = null;

            System.Guid FarmGuid = Belvovan.SPAccessCore.SPAccessC.GetFarmId();
            
            CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "SELECT_STAMP");
            if (dr.Read())
            {
                // GetBytes with a null buffer returns the field's length, which sizes the array;
                // the second call then copies the whole value into it. Example: a 256-byte stamp
                // gives a 256-element array filled from offset 0.
                ba = new byte[dr.GetBytes(0, 0, null, 0, Int32.MaxValue)];
                dr.GetBytes(0, 0, ba, 0, ba.Length);
            }
            dr.Close();
            dbMan.CloseAll();
            BelvovanValue av = new BelvovanValue(ba);
            System.Guid uKey;
            uKey = new Guid();
            uKey = Guid.NewGuid();
            string sActionStr = job.sJobCode;
            int JobTrueFalse = 0;
            // The stats row takes integers, so both booleans are turned into 1 or 0.
            if (job.IsFromScheduler)
            {
                JobTrueFalse = 1;
            }
            int IsTrue = 0;
            if (uv.isUserBusinessAdministrator)
                IsTrue = 1;
            // Converted to UTC, unlike the audit timestamps elsewhere in this class, which use
            // local time.
            DateTime dtNow = (DateTime.Now).ToUniversalTime();
            string ActNameStr = job.sJobName;
            ProtoTypeInsertStats(av, FarmGuid, uKey, sActionStr, JobTrueFalse, IsTrue, dtNow, ActNameStr);
        }

        /// <summary>
        /// Inserts one INSERT_CP_STATS row on a separate statistics database named by its own
        /// connection string. Errors from building parameters or from the insert are caught and
        /// dropped, so they do not reach the job; the connection is opened before the try, so a
        /// failure to open does propagate.
        /// </summary>
        static void ProtoTypeInsertStats(BelvovanValue va, System.Guid farmguid, Guid keyguid, string action, int jobid, int isBA, DateTime dtNow, string actName)
        {
            WebDataManager wd = new WebDataManager();
            wd.OpenConnection("STATS", GetConnectionString("ControlPointStats"));
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            try
            {
                hshParm.Add("@FarmGuid", farmguid);
                hshParm.Add("@ActivationKey", va.ActivationKey);
                hshParm.Add("@OpTime", dtNow);
                hshParm.Add("@Action", action);
                hshParm.Add("@ActionName", actName);
                hshParm.Add("@isBA", isBA);
                hshParm.Add("@IsScheduled", jobid);
                hshParm.Add("@keyguid", keyguid);
                wd.ExecuteSQLWParams("STATS", "SQL", "INSERT_CP_STATS", hshParm);
            }
            catch(Exception e)
            {
                string msg = e.Message;
            }
            finally
            {
                wd.CloseAll();
            }
        }

        /// <summary>
        /// Sets the final status, message, task id and local end time on one audit row. A null
        /// message is stored as empty text, and one longer than 2000 characters is cut to its first
        /// 2000; a 2500-character stack dump keeps characters 0 through 1999.
        /// </summary>
        public static void updateJobAuditById(int nAuditId, string sJobStatus, string sMessage, string sTaskId)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            // Null or empty task ids become the placeholder, as in insertJobAudit.
            if (string.IsNullOrEmpty(sTaskId))
                sTaskId = "@@NULL@@";
            DateTime dNow = DateTime.Now;
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                if (sMessage == null)
                {
                    sMessage = "";
                }
                else if (sMessage.Length > 2000)
                {
                    sMessage = sMessage.Substring(0, 2000);
                }
                hshParm.Add("@JobStatus", sJobStatus);
                hshParm.Add("@ErrorMessage", sMessage);
                hshParm.Add("@AuditId", nAuditId);
                hshParm.Add("@TaskId", sTaskId);
                hshParm.Add("@EndJobDt", dNow);
                dbMan.ExecuteSQL("DBCONN", "SQL", "UPDATE_JOB_AUDIT_BY_ID", hshParm);
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        /// <summary>
        /// Updates only the active flag, next run time and status of a job; nActive is sent as
        /// passed, so callers supply the 0/1 form themselves.
        /// </summary>
        public static void updateJobScheduleLimited(int nJobNo, int nActive, DateTime dtNext, string sScheduleStatus)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                hshParm.Add("@Active", nActive);
                hshParm.Add("@NextRunDt", dtNext);
                hshParm.Add("@ScheduleStatus", sScheduleStatus);
                dbMan.ExecuteSQL("DBCONN", "SQL", "UPDATE_SCHEDULE_LIMITED", hshParm);
            }
            finally
            {
                dbMan.CloseAll();
            }
        }
        #endregion
        
        /// <summary>
        /// Replaces only the parameter-list XML of a job, leaving every other column to
        /// UPDATE_SCHEDULEDATA_LIMITED's own definition.
        /// </summary>
        public static void updateJobScheduleDataLimited(int nJobNo, string sParmXml)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                hshParm.Add("@ParameterList", sParmXml);
                dbMan.ExecuteSQL("DBCONN", "SQL", "UPDATE_SCHEDULEDATA_LIMITED", hshParm);
            }
            finally
            {
                dbMan.CloseAll();
            }
        }



        public static void updateJobSchedule(int nJobNo, xcJobDataContract jdc)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            int nRecur = 0;
            int nActive = 0;
            int nTS = 0;
            int nSendAdmin = 0;
            int nSendSCA = 0;
            int nHierarch = 0;
            int nUseVersion = 0;
            if (jdc.Recurring)
                nRecur = 1;
            if (jdc.Active)
                nActive = 1;
            if (jdc.bIncludeStamp)
                nTS = 1;
            if (jdc.runByHierarchy)
                nHierarch = 1;
            if (jdc.distToAdmins)
                nSendAdmin = 1;
            if (jdc.distToSiteAdmins)
                nSendSCA = 1;
            if (jdc.bUseListVersioning)
                nUseVersion = 1;

            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                hshParm.Add("@NextRunDt", jdc.dtNextRun);
                hshParm.Add("@Parms", jdc.sParmXml);
                hshParm.Add("@JobScope", jdc.sJobScopeXml);
                hshParm.Add("@JobType", jdc.sJobType);
                hshParm.Add("@JobCode", jdc.sJobCode);
                hshParm.Add("@ReportFormat", jdc.sReportFormat);
                hshParm.Add("@JobName", jdc.sJobName);
                hshParm.Add("@TypeInterval", jdc.sIntervalType);
                hshParm.Add("@OutputFileName", jdc.sOutputFileName);
                hshParm.Add("@Interval", jdc.nInterval);
                hshParm.Add("@ScheduleJobText", jdc.sScheduleJobText);
                hshParm.Add("@UserId", jdc.nUserId);
                hshParm.Add("@Active", nActive);
                hshParm.Add("@Recurring", nRecur);
                hshParm.Add("@IncludeDateTimeStamp", nTS);

                hshParm.Add("@SchedStartDtTime", jdc.dtSchedStart);
                hshParm.Add("@SchedEndDtTime", jdc.dtSchedEnd);
                hshParm.Add("@ParameterList", jdc.sParmXml);
                hshParm.Add("@FARMGUID", jdc.sFarmGuid);
                hshParm.Add("@ScheduleStatus", jdc.sScheduleStatus);
                hshParm.Add("@ParentJobId", jdc.parentJobId);
                hshParm.Add("@DistToAdmins", nSendAdmin);
                hshParm.Add("@DistToSiteCollAdmins", nSendSCA);
                hshParm.Add("@RunByHierarchy", nHierarch);
                hshParm.Add("@UseListVersioning", nUseVersion);
                hshParm.Add("@xcGovPolicyInstanceId", "null");
                dbMan.ExecuteSQL("DBCONN", "SQL", "UPDATE_SCHEDULE", hshParm);
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        public static void updateJobDistribution(int nJobNo, List<xcJobDistributionData> jobdist)
        {
            updateJobDistribution(nJobNo, jobdist, true);
        }

        public static void updatePolicyDistribution(int nJobNo, List<xcJobDistributionData> jobdist)
        {
            updateJobDistribution(nJobNo, jobdist, false);
        }

        /// <summary>
        /// Updates each distribution entry in turn on one shared admin connection. Every entry is
        /// first normalized in place on the caller's objects, a zero sequence becoming 1 and an
        /// empty type "Both"; a failure on one entry is only traced, so later entries are still
        /// attempted. An empty list just opens and closes the connection.
        /// </summary>
        public static void updateJobDistribution(int nJobNo, List<xcJobDistributionData> jobdist, bool isScheduledJob)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");

            xcJobDistributionData jd = null;
            string sSqlName = (isScheduledJob) ? "UPDATE_JOB_DISTRIBUTION" : "UPDATE_POLICY_DISTRIBUTION";
            for (int i = 0; i < jobdist.Count; i++)
            {
                jd = jobdist[i];
                if (jd.nSequence == 0)
                    jd.nSequence = 1;
                if (string.IsNullOrEmpty(jd.sDistType))
                    jd.sDistType = "Both";
                try
                {
                    RecordDistribution(nJobNo, jd,isScheduledJob, dbMan, sSqlName);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "Error in distribution update routine " + ex.Message, Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
                }
            }
            if (dbMan != null)
                dbMan.CloseAll();
        }

        /// <summary>
        /// Runs only DELETE_SCHEDULE_BY_ID; distribution rows are removed separately by
        /// deleteJobDistributionByJob.
        /// </summary>
        public static void deleteScheduledJobById(int nJobNo)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@ScheduledJobId", nJobNo);
                dbMan.ExecuteSQL("DBCONN", "SQL", "DELETE_SCHEDULE_BY_ID", hshParm);

            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        public static int insertPolicyDistribution(int nJobNo, xcJobDistributionData jd)
        {
            return insertJobDistribution(nJobNo, jd, false);
        }

        public static int insertJobDistribution(int nJobNo, xcJobDistributionData jd)
        {
            return insertJobDistribution(nJobNo, jd, true);
        }

        public static void deleteJobDistributionByJob(int nJobNo, bool isScheduledJob)
        {

            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                string sDistTable = string.Empty;
                if (isScheduledJob)
                {
                    hshParm.Add("@ScheduledJobId", nJobNo);
                    sDistTable = "DELETE_JOB_DISTRIBUTION_BY_ID";
                }
                else
                {
                    hshParm.Add("@PolicyId", nJobNo);
                    sDistTable = "DELETE_JOB_DISTRIBUTION_BY_POLICY_ID";
                }
                dbMan.ExecuteSQL("DBCONN", "SQL", sDistTable, hshParm);

            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        /// <summary>
        /// Opens its own admin connection, inserts one entry through RecordDistribution with the
        /// job or policy INSERT statement, and returns RecordDistribution's result. Entries are not
        /// normalized here as updateJobDistribution does, so a zero sequence or empty type is sent
        /// unchanged.
        /// </summary>
        public static int insertJobDistribution(int nJobNo, xcJobDistributionData jd, bool isScheduledJob)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            string sSqlName = (isScheduledJob)?"INSERT_JOB_DISTRIBUTION" : "INSERT_POLICY_DISTRIBUTION";
            int ret = 0;
            try
            {
                ret = RecordDistribution(nJobNo, jd,isScheduledJob, dbMan, sSqlName);
            }
            finally
            {
                if (dbMan != null)
                    dbMan.CloseAll();
            }
            return ret;
        }

        public static int RecordDistribution(int nJobNo, xcJobDistributionData jd, bool isScheduledJob, WebDataManager dbMan, string sSQLName)
        {

            string sEmailSubjectLine = "@@NULL@@";
            string sEmailMessageText = "@@NULL@@";
            string sEmailAddr = "@@NULL@@";
            string sFarmURL = "@@NULL@@";
            string sListGuid = "@@NULL@@";
            string sSiteGuid = "@@NULL@@";
            string sWebGuid = "@@NULL@@";
            string sFolderUrl = "@@NULL@@";

            if (!string.IsNullOrEmpty(jd.sFarmUrl))
                sFarmURL = jd.sFarmUrl;

            if (!string.IsNullOrEmpty(jd.sListGuid))
                sListGuid = jd.sListGuid;

            if (!string.IsNullOrEmpty(jd.sSiteGuid))
                sSiteGuid = jd.sSiteGuid;

            if (!string.IsNullOrEmpty(jd.sWebGuid))
                sWebGuid = jd.sWebGuid;

            if (!string.IsNullOrEmpty(jd.sFolderUrl))
                sFolderUrl = jd.sFolderUrl;

            if (!string.IsNullOrEmpty(jd.sEmailSubjectLine))
                sEmailSubjectLine = jd.sEmailSubjectLine;

            if (!string.IsNullOrEmpty(jd.sEmailMessageText))
                sEmailMessageText = jd.sEmailMessageText;

            if (!string.IsNullOrEmpty(jd.sEmailTo))
                sEmailAddr = jd.sEmailTo;

            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@Id", nJobNo);
            // Only scheduled-job statements take a sequence, so policy entries get no @Sequence
            // parameter.
            if (isScheduledJob)
            {
                hshParm.Add("@Sequence", jd.nSequence);
            }
            hshParm.Add("@DistType", jd.sDistType);
            hshParm.Add("@EmailAddress", sEmailAddr);
            hshParm.Add("@FARMURL", sFarmURL);
            hshParm.Add("@EmailSubjectLine", sEmailSubjectLine);
            hshParm.Add("@EmailMessageText", sEmailMessageText);
            hshParm.Add("@SITEGUID", sSiteGuid);
            hshParm.Add("@LISTGUID", sListGuid);
            hshParm.Add("@WEBGUID", sWebGuid);
            hshParm.Add("@FOLDERURL", sFolderUrl);
            return dbMan.ExecuteSQL("DBCONN", "SQL", sSQLName, hshParm);
        }

        /// <summary>
        /// Replaces the email address list on the job's distribution row with sequence 1.
        /// </summary>
        public static int updateJobEmail(int nJobNo, string sEmailSendToList)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");

            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            string sSqlName = "UPDATE_JOB_DISTRIBUTION_EMAIL";
            hshParm.Add("@ScheduledJobId", nJobNo);
            hshParm.Add("@Sequence", 1);
            hshParm.Add("@EmailAddress", sEmailSendToList);

            int ret = 0;
            try
            {
                dbMan.ExecuteSQL("DBCONN", "SQL", sSqlName, hshParm);
            }
            finally
            {
                if (dbMan != null)
                    dbMan.CloseAll();
            }
            return ret;
        }

        /// <summary>
        /// Reads the distribution rows for a job or policy into contracts. DistType decides which
        /// fields are filled: "Email" fills subject, text and addresses; "List" fills farm URL,
        /// site, web and list GUIDs and folder; "Both" fills both groups; any other value fills
        /// neither.
        /// </summary>
        public static List<xcJobDistributionData> GetJobDistributionById(int nJobNo, bool isScheduledJob)
        {

            List<xcJobDistributionData> ret = new List<xcJobDistributionData>();
            xcJobDistributionData jd;
            WebDataManager dbMan = OpenAdminConnection("DBCONN");

            // The reader comes from ReadDistribution, which returns null when the query fails. The
            // admin connection opened above is closed once the rows are read.
            CPSqlDataReader dr = ReadDistribution(nJobNo, isScheduledJob, dbMan, "DBCONN");

            try
            {
            while (dr.Read())
            {
                jd = new xcJobDistributionData();
                jd.sDistType = "";
                jd.sDistType = (string)dr["DistType"];
                // A NULL sequence leaves nSequence at its default.
                if (dr["Sequence"] != System.DBNull.Value)
                {
                    jd.nSequence = (int)dr["Sequence"];
                }
                if (jd.sDistType == "Email" || jd.sDistType == "Both")
                {
                    jd.sEmailSubjectLine = galsaRio.Logic.CoreCommon.xc2string(dr["EmailSubjectLine"]);
                    jd.sEmailMessageText = galsaRio.Logic.CoreCommon.xc2string(dr["EmailMessageText"]);
                    jd.sEmailTo = galsaRio.Logic.CoreCommon.xc2string(dr["EmailAddress"]);
                }
                if (jd.sDistType == "List" || jd.sDistType == "Both")
                {
                    // FARMURL is skipped when NULL, while the GUID columns are turned into text
                    // directly, so a NULL GUID becomes an empty string.
                    if (dr["FARMURL"] != System.DBNull.Value)
                        jd.sFarmUrl = (dr["FARMURL"]).ToString();
                    jd.sListGuid = dr["LISTGUID"].ToString();
                    jd.sSiteGuid = dr["SITEGUID"].ToString();
                    jd.sWebGuid = dr["WEBGUID"].ToString();
                    jd.sFolderUrl = galsaRio.Logic.CoreCommon.xc2string(dr["FOLDERURL"]);
                }
                ret.Add(jd);
            }
            dr.Close();
            }
            finally
            {
                dbMan.CloseAll();
            }
            return ret;
        }

        /// <summary>
        /// Returns an open reader on dbMan for the job or policy distribution rows, or null after
        /// tracing the message if the query throws. The caller owns the reader and must close it.
        /// </summary>
        public static CPSqlDataReader ReadDistribution(int nJobNo, bool isScheduledJob, WebDataManager dbMan, string CONNAME)
        {
            CPSqlDataReader dr = null;
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@Id", nJobNo);
            string sSqlName = (isScheduledJob) ? "GET_JOB_DISTRIBUTION" : "GET_POLICY_DISTRIBUTION";
            try
            {
                dr = dbMan.GetDatareader(CONNAME, "SQL", sSqlName, hshParm);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "Problem reading distribution " + ex.Message, Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
            return dr;
        }

        public static List<xcJobDistributionData> GetPolicyDistributionById(int nJobNo)
        {
            return GetJobDistributionById(nJobNo, false);
        }

        public static List<xcJobDistributionData> GetJobDistributionById(int nJobNo)
        {
            return GetJobDistributionById(nJobNo, true);
        }

        #endregion

        #region PII

        /// <summary>
        /// Inserts the top-level row for a PII scan submission. A "Single" submission starts as
        /// "Pending", any other type as "Started", and an empty rule id is sent as the placeholder.
        /// It always uses the connection named "PII" on dbManPII; failures are traced at Error
        /// level and not rethrown.
        /// </summary>
        public static void InsertCpSubmission(string submissionid, string submissionType, string submissionName, string submissionText, string jobScope, string ruleid, string profileId, string userId, WebDataManager dbManPII)
        {
            string resultStatus = "Started";
            if (submissionType == "Single")
            {
                resultStatus = "Pending";
            }
            if (string.IsNullOrEmpty(ruleid))
                ruleid = "@@NULL@@";


            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            try
            {
                hshParm.Add("@SubmissionId", submissionid);
                hshParm.Add("@SubmissionType", submissionType);
                hshParm.Add("@SubmissionName", submissionName);
                hshParm.Add("@SubmissionText", submissionText);
                hshParm.Add("@JobScope", jobScope);
                hshParm.Add("@ResultStatus", resultStatus);
                hshParm.Add("@RuleId", ruleid);
                hshParm.Add("@ProfileId", profileId);
                hshParm.Add("@UserId", userId);
                dbManPII.ExecuteSQL("PII", "SQL", "INSERT_PiiSubmission", hshParm);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpPiiSubmission failed -" + e.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
        }

        public static galsaRio.Logic.FilePiiStatus GetFilePiiStatus(Dictionary<string, object> hshParm, WebDataManager dbManPII)
        {
            galsaRio.Logic.FilePiiStatus ts = new galsaRio.Logic.FilePiiStatus();
            ts.docReviewedBefore = false;
            int itemNo = 1;
            ts.docId = "";
            CPSqlDataReader dr = dbManPII.GetDatareader("PII", "SQL", "GET_Pii_Doc", hshParm);
            if (dr.Read())
            {
                ts.docReviewedBefore = true;
                ts.docId = dr["cpDocPiiId"].ToString();
                hshParm.Add("@cpDocPiiId", ts.docId);
            }
            dr.Close();
            ts.LastSubmitTime = DateTime.MinValue;
            if (ts.docReviewedBefore)
            {
                // Runs only for a known document and receives the @cpDocPiiId just added to the
                // dictionary.
                CPSqlDataReader itemNoReader = dbManPII.GetDatareader("PII", "SQL", "GET_CURRENT_SUBMISSION_ITEM_NO", hshParm);
                if (itemNoReader.Read())
                {
                    // When howManyRows is zero, the item number stays 1 and the last-submission
                    // fields keep their defaults.
                    if ((int)itemNoReader["howManyRows"] > 0)
                    {
                        itemNo = (int)itemNoReader["ItemNo"];
                        ts.LastSubmitTime = (DateTime)itemNoReader["LastInserted"];
                        ts.LastReason = itemNoReader["LastReason"].ToString();
                        itemNo = itemNo + 1;
                    }
                }
                itemNoReader.Close();
            }
            ts.nextSubItemNo = itemNo;
            return ts;
        }

        /// <summary>
        /// Adds the submission id, the per-document submission id and the item number to the
        /// caller's dictionary, which must not already hold them, then inserts the row; failures
        /// are traced at Error level, not rethrown.
        /// </summary>
        public static void InsertDocPiiSubmission(Dictionary<string, object> hshParm, WebDataManager dbManPII, string SubmissionId, string DocPIISubmissionId, int submissionItemNo)
        {
            hshParm.Add("@SubmissionId", SubmissionId);
            hshParm.Add("@cpDocPIISubmissionId", DocPIISubmissionId);
            hshParm.Add("@SubmissionItemNo", submissionItemNo);
            try
            {
                dbManPII.ExecuteSQL("PII", "SQL", "INSERT_DocPiiSubmission", hshParm);
            }
            catch (Exception e11)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPiiSubmission failed -" + e11.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
        }

        /// <summary>
        /// Inserts one PII finding for a document under a newly generated return id and reports
        /// success as a bool, false when the insert throws after tracing the error. The generated
        /// id is not returned to the caller.
        /// </summary>
        public static bool InsertCpDocPiiReturn(string docId, string docSubId, string fileName, string piiDetail, int weightNumber, string threatLevel, string returnId, WebDataManager dbmanFromMARS, string conn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            bool isSuccess = true;
            Guid ruleId = Guid.Empty;
            string ruleGuid = ruleId.ToString();
            Guid cpDocPiiReturnId = Guid.NewGuid();
            string strDocPiiReturnId = cpDocPiiReturnId.ToString();
            try
            {
                hshParm.Add("@cpDocPiiReturnId", strDocPiiReturnId);
                hshParm.Add("@cpDocPiiID", docId);
                hshParm.Add("@cpDocPiiSubmissionId", docSubId);
                hshParm.Add("@PiiDetail", piiDetail);
                hshParm.Add("@FileName", fileName);
                hshParm.Add("@WeightNumber", weightNumber);
                hshParm.Add("@SeverityLevel", threatLevel);
                hshParm.Add("@cpPiiRuleId", ruleGuid);
                dbmanFromMARS.ExecuteSQL(conn, "SQL", "INSERT_DOC_PII_Return", hshParm);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPiiReturn failed -" + e.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Sets a new severity on one PII return row; exceptions propagate, and inside
        /// InsertPiiInterventionItem they land in that method's catch.
        /// </summary>
        public static void UpdateCpDocPIIReturn(System.Guid cpDocPIIReturnId, string severityLevel, WebDataManager dbmanFromMARS, string conn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@cpDocPiiReturnId", cpDocPIIReturnId);
            hshParm.Add("@SeverityLevel", severityLevel);
            dbmanFromMARS.ExecuteSQL(conn, "SQL", "Update_PIIReturn_INTERVENTION", hshParm);
        }

        /// <summary>
        /// Records a manual severity change: first updates the return row's severity, then inserts
        /// an intervention row under a new id holding the new and prior levels and who made the
        /// change. No transaction is opened here, so if the insert fails after the update
        /// succeeded, the new severity stays; either failure is traced, not rethrown.
        /// </summary>
        public static void InsertPiiInterventionItem(System.Guid cpDocPiiReturnId, System.Guid cpPiiSubmissionId, System.Guid cpDocPiiSubmissionId, System.Guid cpDocPiiId, string severityLevel, string priorSeverityLevel, string createdBy, WebDataManager dbmanFromMARS, string conn)
        {
            try
            {
                UpdateCpDocPIIReturn(cpDocPiiReturnId, severityLevel, dbmanFromMARS, conn);
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@cpItemInterventionId", Guid.NewGuid());
                hshParm.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
                hshParm.Add("@cpDocPiiReturnId", cpDocPiiReturnId);
                hshParm.Add("@cpDocPiiId", cpDocPiiId);
                hshParm.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
                hshParm.Add("@SeverityLevel", severityLevel);
                hshParm.Add("@PriorSeverityLevel", priorSeverityLevel);
                hshParm.Add("@CreatedBy", createdBy);
                dbmanFromMARS.ExecuteSQL(conn, "SQL", "INSERT_PII_INTERVENTION_ITEM", hshParm);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPiiReturn failed -" + e.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
        }

        /// <summary>
        /// Returns an open reader for one PII document row, or null after tracing if the query
        /// throws; the caller closes it.
        /// </summary>
        public static CPSqlDataReader GetCpDocPiiById(System.Guid cpDocPiiId, WebDataManager dbmanFromMARS, string conn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            try
            {
                hshParm.Add("@cpDocPiiId", cpDocPiiId);
                return dbmanFromMARS.GetDatareader(conn, "SQL", "GET_cpDocPii_By_Id", hshParm);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPiiReturn failed -" + e.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
                return null;
            }
        }

        /// <summary>
        /// Passes the caller's parameters straight to GET_ALL_PII_RULES and returns the open reader
        /// for the caller to consume and close.
        /// </summary>
        public static CPSqlDataReader GetAllPiiRuleProfiles(Dictionary<string, object> hshParm, WebDataManager dbMan, string dbConn)
        {
            return dbMan.GetDatareader(dbConn, "SQL", "GET_ALL_PII_RULES", hshParm);
        }

        public static void AddNewComplianceProfileRule(Dictionary<string, object> hshParm, WebDataManager dbManPII, string dbConn)
        {
            dbManPII.ExecuteSQL(dbConn, "SQL", "INSERT_PII_RULES", hshParm);
        }

        /// <summary>
        /// Reads the first rule that matches the caller's parameters; with no match the returned
        /// object is as constructed, with nothing copied. UserCreatedBy goes through ToString and
        /// int.Parse, so a NULL or non-numeric value throws FormatException.
        /// </summary>
        public static galsaRio.Logic.PIIProfileRules GetSelectedProfileRulesByGuid(Dictionary<string, object> hshParm, WebDataManager dbMan, string dbConn)
        {
            galsaRio.Logic.PIIProfileRules rule = new galsaRio.Logic.PIIProfileRules();
            CPSqlDataReader ruleReader = dbMan.GetDatareader(dbConn, "SQL", "GET_REQUESTED_PII_RULE_BY_GUID", hshParm);
            if (ruleReader.Read())
            {
                rule.cpPiiRuleId = (System.Guid)ruleReader["cpPiiRuleId"];
                rule.RuleName = ruleReader["RuleName"].ToString();
                rule.CreatedBy = int.Parse(ruleReader["UserCreatedBy"].ToString());
                rule.MildLevelActionDetails = ruleReader["MildLevelActionDetails"].ToString();
                rule.ModerateLevelActionDetails = ruleReader["ModerateLevelActionDetails"].ToString();
                rule.SevereLevelActionDetails = ruleReader["SevereLevelActionDetails"].ToString();
            }
            return rule;
        }

        /// <summary>
        /// Same mapping as GetSelectedProfileRulesByGuid but through GET_REQUESTED_PII_RULE, so the
        /// caller's dictionary must fit that statement's parameters.
        /// </summary>
        public static galsaRio.Logic.PIIProfileRules GetSelectedProfileRules(Dictionary<string, object> hshParm, WebDataManager dbMan, string dbConn)
        {
            galsaRio.Logic.PIIProfileRules rule = new galsaRio.Logic.PIIProfileRules();
            CPSqlDataReader ruleReader = dbMan.GetDatareader(dbConn, "SQL", "GET_REQUESTED_PII_RULE", hshParm);
            if (ruleReader.Read())
            {
                rule.cpPiiRuleId = (System.Guid)ruleReader["cpPiiRuleId"];
                rule.RuleName = ruleReader["RuleName"].ToString();
                rule.CreatedBy = int.Parse(ruleReader["UserCreatedBy"].ToString());
                rule.MildLevelActionDetails = ruleReader["MildLevelActionDetails"].ToString();
                rule.ModerateLevelActionDetails = ruleReader["ModerateLevelActionDetails"].ToString();
                rule.SevereLevelActionDetails = ruleReader["SevereLevelActionDetails"].ToString();
            }

            return rule;
        }

        /// <summary>
        /// Existence check returning "Rule Exists" when the first row has a non-empty RuleName,
        /// otherwise null. The reader gives DBNull rather than null for NULL columns, and DBNull
        /// converts to an empty string, so a NULL RuleName is caught by the IsNullOrEmpty test.
        /// </summary>
        public static string GetProfileRuleById(Dictionary<string, object> hshParm, WebDataManager dbMan, string dbConn)
        {
            string validationMessage = null;
            CPSqlDataReader ruleReader = dbMan.GetDatareader(dbConn, "SQL", "GET_REQUESTED_PII_RULE_BY_ID", hshParm);
            if (ruleReader.Read())
            {
                if (ruleReader["cpPiiRuleId"] != null && ruleReader["RuleName"] != null && !string.IsNullOrEmpty(ruleReader["RuleName"].ToString()))
                    validationMessage = "Rule Exists";
            }
            return validationMessage;
        }
        /// <summary>
        /// Copies the same row that GetProfileRuleById checks into a rule object, Status included;
        /// with no row or an empty RuleName the object comes back as constructed.
        /// </summary>
        public static galsaRio.Logic.PIIProfileRules GetProfileRuleDetailsById(Dictionary<string, object> hshParm, WebDataManager dbMan, string dbConn)
        {
            galsaRio.Logic.PIIProfileRules rule = new galsaRio.Logic.PIIProfileRules();
            CPSqlDataReader dr = dbMan.GetDatareader(dbConn, "SQL", "GET_REQUESTED_PII_RULE_BY_ID", hshParm);
            if (dr.Read())
            {
                if (dr["cpPiiRuleId"] != null && dr["RuleName"] != null && !string.IsNullOrEmpty(dr["RuleName"].ToString()))
                {
                    rule.cpPiiRuleId = (System.Guid)dr["cpPiiRuleId"];
                    rule.RuleName = dr["RuleName"].ToString();
                    rule.CreatedBy = int.Parse(dr["UserCreatedBy"].ToString());
                    rule.MildLevelActionDetails = dr["MildLevelActionDetails"].ToString();
                    rule.ModerateLevelActionDetails = dr["ModerateLevelActionDetails"].ToString();
                    rule.SevereLevelActionDetails = dr["SevereLevelActionDetails"].ToString();
                    rule.Status = dr["Status"].ToString();
                }
            }
            return rule;
        }

        public static void DeletePiiRuleProfile(Dictionary<string, object> hshParm, WebDataManager dbManPII, string dbConn)
        {
            dbManPII.ExecuteSQL(dbConn, "SQL", "DELETE_REQUESTED_PII_RULE", hshParm);
        }

        /// <summary>
        /// Runs DEACTIVATE_REQUESTED_PII_RULE with the caller's parameters; no rule content is
        /// changed by this call.
        /// </summary>
        public static void UpdatePiiRuleProfile(Dictionary<string, object> hshParm, WebDataManager dbManPII, string dbConn)
        {
            dbManPII.ExecuteSQL(dbConn, "SQL", "DEACTIVATE_REQUESTED_PII_RULE", hshParm);
        }

        /// <summary>
        /// Fetches the location and identity details of the document behind a per-document
        /// submission id into out parameters. Every output is first set to new Guid(), zero or an
        /// empty string, and callers get those values when no row matches; GUID and string columns
        /// are cast directly and throw InvalidCastException when NULL.
        /// </summary>
        public static void GetCPPiiDocDetailsBySubmissionId(out Guid siteGuid, out Guid webGuid, out Guid listGuid, out int itemNo, out Guid cpDocPiiID, out Guid cpPiiSubmissionId, out int attachmentType, out string fileName, out string title, Guid cpDocPiiSubmissionId, WebDataManager dbMan, string dbConn)
        {
            Guid guidEmpty = new Guid();
            cpPiiSubmissionId = cpDocPiiID = listGuid = webGuid = siteGuid = guidEmpty;
            itemNo = 0;
            attachmentType = 0;
            fileName = string.Empty;
            title = string.Empty;
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@FileId", cpDocPiiSubmissionId);
            CPSqlDataReader dr = dbMan.GetDatareader(dbConn, "SQL", "GET_CPPIIDOCUMENT_DETAILS_BY_SUBMISSIONID", hshParm);
            if (dr.Read())
            {
                siteGuid = (System.Guid)dr["SITEGUID"];
                webGuid = (System.Guid)dr["WEBGUID"];
                listGuid = (System.Guid)dr["LISTGUID"];
                cpDocPiiID = (System.Guid)dr["cpDocPiiID"];
                cpPiiSubmissionId = (System.Guid)dr["cpPiiSubmissionId"];
                itemNo = int.Parse(dr["ListItemNo"].ToString());
                attachmentType = int.Parse(dr["attachmentType"].ToString());
                fileName = (string)dr["fileName"];
                title = (string)dr["title"];
            }
            dr.Close();
        }

        /// <summary>
        /// Updates a file's PII return row: looks up the document id behind the per-document
        /// submission id, then sends it with the file name, weight, severity and a new Guid() rule
        /// id through Update_PIIReturn_FILE.
        /// </summary>
        public static void UpdateDocPiiReturn(Guid cpDocPiiSubmissionId, string fileName, int weightNumber, string severityLevel, WebDataManager dbMan, string dbConn)
        {
            Guid cpDocPiiSubId;
            cpDocPiiSubId = new Guid();
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@FileId", cpDocPiiSubmissionId);
            CPSqlDataReader dr = dbMan.GetDatareader(dbConn, "SQL", "GET_CPPIIDOCUMENT_DETAILS_BY_SUBMISSIONID", hshParm);
            // If no row matches, the empty GUID is used as the document id in the update below.
            if (dr.Read())
            {
                cpDocPiiSubId = (Guid)dr["cpDocPiiID"];
            }
            dr.Close();
            // The same dictionary is cleared and refilled, so the lookup's @FileId is not sent
            // with the update.
            hshParm.Clear();
            hshParm.Add("@cpDocPiiID", cpDocPiiSubId);
            hshParm.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
            hshParm.Add("@FileName", fileName);
            hshParm.Add("@WeightNumber", weightNumber);
            hshParm.Add("@SeverityLevel", severityLevel);
            hshParm.Add("@cpPiiRuleId", new Guid());
            dbMan.ExecuteSQLWParams(dbConn, "SQL", "Update_PIIReturn_FILE", hshParm);
        }

        /// <summary>
        /// Inserts a file-level scan result with status "Ready" and returns its generated id so the
        /// caller can refer to the new row.
        /// </summary>
        public static Guid InsertPiiFileReturn(string cpPiiSubmissionId, string fileResults, int filesProcessed, int scanDuration, WebDataManager dbMan, string dbConn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            Guid cpPiiReturnId = Guid.NewGuid();
            hshParm.Add("@cpPiiReturnId", cpPiiReturnId);
            hshParm.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
            hshParm.Add("@FileResults", fileResults);
            hshParm.Add("@ScanDuration", scanDuration);
            hshParm.Add("@FilesProcessed", filesProcessed);
            hshParm.Add("@ScanStatus", "Ready");
            dbMan.ExecuteSQL(dbConn, "SQL", "INSERT_PII_FILE_RETURN", hshParm);
            return cpPiiReturnId;
        }

        public static void UpdatePIISubDoc(string newStatus, string cpDocPiiSubmissionId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            if (newStatus.Length > 50)
            {
                newStatus = newStatus.Substring(0, 49);
            }
            hshParm.Add("@newStatus", newStatus);
            hshParm.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_PIISubDoc", hshParm);
        }

        public static void UpdatePIIDoc(string newStatus, string cpDocPiiId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@newStatus", newStatus);
            hshParm.Add("@cpDocPiiId", cpDocPiiId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_PIIDoc_RESULTS", hshParm);
        }

        public static void UpdatePIIDocReturn(string newStatus, string piiDetail, string ruleGuid, string cpDocPiiReturnId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@newStatus", newStatus);
            hshParm.Add("@piiDetail", piiDetail);
            hshParm.Add("@piiRuleId", ruleGuid);
            hshParm.Add("@cpDocPiiReturnId", cpDocPiiReturnId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_PIIReturn_RESULTS", hshParm);
        }

        public static void UpdatePiiSubRuleAndStatus(string piiStatus, string cpPiiSubId, string RuleId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> htshPram = new Dictionary<string, object>();
            htshPram.Add("@piiStatus", piiStatus);
            htshPram.Add("@cpPiiRuleId", RuleId);
            htshPram.Add("@cpPiiSubId", cpPiiSubId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_Pii_Submission_Rule_And_Status", htshPram);
        }

        public static void UpdatePiiSubStatus(string piiStatus, string cpPiiSubId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> htshPram = new Dictionary<string, object>();
            htshPram.Add("@piiStatus", piiStatus);
            htshPram.Add("@cpPiiSubId", cpPiiSubId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_Pii_Submission_Status", htshPram);
        }

        /// <summary>
        /// The duration is sent as its decimal text, not as an int.
        /// </summary>
        public static void UpdatePiiSubStatusDuration(string piiStatus, int duration, string cpPiiSubId, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> htshPram = new Dictionary<string, object>();
            htshPram.Add("@duration", duration.ToString());
            htshPram.Add("@piiStatus", piiStatus);
            htshPram.Add("@cpPiiSubmissionId", cpPiiSubId);
            dbManPII.ExecuteSQL(dbConn, "SQL", "Update_PIISubResultDurationAndStatus", htshPram);
        }

        /// <summary>
        /// Stores one quarantined document under a newly generated id, along with the caller's
        /// location, URL, authors, version count and permission list text; the id is not returned.
        /// </summary>
        public static void InsertQuarantineDocument(Guid cpDocPiiSubmissionId, Guid cpPiiSubmissionId, Guid cpDocPiiID, string fileName, int versionCount, string documentLocation, string documentUrl, string createdBy, string lastModifiedBy, string permissionList, WebDataManager dbManPII, string dbConn)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@cpPiiQuarantineDocumentId", Guid.NewGuid());
            hshParm.Add("@cpDocPiiSubmissionId", cpDocPiiSubmissionId);
            hshParm.Add("@cpPiiSubmissionId", cpPiiSubmissionId);
            hshParm.Add("@cpDocPiiID", cpDocPiiID);
            hshParm.Add("@FileName", fileName);
            hshParm.Add("@VersionCount", versionCount);
            hshParm.Add("@DocumentLocation", documentLocation);
            hshParm.Add("@DocumentUrl", documentUrl);
            hshParm.Add("@CreatedBy", createdBy);
            hshParm.Add("@LastModifiedBy", lastModifiedBy);
            hshParm.Add("@PermissionList", permissionList);
            dbManPII.ExecuteSQL(dbConn, "SQL", "INSERT_QUARANTINE_DOCUMENT", hshParm);
        }

        /// <summary>
        /// Reads quarantined documents by scope or by submission id, chosen by isScopeSpecific; the
        /// caller's dictionary must carry that statement's parameters. Id columns are parsed from
        /// their text, so a NULL id throws FormatException, while a VersionCount that does not
        /// parse becomes 0 via TryParse.
        /// </summary>
        public static List<galsaRio.Logic.PIIQuarantineDocument> GetAllQuarantineDocument(WebDataManager dbManPII, string dbConn, Dictionary<string, object> hshParm, bool isScopeSpecific)
        {
            List<galsaRio.Logic.PIIQuarantineDocument> ret = new List<galsaRio.Logic.PIIQuarantineDocument>();
            galsaRio.Logic.PIIQuarantineDocument qr = new galsaRio.Logic.PIIQuarantineDocument();

            string sSql = (isScopeSpecific) ? "GET_ALL_QUARANTINE_DOCUMENTS_BY_SCOPE" : "GET_ALL_QUARANTINE_DOCUMENTS_BY_SUBMISSIONID";
            CPSqlDataReader dr = dbManPII.GetDatareader(dbConn, "SQL", sSql, hshParm);

            while (dr.Read())
            {
                qr = new galsaRio.Logic.PIIQuarantineDocument();
                qr.cpPiiQuarantineDocumentId = new Guid(dr["cpPiiQuarantineDocumentId"].ToString());
                qr.cpDocPiiSubmissionId = new Guid(dr["cpDocPiiSubmissionId"].ToString());
                qr.cpPiiSubmissionId = new Guid(dr["cpPiiSubmissionId"].ToString());
                qr.cpDocPiiID = new Guid(dr["cpDocPiiID"].ToString());
                qr.FileName = dr["FileName"].ToString();
                int versionCount;
                int.TryParse(dr["VersionCount"].ToString(), out versionCount);
                qr.VersionCount = versionCount;
                qr.DocumentLocation = dr["DocumentLocation"].ToString();
                qr.DocumentUrl = dr["DocumentUrl"].ToString();
                qr.CreatedBy = dr["CreatedBy"].ToString();
                qr.LastModifiedBy = dr["LastModifiedBy"].ToString();
                qr.PermissionList = dr["PermissionList"].ToString();
                qr.SubmissionName = dr["SubmissionName"].ToString();
                ret.Add(qr);
            }

            return ret;
        }

        /// <summary>
        /// Returns the JobScope of the last row read for the submission, or an empty string when
        /// none. A submission id that is not a GUID throws FormatException before any query runs.
        /// </summary>
        public static string GetScopeBySubmissionId(string submissionid, WebDataManager dbManPII, string dbConn)
        {
            string jobScope = string.Empty;
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            hshParm.Add("@SubmissionId", new Guid(submissionid));
            CPSqlDataReader dr = dbManPII.GetDatareader(dbConn, "SQL", "GET_SCOPE_BY_SUBMISSIONID", hshParm);
            while (dr.Read())
            {
                jobScope = dr["JobScope"].ToString();
            }
            return jobScope;
        }

        /// <summary>
        /// Deletes quarantined documents from a list of ids substituted as text into the
        /// DELETE_QUARANTINE_DOCUMENTS SQL. A non-empty list may contain only hex digits, hyphens,
        /// commas, single quotes, braces and whitespace; anything else raises ArgumentException,
        /// which the catch traces, so nothing is deleted and the caller sees no error.
        /// </summary>
        public static void DeleteQuarantineDocument(string cpPiiQuarantineDocumentIds, WebDataManager dbManPII, string dbConn)
        {
            try
            {
                if (!string.IsNullOrEmpty(cpPiiQuarantineDocumentIds)
                    && !System.Text.RegularExpressions.Regex.IsMatch(cpPiiQuarantineDocumentIds, @"^[0-9a-fA-F\-,'{}\s]*$"))
                    throw new ArgumentException("Invalid quarantine document ids");
                string sql = dbManPII.getSQL("SQL", "DELETE_QUARANTINE_DOCUMENTS", null);
                // Every occurrence of the @cpPiiQuarantineDocumentIds token in the statement text
                // is replaced by the list exactly as given, so any quoting must already be in the
                // caller's list.
                sql = sql.Replace("@cpPiiQuarantineDocumentIds", cpPiiQuarantineDocumentIds);
                dbManPII.ExecuteSQL(dbConn, sql);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "DeleteQuarantineDocument error: " + ex.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
            }
        }

        #endregion

        #region BigDataMirror

        /// <summary>
        /// Returns the MirrorFound value from DSC_CHECK_USERRIGHTS_MIRROR for the farm, group,
        /// site, web, task and user, converted with xc2Int. The result is 0 when no row comes back
        /// or when anything throws, since the exception is caught and discarded.
        /// </summary>
        public static int GetUsrMirror(xcUserRightsMirrorData urm, WebDataManager dbMan, string CONNAME)
        {
            int nRet = 0;
            string sSql = "DSC_CHECK_USERRIGHTS_MIRROR";
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@FARMGUID", urm.sFarmGuid);
                hshParm.Add("@GROUP", urm.sGroup);             
                hshParm.Add("@SITEGUID", urm.sSiteGuid);
                hshParm.Add("@WEBGUID", urm.sWebGuid);
                hshParm.Add("@TASKID", urm.sTaskId);
                hshParm.Add("@USER", urm.sUser);
                CPSqlDataReader dr = dbMan.GetDatareader(CONNAME, "SQL", sSql, hshParm);
                if (dr.Read())
                {
                    nRet = galsaRio.Logic.CoreCommon.xc2Int(dr["MirrorFound"]);
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                string msg = ex.ToString();
            }
            return nRet;
        }

        public static int Insert_Permissions_Row(xcUserRightsMirrorData urm, WebDataManager dbMan, string CONNAME)
        {
            string sql = "INSERT_USERRIGHTS_MIRROR_DIRECT";
            Dictionary<string, object> hshParmPer = new Dictionary<string, object>();

            hshParmPer.Add("@FARMGUID", urm.sFarmGuid);
            hshParmPer.Add("@GRP", urm.sGroup);
            hshParmPer.Add("@SITEGUID", urm.sSiteGuid);
            hshParmPer.Add("@WEBGUID", urm.sWebGuid);
            hshParmPer.Add("@TASKID", urm.sTaskId);
            hshParmPer.Add("@USER", urm.sUser);
            hshParmPer.Add("@DISPNAME", urm.sUserName);
            hshParmPer.Add("@GROUPADHIERARCHY", urm.sGroupADHierarchy);
            hshParmPer.Add("@GRUPID", urm.sGroupId);

            if (!string.IsNullOrEmpty(urm.sIsExternal))
            {
                hshParmPer.Add("@ISEXTERNAL", urm.sIsExternal);
            }
            else
            {
                hshParmPer.Add("@ISEXTERNAL", "@@NULL@@");
            }

            if (urm.isGroup == true)
            {
                hshParmPer.Add("@ISGROUP", 1);
            }
            else
            {
                hshParmPer.Add("@ISGROUP", 0);
            }
            
            if (!string.IsNullOrEmpty(urm.sNone))
            {
                hshParmPer.Add("@NONE", urm.sNone);
            }
            else
            {
                hshParmPer.Add("@NONE", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sOther))
            {
                hshParmPer.Add("@OTHER", urm.sOther);
            }
            else
            {
                hshParmPer.Add("@OTHER", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sAdministrator))
            {
                hshParmPer.Add("@ADMINISTRATOR", urm.sAdministrator);
            }
            else
            {
                hshParmPer.Add("@ADMINISTRATOR", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sContributor))
            {
                hshParmPer.Add("@CONTRIBUTOR", urm.sContributor);
            }
            else
            {
                hshParmPer.Add("@CONTRIBUTOR", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sEditor))
            {
                hshParmPer.Add("@EDITOR", urm.sEditor);
            }
            else
            {
                hshParmPer.Add("@EDITOR", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sReader))
            {
                hshParmPer.Add("@READER", urm.sReader);
            }
            else
            {
                hshParmPer.Add("@READER", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sGuest))
            {
                hshParmPer.Add("@GUEST", urm.sGuest);
            }
            else
            {
                hshParmPer.Add("@GUEST", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sSiteAdmin))
            {
                hshParmPer.Add("@SITEADMIN", urm.sSiteAdmin);
            }
            else
            {
                hshParmPer.Add("@SITEADMIN", "@@NULL@@");
            }

            if (!string.IsNullOrEmpty(urm.sWebDesigner))
            {
                hshParmPer.Add("@WEBDESIGNER", urm.sWebDesigner);
            }
            else
            {
                hshParmPer.Add("@WEBDESIGNER", "@@NULL@@");
            }


            return dbMan.ExecuteSQL(CONNAME, "SQL", sql, hshParmPer);
        }

        #endregion

        #region PersonalInfo

        /// <summary>
        /// Shortcut with an empty connection name and no manager, so the overload opens and closes
        /// its own PersonalizationConnection.
        /// </summary>
        public static XmlDocument GetPersonalInfo(string userName, string key)
        {
            return GetPersonalInfo(userName, "", null, key);
        }

        /// <summary>
        /// Loads the XML stored for a user and key, or null when no row or a NULL value comes back.
        /// ANYUSERNAME selects GET_ANYBODY_PERSON_INFO without a user parameter; other names are
        /// lower-cased, matching GetUserId. The reader is closed first, then only a connection
        /// opened here.
        /// </summary>
        public static XmlDocument GetPersonalInfo(string userName, string conName, WebDataManager dbman, string key)
        {
            bool closeCon = false;
            if (string.IsNullOrEmpty(userName))
                throw new Exception("GetPersonalInfo: user name is empty");
            if (dbman == null && string.IsNullOrEmpty(conName))
            {
                conName = "PersonalizationConnection";
                closeCon = true;
                dbman = OpenAdminConnection(conName);
            }
            Dictionary<string, object> hshParm = new Dictionary<string, object>();
            string sql = "GET_PERSON_INFO";
            if (userName == "ANYUSERNAME")
                sql = "GET_ANYBODY_PERSON_INFO";
            else
                hshParm.Add("@userName", userName.ToLower());
            hshParm.Add("@key", key);
            CPSqlDataReader dr = dbman.GetDatareader(conName, "SQL", sql, hshParm);
            string info = null;
            // Only the first column of the first row is used, even if the query returns more.
            if (dr.Read() && !(dr[0] is DBNull))
                info = (string)dr.GetValue(0);
            dr.Close();
            if (closeCon)
                dbman.CloseConnection(conName);
            if (info != null)
            {
                XmlDocument xdoc = new XmlDocument();
                // External resources are not resolved while loading; stored text that is not
                // well-formed makes LoadXml throw XmlException after the connection is already
                // closed.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(info);
                return xdoc;
            }
            return null;
        }

        /// <summary>
        /// Reads the current user's value for key on a connection opened and closed for this call.
        /// </summary>
        public static string GetPersonalValue(string key)
        {
            return GetPersonalValue(key, null, null);
        }

        public static string GetPersonalValue(string key, string conName, WebDataManager dbman)
        {
            XmlDocument xdoc = GetPersonalInfo(Belvovan.SPAccessCore.SPAccessC.GetUserName(), conName, dbman, key);
            // Expects the shape SetPersonalValue writes, a root element with a Value attribute; a
            // document without that attribute makes this line throw NullReferenceException.
            if (xdoc != null)
                return xdoc.DocumentElement.Attributes["Value"].Value;
            return null;
        }

        /// <summary>
        /// Saves for the current user on a connection opened and closed for this call.
        /// </summary>
        public static void SetPersonalValue(string key, string value)
        {
            SetPersonalValue(key, value, null, null);
        }

        /// <summary>
        /// Wraps the value in a UserSpecific element's Value attribute and saves it for the current
        /// user through the delete-then-insert of SetOrDeletePersonalInfo.
        /// </summary>
        public static void SetPersonalValue(string key, string value, string conName, WebDataManager dbman)
        {
            XmlDocument xdoc = new XmlDocument();
            XmlElement elem = xdoc.CreateElement("UserSpecific");
            elem.SetAttribute("Value", value);
            xdoc.AppendChild(elem);
            SetPersonalInfo(xdoc, Belvovan.SPAccessCore.SPAccessC.GetUserName(), conName, dbman, key);
        }

        /// <summary>
        /// Save entry point that passes xdoc through unchanged, so a null document deletes instead
        /// of saving.
        /// </summary>
        public static void SetPersonalInfo(XmlDocument xdoc, string userName, string conName, WebDataManager dbman, string key)
        {
            SetOrDeletePersonalInfo(xdoc, userName, conName, dbman, key);
        }

        /// <summary>
        /// Delete entry point: the null document makes SetOrDeletePersonalInfo run only its delete
        /// statement.
        /// </summary>
        public static void DeletePersonalInfo(string userName, string conName, WebDataManager dbman, string key)
        {
            SetOrDeletePersonalInfo(null, userName, conName, dbman, key);
        }

        /// <summary>
        /// Returns the name for a user id, or an empty string when GET_USERNAME finds no row.
        /// </summary>
        public static string GetUserName(int nUserId)
        {
            WebDataManager dbMan = OpenAdminConnection("DBCONN");
            string sUserName = "";
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@UserId", nUserId);
                CPSqlDataReader dr = dbMan.GetDatareader("DBCONN", "SQL", "GET_USERNAME", hshParm);
                if (dr.Read())
                {
                    sUserName = (string)dr[0];
                }
                dr.Close();
            }
            finally
            {
                dbMan.CloseAll();
            }
            return sUserName;
        }

        #endregion

        #region HostedSites

        public static void DisableSiteCollection(Guid siteGuid)
        {
            WebDataManager dbMan = OpenAdminConnection("ConfigHostedSites");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@HIST", 1);
                hshParm.Add("@SITEGUID", siteGuid);
                hshParm.Add("@HOSTEDTOKEN", "HOSTED ONLINE DISABLED");
                dbMan.ExecuteSQLWParams("ConfigHostedSites", "SQL_14", "UPDATE_SC", hshParm);
            }
            finally
            {
                if (dbMan != null)
                    dbMan.CloseConnection("ConfigHostedSites");
            }
        }

        public static void AddSCToHierarchy(IxcCPSite site)
        {
            WebDataManager dbMan = OpenAdminConnection("ConfigHostedSites");
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@SITEGUID", site.ID);
                IxcCPFarm farm = Belvovan.SPAccessCore.SPAccessC.GetCPFarm();
                hshParm.Add("@FARMGUID", farm.Id);
                hshParm.Add("@HOSTEDTOKEN", "HOSTED ONLINE");
                // The check and both later statements share hshParm, so the update sees only site,
                // farm, token and @HIST, while the insert also gets the details added below.
                if (dbMan.ExecuteSQLWParams("ConfigHostedSites", dbMan.getSQL("SQL_14", "GET_SC_BYID"), hshParm, true) > 0)
                {
                    hshParm.Add("@HIST", 0);
                    dbMan.ExecuteSQLWParams("ConfigHostedSites", "SQL_14", "UPDATE_SC", hshParm);
                    return;
                }
                IxcCPWeb rootWeb = site.RootWeb;
                // The farm's own id and display name fill the @WAPGUID and @WAP slots.
                hshParm.Add("@WAPGUID", farm.Id);
                hshParm.Add("@WAP", farm.DisplayName);
                hshParm.Add("@SITEURL", site.Url);
                hshParm.Add("@SITE", Belvovan.SPAccessCore.SPAccessC.GetDisplayName(site, false, false));
                hshParm.Add("@WEBGUID", rootWeb.ID);
                hshParm.Add("@WEBURL", rootWeb.Url);
                hshParm.Add("@WEB", rootWeb.Title);
                hshParm.Add("@ISSITE", 1);
                dbMan.ExecuteSQLWParams("ConfigHostedSites", "SQL_14", "INSERT_SC_TOPHIERARCHY", hshParm);
            }
            finally
            {
                if (dbMan != null)
                    dbMan.CloseConnection("ConfigHostedSites");
            }
        }

        /// <summary>
        /// Returns the first column of the first GET_CLOUD_FARMS row for the "HOSTED ONLINE" token
        /// as a string, or null when no row or a NULL value comes back. The reader and connection
        /// are released in finally, including on the early returns.
        /// </summary>
        public static string IsThereCloudFarms()
        {
            WebDataManager dbMan = OpenAdminConnection("GET_CLOUD_FARMS");
            CPSqlDataReader dr = null;
            try
            {
                Dictionary<string, object> hshParm = new Dictionary<string, object>();
                hshParm.Add("@HOSTEDTOKEN", "HOSTED ONLINE");
                // GetDatareaderWParms receives the SQL text fetched by getSQL, not a statement
                // name.
                dr = dbMan.GetDatareaderWParms("GET_CLOUD_FARMS", dbMan.getSQL("SQL_14", "GET_CLOUD_FARMS"), hshParm);
                if (dr.Read() && !(dr[0] is DBNull))
                    return (string)dr[0];
                return null;
            }
            finally
            {
                if (dr != null)
                    dr.Close();
                if (dbMan != null)
                    dbMan.CloseConnection("GET_CLOUD_FARMS");
            }
        }

        #endregion

    }
}
