// Stand-in for Microsoft.SharePoint.DraftVisibilityType: who sees draft items of a list.
namespace Microsoft.SharePoint
{
    public enum DraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }
}
