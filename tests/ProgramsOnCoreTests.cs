using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 018_xcCLient: xcClient.exe's commands through its Main on the sample farm, in a temp folder with a
    /// copy of xcClient.exe.config: the file the key commands write, and the config file of the domain
    /// each run gets (so the settings it reads).
    /// </summary>
    public class XcClientTests : IDisposable
    {
        const string Conn = "Data Source=127.0.0.1,1;Initial Catalog=xcAdmin;Connect Timeout=2";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "XcClientTests" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public XcClientTests()
        {
            Display.Ensure();
            Directory.CreateDirectory(dir);
            File.Copy(SampleFarm.SourceFile("018_xcCLient/xcClient.exe.config"), Path.Combine(dir, "xcClient.exe.config"));
            Directory.SetCurrentDirectory(dir);
            Set("ApplicationServiceAccount", @"SAMPLE\cpservice");
            Set("BelvovanOperationsAccount", @"SAMPLE\cpops");
            Set("xcAdminConnectionString", Conn);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void KeyCommandsWriteTheConfigFile()
        {
            Run("setappsettingskey", "RunningModeConfig", "D");
            Run("setappsettingskey", "ApplicationPort");
            Run("setconnectionstring", "Data Source=127.0.0.2");
            Assert.Equal("D", Config().SelectSingleNode("//add[@key='RunningModeConfig']/@value").Value);
            Assert.Equal("8090", Config().SelectSingleNode("//add[@key='ApplicationPort']/@value").Value);
            Assert.Equal("Data Source=127.0.0.2", Config().SelectSingleNode("//connectionStrings/add/@connectionString").Value);
        }

        [Fact]
        public void ClassicWritesTheSettingsListOnceThePortIsSet()
        {
            Set("ApplicationPort", "");
            Assert.Equal("Configuration parameter 'ApplicationPort' is required.", Run("classic")[0]);
            Set("ApplicationPort", "8090");
            Set("RunningModeConfig", "D");
            Set("CPWebsiteURL", SampleFarm.Url + "cpconfig/");
            Assert.Equal(new[] { null, Conn, "D", SampleFarm.Url + "cpconfig/", "False" }, Run("classic"));
        }

        [Fact]
        public void RightsCommandsReachTheAdminDatabase()
        {
            Assert.Equal("Couldn't assign rights to the accounts", Run("permissions")[0]);
            Assert.Equal(new[] { "Couldn't assign rights to the accounts", Conn }, Run("dedicatedonline").Take(2));
            // The web application policy is set; the content database rights need SQL Server.
            Assert.Equal(new[] { "Couldn't assign rights to the service account", "True" }, Run("changemanager").Where((v, i) => i % 4 == 0));
            // Without WMI the ViewPoint service account is not found: logged, and the run ends.
            Assert.Null(Run("viewpoint")[0]);
        }

        [Fact]
        public void PermissionsGivesThePoolAccountItsRightsOnTheFarmDatabasesThenStopsAtTheEventLog()
        {
            // The sample farm's databases on a SQL Server stand-in with its login; its application pools' account is a user there.
            var server = new SqlServer.TdsServer(new SqlServer.Engine(Path.Combine(dir, "sql"), new Dictionary<string, string> { { "sa", "Belvovan1" } }),
                new IPEndPoint(IPAddress.Loopback, CloudStandIn.FreePort()));
            server.Start();
            Environment.SetEnvironmentVariable("SPDATABASE_SERVER", "127.0.0.1," + server.Port);
            try
            {
                Set("ApplicationServiceAccount", @"SAMPLE\spadmin");
                // Every grant succeeded (else "Couldn't assign rights"); Mono maps no domain account to a SID.
                Assert.Equal(new NotImplementedException().Message, Run("permissions")[0]);
                using (var c = new SqlConnection("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=WSS_Content_ControlPoint;User ID=sa;Password=Belvovan1"))
                {
                    c.Open();
                    Assert.Equal(1, new SqlCommand(@"SELECT IS_ROLEMEMBER('db_owner', N'SAMPLE\spadmin')", c).ExecuteScalar());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SPDATABASE_SERVER", null);
                server.Stop();
            }
        }

        [Fact]
        public void LicenseFindsNone()
        {
            Set("BelvovanLic", "true");
            bool made = !Directory.Exists(Microsoft.Licensing.LicenseStorage.Folder);
            Directory.CreateDirectory(Microsoft.Licensing.LicenseStorage.Folder);
            try
            {
                Assert.Equal("No license found.", Run("license")[0]);
            }
            finally
            {
                if (made)
                    Directory.Delete(Microsoft.Licensing.LicenseStorage.Folder, true);
            }
        }

        [Fact]
        public void WithoutArgumentsTheActivationWindowOpensElseAnErrorBox()
        {
            // From xcClient's folder, as a user runs it. Without the licence storage (XDG_DATA_HOME's here) the
            // licence checks start the runtime configuration tool beside xcClient, which creates none under Mono.
            Directory.SetCurrentDirectory(SampleFarm.SourceFile("018_xcCLient/bin/Debug"));
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            Func<string[], List<string>> windows = args => Display.Windows(() => ProgramRun.Main("xcClient", "xcClient.Program", args), "ABCD-1234", "Activate...", "Activate");
            try
            {
                Assert.Equal(new[] { ": The licence storage is not installed: " + Microsoft.Licensing.LicenseStorage.Folder,
                    "Belvovan ControlPoint ALL Activation: The licence server refused the activation of key 'ABCD-1234'.",
                    "Belvovan ControlPoint ALL Activation", "ControlPoint Activation" }, windows(new string[0]).Distinct());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            }
            Assert.Equal("xcClient Error: Invalid command : bogus", Assert.Single(windows(new[] { "bogus" })));
        }

        /// <summary>Gives what it threw, the settings list's connection string and RunningMode, the farm's site URL and whether the service account has a web application policy.</summary>
        private string[] Run(params string[] args)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(dir, "xcClient.exe.config") };
            // The domain is left loaded: unloading waits on the threads the run's libraries leave.
            AppDomain domain = AppDomain.CreateDomain("xcClient", null, setup);
            return ((Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName)).Main(args);
        }

        private XmlDocument Config()
        {
            var doc = new XmlDocument();
            doc.Load("xcClient.exe.config");
            return doc;
        }

        private void Set(string key, string value)
        {
            XmlDocument doc = Config();
            var add = (XmlElement)doc.SelectSingleNode("//add[@key='" + key + "' or @name='" + key + "']");
            if (add == null)
            {
                add = (XmlElement)doc.SelectSingleNode("//appSettings").AppendChild(doc.CreateElement("add"));
                add.SetAttribute("key", key);
            }
            add.SetAttribute(add.HasAttribute("name") ? "connectionString" : "value", value);
            doc.Save("xcClient.exe.config");
        }

        public class Runner : MarshalByRefObject
        {
            public string[] Main(string[] args)
            {
                SampleFarm.Load();
                ProgramRun run = ProgramRun.Main("xcClient", "xcClient.Program", args);
                using (SPSite site = new SPSite(SampleFarm.Url))
                using (SPWeb web = site.OpenWeb())
                {
                    SPListItem[] items = web.Lists["ControlPoint Settings"].Items.Cast<SPListItem>().ToArray();
                    Func<string, string> setting = t => items.Where(i => i.Title == t).Select(i => (string)i["Parameter Value"]).FirstOrDefault();
                    return new[] { run.Thrown == null ? null : run.Thrown.Message, setting("xcAdminConnectionString"), setting("RunningMode"),
                        (string)SPFarm.Local.Properties["ControlPointSiteURL"],
                        SPWebApplication.Lookup(new Uri(SampleFarm.Url)).Policies.Any(p => p.UserName == @"SAMPLE\cpservice").ToString() };
                }
            }
        }
    }

    /// <summary>016_xcUtilities: it reads its switches from the process command line, so it runs as a process (on the sample farm beside it);
    /// its window runs in a domain with the program's own configuration.</summary>
    public class XcUtilitiesTests
    {
        [Fact]
        public void PolicySwitchWalksTheFarm()
        {
            Assert.Equal("0 Processing...\nProcess is completed.\n", Run(false, "/policy"));
        }

        [Fact]
        public void ActionServiceSwitchesEndOnTheirOwn()
        {
            // A failed call to the action service goes to the trace log only.
            Assert.Equal("0 ", Run(false, "/scheduler"));
            Assert.Equal("0 ", Run(false, "/anomalousactivity"));
            Assert.Equal("0 ", Run(false, "/unknown"));
        }

        [Fact]
        public void ArchiveReportsTheFailureToTheActionService()
        {
            // Allocating a console is Windows only; the error goes to the program's log and to the action service, whose failure ends the run.
            string log = SampleFarm.SourceFile("016_xcUtilities/bin/Debug/xcUtilities.log");
            File.Delete(log);
            Assert.Contains("at xcUtilities.xcUtility.LogExceptionAndDisplayMessage", Run(true, "/archiveauditlogs", "/daystoretain", "30"));
            Assert.Contains(",Archive Audit Log,Error,AllocConsole", File.ReadAllText(log));
        }

        [Fact]
        public void UpdateToMultiLineTextConvertsTheConfigurationSitesSettingsList()
        {
            Display.Ensure();
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = SampleFarm.SourceFile("016_xcUtilities/src/App.config") };
            AppDomain domain = AppDomain.CreateDomain("xcUtilities", null, setup);
            string[] result = ((Window)domain.CreateInstanceAndUnwrap(typeof(Window).Assembly.FullName, typeof(Window).FullName)).UpdateToMultiLineText();
            Assert.EndsWith(": The field Description has been already converted to multi-line text.", result[0]);
            Assert.Equal(new[] { "Note", "http://127.0.0.1:8090/_layouts/Belvovan/" }, result.Skip(1));
        }

        /// <summary>The Utility window on the sample farm, in a domain with the program's own configuration.</summary>
        public class Window : MarshalByRefObject
        {
            /// <summary>Presses "Update to multi-line text"; gives the status line, then the settings list's Parameter Value type and a value.</summary>
            public string[] UpdateToMultiLineText()
            {
                SampleFarm.Load();
                using (var form = new xcUtilities.xcUtility())
                {
                    form.Show();
                    Func<string, Control> control = name => (Control)form.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
                    ((Button)control("btnConfigSettingType")).PerformClick();
                    SPList list = new SPSite(SampleFarm.Url).RootWeb.Lists["ControlPoint Settings"];
                    SPListItem inbound = list.Items.Cast<SPListItem>().Single(i => i.Title == "INBOUNDCONTROLPOINTURL");
                    return new[] { control("lblStatus").Text, list.Fields.GetField("Parameter Value").Type.ToString(), (string)inbound["Parameter Value"] };
                }
            }
        }

        /// <summary>Exit code and output; the error output too only when asked, since X may print warnings there.</summary>
        private static string Run(bool withErrors, params string[] args)
        {
            Display.Ensure();
            var start = new ProcessStartInfo("sh", "-c \"mono xcUtilities.exe " + string.Join(" ", args) + " </dev/null " + (withErrors ? "2>&1" : "2>/dev/null") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = SampleFarm.SourceFile("016_xcUtilities/bin/Debug") };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode + " " + output;
            }
        }
    }

    /// <summary>An X display (DISPLAY, or an Xvfb started once), and the windows an action opens.</summary>
    public static class Display
    {
        private static Process xvfb;

        public static void Ensure()
        {
            if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            // The shell stops Xvfb once this process ends and its stdin closes.
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & read _; kill $!\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Runs action, answering the newest window it opens at each tick: text goes into its text boxes and the
        /// next of clicks is pressed where the window has that button; else it is closed. Gives the titles of
        /// those closed (": text" for a message box).
        /// </summary>
        public static List<string> Windows(Action action, string text = null, params string[] clicks)
        {
            var shown = new List<string>();
            var next = new Queue<string>(clicks);
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null)
                    return;
                Button button = form.Controls.OfType<Button>().FirstOrDefault(b => next.Count > 0 && b.Text == next.Peek());
                if (button != null)
                {
                    next.Dequeue();
                    foreach (TextBox box in form.Controls.OfType<TextBox>())
                        box.Text = text;
                    form.BeginInvoke((Action)button.PerformClick);
                    return;
                }
                var message = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                shown.Add(form.Text + (message == null ? "" : ": " + message.GetValue(form)));
                form.Close();
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }
    }
}
