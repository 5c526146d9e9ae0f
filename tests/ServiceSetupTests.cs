using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 007_DiscoverySetup and 030_CASetup from their forms' Load: they find their services through the service
    /// control manager stand-in, here given a services file (SERVICES_FILE) in a temp folder. The forms need an X
    /// display: DISPLAY, or an Xvfb Display starts.
    /// </summary>
    public class ServiceSetupTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ServiceSetupTests" + Guid.NewGuid().ToString("N"));

        public ServiceSetupTests()
        {
            Display.Ensure();
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SERVICES_FILE", Path.Combine(dir, "Services.xml"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SERVICES_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DiscoverySetupShowsTheServiceSettingsAndStartsAndStopsIt()
        {
            foreach (string file in new[] { "DiscoveryService.exe", "DiscoveryService.exe.config", "DiscoveryService.xml", "SampleFarm.xml", "xcAdmin.dll", "Microsoft.SharePoint.dll", "System.Management.Automation.dll", "System.Management.Automation.Pipeline.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            WriteServices("DiscoveryService");
            using (var form = new DiscoverySetup.DiscoverySetupForm1())
            {
                form.Show();
                Assert.StartsWith("Data Source=127.0.0.1;", Control<TextBox>(form, "txtSQLConnection").Text);
                Control<ToolStripButton>(form, "tsbService").PerformClick();
                Assert.Equal(Path.Combine(dir, "DiscoveryService.exe"), Control<TextBox>(form, "txtPath").Text);
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);

                Assert.Empty(DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStart").PerformClick()));
                Assert.Equal("Running", Control<Label>(form, "lblServiceStatus").Text);
                Assert.Empty(DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStop").PerformClick()));
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);
            }
            string log = File.ReadAllText(Directory.GetFiles(dir, "DiscoveryService*.log")[0]);
            Assert.Contains("DiscoveryService Started", log);
            Assert.Contains("DiscoveryService Stopped", log);
        }

        [Fact]
        public void CASetupShowsBothServicesSettingsAndItsStartReportsTheMissingProgram()
        {
            File.WriteAllText(Path.Combine(dir, "CPCAUploadService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAUploadService.xml")).Replace("<TimeStartDelay>0<", "<TimeStartDelay>7<"));
            File.WriteAllText(Path.Combine(dir, "CPCAResultsService.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAResultsService.xml")).Replace("<TimeStartDelay>0<", "<TimeStartDelay>9<"));
            WriteServices("CPCAUploadService", "CPCAResultsService");
            using (var form = new CASetup.frmCASetup())
            {
                form.Show();
                Assert.Equal("7", Control<TextBox>(form, "txtUploadDelay").Text);
                Assert.Equal("9", Control<TextBox>(form, "txtResultsDelay").Text);
                Control<ToolStripButton>(form, "tsbUpLoadService").PerformClick();
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);

                List<string> dialogs = DiscoverySetupTests.Dialogs(() => Control<Button>(form, "btnStart").PerformClick());
                Assert.Equal(new[] { "Error: Cannot start service CPCAUploadService on computer '.'. Cannot find the specified file" }, dialogs);
                Assert.Equal("Stopped", Control<Label>(form, "lblServiceStatus").Text);
            }
        }

        /// <summary>The services file: each service's program in the temp folder, run as LocalSystem.</summary>
        private void WriteServices(params string[] names)
        {
            File.WriteAllText(Path.Combine(dir, "Services.xml"), "<Services>" + string.Concat(names.Select(name =>
                string.Format("<Service Name=\"{0}\" DisplayName=\"{0}\" Description=\"\" PathName=\"{0}.exe\" StartName=\"LocalSystem\" />", name))) + "</Services>");
        }

        private static T Control<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, Any).GetValue(form);
        }
    }
}
