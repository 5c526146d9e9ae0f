/*
 * Checks whether a SharePoint user belongs to a group whose name matches exactly, using a
 * case-sensitive ordinal comparison.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using System.DirectoryServices;
using System.Security.Principal;

namespace DiscoveryService.Common
{
    public static class SPUserExtensions
    {
        public static bool IsUserInGroup(this SPUser user, String groupName)
        {
            return user.Groups.Cast<SPGroup>().Any(g => g.Name.Equals(groupName));
        }
    }
}
