namespace CodePlex.SharePointInstaller
{
    /// <summary>The page before an upgrade; its title and subtitle say what follows.</summary>
    public class UpgradeControl : InstallerControl
    {
    }
}
