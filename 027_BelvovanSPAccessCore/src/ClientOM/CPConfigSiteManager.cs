using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Xml;
using System.IO;

using Microsoft.SharePoint.Client;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;
using System.Reflection;
using System.ServiceModel;
using Belvovan.SPObjects;
using System.Diagnostics;
using System.ComponentModel;

namespace Belvovan.SPAccessCore.ClientOM
{
    public partial class CPConfigSiteManager
    {
        #region Variables

        /// <summary>
        /// Both static paths are computed when the class is first used, from the request being
        /// served, so that first use must happen during an HTTP request, because
        /// HttpContext.Current is null outside one; App_Data and web.config are appended directly,
        /// so the physical application path is expected to end in a separator.
        /// </summary>
        static string currentDirectory = HttpContext.Current.Request.PhysicalApplicationPath;
        /// <summary>
        /// Base folder for Settings.xml, the shipped menu and application data files, and the
        /// temporary ExistingMenus folder used while menus are moved out of the older library.
        /// </summary>
        static string appDatapath = HttpContext.Current.Request.PhysicalApplicationPath + @"App_Data";
        /// <summary>
        /// Internal column names used as indexers on settings list items, both when
        /// UpdateConfigSettings reads the existing keys and when SetSettingValue writes new rows;
        /// _x0020_ is how SharePoint encodes a space in an internal field name.
        /// </summary>
        public const string LIST_KEY_COLUMN_NAME = "Parameter_x0020_Name";
        public const string LIST_VALUE_COLUMN_NAME = "Parameter_x0020_Value";
        public const string LIST_DESC_COLUMN_NAME = "Description";
        public const string LIST_NOTES_COLUMN_NAME = "Notes";

        /// <summary>
        /// Element and attribute names that readSettingUpdateFile expects in Settings.xml; every
        /// SETTING element must carry all four attributes, or the whole read fails.
        /// </summary>
        private const string XML_TAG_NAME = "SETTING";
        private const string XML_PARAMNAME_ATTRIBUTE = "PARAMNAME";
        private const string XML_PARAMVALUE_ATTRIBUTE = "PARAMVALUE";
        private const string XML_DESCRIPTION_ATTRIBUTE = "DESCRIPTION";
        private const string XML_NOTES_ATTRIBUTE = "NOTES";

        /// <summary>
        /// One setting row without its key, which is held as the dictionary key; as a struct it is
        /// copied on every read from a dictionary, so a changed copy must be stored back, as
        /// UploadConfigSettings does for the inbound URL.
        /// </summary>
        private struct SettingData
        {
            public string paramValue;
            public string description;
            public string notes;
            public SettingData(string aValue, string aDescr, string aNote)
            {
                // The constructor normalizes all three fields: null or empty becomes empty and
                // anything else is trimmed, so new SettingData("  on ", null, "") holds "on", ""
                // and "".
                paramValue = string.IsNullOrEmpty(aValue) ? string.Empty : aValue.Trim();
                description = string.IsNullOrEmpty(aDescr) ? string.Empty : aDescr.Trim();
                notes = string.IsNullOrEmpty(aNote) ? string.Empty : aNote.Trim();
            }
        }

        #endregion Variables

