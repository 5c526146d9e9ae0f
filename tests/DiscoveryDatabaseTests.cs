using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 019_DiscoveryService's full discovery on the SQL Server stand-in (in this process, free port, own data folder,
    /// xcAdmin made by the installer's SQL step): the service under mono-service on a copy of the sample farm whose
    /// discovery timer job is disabled, its queue made due as DiscoverySetup's Run Now does.
    /// </summary>
    public class DiscoveryDatabaseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DiscoveryDatabaseTests" + Guid.NewGuid().ToString("N"));
        private readonly SqlStandIn sql = new SqlStandIn();

        public DiscoveryDatabaseTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "DiscoveryService.exe", "DiscoveryService.exe.config", "xcAdmin.dll", "Microsoft.SharePoint.dll", "System.Management.Automation.dll", "System.Management.Automation.Pipeline.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            SampleFarm.Load();
            File.WriteAllText(Path.Combine(dir, "DiscoveryService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryService.xml"))
                .Replace("Data Source=127.0.0.1;", "Data Source=127.0.0.1," + sql.Server.Port + ";").Replace("Password=Belvovan1", "Password=pw")
                .Replace("<TimeCheckCycle>300</TimeCheckCycle>", "<TimeCheckCycle>5</TimeCheckCycle>"));
            File.WriteAllText(Path.Combine(dir, "farm.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleFarm.xml"))
                .Replace("DatabaseServer=\"127.0.0.1,1433\"", "DatabaseServer=\"127.0.0.1," + sql.Server.Port + "\"").Replace("DatabasePassword=\"Belvovan1\"", "DatabasePassword=\"pw\"")
                .Replace("<Hits DaysAgo=\"1\"", "<Hits DaysAgo=\"0\" Hits=\"7\" Users=\"2\" /><Hits DaysAgo=\"1\"").Replace("IisPath=\"iis/ControlPoint\">", "IisPath=\"iis/ControlPoint\"><JobDefinition Name=\"BelvovanFullDiscovery\" IsDisabled=\"true\" />"));
        }

        public void Dispose()
        {
            sql.Dispose();
            Directory.Delete(dir, true);
        }

        private int Scalar(string sql)
        {
            using (var c = new SqlConnection(this.sql.Admin))
            {
                c.Open();
                return Convert.ToInt32(new SqlCommand(sql, c).ExecuteScalar());
            }
        }

        private string[] Rows(string sql)
        {
            using (var c = new SqlConnection(this.sql.Admin))
            {
                c.Open();
                var table = new System.Data.DataTable();
                new SqlDataAdapter(sql, c).Fill(table);
                return table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();
            }
        }

        /// <summary>One run of the service: its first check makes the farm's queue, which is then made due as
        /// DiscoverySetup's Run Now does; the service ends the process (code 1) after the run.</summary>
        private void Run()
        {
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "service.lock") + " -d:" + dir + " " + Path.Combine(dir, "DiscoveryService.exe"))
                { UseShellExecute = false };
            start.EnvironmentVariables["SPFARM_FILE"] = Path.Combine(dir, "farm.xml");
            Process service = Process.Start(start);
            for (int i = 0; i < 120 && Scalar("SELECT COUNT(*) FROM xcDiscoveryQueue") < 7; i++)
                Thread.Sleep(500);
            Scalar("Update xcdiscoveryQueue set QueueDateTime = CONVERT(datetime,GETDATE(),120)");
            Assert.True(service.WaitForExit(120000));
            Assert.Equal(1, service.ExitCode);
        }

        [Fact]
        public void FullDiscoveryWritesTheSampleFarmAndASecondRunReplacesTheDaysRows()
        {
            Run();
            string[] tables = { "xcTopHierarchy", "xcAdminAccess", "USERRIGHTS", "xcDiscoveryLog", "xcSiteInfo" };
            int[] first = tables.Select(t => Scalar("SELECT COUNT(*) FROM " + t)).ToArray();
            Assert.Equal(4, first[0]);
            Assert.All(first, n => Assert.True(n > 0));
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM xcDiscoveryLog WHERE EndTime = CONVERT(datetime,'1900-01-01')"));
            // Sizes as the SharePoint stand-in holds them (the team site's two files of 25 and 36 bytes, none in Projects;
            // Alice's four, 59 bytes) and the hits of the day (the farm file's earlier days come before any site info row).
            Assert.Equal(new[] { "ControlPoint Configuration Site 0", "Team Site 61", "....Projects 0", "Alice Archer 59" },
                Rows("SELECT WEB, CONVERT(int, Size) FROM xcTopHierarchy ORDER BY WEBGUID"));
            Assert.Equal(new[] { "ControlPoint Configuration Site 0 0 0 0", "Team Site 2 61 7 2", "Alice Archer 4 59 0 0" }, Rows("SELECT SITE, FileCount, CONVERT(int, SizeRaw), Hits, " +
                "CONVERT(int, Users) FROM xcSiteInfo S INNER JOIN xcTopHierarchy T ON T.SITEGUID = S.SITEGUID AND T.IsSite = 1 ORDER BY S.SITEGUID"));

            Run();
            Assert.Equal(first, tables.Select(t => Scalar("SELECT COUNT(*) FROM " + t)).ToArray());
        }

        /// <summary>The statistics task needs a discovery of an earlier day: the first run is moved back a day, as if it ran
        /// yesterday. The second run is the service's worker in this process, so the lists are read from its farm.</summary>
        [Fact]
        public void StatisticsTaskFillsTheControlPointWebsThreeStatisticsLists()
        {
            Run();
            Scalar("UPDATE xcDiscoveryLog SET StartTime = DATEADD(day,-1,StartTime), EndTime = DATEADD(day,-1,EndTime), DayId = DayId - 1");
            Scalar("UPDATE xcSiteInfo SET DayId = DayId - 1");
            Scalar("UPDATE xcDay SET DayId = DayId - 1, FullDate = DATEADD(day,-1,FullDate)");
            Scalar("Update xcdiscoveryQueue set QueueDateTime = CONVERT(datetime,GETDATE(),120)");
            ServiceConfig cfg;
            using (var reader = new StreamReader(Path.Combine(dir, "DiscoveryService.xml")))
                cfg = (ServiceConfig)new XmlSerializer(typeof(ServiceConfig)).Deserialize(reader);
            SPFarm.Load(Path.Combine(dir, "farm.xml"));
            new SharePointLocalService { DatabaseConnectionString = cfg.ConnectionString, DiscoveryConfigSettings = cfg.RunSettings,
                AnalyticsConfigSettings = cfg.AnalSettings, PermissionConfigSettings = cfg.PermsSettings }.ProcessJob();

            using (SPSite site = new SPSite(SampleFarm.Url))
            {
                Func<string, string, string[]> items = (list, field) => site.RootWeb.Lists[list].Items.Cast<SPListItem>().Select(i => i.Title + " " + i[field]).ToArray();
                Assert.Equal(new[] { "# Web Applications 1", "# Servers 1", "# Site Collections 3", "# Sites 4", "# Lists 15", "# Files 6", "Total Size (MB) 0", "Requests Last Day 12", "Requests Last 30 Days (Approx) 12" },
                    items("Farm Statistics", "Value"));
                Assert.Equal(new[] { "ControlPoint 3" }, items("Web Application Statistics", "# Site Collections"));
                Assert.Equal(new[] { "Team Site http://127.0.0.1:8090/sites/team", "ControlPoint Configuration Site http://127.0.0.1:8090", "Alice Archer http://127.0.0.1:8090/personal/alice_sample_test" },
                    items("Site Collection Statistics", "URL"));
            }
        }

        /// <summary>The web application's policies (a Deny Write user policy, and Deny All for anonymous users) as its
        /// WAPRIGHTS rows show them, after a discovery by the service's worker in this process on the farm holding them
        /// (its first call makes the farm's queue, which is then made due as Run Now does).</summary>
        [Fact]
        public void WapRightsShowTheDenyPoliciesOfAUserAndOfAnonymousUsers()
        {
            ServiceConfig cfg;
            using (var reader = new StreamReader(Path.Combine(dir, "DiscoveryService.xml")))
                cfg = (ServiceConfig)new XmlSerializer(typeof(ServiceConfig)).Deserialize(reader);
            SPFarm.Load(Path.Combine(dir, "farm.xml"));
            SPWebApplication wap = SPWebApplication.Lookup(new Uri(SampleFarm.Url));
            wap.Policies.Add("sample\\bob", "Bob").PolicyRoleBindings.Add(wap.PolicyRoles[SPPolicyRoleType.DenyWrite]);
            wap.ZonePolicies(SPUrlZone.Default).AnonymousPolicy = SPAnonymousPolicy.DenyAll;
            var service = new SharePointLocalService { DatabaseConnectionString = cfg.ConnectionString, DiscoveryConfigSettings = cfg.RunSettings,
                AnalyticsConfigSettings = cfg.AnalSettings, PermissionConfigSettings = cfg.PermsSettings };
            service.ProcessJob();
            Scalar("Update xcdiscoveryQueue set QueueDateTime = CONVERT(datetime,GETDATE(),120)");
            service.ProcessJob();

            Assert.Equal(new[] { "Anonymous User Default  +", "sample\\bob (AllZones) + " },
                Rows("SELECT [USER], ZONE, DENYWRITE, DENYALL FROM WAPRIGHTS WHERE [USER] IN ('Anonymous User', 'sample\\bob') ORDER BY [USER]"));
        }
    }
}
