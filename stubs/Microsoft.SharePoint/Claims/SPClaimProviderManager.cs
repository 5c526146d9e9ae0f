// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager: tells encoded claim
// logins ("i:0#.w|domain\user", "c:0+.w|sid") from plain account names, and encodes and decodes
// logon-name claims ("i:0#." + issuer letter + "|" [+ issuer name + "|"] + value).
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

        private const string Issuers = "?wtcsf";

        public string EncodeClaim(SPClaim claim)
        {
            if (claim.ClaimType != SPClaimTypes.UserLogonName || claim.ValueType != SPClaimValueTypes.String)
                throw new System.ArgumentException("Only logon-name claims of string values can be encoded.");
            string[] issuer = claim.OriginalIssuer.Split(new[] { ':' }, 2);
            SPOriginalIssuerType type = (SPOriginalIssuerType)System.Enum.Parse(typeof(SPOriginalIssuerType), issuer[0]);
            return "i:0#." + Issuers[(int)type] + "|" + (issuer.Length > 1 ? issuer[1] + "|" : "") + claim.Value;
        }

        /// <summary>The claim an encoded login stands for ("i:0#.w|domain\user" gives the Windows logon name domain\user).</summary>
        public SPClaim DecodeClaim(string encodedClaim)
        {
            Match m = Regex.Match(encodedClaim ?? "", @"^[ic]:0.\.([wtcfs])\|(.*)$");
            if (!m.Success) throw new System.ArgumentException("Not an encoded claim: " + encodedClaim);
            SPOriginalIssuerType type = (SPOriginalIssuerType)Issuers.IndexOf(m.Groups[1].Value[0]);
            string rest = m.Groups[2].Value, name = null;
            int bar = rest.IndexOf('|');
            if (type != SPOriginalIssuerType.Windows && bar >= 0)
            {
                name = rest.Substring(0, bar);
                rest = rest.Substring(bar + 1);
            }
            return new SPClaim(SPClaimTypes.UserLogonName, rest, SPClaimValueTypes.String, SPOriginalIssuers.Format(type, name));
        }

        public static bool IsEncodedClaim(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[ic]:0[^|]{3,4}\|");
        }
    }
}
