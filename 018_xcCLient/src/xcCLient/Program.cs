/*
 * Command-line and GUI entry point. If the first argument matches one of the known mode names,
 * ignoring case, it selects a setup task; otherwise the mode stays "standard". Before any mode
 * runs, the ControlPointURL and CPWebsiteURL app settings, when present, are written as SharePoint
 * farm properties. The modes edit config keys, grant rights to a service account under elevated
 * privileges, save settings to the configuration site, record license and farm information, or,
 * with no arguments, show the Activation form. Helper failures are mostly logged and raised
 * through LogAndThrow, while the viewpoint mode catches and logs its own.
 */
using System;
using System.Windows.Forms;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using xcActivation;
using xcStandardLib;

using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Details;
using Belvovan.CPCommon;
using System.Security.Principal;
using xcCLient;
using Belvovan.Lib;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Management;
using System.Diagnostics;

namespace xcClient
{
    static class Program
    {
        /// <summary>
        /// Key of the settings-list item read by GetFarmIDFromSettings.
        /// </summary>
        static string FarmIDSetting = "SharePointFarmID";
        const string CONN_STR_NAME = "xcAdminConnectionString";
        /// <summary>
        /// Relative file name edited by the setappsettingskey and setconnectionstring modes and by
        /// SaveAcctToConfig.
        /// </summary>
        const string CONFIG_FILE = "xcClient.exe.config";
        /// <summary>
        /// Name prefix matched by the WMI service query that finds the viewpoint account when none
        /// is passed.
        /// </summary>
        const string VIEWPOINT_SERVICE_NAME = "ViewPointCollector";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Stays "standard" unless args[0] names a mode. "standard" falls to the default
            // branch, which shows the form only when there are no arguments and otherwise reports
            // args[0] as invalid.
            string mode = "standard";
            string[] modes = {"dedicatedonline", "classic", "permissions", "license", 
                              "setappsettingskey", "setconnectionstring", "changemanager",
                              "viewpoint" };

            // Used only by the two modes that edit CONFIG_FILE.
            xcClientKeys configKeys = new xcClientKeys();

            
            int argscount = args.Count();
            // Only the first argument picks the mode, compared in lower case. For example,
            // "License" selects "license", while an unknown word leaves the mode as "standard".
            if (argscount >= 1 && modes.Contains(args[0].ToLower()))
            {
                mode = args[0].ToLower();
            }

            // Watch the naming: the variable CPWebsiteURL holds the ControlPointURL setting, and
            // WebSiteURL holds the CPWebsiteURL setting.
            string CPWebsiteURL = galsaRio.Logic.CoreCommon.getAppSettings("ControlPointURL");
            string WebSiteURL = galsaRio.Logic.CoreCommon.getAppSettings("CPWebsiteURL");

            // Runs for every mode, including the GUI and invalid-command paths, so any launch
            // updates the farm properties whenever these settings are set.
            if (!string.IsNullOrEmpty(CPWebsiteURL))
            {
                SPAccessC.SetFarmProperty("ControlPointWebAppURL", CPWebsiteURL);
            }

            if (!string.IsNullOrEmpty(WebSiteURL))
            {
                SPAccessC.SetFarmProperty("ControlPointSiteURL", WebSiteURL);
            }            

