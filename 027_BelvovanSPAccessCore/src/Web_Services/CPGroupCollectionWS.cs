/*
 * Holds the SharePoint groups of one parent web in an in-memory list and answers lookups by name,
 * position and ID from that list. The list is filled either from the role assignments whose member
 * is a SharePoint group or by Add calls. Creating and removing groups goes through the UserGroup
 * service proxy for the parent's site ID and URL. After each change, LoadWebData is called on the
 * parent when it is a CPWebWS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore.UserGroup;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPGroupCollectionWS : IxcCPGroupCollection
    {
        #region Variables
        /// <summary>
        /// The site ID and URL of this web select the UserGroup service endpoint, and this web is
        /// reloaded after each change.
        /// </summary>
        private IxcCPWeb parentWeb = null;
        List<SPObjects.IxcCPGroup> iGroups = new List<SPObjects.IxcCPGroup>();
        #endregion

        #region Constructor
        public CPGroupCollectionWS(IxcCPWeb parentWeb)
        {
            this.parentWeb = parentWeb;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless roleAssignments is a
        /// CPRoleAssignmentCollectionWS. Each member whose principal type is SharePointGroup is
        /// then cast to IxcCPGroup.
        /// </summary>
        public CPGroupCollectionWS(CPWebWS parentWeb, IxcRoleAssignmentCollection roleAssignments)
        {
            this.parentWeb = parentWeb;
            List<SPObjects.IxcRoleAssignment> list =
                ((CPRoleAssignmentCollectionWS)roleAssignments).FindAll(role => role.Member.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup);
            if (list != null)
            {
                iGroups = list.Select(role => (SPObjects.IxcCPGroup)role.Member).ToList();
            }
        }
        #endregion

        #region Public Interface
        #region Accessor/Indexers
        public SPObjects.IxcCPGroup this[string name]
        {
            get 
            {
                // Uses an exact, case-sensitive match on Name. Returns null when no group matches,
                // and the first match when several groups share a name.
                return iGroups.FirstOrDefault(g => g.Name == name);
            }
        }

        public SPObjects.IxcCPGroup this[int index]
        {
            // Unlike the lookups by name and ID, an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            get { return iGroups[index]; }
        }

        public IxcCPGroup GetByID(int id)
        {
            return iGroups.FirstOrDefault(g => g.ID == id);
        }
        #endregion

        #region IEnumerable<IxcCPGroup> Members
        public System.Collections.Generic.IEnumerator<SPObjects.IxcCPGroup> GetEnumerator()
        {
            return iGroups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<SPObjects.IxcCPGroup>)this).GetEnumerator();
        }

        #endregion
        #endregion

        #region IxcCPGroupCollection Members

        public void Add(SPObjects.IxcCPGroup group)
        {
            // Changes only the local list. Nothing is sent to the server and duplicates are not
            // rejected.
            iGroups.Add(group);
        }

        public void Add(string name, SPObjects.IxcPrincipal owner, SPObjects.IxcCPUser defaultUser, string description)
        {
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parentWeb.Site.ID, parentWeb.Url))
            {
                // A user owner is sent as its login with type "user", and it also becomes the
                // default user when none is given. A group owner is sent by name with type "group"
                // and, without a default user, a null default. Any other principal type creates
                // nothing, yet the parent is still reloaded. The local list is not changed here.
                if (owner.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.User)
                {
                    SPObjects.IxcCPUser iOwner = owner as SPObjects.IxcCPUser;
                    userGroupProxy.AddGroup(name, iOwner.Login, "user", defaultUser != null ? defaultUser.Login : iOwner.Login, description);
                }
                else if (owner.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup)
                {
                    userGroupProxy.AddGroup(name, owner.Name, "group", defaultUser != null ? defaultUser.Login : null, description);
                }
                ResetParentGroups();
            }
        }

        private void ResetParentGroups()
        {
            CPWebWS webopObj = parentWeb as CPWebWS;
            if (webopObj != null)
            {
                webopObj.LoadWebData();
            }
        }

        public void RemoveById(int id)
        {
            // An unknown ID causes no service call and no reload. A group that is found is removed
            // on the server by name before it leaves the local list.
            SPObjects.IxcCPGroup iGrp = iGroups.Find(g => g.ID == id);
            if (iGrp != null)
            {
                using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parentWeb.Site.ID, parentWeb.Url))
                {
                    userGroupProxy.RemoveGroup(iGrp.Name);
                    iGroups.Remove(iGrp);
                    ResetParentGroups();
                }
            }
        }

        public SPObjects.IxcCPGroupCollection GetCollection(int[] groupIds)
        {
            // The result keeps this collection's order, not the order of groupIds, and IDs without
            // a group are skipped. For example, groups with IDs 3, 5 and 7 and groupIds {7, 3}
            // give 3 then 7.
            var filteredGroups = iGroups.Where(i => groupIds.Contains(i.ID)).ToList();
            CPGroupCollectionWS iGroupColl = new CPGroupCollectionWS(parentWeb);
            foreach (var item in filteredGroups)
            {
                iGroupColl.Add(item);
            }
            return iGroupColl;
        }

        public SPObjects.IxcCPGroupCollection GetCollection(string[] names)
        {
            // Applies the same filter with an exact Name match, and the new collection gets the
            // same parent web.
            var filteredGroups = iGroups.Where(i => names.Contains(i.Name)).ToList();
            CPGroupCollectionWS iGroupColl = new CPGroupCollectionWS(parentWeb);
            foreach (var item in filteredGroups)
            {
                iGroupColl.Add(item);
            }
            return iGroupColl;
        }
        #endregion
    }
}
