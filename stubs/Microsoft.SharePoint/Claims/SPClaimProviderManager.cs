// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager: tells encoded claim
// logins ("i:0#.w|domain\user", "c:0+.w|sid") from plain account names, and encodes and decodes
// logon-name claims ("i:0#." + issuer letter + "|" + value).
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

        /// <summary>The encoded login of a logon-name claim: "i:0#." + issuer letter + "|" + value.</summary>
        public string EncodeClaim(SPClaim claim)
        {
            SPOriginalIssuerType type = (SPOriginalIssuerType)System.Enum.Parse(typeof(SPOriginalIssuerType), claim.OriginalIssuer.Split(':')[0]);
            return "i:0#." + Issuers[(int)type] + "|" + claim.Value;
        }

        /// <summary>The claim an encoded login stands for ("i:0#.w|domain\user" gives the Windows logon name domain\user).</summary>
        public SPClaim DecodeClaim(string encodedClaim)
        {
            Match m = Regex.Match(encodedClaim ?? "", @"^[ic]:0.\.([wtcfs])\|(.*)$");
            if (!m.Success) throw new System.ArgumentException("Not an encoded claim: " + encodedClaim);
            SPOriginalIssuerType type = (SPOriginalIssuerType)Issuers.IndexOf(m.Groups[1].Value[0]);
            return new SPClaim(SPClaimTypes.UserLogonName, m.Groups[2].Value, SPClaimValueTypes.String, SPOriginalIssuers.Format(type));
        }

        public static bool IsEncodedClaim(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[ic]:0[^|]{3,4}\|");
        }

        private readonly System.Collections.Generic.List<SPClaimProviderDefinition> claimProviders = new System.Collections.Generic.List<SPClaimProviderDefinition>
        {
            new SPClaimProviderDefinition("AD", "Active Directory"),
            new SPClaimProviderDefinition("Forms", "Forms Auth")
        };
        private readonly System.Collections.Generic.List<SPTrustedClaimProvider> trustedClaimProviders = new System.Collections.Generic.List<SPTrustedClaimProvider>();

        /// <summary>The claim providers of the farm.</summary>
        public System.Collections.Generic.ICollection<SPClaimProviderDefinition> ClaimProviders { get { return claimProviders; } }

        /// <summary>The trusted identity providers (ADFS ...) the farm knows; none unless added.</summary>
        public System.Collections.Generic.ICollection<SPTrustedClaimProvider> TrustedClaimProviders { get { return trustedClaimProviders; } }

        /// <summary>The claim of a login (a Windows logon name for the user identifier types).</summary>
        public SPClaim ConvertIdentifierToClaim(string identifier, SPIdentifierTypes identifierType)
        {
            if (IsEncodedClaim(identifier)) return DecodeClaim(identifier);
            return new SPClaim(SPClaimTypes.UserLogonName, identifier, SPClaimValueTypes.String, SPOriginalIssuers.Format(SPOriginalIssuerType.Windows));
        }

        /// <summary>The login an encoded claim stands for ("i:0#.w|domain\user": "domain\user").</summary>
        public string ConvertClaimToIdentifier(string encodedClaim)
        {
            return IsEncodedClaim(encodedClaim) ? DecodeClaim(encodedClaim).Value : encodedClaim;
        }
    }
}
