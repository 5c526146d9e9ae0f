// Stand-in for Microsoft.SharePoint.Administration.SPIisSettings: the IIS site of a web application
// zone; Path is its folder (where its web.config lives).
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public class SPIisSettings
    {
        internal SPIisSettings(string path)
        {
            Path = new DirectoryInfo(path);
        }

        public DirectoryInfo Path { get; set; }
        public string ServerComment { get; set; }

        private readonly System.Collections.Generic.List<SPAuthenticationProvider> claimsProviders = new System.Collections.Generic.List<SPAuthenticationProvider> { new SPWindowsAuthenticationProvider() };

        /// <summary>How users of the zone sign in (Windows unless providers are added).</summary>
        public System.Collections.Generic.ICollection<SPAuthenticationProvider> ClaimsAuthenticationProviders { get { return claimsProviders; } }
    }
}
