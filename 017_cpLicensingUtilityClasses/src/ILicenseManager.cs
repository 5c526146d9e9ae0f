/*
 * Declares the operations for reading, activating, syncing and validating a license and its farm
 * and user-count data. License details come back paired with farm details in one KeyValuePair.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using CPLicensingCommon;


namespace cpLicensing.UtilityClasses
{
    public interface ILicenseManager
    {
        /// <summary>
        /// A call with no argument binds to this overload, not to the optional-parameter one below,
        /// because C# prefers the candidate that needs no default filled in.
        /// </summary>
        KeyValuePair<ILicenseInfo, LicenseFarmInfo> GetLicense();
        KeyValuePair<ILicenseInfo, LicenseFarmInfo> GetLicense(bool reloadFromDatabase = false);
        void ActivateDeactivateFarm(bool active);
        bool ValidateCountUsersExpiration();
        bool ValidateCountUsersExpiration(out string warningMessage);
        void SyncServerLicenseInfo();
        void ActivateLicenseOnline(string licenseKey);
        void ActivateLicenseOffline(string activationData);
        ILicenseInfo ActivateOffline(System.IO.Stream fileStream);
        bool IsModuleLicensed(string moduleKey);
        bool IsFeatureSupported(CPFeatures featureKey);
        void SaveCounterUserResult(Guid farmGuid, int countUsers);
        bool ValidateLicenseAgainstProduct(string licenseKey);
        void SyncFarmUserCountInfo(int usedAdmins);
        FarmUserCountInfo GetFarmUserCountInfo(Guid farmGuid);
        bool UpdateStampInXcFarm(Guid farmGuid, byte[] stamp);
    }
}
