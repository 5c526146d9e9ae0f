/*
 * Describes a license as mostly read-only data: identity, type and status, farm and user limits,
 * current usage, expiry dates, last sync, customer and supported features. Only the farm GUID, the
 * database version pairs and the license-check flag can be set through it.
 */
using System;
using System.Collections.Generic;
using Brabefen.Licensing.LicenseServer.Service;

namespace Belvovan.Core.Logic.Details
{
    public interface ILicenseInfo
    {
        Guid LicenseGuid { get; }

        /// <summary>
        /// Settable, unlike LicenseGuid, so the farm link can be assigned after the license data is
        /// read.
        /// </summary>
        Guid FARMGUID { get; set; }

        string LicenseKey { get; }

        LicenseType Type { get; }

        /// <summary>
        /// String form of Type, offered next to the enum; StatusAsString does the same for Status.
        /// </summary>
        string TypeAsString { get; }

        LicenseStatus Status { get; }

        string StatusAsString { get; }

        int LimitedFarms { get; }

        /// <summary>
        /// Users are counted as a double here and in UsedUsers, while farms use int.
        /// </summary>
        double LimitedUsers { get; }

        DateTime ExpirationDate { get; }

        DateTime MaintenanceExpiration { get; }

        int OfflineRevalidationDays { get; }

        /// <summary>
        /// Pairs with LimitedFarms; UsedUsers pairs with LimitedUsers in the same way.
        /// </summary>
        int UsedFarms { get; }

        double UsedUsers { get; }

        DateTime LastSync { get; }

        string CustomerName { get; }

        Dictionary<string, string> SupportedFeatures { get; }

        string GetSupportedFeaturesAsString();

        string PrintLicenseInfo();

        //DB version for kit 7.0
        int MajorVersion { get; set; }
        int MinorVersion { get; set; }

        //Target db version for the kit release
        int DBMajor { get; set; }
        /// <summary>
        /// Together with DBMajor, forms a major/minor pair separate from MajorVersion/MinorVersion.
        /// </summary>
        int DBMinor { get; set; }

        /// <summary>
        /// The only boolean on the contract, and settable.
        /// </summary>
        bool SkipLicenseCheck { get; set; }
    }
}
