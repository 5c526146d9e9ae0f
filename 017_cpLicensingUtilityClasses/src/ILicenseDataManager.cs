using Belvovan.Core.Logic.Operations.Actions;
using System;
using System.Linq;
using CPLicensingCommon;

namespace cpLicensing.UtilityClasses
{
    /// <summary>
    /// ILicenseDataManager. Methods used to manage the license data
    /// </summary>
    public interface ILicenseDataManager
    {
        /// <summary>
        /// TotalUsers per Farm
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <returns></returns>
        int GetTotalUser(Guid farmGuid);

        /// <summary>
        /// Gets info from the LicenseFarm Table
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <returns></returns>
        LicenseFarmInfo GetLicenseFarm(Guid farmGuid);

        /// <summary>
        /// Gets info from the XCFarmInfo table
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <returns></returns>

        FarmUserCountInfo GetFarmUserCountInfo(Guid farmGuid);

        /// <summary>
        /// Gets data from license table
        /// </summary>
        /// <param name="LicenseId"></param>
        /// <returns></returns>
        ILicenseInfo GetLicenseInfo(Guid LicenseId);

        /// <summary>
        /// Saves/Updates License Data
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <returns></returns>
        bool UpdateLicenseInfo(ILicenseInfo licenseInfo);

        /// <summary>
        /// Saves License Farm when it does not exist
        /// </summary>
        /// <param name="licenseFarmInfo"></param>
        void CreateLicenseFarmInfo(LicenseFarmInfo licenseFarmInfo);

        /// <summary>
        /// Activate/Deactivate a given Farm 
        /// </summary>
        /// <param name="active"></param>
        /// <param name="licenseFarmInfo"></param>
        void ActivateDeactivateFarm(bool active, LicenseFarmInfo licenseFarmInfo);


        /// <summary>
        /// Deactivates all farms that use certain license when updating new information
        /// </summary>
        /// <param name="licenseGuid"></param>
        void DeactivateAllLicenseFarms(Guid licenseGuid);

        /// <summary>
        /// Updates UsersCount and IsActive and CountUsersDate fields
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <param name="countUsers"></param>
        void UpdateCountPropertiesInLicenseFarm(Guid farmGuid, int countUsers);

        /// <summary>
        /// Updates the stamp in the Database to make it visible to all WFEs
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <param name="stamp"></param>
        /// <returns></returns>
        bool UpdateStampInXcFarm(Guid farmGuid, byte[] stamp);
    }
}
