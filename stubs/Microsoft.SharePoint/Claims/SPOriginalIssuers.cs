// Stand-in for Microsoft.SharePoint.Administration.Claims.SPOriginalIssuers: the original issuer text
// of an issuer type ("Windows").
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType)
        {
            return issuerType.ToString();
        }

        /// <summary>An issuer with its name: "Forms:provider", "TrustedProvider:adfs".</summary>
        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            return string.IsNullOrEmpty(issuerIdentifier) ? Format(issuerType) : issuerType + ":" + issuerIdentifier;
        }

        /// <summary>The name part of an original issuer ("adfs" of "TrustedProvider:adfs"); null when it has none.</summary>
        public static string GetIssuerIdentifier(string originalIssuer)
        {
            int colon = (originalIssuer ?? "").IndexOf(':');
            return colon < 0 ? null : originalIssuer.Substring(colon + 1);
        }
    }
}