        #region Temp Method for Creating CP config Site
        /// <summary>
        /// This method will create or update the cp configuration site
        /// </summary>
        /// <param name="siteUrl">site url</param>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <returns>status</returns>
        public static string CreateOrUpdateCPConfigSite(string siteUrl, string userName, string password, bool isForms, bool addCompliance)
        {
            // Returns a readable status built from resource strings: an early failure returns a
            // single error message at once; otherwise the result ends with the created or
            // created-with-errors text, preceded by the subsite-created text when the site had to
            // be made.
            string statusString = string.Empty;
            ClientContext clientContext = null;
            Web web = null;

            try
            {
                // GetContext only builds the context; no request is sent until the ExecuteQuery
                // below.
                clientContext = CPConfigSiteManager.GetContext(siteUrl, userName, password, isForms);

                // This first request carries an empty batch and only checks whether the site
                // answers; a ClientRequestException here is taken to mean the subsite does not
                // exist yet and leads to the creation branch.
                clientContext.ExecuteQuery();

                web = clientContext.Web;
                clientContext.Load(web, w => w.Lists);
                clientContext.ExecuteQuery();
            }
            catch (ClientRequestException)
            {
                // Creation path: any failure inside it is logged and ends the method with an error
                // message, and it never reaches the catch clauses further down, which guard only
                // the first attempt.
                try
                {
                    ClientContext parentSiteContext = null;
                    // The parent URL is siteUrl with every "/cpconfig" removed, so a URL ending in
                    // /sites/a/cpconfig becomes one ending in /sites/a; the new web is then added
                    // under that site collection's root web, whatever web the shortened URL itself
                    // names.
                    parentSiteContext = CPConfigSiteManager.GetContext(siteUrl.Replace("/cpconfig", ""), userName, password, isForms);
                    parentSiteContext.Load(parentSiteContext.Site, s => s.RootWeb);
                    parentSiteContext.ExecuteQuery();

                    WebCreationInformation webCreationInformation = new WebCreationInformation();
                    // The URL is relative to the root web, so the new subsite sits at siteUrl only
                    // when siteUrl is that root web's URL followed by /cpconfig.
                    webCreationInformation.Url = "cpconfig";
                    webCreationInformation.Title = "ControlPoint Configuration Site";
                    webCreationInformation.WebTemplate = "STS#1";

                    parentSiteContext.Site.RootWeb.Webs.Add(webCreationInformation);
                    parentSiteContext.ExecuteQuery();

                    // A new context is opened on the created subsite, and its lists are loaded so
                    // the rest of the method works on the same kind of web object as the normal
                    // path.
                    clientContext = CPConfigSiteManager.GetContext(siteUrl, userName, password, isForms);
                    clientContext.Load(clientContext.Web, w => w.Lists);
                    clientContext.ExecuteQuery();

                    web = clientContext.Web;
                    statusString += " " + string.Format(xcAdminResources.Online_Subsite_Created, siteUrl);
                }
                catch (ServerUnauthorizedAccessException ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint site at " + siteUrl + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                    return xcAdminResources.Online_Subsite_Insufficient_Permissions;
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint site at " + siteUrl + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                    return string.Format(xcAdminResources.Online_Subsite_Creation_Error,siteUrl);
                }
            }
            catch (ServerUnauthorizedAccessException ex)
            {
                // The outer catch clauses are reached only when the first probe or list load fails
                // with something other than a ClientRequestException; each returns a different
                // resource message so missing permission, a refused web request and any other
                // failure can be told apart.
                LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to configure ControlPoint site at " + siteUrl + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                return xcAdminResources.Online_Subsite_Insufficient_Permissions;
            }
            catch (WebException ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to find ControlPoint site at " + siteUrl + " Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                return xcAdminResources.Online_Subsite_Forbidden;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to find ControlPoint site at " + siteUrl + " Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                return xcAdminResources.Error + " : " + ex.Message;
            }

            // Quick launch is cleared before the lists are processed; the menus and settings
            // methods each add a node on every run, so clearing first keeps repeated runs from
            // piling up duplicate nodes.
            CleanQuickLaunch(clientContext);

            // Order matters: the settings node is placed after the menus node, so the menus list
            // must come before the settings list; the other names only select a case in
            // CreateOrUpdateCPLists.
            List<string> lists = new List<string>();


            lists.Add("ControlPoint Menus");
            lists.Add("ControlPoint Settings");
            lists.Add("ControlPoint Application Data");
            lists.Add("ControlPoint Repository");
            lists.Add("ControlPoint Task Instructions");
            lists.Add("ControlPoint Log");
            lists.Add("Trace Switches");

            bool errors = false;
            foreach (string listName in lists)
            {
                // The call is written before || so it still runs for every list after an earlier
                // one has failed; with errors first, short-circuit evaluation would skip the
                // remaining lists once errors became true.
                errors = (CreateOrUpdateCPLists(web, clientContext, listName, siteUrl, userName, password) || errors);
            }

            // Failures during compliance setup are logged by the catch at the end of this block
            // and never change errors, so the final status only reflects the lists.
            if (addCompliance)
            {
                try
                {

                    // Site groups are loaded here because the check below filters them on the
                    // client.
                    clientContext.Load(web, w => w.SiteGroups);
                    clientContext.ExecuteQuery();

                    // Groups are added only when neither title exists yet; if just one of the two
                    // is present, neither group is created and no role is assigned.
                    if (web.SiteGroups.Where(g => g.Title == xcAdminResources.Online_Compliance_Admin_Title || g.Title == xcAdminResources.Online_Quarantine_Admin_Title).Count() == 0)
                    {

                        // Both groups are queued, each set to let non-members view its membership;
                        // nothing reaches the server until the single ExecuteQuery below.
                        Group compAdminGroup = web.SiteGroups.Add(new GroupCreationInformation { Title = xcAdminResources.Online_Compliance_Admin_Title, Description = xcAdminResources.Online_Compliance_Admin_Desc });
                        compAdminGroup.OnlyAllowMembersViewMembership = false;
                        compAdminGroup.Update();

                        Group quarAdminGroup = web.SiteGroups.Add(new GroupCreationInformation { Title = xcAdminResources.Online_Quarantine_Admin_Title, Description = xcAdminResources.Online_Quarantine_Admin_Desc });
                        quarAdminGroup.OnlyAllowMembersViewMembership = false;
                        quarAdminGroup.Update();

                        try
                        {
                            // A failure here is rethrown to the outer catch, which logs it, so
                            // role assignment is skipped whenever the groups could not be made.
                            clientContext.ExecuteQuery();
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to create compliance groups.  Message: " + ex.Message + " Trace: " + ex.StackTrace, SPAccessC.SPAccessSwitch);
                            throw;  //rethrow error - adding compliance should fail if group creation fails.
                        }

                        try
                        {
                            // Each group is given the web's Read role definition on the
                            // configuration web through CPGroupClient.CreateRoleAssignment; a
                            // failure here is only logged, and the groups stay in place without
                            // that assignment.
                            var configWeb = new CPWebClient(clientContext, web);
                            var compAdminGroupClient = new CPGroupClient(compAdminGroup);
                            var quarAdminGroupClient = new CPGroupClient(quarAdminGroup);

                            var compAdminRoleDef = new CPRoleDefinitionClient(clientContext.Web.RoleDefinitions.GetByName("Read"));
                            compAdminGroupClient.CreateRoleAssignment(configWeb, compAdminRoleDef);

                            var quarAdminRoleDef = new CPRoleDefinitionClient(clientContext.Web.RoleDefinitions.GetByName("Read"));
                            quarAdminGroupClient.CreateRoleAssignment(configWeb, quarAdminRoleDef);
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to assign levelpermissions to compliance groups.  Message: " + ex.Message + " Trace: " + ex.StackTrace, SPAccessC.SPAccessSwitch);
                        }

                    }

                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error," Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                }

            }
            // errors is true when at least one list method reported a failure.
            statusString += " " + (errors == true ? xcAdminResources.Online_CPListsCreatedWithErrors : xcAdminResources.Online_CPListsCreated);

            return statusString;
        }

        #endregion Temp Method for Creating CP config Site

        #region Cleanup Quicklaunch

        /// <summary>
        /// Removes every top-level quick launch node except Home, Site Contents and Recent; titles
        /// are compared exactly, so a title with different casing or wording is removed as well.
        /// </summary>
        private static void CleanQuickLaunch(ClientContext clientContext)
        {
            NavigationNodeCollection quicklaunch = clientContext.Web.Navigation.QuickLaunch;
            clientContext.Load(quicklaunch);
            clientContext.ExecuteQuery();
            // Nodes are collected first and deleted in a second loop so the collection is not
            // changed while it is being enumerated; all deletions then go to the server in one
            // ExecuteQuery.
            List<NavigationNode> menuToBeDeleted = new List<NavigationNode>();
            foreach (NavigationNode node in quicklaunch)
            {
                if (!(node.Title.Equals("Home") || node.Title.Equals("Site Contents") || node.Title.Equals("Recent")))
                    menuToBeDeleted.Add(node);
            }
            foreach (NavigationNode node in menuToBeDeleted)
                node.DeleteObject();

            clientContext.ExecuteQuery();
        }

        #endregion Cleanup Quicklaunch

        #region Get Context

        /// <summary>
        /// Returns a clientcontext object after setting the web request and credentials
        /// </summary>
        /// <param name="siteUrl">siteurl</param>
        /// <param name="userName">user name</param>
        /// <param name="password">password</param>
        /// <param name="isForms">if the site is forms based</param>
        /// <returns>client context</returns>
        public static ClientContext GetContext(string siteUrl, string userName, string password, bool isForms)
        {
            // Builds the context without contacting the server; the caller's first ExecuteQuery is
            // the first request.
            ClientContext clientContext = new ClientContext(siteUrl);

            // Credentials are always set, and forms login info is added on top only when isForms
            // is true.
            clientContext.Credentials = CoreCommon.GetCredentials(userName, password);
            MsOnlineClaimsHelper msOnlineClaimsHelper = new MsOnlineClaimsHelper(siteUrl, userName, password, isForms);

            if (isForms)
            {
                clientContext.FormsAuthenticationLoginInfo = new FormsAuthenticationLoginInfo(userName, password);
            }
            // The claims helper is attached to ExecutingWebRequest, so its handler runs for every
            // request this context sends, including the first.
            clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(msOnlineClaimsHelper.clientContext_ExecutingWebRequest);

            return clientContext;
        }

        #endregion Get Context

        #region Create ControlPoint Configuration Lists

        /// <summary>
        /// Method to create or update lists
        /// </summary>
        /// <param name="listName">list name</param>
        /// <returns>log</returns>
        private static bool CreateOrUpdateCPLists(Web web, ClientContext context, string listName, string siteUrl, string userName, string password)
        {
            // Maps a list name to its builder and turns any exception from it into a true result,
            // so one failing list never stops the loop in CreateOrUpdateConfigSite's caller; a
            // name with no case returns false without doing anything.
            bool errors = false;


            //// Adding try catch as the below operations may throw exceptions
            try
            {
                switch (listName)
                {
                    case "ControlPoint Menus":
                        errors = CreateOrUpdateBelvovanMenuList(web, context, listName, siteUrl, userName, password);
                        break;
                    case "ControlPoint Settings":
                        errors = CreateOrUpdateCPSettingsList(web, context, listName);
                        break;
                    case "ControlPoint Repository":
                        errors = CreateOrUpdateCPRepositoryList(web, context, listName);
                        break;
                    case "ControlPoint Task Instructions":
                        errors = CreateOrUpdateCPTaskInstructionList(web, context, listName);
                        break;
                    case "Trace Switches":
                        errors = CreateTraceSwitchesList(web, context, listName);
                        break;
                    case "ControlPoint Application Data":
                        errors = CreateOrUpdateCPApplicationDataList(web, context, listName);
                        break;
                    case "ControlPoint Log":
                        errors = CreateOrUpdateCPLogList(web, context, listName);
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create/update list " + listName + " Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                errors = true;
            }
            return errors;
        }
        #endregion

        #region Generic CP List Creation/Updation Methods

        /// <summary>
        /// Every caller branches on three outcomes: the loaded list when it exists; null with error
        /// false when the server raised a ServerException, taken to mean the list is absent and
        /// must be created; null with error true for any other failure, which makes the caller skip
        /// the list.
        /// </summary>
        private static List GetCPList(Web web, ClientContext context, string listName, out bool error)
        {
            error = false;
            try
            {
                var configList = web.Lists.GetByTitle(listName);
                // Title and DefaultViewUrl are loaded because the menus and settings methods read
                // them when they add their quick launch node.
                context.Load(configList, l => l.Fields, l => l.Title, l => l.DefaultViewUrl);
                context.ExecuteQuery();

                return configList;
            }
            catch (ServerException) //The list does not exist 
            {
                return null;
            }
            catch (Exception ex)
            {
                error = true;
                LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to find the list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                return null;
            }
        }

        private static bool CreateOrUpdateBelvovanMenuList(Web oWeb, ClientContext context, string listName, string siteUrl, string userName, string password)
        {
            // errors comes straight from GetCPList, so when the lookup failed nothing else is
            // attempted and true is returned.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors)
            {
                List menuList = null;
                // Shipped menu file names; they are uploaded from App_Data on every run and also
                // tell which files in the older library were added by users.
                var menuFiles = new List<string> { "FARMActions.xml", "WAPActions.xml", "SITEActions.xml", "WEBActions.xml", "USERActions.xml", "LISTActions.xml", "Tools.xml", "ManageCP.xml", "SiteAdminActions.xml", "ONEDRIVEActions.xml", "ONEDRIVEFOLDERActions.xml" };
                List<string> existingMenusToBeDeleted = null;

                // Migration from the older library happens only in the run that creates the new
                // list; otherwise existingMenusToBeDeleted stays null and no custom files are
                // uploaded.
                if (configList == null)
                {
                    // User-added files of the older library are saved to App_Data\ExistingMenus
                    // before the new library exists; the old library itself is deleted only after
                    // the uploads below.
                    menuList = CheckIfBelvovanMenusListExists(oWeb, siteUrl, userName, password, context, menuFiles, out existingMenusToBeDeleted);

                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        // A document library, because menus are stored as uploaded files rather
                        // than as list items.
                        listCreationInformation.TemplateType = (int)ListTemplateType.DocumentLibrary;

                        configList = oWeb.Lists.Add(listCreationInformation);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Name\" Name=\"Name\" StaticName=\"Name\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Choice\" DisplayName=\"Origin\"> <Default>ControlPoint</Default> <CHOICES> <CHOICE>ControlPoint</CHOICE> <CHOICE>Custom</CHOICE></CHOICES></Field>", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Choice\" DisplayName=\"Target\" > <Default>FARMActions</Default> <CHOICES> <CHOICE>FARMActions</CHOICE> <CHOICE>SERVERActions</CHOICE> <CHOICE>WAPActions</CHOICE> <CHOICE>SITEActions</CHOICE> <CHOICE>WEBActions</CHOICE> <CHOICE>ListActions</CHOICE> <CHOICE>Tools</CHOICE> <CHOICE>ManageCP</CHOICE> <CHOICE>USERActions</CHOICE> <CHOICE>SiteAdminActions</CHOICE> </CHOICES></Field>", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Description\" Name=\"Description\" StaticName=\"Description\" />", true, AddFieldOptions.DefaultValue);
                        // Title and DefaultViewUrl are fetched in the creating request because the
                        // navigation node below needs them.
                        context.Load(configList, l => l.DefaultViewUrl, l => l.Title);
                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                        return true;
                    }

                }

                //// Also uploads existing menu files
                bool MultiLingual = true;
                // Uploads each shipped file, its language variants and then the saved custom
                // files; an upload error on a custom file is rethrown and leaves this method, so
                // the old library and the local copies are then kept.
                UploadFiles(menuFiles, "ControlPoint Menus", MultiLingual, configList, appDatapath, existingMenusToBeDeleted);

                if (menuList != null)
                {
                    // The local copies are removed once they have been uploaded.
                    if (Directory.Exists(appDatapath + @"\ExistingMenus"))
                    {
                        DirectoryInfo appExistingMenus = new DirectoryInfo(appDatapath + @"\ExistingMenus");
                        appExistingMenus.Delete(true);
                    }

                    // Deleting the old library is queued and sent here, after all uploads.
                    menuList.DeleteObject();
                    context.ExecuteQuery();
                }

                // Spaces in the view URL are escaped, so /sites/a/cpconfig/My
                // Menus/Forms/AllItems.aspx becomes
                // /sites/a/cpconfig/My%20Menus/Forms/AllItems.aspx; the node goes after the Home
                // node that CleanQuickLaunch left in place.
                var listLocation = new NavigationNodeCreationInformation
                {
                    Url = configList.DefaultViewUrl.Replace(" ", "%20"),
                    PreviousNode = oWeb.Navigation.QuickLaunch.GetFirst<NavigationNodeCollection, NavigationNode>(nd => nd.Title == "Home"),
                    Title = configList.Title
                };

                oWeb.Navigation.QuickLaunch.Add(listLocation);
                context.ExecuteQuery();

            }

            return errors;
        }

