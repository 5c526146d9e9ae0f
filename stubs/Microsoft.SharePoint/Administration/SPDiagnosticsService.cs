// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsService: the farm's ULS settings; the
// log folder is the farm file's LogLocation (default: SPLogs under the temp folder).
using System;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPDiagnosticsService : SPDiagnosticsServiceBase
    {
        private SPDiagnosticsService(SPFarm farm) : base("SPDiagnosticsService", farm)
        {
            LogsToKeep = 14;
        }

        public static SPDiagnosticsService Local
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                SPDiagnosticsService service = farm.Services.GetValue<SPDiagnosticsService>();
                if (service == null)
                {
                    service = new SPDiagnosticsService(farm);
                    service.LogLocation = string.IsNullOrEmpty(farm.LogLocation) ? Path.Combine(Path.GetTempPath(), "SPLogs") : farm.LogLocation;
                    farm.Services.Add(service);
                }
                return service;
            }
        }

        public string LogLocation { get; set; }
        public int LogsToKeep { get; set; }

        internal string CurrentLogFile
        {
            get { return Path.Combine(LogLocation, Environment.MachineName + "-" + DateTime.Now.ToString("yyyyMMdd") + ".log"); }
        }

        /// <summary>The diagnostics settings of the farm, as the farm's local service holds them.</summary>
        public SPDiagnosticsService(string name, SPFarm farm) : base(string.IsNullOrEmpty(name) ? "SPDiagnosticsService" : name, farm)
        {
            LogLocation = Local.LogLocation;
            LogsToKeep = Local.LogsToKeep;
            DaysToKeepLogs = Local.DaysToKeepLogs;
        }

        private int daysToKeepLogs = 14;

        /// <summary>How many days of trace logs are kept.</summary>
        public int DaysToKeepLogs { get { return daysToKeepLogs; } set { daysToKeepLogs = value; } }
    }
}
