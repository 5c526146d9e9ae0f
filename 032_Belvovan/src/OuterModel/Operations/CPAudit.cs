/*
 * Converts SharePoint audit flag bitmasks to and from an array of booleans, where each boolean
 * stands for one group of audit events in AuditMasks. Initialize must run before the other
 * members, because AuditMasks stays null until then and both GetDefaultValues and getAuditFlags
 * index into it. To read, a tree node, site or object is resolved to its audit flags, and those
 * flags become the boolean array. To write, the checked entries are combined back into a mask that
 * is stored on CollectionData. getAuditMaskValues returns the same groups as integers, in the same
 * order.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic;
using Microsoft.SharePoint.Utilities;

namespace Belvovan.OuterModel.Operations
{
    public static class CPAudit
    {
        /// <summary>
        /// Position i in every boolean array produced or consumed here corresponds to entry i of
        /// this array.
        /// </summary>
        public static SPAuditMaskType[] AuditMasks;

        public static void Initialize()
        {
            // A repeated call keeps the array that already exists.
            if (AuditMasks == null)
            {
                AuditMasks = new SPAuditMaskType[]{
                    SPAuditMaskType.CheckOut | SPAuditMaskType.CheckIn
                    ,SPAuditMaskType.Copy | SPAuditMaskType.Move
                    ,SPAuditMaskType.Delete | SPAuditMaskType.Undelete
                    ,SPAuditMaskType.Update
                    ,SPAuditMaskType.ProfileChange | SPAuditMaskType.SchemaChange
                    ,SPAuditMaskType.SecurityChange
                    ,SPAuditMaskType.Search
                    ,SPAuditMaskType.View
                    ,SPAuditMaskType.Workflow
                    ,SPAuditMaskType.ChildDelete
                };
            }
        }

        /// <summary>
        /// SITE and WEB nodes are looked up through SPAccessA, and list nodes through SPAccessC
        /// with the web guid first and the node guid after it; any other node type, or a failed
        /// lookup, yields null.
        /// </summary>
        public static bool[] GetDefaultValues(galsaRio.Logic.PTTreeNode treeNode){
            object auditedObject = null;

            if (treeNode.type == "SITE" || treeNode.type == "WEB" )
            {
                auditedObject = SPAccessA.getObjectByTypeGuid(treeNode.type, treeNode.guid.ToString(), treeNode.SITEGUID.ToString(), -1, null, treeNode.FARMGUID.ToString());
            }
            else if (treeNode.isList()){
                auditedObject = SPAccessC.getObjectByTypeGuid(treeNode.type, treeNode.WEBGUID.ToString(), treeNode.SITEGUID.ToString(), treeNode.guid.ToString(), null, treeNode.FARMGUID.ToString());
            }

            if (auditedObject == null)
            {
                return null;
            }
            return GetDefaultValues(auditedObject);
        }
        public static bool[] GetDefaultValues(CPSite site)
        {
             return GetDefaultValues(site.GetSPSite());
        }

        /// <summary>
        /// A CollectionData supplies its stored integer flags directly, so no SharePoint audit
        /// object is fetched; for any other object, a null audit returns null rather than an
        /// all-false array.
        /// </summary>
        public static bool[] GetDefaultValues(object o)
        {
            SPAuditMaskType AuditFlags;

            CollectionData colData = o as CollectionData;
            if (colData != null)
            {
                AuditFlags = (SPAuditMaskType)colData.AuditFlags;
            }
            else
            {
                SPAudit audit = SPAccessC.GetSPAudit(o);
                if (audit == null)
                {
                    return null;
                }
                AuditFlags = audit.AuditFlags;
            }

            return GetDefaultValues(AuditFlags);
        }

        
        private static bool[] GetDefaultValues(SPAuditMaskType AuditFlags)
        {
            bool[] CheckedCheckboxes = new bool[AuditMasks.Length];

            // With no flags set, every entry stays false, the default for a new bool array.
            if (AuditFlags != SPAuditMaskType.None)
            {
                for (int i = 0; i < AuditMasks.Length; i++)
                {
                    // An entry is checked when any one of its bits is present, so flags holding
                    // only CheckOut still check the CheckOut|CheckIn entry.
                    CheckedCheckboxes[i] = (AuditFlags & AuditMasks[i]) != SPAuditMaskType.None;
                }
            }

            return CheckedCheckboxes;
        }

        /// <summary>
        /// Disable overrides the checkboxes. CheckedCheckboxes needs at least AuditMasks.Length
        /// entries; for example, only index 0 and index 9 true gives CheckOut|CheckIn|ChildDelete.
        /// </summary>
        public static SPAuditMaskType getAuditFlags(bool[] CheckedCheckboxes, bool Disable)
        {
            if (Disable == true)
            {
                return SPAuditMaskType.None;
            }
            SPAuditMaskType flags = SPAuditMaskType.None;
            for (int i = 0; i < AuditMasks.Length; i++)
            {
                flags |= CheckedCheckboxes[i] ? AuditMasks[i] : SPAuditMaskType.None;
            }

            return flags;
        }

        public static List<int> getAuditMaskValues()
        {
            // The order here must match AuditMasks, so that the integers line up with the boolean
            // positions.
            return new List<int> { 
                    (int)(SPAuditMaskType.CheckOut | SPAuditMaskType.CheckIn)
                    ,(int)(SPAuditMaskType.Copy | SPAuditMaskType.Move)
                    ,(int)(SPAuditMaskType.Delete | SPAuditMaskType.Undelete)
                    ,(int)SPAuditMaskType.Update
                    ,(int)(SPAuditMaskType.ProfileChange | SPAuditMaskType.SchemaChange)
                    ,(int)SPAuditMaskType.SecurityChange
                    ,(int)SPAuditMaskType.Search
                    ,(int)SPAuditMaskType.View
                    ,(int)SPAuditMaskType.Workflow
                    ,(int)SPAuditMaskType.ChildDelete
                };
        }
        public static void SetAuditFlags(CollectionData data, bool[] CheckedCheckboxes, bool Disable)
        {
            data.AuditFlags = (int)getAuditFlags(CheckedCheckboxes, Disable);
        }

        public static void SetAuditFlags(CollectionData data, string SettingName, bool isOR)
        {
            // Enum.Parse takes an enum member name and throws for a name it does not recognise.
            SPAuditMaskType Setting = (SPAuditMaskType)Enum.Parse(typeof(SPAuditMaskType), SettingName);
            // When isOR is true, the setting is added to the existing bits; when it is false, the
            // setting replaces all stored flags.
            if (isOR)
            {
                data.AuditFlags = data.AuditFlags | (int)Setting;
            }
            else
            {
                data.AuditFlags = (int)Setting; 
            }
        }

        public static bool IsArchiveSchemaUptodate()
        {
            return AuditLogOperation.IsArchiveSchemaUptodate();
        }
    }
}