        /// <summary>
        /// Method to create or update Settings List
        /// </summary>
        /// <param name="web">the ControlPoint config site</param>
        /// <param name="context">client context</param>
        /// <param name="listName">the list name</param>
        /// <returns>log</returns>
        private static bool CreateOrUpdateCPSettingsList(Web web, ClientContext context, string listName)
        {
            // Same three-way GetCPList result as the other list methods; unlike most of them, this
            // one refreshes the contents and the quick launch node on every run, not only when it
            // creates the list.
            bool errors = false;
            var configList = GetCPList(web, context, listName, out errors);

            if (!errors)
            {
                if (configList == null)
                {
                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        listCreationInformation.TemplateType = (int)ListTemplateType.GenericList;

                        configList = web.Lists.Add(listCreationInformation);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Parameter Name\" Name=\"LinkTitle\" StaticName=\"LinkTitle\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Parameter Value\" Name=\"Parameter Value\" StaticName=\"Parameter Value\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Notes\" Name=\"Notes\" StaticName=\"Notes\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Description\" Name=\"Description\" StaticName=\"Description\" />", true, AddFieldOptions.DefaultValue);
                        // The list and its columns are created in this request, before the content
                        // type and view changes, which act on the created list.
                        context.ExecuteQuery();


                        configList.ContentTypesEnabled = true;

                        //// Remove the columns that are in the view

                        configList.DefaultView.ViewFields.Remove("LinkTitle");
                        // The view change is sent together with the loads in the next
                        // ExecuteQuery.
                        configList.DefaultView.Update();

                        context.Load(configList, l => l.Fields, l => l.DefaultViewUrl, l => l.Title);
                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                        return true;
                    }

                }
                // Rebuilds the settings from Settings.xml with replace true; an exception here,
                // such as a missing Settings.xml, is not caught in this method, so no quick launch
                // node is added and CreateOrUpdateCPLists reports the list as failed.
                UploadConfigSettings(true, configList);

