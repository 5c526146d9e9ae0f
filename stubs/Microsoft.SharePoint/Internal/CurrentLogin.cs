// Part of the SharePoint stand-in (no counterpart in the object model): the login of the user the
// object model acts for: the web request's authenticated user, else the farm file's CurrentUser.
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Internal
{
    internal static class CurrentLogin
    {
        internal static string Get(SPFarm farm)
        {
            HttpContext http = HttpContext.Current;
            if (http != null && http.User != null && http.User.Identity != null && http.User.Identity.IsAuthenticated)
                return http.User.Identity.Name;
            return farm.CurrentUserLogin;
        }
    }
}
