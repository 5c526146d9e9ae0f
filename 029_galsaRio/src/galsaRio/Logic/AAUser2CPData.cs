using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    /// <summary>
    /// Settings for adding users to a custom security group, with options for owners, site
    /// collection admins and permission levels.
    /// </summary>
    [Serializable]
    public class AAUser2CPData : ActionDataHolder,IValidatedModel
    {

        
        /// <summary>
        /// Used to store if to copy a GUID from parent 
        /// </summary>
        public bool IsUseParentPermissions { get; set; }

        
        /// <summary>
        /// Used to tell if the action should include admins
        /// </summary>
        public bool IsSiteCollectionAdminsIncluded { get; set; }

        
        /// <summary>
        /// Used to tell if the action should use the site collection owners group
        /// </summary>
        public bool IsOwnersGroupIncluded { get; set; }

        
        /// <summary>
        /// Used to tell if the action should use the user permission levels
        /// </summary>
        public bool IsPermissionLevelIncluded { get; set; }

        
        /// <summary>
        /// Used to store the custom security group where all wil be added
        /// </summary>
        public string CPSecurityGroup { get; set; }
               
        /// <summary>
        /// Used to store the user permission levels
        /// </summary>
        public string PermissionLevel { get; set; }

        /// <summary>
        /// Used to store the user permission levels ids
        /// </summary>
        public string PermissionValue { get; set; }

        /// <summary>
        /// Reports at most one error: first that no option is chosen, then a missing permission
        /// level, then a missing group.
        /// </summary>
        public List<string> Validate()
        {
            List<String> errors = new List<string>();

            //if the action to be invoked is not provided or the CP Group is not provided
            //push in an warning
            if (!IsOwnersGroupIncluded && !IsPermissionLevelIncluded && !IsSiteCollectionAdminsIncluded)
            {
                errors.Add(xcAdminResources.NoTask);
            }
            else if (IsPermissionLevelIncluded && string.IsNullOrEmpty(PermissionLevel))
            {
                errors.Add(xcAdminResources.SelPermLevelAlert);
            }
            else if (string.IsNullOrEmpty(CPSecurityGroup))
            {
                errors.Add(xcAdminResources.SelCPGroupAlert);
            }
            return errors;
        }
    }
}
