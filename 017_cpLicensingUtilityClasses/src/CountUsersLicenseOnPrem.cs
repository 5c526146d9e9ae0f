/*
 * Counts licensed users for an on-premises farm. CountUsers walks the farm through the base class,
 * which sorts each principal: domain groups are kept by name, ordinary users by id or SID, and
 * logins with neither are kept apart. Web application policies are resolved through the Windows
 * principal resolver. Policy users are then ensured on the first site's root web so they go
 * through the same sorting. After the walk, each collected domain group is expanded through Active
 * Directory into member SIDs, nested groups included, and merged in before the totals are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Management.Automation;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using System.DirectoryServices.AccountManagement;
using galsaRio.Logic;


namespace cpLicensing.UtilityClasses
{
    public class CountUsersLicenseOnPrem : CountUsersLicenseBase, IUserCounterLicense
    {
        #region Properties
        /// <summary>
        /// Set to the farm Id each time CountUsers finds a farm, and Guid.Empty until then.
        /// </summary>
        public Guid RootGuid { get; set; }
        #endregion Properties

        #region Constructors
        public CountUsersLicenseOnPrem()
        {
            RootGuid = Guid.Empty;
        } 
        #endregion Constructors

        #region Methods
        public int CountUsers()
        {
            int result = 0;
            IxcCPFarm farm = GetFarmScope();
            if (farm == null)
                return result;
            RootGuid = farm.Id;

            // The full walk must collect the groups before GetGroupUsers expands them, so these
            // two steps cannot swap.
            CountUserLicenseInfo userInfo = GetUsers(farm);
            CountUserLicenseInfo groupUsers = GetGroupUsers(ref userInfo);
            userInfo.AddUserInfo(groupUsers);

            // Example: 4 distinct ids or SIDs and 1 unresolved login give 5; a login placed in
            // both lists counts in both terms.
            result = userInfo.CountUsers() + userInfo.CountNotFountUsers();
            return result;
        }


        protected override IxcCPFarm GetFarmScope()
        {
            return CPFarmClassic.Instance;
        }

        protected override void AddUserToCollection(ref CountUserLicenseInfo countUsers, IxcCPUser user)
        {
            // Normalization comes before every check, so specialUsers and duplicate detection see
            // the trimmed, lowercased form.
            string login = GetNormalizeLoginName(user.Login);

            // Domain groups are not counted as users themselves; they go to the group list and are
            // expanded into members later.
            if (user.IsDomainGroup)
            {
                countUsers.AddGroup(login);
                return;
            }

            if (specialUsers.Contains(login))
                return;

            // UserId is preferred, then the SID, lowercased and trimmed into the same form that
            // Active Directory expansion produces, so a user found directly and through a group
            // can merge into one entry.
            if (!String.IsNullOrEmpty(user.UserId) || !String.IsNullOrEmpty(user.Sid))
            {
                if (!String.IsNullOrEmpty(user.UserId))
                {
                    countUsers.AddUser(user.UserId);
                }
                else if (!String.IsNullOrEmpty(user.Sid))
                {
                    countUsers.AddUser(user.Sid.ToLower().Trim());
                }
                else
                {
                    countUsers.AddUserNotFount(login);
                }
            }
            else
            {
                // With no UserId or SID the login itself serves as the identifier, and it is also
                // recorded as unresolved.
                countUsers.AddUser(login);
                countUsers.AddUserNotFount(login);
            }
        }

        /// <summary>
        /// Overrides the empty base hook; a null web application, or one with no policies, adds
        /// nothing.
        /// </summary>
        protected override CountUserLicenseInfo GetUserPolicies(IxcCPWap wap)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            if (wap == null)
                return result;

            if (wap.Policies == null)
                return result;

            foreach (IxcCPPolicy item in wap.Policies)
                AddUserPolicy(wap, item, ref result);

            return result;
        }

        private void AddUserPolicy(IxcCPWap wap, IxcCPPolicy policy, ref CountUserLicenseInfo result)
        {
            string login = GetNormalizeLoginName(policy.UserName);

            // A policy user name the resolver cannot match is recorded as not found under its
            // normalized name.
            IxcCPPrincipalInfo principal = wap.ResolveWindowsPrincipal(login);
            if (principal == null)
            {
                result.AddUserNotFount(login);
                return;
            }

            // The resolver's login replaces the policy name, so later merging uses that form;
            // principal types other than User and SecurityGroup are recorded as not found.
            login = GetNormalizeLoginName(principal.LoginName);
            switch ((Microsoft.SharePoint.Utilities.SPPrincipalType)principal.PrincipalType)
            {
                case Microsoft.SharePoint.Utilities.SPPrincipalType.User:
                    AddUserPolicy(wap, login, ref result);
                    break;
                case Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup:
                    result.AddGroup(login);
                    break;
                default:
                    result.AddUserNotFount(login);
                    break;
            }
        }

        /// <summary>
        /// Only the first site of the web application is used; no sites, a NoAccess lock, no root
        /// web, or a null from EnsureUser each record the login as not found.
        /// </summary>
        private void AddUserPolicy(IxcCPWap wap, string login, ref CountUserLicenseInfo result)
        {
            if (wap.Sites.Count() == 0)
            {
                result.AddUserNotFount(login);
                return;
            }
            IxcCPSite site = wap.Sites.First();
            if (site.GetLock() == CPLock.NoAccess)
            {
                result.AddUserNotFount(login);
                return;
            }
            if (site.RootWeb == null)
            {
                result.AddUserNotFount(login);
                return;
            }
            IxcCPUser user = site.RootWeb.EnsureUser(login, SPLevel.Administrator);
            if (user == null)
            {
                result.AddUserNotFount(login);
                return;
            }

            // The ensured user goes through the same sorting as site members, so it gets an id or
            // SID and merges with them.
            AddUserToCollection(ref result, user);
        }


        private string GetNormalizeLoginName(string login)
        {
            string tempName = CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, login);
            if (tempName == null)
                tempName = login;
            tempName = tempName.Trim().ToLower();
            return tempName;
        }

        /// <summary>
        /// An exception from any group stops the loop, but users added for earlier groups stay,
        /// because result is filled in place.
        /// </summary>
        protected CountUserLicenseInfo GetGroupUsers(ref CountUserLicenseInfo userInfo)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            try
            {
                foreach (string item in userInfo.Groups)
                    ReviewGroupUsers(item, ref result);
            }
            catch (Exception ex)
            {
                string tempMessage = ex.Message;
            }
            return result;
        }

        protected void ReviewGroupUsers(string groupName, ref CountUserLicenseInfo result)
        {
            if (specialGroups.Contains(groupName))
                return;
            string errorMessage = "";
            bool isLocalwin = false;
            PrincipalContext ctx = null;
            // Lookup problems come back through errorMessage; a null or non-group result ends the
            // review with nothing added.
            Object resultGroup = ActDirGroupUser.GetActDirDomainData(groupName, false, ref isLocalwin, ref ctx, ref errorMessage);


            if (resultGroup == null)
                return;
            GroupPrincipal group = resultGroup as GroupPrincipal;

            if (group == null)
                return;

            string connectedServer = ctx.ConnectedServer;

            // Distinguished names of groups already expanded, seeded with the starting group, so a
            // nested group that contains an earlier one is not expanded again and cycles end.
            List<string> reviewedGroups = new List<string>();
            reviewedGroups.Add(group.DistinguishedName);
            ReviewAllUser(group, ref result, ref reviewedGroups);

        }

        private static void ReviewAllUser(GroupPrincipal group, ref CountUserLicenseInfo result, ref List<string> reviewedGroups)
        {
            try
            {
                if (group != null)
                {
                    if (group.Members != null)
                    {
                        foreach (var item in group.Members)
                        {
                            // Exact type comparison: only members whose runtime type is exactly
                            // UserPrincipal or GroupPrincipal are handled, and other principals
                            // are ignored.
                            Type itemType = item.GetType();

                            if (itemType == typeof(UserPrincipal))
                            {
                                UserPrincipal user = item as UserPrincipal;
                                // Members are identified by lowercased SID, the same form used for
                                // directly found users that carry a SID.
                                result.AddUser(user.Sid.ToString().ToLower().Trim());
                            }
                            else if (itemType == typeof(GroupPrincipal))
                            {
                                GroupPrincipal auxGroup = item as GroupPrincipal;
                                if (reviewedGroups.Contains(auxGroup.DistinguishedName))
                                    continue;

                                reviewedGroups.Add(auxGroup.DistinguishedName);
                                ReviewAllUser(item as GroupPrincipal, ref result, ref reviewedGroups);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure inside a nested group ends only that level; the enclosing call goes on
                // with its next member, and users already added stay.
                string errMess = ex.Message;
            }
        }
        #endregion Methods

    }
}
