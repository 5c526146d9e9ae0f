// Stand-in for Microsoft.SharePoint.Administration.SPSolutionDeploymentState: where a farm solution is deployed.
namespace Microsoft.SharePoint.Administration
{
    public enum SPSolutionDeploymentState
    {
        NotDeployed,
        GlobalDeployed,
        WebApplicationDeployed,
        GlobalAndWebApplicationDeployed
    }
}
