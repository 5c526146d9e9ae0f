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
        /// <summary>Whether the zone's IIS site lets anonymous users in.</summary>
        public bool AllowAnonymous { get; set; }

        /// <summary>The settings of the web application's default zone, found by its name.</summary>
        public static SPIisSettings CreateFromExistingWebSite(string webSiteName)
        {
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                if (string.Equals(webApp.Name, webSiteName, System.StringComparison.OrdinalIgnoreCase))
                    return webApp.GetIisSettingsWithFallback(SPUrlZone.Default);
            throw new System.ArgumentException("There is no web site named " + webSiteName + ".");
        }
    }
}
