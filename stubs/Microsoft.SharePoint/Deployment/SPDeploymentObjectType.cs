// Stand-in for Microsoft.SharePoint.Deployment.SPDeploymentObjectType: the kind of object a content export or import carries.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPDeploymentObjectType
    {
        Site,
        Web,
        List,
        ListItem,
        Folder,
        File
    }
}
