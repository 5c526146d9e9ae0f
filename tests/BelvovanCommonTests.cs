/*
 * Exercises the settings list on the configuration site, the configuration log and trace-switch
 * lists, ULS tracing and the rolling trace listener against the sample farm and temporary folders.
 * The settings tests look up items by key through a SharePoint query helper, and the helper
 * `Setting` reopens the list each time so that asserts read what the writers stored. Logging tests
 * set the static `CPWeb` and `TaskID` on `ConfigSetMethods` and must clear `CPWeb` afterwards. The
 * listener and ULS tests write into uniquely named folders or files, and their finally blocks
 * remove them even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>003_Belvovan: config-site settings on the sample farm, ULS logging and trace roll-over.</summary>
    public class BelvovanCommonTests
    {
        private const string ConfigSite = SampleFarm.Url;

        private static SPListItem Setting(string key)
        {
            // The list is opened from a fresh site and web on each call, so values written by
            // earlier steps are read back from the store and not from a cached object.
            SPList list = new SPSite(ConfigSite).OpenWeb().Lists[ConfigSetMethods.SETTINGS_LIST_NAME];
            // Returns null for a key that has no item, as the first test asserts.
            return ConfigSetMethods.GetConfigSettingByKeySPQuery(list, key);
        }

        [Fact]
        public void SettingsListIsFoundFromTheRequestAndLookedUpByKey()
        {
            SampleFarm.Load();
            using (SampleFarm.Request(SampleFarm.Url + "default.aspx"))
            {
                SPList list = ConfigSetMethods.GetConfigList(ConfigSetMethods.SETTINGS_LIST_NAME);
                Assert.Equal(ConfigSetMethods.CPCONFIGSITETITLE, list.ParentWeb.Title);
                // The value column is read by its column-name constant, so renaming the column
                // only needs that constant to change.
                Assert.Equal("3", ConfigSetMethods.GetConfigSettingByKeySPQuery(list, "TRACE.GeneralTrace")[ConfigSetMethods.LIST_VALUE_COLUMN_NAME]);
                Assert.Null(ConfigSetMethods.GetConfigSettingByKeySPQuery(list, "NO.SUCH.KEY"));
            }
        }

        [Fact]
        public void SettingsWritersKeepDescriptionsAndHonourTheCompareValue()
        {
            SampleFarm.Load();
            // The empty strings and false still lead to a stored item with the fixed description
            // and the misc category, which the asserts at 54 and 55 check.
            ConfigSetMethods.AddConnStringToList(ConfigSite, "Data Source=127.0.0.1;Initial Catalog=xcAdmin", "", "", false);
            // The installer's default port, which the installer's step replaces.
            SPListItem inbound = Setting(ConfigSetMethods.INBOUND_URL);
            // Seeds the inbound URL with port 1818 so the replacement has a known port to swap.
            inbound[ConfigSetMethods.LIST_VALUE_COLUMN_NAME] = "http://127.0.0.1:1818/_layouts/15/Belvovan/";
            inbound.Update();
            // Only the port changes: 1818 becomes 2020, and the scheme, host and path stay as they
            // were (see 56).
            ConfigSetMethods.ReplaceInboundCPUrl(ConfigSite, "2020");
            // The compare value "5" does not match the stored value, so the write of "8" is
            // skipped and the setting stays "4" (see 57).
            ConfigSetMethods.ReplaceSettingsListValue(ConfigSite, "DISCOVERYTHREADS", "8", "5", "", "", true);
            // A null compare value with an absent key adds the item along with its description.
            ConfigSetMethods.ReplaceSettingsListValue(ConfigSite, "NEWKEY", "on", null, "added", "", true);

            SPListItem conn = Setting(ConfigSetMethods.CONN_STRING_TO_INCLUDE);
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=xcAdmin", conn[ConfigSetMethods.LIST_VALUE_COLUMN_NAME]);
            Assert.Equal("ControlPoint database connection", conn[ConfigSetMethods.LIST_DESC_COLUMN_NAME]);
            Assert.Equal(ConfigSetMethods.LIST_MISC_FIELD_CHOICE, conn[ConfigSetMethods.LIST_CATEGORY_COLUMN_NAME]);
            Assert.Equal("http://127.0.0.1:2020/_layouts/15/Belvovan/", Setting(ConfigSetMethods.INBOUND_URL)[ConfigSetMethods.LIST_VALUE_COLUMN_NAME]);
            Assert.Equal("4", Setting("DISCOVERYTHREADS")[ConfigSetMethods.LIST_VALUE_COLUMN_NAME]);
            Assert.Equal("on", Setting("NEWKEY")[ConfigSetMethods.LIST_VALUE_COLUMN_NAME]);
            Assert.Equal("added", Setting("NEWKEY")[ConfigSetMethods.LIST_DESC_COLUMN_NAME]);
        }

        [Fact]
        public void LogAndTraceSwitchListsNeedTheConfigWeb()
        {
            SampleFarm.Load();
            ConfigSetMethods.CPWeb = null;
            // With no config web set, WriteLog throws a plain Exception whose message is the
            // `CPSITEREFISNULL` constant.
            Assert.Equal(ConfigSetMethods.CPSITEREFISNULL, Assert.Throws<Exception>(() => ConfigSetMethods.WriteLog("x")).Message);

            ConfigSetMethods.CPWeb = new SPSite(ConfigSite).OpenWeb();
            ConfigSetMethods.TaskID = "T-1";
            ConfigSetMethods.WriteLog("discovery started");
            Dictionary<string, string> switches = ConfigSetMethods.GetTraceSwitches();
            // `CPWeb` is static and shared by every caller, so it is cleared to keep later tests
            // from writing through this web.
            ConfigSetMethods.CPWeb = null;

            // The first item of the log list is read back as the entry that WriteLog just wrote.
            SPListItem log = new SPSite(ConfigSite).OpenWeb().Lists[ConfigSetMethods.CONTROLPOINTLOG_LISTNAME].Items[0];
            Assert.Equal("T-1", log["TaskId"]);
            Assert.Equal("discovery started", log["Log"]);
            Assert.Equal("3", switches["GeneralTrace"]);
        }

        [Fact]
        public void TracesUpToTheSwitchLevelGoToUls()
        {
            SampleFarm.Load();
            string logs = Path.Combine(Path.GetTempPath(), "uls-" + Guid.NewGuid().ToString("N"));
            // Points ULS at a new temporary folder, so the files read at 94 hold this test's
            // output.
            SPDiagnosticsService.Local.LogLocation = logs;
            try
            {
                // Routes the logger's output to ULS before any trace is written.
                mivaTec.ELLogger.switchToULSLog();
                TraceSwitch discovery = new TraceSwitch("DiscoveryTest", "") { Level = TraceLevel.Warning };
                LoggingUtil.WriteTrace(TraceLevel.Warning, "disk nearly full", discovery);
                // Info is more detailed than the switch's Warning level, so this message is
                // filtered out and must not appear (see 98).
                LoggingUtil.WriteTrace(TraceLevel.Info, "too detailed", discovery);

                string uls = string.Concat(Directory.GetFiles(logs).Select(File.ReadAllText));
                Assert.Contains("ControlPoint\tControlPoint Logging Service", uls);
                Assert.Contains("Message: disk nearly full", uls);
                Assert.Contains("Title:DiscoveryTest", uls);
                Assert.DoesNotContain("too detailed", uls);
            }
            finally
            {
                if (Directory.Exists(logs)) Directory.Delete(logs, true);
            }
        }

        [Fact]
        public void RollTraceListenerRollsIntoDatedFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "roll-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The text after '$' in the path must parse as a number; "x" does not, so the
                // constructor throws.
                Assert.Throws<ArgumentException>(() => new mivaTec.RollTraceListener(Path.Combine(dir, "app.log$x")));
                // The small numeric suffix after '$' sets the roll interval, and it is stripped
                // from the written file names.
                var listener = new mivaTec.RollTraceListener(Path.Combine(dir, "app.log$0.00001"));
                listener.WriteLine("first");
                // The pause lets the second write fall past the roll point, so the lines may end
                // up in two files.
                System.Threading.Thread.Sleep(100);
                listener.WriteLine("second");
                listener.Close();

                string[] files = Directory.GetFiles(dir);
                Assert.All(files, f => Assert.Matches(@"^\d{4}-\d\d-\d\d-\d\d\.\d\d-app\.log$", Path.GetFileName(f)));
                // The dated prefixes sort by time, so joining the files in name order gives both
                // lines in the order they were written.
                string all = string.Concat(files.OrderBy(f => f).Select(File.ReadAllText));
                Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, all);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RollTraceListenerWritesABareFileNameIntoTheWorkingFolder()
        {
            string name = "roll-" + Guid.NewGuid().ToString("N") + ".log";
            try
            {
                // A bare name with no folder and no '$' suffix still gets the dated prefix and is
                // written into the working folder.
                var listener = new mivaTec.RollTraceListener(name);
                listener.WriteLine("first");
                listener.Close();
                Assert.Equal("first" + Environment.NewLine, File.ReadAllText(Assert.Single(Directory.GetFiles(".", "*-" + name))));
            }
            finally
            {
                // The wildcard pattern removes every dated file made from this name.
                foreach (string f in Directory.GetFiles(".", "*" + name)) File.Delete(f);
            }
        }
    }
}
