/*
 * Data holders for comparing a user's permissions with those of groups: each user record carries
 * permission counts and the groups that match, and each group record counts its permissions, the
 * matching ones and the rest. Also holds lists of list, group and permission level names and the
 * result of looking for an equivalent group.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPAccessAdmin;
using quaveRex.Logic.CommonProcessing;
using Belvovan.Lib;
using Microsoft.SharePoint;

namespace galsaRio.Logic
{
    public class EquivalentGroupData
    { 
        public string newGroupName;
        public bool  groupExists;
        public bool needToCreateEquiv;
    }

    public class PermDTListsAndGroups
    {
        public List<string> lists = new List<string>();
        public List<string> groups = new List<string>();
        public List<string> customPermissionLevels = new List<string>();
        public List<string> standardPermissionLevels = new List<string>();
        public bool bUniqueSite = false; // set to true only when user selects a fully unique site level (and application NodeType is site collection)

    }

    /// <summary>
    /// User Group Permission object
    /// </summary>
    [Serializable()]
    public class UserGroupPermissions
    {
        public string user { get; set; }
        public int userperms { get; set; }
        public int nomatchuserperms { get; set; }
        public List<GroupPermissions> matchinggroups = new List<GroupPermissions>();

        public UserGroupPermissions()
        {
        }

        public UserGroupPermissions(string username, int userpermissionscount, int nomatchuserpermscount, List<GroupPermissions> groups)
        {
            user = username;
            userperms = userpermissionscount;
            nomatchuserperms = nomatchuserpermscount;
            // The given list is stored by reference, not copied, so later changes to it show here;
            // a null list makes GetGroups throw.
            matchinggroups = groups;
        }


        public List<string> GetGroups()
        {
            List<string> groups = new List<string>();
            // Names come back in the order of matchinggroups, duplicates included.
            foreach (GroupPermissions gp in matchinggroups)
                groups.Add(gp.group);
            return groups;
        }
    }

    /// <summary>
    /// Group Permission Object
    /// </summary>
    [Serializable()]
    public class GroupPermissions
    {
        public string group { get; set; }
        public int groupId { get; set; }
        public int groupperms { get; set; }
        public int matchingperms { get; set; }
        public int nonmatchingperms { get; set; }

        public GroupPermissions()
        {
            // A new instance starts with groupId -1 and every count at zero.
            this.Clear();
        }

        public GroupPermissions(string GroupName, int GroupId, int GroupPermissionsCount, int MatchingPermissionsCount)
        {
            group = GroupName;
            groupId = GroupId;
            groupperms = GroupPermissionsCount;
            matchingperms = MatchingPermissionsCount;
            // Non-matching is derived as total minus matching, e.g. 10 permissions with 7 matching
            // gives 3; it turns negative if matching exceeds the total.
            nonmatchingperms = GroupPermissionsCount - MatchingPermissionsCount;
        }

        public void Clear()
        {
            group = "";
            groupId = -1;
            groupperms = 0;
            matchingperms = 0;
            nonmatchingperms = 0;
        }
    }
}
