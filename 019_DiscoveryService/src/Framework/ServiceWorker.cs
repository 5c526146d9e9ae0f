/*
 * Runs one discovery cycle as a timer callback and ends the process when the cycle calls for it.
 * TimerProc reads the configuration from the ServiceThread it receives and checks two things: that
 * SharePoint reports the discovery timer job as disabled, and that the required settings are
 * present. It then hands off to RunDiscoveryObject, which picks the execution mode. The shared Log
 * is closed at the end of each cycle, so the next cycle reopens it. A thrown exception, or a local
 * run that found queue work, makes the process exit with code 1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using System.Diagnostics;
using DiscoveryService.DataLayer;
using DiscoveryService.Common;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Provides a controllable Thread object for execution of the discovery jobs
    /// </summary>
    internal class ServiceWorker 
    {
        /// <summary>
        /// Main execution process for the discovery jobs
        /// </summary>
        /// <param name="thread"></param>
        internal void TimerProc(Object thread)
        {
            // Set only by a local run. It is true when queue records were found, which makes the
            // finally block exit the process.
            bool bRestartOnExit = false;
            try
            {
                // The callback state must be a ServiceThread. Any other object gives null, and the
                // call then throws, which leads to the catch block and exit.
                ServiceConfig cfg = (thread as ServiceThread)._getXmlConfig();

                Log.Instance.WriteTrace(TraceLevel.Verbose, "Discovery Service Worker is starting ... ...", TraceSwitches.GeneralTrace);

                List<string> JobResults = new List<string>();

                // Discovery runs only when the helper reports the timer job as disabled. Otherwise
                // the cycle only logs a request to disable it.
                if (SharePointHelper.IsDiscoveryTimerJobDisabled())
                {
                    if (IsSettingsEntered(cfg))
                    {
                        bRestartOnExit = RunDiscoveryObject(thread, cfg);
                    }
                }
                else
                {
                    // Logged at Info, so it appears only when GeneralTrace is set to Info or
                    // Verbose in the XML.
                    Log.Instance.WriteTrace(TraceLevel.Info, "------ ControlPoint Discovery Timer Job is Active. Please Disable ------", TraceSwitches.GeneralTrace);
                }


                Log.Instance.WriteTrace(TraceLevel.Verbose, "Discovery Service Worker has Ended ... ...", TraceSwitches.GeneralTrace);
                Log.Instance.WriteTrace(TraceLevel.Verbose, "---------------------------------------------------", TraceSwitches.GeneralTrace);
                // Closing here makes the next TimerProc call open the log again, possibly under a
                // new weekly file name.
                Log.Instance.Close();
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Restarting Service for error {0}", ex.Message), TraceSwitches.GeneralTrace);
                Log.Instance.WriteTrace(TraceLevel.Error, "---------------------------------------------------", TraceSwitches.GeneralTrace);
                Log.Instance.Close();

                // Any failure, including one during the config read, ends the process with exit
                // code 1 after the log is closed.
                Environment.Exit(1);
            }
            finally
            {
                // The finally block also runs after a normal try body, so a successful local cycle
                // with queued work exits with code 1 once the log is closed.
                if (bRestartOnExit)
                {                    
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Executes the discovery objects
        /// </summary>
        /// <param name="thread"></param>
        /// <param name="cfg"></param>
        private bool RunDiscoveryObject(Object thread, ServiceConfig cfg)
        {
            // Stays false for every mode except Local, so only a local run can trigger the exit in
            // TimerProc.
            bool bRestartOnExit = false;
            switch (cfg.ServiceInteractionType)
            {
                case (int)Enumerations.ExecuteType.Local:
                    // TryEnter does not wait. If another callback holding the same thread object
                    // is still inside, this one skips the local run and returns false.
                    if (Monitor.TryEnter(thread))
                    {
                        try
                        {
                            Log.Instance.WriteTrace(TraceLevel.Info, "------ Starting Discovery Local ------", TraceSwitches.GeneralTrace);

                            SharePointLocalService localService = new SharePointLocalService()
                            {
                                DatabaseConnectionString = cfg.ConnectionString,
                                DiscoveryConfigSettings = cfg.RunSettings,
                                AnalyticsConfigSettings = cfg.AnalSettings,
                                PermissionConfigSettings = cfg.PermsSettings
                            };
                            localService.ProcessJob();
                            // Read after ProcessJob; true when ProcessJob found queue records at
                            // its start.
                            bRestartOnExit = localService.RestartOnExit;

                            Log.Instance.WriteTrace(TraceLevel.Info, "------ Ended Discovery Local ------", TraceSwitches.GeneralTrace);
                        }
                        finally
                        {
                            // Released in finally, so an exception from ProcessJob does not leave
                            // the lock held for later callbacks.
                            Monitor.Exit(thread);
                        }

                    }//if monitor tryenter

                    break;
                // The PowerShell path runs without the Monitor lock used for Local and never sets
                // bRestartOnExit.
                case (int)Enumerations.ExecuteType.Powershell:
                    Log.Instance.WriteTrace(TraceLevel.Info, "------ Started Powershell Discovery ------", TraceSwitches.GeneralTrace);

                    PowerShellService psService = new PowerShellService()
                    {
                        ScriptFile = cfg.PowershellScript,
                        DatabaseConnectionString = cfg.ConnectionString,
                        DiscoveryConfigSettings = cfg.RunSettings
                    };
                    psService.ProcessJob();

                    Log.Instance.WriteTrace(TraceLevel.Info, "------ Ended Powershell Discovery ------", TraceSwitches.GeneralTrace);
                    break;
                // WCF and unrecognised types only write a log line.
                case (int)Enumerations.ExecuteType.WCF:
                    Log.Instance.WriteTrace(TraceLevel.Info, "------ Running WCF Discovery ------", TraceSwitches.GeneralTrace);
                    break;
                default:
                    Log.Instance.WriteTrace(TraceLevel.Info, "------ Discovery type not set ------", TraceSwitches.GeneralTrace);
                    break;
            }

            return bRestartOnExit;

        }



        /// <summary>
        /// Returns true when the required settings are present. It returns false when the
        /// connection string is empty, or when PowerShell mode has no script set. Both checks
        /// always run, so both messages can be logged in one call.
        /// </summary>
        private bool IsSettingsEntered(ServiceConfig cfg)
        {
            bool bAnythingMissing = true;

            if (string.IsNullOrEmpty(cfg.ConnectionString))
            {
                Log.Instance.WriteTrace(TraceLevel.Info, "------ SQL Connection String not set ------", TraceSwitches.GeneralTrace);
                bAnythingMissing = false;
            }

            switch (cfg.ServiceInteractionType)
            {
                case (int)Enumerations.ExecuteType.Powershell:
                    if (string.IsNullOrEmpty(cfg.PowershellScript))
                    {
                        Log.Instance.WriteTrace(TraceLevel.Info, "------ Powershell script file not set ------", TraceSwitches.GeneralTrace);
                        bAnythingMissing = false;
                    }
                    break;
            }

            return bAnythingMissing;
        }

        
    }
}
