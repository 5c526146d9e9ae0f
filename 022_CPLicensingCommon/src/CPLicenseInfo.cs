/*
 * Holds a snapshot of a license's limits, usage, dates, type, status and enabled features, built
 * from a license-server response, a service LicenseInfo object, or previously stored values. Five
 * constructors fill the same private fields. The two server-based ones stamp the sync time with
 * the current UTC time and read both features and the skip flag from custom fields, while the
 * stored-value ones decode features from a string with one letter per feature. GetSupportedFeature
 * and GetSupportedFeaturesFeature are the two directions of that letter code.
 * GetSupportedFeaturesAsString and PrintLicenseInfo turn the features back into text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Brabefen.Licensing.LicenseServer.Service;

namespace CPLicensingCommon
{
    /// <summary>
    /// Provides generic information about the current ControlPoint licensing status and edition.
    /// </summary>
    [Serializable]
    public class CPLicenseInfo : ILicenseInfo
    {
        #region Private Fields

        private readonly string _licenseKey;
        private readonly LicenseType _licenseType;
        private readonly LicenseStatus _status;
        private readonly string _customerName;
        /// <summary>
        /// Farm and user limits are not readonly because LimitedFarms and LimitedUsers have
        /// setters; the server-response constructor stores Int32.MaxValue here when the server
        /// sends -1.
        /// </summary>
        private int _limitedFarms;
        private double _limitedUsers;
        private readonly DateTime _expirationDate;
        private readonly int _usedFarms;
        private readonly double _usedUsers;
        /// <summary>
        /// Set to DateTime.UtcNow by the two server-based constructors; the stored-value
        /// constructors take it from the caller, and the letter-code constructor leaves it at
        /// DateTime.MinValue.
        /// </summary>
        private readonly DateTime _lastSync;
        /// <summary>
        /// Maps feature name to value, usually "true"; only entries whose value is "true" in any
        /// letter case count as enabled in GetSupportedFeaturesAsString.
        /// </summary>
        private readonly Dictionary<string, string> _supportedFeatures;
        private readonly DateTime _maintenanceExpiration;

        private readonly int _offlineRevalidationDays;

        /// <summary>
        /// Version numbers, farm GUID, database version and the skip flag are set only by some
        /// constructors or through their setters, so they may stay at zero, Guid.Empty or false.
        /// </summary>
        private int _majorVersion;
        private int _minorVersion;
        private Guid _farmGUID;


        private int _dbMajor;
        private int _dbMinor;
        private bool _skipLicenseCheck;

        #endregion

        #region Constructors

        /// <summary>
        /// Copies limits, usage and dates from the service object without remapping -1, and leaves
        /// the farm GUID and version numbers unset. Features and the skip flag come from the same
        /// custom fields, so a SkipLicenseCheck field also appears as an entry in
        /// SupportedFeatures.
        /// </summary>
        public CPLicenseInfo(LicenseInfo licenseInfo, string customerName, CustomFields customFields)
        {
            _licenseKey = licenseInfo.Key;
            _limitedFarms = licenseInfo.LicensedServers;
            _limitedUsers = licenseInfo.LicensedAdmins;
            _expirationDate = licenseInfo.LicenseExpiration;
            _offlineRevalidationDays = licenseInfo.OfflineRevalidationDays;
            _maintenanceExpiration = licenseInfo.MaintenanceExpiration;
            _usedFarms = licenseInfo.UsedServers;
            _usedUsers = licenseInfo.UsedAdmins;
            _lastSync = DateTime.UtcNow;
            _customerName = customerName;
            _supportedFeatures = CreateSupportedFeatures(customFields);
            _licenseType = licenseInfo.Type;
            _status = licenseInfo.Status;
            _skipLicenseCheck = GetSkipLicenseCheckValue(customFields);
        }


        public CPLicenseInfo(LicenseInfoResponse licenseInfoResponse)
        {
            _licenseKey = licenseInfoResponse.License.Key;
            _customerName = licenseInfoResponse.CustomerName;
            // A server value of -1 is replaced by Int32.MaxValue: LicensedServers -1 stores
            // 2147483647, while 5 stores 5. The next line does the same for admins, stored as a
            // double.
            _limitedFarms = licenseInfoResponse.License.LicensedServers == -1 ? Int32.MaxValue : licenseInfoResponse.License.LicensedServers;
            _limitedUsers = licenseInfoResponse.License.LicensedAdmins == -1 ? Int32.MaxValue : licenseInfoResponse.License.LicensedAdmins;
            _expirationDate = licenseInfoResponse.License.LicenseExpiration;
            _maintenanceExpiration = licenseInfoResponse.License.MaintenanceExpiration;
            _offlineRevalidationDays = licenseInfoResponse.License.OfflineRevalidationDays;
            _usedFarms = licenseInfoResponse.License.UsedServers;
            _usedUsers = licenseInfoResponse.License.UsedAdmins;
            _lastSync = DateTime.UtcNow;
            _supportedFeatures = CreateSupportedFeatures(licenseInfoResponse.CustomFields);
            _licenseType = licenseInfoResponse.License.Type;
            _status = licenseInfoResponse.License.Status;
            // Server must be a GUID string; new Guid throws FormatException on other text and
            // ArgumentNullException on null, which aborts construction.
            _farmGUID = new Guid(licenseInfoResponse.Server);
            _skipLicenseCheck = GetSkipLicenseCheckValue(licenseInfoResponse.CustomFields);
        }

        /// <summary>
        /// Rebuilds an object from stored values. supportedFeaturesAsString must not be null
        /// because Trim is called on it, and it is decoded letter by letter, so "AP" gives CPAlerts
        /// and Policies set to "true". Farm GUID, version numbers and the skip flag stay at their
        /// defaults.
        /// </summary>
        public CPLicenseInfo(string licenseKey, int limitedFarms, double limitedUsers, DateTime expirationDate, DateTime maintenanceExpiration, int usedFarms, double usedUsers, DateTime lastSync, string customerName, string supportedFeaturesAsString, LicenseType type, LicenseStatus status, int offlineRevalidationDays = 0)
        {
            _licenseKey = licenseKey;
            _limitedFarms = limitedFarms;
            _limitedUsers = limitedUsers;
            _expirationDate = expirationDate;
            _maintenanceExpiration = maintenanceExpiration;
            _offlineRevalidationDays = offlineRevalidationDays;
            _usedFarms = usedFarms;
            _usedUsers = usedUsers;
            _lastSync = lastSync;
            _customerName = customerName;
            _supportedFeatures = GetSupportedFeaturesFeature(supportedFeaturesAsString.Trim());
            _licenseType = type;
            _status = status;
        }

        /// <summary>
        /// Initializes the license information, reading the features from their letter code.
        /// </summary>
        public CPLicenseInfo(string activationKey, DateTime expirationDateTime, string features, DateTime maintenanceExpirationTime, double people, int farmLimit, double users, string licType)
        {
            _licenseKey = activationKey;
            _expirationDate = expirationDateTime;
            // Uses the same letter decoding as the previous constructor; a letter repeated in
            // features, such as "AA", makes Dictionary.Add throw ArgumentException.
            _supportedFeatures = GetSupportedFeaturesFeature(features.Trim());
            _maintenanceExpiration = maintenanceExpirationTime;
            _limitedUsers = people;
            _limitedFarms = farmLimit;
            _usedUsers = users;
            // If licType does not name a LicenseType member (matching is case-sensitive here),
            // TryParseEnum sets the type to default(LicenseType) and the failure is ignored.
            // Customer name, status, used farms and sync time are also left at their defaults;
            // people becomes the user limit and users the used count.
            EnumExtensions.TryParseEnum<LicenseType>(licType, out _licenseType);
        }

        /// <summary>
        /// Initializes CPLicenseInformation.
        /// </summary>
        public CPLicenseInfo(string customerName, DateTime expirationTime, Guid fARMGUID, DateTime lastSync1, string licenseKey,
            int limitedFarms, double limitedUsers, DateTime maintenanceExpirationTime, int majorVersion,
            int minorVersion, int offlineRevalidationDays, bool skipLicenseCheck, LicenseType type, LicenseStatus licStatus,
            int usedFarms, double usedUsers, Dictionary<string, string> features)
        {
            // Sets every field except the database version. The features dictionary is stored by
            // reference, so later changes the caller makes to it show through SupportedFeatures.
            _customerName = customerName;
            _expirationDate = expirationTime;
            _farmGUID = fARMGUID;
            _lastSync = lastSync1;
            _licenseKey = licenseKey;
            _limitedFarms = limitedFarms;
            _limitedUsers = limitedUsers;
            _usedFarms = usedFarms;
            _usedUsers = usedUsers;
            _maintenanceExpiration = maintenanceExpirationTime;
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
            _offlineRevalidationDays = offlineRevalidationDays;
            _skipLicenseCheck = skipLicenseCheck;
            _licenseType = type;
            _status = licStatus;
            _supportedFeatures = features;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Besides this setter, only the response-based and full-value constructors assign the farm
        /// GUID; otherwise it reads Guid.Empty.
        /// </summary>
        public Guid FARMGUID
        {
            get { return _farmGUID; }
            set { _farmGUID = value; }
        }

        /// <summary>
        /// Gets the license key for this license.
        /// </summary>
        public string LicenseKey
        {
            get { return _licenseKey; }
        }

        /// <summary>
        /// Gets the license type for this license.
        /// </summary>
        public LicenseType Type
        {
            get { return _licenseType; }
        }

        /// <summary>
        /// Gets the license type as a formatted string.
        /// </summary>
        public string TypeAsString
        {
            get { return _licenseType.ToString(); }
        }

        /// <summary>
        /// Gets the status for the license.
        /// </summary>
        public LicenseStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Gets the status of the license as a formated string.
        /// </summary>
        public string StatusAsString
        {
            get { return _status.ToString(); }
        }

        /// <summary>
        /// Gets the number of farms licensed.
        /// </summary>
        public int LimitedFarms
        {
            get { return _limitedFarms; }
            set { _limitedFarms = value; }
        }

        /// <summary>
        /// Gets the number of people licensed.
        /// </summary>
        public double LimitedUsers
        {
            get { return _limitedUsers; }
            set { _limitedUsers = value; }
        }

        /// <summary>
        /// Gets the date and time that the license expires.
        /// </summary>
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
        }

        /// <summary>
        /// Gets the number of days a license can go without revalidation.
        /// </summary>
        public int OfflineRevalidationDays
        {
            get { return _offlineRevalidationDays; }
        }

        /// <summary>
        /// Gets the date that the maintenance on the License will expire.
        /// </summary>
        public DateTime MaintenanceExpiration
        {
            get { return _maintenanceExpiration; }
        }

        /// <summary>
        /// Gets the number of farms currently associated with the license.
        /// </summary>
        public int UsedFarms
        {
            get { return _usedFarms; }
        }

        /// <summary>
        /// Gets the number of people currently associated with the license.
        /// </summary>
        public double UsedUsers
        {
            get { return _usedUsers; }
        }

        /// <summary>
        /// Gets the date and time that this license info object was created (also indicates the time the CP account was last synced with the LS).
        /// </summary>
        public DateTime LastSync
        {
            get { return _lastSync; }
        }

        /// <summary>
        /// Gets the name of the company the licensing is registered to.
        /// </summary>
        public string CustomerName
        {
            get { return _customerName; }
        }

        /// <summary>
        /// Gets a list of features supported with CP.
        /// </summary>
        public Dictionary<string, string> SupportedFeatures
        {
            // Returns the live dictionary, not a copy, so callers that add or remove entries
            // change this object's features; it is null only if the full-value constructor was
            // given null.
            get { return _supportedFeatures; }
        }

        public int MajorVersion
        {
            get
            {
                return _majorVersion;
            }

            set
            {
                _majorVersion = value;
            }
        }

        public int MinorVersion
        {
            get
            {
                return _minorVersion;
            }

            set
            {
                _minorVersion = value;
            }
        }

        public int DBMajor
        {
            get
            {
                return _dbMajor;
            }

            set
            {
                _dbMajor = value;
            }
        }

        public int DBMinor
        {
            get
            {
                return _dbMinor;
            }

            set
            {
                _dbMinor = value;
            }
        }

        /// <summary>
        /// Read from the SkipLicenseCheck custom field when built from server data. Otherwise it is
        /// false unless passed to the full-value constructor or set here.
        /// </summary>
        public Boolean SkipLicenseCheck
        {
            get
            {
                return _skipLicenseCheck;
            }

            set
            {
                _skipLicenseCheck = value;
            }
        }

        /// <summary>
        /// Every read throws NotSupportedException, so code reaching this object through
        /// ILicenseInfo must not access the property.
        /// </summary>
        public Guid LicenseGuid
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Looks up the single custom field named exactly SkipLicenseCheck; SingleOrDefault throws
        /// InvalidOperationException if two fields share that name. A missing field, an empty value
        /// or text Convert.ToBoolean cannot parse all give false: "True" or " false " parse, while
        /// "yes" or "1" give false.
        /// </summary>
        private bool GetSkipLicenseCheckValue(CustomFields customFields)
        {
            bool b = false;

            CustomField field = customFields.Fields.SingleOrDefault(f => f.Name == "SkipLicenseCheck");
            if (field != null)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    try
                    {
                        b = Convert.ToBoolean(field.Value);
                    }
                    catch (Exception)
                    {
                        b = false;
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Builds the Dictionary of supported features.
        /// </summary>
        private Dictionary<string, string> CreateSupportedFeatures(CustomFields customFields)
        {
            // Copies every custom field as it is, so names without a letter code are kept too. Two
            // fields with the same name make Add throw ArgumentException, and a null Name throws
            // ArgumentNullException.
            var features = new Dictionary<string, string>();

            foreach (CustomField field in customFields.Fields)
            {
                features.Add(field.Name, field.Value);
            }
            return features;
        }

        /// <summary>
        /// Gets the enabled features encoded as a string of feature letters.
        /// </summary>
        public string GetSupportedFeaturesAsString()
        {
            // Builds the letter string in the order the dictionary enumerates its entries. For
            // example, {CPAlerts: "true", CPMove: "false", Policies: "TRUE", Custom: "true"} gives
            // "AP", since CPMove is not true and Custom has no letter. A null dictionary or no
            // enabled features returns an empty string.
            string features = "";
            if (_supportedFeatures != null)
            {
                foreach (KeyValuePair<string, string> dictionaryEntry in _supportedFeatures)
                {
                    if (dictionaryEntry.Value != null && dictionaryEntry.Value.ToLower() == "true")
                    {
                        // Keys are trimmed before lookup, so " CPAlerts " still maps to "A".
                        features += GetSupportedFeature(dictionaryEntry.Key.Trim());
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Maps a feature name to its one-letter code by exact, case-sensitive comparison, and
        /// returns an empty string for any other name. This table must stay the inverse of the
        /// switch in GetSupportedFeaturesFeature, or stored letter strings will not decode back to
        /// the same names.
        /// </summary>
        private string GetSupportedFeature(string featureName)
        {
            if (featureName == "CPAlerts")
            {
                return "A";
            }
            if (featureName == "CPMove")
            {
                return "M";
            }
            if (featureName == "CPAudit")
            {
                return "D";
            }
            if (featureName == "Policies")
            {
                return "P";
            }
            if (featureName == "Metadata")
            {
                return "T";
            }
            if (featureName == "ChangeManager")
            {
                return "C";
            }
            if (featureName == "CMReports")
            {
                return "R";
            }
            if (featureName == "Migration")
            {
                return "X";
            }
            if (featureName == "AuditOnly")
            {
                return "O";
            }
            if (featureName == "Provisioning")
            {
                return "V";
            }
            if (featureName == "PII")
            {
                return "I";
            }
            return "";
        }

        /// <summary>
        /// Decodes each character into a feature name with value "true". Characters outside the
        /// known letters, including lowercase letters and spaces, are skipped, and an empty string
        /// gives an empty dictionary. For example, "AP" decodes to CPAlerts and Policies, which
        /// GetSupportedFeaturesAsString encodes back to the same letters.
        /// </summary>
        private Dictionary<string, string> GetSupportedFeaturesFeature(string supportedFeatureAsString)
        {
            var supportedFeatures = new Dictionary<string, string>();

            char[] supportedFetures = supportedFeatureAsString.ToCharArray();
            foreach (char supportedFeature in supportedFetures)
            {
                switch (supportedFeature)
                {
                    case 'A':
                        supportedFeatures.Add("CPAlerts", "true");
                        break;
                    case 'M':
                        supportedFeatures.Add("CPMove", "true");
                        break;
                    case 'D':
                        supportedFeatures.Add("CPAudit", "true");
                        break;
                    case 'P':
                        supportedFeatures.Add("Policies", "true");
                        break;
                    case 'T':
                        supportedFeatures.Add("Metadata", "true");
                        break;
                    case 'C':
                        supportedFeatures.Add("ChangeManager", "true");
                        break;
                    case 'R':
                        supportedFeatures.Add("CMReports", "true");
                        break;
                    case 'X':
                        supportedFeatures.Add("Migration", "true");
                        break;
                    case 'O':
                        supportedFeatures.Add("AuditOnly", "true");
                        break;
                    case 'V':
                        supportedFeatures.Add("Provisioning", "true");
                        break;
                    case 'I':
                        supportedFeatures.Add("PII", "true");
                        break;
                }
            }
            return supportedFeatures;
        }

        #endregion

        /// <summary>
        /// Formats limits, usage, dates, type and the letter-coded features as newline-separated
        /// lines; the dates use the current culture's default DateTime format.
        /// </summary>
        public string PrintLicenseInfo()
        {
            StringBuilder sb = new StringBuilder();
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
