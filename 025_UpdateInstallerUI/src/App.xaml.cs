/*
 * Runs an update in place: Main shows the progress window through Updater, then ExecuteUpdate
 * finds two installed products by registry GUID, runs the old setup's uninstall command silently,
 * reads saved settings from an XML file under the install directory, and runs the new setup with
 * those settings as quoted arguments. Status text and percent go to the MessageListener singleton
 * at each stage. RunExecutableProgram starts each setup, reads its output, waits, throws on a
 * nonzero exit, and then waits for any other process with a matching file description. After both
 * setups succeed a message box is shown and a client program is started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;

using CustomActionsLibrary;
using xcAdmin.Logic;
using System.Xml.Serialization;
using Microsoft.Win32;
using CustomActionsLibrary.Logger;

namespace UpdateInstallerUI
{
    public class App : Application
    {
        #region Attributes
        public MainWindow _mainWindow;
        #endregion

        #region Methods

        #region public

        /// <summary>
        /// WPF windows must be created on a single-threaded apartment thread, which this attribute
        /// gives the thread running Main.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Index 0 holds the executable path, so args[1] is the first real argument, the path
            // of the new setup; with no argument this indexing throws.
            var args = Environment.GetCommandLineArgs();
            Updater.UpdaterWindow = new MainWindow();
            Updater.Show();

            LoggingUtil.WriteEntry("Beginning with Update Process for ControlPoint Online");
            ExecuteUpdate(args[1]);
            LoggingUtil.WriteEntry("Update Process for ControlPoint Online has been DONE.");
        }
        #endregion


        #region private
        private static void ExecuteUpdate(string setUpLocation)
        {
            MessageListener.Instance.ReceiveMessage("Initializing Update...");
            MessageListener.Instance.ReceiveUpdateProgress(0);
            CustomActions customActions = new CustomActions();

            // The first key supplies the uninstall command and the second the install location.
            RegistryKey installerKeyPath = customActions.SearchGUID("{BB3AEEB7-1560-45A1-9984-589A5A329102}");
            RegistryKey outSystems = customActions.SearchGUID("{E108D9EF-7522-4377-B9CA-B520F79834A2}");
            // GetDirectoryName drops the last path segment: "C:\A\B\" gives "C:\A\B", while
            // "C:\A\B" gives "C:\A".
            var installDir = Path.GetDirectoryName(outSystems.GetValue("InstallLocation").ToString());

            String uninstallCommand = installerKeyPath.GetValue("UninstallString").ToString();
            // The flags are stripped from the stored command so the rest can be used as the file
            // name; they are passed back as separate arguments in the uninstall call below.
            uninstallCommand = uninstallCommand.Replace("-remove", "");
            uninstallCommand = uninstallCommand.Replace("-runfromtemp", "");

            // Uninstall Setup
            MessageListener.Instance.ReceiveMessage("Retrieving previous configuration...");
            MessageListener.Instance.ReceiveUpdateProgress(10);
            // Runs the uninstall with the database flag set to false; this blocks until the setup
            // and any process with the same description have exited.
            RunExecutableProgram(uninstallCommand, "ControlPoint Online Installer", "-remove", "-runfromtemp", "-silent", "-Uninstall_xcAdminDB=false");

            MessageListener.Instance.ReceiveMessage("Installing new components...");
            MessageListener.Instance.ReceiveUpdateProgress(60);

            var serializer = new XmlSerializer(typeof(InstallerData));
            // The settings file is read after the uninstall step, so it must still exist at this
            // path then, or the reader throws.
            TextReader reader = new StreamReader(Path.Combine(installDir, "LAYOUTS\\Belvovan\\App_Data\\Data.xml"));
            InstallerData data = (InstallerData)serializer.Deserialize(reader);

            List<string> parameters = GetParametersList(data);
            reader.Close();

            // The path is escaped before quoting so a trailing backslash cannot escape the closing
            // quote.
            parameters.Add("-ISInstallDir_ControlPoint=\"" + EscapeArgument(installDir) + "\"");
            parameters.Add("-silent");
            parameters.Add("-debuglog");

            // Every argument was built already quoted or bare, and they are joined with single
            // spaces.
            RunExecutableProgram(setUpLocation, "ControlPoint Online Installer", parameters.ToArray());
            MessageListener.Instance.ReceiveMessage("Done");
            MessageListener.Instance.ReceiveUpdateProgress(100);

            // The modal box blocks until dismissed; only then is the client started.
            MessageBox.Show("Update Complete.", "ControlPoint Online Installer");

            // The client is started without waiting on it, so Main returns while it runs.
            var startInfo = new ProcessStartInfo { FileName = Path.Combine(installDir, "BelvovanFeature\\xcClient.exe") };
            var process = new Process { StartInfo = startInfo };
            process.Start();
        }

        /// <summary>
        /// Builds name=value switches from the settings; string values are escaped and wrapped in
        /// quotes, while Port, DBServerName and IsSqlLoginAuthentication are appended as they are.
        /// Order in the list is the order on the command line.
        /// </summary>
        private static List<string> GetParametersList(InstallerData data)
        {
            return new List<string>
            {
                "-PrimarySite=\"" + EscapeArgument(data.PrimarySite) + "\"",
                "-AdminSite=\"" + EscapeArgument(data.AdminSite) + "\"",
                "-SiteName=\"" + EscapeArgument(data.SiteName) + "\"",
                "-PortNumber=\"" + data.Port + "\"",
                "-NameServiceAccount=\"" + EscapeArgument(data.ServiceAccount) + "\"",
                "-PasswordServiceAccount=\"" + EscapeArgument(data.ServiceAccountPasswordPlainText) + "\"",
                "-DBServerName=",
                "-DBServerName="+ data.DBServerName,
                "-ISSQLAuthentication=" + data.IsSqlLoginAuthentication,
                "-SqlUserLogin=\"" + EscapeArgument(data.SqlUserLogin) + "\"",
                "-SqlPassword=\"" + EscapeArgument(data.SqlUserLoginPasswordPlainText) + "\"",
                "-SQL_UserAccount=\"" + EscapeArgument(data.ServiceAccount) + "\"",
                "-HostedSMTP=\"" + EscapeArgument(data.HostedSMPT) + "\"",
                "-HostedEmailFrom=\"" + EscapeArgument(data.HostedEmailFrom) + "\"",
                "-HostedFarmGuid=\"" + EscapeArgument(data.HostedFarmGuid) + "\""
            };
        }

        /// <summary>
        /// Escapes text for placement inside double quotes by Windows command-line rules:
        /// backslashes are literal unless they come before a quote. Example: a\"b becomes a\\\"b,
        /// and C:\dir\ becomes C:\dir\\. A null value turns into an empty string through
        /// Convert.ToString and is returned unchanged.
        /// </summary>
        private static string EscapeArgument(object value)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder();
            // Counts a run of backslashes whose output is held back until the next character shows
            // whether they precede a quote.
            int backslashes = 0;
            foreach (char ch in text)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    // Before a quote, n backslashes become 2n+1: 2n stand for the n literal ones
                    // and one escapes the quote.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }

                builder.Append(ch);
                backslashes = 0;
            }

            // A trailing run is doubled because the caller puts a closing quote right after the
            // result.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        /// <summary>
        /// Blocks on each running process whose main module's file description equals the given
        /// text, one after another and with no timeout. Processes whose module info cannot be read,
        /// or whose description is null, throw and are skipped.
        /// </summary>
        private static void WaitForExitProcess(string processFileDescription)
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process p in processes)
            {
                try
                {
                    if (p.MainModule.FileVersionInfo.FileDescription.Equals(processFileDescription))
                    {
                        p.WaitForExit();
                    }
                }
                catch (Exception)
                {
                    //Windows .Net Framework processes are throwing exceptions
                }
            }
        }

        private static void RunExecutableProgram(string fileName, string programDescription, params string[] arguments)
        {
            var setupProcess = new Process();
            setupProcess.StartInfo.RedirectStandardOutput = true;
            setupProcess.StartInfo.RedirectStandardError = true;
            // Shell execution must be off for the output streams to be redirected.
            setupProcess.StartInfo.UseShellExecute = false;

            setupProcess.StartInfo.FileName = fileName;
            setupProcess.StartInfo.Arguments = string.Join(" ", arguments);
            setupProcess.Start();
            // Both streams are read to the end before WaitForExit, and the output is discarded.
            setupProcess.StandardOutput.ReadToEnd();
            setupProcess.StandardError.ReadToEnd();
            setupProcess.WaitForExit();
            // The wait for related processes happens only after a zero exit code; a failed setup
            // throws and stops the update.
            if (setupProcess.ExitCode == 0)
            {
                // An empty description skips the process scan.
                if (!string.IsNullOrEmpty(programDescription))
                {
                    WaitForExitProcess(programDescription);
                }
            }
            else
            {
                throw new InvalidOperationException("Setup '" + fileName + "' exited with code " + setupProcess.ExitCode + ".");
            }
        }
        #endregion
        #endregion
    }
}
