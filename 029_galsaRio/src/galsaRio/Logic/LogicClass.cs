/*
 * Declares the shared enumerations and two interfaces that the logic layer uses for hierarchy
 * levels, permissions, versioning, policy rules, report selectors and alert kinds. Enums marked
 * with DataContract and EnumMember can go through DataContractSerializer, which writes them by
 * member name. IProgressMonitor tracks the status of a task by its string ID. XMLDeserializable
 * lets a type fill itself from an XmlNode.
 */
using System.Xml;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using System.Security.Principal;
namespace galsaRio.Logic
{
    /// <summary>
    /// Values are positional from zero, so NOTSET is 0, Administrator is 10 and FOLDER is 11.
    /// Adding a member anywhere but the end shifts the stored numbers of every member after it.
    /// </summary>
    public enum SPLevel { NOTSET, FARM, SERVER, WAP, SITE, WEB, USER, GROUP, LIST, ITEM, Administrator,
        // Levels of their own, after the ones above so that those keep their values.
        FOLDER, SPFile, WEBPART, CONTENTDB, JOB, VISITOR, Permission, CONFIGURATION, ALLSITECOLLECTIONS, Alerts,
        sgpUserLevel, sgpGroupLevel, LISTITEMSITEMS, PropertySite, spLevel_ReadOnly, CLOUD, AdminCenter, SPRoot, LIBRARY, WEBAPP, SITEC }
    /// <summary>
    /// Members run from NONE = 0 to Global = 8. Each member carries EnumMember, so a member added
    /// without it could not be serialized by name.
    /// </summary>
    [DataContract]
    public enum SPHierarchyLevel { [EnumMember] NONE, [EnumMember] FARM, [EnumMember] WAP, [EnumMember] SITE, [EnumMember] WEB, [EnumMember] LIST, [EnumMember] LIB, [EnumMember] Item, [EnumMember] Global }

    public enum TypeField { UNKNOWN, METADATA, ALL, TEXT, NUMERIC, SINGLE_LINE_TEXT }

    /// <summary>
    /// The values are distinct powers of two, so they can be combined with bitwise OR, such as
    /// ModifyAll | ModifyNone = 5. No member is 0, so a default value matches no name.
    /// </summary>
    [DataContract]
    public enum ItemLevelPermissions
    {
        [EnumMember]
        ModifyAll = 1,
        [EnumMember]
        ModifyYourOwn = 2,
        [EnumMember]
        ModifyNone = 4
    }

    [DataContract]
    public enum OrphanedType
    {
        [EnumMember]
        Deleted,
        [EnumMember]
        Disabled,
        [EnumMember]
        Missing,
        [EnumMember]
        Both,
        [EnumMember]
        Orphaned
    }

    [DataContract]
    public enum VersionHistoryType
    {
        [EnumMember]
        NoVersioning,
        [EnumMember]
        MajorVersions,
        [EnumMember]
        MajorAndMinorVersions,
        [EnumMember]
        AnyVersioning
    }

    public enum WorkflowHierarchyLevel { List, List_ContentType, Web, Web_ContentType, Web_List, Subsite_Web, Subsite_List }

    /// <summary>
    /// DocLib, File and Text take 0, 1 and 2, while EmailAttachment is pinned at 4, which leaves 3
    /// unnamed.
    /// </summary>
    public enum PIIAttachmentType { DocLib, File, Text, EmailAttachment = 4 }

