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
    }
}
