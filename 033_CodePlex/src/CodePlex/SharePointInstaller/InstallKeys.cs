namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Writes the installer's values into existing keys of its config file (xcClientKeys), and the
    /// last error and install status that Setup.exe reads back.
    /// </summary>
    public class InstallKeys : xcClient.xcClientKeys
    {
        public void SaveLastError(string filename, string section, string message, string status)
        {
            SetKey(filename, section, "LastError", message);
            SetKey(filename, section, "InstallStatus", status);
        }

        public void ClearStatus(string filename, string section)
        {
            SetKey(filename, section, "LastError", "");
            SetKey(filename, section, "InstallStatus", "");
        }
    }
}
