namespace CodePlex.SharePointInstaller
{
    /// <summary>The page before an upgrade/repair; its title and subtitle say what follows.</summary>
    public class RepairControl : InstallerControl
    {
    }
}
