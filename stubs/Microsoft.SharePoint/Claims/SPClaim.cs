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
        }

        public string Value { get; private set; }
        public string OriginalIssuer { get; private set; }
    }
}
