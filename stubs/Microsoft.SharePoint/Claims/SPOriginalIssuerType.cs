// Stand-in for Microsoft.SharePoint.Administration.Claims.SPOriginalIssuerType: who issued a claim.
namespace Microsoft.SharePoint.Administration.Claims
{
    public enum SPOriginalIssuerType
    {
        Unknown,
        Windows,
        TrustedProvider,
        ClaimProvider,
        SecurityTokenService,
        Forms
    }
}
