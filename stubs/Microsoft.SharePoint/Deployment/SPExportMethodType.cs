// Stand-in for Microsoft.SharePoint.Deployment.SPExportMethodType: a full export, or only what changed.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPExportMethodType
    {
        ExportAll,
        ExportChanges
    }
}
