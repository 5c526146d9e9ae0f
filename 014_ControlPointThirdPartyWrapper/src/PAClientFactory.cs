/*
 * Lazily builds one shared telemetry client with fixed application metadata and a PALogger. The
 * factory reads TelemetryPreemptive.CPVersion and SerialNumber only on the first call, so they
 * must be set before then. Later changes to them do not reach the cached client.
 */
using System;
using PreEmptive.Analytics.NET;
using PreEmptive.Analytics.Common;
using System.Diagnostics;
using galsaRio.Logic;

namespace ControlPoint.ThirdPartyWrapper
{
    public class PAClientFactory
    {
        /// <summary>
        /// Gates every message the telemetry library logs through PALogger.
        /// </summary>
        public static TraceSwitch PATrace = new TraceSwitch("PATrace", "Trace call home");
        private static PAClient Client = null;
        //init with your PreEmptive Configuration ID, defined in the constructor of the first call to GetPAClient()
        public static PAClient GetPAClient()
        {
            if (Client == null)
            {
                Guid conf = new Guid("00000000-0000-0000-0000-000000000000");
                Guid apptoken = new Guid("00000000-0000-0000-0000-000000000000");
                Configuration config = new Configuration(conf, apptoken);
                config.CompanyName = "Brabefen - ControlPoint";
                config.ApplicationName = "ControlPoint for SharePoint Administrators";
                config.ApplicationType = "ASP.NET";
                config.ApplicationVersion = TelemetryPreemptive.CPVersion;
                config.Endpoint = "telemetry.brabefen.com";
                config.UseSSL = true;
                // An app setting "RIS" equal to "true", in any letter case, switches to the
                // alternate endpoint with SSL off. Any other value keeps the default endpoint.
                if (galsaRio.Logic.CoreCommon.getAppSettings("RIS").ToLower() == "true")
                {
                    config.Endpoint = "message.runtimeintelligence.com/PreEmptive.Web.Services.Messaging/MessagingServiceV2.asmx";
                    config.UseSSL = false;
                }
                config.FullData = false;

                config.InstanceID = TelemetryPreemptive.SerialNumber;
                ILogger logger = new PALogger();
                Client = new PAClient(config, logger);
            }
            return Client;
        }
    }
}
