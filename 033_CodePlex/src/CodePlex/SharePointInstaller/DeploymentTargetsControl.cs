namespace CodePlex.SharePointInstaller
{
    /// <summary>The page before deployment; its title and subtitle say what follows.</summary>
    public class DeploymentTargetsControl : InstallerControl
    {
    }
}
