using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// The service's worker thread: a timer that runs ServiceWorker.TimerProc after the start
    /// delay and then every check cycle, with the settings of DiscoveryService.xml beside the exe.
    /// </summary>
    internal class ServiceThread
    {
        /// <summary>Custom command that asks for a discovery run now (sent by the setup program).</summary>
        private const int RunDiscoveryNowCommand = 222;

        private Timer _timer;
        private readonly ServiceWorker _worker = new ServiceWorker();

        /// <summary>
        /// The service's settings file: the executable's path with .xml in place of .exe.
        /// </summary>
        internal static string ConfigFileName
        {
            get
            {
                string exe = Assembly.GetExecutingAssembly().Location;
                return Path.ChangeExtension(exe, ".xml");
            }
        }

        /// <summary>
        /// Reads DiscoveryService.xml on every call, so changes saved by the setup program apply
        /// on the next run. Without the file every setting keeps its default (no connection
        /// string, so no run).
        /// </summary>
        internal ServiceConfig _getXmlConfig()
        {
            ServiceConfig cfg = new ServiceConfig();
            if (File.Exists(ConfigFileName))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
                using (TextReader reader = new StreamReader(ConfigFileName))
                {
                    cfg = (ServiceConfig)xs.Deserialize(reader);
                }
            }

            if (cfg.timersettings == null) cfg.timersettings = new TimerSettings();
            if (cfg.PermsSettings == null) cfg.PermsSettings = new PermissionsSettings();
            if (cfg.AnalSettings == null) cfg.AnalSettings = new AnalyticsSettings();
            if (cfg.RunSettings == null) cfg.RunSettings = new DiscoveryRunSettings();
            if (cfg.Switches == null) cfg.Switches = new TraceConfigSwitches();
            if (cfg.O365Settings == null) cfg.O365Settings = new HostedSettings();
            return cfg;
        }

        internal void Start(string action)
        {
            TimerSettings ts = _getXmlConfig().timersettings;
            Log.Instance.WriteLine(String.Format("DiscoveryService {0}: first check in {1} s, then every {2} s", action, ts.TimeStartDelay, ts.TimeCheckCycle), true);
            Log.Instance.Close();

            _timer = new Timer(_worker.TimerProc, this, TimeSpan.FromSeconds(ts.TimeStartDelay), TimeSpan.FromSeconds(ts.TimeCheckCycle));
        }

        /// <summary>
        /// Stops the timer, then waits up to TimeStopTimeout seconds for a run in progress (which
        /// holds this object's lock) to end.
        /// </summary>
        internal void Stop(string action)
        {
            TimerSettings ts = _getXmlConfig().timersettings;
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            if (Monitor.TryEnter(this, TimeSpan.FromSeconds(ts.TimeStopTimeout)))
                Monitor.Exit(this);

            Log.Instance.WriteLine(String.Format("DiscoveryService {0}", action), true);
            Log.Instance.Close();
        }

        /// <summary>
        /// 222 runs the check now (the setup program's Run Now); other commands are ignored.
        /// </summary>
        internal void CustomCommand(int command)
        {
            if (command == RunDiscoveryNowCommand && _timer != null)
            {
                TimerSettings ts = _getXmlConfig().timersettings;
                _timer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(ts.TimeCheckCycle));
            }
        }
    }
}
