using Belvovan.Core.Logic.Details;
using xcStandardLib;

namespace Belvovan.CommonCore
{
    public static class LicenseRestriction
    {
        /// <summary>
        /// Empty when the farm's licence stamp covers the module; otherwise the message to show. With no
        /// licence stamp the module is not licensed.
        /// </summary>
        public static string CheckLicenseRestrictionGeneric(string module)
        {
            BelvovanValue stamp = CPLicenseActivator.GetStamp("", galsaRio.Logic.Common.GetCPCurrentVersion(false), false);
            if (stamp == null || !stamp.isML(module))
                return "This module is not licensed.";
            return "";
        }
    }
}
