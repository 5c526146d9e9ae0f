using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Belvovan.SPAccessAdmin;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;

namespace Belvovan.Lib
{
    /// <summary>
    /// Tthe class contains methods for accessing the ControlPoint Configuratoin site
    /// </summary>
    public class ConfigSetMethods
    {
        public const string TASKDETAILTABLENAME = "TaskDetail";
        public const string TASKMASTERTABLENAME = "TaskMaster";
        public const string SETTINGS_LIST_NAME = "ControlPoint Settings";
        public const string APPDATA_LISTNAME = "ControlPoint Application Data";
        public const string REPOSITORY_LISTNAME = "ControlPoint Repository";
        public const string TRACESWITCHES_LISTNAME = "Trace Switches";
        public const string TRACESWITCHES_NAME = "Switch_x0020_Name";
        public const string TRACESWITCHES_LEVEL = "Switch_x0020_Level";
        public const string CONTROLPOINTLOG_LISTNAME = "ControlPoint Log";
        public const string MENUS_LISTNAME = "ControlPoint Menus";
        public const string CPTASKINSTRUCTIONS_LISTNAME = "ControlPoint Task Instructions";
        public const string CPCONFIGSITETITLE = "ControlPoint Configuration Site";
        public const string CPCONFIGSITENAME = "cpconfig";
        public const string LIST_KEY_COLUMN_NAME = "Parameter Name";
        public const string LIST_CATEGORY_COLUMN_NAME = "Category";
        public const string LIST_MISC_FIELD_CHOICE = "Miscellaneous and Custom";
        public const string LIST_VALUE_COLUMN_NAME = "Parameter Value";
        public const string LIST_DESC_COLUMN_NAME = "Description";
        public const string LIST_NOTES_COLUMN_NAME = "Notes";
        public const string LIST_MODIFIED_BY_COLUMN_NAME = "Modified By";
        public const string LIST_MODIFIED_COLUMN_NAME = "Modified";
        public const int MAX_COLUMN_LEN = 255;
        public const string CONN_STRING_TO_INCLUDE = "xcAdminConnectionString";
        public const string INBOUND_URL = "INBOUNDCONTROLPOINTURL";
        public const string CPSITEREFISNULL = "ControlPoint Site reference is null";
        public const string BELVOVAN_MENUS_LISTNAME = "Belvovan Menus";

        /// <summary>
        /// Shared static state: WriteLog, WriteToRepositoryList and GetTraceSwitches all read it
        /// and throw when it is null, so it must be assigned to the configuration site's web first.
        /// The same value is seen by every caller in the process.
        /// </summary>
        public static SPWeb CPWeb;
        /// <summary>
        /// Default task id for log and repository entries; WriteToRepositoryList uses it only when
        /// its own taskID argument is null or empty.
        /// </summary>
        public static string TaskID;
        /// <summary>
        /// Gets a reference to the SPWeb for the provided
        /// ControlPoint Configuration Site
        /// </summary>
        /// <param name="web">SPWeb for ControlPoint Configuration Site</param>
        /// <param name="list">String being the ControlPoint List name.
        ///                     You can specify the following:
        ///                   "Configuration List" to get the Configuration list reference
        /// </param>
        /// <returns>SPList</returns>
        public static SPList GetConfigList(SPWeb web, string listName)
        {
            // Null is returned both when the web is null and when no list matches, so callers must
            // check the result.
            var retlist = (SPList)null;

            if (web != null)
            {
                // Matches on the list's root folder name, the URL segment, not its display title.
                // The comparison ignores case. When several lists match, the first one in
                // web.Lists order is used.
                var list = (from SPList lst in web.Lists
                            where lst.RootFolder.Name.Equals(listName, StringComparison.InvariantCultureIgnoreCase)
                            select lst);

                if (list != null && list.Any())
                {
                    retlist = list.FirstOrDefault();
                }
            }
            return retlist;
        }

        public static SPListItem GetConfigSettingByKeySPQuery(SPList list, string key)
        {

            SPListItemCollection items = null;
            SPQuery query = new SPQuery();

            // Only the first matching item is fetched. The Recursive scope also finds items stored
            // in subfolders.
            query.RowLimit = 1;
            query.ViewAttributes = "Scope=\"Recursive\"";
            // Parameter_x0020_Name is the internal field name of the "Parameter Name" column, with
            // the space encoded. The key is XML-escaped so characters such as < or & cannot break
            // the CAML.
            query.Query = "<Where><Eq><FieldRef Name=\"Parameter_x0020_Name\" /><Value Type='Text'>" + System.Security.SecurityElement.Escape(key) + "</Value></Eq></Where>";
            items = list.GetItems(query);
            SPListItem settingItem = null;
            // Returns null when no item has that key.
            if (items.Count > 0)
            {
                settingItem = items[0];
               
            }
            return settingItem;
            
        }

