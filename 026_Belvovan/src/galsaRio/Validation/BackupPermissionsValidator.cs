/*
 * Validates backup-permission requests with the inherited scope and URL checks unchanged, and adds
 * a helper that fills in a default for the include-children option.
 */
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace galsaRio.Validation
{
	public class BackupPermissionsValidator : ActionsServiceValidator
	{
		public BackupPermissionsValidator(galsaRio.Logic.SPHierarchyLevel type, string url) : base(type, url)
		{
		}

        /// <summary>
        /// A null value defaults to "true" at FARM, WAP and SITE and to "false" at every other
        /// level; any non-null value, even an empty string, is returned as is.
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
