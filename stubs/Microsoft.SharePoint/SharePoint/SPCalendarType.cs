// Stand-in for Microsoft.SharePoint.SPCalendarType: the calendar a web shows dates in.
namespace Microsoft.SharePoint
{
    public enum SPCalendarType
    {
        None = 0,
        Gregorian = 1
    }
}
