// Stand-in for Microsoft.SharePoint.SPUser: a user known to a site collection.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPUser : SPPrincipal
    {
        internal const int SystemAccountId = 1073741823;

        internal SPUser(SPSite site, int id, string loginName, string email, string name, string notes)
            : base(site, id, name, loginName)
        {
            Email = email ?? "";
            Notes = notes ?? "";
        }

        internal static SPUser SystemAccount(SPWeb web)
        {
            return new SPUser(web.Site.Model, SystemAccountId, "SHAREPOINT\\system", "", "System Account", "");
        }

        public string Email { get; set; }
        public string Notes { get; set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsDomainGroup { get; set; }
        public string Sid { get; set; }

        /// <summary>The groups the user is a member of.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                List<SPGroup> groups = new List<SPGroup>();
                foreach (SPPrincipal p in Site.Principals)
                {
                    SPGroup g = p as SPGroup;
                    if (g != null && g.Members.Contains(this)) groups.Add(g);
                }
                return new SPGroupCollection(Site, groups);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where Update saves the changes to the
        /// user's properties.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>The alerts this user gets.</summary>
        public SPAlertCollection Alerts
        {
            get
            {
                SPUser me = this;
                return new SPAlertCollection(a => a.User != null && a.User.ID == me.ID && string.Equals(a.User.LoginName, me.LoginName, System.StringComparison.OrdinalIgnoreCase), me);
            }
        }

        /// <summary>The claim identity of a claims login ("i:0#.w|domain\user": "domain\user"); null for a classic login.</summary>
        public SPUserId UserId
        {
            get
            {
                string login = LoginName ?? "";
                int bar = login.IndexOf('|');
                if (bar < 0 || !login.StartsWith("i:")) return null;
                string issuer = login.Substring(0, bar).EndsWith(".w") ? "urn:office:idp:activedirectory" : login.Substring(0, bar);
                return new SPUserId(login.Substring(bar + 1), issuer);
            }
        }

        public SPUserToken UserToken { get { return new SPUserToken(LoginName); } }
    }
}
