// Stand-in for Microsoft.SharePoint.SPGroupCollection: the groups of a site collection (or those a
// user belongs to). Add runs the GroupAdding security receivers of the root web and the site
// collection first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly SPSite site;
        private readonly List<SPGroup> subset;

        /// <summary>subset is null for all the site collection's groups.</summary>
        internal SPGroupCollection(SPSite site, List<SPGroup> subset)
        {
            this.site = site.Model;
            this.subset = subset;
        }

        private IEnumerable<SPGroup> Items
        {
            get { return subset ?? site.Principals.OfType<SPGroup>(); }
        }

        public int Count { get { return Items.Count(); } }
        public SPGroup this[int index] { get { return Items.ElementAt(index); } }

        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = Items.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null) throw new SPException("Group cannot be found.");
                return group;
            }
        }

        public SPGroup GetByName(string name)
        {
            return this[name];
        }

        public SPGroup GetByID(int id)
        {
            SPGroup group = Items.FirstOrDefault(g => g.ID == id);
            if (group == null) throw new SPException("Group cannot be found.");
            return group;
        }

        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (site.Principals.OfType<SPGroup>().Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The specified name is already in use.");
            SPWeb web = site.RootWeb;
            if (web != null)
                EventHost.Run(new SPSecurityEventProperties(SPEventReceiverType.GroupAdding, web, SPObjectType.Group, web.Url, 0), web.EventReceivers, site.EventReceivers);
            SPGroup group = new SPGroup(site, site.NewPrincipalId(), name, owner as SPPrincipal, description);
            if (defaultUser != null) group.Members.Add(defaultUser);
            site.Principals.Add(group);
            FarmDatabases.Changed(site);
        }

        public void Remove(string name)
        {
            site.Principals.Remove(this[name]);
            FarmDatabases.Changed(site);
        }

        public IEnumerator<SPGroup> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public SPGroupCollection GetCollection(int[] ids)
        {
            return new SPGroupCollection(site, Items.Where(g => ids.Contains(g.ID)).ToList());
        }

        public SPGroupCollection GetCollection(string[] names)
        {
            return new SPGroupCollection(site, Items.Where(g => names.Any(n => string.Equals(n, g.Name, StringComparison.OrdinalIgnoreCase))).ToList());
        }

        public void RemoveByID(int id)
        {
            site.Principals.Remove(GetByID(id));
            FarmDatabases.Changed(site);
        }
    }
}
