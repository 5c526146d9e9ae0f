// Stand-in for Microsoft.SharePoint.SPObjectType: the kind of object a security event is about.
namespace Microsoft.SharePoint
{
    public enum SPObjectType
    {
        Nothing = 0,
        Farm = 1,
        WebApplication = 2,
        Site = 3,
        Web = 4,
        List = 5,
        Item = 6,
        Group = 7,
        User = 8
    }
}
