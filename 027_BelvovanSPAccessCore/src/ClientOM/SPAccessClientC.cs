/*
 * Static helpers that work with SharePoint through the client object model. They build
 * ClientContext objects, attach credentials and a cached claims helper that hooks each outgoing
 * web request, and then read and write a configuration subsite, its settings list, uploaded files,
 * role assignments and tenant site listings. Most entry points start at GetClientContext, which
 * runs InitiateClientContext and then GetOnlineHelper; the settings methods go on to open the
 * configuration web with GetCPConfigSite and fetch the settings list by its title. Claims helpers
 * are kept in xcCache under keys that include the lowercased user name. Site collections are
 * listed by paging through the search REST API.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;

using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.SPObjects;

using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Diagnostics;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Runtime.Serialization.Json;
using Microsoft.Online.SharePoint.TenantManagement;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Net.Http;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Client.Utilities;
using CPList = Belvovan.SPAccessCore.CPList;
using CPListItem = Belvovan.SPAccessCore.CPListItem;
using CPSite = Belvovan.SPAccessCore.CPSite;
using CPWeb = Belvovan.SPAccessCore.CPWeb;
namespace Belvovan.SPAccessCore.ClientOM
{
    #region Named types

    /// <summary>
    /// Class that encapsulates all the logic in the objects model.
    /// </summary>
    public class SPAccessClientC
    {
        #region Definitions
        /// <summary>
        /// The delegate for the AsynchronousDelegate.
        /// </summary>
        public delegate void AsynchronousDelegate();

        /// <summary>
        /// Internal field names of the settings list; _x0020_ is how SharePoint encodes a space in
        /// a display name, so these match columns shown as "Parameter Name" and "Parameter Value".
        /// </summary>
        public const string LIST_KEY_COLUMN_NAME = "Parameter_x0020_Name";
        public const string LIST_VALUE_COLUMN_NAME = "Parameter_x0020_Value";
        public const string LIST_DESC_COLUMN_NAME = "Description";
        public const string LIST_NOTES_COLUMN_NAME = "Notes";

        /// <summary>
        /// Upper bound that SetSettingValue applies to every value it writes into a settings list
        /// column; longer values are cut to this length.
        /// </summary>
        public const int MAX_COLUMN_LEN = 255;

        /// <summary>
        /// The user agent of the product's client requests, by which SharePoint Online tells them
        /// apart when it throttles.
        /// </summary>
        public const string USERAGENT_FOR_THROTTLING = "ISV|Belvovan|ControlPoint";

        private const string XML_TAG_NAME = "SETTING";
        private const string XML_PARAMNAME_ATTRIBUTE = "PARAMNAME";
        private const string XML_PARAMVALUE_ATTRIBUTE = "PARAMVALUE";
        private const string XML_DESCRIPTION_ATTRIBUTE = "DESCRIPTION";
        private const string XML_NOTES_ATTRIBUTE = "NOTES";
        #endregion

        #region Methods

        /// <summary>
        /// Builds a context for the URL and sets its credentials from GetCredentials, which uses
        /// the logged-in user's credentials or the process default.
        /// </summary>
        public static ClientContext InitiateClientContext(string siteUrl)
        {
            ClientContext context = InitiateClientContextNoCredentials(siteUrl);

            context.Credentials = GetCredentials();

            return context;
        }

        /// <summary>
        /// Same as the URL overload, but first turns the GUID into a URL through GetSCURLByGuid, so
        /// Guid.Empty resolves to the hosted or configured default URL.
        /// </summary>
        public static ClientContext InitiateClientContext(Guid SiteGuid)
        {
            ClientContext context = InitiateClientContextNoCredentials(SiteGuid);
            context.Credentials = GetCredentials();

            return context;
        }

        /// <summary>
        /// Creates a bare context with no credentials and no request hook; the callers above add
        /// them afterwards.
        /// </summary>
        public static ClientContext InitiateClientContextNoCredentials(string siteUrl)
        {
            return new ClientContext(siteUrl);
        }
        public static ClientContext InitiateClientContextNoCredentials(Guid SiteGuid)
        {
            string siteUrl = GetSCURLByGuid(SiteGuid);
            return InitiateClientContextNoCredentials(siteUrl);
        }

        /// <summary>
        ///  Get the Client context for the user name defined in the SPAccessC common.cs
        /// </summary>
        public static ClientContext GetClientContext(Guid siteGuid)
        {
            ClientContext context = InitiateClientContext(siteGuid);

            // The GUID string is passed only as the siteId argument, which ends up in
            // GetOnlineHelper; the helper's cache key is built from the context URL.
            return GetClientContext(context, siteGuid.ToString());
        }

        public static ClientContext GetClientContext(string siteUrl)
        {
            ClientContext context = InitiateClientContext(siteUrl);

            return GetClientContext(context, siteUrl);
        }

        /// <summary>
        /// Attaches authentication to a context that already exists. Each call adds another
        /// ExecutingWebRequest handler, so calling this twice on the same context runs the helper's
        /// handler twice for every request.
        /// </summary>
        public static ClientContext GetClientContext(ClientContext context, string siteId)
        {
            bool isFormsAuth = galsaRio.Logic.CoreCommon.IsForms();

            string User = "";
            string Pwd = "";
            // User and Pwd start empty and are filled by reference: User gets the current user's
            // name, and Pwd gets the password held by the cached or new helper.
            var onlineHelper = GetOnlineHelper(siteId, false, ref User, ref Pwd, context);
            if (isFormsAuth)
            {
                // Forms login info is set only under forms authentication; in other modes the
                // credentials from InitiateClientContext and the request hook do the
                // authenticating.
                context.FormsAuthenticationLoginInfo = new Microsoft.SharePoint.Client.FormsAuthenticationLoginInfo(User, Pwd);
            }
            context.ExecutingWebRequest += onlineHelper.clientContext_ExecutingWebRequest;

            return context;
        }

        /// <summary>
        /// Returns the Online claims helper.
        /// User is taken from the current logged in user!
        /// </summary>
        public static MsOnlineClaimsHelper GetOnlineHelper(string siteId, bool isAdmin, ref string User, ref string Pwd, ClientContext context)
        {
            // isLogin becomes true only when no user name is available. In that case the helper is
            // built from whatever User and Pwd the caller passed in, and the cache lookup and
            // password lookup are both skipped.
            bool isLogin = false;
            if (!isAdmin)
            {
                string currUser = SPAccessC.GetUserName();
                if (currUser == null)
                {
                    isLogin = true;
                }
                else
                {
                    User = currUser;
                }
            }
            else
            {
                // The admin path ignores the current session user and takes the cached admin name,
                // or falls back to the current user name when none is cached.
                User = GetAdminName();
            }
            return GetHelperExplicit(siteId, User, ref Pwd, context, isLogin);
        }

        /// <summary>
        /// Handle New User
        /// </summary>
        public static MsOnlineClaimsHelper GetHelperExplicit(string siteId, string User, ref string Pwd, ClientContext context, bool isLogin)
        {
            // The key combines the host part of the context URL with the lowercased user name. The
            // same user on two different hosts therefore gets two helpers, and "Alice" and "alice"
            // share one. A null User throws here.
            Uri contextUrl = new Uri(context.Url);
            // cache by site collection and user
            string storedCacheKey = "MsOnlineClaimsHelper" + contextUrl.Authority + User.ToLower();


            MsOnlineClaimsHelper onlineHelper = null;
            if (!isLogin)
                onlineHelper = (MsOnlineClaimsHelper)xcCache.getStoredCacheObject(storedCacheKey, false);
            if (onlineHelper == null)
            {
                if (!isLogin)
                {
                    galsaRio.Logic.CPUserValues cpuserVals = SPAccessC.GetCPUserValues(User);
                    // When no stored user values are found, forms authentication fails at once. In
                    // other modes the helper is built with the Pwd the caller passed in.
                    if (cpuserVals == null)
                    {
                        if (galsaRio.Logic.CoreCommon.IsForms())
                            throw new AccessViolationException("User " + User + " is not initialized");
                    }
                    else
                    {
                        Pwd = cpuserVals.Pwd;
                    }
                }
                onlineHelper = new MsOnlineClaimsHelper(context.Url, User, Pwd, false);
                // The new helper overwrites any cached entry under the same key with a lifetime of
                // 240, in xcCache's own units.
                xcCache.StoreCacheObject(onlineHelper, storedCacheKey, 240);

            }
            // Pwd is always written back from the helper, so callers receive the password actually
            // in use, including the one from a cached helper.
            Pwd = onlineHelper.Password;

            return onlineHelper;
        }

        /// <summary>
        /// Works like the overload above, but the cache key holds only the lowercased user name and
        /// no host. One helper per user is therefore reused for every contextURL, and the URL given
        /// on later calls has no effect while the entry is cached.
        /// </summary>
        public static MsOnlineClaimsHelper GetHelperExplicit(string User, ref string Pwd, string contextURL, bool isLogin)
        {
            string storedCacheKey = "MsOnlineClaimsHelper" + User.ToLower();

            MsOnlineClaimsHelper onlineHelper = null;
            if (!isLogin)
                onlineHelper = (MsOnlineClaimsHelper)xcCache.getStoredCacheObject(storedCacheKey, false);
            if (onlineHelper == null)
            {
                if (!isLogin)
                {
                    galsaRio.Logic.CPUserValues cpuserVals = SPAccessC.GetCPUserValues(User);
                    if (cpuserVals == null)
                    {
                        if (galsaRio.Logic.CoreCommon.IsForms())
                            throw new AccessViolationException("User " + User + " is not initialized");
                    }
                    else
                    {
                        Pwd = cpuserVals.Pwd;
                    }
                }
                onlineHelper = new MsOnlineClaimsHelper(contextURL, User, Pwd, false);
                xcCache.StoreCacheObject(onlineHelper, storedCacheKey, 240);
            }
            Pwd = onlineHelper.Password;
            return onlineHelper;
        }

        /// <summary>
        /// Reads the admin user name that other code has placed in xcCache under "AdminUser";
        /// without it, admin calls run as the current user.
        /// </summary>
        public static string GetAdminName()
        {
            string adminUser = (string)xcCache.getStoredCacheObject("AdminUser", false);
            if (adminUser == null)
            {
                return SPAccessC.GetUserName();
            }
            return adminUser;
        }

        /// <summary>
        /// Picks the site URL for a GUID. Known GUIDs map to their entry in HostedSiteCollections;
        /// an unknown or empty GUID falls to the entry stored under Guid.Empty. When client OM is
        /// on and that entry is absent, the HOSTEDCONFIGURL app setting is used instead.
        /// </summary>
        public static string GetSCURLByGuid(Guid SiteGuid)
        {
            string siteUrl = "";
            Guid siteKey = Guid.Empty;
            if (SiteGuid != Guid.Empty && SPAccessC.HostedSiteCollections.ContainsKey(SiteGuid))
            {
                siteKey = SiteGuid;
            }
            // When client OM is off, the dictionary is read under siteKey whether or not that key
            // exists.
            if (SPAccessC.HostedSiteCollections.ContainsKey(siteKey) || !SPAccessC.isClientOM)
            {
                siteUrl = SPAccessC.HostedSiteCollections[siteKey];
            }
            else
            {
                siteUrl = galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            }
            return siteUrl;
        }

        /// <summary>
        /// A logged-in session uses its own credentials; otherwise
        /// CredentialCache.DefaultCredentials, the identity of the running process, is used.
        /// </summary>
        public static ICredentials GetCredentials()
        {
            if (SPAccessC.isUserLoggedIn())
            {
                return SPAccessC.GetLoggedUserCredetntials();
            }
            return CredentialCache.DefaultCredentials;
        }
        #endregion Methods



        /// <summary>
        /// Uploads bytes as a file at the list root, overwriting any file with that name. It then
        /// fills the optional Target and Origin columns and checks the file in when needed. Only
        /// the file name part of the file argument is used, so folderServerRelativeUrl does not
        /// affect where the file lands.
        /// </summary>
        public static void UploadListFileContent(List List, string file, byte[] FileContent, string folderServerRelativeUrl, string origin = null)
        {
            var clientContext = (Microsoft.SharePoint.Client.ClientContext)List.Context;

            // The root folder's server-relative URL has to be loaded before the file URL can be
            // built, which costs an extra round trip.
            clientContext.Load(List.RootFolder);
            clientContext.ExecuteQuery();

            string fileUrl = string.Format("{0}/{1}", List.RootFolder.ServerRelativeUrl, System.IO.Path.GetFileName(file));

            using (MemoryStream mStream = new System.IO.MemoryStream(FileContent))
            {
                // SaveBinaryDirect sends the stream straight to the server outside the query
                // batch, so the file exists before the next ExecuteQuery.
                Microsoft.SharePoint.Client.File.SaveBinaryDirect(clientContext, fileUrl, mStream, true);
            }
            Microsoft.SharePoint.Client.File resource = List.ParentWeb.GetFileByServerRelativeUrl(fileUrl);
            clientContext.Load(resource);
            clientContext.ExecuteQuery();

            // The file is read back so its list item and check-out state are known. The query at
            // 289 loads both the item's field values and the matching Target fields.
            ListItem listItem = resource.ListItemAllFields;
            clientContext.Load(listItem);

            var fields = List.Fields.Where((f) => f.Title == "Target");
            var targetFields = clientContext.LoadQuery(fields);
            clientContext.ExecuteQuery();
            // Target gets the file name up to its first dot. For example, "report.v2.docx" gives
            // "report".
            if (targetFields.Count() > 0)
            {
                listItem["Target"] = resource.Name.Substring(0, resource.Name.IndexOf('.'));
                listItem.Update();
            }
            if (!string.IsNullOrEmpty(origin))
            {
                // Origin is set only when the loaded item already has that field. Otherwise a
                // warning is traced and the upload still succeeds.
                if (listItem.FieldValues.ContainsKey("Origin"))
                {
                    listItem["Origin"] = origin;
                    listItem.Update();
                }
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "The value for column Name : 'Origin' it was not updated to :" + origin + ". The column does not exist. ", LoggingUtil.GeneralTraceSwitch);
                }
            }
            // Any check-out kind other than None, which is loaded with the file at 281, leads to
            // an overwrite check-in so the uploaded version becomes visible.
            if (resource.CheckOutType != Microsoft.SharePoint.Client.CheckOutType.None)
            {
                resource.CheckIn("File Added", Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn);
            }
            // One round trip sends the Target and Origin updates and the check-in together. If
            // nothing was queued, it only sends an empty batch.
            clientContext.ExecuteQuery();
        }


        /// <summary>
        /// Works only for client-side sites. The site is cast to CPSiteClient, and its own context
        /// is reused to open the configuration web.
        /// </summary>
        public static IxcCPWeb GetConfigSite(IxcCPSite site)
        {
            CPSiteClient clSite = site as CPSiteClient;
            return new CPWebClient(clSite.GetSite, GetCPConfigSite(clSite.GetContext()));
        }

        public static IxcCPWeb GetConfigSite()
        {
            ClientContext context = GetClientContext(Guid.Empty);
            return new CPWebClient(context.Site, GetCPConfigSite(context));
        }

        /// <summary>
        /// Opens the "cpconfig" subweb directly under the site collection root. The slash check
        /// gives "/cpconfig" for a root of "/" and "/sites/a/cpconfig" for "/sites/a". Any failure,
        /// including a missing subweb, surfaces as a ControlPointException that wraps the original
        /// error.
        /// </summary>
        public static Web GetCPConfigSite(ClientContext context)
        {
            try
            {
                Site site = context.Site;
                context.Load(site, s => s.ServerRelativeUrl, s => s.Url, s => s.Id);
                context.ExecuteQuery();

                Web oWeb = site.OpenWeb(site.ServerRelativeUrl + (site.ServerRelativeUrl.EndsWith("/") ? String.Empty : "/") + "cpconfig");
                CPWebClient.LoadWeb(oWeb, context);
                return oWeb;
            }
            catch (Exception Excep)
            {
                throw new ControlPointException("ControlPoint Configuration site is not accessible.", Excep);
            }
        }

        public static Web GetCPConfigSite()
        {
            ClientContext context = GetClientContext(Guid.Empty);
            return GetCPConfigSite(context);
        }

        #region Settings

        /// <summary>
        /// Returns the distinct keys in the settings list, uppercased and trimmed, in list order.
        /// Values are not read.
        /// </summary>
        public static List<String> GetCPSettings()
        {
            List<String> oAXSettings = new List<String>();
            string key = string.Empty;
            List configList = null;
            ClientContext context = GetClientContext(Guid.Empty);
            configList = GetCPConfigSite(context).Lists.GetByTitle("ControlPoint Settings");
            context.Load(configList, l => l.Fields);
            context.ExecuteQuery();

            ListItemCollection CpSettingsItems = GetAllListItems(context, configList);

            foreach (ListItem cpSettingsItem in CpSettingsItems)
            {
                // key keeps its value from the previous item when an item's key text is null, so
                // such an item adds nothing new.
                if (cpSettingsItem.FieldValuesAsText.FieldValues[LIST_KEY_COLUMN_NAME] != null)
                {
                    key = cpSettingsItem.FieldValuesAsText.FieldValues[LIST_KEY_COLUMN_NAME].ToString().ToUpper().Trim();
                }
                if (!oAXSettings.Contains(key))
                    oAXSettings.Add(key);
            }
            return oAXSettings;
        }
        /// <summary>
        /// On the configuration site addd or update. 
        /// </summary>
        public static void AddOrUpdateSettingsListItem(string key, string value)
        {
            List configList = null;
            string currentDesc = string.Empty;
            string currentNotes = string.Empty;

            ClientContext context = GetClientContext(Guid.Empty);
            configList = GetCPConfigSite(context).Lists.GetByTitle("ControlPoint Settings");
            context.Load(configList, l => l.Fields);
            context.ExecuteQuery();
            // The lookup is an exact, case-sensitive match on the key's text value, so "Foo" does
            // not replace an item stored as "FOO".
            var foundListItem = GetListItem(context, configList, key);
            if (foundListItem != null)
            {
                currentDesc = foundListItem.FieldValuesAsText.FieldValues[LIST_DESC_COLUMN_NAME];
                currentNotes = foundListItem.FieldValuesAsText.FieldValues[LIST_NOTES_COLUMN_NAME];
                List<ListItem> itemToDelete = new List<ListItem>() { foundListItem };
                DeleteListItems(context, itemToDelete);
            }
            // Every column goes through SetSettingValue, so each value is trimmed and cut to
            // MAX_COLUMN_LEN before Update queues the new item.
            ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
            ListItem newListItem = configList.AddItem(itemCreateInfo);
            SetSettingValue(key, newListItem, LIST_KEY_COLUMN_NAME);
            SetSettingValue(value, newListItem, LIST_VALUE_COLUMN_NAME);
            SetSettingValue(currentDesc, newListItem, LIST_DESC_COLUMN_NAME);
            SetSettingValue(currentNotes, newListItem, LIST_NOTES_COLUMN_NAME);
            newListItem.Update();
            context.ExecuteQuery();
        }

        /// <summary>
        /// Every item of the list.
        /// </summary>
        private static ListItemCollection GetAllListItems(ClientContext context, List list)
        {
            CamlQuery query = CamlQuery.CreateAllItemsQuery();
            ListItemCollection items = list.GetItems(query);
            context.Load(items);
            context.ExecuteQuery();
            return items;
        }

        /// <summary>
        /// A linear scan over all items; the first exact text match wins, and null means no item
        /// has the key.
        /// </summary>
        private static ListItem GetListItem(ClientContext context, List configList, string key)
        {
            ListItemCollection settingItems = GetAllListItems(context, configList);

            foreach (ListItem item in settingItems)
            {
                if (item.FieldValuesAsText.FieldValues[LIST_KEY_COLUMN_NAME] == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Null becomes an empty string, and other values are trimmed. A 300-character value traces
        /// a warning, keeps its first 255 characters and is trimmed again, so the stored text may
        /// be shorter than 255.
        /// </summary>
        private static void SetSettingValue(string original, ListItem newListItem, string columnName)
        {
            TraceSwitch tsSwitch = new System.Diagnostics.TraceSwitch("SPAccessSwitch", "SP Access Switch");
            int nMaxColumnLen = MAX_COLUMN_LEN;
            string strValue = String.IsNullOrEmpty(original) ? String.Empty : original.Trim();
            if (strValue.Length > nMaxColumnLen)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, GetStringWasTruncatedWarnMsg(strValue, columnName, nMaxColumnLen), tsSwitch);
                strValue = strValue.Substring(0, nMaxColumnLen).Trim();
            }
            newListItem[columnName] = strValue;
        }
        private static string GetStringWasTruncatedWarnMsg(string origValue, string paramName, int maxLen)
        {
            return "The value '" + origValue + "' of the Settings List parameter '" + paramName + "' has been truncated. The maximum string length is " + maxLen.ToString() + " characters.";
        }
        #endregion


        #region Site Collections
        /// <summary>
        /// Queues a delete for each item, walking the list from the end, and sends them all in one
        /// ExecuteQuery. An empty list sends no request.
        /// </summary>
        public static void DeleteListItems(ClientContext context, List<ListItem> Items4Deletion)
        {

            // Execute a batch of requests. This is faster than over the wire for each request separately.
            int totalCount = Items4Deletion.Count;
            for (int i = totalCount - 1; i >= 0; i--)
            {
                Items4Deletion[i].DeleteObject();
            }
            if (totalCount > 0)
            {
                context.ExecuteQuery();
            }
        }

        /// <summary>
        /// Removes the settings item whose key text matches exactly. A missing key returns quietly
        /// without a second query.
        /// </summary>
        public static void DeleteListItem(string listItem)
        {
            List configList = null;

            ClientContext context = GetClientContext(Guid.Empty);
            configList = GetCPConfigSite(context).Lists.GetByTitle("ControlPoint Settings");
            context.Load(configList, l => l.Fields);
            context.ExecuteQuery();
            var foundListItem = GetListItem(context, configList, listItem);
            if (foundListItem == null)
                return;
            foundListItem.DeleteObject();
            context.ExecuteQuery();
        }

        /// <summary>
        /// Opens a download stream for a server-relative path. Under forms authentication the
        /// caller must dispose both the returned stream and the response set through the out
        /// parameter. On a WebException the error is traced and null is returned, and response may
        /// be null.
        /// </summary>
        public static Stream GetFileInfo(ClientContext context, string FilePath, out HttpWebResponse response)
        {
            Stream fileDownload = null;
            response = null;
            string origFilePath = string.Empty;

            try
            {
                if (galsaRio.Logic.CoreCommon.IsForms())
                {
                    // The scheme and host of the site URL are put in front of the server-relative
                    // FilePath to build an absolute URL for HttpWebRequest.
                    Uri serverBase = new Uri(context.Site.Url);
                    origFilePath = serverBase.GetLeftPart(UriPartial.Authority) + FilePath;
                    HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(origFilePath);
                    var User = "";
                    var Pwd = "";
                    // The admin helper's cookie container carries the claims cookies, so the
                    // request runs as the admin user rather than as the session user.
                    var onlineHelper = GetOnlineHelper(context.Site.Id.ToString(), true, ref User, ref Pwd, context);
                    webRequest.CookieContainer = onlineHelper.CookieContainer;
                    // HttpWebRequest.Timeout is in milliseconds, so a download must start within
                    // ten seconds.
                    webRequest.Timeout = 10000;
                    webRequest.AllowWriteStreamBuffering = false;
                    response = (HttpWebResponse)webRequest.GetResponse();
                    fileDownload = response.GetResponseStream();
                }
                else
                {
                    // Outside forms authentication, OpenBinaryDirect uses the context's own
                    // credentials, and response stays null.
                    origFilePath = FilePath;
                    fileDownload = Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, origFilePath).Stream;
                }
            }
            catch (WebException exception)
            {
                string sError = string.Format("Could not download the file {0} : {1} ", origFilePath, exception.ToString());
                LoggingUtil.WriteTrace(TraceLevel.Error, sError, SPAccessC.SPAccessSwitch);
            }
            return fileDownload;
        }


        /// <summary>
        /// Matches on the exact runtime type name, so only those two client wrapper types are
        /// accepted; any other type, including a subclass, throws ArgumentOutOfRangeException.
        /// </summary>
        public static Principal GetPrincipal(IxcPrincipal principalToFind)
        {
            Type principalType = principalToFind.GetType();
            Principal RetVal = null;
            switch (principalType.Name)
            {
                case "CPGroupClient":
                    RetVal = (principalToFind as CPGroupClient).GetSharePointObject();
                    break;
                case "CPUserClient":
                    RetVal = (principalToFind as CPUserClient).GetSharePointObject();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("principalToFind");
            }

            return RetVal;
        }

        /// <summary>
        /// Queues a role assignment on the wrapped collection. No ExecuteQuery is called here, so
        /// the assignment takes effect only when the caller executes the context.
        /// </summary>
        public static void AddRoleAssignment(ClientContext context, IxcPrincipal iPrincipal, IxcRoleDefinition iRoleDefinition, IxcRoleAssignmentCollection RoleAssignments)
        {
            RoleDefinition def = null;
            Principal principal = null;
            CPRoleDefinitionClient roleDef = iRoleDefinition as CPRoleDefinitionClient;
            // With a client role definition, both the definition and the principal come straight
            // from their wrappers.
            if (roleDef != null)
            {
                //call it this way so we don;t have to export all the values in the role enum
                def = roleDef.GetSharePointObject();
                principal = GetPrincipal(iPrincipal);
            }
            else
            {
                //we need this to get the root web, getting to the parent web directly (ParentWeb) crates a new site and breaks the code

                var parent = RoleAssignments.Parent;

                CPWebClient web = parent as CPWebClient;
                CPListClient list = parent as CPListClient;
                CPListItemClient listItem = parent as CPListItemClient;
                Web oWeb = null;

                // Otherwise the owning web is found from the collection's parent: a list or item
                // leads to its parent web, and a web parent is used as it is.
                if (list != null)
                {
                    web = (CPWebClient)list.ParentWeb;
                }
                else if (listItem != null)
                {
                    web = (CPWebClient)listItem.GetParentWeb();
                }

                oWeb = web.GetWeb();
                // The role definition is then matched by name, and the principal by ID, among site
                // groups or site users according to its type.
                RoleDefinition rd = oWeb.RoleDefinitions.GetByName(iRoleDefinition.Name);

                def = rd;

                if (iPrincipal.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup)
                {
                    principal = oWeb.SiteGroups.GetById(iPrincipal.ID);
                }
                else
                {
                    principal = oWeb.GetUserById(iPrincipal.ID);
                }
            }

            // The binding holds the single definition that is granted to the principal.
            RoleDefinitionBindingCollection binding = new RoleDefinitionBindingCollection(context);
            binding.Add(def);

            (RoleAssignments as CPRoleAssignmentCollectionClient).GetSharePointObject().Add(principal, binding);
        }

        #region Client OM

        /// <summary>
        /// Lists the tenant site collections found through search, optionally with personal sites,
        /// and drops any entry without a site GUID. Errors during merging are traced and the list
        /// gathered so far is returned.
        /// </summary>
        public static List<CPCACommon.SiteCollectionDetails> GetAvailableSCs()
        {
            List<CPCACommon.SiteCollectionDetails> oSiteColl = new List<CPCACommon.SiteCollectionDetails>();
            List<CPCACommon.SiteCollectionDetails> lstTenantSites = new List<CPCACommon.SiteCollectionDetails>();

            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                "Call GetSiteCollectionsFromTenant from GetAvailableSCs", SPAccessC.SPAccessSwitch);
            // The app setting decides whether personal sites are included; only the exact text
            // "true", in any letter case, turns them on.
            lstTenantSites = GetSiteCollectionsByRestCall(galsaRio.Logic.CoreCommon.getAppSettings("INCLUDEONEDRIVEHIERARCHY").ToLower() == "true");

            try
            {
                // oSiteColl is still empty here, so any non-empty search result is used as the
                // list as it stands.
                if (oSiteColl.Count == 0 && lstTenantSites.Count > 0)
                {
                    oSiteColl = lstTenantSites;
                }
                else
                {
                    //Adding additional OneDrive sites that don't appear in the CSOM call
                    var lstExtraOneDriveSites = lstTenantSites.Except(lstTenantSites.Join(oSiteColl, e => e.SiteUrl.ToLower(), m => m.SiteUrl.ToLower(), (e, m) => e)).ToList();
                    //Now update found sites with th respective GUIDs
                    foreach (var scd in lstTenantSites)
                    {
                        int nIndex = oSiteColl.FindIndex(c => c.SiteUrl.ToLower() == scd.SiteUrl.ToLower());
                        if (nIndex > -1)
                            oSiteColl[nIndex].SiteGuid = scd.SiteGuid;
                    }
                    //add the OneDrive sites 
                    foreach (CPCACommon.SiteCollectionDetails scd in lstExtraOneDriveSites)
                    {
                        if (scd.IsOneDriveSite)
                            oSiteColl.Add(scd);
                    }

                }
                // Entries whose GUID is still Guid.Empty are removed, so every returned site has a
                // GUID.
                oSiteColl.RemoveAll(x => x.SiteGuid == Guid.Empty);
            }
            catch (Exception e)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                "Cannot get Tenant info on the site collections:" + e.ToString(), SPAccessC.SPAccessSwitch);
            }

            return oSiteColl;
        }
        /// <summary>
        /// Reads the cap on returned rows from ONEDRIVEHIERARCHYLIMIT. A missing, empty or
        /// unparsable value gives 20000, so "abc" gives 20000, while "0" parses to 0.
        /// </summary>
        private static int GetOneDriveLimit()
        {
            //The value set it as default if the appSetting ONEDRIVEHIERARCHYLIMIT doesn't exist
            int defaultOneDriveSitesLimit = 20000;
            int oneDriveHierarchyLimit = 0;
            string sOneDriveHierarchyLimit = galsaRio.Logic.CoreCommon.getAppSettings("ONEDRIVEHIERARCHYLIMIT");
            if (!String.IsNullOrEmpty(sOneDriveHierarchyLimit))
            {
                if (!Int32.TryParse(sOneDriveHierarchyLimit, out oneDriveHierarchyLimit))
                {
                    oneDriveHierarchyLimit = defaultOneDriveSitesLimit;
                }
            }
            else
            {
                oneDriveHierarchyLimit = defaultOneDriveSitesLimit;
            }
            return oneDriveHierarchyLimit;
        }
        /// <summary>
        /// Read all the site collections for the tennant by performing calls to the REST interface
        /// </summary>
        /// <param name="includeOneDrives">true to search among the OneDrive sites as well</param>
        public static List<CPCACommon.SiteCollectionDetails> GetSiteCollectionsByRestCall(bool includeOneDrives)
        {
            List<CPCACommon.SiteCollectionDetails> lstSiteCollections = new List<CPCACommon.SiteCollectionDetails>();

            CPCACommon.SiteCollectionDetails siteColl = new CPCACommon.SiteCollectionDetails();

            //Set this value to the max number of OneDrive sites to return
            int oneDriveHierarchyLimit = GetOneDriveLimit();

            bool bContinueQuerying = true;
            /*The query search is set for 50 rowlimit since a single call will fail when returning more than 50 rows.
             it is done according to this: https://support.office.com/en-us/article/managed-property-and-search-limits-in-SharePoint-b30c9565-ed36-449a-9c77-37005fd68d9c?CorrelationId=4e0d1ca7-bc64-4a71-b885-ed98fcb8d0fd&ui=en-US&rs=en-US&ad=US#bkmk_search_limits */
            int counter = 50;
            //if we are to include OneDrive sites then we limit each individual call for search
            if (includeOneDrives && (counter > oneDriveHierarchyLimit))
            {
                // A cap below 50 shrinks every page. With a cap of 30, each request asks for 30
                // rows and the paging check stops after the first page.
                counter = oneDriveHierarchyLimit;
            }

            string resultRowsLimit = "&rowlimit=" + counter;
            string reqURI = GetRestSCURL(includeOneDrives);
            string reqURIWithRowlimit = reqURI + resultRowsLimit;
            int iteration = 0;
            List<string> excludedUrls = new List<string>();
            string excludeURLs = galsaRio.Logic.CoreCommon.getAppSettings("HostedExcludeURLs");
            // HostedExcludeURLs holds comma-separated fragments. They are trimmed and lowercased,
            // and any site URL that contains one of them is skipped.
            if (excludeURLs != "")
            {
                excludedUrls.AddRange(excludeURLs.Split(','));
                excludedUrls = excludedUrls.Cast<string>().Select(url => url.Trim().ToLower()).ToList();
            }
            do
            {
                // The three key lists are read in step, so index i in each list refers to the same
                // search row; each value sits in the node after its key element.
                IEnumerable<XElement> results = RESTClientBase.GetSearchResultKeys(reqURIWithRowlimit);

                List<XElement> listSPWebPath = RESTClientBase.GetKeysOfType(results, "Path");
                List<XElement> listSPWebId = RESTClientBase.GetKeysOfType(results, "SiteId");
                List<XElement> listSPWebTitle = RESTClientBase.GetKeysOfType(results, "Title");

                int eCount = listSPWebPath.Count;

                if (listSPWebPath != null && listSPWebPath.Count > 0)
                {
                    for (int i = 0; i < eCount; i++)
                    {
                        try
                        {
                            siteColl = new CPCACommon.SiteCollectionDetails();
                            XElement siteLocation = (XElement)listSPWebPath[i].NextNode;
                            siteColl.SiteUrl = siteLocation.Value.ToLower();
                            //first we exclude according to the web.config key-value
                            if (excludedUrls.Cast<string>().Where(url => siteColl.SiteUrl.ToLower().IndexOf(url) >= 0).FirstOrDefault() != null)
                                continue;

                            siteLocation = (XElement)listSPWebId[i].NextNode;
                            siteColl.SiteGuid = new Guid(siteLocation.Value);

                            siteLocation = (XElement)listSPWebTitle[i].NextNode;
                            siteColl.SiteName = siteLocation.Value;
                            siteColl.IsOneDriveSite = false;//default
                            // Personal sites are recognised by the "my.sharepoint.com/personal/"
                            // part of their lowercased URL.
                            if (siteColl.SiteUrl.Contains("my.sharepoint.com/personal/"))
                                siteColl.IsOneDriveSite = true;
                            lstSiteCollections.Add(siteColl);
                        }
                        catch (Exception exc)
                        {
                            // A row that fails to parse, for example one with a bad GUID, is
                            // traced and skipped, and the rest of the page is still read.
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info,
                                "Cannot get serch info on the site collection " + (siteColl.SiteUrl == null ? "N/A" : siteColl.SiteUrl) + System.Environment.NewLine + exc.ToString(),
                                SPAccessC.SPAccessSwitch);
                        }
                    }
                    //if i'm here it means that at least one site wa found
                    iteration++;
                    if (includeOneDrives)
                    {
                        // possibleLimit is the row count reached after the next page. With counter
                        // 50 and a limit of 120, after two pages it is 150, so the rowlimit
                        // becomes 120 - 100 = 20. Once the limit has been reached, paging stops.
                        int possibleLimit = (iteration * counter) + counter;
                        /*We must check wether for the next iteration the rowlimit will get above the OneDrive limit.
                         If it will then it will be set according to that.
                         For example if the counter is set for 50 and the OneDrive limit is a 120 after 2 iterations we would have 100 OneDrive sites
                         In order not to retrieve 200 sites for the next iteration but only 20 the query should be set with rowlimit = 20*/

                        if (possibleLimit > oneDriveHierarchyLimit)
                        {
                            // Continuing the example, after the third page iteration is 3 and the
                            // remainder is 120 - 150 = -30, so querying stops; the request URL is
                            // still rebuilt but is never sent.
                            int remainingRows = oneDriveHierarchyLimit - (iteration * counter);
                            if (remainingRows <= 0)
                                bContinueQuerying = false;
                            resultRowsLimit = "&rowlimit=" + remainingRows;
                        }
                    }
                    // startrow always steps by counter, even when the rowlimit has been lowered.
                    // Pages therefore never overlap, and a shorter page is the last one requested.
                    reqURIWithRowlimit = reqURI +
                        "&startrow=" + (iteration * counter).ToString() +
                        resultRowsLimit;
                }
                else
                {
                    // A page with no Path keys ends the loop. Without personal sites, paging runs
                    // only until such an empty page.
                    bContinueQuerying = false;
                }
            }
            while (bContinueQuerying);
            return lstSiteCollections;
        }
        /// <param name="bIncludeOneDriveSites">true to search among the OneDrive sites as well</param>
        private static string GetRestSCURL(bool bIncludeOneDriveSites)
        {
            string adminURI = galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            if (!adminURI.EndsWith("/"))
                adminURI = adminURI + "/";
            if (bIncludeOneDriveSites)
            {
                adminURI = adminURI + "_api/search/query?querytext='contentclass:sts_site'&selectproperties='SiteId, Path, Title'&trimduplicates=false";
            }
            else
            {
                adminURI = adminURI + "_api/search/query?querytext='contentclass:sts_site'&refinementfilters='webtemplate:not(SPSPERS)'&selectproperties='SiteId, Path, Title'&trimduplicates=false";
            }
            return adminURI;
        }

        #endregion
        #endregion

        #region ControlPoint Settings

        /// <summary>
        /// Passes the call through with addCompliance set to false.
        /// </summary>
        public static string CreateOrUpdateCPConfigSite(string siteUrl, string userName, string password, bool isForms)
        {
            return CPConfigSiteManager.CreateOrUpdateCPConfigSite(siteUrl, userName, password, isForms, false);
        }

        public static string CreateOrUpdateCPConfigSite(string siteUrl, string userName, string password, bool isForms, bool addCompliance)
        {
            return CPConfigSiteManager.CreateOrUpdateCPConfigSite(siteUrl, userName, password, isForms, addCompliance);
        }



        #endregion
        #region Site Provisioning
        public static void MoveRequestItemToFolder(IxcCPList sourceList, IxcCPListItem item, string foldername)
        {
            CPSiteProvisionManager.MoveRequestItemToFolder(sourceList, item, foldername);
        }

        public static string ValidateSiteCollectionRequest(string siteUrl)
        {
            return CPSiteProvisionManager.ValidateSiteCollectionRequest(siteUrl);
        }
        public static string ValidateSiteRequest(string siteUrl)
        {
            return CPSiteProvisionManager.ValidateSiteRequest(siteUrl);
        }

        /// <summary>
        /// Adds provisioning requests to the request list in the configuration web, creating the
        /// list first when it does not exist. The result is the creation flag from
        /// CreateSiteProvisionRequest, or the flag from the list lookup or creation when no list
        /// could be obtained.
        /// </summary>
        public static bool CreateProvisionRequests(DataTable dtRequest)
        {
            List SiteRequestsList = null;
            ClientContext context = GetClientContext(Guid.Empty);
            Web webConfigSite = GetCPConfigSite(context);
            bool bCreationSuccessful = false;

            SiteRequestsList = CPSiteProvisionManager.GetSiteProvisionList(webConfigSite, context, out bCreationSuccessful);
            if (SiteRequestsList == null)
                SiteRequestsList = CPSiteProvisionManager.CreateSiteRequestList(webConfigSite, context, dtRequest, out bCreationSuccessful);

            if (SiteRequestsList != null)
                bCreationSuccessful = CPSiteProvisionManager.CreateSiteProvisionRequest(SiteRequestsList, dtRequest);
            return bCreationSuccessful;
        }
        #endregion

        #region Prefetch data


        /// <summary>
        /// Preloads in one batch the list properties that a set-list-properties operation reads.
        /// Lists that are not CPListClient instances are left untouched.
        /// </summary>
        public static void InitializePropertiesForSetListPropertiesOperation(IxcCPList list)
        {
            CPListClient clList = list as CPListClient;
            if (clList != null)
                clList.InitializeProperties(
                    CPListClient.Property.DocumentTemplateUrl,
                    CPListClient.Property.HasUniqueRoleAssignments,
                    CPListClient.Property.ContentTypes,
                    CPListClient.Property.EnableVersioning,
                    CPListClient.Property.EnableMinorVersions,
                    CPListClient.Property.Views,
                    CPListClient.Property.EnableAttachments,
                    CPListClient.Property.EnableModeration,
                    CPListClient.Property.DraftVersionVisibility,
                    CPListClient.Property.OnQuickLaunch,
                    CPListClient.Property.ContentTypesEnabled,
                    CPListClient.Property.ForceCheckout,
                    CPListClient.Property.EnableFolderCreation,
                    CPListClient.Property.NoCrawl
                    );
        }

        /// <summary>
        /// Preloads the same set as the operation above, except DocumentTemplateUrl and
        /// HasUniqueRoleAssignments.
        /// </summary>
        public static void InitializePropertiesForListPropertiesReport(IxcCPList list)
        {
            CPListClient clList = list as CPListClient;
            if (clList != null)
                clList.InitializeProperties(
                    CPListClient.Property.ContentTypes,
                    CPListClient.Property.EnableVersioning,
                    CPListClient.Property.EnableMinorVersions,
                    CPListClient.Property.Views,
                    CPListClient.Property.EnableAttachments,
                    CPListClient.Property.EnableModeration,
                    CPListClient.Property.DraftVersionVisibility,
                    CPListClient.Property.OnQuickLaunch,
                    CPListClient.Property.ContentTypesEnabled,
                    CPListClient.Property.ForceCheckout,
                    CPListClient.Property.EnableFolderCreation,
                    CPListClient.Property.NoCrawl
                    );
        }

        /// <summary>
        /// Preloads the identity, template and content type data that an item picker needs.
        /// </summary>
        public static void InitializePropertiesForListItemPicker(IxcCPList list)
        {
            CPListClient clList = list as CPListClient;
            if (clList != null)
                clList.InitializeProperties(
                    CPListClient.Property.ContentTypes,
                    CPListClient.Property.Id,
                    CPListClient.Property.BaseTemplate,
                    CPListClient.Property.MultipleDataList
                    );
        }
        /// <summary>
        /// Permission actions preload only MultipleDataList.
        /// </summary>
        public static void InitializePropertiesForPermActions(IxcCPList list)
        {
            CPListClient clList = list as CPListClient;
            if (clList != null)
                clList.InitializeProperties(
                    CPListClient.Property.MultipleDataList
                    );
        }
        #endregion

        #region "Application Helper Methods"
        // Resurfaced resolveprincipal method
        public static PrincipalInfo ResolvePrincipal(CPWebClient clientWeb, string login, bool useEmailOnly = false)
        {
            ClientContext clientContext = clientWeb.GetContext();
            Web oWeb = clientWeb.GetWeb();
            //Resolve No users were resolved under windows authentication in ACCESS
            ClientResult<Microsoft.SharePoint.Client.Utilities.PrincipalInfo> result = Microsoft.SharePoint.Client.Utilities.Utility.ResolvePrincipal(clientContext, oWeb, login, Microsoft.SharePoint.Client.Utilities.PrincipalType.All, Microsoft.SharePoint.Client.Utilities.PrincipalSource.All, clientContext.Web.SiteUsers, useEmailOnly);
            clientContext.ExecuteQuery();
            if (result.Value == null)
                return null;
            clientContext.Web.SiteUsers.GetByLoginName(result.Value.LoginName);
            return result.Value;
        }

        /// <summary>
        /// Returns whatever xcCache holds under id, or null when the cache returns nothing.
        /// </summary>
        public static object GetDataFromCache(string id)
        {
            //try to get the data from cache
            return xcCache.getStoredCacheObject(id, false);
        }

        /// <summary>
        /// Stores the object under id with a duration argument of -1, in xcCache's own terms.
        /// </summary>
        public static void SaveDataInCache(string id, object userAccount)
        {
            xcCache.StoreCacheObject(userAccount, id, -1);
        }
        #endregion
    }

    #endregion Named types
}
