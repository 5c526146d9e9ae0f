// Stand-in for Microsoft.SharePoint.SPGroup: a SharePoint group of a site collection and its members.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPGroup : SPPrincipal
    {
        private readonly List<SPUser> members = new List<SPUser>();

        internal SPGroup(SPSite site, int id, string name, SPPrincipal owner, string description)
            : base(site, id, name, name)
        {
            Owner = owner;
            Description = description ?? "";
        }

        public SPPrincipal Owner { get; set; }
        public string Description { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public bool AllowMembersEditMembership { get; set; }
        internal List<SPUser> Members { get { return members; } }

        public SPUserCollection Users { get { return new SPUserCollection(Site, members); } }

        public void AddUser(SPUser user)
        {
            if (!members.Exists(u => u.ID == user.ID)) members.Add(user);
            Microsoft.SharePoint.Internal.FarmDatabases.Changed(Site);
        }

        public void AddUser(string loginName, string email, string name, string notes)
        {
            SPUserCollection siteUsers = new SPUserCollection(Site, null);
            AddUser(siteUsers.Find(loginName) ?? siteUsers.AddUser(loginName, email, name, notes));
        }

        public void RemoveUser(SPUser user)
        {
            members.RemoveAll(u => u.ID == user.ID);
            Microsoft.SharePoint.Internal.FarmDatabases.Changed(Site);
        }

        /// <summary>
        /// This stub has an empty body, so property changes take effect at once. SharePoint saves a
        /// group's changed properties only when Update is called.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>Site collection administrators, the owner and (where allowed) the members may change the membership.</summary>
        public bool CanCurrentUserEditMembership
        {
            get
            {
                SPUser user = Site.RootWeb.CurrentUser;
                if (user == null) return false;
                if (user.IsSiteAdmin || Owner == user) return true;
                SPGroup ownerGroup = Owner as SPGroup;
                if (ownerGroup != null && ownerGroup.Members.Contains(user)) return true;
                return AllowMembersEditMembership && Members.Contains(user);
            }
        }

        /// <summary>The e-mail address requests to join or leave the group go to.</summary>
        public string RequestToJoinLeaveEmailSetting { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }

        /// <summary>The permission levels the group holds on the root web of its site collection.</summary>
        public SPRoleCollection Roles
        {
            get
            {
                List<SPRole> roles = new List<SPRole>();
                SPRoleAssignment assignment = ParentWeb == null ? null : ParentWeb.RoleAssignments.GetAssignmentByPrincipal(this);
                if (assignment != null)
                    foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                        roles.Add(new SPRole(definition));
                return new SPRoleCollection(roles);
            }
        }

    }
}
