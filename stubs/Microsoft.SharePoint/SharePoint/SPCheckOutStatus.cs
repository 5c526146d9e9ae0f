// Stand-in for Microsoft.SharePoint.SPCheckOutStatus: how a file is checked out.

namespace Microsoft.SharePoint
{
    public enum SPCheckOutStatus
    {
        None,
        Online,
        Offline,
        LongTerm,
        ShortTerm
    }
}
