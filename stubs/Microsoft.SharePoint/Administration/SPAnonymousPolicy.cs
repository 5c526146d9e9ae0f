// Stand-in for Microsoft.SharePoint.Administration.SPAnonymousPolicy: what a web application zone's
// policy lets anonymous users do.
namespace Microsoft.SharePoint.Administration
{
    public enum SPAnonymousPolicy
    {
        None,
        DenyWrite,
        DenyAll
    }
}
