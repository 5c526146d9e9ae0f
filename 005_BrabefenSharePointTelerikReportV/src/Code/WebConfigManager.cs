/*
 * Manages web.config changes for a SharePoint web application, tagged with one fixed owner string
 * so they can be found again. Each change arrives as a key/value pair. The key is the modification
 * name, and the value holds the parent XPath and the node XML joined by '#'. The code can test
 * whether an owned change already exists, build a new EnsureChildNode change, or gather all owned
 * changes. Separately, it backs up each zone's web.config to a timestamped file and reports the
 * result to both ULS and the event log.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;


namespace Brabefen.SharePoint.Telerik.ReportViewer45.Code
{
    class WebConfigManager
    {
        /// <summary>
        /// Every modification built here carries this owner. Matching and gathering filter on it,
        /// so changing the value leaves entries applied under the old owner unmatched.
        /// </summary>
        public  const string modificationOwner = "Brabefen_SharePoint_Telerik";
        public List<KeyValuePair<string, string>> modificationsList;


        public WebConfigManager() { }

        public bool CheckIfNodeExist(SPWebApplication webapplication, KeyValuePair<string, string> kvp)
        {

            bool segmentExist = false;
            foreach (SPWebConfigModification item in webapplication.WebConfigModifications)
            {
                // Matches on owner, name and node XML, but not on path. kvp.Value must contain
                // '#', or indexing [1] throws.
                if (item.Owner == modificationOwner && item.Name == kvp.Key && item.Value == kvp.Value.Split('#')[1].ToString())
                {
                    segmentExist = true;
                    break;
                }

            }
            return segmentExist;
        }
        public SPWebConfigModification createWebConfigModification(SPWebApplication webapp, KeyValuePair<string, string> kvp, uint sequence)
        {

            // For example, the value "configuration/system.web#<node/>" gives path
            // "configuration/system.web" and node XML "<node/>". Any text after a second '#' is
            // dropped.
            SPWebConfigModification modification = new SPWebConfigModification(kvp.Key, kvp.Value.Split('#')[0].ToString())
            {
                Sequence = sequence,
                Owner = modificationOwner,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = kvp.Value.Split('#')[1].ToString()
            };

            return modification;
        }

        /// <summary>
        /// Only collects the owned entries into a separate collection. Taking them out of
        /// WebConfigModifications is left to the caller, which avoids altering cols while it is
        /// being indexed.
        /// </summary>
        public System.Collections.ObjectModel.Collection<SPWebConfigModification> removeWebConfigModification(SPWebApplication webapp)
        {

            System.Collections.ObjectModel.Collection<SPWebConfigModification> cols = webapp.WebConfigModifications;
            System.Collections.ObjectModel.Collection<SPWebConfigModification> colsToDel = new System.Collections.ObjectModel.Collection<SPWebConfigModification>();

            for (int i = 0; i < cols.Count; i++)
            {

                if (cols[i].Owner==modificationOwner)
                {
                    colsToDel.Add(cols[i]);
                }
            }
            return colsToDel;
        }

        public  void BackupWebConfigs(SPWebApplication webApp)
        {
            try
            {
                foreach (var iisSetting in webApp.IisSettings)
                {
                    var iisSettingValue = iisSetting.Value;
                    string CurrentwebsitePath = iisSettingValue.Path.FullName;

                    string NewFilePath = CurrentwebsitePath + "\\web.config";
                    // Parts are not zero-padded, so month 3, day 2, hour 9 yields "_3_2_9_". Two
                    // backups within the same second get the same name, and the later one
                    // overwrites the earlier.
                    string BackUpPath = CurrentwebsitePath + "\\web"+DateTime.Now.Year+ "_" 
                        + DateTime.Now.Month+ "_"
                        + DateTime.Now.Day + "_" 
                        + DateTime.Now.Hour + "_" 
                        + DateTime.Now.Minute + "_"
                        + DateTime.Now.Second+".bak";

                    // The backup is parsed and rewritten by XDocument rather than copied byte for
                    // byte. A malformed web.config throws and goes to the catch block.
                    var doc = System.Xml.Linq.XDocument.Load(NewFilePath);
                    doc.Save(BackUpPath);
                }
                // Success is reported to ULS and to the event log with event ID 214. An exception
                // in any zone ends the loop, so later zones get no backup.
                LoggingManager.LogError("SAEF", "Back Up is successfull");
                EventlogManager.LogInfo("Back Up is successfull", System.Diagnostics.EventLogEntryType.Information, 214);
            }
            catch (Exception ex)
            {
                // The exception text and stack trace go only to ULS. The event log entry gets just
                // the short message.
                LoggingManager.LogError("SAEF", "Back Up is Unsuccessfull " + ex.Message + ex.StackTrace);
                EventlogManager.LogInfo("Back Up is Unsuccessfull", System.Diagnostics.EventLogEntryType.Error, 214);

            }
        }

    }
}
