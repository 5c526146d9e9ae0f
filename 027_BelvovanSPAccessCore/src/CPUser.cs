/*
 * Wraps SharePoint users and user collections behind IxcCPUser and IxcCPUserCollection, mapping
 * properties one to one and returning empty strings or null in place of missing SharePoint values.
 * A user can come from an existing SPUser or be looked up by login in a site opened from its GUID,
 * in which case the wrapper owns that site until it is disposed. The collection wrapper turns
 * failed lookups by ID, login or email into null and yields a new CPUser for each entry.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wraps an SPUser; Dispose releases the site opened by the site id constructor, if any.
    /// </summary>
    public class CPUser : CPBaseObject<SPUser>, IxcCPUser, IDisposable
    {
        /// <summary>
        /// Null when the login lookup in the site-GUID constructor fails.
        /// </summary>
        private SPUser user = null;
        /// <summary>
        /// Set only by the site-GUID constructor; the other constructor leaves it null, so Dispose
        /// has nothing to release.
        /// </summary>
        private SPSite ownedSite = null;

        #region Constructors
        public CPUser(SPUser auser)
        {
            user = auser;
        }

        /// <summary>
        /// The site stays open until this object is disposed, so the stored user keeps a usable
        /// web; a missing login leaves user null and only logs a warning.
        /// </summary>
        public CPUser(Guid siteGuid, string login)
        {
            // The user is read from the root web's SiteUsers, which covers the users of the whole
            // site collection.
            ownedSite = new SPSite(siteGuid);
            {
                SPWeb web = ownedSite.RootWeb;

                try
                {
                    user = web.SiteUsers[login];
                }
                catch (Exception)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "CPUser: User " + login + "is not found at the site with Guid " + siteGuid, SPAccessC.SPAccessSwitch);
                }
            }
        }

        public override SPUser GetSharePointObject()
        {
            return user;
        }

        #endregion

        /// <summary>
        /// Returns the NameId of the user's UserId, or an empty string when UserId is null or its
        /// NameId is empty.
        /// </summary>
        public string UserId
        {
            get
            {
                string sUserId = string.Empty;
                if (user.UserId != null && !string.IsNullOrEmpty(user.UserId.NameId))
                {
                    sUserId = user.UserId.NameId;
                }
                return sUserId;
            }
        }

        /// <summary>
        /// Turns a null or empty Sid into an empty string, so callers never get null.
        /// </summary>
        public string Sid
        {
            get
            {
                string sSid = string.Empty;
                string userSid = user.Sid;
                if (!string.IsNullOrEmpty(userSid))
                {
                    sSid = userSid;
                }
                return sSid;
            }
        }

        #region IxcCPUser Members


        public string Login
        {
            get
            {
                return user.LoginName;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Email
        {
            get
            {
                return user.Email;
            }
            set
            {
                user.Email = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return user.Name;
            }
            set
            {
                user.Name = value;
            }
        }

        public bool IsDomainGroup
        {
            get
            {
                return user.IsDomainGroup;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int ID
        {
            get
            {
                return user.ID;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public SPUser GetUser()
        {
            return user;
        }

        public string Name
        {
            get
            {
                return user.Name;
            }
            set
            {
                user.Name = value;
            }
        }

        public IxcCPWeb ParentWeb
        {
            get
            {
                return new CPWeb(user.ParentWeb);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsSiteAdmin
        {
            get
            {
                return user.IsSiteAdmin;
            }
            set
            {
                user.IsSiteAdmin = value;
            }
        }

        public IxcCPGroupCollection Groups
        {
            get { return new CPGroupCollection(user.Groups); }
        }


        #endregion


        /// <summary>
        /// Derived from IsDomainGroup: a domain group reports SecurityGroup, everything else
        /// reports User.
        /// </summary>
        public SPPrincipalType PrincipalType
        {
            get { return IsDomainGroup ? SPPrincipalType.SecurityGroup : SPPrincipalType.User; }
        }

        public void Update()
        {
            user.Update();
        }

        /// <summary>
        /// Builds an in-memory assignment of this user to one role definition, which must be a
        /// CPRoleDefinition; nothing here adds the assignment to a securable object or saves it.
        /// </summary>
        public IxcRoleAssignment CreateRoleAssignment(IxcSecurableObject host, IxcRoleDefinition roleDef)
        {
            SPRoleAssignment newRoleAssignment = new SPRoleAssignment(user);
            newRoleAssignment.RoleDefinitionBindings.Add(((CPRoleDefinition)roleDef).GetSharePointObject());
            return new CPRoleAssignment(newRoleAssignment);
        }





        /// <summary>
        /// Clears the site admin flag and saves the user only when the flag is set, so a call for a
        /// non-admin writes nothing.
        /// </summary>
        public void PreDeleteActions()
        {
            if (this.user.IsSiteAdmin)
            {
                this.user.IsSiteAdmin = false;
                this.user.Update();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ownedSite is set to null after disposal, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && ownedSite != null)
            {
                ownedSite.Dispose();
                ownedSite = null;
            }
        }
    }

    /// <summary>
    /// Every wrapper read from this collection is a new CPUser over an existing SPUser, so none of
    /// them owns a site to dispose.
    /// </summary>
    class CPUserCollection : CPBaseObject<SPUserCollection>, IxcCPUserCollection
    {
        private SPUserCollection users;

        #region Constructor
        public CPUserCollection(SPUserCollection users)
        {
            this.users = users;
        }
        #endregion

        public void RemoveByID(int id)
        {
            users.RemoveByID(id);
        }

        public void Remove(string loginName)
        {
            users.Remove(loginName);
        }

        public void Remove(int index)
        {
            users.Remove(index);
        }


        /// <summary>
        /// Any exception from GetByID is swallowed and, like a null user, gives null.
        /// </summary>
        public IxcCPUser GetByID(int id)
        {
            SPUser user = null;
            try
            {
                user = users.GetByID(id);
            }
            catch { }
            if (user != null)
                return new CPUser(user);

            return null;
        }

        /// <summary>
        /// Only SPException becomes null here; other exceptions from the login lookup propagate.
        /// </summary>
        public IxcCPUser GetByLoginName(string loginName)
        {
            try
            {
                SPUser user = users[loginName];

                if (user != null)
                    return new CPUser(user);
                return null;
            }
            catch (SPException)
            {
                return null;
            }
        }

        /// <summary>
        /// Every exception from the email lookup is turned into null.
        /// </summary>
        public IxcCPUser GetByEmail(string emailAddress)
        {
            try
            {
                SPUser user = users.GetByEmail(emailAddress);
                if (user != null)
                    return new CPUser(user);
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the lookups above, an invalid index is not caught here.
        /// </summary>
        public IxcCPUser this[int iIndex]
        {
            get { return new CPUser(users[iIndex]); }
        }

        /// <summary>
        /// A null wrapped collection enumerates as empty instead of throwing.
        /// </summary>
        public IEnumerator<IxcCPUser> GetEnumerator()
        {
            if (users == null)
                yield break;
            foreach (SPUser user in users)
            {
                yield return new CPUser(user);
            }
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        public override SPUserCollection GetSharePointObject()
        {
            return users;
        }
    }
}
