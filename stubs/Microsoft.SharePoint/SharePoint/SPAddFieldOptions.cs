// Stand-in for Microsoft.SharePoint.SPAddFieldOptions: how a field is added to a list.
namespace Microsoft.SharePoint
{
    public enum SPAddFieldOptions
    {
        Default = 0
    }
}
