namespace InstallerChecks {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("InstallerChecks.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Accessible {
            get {
                return ResourceManager.GetString("Accessible", resourceCulture);
            }
        }
        
        internal static string ActAsPartOfOSDisabled {
            get {
                return ResourceManager.GetString("ActAsPartOfOSDisabled", resourceCulture);
            }
        }
        
        internal static string ActAsPartOfOSEnabled {
            get {
                return ResourceManager.GetString("ActAsPartOfOSEnabled", resourceCulture);
            }
        }
        
        internal static string AllowDownloadInfDocs {
            get {
                return ResourceManager.GetString("AllowDownloadInfDocs", resourceCulture);
            }
        }
        
        internal static string AntiVirusSettings {
            get {
                return ResourceManager.GetString("AntiVirusSettings", resourceCulture);
            }
        }
        
        internal static string AntivirusThreads {
            get {
                return ResourceManager.GetString("AntivirusThreads", resourceCulture);
            }
        }
        
        internal static string AntivirusTimeout {
            get {
                return ResourceManager.GetString("AntivirusTimeout", resourceCulture);
            }
        }
        
        internal static string BothAcctsSame {
            get {
                return ResourceManager.GetString("BothAcctsSame", resourceCulture);
            }
        }
        
        internal static string CleanInfDocs {
            get {
                return ResourceManager.GetString("CleanInfDocs", resourceCulture);
            }
        }
        
        internal static string ConnectionString {
            get {
                return ResourceManager.GetString("ConnectionString", resourceCulture);
            }
        }
        
        internal static string DbcreatorDisabled {
            get {
                return ResourceManager.GetString("DbcreatorDisabled", resourceCulture);
            }
        }
        
        internal static string DbcreatorEnabled {
            get {
                return ResourceManager.GetString("DbcreatorEnabled", resourceCulture);
            }
        }
        
        internal static string DomainAccountCheckException {
            get {
                return ResourceManager.GetString("DomainAccountCheckException", resourceCulture);
            }
        }
        
        internal static string DomainServiceAccount {
            get {
                return ResourceManager.GetString("DomainServiceAccount", resourceCulture);
            }
        }
        
        internal static string dotNetInstalled {
            get {
                return ResourceManager.GetString("dotNetInstalled", resourceCulture);
            }
        }
        
        internal static string dotNetNotInstalled {
            get {
                return ResourceManager.GetString("dotNetNotInstalled", resourceCulture);
            }
        }
        
        internal static string IncorrectFormat {
            get {
                return ResourceManager.GetString("IncorrectFormat", resourceCulture);
            }
        }
        
        internal static string IsAdministrator {
            get {
                return ResourceManager.GetString("IsAdministrator", resourceCulture);
            }
        }
        
        internal static string IsDotNetException {
            get {
                return ResourceManager.GetString("IsDotNetException", resourceCulture);
            }
        }
        
        internal static string IsFarmAdministrator {
            get {
                return ResourceManager.GetString("IsFarmAdministrator", resourceCulture);
            }
        }
        
        internal static string IsMemberOfAdministratorsGroupException {
            get {
                return ResourceManager.GetString("IsMemberOfAdministratorsGroupException", resourceCulture);
            }
        }
        
        internal static string IsNotAdministrator {
            get {
                return ResourceManager.GetString("IsNotAdministrator", resourceCulture);
            }
        }

        internal static string IsNotFarmAdministrator {
            get {
                return ResourceManager.GetString("IsNotFarmAdministrator", resourceCulture);
            }
        }

        internal static string LocalAccountError {
            get {
                return ResourceManager.GetString("LocalAccountError", resourceCulture);
            }
        }

        internal static string LocalAdminsException {
            get {
                return ResourceManager.GetString("LocalAdminsException", resourceCulture);
            }
        }

        internal static string LocalServiceAccount {
            get {
                return ResourceManager.GetString("LocalServiceAccount", resourceCulture);
            }
        }

        internal static string LoggedInAccount {
            get {
                return ResourceManager.GetString("LoggedInAccount", resourceCulture);
            }
        }

        internal static string NotAccessible {
            get {
                return ResourceManager.GetString("NotAccessible", resourceCulture);
            }
        }

        internal static string SA {
            get {
                return ResourceManager.GetString("SA", resourceCulture);
            }
        }

        internal static string ScanDownload {
            get {
                return ResourceManager.GetString("ScanDownload", resourceCulture);
            }
        }

        internal static string ScanUpload {
            get {
                return ResourceManager.GetString("ScanUpload", resourceCulture);
            }
        }

        internal static string SecurityadminDisabled {
            get {
                return ResourceManager.GetString("SecurityadminDisabled", resourceCulture);
            }
        }

        internal static string SecurityadminEnabled {
            get {
                return ResourceManager.GetString("SecurityadminEnabled", resourceCulture);
            }
        }

        internal static string ServiceAccount {
            get {
                return ResourceManager.GetString("ServiceAccount", resourceCulture);
            }
        }

        internal static string ServiceAccountBad {
            get {
                return ResourceManager.GetString("ServiceAccountBad", resourceCulture);
            }
        }

        internal static string ServiceAccountError {
            get {
                return ResourceManager.GetString("ServiceAccountError", resourceCulture);
            }
        }

        internal static string ServiceAccountException {
            get {
                return ResourceManager.GetString("ServiceAccountException", resourceCulture);
            }
        }

        internal static string ServiceAccountGood {
            get {
                return ResourceManager.GetString("ServiceAccountGood", resourceCulture);
            }
        }

        internal static string SPAntivirusDisabled {
            get {
                return ResourceManager.GetString("SPAntivirusDisabled", resourceCulture);
            }
        }
        
        internal static string SPAntivirusEnabled {
            get {
                return ResourceManager.GetString("SPAntivirusEnabled", resourceCulture);
            }
        }
        
        internal static string SQLAccountException {
            get {
                return ResourceManager.GetString("SQLAccountException", resourceCulture);
            }
        }
        
        internal static string SysadminDisabled {
            get {
                return ResourceManager.GetString("SysadminDisabled", resourceCulture);
            }
        }
        
        internal static string SysadminEnabled {
            get {
                return ResourceManager.GetString("SysadminEnabled", resourceCulture);
            }
        }
        
        internal static string UsageAnalysisDisabled {
            get {
                return ResourceManager.GetString("UsageAnalysisDisabled", resourceCulture);
            }
        }
        
        internal static string UsageAnalysisEnabled {
            get {
                return ResourceManager.GetString("UsageAnalysisEnabled", resourceCulture);
            }
        }
        
        internal static string UsageAnalysisError {
            get {
                return ResourceManager.GetString("UsageAnalysisError", resourceCulture);
            }
        }
        
        internal static string UsageAnalysisException {
            get {
                return ResourceManager.GetString("UsageAnalysisException", resourceCulture);
            }
        }
        
        internal static string ValidateFarmAdministrator {
            get {
                return ResourceManager.GetString("ValidateFarmAdministrator", resourceCulture);
            }
        }
        
        internal static string ValidateMemberLocalAdmins {
            get {
                return ResourceManager.GetString("ValidateMemberLocalAdmins", resourceCulture);
            }
        }
        
        internal static string ValidateServiceAccount {
            get {
                return ResourceManager.GetString("ValidateServiceAccount", resourceCulture);
            }
        }
    }
}
