/*
 * Manages SharePoint web.config modifications for a web application, each tagged with one fixed
 * owner string. Entries arrive as key/value pairs whose value has the form "parentPath#node". The
 * part before '#' becomes the modification's Path, and the part after it becomes the Value. One
 * method builds EnsureChildNode modifications from such pairs, one detects whether a matching
 * owned entry already exists, and one gathers every owned entry. Before changes, each zone's
 * web.config can be backed up to a timestamped file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;
using Brabefen.ThirdPartyPackage.TelerikWebUIEntries;


namespace Brabefen.SharePoint.Telerik.Web.UI
{
    class WebConfigManager
    {
        /// <summary>
        /// Both lookups filter on this owner, so entries added by other owners are never matched or
        /// collected.
        /// </summary>
        public const string modificationOwner = "Brabefen_SharePoint_Telerik";

        public List<KeyValuePair<string, string>> modificationsList = null;

        public WebConfigManager()
        {
        }

        /// <summary>
        /// Checks if node is already exist.
        /// </summary>
        /// <param name="webapplication">The web application.</param>
        /// <param name="kvp">The node.</param>
        /// <returns></returns>
        public bool CheckIfNodeExist(SPWebApplication webapplication, KeyValuePair<string, string> kvp)
        {
            bool returnValue = false;

            Collection<SPWebConfigModification> modificationCollection = webapplication.WebConfigModifications;

            // Linear scan: a match needs the same owner, the same Name (the pair's key) and the
            // same Value (the text after '#').
            for (int iCount = 0; iCount < modificationCollection.Count; iCount++)
            {
                if (modificationCollection[iCount].Owner == WebConfigManager.modificationOwner && modificationCollection[iCount].Name == kvp.Key)
                {
                    // For the value "configuration/appSettings#<add key='k' />", index 1 is "<add
                    // key='k' />". A value without '#' makes the index throw
                    // IndexOutOfRangeException, and any further '#' cuts the node text short.
                    if (modificationCollection[iCount].Value == kvp.Value.Split('#')[1].ToString())
                    {
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Creates the web config modification.
        /// </summary>
        /// <param name="webapp">The webapp.</param>
        /// <param name="kvp">The KVP.</param>
        /// <param name="sequence">The sequence.</param>
        /// <returns></returns>
        public SPWebConfigModification createWebConfigModification(SPWebApplication webapp ,KeyValuePair<string, string> kvp, UInt32 sequence)
        {

            // The key becomes the modification's Name, and the text before the first '#' becomes
            // its Path, meaning the parent node.
            SPWebConfigModification xmlmod = new SPWebConfigModification(kvp.Key, kvp.Value.Split('#')[0].ToString());
            xmlmod.Sequence = sequence;
            xmlmod.Owner = WebConfigManager.modificationOwner;
            // EnsureChildNode makes SharePoint add the Value node under Path when it is missing,
            // and lower Sequence values are applied first.
            xmlmod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            xmlmod.Value = kvp.Value.Split('#')[1].ToString();
            return xmlmod;
        }

        /// <summary>
        /// Collects the web config modifications added by this owner.
        /// </summary>
        /// <param name="webapp">The webapp.</param>
        public Collection<SPWebConfigModification> removeWebConfigModification(SPWebApplication webapp)
        {
            Collection<SPWebConfigModification> modificationCollection = webapp.WebConfigModifications;
            // Returns a new collection, and the web application's own modification list is left
            // unchanged here.
            Collection<SPWebConfigModification> colWebConfigModToBeSaved = new Collection<SPWebConfigModification>();
            

            for (int iCount = 0; iCount < modificationCollection.Count; iCount++)
            {
                if (modificationCollection[iCount].Owner == WebConfigManager.modificationOwner)

                {
                    colWebConfigModToBeSaved.Add(modificationCollection[iCount]);
                }                           
                
            }
            return colWebConfigModToBeSaved;
        }
        public void BackupWebConfigs(SPWebApplication webApp)
        {
            try
            {
                // One web.config exists per zone whose IIS settings are configured, and each is
                // backed up separately.
                foreach (KeyValuePair<SPUrlZone, SPIisSettings> isetting in webApp.IisSettings)
                {
                    SPIisSettings spIISSetting = isetting.Value;
                    string sPath = spIISSetting.Path.FullName;
                    string sWebConfigPath = sPath + "\\web.config";
                    // Date parts are not zero-padded, so hour 9 and minute 5 give "_9_5". Two
                    // backups within the same second share a name, and the later one overwrites
                    // the earlier.
                    string sBackupWebConfigPath = sPath + "\\web" + DateTime.Now.Year.ToString() +
                                                    "_" + DateTime.Now.Month.ToString() +
                                                    "_" + DateTime.Now.Day.ToString() +
                                                    "_" + DateTime.Now.Hour.ToString() +
                                                    "_" + DateTime.Now.Minute.ToString() +
                                                    "_" + DateTime.Now.Second.ToString() +
                                                    ".bak";
                    // The file is parsed and then re-saved, so the backup is a re-serialized XML
                    // copy rather than a byte-for-byte copy.
                    XDocument wconfig = XDocument.Load(sWebConfigPath);
                    wconfig.Save(sBackupWebConfigPath);
                }
                LoggingManager.LogError("SAEF", "Back Up is successfull");
                EventlogManager.LogInfo("Back Up is successfull", EventLogEntryType.Information, 214);


            }
            catch (Exception ex)
            {
                // A failure in any zone skips the remaining zones. The exception is only logged,
                // so callers cannot tell that the backup failed.
                LoggingManager.LogError("SAEF", "Back Up is Unsuccessfull " + ex.Message + ex.StackTrace);
                EventlogManager.LogInfo("Back Up is Unsuccessfull", EventLogEntryType.Error, 214);
            }
            
           
        }            
    }
}
