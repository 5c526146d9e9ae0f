/*
 * Runs an admin task chosen by the TASK query value, which defaults to FullDiscovery, inside an
 * xcAdminActions master. On first load the task name is stored in Properties and the master is
 * configured for that task: schedule job code, tree mode, scheduling, run and cancel behavior, and
 * parameters. On every request the title is set and the button, timer and schedule events are
 * wired again. A timer polls ProgressMonitor with the master's TaskID to refresh the status and
 * reset the buttons when the task ends. btnRun_Click starts tasks directly when the master cannot
 * run them asynchronously.
 */
using System;
using System.Web.UI;
using System.Linq;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.CommonProcessing;
using galsaRio.Logic;
using xcAdmin.Logic;
using Belvovan.Services;

namespace xcAdmin
{
    public partial class xcTask : xcPage
    {
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblConfig;

        /// <summary>
        /// A hard cast, so the page throws InvalidCastException if its master is not an
        /// xcAdminActions.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get { return ((xcAdminActions)Master); }
        }
        /// <summary>
        /// The run, cancel and reset buttons and the timer belong to the master. This page only
        /// changes their state and attaches handlers.
        /// </summary>
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }
        protected Timer Timer1 { get { return myMaster.TimerMaster; } }
        public string TaskName;
        protected void Page_Load(object sender, EventArgs e)
        {
            string sTitle = null;

            // The false argument is passed through to the shared page setup in MenuCommon.
            MenuCommon.PageLoad(this, false);
            string sHelpLinkKey = "";
            // Task configuration is done once. On postbacks the task name is read back from
            // Properties.
            if (!IsPostBack)
            {
                btnCancel.Visible = false;
                btnReset.Visible = false;
                myMaster.showParameters = false;

                Properties["TaskName"] = Request.QueryString["TASK"];
                if (Properties["TaskName"] == null || Properties["TaskName"].ToString() == "")//default task
                {
                    Properties["TaskName"] = "FullDiscovery";
                }
                // A fresh task id is taken here, but a running discovery started by the same user
                // replaces it below.
                myMaster.GetNewTaskID();

                // Any task name not listed here gets no configuration beyond the defaults set
                // above.
                switch (Properties["TaskName"].ToString())
                {
                    case "FullDiscovery":
                        Properties["ShowReport"] = "False";
                        DateTime LastDiscoverTime = CPReportsCommon.GetLastDiscoveryTime();
                        string sSatus = xcAdminResources.LastDiscovery + ": " + LastDiscoverTime.ToString() + ".";
                        // isDiscoveryRunning returns DateTime.MinValue when no discovery is
                        // running.
                        if (CPDiscovery.isDiscoveryRunning() != DateTime.MinValue)
                        {
                            // Another user's run, or a run with no task id, is only reported with
                            // its start time. Otherwise the page reattaches to the current user's
                            // run: it adopts that task id, shows Cancel and starts polling.
                            if (DiscoverySingleton.runningUser != Belvovan.SPAccessCore.SPAccessC.GetUserName() || string.IsNullOrEmpty(DiscoverySingleton.taskID))
                            {
                                sSatus = sSatus + " " + xcAdminResources.TASK_FullDiscoveryRuns1 + " " + DiscoverySingleton.start.ToString() + ".";
                            }
                            else
                            {
                                btnCancel.Enabled = true;
                                btnCancel.Visible = true;
                                myMaster.TaskID = DiscoverySingleton.taskID;
                                Timer1.Enabled = true;
                                btnRun.Visible = false;
                                // Ticking once at once shows the current progress without waiting
                                // for the first timer interval. sSatus is then cleared so the
                                // last-discovery line does not overwrite that progress.
                                Timer1_Tick(null, null);
                                sSatus = null;
                            }
                            // Run stays disabled whenever a discovery is active, whoever started
                            // it.
                            btnRun.Enabled = false;
                        }

                        if (sSatus != null)
                        {
                            myMaster.SetStatus(sSatus);
                        }

                        myMaster.jobSchedule.ParentActionMode = "Action";
                        myMaster.jobSchedule.sJobCode = "Discovery";
                        myMaster.TreeBuilderMaster.trvTB.Mode = "SITE";
                        myMaster.TreeBuilderMaster.QuickSearch.SetMode("SITE");
                        myMaster.isSchedulingAvailable = true;
                        myMaster.showResults = false;

                        // When the master can run tasks asynchronously, it runs and cancels them
                        // itself. btnRun_Click and btnCancel_Click are then not wired, except for
                        // UpdateDiscoverySchedule.
                        myMaster.runGeneric = myMaster.canRunAsync;
                        myMaster.canCancel = myMaster.canRunAsync;
                        break;
                    case "UpdateDiscoverySchedule":
                        myMaster.SetStatus(xcAdminResources.TASK_UDS_description);
                        btnRun.Text = xcAdminResources.Update;
                        // The second switch below runs on every request and sets sTitle to
                        // TASK_UpdateDiscoverySchedule, so that is the title that is finally
                        // shown.
                        sTitle = xcAdminResources.BackupPermissions;
                        myMaster.showSelection = false;
                        myMaster.showResults = false;
                        myMaster.isSchedulingAvailable = false;
                        myMaster.jobSchedule.ParentActionMode = "Action";
                        break;
                    case "BackupPermissions":
                        myMaster.SetStatus(xcAdminResources.BackupPermissions);
                        myMaster.jobSchedule.ParentActionMode = "Action";
                        myMaster.jobSchedule.sJobCode = "BackupPermissions";
                        myMaster.TreeBuilderMaster.trvTB.Mode = "USERMGMNT";
                        myMaster.TreeBuilderMaster.QuickSearch.SetMode("USERMGMNT");
                        myMaster.isSchedulingAvailable = true;
                        sHelpLinkKey = Resources.Help.BackupPermissions;
                        myMaster.HelpLink = sHelpLinkKey;

                        myMaster.runGeneric = myMaster.canRunAsync;
                        myMaster.canCancel = myMaster.canRunAsync;
                        break;
                    case "FarmUserCount":
                        myMaster.jobSchedule.ParentActionMode = "Action";
                        myMaster.jobSchedule.sJobCode = "FarmUserCount";
                        myMaster.TreeBuilderMaster.trvTB.Mode = "SITE";
                        myMaster.TreeBuilderMaster.QuickSearch.SetMode("SITE");
                        myMaster.isSchedulingAvailable = true;
                        sHelpLinkKey = Resources.Help.FarmUserCount;
                        myMaster.HelpLink = sHelpLinkKey;

                        myMaster.runGeneric = myMaster.canRunAsync;
                        myMaster.canCancel = myMaster.canRunAsync;
                        myMaster.Selection.DisableCustomizeSelection();
                        break;

                    case "GrantAccessRights":
                        myMaster.jobSchedule.ParentActionMode = "Action";
                        myMaster.jobSchedule.sJobCode = "GrantAccessRights";
                        myMaster.TreeBuilderMaster.trvTB.Mode = "SITE";
                        myMaster.TreeBuilderMaster.QuickSearch.SetMode("SITE");
                        myMaster.isSchedulingAvailable = true;
                        myMaster.runGeneric = myMaster.canRunAsync;
                        myMaster.canCancel = myMaster.canRunAsync;
                        myMaster.Selection.DisableCustomizeSelection();
                        // Only this task shows the parameters section. The other tasks keep the
                        // false value set above.
                        myMaster.showParameters = true;
                        break;
                }

                myMaster.ButtonCellHeight = "200px";
                myMaster.ButtonCellWidth = "30%";
            }
            // This runs on postbacks as well, because event handlers added with += are not kept
            // between requests and must be attached again each time.
            if (Properties.ContainsKey("TaskName"))
            {
                // For a task name not listed, sTitle stays null and both titles are set to null.
                switch (Properties["TaskName"].ToString())
                {
                    case "FullDiscovery":
                        {
                            sTitle = xcAdminResources.TASK_FullDiscovery;
                            break;
                        }
                    case "UpdateDiscoverySchedule":
                        {
                            sTitle = xcAdminResources.TASK_UpdateDiscoverySchedule;
                            break;
                        }
                    case "BackupPermissions":
                        {
                            sTitle = xcAdminResources.BackupPermissions;
                            break;
                        }
                    case "FarmUserCount":
                        {
                            sTitle = xcAdminResources.TaskTypeFarmUserCount;
                            break;
                        }
                    case "GrantAccessRights":
                        {
                            sTitle = xcAdminResources.ConfigureWebApplication;
                            break;
                        }
                }

                Title = sTitle;
                myMaster.SetTitle(sTitle);

                if (!myMaster.canRunAsync) btnCancel.Click += new EventHandler(this.btnCancel_Click);

                if (!myMaster.canRunAsync || Properties["TaskName"].ToString() == "UpdateDiscoverySchedule")  // update schedule has to do run still
                    btnRun.Click += new EventHandler(this.btnRun_Click);

                Timer1.Tick += new EventHandler<EventArgs>(Timer1_Tick);
                // These four tasks are the ones configured with scheduling available, so only they
                // supply schedule parameters.
                if (Properties["TaskName"].ToString() == "FullDiscovery" ||
                    Properties["TaskName"].ToString() == "BackupPermissions" ||
                    Properties["TaskName"].ToString() == "FarmUserCount" ||
                    Properties["TaskName"].ToString() == "GrantAccessRights"
                    )
                {
                    myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
                }
            }
        }

        /// <summary>
        /// Called by the schedule control when a schedule is saved. It fills the job's parameter
        /// XML with a fixed root element for each task, and fills the selection XML from the
        /// master's current selection.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (Properties["TaskName"].ToString() == "FullDiscovery")
            {
                myMaster.jobSchedule.parmXML = "<PartialDiscovery/>";
            }
            else if (Properties["TaskName"].ToString() == "BackupPermissions")
            {
                myMaster.jobSchedule.parmXML = "<BackupPermissions/>";
            }
            else if (Properties["TaskName"].ToString() == "FarmUserCount")
            {
                myMaster.jobSchedule.parmXML = "<FarmUserCount/>";
            }
            else if (Properties["TaskName"].ToString() == "GrantAccessRights")
            {
                myMaster.jobSchedule.parmXML = "<GrantAccessRights/>";
            }
            // a schedule published without farm visibility is saved as all farm.
            if (Properties["TaskName"].ToString() == "FarmUserCount")
                myMaster.SelectionList[0].AllChildren = true;
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            // isGood tells the schedule control that the parameters are ready to save.
            e.isGood = true;
        }

        /// <summary>
        /// Each tick asks ProgressMonitor for the status of the master's TaskID, and isDone is set
        /// through the ref argument. The status shows with the time elapsed since dtStarted. When
        /// the task is done, the timer stops and Run comes back in place of Cancel.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            bool isDone = false;
            ProgressMonitor pm = new ProgressMonitor();
            string sTmp = pm.GetStatus(myMaster.TaskID, ref isDone);
            // The "CANCEL" marker is swapped for the localized cancelled text, which the isDone
            // branch below compares against.
            if (sTmp == "CANCEL")
            {
                sTmp = Belvovan.CommonCore.xcAdminResources.Cancelled;
            }
            if (!string.IsNullOrEmpty(sTmp))
            {
                // For these tasks the status is shown only for relevant nodes. A FARM node always
                // matches. Any other node matches only if its url appears in the status text. For
                // example, with a selection of one site whose url is absent from the text, nothing
                // is shown. Several matching nodes call SetStatus several times with the same
                // text.
                if ((Properties["TaskName"].ToString() == "BackupPermissions" || Properties["TaskName"].ToString() == "FarmUserCount" || Properties["TaskName"].ToString() == "GrantAccessRights"))
                {
                    foreach (PTTreeNode ptTreeNode in Selection1.getSelection((xcPage)Page))
                    {
                        if (ptTreeNode.type == "FARM")
                        {
                            myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);
                        }
                        else
                        {
                            if (sTmp.Contains(ptTreeNode.url))
                            {
                                myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);
                            }
                        }
                    }
                }
                else
                {
                    myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);
                }
            }
            if (isDone)
            {
                // Clearing SavedStatus keeps a finished task's status from being restored later.
                myMaster.ctrlr.SavedStatus = "";
                // A cancelled task's status is kept in ProgressMonitor, while any other finished
                // status is removed.
                if (sTmp != Belvovan.CommonCore.xcAdminResources.Cancelled)
                {
                    pm.RemoveStatus(myMaster.TaskID);
                }
                Timer1.Enabled = false;
  
                btnRun.Visible = true;
                btnRun.Enabled = true;
                btnCancel.Visible = false;
                if (Properties["TaskName"].ToString() == "FullDiscovery")
                {
                    //need to close the warning window
                    string script = "$(document).ready(function () {";
                    script += "var parent = GetOpenerEx(false);";
                    script += "if (parent != null) {";
                    script += "parent.setWarning(''); }";
                    script += "});";
                    System.Web.UI.ScriptManager.RegisterClientScriptBlock(btnRun, typeof(xcButton), "clearwarning", script, true);
                }
                else if (Properties["TaskName"].ToString() == "BackupPermissions")
                {
                    if (isDone)
                    {
                        myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);
                        // Backup, user count and access-rights runs end by showing their results
                        // in the master.
                        myMaster.showRunResults();
                    }
                }
                else if (Properties["TaskName"].ToString() == "FarmUserCount" & isDone)
                {
                    myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);   // Just to show it ended
                    myMaster.showRunResults();
                }
                else if (Properties["TaskName"].ToString() == "GrantAccessRights" & isDone)
                {
                    myMaster.SetStatus(sTmp, DateTime.Now - myMaster.dtStarted);   // Just to show it ended
                    myMaster.showRunResults();
                }
            }
        }

        /// <summary>
        /// Used with BeginInvoke so that the action runs on a thread-pool thread while the request
        /// returns, leaving the timer to poll progress.
        /// </summary>
        public delegate void TaskRun(string taskID, string RequestURL);
        public delegate void BackupPermissionsTask(string taskId, string userName, string requestURL);

        [System.Obsolete]
        protected void btnRun_Click(object sender, EventArgs e)  //called only if task is not asynch
        {
            // Stops before any license or version checks if the master's generic validation did
            // not pass.
            if (!myMaster.GenericallyValidated)
                return;

            Version fScriptVer = galsaRio.Logic.Common.GetCPCurrentVersion(false);
            string sVerResult;
            Belvovan.Core.Logic.Meter.Telemetry.TripleState tState = Belvovan.Core.Logic.Meter.Telemetry.GetTelemetryState();
            // If the current version string differs from the expected server-side script version,
            // the Admin license restriction is shown. A script-mismatch alert is added when
            // telemetry is enabled or uninitialized. The method then returns without running
            // anything.
            if (fScriptVer.ToString() != Belvovan.SPAccessAdmin.SPACompatible.SERVER_SIDE_SCRIPT_VERSION)
            {
                sVerResult = Belvovan.CommonCore.LicenseRestriction.CheckLicenseRestrictionGeneric("Admin");
                if (sVerResult != "")
                    CoreCommon.Alert(Page, sVerResult, false, 400, 200);

                if (tState == Belvovan.Core.Logic.Meter.Telemetry.TripleState.Enabled ||
                    tState == Belvovan.Core.Logic.Meter.Telemetry.TripleState.Uninitialized)
                {
                    sVerResult = Common.CheckScriptMismatch();
                    if (sVerResult != "")
                    {
                        CoreCommon.Alert(Page, sVerResult, false, 520, 200);
                    }
                }
                return;
            }
            else
            {
                // The AccessControl license message is only an alert, and the task still runs
                // afterwards.
                sVerResult = Belvovan.CommonCore.LicenseRestriction.CheckLicenseRestrictionGeneric("AccessControl");
                if (sVerResult != "")
                    CoreCommon.Alert(Page, sVerResult, false, 400, 200);
            }

            Actions oAction = new Actions(Context); //Context needed for SPCompatible setup

            if (Properties["TaskName"].ToString() == "FullDiscovery")
            {
                // The new task id becomes what Timer1_Tick polls, and it also keys the cached
                // selection below.
                myMaster.GetNewTaskID();
                DiscoverySingleton.attemptingUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                Timer1.Enabled = true;
                btnRun.Visible = false;
                btnCancel.Visible = true;
                string sTaskId = myMaster.TaskID;
                xcCache.StoreCacheObject(myMaster.Selection.SelectionList, "DiscoverySelection_" + sTaskId,
                                         (int)CacheScopeType.ScopedToUser);

                string sRequestURL = WCFServiceBase.GetURL(string.Empty, xcSPObjects.RESTful.xcSPRESTful.RootPage);
                // With the client object model and forms authentication, the action gets the
                // current user's name and password to connect with.
                if (Belvovan.SPAccessCore.SPAccessC.isClientOM && Belvovan.AdminBridge.Logic.Bridge.DetailsA.isForms())
                {
                    oAction.HostedUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                    oAction.HostedPassword = Belvovan.SPAccessAdmin.SPACompatible.GetCurrentUserPassword(oAction.HostedUser);
                }


                // With the server object model, discovery runs asynchronously and this request
                // returns at once. With the client object model it runs within this request.
                if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
                {
                    new TaskRun(oAction.CallDiscovery).BeginInvoke(myMaster.TaskID, sRequestURL, null, null);
                }
                else
                {
                    oAction.CallDiscovery(myMaster.TaskID, sRequestURL);
                }
            }
            else if (Properties["TaskName"].ToString() == "UpdateDiscoverySchedule")
            {
                try
                {
                    oAction.UpdateDiscoveryShedule("");   // " forces a ping to queue to make new schedule active
                    myMaster.SetStatus(System.DateTime.Now + ": " + xcAdminResources.FullDisoveryDone);
                }
                catch (Exception ex)
                {
                    myMaster.SetStatus(CoreCommon.GetExceptionString(ex));
                }
            }
            else if (Properties["TaskName"].ToString() == "BackupPermissions")
            {
                // The user name is read here, on the request thread, and passed to the background
                // call, which runs on a thread-pool thread.
                BackupPermissionsTask oBackup = new BackupPermissionsTask(oAction.CallBackupPermission);
                myMaster.GetNewTaskID();
                DiscoverySingleton.attemptingUser = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                Timer1.Enabled = true;
                btnRun.Visible = false;
                btnCancel.Visible = true;
                string sTaskId = myMaster.TaskID;
                xcCache.StoreCacheObject(myMaster.Selection.SelectionList, "PermissionsBackup_" + sTaskId,
                                         (int)CacheScopeType.ScopedToUser);

                string requestURL = WCFServiceBase.GetURL(string.Empty, xcSPObjects.RESTful.xcSPRESTful.RootPage);
                oBackup.BeginInvoke(sTaskId, Belvovan.SPAccessCore.SPAccessC.GetUserName(), requestURL, null, null);
                myMaster.SetStatus(xcAdminResources.TaskTypePerms + " status", DateTime.Now - myMaster.dtStarted);
            }
        }

        /// <summary>
        /// Wired only when the master cannot run tasks asynchronously. It asks the master to cancel
        /// the current job.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            myMaster.CancelJob();
        }
    }
}
