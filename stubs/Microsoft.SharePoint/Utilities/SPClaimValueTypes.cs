// Stand-in for the claim value types as the product names them under Microsoft.SharePoint.Utilities.
namespace Microsoft.SharePoint.Utilities
{
    public static class SPClaimValueTypes
    {
        public const string String = Microsoft.SharePoint.Administration.Claims.SPClaimValueTypes.String;
    }
}
