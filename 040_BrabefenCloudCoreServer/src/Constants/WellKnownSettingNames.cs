/*
 * Names of the configuration sections and settings the server reads. The first three name section
 * files ending in .config, and the rest are setting keys. The units of the threshold and interval
 * settings are written into their key names.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Constants
{
    public struct WellKnownSettingNames
    {
        public const string DiagnosticSection = "systemDiagnostics.config";
        public const string MailSettingsSmtpSection = "mailSettingsSmtp.config";
        public const string UnitySection = "unity.config";

        public const string Environment = "environment";
        public const string SqlStorage = "SqlStorage";
        public const string InstanceStorage = "InstanceStorage";
        public const string GuestList = "GuestList";
        public const string StalledWorkerThresholdInSeconds = "StalledWorkerThresholdInSeconds";
        public const string StalledJobThresholdInMinutes = "StalledJobThresholdInMinutes";
        public const string JobPollingIntervalInSeconds = "JobPollingIntervalInSeconds";
        public const string BrabefenTokenUri = "BrabefenTokenUri";
        /// <summary>
        /// The key is "AuthThumbprint", without the prefix the member name has.
        /// </summary>
        public const string BrabefenAuthThumbprint = "AuthThumbprint";
        public const string EngineServiceName = "EngineServiceName";
    }
}
