/*
 * Runs the installer's command-line steps in-process and checks what they write: settings in a
 * per-test copy of the installer's config file, items in the sample farm's settings list, exit
 * codes, and the text of each message box. The constructor builds the temp folder, makes it the
 * working directory and loads the farm, so every relative path in a test resolves into the copy.
 * Run calls the program's Main; Setting reads the copy back; ListSetting reads the settings list.
 * Dialogs wraps any call that may show a message box, collecting and closing each one so the call
 * can return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 033_CodePlex with 001_InstallerChecks: ControlPointInstall.exe's steps through its Main, run in a
    /// temp folder holding a copy of ControlPointInstall.exe.config (the file the steps write), on the
    /// sample farm. Message boxes need an X display: DISPLAY, or an Xvfb this class starts.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Assembly and full type name that ProgramRun.Main loads; every Run goes through them.
        /// </summary>
        const string Asm = "ControlPointInstall", Type = "CodePlex.SharePointInstaller.Program";
        /// <summary>
        /// A fresh GUID per instance gives each test its own folder, since xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "InstallerTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes directory, so Dispose can restore it; the
        /// licence test moves the working directory elsewhere too.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public InstallerTests()
        {
            // Once StartXvfb sets DISPLAY, later instances find it set, so one server serves the
            // whole test process.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                StartXvfb();
            Directory.CreateDirectory(dir);
            // The steps edit this copy, so tests never change the checked-in file and start from
            // the same settings.
            File.Copy(SampleFarm.SourceFile("033_CodePlex/ControlPointInstall.exe.config"), Path.Combine(dir, "ControlPointInstall.exe.config"));
            Directory.SetCurrentDirectory(dir);
            SampleFarm.Load();
        }

        public void Dispose()
        {
            // Restore the directory before deleting, so the folder being removed is no longer the
            // current directory.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConfigSetsAnExistingKeyOnly()
        {
            // An existing key is rewritten, and the step exits with 0.
            Assert.Equal(0, Run("config", "SiteLanguage", "1036").ExitCode);
            Assert.Equal("1036", Setting("SiteLanguage"));
            // The exit code is not checked; only that no entry for the unknown key was added.
            Run("config", "NoSuchKey", "x");
            // Read as text because Setting throws on a missing key rather than returning null.
            Assert.DoesNotContain("NoSuchKey", File.ReadAllText("ControlPointInstall.exe.config"));
        }

        [Fact]
        public void FarmQueriesWriteTheirResults()
        {
            SPWebApplication.Lookup(new Uri(SampleFarm.Url)).ApplicationPool.Username = @"SAMPLE\cpservice";
            Run("xcGET_WAPS");
            Assert.Equal(SampleFarm.Url, Setting("FarmWAPS"));
            Run("xcGET_MPaths", SampleFarm.Url);
            Assert.Contains("sites", Setting("PathList").Split(';'));
            Run("config", "CentralAdminServiceAccount", "old");
            Run("xcGET_CASA");
            Assert.Equal("", Setting("CentralAdminServiceAccount"));
            // Seeding "1" makes the later "8090" proof that xcSET_PORT wrote the value.
            Run("config", "ApplicationPort", "1");
            Run("xcSET_PORT");
            Assert.Equal("8090", Setting("ApplicationPort"));
            Run("xcSET_SERVICEACCT");
            Assert.Equal(@"SAMPLE\cpservice", Setting("ApplicationServiceAccount"));
            // No SQL server and no Central Administration here: neither sysadmin nor farm account.
            Run("xcIS_SYSADMIN_OR_FARMACCOUNT", "127.0.0.1,1");
            // The step stores its answer as the text "false", not as an exit code.
            Assert.Equal("false", Setting("IsSQLSysadminOrFarmAccount"));
        }

        [Fact]
        public void MissingArgumentIsSavedAsFailure()
        {
            // A missing URL argument still exits with 0; the failure shows up only as a dialog and
            // in the config.
            List<string> dialogs = Dialogs(() => Assert.Equal(0, Run("xcGET_MPaths").ExitCode));
            // The box caption is "Warning", so Dialogs reports "Warning: Exception: ...".
            Assert.StartsWith("Warning: Exception: System.IndexOutOfRangeException", Assert.Single(dialogs));
            Assert.Equal("Fail", Setting("InstallStatus"));
            Assert.StartsWith("Exception: System.IndexOutOfRangeException", Setting("LastError"));
        }

        [Fact]
        public void GenGuidKeepsTheFarmGuidOfTheRegistry()
        {
            Run("genguid");
            string guid = Setting("HOSTEDFARMGUID");
            // Guid.Parse throws on anything that is not a GUID, failing the test.
            Guid.Parse(guid);
            Run("config", "HOSTEDFARMGUID", "");
            // With the stored value cleared, a second run brings back the same GUID, so it is not
            // freshly generated each run.
            Run("genguid");
            Assert.Equal(guid, Setting("HOSTEDFARMGUID"));
        }

        [Fact]
        public void NoLicenceIsFoundAndActivationIsRefused()
        {
            // From the installer's folder, as a user runs them. Without the licence storage (XDG_DATA_HOME's
            // here) checklicense starts the runtime configuration tool beside the installer, which creates
            // none under Mono.
            Directory.SetCurrentDirectory(SampleFarm.SourceFile("033_CodePlex/bin/Debug"));
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing XDG_DATA_HOME into the temp folder keeps the licence storage out of the
            // user's own data folder; the finally block restores it for other tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try
            {
                int exitCode = 0;
                List<string> dialogs = Dialogs(() => exitCode = Run("checklicense").ExitCode);
                // A missing licence is reported by exit code -1 and one dialog.
                Assert.Equal(-1, exitCode);
                // The caption is empty, so the Dialogs entry begins with ": ".
                Assert.Equal(": The licence storage is not installed: " + Microsoft.Licensing.LicenseStorage.Folder, Assert.Single(dialogs));
                // With the storage folder now present, activation is still refused with -1; any
                // activation wizard it opens is closed by Dialogs.
                Directory.CreateDirectory(Microsoft.Licensing.LicenseStorage.Folder);
                Dialogs(() => exitCode = Run("activatelicense").ExitCode);
                Assert.Equal(-1, exitCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            }
        }

        [Fact]
        public void RunSqlScriptReportsTheConnectionError()
        {
            int exitCode = 0;
            List<string> dialogs = Dialogs(() => exitCode = Run("runsqlscript", "query", "127.0.0.1,1", "nothosted", "true", "sa", "pwd").ExitCode);
            Assert.Equal(-1, exitCode);
            // The connection failure becomes one dialog and exit code -1, not an exception out of
            // Main.
            Assert.StartsWith("ControlPoint: SQL Connection Error: Error connecting to Data Source: (127.0.0.1,1).", Assert.Single(dialogs));
        }

        [Fact]
        public void UacPermissionsFailsWithoutWindowsSecurity()
        {
            // Exit code 1 is the failure this step returns here.
            Assert.Equal(1, Run("uacpermissions", dir, @"SAMPLE\cpservice").ExitCode);
        }

        [Fact]
        public void SilentInstallWritesTheConnectionStringAndOnlyModifyReplacesIt()
        {
            List<string> dialogs = Dialogs(() =>
            {
                // Thrown is null when Main ended without an exception; an assertion failing inside
                // the lambda still stops the timer in Dialogs' finally.
                Assert.Null(Run("install+silent", "1.0", "false", "deployhelp", "pwd").Thrown);
                Run("config", "ControlPointServiceDBServer", "127.0.0.2");
                Run("install+silent", "1.0", "false", "deployhelp", "pwd");
            });
            // Silent mode must show no message boxes at all.
            Assert.Empty(dialogs);
            Assert.StartsWith("Data Source=127.0.0.1;Initial Catalog=xcAdmin;", ListSetting("xcAdminConnectionString"));
            // Modify, unlike install, replaces the string with the new server's.
            Dialogs(() => Run("modify+silent", "1.0", "false", "deployhelp", "pwd"));
            Assert.StartsWith("Data Source=127.0.0.2;Initial Catalog=xcAdmin;", ListSetting("xcAdminConnectionString"));
        }

        [Fact]
        public void RepairCopiesTheWebConfigIntoTheSettingsListAndSucceeds()
        {
            // The farm's hive holds the web app's web.config, as an installed farm's does (in the installer's spelling).
            string layouts = Path.Combine(dir, "hive", "Template", "Layouts", "Belvovan");
            // Case matters on a case-sensitive file system: this tree uses "Template/Layouts",
            // while PolicyFarm uses "TEMPLATE/LAYOUTS".
            Directory.CreateDirectory(layouts);
            File.Copy(SampleFarm.SourceFile("009_xcAdmin/src/web.config"), Path.Combine(layouts, "web.config"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleFarm.xml"), Path.Combine(dir, "SampleFarm.xml"));
            // Loads the farm from the temp copy, so whatever the repair writes to the farm file
            // stays out of the build output.
            SPFarm.Load(Path.Combine(dir, "SampleFarm.xml"));
            // The third argument, "true", takes the repair path, which must finish with no
            // dialogs.
            Assert.Empty(Dialogs(() => Run("install+silent", "1.0", "true", "deployhelp", "pwd")));
            Assert.Equal("Success", Setting("InstallStatus"));
            Assert.Equal("bin/SampleFarm.xml", ListSetting("SPFarmFile"));
        }

        [Fact]
        public void WithoutArgumentsItAsksForSetup()
        {
            List<string> dialogs = Dialogs(() => Run());
            Assert.Equal("Warning: This application must be run from Setup.exe. Please run setup.exe to install ControlPoint.", Assert.Single(dialogs));
        }

        private static ProgramRun Run(params string[] args)
        {
            // Main's outcome comes back as a ProgramRun; callers read ExitCode or Thrown.
            return ProgramRun.Main(Asm, Type, args);
        }

        private static string ListSetting(string title)
        {
            // Both usings dispose the site and web even on the early return.
            using (SPSite site = new SPSite(SampleFarm.Url))
            using (SPWeb web = site.OpenWeb())
                foreach (SPListItem item in web.Lists["ControlPoint Settings"].Items)
                    if (item.Title == title)
                        return (string)item["Parameter Value"];
            // Null means no item has that title.
            return null;
        }

        private string Setting(string key)
        {
            // Reloaded on each call, so it always sees the file as the last Run left it.
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "ControlPointInstall.exe.config"));
            // For key "SiteLanguage" the XPath is //appSettings/add[@key='SiteLanguage']; a
            // missing key makes SelectSingleNode return null, so this throws.
            return doc.SelectSingleNode("//appSettings/add[@key='" + key + "']").Attributes["value"].Value;
        }

        /// <summary>Runs action, closing each message box (and activation dialog) it shows; gives "caption: text" of each box.</summary>
        private static List<string> Dialogs(Action action)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which a modal message box
            // keeps running, so the handler can close boxes while action is blocked in one.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied first because closing a form removes it from OpenForms during
                // enumeration.
                foreach (Form box in new ArrayList(Application.OpenForms))
                {
                    // Message boxes are recognised by this non-public field holding their text;
                    // forms without it are left open unless they are activation wizards.
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    // The entry is "caption: text", for example "Warning: This application must be
                    // run from Setup.exe...".
                    if (text != null)
                        shown.Add(box.Text + ": " + text.GetValue(box));
                    if (text != null || box is Microsoft.Licensing.ActivationWizard)
                        box.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so a failing action cannot leave the timer closing later
                // tests' forms.
                timer.Stop();
                timer.Dispose();
            }
            // In the order the boxes were found, one entry per box closed.
            return shown;
        }

        /// <summary>
        /// Kept static so the server outlives the test instance that started it and lasts until the
        /// process exits.
        /// </summary>
        private static Process xvfb;

        private static void StartXvfb()
        {
            // The shell stops Xvfb once this process ends and its stdin closes.
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & read _; kill $!\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            // -displayfd 1 makes Xvfb print its display number, for example "99", which becomes
            // DISPLAY ":99".
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
        }
    }
}
