/*
 * Holds a list of IxcCPUser wrappers and answers lookups and removals against it. The list is
 * either passed in ready-made or built from a client UserCollection, which is loaded in one round
 * trip and wrapped user by user with the given parent web. Lookups scan the list with Find. Each
 * comparison reads a lazily loaded user property, so a scan can make one server call per user not
 * yet loaded. Removals go to the web-service layer by login.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    internal class CPUserCollectionClient : IxcCPUserCollection
    {
        Microsoft.SharePoint.Client.List siteUserInfoList;
        List<ListItem> siteUserInfoListItems;
        UserCollection usersCollection;
        ClientContext context;
        
        List<IxcCPUser> iUsers = new List<IxcCPUser>();

        public CPUserCollectionClient(List<IxcCPUser> users)
        {
            iUsers = users;
        }

        /// <summary>
        /// The users of a user collection (a group's, or a web's site users), each with the web
        /// as its parent.
        /// </summary>
        public CPUserCollectionClient(UserCollection users, CPWebClient parentWeb)
        {
            usersCollection = users;
            context = (ClientContext)users.Context;
            context.Load(users);
            context.ExecuteQuery();
            // Every user shares the same parentWeb wrapper.
            iUsers = users.Select(u => (IxcCPUser)new CPUserClient(u, parentWeb)).ToList();
        }

        /// <summary>
        /// Every user of the site collection the web belongs to.
        /// </summary>
        public CPUserCollectionClient(Web web)
            : this(web.SiteUsers, new CPWebClient((ClientContext)web.Context, web))
        {
        }

        public void RemoveByID(int id)
        {
            RemoveUserFromSite(iUsers.Find(u => u.ID == id));
        }

        /// <summary>
        /// A null user, which Find returns when nothing matches, is ignored. Removal is sent to the
        /// server only, so iUsers still holds the wrapper afterwards.
        /// </summary>
        private static void RemoveUserFromSite(IxcCPUser iUser)
        {
            if (iUser != null)
            {
                Web_Services.CommonWS.RemoveUserFromSite(iUser.Login, iUser.ParentWeb.ID, iUser.ParentWeb.Url);
            }
        }

        public void Remove(string loginName)
        {
            RemoveUserFromSite(iUsers.Find(u => u.Login == loginName));
        }

        public void Remove(int index)
        {
            // ElementAt throws ArgumentOutOfRangeException for an index outside the list.
            RemoveUserFromSite(iUsers.ElementAt(index));
        }

        public Belvovan.SPObjects.IxcCPUser GetByID(int id)
        {
            // Returns the first match, or null when no user has that ID.
            return iUsers.Find(user => user.ID == id);
        }

        public Belvovan.SPObjects.IxcCPUser GetByLoginName(string loginName)
        {
            return iUsers.Find(user => user.Login == loginName);
        }

        public Belvovan.SPObjects.IxcCPUser GetByEmail(string emailAddress)
        {
            return iUsers.Find(user => user.Email == emailAddress);
        }

        public IEnumerator<Belvovan.SPObjects.IxcCPUser> GetEnumerator()
        {
            return iUsers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Belvovan.SPObjects.IxcCPUser this[int iIndex]
        {
            get { return iUsers[iIndex]; }
        }

    }
}
