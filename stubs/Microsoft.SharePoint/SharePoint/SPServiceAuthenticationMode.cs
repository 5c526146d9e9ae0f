// Stand-in for Microsoft.SharePoint.SPServiceAuthenticationMode: how a SharePoint service application
// channel authenticates.
namespace Microsoft.SharePoint
{
    public enum SPServiceAuthenticationMode
    {
        Windows,
        Claims
    }
}
