// Stand-in for Microsoft.SharePoint.SPRecycleBinItemState: which stage of the recycle bin holds an item.
namespace Microsoft.SharePoint
{
    public enum SPRecycleBinItemState
    {
        FirstStageRecycleBin = 1,
        SecondStageRecycleBin = 2
    }
}
