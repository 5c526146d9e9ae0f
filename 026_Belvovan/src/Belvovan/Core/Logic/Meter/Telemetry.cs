using System;
using ControlPoint.ThirdPartyWrapper;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Meter
{
    /// <summary>
    /// Opt-in usage telemetry. The "Telemetry" setting holds the administrator's choice: "true" opts in,
    /// any other value opts out, and no value means nobody has chosen yet. Nothing is sent unless the
    /// farm opted in.
    /// </summary>
    public static class Telemetry
    {
        public enum TripleState
        {
            Uninitialized,
            Enabled,
            Disabled
        }

        public const string SettingName = "Telemetry";
        private const int QueueSize = 100;
        private const int HighWater = 50;
        private static bool started;

        public static TripleState GetTelemetryState()
        {
            string value = CoreCommon.getAppSettings(SettingName);
            if (string.IsNullOrEmpty(value) || value.Trim().Length == 0)
                return TripleState.Uninitialized;
            return SNames.IsTrue(SettingName) ? TripleState.Enabled : TripleState.Disabled;
        }

        /// <summary>True only when the farm opted in.</summary>
        public static bool OptIn
        {
            get { return GetTelemetryState() == TripleState.Enabled; }
        }

        public static void StartApplication()
        {
            if (started || !OptIn)
                return;
            // The product's version is the version of this assembly.
            TelemetryPreemptive.CPVersion = typeof(Telemetry).Assembly.GetName().Version.ToString();
            TelemetryPreemptive.ApplicationStart(TelemetryPreemptive.CPVersion, Environment.MachineName, QueueSize, HighWater);
            started = true;
        }

        public static void StopApplication()
        {
            if (!started)
                return;
            started = false;
            TelemetryPreemptive.ApplicationStop();
        }
    }
}
