namespace Belvovan.CommonCore {
    public partial class xcAdminResources {
        
        public static string LargestStorage {
            get {
                return ResourceManager.GetString("LargestStorage", resourceCulture);
            }
        }
        
        public static string Last30Only {
            get {
                return ResourceManager.GetString("Last30Only", resourceCulture);
            }
        }
        
        public static string LASTADMIN {
            get {
                return ResourceManager.GetString("LASTADMIN", resourceCulture);
            }
        }
        
        public static string LastDiscovery {
            get {
                return ResourceManager.GetString("LastDiscovery", resourceCulture);
            }
        }
        
        public static string LastMajor {
            get {
                return ResourceManager.GetString("LastMajor", resourceCulture);
            }
        }
        
        public static string LastMajorAndMinor {
            get {
                return ResourceManager.GetString("LastMajorAndMinor", resourceCulture);
            }
        }
        
        public static string LastModifiedDate {
            get {
                return ResourceManager.GetString("LastModifiedDate", resourceCulture);
            }
        }
        
        public static string LaunchFormDialogs {
            get {
                return ResourceManager.GetString("LaunchFormDialogs", resourceCulture);
            }
        }
        
        public static string lblAuditHeaderText {
            get {
                return ResourceManager.GetString("lblAuditHeaderText", resourceCulture);
            }
        }
        
        public static string lblCannotModifyProfile {
            get {
                return ResourceManager.GetString("lblCannotModifyProfile", resourceCulture);
            }
        }

        public static string lblCreateComplianceProfile {
            get {
                return ResourceManager.GetString("lblCreateComplianceProfile", resourceCulture);
            }
        }
        
        public static string lblCreateResource {
            get {
                return ResourceManager.GetString("lblCreateResource", resourceCulture);
            }
        }
        
        public static string lblCreateSearchTerm {
            get {
                return ResourceManager.GetString("lblCreateSearchTerm", resourceCulture);
            }
        }
        
        public static string lblduplicatetemplate {
            get {
                return ResourceManager.GetString("lblduplicatetemplate", resourceCulture);
            }
        }
        
        public static string lblEditSearchTerm {
            get {
                return ResourceManager.GetString("lblEditSearchTerm", resourceCulture);
            }
        }
        
        public static string lblEnterMildThreshold {
            get {
                return ResourceManager.GetString("lblEnterMildThreshold", resourceCulture);
            }
        }
        
        public static string lblEnterModerateThreshold {
            get {
                return ResourceManager.GetString("lblEnterModerateThreshold", resourceCulture);
            }
        }
        
        public static string lblEnterProfileDescription {
            get {
                return ResourceManager.GetString("lblEnterProfileDescription", resourceCulture);
            }
        }
        
        public static string lblEnterProfileName {
            get {
                return ResourceManager.GetString("lblEnterProfileName", resourceCulture);
            }
        }
        
        public static string lblEnterSevereThreshold {
            get {
                return ResourceManager.GetString("lblEnterSevereThreshold", resourceCulture);
            }
        }
        
        public static string lblExplanationText {
            get {
                return ResourceManager.GetString("lblExplanationText", resourceCulture);
            }
        }
        
        public static string lblItemsText {
            get {
                return ResourceManager.GetString("lblItemsText", resourceCulture);
            }
        }

        public static string lblMBText {
            get {
                return ResourceManager.GetString("lblMBText", resourceCulture);
            }
        }

        public static string lblMessageOverride1 {
            get {
                return ResourceManager.GetString("lblMessageOverride1", resourceCulture);
            }
        }

        public static string lblMessageOverride2 {
            get {
                return ResourceManager.GetString("lblMessageOverride2", resourceCulture);
            }
        }

        public static string lblMildLessThanModerate {
            get {
                return ResourceManager.GetString("lblMildLessThanModerate", resourceCulture);
            }
        }
        
        public static string lblMildthresholdweightmustbenumericvalue {
            get {
                return ResourceManager.GetString("lblMildthresholdweightmustbenumericvalue", resourceCulture);
            }
        }

        public static string lblModerate {
            get {
                return ResourceManager.GetString("lblModerate", resourceCulture);
            }
        }
        
