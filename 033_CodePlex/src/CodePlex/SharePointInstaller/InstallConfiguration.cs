using System;
using System.Configuration;
using System.Text.RegularExpressions;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The installer's settings: the appSettings of ControlPointInstall.exe.config in the working
    /// folder (the file InstallKeys writes), read afresh on each access, and the values of the
    /// current run.
    /// </summary>
    public static class InstallConfiguration
    {
        private static string deployHelpFiles;
        private static string deployBelvovanFeatures;

        public static string ConfigFileName
        {
            get { return "ControlPointInstall.exe.config"; }
        }

        /// <summary>The appSettings value of key, or "" when the file or key is missing.</summary>
        private static string GetValue(string key)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = ConfigFileName;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            KeyValueConfigurationElement element = config.AppSettings.Settings[key];
            return element == null || element.Value == null ? "" : element.Value;
        }

        /// <summary>Replaces each {Key} with the setting Key; tokens without a setting stay.</summary>
        public static string FormatString(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }
            return Regex.Replace(text, @"\{(\w+)\}", m =>
            {
                string value = GetValue(m.Groups[1].Value);
                return value == "" ? m.Value : value;
            });
        }

        public static string ControlPointURL { get { return GetValue("ControlPointURL"); } }

        public static int Port
        {
            get
            {
                int port;
                return Int32.TryParse(GetValue("ApplicationPort"), out port) ? port : 0;
            }
        }

        public static string CPWebsiteURL { get { return GetValue("CPWebsiteURL"); } }
        public static string CPSiteCollectionURL { get { return GetValue("CPSiteCollectionURL"); } }
        public static string ApplicationServiceAccount { get { return GetValue("ApplicationServiceAccount"); } }
        public static string SiteCollectionAdministratorAccount { get { return GetValue("SiteCollectionAdministratorAccount"); } }
        public static string Email { get { return GetValue("Email"); } }
        public static string SharePointContentDBServer { get { return GetValue("SharePointContentDBServer"); } }
        public static string SharePointContentDBName { get { return GetValue("SharePointContentDBName"); } }
        public static string SQLAuthentication { get { return GetValue("SQLAuthentication"); } }
        public static string ControlPointServiceDBServer { get { return GetValue("ControlPointServiceDBServer"); } }
        public static string ControlPointServiceDBUser { get { return GetValue("SQLUserLogin"); } }
        public static string MultiFarmInstall { get { return GetValue("MultiFarmInstall"); } }
        public static string SecondaryLogin { get { return GetValue("SecondaryLogin"); } }
        public static string SiteLanguage { get { return GetValue("SiteLanguage"); } }
        public static string Require { get { return GetValue("Require"); } }
        public static string DatePickerSkinDescription { get { return GetValue("DatePickerSkinDescription"); } }
        public static string InstallStatus { get { return GetValue("InstallStatus"); } }

        /// <summary>Set from the command line; the setting until then.</summary>
        public static string DeployHelpFiles
        {
            get { return deployHelpFiles ?? GetValue("DeployHelpFiles"); }
            set { deployHelpFiles = value; }
        }

        public static string DeployBelvovanFeatures
        {
            get { return deployBelvovanFeatures ?? GetValue("DeployBelvovanFeatures"); }
            set { deployBelvovanFeatures = value; }
        }

        /// <summary>The last SQL error of this run, the statement (or connection) it came from, and its number.</summary>
        public static string SQLErrorMessage { get; set; }
        public static string SQLLastLine { get; set; }
        public static int SQLInstallStatus { get; set; }
    }
}
