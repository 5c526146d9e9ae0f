using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using TalvoNex.SharePoint.Diagnostics;
using System.Xml;
using DiscoveryService.Framework;

namespace Belvovan.evdeRel
{
    /// <summary>
    /// Configuration Setting Methods container
    /// </summary>
    public static class ConfSetMethods
    {
        /// <summary>
        /// ControlPoint Database Menus list name
        /// </summary>
        public const string CONTROLPOINT_MENUS_LIST_NAME = "ControlPoint Menus";
        public const string MENUS_LIST_DESCRIPTION = "Menus for ControlPoint";
        public const string MENUS_LIST_DEFINITION_NAME = "BelvovanMenus";

        /// <summary>
        /// Instantiate the ControlPoint Menus list
        /// </summary>
        /// <param name="web">The current SPWeb</param>
        /// <returns>The GUID of the ControlPoint Menus list (Guid.Empty in case of an exception)</returns>
        public static Guid InstantiateMenuList(SPWeb web)
        {
            // Stays Guid.Empty if creation throws. The exception is logged and not rethrown, so
            // callers must check for an empty GUID.
            Guid listGuid = Guid.Empty;

            Logging.LogMessage(LOG_FILE_NAME, "Warning", "Enter InstantiateMenuList: ");
            try
            {
                // Passing false makes the template be looked up in the web's list templates rather
                // than in the site's custom template gallery.
                listGuid = CreateCustomList(web, CONTROLPOINT_MENUS_LIST_NAME, MENUS_LIST_DESCRIPTION, MENUS_LIST_DEFINITION_NAME, false);
            }
            catch (Exception ex)
            {
                Logging.LogMessage(LOG_FILE_NAME, "Error", "Problem In InstantiateMenuList: " + ex.ToString());
            }

            return listGuid;
        }

        /// <summary>
        /// ControlPoint Settings list name
        /// </summary>
        public const string SETTINGS_LIST_NAME = "ControlPoint Settings";
        public const string SETTINGS_LIST_DESCRIPTION = "ControlPoint Configuration Settings";
        public const string SETTINGS_LIST_DEFINITION_NAME = "ControlPointConfigurationSettings";

        public const string LIST_KEY_COLUMN_NAME = "Parameter Name";
        public const string LIST_VALUE_COLUMN_NAME = "Parameter Value";
        public const string LIST_DESC_COLUMN_NAME = "Description";
        public const string LIST_NOTES_COLUMN_NAME = "Notes";
        public const string LIST_CATEGORY_COLUMN_NAME = "Category";
        public const string LIST_MISC_FIELD_CHOICE = "Miscellaneous and Custom";
        public const int MAX_COLUMN_LEN = 255;

        /// <summary>
        /// Name of the log file
        /// </summary>
        public const string LOG_FILE_NAME = "BelvovanLog";

        //xml tags for the Settings update file.
        private const string XML_TAG_NAME = "SETTING";
        private const string XML_CATEGORY_TAG_NAME = "CATEGORY";
        private const string XML_PARAMNAME_ATTRIBUTE = "PARAMNAME";
        private const string XML_PARAMVALUE_ATTRIBUTE = "PARAMVALUE";
        private const string XML_DESCRIPTION_ATTRIBUTE = "DESCRIPTION";
        private const string XML_NOTES_ATTRIBUTE = "NOTES";
        private const string XML_CATEGORY_ATTRIBUTE = "CATEGORY";
        private const string XML_CATEGORY_ID_ATTRIBUTE = "ID";
        private const string XML_CATEGORY_NAME_ATTRIBUTE = "NAME";