    /// <summary>
    ///  Policy Enums
    /// </summary>
    public enum PolicyRules
    {
        /// <summary>
        /// Numbering starts at 1, so 0 means no rule and the following members count up:
        /// InhibitCreatingSubsiteForTemplate is 2 and InhibitCreatingSubsiteForDepth is 3.
        /// </summary>
        InhibitCreatingSubsite = 1, InhibitCreatingSubsiteForTemplate, InhibitCreatingSubsiteForDepth,
        InhibitDeletingSubsites, InhibitSiteQuota,
        InhibitDeletingItem, InhibitCustomContentInsertion,
        InhibitListCreation, InhibitListDeletion, InhibitItemUploadLimit,
        InhibitRoleAssignmentAdding, InhibitRoleAssignmentDeleting,
        InhibitRoleDefinitionAdding, InhibitRoleDefinitionDeleting, InhibitRoleDefinitionUpdating,
        InhibitGroupAdding, InhibitGroupDeleting, InhibitGroupUpdating,
        InhibitGroupUserAdding, InhibitGroupUserDeleting,
        InhibitInheritanceBreaking, InhibitInheritanceResetting, ScanItemSensitiveContentAdded, ScanItemSensitiveContentUpdated, InhibitItemUploadByFileType,
        CommentNeeded, DeleteProtection, ModerationNeeded, VersioningNeeded,
        CheckInRequired, CheckOutRequired, ExternalSharingAllowed,
        Expire_On_Last_Access, Expire_On_Last_Modify, Expire_After_Last_Access, Expire_After_Last_Modify,
        Expire_On_Specific_Date, Expire_After_fixed_Days_Of_Upload, Expire_After_fixed_Days_Of_Created, Expire_Migrate_And_Close
    };
    public enum PolicyUserTypes { RestrictAll = 1, User = 2, PermissionLevels=3, GroupPicker=4, ADGroup=5, SPGroup=6, Claim=7 } 



    /// <summary>
    /// Every call is keyed by the same taskID string. GetStatus returns the status text and reports
    /// through the ref argument whether that status was set as final.
    /// </summary>
    public interface IProgressMonitor
    {
        bool SetStatus(string taskID, object message);
        bool SetFinalStatus(string taskID, object message);
        string GetStatus(string taskID, ref bool isFinal);
        bool CheckCancel(string taskID);
        void Cancel(string taskID);

        void RemoveStatus(string taskID);

    }

    /// <summary>
    /// Only four distinct values exist, List 0 to User 3, and every alias shares one of them.
    /// Enum.Parse("Document") yields Page (2), and ToString on a value with aliases may return any
    /// of the names that share it.
    /// </summary>
    public enum ListReportSelector { List, ListItem, Page, User,
        // The names the reports and operations use for the same four selectors.
        Lists = List, Data = List, AllItems = List, LIST_USAGE = List, SIZEXLISTSORTER = List,
        ListItems = ListItem, Item = ListItem, MostVisitsToPages = ListItem, ESSENTIAL_METADATA_STORAGE = ListItem, QTYXLISTSORTER = ListItem,
        Pages = Page, Document = Page, MostVisitedPages = Page, ADVANCED_METADATA_STORAGE = Page, SIZEXITEMSORTER = Page,
        Users = User, MostFrequentVisitors = User, OutdatedDocuments = User, INACTIVE_USERS = User, SIZEXITEMVERSORTER = User }
    /// <summary>
    /// An implementer reads its own state from the given node.
    /// </summary>
    public interface XMLDeserializable
    {
        void DeserializeFromXML(XmlNode doc);
    }

    /// <summary>
    /// Numbering starts at SiteAdd = 1, then SiteDelete is 2 and Audit is 3, so 0 names no alert
    /// type.
    /// </summary>
    public enum xcAlertType
    {
        SiteAdd = 1, SiteDelete, Audit, InhBroken, InhRestored, NewPermLevel, 
        PermLevelDelete, PermLevelChg, UpdatePerm, GroupAdd, GroupDelete, 
        MemberAdd, MemberDelete, CheckOut, CheckIn, View, ChildDelete,
        Delete, Update, ProfileChange, SchemaChange, Undelete, Workflow, Move, Search,
        ChildMove, FileFragmentWrite, SecRoleDefBreakInherit, EventsDeleted, Custom, Copy,
        AddContent, UserPermModifications,
        AdminDelete, Auditable, CheckoutDiscard, CheckoutOverride, CheckoutOverrideDiscard, Close,
        ContentBecameMinor, STSContentBecameMajor, STSVideoPortalPublish, ListUpdatesAlert, TaskAddedAlert,
        UnknownChangeType, MoveCopy, Ownership, PermissionSP2010, PermissionWSS3, PropertyChange,
        RoleAssignment, RoleDefinition, WorkflowInstance, WorkflowTask, WorkflowTemplate
    }
}
