/*
 * Reads configuration settings from two sources and serves them to the rest of the program.
 * Parameter rows in a SharePoint settings list on the configuration root site are loaded into a
 * dictionary, which is cached. XML files under the app data path supply categories, hidden
 * settings, visible settings and per-setting control attributes. LoadConfigSettings must run
 * before GetConfigSettings or LogConfigSettings can return anything, because both only read the
 * cache entry it writes. A separate factory at the end turns an SPWebApplication into a tree node
 * for the web application level.
 */
namespace Belvovan.Core.Logic
{
    using Belvovan.CommonCore;
    using Belvovan.CPCommon;
    using Belvovan.Lib;
    using Belvovan.SPAccessCore;
    using Microsoft.Security.Application;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using galsaRio.Logic;

    /// <summary>
    /// Stateless helpers apart from the shared resource manager below and the cache and
    /// CoreCommon.DomainMappings that loading writes to.
    /// </summary>
    public static class ConfSetMethods
    {
        /// <summary>
        /// Looks up strings under the base name "Resources.ConfigSettings" in the assembly loaded
        /// by name "App_GlobalResources". The assembly is loaded when the class initializes, so if
        /// it cannot be loaded, every member of this class fails to initialize, not just resource
        /// lookups.
        /// </summary>
        private static ResourceManager ResourceMgr = new ResourceManager("Resources.ConfigSettings", System.Reflection.Assembly.Load("App_GlobalResources"));

        /// <summary>
        /// Fetches the settings list, throwing if it cannot be found, then queries one item by key.
        /// If no item matches, the returned struct keeps its default null fields rather than the
        /// empty strings the six-argument constructor would set. A matched item must hold a value
        /// in all five columns, since ToString is called on each of them.
        /// </summary>
        public static ConfigSettingData GetConfigSettingsByKey(string KeyName)
        {
            string empty = string.Empty;
            SPList configList = ConfigSetMethods.GetConfigList(SPAccessC.GetCPConfigurationRootSite(), "ControlPoint Settings");
            if (configList == null)
            {
                throw new Exception(ConfigSetMethods.GetListNotFoundExceptionText());
            }
            SPListItem item = ConfigSetMethods.GetConfigSettingByKeySPQuery(configList, KeyName);
            ConfigSettingData data = new ConfigSettingData();
            if (item != null)
            {
                data.categoryid = item["Category"].ToString();
                data.description = item["Description"].ToString();
                data.paramName = item["Parameter Name"].ToString();
                data.paramValue = item["Parameter Value"].ToString();
                data.notes = item["Notes"].ToString();
            }
            return data;
        }

        /// <summary>
        /// Returns parameter names upper-cased and trimmed, each listed once in the order first
        /// seen. Because of the upper-casing, rows named "Foo " and "FOO" produce the single entry
        /// "FOO".
        /// </summary>
        public static List<string> GetAllConfigSettingsInList()
        {
            List<string> list = new List<string>();
            string paramName = string.Empty;
            SPList configList = ConfigSetMethods.GetConfigList(SPAccessC.GetCPConfigurationRootSite(), "ControlPoint Settings");
            if (configList == null)
            {
                throw new Exception(ConfigSetMethods.GetListNotFoundExceptionText());
            }
            foreach (SPListItem configItem in SPAccess.GetListItemsWithSPQuery(configList, 0x1f4))
            {
                if (configItem["Parameter Name"] != null)
                {
                    paramName = configItem["Parameter Name"].ToString().ToUpper().Trim();
                }
                if (!list.Contains(paramName))
                {
                    list.Add(paramName);
                }
            }
            return list;
        }

