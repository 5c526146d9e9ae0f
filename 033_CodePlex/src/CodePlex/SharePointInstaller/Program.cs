/*
 * Entry point for a SharePoint farm installer that a setup program starts with command-line
 * arguments. Main reads the first argument as an operation. Some operations do their work and
 * return an exit code at once: license checks, directory permissions, querying farm values into
 * appSettings of the installer config, writing one config key, and running SQL scripts. Install,
 * repair, modify and uninstall instead back up the deployed web.config and run a wizard form whose
 * pages are built from static fields parsed out of the later positional arguments. After a wizard
 * run whose status doesn't report failure, connection-string and other entries are written to the
 * site's settings list. The factory methods and InitializeSPForm read the statics, so they must
 * run after Main has parsed the arguments.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.Win32;
using Belvovan.Lib;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Diagnostics;

using Belvovan.Datalayer;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Holds the parsed command-line state in static fields, so the wizard pages built by the
    /// factory methods below see the same operation, password and flags that Main parsed.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Password from the fifth positional argument. It is handed to the form, system check and
        /// process controls, and an empty value blocks an install when the web application does not
        /// yet exist.
        /// </summary>
        static string m_strPsw;
        /// <summary>
        /// Raw fourth argument kept as given and passed to the form as installHelp, after its help
        /// and features flags have been extracted into InstallConfiguration.
        /// </summary>
        static string m_strInstallHelp;
        /// <summary>
        /// Operation from the first argument with any "+silent" suffix removed. "modify" is
        /// rewritten to "repair", and Main may later rewrite "install" to "repair" too.
        /// </summary>
        static string m_operation;
        /// <summary>
        /// True only when the operation was "modify". It exempts that repair from the
        /// web-application and password check and forces override when settings are written.
        /// </summary>
        static bool m_bModify;
        /// <summary>
        /// Set when the third argument equals "TRUE" in any case. It makes the settings list be
        /// rebuilt from the web.config backup and forces override.
        /// </summary>
        static bool m_bCreateListFromWebConfig;
        /// <summary>
        /// Second positional argument, shown in the form's version label.
        /// </summary>
        static string m_version;
        /// <summary>
        /// Override flag passed to AddConnStringToList. It is set by "modify", or later by
        /// m_bCreateListFromWebConfig.
        /// </summary>
        static bool m_bOverride;
        /// <summary>
        /// Set by a "+silent" suffix on the first argument. In silent mode the welcome page
        /// dismisses itself and the other pages receive the flag.
        /// </summary>
        static bool m_bSilentInstall;

        /// <summary>
        /// Windows Forms and the message boxes shown from Main need a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // First holds the deployed web.config path for the backup. It is later reused for the
            // service database server name that goes into the connection string.
            string webConf;
            // Keeps the full first argument, including any "+silent" suffix. It is checked at the
            // end to decide whether the inbound URL setting is updated.
            string argsAll = "";
            m_bModify = false;
            m_bSilentInstall = false;
            InstallKeys installKeys = new InstallKeys();
            // Process exit code. Most early-return operations leave it at 0. The SQL branch
            // replaces it with the query or script result, and the license branches return
            // GetLicense's 99 or -1 instead.
            int success = 0;
            bool isHosted = false;
            string stackTrace;

            try
            {
                string buffer;
                string strCA = "";
                string xcDBUser = "";
                string xcDBUserline = "";
                string cpDBServer = "";
                string sqlScript = "";
                string assemblyFilePath;

                m_bOverride = m_bCreateListFromWebConfig = false;
                m_strInstallHelp = m_strPsw = m_version = m_operation = "";

                // With no arguments there is no operation to run, so it warns and exits with 0.
                if (args.Length == 0)
                {
                    MessageBox.Show("This application must be run from Setup.exe. Please run setup.exe to install ControlPoint.", "Warning");
                    return success;
                }

                // Arguments are positional: index 0 is the operation, 1 the version, 2 the
                // create-list flag, 3 the help and features flags, 4 the password. Some operations
                // read later arguments themselves by advancing n, so the loop's later cases don't
                // see those.
                for (int n = 0; n < args.Length; n++)
                {
                    switch(n)
                    {
                        case 0:
                            m_operation = argsAll = args[n];
                            // Example: "install+silent" sets the silent flag and leaves
                            // m_operation as "install", while argsAll keeps the full text.
                            if (args[n].ToLower().Contains("+silent"))
                            {
                                m_bSilentInstall = true;
                                m_operation = m_operation.Substring(0, m_operation.IndexOf('+'));
                            }
                            // The license operations make sure the licensing runtime is configured
                            // first. They then return GetLicense's code (99 valid, -1 not) without
                            // showing the wizard.
                            if (m_operation.ToLower() == "checklicense")
                            {
                                // Ensure SLPS is installed...
                                if (!xcActivation.LicenseServices.VerifySLPSInstalled())
                                {
                                    xcActivation.LicenseServices.runSlpsRuntimeConfiguration();
                                }

                                return GetLicense();
                            }
                            else if (m_operation.ToLower() == "activatelicense")
                            {
                                // Ensure SLPS is installed...
                                if (!xcActivation.LicenseServices.VerifySLPSInstalled())
                                {
                                    xcActivation.LicenseServices.runSlpsRuntimeConfiguration();
                                }

                                // The default app domain's friendly name is the executable's file
                                // name, so cutting it at the last dot gives a process name; for
                                // example, "Install.exe" becomes "Install".
                                string myDllName = AppDomain.CurrentDomain.FriendlyName;
                                Process[] proccess = Process.GetProcessesByName(myDllName.Substring(0, myDllName.LastIndexOf('.')));
                                // The first matching process's main window handle is wrapped as
                                // the owner for the renewal UI. With no match, renewal is skipped
                                // and only the license check runs.
                                if (proccess.Length > 0)
                                {
                                    xcActivation.LicenseServices.RenewLicense(new WindowWrapper(proccess[0].MainWindowHandle));
                                }
                                return GetLicense();
                            }
                            else if (m_operation.ToLower() == "runsqlscript")
                            {
                                // Reads the next arguments in order: the script selector, the
                                // database server, a "hosted" marker, and a flag whose value
                                // "true" means a user and its line value follow. Each read indexes
                                // args directly, so too few arguments raise an exception that the
                                // outer catch handles.
                                sqlScript = args[++n].ToLower(); // sql script string "delete", "query", or name of actual script
                                cpDBServer = args[++n];   // ControlpointDBServer
                                isHosted = args[++n].ToLower().Equals("hosted");
                                // When the flag isn't "true", xcDBUser and xcDBUserline stay empty
                                // and ConnectToServer receives empty strings.
                                if (args[++n].ToLower().Equals("true"))
                                {
                                    xcDBUser = args[++n];
                                    xcDBUserline = args[++n];
                                }
                            }
                            else if (m_operation.ToLower() == "uacpermissions")
                            {
                                // Expects the target directory, then the account. Returns 0 when
                                // SetUacPermissions succeeds and 1 otherwise.
                                string target = args[++n];
                                string account = args[++n];
                                Trace.WriteLine("call uacpermissions - account: '" + account + "'; targetdir: '" + target + "'");
                                if (InstallProcessControl.SetUacPermissions(target, account))
                                {
                                    return success;
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            else if (m_operation == "xcGET_WAPS")
                            {
                                strCA = "";
                                // Passing true lets GetWAPS show messages. A null result is
                                // normalised to an empty string, so the FarmWAPS key is still
                                // written, holding "".
                                bool bShowMsg = true;
                                InstallerChecks.InstallChecks.GetWAPS(ref strCA, bShowMsg);
                                if (String.IsNullOrEmpty(strCA))
                                {
                                    strCA = "";
                                }
                                installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "FarmWAPS", strCA);
                                return success;
                            }
                            else if (m_operation == "xcGET_MPaths")
                            {
                                String pathList = "";
                                // The web application URL is the second argument. When it is
                                // empty, no PathList key is written at all.
                                String strWapUrl = args[1];
                                if (!String.IsNullOrEmpty(strWapUrl))
                                {
                                    pathList = InstallerChecks.InstallChecks.GetManagedPaths(strWapUrl);
                                    if (String.IsNullOrEmpty(pathList))
                                    {
                                        pathList = "";
                                    }
                                    installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "PathList", pathList);

                                }
                                return success;
                            }
                            else if (m_operation == "xcGET_CASA")
                            {
                                strCA = "";
                                // Same pattern as xcGET_WAPS but without the message flag; it
                                // stores the central administration service account.
                                InstallerChecks.InstallChecks.GetCASA(ref strCA);
                                if (String.IsNullOrEmpty(strCA))
                                {
                                    strCA = "";
                                }
                                installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "CentralAdminServiceAccount", strCA);
                                return success;
                            }
                            else if (m_operation == "xcSET_PORT")
                            {
                                Uri uri = new Uri(InstallConfiguration.ControlPointURL);
                                if (uri != null)
                                {
                                    string port = uri.Port.ToString();
                                    if (!String.IsNullOrEmpty(port))
                                    {
                                        installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "ApplicationPort", port);
                                        InstallProcessControl.TraceWrite("Set Configuration port as " + port);
                                    }
                                    else
                                    {
                                        InstallProcessControl.TraceWrite("Did not set Configuration port");
                                    }
                                }
                                return success;
                            }
                            else if (m_operation == "xcSET_SERVICEACCT")
                            {
                                string cpUrl = InstallConfiguration.ControlPointURL;
                                string serviceAccount = String.Empty;
                                if (!String.IsNullOrEmpty(cpUrl))
                                {
                                    // Looks up the web application at the configured URL and
                                    // stores its application pool identity. If the URL is empty or
                                    // no application is found, only a trace line is written.
                                    SPWebApplication webApp = SPWebApplication.Lookup(new Uri(cpUrl));
                                    if (webApp != null)
                                    {
                                        serviceAccount = webApp.ApplicationPool.Username;
                                    }
                                }

                                if (!String.IsNullOrEmpty(serviceAccount))
                                {
                                    installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "ApplicationServiceAccount", serviceAccount);
                                    InstallProcessControl.TraceWrite("Set Configuration ServiceAccount as " + serviceAccount);
                                }
                                else
                                {
                                    InstallProcessControl.TraceWrite("Web Application not found. Did not set Configuration ServiceAccount");
                                }
                                return success;
                            }
                            else if (m_operation == "xcIS_SYSADMIN_OR_FARMACCOUNT")
                            {
                                string machineName = InstallerChecks.InstallChecks.GetMachineName();
                                string username = WindowsIdentity.GetCurrent().Name;
                                string dbServer = args[1];
                                bool isSysAdminOrFarmAccount;
                                // Checks the SQL sysadmin role on the server named by the second
                                // argument first. It falls back to the farm-account check only
                                // when that returns false, and stores a lowercase "true" or
                                // "false".
                                isSysAdminOrFarmAccount = InstallerChecks.InstallChecks.HasSysAdminRole(username, dbServer);
                                if (!isSysAdminOrFarmAccount)
                                {
                                    isSysAdminOrFarmAccount = InstallerChecks.InstallChecks.IsFarmAccount();
                                }
                                installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", "IsSQLSysadminOrFarmAccount", isSysAdminOrFarmAccount.ToString().ToLower());
                                return success;
                            }
                            else if (m_operation.ToLower() == "genguid")
                            {
                                string farmGuid;
                                // The GUID lives under this local machine key, so later runs reuse
                                // it and write the same HOSTEDFARMGUID to appSettings.
                                string keyName = @"Software\Belvovan\ControlPointO365";
                                string valueName = "HOSTEDFARMGUID";

                                RegistryKey FarmGuidKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                                if (FarmGuidKey != null)
                                {
                                    farmGuid = (string)FarmGuidKey.GetValue(valueName);
                                }
                                else
                                {
                                    // A new GUID is created only when the key is missing; when the
                                    // key exists, its stored value is read as is.
                                    FarmGuidKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyName);
                                    farmGuid = Guid.NewGuid().ToString();
                                    FarmGuidKey.SetValue(valueName, farmGuid, RegistryValueKind.String);
                                }

                                installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", valueName, farmGuid);
                                buffer = "Configuration: key='" + valueName + "' ; value='" + farmGuid + "'";
                                InstallProcessControl.TraceWrite(buffer);
                                return success;
                            }
                            else if (m_operation.ToLower() == "config" && args.Length >= 3)
                            {
                                string strKey = args[1];
                                string strValue = String.Empty;
                                if (args.Length > 2)
                                {
                                    strValue = args[2];
                                }

                                try
                                {
                                    installKeys.SetKey(InstallConfiguration.ConfigFileName, "//appSettings", strKey, strValue);
                                    buffer = "Configuration: key='" + strKey + "' ; value='" + strValue + "'";
                                    InstallProcessControl.TraceWrite(buffer);
                                }
                                catch (Exception ex)
                                {
                                    buffer = "config operation failed for key: '" + strKey + "'; value: '' " + strValue + ". Exception:" + ex.ToString();
                                    installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", buffer, "Warning");
                                    InstallProcessControl.TraceWrite(buffer);
                                }
                                return success;
                            }
                            else if (m_operation.ToLower() == "modify")
                            {
                                // Modify runs the wizard as a repair. The flags skip the
                                // install-mode existence and password check and make settings be
                                // written with override.
                                m_operation = "repair";
                                m_bOverride = true;
                                m_bModify = true;
                            }
                            break;
                        case 1:
                            // Positional cases 1 to 4 feed the wizard; operations that return
                            // inside case 0 never reach them.
                            m_version = args[n];
                            break;
                        case 2:
                            // "true" in any case enables the flag; any other value leaves it
                            // false.
                            if (args[n].ToUpper() == "TRUE")
                            {
                                m_bCreateListFromWebConfig = true;
                            }
                            break;
                        case 3:
                            // "donotdeployhelp" is tested first because it contains "deployhelp".
                            // In the other order, a do-not flag would turn on deployment, for
                            // example "donotdeployhelp" would set "true" instead of "false".
                            if (args[n].ToLower().Contains("donotdeployhelp"))
                            {
                                InstallConfiguration.DeployHelpFiles = "false";
                            }
                            else if (args[n].ToLower().Contains("deployhelp"))
                            {
                                InstallConfiguration.DeployHelpFiles = "true";
                            }
                            else
                            {
                                InstallConfiguration.DeployHelpFiles = "false";  // not defined - so default to false
                            }
                            // The features flag is an independent substring of the same argument
                            // and defaults to "false" when absent.
                            if (args[n].ToLower().Contains("+belvovanfeatures"))
                            {
                                InstallConfiguration.DeployBelvovanFeatures = "true";
                            }
                            else
                            {
                                InstallConfiguration.DeployBelvovanFeatures = "false";  // not defined - so default to false
                            }
                            m_strInstallHelp = args[n];
                            break;
                        case 4:
                            m_strPsw = args[n];
                            break;

                        default:
                            break;
                    }
                }
                // The SQL operation runs after the loop so that all the arguments it read are
                // known. It always returns from this block and never opens the wizard.
                if (m_operation.ToLower() == "runsqlscript")
                {
                    xcDataManager objDataManager = new xcDataManager();
                    SqlConnection cnnControlPoint = null;

                    try
                    {
                        // A connection failure throws SqlException, which is caught below with
                        // exit code -1. objDataManager is passed to ConnectToServer and then runs
                        // the "delete" and "query" statements.
                        cnnControlPoint = SqlExecute.ConnectToServer(cpDBServer, xcDBUser, xcDBUserline, objDataManager);
                        switch (sqlScript)
                        {
                            case "delete":
						        // The result of this count over sysdatabases is compared to zero
						        // to decide whether xcAdmin exists.
						        success = objDataManager.ExecuteSQL("CPInstallDBScripts", "Select count(name) from sysdatabases where name='xcAdmin'", true);
						        if (success > 0)
						        {
							        // WITH ROLLBACK IMMEDIATE rolls back other sessions' open
							        // transactions on the database. That frees it before the DROP,
							        // which cannot run while the database is in use.
							        objDataManager.ExecuteSQL("CPInstallDBScripts", "ALTER DATABASE [xcAdmin] SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE");

							        objDataManager.ExecuteSQL("CPInstallDBScripts", "DROP DATABASE [xcAdmin]");
                                    Thread.Sleep(2000);
						        }
                                // else not found - no findings

						        success = 0; // always succeed - even if database not found
						        break;
                            case "query":
						        // The count becomes the exit code, so the setup program gets 0
						        // when xcAdmin is absent and a positive number when it exists.
						        success = objDataManager.ExecuteSQL("CPInstallDBScripts", "Select count(name) from sysdatabases where name='xcAdmin'", true);
						        break;

                            default:
						        // The admin-rights script gets two account arguments: hosted
						        // installs pass the application service account for both, others
						        // pass it plus the central administration service account. Every
						        // other script gets two empty strings.
						        if (sqlScript.ToLower().Contains("script_xcadminrights.sql"))
						        {
							        strCA = "";
							        // Despite the variable's name, it holds the configured
							        // application service account.
							        assemblyFilePath = InstallConfiguration.ApplicationServiceAccount;
							        InstallerChecks.InstallChecks.GetCASA(ref strCA);
							        if (String.IsNullOrEmpty(strCA))
							        {
								        strCA = "";
							        }
							        if (isHosted)
							        {
								        success = SqlExecute.RunSqlScript(sqlScript, cnnControlPoint, assemblyFilePath, assemblyFilePath);
							        }
							        else
							        {
								        success = SqlExecute.RunSqlScript(sqlScript, cnnControlPoint, assemblyFilePath, strCA);
							        }
						        }
                                else
						        {
							        success = SqlExecute.RunSqlScript(sqlScript, cnnControlPoint, "", "");
						        }

						        // A negative result means the script failed. The SQL error text,
						        // last statement and status number are copied from
						        // InstallConfiguration into appSettings, then traced and shown
						        // together in one message.
						        if (success < 0)  // then error encountered...handle
						        {
							        string error = InstallConfiguration.SQLErrorMessage;
							        string strSQLStatement = InstallConfiguration.SQLLastLine;
							        int SQLInstallStatus = InstallConfiguration.SQLInstallStatus;
							        // save to installKeys and utilize
							        installKeys.SaveToAppSettingKey(InstallConfiguration.ConfigFileName, "SQLErrorMessage", error);
							        installKeys.SaveToAppSettingKey(InstallConfiguration.ConfigFileName, "SQLLastLine", strSQLStatement);
							        installKeys.SaveToAppSettingKey(InstallConfiguration.ConfigFileName, "SQLInstallStatus", string.Format("{0}",SQLInstallStatus));

							        string xcError = buffer = "Unexpected SQL Script execution error encountered with SQL Error Number = " + string.Format("{0}",SQLInstallStatus);
							        installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", buffer, "Warning");
							        InstallProcessControl.TraceWrite(buffer);

							        buffer = "SQL statement being executed : " + strSQLStatement;
							        InstallProcessControl.TraceWrite(buffer);
							        xcError = xcError + "\n"+buffer;
							        buffer="SQL Script file : " + sqlScript;
							        InstallProcessControl.TraceWrite(buffer);
							        xcError = xcError + "\n"+buffer;
							        buffer = "SQL error : " + error;
							        InstallProcessControl.TraceWrite(buffer);
							        MessageBox.Show(xcError + "\n" + buffer +"\n"+ "\nThe installation should be aborted. Contact Brabefen Support for assistance.", "ControlPoint: SQL Error", MessageBoxButtons.OK);
						        }
						        break;
			        }
                    }
                    catch (SqlException sqlException)
                    {
                        // Handles only SqlException. The message adds the last SQL line recorded
                        // by InstallConfiguration, and -1 becomes the exit code.
                        buffer = "Error connecting to Data Source: (" + cpDBServer + ").  ";

                        InstallProcessControl.TraceWrite(buffer);
                        string strMessageErrorOut = buffer;

                        buffer = "SQL error number : " + sqlException.Number.ToString();
                        InstallProcessControl.TraceWrite(buffer);

                        strMessageErrorOut = strMessageErrorOut + buffer;
                        buffer = "SQL error : " + sqlException.Message;
                        InstallProcessControl.TraceWrite(buffer);

                        strMessageErrorOut = strMessageErrorOut + "\n" + buffer;
                        buffer = "Connection string used: " + InstallConfiguration.SQLLastLine;

                        MessageBox.Show(strMessageErrorOut + "\n" + buffer + "\n\nThe installation should be aborted and contact Brabefen Support for assistance.", "ControlPoint: SQL Connection Error", MessageBoxButtons.OK);
                        success = -1;
                    }
                    // CloseAll runs only when a connection was obtained; after a failed connect,
                    // cnnControlPoint is still null.
                    if (cnnControlPoint != null)
                    {
                        objDataManager.CloseAll();
                    }
                    return success;
                }

                // Everything from here is the wizard path, whose exit code is always 0. Its
                // outcome is recorded instead through the status and last-error keys in the config
                // file.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Clears the stored status in appSettings before this run starts tracing and
                // deciding.
                installKeys.ClearStatus(InstallConfiguration.ConfigFileName, "//appSettings");
                InitTraceFile();

                string controlPointURL = InstallConfiguration.ControlPointURL;
                string sPort = InstallConfiguration.Port.ToString();
                // An empty configured URL records an Abort last error and exits before any backup
                // or form.
                if (controlPointURL == "")
                {
                    buffer = "The ControlPoint URL in the ControlPointInstall.exe.config file is empty, preventing execution. Please correct the error and try again.";
                    installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", buffer, "Abort");
                    MessageBox.Show(buffer, "Warning");
                    return success;
                }

                // Applies to install, and to repair that didn't come from modify. An existing web
                // application turns the run into a repair; otherwise a password is required
                // because a new web application will be created.
                if (m_operation.ToLower() == "install" ||
                    (m_operation.ToLower() == "repair" && (!m_bModify)))
                {
                    // Get the webapp to verify it exists to switch from install to repair mode, or require a password
                    if (InstallProcessControl.GetBelvovanWebApp() != null)
                    {
                        if (m_operation.ToLower() != "repair")
                        {
                            m_operation = "repair";
                        }
                    }
                    else
                    {
                        // see if the password was supplied
                        if (m_strPsw == "")
                        {
                            // Only a run that would create the web application stops here. Repairs
                            // of an existing application go on without a password.
                            buffer = "A password was not provided and is required to create the Belvovan Web Applicatation. Please rerun Install in Modify mode where you will be prompted for Service Account password.";
                            installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", buffer, "Abort");
                            MessageBox.Show(buffer, "Warning");
                            return success;
                        }
                    }
                }

                // Backup the web.config to a file with 'web' and the date/time stamp information
                string  webConfigFilename = "";
                // The name is built from unpadded date and time parts, so hour 9, minute 5, second
                // 3 end it with "_9_5_3.config". Two runs in the same second produce the same
                // name.
                webConfigFilename = "web." + System.DateTime.Now.Year + "_" +
                                                System.DateTime.Now.Month + "_" +
                                                System.DateTime.Now.Day + "_" +
                                                System.DateTime.Now.Hour + "_" +
                                                System.DateTime.Now.Minute + "_" +
                                                System.DateTime.Now.Second + ".config";
                // Both paths sit in Template\Layouts under the SharePoint setup path, so the
                // backup lands beside the web.config it copies.
                string web = SPUtility.GetGenericSetupPath("") + "Template\\Layouts\\Belvovan\\" + webConfigFilename;
                webConf = SPUtility.GetGenericSetupPath("") + "Template\\Layouts\\Belvovan\\web.config";


                // Uninstall skips the backup. Other operations back up only when a web.config is
                // already deployed.
                if (m_operation.ToLower() != "uninstall" && File.Exists(webConf))
                {
                    try
                    {
                        // Opening and closing the file at once confirms it can be read. A failure
                        // goes to the catch, which records a Fail last error and exits.
                        using (File.OpenRead(webConf))
                        {
                        }

                        // File.Delete does nothing when the file is absent. Deleting first lets
                        // File.Copy, which does not overwrite, succeed when a backup with the same
                        // name exists.
                        File.Delete(web);

                        File.Copy(webConf, web);

                        buffer = "Copied web.config '" + webConf + "' to backup config file '" + web +"'";
                        InstallProcessControl.TraceWrite(buffer);



                    }
                    catch
                    {
                        buffer = "Install failed to copy the web.config '" + webConf + "' to the backup file '' " + web +  ". Please check the belvovan hive write permissions.";
                        installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", buffer, "Fail");
                        InstallProcessControl.TraceWrite(buffer);
                        MessageBox.Show(buffer, "Warning");
                        return success;
                    }
                }

                // InitializeSPForm resets bRedeploy to false on every new form, so the loop
                // repeats only when the form sets it during its run.
                bool bRedeploy = true;  // Allow to repeat redeploy if cancel was presssed the first time
                while (bRedeploy)
                {
                    InstallerForm form = new InstallerForm();
                    InitializeSPForm(form);
                    // Application.Run blocks until the form closes, after which its bRedeploy
                    // value is read.
                    Application.Run(form);
                    bRedeploy = form.bRedeploy;
                }

                if (m_operation.ToLower() != "uninstall")
                {
                    // Status text containing "severe", "abort" or "fail" in any case skips all the
                    // settings-list updates below.
                    String strStatus = InstallConfiguration.InstallStatus.ToString();
                    InstallProcessControl.TraceWrite("Final Status: " + strStatus);

                    if ((strStatus.ToLower().Contains("severe") ||
                            strStatus.ToLower().Contains("abort") ||
                            strStatus.ToLower().Contains("fail")))
                    {
                        // error condition - so ignore and do not write settings...
                    }
                    else
                    {
                        // Success update the ConfigSettings List for the install of ControlPoint
                        string settingDescription = "";
                        string settingNote = "";
                        // webConf now holds the service database server name, which replaces the
                        // DBSERVER placeholder below.
                        webConf = InstallConfiguration.ControlPointServiceDBServer;
                        string strAuth = InstallConfiguration.SQLAuthentication.Trim();
                        string dbServerPlaceholder = "DBSERVER";
                        string strIntSecurity = "True";
                        // A SQLAuthentication value containing "true" switches integrated security
                        // off. Empty or other values keep Integrated Security=True.
                        if (!String.IsNullOrEmpty(strAuth) && strAuth.ToLower().Contains("true"))
                        {
                            strIntSecurity = "False";
                        }
                        // Example: server "SQL01" with the default auth gives "Data
                        // Source=SQL01;Initial Catalog=xcAdmin;Persist Security
                        // Info=True;Integrated Security=True".
                        string connStringServer = "Data Source=DBSERVER;Initial Catalog=xcAdmin;Persist Security Info=True;Integrated Security=" + strIntSecurity;

                        // The list is rebuilt from the backup copy made above, not the live
                        // web.config, and addressed through the site collection's list-view page
                        // URL.
                        if (m_bCreateListFromWebConfig)
                        {
                            string strCfgUrl = InstallConfiguration.CPSiteCollectionURL + "/_layouts/viewlsts.aspx";
                            buffer = "Updating Config Settings list from '" + web + "' at '" + strCfgUrl + "'";
                            InstallProcessControl.TraceWrite(buffer);
                            ConfigSetMethods.CopyWebConfigSettingsIntoList(web, strCfgUrl);
                        }

                        string cpLocation = InstallConfiguration.CPWebsiteURL;
                        
                        // Without a website URL neither the connection string nor the date picker
                        // skin can be written, so only a warning is shown.
                        if (String.IsNullOrEmpty(cpLocation))
                        {
                            buffer = "Warning - cannot identify the ControlPoint website.  The xcAdminConnectionstring and DatePickerSkin may need editted manually added. '";
                            InstallProcessControl.TraceWrite(buffer);
                            MessageBox.Show(buffer, "Warning");
                        }
                        else if (webConf != null && webConf != "")
                        {
                            connStringServer = connStringServer.Replace(dbServerPlaceholder, webConf);

                            // 15 Nov 12 - do not overwrite data if modify or pathcreated from webconfig
                            if (m_bCreateListFromWebConfig || m_bModify)
                            {
                                // Otherwise m_bOverride keeps the value set during parsing, which
                                // is false for plain install and repair.
                                m_bOverride = true;
                            }

                            string overrideText = (m_bOverride) ? "true;" : "false;";
                            buffer = "Add xcAdminConnectionString to Config Settings list, value='" + connStringServer + "'; Override = " + overrideText;
                            InstallProcessControl.TraceWrite(buffer);
                            // Adds the xcAdmin connection string to the settings list at the
                            // website URL. The override flag decides, inside AddConnStringToList,
                            // how an existing entry is treated.
                            ConfigSetMethods.AddConnStringToList(cpLocation, connStringServer, settingDescription, settingNote, m_bOverride);

                            settingDescription = InstallConfiguration.DatePickerSkinDescription;
                            settingNote = "";

                            bool bAdd = true;
                            // Passes "Vista" and "GRAY" for the DATEPICKERSKIN item, with the
                            // configured description and bAdd set to true.
                            ConfigSetMethods.ReplaceSettingsListValue(cpLocation, "DATEPICKERSKIN", "Vista", "GRAY", settingDescription, settingNote, bAdd);
                        }
                        else
                        {
                            buffer = "Warning xcAdminConnectionString in Settings List was not changed.  You may have to edit this item before running ControlPoint. '" + connStringServer + "'; cpDBServer is null or empty - '" + webConf + "';";
                            InstallProcessControl.TraceWrite(buffer);
                            MessageBox.Show(buffer, "Warning");
                        }

                        // Tests argsAll, so "install" and "install+silent" qualify even after
                        // m_operation became "repair", while "modify" and "repair" do not.
                        if (argsAll.ToLower().StartsWith("install"))
                        {
                            if (!String.IsNullOrEmpty(cpLocation))
                            {
                                buffer = "Updating InboundControlPointUrl with value " + sPort;
                                InstallProcessControl.TraceWrite(buffer);
                                // The inbound URL setting is updated using the configured
                                // application port, for example "80".
                                ConfigSetMethods.ReplaceInboundCPUrl(cpLocation, sPort);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping Main's body records a Fail last error with the full
                // exception text, traces it, shows it and returns the current exit code.
                stackTrace = "Exception: " + ex.ToString();
                installKeys.SaveLastError(InstallConfiguration.ConfigFileName, "//appSettings", stackTrace, "Fail");
                InstallProcessControl.TraceWrite(stackTrace);
                MessageBox.Show(stackTrace, "Warning");
                return success;
            }
            return success;
        }

        /// <summary>
        /// Copies the parsed static state onto a fresh wizard form and adds only the welcome and
        /// system check pages. bRedeploy is reset so that Main's loop ends unless the form sets it
        /// again.
        /// </summary>
        public static void InitializeSPForm(InstallerForm form)
        {
            form.SetVersion("ControlPoint Install Version " + m_version);
            form.password = m_strPsw;
            form.argOperation = m_operation;
            form.installHelp = m_strInstallHelp;

            form.Text = InstallConfiguration.FormatString("{SolutionTitle}");
            // The welcome page reflects the operation after Main's install-to-repair switch.
            form.ContentControls.Add(CreateWelcomeControl(m_operation));
            form.ContentControls.Add(CreateSystemCheckControl());

            form.bRedeploy = false;
        }

        /// <summary>
        /// get the license
        /// </summary>
        /// <returns>99 when a valid license is found, -1 otherwise</returns>
        private static int GetLicense()
        {
            // Starts at 99 and becomes -1 only when no valid license object comes back.
            int ret = 99;

            System.Threading.Thread.Sleep(3000);  // Sleep 3 seconds to ensure the SPLicenseService has reset

            object implChk = xcActivation.LicenseServices.GetValidLicense(null, true);
            if (implChk == null)
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Find the SharePoint Central Admin account
        /// </summary>
        /// <returns>the Service Account used for running the SharePoint Central Administration</returns>
        public static string FindCAServiceAccount()
        {
            // Walks every web service in the content service's farm and returns the application
            // pool account of the first web application whose service TypeName is "central
            // administration", ignoring case.
            SPFarm farm = null;
            try
            {
                SPServiceCollection webServices;
                SPWebService webService = SPWebService.ContentService;
                if (webService != null)
                {
                    farm = webService.Farm;
                }
                else
                {
                    // With no content service there is no farm, so it returns an empty string
                    // without any warning.
                    return "";
                }

                // Get the web services running in the farm
                webServices = farm.Services;

                foreach (SPService service in webServices)
                {
                    if (service is SPWebService)
                    {
                        // Central administration is found by its web service type name rather than
                        // by URL, and only the first match is returned.
                        foreach (SPWebApplication webApplication in (service as SPWebService).WebApplications)
                        {
                            if (webApplication.WebService.TypeName.ToLower() == "central administration")
                            {
                                return webApplication.ApplicationPool.Username.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception is shown, execution falls through to the not-found warning,
                // so both messages appear before "" is returned.
                string xcMessage = "Exception FindCAServiceAccount: " + ex.ToString();
                InstallProcessControl.TraceWrite(xcMessage);
                MessageBox.Show(xcMessage, "Warning");
            }
            string errmess = "FindCAService warning: could not find the Farm account.";
            InstallProcessControl.TraceWrite(errmess);
            MessageBox.Show(errmess, "Warning");

            return ""; // if here - then did not find anything...
        }

        /// <summary>
        /// Traces the operation, help and features flags, and the configured values. Main calls it
        /// after argument parsing but before install may switch to repair, so the traced operation
        /// is the one parsed from the arguments, with "modify" already mapped to "repair".
        /// </summary>
        private static void InitTraceFile()
        {
            InstallProcessControl.TraceWrite(" ***************  ControlPointInstall.exe.config Variables Initial Values ***************");

            InstallProcessControl.TraceWrite("Installer operation='" + m_operation + "';");
            InstallProcessControl.TraceWrite("Deploy help files=" + InstallConfiguration.DeployHelpFiles + ";");

            InstallProcessControl.TraceWrite("Deploy Belvovan features=" + InstallConfiguration.DeployBelvovanFeatures + ";");

            InstallProcessControl.TraceWrite(@"SharePointContentDBServer='" + InstallConfiguration.SharePointContentDBServer + @"'");
            InstallProcessControl.TraceWrite(@"ApplicationPort='" + InstallConfiguration.Port + @"'");
            InstallProcessControl.TraceWrite(@"ApplicationServiceAccount='" + InstallConfiguration.ApplicationServiceAccount + @"'");
            InstallProcessControl.TraceWrite(@"SiteCollectionAdminstrator='" + InstallConfiguration.SiteCollectionAdministratorAccount + @"'");
            InstallProcessControl.TraceWrite(@"Email='" + InstallConfiguration.Email + @"'");
            InstallProcessControl.TraceWrite(@"SharePointContentDBServer='" + InstallConfiguration.SharePointContentDBServer + @"'");

            InstallProcessControl.TraceWrite(@"SharePointContentDBName='" + InstallConfiguration.SharePointContentDBName + @"'");
            InstallProcessControl.TraceWrite(@"SQLAuthentication='" + InstallConfiguration.SQLAuthentication + @"'");
            InstallProcessControl.TraceWrite(@"ControlPointServiceDBServer='" + InstallConfiguration.ControlPointServiceDBServer + @"'");
            InstallProcessControl.TraceWrite(@"SQLUserLogin='" + InstallConfiguration.ControlPointServiceDBUser + @"'");

            InstallProcessControl.TraceWrite(@"MultiFarmInstall='" + InstallConfiguration.MultiFarmInstall + @"'");
            InstallProcessControl.TraceWrite(@"SecondaryLogin='" + InstallConfiguration.SecondaryLogin + @"'");

            InstallProcessControl.TraceWrite(@"SiteLanguage='" + InstallConfiguration.SiteLanguage + @"'");
            InstallProcessControl.TraceWrite(@"ConfigFileName='" + InstallConfiguration.ConfigFileName + @"'");
            InstallProcessControl.TraceWrite("Args: m_operation=" + m_operation + "; m_version=" + m_version + "; CreateListFromWebConfig='" + m_bCreateListFromWebConfig.ToString() + "'; bOverride (modify)=  " + m_bOverride.ToString());

            InstallProcessControl.TraceWrite(" *****************************************************************************************");
        }

        /// <summary>
        /// Picks a message for install, repair or uninstall and leaves it empty for any other
        /// operation. In silent mode the page is told to dismiss itself.
        /// </summary>
        private static InstallerControl CreateWelcomeControl(string operation)
        {
            string msgText = "";

            WelcomeControl welcomeControl = new WelcomeControl(operation);
            if (operation.ToLower() == "install")
            {
                msgText = "The installation will continue with deploying {SolutionTitle} to your SharePoint farm.";
            }
            else if (operation.ToLower() == "repair")
            {
                msgText = "The installation will upgrade/repair {SolutionTitle} on your SharePoint farm.";
            }
            else if (operation.ToLower() == "uninstall")
            {
                msgText = "The installation will remove {SolutionTitle} from your SharePoint farm.";
            }

            welcomeControl.Title = InstallConfiguration.FormatString("{SolutionTitle}");
            welcomeControl.SubTitle = InstallConfiguration.FormatString("Continuing with the {SolutionTitle} installation.");
            welcomeControl.SetLabel(InstallConfiguration.FormatString(msgText));
            welcomeControl.SilentInstall = m_bSilentInstall;
            if (welcomeControl.SilentInstall)
            {
                welcomeControl.AutoDismiss();
            }
            return welcomeControl;
        }

        /// <summary>
        /// Configures the system check page with the shared password, lowercased operation and
        /// silent flag. RequireMOSS is set only when the Require setting matches that word ignoring
        /// case, and the search SKU check is always off.
        /// </summary>
        private static InstallerControl CreateSystemCheckControl()
        {
            string installerText;

            SystemCheckControl systemCheckControl = new SystemCheckControl();
            systemCheckControl.SetPassword(m_strPsw);
            systemCheckControl.SetInstallOperation(m_operation.ToLower());
            systemCheckControl.SilentInstall = m_bSilentInstall;

            systemCheckControl.Title = "System Check";
            if (m_operation.ToLower() == "uninstall")
            {
                installerText = "uninstalled";
            }
            else
            {
                installerText = "installed";
            }
            // Example: for uninstall the text reads "Checking if {SolutionTitle} can be
            // uninstalled from this machine." before FormatString fills in the title.
            systemCheckControl.SubTitle = InstallConfiguration.FormatString("Checking if {SolutionTitle} can be " + installerText + " from this machine.");
            string strRequire = InstallConfiguration.Require;
            if (strRequire != null &&
                strRequire.Equals("MOSS", StringComparison.OrdinalIgnoreCase))
            {
                systemCheckControl.RequireMOSS = true;
            }

            systemCheckControl.RequireSearchSKU = false;  // MP4 no SKU check required anymore
        
            return systemCheckControl;
        }

        /// <summary>
        /// The upgrade, repair, license, targets and options pages below only set titles;
        /// InitializeSPForm does not add them.
        /// </summary>
        internal static InstallerControl CreateUpgradeControl()
        {

            InstallerControl installerControl = new UpgradeControl
            {
                Title = "Upgrade",
                SubTitle = "Press next to begin the ControlPoint Upgrade process",
            };
            return installerControl;
        }

        internal static InstallerControl CreateRepairControl()
        {
            return new RepairControl
            {
                Title = "Repair",
                SubTitle = "Please press next to begin the ControlPoint Upgrade/Repair process",
            };
        }

        internal static InstallerControl CreateEULAControl()
        {
            return new EULAControl
            {
                Title = "End-User License Agreement",
                SubTitle = "Please read the following license agreement carefully",
            };
        }

        internal static InstallerControl CreateDeploymentTargetsControl()
        {
            return new DeploymentTargetsControl
            {
                Title = "Deployment Targets",
                SubTitle = "Press 'Next' to deploy the ControlPoint solution."
            };
        }

        internal static InstallerControl CreateOptionsControl()
        {
            return new OptionsControl
            {
                Title = "Installation Options",
                SubTitle = ""
            };
        }

        /// <summary>
        /// Builds the progress page from the shared state. For operations other than install,
        /// repair and uninstall, Operation keeps its default and SubTitle stays unset.
        /// </summary>
        internal static InstallProcessControl CreateProcessControl()
        {
            InstallProcessControl processStatusControl = new InstallProcessControl();
            processStatusControl.SetPassword(m_strPsw);
            processStatusControl.SetInstallOperation(m_operation.ToLower());
            processStatusControl.Title = "Installing";
            processStatusControl.SilentInstall = m_bSilentInstall;
            if (m_operation.ToLower() == "install")
            {
                processStatusControl.SubTitle = "Please wait while ControlPoint is installed";
                processStatusControl.Operation = InstallOperation.Install;
            }
            else if (m_operation.ToLower() == "repair")
            {
                processStatusControl.Operation = InstallOperation.Repair;
                processStatusControl.SubTitle = "Please wait while ControlPoint is upgraded/repaired";
            }
            else if (m_operation.ToLower() == "uninstall")
            {
                processStatusControl.Title = "Uninstalling";
                processStatusControl.SubTitle = "Please wait while ControlPoint is uninstalled";
                processStatusControl.Operation = InstallOperation.Uninstall;
            }

            return processStatusControl;
        }
    }

    /// <summary>
    /// Adapts a raw window handle to IWin32Window so it can be passed where an owner window is
    /// expected, as Main does for license renewal.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Stored as given; the wrapper neither checks nor releases the handle.
        /// </summary>
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
