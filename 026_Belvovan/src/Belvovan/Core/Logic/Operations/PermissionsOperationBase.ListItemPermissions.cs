/*
 * Applies and reports SharePoint permissions for a permissions operation. It grants roles on webs,
 * lists and items, builds the SQL for cached user-rights and web-application-policy reports, fills
 * report rows for lists and items, and keeps running totals of distinct allowed users. Item walks
 * go through ListItemsCommon.ProcessListFolderItems, which calls the delegate methods here with a
 * List<object> of extra arguments; each delegate depends on the slot order of that list, and some
 * write values back into it. State is shared on the instance (dictAllowedUsers, UsedADGroupNames
 * and UnresolvedNames hold lower-case names for the totals) and on trv (lstAux, hshUserGroups, the
 * item counters and the current row).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Security.Principal;
using System.Diagnostics;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;


using galsaRio.Logic;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public partial class PermissionsOperationBase : OperationBase
    {
        /// <summary>
        /// Grants spuser's permissions below a host: for a web it handles each of its lists, and
        /// for a list it handles that list's items. A host that is neither a web nor a list is left
        /// untouched.
        /// </summary>
        internal void AddPermissionsToContent(IxcSecurableObject host, IxcCPUser spuser, bool blnPropagateItems)
        {
            IxcCPWeb spweb = host as IxcCPWeb;
            IxcCPList splist = host as IxcCPList;

            if (spweb != null)
            {
                foreach (IxcCPList sList in spweb.Lists)
                {
                    //we don't process hidden SharePoint lists
                    if (sList.Hidden)
                        continue;

                    // Each list carries the operation's unique-only setting into its own item
                    // walk, so it must be copied before AddPermissions runs on that list.
                    sList.ProcessOnlyItemsWithUniquePermissions = ProcessOnlyItemsWithUniquePermissions;

                    LoggingUtil.WriteTrace(TraceLevel.Info, "AddPermissionsToContent - Processing List: " + sList.Title, Traverse.ListsProcessingSwitch);
                    AddPermissions(sList, spuser);
                }
            }

            else if (splist != null)
            {
                // The caller's flag is only the default. A tree node chosen for this list
                // overrides it with its AllChildren setting.
                bool blnPropagate = blnPropagateItems;

                //Determine specific settings
                Dictionary<Guid, PTTreeNode> dictWebLists = Common.GetMember(this.trv.Lists, splist.ParentWeb.ID);
                // GetMember may return null when the parent web has no selected lists. In that
                // case, or when this list is not among them, the default flag stands.
                if (dictWebLists != null && dictWebLists.ContainsKey(splist.ID))
                {
                    PTTreeNode noder = dictWebLists[splist.ID];
                    blnPropagate = noder.AllChildren;
                }

                if (blnPropagate)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, "AddPermissionsToContent - Processing List Items: " + splist.Title, Traverse.ListsProcessingSwitch);
                    // Items are fetched folder by folder from the root, and the delegate runs once
                    // per returned batch, so AddListItemPermissions may be called many times for
                    // one list.
                    splist.GetFolderItems(splist.RootFolder, delegate(IxcCPListItemCollection itemsCol)
                    {
                        AddListItemPermissions(itemsCol, spuser);
                    });
                }

            }
            return;
        }

        /// <summary>
        /// Delegate for the item walk started by AddListItemPermissions. It takes the user from
        /// slot 0 of Additions and not from iUser, so the user packed by the caller wins; an empty
        /// list or a non-user in slot 0 gives null.
        /// </summary>
        public void AddItemPermissionsToDelegate(IxcCPListItem item, IxcCPUser iUser, Traverse trv, List<Object> Additions)
        {
            IxcCPUser u = null;

            if (Additions != null && Additions.Count >= 1 && Additions[0] is IxcCPUser)
            {
                u = Additions[0] as IxcCPUser;
            }
            AddPermissions(item, u);
        }

        /// <summary>
        /// Packs the user as the single extra argument for the walk. When spuser is null, Additions
        /// stays null, and AddItemPermissionsToDelegate then passes a null user to AddPermissions.
        /// </summary>
        private void AddListItemPermissions(IxcCPListItemCollection itemsCol, IxcCPUser spuser)
        {
            List<Object> Additions = null;
            if (spuser != null)
            {
                Additions = new List<Object>();
                Additions.Add(spuser);
            }
            ListItemsCommon.ProcessListFolderItems(itemsCol, null, this.trv, Additions, true, true, AddItemPermissionsToDelegate);
            return;
        }

        /// <summary>
        /// Grants role2add to a user on host, either by adding a binding to an existing assignment
        /// or by creating one, and writes a task-detail line for it. The assignment is passed by
        /// ref, so a caller granting several roles can reuse the one created on the first call.
        /// </summary>
        public void AddNewPermission(ref IxcRoleAssignment iNewRoleAssignment, IxcRoleDefinition role2add, IxcSecurableObject host, CPUserEntity user, IxcCPWeb iWeb)
        {
            // sTest is the login normalized from claims form; null means it could not be resolved
            // in that form. The checks below compare this result with the web's authentication
            // mode.
            string sTest = CoreSPCompatible.GetNormalizedNameFromClaim(iWeb, user.Login);
            bool isClaims = VersionCompatible.IsClaimsEnabled(iWeb.Url);
            // The user is rejected in three cases: claims are on and the name does not normalize;
            // claims are off but the name does normalize, so it is in claims form; or claims are
            // off, the environment is not hosted and the login still yields a claim issuer.
            if
            (
                //If claims are enabled and name can't be resolved - possible issue
                (isClaims && sTest == null) ||
                //when claims are not enabled and the user is not resolved...
                (!isClaims &&
                (
                //...the user name is resolved from claims format to the classic format - incompatible formats
                (sTest != null) || (sTest == null && !SPAccessC.isHosted && VersionCompatible.GetIssuerOfClaim(user.Login) != null)))
            )
                //SPAccessC.isClientOM condtion is excluded because it is the current version verification regardless CPZoneName
            {
                throw new Exception(String.Format(xcAdminResources.UserOrGroupIsUnknown, user.Login));
            }

            // Applies only on-premises, with classic authentication and a non-Windows login, where
            // the login names a forms provider. The provider named in the login must exist on the
            // site, otherwise the grant is refused.
            if (!SPAccessC.isOnline && !isClaims && !Common.IsWindowsAuthenticationModeLoginName(user.Login))
            {
                //Verification of the FBA provider, without provider the user will not be added
                CPWeb cpWeb = iWeb as CPWeb;
                if (cpWeb != null)
                {
                    // The using block disposes iWeb.Site when the check ends, whether it passes or
                    // throws.
                    using (iWeb.Site)
                    {
                        if (!Common.ValidateFBAProvider(cpWeb.GetWeb().Site, Common.GetFBAProviderName(user.Login)))
                        throw new Exception(String.Format(xcAdminResources.UserOrGroupIsUnknown, user.Login));
                    }
                }
            }

            // An existing assignment only gains another binding. The explicit Update call is made
            // only under the client object model.
            if (iNewRoleAssignment != null)
            {
                iNewRoleAssignment.RoleDefinitionBindings.Add(role2add);
                if (SPAccessC.isClientOM) iNewRoleAssignment.Update();
            }
            else
            {
                // EnsureUserEx is told whether the grant is at web level or list level. Lists and
                // items both count as LIST here.
                SPLevel spLevel = host is IxcCPWeb ? SPLevel.WEB : SPLevel.LIST;
                IxcCPUser iuser = VersionCompatible.EnsureUserEx(iWeb, user.Login, spLevel);
                if (iuser == null)
                {
                    throw new ControlPointException("AddNewPermission: User " + user.Login + " is not found in the web " + iWeb.Url);
                }

                iNewRoleAssignment = iuser.CreateRoleAssignment(host, role2add);
            }

            // The name for the log comes first from the AD group lookup, then from the
            // claims-normalized name. Security groups always use their display name. The raw login
            // is the last fallback.
            String sName = String.Empty;
            iWeb.IsUserNameADGroup(user.Login, out sName);

            if (String.IsNullOrEmpty(sName))
                sName = sTest;

            if(user.EntityType == "SecGroup")
            {
                sName = user.DisplayName;
            }

            String sComment = "Added " + role2add.Name + " permission for " + (!String.IsNullOrEmpty(sName)? sName : user.Login ) + " to the " +
                                Common.GetDisplayName(host, false) + "-" + trv.GetHostType(host);
            TaskWriter.WriteTaskDetail(trv.taskID, trv, host, sComment, false, "SecRoleBindUpdate");
        }

        /// <summary>
        /// Builds the SQL for the cached user-rights (USERRIGHTS) or web-application-policy
        /// (WAPPOLICIES) report into sb and fills its placeholders. For any other operation code,
        /// sb and hshParm are left unchanged.
        /// </summary>
        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            if (trv.sGOperationCode == "USERRIGHTS" || trv.sGOperationCode == "WAPPOLICIES")
            {
                // When a profile property filter is set, trv.lstAux is filled with the matching
                // profile users, and the AD groups of those users are loaded.
                if (userProfilePropertyName != string.Empty &&
                    userProfilePropertyValue != string.Empty)
                {
                    if (trv.lstAux == null)
                    {
                        trv.lstAux = new List<string>();
                    }
                    UserProfilesCommon.GetUserProfilesForCachedReport(trv.lstAux,
                                                                      trv.selection,
                                                                      userProfilePropertyName,
                                                                      userProfilePropertyValue,trv);
                    // A marker entry keeps lstAux non-empty when no profile matched, so an empty
                    // match is not taken as no filter.
                    if(trv.lstAux.Count == 0)
                    {
                        trv.lstAux.Add("NOPROFILESFOUND");
                    }
                    if (InitUsersGroups && trv.lstAux.Count > 0)
                    {
                        trv.LoadUserADGroups(trv.lstAux);
                    }
                }
                string userlist = "";
                // Stored as "TRUE" or "FALSE" because the flag is upper-cased.
                hshParm.Add("@UNIQUE", trv.isUniqueOnly.ToString().ToUpper());
                string sRightsType = "USER";
                string sCentralAdmin = "";
                if (trv.sGOperationCode == "WAPPOLICIES")
                {
                    sRightsType = "WAP";
                    // The Central Administration URL is resolved only for farm administrators. For
                    // others the @CENTRALADMIN placeholder becomes an empty string.
                    sCentralAdmin = (trv.oUser.isUserFarmAdministrator ? SPAccess.getCentralAdminURL(trv.CPZone) : "");
                }
                // With no selected users, the plain template for all users is used, and userlist
                // stays empty. This empty value is what turns on the exclusion clause further
                // down.
                if (trv.hshUserGroups.Count == 0)
                {
                    sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_" + sRightsType + "RIGHTS", null));
                }
                else
                {
                    bool isFirstIteration = true;
                    // Appends one per-user template for each selected name and joins them with
                    // UNION. StringBuilder.Replace works on the whole buffer, but placeholders in
                    // earlier segments are already replaced, so each pass fills only the segment
                    // it just added.
                    foreach (string snm in trv.hshUserGroups.Keys)
                    {
                        string sUserTmp = snm;
                        if (SPAccessC.isClientOM) sUserTmp = CoreCommon.GetNormalizedNameFromClaim(sUserTmp);
                        // Collapses doubled backslashes (dom\\bob becomes dom\bob), doubles single
                        // quotes for a SQL literal, and turns * into the SQL % wildcard.
                        string sUser = sUserTmp.Replace("\\\\", "\\");
                        sUser = sUser.Replace("'", "''");
                        sUser = sUser.Replace("*", "%");
                        hshParm["@USER"] = sUser;

                        Dictionary<string, Boolean> hshUserGroup = trv.hshUserGroups[snm];
                        // A name without * is expanded to the user plus the user's AD groups and
                        // matched with IN. A name with * becomes a single quoted LIKE pattern; for
                        // example, dom\j* becomes 'dom\j%'.
                        if (snm.IndexOf('*') == -1)
                        {
                            userlist = Common.GetADList(snm, hshUserGroup);
                            userlist = userlist.Replace("\\\\", "\\");

                            string[] Users = userlist.Split(new[] { ',' });
                            // A single entry from GetADList is replaced by a fixed literal, so the
                            // IN list has a value that matches no user.
                            if (Users.Length == 1)
                            {
                                userlist = "'super@@@@nonsense@@@justforSQLnotToBlowUP'";
                            }
                            else
                            {
                                if (trv.sGOperationCode != "WAPPOLICIES")
                                {
                                    // Outside WAPPOLICIES, the first comma-separated entry is
                                    // dropped. For example, a,b,c becomes b,c, because Substring
                                    // skips the length of a plus its comma.
                                    userlist = userlist.Substring(Users[0].Length + 1); //we add an asterisk here
                                }
                            }
                        }
                        else
                        {
                            string sUserList = snm.Replace("*", "%");
                            sUserList = sUserList.Replace("'", "''");
                            userlist = "'" + sUserList + "'";
                        }

                        if (!isFirstIteration)
                        {
                            sb.Append(" UNION ");
                        }
                        else
                        {
                            isFirstIteration = false;
                        }

                        sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_" + sRightsType + "RIGHTS_USER", null));
                        sb.Replace("@USER_LIST", userlist);
                        sb.Replace("@IN_OR_LIKE", snm.IndexOf('*') >= 0 ? "LIKE" : "IN");
                        // For WAP, a call-style @USER( is replaced unquoted first. If the quoting
                        // replacement below ran first, it would also consume these occurrences.
                        if (sRightsType == "WAP") sb.Replace("@USER(", hshParm["@USER"] + "(");
                        sb.Replace("@USER", "'" + hshParm["@USER"] + "'");
                    }
                }

                if (trv.sGOperationCode == "USERRIGHTS")
                {
                    if (!String.IsNullOrEmpty(trv.limitPermission))
                    {
                        // When a permission limit is set, its field lists fill the placeholders
                        // first. The default lists on the next two lines then find nothing left to
                        // replace and change nothing.
                        sb.Replace("@LIMIT_PERMISSION", trv.GetLimitPermissionFields(trv.limitPermission));
                        sb.Replace("@LIMIT_MAX", trv.GetLimitMaxPermissionFields(trv.limitPermission));
                    }
                    sb.Replace("@LIMIT_PERMISSION", "SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER,EDITOR, GUEST, NONE, OTHER");
                    sb.Replace("@LIMIT_MAX", "MAX(SITEADMIN), MAX(ADMINISTRATOR), MAX(CONTRIBUTOR), MAX(WEBDESIGNER), MAX(READER),MAX(EDITOR), MAX(GUEST), MAX(NONE), MAX(OTHER)");
                    sb.Replace("@PERMISSIONS", trv.GetPermissionClause(trv.limitPermission));
                    if (trv.DirectUsersOnly)
                    {
                        // Keeps only rows where the same user on the same site and web also has a
                        // grant with no group, meaning a direct assignment.
                        string filter = "and EXISTS ( Select U.GroupID from USERRIGHTS U where U.SITEGUID = USERRIGHTS.SITEGUID and U.WEBGUID = USERRIGHTS.WEBGUID and U.[USER] = USERRIGHTS.[USER]  and NULLIF(U.GroupID, '') IS NULL)";
                        sb.Replace("@DIRECTONLY", filter);
                    }
                    else
                    {
                        sb.Replace("@DIRECTONLY", "");
                    }

                    if (AnonymousOnly)
                    {
                        // Restricts rows to the anonymous user's name taken from resources.
                        sb.Replace("@ANONYMOUSONLY", " and USERRIGHTS.[USER] = '" + xcAdminResources.Anonymous_User + "'");
                    }
                    else
                    {
                        sb.Replace("@ANONYMOUSONLY", "");
                    }
                }

                if (trv.sGOperationCode == "WAPPOLICIES" || trv.sGOperationCode == "USERRIGHTS")
                {
                    // Users who count as activity exclusions are filtered out only when no user
                    // list was built, which is the all-users query. Names already in lstAux are
                    // kept, compared in lower case.
                    if (string.IsNullOrEmpty(userlist))
                    {
                        bool needCriteria = false;
                        string table = (trv.sGOperationCode == "USERRIGHTS")?"USERRIGHTS":"WAPRIGHTS";
                        StringBuilder criteria = new StringBuilder(string.Format("and {0}.[USER] not in (", table));
                        List<string> lst = Common.GetExcludedUsers(UsersToExclude.Activity);
                        for (int i = 0; i < lst.Count; i++)
                        {
                            if (trv.lstAux == null || !trv.lstAux.Contains(lst[i].ToLower()))
                            {
                                needCriteria = true;
                                if (i == lst.Count - 1)
                                {
                                    // The last name closes the list. Earlier names end with a
                                    // comma.
                                    criteria.AppendFormat("'{0}')", lst[i].Replace("'", "''"));
                                }
                                else
                                {
                                    criteria.AppendFormat("'{0}',", lst[i].Replace("'", "''"));
                                }
                            }
                        }

                        // If every excluded name was skipped, nothing is appended. If the last one
                        // was skipped, the trailing comma is swapped for the closing parenthesis;
                        // for example, not in ('a','b', becomes not in ('a','b').
                        if (needCriteria)
                        {
                            if (criteria[criteria.Length - 1] == ',')
                            {
                                criteria.Length--;
                                criteria.Append(")");
                            }
                            sb.Append(criteria);
                        }
                    }
                }

                if (trv.sGOperationCode == "WAPPOLICIES")
                {
                    sb.Replace("@CENTRALADMIN", sCentralAdmin);
                }
            }
        }

        /// <summary>
        /// Item callback for a list report. Additions holds, in order, a bool telling whether the
        /// list-level row was written and the current DataRow. Both may be replaced here and are
        /// read back by the caller.
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser iUser, Traverse trv, List<object> Additions)
        {
            bool bListAdded = (bool)Additions[0];
            DataRow workRow = (DataRow)Additions[1];
            // Every item is reported unless only unique permissions are requested, in which case
            // only items with their own role assignments are reported.
            if (!trv.isUniqueOnly || item.HasUniqueRoleAssignments)
            {
                //once we started adding items the list level task should be written anyway in the following case:
                //we have no list items with unique permissions and have just one item with unique permissions and no list level permissions
                if (!bListAdded)
                {
                    // The list-level fields are written once, from the first reported item.
                    // Setting slot 0 stops later items of the same list from writing them again.
                    if (workRow.Table.Columns.Contains("Title"))
                    {
                        workRow["Title"] = item.ParentList.Title;
                        workRow["Unique"] = item.ParentList.HasUniqueRoleAssignments.ToString();
                        workRow["Items"] = item.ParentList.ItemCount;
                        workRow["LISTGUID"] = item.ParentList.ID.ToString();
                        workRow["LEVEL"] = "LIST";
                        workRow["LISTNAME"] = item.ParentList.Title;
                        workRow["Img"] = trv.getImage(item.ParentList.ImageUrl);
                        Additions[0] = true;
                    }
                    // List-level user rows are added before the item's own fields overwrite the
                    // row.
                    if (ProcessSelectedContent || ProcessLists)
                        ProcessListReport(item.ParentList, ref workRow);
                }

                if (workRow.Table.Columns.Contains("Title"))
                {
                    ListItemsCommon.GetItemTitle(item, workRow, "Title");
                    workRow["ItemId"] = item.Id.ToString();
                    workRow["Unique"] = item.HasUniqueRoleAssignments.ToString();
                    workRow["LEVEL"] = SPLevel.ITEM.ToString();
                    workRow["LISTNAME"] = item.ParentList.Title;
                    workRow["Title"] = item.DisplayName;
                    workRow["LISTGUID"] = item.ParentList.ID.ToString();
                    AddUsers(item.RoleAssignments, ref workRow, trv.lstAux, item.ParentList.ParentWeb);
                    // RenewRow returns the row to fill next. It is stored into slot 1 so that the
                    // next item, and the caller, continue with it.
                    workRow = trv.RenewRow(workRow, SPLevel.ITEM);
                }
            }
            Additions[1] = workRow;
        }

        /// <summary>
        /// Counts accessible and unique items for iUser. listAccessible is the user's access at
        /// list level, used for items that inherit it.
        /// </summary>
        public void ProcessListItems(IxcCPListItemCollection iListItems, IxcCPUser iUser, Boolean listAccessible)
        {
            List<Object> Additions = new List<Object>{iUser, listAccessible };
            ListItemsCommon.ProcessListFolderItems(iListItems, null, trv, Additions, true, false, ProcessListItem);
        }

        /// <summary>
        /// Callback for ProcessListItems. Slot 0 is the user and slot 1 is list access; fewer than
        /// two slots means no user and no access.
        /// </summary>
        public void ProcessListItem(IxcCPListItem item, IxcCPUser iUser, Traverse trv, List<Object> additions)
        {
            IxcCPUser u = null;
            bool listIsAccessible = false;

            if (additions != null && additions.Count >= 2)
            {
                u = additions[0] as IxcCPUser;
                listIsAccessible = (bool)additions[1];
            }

            // An item with unique permissions is checked directly for ViewListItems. An inheriting
            // item counts as accessible exactly when the list is.
            if (item.HasUniqueRoleAssignments)
            {
                trv.UniqueItems++;

                if (u != null)
                {
                    bool bAllow = false;
                    try
                    {
                        bAllow = item.DoesUserHavePermissions(u, SPBasePermissions.ViewListItems);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged only once per instance, using the
                        // noHotFixForClaimsMessage flag. The item then counts as not accessible.
                        if (!noHotFixForClaimsMessage)
                        {
                            noHotFixForClaimsMessage = true;
                            String log = String.Format("Could not determine permissions for user '{0}'.  {1}: {2}"
                                , u.Login
                                , (VersionCompatible.IsClaimsEnabled(item.ParentList.GetParentWeb().ParentSite))
                                      ? "This is likely due to the Web Application being Claims enabled.  There is a hotfix from Microsoft that can be installed.  Please refer to KBase article for KB2028568."
                                      : string.Empty
                                , ex.ToString()
                                );

                            LoggingUtil.WriteTrace(TraceLevel.Info, log, galsaRio.Logic.Traverse.TraverseTimingSwitch);
                        }
                    }

                    if (bAllow)
                    {
                        trv.AccessibleItems++;
                    }
                }
            }
            else if (listIsAccessible)
            {
                trv.AccessibleItems++;
            }
        }


        /// <summary>
        /// Overload for server-object-model types. It does nothing in this class.
        /// </summary>
        public virtual void ProcessListItemPermissionsDelegate(SPListItem item, SPUser spuser, Traverse trv, List<Object> Additions)
        {
        }

        /// <summary>
        /// Item callback for a permissions report. Slot 0 of Additions is the current DataRow. It
        /// is renewed here and written back so that ProcessListItemsPermissions can return it.
        /// </summary>
        public virtual void ProcessListItemPermissionsDelegate(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<Object> Additions)
        {
            // Skips all work when rows are not being filled, or when a comprehensive rights report
            // excludes items.
            if (!trv.populateRows) return;
            if (trv.isComprehensiveRightsReport && !ProcessItems) return;
            if (Additions == null || Additions.Count < 1) 
                throw new ControlPointException("ProcessListItemPermissionsDelegate: paremeters are misconfigured - no workrow");
            DataRow workRow = Additions[0] as DataRow;

            if (!trv.isUniqueOnly || item.HasUniqueRoleAssignments)
            {
                // A fresh row is taken before the item fields are set, so the list row or the
                // previous item's row is not overwritten.
                workRow = trv.RenewRow(workRow, SPLevel.LIST);
                ListItemsCommon.GetItemTitle(item, workRow, "Title");
                workRow["Unique"] = item.HasUniqueRoleAssignments.ToString();
                workRow["LEVEL"] = SPLevel.ITEM.ToString();
                workRow["ItemId"] = item.Id.ToString();
                AddUsers(item.RoleAssignments, ref workRow, trv.lstAux, item.ParentList.GetParentWeb());
                if (item.HasUniqueRoleAssignments)
                    trv.UniqueItems++;
            }
            Additions[0] = workRow;
        }
        /// <summary>
        /// Processes list items permissions. If an item has
        /// unique permissions, iterates through role assignment,
        /// adds users if applicable, fills in the supplied
        /// DataTable
        /// </summary>
        /// <param name="splistItems"></param>
        /// <param name="workRow"></param>
        public override void ProcessListItemsPermissions(IxcCPListItemCollection splistItems, ref DataRow workRow)
        {
            // The row is passed by reference in the Additions list because the callback can swap
            // it. It is copied back afterwards so the caller keeps filling the latest row.
            List<Object> Additions = new List<Object> { workRow };
            ListItemsCommon.ProcessListFolderItems(splistItems, null, trv, Additions, true, false, ProcessListItemPermissionsDelegate);
            workRow = Additions[0] as DataRow;
        }

        /// <summary>
        /// Encapsulates user permission rights deletion/insertion logic
        /// </summary>
        /// <param name="workRow"></param>
        /// <param name="spweb">SharePoint web</param>
        /// <param name="Users2Delete">A list of users to be deleted</param>
        public void ProcessPermissionsOps(ref DataRow workRow, IxcCPWeb spweb, ref List<String> Users2Delete)
        {
            // For delete and copy operations that use a single wildcard, the source and
            // destination users are paired by position. ProcessPermissionsOperations runs once per
            // pair, each time with one pair in data, and the full lists are restored afterwards.
            UsrMgrData data = trv.ActionData as UsrMgrData;
            if (trv.sGOperationCode == "DELETEUSER" || trv.sGOperationCode == "COPYUSER")
            {
                if (data.bSingleWildcard)
                {
                    // Copies are taken because data.usersfrom and data.usersto are cleared and
                    // refilled on every pass.
                    List<CPUserEntity> usersto = new List<CPUserEntity>();
                    List<String> usersfrom = new List<String>();

                    List<String> lstUserstmp = new List<string>();
                    foreach (CPUserEntity uto in data.usersto)
                    {
                        usersto.Add(uto);
                    }
                    foreach (String ufrom in data.usersfrom)
                    {
                        usersfrom.Add(ufrom);
                    }

                    int j = 0;
                    foreach (String ufrom in usersfrom)
                    {
                        data.usersfrom.Clear();
                        data.usersfrom.Add(ufrom);

                        trv.lstAux.Clear();
                        data.usersto.Clear();
                        data.usersfrom.Clear();
                        // The j-th source is paired with the j-th destination. Passes beyond the
                        // number of destinations run with both lists empty.
                        if (usersto.Count >= j + 1)
                        {
                            String temp = usersto[j].Login;

                            data.usersto.Add(new CPUserEntity(){ Login = temp});
                            data.usersfrom.Add(ufrom);
                        }
                        ProcessPermissionsOperations(ref workRow, spweb, ref Users2Delete);
                        j++;
                    }
                    // After the passes, lstAux and data.usersfrom are rebuilt from the copied
                    // source names, and data.usersto gets back every destination.
                    trv.lstAux.Clear();
                    data.usersfrom.Clear();

                    foreach (String ufrom in usersfrom)
                    {
                        if (lstUserstmp.Contains(ufrom))
                        {
                            continue;
                        }
                        trv.lstAux.Add(ufrom);
                        data.usersfrom.Add(ufrom);
                    }

                    data.usersto.Clear();
                    foreach (CPUserEntity uto in usersto)
                    {
                        data.usersto.Add(uto);
                    }
                }
                else
                {
                    ProcessPermissionsOperations(ref workRow, spweb, ref Users2Delete);
                }
            }
            else
            {
                ProcessPermissionsOperations(ref workRow, spweb, ref Users2Delete);
            }
        }

        /// <summary>
        /// Virtual delegate for processing all site-level actions
        /// </summary>
        /// <param name="workRow"></param>
        /// <param name="iWeb"></param>
        /// <param name="Users2Delete"></param>
        public virtual void ProcessPermissionsOperations(ref DataRow workRow, IxcCPWeb iWeb,ref List<String> Users2Delete)
        {
            // Keeps the incoming row so it can be restored if AddUsers has already replaced it
            // through ref before a failure.
            DataRow workRowTr = workRow;
            LoggingUtil.WriteTrace(TraceLevel.Info, String.Format("ProcessPermissions: OperationsOperation:{0} , on the web {1}", trv.sGOperationCode, iWeb.Url), Traverse.TraverseDetailsSwitch);
            try
            {
                DateTime dtx = DateTime.Now;
                // Group-only operations still call ManageUsers, but their deletion list is then
                // reset to empty.
                bool bNoUserActions = (trv.sGOperationCode == "ADDUSERS2GROUP" || trv.sGOperationCode == "DELETEGROUPS");
                if (trv.sGOperationCode == "ADDUSER")
                {
                    ManageUsers(iWeb);
                }
                // Report rows are filled only in discovery or non-action runs. Discovery can
                // collect users without writing rows.
                if (trv.isDiscovery || !trv.isAction)
                {
                    if (trv.runAddUsersForDiscovery)
                    {
                        AddUsersForDiscovery(iWeb.RoleAssignments, iWeb);
                    }
                    else
                    {
                        AddUsers(iWeb.RoleAssignments, ref workRow, trv.lstAux, iWeb);
                    }
                }

                // The ManageUsers result becomes the caller's deletion list. For ADDUSER, the only
                // ManageUsers call is the one above.
                if ((trv.sGOperationCode == "DELETEUSER" || trv.sGOperationCode == "COPYUSER") | bNoUserActions)
                {
                    //Do post processing with users and permissions. Delete orphaned rows.
                    Users2Delete = ManageUsers(iWeb);
                    if (bNoUserActions)
                    {
                        Users2Delete = new List<String>();
                    }
                }

                LoggingUtil.WriteEndTime(ref dtx, TraceLevel.Verbose, "Process user permissions", Traverse.TraverseDetailsSwitch);
            }
            catch (Exception ex)
            {
                workRow = workRowTr;
                trv.ProcessException(ex, "Cannot process users for site: " + iWeb.Url);
            }
        }

        /// <summary>
        /// The universal check for whether a user is already indexed in the allowedUsers
        /// list or not. No need to update the total any more times than necessary.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsUserCounted(string name)
        {
            string l = name.ToLower();
            if (galsaRio.Logic.CoreCommon.IsBuiltin(l) || l.StartsWith("sharepoint\\system") || dictAllowedUsers.ContainsKey(l) ||
                UsedADGroupNames.Contains(l) || UnresolvedNames.Contains(l))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add a particular userAlt to the dictAllowedUsers to the total count if it doesn't exist
        /// Used in permission functions
        /// </summary>
        public void AddNameToTotals(string userAlt)
        {
            if (String.IsNullOrEmpty(userAlt) || IsUserCounted(userAlt)) return;
            if (userAlt.IndexOf("\\") != -1)
            {
                if (ActDirGroupUser.IsPrincipleAGroup(userAlt))
                {
                    AddDomainGroupUsers(userAlt);
                }
                else
                {
                    dictAllowedUsers.Add(userAlt.ToLower(), new UserName(userAlt, userAlt, false));
                }
            }
            else
            {
                dictAllowedUsers.Add(userAlt.ToLower(), new UserName(userAlt, userAlt, false));
                UnresolvedNames.Add(userAlt.ToLower());
            }
        }

        /// <summary>
        /// Add a particular user to the dictAllowedUsers to the total count if it doesn't exist
        /// Used in pemission functions
        /// </summary>
        public int AddUsertoTotals(IxcCPUser u, string userAlt)
        {
            int iCnt = 0;
            string sUsr = !String.IsNullOrEmpty(userAlt) ? userAlt.ToLower() : Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(u.Login).ToLower();
            if (String.IsNullOrEmpty(sUsr) || IsUserCounted(sUsr) || (userAlt != null && IsUserCounted(userAlt)))
                return iCnt;

            if (u != null && (u.IsDomainGroup))
            {
                if (UsedADGroupNames != null && !UsedADGroupNames.Contains(u.Name.ToLower()))
                {
                    // The count is the number of group members that were new to dictAllowedUsers,
                    // not 1.
                    int icount = AddDomainGroupUsers(u.Name);
                    iCnt += icount;
                }
            }
            else if (u != null && u != null)
            {
                if (!string.IsNullOrEmpty(sUsr))
                {
                    dictAllowedUsers.Add(sUsr, new UserName(sUsr, u.Name, false));
                    iCnt++;
                }
            }
            else if (u == null && !String.IsNullOrEmpty(sUsr)) // The user is anonymous.
            {
                AddNameToTotals(sUsr);
                iCnt++;
            }

            return iCnt;
        }

        /// <summary>
        /// This adds client users to the list.
        /// </summary>
        /// <param name="userName">A user to add</param>
        /// <returns></returns>
        public int AddDomainGroupUsers(string userName)
        {
            int iCnt = 0;
            if (SPAccessC.isHosted) return iCnt;
            if (UsedADGroupNames.Contains(userName.ToLower()))
            {
                return iCnt;
            }
            if (dictAllowedUsers.ContainsKey(userName.ToLower()))
            {
                return iCnt;
            }
            List<String> groupMembers = null;
            bool logError = false;
            Dictionary<string, string> members = new Dictionary<string, string>();
            // members is filled by the lookup with an email for each member login. A member
            // without an entry gets an empty email.
            groupMembers = ActDirGroupUser.GetADGroupUsers(userName.ToString(), true, ref logError, members);
            // On a lookup error, the group is not marked as used, so a later call tries the
            // expansion again.
            if (logError)
            {
                string logMessage = "AddDomainGroupUsers: User : '" + userName.ToString() + (groupMembers == null ? "'; 0 groupusers" : "'; " + groupMembers.Count.ToString() + " groupusers");
                LoggingUtil.WriteTrace(TraceLevel.Error, logMessage, PermittedUsersOperation.PermittedUsersSwitch, 630);
            }
            else
            {
                if (!UsedADGroupNames.Contains(userName.ToLower()))
                {
                    UsedADGroupNames.Add(userName.ToLower());
                }
                // Only unseen members are added and counted. For example, a group of three members
                // where one is already known returns 2.
                foreach (String s in groupMembers)
                {
                    if (!dictAllowedUsers.ContainsKey(s.ToLower()))
                    {
                        string email = "";
                        
                        if (members.ContainsKey(s))
                        {
                            email = members[s];
                        }
                        
                        UserName u = new UserName(s, email, false);
                        dictAllowedUsers.Add(s.ToLower(), u);
                        iCnt++;
                    }
                }
            }
            return iCnt;
        }

        /// <summary>
        /// Processes list-level permission operations
        /// </summary>
        /// <param name="list"></param>
        /// <param name="workRow"></param>
        public override void ProcessListReport(IxcCPList list,ref DataRow workRow)
        {
            if (!SPAccessC.isOnline) { AddAnonymousAccessRows(workRow, ((CPList)list).GetList()); }
            if (AnonymousOnly && !trv.isDiscovery) return;
            try
            {
                AddUsers(list.RoleAssignments, ref workRow, trv.lstAux, list.GetParentWeb());
            }
            catch
            {
                bool abortReportonerror;
                // A missing or unparsable setting parses as false. An AddUsers failure is then
                // logged and the report continues with the next list.
                Boolean.TryParse(CoreCommon.getAppSettings("ABORTREPORTONERROR"), out abortReportonerror);
                LoggingUtil.WriteTrace(TraceLevel.Error, "ProcessListReport: The problematic list has a defaultViewURL as : " + list.DefaultViewUrl + " " + abortReportonerror.ToString(), Traverse.TraverseTimingSwitch, 631);
                if (abortReportonerror) { throw; }
            }
        }
        
        /// <summary>
        /// Hooks for rights calculation for the product's own administrators. They do nothing here
        /// and are virtual so derived operations can override them.
        /// </summary>
        internal virtual void InitializeCPAdmin(string user) { }
        internal virtual void InitializeCPAdminRightsCalculation() { }

        internal virtual void ProcessRoles4CPAdmins(string defName, SPBasePermissions basePerm) { }

        internal virtual void CalculateCPRights(string roleDefinitionName) { }

        /// <summary>
        /// A null user is not a system account. A user is one when its login is null or its ID
        /// equals the constant checked in the string overload.
        /// </summary>
        internal static bool isSystemAccount(IxcCPUser spuser)
        {
            if (spuser != null && isSystemAccount(spuser.Login, spuser.ID))
                return true;
            return false;
        }

        internal static bool isSystemAccount(SPUser spuser)
        {
            if (spuser != null && isSystemAccount(spuser.LoginName, spuser.ID))
                return true;
            return false;
        }

        internal static bool isSystemAccount(string loginName, int id)
        {
            // Either condition alone is enough: a null login or that specific ID.
            if (loginName == null || id == 0x3fffffff)
                return true;
            return false;
        }

        /// <summary>
        /// Also treats logins starting with nt authority or all authenticated, in any case, as
        /// system-level accounts.
        /// </summary>
        internal static bool isSystemOrNTAuthorityAccount(SPUser spuser)
        {
            if (isSystemAccount(spuser))
                return true;
            if ((spuser != null &&
                 spuser.LoginName.ToLower().StartsWith("nt authority"))
                ||
                (spuser != null &&
                spuser.LoginName.ToLower().StartsWith("all authenticated")))
                return true;
            return false;
        }
        /// <summary>
        /// Prefixes the name with a fixed marker.
        /// </summary>
        internal static string GetUserMark(string sUser)
        {
            return "wwwww_" + sUser;
        }


        /// <summary>
        /// True only when the value under key is a role dictionary with at least one entry. A
        /// missing key gives null from SortedList and so false; a value of another type throws on
        /// the cast.
        /// </summary>
        public bool IsTherePermissions(string key, SortedList list)
        {
            bool bHasPerm = false;
            Dictionary<string, SPRoleType> perms = (Dictionary<string, SPRoleType>)list[key];
            if (perms != null)
                foreach (SPRoleType rtp in perms.Values)
                    bHasPerm = true;
            return bHasPerm;
        }
    }
}
