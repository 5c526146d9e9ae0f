using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ConfigFrameWork;
using Logger;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>002_Logger: the weekly log file, its 10 MB roll-over and the trace filter read from the service's XML.</summary>
    public class LoggerTests
    {
        [Fact]
        public void WritesRollsAndFiltersBySwitch()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logger" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Log.AppPath = Path.Combine(dir, "Svc.exe");
                var cfg = new ServiceConfig();
                cfg.Switches.GeneralTrace = (int)TraceLevel.Info;
                cfg.Switches.DatabaseTiming = (int)TraceLevel.Off;
                ServiceConfiguration.updateXmlConfig(cfg, Log.AppPath);

                Log.WriteTrace(TraceLevel.Info, "info kept", ServiceConfiguration.TraceSwitches.GeneralTrace);
                Log.WriteTrace(TraceLevel.Verbose, "verbose dropped", ServiceConfiguration.TraceSwitches.GeneralTrace);
                Log.WriteTrace(TraceLevel.Error, "timing dropped", ServiceConfiguration.TraceSwitches.DatabaseTiming);
                Log.WriteTrace(TraceLevel.Error, "unmapped dropped", ServiceConfiguration.TraceSwitches.DataLayer);

                string logs = Path.Combine(dir, "Logs");
                string file = Directory.GetFiles(logs).Single();
                Assert.Matches(@"Svc\d+[A-Za-z]+\d{4}\.log$", file);
                string text = File.ReadAllText(file);
                Assert.Contains("GeneralTrace,Info,info kept", text);
                Assert.DoesNotContain("dropped", text);

                using (var fs = new FileStream(file, FileMode.Open)) fs.SetLength(10000000);
                Log.WriteLine("after roll-over");
                Assert.Equal(2, Directory.GetFiles(logs).Length);
                Assert.EndsWith("after roll-over" + Environment.NewLine, File.ReadAllText(file));
                Assert.Equal(10000000, new FileInfo(Directory.GetFiles(logs).Single(f => f != file)).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>030_CASetup: the form shows a service's XML settings and its OK writes the edited ones back
    /// (needs an X display, e.g. Xvfb). The service paths come from the service control manager, which
    /// Mono lacks, so the test gives the form the path the load handler would have found.</summary>
    public class CASetupTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        static void Set(object o, string name, object value)
        {
            o.GetType().GetProperty(name, Any).SetValue(o, value);
        }

        [Fact]
        public void LoadsAndSavesTheUploadServiceSettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "casetup" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "CPCAUploadService.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPCAUploadService.xml"), Path.Combine(dir, "CPCAUploadService.xml"));
            var form = new CASetup.frmCASetup();
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "CASetup_Load");
            try
            {
                form.Show();
                ServiceConfig cfg = ServiceConfiguration.GetXmlConfig(exe);
                Set(form, "UploadServicePath", exe);
                Set(form, "uploadServicesCfg", cfg);
                var grid = Field<DataGridView>(form, "dgvUploadTraceSettings");
                Call(form, "PopulateTraceSettings", grid, cfg);
                Call(form, "SetThreadControls", cfg, Field<ComboBox>(form, "cbUploadThread"), Field<TextBox>(form, "txtUploadDelay"), Field<TextBox>(form, "txtUploadInterval"));
                Assert.Equal("1000", Field<TextBox>(form, "txtUploadInterval").Text);
                // the change tracker the load handler would have made (DiscoverySetup.FormControlChangeTracker, compiled into CASetup)
                var tracker = form.GetType().GetField("_dirtyTracker", Any);
                tracker.SetValue(form, Activator.CreateInstance(tracker.FieldType, form, new List<string>()));

                Field<ComboBox>(form, "cbUploadThread").SelectedValue = "3";
                Field<TextBox>(form, "txtUploadDelay").Text = "7";
                ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Single(r => (string)r["SwitchText"] == "GeneralTrace")["SwitchValue"] = 4;
                Call(form, "btnOk_Click", null, null);

                ServiceConfig saved = ServiceConfiguration.GetXmlConfig(exe);
                Assert.Equal(3, saved.Settings.NumberOfThreads);
                Assert.Equal(7, saved.Settings.timersettings.TimeStartDelay);
                Assert.Equal(1000, saved.Settings.timersettings.TimeCheckCycle);
                Assert.Equal(4, saved.Switches.GeneralTrace);
                Assert.Equal(1, saved.Switches.DatabaseTiming);
                Assert.Single(Directory.GetFiles(dir, "*.xml"));
            }
            finally
            {
                form.Dispose();
                Directory.Delete(dir, true);
            }
        }
    }
}
