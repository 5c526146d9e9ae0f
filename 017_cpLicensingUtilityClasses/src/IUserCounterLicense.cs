/*
 * Declares a user counter tied to a settable root Guid, with an activation check.
 */
using System;
using CPLicensingCommon;

namespace cpLicensing.UtilityClasses
{
    public interface IUserCounterLicense
    {
        Guid RootGuid { get; set; }
        bool VerifyActivatedRoot();
        int CountUsers();
    }
}
