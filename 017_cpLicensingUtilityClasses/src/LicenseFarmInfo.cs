/*
 * Holds one farm's registration and licensing state as plain get/set properties with no
 * validation. GetLicenseFarm fills it from the farm record, the decoded user-count stamp and the
 * latest build stamp, and CreateLicenseFarmInfo writes the registration fields back.
 * [Serializable] lets it pass through the BinaryFormatter helpers in LicenseHelper.
 */
#region

using System;
using Belvovan.Core.Logic.Operations.Actions;

#endregion

namespace cpLicensing.UtilityClasses
{
    [Serializable]
    public class LicenseFarmInfo
    {
        #region private fields

        private Guid farmGuid;
        private Guid licenseGuid;
        private string farmName;
        private string farmUrl;
        private string changeManagerUrl;
        private byte[] stamp;
        private bool isHistorical;
        private bool isClaims;
        private string complianceLimit;

        private int countUsers;

        private DateTime countUsersDate;

        private bool isActive;

        #endregion

        public LicenseFarmInfo()
        {
        }

        #region properties

        public Guid FarmGuid
        {
            get { return farmGuid; }
            set { farmGuid = value; }
        }

        /// <summary>
        /// UpdateCountPropertiesInLicenseFarm and ActivateDeactivateFarm read this to find the
        /// owning license row.
        /// </summary>
        public Guid LicenseGuid
        {
            get { return licenseGuid; }
            set { licenseGuid = value; }
        }

        public string FarmName
        {
            get { return farmName; }
            set { farmName = value; }
        }

        public string FarmUrl
        {
            get { return farmUrl; }
            set { farmUrl = value; }
        }

        public string ChangeManagerUrl
        {
            get { return changeManagerUrl; }
            set { changeManagerUrl = value; }
        }

        public byte[] Stamp
        {
            get { return stamp; }
            set { stamp = value; }
        }

        public bool IsHistorical
        {
            get { return isHistorical; }
            set { isHistorical = value; }
        }

        public bool IsClaims
        {
            get { return isClaims; }
            set { isClaims = value; }
        }

        public string ComplianceLimit
        {
            get { return complianceLimit; }
            set { complianceLimit = value; }
        }

        /// <summary>
        /// Baseline for count arithmetic: UpdateCountPropertiesInLicenseFarm subtracts it from the
        /// new count, and ActivateDeactivateFarm adds it to or removes it from the license's used
        /// users.
        /// </summary>
        public int CountUsers
        {
            get { return countUsers; }
            set { countUsers = value; }
        }

        /// <summary>
        /// This value and the other sync fields below are copied straight from the decoded
        /// FarmUserCountInfo by GetLicenseFarm.
        /// </summary>
        public int LastUserCount { get; set; }

        public bool UserCountChanged { get; set; }

        public bool UpdatedToLicensingServer { get; set; }

        public DateTime CountUsersDate
        {
            get { return countUsersDate; }
            set { countUsersDate = value; }
        }

        public DateTime LastSyncedFarmUserCountInfo { get; set; }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        #endregion
    }
}
