/*
 * Describes the license data that callers use: read-only limits, usage, dates, type, status and
 * features, plus a settable farm GUID, version numbers and skip flag.
 */
using System;
using System.Collections.Generic;
using Brabefen.Licensing.LicenseServer.Service;

namespace CPLicensingCommon
{
    public interface ILicenseInfo
    {
        /// <summary>
        /// CPLicenseInfo throws NotSupportedException from this getter, so callers holding that
        /// implementation must not read it.
        /// </summary>
        Guid LicenseGuid { get; }
        Guid FARMGUID { get; set; }
        string LicenseKey { get; }
        Brabefen.Licensing.LicenseServer.Service.LicenseType Type { get; }
        string TypeAsString { get;  }
        Brabefen.Licensing.LicenseServer.Service.LicenseStatus Status { get;  }
        string StatusAsString { get; }
        int LimitedFarms { get;  }
        double LimitedUsers { get;  }
        DateTime ExpirationDate { get; }
        DateTime MaintenanceExpiration { get; }
        int OfflineRevalidationDays { get; }
        int UsedFarms { get; }
        double UsedUsers { get;  }
        DateTime LastSync { get;  }
        string CustomerName { get;  }
        Dictionary<string, string> SupportedFeatures { get;  }

        /// <summary>
        /// In CPLicenseInfo, this returns one letter per enabled feature, the encoding its
        /// letter-based constructors read back.
        /// </summary>
        string GetSupportedFeaturesAsString();
        string PrintLicenseInfo();
        int MajorVersion { get; set; }
        int MinorVersion { get; set; }
        int DBMajor { get; set; }
        int DBMinor { get; set; }
        Boolean SkipLicenseCheck { get; set; }
    }
}
