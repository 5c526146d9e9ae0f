/*
 * Gives administration pages static access to SharePoint farm, web application, site, web, group,
 * list and menu objects. Most calls forward to SPAccessC, and many choose between the server
 * object model (CPSite/CPWeb wrappers) and the SPACompatible path by testing SPAccessC.isClientOM.
 * Central Administration URLs come from SPAccessC for the home farm, or from a remote navigation
 * service call for any other farm. Menu XML documents are written into a document library of the
 * current web, with AllowUnsafeUpdates turned on around the writes. getCPObjectByTypeGuid resolves
 * a type string plus GUIDs into an object under elevated privileges, and getParentsList calls it
 * recursively to build a node's ancestor chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;

using System.Linq;

using System.Web;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;

using Belvovan.SPObjects;
using Belvovan.CommonCore;


using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.AdminBridge;

using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessAdmin
{
    /// <summary>
    /// Has only static members, so callers use it without creating an instance; the trace switch is
    /// the only field.
    /// </summary>
    public class SPAccessA
    {
        #region Variables with SPAccessCore overrides
        /// <summary>
        /// TraceSwitch reads its level from the application's configured switch named
        /// SPAccessAdmin; it is public so other code can pass it to trace calls.
        /// </summary>
        public static System.Diagnostics.TraceSwitch SPAccessAdminSwitch = new System.Diagnostics.TraceSwitch("SPAccessAdmin", "SharePoint Access for Administration");
        #endregion

        public static bool DisableWebAppDigest(SPSite site)
        {
            return Belvovan.Core.Logic.Details.Details1.DisableWebAppDigest(site);
        }

        /// <summary>
        /// Uses the site collection of the configuration root site as the target of the digest
        /// change.
        /// </summary>
        public static bool DisableWebAppDigest()
        {
            return DisableWebAppDigest(SPAccessC.GetCPConfigurationRootSite().Site);
        }

        public static void RestoreWAPDigest(SPSite site, bool holder)
        {
            Belvovan.Core.Logic.Details.Details1.RestoreWAPDigest(site, holder);
        }

        /// <summary>
        /// Restores on the same configuration root site collection that the parameterless
        /// DisableWebAppDigest uses.
        /// </summary>
        public static void RestoreWAPDigest(bool holder)
        {
            RestoreWAPDigest(SPAccessC.GetCPConfigurationRootSite().Site, holder);
        }

        public static IxcCPFarm GetFarm()
        {
            return Belvovan.SPAccessCore.SPAccessC.GetCPFarm();
        }

        /// <summary>
        /// The permission test is for the current user on the list with that title in the
        /// configuration root site, not in the current context web.
        /// </summary>
        public static bool CanUserEditMenus(String menulistname)
        {
            SPList list = SPAccessC.GetCPConfigurationRootSite().Lists[menulistname];

            return list.DoesUserHavePermissions(SPBasePermissions.EditListItems);
        }


        /// <summary>
        /// Returns a two-element array, [0] maximum storage and [1] warning level, or null when no
        /// template has that name; e.g. a template with 100 and 80 gives {100, 80}.
        /// </summary>
        public static long[] GetQuotaTemplateValues(string quotaTemplate)
        {
            SPQuotaTemplate quota = SPAccessC.getQuotaTemplate(quotaTemplate);
            if (quota == null)
            {
                return null;
            }
            long[] quotavalues = { quota.StorageMaximumLevel, quota.StorageWarningLevel };
            return quotavalues;
        }


        /// <summary>
        /// Returns an empty string outside a web request or when running restricted, so callers
        /// must handle a digest that is empty.
        /// </summary>
        public static string GetFormDigestString()
        {
            if (System.Web.HttpContext.Current == null || galsaRio.Logic.CoreCommon.isRunningRestricted())
                return "";
            using (SPGlobalAdmin globalAdmin = new SPGlobalAdmin())
            {
                // The AdminPort flag is put into the request's Items before AdminFormDigest is
                // read; the SPGlobalAdmin is disposed when the using block ends.
                System.Web.HttpContext.Current.Items["Microsoft.SharePoint.AdminPort"] = true;
                return globalAdmin.AdminFormDigest;
            }
        }

        /// <summary>
        /// Templates come from the current context web but are filtered by the configuration root
        /// site's language.
        /// </summary>
        public static SortedDictionary<string, string> GetWebTemplates()
        {

            SPWebTemplateCollection sptemplates = SPContext.Current.Web.GetAvailableWebTemplates(SPAccessC.GetCPConfigurationRootSite().Language);
            SortedDictionary<string, string> templates = new SortedDictionary<string, string>();
            //Read Template collection.
            foreach (SPWebTemplate t in sptemplates)
            {

                //Fill Template collection will the template name and title. 
                templates.Add(t.Title + " (" + t.Name + ")", t.Name);
            }
            return templates;
        }



        /// <summary>
        /// Resolves the Central Administration URL for a farm in the given zone; the result has no
        /// trailing slash, or is null when the lookup yields none.
        /// </summary>
        public static string GetCentralAdminURL(string farmGuid, SPUrlZone zone)
        {
            string url = "";
            if (SPAccessC.IsHomeFarm(farmGuid))
                url = SPAccessC.GetCentralAdminURL(zone);
            else
            {
                // For another farm, a request contract carries the farm id and zone, and the
                // navigation service fills in its properties.
                Belvovan.Core.Logic.DataContract.FarmPropertiesDataContract farm = new Belvovan.Core.Logic.DataContract.FarmPropertiesDataContract();
                farm.FarmGuid = farmGuid;
                farm.Zone = SPAccessC.GetCPURLZone(zone);
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    Belvovan.Core.Logic.WCFClient client = galsaRio.Logic.Common.GetWCFClient(farmGuid, "NavigationService");
                    // The client uses the navigation timeout setting, so a slow or unreachable
                    // farm fails after that limit rather than the default.
                    client.OperationTimeout = galsaRio.Logic.CoreCommon.GetNavigationTimeOut();
                    client.UseServiceClient<Belvovan.Services.INavigationService>(delegate (Belvovan.Services.INavigationService navigationService)
                    {
                        // The returned contract replaces the request object, and CentralAdminUrl
                        // is read from it below.
                        farm = navigationService.GetFarmProperties(farm);
                    });
                });

                url = farm.CentralAdminUrl;
            }

            if (url != null && url.EndsWith("/"))
                url = url.Remove(url.Length - 1);

            return url;
        }

        public static bool isURLCentralAdmin(PTTreeNode nd, CPURLZone zone)
        {
            // Under the client object model no lookup is made and false is returned.
            if (SPAccessC.isClientOM) return false;
            SPUrlZone spZone = Belvovan.SPAccessCore.SPAccessC.GetSPUrlZone(zone);
            return isURLCentralAdmin(nd, spZone);
        }

        public static bool isURLCentralAdmin(PTTreeNode nd, SPUrlZone zone)
        {
            string caURL = "";

            // A null URL is taken to mean the farm could not be reached, and the exception names
            // the farm by FARMNAME, or by its GUID when that is empty.
            caURL = GetCentralAdminURL(nd.FARMGUID.ToString(), zone);
            if (caURL == null)
                throw new Belvovan.CommonCore.CPFarmDownException(String.IsNullOrEmpty(nd.FARMNAME) ? nd.FARMGUID.ToString() : nd.FARMNAME);

            return (nd.url + "/").ToLower().Contains(caURL.ToLower());

        }

        public static string GetCentralAdminURL(string farmGuid, CPURLZone zone)
        {
            SPUrlZone spZone = Belvovan.SPAccessCore.SPAccessC.GetSPUrlZone(zone);
            return GetCentralAdminURL(farmGuid, spZone);
        }
        /// <summary>
        /// Reads the local farm's CAUrls for the zone directly, with no remote lookup and no slash
        /// trimming.
        /// </summary>
        public static string getCentralAdminURL(CPURLZone CPZone)
        {
            IxcCPFarm fm = GetFarm();
            return fm.CAUrls[CPZone];
        }

        public static CPURLZone getCPWorkingZone(bool isDiscovery)
        {
            SPUrlZone wZone = Belvovan.SPAccessCore.SPAccessC.GetWorkingZone(isDiscovery);
            // Maps by member name, so the SPUrlZone name must also exist in CPURLZone or
            // Enum.Parse throws; e.g. Default maps to the CPURLZone member named Default.
            return (CPURLZone)Enum.Parse(typeof(CPURLZone), wZone.ToString());
        }

        /// <summary>
        /// Saves a menu document to teh document library
        /// </summary>
        /// <param name="myXml">xmldoc containing the menu</param>
        /// <param name="sMenuName">Menu Name</param>
        /// <param name="sDescription">Menu Description</param>
        /// <param name="sPrototype">Menu mdoule</param>
        /// <param name="iMenuItemId">Menu id when editng</param>
        public static bool SaveMenuToLibrary(XmlDocument myXml, String sMenuName, String sDescription, String sPrototype, Int32 iMenuItemId)
        {
            MemoryStream menuStream = new MemoryStream();
            // The XML is serialised into memory, and the position is reset so the upload reads
            // from the start rather than finding an empty stream.
            myXml.Save(menuStream);
            menuStream.Position = 0;
            SPList menuList = SPContext.Current.Web.Lists["ControlPoint Menus"];
            SPWeb myweb = SPContext.Current.Web;
            // AllowUnsafeUpdates lets the web accept these writes without form digest validation;
            // it is turned off again once the write path finishes.
            myweb.AllowUnsafeUpdates = true;
            // A positive id overwrites that item's file content; zero or negative creates a new
            // file named sMenuName.
            if (iMenuItemId > 0)
            {
                SPListItem menuItem = menuList.GetItemById(iMenuItemId);
                menuItem.File.SaveBinary(menuStream);
                menuItem.File.Update();
            }
            else
            {
                SPFolder menuFolder = myweb.Folders["ControlPoint Menus"];

                // Check that there are no menus on the menu page with this name //
                try
                {
                    // The Files indexer throws when no file has that name, so the catch treats an
                    // exception as "not present"; a name that is already used returns false and
                    // nothing is added.
                    SPFile menuFile = menuFolder.Files[sMenuName];
                    if (menuFile != null)
                        return false;
                }
                catch (Exception)
                {
                    //wasn't there
                }

                // The new file's list item gets Origin, Description and Target, and Update commits
                // those fields.
                SPFile menuFileAdd = menuFolder.Files.Add(sMenuName, menuStream);
                SPListItem menuItem = menuFileAdd.Item;
                menuItem["Origin"] = "Custom";
                menuItem["Description"] = sDescription;
                menuItem["Target"] = sPrototype;
                menuItem.Update();
            }
            myweb.AllowUnsafeUpdates = false;
            menuStream.Close();

            return true;
        }

        /// <summary>
        /// Saves just a menu document to the document library
        /// </summary>
        /// <param name="myXml">xmldoc containing the menu</param>
        /// <param name="iMenuItemId">Menu id for the menu</param>
        public static bool SaveMenuDocToLibrary(XmlDocument myXml, Int32 iMenuItemId)
        {
            // Only replaces the file content of an existing item; an id of zero or less writes
            // nothing but still returns true.
            MemoryStream menuStream = new MemoryStream();
            myXml.Save(menuStream);
            menuStream.Position = 0;
            SPList menuList = SPContext.Current.Web.Lists["ControlPoint Menus"];
            SPWeb myweb = SPContext.Current.Web;
            myweb.AllowUnsafeUpdates = true;
            if (iMenuItemId > 0)
            {
                SPListItem menuItem = menuList.GetItemById(iMenuItemId);
                menuItem.File.SaveBinary(menuStream);
                menuItem.File.Update();
            }

            myweb.AllowUnsafeUpdates = false;
            menuStream.Close();

            return true;
        }

        /// <summary>
        /// Deletes a Menu document from the document library
        /// </summary>
        /// <param name="iMenuItemId">Menu id for the menu</param>
        public static bool DeleteMenuItemFromLibrary(Int32 iMenuItemId)
        {
            // A non-positive id deletes nothing; this returns true on every path that does not
            // throw.
            SPList menuList = SPContext.Current.Web.Lists["ControlPoint Menus"];
            SPWeb myweb = SPContext.Current.Web;
            myweb.AllowUnsafeUpdates = true;
            if (iMenuItemId > 0)
            {
                menuList.GetItemById(iMenuItemId).Delete();
            }
            myweb.AllowUnsafeUpdates = false;

            return true;
        }

        /// <summary>
        /// Creates a menu entry in the document library or updates the name and description of an existing one
        /// </summary>
        /// <param name="sMenuName">Menu Name</param>
        /// <param name="sDescription">Menu Description</param>
        /// <param name="sPrototype">Menu module</param>
        /// <param name="iMenuItemId">Menu id for the menu; receives the new id when created</param>
        public static bool SaveMenuItemToLibrary(String sMenuName, String sDescription, String sPrototype,ref Int32 iMenuItemId)
        {
            XmlDocument myXml = new XmlDocument();
            MemoryStream menuStream = new MemoryStream();
            myXml.Save(menuStream);
            SPList menuList = SPContext.Current.Web.Lists["ControlPoint Menus"];
            SPWeb myweb = SPContext.Current.Web;
            myweb.AllowUnsafeUpdates = true;

            // Adds ".xml" unless the name already contains it anywhere; e.g. "Main" becomes
            // "Main.xml", while "Main.xml" and "a.xml.bak" stay unchanged.
            String sFileName = sMenuName.Contains(".xml") ? sMenuName : sMenuName + ".xml";
            // For an existing item, only Description and Name change, so this renames the file and
            // leaves Target and its content as they were.
            if (iMenuItemId > 0)
            {
                SPListItem menuItem = menuList.GetItemById(iMenuItemId);
                menuItem["Description"] = sDescription;
                menuItem["Name"] = sFileName;
                menuItem.Update();
            }
            else
            {

                SPFolder menuFolder = myweb.Folders["ControlPoint Menus"];

                // Check that there are no menus on the menu page with this name //
                try
                {
                    // As in SaveMenuToLibrary, an exception from the indexer means the name is
                    // free; a taken name returns false and leaves iMenuItemId unchanged.
                    SPFile menuFile = menuFolder.Files[sFileName];
                    if (menuFile != null)
                        return false;
                }
                catch (Exception)
                {
                    //wasn't there
                }

                SPFile menuFileAdd = menuFolder.Files.Add(sFileName, menuStream);
                SPListItem menuItem = menuFileAdd.Item;
                menuItem["Origin"] = "Custom";
                menuItem["Description"] = sDescription;
                menuItem["Target"] = sPrototype;
                menuItem.Update();
                // The new item's ID is written back through the ref parameter so the caller can
                // edit it later.
                iMenuItemId = menuItem.ID;
            }
            

            myweb.AllowUnsafeUpdates = false;
            menuStream.Close();

            return true;
        }

        /// <summary>
        /// Returns null at once for any farm other than the home farm. guid is the object id for
        /// FARM, WAP and SITE, but it is the web id for WEB, GROUP, LIST, LIB and LISTITEM.
        /// AdditionalId is the group id or list GUID, and AdditionalId2 is the list item id. A type
        /// not covered here also yields null.
        /// </summary>
        public static object getCPObjectByTypeGuid(string type, string guid, string siteguid, string AdditionalId, string AdditionalId2, IxcCPSite parentSite, bool throwException, string farmId)
        {
            if (!IsHomeFarm(farmId)) return null;
           object cpObject = null;
           xcSecurity.RunWithElevatedPrivileges(() =>
           {
               try
               {
                   if (type == "FARM")
                   {
                       cpObject = SPAccessC.GetCPFarm();
                   }
                   else if (type == "WAP")
                   {
                        SPFarm farm = SPFarm.Local;
                        // The cast throws when the GUID names an object that is not a web
                        // application; the outer catch turns that into a thrown or logged error
                        // and a null result.
                        cpObject = (SPWebApplication)farm.GetObject(new Guid(guid));
                   }
                   else if (type == "SITE")
                   {

                       // A caller-supplied parentSite is used instead of opening the site again.
                       IxcCPSite site = parentSite;
                       if (site == null)
                           site = GetSite(new Guid(guid));
                       cpObject = site;
                   }
                   else if (type == "WEB" || type == "GROUP" || type == "LIST" || type == "LIB" || type == "LISTITEM")
                   {
                       IxcCPSite site = parentSite;
                       if (site == null)
                           site = GetSite(new Guid(siteguid));
                       if (site != null && !String.IsNullOrEmpty(guid))
                       {
                           cpObject = site.GetWeb(new Guid(guid));
                           IxcCPWeb web = cpObject as IxcCPWeb;

                           if (type == "GROUP")
                           {
                               // Int32.Parse throws on a missing or non-numeric AdditionalId, and
                               // the outer catch handles it.
                               int GroupId = Int32.Parse(AdditionalId);
                               IxcCPGroupCollection groups = null;
                               if (!SPAccessC.isClientOM)
                               {
                                   int showNoPermsSetting = galsaRio.Logic.Common.GetShowNoPermsSPGroupsSetting();
                                   // With setting 1 or 2, the group is searched in a list that
                                   // includes groups without permissions. If no group matches,
                                   // groups stays null and cpObject is still the web.
                                   if (showNoPermsSetting == 1 || showNoPermsSetting == 2)
                                   {
                                       List<SPGroup> serverGroups = galsaRio.Logic.Common.GetGroupsIncludingNoPerms(((CPWeb)web).GetWeb());
                                       if (serverGroups != null)
                                       {
                                           SPGroup g = serverGroups.FirstOrDefault(g1 => g1.ID == GroupId);
                                           if (g != null)
                                               cpObject = new CPGroup(g);
                                       }
                                   }
                                   else
                                   {
                                       groups = web.GetGroups();
                                   }
                               }
                               else
                               {
                                   groups = web.GetGroups();
                               }
                               // The web's groups are searched first, then the site collection's
                               // groups; e.g. a group id present only in SiteGroups is found by
                               // the second lookup.
                               if (groups != null)
                               {
                                   cpObject = groups.GetByID(GroupId);
                                   if (cpObject == null)
                                       cpObject = web.SiteGroups.GetByID(GroupId);
                               }
                           }
                           bool hasListGuid = type == "LIST" || type == "LIB" || type == "LISTITEM";
                           if (hasListGuid)
                           {
                               // A missing list guid leaves cpObject as the web; a failed list lookup
                               // is swallowed and also leaves the web.
                               if (AdditionalId != null)
                               {
                                   Guid listId = new Guid(AdditionalId);
                                   try
                                   {
                                       cpObject = web.GetListByID(listId);
                                   }
                                   catch { }
                               }

                               // The list is only used to reach the item; cpObject is cleared first so
                               // a failed item lookup returns null rather than the list.
                               if (type == "LISTITEM" && cpObject != null && AdditionalId2 != null)
                               {
                                   IxcCPList list = cpObject as IxcCPList;
                                   cpObject = null;
                                   try
                                   {
                                       cpObject = list.GetItemById(Int32.Parse(AdditionalId2));
                                   }
                                   catch { }


                               }
                           }


                           // For group and list types the web was only a step toward the result,
                           // so it is disposed here; for WEB it is the result and stays open for
                           // the caller.
                           if (type == "GROUP" | hasListGuid)
                           {
                               web.Dispose();
                           }
                       }
                   }
               }
               catch (Exception e)
               {
                   // With throwException the error is wrapped with a hint to refresh the farm
                   // hierarchy; otherwise it is traced as a warning and null is returned.
                   if (throwException)
                       throw new Exception("If you have recently created or updated a site, you may need to refresh the farm hierarchy." + e.Message, e);
                   else
                       Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Warning, e.ToString(), Belvovan.SPAccessCore.SPAccessC.SPAccessSwitch);
                   cpObject = null;
               }
           }, Belvovan.SPAccessCore.SPAccessC.isClientOM);
            return cpObject;
        }

        public static object getObjectByTypeGuid(string type, string guid, string siteguid, int GroupId, SPSite parentSite, string farmId)
        {
            // The integer group id is converted to the string form that SPAccessC's lookup takes.
            return SPAccessC.getObjectByTypeGuid(type, guid, siteguid, GroupId.ToString(), parentSite, farmId);
        }

        public static string GetSiteCollectionNameAndLock(IxcCPSite spSiteColl, out CPLock locked, out string sLocked, bool blnAddCount)
        {
            // Both out values are first set for CPLock.None, so every path assigns them even when
            // no lock is read.
            locked = CPLock.None;
            sLocked = SPAccessC.GetLockStatus(locked);
            CPSite site = spSiteColl as CPSite;
            // Under the client object model, only the display name is returned and no lock state
            // is read.
            if (SPAccessC.isClientOM)
            {
                return GetDisplayName(spSiteColl, blnAddCount, false);
            }
            else if (site != null)
            {
                return SPAccessC.GetSiteCollectionNameAndLock(site.GetSPSite(), out locked, out sLocked, blnAddCount);
            }
            // A site that is not a server CPSite gives an empty name with the default lock values.
            return "";
        }

        public static string GetDisplayName(object o, bool bAddCount, bool blnDispose)
        {
            // Web applications and the farm get their own name routines; blnDispose is passed only
            // to the general case.
            SPWebApplication wa = o as SPWebApplication;
            if (wa != null)
            {
            return SPAccessC.GetDisplayName(wa, bAddCount);
            }
            else if (o is SPFarm)
                return SPAccessC.GetFarmName();
            else return SPAccessC.GetDisplayName(o, bAddCount, blnDispose);
        }

        //isHomeFarm - SPA
        public static bool IsHomeFarm(Guid farmGuid)
        {
            return SPAccessC.IsHomeFarm(farmGuid);
        }
        public static bool IsHomeFarm(string farmGuid)
        {
            return SPAccessC.IsHomeFarm(farmGuid);
        }


        /// <summary>
        /// Gets the list of the node's parents, nearest first
        /// </summary>
        /// <param name="nd">node whose parents are wanted</param>
        public static List<PTTreeNode> getParentsList(PTTreeNode nd)
        {
            IxcCPSite parentSite = null;
            List<PTTreeNode> nodes = new List<PTTreeNode>();
            if (nd.type == "FARM") return nodes;
            string guid = nd.guid.ToString();
            string groupId = nd.GroupId.ToString();
            // Group and list nodes are stored by their web, so the web GUID becomes the lookup id.
            // For LIST and LIB the node's own guid is passed as AdditionalId, which the lookup
            // reads as the list GUID; groups keep GroupId.
            if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
            {
                guid = nd.WEBGUID.ToString();
                if (nd.type != "GROUP")
                {
                    groupId = nd.guid.ToString();
                }
            }
            // throwException is true, so a failed lookup raises an error instead of returning a
            // short list.
            object cpObject = getCPObjectByTypeGuid(nd.type, guid, nd.SITEGUID.ToString(),
                groupId, null, null, true, nd.FARMGUID.ToString());
            if (cpObject != null)
            {
                PTTreeNode parent = null;
                xcSecurity.RunWithElevatedPrivileges(() =>
                {

                    // A web application's only parent is the farm; parent stays null, so the
                    // recursion stops here.
                    if (nd.type == "WAP")
                        nodes.Add(galsaRio.Logic.SPAccess.getFarmNode());
                    else if (nd.type == "SITE")
                    {
                        // Under the client object model a site's parent is the farm node; on the
                        // server it is the node of the site's web application.
                        using (IxcCPSite site = cpObject as IxcCPSite)
                        {
                            if (SPAccessC.isClientOM)
                            {
                                parent = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetCPNodeFromObject("FARM", SPAccessC.GetFarmId().ToString(), "", null);
                            }
                            else
                            {
                                SPSite spSite = ((CPSite)site).GetSPSite();
                                parent = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetCPNodeFromObject("WAP", spSite.WebApplication.Id.ToString(), "", spSite.WebApplication);
                            }
                        }
                    }
                    else if (nd.type == "WEB")
                    {
                        using (IxcCPWeb web = cpObject as IxcCPWeb)
                        {
                            parentSite = web.ParentSite;
                            // A root web's parent is its site collection node, and the node's own
                            // name is replaced by the root site name form; any other web's parent
                            // is its parent web.
                            if (web.IsRootWeb)
                            {
                                parent = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetCPNodeFromObject("SITE", parentSite.ID.ToString(), "", parentSite);
                                nd.name = galsaRio.Reports.ReportsCommon.GetRootSiteName(nd.name);
                            }
                            else
                                using (IxcCPWeb parentWeb = web.ParentWeb)
                                {
                                    parent = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetCPNodeFromObject("WEB", parentWeb.ID.ToString(), parentSite.ID.ToString(), parentWeb);
                                }
                        }
                    }
                    else if (nd.type == "GROUP" || nd.type == "LIST" || nd.type == "LIB")
                    {
                        IxcCPWeb web = null;
                        if (nd.type == "GROUP")
                            web = (cpObject as IxcCPGroup).ParentWeb;
                        else
                            web = (cpObject as IxcCPList).GetParentWeb();
                        parent = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.GetCPNodeFromObject("WEB", web.ID.ToString(), web.GetSiteId().ToString(), web);
                        web.Dispose();
                    }

                    // Each parent is added before its own parents, so the list runs nearest first;
                    // e.g. a subweb gives parent web, site, web application, farm.
                    if (parent != null)
                    {
                        if (parent.image == null)
                            parent.image = galsaRio.Logic.Common.getImagebyType(parent.type);
                        nodes.Add(parent);
                        nodes.AddRange(getParentsList(parent));
                        // parentSite is set only on the WEB path and is disposed after the
                        // recursion that may still read from it.
                        if (parentSite != null)
                            parentSite.Dispose();
                    }
                }, Belvovan.SPAccessCore.SPAccessC.isClientOM);
            }
            return nodes;
        }



        public static string GetNameByGuid(string type, string guid, string webguid)
        {
            // The literal placeholder "@@Guid@@" yields an empty name. Empty guids, "a", FARM and
            // any type not handled below also return "".
            if (guid == "@@Guid@@")
                return "";
            SPFarm farm = SPFarm.Local;
            string name = "";
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                if (!String.IsNullOrEmpty(guid) && guid != "a" && type != "FARM")
                {

                    if (type == "SERVER")
                    {
                        SPServer server = (SPServer)farm.GetObject(new Guid(guid));
                        name = SPAccessC.GetPersObjName(server);
                    }
                    else if (type == "WAP")
                    {
                        SPWebApplication wa = (SPWebApplication)farm.GetObject(new Guid(guid));
                        name = SPAccessC.GetWAPName(wa);
                    }
                    else if (type == "SITE")
                    {
                        // A site is shown as "Title(url)" with no space, e.g. "HR(/sites/hr)", or
                        // just its server-relative URL when the root web or its title is null.
                        using (IxcCPSite site = GetSite(new Guid(guid)))
                        {
                            name = site.ServerRelativeUrl;
                            if (site.RootWeb != null && site.RootWeb.Title != null)
                            {
                                name = site.RootWeb.Title + "(" + site.ServerRelativeUrl + ")";
                                site.RootWeb.Dispose();
                            }
                        }
                    }
                    else if (type == "WEB")
                    {
                        // For WEB, guid is the site collection id and webguid is the web id; both
                        // objects are disposed after the name is built.
                        using (IxcCPSite site = GetSite(new Guid(guid)))
                        {
                            using (IxcCPWeb web = site.GetWeb(new Guid(webguid)))
                            {
                                name = web.Title + "(" + web.ServerRelativeUrl + ")";
                            }
                        }
                    }
                }
            }, Belvovan.SPAccessCore.SPAccessC.isClientOM);
            return name;
        }

        /// <summary>
        /// Gets a reference to an SPWeb object specified by the specified Web GUID. This is a read-only operation.
        /// </summary>
        /// <param name="siteId">Site collection Id</param>
        /// <param name="WebId">Web Id</param>
        /// <returns>SPWeb</returns>
        public static IxcCPWeb GetWeb(Guid siteId, Guid WebId)
        {
            // The result is a new wrapper the caller owns and should dispose, as the using blocks
            // in this class do.
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetWeb(siteId, WebId);
            }
            else
            {
                return new CPWeb(siteId,WebId);
            }
        }
        
        public static IxcCPWeb GetCurrentWeb()
        {
            return SPAccessC.GetCurrentWeb();
        }

        //Gets IxcCPSite
        public static IxcCPSite GetSite(Guid siteId)
        {
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetSite(siteId);
            }
            else
            {
                return new CPSite(siteId);
            }
        }

        //Gets IxcCPSite
        public static IxcCPSite GetSite(Guid siteId, CPURLZone zone)
        {
            // The client path ignores the zone; only the server path opens the site in the
            // requested zone.
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetSite(siteId);
            }
            else
            {
                return new CPSite(new SPSite(siteId, Belvovan.SPAccessCore.SPAccessC.GetSPUrlZone(zone)));
            }
        }

        //Gets IxcCPSite
        public static IxcCPSite GetSite(Guid siteId, SPUrlZone zone)
        {
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetSite(siteId);
            }
            else
            {
                return new CPSite(new SPSite(siteId, zone));
            }
        }


        //Gets IxcCPSite
        public static IxcCPSite GetCurrentSite()
        {
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetSite(Guid.Empty);
            }
            else
            {
                return new CPSite(Guid.Empty);
            }
        }

        public static IxcCPSite GetSite(SPSiteContainer container)
        {
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetSite(SPACompatible.GetGuid(container));
            }
            else
            {
                // The container's site is used only for its ID; the returned site is a new SPSite
                // opened in the non-discovery working zone.
                CPSite containerSite = new CPSite(container.Site);
                bool isDiscovery = false;
                return new CPSite(new SPSite(containerSite.ID, Belvovan.SPAccessCore.SPAccessC.GetWorkingZone(isDiscovery)));
            }
        }

        public static IxcCPSite GetSite(IxcCPSite site, CPURLZone zone)
        {
            // The input is returned unchanged under the client object model or when it is not a
            // server CPSite; otherwise a new site is opened in the zone, and the caller owns both
            // objects.
            if (SPAccessC.isClientOM)
            {
                return site;
            }
            else
            {
                CPSite serverSite = site as CPSite;
                if (serverSite != null)
                {
                    return new CPSite(new SPSite(serverSite.ID, Belvovan.SPAccessCore.SPAccessC.GetSPUrlZone(zone)));
                }
                return site;
            }
        }

        /// <summary>
        /// Gets current username for current context
        /// </summary>
        /// <returns>username as a string</returns>
        public static string GetUserName()
        {
            return SPAccessC.GetUserName();
        }

        public static Guid GetFarmId()
        {
            return SPAccessC.GetFarmId();
        }

        public static bool IsBadSite(IxcCPWeb spweb)
        {
            // The server path casts to CPWeb, so a web of any other implementation throws
            // InvalidCastException.
            if (SPAccessC.isClientOM) return false;
            return galsaRio.Logic.SPAccess.IsBadSite(((CPWeb)spweb).GetWeb());
        }
    }
}
