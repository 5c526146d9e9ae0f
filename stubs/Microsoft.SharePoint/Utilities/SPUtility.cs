// Stand-in for Microsoft.SharePoint.Utilities.SPUtility: paths of the SharePoint setup folder (the
// "hive"); the farm file's HivePath is that folder.
using System.IO;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The setup folder ends with a separator, as SharePoint's does: "" gives the folder itself.</summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            return Path.Combine(SPFarm.Local.HivePath + Path.DirectorySeparatorChar, (strSubdir ?? "").Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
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

        /// <summary>The principal of the web application's site collections whose login (or e-mail) is input: a user or
        /// domain group of the site users, or a SharePoint group by name; null when none matches the scopes.</summary>
        public static SPPrincipalInfo ResolvePrincipal(Microsoft.SharePoint.Administration.SPWebApplication webApp, Microsoft.SharePoint.Administration.SPUrlZone zone, string input, SPPrincipalType scopes, SPPrincipalSource sources, bool inputIsEmailOnly)
        {
            SPPrincipalInfo found = ResolveWindowsPrincipal(webApp, input, scopes, inputIsEmailOnly);
            if (found != null || (scopes & SPPrincipalType.SharePointGroup) == 0 || inputIsEmailOnly)
                return found;
            foreach (SPSite site in webApp.Sites)
                foreach (SPGroup group in site.RootWeb.SiteGroups)
                    if (string.Equals(group.Name, input, System.StringComparison.OrdinalIgnoreCase))
                        return new SPPrincipalInfo(group.Name, group.Name, SPPrincipalType.SharePointGroup);
            return null;
        }

        /// <summary>The members of the web's group named input, at most maxCount of them; reachedMaxCount tells whether
        /// there were more. A name that is no group of the site collection gives none.</summary>
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            var members = new System.Collections.Generic.List<SPPrincipalInfo>();
            foreach (SPGroup group in web.SiteGroups)
            {
                if (!string.Equals(group.Name, input, System.StringComparison.OrdinalIgnoreCase)) continue;
                foreach (SPUser user in group.Users)
                    members.Add(new SPPrincipalInfo(user.LoginName, user.Name, user.IsDomainGroup ? SPPrincipalType.SecurityGroup : SPPrincipalType.User) { Email = user.Email });
            }
            reachedMaxCount = members.Count > maxCount;
            return members.GetRange(0, System.Math.Min(maxCount, members.Count)).ToArray();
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

        /// <summary>True when a user or domain group of a site collection of the farm has the login.</summary>
        public static bool IsLoginValid(Microsoft.SharePoint.Administration.SPGlobalAdmin globalAdmin, string loginName)
        {
            foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in Microsoft.SharePoint.Administration.SPWebService.ContentService.WebApplications)
                if (ResolveWindowsPrincipal(webApp, loginName, SPPrincipalType.User | SPPrincipalType.SecurityGroup, false) != null)
                    return true;
            return false;
        }
    }
}
