/*
 * Reads the product license, stores it as a serialized stamp in the admin database and the farm
 * table, and updates URL settings in a custom menu config file. GetBelvovanValue picks between two
 * license sources using a switch and records the choice in a static flag; RecordLicenseInfo then
 * merges the result with earlier stored values, sets the farm id and writes the bytes through the
 * data manager. WriteFarmToDB inserts or updates the farm row with freshly built limit bytes.
 * Errors are traced and swallowed in most methods; WriteFarmToDB passes them on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Belvovan.Datalayer;
using System.IO;
using Belvovan.Core.Logic.Details;
using Belvovan.CPCommon;
using xcStandardLib;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using System.Windows.Forms;
using Slps.Licensing.Installation;
using Microsoft.Licensing;
using Microsoft.SharePoint.Administration;
using System.Data.Linq;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace xcActivation
{
    /// <summary>
    ///  The core of the deployment utility. Acquires licensing information, inserts it into the correct positions and 
    ///  updates the KTL customization tables.
    /// </summary>
    public static class DeployActivation
    {

        /// <summary>
        /// Set on every GetBelvovanValue call; true means the license came from CPLicenseActivator
        /// rather than the SLP license store.
        /// </summary>
        static bool isNewLicensing = false;


        /// <summary>
        /// Calls the Core library in CommonProcessing.cs to gather users,people,days,
        /// debugging,package name, licene level, date written and the activation key. 
        /// This uses the activation key to store values and 
        /// re-serialize it into an BelvovanVal struct.
        /// </summary>
        /// <returns></returns>
        public static BelvovanValue GetBelvovanValue()
        {
            // When the "BelvovanLic" switch is not true, the license comes from CPLicenseActivator
            // instead of SLP.
            isNewLicensing = !galsaRio.Logic.SNames.IsTrue("BelvovanLic");

            // Defaults stay in effect for values the license does not set: expire is the current
            // time when there is no Navigation feature, and dateWritten stays empty.
            string features = "";
            DateTime expire = DateTime.Now;
            string activationKey = "";
            string dateWritten = "";
            int users = 0;
            int people = 0;
            string packageLevelName = "";
            // The new path returns before any SLP lookup, so the locals below are used only for
            // the SLP license.
            if (isNewLicensing)
                return CPLicenseActivator.GetBelvovanValuewBrabefen();
            ILicense mxLic = LicenseServices.GetValidLicense();
            // No active license yields null, so callers have no value to record.
            if (mxLic == null)
                return null;

            LoggingUtil.WriteTrace(TraceLevel.Verbose,  "License found", LoggingUtil.GeneralTraceSwitch);
            if (mxLic.Features.Contains("Navigation"))
            {
                expire = mxLic.Features["Navigation"].Limitations.ExpireDate;
            }
            // The limits are cast to int; RecordLicenseInfo treats a People value of 0 or
            // int.MaxValue as not yet set.
            users = (int)mxLic.Limitations.TotalUsageLimit;
            people = (int)mxLic.Limitations.ConcurrentUsageLimit;

            // Package and level are joined with a space, e.g. package P at level L gives "P L".
            packageLevelName = mxLic.PackageName.ToString() + " " + mxLic.LicenseLevel.ToString();
            activationKey = mxLic.ActivationKey;

            // Licenses issued by the earlier cutoff, or Full Feature Set licenses issued by the
            // later one, get every feature code plus 'R'; later Full Feature Set licenses get
            // every code without 'R'; any other package gets only the codes of the features it
            // carries, in runtime-data order.
            if (mxLic.IssueDate <= new DateTime(2011, 8, 1) || (mxLic.PackageName == "Full Feature Set" && mxLic.IssueDate <= new DateTime(2012, 12, 1)))
                features = BelvovanValue.GetAllFeatures() + 'R';
            else if (mxLic.PackageName == "Full Feature Set")
                features = BelvovanValue.GetAllFeatures();
            else
            {
                foreach (IFeatureRuntimeData lic in mxLic.FeaturesRuntimeData)
                    features += BelvovanValue.getFeature(lic.Name);
            }
            BelvovanValue mylic = new BelvovanValue(expire, packageLevelName, dateWritten, users, features, people, activationKey);

            return mylic;
        }


        /// <summary>
        /// Sete the required attributes in the global app registry table and saves the changes.
        /// </summary>

        public static BelvovanValue RecordLicenseInfo(BelvovanValue va, BelvovanValue initialVa, string farmID,string defaultAppPath)
        {
            // The else pairs with the inner if, so nothing is merged when initialVa is null.
            // Example: a stored People of 0 or int.MaxValue and a new People of 25 stamps today's
            // date; a stored People of 10 keeps the stored DateWritten and Users whatever the new
            // license says.
            if (initialVa != null)
                if ((initialVa.People == 0 || initialVa.People == int.MaxValue) && va.People > 0 && va.People < int.MaxValue)
                    va.DateWritten = DateTime.Today;
                else
                {
                    va.DateWritten = initialVa.DateWritten;
                    va.Users = initialVa.Users;
                }

            va.id = farmID;

            // The serialized value, including the farm id set just above, is the only parameter
            // passed to UPDATE_STAMP.
            byte[] valBytes = va.Serialize();
            xcDataManager xcDMgr = new xcDataManager(defaultAppPath);
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("STAMP", valBytes);
            // Connection or SQL failures are traced and not rethrown, so va is returned even when
            // nothing was stored; CloseAll runs either way.
            try
            {
                quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN", xcDMgr);
                xcDMgr.ExecuteSQLWParams("DBCONN", "SQL", "UPDATE_STAMP", parms);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), LoggingUtil.GeneralTraceSwitch);
            }
            finally
            {
                xcDMgr.CloseAll();
            }

            return va;
        }

        public static void UpdateControlPointCustomConfig(string webSiteURL)
        {
            string configFile = "web.config";
            string customConfigLocation = @"TEMPLATE\LAYOUTS\ControlPointCustom\";
            string customConfigFile = "webnew.config";
            string layouts = @"_layouts/belvovan/";

            string[] validKeys = new string[] {
                 "ControlPointURL",
                "ControlPointURLFBA"
            
            };

            // The file work runs with elevated privileges so it can read and write under the
            // SharePoint setup folder.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    string pathToConfigFile = SPUtility.GetGenericSetupPath(customConfigLocation);

                    if (Directory.Exists(pathToConfigFile))
                    {
                        DirectoryInfo dir = new DirectoryInfo(pathToConfigFile);
                        string xmlFile = dir.FullName + customConfigFile;
                        if (File.Exists(xmlFile))
                        {
                            XDocument doc = XDocument.Load(xmlFile);

                            foreach (XElement element in doc.XPathSelectElements("configuration/appSettings/add"))
                            {
                                if (element.HasAttributes && element.Attribute("key") != null)
                                {
                                    // Site URL plus the layouts path with exactly one slash
                                    // between them: a site URL S becomes S/_layouts/belvovan/
                                    // whether or not S already ended in a slash.
                                    string newVal = string.Format("{0}{1}", AppendSlashIfNeeded(webSiteURL), layouts);
                                    // Only the two listed keys, matched ignoring case, are
                                    // changed; other appSettings entries are kept as loaded.
                                    if (validKeys.Contains(element.Attribute("key").Value, StringComparer.CurrentCultureIgnoreCase))
                                        element.SetAttributeValue("value", newVal);
                                }
                            }
                            string fullPath = dir + configFile;
                            // When no web.config exists yet, the updated XML is saved as
                            // web.config and webnew.config keeps its old content; otherwise
                            // webnew.config itself is overwritten.
                            if (!File.Exists(fullPath))
                            {
                                doc.Save(fullPath);
                            }
                            else
                            {
                                doc.Save(xmlFile);
                            }
                        }
                    } // it is possible that the directory/folder may not exists, but for many reasons.
                      // it shouldnt break the installation because of this.

                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Could not update the web.config for ControlPoint Custom Menu.  Reason: " + ex.Message, LoggingUtil.GeneralTraceSwitch);
                    //swallow it as it may be missing this keys and reference in config file. 
                }
            });
        }
        /// <summary>
        /// Null or empty input is returned unchanged; "abc" becomes "abc/" and "abc/" stays as it
        /// is.
        /// </summary>
        public static string AppendSlashIfNeeded(string input)
        {
            if (String.IsNullOrEmpty(input))
                return input;
            string newVal = "/";
            if (!input.EndsWith(newVal))
                return input = input + newVal;
            else return input;
        }
        
        public static void WriteFarmToDB(string webSiteURL, string farmid, string farmName, string connectionString, string changeManagerURL = "")
        {
            xcAdminDB myDB;
            // An empty connection string selects the default admin database context.
            if (!string.IsNullOrEmpty(connectionString))
                myDB = Linq.createXcAdminDB(connectionString);
            else
                myDB = Linq.createXcAdminDB();


            try
            {
                xcFarm farm = Linq.GetFarm(farmid, myDB);
                //get any properties that were already in the table
                int propSwitch = 0;
                if (farm != null)
                {
                    // Keeps an existing farm's property switch (index 1 of its stored props) so
                    // the new stamp carries it; a new farm starts from 0.
                    int[] props = ProtoActionsC.GetFarmProps(null, farm);
                    if (props != null)
                        propSwitch = props[1];
                }

                // The same limit bytes are stored as STAMP on both the insert and the update path.
                byte[] stampBytes = ProtoActionsC.getLimitBytes(farmid, propSwitch);

                if (farm == null)
                {
                    farm = new galsaRio.Logic.xcFarm();
                    // new Guid throws if farmid is not in a GUID format; the catch below traces
                    // and rethrows it.
                    farm.FARMGUID = new Guid(farmid);
                    farm.FARMNAME = farmName;
                    farm.URL = webSiteURL;
                    farm.CHANGEMANAGERURL = changeManagerURL;
                    farm.STAMP = stampBytes;
                    farm.IsClaims = VersionCompatible.IsClaimsEnabled(webSiteURL);
                    Linq.InsertEntity(farm, myDB, false);
                }
                else
                {
                    // An existing farm keeps its stored name; only change manager URL, stamp, URL
                    // and claims flag are refreshed.
                    farm.CHANGEMANAGERURL = changeManagerURL;
                    farm.STAMP = stampBytes;
                    farm.URL = webSiteURL;
                    farm.IsClaims = VersionCompatible.IsClaimsEnabled(webSiteURL);

                }
                // A single SubmitChanges commits either the insert or the updates.
                myDB.SubmitChanges();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), LoggingUtil.GeneralTraceSwitch);
                // Errors are traced and passed to the caller, and the context is disposed in
                // finally either way.
                throw ex;

            }
            finally
            {
                myDB.Dispose();
            }

        }

        /// <summary>
        /// Gets the location of the Change Manager Server from the registry.
        /// </summary>
        /// <returns></returns>
        public static string GetChangeMangerURLFromRegistry()
        {
            string url = "";
            try
            {
                RegistryKey axKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Belvovan");
                if (axKey != null)
                {
                    // A missing CMWebSiteUrl value makes GetValue return null and ToString throw;
                    // the catch traces it and the empty default is returned, as when the key is
                    // absent.
                    url = axKey.GetValue("CMWebSiteUrl").ToString();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetChangeManagerURLFromRegistry: " + ex.ToString(), LoggingUtil.GeneralTraceSwitch);
            }
            return url;
        }
    }
}
