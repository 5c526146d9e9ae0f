using System;
using System.Collections.Generic;
using cpLicensing.UtilityClasses;
using galsaRio.Logic;

namespace xcStandardLib
{
    /// <summary>
    /// The licence stamp: limits, features, expiry and the warnings worked out when it is checked.
    /// It is kept in the admin database as the serialized object (see Serialize).
    /// </summary>
    [Serializable]
    public class BelvovanValue
    {
        // Feature names and the one-letter codes the stamp's Features string holds. The letters are
        // those LicenseHelper.IsModuleSupported maps to pages; "I" is the compliance (PII) module.
        private static readonly Dictionary<string, string> features = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "CPMove", "M" },
            { "CPAlerts", "A" },
            { "CPAudit", "D" },
            { "Policies", "P" },
            { "Metadata", "T" },
            { "ChangeManager", "C" },
            { "CMReports", "R" },
            { "AuditOnly", "O" },
            { "Provisioning", "V" },
            { "PII", "I" },
            { "Migration", "G" }
        };

        public string id;
        public string type;
        public string ActivationKey;
        public string Features = "";
        public DateTime ExpirationTime;
        public DateTime MaintenanceExpirationTime;
        public DateTime DateWritten;
        public int limit;
        public int People;
        public int Users;
        public string LicenseMessage;

        public bool LicenseExpiryWarning;
        public int RemainingDaysForLicenseExpiry;
        public bool UserWarning;
        public bool ReactivationWarning;
        public int RemainingDaysForReactivation;

        public BelvovanValue()
        {
        }

        /// <summary>
        /// The stamp read back from its stored bytes. No bytes, or bytes that hold no stamp, is no licence.
        /// </summary>
        public BelvovanValue(byte[] stamp)
        {
            if (stamp == null || stamp.Length == 0)
            {
                throw new LicenseException("No license found.", LicenseException.LicenseExInfo.NoLicenseFoundInDB);
            }
            BelvovanValue va = xcActionStd.DeSerialize(stamp) as BelvovanValue;
            if (va == null)
            {
                throw new LicenseException("Invalid license.", LicenseException.LicenseExInfo.InvalidLicense);
            }
            id = va.id;
            type = va.type;
            ActivationKey = va.ActivationKey;
            Features = va.Features ?? "";
            ExpirationTime = va.ExpirationTime;
            MaintenanceExpirationTime = va.MaintenanceExpirationTime;
            DateWritten = va.DateWritten;
            limit = va.limit;
            People = va.People;
            Users = va.Users;
        }

        public BelvovanValue(DateTime expire, string packageLevelName, string dateWritten, int users, string features, int people, string activationKey)
        {
            ExpirationTime = expire;
            type = packageLevelName;
            if (!String.IsNullOrEmpty(dateWritten))
            {
                DateWritten = DateTime.Parse(dateWritten);
            }
            Users = users;
            Features = features ?? "";
            People = people;
            ActivationKey = activationKey;
        }

        public byte[] Serialize()
        {
            return xcActionStd.Serialize(this);
        }

        /// <summary>
        /// The code of a feature name; a name that is no feature has none ("").
        /// </summary>
        public static string getFeature(string name)
        {
            string code;
            if (name != null && features.TryGetValue(name, out code))
            {
                return code;
            }
            return "";
        }

        /// <summary>
        /// Every feature module: all codes but the audit-only restriction and the CM reports marker.
        /// </summary>
        public static string GetAllFeatures()
        {
            string all = "";
            foreach (string code in features.Values)
            {
                if (code != "O" && code != "R")
                {
                    all += code;
                }
            }
            return all;
        }

        /// <summary>
        /// Whether the module of a page (its URL or a module name) is licensed by this stamp's features.
        /// </summary>
        public bool isML(string modulePath)
        {
            return LicenseHelper.IsModuleSupported(Features, modulePath);
        }

        public void SetWarning(int users)
        {
            UserWarning = true;
            Users = users;
        }

        public void SetLicenseExpiryWarning(int days)
        {
            LicenseExpiryWarning = true;
            RemainingDaysForLicenseExpiry = days;
        }

        public void SetReactivationWarning(int days)
        {
            ReactivationWarning = true;
            RemainingDaysForReactivation = days;
        }
    }
}