        /// <summary>
        /// Returns the corresponding SPList object for the given list name string. Returns null if the corresponding list is not found in the provided SPWeb
        /// </summary>
        /// <param name="web">The SPWeb containing the collection to search for the list</param>
        /// <param name="listName">Name of the list to search for</param>
        /// <returns>The matching SPList object</returns>
        private static SPList GetConfigList(SPWeb web, string listName)
        {
            // Null is returned both when the web is null and when no title matches.
            SPList spList = null;

            if (web != null)
            {
                foreach (SPList l in web.Lists)
                {
                    // Titles are matched case-insensitively with the invariant culture, so
                    // "controlpoint settings" finds "ControlPoint Settings".
                    if (l.Title.Equals(listName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        spList = l;
                        break;
                    }
                }
            }

            return spList;
        }

        /// <summary>
        /// Find the list item of the ControlPoint Settings list setting with the specified parameter name
        /// </summary>
        /// <param name="spList">The ControlPoint Settings list</param>
        /// <param name="key">Parameter Name to look for</param>
        /// <param name="deleteItem">Boolean variable for indicating whether the item must be deleted or not</param>
        /// <returns>The index corresponding to the list item with the given parameter name</returns>
        private static int GetOrDeleteListItemID(SPList spList, string key, bool deleteItem = false)
        {
            int listItemID = int.MinValue;
            // Matching trims the stored and requested names and compares them in lower case, so "
            // Foo " and "foo" address the same setting. A null or empty key is searched as the
            // empty string.
            string settingKey = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            SPQuery spQuery = new SPQuery();
            // Only the first 2000 items returned by the query are examined. A setting beyond that
            // row is reported as not found.
            spQuery.RowLimit = 2000;
            // Recursive scope includes items stored inside folders, not just those at the list
            // root.
            spQuery.ViewAttributes = "Scope=\"Recursive\"";

            SPListItemCollection spListItems = spList.GetItems(spQuery);

            // Tracks the position of the current item within spListItems. Deletion below is by
            // this position, so it must refer to the same collection instance that was iterated.
            int LocalCounter = -1;
            if (spList != null && spListItems.Count > 0)
            {
                foreach (SPListItem listItem in spListItems)
                {
                    LocalCounter += 1;

                    // Throws if an item has no Parameter Name value, because ToString is called on
                    // the field value directly.
                    if (listItem[LIST_KEY_COLUMN_NAME].ToString().Trim().ToLower() == settingKey.ToLower())
                    {
                        listItemID = listItem.ID;
                        break;
                    }
                }
            }
            // The delete happens only when the caller asked for it and at least one item was
            // iterated. With an empty list the counter stays at -1 and nothing is removed.
            if (deleteItem && LocalCounter != -1)
            {
                spListItems.Delete(LocalCounter);
            }
            // int.MinValue is the "not found" sentinel that the callers test for. Real item IDs
            // are positive.
            return listItemID;
        }

        /// <summary>
        /// Return a string containing a warning message corresponding to the truncation of a certain string parameter
        /// </summary>
        /// <param name="origValue">The original string value before truncation</param>
        /// <param name="paramName">The name of the settings parameter</param>
        /// <param name="maxLen">The maximum length of the string</param>
        /// <returns>The warning message</returns>
        private static string GetStringWasTruncatedWarnMsg(string origValue, string paramName, int maxLen)
        {
            return "The value '" + origValue +
                    "' of the Settings List parameter '" + paramName +
                    "' has been truncated. The maximum string length is " + maxLen.ToString() +
                    " characters.";
        }

        /// <summary>
        /// Add a new Settings List item
        /// </summary>
        /// <param name="spList">The settings list</param>
        /// <param name="key">Parameter Name</param>
        /// <param name="value">Parameter Value</param>
        /// <param name="descr">Parameter description string</param>
        /// <param name="note">A note</param>
        private static void AddListItem(SPList spList, string key, string value, string descr, string note)
        {
            // Every field is trimmed and null becomes the empty string before the length checks,
            // so trailing blanks never count toward the 255-character limit.
            string settingName = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            string settingValue = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            string settingDescr = string.IsNullOrEmpty(descr) ? string.Empty : descr.Trim();
            string settingNote = string.IsNullOrEmpty(note) ? string.Empty : note.Trim();

            if (spList != null)
            {
                // Create the new list item here
                SPListItem newItem = spList.AddItem();	

                //assign atributes from XML file
                if (settingName.Length > MAX_COLUMN_LEN)
                {
                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        GetStringWasTruncatedWarnMsg(settingName, LIST_KEY_COLUMN_NAME, MAX_COLUMN_LEN));
                    settingName = settingName.Substring(0, MAX_COLUMN_LEN).Trim();
                }

                if (settingValue.Length > MAX_COLUMN_LEN)
                {
                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        GetStringWasTruncatedWarnMsg(settingValue, LIST_VALUE_COLUMN_NAME, MAX_COLUMN_LEN));
                    settingValue = settingValue.Substring(0, MAX_COLUMN_LEN).Trim();
                }

                if (settingDescr.Length > MAX_COLUMN_LEN)
                {
                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        GetStringWasTruncatedWarnMsg(settingDescr, LIST_DESC_COLUMN_NAME, MAX_COLUMN_LEN));
                    settingDescr = settingDescr.Substring(0, MAX_COLUMN_LEN).Trim();
                }

                if (settingNote.Length > MAX_COLUMN_LEN)
                {
                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        GetStringWasTruncatedWarnMsg(settingNote, LIST_NOTES_COLUMN_NAME, MAX_COLUMN_LEN));
                    settingNote = settingNote.Substring(0, MAX_COLUMN_LEN).Trim();
                }

                newItem[LIST_KEY_COLUMN_NAME] = settingName;
                newItem[LIST_VALUE_COLUMN_NAME] = settingValue;
                newItem[LIST_DESC_COLUMN_NAME] = settingDescr;
                newItem[LIST_NOTES_COLUMN_NAME] = settingNote;

