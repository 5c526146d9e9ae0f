/*
 * Validates an action on a list of users at a hierarchy level: the scope must pass, the list must
 * hold at least one valid farm login, and the URL must resolve at the level. The checks run in
 * that order and each runs only if the previous one passed. Any failure throws ArgumentException
 * carrying ErrorMessage.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using Belvovan.CommonCore;

namespace galsaRio.Validation
{
	public sealed class UserPermissionsValidator : ActionsServiceValidator
	{
		/// <summary>
		/// Required to be non-null; Validate reads its Count directly.
		/// </summary>
		private List<string> _users;

		public UserPermissionsValidator(string url, List<string> users, galsaRio.Logic.SPHierarchyLevel type)
			: base(type, url)
		{
			_users = users;
		}

        public override bool Validate()
        {
            bool validated = ValidateScope();

            if (validated)
            {
                // An empty list fails with the CannotBePerformed resource text, added after any
                // existing ErrorMessage.
                if (_users.Count == 0)
                {
                    ErrorMessage = string.Format("{0} " + xcAdminResources.CannotBePerformed, ErrorMessage);
                    validated = false;
                }
                else
                {
                    // Fails at the first login that is not valid in the farm and names it.
                    validated = ValidateUsers(_users);
                }
            }

            if (validated)
            {
                // Resolved only after the users are known to be valid.
                validated = ValidateUrl();
            }

            if (!validated)
            {
                throw new System.ArgumentException(ErrorMessage);
            }
            return validated;
        }

        /// <summary>
        /// Null defaults to "true" at FARM, WAP and SITE and "false" at other levels; any non-null
        /// string is returned unchanged.
        /// </summary>
        public static string ProcessIncludeChildren(string origIncludeChildren, galsaRio.Logic.SPHierarchyLevel hierType)
        {
            if (origIncludeChildren == null)
            {
                if (hierType == galsaRio.Logic.SPHierarchyLevel.FARM ||
                    hierType == galsaRio.Logic.SPHierarchyLevel.WAP ||
                    hierType == galsaRio.Logic.SPHierarchyLevel.SITE)
                {
                    return "true";
                }
                else
                {
                    return "false";
                }
            }
            else
            {
                return origIncludeChildren;
            }
        }
	}
}
