/*
 * Validates a request to delete users' permissions, with optional reassignment targets. It checks
 * the scope and level, requires at least one user name, validates reassignment logins against the
 * farm, and finally checks the URL. Failure messages are appended to ErrorMessage, and any failure
 * throws ArgumentException.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using System.Collections;
using Belvovan.CommonCore;

namespace galsaRio.Validation
{
	public class DeleteUserPermissionsValidator : ActionsServiceValidator
	{
		private IList<string> _userNames = null;
        /// <summary>
        /// May be null or empty, and then no reassignment logins are checked.
        /// </summary>
        private IList<string> _reassignTo = null;

		public DeleteUserPermissionsValidator(IList<string> userNames, IList<string> reassignTo, galsaRio.Logic.SPHierarchyLevel spHierarchyLevel, string url)
            : base(spHierarchyLevel, url)
		{
			_userNames = userNames;
            _reassignTo = reassignTo;
		}

        public override bool Validate()
        {
            bool validated = ValidateScope();

            if (validated)
            {
                // Any level ordered after WEB is rejected unless it is Global, which ValidateScope
                // has already handled.
                if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.WEB &&
                    SPHierarchyLevel != galsaRio.Logic.SPHierarchyLevel.Global)
                {
                    {
                        validated = false;
                        // Prefixes whatever ErrorMessage already holds.
                        ErrorMessage = string.Format("{0}" + xcAdminResources.CannotBePerformed, ErrorMessage);
                    }
                }
			}
            else
            {
                validated = false;
            }

			// This check runs even after an earlier failure, so both messages can accumulate in
			// ErrorMessage; a null list throws here.
			if (_userNames.Count == 0)
			{
				validated = false;
				ErrorMessage = string.Format("{0} " + xcAdminResources.AtleastOneUser, ErrorMessage);
			}

			// Reassignment logins are checked only while everything so far has passed and at least
			// one is given.
			if (validated && _reassignTo != null && _reassignTo.Count > 0)
			{
				validated = ValidateUsers(_reassignTo);
			}

            if (validated)
            {
                // The URL is resolved last, after all the cheaper in-memory and login checks have
                // passed.
                validated = ValidateUrl();
            }
            if (!validated)
			{
				throw new System.ArgumentException(ErrorMessage);
			}
            return validated;
        }

        /// <summary>
        /// Null defaults to "true" at FARM, WAP and SITE and "false" elsewhere; non-null input
        /// passes through.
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
