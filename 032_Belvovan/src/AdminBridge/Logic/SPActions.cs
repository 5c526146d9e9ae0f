/*
 * Administrative helpers for the local SharePoint farm and its configuration root site. They
 * re-apply the usage processing window, move the discovery timer job's daily schedule after the
 * usage analysis jobs, and collect or serialize items from a menu list. They also map URLs to the
 * default zone, check RSS availability for tree nodes and load theme entries from a localized XML
 * file. Both menu methods split custom items from default ones with the same test on the Origin
 * property.
 */
namespace Belvovan.AdminBridge.Logic
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Xml;

    using Belvovan.CommonCore;
    using Belvovan.Core.Logic;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.CPCommon;
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPAccessCore;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;

    using galsaRio.Logic;

    #endregion namespaces

    public class SPActions
    {
        /// <summary>
        /// Updates the start query execution hour and end query execution hour for the Usage Service
        /// </summary>
        /// <param name="taskID">ID of the calling task</param>
        public static void UpdateUsageSettings(string taskID)
        {
            SPFarm mySPFarm = SPFarm.Local;
            bool blnFormDigest = false;
            bool changed = false;

            // DisableWebAppDigest is called on the configuration root's site collection before
            // elevation, and its returned flag is kept so the finally block can hand it back to
            // RestoreWAPDigest.
            blnFormDigest = SPAccessA.DisableWebAppDigest(SPAccessC.GetCPConfigurationRootSite().Site);
            // Because changed is set right away, the restore step in the delegate's finally runs
            // even when the update throws.
            changed = true;

            xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        // The usage settings come from the farm administration service; when they
                        // are missing or usage processing is off, nothing is written and only the
                        // digest restore runs.
                        SPUsageSettings mySettings = SPWebService.AdministrationService.UsageSettings;

                        if (mySettings != null && mySettings.UsageProcessingEnabled)
                        {
                            DateTime start = mySettings.ProcessingStartTime;
                            DateTime end = mySettings.ProcessingEndTime;
                            // The interval is rebuilt from the current start and end times, so the
                            // existing window is written back as it is: a window of 01:30 to 03:00
                            // is set again as 1, 30, 3, 0.
                            mySettings.SetProcessingInterval(start.Hour, start.Minute, end.Hour, end.Minute);
                            mySettings.Update();
                        }
                    }
                    finally
                    {
                        // restore digest for all web applications
                        if (changed)
                        {
                            SPAccessA.RestoreWAPDigest(SPAccessC.GetCPConfigurationRootSite().Site, blnFormDigest);
                        }
                    }
                });
        }

        /// <summary>
        /// Update discovery job schedule to fall after usage analysis jobs
        /// </summary>
        /// <param name="taskID">ID of the calling task</param>
        public static void UpdateDiscoveryShedule(string taskID)
        {
            // maxhour ends up as the latest EndHour of any enabled usage analysis or web analytics
            // trigger job, and stays 0 when none is found.
            int maxhour = 0;
            SPFarm mySPFarm = SPFarm.Local;
            // Overwritten on each DiscoveryJob seen, so when several web applications carry one,
            // only the last one visited is rescheduled.
            SPJobDefinition jobDiscovery = null;
            bool blnFormDigest = true;
            if (mySPFarm != null)
            {
                // maxhour and jobDiscovery are captured by the delegate, and the code after the
                // elevated call reads whatever the delegate left in them.
                xcSecurity.RunWithElevatedPrivileges(
                    delegate()
                        {
                            foreach (SPServer spServer in mySPFarm.Servers)
                            {
                                // Servers that SPAccessC.isServerEnabled rejects are skipped, and
                                // only service instances whose status is Online are examined.
                                if (SPAccessC.isServerEnabled(spServer))
                                {
                                    foreach (var spServiceInstance in spServer.ServiceInstances)
                                    {
                                        if (spServiceInstance.Status == SPObjectStatus.Online)
                                        {
                                            // The type is matched by its full name string, so only
                                            // instances of exactly SPWebServiceInstance pass, not
                                            // derived types.
                                            if (spServiceInstance.GetType().ToString() == "Microsoft.SharePoint.Administration.SPWebServiceInstance")
                                            {
                                                foreach (SPWebApplication spWebApp in ((SPWebService)spServiceInstance.Service).WebApplications)
                                                {
                                                    // The central administration web application is
                                                    // excluded, so its jobs never affect maxhour or
                                                    // jobDiscovery.
                                                    if (!spWebApp.IsAdministrationWebApplication)
                                                    {
                                                        foreach (SPJobDefinition jobDef in spWebApp.JobDefinitions)
                                                        {
                                                            // Name gives the short type name without namespace,
                                                            // so a job class with one of these names from any
                                                            // namespace matches.
                                                            var type = jobDef.GetType().Name;
                                                            if ((type == "SPUsageAnalysisJobDefinition") || type == "WebAnalyticsWorkflowTriggerJobDefinition")
                                                            {
                                                                if (!jobDef.IsDisabled)
                                                                {
                                                                    // The cast assumes a daily schedule; a matching job
                                                                    // with another schedule type throws
                                                                    // InvalidCastException here.
                                                                    var spDailySchedule = (SPDailySchedule) jobDef.Schedule;
                                                                    // Only hours are compared, so jobs ending at 02:45
                                                                    // and 02:10 both count as 2, and minutes never push
                                                                    // the discovery window later.
                                                                    if (spDailySchedule.EndHour > maxhour)
                                                                    {
                                                                        maxhour = spDailySchedule.EndHour;
                                                                    }

                                                                    // The traced name is the job title, followed by " _
                                                                    // " and the web application name when there is one,
                                                                    // as Title _ AppName.
                                                                    var jobName = jobDef.Title;
                                                                    if (jobDef.WebApplication != null)
                                                                    {jobName = jobName + " _ " + jobDef.WebApplication.Name;}

                                                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Job " + jobName + " end time:" + spDailySchedule.EndHour, SPAccessA.SPAccessAdminSwitch);
                                                                }
                                                            }
                                                            else if (type == "DiscoveryJob")
                                                            {
                                                                jobDiscovery = jobDef;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });

                // When maxhour is 0, either no enabled usage job was found or the latest one ends
                // in hour 0; in both cases the discovery schedule is left as it is and no
                // missing-job error is raised.
                if (blnFormDigest && maxhour > 0)
                {
                    SPAccessC.GetCPConfigurationRootSite().AllowUnsafeUpdates = true;

                    // The root web opened here is disposed at the end of the block; unsafe updates
                    // are on for it while the job is updated and turned off afterwards.
                    using (var cpAdminWeb = SPAccessC.GetCPConfigurationRootSite())
                    {
                        cpAdminWeb.AllowUnsafeUpdates = true;
                        SPJobDefinition job = jobDiscovery;
                        // A missing discovery job is detected only after the scan, and only when
                        // there is a usage window to follow.
                        if (jobDiscovery == null)
                        {
                            throw new Exception("ControlPoint Discovery Job Feature has not been installed or activated");
                        }

                        var schedule = new SPDailySchedule();
                        // The window starts one hour after the latest usage end and lasts two
                        // hours, so maxhour 4 gives 05:00 to 07:00. The hours wrap at midnight.
                        schedule.BeginHour = (maxhour + 1) % 24;
                        // With maxhour 22 the window runs 23:00 to 01:00; with 23 it runs 00:00 to
                        // 02:00.
                        schedule.EndHour = (maxhour + 3) % 24;
                        schedule.BeginMinute = 0;
                        schedule.EndMinute = 0;
                        schedule.BeginSecond = 0;
                        schedule.EndSecond = 0;

                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "ControlPoint Discovery Job begin time:" + schedule.BeginHour, SPAccessA.SPAccessAdminSwitch);
                        // The new schedule replaces the job's previous one, and Update persists
                        // the job definition.
                        job.Schedule = schedule;
                        job.Update();

                        cpAdminWeb.AllowUnsafeUpdates = false;
                    }

                    SPContext.Current.Site.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// The Target field is lower-cased here, and the menu info method then compares it with
        /// List.Contains, which is case-sensitive, so callers must pass file names in lower case to
        /// get a match.
        /// </summary>
        public static string GetOrigin(SPListItem item)
        {
            return (item["Target"]).ToString().ToLower();
        }

        /// <summary>
        /// Return the names of menus by the files that passed in, custom menus are not filtered (will return a invalid
        /// result if a user has the same file name)
        /// </summary>
        /// <param name="pMode">The caller</param>
        /// <param name="files">The file list that is passed from caller</param>
        /// <param name="selecttarget">The menu item that is passed from caller</param>
        /// <param name="blnTarget">bool value indicating weather the processed menu is default/custom</param>
        /// <param name="itemid">The identifier of the selected menu item</param>
        /// <param name="addToTarget">Receives the names of the custom menus</param>
        /// <param name="addToMenus">Receives the names of the menus matching the files</param>
        /// <param name="addToTypes">Receives the distinct targets of the default menus</param>
        /// <param name="Mode">The processing mode</param>
        /// <param name="MenuList">The name of the menu list</param>
        public static void GetBelvovanMenusInfo(string pMode, List<string> files, ref string selecttarget, ref bool blnTarget, string itemid,  List<string> addToTarget, List<string> addToMenus, List<string> addToTypes, string Mode, string MenuList)
        {
            // Items are read from the named list on the configuration root site; the three result
            // lists are only appended to, never cleared, so anything already in them is kept.
            SPList menuList = SPAccessC.GetCPConfigurationRootSite().Lists[MenuList];
            if (menuList != null)
            {
                foreach (SPListItem item in ListItemsCommon.GetAllItems(menuList))
                {
                    bool isListedFile = false;
                    // File matching runs in mode V or when pMode ends with C; otherwise
                    // isListedFile stays false and nothing is added to addToMenus.
                    if (Mode == "V" || pMode.EndsWith("C"))
                    {
                        string origin = GetOrigin(item);
                        isListedFile = files.Contains(origin);
                    }

                    if (isListedFile)
                        addToMenus.Add(item.Name);
                    // In mode M each item is sorted: custom items go to addToTarget unless pMode
                    // is exactly C. For pMode I, a default item whose name lacks lvl2 in any case
                    // adds its Target to addToTypes once, so repeated targets collapse to one
                    // entry.
                    if (Mode == "M")
                    {
                        // A menu counts as custom only when it has an Origin property that is
                        // neither ControlPoint nor Belvovan. Items without Origin are treated as
                        // default menus.
                        if (item.Properties["Origin"] != null && item.Properties["Origin"].ToString() != "ControlPoint" && item.Properties["Origin"].ToString() != "Belvovan")
                        {
                            // A longer pMode that merely ends in C still adds custom items here,
                            // while plain C does not.
                            if (pMode != "C")
                            {
                                addToTarget.Add(item.Name);
                            }
                        }
                        else if (pMode == "I" && !item.Name.ToLower().Contains("lvl2") && !addToTypes.Contains(item["Target"].ToString()))
                            addToTypes.Add(item["Target"].ToString());
                        
                        // An empty itemid skips the lookup. Otherwise the item whose numeric ID
                        // text equals itemid sets selecttarget. blnTarget is set to true only for
                        // a custom item and is never reset, so the caller's starting value stands
                        // otherwise.
                        if (itemid != "")
                        {
                            if (item.ID.ToString() == itemid)
                            {
                                selecttarget = item.Name;
                                if (item.Properties["Origin"] != null && item.Properties["Origin"].ToString() != "ControlPoint" && item.Properties["Origin"].ToString() != "Belvovan")
                                {
                                    blnTarget = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes each custom menu item, found with the same Origin test as the menu info
        /// method, into a Menus XML fragment of Menu elements. It returns null when the list is
        /// missing or holds no custom item, never an empty Menus element.
        /// </summary>
        public static string GetCustomControlPointMenus(string MenuList)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string strTemplate = "<Menu Name=\"{0}\" Description=\"{1}\" Target=\"{2}\" Id=\"{3}\" />";
            SPList menuList = SPAccessC.GetCPConfigurationRootSite().Lists[MenuList];
            bool blnFound = false;
            if(menuList != null)
            {
                sb.Append("<Menus>");
                foreach (SPListItem item in ListItemsCommon.GetAllItems(menuList))
                {
                    if (item.Properties["Origin"] != null && item.Properties["Origin"].ToString() != "ControlPoint" && item.Properties["Origin"].ToString() != "Belvovan")
                    {
                        // Name, description and target are XML-escaped, so A&B is written as
                        // A&amp;B; Convert.ToString turns an empty field into an empty string, and
                        // the numeric ID needs no escaping.
                        string strItem = String.Format(strTemplate, System.Security.SecurityElement.Escape(item.Name), System.Security.SecurityElement.Escape(Convert.ToString(item["Description"])), System.Security.SecurityElement.Escape(Convert.ToString(item["Target"])), item.ID.ToString());
                        sb.Append(strItem);
                        blnFound = true;
                    }
                }
            
                sb.Append("</Menus>");
            }

            return blnFound ? sb.ToString() : null;
        }

        /// <summary>
        /// Read the Settings.xml file in the application data folder and
        /// create a table of the parameter names and values
        /// </summary>
        private static Dictionary<string, string> readConfigSettingsFile()
        {
            // Settings.xml is looked up under the path from galsaRio.Logic.Common.GetAppDataPath;
            // a missing file raises an exception instead of giving an empty table.
            string fn = galsaRio.Logic.Common.GetAppDataPath() + "\\Settings.xml";
            Dictionary<string, string> Settings = new Dictionary<string, string>();
            string PARAMNAME, PARAMVALUE, DESCRIPTION, NOTES;
            if (File.Exists(fn))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fn);
                foreach (XmlNode node in doc.GetElementsByTagName("SETTING"))
                {
                    try
                    {
                        // All four attributes are required although only PARAMNAME and PARAMVALUE
                        // are stored; a missing one leaves Attributes[...] null, and the resulting
                        // exception is rethrown with the file name.
                        PARAMNAME = node.Attributes["PARAMNAME"].Value;
                        PARAMVALUE = node.Attributes["PARAMVALUE"].Value;
                        DESCRIPTION = node.Attributes["DESCRIPTION"].Value;
                        NOTES = node.Attributes["NOTES"].Value;
                    }
                    catch (Exception ex)
                    {
                        throw new System.Exception("Problem in readSettingUpdateFile encounered: " + ex.Message + ".\r\n" +
                                                   "A record in the Settings file " + fn + " lacks at least one of the attributes " +
                                                   "PARAMNAME, PARAMVALUE, DESCRIPTION or NOTES\r\n");
                    }

                    // The first value for a name wins and later ones are only traced as warnings;
                    // keys compare case-sensitively, so Port and port would be separate settings.
                    if (!Settings.ContainsKey(PARAMNAME))
                        Settings.Add(PARAMNAME,
                            PARAMVALUE);
                    else
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning,
                            "The parameter name " + PARAMNAME +
                            " has been already encountered in this file. All consecutive settings for this parameter are ignored.", galsaRio.Logic.SPAccess.SPAccessSwitch);
                }
            }
            else
                throw new System.Exception("File " + fn + " does not exist");
            return Settings;
        }




        /// <summary>
        /// Switch the URL of the configuration site into the one of its default zone
        /// </summary>
        /// <param name="sURL">URL to process</param>
        /// <returns>Converted URL</returns>
        public static string AccomodateUrlToZone(string sURL)
        {
            if (SPAccessC.isClientOM)
            {
                return sURL;
            }

            string sSiteURL = SPAccessC.GetCPConfigurationRootSite().Site.Url;

            // URLs are rewritten only when the configuration site was opened through a non-default
            // zone; the default-zone address comes from reopening the same site ID with
            // SPUrlZone.Default under elevation.
            if (SPAccessC.GetCPConfigurationRootSite().Site.Zone != SPUrlZone.Default)
            {
                
                SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(
                    delegate
                    {
                        using(SPSite elevatedSite = new SPSite(SPAccessC.GetCPConfigurationRootSite().Site.ID, SPUrlZone.Default))
                        {
                            // sURL is captured by the delegate, so this replacement is what the
                            // method returns; Replace is case-sensitive and swaps every occurrence
                            // of the current site address.
                            sURL = sURL.Replace(sSiteURL, elevatedSite.Url);
                        }
                   }
                );
            }
            return sURL;
        }

        /// <summary>
        /// Checks whether the RSS feed is enabled
        /// </summary>
        /// <param name="selection">Selected nodes</param>
        /// <param name="node">Current node to be populated</param>
        /// <returns>True if RSS feeds are allowed for the node</returns>
        public static bool IsRSSVisible(List<PTTreeNode> selection, PTTreeNode node)
        {
            bool bIsRSSVisible = true;
            if (node.type == "SITE")
            {                
                // For a site collection node the collection's flag is read first, and when exactly
                // one node is selected the root web's own flag replaces it.
                using (SPSite elevatedSite =  new SPSite(node.SITEGUID))
                {
                    bIsRSSVisible = elevatedSite.AllowRssFeeds;

                    if (selection.Count == 1)
                    {
                        bIsRSSVisible = elevatedSite.RootWeb.AllowRssFeeds;
                    }
                }
            }
            else if (node.type == "WEB")
            {
                // A web node is judged by its site collection's flag only, not by the web's own
                // setting.
                using (SPSite elevatedSite =  new SPSite(node.SITEGUID))
                {
                    bIsRSSVisible = elevatedSite.AllowRssFeeds;
                }
            }
            else if (node.type == "WAP")
            {
                // For a web application node, the farm object with WAPGUID is cast to
                // SPWebApplication and its SyndicationEnabled flag decides.
                bIsRSSVisible = ((SPWebApplication) SPFarm.Local.GetObject(node.WAPGUID)).SyndicationEnabled;
            }
            return bIsRSSVisible;
        }

        public static XmlDocument GetSPTHEMES()
        {
            XmlDocument xmlFile = new XmlDocument();

            SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(
                        delegate
                        {
                            // The relative path is the context web's language ID followed by
                            // /SPThemes.xml, for example 1033/SPThemes.xml, mapped against the
                            // current request.
                            string file = SPControl.GetContextWeb(HttpContext.Current).Language
                                .ToString(CultureInfo.InvariantCulture) + "/SPThemes.xml";
                            // The lower-cased directory name from CoreCommon, with any 15/ segment
                            // dropped, is then cut out of the mapped physical path; lower-casing
                            // the mapped path first lets that removal match regardless of its
                            // original casing.
                            string firstpart = CoreCommon.BelvovanDirName().ToLower();
                            if (firstpart.Contains("15"))
                                firstpart = firstpart.Replace("15/", "");
                            file = HttpContext.Current.Server.MapPath(file).ToLowerInvariant().Replace("\\" + firstpart, "");
                            xmlFile.Load(file);
                        });
            
            return xmlFile;
        }
        public static List<ListItem> GetThemeList()
        {

            XmlDocument xmlSPTHEMES = GetSPTHEMES();

            List<ListItem> ddlThemeItems = new List<ListItem>();
            if (xmlSPTHEMES != null)
            {
                foreach (var template in xmlSPTHEMES.GetElementsByTagName("Templates"))
                {
                    // Each Templates element needs DisplayName, TemplateID and Preview children;
                    // when one is missing the [0] index yields null and reading InnerText throws.
                    var element = (XmlElement)template;
                    ListItem item = new ListItem();
                    
                    // Text joins display name and template ID with a pipe, as Name|ID, and Value
                    // points at the preview file under the configuration site's _layouts folder.
                    item.Text = element.GetElementsByTagName("DisplayName")[0].InnerText + "|" + element.GetElementsByTagName("TemplateID")[0].InnerText;
                    item.Value = SPAccessC.GetCPConfigurationRootSite().Site.Url + "/_layouts/" + element.GetElementsByTagName("Preview")[0].InnerText;
                    ddlThemeItems.Add(item);
                }
            }
            return ddlThemeItems;
        }

        public static bool IsProtocolAllowed(string protocol)
        {
            return SPUrlUtility.IsProtocolAllowed(protocol);
        }

        /// <summary>
        /// Gets a localized SharePoint resource string
        /// </summary>
        /// <param name="key">The resource key</param>
        /// <returns>The resource string</returns>
        public static string GetSPResourcesString(string key)
        {
            return SPResource.GetString(key);
        }
    }
}
