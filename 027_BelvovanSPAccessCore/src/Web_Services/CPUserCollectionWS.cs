/*
 * Keeps a site's users in an in-memory list, filled either from XML by CommonWS.ReadUsersFromXML
 * or from a list the caller passes in. Lookups by ID, login, email or index run against that list
 * only. Every removal goes through RemoveUser, which removes the user on the server, then from the
 * list, and then clears the parent web's siteUsers field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Belvovan.SPObjects;
namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPUserCollectionWS : IxcCPUserCollection
    {
        private CPWebWS parentWeb;
        private List<IxcCPUser> users = new List<IxcCPUser>();
        public CPUserCollectionWS(XmlNode xmlNode, CPWebWS parent)
        {
            CommonWS.ReadUsersFromXML(users, xmlNode, parent);

            parentWeb = parent;
        }
        public CPUserCollectionWS(List<IxcCPUser> users, CPWebWS parent)
        {
            // The caller's list is kept by reference, so removals here also change that list.
            this.users = users;
            parentWeb = parent;
        }
        public void RemoveByID(int id)
        {
            var user = users.Find(u => u.ID == id);
            // An unknown ID, like an unknown login in Remove(string), finds null and does nothing.
            RemoveUser(user);
        }
        private void RemoveUser(IxcCPUser user)
        {
            if (user != null)
            {
                // The server call comes first; if it throws, the list and the parent's siteUsers
                // field stay unchanged.
                CommonWS.RemoveUserFromSite(user.Login, parentWeb.ID, parentWeb.Url);
                users.Remove(user);
                parentWeb.siteUsers = null;
            }
        }
        public void Remove(string loginName)
        {
            var user = users.Find(u => u.Login == loginName);
            RemoveUser(user);
        }
        public void Remove(int index)
        {
            // An index out of range throws before any removal takes place.
            IxcCPUser user = users.ElementAt(index);
            RemoveUser(user);
        }

        public IxcCPUser GetByID(int id)
        {
            return users.Find(user => user.ID == id);
        }
        public IxcCPUser GetByLoginName(string loginName)
        {
            // Login matching is exact and case-sensitive, unlike GetByEmail, which lowercases both
            // sides.
            return users.Find(user => user.Login == loginName);
        }
        public IxcCPUser GetByEmail(string emailAddress)
        {
            return users.Find(user => user.Email.ToLower() == emailAddress.ToLower());
        }
        public IxcCPUser this[int iIndex]
        {
            get
            {
                return users[iIndex];
            }
        }
        public IEnumerator<IxcCPUser> GetEnumerator()
        {
            return users.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
