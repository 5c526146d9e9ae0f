namespace Belvovan.CommonCore {
    public partial class xcAdminResources {
        
        public static string EnableDetachingPages {
            get {
                return ResourceManager.GetString("EnableDetachingPages", resourceCulture);
            }
        }
        
        public static string EnableEnterpriseKeywords {
            get {
                return ResourceManager.GetString("EnableEnterpriseKeywords", resourceCulture);
            }
        }
        
        public static string EnableManagingSiteURLStructure {
            get {
                return ResourceManager.GetString("EnableManagingSiteURLStructure", resourceCulture);
            }
        }
        
        public static string EnableQuickLunch {
            get {
                return ResourceManager.GetString("EnableQuickLunch", resourceCulture);
            }
        }
        
        public static string EnableRatings {
            get {
                return ResourceManager.GetString("EnableRatings", resourceCulture);
            }
        }
        
        public static string EnableSPDesigner {
            get {
                return ResourceManager.GetString("EnableSPDesigner", resourceCulture);
            }
        }
        
        public static string EnableTreeView {
            get {
                return ResourceManager.GetString("EnableTreeView", resourceCulture);
            }
        }
        
        public static string EncodedCriteria {
            get {
                return ResourceManager.GetString("EncodedCriteria", resourceCulture);
            }
        }
        
        public static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        public static string Enforce_Policy {
            get {
                return ResourceManager.GetString("Enforce_Policy", resourceCulture);
            }
        }
        
        public static string Enforce_Policy_Sync {
            get {
                return ResourceManager.GetString("Enforce_Policy_Sync", resourceCulture);
            }
        }
        
        public static string EnterMenuData {
            get {
                return ResourceManager.GetString("EnterMenuData", resourceCulture);
            }
        }
        
        public static string EnterpriseKeywordsSettings {
            get {
                return ResourceManager.GetString("EnterpriseKeywordsSettings", resourceCulture);
            }
        }
        
        public static string EnterSearch {
            get {
                return ResourceManager.GetString("EnterSearch", resourceCulture);
            }
        }
        
        public static string EnterTargetMenu {
            get {
                return ResourceManager.GetString("EnterTargetMenu", resourceCulture);
            }
        }
        
        public static string EnterValue {
            get {
                return ResourceManager.GetString("EnterValue", resourceCulture);
            }
        }
        
        public static string EnterWholeNumberMsg {
            get {
                return ResourceManager.GetString("EnterWholeNumberMsg", resourceCulture);
            }
        }
        
        public static string Entire_Website {
            get {
                return ResourceManager.GetString("Entire_Website", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorActivatingPolicy {
            get {
                return ResourceManager.GetString("ErrorActivatingPolicy", resourceCulture);
            }
        }
        
        public static string ErrorDeletingPolicy {
            get {
                return ResourceManager.GetString("ErrorDeletingPolicy", resourceCulture);
            }
        }
        
        public static string ErrorDeletingScope {
            get {
                return ResourceManager.GetString("ErrorDeletingScope", resourceCulture);
            }
        }
        
        public static string ErrorHappens {
            get {
                return ResourceManager.GetString("ErrorHappens", resourceCulture);
            }
        }
        
        public static string EventType {
            get {
                return ResourceManager.GetString("EventType", resourceCulture);
            }
        }
        
        public static string Exclude {
            get {
                return ResourceManager.GetString("Exclude", resourceCulture);
            }
        }
        
        public static string Exclude_FileName_AllBuiltIn {
            get {
                return ResourceManager.GetString("Exclude_FileName_AllBuiltIn", resourceCulture);
            }
        }
        
        public static string Exclude_FileName_None {
            get {
                return ResourceManager.GetString("Exclude_FileName_None", resourceCulture);
            }
        }
        
        public static string ExcludeDependencies {
            get {
                return ResourceManager.GetString("ExcludeDependencies", resourceCulture);
            }
        }
        
        public static string ExcludedFromDiscovery {
            get {
                return ResourceManager.GetString("ExcludedFromDiscovery", resourceCulture);
            }
        }
        
        public static string ExcludeExtensionsRequired {
            get {
                return ResourceManager.GetString("ExcludeExtensionsRequired", resourceCulture);
            }
        }
        
        public static string ExcludeUsers {
            get {
                return ResourceManager.GetString("ExcludeUsers", resourceCulture);
            }
        }
        
        public static string ExecuteXMLInstructions {
            get {
                return ResourceManager.GetString("ExecuteXMLInstructions", resourceCulture);
            }
        }
        
        public static string ExistTargetUser {
            get {
                return ResourceManager.GetString("ExistTargetUser", resourceCulture);
            }
        }
        
        public static string EXPIRES {
            get {
                return ResourceManager.GetString("EXPIRES", resourceCulture);
            }
        }
        
        public static string ExpressionNameExist {
            get {
                return ResourceManager.GetString("ExpressionNameExist", resourceCulture);
            }
        }
        
        public static string ExpressionNameRequired {
            get {
                return ResourceManager.GetString("ExpressionNameRequired", resourceCulture);
            }
        }
        
        public static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }
        
        public static string FailedRegexCheck {
            get {
                return ResourceManager.GetString("FailedRegexCheck", resourceCulture);
            }
        }
        
        public static string FailedScheduleList {
            get {
                return ResourceManager.GetString("FailedScheduleList", resourceCulture);
            }
        }
        
        public static string FailedTo {
            get {
                return ResourceManager.GetString("FailedTo", resourceCulture);
            }
        }
        
        public static string FailedToAddGroup {
            get {
                return ResourceManager.GetString("FailedToAddGroup", resourceCulture);
            }
        }
        
        public static string FailedToAddUser {
            get {
                return ResourceManager.GetString("FailedToAddUser", resourceCulture);
            }
        }
        
        public static string Farm {
            get {
                return ResourceManager.GetString("Farm", resourceCulture);
            }
        }
        
        public static string Farm_users {
            get {
                return ResourceManager.GetString("Farm_users", resourceCulture);
            }
        }
        
        public static string FarmCached {
            get {
                return ResourceManager.GetString("FarmCached", resourceCulture);
            }
        }
        
        public static string FarmGUIDIsEmpty {
            get {
                return ResourceManager.GetString("FarmGUIDIsEmpty", resourceCulture);
            }
        }
        
        public static string FarmIsDown {
            get {
                return ResourceManager.GetString("FarmIsDown", resourceCulture);
            }
        }
        
        public static string Farms {
            get {
                return ResourceManager.GetString("Farms", resourceCulture);
            }
        }
        
        public static string FarmsLimit {
            get {
                return ResourceManager.GetString("FarmsLimit", resourceCulture);
            }
        }
        
        public static string FarmSolutionsOnly {
            get {
                return ResourceManager.GetString("FarmSolutionsOnly", resourceCulture);
            }
        }
        
        public static string Favorites {
            get {
                return ResourceManager.GetString("Favorites", resourceCulture);
            }
        }
        
        public static string FavoritesMaint {
            get {
                return ResourceManager.GetString("FavoritesMaint", resourceCulture);
            }
        }
        
        public static string FavoritesMenu {
            get {
                return ResourceManager.GetString("FavoritesMenu", resourceCulture);
            }
        }
        
        public static string FIELDIGNORED {
            get {
                return ResourceManager.GetString("FIELDIGNORED", resourceCulture);
            }
        }
        
        public static string FileExist {
            get {
                return ResourceManager.GetString("FileExist", resourceCulture);
            }
        }
        
        public static string FILEINVALID {
            get {
                return ResourceManager.GetString("FILEINVALID", resourceCulture);
            }
        }
        
        public static string FileNameWrong {
            get {
                return ResourceManager.GetString("FileNameWrong", resourceCulture);
            }
        }
        
        public static string FileRemoved {
            get {
                return ResourceManager.GetString("FileRemoved", resourceCulture);
            }
        }
        
        public static string FileTransferFailure {
            get {
                return ResourceManager.GetString("FileTransferFailure", resourceCulture);
            }
        }
        
        public static string Finalizing {
            get {
                return ResourceManager.GetString("Finalizing", resourceCulture);
            }
        }
        
        public static string Find {
            get {
                return ResourceManager.GetString("Find", resourceCulture);
            }
        }
        
        public static string FinishConfiguration {
            get {
                return ResourceManager.GetString("FinishConfiguration", resourceCulture);
            }
        }
        
        public static string FirstDayofWeek {
            get {
                return ResourceManager.GetString("FirstDayofWeek", resourceCulture);
            }
        }
        
        public static string FirstWeekofYear {
            get {
                return ResourceManager.GetString("FirstWeekofYear", resourceCulture);
            }
        }
        
        public static string FOLDER {
            get {
                return ResourceManager.GetString("FOLDER", resourceCulture);
            }
        }
        
        public static string FolderPath {
            get {
                return ResourceManager.GetString("FolderPath", resourceCulture);
            }
        }
        
        public static string FolderSettings {
            get {
                return ResourceManager.GetString("FolderSettings", resourceCulture);
            }
        }
        
        public static string For {
            get {
                return ResourceManager.GetString("For", resourceCulture);
            }
        }
        
        public static string FOREST_NoDomainNameSuffix {
            get {
                return ResourceManager.GetString("FOREST_NoDomainNameSuffix", resourceCulture);
            }
        }
        
        public static string FOREST_RecordEntered {
            get {
                return ResourceManager.GetString("FOREST_RecordEntered", resourceCulture);
            }
        }
        
        public static string FOREST_RecordInvalid {
            get {
                return ResourceManager.GetString("FOREST_RecordInvalid", resourceCulture);
            }
        }
        
        public static string FullControl {
            get {
                return ResourceManager.GetString("FullControl", resourceCulture);
            }
        }
        
        public static string FullControlUsers {
            get {
                return ResourceManager.GetString("FullControlUsers", resourceCulture);
            }
        }
        
        public static string FullDisoveryDone {
            get {
                return ResourceManager.GetString("FullDisoveryDone", resourceCulture);
            }
        }
        
        public static string GetWFAFromHomeFarmOnly {
            get {
                return ResourceManager.GetString("GetWFAFromHomeFarmOnly", resourceCulture);
            }
        }
        
        public static string GlobalAndWebApplicationDeployed {
            get {
                return ResourceManager.GetString("GlobalAndWebApplicationDeployed", resourceCulture);
            }
        }
        
        public static string GlobalDeployed {
            get {
                return ResourceManager.GetString("GlobalDeployed", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource10 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource10", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource11 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource11", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource12 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource12", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource13 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource13", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource14 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource14", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource15 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource15", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource16 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource16", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource17 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource17", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource18 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource18", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource19 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource19", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource2 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource2", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource20 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource20", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource4 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource4", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource8 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource8", resourceCulture);
            }
        }
        
        public static string GridBoundColumnResource9 {
            get {
                return ResourceManager.GetString("GridBoundColumnResource9", resourceCulture);
            }
        }
        
        public static string GroupPermFound {
            get {
                return ResourceManager.GetString("GroupPermFound", resourceCulture);
            }
        }
        
        public static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        public static string GroupsAndUsers {
            get {
                return ResourceManager.GetString("GroupsAndUsers", resourceCulture);
            }
        }
        
        public static string GrpMgr_AlreadyInAnotherAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_AlreadyInAnotherAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_AlreadyInThisAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_AlreadyInThisAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_AssocDeleted {
            get {
                return ResourceManager.GetString("GrpMgr_AssocDeleted", resourceCulture);
            }
        }
        
        public static string GrpMgr_AssocDissolved {
            get {
                return ResourceManager.GetString("GrpMgr_AssocDissolved", resourceCulture);
            }
        }
        
        public static string GrpMgr_CouldNotFindModel {
            get {
                return ResourceManager.GetString("GrpMgr_CouldNotFindModel", resourceCulture);
            }
        }
        
        public static string GrpMgr_DeleteAssocConfirmMsg {
            get {
                return ResourceManager.GetString("GrpMgr_DeleteAssocConfirmMsg", resourceCulture);
            }
        }
        
        public static string GrpMgr_DeleteAssocTitle {
            get {
                return ResourceManager.GetString("GrpMgr_DeleteAssocTitle", resourceCulture);
            }
        }
        
        public static string GrpMgr_DeleteDependentConfirmMsg {
            get {
                return ResourceManager.GetString("GrpMgr_DeleteDependentConfirmMsg", resourceCulture);
            }
        }
        
        public static string GrpMgr_DeleteDependentTitle {
            get {
                return ResourceManager.GetString("GrpMgr_DeleteDependentTitle", resourceCulture);
            }
        }
        
        public static string GrpMgr_DependantAlreadyInUse {
            get {
                return ResourceManager.GetString("GrpMgr_DependantAlreadyInUse", resourceCulture);
            }
        }
        
        public static string GrpMgr_DependantDeleted {
            get {
                return ResourceManager.GetString("GrpMgr_DependantDeleted", resourceCulture);
            }
        }
        
        public static string GrpMgr_DependantDisconnected {
            get {
                return ResourceManager.GetString("GrpMgr_DependantDisconnected", resourceCulture);
            }
        }
        
        public static string GrpMgr_DisconnectConfirmMsg {
            get {
                return ResourceManager.GetString("GrpMgr_DisconnectConfirmMsg", resourceCulture);
            }
        }
        
        public static string GrpMgr_DisconnectionFailed {
            get {
                return ResourceManager.GetString("GrpMgr_DisconnectionFailed", resourceCulture);
            }
        }
        
        public static string GrpMgr_DisconnectTitle {
            get {
                return ResourceManager.GetString("GrpMgr_DisconnectTitle", resourceCulture);
            }
        }
        
        public static string GrpMgr_DissolveAssocConfirmMsg {
            get {
                return ResourceManager.GetString("GrpMgr_DissolveAssocConfirmMsg", resourceCulture);
            }
        }
        
        public static string GrpMgr_DissolveAssocTitle {
            get {
                return ResourceManager.GetString("GrpMgr_DissolveAssocTitle", resourceCulture);
            }
        }
        
        public static string GrpMgr_FailedAdoptDependant {
            get {
                return ResourceManager.GetString("GrpMgr_FailedAdoptDependant", resourceCulture);
            }
        }
        
        public static string GrpMgr_FailedCreateAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_FailedCreateAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_FailedCreateNewGroup {
            get {
                return ResourceManager.GetString("GrpMgr_FailedCreateNewGroup", resourceCulture);
            }
        }
        
        public static string GrpMgr_FailedDeleteAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_FailedDeleteAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_FailedDissolveAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_FailedDissolveAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_GroupAdded {
            get {
                return ResourceManager.GetString("GrpMgr_GroupAdded", resourceCulture);
            }
        }
        
        public static string GrpMgr_GroupAlreadyInUseAux {
            get {
                return ResourceManager.GetString("GrpMgr_GroupAlreadyInUseAux", resourceCulture);
            }
        }
        
        public static string GrpMgr_GroupInSameSiteColl {
            get {
                return ResourceManager.GetString("GrpMgr_GroupInSameSiteColl", resourceCulture);
            }
        }
        
        public static string GrpMgr_GroupSyncFailed {
            get {
                return ResourceManager.GetString("GrpMgr_GroupSyncFailed", resourceCulture);
            }
        }
        
        public static string GrpMgr_GroupSynchronized {
            get {
                return ResourceManager.GetString("GrpMgr_GroupSynchronized", resourceCulture);
            }
        }
        
        public static string GrpMgr_InheritedSitePerm {
            get {
                return ResourceManager.GetString("GrpMgr_InheritedSitePerm", resourceCulture);
            }
        }
        
        public static string GrpMgr_InvalidMasterSelection {
            get {
                return ResourceManager.GetString("GrpMgr_InvalidMasterSelection", resourceCulture);
            }
        }
        
        public static string GrpMgr_InvalidMemberSelection {
            get {
                return ResourceManager.GetString("GrpMgr_InvalidMemberSelection", resourceCulture);
            }
        }
        
        public static string GrpMgr_MasterGroupAlreadyInUse {
            get {
                return ResourceManager.GetString("GrpMgr_MasterGroupAlreadyInUse", resourceCulture);
            }
        }
        
        public static string GrpMgr_ModelGroupNotFound {
            get {
                return ResourceManager.GetString("GrpMgr_ModelGroupNotFound", resourceCulture);
            }
        }
        
        public static string GrpMgr_MultipleNewDependants {
            get {
                return ResourceManager.GetString("GrpMgr_MultipleNewDependants", resourceCulture);
            }
        }
        
        public static string GrpMgr_MultipleNewLinkedmembers {
            get {
                return ResourceManager.GetString("GrpMgr_MultipleNewLinkedmembers", resourceCulture);
            }
        }
        
        public static string GrpMgr_NewAssocCreated {
            get {
                return ResourceManager.GetString("GrpMgr_NewAssocCreated", resourceCulture);
            }
        }
        
        public static string GrpMgr_NewAssocCreatedNext {
            get {
                return ResourceManager.GetString("GrpMgr_NewAssocCreatedNext", resourceCulture);
            }
        }
        
        public static string GrpMgr_NoDependentGroupActivity {
            get {
                return ResourceManager.GetString("GrpMgr_NoDependentGroupActivity", resourceCulture);
            }
        }
        
        public static string GrpMgr_NoDependentGroups {
            get {
                return ResourceManager.GetString("GrpMgr_NoDependentGroups", resourceCulture);
            }
        }
        
        public static string GrpMgr_NoValidGroupSelected {
            get {
                return ResourceManager.GetString("GrpMgr_NoValidGroupSelected", resourceCulture);
            }
        }
        
        public static string GrpMgr_OneNewDependant {
            get {
                return ResourceManager.GetString("GrpMgr_OneNewDependant", resourceCulture);
            }
        }
        
        public static string GrpMgr_ReferencedAssocNotFound {
            get {
                return ResourceManager.GetString("GrpMgr_ReferencedAssocNotFound", resourceCulture);
            }
        }
        
        public static string GrpMgr_SelectAssocFirst {
            get {
                return ResourceManager.GetString("GrpMgr_SelectAssocFirst", resourceCulture);
            }
        }
        
        public static string GrpMgr_SelectedGroupAlreadyInUse {
            get {
                return ResourceManager.GetString("GrpMgr_SelectedGroupAlreadyInUse", resourceCulture);
            }
        }
        
        public static string GrpMgr_SelectGroupForNewAssoc {
            get {
                return ResourceManager.GetString("GrpMgr_SelectGroupForNewAssoc", resourceCulture);
            }
        }
        
        public static string GrpMgr_SelectOneSite {
            get {
                return ResourceManager.GetString("GrpMgr_SelectOneSite", resourceCulture);
            }
        }
        
        public static string GrpMgr_SelectSitesOrGroupsOnly {
            get {
                return ResourceManager.GetString("GrpMgr_SelectSitesOrGroupsOnly", resourceCulture);
            }
        }
        
        public static string GrpMgr_SiteInSameSiteColl {
            get {
                return ResourceManager.GetString("GrpMgr_SiteInSameSiteColl", resourceCulture);
            }
        }
        
        public static string GrpMgr_SynchronizationFailed {
            get {
                return ResourceManager.GetString("GrpMgr_SynchronizationFailed", resourceCulture);
            }
        }
        
        public static string GrpMgr_SyncNewDependentConfirmMsg {
            get {
                return ResourceManager.GetString("GrpMgr_SyncNewDependentConfirmMsg", resourceCulture);
            }
        }
        
        public static string GrpMgr_SyncNewDependentTitle {
            get {
                return ResourceManager.GetString("GrpMgr_SyncNewDependentTitle", resourceCulture);
            }
        }
        
        public static string GrpMgr_ThereAreConflictGroups {
            get {
                return ResourceManager.GetString("GrpMgr_ThereAreConflictGroups", resourceCulture);
            }
        }
        
        public static string GrpMgr_ThereAreConflictMemberGroups {
            get {
                return ResourceManager.GetString("GrpMgr_ThereAreConflictMemberGroups", resourceCulture);
            }
        }
        
        public static string GrpMgr_UserAdded {
            get {
                return ResourceManager.GetString("GrpMgr_UserAdded", resourceCulture);
            }
        }
        
        public static string GrpMgr_UserRemoved {
            get {
                return ResourceManager.GetString("GrpMgr_UserRemoved", resourceCulture);
            }
        }
        
        public static string GRPSEMPTY {
            get {
                return ResourceManager.GetString("GRPSEMPTY", resourceCulture);
            }
        }
        
        public static string GRPSFUNCTIONING {
            get {
                return ResourceManager.GetString("GRPSFUNCTIONING", resourceCulture);
            }
        }
        
        public static string GRPSUNUSED {
            get {
                return ResourceManager.GetString("GRPSUNUSED", resourceCulture);
            }
        }
        
        public static string Guest {
            get {
                return ResourceManager.GetString("Guest", resourceCulture);
            }
        }
        
        public static string hasPermissions {
            get {
                return ResourceManager.GetString("hasPermissions", resourceCulture);
            }
        }
        
        public static string Hidden {
            get {
                return ResourceManager.GetString("Hidden", resourceCulture);
            }
        }
        
        public static string Hide {
            get {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }
        
        public static string HidePaneToolTip {
            get {
                return ResourceManager.GetString("HidePaneToolTip", resourceCulture);
            }
        }
        
        public static string HideToolTip {
            get {
                return ResourceManager.GetString("HideToolTip", resourceCulture);
            }
        }
        
        public static string HijriDaysAdjustment {
            get {
                return ResourceManager.GetString("HijriDaysAdjustment", resourceCulture);
            }
        }
        
        public static string HOME {
            get {
                return ResourceManager.GetString("HOME", resourceCulture);
            }
        }
        
        public static string HomeFarm {
            get {
                return ResourceManager.GetString("HomeFarm", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string IfCheckedABackupOfTheDestination {
            get {
                return ResourceManager.GetString("IfCheckedABackupOfTheDestination", resourceCulture);
            }
        }
        
        public static string IfLinkContainsTitle {
            get {
                return ResourceManager.GetString("IfLinkContainsTitle", resourceCulture);
            }
        }
        
        public static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        public static string Immediate {
            get {
                return ResourceManager.GetString("Immediate", resourceCulture);
            }
        }
        
        public static string Inactive {
            get {
                return ResourceManager.GetString("Inactive", resourceCulture);
            }
        }
        
        public static string InactiveSiteCollCount {
            get {
                return ResourceManager.GetString("InactiveSiteCollCount", resourceCulture);
            }
        }
        
        public static string InactiveSitesCount {
            get {
                return ResourceManager.GetString("InactiveSitesCount", resourceCulture);
            }
        }
        
        public static string InactiveUsersCount {
            get {
                return ResourceManager.GetString("InactiveUsersCount", resourceCulture);
            }
        }
        
        public static string INCLUDE {
            get {
                return ResourceManager.GetString("INCLUDE", resourceCulture);
            }
        }
        
        public static string IncludeChildrenTooltip {
            get {
                return ResourceManager.GetString("IncludeChildrenTooltip", resourceCulture);
            }
        }
        
        public static string Included {
            get {
                return ResourceManager.GetString("Included", resourceCulture);
            }
        }
        
        public static string IncludeListWorkflow {
            get {
                return ResourceManager.GetString("IncludeListWorkflow", resourceCulture);
            }
        }
        
        public static string IncludePrimarySite {
            get {
                return ResourceManager.GetString("IncludePrimarySite", resourceCulture);
            }
        }
        
        public static string IncludeSelectedContentWorkflow {
            get {
                return ResourceManager.GetString("IncludeSelectedContentWorkflow", resourceCulture);
            }
        }
        
        public static string IncludeStamp {
            get {
                return ResourceManager.GetString("IncludeStamp", resourceCulture);
            }
        }
        
        public static string IncludeVersionsMustHaveAValue {
            get {
                return ResourceManager.GetString("IncludeVersionsMustHaveAValue", resourceCulture);
            }
        }
        
        public static string Incomplete {
            get {
                return ResourceManager.GetString("Incomplete", resourceCulture);
            }
        }
        
        public static string IncompleteWError {
            get {
                return ResourceManager.GetString("IncompleteWError", resourceCulture);
            }
        }
        
        public static string indefinitely {
            get {
                return ResourceManager.GetString("indefinitely", resourceCulture);
            }
        }
        
        public static string IndexASPxPageContent {
            get {
                return ResourceManager.GetString("IndexASPxPageContent", resourceCulture);
            }
        }
        
        public static string IndividualQuota {
            get {
                return ResourceManager.GetString("IndividualQuota", resourceCulture);
            }
        }
        
        public static string InheritFrom {
            get {
                return ResourceManager.GetString("InheritFrom", resourceCulture);
            }
        }
        
        public static string InitialScreenMessegeTitle {
            get {
                return ResourceManager.GetString("InitialScreenMessegeTitle", resourceCulture);
            }
        }
        
        public static string InitialSiteTemplateSameastheSourceSite {
            get {
                return ResourceManager.GetString("InitialSiteTemplateSameastheSourceSite", resourceCulture);
            }
        }
        
        public static string InProgress {
            get {
                return ResourceManager.GetString("InProgress", resourceCulture);
            }
        }
        
        public static string InUse {
            get {
                return ResourceManager.GetString("InUse", resourceCulture);
            }
        }
        
        public static string InvalidDraftsForMajorVersionLimit {
            get {
                return ResourceManager.GetString("InvalidDraftsForMajorVersionLimit", resourceCulture);
            }
        }
        
        public static string INVALIDFILESTRUCTURE {
            get {
                return ResourceManager.GetString("INVALIDFILESTRUCTURE", resourceCulture);
            }
        }
        
        public static string InvalidMajorVersionLimit {
            get {
                return ResourceManager.GetString("InvalidMajorVersionLimit", resourceCulture);
            }
        }
        
        public static string InvalidMajorVersionLimitRange {
            get {
                return ResourceManager.GetString("InvalidMajorVersionLimitRange", resourceCulture);
            }
        }
        
        public static string InvalidMinorVersionLimitRange {
            get {
                return ResourceManager.GetString("InvalidMinorVersionLimitRange", resourceCulture);
            }
        }
        
        public static string InvalidReassignUsers {
            get {
                return ResourceManager.GetString("InvalidReassignUsers", resourceCulture);
            }
        }
        
        public static string InvalidReUsableObjects {
            get {
                return ResourceManager.GetString("InvalidReUsableObjects", resourceCulture);
            }
        }
        
        public static string InvalidSourceSelection {
            get {
                return ResourceManager.GetString("InvalidSourceSelection", resourceCulture);
            }
        }
        
        public static string InvalidTermsetChosen {
            get {
                return ResourceManager.GetString("InvalidTermsetChosen", resourceCulture);
            }
        }
        
        public static string InvalidUsers {
            get {
                return ResourceManager.GetString("InvalidUsers", resourceCulture);
            }
        }
        
        public static string InvalidUsersOnPrem {
            get {
                return ResourceManager.GetString("InvalidUsersOnPrem", resourceCulture);
            }
        }
        
        public static string InvalidWildcardString {
            get {
                return ResourceManager.GetString("InvalidWildcardString", resourceCulture);
            }
        }
        
        public static string Irrelevant {
            get {
                return ResourceManager.GetString("Irrelevant", resourceCulture);
            }
        }
        
        public static string iscopiedtodestination {
            get {
                return ResourceManager.GetString("iscopiedtodestination", resourceCulture);
            }
        }
        
        public static string isnotexistatthedestinationsite {
            get {
                return ResourceManager.GetString("isnotexistatthedestinationsite", resourceCulture);
            }
        }
        
        public static string IsNotSupported {
            get {
                return ResourceManager.GetString("IsNotSupported", resourceCulture);
            }
        }
        
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        public static string ItemLevelPermissions {
            get {
                return ResourceManager.GetString("ItemLevelPermissions", resourceCulture);
            }
        }
        
        public static string ItemReclassificationDataChangedMsg {
            get {
                return ResourceManager.GetString("ItemReclassificationDataChangedMsg", resourceCulture);
            }
        }
        
        public static string ItemsDontHaveAtLeastMajorVrsn {
            get {
                return ResourceManager.GetString("ItemsDontHaveAtLeastMajorVrsn", resourceCulture);
            }
        }
        
        public static string itemtype_ACTION {
            get {
                return ResourceManager.GetString("itemtype_ACTION", resourceCulture);
            }
        }
        
        public static string itemtype_ACTIONFOLDER {
            get {
                return ResourceManager.GetString("itemtype_ACTIONFOLDER", resourceCulture);
            }
        }
        
        public static string itemtype_SPACTION {
            get {
                return ResourceManager.GetString("itemtype_SPACTION", resourceCulture);
            }
        }
        
        public static string itemtype_VAACTION {
            get {
                return ResourceManager.GetString("itemtype_VAACTION", resourceCulture);
            }
        }
        
        public static string JOBCOMPLETE {
            get {
                return ResourceManager.GetString("JOBCOMPLETE", resourceCulture);
            }
        }
        
        public static string JOBCOMPLETEERRORS {
            get {
                return ResourceManager.GetString("JOBCOMPLETEERRORS", resourceCulture);
            }
        }
        
        public static string JobHistory {
            get {
                return ResourceManager.GetString("JobHistory", resourceCulture);
            }
        }
        
        public static string JobName {
            get {
                return ResourceManager.GetString("JobName", resourceCulture);
            }
        }
        
        public static string JobNameBlank {
            get {
                return ResourceManager.GetString("JobNameBlank", resourceCulture);
            }
        }
        
        public static string Label_Bytes {
            get {
                return ResourceManager.GetString("Label_Bytes", resourceCulture);
            }
        }
        
        public static string Label_Days {
            get {
                return ResourceManager.GetString("Label_Days", resourceCulture);
            }
        }
        
        public static string Label_MB {
            get {
                return ResourceManager.GetString("Label_MB", resourceCulture);
            }
        }
    }
}
