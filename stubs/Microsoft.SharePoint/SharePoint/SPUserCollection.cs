// Stand-in for Microsoft.SharePoint.SPUserCollection: the users of a site collection or of a group.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly SPSite site;
        private readonly List<SPUser> groupMembers;

        /// <summary>groupMembers is null for the site collection's users.</summary>
        internal SPUserCollection(SPSite site, List<SPUser> groupMembers)
        {
            this.site = site.Model;
            this.groupMembers = groupMembers;
        }

        private IEnumerable<SPUser> Items
        {
            get { return groupMembers ?? site.Principals.OfType<SPUser>(); }
        }

        public int Count { get { return Items.Count(); } }
        public SPUser this[int index] { get { return Items.ElementAt(index); } }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Find(loginName);
                if (user == null) throw new SPException("User cannot be found.");
                return user;
            }
        }

        internal SPUser Find(string loginName)
        {
            return Items.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        }

        public SPUser GetByID(int id)
        {
            SPUser user = Items.FirstOrDefault(u => u.ID == id);
            if (user == null) throw new SPException("User cannot be found.");
            return user;
        }

        public SPUser GetByEmail(string emailAddress)
        {
            SPUser user = Items.FirstOrDefault(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
            if (user == null) throw new SPException("User cannot be found.");
            return user;
        }

        public void Add(string loginName, string email, string name, string notes)
        {
            AddUser(loginName, email, name, notes);
        }

        internal SPUser AddUser(string loginName, string email, string name, string notes)
        {
            SPUser user = new SPUserCollection(site, null).Find(loginName);
            if (user == null)
            {
                user = new SPUser(site, site.NewPrincipalId(), loginName, email, name, notes);
                site.Principals.Add(user);
            }
            if (groupMembers != null && !groupMembers.Contains(user)) groupMembers.Add(user);
            return user;
        }

        public void Remove(string loginName)
        {
            SPUser user = Find(loginName);
            if (user == null) return;
            if (groupMembers != null) groupMembers.Remove(user);
            else site.Principals.Remove(user);
        }

        public IEnumerator<SPUser> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void RemoveByID(int id)
        {
            Remove(GetByID(id).LoginName);
        }

        public void Remove(int index)
        {
            Remove(this[index].LoginName);
        }

        /// <summary>True when a user of the collection matches.</summary>
        public bool Exists(Predicate<SPUser> match)
        {
            foreach (SPUser user in this)
                if (match(user)) return true;
            return false;
        }
    }
}
