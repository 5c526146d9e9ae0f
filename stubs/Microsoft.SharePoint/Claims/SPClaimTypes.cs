// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimTypes: claim type URIs.
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPClaimTypes
    {
        public const string UserLogonName = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname";
    }
}
