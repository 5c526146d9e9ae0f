// Stand-in for Microsoft.SharePoint.SPCheckinType: how a file is checked in.
namespace Microsoft.SharePoint
{
    public enum SPCheckinType
    {
        MajorCheckIn
    }
}
