// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager: tells encoded claim
// logins ("i:0#.w|domain\user", "c:0+.w|sid") from plain account names.
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Administration.Claims
{
    public sealed class SPClaimProviderManager
    {
        private static readonly SPClaimProviderManager local = new SPClaimProviderManager();

        private SPClaimProviderManager()
        {
        }

        public static SPClaimProviderManager Local { get { return local; } }

        public static bool IsEncodedClaim(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[ic]:0[^|]{3,4}\|");
        }
    }
}
