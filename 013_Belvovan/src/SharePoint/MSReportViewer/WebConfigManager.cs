/*
 * Builds, finds and gathers SharePoint web.config modifications tagged with one owner string, and
 * copies each IIS zone's web.config to a timestamped backup. Entries arrive as key/value pairs
 * whose value holds a parent path and a child node joined by '#'. The path goes to the
 * modification's constructor, and the node text becomes its Value, which is also what the
 * existence check compares. The owner constant ties creation, lookup and collection together, so
 * entries with other owners are never matched.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using Belvovan.ThirdPartyPackage.MSReportViewer;

namespace Belvovan.SharePoint.MSReportViewer
{
    class WebConfigManager
    {
        /// <summary>
        /// Every modification made here gets this owner, and both the existence check and the
        /// collection step match on it exactly.
        /// </summary>
        public const string modificationOwner = "Belvovan_SharePoint_MSReportviewer";

        public List<KeyValuePair<string, string>> modificationsList;
        public WebConfigManager() { }

        public Boolean CheckIfNodeExist(SPWebApplication webapplication , KeyValuePair<string, string> kvp)
        {
            Boolean flag = false;
            Collection<SPWebConfigModification> modifications = webapplication.WebConfigModifications;
            for (int i = 0; i < modifications.Count;i++ )
            {
                // The value must contain a '#', otherwise index 1 is out of range and an exception
                // is thrown; for "a#b" a match needs Name equal to the key and Value equal to "b".
                if (modifications[i].Owner == modificationOwner && modifications[i].Name == kvp.Key && modifications[i].Value == kvp.Value.Split("#".ToCharArray())[1].ToString())
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        
        }
        public SPWebConfigModification createWebConfigModification( SPWebApplication webapp , KeyValuePair<string,string> kvp , uint sequence)
        {
           // For the value "a#b", "a" becomes the path and "b" the Value; EnsureChildNode adds
           // that node under the path only when it is not already present.
           SPWebConfigModification modification = new SPWebConfigModification(kvp.Key, kvp.Value.Split("#".ToCharArray())[0].ToString());
           modification.Sequence = sequence;
                modification.Owner = modificationOwner;
                modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                modification.Value = kvp.Value.Split("#".ToCharArray())[1].ToString();
                return modification;
        }

        public Collection<SPWebConfigModification> removeWebConfigModification(SPWebApplication webapp)
        {
           
           Collection<SPWebConfigModification> modifications = webapp.WebConfigModifications;

           // A separate collection is filled, so the web application's own collection is left
           // unchanged here.
           Collection<SPWebConfigModification> returnModifications = new Collection<SPWebConfigModification>();
               for (int i = 0; i < modifications.Count; i++)
                 {

           if (modifications[i].Owner == modificationOwner)
                    {
                       returnModifications.Add( modifications[i]);
                    }
                }

               return returnModifications;
        }
        public void BackupWebConfigs(SPWebApplication webApp)
        {
            try
            {
                
                foreach (var iisSetting in webApp.IisSettings)
                {
                    var settings = iisSetting.Value;
                    string webconfigFilepath = settings.Path.FullName;
                    string sourcePath = webconfigFilepath + @"\web.config";
                    // The name carries the local time to the second with unpadded parts, and the
                    // .bak copy sits beside web.config in the zone's directory.
                    string backUpPath = webconfigFilepath + @"\web" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + "_" + DateTime.Now.Second + ".bak";

                    XDocument sourceDoc = XDocument.Load(sourcePath);
                    sourceDoc.Save(backUpPath);

                }
                LoggingManager.LogError("SAEF", "Back Up is successfull");
                EventlogManager.LogInfo("Back Up is successfull", EventLogEntryType.Information, 214);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing web.config, stops the remaining zones and is only
                // logged, never rethrown.
                LoggingManager.LogError("SAEF", "Back Up is Unsuccessfull " + ex.Message + ex.StackTrace);
                EventlogManager.LogInfo("Back Up is Unsuccessfull", EventLogEntryType.Error, 214);
            }
        }
    }
}
