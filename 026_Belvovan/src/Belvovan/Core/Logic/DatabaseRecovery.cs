/*
 * Moves stored monitoring data from an old farm GUID and old web application GUIDs to new ones,
 * and swaps URL hosts where a web application's authority changed. A DatabaseRecovery is built
 * from one farm Change and a list of web application Changes. RunRecovery first fills in their
 * names and URL authorities from xcFARM and xcTopHierarchy. It then builds per-table lists of
 * DELETE and UPDATE statements, rewrites the scope and report parameters of scheduled jobs still
 * bound to the old farm, and writes a task entry. Last, it runs the statements table by table and
 * logs counts and failures, all through one WebDataManager.
 */
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Operations;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using galsaRio.Logic;
using Belvovan.CommonCore;
using quaveRex.Logic.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.Scheduling;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Client;
using System.Security.Principal;

namespace Belvovan.Core.Logic
{
    public class DatabaseRecovery
    {
        /// <summary>
        /// Shared by every instance; its level decides which of the executed-SQL and error traces
        /// in RunRecovery are written.
        /// </summary>
        public static TraceSwitch DBRecoverySwitch = new TraceSwitch("Database Recovery", "Database Recovery Switch");
        /// <summary>
        /// OldGuid and NewGuid identify the farm being moved; Name and the two URL headings are
        /// filled in by ExtendFarm before any statement is built.
        /// </summary>
        private Change farm;
        /// <summary>
        /// Matched by OldGuid when rewriting data and job scopes, and by NewGuid when looking up
        /// names and new URL authorities.
        /// </summary>
        private List<Change> waps;
        /// <summary>
        /// Rows carrying this task ID are excluded from the xcTaskLog and xcTaskDetail rewrites,
        /// and task info and per-table details are written under it.
        /// </summary>
        private string taskID;
        public DatabaseRecovery(string TaskID, Change FarmChange, List<Change> WapChanges)
        {
            taskID = TaskID;
            farm = FarmChange;
            waps = WapChanges;
        }

        /// <summary>
        /// Doubles single quotes so the text fits inside a '...' SQL literal, and turns null into
        /// an empty string; for example it's becomes it''s.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
        
