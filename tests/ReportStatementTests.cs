using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.SPAccessCore;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using galsaRio.Logic;
using galsaRio.Search;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SqlServer;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// The statements of SQL_Reports.xml and SQL_Search.xml over what discovery writes: the admin database made by
    /// the installer's SQL step on the SQL Server stand-in (in this process, free port, own data folder), the sample
    /// farm's team site written by DiscoveryService's own data access (mirror tables, then their copy statements),
    /// read back through the report manager and the search as the pages call them.
    /// </summary>
    public class ReportStatementTests : IDisposable
    {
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
            SampleFarm.Load();
            team = new SPSite(SampleFarm.Url + "sites/team");
            server = new TdsServer(new Engine(Path.Combine(dir, "data"), new Dictionary<string, string> { { "sa", "pw" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            server.Start();
            Assert.True(ProgramRun.Main("ControlPointInstall", "CodePlex.SharePointInstaller.Program",
                "runsqlscript", "script_xcadmin.sql", "127.0.0.1," + server.Port, "nothosted", "true", "sa", "pw").ExitCode > 0);
            Discover();
        }

        public void Dispose()
        {
            UseAdminDatabase(null);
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
            get { return "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=xcAdmin;User ID=sa;Password=pw"; }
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
        public void SearchByNameGivesTheMatchingDiscoveredWebOnly()
        {
            SPWeb sub = team.AllWebs.Cast<SPWeb>().Single(w => !w.IsRootWeb);
            UseAdminDatabase(Conn);
            DataTable dt = SearchCommon.Search(sub.Title, Guid.Empty.ToString(), "FARM", new List<PTTreeNode>());
            DataRow row = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { sub.ID, sub.ServerRelativeUrl, (byte)0 }, new[] { new Guid((string)row["WEBGUID"]), row["WEBURL"], row["IsSite"] });
        }
    }
}
