using System;
using System.Collections.Generic;

using Microsoft.SharePoint;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using Belvovan.SPObjects;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Operation to manage users on SP objects permissions
    /// </summary>
    public class AddUsersToGroupOperation : PermissionsOperationBase
    {
        /// <summary>
        /// Constructor to configure special behavior of the operation instance
        /// </summary>
        public AddUsersToGroupOperation()
        {
            ProcessCommonAux = false;
            InitUsersGroups = true;
            isCleanupPermissions = false;
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Index 1 "True" turns on list and selected content processing and unsafe updates; the
            // comparison is case-sensitive against bool.ToString(), so "true" does not match.
            if (sAuxilliary.Length > 1)
            {
                if (sAuxilliary[1] == true.ToString())
                {
                    RenewRowInAddChildSites = true;
                    ProcessSelectedContent = true;
                    ProcessLists = true;
                    ReqAllowUnsafeUpdates = true;
                }
            }
            if (sAuxilliary.Length > 2)
            {
                // Index 2 "True" turns on cleanup; otherwise the constructor default of false
                // stays.
                if (sAuxilliary[2] == true.ToString())
                {
                    isCleanupPermissions = true;
                }
            }

            // Index 0 is read without a length check, so an empty array throws here; a null or
            // empty user string returns null instead of an empty list.
            if (!string.IsNullOrEmpty(sAuxilliary[0]))
            {
                List<string> userslist = new List<string>();
                // Users are lowercased and split on ';', so empty entries from a trailing ';' stay
                // in the list.
                userslist.AddRange(sAuxilliary[0].ToLower().Split(';'));

                if (InitUsersGroups)
                {
                    trv.LoadUserADGroups(userslist);
                }

                return userslist;
            }
            return null;
        }

        /// <summary>
        /// This action will be performed for every analyzed list
        /// </summary>
        public override void ProcessListAction(IxcCPList list)
        {
            ManageUsers(list);
        }

        /// <summary>
        /// This action will be performed for every analyzed list item
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser spuser, galsaRio.Logic.Traverse trv, List<object> Additions)
        {
            ManageUsers(item);
        }
    }
}
