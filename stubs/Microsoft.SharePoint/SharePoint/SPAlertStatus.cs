// Stand-in for Microsoft.SharePoint.SPAlertStatus: whether an alert is sent.
namespace Microsoft.SharePoint
{
    public enum SPAlertStatus
    {
        On,
        Off,
        Error
    }
}
