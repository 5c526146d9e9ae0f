// Part of the tenant administration stand-in: the external (guest) users of a site collection of the farm.
// A guest's login carries "#ext#" (i:0#.f|membership|jane_contoso.com#ext#@tenant.onmicrosoft.com); the address
// the invitation was accepted as is the user's email, else the address coded in that login.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.Online.SharePoint.TenantManagement;

namespace Microsoft.Online.SharePoint
{
    internal static class ExternalUsers
    {
        public static ExternalUsersPage ForSite(string siteUrl, int position, int pageSize, string filter, SortOrder sortOrder)
        {
            SPSite site = Microsoft.SharePoint.Client.Farm.OpenSite(siteUrl);
            List<ExternalUserRecord> users = site.RootWeb.SiteUsers.Cast<SPUser>()
                .Where(u => u.LoginName != null && u.LoginName.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(u => new ExternalUserRecord(u))
                .Where(u => string.IsNullOrEmpty(filter) || u.DisplayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || u.AcceptedAs.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
            users = (sortOrder == SortOrder.Ascending ? users.OrderBy(u => u.AcceptedAs, StringComparer.OrdinalIgnoreCase) : users.OrderByDescending(u => u.AcceptedAs, StringComparer.OrdinalIgnoreCase)).ToList();
            List<ExternalUserRecord> page = users.Skip(position).Take(pageSize).ToList();
            return new ExternalUsersPage
            {
                TotalUserCount = users.Count,
                UserCollectionPosition = position + page.Count < users.Count ? position + page.Count : -1,
                Users = page
            };
        }

        internal class ExternalUsersPage
        {
            public int TotalUserCount { get; set; }
            public int UserCollectionPosition { get; set; }
            public List<ExternalUserRecord> Users { get; set; }
        }

        internal class ExternalUserRecord
        {
            public ExternalUserRecord(SPUser user)
            {
                string login = user.LoginName;
                string coded = login.Substring(login.LastIndexOf('|') + 1);
                coded = coded.Substring(0, coded.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase));
                int at = coded.LastIndexOf('_');
                string invited = at < 0 ? coded : coded.Substring(0, at) + "@" + coded.Substring(at + 1);
                InvitedAs = invited;
                AcceptedAs = string.IsNullOrEmpty(user.Email) ? invited : user.Email;
                DisplayName = user.Name;
                UniqueId = user.ID.ToString();
            }

            public string AcceptedAs { get; private set; }
            public string DisplayName { get; private set; }
            public string InvitedAs { get; private set; }
            public string UniqueId { get; private set; }
        }
    }
}
