/*
 * Keeps the role assignments of one CPWebWS in a list and looks them up by index, predicate or
 * principal ID. Removal drops the entries locally. When the member is a CPUserWS, that user is
 * also removed from the web through the UserGroup service. Group members are removed only locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;
using System.Collections;
using Belvovan.SPAccessCore.UserGroup;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPRoleAssignmentCollectionWS : IxcRoleAssignmentCollection
    {
        private List<IxcRoleAssignment> list;
        private CPWebWS parent;

        public CPRoleAssignmentCollectionWS(CPWebWS parent)
        {
            this.parent = parent;
            list = new List<IxcRoleAssignment>();
        }

        public IxcSecurableObject Parent
        {
            get { return parent; }
        }

        public void Add(IxcRoleAssignment roleAsmt)
        {
            list.Add(roleAsmt);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public IEnumerator<IxcRoleAssignment> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public IxcRoleAssignment this[int index]
        {
            get 
            {
                // An out-of-range index returns null instead of throwing.
                if (index < 0 || list.Count == 0 || index >= list.Count)
                {
                    return null;
                }

                return list[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public IxcRoleAssignment Find(Predicate<IxcRoleAssignment> match)
        {
            return list.Find(match);
        }

        public List<IxcRoleAssignment> FindAll(Predicate<SPObjects.IxcRoleAssignment> match)
        {
            return list.FindAll(match);
        }


        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void Remove(IxcPrincipal member)
        {
            // Matches by reference, not by ID, and runs before the service call, so the local
            // entries are already gone if that call throws.
            list.RemoveAll(r => r.Member == member);
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parent.Site.ID, parent.Url))
            {
                CPUserWS user = member as CPUserWS;
                if (user != null)
                {
                    userGroupProxy.RemoveUserFromWeb(user.Login);
                }
            }
        }

        public void Remove(int index)
        {
            // An invalid index throws here, before any service call. The local entry is removed
            // only after the service call succeeds.
            IxcPrincipal iPrincipal = list[index].Member;
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parent.Site.ID, parent.Url))
            {
                CPUserWS user = iPrincipal as CPUserWS;
                if (user != null)
                {
                    userGroupProxy.RemoveUserFromWeb(user.Login);
                }
            }
            list.RemoveAt(index);
        }

        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            // Compares IDs and returns the first assignment whose member ID equals the given
            // principal's, or null if there is none.
            return list.Find(r => r.Member.ID == principalToFind.ID);
        }
    }
}
