using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.OuterModel.Operations;
using galsaRio.Logic;
using Microsoft.SharePoint;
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
        public void StoredPolicyForbiddingItemDeletionOnASiteRefusesADeleteOnItsTasksList()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPList tasks = team.RootWeb.Lists["Tasks"];
                // As the policy manager hands it: the team site with all its children.
                PTTreeNode site = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), "");
                site.AllChildren = true;
                Assert.False(PolicyActions.CPPolicyEventReceiverItemDeleting("SAMPLE\\spadmin", team.ID, team.RootWeb.ID, tasks.ID, tasks.Items[0].UniqueId, 0));

                PolicyActions.SaveAndRegisterPolicies(new PolicyData { RuleId = (int)PolicyRules.InhibitDeletingItem, PolicyName = "No item deletion", Active = true, Prevent = true,
                    Owner = "SAMPLE\\alice", CreatedBy = "SAMPLE\\spadmin" }, "", new List<PTTreeNode> { site }, site);
                Assert.True(PolicyActions.CPPolicyEventReceiverItemDeleting("SAMPLE\\spadmin", team.ID, team.RootWeb.ID, tasks.ID, tasks.Items[0].UniqueId, 0));
            }
        }

        [Fact]
        public void SiteAssignmentSavedWithAQuoteInItsPasswordIsListedAndGivesBackItsCredentials()
        {
            using (FarmRequest.To("xcSiteAssignment.aspx"))
            {
                ActDirGroupUserSupport.SaveGridRecord(0, "SAMPLE", "carol", "Pa'ss;word");
                DataRow row = Assert.Single(ActDirGroupUserSupport.GetTableSource().Rows.Cast<DataRow>());
                Assert.Equal(new object[] { "sample", "carol" }, new[] { row["Domain"], row["UserName"] });
                string user = null, password = null;
                ActDirGroupUserSupport.GetCredentialsFromDB("sample", ref user, ref password);
                Assert.Equal(new[] { "carol", "Pa'ss;word" }, new[] { user, password });
            }
        }

        [Fact]
        public void PermissionBackupStartedFromTheTaskPageBacksUpTheSelectedSitesWebsOnly()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                PTTreeNode site = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), "");
                site.AllChildren = true;
                string task = Guid.NewGuid().ToString();
                // xcTask.aspx leaves its selection in the cache under the task, then calls the action service.
                Belvovan.CommonCore.xcCache.StoreCacheObject(new List<PTTreeNode> { site }, "PermissionsBackup_" + task, (int)Belvovan.CommonCore.CacheScopeType.ScopedToUser);
                var service = new xcAdmin.xcActionSvc { xcSoapHead = new xcAdmin.xcSoapHeader { xcHdrKy = xcStandardLib.xcActionStd.rAction() } };
                // As in the served app: started (its first request initialised it), and with ASP.NET's compiled
                // App_GlobalResources, which the settings code names (no resource string is read here).
                ResolveEventHandler resources = (o, e) => e.Name.StartsWith("App_GlobalResources") ? typeof(AdminStatementTests).Assembly : null;
                AppDomain.CurrentDomain.AssemblyResolve += resources;
                Belvovan.SPAccessAdmin.xcSecurity.IsInitialized = true;
                try
                {
                    Assert.True(service.BackupPermission(task, "SAMPLE\\spadmin"));
                }
                finally
                {
                    Belvovan.SPAccessAdmin.xcSecurity.IsInitialized = false;
                    AppDomain.CurrentDomain.AssemblyResolve -= resources;
                }
                Assert.Equal(team.AllWebs.Cast<SPWeb>().Select(w => w.ID).OrderBy(id => id),
                    sql.Rows("SELECT WEBGUID FROM xcPermissionBackup WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows.Cast<DataRow>().Select(r => (Guid)r[0]).OrderBy(id => id));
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
    }
}
