/*
 * Manages the full discovery timer job of a web application and points the ControlPoint Custom
 * menu's config at the ControlPoint site. Activation deletes each job definition with the job
 * name, then creates and schedules a new DiscoveryJob only when CPFeatureCommon.IsBelvovanWAP
 * accepts the web application. Deactivation only deletes. Install and uninstall just direct
 * logging to the web application. The config path runs from ChangeCPUrlInCPCustomFeature, which
 * picks the service URL, into UpdateControlPointCustomConfig, which rewrites the menu's config
 * using AppendSlashIfNeeded to normalize the base URL. Failures are logged to BelvovanLog and
 * rethrown, mostly wrapped in a new exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.evdeRel
{
    public class DiscoveryFeatureReceiverBase : SPFeatureReceiver
    {
        /// <summary>
        /// Compared with case-sensitive string equality against existing job names, so activation
        /// and deactivation find the same job only while this value stays the same in both.
        /// </summary>
        private const string FULLDISCOVERY_JOB_NAME = "BelvovanFullDiscovery";
        
        
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                // A null Feature and a parent that is not an SPWebApplication both yield null, and
                // then the log location is simply left as it was.
                var spParent = properties.Feature != null ? properties.Feature.Parent as SPWebApplication : null;
                // Using the BelvovanLog instead or Core's ControlPointLog here for Install/Repair messages simply because we
                // are invoking the feature from ControlPointSetup at that point and ControlPointLog has not been initialized
                // within the timer job or event receiver at that time.
                if (spParent != null)
                    Logging.SetLogLocation(spParent);
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                // A bare throw keeps the original exception type and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Uses the first non-administration web application, in ContentService order, that
        /// IsBelvovanWAP accepts, and the loop stops there. If none matches, webSiteURL stays
        /// empty, and UpdateControlPointCustomConfig then writes only "_layouts/belvovan/", because
        /// AppendSlashIfNeeded returns an empty string unchanged.
        /// </summary>
        private void ChangeCPUrlInCPCustomFeature()
        {
            try
            {
                string webSiteURL = string.Empty;
                Logging.LogMessage("BelvovanLog", "Error", "Belvovan ChangeCPUrlCPCustomFeature handler. ");
                foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
                {
                    Logging.LogMessage("BelvovanLog", "Error", "Finding CP Url in:" + wa.DisplayName);
                    if (!wa.IsAdministrationWebApplication)
                    {
                        if (CPFeatureCommon.IsBelvovanWAP(wa))
                        {
                            Logging.LogMessage("BelvovanLog", "Error", "CP Url is found at : " + wa.DisplayName);
                            webSiteURL = CPFeatureCommon.GetCPServiceUrlFromWebApplication(wa, string.Empty);
                            break;
                        }
                    }
                }

                Logging.LogMessage("BelvovanLog", "Error", "List rootWeb URL is : " + webSiteURL);
                // Passing false selects the rewrite branch rather than the delete branch.
                UpdateControlPointCustomConfig(false, webSiteURL);
                Logging.LogMessage("BelvovanLog", "Error", "ControlPoint Custom feature webconfig has been successfully modified with the ControlPoint Url which is " + webSiteURL);
                return;
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("BelvovanListFeature-Install: failed", ex);
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logging.LogMessage("BelvovanLog", "Warning", "Enter FeatureUninstalling handler called. ");
                // As in FeatureInstalled, a missing Feature or a parent that is not a web
                // application only skips the log redirect, so the first message above goes to
                // whatever log location was already set.
                var spParent = properties.Feature != null ? properties.Feature.Parent as SPWebApplication : null;
                if (spParent != null)
                    Logging.SetLogLocation(spParent);
                Logging.LogMessage("BelvovanLog", "Warning", "Belvovan Feature Uninstalling handler called. ");
            }
            catch (Exception ex)
            {
                Logging.LogException("BelvovanLog", ex);
                throw new Exception("BelvovanListFeature-Uninstall: failed", ex);
            }
        }

        /// <summary>
        /// When uninstalling, deletes the menu's web.config and ignores webSiteURL. Otherwise it
        /// edits webnew.config: each appSettings add element whose key is ControlPointURL or
        /// ControlPointURLFBA, compared ignoring case, gets its value set to webSiteURL with a
        /// trailing slash plus "_layouts/belvovan/". Nothing happens when the menu folder or
        /// webnew.config is missing. Any exception is logged and rethrown wrapped, with the URL in
        /// the message.
        /// </summary>
        public static void UpdateControlPointCustomConfig(bool uninstalling, string webSiteURL)
        {
            try
            {
                // The major build number of the farm picks which versioned setup folder the menu
                // path is resolved under.
                int version = SPFarm.Local.BuildVersion.Major;
                string webConfigFile = "web.config";
                string genericSetUpPath = "TEMPLATE\\LAYOUTS\\ControlPointCustom\\";
                string webConfigNewFile = "webnew.config";
                string belvovanLayoutPath = "_layouts/belvovan/";
                string[] keys = { "ControlPointURL", "ControlPointURLFBA" };

                Logging.LogMessage("BelvovanLog", "Warning", "Enter UpdateControlPointCustomConfig. ");

                // SPVersion for SP-2016 and SP-2019 are the same i.e 16
                if (version == 16)
                {
                    version = 15;  //When SP2016 is installed, GetVersionedGenericSetupPath is not supported for version 16.
                }

                // Returns the path below the versioned SharePoint setup root. On SharePoint 2016
                // and 2019 this is the version 15 folder, because of the remap above.
                string filePath = SPUtility.GetVersionedGenericSetupPath(genericSetUpPath, version);
                // If ControlPoint Custom Menu does not present, no action is needed.
                if (Directory.Exists(filePath))
                {
                    DirectoryInfo webConfigDirectory = new DirectoryInfo(filePath);
                    // Both file names are appended straight onto the directory path, so they
                    // depend on that path ending with a separator.
                    string webConfigNewPath = webConfigDirectory.FullName + webConfigNewFile;
                    string webConfigPath = webConfigDirectory + webConfigFile;
                    if (uninstalling)
                    {
                        if (File.Exists(webConfigPath))
                        {
                            //Delete the web.config
                            File.Delete(webConfigPath);
                        }
                    }
                    else
                    {
                        if (File.Exists(webConfigNewPath))
                        {
                            // The XPath is evaluated from the document node, so it matches only
                            // add elements under appSettings of a root element named
                            // configuration. Other add elements are left alone.
                            XDocument webConfigDocument = XDocument.Load(webConfigNewPath);
                            var xElements = webConfigDocument.XPathSelectElements("configuration/appSettings/add");
                            foreach (var xAppSetting in xElements)
                            {
                                // Elements without a key attribute are skipped, and
                                // SetAttributeValue creates the value attribute if it is missing.
                                if (xAppSetting.HasAttributes && xAppSetting.Attribute("key") != null)
                                {
                                    string webURL = string.Format("{0}{1}", AppendSlashIfNeeded(webSiteURL), belvovanLayoutPath);
                                    if (keys.Contains(xAppSetting.Attribute("key").Value, StringComparer.CurrentCultureIgnoreCase))
                                        xAppSetting.SetAttributeValue("value", webURL);
                                }
                            }
                            //If the web.config of controlpoint menu is already removed together with the old menu,
                            //the updated web.config is needed.  Otherwise, the updated web.config shall override the new one.
                            //the new one doesn't need to be updated.
                            if (!File.Exists(webConfigPath))
                            {
                                // With no web.config present, the edited document is saved as
                                // web.config, and webnew.config on disk stays as it was.
                                webConfigDocument.Save(webConfigPath);
                            }
                            else
                            {
                                // An existing web.config is not touched. The edits are written
                                // back into webnew.config instead.
                                webConfigDocument.Save(webConfigNewPath);
                            }
                        }// if (File.Exists(webconfiguration))
                    }// else
                }//if (Directory.Exists(filePath)) 
            }
            catch (Exception ex)
            {
                Logging.LogMessage("BelvovanLog", "Error", "Could not update the web.config for ControlPoint Custom Menu.  Reason: " + ex.ToString());
                throw new Exception("**BelvovanListFeature-Install: failed, websiteURl = " + webSiteURL, ex);
            }
        }

        /// <summary>
        /// Returns null and empty input as given, and appends "/" only when it is not already the
        /// last character. For example, "a/b" becomes "a/b/", and "a/b/" is returned unchanged.
        /// </summary>
        public static string AppendSlashIfNeeded(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return (input);
            }
            string lastChar = "/";
            if (!input.EndsWith(lastChar))
            {
                return (input = input + lastChar);
            }
            else
            {
                return (input);
            }
        }

        
        /// <summary>
        /// Removes each job named FULLDISCOVERY_JOB_NAME before deciding whether to add one, so
        /// re-activation replaces the job rather than duplicating it, and a web application that
        /// IsBelvovanWAP rejects ends up with no job. A null parent fails at the latest in the job
        /// loop, and the catch logs and wraps that failure.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logging.LogMessage("BelvovanLog", "Warning", "Enter Discovery FeatureActivated. ");
                var spParent = properties.Feature.Parent as SPWebApplication;
                // Using the BelvovanLog instead or Core's ControlPointLog here for Install/Repair messages simply because we
                // are invoking the feature from ControlPointSetup at that point and ControlPointLog has not been initialized
                // within the timer job or event receiver at that time.
                Logging.SetLogLocation(spParent);

                // Remove exising job
                foreach (SPJobDefinition discoveryJob in spParent.JobDefinitions)
                {
                    if (discoveryJob.Name == FULLDISCOVERY_JOB_NAME)
                        discoveryJob.Delete();
                }

                // Add new job
                if (CPFeatureCommon.IsBelvovanWAP(spParent))
                {
                    var job = new DiscoveryJob(FULLDISCOVERY_JOB_NAME, spParent);
                    // Daily window from 03:00 to 04:00, in which the timer service starts the job
                    // once each day.
                    job.Schedule = new SPDailySchedule
                    {
                        BeginHour = 3,
                        EndHour = 4,
                        BeginMinute = 0,
                        EndMinute = 0,
                        BeginSecond = 0,
                        EndSecond = 0
                    };
                    // Update persists the new definition to the farm configuration. Without it,
                    // the job is never registered.
                    job.Update();
                }
            }
            catch (Exception ex)
            {
                Logging.LogMessage("BelvovanLog", "Error", "Could not Activate the Feature.  Reason: " + ex.ToString());
                throw new Exception("**BelvovanDiscoveryFeature-Activate: failed ", ex);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {            
            try
            {
                Logging.LogMessage("BelvovanLog", "Warning", "Entering_ DiscoveryFeatureDeactivating");
                var spParent = properties.Feature.Parent as SPWebApplication;
                // Unlike activation, a parent that is not a web application returns quietly
                // instead of throwing.
                if (spParent == null)
                {
                    Logging.LogMessage("BelvovanLog", "Warning", " FeatureDeactivating Discovery: spWA is null, returning ");
                    return;
                }

                // Using the BelvovanLog instead or Core's ControlPointLog here for Install/Repair messages simply because we
                // are invoking the feature from ControlPointSetup at that point and ControlPointLog has not been initialized
                // within the timer job or event receiver at that time.
                Logging.SetLogLocation(spParent);

                // Remove exising job
                foreach (SPJobDefinition discoveryJob in spParent.JobDefinitions)
                {
                    // Uses the same exact-name match as activation, so the job is removed whether
                    // or not IsBelvovanWAP would accept the web application.
                    if (discoveryJob.Name == FULLDISCOVERY_JOB_NAME)
                        discoveryJob.Delete();
                }
            }
            catch (Exception ex)
            {
                Logging.LogMessage("BelvovanLog", "Error", "Discovery Could not Deactivate the Feature.  Reason: " + ex.ToString());
                throw ex;
            }
        }
    }
}