        public static string lblModerateLessThanSevere {
            get {
                return ResourceManager.GetString("lblModerateLessThanSevere", resourceCulture);
            }
        }
        
        public static string lblPermissionsText {
            get {
                return ResourceManager.GetString("lblPermissionsText", resourceCulture);
            }
        }
        
        public static string lblPermissionsToolTip {
            get {
                return ResourceManager.GetString("lblPermissionsToolTip", resourceCulture);
            }
        }
        
        public static string lblPortalAddressText {
            get {
                return ResourceManager.GetString("lblPortalAddressText", resourceCulture);
            }
        }
        
        public static string lblPortalHeaderText {
            get {
                return ResourceManager.GetString("lblPortalHeaderText", resourceCulture);
            }
        }
        
        public static string lblPortalNameText {
            get {
                return ResourceManager.GetString("lblPortalNameText", resourceCulture);
            }
        }
        
        public static string lblQuotaHeaderText {
            get {
                return ResourceManager.GetString("lblQuotaHeaderText", resourceCulture);
            }
        }
        
        public static string lblSevere {
            get {
                return ResourceManager.GetString("lblSevere", resourceCulture);
            }
        }
        
        public static string lblSitesText {
            get {
                return ResourceManager.GetString("lblSitesText", resourceCulture);
            }
        }
        
        public static string lblTemplateActionUpdate {
            get {
                return ResourceManager.GetString("lblTemplateActionUpdate", resourceCulture);
            }
        }
        
        public static string lblUserCopyToText {
            get {
                return ResourceManager.GetString("lblUserCopyToText", resourceCulture);
            }
        }
        
        public static string lblUserCopyToToolTip {
            get {
                return ResourceManager.GetString("lblUserCopyToToolTip", resourceCulture);
            }
        }
        
        public static string lblValidationQuotaText {
            get {
                return ResourceManager.GetString("lblValidationQuotaText", resourceCulture);
            }
        }
        
        public static string lblWorkflowText {
            get {
                return ResourceManager.GetString("lblWorkflowText", resourceCulture);
            }
        }
        
        public static string LeastActive {
            get {
                return ResourceManager.GetString("LeastActive", resourceCulture);
            }
        }
        
        public static string LetSharePointChoose {
            get {
                return ResourceManager.GetString("LetSharePointChoose", resourceCulture);
            }
        }
        
        public static string LevelSelectionOnly {
            get {
                return ResourceManager.GetString("LevelSelectionOnly", resourceCulture);
            }
        }
        
        public static string LICENSE {
            get {
                return ResourceManager.GetString("LICENSE", resourceCulture);
            }
        }
        
        public static string LicenseActivationResponseDataIsInvalidPleaseTryAgain {
            get {
                return ResourceManager.GetString("LicenseActivationResponseDataIsInvalidPleaseTryAgain", resourceCulture);
            }
        }
        
        public static string LicenseActivationResponseFileIsInvalidPleaseTryAgain {
            get {
                return ResourceManager.GetString("LicenseActivationResponseFileIsInvalidPleaseTryAgain", resourceCulture);
            }
        }
        
        public static string LicensedComponents {
            get {
                return ResourceManager.GetString("LicensedComponents", resourceCulture);
            }
        }
        
        public static string LicenseKeyHasBeenChangedSuccessfully {
            get {
                return ResourceManager.GetString("LicenseKeyHasBeenChangedSuccessfully", resourceCulture);
            }
        }
        
        public static string LicStatus_Disabled {
            get {
                return ResourceManager.GetString("LicStatus_Disabled", resourceCulture);
            }
        }
        
        public static string LicStatus_Expired {
            get {
                return ResourceManager.GetString("LicStatus_Expired", resourceCulture);
            }
        }
        
        public static string LicStatus_Valid {
            get {
                return ResourceManager.GetString("LicStatus_Valid", resourceCulture);
            }
        }
        
        public static string LicType_Perpetual {
            get {
                return ResourceManager.GetString("LicType_Perpetual", resourceCulture);
            }
        }
        
        public static string LicType_Term {
            get {
                return ResourceManager.GetString("LicType_Term", resourceCulture);
            }
        }
        