                // Placed after the node titled with the menus list name, which
                // CreateOrUpdateBelvovanMenuList added earlier in the same run.
                var listLocation = new NavigationNodeCreationInformation
                {
                    Url = configList.DefaultViewUrl.Replace(" ", "%20"),
                    PreviousNode = web.Navigation.QuickLaunch.GetFirst<NavigationNodeCollection, NavigationNode>(nd => nd.Title == "ControlPoint Menus"),
                    Title = configList.Title
                };

                web.Navigation.QuickLaunch.Add(listLocation);
                context.ExecuteQuery();
            }
            return errors;
        }

        /// <summary>
        /// helper method to update config settings
        /// </summary>
        /// <param name="replace">true if you need to replace the existing value</param>
        private static void UploadConfigSettings(bool replace, List configList)
        {
            // readSettingUpdateFile throws when the file is missing or a SETTING element lacks an
            // attribute, so the method then ends before any list change.
            Dictionary<string, SettingData> newSettings = readSettingUpdateFile(appDatapath + @"\Settings.xml");

            if (newSettings == null)
            {
                newSettings = new Dictionary<string, SettingData>();
            }
            string hostedFarmGuid;

            //// Checking for inbound control url and need to change the port as per the web.config settings
            if (newSettings.ContainsKey("INBOUNDCONTROLPOINTURL"))
            {
                // The stored struct is copied, edited and written back at the end of this block,
                // because changing the copy alone would leave the dictionary unchanged.
                SettingData inboundControlPointUrlSettingValue = newSettings["INBOUNDCONTROLPOINTURL"];
                string inboundControlPointPort = string.Empty;

                // The port comes from the appSettings section of the web.config file that
                // GetWebConfigConfiguration opens by path; the first entry keyed
                // INBOUNDCONTROLPOINTURLPORT wins.
                foreach (ConfigurationElement appSetting in GetWebConfigConfiguration().GetSection("appSettings").ElementInformation.Properties[""].Value as ConfigurationElementCollection)
                {
                    if (appSetting.ElementInformation.Properties["key"].Value.ToString() == "INBOUNDCONTROLPOINTURLPORT")
                    {
                        inboundControlPointPort = appSetting.ElementInformation.Properties["value"].Value.ToString();
                        break;
                    }
                }

                // Without a port setting the value is kept as read; with one, every occurrence of
                // the text 1818 in the value and the description is replaced, so a value
                // containing 1818 and a port setting of 2020 ends up with 2020 in its place.
                if (!string.IsNullOrEmpty(inboundControlPointPort))
                {
                    inboundControlPointUrlSettingValue.paramValue = inboundControlPointUrlSettingValue.paramValue.Replace("1818", inboundControlPointPort);
                    inboundControlPointUrlSettingValue.description = inboundControlPointUrlSettingValue.description.Replace("1818", inboundControlPointPort);
                }

                newSettings["INBOUNDCONTROLPOINTURL"] = inboundControlPointUrlSettingValue;
            }

            //// Need to include Hosted Farm details even if the web config doesnt have details

            hostedFarmGuid = System.Configuration.ConfigurationManager.AppSettings["HOSTEDFARMGUID"];
            // The guid is read through ConfigurationManager.AppSettings of the running application
            // rather than from the mapped file above, and a missing key becomes an empty value;
            // Add throws if Settings.xml already defined either key, which ends the settings
            // refresh.
            newSettings.Add("HOSTEDFARMGUID", new SettingData(hostedFarmGuid, "Guid of Virtual Farm(hosted environment)", ""));
            newSettings.Add("HOSTEDFARMNAME", new SettingData(SPAccessC.GetFarmName(), "Name of Virtual Farm(hosted environment)", ""));

            // Guid.Empty makes UpdateConfigSettings delete the existing rows for the two hosted
            // keys and the inbound URL, so the values computed here replace them.
            UpdateConfigSettings(replace, newSettings, Guid.Empty,configList);
        }

        /// <summary>
        /// Updates the configuration Settings
        /// </summary>
        /// <param name="replace">indicates whether to replace existing value or not</param>
        /// <param name="newSettings">new settings values</param>
        /// <param name="siteId">site id</param>
        private static void UpdateConfigSettings(bool replace, Dictionary<string, SettingData> newSettings, Guid SiteId, List configList)
        {
            // All items of the list are loaded in one request before the key comparison below.
            string caml;
            var listItems = GetListItems(configList, out caml, SiteId);

            List<ListItem> listItemsToBeDeleted = new List<ListItem>();
            // Decides for each existing row whether to keep it, delete it, or drop the incoming
            // value. With rows A and B, incoming A and C, and replace true, row A is deleted and A
            // and C are inserted, while B, absent from the incoming settings, stays untouched.
            foreach (ListItem item in listItems)
            {
                // Rows without a key are ignored and never deleted.
                if (item[LIST_KEY_COLUMN_NAME] != null)
                {
                    string key = item[LIST_KEY_COLUMN_NAME].ToString();
                    // An existing XCADMINCONNECTIONSTRING row always wins: it is kept and any
                    // incoming value is dropped, whatever replace says.
                    if (key == "XCADMINCONNECTIONSTRING")
                    {
                        newSettings.Remove(key);
                        continue;
                    }

                    // With Guid.Empty these three rows are deleted even when replace is false; the
                    // hosted keys are always in newSettings from UploadConfigSettings and so are
                    // inserted again, while the inbound URL returns only if Settings.xml supplied
                    // it.
                    if (SiteId == Guid.Empty)
                    {
                        if (key == "HOSTEDFARMGUID" || key == "HOSTEDFARMNAME" || key == "INBOUNDCONTROLPOINTURL")
                        {
                            listItemsToBeDeleted.Add(item);
                            continue;
                        }
                    }

                    //// If newSettings contains key, then decide whether to replace or remove from newSettings dictionary
                    if (newSettings.ContainsKey(key))
                    {
                        // replace true deletes the row so the incoming value is inserted; false
                        // keeps the row and removes the incoming value so the key is not inserted
                        // twice.
                        if (replace)
                        {
                            listItemsToBeDeleted.Add(item);
                        }
                        else
                        {
                            newSettings.Remove(key);
                        }
                    }
                }
            }

            //// Delete all the existing items that needs to be updated
            if (listItemsToBeDeleted.Count > 0)
            {
                // Old rows are removed through SPAccessClientC before any new row is queued, using
                // the context the list belongs to.
                SPAccessClientC.DeleteListItems((ClientContext)configList.Context, listItemsToBeDeleted);
            }

            //// Insert all the new data into Settings list
            foreach (string key in newSettings.Keys)
            {
                // Each new row is only queued here; the try covers only errors raised while
                // building it on the client, and server-side failures appear at the ExecuteQuery
                // after the loop, which no catch in this method covers.
                try
                {
                    SettingData setting = newSettings[key];

                    ListItemCreationInformation itemInfo = new ListItemCreationInformation();

                    ListItem listItem = configList.AddItem(itemInfo);

                    // Every column goes through SetSettingValue, which trims values and cuts them
                    // to 255 characters.
                    SetSettingValue(key, listItem, LIST_KEY_COLUMN_NAME);
                    SetSettingValue(setting.paramValue, listItem, LIST_VALUE_COLUMN_NAME);
                    SetSettingValue(setting.description, listItem, LIST_DESC_COLUMN_NAME);
                    SetSettingValue(setting.notes, listItem, LIST_NOTES_COLUMN_NAME);

                    listItem.Update();

                    LoggingUtil.WriteTrace(TraceLevel.Verbose,"Setting loaded :" + key,LoggingUtil.GeneralTraceSwitch);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error,"Could not load setting " + key + ": " + ex.ToString(), LoggingUtil.GeneralTraceSwitch,errorId:103);
                }
            }

            // One request commits all queued new rows.
            configList.Context.ExecuteQuery();
        }

        /// <summary>
        /// this method reads the settings file
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns>dictionary</returns>
        private static Dictionary<string, SettingData> readSettingUpdateFile(string filePath)
        {
            // Keys are compared case-sensitively, and the first SETTING element for a name wins;
            // later ones only log a warning.
            var rc = new Dictionary<string, SettingData>();
            string paramName, paramValue, paramDescription, paramNote;

            if (System.IO.File.Exists(filePath))
            {
                XmlDocument setDoc = new XmlDocument();
                setDoc.Load(filePath);

                // GetElementsByTagName finds SETTING elements at any depth, in document order.
                foreach (XmlNode node in setDoc.GetElementsByTagName(XML_TAG_NAME))
                {
                    try
                    {
                        // A missing attribute makes the indexer return null, so .Value throws and
                        // the catch turns it into one exception naming the file; reading stops
                        // there and nothing is returned.
                        paramName = node.Attributes[XML_PARAMNAME_ATTRIBUTE].Value;
                        paramValue = node.Attributes[XML_PARAMVALUE_ATTRIBUTE].Value;
                        paramDescription = node.Attributes[XML_DESCRIPTION_ATTRIBUTE].Value;
                        paramNote = node.Attributes[XML_NOTES_ATTRIBUTE].Value;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Problem in readSettingUpdateFile encounered: " + ex.Message + ".\r\nA record in the Settings file " + filePath + " lacks at least one of the attributes " + XML_PARAMNAME_ATTRIBUTE + ", " + XML_PARAMVALUE_ATTRIBUTE + ", " + XML_DESCRIPTION_ATTRIBUTE + " or " + XML_NOTES_ATTRIBUTE + "\r\n");
                    }

                    // This first instance is replaced below, once the MOSS rule may have changed
                    // paramValue.
                    SettingData setting = new SettingData(paramValue, paramDescription, paramNote);

                    if (!rc.ContainsKey(paramName))
                    {

                        //// Scenario handling where MOSS and WSS are installed on the same machine and MOSS is installed first
                        //// If WSS is installed, need to set the value as False
                        if (paramName == "MOSS")
                        {
                            // For the MOSS key the value becomes false whenever IsWSSInstalled
                            // reports true; every other key keeps its file value.
                            if (IsWSSInstalled())
                            {
                                paramValue = "false";
                            }
                        }


                        // Rebuilt from the possibly changed paramValue, which the struct trims and
                        // normalizes like any other value.
                        setting = new SettingData(paramValue, paramDescription, paramNote);

                        rc.Add(paramName, setting);
                    }
                    else
                    {
                        // A new switch object named SPAccessSwitch is built for each duplicate to
                        // carry the warning.
                        TraceSwitch spAccessSwitch = new System.Diagnostics.TraceSwitch("SPAccessSwitch", "SP Access Switch");
                        LoggingUtil.WriteTrace(TraceLevel.Warning,"The parameter name " + paramName + " has been already encountered in this file. All consecutive settings for this parameter are ignored.", spAccessSwitch);
                    }
                }

                return rc;
            }
            else
            {
                // A missing file is an error rather than an empty result.
                throw new Exception("File " + filePath + " does not exist");
            }
        }

        /// <summary>
        /// check if wss is installed or not
        /// </summary>
        /// <returns>true if wss is installed</returns>
        private static bool IsWSSInstalled()
        {
            // Starts as true, so if loading the assembly throws, the answer stays true; otherwise
            // it is true exactly when the publishing assembly cannot be found by partial name.
            bool bIsWSSInstalled = true;
            try
            {
                bIsWSSInstalled = (Assembly.LoadWithPartialName("Microsoft.SharePoint.Publishing") == null);
            }
            catch
            {
            }
            return bIsWSSInstalled;
        }

        /// <summary>
        /// Method to create or update CP Deployment List
        /// </summary>
        /// <param name="web">the ControlPoint config site</param>
        /// <param name="context">client context</param>
        /// <param name="listName">the list name</param>
        /// <returns>log</returns>
        private static bool CreateOrUpdateCPRepositoryList(Web oWeb, ClientContext context, string listName)
        {
            // Only creates the list when it is missing, with three required columns; an existing
            // list is left as it is, and no quick launch node is added.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors)
            {
                if (configList == null)
                {
                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        listCreationInformation.TemplateType = (int)ListTemplateType.GenericList;

                        configList = oWeb.Lists.Add(listCreationInformation);

                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"TaskId\" Name=\"TaskId\" StaticName=\"TaskId\" Required=\"TRUE\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"TableName\" Name=\"TableName\" StaticName=\"TableName\" Required=\"TRUE\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"Data\" Name=\"Data\" StaticName=\"Data\" Required=\"TRUE\" />", true, AddFieldOptions.DefaultValue);

                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                        return true;
                    }

                }
            }

            return errors;
        }

        /// <summary>
        /// Method to create or update CP Task Instruction List
        /// </summary>
        /// <param name="web">the ControlPoint config site</param>
        /// <param name="context">client context</param>
        /// <param name="listName">the list name</param>
        /// <returns>log</returns>
        private static bool CreateOrUpdateCPTaskInstructionList(Web oWeb, ClientContext context, string listName)
        {
            // Creates the list only when it is missing, with five columns, of which TaskId,
            // ParameterList and JobContract are required; nothing is uploaded and no navigation
            // node is added.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors)
            {
                if (configList == null)
                {
                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        listCreationInformation.TemplateType = (int)ListTemplateType.GenericList;

                        configList = oWeb.Lists.Add(listCreationInformation);

                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"Scope\" Name=\"Scope\" StaticName=\"Scope\" Required=\"FALSE\" NumLines=\"4\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"TaskId\" Name=\"TaskId\" StaticName=\"TaskId\" Required=\"TRUE\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"ParameterList\" Name=\"ParameterList\" StaticName=\"ParameterList\" Required=\"TRUE\" NumLines=\"4\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"Status\" Name=\"Status\" StaticName=\"Status\" Required=\"FALSE\" NumLines=\"3\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"JobContract\" Name=\"JobContract\" StaticName=\"JobContract\" Required=\"TRUE\" NumLines=\"6\" />", true, AddFieldOptions.DefaultValue);

                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                        return true;
                    }

                }
            }
            return errors;
        }

        /// <summary>
        /// Creates the Trace Switches list (switch name as Title, level as Value) holding the
        /// switches of web.config, when the site has no such list yet.
        /// </summary>
        private static bool CreateTraceSwitchesList(Web oWeb, ClientContext context, string listName)
        {
            // Unlike the other list methods, an existing list is not touched at all, so switches
            // added to web.config later do not reach it.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors && configList == null)
            {
                try
                {
                    ListCreationInformation listCreationInformation = new ListCreationInformation();
                    listCreationInformation.Title = listName;
                    listCreationInformation.TemplateType = (int)ListTemplateType.GenericList;
                    configList = oWeb.Lists.Add(listCreationInformation);
                    configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Value\" Name=\"Value\" StaticName=\"Value\" Required=\"FALSE\" />", true, AddFieldOptions.DefaultValue);
                    // The first request creates the list and its Value column before any item uses
                    // that column; if filling fails after that, the list stays, and later runs
                    // find it and leave it as it is.
                    context.ExecuteQuery();

                    // One item per switch, with the name in Title and the level text in Value, all
                    // sent in the second request.
                    foreach (KeyValuePair<string, string> traceSwitch in GetSwitchesFromWebConfig())
                    {
                        ListItem item = configList.AddItem(new ListItemCreationInformation());
                        item["Title"] = traceSwitch.Key;
                        item["Value"] = traceSwitch.Value;
                        item.Update();
                    }
                    context.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace, SPAccessC.SPAccessSwitch);
                    return true;
                }
            }
            return errors;
        }

        /// <summary>
        /// Looks for the menu library of earlier versions (Belvovan Menus). When it exists, the
        /// menu files users added to it (those not shipped in menuFiles) are copied to
        /// App_Data\ExistingMenus and named in existingMenusToBeDeleted, and the old library is
        /// returned so that it can be deleted once they are uploaded again; else null.
        /// </summary>
        private static List CheckIfBelvovanMenusListExists(Web oWeb, string siteUrl, string userName, string password, ClientContext context, List<string> menuFiles, out List<string> existingMenusToBeDeleted)
        {
            // existingMenusToBeDeleted is always set, and stays empty when there is no older
            // library or the lookup failed.
            existingMenusToBeDeleted = new List<string>();
            bool error;
            List oldList = GetCPList(oWeb, context, "Belvovan Menus", out error);
            if (error || oldList == null)
                return null;

            // Every item is loaded with its File, then each file's name and URL are loaded
            // separately, which costs one request per item.
            ListItemCollection items = oldList.GetItems(CamlQuery.CreateAllItemsQuery());
            context.Load(items, c => c.Include(i => i.File));
            context.ExecuteQuery();

            string folder = appDatapath + @"\ExistingMenus";
            // CreateDirectory does nothing when the folder already exists, and File.Create
            // overwrites a copy left by an earlier run.
            Directory.CreateDirectory(folder);
            foreach (ListItem item in items)
            {
                Microsoft.SharePoint.Client.File file = item.File;
                context.Load(file, f => f.Name, f => f.ServerRelativeUrl);
                context.ExecuteQuery();
                // Files named like a shipped menu file are not saved, since the shipped version is
                // uploaded anyway.
                if (menuFiles.Contains(file.Name))
                    continue;
                // The content is downloaded directly by server-relative URL and copied to the
                // local folder, and the name is recorded for the later upload with origin Custom.
                FileInformation info = Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, file.ServerRelativeUrl);
                using (Stream target = System.IO.File.Create(folder + @"\" + file.Name))
                {
                    info.Stream.CopyTo(target);
                }
                existingMenusToBeDeleted.Add(file.Name);
            }
            return oldList;
        }

        /// <summary>
        /// The items of the settings list; caml gives the query used. The site id is the site the
        /// settings are read for (all items of the list).
        /// </summary>
        private static ListItemCollection GetListItems(List configList, out string caml, Guid SiteId)
        {
            // Uses an all-items query, and caml receives its view XML.
            CamlQuery query = CamlQuery.CreateAllItemsQuery();
            caml = query.ViewXml;
            ListItemCollection items = configList.GetItems(query);
            configList.Context.Load(items);
            configList.Context.ExecuteQuery();
            return items;
        }

        /// <summary>
        /// Get tracing switches from web.config
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetSwitchesFromWebConfig()
        {
            //// Process the web config to find all the tracing switches
            Configuration webConfig = GetWebConfigConfiguration();

            // Reads the switches collection of the system.diagnostics section through
            // ElementInformation; each entry gives its name and value attributes as strings.
            ConfigurationElementCollection switches = webConfig.GetSection("system.diagnostics").ElementInformation.Properties["switches"].Value as ConfigurationElementCollection;

            Dictionary<string, string> switchesInConfig = new Dictionary<string, string>();

            foreach (ConfigurationElement e in switches)
            {
                // Dictionary.Add throws on a repeated switch name, which fails the whole trace
                // list creation.
                switchesInConfig.Add(e.ElementInformation.Properties["name"].Value.ToString(), e.ElementInformation.Properties["value"].Value.ToString());
            }

            return switchesInConfig;
        }

        /// <summary>
        /// Gets the settings from webconfig
        /// </summary>
        /// <returns>settings</returns>
        private static Configuration GetWebConfigConfiguration()
        {
            // The web.config in the application's physical folder is opened as a mapped exe
            // configuration file; every call opens it again.
            string webConfigPath = currentDirectory + "web.config";

            //// Open the web.config as a configuration object
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();

            configMap.ExeConfigFilename = webConfigPath;

            Configuration webConfig = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            return webConfig;
        }

        #endregion Create ControlPoint Configuration Lists

        private static void SetSettingValue(string original, ListItem newListItem, string columnName)
        {

            // A new switch object named SPAccessSwitch is created for the truncation warning.
            TraceSwitch spAccessSwitch = new System.Diagnostics.TraceSwitch("SPAccessSwitch", "SP Access Switch");
            int setSize = 255;
            // Values are trimmed, with null or empty stored as empty; a value longer than 255
            // characters after trimming is cut to its first 255 and trimmed again, so a
            // 300-character value whose 255th character is a space ends up with 254 characters.
            string finalValue = string.IsNullOrEmpty(original) ? string.Empty : original.Trim();
            if (finalValue.Length > setSize)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, GetStringWasTruncatedWarnMsg(finalValue, columnName, setSize), spAccessSwitch);
                finalValue = finalValue.Substring(0, setSize).Trim();
            }
            // The field is set by internal column name; nothing is sent until the caller's Update
            // and ExecuteQuery.
            newListItem[columnName] = finalValue;
        }


        /// <summary>
        /// helper method to get warning message
        /// </summary>
        /// <param name="origValue">original value</param>
        /// <param name="paramName">parameter</param>
        /// <param name="maxLen">max value</param>
        /// <returns>self explainitory</returns>
        private static string GetStringWasTruncatedWarnMsg(string origValue, string paramName, int maxLen)
        {
            // paramName holds the column name that SetSettingValue passes, and the full
            // untruncated value goes into the message.
            return "The value '" + origValue + "' of the Settings List parameter '" + paramName + "' has been truncated. The maximum string length is " + maxLen + " characters.";
        }

        /// <summary>
        /// method to create application data list
        /// </summary>
        /// <param name="listName">the list name</param>
        /// <returns>error status</returns>
        private static bool CreateOrUpdateCPApplicationDataList(Web oWeb, ClientContext context, string listName)
        {
            // Creates the library when it is missing, then uploads Columns.xml and
            // CommonContentTypes.xml on every run, with no language variants and no custom files;
            // no quick launch node is added.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors)
            {
                if (configList == null)
                {
                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        listCreationInformation.TemplateType = (int)ListTemplateType.DocumentLibrary;

                        configList = oWeb.Lists.Add(listCreationInformation);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Name\" Name=\"Name\" StaticName=\"Name\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Choice\" DisplayName=\"Origin\"> <Default>ControlPoint</Default> <CHOICES> <CHOICE>ControlPoint</CHOICE> <CHOICE>Custom</CHOICE></CHOICES></Field>", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Choice\" DisplayName=\"Target\" > <Default>Columns</Default> <CHOICES> <CHOICE>Columns</CHOICE> <CHOICE>CommonContentTypes</CHOICE></CHOICES></Field>", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"Description\" Name=\"Description\" StaticName=\"Description\" />", true, AddFieldOptions.DefaultValue);
                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace, SPAccessC.SPAccessSwitch);
                        return true;
                    }
                }

                // A file missing from App_Data is only logged by UploadListFile and does not count
                // as an error here.
                UploadFiles(new List<string> { "Columns.xml", "CommonContentTypes.xml" }, "ControlPoint Application Data", false, configList, appDatapath);
            }

            return errors;
        }

        /// <summary>
        /// updates or creates the log list
        /// </summary>
        /// <param name="listName">list name</param>
        /// <returns>true if any problem exists</returns>
        private static bool CreateOrUpdateCPLogList(Web oWeb, ClientContext context, string listName)
        {
            // Creates the list only when it is missing, with an optional TaskId column and a
            // required multi-line Log column.
            bool errors = false;
            var configList = GetCPList(oWeb, context, listName, out errors);

            if (!errors)
            {
                if (configList == null)
                {
                    try
                    {
                        ListCreationInformation listCreationInformation = new ListCreationInformation();

                        listCreationInformation.Title = listName;
                        listCreationInformation.TemplateType = (int)ListTemplateType.GenericList;

                        configList = oWeb.Lists.Add(listCreationInformation);

                        configList.Fields.AddFieldAsXml("<Field Type=\"Text\" DisplayName=\"TaskId\" Name=\"TaskId\" StaticName=\"TaskId\" Required=\"FALSE\" />", true, AddFieldOptions.DefaultValue);
                        configList.Fields.AddFieldAsXml("<Field Type=\"Note\" DisplayName=\"Log\" Name=\"Log\" StaticName=\"Log\" NumLines=\"4\" Required=\"TRUE\" />", true, AddFieldOptions.DefaultValue);
                        context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error,"Error occurred when attempting to create ControlPoint list " + listName + " : Message: " + ex.Message + " Trace: " + ex.StackTrace,SPAccessC.SPAccessSwitch);
                        return true;
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// get the list of file to upload
        /// </summary>
        /// <param name="FileNames">list file name</param>
        /// <param name="ListName">list name</param>
        /// <param name="MultiLingual">is multilingual</param>
        /// <param name="configList">list</param>
        /// <param name="path">path</param>
        private static void UploadFiles(List<string> FileNames, string ListName, bool MultiLingual, List configList, string path, List<string> customFiles = null)
        {
            //// Uploading Menu files
            string fileName = "";
            // Each shipped file is uploaded from path under the same origin label; a missing one
            // is only logged.
            foreach (string file in FileNames)
            {
                fileName = file;
                UploadListFile(configList, fileName, path + @"\" + fileName, "ControlPoint");

                // Language variants are found by pattern: Tools.xml gives Tools.*.xml, which
                // matches a file such as Tools.fr.xml in the same folder.
                if (MultiLingual)
                {
                    //// uploading multi-language versions
                    string[] files = Directory.GetFiles(path, file.Replace(".xml", ".*.xml"));
                    foreach (string m_strMultiLangFile in files)
                    {
                        string strMenuFile = Path.GetFileName(m_strMultiLangFile);
                        strMenuFile = UploadListFile(configList, strMenuFile, m_strMultiLangFile, "ControlPoint");
                    }
                }
            }

            //// prior existing menus to be uploaded
            if (customFiles != null && customFiles.Count > 0)
            {
                // Saved custom files are read from the ExistingMenus subfolder and uploaded with
                // origin Custom; a failure here is rethrown by UploadListFile and stops the loop.
                foreach (string file in customFiles)
                {
                    UploadListFile(configList, file, path + @"\ExistingMenus\" + file, "Custom");
                }
            }

        }

        /// <summary>
        /// helper method to upload the files
        /// </summary>
        /// <param name="configList">list</param>
        /// <param name="file">file name in list</param>
        /// <param name="fullName">full name</param>
        private static string UploadListFile(List configList, string file, string fullName, string origin = null)
        {
            try
            {
                // The whole file is read into memory and passed to SPAccessClientC together with
                // the name it gets in the list and the origin label.
                byte[] fileData = System.IO.File.ReadAllBytes(fullName);

                SPAccessClientC.UploadListFileContent(configList, file, fileData, null, origin);
                LoggingUtil.WriteTrace(TraceLevel.Info,"File uploaded :" + fullName,LoggingUtil.GeneralTraceSwitch);
            }
            catch (Exception ex)
            {
                // Paths that contain "wsp" and files with origin "Custom" are rethrown instead of
                // logged, so the caller sees the failure.
                if (fullName.Contains("wsp") || origin == "Custom")
                {
                    throw; //// rethrow error - otherwise silenced by the catch block where exception is thrown
                }

                LoggingUtil.WriteTrace(TraceLevel.Error, "Could not upload file " + fullName + ": " + ex.ToString(), SPAccessC.SPAccessSwitch, errorId: 104);
            }

            // The name passed in is returned whether or not the upload succeeded.
            return file;
        }

    }
}