        /// <summary>
        /// Extends a Farm change with the current Farm name.
        /// </summary>
        /// <param name="c">Farm change.</param>
        /// <param name="dataManager">Data Manager with open connection to the xcTopHierarchy database.</param>
        private void ExtendFarm(Change c, WebDataManager dataManager)
        {
            // If xcFARM has no row for the new GUID, Name and NewUrlHeading keep whatever values
            // the caller set.
            CPSqlDataReader dr = dataManager.GetDatareader("MAIN",
                    string.Format(@"SELECT TOP 1 FARMNAME, URL
                                FROM xcFARM 
                                WHERE FARMGUID = '{0}' ", c.NewGuid));
            if (dr.Read())
            {
                c.Name = galsaRio.Logic.Common.xc2string(dr["FARMNAME"]);
                c.NewUrlHeading = getUrlHeading(galsaRio.Logic.Common.xc2string(dr["URL"]));
            }
            dr.Close();

            // The old authority comes from one arbitrary xcTopHierarchy row of the old farm, since
            // TOP 1 has no ORDER BY.
            dr = dataManager.GetDatareader("MAIN",
                    string.Format(@"SELECT TOP 1 WEBURL
                                FROM xcTopHierarchy
                                WHERE FARMGUID = '{0}' ", c.OldGuid));
            if (dr.Read())
            {
                c.OldUrlHeading = getUrlHeading(galsaRio.Logic.Common.xc2string(dr["WEBURL"]));
            }
            dr.Close();
        }

        /// <summary>
        /// Extends Web Application changes with the current Web Application names.
        /// </summary>
        /// <param name="changes">List of Web Application changes.</param>
        /// <param name="dataManager">Data Manager with open connection to the xcTopHierarchy database.</param>
        private void ExtendWap(List<Change> changes, WebDataManager dataManager)
        {
            // Every hierarchy row is scanned, so a GUID on many rows is applied repeatedly and the
            // last row read wins. A row matching a change's NewGuid never also sets OldUrlHeading,
            // because of the else-if.
            CPSqlDataReader dr = dataManager.GetDatareader("MAIN",
                    @"SELECT WAP, WAPGUID, WEBURL
                            FROM xcTopHierarchy");
            while (dr.Read())
            {
                // A WAPGUID that is not a valid GUID string makes the Guid constructor throw and
                // ends the method.
                Guid waGuid = new Guid(galsaRio.Logic.Common.xc2string(dr["WAPGUID"]));
                Change newDBwap = changes.Where(c => c.NewGuid == waGuid).FirstOrDefault(),
                    oldDBwap = changes.Where(c => c.OldGuid == waGuid).FirstOrDefault();
                if (newDBwap != null)
                {
                    newDBwap.Name = galsaRio.Logic.Common.xc2string(dr["WAP"]);
                    newDBwap.NewUrlHeading = getUrlHeading(galsaRio.Logic.Common.xc2string(dr["WEBURL"]));
                }
                else if (oldDBwap != null)
                {
                    oldDBwap.OldUrlHeading = getUrlHeading(galsaRio.Logic.Common.xc2string(dr["WEBURL"]));
                }
            }
            dr.Close();
        }

        /// <summary>
        /// Returns the authority (host and port) of a URL.
        /// </summary>
        /// <param name="URL">URL</param>
        /// <returns>Authority</returns>
        private string getUrlHeading(string URL)
        {
            if (URL != string.Empty)
            {
                Uri oUri = new Uri(URL);
                return oUri.Authority;
            }
            return string.Empty;
        }

        public void RunRecovery()
        {
            WebDataManager dataManager = new WebDataManager();
            // This MAIN connection serves the lookups, the job scan and every statement executed
            // below.
            CommonC.OpenAdminConnection("MAIN", dataManager);

            // Must run before the statements are built, because they embed the names and URL
            // authorities these calls fill in.
            ExtendFarm(farm, dataManager);
            ExtendWap(waps, dataManager);
            
            // Statements are grouped by table so each table gets one summary line in the task
            // detail. Within a table they run in the order they were added.
            Dictionary<string, List<string>> Queries = new Dictionary<string, List<string>>();
            Queries.Add("xcErrorLog", new List<string>());
            Queries.Add("xcSiteInfo", new List<string>());
            Queries.Add("xcTaskLog", new List<string>());
            Queries.Add("xcJobDistribution", new List<string>());
            Queries.Add("xcGroupMgmtInfo", new List<string>());
            Queries.Add("xcNodes", new List<string>());
            Queries.Add("xcTaskDetail", new List<string>());
            Queries.Add("xcScheduledJob", new List<string>());
            // Order is of importance here.            
            Queries["xcSiteInfo"].Add(string.Format(@"
                DELETE
                FROM xcsiteinfo  
                WHERE EXISTS  (
                    select siteguid, dayid 
                    from xcsiteinfo a
                    where xcsiteinfo.siteguid = a.siteguid AND xcsiteinfo.dayid = a.dayid
                    group by siteguid, dayid
                    having COUNT(FARMGUID) > 1)
                AND FARMGUID = '{0}'", farm.NewGuid));
            // The xcSiteInfo DELETE above runs before the UPDATE on the next lines. For each site
            // and day with rows under more than one farm GUID, it removes the rows already under
            // the new GUID, so the old farm's rows take their place once re-pointed. Example: site
            // S on day 5 has one old-farm row and one new-farm row; the new-farm row is deleted
            // and the old one becomes new.
            Queries["xcErrorLog"].Add(string.Format(@"UPDATE xcErrorLog SET FARMGUID = '{0}' WHERE FARMGUID = '{1}' ", farm.NewGuid, farm.OldGuid));
            Queries["xcSiteInfo"].Add(string.Format(@"UPDATE xcSiteInfo SET FARMGUID = '{0}' WHERE FARMGUID = '{1}' ", farm.NewGuid, farm.OldGuid));
            Queries["xcTaskLog"].Add(string.Format(@"UPDATE xcTaskLog SET FARMGUID = '{0}' WHERE FARMGUID = '{1}' AND  TASKID != '{2}' ", farm.NewGuid, farm.OldGuid, EscapeSql(taskID)));

            foreach (Change wap in waps)
            {
                string sURL = string.Empty, sWeb = string.Empty, sGroupMgmtWeb = string.Empty;

                if (wap.OldUrlHeading != string.Empty && wap.NewUrlHeading != string.Empty && wap.OldUrlHeading != wap.NewUrlHeading) 
                {
                    sURL = string.Format(", URL = REPLACE(URL, '{0}', '{1}') ", wap.OldUrlHeading, wap.NewUrlHeading);
                    sWeb = string.Format(", SITEURL = REPLACE(SITEURL, '{0}', '{1}'),  WEBURL = REPLACE(WEBURL, '{0}', '{1}') ", wap.OldUrlHeading, wap.NewUrlHeading);
                    sGroupMgmtWeb = string.Format(", WEBURL = REPLACE(g.WEBURL, '{0}', '{1}') ", wap.OldUrlHeading, wap.NewUrlHeading);
                    // Folder URLs keep their path and only have the host swapped.
                    Queries["xcJobDistribution"].Add(string.Format(@"UPDATE xcJobDistribution 
                                        SET FOLDERURL = REPLACE(jd.FOLDERURL, '{0}', '{1}')
                                        FROM xcJobDistribution jd
                                        INNER JOIN xcScheduledJob sj
                                        ON jd.ScheduledJobId = sj.ScheduledJobId
                                        INNER JOIN xcTopHierarchy h
                                        ON jd.SITEGUID = h.SITEGUID
                                        AND jd.WEBGUID = h. WEBGUID
                                        AND sj.FARMGUID = h.FARMGUID
                                        WHERE h.FARMGUID = '{2}'
                                        AND h.WAPGUID = '{3}'", wap.OldUrlHeading, wap.NewUrlHeading, farm.OldGuid, wap.OldGuid));
                }

                // Rows typed FARM take the new farm GUID and rows typed WAP the new web
                // application GUID in the GUID column; {4} appends the URL fragment when the host
                // changed.
                Queries["xcNodes"].Add(string.Format(@"UPDATE xcNodes
                                    SET FARMGUID = '{0}',
                                    WAPGUID = '{1}',
                                    [GUID] = case when Type = 'FARM' then '{0}' when Type = 'WAP' then '{1}' end
                                    {4}
                                    WHERE FARMGUID = '{2}' AND WAPGUID = '{3}' "
                                                , farm.NewGuid, wap.NewGuid, farm.OldGuid, wap.OldGuid, sURL));
                // Rewrites SITEURL and WEBURL along with the GUIDs, leaving the current task's own
                // rows untouched.
                Queries["xcTaskDetail"].Add(string.Format(@"UPDATE xcTaskDetail
                                    SET FARMGUID = '{0}',
                                    WAPGUID = '{1}'
                                    {4}
                                    WHERE FARMGUID = '{2}' AND WAPGUID = '{3}' AND TASKID != '{5}'"
                                    , farm.NewGuid, wap.NewGuid, farm.OldGuid, wap.OldGuid, sWeb, EscapeSql(taskID)));
                // Selects rows through xcTopHierarchy by old farm and old web application, so the
                // join needs g.FARMGUID to still hold the old farm GUID.
                Queries["xcGroupMgmtInfo"].Add(string.Format(@"UPDATE xcGroupMgmtInfo 
                                    SET FARMGUID = '{0}' {1}
                                    FROM xcGroupMgmtInfo g
                                    INNER JOIN xcTopHierarchy h
                                    ON g.SITEGUID = h.SITEGUID
                                    AND g.WEBGUID = h. WEBGUID
                                    AND g.FARMGUID = h.FARMGUID
                                    WHERE h.FARMGUID = '{2}' AND h.WAPGUID = '{3}'"
                                    , farm.NewGuid, sGroupMgmtWeb, farm.OldGuid, wap.OldGuid));
                    
            }

            // Only jobs of the old farm are read. Their reader is closed in the finally block even
            // if deserializing a scope or parameter list throws.
            string jobs = string.Format(@"SELECT ScheduledJobId, FARMGUID, JobScope, ParameterList, JobType
                    FROM xcScheduledJob
                    WHERE FARMGUID = '{0}'",farm.OldGuid);
            CPSqlDataReader drJobs = dataManager.GetDatareader("MAIN",jobs);
            try 
            {
                while (drJobs.Read())
                {
                    string id = galsaRio.Logic.Common.xc2string(drJobs["ScheduledJobId"]);
                    Guid FARMGUID = new Guid(galsaRio.Logic.Common.xc2string(drJobs["FARMGUID"]));
                    string ds = galsaRio.Logic.Common.xc2string(drJobs["JobScope"]);
                    string parameters = galsaRio.Logic.Common.xc2string(drJobs["ParameterList"]);
                    string jobtype = galsaRio.Logic.Common.xc2string(drJobs["JobType"]);
                    bool change = false, changeParms = false;
                    List<string> updateParts = new List<string>();

                    // Node names come from Change.Name, which holds the looked-up name only when
                    // ExtendFarm or ExtendWap found the new GUID.
                    List<PTTreeNode> nodes = SelectionCommon.DeserializeSelection(ds);
                    foreach (PTTreeNode node in nodes)
                    {
                        if (node.type == "FARM" && node.guid == farm.OldGuid)
                        {
                            node.guid = farm.NewGuid;
                            node.name = farm.Name;
                            change = true;
                        }
                        else if(node.type == "WAP")
                        {
                            Change waChange = waps.Where(c => c.OldGuid == node.guid).FirstOrDefault();
                            if (waChange != null)
                            {
                                node.guid = waChange.NewGuid;
                                node.name = waChange.Name;
                                change = true;
                            }
                        }
                    }
                    if(change)
                    {
                        // The re-serialized scope is quote-doubled so it fits inside the literal.
                        updateParts.Add(string.Format(" JobScope = '{0}'", (SelectionCommon.SerializeSelection(nodes).Replace("'","''"))));
                    }

                    // Report jobs also carry farm and root references in their XML parameters.
                    // These are compared as case-sensitive strings against Guid.ToString(), which
                    // gives the lowercase hyphenated form such as
                    // 3f2504e0-4f89-11d3-9a0c-0305e82c3301.
                    if (jobtype == "Report")
                    {
                        PropertyDict param = SchedulingCommon.turnXMLParametersIntoHashtable(parameters);
                        object farmguid, roottype, rootguid;
                        param.TryGetValue("FARMGUID", out farmguid);
                        param.TryGetValue("RootType", out roottype);
                        param.TryGetValue("RootGuid", out rootguid);
                        string sOldFarmGuid = farm.OldGuid.ToString();
                        if (farmguid != null && farmguid.ToString() == sOldFarmGuid)
                        {
                            param["FARMGUID"] = farm.NewGuid.ToString();
                            changeParms = true;
                        }   
                        if (roottype != null && rootguid != null)
                        {
                            string sRootType = roottype.ToString(), sRootGuid = rootguid.ToString();
                            if (sRootType == "FARM" && sRootGuid == sOldFarmGuid)
                            {
                                param["RootGuid"] = farm.NewGuid.ToString();
                                changeParms = true;
                            }
                            else if (sRootType == "WAP") 
                            {
                                Change wapChange = waps.Where(c => c.OldGuid.ToString() == sRootGuid).FirstOrDefault();
                                if (wapChange != null)
                                {
                                    param["RootGuid"] = wapChange.NewGuid;
                                    changeParms = true;
                                }
                            }
                        } 
                        if(changeParms)
                        {
                            // Parameters are saved whenever any of them changed, including a
                            // FARMGUID-only change.
                            updateParts.Add(string.Format(" ParameterList = '{0}'", EscapeSql(SchedulingCommon.turnParmDictionaryIntoXML(param))));
                        }
                    }
                    // Moves the job itself. All changed columns of one job end up in a single
                    // UPDATE, e.g. SET JobScope = '...', FARMGUID = '...'.
                    if (FARMGUID == farm.OldGuid)
                    {
                        updateParts.Add(string.Format(" FARMGUID = '{0}'", farm.NewGuid));
                    }

                    // Jobs with nothing to change get no statement.
                    if (updateParts.Count > 0)
                    {
                        Queries["xcScheduledJob"].Add(string.Format(@"UPDATE xcScheduledJob
                            SET {0}
                            WHERE ScheduledJobId = '{1}' ", string.Join(", ", updateParts.ToArray()), EscapeSql(id)));
                    }     
                }
            }
            finally
            {
                // If the job scan threw, the task info is still written here, then the exception
                // leaves RunRecovery and none of the collected statements run.
                drJobs.Close();

                string opDetail = string.Format(@"<UserData><TopInfo><operation>{0}</operation></TopInfo></UserData>", xcAdminResources.DatabaseRecovery);
                // Task info goes through a TASKLOG admin connection opened on the same data
                // manager.
                CommonC.OpenAdminConnection("TASKLOG", dataManager);
                OperationBase.TaskWriter.WriteTaskInfo(taskID, opDetail, galsaRio.Logic.SPAccess.GetUserName(), dataManager, "DatabaseRecovery");
            }

            // Run queries that modify the farm and web application records.
            foreach (var kvp in Queries)
            {
                // A failing statement is logged and counted, and later statements, including the
                // rest of the same table, still run.
                var count = 0;
                var failed = 0;
                foreach (string query in kvp.Value)
                {
                    try
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Executing sql: {0}", query), DBRecoverySwitch);
                        // The value ExecuteSQL returns is summed as the record count reported for
                        // this table.
                        count += dataManager.ExecuteSQL("MAIN", query);
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error : {0}", ex.Message), DBRecoverySwitch, 670);
                        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error executing sql: {0}", query), DBRecoverySwitch, 672);
                        failed++;
                    }
                }

                // Written for every table key, so a table with no statements reports 0 records and
                // 0 failures.
                var message = string.Format("Updated table '{0}'. Records updated: {1}, operations failed: {2}.", kvp.Key, count, failed);
                OperationBase.TaskWriter.WriteTaskDetail(taskID,dataManager, message, false);
            }
            
            // Called only after every table has been processed.
            dataManager.CloseAll();
        }
    }
}
