/*
 * Presents the role assignments of a web, list or list item through IxcRoleAssignmentCollection,
 * wrapping each SPRoleAssignment in a CPRoleAssignment on the way out and unwrapping
 * CPRoleAssignment, CPUser and CPGroup on the way in. The collection is either handed in directly
 * or taken from a securable parent wrapper. Lookup by member comes in two forms: one asks
 * SharePoint for the principal's assignment, the other scans the collection comparing principal
 * IDs.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    public class CPRoleAssignmentCollection: CPBaseObject<SPRoleAssignmentCollection>, IxcRoleAssignmentCollection
    {
        private SPRoleAssignmentCollection roleAssignmentCollection;

        public CPRoleAssignmentCollection(SPRoleAssignmentCollection roleAssignmentCollection)
        {
            this.roleAssignmentCollection = roleAssignmentCollection;
        }

        public override SPRoleAssignmentCollection GetSharePointObject()
        {
            return roleAssignmentCollection;
        }

        public SPRoleAssignmentCollection SPRoleAssignmentCollection
        {
            get { return roleAssignmentCollection; }
        }

        /// <summary>
        /// Only a CPWeb, CPList or CPListItem parent yields a collection; any other parent leaves
        /// it null.
        /// </summary>
        public CPRoleAssignmentCollection(IxcSecurableObject parent)
        {
            SPRoleAssignmentCollection roleCol = null;

            CPWeb web = parent as CPWeb;
            CPList list = parent as CPList;
            CPListItem item = parent as CPListItem;

            if (web != null)
                roleCol = web.GetWeb().RoleAssignments;
            if (list != null)
                roleCol = list.GetList().RoleAssignments;
            if (item != null)
                roleCol = item.GetItem().RoleAssignments;

            roleAssignmentCollection = roleCol;
        }

        /// <summary>
        /// Accepts only CPUser or CPGroup members and throws InvalidOperationException otherwise;
        /// an ArgumentException from the SharePoint lookup comes back as null, as does a null
        /// result.
        /// </summary>
        public CPRoleAssignment GetRoleAssignment(IxcPrincipal member)
        {
            SPPrincipal principal = null;
            CPUser user = member as CPUser;
            if (user != null)
                principal = user.GetUser();
            if (principal == null)
            {
                CPGroup group = member as CPGroup;
                if (group != null)
                    principal = group.GetGroup();
            }
            if (principal == null)
                throw new InvalidOperationException("Can't cast 'member' argument to SPPrincipal.");

            SPRoleAssignment finidng = null;
            try
            {
                finidng = roleAssignmentCollection.GetAssignmentByPrincipal(principal);
            }
            catch (ArgumentException)
            {
            }

            if (finidng != null)
                return new CPRoleAssignment(finidng);
            return null;
        }


        public IxcSecurableObject Parent
        {
            get { return CoreSPCompatible.GetParentSecurableObject(roleAssignmentCollection); }
        }


        /// <summary>
        /// The assignment must be a CPRoleAssignment; its underlying SPRoleAssignment is added to
        /// the wrapped collection.
        /// </summary>
        public void Add(IxcRoleAssignment iRoleAsgmt)
        {
            SPRoleAssignment sPRoleAsgmt = (iRoleAsgmt as CPRoleAssignment).GetSPRoleAssginment();

            roleAssignmentCollection.Add(sPRoleAsgmt);
        }

        public int Count
        {
            get { return roleAssignmentCollection.Count; }
        }

        public IEnumerator<IxcRoleAssignment> GetEnumerator()
        {
            foreach (SPRoleAssignment sPRoleAssgmt in roleAssignmentCollection)
            {
                CPRoleAssignment cPRoleAssgmt = new CPRoleAssignment(sPRoleAssgmt);

                yield return cPRoleAssgmt;
            }
        }

        /// <summary>
        /// Out-of-range reads return null instead of throwing: with Count 3, indexes -1 and 3 both
        /// give null, while index 2 gives the last assignment.
        /// </summary>
        public IxcRoleAssignment this[int index]
        {
            get
            {
                if (index < 0 || roleAssignmentCollection.Count == 0 || index >= roleAssignmentCollection.Count)
                    return null;
                return new CPRoleAssignment(roleAssignmentCollection[index]);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The non-generic enumerator comes from CoreSPCompatible rather than from the wrapping
        /// iterator above.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return CoreSPCompatible.GetRoleAssignmentCollectionEnumerator(roleAssignmentCollection);
        }

        /// <summary>
        /// A CPUser or CPGroup member is removed by its SharePoint principal; any other principal
        /// type leaves the collection unchanged.
        /// </summary>
        public void Remove(IxcPrincipal member)
        {
            CPUser user = member as CPUser;
            if (user != null)
            {
                roleAssignmentCollection.Remove(user.GetUser());
            }
            CPGroup group = member as CPGroup;
            if (group != null)
            {
                roleAssignmentCollection.Remove(group.GetGroup());
            }
        }

        public void Remove(int index)
        {
            roleAssignmentCollection.Remove(index);
        }

        /// <summary>
        /// Linear scan matching only on the member's numeric ID, returning the first match or null;
        /// unlike GetRoleAssignment, it accepts any IxcPrincipal.
        /// </summary>
        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            foreach (SPRoleAssignment rol in roleAssignmentCollection)
            {
                if (rol.Member.ID == principalToFind.ID)
                    return new CPRoleAssignment(rol);
            }
            return null;
        }

    }
}
