/*
 * Runs a job against a remote SharePoint site by writing the job as a list item and polling for
 * its result. UploadTask writes the serialized job, its parameter XML and a one-web scope to the
 * task instructions list under TaskID plus a suffix. RunJob then polls that item's Status every
 * 1.5 seconds until the status starts with "@@@@", merging result tables attached to repository
 * list items into a DataSet. LastProcessedItems is static state keyed by task id that keeps a
 * repository item from being read twice. After polling, the task's repository items are deleted
 * unless SNames.IsTrue reports HOSTEDKEEPRECORDS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore;
using System.Data;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Client;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using System.Net;
using System.Diagnostics;
using System.Threading;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Selection;
using System.Collections.Generic;



namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// This class processes the operations in the hosted environment. It implements the task based operation model,
    /// that add task instructios in the ControlPoint Task Instructions list in the user's site and waits for a response.
    /// </summary>
    public partial class ClientCommonAC
    {
        /// <summary>
        /// The main workhorse for the task based operations in the hosted model. Receives commands from the main
        /// operation Run method that has been triggered by a user selection from the UI.
        /// </summary>
        /// <param name="job">The job to be executed.</param>
        /// <param name="web">The argument passed on by the hosted swtich, this is the cloud web object on which the job 
        /// will be executed upon.</param>
        /// <param name="ds"> The dataset that will be populated with the results from the operation.</param>
        public static void ExecuteTask(xcJobDataContract job, IxcCPWeb web, ref DataSet ds)
        {
            ProgressMonitor progressbar = new ProgressMonitor();
            // The web's ID is the task id suffix, so the uploaded item and the polled repository
            // items are all matched on TaskID plus this id.
            string key = web.ID.ToString();

            // The cast to CPWebClient requires a client-object-model web; the same context serves
            // both the upload and the polling.
            ClientContext context = ((CPWebClient)web).GetContext();
                
            UploadTask(job, key, web, context);


                RunJob(job, progressbar, ref ds, key, context);              
       

        }

        /// <summary>
        /// Upload the job instruction  into the hosted site.
        /// </summary>
        public static void UploadTaskIntoCloud(xcJobDataContract job, string AdditionalTaskId, IxcCPWeb web)
        {        
    
            // A fresh context for the job's site is created for the upload and disposed
            // afterwards.
            using (ClientContext context = SPAccessClientC.GetClientContext(job.SiteId))
            {
                UploadTask(job, AdditionalTaskId, web, context);
            }

        }
        
        private static void UploadTask(xcJobDataContract job, string AdditionalTaskId, IxcCPWeb web, ClientContext context)
        {
            List sitelist = SPAccessClientC.GetCPConfigSite(context)
                .Lists.GetByTitle("ControlPoint Task Instructions");

            ListItemCreationInformation itemCreationInfo = new ListItemCreationInformation();
            ListItem item = sitelist.AddItem(itemCreationInfo);

            // The job's own scope and parameter XML are blanked so that the serialized contract
            // leaves them out; they travel in their own columns instead.
            string scope = Selection.SelectionCommon.CreateOneWebSelection(job, web, false);
            string parms = job.sParmXml;
            job.sJobScopeXml = "";
            job.sParmXml = "";

            // The user name is replaced with GetCloudUserName's result before serialization, and
            // unlike the scope and parameters it is not put back afterwards.
            job.sUser = GetCloudUserName(job.sUser);         

            string JobContract = CoreCommon.SerializeObjectToXML(job, typeof(xcJobDataContract));
            
            item["JobContract"] = JobContract;
            item["ParameterList"] = parms;
            item["Scope"] = scope;
            // This column value is what GetQuery4TaskID matches later, both when polling for
            // status and results and during cleanup.
            item["TaskId"] = job.TaskID + AdditionalTaskId;         
            item.Update();
            context.ExecuteQuery();

            // Restores the caller's job, so its scope and parameters are intact once the upload
            // returns.
            job.sJobScopeXml = scope;
            job.sParmXml = parms;

        }
        /// <summary>
        /// Without a shared context, each poll opens and disposes its own.
        /// </summary>
        public static void RunJob(xcJobDataContract job, ProgressMonitor pm, ref DataSet finalSet, string AdditionalTaskId)
        {
            RunJob(job, pm, ref finalSet, AdditionalTaskId, null);
        }

        public static void RunJob(xcJobDataContract job, ProgressMonitor pm, ref DataSet finalSet, string AdditionalTaskId, ClientContext context)
        {
            bool complete = false;
            DateTime start = DateTime.Now;

            int timeout = 0;
            
            // Discovery jobs take their limit in minutes from HOSTEDDISCOVERYTIMEOUT, falling back
            // to the general operation timeout when that setting is missing or not a number. The 2
            // assigned first is always overwritten, because TryParse sets the value either way.
            // Other jobs use GetOperationTimeout.
            if (job.sJobCode == "Discovery")
            {
                timeout = 2;
                if (!int.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDDISCOVERYTIMEOUT"), out timeout))
                {

                    System.TimeSpan ts = galsaRio.Logic.CoreCommon.GetOperationTimeOut();
                    timeout = (int)ts.TotalMinutes;
                }
            }
            else
            {
                timeout = ClientCommonAC.GetOperationTimeout();
            }

            try
            {
                // The progress key drops everything from the first '$' onward; for example, task
                // id abc$2 reports progress under abc.
                int idx = job.TaskID.IndexOf('$');
                string sTaskID = idx > -1 ? job.TaskID.Substring(0, idx) : job.TaskID;

                do
                {
                    // The overload without a context opens one per poll and reports completion
                    // from the status it has just read.
                    complete = (context == null) ? 
                        ProcessCloudTaskInfo(job, ref finalSet, AdditionalTaskId) :
                        ProcessCloudTaskInfo(job, ref finalSet, AdditionalTaskId, context);

                    // The completion marker is removed before the status is handed to the progress
                    // monitor.
                    job.sStatus = job.sStatus.Replace("@@@@", string.Empty);
                    // The limit is checked after every poll, including the one that completes, so
                    // a completion seen after the limit has passed still ends in the timeout
                    // exception.
                    if ((DateTime.Now - start).TotalMinutes > timeout)
                        throw new ControlPointException(xcAdminResources.OpTimeoutExpired);

                        // The pause also runs after the final, completing poll.
                        Thread.Sleep(1500);
                }
                    // The loop stops when the task completes or when the monitor's SetStatus
                    // returns false; with no monitor, only completion stops it.
                    while (
                        !complete && 
                            (pm == null || 
                            (pm != null && pm.SetStatus(sTaskID, job.sStatus)))
                          );
            }
            finally
            {
                // Cleanup runs after success, timeout or error alike, using the full task id
                // including any '$' part.
                if (!SNames.IsTrue("HOSTEDKEEPRECORDS"))
                {
                    DeleteRecordsFromAllLists(GetQuery4TaskID(job.TaskID), job.TaskID, job.SiteId, AdditionalTaskId);
                }
            }
        }

        /// <summary>
        /// Processes the task info into the structures and also constructs the result dataset.
        /// </summary>
        public static bool ProcessCloudTaskInfo(xcJobDataContract job, ref DataSet ds, string AdditionalTaskId)
        {
            using (ClientContext context = SPAccessClientC.GetClientContext(job.SiteId))
            {
                ProcessCloudTaskInfo(job, ref ds, AdditionalTaskId, context);
            }

            // Completion is read back from job.sStatus, which the inner overload has just set.
            return (job.sStatus != null && job.sStatus.StartsWith("@@@@"));

        }

        private static bool ProcessCloudTaskInfo(xcJobDataContract job, ref DataSet ds, string AdditionalTaskId, ClientContext context)
        {
            string taskId = job.TaskID + AdditionalTaskId;
            Web webCloud = SPAccessClientC.GetCPConfigSite(context);
            // The status is null while the remote item has none, and a null status counts as not
            // complete.
            job.sStatus =  GetCloudTaskStatus(context, webCloud, taskId);
            string statusstr = job.sStatus ?? String.Empty;
            bool complete = statusstr.StartsWith("@@@@");

            // Any status containing "Exception" is thrown as an exception carrying the full status
            // text, which ends RunJob's loop.
            if(statusstr.Contains("Exception"))
            {
                throw new Exception(job.sStatus);
            }
            // Report and Discovery jobs fetch results only once the task is complete. Other jobs
            // fetch on every poll, and LastProcessedItems keeps each item from being merged twice.
            if (!complete)
            {
                if (job.sJobType == "Report" || job.sJobCode == "Discovery")
                    return complete;
            }

            FetchTaskResultsFromCloud(job, ref ds, AdditionalTaskId, taskId, webCloud);

            return complete;
        }

        private static void FetchReportData(ref DataSet ds, string AdditionalTaskId, Web cpConfigSite, 
            bool isDiscovery, galsaRio.Logic.Traverse trv4Dsc,  string fileURL)
        {
            ClientContext context = (ClientContext)cpConfigSite.Context;
            
            HttpWebResponse webResponse = null; 
            Stream stream = null;
            try
            {

                // The attachment is read as an XML DataSet together with its schema; the stream
                // and the response are closed in finally whether or not parsing succeeds.
                stream = SPAccessClientC.GetFileInfo(context, fileURL, out webResponse);

                DataSet dsInc = new DataSet();
                dsInc.ReadXml(stream, XmlReadMode.ReadSchema);
                dsInc.AcceptChanges();


                // A new DataSet replaces ds when none exists yet, or for a discovery result
                // without a suffix, so such a result starts from empty.
                if (ds == null || (isDiscovery && AdditionalTaskId == ""))
                {
                    ds = new DataSet();
                }


                // With a suffix, incoming rows are appended to existing tables; without one, the
                // whole incoming set is merged.
                if (AdditionalTaskId != "")
                {
                    if (dsInc.Tables.Count > 0)
                    {
                        if (isDiscovery)
                        {
                            DataTable dt = null;
                            string tableName = dsInc.Tables[0].TableName;

                            // Discovery rows go into the table with the same name when ds already
                            // has one; otherwise the whole incoming set is merged in.
                            if (ds.Tables.Contains(tableName))
                            {
                                dt = ds.Tables[tableName];

                                TransferRows(dsInc.Tables[0], dt);
                           
                            }
                            else
                            {
                                ds.Merge(dsInc, true);
                            }
                        }
                       else if (dsInc.Tables.Count > 0)
                        {

                            // Other jobs treat the first incoming table as the main result and add
                            // its rows to ds's first table whatever its name. A second incoming
                            // table is matched by name.
                            if (ds.Tables.Count > 0)
                            {
                                TransferRows(dsInc.Tables[0], ds.Tables[0]);
                            }
                            else
                            {
                                ds.Tables.Add(dsInc.Tables[0].Copy());
                            }

                            if (dsInc.Tables.Count > 1)
                            {
                                if (ds.Tables.Contains(dsInc.Tables[1].TableName))
                                {
                                    TransferRows(dsInc.Tables[1], ds.Tables[dsInc.Tables[1].TableName]);

                                }
                                else
                                {
                                    // When the second table is missing, a copy of the incoming
                                    // table, with its rows, is added.
                                    ds.Tables.Add(dsInc.Tables[1].Copy());
                                }


                            }
                        }
                    }
                }
                else
                {
                    ds.Merge(dsInc, true);
                    // After the merge, discovery results whose first table has rows are also
                    // written out through the traverse passed in.
                    if (isDiscovery && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
 
                        DiscoveryOperation.WriteDiscoveryTables4HostedClient(ds, trv4Dsc);
                    }
                }

            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
        }

         
     
        /// <summary>
        /// Overload with no suffix, so the query is used as given.
        /// </summary>
        public static void DeleteRecordsFromAllLists(CamlQuery query, string TaskID, Guid SiteId)
        {
            DeleteRecordsFromAllLists(query, TaskID, SiteId, "");
        }


        public static void DeleteRecordsFromAllLists(CamlQuery query, string TaskID, Guid SiteId, string AdditionaltaskId)
        {
            try
            {
                using(ClientContext context = SPAccessClientC.GetClientContext(SiteId))
                {
                    Web cpConfigSite = SPAccessClientC.GetCPConfigSite(context);

                    
                    
                    // A suffix replaces the passed query with one for TaskID plus the suffix, so
                    // the caller's query matters only when there is no suffix.
                    if (AdditionaltaskId != "")
                    {
                        query = GetQuery4TaskID(TaskID + AdditionaltaskId);
                    }
                 
                        // Only the repository list is cleared; the item in the task instructions
                        // list is left in place.
                        DeleteRecordsFromList(query, context, cpConfigSite, "ControlPoint Repository");                    
                

                 }

            }
            catch (Exception ex)
            {

                // Any failure is traced and swallowed, so cleanup in RunJob's finally does not
                // replace the job's own exception.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Some records for the Task (ID:" + ((string.IsNullOrEmpty(TaskID )) ? "All" : TaskID) + ") were not deleted:" + ex.ToString(),
                    galsaRio.Logic.Traverse.TraverseTimingSwitch, 200);
            }
        }

        /// <summary>
        /// The query that will be used to poll this user's site. Using CAMl the query is constructed
        /// as following.
        /// The where clause will read if the value in the TaskId column matches the TaskID we set as the 
        /// job is uploaded.
        /// </summary>
        /// <param name="TaskID"></param>
        /// <returns></returns>
        public static Microsoft.SharePoint.Client.CamlQuery GetQuery4TaskID(string TaskID)
        {
            Microsoft.SharePoint.Client.CamlQuery query = new Microsoft.SharePoint.Client.CamlQuery();
 
            // Matches items whose TaskId text equals the given value exactly; callers pass the
            // full id, including any suffix.
            query.ViewXml = string.Format(    
                @"<View><Query>
                                                    <Where>
                                                        <Eq>
                                                            <FieldRef Name='TaskId'/>
                                                            <Value Type='Text'>{0}</Value>
                                                        </Eq>
                                                    </Where>
                                                </Query>
                                        </View>", TaskID);

            return query;
        }

        /// <summary>
        /// Copies each source row into a new row of the target, filling only those target columns
        /// that the source also has, matched by name. Guid columns are parsed from text; a value
        /// that fails to parse stops filling that row and leaves later columns at their defaults,
        /// and the row is dropped only when the failing column is FARMGUID. Strings going into
        /// decimal or bool columns are parsed, and text that cannot be parsed becomes 0 or false;
        /// for example, "12.5" stores 12.5m.
        /// </summary>
        public static void TransferRows(DataTable dt, DataTable dtNew)
        {
            foreach (DataRow row in dt.Rows)
            {
                DataRow rowNew = dtNew.NewRow();
                bool ok = true;
                foreach (DataColumn c in dtNew.Columns)
                {
                    if (row.Table.Columns.Contains(c.ColumnName))
                    {
                        object o = row[c.ColumnName];
                        if (c.DataType == typeof(Guid))
                        {
                            try
                            {
                                rowNew[c] = new Guid(CoreCommon.xc2string(o));
                                continue;
                            }
                            catch
                            {
                                if (c.ColumnName == "FARMGUID")
                                {
                                    ok = false;
                                }
                                break;
                            }
                        }
                        string s = o as string;
                        if (s != null && c.DataType == typeof(decimal) && !(o is DBNull))
                        {
                            decimal decOut = 0;
                            if (!decimal.TryParse(s, out decOut))
                                decOut = 0;
                            rowNew[c] = decOut;
                            continue;
                        }
                        else if (s != null && c.DataType == typeof(bool))
                        {
                            bool boolOut = false;
                            bool.TryParse(s, out boolOut);
                            rowNew[c] = boolOut;
                            continue;

                        }
                        rowNew[c] = o;
                    }
                }
                if (ok)
                {
                    dtNew.Rows.Add(rowNew);
                }                
            }
        }

        /// <summary>
        /// In hosted mode the answer is true without any lookup; otherwise the root web's Solution
        /// Gallery is checked.
        /// </summary>
        public static bool DoesSandboxActivated(IxcCPSite iSite)
        {
            if (SPAccessC.isHosted)
            {
                return true;
            }
            return DoesSandboxActivated(iSite.RootWeb.GetListByName("Solution Gallery"));
        }

        /// <summary>
        /// Looks up xcSandboxSolution.wsp by file name and returns true only when the first match's
        /// Status lookup value is "1"; no match or any other value gives false.
        /// </summary>
        public static bool DoesSandboxActivated(IxcCPList solGalry)
        {
            CPQueryClient query = new CPQueryClient();
            query.Query =  string.Format(@"<Where>
                                                <Eq>
                                                    <FieldRef Name='FileLeafRef'/>
                                                    <Value Type='Text'>{0}</Value>
                                                </Eq>
                                            </Where>", "xcSandboxSolution.wsp");

            IxcCPListItemCollection items = solGalry.GetItems(query);
            if (items != null && items.Count > 0)
            {
                ListItem item = (items[0] as Belvovan.SPAccessCore.ClientOM.CPListItemClient).GetItem();
                Belvovan.SPAccessCore.ClientOM.CPListItemClient.LoadItem(item);
                FieldLookupValue status = item["Status"] as FieldLookupValue;
                if(status != null && status.LookupValue == "1")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns minutes from HOSTEDOPERATIONTIMEOUT, or 5 when that setting is missing or not a
        /// whole number; zero and negative values are passed through unchanged.
        /// </summary>
        public static int GetOperationTimeout()
        {
            int timeout = 5;
            if (!int.TryParse(CoreCommon.getAppSettings("HOSTEDOPERATIONTIMEOUT"), out timeout))
            {
                timeout = 5;
            }
            return timeout;
        }

        public static string GetCloudUserName(string sUserName)
        {
           return  galsaRio.Logic.CoreCommon.GetCloudUserName(sUserName);            
        }

        /// <summary>
        /// Returns null outside client-object-model mode and an empty list otherwise.
        /// </summary>
        public static List<string> GetExternalUsersFromSite(IxcCPWeb iWeb)
        {
            if (SPAccessC.isClientOM == false)
                return null;

            return new List<string>();
        }
       
        /// <summary>
        /// Shared by all jobs and threads in the process, keyed by task id plus suffix, and holding
        /// the highest repository item id already read for that task.
        /// </summary>
        public static Dictionary<string, int> LastProcessedItems = new Dictionary<string,int>();

        /// <summary>
        /// The status the hosted side wrote on the task's instruction item; null while it has none.
        /// </summary>
        private static string GetCloudTaskStatus(ClientContext context, Web webCloud, string taskId)
        {
            ListItemCollection items = webCloud.Lists.GetByTitle("ControlPoint Task Instructions").GetItems(GetQuery4TaskID(taskId));
            context.Load(items);
            context.ExecuteQuery();
            // Only the first matching item's status is read; when nothing matches, the result is
            // null, which RunJob treats as still running.
            foreach (ListItem item in items)
            {
                return item["Status"] as string;
            }
            return null;
        }

        /// <summary>
        /// Reads the result tables the hosted side attached to the task's repository items into ds.
        /// Items already read on an earlier poll (LastProcessedItems) are skipped.
        /// </summary>
        private static void FetchTaskResultsFromCloud(xcJobDataContract job, ref DataSet ds, string AdditionalTaskId, string taskId, Web webCloud)
        {
            ClientContext context = (ClientContext)webCloud.Context;
            ListItemCollection items = webCloud.Lists.GetByTitle("ControlPoint Repository").GetItems(GetQuery4TaskID(taskId));
            context.Load(items);
            context.Load(webCloud, w => w.ServerRelativeUrl);
            context.ExecuteQuery();

            int lastItemId;
            // A task seen for the first time gets 0, so all of its items are read.
            LastProcessedItems.TryGetValue(taskId, out lastItemId);
            bool isDiscovery = job.sJobCode == "Discovery";
            // Items are walked in ascending id order so the stored last id only grows. Master and
            // detail table items are skipped but still advance that id.
            foreach (ListItem item in items.OrderBy(i => i.Id))
            {
                if (item.Id <= lastItemId)
                    continue;
                string tableName = item["TableName"] as string;
                if (tableName != Belvovan.Lib.ConfigSetMethods.TASKDETAILTABLENAME && tableName != Belvovan.Lib.ConfigSetMethods.TASKMASTERTABLENAME)
                {
                    // Each result table is an attachment named after the table, stored under the
                    // item's folder in the repository list's Attachments.
                    string fileURL = webCloud.ServerRelativeUrl.TrimEnd('/') + "/Lists/ControlPoint Repository/Attachments/" + item.Id + "/" + tableName;
                    if (isDiscovery)
                    {
                        // Each discovery item gets its own traverse, which is disposed once that
                        // item has been merged.
                        using (galsaRio.Logic.Traverse trv4Dsc = new galsaRio.Logic.Traverse(true, false, job.TaskID))
                        {
                            FetchReportData(ref ds, AdditionalTaskId, webCloud, true, trv4Dsc, fileURL);
                        }
                    }
                    else
                    {
                        FetchReportData(ref ds, AdditionalTaskId, webCloud, false, null, fileURL);
                    }
                }
                // The id is recorded after each item, so if a later item throws, items already
                // merged are not read again on the next poll.
                LastProcessedItems[taskId] = item.Id;
            }
        }

        /// <summary>
        /// Deletes the items of the given list that the query finds.
        /// </summary>
        private static void DeleteRecordsFromList(CamlQuery query, ClientContext context, Web web, string listTitle)
        {
            ListItemCollection items = web.Lists.GetByTitle(listTitle).GetItems(query);
            context.Load(items);
            context.ExecuteQuery();
            // ToList takes a snapshot before deleting, and the single ExecuteQuery after the loop
            // sends all of the deletes together.
            foreach (ListItem item in items.ToList())
            {
                item.DeleteObject();
            }
            context.ExecuteQuery();
        }
    }
}
