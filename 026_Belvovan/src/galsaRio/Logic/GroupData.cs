/*
 * Serializable action payload for syncing a SharePoint group: it records the source group's
 * lineage, the target group's identity, which parts to sync, values for reports and whether the
 * target is being inserted or updated. The SharePoint object references are marked XmlIgnore, so
 * they are not written by XML serialization and are null after XML deserialization until set again
 * at run time. Clear resets the identity and report text to neutral values.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using Belvovan.Lib;

namespace galsaRio.Logic
{
    /// <summary>
    /// Specific Properties for the Group Sync Utility
    /// </summary>
    [Serializable()]
    public class GroupData : ActionDataHolder
    {
        // Lineage Info:
        public string FarmGuid;
        public string SiteGuid;
        public string WebGuid;
        public string GroupId;

        // Target Group Info:
        public string GroupName;
        public string GroupDescription;
        public string WebName;
        public string WebUrl;

        // Sync Options:
        public bool SyncPermissions = true;
        /// <summary>
        /// Both sync options default to true, so a new instance syncs permissions and memberships
        /// unless told otherwise.
        /// </summary>
        public bool SyncMemberships = true;

        // Reports Properties
        public string PermissionInfo;
        public string UserNum;
        public string GroupMgmtId;
        public string AssocName;

        // A switch to show whether we're inserting or updating the target group
        public bool isInserting;

        public string DefaultUser;

        [XmlIgnore()]
        public SPWeb web;
        [XmlIgnore()]
        public SPSite site;
        [XmlIgnore()]
        public SPGroup modelGroup;
        [XmlIgnore()]
        public SPMember owner;

        /// <summary>
        /// Clears out members
        /// </summary>
        public void Clear()
        {
            // The lineage GUIDs become the all-zero GUID text and GroupId "-1"; the sync options,
            // isInserting, GroupMgmtId, AssocName and the SharePoint references keep their values.
            FarmGuid = "00000000-0000-0000-0000-000000000000";
            SiteGuid = "00000000-0000-0000-0000-000000000000";
            WebGuid = "00000000-0000-0000-0000-000000000000";
            GroupId = "-1";

            GroupName = string.Empty;
            GroupDescription = string.Empty;
            WebName = string.Empty;
            WebUrl = string.Empty;
            PermissionInfo = string.Empty;
            UserNum = "0";
            DefaultUser = string.Empty;
        }
    }
}
