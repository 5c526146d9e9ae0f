using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
}
