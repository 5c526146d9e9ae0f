using System;
using System.Collections.Generic;

namespace DiscoveryService.Common
{
    public class CPUserValues
    {
        public bool isUserFarmAdministrator = false;
        public bool isUserBusinessAdministrator = false;
        /// <summary>
        /// Static, so this flag is shared by every instance rather than held per user.
        /// </summary>
        public static bool isNavAffectedByRSO = false;

        public bool isReportSecurityOverride = false;
        public bool isRSOverrideWithPermChecked = false;
        public bool isActionSecurityOverride = false;
        public bool isASOverrideWithPermChecked = false;
        public String sUser="";
        public String Pwd="";

        public List<string> adgroups;

        public static string permission = "ManageWeb";
        public List<string> ADGroups
        {
            get
            {
                // Groups are fetched from Active Directory once on first access and cached
                // lowercased, so later comparisons must use lowercase names.
                if (adgroups == null)
                {
                    adgroups = ActiveDirectoryHelper.GetAllADGroupsForUser(sUser);

                    adgroups = adgroups.ConvertAll<string>(delegate(string d) { return d.ToLower(); });
                }

                return adgroups;
            }
        }

        public override string  ToString()
        {
 	        return "User:"+sUser+";  FarmAdm:" + isUserFarmAdministrator.ToString() +
                "; BA:" + isUserBusinessAdministrator.ToString()
                +";\n Full Report Override:" + isReportSecurityOverride.ToString()
                + "; Checked Report Override:" + isRSOverrideWithPermChecked.ToString()
                + ";\n Full Action Override:" + isActionSecurityOverride.ToString()
                + "; Checked Action Override:" + isASOverrideWithPermChecked.ToString()
                + ";\n Nav. Tree Affected:" + isNavAffectedByRSO.ToString()
                + "; Base Permission " + permission.ToString();
        }
        /// <summary>
        /// -- A business admin user always needs to examine List of Lists
        /// </summary>
        /// <returns></returns>
        public bool NeedsListsChecking()
        {
           // Business administrators and users with a permission-checked action override both
           // require list checking.
           return isUserBusinessAdministrator || isASOverrideWithPermChecked;
        }

        /// <summary>
        /// Remove whats not on my level of access
        /// </summary>
        /// <returns></returns>
        /// If Is Navigation and HasActionOverride then True
        /// If Is Navigation and HasRSOverride and the navigation tree is affected by it then True
        /// If Is Action and HasActionOverride then True
        /// If neither Navigation nor Action and HasRSOverride then True
        /// else False
        public bool ApplyResrictedSecurity(bool isNavigation, bool isAction)
        {
            // Only the permission-checked override flags count here; the full override flags
            // isReportSecurityOverride and isActionSecurityOverride are never consulted.
            if ((isNavigation && (isASOverrideWithPermChecked || (isRSOverrideWithPermChecked && isNavAffectedByRSO)))
                || (isAction && isASOverrideWithPermChecked))
                return true;


            // A report override applies only when the item is neither navigation nor action;
            // navigation also requires the shared nav flag.
            if (!isNavigation &&!isAction && isRSOverrideWithPermChecked )
                return true;

            return false;
        }
    }
}
