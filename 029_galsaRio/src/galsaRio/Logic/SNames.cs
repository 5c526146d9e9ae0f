using System;

namespace galsaRio.Logic
{
    /// <summary>
    /// Names of on/off settings (switches), and the checks that read them through
    /// CoreCommon.getAppSettings: the ControlPoint Settings list first, then the config file.
    /// </summary>
    public static class SNames
    {
        public const string NoDashboard = "NoDashboard";
        public const string TestLicSvr = "TestLicSvr";
        public const string ReplaceNDash = "ReplaceNDash";
        public const string ProcessAllADGroupNames = "ProcessAllADGroupNames";
        public const string TurnOffCSOMThrottling = "TurnOffCSOMThrottling";
        public const string RunNightlyDiscoveryInSandbox = "RunNightlyDiscoveryInSandbox";
        public const string PureSP = "PureSP";
        public const string ParallelProcs = "ParallelProcs";
        public const string ParallelProcSites = "ParallelProcSites";
        public const string OrphanDeleteBatchSize = "OrphanDeleteBatchSize";

        /// <summary>True when the setting holds "true", in any case.</summary>
        public static bool IsTrue(string name)
        {
            return IsThisSetting(name, "true");
        }

        /// <summary>The setting read as a boolean; a missing or unreadable value gives the default, false.</summary>
        public static bool IsTrueOrDefault(string name)
        {
            bool value;
            return bool.TryParse((CoreCommon.getAppSettings(name) ?? "").Trim(), out value) && value;
        }

        /// <summary>True when the setting holds the given value, in any case.</summary>
        public static bool IsThisSetting(string name, string value)
        {
            return string.Equals((CoreCommon.getAppSettings(name) ?? "").Trim(), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
