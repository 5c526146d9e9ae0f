/*
 * Validates a request to copy one model user's permissions to other users. The checks run in a
 * fixed order — scope, level no deeper than WEB, a non-empty model user, at least one valid target
 * login, then the URL — and each one runs only if every earlier one passed. ErrorMessage therefore
 * holds only the first failure, which Validate throws as an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections;
using Belvovan.CommonCore;

namespace galsaRio.Validation
{
    public class DuplicateUserPermissionsValidator : ActionsServiceValidator
    {
        private string _modelUser = string.Empty;
        private IList<string> _userNames = null;

        public DuplicateUserPermissionsValidator(string url, string modelUser, galsaRio.Logic.SPHierarchyLevel type, IList<string> userNames)
            : base(type, url)
        {
            _modelUser = modelUser;
            _userNames = userNames;
        }

        public override bool Validate()
        {
            bool validated = ValidateScope();

            if (validated)
            {
                // Any level ordered after WEB is refused; the message lists the four allowed
                // levels.
                if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.WEB)
                {
                    validated = false;
                    ErrorMessage = string.Format("You may only duplicate user permissions at the following levels in the hierarchy: {0}, {1}, {2} and {3}", 
                        galsaRio.Logic.SPHierarchyLevel.FARM, 
                        galsaRio.Logic.SPHierarchyLevel.WAP, 
                        galsaRio.Logic.SPHierarchyLevel.SITE, 
                        galsaRio.Logic.SPHierarchyLevel.WEB);
                }
            }

            // The model user is only required to be non-empty here; unlike the target users, it is
            // not checked as a farm login.
            if (validated && string.IsNullOrEmpty(_modelUser))
            {
                validated = false;
                ErrorMessage = "You must enter a value for model user";
            }

            if (validated)
            {
                // A null list throws here instead of failing with a message.
                if (_userNames.Count == 0)
                {
                    validated = false;
                    ErrorMessage = "You must enter at least one duplicate user.";
                }
                else
                {
                    // Stops at the first unknown login and names it in ErrorMessage.
                    validated = ValidateUsers(_userNames);
                }
            }

            if (validated)
            {
                // Runs last, so the SharePoint lookups happen only for otherwise valid input.
                validated = ValidateUrl();
            }
            if (!validated)
            {
                throw new System.ArgumentException(ErrorMessage);
            }
            return validated;
        }

        /// <summary>
        /// Null defaults to "true" at FARM, WAP and SITE and "false" at other levels; any given
        /// value is kept.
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
