/*
 * Routes the telemetry library's error, info and warning messages to LoggingUtil traces at the
 * matching TraceLevel, all gated by PAClientFactory.PATrace.
 */
using PreEmptive.Analytics.Common;
using System.Diagnostics;
using Belvovan.CPCommon;

namespace ControlPoint.ThirdPartyWrapper
{
    public class PALogger : ILogger
    {
        public void LogError(string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Error, message, PAClientFactory.PATrace);
        }

        public void LogInfo(string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, message, PAClientFactory.PATrace);
        }

        public void LogWarning(string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Warning, message, PAClientFactory.PATrace);
        }
    }
}
