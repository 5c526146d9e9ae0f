// Stand-in for Microsoft.SharePoint.SPAlertFrequency: how often an alert is sent.
namespace Microsoft.SharePoint
{
    public enum SPAlertFrequency
    {
        Immediate,
        Daily,
        Weekly
    }
}