            switch (mode)
            {
                case "setappsettingskey":
                   // With fewer than three arguments this does nothing. Otherwise args[1] is the
                   // key and args[2] its new value, and the key must already exist in the file
                   // because SetKey never adds one.
                   if (argscount >= 3)
                   {
                       string key = args[1];
                       string value = args[2];

                       configKeys.SaveToAppSettingKey(CONFIG_FILE, key, value);
                   }
                   break;
                case "setconnectionstring":
                   // args[1] replaces the connectionString attribute of the
                   // xcAdminConnectionString entry; with no second argument nothing happens.
                   if (argscount >= 2)
                   {
                       string connstring = args[1];
                       configKeys.SetXCAdminConnectionString(CONFIG_FILE, connstring);
                   }
                   break;
                case "dedicatedonline":
                    {
                        string ApplicationServiceAccount = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationServiceAccount");
                        string BelvovanOperationsAccount = galsaRio.Logic.CoreCommon.getAppSettings("BelvovanOperationsAccount");
                        string ApplicationPort = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationPort");
                        string connectionString = CoreCommon.GetConnectionString(CONN_STR_NAME);

                        // Each exclusion is true only when its app setting is the text "true" in
                        // any case; anything else, including a missing setting, keeps that right
                        // granted.
                        bool noConfigDBRights = GetRightsExclusion("NoConfigDBRights");
                        bool noContentDBRights = GetRightsExclusion("NoContentDBRights");
                        bool noWebAppPolicyRights = GetRightsExclusion("NoWebAppPolicyRights");

                        // All required values are checked before the steps below; the first empty
                        // one is logged and thrown, so none of the dedicated setup runs when the
                        // config is incomplete.
                        AssureConfigParameterProvided(ApplicationServiceAccount, "ApplicationServiceAccount");
                        AssureConfigParameterProvided(BelvovanOperationsAccount, "BelvovanOperationsAccount");
                        AssureConfigParameterProvided(CPWebsiteURL, "ControlPointURL");
                        AssureConfigParameterProvided(ApplicationPort, "ApplicationPort");
                        AssureConfigParameterProvided(WebSiteURL, "CPWebsiteURL");
                        AssureConfigParameterProvided(connectionString, CONN_STR_NAME);
                        // Here the farm ID comes through SPAccessC; license mode reads it from
                        // SPFarm.Local instead.
                        string farmID = SPAccessC.GetFarmId().ToString();

                        SPFarm farm = SPAccessC.GetFarm();
                        // Only the server's Name is used afterwards, passed to ProcessLicense as
                        // the farm name written to the database.
                        SPServer spserver = new SPServer(Environment.MachineName, farm);

                        // Settings are saved first, then rights are granted. A throw in
                        // UpdatePermissions leaves the saved settings in place and skips the farm
                        // record.
                        SaveSettings(WebSiteURL, connectionString, ApplicationPort);
                        UpdatePermissions(ApplicationServiceAccount, CPWebsiteURL, true, noConfigDBRights, noContentDBRights, noWebAppPolicyRights);
                        // The string returned by Common.UpdateAdminConnectionString, not the
                        // configured one, is what gets written with the farm info.
                        string connection = Common.UpdateAdminConnectionString(connectionString);
                        // isDedicatedOnline set to true skips the license lookup, so this call
                        // only writes farm info.
                        ProcessLicense(ApplicationServiceAccount, CPWebsiteURL, WebSiteURL,
                                       farmID, spserver.Name, connection, true);
                    };
                    break;
                case "permissions":
                    {
                        string ApplicationServiceAccount = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationServiceAccount");

                        bool noConfigDBRights = GetRightsExclusion("NoConfigDBRights");
                        bool noContentDBRights = GetRightsExclusion("NoContentDBRights");
                        bool noWebAppPolicyRights = GetRightsExclusion("NoWebAppPolicyRights");
                        UpdatePermissions(ApplicationServiceAccount, CPWebsiteURL, true, noConfigDBRights, noContentDBRights, noWebAppPolicyRights);
                    };
                    break;
                case "license":
                    {
                        string ApplicationServiceAccount = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationServiceAccount");
                        // Unlike dedicatedonline, this path reads the farm from SPFarm.Local and
                        // passes a null connection string to the database write.
                        string farmID = SPFarm.Local.Id.ToString();

                        SPFarm farm = SPFarm.Local.Farm;
                        SPServer spserver = new SPServer(Environment.MachineName, farm);

                        ProcessLicense(ApplicationServiceAccount, CPWebsiteURL, WebSiteURL,
                                       farmID, spserver.Name, null, false);
                    }
                    break;
                case "classic":
                    {
                        // Saves settings only, with no rights or license changes; the same three
                        // values are required as in dedicatedonline.
                        string ApplicationPort = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationPort");
                        string connectionString = CoreCommon.GetConnectionString(CONN_STR_NAME);
                        AssureConfigParameterProvided(ApplicationPort, "ApplicationPort");
                        AssureConfigParameterProvided(WebSiteURL, "CPWebsiteURL");
                        AssureConfigParameterProvided(connectionString, CONN_STR_NAME);

                        SaveSettings(WebSiteURL, connectionString, ApplicationPort);
                    }
                    break;
                case "changemanager":
                    // Reads the same ApplicationServiceAccount setting as the other modes but
                    // grants app permissions instead of area rights.
                    string changeManagerAccount = galsaRio.Logic.CoreCommon.getAppSettings("ApplicationServiceAccount");
                    ChangeManagerRights(changeManagerAccount);
                    break;
                case "viewpoint":
                    try
                    {
                        // The account comes from args[1] or else from the WMI service lookup. A
                        // null URL and false for the event log restrict this mode to the rights
                        // update.
                        string ApplicationServiceAccount = GetApplicationServiceAccount(args);
                        bool noConfigDBRights = GetRightsExclusion("NoConfigDBRights");
                        bool noContentDBRights = GetRightsExclusion("NoContentDBRights");
                        bool noWebAppPolicyRights = GetRightsExclusion("NoWebAppPolicyRights");
                        UpdatePermissions(ApplicationServiceAccount, null, false, noConfigDBRights, noContentDBRights, noWebAppPolicyRights);
                    }
                    catch (Exception ex) { Log("ViewPoint:" + ex.ToString()); }
                    break;
                default:
                    // Reached for "standard" mode: no arguments opens the Activation form, and any
                    // unrecognised first argument shows an error box instead.
                    if (argscount == 0)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new Activation());
                    }
                    else
                    {
                        MessageBox.Show("Invalid command : " + args[0], "xcClient Error");
                    }
                    break;
            }            
        }

        /// <summary>
        /// args[1] is used as given unless it is empty, or starts with "S-" and contains no "/". In
        /// those cases the start account of the ViewPointCollector service is looked up; if that
        /// lookup also fails, the result is empty.
        /// </summary>
        private static string GetApplicationServiceAccount(string[] args)
        {
            string result = string.Empty;
            if (args.Count() >= 2)
            {
                result = args[1];
            }

            if (string.IsNullOrEmpty(result) || (result.StartsWith("S-") && result.IndexOf("/") == -1))
            {
                result = GetApplicationServiceAccount(VIEWPOINT_SERVICE_NAME);
            }

            return result;
        }

        /// <summary>
        /// Queries WMI for services whose Name starts with serviceName and returns the StartName of
        /// the first one enumerated. Backslashes and single quotes are escaped so the name fits
        /// inside the WQL string literal. Errors are logged and give an empty string.
        /// </summary>
        private static string GetApplicationServiceAccount(string serviceName)
        {
            string result = string.Empty;

            try
            {
                string escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher
                  (String.Format("SELECT * FROM win32_service WHERE Name like'{0}%'", escapedName)))
                using (ManagementObjectCollection services = searcher.Get())
                {
                    // The loop breaks after the first service, so with several matches the one
                    // returned depends on WMI enumeration order.
                    foreach (ManagementObject service in services)
                    {
                        using (service)
                        {
                            result = service.GetPropertyValue("StartName").ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) { Log(String.Format("Error in GetApplicationServiceAccount.  Reason: {0}", ex.Message)); } 
            return result;
        }

        /// <summary>
        /// Writes the message at Error level before throwing, so it reaches the trace even when the
        /// exception ends the process.
        /// </summary>
        private static void LogAndThrow(string msg)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, msg, LoggingUtil.GeneralTraceSwitch);
            throw new InvalidOperationException(msg);
        }

        private static void Log(string msg)
        {
         Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, msg, LoggingUtil.GeneralTraceSwitch);
        }

        /// <summary>
        /// Null and empty are both rejected; a value made only of spaces passes.
        /// </summary>
        private static void AssureConfigParameterProvided(string param, string key)
        {
            if (string.IsNullOrEmpty(param))
            {
                LogAndThrow(string.Format("Configuration parameter '{0}' is required.", key));
            }
        }

        /// <summary>
        /// Writes the account into the appSettings of CONFIG_FILE through ConfigKeys.SetKey; an
        /// empty account is ignored.
        /// </summary>
        private static void SaveAcctToConfig(string acct)
        {
            if (!string.IsNullOrEmpty(acct))
            {
                xcCLient.ConfigKeys config = new xcCLient.ConfigKeys();
                config.SetKey(CONFIG_FILE, "//appSettings", "ApplicationServiceAccount", acct);
            }
        }

        /// <summary>
        /// Outside dedicated mode, first requires a license value, throwing when none is found, and
        /// records license info against the farm ID and URL. Every path then writes the farm
        /// details to the database. The change-manager URL is read from the registry on each call.
        /// </summary>
        private static void ProcessLicense(string ApplicationServiceAccount, string ControlPointURL, string webSiteURL, 
                                           string farmID, string ConfigFarmName, string connectionString,
                                           bool isDedicatedOnline)
        {

            if (!isDedicatedOnline)
            {
                //////////////////////////License////////////////////////////////////
                BelvovanValue axVal;
                // A null value ends the run with an exception before anything is recorded.
                axVal = DeployActivation.GetBelvovanValue();

                if (axVal == null)
                {
                    LogAndThrow("No license found.");
                }
                Log("License found.");

                DeployActivation.RecordLicenseInfo(axVal, null, farmID, ControlPointURL);
                Log("License info recorded.");
            }

            string ChangeMangerURL = DeployActivation.GetChangeMangerURLFromRegistry();

            DeployActivation.WriteFarmToDB(webSiteURL, farmID, ConfigFarmName, connectionString, ChangeMangerURL);
            Log("Farm info recorded to DB.");
        }

        private static void UpdatePermissions(string ApplicationServiceAccount, string ControlPointURL, 
                                              bool isUsingEventLog = true, 
                                              bool noConfigDBRights = false, 
                                              bool noContentDBRights = false, 
                                              bool noWebAppPolicyRights = false)
        {
            // Rights are granted inside the elevated block; a failure throws from within it,
            // before the event-log steps below.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                Log("Running as User " + WindowsIdentity.GetCurrent().Name);
                // update area rights to service account
                bool success = Details1.UpdateRights(ApplicationServiceAccount, 
                    ControlPointURL, noConfigDBRights, noContentDBRights, noWebAppPolicyRights);

                if (!success)
                {
                    LogAndThrow("Couldn't assign rights to the accounts");
                }
                Log(String.Format("Assigned rights to {0}", ApplicationServiceAccount));
            });

            // The event-log changes run outside the elevated block; viewpoint mode passes false
            // and skips them.
            if (isUsingEventLog)
            {
                // update event log security
                Belvovan.Core.Logic.CPLog.EventLogSecurityModifier.AddUserToEventLogCustomSD("ControlPoint", ApplicationServiceAccount, Belvovan.Core.Logic.CPLog.EventLogSecurityModifier.AccessType.All);
                Belvovan.Core.Logic.CPLog.EventLogSecurityModifier.CreateSourceOrSubKeys("ControlPoint");
            }
        }

        private static void ChangeManagerRights(string ApplicationServiceAccount)
        {
            // Grants app permissions under elevated privileges; a false result is logged and
            // thrown.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                bool success = Details1.UpdateAppPermissions(ApplicationServiceAccount, null, null, false, false);

                if (!success)
                {
                    LogAndThrow("Couldn't assign rights to the service account");
                }
                Log(String.Format("Assigned rights to {0}", ApplicationServiceAccount));
            });
        }

        /// <summary>
        /// Both callers pass the CPWebsiteURL setting as CPWebsiteURL. Under elevated privileges it
        /// adds the connection string to the site's list and rewrites the inbound URL with the
        /// port. Only when RunningModeConfig is set does it also store that value as RunningMode.
        /// </summary>
        private static void SaveSettings(string CPWebsiteURL, string connectionString, string ApplicationPort)
        {
            string note = String.Empty;
            
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                string Description = "Sql Server connection string for the xcAdmin database";

                ConfigSetMethods.AddConnStringToList(CPWebsiteURL, connectionString, Description, note, true);
                Console.WriteLine(String.Format("Set connectionString: {0}", connectionString));

                ConfigSetMethods.ReplaceInboundCPUrl(CPWebsiteURL, ApplicationPort);
                Console.WriteLine(String.Format("ReplaceInboundCPUrl at {0} with port {1}", CPWebsiteURL, ApplicationPort));

                string mode = galsaRio.Logic.CoreCommon.getAppSettings("RunningModeConfig");
                if (!String.IsNullOrEmpty(mode))
                {
                    string instructions = "Mode ControlPoint is running in. \"D\" - dedicated, \"N\" -normal";
                    ConfigSetMethods.ReplaceSettingsListValue(CPWebsiteURL, "RunningMode", mode,
                                                              string.Empty, instructions,
                                                              string.Empty, false);
                }
            });
        }

        private static void VerifyChangeManager()
        {
            BelvovanValue axVal = null;
            try
            {
                // Any exception from reading the license stamp is shown in a message box and ends
                // the check.
                axVal = CPLicenseActivator.GetStamp("", Common.GetCPCurrentVersion(false), true);
            }
            catch (LicenseException ex)
            {
                MessageBox.Show(ex.Message, "Info");
                return;
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message, "Info");
                return;
            }

            // True when the change-manager feature code appears anywhere in Features; the user is
            // told to install it only when the registry also has no change-manager URL.
            bool foundChangeManager = axVal.Features.IndexOf(BelvovanValue.getFeature("ChangeManager")) >= 0;

            if (foundChangeManager && String.IsNullOrEmpty(DeployActivation.GetChangeMangerURLFromRegistry()))
            {
                MessageBox.Show("Please install Change Manager using the separate installer that was provided to you. Please contact Belvovan support if you have any questions.", "Info");
            }
        }

        /// <summary>
        /// Opens the site at the URL, finds the settings list and returns the Parameter Value of
        /// the SharePointFarmID item. A missing list or item throws InvalidOperationException, and
        /// the using blocks dispose the web and site on every path.
        /// </summary>
        private static string GetFarmIDFromSettings(string CPWebsiteURL)
        {
            using (SPSite site = new SPSite(CPWebsiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPList settings = ConfigSetMethods.GetConfigList(web, "ControlPoint Settings");
                    if (settings == null)
                    {
                        throw new InvalidOperationException(String.Format("{0} List not found", "ControlPoint Settings"));
                    }

                    SPListItem setting = ConfigSetMethods.GetListItemByValue(settings, null, FarmIDSetting);
                    if (setting == null)
                    {
                        throw new InvalidOperationException(String.Format("{0} Setting not found", FarmIDSetting));
                    }
                    return setting["Parameter Value"].ToString();
                }
            }
        }

        /// <summary>
        /// True only for "true" in any letter case, such as "True" or "TRUE"; "yes", "1", empty or
        /// missing all give false.
        /// </summary>
        public static bool GetRightsExclusion(string exclusion)
        {
            string noConfigDBRightsStr = galsaRio.Logic.CoreCommon.getAppSettings(exclusion);
            bool noConfigDBRights = (!string.IsNullOrEmpty(noConfigDBRightsStr)
                                     && noConfigDBRightsStr.ToLower() == "true");

            return noConfigDBRights;
        }
    }
}
