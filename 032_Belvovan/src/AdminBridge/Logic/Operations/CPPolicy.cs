/*
 * Supplies policy rule data to the UI. One method binds the rules from
 * PolicyActions.GetPolicyRules to a dropdown, and the other lists the rules restricted to list
 * scope for a given SharePoint version.
 */
using System.Collections.Generic;
using System.Linq;
using Belvovan.CommonCore;
using Belvovan.Lib;
using System.Web.UI.WebControls;
using Belvovan.Core.Logic.Operations;
using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.Operations
{
    /// <summary>
    /// Contains methods for SPACL Engine
    /// </summary>
    public class CPPolicy
    {
        /// <summary>
        /// Function that creates dropdownlist and adds policy rules to the list .
        /// </summary>
        public static void LoadPolicyRulesToDropDown(xcDropDownList ddlRules,string firstParameter)
         {
             // The data source items need members named key and value: value becomes the shown
             // text and key becomes the item value.
             ddlRules.DataSource = Belvovan.Core.Logic.Operations.PolicyActions.GetPolicyRules(firstParameter);
             ddlRules.DataTextField = "value";
             ddlRules.DataValueField = "key";
             ddlRules.DataBind();
         }

        /// <summary>
        /// The list grows with the version: four rules always, three more from SPV14, and eight
        /// more from SPV15. A version below SPV14 gets 4 rules, one that passes only the first
        /// check gets 7, and one that passes both gets 15.
        /// </summary>
        public static PolicyRules[] GetListScopeRestrictedPolicies(int spVersion)
        {
            List<PolicyRules> PoliciesScopeRestricted = new List<PolicyRules>();
            PoliciesScopeRestricted.Add(PolicyRules.CommentNeeded);
            PoliciesScopeRestricted.Add(PolicyRules.DeleteProtection);
            PoliciesScopeRestricted.Add(PolicyRules.ModerationNeeded);
            PoliciesScopeRestricted.Add(PolicyRules.VersioningNeeded);   

            if (spVersion >= Belvovan.SPAccessCore.SPVersion.SPV14)
            {
                PoliciesScopeRestricted.Add(PolicyRules.CheckInRequired);
                PoliciesScopeRestricted.Add(PolicyRules.CheckOutRequired);
                PoliciesScopeRestricted.Add(PolicyRules.ExternalSharingAllowed);
            }

            if (spVersion >= Belvovan.SPAccessCore.SPVersion.SPV15)
            {
                PoliciesScopeRestricted.Add(PolicyRules.Expire_On_Last_Access);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_On_Last_Modify);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_After_Last_Access);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_After_Last_Modify);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_On_Specific_Date);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_After_fixed_Days_Of_Upload);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_After_fixed_Days_Of_Created);
                PoliciesScopeRestricted.Add(PolicyRules.Expire_Migrate_And_Close);
            }

            return PoliciesScopeRestricted.ToArray();
        }
    }
}
