namespace Belvovan.CommonCore {
    
    
    public partial class xcAdminResources {
        
        public static string PolicyNameWM {
            get {
                return ResourceManager.GetString("PolicyNameWM", resourceCulture);
            }
        }
        
        public static string PolicyNotProcessed {
            get {
                return ResourceManager.GetString("PolicyNotProcessed", resourceCulture);
            }
        }
        
        public static string PolicyPreventionMsg {
            get {
                return ResourceManager.GetString("PolicyPreventionMsg", resourceCulture);
            }
        }
        
        public static string PolicyRuleName {
            get {
                return ResourceManager.GetString("PolicyRuleName", resourceCulture);
            }
        }
        
        public static string PolicyRulesChanged {
            get {
                return ResourceManager.GetString("PolicyRulesChanged", resourceCulture);
            }
        }
        
        public static string POSINT {
            get {
                return ResourceManager.GetString("POSINT", resourceCulture);
            }
        }
        
        public static string POSINTLIMITED {
            get {
                return ResourceManager.GetString("POSINTLIMITED", resourceCulture);
            }
        }
        
        public static string PreviewUpdatedUserInterface {
            get {
                return ResourceManager.GetString("PreviewUpdatedUserInterface", resourceCulture);
            }
        }
        
        public static string PreviousVersionText {
            get {
                return ResourceManager.GetString("PreviousVersionText", resourceCulture);
            }
        }
        
        public static string Primary {
            get {
                return ResourceManager.GetString("Primary", resourceCulture);
            }
        }
        
        public static string ProcessADGroup {
            get {
                return ResourceManager.GetString("ProcessADGroup", resourceCulture);
            }
        }
        
        public static string ProcessADGroups {
            get {
                return ResourceManager.GetString("ProcessADGroups", resourceCulture);
            }
        }
        
        public static string ProcessChildsOnlyDetailInfo {
            get {
                return ResourceManager.GetString("ProcessChildsOnlyDetailInfo", resourceCulture);
            }
        }
        
        public static string ProcessCompleted {
            get {
                return ResourceManager.GetString("ProcessCompleted", resourceCulture);
            }
        }
        
