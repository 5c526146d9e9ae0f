/*
 * Holds one licence's limits, usage, dates, type, status and feature set, built from one of four
 * sources: a LicenseInfo with a customer name and custom fields, a LicenseInfoResponse, explicit
 * values, or a BelvovanValue. Features are kept as a name-to-value dictionary. They can be read
 * from custom fields or decoded from a compact letter string, and GetSupportedFeaturesAsString
 * encodes enabled entries back into letters. Custom fields also supply the SkipLicenseCheck flag.
 * PrintLicenseInfo turns the limits, usage, dates, type and letter-encoded features into a
 * newline-separated text summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brabefen.Licensing.LicenseServer.Service;
using xcStandardLib;
using Belvovan.CPCommon;
using CPLicensingCommon;


namespace Belvovan.Core.Logic.Details
{
    // Represents information included in a CPLicense
    [Serializable]
    public class CPLicenseInfo : ILicenseInfo
    {
        /// <summary>
        /// Most values are readonly and fixed by whichever constructor ran; limitedFarms,
        /// limitedUsers, the version fields, farmGUID and the database version fields can still
        /// change later through their setters.
        /// </summary>
        private readonly string licenseKey;
        private readonly LicenseType licenseType;
        private readonly LicenseStatus status;
        private readonly string customerName;
        private int limitedFarms;
        private double limitedUsers;
        private readonly DateTime expirationDate;
        private readonly int usedFarms;
        private readonly double usedUsers;
        private readonly DateTime lastSync;
        private readonly Dictionary<string, string> supportedFeatures;
        private readonly DateTime maintenanceExpiration;
        private readonly int offlineRevalidationDays;
        private int majorVersion;
        private int minorVersion;
        /// <summary>
        /// Only the LicenseInfoResponse constructor assigns this; in every other case it keeps its
        /// default until FARMGUID is set.
        /// </summary>
        private Guid farmGUID;
        private int dbMajor;
        private int dbMinor;

        private bool _skipLicenseCheck;

        //Constructors
        //C=ChangeManager; D=CPAudit; P=Policies; R=CMReports; T=Metadata; I=PII; X=Migration; O=AuditOnly; V=Provisioning
        //A=CPAlerts; M=CPMove

        public CPLicenseInfo(LicenseInfo licenseInfo, string customerName, CustomFields customFields)
        {
            // Limits are copied as received here, so a -1 from the source stays -1, unlike in the
            // LicenseInfoResponse constructor.
            licenseKey = licenseInfo.Key;
            limitedFarms = licenseInfo.LicensedServers;
            limitedUsers = licenseInfo.LicensedAdmins;
            expirationDate = licenseInfo.LicenseExpiration;
            offlineRevalidationDays = licenseInfo.OfflineRevalidationDays;
            maintenanceExpiration = licenseInfo.MaintenanceExpiration;
            usedFarms = licenseInfo.UsedServers;
            usedUsers = licenseInfo.UsedAdmins;
            // The sync time is the moment this object is built, in UTC, not a value taken from the
            // licence source.
            lastSync = DateTime.UtcNow;
            this.customerName = customerName;
            // CreateSupportedFeatures runs before GetSkipLicenseCheckValue, so custom fields with
            // duplicate names already fail here with ArgumentException.
            this.supportedFeatures = CreateSupportedFeatures(customFields);
            licenseType = licenseInfo.Type;
            status = licenseInfo.Status;
            this._skipLicenseCheck = GetSkipLicenseCheckValue(customFields);
        }

        public CPLicenseInfo(LicenseInfoResponse licenseInfoResponse)
        {
            licenseKey = licenseInfoResponse.License.Key;
            customerName = licenseInfoResponse.CustomerName;

            //because from the database and the web services we receive -1 for licenseInfo.LicensedServers we put the maximum value to chase away the exceptions that are bursting around
            limitedFarms = (licenseInfoResponse.License.LicensedServers == -1) ? int.MaxValue : licenseInfoResponse.License.LicensedServers;
            // limitedUsers is a double, so -1 becomes int.MaxValue converted to double; for
            // example a LicensedAdmins of -1 is stored as 2147483647.
            limitedUsers = (licenseInfoResponse.License.LicensedAdmins == -1) ? int.MaxValue : licenseInfoResponse.License.LicensedAdmins;

            expirationDate = licenseInfoResponse.License.LicenseExpiration;
            maintenanceExpiration = licenseInfoResponse.License.MaintenanceExpiration;
            offlineRevalidationDays = licenseInfoResponse.License.OfflineRevalidationDays;
            usedFarms = licenseInfoResponse.License.UsedServers;
            usedUsers = licenseInfoResponse.License.UsedAdmins;
            lastSync = DateTime.UtcNow;
            supportedFeatures = CreateSupportedFeatures(licenseInfoResponse.CustomFields);
            licenseType = licenseInfoResponse.License.Type;
            status = licenseInfoResponse.License.Status;

            // This is the only constructor that sets the farm GUID; it is built from the
            // response's Server value, and a value Guid cannot accept throws here.
            farmGUID = new Guid(licenseInfoResponse.Server);
            this._skipLicenseCheck = GetSkipLicenseCheckValue(licenseInfoResponse.CustomFields);
        }

        /// <summary>
        /// Features arrive as a letter string and are decoded by GetSupportedFeaturesFeature; Trim
        /// is called on it first, so a null string throws. This constructor leaves SkipLicenseCheck
        /// false and the farm GUID unset.
        /// </summary>
        public CPLicenseInfo(string licenseKey, int limitedFarms, double limitedUsers, DateTime expirationDate, DateTime maintenanceExpiration, int usedFarms, double usedUsers, DateTime lastSync, string customerName, string supportedFeaturesAsString, LicenseType type, LicenseStatus status, int offlineRevalidationDays = 0)
        {
            this.licenseKey = licenseKey;
            this.limitedFarms = limitedFarms;
            this.limitedUsers = limitedUsers;
            this.expirationDate = expirationDate;
            this.maintenanceExpiration = maintenanceExpiration;
            this.offlineRevalidationDays = offlineRevalidationDays;
            this.usedFarms = usedFarms;
            this.usedUsers = usedUsers;
            this.lastSync = lastSync;
            this.customerName = customerName;
            this.supportedFeatures = GetSupportedFeaturesFeature(supportedFeaturesAsString.Trim());
            this.licenseType = type;
            this.status = status;
        }

        /// <summary>
        /// Only the key, dates, features, user and farm limits, used users and type are filled;
        /// status, customer name, used farms, last sync and revalidation days keep their defaults.
        /// </summary>
        public CPLicenseInfo(BelvovanValue belvovanValue)
        {
            licenseKey = belvovanValue.ActivationKey;
            expirationDate = belvovanValue.ExpirationTime;
            supportedFeatures = GetSupportedFeaturesFeature(belvovanValue.Features.Trim());
            maintenanceExpiration = belvovanValue.MaintenanceExpirationTime;
            limitedUsers = belvovanValue.People;
            // The source's People value is the user limit, limit is the farm limit, and Users is
            // the used-user count.
            limitedFarms = belvovanValue.limit;
            usedUsers = belvovanValue.Users;
            // The type text is parsed by EnumExtensions.TryParseEnum straight into licenseType
            // through its out parameter; the boolean it returns is not looked at.
            EnumExtensions.TryParseEnum(belvovanValue.type, out licenseType, false);
        }

        public Guid FARMGUID
        {
            get { return farmGUID; }
            set { farmGUID = value; }
        }

        //Properties
        public string LicenseKey { get { return licenseKey; } }
        public LicenseType Type { get { return licenseType; } }
        public string TypeAsString { get { return licenseType.ToString(); } }
        public LicenseStatus Status { get { return status; } }
        public string StatusAsString { get { return status.ToString(); } }
        /// <summary>
        /// Only these two limits are settable among the licence values, so callers can adjust them
        /// after construction.
        /// </summary>
        public int LimitedFarms { get { return limitedFarms; } set { limitedFarms = value; } }
        public double LimitedUsers { get { return limitedUsers; } set { limitedUsers = value; } }
        public DateTime ExpirationDate { get { return expirationDate; } }
        public int OfflineRevalidationDays { get { return offlineRevalidationDays; } }
        public DateTime MaintenanceExpiration { get { return maintenanceExpiration; } }
        public int UsedFarms { get { return usedFarms; } }
        public double UsedUsers { get { return usedUsers; } }
        public DateTime LastSync { get { return lastSync; } }
        public string CustomerName { get { return customerName; } }
        public Dictionary<string, string> SupportedFeatures { get { return supportedFeatures; } }
        /// <summary>
        /// No constructor assigns the application or database version numbers; they stay zero until
        /// these setters are called.
        /// </summary>
        public int MajorVersion { get { return majorVersion; } set { majorVersion = value; } }
        public int MinorVersion { get { return minorVersion; } set { minorVersion = value; } }
		public int DBMajor { get { return this.dbMajor; } set { this.dbMajor = value; } }
        public int DBMinor { get { return this.dbMinor; } set { this.dbMinor = value; } }

        /// <summary>
        /// Skip the license check from database if this custom field in CP SA license is true. 
        /// This field is used for only CloudValidator testing purposes.
        /// </summary>
        public bool SkipLicenseCheck { get { return _skipLicenseCheck; } set { _skipLicenseCheck = value;} }

        /// <summary>
        /// Part of ILicenseInfo, but a licence read from the licence server carries no licence guid; any read throws.
        /// </summary>
        public Guid LicenseGuid
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Parse custom fields of SA license and return the value of this field
        /// </summary>
        /// <param name="customFields"></param>
        /// <returns></returns>
        private bool GetSkipLicenseCheckValue(CustomFields customFields)
        {
            bool skipLicenseCheck = false;
            // The name match is case-sensitive, and SingleOrDefault throws if more than one field
            // has this name.
            var customField = customFields.Fields.SingleOrDefault<CustomField>(field => field.Name == "SkipLicenseCheck");
            if (customField != null && !string.IsNullOrEmpty(customField.Value))
            {
                try
                {
                    // Convert.ToBoolean on a string accepts "true" or "false" in any letter case
                    // with surrounding whitespace; values such as "1" or "yes" throw and end up as
                    // false below.
                    skipLicenseCheck = Convert.ToBoolean(customField.Value);
                }
                catch (Exception)
                {
                    // If value cannot be converted to bool, don't skip license check
                    skipLicenseCheck = false;
                }
            }
            return skipLicenseCheck;
        }

        //Private 
        private Dictionary<string, string> CreateSupportedFeatures(CustomFields customFields)
        {
            // Every custom field is copied with its raw value, including non-feature fields such
            // as SkipLicenseCheck, and a repeated name makes Add throw.
            Dictionary<string, string> supportedFeatures = new Dictionary<string, string>();
            foreach (CustomField field in customFields.Fields)
            {
                 supportedFeatures.Add(field.Name, field.Value);
            }

            return supportedFeatures;
        }
        public string GetSupportedFeaturesAsString()
        {
            // Only entries whose value is "true" in any letter case contribute a letter, and names
            // GetSupportedFeature does not know add nothing. For example {CPAudit: "True",
            // Policies: "false", SkipLicenseCheck: "true"} gives "D".
            string returner = "";

            if (supportedFeatures != null)
            {
                foreach (KeyValuePair<string,string> features in supportedFeatures)
                {
                    if (features.Value != null && features.Value.ToLower() == "true")
                    {
                        returner += GetSupportedFeature(features.Key.Trim());
                    }				
                }
            }

            return returner;
        }

        private string GetSupportedFeature(string featureName)
        {
            // Names must match exactly, case included, and map to the letters listed in the
            // constructor comment; anything else returns an empty string so it drops out of the
            // encoded string.
            if (featureName == "CPAlerts")
                return "A";
            else if (featureName == "CPMove")
                return "M";
            else if (featureName == "CPAudit")
                return "D";
            else if (featureName == "Policies")
                return "P";
            else if (featureName == "Metadata")
                return "T";
            else if (featureName == "ChangeManager")
                return "C";
            else if (featureName == "CMReports")
                return "R";
            else if (featureName == "Migration")
                return "X";
            else if (featureName == "AuditOnly")
                return "O";
            else if (featureName == "Provisioning")
                return "V";
            else if (featureName == "PII")
                return "I";
            return "";
        }


        private Dictionary<string, string> GetSupportedFeaturesFeature(string supportedFeatureAsString)
        {
            // Decoding is case-sensitive: only the capital letters below add a feature with value
            // "true", and any other character, including lowercase letters, is skipped. For
            // example "DPX" yields CPAudit, Policies and Migration.
            Dictionary<string, string> features = new Dictionary<string, string> ();

            foreach (char c in supportedFeatureAsString)
            {
                switch (c)
                {
                    // A letter repeated in the input, such as "AA", makes the second Add throw
                    // ArgumentException because the key already exists.
                    case 'A' :
                        features.Add("CPAlerts", "true");
                        break;
                    // B, N, Q, S, U and W are accepted but add no feature, so they are lost when
                    // GetSupportedFeaturesAsString encodes the dictionary again.
                    case 'B' :
                        break;
                    case 'C' :
                        features.Add("ChangeManager", "true");
                        break;
                    case 'D' :
                        features.Add("CPAudit", "true");
                        break;
                    case 'I' :
                        features.Add("PII", "true");
                        break;
                    case 'M' :
                        features.Add("CPMove", "true");
                        break;
                    case 'N':
                        break;
                    case 'O' :
                        features.Add("AuditOnly", "true");
                        break;
                    case 'P' :
                        features.Add("Policies", "true");
                        break;
                    case 'Q':
                        break;
                    case 'R' :
                        features.Add("CMReports", "true");
                        break;
                    case 'S':
                        break;
                    case 'T' :
                        features.Add("Metadata", "true");
                        break;
                    case 'U':
                        break;
                    case 'V' :
                        features.Add("Provisioning", "true");
                        break;
                    case 'W':
                        break;
                    case 'X' :
                        features.Add("Migration", "true");
                        break;
                }            
            }

            return features;
        }
        /// <summary>
        /// Values are read through the public properties, so limits that were mapped from -1 print
        /// as 2147483647, and features appear in their letter form.
        /// </summary>
        public String PrintLicenseInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("ControlPoint for SharePoint Administrator License:\n");
            sb.AppendFormat("LimitedFarms = {0}\n", LimitedFarms);
            sb.AppendFormat("UsedFarms = {0}\n", UsedFarms);
            sb.AppendFormat("LimitedUsers = {0}\n", LimitedUsers);
            sb.AppendFormat("UsedUsers = {0}\n", UsedUsers);
            sb.AppendFormat("LicenseExpiration = {0}\n", ExpirationDate);
            sb.AppendFormat("MaintenanceExpiration = {0}\n", MaintenanceExpiration);
            sb.AppendFormat("Type = {0}\n", Type);
            sb.AppendFormat("Features = {0}\n)", GetSupportedFeaturesAsString());
            return sb.ToString();
        }
    }
}