        public static List<ConfigCategoryData> readConfigCategoriesFile()
        {
            string errorMessage;
            // The file name is appended with a backslash, so the app data path is expected without
            // a trailing separator.
            string filePath = Common.GetAppDataPath() + @"\Settings_categories.xml";
            List<ConfigCategoryData> collection = new List<ConfigCategoryData>();
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                // A missing attribute makes the indexer return null and .Value throw, and that is
                // turned into the message below naming the file. One bad record aborts the whole
                // read, so no partial list is returned.
                foreach (XmlNode node in doc.GetElementsByTagName("CATEGORY"))
                {
                    try
                    {
                        // The argument order matches the constructor, with ID first and NAME
                        // second; the constructor trims both. Duplicate IDs are kept.
                        collection.Add(new ConfigCategoryData(node.Attributes["ID"].Value, node.Attributes["NAME"].Value));
                    }
                    catch (Exception exception)
                    {
                        errorMessage = exception.Message;
                        throw new Exception(string.Concat(new object[] { "Problem in readSettingUpdateFile encounered: ", errorMessage, ".\r\nA record in the Settings file ", filePath, " lacks at least one of the attributes ID, NAME\r\n" }));
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            // Sorts by the trimmed NAME with the default string comparer. LINQ ordering is stable,
            // so categories with equal names keep their file order.
            collection = (from ccd in collection orderby ccd.category select ccd).ToList<ConfigCategoryData>();
            return collection;
        }

        /// <summary>
        /// Reads SETTING elements that must carry PARAMNAME, PARAMVALUE and CATEGORY. Each becomes
        /// a setting with empty description and notes and the type "H". A missing file or a missing
        /// attribute throws.
        /// </summary>
        public static List<ConfigSettingData> readConfigHiddenSettingsFile()
        {
            string errorMessage;
            List<ConfigSettingData> list = new List<ConfigSettingData>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string filePath = Common.GetAppDataPath() + @"\HiddenSettings.xml";
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                foreach (XmlNode node in doc.GetElementsByTagName("SETTING"))
                {
                    string key;
                    string paramValue;
                    string categoryid;
                    try
                    {
                        key = node.Attributes["PARAMNAME"].Value;
                        paramValue = node.Attributes["PARAMVALUE"].Value;
                        categoryid = node.Attributes["CATEGORY"].Value; 
                    }
                    catch (Exception exception)
                    {
                        errorMessage = exception.Message;
                        throw new Exception(string.Concat(new object[] { "Problem in readSettingUpdateFile encounered: ", errorMessage, ".\r\nA record in the Settings file ", filePath, " lacks at least one of the attributes PARAMNAME, PARAMVALUE, CATEGORY\r\n" }));
                    }
                    // The dictionary serves only as a seen-set with the default case-sensitive
                    // comparer. The first record for a name wins, so "Foo" and "FOO" are both
                    // kept, but a second "Foo" is dropped.
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, paramValue);
                        list.Add(new ConfigSettingData(key, paramValue, "", "", categoryid, "H"));
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            return list;
        }

        /// <summary>
        /// Same as the hidden settings reader, except that each SETTING also needs a SHOWTYPE
        /// attribute, which becomes the setting type in place of the fixed "H".
        /// </summary>
        public static List<ConfigSettingData> readConfigSettingsFile()
        {
            string errorMessage;
            List<ConfigSettingData> list = new List<ConfigSettingData>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string filePath = Common.GetAppDataPath() + @"\Settings.xml";
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                foreach (XmlNode node in doc.GetElementsByTagName("SETTING"))
                {
                    string key;
                    string paramValue;
                    string categoryid;
                    string showType;
                    try
                    {
                        key = node.Attributes["PARAMNAME"].Value;
                        paramValue = node.Attributes["PARAMVALUE"].Value;
                        categoryid = node.Attributes["CATEGORY"].Value;
                        showType = node.Attributes["SHOWTYPE"].Value;
                    }
                    catch (Exception exception)
                    {
                        errorMessage = exception.Message;
                        throw new Exception(string.Concat(new object[] { "Problem in readSettingUpdateFile encounered: ", errorMessage, ".\r\nA record in the Settings file ", filePath, " lacks at least one of the attributes PARAMNAME, PARAMVALUE, CATEGORY, SHOWTYPE\r\n" }));
                    }
                    // The first occurrence of an exact-case PARAMNAME wins; later duplicates are
                    // silently skipped.
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, paramValue);
                        list.Add(new ConfigSettingData(key, paramValue, "", "", categoryid, showType));
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            return list;
        }

        /// <summary>
        /// Reads ATTRIBUTE elements that need PARAMNAME, CONTROL and CONTROLVALUES. Each distinct
        /// name gets a user-friendly label from the resources.
        /// </summary>
        public static List<ConfigSettingAttributesData> readConfigSettingAttributesFile()
        {

            string errorMessage;
            List<ConfigSettingAttributesData> list = new List<ConfigSettingAttributesData>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string filePath = Common.GetAppDataPath() + @"\Settings_attributes.xml";
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                foreach (XmlNode node in doc.GetElementsByTagName("ATTRIBUTE"))
                {
                    string paramName;
                    string paramControl;
                    string paramControlValues;
                    try
                    {
                        paramName = node.Attributes["PARAMNAME"].Value;
                        paramControl = node.Attributes["CONTROL"].Value;
                        paramControlValues = node.Attributes["CONTROLVALUES"].Value;
                    }
                    catch (Exception exception)
                    {
                        errorMessage = exception.Message;
                        throw new Exception(string.Concat(new object[] { "Problem in readConfigSettingAttributesFile encounered: ", errorMessage, ".\r\nA record in the Settings file ", filePath, " lacks at least one of the attributes PARAMNAME, CONTROL, CONTROLVALUES\r\n" }));
                    }
                    if (!dictionary.ContainsKey(paramName))
                    {
                        // The name serves as both the resource key and the fallback, so a setting
                        // with no resource entry shows its own name, HTML-encoded.
                        string resourceText = GetResourceText(paramName, paramName);
                        dictionary.Add(paramName, paramControl);
                        list.Add(new ConfigSettingAttributesData(paramName, paramControl, paramControlValues, resourceText));
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            return list;
        }

        /// <summary>
        /// Resolves ResourceCode in the current thread's culture, ignoring case. Any lookup
        /// exception is logged and treated as not found. A null or empty result falls back to
        /// defaultText. The result is always HTML-encoded, so callers must not encode it again; for
        /// example, a missing code with default "A&lt;B" returns "A&amp;lt;B".
        /// </summary>
        public static string GetResourceText(string defaultText, string ResourceCode)
        {
            string resourceDesc= "";
            try
            {
                // This sets the flag on the shared static manager, so the setting applies to every
                // caller, not only this lookup.
                ResourceMgr.IgnoreCase = true;
                
                resourceDesc = ResourceMgr.GetString(ResourceCode, System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), new TraceSwitch("GeneralTrace", "GeneralTrace"), 0x408);

            }
            if (string.IsNullOrEmpty(resourceDesc))
            {
                resourceDesc = defaultText;
            }
            return Microsoft.Security.Application.Encoder.HtmlEncode(resourceDesc);
        }

        /// <summary>
        /// Reloads the settings from the web returned by GetCPConfigurationRootSiteOld.
        /// </summary>
        public static void StoreConfigSettings(bool useFreshWeb)
        {
            LoadConfigSettings(SPAccessC.GetCPConfigurationRootSiteOld());
        }

        /// <summary>
        /// Builds the settings dictionary from the list, caches it, and caches the claims flag.
        /// When cpWeb is null, the list is looked up by title alone instead of on a given web.
        /// </summary>
        public static void LoadConfigSettings(SPWeb cpWeb)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string key = string.Empty;
            string itemValue = string.Empty;
            SPList configList = (cpWeb == null) ? ConfigSetMethods.GetConfigList("ControlPoint Settings") : ConfigSetMethods.GetConfigList(cpWeb, "ControlPoint Settings");
            if (configList == null)
            {
                throw new Exception(ConfigSetMethods.GetListNotFoundExceptionText());
            }
            // Names are upper-cased but not trimmed, and values are trimmed. ProcessAppSetting
            // keeps only the first value per key, so later rows with the same name are ignored.
            foreach (SPListItem configItem in SPAccess.GetListItemsWithSPQuery(configList, 0x1f4))
            {
                if ((configItem["Parameter Name"] != null) && (configItem["Parameter Value"] != null))
                {
                    key = configItem["Parameter Name"].ToString().ToUpper();
                    itemValue = configItem["Parameter Value"].ToString().Trim();
                }
                ProcessAppSetting(dictionary, key, itemValue);
            }


            // The claims flag is computed only when the cache has no entry for it, so later
            // reloads keep the first value.
            if (xcCache.getStoredCacheObject("BelvovanIsClaimsEnabled", false) == null)
            {
                xcCache.StoreCacheObject(CommonProcessing.VersionCompatible.IsClaimsEnabled(SPAccessC.GetBelvovanWAP()), "BelvovanIsClaimsEnabled");
            }
            // The dictionary is stored here under the key that GetConfigSettingsOnServer reads
            // back.
            xcCache.StoreCacheObject(dictionary, "ControlPointSettings");

            string connKey = Common.xcAdminConn.ToUpper();
            // A further rewrite of the admin connection string runs when offline, the key is
            // present, and isUseSQLAccount reports true. This is on top of the one
            // ProcessAppSetting already applies when offline.
            if (!SPAccessC.isOnline && dictionary.ContainsKey(connKey) && CoreCommon.isUseSQLAccount())
            {
                dictionary[connKey] = Common.UpdateAdminConnectionString(dictionary[connKey]);
            }
        }

        /// <summary>
        /// Writes every cached setting to the trace, but only when the traverse timing switch is at
        /// verbose level. A null or empty cache is reported as an error instead.
        /// </summary>
        public static void LogConfigSettings()
        {
            if (galsaRio.Logic.Traverse.TraverseTimingSwitch.TraceVerbose)
            {
                Dictionary<string, string> configSettings = GetConfigSettings();
                if ((configSettings != null) && (configSettings.Count > 0))
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "# ControlPoint   Settings:  #", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "# Key: #:Value#", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    string connKey = Common.xcAdminConn.ToUpper();
                    foreach (KeyValuePair<string, string> pair in configSettings)
                    {
                        // The admin connection string value is masked so that credentials it may
                        // contain never reach the log.
                        string value = (pair.Key == connKey) ? "********" : pair.Value;
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "# " + pair.Key + ": #:" + value + "#", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    }
                }
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "# ControlPoint Settings are Empty #", galsaRio.Logic.Traverse.TraverseTimingSwitch);
                }
            }
        }

