// Stand-in for the licence vendor's SDK: the licence server address and account, and where the proxy
// settings file lives.
using System.Security.AccessControl;

namespace Brabefen.Licensing.LicenseServer
{
    public class LicenseSettings
    {
        public string LicenseServerUrl { get; set; }
        public string LicenseServerUser { get; set; }
        public string LicenseServerPass { get; set; }
        public string ProxyFilePath { get; set; }
        public bool SecureStorage { get; set; }
        public FileSystemAccessRule LicenseFileAccess { get; set; }
    }
}
