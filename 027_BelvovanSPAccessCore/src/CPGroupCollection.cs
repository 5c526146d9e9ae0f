/*
 * Wraps a SharePoint group collection, looking groups up by ID, name or position, enumerating
 * them, adding and removing groups and narrowing to subsets by IDs or names. Lookups by ID or name
 * return null instead of a wrapper when no group comes back, while the position indexer always
 * wraps what it gets. Subsets come back as new CPGroupCollection wrappers around the collection
 * SharePoint returns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    using Microsoft.SharePoint.Utilities;
    public class CPGroupCollection : Belvovan.SPObjects.IxcCPGroupCollection
    {
        private SPGroupCollection spGroupCollection;

        public Belvovan.SPObjects.IxcCPGroup GetByID(int id)
        {
            SPGroup group = null;

            // Any exception from GetByID is caught and turned into null, so callers check the
            // result instead of catching.
            try
            {
                group = this.spGroupCollection.GetByID(id);
            }
            catch
            {
                return null;
            }
            if (group != null)
                return new CPGroup(group);
            else
                return null;
        }

        public Belvovan.SPObjects.IxcCPGroup this[string name]
        {
            get
            {
                SPGroup group = spGroupCollection[name];
                if (group != null)
                    return new CPGroup(group);
                else
                    return null;
            }
        }

        public Belvovan.SPObjects.IxcCPGroup this[int index]
        {
            // No null check here, unlike the name indexer.
            get { return new CPGroup(this.spGroupCollection[index]); }
        }

        public CPGroupCollection(SPGroupCollection spGroupCollection)
        {
            this.spGroupCollection = spGroupCollection;
        }

        #region IEnumerable<IxcCPGroup> Members

        public IEnumerator<Belvovan.SPObjects.IxcCPGroup> GetEnumerator()
        {
            // Yields a fresh CPGroup for each group as the enumeration proceeds; the non-generic
            // GetEnumerator below calls this one.
            foreach (SPGroup webGroup in spGroupCollection)
            {
                yield return new CPGroup(webGroup);
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Belvovan.SPObjects.IxcCPGroup>)this).GetEnumerator();
        }

        #endregion
        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="group">The group.</param>
        public void Add(Belvovan.SPObjects.IxcCPGroup group)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="defaultUser">The default user.</param>
        /// <param name="description">The description.</param>
        public void Add( string name, Belvovan.SPObjects.IxcPrincipal owner, Belvovan.SPObjects.IxcCPUser defaultUser, string description)
        {
            // defaultUser may be null, in which case null is passed on as the default user.
            SPUser user = null;
            if (defaultUser != null)
            {
                user = ((CPUser)defaultUser).GetSharePointObject();
            }
            // The owner's PrincipalType picks the overload: a user owner is unwrapped from CPUser
            // and a SharePoint group owner from CPGroup; for any other type nothing is added and
            // no error is raised.
            if (owner.PrincipalType == SPPrincipalType.User)
            {
                SPUser member = (owner as CPUser).GetSharePointObject();
                spGroupCollection.Add(name, member, user, description);
            }
            else if (owner.PrincipalType == SPPrincipalType.SharePointGroup)
            {

                SPGroup member = (owner as CPGroup).GetSharePointObject();
                spGroupCollection.Add(name, member, user, description);
            }

        }
        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveById(int id)
        {
            // Removes by the group's numeric ID, passed straight to SharePoint.
            spGroupCollection.RemoveByID(id);
        }
        /// <summary>
        /// Gets the collection.
        /// </summary>
        /// <param name="groupIds">The group ids.</param>
        /// <returns></returns>
        public Belvovan.SPObjects.IxcCPGroupCollection GetCollection(int[] groupIds)
        {
            // Returns a new wrapper around the subset SharePoint returns for the given IDs; the
            // names overload below works the same way.
            return new CPGroupCollection(spGroupCollection.GetCollection(groupIds));
        }
        /// <summary>
        /// Gets the collection.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <returns></returns>
        public Belvovan.SPObjects.IxcCPGroupCollection GetCollection(string[] names)
        {
            return new CPGroupCollection(spGroupCollection.GetCollection(names));
        }
    }
}
