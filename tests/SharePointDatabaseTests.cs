using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations.Analysis;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SqlServer;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The jobs that read SharePoint's own databases directly, on the sample farm whose databases the
    /// SharePoint stand-in keeps on the SQL Server stand-in (started here on a free port with its own data folder).</summary>
    public class SharePointDatabaseTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "spdatabases-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer server;
        private readonly SPFarm farm;

        public SharePointDatabaseTests()
        {
            Directory.CreateDirectory(folder);
            // The sample farm's login.
            server = new TdsServer(new Engine(folder, new Dictionary<string, string> { { "sa", "Belvovan1" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            server.Start();
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", "127.0.0.1," + server.Port);
            farm = SampleFarm.Load();
            // The reports keep each web application's usage database connection for five minutes: an earlier test's server.
            xcCache.getStoredCacheObject("hshSSPConnections", true);
            Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", null);
            server.Stop();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UnusedGroupsAnalysisFindsTheGroupWithoutSecurityScopes()
        {
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            team.RootWeb.SiteGroups.Add("Team Site Readers", team.Owner, null, "No permission anywhere.");
            bool hasErrors;
            DataSet rights;
            // The setting that turns the analysis on, as the web app's configuration gives it.
            NameValueCollection settings = AppSettings();
            settings.Set("ShowNoPermSPGroups", "1");
            try
            {
                rights = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin").GetUserRights("", false, "SITE", team.ID.ToString(), "", "", "", "",
                    false, false, false, "ANY", false, false, false, "", xcAdminResources.GRPSUNUSED, false, "", "", "", "", false, out hasErrors, false);
            }
            finally
            {
                settings.Remove("ShowNoPermSPGroups");
            }
            DataRow row = Assert.Single(rights.Tables["xcUserRights"].Rows.Cast<DataRow>().Where(r => r["GroupHasNoPermissions"].ToString() == "+"));
            Assert.Equal("Team Site Readers", row["GROUP"]);
        }

        [Fact]
        public void SiteStorageReportGivesEachWebsSizeAndFileCount()
        {
            // A document added through the object model joins the farm file's two (25 and 36 bytes) in the content database.
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            team.RootWeb.Lists["Documents"].RootFolder.Files.Add("Minutes.txt", Encoding.UTF8.GetBytes("Minutes."));
            DataSet storage = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin").GetSiteStorage(false, "", "FARM", DateTime.Today.ToShortDateString(), "", "");
            Assert.Equal(new[] { "Team Site(/sites/team) - ROOTSITE 3 69", "....Projects 0 0" }, storage.Tables[0].Rows.Cast<DataRow>()
                .Where(r => r["SITEGUID"].ToString() == team.ID.ToString()).Select(r => r["WEB"] + " " + r["FileCount"] + " " + r["Size"]));
        }

        [Fact]
        public void SiteHitsReportGivesTheFarmFilesHits()
        {
            // The team site's hits in the farm file: 40, 25 and 12 by 4, 3 and 2 users over the last three days.
            SPSite team = new SPSite(SampleFarm.Url + "sites/team");
            DataRow hits = Assert.Single(new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\spadmin").GetSiteHits(false, team.ID.ToString(), "SITE",
                DateTime.Today.AddDays(-30).ToShortDateString(), DateTime.Today.ToShortDateString(), "", "").Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { team.Url, 77m, 3m }, new[] { hits["WEBURL"], hits["Hits"], hits["Users"] });
        }

        /// <summary>The appSettings of the web app's configuration system (which the reports start), made writable.</summary>
        internal static NameValueCollection AppSettings()
        {
            if (HttpRuntime.Cache == null) throw new InvalidOperationException();
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            return settings;
        }
    }
}
