using System.Diagnostics;

namespace ConfigFrameWork
{
    /// <summary>
    /// Root of a content-analysis service's XML file (CPCAUploadService.xml, CPCAResultsService.xml),
    /// read and written by ServiceConfiguration.
    /// </summary>
    public class ServiceConfig
    {
        public ServiceSettings Settings { get; set; }

        public string ConnectionString { get; set; }

        public TraceConfigSwitches Switches { get; set; }

        public HostedSettings O365Settings { get; set; }

        public ServiceConfig()
        {
            Settings = new ServiceSettings();
            ConnectionString = "";
            Switches = new TraceConfigSwitches();
            O365Settings = new HostedSettings();
        }
    }

    /// <summary>
    /// Worker threads and the timer of one service. The defaults are the ones the setup form shows
    /// before a file is read.
    /// </summary>
    public class ServiceSettings
    {
        public int NumberOfThreads { get; set; }

        public TimerSettings timersettings { get; set; }

        public ServiceSettings()
        {
            NumberOfThreads = 1;
            timersettings = new TimerSettings();
        }
    }

    public class TimerSettings
    {
        public int TimeCheckCycle { get; set; }
        public int TimeStartDelay { get; set; }

        public TimerSettings()
        {
            TimeCheckCycle = 1000;
            TimeStartDelay = 0;
        }
    }

    /// <summary>
    /// Trace levels (0 Off to 4 Verbose) of the two switches the logger reads.
    /// </summary>
    public class TraceConfigSwitches
    {
        public int GeneralTrace { get; set; }

        public int DatabaseTiming { get; set; }

        public TraceConfigSwitches()
        {
            GeneralTrace = (int)TraceLevel.Error;
            DatabaseTiming = (int)TraceLevel.Error;
        }
    }

    public class HostedSettings
    {
        public string HostedConfigUrl { get; set; }
        public string HostedCentralUrl { get; set; }
        public string HostedUserCredentials { get; set; }
        public string HostedUserPassword { get; set; }

        public HostedSettings()
        {
            HostedConfigUrl = "";
            HostedCentralUrl = "";
            HostedUserCredentials = "";
            HostedUserPassword = "";
        }
    }
}