        /// <summary>
        /// Adds one list row to the dictionary being built. When offline, the admin connection
        /// value is rewritten before it is stored. Only the first value for a key is stored.
        /// </summary>
        public static void ProcessAppSetting(Dictionary<string, string> ret, string itemKey, string itemValue)
        {
            string connKey = Common.xcAdminConn.ToUpper();
            if (!SPAccessC.isOnline && (itemKey == connKey))
            {
                itemValue = Common.UpdateAdminConnectionString(itemValue);
            }
            if (!ret.ContainsKey(itemKey))
            {
                ret.Add(itemKey, itemValue);
            }
            // This matches "DOMAINMAPPING" because the caller upper-cases keys. Every non-empty
            // occurrence replaces CoreCommon.DomainMappings with a freshly parsed dictionary,
            // including duplicates whose value was not stored above, so the last such row decides
            // the mappings.
            if ((itemKey == "DomainMapping".ToUpper()) && (itemValue != ""))
            {
                CoreCommon.DomainMappings = new Dictionary<string, string>();
                GetDictionaryOfDomainMappings(itemValue, ref CoreCommon.DomainMappings);
            }
        }

        /// <summary>
        /// Parses "a:b,c:d" into {a→b, c→d} and adds the pairs to dictMappings. Entries without
        /// exactly one colon, such as "x", "a:b:c" or the empty entry left by a trailing comma, are
        /// logged and skipped. Parts are not trimmed, so "a:b, c:d" stores the key " c". For a
        /// repeated left side, the first mapping wins.
        /// </summary>
        public static void GetDictionaryOfDomainMappings(string itemValue, ref Dictionary<string, string> dictMappings)
        {
            if (!string.IsNullOrEmpty(itemValue))
            {
                string[] mappings = itemValue.Split(new char[] { ',' });
                foreach (string mapping in mappings)
                {
                    string[] mappingParts = mapping.Split(new char[] { ':' });
                    if (mappingParts.Length != 2)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Domain mapping " + mapping + " is malformed", galsaRio.Logic.Traverse.TraverseTimingSwitch, 270);
                    }
                    else if (!dictMappings.ContainsKey(mappingParts[0]))
                    {
                        dictMappings.Add(mappingParts[0], mappingParts[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the dictionary cached by LoadConfigSettings, with upper-cased keys.
        /// </summary>
        public static Dictionary<string, string> GetConfigSettings()
        {
            return GetConfigSettingsOnServer();
        }

        public static Dictionary<string, string> GetConfigSettingsOnServer()
        {
                          // The cast yields null when the cache returns nothing, so callers such
                          // as LogConfigSettings must check for null.
                          return (Dictionary<string, string>)xcCache.getStoredCacheObject("ControlPointSettings", false);
        }

        /// <summary>
        /// Finds fileName in the root folder of the application data list on cpWeb, reads its bytes
        /// and parses them into an XmlDocument.
        /// </summary>
        public static XmlDocument GetAppDataByFileName(string fileName, SPWeb cpWeb)
        {
            SPFile file = ConfigSetMethods.GetSPFileByFileName(ConfigSetMethods.GetConfigList(cpWeb, "ControlPoint Application Data").RootFolder, fileName);
            byte[] buffer = file.OpenBinary();
            XmlDocument document = new XmlDocument();
            using (Stream stream = new MemoryStream(buffer))
            {
                document.Load(stream);
            }
            return document;
        }

        /// <summary>
        /// Same lookup, returning an XDocument. The StreamReader decides the text encoding, and the
        /// document is fully loaded before the nested streams are disposed.
        /// </summary>
        public static System.Xml.Linq.XDocument GetAppDataByFileNameAsXDoc(string fileName, SPWeb cpWeb)
        {
            SPFile file = ConfigSetMethods.GetSPFileByFileName(ConfigSetMethods.GetConfigList(cpWeb, "ControlPoint Application Data").RootFolder, fileName);
            byte[] buffer = file.OpenBinary();
            System.Xml.Linq.XDocument xDoc;
            using (Stream stream = new MemoryStream(buffer))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    using (XmlReader xr = XmlReader.Create(sr))
                    {
                        xDoc = XDocument.Load(xr);
                    }
                }


            }

            return xDoc;

        }

        /// <summary>
        /// Writes a setting through ReplaceSettingsListValue against the configuration root site
        /// URL, passing the name, value and category and fixed values for the remaining arguments.
        /// </summary>
        public static void UpdateConfigSetting(string paramName, string paramValue,string CategoryId)
        {
            ConfigSetMethods.ReplaceSettingsListValue(SPAccessC.GetCPConfigurationRootSite().Url, paramName, paramValue, null, "", "", true, CategoryId);
        }

        public static void DeleteConfigSetting(string paramName)
        {
            // Removes the named setting from the list on the configuration root site.
            ConfigSetMethods.DeleteSettingsFromList(SPAccessC.GetCPConfigurationRootSite().Url, paramName);
        }
    }

    /// <summary>
    /// A category's ID and display name. Null or empty inputs become empty strings, and the rest
    /// are trimmed.
    /// </summary>
    public struct ConfigCategoryData
    {
        public string category;
        public string categoryid;
        public ConfigCategoryData(string aCategoryid, string aCategory)
        {
            this.category = string.IsNullOrEmpty(aCategory) ? string.Empty : aCategory.Trim();
            this.categoryid = string.IsNullOrEmpty(aCategoryid) ? string.Empty : aCategoryid.Trim();
        }

        public string Category
        {
            get
            {
                return this.category;
            }
        }
        public string CategoryId
        {
            get
            {
                return this.categoryid;
            }
        }
    }

    /// <summary>
    /// One setting row. The constructor trims every field and maps null or empty to an empty
    /// string, while a default-constructed instance keeps nulls.
    /// </summary>
    public struct ConfigSettingData
    {
        public string paramName;
        public string paramValue;
        public string description;
        public string notes;
        public string categoryid;
        public string settingType;

        /// <summary>
        /// atype defaults to empty. Hidden settings pass "H", and visible settings pass their
        /// SHOWTYPE.
        /// </summary>
        public ConfigSettingData(string aName, string aValue, string aDescr, string aNote, string aCategoryid, string atype = "")
        {
            this.paramName = string.IsNullOrEmpty(aName) ? string.Empty : aName.Trim();
            this.paramValue = string.IsNullOrEmpty(aValue) ? string.Empty : aValue.Trim();
            this.description = string.IsNullOrEmpty(aDescr) ? string.Empty : aDescr.Trim();
            this.notes = string.IsNullOrEmpty(aNote) ? string.Empty : aNote.Trim();
            this.categoryid = string.IsNullOrEmpty(aCategoryid) ? string.Empty : aCategoryid.Trim();
            this.settingType = string.IsNullOrEmpty(atype) ? string.Empty : atype.Trim();

        }
    }
    /// <summary>
    /// The control description for one setting, as read from the attributes file.
    /// </summary>
    public struct ConfigSettingAttributesData
    {
        public string paramName;
        public string paramControl;
        public string paramControlValues;
        public string paramUserFriendlyName;
        public ConfigSettingAttributesData(string aName, string aControl, string aValue,string aUserFriendly)
        {
            this.paramName = string.IsNullOrEmpty(aName) ? string.Empty : aName.Trim();
            this.paramControl = string.IsNullOrEmpty(aControl) ? string.Empty : aControl.Trim();
            this.paramControlValues = string.IsNullOrEmpty(aValue) ? string.Empty : aValue.Trim();
            // paramName is assigned before this line, so an empty friendly name falls back to the
            // already trimmed parameter name.
            this.paramUserFriendlyName = string.IsNullOrEmpty(aUserFriendly) ? paramName : aUserFriendly.Trim();
        }
    }
    
}

namespace Belvovan.Core.Logic
{
    using Microsoft.SharePoint.Administration;
    using System;
    using galsaRio.Logic;

    /// <summary>
    /// Builds the tree node for one web application.
    /// </summary>
    public class WebApplicationNodeFactory : NodeFactory
    {
        private SPWebApplication _webApplication;

        ///////////////////////////////////////////////////////////////////
        //  method:     constructor
        ///////////////////////////////////////////////////////////////////
        public WebApplicationNodeFactory(SPWebApplication webApplication)
        {
            // The value is not checked for null; FactoryMethod dereferences it on every call.
            this._webApplication = webApplication;
        }

        ///////////////////////////////////////////////////////////////////
        //  method:     FactoryMethod
        ///////////////////////////////////////////////////////////////////
        public override PTTreeNode FactoryMethod()
        {
            // Creates a new node on each call, typed "WAP", with the web application's Id as both
            // the node id and WAPGUID. The display name comes from GetCPWap and the URL from the
            // default zone. AllChildren is set to true, and the auxiliary resources are populated
            // from the same web application.
            return new PTTreeNode(-1, this._webApplication.Id, "WAP", Common.GetDisplayName(Belvovan.SPAccessCore.SPAccessC.GetCPWap(this._webApplication ), true), Belvovan.SPAccessCore.SPAccessC.GetWAPUrl(this._webApplication, SPUrlZone.Default), -1) { auxRsc = Belvovan.Core.Logic.Selection.SelectionCommon.populateAuxRes(this._webApplication), AllChildren = true, WAPGUID = this._webApplication.Id } ;
        }
    }
}
