/*
 * Runs report data sets and supports the report pages around them. fillDataSet2 matches each
 * parameter of a named dataset method on an invoker object to a value, taken from the parameter
 * dictionary, the data set's query-parameter definitions or a per-name fallback, and then calls
 * the method either directly or through the hosted-report path. It also flags results whose first
 * row marks a row-limit overflow. The other static helpers build header and style tables, fill
 * Telerik list controls from SQL, export DataTables to CSV bytes, a CSV file or a SharePoint list,
 * check strings against character sets and patterns, and store saved grid layouts under composite
 * keys. All members are static. The only shared state is the two read-only name lists and whatever
 * the cache, settings and personalization stores hold outside the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net.Mail;
using System.IO;
using System.Threading;
using System.Reflection;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Core.Logic.Scheduling;
using xcTraverse = galsaRio.Logic.Traverse;
using System.Web;
using System.Web.UI;
using System.Xml;
using Belvovan.Core.Logic.DataContract;
using galsaRio.Logic;
using System.Linq;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using quaveRex.Logic.CommonProcessing;
using Microsoft.SharePoint;

namespace Belvovan.Core.OuterModel.CommonProcessing
{
    /// <summary>
    /// Has no instance members; every member is static and is called through the class name.
    /// </summary>
    public class CPReportsCommon
    {
        /// <summary>
        /// Dataset method names that fillDataSet2 always invokes directly on the invoker, even for
        /// a sandbox job under the client object model. Matching is exact and case-sensitive
        /// against the required set's sMethod. The field is readonly but the List itself is
        /// mutable, so adding or removing a name at run time changes routing for every later call.
        /// </summary>
        public static readonly List<string> datasetMethodsTobehRunLocalAlways =
        new List<string> { 
            "GetReportHeadings"
            , "PopulatePermissions"
            , "GetDBDatesAvailable"
            , "GetXcDatesAvailable"
            , "GetVersioningSettings"
            , "GetDropdownCodes"
            , "GetLists"
            , "GetUserPolicies"
            , "GetTaskLogResults"
            , "GetSPGpsLOV"
            , "GETSPGrpPermissionsLOV"
            , "GetTaskTop"
            , "GetReportSelection"
            , "GetTaskAudit"
            , "GetTaskUsers"
            , "GetTaskTypes"
            , "GetFirstTaskDate"
            , "GetScheduledJobs"
            , "GetScheduleStatusCodes"
            , "GetScheduledJobAudit"
            ,"GetSiteContentTypeCodes"
            ,"GetDatesAvailable"
            ,"GetSiteStorageTrend"
            ,"GetSiteStorageTrendByGroup"
            ,"GetTrendCodes"
            ,"GetSiteStorage"
            , "Search"                
        };

        /// <summary>
        /// Fixed set of report names, exposed read-only for membership tests by name. Only the
        /// reference is readonly; the list contents can still be changed by any caller.
        /// </summary>
        public static readonly List<string> reportsTobeRunLiveAlways =
        new List<string> { 
            "xcrRightsBySiteUserList"
            , "xcrCompRightsByUserSite"
            , "xcrCompRightsBySiteUser"
            , "xcrCompRightsChangesByUser"
            , "xcrCompRightsChangesBySite"
        };

        /// <summary>
        /// Hands SPAuditEventType as the type argument to the shared helper, so the DataSet lists
        /// that enum's event types for the given culture. GetChangeEvents and GetAuditItemTypes
        /// below differ only in the enum they pass.
        /// </summary>
        public static DataSet GetAuditEvents(string culture)
        {
            return galsaRio.Reports.ReportsCommon.GetEventTypes<SPAuditEventType>(culture);
        }
        public static DataSet GetChangeEvents(string culture)
        {
            return galsaRio.Reports.ReportsCommon.GetEventTypes<SPChangeType>(culture);
        }
        public static DataSet GetAuditItemTypes(string culture)
        {
            return galsaRio.Reports.ReportsCommon.GetEventTypes<SPAuditItemType>(culture);
        }
        /// <summary>
        /// Resolves one event-type name using the current thread's culture rather than a passed-in
        /// culture. The result therefore depends on how the thread is set up at call time, for
        /// example after GetReportHeadings has switched it.
        /// </summary>
        public static string GetAuditTypeName(string EventType)
        {
            return galsaRio.Reports.ReportsCommon.GetEventTypeNames<SPAuditEventType>(EventType, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
        }
        public static string GetChangeTypeName(string EventType)
        {
            return galsaRio.Reports.ReportsCommon.GetEventTypeNames<SPChangeType>(EventType, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
        }
        /// <summary>
        /// Builds the positional argument array for the method named d.sMethod, then runs it and
        /// wraps the DataSet. For each declared parameter, in order, the value comes from
        /// htParmValues by name, then from a query parameter with the same name, then from a fixed
        /// fallback. Each fallback branch adds exactly one entry, so the list stays in step with
        /// the parameter positions that Invoke relies on.
        /// </summary>
        public static xcPopulatedDataSet fillDataSet2(xcRequiredSet d, string rname, galsaRio.Logic.PropertyDict htParmValues, object invoker, bool isFarmAdmin, int nUserId, string sURLbase)
        {

            DataSet ds = new DataSet();
            xcPopulatedDataSet pds = new xcPopulatedDataSet();

            string method = d.sMethod;
            Type tp = invoker.GetType();
            // GetMethod(string) searches public methods only. It returns null when no method has
            // that name, and GetParameters below then throws NullReferenceException. It throws
            // AmbiguousMatchException when the method is overloaded.
            MethodInfo meth = tp.GetMethod(method);

            List<object> lo = new List<object>();
            lo.Clear();

            //these are the parameters the given method expects
            ParameterInfo[] nops = meth.GetParameters();
            //these are the parameters that the rablib sends you to your method
            int i = 0;
            bool found = false;
            string keyValue;
            string parameterKey = "";
            string QPValue;
            bool hasErrors = false;
    
            foreach (var nextop in nops)
            {
                // Reset for every parameter so the fallback block after the query-parameter search
                // can tell whether any branch supplied a value.
                found = false;
                //first check to see if its a parameter that came along with the string - i.e. those in the form culture,XUL
                if (htParmValues.ContainsKey(nextop.Name))
                {
                    parameterKey = nextop.Name;

                    // ReportManager returns the list to continue with, and that returned list
                    // replaces lo, so later entries are appended to whatever it hands back.
                    lo = Belvovan.Core.Logic.Operations.Analysis.ReportManager.addEntryToParameterList(nextop, parameterKey, lo, htParmValues);

                    found = true;
                }
                else
                {
                    //or check the QP's if its one of those
                    for (int t = 0; t < d.sQPName.Count; t++)
                    {
                        // This branch runs only when htParmValues lacks nextop.Name, and the
                        // query-parameter name must equal nextop.Name, so the second test always
                        // holds here. In effect the loop finds the query parameter named like the
                        // method parameter.
                        if ((d.sQPName[t].ToString() == nextop.Name) && (!htParmValues.ContainsKey(d.sQPName[t].ToString())))
                        {
                            // Culture parameters ignore the query-parameter value. They take
                            // xcAdminResources.Culture, or the thread culture when that is null,
                            // and pass its Name, such as "en-US".
                            if (d.sQPName[t].ToString() == "culture" || d.sQPName[t].ToString() == "sCulture")
                            {
                                // the parameterlist of every report contains a culture parameter
                                CultureInfo lculture = xcAdminResources.Culture;
                                if (lculture == null)
                                    lculture = Thread.CurrentThread.CurrentCulture;
                                lo.Add(lculture.Name);

                                found = true;
                                break;
                            }
                            else
                            {
                                // sQPValue is read by the same index t, so the value list must run
                                // parallel to sQPName.
                                QPValue = d.sQPValue[t].ToString();

                                // An expression such as "=Parameters!<key>..." is a lookup: the
                                // key is cut out between the prefix and the next ".", and the
                                // argument comes from htParmValues under that key.
                                if (QPValue.StartsWith(@"=Parameters!"))
                                {
                                    string playername = reportExtensions.ExtractKeyName(QPValue, "=Parameters!", ".");
                                    keyValue = playername;

                                    // When the referenced key is absent, break leaves the loop
                                    // with found still false. The literal-value path is skipped,
                                    // and the fallback block below supplies the argument instead.
                                    if (htParmValues.ContainsKey(keyValue) == false)
                                        break;
                                    else
                                    {
                                        lo = Belvovan.Core.Logic.Operations.Analysis.ReportManager.addEntryToParameterList(nextop, keyValue, lo, htParmValues);
                                    }

                                    found = true;
                                    break;
                                }
                                else
                                {
                                    // The dotted "=Parameters." form is handled exactly like the
                                    // "=Parameters!" form above.
                                    if (QPValue.StartsWith(@"=Parameters."))
                                    {
                                        string playername = reportExtensions.ExtractKeyName(QPValue, "=Parameters.", ".");
                                        keyValue = playername;

                                        if (htParmValues.ContainsKey(keyValue) == false)
                                            break;
                                        else
                                        {
                                            lo = Belvovan.Core.Logic.Operations.Analysis.ReportManager.addEntryToParameterList(nextop, keyValue, lo, htParmValues);
                                        }

                                        found = true;
                                        break;
                                    }
                                    else
                                    {
                                        // This prefix makes the argument the report name passed in
                                        // as rname.
                                        if (QPValue.StartsWith(@"=Globals!R"))
                                        {
                                            lo.Add(rname);

                                            found = true;
                                            break;
                                        }
                                    }

                                    // Reached only when the value starts with none of the three
                                    // prefixes. Such values are passed as constants through
                                    // addQPValueToParameterList.
                                    if (found == false)
                                    {
                                        //we have a straight value to use for this parameter - there is no lookup
                                        lo = Belvovan.Core.Logic.Operations.Analysis.ReportManager.addQPValueToParameterList(nextop, QPValue, lo);
                                        found = true;
                                        break;


                                    }
                                }


                            }
                        }
                    }
                }

                // Fallbacks for parameters that neither the dictionary nor a query parameter
                // supplied. Each branch adds one entry. isAdmin, nUserId and sURLBase get real
                // values only for the report names listed; every other case gets null.
                if (!found)
                {
                    if (nextop.Name == "upperLevel")
                    {
                        // Case-insensitive test. "UPPER" is passed only for a non-null report name
                        // that does not contain "site". A name such as "xcrRightsBySiteUserList"
                        // gets "", and so does a null rname.
                        if (rname != null && rname.ToLower().IndexOf("site") == -1)
                        {
                            lo.Add("UPPER");
                        }
                        else
                        {
                            lo.Add("");
                        }
                        found = true;
                    }
                    else if (nextop.Name == "isCached")
                    {
                        // An unsupplied isCached becomes false, which later lets the job's sandbox
                        // flag decide the routing.
                        lo.Add(false);
                    }
                    else if (nextop.Name == "isAdmin" && rname == "xcrScheduledJobs")
                    {
                        if (isFarmAdmin)
                        {
                            // Passed as int 1 or 0, not bool, so the target's isAdmin parameter
                            // must accept an int.
                            lo.Add(1);
                        }
                        else
                        {
                            lo.Add(0);
                        }
                    }
                    else if (nextop.Name == "nUserId" && rname == "xcrScheduledJobs")
                    {
                        lo.Add(nUserId);
                    }
                    else if (nextop.Name == "sURLBase" && (rname == "xcrScheduledJobs" || rname == "xcrAlertsBySiteUser" || rname == "xcrAlertsByUserSite"))
                    {
                        lo.Add(sURLbase);
                    }
                    else
                    {
                        // For a value-type parameter, MethodBase.Invoke turns a null argument into
                        // that type's zero value. A reference-type parameter receives null.
                        lo.Add(null);
                    }
                }
            }

            // Invoke needs an array whose length equals the parameter count; a mismatch throws
            // TargetParameterCountException.
            object[] retData = new object[lo.Count];
            for (int u = 0; u < lo.Count; u++)
            {
                retData[u] = lo[u];
            }

            int indexCached = (nops.ToList()).FindIndex(s => s.Name == "isCached");
            // Located before the call because Invoke writes ref and out results back into retData.
            // The HasErrors slot is read again after the method has run.
            int indexHasErrors = (nops.ToList()).FindIndex(s => s.Name == "HasErrors");
            // The cast requires whatever sits in the isCached slot to be a boxed bool; a null or a
            // value of another type there throws here.
            bool isCached = indexCached != -1 ? (bool)retData[indexCached] : false;

            // check if these reports must run locally from webapp and NOT sanbox

            tp = invoker.GetType();
            // The invoker's type must expose a public instance field named TaskID holding a
            // string, or GetField returns null and GetValue throws.
            string taskID = (string)tp.GetField("TaskID").GetValue(invoker);

            // Looks up the job currently running for this task in the shared cache. With no cached
            // job the run is treated as non-sandbox.
            xcJobDataContract curJob = (xcJobDataContract)xcCache.getStoredCacheObject("JobInProcess" + taskID, false);

            bool isJobSandbox = curJob != null ? curJob.IsSandboxJob : false;

            // The hosted path is taken only when all three hold: client object model with a
            // sandbox job, a non-cached run, and a method not on the always-local list. Otherwise
            // the method is invoked in-process with the argument array built above.
            if ((SPAccessCore.SPAccessC.isClientOM && isJobSandbox) && !isCached && !datasetMethodsTobehRunLocalAlways.Contains(method)) // it is expected to run from sandbox and sandbox version is attached!
            {
                ds = Belvovan.SPAccessAdmin.SPACompatible.ProcessReport4Hosted(invoker, retData, method, nops);
            }
            else
            {
                ds = (DataSet)meth.Invoke(invoker, retData);
            }

            bool bProcessedWithErrors = false;

            // Only GetUserRights under the server object model reports errors. The value is the
            // one the method wrote back into its HasErrors argument, and it stays false when the
            // method has no such parameter.
            if(method == "GetUserRights" && !SPAccessCore.SPAccessC.isClientOM)
                bProcessedWithErrors = indexHasErrors != -1 ? (bool)retData[indexHasErrors] : false;

            pds.ds = ds;

            pds.setName = d.setName;

            pds.bProcessedWithErrors = bProcessedWithErrors;

            string cell = "";
            string column = "SERVER";

            // Row-limit detection: a first-row value of "-1" marks an overflowed result. The
            // SERVER column is checked, or RPT_URL for GetTaskAudit. GetTaskAudit enters even
            // without a SERVER column, and its table must then contain RPT_URL, or the column
            // lookup throws.
            if (ds != null && ds.Tables.Count > 0)
            {
                if (method == "GetTaskAudit" || ds.Tables[0].Columns.Contains(column))
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        if (method == "GetTaskAudit")
                        {
                            column = "RPT_URL";
                        }

                        // The loop body runs once, with kkk 0, so only the first row is read.
                        for (int kkk = 0; kkk < 1; kkk++)
                        {
                            cell = ds.Tables[0].Rows[kkk][column].ToString();
                        }

                        if (cell == "-1")
                        {
                            pds.bTooManyRows = true;
                        }
                    }
                }
            }

            return pds;
        }

        /// <summary>
        /// Under the client object model, a null selection, or one holding just the current farm
        /// node (type "FARM" and guid equal to the farm id), is replaced by the result of
        /// SplitFarmSelection before the manager is built. Server object model selections pass
        /// through unchanged.
        /// </summary>
        public static object CreateReportManager(List<galsaRio.Logic.PTTreeNode> aselection, bool aisFromScheduler, string aTaskID, string asCurrentUser)
        {
            if (Belvovan.SPAccessCore.SPAccessC.isClientOM)
            {
                if (aselection == null || 
                    (aselection.Count == 1 && aselection[0].type == "FARM" && aselection[0].guid == Belvovan.SPAccessCore.SPAccessC.GetFarmId()))
                {
                    aselection = Belvovan.SPAccessAdmin.SPACompatible.SplitFarmSelection(aselection, asCurrentUser);
                }
            }

            return new Belvovan.Core.Logic.Operations.Analysis.ReportManager(
                aselection, aisFromScheduler, aTaskID, asCurrentUser);
        }    

        public static DataTable GetUserToGroupPermissions(
            string guid, string RootType, string SessionId, string sCurrentUser, 
            List<galsaRio.Logic.PTTreeNode> aselection, string aTaskID, string sUsers, bool IncludeSPGroups, bool IncludeADGroups)
        {
            // Goes through CreateReportManager, so the client object model farm-selection split
            // applies, with the scheduler flag always false.
            object reportManager = CreateReportManager(
                aselection, false, aTaskID, sCurrentUser);

            return Belvovan.Core.Logic.Operations.Analysis.ReportManager.fillUserToGroupPermsTable(
                reportManager, guid, RootType, SessionId, aTaskID, sUsers, IncludeSPGroups, IncludeADGroups);
        }

        public static DataSet GetControlPointPolicies(string guid, string RootType, string SessionId, string PolicyOwner, string PolicyLike, string Active, string PolicyRules, DateTime dtStart, DateTime dtEnd, List<galsaRio.Logic.PTTreeNode> aselection, bool aisFromScheduler, string aTaskID)
        {
            // Constructs the manager directly, without the farm-selection split, and passes
            // PolicyOwner as the constructor's user argument.
            Belvovan.Core.Logic.Operations.Analysis.ReportManager reportManager = new Belvovan.Core.Logic.Operations.Analysis.ReportManager(
                aselection, aisFromScheduler, aTaskID, PolicyOwner);

            return reportManager.GetControlPointPolicies(
                guid, RootType, SessionId, PolicyOwner, PolicyLike, Active, PolicyRules, dtStart, dtEnd);
        }

        public static DataSet GetListTypes(string SessionId, string sCulture, List<galsaRio.Logic.PTTreeNode> aselection, bool aisFromScheduler, string aTaskID, string sCurrentUser)
        {
            // A fresh ReportManager is created per call; none is cached between calls.
            Belvovan.Core.Logic.Operations.Analysis.ReportManager reportManager = new Belvovan.Core.Logic.Operations.Analysis.ReportManager(
                aselection, aisFromScheduler, aTaskID, sCurrentUser);

            return reportManager.GetListTypes(SessionId, sCulture);
        }

        public static DataSet GetSiteDefinitions(string SessionId, string sCulture, List<galsaRio.Logic.PTTreeNode> aselection, bool aisFromScheduler, string aTaskID, string sCurrentUser)
        {
            Belvovan.Core.Logic.Operations.Analysis.ReportManager reportManager = new Belvovan.Core.Logic.Operations.Analysis.ReportManager(
                aselection, aisFromScheduler, aTaskID, sCurrentUser);
            return reportManager.GetSiteDefinitions(SessionId, sCulture);
        }

        public static DataSet GetSPAlerts(string guid, string RootType, string SessionId, string upperLevel,
            string sUsers, string sEvent, string sFrequency, string sTitle, string sType, string sURLBase,
            List<galsaRio.Logic.PTTreeNode> aselection, bool aisFromScheduler, string aTaskID, string sCurrentUser, string propName, string propValue)
        {
            // The selection, scheduler flag, task id and user go to the constructor. The rest go
            // unchanged to ReportManager.GetSPAlerts.
            Belvovan.Core.Logic.Operations.Analysis.ReportManager reportManager = new Belvovan.Core.Logic.Operations.Analysis.ReportManager(
                aselection, aisFromScheduler, aTaskID, sCurrentUser);

            return reportManager.GetSPAlerts(guid, RootType, SessionId, upperLevel,
            sUsers, sEvent, sFrequency, sTitle, sType, sURLBase, propName, propValue);
        }

        public static DataSet GetReportSettings(string sSessionId)
        {
            // Wraps the single settings table in a DataSet named "ReportSettings"; the session id
            // is not used in building it.
            DataSet myDataSet = (new DataSet("ReportSettings"));
            DataTable dataTable = GetReportSettingsTable();
            myDataSet.Tables.Add(dataTable);

            return myDataSet;
        }

        /// <summary>
        /// Builds a one-row table of 46 style columns: six level groups and the LITERALS, SELECT
        /// and PERMS groups of five settings each, plus BLANKSBACKGROUNDCOLOR. Each cell holds the
        /// application setting with the same name.
        /// </summary>
        public static DataTable GetReportSettingsTable()
        {
            List<string> columnNames = new List<string>(){
                        "LEVEL1BACKGROUNDCOLOR",
                        "LEVEL1FOREGROUNDCOLOR",
                        "LEVEL1FONTFAMILY",
                        "LEVEL1FONTSIZE",
                        "LEVEL1UNDERLINE",
                        "LEVEL2BACKGROUNDCOLOR",
                        "LEVEL2FOREGROUNDCOLOR",
                        "LEVEL2FONTFAMILY",
                        "LEVEL2FONTSIZE",
                        "LEVEL2UNDERLINE",
                        "LEVEL3BACKGROUNDCOLOR",
                        "LEVEL3FOREGROUNDCOLOR",
                        "LEVEL3FONTFAMILY",
                        "LEVEL3FONTSIZE",
                        "LEVEL3UNDERLINE",
                        "LEVEL4BACKGROUNDCOLOR",
                        "LEVEL4FOREGROUNDCOLOR",
                        "LEVEL4FONTFAMILY",
                        "LEVEL4FONTSIZE",
                        "LEVEL4UNDERLINE",
                        "LEVEL5BACKGROUNDCOLOR",
                        "LEVEL5FOREGROUNDCOLOR",
                        "LEVEL5FONTFAMILY",
                        "LEVEL5FONTSIZE",
                        "LEVEL5UNDERLINE",
                        "LEVEL6BACKGROUNDCOLOR",
                        "LEVEL6FOREGROUNDCOLOR",
                        "LEVEL6FONTFAMILY",
                        "LEVEL6FONTSIZE",
                        "LEVEL6UNDERLINE",
                        "LITERALSBACKGROUNDCOLOR",
                        "LITERALSFOREGROUNDCOLOR",
                        "LITERALSFONTFAMILY",
                        "LITERALSFONTSIZE",
                        "LITERALSUNDERLINE",
                        "SELECTBACKGROUNDCOLOR",
                        "SELECTFOREGROUNDCOLOR",
                        "SELECTFONTFAMILY",
                        "SELECTFONTSIZE",
                        "SELECTUNDERLINE",
                        "PERMSBACKGROUNDCOLOR",
                        "PERMSFOREGROUNDCOLOR",
                        "PERMSFONTFAMILY",
                        "PERMSFONTSIZE",
                        "PERMSUNDERLINE",
                        "BLANKSBACKGROUNDCOLOR"
                        };

            DataTable dataTable = new DataTable("ReportSettings");

            // create all the columns
            galsaRio.Reports.ReportsCommon.createColumns(columnNames.ToArray(), dataTable);
            DataRow dataRow = dataTable.NewRow();
            foreach (string columnName in columnNames)
            {
                // The names are already upper case, so ToUpper leaves the setting key unchanged.
                dataRow[columnName] = galsaRio.Logic.CoreCommon.getAppSettings(columnName.ToUpper());
            }
            dataTable.Rows.Add(dataRow);

            return dataTable;
        }

        public static DataTable GetReportSelectionAsDatatable(List<galsaRio.Logic.PTTreeNode> selection)
        {

            return galsaRio.Reports.ReportsCommon.GetReportSelection(selection);
        }

        /// <summary>
        /// Builds a one-row "Headers" table whose cells are resolved by column name. Some names get
        /// computed values such as URLs, flags, the user or warnings. Every other name takes
        /// resource text looked up by the name itself, then by "&lt;reportname&gt;_&lt;name&gt;".
        /// </summary>
        public static DataSet GetReportHeadings(string sReportName, string[] sHeadings, string sCulture, string sTaskId, bool isFromScheduler, string sCurrentUser, List<galsaRio.Logic.PTTreeNode> selection)
        {
            // SPVERSION, NATIVE, O365 and ISFROMSCHEDULER are appended when absent, so every
            // heading table carries these four environment columns after the caller's own.
            List<string> columnNames = sHeadings.ToList();

            if (!columnNames.Contains("SPVERSION"))
            {
                columnNames.Add("SPVERSION");
            }
            if (!columnNames.Contains("NATIVE"))
            {
                columnNames.Add("NATIVE");
            }
            if (!columnNames.Contains("O365"))
            {
                columnNames.Add("O365");
            }
            if (!columnNames.Contains("ISFROMSCHEDULER"))
            {
                columnNames.Add("ISFROMSCHEDULER");
            }

            // The traverse object supplies culture, user, site and selection context, and the
            // using block disposes it after the DataSet is built.
            using (xcTraverse xT = new xcTraverse(isFromScheduler, sCurrentUser))
            {
                DataSet dataSet = (new DataSet("ReportHeaders"));
                DataTable dataTable = new DataTable("Headers");

                // create all the columns
                galsaRio.Reports.ReportsCommon.createColumns(columnNames.ToArray(), dataTable);
                DataRow dataRow = dataTable.NewRow();

                xT.InitCulture(sCulture);

                Dictionary<string, object> savedTask = null;

                // Task based or action - get all the values..
                if (xT.isAction || !string.IsNullOrEmpty(sTaskId))
                {
                    savedTask = galsaRio.Reports.ReportsCommon.GetTaskData(sTaskId);
                }

                foreach (string columnName in columnNames)
                {
                    // The name tests form one else-if chain despite the indentation. Names are
                    // compared exactly, except totalpermittedusers, isclientom and native, which
                    // are compared lower-cased.
                    if (columnName == "CACHEDDATE")
                    {
                        // Switches the thread culture so the discovery time is formatted in the
                        // resource culture. The thread keeps that culture after this method
                        // returns.
                        System.Threading.Thread.CurrentThread.CurrentCulture = xT.resourceCulture;
                        dataRow[columnName] = galsaRio.Reports.ReportsCommon.GetLastDiscoveryTime().ToString();
                    }
                    else
                        if (columnName == "SPVERSION")
                        {
                            dataRow[columnName] = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber.ToString();
                        }
                        else
                            if (columnName == "O365")
                            {
                                dataRow[columnName] = SPAccessCore.SPAccessC.isClientOM ? "Y" : "N";
                            }
                                else
                                    if (columnName == "ISFROMSCHEDULER")
                                    {
                                        dataRow[columnName] = isFromScheduler ? "Y" : "N";
                                    }
                                    else
                                        if (columnName == "CURRENTUSER")
                                        {
                                            string adjustedUsername = SPAccessCore.CoreSPCompatible.DeClaimName((SPWeb)null, xT.sCurrentUser);
                                            dataRow[columnName] = adjustedUsername;
                                        }

                        else
                            if (columnName == "ADDUSER2TOTAL")
                            {
                                // The cell is built from the negation: false when the user is a
                                // farm administrator and the SUPERADMIN setting is "TRUE" in any
                                // case, true otherwise, then converted by xcBool2Int.
                                dataRow[columnName] = galsaRio.Logic.Common.xcBool2Int(
                                    (
                                    (xT.oUser.isUserFarmAdministrator && LibCommon.getAppSettings("SUPERADMIN").ToUpper() == "TRUE")
                                    )
                                    ? false : true);
                            }
                            else
                                if (columnName == "CENTRALURL")
                                {
                                    dataRow[columnName] = galsaRio.Logic.SPAccess.getCentralAdminURL(xT.CPZone);
                                }
                                else
                                    if (columnName == "ADMINURL")
                                    {
                                        // The base is the home farm URL under the client object
                                        // model, or the traverse site's URL otherwise, followed by
                                        // the layouts path and the main page. ROOTURL below is the
                                        // same without the page.
                                        dataRow[columnName] = (SPAccessCore.SPAccessC.isClientOM ? galsaRio.Logic.CoreCommon.GetHomeFarmUrl() : xT.CPSite.Url) + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcMain.aspx";
                                    }
                                    else
                                        if (columnName == "ROOTURL")
                                        {
                                            dataRow[columnName] = (SPAccessCore.SPAccessC.isClientOM ? galsaRio.Logic.CoreCommon.GetHomeFarmUrl() : xT.CPSite.Url) + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan();
                                        }
                                        else
                                            if (columnName == "TOOMANYROWS")
                                            {
                                                // The resource string is a format whose {0} receives
                                                // the row cap: SCHEDULEDREPCAP for scheduled runs,
                                                // REPCAP otherwise.
                                                dataRow[columnName] = String.Format(xcTraverse.ResourceManager.GetString(columnName, xT.resourceCulture), galsaRio.Logic.CoreCommon.GetLimit(isFromScheduler ? "SCHEDULEDREPCAP" : "REPCAP"));
                                            }
                                            else
                                                if (columnName == "MAINHEADER" && savedTask != null)
                                                {
                                                    String tType = (string)savedTask["TaskType"];

                                                    // The task-specific key is lower-cased report name,
                                                    // column and task type. For report "xcrA" and type
                                                    // "T" it is "xcra_MAINHEADER_T".
                                                    string text = xcTraverse.ResourceManager.GetString(sReportName.ToLower() + "_" + columnName + "_" + tType, xT.resourceCulture);

                                                    if (!string.IsNullOrEmpty(text))
                                                    {
                                                        text = text.Replace("@UserName", savedTask["UserName"].ToString());
                                                        // @INSERTED becomes the short date and short time of
                                                        // the task's insert time, separated by a space, in
                                                        // the current culture.
                                                        text = text.Replace("@INSERTED", ((DateTime)savedTask["INSERTED"]).ToShortDateString() + " " + ((DateTime)savedTask["INSERTED"]).ToShortTimeString());
                                                    }
                                                    else
                                                    {
                                                        // The report-level header has no placeholder
                                                        // substitution.
                                                        text = xcTraverse.ResourceManager.GetString(sReportName.ToLower() + "_" + columnName, xT.resourceCulture);
                                                    }

                                                    dataRow[columnName] = text;
                                                }
                                                else
                                                    if (columnName == "WARNINGS")
                                                    {
                                                        string warnings = "";

                                                        // Warnings appear only for saved tasks that are not
                                                        // actions, prefixed with the localized WARNINGS
                                                        // label and a space; otherwise the cell is empty.
                                                        if (!xT.isAction && savedTask != null)
                                                        {
                                                            warnings = (string)savedTask["Warnings"];

                                                            if (!string.IsNullOrEmpty(warnings))
                                                            {
                                                                warnings = xcAdminResources.WARNINGS + " " + warnings;
                                                            }
                                                        }

                                                        dataRow[columnName] = warnings;
                                                    }
                                                    else
                                                        if (columnName == "CLAIMSWARNINGCACHED")
                                                        {
                                                            string text = "";

                                                            // Claims warnings need version SPV14 or later and a
                                                            // claims-enabled member in the selection. This one
                                                            // checks the selection passed in and uses a
                                                            // report-specific key; CLAIMSWARNING below checks
                                                            // the traverse selection and uses a fixed
                                                            // "xcReports_" key.
                                                            if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 && CPCommonA.IsMemberOfSelectionClaimsEnabled(selection))
                                                            {
                                                                text = xcTraverse.ResourceManager.GetString(sReportName.ToLower() + "_" + columnName, xT.resourceCulture);
                                                            }

                                                            dataRow[columnName] = text;
                                                        }
                                                        else
                                                            if (columnName == "CLAIMSWARNING")
                                                            {
                                                                string text = "";

                                                                if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 && CPCommonA.IsMemberOfSelectionClaimsEnabled(xT.selection))
                                                                {
                                                                    text = xcTraverse.ResourceManager.GetString("xcReports_" + columnName, xT.resourceCulture);
                                                                }

                                                                dataRow[columnName] = text;
                                                            }
                                                            else
                                                                if (columnName == "PROCESSAUDITNAMES")
                                                                {
                                                                    string auditLookup = LibCommon.getAppSettings("PROCESSAUDITNAMES").ToLower();

                                                                    // A missing setting is reported as "true".
                                                                    if (string.IsNullOrEmpty(auditLookup))
                                                                    {
                                                                        auditLookup = "true";
                                                                    }

                                                                    dataRow[columnName] = auditLookup;
                                                                }
                                                                else
                                                                    if (columnName.ToLower() == "totalpermittedusers")
                                                                    {
                                                                        // any ends up true only if at least one node comes
                                                                        // before the first LIST or LIB node, or WEB node
                                                                        // with AllChildren. For [SITE, LIST] it is true; for
                                                                        // [LIST, SITE] or an empty selection it is false and
                                                                        // the live text is used. A null selection throws.
                                                                        bool any = false;
                                                                        foreach (galsaRio.Logic.PTTreeNode p in selection)
                                                                        {
                                                                            if (p.type != null && (p.type == "LIST" || p.type == "LIB"))
                                                                            {
                                                                                break;
                                                                            }
                                                                            if (p.type == "WEB" && p.AllChildren)
                                                                            {
                                                                                break;
                                                                            }
                                                                            any = true;
                                                                        }
                                                                        if (any)
                                                                        {
                                                                            dataRow[columnName] = xcTraverse.ResourceManager.GetString("TotalPermittedUsers", xT.resourceCulture);
                                                                        }
                                                                        else
                                                                        {
                                                                            dataRow[columnName] = xcTraverse.ResourceManager.GetString("TotalPermittedUsersLive", xT.resourceCulture);
                                                                        }

                                                                    }
                                                                    else
                                                                        if (columnName.ToLower() == "isclientom")
                                                                        {
                                                                            dataRow[columnName] = SPAccessCore.SPAccessC.isClientOM.ToString().ToLower();
                                                                        }
                                                                        else
                                                                            if (columnName.ToLower() == "native")
                                                                            {
                                                                                dataRow[columnName] = (galsaRio.Logic.CoreCommon.isPureSP) ? "Y" : "N";
                                                                            }

                        else
                        {
                            // Every other column name takes resource text by its own id, falling
                            // back to "<reportname lower-cased>_<id>".
                            string id = columnName;

                            if (columnName == "HITS")
                            {
                                // Exactly version SPV14 swaps in the HITS2 resource; other
                                // versions keep HITS.
                                if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV14)
                                    id = "HITS2";
                            }

                            string text = xcTraverse.ResourceManager.GetString(id, xT.resourceCulture);

                            if (string.IsNullOrEmpty(text))
                            {
                                text = xcTraverse.ResourceManager.GetString(sReportName.ToLower() + "_" + id, xT.resourceCulture);
                            }

                            dataRow[columnName] = text;

                        }

                }
                dataTable.Rows.Add(dataRow);

                dataSet.Tables.Add(dataTable);

                return dataSet;
            }
        }

        public static bool IsReportResultDS(xcPopulatedDataSet ds, List<string> parameterDatasets)
        {
            // A set counts as report output unless it is the headings set or one of the named
            // parameter sets.
            return ds.setName != "xcHeadings" &&
                !parameterDatasets.Contains(ds.setName);
        }

        /// <summary>
        /// For each set named storage_virtualserversds (any case) that has a rowOrder column,
        /// rebuilds its first table sorted by Hits descending, or by Size when there is no Hits
        /// column. rowOrder is renumbered 0, 1, 2… in the new order. The where clause reads
        /// Tables[0], so a matching set with no tables throws.
        /// </summary>
        public static void SortActivityStorageDS(List<xcPopulatedDataSet> xcSets)
        {
            // The query is deferred and is evaluated once by Count and again by the foreach.
            // Replacing a set's tables does not change xcSets, so the enumeration is not
            // disturbed.
            var storageSets = from s in xcSets
                        where s.setName.ToLower() == "storage_virtualserversds" && s.ds.Tables[0].Columns.Contains("rowOrder")
                        select s;

            if (storageSets.Count() > 0)
            {
                foreach (var s in storageSets)
                {
                    // THERE IS ONLY ONE TABLE 
                    DataTable sortedTable = s.ds.Tables[0].Clone();
                    DataRow[] drs;                    
                    if (s.ds.Tables[0].Columns.Contains("Hits"))
                    {
                         drs = s.ds.Tables[0].Select("", "Hits DESC");
                    }
                    else if (s.ds.Tables[0].Columns.Contains("Size"))
                    {
                        drs = s.ds.Tables[0].Select("", "Size DESC");
                    }
                    else
                    {
                        // A table with neither sort column is left untouched.
                        continue;
                    }
                    int i = 0;
                    foreach (DataRow dr in drs)
                    {
                        DataRow sortedRow = sortedTable.NewRow();
                        sortedRow.ItemArray = dr.ItemArray;
                        sortedRow.SetField<int>("rowOrder", i++);
                        sortedTable.Rows.Add(sortedRow);
                    }
                    // The original table is dropped and the sorted copy becomes the set's only
                    // table.
                    s.ds.Tables.Clear();
                    s.ds.Tables.Add(sortedTable);
                }
            }
        }

        /// <summary>
        /// For type "SITE" the column parameter is "xcTopHierarchy.SITEGUID". The type text is
        /// inserted unchanged between the fixed prefix and suffix.
        /// </summary>
        public static Dictionary<string, object> GetRootParams(String type, string guid)
        {
            Dictionary<string, object> hshParms = new Dictionary<string, object>();
            string col = "xcTopHierarchy." + type + "GUID";
            hshParms.Add("@COL", col);
            hshParms.Add("@GUID", guid);
            return hshParms;
        }

        public static void PopulateDDFromDB(string SQLName, WebDataManager dbman, string FieldName, Dictionary<string, object> hshParms, Control control)
        {
            hshParms.Add("@FieldName", FieldName);

            xcDropDownList dropDown = control as xcDropDownList;
            xcListBox listBox = control as xcListBox;

            if (listBox != null)
            {//this is for multiselect listbox
                listBox.Items.Clear(); //added to erase any data from a prior selection
            }
            else if (dropDown != null)
            {
                // clear drop down of previous sites
                dropDown.Items.Clear();
            }
            else
            {
                // Only xcListBox and xcDropDownList are accepted; any other control is rejected
                // before the query runs.
                throw new Exception("PopulateDDFromDB: wrong control passed in");
            }
            CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL_Search", SQLName, hshParms);
            try
            {
                while (dr.Read())
                {
                    if (dr[0] is DBNull)
                        continue;

                    string displayText = null;
                    string valueStr = null;
                    // For Template values the display text is cut before the first "(" and
                    // trimmed, so "Blog (X)" shows as "Blog". A value starting with "(" is kept
                    // whole because idx must be above 0.
                    if (FieldName != "Template")
                    {
                        displayText = dr[0].ToString();
                        valueStr = displayText;
                    }
                    else
                    {
                        valueStr = dr[0].ToString();
                        displayText = dr[0].ToString();

                        int idx = valueStr.IndexOf("(");
                        if (idx > 0)
                        {
                            displayText = displayText.Substring(0, idx).Trim();
                        }
                    }
                    // The arguments go in (text, value) order, so the item text is valueStr and
                    // the item value is displayText. For Template rows the text is therefore the
                    // full string and the value the trimmed one.
                    InsertListItem(control, valueStr, displayText, -1);
                }
            }
            finally { dr.Close(); }
            if ((listBox != null && listBox.Items.Count == 0) ||
                (dropDown != null && dropDown.Items.Count == 0))
            {
                // Here the text is the localized no-values label and the value "NOVALUES".
                InsertListItem(control, xcAdminResources.NoValues, "NOVALUES", -1);
            }
            // Inserted at index 0 after loading, so the Select prompt (value "NONE") comes before
            // every loaded or NOVALUES item.
            InsertListItem(control, xcAdminResources.Select, "NONE", 0);

            hshParms.Remove("@FieldName");

        }

        /// <summary>
        /// A negative insertBefore appends; zero or more inserts at that index and shifts later
        /// items down.
        /// </summary>
        public static void InsertListItem(Control control, string text, string value, int insertBefore)
        {
            xcListBox listBox = control as xcListBox;
            xcDropDownList dropDown = control as xcDropDownList;
            if (listBox == null && dropDown == null)
            {
                throw new Exception("PopulateDDFromDB: wrong control passed in");
            }
            if (listBox != null)
            {
                if (insertBefore < 0)
                    listBox.Items.Add(new Telerik.Web.UI.RadListBoxItem(text, value));
                else
                    listBox.Items.Insert(insertBefore, new Telerik.Web.UI.RadListBoxItem(text, value));
            }
            else
                if (insertBefore < 0)
                    dropDown.Items.Add(new Telerik.Web.UI.RadComboBoxItem(text, value));
                else
                    dropDown.Items.Insert(insertBefore, new Telerik.Web.UI.RadComboBoxItem(text, value));
        }

        /// <summary>
        /// True only when the node shows a check box and its web has at least one subweb. Site and
        /// web are opened by GUID and disposed by the using blocks.
        /// </summary>
        public static bool CheckForNoChildren(galsaRio.Logic.PTTreeNode node)
        {
            bool valid = true;
            if (node.ShowCheckBox)
            {
                using (SPSite site = new SPSite(node.SITEGUID))
                {
                    using (SPWeb web = site.OpenWeb(node.guid))
                    {
                        if (web.Webs.Count == 0)
                        {
                            valid = false;
                        }
                    }
                }
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// False as soon as any WEB node includes all children; true otherwise, including for an
        /// empty list.
        /// </summary>
        public static bool CanRunAsCached(List<galsaRio.Logic.PTTreeNode> list)
        {
            foreach (galsaRio.Logic.PTTreeNode node in list)
            {
                if (node.type == "WEB" && node.AllChildren == true)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Asks the admin database whether the current farm and user have cached data. The result
        /// is true if any row's numberHits, trimmed, is not "0". Errors are traced and the method
        /// returns the value reached so far, with the reader and connection closed in every case.
        /// </summary>
        public static bool hasCachedValues()
        {
            bool retValue = false;
            string sConnectionString = "xcAdmin";
            string adminProc = "GET_CACHED_DATA";

            WebDataManager dbman = null;
            CPSqlDataReader dr = null;
            try
            {
                // The user name is de-claimed and lower-cased before it is sent as @USERNAME.
                string currentUser = SPAccessCore.CoreSPCompatible.DeClaimName(SPAccessCore.SPAccessC.GetUserName()).ToLower();

                dbman = CommonC.OpenAdminConnection(sConnectionString);

                Dictionary<string, object> hshParms = new Dictionary<string, object>();
                hshParms.Add("@FARMGUID", SPAccessCore.SPAccessC.GetFarmId());
                hshParms.Add("@USERNAME", currentUser);

                dr = dbman.GetDatareader(sConnectionString, "SQL_Reports", adminProc, hshParms);

                if (dr != null)
                {
                    while (dr.Read())
                    {
                        if (!galsaRio.Logic.Common.xc2string(dr["numberHits"]).Trim().Equals("0"))
                        {
                            retValue = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, String.Format("Error getting Cached Data from CP database: '{0}' '{1}'", ex.Message, ex.StackTrace), galsaRio.Logic.SPAccess.SPAccessSwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                if (dbman != null)
                {
                    dbman.CloseConnection(sConnectionString);
                }
            }
            return retValue;
        }
        public static DateTime GetLastDiscoveryTime()
        {
            return galsaRio.Reports.ReportsCommon.GetLastDiscoveryTime();
        }

        public static DataSet PopulatePermissions(string culture, string guid, string type, string SessionId, bool useSelect, bool includeSiteAdmin, List<galsaRio.Logic.PTTreeNode> selection, bool includeAnonymous)
        {
            return galsaRio.Reports.ReportsCommon.PopulatePermissions(culture, guid, type, SessionId, selection, includeAnonymous);
        }

        public static DataSet GetDropdownCodes(string culture, string SessionId, string dropdown, string dsname)
        {
            return galsaRio.Reports.ReportsCommon.GetDropdownCodes(culture, SessionId, dropdown, dsname);
        }

        /*                                                         
         *                                                        
         * HELPERS                                                                                                                 
         */

        public static byte[] StringToByteArray(string pXmlString) //added for smaller memory Load
        {
            // UTF8Encoding.GetBytes never writes a byte-order mark, and a null string throws
            // ArgumentNullException.
            UTF8Encoding encoding = new UTF8Encoding();
            //holds text in bytes
            return encoding.GetBytes(pXmlString);

        }

        /// <summary>
        /// Appends the UTF-8 bytes of the builder's current text to bytesOut; the builder itself is
        /// not cleared.
        /// </summary>
        private static void AddToBytes(ref byte[] bytesOut, StringBuilder sb) //added for smaller memoryLoad
        {

            byte[] addArray = StringToByteArray(sb.ToString());
            CombineBytes(ref bytesOut, ref addArray);

        }

        /// <summary>
        /// Array.Resize allocates a larger array, copies bin into it and updates the caller's
        /// reference, then bin2 is copied after the original length. bin must not be null because
        /// its Length is read first. bin2 is nulled in the caller through the ref parameter.
        /// </summary>
        public static void CombineBytes(ref byte[] bin, ref byte[] bin2)
        {
            int origLength = bin.Length;
            Array.Resize(ref bin, bin.Length + bin2.Length);

            for (int i = 0; i < bin2.Length; i++)
                bin[origLength + i] = bin2[i];
            bin2 = null;

        }

        /// <summary>
        /// Exports one table, header line first, in one of three modes. With CSVTOFILE "true" on a
        /// scheduled run, rows are appended to a physical file and bytesOut only receives a note
        /// naming the file. On other scheduled runs, rows are appended to bytesOut in batches.
        /// Otherwise header and rows accumulate in sb, which is converted once at the end.
        /// </summary>
        public static void ExportDataTable2CSV(ref byte[] bytesOut, StringBuilder sb, DataTable dtExport, string sTableName, string delimiter, string sPhysFileName, bool isFromScheduler)
        {
            // A null sb is replaced locally; text added to it is not visible to the caller.
            if (sb == null)
            {
                sb = new StringBuilder(300);
            }
            StringBuilder sbrow = new StringBuilder(sb.Length * 2);
            string sThreshold = LibCommon.getAppSettings("CSVTOFILE").ToLower();

            // Batch size for scheduled runs comes from CSVROWSATATIME, and 500 is used when the
            // setting converts to 0.
            int limitActivityPull = 500;
            limitActivityPull = (int)galsaRio.Logic.Common.xc2long(LibCommon.getAppSettings("CSVROWSATATIME"));

            if (limitActivityPull == 0)
            {
                limitActivityPull = 500;

            }


            bool cvsFileFlag = false;
            HttpContext httpContext = HttpContext.Current;
            CultureInfo invCulture = System.Globalization.CultureInfo.InvariantCulture;
            String strDateTime = (System.DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", invCulture));

            FileStream fs = null;
            StreamWriter sw = null;

            if (sThreshold.ToLower() == "true")
            {

                if (isFromScheduler)
                {
                    cvsFileFlag = true;
                    // File mode needs HttpContext.Current to map the virtual path; FileMode.Append
                    // creates the file or appends to an existing one.
                    sPhysFileName = httpContext.Server.MapPath(sPhysFileName);
                    fs = new FileStream(sPhysFileName, FileMode.Append);
                    sw = new StreamWriter(fs);
                }
            }

            try
            { //so that we always properly close any open files even if an exception is thrown from within the logic

                if (cvsFileFlag && isFromScheduler)
                {
                    // A marker line with the table name and a blank line precede the column names,
                    // so several tables can share one output.
                    sbrow.Append(">>>>>>>>>>>>>>>>>>>>>>>" + sTableName + ">>>>>>>>>>>>>>>>>>>>>>" +
                        Environment.NewLine + Environment.NewLine);

                    foreach (DataColumn dataColumn in dtExport.Columns)
                    {
                        sbrow.Append(dataColumn.ColumnName + delimiter);
                    }
                    // Only the last character is searched, so the trailing delimiter becomes a
                    // line break only when the delimiter is one character long.
                    sbrow.Replace(delimiter, Environment.NewLine, sbrow.Length - 1, 1);

                    if (isFromScheduler)
                    {
                        sw.Write(sbrow.ToString());
                    }
                }
                else
                {
                    sb.Append(">>>>>>>>>>>>>>>>>>>>>>>" + sTableName + ">>>>>>>>>>>>>>>>>>>>>>" +
                        Environment.NewLine + Environment.NewLine);

                    foreach (DataColumn dataColumn in dtExport.Columns)
                    {
                        sb.Append(dataColumn.ColumnName + delimiter);
                    }
                    sb.Replace(delimiter, Environment.NewLine, sb.Length - 1, 1);

                    if (isFromScheduler)
                    {
                        // Scheduled runs without a file flush the header to bytesOut at once; the
                        // non-scheduled path keeps it in sb.
                        AddToBytes(ref bytesOut, sb);
                    }
                }

                // Rows are copied to a list first because scheduled runs remove each row from
                // dtExport inside the loop, which would otherwise disturb iteration.
                var exportRows = new List<DataRow>();
                foreach (DataRow dataRow in dtExport.Rows)
                {
                    exportRows.Add(dataRow);
                }
                if (sbrow.Length > 0)
                {
                    // In file mode this clears the written header from sbrow except its final
                    // character, which stays at the front of the first row.
                    sbrow.Remove(0, sbrow.Length - 1);
                }

                if (dtExport.Rows.Count > galsaRio.Reports.ReportsCommon.ReportLimit(false))
                {
                    galsaRio.Logic.CoreCommon.ForceGC();
                }
                int garbageCollectTime = 0;
                int markCount = 0;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before real csv loop ", galsaRio.Logic.SPAccess.SPAccessSwitch);
                // Each row is built in sbrow. Scheduled runs flush sbrow every limitActivityPull
                // rows, for example at 500, 1000 and so on; the non-scheduled run moves each row
                // into sb immediately.
                for (int rowIndex = 0; rowIndex < exportRows.Count; rowIndex++)
                {
                    DataRow dataRow = exportRows[rowIndex];
                    int cols = 0;

                    foreach (object o in dataRow.ItemArray)
                    {
                        string value = galsaRio.Logic.CoreCommon.xc2string(o);
                        string typeName = dtExport.Columns[cols++].DataType.Name.ToLower();
                        // Empty decimal and int32 cells export as "0"; other empty types stay
                        // empty.
                        if (typeName == "decimal" || typeName == "int32")
                        {
                            if (string.IsNullOrEmpty(value)) 
                            { 
                                value = "0"; 
                            }
                        }
                        if (delimiter == ",")
                        {
                            // With a comma delimiter, a value containing a comma is quoted and its
                            // quotes doubled: a,"b" becomes "a,""b""". Values without a comma are
                            // written as they are, quotes included.
                            if (value.IndexOf(",") >= 0)
                            {
                                value = "\"" + value.Replace("\"", "\"\"") + "\"";
                            }
                        }
                        sbrow.Append(value + delimiter);
                    }
                    sbrow.Replace(delimiter, Environment.NewLine, sbrow.Length - 1, 1);

                    if (isFromScheduler)
                    {
                        markCount++;

                        if (markCount >= limitActivityPull)
                        {
                            if (cvsFileFlag)
                            {
                                sw.Write(sbrow.ToString());
                            }
                            else
                            {
                                AddToBytes(ref bytesOut, sbrow);
                            }

                            markCount = 0;
                            sbrow.Remove(0, sbrow.Length);
                        }

                        //lets clear any memory..
                        if (isFromScheduler)
                        {
                            // Scheduled runs empty the caller's DataTable row by row as they
                            // export it.
                            dtExport.Rows.Remove(dataRow);
                        }
                        dataRow = null;

                        garbageCollectTime++;
                        // The counter forces a collection on every 5001st row and then restarts
                        // from 0.
                        if (garbageCollectTime > 5000)
                        {
                            galsaRio.Logic.CoreCommon.ForceGC();
                            garbageCollectTime = 0;
                        }
                    }
                    else
                    {
                        sb.Append(sbrow.ToString());
                        sbrow.Remove(0, sbrow.Length);
                    }
                }
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "After real csv loop ", galsaRio.Logic.SPAccess.SPAccessSwitch);

                //add any left over

                if (isFromScheduler)
                {
                    if (cvsFileFlag)
                    {
                        // Rows left over from the last partial batch go to the file. bytesOut then
                        // gets only a line naming the physical file.
                        sw.Write(sbrow.ToString());
                        sw.Write(Environment.NewLine);
                        sb = new StringBuilder(Environment.NewLine);
                        sb.Append("The physical file created is " + sPhysFileName + Environment.NewLine);
                        AddToBytes(ref bytesOut, sb);
                    }
                    else
                    {
                        sbrow.AppendLine();
                        AddToBytes(ref bytesOut, sbrow);
                    }
                }
                else
                {
                    // sb is not cleared, so the bytes added are everything sb held, including any
                    // text it already contained on entry.
                    sb.Append(Environment.NewLine);
                    AddToBytes(ref bytesOut, sb);
                }
            }

            finally
            {
                // Closing the writer also closes the underlying stream; the later FileStream.Close
                // on the closed stream has no further effect.
                if (cvsFileFlag)
                {
                    if (sw != null)
                    {
                        sw.Flush();
                        sw.Close();
                    }

                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the table as a custom SharePoint list and returns false on any exception. With
        /// IncludeTimeStamp the data set name and current time are added: "R&lt;TS&gt;" with set
        /// "DS" becomes "R_DS_" followed by the time, and a name without "&lt;TS&gt;" gets "_DS_"
        /// and the time appended. The time uses DateTime.ToString in the current culture.
        /// </summary>
        public static bool ExportDataTable2SPList(DataTable dtExport, string siteUrl, string ListName, string DataSetName, bool IncludeTimeStamp, bool bUseVersioning)
        {
            string lname = "";

            if (IncludeTimeStamp)
            {
                //SPECIAL LOGIC TO PLACE TIMESTAMP IN PLACE MARKER IF ONE WAS PUT INTO THE LIST NAME
                int Loc = ListName.IndexOf("<TS>");
                if (Loc == -1)
                {
                    lname = ListName + "_" + DataSetName + "_" + DateTime.Now.ToString();
                }
                else
                {
                    lname = ListName.Insert(Loc, "_" + DataSetName + "_").Replace("<TS>", DateTime.Now.ToString());
                }

            }
            else
            {
                lname = ListName + "_" + DataSetName;
            }

            bool bExportOk = true;
            try
            {
                // RunWithElevatedPrivileges runs the delegate under the application pool identity.
                // The SPSite is opened inside it so the list is created with elevated rights, and
                // the delegate sets the captured bExportOk.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // create dataset, save dataset to list
                    using (SPSite sSite = new SPSite(siteUrl))
                    {
                        using (SPWeb sWeb = sSite.OpenWeb(galsaRio.Logic.SiteActions.GetDestRelativeUrl(siteUrl, sSite.ServerRelativeUrl)))
                        {
                            bExportOk = ListItemsCommonA.CreateCustomSPList(sWeb, lname, dtExport, bUseVersioning);
                        }
                    }
                });
            }
            catch (Exception)
            {
                bExportOk = false;
            }
            return bExportOk;
        }

        public static bool HasInvalidFileCharacters(string input)
        {
            // regex matches for characters not allowed in file names
            string lookFor = @"\~#%&*{}/:<>?|""";
            // Regex.Escape makes each listed character literal inside the class, so a single
            // occurrence anywhere returns true. An empty string returns false and a null input
            // throws.
            Match invalidCharMatch = Regex.Match(input, string.Format("[{0}]", Regex.Escape(lookFor)));

            if (invalidCharMatch.Success)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public static bool HasInvalidFileCharactersSchedMaint(string input)
        {
            // regex matches for valid scheduled task name should not contain some charaters
            string lookFor = @"\~#%&*{}/:?|"";-";
            // Differs from the file-name set by allowing < and > and rejecting ; and -. The hyphen
            // is last in the class, so it is read literally.
            Match invalidCharMatch = Regex.Match(input, string.Format("[{0}]", Regex.Escape(lookFor)));

            if (invalidCharMatch.Success)
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        public static bool isEmailOkay(string input)
        {
            // regex matches for valid emails 

            Regex emailRegex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
            return emailRegex.IsMatch(input);
        }

        /// <summary>
        /// Stores grid settings XML under the composite key and returns "" on success. The parser
        /// resolves no external resources. The first child node is removed: an XML declaration if
        /// present, otherwise the document element itself. A named setting that already exists
        /// under ANYUSERNAME returns "DUPLICATE" and nothing is stored.
        /// </summary>
        public static string SaveGridSettings(ReportSettingsDataContract settings, string user)
        {
            string key = GetSettingsKey(settings);

            XmlDocument xmlSettings = new XmlDocument();
            xmlSettings.XmlResolver = null;
            xmlSettings.LoadXml(settings.settings);

            if (xmlSettings.ChildNodes.Count > 0)
            {
                XmlNode first = xmlSettings.ChildNodes[0];

                xmlSettings.RemoveChild(first);
            }

            if (!string.IsNullOrEmpty(settings.Name) && CommonC.GetPersonalInfo("ANYUSERNAME", key) != null)
            {
                return "DUPLICATE";
            }
            CommonC.SetPersonalInfo(xmlSettings, user, "", null, key);
            return "";
        }

        private static string GetSettingsKey(string ReportName, string DataSetName)
        {
            // Report "xcrA" and set "ds1" give "xcrA-ds1".
            return ReportName + "-" + DataSetName;
        }

        private static string GetSettingsKey(string ReportName, string DataSetName, string settingsName)
        {
            string key = GetSettingsKey(ReportName, DataSetName);

            if (!string.IsNullOrEmpty(settingsName))
            {
                // A named setting is prefixed with its name and ":::": "Mine:::xcrA-ds1".
                // GetAvailableSavedsettings recovers names by cutting at the first ":::".
                key = settingsName + ":::" + key;
            }

            return key;
        }

        private static string GetSettingsKey(ReportSettingsDataContract settings)
        {
            return GetSettingsKey(settings.ReportName, settings.DataSetName, settings.Name);
        }

        /// <summary>
        /// Returns a contract with the stored XML, or an empty string when nothing is saved. Named
        /// settings are read under ANYUSERNAME rather than the given user.
        /// </summary>
        public static ReportSettingsDataContract GetGridSettings(String reportName, String dataSetName, String user, String name)
        {
            ReportSettingsDataContract settings = new ReportSettingsDataContract();
            string key;
            settings.ReportName = reportName;
            settings.DataSetName = dataSetName;
            settings.Name = name;

            key = GetSettingsKey(settings);

            XmlDocument gridSettings;

            if (!string.IsNullOrEmpty(name))
            {
                user = "ANYUSERNAME";
            }

            gridSettings = CommonC.GetPersonalInfo(user, key);

            if (gridSettings != null)
            {
                settings.settings = gridSettings.OuterXml;
            }
            else
            {
                settings.settings = "";
            }
            return settings;
        }

        public static List<string> GetAvailableSavedsettings(string reportName, string dataSetName)
        {
            List<string> results = new List<string>();

            String sConnectionString = "PersonalizationConnection";
            WebDataManager dbman = CommonC.OpenAdminConnection(sConnectionString);
            CPSqlDataReader rs = null;
            try
            {
                Dictionary<string, object> hshParms = new Dictionary<string, object>();

                // The key is "%:::" followed by the unnamed key, so it targets named entries for
                // this report and data set only.
                string key = "%:::" + GetSettingsKey(reportName, dataSetName);

                hshParms.Add("@key", key);

                rs = dbman.GetDatareaderWParms(sConnectionString, dbman.getSQL("SQL", "GET_NAMED_CONFIG_NAMES"), hshParms);

                while (rs.Read())
                {
                    string fullKey = galsaRio.Logic.Common.xc2string(rs["FunctionKey"]);

                    int index = fullKey.IndexOf(":::");

                    // Keys with an empty name (":::" at index 0) or starting with "@<SELECT>" are
                    // skipped; the single & evaluates both sides but gives the same result here.
                    if (index > 0 & !fullKey.StartsWith("@<SELECT>"))
                    {
                        results.Add(fullKey.Substring(0, index));
                    }
                }
            }
            finally
            {
                if (rs != null)
                {
                    rs.Close();
                }
                dbman.CloseConnection(sConnectionString);
            }

            // Names come back in the default string order for the current culture.
            results.Sort();

            return results;
        }

        /// <summary>
        /// Deletion is allowed when the user has ManageWeb on the configuration root site or
        /// already holds settings under the key. The entry is deleted under ANYUSERNAME. The method
        /// returns "" on success or "NORIGHTS".
        /// </summary>
        public static string DeleteGridSettings(String reportName, String dataSetName, String user, String settingName)
        {
            string error = "";

            SPWeb baseweb = SPAccessCore.SPAccessC.GetCPConfigurationRootSite();

            string key = GetSettingsKey(reportName, dataSetName, settingName);

            if (baseweb.DoesUserHavePermissions(user, SPBasePermissions.ManageWeb) ||
                CommonC.GetPersonalInfo(user, key) != null)
            {
                CommonC.DeletePersonalInfo("ANYUSERNAME", "", null, key);
            }
            else
            {
                error = "NORIGHTS";
            }

            return error;
        }
    }
}
