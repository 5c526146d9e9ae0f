/*
 * Runs the web app's own code in-process against the sample farm and checks the rules it enforces.
 * Hand-made view classes stand in for pages: they record the calls a presenter makes and keep the
 * values it hands them. Tests that need the farm call Team() first, which loads the farm, prepares
 * logging and sets the working directory before any request exists. Tests that insert
 * ControlPointSettings into HttpRuntime.Cache remove it in a finally block, so a later test never
 * sees it. Each SampleFarm.Request block clears HttpContext.Current when it ends. Non-public page
 * fields and handlers are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using Belvovan.Lib;
using Belvovan.Services;
using cpPresenter.IView;
using cpPresenter.Presenter;
using galsaRio.Logic;
using Microsoft.SharePoint;
using xcAdmin;
using xcAdmin.Logic;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The web app's rules run in-process: presenters on the sample farm, the page licence gate,
    /// the SOAP header check and a grid page.</summary>
    public class WebAppCodeTests
    {
        /// <summary>
        /// Serves as the permission-levels view, the admin-actions view and the selection view at
        /// once. InitControls and SetSourceLabel append to Calls so the test can check their order.
        /// SetPermLevels keeps the list it is given. The other members do nothing.
        /// </summary>
        private sealed class PermLevelsPage : IDuplicatePermLevelsView, IAdminActionsView, ISelectionView
        {
            public List<string> Calls = new List<string>();
            public List<string> Levels;
            public PropertyDict Properties { get; } = new PropertyDict();
            public string SessionId { get { return "S1"; } }
            public List<string> AlertMsgs { get; } = new List<string>();
            public bool ShowSelectionOnError { get; set; }
            public List<PTTreeNode> SelectionList { get; } = new List<PTTreeNode>();
            public void InitControls() { Calls.Add("InitControls"); }
            public void ResetControls() { }
            public void SetControls(DuplicatePermLevelsData data) { }
            public void SetPermLevels(List<string> list) { Levels = list; }
            public void SetSourceLabel() { Calls.Add("SetSourceLabel"); }
            public void SetStatus(string status) { }
            public void SetStatus(string status, TimeSpan timeelapsed) { }
            public void FinalizeTask(bool showrunResults, string status) { }
        }

        /// <summary>
        /// Counts each assignment to ScheduledTasks or TaskEdit in TablesSet. LoadList and LoadTask
        /// raise the events directly, so a presenter must subscribe first; with no subscriber the
        /// event field is null and the call throws NullReferenceException.
        /// </summary>
        private sealed class TasksPage : IScheduleTasksView, IScheduleTaskEditView
        {
            public int TablesSet;
            public event EventHandler LoadScheduledTasks, LoadScheduleTask, UpdateScheduledTask;
            public DataTable ScheduledTasks { set { TablesSet++; } }
            public DataTable TaskEdit { set { TablesSet++; } }
            public DataTable TaskUpdate { get; set; }
            public string TaskPath { get { return "\\Brabefen\\ControlPoint Online\\Job1"; } }
            public PropertyDict Properties { get; } = new PropertyDict();
            public string SessionId { get { return "S1"; } }
            public List<string> AlertMsgs { get; } = new List<string>();
            public bool ShowSelectionOnError { get; set; }
            public void LoadList() { LoadScheduledTasks(this, EventArgs.Empty); }
            public void LoadTask() { LoadScheduleTask(this, EventArgs.Empty); }
        }

        /// <summary>
        /// The order matters. Loading the farm is done for its effect, and its result is discarded.
        /// The LoggingUtil static constructor must run before SampleFarm.Request creates a context.
        /// The working directory becomes the web app's source folder, which the web app's code
        /// reads from.
        /// </summary>
        private static SPSite Team()
        {
            SampleFarm.Load();
            // Mono: web.config cannot be read under a hand-made request, so the trace settings are read before one.
            RuntimeHelpers.RunClassConstructor(typeof(Belvovan.CPCommon.LoggingUtil).TypeHandle);
            Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
            return new SPSite(SampleFarm.Url + "sites/team");
        }

        [Fact]
        public void PermissionLevelsPresenterFillsItsViewFromTheSelectedSite()
        {
            SPSite team = Team();
            PermLevelsPage page = new PermLevelsPage();
            // Describes the team site as one selected SITE node and sets its SITEGUID.
            page.SelectionList.Add(new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { SITEGUID = team.ID });
            // The same page object serves as the view for both controllers.
            xcDuplicatePermLevelsController ctrlr = new xcDuplicatePermLevelsController(page, new xcAdminActionsCtrlr(page));

            ctrlr.InitView(false);
            ctrlr.SetPermissionLevels();

            // InitView(false) must call InitControls and then SetSourceLabel, in that order and
            // nothing more.
            Assert.Equal(new[] { "InitControls", "SetSourceLabel" }, page.Calls);
            // The expected list is the root web's role definitions without Full Control and
            // Limited Access, sorted ordinally, so that uppercase letters come before lowercase.
            List<string> expected = team.RootWeb.RoleDefinitions.Cast<SPRoleDefinition>().Select(r => r.Name)
                .Where(n => n != "Full Control" && n != "Limited Access").OrderBy(n => n, StringComparer.Ordinal).ToList();
            // Without this check, an empty list from the farm and an empty list from the presenter
            // would still count as a match.
            Assert.NotEmpty(expected);
            Assert.Equal(expected, page.Levels);
        }

        [Fact]
        public void OnlyTheMainPageSelectionIsPassedOnThroughTheCache()
        {
            SPSite team = Team();
            List<PTTreeNode> picked = new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) };
            string mainSession = Guid.NewGuid().ToString(), popupSession = Guid.NewGuid().ToString();
            // The two controllers use different keys ("A" and "B") and different sessions. Only
            // the popup is marked as not being the main page's selection.
            SelectionCtrlr main = new SelectionCtrlr(new PermLevelsPage(), "A");
            main.InitController(mainSession);
            main.SelectionList = picked;
            SelectionCtrlr popup = new SelectionCtrlr(new PermLevelsPage(), "B") { isMainPageSelection = false };
            popup.InitController(popupSession);
            popup.SelectionList = picked;

            // Only the main controller's list reaches the cache under "N". The popup's lookup
            // gives null, yet the popup still keeps its own list.
            Assert.Same(picked, SelectionCtrlr.GetSelectionFromCache(mainSession, "N"));
            Assert.Null(SelectionCtrlr.GetSelectionFromCache(popupSession, "N"));
            Assert.Same(picked, popup.SelectionList);
        }

        [Fact]
        public void PageLoadRefusesThePageWithoutALicence()
        {
            Team();
            xcPage page = new xcPage { culture = CultureInfo.InvariantCulture, uiculture = CultureInfo.InvariantCulture };
            // Connect Timeout=1 makes the admin-database connection give up after one second, so
            // the test does not wait long.
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "AUTHHOSTED", "" }, { "HOSTEDCONFIGURL", "" },
                { "xcAdminConnectionString", "Data Source=127.0.0.1;Initial Catalog=xcAdmin;User ID=cp;Password=cp;Connect Timeout=1" } });
            try
            {
                using (SampleFarm.Request(SampleFarm.Url + "_layouts/Belvovan/xcSiteMgr.aspx"))
                {
                    // What Page.ProcessRequest does first: the page takes the request's context.
                    typeof(Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { HttpContext.Current });
                    // ThrowsAny is used because the failure may arrive wrapped; GetBaseException
                    // reaches the SqlException inside.
                    Exception e = Assert.ThrowsAny<Exception>(() => MenuCommon.PageLoad(page));
                    // The licence stamp is read from the admin database, which is not here: the page goes no further.
                    Assert.IsType<SqlException>(e.GetBaseException());
                    // The stack trace ties the failure to reading the licence stamp, not to an
                    // earlier step.
                    Assert.Contains("CPLicenseActivator.GetStamp", e.StackTrace);
                }
            }
            finally
            {
                HttpRuntime.Cache.Remove("ControlPointSettings");
            }
        }

        [Fact]
        public void ActionServiceRefusesCallsWithoutTheHeaderKey()
        {
            Team();
            xcActionSvc svc = new xcActionSvc();
            using (SampleFarm.Request(SampleFarm.Url + "_layouts/Belvovan/xcActionSvc.asmx"))
            {
                // With no SOAP header set, the call fails with a NullReferenceException. Once a
                // header with a wrong key is set, the call fails with the AUTHERROR message.
                Assert.IsType<NullReferenceException>(Record.Exception(() => svc.IsAvailable()));
                svc.xcSoapHead = new xcSoapHeader { xcHdrKy = "not-the-key" };
                Assert.Equal(WCFServiceBase.AUTHERROR, Assert.ThrowsAny<Exception>(() => svc.IsAvailable()).Message);
            }
        }

        [Fact]
        public void JobSchedulerFormsRefusesCallsWithoutTheHeaderKey()
        {
            Team();
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "AUTHHOSTED", "" }, { "HOSTEDCONFIGURL", "" },
                { "xcAdminConnectionString", "Data Source=127.0.0.1;Initial Catalog=xcAdmin;User ID=cp;Password=cp;Connect Timeout=1" } });
            try
            {
                // The wrong key is set before the request begins, and the same cached settings as
                // in the licence test are present.
                xcActionSvc svc = new xcActionSvc { xcSoapHead = new xcSoapHeader { xcHdrKy = "not-the-key" } };
                using (SampleFarm.Request(SampleFarm.Url + "_layouts/Belvovan/xcActionSvc.asmx"))
                {
                    Assert.Equal(WCFServiceBase.AUTHERROR, Assert.ThrowsAny<Exception>(() => svc.JobSchedulerForms("SAMPLE\\spadmin", "pw")).Message);
                }
            }
            finally
            {
                HttpRuntime.Cache.Remove("ControlPointSettings");
            }
        }

        [Fact]
        public void ReportServiceSearchRefusesACallWithoutASession()
        {
            // Runs with no farm and no request. An empty session guid must be refused with exactly
            // this message.
            Assert.Equal("Session info is not provided",
                Assert.ThrowsAny<Exception>(() => new xcAdmin.Reports.xcReportSrvc().Search("team", Guid.Empty.ToString(), "FARM", "")).Message);
        }

        [Fact]
        public void DelayedDeleteControlGivesTheBackupPathAsTyped()
        {
            xcDelayedDelete control = new xcDelayedDelete();
            // txtBackupLoc is non-public, so it is set by reflection. The text holds backslashes,
            // an ampersand and angle brackets, and BackupLocation must give it back unchanged
            // rather than encoded.
            typeof(xcDelayedDelete).GetField("txtBackupLoc", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(control, new xcTextBox { Text = "\\\\backup\\R&D <old>" });
            Assert.Equal("\\\\backup\\R&D <old>", control.BackupLocation);
        }

        [Fact]
        public void ActionServiceAnswersTheProductsVersion()
        {
            Assert.Equal("1.0", new xcActionSvc().GetCPVersion());
        }

        [Fact]
        public void GridRendersOnlyTheBoundPage()
        {
            DataTable rows = new DataTable();
            rows.Columns.Add("Site");
            for (int i = 1; i <= 5; i++)
                rows.Rows.Add("site" + i);
            // CurrentPageIndex starts at zero. With 5 rows and PageSize 2 the pages are {site1,
            // site2}, {site3, site4} and {site5}, so index 1 renders only site3 and site4.
            xcGrid grid = new xcGrid { AllowPaging = true, PageSize = 2, CurrentPageIndex = 1, DataSource = rows };
            grid.DataBind();

            StringWriter html = new StringWriter();
            grid.RenderControl(new HtmlTextWriter(html));

            Assert.Contains("site3", html.ToString());
            Assert.Contains("site4", html.ToString());
            Assert.DoesNotContain("site2", html.ToString());
            Assert.DoesNotContain("site5", html.ToString());
        }

        /// <summary>
        /// Puts the given grid into grdPolicyList. Builds an update panel of updMain's own field
        /// type and sets its UpdateMode by name through Enum.Parse, because the type is known only
        /// by reflection.
        /// </summary>
        private static xcPolicyMgr PolicyPage(xcGrid grid)
        {
            xcPolicyMgr page = new xcPolicyMgr();
            typeof(xcPolicyMgr).GetField("grdPolicyList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, grid);
            // The update panel, as the markup declares it: updated only when the code asks.
            FieldInfo updMain = typeof(xcPolicyMgr).GetField("updMain", BindingFlags.NonPublic | BindingFlags.Instance);
            object panel = Activator.CreateInstance(updMain.FieldType);
            PropertyInfo mode = updMain.FieldType.GetProperty("UpdateMode");
            mode.SetValue(panel, Enum.Parse(mode.PropertyType, "Conditional"));
            updMain.SetValue(page, panel);
            return page;
        }

        /// <summary>
        /// Builds one row per id, each with Selected set to true. PolicyId is the primary key, so
        /// the rows can be found by id.
        /// </summary>
        private static DataTable Policies(params int[] ids)
        {
            DataTable rows = new DataTable();
            rows.Columns.Add("PolicyId", typeof(int));
            rows.Columns.Add("Selected", typeof(bool));
            rows.PrimaryKey = new[] { rows.Columns["PolicyId"] };
            foreach (int id in ids)
                rows.Rows.Add(id, true);
            return rows;
        }

        [Fact]
        public void PolicyManagerSelectAllBeforeAnyPoliciesAreStored()
        {
            xcGrid grid = new xcGrid();
            xcPolicyMgr page = PolicyPage(grid);
            // Properties holds no DataSource here, so select-all must leave the grid with no
            // items.
            typeof(xcPolicyMgr).GetMethod("btnSelectAll_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
            Assert.Empty(grid.Items);
        }

        [Fact]
        public void PolicyManagerDeletesTheFlaggedPoliciesAsTheyAreTicked()
        {
            // Policy 1 was ticked on another grid page; policy 2 was ticked before and is now shown unticked.
            xcGrid grid = new xcGrid();
            // The grid binds only policy 2, with PolicyId as its key. The page's stored source
            // holds policies 1 and 2, both flagged as selected.
            grid.MasterTableView.DataKeyNames = new[] { "PolicyId" };
            grid.DataSource = Policies(2);
            grid.DataBind();
            xcPolicyMgr page = PolicyPage(grid);
            page.Properties["DataSource"] = Policies(1, 2).DefaultView;

            // The delete itself needs the master page, which is not here.
            Record.Exception(() => typeof(xcPolicyMgr).GetMethod("deleteSelected_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(page, new object[] { null, EventArgs.Empty }));

            Assert.Empty(page.AlertMsgs);
            // SelectedIDs is ["1"]. Policy 2 drops out because its shown row is unticked, while
            // policy 1, which is not on this grid page, keeps its stored flag.
            Assert.Equal(new[] { "1" }, (List<string>)typeof(xcPolicyMgr).GetField("SelectedIDs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page));
        }

        [Fact]
        public void ScheduledTaskPresentersWithoutTheWindowsScheduler()
        {
            TasksPage page = new TasksPage();
            // Constructing the presenters is what subscribes them to the page's events; their
            // references are not kept.
            new xcScheduleTasksCtrl(page, "L");
            new xcScheduleTaskUpdateCtrl(page, "D");

            // Mono has no COM: creating the scheduler object fails. The task list logs it and leaves the
            // list unset; the task detail passes the failure on to its page.
            page.LoadList();
            // LoadList must not throw, but LoadTask passes on the DllNotFoundException.
            Assert.IsType<DllNotFoundException>(Record.Exception(() => page.LoadTask()));
            // Neither presenter assigned a table to the page.
            Assert.Equal(0, page.TablesSet);
        }
    }
}
