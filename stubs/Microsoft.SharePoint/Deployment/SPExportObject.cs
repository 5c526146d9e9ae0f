// Stand-in for Microsoft.SharePoint.Deployment.SPExportObject: one site, web or list to export.
using System;

namespace Microsoft.SharePoint.Deployment
{
    public class SPExportObject
    {
        public Guid Id { get; set; }
        public SPDeploymentObjectType Type { get; set; }
        public SPIncludeDescendants IncludeDescendants { get; set; } = SPIncludeDescendants.All;
        public string Url { get; set; }
    }
}
