using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using cpPresenter.Presenter;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The admin database's named statements (SQL.xml) on the SQL Server stand-in, in the database that the
    /// installer's SQL step makes from the shipped creation script, used by the web app's code on the sample farm.</summary>
    public class AdminStatementTests : IDisposable
    {
        private readonly SqlStandIn sql = new SqlStandIn();

        public AdminStatementTests()
        {
            SampleFarm.Load();
            Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
            // The web app as its host runs it: its folder and virtual path, and its settings naming the admin database.
            AppDomain.CurrentDomain.SetData(".appPath", AppRequest.Dir + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", AppRequest.VirtualDir);
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "xcAdminConnectionString", sql.Admin } });
        }

        public void Dispose()
        {
            HttpRuntime.Cache.Remove("ControlPointSettings");
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            sql.Dispose();
        }

        /// <summary>A request to the web app at /_layouts/Belvovan/ of the sample farm's web application, served from 009_xcAdmin/src.</summary>
        private sealed class FarmRequest : AppRequest
        {
            public FarmRequest(string page) : base(page)
            {
            }

            /// <summary>Makes a request to the page the current web request until disposed.</summary>
            public static IDisposable To(string page)
            {
                HttpContext.Current = new HttpContext(new FarmRequest(page));
                return new End();
            }

            private sealed class End : IDisposable
            {
                public void Dispose()
                {
                    HttpContext.Current = null;
                }
            }

            public override string GetServerName()
            {
                return new Uri(SampleFarm.Url).Host;
            }

            public override int GetLocalPort()
            {
                return new Uri(SampleFarm.Url).Port;
            }
        }

        [Fact]
        public void SessionRowIsWrittenForTheUserAndReadBack()
        {
            using (FarmRequest.To("xcMain.aspx"))
            {
                string session = Guid.NewGuid().ToString();
                Session.CreateSesion(session, "SAMPLE\\Carol", HttpContext.Current.Request);
                // User names are kept in lower case; an unknown session has no user.
                Assert.Equal("sample\\carol", Session.GetUser(session));
                Assert.Equal("", Session.GetUser(Guid.NewGuid().ToString()));
            }
        }

        [Fact]
        public void AddingAUserToAGroupWithATaskIdWritesTheTaskLogAndItsDetails()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
                var node = new PTTreeNode(1, team.RootWeb.ID, "GROUP", owners.Name, team.Url, 0)
                {
                    SITEGUID = team.ID, WEBGUID = team.RootWeb.ID, WAPGUID = team.WebApplication.Id, GroupId = owners.ID
                };
                var data = new UsrMgrData { selection = new List<PTTreeNode> { node }, TaskName = "AddUser2Group", InWildcardSource = "SAMPLE\\carol", sScheduledCurrentUser = "SAMPLE\\spadmin" };
                data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
                data.webguids.Add(team.RootWeb.ID);
                data.usersfrom.Add("SAMPLE\\carol");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });
                Guid task = Guid.NewGuid();

                new ActionManager().ManageUsers("AddUser2Group", task.ToString(), "SAMPLE\\carol", team.ID.ToString(), "SITE", "SAMPLE\\spadmin", data);

                Assert.Contains("SAMPLE\\carol", owners.Users.Cast<SPUser>().Select(u => u.LoginName));
                Assert.Equal("AddUser2Group", sql.Rows("SELECT TaskType FROM xcTaskLog WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]);
                Assert.NotEqual(0, Convert.ToInt32(sql.Rows("SELECT COUNT(*) FROM xcTaskDetail WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]));
            }
        }

        [Fact]
        public void AddingAUserToAGroupWithBackupFirstBacksUpTheSitesWebsAndAddsTheUser()
        {
            using (FarmRequest.To("xcUserMgr.aspx"))
            {
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
                // As the page fills it: the page's object as its selection (with all its children), the groups picked, the backup box.
                PTTreeNode site = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), "");
                site.AllChildren = site.IsContainer();
                var data = new UsrMgrData { selection = new List<PTTreeNode> { site }, TaskName = "AddUser2Group", bBackupFirst = true };
                data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
                data.webguids.Add(team.RootWeb.ID);
                data.usersfrom.Add("SAMPLE\\carol");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });
                Guid task = Guid.NewGuid();

                CPUserMgr.RunSync(false, "AddUser2Group", task.ToString(), team.ID.ToString(), "SITE", "SAMPLE\\carol", data);

                Assert.Contains("SAMPLE\\carol", owners.Users.Cast<SPUser>().Select(u => u.LoginName));
                // One backup per web of the site, taken by this task: the root web and the Projects web.
                var backups = PermissionsCommon.GetBackupData(DateTime.Today.AddDays(-1), DateTime.MaxValue, false, data.selection).Cast<DataRowView>().ToList();
                Assert.Equal(team.AllWebs.Count, backups.Count(b => b["TaskId"].ToString() == task.ToString()));
            }
        }

        [Fact]
        public void PermissionsBackupOfASiteIsListedAndItsRestorePutsBackARemovedGroupMember()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPGroup members = team.RootWeb.SiteGroups["Team Site Members"];
                var site = new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 1) { FARMGUID = team.WebApplication.Farm.Id, WAPGUID = team.WebApplication.Id, SITEGUID = team.ID } };
                new ActionManager().BackupPermission(Guid.NewGuid().ToString(), "SAMPLE\\spadmin", site);
                members.RemoveUser(members.Users["SAMPLE\\carol"]);

                // The backups list gives the team site's backup; restoring it puts carol back into her group.
                var backup = PermissionsCommon.GetBackupData(DateTime.Today.AddDays(-1), DateTime.MaxValue, false, site).Cast<DataRowView>().Single(b => (string)b["WebUrl"] == team.Url);
                // The changes report from the backup to the live web ("0"), changes only, as the page hands it (no users picked,
                // any permission level) and as its signed-in administrator reads the web: carol's removed membership, flagged.
                bool errors;
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                DataTable changes = new ReportManager(site, false, "", "SAMPLE\\spadmin").GetUserRightsChanges("", Guid.NewGuid().ToString(), "", team.ID.ToString(),
                    team.RootWeb.ID.ToString(), backup["BackupId"].ToString(), "0", true, false, false, "", "", out errors).Tables[0];
                DataRow carol = Assert.Single(changes.Select());
                Assert.Equal(new object[] { "sample\\carol", Belvovan.CommonCore.xcAdminResources.PermissionDeleted, true }, new[] { carol["USER"], carol["CONTRIBUTOR"], carol["CHANGED"] });
                var restore = new DupOrRestorePermParameters { IDInfo = new List<BackupLocation> { new BackupLocation { id = backup["BackupId"].ToString() } }, sUser = "SAMPLE\\alice", bRestoreUsrToGrps = true };
                new RestorePermissionsOperation().ProcessJob(Guid.NewGuid().ToString(), new xcJobDataContract { sParmXml = CoreCommon.SerializeObjectToXML(restore, typeof(DupOrRestorePermParameters)) }, site, null);
                Assert.Contains("SAMPLE\\carol", team.RootWeb.SiteGroups["Team Site Members"].Users.Cast<SPUser>().Select(u => u.LoginName));
            }
        }

        [Fact]
        public void DuplicatingASubwebsPermissionsToASiteGivesItsWebTheSubwebsOwnRoles()
        {
            using (FarmRequest.To("xcDuplicatePermissions.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team"), personal = new SPSite(SampleFarm.Url + "personal/alice_sample_test");
                SPWeb projects = team.OpenWeb("projects");
                string farm = team.WebApplication.Farm.Id.ToString();
                // As the page hands them: the Projects web as the source, Alice's site picked as the target, the page's default options.
                PTTreeNode source = SelectionCommonA.GetSelectionNodeMF(farm, "WEB", projects.ID.ToString(), team.ID.ToString(), projects.ID.ToString());
                PTTreeNode target = SelectionCommonA.GetSelectionNodeMF(farm, "SITE", personal.ID.ToString(), personal.ID.ToString(), "");
                var dpp = new DupOrRestorePermParameters { sUser = "SAMPLE\\spadmin", taskId = Guid.NewGuid().ToString(), bBackupFirst = true, bReplacePerms = true, bDupList = true, bMergeMembers = true,
                    sWebName = source.WEBNAME, sSrcSiteGuid = source.SITEGUID.ToString(), sSrcWebGuid = source.WEBGUID.ToString() };

                Assert.Equal("", PermissionsCommon.DuplicatePermissionsFromSiteToTarget(dpp, new List<PTTreeNode> { target }, new List<PTTreeNode> { source }));
                // Carol's Full Control on Projects is now the only role on Alice's web.
                SPRoleAssignment carol = Assert.Single(new SPSite(personal.Url).RootWeb.RoleAssignments.Cast<SPRoleAssignment>());
                Assert.Equal(new[] { "Full Control" }, carol.RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
            }
        }

        /// <summary>Runs a job as the app's asynchronous run and the scheduler hand it over: its parameters and selection as saved and read back.</summary>
        private static void RunJob(string code, Guid task, object parms, params PTTreeNode[] selection)
        {
            var job = new xcJobDataContract { sJobCode = code, TaskID = task.ToString(), sUser = "SAMPLE\\spadmin", sParmXml = CoreCommon.SerializeObjectToXML(parms, parms.GetType()) };
            xcScheduleA.RunOperations(job, SelectionCommonA.DeserializeSelection(SelectionCommonA.SerializeSelection(selection.ToList())), false);
        }

        private List<string> Details(Guid task)
        {
            return sql.Rows("SELECT Operation FROM xcTaskDetail WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
        }

        /// <summary>A node of the page's selection (a site with all its children).</summary>
        private static PTTreeNode Node(string type, SPSite site, SPWeb web = null, SPList list = null)
        {
            PTTreeNode node = SelectionCommonA.GetSelectionNodeMF(site.WebApplication.Farm.Id.ToString(), type, (list != null ? list.ID : web != null ? web.ID : site.ID).ToString(), site.ID.ToString(), web != null ? web.ID.ToString() : "");
            node.AllChildren = node.IsContainer();
            return node;
        }

        [Fact]
        public void FeaturesOfASiteCollectionAndOfItsProjectsWebAreActivatedWithTheirTaskDetails()
        {
            using (FarmRequest.To("xcFeatureMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPWeb projects = team.OpenWeb("projects");
                SPFeatureDefinition approve = SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("036_CPAutoApproveRequests/src/CPAutoApproveRequests/Feature.xml"), Guid.Empty, true);
                SPFeatureDefinition lists = SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("012_BelvovanevdeRel/src/Features/BelvovanLists/Feature.xml"), Guid.Empty, true);
                Guid siteTask = Guid.NewGuid(), webTask = Guid.NewGuid();

                RunJob("CollectionFeatures", siteTask, new xcFeatureData { TaskName = "CollectionFeatures", Features = { approve.Id.ToString() }, FeatureNames = { approve.DisplayName } }, Node("SITE", team));
                RunJob("WebsiteFeatures", webTask, new xcFeatureData { TaskName = "WebsiteFeatures", Features = { lists.Id.ToString() }, FeatureNames = { lists.DisplayName } }, Node("WEB", team, projects));

                Assert.NotNull(new SPSite(team.Url).Features[approve.Id]);
                Assert.NotNull(new SPSite(team.Url).OpenWeb("projects").Features[lists.Id]);
                Assert.Equal(new[] { "Feature " + approve.DisplayName + " activated" }, Details(siteTask));
                Assert.Equal(new[] { "Feature " + lists.DisplayName + " activated" }, Details(webTask));
            }
        }

        [Fact]
        public void AGroupsPermissionLevelIsSetOnASiteWhoseSubwebInheritsAndAnUnknownLevelIsAnswered()
        {
            using (FarmRequest.To("xcUserMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                team.OpenWeb("projects").ResetRoleInheritance();
                SPGroup members = team.RootWeb.SiteGroups["Team Site Members"];
                Guid set = Guid.NewGuid(), unknown = Guid.NewGuid();

                // As the page's Run hands it: the level picked, its role, the site with all its children.
                Func<Guid, string, ActionDataHolder> run = (task, level) =>
                {
                    var data = new UsrMgrData { selection = new List<PTTreeNode> { Node("SITE", team) }, TaskName = "SetGroupPerm", spGroups = new List<int> { members.ID }, sPermission = level };
                    CPUserMgr.SetRolesByPermission(data);
                    return CPUserMgr.RunSync(true, "SetGroupPerm", task.ToString(), team.ID.ToString(), "SITE", "", data);
                };

                run(set, "Read");
                Exception answer = Record.Exception(() => run(unknown, "Approve"));

                Assert.Contains("Read", new SPSite(team.Url).RootWeb.RoleAssignments.GetAssignmentByPrincipal(members).RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
                Assert.Equal(new[] { "Team Site Members [Contribute] has been granted Read permission level", "This site inherits permissions from the parent site, no changes have been made" }, Details(set));
                Assert.Equal(new[] { "Permission Level Approve does not exist!" }, Details(unknown));
                Assert.Equal("Permission Approve doesn't exist", answer.GetBaseException().Message);
            }
        }

        [Fact]
        public void BreakingInheritanceWithCopyOnAWebMakesItUniqueWithItsParentsRolesAndRestoringMakesItInherit()
        {
            using (FarmRequest.To("xcPermissionInheritanceMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                team.OpenWeb("projects").ResetRoleInheritance();
                PTTreeNode projects = Node("WEB", team, team.OpenWeb("projects"));
                Func<SPWeb> web = () => new SPSite(team.Url).OpenWeb("projects");

                RunJob("PermissionsInheritance", Guid.NewGuid(), new xcPermissionsInheritanceData { TaskName = "PermissionsInheritance", blnBreak = true, blnCopy = true }, projects);
                Assert.True(web().HasUniqueRoleAssignments);
                Assert.Equal(team.RootWeb.RoleAssignments.Cast<SPRoleAssignment>().Select(a => a.Member.Name), web().RoleAssignments.Cast<SPRoleAssignment>().Select(a => a.Member.Name));

                RunJob("PermissionsInheritance", Guid.NewGuid(), new xcPermissionsInheritanceData { TaskName = "PermissionsInheritance", blnRestore = true }, projects);
                Assert.False(web().HasUniqueRoleAssignments);
            }
        }

        private sealed class DeleteListsPage : IDeleteListsView, IAdminActionsView
        {
            public PropertyDict Properties { get; } = new PropertyDict();
            public string SessionId { get { return "S1"; } }
            public List<string> AlertMsgs { get; } = new List<string>();
            public bool ShowSelectionOnError { get; set; }
            public List<PTTreeNode> SelectionList { get; } = new List<PTTreeNode>();
            public void SetStatus(string status) { }
            public void SetStatus(string status, TimeSpan timeelapsed) { }
            public void FinalizeTask(bool showrunResults, string status) { }
            public void InitControls() { }
            public void ResetControls() { }
            public void SetControls(DeleteListsData data) { }
            public bool Validate() { return true; }
            public object GetLocalResourceObject(string resourceKey, System.Globalization.CultureInfo culture) { return resourceKey; }
        }

        [Fact]
        public void DeleteListsDeletesTheSelectedListOfASubwebScheduledAndFromThePage()
        {
            using (FarmRequest.To("xcDeleteLists.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPWeb projects = team.OpenWeb("projects");
                SPList issues = projects.Lists["Project Issues"], extra = projects.Lists[projects.Lists.Add("Minutes", "", SPListTemplateType.GenericList)];
                int rootLists = team.RootWeb.Lists.Count;
                Guid task = Guid.NewGuid();

                RunJob("DeleteList", task, new DeleteListsData { IncludeVersion = DeleteListsData.IncludeVersionType.LastMajor }, Node("LIST", team, projects, issues));
                // With RUNASYNC off the page's Run hands its settings and selection to the controller.
                var page = new DeleteListsPage();
                page.SelectionList.Add(Node("LIST", team, projects, extra));
                var controller = new xcDeleteListsController(page, new xcAdminActionsCtrlr(page));
                controller.SetData(false, false, "", false, DeleteListsData.IncludeVersionType.LastMajor);
                controller.PerformAction();

                SPWeb after = new SPSite(team.Url).OpenWeb("projects");
                Assert.Null(after.Lists.TryGetList("Project Issues"));
                Assert.Null(after.Lists.TryGetList("Minutes"));
                Assert.Equal(rootLists, new SPSite(team.Url).RootWeb.Lists.Count);
                foreach (string t in new[] { task.ToString(), (string)page.Properties["TaskID"] })
                    Assert.Equal(1, Convert.ToInt32(sql.Rows("SELECT COUNT(*) FROM xcTaskLog WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", new Guid(t) } }).Rows[0][0]));
            }
        }

        [Fact]
        public void DeletingASiteCollectionRemovesItFromTheFarmWithItsTaskDetail()
        {
            using (FarmRequest.To("DeleteSite.aspx"))
            {
                SPSite personal = new SPSite(SampleFarm.Url + "personal/alice_sample_test");
                Guid task = Guid.NewGuid();

                RunJob("DeleteSite", task, new SiteDelete { DoBackup = false, BackupSecurityLvl = SiteDelete.SecurityLevel.All }, Node("SITE", personal));

                Assert.DoesNotContain(personal.ID, personal.WebApplication.Sites.Cast<SPSite>().Select(s => s.ID));
                Assert.Contains(Details(task), d => d.Contains(personal.Url) && d.Contains("deleted"));
            }
        }
    }
}
