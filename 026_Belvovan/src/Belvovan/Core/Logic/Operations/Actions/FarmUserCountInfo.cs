/*
 * Holds one farm's current user count, the previous count it is compared with, the date of the
 * count, and whether and when the info was sent to the licensing server. The parameterless
 * constructor leaves every member at its default value.
 */
using System;

namespace Belvovan.Core.Logic.Operations.Actions
{
    [Serializable]
    public class FarmUserCountInfo
    {
        public Guid FarmGuid;
        public string FarmGuidString {
            get { return FarmGuid.ToString(); } 
        }
        public int UserCount {get;set;}
        public int LastUserCount {get;set;}
        public DateTime UserCountDate {get;set;}
        public bool UserCountChanged 
        {
            // True whenever the two counts differ. Both counts start at zero, so an object built
            // from only a Guid reports no change.
            get { return !(UserCount == LastUserCount); } 
        }
        public bool UpdatedToLicensingServer { get; set; }
        public DateTime LastUpdatedFarmUserCountInfoToLicensingServer { get; set; }
        public FarmUserCountInfo(Guid farmGuid, int userCount, DateTime userCountDate)
        {
            FarmGuid = farmGuid;
            UserCount = userCount;
            UserCountDate = userCountDate;
        }
        public FarmUserCountInfo(Guid farmGuid)
        {
            FarmGuid = farmGuid;
        }
        public FarmUserCountInfo() { }
    }
}
