/*
 * Removes users from a web's permissions. Static helpers also remove users' site-collection
 * profiles and their alerts. The constructor sets base-class flags so the traversal covers lists,
 * user and group initialisation, and only those items with unique permissions. Both list and item
 * callbacks forward to the base class's ManageUsers.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class delete user from a web
    /// </summary>
    public class DeleteUsersOperation : PermissionsOperationBase
    {

        #region Constructor

        public DeleteUsersOperation()
        {
            ProcessCommonAux = true;
            InitUsersGroups = true;
            RenewRowInAddChildSites = true;
            ProcessLists = true;
            ProcessItemsPermissions = true;
            ReqAllowUnsafeUpdates = true;
            ProcessOnlyItemsWithUniquePermissions = true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// For each name not on the traversal's do-not-delete list, finds the matching site users.
        /// Logins are compared in lower case through AreUsersEqual, and the matches are keyed by
        /// display login so each profile is removed once. The matches are then removed one by one.
        /// </summary>
        public static void DeleteUserProfile(List<string> users2Delete, IxcCPWeb iWeb, Traverse trv)
        {
            Dictionary<string, IxcCPUser> userProfPair = new Dictionary<string, IxcCPUser>();
            foreach (string name in users2Delete)
            {
                //Added the check to prevent dedsign user deletion
                if (!trv.lstDontDeleteUsers.Contains(name.ToLower()))
                {
                    foreach (IxcCPUser siteUser in iWeb.SiteUsers)
                    {
                        if (VersionCompatible.AreUsersEqual(name.ToLower(), siteUser.Login.ToLower()) && !trv.lstDontDeleteUsers.Contains(name.ToLower()))
                        {
                            string userLogin = SPAccessC.GetUserDisplayLogin(iWeb, name);
                            // Names that resolve to the same display login keep only their first
                            // matching site user, so a duplicate in users2Delete does not trigger
                            // a second removal.
                            if (siteUser != null && !userProfPair.ContainsKey(userLogin))
                                userProfPair.Add(userLogin, siteUser);
                        }
                    }
                }
            }
            foreach (string userName in userProfPair.Keys)
            {
                DeleteUserProfile(iWeb, trv, userName, userProfPair[userName]);
            }
        }

        /// <summary>
        /// Runs the user's pre-delete actions, then removes the user from the site users by ID and
        /// audits against the site. A failure is written as an error detail and traced, not
        /// rethrown. A null user does nothing.
        /// </summary>
        private static void DeleteUserProfile(IxcCPWeb iWeb, Traverse trv, string sUserName, IxcCPUser iUser)
        {
            if (iUser != null)
            {
                try
                {
                    iUser.PreDeleteActions();
                    iWeb.SiteUsers.RemoveByID(iUser.ID);
                    string strAudit = iWeb.Url + ": Removed user profile: " + sUserName + ". It entails all Site Collection's sites and content permissions removal.";
                    TaskWriter.WriteTaskDetail(trv.taskID, trv, iWeb.Site, strAudit, false, "SecRoleBindUpdate");
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, strAudit, Traverse.TraverseTimingSwitch);
                }
                catch (Exception x)
                {
                    string strMsg = iWeb.Url + ":Can not remove user profile for " + sUserName + " due to:" + x.Message;
                    TaskWriter.WriteTaskDetail(trv.taskID, trv, iWeb, strMsg, true, null);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, iWeb.Url + ": User " + sUserName + " " + x.ToString(), Traverse.TraverseTimingSwitch);
                }
            }
        }

        /// <summary>
        /// Deletes each alert owned by the user on this web and returns the number removed. If
        /// FindUser throws, userID stays 0 and no alerts are touched. An audit line is written only
        /// when the count is above zero, for example "Team: Removed 3 alerts for &lt;login&gt;".
        /// </summary>
        public static int DeleteAlerts(string user, IxcCPWeb web, Traverse trv)
        {
            string sUserName = SPAccessC.GetUserDisplayLogin(web, user);
            IxcCPAlertCollection alerts = web.Alerts;

            int iSiteAlertsRemovedCount = 0, userID = 0;

            try
            {
                userID = web.FindUser(user).ID;
            }
            catch
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Delete Alerts- user " + sUserName + " not found for a site " + web.Title, Traverse.TraverseTimingSwitch);
            }

            if (userID > 0)
            {
                foreach (IxcCPAlert alert in alerts)
                {
                    if (alert.UserId == userID)
                    {
                        Guid guidAlert = alert.ID;
                        alerts.Delete(guidAlert);
                        iSiteAlertsRemovedCount++;
                    }
                }
            }

            if (iSiteAlertsRemovedCount > 0)
            {
                string auditStr = web.Title + ": Removed " + iSiteAlertsRemovedCount + " alerts for " + sUserName;
                TaskWriter.WriteTaskDetail(trv.taskID, trv, web, auditStr, false, null);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, auditStr, Traverse.TraverseTimingSwitch);
            }

            return iSiteAlertsRemovedCount;
        }

        public override void ProcessListAction(IxcCPList list)
        {
            ManageUsers(list);
        }

        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<Object> Additions)
        {
            ManageUsers(item);
        }

        #endregion
    }
}