        public static string LicType_Trial {
            get {
                return ResourceManager.GetString("LicType_Trial", resourceCulture);
            }
        }
        
        public static string LimitedContent {
            get {
                return ResourceManager.GetString("LimitedContent", resourceCulture);
            }
        }
        
        public static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }

        public static string List_and_Libraries {
            get {
                return ResourceManager.GetString("List_and_Libraries", resourceCulture);
            }
        }
        
        public static string ListBaseType_DiscussionBoard {
            get {
                return ResourceManager.GetString("ListBaseType_DiscussionBoard", resourceCulture);
            }
        }
        
        public static string ListBaseType_DocLibraries {
            get {
                return ResourceManager.GetString("ListBaseType_DocLibraries", resourceCulture);
            }
        }
        
        public static string ListBaseType_DocLibrary {
            get {
                return ResourceManager.GetString("ListBaseType_DocLibrary", resourceCulture);
            }
        }
        
        public static string ListBaseType_GenericList {
            get {
                return ResourceManager.GetString("ListBaseType_GenericList", resourceCulture);
            }
        }
        
        public static string ListBaseType_IssueTracking {
            get {
                return ResourceManager.GetString("ListBaseType_IssueTracking", resourceCulture);
            }
        }
        
        public static string ListBaseType_ListItemAttachments {
            get {
                return ResourceManager.GetString("ListBaseType_ListItemAttachments", resourceCulture);
            }
        }
        
        public static string ListBaseType_Survey {
            get {
                return ResourceManager.GetString("ListBaseType_Survey", resourceCulture);
            }
        }
        
        public static string ListIsGone {
            get {
                return ResourceManager.GetString("ListIsGone", resourceCulture);
            }
        }
        
        public static string ListItem {
            get {
                return ResourceManager.GetString("ListItem", resourceCulture);
            }
        }
        
        public static string ListRequiresDocumentCheckout {
            get {
                return ResourceManager.GetString("ListRequiresDocumentCheckout", resourceCulture);
            }
        }
        
        public static string Lists {
            get {
                return ResourceManager.GetString("Lists", resourceCulture);
            }
        }
        
        public static string ListSettingsChanges {
            get {
                return ResourceManager.GetString("ListSettingsChanges", resourceCulture);
            }
        }
        
        public static string ListTypes {
            get {
                return ResourceManager.GetString("ListTypes", resourceCulture);
            }
        }
        
