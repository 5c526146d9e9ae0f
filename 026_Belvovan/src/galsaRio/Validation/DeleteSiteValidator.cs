/*
 * Validates a delete-site request: the scope must pass, the level must be FARM, WAP, SITE or WEB,
 * and the URL must resolve at that level. As in the base class, a failure throws ArgumentException
 * carrying ErrorMessage. The include-children helper here defaults only the WEB level.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.CommonCore;

namespace galsaRio.Validation
{
    public sealed class DeleteSiteValidator : ActionsServiceValidator
    {
        private string _securityLevel = string.Empty;
        /// <summary>
        /// Never assigned in the code shown, so SecurityLevel returns the enum's default value.
        /// </summary>
        private galsaRio.Logic.SiteDelete.SecurityLevel _securityLevelValue;
        public galsaRio.Logic.SiteDelete.SecurityLevel SecurityLevel { get { return _securityLevelValue; } }

        public DeleteSiteValidator(string url, galsaRio.Logic.SPHierarchyLevel type) : base (type, url)
        {
        }

        /// <summary>
        /// The level whitelist runs only after ValidateScope passes, and the URL lookup only after
        /// both have passed, so ErrorMessage describes the first failure.
        /// </summary>
        public override bool Validate()
        {
            bool validated = ValidateScope();

            if (validated)
            {
                if (!(SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.FARM ||
                      SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.WAP ||
                      SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.SITE ||
                      SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.WEB))
                {
                    validated = false;
                    // The format string uses only {0} and {1}, so the extra FARM and WAP arguments
                    // are not shown in the message.
                    ErrorMessage = string.Format("You may only use the delete site operation at the following levels in the hierarchy: {0} and {1}", 
                        galsaRio.Logic.SPHierarchyLevel.SITE, 
                        galsaRio.Logic.SPHierarchyLevel.WEB, 
                        galsaRio.Logic.SPHierarchyLevel.FARM, 
                        galsaRio.Logic.SPHierarchyLevel.WAP);
                }
            }
            if (validated)
            {
                validated = ValidateUrl();
            }
            if (!validated)
            {
                throw new System.ArgumentException(ErrorMessage);
            }
            return validated;
        }

        /// <summary>
        /// Only a null value at WEB becomes "true"; in every other case the input is returned
        /// unchanged, null included.
        /// </summary>
        public static string ProcessIncludeChildren(string origIncludeChildren, galsaRio.Logic.SPHierarchyLevel hierType)
        {
            if (origIncludeChildren == null && hierType == galsaRio.Logic.SPHierarchyLevel.WEB)
            {
                return "true";
            }
            else
            {
                return origIncludeChildren;
            }
        }
    }
}
