using System;

namespace galsaRio.Logic
{
    /// <summary>
    /// Names of ControlPoint settings and tests of their values; a setting's value comes from
    /// CoreCommon.getAppSettings.
    /// </summary>
    public static class SNames
    {
        public const string ReplaceNDash = "ReplaceNDash";

        /// <summary>True when the setting's value is "true", in any case.</summary>
        public static bool IsTrue(string settingName)
        {
            return IsThisSetting(settingName, "true");
        }

        /// <summary>True when the setting's value, trimmed, equals the given value, in any case.</summary>
        public static bool IsThisSetting(string settingName, string value)
        {
            string setting = CoreCommon.getAppSettings(settingName);
            return setting != null && string.Equals(setting.Trim(), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
