// Stand-in for Microsoft.SharePoint.Administration.SPSolutionOperationResult: how a solution's last
// deployment or retraction ended.
namespace Microsoft.SharePoint.Administration
{
    public enum SPSolutionOperationResult
    {
        NoOperationPerformed,
        DeploymentSucceeded,
        DeploymentFailed,
        RetractionSucceeded,
        RetractionFailed
    }
}
