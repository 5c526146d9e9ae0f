// Stand-in for Microsoft.SharePoint.Administration.SPObjectStatus: the state of a farm object.
namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus
    {
        Online,
        Disabled,
        Offline,
        Unprovisioning,
        Provisioning,
        Upgrading
    }
}