        public static SPList GetConfigList(string listName)
        {
            var list = (SPList)null;
            SPWeb web = null;
            bool bListFromWeb = false;
            // The configuration site is found by comparing each web's Name and Title, lowercased
            // and trimmed, to the lowercased site title.
            string sSiteName = CPCONFIGSITETITLE;
            try
            {
                var site = SPContext.Current.Site;
                //Define the name of the config site here
                sSiteName = sSiteName.ToLower().Trim();
                // AllWebs hands out a new SPWeb for each element, so webs that do not match are
                // disposed at once. The matching web is kept for the list lookup and disposed in
                // the finally block.
                foreach (SPWeb w in site.AllWebs)
                {
                    string webname = w.Name.ToLower().Trim();
                    string webnameTitle = w.Title.ToLower().Trim();
                    if (webname.Equals(sSiteName) || webnameTitle.Equals(sSiteName))
                    {
                        web = w;
                        break;
                    }
                    w.Dispose();
                }
                list = GetConfigList(web, listName);
                bListFromWeb = list != null;
                // When the web is not found, or the list is absent from it, the lookup is retried
                // from the current HTTP request.
                if(list == null)
                {
                    list = GetConfigListByHttp(listName);
                }
            }
            
            catch
            {
                list = GetConfigListByHttp(listName);
            }
            finally
            {
                // The web is kept open when the returned list belongs to it.
                if (web != null && !bListFromWeb)
                {
                    web.Dispose();
                }
            }

            return list;
        }