        public static string ProcessCompletedWithSomeErrors {
            get {
                return ResourceManager.GetString("ProcessCompletedWithSomeErrors", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string Processing1 {
            get {
                return ResourceManager.GetString("Processing1", resourceCulture);
            }
        }
        
        public static string ProfileDescSpecialChar {
            get {
                return ResourceManager.GetString("ProfileDescSpecialChar", resourceCulture);
            }
        }
        
        public static string ProfileNameSpecialChar {
            get {
                return ResourceManager.GetString("ProfileNameSpecialChar", resourceCulture);
            }
        }
        
        public static string ProfileNotDeletedMsg {
            get {
                return ResourceManager.GetString("ProfileNotDeletedMsg", resourceCulture);
            }
        }
        
        public static string PropertiesNotAvailableForOnline {
            get {
                return ResourceManager.GetString("PropertiesNotAvailableForOnline", resourceCulture);
            }
        }
        
        public static string Provisioning {
            get {
                return ResourceManager.GetString("Provisioning", resourceCulture);
            }
        }
        
        public static string ProvisioningProfileManagerResource {
            get {
                return ResourceManager.GetString("ProvisioningProfileManagerResource", resourceCulture);
            }
        }
        
        public static string ProvisionInvalidPrimaryUser {
            get {
                return ResourceManager.GetString("ProvisionInvalidPrimaryUser", resourceCulture);
            }
        }
        
        public static string ProvisionInvalidRequestStatus {
            get {
                return ResourceManager.GetString("ProvisionInvalidRequestStatus", resourceCulture);
            }
        }
        
        public static string ProvisionInvalidSiteURL {
            get {
                return ResourceManager.GetString("ProvisionInvalidSiteURL", resourceCulture);
            }
        }
        
        public static string ProvisionTemplateManagerResource {
            get {
                return ResourceManager.GetString("ProvisionTemplateManagerResource", resourceCulture);
            }
        }
        
        public static string ProvSCFailed {
            get {
                return ResourceManager.GetString("ProvSCFailed", resourceCulture);
            }
        }
        
        public static string ProvSCSuccess {
            get {
                return ResourceManager.GetString("ProvSCSuccess", resourceCulture);
            }
        }
        
        public static string ProvSiteFailed {
            get {
                return ResourceManager.GetString("ProvSiteFailed", resourceCulture);
            }
        }
        
        public static string ProvSiteSuccess {
            get {
                return ResourceManager.GetString("ProvSiteSuccess", resourceCulture);
            }
        }
        
        public static string PT10M {
            get {
                return ResourceManager.GetString("PT10M", resourceCulture);
            }
        }
        
        public static string PT12H {
            get {
                return ResourceManager.GetString("PT12H", resourceCulture);
            }
        }
        
        public static string PT15M {
            get {
                return ResourceManager.GetString("PT15M", resourceCulture);
            }
        }
        
        public static string PT1H {
            get {
                return ResourceManager.GetString("PT1H", resourceCulture);
            }
        }
        
        public static string PT30M {
            get {
                return ResourceManager.GetString("PT30M", resourceCulture);
            }
        }
        
        public static string PT5M {
            get {
                return ResourceManager.GetString("PT5M", resourceCulture);
            }
        }
        
        public static string PurgeHistoricalData {
            get {
                return ResourceManager.GetString("PurgeHistoricalData", resourceCulture);
            }
        }
        
        public static string QuarantineDocuments {
            get {
                return ResourceManager.GetString("QuarantineDocuments", resourceCulture);
            }
        }
        
        public static string QuickLunch {
            get {
                return ResourceManager.GetString("QuickLunch", resourceCulture);
            }
        }
        
        public static string RATINGS {
            get {
                return ResourceManager.GetString("RATINGS", resourceCulture);
            }
        }
        
        public static string RatingsDescription {
            get {
                return ResourceManager.GetString("RatingsDescription", resourceCulture);
            }
        }
        
        public static string RatingsSettings {
            get {
                return ResourceManager.GetString("RatingsSettings", resourceCulture);
            }
        }
        
        public static string rbAddText {
            get {
                return ResourceManager.GetString("rbAddText", resourceCulture);
            }
        }
        
        public static string rbDisableAuditText {
            get {
                return ResourceManager.GetString("rbDisableAuditText", resourceCulture);
            }
        }
        
        public static string rbEnableAuditText {
            get {
                return ResourceManager.GetString("rbEnableAuditText", resourceCulture);
            }
        }
        
        public static string rbLabelActivityforLists {
            get {
                return ResourceManager.GetString("rbLabelActivityforLists", resourceCulture);
            }
        }
        
        public static string rbLabelStorageforLists {
            get {
                return ResourceManager.GetString("rbLabelStorageforLists", resourceCulture);
            }
        }
        
        public static string rbNoAuditSetText {
            get {
                return ResourceManager.GetString("rbNoAuditSetText", resourceCulture);
            }
        }
        
        public static string rbNoPortalText {
            get {
                return ResourceManager.GetString("rbNoPortalText", resourceCulture);
            }
        }
        
        public static string rbPortalNoProcText {
            get {
                return ResourceManager.GetString("rbPortalNoProcText", resourceCulture);
            }
        }
        
        public static string rbPortalText {
            get {
                return ResourceManager.GetString("rbPortalText", resourceCulture);
            }
        }
        
        public static string rbResetText {
            get {
                return ResourceManager.GetString("rbResetText", resourceCulture);
            }
        }
        
        public static string ReactivationLimitExceeded {
            get {
                return ResourceManager.GetString("ReactivationLimitExceeded", resourceCulture);
            }
        }
        
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        
        public static string ReadOnlyLocked {
            get {
                return ResourceManager.GetString("ReadOnlyLocked", resourceCulture);
            }
        }
        
        public static string recentlycreatedorupdatedsite {
            get {
                return ResourceManager.GetString("recentlycreatedorupdatedsite", resourceCulture);
            }
        }
        
        public static string RecentlyCreatedSiteRefreshSharePointHierarchy {
            get {
                return ResourceManager.GetString("RecentlyCreatedSiteRefreshSharePointHierarchy", resourceCulture);
            }
        }
        
        public static string Recurring {
            get {
                return ResourceManager.GetString("Recurring", resourceCulture);
            }
        }
        
        public static string RefreshDisplay {
            get {
                return ResourceManager.GetString("RefreshDisplay", resourceCulture);
            }
        }
        
        public static string RefreshLicenseMessege {
            get {
                return ResourceManager.GetString("RefreshLicenseMessege", resourceCulture);
            }
        }
        
        public static string RefreshSharePointHierarchy {
            get {
                return ResourceManager.GetString("RefreshSharePointHierarchy", resourceCulture);
            }
        }
        
        public static string RegAltertCalendar {
            get {
                return ResourceManager.GetString("RegAltertCalendar", resourceCulture);
            }
        }
        
        public static string RegCalendarType {
            get {
                return ResourceManager.GetString("RegCalendarType", resourceCulture);
            }
        }
        
        public static string RegCol {
            get {
                return ResourceManager.GetString("RegCol", resourceCulture);
            }
        }
        
        public static string RegEndTime {
            get {
                return ResourceManager.GetString("RegEndTime", resourceCulture);
            }
        }
        
        public static string RegExRequired {
            get {
                return ResourceManager.GetString("RegExRequired", resourceCulture);
            }
        }
        
        public static string RegFirstDayWeek {
            get {
                return ResourceManager.GetString("RegFirstDayWeek", resourceCulture);
            }
        }
        
        public static string RegFirstWofYear {
            get {
                return ResourceManager.GetString("RegFirstWofYear", resourceCulture);
            }
        }
        
        public static string RegHijri {
            get {
                return ResourceManager.GetString("RegHijri", resourceCulture);
            }
        }
        
        public static string RegLocal {
            get {
                return ResourceManager.GetString("RegLocal", resourceCulture);
            }
        }
        
        public static string RegStartTime {
            get {
                return ResourceManager.GetString("RegStartTime", resourceCulture);
            }
        }
        
        public static string RegTimeFrmt {
            get {
                return ResourceManager.GetString("RegTimeFrmt", resourceCulture);
            }
        }
        
        public static string RegTimeZone {
            get {
                return ResourceManager.GetString("RegTimeZone", resourceCulture);
            }
        }
        
        public static string RegWorkDays {
            get {
                return ResourceManager.GetString("RegWorkDays", resourceCulture);
            }
        }
        
        public static string RemoteServiceAccntMsg {
            get {
                return ResourceManager.GetString("RemoteServiceAccntMsg", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemovedSiteAdminStatus {
            get {
                return ResourceManager.GetString("RemovedSiteAdminStatus", resourceCulture);
            }
        }
        
        public static string RemoveListWorkflowFrom {
            get {
                return ResourceManager.GetString("RemoveListWorkflowFrom", resourceCulture);
            }
        }
        
        public static string RemoveWorkflow {
            get {
                return ResourceManager.GetString("RemoveWorkflow", resourceCulture);
            }
        }
        
        public static string RemoveWorkflowLimits {
            get {
                return ResourceManager.GetString("RemoveWorkflowLimits", resourceCulture);
            }
        }
        
        public static string RemoveWorkflowPageTitle {
            get {
                return ResourceManager.GetString("RemoveWorkflowPageTitle", resourceCulture);
            }
        }
        
        public static string RenameColumnConflict {
            get {
                return ResourceManager.GetString("RenameColumnConflict", resourceCulture);
            }
        }
        
        public static string RENAMED {
            get {
                return ResourceManager.GetString("RENAMED", resourceCulture);
            }
        }
        
        public static string REPORTAT {
            get {
                return ResourceManager.GetString("REPORTAT", resourceCulture);
            }
        }
        
        public static string REPORTGEN {
            get {
                return ResourceManager.GetString("REPORTGEN", resourceCulture);
            }
        }
        
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        public static string ReportWillDisplayBelow {
            get {
                return ResourceManager.GetString("ReportWillDisplayBelow", resourceCulture);
            }
        }
        
        public static string RequestFailedSubject {
            get {
                return ResourceManager.GetString("RequestFailedSubject", resourceCulture);
            }
        }
        
        public static string RequestFailedText {
            get {
                return ResourceManager.GetString("RequestFailedText", resourceCulture);
            }
        }
        
        public static string RequireCheckout {
            get {
                return ResourceManager.GetString("RequireCheckout", resourceCulture);
            }
        }
        
        public static string RequireCheckOutListProperties {
            get {
                return ResourceManager.GetString("RequireCheckOutListProperties", resourceCulture);
            }
        }
        
        public static string RequiresDiscovery {
            get {
                return ResourceManager.GetString("RequiresDiscovery", resourceCulture);
            }
        }
        
        public static string RequiresDiscovery2 {
            get {
                return ResourceManager.GetString("RequiresDiscovery2", resourceCulture);
            }
        }
        
        public static string Reset1 {
            get {
                return ResourceManager.GetString("Reset1", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoredSiteAdminStatus {
            get {
                return ResourceManager.GetString("RestoredSiteAdminStatus", resourceCulture);
            }
        }
        
        public static string Results {
            get {
                return ResourceManager.GetString("Results", resourceCulture);
            }
        }
        
        public static string RetentionPolicy {
            get {
                return ResourceManager.GetString("RetentionPolicy", resourceCulture);
            }
        }
        
        public static string RetentionPolicySet {
            get {
                return ResourceManager.GetString("RetentionPolicySet", resourceCulture);
            }
        }
        
        public static string Retired {
            get {
                return ResourceManager.GetString("Retired", resourceCulture);
            }
        }
        
        public static string Review {
            get {
                return ResourceManager.GetString("Review", resourceCulture);
            }
        }
        
        public static string RIBBONOFF {
            get {
                return ResourceManager.GetString("RIBBONOFF", resourceCulture);
            }
        }
        
        public static string RIBBONON {
            get {
                return ResourceManager.GetString("RIBBONON", resourceCulture);
            }
        }
        
        public static string RightClick {
            get {
                return ResourceManager.GetString("RightClick", resourceCulture);
            }
        }
        
        public static string RoleDefTarget {
            get {
                return ResourceManager.GetString("RoleDefTarget", resourceCulture);
            }
        }
        
        public static string ROOTSITE {
            get {
                return ResourceManager.GetString("ROOTSITE", resourceCulture);
            }
        }
        
        public static string RSSAllow {
            get {
                return ResourceManager.GetString("RSSAllow", resourceCulture);
            }
        }
        
        public static string RSSCop {
            get {
                return ResourceManager.GetString("RSSCop", resourceCulture);
            }
        }
        
        public static string RSSMEdtr {
            get {
                return ResourceManager.GetString("RSSMEdtr", resourceCulture);
            }
        }
        
        public static string RSSTTL {
            get {
                return ResourceManager.GetString("RSSTTL", resourceCulture);
            }
        }
        
        public static string RSSWebMas {
            get {
                return ResourceManager.GetString("RSSWebMas", resourceCulture);
            }
        }
        
        public static string RunEvery {
            get {
                return ResourceManager.GetString("RunEvery", resourceCulture);
            }
        }
        
        public static string Running {
            get {
                return ResourceManager.GetString("Running", resourceCulture);
            }
        }
        
        public static string RunNow {
            get {
                return ResourceManager.GetString("RunNow", resourceCulture);
            }
        }
        
        public static string SameInternalNameOnListLabel {
            get {
                return ResourceManager.GetString("SameInternalNameOnListLabel", resourceCulture);
            }
        }
        
        public static string SameInternalNameOnListMessage {
            get {
                return ResourceManager.GetString("SameInternalNameOnListMessage", resourceCulture);
            }
        }
        
        public static string SampleTextRequired {
            get {
                return ResourceManager.GetString("SampleTextRequired", resourceCulture);
            }
        }
        
        public static string SandboxedSolutionsOnly {
            get {
                return ResourceManager.GetString("SandboxedSolutionsOnly", resourceCulture);
            }
        }
        
        public static string SandboxNotAllowed {
            get {
                return ResourceManager.GetString("SandboxNotAllowed", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveToolTip {
            get {
                return ResourceManager.GetString("SaveToolTip", resourceCulture);
            }
        }
        
        public static string SaveXMLInstructions {
            get {
                return ResourceManager.GetString("SaveXMLInstructions", resourceCulture);
            }
        }
        
        public static string SBMONO {
            get {
                return ResourceManager.GetString("SBMONO", resourceCulture);
            }
        }
        
        public static string SCAlreadyConfigured {
            get {
                return ResourceManager.GetString("SCAlreadyConfigured", resourceCulture);
            }
        }
        
        public static string ScanItemSensitiveContentAdded {
            get {
                return ResourceManager.GetString("ScanItemSensitiveContentAdded", resourceCulture);
            }
        }
        
        public static string ScanItemSensitiveContentUpdated {
            get {
                return ResourceManager.GetString("ScanItemSensitiveContentUpdated", resourceCulture);
            }
        }
        
        public static string ScanningCrawlingJobsNotDeletedMsg {
            get {
                return ResourceManager.GetString("ScanningCrawlingJobsNotDeletedMsg", resourceCulture);
            }
        }
        
        public static string ScanTriggeredForLibItem {
            get {
                return ResourceManager.GetString("ScanTriggeredForLibItem", resourceCulture);
            }
        }
        
        public static string ScanTriggeredForListItem {
            get {
                return ResourceManager.GetString("ScanTriggeredForListItem", resourceCulture);
            }
        }
        
        public static string SchedDetails {
            get {
                return ResourceManager.GetString("SchedDetails", resourceCulture);
            }
        }
        
        public static string SchedPolicyRule {
            get {
                return ResourceManager.GetString("SchedPolicyRule", resourceCulture);
            }
        }
        
        public static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }
        
        public static string ScheduleDelete {
            get {
                return ResourceManager.GetString("ScheduleDelete", resourceCulture);
            }
        }
        
        public static string ScheduledJobType_Actions {
            get {
                return ResourceManager.GetString("ScheduledJobType_Actions", resourceCulture);
            }
        }
        
        public static string ScheduledJobType_Alerts {
            get {
                return ResourceManager.GetString("ScheduledJobType_Alerts", resourceCulture);
            }
        }
        
        public static string ScheduledJobType_Compliance {
            get {
                return ResourceManager.GetString("ScheduledJobType_Compliance", resourceCulture);
            }
        }
        
        public static string ScheduledJobType_Reports {
            get {
                return ResourceManager.GetString("ScheduledJobType_Reports", resourceCulture);
            }
        }
        
        public static string ScheduleMonitor {
            get {
                return ResourceManager.GetString("ScheduleMonitor", resourceCulture);
            }
        }
        
        public static string ScheduleRestore {
            get {
                return ResourceManager.GetString("ScheduleRestore", resourceCulture);
            }
        }
        
        public static string ScheduleUpdate {
            get {
                return ResourceManager.GetString("ScheduleUpdate", resourceCulture);
            }
        }
        
        public static string ScopeChanged {
            get {
                return ResourceManager.GetString("ScopeChanged", resourceCulture);
            }
        }
        
        public static string SCUnconfigured {
            get {
                return ResourceManager.GetString("SCUnconfigured", resourceCulture);
            }
        }
        
        public static string SCURLHidden {
            get {
                return ResourceManager.GetString("SCURLHidden", resourceCulture);
            }
        }
        
        public static string SearcCenterUrl {
            get {
                return ResourceManager.GetString("SearcCenterUrl", resourceCulture);
            }
        }
        
        public static string SearchCenterResultPage {
            get {
                return ResourceManager.GetString("SearchCenterResultPage", resourceCulture);
            }
        }
        
        public static string SearchDD1 {
            get {
                return ResourceManager.GetString("SearchDD1", resourceCulture);
            }
        }
        
        public static string SearchDD2 {
            get {
                return ResourceManager.GetString("SearchDD2", resourceCulture);
            }
        }
        
        public static string SearchDD3 {
            get {
                return ResourceManager.GetString("SearchDD3", resourceCulture);
            }
        }
        
        public static string SearchDD4 {
            get {
                return ResourceManager.GetString("SearchDD4", resourceCulture);
            }
        }
        
        public static string SearchDD5 {
            get {
                return ResourceManager.GetString("SearchDD5", resourceCulture);
            }
        }
        
        public static string SearchDD6 {
            get {
                return ResourceManager.GetString("SearchDD6", resourceCulture);
            }
        }
        
        public static string SearchDD7 {
            get {
                return ResourceManager.GetString("SearchDD7", resourceCulture);
            }
        }
        
        public static string SearchNotUsed {
            get {
                return ResourceManager.GetString("SearchNotUsed", resourceCulture);
            }
        }
        
        public static string SearchSettings {
            get {
                return ResourceManager.GetString("SearchSettings", resourceCulture);
            }
        }
        
        public static string SearchTermExist {
            get {
                return ResourceManager.GetString("SearchTermExist", resourceCulture);
            }
        }
        
        public static string SearchTermNameSpecialChar {
            get {
                return ResourceManager.GetString("SearchTermNameSpecialChar", resourceCulture);
            }
        }
        
        public static string SearchTermNotDeletedMsg {
            get {
                return ResourceManager.GetString("SearchTermNotDeletedMsg", resourceCulture);
            }
        }
        
        public static string SearchUsed {
            get {
                return ResourceManager.GetString("SearchUsed", resourceCulture);
            }
        }
        
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        public static string Section {
            get {
                return ResourceManager.GetString("Section", resourceCulture);
            }
        }
        
        public static string SecurityRisk {
            get {
                return ResourceManager.GetString("SecurityRisk", resourceCulture);
            }
        }
        
        public static string SecuritySettings {
            get {
                return ResourceManager.GetString("SecuritySettings", resourceCulture);
            }
        }
        
        public static string SelCPGroupAlert {
            get {
                return ResourceManager.GetString("SelCPGroupAlert", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAction {
            get {
                return ResourceManager.GetString("SelectAction", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectBrowseBtnText {
            get {
                return ResourceManager.GetString("SelectBrowseBtnText", resourceCulture);
            }
        }
        
        public static string SelectCategory {
            get {
                return ResourceManager.GetString("SelectCategory", resourceCulture);
            }
        }
        
        public static string Selected {
            get {
                return ResourceManager.GetString("Selected", resourceCulture);
            }
        }
        
        public static string SelectedItems {
            get {
                return ResourceManager.GetString("SelectedItems", resourceCulture);
            }
        }
        
        public static string SelectFile {
            get {
                return ResourceManager.GetString("SelectFile", resourceCulture);
            }
        }
        
        public static string SelectingLstItmMsg {
            get {
                return ResourceManager.GetString("SelectingLstItmMsg", resourceCulture);
            }
        }
        
        public static string Selection {
            get {
                return ResourceManager.GetString("Selection", resourceCulture);
            }
        }
        
        public static string Selection_AddUserToGroup {
            get {
                return ResourceManager.GetString("Selection_AddUserToGroup", resourceCulture);
            }
        }
        
        public static string Selection_DuplicateSiteSecurity {
            get {
                return ResourceManager.GetString("Selection_DuplicateSiteSecurity", resourceCulture);
            }
        }
        
        public static string SelectNode {
            get {
                return ResourceManager.GetString("SelectNode", resourceCulture);
            }
        }
        
        public static string SelectPropertiesToDuplicateFrom {
            get {
                return ResourceManager.GetString("SelectPropertiesToDuplicateFrom", resourceCulture);
            }
        }
        
        public static string SelectRule {
            get {
                return ResourceManager.GetString("SelectRule", resourceCulture);
            }
        }
        
        public static string SelectSiteCollections {
            get {
                return ResourceManager.GetString("SelectSiteCollections", resourceCulture);
            }
        }
        
        public static string SelPermLevelAlert {
            get {
                return ResourceManager.GetString("SelPermLevelAlert", resourceCulture);
            }
        }
        
        public static string SelUnconfigured {
            get {
                return ResourceManager.GetString("SelUnconfigured", resourceCulture);
            }
        }
        
        public static string SendAlertsLabel {
            get {
                return ResourceManager.GetString("SendAlertsLabel", resourceCulture);
            }
        }
        
        public static string SendTo {
            get {
                return ResourceManager.GetString("SendTo", resourceCulture);
            }
        }
        
        public static string SensitiveContentManager {
            get {
                return ResourceManager.GetString("SensitiveContentManager", resourceCulture);
            }
        }
        
        public static string SensitiveContentMangerTempLicense {
            get {
                return ResourceManager.GetString("SensitiveContentMangerTempLicense", resourceCulture);
            }
        }
        
        public static string SensitiveContentSubmissionMaintenance {
            get {
                return ResourceManager.GetString("SensitiveContentSubmissionMaintenance", resourceCulture);
            }
        }
        
        public static string SentinentalReport {
            get {
                return ResourceManager.GetString("SentinentalReport", resourceCulture);
            }
        }
        
        public static string SentinentalSetup {
            get {
                return ResourceManager.GetString("SentinentalSetup", resourceCulture);
            }
        }
        
        public static string SeriesItem {
            get {
                return ResourceManager.GetString("SeriesItem", resourceCulture);
            }
        }
        
        public static string SeriesItemDescription {
            get {
                return ResourceManager.GetString("SeriesItemDescription", resourceCulture);
            }
        }
        
        public static string SeriesItemSettings {
            get {
                return ResourceManager.GetString("SeriesItemSettings", resourceCulture);
            }
        }
        
        public static string Servers {
            get {
                return ResourceManager.GetString("Servers", resourceCulture);
            }
        }
        
        public static string ServiceApplications {
            get {
                return ResourceManager.GetString("ServiceApplications", resourceCulture);
            }
        }
        
        public static string Services {
            get {
                return ResourceManager.GetString("Services", resourceCulture);
            }
        }
        
        public static string SessionTimedOut {
            get {
                return ResourceManager.GetString("SessionTimedOut", resourceCulture);
            }
        }
        
        public static string SetColumnMetadata {
            get {
                return ResourceManager.GetString("SetColumnMetadata", resourceCulture);
            }
        }
        
        public static string SetDirectPerm {
            get {
                return ResourceManager.GetString("SetDirectPerm", resourceCulture);
            }
        }
        
        public static string SetGroupPerm {
            get {
                return ResourceManager.GetString("SetGroupPerm", resourceCulture);
            }
        }
        
        public static string SetGroupPermCustomRole {
            get {
                return ResourceManager.GetString("SetGroupPermCustomRole", resourceCulture);
            }
        }
        
        public static string SetGroupPermRoleType {
            get {
                return ResourceManager.GetString("SetGroupPermRoleType", resourceCulture);
            }
        }
        
        public static string SetListPropertiesPageTitle {
            get {
                return ResourceManager.GetString("SetListPropertiesPageTitle", resourceCulture);
            }
        }
        
        public static string SetPermissions {
            get {
                return ResourceManager.GetString("SetPermissions", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNav {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNav", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNavDynamicLimit {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNavDynamicLimit", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNavPages {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNavPages", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNavSibling {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNavSibling", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNavSubsites {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNavSubsites", resourceCulture);
            }
        }
        
        public static string SetSiteProp_CurrentNavUnique {
            get {
                return ResourceManager.GetString("SetSiteProp_CurrentNavUnique", resourceCulture);
            }
        }
        
        public static string SetSiteProp_DisplayNavBelowCurrentSite {
            get {
                return ResourceManager.GetString("SetSiteProp_DisplayNavBelowCurrentSite", resourceCulture);
            }
        }
        
        public static string SetSiteProp_DisplaySameNavigation {
            get {
                return ResourceManager.GetString("SetSiteProp_DisplaySameNavigation", resourceCulture);
            }
        }
        
        public static string SetSiteProp_GlobalNavDynamicLimit {
            get {
                return ResourceManager.GetString("SetSiteProp_GlobalNavDynamicLimit", resourceCulture);
            }
        }
        
        public static string SetSiteProp_GlobalNavigation {
            get {
                return ResourceManager.GetString("SetSiteProp_GlobalNavigation", resourceCulture);
            }
        }
        
        public static string SetSiteProp_GlobalNavPages {
            get {
                return ResourceManager.GetString("SetSiteProp_GlobalNavPages", resourceCulture);
            }
        }
        
        public static string SetSiteProp_GlobalNavSubsites {
            get {
                return ResourceManager.GetString("SetSiteProp_GlobalNavSubsites", resourceCulture);
            }
        }
        
        public static string SetSiteProp_OfflineClientAvailability {
            get {
                return ResourceManager.GetString("SetSiteProp_OfflineClientAvailability", resourceCulture);
            }
        }
        
        public static string SetSiteProp_Ribbon {
            get {
                return ResourceManager.GetString("SetSiteProp_Ribbon", resourceCulture);
            }
        }
        
        public static string SetSiteProp_SortingOnPubSites {
            get {
                return ResourceManager.GetString("SetSiteProp_SortingOnPubSites", resourceCulture);
            }
        }
        
        public static string SetSiteProperties {
            get {
                return ResourceManager.GetString("SetSiteProperties", resourceCulture);
            }
        }
        
        public static string SettingGroupName {
            get {
                return ResourceManager.GetString("SettingGroupName", resourceCulture);
            }
        }
        
        public static string Severe {
            get {
                return ResourceManager.GetString("Severe", resourceCulture);
            }
        }
        
        public static string ShareListSetting {
            get {
                return ResourceManager.GetString("ShareListSetting", resourceCulture);
            }
        }
        
        public static string SharepointSummary {
            get {
                return ResourceManager.GetString("SharepointSummary", resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        public static string ShowAll {
            get {
                return ResourceManager.GetString("ShowAll", resourceCulture);
            }
        }
        
        public static string ShowAllOrphans {
            get {
                return ResourceManager.GetString("ShowAllOrphans", resourceCulture);
            }
        }
        
        public static string ShowPages {
            get {
                return ResourceManager.GetString("ShowPages", resourceCulture);
            }
        }
        
        public static string ShowPaneToolTip {
            get {
                return ResourceManager.GetString("ShowPaneToolTip", resourceCulture);
            }
        }
        
        public static string ShowSubsites {
            get {
                return ResourceManager.GetString("ShowSubsites", resourceCulture);
            }
        }
        
        public static string ShowthisSiteontheQuickLaunchoftheParentSite {
            get {
                return ResourceManager.GetString("ShowthisSiteontheQuickLaunchoftheParentSite", resourceCulture);
            }
        }
        
        public static string ShowToolTip {
            get {
                return ResourceManager.GetString("ShowToolTip", resourceCulture);
            }
        }
        
        public static string SIGHNOUT {
            get {
                return ResourceManager.GetString("SIGHNOUT", resourceCulture);
            }
        }
        
        public static string SIGNOUTTIP {
            get {
                return ResourceManager.GetString("SIGNOUTTIP", resourceCulture);
            }
        }
        
        public static string SingleUserAllowed {
            get {
                return ResourceManager.GetString("SingleUserAllowed", resourceCulture);
            }
        }
    }
}
