// Part of the client object model stand-in: the permissions a user has on a web, list or item of the farm: the
// permission levels bound to the user, and to the groups the user is in, by the role assignments that apply there
// (its own, or those it inherits); a site collection administrator has them all.
using System;
using System.Linq;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmPermissions
    {
        public static BasePermissions OfCurrentUser(object securable)
        {
            SPWeb web = WebOf(securable);
            return web == null ? null : For((SPSecurableObject)securable, web.CurrentUser);
        }

        public static BasePermissions OfUser(object securable, string loginName)
        {
            SPWeb web = WebOf(securable);
            SPUser user = web.SiteUsers.Cast<SPUser>().FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                throw new ServerException("User cannot be found.");
            return For((SPSecurableObject)securable, user);
        }

        private static SPWeb WebOf(object securable)
        {
            SPListItem item = securable as SPListItem;
            if (item != null)
                return item.ParentList.ParentWeb;
            SPList list = securable as SPList;
            return list != null ? list.ParentWeb : securable as SPWeb;
        }

        private static BasePermissions For(SPSecurableObject securable, SPUser user)
        {
            if (user == null)
                return BasePermissions.FromMask(0);
            if (user.IsSiteAdmin)
                return BasePermissions.FromMask((ulong)SPBasePermissions.FullMask);
            ulong mask = 0;
            foreach (SPRoleAssignment assignment in securable.RoleAssignments)
            {
                SPGroup group = assignment.Member as SPGroup;
                bool applies = assignment.Member.ID == user.ID || group != null && group.Users.Cast<SPUser>().Any(u => u.ID == user.ID);
                if (applies)
                    foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
                        mask |= (ulong)role.BasePermissions;
            }
            return BasePermissions.FromMask(mask);
        }
    }
}
