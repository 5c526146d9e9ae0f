// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaim: a claim (type, value, value type,
// original issuer).
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            Value = value;
            OriginalIssuer = originalIssuer;
            ClaimType = claimType;
            ValueType = valueType;
        }

        public string Value { get; private set; }
        public string OriginalIssuer { get; private set; }

        public string ClaimType { get; private set; }
        public string ValueType { get; private set; }

        /// <summary>The claim as an encoded login ("i:0#.w|domain\user").</summary>
        public string ToEncodedString()
        {
            return SPClaimProviderManager.Local.EncodeClaim(this);
        }
    }
}
