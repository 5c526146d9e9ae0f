// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileManager: the user profile store of a
// service context. Profiles are the users of the site collections of the context's web application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileManager : IEnumerable
    {
        private readonly List<UserProfile> profiles = new List<UserProfile>();

        /// <summary>
        /// SharePoint reads profiles from the profile service's own store, so a user who belongs to
        /// no site collection still has a profile. This stub builds the profiles only from the site
        /// users of the context's web application. It skips domain groups and keeps one profile per
        /// login name, compared without regard to case.
        /// </summary>
        public UserProfileManager(SPServiceContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            foreach (SPSite site in context.Site.WebApplication.Sites)
            {
                foreach (SPUser user in site.RootWeb.SiteUsers)
                {
                    if (!user.IsDomainGroup && !profiles.Any(p => string.Equals(p.AccountName, user.LoginName, StringComparison.OrdinalIgnoreCase)))
                        profiles.Add(new UserProfile(user));
                }
            }
        }

        public PropertyCollection Properties { get { return PropertyCollection.Default; } }

        public bool UserExists(string accountName)
        {
            return Find(accountName) != null;
        }

        public UserProfile GetUserProfile(string accountName)
        {
            UserProfile profile = Find(accountName);
            if (profile == null) throw new UserNotFoundException("A user with the account name " + accountName + " could not be found.");
            return profile;
        }

        // Profiles whose account name, preferred name or e-mail holds the given text.
        public ProfileBase[] ResolveProfile(string searchPattern)
        {
            string s = (searchPattern ?? "").ToLowerInvariant();
            return profiles.Where(p => p.AccountName.ToLowerInvariant().Contains(s)
                || (p.DisplayName ?? "").ToLowerInvariant().Contains(s)
                || (p.Email ?? "").ToLowerInvariant().Contains(s)).ToArray<ProfileBase>();
        }

        public IEnumerator GetEnumerator()
        {
            return profiles.GetEnumerator();
        }

        private UserProfile Find(string accountName)
        {
            string name = accountName ?? "";
            int bar = name.LastIndexOf('|');
            if (bar >= 0) name = name.Substring(bar + 1);
            return profiles.FirstOrDefault(p => string.Equals(p.AccountName, accountName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.AccountName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
