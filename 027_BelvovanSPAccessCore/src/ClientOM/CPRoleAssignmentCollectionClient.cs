/*
 * Exposes a securable object's role assignments through IxcRoleAssignmentCollection. The whole
 * collection is loaded once in the constructor, so Count, the indexer and enumeration read data
 * that has already been fetched. Each read wraps an assignment in a new CPRoleAssignmentClient
 * bound to the same parent web. Add, both Remove overloads and GetAssignmentByPrincipal turn the
 * wrapper principals back into client objects and run ExecuteQuery straight away, so each change
 * reaches the server before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using clientOM = Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPRoleAssignmentCollectionClient : CPBaseObject<clientOM.RoleAssignmentCollection>, IxcRoleAssignmentCollection
    {
        private clientOM.RoleAssignmentCollection roleACollection;
        private IxcSecurableObject parent;
        private CPWebClient parentWeb;
        private clientOM.ClientContext context;

        /// <summary>
        /// The role assignments of a web, list or item (parent), loaded with their members and
        /// bindings; parentWeb is the web the members are resolved in.
        /// </summary>
        public CPRoleAssignmentCollectionClient(clientOM.RoleAssignmentCollection roleAssignments, IxcSecurableObject parent, CPWebClient parentWeb)
        {
            this.roleACollection = roleAssignments;
            this.parent = parent;
            this.parentWeb = parentWeb;
            this.context = (clientOM.ClientContext)roleAssignments.Context;
            // This load must happen before Count, the indexer or enumeration are used, because
            // reading an unloaded collection in the client object model fails.
            context.Load(roleAssignments);
            context.ExecuteQuery();
        }

        override public clientOM.RoleAssignmentCollection GetSharePointObject()
        {
            return roleACollection;
        }

        public IxcSecurableObject Parent
        {
            get { return parent; }
        }

        public void Add(IxcRoleAssignment item)
        {
            // A user wrapper is tried first and a group wrapper second. A member of any other type
            // leaves spPrincipal null, and Add then does nothing.
            clientOM.Principal spPrincipal = null;
            CPUserClient user = item.Member as CPUserClient;
            if (user != null)
                spPrincipal = user.getUser();

            if (spPrincipal == null)
            {
                CPGroupClient group = item.Member as CPGroupClient;
                if (group != null)
                    spPrincipal = group.GetSharePointObject();
            }

            if (spPrincipal != null)
            {
                // The bindings must be a CPRoleDefinitionBindingCollectionClient; any other
                // implementation makes this cast throw InvalidCastException. The binding changes
                // queued by that wrapper are sent together with the new assignment in this one
                // ExecuteQuery.
                roleACollection.Add(spPrincipal, ((CPRoleDefinitionBindingCollectionClient)item.RoleDefinitionBindings).GetSharePointObject());
                context.ExecuteQuery();
            }
        }

        public int Count
        {
            get { return roleACollection.Count; }
        }

        public IEnumerator<IxcRoleAssignment> GetEnumerator()
        {
            foreach (clientOM.RoleAssignment assignment in roleACollection)
            {
                CPRoleAssignmentClient roleAssignmentClientOM = new CPRoleAssignmentClient(assignment, parentWeb);
                yield return roleAssignmentClientOM;
            }
        }

        public IxcRoleAssignment this[int index]
        {
            get 
            {
                // An out-of-range index gives null rather than an exception. For example, with
                // Count 3, index 3 or -1 returns null and index 2 returns the last assignment.
                if (index < 0 || roleACollection.Count == 0 || index >= roleACollection.Count)
                    return null;
                return new CPRoleAssignmentClient(roleACollection[index], parentWeb);
            }
            set { throw new NotImplementedException(); }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return roleACollection.Cast<clientOM.RoleAssignment>().GetEnumerator();
        }

        public void Remove(Belvovan.SPObjects.IxcPrincipal member)
        {
            // The user case is handled first and returns right after its deletion is committed. A
            // principal that is neither a user wrapper nor a group wrapper is ignored.
            CPUserClient user = member as CPUserClient;
            if (user != null)
            {
                roleACollection.GetByPrincipal(user.getUser()).DeleteObject();
                context.ExecuteQuery();
                return;
            }
  
            CPGroupClient group = member as CPGroupClient;
            if (group != null)
            {
                roleACollection.GetByPrincipal(group.GetSharePointObject()).DeleteObject();
                context.ExecuteQuery();
            }
        }

        public void Remove(int index)
        {
            // Only a null or empty collection is skipped. The index goes straight to ElementAt,
            // which throws ArgumentOutOfRangeException when it lies outside the loaded items.
            if (roleACollection != null && roleACollection.Count > 0)
            {
                roleACollection.ElementAt(index).DeleteObject();
                context.ExecuteQuery();
            }
        }

        public IxcRoleAssignment GetAssignmentByPrincipal(Belvovan.SPObjects.IxcPrincipal principalToFind)
        {
            // Only the principal's ID is used for the lookup. An unknown ID is detected only when
            // the query runs, so the catch below turns that server error into a null result.
            clientOM.RoleAssignment roleAssignment = roleACollection.GetByPrincipalId(principalToFind.ID);
            if (roleAssignment != null)
            {
                try
                {
                    context.Load(roleAssignment);
                    context.ExecuteQuery();
                    return new CPRoleAssignmentClient(roleAssignment, parentWeb);
                }
                catch (System.Exception)
                {
                    // Any failure during the load, not only a missing assignment, is returned as
                    // null.
                    return null;
                }
            }
            else
                return null;
        }

    }
}
