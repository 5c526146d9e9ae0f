// Stand-in for Microsoft.SharePoint.Administration.SPAnonymousPolicy: what anonymous users of a web
// application zone are denied.
namespace Microsoft.SharePoint.Administration
{
    public enum SPAnonymousPolicy
    {
        None = 0,
        DenyWrite = 1,
        DenyAll = 2
    }
}
