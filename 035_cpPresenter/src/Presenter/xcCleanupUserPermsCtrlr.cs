/*
 * Drives a two-step permission cleanup. RunGetPermissionData starts a background task that
 * collects user-to-group permission data. TimerChecks then polls that task by TaskId and, once it
 * ends, hands the cached result table to the view. The user's choices in that table are adjusted
 * by UpdateTableUserPerms and turned by SetUserPermsData into CleanUpPermsData, which
 * RunCleanupPermissions serializes into a one-time job. TaskId and CurrentRunningTask live in
 * Properties and are set by each Run method, so TimerChecks finishes whichever task was started
 * last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using cpPresenter.IView;
using cpPresenter.Services;
using Belvovan.AdminBridge.Logic.Bridge;

namespace cpPresenter.Presenter
{
    public class xcCleanupUserPermsCtrlr : xcBaseController
    {
        ICleanupUserPermsView view;
        /// <summary>
        /// Held in this instance rather than in Properties.
        /// </summary>
        CleanUpPermissionsData _cleanuppermsdata;


        public xcCleanupUserPermsCtrlr(ICleanupUserPermsView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
        }

        /// <summary>
        /// Created on the first read as a new Guid string, so reading never returns null.
        /// </summary>
        public string TaskId
        {
            get
            {
                if (!Properties.ContainsKey("TaskID"))
                {
                    Properties["TaskID"] = Guid.NewGuid().ToString();
                }
                return (string)(Properties["TaskID"]);
            }
            set
            {
                Properties["TaskID"] = value;
            }
        }

        /// <summary>
        /// Removing the key makes the TaskId getter create and store a fresh Guid, and that new id
        /// is returned.
        /// </summary>
        public string GetNewTaskId()
        {
            Properties.Remove("TaskID");
            return TaskId;
        }

        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "CollectionFeatures";
                }
                return (string)(Properties["TaskName"]);
            }
            set
            {
                Properties["TaskName"] = value;
            }
        }

        /// <summary>
        /// Set by the Run methods before they start work, and read by TimerChecks to choose how to
        /// finish. It defaults to empty, which matches no case there.
        /// </summary>
        public string CurrentRunningTask
        {
            get
            {
                if (Properties["CurrentRunningTask"] == null)
                {
                    Properties["CurrentRunningTask"] = "";
                }
                return (string)(Properties["CurrentRunningTask"]);
            }
            set
            {
                Properties["CurrentRunningTask"] = value;
            }
        }



         /// <summary>
         /// Created empty on the first read. SetUserPermsData and DeserializeData replace it.
         /// </summary>
         public galsaRio.Logic.CleanUpPermissionsData CleanUpPermsData
        {
            get
            {
                if (_cleanuppermsdata == null)
                {
                    _cleanuppermsdata = new galsaRio.Logic.CleanUpPermissionsData();
                }
                return _cleanuppermsdata;
            }
            set
            {
                _cleanuppermsdata = value;
            }
        }


        public List<PTTreeNode> SiteCollectionSelection
        {
            get
            {
                if(Properties["SiteCollectionSelection"] == null)
                {
                    return null;
                }
                else
                {
                    return (List<PTTreeNode>)Properties["SiteCollectionSelection"];
                }
            }
            // A null value is ignored, so once set, the selection cannot be cleared through this
            // setter. The getter returns null if the selection was never set.
            set
            {
                if(value != null && value != null)
                {
                  Properties["SiteCollectionSelection"] = value;
                }
            }
        }


    /// <summary>
    /// Controls are set up only on the first request, not on postbacks.
    /// </summary>
    public void InitializeView(bool isPostBack)
        {
            if (isPostBack == false)
            {
                view.InitializeControls();
            }
        }

        public bool RunGetPermissionData(string RootGuid, string RootType, string Users, bool IncludeSPGroups, bool IncludeADGroups)
        {
            bool result = true;

            // Set before the try block, so even if starting the task fails, TimerChecks treats the
            // task as GetPermissions.
            CurrentRunningTask = "GetPermissions";
            try
            {
                // Assigning the result back stores the same id the getter just created.
                TaskId = GetNewTaskId();

                ProgressMonitor myMonitor = new ProgressMonitor();
                // The processing status is keyed by the new TaskId, the same id that TimerChecks
                // polls and later removes.
                myMonitor.SetStatus(TaskId, Belvovan.CommonCore.xcAdminResources.Processing1);

                xcScheduleProto.CallPopulatePermissionsTable(RootGuid, RootType, view.SessionId, SPAccessA.GetUserName(), MasterCtrlr.Selection, TaskId, Users, IncludeSPGroups, IncludeADGroups);
            }
            catch (Exception ex)
            {
                // Errors are shown in the view as text and reported through the false result
                // instead of being thrown.
                view.SetStatus(CoreCommon.GetExceptionString(ex));
                result = false;
            }
            return result;
        }

        public bool RunCleanupPermissions()
        {
            bool result = true;

            CurrentRunningTask = "CleanUpPermissions";
            try
            {
                TaskId = GetNewTaskId();

                xcJobDataContract NewRun = new xcJobDataContract();

                // The job is built to run once: it is not recurring, its interval is 0, its next
                // run and schedule start are both now, and its end is DateTime.MaxValue.
                NewRun.Active = true;
                NewRun.dtNextRun = System.DateTime.Now;
                NewRun.dtSchedEnd = DateTime.MaxValue;
                NewRun.dtSchedStart = NewRun.dtNextRun;
                NewRun.nInterval = 0;
                NewRun.sIntervalType = "HOURLY";
                NewRun.nScheduledJobId = 1;
                NewRun.Recurring = false;
                NewRun.sJobCode = "AddUser2GroupClean";
                NewRun.sJobName = "AddUser2GroupClean";
                NewRun.sJobType = "Action";
                // The scope comes from the master controller's selection and the parameters from
                // CleanUpPermsData. SetUserPermsData must have filled that data first; otherwise
                // the job carries the empty data created on the first read.
                NewRun.sJobScopeXml = SelectionCommonA.SerializeSelection(MasterCtrlr.Selection);
                NewRun.sParmXml = this.SerializeData();
                NewRun.sUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                NewRun.TaskID = TaskId;

                ProgressMonitor myMonitor = new ProgressMonitor();
                myMonitor.SetStatus(TaskId, Belvovan.CommonCore.xcAdminResources.Processing1);



                xcScheduleProto.CallProcessJob(NewRun, true);

            }
            catch (Exception ex)
            {
                view.SetStatus(CoreCommon.GetExceptionString(ex));
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The user list is escaped with Uri.EscapeDataString, and the two flags are written as
        /// lowercase "true" or "false". The scope nodes are then added to the URL by
        /// MenuCommonA.PassObjectInURL.
        /// </summary>
        public string GetViewURL(List<PTTreeNode> selectedScope, string sUsers, string RootType, string Guid, bool IncludeSPGroups, bool IncludeADGroups)
        {
            string ret = String.Format
                ("xcReport.aspx?REPORT=xcrUserToGroupAnalysis&SessionId={0}&TopType=SITE&TopGuid={1}&IncludeSPGroups={2}&IncludeADGroups={3}&Users={4}&isCached=false&WEBING=true&RUNNOW=true",
                SessionId, Guid, IncludeSPGroups.ToString().ToLower(), IncludeADGroups.ToString().ToLower(), Uri.EscapeDataString(sUsers));

            ret = MenuCommonA.PassObjectInURL(selectedScope, ret);

            return ret;
        }


        /// <summary>
        /// Returns true only once the task has completed, after which its status entry is removed;
        /// until then it only shows progress. "CANCEL" closes the task's client, and "ERROR" is
        /// reported as completed with some errors. Each status is shown as localized text together
        /// with the time elapsed since the master controller started.
        /// </summary>
        public bool TimerChecks(Uri RequestUrl)
        {
            ProgressMonitor myMonitor = new ProgressMonitor();
            bool cancelled = false;
            bool eventCancelled = false;


            string status = "";

            bool tasscompleted = xcScheduleProto.GetTaskStatus(ref status, TaskId, myMonitor, RequestUrl);

            if (status == "CANCEL")
            {
                status = Belvovan.CommonCore.xcAdminResources.Cancelled;
                xcScheduleProto.CloseClient(TaskId);
                cancelled = true;
            }

            if (status == "ERROR")
            {
                status = Belvovan.CommonCore.xcAdminResources.ProcessCompletedWithSomeErrors;
                eventCancelled = true;
            }

            if (!String.IsNullOrEmpty(status))
            {
                view.SetStatus(status, DateTime.Now - MasterCtrlr.dtStarted);
            }

            if (tasscompleted == true)
            {

                // For GetPermissions, the result table is read from the cache under
                // "SavedPermsDataTable" plus TaskId, but after an error or a cancel the view gets
                // an empty table instead. For CleanUpPermissions, the view always receives true
                // and the final status.
                switch (CurrentRunningTask)
                {
                    case ("GetPermissions"):

                        DataTable UserToGroupPermDatatable = new DataTable();
                        if (!eventCancelled)
                        {
                            UserToGroupPermDatatable = (DataTable)Belvovan.CommonCore.xcCache.getStoredCacheObject(("SavedPermsDataTable" + TaskId), cancelled);
                        }

                        if (cancelled)
                        {
                            UserToGroupPermDatatable = new DataTable();
                        }
                        view.FinalizePermissionTableProcess(UserToGroupPermDatatable, cancelled);
                        
                        break;
                    case ("CleanUpPermissions"):

                        view.FinalizePermissionCleanUpprocess(true, status);
                        break;

                    default:
                        break;
                }
                myMonitor.RemoveStatus(TaskId);
                return true;
            }

            return false;
        }



        /// <summary>
        /// r.Field&lt;bool&gt; requires IsSelected to hold a non-null bool in every row. Returns
        /// true when at least one row is selected.
        /// </summary>
        public bool AreRowsSelected(DataTable dt)
        {
            var query = from r in dt.AsEnumerable()
                        where r.Field<bool>("IsSelected") == true
                        select r;

            if(query == null || query.Count() == 0)
            {
                return false;
            }

            
            return true;
        }

        /// <summary>
        /// Replaces CleanUpPermsData with a map from SITEGUID to user to that user's group ids,
        /// built from selected rows only. Returns false when no row is selected, which leaves the
        /// new data empty.
        /// </summary>
        public bool SetUserPermsData(DataTable dt)
        {
            this.CleanUpPermsData = new galsaRio.Logic.CleanUpPermissionsData();

            var query = from r in dt.AsEnumerable()
                        where r.Field<bool>("IsSelected") == true
                        orderby r.Field<string>("SITE") ascending,
                        r.Field<string>("USER") ascending,
                        r.Field<int>("GROUPID") ascending
                        select r;

            if (query == null || query.Count() == 0)
            {
                return false;
            }

            

            foreach (var row in query)
            {
                if (!this.CleanUpPermsData.UserToGroupPerms.ContainsKey(row.Field<string>("SITEGUID")))
                {
                    this.CleanUpPermsData.UserToGroupPerms.Add(row.Field<string>("SITEGUID"), new SerializableDictionary<string,List<Int32>>());
                }

                SerializableDictionary<string, List<Int32>> myDict = this.CleanUpPermsData.UserToGroupPerms[row.Field<string>("SITEGUID")];

                if (!myDict.ContainsKey(row.Field<string>("USER")))
                {
                    myDict.Add(row.Field<string>("USER"), new List<int>());
                }

                List<int> myGroups = myDict[row.Field<string>("USER")];

                // Group ids of 0 or less are skipped, but the user still gets an entry, and a
                // repeated id is kept only once. For example, selected rows (g1, u1, 5), (g1, u1,
                // 5) and (g1, u1, 0) give g1 → u1 → [5].
                if (row.Field<int>("GROUPID") > 0 && !myGroups.Contains(row.Field<int>("GROUPID")))
                {
                    myGroups.Add(row.Field<int>("GROUPID"));
                }

                myDict[row.Field<string>("USER")] = myGroups;

                this.CleanUpPermsData.UserToGroupPerms[row.Field<string>("SITEGUID")] = myDict;

            }

            return true;
        }


        /// <summary>
        /// Changes the table in place and returns the same instance. When no row matches the site,
        /// user and group, the table is returned unchanged.
        /// </summary>
        public DataTable UpdateTableUserPerms(DataTable dt, string Site, string User, string Group, bool GroupChecked)
        {
            DataTable ret = dt;

            var query = from r in dt.AsEnumerable()
                        where r.Field<string>("Site") == Site && r.Field<string>("User") == User && r.Field<string>("Group") == Group
                        select r;

            if(query == null || query.Count() == 0)
            {
                return ret;
            }

            int delta = 0;
            int neededperms = 0;
            int permstaken = 0;
            int matchingperms = 0;
            int redistributed = 0;

            foreach(DataRow row in query)
            {
                neededperms = (int)row["USERPERMSLEFT"];
                permstaken = (int)row["PERMSTAKEN"];
                matchingperms = (int)row["MATCHINGPERMS"];

                // Checking takes the smaller of USERPERMSLEFT and MATCHINGPERMS when anything is
                // still needed, and 0 otherwise. Unchecking gives back everything the row had
                // taken. For example, left 5, matching 3 and taken 0, checked, gives a delta of 3,
                // so taken becomes 3 and needed becomes 2.
                delta = (GroupChecked == true) ? (((neededperms > 0) ? ((neededperms > matchingperms) ? matchingperms : neededperms) : (0))) : permstaken;
                
                if (delta != 0)
                {
                    row["PERMSTAKEN"] = (GroupChecked == true) ? ((int)row["PERMSTAKEN"]+delta) : ((int)row["PERMSTAKEN"] - delta);
                    row["IsSelected"] = GroupChecked;
                    neededperms = (GroupChecked == true) ? (int)row["USERPERMSLEFT"] - delta : (int)row["USERPERMSLEFT"] + delta;
                    // AcceptChanges commits each edit, so the rows show no pending changes
                    // afterwards.
                    row.AcceptChanges();
                }

                

                
            }

            // The steps below use delta and neededperms as the loop left them. With a delta of 0,
            // nothing else changes.
            if (delta != 0)
            {
                if (GroupChecked == false)
                {
                    // When a group is unchecked, the permissions it gave back move to other
                    // selected groups of the same site and user that still have room, meaning
                    // MATCHINGPERMS is above PERMSTAKEN.
                    var groupsWithRoom = from r in dt.AsEnumerable()
                                 where r.Field<string>("Site") == Site && r.Field<string>("User") == User && r.Field<bool>("IsSelected") == true && r.Field<int>("MATCHINGPERMS") > r.Field<int>("PERMSTAKEN")
                                 select r;

                    if (groupsWithRoom != null && groupsWithRoom.Count() > 0)
                    {
                        redistributed = 0;
                        foreach (DataRow row in groupsWithRoom)
                        {

                            if (neededperms > 0)
                            {

                                permstaken = (int)row["PERMSTAKEN"];
                                matchingperms = (int)row["MATCHINGPERMS"];

                                // Each row gets the smaller of its room and what is still needed.
                                // For example, after unchecking a row that had taken 3 with 2
                                // left, needed is 5. A selected row with matching 4 and taken 1
                                // then gets 3, leaving needed at 2.
                                int addPermstaken = ((matchingperms - permstaken > neededperms) ? (neededperms) : (matchingperms - permstaken));
                                row["PERMSTAKEN"] = (int)row["PERMSTAKEN"] + addPermstaken;

                                row.AcceptChanges();

                                redistributed += addPermstaken;

                                neededperms -= addPermstaken;
                            }
                        }

                    }
                }

                // Every row for this site and user then gets the same USERPERMSLEFT, so the count
                // stays consistent across that user's groups.
                var siteUserRows = from r in dt.AsEnumerable()
                             where r.Field<string>("Site") == Site && r.Field<string>("User") == User
                             select r;

                if (siteUserRows != null && siteUserRows.Count() > 0)
                {
                    foreach (DataRow row in siteUserRows)
                    {
                        row["USERPERMSLEFT"] = neededperms;
                        row.AcceptChanges();
                    }
                }

            }


            return ret;
        }

         /// <summary>
         /// Replaces the current data with the deserialized object. SerializeData writes the same
         /// type, and RunCleanupPermissions sends its output as the job parameters.
         /// </summary>
         public void DeserializeData(String xml)
        {
             this.CleanUpPermsData = CoreCommon.DeserializeXMLToObject<CleanUpPermissionsData>(xml);
        }

        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(this.CleanUpPermsData, typeof(CleanUpPermissionsData));
        }



	}
}
