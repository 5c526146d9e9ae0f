/*
 * Drives two desktop programs end to end. The service tests copy the service binaries into a fresh
 * temp folder, write a one-server farm file, and start the service under mono-service with
 * SPFARM_FILE pointing at that file. They then judge each run by its exit code and log text; one
 * test also calls the private schedule computation through reflection. The setup tests build the
 * settings form, replay the steps of its load against a chosen file, and press its buttons through
 * reflection while Dialogs captures and closes every message box so nothing blocks. Each class
 * deletes its temp folder in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using DiscoveryService.Framework;
using DiscoverySetup;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 019_DiscoveryService: the service started under mono-service (Mono has no service control
    /// manager, and its Environment.UserInteractive is always false, so Main hands the service to
    /// ServiceBase.Run). It runs in its own process from a temp folder, since the worker ends the
    /// process after a failed run. The farm file has no ControlPoint URL, so the discovery timer job
    /// check lets the run start.
    /// </summary>
    public class DiscoveryServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DiscoveryServiceTests" + Guid.NewGuid().ToString("N"));

        public DiscoveryServiceTests()
        {
            Directory.CreateDirectory(dir);
            // The service runs from this folder, so its executable, its config and the assemblies
            // listed here are copied next to each other.
            foreach (string file in new[] { "DiscoveryService.exe", "DiscoveryService.exe.config", "xcAdmin.dll", "Microsoft.SharePoint.dll", "System.Management.Automation.dll", "System.Management.Automation.Pipeline.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            // The whole farm is one server at the loopback address.
            File.WriteAllText(Path.Combine(dir, "farm.xml"), "<Farm Name=\"SharePoint_Config\"><Server Name=\"SPSERVER01\" Address=\"127.0.0.1\" /></Farm>");
        }

        public void Dispose()
        {
            // The recursive delete removes the copied binaries, the lock file and the logs
            // together.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TimerRunReachesTheAdminDatabaseAndEndsTheProcessOnItsError()
        {
            // Only this test supplies the settings file; the other service test runs without one.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryService.xml"), Path.Combine(dir, "DiscoveryService.xml"));
            Process service = Start();
            // Ninety seconds covers the 3 s first check plus the failing database attempt; exit
            // code 1 and the Restarting line below together mark the error path.
            Assert.True(service.WaitForExit(90000));
            Assert.Equal(1, service.ExitCode);
            string log = Log();
            Assert.Contains("DiscoveryService Started: first check in 3 s, then every 300 s", log);
            Assert.Contains("------ Starting Discovery Local ------", log);
            Assert.Contains("GeneralTrace,Error,Restarting Service for error ", log);
        }

        [Fact]
        public void WithoutSettingsFileNoRunStartsAndStopIsLogged()
        {
            Process service = Start();
            // Still running after six seconds, well past the 3 s first-check delay, shows that no
            // failed run ended the process.
            Assert.False(service.WaitForExit(6000));
            // kill sends the default TERM signal; the Stopped line asserted below shows the
            // service handled it as a normal stop.
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            Assert.True(service.WaitForExit(30000));
            string log = Log();
            Assert.Contains("DiscoveryService Started", log);
            Assert.Contains("DiscoveryService Stopped", log);
            Assert.DoesNotContain("Restarting Service", log);
        }

        [Fact]
        public void MonthlyByDayRunFallsOnTheChosenWeekday()
        {
            // Second week (GetWeeks index 1) on Tuesday at 08 PM. December 2026's weeks start on
            // Sundays 6, 13, 20 and 27; January 2027's on 3, 10, 17 and 24.
            var drs = new DiscoveryRunSettings { runmode = "M" };
            drs.Monthly.byDateOrDay = 1;
            drs.Monthly.byDayWeekNum = "1";
            drs.Monthly.byDayDayNum = "2";
            // The hour is a 12-hour string, so "08 PM" with minute "00" becomes 20:00 in the
            // expected times.
            drs.Monthly.ByDayTime = new runbytime { runbyHour = "08 PM", runbyMin = "00" };
            // The method is private, so it is reached through reflection on a fresh service
            // instance; Invoke returns object, hence the Func's object result compared against a
            // boxed DateTime.
            MethodInfo next = typeof(SharePointLocalService).GetMethod("GetNextDiscoveryDateTime", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<DateTime, object> from = last => next.Invoke(new SharePointLocalService(), new object[] { last, drs });
            Assert.Equal(new DateTime(2026, 12, 15, 20, 0, 0), from(new DateTime(2026, 12, 2, 10, 0, 0)));
            // Feeding the first result back in gives the same week and weekday of the following
            // month, so a run on the chosen day moves on to the next month.
            Assert.Equal(new DateTime(2027, 1, 12, 20, 0, 0), from(new DateTime(2026, 12, 15, 20, 0, 0)));
        }

        private Process Start()
        {
            // --no-daemon keeps the service in the foreground so the Process handle tracks it; -l
            // puts the lock file and -d the working directory inside the temp folder.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "service.lock") + " -d:" + dir + " " + Path.Combine(dir, "DiscoveryService.exe"))
                { UseShellExecute = false };
            // SPFARM_FILE points the service's farm lookup at the file written in the constructor.
            start.EnvironmentVariables["SPFARM_FILE"] = Path.Combine(dir, "farm.xml");
            return Process.Start(start);
        }

        private string Log()
        {
            // The log is found by pattern and the first match is read; if no log exists the
            // indexing throws.
            return File.ReadAllText(Directory.GetFiles(dir, "DiscoveryService*.log")[0]);
        }
    }

    /// <summary>
    /// 007_DiscoverySetup: the setup form's load and save of DiscoveryService.xml and its
    /// connection checks. The form needs an X display: DISPLAY, or an Xvfb this class starts.
    /// The form finds the file through the service's WMI path; these tests give the form the path
    /// and run the steps of its Load that follow.
    /// </summary>
    public class DiscoverySetupTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DiscoverySetupTests" + Guid.NewGuid().ToString("N"));
        private readonly DiscoverySetupForm1 form;

        public DiscoverySetupTests()
        {
            // Windows Forms needs an X display; once StartXvfb has set DISPLAY, later instances
            // reuse the same server.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                StartXvfb();
            TestRegistry.NoFarm();
            Directory.CreateDirectory(dir);
            // The form is built after the display and the farm registry state are in place.
            form = new DiscoverySetupForm1();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoadsTheSettingsIntoTheTabsAndSavesTheEdits()
        {
            string path = Path.Combine(dir, "DiscoveryService.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryService.xml"), path);
            // Load replays the form's own load steps against the copied settings file.
            Load(path);
            Assert.StartsWith("Data Source=127.0.0.1;", Control<TextBox>("txtSQLConnection").Text);
            Assert.True(Control<RadioButton>("rbDaily").Checked);
            Assert.Equal("01 AM", Control<ComboBox>("cbDailyStartHour").SelectedValue);
            Assert.Equal(9, Control<DataGridView>("dgvTraceSettings").Rows.Count);

            Control<RadioButton>("rbWeekly").Checked = true;
            Control<ComboBox>("cbWeeklyStartDay").SelectedValue = "3";
            Control<CheckBox>("chkBa").Checked = false;
            // No admin database here: both queue updates after the save report the connection error.
            List<string> dialogs = Dialogs(() => Call("btnOk_Click", null, null));
            Assert.Equal(2, dialogs.Count);
            Assert.All(dialogs, d => Assert.StartsWith("Error: Error Establishing connection: ", d));

            // The saved file is read back with XmlSerializer, apart from the form, to prove the
            // weekly mode, the start day and the cleared BA box were written.
            ServiceConfig saved = Read(path);
            Assert.Equal("W", saved.RunSettings.runmode);
            Assert.Equal("3", saved.RunSettings.Weekly.startDayOfWeek);
            Assert.Equal(0, saved.PermsSettings.DiscoverBA);
            Assert.StartsWith("Data Source=127.0.0.1;", saved.ConnectionString);
        }

        [Fact]
        public void WithoutSettingsFileShowsDefaultsAndRunNowAsksForConnectionString()
        {
            string path = Path.Combine(dir, "missing.xml");
            Load(path);
            Assert.True(Control<RadioButton>("rbDaily").Checked);
            Assert.Equal("", Control<TextBox>("txtSQLConnection").Text);
            // With an empty connection string, Run Now must show this single error and nothing
            // else.
            Assert.Equal(new[] { "Error: Must enter valid SQL connection string" }, Dialogs(() => Call("btnRunNow_Click", null, null)));

            // Saving with the defaults creates the missing file in daily mode.
            Call("btnOk_Click", null, null);
            Assert.Equal("D", Read(path).RunSettings.runmode);
        }

        [Fact]
        public void BadConnectionStringIsReported()
        {
            Load(Path.Combine(dir, "missing.xml"));
            // Port 1 on loopback with a two-second timeout makes the connection fail quickly.
            Control<TextBox>("txtSQLConnection").Text = "Data Source=127.0.0.1,1;Connect Timeout=2";
            List<string> dialogs = Dialogs(() => Call("linkLabel1_LinkClicked", null, null));
            Assert.Single(dialogs);
            Assert.StartsWith("Could not connect to SQL: Error: ", dialogs[0]);
        }

        /// <summary>DiscoverySetup_Load after GetConfigurationFile, with the settings file at path.</summary>
        private void Load(string path)
        {
            // The steps follow the form's load order: set the path, parse the config, run the four
            // populate steps and the time controls, then create a new change tracker once the
            // controls hold their values.
            Set("ConfigurationFilePath", path);
            object sc = Call("GetServiceConfig", path);
            Set("sc", sc);
            foreach (string populate in new[] { "PopulateConfigSettings", "PopulateTraceSettings", "PopulatePermsSettings", "PopulateActivitySettings" })
                Call(populate);
            Call("SetTimeControls", sc);
            Set("_dirtyTracker", new FormControlChangeTracker(form, new List<string> { "chkAutoRefresh", "cmbRefreshRate" }));
        }

        /// <summary>Runs action, closing each message box it shows; gives "caption: text" of each.</summary>
        internal static List<string> Dialogs(Action action)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks through the message loop that a modal message box keeps
            // running, so it can close boxes that action opens while still blocked inside them.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied first because closing a form changes that collection while
                // it is being enumerated.
                foreach (Form box in new ArrayList(Application.OpenForms))
                {
                    // Only forms with a private msgbox_text field are treated as message boxes,
                    // and that field supplies their text.
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null)
                        continue;
                    shown.Add(box.Text + ": " + text.GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return shown;
        }

        private static ServiceConfig Read(string path)
        {
            using (var reader = new StreamReader(path))
                return (ServiceConfig)new XmlSerializer(typeof(ServiceConfig)).Deserialize(reader);
        }

        private T Control<T>(string name)
        {
            // An unknown field name makes GetField return null, so the GetValue call then throws.
            return (T)typeof(DiscoverySetupForm1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private object Call(string method, params object[] args)
        {
            // Invoke wraps any exception thrown by the method in a TargetInvocationException.
            return typeof(DiscoverySetupForm1).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        private void Set(string member, object value)
        {
            // A private property is tried first, then a private field of the same name, so callers
            // need not know which kind the member is.
            PropertyInfo property = typeof(DiscoverySetupForm1).GetProperty(member, BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
                property.SetValue(form, value);
            else
                typeof(DiscoverySetupForm1).GetField(member, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }

        /// <summary>
        /// Static, so the Xvfb shell stays referenced for the whole test process.
        /// </summary>
        private static Process xvfb;

        private static void StartXvfb()
        {
            // The shell stops Xvfb once this process ends and its stdin closes.
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & read _; kill $!\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            // -displayfd 1 makes Xvfb print its chosen display number on stdout; that first line
            // becomes DISPLAY for the form.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
        }
    }
}
