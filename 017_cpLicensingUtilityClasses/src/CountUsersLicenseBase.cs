/*
 * Walks a SharePoint-style farm hierarchy to gather the principals that count toward a license.
 * GetUsers goes down from the farm to web applications, sites and webs. Each level builds a fresh
 * CountUserLicenseInfo and merges it upward, so duplicates collapse as results climb. For each web
 * application, policy principals come first through the GetUserPolicies hook, which here adds
 * nothing, and sites locked with NoAccess are skipped. Subclasses supply the farm through
 * GetFarmScope and decide, in the per-user AddUserToCollection, whether a principal counts as a
 * user, a group or an unresolved login.
 */
using System.Collections.Generic;

using System.Management.Automation;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using galsaRio.Logic;

namespace cpLicensing.UtilityClasses
{
    public abstract class CountUsersLicenseBase
    {
        #region Attributes
        /// <summary>
        /// Group names that are not expanded into members when domain groups are reviewed.
        /// </summary>
        protected List<string> specialGroups = new List<string> { "c:0(.s|true", "true", "c:0!.s|windows", "windows", "EVERYONE" };
        /// <summary>
        /// Service accounts that are never counted; they are compared with the normalized,
        /// lowercased login.
        /// </summary>
        protected List<string> specialUsers = new List<string> {"nt authority\\local service", "sharepoint\\system"};
        #endregion Attributes

        #region Constructors
        public CountUsersLicenseBase()
        {
        }
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// Returns true only when a farm exists, a license record exists for its Id, and that
        /// record is active; each missing step gives false rather than an exception.
        /// </summary>
        public virtual bool VerifyActivatedRoot()
        {
            IxcCPFarm farm = GetFarmScope();
            if (farm == null)
                return false;
            LicenseFarmInfo collectManager = ((ILicenseDataManager)new LicenseDataManager()).GetLicenseFarm(farm.Id);
            if (collectManager == null)
                return false;

            if (!collectManager.IsActive)
                return false;

            return true;
        }
        #endregion Public methods

        #region Protected methods
        /// <summary>
        /// A null farm yields an empty result, like the other levels, so a counter without a farm
        /// reports zero.
        /// </summary>
        protected virtual CountUserLicenseInfo GetUsers(IxcCPFarm farm)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            if (farm == null)
                return result;

            foreach (IxcCPWap item in farm.Waps)
                result.AddUserInfo(GetUsers(item));

            return result;
        }

        protected virtual CountUserLicenseInfo GetUsers(IxcCPWap wap)
        {

            CountUserLicenseInfo result = new CountUserLicenseInfo();
            if (wap == null)
                return result;

            // Policy principals are merged before site users, and merging removes duplicates, so a
            // user granted access both by policy and by site membership is kept once.
            CountUserLicenseInfo policyUsers = GetUserPolicies(wap);
            result.AddUserInfo(policyUsers);

            foreach (IxcCPSite item in wap.Sites)
            {
                // Locked-out sites are skipped entirely, so none of their webs add users.
                if (item.GetLock() == CPLock.NoAccess)
                    continue;
                CountUserLicenseInfo temp = GetUsers(item);
                result.AddUserInfo(temp);
            }

            return result;
        }

        protected virtual CountUserLicenseInfo GetUserPolicies(IxcCPWap wap)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            return result;
        }

        protected CountUserLicenseInfo GetUsers(IxcCPSite site)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            if (site == null)
                return result;

            // Results from separate webs are merged, so a person who belongs to many webs still
            // counts once.
            foreach (IxcCPWeb web in site.GetAllWebs())
            {
                CountUserLicenseInfo siteUsers = GetUsers(web);
                result.AddUserInfo(siteUsers);
            }

            return result;
        }

        protected CountUserLicenseInfo GetUsers(IxcCPWeb web)
        {
            CountUserLicenseInfo result = new CountUserLicenseInfo();
            if (web == null)
                return result;

            // Administrators, site users and group members all feed the same result; the per-user
            // override decides which list each one lands in.
            AddUserToCollection(ref result, web.SiteAdministrators);
            AddUserToCollection(ref result, web.SiteUsers);
            AddUserToCollection(ref result, web.GetGroups());

            return result;
        }

        protected void AddUserToCollection(ref CountUserLicenseInfo countUsers, IxcCPGroupCollection groups)
        {
            if (groups == null)
                return;

            // Null entries in the collection are skipped, and each remaining group is flattened to
            // its users.
            foreach (IxcCPGroup group in groups)
            {
                if (group != null)
                    AddUserToCollection(ref countUsers, group.GetUsers());
            }

        }

        protected void AddUserToCollection(ref CountUserLicenseInfo countUsers, IEnumerable<IxcCPUser> currentUsers)
        {
            foreach (IxcCPUser user in currentUsers)
            {
                AddUserToCollection(ref countUsers, user);
            }
        }

        /// <summary>
        /// Implementations classify one principal and add it to countUsers; every gathering path
        /// above ends here.
        /// </summary>
        protected abstract void AddUserToCollection(ref CountUserLicenseInfo  countUsers, IxcCPUser user);


        /// <summary>
        /// Supplies the root of the walk; null makes counting report zero and VerifyActivatedRoot
        /// return false.
        /// </summary>
        protected abstract IxcCPFarm GetFarmScope();
        #endregion Protected methods

    }
}
