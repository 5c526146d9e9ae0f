/*
 * Supports the copy and move pages of a SharePoint admin UI for sites, lists and list items. It
 * reads the parameters a task left in the cache, turns them into XML, maps each action to labels,
 * job types and follow-up job codes, and checks a destination before a copy or move runs. The
 * preparation methods open an SPSite and SPWeb from a PTTreeNode's GUIDs, fill ref or out
 * parameters for the page, and dispose both in finally blocks. After a move, a delayed schedule
 * row is built that deletes the source once its backup days have passed. Other helpers check
 * templates, file-system rights, delete permissions and fill Telerik drop-downs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Belvovan.Lib;
using Telerik.Web.UI;
using Microsoft.SharePoint;
using System.IO;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using System.Diagnostics;
using Belvovan.SPAccessAdmin;
using xcStandardLib;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Details;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;

namespace Belvovan.AdminBridge.Logic.Operations
{
    /// <summary>
    /// Stateless apart from the trace switch: every member is static and takes what it needs as
    /// arguments, from the cache, or from the current HTTP request's query string.
    /// </summary>
    public class CPCopyMove
    {
        /// <summary>
        /// Trace switch registered under the name "SiteActions", so its level is read from
        /// application configuration; the log calls below pass SiteActions.SiteActionsSwitch.
        /// </summary>
        public static TraceSwitch SiteActionsSwitch = new TraceSwitch("SiteActions", "Site Actions Timing switch");

        #region Cached values actions

        /// <summary>
        /// This method take data from cache, it is used for co/mo sites
        /// </summary>
        public static List<ActionDataHolder> GetCacheCopyMoveSiteDataNew(string taskID, ref List<ActionDataHolder> CopyMoveSiteDatas, ref ActionDataHolder CopyMoveSiteData, out string Selection)
        {
            // The selection text is cached under the task ID with an "S" prefix. A null entry
            // gives a null Selection, while a cached non-string value makes this cast throw.
            object cachedValue = Belvovan.CommonCore.xcCache.getStoredCacheObject("S" + taskID, false);
            Selection = (string)cachedValue;

            // The parameters themselves are cached under the bare task ID and may have been stored
            // in one of three shapes, which the as-casts below tell apart.
            cachedValue = Belvovan.CommonCore.xcCache.getStoredCacheObject(taskID, false);

            SiteActions.MovingSiteParameters cachedParameters = cachedValue as SiteActions.MovingSiteParameters;
            List<SiteActions.MovingSiteParameters> cachedParameterList = cachedValue as List<SiteActions.MovingSiteParameters>;
            List<ActionDataHolder> CopyMoveSiteDatasHolder = cachedValue as List<ActionDataHolder>;

            // A single MovingSiteParameters is also handed back through CopyMoveSiteData and
            // wrapped in a one-item list. In the other branches CopyMoveSiteData is left as the
            // caller passed it.
            if (cachedParameters != null)
            {
                CopyMoveSiteData = cachedParameters;
                CopyMoveSiteDatas = new List<ActionDataHolder>();
                CopyMoveSiteDatas.Add(CopyMoveSiteData);
            }
            else if (cachedParameterList != null)
            {
                // List<MovingSiteParameters> cannot be assigned to List<ActionDataHolder> because
                // List<T> is not covariant, so the items are copied one by one into a new list of
                // the base type.
                CopyMoveSiteDatas = new List<ActionDataHolder>();
                foreach (SiteActions.MovingSiteParameters item in cachedParameterList)
                {
                    CopyMoveSiteDatas.Add(item);
                }
            }
            else if (CopyMoveSiteDatasHolder != null)
                CopyMoveSiteDatas = CopyMoveSiteDatasHolder;
            else
                return null;

            return CopyMoveSiteDatas;
        }

        /// <summary>
        /// This method take data from cache, it is used for co/mo sites
        /// </summary>
        public static List<SiteActions.MovingSiteParameters> GetCacheCopyMoveSiteData(string taskID)
        {
            // Narrower twin of GetCacheCopyMoveSiteDataNew. It recognizes only a single
            // MovingSiteParameters or a List<MovingSiteParameters>, so a cached
            // List<ActionDataHolder> gives null here.
            List<SiteActions.MovingSiteParameters> CopyMoveSiteDatas = null ;
            SiteActions.MovingSiteParameters CopyMoveSiteData = null;
            object cachedValue = Belvovan.CommonCore.xcCache.getStoredCacheObject(taskID, false);

            SiteActions.MovingSiteParameters cachedParameters = cachedValue as SiteActions.MovingSiteParameters;
            List<SiteActions.MovingSiteParameters> cachedParameterList = cachedValue as List<SiteActions.MovingSiteParameters>;

            if (cachedParameters != null)
            {
                CopyMoveSiteData = cachedParameters;
                CopyMoveSiteDatas = new List<SiteActions.MovingSiteParameters>();
                CopyMoveSiteDatas.Add(CopyMoveSiteData);
            }
            else if (cachedParameterList != null)
            {
                // The cached list instance itself is returned, not a copy, so changes the caller
                // makes to it affect that same object.
                CopyMoveSiteDatas = cachedParameterList;
            }
            else
                return null;

            return CopyMoveSiteDatas;
        }

        #endregion

        #region Arguments functions

        /// <summary>
        /// Expects the task's parameters to be in the cache. The whole list is serialized except
        /// for a move to a new content database, where only the first entry is serialized as a
        /// single object.
        /// </summary>
        public static string GetXMLSerializedDataList(string ActionType, string TaskID)
        {
            List<SiteActions.MovingSiteParameters> CopyMoveSiteData = GetCacheCopyMoveSiteData(TaskID);
            string CopyMoveSiteDataXML = "";

            if (ActionType != "Move_Site_to_New_Content_Database")
            {
                CopyMoveSiteDataXML = CoreCommon.SerializeObjectToXML(CopyMoveSiteData, CopyMoveSiteData.GetType());
            }
            else
            {
                CopyMoveSiteDataXML = CoreCommon.SerializeObjectToXML(CopyMoveSiteData[0], (CopyMoveSiteData[0]).GetType());
            }

            return CopyMoveSiteDataXML;
        }

        public static string GetXMLSerializedDataSingle(string TaskID)
        {
            // Takes the first cached entry and serializes it alone. Any further entries of a
            // multi-item task are ignored.
            SiteActions.MovingSiteParameters CopyMoveSiteData = GetCacheCopyMoveSiteData(TaskID)[0];
            string CopyMoveSiteDataXML = "";
            CopyMoveSiteDataXML = CoreCommon.SerializeObjectToXML(CopyMoveSiteData, CopyMoveSiteData.GetType());
            return CopyMoveSiteDataXML;
        }
        #endregion

        #region Site Property Check

        /// <summary>
        /// Builds the request label shown for an action, e.g. MoveList gives MoveListRequest
        /// followed by ":". Input that is not MovingSiteParameters, or an action with no branch
        /// here, gives an empty string.
        /// </summary>
        public static string GetSitePropertyChangeText(ActionDataHolder paramin)
        {
            SiteActions.MovingSiteParameters CopyMoveSiteDataSingle = paramin as SiteActions.MovingSiteParameters;
            if (CopyMoveSiteDataSingle == null)
                return "";

            if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopySite)
                return xcAdminResources.CopySiteRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                return xcAdminResources.MoveSiteRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyList)
                return xcAdminResources.CopyListRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                return xcAdminResources.MoveListRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyListItem)
                return xcAdminResources.CopyListItemsRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem)
                return xcAdminResources.MoveListItemRequest + ":";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                return xcAdminResources.MovetoAnotherContentDBRequest + ":";

            return "";
        }

        /// <summary>
        /// Both out flags are set to false before any check, so they are defined even when the
        /// input is not MovingSiteParameters and "" is returned.
        /// </summary>
        public static string GetActionType(ActionDataHolder paramin, out bool initChanges, out bool isCopyList)
        {
            initChanges = false;
            isCopyList = false;

            SiteActions.MovingSiteParameters CopyMoveSiteDataSingle = paramin as SiteActions.MovingSiteParameters;
            if (CopyMoveSiteDataSingle == null)
                return "";

            // isCopyList is true only for CopyList, not for MoveList.
            isCopyList = CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyList;
            // initChanges is true for every recognized action except CopySite and CopyList.
            initChanges = CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB ||
                            CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyListItem ||
                                CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList ||
                                CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem ||
                                CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite;

            // Copy and move variants share one job type string. For example, both CopyList and
            // MoveList return "CopyList", and a move to another content database returns
            // "Move_Site_to_New_Content_Database".
            if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopySite || CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                return "CopySite";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyList || CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                return "CopyList";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyListItem || CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem)
                return "CopyListItem";
            else if (CopyMoveSiteDataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                return "Move_Site_to_New_Content_Database";

            return "";
        }

        public static List<string> GetDestionations(List<ActionDataHolder> paramsin)
        {
            // Cast<T> throws InvalidCastException as soon as an element is not
            // MovingSiteParameters. A null DestionationSiteFullURL is passed through as a null
            // entry.
            return paramsin.Cast<SiteActions.MovingSiteParameters>().Select(mvStPrm => mvStPrm.DestionationSiteFullURL).ToList();
        }

        public static bool showWorkflowOption(string SessionId)
        {
            // True when the license stamp for this session and the current version lists the
            // feature looked up by the key "ChangeManager".
            return CPLicenseActivator.GetStamp(SessionId, Common.GetCPCurrentVersion(false), true).Features.IndexOf(BelvovanValue.getFeature("ChangeManager")) >= 0;
        }
        #endregion

        #region PrepareToCopyMove

        /// <summary>
        /// isRootWeb becomes true first and keeps that value when the node has no web GUID. In that
        /// case webName and destURL are not assigned and keep the caller's values.
        /// </summary>
        public static void PrepareSelectTemplateSite(PTTreeNode nd, ref string destURL, ref string webName, ref bool isRootWeb)
        {
            SPSite site = new SPSite(nd.SITEGUID);
            try
            {
                isRootWeb = true;
                if (nd.WEBGUID != Guid.Empty)
                {
                    SPWeb web = site.OpenWeb(nd.WEBGUID);

                    try
                    {
                        webName = web.Title;
                        isRootWeb = web.IsRootWeb;
                        destURL = web.Url;
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
            }
            finally
            {
                site.Dispose();
            }
        }

        public static void PrepareCopyMoveListItem(xcTreeView xcTree, PTTreeNode nd, ref string listName, ref string destURL, ref Dictionary<string, List<string>> returnFields, ref string relativeURL, ref string webName, ref bool isRootWeb, ref string selectedFolder, ref string selectedFolderGuid)
        {
            // Opened in the configured working zone, so web.Url and the relative URL below use
            // that zone's address.
            SPSite site = new SPSite(nd.SITEGUID, SPAccessC.GetWorkingZone(false));
            try
            {
                isRootWeb = true;

                if (nd.WEBGUID != Guid.Empty)
                {
                    SPWeb web = site.OpenWeb(nd.WEBGUID);
                    try
                    {
                        webName = web.Title;
                        isRootWeb = web.IsRootWeb;
                        destURL = web.Url;
                        // nd.guid is the list's ID within the web opened by nd.WEBGUID.
                        listName = web.Lists[nd.guid].Title;

                        List<SPField> fields = SiteActions.PopulateFields(web.Lists[nd.guid]);

                        returnFields = SiteActions.GetListFieldsProp(fields);

                        // Example: a web URL that resolves to "/sites/a/b/" relative to the site
                        // becomes "sites/a/b" after both trims; the exact prefix comes from
                        // GetDestRelativeUrl.
                        relativeURL = SiteActions.GetDestRelativeUrl(web.Url, site.ServerRelativeUrl).TrimStart('/').TrimEnd('/');

                        if (xcTree.SelectedNode != null)
                        {
                            // Libraries that pass AddFolder1 take a folder path with a "/1"
                            // segment after the first part. Other lists and libraries take the
                            // tree path unchanged.
                            if (SPAccessC.AddFolder1(web.Lists[nd.guid]) && (web.Lists[nd.guid] is Microsoft.SharePoint.SPDocumentLibrary))
                            {
                                // Selecting the library's root folder gives its path plus "/1",
                                // and selectedFolderGuid stays unset.
                                if (xcTree.SelectedNode.FullPath == web.Lists[nd.guid].RootFolder.Url)
                                {
                                    selectedFolder = xcTree.SelectedNode.FullPath + "/1";
                                }
                                else
                                {
                                    // Example: FullPath "Docs/A/B" splits into Docs, A and B. The
                                    // first part gets "/1/" and the rest get "/", giving
                                    // "Docs/1/A/B/" with a trailing slash.
                                    string[] folders = xcTree.SelectedNode.FullPath.Split('/');

                                    string selFolderPath = string.Empty;

                                    bool isFirst = true;

                                    foreach (string item in folders)
                                    {
                                        if (isFirst)
                                            selFolderPath += item + "/1/";
                                        else
                                            selFolderPath += item + "/";

                                        isFirst = false;
                                    }

                                    selectedFolder = selFolderPath;

                                    // A folder GUID is reported only when the selected folder is
                                    // not the list's root folder.
                                    if (web.GetFolder(xcTree.SelectedValue).UniqueId != web.Lists[nd.guid].RootFolder.UniqueId)
                                        selectedFolderGuid = web.GetFolder(xcTree.SelectedValue).UniqueId.ToString();
                                }
                            }
                            else
                            {
                                selectedFolder = xcTree.SelectedNode.FullPath;
                                if (web.GetFolder(xcTree.SelectedValue).UniqueId != web.Lists[nd.guid].RootFolder.UniqueId)
                                    selectedFolderGuid = web.GetFolder(xcTree.SelectedValue).UniqueId.ToString();
                            }
                        }
                        else
                        {
                            // With nothing selected in the tree, the path is built from the list
                            // title rather than from a folder URL.
                            if (SPAccessC.AddFolder1(web.Lists[nd.guid]) && (web.Lists[nd.guid] is Microsoft.SharePoint.SPDocumentLibrary))
                                selectedFolder = listName + "/1";
                            else
                                selectedFolder = listName;
                        }
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
                // The user check runs after the web is disposed and also when the node has no web
                // GUID, so a failed check throws after the ref values are already filled.
                SiteActions.ValidateUser(site, SPAccessA.GetUserName());
            }
            finally
            {
                site.Dispose();
            }
        }

        public static void PrepareCopyMoveList(string sourceListnm, PTTreeNode nd, ref bool isRootWeb, ref string relativeURL, ref bool OverwriteDestinationObject, ref string destinationListName)
        {
            SPSite site = new SPSite(nd.SITEGUID);

            try
            {
                isRootWeb = true;
                SPWeb web;

                // A "WEB" node names a specific web. Any other node type uses the parameterless
                // OpenWeb of the site opened by GUID.
                if(nd.type == "WEB")
                    web = site.OpenWeb(nd.WEBGUID);
                else
                    web = site.OpenWeb();

                try
                {
                    isRootWeb = web.IsRootWeb;
                    relativeURL = web.Url.Remove(0, site.Url.Length).TrimStart('/', '\\').TrimEnd('/', '\\');
                    OverwriteDestinationObject = false;

                    // Only visible lists count, and a root-folder name that matches exactly
                    // (case-sensitively) marks the destination as already existing and takes its
                    // title. The first match stops the search.
                    foreach (SPList destlst in web.Lists)
                    {
                        if (!destlst.Hidden && destlst.RootFolder.Name == sourceListnm)
                        {
                            OverwriteDestinationObject = true;
                            destinationListName = destlst.Title;
                            break;
                        }
                    }
                }
                finally
                {
                    web.Dispose();
                }
                // Runs only after the web is disposed, so the values above are already set even if
                // validation throws.
                SiteActions.ValidateUser(site, SPAccessA.GetUserName());
            }
            finally
            {
                site.Dispose();
            }
        }

        public static string GetListFullUrl(PTTreeNode nd)
        {
            string uri = "";
            // Uses the SPAccessA site wrapper rather than SPSite. The list's default view URL is
            // turned into an absolute URL by the site.
            Belvovan.SPObjects.IxcCPSite site = SPAccessA.GetSite(nd.SITEGUID);
            try
            {
                Belvovan.SPObjects.IxcCPWeb web = site.GetWeb(nd.WEBGUID);

                try
                {
                    uri = site.MakeFullUrl(web.GetListByID(nd.guid).DefaultViewUrl);
                }
                finally
                {
                    web.Dispose();
                }
            }
            finally
            {
                site.Dispose();
            }
            return uri;
        }

        public static string GetWebUrl(PTTreeNode nd)
        {
            string WebUrl = "";
            SPSite site = new SPSite(nd.SITEGUID, SPAccessC.GetWorkingZone(false));
            try
            {
                // An empty web GUID means the root web. RootWeb belongs to the SPSite, so only the
                // site is disposed.
                if (nd.WEBGUID == Guid.Empty)
                {
                    SPWeb web = site.RootWeb;
                    WebUrl = web.Url.TrimEnd(new char[] { '/', '\\' });
                }
                else
                {
                    SPWeb web = site.OpenWeb(nd.WEBGUID);
                    try
                    {
                        WebUrl = web.Url.TrimEnd(new char[] { '/', '\\' });
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
            }
            finally
            {
                site.Dispose();
            }
            return WebUrl;
        }

        #endregion

        #region ValidateForm

        /// <summary>
        /// Returns true only when a web at DestinationURL already exists and OverwriteUrl permits
        /// replacing it. Throws when a forbidden overwrite or an existing URL is found.
        /// </summary>
        public static bool ValidateSiteOrWeb(string cUser, bool isUserFarmAdmin, Guid SelectedNodeSiteGuid, bool OverwriteDestinationObject, string DestinationURL, bool OverwriteUrl)
        {
            //By default overwriteUrl is false

            bool overWriteUrl = false;

            SPSite destSite = new SPSite(SelectedNodeSiteGuid);

            try
            {
                // The current user is validated against the destination site collection before any
                // other check.
                SiteActions.ValidateUser(destSite, cUser);

                if (OverwriteDestinationObject)
                {
                    if (!isUserFarmAdmin)
                    {
                        // Only a farm administrator may overwrite the site collection's own root
                        // URL. The comparison ignores case and a trailing slash.
                        if (destSite.Url.ToLower().TrimEnd('/') == DestinationURL.ToLower().TrimEnd('/'))//trying to overwrite the root site
                            throw new Exception(xcAdminResources.OnlyfarmAdministratorCanCreateNewSiteCollection);
                    }
                }
                else
                {
                    // Without an object overwrite, every web in the collection is compared to
                    // DestinationURL ignoring case but not trailing slashes. AllWebs returns webs
                    // the caller must dispose, hence the Dispose calls in the loop.
                    foreach (SPWeb web in destSite.AllWebs)
                    {
                        if (web.Url.ToLower().Equals(DestinationURL.ToLower()))
                        {
                            web.Dispose();
                            if (OverwriteUrl)
                            {
                                overWriteUrl = true;
                            }
                            else
                            {
                                throw new Exception(xcAdminResources.SiteURLIsAlreadyExist);
                            }
                        }
                        web.Dispose();                                              
                    }
                }
            }
            finally
            {
                destSite.Dispose();
            }

            return overWriteUrl;
        }

        public static void ValidateSiteURL(string DestinationSiteURL, string DestinationURL)
        {
            // Looks up the web application that owns DestinationSiteURL and compares each of its
            // site collection URLs, ignoring case, with DestinationURL.
            foreach (SPSite site in SPWebApplication.Lookup(new Uri(DestinationSiteURL)).Sites)
            {
                if (site.Url.ToLower() == DestinationURL.ToLower())
                {
                    // Each SPSite from the Sites collection is disposed, including the matching
                    // one before the exception is thrown.
                    site.Dispose();
                    throw new Exception(xcAdminResources.SiteURLIsAlreadyExist);
                }
                site.Dispose();
            }
        }

        /// <summary>
        /// Same rules as ValidateSiteOrWeb without a return value. An existing URL is rejected
        /// unless OverwriteUrl is set, and the scan of webs runs with elevated privileges.
        /// </summary>
        public static void ValidateSiteOrWebProperties(string cUser, bool isUserFarmAdmin, Guid SelectedNodeSiteGuid, string DestinationURL, bool OverwriteDestinationObject, bool OverwriteUrl)
        {
            SPSite site = new SPSite(SelectedNodeSiteGuid);
            
            try
            {
                SiteActions.ValidateUser(site, cUser);

                if (OverwriteDestinationObject)
                {
                    if (!isUserFarmAdmin && site.Url.ToLower().TrimEnd('/') == DestinationURL.ToLower().TrimEnd('/'))//trying to overwrite the root site by non farm administrator
                    {
                        throw new Exception(xcAdminResources.OnlyfarmAdministratorCanCreateNewSiteCollection);
                    }
                }
                else if (!OverwriteDestinationObject && !OverwriteUrl)
                {
                    xcSecurity.RunWithElevatedPrivileges(() =>
                        {
                            // A separate SPSite is opened inside the elevated block, so AllWebs is
                            // enumerated with the elevated account's rights rather than the outer
                            // site's context.
                            using (SPSite elevatedSite = new SPSite(SelectedNodeSiteGuid))
                            foreach (SPWeb web in elevatedSite.AllWebs)
                            {
                                if (web.Url.ToLower().Equals(DestinationURL.ToLower()))
                                {
                                    web.Dispose();
                                    throw new Exception(xcAdminResources.SiteURLIsAlreadyExist);
                                }
                                web.Dispose();
                            }
                        });
                }
            }
            finally
            {
                site.Dispose();
            }
        }

        #endregion

        #region CheckTemplate

        /// <summary>
        /// Overloads by URL and by GUID open and dispose the SPSite themselves and pass it on to
        /// the core check below.
        /// </summary>
        public static void CheckTemplates(string URL, string sourceTemplate, ref bool tempExist, uint LCID, string nType)
        {
            SPSite site = new SPSite(URL);
            try
            {
                CheckTemplates(site, sourceTemplate, ref tempExist, LCID, nType);
            }
            finally
            {
                site.Dispose();
            }
        }

        public static void CheckTemplates(Guid guid, string sourceTemplate, ref bool tempExist, uint LCID, string nType)
        {
            SPSite site = new SPSite(guid);
            try
            {
                CheckTemplates(site, sourceTemplate, ref tempExist, LCID, nType);
            }
            finally
            {
                site.Dispose();
            }
        }

        public static void CheckTemplates(SPSite site, string sourceTemplate, ref bool tempExist, uint LCID, string nType)
        {
            // Reads SourceType from the current request's query string, so these overloads need an
            // HTTP context.
            string SourceType = HttpContext.Current.Request.QueryString["SourceType"];

            // Three template sources are tried in order: the root web's available templates, the
            // site's templates, then its custom templates. The first source that sets tempExist
            // ends the search.
            string error = "";
            try
            {
                SiteActions.CheckTemplateCore(site.RootWeb.GetAvailableWebTemplates(LCID), nType, ref tempExist, sourceTemplate,SourceType);
                if (tempExist)
                    return;
            }
            catch (Exception exp)
            {
                // A failure in one source is logged and remembered, and the next source is still
                // tried.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString(), SiteActions.SiteActionsSwitch, 150);
                error = exp.Message;
            }

            try
            {
                SiteActions.CheckTemplateCore(site.GetWebTemplates(LCID), nType, ref tempExist, sourceTemplate,SourceType);
                if (tempExist)
                    return;
            }
            catch (Exception exp)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString(), SiteActions.SiteActionsSwitch, 152);
                error = exp.Message;
            }


            try
            {
                SiteActions.CheckTemplateCore(site.GetCustomWebTemplates(LCID), nType, ref tempExist, sourceTemplate, SourceType);
                if (tempExist)
                    return;
            }
            catch (Exception exp)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString(), SiteActions.SiteActionsSwitch, 152);
                error = exp.Message;
            }

            // When no source found the template and at least one threw, the last error message is
            // rethrown. If none threw, the method simply returns with tempExist as the checks left
            // it.
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);
        }

        #endregion

        #region Misc

        /// <summary>
        /// Loads the destination list's folder tree and title. Returns whether the versioning
        /// option should be shown; throws when the list template differs from the source's.
        /// </summary>
        public static bool SetVersioningVisible(xcTreeView xcTree, PTTreeNode nd, ref string Title)
        {
            bool visible = false;
            SPSite site = new SPSite(nd.SITEGUID);
            try
            {
                SPWeb web = site.OpenWeb(nd.WEBGUID);
                try
                {
                    // SListTemp must be in the query string. The destination list's base template,
                    // as text, has to equal it exactly.
                    if (web.Lists[nd.guid].BaseTemplate.ToString() != HttpContext.Current.Request.QueryString["SListTemp"].ToString())
                        throw new Exception(xcAdminResources.Sourcelistisdifferenttemplatethanthedestinationlist);

                    // Document libraries always show the option. Other lists show it only when the
                    // destination is the source list itself, taken from SListID, and has
                    // versioning enabled.
                    if (web.Lists[nd.guid] is Microsoft.SharePoint.SPDocumentLibrary)
                        visible = true;
                    else
                        if (nd.guid.ToString() == HttpContext.Current.Request.QueryString["SListID"].ToString() && web.Lists[nd.guid].EnableVersioning)
                            visible = true;

                    Title = web.Lists[nd.guid].Title;
                    ListItemsCommonA.loadTree(web, nd.guid, xcTree);
                }
                finally
                {
                    web.Dispose();
                }
            }
            finally
            {
                site.Dispose();
            }

            return visible;
        }

        /// <summary>
        /// Returns false only when a visible list in the destination web has the source list's
        /// root-folder name (ignoring case) and is the source list itself. A same-named different
        /// list returns true with sameListName set.
        /// </summary>
        public static bool CanMoveList(Guid sourceListGuid, PTTreeNode nod, string sourceListName, out bool sameListName, out string destListTitle)
        {
            sameListName = false;
            destListTitle = "";
            bool Move = true;
            SPSite site = new SPSite(nod.SITEGUID);
            try
            {
                SPWeb web;
                if (nod.type == "WEB")
                    web = site.OpenWeb(nod.WEBGUID);
                else
                    web = site.OpenWeb();

                try
                {
                    foreach (SPList list in web.Lists)
                    {
                        // The first visible match decides the result. With no match, Move stays
                        // true, sameListName false and destListTitle "".
                        if (!list.Hidden && list.RootFolder.Name.ToLower() == sourceListName.ToLower())
                        {
                            sameListName = true;
                            destListTitle = list.Title;
                            Move = sourceListGuid != list.ID;
                            return Move;
                        }
                    }
                }
                finally
                {
                    web.Dispose();
                }
            }
            finally
            {
                site.Dispose();
            }
            return Move;
        }

        public static string GetWapUrlAndPrefixes(Guid WAPGUID, out Dictionary<string, string> prefixes)
        {
            prefixes = new Dictionary<string, string>();

            // Web applications are found by scanning the content service's collection for a
            // matching Id.
            SPWebApplicationCollection webApplicationCollection = SPWebService.ContentService.WebApplications;

            SPWebApplication webApp = null;
            foreach (SPWebApplication wapp in webApplicationCollection)
            {
                if (wapp.Id == WAPGUID)
                {
                    webApp = wapp;
                    break;
                }
            }

            try
            {
                // The counter grows for every prefix, including ones of other types, so keys can
                // skip numbers. For example, wildcard "sites", explicit "x" and wildcard "" give
                // W1 "/sites/", E2 "/x" and W3 "/".
                int counter = 0;
                foreach (SPPrefix wprefix in webApp.Prefixes)
                {
                    counter++;
                    if (wprefix.PrefixType == SPPrefixType.WildcardInclusion)
                    {
                        string name = "/" + wprefix.Name + "/";
                        // A wildcard prefix with an empty name is the root path and maps to "/"
                        // rather than "//".
                        if (String.IsNullOrEmpty(wprefix.Name))
                            name = "/";
                        prefixes.Add("W" + counter, name);
                    }
                    else if (wprefix.PrefixType == SPPrefixType.ExplicitInclusion)
                    {
                        prefixes.Add("E" + counter, "/" + wprefix.Name);
                    }
                }
            }
            catch (Exception exp)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString(), SiteActions.SiteActionsSwitch, 153);
                // When no web application matched, webApp is null and the prefix loop throws. The
                // error is logged, prefixes becomes null and "" is returned below.
                prefixes = null;
            }

            if (webApp != null)
            {
                bool isClient = false;
                // The URL is taken for the working zone obtained with isClient false.
                return SPAccessC.GetWAPUrl(webApp, SPAccessC.GetWorkingZone(isClient));
            }

            return "";
        }

        public static void PopulateNodeOnDemand(RadTreeNodeEventArgs e,TreeNodeExpandMode expandMode,PTTreeNode nd)
        {
            SPSite site = new SPSite(nd.SITEGUID);
            try
            {
                SPWeb web = site.OpenWeb(nd.WEBGUID);
                try
                {
                    // e.Node.Value holds the folder URL inside the node's web. That folder's child
                    // folders are added under the expanded Telerik node.
                    ListItemsCommonA.LoadFolderNodes(new CPFolder(web.GetFolder(e.Node.Value)), e.Node, expandMode);
                }
                finally
                {
                    web.Dispose();
                }
            }
            finally
            {
                site.Dispose();
            }
            e.Node.Expanded = true;
        }
        #endregion

        #region build XML

        /// <summary>
        /// Non-moving parameters count as zero backup days.
        /// </summary>
        public static int GetBackupDays(ActionDataHolder data)
        {
            SiteActions.MovingSiteParameters mvdata = data as SiteActions.MovingSiteParameters;
            if (mvdata == null)
                return 0;

            return mvdata.BackupDays;
        }

        public static string GetMovingParameters(ActionDataHolder data, out string sJobCode)
        {
            sJobCode = "";
            SiteActions.MovingSiteParameters mvdata = data as SiteActions.MovingSiteParameters;
            if (mvdata == null)
                return "";

            // Every call gives the parameters a new TaskID, changing the object the caller passed
            // in before it is serialized.
            mvdata.TaskID = Guid.NewGuid();

            // MoveSite and MoveList keep their action. Every other action, copies included, is
            // rewritten to MoveListItem.
            if (mvdata.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                mvdata.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveSite;
            else if (mvdata.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                mvdata.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveList;
            else
                mvdata.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveListItem;

            List<SiteActions.MovingSiteParameters> ls = new List<SiteActions.MovingSiteParameters>();
            ls.Add(mvdata);
            string parms = "";
            // List-item moves are serialized as a single object, while site and list moves are
            // wrapped in a one-item list.
            if (mvdata.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem)
                parms = Common.SerializeObjectToXML(mvdata, typeof(SiteActions.MovingSiteParameters));
            else
                parms = Common.SerializeObjectToXML(ls, typeof(List<SiteActions.MovingSiteParameters>));

            // The follow-up job code follows the rewritten action, e.g. MoveList gives
            // "DeleteSourceList".
            if (mvdata.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                sJobCode = "DeleteSourceSite";
            else if (mvdata.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                sJobCode = "DeleteSourceList";
            else
                sJobCode = "DeleteSourceListItem";

            return parms;
        }

        public static int InsertingDeleteSourceSchedule(SiteActions.MovingSiteParameters param, string jobCode, string jobName, string jobText, string selection)
        {
            Dictionary<string, object> args = PopulateDeleteSourceSchedule(param, jobCode, jobName, jobText, selection);
            // PopulateDeleteSourceSchedule stores the site owner's login under @UserId. It is
            // swapped here for the ID returned by GetUserId before the row is inserted.
            args["@UserId"] = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(args["@UserId"].ToString());
            args.Add("@IncludeDateTimeStamp", 0);
            args.Add("@UseListVersioning", 0);
            // Returns the integer result of inserting the schedule row.
            return quaveRex.Logic.CommonProcessing.CommonC.InsertScheduleRow(args);
        }

        private static Dictionary<string, object> PopulateDeleteSourceSchedule(SiteActions.MovingSiteParameters param, string jobCode, string jobName, string jobText, string selection)
        {
            // Changes the caller's parameters by giving them a new TaskID before serializing.
            param.TaskID = Guid.NewGuid();
            string parms;
            // Item-level actions (copy or move) are serialized as one object, and all others as a
            // one-item list.
            if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.CopyListItem || param.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveListItem)
                parms = Common.SerializeObjectToXML(param, typeof(SiteActions.MovingSiteParameters));
            else
                parms = Common.SerializeObjectToXML(new List<SiteActions.MovingSiteParameters>() { param }, typeof(List<SiteActions.MovingSiteParameters>));

            // When the serialized text does not start with '<', exactly one leading character is
            // removed so the stored parameters start at the XML markup.
            if (parms[0] != '<')
                parms = parms.Remove(0, 1);

            Dictionary<string, object> args = new Dictionary<string, object>();

            // The job runs once, BackupDays after now, with a one-hour window. For example,
            // BackupDays 7 at 10:00 gives a start seven days later at 10:00 and an end at 11:00; 0
            // days starts now.
            DateTime startdt = DateTime.Now.AddDays(param.BackupDays);
            DateTime enddt = startdt.AddHours(1);

            args.Add("@Parms", parms);
            args.Add("@JobScope", selection);
            args.Add("@JobType", "Action");
            args.Add("@JobCode", jobCode);
            args.Add("@ReportFormat", "");
            args.Add("@JobName", jobName);
            args.Add("@Recurring", 0);
            args.Add("@Active", 1);
            args.Add("@TypeInterval", "");
            args.Add("@OutputFileName", "");
            args.Add("@Interval", 0);
            args.Add("@StartScheduleDt", startdt);
            args.Add("@EndScheduleDt", enddt);
            args.Add("@NextRunDt", startdt);
            args.Add("@ScheduleJobText", jobText);
            args.Add("@ScheduleStatus", "Pending");
            args.Add("@DistToAdmins", 0);
            args.Add("@DistToSiteCollAdmins", 0);
            args.Add("@RunByHierarchy", 0);
            args.Add("@ParentJobId", 0);
            // Placeholder value that InsertingDeleteSourceSchedule replaces with a user ID.
            args.Add("@UserId", param.SiteOwnerLogin);
            return args;
        }

        /// <summary>
        /// Appends a suffix that depends on the action. For example, "Nightly" with MoveList gives
        /// "Nightly-Delete Source List", and any action other than MoveSite or MoveList gets the
        /// list-item suffix.
        /// </summary>
        public static string GetJobName(ActionDataHolder paramin, string sJobName)
        {
            SiteActions.MovingSiteParameters dataSingle = paramin as SiteActions.MovingSiteParameters;
            if (dataSingle == null)
                return "";

            if (dataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                sJobName += "-Delete Source Site";
            else if (dataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                sJobName += "-Delete Source List";
            else
                sJobName += "-Delete Source List Item(s)";

            return sJobName;
        }

        /// <summary>
        /// Maps a move to the job type of its copy half: MoveSite to "CopySite", MoveList to
        /// "CopyList", anything else to "CopyListItem".
        /// </summary>
        public static string GetJobCode(ActionDataHolder paramin)
        {
            string JobCode = "";
            SiteActions.MovingSiteParameters dataSingle = paramin as SiteActions.MovingSiteParameters;
            if (dataSingle == null)
                return "";

            if (dataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                JobCode = "CopySite";
            else if (dataSingle.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveList)
                JobCode = "CopyList";
            else
                JobCode = "CopyListItem";

            return JobCode;
        }

        #endregion

        #region Validations

        public static string GetListCheckoutWarning(PTTreeNode nd)
        {
            string ListCheckoutWarning = string.Empty;
            Belvovan.SPObjects.IxcCPSite site = SPAccessA.GetSite(nd.SITEGUID);
            try
            {
                Belvovan.SPObjects.IxcCPWeb web = site.GetWeb(nd.WEBGUID);
                try
                {

                    // Warns only when the list forces check-out, and returns an empty string
                    // otherwise.
                    if (web.GetListByID(nd.guid).ForceCheckout)
                        ListCheckoutWarning = xcAdminResources.ListRequiresDocumentCheckout;
                }
                finally
                {
                    web.Dispose();
                }
            }
            finally
            {
                site.Dispose();
            }
            return ListCheckoutWarning;
        }
        #endregion

        #region copymove results analiz

        /// <summary>
        /// Deserializes the result XML into CopyOperationResult entries. The flags are only ever
        /// set, never cleared, so callers must initialise them before the call.
        /// </summary>
        public static void CopyMoveResultAnalize(string strRslt, ref bool processCompletedWithSuccess, ref StringBuilder errors, ref bool Warning, ref bool Error)
        {
            foreach (SiteActions.CopyOperationResult operationResult in (List<SiteActions.CopyOperationResult>)Common.DeserializeXMLToObject(strRslt, typeof(List<SiteActions.CopyOperationResult>), false))
            {
                // Both errors and warnings clear the success flag. Only error messages are
                // appended, one after another with no separator.
                if (operationResult.Error.ErrorType == SiteActions.CopyOperationErrorType.Error || operationResult.Error.ErrorType == SiteActions.CopyOperationErrorType.Warning)
                {
                    processCompletedWithSuccess = false;
                    if (operationResult.Error.ErrorType == SiteActions.CopyOperationErrorType.Error)
                    {
                        Error = true;
                        errors.Append(operationResult.Error.ErrorMessage);
                    }
                    else if (operationResult.Error.ErrorType == SiteActions.CopyOperationErrorType.Warning)
                        Warning = true;
                }
            }
        }

        #endregion

        #region ValidateSecurityCopyLocation

        public static void ValidateSecurityCopyLocation(string accountName, string location, bool tempLocal)
        {
            // "AppPool" is a keyword for the current web application's application-pool account
            // and needs a SharePoint request context.
            if (accountName == "AppPool")
            {
                accountName = SPContext.Current.Site.WebApplication.ApplicationPool.Username;
            }

            // Impersonating a zero token switches back to the process identity for the rights
            // check. Undo in the finally block restores the caller's identity.
            System.Security.Principal.WindowsImpersonationContext impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);

            try
            {
                System.Security.AccessControl.FileSystemRights permissions;
                try
                {
                    accountName = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.TryDecodeClaim(accountName);

                    List<string> accountDetails = accountName.Split(new string[] { "\\" }, StringSplitOptions.None).ToList();

                    string username = accountDetails.Count == 2 ? accountDetails[1] : accountDetails[0];
                    string usernameDomain = accountDetails.Count == 2 ? accountDetails[0] : "";

                    permissions = Common.GetDirectoryPermissions(username, usernameDomain, location);
                }
                catch (Exception exp)
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString(), SiteActions.SiteActionsSwitch, 154);
                    // Any failure while decoding the name or reading rights is logged, and the
                    // user sees a location-format message instead.
                    throw new Exception(xcAdminResources.MakeSureLocationDoesExistAndInCorrectFormat);
                }

                // No rights at all is treated as a location problem, so it is checked before the
                // partial-rights case. tempLocal picks the temporary-location wording over the
                // backup-location wording.
                if (permissions == 0)
                {
                    if (tempLocal)
                    {
                        throw new Exception(xcAdminResources.MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForTemporarylocation);
                    }
                    else
                    {
                        throw new Exception(xcAdminResources.MakeSureThatLocationDoesExistAndUserHasFullControlPermissionForBackupLocation);
                    }
                }
                // Anything short of exactly FullControl is rejected.
                if (permissions != System.Security.AccessControl.FileSystemRights.FullControl)
                {
                    if (tempLocal)
                    {
                        throw new Exception(xcAdminResources.UserDoesNotHaveFullControlPermissionForTemporaryLocation);
                    }
                    else
                    {
                        throw new Exception(xcAdminResources.UserDoesNotHaveFullControlPermissionForBackupLocation);
                    }
                }
            }
            finally
            {
                if (impersonationContext != null)
                {
                    impersonationContext.Undo();
                }
            }
        }

        #endregion

        #region InitialSiteTemplate

        /// <summary>
        /// Returns true only when InitialSiteTemplates.xml in the app data folder lists sourceTemp
        /// with UseSameTemplate "true". Matching on Name and on the value ignores case.
        /// </summary>
        public static bool InitialSiteTemplate(string sourceTemp)
        {
            try
            {
                string cpAppDataPath = Common.GetAppDataPath();

                if (File.Exists(Path.Combine(cpAppDataPath, "InitialSiteTemplates.xml")))
                {
                    XDocument InitialSiteTemplatesInfo = XDocument.Load(Path.Combine(cpAppDataPath, "InitialSiteTemplates.xml"));
                    if (InitialSiteTemplatesInfo != null)
                    {
                        // Only the first SiteTemplate element with a matching Name decides. For
                        // example, Name="Team" UseSameTemplate="True" with sourceTemp "team"
                        // returns true.
                        foreach (string useSameTemplate in (from cDataSets in InitialSiteTemplatesInfo.Descendants("SiteTemplate")
                                                            where cDataSets.Attribute("Name").Value.ToLower() == sourceTemp.ToLower()
                                                            select (string)cDataSets.Attribute("UseSameTemplate")))
                        {
                            if (useSameTemplate.ToLower() == "true")
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A missing attribute or unreadable file is logged here and gives false, the same
                // result as a missing file or no match.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, exp.ToString() + ". InitialSiteTemplates.xml", SiteActions.SiteActionsSwitch, 155);
            }
            return false;
        }

        #endregion


        #region PopulateContentDB

        public static void PopulateContentDB(Guid wapGuid, xcDropDownList ddl)
        {
            if (ddl != null)
            {
                ddl.Items.Clear();
                // The first entry lets SharePoint pick the database. It is added even if no
                // database qualifies.
                ddl.Items.Add(new RadComboBoxItem(xcAdminResources.LetSharePointChoose, xcAdminResources.LetSharePointChoose));

                SPFarm farm = SPAccessC.GetFarm();
                SPWebApplication wap = (SPWebApplication)farm.GetObject(wapGuid);
                foreach (SPContentDatabase db in wap.ContentDatabases)
                {
                    // Only online databases with room for another site are listed. For example, a
                    // maximum of 10 with 10 sites is skipped.
                    if (db.Status == SPObjectStatus.Online && db.MaximumSiteCount > db.Sites.Count)
                    {
                        ddl.Items.Add(new RadComboBoxItem(db.DisplayName, db.DisplayName));
                    }
                }
            }
        }
        #endregion

        #region DatabaseRestoreUI

        public static void ScheduleRestoreUIDestinationFarmDropDown(xcDropDownList ddFarmsDes, SiteActions.MovingSiteParameters prm, xcTextBox txtDESTURL)
        {
            foreach (RadComboBoxItem item in ddFarmsDes.Items)
            {
                // An item is selected when its URL without the layouts page path equals the
                // destination farm URL without "/_layouts/belvovan", ignoring case and a trailing
                // slash. More than one item can end up selected.
                if (item.Value.ToLower().Replace(CoreCommon.FSLayoutsBelvovan() + "xcmain.aspx", "").TrimEnd('/') == prm.DestionationFarmBelvovanURL.ToLower().Replace("/_layouts/belvovan", "").TrimEnd('/'))
                {
                    item.Selected = true;
                }
            }
            // The text box gets the destination farm URL in lower case, without its layouts path
            // and trailing slash.
            txtDESTURL.Text = prm.DestionationFarmBelvovanURL.ToLower().Replace("/" + CoreCommon.LayoutsBelvovan(), "").TrimEnd('/');
        }

        public static void SelectionInitialUI(xcDropDownList ddFarmsDes, xcTextBox txtDESTURL, List<RadComboBoxItem> list)
        {
            foreach (RadComboBoxItem item in list)
            {
                item.Value = item.Value.Split(new string[] { "_layouts" }, StringSplitOptions.None)[0].TrimEnd('/');
            }
            ddFarmsDes.Items.AddRange(list);
            if (list != null && txtDESTURL != null)
            {
                // The text box is filled only when at least one item was added, using whatever the
                // drop-down reports as selected.
                if (list.Count > 0)
                {
                    txtDESTURL.Text = ddFarmsDes.SelectedValue;
                }
            }
        }

        public static void SetDestinationBrowseWindow(xcDropDownList ddFarmsDes, out string destinationURL, out bool errorFound)
        {
            errorFound = false;
            destinationURL = string.Empty;
            if (ddFarmsDes.SelectedItem != null)
            {
                // A selected value must contain an http or https scheme. Its "xcMain.aspx" page,
                // matched with that exact casing, is swapped for "xcBrowse.aspx".
                if (ddFarmsDes.SelectedItem.Value.ToLower().Contains("http://") || ddFarmsDes.SelectedItem.Value.ToLower().Contains("https://"))
                    destinationURL = ddFarmsDes.SelectedItem.Value.Replace("xcMain.aspx", "xcBrowse.aspx");
                else
                    errorFound = true;
            }
            else
            {
                // With no selection, the typed text is used as a farm URL: trailing slashes are
                // trimmed and the layouts path and browse page are appended.
                if (ddFarmsDes.Text.ToLower().Contains("http://") || ddFarmsDes.Text.ToLower().Contains("https://"))
                    destinationURL = ddFarmsDes.Text.TrimEnd('\\', '/') + CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
                else
                    errorFound = true;
            }
        }

        #endregion

        #region Delete Site Validation

        /// <summary>
        /// Returns true when every node passes and throws AccessDenied otherwise, so it never
        /// returns false.
        /// </summary>
        public static bool ValidatePermission(List<PTTreeNode> nodes)
        {
            // With the client object model, each node's web only needs the user to be a site
            // collection administrator.
            if (SPAccessC.isClientOM)
            {
                foreach (PTTreeNode nd in nodes)
                {
                    using (Belvovan.SPObjects.IxcCPSite ctx = SPAccessC.GetSite(nd.SITEGUID))
                    {
                        using (Belvovan.SPObjects.IxcCPWeb web = ctx.OpenWeb(nd.WEBGUID))
                        {
                            if (!Details1.isUserSCAdmin(web, SPAccessA.GetUserName()))
                                throw new Exception(xcAdminResources.AccessDenied);
                        }
                    }
                }
                return true;
            }

            // The server object model checks run elevated, so the permission lookups themselves
            // are not limited by the caller's rights. The user checked is still the current user.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (PTTreeNode nd in nodes)
                {
                    // A site collection is checked from its root web, a web on its own, and a web
                    // application through every root web of its site collections. Other node types
                    // are not checked.
                    if (nd.type == "SITE")
                    {
                        using (SPSite site = new SPSite(nd.SITEGUID))
                        {
                            DeleteSiteUserPermissionCheck(site.RootWeb, SPAccessA.GetUserName());
                        }
                    }
                    else if (nd.type == "WEB")
                    {
                        using (SPSite site = new SPSite(nd.SITEGUID))
                        {
                            using (SPWeb web = site.OpenWeb(nd.WEBGUID))
                            {
                                DeleteSiteUserPermissionCheck(web, SPAccessA.GetUserName());
                            }
                        }
                    }
                    else if (nd.type == "WAP")
                    {
                        SPFarm farm = SPAccessC.GetFarm();
                        SPWebApplication wapp = (SPWebApplication)farm.GetObject(nd.WAPGUID);

                        foreach (SPSite site in wapp.Sites)
                        {
                            using (site)
                            {
                                DeleteSiteUserPermissionCheck(site.RootWeb, SPAccessA.GetUserName());
                            }
                        }
                    }
                }
            });
            return true;
        }

        public static void DeleteSiteUserPermissionCheck(SPWeb web, string user)
        {
            // A relaxed user passes for any web.
            if (SiteActions.IsUserRelaxed(web, user))
                return;

            // For a root web, site collection admin, full control through web-application policy,
            // or farm admin rights are enough. Failing all of them ends in AccessDenied without a
            // per-web check.
            if (web.IsRootWeb && Details1.isUserSCAdmin(web, user))
                return;

            if (web.IsRootWeb && Details1.isUserInWAPPolicyWithFC(web.Site.WebApplication, user))
                return;
            if (web.IsRootWeb && SPAccessC.IsUserFarmAdministrator())
                return;

            const SPBasePermissions basePermissions = SPBasePermissions.ManageWeb;

            if (web.IsRootWeb)
                throw new Exception(xcAdminResources.AccessDenied);
            try
            {
                // The login is resolved to the claims form the web knows when claims are enabled,
                // and to the plain form otherwise, before the permission check.
                if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(web.Url))
                {
                    var spUser = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.FindSPUserInSPWeb(web, user);
                    spUser = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetClaimsBasedSPUserFromSPWeb(web, spUser);
                    if (spUser != null && !string.IsNullOrEmpty(spUser.LoginName))
                        user = spUser.LoginName;
                }
                else
                {
                    user = CoreSPCompatible.DeClaimName(web, user);
                }

                // ManageWeb is needed on this web and, through recursion, on every subweb. A
                // subweb's AccessDenied is caught below, logged, and turned into AccessDenied for
                // this web as well.
                if (web.DoesUserHavePermissions(user, basePermissions))
                {
                    if (web.Webs.Count > 0)
                        foreach (SPWeb ix in web.Webs)
                        {
                            DeleteSiteUserPermissionCheck(ix, user);
                            ix.Dispose();
                        }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors from resolving the user or reading permissions are logged and treated as
                // a denial.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch, 156);
            }

            throw new Exception(xcAdminResources.AccessDenied);
        }

        #endregion

    }
}
