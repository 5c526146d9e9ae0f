/*
 * Opens the DiscoverySetup and CASetup forms in process and drives them by reading their control
 * fields with reflection, clicking buttons and checking labels, text boxes and grids. Each test
 * instance gets a new temp folder, and SERVICES_FILE points at a Services.xml there that
 * WriteServices fills so the forms can find their services. Settings files are copied or edited
 * into the folder before a form is created, because the forms read them on Load and write them
 * back on OK. Dispose clears the variable and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DiscoveryService.DataLayer;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 007_DiscoverySetup and 030_CASetup from their forms' Load: they find their services through the service
    /// control manager stand-in, here given a services file (SERVICES_FILE) in a temp folder. DiscoverySetup finds the
    /// farm of its discovery queue through the configuration database's dsn that the SharePoint stand-in leaves in the
    /// registry. The forms need an X display: DISPLAY, or an Xvfb Display starts.
    /// </summary>
    public class ServiceSetupTests : IDisposable
    {
        /// <summary>
        /// Controls are looked up as instance fields whatever their access.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// A new GUID for each instance; xUnit creates one instance per test, so every test has its
        /// own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ServiceSetupTests" + Guid.NewGuid().ToString("N"));

        public ServiceSetupTests()
        {
            // Order matters: a display must exist and the farm be cleared before any form is
            // created, and SERVICES_FILE must be set before a form's Load reads the service list.
            Display.Ensure();
            TestRegistry.NoFarm();
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SERVICES_FILE", Path.Combine(dir, "Services.xml"));
        }

        public void Dispose()
        {
            // Environment variables are process-wide, so this one is cleared to keep other test
            // classes away from this folder.
            Environment.SetEnvironmentVariable("SERVICES_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DiscoverySetupShowsTheServiceSettingsAndStartsAndStopsIt()
        {
            // The service program, its config and settings, the sample farm and the assemblies it
            // loads are copied into the temp folder, where the form reports the program's path and
            // from where the service is started.
            foreach (string file in new[] { "DiscoveryService.exe", "DiscoveryService.exe.config", "DiscoveryService.xml", "SampleFarm.xml", "xcAdmin.dll", "Microsoft.SharePoint.dll", "System.Management.Automation.dll", "System.Management.Automation.Pipeline.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            WriteServices("DiscoveryService");
            using (var form = new DiscoverySetup.DiscoverySetupForm1())
            {
                form.Show();
                // The SQL connection box is already filled on Load, before any page is chosen.
                Assert.StartsWith("Data Source=127.0.0.1;", Control<TextBox>(form, "txtSQLConnection").Text);
                // Clicking the toolbar button shows the service page, where the path and status
                // are read.
                Control<ToolStripButton>(form, "tsbService").PerformClick();
                Assert.Equal(Path.Combine(dir, "DiscoveryService.exe"), Control<TextBox>(form, "txtPath").Text);
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);

                // Dialogs runs the click and returns the texts of the dialogs it raised, as the
                // Run Now test's two messages show; starting and stopping must raise none.
                Assert.Empty(DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStart").PerformClick()));
                Assert.Equal("Running", Control<Label>(form, "lblServiceStatus").Text);
                Assert.Empty(DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStop").PerformClick()));
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);
            }
            // The service writes its log into the temp folder. The first match is read after the
            // form is disposed, and it must hold both the start and the stop entry.
            string log = File.ReadAllText(Directory.GetFiles(dir, "DiscoveryService*.log")[0]);
            Assert.Contains("DiscoveryService Started", log);
            Assert.Contains("DiscoveryService Stopped", log);
        }

        [Fact]
        public void DiscoverySetupsOkSavesTheTraceLevelChosenInTheGrid()
        {
            // Only the settings file is needed, since the trace page is edited and saved without
            // starting the service.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscoveryService.xml"), Path.Combine(dir, "DiscoveryService.xml"));
            WriteServices("DiscoveryService");
            using (var form = new DiscoverySetup.DiscoverySetupForm1())
            {
                form.Show();
                Control<ToolStripButton>(form, "tsbTrace").PerformClick();
                var grid = Control<DataGridView>(form, "dgvTraceSettings");
                // Making the Statistics row's level cell current gives access to its combo box
                // editor, which starts at Error.
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => "Statistics".Equals(r.Cells[0].Value)).Cells[1];
                var levels = (ComboBox)grid.EditingControl;
                Assert.Equal("Error", levels.Text);
                // Index 4 shows as Verbose in the cell and is saved as 4 in the XML, so the stored
                // value is the list index.
                levels.SelectedIndex = 4;
                Assert.Equal("Verbose", grid.CurrentCell.FormattedValue);
                // OK is clicked inside Dialogs so that any message it raises does not block the
                // test. The file is checked only after the form is disposed.
                DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnOk").PerformClick());
            }
            Assert.Contains("<Statistics>4</Statistics>", File.ReadAllText(Path.Combine(dir, "DiscoveryService.xml")));
        }

        [Fact]
        public void DiscoverySetupsQueuePageListsTheFarmsTasks()
        {
            // The using blocks unwind in reverse, so the form is disposed before the SQL server
            // goes away.
            using (var sql = new SqlStandIn())
            using (var form = QueueForm(sql))
            {
                Control<ToolStripButton>(form, "tsbQueue").PerformClick();
                // These seven task titles, in this order, are the ones CreateDiscoveryQueue made
                // in QueueForm.
                Assert.Equal(new[] { "xcTopHierarchy", "xcUserRights", "xcUsers", "xcWapRights", "xcSiteInfo", "xcBAUsers", "xcStats" },
                    Control<DataGridView>(form, "dgvQueue").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Title"].Value));
            }
        }

        [Fact]
        public void DiscoverySetupsRunNowMakesTheFarmsTasksDue()
        {
            using (var sql = new SqlStandIn())
            using (var form = QueueForm(sql))
            {
                // Two dialogs are expected in order: a confirmation first, then the report.
                Assert.Equal(new[] { "Run Discovery Tasks: Are you sure?", "Run Now: Discovery has been set to run now" },
                    DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnRunNow").PerformClick()));
                // QueueForm left every task a year ahead, so each queue time falling within the
                // last minute shows that Run Now reset them all.
                Assert.All(sql.Rows("SELECT QueueDateTime FROM xcDiscoveryQueue").Rows.Cast<DataRow>(),
                    r => Assert.InRange((DateTime)r[0], DateTime.Now.AddMinutes(-1), DateTime.Now));
            }
        }

        [Fact]
        public void CASetupShowsBothServicesSettingsAndItsStartReportsTheMissingProgram()
        {
            // The two settings files get different start delays, 7 and 9, so each text box can be
            // matched to the file it reads.
            File.WriteAllText(Path.Combine(dir, "CPCAUploadService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAUploadService.xml")).Replace("<TimeStartDelay>0<", "<TimeStartDelay>7<"));
            File.WriteAllText(Path.Combine(dir, "CPCAResultsService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAResultsService.xml")).Replace("<TimeStartDelay>0<", "<TimeStartDelay>9<"));
            // Only the services file is written; neither program exists in the folder, so starting
            // a service fails.
            WriteServices("CPCAUploadService", "CPCAResultsService");
            using (var form = new CASetup.frmCASetup())
            {
                form.Show();
                Assert.Equal("7", Control<TextBox>(form, "txtUploadDelay").Text);
                Assert.Equal("9", Control<TextBox>(form, "txtResultsDelay").Text);
                Control<ToolStripButton>(form, "tsbUpLoadService").PerformClick();
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);

                // The missing program is reported as exactly one error dialog, and the status
                // stays Stopped.
                List<string> dialogs = DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStart").PerformClick());
                Assert.Equal(new[] { "Error: Cannot start service CPCAUploadService on computer '.'. Cannot find the specified file" }, dialogs);
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);
            }
        }

        [Fact]
        public void CASetupKeepsEachServicesOwnThreadCount()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAUploadService.xml"), Path.Combine(dir, "CPCAUploadService.xml"));
            // Upload keeps its thread count of 1 and Results is given 3, so the two services start
            // from different values.
            File.WriteAllText(Path.Combine(dir, "CPCAResultsService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAResultsService.xml")).Replace("<NumberOfThreads>1<", "<NumberOfThreads>3<"));
            WriteServices("CPCAUploadService", "CPCAResultsService");
            using (var form = new CASetup.frmCASetup())
            {
                form.Show();
                Assert.Equal("1", Control<ComboBox>(form, "cbUploadThread").SelectedValue);
                // Results is changed to 4 on the form. After OK, each file must hold its own
                // count: 1 for Upload and 4 for Results.
                Control<ComboBox>(form, "cbResultsThread").SelectedValue = "4";
                DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnOk").PerformClick());
            }
            Assert.Contains("<NumberOfThreads>1</NumberOfThreads>", File.ReadAllText(Path.Combine(dir, "CPCAUploadService.xml")));
            Assert.Contains("<NumberOfThreads>4</NumberOfThreads>", File.ReadAllText(Path.Combine(dir, "CPCAResultsService.xml")));
        }

        /// <summary>DiscoverySetup shown with the service's settings at sql's xcAdmin, on a copy of the sample farm whose databases are
        /// on sql, and the farm's discovery queue made as the service's first check makes it (due in a year).</summary>
        private DiscoverySetup.DiscoverySetupForm1 QueueForm(SqlStandIn sql)
        {
            // The sample farm is rewritten to use sql's port and login. It is loaded as the
            // current farm and its discovery queue is created through the data layer. The service
            // settings are then rewritten the same way before the form is shown.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(dir, "farm.xml"), File.ReadAllText(Path.Combine(bin, "SampleFarm.xml"))
                .Replace("DatabaseServer=\"127.0.0.1,1433\"", "DatabaseServer=\"127.0.0.1," + sql.Server.Port + "\"").Replace("DatabasePassword=\"Belvovan1\"", "DatabasePassword=\"pw\""));
            // The farm must be loaded before the form, because DiscoverySetup finds the farm of
            // its queue through it.
            SPFarm.Load(Path.Combine(dir, "farm.xml"));
            new DataAccessObject(sql.Admin).CreateDiscoveryQueue();
            File.WriteAllText(Path.Combine(dir, "DiscoveryService.xml"), File.ReadAllText(Path.Combine(bin, "DiscoveryService.xml"))
                .Replace("Data Source=127.0.0.1;", "Data Source=127.0.0.1," + sql.Server.Port + ";").Replace("Password=Belvovan1", "Password=pw"));
            WriteServices("DiscoveryService");
            // The form is returned shown and not disposed; the caller's using block disposes it.
            var form = new DiscoverySetup.DiscoverySetupForm1();
            form.Show();
            return form;
        }

        /// <summary>The services file: each service's program in the temp folder, run as LocalSystem.</summary>
        private void WriteServices(params string[] names)
        {
            // One Service element per name, with PathName just the program's file name and an
            // empty description. Each call replaces the whole file.
            File.WriteAllText(Path.Combine(dir, "Services.xml"), "<Services>" + string.Concat(names.Select(name =>
                string.Format("<Service Name=\"{0}\" DisplayName=\"{0}\" Description=\"\" PathName=\"{0}.exe\" StartName=\"LocalSystem\" />", name))) + "</Services>");
        }

        private static T Control<T>(Form form, string name)
        {
            // For a missing name GetField returns null, so the call throws NullReferenceException;
            // a wrong T throws InvalidCastException.
            return (T)form.GetType().GetField(name, Any).GetValue(form);
        }
    }
}
