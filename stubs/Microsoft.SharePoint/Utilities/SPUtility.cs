// Stand-in for Microsoft.SharePoint.Utilities.SPUtility: paths of the SharePoint setup folder (the
// "hive"); the farm file's HivePath is that folder.
using System.IO;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static string GetGenericSetupPath(string strSubdir)
        {
            return Path.Combine(SPFarm.Local.HivePath, (strSubdir ?? "").Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        public static string GetVersionedGenericSetupPath(string strSubdir, int requestedUIVersion)
        {
            return GetGenericSetupPath(strSubdir);
        }

        /// <summary>The user or domain group of the web application's site collections whose login is input, or null.</summary>
        public static SPPrincipalInfo ResolveWindowsPrincipal(Microsoft.SharePoint.Administration.SPWebApplication webApp, string input, SPPrincipalType scopes, bool inputIsEmailOnly)
        {
            foreach (SPSite site in webApp.Sites)
                foreach (SPUser user in site.RootWeb.SiteUsers)
                {
                    string key = inputIsEmailOnly ? user.Email : user.LoginName;
                    if (!string.Equals(key, input, System.StringComparison.OrdinalIgnoreCase)) continue;
                    SPPrincipalType type = user.IsDomainGroup ? SPPrincipalType.SecurityGroup : SPPrincipalType.User;
                    if ((scopes & type) != 0)
                        return new SPPrincipalInfo(user.LoginName, user.Name, type);
                }
            return null;
        }

        /// <summary>The date in ISO 8601 form (yyyy-MM-ddTHH:mm:ssZ) that list batches and CAML take.</summary>
        public static string CreateISO8601DateTimeFromSystemDateTime(System.DateTime dtValue)
        {
            return dtValue.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Asks the browser to sign in when the request is anonymous.</summary>
        public static bool EnsureAuthentication()
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            if (http != null && (http.User == null || !http.User.Identity.IsAuthenticated))
            {
                http.Response.StatusCode = 401;
                return false;
            }
            return true;
        }

        public static bool EnsureAuthentication(SPWeb web)
        {
            return EnsureAuthentication();
        }

        /// <summary>Answers the request with "access denied".</summary>
        public static void HandleAccessDenied(System.Exception ex)
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            if (http == null) throw new System.UnauthorizedAccessException(ex == null ? "Access denied." : ex.Message, ex);
            http.Response.StatusCode = 403;
        }

        /// <summary>
        /// True when the current request is no post, or posts a form digest; a post without one is not valid.
        /// </summary>
        public static bool ValidateFormDigest()
        {
            System.Web.HttpContext http = System.Web.HttpContext.Current;
            if (http == null || !string.Equals(http.Request.HttpMethod, "POST", System.StringComparison.OrdinalIgnoreCase))
                return true;
            return !string.IsNullOrEmpty(http.Request.Form["__REQUESTDIGEST"]);
        }
    }
}
