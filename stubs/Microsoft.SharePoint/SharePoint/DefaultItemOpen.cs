// Stand-in for Microsoft.SharePoint.DefaultItemOpen: whether a list's documents open in the client
// application or the browser.
namespace Microsoft.SharePoint
{
    public enum DefaultItemOpen
    {
        PreferClient = 0,
        Browser = 1
    }
}