        public static string ListTypesToProcess {
            get {
                return ResourceManager.GetString("ListTypesToProcess", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LOADINGREPORTDATA {
            get {
                return ResourceManager.GetString("LOADINGREPORTDATA", resourceCulture);
            }
        }
        
        public static string Locale {
            get {
                return ResourceManager.GetString("Locale", resourceCulture);
            }
        }
        
        public static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        public static string ltmp_code_100 {
            get {
                return ResourceManager.GetString("ltmp_code_100", resourceCulture);
            }
        }
        
        public static string ltmp_code_101 {
            get {
                return ResourceManager.GetString("ltmp_code_101", resourceCulture);
            }
        }
        
        public static string ltmp_code_102 {
            get {
                return ResourceManager.GetString("ltmp_code_102", resourceCulture);
            }
        }
        
        public static string ltmp_code_103 {
            get {
                return ResourceManager.GetString("ltmp_code_103", resourceCulture);
            }
        }
        
        public static string ltmp_code_104 {
            get {
                return ResourceManager.GetString("ltmp_code_104", resourceCulture);
            }
        }
        
        public static string ltmp_code_105 {
            get {
                return ResourceManager.GetString("ltmp_code_105", resourceCulture);
            }
        }
        
        public static string ltmp_code_106 {
            get {
                return ResourceManager.GetString("ltmp_code_106", resourceCulture);
            }
        }
        
        public static string ltmp_code_107 {
            get {
                return ResourceManager.GetString("ltmp_code_107", resourceCulture);
            }
        }
        
        public static string ltmp_code_108 {
            get {
                return ResourceManager.GetString("ltmp_code_108", resourceCulture);
            }
        }
        
        public static string ltmp_code_109 {
            get {
                return ResourceManager.GetString("ltmp_code_109", resourceCulture);
            }
        }
        
        public static string ltmp_code_1100 {
            get {
                return ResourceManager.GetString("ltmp_code_1100", resourceCulture);
            }
        }
        
        public static string ltmp_code_115 {
            get {
                return ResourceManager.GetString("ltmp_code_115", resourceCulture);
            }
        }
        
        public static string ltmp_code_119 {
            get {
                return ResourceManager.GetString("ltmp_code_119", resourceCulture);
            }
        }
        
        public static string ltmp_code_130 {
            get {
                return ResourceManager.GetString("ltmp_code_130", resourceCulture);
            }
        }
        
        public static string ltmp_code_1300 {
            get {
                return ResourceManager.GetString("ltmp_code_1300", resourceCulture);
            }
        }
        
        public static string ltmp_code_1301 {
            get {
                return ResourceManager.GetString("ltmp_code_1301", resourceCulture);
            }
        }
        
        public static string ltmp_code_150 {
            get {
                return ResourceManager.GetString("ltmp_code_150", resourceCulture);
            }
        }
        
        public static string ltmp_code_171 {
            get {
                return ResourceManager.GetString("ltmp_code_171", resourceCulture);
            }
        }
        
        public static string ltmp_code_2100 {
            get {
                return ResourceManager.GetString("ltmp_code_2100", resourceCulture);
            }
        }
        
        public static string ltmp_code_432 {
            get {
                return ResourceManager.GetString("ltmp_code_432", resourceCulture);
            }
        }
        
        public static string ltmp_code_433 {
            get {
                return ResourceManager.GetString("ltmp_code_433", resourceCulture);
            }
        }
        
        public static string MaintExpires {
            get {
                return ResourceManager.GetString("MaintExpires", resourceCulture);
            }
        }
        
        public static string MakeSureLocationDoesExistAndInCorrectFormat {
            get {
                return ResourceManager.GetString("MakeSureLocationDoesExistAndInCorrectFormat", resourceCulture);
            }
        }
        
        public static string MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForBackupLocation {
            get {
                return ResourceManager.GetString("MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForBackupLocation", resourceCulture);
            }
        }
        
        public static string MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForTemporarylocation {
            get {
                return ResourceManager.GetString("MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForTemporarylocation", resourceCulture);
            }
        }
        
        public static string MakeSureThatSourceAndDestinationLocalSettingsAreInSameCulture {
            get {
                return ResourceManager.GetString("MakeSureThatSourceAndDestinationLocalSettingsAreInSameCulture", resourceCulture);
            }
        }
        
        public static string MakeSureThatSourceAndDestinationLocalSettingsAreInSameCultureWithSupportedTemplate {
            get {
                return ResourceManager.GetString("MakeSureThatSourceAndDestinationLocalSettingsAreInSameCultureWithSupportedTemplate", resourceCulture);
            }
        }
        
        public static string MalformedXML {
            get {
                return ResourceManager.GetString("MalformedXML", resourceCulture);
            }
        }
        
        public static string ManageBackupsCheckboxOrDateRange {
            get {
                return ResourceManager.GetString("ManageBackupsCheckboxOrDateRange", resourceCulture);
            }
        }
        
        public static string ManagedMetadata {
            get {
                return ResourceManager.GetString("ManagedMetadata", resourceCulture);
            }
        }

        public static string ManageOnlineCredentialsResource {
            get {
                return ResourceManager.GetString("ManageOnlineCredentialsResource", resourceCulture);
            }
        }

        public static string ManagePermissionsBackups {
            get {
                return ResourceManager.GetString("ManagePermissionsBackups", resourceCulture);
            }
        }
        
        public static string ManagePermissionsInheritance {
            get {
                return ResourceManager.GetString("ManagePermissionsInheritance", resourceCulture);
            }
        }
        
        public static string ManagePolicies {
            get {
                return ResourceManager.GetString("ManagePolicies", resourceCulture);
            }
        }
        
        public static string ManageprovisionRequests {
            get {
                return ResourceManager.GetString("ManageprovisionRequests", resourceCulture);
            }
        }
        
        public static string ManageSharePointAlerts {
            get {
                return ResourceManager.GetString("ManageSharePointAlerts", resourceCulture);
            }
        }
        
        public static string ManagingEditor {
            get {
                return ResourceManager.GetString("ManagingEditor", resourceCulture);
            }
        }
        
        public static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }
        
        public static string ManualwithAutomaticPageSorting {
            get {
                return ResourceManager.GetString("ManualwithAutomaticPageSorting", resourceCulture);
            }
        }
        
        public static string MatchesFound {
            get {
                return ResourceManager.GetString("MatchesFound", resourceCulture);
            }
        }
        
        public static string MatchNotFound {
            get {
                return ResourceManager.GetString("MatchNotFound", resourceCulture);
            }
        }
        
        public static string MaximumStorageLevel {
            get {
                return ResourceManager.GetString("MaximumStorageLevel", resourceCulture);
            }
        }
        
        public static string MaximumWarningLevel {
            get {
                return ResourceManager.GetString("MaximumWarningLevel", resourceCulture);
            }
        }
        
        public static string MENUDENIED {
            get {
                return ResourceManager.GetString("MENUDENIED", resourceCulture);
            }
        }
        
        public static string MenuExists {
            get {
                return ResourceManager.GetString("MenuExists", resourceCulture);
            }
        }
        
        public static string MenuMaintenance {
            get {
                return ResourceManager.GetString("MenuMaintenance", resourceCulture);
            }
        }
        
        public static string MenuSaved {
            get {
                return ResourceManager.GetString("MenuSaved", resourceCulture);
            }
        }
        
        public static string MessagePrompt {
            get {
                return ResourceManager.GetString("MessagePrompt", resourceCulture);
            }
        }
        
        public static string MetaColumnRequired {
            get {
                return ResourceManager.GetString("MetaColumnRequired", resourceCulture);
            }
        }
        
        public static string MetaData {
            get {
                return ResourceManager.GetString("MetaData", resourceCulture);
            }
        }
        
        public static string MgSiteFieatures {
            get {
                return ResourceManager.GetString("MgSiteFieatures", resourceCulture);
            }
        }
        
        public static string MgWebFieatures {
            get {
                return ResourceManager.GetString("MgWebFieatures", resourceCulture);
            }
        }
        
        public static string MigrateAlertEqual {
            get {
                return ResourceManager.GetString("MigrateAlertEqual", resourceCulture);
            }
        }
        
        public static string MigrateAlertInvalidFrom {
            get {
                return ResourceManager.GetString("MigrateAlertInvalidFrom", resourceCulture);
            }
        }
        
        public static string MigrateAlertInvalidTo {
            get {
                return ResourceManager.GetString("MigrateAlertInvalidTo", resourceCulture);
            }
        }
        
        public static string MigrateAlertMultiple {
            get {
                return ResourceManager.GetString("MigrateAlertMultiple", resourceCulture);
            }
        }
        
        public static string MigrateAlertNotValid {
            get {
                return ResourceManager.GetString("MigrateAlertNotValid", resourceCulture);
            }
        }
        
        public static string MigrateAlertREQ {
            get {
                return ResourceManager.GetString("MigrateAlertREQ", resourceCulture);
            }
        }
        
        public static string MigratedTo {
            get {
                return ResourceManager.GetString("MigratedTo", resourceCulture);
            }
        }
        
        public static string MigrateRemoveTargetPermInfo {
            get {
                return ResourceManager.GetString("MigrateRemoveTargetPermInfo", resourceCulture);
            }
        }
        
        public static string MigrateTo {
            get {
                return ResourceManager.GetString("MigrateTo", resourceCulture);
            }
        }
        
        public static string MigrateUserTitle {
            get {
                return ResourceManager.GetString("MigrateUserTitle", resourceCulture);
            }
        }
        
        public static string Migration {
            get {
                return ResourceManager.GetString("Migration", resourceCulture);
            }
        }
        
        public static string MigrationNotSuccessful {
            get {
                return ResourceManager.GetString("MigrationNotSuccessful", resourceCulture);
            }
        }
        
        public static string MigrationParitialSuccessful {
            get {
                return ResourceManager.GetString("MigrationParitialSuccessful", resourceCulture);
            }
        }
        
        public static string Mild {
            get {
                return ResourceManager.GetString("Mild", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string MissingField1WayTrust {
            get {
                return ResourceManager.GetString("MissingField1WayTrust", resourceCulture);
            }
        }
        
        public static string MissingQuarantineGroupUserEmail {
            get {
                return ResourceManager.GetString("MissingQuarantineGroupUserEmail", resourceCulture);
            }
        }
        
        public static string Moderate {
            get {
                return ResourceManager.GetString("Moderate", resourceCulture);
            }
        }
        
        public static string Modify {
            get {
                return ResourceManager.GetString("Modify", resourceCulture);
            }
        }
        
        public static string ModifyAdvancedSettings {
            get {
                return ResourceManager.GetString("ModifyAdvancedSettings", resourceCulture);
            }
        }
        
        public static string ModifyAlternateCalendarSelection {
            get {
                return ResourceManager.GetString("ModifyAlternateCalendarSelection", resourceCulture);
            }
        }
        
        public static string ModifyAnonymousAccess {
            get {
                return ResourceManager.GetString("ModifyAnonymousAccess", resourceCulture);
            }
        }
        
        public static string ModifyAnonymousAccessDisabled {
            get {
                return ResourceManager.GetString("ModifyAnonymousAccessDisabled", resourceCulture);
            }
        }
        
        public static string ModifyAnonymousAccessEnabled {
            get {
                return ResourceManager.GetString("ModifyAnonymousAccessEnabled", resourceCulture);
            }
        }
        
        public static string ModifyAnonymousAccessOn {
            get {
                return ResourceManager.GetString("ModifyAnonymousAccessOn", resourceCulture);
            }
        }
        
        public static string ModifyCalendarSelection {
            get {
                return ResourceManager.GetString("ModifyCalendarSelection", resourceCulture);
            }
        }
        
        public static string ModifyCustomProperties {
            get {
                return ResourceManager.GetString("ModifyCustomProperties", resourceCulture);
            }
        }
        
        public static string ModifyIconDescription {
            get {
                return ResourceManager.GetString("ModifyIconDescription", resourceCulture);
            }
        }
        
        public static string ModifyIconURL {
            get {
                return ResourceManager.GetString("ModifyIconURL", resourceCulture);
            }
        }
        
        public static string ModifyLocale {
            get {
                return ResourceManager.GetString("ModifyLocale", resourceCulture);
            }
        }
        
        public static string ModifyRequestAccess {
            get {
                return ResourceManager.GetString("ModifyRequestAccess", resourceCulture);
            }
        }
        
        public static string ModifyRSSFeeds {
            get {
                return ResourceManager.GetString("ModifyRSSFeeds", resourceCulture);
            }
        }
        
        public static string ModifySiteDescription {
            get {
                return ResourceManager.GetString("ModifySiteDescription", resourceCulture);
            }
        }
        
        public static string ModifySiteTheme {
            get {
                return ResourceManager.GetString("ModifySiteTheme", resourceCulture);
            }
        }
        
        public static string ModifySiteTitle {
            get {
                return ResourceManager.GetString("ModifySiteTitle", resourceCulture);
            }
        }
        
        public static string ModifySorting {
            get {
                return ResourceManager.GetString("ModifySorting", resourceCulture);
            }
        }
        
        public static string ModifySortOrder {
            get {
                return ResourceManager.GetString("ModifySortOrder", resourceCulture);
            }
        }
        
        public static string ModifySubsitesandPages {
            get {
                return ResourceManager.GetString("ModifySubsitesandPages", resourceCulture);
            }
        }
        
        public static string ModifyTimeFormat {
            get {
                return ResourceManager.GetString("ModifyTimeFormat", resourceCulture);
            }
        }
        
        public static string ModifyTimeZone {
            get {
                return ResourceManager.GetString("ModifyTimeZone", resourceCulture);
            }
        }
        
        public static string ModifyWorkWeek {
            get {
                return ResourceManager.GetString("ModifyWorkWeek", resourceCulture);
            }
        }
        
        public static string Months {
            get {
                return ResourceManager.GetString("Months", resourceCulture);
            }
        }
        
        public static string MostActive {
            get {
                return ResourceManager.GetString("MostActive", resourceCulture);
            }
        }
        
        public static string Move_Dif_Content_DB {
            get {
                return ResourceManager.GetString("Move_Dif_Content_DB", resourceCulture);
            }
        }
        
        public static string MoveContentDB_FirstAttemptCopyFailed {
            get {
                return ResourceManager.GetString("MoveContentDB_FirstAttemptCopyFailed", resourceCulture);
            }
        }
        
        public static string MoveList {
            get {
                return ResourceManager.GetString("MoveList", resourceCulture);
            }
        }
        
        public static string MoveListItemRequest {
            get {
                return ResourceManager.GetString("MoveListItemRequest", resourceCulture);
            }
        }
        
        public static string MoveListItems {
            get {
                return ResourceManager.GetString("MoveListItems", resourceCulture);
            }
        }
        
        public static string MoveListRequest {
            get {
                return ResourceManager.GetString("MoveListRequest", resourceCulture);
            }
        }
        
        public static string MoveSite {
            get {
                return ResourceManager.GetString("MoveSite", resourceCulture);
            }
        }
        
        public static string MoveSiteColl2AnotherContentDB {
            get {
                return ResourceManager.GetString("MoveSiteColl2AnotherContentDB", resourceCulture);
            }
        }
        
        public static string MoveSiteCollToAnotherContentDb {
            get {
                return ResourceManager.GetString("MoveSiteCollToAnotherContentDb", resourceCulture);
            }
        }
        
        public static string MoveSiteRequest {
            get {
                return ResourceManager.GetString("MoveSiteRequest", resourceCulture);
            }
        }
        
        public static string MoveSitetoNewContentDatabase {
            get {
                return ResourceManager.GetString("MoveSitetoNewContentDatabase", resourceCulture);
            }
        }
        
        public static string MovetoAnotherContentDBRequest {
            get {
                return ResourceManager.GetString("MovetoAnotherContentDBRequest", resourceCulture);
            }
        }
        
        public static string MultiFarmWorkflowMigrationNotSupported {
            get {
                return ResourceManager.GetString("MultiFarmWorkflowMigrationNotSupported", resourceCulture);
            }
        }
        
        public static string MultipleDestinations {
            get {
                return ResourceManager.GetString("MultipleDestinations", resourceCulture);
            }
        }
        
        public static string MustBeNumericOrBlank {
            get {
                return ResourceManager.GetString("MustBeNumericOrBlank", resourceCulture);
            }
        }
        
        public static string MustEnter {
            get {
                return ResourceManager.GetString("MustEnter", resourceCulture);
            }
        }
        
        public static string MustEnterAlertId {
            get {
                return ResourceManager.GetString("MustEnterAlertId", resourceCulture);
            }
        }
        
        public static string MustEnterAlertTitle {
            get {
                return ResourceManager.GetString("MustEnterAlertTitle", resourceCulture);
            }
        }
        
        public static string MustEnterAnonymous {
            get {
                return ResourceManager.GetString("MustEnterAnonymous", resourceCulture);
            }
        }
        
        public static string MustEnterAUser {
            get {
                return ResourceManager.GetString("MustEnterAUser", resourceCulture);
            }
        }
        
        public static string MustEnterEndDate {
            get {
                return ResourceManager.GetString("MustEnterEndDate", resourceCulture);
            }
        }
        
        public static string MustEnterStartDate {
            get {
                return ResourceManager.GetString("MustEnterStartDate", resourceCulture);
            }
        }
        
        public static string MustSelect {
            get {
                return ResourceManager.GetString("MustSelect", resourceCulture);
            }
        }
        
        public static string MustUploadXMLBeforeApply {
            get {
                return ResourceManager.GetString("MustUploadXMLBeforeApply", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameAndDescriptionListProperties {
            get {
                return ResourceManager.GetString("NameAndDescriptionListProperties", resourceCulture);
            }
        }
        
        public static string NameDescriptionAndNavigation {
            get {
                return ResourceManager.GetString("NameDescriptionAndNavigation", resourceCulture);
            }
        }
        
        public static string NAVCAP {
            get {
                return ResourceManager.GetString("NAVCAP", resourceCulture);
            }
        }
        
        public static string NavigationListProperties {
            get {
                return ResourceManager.GetString("NavigationListProperties", resourceCulture);
            }
        }
        
        public static string NeedToRunDiscovery {
            get {
                return ResourceManager.GetString("NeedToRunDiscovery", resourceCulture);
            }
        }
        
        public static string Neither {
            get {
                return ResourceManager.GetString("Neither", resourceCulture);
            }
        }
        
        public static string Never {
            get {
                return ResourceManager.GetString("Never", resourceCulture);
            }
        }
        
        public static string NeverIndex {
            get {
                return ResourceManager.GetString("NeverIndex", resourceCulture);
            }
        }
        
        public static string NewFolder {
            get {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }
        
        public static string NewMenu {
            get {
                return ResourceManager.GetString("NewMenu", resourceCulture);
            }
        }
        
        public static string NextSiteCollection {
            get {
                return ResourceManager.GetString("NextSiteCollection", resourceCulture);
            }
        }
        
        public static string NItemsSelected {
            get {
                return ResourceManager.GetString("NItemsSelected", resourceCulture);
            }
        }
        
        public static string NLA {
            get {
                return ResourceManager.GetString("NLA", resourceCulture);
            }
        }
        
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        public static string NOACTIONTAKEN {
            get {
                return ResourceManager.GetString("NOACTIONTAKEN", resourceCulture);
            }
        }
        
        public static string NOACTIVITY {
            get {
                return ResourceManager.GetString("NOACTIVITY", resourceCulture);
            }
        }
        
        public static string NoAlternateCDB {
            get {
                return ResourceManager.GetString("NoAlternateCDB", resourceCulture);
            }
        }
        
        public static string NoAnonymousAccessAllowed {
            get {
                return ResourceManager.GetString("NoAnonymousAccessAllowed", resourceCulture);
            }
        }
        
        public static string NoBackupExists {
            get {
                return ResourceManager.GetString("NoBackupExists", resourceCulture);
            }
        }
        
        public static string NoBackupSelected {
            get {
                return ResourceManager.GetString("NoBackupSelected", resourceCulture);
            }
        }
        
        public static string NOCA {
            get {
                return ResourceManager.GetString("NOCA", resourceCulture);
            }
        }
        
        public static string NoChangesEntered {
            get {
                return ResourceManager.GetString("NoChangesEntered", resourceCulture);
            }
        }
        
        public static string NoConfiguration {
            get {
                return ResourceManager.GetString("NoConfiguration", resourceCulture);
            }
        }
        
        public static string NoContent {
            get {
                return ResourceManager.GetString("NoContent", resourceCulture);
            }
        }
        
        public static string NoContentDBAvail {
            get {
                return ResourceManager.GetString("NoContentDBAvail", resourceCulture);
            }
        }
        
        public static string NoCrossFarmAction {
            get {
                return ResourceManager.GetString("NoCrossFarmAction", resourceCulture);
            }
        }
        
        public static string NoCustomPropertiesDefined {
            get {
                return ResourceManager.GetString("NoCustomPropertiesDefined", resourceCulture);
            }
        }
        
        public static string NoCustomPropertiesFound {
            get {
                return ResourceManager.GetString("NoCustomPropertiesFound", resourceCulture);
            }
        }
        
        public static string NoDefaultTermGiven {
            get {
                return ResourceManager.GetString("NoDefaultTermGiven", resourceCulture);
            }
        }
        
        public static string NoDiscovery {
            get {
                return ResourceManager.GetString("NoDiscovery", resourceCulture);
            }
        }
        
        public static string NoEmail {
            get {
                return ResourceManager.GetString("NoEmail", resourceCulture);
            }
        }
        
        public static string NoExactUserMatchWasFound {
            get {
                return ResourceManager.GetString("NoExactUserMatchWasFound", resourceCulture);
            }
        }
    }
}
