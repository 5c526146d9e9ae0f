/*
 * Gathers SharePoint permission data for one web from its role assignments, either into in-memory
 * lists of users and groups or, during discovery, as rows written to a database through CommonC.
 * In discovery, AddUsersForDiscovery turns role bindings into "+" flags on one shared row object
 * and writes a row per principal and per site administrator. It also fills a SortedList of users
 * and one of domain groups, which AttachADGroupsToUsers then crosses to add a row for each Active
 * Directory membership it finds. DisplayGroup and ShouldWeDisplayGroup filter groups by the
 * operation code and the group selection held in trv.ActionData, and
 * DoesUserHavePermsToViewMembers applies owner and membership-visibility rules. AddEmptyGroups
 * adds placeholder report rows for groups without real members. Shared state sits in trv and in
 * class fields such as isGhostUsers, CalculateTotals, DisplayNames and spGroupNameIncludes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using galsaRio.Logic;
using System.Data;
using System.DirectoryServices;
using System.Data.SqlClient;
using System.Diagnostics;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;



using Belvovan.Core.Logic.CommonProcessing;
using System.Security.Principal;
using quaveRex.Logic.CommonProcessing;
using mivaTec;

namespace Belvovan.Core.Logic.Operations
{
    public partial class PermissionsOperationBase : OperationBase
    {
        /// <summary>
        /// Walks every role assignment. A SharePoint group that passes the display filter has its
        /// roles stored in groups under its name, and each of its members is then passed to
        /// ProcessUserPerm with those same roles. A directly assigned user is passed with its own
        /// roles. Because SortedList rejects duplicate keys, groups.Add throws ArgumentException if
        /// two assignments carry a member with the same name.
        /// </summary>
        private void ExtractUsersAndGroupsFromRoleAssignments(IxcRoleAssignmentCollection iRAColl, List<string> givenUsers, IxcCPWeb iWeb, SortedList users, SortedList groups)
        {
            foreach (IxcRoleAssignment ira in iRAColl)
            {                            
                //Depending on whether it is a sharepoint user or group and the user flag, it's added to the respective list
                if (ira.Member is IxcCPGroup)
                {
                    IxcCPGroup spGrp = ((IxcCPGroup)ira.Member);
                    // During discovery every group is processed. Otherwise DisplayGroup restricts
                    // the work to the groups selected for the current add-user or delete-user
                    // operation.
                    if (trv.isDiscovery || DisplayGroup(iWeb, spGrp))
                    {
                        // ProcessPermissions also feeds each binding's base permissions into the
                        // CP admin rights tally, so it is called once per group assignment and its
                        // result is shared by all members.
                        Dictionary<string, SPRoleType> roles = ProcessPermissions(ira);
                        groups.Add(ira.Member.Name, roles);
                        foreach (IxcCPUser spUser in spGrp.GetUsers())
                        {
                            // The declaimed login is used both for the totals and for matching
                            // against the given users' cached group lists.
                            string login = CoreSPCompatible.DeClaimName(iWeb, spUser);
                            if (CalculateTotals)
                            {
                                AddUsertoTotals(spUser, login);
                            }
                            // Only a member that is itself a domain group can set this flag. For
                            // an ordinary member it stays false, and ProcessUserPerm receives it
                            // as is.
                            bool givenUserIsmemberofTheGrp = false;
                            if (spUser.IsDomainGroup && givenUsers != null)
                            {
                                foreach (string givenUser in givenUsers)
                                {
                                    // trv.hshUserGroups is keyed by lower-cased login, so a given
                                    // user missing from it is skipped. Once a match is found, the
                                    // second test stops further isItMe calls, although the loop
                                    // still runs to its end.
                                    if (trv.hshUserGroups.ContainsKey(givenUser.ToLower()) && !givenUserIsmemberofTheGrp)
                                    {
                                        // A result of "G" from isItMe is what marks the given user
                                        // as belonging to this domain group.
                                        if (isItMe(login, givenUser, trv.hshUserGroups[givenUser.ToLower()]) == "G")
                                        {
                                            givenUserIsmemberofTheGrp = true;
                                        }
                                    }
                                }
                            }

                            // With isGhostUsers set, only members that isUserAGhost reports are
                            // passed on. Otherwise every member is passed on. Totals above are
                            // counted either way.
                            if ((!isGhostUsers) || (isGhostUsers && isUserAGhost(spUser)))
                            {
                                ProcessUserPerm(spUser, iWeb, roles, users, DisplayNames, givenUserIsmemberofTheGrp);
                            }

                        }//foreach users
                    }
                }
                else
                {
                    if ((!isGhostUsers) || (isGhostUsers && isUserAGhost((IxcCPUser)ira.Member)))
                    {
                        // A directly assigned principal is passed with true for the membership
                        // flag, unlike group members, whose flag depends on the lookup above. The
                        // cast assumes that any member that is not an IxcCPGroup is an IxcCPUser.
                        ProcessUserPerm((IxcCPUser)ira.Member, iWeb, ProcessPermissions(ira), users, DisplayNames, true);
                    }
                    if (CalculateTotals)
                    {

                        // Direct users are totalled with an empty login, while group members pass
                        // their declaimed login.
                        AddUsertoTotals((IxcCPUser)ira.Member, "");
                    }
                }
            }
        }
        /// <summary>
        /// A null group has nothing to restrict, so visibility is granted.
        /// </summary>
        public bool DoesUserHavePermsToViewMembers(IxcCPGroup spGroup, string UserName, List<string> UsersADGroups = null)
        {
            if (spGroup == null)
            {
                return true;
            }
            // The cast to the concrete CPGroup is needed to reach the underlying SPGroup. It
            // throws InvalidCastException for any other IxcCPGroup implementation.
            SPGroup mySPGrp = ((CPGroup)spGroup).GetGroup();
            return DoesUserHavePermsToViewMembers(mySPGrp, UserName, UsersADGroups);
        }
        /// <summary>
        /// Grants visibility in up to three steps, each tried only while the answer is still false.
        /// First, the user is in the owning group, directly or through an AD group. Second, the
        /// group lets everyone view its membership, or the user is a member. Third, the user is the
        /// group's individual owner. Example: a group owned by user X with
        /// OnlyAllowMembersViewMembership false returns true at the second step for anyone, so the
        /// owner check never runs.
        /// </summary>
        public bool DoesUserHavePermsToViewMembers(SPGroup spGroup, string UserName, List<string> UsersADGroups = null)
        {
            if (spGroup == null)
            {
                return true;
            }
            bool CanViewMbrs = false;
            // The declaimed form is used for directory lookups, while direct login comparisons
            // pass the raw UserName to AreUsersEqual.
            string cleanCPStr = CoreSPCompatible.DeClaimName(UserName);
            if (spGroup.Owner is SPGroup)
            {
                foreach (SPUser spuser in (spGroup.Owner as SPGroup).Users)
                {
                    if (spuser.IsDomainGroup) //if member of the AD group
                    {
                        // When the caller supplies the user's AD groups, a case-insensitive name
                        // match against that list replaces the live directory query. The
                        // assignment can overwrite an earlier false, but the break below stops at
                        // the first true, so a true is never lost.
                        if(UsersADGroups != null  && UsersADGroups.Count>0)
                        {
                            CanViewMbrs = UsersADGroups.Any<string>((string grp) => grp.ToLower() == spuser.Name.ToLower());
                        }
                        else if (galsaRio.Logic.ActDirGroupUser.IsUserInADGroup(spuser.Name, cleanCPStr))
                        {
                            CanViewMbrs = true;
                        }
                    }
                    else if (VersionCompatible.AreUsersEqual(spuser.LoginName, UserName)) //if user is a member of the owner
                    {
                        CanViewMbrs = true;
                    }
                    // Stops at the first owner-group member that grants visibility.
                    if (CanViewMbrs)
                    {
                        break;
                    }
                }
            }

            //if it's already true don't check the next condition, no need
            if (!CanViewMbrs)
            {
                //checking members
                if (spGroup.OnlyAllowMembersViewMembership)
                {
                    // When only members may view the membership, the same AD-group or login test
                    // is applied to the group's own members.
                    foreach (SPUser spuser in spGroup.Users)
                    {
                        if (spuser.IsDomainGroup) //if member of the AD group
                        {
                            if (UsersADGroups != null && UsersADGroups.Count > 0)
                            {
                                CanViewMbrs = UsersADGroups.Any<string>((string grp) => grp.ToLower() == spuser.Name.ToLower());
                            }
                            else if (galsaRio.Logic.ActDirGroupUser.IsUserInADGroup(spuser.Name, cleanCPStr))
                            {
                                CanViewMbrs = true;
                            }
                        }
                        else if (VersionCompatible.AreUsersEqual(spuser.LoginName, UserName))
                        {
                            CanViewMbrs = true;
                        }
                        if (CanViewMbrs)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Everyone may view this group's membership, so no member check is needed.
                    CanViewMbrs = true;
                }
            }
            // The owner can be a single user rather than a group. In that case, an owner whose
            // login matches UserName is granted visibility.
            if (!CanViewMbrs && spGroup.Owner is SPUser) //it's already true don't check the next condition, no need
            {
                if (VersionCompatible.AreUsersEqual((spGroup.Owner as SPUser).LoginName, UserName)) //if user is the Owner of the group
                {
                    CanViewMbrs = true;
                }
            }
            return CanViewMbrs;
        }
       
        /// <summary>
        /// One rowData instance is reused for every row. Its role fields are cleared at the start
        /// of each role assignment, filled from the bindings, and then adjusted per member before
        /// each insert. A row is written only when GetUsrMirror returns 0 for the current values.
        /// The Users and Groups lists built here feed AttachADGroupsToUsers at the end. The method
        /// always returns true.
        /// </summary>
        public bool AddUsersForDiscovery(IxcRoleAssignmentCollection iRAColl, IxcCPWeb iWeb)
        {
            SortedList Users = new SortedList();
            SortedList Groups = new SortedList();
            // Farm, site, web and task identifiers are set once and carried unchanged on every row
            // this call writes.
            xcUserRightsMirrorData rowData = new xcUserRightsMirrorData();
            rowData.sFarmGuid = trv.FarmId.ToString();
            rowData.sSiteGuid = iWeb.Site.ID.ToString();
            rowData.sWebGuid = iWeb.ID.ToString();
            rowData.sTaskId = trv.taskID;
            string user = "";
            #region external user discovery only for online
            List<string> listExternalUsers = null;
            bool isNoneUsingClientOM = false;
            // External users are looked up only under the client object model. The resulting list
            // is used later to set sIsExternal on each row.
            if (SPAccessC.isClientOM)
            {
                #region DomainVanish
                // Added for client OM Discovery - to obtain permissions only for external users for a site
                Belvovan.SPAccessCore.ClientOM.CPWebClient csWeb = iWeb as Belvovan.SPAccessCore.ClientOM.CPWebClient;
                Microsoft.SharePoint.Client.ClientContext csContext = csWeb.GetContext();
                try
                {
                    // The context is passed by reference, so the helper is free to replace it.
                    listExternalUsers = ControlPoint.ThirdPartyWrapper.HelperOnline.GetExternalUsersFromSite(ref csContext, csWeb.Url);

                }catch(System.Exception)
                {
                    // If the external-user lookup throws, the current user's login is loaded only
                    // to log that external users are left out. listExternalUsers stays null in
                    // that case.
                    csContext.Load(csContext.Web.CurrentUser, u => u.LoginName);
                    csContext.ExecuteQuery();
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Non Global Administrator user :" + csContext.Web.CurrentUser.LoginName + " ran the discovery. External users are excluded from Discovery", SPAccessC.SPAccessSwitch);


                }
                // When no external users were found, every sIsExternal check below is skipped.
                isNoneUsingClientOM = listExternalUsers != null && listExternalUsers.Count > 0;
                #endregion
            }
            #endregion

            DateTime adStartTime = DateTime.MinValue;
            DateTime adEndTime = DateTime.MinValue;
            InitializeCPAdminRightsCalculation();
            SortedList Admistrators = new SortedList();
            // Site administrators are keyed by declaimed login so they can be matched against
            // direct user assignments. SortedList.Add throws if two administrators declaim to the
            // same login.
            foreach (IxcCPUser SiteAdministrators in iWeb.SiteAdministrators)
            {
                string login = CoreSPCompatible.DeClaimName(iWeb, SiteAdministrators.Login);
                Admistrators.Add(login, SiteAdministrators);
            }

            foreach (IxcRoleAssignment ira in iRAColl)
            {
                // rowData is shared, so every field the previous assignment may have set is
                // cleared here. sGroupId is set again in both branches below. sIsExternal is only
                // set when external users exist.
                rowData.sAdministrator = "";
                rowData.sContributor = "";
                rowData.sEditor = "";
                rowData.sGuest = "";
                rowData.sNone = "";
                rowData.sReader = "";
                rowData.sWebDesigner = "";
                rowData.sOther = "";
                rowData.sGroupADHierarchy = "";
                rowData.sUserName = "";
                rowData.sUser = "";
                rowData.isGroup = false;
                rowData.sSiteAdmin = "";
                rowData.sGroup = "";
                foreach (IxcRoleDefinition roleDef in ira.RoleDefinitionBindings)
                {
                    // Any binding whose base permissions text contains ManageWeb also counts as
                    // administrator, even when its type is not Administrator. Flags add up across
                    // bindings: Reader plus a custom role gives sReader "+" and sNone "+", with
                    // sOther holding the custom role's name.
                    if ((roleDef.Type == SPRoleType.Administrator) || roleDef.BasePermissions.ToString().Contains("ManageWeb")) rowData.sAdministrator = "+";
                    if (roleDef.Type == SPRoleType.Contributor) rowData.sContributor = "+";
                    if (roleDef.Type == SPRoleType.Editor) rowData.sEditor = "+";
                    if (roleDef.Type == SPRoleType.Guest) rowData.sGuest = "+";
                    // Custom roles report type None. Their names are joined with commas, so two
                    // custom roles A and B give sOther "A,B".
                    if (roleDef.Type == SPRoleType.None)
                    {
                        rowData.sNone = "+";
                        if (string.IsNullOrEmpty(rowData.sOther)) rowData.sOther = roleDef.Name;
                        else rowData.sOther = rowData.sOther + "," + roleDef.Name;
                    }
                    if (roleDef.Type == SPRoleType.Reader) rowData.sReader = "+";
                    if (roleDef.Type == SPRoleType.WebDesigner) rowData.sWebDesigner = "+";
                }
                //Login to be checked for Group type
                if (ira.Member is IxcCPGroup)
                {
                    // A group assignment becomes one row per member. Every row carries the group's
                    // role flags, name, ID and hierarchy text.
                    IxcCPGroup tmpuserarr = (IxcCPGroup)ira.Member;
                    rowData.sGroup = tmpuserarr.Name;
                    rowData.sGroupId = tmpuserarr.ID.ToString();
                    rowData.isGroup = false;
                    rowData.sGroupADHierarchy = tmpuserarr.Name;
                    foreach (IxcCPUser spUser in tmpuserarr.GetUsers())
                    {
                        user = spUser != null ? CoreSPCompatible.DeClaimName(iWeb, spUser.Login) : null;
                        rowData.sUser = user;
                        rowData.sUserName = spUser.Name;
                        rowData.isGroup = false;
                        // A domain-group member is written with its declaimed name as the user. It
                        // is stored once in Groups with a copy of the current role flags, so that
                        // AttachADGroupsToUsers can later add rows for its AD members.
                        if (spUser.IsDomainGroup)
                        {
                            user = spUser != null ? CoreSPCompatible.DeClaimName(iWeb, spUser.Name) : null;
                            rowData.sUser = user;
                            // For "everyone" and names starting with "nt a", the user name on the
                            // row is left empty.
                            if (user.ToLower() == "everyone" || user.ToLower().StartsWith("nt a"))
                            {
                                rowData.sUserName = "";

                            }
                            else
                            {
                                rowData.sUserName = user;
                            }
                            rowData.isGroup = true;
                            // Groups is keyed by the raw spUser.Name, while the row uses the
                            // declaimed name. The first assignment to store a group wins, and
                            // later assignments with other roles do not update its flags.
                            if (!Groups.Contains(spUser.Name))
                            {
                                xcUserRightsMirrorData tmpxcUserRightsMirrorData = new xcUserRightsMirrorData();
                                tmpxcUserRightsMirrorData.sAdministrator = rowData.sAdministrator;
                                tmpxcUserRightsMirrorData.sContributor = rowData.sContributor;
                                tmpxcUserRightsMirrorData.sEditor = rowData.sEditor;
                                tmpxcUserRightsMirrorData.sGuest = rowData.sGuest;
                                tmpxcUserRightsMirrorData.sNone = rowData.sNone;
                                tmpxcUserRightsMirrorData.sOther = rowData.sOther;
                                tmpxcUserRightsMirrorData.sReader = rowData.sReader;
                                tmpxcUserRightsMirrorData.sSiteAdmin = rowData.sSiteAdmin;
                                tmpxcUserRightsMirrorData.sSiteGuid = rowData.sSiteGuid;
                                tmpxcUserRightsMirrorData.sTaskId = rowData.sTaskId;
                                tmpxcUserRightsMirrorData.sWebDesigner = rowData.sWebDesigner;
                                tmpxcUserRightsMirrorData.sWebGuid = rowData.sWebGuid;
                                tmpxcUserRightsMirrorData.sFarmGuid = rowData.sFarmGuid;
                                // The stored copy carries role flags but no group fields.
                                // AttachADGroupsToUsers fills those with the AD group name when it
                                // writes membership rows.
                                tmpxcUserRightsMirrorData.sGroup = "";
                                tmpxcUserRightsMirrorData.sGroupADHierarchy = "";
                                tmpxcUserRightsMirrorData.sGroupId = "";
                                tmpxcUserRightsMirrorData.isGroup = false;
                                Groups.Add(spUser.Name, tmpxcUserRightsMirrorData);
                            }
                        }
                        else
                        {
                            user = spUser != null ? CoreSPCompatible.DeClaimName(iWeb, spUser.Login) : null;
                            rowData.sUser = user;
                            rowData.sUserName = spUser.Name;
                            // Ordinary users are collected for the AD pass only when
                            // skipDiscoveryOfPermisionsViaAD is off. The stored value is the
                            // display name, which AttachADGroupsToUsers writes as sUserName.
                            if (!Users.Contains(user))
                            {
                                if (!trv.skipDiscoveryOfPermisionsViaAD)
                                    Users.Add(user, spUser.Name);
                            }
                        }//else: if not a group
                        if (isNoneUsingClientOM)
                        {
                            // IsExternal compares the row's user with the site's external-user
                            // list and sets "+" or an empty string.
                            rowData.sIsExternal = ControlPoint.ThirdPartyWrapper.HelperOnline.IsExternal(rowData.sUser, listExternalUsers) ? "+" : string.Empty;
                        }
                        // The row is inserted only when GetUsrMirror returns 0 for the current row
                        // values.
                        if ((CommonC.GetUsrMirror(rowData, trv.DBManager, "DISCOVERY")) == 0)
                        {
                            CommonC.Insert_Permissions_Row(rowData, trv.DBManager, "DISCOVERY");
                        }
                    }

                }

                else
                {
                    // A direct assignment has no SharePoint group, so it produces exactly one row,
                    // for the principal itself.
                    rowData.sGroup = "";
                    rowData.sGroupId = "";
                    rowData.isGroup = false;
                    IxcCPUser memberUser = (IxcCPUser)ira.Member;
                    user = memberUser != null ? CoreSPCompatible.DeClaimName(iWeb, memberUser) : null;
                    rowData.sUser = user;
                    rowData.sUserName = ira.Member.Name;
                    // A direct user who is also a site administrator gets sSiteAdmin "+" on this
                    // row and is removed from Admistrators. This keeps the loop after the
                    // assignments from writing a second, admin-only row for them.
                    if (Admistrators.Contains(user))
                    {
                        rowData.sSiteAdmin = "+";
                        Admistrators.Remove(user);
                    }


                    // For a domain group, the row's user is the raw member name rather than the
                    // declaimed login. The everyone/"nt a" test below still checks the declaimed
                    // value.
                    if (((IxcCPUser)ira.Member).IsDomainGroup)
                    {
                        rowData.sUser = ira.Member.Name;
                        if (user.ToLower() == "everyone" || user.ToLower().StartsWith("nt a"))
                        {
                            rowData.sUserName = "";
                        }
                        else
                        {
                            rowData.sUserName = ira.Member.Name;
                        }
                        rowData.isGroup = true;
                        // Unlike in the group-member branch, this entry is stored only when the AD
                        // pass is enabled. It also carries isGroup true and the group's name as
                        // user and user name.
                        if (!(Groups.Contains(ira.Member.Name)) && !trv.skipDiscoveryOfPermisionsViaAD)
                        {
                            xcUserRightsMirrorData tmpxcUserRightsMirrorData = new xcUserRightsMirrorData();
                            tmpxcUserRightsMirrorData.sAdministrator = rowData.sAdministrator;
                            tmpxcUserRightsMirrorData.sContributor = rowData.sContributor;
                            tmpxcUserRightsMirrorData.sEditor = rowData.sEditor;
                            tmpxcUserRightsMirrorData.sGuest = rowData.sGuest;
                            tmpxcUserRightsMirrorData.sNone = rowData.sNone;
                            tmpxcUserRightsMirrorData.sOther = rowData.sOther;
                            tmpxcUserRightsMirrorData.sReader = rowData.sReader;
                            tmpxcUserRightsMirrorData.sSiteAdmin = rowData.sSiteAdmin;
                            tmpxcUserRightsMirrorData.sSiteGuid = rowData.sSiteGuid;
                            tmpxcUserRightsMirrorData.sTaskId = rowData.sTaskId;
                            tmpxcUserRightsMirrorData.sWebDesigner = rowData.sWebDesigner;
                            tmpxcUserRightsMirrorData.sWebGuid = rowData.sWebGuid;
                            tmpxcUserRightsMirrorData.sFarmGuid = rowData.sFarmGuid;
                            tmpxcUserRightsMirrorData.sGroup = "";
                            tmpxcUserRightsMirrorData.sGroupADHierarchy = "";
                            tmpxcUserRightsMirrorData.sGroupId = "";
                            tmpxcUserRightsMirrorData.isGroup = true;
                            tmpxcUserRightsMirrorData.sUser = ira.Member.Name;
                            tmpxcUserRightsMirrorData.sUserName = ira.Member.Name;
                            Groups.Add(ira.Member.Name, tmpxcUserRightsMirrorData);
                        }
                    }
                    else
                    {
                        // The declaimed login maps to the member's display name for the AD pass.
                        // The first occurrence wins.
                        if (!(Users.Contains(user)) && !trv.skipDiscoveryOfPermisionsViaAD)
                        {
                            Users.Add(user, ira.Member.Name);
                        }
                    }
                    if (isNoneUsingClientOM)
                    {
                        rowData.sIsExternal = ControlPoint.ThirdPartyWrapper.HelperOnline.IsExternal(rowData.sUser, listExternalUsers) ? "+" : string.Empty;
                    }
                    if ((CommonC.GetUsrMirror(rowData, trv.DBManager, "DISCOVERY")) == 0)
                    {
                        CommonC.Insert_Permissions_Row(rowData, trv.DBManager, "DISCOVERY");
                    }
                }

            }

            // Administrators still in the list here had no direct role assignment. Each gets a row
            // with only sSiteAdmin set and is added to Users for the AD pass.
            foreach (string SiteAdminUser in Admistrators.Keys)
            {
                IxcCPUser SAuser = Admistrators[SiteAdminUser] as IxcCPUser;
                rowData.sUser = SiteAdminUser;
                rowData.sSiteAdmin = "+";
                rowData.sAdministrator = "";
                rowData.sContributor = "";
                rowData.sEditor = "";
                rowData.sGuest = "";
                rowData.sNone = "";
                rowData.sReader = "";
                rowData.sWebDesigner = "";
                rowData.sOther = "";
                rowData.sGroupADHierarchy = "";
                rowData.sGroup = "";
                rowData.sGroupId = "";
                // isGroup comes from the administrator object, so an administrator that is a
                // domain group is flagged as a group even though it goes into Users, not Groups.
                rowData.isGroup = SAuser.IsDomainGroup;
                rowData.sUserName = SAuser.Name;
                if (!(Users.Contains(SiteAdminUser)) && !trv.skipDiscoveryOfPermisionsViaAD)
                {
                    Users.Add(SiteAdminUser, SAuser.Name);
                }
                if (isNoneUsingClientOM)
                {
                    rowData.sIsExternal = ControlPoint.ThirdPartyWrapper.HelperOnline.IsExternal(rowData.sUser, listExternalUsers) ? "+" : string.Empty;
                }
                if ((CommonC.GetUsrMirror(rowData, trv.DBManager, "DISCOVERY")) == 0)
                {
                    CommonC.Insert_Permissions_Row(rowData, trv.DBManager, "DISCOVERY");
                }

            }
             

            #region processing of users and groups, obtaining ADhierarchy
            // The AD pass is timed. Its seconds are added to trv.totalSecondsForADGroupMembers and
            // logged with the web's title.
            if (!trv.skipDiscoveryOfPermisionsViaAD)
            {
                adStartTime = DateTime.Now;
                AttachADGroupsToUsers(Users, Groups);
                adEndTime = DateTime.Now;
                double mySeconds = adEndTime.Subtract(adStartTime).TotalSeconds;
                trv.totalSecondsForADGroupMembers = trv.totalSecondsForADGroupMembers + (decimal)mySeconds;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "PERF_DATA," + iWeb.Title + ", took this many seconds to process ad group members (new) " + mySeconds.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
            }
            #endregion
            return true;
        }
        /// <summary>
        /// Pairs every collected user with every collected domain group and writes a row for each
        /// pair where the user belongs to the group. The work grows as users times groups: 50 users
        /// and 4 groups mean 200 membership checks. WebUsers maps login to display name, and
        /// WebGroups maps group name to a row holding that group's role flags.
        /// </summary>
        public void AttachADGroupsToUsers(System.Collections.SortedList WebUsers, System.Collections.SortedList WebGroups)
        {
            bool isUserInGroup = false;




            WindowsPrincipal winPrincipal = null;
            foreach (string user in WebUsers.Keys)
            {
                // A Windows identity lets IsInRole answer from the token's group memberships.
                // Without one, the directory query below is used instead. winPrincipal is declared
                // outside the loop, so it must be reset to null here to avoid reusing the previous
                // user's principal.
                WindowsIdentity wUser = CoreCommon.getWindowsIdentity(user);
                if (wUser != null)
                {
                    winPrincipal = new WindowsPrincipal(wUser);
                }else
                {
                    winPrincipal = null;
                }
                foreach (string groups in WebGroups.Keys)
                {
                    isUserInGroup = false;

                    // "everyone" and names beginning with "nt a" are treated as containing every
                    // user, with no lookup.
                    if (((groups.ToLower() == "everyone") || groups.ToLower().StartsWith("nt a")))
                    {

                        isUserInGroup = true;
                    }
                    else if (winPrincipal!=null)
                    {
                        // IsInRole is given the group name exactly as it is keyed in WebGroups.
                        if (winPrincipal.IsInRole(groups))
                        {
                            isUserInGroup = true;
                        }
                        
                    }
                    else if (galsaRio.Logic.ActDirGroupUser.IsUserInADGroup(groups, user))
                    {
                        isUserInGroup = true;

                    }

                    // The new row copies the group's role flags but records the user as the
                    // principal, with the AD group name in sGroup and sGroupADHierarchy and "G" in
                    // sGroupId.
                    if (isUserInGroup)
                    {
                        xcUserRightsMirrorData tmpxcUserRightsMirrorData = new xcUserRightsMirrorData();
                        xcUserRightsMirrorData tmpANDGCurserData = (xcUserRightsMirrorData)WebGroups[groups];
                        tmpxcUserRightsMirrorData.sAdministrator = tmpANDGCurserData.sAdministrator;
                        tmpxcUserRightsMirrorData.sContributor = tmpANDGCurserData.sContributor;
                        tmpxcUserRightsMirrorData.sEditor = tmpANDGCurserData.sEditor;
                        tmpxcUserRightsMirrorData.sGuest = tmpANDGCurserData.sGuest;
                        tmpxcUserRightsMirrorData.sNone = tmpANDGCurserData.sNone;
                        tmpxcUserRightsMirrorData.sOther = tmpANDGCurserData.sOther;
                        tmpxcUserRightsMirrorData.sReader = tmpANDGCurserData.sReader;
                        tmpxcUserRightsMirrorData.sSiteAdmin = tmpANDGCurserData.sSiteAdmin;
                        tmpxcUserRightsMirrorData.sSiteGuid = tmpANDGCurserData.sSiteGuid;
                        tmpxcUserRightsMirrorData.sTaskId = tmpANDGCurserData.sTaskId;
                        tmpxcUserRightsMirrorData.sWebDesigner = tmpANDGCurserData.sWebDesigner;
                        tmpxcUserRightsMirrorData.sWebGuid = tmpANDGCurserData.sWebGuid;
                        tmpxcUserRightsMirrorData.sFarmGuid = tmpANDGCurserData.sFarmGuid;
                        tmpxcUserRightsMirrorData.sGroup = groups;
                        tmpxcUserRightsMirrorData.sGroupADHierarchy = groups;
                        tmpxcUserRightsMirrorData.sGroupId = "G";
                        tmpxcUserRightsMirrorData.isGroup = false;
                        tmpxcUserRightsMirrorData.sUser = user;
                        tmpxcUserRightsMirrorData.sUserName = WebUsers[user].ToString();
                        // Uses the same GetUsrMirror check as the discovery rows before inserting.
                        if ((quaveRex.Logic.CommonProcessing.CommonC.GetUsrMirror(tmpxcUserRightsMirrorData, trv.DBManager, "DISCOVERY")) == 0)
                        {
                            quaveRex.Logic.CommonProcessing.CommonC.Insert_Permissions_Row(tmpxcUserRightsMirrorData, trv.DBManager, "DISCOVERY");
                        }
                    }//if user is in group
                }

            }
        }
        /// <summary>
        /// Expands the domain groups found in Users into their AD members. Each member missing from
        /// Users is added with an empty role dictionary, and the group name is recorded in that
        /// member's hshUserGroups entry. lstProcessedGroups caches each group's member list, so a
        /// group is read from the directory once across calls. hshUserGroups likewise caches each
        /// user's group list from getUsersGroups, keyed by lower-cased login. Returns the
        /// lower-cased domain group names found.
        /// </summary>
        public static List<string> AddADGroupUsers2List(SortedList Users, Dictionary<string, List<string>> lstProcessedGroups, Dictionary<string, Dictionary<string, bool>> hshUserGroups, Dictionary<string, string> DisplayNames,SPWeb web)
        {
            List<string> ADGroupMembers = null;
            List<string> GroupNames = new List<string>();
            // The group names are gathered before Users is changed below, so the new member
            // entries added by this method are not scanned here.
            GroupNames = GetDomainGroups(Users,web);
            foreach (string groupName in GroupNames)
            {
                if (lstProcessedGroups.ContainsKey(groupName))
                {
                    ADGroupMembers = lstProcessedGroups[groupName];
                }
                else
                {

                    ADGroupMembers = new List<string>();
                    try
                    {
                        bool isGrpEmpty = false;
                        // The empty-group flag is not used by this method.
                        ADGroupMembers = galsaRio.Logic.ActDirGroupUser.GetADGroupUsers(groupName, false, ref isGrpEmpty, DisplayNames);
                    }
                    catch { ; }
                    // Read a group members only once.
                    lstProcessedGroups.Add(groupName, ADGroupMembers);
                }
                foreach (string user in ADGroupMembers)
                {
                    if (!Users.ContainsKey(user))
                    {
                        Users.Add(user, new Dictionary<string, Microsoft.SharePoint.SPRoleType>());
                    }
                    string userLower = user.ToLower();
                    Dictionary<string, bool> userGrpList = null;
                    // A user's group list is fetched only on first sight and then reused. Group
                    // names are added to that shared cached dictionary directly.
                    if (hshUserGroups.ContainsKey(userLower))
                    {
                        userGrpList = hshUserGroups[userLower];
                    }
                    else
                    {
                        userGrpList = galsaRio.Logic.Common.getUsersGroups(user);
                        hshUserGroups.Add(userLower, userGrpList);
                    }
                    // The group is recorded once per user with the value false. An existing entry
                    // keeps its value.
                    if (!userGrpList.ContainsKey(groupName))
                    {
                        userGrpList.Add(groupName, false);
                    }

                }
            }
            return GroupNames;
        }
        /// <summary>
        /// Only keys starting with "wwwww_" are examined, and their values must be CPUser, or the
        /// cast throws. Returns the distinct lower-cased declaimed names of the domain-group
        /// entries, in the SortedList's key order.
        /// </summary>
        private static List<string> GetDomainGroups(SortedList Users,SPWeb web)
        {
            List<string> result = new List<string>();
            string lwrCaseGrpName;
            SPUser oUser;
            foreach (string tmpuserarr in Users.Keys)
            {
                if (tmpuserarr.StartsWith("wwwww_"))
                {
                    oUser = ((CPUser)Users[tmpuserarr]).GetUser();
                    if (oUser.IsDomainGroup)
                    {
                        lwrCaseGrpName = CoreSPCompatible.DeClaimName(web,oUser).ToLower();
                        if (!result.Contains(lwrCaseGrpName))
                        {
                            result.Add(lwrCaseGrpName);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With no group selection in trv.ActionData, every group is displayed.
        /// </summary>
        public bool DisplayGroup(IxcCPWeb spweb, IxcCPGroup group)
        {
            
            UsrMgrData UMData = trv.ActionData  as UsrMgrData;
            if (UMData == null || UMData.groups == null || UMData.groups.Count == 0)
            {
                return true;
            }
            Guid webId = spweb.ID;
            // A root web is looked up under its site ID and any other web under its own ID, so
            // selections for a root web must be stored under the site ID.
            if (spweb.IsRootWeb)
            {
                webId = spweb.GetSiteId();
            }
            int grpId = group.ID;
            return ShouldWeDisplayGroup(webId, grpId, UMData);
          
        }

        /// <summary>
        /// ADDUSER shows only groups listed under parentId. DELETEUSER shows every group under a
        /// parent with no selection, but only the listed groups under a selected parent. Any other
        /// operation code shows all groups. Example with groups = {P: [5]}: ADDUSER gives false for
        /// (P,7) and for (Q,5). DELETEUSER gives true for (Q,5) and false for (P,7).
        /// </summary>
        public bool ShouldWeDisplayGroup(Guid parentId, int groupId,UsrMgrData UMData)
        {
            if (trv.sGOperationCode == "ADDUSER")
            {
                if (!UMData.groups.ContainsKey(parentId) || (UMData.groups.ContainsKey(parentId) && !UMData.groups[parentId].Contains(groupId)))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (trv.sGOperationCode == "DELETEUSER")
            {
                if (!UMData.groups.ContainsKey(parentId))
                {
                    return true;
                }
                else if (!UMData.groups[parentId].Contains(groupId))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// For each group assignment whose name matches the spGroupNameIncludes filter, looks up
        /// each key of Groups among the site groups. When that group has no members, or only a
        /// system account, and its name equals the assignment's member name, a placeholder row
        /// marked as having no members is appended with the assignment's role flags. workrow is
        /// renewed for each placeholder and restored when the limit-permission filter rejects it.
        /// </summary>
        public void AddEmptyGroups(SortedList Groups, IxcCPWeb spweb, DataRow workrow, galsaRio.Logic.SPLevel level, IxcRoleAssignmentCollection coll)
        {
            string groupFromGroups = "";
            string groupFromColl = "";
            foreach (IxcRoleAssignment spra in coll)
            {
                if (spra.Member is IxcCPGroup)
                {
                    groupFromColl = spra.Member.Name;
                    // An empty filter accepts every group name. Otherwise the match is a
                    // case-insensitive substring test.
                    if (string.IsNullOrEmpty(spGroupNameIncludes) || groupFromColl.ToLower().Contains(spGroupNameIncludes.ToLower()))
                    {
                        foreach (DictionaryEntry tmpuserarr in Groups)
                        {
                            groupFromGroups = tmpuserarr.Key.ToString();
                            try
                            {
                                // Keys that are not site groups are skipped. Any exception in this
                                // body is swallowed, so one failing group does not stop the scan.
                                IxcCPGroup session = spweb.SiteGroups[groupFromGroups];
                                if (session == null)
                                {
                                    continue;
                                }
                                IxcCPUserCollection collUsers = session.GetUsers();
                                int count = collUsers.Count();
                                // A group whose only member is a system account is treated as
                                // empty.
                                if ((count == 0) || ((count == 1) && (isSystemAccount(collUsers[0]))))
                                {
                                    if (groupFromColl == groupFromGroups)
                                    {
                                        // The current row is kept aside so it can be put back if
                                        // this placeholder is filtered out.
                                        DataRow rowToRemove = null;
                                        List<string> limitedPermsAssigned = new List<string>();
                                        rowToRemove = workrow;
                                        workrow = trv.RenewRowSimple(workrow, level);
                                        Traverse.SetData(workrow, "USER", "(This group has no members)");
                                        Traverse.SetData(workrow, "GROUP", groupFromGroups);
                                        Traverse.SetData(workrow, "GROUPID", session.ID.ToString());
                                        Traverse.SetData(workrow, "ISGROUP", "1");
                                        // At most one branch applies per binding. Guest has no
                                        // branch, so it sets no flag. limitedPermsAssigned
                                        // collects the role keys and custom role names that the
                                        // limit-permission filter checks.
                                        foreach (IxcRoleDefinition spdef in spra.RoleDefinitionBindings)
                                        {
                                            if (spdef.Type == SPRoleType.Administrator)
                                            {
                                                SetRoles(workrow, "ADMINISTRATOR", limitedPermsAssigned);
                                            }
                                            else if (spdef.Type == SPRoleType.Contributor)
                                            {
                                                SetRoles(workrow, "CONTRIBUTOR", limitedPermsAssigned);
                                            }
                                            else if (spdef.Type == SPRoleType.WebDesigner)
                                            {
                                                SetRoles(workrow, "WEBDESIGNER", limitedPermsAssigned);
                                            }
                                            else if (spdef.Type == SPRoleType.Reader)
                                            {
                                                SetRoles(workrow, "READER", limitedPermsAssigned);
                                            }
                                            else if (spdef.Type == SPRoleType.Editor)
                                            {
                                                SetRoles(workrow, "EDITOR", limitedPermsAssigned);
                                            }
                                            else if (spdef.Type == SPRoleType.None)
                                            {
                                                if (string.IsNullOrEmpty(workrow["OTHER"].ToString()))
                                                {
                                                    Traverse.SetData(workrow, "OTHER", spdef.Name);
                                                }
                                                else
                                                {
                                                    Traverse.SetData(workrow, "OTHER", workrow["OTHER"].ToString() + "," + spdef.Name);
                                                }

                                                limitedPermsAssigned.Add(spdef.Name);
                                            }
                                        }//end for

                                        // + if limited permission is requested and the the group is within the scope then add
                                        if (!string.IsNullOrEmpty(trv.limitPermission) && !string.IsNullOrEmpty(spGrpsToConsider))
                                        {
                                            // The placeholder is kept only when at least one
                                            // assigned role key or custom role name appears in
                                            // trv.limitPermission, compared case-insensitively as
                                            // a substring. Example: limitPermission
                                            // "READER,EDITOR" keeps a group bound to Reader and
                                            // drops one bound only to Contributor.
                                            bool toContinue = false;
                                            foreach (string permission in limitedPermsAssigned)
                                            {
                                                if (trv.limitPermission.ToUpper().Contains(permission.ToUpper()))
                                                {
                                                    toContinue = true;
                                                    break;
                                                }
                                            }
                                            if (!toContinue)
                                            {
                                                workrow = rowToRemove;
                                                continue;
                                            }
                                        }
                                        // - added for limit permissions functionality

                                        workrow.Table.Rows.Add(workrow);
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }//Function ends

        /// <summary>
        /// Marks the role column with "+" and records the role key for the limit-permission check
        /// in AddEmptyGroups.
        /// </summary>
        private static void SetRoles(DataRow workrow, string role, List<string> roles)
        {
            Traverse.SetData(workrow, role, "+");
            roles.Add(role);
        }

        /// <summary>
        /// Maps each bound role definition name to its type. A repeated name keeps the last type
        /// seen. Each binding's base permissions are also passed to ProcessRoles4CPAdmins, so every
        /// call feeds the admin rights calculation again.
        /// </summary>
        public Dictionary<string, SPRoleType> ProcessPermissions(IxcRoleAssignment sprole)
        {
            Dictionary<string, SPRoleType> result = new Dictionary<string, SPRoleType>();
            foreach (IxcRoleDefinition spdef in sprole.RoleDefinitionBindings)
            {
                result[spdef.Name] = spdef.Type;
                ProcessRoles4CPAdmins(spdef.Name, spdef.BasePermissions);
            }
            return result;
        }




    }
}
