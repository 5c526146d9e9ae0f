using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using cpReportLibrary;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using galsaRio.Logic;
using galsaRio.Search;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using quaveRex.Logic.CommonProcessing;
using SqlServer;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// The statements of SQL_Reports.xml and SQL_Search.xml over what discovery writes: the admin database made by
    /// the installer's SQL step on the SQL Server stand-in (in this process, free port, own data folder), the sample
    /// farm's team site written by DiscoveryService's own data access (mirror tables, then their copy statements),
    /// read back through the report manager and the search as the pages call them; the farm's databases on the same
    /// server. The search runs after a full discovery by DiscoveryService itself.
    /// </summary>
    public class ReportStatementTests : IDisposable
    {
        /// <summary>The strings of an App_GlobalResources .resx, which ASP.NET compiles for a served page.</summary>
        private sealed class ResxResources : System.Resources.ResourceManager
        {
            private readonly System.Resources.ResXResourceSet set;
            public ResxResources(string file) { set = new System.Resources.ResXResourceSet(file); }
            public override string GetString(string name, System.Globalization.CultureInfo culture) { return set.GetString(name); }
        }

        private readonly string dir = Path.Combine(Path.GetTempPath(), "ReportStatementTests" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly TdsServer server;
        private readonly SPSite team;

        public ReportStatementTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            foreach (string file in new[] { "ControlPointInstall.exe.config", "sql/script_xcadmin.sql" })
                File.Copy(SampleFarm.SourceFile("033_CodePlex/" + file), Path.Combine(dir, Path.GetFileName(file)));
            Directory.SetCurrentDirectory(dir);
            // The sample farm's login: the farm keeps its own databases on this server too.
            server = new TdsServer(new Engine(Path.Combine(dir, "data"), new Dictionary<string, string> { { "sa", "Belvovan1" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            server.Start();
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", "127.0.0.1," + server.Port);
            SampleFarm.Load();
            team = new SPSite(SampleFarm.Url + "sites/team");
            Assert.True(ProgramRun.Main("ControlPointInstall", "CodePlex.SharePointInstaller.Program",
                "runsqlscript", "script_xcadmin.sql", "127.0.0.1," + server.Port, "nothosted", "true", "sa", "Belvovan1").ExitCode > 0);
            Discover();
            // The reports' column sets (App_Data/Columns.xml).
            Directory.SetCurrentDirectory(SampleFarm.SourceFile("009_xcAdmin/src"));
        }

        public void Dispose()
        {
            UseAdminDatabase(null);
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", null);
            server.Stop();
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        /// <summary>The reporting user: the one this process runs as (no web request).</summary>
        private static string Me
        {
            get { return SPAccessC.GetUserName(); }
        }

        private string Conn
        {
            get { return "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=xcAdmin;User ID=sa;Password=Belvovan1"; }
        }

        /// <summary>What a discovery run writes for the team site and its subweb, with the reporting user's admin access.
        /// The farm is the one the product knows for this process (its first farm; later tests load the sample afresh).</summary>
        private void Discover()
        {
            Guid farm = SPAccessC.GetFarmId(), task = Guid.NewGuid();
            using (var dao = new DataAccessObject(Conn))
            {
                dao.ExecuteSql(SqlStatements.INSERT_DAY);
                int day = dao.GetMaxDay();
                var webs = team.AllWebs.Cast<SPWeb>().ToList();
                dao.InsertxcTopHierarchyMirror(webs.Select(w => new xcTopHierarchy_MIRROR
                {
                    TASKID = task, FARMGUID = farm, WAPGUID = team.WebApplication.Id, WAP = team.WebApplication.Name,
                    SITEGUID = team.ID, SITE = team.RootWeb.Title, SITEURL = team.ServerRelativeUrl, WEBGUID = w.ID, WEB = w.Title,
                    WEBURL = w.ServerRelativeUrl, IsSite = w.IsRootWeb ? 1 : 0, ISSECURITYUNIQUE = w.HasUniqueRoleAssignments ? 1 : 0,
                    Template = w.WebTemplate, INSERTED = DateTime.Now, Created = w.Created, LastModified = w.LastItemModifiedDate,
                    CONTENTDB = team.ContentDatabase.Name, SLEVEL = w.IsRootWeb ? 2 : 3
                }).ToList());
                dao.InsertxcTopHierarchyNew(task, farm);
                dao.InsertxcSiteInfoMirror(new List<xcSiteInfo> { new xcSiteInfo { FarmGuid = farm, SiteGuid = team.ID, SiteCount = webs.Count,
                    Owner = team.Owner.LoginName, Size = 12.5m, Hits = 7, Users = 2, DayId = day, isANL = 1, Inserted = DateTime.Now, TaskId = task } });
                dao.SegmentedInsert(new DeltaTableParameters { FarmId = farm, TaskId = task }, "XCSITEINFO");
                dao.ExecuteSql(string.Format(CPCACommon.SqlStatements.CREATE_CP_USER, Me.ToLower()));
                int user = Convert.ToInt32(dao.GetDataTable("SELECT UserId FROM xcUser", new Dictionary<string, object>()).Rows[0][0]);
                dao.InsertAdminAccessMirrorBatch(webs.Select(w => new xcAdminAccessMirrorData { UserId = user, FarmGuid = farm, SiteGuid = team.ID,
                    WebGuid = w.ID, IsAdmin = 1, IsSiteAdmin = 1, IsReader = 1, TaskId = task }).ToList());
                dao.ExecuteSql(SqlStatements.DSC_INSERT_XCADMINACCESS, new Dictionary<string, object> { { "@FARMGUID", farm }, { "@TASKID", task } });
            }
        }

        /// <summary>The admin connection as the report code reads it: from the settings table while a request context
        /// is up (the traverse makes one on the configuration site), else the config's xcAdminConnectionString. The
        /// cache comes first: touching it sets up System.Web's configuration, which the connection string must go into.
        /// With null both go again.</summary>
        private static void UseAdminDatabase(string conn)
        {
            if (conn == null)
                HttpRuntime.Cache.Remove("ControlPointSettings");
            else
                HttpRuntime.Cache.Insert("ControlPointSettings", new Dictionary<string, string> { { "xcAdminConnectionString", conn } });
            ConnectionStringSettingsCollection settings = ConfigurationManager.ConnectionStrings;
            typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings.Remove("xcAdminConnectionString");
            if (conn != null)
                settings.Add(new ConnectionStringSettings("xcAdminConnectionString", conn));
        }

        /// <summary>Runs report with the reports' resources, which a served page has compiled (App_GlobalResources).</summary>
        private static DataSet WithReportResources(Func<DataSet> report)
        {
            FieldInfo resources = typeof(galsaRio.Logic.Traverse).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
            resources.SetValue(null, new ResxResources(SampleFarm.SourceFile("009_xcAdmin/src/App_GlobalResources/Reports.resx")));
            try
            {
                return report();
            }
            finally
            {
                resources.SetValue(null, null);
            }
        }

        /// <summary>One full discovery by DiscoveryService under mono-service (its queue made due as DiscoverySetup's Run Now
        /// does), on a copy of the sample farm whose discovery timer job is disabled, where user is the application pool
        /// account and stands in for Alice (the team site's administrator).</summary>
        private void RunDiscovery(string user)
        {
            foreach (string file in new[] { "DiscoveryService.exe", "DiscoveryService.exe.config", "xcAdmin.dll", "Microsoft.SharePoint.dll", "System.Management.Automation.dll", "System.Management.Automation.Pipeline.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            File.WriteAllText(Path.Combine(dir, "DiscoveryService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryService.xml"))
                .Replace("Data Source=127.0.0.1;", "Data Source=127.0.0.1," + server.Port + ";").Replace("<TimeCheckCycle>300</TimeCheckCycle>", "<TimeCheckCycle>5</TimeCheckCycle>"));
            File.WriteAllText(Path.Combine(dir, "farm.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleFarm.xml"))
                .Replace("DatabaseServer=\"127.0.0.1,1433\"", "DatabaseServer=\"127.0.0.1," + server.Port + "\"").Replace("SAMPLE\\alice", user).Replace("CurrentUser=\"SAMPLE\\spadmin\"", "CurrentUser=\"" + user + "\"")
                .Replace("IisPath=\"iis/ControlPoint\">", "IisPath=\"iis/ControlPoint\"><JobDefinition Name=\"BelvovanFullDiscovery\" IsDisabled=\"true\" />"));
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "service.lock") + " -d:" + dir + " " + Path.Combine(dir, "DiscoveryService.exe")) { UseShellExecute = false };
            start.EnvironmentVariables["SPFARM_FILE"] = Path.Combine(dir, "farm.xml");
            Process service = Process.Start(start);
            using (var dao = new DataAccessObject(Conn))
            {
                for (int i = 0; i < 120 && dao.CheckForRecords("SELECT COUNT(*) FROM xcDiscoveryQueue") < 7; i++)
                    Thread.Sleep(500);
                dao.ExecuteSql("Update xcdiscoveryQueue set QueueDateTime = CONVERT(datetime,GETDATE(),120)");
            }
            Assert.True(service.WaitForExit(120000));
        }

        [Fact]
        public void LargestSiteCollectionsReportGivesTheDiscoveredSiteWithItsSizeAndHits()
        {
            string today = DateTime.Today.ToShortDateString();
            UseAdminDatabase(Conn);
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", Me)
                .GetSiteCollLargestStorage("FARM", SPAccessC.GetFarmId().ToString(), today, 10, 0, "", true, "ALL", "", today, today);
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.ID, team.ServerRelativeUrl, 12.5m, 7 },
                new[] { new Guid((string)row["SITEGUID"]), row["SITEURL"], row["Size"], row["Hits"] });
        }

        [Fact]
        public void SearchAfterADiscoveryGivesTheMatchingWebToAUserWithSiteAdminAccess()
        {
            // The search reads the site admin access (xcAdminAccess.IsSiteAdmin) of the user it runs as: outside a request,
            // this process's account. Discovery records the application pool account (its task log's user) and gives
            // recorded users their access from their discovered site admin rights.
            RunDiscovery(SPAccessC.GetUserName());
            SPWeb sub = team.AllWebs.Cast<SPWeb>().Single(w => !w.IsRootWeb);
            UseAdminDatabase(Conn);
            DataTable dt = SearchCommon.Search(sub.Title, Guid.Empty.ToString(), "FARM", new List<PTTreeNode>());
            DataRow row = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { sub.ID, sub.Url, (byte)0 }, new[] { new Guid((string)row["WEBGUID"]), row["WEBURL"], row["IsSite"] });
            Assert.Equal(sub.ID, new Guid((string)Assert.Single(SearchCommon.Search(sub.Title, team.ID.ToString(), "SITE", new List<PTTreeNode>()).Rows.Cast<DataRow>())["WEBGUID"]));
        }

        [Fact]
        public void ContentDatabaseSpaceReportGivesTheSiteWithItsContentDatabaseFigures()
        {
            Guid farm = SPAccessC.GetFarmId();
            UseAdminDatabase(Conn);
            DataSet ds = WithReportResources(() => new ReportManager(new List<PTTreeNode> { new PTTreeNode(1, farm, "FARM", "", "", 0) { FARMGUID = farm } }, false, "", Me)
                .GetContentDBStorage(farm.ToString(), "FARM", ""));
            // A row a content database: the sample farm's web application has a second one, empty.
            DataRow row = ds.Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["CONTENTDB"] == team.ContentDatabase.Name);
            Assert.Equal(new object[] { team.ServerRelativeUrl, team.ContentDatabase.Name, "3", "Online", true },
                new[] { row["SITEURL"], row["CONTENTDB"], row["NUMSITES"], row["CDBSTATUS"], decimal.Parse((string)row["CDBUSED"]) > 0 });
        }

        [Fact]
        public void WebPartsReportGivesTheDiscoveredWebPartOfTheSite()
        {
            Guid farm = SPAccessC.GetFarmId(), task = Guid.NewGuid();
            // A closed web part on the team site's home page, as discovery writes it (the sample farm's pages hold none).
            using (var dao = new DataAccessObject(Conn))
            {
                dao.ExecuteSql("INSERT INTO WEBPARTS_MIRROR (TASKID, FARMGUID, SITEGUID, WEBGUID, Title, Name, Page, Closed, Hidden) VALUES (@TASKID, @FARMGUID, @SITEGUID, @WEBGUID, @Title, @Name, @Page, 1, 0)",
                    new Dictionary<string, object> { { "@TASKID", task }, { "@FARMGUID", farm }, { "@SITEGUID", team.ID }, { "@WEBGUID", team.RootWeb.ID },
                        { "@Title", "News" }, { "@Name", "ContentEditorWebPart" }, { "@Page", "default.aspx" } });
                dao.SegmentedInsert(new DeltaTableParameters { FarmId = farm, TaskId = task }, "WEBPARTS");
            }
            UseAdminDatabase(Conn);
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", Me).GetWebParts(true, false, true, farm.ToString(), "FARM", "", "editor", "");
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.RootWeb.ServerRelativeUrl, "ContentEditorWebPart", "default.aspx", Belvovan.CommonCore.xcAdminResources.CLOSED },
                new[] { row["WEBURL"], row["Name"], row["Page"], row["Closed"] });
        }

        [Fact]
        public void PoliciesReportGivesThePolicyOnEachWebItWasRegisteredOn()
        {
            UseAdminDatabase(Conn);
            // The policy is registered by its owner (who must manage the web) as the signed-in administrator: outside a
            // request, this process's account, here made the team site's administrator.
            team.RootWeb.EnsureUser(Me).IsSiteAdmin = true;
            var site = new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { AllChildren = true, FARMGUID = SPAccessC.GetFarmId(), SITEGUID = team.ID, WAPGUID = team.WebApplication.Id };
            var policy = new PolicyData { RuleId = (int)PolicyRules.InhibitListDeletion, PolicyName = "No list deletion", Active = true, Owner = "SAMPLE\\alice", CreatedBy = Me };
            PolicyActions.SaveAndRegisterPolicies(policy, "", new List<PTTreeNode> { site }, site);
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", Me)
                .GetControlPointPolicies(SPAccessC.GetFarmId().ToString(), "FARM", "", "", "list", "true", "", DateTime.Today, DateTime.Today);
            // One row for each web the policy was registered on.
            Assert.Equal(team.AllWebs.Cast<SPWeb>().Select(w => "No list deletion|SAMPLE\\alice|WEB|" + w.Url).OrderBy(r => r),
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["PolicyName"] + "|" + r["Owner"] + "|" + r["TYPE"] + "|" + r["URL"]).OrderBy(r => r));
        }

        [Fact]
        public void CustomPermissionsAreTheDiscoveredPermissionLevelsOfNoStandardType()
        {
            Guid farm = SPAccessC.GetFarmId(), task = Guid.NewGuid();
            SPWeb sub = team.AllWebs.Cast<SPWeb>().Single(w => !w.IsRootWeb);
            // Carol's rights on the Projects web through two permission levels of type None, as discovery writes them.
            using (var dao = new DataAccessObject(Conn))
            {
                dao.InsertPermissionsInUserRightsMirrorByBatch(new List<UserRightsMirrorData> { new UserRightsMirrorData { TASKID = task, FARMGUID = farm, SITEGUID = team.ID,
                    WEBGUID = sub.ID, USER = "sample\\carol", USERNAME = "Carol Chen", ADMINISTRATOR = "+", NONE = "+", OTHER = "Approve,Review" } });
                dao.SegmentedInsert(new DeltaTableParameters { FarmId = farm, SiteId = team.ID, TaskId = task }, "USERRIGHTS");
            }
            UseAdminDatabase(Conn);
            // Farm-wide (within the selection) and within the site collection; each after the standard levels.
            DataTable farmWide = new ReportManager(new List<PTTreeNode>(), false, "", Me).PopulatePermissions("", farm.ToString(), "FARM", "").Tables[0];
            DataTable site = CPUserMgr.PopulatePermissions("", team.ID.ToString(), "SITE", "", false, false, true, new List<PTTreeNode>(), false).Tables[0];
            foreach (DataTable t in new[] { farmWide, site })
                Assert.Equal(new[] { "Approve", "Review" }, t.Rows.Cast<DataRow>().Skip(t.Rows.Count - 2).Select(r => (string)r["PERMVALUE"]));
        }

        [Fact]
        public void DuplicateFilesReportGivesTheFilesOfTheSameNameAndSizeInTheContentDatabase()
        {
            Guid farm = SPAccessC.GetFarmId();
            // A copy of the team site's welcome file in Alice's documents (the sample farm holds no two files alike).
            SPFile welcome = team.RootWeb.GetFile("Shared Documents/Welcome.txt");
            using (SPSite personal = new SPSite(SampleFarm.Url + "personal/alice_sample_test"))
                personal.RootWeb.Lists["Documents"].RootFolder.Files.Add("Welcome.txt", welcome.OpenBinary());
            UseAdminDatabase(Conn);
            // Reported to Alice, the administrator of both site collections.
            DataSet ds = new ReportManager(new List<PTTreeNode> { new PTTreeNode(1, farm, "FARM", "", "", 0) { FARMGUID = farm } }, false, "", "SAMPLE\\alice")
                .GetDuplicateFiles(farm.ToString(), "", 2, "All", "All", "None", "", "FileNam", 0, "");
            Assert.Equal(new[] { SampleFarm.Url + "personal/alice_sample_test/Documents/Welcome.txt|2", team.Url + "/Shared Documents/Welcome.txt|2" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["FileUrl"] + "|" + r["DuplicateNum"]).OrderBy(r => r, StringComparer.Ordinal));
        }

        [Fact]
        public void ActivityByUserReportGivesEachUsersHitsFromTheUsageDatabase()
        {
            Guid farm = SPAccessC.GetFarmId();
            UseAdminDatabase(Conn);
            string from = DateTime.Today.AddDays(-5).ToShortDateString(), to = DateTime.Today.ToShortDateString();
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin")
                .GetActivityByUser(team.ID.ToString(), "SITE", from, to, "All", "None", "", "", "", "", "", Belvovan.CommonCore.xcAdminResources.xcrAllActivity, false, "");
            // The sample farm's hits on the team site's home page over three days, spread over its visitors.
            Assert.Equal(new[] { "sample\\visitor1|/sites/team/default.aspx|25", "sample\\visitor2|/sites/team/default.aspx|24",
                "sample\\visitor3|/sites/team/default.aspx|18", "sample\\visitor4|/sites/team/default.aspx|10" },
                ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["USERNAME"] != DBNull.Value).Select(r => r["USERNAME"] + "|" + r["FULLURL"] + "|" + r["HITS"]).OrderBy(r => r));
        }

        [Fact]
        public void InactiveUsersReportGivesThePermittedUsersWithoutRequestsInTheUsageDatabase()
        {
            Guid farm = SPAccessC.GetFarmId(), task = Guid.NewGuid();
            // Rights on the team site for Carol and for one of its visitors, as discovery writes them.
            using (var dao = new DataAccessObject(Conn))
            {
                dao.InsertPermissionsInUserRightsMirrorByBatch(new[] { "sample\\carol", "sample\\visitor1" }.Select(u => new UserRightsMirrorData { TASKID = task, FARMGUID = farm,
                    SITEGUID = team.ID, WEBGUID = team.RootWeb.ID, USER = u, USERNAME = u, READER = "+" }).ToList());
                dao.SegmentedInsert(new DeltaTableParameters { FarmId = farm, SiteId = team.ID, TaskId = task }, "USERRIGHTS");
            }
            UseAdminDatabase(Conn);
            DataSet ds = new ReportManager(new List<PTTreeNode> { new PTTreeNode(1, farm, "FARM", "", "", 0) { FARMGUID = farm } }, false, "", Me)
                .GetInactiveUsers(farm.ToString(), "FARM", "", "", DateTime.Today.AddDays(-5).ToShortDateString(), DateTime.Today.ToShortDateString(), "");
            // The visitor's requests of the last days make the visitor active.
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["USERNAME"] != DBNull.Value));
            Assert.Equal(new object[] { "sample\\carol", "1", "1", "2" }, new[] { row["USERNAME"], row["TActive"], row["TInactive"], row["TPermitted"] });
        }

        [Fact]
        public void DatesAvailableAreTheDaysWithRequestsInTheUsageDatabase()
        {
            UseAdminDatabase(Conn);
            DataSet ds = WithReportResources(() => new ReportManager(new List<PTTreeNode>(), false, "", Me).GetDBDatesAvailable("", false, ""));
            // After the fixed ranges (LAST30...), the sample team site's three days of hits, latest first.
            Assert.Equal(new[] { 1, 2, 3 }.Select(d => DateTime.Today.AddDays(-d).ToString("s")),
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["DateFull"]).Where(d => !d.StartsWith("LAST")));
        }

        /// <summary>The whole farm, as the report pages select it.</summary>
        private static List<PTTreeNode> FarmSelection()
        {
            Guid farm = SPAccessC.GetFarmId();
            return new List<PTTreeNode> { new PTTreeNode(1, farm, "FARM", "", "", 0) { FARMGUID = farm } };
        }

        [Fact]
        public void MostActiveSiteCollectionsAndSitesReportsGiveTheTeamSiteFromTheUsageDatabase()
        {
            string from = DateTime.Today.AddDays(-5).ToShortDateString(), to = DateTime.Today.ToShortDateString();
            UseAdminDatabase(Conn);
            var manager = new ReportManager(FarmSelection(), false, "", "SAMPLE\\spadmin");
            // Only the team site has requests in the sample farm's usage database (77 over three days).
            DataSet sites = manager.GetSiteCollMostActive("FARM", SPAccessC.GetFarmId().ToString(), "LAST10", 10, 0, "", false, "ALL", "", from, to);
            DataRow site = Assert.Single(sites.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.Url, 77 }, new[] { site["SITEURL"], site["Hits"] });
            DataSet webs = manager.GetWebMostActive(SPAccessC.GetFarmId().ToString(), from, to, 10, 0, -1, "", false, "ALL", "", "");
            DataRow web = Assert.Single(webs.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.RootWeb.ID, 77 }, new[] { new Guid((string)web["WEBGUID"]), web["Hits"] });
        }

        [Fact]
        public void LargestSiteCollectionsLiveReportGivesEachSiteCollectionWithItsStoredBytes()
        {
            string today = DateTime.Today.ToShortDateString();
            UseAdminDatabase(Conn);
            DataSet ds = new ReportManager(FarmSelection(), false, "", "SAMPLE\\spadmin")
                .GetSiteCollLargestStorage("FARM", SPAccessC.GetFarmId().ToString(), today, 10, -1, "", false, "ALL", "", today, today);
            // Sizes in KB from the content database: the sample's few small files; the root site collection holds none.
            Assert.Equal(new[] { team.Url + "|0.06", SampleFarm.Url + "personal/alice_sample_test|0.06", SampleFarm.Url.TrimEnd('/') + "|0" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["SITEURL"] + "|" + r["Size"]));
        }

        [Fact]
        public void FileTypeStorageReportGivesTheFilesOfEachExtension()
        {
            UseAdminDatabase(Conn);
            DataSet ds = WithReportResources(() => new ReportManager(FarmSelection(), false, "", "SAMPLE\\spadmin")
                .GetFileTypeStorage(SPAccessC.GetFarmId().ToString(), "", "FARM", "", "", "", ""));
            Assert.Equal(new[] { "csv|1", "docx|1", "txt|3", "xlsx|1" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["Extension"] + "|" + r["TotalFiles"]).OrderBy(r => r, StringComparer.Ordinal));
        }

        [Fact]
        public void LargestListsAndListItemsReportsGiveTheListsAndFilesOfTheContentDatabase()
        {
            // A request for the team site's budget yesterday, in the usage database.
            AddRequests(DateTime.Today.AddDays(-1).AddHours(10), team, new object[] { "SAMPLE\\bob", team.RootWeb.ID, "/sites/team/Shared%20Documents/Budget.csv", "" });
            UseAdminDatabase(Conn);
            var manager = new ReportManager(FarmSelection(), false, "", "SAMPLE\\spadmin");
            string farm = SPAccessC.GetFarmId().ToString(), today = DateTime.Today.ToShortDateString();
            DataSet lists = WithReportResources(() => manager.GetListLargestStorage(farm, 3, -1, -1, "", "ALL", "", "", false, "", "", today, today));
            // Sizes in KB from the sample farm's files: the team's documents hold 61 bytes, Alice's 59.
            Assert.Equal(new[] { team.Url + "/Documents|2|0.06", SampleFarm.Url + "personal/alice_sample_test/Documents|4|0.06", SampleFarm.Url + "Site Creation Requests|3|0" },
                lists.Tables[0].Rows.Cast<DataRow>().Select(r => r["URL"] + "|" + r["ItemCount"] + "|" + r["Size"]));
            DataSet items = WithReportResources(() => manager.GetListItemLargestStorage(farm, 3, -1, "", "ALL", "", "All", false, "", "", "LAST10", today, today));
            Assert.Equal(new[] { team.Url + "/Shared%20Documents/Budget.csv|1|36", team.Url + "/Shared%20Documents/Welcome.txt|0|25", SampleFarm.Url + "personal/alice_sample_test/Documents/Plan.docx|0|19" },
                items.Tables[0].Rows.Cast<DataRow>().Select(r => r["ItemURL"] + "|" + r["Hits"] + "|" + r["ItemSize"]));
        }

        [Fact]
        public void MostActiveListItemsAndPagesReportsGiveTheRequestedFilesFromTheUsageDatabase()
        {
            // Two requests for the team site's budget yesterday, besides the sample farm's requests for its home page.
            object[] budget = { "SAMPLE\\bob", team.RootWeb.ID, "/sites/team/Shared Documents/Budget.csv", "" };
            AddRequests(DateTime.Today.AddDays(-1).AddHours(10), team, budget, budget);
            UseAdminDatabase(Conn);
            var manager = new ReportManager(FarmSelection(), false, "", "SAMPLE\\spadmin");
            string farm = SPAccessC.GetFarmId().ToString(), from = DateTime.Today.AddDays(-5).ToShortDateString(), to = DateTime.Today.ToShortDateString();
            DataSet items = WithReportResources(() => manager.GetMostActiveListItems(farm, 3, -1, "", "ALL", "", "All", false, "", "", "LAST10", from, to));
            Assert.Equal(new[] { team.Url + "/Shared%20Documents/Budget.csv|2" }, items.Tables[0].Rows.Cast<DataRow>().Select(r => r["ItemURL"] + "|" + r["Hits"]));
            DataSet pages = WithReportResources(() => manager.GetMostActivePages(farm, 3, -1, "", "ALL", "", "", "", "LAST10", from, to));
            Assert.Equal(new[] { team.Url + "/default.aspx|77" }, pages.Tables[0].Rows.Cast<DataRow>().Select(r => r["ItemURL"] + "|" + r["Hits"]));
        }

        [Fact]
        public void ScheduleMonitorListsTheJobsWithTheirLastRunAndTheJobHistoryItsRunsInTheDateRange()
        {
            UseAdminDatabase(Conn);
            int user = CommonC.GetUserId(Me);
            string task = Guid.NewGuid().ToString();
            // A weekly storage report scheduled from today, which ran once (its task logged as a report).
            int job = CommonC.InsertScheduleRow(new Dictionary<string, object> { { "@JobCode", "xcrStorage" }, { "@JobName", "Weekly storage" }, { "@JobType", "Report" },
                { "@JobScope", "" }, { "@OutputFileName", "" }, { "@Recurring", 1 }, { "@Active", 1 }, { "@StartScheduleDt", DateTime.Today }, { "@EndScheduleDt", DateTime.Today.AddDays(30) },
                { "@NextRunDt", DateTime.Today.AddDays(7) }, { "@ScheduleStatus", "Pending" }, { "@DistToAdmins", 0 }, { "@DistToSiteCollAdmins", 0 }, { "@RunByHierarchy", 0 },
                { "@ParentJobId", 0 }, { "@UserId", user }, { "@IncludeDateTimeStamp", 0 }, { "@UseListVersioning", 0 } });
            int audit = CommonC.insertJobAudit(job, "Complete", task, "", "");
            using (var dao = new DataAccessObject(Conn))
                dao.ExecuteSql(SqlStatements.INSERT_TASKLOG, new Dictionary<string, object> { { "@FARMGUID", SPAccessC.GetFarmId() }, { "@TASKID", new Guid(task) },
                    { "@USERID", user }, { "@TYPE", "Report" }, { "@INFO", "<Task />" } });
            string from = DateTime.Today.ToShortDateString(), to = DateTime.Today.AddDays(7).ToShortDateString();
            var reports = new ReportManager(new List<PTTreeNode>(), false, "", Me);
            DataRow row = Assert.Single(reports.GetScheduledJobs("", from, to, "S1", "", Belvovan.CommonCore.xcAdminResources.ALL, true, "storage", "", "http://cp/", user, 0).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { job, "Weekly storage", audit, "Complete", (byte)1, Me.ToLower(), "http://cp/xcReport.aspx?REPORT=xcrStorage&SCHEDULE=" + job + "&cm=true" },
                new[] { row["ScheduledJobId"], row["JobName"], row["JobAuditId"], row["JobStatus"], row["Recurring"], row["UserName"], row["linkstring"] });
            DataRow run = Assert.Single(reports.GetScheduledJobAudit("", from, to, job, "S1").Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { task, "Complete", "Report" }, new[] { run["TaskId"], run["JobStatus"], run["TaskType"] });
            // The history of a week before today's run has no run.
            Assert.Empty(reports.GetScheduledJobAudit("", DateTime.Today.AddDays(-7).ToShortDateString(), DateTime.Today.AddDays(-1).ToShortDateString(), job, "S1").Tables[0].Rows);
        }

        /// <summary>The web app's full discovery as the action service runs it (no task): it walks every web of the farm
        /// and moves them from its mirror rows into xcTopHierarchy, with the run's discovery log row.</summary>
        [Fact]
        public void WebAppFullDiscoveryWritesARowPerWebOfTheFarmAndItsDiscoveryLog()
        {
            UseAdminDatabase(Conn);
            new Belvovan.AdminBridge.Logic.Operations.ActionManagerA().ExecuteAction("FULLDISCOVERY");

            var webs = new[] { "", "sites/team", "personal/alice_sample_test" }.SelectMany(s => new SPSite(SampleFarm.Url + s).AllWebs.Cast<SPWeb>()).Select(w => w.ID.ToString()).OrderBy(w => w);
            using (var dao = new DataAccessObject(Conn))
            {
                Assert.Equal(webs, dao.GetDataTable("SELECT WEBGUID FROM xcTopHierarchy", new Dictionary<string, object>()).Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(w => w));
                Assert.Equal(1, dao.CheckForRecords("SELECT COUNT(*) FROM xcDiscoveryLog WHERE EndTime >= StartTime"));
            }
        }

        /// <summary>With the analytics speed option (SPEEDDISCOVERY "A"), the web app's full discovery gives the site info rows
        /// of the last days their hits and daily users from the usage database.</summary>
        [Fact]
        public void WebAppFullDiscoveryWithTheAnalyticsOptionGivesTheSiteCollectionsTheirHitsOfYesterday()
        {
            // The team site's row of yesterday, as that day's discovery left it before reading its hits.
            int yesterday = (DateTime.Today.AddDays(-1) - new DateTime(2000, 1, 1)).Days;
            using (var dao = new DataAccessObject(Conn))
                dao.ExecuteSql("INSERT INTO xcSiteInfo (FARMGUID, SITEGUID, DayId, Hits, Users, isANL) VALUES (@FARMGUID, @SITEGUID, @DAYID, -1, -1, 0)",
                    new Dictionary<string, object> { { "@FARMGUID", SPAccessC.GetFarmId() }, { "@SITEGUID", team.ID }, { "@DAYID", yesterday } });
            UseAdminDatabase(Conn);
            ((Dictionary<string, string>)HttpRuntime.Cache["ControlPointSettings"])["SPEEDDISCOVERY"] = "A";
            // As the action service runs it: in a request to the service, which reads the settings.
            AppDomain.CurrentDomain.SetData(".appPath", AppRequest.Dir + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", AppRequest.VirtualDir);
            HttpContext.Current = new HttpContext(new AppRequest("xcActionSvc.asmx"));
            try
            {
                new Belvovan.AdminBridge.Logic.Operations.ActionManagerA().ExecuteAction("FULLDISCOVERY");
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
            }
            // The sample farm's requests to the team site yesterday: 12 by 2 users.
            using (var dao = new DataAccessObject(Conn))
                Assert.Equal("12|2.00|1", string.Join("|", dao.GetDataTable("SELECT Hits, Users, isANL FROM xcSiteInfo WHERE DayId = " + yesterday,
                    new Dictionary<string, object>()).Rows.Cast<DataRow>().Single().ItemArray));
        }

        /// <summary>The reports as SAMPLE\spadmin on the farm selection that the master page builds, after the web app's full
        /// discovery as the action service runs it.</summary>
        private ReportManager ReportsAfterFullDiscovery()
        {
            UseAdminDatabase(Conn);
            new Belvovan.AdminBridge.Logic.Operations.ActionManagerA().ExecuteAction("FULLDISCOVERY");
            return new ReportManager(new xcAdmin.xcAdminActions().GetFarmSelection(), false, "", "SAMPLE\\spadmin");
        }

        [Fact]
        public void TopSitesReportGivesTheTeamSite()
        {
            ReportManager reports = ReportsAfterFullDiscovery();
            string from = DateTime.Today.AddDays(-5).ToShortDateString(), to = DateTime.Today.ToShortDateString();
            DataSet ds = reports.GetTopSites("FARM", SPAccessC.GetFarmId().ToString(), from, to, 10, 0, "AD", "");
            Assert.Contains(team.Url, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["SITEURL"]));
        }

        [Fact]
        public void FilesReportGivesTheDocumentsOfTheWeb()
        {
            DataSet ds = ReportsAfterFullDiscovery().GetFiles(team.ID.ToString(), team.RootWeb.ID.ToString(), "SITE", "", "100");
            // The team site's two documents, largest first, with their bytes.
            Assert.Equal(new[] { "Budget.csv|sites/team/Shared Documents|36", "Welcome.txt|sites/team/Shared Documents|25" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["Title"] + "|" + r["Folder"] + "|" + r["Size"]));
        }

        [Fact]
        public void SiteStorageTrendGivesARowForEachDiscoveredDay()
        {
            // The team site's row of yesterday, as that day's discovery left it.
            int yesterday = (DateTime.Today.AddDays(-1) - new DateTime(2000, 1, 1)).Days;
            using (var dao = new DataAccessObject(Conn))
                dao.ExecuteSql("INSERT INTO xcDay (DayId, FullDate, IsHistorical) VALUES (@DAYID, @DAY, 0); INSERT INTO xcSiteInfo (FARMGUID, SITEGUID, DayId, SiteCount, Hits, isANL) VALUES (@FARMGUID, @SITEGUID, @DAYID, 2, 12, 1)",
                    new Dictionary<string, object> { { "@FARMGUID", SPAccessC.GetFarmId() }, { "@SITEGUID", team.ID }, { "@DAYID", yesterday }, { "@DAY", DateTime.Today.AddDays(-1) } });
            ReportManager reports = ReportsAfterFullDiscovery();
            DataSet ds = reports.GetSiteStorageTrend(SPAccessC.GetFarmId().ToString(), "FARM", DateTime.Today.AddDays(-5).ToShortDateString(), DateTime.Today.ToShortDateString(), "ST", "");
            // Newest first: today's discovery of the three site collections, and yesterday's of the team site.
            Assert.Equal(new[] { DateTime.Today + "|4|0", DateTime.Today.AddDays(-1) + "|2|12" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["day"]) + "|" + r["SiteCount"] + "|" + r["Hits"]));
        }

        [Fact]
        public void UserRightsReportForAllUsersGivesEachUsersAndGroupsRightsOnEachSiteCollection()
        {
            bool errors;
            DataSet ds = ReportsAfterFullDiscovery().GetUserRights("", false, "FARM", SPAccessC.GetFarmId().ToString(), "", "", "", "",
                false, false, false, "ANY", false, false, false, "", "", false, "", "", "", "", false, out errors, false);
            // Each site collection's users through its groups (two or more group role assignments on the web) and its administrators.
            Assert.Equal(new[] { "|sample\\alice|ControlPoint Visitors|READER", "|sample\\spadmin||SITEADMIN", "|sample\\spadmin|ControlPoint Owners|ADMINISTRATOR",
                "/sites/team|sample\\alice||SITEADMIN", "/sites/team|sample\\alice|Team Site Owners|ADMINISTRATOR", "/sites/team|sample\\bob|Team Site Members|CONTRIBUTOR",
                "/sites/team|sample\\carol|Team Site Members|CONTRIBUTOR", "/personal/alice_sample_test|sample\\alice||SITEADMIN" },
                ds.Tables["xcUserRights"].Rows.Cast<DataRow>().Select(r => r["WEBURL"].ToString().Substring(SampleFarm.Url.Length - 1) + "|" + r["USER"] + "|" + r["GROUP"] + "|" +
                    string.Join(",", new[] { "SITEADMIN", "ADMINISTRATOR", "CONTRIBUTOR", "READER" }.Where(c => r[c].ToString() == "+"))));
        }

        [Fact]
        public void SharedWithDocumentsReportCountsAlicesSharedDocuments()
        {
            bool errors;
            DataSet ds = ReportsAfterFullDiscovery().GetSharedWithItems("FARM", SPAccessC.GetFarmId().ToString(), "", "", "", true, out errors);
            // A row for each site collection's root web: its documents, and those shared (alice's three with bob or dave, not Private.txt).
            Assert.Equal(new[] { "|0|0", "sites/team|0|2", "personal/alice_sample_test|3|4" }.Select(u => new SPSite(SampleFarm.Url + u.Split('|')[0]).RootWeb.ID + u.Substring(u.IndexOf('|'))),
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["WEBGUID"] + "|" + r["SHAREDITEMS"] + "|" + r["TOTALITEMS"]));
        }

        [Fact]
        public void AuditAlertRunNowReportsCarolsViewsOfYesterday()
        {
            ReportsAfterFullDiscovery();
            // An alert job for views on the team site, run now from the alerts page over its default ten days, with a report
            // cap (REPCAP, 45 rows when unset) above the day's views.
            var site = new PTTreeNode(1, team.ID, "SITE", team.RootWeb.Title, team.Url, 0) { AllChildren = true, FARMGUID = SPAccessC.GetFarmId(), SITEGUID = team.ID, WAPGUID = team.WebApplication.Id };
            var alert = new xcCPAlertsMgrData { EventTypes = new List<xcAlertType> { xcAlertType.View }, ItemTypes = new List<string> { "Document" } };
            string report;
            SharePointDatabaseTests.AppSettings().Set("REPCAP", "1000");
            try
            {
                report = xcAdmin.Logic.xcSchedule.ProcessAlertsNow(new List<PTTreeNode> { site }, alert, DateTime.Now.AddDays(-10));
            }
            finally
            {
                SharePointDatabaseTests.AppSettings().Remove("REPCAP");
            }
            Assert.Equal(120, report.Split(new[] { "<br/>" }, StringSplitOptions.None).Count(l => l.Contains("by SAMPLE\\carol")));
        }

        /// <summary>Adds requests to a site collection in the farm's usage database: each one a login, a web and a document's path and query string.</summary>
        private void AddRequests(DateTime time, SPSite site, params object[][] requests)
        {
            using (var usage = new System.Data.SqlClient.SqlConnection(Conn.Replace("xcAdmin", "WSS_Logging")))
            {
                usage.Open();
                foreach (object[] r in requests)
                    new System.Data.SqlClient.SqlCommand("INSERT INTO RequestUsage (PartitionId, LogTime, FarmId, SiteId, WebId, ServerUrl, SiteUrl, WebUrl, DocumentPath, QueryString, UserLogin, HttpStatus, RequestCount) " +
                        "VALUES (1, @Time, @Farm, @Site, @Web, @Server, @SiteUrl, '', @Path, @Query, @Login, 200, 1)", usage) { Parameters = { new System.Data.SqlClient.SqlParameter("@Time", time),
                        new System.Data.SqlClient.SqlParameter("@Farm", SPAccessC.GetFarmId()), new System.Data.SqlClient.SqlParameter("@Site", site.ID),
                        new System.Data.SqlClient.SqlParameter("@Server", new Uri(site.Url).GetLeftPart(UriPartial.Authority)), new System.Data.SqlClient.SqlParameter("@SiteUrl", site.ServerRelativeUrl),
                        new System.Data.SqlClient.SqlParameter("@Web", r[1]), new System.Data.SqlClient.SqlParameter("@Path", r[2]),
                        new System.Data.SqlClient.SqlParameter("@Query", r[3]), new System.Data.SqlClient.SqlParameter("@Login", r[0]) } }.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ActivityByPostReportGivesEachBlogPostsVisitorsHitsAndComments()
        {
            // A blog site collection with one post and a comment on it (the sample farm holds no blog).
            SPSite site = team.WebApplication.Sites.Add("/sites/blog", "Blog", "", 1033, "BLOG#0", "SAMPLE\\alice", "Alice Archer", "alice@sample.test");
            SPWeb blog = site.RootWeb;
            SPList posts = blog.Lists[blog.Lists.Add("Posts", "", SPListTemplateType.GenericList)], comments = blog.Lists[blog.Lists.Add("Comments", "", SPListTemplateType.GenericList)];
            posts.Fields.Add("PublishedDate", SPFieldType.DateTime, false);
            comments.Fields.Add("PostID", SPFieldType.Lookup, false);
            SPListItem post = posts.AddItem();
            post["Title"] = "Hello";
            post["PublishedDate"] = DateTime.Today.AddDays(-2);
            post.Update();
            SPListItem comment = comments.AddItem();
            comment["PostID"] = post.ID + ";#" + post.ID;
            comment.Update();
            // Three requests to the post's page by two users yesterday, and one to the blog's home page.
            string page = blog.ServerRelativeUrl + "/Lists/Posts/Post.aspx";
            AddRequests(DateTime.Today.AddDays(-1).AddHours(10), site, new object[] { "SAMPLE\\bob", blog.ID, page, "?ID=" + post.ID }, new object[] { "SAMPLE\\carol", blog.ID, page, "?ID=" + post.ID },
                new object[] { "SAMPLE\\bob", blog.ID, page, "?ID=" + post.ID }, new object[] { "SAMPLE\\bob", blog.ID, blog.ServerRelativeUrl + "/default.aspx", "" });
            UseAdminDatabase(Conn);
            bool errors;
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin")
                .GetActivityByPost("SITE", site.ID.ToString(), "", "", "", out errors, "", DateTime.Today.AddDays(-5).ToShortDateString(), DateTime.Today.ToShortDateString());
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["POSTURL"] != DBNull.Value));
            Assert.Equal(new object[] { "Hello", "2", "3", "1", page + "?ID=" + post.ID },
                new[] { row["POSTTITLE"], row["UNIQUEVISITORS"], row["HITS"], row["COMMENTS"], row["POSTURL"] });
        }

        [Fact]
        public void ActivityByProfileReportGivesTheVisitorsOfEachProfileValueByMonth()
        {
            // Bob's request yesterday; the sample's visitors have no profile (they are no users of the site).
            DateTime yesterday = DateTime.Today.AddDays(-1);
            AddRequests(yesterday.AddHours(10), team, new object[] { "SAMPLE\\bob", team.RootWeb.ID, "/sites/team/default.aspx", "" });
            UseAdminDatabase(Conn);
            bool errors;
            DataSet ds = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin")
                .GetActivityByProfile("SITE", team.ID.ToString(), "", "", "", DateTime.Today.AddDays(-5).ToShortDateString(), DateTime.Today.ToShortDateString(), "PreferredName", out errors);
            DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>().Where(r => r["PROPERTYNAME"] != DBNull.Value));
            Assert.Equal(new object[] { yesterday.ToString("MMMM, yyyy", System.Globalization.CultureInfo.InvariantCulture), "Bob Baker", "1", "100%", "1" },
                new[] { row["MONTH"], row["PROPERTYNAME"], row["UNIQUEVISITORS"], row["PERCENTAGEVISITORS"], row["DAYS"] });
        }

        [Fact]
        public void CloudFarmIsAFarmWithHostedSiteCollections()
        {
            UseAdminDatabase(Conn);
            Assert.Null(quaveRex.Logic.CommonProcessing.CommonC.IsThereCloudFarms());
            // A site collection of another farm, hosted online, as that farm's traverse registers it.
            Guid cloud = Guid.NewGuid();
            using (var dao = new DataAccessObject(Conn))
                dao.ExecuteSql("INSERT INTO xcTopHierarchy (FARMGUID, SITEGUID, WEBGUID, SITEURL, IsSite, CONTENTDB) VALUES (@FARMGUID, @SITEGUID, @SITEGUID, 'https://cloud/sites/a', 1, 'HOSTED ONLINE')",
                    new Dictionary<string, object> { { "@FARMGUID", cloud }, { "@SITEGUID", Guid.NewGuid() } });
            Assert.Equal(cloud, new Guid(quaveRex.Logic.CommonProcessing.CommonC.IsThereCloudFarms()));
        }

        [Fact]
        public void TrendReportMovingAverageKeepsItsWindowAtTheGivenLength()
        {
            // The trend report's "nositecount" heading resets the moving averages; after the window's mean,
            // each step is the change in the mean.
            UserFunctions.GetHeaderNameDs(null, "xcrTrendReport", "nositecount");
            Assert.Null(UserFunctions.MovingQueue(3, 3, 0));
            Assert.Null(UserFunctions.MovingQueue(6, 3, 0));
            Assert.Equal(6d, UserFunctions.MovingQueue(9, 3, 0));
            Assert.Equal(3d, UserFunctions.MovingQueue(12, 3, 0));
            // A trend report rendered meanwhile on another thread keeps its own averages.
            var other = new Thread(() => { UserFunctions.GetHeaderNameDs(null, "xcrTrendReport", "nositecount"); UserFunctions.MovingQueue(100, 3, 0); });
            other.Start();
            other.Join();
            Assert.Equal(3d, UserFunctions.MovingQueue(15, 3, 0));
        }

        [Fact]
        public void ReportImageUrlOnSharePoint2010KeepsAnAbsoluteUrlWithoutLayouts()
        {
            var headings = new DataSet();
            DataTable dt = headings.Tables.Add("xcHeadings");
            foreach (var column in new[] { "SPVERSION", "NATIVE", "ROOTURL", "ISFROMSCHEDULER" })
                dt.Columns.Add(column);
            dt.Rows.Add("14", "Y", "http://sp/", "N");
            var definition = new Telerik.Reporting.Report { Name = "xcrImages", DataSource = new Telerik.Reporting.ObjectDataSource(headings, "xcHeadings") };
            var report = new Telerik.Reporting.Processing.Report(definition);
            Assert.Equal("_layouts/images/a.png", UserFunctions.GetReportImageUrl(report, "http://sp/_layouts/images/a.png"));
            Assert.Equal("http://sp/SiteAssets/a.png", UserFunctions.GetReportImageUrl(report, "http://sp/SiteAssets/a.png"));
        }

        /// <summary>The farm hierarchy with lists, folders and items, on the traverse's job level (the one that walks each
        /// list's items; the report manager's own call stops at the lists).</summary>
        [Fact]
        public void FarmHierarchyWithItemsGivesEachItemItsWholeName()
        {
            DataSet ds = galsaRio.Reports.ReportsCommon.GetTraverseDS(galsaRio.Logic.SPLevel.JOB, "FARMHIERARCHY", new[] { "WAPINIT", "SITEGUID", "WEBGUID", "LEVEL", "ITEMNAME" },
                new[] { "True", "False", "False", "True" }, team.ID.ToString(), "SITE", false, false, "SAMPLE\\spadmin", null, FarmSelection(), "");
            Assert.Equal(new[] { "Welcome.txt", "Budget.csv" },
                ds.Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["LEVEL"] == "ITEM" && (string)r["LISTNAME"] == "Documents").Select(r => r["ITEMNAME"]));
        }

        [Fact]
        public void DuplicateFilesReportOnAWebWithItsChildrenGivesTheFilesOfItsSubwebs()
        {
            Guid farm = SPAccessC.GetFarmId();
            // A copy of the team site's welcome file in a library of its subweb.
            SPWeb sub = team.AllWebs.Cast<SPWeb>().Single(w => !w.IsRootWeb);
            sub.Lists[sub.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)].RootFolder.Files.Add("Welcome.txt", team.RootWeb.GetFile("Shared Documents/Welcome.txt").OpenBinary());
            UseAdminDatabase(Conn);
            // The team site's root web selected with all its children.
            var web = new PTTreeNode(1, team.RootWeb.ID, "WEB", "", team.Url, 0) { SITEGUID = team.ID, WEBGUID = team.RootWeb.ID, AllChildren = true, FARMGUID = farm };
            DataSet ds = new ReportManager(new List<PTTreeNode> { web }, false, "", "SAMPLE\\alice")
                .GetDuplicateFiles(farm.ToString(), "", 2, "All", "All", "None", "", "FileNam", 0, "");
            Assert.Equal(new[] { team.Url + "/Shared Documents/Welcome.txt|2", sub.Url + "/Documents/Welcome.txt|2" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["FileUrl"] + "|" + r["DuplicateNum"]).OrderBy(r => r, StringComparer.Ordinal));
        }
    }
}
