// Stand-in for Microsoft.SharePoint.SPFeatureScope: where a feature is activated.
namespace Microsoft.SharePoint
{
    public enum SPFeatureScope
    {
        Farm,
        WebApplication,
        Site,
        Web,
        ScopeInvalid
    }
}
