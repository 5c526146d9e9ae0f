// Stand-in for Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers: the original issuer text
// of an issuer type ("Windows", "TrustedProvider:name", ...).
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType)
        {
            return issuerType.ToString();
        }

        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            return string.IsNullOrEmpty(issuerIdentifier) ? issuerType.ToString() : issuerType + ":" + issuerIdentifier;
        }
    }
}
