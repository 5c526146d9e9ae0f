// Stand-in for Microsoft.SharePoint.Administration.SPPrefixType: whether a managed path holds one site
// (explicit) or sites under it (wildcard).
namespace Microsoft.SharePoint.Administration
{
    public enum SPPrefixType
    {
        WildcardInclusion = 0,
        ExplicitInclusion = 1
    }
}
