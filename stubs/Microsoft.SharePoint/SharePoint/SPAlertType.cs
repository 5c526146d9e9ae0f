// Stand-in for Microsoft.SharePoint.SPAlertType: what an alert is set on.
namespace Microsoft.SharePoint
{
    public enum SPAlertType
    {
        List,
        Item
    }
}
