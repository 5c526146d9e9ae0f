// Stand-in for Microsoft.SharePoint.WebASPXPageIndexMode: whether the search crawler indexes the ASPX pages of a web.

namespace Microsoft.SharePoint
{
    public enum WebASPXPageIndexMode
    {
        Automatic,
        Always,
        Never
    }
}
