// Part of the client object model stand-in: people of the farm for the people picker (ResolvePrincipal), date
// formatting in a web's language, and user profiles (a person's OneDrive is the farm site under /personal/ that
// the person owns).
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmPrincipals
    {
        public static PrincipalInfo Resolve(object server, string input, PrincipalType scopes, bool inputIsEmailOnly)
        {
            SPWeb web = (SPWeb)server;
            if ((scopes & PrincipalType.User) != 0)
            {
                SPUser user = web.SiteUsers.Cast<SPUser>().FirstOrDefault(u => string.Equals(u.Email, input, StringComparison.OrdinalIgnoreCase)
                    || !inputIsEmailOnly && (string.Equals(u.LoginName, input, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Name, input, StringComparison.OrdinalIgnoreCase)));
                if (user != null)
                    return new PrincipalInfo { PrincipalId = user.ID, LoginName = user.LoginName, DisplayName = user.Name, Email = user.Email, PrincipalType = user.IsDomainGroup ? PrincipalType.SecurityGroup : PrincipalType.User };
            }
            if ((scopes & PrincipalType.SharePointGroup) != 0 && !inputIsEmailOnly)
            {
                SPGroup group = web.SiteGroups.Cast<SPGroup>().FirstOrDefault(g => string.Equals(g.Name, input, StringComparison.OrdinalIgnoreCase));
                if (group != null)
                    return new PrincipalInfo { PrincipalId = group.ID, LoginName = group.LoginName, DisplayName = group.Name, PrincipalType = PrincipalType.SharePointGroup };
            }
            return null;
        }

        public static string FormatDateTime(object server, DateTime value, DateTimeFormat format)
        {
            SPWeb web = (SPWeb)server;
            string language = web.AllProperties["vti_defaultlanguage"] as string;
            CultureInfo culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(language) ? "en-US" : language);
            switch (format)
            {
                case DateTimeFormat.DateOnly: return value.ToString("d", culture);
                case DateTimeFormat.TimeOnly: return value.ToString("t", culture);
                case DateTimeFormat.ISO8601: return value.ToString("s", CultureInfo.InvariantCulture);
                case DateTimeFormat.MonthDayOnly: return value.ToString("M", culture);
                case DateTimeFormat.MonthYearOnly: return value.ToString("Y", culture);
                case DateTimeFormat.LongDate: return value.ToString("D", culture);
                default: return value.ToString("g", culture);
            }
        }

        public static object PersonFor(string contextUrl, string accountName)
        {
            SPSite site = Farm.OpenSite(contextUrl);
            // Display name and email come from the site's user list here, so a person never added
            // to the site gets nulls; the user profile service answers from its own profile store.
            SPUser user = site.RootWeb.SiteUsers.Cast<SPUser>().FirstOrDefault(u => string.Equals(u.LoginName, accountName, StringComparison.OrdinalIgnoreCase));
            SPSite personal = SPWebService.ContentService.WebApplications.SelectMany(a => a.Sites)
                .FirstOrDefault(s => s.ServerRelativeUrl.StartsWith("/personal/", StringComparison.OrdinalIgnoreCase)
                    && s.Owner != null && string.Equals(s.Owner.LoginName, accountName, StringComparison.OrdinalIgnoreCase));
            return new Person
            {
                AccountName = accountName,
                DisplayName = user == null ? null : user.Name,
                Email = user == null ? null : user.Email,
                PersonalUrl = personal == null ? null : personal.Url + "/"
            };
        }

        private class Person
        {
            public string AccountName { get; set; }
            public string DisplayName { get; set; }
            public string Email { get; set; }
            public string PersonalUrl { get; set; }
        }
    }
}
