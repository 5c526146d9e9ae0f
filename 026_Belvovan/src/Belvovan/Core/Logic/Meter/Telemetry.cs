using System;
using galsaRio.Logic;
using ControlPoint.ThirdPartyWrapper;

namespace Belvovan.Core.Logic.Meter
{
    /// <summary>
    /// The usage telemetry switch. The setting "Telemetry" holds the administrator's choice:
    /// "true" opts in, "false" opts out, no value means nobody has chosen yet. Nothing is sent
    /// unless the farm has opted in.
    /// </summary>
    public static class Telemetry
    {
        public enum TripleState
        {
            Uninitialized,
            Enabled,
            Disabled
        }

        private static bool started;

        public static TripleState GetTelemetryState()
        {
            string value = (CoreCommon.getAppSettings("Telemetry") ?? "").Trim();
            if (value.Length == 0)
                return TripleState.Uninitialized;
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ? TripleState.Enabled : TripleState.Disabled;
        }

        public static bool OptIn
        {
            get { return GetTelemetryState() == TripleState.Enabled; }
        }

        public static void StartApplication()
        {
            if (started || !OptIn)
                return;
            TelemetryPreemptive.ApplicationStart(typeof(Telemetry).Assembly.GetName().Version.ToString(), Environment.MachineName, 100, 80);
            started = true;
        }

        public static void StopApplication()
        {
            if (!started)
                return;
            TelemetryPreemptive.ApplicationStop();
            started = false;
        }
    }
}
