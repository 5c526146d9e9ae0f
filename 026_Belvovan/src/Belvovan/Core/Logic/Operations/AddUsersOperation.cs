using System.Collections.Generic;


using Belvovan.SPObjects;

using Belvovan.SPAccessCore;

using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Operation to add permissions to SP objects with unique permissions
    /// </summary>
    public class AddUsersOperation : PermissionsOperationBase
    {
        /// <summary>
        /// Constructor to configure special behavior of the operation instance
        /// </summary>
        public AddUsersOperation()
        {
            ProcessLists = true;
            ProcessItemsPermissions = true;
            ProcessSelectedContent = true;
            ProcessCommonAux = true;
            InitUsersGroups = true;
            RenewRowInAddChildSites = true;
            ProcessOnlyItemsWithUniquePermissions = true;
        }

        /// <summary>
        /// This action will be performed for every analyzed list item
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser spuser, galsaRio.Logic.Traverse trv, List<object> Additions)
        {
            // Items are gated by ManageLists, the same right as lists, not by an item-level
            // permission.
            if (DoesUserHavePermissionsToObject(item, trv.sCurrentUser, SPBasePermissions.ManageLists))
            {
                // The null second argument is passed for both items and lists.
                AddPermissions(item, null);
            }
        }

        /// <summary>
        /// This action will be performed for every analyzed list
        /// </summary>
        public override void ProcessListAction(IxcCPList list)
        {
            if (DoesUserHavePermissionsToObject(list, trv.sCurrentUser, SPBasePermissions.ManageLists))
            {
                AddPermissions(list, null);
            }
        }

        /// <summary>
        /// Check whether user specified has the given permissions to the object specified in the context 
        /// </summary>
        public bool DoesUserHavePermissionsToObject(IxcSecurableObject spObject, string suser, SPBasePermissions permissionMask)
        {
            // Objects that inherit permissions, and objects that are neither a list nor an item,
            // are always allowed; the check only applies where role assignments are unique.
            bool bAllowEdit = true;

            IxcCPList spList = spObject as IxcCPList;
            IxcCPListItem spListItem = spObject as IxcCPListItem;

            bool bHasUniqRoles = false;
            if (spList != null)
            {
                bHasUniqRoles = spList.HasUniqueRoleAssignments;
            }
            else if (spListItem != null)
            {
                bHasUniqRoles = spListItem.HasUniqueRoleAssignments;
            }

            if (bHasUniqRoles)
            {
                bool userIsAdminOrIsOwnerEblongsToAsGroups = galsaRio.Logic.SPAccess.DoesUserHavePermissions(spObject, suser, permissionMask);

                // A site collection administrator is allowed even without the requested permission
                // on the object.
                if (!trv.isUserSCAdmin && !userIsAdminOrIsOwnerEblongsToAsGroups)
                {
                   bAllowEdit = false;
                }
            }
            return bAllowEdit;
        }
    }
}
