/*
 * Duplicates users' permissions by passing each list, and each list item with unique permissions,
 * to the base class's ManageUsers. Unlike DeleteUsersOperation, the constructor does not request
 * unsafe updates, user and group initialisation or common-row renewal.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class duplicate user to a web
    /// </summary>
    public class DuplicateUsersOperation : PermissionsOperationBase
    {
        #region Constructor

        public DuplicateUsersOperation()
        {
            ProcessCommonAux = true;
            ProcessLists = true;
            ProcessItemsPermissions = true;
            ProcessOnlyItemsWithUniquePermissions = true;
        }

        #endregion

        #region Methods

        public override void ProcessListAction(Belvovan.SPObjects.IxcCPList list)
        {
            ManageUsers(list);
        }

        public override void ProcessListItemAction(Belvovan.SPObjects.IxcCPListItem item, Belvovan.SPObjects.IxcCPUser spuser, Traverse trv, List<Object> Additions)
        {
            ManageUsers(item);
        }
        #endregion
    }
}