        /// <summary>
        /// Fallback for the GetConfigList method above.  IF the HTTPContext.Curret.Site is not retrievable, this method will be used.
        /// It builds the new SPWeb object from the current http request.
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        private static SPList GetConfigListByHttp(string listName)
        {
            var list = (SPList)null;
            SPWeb web = null;
            SPSite site = null;
            try
            {
                // Returns null outside a web request. Exceptions are swallowed below, so every
                // failure also yields null.
                if (System.Web.HttpContext.Current != null)
                {
                    string url = System.Web.HttpContext.Current.Request.Url.ToString();
                    int nCharPA = url.IndexOf("/", 9);
                    if (nCharPA >= 0)
                    {
                        site = new SPSite(url.Substring(0, nCharPA));
                        web = site.OpenWeb();
                        list = GetConfigList(web, listName);
                        // The site and web stay open while the returned list uses them.
                        if (list == null)
                        {
                            web.Dispose();
                            site.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        /// <summary>
        /// Gets text to be displayed on an exception message.
        /// </summary>
        /// <returns>String telling which list was not found</returns>
        public static string GetListNotFoundExceptionText(string ListName)
        {
            return string.Format("Cannot find the {0} List", ListName);
        }

        /// <summary>
        /// Gets text to be displayed on an exception message.
        /// </summary>
        /// <returns>String telling which list was not found</returns>
        public static string GetListNotFoundExceptionText()
        {
            return GetListNotFoundExceptionText(SETTINGS_LIST_NAME);
        }


        /// <summary>
        /// Gets the Id of the provided list item specified by the key
        /// </summary>
        /// <param name="spList">List to search</param>
        /// <param name="key">Item Id</param>
        /// <returns>List ID</returns>
        private static int GetListItemID(SPList spList, string key)
        {
            // int.MinValue is the "not found" sentinel that DeleteKeyValuePair,
            // AddOrReplaceKeyValuePair and AddConnStringToList test for.
            var retVal = int.MinValue;
            var title = string.Empty;
            if (!string.IsNullOrEmpty(key))
            {
                title = key.Trim();
            }
            if (spList != null)
            {
                // Matches on the Title field, not on "Parameter Name", and fetches only the ID of
                // the first match.
                var spq = new SPQuery
                {
                    RowLimit = 1,
                    Query = string.Format("<Where><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq></Where>", "Title", System.Security.SecurityElement.Escape(key)),
                    ViewFields = "<FieldRef Name='ID' />",
                    ViewFieldsOnly = true
                };
                var tempItems = spList.GetItems(spq);
                if (tempItems != null && tempItems.Count > 0)
                {
                    retVal = tempItems[0].ID;
                }
            }
            return retVal;
        }

        private static SPListItemCollection GetListItemsWithSPQuery(SPList list)
        {
            // At most 2000 items are read. Items beyond that are invisible to every caller of this
            // overload, including the key scan and the trace switch load.
            return GetListItemsWithSPQuery(list, 2000);
        }
        /// <summary>
        /// Returns list items from the list configuration
        /// </summary>
        /// <param name="list"></param>
        /// <param name="rowLimit"></param>
        /// <returns></returns>
        private static SPListItemCollection GetListItemsWithSPQuery(SPList list, uint rowLimit)
        {
            SPQuery query = new SPQuery();
            query.RowLimit = rowLimit;
            return list.GetItems(query);
        }
        /// <summary>
        /// Finds a list item in a particular ControlPoint config list
        /// </summary>
        /// <param name="list">List of type SPList</param>
        /// <param name="fieldName">Which field to look at for a specific matching value</param>
        /// <param name="value">Value in the named field required</param>
        /// <returns>SPListItem</returns>
        public static SPListItem GetListItemByValue(SPList spList, string fieldName, string value)
        {
            if (spList != null)
            {
                // Side effect on every lookup: when the first field is titled "Title", its display
                // name is changed to "Parameter Name" and the list is saved, so the key column can
                // be read by that name.
                if (spList.Fields[0].Title.ToString().ToUpper().Equals("TITLE"))
                {
                    spList.Fields[0].Title = LIST_KEY_COLUMN_NAME;
                    spList.Update();
                }
            }
            SPListItem retVal = null;
            var currentValue = string.Empty;
            if (spList != null)
            {
                // Linear scan over at most 2000 items. The key comparison is exact and
                // case-sensitive, and the first match wins.
                foreach (SPListItem item in GetListItemsWithSPQuery(spList))
                {
                    // A null key cell counts as an empty string, so an empty search value matches
                    // items without a key.
                    currentValue = string.Empty;
                    if (item[LIST_KEY_COLUMN_NAME] != null)
                    {
                        currentValue = item[LIST_KEY_COLUMN_NAME].ToString();
                    }
                    if (currentValue == value)
                    {
                        retVal = item;
                        break;
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Gets the item with the given key from a ControlPoint config list
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        private static SPListItem GetListItem(SPList spList, string key)
        {
            return GetListItemByValue(spList, null, key);
        }

        public static SPFile GetSPFileByFileName(SPFolder folder, string fileName)
        {

            // First file whose name matches, ignoring case. Returns null when none matches.
            foreach (SPFile wiki in folder.Files)
            {
                if (wiki.Name.ToUpper() == fileName.ToUpper())
                {
                    return wiki;
                }
            }
            return null;
        }


        /// <summary>
        /// Adds a new item to a ControlPoint config list 
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        /// <param name="value">Value of the 'Parameter value' column</param>
        /// <param name="descr">Value of the Description column</param>
        /// <param name="note">Value of the Notes column</param>
        private static void AddListItem(SPList spList, string key, string value, string descr, string note)
        {
            AddListItem(spList, key, value, descr, note, "");
        }
        /// <summary>
        /// Adds a new item to a ControlPoint config list 
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        /// <param name="value">Value of the 'Parameter value' column</param>
        /// <param name="descr">Value of the Description column</param>
        /// <param name="note">Value of the Notes column</param>
        private static void AddListItem(SPList spList, string key, string value, string descr, string note, string category)
        {
            SPListItem item = null;
            // Null inputs become empty strings, and all inputs are trimmed before being stored.
            var tempKey = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            var tempValue = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            var tempDescr = string.IsNullOrEmpty(descr) ? string.Empty : descr.Trim();
            var tempNote = string.IsNullOrEmpty(note) ? string.Empty : note.Trim();
            var tempCategory = string.IsNullOrEmpty(category) ? string.Empty : category.Trim();
            if (spList != null)
            {
                item = spList.AddItem();
                // The item actually written is the one created from the query collection. It is
                // saved by Update below.
                item = GetListItemsWithSPQuery(spList).Add();
                // Each text column holds at most MAX_COLUMN_LEN (255) characters. Longer values
                // are cut, then trimmed again, so a 300-character value is stored as its first 255
                // characters minus any trailing spaces.
                if (tempKey.Length > MAX_COLUMN_LEN)
                {
                    tempKey = tempKey.Substring(0, MAX_COLUMN_LEN).Trim();
                }
                if (tempValue.Length > MAX_COLUMN_LEN)
                {
                    tempValue = tempValue.Substring(0, MAX_COLUMN_LEN).Trim();
                }
                if (tempDescr.Length > MAX_COLUMN_LEN)
                {
                    tempDescr = tempDescr.Substring(0, MAX_COLUMN_LEN).Trim();
                }
                if (tempNote.Length > MAX_COLUMN_LEN)
                {
                    tempNote = tempNote.Substring(0, MAX_COLUMN_LEN).Trim();
                }
                if (tempCategory.Length > MAX_COLUMN_LEN)
                {
                    tempCategory = tempCategory.Substring(0, MAX_COLUMN_LEN).Trim();
                }
                item[LIST_KEY_COLUMN_NAME] = tempKey;
                item[LIST_VALUE_COLUMN_NAME] = tempValue;
                item[LIST_DESC_COLUMN_NAME] = tempDescr;
                item[LIST_NOTES_COLUMN_NAME] = tempNote;
                // Category is written only in lists that have that column, so lists without it
                // still accept items.
                if (item.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME))
                {
                item[LIST_CATEGORY_COLUMN_NAME] = tempCategory;
                }
                item.Update();
            }
        }

        /// <summary>
        /// Delete an item from a ControlPoint config list
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column to be deleted</param>
        private static void DeleteKeyValuePair(SPList spList, string key)
        {
            // Only the first item whose Title equals the key is deleted. Any duplicates remain.
            var itemToDeleteId = int.MinValue;
            var tempKey = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            if (spList != null)
            {
                itemToDeleteId = GetListItemID(spList, tempKey);
                if (itemToDeleteId != int.MinValue)
                {
                    spList.GetItemById(itemToDeleteId).Delete();
                }
            }
        }

        /// <summary>
        /// Adds or replaces an item in the provided ControlPoint config list
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        /// <param name="value">Value of the 'Parameter value' column</param>
        /// <param name="descr">Value of the Description column</param>
        /// <param name="note">Value of the Notes column</param>
        /// <param name="replaceExistingEntry">Flag to replace an entry if the item already exists</param>
        private static void AddOrReplaceKeyValuePair(SPList spList, string key, string value, string descr, string note, bool replaceExistingEntry)
        {
            AddOrReplaceKeyValuePair(spList, key, value, descr, note, replaceExistingEntry, "");

        }
        /// <summary>
        /// Adds or replaces an item in the provided ControlPoint config list
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        /// <param name="value">Value of the 'Parameter value' column</param>
        /// <param name="descr">Value of the Description column</param>
        /// <param name="note">Value of the Notes column</param>
        /// <param name="replaceExistingEntry">Flag to replace an entry if the item already exists</param>
        private static void AddOrReplaceKeyValuePair(SPList spList, string key, string value, string descr, string note, bool replaceExistingEntry, string category)
        {
            var tempKey = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            if (spList != null)
            {
                // An absent key is always added. An existing key is replaced only when
                // replaceExistingEntry is true, otherwise the list is left unchanged.
                if (GetListItemID(spList, tempKey) == int.MinValue)
                {
                    AddListItem(spList, key, value, descr, note, category);
                    spList.Update();
                }
                else
                {
                    if (replaceExistingEntry)
                    {
                        // Replacement is a delete followed by an add, so the entry gets a new item
                        // ID and new Modified data.
                        DeleteKeyValuePair(spList, key);
                        AddListItem(spList, key, value, descr, note, category);
                        spList.Update();
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether the provided key existes in the given list or not
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="IsValueBlank"></param>
        /// <param name="connStrDescr"></param>
        /// <param name="connStrNote"></param>
        /// <returns></returns>
        private static bool IsKeyInConfigSettingList(SPList configList, string key, ref bool IsValueBlank, ref string connStrDescr, ref string connStrNote, ref string category)
        {
            // The description and note keep what the caller passed in unless the stored item has
            // them.
            var IsKeyPresent = false;
            IsValueBlank = false;
            string sCategory = "";
            SPListItem existingItem = null;
            if (configList != null)
            {
                existingItem = GetListItem(configList, key);
                if (existingItem != null)
                {
                    IsKeyPresent = true;
                    // True when the value cell is null or only whitespace.
                    IsValueBlank = ((existingItem[LIST_VALUE_COLUMN_NAME] == null) || (existingItem[LIST_VALUE_COLUMN_NAME] != null && existingItem[LIST_VALUE_COLUMN_NAME].ToString().Trim() == string.Empty));
                    if (existingItem[LIST_DESC_COLUMN_NAME] != null)
                    {
                        connStrDescr = existingItem[LIST_DESC_COLUMN_NAME].ToString().Trim();
                    }
                    if (existingItem[LIST_NOTES_COLUMN_NAME] != null)
                    {
                        connStrNote = existingItem[LIST_NOTES_COLUMN_NAME].ToString().Trim();
                    }
                    if (existingItem.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME))
                    {
                        if (existingItem[LIST_CATEGORY_COLUMN_NAME] != null)
                        {
                            sCategory = existingItem[LIST_CATEGORY_COLUMN_NAME].ToString().Trim();
                        }
                    }
                }
            }
            // Category rule: a non-empty category on the existing item wins. If neither the item
            // nor the caller has one, "Miscellaneous and Custom" is used. Otherwise the caller's
            // value is kept.
            if (string.IsNullOrEmpty(sCategory) && string.IsNullOrEmpty(category))
            {
                category = LIST_MISC_FIELD_CHOICE;
            }
            else if (!string.IsNullOrEmpty(sCategory))
            {
                category = sCategory;
            }
            return IsKeyPresent;
        }

        /// <summary>
        /// Same lookup as IsKeyInConfigSettingList, fixed to the xcAdminConnectionString key. It
        /// reports no category.
        /// </summary>
        private static bool IsConnStrInConfigSettingList(SPList configList, ref bool IsValueBlank, ref string connStrDescr, ref string connStrNote)
        {
            var IsConnStrPresent = false;
            IsValueBlank = false;
            SPListItem existingItem = null;
            if (configList != null)
            {
                existingItem = GetListItem(configList, CONN_STRING_TO_INCLUDE);
                if (existingItem != null)
                {
                    IsConnStrPresent = true;
                    IsValueBlank = ((existingItem[LIST_VALUE_COLUMN_NAME] == null) || (existingItem[LIST_VALUE_COLUMN_NAME] != null && existingItem[LIST_VALUE_COLUMN_NAME].ToString().Trim() == string.Empty));
                    if (existingItem[LIST_DESC_COLUMN_NAME] != null)
                    {
                        connStrDescr = existingItem[LIST_DESC_COLUMN_NAME].ToString().Trim();
                    }
                    if (existingItem[LIST_NOTES_COLUMN_NAME] != null)
                    {
                        connStrNote = existingItem[LIST_NOTES_COLUMN_NAME].ToString().Trim();
                    }
                    
                    if (existingItem.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME))
                    {
                        if (existingItem[LIST_CATEGORY_COLUMN_NAME] != null)
                        {
                            string sCategory = existingItem[LIST_CATEGORY_COLUMN_NAME].ToString().Trim();
                        }
                    }
                }
            }
            return IsConnStrPresent;
        }

        /// <summary>
        /// Adds or replaces an item in the provided ControlPoint config list
        /// </summary>
        /// <param name="spList">List of type SPList</param>
        /// <param name="key">Value of the key column</param>
        /// <param name="value">Value of the 'Parameter value' column</param>
        /// <param name="descr">Value of the Description column</param>
        /// <param name="note">Value of the Notes column</param>
        /// <param name="replaceExistingEntry">Flag to replace an entry if the item already exists</param>
        private static void AddOrReplaceKeyValuePair(SPList spList, string key, string value, string descr, string note, bool replaceExistingEntry, bool PreserveExistingDescrAndNote)
        {

            SPListItem existingItem = null;
            var tempDescr = string.IsNullOrEmpty(descr) ? string.Empty : descr.Trim();
            var tempNote = string.IsNullOrEmpty(note) ? string.Empty : note.Trim();
            var tempKey = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            string sCategory = string.Empty;
            if (spList != null)
            {
                existingItem = GetListItem(spList, tempKey);
                if (existingItem == null)
                {
                    // New items get no category from this overload.
                    AddListItem(spList, key, value, descr, note);

                }
                else if (replaceExistingEntry)
                {
                    if (PreserveExistingDescrAndNote)
                    {
                        if (existingItem[LIST_DESC_COLUMN_NAME] != null)
                        {
                            tempDescr = existingItem[LIST_DESC_COLUMN_NAME].ToString().Trim();
                        }
                        if (existingItem[LIST_NOTES_COLUMN_NAME] != null)
                        {
                            tempNote = existingItem[LIST_NOTES_COLUMN_NAME].ToString().Trim();
                        }
                        if (existingItem.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME))
                        {
                            if (existingItem[LIST_CATEGORY_COLUMN_NAME] != null)
                            {
                                sCategory = existingItem[LIST_CATEGORY_COLUMN_NAME].ToString().Trim();
                            }
                        }


                    }
                    // Replacement deletes and re-adds, so the item ID changes.
                    DeleteKeyValuePair(spList, key);
                    AddListItem(spList, key, value, tempDescr, tempNote);
                }
            }
        }
        /// <summary>
        /// Deletes a setting element in the ControlPoint config list
        /// </summary>
        /// <param name="configSiteUrl">Config site url</param>
        /// <param name="key">Value of the key column to delete</param>
        public static void DeleteSettingsFromList(string configSiteUrl, string key)
        {
            SPList configList = null;
            SPListItem item = null;
            // Runs with elevated privileges. AllowUnsafeUpdates is reset in finally so it stays on
            // only while the write happens.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = new SPSite(configSiteUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        configList = GetConfigList(web, SETTINGS_LIST_NAME);
                        if (configList == null)
                        {
                            // A missing settings list is an error here, not a silent no-op.
                            throw new Exception(GetListNotFoundExceptionText());
                        }
                        else
                        {
                            try
                            {
                                web.AllowUnsafeUpdates = true;
                                item = GetListItem(configList, key);
                                // Nothing is deleted, and the list is not updated, when the key is
                                // absent.
                                if (item != null)
                                {
                                    DeleteKeyValuePair(configList, key);
                                    configList.Update();
                                }
                            }
                            finally
                            {
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            });
        }



        /// <summary>
        /// Replaces a setting element's value in the ControlPoint config list
        /// </summary>
        /// <param name="configSiteUrl">Config site url</param>
        /// <param name="key">Value of the key column to delete</param>
        public static void ReplaceSettingsListValue(string configSiteUrl, string key, string value, string compareValue, string desc, string note, bool bReplaceIfCompareSame)
        {

            ReplaceSettingsListValue(configSiteUrl, key, value, compareValue, desc, note, bReplaceIfCompareSame, string.Empty);

        }

        /// <summary>
        /// Decides whether to overwrite through bOverride. An absent key is always added. A blank
        /// existing value is always replaced. A null compareValue replaces. When the stored value
        /// equals compareValue ignoring case, bReplaceIfCompareSame decides. Any other stored value
        /// is kept.
        /// </summary>
        public static void ReplaceSettingsListValue(string configSiteUrl, string key, string value, string compareValue, string desc, string note, bool bReplaceIfCompareSame, string category)
        {

            SPList configList = null;
            bool bIsBlank = false;
            string sDescription = desc;
            string sNote = note;
            string sCategory = category;
            string curValue = "";
            SPListItem item = null;
            bool bOverride = true;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = new SPSite(configSiteUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        configList = GetConfigList(web, SETTINGS_LIST_NAME);
                        if (configList == null)
                        {
                            throw new Exception(GetListNotFoundExceptionText());
                        }
                        else
                        {
                            try
                            {
                                web.AllowUnsafeUpdates = true;

                                // Through ref, the stored description, note and category take over
                                // from the arguments when the key exists. When it does not,
                                // the arguments are kept.
                                if (IsKeyInConfigSettingList(configList, key, ref bIsBlank, ref sDescription, ref sNote, ref sCategory))
                                {
                                    if (!bIsBlank)
                                    {
                                        item = GetListItem(configList, key);
                                        if (item != null)
                                        {
                                            if (compareValue == null)
                                            {
                                                bOverride = true;
                                            }
                                            else
                                            {
                                                // The comparison uses ToUpper, so "ABC" and "abc"
                                                // count as the same value.
                                                curValue = item[LIST_VALUE_COLUMN_NAME].ToString();
                                                if (curValue.ToUpper() == compareValue.ToUpper())
                                                {
                                                    bOverride = bReplaceIfCompareSame;
                                                }
                                                else
                                                {
                                                    bOverride = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                // A blank stored value overrides every earlier decision.
                                if (bIsBlank)
                                {
                                    bOverride = true;

                                }
                                AddOrReplaceKeyValuePair(configList, key, value, sDescription, sNote, bOverride, sCategory);

                            }
                            finally
                            {
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Ensures the Inbound URL is from the config file and has the port number in it
        ///  -- will only impact if on the default port number of 1818
        /// </summary>
        /// <param name="configSiteUrl"></param>
        public static void ReplaceInboundCPUrl(string configSiteUrl, string port)
        {
            SPList configList = null;
            string sDescription = "";
            string sNote = "";
            SPListItem item = null;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = new SPSite(configSiteUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        configList = GetConfigList(web, SETTINGS_LIST_NAME);
                        if (configList == null)
                        {
                            throw new Exception(GetListNotFoundExceptionText());
                        }
                        else
                        {
                            try
                            {
                                web.AllowUnsafeUpdates = true;

                                string sCategory = LIST_MISC_FIELD_CHOICE;
                                item = GetListItem(configList, INBOUND_URL);
                                if (item != null)
                                {
                                    if (!((item[LIST_VALUE_COLUMN_NAME] == null) || (item[LIST_VALUE_COLUMN_NAME] != null && item[LIST_VALUE_COLUMN_NAME].ToString().Trim() == string.Empty)))
                                    {
                                        string sInboundURLValue = item[LIST_VALUE_COLUMN_NAME].ToString();
                                        if (sInboundURLValue.Contains(":1818") && port != "1818")
                                        {
                                            string portSuffix = ":" + port;
                                            sInboundURLValue = sInboundURLValue.Replace(":1818", portSuffix);
                                            if (item[LIST_DESC_COLUMN_NAME] != null)
                                            {
                                                sDescription = item[LIST_DESC_COLUMN_NAME].ToString().Trim();
                                            }
                                            if (item[LIST_NOTES_COLUMN_NAME] != null)
                                            {
                                                sNote = item[LIST_NOTES_COLUMN_NAME].ToString().Trim();
                                            }
                                            // Description and note are kept, but the category is
                                            // always set to "Miscellaneous and Custom" on
                                            // replacement.
                                            AddOrReplaceKeyValuePair(configList, INBOUND_URL, sInboundURLValue, sDescription, sNote, true, sCategory);
                                        }
                                    }
                                }

                            }
                            finally
                            {
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds the provided connection string to the ConfigSettings list  
        /// </summary>
        /// <param name="configSiteUrl">Url of the configuration site</param>
        /// <param name="ConnStrDefinition">Definition of the connection string to add</param>
        /// <param name="descr">Description of the connection string</param>
        /// <param name="note">Notes for the connection string</param>
        /// <param name="bOverride">Flag to determine whether or not to override an existing connection string</param>
        public static void AddConnStringToList(string configSiteUrl, string ConnStrDefinition, string descr, string note, bool bOverride)
        {

            SPList configList = null;
            bool bIsBlank = false;
            string sDescription = descr;
            string sNote = note;
            // The connection string entry is always categorised as "Miscellaneous and Custom".
            string sCategory = LIST_MISC_FIELD_CHOICE;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                using (var site = new SPSite(configSiteUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        configList = GetConfigList(web, SETTINGS_LIST_NAME);
                        if (configList == null)
                        {
                            throw new Exception(GetListNotFoundExceptionText());
                        }
                        else
                        {
                            try
                            {
                                web.AllowUnsafeUpdates = true;
                                bool IsKeyAlreadyPresent = false;
                                IsKeyAlreadyPresent = IsConnStrInConfigSettingList(configList, ref bIsBlank, ref sDescription, ref sNote);
                                // A blank stored connection string is always overwritten, whatever
                                // the caller's flag.
                                if (bIsBlank)
                                {
                                    bOverride = true;
                                }
                                // Writes when the key is absent, blank, or the caller asked to
                                // override. With none of these, the stored value stays.
                                if ((! IsKeyAlreadyPresent || bIsBlank) ||(bOverride))
                                {
                                    AddOrReplaceKeyValuePair(configList, CONN_STRING_TO_INCLUDE, ConnStrDefinition, sDescription, sNote, bOverride, sCategory);
                                    // The category is set again after the write, through
                                    // GetFieldValue, so the choice text is converted to the
                                    // column's stored value form.
                                    if (configList.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME))
                                    {
                                        int nItemiD = Int32.MinValue;
                                        // The item is found again by its Title because the
                                        // delete-and-add gave it a new ID.
                                        nItemiD = (GetListItemID(configList, CONN_STRING_TO_INCLUDE));
                                        if (nItemiD != int.MinValue)
                                        {
                                            SPListItem item = configList.GetItemById(nItemiD);
                                            object value = configList.Fields[LIST_CATEGORY_COLUMN_NAME].GetFieldValue(LIST_MISC_FIELD_CHOICE);
                                            item[LIST_CATEGORY_COLUMN_NAME] = value;
                                            item.Update();
                                        }
                                    }
                                }
                               

                            }
                            finally
                            {
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies the appsettings and connection strings from the web.config to the ControlPoint configuration site's Config Settings list
        /// </summary>
        /// <param name="configPath">physical path to the web.config file</param>
        /// <param name="configSiteUrl">Config site url</param>
        public static void CopyWebConfigSettingsIntoList(string configPath, string configSiteUrl)
        {
            var configList = (SPList)null;
            var key = string.Empty;
            var value = string.Empty;
            // Unlike the other writers, this runs under the caller's own identity, without
            // elevation.
            using (var site = new SPSite(configSiteUrl))
            {
                using (var web = site.OpenWeb())
                {
                    configList = GetConfigList(web, SETTINGS_LIST_NAME);
                    if (configList == null)
                    {
                        throw new Exception(GetListNotFoundExceptionText());
                    }
                    else
                    {
                        try
                        {
                            web.AllowUnsafeUpdates = true;

                            // Opens the file at configPath as a standalone configuration, not the
                            // running application's own configuration.
                            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = configPath };
                            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                            //Copying AppSettings
                            foreach (KeyValueConfigurationElement item in config.AppSettings.Settings)
                            {
                                key = item.Key;
                                value = item.Value;
                                // Every appSetting is written, overwriting existing values while
                                // keeping their description and note. Each write is a delete and
                                // re-add.
                                AddOrReplaceKeyValuePair(configList, key, value, string.Empty, string.Empty, true, true);
                            }
                            //Copying Connection Strings

                            ConnectionStringSettingsCollection configCollection = config.ConnectionStrings.ConnectionStrings;
                            if (configCollection != null && configCollection.Count > 0)
                            {
                                foreach (ConnectionStringSettings connection in configCollection)
                                {
                                    key = connection.Name;
                                    value = connection.ConnectionString;
                                    // Of all connection strings, only xcAdminConnectionString is
                                    // copied. The name comparison is case-sensitive.
                                    if (key == CONN_STRING_TO_INCLUDE)
                                    {
                                        AddOrReplaceKeyValuePair(configList, key, value, string.Empty, string.Empty, true, true);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            web.AllowUnsafeUpdates = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes log entry to the ControlPoint Log SP list
        /// </summary>
        /// <param name="log">Log to be written</param>
        public static void WriteLog(string log)
        {
            if (CPWeb != null)
            {
                SPList list = GetConfigList(CPWeb, CONTROLPOINTLOG_LISTNAME);
                if (list != null)
                {
                    SPListItem item = list.AddItem();
                    // Fields absent from the list are skipped silently by SetFieldData.
                    SetFieldData(item, "TaskId", TaskID);
                    SetFieldData(item, "Log", log);
                    item.Update();
                }
                else
                    throw new Exception("ControlPoint Log list is not found in ControlPoint configuration site");
            }
            else
                throw new Exception(CPSITEREFISNULL);
        }

        /// <summary>
        /// Write data into table in ControlPoint Repository SP list
        /// </summary>
        /// <param name="tableName">Name of the table to write, valid values are: Application Data, Task Master and Task Detail</param>
        /// <param name="data">Table data</param>
        public static void WriteToRepositoryList(string taskID, string tableName, object data)
        {
            if (CPWeb != null)
            {
                // Null data is ignored without writing anything.
                if (data == null) { return; }
                SPList list = GetConfigList(CPWeb, REPOSITORY_LISTNAME);
                if (list != null)
                {
                    SPListItem item = list.AddItem();
                    SetFieldData(item, "TaskId", string.IsNullOrEmpty(taskID) ? TaskID : taskID);
                    SetFieldData(item, "TableName", tableName);
                    // Only the TaskDetail and TaskMaster table names store data in the Data field.
                    // Every other table name requires data to be a DataSet, or the cast throws.
                    if (TASKDETAILTABLENAME == tableName || TASKMASTERTABLENAME == tableName)
                    {
                        SetFieldData(item, "Data", data);
                        item.Update();
                    }
                    else
                    {
                        // The item is saved before the attachment is added, because AddNow
                        // attaches to an item that already exists. The attachment is named after
                        // the table.
                        item.Update();
                        item.Attachments.AddNow(tableName, GetBinaryFormatData((DataSet)data));
                    }
                }
                else
                    throw new Exception("Repository list is not found in ControlPoint configuration site");
            }
            else
                throw new Exception(CPSITEREFISNULL);
        }

        /// <summary>
        /// Returns the bytes of the data
        /// </summary>
        /// <param name="dsOriginal"></param>
        /// <returns></returns>
        public static byte[] GetBinaryFormatData(DataSet dsOriginal)
        {
            MemoryStream stream = new MemoryStream();
            // The schema is written with the data so the XML can later be read back into a DataSet
            // with its column types.
            dsOriginal.WriteXml(stream, XmlWriteMode.WriteSchema);
            byte[] sData = stream.ToArray();
            stream.Close();
            return sData;
        }


        /// <summary>
        /// Adds SP List item field value
        /// </summary>
        /// <param name="item"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public static void SetFieldData(SPListItem item, string fieldName, object fieldValue)
        {
            // Assigns only when the item has that field, so a missing column is skipped rather
            // than raising an error.
            if (item.Fields.ContainsField(fieldName))
            {
                item[fieldName] = fieldValue;
            }
        }

        /// <summary>
        /// Retrieves the value of the given field of type text from given SPListItem
        /// </summary>
        /// <param name="listItem">SPListItem object</param>
        /// <param name="fieldName">SPListItem field name</param>
        /// <returns>Field value as string</returns>
        public static string GetTextFieldValue(SPListItem listItem, string fieldName)
        {
            var retVal = string.Empty;
            if (listItem != null && listItem.Fields.ContainsField(fieldName))
            {
                // Returns null when the field exists but does not hold a string. Returns empty
                // when the item is null or lacks the field.
                retVal = listItem[fieldName] as string;
            }
            return retVal;
        }


        /// <summary>
        /// Returns the trace switches defined  in the control pont configurations
        /// This method gets the TraceSwitches from the Trace Switch list in the ControlPoint Configuration.
        /// </summary>
        /// <returns>Dictionary of trace switch objects</returns>
        public static Dictionary<string, string> GetTraceSwitches()
        {
            if (CPWeb != null)
            {
                SPList listTraceSwitches = GetConfigList(CPWeb, TRACESWITCHES_LISTNAME);
                if (listTraceSwitches != null)
                {
                    Dictionary<string, string> switches = new Dictionary<string, string>();
                    foreach (SPListItem item in GetListItemsWithSPQuery(listTraceSwitches))
                    {
                        // The null checks and the reads both use the switch name and level column
                        // names.
                        if (item[TRACESWITCHES_NAME] != null && item[TRACESWITCHES_LEVEL] != null)
                        {
                            // A duplicate switch name makes Dictionary.Add throw, so names must be
                            // unique in the list.
                            switches.Add(item[TRACESWITCHES_NAME].ToString(), item[TRACESWITCHES_LEVEL].ToString());
                        }
                    }
                    return switches;
                }
                else
                    throw new Exception("Trace Switches list is not found in ControlPoint configuration site");
            }
            else
                throw new Exception(CPSITEREFISNULL);
        }


    }
}
