/*
 * Static helpers for user management. They map a permission name to a role, fill user-migration
 * data from people pickers, and run user or group-permission actions synchronously through
 * ActionManager. Permission reports and user profile lookups are passed on to shared logic
 * classes. No state is kept between calls; each method works only on the objects passed to it.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;


using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Selection;
using Microsoft.SharePoint.WebControls;
using xcCommon = Belvovan.CommonCore;
using Belvovan.Core.Logic;

namespace Belvovan.Core.OuterModel.Operations
{
    public static class CPUserMgr
    {
        /// <summary>
        /// Compares sPermission with the localized permission names in order, and the first match
        /// sets data.role. A name that matches none of them leaves role as it was.
        /// </summary>
        public static void SetRolesByPermission(galsaRio.Logic.UsrMgrData data)
        {
            
            if (data.sPermission == Belvovan.CommonCore.xcAdminResources.FullControl)
                data.role = galsaRio.Logic.CPRoleType.Administrator;
            else if (data.sPermission == Belvovan.CommonCore.xcAdminResources.Design)
                data.role = galsaRio.Logic.CPRoleType.Designer;
            else if (data.sPermission == Belvovan.CommonCore.xcAdminResources.Contribute)
                data.role = galsaRio.Logic.CPRoleType.Contributor;
            else if (data.sPermission == Belvovan.CommonCore.xcAdminResources.Read)
                data.role = galsaRio.Logic.CPRoleType.Reader;
            else if (data.sPermission == Belvovan.CommonCore.xcAdminResources.Edit)
                data.role = galsaRio.Logic.CPRoleType.Editor;
            
            return;
        }

        /// <summary>
        /// Uses only the first entity from each of the two migration pickers, and adds a pair only
        /// when both pickers return at least one entity. The exclude list is read separately as
        /// comma-separated accounts. The method always returns true.
        /// </summary>
        public static bool SetMigrateData(galsaRio.Logic.xcMigrateUserData data, IxcPeopleEditor ctrlUsersToMigrate, IxcPeopleEditor ctrlMigrateTo, IxcPeopleEditor ctrlExcludeUsers)
        {
            List<galsaRio.Logic.CPUserEntity> fromUsers = ctrlUsersToMigrate.GetCPEntities(true, true);
            List<galsaRio.Logic.CPUserEntity> toUsers = ctrlMigrateTo.GetCPEntities(true, true);

            if (fromUsers.Count > 0 && toUsers.Count > 0)
            {
                data.migrateUsers.Add(fromUsers[0].Login, toUsers[0].Login);
            }

            // The cast needs ctrlExcludeUsers to be a PeopleEditor at run time; otherwise an
            // InvalidCastException is thrown.
            data.excludeUsers = ((PeopleEditor)ctrlExcludeUsers).CommaSeparatedAccounts;
            return true;
        }

        /// <summary>
        /// Runs the chosen action on the calling thread and returns the action data gathered in the
        /// manager's TraverseObj. sUsers is used only in the user branch; the group-permission
        /// branch works from data alone.
        /// </summary>
        public static galsaRio.Logic.ActionDataHolder RunSync(bool isGroupPermOperation, string TaskName, string TaskID, string guid, string roottype, string sUsers, galsaRio.Logic.UsrMgrData data)
        {
            ActionManager actMplb = new ActionManager();
            if (isGroupPermOperation)
            {
                actMplb.ManageGroupPermissions(TaskName, TaskID,
                    guid,
                    roottype, 
                    SPAccessA.GetUserName(), //sAdmin contains user details
                    data, false);
            }
            else
            {
                // The task log names the users as they were entered, as a scheduled run does.
                data.InWildcardSource = sUsers;
                actMplb.ManageUsers(TaskName, TaskID,
                    sUsers, guid,
                    roottype,
                    SPAccessA.GetUserName(), //sAdmin contains user details
                    data);
            }
            return actMplb.TraverseObj.ActionData; 
        }

        public static DataSet PopulatePermissions(string culture, string guid, string type, string SessionId, bool useSelect, bool includeSiteAdmin, bool limitScopetoSC, List<galsaRio.Logic.PTTreeNode> selection, bool includeAnonymous)
        {
            return galsaRio.Reports.ReportsCommon.PopulatePermissions(culture, guid, type, SessionId, useSelect, includeSiteAdmin, limitScopetoSC, selection, includeAnonymous);
        }

        #region UPA Methods

        /// <summary>
        /// Results and problems are written into the caller's properties dictionary and errors list
        /// rather than returned.
        /// </summary>
        public static void GetUserProfileProperties(Guid wapguid, Dictionary<string, galsaRio.Logic.UserProfileProperty> properties, List<string> errors)
        {
             galsaRio.Logic.UserProfilesCommon.GetUserProfileProperties(wapguid, properties, errors);
        }

        public static List<string> GetUserProfilePropertyValues(Guid siteguid, string propertyName, List<string> errors)
        {
            return galsaRio.Logic.UserProfilesCommon.GetUserProfilePropertyValues(siteguid, propertyName, errors);
        }
        #endregion
    }
}
