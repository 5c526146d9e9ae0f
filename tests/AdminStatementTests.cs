/*
 * Runs the admin web app's own logic against the sample SharePoint farm, with its admin database
 * held by a SqlStandIn made for each test: sessions, user and group changes, permission backups
 * and restores, policies, features, alerts, list and site deletion, copies and moves, provisioning
 * and reports. The constructor sets the working directory, the AppDomain path data and the cached
 * settings; Dispose deletes recorded alerts and undoes the rest. Each test wraps its calls in
 * FarmRequest.To for the page whose code it drives, then checks the farm and the task tables
 * through sql.Rows. RunJob, Node and CopyOf rebuild job input as pages and the scheduler hand it
 * over.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using cpPresenter.Presenter;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Workflow;
using Xunit;
using MovingSiteParameters = galsaRio.Logic.SiteActions.MovingSiteParameters;

namespace Belvovan.Tests
{
    /// <summary>The admin database's named statements (SQL.xml) on the SQL Server stand-in, in the database that the
    /// installer's SQL step makes from the shipped creation script, used by the web app's code on the sample farm.</summary>
    public class AdminStatementTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets a fresh
        /// SqlStandIn with its own admin database, disposed in Dispose.
        /// </summary>
        private readonly SqlStandIn sql = new SqlStandIn();
        /// <summary>Alerts a test made on the team site: the farm keeps alerts beyond a reload, so they are deleted after it.</summary>
        private readonly List<Guid> alerts = new List<Guid>();

        /// <summary>
        /// SampleFarm.Load comes first; the remaining steps only set process-wide state that the
        /// web app's code reads, and Dispose clears the AppDomain data and the cache entry again.
        /// </summary>
        public AdminStatementTests()
        {
            SampleFarm.Load();
            Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
            // The web app as its host runs it: its folder and virtual path, and its settings naming the admin database.
            AppDomain.CurrentDomain.SetData(".appPath", AppRequest.Dir + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", AppRequest.VirtualDir);
            // Cache.Insert replaces any entry under the same key, so each test's instance points
            // the app at its own database through sql.Admin.
            HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "xcAdminConnectionString", sql.Admin } });
        }

        /// <summary>
        /// Undoes the constructor's work: the farm's alerts are deleted first, then the cache entry
        /// and the AppDomain data are cleared, and the database goes last.
        /// </summary>
        public void Dispose()
        {
            // Each recorded alert is deleted through a new SPSite on the team site; an id a test
            // took out of the list, as after deleting the alert itself, is not deleted again.
            foreach (Guid alert in alerts)
                new SPSite(SampleFarm.Url + "sites/team").RootWeb.Alerts.Delete(alert);
            HttpRuntime.Cache.Remove("ControlPointSettings");
            // Setting the data to null clears the app's folder and virtual path for code that runs
            // after this test.
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            sql.Dispose();
        }

        /// <summary>A request to the web app at /_layouts/Belvovan/ of the sample farm's web application, served from 009_xcAdmin/src.</summary>
        private sealed class FarmRequest : AppRequest
        {
            /// <summary>
            /// The page name is handed to AppRequest, which builds the request for it under the web
            /// app's virtual folder.
            /// </summary>
            public FarmRequest(string page) : base(page)
            {
            }

            /// <summary>Makes a request to the page the current web request until disposed.</summary>
            public static IDisposable To(string page)
            {
                // HttpContext.Current gets a new context wrapping this request; the returned End
                // clears it, so in a using block the context lasts only for the block's body, even
                // when an assertion throws.
                HttpContext.Current = new HttpContext(new FarmRequest(page));
                return new End();
            }

            /// <summary>
            /// End's only job is to set HttpContext.Current back to null when disposed.
            /// </summary>
            private sealed class End : IDisposable
            {
                public void Dispose()
                {
                    HttpContext.Current = null;
                }
            }

            /// <summary>
            /// The host name comes from SampleFarm.Url, so the request reports the sample farm's
            /// own host rather than the machine's.
            /// </summary>
            public override string GetServerName()
            {
                return new Uri(SampleFarm.Url).Host;
            }

            /// <summary>
            /// Uri.Port gives the scheme's default port, such as 80 for http, when SampleFarm.Url
            /// names none.
            /// </summary>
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
                // A new random session id, so no row from another test can match it.
                string session = Guid.NewGuid().ToString();
                // The session row is written with the login in its given casing and the current
                // request.
                Session.CreateSesion(session, "SAMPLE\\Carol", HttpContext.Current.Request);
                // User names are kept in lower case; an unknown session has no user.
                Assert.Equal("sample\\carol", Session.GetUser(session));
                // A session id never written gives an empty string, not null.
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
                // The GROUP node is built by hand: its id is the root web's, and SITEGUID,
                // WEBGUID, WAPGUID and GroupId tie the action to the owners group of that web.
                var node = new PTTreeNode(1, team.RootWeb.ID, "GROUP", owners.Name, team.Url, 0)
                {
                    SITEGUID = team.ID, WEBGUID = team.RootWeb.ID, WAPGUID = team.WebApplication.Id, GroupId = owners.ID
                };
                // The task's data: groups maps each web id to the ids of the groups picked there,
                // webguids lists those webs, and usersfrom and usersto pair each source login with
                // its target entity.
                var data = new UsrMgrData { selection = new List<PTTreeNode> { node }, TaskName = "AddUser2Group", InWildcardSource = "SAMPLE\\carol", sScheduledCurrentUser = "SAMPLE\\spadmin" };
                data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
                data.webguids.Add(team.RootWeb.ID);
                data.usersfrom.Add("SAMPLE\\carol");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });
                Guid task = Guid.NewGuid();

                // ManageUsers gets the task id as a string; the same Guid is then passed as
                // @TaskId to find the rows written under it.
                new ActionManager().ManageUsers("AddUser2Group", task.ToString(), "SAMPLE\\carol", team.ID.ToString(), "SITE", "SAMPLE\\spadmin", data);

                Assert.Contains("SAMPLE\\carol", owners.Users.Cast<SPUser>().Select(u => u.LoginName));
                // xcTaskLog holds the task's row with its TaskType, here the action's name.
                Assert.Equal("AddUser2Group", sql.Rows("SELECT TaskType FROM xcTaskLog WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]);
                // COUNT(*) comes back as an object; Convert.ToInt32 makes it comparable whatever
                // integer type the database returns.
                Assert.NotEqual(0, Convert.ToInt32(sql.Rows("SELECT COUNT(*) FROM xcTaskDetail WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]));
            }
        }

        [Fact]
        public void AddingAUserToAGroupWithBackupFirstBacksUpTheSitesWebsAndAddsTheUser()
        {
            using (FarmRequest.To("xcUserMgr.aspx"))
            {
                // The request's user is the administrator, set on the context as sign-in would set
                // it.
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
                // As the page fills it: the page's object as its selection (with all its children), the groups picked, the backup box.
                PTTreeNode site = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), "");
                // AllChildren follows IsContainer, so a site or web node also takes in everything
                // below it.
                site.AllChildren = site.IsContainer();
                var data = new UsrMgrData { selection = new List<PTTreeNode> { site }, TaskName = "AddUser2Group", bBackupFirst = true };
                data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
                data.webguids.Add(team.RootWeb.ID);
                data.usersfrom.Add("SAMPLE\\carol");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });
                Guid task = Guid.NewGuid();

                // The task id passed here is the one the backup rows are matched against below;
                // the backup box (bBackupFirst) is on.
                CPUserMgr.RunSync(false, "AddUser2Group", task.ToString(), team.ID.ToString(), "SITE", "SAMPLE\\carol", data);

                Assert.Contains("SAMPLE\\carol", owners.Users.Cast<SPUser>().Select(u => u.LoginName));
                // One backup per web of the site, taken by this task: the root web and the Projects web.
                var backups = PermissionsCommon.GetBackupData(DateTime.Today.AddDays(-1), DateTime.MaxValue, false, data.selection).Cast<DataRowView>().ToList();
                // Backups from a day earlier on are listed, and only those whose TaskId is this
                // task's are counted; the count must equal team.AllWebs.Count, one backup per web
                // of the site.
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
                // A SITE node built by hand with the farm, web application and site ids, the same
                // shape the backups page test uses.
                var site = new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 1) { FARMGUID = team.WebApplication.Farm.Id, WAPGUID = team.WebApplication.Id, SITEGUID = team.ID } };
                // The backup is taken while the member is in the members group; removing them
                // right after gives the restore something to put back.
                new ActionManager().BackupPermission(Guid.NewGuid().ToString(), "SAMPLE\\spadmin", site);
                members.RemoveUser(members.Users["SAMPLE\\carol"]);

                // The backups list gives the team site's backup; restoring it puts carol back into her group.
                var backup = PermissionsCommon.GetBackupData(DateTime.Today.AddDays(-1), DateTime.MaxValue, false, site).Cast<DataRowView>().Single(b => (string)b["WebUrl"] == team.Url);
                // The changes report from the backup to the live web ("0"), changes only, as the page hands it (no users picked,
                // any permission level) and as its signed-in administrator reads the web: carol's removed membership, flagged.
                bool errors;
                // The report runs as the administrator, set on the context before the report
                // manager is made.
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                DataTable changes = new ReportManager(site, false, "", "SAMPLE\\spadmin").GetUserRightsChanges("", Guid.NewGuid().ToString(), "", team.ID.ToString(),
                    team.RootWeb.ID.ToString(), backup["BackupId"].ToString(), "0", true, false, false, "", "", out errors).Tables[0];
                // Assert.Single fails unless exactly one change row comes back, so no other member
                // of the web may show a change.
                DataRow carol = Assert.Single(changes.Select());
                // The row's USER is the login in lower case, CONTRIBUTOR the resource text for a
                // deleted permission, and CHANGED true.
                Assert.Equal(new object[] { "sample\\carol", Belvovan.CommonCore.xcAdminResources.PermissionDeleted, true }, new[] { carol["USER"], carol["CONTRIBUTOR"], carol["CHANGED"] });
                // The first id names no backup: it is skipped and the team site's backup after it is still restored.
                var restore = new DupOrRestorePermParameters { IDInfo = new List<BackupLocation> { new BackupLocation { id = "999999" }, new BackupLocation { id = backup["BackupId"].ToString() } }, sUser = "SAMPLE\\alice", bRestoreUsrToGrps = true };
                // The restore parameters go through the same XML serialization a saved job uses
                // before ProcessJob reads them from sParmXml.
                new RestorePermissionsOperation().ProcessJob(Guid.NewGuid().ToString(), new xcJobDataContract { sParmXml = CoreCommon.SerializeObjectToXML(restore, typeof(DupOrRestorePermParameters)) }, site, null);
                // The group is read afresh by name from SiteGroups, so the check sees the
                // membership after the restore.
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
                // The policy below is checked against a delete of the first item of this list.
                SPList tasks = team.RootWeb.Lists["Tasks"];
                // As the policy manager hands it: the team site with all its children.
                PTTreeNode site = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), "");
                // The policy is stored on the site with all its children, so it reaches the root
                // web's Tasks list.
                site.AllChildren = true;
                // Before any policy is saved the receiver answers false for the administrator's
                // delete of the list's first item.
                Assert.False(PolicyActions.CPPolicyEventReceiverItemDeleting("SAMPLE\\spadmin", team.ID, team.RootWeb.ID, tasks.ID, tasks.Items[0].UniqueId, 0));

                // The rule id is the enum value cast to int; the policy is saved with Active and
                // Prevent set and registered on the site node.
                PolicyActions.SaveAndRegisterPolicies(new PolicyData { RuleId = (int)PolicyRules.InhibitDeletingItem, PolicyName = "No item deletion", Active = true, Prevent = true,
                    Owner = "SAMPLE\\alice", CreatedBy = "SAMPLE\\spadmin" }, "", new List<PTTreeNode> { site }, site);
                // The same call after the policy is saved now answers true, the refusal the test
                // name describes.
                Assert.True(PolicyActions.CPPolicyEventReceiverItemDeleting("SAMPLE\\spadmin", team.ID, team.RootWeb.ID, tasks.ID, tasks.Items[0].UniqueId, 0));
            }
        }

        [Fact]
        public void SiteAssignmentSavedWithAQuoteInItsPasswordIsListedAndGivesBackItsCredentials()
        {
            using (FarmRequest.To("xcSiteAssignment.aspx"))
            {
                // The password holds a single quote and a semicolon, both characters with meaning
                // in SQL text and in connection strings, and it must come back unchanged.
                ActDirGroupUserSupport.SaveGridRecord(0, "SAMPLE", "carol", "Pa'ss;word");
                DataRow row = Assert.Single(ActDirGroupUserSupport.GetTableSource().Rows.Cast<DataRow>());
                // The domain comes back in lower case, though it was saved as "SAMPLE".
                Assert.Equal(new object[] { "sample", "carol" }, new[] { row["Domain"], row["UserName"] });
                string user = null, password = null;
                // The lookup is by the lower-case domain; the user name and password come back
                // through the ref arguments.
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
                // The SOAP header carries the key that rAction gives, as a served caller sends it.
                var service = new xcAdmin.xcActionSvc { xcSoapHead = new xcAdmin.xcSoapHeader { xcHdrKy = xcStandardLib.xcActionStd.rAction() } };
                // The call runs inside AsServedApp so the service's first security check finds the
                // compiled resources; it must answer true.
                AsServedApp(() => Assert.True(service.BackupPermission(task, "SAMPLE\\spadmin")));
                // Both id lists are sorted before comparing, since a SELECT without ORDER BY
                // returns rows in no set order; the lists must match exactly, so only the webs of
                // the selected site are backed up.
                Assert.Equal(team.AllWebs.Cast<SPWeb>().Select(w => w.ID).OrderBy(id => id),
                    sql.Rows("SELECT WEBGUID FROM xcPermissionBackup WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows.Cast<DataRow>().Select(r => (Guid)r[0]).OrderBy(id => id));
            }
        }

        [Fact]
        public void DuplicatingASubwebsPermissionsToASiteGivesItsWebTheSubwebsOwnRoles()
        {
            using (FarmRequest.To("xcDuplicatePermissions.aspx"))
            {
                // Two site collections: the team site holding the source web and the personal site
                // that is the target.
                SPSite team = new SPSite(SampleFarm.Url + "sites/team"), personal = new SPSite(SampleFarm.Url + "personal/alice_sample_test");
                SPWeb projects = team.OpenWeb("projects");
                string farm = team.WebApplication.Farm.Id.ToString();
                // As the page hands them: the Projects web as the source, Alice's site picked as the target, the page's default options.
                PTTreeNode source = SelectionCommonA.GetSelectionNodeMF(farm, "WEB", projects.ID.ToString(), team.ID.ToString(), projects.ID.ToString());
                PTTreeNode target = SelectionCommonA.GetSelectionNodeMF(farm, "SITE", personal.ID.ToString(), personal.ID.ToString(), "");
                // The option flags are the page's defaults; sWebName and the source site and web
                // ids are read back from the source node.
                var dpp = new DupOrRestorePermParameters { sUser = "SAMPLE\\spadmin", taskId = Guid.NewGuid().ToString(), bBackupFirst = true, bReplacePerms = true, bDupList = true, bMergeMembers = true,
                    sWebName = source.WEBNAME, sSrcSiteGuid = source.SITEGUID.ToString(), sSrcWebGuid = source.WEBGUID.ToString() };

                // An empty string is the success result; any other text would be an error message.
                Assert.Equal("", PermissionsCommon.DuplicatePermissionsFromSiteToTarget(dpp, new List<PTTreeNode> { target }, new List<PTTreeNode> { source }));
                // Carol's Full Control on Projects is now the only role on Alice's web.
                SPRoleAssignment carol = Assert.Single(new SPSite(personal.Url).RootWeb.RoleAssignments.Cast<SPRoleAssignment>());
                // The single role assignment on the target web, read through a fresh SPSite, must
                // bind exactly Full Control.
                Assert.Equal(new[] { "Full Control" }, carol.RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
            }
        }

        /// <summary>Runs a job as the app's asynchronous run and the scheduler hand it over: its parameters and selection as saved and read back.</summary>
        private static void RunJob(string code, Guid task, object parms, params PTTreeNode[] selection)
        {
            // parms is serialized with its runtime type, so a data holder or a list of alerts can
            // be passed in as object.
            var job = new xcJobDataContract { sJobCode = code, TaskID = task.ToString(), sUser = "SAMPLE\\spadmin", sParmXml = CoreCommon.SerializeObjectToXML(parms, parms.GetType()) };
            // The selection is serialized and deserialized first, so RunOperations receives the
            // nodes as the scheduler reads them back rather than the objects built here.
            xcScheduleA.RunOperations(job, SelectionCommonA.DeserializeSelection(SelectionCommonA.SerializeSelection(selection.ToList())), false);
        }

        private List<string> Details(Guid task)
        {
            // The Operation text of each xcTaskDetail row of the task, in the order the database
            // returns them.
            return sql.Rows("SELECT Operation FROM xcTaskDetail WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
        }

        /// <summary>A node of the page's selection (a site with all its children).</summary>
        private static PTTreeNode Node(string type, SPSite site, SPWeb web = null, SPList list = null)
        {
            // The object id is the most specific one given: the list's, else the web's, else the
            // site's; the web id is empty without a web. Node("LIST", team, projects, issues)
            // passes issues.ID, team.ID and projects.ID.
            PTTreeNode node = SelectionCommonA.GetSelectionNodeMF(site.WebApplication.Farm.Id.ToString(), type, (list != null ? list.ID : web != null ? web.ID : site.ID).ToString(), site.ID.ToString(), web != null ? web.ID.ToString() : "");
            // AllChildren is true only for container nodes, so a site or web node covers
            // everything below it.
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
                // Each definition is added to the farm from its Feature.xml, with Guid.Empty and
                // true as the other arguments, before it is activated below.
                SPFeatureDefinition approve = SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("036_CPAutoApproveRequests/src/CPAutoApproveRequests/Feature.xml"), Guid.Empty, true);
                SPFeatureDefinition lists = SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("012_BelvovanevdeRel/src/Features/BelvovanLists/Feature.xml"), Guid.Empty, true);
                Guid siteTask = Guid.NewGuid(), webTask = Guid.NewGuid();

                // The collection initializers add the feature's id and display name to lists the
                // data object already holds.
                RunJob("CollectionFeatures", siteTask, new xcFeatureData { TaskName = "CollectionFeatures", Features = { approve.Id.ToString() }, FeatureNames = { approve.DisplayName } }, Node("SITE", team));
                RunJob("WebsiteFeatures", webTask, new xcFeatureData { TaskName = "WebsiteFeatures", Features = { lists.Id.ToString() }, FeatureNames = { lists.DisplayName } }, Node("WEB", team, projects));

                // Activation is read through new SPSite instances, so the check sees the farm
                // after both jobs.
                Assert.NotNull(new SPSite(team.Url).Features[approve.Id]);
                Assert.NotNull(new SPSite(team.Url).OpenWeb("projects").Features[lists.Id]);
                // Each task writes exactly one detail row, in the form "Feature " plus the display
                // name plus " activated".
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
                // The Projects web is made to inherit first, so setting the level on the site
                // meets an inheriting subweb.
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
                // Record.Exception catches what the unknown level throws, so the details of both
                // tasks can still be checked below.
                Exception answer = Record.Exception(() => run(unknown, "Approve"));

                Assert.Contains("Read", new SPSite(team.Url).RootWeb.RoleAssignments.GetAssignmentByPrincipal(members).RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
                // The set task writes two details: the grant on the root web, which names the
                // group's former level, and a note that the inheriting subweb was left unchanged.
                Assert.Equal(new[] { "Team Site Members [Contribute] has been granted Read permission level", "This site inherits permissions from the parent site, no changes have been made" }, Details(set));
                // For an unknown level the detail row reports it missing, while the thrown
                // exception, unwrapped by GetBaseException, carries a shorter message.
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
                // The web is made to inherit first, so breaking inheritance below has parent roles
                // to copy.
                team.OpenWeb("projects").ResetRoleInheritance();
                PTTreeNode projects = Node("WEB", team, team.OpenWeb("projects"));
                // web reopens the Projects web through a new SPSite on each call, so each check
                // reads the state after the job just run.
                Func<SPWeb> web = () => new SPSite(team.Url).OpenWeb("projects");

                // blnBreak with blnCopy: the web stops inheriting and keeps a copy of its parent's
                // assignments.
                RunJob("PermissionsInheritance", Guid.NewGuid(), new xcPermissionsInheritanceData { TaskName = "PermissionsInheritance", blnBreak = true, blnCopy = true }, projects);
                Assert.True(web().HasUniqueRoleAssignments);
                // Member names are compared in order, the root web's against the Projects web's.
                Assert.Equal(team.RootWeb.RoleAssignments.Cast<SPRoleAssignment>().Select(a => a.Member.Name), web().RoleAssignments.Cast<SPRoleAssignment>().Select(a => a.Member.Name));

                // blnRestore alone makes the web inherit again.
                RunJob("PermissionsInheritance", Guid.NewGuid(), new xcPermissionsInheritanceData { TaskName = "PermissionsInheritance", blnRestore = true }, projects);
                Assert.False(web().HasUniqueRoleAssignments);
            }
        }

        /// <summary>
        /// A minimal view for the delete-lists controller: its members do nothing beyond holding
        /// values, Properties receives what the controller records, such as the "TaskID" read
        /// below, and resource lookups return their own key.
        /// </summary>
        private sealed class DeleteListsPage : IDeleteListsView, IAdminActionsView
        {
            public PropertyDict Properties { get; } = new PropertyDict();
            /// <summary>
            /// A fixed session id, as the page would give its own.
            /// </summary>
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
                // Lists.Add returns the new list's id, used to open it; this "Minutes" list is the
                // one deleted through the page's path.
                SPList issues = projects.Lists["Project Issues"], extra = projects.Lists[projects.Lists.Add("Minutes", "", SPListTemplateType.GenericList)];
                // The root web's list count is taken first, to show afterwards that only the
                // subweb's lists were deleted.
                int rootLists = team.RootWeb.Lists.Count;
                Guid task = Guid.NewGuid();

                // The scheduled path deletes "Project Issues", with LastMajor as its version
                // option.
                RunJob("DeleteList", task, new DeleteListsData { IncludeVersion = DeleteListsData.IncludeVersionType.LastMajor }, Node("LIST", team, projects, issues));
                // With RUNASYNC off the page's Run hands its settings and selection to the controller.
                var page = new DeleteListsPage();
                page.SelectionList.Add(Node("LIST", team, projects, extra));
                // The controller gets the page both as its view and wrapped in an
                // xcAdminActionsCtrlr.
                var controller = new xcDeleteListsController(page, new xcAdminActionsCtrlr(page));
                // SetData passes the page's options, LastMajor as in the scheduled job, before
                // PerformAction runs them on the page's selection.
                controller.SetData(false, false, "", false, DeleteListsData.IncludeVersionType.LastMajor);
                controller.PerformAction();

                SPWeb after = new SPSite(team.Url).OpenWeb("projects");
                Assert.Null(after.Lists.TryGetList("Project Issues"));
                Assert.Null(after.Lists.TryGetList("Minutes"));
                // The root web keeps all its lists: only the two subweb lists are gone.
                Assert.Equal(rootLists, new SPSite(team.Url).RootWeb.Lists.Count);
                // Each path must write exactly one xcTaskLog row: the job under its given task id,
                // the page under the TaskID the controller put in Properties.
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

                // No backup is taken before the site is deleted.
                RunJob("DeleteSite", task, new SiteDelete { DoBackup = false, BackupSecurityLvl = SiteDelete.SecurityLevel.All }, Node("SITE", personal));

                // The deleted site's id must no longer be among its web application's sites.
                Assert.DoesNotContain(personal.ID, personal.WebApplication.Sites.Cast<SPSite>().Select(s => s.ID));
                // One of the task's details names the site's URL and contains "deleted".
                Assert.Contains(Details(task), d => d.Contains(personal.Url) && d.Contains("deleted"));
            }
        }

        private Dictionary<string, object> Task(Guid task)
        {
            // The @TaskId parameter that the task queries share.
            return new Dictionary<string, object> { { "@TaskId", task } };
        }

        [Fact]
        public void GrantAccessRightsFromItsSavedJobRunsAndWritesItsTaskLog()
        {
            using (FarmRequest.To("xcTask.aspx"))
            {
                Guid farm = new SPSite(SampleFarm.Url).WebApplication.Farm.Id, task = Guid.NewGuid();
                // As xcTask.aspx?TASK=GrantAccessRights saves it: its parameters and the farm selection.
                var job = new xcJobDataContract { sJobCode = "GrantAccessRights", TaskID = task.ToString(), sUser = "SAMPLE\\spadmin", sParmXml = "<GrantAccessRights/>" };
                // One FARM node whose object id and FARMGUID are the farm's id, with all children.
                xcScheduleA.RunOperations(job, new List<PTTreeNode> { new PTTreeNode(1, farm, "FARM", "", "", 1) { FARMGUID = farm, AllChildren = true } }, false);
                // The log records the task under the type "Configure Web Application", not under
                // its job code.
                Assert.Equal("Configure Web Application", sql.Rows("SELECT TaskType FROM xcTaskLog WHERE TaskId = @TaskId", Task(task)).Rows[0][0]);
            }
        }

        /// <summary>The web app's App_GlobalResources as ASP.NET compiles it for a served page: its ConfigSettings strings.</summary>
        private static readonly Lazy<System.Reflection.Assembly> GlobalResources = new Lazy<System.Reflection.Assembly>(() =>
        {
            // The resources go in a new temp folder; Lazy builds the assembly at most once per
            // process, and every test shares it.
            string dir = Path.Combine(Path.GetTempPath(), "App_GlobalResources" + Guid.NewGuid().ToString("N")), resources = Path.Combine(dir, "Resources.ConfigSettings.resources");
            Directory.CreateDirectory(dir);
            // Each entry of ConfigSettings.resx is copied into a binary .resources file, the
            // format an assembly embeds.
            using (var writer = new System.Resources.ResourceWriter(resources))
                foreach (System.Collections.DictionaryEntry entry in new System.Resources.ResXResourceReader(SampleFarm.SourceFile("009_xcAdmin/src/App_GlobalResources/ConfigSettings.resx")))
                    writer.AddResource((string)entry.Key, entry.Value);
            var options = new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(dir, "App_GlobalResources.dll") };
            options.EmbeddedResources.Add(resources);
            // The source text is empty: the assembly holds only the embedded resources, under the
            // file name App_GlobalResources.dll.
            return new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, "").CompiledAssembly;
        });

        /// <summary>Runs call as the served app runs the action service once initialized (CheckSecurity's first call, which
        /// needs ASP.NET's compiled App_GlobalResources): the settings are in the cache and the resource assembly is loaded.</summary>
        private static void AsServedApp(Action call)
        {
            // The handler answers only assembly names beginning with App_GlobalResources and
            // returns null for others, so their resolution goes on as before.
            ResolveEventHandler resources = (o, e) => e.Name.StartsWith("App_GlobalResources") ? GlobalResources.Value : null;
            AppDomain.CurrentDomain.AssemblyResolve += resources;
            // The former IsInitialized value is kept and put back in finally, with the handler
            // removed, so a call that throws leaves neither change behind.
            bool initialized = Belvovan.SPAccessAdmin.xcSecurity.IsInitialized;
            Belvovan.SPAccessAdmin.xcSecurity.IsInitialized = true;
            try
            {
                call();
            }
            finally
            {
                Belvovan.SPAccessAdmin.xcSecurity.IsInitialized = initialized;
                AppDomain.CurrentDomain.AssemblyResolve -= resources;
            }
        }

        [Fact]
        public void ListCopiedWithTheCopyMovePagesParametersArrivesAtItsDestination()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team"), personal = new SPSite(SampleFarm.Url + "personal/alice_sample_test");
                SPList source = team.RootWeb.Lists["Announcements"];
                // As xcCopyMoveMultiple.aspx fills them for a copy of the list to Alice's site (the destination as xcBrowse returns it).
                var param = new MovingSiteParameters { Action = MovingSiteParameters.ActionTypes.CopyList, SourceObjectType = SPDeploymentObjectType.List, SourceObjectGuid = source.ID,
                    IncludeDescendants = SPIncludeDescendants.All, ImportVersion = SPUpdateVersions.Overwrite, ExportVersion = SPIncludeVersions.All, IsDestinationFarmSame = true,
                    IsDestinationRootWeb = true, DestinationSiteGuidListItems = personal.ID, FileLocation = Path.GetTempPath(), SiteOwnerLogin = "SAMPLE\\spadmin", SPUserName = "SAMPLE\\spadmin",
                    ListTemplateId = (int)source.BaseTemplate, ListName = source.Title, SourceTitle = source.Title, DestinationSiteTitle = source.Title, IsSourceRootWeb = true,
                    SourceSiteGuidListItems = team.ID, SourceSiteURL = team.Url, SourceWebURL = SiteActions.GetDestRelativeUrl(team.Url, team.ServerRelativeUrl),
                    DestionationObjectGuid = personal.ID, DestinationRelativeURL = "", DestionationSiteFullURL = personal.Url, DestionationSiteURL = personal.Url, TaskID = Guid.NewGuid(),
                    SourceFarmBelvovanURL = SampleFarm.Url + "_layouts/Belvovan/", DestionationFarmBelvovanURL = SampleFarm.Url + "_layouts/Belvovan/" };
                // The same header key as a served caller would send, taken from rAction.
                var svc = new xcAdmin.xcActionSvc { xcSoapHead = new xcAdmin.xcSoapHeader { xcHdrKy = xcStandardLib.xcActionStd.rAction() } };
                // CopyMove takes a serialized list of parameters, here holding one copy.
                AsServedApp(() => svc.CopyMove(CoreCommon.SerializeObjectToXML(new List<MovingSiteParameters> { param }, typeof(List<MovingSiteParameters>))));

                // The copied list is found by title on the personal site's root web, read afresh.
                Assert.Contains(source.Title, new SPSite(personal.Url).RootWeb.Lists.Cast<SPList>().Select(l => l.Title));
            }
        }

        /// <summary>A list alert of carol on the team site's Tasks, and the change to it as xcSPAlertMgr.aspx fills it from its grid row.</summary>
        private xcSharePointAlert CarolsTasksAlertChanged(SPWeb web)
        {
            SPList tasks = web.Lists["Tasks"];
            // Alerts.Add returns the new alert's id; it goes into alerts so Dispose deletes the
            // alert after the test.
            Guid id = web.Alerts.Add(web.EnsureUser("SAMPLE\\carol"), tasks, null, "Tasks");
            alerts.Add(id);
            // The change names the alert by its ids and carries the new title "Tasks daily", the
            // frequency Daily and the hour 7.
            return new xcSharePointAlert { sAlertId = id.ToString(), sSiteGuid = web.Site.ID.ToString(), sWebGuid = web.ID.ToString(), sListGuid = tasks.ID.ToString(),
                sAlertTitle = "Tasks", sAlertType = SPAlertType.List.ToString(), sNewAlertTitle = "Tasks daily", sFrequency = "Daily", nHour = 7 };
        }

        [Fact]
        public void ScheduledChangeOfAListAlertGivesItItsNewTitleAndFrequency()
        {
            using (FarmRequest.To("xcSPAlertMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                xcSharePointAlert change = CarolsTasksAlertChanged(team.RootWeb);
                // The job's saved XML (the alerts without their selection nodes) and the page's selection, the team site.
                RunJob("ChangeSPAlerts", Guid.NewGuid(), new List<xcSharePointAlert> { change }, SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "SITE", team.ID.ToString(), team.ID.ToString(), ""));

                // The alert is read back by id through a new SPSite, so the check sees the job's
                // changes.
                SPAlert alert = new SPSite(team.Url).RootWeb.Alerts[new Guid(change.sAlertId)];
                Assert.Equal(new object[] { "Tasks daily", SPAlertFrequency.Daily }, new object[] { alert.Title, alert.AlertFrequency });
            }
        }

        [Fact]
        public void ListAlertChangedFromThePageGetsItsNewTitleAndFrequencyAndADetailRow()
        {
            using (FarmRequest.To("xcSPAlertMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                xcSharePointAlert change = CarolsTasksAlertChanged(team.RootWeb);
                // GetAlertNode builds the alert's own node from its ids, and the change's
                // selection gets it, as the page does.
                change.selection.Add(CPSPAlerts.GetAlertNode(change, team.ID, team.RootWeb.ID, new Guid(change.sAlertId), new Guid(change.sListGuid)));
                Guid task = Guid.NewGuid();

                // The last argument is the same selection the change carries.
                CPSPAlerts.UpdateMultipleAlerts(new List<xcSharePointAlert> { change }, task.ToString(), "SAMPLE\\spadmin", false, change.selection);

                SPAlert alert = new SPSite(team.Url).RootWeb.Alerts[new Guid(change.sAlertId)];
                Assert.Equal(new object[] { "Tasks daily", SPAlertFrequency.Daily }, new object[] { alert.Title, alert.AlertFrequency });
                // The update writes at least one detail row under the task.
                Assert.NotEqual(0, Convert.ToInt32(sql.Rows("SELECT COUNT(*) FROM xcTaskDetail WHERE TaskId = @TaskId", Task(task)).Rows[0][0]));
            }
        }

        [Fact]
        public void AlertChangedWithoutASelectionIsChangedOnTheNodeBuiltForIt()
        {
            using (FarmRequest.To("xcSPAlertMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                xcSharePointAlert change = CarolsTasksAlertChanged(team.RootWeb);
                // With no selection the update has to build the alert's node itself.
                change.selection = null;

                CPSPAlerts.UpdateMultipleAlerts(new List<xcSharePointAlert> { change }, Guid.NewGuid().ToString(), "SAMPLE\\spadmin", false, null);

                // The new title shows the alert was found and changed without a selection.
                Assert.Equal("Tasks daily", new SPSite(team.Url).RootWeb.Alerts[new Guid(change.sAlertId)].Title);
            }
        }

        /// <summary>A list name filter with a bracket is matched as the text it is.</summary>
        [Fact]
        public void WorkflowAnalysisReportFindsTheListByANameWithABracket()
        {
            using (FarmRequest.To("xcReport.aspx"))
            {
                SPSite site = new SPSite(SampleFarm.Url);
                // The auto-approve feature is added to the farm and activated on the root site,
                // which makes its workflow template available below.
                site.Features.Add(SPFarm.Local.FeatureDefinitions.Add(SampleFarm.SourceFile("036_CPAutoApproveRequests/src/CPAutoApproveRequests/Feature.xml"), Guid.Empty, false).Id);
                SPWeb web = site.RootWeb;
                SPList requests = web.Lists["Site Creation Requests"];
                // The list's title gets a bracket, which the filter below must match.
                requests.Title = "Requests (sites)";
                // The list gets an association of the CPAutoApproveRequests template, with the
                // Tasks and Workflow History lists as its task and history lists.
                requests.WorkflowAssociations.Add(SPWorkflowAssociation.CreateListAssociation(
                    web.WorkflowTemplates.GetTemplateByName("CPAutoApproveRequests", CultureInfo.InvariantCulture), "Auto approve", web.Lists["Tasks"], web.Lists["Workflow History"]));
                var node = new PTTreeNode(1, site.ID, "SITE", web.Title, site.Url, 1) { FARMGUID = site.WebApplication.Farm.Id, WAPGUID = site.WebApplication.Id, SITEGUID = site.ID };

                // The fifth argument, "(sites", is the list name filter with an unmatched opening
                // bracket; the report must treat it as plain text and still find the renamed list.
                DataSet ds = new ReportManager(new List<PTTreeNode> { node }, false, Guid.NewGuid().ToString(), "SAMPLE\\spadmin").GetWorkflowAnalysis(0, 0, "", "All", "(sites", "", false, "", "", false, "", "", false, "");

                // Exactly one row, holding the association's name.
                Assert.Equal(new object[] { "Auto approve" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["LISTWFNAME"]));
            }
        }

        [Fact]
        public void DeletedAlertIsLoggedAsDoneAndAnAlertOfAMissingSiteAsAnError()
        {
            using (FarmRequest.To("xcSPAlertMgr.aspx"))
            {
                xcSharePointAlert alert = CarolsTasksAlertChanged(new SPSite(SampleFarm.Url + "sites/team").RootWeb);
                Guid task = Guid.NewGuid();
                // One admin connection for the TASKLOG rows, shared by both calls.
                Belvovan.Lib.WebDataManager db = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("TASKLOG");

                // An empty result means the alert was deleted.
                Assert.Equal("", DeleteSPAlertOperation.delSPAlertOp(alert, task.ToString(), db));
                // The alert is gone, so it comes out of alerts and Dispose will not delete it
                // again.
                alerts.Remove(new Guid(alert.sAlertId));
                // A random site id names no site, so the second call must return an error message.
                alert.sSiteGuid = Guid.NewGuid().ToString();
                Assert.NotEqual("", DeleteSPAlertOperation.delSPAlertOp(alert, task.ToString(), db));
                // Sorted by IsError, the task's rows are one success (0) and one error (1).
                Assert.Equal(new[] { 0, 1 }, sql.Rows("SELECT IsError FROM xcTaskDetail WHERE TaskId = @TaskId ORDER BY IsError", Task(task)).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
            }
        }

        [Fact]
        public void AddUserJobWithAClassicLoginGivesTheUserReadOnTheWeb()
        {
            using (FarmRequest.To("xcUserMgr.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPWeb projects = team.OpenWeb("projects");
                // As xcUserMgr.aspx's controller saves the job: bob picked, Read chosen (replicate on: AddUser hides its box), the Projects web selected.
                var data = new UsrMgrData { TaskName = "AddUser", sPermission = Belvovan.CommonCore.xcAdminResources.Read, blnFullScope = true, blnReplicate = true };
                data.usersfrom.Add("SAMPLE\\bob");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\bob" });
                // The roles are set from the level name as given; the name is lower-cased only
                // after, as the saved job holds it.
                CPUserMgr.SetRolesByPermission(data);
                data.sPermission = data.sPermission.ToLower();
                // A WEB node for the Projects web, whose object and web ids are both the web's.
                RunJob("AddUser", Guid.NewGuid(), data, SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "WEB", projects.ID.ToString(), team.ID.ToString(), projects.ID.ToString()));

                // Single finds the added user's own assignment by login, so it fails if there is
                // none or more than one.
                SPRoleAssignment bob = new SPSite(team.Url).OpenWeb("projects").RoleAssignments.Cast<SPRoleAssignment>().Single(r => r.Member.LoginName == "SAMPLE\\bob");
                Assert.Contains("Read", bob.RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
            }
        }

        /// <summary>The copy parameters that xcMove builds for a web (a root web: its site collection) and a destination of the
        /// type xcBrowse gives (SITE: a new web under the site at destinationSiteUrl; WAP: a site collection), the package in a
        /// folder of the test's own under the name CopyMove gives it.</summary>
        private static SiteActions.MovingSiteParameters CopyOf(SPWeb source, string destinationType, string destinationSiteUrl, string destinationUrl)
        {
            // Each copy gets a new folder under the temp path, used both for the package and for
            // the backup file.
            string folder = Path.Combine(Path.GetTempPath(), "copy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A root web is copied as its whole site collection: type Site with the site's id; any
            // other web as type Web with its own id.
            SPDeploymentObjectType type = source.IsRootWeb ? SPDeploymentObjectType.Site : SPDeploymentObjectType.Web;
            // DestinationRelativeURL is the last segment of destinationUrl, so
            // ".../sites/teamcopy" gives "teamcopy"; SourceWebTemplate joins template and
            // configuration with '#', as "STS#0".
            return new SiteActions.MovingSiteParameters
            {
                Action = SiteActions.MovingSiteParameters.ActionTypes.CopySite, TaskID = Guid.NewGuid(), IsDestinationFarmSame = true, SourceObjectType = type,
                SourceObjectGuid = source.IsRootWeb ? source.Site.ID : source.ID, SourceTitle = source.Title, SourceSiteURL = source.Url, SourceServerRelativeUrl = source.ServerRelativeUrl,
                SourceSiteLCID = source.Language, SourceWebTemplate = source.WebTemplate + "#" + source.Configuration, IncludeDescendants = SPIncludeDescendants.All, ExportVersion = SPIncludeVersions.All,
                ImportVersion = SPUpdateVersions.Overwrite, SiteOwnerLogin = "SAMPLE\\alice", ADDestinationUserName = "SAMPLE\\alice", SPDestinationUserName = "SAMPLE\\alice",
                DestionationObjectType = destinationType, DestionationSiteURL = destinationSiteUrl, DestionationSiteFullURL = destinationUrl,
                DestinationRelativeURL = destinationUrl.Substring(destinationUrl.LastIndexOf('/') + 1), DestinationContentDBName = "WSS_Content_ControlPoint",
                SourceFarmBelvovanURL = SampleFarm.Url + "_layouts/Belvovan/", DestionationFarmBelvovanURL = SampleFarm.Url + "_layouts/Belvovan/",
                FileLocation = folder, DestinationBackupFileLocation = folder, FileName = SiteActions.CreateFileName(type, source.Title)
            };
        }

        private static string Xml(SiteActions.MovingSiteParameters parameters)
        {
            // The copy steps below take their parameters as this XML text.
            return CoreCommon.SerializeObjectToXML(parameters, typeof(SiteActions.MovingSiteParameters));
        }

        private int TaskDetails(Guid task)
        {
            // The number of xcTaskDetail rows under the task.
            return Convert.ToInt32(sql.Rows("SELECT COUNT(*) FROM xcTaskDetail WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]);
        }

        [Fact]
        public void AnExportedWebIsImportedAsANewWebWithItsListsAndItems()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                // As the action service's CopyMoveSite: export under the product's name, create the web, import the package into it.
                string copy = Xml(CopyOf(team.OpenWeb("projects"), "SITE", team.Url, team.Url + "/projectscopy"));
                // ExportObject takes the parameters as an object, the other steps as XML; the
                // export writes the package before CreateSite makes the web and ImportSite imports
                // into it.
                new SiteActions().ExportObject(CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(copy), null, null);
                SiteActions.CreateSite(copy);
                new SiteActions().ImportSite(copy);

                // The first item of the copied list keeps its title.
                Assert.Equal("Vendor contract late", team.OpenWeb("projectscopy").Lists["Project Issues"].Items[0]["Title"]);
            }
        }

        [Fact]
        public void TheScheduledSetColumnMetadataJobSetsATextColumnOnTheItemsOfASubwebsListAndWritesItsTaskLog()
        {
            using (FarmRequest.To("xcSetColumnMetadata.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPWeb projects = team.OpenWeb("projects");
                SPList issues = projects.Lists["Project Issues"];
                // A LIST node for the subweb's issues list, with its site and web ids.
                PTTreeNode list = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "LIST", issues.ID.ToString(), team.ID.ToString(), projects.ID.ToString());
                Guid task = Guid.NewGuid();
                // The selection goes in sJobScopeXml, serialized by xcSchedule's own
                // SerializeSelection, and the parameters set the Title column to a fixed text with
                // Overwrite on.
                var job = new xcJobDataContract { sJobCode = "SetColumnMetadata", sJobType = "Action", sUser = "SAMPLE\\spadmin", TaskID = task.ToString(),
                    sJobScopeXml = xcAdmin.Logic.xcSchedule.SerializeSelection(new List<PTTreeNode> { list }),
                    sParmXml = CoreCommon.SerializeObjectToXML(new SetMetadataDataHolder { IsString = true, StringVal = "Office moved", FieldName = "Title", Overwrite = true }, typeof(SetMetadataDataHolder)) };

                // ProcessJob reads the job's scope and parameters from their XML and runs it.
                xcAdmin.Logic.xcSchedule.ProcessJob(job, true);

                // The list's first item now holds the new text.
                Assert.Equal("Office moved", issues.Items[0]["Title"]);
                // Exactly one log row is written for the job.
                Assert.Equal(1, sql.Rows("SELECT COUNT(*) FROM xcTaskLog WHERE TaskId = @TaskId", new Dictionary<string, object> { { "@TaskId", task } }).Rows[0][0]);
                Assert.NotEqual(0, TaskDetails(task));
            }
        }

        [Fact]
        public void TheTeamSiteCollectionCopiedToANewUrlInAChosenContentDatabaseHasItsWebsAndLists()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                // A WAP destination: a new site collection at sites/teamcopy, in the content
                // database that CopyOf names.
                string copy = Xml(CopyOf(team.RootWeb, "WAP", SampleFarm.Url, SampleFarm.Url + "sites/teamcopy"));
                new SiteActions().ExportObject(CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(copy), null, null);
                SiteActions.CreateSite(copy);
                new SiteActions().ImportSite(copy);

                SPSite teamCopy = new SPSite(SampleFarm.Url + "sites/teamcopy");
                // The copy lives at its new server-relative URL.
                Assert.Equal("/sites/teamcopy", teamCopy.ServerRelativeUrl);
                // The copy is in the content database the parameters chose.
                Assert.Equal("WSS_Content_ControlPoint", teamCopy.ContentDatabase.Name);
                Assert.Equal("Vendor contract late", teamCopy.OpenWeb("projects").Lists["Project Issues"].Items[0]["Title"]);
                // The root web's Announcements list arrives with its one item.
                Assert.Equal(1, teamCopy.RootWeb.Lists["Announcements"].ItemCount);
            }
        }

        [Fact]
        public void ASiteCollectionBackedUpIsRestoredInTheChosenContentDatabaseWithItsContent()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                // As the action service's CopySiteAnotherContent with backup and restore: back up, delete, restore into the database.
                SiteActions.MovingSiteParameters move = CopyOf(team.RootWeb, "WAP", team.Url, team.Url);
                // The same parameters, now a move to another content database of a site onto its
                // own URL.
                move.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB;
                // The chained assignment sets both backup-and-restore and overwrite to true.
                move.UseBackupRestore = move.DestinationOverwrite = true;
                move.DestinationContentDBName = "WSS_Content_ControlPoint2";
                // The order matters: the backup is taken first, then the site is deleted at its
                // URL, then the backup is restored there into the content database the parameters
                // name.
                SiteActions.BackupSite(Xml(move), true);
                SiteActions.DeleteDestinationSite(Xml(move));
                SiteActions.RestoreSiteCollection(Xml(move));

                SPSite restored = new SPSite(team.Url);
                // After the restore the site lives in the second content database.
                Assert.Equal("WSS_Content_ControlPoint2", restored.ContentDatabase.Name);
                // The subweb's list item survives the backup and restore.
                Assert.Equal("Vendor contract late", restored.OpenWeb("projects").Lists["Project Issues"].Items[0]["Title"]);
                Assert.Equal(1, restored.RootWeb.Lists["Announcements"].ItemCount);
            }
        }

        [Fact]
        public void TheTeamSiteCollectionMovedToAnotherContentDatabaseIsListedThereOnly()
        {
            using (FarmRequest.To("xcActionSvc.asmx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SiteActions.MovingSiteParameters move = CopyOf(team.RootWeb, "WAP", team.Url, team.Url);
                move.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB;
                // Both databases are named: the site moves from the first to the second.
                move.SourceContentDBName = "WSS_Content_ControlPoint";
                move.DestinationContentDBName = "WSS_Content_ControlPoint2";
                // As the action service's CopySiteAnotherContent without backup and restore.
                SiteActions.SetTaskInfo(Xml(move), move.SiteOwnerLogin);
                // SetTaskInfo writes the task first; MoveToAnotherContentDB's result is then
                // written as its detail.
                SiteActions.SetTaskDetail(SiteActions.MoveToAnotherContentDB(Xml(move)));

                // Each content database's sites, keyed by database name.
                Dictionary<string, SPSite[]> sites = team.WebApplication.ContentDatabases.ToDictionary(d => d.Name, d => d.Sites.ToArray());
                Assert.Contains(team.ID, sites["WSS_Content_ControlPoint2"].Select(s => s.ID));
                Assert.DoesNotContain(team.ID, sites["WSS_Content_ControlPoint"].Select(s => s.ID));
                // The move writes at least one detail row under the task.
                Assert.NotEqual(0, TaskDetails(move.TaskID));
            }
        }

        [Fact]
        public void ProvisionedRequestWhoseJobsAreRetiredEndsInTheCompletedFolder()
        {
            // A fresh key, so the request found below is this test's.
            string key = Guid.NewGuid().ToString();
            // A request whose site was made and whose jobs (none left) are retired, waiting in the list's root.
            SPWeb config = new SPSite(SampleFarm.Url).RootWeb;
            // The request is added straight to the root of the Site Creation Requests list on the
            // root web.
            SPListItem request = config.Lists["Site Creation Requests"].AddItem();
            request["Title"] = "HR site";
            request["CPUniqueKey"] = key;
            // The status says the site was already made, so only the request's filing is left to
            // do.
            request["RequestStatus"] = "Instantiation";
            request.Update();
            // Processing runs inside a request to the action service page.
            using (FarmRequest.To("xcActionSvc.asmx"))
                Belvovan.AdminBridge.Logic.Operations.CPProvisioning.ProcessProvisioningRequests();
            // As the requests page lists them, by folder.
            Assert.Equal(new[] { "Completed" }, ProvisionActions.GetRequestsFoldersDataTable().Rows.Cast<DataRow>().Skip(1).Select(r => r["Title"]));
            // Exactly one request is listed in the Completed folder.
            DataRow done = Assert.Single(ProvisionActions.GetRequestsDataTable("Completed").Rows.Cast<DataRow>());
            // The completed request carries this test's key and the status "Completed".
            Assert.Equal(new object[] { key, "Completed" }, new[] { done["CPUniqueKey"], done["RequestStatus"] });
        }

        [Fact]
        public void ASiteCollectionRequestIsRegisteredListedAndProvisionedOnceApproved()
        {
            using (FarmRequest.To("CPSiteProvisioning.aspx"))
            {
                // A template "Team" is saved with the id 0 and the web template STS#0.
                ProvisionActions.UpdateProvisionTemplate(0, "Team", "", "Team site", "STS#0", "SC15", null, null);
                // The first template row's id is the one the request names.
                string templateId = ProvisionActions.GetProvisionTemplates().Rows[0]["xcProvisionTemplateId"].ToString();
                // The request names the site's title, description, URL, type "SC" and the template
                // id, with the same account as requester and owner.
                var result = Belvovan.AdminBridge.Logic.Operations.CPProvisioning.MakeProvisioningRequest("Probe site", "desc", SampleFarm.Url + "sites/probe", "SC", templateId,
                    "SAMPLE\\alice", "alice@sample.test", "", "SAMPLE\\alice", "alice@sample.test");
                // The success text begins with a fixed message.
                Assert.StartsWith("Your provisioning request was successfully placed.", result.success);
                // The new request is found among incomplete requests by its site name.
                DataRow request = Belvovan.AdminBridge.Logic.Operations.CPProvisioning.ReadProvisionRequests("Incomplete").Rows.Cast<DataRow>().Single(r => r["SiteName"] as string == "Probe site");
                // A request of type "SC" is listed as a site collection and waits as pending.
                Assert.Equal(new object[] { "Site Collection", "Pending" }, new[] { request["RequestType"], request["RequestStatus"] });

                // The request is approved by its item id before it is processed.
                ProvisionActions.UpdateItemStatus((int)request["ID"], ProvisionStatus.Approved);
                Belvovan.AdminBridge.Logic.Operations.CPProvisioning.ProcessProvisioningRequests();

                // Once approved and processed, the site exists at its requested URL.
                Assert.True(SPSite.Exists(new Uri(SampleFarm.Url + "sites/probe")));
                // Afterwards the request's status is "Instantiation".
                Assert.Equal("Instantiation", new SPSite(SampleFarm.Url).RootWeb.Lists["Site Creation Requests"].GetItemById((int)request["ID"])["RequestStatus"]);
            }
        }

        [Fact]
        public void ValidatingAListItemCopyFromASubwebGivesItsMessages()
        {
            using (FarmRequest.To("xcListItemCopy.aspx"))
            {
                // Validation runs as the administrator, set on the context.
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\spadmin"), new string[0]);
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPWeb projects = team.OpenWeb("projects");
                // As xcListItemCopy.aspx fills it for a list of a subweb: the web's id as the source, no items picked.
                var param = new MovingSiteParameters { Action = MovingSiteParameters.ActionTypes.CopyListItem, DestionationSiteFullURL = team.Url, DestionationSiteURL = team.Url,
                    DestionationObjectType = "WEB", FileLocation = Path.GetTempPath(), IsSourceRootWeb = false, SourceSiteGuidListItems = projects.ID, SourceSiteURL = projects.Url,
                    ListItems = new SiteActions.xcListItems[0] };

                // Validate returns its messages, and they must include the one asking to select at
                // least one item.
                Assert.Contains(Belvovan.CommonCore.xcAdminResources.UmustSelectatLeastOneItem, param.Validate());
            }
        }

        [Fact]
        public void LinkingMembersToAMasterGroupThatIsNotFoundFails()
        {
            using (FarmRequest.To("xcManageLinkGroups.aspx"))
            {
                // The page's button and update panel, and a master whose management id was never found (-1).
                var page = new xcAdmin.xcManageLinkGroups();
                // The page's private instance fields are set by reflection, as the page's markup
                // would fill them.
                System.Reflection.BindingFlags own = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // The button gets the page as its Page.
                typeof(xcAdmin.xcManageLinkGroups).GetField("btnSelect", own).SetValue(page, new Belvovan.Lib.xcButton { Page = page });
                System.Reflection.FieldInfo updUp = typeof(xcAdmin.xcManageLinkGroups).GetField("updUp", own);
                // The update panel is made from the field's declared type, and its UpdateMode is
                // set by parsing "Conditional" as that property's own enum type.
                object panel = Activator.CreateInstance(updUp.FieldType);
                System.Reflection.PropertyInfo mode = updUp.FieldType.GetProperty("UpdateMode");
                mode.SetValue(panel, Enum.Parse(mode.PropertyType, "Conditional"));
                ((System.Web.UI.Control)panel).Page = page;
                updUp.SetValue(page, panel);
                // One master group whose management id is "-1", with a single empty node as its
                // selection.
                typeof(xcAdmin.xcManageLinkGroups).GetProperty("MasterMemberGroups", own).SetValue(page, new List<xcAdmin.LinkedMasterMemberGroups>
                    { new xcAdmin.LinkedMasterMemberGroups("1", "-1", new GroupData { AssocName = "Team" }, new List<PTTreeNode> { new PTTreeNode() }) });

                // Invoke writes the method's out or ref string argument back into args[0].
                object[] args = { "" };
                // Linking fails and returns false.
                Assert.False((bool)typeof(xcAdmin.xcManageLinkGroups).GetMethod("CreateLinkedMembers", own).Invoke(page, args));
                // The message written back begins with the resource text for a failed adoption.
                Assert.StartsWith(Belvovan.CommonCore.xcAdminResources.GrpMgr_FailedAdoptDependant, (string)args[0]);
            }
        }

        [Fact]
        public void APermissionsBackupDeletedFromTheBackupsPageIsNoLongerListed()
        {
            using (FarmRequest.To("xcBackupRestore.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                var site = new List<PTTreeNode> { new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 1) { FARMGUID = team.WebApplication.Farm.Id, WAPGUID = team.WebApplication.Id, SITEGUID = team.ID } };
                // A backup of the team site is taken first, so the page has one to delete.
                new ActionManager().BackupPermission(Guid.NewGuid().ToString(), "SAMPLE\\spadmin", site);
                // backups queries the list afresh on each call, from a day earlier on.
                Func<IEnumerable<string>> backups = () => PermissionsCommon.GetBackupData(DateTime.Today.AddDays(-1), DateTime.MaxValue, false, site).Cast<DataRowView>().Select(b => b["BackupId"].ToString());
                // The first listed backup is the one deleted.
                string id = backups().First();

                // As the page's delete button calls it, with the backup's id only.
                Assert.Equal("", PermissionsCommon.DeleteBackup(id));
                // The deleted id is absent when the list is read again.
                Assert.DoesNotContain(id, backups());
            }
        }

        [Fact]
        public void AnAnomalousActivityDayWrittenMonthFirstIsReadBackUnderADayFirstCulture()
        {
            // The thread's culture is saved and put back in finally, so the culture change cannot
            // reach other tests.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // fr-FR reads dates day first.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                // Every setup row asks for an action at a limit of 3; the day is written as the detection writes it.
                var setup = Enumerable.Range(0, 18).Select(i => new AADSetupClass { Segma = 3, ActionRequired = 1 }).ToList();
                // The day is past the twelfth, so read day first its month-first text would not be
                // a valid date.
                string day = new DateTime(2024, 3, 15).ToString("M/d/yyyy");

                // The audit record is built from a count of 50 and the day's text for a user's
                // cached data.
                AADAuditClass audit = AnomalousActivityActions.DetermineAuditRecord(50, day, new AADCacheDataClass { login = "SAMPLE\\carol" }, setup, false, 1);

                // EventTime must be the same day, read month first.
                Assert.Equal(new DateTime(2024, 3, 15), audit.EventTime);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AGroupAddThatIsRefusedKeepsTheUsersDirectRoleThatTheGroupAlsoGives()
        {
            using (FarmRequest.To("xcUserMgr.aspx"))
            {
                // Carol, given Full Control of the team web but no say over the owners group, is refused as she asks to join it:
                // her direct Full Control (the owners' role) stays.
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("SAMPLE\\carol"), new string[0]);
                // The team site's owners group is the one joined.
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPGroup owners = team.RootWeb.SiteGroups["Team Site Owners"];
                // The user gets a direct Full Control assignment on the root web before asking to
                // join the owners group.
                var direct = new SPRoleAssignment(team.RootWeb.SiteUsers["SAMPLE\\carol"]);
                direct.RoleDefinitionBindings.Add(team.RootWeb.RoleDefinitions["Full Control"]);
                team.RootWeb.RoleAssignments.Add(direct);
                // bRemoveDirectPerms is on, so a successful join would also remove the direct
                // assignment.
                var data = new UsrMgrData { selection = new List<PTTreeNode> { Node("SITE", team) }, TaskName = "AddUser2Group", bRemoveDirectPerms = true };
                data.groups[team.RootWeb.ID] = new List<int> { owners.ID };
                data.webguids.Add(team.RootWeb.ID);
                data.usersfrom.Add("SAMPLE\\carol");
                data.usersto.Add(new CPUserEntity { Login = "SAMPLE\\carol" });

                // The task runs as the same user who asks to join.
                CPUserMgr.RunSync(false, "AddUser2Group", Guid.NewGuid().ToString(), team.ID.ToString(), "SITE", "SAMPLE\\carol", data);

                SPWeb web = new SPSite(team.Url).RootWeb;
                // The refused add leaves the group without the user.
                Assert.DoesNotContain("SAMPLE\\carol", web.SiteGroups["Team Site Owners"].Users.Cast<SPUser>().Select(u => u.LoginName));
                // The direct assignment still holds Full Control.
                Assert.Contains("Full Control", web.RoleAssignments.GetAssignmentByPrincipal(web.SiteUsers["SAMPLE\\carol"]).RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
            }
        }

        [Fact]
        public void AListsTaxonomyColumnKeepsItsTermSetAmongAllColumnsAndItsTypesAreFoundByAFilterWithCapitals()
        {
            using (FarmRequest.To("xcManagedMetadata.aspx"))
            {
                SPSite team = new SPSite(SampleFarm.Url + "sites/team");
                SPList tasks = team.RootWeb.Lists["Tasks"];
                // A taxonomy column on Tasks with a new term set id.
                var colour = new Microsoft.SharePoint.Taxonomy.TaxonomyField(tasks.Fields, "Colour") { TermSetId = Guid.NewGuid() };
                tasks.Fields.Add(colour);
                PTTreeNode list = SelectionCommonA.GetSelectionNodeMF(team.WebApplication.Farm.Id.ToString(), "LIST", tasks.ID.ToString(), team.ID.ToString(), team.RootWeb.ID.ToString());

                // As the managed metadata page asks for a single list's columns: the metadata ones and those of the chosen type.
                var columns = Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.GetListColumns(list, new List<TypeField> { TypeField.METADATA, TypeField.ALL }, false);

                // The taxonomy column is reported as a metadata column.
                Assert.Equal(TypeField.METADATA, columns["Colour"].TypeField);
                // The column keeps its own term set id.
                Assert.Equal(colour.TermSetId, columns["Colour"].TermSetId);
                // The type filter "Item" finds exactly the list's Item type.
                Assert.Equal(new[] { "Item" }, Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.getListTypes(list, "Item").Keys);
            }
        }

        [Fact]
        public void AListItemNodeResolvesToItsItem()
        {
            // No request is opened here: the lookup needs only the farm.
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            SPList tasks = team.RootWeb.Lists["Tasks"];

            // The arguments are the type, web id, site id, list id, item id "1", null, true and
            // the farm id; the result is cast to IxcCPListItem.
            var item = Belvovan.SPAccessAdmin.SPAccessA.getCPObjectByTypeGuid("LISTITEM", team.RootWeb.ID.ToString(), team.ID.ToString(), tasks.ID.ToString(), "1", null, true, team.WebApplication.Farm.Id.ToString()) as Belvovan.SPObjects.IxcCPListItem;

            // Item 1 of Tasks has the title "Plan offsite".
            Assert.Equal("Plan offsite", item.Title);
        }
    }
}
