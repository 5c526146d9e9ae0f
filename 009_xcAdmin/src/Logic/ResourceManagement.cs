/*
 * Builds Telerik RadRibbonBar markup for each tree node type and caches it per user, and wraps the
 * admin action manager used by the tree pages. PopulateRibbonFiles must run first: it stores a
 * type-to-XML map in the cache, and PopulateRibbonBar only reads that map back under the same key.
 * Actions fills tree controls through TreeNavigation and stores the built XML in page.Properties.
 * It runs scheduled reviews under elevated privileges and builds SOAP clients for the admin
 * service. Its static helpers resolve the top type, guid and farm from the shared selection node
 * or the query string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Belvovan.SPAccessAdmin;
using System.Xml.Serialization;
using System.Xml;
using Belvovan.CommonCore;
using galsaRio.Logic;

namespace xcAdmin.Logic
{
    /// <summary>
    /// Static helpers only; the single link between building and loading a ribbon is the cache
    /// entry, so no instance state is kept.
    /// </summary>
    public class xcRibbon
    {
        /// <summary>
        /// Each Button and MenuItem carries its action id under this attribute rather than a
        /// dedicated one, so any code that reads the id back from a ribbon item must use this same
        /// name.
        /// </summary>
        public const string ACTIONATTRIBUTENAME = "ImageAltText";
        /// <summary>
        /// Returns true only when a map is cached for this entry count and the current user and it
        /// holds the given type; otherwise the ribbon is left untouched and false is returned.
        /// </summary>
        public static bool PopulateRibbonBar(int iRibbonEntries, Telerik.Web.UI.RadRibbonBar TopRibbon, string type)
        {
            bool found = false;
            string user = Belvovan.SPAccessCore.SPAccessC.GetUserName();
            // The key joins prefix, entry count and user name, so a map built with iRibbonEntries
            // 3 for user "x" sits under "typeRibbonFiles3x" and is not found by a call with 4 or
            // by another user.
            Dictionary<string, string> typeRibbons = (Dictionary<string, string>)xcCache.getStoredCacheObject("typeRibbonFiles" + iRibbonEntries.ToString() + user, false);
            if (typeRibbons != null)
            {
                if (typeRibbons.ContainsKey(type))
                {
                    string val = typeRibbons[type];
                    // LoadXml replaces the ribbon's contents with the stored markup. Tabs were
                    // emitted in SortedDictionary key order, where an empty tab name sorts before
                    // any other, so the Home tab is index 0 whenever the type has one.
                    TopRibbon.LoadXml(val);
                    TopRibbon.SelectedTabIndex = 0;
                    found = true;
                }
            }
            return found;
        }
        /// <summary>
        /// Builds one RibbonBar document per type, with one Tab per sorted tab key, then caches the
        /// whole map under the key PopulateRibbonBar reads. When getTypeActions returns null
        /// nothing is stored, so an earlier cache entry for the key stays in place.
        /// </summary>
        public static void PopulateRibbonFiles(int iRibbonEntries, Belvovan.Lib.xcPage page, bool AddContextMenus)
        {
            TreeNavigation tv = new TreeNavigation(page);
            // Shape is type, then tab name in sorted order, then action key, then the action
            // itself.
            Dictionary<string , SortedDictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>> typeActions = tv.getTypeActions();
            Dictionary<string, string> typeRibbons = new Dictionary<string, string>();
            if (typeActions != null)
            {
                foreach (string type in typeActions.Keys)
                {
                    XmlDocument xmlRibbonFile = new XmlDocument();
                    XmlElement root = xmlRibbonFile.CreateElement("RibbonBar");
                    root.SetAttribute("Width", "100%");
                    root.SetAttribute("style", "max-width: 1200px");
                    root.SetAttribute("Skin", "Office2007");
                    xmlRibbonFile.AppendChild(root);
                    SortedDictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>> tabs = typeActions[type];
                    if (tabs != null)
                    {
                        foreach (string tabName in tabs.Keys)
                        {
                            Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction> htActions = tabs[tabName];
                            if (htActions != null)
                            {
                                string Homestring = Belvovan.CommonCore.xcAdminResources.HOME;
                                string name = tabName;
                                // A blank or whitespace-only tab name takes the localized Home
                                // caption. The Home test below compares against that caption, so a
                                // tab whose name already equals it is handled as Home too.
                                if (tabName.Trim() == "")
                                {
                                    name = Homestring;
                                }
                                XmlElement current = xmlRibbonFile.CreateElement("Tab");
                                current.SetAttribute("Text", name);
                                root.AppendChild(current);

                                // Non-USER Home tabs get one group named after the tab, with a
                                // medium button for every action that is not a SEPARATOR and
                                // passes ProcessExclusions, whatever iRibbonEntries is. This tab
                                // stays even when no button was added. USER Home tabs take the
                                // else path and are split by action type.
                                if (name == Homestring && type != "USER")
                                {
                                    XmlElement xmlelementgroup = CreateGroup(xmlRibbonFile, name, current);
                                    foreach (Belvovan.AdminBridge.Logic.Data.PTAction atn in htActions.Values)
                                    {
                                        if (atn.actiontype != "SEPARATOR" && tv.ProcessExclusions(atn, null))
                                        {
                                            CreateButton(tv, xmlRibbonFile, xmlelementgroup, atn, false);
                                        }
                                    }
                                    // Only FARM Home tabs get the context menu toggle, and only
                                    // when the NAVIGATIONMODE setting is not "R".
                                    if (name == Homestring && type == "FARM")
                                    {
                                        if (galsaRio.Logic.CoreCommon.getAppSettings("NAVIGATIONMODE") != "R")
                                        {
                                            Belvovan.AdminBridge.Logic.Data.PTAction contextmenus = null;
                                            // The button offers the opposite of the current state:
                                            // with AddContextMenus true it offers CONTEXTMENUSOFF,
                                            // otherwise CONTEXTMENUSON.
                                            if (AddContextMenus)
                                            {
                                                contextmenus = new Belvovan.AdminBridge.Logic.Data.PTAction(Belvovan.CommonCore.xcAdminResources.CONTEXTMENUSOFF, "CONTEXTMENUSOFF", "", "", "", "ACTION", null);
                                            }
                                            else
                                            {
                                                contextmenus = new Belvovan.AdminBridge.Logic.Data.PTAction(Belvovan.CommonCore.xcAdminResources.CONTEXTMENUSON, "CONTEXTMENUSON", "", "", "", "ACTION", null);
                                            }
                                            CreateButton(tv, xmlRibbonFile, xmlelementgroup, contextmenus, false);
                                        }
                                    }
                                }
                                else
                                {
                                    // Actions are sorted into three lists by actiontype. Any other
                                    // actiontype gets no ribbon item on this tab.
                                    List<Belvovan.AdminBridge.Logic.Data.PTAction> actions = new List<Belvovan.AdminBridge.Logic.Data.PTAction>();
                                    List<Belvovan.AdminBridge.Logic.Data.PTAction> sp = new List<Belvovan.AdminBridge.Logic.Data.PTAction>();
                                    List<Belvovan.AdminBridge.Logic.Data.PTAction> va = new List<Belvovan.AdminBridge.Logic.Data.PTAction>();
                                    foreach (var action in htActions.Values)
                                    {
                                        if (action.actiontype == "ACTION")
                                        {
                                            actions.Add(action);
                                        }
                                        else if (action.actiontype == "SPACTION")
                                        {
                                            sp.Add(action);
                                        }
                                        else if (action.actiontype == "VAACTION")
                                        {
                                            va.Add(action);
                                        }
                                    }
                                    // The non-short-circuit & makes all three groups get built.
                                    // With && a successful Actions group would stop SharePoint and
                                    // Analysis from being built. The tab is removed only when
                                    // every call returns false; for example, empty actions, one
                                    // visible SP action and empty va give true & false & true, so
                                    // the tab stays.
                                    if (!CreateGroupWithContent(iRibbonEntries, tv, xmlRibbonFile, current, actions, "Actions", "Run an action", "~/Images/TelerikToolBarAction.png")
                                    & !CreateGroupWithContent(iRibbonEntries, tv, xmlRibbonFile, current, sp, "SharePoint", "Go to SharePoint", "~/Images/TelerikToolBarSP.png")
                                    & !CreateGroupWithContent(iRibbonEntries, tv, xmlRibbonFile, current, va, "Analysis", "Analyze", "~/Images/TelerikToolBarAnalysis.png"))
                                    {
                                        root.RemoveChild(current);
                                    }
                                }
                            }
                        }
                    }
                    // Keys of typeActions are unique, so Add cannot meet a duplicate type.
                    string ribbonXml = xmlRibbonFile.InnerXml;
                    typeRibbons.Add(type, ribbonXml);
                }
                // The user name is read again at store time and joined exactly as
                // PopulateRibbonBar joins it, so both sides build the same key.
                string user = Belvovan.SPAccessCore.SPAccessC.GetUserName();
                xcCache.StoreCacheObject(typeRibbons, "typeRibbonFiles" + iRibbonEntries.ToString() + user, -1);
            }
        }
        /// <summary>
        /// Returns true when at least one button or menu item was emitted. An empty list returns
        /// false before any group exists, and a group that ends with no items is removed from the
        /// tab again.
        /// </summary>
        private static bool CreateGroupWithContent(int iRibbonEntries, TreeNavigation tv, XmlDocument doc, XmlElement tabel, List<Belvovan.AdminBridge.Logic.Data.PTAction> actionslist, string GroupName, string MenuText, string ImageUrl)
        {
            bool returnVal = false;
            if (actionslist.Count > 0)
            {
                XmlElement xmlelementmenu = null;
                XmlElement xmlelementgroup = CreateGroup(doc, GroupName, tabel);
                // A negative count returns false before any item is emitted.
                if (iRibbonEntries < 0 || iRibbonEntries == int.MinValue)
                {
                    return false;
                }
                // Actions at index below presentedEntries become direct buttons and the rest go into a
                // single drop-down menu. Example: iRibbonEntries 3 gives presentedEntries 2, so items 0
                // and 1 are buttons and item 2 onward are menu items. With iRibbonEntries 0,
                // presentedEntries is -1 and every action lands in the menu.
                int presentedEntries = iRibbonEntries - 1;
                // SharePoint ignores iRibbonEntries for the split, but menu size, caption and
                // image still follow it. Example: iRibbonEntries 0 and three SP actions give
                // buttons for items 0 and 1, and a Large menu with the "Go to SharePoint" caption
                // holding item 2.
                if (GroupName == "SharePoint")
                {
                    presentedEntries = 2; //SP actions always show 2 actions directly
                }
                for (int j = 0; j < actionslist.Count; j++)
                {
                    // An excluded action is skipped but keeps its index. Positions are compared on
                    // list index j, not on the number of buttons emitted, so an excluded action in
                    // the button range uses up a slot.
                    if (tv.ProcessExclusions(actionslist[j], null))
                    {
                        if (j < presentedEntries)
                        {
                            // A SEPARATOR in the button range is skipped without a button, but it
                            // still counts toward presentedEntries.
                            if (actionslist[j].type != "SEPARATOR")
                            {
                                XmlElement xmlelementaction = CreateButton(tv, doc, xmlelementgroup, actionslist[j], false);
                                returnVal = true;
                            }
                        }
                        else
                        {
                            // The menu is created once, on the first overflow item. With
                            // iRibbonEntries 0 it stands in for the whole group: Large, with the
                            // group's own caption and image. Otherwise it is a Medium "More..."
                            // menu whose image comes from the first list entry's actiontype, which
                            // all entries share because the caller split the lists by actiontype.
                            if (xmlelementmenu == null)
                            {
                                xmlelementmenu = doc.CreateElement("Menu");
                                xmlelementmenu.SetAttribute("Size", iRibbonEntries == 0 ? "Large" : "Medium");
                                xmlelementmenu.SetAttribute("Text", iRibbonEntries == 0 ? MenuText : "More...");
                                xmlelementmenu.SetAttribute("ImageUrl", iRibbonEntries == 0 ? ImageUrl : "~/" + tv.getImagebyType(actionslist[0].actiontype));
                                xmlelementgroup.AppendChild(xmlelementmenu);
                            }
                            XmlElement xmlelementaction = CreateMenuItem(tv, doc, xmlelementmenu, actionslist[j]);
                            returnVal = true;
                        }
                    }
                }
                if (!returnVal)
                {
                    // Dropping the empty group keeps bare groups out of the tab, and the false
                    // result lets the caller drop a tab left with no groups.
                    tabel.RemoveChild(xmlelementgroup);
                }
            }
            return returnVal;
        }
        /// <summary>
        /// isLarge picks Large or Medium, and every caller here passes false. Ids containing "SRCH"
        /// get FIND.gif, taken from the layouts path when the PureSP setting is true and from
        /// "~/images/" otherwise. All other actions use the image for their actiontype under "~/".
        /// </summary>
        private static XmlElement CreateButton(TreeNavigation tv, XmlDocument doc, XmlElement group, Belvovan.AdminBridge.Logic.Data.PTAction act, bool isLarge)
        {
            XmlElement element = doc.CreateElement("Button");
            element.SetAttribute("Size", isLarge ? "Large" : "Medium");
            element.SetAttribute("Text", act.name);
            string url = "";
            if (!string.IsNullOrEmpty(act.id) && act.id.IndexOf("SRCH") >= 0)
            {
                string loc= galsaRio.Logic.SNames.IsTrue("PureSP") ? galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "images/" : "~/images/";
                url = string.Format("{0}{1}", loc, "FIND.gif");
            }
            else
            {
                url = "~/" + tv.getImagebyType(act.actiontype);
            }
            element.SetAttribute("ImageUrl", url);
            element.SetAttribute(ACTIONATTRIBUTENAME, act.id);
            group.AppendChild(element);
            return element;
        }
        /// <summary>
        /// Carries the same Text, image and id attributes as a button but has no Size. The "SRCH"
        /// case is not applied, so a search action placed in a menu shows its type image.
        /// </summary>
        private static XmlElement CreateMenuItem(TreeNavigation tv, XmlDocument doc, XmlElement group, Belvovan.AdminBridge.Logic.Data.PTAction act)
        {
            XmlElement element = doc.CreateElement("MenuItem");
            element.SetAttribute("Text", act.name);
            string url = "~/" + tv.getImagebyType(act.actiontype);
            element.SetAttribute("ImageUrl", url);
            element.SetAttribute(ACTIONATTRIBUTENAME, act.id);
            group.AppendChild(element);
            return element;
        }
        /// <summary>
        /// The group is appended to the tab at once, so callers that end up with no content must
        /// remove it themselves.
        /// </summary>
        private static XmlElement CreateGroup(XmlDocument doc, string text, XmlElement tabel)
        {
            XmlElement element = doc.CreateElement("Group");
            element.SetAttribute("Text", text);
            tabel.AppendChild(element);
            return element;
        }
    }
     
    /// <summary>
    /// Only the page-and-TreeNavigation constructor sets page and treenav, which Discovery,
    /// GetSiteTree and the one-argument Discovery need. The other two constructors only initialize
    /// the base with an HttpContext.
    /// </summary>
    public class Actions : Belvovan.AdminBridge.Logic.Operations.ActionManagerA
    {
        private Belvovan.Lib.xcPage page;
        TreeNavigation treenav;
        /// <summary>
        /// HostedUser and HostedPassword are read only by the forms branch of CallDiscovery, so
        /// they must be set before that call.
        /// </summary>
        public string HostedUser;
        public string HostedPassword;

        public Actions(Belvovan.Lib.xcPage apage, TreeNavigation atreenav)
        {
            page = apage;
            treenav = atreenav;
            base.Initialize(page.getContext());
        }
        public Actions(System.Web.HttpContext aContext)
        {
            base.Initialize(aContext);
        }
        public Actions()
            : base()
        {
            base.Initialize(System.Web.HttpContext.Current);
        }
        public void Discovery(bool isFull, string farmGuid)
        {
            // Uses the tree control named by treenav, no user filter, and the "FarmTree" property
            // name.
            Discovery(isFull, treenav.sMenuControlId, "", "FarmTree", farmGuid);
        }
        /// <summary>
        /// The built documents are stored in page.Properties under sTreeName before the tree
        /// control found by sMenuId is filled from them, so later code on the page can read the
        /// same XML by that name.
        /// </summary>
        public void Discovery(bool isFull, string sMenuId, string sUser, string sTreeName, string farmGuid)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Actions.Discovery-start", TreeNavigation.NavigationTimingSwitch);
            Belvovan.Lib.xcTreeView tree = (Belvovan.Lib.xcTreeView)page.FindControl(sMenuId);
            System.Collections.Generic.List<XmlDocument> xmldoc = treenav.BuildXmlTree(isFull, sUser, farmGuid, false);
            page.Properties[sTreeName] = xmldoc;
            treenav.populateTreeFromXML(tree, xmldoc, false, false);
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Actions.Discovery-end", TreeNavigation.NavigationTimingSwitch);
        }
        /// <summary>
        /// Mode is set to "CHILD" before the site document is built. The document replaces whatever
        /// Discovery stored under "FarmTree", and populateTreeFromXML is then given that property
        /// name, so the store must come first.
        /// </summary>
        public void GetSiteTree(string sURL, string SITEGUID)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Actions.GetSiteTree-start", TreeNavigation.NavigationTimingSwitch);
            Belvovan.Lib.xcTreeView tree = (Belvovan.Lib.xcTreeView)page.FindControl(treenav.sMenuControlId);
            treenav.Mode = "CHILD";
            
            System.Xml.XmlDocument xmlSiteDocSel = treenav.BuildXmlTree("SITE", SITEGUID, "", sURL, "", false, GetFarm(page), false);
            page.Properties["FarmTree"] = xmlSiteDocSel;
            treenav.populateTreeFromXML(tree, "FarmTree", true, true, false);
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Actions.GetSiteTree-end", TreeNavigation.NavigationTimingSwitch);
            return;
        }
        /// <summary>
        /// Both schedule entry points run their review inside RunWithElevatedPrivileges rather than
        /// under the caller's identity.
        /// </summary>
        public void ProcessSchedule()
        {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ReviewSchedule();
            });
        }
        public void ProcessAnomalousActivityDetection()
        {
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                xcSchedule.ReviewAAD();
            });
        }
        /// <summary>
        /// Starts the backup as an async SOAP call. A timeout of -1 leaves the client's default,
        /// and with no explicit login the default credentials are used.
        /// </summary>
        public void CallBackupPermission(string taskId, string userName, string requestURL)
        {
            InitializeAdminService(requestURL, -1).BackupPermissionAsync(taskId, userName);
        }
        /// <summary>
        /// When the client object model and forms mode are both active, the forms variant is called
        /// with HostedUser and HostedPassword. Otherwise the plain full discovery is called.
        /// </summary>
        [Obsolete]
        public void CallDiscovery(string taskId, string requestURL)
        {            
            if (Belvovan.SPAccessCore.SPAccessC.isClientOM && Belvovan.AdminBridge.Logic.Bridge.DetailsA.isForms())
            {
                InitializeAdminService(requestURL, -1).FullDiscoveryFormsAsync(taskId,HostedUser,HostedPassword);
            }
            else
            {
                InitializeAdminService(requestURL, -1).FullDiscoveryAsync(taskId);
            }
        }
        /// <summary>
        /// Order of precedence: the shared selection node stored under CommonScope, then the
        /// TopType query value, then "FARM".
        /// </summary>
        public static string GetRootType(Belvovan.Lib.xcPage page)
        {
            if (page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope] != null)
            {
                return ((galsaRio.Logic.PTTreeNode)page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope]).type;
            }

            if (string.IsNullOrEmpty(page.Request.QueryString["TopType"]))
            {
                return "FARM";
            }
            else
            {
                return page.Request.QueryString["TopType"];
            }
        }
        /// <summary>
        /// Same precedence as GetRootType, falling back to "a", which EnsureGuid treats as missing.
        /// </summary>
        public static string GetGuid(Belvovan.Lib.xcPage page)
        {
            if (page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope] != null)
            {
                return ((galsaRio.Logic.PTTreeNode)page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope]).guid.ToString();
            }
            if (string.IsNullOrEmpty(page.Request.QueryString["TopGuid"]))
            {
                return "a";
            }
            else
            {
                return page.Request.QueryString["TopGuid"];
            }
        }
        /// <summary>
        /// Prefers the selection node's FARMGUID. Otherwise, when TopGuid is missing or Guid.Empty,
        /// the local farm's id is used if a farm is found. In every other case TopGuid itself is
        /// returned as the farm id, which can be null.
        /// </summary>
        public static string GetFarm(Belvovan.Lib.xcPage page)
        {
            string gtTopGuid = page.Request.QueryString["TopGuid"];
            if (page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope] != null)
            {
                return ((galsaRio.Logic.PTTreeNode)page.Properties[cpPresenter.Presenter.SelectionCtrlr.CommonScope]).FARMGUID.ToString();
            }
            if (string.IsNullOrEmpty(gtTopGuid) || Guid.Empty.Equals(new Guid(gtTopGuid)))
            {
                Belvovan.SPObjects.IxcCPFarm farm = Belvovan.SPAccessAdmin.SPAccessA.GetFarm();
                if (farm != null)
                {
                    return farm.Id.ToString();
                }
            }
            return gtTopGuid;

        }

        /// <summary>
        /// Returns an empty string rather than null when SiteGuid is absent.
        /// </summary>
        public static string GetSiteGuid(Belvovan.Lib.xcPage page)
        {
            if (string.IsNullOrEmpty(page.Request.QueryString["SiteGuid"]))
            {
                return "";
            }
            else
            {
                return page.Request.QueryString["SiteGuid"];
            }
        }

        /// <summary>
        /// Only for FARM is the "a" placeholder or an empty value swapped for the local farm id.
        /// Other types, or no farm found, return TopGuid unchanged.
        /// </summary>
        public static string EnsureGuid(string TopType, string TopGuid)
        {
            if (TopType == "FARM")
            {
                if (TopGuid == "a" || string.IsNullOrEmpty(TopGuid))
                {
                    Belvovan.SPObjects.IxcCPFarm farm = Belvovan.SPAccessAdmin.SPAccessA.GetFarm();
                    if (farm != null)
                    {
                        TopGuid = farm.Id.ToString();
                    }
                }
            }
            return TopGuid;
        }

        /// <summary>
        /// Position matters to callers: index 0 is the type, 1 the guid, 2 the farm.
        /// </summary>
        public static string[] GetTopTypeAndTopGuid(Belvovan.Lib.xcPage page)
        {
            string[] result = new string[3];
            result[0] = GetRootType(page);
            result[1] = GetGuid(page);
            result[2] = GetFarm(page);
            return result;
        }
        public static string GetUsers(Belvovan.SPObjects.IxcPeopleEditor pplEd)
        {
            return pplEd.GetUsers(true);
        }

        /// <summary>
        /// No URL, timeout -1 so the client default stays, and no explicit credentials.
        /// </summary>
        public static xcAdmin.xcAdminService.xcActionSvc InitializeAdminService()
        {
            return InitializeAdminService("", -1, "", "", "");
        }
        public static xcAdmin.xcAdminService.xcActionSvc InitializeAdminService(string strRequestURL, int timeout)
        {
            return InitializeAdminService(strRequestURL, timeout, "", "", "");
        }
        /// <summary>
        /// Each call builds a new client with the header key from rAction and the URL resolved for
        /// xcActionSvc.asmx. Timeout is set only when positive, so 0 or -1 keep the default. A
        /// NetworkCredential is used only when domain, login and password are all non-empty;
        /// otherwise DefaultCredentials is assigned inside an elevated block.
        /// </summary>
        public static xcAdmin.xcAdminService.xcActionSvc InitializeAdminService(string strRequestURL, int timeout, string domain, string loginName, string password)
        {
            xcAdmin.xcAdminService.xcSoapHeader header = new xcAdmin.xcAdminService.xcSoapHeader();
            header.xcHdrKy = xcStandardLib.xcActionStd.rAction();

            xcAdmin.xcAdminService.xcActionSvc svc = new xcAdmin.xcAdminService.xcActionSvc();
            svc.xcSoapHeaderValue = header;
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InitializeAdminService:About to get URL", TreeNavigation.NavigationTimingSwitch);

            svc.Url = GetAdminServiceURL(strRequestURL);

            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InitializeAdminService:URL-" + svc.Url, TreeNavigation.NavigationTimingSwitch);
            if (timeout > 0)
            {
                svc.Timeout = timeout;
            }

            if (!string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(loginName) && !string.IsNullOrEmpty(password))
            {
                svc.Credentials = new System.Net.NetworkCredential(loginName, password, domain);
            }
            else
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    svc.Credentials = System.Net.CredentialCache.DefaultCredentials;
                });
            }

            return svc;
        }
        public static string GetAdminServiceURL(string RequestURL)
        {
            return xcAdmin.Services.ServicesCommon.GetServiceURL(RequestURL, "xcActionSvc.asmx");
        }

        /// <summary>
        /// The timeout 3600000 ms is one hour, and trailing slashes are trimmed from destUrl.
        /// Explicit credentials are used only when all three are given. The list holds at most one
        /// entry, the non-empty text returned by ValidateTempLocation, so an empty list means no
        /// location was reported.
        /// </summary>
        public static List<string > CheckCrossFarmTempAccess(string destUserAcnt, string tempLoc, string destUrl, string dmn, string usr, string psswrd)
        {
            // Impersonating IntPtr.Zero reverts to the process identity for the remote check. The
            // context is disposed at the end to restore the caller's identity, also when the
            // service call throws.
            System.Security.Principal.WindowsImpersonationContext severImpContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero);
            xcAdmin.xcAdminService.xcActionSvc service;
            List<string> inaccessibleTempLocations = new List<string>();
            try
            {
                if (!string.IsNullOrEmpty(dmn) && !string.IsNullOrEmpty(usr) && !string.IsNullOrEmpty(psswrd))
                {
                    service = xcAdmin.Logic.Actions.InitializeAdminService(destUrl.TrimEnd(new char[] { '/' }), 3600000, dmn, usr, psswrd);
                }
                else
                {
                    service = xcAdmin.Logic.Actions.InitializeAdminService(destUrl.TrimEnd(new char[] { '/' }), 3600000);
                }
                string comp=    service.ValidateTempLocation(destUserAcnt, tempLoc);
                    if (!string.IsNullOrEmpty(comp))
                        inaccessibleTempLocations.Add(comp);

            }
            finally
            {
                // Impersonate can yield null, so the dispose is guarded.
                if (severImpContext != null)
                    severImpContext.Dispose();
            }
        
            return inaccessibleTempLocations;
        }
    }

    /// <summary>
    /// Carries a single isGood flag; nothing shown here sets or reads it.
    /// </summary>
    public class scheduleEventArgs : EventArgs
    {
        public bool isGood;
    }
}
