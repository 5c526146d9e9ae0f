namespace Belvovan.CommonCore {
    using System;
    
    
    public partial class xcAdminResources {
        
        /// <summary>
        ///   Looks up a localized string similar to You have selected an Item Role Definition set that denies an add, thereby violating governance.  Please select a new Item Permission.
        /// </summary>
        public static string TaskTypeControlRoleDefinitionAddingViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlRoleDefinitionAddingViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete the role definition set assigned to users or groups.
        /// </summary>
        public static string TaskTypeControlRoleDefinitionDeleting {
            get {
                return ResourceManager.GetString("TaskTypeControlRoleDefinitionDeleting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete the role definition set assigned to users or groups, thereby violating governance.
        /// </summary>
        public static string TaskTypeControlRoleDefinitionDeletingViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlRoleDefinitionDeletingViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete some or all permissions on the role definition set assigned to users or groups.
        /// </summary>
        public static string TaskTypeControlRoleDefinitionUpdating {
            get {
                return ResourceManager.GetString("TaskTypeControlRoleDefinitionUpdating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete some or all permissions on the role definition set assigned to users or groups, thereby violating governance.
        /// </summary>
        public static string TaskTypeControlRoleDefinitionUpdatingViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlRoleDefinitionUpdatingViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to change the Max Storage Size for some site collections.
        /// </summary>
        public static string TaskTypeControlSiteQuota {
            get {
                return ResourceManager.GetString("TaskTypeControlSiteQuota", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to change the Max Storage Size for some site collections, thereby violating governance.
        /// </summary>
        public static string TaskTypeControlSiteQuotaViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlSiteQuotaViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites, thereby exceeding the policy imposed limit.
        /// </summary>
        public static string TaskTypeControlSubsiteCreation {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites in a certain depth,.
        /// </summary>
        public static string TaskTypeControlSubsiteCreationInCertainDepth {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreationInCertainDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites in a certain depth, thereby violating governance.
        /// </summary>
        public static string TaskTypeControlSubsiteCreationInCertainDepthViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreationInCertainDepthViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites in chosen templates.
        /// </summary>
        public static string TaskTypeControlSubsiteCreationInSelectedTemplate {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreationInSelectedTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites in chosen templates,.
        /// </summary>
        public static string TaskTypeControlSubsiteCreationInSelectedTemplateViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreationInSelectedTemplateViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to create some subsites, thereby exceeding the policy imposed limit.
        /// </summary>
        public static string TaskTypeControlSubsiteCreationViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteCreationViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete some subsites,.
        /// </summary>
        public static string TaskTypeControlSubsiteDeletion {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteDeletion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete some subsites, thereby violating governance.
        /// </summary>
        public static string TaskTypeControlSubsiteDeletionViolation {
            get {
                return ResourceManager.GetString("TaskTypeControlSubsiteDeletionViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy List.
        /// </summary>
        public static string TaskTypeCopyList {
            get {
                return ResourceManager.GetString("TaskTypeCopyList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy List Item.
        /// </summary>
        public static string TaskTypeCopyListItem {
            get {
                return ResourceManager.GetString("TaskTypeCopyListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Site.
        /// </summary>
        public static string TaskTypeCopySite {
            get {
                return ResourceManager.GetString("TaskTypeCopySite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Governance Policy.
        /// </summary>
        public static string TaskTypeCreateGovernancePolicy {
            get {
                return ResourceManager.GetString("TaskTypeCreateGovernancePolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Governance Policy Instances.
        /// </summary>
        public static string TaskTypeCreateGovernancePolicyInstance {
            get {
                return ResourceManager.GetString("TaskTypeCreateGovernancePolicyInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database Recovery.
        /// </summary>
        public static string TaskTypeDatabaseRecovery {
            get {
                return ResourceManager.GetString("TaskTypeDatabaseRecovery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Governance Policy.
        /// </summary>
        public static string TaskTypeDeleteGovernancePolicy {
            get {
                return ResourceManager.GetString("TaskTypeDeleteGovernancePolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Governance Policy Instances.
        /// </summary>
        public static string TaskTypeDeleteGovernancePolicyInstance {
            get {
                return ResourceManager.GetString("TaskTypeDeleteGovernancePolicyInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete from Group.
        /// </summary>
        public static string TaskTypeDeleteGroup {
            get {
                return ResourceManager.GetString("TaskTypeDeleteGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Group Permissions.
        /// </summary>
        public static string TaskTypeDeleteGroupPerm {
            get {
                return ResourceManager.GetString("TaskTypeDeleteGroupPerm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ensure Permissions.
        /// </summary>
        public static string TaskTypeDeletePermissionsBackup {
            get {
                return ResourceManager.GetString("TaskTypeDeletePermissionsBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Site.
        /// </summary>
        public static string TaskTypeDeleteSite {
            get {
                return ResourceManager.GetString("TaskTypeDeleteSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Source List.
        /// </summary>
        public static string TaskTypeDeleteSourceList {
            get {
                return ResourceManager.GetString("TaskTypeDeleteSourceList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Source List Item.
        /// </summary>
        public static string TaskTypeDeleteSourceListItem {
            get {
                return ResourceManager.GetString("TaskTypeDeleteSourceListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Source Site.
        /// </summary>
        public static string TaskTypeDeleteSourceSite {
            get {
                return ResourceManager.GetString("TaskTypeDeleteSourceSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete SharePoint Alerts.
        /// </summary>
        public static string TaskTypeDeleteSPAlerts {
            get {
                return ResourceManager.GetString("TaskTypeDeleteSPAlerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete User.
        /// </summary>
        public static string TaskTypeDeleteUser {
            get {
                return ResourceManager.GetString("TaskTypeDeleteUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Written Governance.
        /// </summary>
        public static string TaskTypeDiscovery {
            get {
                return ResourceManager.GetString("TaskTypeDiscovery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate List Properties.
        /// </summary>
        public static string TaskTypeDuplicateListProperties {
            get {
                return ResourceManager.GetString("TaskTypeDuplicateListProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate Site.
        /// </summary>
        public static string TaskTypeDuplicateSite {
            get {
                return ResourceManager.GetString("TaskTypeDuplicateSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate Site Permissions.
        /// </summary>
        public static string TaskTypeDuplicateSitePermissions {
            get {
                return ResourceManager.GetString("TaskTypeDuplicateSitePermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate User.
        /// </summary>
        public static string TaskTypeDuplicateUser {
            get {
                return ResourceManager.GetString("TaskTypeDuplicateUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute XML.
        /// </summary>
        public static string TaskTypeExecuteXml {
            get {
                return ResourceManager.GetString("TaskTypeExecuteXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Farm User Count.
        /// </summary>
        public static string TaskTypeFarmUserCount {
            get {
                return ResourceManager.GetString("TaskTypeFarmUserCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deferring Permissions Inheritance Break Action.
        /// </summary>
        public static string TaskTypeManagePolicy {
            get {
                return ResourceManager.GetString("TaskTypeManagePolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Migrate User Account.
        /// </summary>
        public static string TaskTypeMigrateUser {
            get {
                return ResourceManager.GetString("TaskTypeMigrateUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Site to New Content Database.
        /// </summary>
        public static string TaskTypeMove_Site_to_New_Content_Database {
            get {
                return ResourceManager.GetString("TaskTypeMove_Site_to_New_Content_Database", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move List.
        /// </summary>
        public static string TaskTypeMoveList {
            get {
                return ResourceManager.GetString("TaskTypeMoveList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move List Item.
        /// </summary>
        public static string TaskTypeMoveListItem {
            get {
                return ResourceManager.GetString("TaskTypeMoveListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move Site.
        /// </summary>
        public static string TaskTypeMoveSite {
            get {
                return ResourceManager.GetString("TaskTypeMoveSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Break Permissions Inheritance.
        /// </summary>
        public static string TaskTypePermissionsInheritance {
            get {
                return ResourceManager.GetString("TaskTypePermissionsInheritance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Take Obscuring Action.
        /// </summary>
        public static string TaskTypePIITakeAction {
            get {
                return ResourceManager.GetString("TaskTypePIITakeAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purging Item.
        /// </summary>
        public static string TaskTypePurgeData {
            get {
                return ResourceManager.GetString("TaskTypePurgeData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore Permissions.
        /// </summary>
        public static string TaskTypeRestorePermissions {
            get {
                return ResourceManager.GetString("TaskTypeRestorePermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan Sensitive Content after a New Item is Added.
        /// </summary>
        public static string TaskTypeScanItemSensitiveContentAdded {
            get {
                return ResourceManager.GetString("TaskTypeScanItemSensitiveContentAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan Sensitive Content after an Item is Updated.
        /// </summary>
        public static string TaskTypeScanItemSensitiveContentUpdated {
            get {
                return ResourceManager.GetString("TaskTypeScanItemSensitiveContentUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Item Auditing.
        /// </summary>
        public static string TaskTypeSetAudit {
            get {
                return ResourceManager.GetString("TaskTypeSetAudit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Collection Properties.
        /// </summary>
        public static string TaskTypeSetCollection {
            get {
                return ResourceManager.GetString("TaskTypeSetCollection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Group Permissions.
        /// </summary>
        public static string TaskTypeSetGroupPerm {
            get {
                return ResourceManager.GetString("TaskTypeSetGroupPerm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set List Properties.
        /// </summary>
        public static string TaskTypeSetListProperties {
            get {
                return ResourceManager.GetString("TaskTypeSetListProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set Site Properties.
        /// </summary>
        public static string TaskTypeSetSite {
            get {
                return ResourceManager.GetString("TaskTypeSetSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set External Site Properties.
        /// </summary>
        public static string TaskTypeSetSiteProperties {
            get {
                return ResourceManager.GetString("TaskTypeSetSiteProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set SharePoint Alerts.
        /// </summary>
        public static string TaskTypeSetSPAlerts {
            get {
                return ResourceManager.GetString("TaskTypeSetSPAlerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site Collection Provisioning.
        /// </summary>
        public static string TaskTypeSiteCollectionProvisioning {
            get {
                return ResourceManager.GetString("TaskTypeSiteCollectionProvisioning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Site Features.
        /// </summary>
        public static string TaskTypeSiteFeatures {
            get {
                return ResourceManager.GetString("TaskTypeSiteFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Site Provisioning.
        /// </summary>
        public static string TaskTypeSiteProvisioning {
            get {
                return ResourceManager.GetString("TaskTypeSiteProvisioning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submit to Brabefen Connector for Office 365.
        /// </summary>
        public static string TaskTypeSubmitPII {
            get {
                return ResourceManager.GetString("TaskTypeSubmitPII", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Synchronize Group.
        /// </summary>
        public static string TaskTypeSynchronizeGroups {
            get {
                return ResourceManager.GetString("TaskTypeSynchronizeGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task Type Control Point Policies.
        /// </summary>
        public static string TaskTypeTaskTypeControlPointPolicies {
            get {
                return ResourceManager.GetString("TaskTypeTaskTypeControlPointPolicies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Governance Policy.
        /// </summary>
        public static string TaskTypeUpdateGovernancePolicy {
            get {
                return ResourceManager.GetString("TaskTypeUpdateGovernancePolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Governance Policy Instances.
        /// </summary>
        public static string TaskTypeUpdateGovernancePolicyInstance {
            get {
                return ResourceManager.GetString("TaskTypeUpdateGovernancePolicyInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Site Features.
        /// </summary>
        public static string TaskTypeWebFeatures {
            get {
                return ResourceManager.GetString("TaskTypeWebFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update External Site Features.
        /// </summary>
        public static string TaskTypeWebsiteFeatures {
            get {
                return ResourceManager.GetString("TaskTypeWebsiteFeatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UNC Network Share.
        /// </summary>
        public static string TempLocationUNC {
            get {
                return ResourceManager.GetString("TempLocationUNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporary Location.
        /// </summary>
        public static string TemporaryLocation {
            get {
                return ResourceManager.GetString("TemporaryLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A Temporary Location is required..
        /// </summary>
        public static string TemprorayLocationIsCannotBeEmpty {
            get {
                return ResourceManager.GetString("TemprorayLocationIsCannotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This term does not exist in mapping table ({0})! Do you want to update the mapping ({1})?.
        /// </summary>
        public static string TermNotRecorded {
            get {
                return ResourceManager.GetString("TermNotRecorded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This term exists in the mapping table ({0})! Do you want to update the mapping ({1})?.
        /// </summary>
        public static string TermRecorded {
            get {
                return ResourceManager.GetString("TermRecorded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Term Title is required.
        /// </summary>
        public static string TermTitleRequired {
            get {
                return ResourceManager.GetString("TermTitleRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The product key entered has expired, please contact your software provider and verify the product key validity.
        /// </summary>
        public static string TheKeyEnteredExpired {
            get {
                return ResourceManager.GetString("TheKeyEnteredExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The product key entered has been disabled, please contact your software provider and verify the product key validity.
        /// </summary>
        public static string TheKeyEnteredIsDisabled {
            get {
                return ResourceManager.GetString("TheKeyEnteredIsDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The product key entered is not valid, please re-verify the product key validity and ensure that the key is typed correctly.
        /// </summary>
        public static string TheKeyEnteredIsInvalid {
            get {
                return ResourceManager.GetString("TheKeyEnteredIsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The product key entered was not found, please re-verify that the product key has been typed correctly.
        /// </summary>
        public static string TheKeyEnteredNotFound {
            get {
                return ResourceManager.GetString("TheKeyEnteredNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There was some problem while copying the data to the clipboard. Please try again..
        /// </summary>
        public static string ThereWasSomeProblemCopyingTheDataToTheClipboardPleaseTryAgain {
            get {
                return ResourceManager.GetString("ThereWasSomeProblemCopyingTheDataToTheClipboardPleaseTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Columns of type &apos;File&apos;, &apos;Image&apos;, &apos;Picture Location&apos; and &apos;External Data&apos; are not supported and hence will not be copied..
        /// </summary>
        public static string Thiscolumnanditsvaluewillnotbecopied {
            get {
                return ResourceManager.GetString("Thiscolumnanditsvaluewillnotbecopied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time format.
        /// </summary>
        public static string TimeFormat {
            get {
                return ResourceManager.GetString("TimeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interval.
        /// </summary>
        public static string TimeIntervalValue {
            get {
                return ResourceManager.GetString("TimeIntervalValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timetolive.
        /// </summary>
        public static string TimeToLive {
            get {
                return ResourceManager.GetString("TimeToLive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Time Zone.
        /// </summary>
        public static string TimeZone {
            get {
                return ResourceManager.GetString("TimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Title.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To.
        /// </summary>
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To Group.
        /// </summary>
        public static string ToGroup {
            get {
                return ResourceManager.GetString("ToGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date and Time to Start.
        /// </summary>
        public static string ToNow {
            get {
                return ResourceManager.GetString("ToNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tools.
        /// </summary>
        public static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Getting user count. Please wait...(Number of user less than - ).
        /// </summary>
        public static string TooMany {
            get {
                return ResourceManager.GetString("TooMany", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Top _Value_ Cached Entries.
        /// </summary>
        public static string TopCached {
            get {
                return ResourceManager.GetString("TopCached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top level link bar is not added for this site.
        /// </summary>
        public static string TopLinkBarIsNotAddedForThisSite {
            get {
                return ResourceManager.GetString("TopLinkBarIsNotAddedForThisSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to has not been added to the Top link bar list of Parent Site..
        /// </summary>
        public static string TopLinkBarNotAdded {
            get {
                return ResourceManager.GetString("TopLinkBarNotAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Title: .
        /// </summary>
        public static string TopLinkBarTitle {
            get {
                return ResourceManager.GetString("TopLinkBarTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Title: {0}, URL: {1}.
        /// </summary>
        public static string TopLinkBarTitleAndURL {
            get {
                return ResourceManager.GetString("TopLinkBarTitleAndURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link &apos;{0}&apos; with URL &apos;{1}&apos; has been added to the Top link bar list of Parent Site..
        /// </summary>
        public static string TopLinkBarTitleAndURLAdded {
            get {
                return ResourceManager.GetString("TopLinkBarTitleAndURLAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link &apos;{0}&apos; with URL &apos;{1}&apos; has been removed from the top link bar list of parent site..
        /// </summary>
        public static string TopLinkBarTitleAndURLDeleted {
            get {
                return ResourceManager.GetString("TopLinkBarTitleAndURLDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top Site Collection by Storage.
        /// </summary>
        public static string TopSCBySize {
            get {
                return ResourceManager.GetString("TopSCBySize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top Site Collection by Storage (MB).
        /// </summary>
        public static string TopSCBySizeMB {
            get {
                return ResourceManager.GetString("TopSCBySizeMB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To Site.
        /// </summary>
        public static string ToSite {
            get {
                return ResourceManager.GetString("ToSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Active.
        /// </summary>
        public static string TotalActive {
            get {
                return ResourceManager.GetString("TotalActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Total: &apos; includes totals from all results, not just the filtered results shown above..
        /// </summary>
        public static string TotalsUserError {
            get {
                return ResourceManager.GetString("TotalsUserError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total: _Value_ .
        /// </summary>
        public static string TotalUserActivity {
            get {
                return ResourceManager.GetString("TotalUserActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total: _Value_ Unique Permission Settings.
        /// </summary>
        public static string TotalUserPermissions {
            get {
                return ResourceManager.GetString("TotalUserPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Treeview.
        /// </summary>
        public static string Treeview {
            get {
                return ResourceManager.GetString("Treeview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trimming Audit Log.
        /// </summary>
        public static string TrimAuditLog {
            get {
                return ResourceManager.GetString("TrimAuditLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to , .
        /// </summary>
        public static string trueorfalse {
            get {
                return ResourceManager.GetString("trueorfalse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must select at least one item..
        /// </summary>
        public static string UmustSelectatLeastOneItem {
            get {
                return ResourceManager.GetString("UmustSelectatLeastOneItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to Classify.
        /// </summary>
        public static string UnableToClassify {
            get {
                return ResourceManager.GetString("UnableToClassify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unchanged.
        /// </summary>
        public static string Unchanged {
            get {
                return ResourceManager.GetString("Unchanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completed breaking of permission inheritance..
        /// </summary>
        public static string UniquePermissionSettingsCompleted {
            get {
                return ResourceManager.GetString("UniquePermissionSettingsCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string UNKNOWN {
            get {
                return ResourceManager.GetString("UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UNLIMITED.
        /// </summary>
        public static string UNLIMITED {
            get {
                return ResourceManager.GetString("UNLIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have made changes, do you want to save changes?.
        /// </summary>
        public static string UnsavedChanges {
            get {
                return ResourceManager.GetString("UnsavedChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unselect Root Site will Cancel your Search Selection.
        /// </summary>
        public static string UnselectRootSite {
            get {
                return ResourceManager.GetString("UnselectRootSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Until.
        /// </summary>
        public static string Until {
            get {
                return ResourceManager.GetString("Until", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Archive Schema.
        /// </summary>
        public static string UpdateArchiveSchema {
            get {
                return ResourceManager.GetString("UpdateArchiveSchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Complete.
        /// </summary>
        public static string UpdateComplete {
            get {
                return ResourceManager.GetString("UpdateComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update - Delete.
        /// </summary>
        public static string UpdateDeleteLabel {
            get {
                return ResourceManager.GetString("UpdateDeleteLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Error.
        /// </summary>
        public static string UpdateError {
            get {
                return ResourceManager.GetString("UpdateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Selected.
        /// </summary>
        public static string UpdateSelected {
            get {
                return ResourceManager.GetString("UpdateSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update User Interface.
        /// </summary>
        public static string UpdateUserInterface {
            get {
                return ResourceManager.GetString("UpdateUserInterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Windows Task.
        /// </summary>
        public static string UpdateWindowsTask {
            get {
                return ResourceManager.GetString("UpdateWindowsTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating Statistics..
        /// </summary>
        public static string UPDSTATS {
            get {
                return ResourceManager.GetString("UPDSTATS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload completed.
        /// </summary>
        public static string UploadCompleted {
            get {
                return ResourceManager.GetString("UploadCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload completed, but with some warnings and/or errors,.
        /// </summary>
        public static string UploadCompletedWithSomeErrors {
            get {
                return ResourceManager.GetString("UploadCompletedWithSomeErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uploaded Solution.
        /// </summary>
        public static string UploadedSolution {
            get {
                return ResourceManager.GetString("UploadedSolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload Solution.
        /// </summary>
        public static string UploadSolution {
            get {
                return ResourceManager.GetString("UploadSolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to URL.
        /// </summary>
        public static string URL {
            get {
                return ResourceManager.GetString("URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The URL specified is invalid..
        /// </summary>
        public static string URLisnotvalid {
            get {
                return ResourceManager.GetString("URLisnotvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Largest Size Item.
        /// </summary>
        public static string UsageListItemLargestStorage {
            get {
                return ResourceManager.GetString("UsageListItemLargestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Active Item Overall.
        /// </summary>
        public static string UsageListItemLeastActive {
            get {
                return ResourceManager.GetString("UsageListItemLeastActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Active Item in the Last 30 Days.
        /// </summary>
        public static string UsageListItemLeastActive_Last30 {
            get {
                return ResourceManager.GetString("UsageListItemLeastActive_Last30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Active Item Overall.
        /// </summary>
        public static string UsageListItemMostActive {
            get {
                return ResourceManager.GetString("UsageListItemMostActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Active Item in the Last 30 Days.
        /// </summary>
        public static string UsageListItemMostActive_Last30 {
            get {
                return ResourceManager.GetString("UsageListItemMostActive_Last30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Smallest Size Item.
        /// </summary>
        public static string UsageListItemSmallestStorage {
            get {
                return ResourceManager.GetString("UsageListItemSmallestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Largest Item No.
        /// </summary>
        public static string UsageListLargestItemNo {
            get {
                return ResourceManager.GetString("UsageListLargestItemNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Largest List Type.
        /// </summary>
        public static string UsageListLargestStorage {
            get {
                return ResourceManager.GetString("UsageListLargestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Smallest Item No.
        /// </summary>
        public static string UsageListSmallestItemNo {
            get {
                return ResourceManager.GetString("UsageListSmallestItemNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Smallest List Type.
        /// </summary>
        public static string UsageListSmallestStorage {
            get {
                return ResourceManager.GetString("UsageListSmallestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Visited Page Overall.
        /// </summary>
        public static string UsagePageLeastActive {
            get {
                return ResourceManager.GetString("UsagePageLeastActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Visited Pages Overall.
        /// </summary>
        public static string UsagePageMostActive {
            get {
                return ResourceManager.GetString("UsagePageMostActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Largest Site.
        /// </summary>
        public static string UsageSiteLargestStorage {
            get {
                return ResourceManager.GetString("UsageSiteLargestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Active Site Overall.
        /// </summary>
        public static string UsageSiteLeastActive {
            get {
                return ResourceManager.GetString("UsageSiteLeastActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Active Site Overall.
        /// </summary>
        public static string UsageSiteMostActive {
            get {
                return ResourceManager.GetString("UsageSiteMostActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Smallest Site.
        /// </summary>
        public static string UsageSiteSmallestStorage {
            get {
                return ResourceManager.GetString("UsageSiteSmallestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Active Users Overall.
        /// </summary>
        public static string UsageUserLeastActive {
            get {
                return ResourceManager.GetString("UsageUserLeastActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Active Users Overall.
        /// </summary>
        public static string UsageUserMostActive {
            get {
                return ResourceManager.GetString("UsageUserMostActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Largest Item Type.
        /// </summary>
        public static string UsageWebLargestStorage {
            get {
                return ResourceManager.GetString("UsageWebLargestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Least Active Subsites Overall.
        /// </summary>
        public static string UsageWebLeastActive {
            get {
                return ResourceManager.GetString("UsageWebLeastActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Most Active Subsites Overall.
        /// </summary>
        public static string UsageWebMostActive {
            get {
                return ResourceManager.GetString("UsageWebMostActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top 10 Smallest  Item Type.
        /// </summary>
        public static string UsageWebSmallestStorage {
            get {
                return ResourceManager.GetString("UsageWebSmallestStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Used.
        /// </summary>
        public static string Used {
            get {
                return ResourceManager.GetString("Used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Previous User Interface.
        /// </summary>
        public static string UsePreviousUserInterface {
            get {
                return ResourceManager.GetString("UsePreviousUserInterface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User.
        /// </summary>
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The configured service account does not have Full Control permission on the backup location. .
        /// </summary>
        public static string UserDoesNotHaveFullControlPermissionForBackupLocation {
            get {
                return ResourceManager.GetString("UserDoesNotHaveFullControlPermissionForBackupLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The configured service account does not have Full Control permission on the temporary location. .
        /// </summary>
        public static string UserDoesNotHaveFullControlPermissionForTemporaryLocation {
            get {
                return ResourceManager.GetString("UserDoesNotHaveFullControlPermissionForTemporaryLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The User Does Not Have Valid Email.
        /// </summary>
        public static string UserHasNoValidEmail {
            get {
                return ResourceManager.GetString("UserHasNoValidEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User or group is unknown..
        /// </summary>
        public static string UserOrGroupIsUnknown {
            get {
                return ResourceManager.GetString("UserOrGroupIsUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Profile Property name is required..
        /// </summary>
        public static string UserProfilePropNameIsRequired {
            get {
                return ResourceManager.GetString("UserProfilePropNameIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Profile Property value is required..
        /// </summary>
        public static string UserProfilePropValueIsRequired {
            get {
                return ResourceManager.GetString("UserProfilePropValueIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wildcard (*) character is not allowed when running User Report..
        /// </summary>
        public static string UserReportNotAllowWildcard {
            get {
                return ResourceManager.GetString("UserReportNotAllowWildcard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users.
        /// </summary>
        public static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User is not Site Collection Administrator or is not Web Application Full Control. Granting User account with full control permission..
        /// </summary>
        public static string UserSCAdminOrWAPFC {
            get {
                return ResourceManager.GetString("UserSCAdminOrWAPFC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users:.
        /// </summary>
        public static string UsersLimit {
            get {
                return ResourceManager.GetString("UsersLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users are with email.
        /// </summary>
        public static string UsersOK {
            get {
                return ResourceManager.GetString("UsersOK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to s.
        /// </summary>
        public static string UsersS {
            get {
                return ResourceManager.GetString("UsersS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following users have no email:  .
        /// </summary>
        public static string UsersWithNoEmailSelected {
            get {
                return ResourceManager.GetString("UsersWithNoEmailSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WARNING: This user does not have the appropriate permissions to use WAP Authentication mode. .
        /// </summary>
        public static string UserWarning {
            get {
                return ResourceManager.GetString("UserWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use TopLinkBar from Parent Site.
        /// </summary>
        public static string UseTopLinkBarfromParentSite {
            get {
                return ResourceManager.GetString("UseTopLinkBarfromParentSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formula and Message.
        /// </summary>
        public static string ValidationFormulaAndMessage {
            get {
                return ResourceManager.GetString("ValidationFormulaAndMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Validation Settings.
        /// </summary>
        public static string ValidationSettings {
            get {
                return ResourceManager.GetString("ValidationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item No.
        /// </summary>
        public static string VerifyActionRequest {
            get {
                return ResourceManager.GetString("VerifyActionRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skip Busy Items Failing Verification.
        /// </summary>
        public static string VerifyChanges {
            get {
                return ResourceManager.GetString("VerifyChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify SID.
        /// </summary>
        public static string VerifySID {
            get {
                return ResourceManager.GetString("VerifySID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version History.
        /// </summary>
        public static string VersionHistory {
            get {
                return ResourceManager.GetString("VersionHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Versioning Settings.
        /// </summary>
        public static string VersioningSettings {
            get {
                return ResourceManager.GetString("VersioningSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version to Retain.
        /// </summary>
        public static string VersionToRetain {
            get {
                return ResourceManager.GetString("VersionToRetain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View.
        /// </summary>
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View CP Logs for.
        /// </summary>
        public static string ViewCPLogs {
            get {
                return ResourceManager.GetString("ViewCPLogs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Detailed Report.
        /// </summary>
        public static string ViewDetailedReport {
            get {
                return ResourceManager.GetString("ViewDetailedReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View History.
        /// </summary>
        public static string ViewHistory {
            get {
                return ResourceManager.GetString("ViewHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Report.
        /// </summary>
        public static string ViewReport {
            get {
                return ResourceManager.GetString("ViewReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visualize ASPX Pages.
        /// </summary>
        public static string VisASPX {
            get {
                return ResourceManager.GetString("VisASPX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visualize Site Contents.
        /// </summary>
        public static string VisSiteContent {
            get {
                return ResourceManager.GetString("VisSiteContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visual Upgrade.
        /// </summary>
        public static string VisualUpgrade {
            get {
                return ResourceManager.GetString("VisualUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint 2007 is not Supported for this feature..
        /// </summary>
        public static string Wap_Does_Not_Support_Experience {
            get {
                return ResourceManager.GetString("Wap_Does_Not_Support_Experience", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to grant full control permissions to the user. .
        /// </summary>
        public static string wapGrantPermissionFailed {
            get {
                return ResourceManager.GetString("wapGrantPermissionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user has been granted full control permission successfully. .
        /// </summary>
        public static string wapGrantPermissionSuccessfully {
            get {
                return ResourceManager.GetString("wapGrantPermissionSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Web Application Does Not Have Default Permission Rule Configuration.
        ///You will need to configure default web application policy and security token service (SIS) to enable WAP claims authentication support.&lt;BR&gt;
        ///&lt;BR&gt;
        ///Regarding default permission rule you could do simple manual steps:&lt;Br /&gt;
        ///&lt;Br /&gt;
        ///1) Open wac.config file and copy the following lines:
        ///&lt;BR&gt;
        ///&lt;span style=&quot;COLOR: #5f9ea0&quot;&gt;&lt;b&gt;&amp;lt;StrongNamePermission version=&quot;1&quot; SigningCertData=&quot;BQIAAACkAABSU0ExAAQAAAEAAQAhkQ3J6vNykfnthNrMgJ9oBoaIHV5wIscmBmC&quot; /&gt;
        ///&lt;BR&gt;
        ///&lt;span s [rest of string was truncated]&quot;;.
        /// </summary>
        public static string WAPMisconfigured {
            get {
                return ResourceManager.GetString("WAPMisconfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure WAP Service Account Permission .
        /// </summary>
        public static string wapServiceAccountLicenseMenuItem {
            get {
                return ResourceManager.GetString("wapServiceAccountLicenseMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This useful if the WAP authentication account doesn&apos;t have have full access to application. &lt;BR&gt; Usually this applies to user Identity applications connecting to user profile services..
        /// </summary>
        public static string wapServiceAccountLicenseToolTip {
            get {
                return ResourceManager.GetString("wapServiceAccountLicenseToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WARNINGS.
        /// </summary>
        public static string WARNINGS {
            get {
                return ResourceManager.GetString("WARNINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If you want your WCF service to listen on an address other than the default, set the &quot;WcfListeningOverridenAddress&quot; config value to that URI ! Make sure that value begins with net.tcp:// and points to a valid address where your service is listening ! If you set this field, make sure that your port matches the security information you add in the Active Directory tab of your web application settings (to do this, go to your SharePoint settings, Manage Web Applications, select your web application and click on its name, then on Authentication Providers, USERS App_Software.Belvovan.Brabefen.CoreManager.Admin.AuthenticationProvider.aspx). If you do not add the proper addresses there, your requests to this app will be denied and you will not be able to configure the url for your service..
        /// </summary>
        public static string WcfListeningOverridenAddress {
            get {
                return ResourceManager.GetString("WcfListeningOverridenAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web Application is deployed.
        /// </summary>
        public static string WebApplicationDeployed {
            get {
                return ResourceManager.GetString("WebApplicationDeployed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web Applications.
        /// </summary>
        public static string WebApplications {
            get {
                return ResourceManager.GetString("WebApplications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Webmaster.
        /// </summary>
        public static string Webmaster {
            get {
                return ResourceManager.GetString("Webmaster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weekly.
        /// </summary>
        public static string Weekly {
            get {
                return ResourceManager.GetString("Weekly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weeks.
        /// </summary>
        public static string Weeks {
            get {
                return ResourceManager.GetString("Weeks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome.
        /// </summary>
        public static string WELCOME {
            get {
                return ResourceManager.GetString("WELCOME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome,.
        /// </summary>
        public static string WELCOMEUSERMENU {
            get {
                return ResourceManager.GetString("WELCOMEUSERMENU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Flow Event Receiver.
        /// </summary>
        public static string WFELIMIT {
            get {
                return ResourceManager.GetString("WFELIMIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Flow Event Receiver Servers.
        /// </summary>
        public static string WFESERVERS {
            get {
                return ResourceManager.GetString("WFESERVERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to What does this mean.
        /// </summary>
        public static string WhatdoesThisMean {
            get {
                return ResourceManager.GetString("WhatdoesThisMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Since you&apos;ve chosen to select the whole farm as the target, the list of profiles and the list of target web applications will be overwritten. Do you want to proceed?.
        /// </summary>
        public static string WhatdoesThisMeanMsg {
            get {
                return ResourceManager.GetString("WhatdoesThisMeanMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A query on your entire farm has been selected as the target. Result will be saved in :.
        /// </summary>
        public static string WholeFarmSelectedMsg {
            get {
                return ResourceManager.GetString("WholeFarmSelectedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A query on your entire farm has been selected as the target. The result will be saved in : .
        /// </summary>
        public static string WholeFarmSelectedMsgSchedule {
            get {
                return ResourceManager.GetString("WholeFarmSelectedMsgSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wild card is not supported in domain name.
        /// </summary>
        public static string WildCardInvalidDomainName {
            get {
                return ResourceManager.GetString("WildCardInvalidDomainName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wild card user mapping with no domain source..
        /// </summary>
        public static string WildCardNoDomainSource {
            get {
                return ResourceManager.GetString("WildCardNoDomainSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wild card user mapping with no domain target..
        /// </summary>
        public static string WildCardNoDomainTarget {
            get {
                return ResourceManager.GetString("WildCardNoDomainTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wild card is not supported in user name.
        /// </summary>
        public static string WildCardNotValid {
            get {
                return ResourceManager.GetString("WildCardNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wild Card User Mapping won&apos;t work unless both source and target have the form Domain\*. Proceed?.
        /// </summary>
        public static string WildcardProceed {
            get {
                return ResourceManager.GetString("WildcardProceed", resourceCulture);
            }
        }
    }
}
