namespace Belvovan.CommonCore {
    using System;
    
    
    public partial class xcAdminResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal xcAdminResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvovan.CommonCore.xcAdminResources", typeof(xcAdminResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Please select groups for security duplication.
        /// </summary>
        public static string ChooseGroupsAlert {
            get {
                return ResourceManager.GetString("ChooseGroupsAlert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chosen category.
        /// </summary>
        public static string ChosenCategory {
            get {
                return ResourceManager.GetString("ChosenCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chosen type.
        /// </summary>
        public static string ChosenType {
            get {
                return ResourceManager.GetString("ChosenType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear.
        /// </summary>
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cleared.
        /// </summary>
        public static string Cleared {
            get {
                return ResourceManager.GetString("Cleared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove permissions to this SharePoint object before applying the new policy?.
        /// </summary>
        public static string ClearExistingPerm {
            get {
                return ResourceManager.GetString("ClearExistingPerm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please click Add to add a URL to the list..
        /// </summary>
        public static string ClickAdd {
            get {
                return ResourceManager.GetString("ClickAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please click search to get the details.
        /// </summary>
        public static string ClickSearch {
            get {
                return ResourceManager.GetString("ClickSearch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CLOSED.
        /// </summary>
        public static string CLOSED {
            get {
                return ResourceManager.GetString("CLOSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close this window without taking any action..
        /// </summary>
        public static string CloselToolTip {
            get {
                return ResourceManager.GetString("CloselToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Manager Reports.
        /// </summary>
        public static string CMReports {
            get {
                return ResourceManager.GetString("CMReports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column can not be empty.
        /// </summary>
        public static string ColumnCannotBeEmpty {
            get {
                return ResourceManager.GetString("ColumnCannotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column Default Values.
        /// </summary>
        public static string ColumnDefaultValues {
            get {
                return ResourceManager.GetString("ColumnDefaultValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column Default Value Settings.
        /// </summary>
        public static string ColumnDefualtValueSettings {
            get {
                return ResourceManager.GetString("ColumnDefualtValueSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column Mapping.
        /// </summary>
        public static string ColumnMapping {
            get {
                return ResourceManager.GetString("ColumnMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column name is not valid. It cannot contain leading or trailing spaces, or any of the following characters: ~##*|:&lt;&gt;?/\{}&amp;;
        /// </summary>
        public static string ColumnNameNotValid {
            get {
                return ResourceManager.GetString("ColumnNameNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COMMENTS.
        /// </summary>
        public static string COMMENTS {
            get {
                return ResourceManager.GetString("COMMENTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compatibility View.
        /// </summary>
        public static string CompatibilityViewRibbon {
            get {
                return ResourceManager.GetString("CompatibilityViewRibbon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete.
        /// </summary>
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Actions.
        /// </summary>
        public static string ComplianceActionsTitle {
            get {
                return ResourceManager.GetString("ComplianceActionsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To use CM, you must be an administrator of: {0}.
        /// </summary>
        public static string ComplianceAdminErrorMsg {
            get {
                return ResourceManager.GetString("ComplianceAdminErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Manager Notification.
        /// </summary>
        public static string ComplianceAlertEmailSubject {
            get {
                return ResourceManager.GetString("ComplianceAlertEmailSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Manager Profile Manager.
        /// </summary>
        public static string ComplianceProfileManagerResource {
            get {
                return ResourceManager.GetString("ComplianceProfileManagerResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To use Compliance Manager quarantine, you must be an administrator of: {0}.
        /// </summary>
        public static string ComplianceQuarantineAdminErrorMsg {
            get {
                return ResourceManager.GetString("ComplianceQuarantineAdminErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Action Summary.
        /// </summary>
        public static string ComplianceSummary {
            get {
                return ResourceManager.GetString("ComplianceSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Manager Terms Manager.
        /// </summary>
        public static string ComplianceTermsManagerResource {
            get {
                return ResourceManager.GetString("ComplianceTermsManagerResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compress.
        /// </summary>
        public static string Compress {
            get {
                return ResourceManager.GetString("Compress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure Policy Rules.
        /// </summary>
        public static string ConfiguredPolicyRules {
            get {
                return ResourceManager.GetString("ConfiguredPolicyRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Click here&gt; Configure SCS.
        /// </summary>
        public static string ConfigureSCSLabel {
            get {
                return ResourceManager.GetString("ConfigureSCSLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure Web Application.
        /// </summary>
        public static string ConfigureWebApplication {
            get {
                return ResourceManager.GetString("ConfigureWebApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the selected item?.
        /// </summary>
        public static string ConfirmDelete {
            get {
                return ResourceManager.GetString("ConfirmDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint farm Security Policy duplication and SharePoint farm Security SharePoint farm duplication can not be done at the same time. Are you sure you want to update SharePoint farm security SharePoint farm?.
        /// </summary>
        public static string ConfirmFarmSecurityDuplication {
            get {
                return ResourceManager.GetString("ConfirmFarmSecurityDuplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please confirm  to delete  selected backups(s).
        /// </summary>
        public static string ConfirmMassBackupDeletion {
            get {
                return ResourceManager.GetString("ConfirmMassBackupDeletion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to proceed with the action?.
        /// </summary>
        public static string ConfirmProceedWithAction {
            get {
                return ResourceManager.GetString("ConfirmProceedWithAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to proceed with the action?&lt;br/&gt;&lt;span style=&quot;font-size:10pt&quot;&gt;&lt;b&gt;NOTE:&lt;/b&gt; Please note that the new security settings will be applied on the root site and also all the child sites&lt;/span&gt;.
        /// </summary>
        public static string ConfirmProceedWithActionAddOn {
            get {
                return ResourceManager.GetString("ConfirmProceedWithActionAddOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to proceed with the action?.
        /// </summary>
        public static string ConfirmProceedWithGetPermissionsAction {
            get {
                return ResourceManager.GetString("ConfirmProceedWithGetPermissionsAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Re-classifying may produce incorrect results.  Proceed anyway?.
        /// </summary>
        public static string ConfirmReclassify {
            get {
                return ResourceManager.GetString("ConfirmReclassify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Approval.
        /// </summary>
        public static string ContentApproval {
            get {
                return ResourceManager.GetString("ContentApproval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Approval List Properties.
        /// </summary>
        public static string ContentApprovalListProperties {
            get {
                return ResourceManager.GetString("ContentApprovalListProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content approval is not turned ON for the following list(s) and please check support to enable manually. &lt;b&gt;List name(s)&lt;/b&gt;.
        /// </summary>
        public static string ContentApprovalWarning {
            get {
                return ResourceManager.GetString("ContentApprovalWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Database Size (GB).
        /// </summary>
        public static string ContentDataBaseSizeGB {
            get {
                return ResourceManager.GetString("ContentDataBaseSizeGB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Security Policy duplication procedure is not available because policy name cannot be fetched. Please check if the Web service is up and running!.
        /// </summary>
        public static string ContentSecurityPolicyError {
            get {
                return ResourceManager.GetString("ContentSecurityPolicyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Type.
        /// </summary>
        public static string ContentType {
            get {
                return ResourceManager.GetString("ContentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Types.
        /// </summary>
        public static string ContentTypes {
            get {
                return ResourceManager.GetString("ContentTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content Type Settings.
        /// </summary>
        public static string ContentTypeSettings {
            get {
                return ResourceManager.GetString("ContentTypeSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string CONTEXTMENUSOFF {
            get {
                return ResourceManager.GetString("CONTEXTMENUSOFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On.
        /// </summary>
        public static string CONTEXTMENUSON {
            get {
                return ResourceManager.GetString("CONTEXTMENUSON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contribute.
        /// </summary>
        public static string Contribute {
            get {
                return ResourceManager.GetString("Contribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control Compliance Profiles.
        /// </summary>
        public static string ControlComplianceProfiles {
            get {
                return ResourceManager.GetString("ControlComplianceProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compliance Profiles.
        /// </summary>
        public static string ControlPointComplianceGroup {
            get {
                return ResourceManager.GetString("ControlPointComplianceGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control Point Information.
        /// </summary>
        public static string ControlPointInformation {
            get {
                return ResourceManager.GetString("ControlPointInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quarantined Files.
        /// </summary>
        public static string ControlPointQuarantineGroup {
            get {
                return ResourceManager.GetString("ControlPointQuarantineGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Convert Granular Permissions.
        /// </summary>
        public static string ConvertGP {
            get {
                return ResourceManager.GetString("ConvertGP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy List.
        /// </summary>
        public static string CopyList {
            get {
                return ResourceManager.GetString("CopyList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy List Items.
        /// </summary>
        public static string CopyListItems {
            get {
                return ResourceManager.GetString("CopyListItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are viewing this page for Copy/Move the Selected List. Copy List Items.
        /// </summary>
        public static string CopyListItemsRequest {
            get {
                return ResourceManager.GetString("CopyListItemsRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are viewing this page for Copy/Move the Selected List. Copy List.
        /// </summary>
        public static string CopyListRequest {
            get {
                return ResourceManager.GetString("CopyListRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy/Move.
        /// </summary>
        public static string CopyMove {
            get {
                return ResourceManager.GetString("CopyMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy of.
        /// </summary>
        public static string CopyOf {
            get {
                return ResourceManager.GetString("CopyOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copyright © {0}.
        /// </summary>
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Item Level Settings(List).
        /// </summary>
        public static string CopySecuritySettingforSelectedList {
            get {
                return ResourceManager.GetString("CopySecuritySettingforSelectedList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Item Level Settings(List Item).
        /// </summary>
        public static string CopySecuritySettingsforSelectedListItem {
            get {
                return ResourceManager.GetString("CopySecuritySettingsforSelectedListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Site.
        /// </summary>
        public static string CopySite {
            get {
                return ResourceManager.GetString("CopySite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are viewing this page for Copy/Move the Selected Site.  Copy Site.
        /// </summary>
        public static string CopySiteRequest {
            get {
                return ResourceManager.GetString("CopySiteRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy Under....
        /// </summary>
        public static string CopyUnder {
            get {
                return ResourceManager.GetString("CopyUnder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy User.
        /// </summary>
        public static string CopyUser {
            get {
                return ResourceManager.GetString("CopyUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To use Copy User, you must be a Farm Administrator or a Site Collection Administrator.
        /// </summary>
        public static string CopyUserDescr {
            get {
                return ResourceManager.GetString("CopyUserDescr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;span style=&quot;color:Gray&quot;&gt;Could Not Resolve.
        /// </summary>
        public static string CouldNotResolve {
            get {
                return ResourceManager.GetString("CouldNotResolve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to COUNT USER EXPIRED.
        /// </summary>
        public static string CountUserExpired {
            get {
                return ResourceManager.GetString("CountUserExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control Point Compliance Manager Configuration.
        /// </summary>
        public static string CPConfigManager {
            get {
                return ResourceManager.GetString("CPConfigManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration For Personally Identifiable Information.
        /// </summary>
        public static string cpRegistrationPII_TITLE {
            get {
                return ResourceManager.GetString("cpRegistrationPII_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following list(s) has unprocessed UWS job(s), and are not resubmited ; [List name(s) :].
        /// </summary>
        public static string CrawlingJobsNotResubmitedMsg {
            get {
                return ResourceManager.GetString("CrawlingJobsNotResubmitedMsg", resourceCulture);
            }
        }
        
        public static string created {
            get {
                return ResourceManager.GetString("created", resourceCulture);
            }
        }
        
        public static string CreatedDate {
            get {
                return ResourceManager.GetString("CreatedDate", resourceCulture);
            }
        }
        
        public static string CreateManagedMetadata {
            get {
                return ResourceManager.GetString("CreateManagedMetadata", resourceCulture);
            }
        }
        
        public static string CreateXML {
            get {
                return ResourceManager.GetString("CreateXML", resourceCulture);
            }
        }
        
        public static string CreateXmlForSiteURLs {
            get {
                return ResourceManager.GetString("CreateXmlForSiteURLs", resourceCulture);
            }
        }
        
        public static string CreatingmovingsitecollectionrequiresFarmAdministratorgroup {
            get {
                return ResourceManager.GetString("CreatingmovingsitecollectionrequiresFarmAdministratorgroup", resourceCulture);
            }
        }
        
        public static string CSC {
            get {
                return ResourceManager.GetString("CSC", resourceCulture);
            }
        }
        
        public static string CSC_Certain_Depth {
            get {
                return ResourceManager.GetString("CSC_Certain_Depth", resourceCulture);
            }
        }
        
        public static string CSC_CustomInsertion {
            get {
                return ResourceManager.GetString("CSC_CustomInsertion", resourceCulture);
            }
        }
        
        public static string CSC_Delete {
            get {
                return ResourceManager.GetString("CSC_Delete", resourceCulture);
            }
        }
        
        public static string CSC_DeleteItem {
            get {
                return ResourceManager.GetString("CSC_DeleteItem", resourceCulture);
            }
        }
        
        public static string CSC_DocumentUploadLimit {
            get {
                return ResourceManager.GetString("CSC_DocumentUploadLimit", resourceCulture);
            }
        }
        
        public static string CSC_DocumentUploadType {
            get {
                return ResourceManager.GetString("CSC_DocumentUploadType", resourceCulture);
            }
        }
        
        public static string CSC_GroupAdding {
            get {
                return ResourceManager.GetString("CSC_GroupAdding", resourceCulture);
            }
        }
        
        public static string CSC_GroupDeleting {
            get {
                return ResourceManager.GetString("CSC_GroupDeleting", resourceCulture);
            }
        }
        
        public static string CSC_GroupUpdating {
            get {
                return ResourceManager.GetString("CSC_GroupUpdating", resourceCulture);
            }
        }
        
        public static string CSC_GroupUserAdding {
            get {
                return ResourceManager.GetString("CSC_GroupUserAdding", resourceCulture);
            }
        }
        
        public static string CSC_GroupUserDeleting {
            get {
                return ResourceManager.GetString("CSC_GroupUserDeleting", resourceCulture);
            }
        }
        
        public static string CSC_InheritanceBreaking {
            get {
                return ResourceManager.GetString("CSC_InheritanceBreaking", resourceCulture);
            }
        }
        
        public static string CSC_InheritanceResetting {
            get {
                return ResourceManager.GetString("CSC_InheritanceResetting", resourceCulture);
            }
        }
        
        public static string CSC_ListCreation {
            get {
                return ResourceManager.GetString("CSC_ListCreation", resourceCulture);
            }
        }
        
        public static string CSC_ListDeletion {
            get {
                return ResourceManager.GetString("CSC_ListDeletion", resourceCulture);
            }
        }
        
        public static string CSC_RoleAssignmentAdding {
            get {
                return ResourceManager.GetString("CSC_RoleAssignmentAdding", resourceCulture);
            }
        }
        
        public static string CSC_RoleAssignmentDeletion {
            get {
                return ResourceManager.GetString("CSC_RoleAssignmentDeletion", resourceCulture);
            }
        }
        
        public static string CSC_RoleDefinitionAdding {
            get {
                return ResourceManager.GetString("CSC_RoleDefinitionAdding", resourceCulture);
            }
        }
        
        public static string CSC_RoleDefinitionDeleting {
            get {
                return ResourceManager.GetString("CSC_RoleDefinitionDeleting", resourceCulture);
            }
        }
        
        public static string CSC_RoleDefinitionUpdating {
            get {
                return ResourceManager.GetString("CSC_RoleDefinitionUpdating", resourceCulture);
            }
        }
        
        public static string CSC_Selected_Template {
            get {
                return ResourceManager.GetString("CSC_Selected_Template", resourceCulture);
            }
        }
        
        public static string CSC_SiteQuota {
            get {
                return ResourceManager.GetString("CSC_SiteQuota", resourceCulture);
            }
        }
        
        public static string Cumulative {
            get {
                return ResourceManager.GetString("Cumulative", resourceCulture);
            }
        }
        
        public static string CurrentContentDB {
            get {
                return ResourceManager.GetString("CurrentContentDB", resourceCulture);
            }
        }
        
        public static string CurrentNOMF {
            get {
                return ResourceManager.GetString("CurrentNOMF", resourceCulture);
            }
        }
        
        public static string CurrentVersion {
            get {
                return ResourceManager.GetString("CurrentVersion", resourceCulture);
            }
        }
        
        public static string CustomerPortalLogin {
            get {
                return ResourceManager.GetString("CustomerPortalLogin", resourceCulture);
            }
        }
        
        public static string CustomPermProcessed {
            get {
                return ResourceManager.GetString("CustomPermProcessed", resourceCulture);
            }
        }
        
        public static string CustomProperties {
            get {
                return ResourceManager.GetString("CustomProperties", resourceCulture);
            }
        }
        
        public static string CustomSendDestination {
            get {
                return ResourceManager.GetString("CustomSendDestination", resourceCulture);
            }
        }
        
        public static string CustomSendSettings {
            get {
                return ResourceManager.GetString("CustomSendSettings", resourceCulture);
            }
        }
        
        public static string Daily {
            get {
                return ResourceManager.GetString("Daily", resourceCulture);
            }
        }
        
        public static string DashboardResources {
            get {
                return ResourceManager.GetString("DashboardResources", resourceCulture);
            }
        }
        
        public static string DatabaseRecovery {
            get {
                return ResourceManager.GetString("DatabaseRecovery", resourceCulture);
            }
        }
        
        public static string DataNotAvailable {
            get {
                return ResourceManager.GetString("DataNotAvailable", resourceCulture);
            }
        }
        
        public static string DataSaved {
            get {
                return ResourceManager.GetString("DataSaved", resourceCulture);
            }
        }
        
        public static string DatasheetEdit {
            get {
                return ResourceManager.GetString("DatasheetEdit", resourceCulture);
            }
        }
        
        public static string DatasheetEditing {
            get {
                return ResourceManager.GetString("DatasheetEditing", resourceCulture);
            }
        }
        
        public static string DATEINVALID {
            get {
                return ResourceManager.GetString("DATEINVALID", resourceCulture);
            }
        }
        
        public static string DatePastOrPresent {
            get {
                return ResourceManager.GetString("DatePastOrPresent", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string daysaftersuccessfulcopy {
            get {
                return ResourceManager.GetString("daysaftersuccessfulcopy", resourceCulture);
            }
        }
        
        public static string DaysToRetain {
            get {
                return ResourceManager.GetString("DaysToRetain", resourceCulture);
            }
        }
        
        public static string Deactivated {
            get {
                return ResourceManager.GetString("Deactivated", resourceCulture);
            }
        }
        
        public static string DefaultTermRequired {
            get {
                return ResourceManager.GetString("DefaultTermRequired", resourceCulture);
            }
        }
        
        public static string Defined {
            get {
                return ResourceManager.GetString("Defined", resourceCulture);
            }
        }
        
        public static string DefinedNotInUse {
            get {
                return ResourceManager.GetString("DefinedNotInUse", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteBackup {
            get {
                return ResourceManager.GetString("DeleteBackup", resourceCulture);
            }
        }
        
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        public static string DeletedMessage {
            get {
                return ResourceManager.GetString("DeletedMessage", resourceCulture);
            }
        }
        
        public static string DeletedOrMoved {
            get {
                return ResourceManager.GetString("DeletedOrMoved", resourceCulture);
            }
        }
        
        public static string DeletedOrphan {
            get {
                return ResourceManager.GetString("DeletedOrphan", resourceCulture);
            }
        }
        
        public static string DeleteErrorLinkedStToProfile {
            get {
                return ResourceManager.GetString("DeleteErrorLinkedStToProfile", resourceCulture);
            }
        }
        
        public static string DeleteFarm {
            get {
                return ResourceManager.GetString("DeleteFarm", resourceCulture);
            }
        }
        
        public static string DeleteFarmWarning {
            get {
                return ResourceManager.GetString("DeleteFarmWarning", resourceCulture);
            }
        }
        
        public static string DeleteFarmWithData {
            get {
                return ResourceManager.GetString("DeleteFarmWithData", resourceCulture);
            }
        }
        
        public static string DeleteGroup {
            get {
                return ResourceManager.GetString("DeleteGroup", resourceCulture);
            }
        }
        
        public static string DeleteGroupPerm {
            get {
                return ResourceManager.GetString("DeleteGroupPerm", resourceCulture);
            }
        }
        
        public static string DeleteLinkintheTopLinkBar {
            get {
                return ResourceManager.GetString("DeleteLinkintheTopLinkBar", resourceCulture);
            }
        }
        
        public static string DeleteList {
            get {
                return ResourceManager.GetString("DeleteList", resourceCulture);
            }
        }
        
        public static string DeletePolicies {
            get {
                return ResourceManager.GetString("DeletePolicies", resourceCulture);
            }
        }
        
        public static string DeleteProfileConfirmationMessage {
            get {
                return ResourceManager.GetString("DeleteProfileConfirmationMessage", resourceCulture);
            }
        }
        
        public static string DeleteRule {
            get {
                return ResourceManager.GetString("DeleteRule", resourceCulture);
            }
        }
        
        public static string DeleteRuleConfirm {
            get {
                return ResourceManager.GetString("DeleteRuleConfirm", resourceCulture);
            }
        }
        
        public static string DeleteScopes {
            get {
                return ResourceManager.GetString("DeleteScopes", resourceCulture);
            }
        }
        
        public static string DeleteSearchTermConfirmationMessage {
            get {
                return ResourceManager.GetString("DeleteSearchTermConfirmationMessage", resourceCulture);
            }
        }
        
        public static string DeleteSelected {
            get {
                return ResourceManager.GetString("DeleteSelected", resourceCulture);
            }
        }
        
        public static string DeleteSite {
            get {
                return ResourceManager.GetString("DeleteSite", resourceCulture);
            }
        }
        
        public static string DeleteSource {
            get {
                return ResourceManager.GetString("DeleteSource", resourceCulture);
            }
        }
        
        public static string DeleteSourceSettings {
            get {
                return ResourceManager.GetString("DeleteSourceSettings", resourceCulture);
            }
        }
        
        public static string DeleteTopLinkBarMsg {
            get {
                return ResourceManager.GetString("DeleteTopLinkBarMsg", resourceCulture);
            }
        }
        
        public static string DeleteUser {
            get {
                return ResourceManager.GetString("DeleteUser", resourceCulture);
            }
        }
        
        public static string Deployed {
            get {
                return ResourceManager.GetString("Deployed", resourceCulture);
            }
        }
        
        public static string DescendingOrder {
            get {
                return ResourceManager.GetString("DescendingOrder", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string Design {
            get {
                return ResourceManager.GetString("Design", resourceCulture);
            }
        }
        
        public static string Destdbisnotavailableorfull {
            get {
                return ResourceManager.GetString("Destdbisnotavailableorfull", resourceCulture);
            }
        }
        
        public static string Destination {
            get {
                return ResourceManager.GetString("Destination", resourceCulture);
            }
        }
        
        public static string DestinationColumns {
            get {
                return ResourceManager.GetString("DestinationColumns", resourceCulture);
            }
        }
        
        public static string DestinationContentDatabase {
            get {
                return ResourceManager.GetString("DestinationContentDatabase", resourceCulture);
            }
        }
        
        public static string DestinationContentDatabaseSelection {
            get {
                return ResourceManager.GetString("DestinationContentDatabaseSelection", resourceCulture);
            }
        }
        
        public static string DestinationListIsDeleted {
            get {
                return ResourceManager.GetString("DestinationListIsDeleted", resourceCulture);
            }
        }
        
        public static string DestinationListIsRenamed {
            get {
                return ResourceManager.GetString("DestinationListIsRenamed", resourceCulture);
            }
        }
        
        public static string DestinationLocation {
            get {
                return ResourceManager.GetString("DestinationLocation", resourceCulture);
            }
        }
        
        public static string DestinationSelectionPage {
            get {
                return ResourceManager.GetString("DestinationSelectionPage", resourceCulture);
            }
        }
        
        public static string DestinationSettings {
            get {
                return ResourceManager.GetString("DestinationSettings", resourceCulture);
            }
        }
        
        public static string DestinationSiteURL {
            get {
                return ResourceManager.GetString("DestinationSiteURL", resourceCulture);
            }
        }
        
        public static string DestinationURL {
            get {
                return ResourceManager.GetString("DestinationURL", resourceCulture);
            }
        }
        
        public static string DestinationUser {
            get {
                return ResourceManager.GetString("DestinationUser", resourceCulture);
            }
        }
        
        public static string DetailedActionsTakenAnalysis {
            get {
                return ResourceManager.GetString("DetailedActionsTakenAnalysis", resourceCulture);
            }
        }
        
        public static string DetailedClassification {
            get {
                return ResourceManager.GetString("DetailedClassification", resourceCulture);
            }
        }
        
        public static string DiplicateUser {
            get {
                return ResourceManager.GetString("DiplicateUser", resourceCulture);
            }
        }
        
        public static string DirectPermFound {
            get {
                return ResourceManager.GetString("DirectPermFound", resourceCulture);
            }
        }
        
        public static string DISABLED {
            get {
                return ResourceManager.GetString("DISABLED", resourceCulture);
            }
        }
        
        public static string Disabled2 {
            get {
                return ResourceManager.GetString("Disabled2", resourceCulture);
            }
        }
        
        public static string DisabledOrphan {
            get {
                return ResourceManager.GetString("DisabledOrphan", resourceCulture);
            }
        }
        
        public static string DisableInheritAudit {
            get {
                return ResourceManager.GetString("DisableInheritAudit", resourceCulture);
            }
        }
        
        public static string DISCERR {
            get {
                return ResourceManager.GetString("DISCERR", resourceCulture);
            }
        }
        
        public static string DiscoveryServiceName {
            get {
                return ResourceManager.GetString("DiscoveryServiceName", resourceCulture);
            }
        }
        
        public static string DiscoveryWarning {
            get {
                return ResourceManager.GetString("DiscoveryWarning", resourceCulture);
            }
        }
        
        public static string DiscriptionRequired {
            get {
                return ResourceManager.GetString("DiscriptionRequired", resourceCulture);
            }
        }
        
        public static string Discussion {
            get {
                return ResourceManager.GetString("Discussion", resourceCulture);
            }
        }
        
        public static string DisplaythisSiteintheTopLinkBaroftheParent {
            get {
                return ResourceManager.GetString("DisplaythisSiteintheTopLinkBaroftheParent", resourceCulture);
            }
        }
        
        public static string DistDetails {
            get {
                return ResourceManager.GetString("DistDetails", resourceCulture);
            }
        }
        
        public static string DistributionError {
            get {
                return ResourceManager.GetString("DistributionError", resourceCulture);
            }
        }
        
        public static string DNotInUse {
            get {
                return ResourceManager.GetString("DNotInUse", resourceCulture);
            }
        }
        
        public static string DocTemplate {
            get {
                return ResourceManager.GetString("DocTemplate", resourceCulture);
            }
        }
        
        public static string DocumentActivity {
            get {
                return ResourceManager.GetString("DocumentActivity", resourceCulture);
            }
        }
        
        public static string Documentation {
            get {
                return ResourceManager.GetString("Documentation", resourceCulture);
            }
        }
        
        public static string DocumentTemplateSettings {
            get {
                return ResourceManager.GetString("DocumentTemplateSettings", resourceCulture);
            }
        }
        
        public static string DocumentVersionHistoryListProperties {
            get {
                return ResourceManager.GetString("DocumentVersionHistoryListProperties", resourceCulture);
            }
        }
        
        public static string DoesNotExistInTheDestinationActiveDirectory {
            get {
                return ResourceManager.GetString("DoesNotExistInTheDestinationActiveDirectory", resourceCulture);
            }
        }
        
        public static string DoNotIndex {
            get {
                return ResourceManager.GetString("DoNotIndex", resourceCulture);
            }
        }
        
        public static string DoNotIndexASPxPages {
            get {
                return ResourceManager.GetString("DoNotIndexASPxPages", resourceCulture);
            }
        }
        
        public static string DraftItemSecurityListProperties {
            get {
                return ResourceManager.GetString("DraftItemSecurityListProperties", resourceCulture);
            }
        }
        
        public static string DrillthruOperationValidation {
            get {
                return ResourceManager.GetString("DrillthruOperationValidation", resourceCulture);
            }
        }
        
        public static string drpQuotaTemplatesLoadingMessage {
            get {
                return ResourceManager.GetString("drpQuotaTemplatesLoadingMessage", resourceCulture);
            }
        }
        
        public static string DUPL_FileURL {
            get {
                return ResourceManager.GetString("DUPL_FileURL", resourceCulture);
            }
        }
        
        public static string DUPL_FileVersionNo {
            get {
                return ResourceManager.GetString("DUPL_FileVersionNo", resourceCulture);
            }
        }
        
        public static string DUPL_IndividualFileSize {
            get {
                return ResourceManager.GetString("DUPL_IndividualFileSize", resourceCulture);
            }
        }
        
        public static string DUPL_LastModifiedBy {
            get {
                return ResourceManager.GetString("DUPL_LastModifiedBy", resourceCulture);
            }
        }
        
        public static string DuplicatedPolicyRuleName {
            get {
                return ResourceManager.GetString("DuplicatedPolicyRuleName", resourceCulture);
            }
        }
        
        public static string DuplicateFiles_LimitExceeded {
            get {
                return ResourceManager.GetString("DuplicateFiles_LimitExceeded", resourceCulture);
            }
        }
        
        public static string DuplicateFiles_SettingLimitExceeded {
            get {
                return ResourceManager.GetString("DuplicateFiles_SettingLimitExceeded", resourceCulture);
            }
        }
        
        public static string DuplicateListProperties {
            get {
                return ResourceManager.GetString("DuplicateListProperties", resourceCulture);
            }
        }
        
        public static string DuplicateListPropertiesFrom {
            get {
                return ResourceManager.GetString("DuplicateListPropertiesFrom", resourceCulture);
            }
        }
        
        public static string DuplicatePermissionLevelsPageTitle {
            get {
                return ResourceManager.GetString("DuplicatePermissionLevelsPageTitle", resourceCulture);
            }
        }
        
        public static string DuplicatePropertiesLabelText {
            get {
                return ResourceManager.GetString("DuplicatePropertiesLabelText", resourceCulture);
            }
        }
        
        public static string DuplicateRestoreSites {
            get {
                return ResourceManager.GetString("DuplicateRestoreSites", resourceCulture);
            }
        }
        
        public static string DuplicateSaveSelection {
            get {
                return ResourceManager.GetString("DuplicateSaveSelection", resourceCulture);
            }
        }
        
        public static string DuplicateSiteProperties {
            get {
                return ResourceManager.GetString("DuplicateSiteProperties", resourceCulture);
            }
        }
        
        public static string DuplicateSitePropertiesFrom {
            get {
                return ResourceManager.GetString("DuplicateSitePropertiesFrom", resourceCulture);
            }
        }
        
        public static string DuplicateSiteSec {
            get {
                return ResourceManager.GetString("DuplicateSiteSec", resourceCulture);
            }
        }
        
        public static string DuplicateSiteSecurity {
            get {
                return ResourceManager.GetString("DuplicateSiteSecurity", resourceCulture);
            }
        }
        
        public static string DuplicateUser1 {
            get {
                return ResourceManager.GetString("DuplicateUser1", resourceCulture);
            }
        }
        
        public static string DuplicateUsersDescr {
            get {
                return ResourceManager.GetString("DuplicateUsersDescr", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string EditSchedule {
            get {
                return ResourceManager.GetString("EditSchedule", resourceCulture);
            }
        }
        
        public static string EditSearchTermWeightTitle {
            get {
                return ResourceManager.GetString("EditSearchTermWeightTitle", resourceCulture);
            }
        }
        
        public static string EmailNotConfigured {
            get {
                return ResourceManager.GetString("EmailNotConfigured", resourceCulture);
            }
        }
        
        public static string emailNotification {
            get {
                return ResourceManager.GetString("emailNotification", resourceCulture);
            }
        }
        
        public static string EmailOutgoingAddressConfigError {
            get {
                return ResourceManager.GetString("EmailOutgoingAddressConfigError", resourceCulture);
            }
        }
        
        public static string EmailServerConfigError {
            get {
                return ResourceManager.GetString("EmailServerConfigError", resourceCulture);
            }
        }
        
        public static string EmailSettings {
            get {
                return ResourceManager.GetString("EmailSettings", resourceCulture);
            }
        }
        
        public static string EmptyPolicyRuleName {
            get {
                return ResourceManager.GetString("EmptyPolicyRuleName", resourceCulture);
            }
        }
        
        public static string EnableAttachments {
            get {
                return ResourceManager.GetString("EnableAttachments", resourceCulture);
            }
        }
        
        public static string EnableAudienceTargeting {
            get {
                return ResourceManager.GetString("EnableAudienceTargeting", resourceCulture);
            }
        }
        
        public static string EnableCustomizingMasterPages {
            get {
                return ResourceManager.GetString("EnableCustomizingMasterPages", resourceCulture);
            }
        }
        
        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        public static string EnableDataSheetEditing {
            get {
                return ResourceManager.GetString("EnableDataSheetEditing", resourceCulture);
            }
        }
    }
}
