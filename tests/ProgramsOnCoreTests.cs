using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 018_xcCLient: xcClient.exe's commands through its Main, in a temp folder holding a copy of
    /// xcClient.exe.config (the file the key commands write and, as the application's config file
    /// of the domain each run gets, the settings it reads), on the sample farm.
    /// </summary>
    public class XcClientTests : IDisposable
    {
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
            Set("xcAdminConnectionString", "Data Source=127.0.0.1,1;Initial Catalog=xcAdmin;Connect Timeout=2");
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
            Run("setconnectionstring", "Data Source=127.0.0.2;Initial Catalog=xcAdmin");
            Assert.Equal("D", Setting("//appSettings/add[@key='RunningModeConfig']/@value"));
            Assert.Equal("8090", Setting("//appSettings/add[@key='ApplicationPort']/@value"));
            Assert.Equal("Data Source=127.0.0.2;Initial Catalog=xcAdmin", Setting("//connectionStrings/add/@connectionString"));
        }

        [Fact]
        public void ClassicWritesTheSettingsListOnceThePortIsSet()
        {
            Set("ApplicationPort", "");
            Assert.Equal("Configuration parameter 'ApplicationPort' is required.", Run("classic").Thrown);
            Set("ApplicationPort", "8090");
            Set("RunningModeConfig", "D");
            Set("CPWebsiteURL", SampleFarm.Url + "cpconfig/");
            Result run = Run("classic");
            Assert.Null(run.Thrown);
            Assert.Equal("Data Source=127.0.0.1,1;Initial Catalog=xcAdmin;Connect Timeout=2", run.ConnectionSetting);
            Assert.Equal("D", run.RunningMode);
            Assert.Equal(SampleFarm.Url + "cpconfig/", run.SiteUrlProperty);
        }

        [Fact]
        public void RightsCommandsReachTheAdminDatabase()
        {
            Assert.Equal("Couldn't assign rights to the accounts", Run("permissions").Thrown);
            Result run = Run("dedicatedonline");
            Assert.Equal("Couldn't assign rights to the accounts", run.Thrown);
            Assert.Equal("Data Source=127.0.0.1,1;Initial Catalog=xcAdmin;Connect Timeout=2", run.ConnectionSetting);
            run = Run("changemanager");
            Assert.Equal("Couldn't assign rights to the service account", run.Thrown);
            Assert.True(run.ServicePolicy);
            // Without WMI the ViewPoint service account is not found: logged, and the run ends.
            Assert.Null(Run("viewpoint").Thrown);
            Set("BelvovanOperationsAccount", "");
            Assert.Equal("Configuration parameter 'BelvovanOperationsAccount' is required.", Run("dedicatedonline").Thrown);
        }

        [Fact]
        public void LicenseFindsNone()
        {
            Set("BelvovanLic", "true");
            bool made = !Directory.Exists(Microsoft.Licensing.LicenseStorage.Folder);
            Directory.CreateDirectory(Microsoft.Licensing.LicenseStorage.Folder);
            try
            {
                Assert.Equal("No license found.", Run("license").Thrown);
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
            Assert.Contains("ControlPoint Activation", Display.Windows(() => ProgramRun.Main("xcClient", "xcClient.Program")));
            Assert.Contains("xcClient Error: Invalid command : bogus", Display.Windows(() => ProgramRun.Main("xcClient", "xcClient.Program", "bogus")));
        }

        private Result Run(params string[] args)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(dir, "xcClient.exe.config") };
            AppDomain domain = AppDomain.CreateDomain("xcClient", null, setup);
            try
            {
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                return runner.Main(args);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private string Setting(string xpath)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "xcClient.exe.config"));
            return doc.SelectSingleNode(xpath).Value;
        }

        /// <summary>Sets an app setting (or the connection string) of the config file.</summary>
        private void Set(string key, string value)
        {
            string path = Path.Combine(dir, "xcClient.exe.config");
            var doc = new XmlDocument();
            doc.Load(path);
            XmlElement add = (XmlElement)doc.SelectSingleNode("//add[@key='" + key + "' or @name='" + key + "']");
            if (add == null)
            {
                add = doc.CreateElement("add");
                add.SetAttribute("key", key);
                doc.SelectSingleNode("//appSettings").AppendChild(add);
            }
            add.SetAttribute(add.HasAttribute("name") ? "connectionString" : "value", value);
            doc.Save(path);
        }

        [Serializable]
        public class Result
        {
            public string Thrown, ConnectionSetting, RunningMode, SiteUrlProperty;
            public bool ServicePolicy;
        }

        /// <summary>Runs Main in the domain of the run and reads what it wrote to the farm there.</summary>
        public class Runner : MarshalByRefObject
        {
            public Result Main(string[] args)
            {
                SampleFarm.Load();
                ProgramRun run = ProgramRun.Main("xcClient", "xcClient.Program", args);
                var result = new Result
                {
                    Thrown = run.Thrown == null ? null : run.Thrown.Message,
                    SiteUrlProperty = (string)SPFarm.Local.Properties["ControlPointSiteURL"],
                    ServicePolicy = SPWebApplication.Lookup(new Uri(SampleFarm.Url)).Policies.Any(p => p.UserName == @"SAMPLE\cpservice")
                };
                using (SPSite site = new SPSite(SampleFarm.Url))
                using (SPWeb web = site.OpenWeb("cpconfig"))
                    foreach (SPListItem item in web.Lists["ControlPoint Settings"].Items)
                    {
                        if (item.Title == "xcAdminConnectionString")
                            result.ConnectionSetting = (string)item["Parameter Value"];
                        if (item.Title == "RunningMode")
                            result.RunningMode = (string)item["Parameter Value"];
                    }
                return result;
            }
        }
    }

    /// <summary>
    /// 016_xcUtilities: xcUtilities.exe reads its switches from the process command line, so it runs
    /// as a process of its own (under the X display) on the sample farm beside it.
    /// </summary>
    public class XcUtilitiesTests
    {
        [Fact]
        public void PolicySwitchWalksTheFarm()
        {
            Assert.Equal("0 Processing...\nProcess is completed.\n", Run("/policy"));
        }

        [Fact]
        public void ActionServiceSwitchesEndOnTheirOwn()
        {
            // A failed call to the action service goes to the trace log only.
            Assert.Equal("0 ", Run("/scheduler"));
            Assert.Equal("0 ", Run("/anomalousactivity"));
            Assert.Equal("0 ", Run("/unknown"));
        }

        [Fact]
        public void ArchiveReportsTheFailureToTheActionService()
        {
            // The console it allocates is Windows only: the error is reported to the action
            // service, whose answer (not served, or failing without its database) ends the run.
            Assert.Contains("at xcUtilities.xcUtility.LogExceptionAndDisplayMessage", Run("/archiveauditlogs", "/daystoretain", "30"));
        }

        private static string Run(params string[] args)
        {
            Display.Ensure();
            var start = new ProcessStartInfo("mono", "xcUtilities.exe " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(SampleFarm.SourceFile("016_xcUtilities/bin/Debug/xcUtilities.exe"))
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Close();
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
                return p.ExitCode + " " + output + error.Result;
            }
        }
    }

    /// <summary>An X display for windows (DISPLAY, or an Xvfb started once), and the windows an action opens.</summary>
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

        /// <summary>Runs action, closing each window it opens; gives each window's title (": text" for a message box).</summary>
        public static List<string> Windows(Action action)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    shown.Add(form.Text + (text == null ? "" : ": " + text.GetValue(form)));
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }
    }
}