                // Category is not set here. AddOrReplaceKeyValuePair always follows with
                // UpdateListItem, which assigns it.
                newItem.Update();
            }
        }

        /// <summary>
        /// Update the given list item with the new description and the new category
        /// </summary>
        /// <param name="spList">The ControlPoint settings list</param>
        /// <param name="key">The setting parameter name</param>
        /// <param name="descr">The new description of the parameter</param>
        /// <param name="category">The new category of the parameter</param>
        /// <param name="isNewListItem">A boolean variable for identifying whether the added item in the settings list is new or not</param>
        private static void UpdateListItem(SPList spList, string key, string descr, string category, bool isNewListItem)
        {
            int listItemMatchID = int.MinValue;
            string setting = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            if (spList != null)
            {
                // The item is looked up again by name rather than reusing an earlier ID, because
                // on the replace path the item has just been deleted and recreated with a new ID.
                listItemMatchID = GetOrDeleteListItemID(spList, setting, false);

                if (listItemMatchID == int.MinValue)
                {
                    return;
                }

                // Find the list item here
                SPListItem ExistingItem = spList.GetItemById(listItemMatchID);
                // A missing or empty category falls back to the "Miscellaneous and Custom" choice,
                // so every processed item ends up with a category value.
                object categoryValue = (string.IsNullOrEmpty(category)) ?
                    spList.Fields[LIST_CATEGORY_COLUMN_NAME].GetFieldValue(LIST_MISC_FIELD_CHOICE) :
                    spList.Fields[LIST_CATEGORY_COLUMN_NAME].GetFieldValue(category);
                ExistingItem[LIST_CATEGORY_COLUMN_NAME] = categoryValue;
                string settingDescr = string.IsNullOrEmpty(descr) ? string.Empty : descr.Trim();

                if (settingDescr.Length > MAX_COLUMN_LEN)
                {
                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        GetStringWasTruncatedWarnMsg(settingDescr, LIST_DESC_COLUMN_NAME, MAX_COLUMN_LEN));
                    settingDescr = settingDescr.Substring(0, MAX_COLUMN_LEN).Trim();
                }

                //This part of the code is executed in the case of add entries phase rather than the add or replace entries phase
                //The conditions in the if statement helps in determining wether to replace the description or not.
                if (!isNewListItem)
                {
                    string Descrip = Convert.ToString(ExistingItem[LIST_DESC_COLUMN_NAME]);
                    if (string.IsNullOrEmpty(Descrip) || Descrip.ToLower() != settingDescr.ToLower())
                    {
                        //assign atributes from XML file
                        ExistingItem[LIST_DESC_COLUMN_NAME] = settingDescr;
                    }
                }

                // Update is called even when only the category changed, so the category is always
                // written back.
                ExistingItem.Update();
            }
        }

        /// <summary>
        /// Add or replace an exisitng settings list item
        /// </summary>
        /// <param name="spList">The ControlPoint settings list</param>
        /// <param name="key">Parameter Name</param>
        /// <param name="value">Parameter Value</param>
        /// <param name="descr">Parameter description</param>
        /// <param name="note">A (possibly Notes) string containing notes</param>
        /// <param name="category">Category of the setting</param>
        /// <param name="replaceExistingEntry">Boolean variable for identifying wether to replace or not the entries</param>
        /// <param name="updated">An output flag</param>
        private static void AddOrReplaceKeyValuePair(
            SPList spList, string key, string value, string descr, string note, CategoryData category, bool replaceExistingEntry, ref bool updated)
        {
            //will be set to true if it is an addition and not an update
            bool isNewListItem = false;
            string settingName = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            // A setting whose category ID has no match in the categories file arrives here with a
            // null category. It then gets the miscellaneous choice in UpdateListItem.
            string categoryName = (category != null) ? category.category : string.Empty;
            if (spList != null)
            {
                int listItemMatchID = GetOrDeleteListItemID(spList, settingName, false);

                if (listItemMatchID == int.MinValue)
                {
                    // If there is no item matching the key we want to modify, add a new list item
                    isNewListItem = true;

                    // When existing settings have already been found, a newly added DiscoveryEnabled setting is turned on
                    if (updated && key.ToLower() == "discoveryenabled")
                    {
                        value = "true";
                        Logging.LogMessage(LOG_FILE_NAME, "Warning",
                            "DiscoveryEnabled is set to true .");
                    }
                    AddListItem(spList, key, value, descr, note);
                }

                else
                {
                    // If an item has been found with the matching key, look for editing mode
                    updated = true;
                    // With replaceExistingEntry false, the stored Parameter Value and Notes are
                    // kept. Only the description and category are refreshed through
                    // UpdateListItem.
                    if (replaceExistingEntry)
                    {
                        // Replace means delete and then re-add. The item gets a new ID, and
                        // columns not written by AddListItem are lost.
                        DeleteKeyValuePair(spList, key);
                        AddListItem(spList, key, value, descr, note);
                    }
                }
                UpdateListItem(spList, key, descr, categoryName, isNewListItem);
            }
        }

        /// <summary>
        /// Delete a setting parameter from the ControlPoint Settings list
        /// </summary>
        /// <param name="spList">The ControlPoint Settings list</param>
        /// <param name="key">The parameter name</param>
        private static void DeleteKeyValuePair(SPList spList, string key)
        {
            string settingName = string.IsNullOrEmpty(key) ? string.Empty : key.Trim();
            if (spList != null)
            {
                GetOrDeleteListItemID(spList, settingName, true);
            }
            // spList.Update is called outside the null check, so a null list throws here.
            spList.Update();
        }

        /// <summary>
        /// Return a string containing an exception message indicating that the ControlPoint Configuration Settings list hasn't been found
        /// </summary>
        /// <returns>The exception message</returns>
        private static string GetListNotFoundExceptionText()
        {
            return "Cannot find the ControlPoint Settings List";
        }

        /// <summary>
        /// Instantiate the ControlPoint Configuration Settings list and load its settings from the XML settings files
        /// </summary>
        /// <param name="myWeb">The ControlPoint configuration web object</param>
        /// <returns>The GUID of the settings list (Guid.Empty in case of an exception)</returns>
        public static Guid InstantiateConfigSettingList(SPWeb myWeb)
        {
            // The major build version selects the hive folder the settings XML is read from.
            int spVersion = SPFarm.Local.BuildVersion.Major;
            Guid listGuid = Guid.Empty;

            string settingsXMLPath = "TEMPLATE\\LAYOUTS\\Belvovan\\App_Data";
            try
            {
                //check if TM List already exists
                listGuid = CreateCustomList(myWeb, SETTINGS_LIST_NAME, SETTINGS_LIST_DESCRIPTION, SETTINGS_LIST_DEFINITION_NAME, false);
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "Uploading the ControlPoint Settings list's data from Settings.xml...");
                // Build 16 is mapped to 15, so the versioned setup path resolves to the 15 hive
                // folder.
                if (spVersion == 16)
                {
                    spVersion = 15;
                }
                string xmlSettingFolderPath = SPUtility.GetVersionedGenericSetupPath(settingsXMLPath, spVersion);
                // Passing false means existing settings keep their values on reinstall. Only new
                // settings are added, and descriptions and categories are refreshed.
                UpdateConfigSettingList(myWeb, System.IO.Path.Combine(xmlSettingFolderPath, "Settings.xml"),
                        System.IO.Path.Combine(xmlSettingFolderPath, "Settings_categories.xml"), false);
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                "Data from the Settings.xml file uploaded.");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing XML file, is logged and swallowed. The list
                // GUID is still returned if the list was created before the failure.
                Logging.LogMessage(LOG_FILE_NAME, "Error", "Problem In InstantiateConfigSettingList: " + ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
            return listGuid;
        }

        /// <summary>
        /// ControlPoint Farm Statistics List Name
        /// </summary>
        public const string FARM_STATS_LIST_NAME = "Farm Statistics";
        /// <summary>
        /// ControlPoint Web Application Statistics List Name
        /// </summary>
        public const string WAP_STATS_LIST_NAME = "Web Application Statistics";
        /// <summary>
        /// ControlPoint Site Collection Statistics List Name
        /// </summary>
        public const string SITE_STATS_LIST_NAME = "Site Collection Statistics";

        public const string FARM_STATS_LIST_DESCRIPTION = "ControlPoint Farm Statistics";
        public const string WAP_STATS_LIST_DESCRIPTION = "ControlPoint Web Application Statistics";
        public const string SITE_STATS_LIST_DESCRIPTION = "ControlPoint Site Collection Statistics";

        public const string FARM_STATS_LIST_TEMPLATE_NAME = "ControlPoint Farm Statistics";
        public const string WAP_STATS_LIST_TEMPLATE_NAME = "ControlPoint Web Application Statistics";
        public const string SITE_STATS_LIST_TEMPLATE_NAME = "ControlPoint Site Collection Statistics";

        public const string FARM_STATS_LIST_DEFINITION_NAME = "ControlPointFarmStatistics";
        public const string WAP_STATS_LIST_DEFINITION_NAME = "ControlPointWebAppStatistics";
        public const string SITE_STATS_LIST_DEFINITION_NAME = "ControlPointSiteCollectionStatistics";

        private static string GetStatsListName(CPStatsListType listType, bool isTemplate, int VersionNumber)
        {
            string listNameVar = string.Empty;
            // Version 14 and above use the list definition names. Below 14, the display template
            // names are used as the template key.
            bool isList2016 = VersionNumber >= 14;
            switch (listType)
            {
                case CPStatsListType.FarmStats:
                    listNameVar = (isTemplate) ? ((isList2016) ? FARM_STATS_LIST_DEFINITION_NAME : FARM_STATS_LIST_TEMPLATE_NAME) : FARM_STATS_LIST_NAME;
                    break;
                case CPStatsListType.WAPStats:
                    listNameVar = (isTemplate) ? ((isList2016) ? WAP_STATS_LIST_DEFINITION_NAME : WAP_STATS_LIST_TEMPLATE_NAME) : WAP_STATS_LIST_NAME;
                    break;
                case CPStatsListType.SiteCollectionStats:
                    listNameVar = (isTemplate) ? ((isList2016) ? SITE_STATS_LIST_DEFINITION_NAME : SITE_STATS_LIST_TEMPLATE_NAME) : SITE_STATS_LIST_NAME;
                    break;
            }
            // An unrecognised list type yields the empty string, which makes CreateCustomList
            // throw on invalid parameters.
            return listNameVar;
        }

        /// <summary>
        /// Get the description of the ControlPoint statistics list given its type
        /// </summary>
        private static string GetStatsListDescription(CPStatsListType listType)
        {
            string listDescVar = string.Empty;
            switch (listType)
            {
                case CPStatsListType.FarmStats:
                    listDescVar = FARM_STATS_LIST_DESCRIPTION;
                    break;
                case CPStatsListType.WAPStats:
                    listDescVar = WAP_STATS_LIST_DESCRIPTION;
                    break;
                case CPStatsListType.SiteCollectionStats:
                    listDescVar = SITE_STATS_LIST_DESCRIPTION;
                    break;
            }
            return listDescVar;
        }

        /// <summary>
        /// Creates a custom list
        /// </summary>
        /// <param name="myWeb">The SPWeb containing the collection of lists where the list is created</param>
        /// <param name="listName">The name of the list to be created</param>
        /// <param name="listDescription">The description of the list to be created</param>
        /// <param name="listTemplateName">The name of the SPListTemplate parameter to be used to instantiate the list</param>
        /// <param name="IsListTemplateGallery">Flag for indicating whether to check that the SPList designed to hold the statistics already exists or not</param>
        /// <returns>The GUID of the instantiated list. Empty if the list already exists</returns>
        public static Guid CreateCustomList(SPWeb myWeb, string listName, string listDescription, string listTemplateName, bool IsListTemplateGallery)
        {
            Guid listGuid = Guid.Empty;
            SPList myList = null;
            SPListTemplate myListTemplate = null;

            // Throws rather than returning Guid.Empty, so wrappers such as InstantiateMenuList
            // catch and log the failure.
            if (myWeb == null || string.IsNullOrEmpty(listTemplateName) || string.IsNullOrEmpty(listName))
            {
                throw new Exception("CreateCustomList: Invalid parameter values.");
            }

            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                "CreateCustomList: The '" + listName + "' list instantiation process started.");
            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                "CreateCustomList: Checking if the '" + listName + "' list already exists...");

            // Check if TM Settings list already exists
            myList = GetConfigList(myWeb, listName);

            if (myList == null)
            {
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "CreateCustomList: The '" + listName + "' list does not exist. Creating the list...");

                // Get the apropriate list template
                string listTemplate = string.IsNullOrEmpty(listTemplateName) ? string.Empty : listTemplateName.Trim();
                Logging.LogMessage(LOG_FILE_NAME, "Warning", "CreateCustomList: listTemplateName=" + listTemplate);
                // The gallery lookup is not wrapped in a try block, so an indexer failure here
                // propagates to the caller. In the other branch a missing template is logged and
                // then reported by the null check below.
                if (IsListTemplateGallery) myListTemplate = (myWeb.Site.GetCustomListTemplates(myWeb))[listTemplate];
                else
                {
                    try
                    {
                        myListTemplate = myWeb.ListTemplates[listTemplate];
                    }
                    catch (Exception)
                    {
                        Logging.LogMessage(LOG_FILE_NAME, "Warning", "CreateCustomList: listTemplates does not contain member " + listTemplate);
                    }
                }
                if (myListTemplate == null)
                {
                    throw new Exception("CreateCustomList: Cannot access Custom List Definition " + listTemplate);
                }
                //Create list
                try
                {
                    //Create the list here
                    myWeb.AllowUnsafeUpdates = true;
                    Logging.LogMessage(LOG_FILE_NAME, "Warning", "CreateCustomList: before Add list " + listName);
                    listGuid = myWeb.Lists.Add(listName, listDescription, myListTemplate);
                    myList = myWeb.Lists[listGuid];
                    // New lists are put on the Quick Launch. Existing lists found by title are
                    // left untouched.
                    myList.OnQuickLaunch = true;
                    myList.Update();

                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        "CreateCustomList: The '" + listName + "' list has been instantiated.");
                }
                finally
                {
                    // reset
                    myWeb.AllowUnsafeUpdates = false;
                }

            }
            else
            {
                // When the list already exists, its ID is returned, not Guid.Empty.
                listGuid = myList.ID;
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "CreateCustomList: The '" + listName + "' list has been found.");
            }

            return listGuid;
        }

        /// <summary>
        /// Creates a custom list
        /// </summary>
        /// <param name="myWeb">The SPWeb containing the collection of lists where the list is created</param>
        /// <param name="listName">The name of the list to be created</param>
        /// <param name="listDescription">The description of the list to be created</param>
        /// <param name="templateType">The list template type to be used to instantiate the list</param>
        public static Guid CreateCustomList(SPWeb myWeb, string listName, string listDescription, SPListTemplateType templateType)
        {
            Guid listGuid = Guid.Empty;
            SPList myList = null;

            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                "ConfigSettings:CreateCustomList: The '" + listName + "' list instantiation process started.");
            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                "ConfigSettings:CreateCustomList: Checking if the '" + listName + "' list already exists...");

            // Check if TM Settings list already exists
            myList = GetConfigList(myWeb, listName);

            // Unlike the other overload, this one does not validate its arguments. A null web
            // throws on the first dereference after the lookup.
            if (myList == null)
            {
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "ConfigSettings:CreateCustomList: The '" + listName + "' list does not exist. Creating the list...");
                //Create list
                try
                {
                    //Create the list here
                    myWeb.AllowUnsafeUpdates = true;
                    listGuid = myWeb.Lists.Add(listName, listDescription, templateType);
                    myList = myWeb.Lists[listGuid];
                    myList.OnQuickLaunch = true;
                    myList.Update();

                    Logging.LogMessage(LOG_FILE_NAME, "Warning",
                        "ConfigSettings:CreateCustomList: The '" + listName + "' list has been instantiated.");
                }
                finally
                {
                    // reset
                    myWeb.AllowUnsafeUpdates = false;
                }

            }
            else
            {
                listGuid = myList.ID;
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "ConfigSettings:CreateCustomList: The '" + listName + "' list has been found.");
            }

            return listGuid;
        }

        /// <summary>
        /// Instantiate one of the ControlPoint statistics list in the ControlPoint configuration SPWeb
        /// </summary>
        /// <param name="myWeb">The ControlPoint configuration web</param>
        /// <param name="listType">The type of the statistics list account according to the CPStatsListType enumeration variable</param>
        /// <param name="IsListTemplateGallery">Boolean variable for determening whether we instantiate the list's type as SPList web template or not</param>
        /// <returns>GUID of the statistics list SPList instance</returns>
        public static Guid InstantiateStatsList(SPWeb myWeb, CPStatsListType listType, bool IsListTemplateGallery, int VersionNumber)
        {
            string listTemplateName = null;
            string listName = null;
            string listDesc = null;
            Guid statsListGuid = Guid.Empty;

            try
            {
                // The template key and the display name come from the same list type, so both must
                // be kept in step in GetStatsListName.
                listTemplateName = GetStatsListName(listType, true, VersionNumber);
                listName = GetStatsListName(listType, false, VersionNumber);
                listDesc = GetStatsListDescription(listType);
                // List does not exist. Install list template and create list
                statsListGuid = CreateCustomList(myWeb, listName, listDesc, listTemplateName, IsListTemplateGallery);

            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and Guid.Empty is returned. One failed
                // statistics list does not stop the other two in InstantiateAllStatsLists.
                Logging.LogMessage(LOG_FILE_NAME, "Warning",
                    "Problem in InstantiateStatsList: " + ex.Message + "\r\n\r\n" + ex.StackTrace);
            }

            return statsListGuid;
        }

        /// <summary>
        /// This methods instantiates all ControlPoint statistics
        /// </summary>
        /// <param name="myWeb">The ControlPoint configuration SPWeb</param>
        /// <param name="IsListTemplateGallery">A Boolean variable for determening whether we instantiate the list from SPList web template or through the creation of a custom list.</param>
        public static void InstantiateAllStatsLists(SPWeb myWeb, bool IsListTemplateGallery, int VersionNumber)
        {
            // The three lists are created independently, in this order. Each call catches its own
            // errors.
            InstantiateStatsList(myWeb, CPStatsListType.FarmStats, IsListTemplateGallery, VersionNumber);
            InstantiateStatsList(myWeb, CPStatsListType.WAPStats, IsListTemplateGallery, VersionNumber);
            InstantiateStatsList(myWeb, CPStatsListType.SiteCollectionStats, IsListTemplateGallery, VersionNumber);
        }

        /// <summary>
        /// Read the Setting XML file and return a dictionary containing the sttings parameters along with all their attributes
        /// </summary>
        /// <param name="filePath">Path to the settings XML file</param>
        private static Dictionary<string, SettingData> readSettingUpdateFile(string filePath)
        {
            Dictionary<string, SettingData> settings = new Dictionary<string, SettingData>();
            if (System.IO.File.Exists(filePath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Load throws on malformed XML, and that exception is not converted into the
                // attribute message below.
                xmlDoc.Load(filePath);

                string paramName, paramValue, paramDescription, paramNotes;
                int category;
                // All SETTING elements are read wherever they sit in the document, not just direct
                // children of the root.
                foreach (XmlNode node in xmlDoc.GetElementsByTagName(XML_TAG_NAME))
                {
                    try
                    {
                        // A missing attribute or a non-integer CATEGORY aborts the whole file, not
                        // just this record.
                        paramName = node.Attributes[XML_PARAMNAME_ATTRIBUTE].Value;
                        paramValue = node.Attributes[XML_PARAMVALUE_ATTRIBUTE].Value;
                        paramDescription = node.Attributes[XML_DESCRIPTION_ATTRIBUTE].Value;
                        paramNotes = node.Attributes[XML_NOTES_ATTRIBUTE].Value;
                        category = int.Parse(node.Attributes[XML_CATEGORY_ATTRIBUTE].Value);

                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Problem in readSettingUpdateFile encounered: " + ex.Message + ".\r\n" +
                                               "A record in the Settings file " + filePath + " lacks at least one of the attributes " +
                                               "PARAMNAME, PARAMVALUE, DESCRIPTION or NOTES" + "\r\n");

                    }
                    SettingData newRecord = new SettingData(paramValue, paramDescription, paramNotes, category);

                    //Make sure the parameter hasn't been already encountered for the same file
                    if (settings.ContainsKey(paramName) == false)
                    {
                        // The MOSS setting is forced to "false" when the Publishing assembly
                        // cannot be loaded, whatever value the file gives.
                        if(paramName == "MOSS" && IsWSSInstalled() == true)
                        {
                            paramValue = "false";
                        }
                        newRecord = new SettingData(paramValue, paramDescription, paramNotes, category);
                        settings.Add(paramName, newRecord);
                    }
                    else
                    {
                        Logging.LogMessage(LOG_FILE_NAME, "Warning",
                            "The parameter name " + paramName + " has been already encountered in this file. " +
                            "All consecutive settings for this parameter are ignored.");
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            return settings;
        }

        /// <summary>
        /// Read the XML setting category file and return a list of all category records.
        /// </summary>
        /// <param name="filePath">The path to the XML category file</param>
        private static List<CategoryData> readSettingCategoryFile(string filePath)
        {
            List<CategoryData> newCategories = new List<CategoryData>();

            // A missing file throws instead of returning an empty list, which stops the whole
            // settings load.
            if (System.IO.File.Exists(filePath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                int id;
                string name;
                foreach (XmlNode node in xmlDoc.GetElementsByTagName(XML_CATEGORY_TAG_NAME))
                {
                    try
                    {
                        id = int.Parse(node.Attributes[XML_CATEGORY_ID_ATTRIBUTE].Value);
                        name = node.Attributes[XML_CATEGORY_NAME_ATTRIBUTE].Value;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Problem in readSettingCategoryFile: {0}\r\n" +
                                                " A record in categories file {1} is missing an attribute.\r\n", ex.Message, filePath));

                    }
                    CategoryData category = new CategoryData(id, name);
                    //Make sure the category hasn't been already encountered for the same file
                    if (newCategories.Contains(category) == false)
                    {
                        newCategories.Add(category);
                    }
                    else
                    {
                        Logging.LogMessage(LOG_FILE_NAME, "Warning",
                            "The category name " + name + " has been already encountered in this file.");
                    }
                }
            }
            else
            {
                throw new Exception("File " + filePath + " does not exist");
            }
            return newCategories;
        }


        /// <summary>
        /// Update or add settings from a setting XML update file
        /// </summary>
        /// <param name="myWeb">The configuration SPWeb within ControlPoint</param>
        /// <param name="filePath">The path to the XML update file</param>
        /// <param name="categoryPath">The path to the XML category file</param>
        /// <param name="replaceExistingEntry">Boolean variable for indicating whether to replace an existing entry or not</param>

        private static void UpdateConfigSettingList(SPWeb myWeb, string filePath, string categoryPath, bool replaceExistingEntry)
        {
            SettingData sd;
            SPList spList = null;

            //convert the xml file to dictionary and a list of category
            Dictionary<string, SettingData> xmlSettings = null;
            List<CategoryData> xmlCategories = null;

            // Categories are loaded and the Category field is updated before any setting is
            // written. UpdateListItem needs the field and its choices to already exist.
            xmlCategories = readSettingCategoryFile(categoryPath);
            UpdateConfigSettingsListFields(myWeb, xmlCategories);

            //xml setting
            xmlSettings = readSettingUpdateFile(filePath);

            // An empty settings file skips the list lookup entirely, so no missing-list error is
            // raised in that case.
            if (xmlSettings.Count > 0)
            {
                //Need to check that we have a config list
                spList = GetConfigList(myWeb, SETTINGS_LIST_NAME);
                if (spList == null)
                {
                    throw new Exception(GetListNotFoundExceptionText());
                }
                try
                {
                    myWeb.AllowUnsafeUpdates = true;
                    //To identify whether to update the item or not
                    bool isUpdated = false;
                    // Dictionary order decides when isUpdated turns true. That in turn affects the
                    // DiscoveryEnabled override in AddOrReplaceKeyValuePair.
                    foreach (KeyValuePair<string, SettingData> setting in xmlSettings)
                    {
                        try
                        {
                            sd = setting.Value;
                            //update control point settings
                            CategoryData settingCategory = null;
                            if (xmlCategories != null)
                            {
                                // When several categories share an ID, the first one in file order
                                // is used.
                                settingCategory = xmlCategories.Find(cat => cat.id == sd.categoryid);
                            }
                            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                                "Adding/updating the setting :" + setting.Key + " - " + sd.paramValue);

                            AddOrReplaceKeyValuePair(spList, setting.Key, sd.paramValue, sd.description, sd.notes, settingCategory, replaceExistingEntry, ref isUpdated);
                        }
                        catch (Exception ex)
                        {
                            Logging.LogMessage(LOG_FILE_NAME, "Error", "Error adding/updating the setting :"
                                + setting.Key + " - " + setting.Value.paramValue + " :" + ex.ToString());
                        }
                    }
                }
                finally
                {
                    // reset
                    myWeb.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// The method verifies that the ControlPoint Settings List contains a Category Field with containing
        /// the listed categories. If the settings list doesnt contain a Category Field or if some categories hasnt been added yet,
        /// then this field will be added. This will allow the editing of individual settings to a particular category.
        /// </summary>
        /// <param name="myWeb">The ControlPoint SPWeb</param>
        /// <param name="newCategories">The Categories listed in the category update file</param>
        private static void UpdateConfigSettingsListFields(SPWeb myWeb, List<CategoryData> newCategories)
        {
            SPList myList = null;
            // With no categories, the field and view are left untouched and the list is not even
            // looked up.
            if (newCategories.Count > 0)
            {
                bool isChildField = false;
                bool isUpdateField = false;
                myList = GetConfigList(myWeb, SETTINGS_LIST_NAME);
                if (myList == null)
                {
                    throw new Exception(GetListNotFoundExceptionText());
                }
                try
                {
                    //allow unsafe updates
                    myWeb.AllowUnsafeUpdates = true;

                    if (myList.Fields.ContainsField(LIST_CATEGORY_COLUMN_NAME) == false)
                    {
                        isChildField = true;
                        isUpdateField = true;
                        Logging.LogMessage(LOG_FILE_NAME, "Warning",
                                                    "Creating the Category field in the Settings List.");
                        // The field is created as a single-choice, optional column.
                        myList.Fields.Add(LIST_CATEGORY_COLUMN_NAME, SPFieldType.Choice, false);
                    }

                    // The cast works for the single-choice column created above, because a choice
                    // field derives from SPFieldMultiChoice. A Category column of another type
                    // throws here.
                    SPFieldMultiChoice categoriesChoice = (SPFieldMultiChoice)myList.Fields[LIST_CATEGORY_COLUMN_NAME];
                    if (categoriesChoice != null)
                    {
                        // add additional choices

                        foreach (CategoryData cat in newCategories)
                        {
                            // Choices are only ever added, never removed. Categories dropped from
                            // the file stay selectable.
                            if (!categoriesChoice.Choices.Contains(cat.category))
                            {
                                categoriesChoice.Choices.Add(cat.category);
                                if (isUpdateField == false)
                                { isUpdateField = true; }
                            }
                        }
                    }
                    // The field is written back only when it was created or gained choices.
                    if (isUpdateField)
                    { categoriesChoice.Update(); }



                    SPView myView = myList.DefaultView;
                    if (myView != null)
                    {
                        // Grouping is applied only if the default view has no grouping of any
                        // kind. A view already grouped by another column is left alone.
                        if (!myView.Query.Contains("GroupBy"))
                        {
                            isChildField = true;
                            Logging.LogMessage(LOG_FILE_NAME, "Warning",
                                            "Updating the Default View to group by Categories.");
                            // Groups start collapsed, with at most 30 groups per page, and items
                            // sort by Title within each group.
                            myView.Query = string.Format("<GroupBy Collapse=\"TRUE\" GroupLimit=\"30\">" +
                                            "<FieldRef Name=\"{0}\" /></GroupBy><OrderBy><FieldRef Name=\"Title\" /></OrderBy>", LIST_CATEGORY_COLUMN_NAME);
                            // The Category column is removed from the view fields because the
                            // group headers already show it.
                            if (myView.ViewFields.Exists(LIST_CATEGORY_COLUMN_NAME))
                            {
                                myView.ViewFields.Delete(LIST_CATEGORY_COLUMN_NAME);
                            }
                            myView.Update();
                        }
                    }

                    // The list itself is updated only when the field was added or the view was
                    // regrouped.
                    if (isChildField)
                    {
                        myList.Update();
                    }

                }
                catch (Exception ex)
                {
                    // The rethrown exception keeps only the message, so the original stack trace
                    // is lost to callers.
                    throw new Exception(string.Format("There was an error during the Category field creation phase.\r\n {0}", ex.Message));
                }
                finally
                {
                    //reset
                    myWeb.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Method for determining on which SharePoint environment we are
        /// </summary>
        public static bool IsWSSInstalled()
        {
            // Defaults to true, so any failure while probing is treated as the Publishing assembly
            // being absent.
            bool isWSS = true;

            try
            {
                // The Publishing assembly being unavailable is taken to mean a WSS-only
                // installation.
                isWSS = (Assembly.LoadWithPartialName("Microsoft.SharePoint.Publishing") == null);
            }
            catch
            {
            }
            return isWSS;
        }
    }
}
