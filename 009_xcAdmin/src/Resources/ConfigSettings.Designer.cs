namespace Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "11.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ConfigSettings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ConfigSettings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.ConfigSettings", global::System.Reflection.Assembly.Load("App_GlobalResources"));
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AADActivityLevelEmailBody {
            get {
                return ResourceManager.GetString("AADActivityLevelEmailBody", resourceCulture);
            }
        }
        
        internal static string AADActivityLevelEmailSubject {
            get {
                return ResourceManager.GetString("AADActivityLevelEmailSubject", resourceCulture);
            }
        }
        
        internal static string ABORTDISCOVERY {
            get {
                return ResourceManager.GetString("ABORTDISCOVERY", resourceCulture);
            }
        }
        
        internal static string ABORTREPORTONERROR {
            get {
                return ResourceManager.GetString("ABORTREPORTONERROR", resourceCulture);
            }
        }
        
        internal static string ACTSECOVRW {
            get {
                return ResourceManager.GetString("ACTSECOVRW", resourceCulture);
            }
        }
        
        internal static string ADFSPROVIDER {
            get {
                return ResourceManager.GetString("ADFSPROVIDER", resourceCulture);
            }
        }
        
        internal static string ALTPROCESSINGADGROUPCLAIMS {
            get {
                return ResourceManager.GetString("ALTPROCESSINGADGROUPCLAIMS", resourceCulture);
            }
        }
        
        internal static string ANOMALOUSACTIVITYENABLED {
            get {
                return ResourceManager.GetString("ANOMALOUSACTIVITYENABLED", resourceCulture);
            }
        }
        
        internal static string ArchiveAuditLogConnectionString {
            get {
                return ResourceManager.GetString("ArchiveAuditLogConnectionString", resourceCulture);
            }
        }
        
        internal static string ArchiveAuditLogIncludedWebApplications {
            get {
                return ResourceManager.GetString("ArchiveAuditLogIncludedWebApplications", resourceCulture);
            }
        }
        
        internal static string ArchiveAuditLogProcessInterval {
            get {
                return ResourceManager.GetString("ArchiveAuditLogProcessInterval", resourceCulture);
            }
        }
        
        internal static string AUDITMAXDAYS {
            get {
                return ResourceManager.GetString("AUDITMAXDAYS", resourceCulture);
            }
        }
        
        internal static string AutomaticComplianceUpdateOfListItems {
            get {
                return ResourceManager.GetString("AutomaticComplianceUpdateOfListItems", resourceCulture);
            }
        }
        
        internal static string BADMIN {
            get {
                return ResourceManager.GetString("BADMIN", resourceCulture);
            }
        }
        
        internal static string BAOVERFA {
            get {
                return ResourceManager.GetString("BAOVERFA", resourceCulture);
            }
        }
        
        internal static string BAPreventDelete {
            get {
                return ResourceManager.GetString("BAPreventDelete", resourceCulture);
            }
        }
        
        internal static string BAPreventRealTime {
            get {
                return ResourceManager.GetString("BAPreventRealTime", resourceCulture);
            }
        }
        
        internal static string BAPreventScheduledEmail {
            get {
                return ResourceManager.GetString("BAPreventScheduledEmail", resourceCulture);
            }
        }
        
        internal static string BLANKSBACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("BLANKSBACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string BYPASSWINDOWSIDENTITY {
            get {
                return ResourceManager.GetString("BYPASSWINDOWSIDENTITY", resourceCulture);
            }
        }
        
        internal static string CACHEALTNAMES {
            get {
                return ResourceManager.GetString("CACHEALTNAMES", resourceCulture);
            }
        }
        
        internal static string CACHEDREP {
            get {
                return ResourceManager.GetString("CACHEDREP", resourceCulture);
            }
        }
        
        internal static string CACHEDSEARCH {
            get {
                return ResourceManager.GetString("CACHEDSEARCH", resourceCulture);
            }
        }
        
        internal static string CACHEDURATION {
            get {
                return ResourceManager.GetString("CACHEDURATION", resourceCulture);
            }
        }
        
        internal static string CACHEREPORT4 {
            get {
                return ResourceManager.GetString("CACHEREPORT4", resourceCulture);
            }
        }
        
        internal static string CALCCPRIGHTS {
            get {
                return ResourceManager.GetString("CALCCPRIGHTS", resourceCulture);
            }
        }
        
        internal static string COMMANDTIMEOUT {
            get {
                return ResourceManager.GetString("COMMANDTIMEOUT", resourceCulture);
            }
        }
        
        internal static string ComplianceAuthURL {
            get {
                return ResourceManager.GetString("ComplianceAuthURL", resourceCulture);
            }
        }
        
        internal static string ComplianceClientID {
            get {
                return ResourceManager.GetString("ComplianceClientID", resourceCulture);
            }
        }
        
        internal static string ComplianceMaxBatchSizeMB {
            get {
                return ResourceManager.GetString("ComplianceMaxBatchSizeMB", resourceCulture);
            }
        }
        
        internal static string ComplianceMildLevelThreatsEmailBody {
            get {
                return ResourceManager.GetString("ComplianceMildLevelThreatsEmailBody", resourceCulture);
            }
        }
        
        internal static string ComplianceModerateLevelThreatsEmailBody {
            get {
                return ResourceManager.GetString("ComplianceModerateLevelThreatsEmailBody", resourceCulture);
            }
        }
        
        internal static string ComplianceProfieId {
            get {
                return ResourceManager.GetString("ComplianceProfieId", resourceCulture);
            }
        }
        
        internal static string ComplianceProfileAPIMethod {
            get {
                return ResourceManager.GetString("ComplianceProfileAPIMethod", resourceCulture);
            }
        }
        
        internal static string ComplianceProfileID {
            get {
                return ResourceManager.GetString("ComplianceProfileID", resourceCulture);
            }
        }
        
        internal static string ComplianceProfileURL {
            get {
                return ResourceManager.GetString("ComplianceProfileURL", resourceCulture);
            }
        }
        
        internal static string ComplianceResultsURL {
            get {
                return ResourceManager.GetString("ComplianceResultsURL", resourceCulture);
            }
        }
        
        internal static string ComplianceSevereLevelThreatsEmailBody {
            get {
                return ResourceManager.GetString("ComplianceSevereLevelThreatsEmailBody", resourceCulture);
            }
        }
        
        internal static string ComplianceUploadURL {
            get {
                return ResourceManager.GetString("ComplianceUploadURL", resourceCulture);
            }
        }
        
        internal static string COPYIMPERSONATEUSER {
            get {
                return ResourceManager.GetString("COPYIMPERSONATEUSER", resourceCulture);
            }
        }
        
        internal static string COPYLIMSB {
            get {
                return ResourceManager.GetString("COPYLIMSB", resourceCulture);
            }
        }
        
        internal static string COPYMETADATA {
            get {
                return ResourceManager.GetString("COPYMETADATA", resourceCulture);
            }
        }
        
        internal static string COPYMOVEDEPC {
            get {
                return ResourceManager.GetString("COPYMOVEDEPC", resourceCulture);
            }
        }
        
        internal static string CPGroupMemberLimit {
            get {
                return ResourceManager.GetString("CPGroupMemberLimit", resourceCulture);
            }
        }
        
        internal static string CPPOLICYSUPERUSERS {
            get {
                return ResourceManager.GetString("CPPOLICYSUPERUSERS", resourceCulture);
            }
        }
        
        internal static string CSVDELIMITER {
            get {
                return ResourceManager.GetString("CSVDELIMITER", resourceCulture);
            }
        }
        
        internal static string CSVROWSATATIME {
            get {
                return ResourceManager.GetString("CSVROWSATATIME", resourceCulture);
            }
        }
        
        internal static string CSVTOFILE {
            get {
                return ResourceManager.GetString("CSVTOFILE", resourceCulture);
            }
        }
        
        internal static string DASHBOARDWAPEXCLUDE {
            get {
                return ResourceManager.GetString("DASHBOARDWAPEXCLUDE", resourceCulture);
            }
        }
        
        internal static string DATEPICKERSKIN {
            get {
                return ResourceManager.GetString("DATEPICKERSKIN", resourceCulture);
            }
        }
        
        internal static string DeepSearchSiteAdminRights {
            get {
                return ResourceManager.GetString("DeepSearchSiteAdminRights", resourceCulture);
            }
        }
        
        internal static string DEEPSITECOLLECTIONS {
            get {
                return ResourceManager.GetString("DEEPSITECOLLECTIONS", resourceCulture);
            }
        }
        
        internal static string DEVENV {
            get {
                return ResourceManager.GetString("DEVENV", resourceCulture);
            }
        }
        
        internal static string DISCOVERYDAYS {
            get {
                return ResourceManager.GetString("DISCOVERYDAYS", resourceCulture);
            }
        }
        
        internal static string DiscoveryEnabled {
            get {
                return ResourceManager.GetString("DiscoveryEnabled", resourceCulture);
            }
        }
        
        internal static string DISCOVERYRESUMELEVEL {
            get {
                return ResourceManager.GetString("DISCOVERYRESUMELEVEL", resourceCulture);
            }
        }
        
        internal static string DISCOVERYSLEEP {
            get {
                return ResourceManager.GetString("DISCOVERYSLEEP", resourceCulture);
            }
        }
        
        internal static string DISCOVERYTIMEOUT {
            get {
                return ResourceManager.GetString("DISCOVERYTIMEOUT", resourceCulture);
            }
        }
        
        internal static string DISCOVERYTIMERESTRICTION {
            get {
                return ResourceManager.GetString("DISCOVERYTIMERESTRICTION", resourceCulture);
            }
        }
        
        internal static string DISPLAYSINGLELISTITEMS {
            get {
                return ResourceManager.GetString("DISPLAYSINGLELISTITEMS", resourceCulture);
            }
        }
        
        internal static string DomainMapping {
            get {
                return ResourceManager.GetString("DomainMapping", resourceCulture);
            }
        }
        
        internal static string DONOTDELETEMIRRORTABLES {
            get {
                return ResourceManager.GetString("DONOTDELETEMIRRORTABLES", resourceCulture);
            }
        }
        
        internal static string DROPDOWNSKIN {
            get {
                return ResourceManager.GetString("DROPDOWNSKIN", resourceCulture);
            }
        }
        
        internal static string DUMPDISCOVERYRECORDS {
            get {
                return ResourceManager.GetString("DUMPDISCOVERYRECORDS", resourceCulture);
            }
        }
        
        internal static string DuplicateFilesReportLimit {
            get {
                return ResourceManager.GetString("DuplicateFilesReportLimit", resourceCulture);
            }
        }
        
        internal static string ENABLEIMPERSONATION {
            get {
                return ResourceManager.GetString("ENABLEIMPERSONATION", resourceCulture);
            }
        }
        
        internal static string ExcludedTrustedDomains {
            get {
                return ResourceManager.GetString("ExcludedTrustedDomains", resourceCulture);
            }
        }
        
        internal static string EXCLUDEDUSERS {
            get {
                return ResourceManager.GetString("EXCLUDEDUSERS", resourceCulture);
            }
        }
        
        internal static string ExcludedUsersAudit {
            get {
                return ResourceManager.GetString("ExcludedUsersAudit", resourceCulture);
            }
        }
        
        internal static string EXCLUDEWEBPARTS {
            get {
                return ResourceManager.GetString("EXCLUDEWEBPARTS", resourceCulture);
            }
        }
        
        internal static string FARMNAVIGATION {
            get {
                return ResourceManager.GetString("FARMNAVIGATION", resourceCulture);
            }
        }
        
        internal static string FORCEGC {
            get {
                return ResourceManager.GetString("FORCEGC", resourceCulture);
            }
        }
        
        internal static string FOREIGNAUTHORITIES {
            get {
                return ResourceManager.GetString("FOREIGNAUTHORITIES", resourceCulture);
            }
        }
        
        internal static string GETSTORAGEDIRECT {
            get {
                return ResourceManager.GetString("GETSTORAGEDIRECT", resourceCulture);
            }
        }
        
        internal static string GLOBALLSP {
            get {
                return ResourceManager.GetString("GLOBALLSP", resourceCulture);
            }
        }
        
        internal static string GLOBALLSPWAPS {
            get {
                return ResourceManager.GetString("GLOBALLSPWAPS", resourceCulture);
            }
        }
        
        internal static string GlobalSSP {
            get {
                return ResourceManager.GetString("GlobalSSP", resourceCulture);
            }
        }
        
        internal static string GlobalSSPWAPs {
            get {
                return ResourceManager.GetString("GlobalSSPWAPs", resourceCulture);
            }
        }
        
        internal static string GLOBALWASP {
            get {
                return ResourceManager.GetString("GLOBALWASP", resourceCulture);
            }
        }
        
        internal static string GLOBALWASPWAPS {
            get {
                return ResourceManager.GetString("GLOBALWASPWAPS", resourceCulture);
            }
        }
        
        internal static string GROUPCOLOR {
            get {
                return ResourceManager.GetString("GROUPCOLOR", resourceCulture);
            }
        }
        
        internal static string HEADERCOLOR {
            get {
                return ResourceManager.GetString("HEADERCOLOR", resourceCulture);
            }
        }
        
        internal static string HEADERFONTCOLOR {
            get {
                return ResourceManager.GetString("HEADERFONTCOLOR", resourceCulture);
            }
        }
        
        internal static string HideAllExceptions {
            get {
                return ResourceManager.GetString("HideAllExceptions", resourceCulture);
            }
        }
        
        internal static string HostedAuditLogReportList {
            get {
                return ResourceManager.GetString("HostedAuditLogReportList", resourceCulture);
            }
        }
        
        internal static string HOSTEDBUNCHSIZE {
            get {
                return ResourceManager.GetString("HOSTEDBUNCHSIZE", resourceCulture);
            }
        }
        
        internal static string HOSTEDCLIENTRUN {
            get {
                return ResourceManager.GetString("HOSTEDCLIENTRUN", resourceCulture);
            }
        }
        
        internal static string HostedExcludeURLs {
            get {
                return ResourceManager.GetString("HostedExcludeURLs", resourceCulture);
            }
        }
        
        internal static string HOSTEDKEEPRECORDS {
            get {
                return ResourceManager.GetString("HOSTEDKEEPRECORDS", resourceCulture);
            }
        }
        
        internal static string HOSTEDOPERATIONTIMEOUT {
            get {
                return ResourceManager.GetString("HOSTEDOPERATIONTIMEOUT", resourceCulture);
            }
        }
        
        internal static string HOSTEDUSERPREFIX {
            get {
                return ResourceManager.GetString("HOSTEDUSERPREFIX", resourceCulture);
            }
        }
        
        internal static string INBOUNDCONTROLPOINTURL {
            get {
                return ResourceManager.GetString("INBOUNDCONTROLPOINTURL", resourceCulture);
            }
        }
        
        internal static string INCLUDEONEDRIVEHIERARCHY {
            get {
                return ResourceManager.GetString("INCLUDEONEDRIVEHIERARCHY", resourceCulture);
            }
        }
        
        internal static string IncludeTextWhenScanning {
            get {
                return ResourceManager.GetString("IncludeTextWhenScanning", resourceCulture);
            }
        }
        
        internal static string INITSCREEN {
            get {
                return ResourceManager.GetString("INITSCREEN", resourceCulture);
            }
        }
        
        internal static string ISSCMBYTIMERJOBENABLED {
            get {
                return ResourceManager.GetString("ISSCMBYTIMERJOBENABLED", resourceCulture);
            }
        }
        
        internal static string ItemSecurityLevel {
            get {
                return ResourceManager.GetString("ItemSecurityLevel", resourceCulture);
            }
        }
        
        internal static string LEVEL1BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEL1BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEL1FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEL1FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEL1FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEL1FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEL1FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEL1FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEL1UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEL1UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LEVEl2BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl2BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl2FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEl2FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEl2FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEl2FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEl2FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl2FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl2UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEl2UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LEVEl3BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl3BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl3FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEl3FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEl3FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEl3FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEl3FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl3FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl3UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEl3UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LEVEl4BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl4BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl4FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEl4FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEl4FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEl4FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEl4FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl4FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl4UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEl4UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LEVEl5BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl5BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl5FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEl5FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEl5FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEl5FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEl5FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl5FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl5UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEl5UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LEVEl6BACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl6BACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl6FONTFAMILY {
            get {
                return ResourceManager.GetString("LEVEl6FONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LEVEl6FONTSIZE {
            get {
                return ResourceManager.GetString("LEVEl6FONTSIZE", resourceCulture);
            }
        }
        
        internal static string LEVEl6FOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LEVEl6FOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LEVEl6UNDERLINE {
            get {
                return ResourceManager.GetString("LEVEl6UNDERLINE", resourceCulture);
            }
        }
        
        internal static string LISTITEMSPERPAGE {
            get {
                return ResourceManager.GetString("LISTITEMSPERPAGE", resourceCulture);
            }
        }
        
        internal static string LITERALSBACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LITERALSBACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LITERALSFONTFAMILY {
            get {
                return ResourceManager.GetString("LITERALSFONTFAMILY", resourceCulture);
            }
        }
        
        internal static string LITERALSFONTSIZE {
            get {
                return ResourceManager.GetString("LITERALSFONTSIZE", resourceCulture);
            }
        }
        
        internal static string LITERALSFOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("LITERALSFOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string LITERALSUNDERLINE {
            get {
                return ResourceManager.GetString("LITERALSUNDERLINE", resourceCulture);
            }
        }
        
        internal static string MAXADMEMBERS {
            get {
                return ResourceManager.GetString("MAXADMEMBERS", resourceCulture);
            }
        }
        
        internal static string MaxAlertProcessingPeriod {
            get {
                return ResourceManager.GetString("MaxAlertProcessingPeriod", resourceCulture);
            }
        }
        
        internal static string MaxObjectsForSelection {
            get {
                return ResourceManager.GetString("MaxObjectsForSelection", resourceCulture);
            }
        }
        
        internal static string MaxParallelProcs {
            get {
                return ResourceManager.GetString("MaxParallelProcs", resourceCulture);
            }
        }
        
        internal static string MaxRequestItemsInFolder {
            get {
                return ResourceManager.GetString("MaxRequestItemsInFolder", resourceCulture);
            }
        }
        
        internal static string MAXSUBMIT {
            get {
                return ResourceManager.GetString("MAXSUBMIT", resourceCulture);
            }
        }
        
        internal static string MAXUSERSFORACTIONS {
            get {
                return ResourceManager.GetString("MAXUSERSFORACTIONS", resourceCulture);
            }
        }
        
        internal static string MOSS {
            get {
                return ResourceManager.GetString("MOSS", resourceCulture);
            }
        }
        
        internal static string MULTIFARMCHOOSE {
            get {
                return ResourceManager.GetString("MULTIFARMCHOOSE", resourceCulture);
            }
        }
        
        internal static string MULTIFARMREPORTDELAY {
            get {
                return ResourceManager.GetString("MULTIFARMREPORTDELAY", resourceCulture);
            }
        }
        
        internal static string MultipleProcesses {
            get {
                return ResourceManager.GetString("MultipleProcesses", resourceCulture);
            }
        }
        
        internal static string NAVCAP {
            get {
                return ResourceManager.GetString("NAVCAP", resourceCulture);
            }
        }
        
        internal static string NAVIGATIONMODE {
            get {
                return ResourceManager.GetString("NAVIGATIONMODE", resourceCulture);
            }
        }
        
        internal static string NODASHBOARD {
            get {
                return ResourceManager.GetString("NODASHBOARD", resourceCulture);
            }
        }
        
        internal static string OLDSTYLETOOLS {
            get {
                return ResourceManager.GetString("OLDSTYLETOOLS", resourceCulture);
            }
        }
        
        internal static string ONEDRIVEHIERARCHYLIMIT {
            get {
                return ResourceManager.GetString("ONEDRIVEHIERARCHYLIMIT", resourceCulture);
            }
        }
        
        internal static string OPERATIONTIMEOUT {
            get {
                return ResourceManager.GetString("OPERATIONTIMEOUT", resourceCulture);
            }
        }
        
        internal static string OrphanDeleteBatchSize {
            get {
                return ResourceManager.GetString("OrphanDeleteBatchSize", resourceCulture);
            }
        }
        
        internal static string OVERIDESCHEDULETIMERMINUTES {
            get {
                return ResourceManager.GetString("OVERIDESCHEDULETIMERMINUTES", resourceCulture);
            }
        }
        
        internal static string OVERRIDEWCFFILTER {
            get {
                return ResourceManager.GetString("OVERRIDEWCFFILTER", resourceCulture);
            }
        }
        
        internal static string ParallelProcs {
            get {
                return ResourceManager.GetString("ParallelProcs", resourceCulture);
            }
        }
        
        internal static string ParallelProcSites {
            get {
                return ResourceManager.GetString("ParallelProcSites", resourceCulture);
            }
        }
        
        internal static string PERMSBACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("PERMSBACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string PERMSFONTFAMILY {
            get {
                return ResourceManager.GetString("PERMSFONTFAMILY", resourceCulture);
            }
        }
        
        internal static string PERMSFONTSIZE {
            get {
                return ResourceManager.GetString("PERMSFONTSIZE", resourceCulture);
            }
        }
        
        internal static string PERMSFOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("PERMSFOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string PERMSUNDERLINE {
            get {
                return ResourceManager.GetString("PERMSUNDERLINE", resourceCulture);
            }
        }
        
        internal static string POLICYSERVICEURL {
            get {
                return ResourceManager.GetString("POLICYSERVICEURL", resourceCulture);
            }
        }
        
        internal static string POPUPDEFAULT {
            get {
                return ResourceManager.GetString("POPUPDEFAULT", resourceCulture);
            }
        }
        
        internal static string PostponeSecurityTrim {
            get {
                return ResourceManager.GetString("PostponeSecurityTrim", resourceCulture);
            }
        }
        
        internal static string PRELOADSITECACHE {
            get {
                return ResourceManager.GetString("PRELOADSITECACHE", resourceCulture);
            }
        }
        
        internal static string PREVENTDIRECTUSERPERMS {
            get {
                return ResourceManager.GetString("PREVENTDIRECTUSERPERMS", resourceCulture);
            }
        }
        
        internal static string PreventSetSCQuota {
            get {
                return ResourceManager.GetString("PreventSetSCQuota", resourceCulture);
            }
        }
        
        internal static string PROCESSADGROUPBADMINS {
            get {
                return ResourceManager.GetString("PROCESSADGROUPBADMINS", resourceCulture);
            }
        }
        
        internal static string PROCESSADHIERARCHY {
            get {
                return ResourceManager.GetString("PROCESSADHIERARCHY", resourceCulture);
            }
        }
        
        internal static string PROCESSAUDITNAMES {
            get {
                return ResourceManager.GetString("PROCESSAUDITNAMES", resourceCulture);
            }
        }
        
        internal static string PWA_REPORTINGCONNECTIONSTRING {
            get {
                return ResourceManager.GetString("PWA_REPORTINGCONNECTIONSTRING", resourceCulture);
            }
        }
        
        internal static string READSQLFROMPATH {
            get {
                return ResourceManager.GetString("READSQLFROMPATH", resourceCulture);
            }
        }
        
        internal static string RELIABLEBASELINE {
            get {
                return ResourceManager.GetString("RELIABLEBASELINE", resourceCulture);
            }
        }
        
        internal static string REMOVELEGACYSC {
            get {
                return ResourceManager.GetString("REMOVELEGACYSC", resourceCulture);
            }
        }
        
        internal static string REPCAP {
            get {
                return ResourceManager.GetString("REPCAP", resourceCulture);
            }
        }
        
        internal static string REPLACENDASH {
            get {
                return ResourceManager.GetString("REPLACENDASH", resourceCulture);
            }
        }
        
        internal static string RequestCompletedEmailMessage {
            get {
                return ResourceManager.GetString("RequestCompletedEmailMessage", resourceCulture);
            }
        }
        
        internal static string RequestCompletedEmailSubject {
            get {
                return ResourceManager.GetString("RequestCompletedEmailSubject", resourceCulture);
            }
        }
        
        internal static string RequestCreatedEmailMessage {
            get {
                return ResourceManager.GetString("RequestCreatedEmailMessage", resourceCulture);
            }
        }
        
        internal static string RequestCreatedEmailSubject {
            get {
                return ResourceManager.GetString("RequestCreatedEmailSubject", resourceCulture);
            }
        }
        
        internal static string RequestRejectedEmailMessage {
            get {
                return ResourceManager.GetString("RequestRejectedEmailMessage", resourceCulture);
            }
        }
        
        internal static string RequestRejectedEmailSubject {
            get {
                return ResourceManager.GetString("RequestRejectedEmailSubject", resourceCulture);
            }
        }
        
        internal static string RESTRICTACTIVITY {
            get {
                return ResourceManager.GetString("RESTRICTACTIVITY", resourceCulture);
            }
        }
        
        internal static string RESTRICTCONTENT {
            get {
                return ResourceManager.GetString("RESTRICTCONTENT", resourceCulture);
            }
        }
        
        internal static string RESTRICTSL {
            get {
                return ResourceManager.GetString("RESTRICTSL", resourceCulture);
            }
        }
        
        internal static string RPTSECOVRW {
            get {
                return ResourceManager.GetString("RPTSECOVRW", resourceCulture);
            }
        }
        
        internal static string RSAADMIN {
            get {
                return ResourceManager.GetString("RSAADMIN", resourceCulture);
            }
        }
        
        internal static string RUNASYNC {
            get {
                return ResourceManager.GetString("RUNASYNC", resourceCulture);
            }
        }
        
        internal static string RUNNINGMODE {
            get {
                return ResourceManager.GetString("RUNNINGMODE", resourceCulture);
            }
        }
        
        internal static string RVSESSIONSKEPT {
            get {
                return ResourceManager.GetString("RVSESSIONSKEPT", resourceCulture);
            }
        }
        
        internal static string ScanOnCPPolicyAddOrUpdate {
            get {
                return ResourceManager.GetString("ScanOnCPPolicyAddOrUpdate", resourceCulture);
            }
        }
        
        internal static string SCHEDULEADDENABLED {
            get {
                return ResourceManager.GetString("SCHEDULEADDENABLED", resourceCulture);
            }
        }
        
        internal static string SCHEDULEDREPCAP {
            get {
                return ResourceManager.GetString("SCHEDULEDREPCAP", resourceCulture);
            }
        }
        
        internal static string SELECTBACKGROUNDCOLOR {
            get {
                return ResourceManager.GetString("SELECTBACKGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string SELECTFONTFAMILY {
            get {
                return ResourceManager.GetString("SELECTFONTFAMILY", resourceCulture);
            }
        }
        
        internal static string SELECTFONTSIZE {
            get {
                return ResourceManager.GetString("SELECTFONTSIZE", resourceCulture);
            }
        }
        
        internal static string SELECTFOREGROUNDCOLOR {
            get {
                return ResourceManager.GetString("SELECTFOREGROUNDCOLOR", resourceCulture);
            }
        }
        
        internal static string SELECTUNDERLINE {
            get {
                return ResourceManager.GetString("SELECTUNDERLINE", resourceCulture);
            }
        }
        
        internal static string SERVERTIMEOUT {
            get {
                return ResourceManager.GetString("SERVERTIMEOUT", resourceCulture);
            }
        }
        
        internal static string SharePointFarmID {
            get {
                return ResourceManager.GetString("SharePointFarmID", resourceCulture);
            }
        }
        
        internal static string SHOWADGROUPS {
            get {
                return ResourceManager.GetString("SHOWADGROUPS", resourceCulture);
            }
        }
        
        internal static string SHOWALLBASITES {
            get {
                return ResourceManager.GetString("SHOWALLBASITES", resourceCulture);
            }
        }
        
        internal static string ShowNoPermSPGroups {
            get {
                return ResourceManager.GetString("ShowNoPermSPGroups", resourceCulture);
            }
        }
        
        internal static string SHOWUNIQUEPERMONLY {
            get {
                return ResourceManager.GetString("SHOWUNIQUEPERMONLY", resourceCulture);
            }
        }
        
        internal static string SHOWURLASTITLE {
            get {
                return ResourceManager.GetString("SHOWURLASTITLE", resourceCulture);
            }
        }
        
        internal static string SiteAdminAD {
            get {
                return ResourceManager.GetString("SiteAdminAD", resourceCulture);
            }
        }
        
        internal static string SiteAdminCriteria {
            get {
                return ResourceManager.GetString("SiteAdminCriteria", resourceCulture);
            }
        }
        
        internal static string SiteAdminPermissionLevel {
            get {
                return ResourceManager.GetString("SiteAdminPermissionLevel", resourceCulture);
            }
        }
        
        internal static string SKIPCONFIGUSERSINAUTOADD {
            get {
                return ResourceManager.GetString("SKIPCONFIGUSERSINAUTOADD", resourceCulture);
            }
        }
        
        internal static string SKIPDISCOVERYOFPERMISSIONSVIAAD {
            get {
                return ResourceManager.GetString("SKIPDISCOVERYOFPERMISSIONSVIAAD", resourceCulture);
            }
        }
        
        internal static string SkipNotDoneMsg {
            get {
                return ResourceManager.GetString("SkipNotDoneMsg", resourceCulture);
            }
        }
        
        internal static string SKIPWAPPOLICYADHEIRARCHY {
            get {
                return ResourceManager.GetString("SKIPWAPPOLICYADHEIRARCHY", resourceCulture);
            }
        }
        
        internal static string SPEEDDISCOVERY {
            get {
                return ResourceManager.GetString("SPEEDDISCOVERY", resourceCulture);
            }
        }
        
        internal static string SPGROUPCAP {
            get {
                return ResourceManager.GetString("SPGROUPCAP", resourceCulture);
            }
        }
        
        internal static string SPUSERCAP {
            get {
                return ResourceManager.GetString("SPUSERCAP", resourceCulture);
            }
        }
        
        internal static string STARTADSEARCHFROMSPDOMAIN {
            get {
                return ResourceManager.GetString("STARTADSEARCHFROMSPDOMAIN", resourceCulture);
            }
        }
        
        internal static string STIMEOUT {
            get {
                return ResourceManager.GetString("STIMEOUT", resourceCulture);
            }
        }
        
        internal static string SUPERADMIN {
            get {
                return ResourceManager.GetString("SUPERADMIN", resourceCulture);
            }
        }
        
        internal static string Telemetry {
            get {
                return ResourceManager.GetString("Telemetry", resourceCulture);
            }
        }
        
        internal static string TELERIKOVERRIDEIMAGE {
            get {
                return ResourceManager.GetString("TELERIKOVERRIDEIMAGE", resourceCulture);
            }
        }
        
        internal static string TEMPLOCATION {
            get {
                return ResourceManager.GetString("TEMPLOCATION", resourceCulture);
            }
        }
        
        internal static string THEME {
            get {
                return ResourceManager.GetString("THEME", resourceCulture);
            }
        }
        
        internal static string TRACE_ARCHIVE_AUDIT_LOG {
            get {
                return ResourceManager.GetString("TRACE.ARCHIVE AUDIT LOG", resourceCulture);
            }
        }
        
        internal static string TRACE_COMPREHENSIVE_USER_REPORT {
            get {
                return ResourceManager.GetString("TRACE.COMPREHENSIVE USER REPORT", resourceCulture);
            }
        }
        
        internal static string TRACE_DATABASE_RECOVERY {
            get {
                return ResourceManager.GetString("TRACE.DATABASE RECOVERY", resourceCulture);
            }
        }
        
        internal static string TRACE_DATATIMING {
            get {
                return ResourceManager.GetString("TRACE.DATATIMING", resourceCulture);
            }
        }
        
        internal static string TRACE_GENERALTRACE {
            get {
                return ResourceManager.GetString("TRACE.GENERALTRACE", resourceCulture);
            }
        }
        
        internal static string TRACE_LICENSESWITCH {
            get {
                return ResourceManager.GetString("TRACE.LICENSESWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_LISTSPROCESSING {
            get {
                return ResourceManager.GetString("TRACE.LISTSPROCESSING", resourceCulture);
            }
        }
        
        internal static string TRACE_METADATASWITCH {
            get {
                return ResourceManager.GetString("TRACE.METADATASWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_NAVIGATION {
            get {
                return ResourceManager.GetString("TRACE.NAVIGATION", resourceCulture);
            }
        }
        
        internal static string TRACE_NAVIGATIONTIMING {
            get {
                return ResourceManager.GetString("TRACE.NAVIGATIONTIMING", resourceCulture);
            }
        }
        
        internal static string TRACE_PERMITTEDUSERSSWITCH {
            get {
                return ResourceManager.GetString("TRACE.PERMITTEDUSERSSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_POLICY {
            get {
                return ResourceManager.GetString("TRACE.POLICY", resourceCulture);
            }
        }
        
        internal static string TRACE_POWERSHELL {
            get {
                return ResourceManager.GetString("TRACE.POWERSHELL", resourceCulture);
            }
        }
        
        internal static string TRACE_SCHEDULING {
            get {
                return ResourceManager.GetString("TRACE.SCHEDULING", resourceCulture);
            }
        }
        
        internal static string TRACE_SENSITIVEDOCUMENTACTIVITYSWITCH {
            get {
                return ResourceManager.GetString("TRACE.SENSITIVEDOCUMENTACTIVITYSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_SET_LIST_PROPERTIES {
            get {
                return ResourceManager.GetString("TRACE.SET LIST PROPERTIES", resourceCulture);
            }
        }
        
        internal static string TRACE_SILVERLIGHT {
            get {
                return ResourceManager.GetString("TRACE.SILVERLIGHT", resourceCulture);
            }
        }
        
        internal static string TRACE_SITEACTIONS {
            get {
                return ResourceManager.GetString("TRACE.SITEACTIONS", resourceCulture);
            }
        }
        
        internal static string TRACE_SOCIALACTIVITYANALYSISSWITCH {
            get {
                return ResourceManager.GetString("TRACE.SOCIALACTIVITYANALYSISSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_SPACCESSSWITCH {
            get {
                return ResourceManager.GetString("TRACE.SPACCESSSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_SPACTDIRGROUPUSER {
            get {
                return ResourceManager.GetString("TRACE.SPACTDIRGROUPUSER", resourceCulture);
            }
        }
        
        internal static string TRACE_SPGROUPMANAGEMENTSWITCH {
            get {
                return ResourceManager.GetString("TRACE.SPGROUPMANAGEMENTSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_SPOBJECTPROPERTIES {
            get {
                return ResourceManager.GetString("TRACE.SPOBJECTPROPERTIES", resourceCulture);
            }
        }
        
        internal static string TRACE_STATSLIST {
            get {
                return ResourceManager.GetString("TRACE.STATSLIST", resourceCulture);
            }
        }
        
        internal static string TRACE_THREADIDSWITCH {
            get {
                return ResourceManager.GetString("TRACE.THREADIDSWITCH", resourceCulture);
            }
        }
        
        internal static string TRACE_TRAVERSEDETAILS {
            get {
                return ResourceManager.GetString("TRACE.TRAVERSEDETAILS", resourceCulture);
            }
        }
        
        internal static string TRACE_TRAVERSETIMING {
            get {
                return ResourceManager.GetString("TRACE.TRAVERSETIMING", resourceCulture);
            }
        }
        
        internal static string TRACE_WCFTRACE {
            get {
                return ResourceManager.GetString("TRACE.WCFTRACE", resourceCulture);
            }
        }
        
        internal static string TRACE_XCPAGESWITCH {
            get {
                return ResourceManager.GetString("TRACE.XCPAGESWITCH", resourceCulture);
            }
        }
        
        internal static string UICACHEDURATION {
            get {
                return ResourceManager.GetString("UICACHEDURATION", resourceCulture);
            }
        }
        
        internal static string URLEXCLUDE {
            get {
                return ResourceManager.GetString("URLEXCLUDE", resourceCulture);
            }
        }
        
        internal static string URLZONE {
            get {
                return ResourceManager.GetString("URLZONE", resourceCulture);
            }
        }
        
        internal static string USEACTIVITYDBDATES {
            get {
                return ResourceManager.GetString("USEACTIVITYDBDATES", resourceCulture);
            }
        }
        
        internal static string UseCleanedLoginNameInReports {
            get {
                return ResourceManager.GetString("UseCleanedLoginNameInReports", resourceCulture);
            }
        }
        
        internal static string USELARGEREPORTPAGING {
            get {
                return ResourceManager.GetString("USELARGEREPORTPAGING", resourceCulture);
            }
        }
        
        internal static string UseOperationsAccount {
            get {
                return ResourceManager.GetString("UseOperationsAccount", resourceCulture);
            }
        }
        
        internal static string USEOUTOFPROCSESSIONSTATE {
            get {
                return ResourceManager.GetString("USEOUTOFPROCSESSIONSTATE", resourceCulture);
            }
        }
        
        internal static string USEROLLTRACE {
            get {
                return ResourceManager.GetString("USEROLLTRACE", resourceCulture);
            }
        }
        
        internal static string USESHAREDALGORITHMTODISCOVERPERMISSIONS {
            get {
                return ResourceManager.GetString("USESHAREDALGORITHMTODISCOVERPERMISSIONS", resourceCulture);
            }
        }
        
        internal static string UseSQLAccount {
            get {
                return ResourceManager.GetString("UseSQLAccount", resourceCulture);
            }
        }
        
        internal static string WAPEXCLUDE {
            get {
                return ResourceManager.GetString("WAPEXCLUDE", resourceCulture);
            }
        }
        
        internal static string WEBPAGESLIMIT {
            get {
                return ResourceManager.GetString("WEBPAGESLIMIT", resourceCulture);
            }
        }
        
        internal static string WorkflowAccount {
            get {
                return ResourceManager.GetString("WorkflowAccount", resourceCulture);
            }
        }
        
        internal static string WorkflowApprovedValue {
            get {
                return ResourceManager.GetString("WorkflowApprovedValue", resourceCulture);
            }
        }
        
        internal static string WorkflowName {
            get {
                return ResourceManager.GetString("WorkflowName", resourceCulture);
            }
        }
        
        internal static string WorkflowRejectedValue {
            get {
                return ResourceManager.GetString("WorkflowRejectedValue", resourceCulture);
            }
        }
        
        internal static string WorkflowsExcludeList {
            get {
                return ResourceManager.GetString("WorkflowsExcludeList", resourceCulture);
            }
        }
        
        internal static string WRITETOULS {
            get {
                return ResourceManager.GetString("WRITETOULS", resourceCulture);
            }
        }
        
        internal static string xcAdminConnectionString {
            get {
                return ResourceManager.GetString("xcAdminConnectionString", resourceCulture);
            }
        }
    }
}
