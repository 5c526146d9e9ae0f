/*
 * Declares an empty class with no members, which LicenseManager constructs.
 */
using Belvovan.CPCommon;

namespace cpLicensing.UtilityClasses
{
    public class TotalUsersJob
    {
    }
}
