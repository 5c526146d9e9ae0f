// Stand-in for Microsoft.SharePoint.Deployment.SPDeploymentErrorType: how bad a content deployment problem is.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPDeploymentErrorType
    {
        Error,
        Warning,
        FatalError
    }
}
