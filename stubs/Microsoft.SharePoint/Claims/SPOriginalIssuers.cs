// Stand-in for Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers: the text naming a claim's
// issuer ("Windows", "TrustedProvider:name").
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType)
        {
            return Format(issuerType, null);
        }

        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            return string.IsNullOrEmpty(issuerIdentifier) ? issuerType.ToString() : issuerType + ":" + issuerIdentifier;
        }
    }
}
