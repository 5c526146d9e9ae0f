// Stand-in for Microsoft.SharePoint.SPUserSolutionStatus: whether a sandboxed solution is active.
namespace Microsoft.SharePoint
{
    public enum SPUserSolutionStatus
    {
        Deactivated,
        Activated,
        Disabled
    }
}
