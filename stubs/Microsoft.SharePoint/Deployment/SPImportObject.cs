// Stand-in for Microsoft.SharePoint.Deployment.SPImportObject: a top-level object of an import
// package; TargetParentUrl, set in the Started handler, places it under another web or list.
namespace Microsoft.SharePoint.Deployment
{
    public class SPImportObject
    {
        internal SPImportObject(SPDeploymentObjectType type, string sourceUrl)
        {
            Type = type;
            SourceUrl = sourceUrl;
        }

        public SPDeploymentObjectType Type { get; private set; }
        public string SourceUrl { get; private set; }
        public string TargetParentUrl { get; set; }
    }
}
