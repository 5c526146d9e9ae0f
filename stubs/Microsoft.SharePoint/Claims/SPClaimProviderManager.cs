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

        /// <summary>The claim an encoded login stands for ("i:0#.w|domain\user" gives the Windows logon name domain\user).</summary>
        public SPClaim DecodeClaim(string encodedClaim)
        {
            Match match = Regex.Match(encodedClaim ?? "", @"^[ic]:0(.)(.)(.)\|(.*)$");
            if (!match.Success)
                throw new System.ArgumentException("Not an encoded claim: " + encodedClaim);
            string issuer = match.Groups[3].Value == "w" ? SPOriginalIssuers.Format(SPOriginalIssuerType.Windows) : match.Groups[3].Value;
            return new SPClaim(SPClaimTypes.UserLogonName, match.Groups[4].Value, System.Security.Claims.ClaimValueTypes.String, issuer);
        }

        /// <summary>The encoded login of a claim: "i:0#.w|" and the value for a Windows logon name.</summary>
        public string EncodeClaim(SPClaim claim)
        {
            string issuer = claim.OriginalIssuer == SPOriginalIssuers.Format(SPOriginalIssuerType.Windows) ? "w" : "t";
            return "i:0#." + issuer + "|" + claim.Value;
        }
    }
}
