// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimValueTypes: claim value type URIs.
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPClaimValueTypes
    {
        public const string String = "http://www.w3.org/2001/XMLSchema#string";
    }
}
