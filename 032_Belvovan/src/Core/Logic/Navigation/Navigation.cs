using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using Belvovan.CommonCore;
using System.Web.Hosting;
using System.Security.Principal;
using Belvovan.CPCommon;
using System.Diagnostics;
using Belvovan.Datalayer;
using Belvovan.Lib;
using galsaRio.Logic;
using galsaRio.Reports;
using System.Linq;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic;
using Belvovan.AdminBridge.Logic.Data;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using Belvovan.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.SPObjects;
using xcStandardLib;
using quaveRex.Logic.CommonProcessing;
using Bridge = Belvovan.AdminBridge.Logic.Bridge;

namespace Belvovan.Core.Logic.Navigation
{
    /// <summary>
    /// Implements INavigation so that EnvSpecificNav can be either this instance or a
    /// client-object-model implementation built around it, and every recursive step dispatches
    /// through that field. One instance holds per-request state (Mode, patterns, hshGroups, oUser,
    /// BA lists), so an instance should serve one request. Dispose only sets a flag, because the
    /// class keeps no unmanaged resources of its own.
    /// </summary>
    public class Navigation : INavigation, IDisposable
    {
        public bool IsReport { get; set; }
        public bool FromSearch { get; set; }
        public string SessionId { get; set; }
        public string ApplicationPath { get; set; }
        public string Account { get; set; }
        public bool PostponeSecuritytrim
        {
            get
            {
                // Read from app settings on every access rather than cached. ToLower makes the
                // test case-insensitive, so "True" and "TRUE" also switch on postponed trimming.
                // When it is on and the user is not a business administrator, site collections are
                // listed without per-site checks, and PopulateSiteNode later decides access
                // through ApplyPostponedSecurity.
                return LibCommon.getAppSettings("PostponeSecurityTrim").ToLower() == "true";
            }
        }
        public string Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // Setting any mode other than NAVIGATION or CHILD resets CPZone to the default
                // zone. Code that needs a specific zone must therefore assign Mode first and
                // CPZone afterwards, as Initialize does. Reversing that order silently loses the
                // zone.
                mode = value;
                if (mode != "NAVIGATION" && mode != "CHILD")
                {
                    CPZone = SPUrlZone.Default;
                }
            }
        }
        public bool isSearch
        {
            get
            {
                // Search mode is implied by any non-empty name, URL or group pattern.
                // InitializeTreeBuilding sets these fields, so the value is only meaningful after
                // that call. Many branches below cap output at NavigationLimit or skip trimming
                // when this is true.
                return (!string.IsNullOrEmpty(sNameP)) || (!string.IsNullOrEmpty(sURLP)) || (!string.IsNullOrEmpty(sGroupP));
            }
        }
        /// <summary>
        /// Backing field for Mode. PopulateLists, CreateListNodes and ShouldWeCheckSubRights read
        /// it directly, which bypasses the setter's zone reset but returns the same value.
        /// </summary>
        string mode = "NAVIGATION";

        /// <summary>
        /// Zone used to build central administration URLs and passed, converted, to action
        /// exclusion checks. The Mode setter can overwrite it with the default zone.
        /// </summary>
        public SPUrlZone CPZone;
        public bool allowListsAndSites;
        public bool allowMixedTypes = true;
        public int iMenuItemId = -1;
        public string sPrototype = "";
        public string sMenuDescription = "";
        /// <summary>
        /// Group membership of the user whose tree is being built, as returned by
        /// Common.getUsersGroups. PopulateUsers passes it to isItMe so that a match through a group
        /// counts as the user's own access. BuildXmlTreeInt clears it after the farm-level nodes
        /// are built.
        /// </summary>
        Dictionary<string, bool> hshGroups = new Dictionary<string, bool>();
        public string sCurrentUser;
        public bool isUserSCAdmin;
        public CPUserValues oUser;
        public int ExpandDepth;
        public bool AddCount;
        /// <summary>
        /// Set by PopulateTypes and PopulateSiteAdminTypes from GetStamp. PopulateOneAction and
        /// ProcessExclusions call its isML on each action URL, and PopulateOneType reads its
        /// Features. PopulateOneAction has no null guard, so menus must not be loaded before va is
        /// set.
        /// </summary>
        BelvovanValue va = null;
        /// <summary>
        /// Name and URL search patterns, stored lowercased by InitializeTreeBuilding so that
        /// substring tests against lowercased titles and URLs are case-insensitive.
        /// </summary>
        string sNameP = "", sURLP = "";
        public string sGroupP = "";
        /// <summary>
        /// When this list has entries, EvaluateRights keeps a web only if at least one listed
        /// account has ViewPages on it. SetSearchUsers replaces a null list with an empty one,
        /// which turns the filter off.
        /// </summary>
        public List<string> sSearchUsers = new List<string>();
        /// <summary>
        /// The node a PopulateNode or CheckPermissionsToRun call was asked to expand.
        /// EvaluateRights compares elements against it by reference, so that business
        /// administrators without the SHOWALLBASITES setting only expand the requested node and not
        /// its descendants.
        /// </summary>
        public XmlNode NodeToPopulate;
        public string SiteGuid = "";
        public bool chooseitems = false;
        public string CPURL = "";
        public bool AddContextMenus = true;
        /// <summary>
        /// Site collection ids a business administrator may see. The list is filled once by
        /// getBASiteCollections, which also refills BAAccessibleWAP with the web applications those
        /// sites belong to.
        /// </summary>
        internal List<Guid> BAAccessibleSC = new List<Guid>();
        /// <summary>
        /// Web application ids derived from the business administrator's site collections. It is
        /// cleared and rebuilt inside getBASiteCollections, so it is only valid after that call has
        /// run.
        /// </summary>
        internal List<Guid> BAAccessibleWAP = new List<Guid>();
        /// <summary>
        /// Dispatch target for every overridable step. It is this instance under the server object
        /// model and a client implementation under the client object model, so recursive population
        /// must always go through it rather than through this.
        /// </summary>
        INavigation EnvSpecificNav = null;
        /// <summary>
        /// A remote farm is listed in UpdateFarmCache only when the properties contract it returns
        /// reports exactly this value.
        /// </summary>
        public const int MultiFarmVersion = 4;
        public static TraceSwitch NavigationTimingSwitch = new TraceSwitch("NavigationTiming", "Navigation Timing switch");


        public Navigation(string applicationPath, string account)
        {
            // Begin and end traces wrap construction, so the timing switch shows how long user and
            // zone lookup take.
            CPCommon.LoggingUtil.WriteMethodBeginTrace("Navigation", "ctor", NavigationTimingSwitch);

            // ApplicationPath is the root under which GetFilePath looks for App_Data menu files.
            ApplicationPath = applicationPath;
            Account = account;
            // SetCurrentUser must run before CreateEnvSpecificProvider, because the client
            // provider is built from this instance and may read the user, zone and URL it sets.
            SetCurrentUser();
            CreateEnvSpecificProvider();

            CPCommon.LoggingUtil.WriteMethodEndTrace("Navigation", "ctor", NavigationTimingSwitch);
        }

        public Navigation(string account, galsaRio.Logic.CPURLZone zone, galsaRio.Logic.CPUserValues userObject, string url)
        {
            // This constructor takes the user values from the caller and does not call
            // SetCurrentUser. The application path depends on hosting: the site root normally, and
            // the product's layouts folder under pure SharePoint.
            if (!CoreCommon.isPureSP)
            {
                ApplicationPath = HostingEnvironment.MapPath("~");
            }
            else
            {
                ApplicationPath = HostingEnvironment.MapPath("~/" + CoreCommon.LayoutsBelvovan());
            }
            Account = account;
            sCurrentUser = Account;
            // The zone is converted between the two enum types by name. A value whose name is
            // missing from SPUrlZone makes Enum.Parse throw an ArgumentException.
            CPZone = (SPUrlZone) Enum.Parse(typeof(SPUrlZone), zone.ToString());
            oUser = userObject;
            CPURL = url;
            CreateEnvSpecificProvider();
        }


        /// <summary>
        /// Copies the request contract onto the instance before BuildXmlTreeInt builds anything.
        /// Mode is assigned before CPZone so that the Mode setter's reset cannot overwrite the zone
        /// chosen from IsFullDiscovery. The method ends by loading the menus into the cache unless
        /// they are already there.
        /// </summary>
        void Initialize(NavigationDataContract contract)
        {
            IsReport = contract.IsReport;
            FromSearch = contract.FromSearch;
            SessionId = contract.SessionId;
            Mode = contract.Mode;
            AddCount = contract.AddCount;
            Account = contract.Account;
            sCurrentUser = contract.Account;
            CPZone = Common.getWorkingZone(contract.IsFullDiscovery);
            // force is false, so the menus are rebuilt only when the shared marker or this user's
            // per-culture menu cache is missing.
            PopulateTypes(false);
        }

        /// <summary>
        /// Sets the user name, working zone, configuration URL and user values from Account. CPURL
        /// is later used as the prefix for list image URLs in CreateListNodes.
        /// </summary>
        public void SetCurrentUser()
        {
            sCurrentUser = Account;
            CPZone = SPAccessC.GetWorkingZone(false);
            if (SPAccessC.isClientOM)
            {
                // Under the client object model the configuration URL comes from the
                // HOSTEDCONFIGURL app setting instead of a SharePoint lookup.
                CPURL = CoreCommon.getAppSettings("HOSTEDCONFIGURL");
            }
            else
            {
                try
                {
                    CPURL = SPAccessC.GetCPConfigurationRootSite().Site.Url;
                }
                catch
                {
                    // If the configuration root site cannot be resolved, the scheme, host and port
                    // of the current HTTP request plus a trailing slash are used. This fallback
                    // needs HttpContext.Current, so it cannot work outside a web request.
                    CPURL = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
                }
            }
            // The second argument to GetCPUserValues is true here, while PopulateTypes uses the
            // one-argument overload or SetCPUserValues.
            oUser = RelaxedS.GetCPUserValues(sCurrentUser, true);
        }


        /// <summary>
        /// Chooses the implementation behind EnvSpecificNav. The client version receives this
        /// instance, so it shares the same Mode, patterns and user state.
        /// </summary>
        public void CreateEnvSpecificProvider()
        {
            if (SPAccessC.isClientOM)
            {
                EnvSpecificNav = SPACompatible.GetNavigationClient(this);
            }
            else
            {
                EnvSpecificNav = this;
            }

        }

        #region Entry code from navigationservice

        public string BuildXmlTree(NavigationDataContract contract)
        {
            // The public entry point always goes through EnvSpecificNav, so the client
            // implementation can substitute its own BuildXmlTreeInt.
            return EnvSpecificNav.BuildXmlTreeInt(contract);
        }

        /// <summary>
        /// Builds the complete farm-level tree for the navigation service and returns it as an XML
        /// string. It builds the farm node and its web applications first, then under elevation
        /// adds each server with its online services, a shared services folder for SPV12 and a
        /// service applications folder for SPV14 or later. Picker mode returns only the web
        /// application tree. Any failure is logged and rethrown wrapped, with the original
        /// exception kept as the inner exception.
        /// </summary>
        public string BuildXmlTreeInt(NavigationDataContract contract)
        {
            try
            {
                LoggingUtil.WriteMethodBeginTrace("BuildXmlTreeInt", string.Empty, NavigationTimingSwitch);
                //initialize the navigation
                Initialize(contract);
                // A non-empty contract user means the tree is built for that user's permissions
                // and is rooted at a USER node rather than the farm.
                bool isUserTree = !string.IsNullOrEmpty(contract.User);

                SPFarm mySPFarm = SPAccessC.GetFarm();

                // Empty patterns mean no search; topType FARM with TopGuid "a" takes the farm
                // branch, which never parses TopGuid. blnTopNodeOnly is false, so web applications
                // are included.
                XmlDocument xmldoc = BuildXmlTree(!contract.IsPickerMode, "FARM", "a", "", "", "", false, contract.User, false);

                if (xmldoc == null)
                    return "";

                // An empty document, or picker mode, gets none of the server and service nodes
                // below.
                if (xmldoc.ChildNodes.Count == 0 || contract.IsPickerMode)
                    return xmldoc.OuterXml;
                
                XmlNode TopNode = xmldoc.ChildNodes[0];

                // The top node's id becomes the parent id for servers and folders. createXMLNode
                // always produces -1 for ids, so in practice every parent id here is -1.
                PTTreeNode nd = getNodeInfo(TopNode);
                int iTopNodeId = nd.iNodeId;

                SPGlobalAdmin spg = new SPGlobalAdmin();
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    List<string> ssps = null;
                    // Shared service provider ids are only collected on SPV12 and only for the
                    // farm tree, never for a user tree.
                    if (!isUserTree && VersionCompatible.VersionNumber == SPVersion.SPV12)
                    {
                        ssps = SPAccess.getSSPIDs(spg);
                    }
                    // Servers are listed only outside action modes and never for business
                    // administrators.
                    if (!isActionMode() && !oUser.isUserBusinessAdministrator)
                    {
                        foreach (SPServer spserv in mySPFarm.Servers)
                        {
                            string sName = spserv.DisplayName;
                            bool isEnabled = SPAccess.isServerEnabled(spserv);
                            if (!isEnabled)
                            {
                                // A server that is not enabled keeps its node, but the node is
                                // created disabled and its name gets the NoConfiguration resource
                                // text appended.
                                sName = sName + "(" + xcAdminResources.NoConfiguration + ")";
                            }
                            int iNav = -1;
                            XmlNode spNode = createXMLNode(xmldoc, !isEnabled, sName, spserv.Address, "SERVER", spserv.Id, iTopNodeId, "", null, ref iNav);
                            TopNode.AppendChild(spNode);

                            if (isEnabled)
                            {
                                int iServicesNodeId = -1;
                                XmlNode svcsXmlNode = null;
                                // The Services folder exists only for farm administrators in a
                                // non-user tree. Service nodes are added under the same condition,
                                // which is why svcsXmlNode is never null when it is used at the
                                // AppendChild below.
                                if (!isUserTree && oUser.isUserFarmAdministrator)
                                {
                                    svcsXmlNode = createXMLNode(xmldoc, false, xcAdminResources.Services, "@services", "FOLDER", Guid.Empty, iNav, "", null, ref iServicesNodeId);
                                    spNode.AppendChild(svcsXmlNode);
                                }

                                foreach (SPServiceInstance spService in spserv.ServiceInstances)
                                {
                                    try
                                    {
                                        XmlNode svcXmlNode = null;
                                        // ServiceDisplayable returns an index into
                                        // SPAccess.URLServices, or a negative value for services
                                        // that are not shown. Only online services with a
                                        // non-negative index get a node.
                                        int iServiceSelected = SPAccess.ServiceDisplayable(spService);
                                        if (spService.Status == SPObjectStatus.Online && iServiceSelected >= 0)
                                        {
                                            string sUrl = "@";
                                            sUrl = SPAccess.URLServices[iServiceSelected];
                                            // The server id placeholder in the service URL
                                            // template is replaced with the URL-encoded server
                                            // guid, so each service link points at its own server.
                                            if (sUrl.IndexOf("@@ServerId@@") >= 0)
                                            {
                                                sUrl = sUrl.Replace("@@ServerId@@", HttpUtility.UrlEncode(spserv.Id.ToString()));
                                            }
                                            if (!isUserTree && oUser.isUserFarmAdministrator)
                                            {
                                                svcXmlNode = createXMLNode(xmldoc, false, spService.TypeName, sUrl, "SERVICE", spService.Id, iServicesNodeId, "", null, ref iNav);
                                                svcsXmlNode.AppendChild(svcXmlNode);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one service instance is only logged as a
                                        // warning, and enumeration continues with the next
                                        // service.
                                        LoggingUtil.WriteTrace(TraceLevel.Warning, "BuildXmlTreeInt: Error while enumerating the Service Instance:" + ex.ToString(),
                                            CoreCommon.NavigationSwitch);
                                    }
                                }
                            }
                        }
                    }
                    // Clears the group memberships collected for the web-application part of the
                    // tree, so they do not carry into the folders built next or into later calls
                    // on this instance.
                    hshGroups = new Dictionary<string, bool>(); //clearout
                    // The shared services folder needs at least one provider id, a farm tree and a
                    // non-action mode.
                    if (ssps != null && !isUserTree && !isActionMode() && ssps.Count > 0)
                    {

                        int iNav = -1;
                        string caURL = "@";
                        // Only farm administrators get a working central administration link on
                        // the folder; everyone else gets "@".
                        if (oUser.isUserFarmAdministrator)
                        {
                            caURL = SPAccess.getCentralAdminURL(CPZone) + "_admin/managessp.aspx";
                        }
                        XmlNode sspsXmlNode = createXMLNode(xmldoc, false, xcAdminResources.SSPS, caURL, "FOLDER", Guid.Empty, iTopNodeId, "", null, ref iNav);
                        bool found = false;
                        foreach (string sProxyId in ssps)
                        {
                            int iSspNodeId = -1;
                            Guid proxyId = new Guid(sProxyId);
                            SPPersistedObject spProxy = mySPFarm.GetObject(proxyId);
                            string sUrl = SPAccess.getSSPAdminAppURL(sProxyId, spg, sCurrentUser);
                            // An empty admin URL means the provider has no admin application, so
                            // no child node is created for it.
                            if (sUrl != "")
                            {
                                XmlNode sspXmlNode = createXMLNode(xmldoc, false, spProxy.Name, sUrl + "ssp/admin/", "SSP", proxyId, iNav, "", null, ref iSspNodeId);
                                sspsXmlNode.AppendChild(sspXmlNode);
                                found = true;
                            }
                            // This runs inside the loop, but appending a node that already has
                            // this parent moves it instead of copying it, so the folder appears
                            // only once. It is attached when the user is a farm administrator, or
                            // as soon as at least one provider node was found.
                            if (oUser.isUserFarmAdministrator || found)
                                TopNode.AppendChild(sspsXmlNode);
                        }
                    }
                    // Service applications are listed from SPV14 on, for everyone except business
                    // administrators. A folder is created only if the farm reports at least one.
                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !oUser.isUserBusinessAdministrator)
                    {
                        Dictionary<string, string> serviceApps = VersionCompatible.GetServiceApplicationNodes(mySPFarm);
                        if (serviceApps.Count > 0)
                        {
                            int iNav = -1;
                            string serviceAppsUrl = "@";
                            string caURL = SPAccess.getCentralAdminURL(CPZone);
                            if (oUser.isUserFarmAdministrator)
                            {
                                serviceAppsUrl = caURL + "_admin/ServiceApplications.aspx";
                            }
                            XmlNode serviceAppsXmlNode = createXMLNode(xmldoc, false, xcAdminResources.ServiceApplications, serviceAppsUrl, "FOLDER", Guid.Empty, iTopNodeId, "", null, ref iNav);
                            foreach (string key in serviceApps.Keys)
                            {
                                int iServiceAppNodeId = -1;
                                // Farm administrators get the central administration URL joined
                                // with the relative path stored for the application, unless that
                                // stored value is "@", which is kept as it is. Everyone else gets
                                // "@". For example, a stored value of "_admin/x.aspx" becomes
                                // caURL followed by "_admin/x.aspx".
                                string displayUrl = oUser.isUserFarmAdministrator ? (serviceApps[key] == "@" ? "@" : caURL + serviceApps[key]) : "@";
                                XmlNode serviceAppXmlNode = createXMLNode(xmldoc, false, key, displayUrl, "SSP", Guid.Empty, iNav, "", null, ref iServiceAppNodeId);
                                serviceAppsXmlNode.AppendChild(serviceAppXmlNode);
                            }
                            TopNode.AppendChild(serviceAppsXmlNode);
                        }
                    }
                }, SPAccessC.isClientOM);
                LoggingUtil.WriteMethodEndTrace("BuildXmlTreeInt", string.Empty, NavigationTimingSwitch);

                WriteTrace(TraceLevel.Verbose, "BuildXmlTreeInt: OuterXML length=" + xmldoc.OuterXml.Length.ToString());

                return xmldoc.OuterXml;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "BuildXmlTreeInt : " + ex.ToString(), CoreCommon.NavigationSwitch);
                // Wraps the exception so callers see one exception type, with the original kept as
                // the inner exception.
                throw new ControlPointException("Exception in BuildXmlTree", ex);
            }
        }

        /// <summary>
        /// Core tree builder shared by all entry points; it returns a new document and never a
        /// string. It builds a top FARM or USER node when topType is FARM or Mode is CHILD,
        /// resolves the starting web application for WAP or SITE roots, and then calls BuildWapNode
        /// once per web application, or once with null when none was found. Everything runs under
        /// elevation, and mainSite is disposed at the end of the elevated block.
        /// </summary>
        public XmlDocument BuildXmlTree(bool isMainNav, string topType, string TopGuid, string sNamePattern,
          string sURLPattern, string sGroupPattern, bool blnTopNodeOnly, string sUser, bool blnIsShowGroupsWithOutPerms)
        {
            LoggingUtil.WriteMethodBeginTrace("BuildXmlTree", topType, NavigationTimingSwitch);

            XmlDocument xmldoc = new XmlDocument();

            SPWebApplication mainWAP = null;
            IxcCPSite mainSite = null;
            bool isUserTree;
            // This must run before any code that reads isSearch, hshGroups or the business-admin
            // lists. It also reports whether a user tree is being built.
            InitializeTreeBuilding(isMainNav, sNamePattern, sURLPattern, sGroupPattern, sUser, out isUserTree);
            int iTopNodeId = -1;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                bool blnOnlyTopNode = false;
                IxcCPFarm crmFarm = SPAccessC.GetCPFarm();
                if (crmFarm != null)
                {
                    XmlNode TopNode = null;
                    // CHILD mode builds the top node even when the tree is rooted at a web
                    // application or site, so that the child page has a farm-level parent to hang
                    // nodes on.
                    if (topType == "FARM" || Mode == "CHILD")
                    {
                        if (isUserTree)
                        {
                            // A user tree is rooted at the user's name with the "@user" URL, but
                            // it carries the farm id as its guid.
                            TopNode = createXMLNode(xmldoc, false, sUser, "@user", "USER", crmFarm.Id, -1, "", null, ref iTopNodeId);
                        }
                        else
                        {
                            PTFarm crmLicenceFarm = Common.getFarmObject();
                            Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(crmFarm);
                            // The farm node takes its display name from the licence farm object
                            // and links to central administration in the current zone.
                            TopNode = createXMLNode(xmldoc, false, crmLicenceFarm.sName, SPAccess.getCentralAdminURL(CPZone), "FARM", crmFarm.Id, -1, "", auxRsc, ref iTopNodeId);
                        }
                        xmldoc.AppendChild(TopNode);
                        // blnTopNodeOnly only takes effect when a top node was actually built; for
                        // WAP or SITE roots outside CHILD mode it is ignored.
                        blnOnlyTopNode = blnTopNodeOnly;
                    }
                    //Find Wap to Start WAP at Top Level
                    if (topType != "FARM")
                    {
                        if (topType == "WAP" || topType == "SITE")
                        {
                            try
                            {
                                // Under the server object model a WAP root is looked up by guid,
                                // first through the wrapped farm and then through the SharePoint
                                // farm. Under the client object model, and for SITE roots, TopGuid
                                // is treated as a site collection id.
                                if (topType == "WAP" && !SPAccessC.isClientOM)
                                {
                                    mainWAP = (SPWebApplication)crmFarm.GetObject(new Guid(TopGuid));
                                    if (mainWAP == null)
                                    {
                                        SPFarm farm = SPAccessC.GetFarm();
                                        mainWAP = (SPWebApplication)farm.GetObject(new Guid(TopGuid));
                                        WriteTrace(TraceLevel.Verbose, "BuildXmlTree: Switched to direct OM to get mainWAP=" + mainWAP.Name);
                                    }
                                }
                                else
                                {
                                    mainSite = SPAccessA.GetSite(new Guid(TopGuid));
                                    if (!SPAccessC.isClientOM)
                                    {
                                        WriteTrace(TraceLevel.Verbose, "BuildXmlTree: calling GetSPSite().WebApplication to get mainWAP");
                                        // The site's web application is taken from the wrapped
                                        // SharePoint site, which requires mainSite to be a CPSite.
                                        mainWAP = ((CPSite)mainSite).GetSPSite().WebApplication;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, "BuildXmlTree: " + ex.ToString(), CoreCommon.NavigationSwitch);
                                // A TopGuid that cannot be resolved, including a malformed guid,
                                // surfaces through ThrowNotFoundException with the original
                                // exception.
                                CoreCommon.ThrowNotFoundException(ex);
                            }
                        }
                    }
                    if (!blnOnlyTopNode)
                    {
                        WriteTrace(TraceLevel.Verbose, "BuildXmlTree: BA values, BAAccessibleWAP.Count = " + BAAccessibleWAP.Count);
                        int iTopId = -1;
                        XmlNode node = null;
                        // For WAP or SITE roots outside CHILD mode, node stays null and iTopId
                        // stays -1, so BuildWapNode attaches the web application node to the
                        // document itself.
                        if (topType == "FARM" || Mode == "CHILD")
                        {
                            node = TopNode;
                            iTopId = iTopNodeId;
                        }
                        SPFarm farm = SPAccessC.GetFarm();
                        // Being a SortedList keyed by name, the web applications come out in
                        // alphabetical order. Add throws if two web applications share a display
                        // name.
                        SortedList<string, SPWebApplication> slWebApps = new SortedList<string, SPWebApplication>();
                        //Handle the case when we do not have a specific WAP
                        if (topType == "FARM" && !SPAccessC.isClientOM)
                        {
                            // Web applications are only enumerated from the farm's web services
                            // for a FARM root under the server object model. Otherwise only the
                            // resolved mainWAP, if any, is processed.
                            WriteTrace(TraceLevel.Verbose, "BuildXmlTree: looking for WAPs, farm.services.Count = " + farm.Services.Count);
                            foreach (SPService spService in farm.Services) //Find WebServices
                            {
                                SPWebService spWebserv = spService as SPWebService;
                                if (spWebserv != null)
                                {
                                    WriteTrace(TraceLevel.Verbose, "BuildXmlTree: found an spWebSrvc = " + spWebserv.Name + ", isActionMode = " + isActionMode() + ", isMainNav = " + isMainNav + ", farm.CurrentUserIsAdministrator = " + farm.CurrentUserIsAdministrator());

                                    WriteTrace(TraceLevel.Verbose, "BuildXmlTree: BA status, oUser.isUserBusinessAdministrator = " + oUser.isUserBusinessAdministrator);
                                    foreach (SPWebApplication spWA in spWebserv.WebApplications)
                                    {
                                        WriteTrace(TraceLevel.Verbose, "BuildXmlTree: found an spWA, spWA.IsAdministrationWebApplication (CA) = " + spWA.IsAdministrationWebApplication + ", spWA.Name = " + spWA.Name + ", guid = " + spWA.Id.ToString());
                                        // The central administration web application is included
                                        // only outside action modes, in the main navigation, and
                                        // for a farm administrator. Every other web application
                                        // passes this test, and business administrators then
                                        // additionally need it in BAAccessibleWAP.
                                        if ((!isActionMode() && isMainNav && farm.CurrentUserIsAdministrator()) || !spWA.IsAdministrationWebApplication)
                                        {
                                            // Check the WAP against the BAAccessibleWAP if the user is a BA
                                            if (!oUser.isUserBusinessAdministrator || BAAccessibleWAP.Contains(spWA.Id))
                                            {
                                                slWebApps.Add(spWA.Name, spWA);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (mainWAP != null)
                            slWebApps.Add(mainWAP.Name, mainWAP);
                        // With no web applications, BuildWapNode is still called once with null,
                        // so a SITE root or the farm-wide cached site list can still be processed.
                        if (slWebApps.Count > 0)
                        {
                            foreach (SPWebApplication webApp in slWebApps.Values)
                            {
                                BuildWapNode(isMainNav, topType, blnTopNodeOnly, sUser,
                                             isUserTree, xmldoc, mainSite,
                                             iTopId, node, webApp, blnIsShowGroupsWithOutPerms);
                            }
                        }
                        else
                        {
                            WriteTrace(TraceLevel.Verbose, "BuildXmlTree: calling BuildWapNode with null mainWAP");
                            BuildWapNode(isMainNav, topType, blnTopNodeOnly, sUser,
                                              isUserTree, xmldoc, mainSite,
                                              iTopId, node, null, blnIsShowGroupsWithOutPerms);
                        }
                    }
                }
                // mainSite is disposed inside the elevated block, after all BuildWapNode calls
                // that use it have returned.
                if (mainSite != null)
                    mainSite.Dispose();
            }, SPAccessC.isClientOM);

            LoggingUtil.WriteMethodEndTrace("BuildXmlTree", topType, NavigationTimingSwitch);

            return xmldoc;
        }

        /// <summary>
        /// Builds one web application node and decides how its site collections appear: as direct
        /// SITE nodes through AddSiteCollections, as alphabetical range folders through
        /// CreateFolders when there are more than NavigationLimit, or not at all when PopulateNode
        /// will fill them later. It then attaches the node under topNode or as the document root,
        /// depending on topType, Mode and whether anything was found.
        /// </summary>
        private XmlNode BuildWapNode(bool isMainNav, string topType, bool blnTopNodeOnly, string sUser,
                                     bool isUserTree, XmlDocument xmldoc, IxcCPSite mainSite,
                                     int iTopNodeId, XmlNode topNode, SPWebApplication spWA,
                                     bool blnIsShowGroupsWithOutPerms)
        {
            LoggingUtil.WriteMethodBeginTrace("BuildWapNode", string.Format("MainNav: {0}, Type: {1}", isMainNav, topType), NavigationTimingSwitch);
            bool isAdmWap = true;
            XmlNode wapNode = null;
            int iWapNodeId = -1;
            // The cache key is "SITE" plus the web application id, or plus the farm id when there
            // is no web application. PopulateWAPNode and GetWAPSites use the same key, so the list
            // built by one is reused by the others.
            string cacheId = "SITE" + (spWA == null ? SPAccessC.GetFarmId().ToString() : spWA.Id.ToString());
            if (spWA != null)
            {
                IxcCPWap wap = SPAccessC.GetCPWap(spWA);
                // Only the central administration web application or a configured one may list
                // site collections; for any other, isAdmWap is false and the whole collection step
                // is skipped.
                isAdmWap = spWA.IsAdministrationWebApplication || wap.IsWebAppConfigured;
                string name = Common.GetDisplayName(wap, true);
                Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(spWA);
                // When the tree is rooted at a site collection, no web application node is created
                // unless Mode is CHILD.
                if (topType != "SITE" || Mode == "CHILD")
                    wapNode = createXMLNode(xmldoc, isUserTree, name, wap.Url, "WAP", spWA.Id, iTopNodeId, "", auxRsc, ref iWapNodeId);
            }

            // addSC starts true for the main navigation, and for a top-only WAP request, outside
            // user trees. Traced: main nav gives addSC true and enters the block below; a non-main
            // WAP top-only request gives addSC true and skips it; any other non-main call gives
            // addSC false and enters it.
            var addSC = (isMainNav || (blnTopNodeOnly && topType == "WAP")) && !isUserTree;
            bool retVal = false;
            if (isAdmWap && (!addSC || isMainNav))
            {
                #region Collect site collections
                List<IxcCPSite> lstSC = new List<IxcCPSite>();
                if (topType != "SITE")
                {
                    // For a specific web application outside search, lstSC stays empty here, so
                    // its sites are not listed now and are expected to come later through
                    // PopulateNode on the WAP node. For SITE roots, the resolved mainSite is the
                    // only entry.
                    if (isSearch || spWA == null)
                    {
                        object cachedList = CommonCore.xcCache.getStoredCacheObject(cacheId, false);
                        // The cached list, if present, avoids enumerating the web application
                        // again. The two true arguments select search-style filtering with
                        // security checks.
                        GetSortedSCList(spWA, sUser, cachedList, lstSC, true, true);
                    }
                }
                else
                    lstSC.Add(mainSite);
                #endregion
                 #region Populate site collection
                // Example: with NAVCAP set to 50, 30 collections become direct nodes, while 120
                // are grouped into folders, unless a search is running, in which case
                // AddSiteCollections stops at the limit and adds a "more" node.
                int iNav = NavigationLimit();
                if (iNav >= lstSC.Count || isSearch)
                {
                    XmlNode parentNode = wapNode ?? topNode;
                    int iParentNodeId = wapNode == null ? iTopNodeId : iWapNodeId;
                    // The node's own id is used as the parent id when it exists, and the top
                    // node's id otherwise. addSC becomes whatever AddSiteCollections reports about
                    // adding site nodes.
                    addSC = AddSiteCollections(lstSC, xmldoc, parentNode,
                                       iParentNodeId, sUser, !blnTopNodeOnly, true,
                                       blnIsShowGroupsWithOutPerms);
                }
                else
                {
                    // retVal marks that the over-limit path was taken, which the attach test below
                    // treats as enough to keep the web application node for business
                    // administrators.
                    retVal = true;
                    if (!isMainNav)
                    {
                        List<string> lstScNames = new List<string>();
                        foreach (IxcCPSite collection in lstSC)
                        {
                            bool enabled; string collTitle;
                            // isCollectionProcessable already disposes the collections it rejects;
                            // the Dispose that follows runs for every collection after its title
                            // has been taken.
                            if (isCollectionProcessable(collection, sUser, out collTitle, out enabled))
                                lstScNames.Add(collTitle);
                            collection.Dispose();
                        }
                        int iCollNodeId = -1;
                        // The main navigation takes the over-limit path without creating folders.
                        // Only non-main trees get range folders, whose CacheID lets PopulateNode
                        // reload the same list.
                        Folder folder = new Folder();
                        XmlNode node = wapNode ?? topNode;
                        folder.nameList = lstScNames;
                        folder.iNav = iNav;
                        folder.CacheID = cacheId;
                        folder.xmldoc = xmldoc;
                        folder.iWapNodeId = iWapNodeId;
                        folder.iCollNodeId = iCollNodeId;
                        folder.node = node;
                        folder.folderType = "SITEGROUPFOLDER";
                        folder.topType = topType;
                        folder.Mode = Mode;
                        folder.sUser = sUser;
                        addSC = CreateFolders(folder).isChldfound;
                    }
                }
                #endregion
            }
            // The node is kept when it gained children and the user is not a business
            // administrator, when folders were used, or, for business administrators, when it has
            // children or is in BAAccessibleWAP. A WAP root is always kept. Example: a business
            // administrator whose web application yields no sites and is not in BAAccessibleWAP
            // gets no node.
            if (((addSC)
                && (retVal || !oUser.isUserBusinessAdministrator ||
                     (wapNode != null && (wapNode.ChildNodes.Count > 0 || (oUser.isUserBusinessAdministrator && BAAccessibleWAP.Contains(spWA.Id))))))
                || topType == "WAP")
            {
                if (wapNode != null)
                {
                    // Because && binds tighter than ||, the node goes under topNode for the main
                    // navigation, for farm-level trees (in search only when it has children), or
                    // in CHILD mode. A WAP root that matches none of these becomes the document
                    // element instead.
                    if (isMainNav || (topType != "SITE" && topType != "WAP" && (!isSearch || wapNode.ChildNodes.Count != 0) || Mode == "CHILD"))
                        topNode.AppendChild(wapNode);
                    else if (topType == "WAP")
                        xmldoc.AppendChild(wapNode);
                }
            }
            LoggingUtil.WriteMethodEndTrace("BuildWapNode", string.Format("MainNav: {0}, Type: {1}", isMainNav, topType), NavigationTimingSwitch);
            // The node is returned even when it was not attached, and it is null when spWA was
            // null.
            return wapNode;
        }


        #endregion

        #region BuildXmlTree Functions

        public void InitializeTreeBuilding(bool isMainNav, string sNamePattern, string sURLPattern,
                                                    string sGroupPattern, string sUser, out bool isUserTree)
        {
            // Prepares the per-request search and membership state that every later step reads. It
            // lowercases the patterns, so a null pattern throws; callers pass empty strings when
            // there is no search.
            LoggingUtil.WriteMethodBeginTrace("Navigation.InitializeTreeBuilding", "MainNav: " + isMainNav, NavigationTimingSwitch);
            //initialize search values
            sNameP = sNamePattern.ToLower();
            sURLP = sURLPattern.ToLower();
            sGroupP = sGroupPattern.ToLower();
            // A group-only search forces the URL pattern to "/". Every URL contains a slash, so
            // name and URL filtering lets all sites through and only the group filter narrows
            // results; for example, a group pattern of "owner" alone keeps all sites but only
            // matching groups.
            if (!String.IsNullOrEmpty(sGroupP) && String.IsNullOrEmpty(sURLP) && String.IsNullOrEmpty(sNameP))
                sURLP = "/";

            // A non-empty user selects a user tree, in which memberships are looked up for that
            // user rather than the caller.
            isUserTree = !string.IsNullOrEmpty(sUser);
            //Initialize Groups
            if (isUserTree)
            {
                hshGroups = Common.getUsersGroups(sUser);
            }
            else
            {
                // Outside the main navigation, under the server object model, the current user's
                // groups are loaded using the de-claimed login, because group lookups are done on
                // plain account names. In every other case the dictionary is empty.
                if (!isMainNav && !SPAccessC.isClientOM)
                {
                    string sDeclaimedUser = CoreSPCompatible.DeClaimName(SPAccessC.GetCPConfigurationRootSite(), sCurrentUser);
                    hshGroups = Common.getUsersGroups(sDeclaimedUser);
                }
                else
                    hshGroups = new Dictionary<string, bool>();
            }
            // Business administrators get their accessible site collections loaded once per
            // instance, except in CHILD mode. The BAAccessibleSC.Count test prevents repeated
            // database queries.
            if (oUser != null && BAAccessibleSC.Count == 0 && (oUser.isUserBusinessAdministrator && Mode != "CHILD"))
            {
                BAAccessibleSC = getBASiteCollections(BAAccessibleWAP);
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.InitializeTreeBuilding", "MainNav: " + isMainNav, NavigationTimingSwitch);
        }

        #endregion

        #region Entry Code from PermissionsService

        /// <summary>
        /// Builds Xml tree and returns it.
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        public string BuildXmlTree(SearchDataContract contract)
        {
            // Entry point used for permission and search trees. Mode is set before building
            // because isActionMode, isSearch filtering and node placement all read it. Account is
            // copied, but sCurrentUser is left as it was set at construction.
            LoggingUtil.WriteMethodBeginTrace("Navigation.BuildXmlTree", "Contract Url:" + contract.URLPattern, NavigationTimingSwitch);

            XmlDocument xmldoc = new XmlDocument();
            this.Mode = contract.Mode;
            Account = contract.Account;

            //build xmltree
            xmldoc = BuildXmlTree(contract.IsMainNav, contract.TopType, contract.TopGuid, contract.NamePattern,
                          contract.URLPattern, contract.GroupPattern, contract.TopNodeOnly,
                          contract.User, contract.IsShowGroupsWithOutPerms);
            LoggingUtil.WriteMethodEndTrace("Navigation.BuildXmlTree", "Contract Url:" + contract.URLPattern, NavigationTimingSwitch);
            return xmldoc.OuterXml;
        }

        #endregion

        #region Entry points for MultiFarm support

        /// <summary>
        /// Asks the farm that owns the node whether the contract's user may run reports or actions
        /// on it. The home farm answers locally, and any other farm is called through its
        /// NavigationService at the given URL. Every failure, including timeouts, is logged and
        /// returns false, so callers treat errors as no rights.
        /// </summary>
        public bool CanUserRunReportsOrActions(PTTreeNode nd, string url, NavigationDataContract contract)
        {
            bool hasRights = false;
            string farmGuid = nd.FARMGUID.ToString();
            bool isHomeFarm = SPAccessA.IsHomeFarm(farmGuid);
            // The contract's account and Chrucken values are adjusted before impersonation and
            // before the remote call, so the target farm receives the identity suited to it.
            AdjustContractAccount(contract, farmGuid);
            WindowsImpersonationContext ctx
                = Bridge.DetailsA.ImpersonateBelvovan(isHomeFarm);
            try
            {
                try
                {
                    if (isHomeFarm)
                    {
                        hasRights = CheckPermissionsToRun(contract);
                    }
                    else
                    {
                        WCFClient client = new WCFClient(url);
                        client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                        {
                            hasRights = proxy.CheckPermissionsToRun(contract);
                        }
                        );
                    }
                }
                finally
                {
                    // The impersonation started above is always undone, even when the local check
                    // or the WCF call throws.
                    if (ctx != null)
                        ctx.Undo();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "CanUserRunReportsOrActions: " + ex.ToString(), CoreCommon.NavigationSwitch);
            }
            return hasRights;
        }


        /// <summary>
        /// Expands a node on the farm that owns it, locally for the home farm and through WCF for
        /// any other, and returns the resulting XML. On any failure the method logs and returns
        /// whatever sDoc held, which is the caller's original value unless the call had already
        /// replaced it.
        /// </summary>
        public string PopulateNodeMF(PTTreeNode nd, string url, NavigationDataContract contract, string sDoc)
        {
            LoggingUtil.WriteMethodEndTrace("Navigation.PopulateNodeMF", "Navigation Service Url:" + url, NavigationTimingSwitch);


            string farmGuid = nd.FARMGUID.ToString();
            // The farm guid stored on the node decides whether population runs locally or
            // remotely.
            bool isHomeFarm = SPAccessA.IsHomeFarm(farmGuid);
            AdjustContractAccount(contract, farmGuid);
            WindowsImpersonationContext ctx
                = Bridge.DetailsA.ImpersonateBelvovan(isHomeFarm);
            try
            {
                try
                {
                    if (isHomeFarm)
                    {
                        // The local path reuses PopulateNode on this instance, so it changes this
                        // instance's Mode and AddCount just as a direct call would.
                        sDoc = PopulateNode(contract);
                    }
                    else
                    {
                        WCFClient client = new WCFClient(url);
                        client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                        {
                            sDoc = proxy.PopulateNode(contract);
                        });
                    }
                }
                finally
                {
                    if (ctx != null)
                        ctx.Undo();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "CanUserRunReportsOrActions: " + ex.ToString(), CoreCommon.NavigationSwitch);
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.PopulateNodeMF", "Navigation Service Url:" + url, NavigationTimingSwitch);
            return sDoc;

        }

        /// <summary>
        /// Evaluates only SITE nodes and returns whether the user has rights on the site
        /// collection; every other node type returns false. It also sets Mode, AddCount and
        /// NodeToPopulate on the instance, because the evaluation below reads them.
        /// </summary>
        public bool CheckPermissionsToRun(NavigationDataContract contract)
        {
            LoggingUtil.WriteMethodEndTrace("Navigation.CheckPermissionsToRun", "Contract User: " + contract.User, NavigationTimingSwitch);

            string sUser = contract.User;
            XmlNode node = contract.Node.String2XmlNode();
            Mode = contract.Mode;
            AddCount = contract.AddCount;
            NodeToPopulate = node;
            bool hasRights = false;
            PTTreeNode nd = getNodeInfo(node);
            // Under the client object model the remote user must be logged in with the contract's
            // account and Chrucken values before any SharePoint call is made.
            if (SPAccessC.isClientOM)
            {
                LogInRemoteUser(contract);
            }
            try
            {
                if (nd != null)
                {
                    // Menus must be loaded before evaluation, because node creation and disabling
                    // can depend on the cached actions; Refresh forces a rebuild.
                    PopulateTypes(contract.Refresh);
                    if (nd.type == "SITE")
                        hasRights = EnvSpecificNav.PopulateSiteNode(sUser, node, nd, contract.IsShowGroupsWithOutPerms);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "CheckPermissionsToRun: " + ex.ToString(), CoreCommon.NavigationSwitch);
            }

            LoggingUtil.WriteMethodEndTrace("Navigation.CheckPermissionsToRun", "Contract User: " + contract.User, NavigationTimingSwitch);

            return hasRights;
        }

        /// <summary>
        /// Runs the ref overload on the contract's account and Chrucken values, with no logged
        /// user, and writes both back into the contract, so the contract object is changed in
        /// place.
        /// </summary>
        public static void AdjustContractAccount(CPDataContract contract, string FarmGuid)
        {
            string acc = contract.Account, pwd = contract.Chrucken;
            AdjustContractAccount(ref acc, ref pwd, FarmGuid, "");
            contract.Account = acc;
            contract.Chrucken = pwd;
        }


        /// <summary>
        /// Picks the account, and sometimes the Chrucken value, that should be sent to a given
        /// farm. With no farm properties under the client object model it falls back to the logged
        /// user. For a non-online farm under client OM with forms sign-in, it uses the
        /// WindowsLoggedInUser session value or falls back. For an online farm under the server
        /// object model, it uses the LoggedInUser and LoggedInChruken session pair or falls back.
        /// For an online farm under client OM with an AUTHHOSTED session, it uses that pair.
        /// </summary>
        public static void AdjustContractAccount(ref string Account, ref string Chrucken, string FarmGuid, string LoggedUser)
        {
            FarmPropertiesDataContract farmPropContract = ProtoActions.GetFarmProperties(FarmGuid);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Entered AdjustContractAccount, account=" + Account + ", farm :" + FarmGuid
                + ", farm properties found=" + (farmPropContract != null), NavigationTimingSwitch);
            bool fillLoggedUser = false;

            if (farmPropContract == null)
            {
                if (SPAccessC.isClientOM)
                {
                    fillLoggedUser = true;
                }
            }
            else
            {
                if (!farmPropContract.IsOnline && SPAccessC.isClientOM && (Bridge.DetailsA.isForms()))
                {
                    // Reading the session requires HttpContext.Current and its Session; outside a
                    // request with session state these lines throw.
                    if (!string.IsNullOrEmpty((string)HttpContext.Current.Session["WindowsLoggedInUser"]))
                    {
                        Account = (string)HttpContext.Current.Session["WindowsLoggedInUser"];
                    }
                    else
                    {
                        fillLoggedUser = true;
                    }
                }
                else if (farmPropContract.IsOnline && !SPAccessC.isClientOM)
                {
                    if (HttpContext.Current.Session["LoggedInUser"] != null)
                    {
                        Account = (string)HttpContext.Current.Session["LoggedInUser"];
                        Chrucken = (string)HttpContext.Current.Session["LoggedInChruken"];
                    }
                    else
                        fillLoggedUser = true;
                }
                else if (farmPropContract.IsOnline && SPAccessC.isClientOM
                    && HttpContext.Current.Session["AUTHHOSTED"] != null)
                {
                    Account = (string)HttpContext.Current.Session["AUTHHOSTED"];
                    Chrucken = (string)HttpContext.Current.Session["AUTHHOSTEDPWD"];
                }
            }
            LoggingUtil.WriteTrace(TraceLevel.Verbose, " AdjustContractAccount fillLoggedUser=" + fillLoggedUser, NavigationTimingSwitch);
            //adjust for On-premise claims if needed
            if (farmPropContract != null && !farmPropContract.IsOnline && CoreCommon.IsBelvovanWAPClaimsEnabled())
            {
                bool? isClaimsFarm = Common.IsFarmClaims(FarmGuid);
                if (isClaimsFarm == false)
                {
                    string initialAccount = Account;
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, " AdjustContractAccount initialAccount=" + initialAccount, NavigationTimingSwitch);
                    Account = initialAccount.GetNormalizedNameFromClaim();
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, " AdjustContractAccount Account=" + Account, NavigationTimingSwitch);
                }
            }

            // The fallback runs last, so it replaces even a claim-normalized name. The result is
            // LoggedUser when one is given and the current Windows identity's name otherwise.
            if (fillLoggedUser)
            {
                Account = (string.IsNullOrEmpty(LoggedUser)) ? WindowsIdentity.GetCurrent ().Name : LoggedUser;
            }
        }

        /// <summary>
        /// Writes the session value AdjustContractAccount reads for non-online farms under forms
        /// sign-in.
        /// </summary>
        public static void StoreWindowsAccount(string User)
        {
            HttpContext.Current.Session["WindowsLoggedInUser"] = User;
        }

        /// <summary>
        /// Stores the account and Chrucken pair that AdjustContractAccount sends to online farms
        /// under the server object model.
        /// </summary>
        public static void StoreCloudAccount(string User, string Chruken)
        {
            HttpContext.Current.Session["LoggedInUser"] = User;
            HttpContext.Current.Session["LoggedInChruken"] = Chruken;
        }

        public static string GetCloudUser()
        {
            // Returns null when no session exists, instead of throwing as the store methods would.
            if (HttpContext.Current.Session != null)
                return (string)HttpContext.Current.Session["LoggedInUser"];
            return null;
        }

        public static void LogInRemoteUser(CPDataContract contract)
        {
            // Signs the remote user in with the contract's credentials; CheckPermissionsToRun and
            // PopulateNode call this first under the client object model.
            Bridge.DetailsA.LogInRemoteUser(contract.Account, contract.Chrucken);
        }

        /// <summary>
        /// Expands one tree node on demand and returns the node's updated XML. WAP and SITE nodes
        /// are handled directly; webs, range folders, groups, lists and list folders are handled
        /// under elevation through EnvSpecificNav. A FARM node rebuilds the whole tree and returns
        /// that instead. Errors are logged, and the node's XML is returned as it stands.
        /// </summary>
        public string PopulateNode(NavigationDataContract contract)
        {
            string sUser = contract.User;
            XmlNode node = contract.Node.String2XmlNode();
            string farmXml = null;
            this.Mode = contract.Mode;
            AddCount = contract.AddCount;
            // A node that already has children is returned unchanged unless Refresh is set, so
            // repeated expands do not repeat the SharePoint calls.
            if (!contract.Refresh && node.ChildNodes.Count > 0)
            {
                return node.OuterXml;
            }
            // Recording the requested node lets EvaluateRights expand this node for business
            // administrators while keeping its descendants collapsed.
            NodeToPopulate = node;
            bool hasRights = false;
            PTTreeNode nd = getNodeInfo(node);
            if (SPAccessC.isClientOM)
            {
                LogInRemoteUser(contract);
            }
            try
            {
                if (nd != null)
                {
                    PopulateTypes(contract.Refresh);
                    if (nd.type == "WAP" || nd.type == "SITEGROUPFOLDER")
                    {
                        // Web application nodes and site range folders need the business-admin
                        // site list; it is loaded only if it is still empty and Mode is one of the
                        // modes in isMode4BAs.
                        if (BAAccessibleSC.Count == 0 && oUser.isUserBusinessAdministrator && isMode4BAs())
                        {
                            BAAccessibleSC = getBASiteCollections(BAAccessibleWAP);
                        }
                    }
                    // WAP and SITE population handle elevation themselves, so they run before the
                    // elevated switch. Their types have no case in it, so they are not processed
                    // twice.
                    if (nd.type == "WAP")
                    {
                        PopulateWAPNode(sUser, node, nd);
                    }
                    else if (nd.type == "SITE" || nd.type == "ONEDRIVE")
                    {
                        EnvSpecificNav.PopulateSiteNode(sUser, node, nd, contract.IsShowGroupsWithOutPerms);
                    }
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        switch (nd.type)
                        {
                            case "WEB":
                                EnvSpecificNav.PopulateWeb(sUser, node, nd);
                                break;
                            case "WEBGROUPFOLDER":
                                hasRights = EnvSpecificNav.PopulateWebFolder(sUser, node, hasRights, nd);
                                break;
                            case "SITEGROUPFOLDER":
                                {
                                    int iCollNodeId = -1;
                                    // The folder's CacheID and FullName come from the aux values
                                    // FirstLevelFolders stored. They select the cached site list
                                    // and the index range to show; a cache miss returns null and
                                    // makes PopulateSiteCollectionFolder enumerate the sites
                                    // again.
                                    object cacheData = CommonCore.xcCache.getStoredCacheObject(
                                        nd.getProp<string>("CacheID"), false);
                                    string grpName = nd.getProp<string>("FullName");
                                    // -1 is passed as the parent id, because range folders do not
                                    // carry a real node id.
                                    EnvSpecificNav.PopulateSiteCollectionFolder(sUser, node, nd, iCollNodeId, cacheData, grpName);
                                }
                                break;
                            case "GROUP":
                                SPACompatible.PopulateGroupsUsers(node, nd, EnvSpecificNav);
                                break;
                            case "LISTFOLDER":
                                SPACompatible.PopulateLists(node, nd, EnvSpecificNav);
                                break;
                            case "LISTGROUPFOLDER":
                                EnvSpecificNav.PopulateListFolder(node, nd);
                                break;
                            case "FARM":
                                // The menu cache is cleared before the tree is rebuilt, so a FARM
                                // refresh also reloads menus. The call resolves to the
                                // NavigationDataContract overload, which goes through Initialize
                                // again.
                                ClearMenuCacheInternal();
                                farmXml = BuildXmlTree(contract);
                                break;
                        }
                    }, SPAccessC.isClientOM);

                    if (nd.type == "FARM")
                    {
                        // For FARM, the rebuilt tree replaces the node in the result.
                        return farmXml;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is written twice, once generally and once with the site trace id, and
                // the node is returned with whatever children were added before the failure.
                LoggingUtil.WriteTrace(TraceLevel.Error, "PopulateNode: " + ex.ToString(), CoreCommon.NavigationSwitch);
                LoggingUtil.WriteTrace(TraceLevel.Error, "Populate Site node: " + ex.ToString(), CoreCommon.NavigationSwitch, 130);
            }
            return node.OuterXml;
        }

        public void PopulateWeb(string sUser, XmlNode webXmlNode, PTTreeNode webPTNode)
        {
            // retVal is passed by ref and discarded; the node's children and disabled state are
            // what matter.
            bool retVal = true;
            bool isWorkingZone = false;
            using (IxcCPSite spsite = SPAccessA.GetSite(webPTNode.SITEGUID,
                SPAccessC.GetWorkingZone(isWorkingZone)))
            {
                using (IxcCPWeb web = spsite.GetWeb(webPTNode.guid))
                {
                    // getLowerItems is true, so the web's groups, users, lists and child sites are
                    // all attached to the node.
                    EvaluateRights(web, webXmlNode, -1, sUser, ref retVal, true, false);
                }
            }
        }

        /// <summary>
        /// Fills a SITEGROUPFOLDER node with the site collections in its name range. The folder's
        /// guid is the web application id set by GetFolderSiteGuid. Only the central administration
        /// web application or a configured one is processed. With postponed trimming for a
        /// non-business-administrator, doSecurityTrim is true and AddSiteCollections adds sites
        /// without checking each one.
        /// </summary>
        public void PopulateSiteCollectionFolder(string sUser, XmlNode xmlNode, PTTreeNode ptNode, int iWapNodeId, object cacheList, string grpName)
        {
            SPFarm farm = SPAccessC.GetFarm();
            SPWebApplication WAP = (SPWebApplication)farm.GetObject(ptNode.guid);
            if (WAP.IsAdministrationWebApplication || SPAccessC.IsWebAppConfigured(WAP))
            {
                List<IxcCPSite> lstSC = FilterSiteColletionByGroupName(WAP, grpName, sUser, cacheList);
                AddSiteCollections(lstSC, xmlNode.OwnerDocument,
                                   xmlNode, iWapNodeId, sUser, false, false,
                            false, PostponeSecuritytrim && !oUser.isUserBusinessAdministrator);
            }
        }

        /// <summary>
        /// Fills a LISTGROUPFOLDER node with the lists in its range. FirstLevelFolders stored the
        /// site id as actionId and the web id as the node's guid, so the web is reopened from both.
        /// No user is passed, so CreateListNodes performs only its default list security check.
        /// </summary>
        public void PopulateListFolder(XmlNode node, PTTreeNode nd)
        {
            using (IxcCPWeb web = SPAccessA.GetWeb(new Guid(nd.actionId), nd.guid))
            {
                string cacheID = nd.getProp<string>("CacheID");
                List<IxcCPList> lstLists;
                string grpName = nd.getProp<string>("FullName");
                object cachedList = CommonCore.xcCache.getStoredCacheObject(cacheID, false);
                // The cached list is the one PopulateLists stored under the same key, so the index
                // range in FullName refers to the same sorted order.
                lstLists = FilterListByGroupName(web, grpName, cachedList);
                CreateListNodes(lstLists, null, web, node, node, -1);
            }
        }

        /// <summary>
        /// Fills a WEBGROUPFOLDER node with the child webs in its range. The node's guid is the
        /// site collection id and the WEBID aux value is the parent web. A business administrator
        /// who is not a site collection administrator sees only webs that pass
        /// IsWebAccessableForBusinessAdmins. Each remaining web is evaluated, appended when it or
        /// something below it is accessible, and marked with unique or inherited security.
        /// </summary>
        public bool PopulateWebFolder(string sUser, XmlNode node, bool hasRights, PTTreeNode nd)
        {
            int WebNodeId = -1;
            int iCollNodeId = -1;
            IxcCPSite mySite = SPAccessA.GetSite(nd.guid, SPAccessC.GetWorkingZone(false));
            Guid id = new Guid(nd.getProp<string>("WEBID"));
            string grpName = nd.getProp<string>("FullName");
            string cacheId = nd.getProp<string>("CacheID");
            List<IxcCPWeb> lstWebs = new List<IxcCPWeb>();
            object cachedList = CommonCore.xcCache.getStoredCacheObject(cacheId, false);
            List<IxcCPWeb> webs = cachedList as List<IxcCPWeb>;
            // isUserSCAdmin is an instance field set by PopulateSiteNode; on a fresh instance it
            // is false, so business administrators take the filtered path here.
            if (!isUserSCAdmin && oUser.isUserBusinessAdministrator)
            {
                if (cachedList != null)
                {
                    foreach (IxcCPWeb web in webs)
                    {
                        if (!web.IsRootWeb)
                        {
                            // This is done to allow Business admins to see child sites that they should have permissions to see
                            if (IsWebAccessableForBusinessAdmins(node, sUser, ref hasRights, ref WebNodeId, iCollNodeId, web))
                            {
                                lstWebs.Add(web);
                            }

                        }
                    }
                }
                else
                {
                    // Without a cached list, the root web's child webs are enumerated directly;
                    // webs that are rejected are disposed immediately.
                    foreach (IxcCPWeb web in mySite.RootWeb.GetWebs())
                    {
                        // This is done to allow Business admins to see child sites that they should have permissions to see
                        if (!web.IsRootWeb && IsWebAccessableForBusinessAdmins(node, sUser, ref hasRights, ref WebNodeId, iCollNodeId, web))
                            lstWebs.Add(web);
                        else
                            web.Dispose();
                    }
                }
            }
            else
                lstWebs = webs;
            // lstWebs is passed as the cache argument: when it is null (non-business-admin with
            // nothing cached), FilterSiteByGroupName enumerates the parent web's child webs again,
            // sorts them and cuts the range out of that list.
            IEnumerable<IxcCPWeb> groupList = FilterSiteByGroupName(mySite, id, grpName, lstWebs);
            foreach (IxcCPWeb web in groupList)
            {
                int iP2check = NavigationLimit();

                string EncodedURL = web.Url;
                Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(web);

                XmlNode subsiteNode = createXMLNode(node.OwnerDocument, false, GetDisplayName(web), EncodedURL,
                                                    "WEB", web.ID, iCollNodeId, "", auxRsc, ref WebNodeId);
                bool hasRightsItself = false;
                bool getLower = EvaluateRights(web, subsiteNode, WebNodeId, sUser, ref hasRightsItself, false, false);
                // The folder reports rights when any web in its range, or anything below one, is
                // accessible.
                hasRights = hasRights || hasRightsItself || getLower;
                if (hasRightsItself || getLower)
                {
                    node.AppendChild(subsiteNode);
                    string security = "unique";
                    // Webs that inherit permissions are marked "parent"; webs with unique
                    // permissions are marked "unique" and get the not-inherited icon.
                    if (!web.HasUniqueRoleAssignments)
                    {
                        security = "parent";
                    }
                    else
                    {
                        SetImage(subsiteNode, "_notinherited");
                    }
                    ((XmlElement)subsiteNode).SetAttribute("security", security);

                }
                // Webs are disposed only when they were not taken from the cache, because cached
                // objects are reused by later requests.
                if (cachedList == null) web.Dispose();
            }
            mySite.Dispose();

            return hasRights;
        }

        /// <summary>
        /// Fills a SITE node with its root web subtree and returns whether the user has rights.
        /// Under elevation it either applies postponed security or evaluates the root web through
        /// EvaluateRights, which recurses into lists, groups and child sites. It appends the root
        /// web node except in SITE mode, and disables the site node when nothing is accessible.
        /// Exceptions are logged, and the rights found so far are returned.
        /// </summary>
        public bool PopulateSiteNode(string sUser, XmlNode node, PTTreeNode nd, bool ShowGroupsNoPerms)
        {
            bool hasRights = false;
            // Callers such as AddSiteCollections pass a null tree node, in which case it is parsed
            // from the XML element.
            if (nd == null)
            {
                nd = getNodeInfo(node);
                if (nd == null)
                    return false;
            }
            #region new site collection population code
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (IxcCPSite site = SPAccessA.GetSite(nd.guid, SPAccessC.GetWorkingZone(false)))
                    {
                        List<IxcCPSite> sites = new List<IxcCPSite>();
                        sites.Add(site);
                        var proceed = true;
                        bool preload = PreloadSiteCache() ? oUser.isUserBusinessAdministrator : true;
                        // With postponed trimming for a non-business-administrator outside search,
                        // access is decided by ApplyPostponedSecurity, and a false result only
                        // disables the node without building any children.
                        if (PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator) && !isSearch)
                        {
                            proceed = ApplyPostponedSecurity(site, sUser, node, nd, ShowGroupsNoPerms);
                        }
                        if (!proceed)
                        {
                            SetNodeDisabled(node);
                        }
                        else
                        {
                            SiteGuid = site.ID.ToString();
                            using (IxcCPWeb rootWeb = site.RootWeb)
                            {
                                // Sets the instance-wide flag that CreateListNodes,
                                // ShouldWeCheckSubRights and PopulateWebFolder read later for this
                                // site.
                                isUserSCAdmin = Details.Details1.isUserSCAdmin(rootWeb, sCurrentUser);
                            }
                            bool getLowerItems = false;
                            int iNav = -1;
                            XmlNode SiteNode = createWebNode(node.OwnerDocument, site.RootWeb, nd.iNodeId, out iNav);
                            // Under postponed trimming the site is assumed accessible, so the root
                            // web node is appended without rights evaluation and without children.
                            if ((PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator)) && !isSearch)
                            {
                                hasRights = true;
                            }
                            else
                            {
                                // The ref argument receives whether the root web itself is
                                // accessible, not whether lower items exist. Child items are
                                // gathered except in SITE mode.
                                hasRights = EvaluateRights(site.RootWeb, SiteNode, iNav, sUser, ref getLowerItems,
                                    (Mode != "SITE"), ShowGroupsNoPerms);
                            }
                            //it should be subsite selection.
                            if (hasRights && Mode != "SITE")
                            {
                                // In SITE mode the root web node is never attached, because only
                                // the site collection itself is being selected.
                                node.AppendChild(SiteNode);
                            }
                            if (!getLowerItems)
                            {
                                // When the root web itself is not accessible, the site is disabled
                                // unless a search found something accessible below it. For a
                                // non-business-administrator, the root web having been marked
                                // accessible="False" also disables it.
                                if (!isSearch || !hasRights
                                    || (!oUser.isUserBusinessAdministrator
                                    && SiteNode.Attributes["accessible"] != null
                                    && SiteNode.Attributes["accessible"].Value == false.ToString()))
                                {
                                    SetNodeDisabled(node);
                                    WriteTrace(TraceLevel.Verbose, "Site " + site.Url + " is not accessible by user " + sUser);
                                }
                            }
                        }
                        site.RootWeb.Dispose();
                    }
                }, SPAccessC.isClientOM);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Populate Site node::" + ex.ToString(), CoreCommon.NavigationSwitch, 131);
            }
            #endregion
            return hasRights;
        }

        /// <summary>
        /// Modes in which business administrators need their accessible site list before expanding
        /// web application or folder nodes.
        /// </summary>
        public bool isMode4BAs()
        {
            return Mode == "NAVIGATION" || Mode == "USERMGMNT" || Mode == "USERMGMNTGROUP" || Mode == "LIST" || Mode == "LIBONLY";
        }

        /// <summary>
        /// Decides whether a site collection is enabled when trimming was postponed, and returns
        /// only that flag. It checks processability first, then reopens the site in the working
        /// zone, reads its title and lock, and computes isEnabled from the lock, the user's access
        /// and business-admin membership. When a specific user is given, the site is populated
        /// through PopulateSiteNode instead.
        /// </summary>
        public bool ApplyPostponedSecurity(IxcCPSite requestedSite, string sUser, XmlNode node, PTTreeNode nd,
            bool ShowGroupsNoPerms)
        {
            CPLock cpLock;
            string sTitle;
            SPSiteContainer slCon = new SPSiteContainer();
            SPSite sColl = new SPSite(requestedSite.ID);
            // The name and lock are read from the SharePoint site and wrapped in a container, the
            // same shape GetSortedSiteCollectionList produces, so IsSiteCollectionProcessable can
            // be reused.
            slCon.SiteName = Common.GetSiteCollectionNameAndLock(sColl, out cpLock, out sTitle, false);
            slCon.Site = sColl;
            string sSiteName = slCon.SiteName;
            bool isEnabled = false;
            bool isSCable = EnvSpecificNav.IsSiteCollectionProcessable(slCon, sUser, out sSiteName, out isEnabled);
            int iCountSC = 0;
            // True when a specific user is being checked; it selects the PopulateSiteNode branch
            // below instead of the current-user test.
            bool skipAccessCheck = !String.IsNullOrEmpty(sUser);
            string sActualUrl = "";
            int navLimit = NavigationLimit();
            if (isSCable)
            {
                try
                {
                    sActualUrl = requestedSite.Url;
                    // Both flags are fixed to false here, so the first branch below is taken
                    // exactly when a specific user is given.
                    bool isFullDiscovery = false; bool isSearchTree = false;
                    int iWapNodeId = -1;
                    CPURLZone zone = SPAccessC.GetCPURLZone(SPAccessC.GetWorkingZone(isFullDiscovery));
                    using (IxcCPSite spSiteColl = SPAccessA.GetSite(requestedSite, zone))
                    {
                        #region Add Site Collection
                        // iCountSC is never incremented in this method, so this test passes unless
                        // NavigationLimit is zero or negative during a search.
                        if (!isSearch || iCountSC < navLimit)
                        {
                            WriteTrace(TraceLevel.Verbose, "AddSiteCollections - processing " + spSiteColl.Url);
                            sSiteName = SPAccessA.GetSiteCollectionNameAndLock(spSiteColl, out cpLock, out sTitle, true);
                            XmlDocument xmldoc = node.OwnerDocument;
                            CPSite cpSite = spSiteColl as CPSite;
                            if (cpSite != null)
                                cpSite.GetSPSite().CatchAccessDeniedException = false;
                            Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(spSiteColl);
                            int iNav = -1;
                            string url = spSiteColl.Url;
                            XmlElement sc = createXMLNode(xmldoc, false, sSiteName, url, "SITE", spSiteColl.ID, iWapNodeId,
                           "", auxRsc, ref iNav);
                            bool locked = (cpLock == CPLock.Locked || cpLock == CPLock.ContentLocked);
                            if (locked)
                            {
                                sc.SetAttribute("Locked", sTitle);
                            }
                            // addIt starts true only when no specific user is checked and the site
                            // is not locked, matching the defaults in AddSiteCollections.
                            bool addIt = (!skipAccessCheck && !locked);
                            // When its searching to populate the entire tree for HGA lets just walk thru everything
                            if (!locked || ((Mode == "NAVIGATION" && !isSearch)))
                            {
                                using (IxcCPWeb rootWeb = spSiteColl.RootWeb)
                                {
                                    if ((!isSearchTree && (isFullDiscovery || skipAccessCheck))
                                        || ((isSearchTree && isFullDiscovery) && (isSearch || Mode == "CHILD")))
                                    {
                                        EnvSpecificNav.PopulateSiteNode(sUser, sc, null, ShowGroupsNoPerms);
                                        bool setSiteDisabled = (locked
                                            || ((Mode == "CHILD" || Mode == "SITE") && !Bridge.DetailsA.isSiteAccessible(rootWeb, sCurrentUser, false, false, false, false)));
                                        if (isSearchTree)
                                        {
                                            if (setSiteDisabled)
                                                SetNodeDisabled(sc);
                                        }
                                    }
                                    else if (Mode == "NAVIGATION" && WebAllowedBySearch(rootWeb))
                                    {
                                        // For a non-business-administrator the site is enabled
                                        // when unlocked and either running under the client object
                                        // model or passing ShowAsEnabled. For a business
                                        // administrator it must be unlocked and in BAAccessibleSC.
                                        isEnabled = !locked
                                            && ((!oUser.isUserBusinessAdministrator
                                             && (SPAccessC.isClientOM || ShowAsEnabled(rootWeb, sUser, sc)))
                                            || (oUser.isUserBusinessAdministrator && BAAccessibleSC.Contains(spSiteColl.ID)));
                                        if (!isEnabled)
                                        {
                                            SetNodeDisabled(sc);
                                        }
                                        // Farm administrators can still have the site added under
                                        // the SUPERADMIN setting in NAVIGATION mode or in
                                        // reporting SITE mode, and a locked site is added for farm
                                        // administrators in SITE mode.
                                        addIt = (isEnabled
                                            || (oUser.isUserFarmAdministrator &&
                                                LibCommon.getAppSettings("SUPERADMIN").Trim().ToUpper() == "TRUE" &&
                                                ((Mode == "NAVIGATION" || (Mode == "SITE" && IsReport)))
                                            || (locked && oUser.isUserFarmAdministrator && Mode == "SITE")));
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "AddSiteCollection error on " + sActualUrl + ": " + ex, CoreCommon.NavigationSwitch, 133);
                }
                finally
                {
                    // Disposes the SharePoint site opened at the start whether or not an error
                    // occurred; it is only reached when the site was processable.
                    slCon.Site.Dispose();
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// Expands a WAP node into its site collections. The list comes from the "SITE" plus web
        /// application id cache, or is built and cached through GetWAPSites. Each entry is filtered
        /// by processability and the valid ones are opened. Up to the limit, or during search,
        /// sites are added directly; above the limit, range folders are created from the collected
        /// names.
        /// </summary>
        public void PopulateWAPNode(string sUser, XmlNode node, PTTreeNode nd)
        {
            int iCollNodeId = -1;
            int iWapNodeId = -1;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                #region populate WAP code
                XmlDocument xmldoc = node.OwnerDocument;
                int iNav = NavigationLimit();
                // The ONEDRIVEFOLDER limit is effectively unbounded, so that type never folds into
                // range folders.
                if (nd.type == "ONEDRIVEFOLDER") iNav = 99999;
                SPWebApplication WAP = null;
                Guid wapId = Guid.Empty;

                if (nd.type == "WAP")
                {
                    SPFarm farm = SPAccessC.GetFarm();
                    WAP = (SPWebApplication)farm.GetObject(nd.WAPGUID);
                    wapId = nd.WAPGUID;
                }
                else if (nd.type == "FARM")
                {
                    wapId = nd.FARMGUID;
                }

                // The same key BuildWapNode and GetWAPSites use; a FARM node uses the farm guid,
                // and any other type keys on an empty guid.
                string sCacheID = "SITE" + wapId.ToString();
                List<SPSiteContainer> lstSC = new List<SPSiteContainer>();
                // An unconfigured web application leaves the list empty, so the node gets no
                // children.
                if (WAP == null || SPAccessC.IsWebAppConfigured(WAP))
                {
                    object cachedList = CommonCore.xcCache.getStoredCacheObject(sCacheID, false);
                    if (cachedList == null)
                    {
                        // Store the information in the Cache
                        // We populate cache at WAP level since it is more performance friendly
                        // and can cache everything
                        lstSC = GetWAPSites(WAP, sCacheID);
                    }
                    else
                        lstSC = cachedList as List<SPSiteContainer>;
                }
                if (SPAccessC.isClientOM)
                {
                    // The client object model filters the list, and the second argument selects
                    // the OneDrive set.
                    lstSC = SPACompatible.FilterSiteCollections(lstSC, nd.type == "ONEDRIVEFOLDER");
                }
                List<string> lstScNames = new List<string>();
                List<SPSiteContainer> lstScValid = new List<SPSiteContainer>();
                List<IxcCPSite> lstScValidSites = new List<IxcCPSite>();
                // Security trimming is skipped only when the site cache is preloaded, the user is
                // not a business administrator and there are more sites than the limit; the later
                // folder expansion then does the checking. Example: preload on, 500 sites, limit
                // 50, a normal user: all 500 names are kept and folders are built.
                var doSecTrim = !PreloadSiteCache() || oUser.isUserBusinessAdministrator || !(lstSC.Count > iNav);
                foreach (SPSiteContainer scon in lstSC)
                {
                    bool enabled = false;
                    string collTitle = scon.SiteName;
                    bool addThis = false;
                    try
                    {
                        // A failed check leaves addThis false, so that site is dropped after the
                        // error is logged.
                        addThis = ((PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator)) ||
                            !doSecTrim || EnvSpecificNav.IsSiteCollectionProcessable(scon, sUser, out collTitle, out enabled));
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Error PopulateWapNode:" + ex.ToString(), CoreCommon.NavigationSwitch, 132);
                    }
                    if (addThis)
                    {
                        lstScNames.Add(collTitle);
                        // Only the first iNav valid sites are opened as site objects; the rest are
                        // kept only as names for folder labels.
                        if (lstScNames.Count <= iNav)
                        {
                            if (SPAccessC.isClientOM)
                                lstScValid.Add(scon);
                            else
                                lstScValidSites.Add(SPAccessA.GetSite(scon));
                        }
                    }
                    // Each container's SharePoint site is disposed after the check, so site
                    // objects are only held for the valid entries opened above.
                    if (scon.Site != null)
                        scon.Site.Dispose();
                }
                // Within the limit, or during search, sites go straight under the node. The last
                // argument skips per-site checks when trimming is postponed for a
                // non-business-administrator.
                if (lstScNames.Count <= iNav || isSearch)
                {
                    if (SPAccessC.isClientOM)
                    {
                        SPACompatible.AddSiteCollections(lstScValid, xmldoc, node, iWapNodeId, sUser, false, false, EnvSpecificNav,
                            PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator));
                    }
                    else
                    {
                        AddSiteCollections(lstScValidSites, xmldoc, node, iWapNodeId, sUser, false, false,
                            false, PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator));
                    }
                }
                else
                {
                    // Above the limit the valid list is dropped, and folders are built from the
                    // names; topType, Mode and sUser are null, so FirstLevelFolders appends the
                    // folders to the node.
                    lstScValid = null;
                    Folder folder = new Folder();
                    folder.nameList = lstScNames;
                    folder.iNav = iNav;
                    folder.CacheID = sCacheID;
                    folder.xmldoc = xmldoc;
                    folder.iWapNodeId = iWapNodeId;
                    folder.iCollNodeId = iCollNodeId;
                    folder.node = node;
                    folder.folderType = "SITEGROUPFOLDER";
                    folder.topType = null;
                    folder.Mode = null;
                    folder.sUser = null;
                    CreateFolders(folder);
                }
                #endregion
            }, SPAccessC.isClientOM);
        }

        #endregion

        #region Entry Code from Contract Searches
        /// <summary>
        /// Builds one navigation document per farm into docs. The farm list comes from the current
        /// farm's NavigationService, or a single farm is fetched by guid. The home farm is built
        /// locally and every other farm through WCF after its account has been adjusted. xmldoc
        /// ends as the last document loaded, and afarms always receives the farm list, even when an
        /// error stopped processing.
        /// </summary>
        public void BuildXmlTreeMF(string farmGuid, List<XmlDocument> docs, ref XmlDocument xmldoc,
            NavigationDataContract contract, string currFarm, ref List<FarmDataContract> afarms, WindowsImpersonationContext ctx)
        {
            List<FarmDataContract> farms = afarms;
            try
            {
                try
                {
                    // A null farm guid means all farms known to the current farm's navigation
                    // service.
                    if (farmGuid == null)      //Handle multiple Farms
                    {
                        try
                        {
                            WCFClient client = Common.GetWCFClient(currFarm, "NavigationService");
                            client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                            client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                            {
                                farms = proxy.GetFarms();

                            }
                            );
                        }
                        finally
                        {
                            // If the service call failed or returned nothing, the list falls back
                            // to the home farm alone, so at least one tree is still attempted.
                            if (farms == null)
                            {
                                farms = new List<FarmDataContract>();
                                IxcCPFarm crmFarm = SPAccessA.GetFarm();
                                farms.Add(new FarmDataContract() { FARMGUID = crmFarm.Id, FARMNAME = crmFarm.DisplayName });
                            }
                        }
                    }
                    else
                    {  //Single farm passed in	
                        farms = new List<FarmDataContract>();
                        FarmDataContract farm = null;
                        WCFClient client = Common.GetWCFClient(currFarm, "NavigationService");
                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                        {
                            farm = proxy.GetFarm(farmGuid);
                        }
                        );
                        // A farm the service does not know leaves the list empty, so no documents
                        // are produced.
                        if (farm != null)
                            farms.Add(farm);
                    }
                    foreach (FarmDataContract farm in farms)
                    {
                        string sDoc = null;
                        string guid = farm.FARMGUID.ToString();
                        if (SPAccessA.IsHomeFarm(guid))
                        {
                            // Under the client object model the impersonation is undone before the
                            // local build, so it runs as the caller; the finally block below calls
                            // Undo again.
                            if ((SPAccessC.isClientOM) && (ctx != null))
                                ctx.Undo();
                            sDoc = BuildXmlTree(contract);

                        }
                        else //NavigationService remote WFC call
                        {
                            // The shared contract is adjusted in place for each remote farm, so
                            // every call after the first starts from the values the previous
                            // adjustment left.
                            AdjustContractAccount(contract, guid);
                            WCFClient client = Common.GetWCFClient(farm.FARMGUID.ToString(), "NavigationService");
                            client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                            client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                            {
                                sDoc = proxy.BuildXmlTree(contract);
                            }
                            );
                        }
                        //Add XML document to the list
                        if (sDoc != null)
                        {
                            // Each returned string is parsed into its own document. Invalid XML
                            // throws into the outer catch and stops the remaining farms.
                            xmldoc = new XmlDocument();
                            xmldoc.LoadXml(sDoc);
                            docs.Add(xmldoc);
                        }
                    }
                }
                finally
                {
                    if (ctx != null)
                        ctx.Undo();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "BuildXmlTreeMF: " + ex.ToString(), CoreCommon.NavigationSwitch);
            }
            afarms = farms;
        }

        /// <summary>
        /// Static search entry for one farm. The home farm uses a fresh Navigation rooted at the
        /// site path, while other farms are called through BuildXmlTree2 on their service. A
        /// non-home farm with an empty id makes no call and returns sDoc unchanged, and errors are
        /// logged the same way.
        /// </summary>
        public static string BuildSearchTree(string farmId, SearchDataContract contract, string sDoc)
        {
            //call BuildXmlTree
            bool isHomeFarm = SPAccessA.IsHomeFarm(farmId);
            AdjustContractAccount(contract, farmId);
            WindowsImpersonationContext ctx
                = Bridge.DetailsA.ImpersonateBelvovan(isHomeFarm);
            try
            {
                try
                {
                    if (isHomeFarm)
                    {
                        // A new instance is created so the search's Mode and patterns do not leak
                        // into any other instance's state.
                        Navigation nav = new Navigation(HostingEnvironment.MapPath("~"), contract.Account);
                        sDoc = nav.BuildXmlTree(contract);
                    }
                    else if (!string.IsNullOrEmpty(farmId))     //Search
                    {
                        WCFClient client = Common.GetWCFClient(farmId, "NavigationService");
                        client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                        {
                            sDoc = proxy.BuildXmlTree2(contract);
                        }
                        );
                    }
                }
                finally
                {
                    if (ctx != null)
                        ctx.Undo();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "BuildSearchTree: " + ex.ToString(), CoreCommon.NavigationSwitch);
            }
            return sDoc;
        }
        #endregion

        [Obsolete]
        private static string AddHomeFarmMessage(string sDoc) 
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(sDoc);
            XmlNode TopNode = xmldoc.FirstChild;
            TopNode.Attributes["name"].Value = TopNode.Attributes["name"].Value + " (" + xcAdminResources.HomeFarm + ")";
            sDoc = xmldoc.InnerXml;
            return sDoc;
        }

        /// <summary>
        /// Creates the XML element for one tree node by filling a PTTreeNode and letting it
        /// serialize itself. The cached argument only appears in the trace. iNodeId is always set
        /// to -1 and passed as the node's id, so every caller's ref id comes back as -1.
        /// </summary>
        public XmlElement createXMLNode(XmlDocument xmldoc, bool cached, string sName, string sURL, string sType,
                                        Guid guid, int iParentId, string actionId,
                                        Dictionary<string, string> auxResc, ref int iNodeId)
        {
            string strMsg = string.Format("CreateXMLNode, Cached={0}, Name={1}, Url={2}, Type={3}", cached, sName, sURL, sType);
            LoggingUtil.WriteMethodBeginTrace("CreateXMLNode", strMsg, NavigationTimingSwitch);
            WriteTrace(TraceLevel.Verbose, strMsg);

            // The ref id is reset before the tree node is constructed, so the node and the caller
            // see the same value.
            iNodeId = -1;
            PTTreeNode nd = new PTTreeNode(iNodeId, guid, sType, sName, sURL, iParentId, actionId);
            nd.auxRsc = auxResc;

            XmlElement xe = CreateXmlElement(xmldoc, nd);
            // Links the tree node to its element.
            nd.xmlNode = xe;
            LoggingUtil.WriteMethodEndTrace("CreateXMLNode", strMsg, NavigationTimingSwitch);
            return xe;
        }

        /// <summary>
        /// Static wrapper so other classes can create an element from an existing tree node without
        /// a Navigation instance.
        /// </summary>
        public static XmlElement CreateXmlElement(XmlDocument doc, PTTreeNode nd)
        {
            return nd.CreateXmlElement(doc);
        }

        public PTTreeNode getNodeInfo(XmlNode node)
        {
            // Parses an element's attributes back into a tree node with id -1. It returns a newly
            // constructed object, never null, so the null checks in callers are never reached.
            return new PTTreeNode(-1, node);
        }

        #region Content Population Functions

        /// <summary>
        /// Gets the child sites of a page (or siblings if necessary)
        /// </summary>
        /// <param name="node"></param>
        /// <param name="spsite"></param>
        /// <param name="iParentId"></param>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public bool getChildSites(XmlNode node, IxcCPWeb spsite, int iParentId, string sUser)
        {
            // Adds the child webs of a web under its node and returns whether any of them, or
            // anything below them, is accessible. Child webs come from the "WEB" plus site id plus
            // web id cache, or are enumerated, sorted and cached. Each web is evaluated through
            // EvaluateRights, which can recurse back here. Up to the limit, or during search,
            // accessible webs are appended directly; above it, WEBGROUPFOLDER range folders are
            // created.
            bool retVal = false;
            int shNav = 0;
            int iSiteNodeId = -1;
            int navLimit = NavigationLimit();
            List<string> lstWebNames = new List<string>();
            List<IxcCPWeb> lstWebs = new List<IxcCPWeb>();
            
            // The key combines the site collection and web ids, so PopulateWebFolder and later
            // calls reuse the same sorted list that the range indexes refer to.
            string cacheID = "WEB" + spsite.GetSiteId().ToString() + spsite.ID.ToString();
            object cachedList = CommonCore.xcCache.getStoredCacheObject(cacheID, false);
            if (cachedList != null)
            {
                lstWebs = cachedList as List<IxcCPWeb>;
            }
            else
            {
                // The root web is excluded from a web's children and disposed straight away.
                foreach (IxcCPWeb web in spsite.GetWebs())
                {
                    if (!web.IsRootWeb)
                    {
                        lstWebs.Add(web);
                    }
                    else
                    {
                        // Its undesirable to show root web of child site directory
                        web.Dispose();
                    }
                }
                // Sorting uses display names without counts, so the folder ranges and labels
                // follow the same order as the cached list.
                lstWebs.Sort(this.CompareName);
                // Store the information in the Cache
                CoreCommon.StoreInRefreshableCache(lstWebs, cacheID);
            }

            List<XmlNode> lstNodes = new List<XmlNode>();
            foreach (IxcCPWeb web in lstWebs)
            {
                XmlNode subsiteNode = createWebNode(node.OwnerDocument,
                                                    web, iParentId, out iSiteNodeId);                
                bool hasRights = false;
                // && binds tighter than ||, so lower items are evaluated during search, or for
                // business administrators when SHOWALLBASITES is "true".
                bool isNoPermSearchEnabled = isSearch || Belvovan.Lib.LibCommon.getAppSettings("SHOWALLBASITES").ToLower() == "true" && oUser.isUserBusinessAdministrator;
                // getLowerItems set to true makes EvaluateRights recurse into this web's own lists
                // and children, so the tree is walked to its full depth in those cases.
                bool getLower = EvaluateRights(web, subsiteNode, iSiteNodeId, sUser, ref hasRights, isNoPermSearchEnabled , false);
                retVal = retVal || hasRights || getLower;
                if (hasRights || getLower)
                {
                    string webName;
                    webName = GetDisplayName(web);
                    if (!web.IsRootWeb)
                    {
                        lstWebNames.Add(webName);
                        // Only non-root webs are collected; each accessible one is marked "unique"
                        // with the not-inherited icon, or "parent" when it inherits permissions.
                        string security = "unique";
                        if (!web.HasUniqueRoleAssignments)
                        {
                            security = "parent";
                        }
                        else
                        {
                            SetImage(subsiteNode, "_notinherited");
                        }
                        ((XmlElement)subsiteNode).SetAttribute("security", security);
                        lstNodes.Add(subsiteNode);
                    }
                }
                // Every web is disposed after evaluation, including those taken from the cache.
                web.Dispose();
            }

            // Example: limit 50 during search with 70 accessible webs: the first 50 are appended,
            // the 51st adds one "more" node, and oneAdded stops any further appends.
            if (navLimit >= lstWebNames.Count || isSearch)
            {
                bool oneAdded = true;
                foreach (XmlNode xn in lstNodes)
                {
                    if (oneAdded)
                    {
                        if (!isSearch || shNav < navLimit)
                        {
                            node.AppendChild(xn);
                            shNav++;
                        }
                        else
                        {
                            AddFakeNavNode(node, iParentId, xcAdminResources.Sites);
                            oneAdded = false;
                        }
                    }
                }
            }
            else
            {
                // Folder names come only from accessible webs, while the cache key points at the
                // full list, so a later PopulateWebFolder filters its range again.
                Folder folder = new Folder();
                folder.nameList = lstWebNames;
                folder.iNav = navLimit;
                folder.CacheID = cacheID;
                folder.xmldoc = node.OwnerDocument;
                folder.iWapNodeId = iParentId;
                folder.iCollNodeId = iSiteNodeId;
                folder.node = node;
                folder.folderType = "WEBGROUPFOLDER";
                folder.SiteId = spsite.GetSiteId();
                folder.WebId = spsite.ID;
                folder.topType = null;
                folder.Mode = null;
                folder.sUser = null;
                CreateFolders(folder);
            }
            return retVal;
        }

        /// <summary>
        /// Creates all needed lists from an incoming Navigation paramers
        /// </summary>
        public bool getLists(XmlNode node, IxcCPWeb spweb, int iParentId, string sUser, bool ShowGroupsNoPerms)
        {
            // Adds a web's groups, users and lists under its node and returns the group result.
            // Outside the modes that allow children, and for sites SPAccessA flags as bad, nothing
            // is added and false is returned.
            if (!IsModeValidToGetSiteChildren() || SPAccessA.IsBadSite(spweb))
            {
                return false;
            }
            // Spaces are encoded so the layouts page URLs built from this base are valid.
            string url = spweb.Url.Replace(" ", "%20");
            XmlNode childNode = null;
            int iListFolderNodeId = -1;
            string siteId = spweb.GetSiteId().ToString();
            Dictionary<string, string> auxRsc = null;
            SPUser spThisUser = null;
            bool hasRights = false;
            // True when no specific user is checked. It is passed by ref into
            // PopulateGroupsAndUsers, which may change it, and its final value decides whether
            // PopulateLists enumerates lists.
            bool skipAccessCheck = String.IsNullOrEmpty(sUser);

            if (SPAccessC.isClientOM)
            {
                // Under the client object model, the list folder node also carries the web's aux
                // values.
                auxRsc = ProtoActions.populateAuxRes(spweb);
            }

            // LIST and LIBONLY modes show only lists, so the group and user section is skipped for
            // them.
            if (Mode != "LIST" && Mode != "LIBONLY")
            {
                #region User and Group Management

                if (CanAddGroups(spweb))
                {
                    PopulateGroupsAndUsers(node, spweb, iParentId, sUser, url, ref skipAccessCheck, ref spThisUser, ref hasRights, ShowGroupsNoPerms);
                }
                // User management modes stop after groups and users and never list lists.
                if (isUserManagementMode())
                {
                    return hasRights;
                }
                #endregion User and Group Management
            }

            #region Lists

            // Traced for LIST mode: isUserManagementMode is true, so no Lists folder is created
            // and lists go directly under the web node.
            if (!isUserManagementMode())
            {
                if (spweb.ListCount() > 0)
                {
                    // The count is added to the folder name except under the client object model.
                    string sName = SPAccessC.isClientOM ? xcAdminResources.Lists : AddCount2Name(xcAdminResources.Lists, spweb.ListCount());
                    childNode = createXMLNode(node.OwnerDocument, false, sName, url + "/_layouts/mcontent.aspx",
                                                                    "FOLDER", spweb.ID, iParentId, siteId, auxRsc, ref iListFolderNodeId);
                    node.AppendChild(childNode);
                }
            }
            else
            {
                // Lists are attached directly to the web node, with the web's id as their parent
                // id.
                childNode = node;
                iListFolderNodeId = iParentId;
            }

            PopulateLists(node, spweb, skipAccessCheck, childNode, iListFolderNodeId, spThisUser);

            #endregion Lists

            return hasRights;
        }

        /// <summary>
        /// Builds the GROUPFOLDER with SharePoint groups (up to SPGROUPCAP) and each group's
        /// members, adds domain-group entries from the web's users, and builds a USERFOLDER of
        /// users. It returns whether any group node was added. The hasRights ref is OR-ed with each
        /// PopulateUsers result, so it becomes true once the checked user is found anywhere.
        /// </summary>
        private bool PopulateGroupsAndUsers(XmlNode node, IxcCPWeb spweb, int iParentId, string sUser, string EncodedURL, ref bool hasRights,
            ref SPUser spThisUser, ref bool groupsAdded, bool ShowGroupsNoPerms)
        {
            if (Mode != "LIST" && Mode != "LIBONLY")
            {
                int adUserCount = 0;
                bool foundADGroup = false;
                IxcCPUserCollection lstUsers;
                List<IxcCPGroup> lstGroups = new List<IxcCPGroup>();
                if (ShowGroupsNoPerms)
                {
                    // Groups without permissions can only be read through the SharePoint web, so
                    // spweb must be a CPWeb here; each group is wrapped in CPGroup.
                    List<SPGroup> noPermGroups = Common.GetGroupsIncludingNoPerms(((CPWeb)spweb).GetWeb());
                    if (lstGroups != null)
                    {
                        foreach (SPGroup group in noPermGroups)
                        {
                            lstGroups.Add(new CPGroup(group));
                        }
                    }
                }
                else
                {
                    lstGroups = spweb.GetGroups().ToList<IxcCPGroup>();
                }
                lstUsers = spweb.GetUsers();
                // Domain groups among the web's users are counted so the group folder can include
                // them and the users folder count can exclude them.
                foreach (IxcCPUser cpUser in lstUsers)
                {
                    if (cpUser.IsDomainGroup)
                    {
                        foundADGroup = true;
                        adUserCount++;
                    }
                }
                if (lstGroups.Count > 0 || foundADGroup)
                {
                    bool canAddGroups = CanAddGroups(spweb);
                    int iListFolderNodeId = -1;
                    XmlNode groupFolderNode = null;
                    // In USERMGMNTGROUP mode, groups go directly under the web node without a
                    // folder.
                    if (Mode != "USERMGMNTGROUP")
                    {
                        string sName = xcAdminResources.Groups;
                        if (Mode == "USERMGMNTGROUP" && spweb.IsRootWeb)
                        {
                            sName = xcAdminResources.SiteGroups;
                        }
                        groupFolderNode = createXMLNode(node.OwnerDocument, false,
                                                         AddCount2Name(sName, lstGroups.Count + adUserCount), EncodedURL + "/_layouts/groups.aspx",
                                                         "GROUPFOLDER", spweb.ID, iParentId, "", null, ref iListFolderNodeId);
                        // The folder is built regardless, but it is attached only where groups are
                        // defined: the root web, webs with unique permissions, or CHILD mode.
                        if (canAddGroups)
                            node.AppendChild(groupFolderNode);
                    }
                    else
                    {
                        iListFolderNodeId = iParentId;
                        groupFolderNode = node;
                    }
                    // Check whether to show groups with no permissions
                    int groupLimit = NavigationSPGroupUserLimit("SPGROUPCAP");
                    // Counts groups actually added, so the group limit applies to displayed groups
                    // and not to the ones the filter skipped.
                    int iFlag = 0;
                    XmlNode childNodeGroup = null;
                    int iGroup = -1;
                    if (canAddGroups)
                    {
                        foreach (IxcCPGroup spgroup in lstGroups)
                        {
                            string sType = "GROUP";
                            string sName = spgroup.GetDisplayName(true);
                            // In user management modes with a group pattern, only groups whose
                            // lowercased name contains it are shown; for example, the pattern
                            // "owner" matches a group named "Site Owners".
                            if (!isUserManagementMode() || string.IsNullOrEmpty(sGroupP) ||
                                (sName.ToLower().IndexOf(sGroupP) >= 0))
                            {
                                Dictionary<string, string> auxRscp = ProtoActions.populateAuxRes(spweb);
                                // The group id travels in aux so actions on the node can target
                                // that group.
                                auxRscp.Add("GroupId", spgroup.ID.ToString());
                                childNodeGroup = createXMLNode(node.OwnerDocument, false, sName,
                                                         EncodedURL + "/_layouts/people.aspx?MembershipGroupId=" + spgroup.ID, sType, Guid.Empty,
                                                         iListFolderNodeId, "", auxRscp, ref iGroup);
                                groupFolderNode.AppendChild(childNodeGroup);
                                if (!groupsAdded)
                                    groupsAdded = true;
                                IxcCPUserCollection lstIUCurUsers = spgroup.GetUsers();
                                // Group members are listed only outside user management modes, and
                                // finding the checked user among them counts as rights.
                                if (!isUserManagementMode())
                                    hasRights = hasRights | PopulateUsers(childNodeGroup, spweb, lstIUCurUsers, iGroup, sUser, out spThisUser, true, true);
                                iFlag++;
                            }
                            if (iFlag >= groupLimit)
                                break;
                        }
                    }

                    // Domain groups are listed as entries in the group folder; with isGroup true
                    // and isGroupUsers false, PopulateUsers adds only the domain groups.
                    if (adUserCount > 0
                        && !isUserManagementMode())
                    {
                        hasRights = hasRights | PopulateUsers(groupFolderNode, spweb, lstUsers, iGroup, sUser, out spThisUser, true, false);
                        if (!groupsAdded)
                            groupsAdded = true;
                    }
                }

                // User management modes report only whether groups were added and skip the users
                // folder.
                if (isUserManagementMode())
                {
                    return groupsAdded;
                }

                // The folder's count excludes domain groups. It is always populated, so rights are
                // evaluated, but it is attached only in CHILD mode, on the root web or on webs
                // with unique permissions.
                if (lstUsers.Count() > 0)
                {
                    int iUsersNode = -1;
                    XmlNode usersNode = createXMLNode(node.OwnerDocument, false,
                                                     AddCount2Name(xcAdminResources.Users, lstUsers.Count() - adUserCount), EncodedURL + "/_layouts/user.aspx",
                                                     "USERFOLDER", spweb.ID, iParentId, "", null, ref iUsersNode);
                    if (Mode == "CHILD" || spweb.IsRootWeb || spweb.HasUniqueRoleAssignments)
                        node.AppendChild(usersNode);
                    hasRights = hasRights | PopulateUsers(usersNode, spweb, lstUsers, iUsersNode, sUser, out spThisUser, false, false);
                }
            }
            return groupsAdded;
        }

        /// <summary>
        /// Groups are shown in CHILD mode, on root webs and on webs with unique permissions; for
        /// inheriting webs they would repeat the parent's groups.
        /// </summary>
        public bool CanAddGroups(IxcCPWeb spweb)
        {
            return ((Mode == "CHILD") || (spweb != null && (spweb.IsRootWeb || spweb.HasUniqueRoleAssignments)));
        }

        /// <summary>
        /// Modes in which a site's groups, users and lists may be expanded.
        /// </summary>
        public bool IsModeValidToGetSiteChildren()
        {
            return (Mode == "NAVIGATION" || Mode == "USERMGMNTGROUP" || Mode == "CHILD" || Mode == "LIST" || Mode == "LIBONLY");
        }

        public void PopulateLists(XmlNode node, IxcCPWeb spweb, bool hasRights, XmlNode listFolderNode, int iListFolderNodeId, SPUser spThisUser)
        {
            // Adds a web's non-hidden lists under listFolderNode, directly up to the limit or as
            // LISTGROUPFOLDER range folders above it. It then removes an empty folder or updates
            // its count label. The hasRights argument gates the whole enumeration.
            if (spweb.ListCount() > 0)
            {
                Guid siteId = spweb.GetSiteId();
                List<string> lstListNames = new List<string>();
                if (hasRights)
                {
                    // The same key PopulateListFolder reads, so folder ranges index the same
                    // sorted list.
                    string cacheID = "LIST" + siteId.ToString() + spweb.ID.ToString();
                    object cachedList = CommonCore.xcCache.getStoredCacheObject(cacheID, false);
                    int navLimit = NavigationLimit();
                    int iFlag = 0;
                    bool hasListAlreadyInCache = false;
                    List<IxcCPList> lstLists = new List<IxcCPList>();
                    
                    // From SPV15 on, LIBONLY mode under pure SharePoint always re-reads the lists
                    // instead of trusting the cache.
                    if (cachedList == null || ((Belvovan.SPAccessCore.SPVersion.Version >= Belvovan.SPAccessCore.SPVersion.SPV15) && (mode == "LIBONLY") && CoreCommon.isPureSP))
                    {
                        foreach (IxcCPList list in spweb.Lists)
                        {
                            if (!list.Hidden)
                            {
                                // Counts non-hidden lists so the limit test matches what would be
                                // shown.
                                iFlag++;
                                lstLists.Add(list);
                            }
                        }
                        lstLists.Sort(this.CompareName);
                    }
                    else
                    {
                        hasListAlreadyInCache = true;
                        lstLists = (List<IxcCPList>)cachedList;
                        iFlag = lstLists.Count;
                    }
                    // Example: limit 50 with 30 visible lists gives direct nodes; with 80 it gives
                    // folders built from the list names (only libraries in LIBONLY mode).
                    if (navLimit >= iFlag)
                    {
                        CreateListNodes(lstLists, spThisUser, spweb, node, listFolderNode, iListFolderNodeId);
                    }
                    else
                    {
                        int iCollNodeId = -1;
                        foreach (IxcCPList li in lstLists)
                        {
                            if (!li.Hidden)
                            {
                                if ((mode != "LIBONLY") || ((mode == "LIBONLY") && li.isLibrary()))
                                {
                                    string name = GetDisplayName(li);
                                    lstListNames.Add(name);
                                }
                            }
                        }
                        Folder folder = new Folder();
                        folder.nameList = lstListNames;
                        folder.iNav = navLimit;
                        folder.CacheID = cacheID;
                        folder.xmldoc = node.OwnerDocument;
                        folder.iWapNodeId = iListFolderNodeId;
                        folder.iCollNodeId = iCollNodeId;
                        folder.node = listFolderNode;
                        folder.folderType = "LISTGROUPFOLDER";
                        folder.SiteId = siteId;
                        folder.WebId = spweb.ID;
                        folder.topType = null;
                        folder.Mode = null;
                        folder.sUser = null;
                        CreateFolders(folder);
                    }
                    // A freshly built list is cached for PopulateListFolder and later calls; a
                    // list taken from the cache is not stored again.
                    if (!hasListAlreadyInCache)
                    {
                        // Store the information in the Cache
                        CoreCommon.StoreInRefreshableCache(lstLists, cacheID);
                    }
                }

                // An empty folder is removed only when it is a separate child of the web node; in
                // LIST mode the folder is the web node itself and is kept. Otherwise, when counts
                // are enabled and the number shown differs from the web's list count, the label is
                // rewritten with the number of folder names, or with the number of child nodes
                // when no folders were made.
                if (listFolderNode.ChildNodes.Count == 0
                    && listFolderNode.ParentNode == node)
                {
                    node.RemoveChild(listFolderNode);
                }
                else if ((mode != "LIST") && AddCount
                    && (listFolderNode.ChildNodes.Count != spweb.ListCount()))
                {
                    ((XmlElement)listFolderNode).SetAttribute("name",
                        AddCount2Name(xcAdminResources.Lists, (lstListNames.Count > 0) ? lstListNames.Count : listFolderNode.ChildNodes.Count));
                }
            }
        }

        /// <summary>
        /// Turns each list into a LIST or LIB node that links to its default view, after a security
        /// check. It copies the farm, web application, web and site names from the nearest WEB
        /// ancestor, adds an edit URL and image, and disables the node when the user cannot view
        /// items. In LIBONLY mode it adds library folders. One failing list is logged and skipped
        /// without stopping the rest.
        /// </summary>
        public void CreateListNodes(List<IxcCPList> mySPList, SPUser spThisUser, IxcCPWeb spweb,
            XmlNode node, XmlNode listFolderNode, int iListFolderNodeId)
        {
            Uri myURI = new Uri(spweb.Url);
            // The default view URL is appended to the scheme, host and port of the web's URL.
            string sPrefix = myURI.GetLeftPart(System.UriPartial.Authority);
            foreach (IxcCPList list in mySPList)
            {
                try
                {
                    // Check for list permission
                    if ((mode != "LIBONLY") || ((mode == "LIBONLY") && list.isLibrary()))
                    {
                        // The final flag makes the check behave as in navigation or report mode;
                        // isUserSCAdmin and the current user feed the same check.
                        if (Bridge.DetailsA.CheckListSecurity(ref spThisUser, list, isUserSCAdmin, oUser, sCurrentUser, isNavigationMode() || isReportMode()))
                        {
                            int iListNodeId = -1;
                            string sType = "LIST";
                            string name = GetDisplayName(list);
                            if (list.isLibrary())
                            {
                                sType = "LIB";
                            }
                            XmlNode childNode = createXMLNode(node.OwnerDocument, false, name,
                                                         sPrefix + list.DefaultViewUrl, sType, list.ID,
                                                         iListFolderNodeId, "", null, ref iListNodeId);
                            PTTreeNode nd = getNodeInfo(childNode);
                            bool hasAttributes = AddAttributesFromParentWeb(node, nd);
                            // Top attributes are added from the web, and their overwrite flag is
                            // the inverse of whether a WEB ancestor already supplied the names.
                            Core.Logic.Selection.SelectionCommon.AddTopAttribites(nd, spweb, !hasAttributes);
                            // The edit link targets the list settings page with the list id in
                            // braces, built from the space-encoded web URL.
                            nd.setProp("EditURL", spweb.Url.Replace(" ", "%20") + "/_layouts/ListEdit.aspx?List={" + list.ID.ToString() + "}");
                            // Aux is re-serialized after the changes, because the element was
                            // created before they were made.
                            childNode.Attributes["aux"].Value = nd.getAux();
                            if (!string.IsNullOrEmpty(list.ImageUrl))
                            {
                                // List images are made absolute by prefixing CPURL, which
                                // SetCurrentUser or the caller set.
                                nd.image = CPURL + list.ImageUrl;
                                childNode.Attributes["image"].Value = nd.image;
                            }
                            // && binds tighter than ||: the node is disabled when a known user
                            // lacks ViewListItems on the SharePoint list, or, under the client
                            // object model, when the current user lacks it.
                            if (spThisUser != null && !((CPList)list).GetList().DoesUserHavePermissions(spThisUser, SPBasePermissions.ViewListItems) || SPAccessC.isClientOM && !Bridge.DetailsA.DoesUserHavePermission(list, SPBasePermissions.ViewListItems))
                            {
                                SetNodeDisabled(childNode);
                            }
                            if (mode == "LIBONLY")
                            {
                                // When cached folders can reach their library, the folder subtree
                                // is rebuilt and its XML is stored on the list object for reuse.
                                if (HasCachedFolderWithDocumentLibrary(list.RootFolder))
                                {
                                    AddSubFolders(list.RootFolder, childNode, iListNodeId, spweb);
                                    list.XMLfolders = childNode.OuterXml;
                                }
                                else if (!String.IsNullOrEmpty(list.XMLfolders))
                                {
                                    // Otherwise the previously stored folder XML is imported into
                                    // this document and replaces the new node, so the library
                                    // keeps its folders.
                                    XmlDocument doc = new XmlDocument();
                                    doc.LoadXml(list.XMLfolders);
                                    XmlNode docNode = doc.DocumentElement;
                                    childNode = listFolderNode.OwnerDocument.ImportNode(docNode, true);
                                }
                            }
                            listFolderNode.AppendChild(childNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The detailed message is used only when both titles can be read; otherwise a
                    // generic message is logged.
                    if (list != null && !string.IsNullOrEmpty(list.Title) && spweb != null && !string.IsNullOrEmpty(spweb.Title))
                        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error in Create List Nodes: '{0}' in web: '{1}' - '{2}' - '{3}'", list.Title, spweb.Title, ex.Message, ex.StackTrace),
                            CoreCommon.NavigationSwitch);
                    else
                        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error creating list nodes: '{0}' - '{1}'", ex.Message, ex.StackTrace),
                            CoreCommon.NavigationSwitch);
                }
            }
        }

        private bool HasCachedFolderWithDocumentLibrary(IxcCPFolder parentFolder)
        {
            try
            {
                // Returns true when the first subfolder's containing library can be read without
                // an exception, meaning the folder objects are still usable. No subfolders, or any
                // exception, gives false.
                List<IxcCPFolder> subFolders = parentFolder.GetSubFolders();
                if (subFolders.Count > 0)
                {
                    var folderDocumentLibrary = subFolders[0].ContainingDocumentLibrary;
                    return true;
                }
            }
            catch (Exception exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Error getting folders of SP list '{0}' from Cache object: '{1}' - '{2}'",
                    parentFolder.URL, exception.Message, exception.StackTrace), CoreCommon.NavigationSwitch);
            }
            return false;
        }

        #endregion Content Population Fucntions

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release; the flag only makes repeated Dispose calls return at once.
        /// </summary>
        protected virtual void Dispose(bool cleanAll)
        {
            if (disposed) return;
            disposed = true;
        }

        bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region helper functions
        /// <summary>
        /// Adds a collection to the list when trimming is postponed for a
        /// non-business-administrator, or when it is processable. The return value is the enabled
        /// flag, which stays false on the postponed path because no check runs there.
        /// </summary>
        public bool AddCollectionToProcessingList(IxcCPSite spSiteColl, List<IxcCPSite> sites, string sUser)
        {
            string sTitle;
            bool enabled = false;
            if (((PostponeSecuritytrim && (!oUser.isUserBusinessAdministrator)) || isCollectionProcessable(spSiteColl, sUser, out sTitle, out enabled)))
            {
                sites.Add(spSiteColl);
            }
            return enabled;
        }

        /// <summary>
        /// Decides whether a site collection belongs in the navigation and whether it is shown
        /// enabled. Under the client object model the caller must be a site collection
        /// administrator. Locked or content-locked sites are never enabled. Normal users are
        /// enabled through ShowAsEnabled, and business administrators through BAAccessibleSC. When
        /// it returns false it disposes the root web and the site, so callers must not use the site
        /// afterwards.
        /// </summary>
        public bool isCollectionProcessable(IxcCPSite spSiteColl, string sUser, out string sTitle, out bool isEnabled)
        {
            LoggingUtil.WriteMethodBeginTrace("IsCollectionProcessable", string.Format("Site: {0}, User: {1}", spSiteColl.Url, sUser), NavigationTimingSwitch);
            CPLock cpLock = 0;
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - processing " + spSiteColl.Url, Navigation.NavigationTimingSwitch);
            if (SPAccessC.isClientOM && (!Details.Details1.isUserSCAdmin(spSiteColl.RootWeb, sCurrentUser)))
            {
                sTitle = "";
                isEnabled = false;
                return false;
            }
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - before GetSiteCollectionNameAndLock ", Navigation.NavigationTimingSwitch);
            string lockedBy;
            sTitle = SPAccessA.GetSiteCollectionNameAndLock(spSiteColl, out cpLock, out lockedBy, true);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - after GetSiteCollectionNameAndLock " + sTitle + " lock " + lockedBy, Navigation.NavigationTimingSwitch);
            // addIt means the site is not locked in any way that hides it.
            bool addIt = ((cpLock != CPLock.Locked) && (cpLock != CPLock.ContentLocked));
            isEnabled = false;
            if (!oUser.isUserBusinessAdministrator)
            {
                isEnabled = SPAccessC.isClientOM || (addIt && ShowAsEnabled(spSiteColl.RootWeb, sUser, null));
            }
            else
            {
                if (addIt)
                    isEnabled = BAAccessibleSC.Contains(spSiteColl.ID);
            }
            // Example: a farm administrator who is not a business administrator, with a locked
            // site: in NAVIGATION mode this returns true and the site is shown disabled; in SITE
            // mode it returns false. A normal user during search always gets true.
            bool retVal = ((isSearch && !oUser.isUserBusinessAdministrator) || isEnabled
                    || (oUser.isUserFarmAdministrator && (Mode == "NAVIGATION") && (!oUser.isUserBusinessAdministrator))
                    || (addIt && oUser.isUserFarmAdministrator && (Mode == "SITE") && (!oUser.isUserBusinessAdministrator)));
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "IsCollectionProcessible - processing " + spSiteColl.Url + " returns: " + retVal, Navigation.NavigationTimingSwitch);

            LoggingUtil.WriteMethodEndTrace("IsCollectionProcessable", string.Format("Site: {0}, User: {1}", spSiteColl.Url, sUser), NavigationTimingSwitch);
            if (retVal)
            {
                return true;
            }
            if (spSiteColl.RootWeb != null)
                spSiteColl.RootWeb.Dispose();
            spSiteColl.Dispose();
            return false;
        }


        public bool IsSiteCollectionProcessable(SPSiteContainer spSiteColl, string sUser,
            out string sTitle, out bool isEnabled)
        {
            // A container with no SharePoint site is rejected with an empty title.
            if (spSiteColl.Site != null)
            {
                CPSite cpSite = new CPSite(spSiteColl.Site);
                return isCollectionProcessable(cpSite, sUser, out sTitle, out isEnabled);
            }
            else
            {
                sTitle = "";
                isEnabled = false;
                return false;
            }
        }

        /// <summary>
        /// Decides whether a business administrator may see a child web by building a throwaway
        /// node and running EvaluateRights on it. Lower items are evaluated only during search. Any
        /// rights found are OR-ed into hasRights.
        /// </summary>
        private bool IsWebAccessableForBusinessAdmins(XmlNode node, string sUser, ref bool hasRights,
            ref int iSiteNodeId, int iParentId, IxcCPWeb spWeb)
        {
            XmlNode subsiteNode = createWebNode(node.OwnerDocument, spWeb, iParentId, out iSiteNodeId);
            bool hasRightsItself = false;
            bool getLower = EvaluateRights(spWeb, subsiteNode, iSiteNodeId, sUser,
                                           ref hasRightsItself, isSearch, false);
            hasRights = hasRights || hasRightsItself || getLower;
            if (hasRightsItself || getLower)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursively adds a library's user folders as FOLDER nodes, using a fixed icon and names
        /// copied from the web. The recursion depth equals the folder depth. A subfolder named "1"
        /// directly under the root of a library whose AddFolder1 is set is not shown; its children
        /// are lifted to the current level.
        /// </summary>
        private void AddSubFolders(IxcCPFolder parentFolder, XmlNode node, int parentNodeId, IxcCPWeb web)
        {
            List<IxcCPFolder> subFolders = parentFolder.GetSubFolders();
            IxcCPList parentList = parentFolder.GetParentList();
            foreach (IxcCPFolder folder in subFolders)
            {
                if ((folder.GetParentFolder() != null)
                        && parentList.AddFolder1() && parentList.isLibrary()
                        && (folder.URL == parentList.RootFolder.URL + "/1"))
                {
                    AddSubFolders(folder, node, parentNodeId, web);
                }
                else if (folder.IsUserFolder())
                {
                    // The folder guid is the containing list's id, and the URL joins the web URL
                    // with the folder's relative URL.
                    int iList = -1;
                    XmlNode childNode = createXMLNode(node.OwnerDocument, false, folder.Name, web.Url + "/" + folder.URL, "FOLDER", folder.ParentListId,
                                                        parentNodeId, "", null, ref iList);
                    PTTreeNode ptnode = getNodeInfo(childNode);
                    Core.Logic.Selection.SelectionCommon.AddTopAttribites(ptnode, web);
                    ptnode.image = "/_layouts/belvovan/images/Folder.png";
                    childNode.Attributes["image"].Value = ptnode.image;
                    AddAttributesFromParentWeb(node, ptnode);
                    childNode.Attributes["aux"].Value = ptnode.getAux();
                    node.AppendChild(childNode);
                    // Recurses with the new node as parent, so nested folders appear nested.
                    AddSubFolders(folder, childNode, iList, web);
                }
            }
        }

        public bool AddAttributesFromParentWeb(XmlNode node, PTTreeNode nd)
        {

            if (node != null)
            {
                // The search starts at node itself and walks up through its ancestors. The first
                // WEB node supplies the farm, web application, web and site names, and false means
                // no WEB ancestor exists.
                for (XmlNode parentNode = node; parentNode != null; parentNode = parentNode.ParentNode)
                {
                    PTTreeNode ptTemp = getNodeInfo(parentNode);
                    if (ptTemp.type == "WEB")
                    {
                        nd.FARMNAME = ptTemp.FARMNAME;
                        nd.WAPNAME = ptTemp.WAPNAME;
                        nd.WEBNAME = ptTemp.WEBNAME;
                        nd.SITENAME = ptTemp.SITENAME;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool PopulateUsers(XmlNode node, IxcCPWeb spweb, IxcCPUserCollection iUsers, int iParentId, string sUser,
            out SPUser spuserout1, bool isGroup, bool isGroupUsers)
        {
            // Adds user or group nodes under node and returns whether the checked user was found.
            // It returns true immediately when no user is given. spuserout1 receives the
            // SharePoint user found by the match under the server object model, and is null
            // otherwise. At most SPUSERCAP nodes are added.
            bool hasRights = String.IsNullOrEmpty(sUser);
            SPUser spThisUser = null;
            string EncodedURL = spweb.Url.Replace(" ", "%20");
            int userLimit = NavigationSPGroupUserLimit("SPUSERCAP");
            int usersShown = 0;
            Dictionary<string, string> auxRsc = null;
            auxRsc = ProtoActions.populateAuxRes(spweb);

            foreach (IxcCPUser user in iUsers)
            {
                int iUser = -1;
                //convert to a declaimmed name. AND extract claim value for claims spec....
                string displayLogin;
                string sType = "";
                bool found = false;

                // Domain groups are typed GROUP and everything else USER; this drives which nodes
                // are created below.
                if (user.IsDomainGroup)
                    sType = "GROUP";
                else
                    sType = "USER";
                if (!hasRights)
                {
                    // isItMe compares the login with the checked user and their groups; only the
                    // "G" and "U" results count as a match.
                    string sMatch = Core.Logic.Operations.PermissionsOperationBase.isItMe(user.Login, sUser, hshGroups);
                    found = (sMatch == "G" || sMatch == "U");
                    CPUser cpUser = user as CPUser;
                    if (user.IsDomainGroup)
                    {
                        // For domain groups only the first match is kept; for users every match
                        // overwrites spThisUser.
                        if (found && (spThisUser == null)
                            && (!SPAccessC.isClientOM))
                        {
                            spThisUser = cpUser.GetUser();
                        }
                        hasRights = hasRights || found;
                    }
                    else
                    {
                        hasRights = hasRights || found;
                        if (found && (!SPAccessC.isClientOM))
                        {
                            spThisUser = cpUser.GetUser();
                        }
                    }
                }
                XmlNode childNode = null;
                
                displayLogin = string.Empty;
                // With ADFS the raw login is shown; otherwise the claim prefix is removed. Domain
                // groups always show their name.
                if (SPAccessC.IsADFSEnable())
                {
                    displayLogin = user.Login;
                }
                else
                {
                    displayLogin = CoreSPCompatible.DeClaimName(null, user);
                }

                if (user.IsDomainGroup)
                {
                    displayLogin = user.Name;
                }
                // Entries listed in a group folder become USER-typed nodes. A plain users list
                // adds only non-group entries, and isGroupUsers adds every member with its own
                // type.
                if (isGroup && sType == "GROUP")
                {
                    childNode = createXMLNode(node.OwnerDocument, false, displayLogin, EncodedURL + "/_layouts/useredit.aspx?ID=" + user.ID,
                                                       "USER", Guid.Empty, iParentId, "", auxRsc, ref iUser);
                    node.AppendChild(childNode);
                }
                else if ((sType != "GROUP" && !isGroup) || isGroupUsers)
                {
                    childNode = createXMLNode(node.OwnerDocument, false, displayLogin, EncodedURL + "/_layouts/useredit.aspx?ID=" + user.ID,
                                                       sType, Guid.Empty, iParentId, "", auxRsc, ref iUser);
                    node.AppendChild(childNode);
                }
                else
                {
                    // Skipped entries are decremented here and incremented below, so only added
                    // nodes count toward the limit.
                    usersShown--;
                }
                usersShown++;
                // Example: with SPUSERCAP set to 100, the loop stops after the hundredth added
                // node; a cap that is unset or 0 means int.MaxValue, so everything is added.
                if (usersShown >= userLimit)
                {
                    break;
                }
            }
            spuserout1 = spThisUser;
            WriteTrace(TraceLevel.Verbose, "PopulateUsers: User=" + sUser + ",Node=" + node.Value + ", hasRights=" + hasRights);
            return hasRights;
        }

        /// <summary>
        /// Creates a WEB node; root webs get the root-site name, the root icon and "unique"
        /// security, because a root web always defines its own permissions.
        /// </summary>
        public XmlNode createWebNode(XmlDocument doc, IxcCPWeb spweb, int iParentId, out int iSiteNodeId)
        {
            string EncodedURL = spweb.Url;
            Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(spweb);
            iSiteNodeId = -1;
            string webName = GetDisplayName(spweb);
            if (spweb.IsRootWeb) webName = ReportsCommon.GetRootSiteName(webName);
            XmlNode TopNode = createXMLNode(doc, false, webName, EncodedURL, "WEB", spweb.ID,
                                            iParentId, "", auxRsc, ref iSiteNodeId);
            if (spweb.IsRootWeb)
            {
                SetImage(TopNode, "_root");
                ((XmlElement)TopNode).SetAttribute("security", "unique");
            }
            return TopNode;
        }

        /// <summary>
        /// Shorthand that never applies security trimming.
        /// </summary>
        public bool AddSiteCollections(List<IxcCPSite> sites, XmlDocument xmldoc,
          XmlNode node, int iWapNodeId,
          string sUser, bool isFullDiscovery, bool isSearchTree,
          bool blnIsShowGroupsWithOutPerms)
        {
            return AddSiteCollections(sites, xmldoc, node, iWapNodeId, sUser, isFullDiscovery, isSearchTree,
                        blnIsShowGroupsWithOutPerms, false);
        }

        /// <summary>
        /// Adds SITE nodes for each listed collection. Each site is reopened in the working zone,
        /// its title and lock are read, and the node is built; whether it is added depends on the
        /// user check, the mode, search and the business-admin list. During search it stops at the
        /// limit with a "more" node. Every listed site is disposed whether or not it was added.
        /// </summary>
        public bool AddSiteCollections(List<IxcCPSite> sites, XmlDocument xmldoc,
          XmlNode node, int iWapNodeId,
          string sUser, bool isFullDiscovery, bool isSearchTree,
          bool blnIsShowGroupsWithOutPerms, bool doSecurityTrim)
        {
            LoggingUtil.WriteMethodBeginTrace("AddSiteCollections", string.Empty, NavigationTimingSwitch);
            int iCountSC = 0;
            // sCheck is true when a specific user is checked; in that case sites are added only
            // through PopulateSiteNode's result.
            bool sCheck = !String.IsNullOrEmpty(sUser);
            bool retVal = !sCheck;
            string sActualUrl = "";
            int navLimit = NavigationLimit();
            foreach (IxcCPSite listedSite in sites)
            {
                try
                {
                    retVal = false;
                    sActualUrl = listedSite.Url;
                    // Full discovery can select a different working zone, so site URLs match the
                    // zone being discovered.
                    CPURLZone zone = SPAccessC.GetCPURLZone(SPAccessC.GetWorkingZone(isFullDiscovery));
                    using (IxcCPSite spSiteColl = SPAccessA.GetSite(listedSite, zone))
                    {
                        #region Add Site Collection
                        // Outside search there is no cap; during search, the site after the limit
                        // triggers the "more" node instead.
                        if (!isSearch || iCountSC < navLimit)
                        {
                            WriteTrace(TraceLevel.Verbose, "AddSiteCollections - processing " + spSiteColl.Url);
                            CPLock cpLock;
                            string sTitle;
                            string sSiteName = SPAccessA.GetSiteCollectionNameAndLock(spSiteColl, out cpLock, out sTitle, true);
                            CPSite cpSite = spSiteColl as CPSite;
                            if (cpSite != null)
                                cpSite.GetSPSite().CatchAccessDeniedException = false;
                            Dictionary<string, string> auxRsc = ProtoActions.populateAuxRes(spSiteColl);
                            int iNav = -1;
                            string url = spSiteColl.Url;
                            XmlElement sc = createXMLNode(xmldoc, false, sSiteName, url, "SITE", spSiteColl.ID, iWapNodeId,
                               "", auxRsc, ref iNav);
                            bool locked = ((cpLock == CPLock.Locked) || (cpLock == CPLock.ContentLocked));
                            if (locked)
                            {
                                sc.SetAttribute("Locked", sTitle);
                            }
                            // With no specific user and an unlocked site, the node is added by
                            // default unless a branch below changes that.
                            bool addSiteNode = !sCheck && !locked;
                            // With doSecurityTrim true every per-site check is skipped and only
                            // the default applies; PopulateWAPNode and
                            // PopulateSiteCollectionFolder use this when trimming is postponed.
                            if (!doSecurityTrim)
                            {
                                // When its searching to populate the entire tree for HGA lets just walk thru everything
                                if (!locked || ((Mode == "NAVIGATION" && !isSearch)))
                                {
                                    using (IxcCPWeb rootWeb = spSiteColl.RootWeb)
                                    {
                                        // With a specific user or full discovery outside a search
                                        // tree, or with full discovery in a search tree during
                                        // search or CHILD mode, the site's whole subtree is
                                        // populated and its result decides whether it is added.
                                        if ((!isSearchTree && (isFullDiscovery || sCheck)) || ((isSearchTree && isFullDiscovery) && (isSearch || Mode == "CHILD")))
                                        {
                                            addSiteNode = EnvSpecificNav.PopulateSiteNode(sUser, sc, null, blnIsShowGroupsWithOutPerms);

                                            // Locked sites, and sites the current user cannot
                                            // reach in CHILD or SITE mode, are disabled, but only
                                            // when building a search tree.
                                            bool setSiteDisabled = (locked
                                                || ((Mode == "CHILD" || Mode == "SITE") && !Bridge.DetailsA.isSiteAccessible(rootWeb, sCurrentUser, false, false, false, false)));
                                            if (isSearchTree)
                                            {
                                                if (setSiteDisabled)
                                                {
                                                    SetNodeDisabled(sc);
                                                }
                                            }
                                        }
                                        else if (Mode == "NAVIGATION" && WebAllowedBySearch(rootWeb))
                                        {
                                            // In navigation, a normal user needs an unlocked site
                                            // that is enabled (always under the client object
                                            // model), and a business administrator needs it in
                                            // BAAccessibleSC. A node that fails is disabled but
                                            // may still be added by the rule below.
                                            addSiteNode = !locked &&
                                                ((!oUser.isUserBusinessAdministrator
                                                && (SPAccessC.isClientOM || ShowAsEnabled(rootWeb, sUser, sc)))
                                            || (oUser.isUserBusinessAdministrator && this.BAAccessibleSC.Contains(spSiteColl.ID)));
                                            if (!addSiteNode)
                                            {
                                                SetNodeDisabled(sc);
                                            }
                                            // Farm administrators still get disabled sites when
                                            // SUPERADMIN is "true" in NAVIGATION mode or reporting
                                            // SITE mode, and locked sites in SITE mode.
                                            addSiteNode = (addSiteNode ||
                                                (oUser.isUserFarmAdministrator && LibCommon.getAppSettings("SUPERADMIN").Trim().ToUpper() == "TRUE" &&
                                                ((Mode == "NAVIGATION" || (Mode == "SITE" && IsReport)))
                                                || (locked && oUser.isUserFarmAdministrator && Mode == "SITE")));
                                        }
                                    }
                                }
                            }
                            // A null parent makes the site the document element, which works only
                            // for the first site added.
                            if (addSiteNode)
                            {
                                if (node != null)
                                    node.AppendChild(sc);
                                else
                                    xmldoc.AppendChild(sc);
                                retVal = true;
                                iCountSC++;
                            }
                        }
                        else
                        {
                            // The "more" node is added once and the loop ends; this site is
                            // disposed here and again in the finally block.
                            AddFakeNavNode(node, iWapNodeId, xcAdminResources.SiteCollections);
                            listedSite.Dispose();
                            break;
                        }
                        #endregion
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "AddSiteCollection error on " + sActualUrl + ": " + ex, CoreCommon.NavigationSwitch, 133);
                }
                finally
                {
                    listedSite.Dispose();
                }
                continue;
            }
            LoggingUtil.WriteMethodEndTrace("AddSiteCollections", string.Empty, NavigationTimingSwitch);
            // In search trees, any added site makes the call report success.
            if (isSearchTree && iCountSC > 0)
                retVal = true;
            return retVal;
        }

        public void AddFakeNavNode(XmlNode node, int iParentNode, string EntityName)
        {
            int iMoreNodeId = -1;
            // Builds a "more" ACTION node whose text is the NAVCAP resource filled with the entity
            // name and the current limit; its URL is "@".
            XmlNode MoreNode
                = createXMLNode(node.OwnerDocument, true, string.Format(xcAdminResources.NAVCAP, new string[] { EntityName, NavigationLimit().ToString() }), "@", "ACTION", Guid.Empty, iParentNode, "", null, ref iMoreNodeId);
            node.AppendChild(MoreNode);
        }

        public void ReplaceCentralAdmin(ref string sURL)
        {
            // Replaces the central administration placeholder only for farm administrators; for
            // other users the URL keeps the placeholder.
            if ((sURL.IndexOf("@@CentralAdmin@@") >= 0) && (oUser.isUserFarmAdministrator))
            {
                string sCentrallAdminURL = SPAccess.getCentralAdminURL(CPZone);
                if(!string.IsNullOrEmpty(sCentrallAdminURL))
                {
                    // A trailing slash is trimmed because the templates add their own slash after
                    // the placeholder; a central administration URL ending in "/" would otherwise
                    // give a double slash.
                    if (sCentrallAdminURL.EndsWith("/"))
                        sCentrallAdminURL = sCentrallAdminURL.Substring(0, sCentrallAdminURL.Length - 1);
                    sURL = sURL.Replace("@@CentralAdmin@@", sCentrallAdminURL);
                }
            }
        }

        public void WriteTrace(TraceLevel tr, string sMsg)
        {
            LoggingUtil.WriteTrace(tr, sMsg, CoreCommon.NavigationSwitch);
        }

        public void SetNodeDisabled(XmlNode node)
        {
            // Every disabled node gets the disabled icon variant; the SITE URL rewrite below
            // applies only in NAVIGATION and CHILD modes.
            SetImage(node, "_Disabled");
            string type = node.Attributes["type"].Value;
            if (Mode == "NAVIGATION" || Mode == "CHILD")
            {
                if (type == "SITE")
                {
                    string sURL = "@";
                    // A locked site links farm administrators to its quota page with the site id;
                    // for everyone else it stays "@".
                    if (node.Attributes["Locked"] != null)
                    {
                        if (oUser.isUserFarmAdministrator)
                        {
                            sURL = "@@CentralAdmin@@/_admin/sitequota.aspx?SiteId=" + node.Attributes["guid"].Value;
                        }
                        ReplaceCentralAdmin(ref sURL);
                    }
                    else if (Mode == "NAVIGATION")
                    {
                        // In NAVIGATION mode an unlocked but disabled site links to the site
                        // manager page with its guid, the session id, the user and the local farm
                        // id; in CHILD mode it stays "@".
                        string realUser = SPAccessC.GetUserDisplayLogin(null, sCurrentUser);
                        sURL = "xcSiteMgr.aspx?TopType=SITE&TopGuid=" + node.Attributes["guid"].Value
                                + "&SessionId=" + SessionId + "&Users=" + realUser.Replace("\\", "\\\\") + "&FARMGUID=" + SPFarm.Local.Id.ToString();
                    }
                    ((XmlElement)node).SetAttribute("URL", sURL);
                }
            }
        }

        public bool WebAllowedBySearch(IxcCPWeb spweb)
        {
            // Outside search every web passes; during search both the title and the URL must
            // match.
            return (!isSearch || WebAllowedBySearch(spweb.Title, spweb.Url));
        }


        public bool WebAllowedBySearch(string siteName, string siteUrl)
        {
            // && binds tighter than ||, so during search the name pattern must be a substring of
            // the lowercased title, and the URL pattern a substring of the lowercased URL. An
            // empty pattern matches anything. Example: name "hr" and URL "/" keep a site titled
            // "HR Portal".
            return (!isSearch || ((!string.IsNullOrEmpty(sNameP) && siteName.ToLower().IndexOf(sNameP) >= 0)
                || (string.IsNullOrEmpty(sNameP))) &&
                    ((!string.IsNullOrEmpty(sURLP) && siteUrl.ToLower().IndexOf(sURLP) >= 0)
                   || (string.IsNullOrEmpty(sURLP))));
        }

        /// <summary>
        /// Returns whether a web should look enabled. When an element is given, the web's
        /// accessibility is always written to its accessible attribute, even if the search filter
        /// then rejects the web. A web that fails the search filter is false; otherwise it is its
        /// accessibility, or true for a farm administrator in report search.
        /// </summary>
        public bool ShowAsEnabled(IxcCPWeb spweb, string sUser, XmlNode node)
        {
            bool nodeDesc = false;
            bool isAccessible = false;
            if (node != null)
            {
                isAccessible = isSiteAccessible(spweb, sUser);
                ((XmlElement)node).SetAttribute("accessible", isAccessible.ToString());
                nodeDesc = true;
            }
            if (WebAllowedBySearch(spweb))
            {
                if (!nodeDesc)
                    isAccessible = isSiteAccessible(spweb, sUser);
                return (isAccessible
                    || (oUser.isUserFarmAdministrator && IsReport && isSearch));
            }
            return false;
        }

        public bool isSiteAccessible(IxcCPWeb spweb, string sUser)
        {
            bool blnAccess = false;
            // Without a specific user, the current user's access is checked with flags derived
            // from the mode; with one, that user needs ViewPages.
            if (String.IsNullOrEmpty(sUser))
            {
                bool blnChecksubsiteRights;
                bool isNavigation;
                bool isAction;
                ShouldWeCheckSubRights(out blnChecksubsiteRights, out isNavigation, out isAction);
                blnAccess = Bridge.DetailsA.isSiteAccessible(spweb, sCurrentUser, blnChecksubsiteRights, isAction, isNavigation, false);
            }
            else
            {
                blnAccess = Bridge.DetailsA.DoesUserHavePermission(spweb, sUser, SPBasePermissions.ViewPages);
            }
            return blnAccess;
        }

        public void ShouldWeCheckSubRights(out bool blnChecksubsiteRights, out bool isNavigation, out bool isAction)
        {
            // Sub-site rights are checked in CHILD mode, during search outside SITE mode, and for
            // business administrators who are not site collection administrators.
            blnChecksubsiteRights = (Mode == "CHILD") || (isSearch && Mode != "SITE") ||
                                    ((!isUserSCAdmin) && oUser.isUserBusinessAdministrator);
            // BUILD mode counts as navigation for the restricted-security check, and LIBONLY is
            // excluded from action mode.
            isNavigation = isNavigationMode() || mode == "BUILD";
            isAction = isActionMode() && mode != "LIBONLY";
            // Outside search, restricted security configured for the user also forces sub-site
            // checks.
            blnChecksubsiteRights = blnChecksubsiteRights || !isSearch && oUser.ApplyResrictedSecurity(isNavigation, isAction);
        }

        public bool EvaluateRights(IxcCPWeb spweb, XmlNode xmlnode, int iNodeId, string sUser,
            ref bool hasRightsItself, bool getLowerItems, bool ShowGroupsNoPerms)
        {
            bool hasRights = false;
            // Central rights step for a web. It decides whether the web itself is enabled,
            // optionally narrows that to the search users, then adds groups, users and lists and
            // recurses into child webs through getChildSites, and disables the node when the web
            // is not enabled. It returns whether the web itself or anything below it is
            // accessible. The ref argument reports the web's own access.
            hasRightsItself = ShowAsEnabled(spweb, sUser, xmlnode);
            WriteTrace(TraceLevel.Verbose, spweb.Title + ": EvaluateReights: hasRightsItself = " + hasRightsItself);

            if (hasRightsItself)
            {
                // With search users set, the web's own access requires at least one of them to
                // have ViewPages. Under the client object model no check runs, so user_rights
                // stays false and the web is treated as not enabled.
                if (sSearchUsers.Count > 0)
                {
                    bool user_rights = false;
                    if (!SPAccessC.isClientOM)
                    {
                        foreach (string search_user in sSearchUsers)
                            user_rights = user_rights || ((CPWeb)spweb).GetWeb().DoesUserHavePermissions(search_user, SPBasePermissions.ViewPages);
                    }
                    hasRightsItself = user_rights;

                }

                if (hasRightsItself)
                {
                    // Business administrators without SHOWALLBASITES expand only the node that was
                    // requested; for every other element lower items are switched off here.
                    if (LibCommon.getAppSettings("SHOWALLBASITES").ToLower() != "true" && oUser.isUserBusinessAdministrator && xmlnode != NodeToPopulate)
                    {
                        getLowerItems = false;
                    }
                    // Root webs outside SITE mode always get their groups, users and lists; other
                    // webs only when getLowerItems is set.
                    if ((spweb.IsRootWeb && Mode != "SITE") || getLowerItems)
                    {
                        bool groupAdded = getLists(xmlnode, spweb, iNodeId, sUser, ShowGroupsNoPerms);
                        // A USERMGMNTGROUP group search that added no groups on this web counts it
                        // as not enabled.
                        if (Mode == "USERMGMNTGROUP" && !groupAdded && !String.IsNullOrEmpty(sGroupP))
                        {
                            hasRightsItself = false;
                        }
                    }
                }
            }

            hasRights = hasRights || hasRightsItself;
            // Child webs are explored under the same condition even when the web itself is not
            // enabled, so accessible sub-sites under an inaccessible parent are still found.
            if ((spweb.IsRootWeb && Mode != "SITE") || getLowerItems)
            {
                hasRights = hasRights | getChildSites(xmlnode, spweb, iNodeId, sUser);
            }
            if (!hasRightsItself)
            {
                // A web that is not enabled is disabled unless a search found accessible content
                // below it and the web was not marked accessible="False".
                if (!isSearch || !hasRights
                    || (xmlnode.Attributes["accessible"] != null
                    && xmlnode.Attributes["accessible"].Value == false.ToString()))
                    SetNodeDisabled(xmlnode);
            }
            return hasRights;
        }

        public void SetSearchUsers(List<string> sUsers)
        {
            sSearchUsers = sUsers;
            // A null list turns the search-user filter off.
            if (sUsers == null)
                sSearchUsers = new List<string>();
        }


        #endregion

        #region Utility Function

        public string GetDisplayName(object o)
        {
            // Display names include counts when AddCount is set.
            return Common.GetDisplayName(o, AddCount);
        }

        public string AddCount2Name(string sName, int iCount)
        {
            return SPAccessC.AddCount2Name(sName, iCount, AddCount);
        }

        public static int NavigationLimit()
        {
            // Shared child limit from the NAVCAP setting, used both for the limit tests and in the
            // "more" node text.
            return CoreCommon.GetLimit("NAVCAP");
        }

        /// <summary>
        /// Obtains user and group navigation limits.
        /// </summary>
        /// <param name="key">Specifies the type of limit.</param>
        public static int NavigationSPGroupUserLimit(string key)
        {
            // Example: a setting of "25" gives 25; "0", an empty value or a non-number gives
            // int.MaxValue. A negative number is returned as it is, and the callers' >= tests then
            // stop after the first entry.
            int NavigationLimit = 0;
            // Active Directory Groups/Users Navigation limit value
            string strADGroupUserlimt = LibCommon.getAppSettings(key);
            // Check whether ADGroupUserlimt limit specified in web.config file.
            if (!string.IsNullOrEmpty(strADGroupUserlimt))
            {
                // Try to convert string to int
                if (int.TryParse(strADGroupUserlimt, out NavigationLimit))
                {
                    if (NavigationLimit != 0)
                    {
                        return NavigationLimit;
                    }
                    else
                    {
                        // A zero limit means unlimited.
                        return int.MaxValue;
                    }
                }
                else
                {
                    // Not a number: unlimited.
                    return int.MaxValue;
                }
            }
            else
            {
                // Not specified: unlimited.
                return int.MaxValue;
            }
        }

        public bool isUserManagementMode()
        {
            // LIST counts as user management here, which is why getLists attaches lists directly
            // to the web in LIST mode.
            return (Mode == "USERMGMNT" || Mode == "USERMGMNTGROUP" || Mode == "LIST");
        }

        public bool isActionMode()
        {
            // Report and search-originated requests are never action mode, even in action modes.
            return ((!isReportMode())
                    && (Mode == "USERMGMNT" || Mode == "USERMGMNTGROUP" || Mode == "SITE" || Mode == "LIST" || Mode == "LIBONLY"));
        }

        public bool isNavigationMode()
        {
            return (Mode == "NAVIGATION" || Mode == "CHILD");
        }

        public bool isReportMode()
        {
            // FromSearch marks requests from search pages, which are treated like reports.
            return (IsReport || FromSearch);
        }

        public static void SetAux(string type, object pop, Dictionary<string, string> hshRsc, Guid id)
        {
            // A null object adds nothing. Otherwise the type's aux values are set, and a tooltip
            // is stored under the type name followed by TOOLTIP, for example FARMTOOLTIP.
            if (pop != null)
            {
                NavAccess.SetAux(type, pop, hshRsc, id);
                hshRsc[type + "TOOLTIP"] = SPAccessC.GetToolTip(pop);
            }
        }

        /// <summary>
        /// Splits the names list into first level folders and, when there are too many of them,
        /// into second level folders.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public Folder.Results CreateFolders(Folder folder)
        {
            // Groups a sorted name list into range folders, with one level of folders or two. The
            // ratio of names to the limit decides: when it exceeds the limit, first-level folders
            // hold ratio-sized groups, each split into second-level folders. Example: 120 names
            // with a limit of 50 gives a ratio of 2.4, so there is one level with folders for
            // names 0-49, 50-99 and 100-119. Example: 3000 names with a limit of 50 gives a ratio
            // of 60, so 50 first-level folders of 60 names, each holding a subfolder of 50 and one
            // of 10.
            Guid sCollGuid = new Guid();
            string folderName, folderFullName;
            XmlElement firstLevelNode;
            double ratio = Convert.ToDouble(folder.nameList.Count) / Convert.ToDouble(folder.iNav);
            if (ratio > folder.iNav)
            {
                // Ceiling keeps every name inside a group; for a ratio of 60.4 the group size is
                // 61.
                int groupSize = Convert.ToInt32(Math.Ceiling(ratio));
                int i = 0;
                while (i < folder.nameList.Count)
                {
                    // The last group may be shorter; end and count then cover only the remaining
                    // names.
                    int end = folder.nameList.Count;
                    int count = end - i;
                    if (i + groupSize - 1 < folder.nameList.Count)
                    {
                        end = i + groupSize;
                        count = groupSize;
                    }
                    folderName = GetFolderName(i, end - 1, folder.nameList, "");
                    folderFullName = GetFolderFullName(i, end - 1, folder.nameList, 0);
                    // First-level folders in the two-level case get an empty guid, because
                    // PopulateNode only expands the second-level folders.
                    firstLevelNode = FirstLevelFolders(folder, sCollGuid, folderName, folderFullName);
                    string[] names = new string[count];
                    folder.nameList.CopyTo(i, names, 0, count);
                    List<string> secondLevelNameList = new List<string>(names);
                    // The second-level routine receives the group's own names and its start offset
                    // i, so the indexes in FullName stay absolute.
                    AddSecondLevelFolders(secondLevelNameList, folder, folderName, i, firstLevelNode);
                    i += groupSize;
                }
            }
            else
            {
                // Single-level folders carry the guid PopulateNode needs: the site id for web
                // folders, the web application id for site folders, the web id for list folders.
                Guid siteGuid = GetFolderSiteGuid(folder);
                for (int j = 0; j < folder.nameList.Count; j += folder.iNav)
                {
                    int end = folder.nameList.Count;
                    if (j + folder.iNav - 1 < folder.nameList.Count)
                    {
                        end = j + folder.iNav;
                    }
                    folderName = GetFolderName(j, end - 1, folder.nameList, "");
                    folderFullName = GetFolderFullName(j, end - 1, folder.nameList, 0);
                    firstLevelNode = FirstLevelFolders(folder, siteGuid, folderName, folderFullName);
                    // isChldfound is only set when a folder is created, so an empty name list
                    // reports no children.
                    folder.fResults.isChldfound = true;
                }
            }
            return folder.fResults;
        }

        protected Guid GetFolderSiteGuid(Folder folder)
        {
            Guid siteGuid = new Guid();
            // Folder types other than the three listed get an empty guid.
            if (folder.folderType == "WEBGROUPFOLDER")
            {
                siteGuid = folder.SiteId;
            }
            else if (folder.folderType == "SITEGROUPFOLDER")
            {
                // For site range folders the parent node is the web application node, so its guid
                // attribute is the web application id PopulateSiteCollectionFolder reopens.
                siteGuid = new Guid(folder.node.Attributes["guid"].Value);
            }
            else if (folder.folderType == "LISTGROUPFOLDER")
            {
                siteGuid = folder.WebId;
            }
            return siteGuid;
        }

        /// <summary>
        /// Creates the first level folders for the Site Collection or Group Folder.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="guid"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        protected XmlElement FirstLevelFolders(Folder folder, Guid guid, string title, string fullTitle)
        {
            // Creates one range folder under folder.node, or as the document element for SITE
            // roots outside CHILD mode. It copies the parent's aux values so the folder inherits
            // the parent's context, then adds FullName, CacheID, the parent web for web folders,
            // and farm values. Its URL is "@sactions".
            Dictionary<string, string> auxRsc = new Dictionary<string, string>();
            PTTreeNode pop = getNodeInfo(folder.node);
            if (pop != null)
            {
                if (pop.auxRsc != null)
                {
                    auxRsc = new Dictionary<string, string>(pop.auxRsc);
                }
            }
            // Add throws when the copied aux already contains FullName.
            auxRsc.Add("FullName", fullTitle);
            if (folder.folderType == "WEBGROUPFOLDER")
            {
                auxRsc["WEBID"] = folder.WebId.ToString();
            }
            // CacheID lets PopulateNode find the same cached list that the range indexes refer to.
            auxRsc["CacheID"] = folder.CacheID;
            IxcCPFarm spFarm = SPAccessC.GetCPFarm();
            SetAux("FARM", spFarm, auxRsc, spFarm.Id);

            XmlElement firstLevelNode;
            string listGuid = ""; //NOTE: SPList object no longer provides its guid
            // List folders store the site id as actionId, and PopulateListFolder parses it back to
            // reopen the web.
            if (folder.folderType == "LISTGROUPFOLDER")
            {
                listGuid = folder.SiteId.ToString();
            }
            firstLevelNode = createXMLNode(folder.xmldoc, false, title,
                        "@sactions", folder.folderType, guid, folder.iWapNodeId,
                        listGuid, auxRsc, ref folder.iCollNodeId);
            if (folder.topType != "SITE" || folder.Mode == "CHILD")
                folder.node.AppendChild(firstLevelNode);
            else
                folder.xmldoc.AppendChild(firstLevelNode);
            return firstLevelNode;
        }

        /// <summary>
        /// Adds second level subfolders into the first level folder.
        /// </summary>
        /// <param name="secondLevelNameList"></param>
        /// <param name="folder"></param>
        /// <param name="title"></param>
        /// <param name="i"></param>
        /// <param name="collNode"></param>
        protected void AddSecondLevelFolders(List<string> secondLevelNameList, Folder folder, string title, int i, XmlElement collNode)
        {
            /* Extract the second level folders from the input list by dividing by iNav.
              It creates the second level folders by appending the folder to the site collection node.*/
            Guid siteGuid = GetFolderSiteGuid(folder);
            // Splits one first-level group into second-level folders of folder.iNav names each.
            // Full chunks become child folders under collNode; the shorter last chunk becomes its
            // own folder, created through FirstLevelFolders and then moved under collNode.
            // Example: a 60-name group with a limit of 50 gives one folder for 0-49 and one moved
            // folder for 50-59.
            for (int j = 0; j < secondLevelNameList.Count; j += folder.iNav)
            {
                // A chunk is full when its last index fits in the list; otherwise the else branch
                // handles the remainder.
                if ((j + folder.iNav - 1) < secondLevelNameList.Count)
                {
                    Dictionary<string, string> auxRsc = new Dictionary<string, string>();
                    PTTreeNode pop = getNodeInfo(folder.node);
                    if (pop != null)
                    {
                        if (pop.auxRsc != null)
                        {
                            auxRsc = new Dictionary<string, string>(pop.auxRsc);
                        }
                    }
                    string name = "";
                    string fullName = "";
                    string guid = "";
                    // The first and last chunks, and a chunk that reaches the end of the list,
                    // pass the parent title, so GetFolderName takes their outer labels from the
                    // parent folder's label.
                    if (j == 0 || j == secondLevelNameList.Count - 1 || j + folder.iNav >= secondLevelNameList.Count)
                    {
                        guid = title;
                    }
                    name = GetFolderName(j, j + folder.iNav - 1, secondLevelNameList, guid);
                    // The offset i turns local indexes into positions in the full list; for
                    // example, i = 60 and j = 0 give indexes 60 and 109 in FullName.
                    fullName = GetFolderFullName(j, j + folder.iNav - 1, secondLevelNameList, i);
                    auxRsc.Add("FullName", fullName);
                    if (folder.folderType == "WEBGROUPFOLDER")                  //Other Required Variables on passed auxresults
                    {
                        auxRsc["WEBID"] = folder.WebId.ToString();
                    }
                    auxRsc["CacheID"] = folder.CacheID;
                    IxcCPFarm spFarm = SPAccessC.GetCPFarm();
                    SetAux("FARM", spFarm, auxRsc, spFarm.Id);

                    XmlElement childNode;
                    string listGuid = ""; //NOTE: SPList object no longer provides its guid
                    if (folder.folderType == "LISTGROUPFOLDER")
                    {
                        listGuid = folder.SiteId.ToString();
                    }
                    // Second-level folders are created with the folder type's guid, so
                    // PopulateNode can expand them.
                    childNode = createXMLNode(folder.xmldoc, false, name, "@sactions",
                            folder.folderType, siteGuid, folder.iWapNodeId, listGuid,
                            auxRsc, ref folder.iCollNodeId);

                    // Appending collNode again moves it to the end of its parent before the child
                    // is added, so the first-level folder holds the new chunk.
                    if (folder.topType != "SITE" || folder.Mode == "CHILD")
                        folder.node.AppendChild(collNode).AppendChild(childNode);
                    else
                        folder.xmldoc.AppendChild(collNode).AppendChild(childNode);

                    folder.fResults.isChldfound = true;
                }
                else
                {
                    // The remainder folder is appended by FirstLevelFolders, then detached and
                    // re-appended under the first-level folder.
                    string topFolderName = GetFolderName(j, secondLevelNameList.Count - 1, secondLevelNameList, title);
                    string topFolderFullName = GetFolderFullName(j, secondLevelNameList.Count - 1, secondLevelNameList, i);
                    XmlElement parentFirstLevelNode = FirstLevelFolders(folder, siteGuid, topFolderName, topFolderFullName);
                    if (folder.topType != "SITE" || folder.Mode == "CHILD")
                    {
                        folder.node.RemoveChild(parentFirstLevelNode);
                        folder.node.AppendChild(collNode).AppendChild(parentFirstLevelNode);
                    }
                    else
                    {
                        folder.xmldoc.RemoveChild(parentFirstLevelNode);
                        folder.xmldoc.AppendChild(collNode).AppendChild(parentFirstLevelNode);
                    }
                }
            }
        }

        protected List<IxcCPSite> FilterSiteColletionByGroupName(SPWebApplication WAP, string groupName, string sUser, object cacheData)
        {
            //Get a list of folders
            List<IxcCPSite> lstSiteCollections = new List<IxcCPSite>();

            // Builds the sorted list without security or search filtering, so the indexes in the
            // folder name match the order the folders were built from.
            GetSortedSCList(WAP, sUser, cacheData, lstSiteCollections, false, false);
            //Filter the collections by name.
            List<IxcCPSite> filteredSiteCollection = FilterList(lstSiteCollections, groupName);
            List<IxcCPSite> finalFilteredSiteCollection = new List<IxcCPSite>();
            // Only normal users are checked again, site by site; business administrators get the
            // range as it stands.
            if (!oUser.isUserBusinessAdministrator)
            {
                foreach (IxcCPSite filteredSiteColl in filteredSiteCollection)
                {
                    AddCollectionToProcessingList(filteredSiteColl, finalFilteredSiteCollection, sUser);
                    filteredSiteColl.Dispose();
                }
                return finalFilteredSiteCollection;
            }
            else
            {
                return filteredSiteCollection;
            }
        }


        public void GetSortedSCList(SPWebApplication WAP, string sUser, object cacheData, List<IxcCPSite> siteList,
            bool isSearch, bool checkSecurity)
        {
            // Fills siteList from the cached container list or a freshly sorted one. The isSearch
            // parameter hides the property of the same name. In search every site is checked; with
            // a preloaded cache or no security check, normal users get every site unchecked;
            // everything else goes through AddCollectionToProcessingList.
            LoggingUtil.WriteMethodBeginTrace("GetSortedSCList", string.Format("WAP: {0}, IsCache: {1}", 
                WAP != null ? WAP.Name : "", cacheData == null ), NavigationTimingSwitch);
            List<SPSiteContainer> lstSiteCollections = null;
            //proceed to get site collection list only if this is a new list (not in the cache)
            if (cacheData == null)
            {
                // Without a cache entry, EnvSpecificNav enumerates and sorts the web application's
                // sites; the result is not stored in the cache here.
                lstSiteCollections = EnvSpecificNav.GetSortedSiteCollectionList(WAP);
            }
            else
            {
                lstSiteCollections = cacheData as List<SPSiteContainer>;
            }

            foreach (SPSiteContainer siteContainer in lstSiteCollections)
            {
                // Each container is opened as a wrapped site for the checks below.
                using (IxcCPSite spsc = SPAccessA.GetSite(siteContainer))
                {
                    if (isSearch)      //Populating Search Tree
                    {
                        AddCollectionToProcessingList(spsc, siteList, sUser);
                        continue;
                    }
                    else
                    {
                        // A preloaded cache defers trimming to later expansion, so normal users'
                        // sites are added without checks.
                        if (PreloadSiteCache() || (!checkSecurity))
                        {
                            if (!oUser.isUserBusinessAdministrator)   //if user is not bussiness admin add all sites as is
                            {
                                siteList.Add(spsc);
                                continue;
                            }
                        }
                    }

                    AddCollectionToProcessingList(spsc, siteList, sUser);
                }
            }
            LoggingUtil.WriteMethodEndTrace("GetSortedSCList", string.Format("WAP: {0}, IsCache: {1}", WAP != null ? WAP.Name : "",
                cacheData == null), NavigationTimingSwitch);
        }

        protected List<IxcCPWeb> FilterSiteByGroupName(IxcCPSite spSite, Guid guid, string groupName, object cacheData)
        {
            // Without cached data, the parent web's child webs are enumerated, the root web is
            // excluded, and the list is sorted, so its indexes match those used when the folders
            // were created.
            List<IxcCPWeb> webList = new List<IxcCPWeb>();
            if (cacheData == null)
            {
                using (IxcCPWeb web = spSite.GetWeb(guid))
                {
                    foreach (IxcCPWeb subWeb in web.GetWebs())
                    {
                        if (!subWeb.IsRootWeb)
                        {
                            webList.Add(subWeb);
                        }
                        else
                            subWeb.Dispose();
                    }
                }
                webList.Sort(this.CompareName);
            }
            else
            {
                // Cached data is used as it is and must hold IxcCPWeb objects in the same sorted
                // order.
                webList = cacheData as List<IxcCPWeb>;
            }
            return FilterList( webList, groupName );
        }


        protected List<IxcCPList> FilterListByGroupName(IxcCPWeb spWeb, string groupName, object cacheData)
        {
            // Without cached data, the non-hidden lists are read and sorted, as PopulateLists did
            // when it built the folders.
            List<IxcCPList> lstLists = new List<IxcCPList>();
            if (cacheData == null)  //List is not in Cache
            {
                foreach (IxcCPList list in spWeb.Lists)
                {
                    if (!list.Hidden)
                    {
                        lstLists.Add(list);
                    }
                }
                lstLists.Sort(this.CompareName);
            }
            else
            {
                lstLists = cacheData as List<IxcCPList>;
            }
            return FilterList(lstLists, groupName);
        }

        public int CompareName<T>(T x, T y)
        {
            // Comparison used by List.Sort. SharePoint sites compare by site collection name,
            // ignoring case, and both sites are disposed afterwards; anything else compares by
            // display name without counts, also ignoring case.
            SPSite spx = x as SPSite;
            SPSite spy = y as SPSite;
            if (spx != null)
            {
                CPLock cpLock;
                string sTitle;
                string stitlex = Common.GetSiteCollectionNameAndLock(spx, out cpLock, out sTitle, false);
                string stitley = Common.GetSiteCollectionNameAndLock(spy, out cpLock, out sTitle, false);
                //dispose the SPSite objects
                spx.Dispose();
                spy.Dispose();
                return string.Compare(stitlex, stitley, true);
            }
            else
                return string.Compare(SPAccessC.GetDisplayName(x, AddCount, false), SPAccessC.GetDisplayName(y, AddCount, false), true);
        }

        public static List<T> FilterList<T>(List<T> glist, string groupName)
        {
            // Parses a FullName produced by GetFolderFullName into start and end indexes and
            // returns the items at those positions, end inclusive. Indexes past the list are
            // skipped silently. A value without both separators throws IndexOutOfRangeException on
            // split[1] or the parts' [1].
            string[] split = groupName.Split(new string[] { "&|*~;" }, StringSplitOptions.None);
            string[] startParts = split[0].Split(new string[] { "&^*~;" }, StringSplitOptions.None);
            string[] endParts = split[1].Split(new string[] { "&^*~;" }, StringSplitOptions.None);
            int startIndex = 0;
            int endIndex = 0;
            // A failed parse leaves the index at 0 and is only logged, so the range then starts or
            // ends at the first item.
            if (!int.TryParse(startParts[1], out startIndex))
                LoggingUtil.WriteTrace(TraceLevel.Warning, "try parse first index", CoreCommon.NavigationSwitch);
            if (!int.TryParse(endParts[1], out endIndex))
                LoggingUtil.WriteTrace(TraceLevel.Error, "Try parse second index ", CoreCommon.NavigationSwitch);
            List<T> returnList = new List<T>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                try
                {
                    // A missing index throws inside the try and is ignored, so a shrunken list
                    // returns fewer items instead of failing.
                    returnList.Add(glist[i]);
                }
                catch
                {
                }
            }
            return returnList;
        }

        /// <summary>
        /// Get the full name of folder. The full name is the start and end
        /// name of the folder with their indexes, separated by delimiters:
        /// "AA&amp;^*~;0&amp;|*~;XC&amp;^*~;20".
        /// "&amp;^*~;" separates a name from its index, "&amp;|*~;" separates the start from the end.
        /// </summary>
        protected string GetFolderFullName(int firstIndex, int secondIndex, List<string> nameList, int index)
        {
            int iP2Check = NavigationLimit();
            // With index 0, the positions are used as they are; otherwise they are offset by
            // index. Example: names 50 to 99 of a list give a start part holding name 50 with
            // index 50 and an end part holding name 99 with index 99. Commas in names are replaced
            // with "&comma;".
            if (index == 0)
            {
                return (nameList[firstIndex] + "&^*~;" + firstIndex + "&|*~;" + nameList[secondIndex] + "&^*~;" + (secondIndex)).Replace(",", "&comma;");
            }
            else
            {
                return (nameList[firstIndex] + "&^*~;" + (index + firstIndex) + "&|*~;" + nameList[secondIndex] + "&^*~;" + (index + secondIndex)).Replace(",", "&comma;");
            }
        }


        /// <summary>
        /// Generates the folder name based on its child names as input.
        /// </summary>
        /// <returns></returns>
        protected static string GetFolderName(int firstIndex, int secondIndex, List<string> nameList, string topFolder)
        {
            // Builds a short label "first-last" for a range by shortening the first and last
            // names. Each is cut one character at a time to the shortest prefix that still sorts
            // between its neighbours and is not a prefix of them. Negative or int.MaxValue indexes
            // return an empty label. Example: for Apple, Banana, Cherry over indexes 0 to 2 the
            // result is "A-C".
            if (firstIndex < 0 || firstIndex == Int32.MaxValue || secondIndex < 0 || secondIndex == Int32.MaxValue)
            {
                return "";
            }
            string firstName = nameList[firstIndex];
            string secondName = nameList[secondIndex];
            /* Get the first folder name from the first child name*/
            for (int i = 0; i < nameList[firstIndex].Length - 1; i++)
            {
                // Applies to a first name with neighbours on both sides; the prefix must sort
                // strictly between them and begin neither of them.
                if (firstIndex > 0 && (firstIndex + 1) <= nameList.Count - 1
                    && (firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower().CompareTo(nameList[firstIndex - 1].ToLower()) > 0
                && firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower().CompareTo(nameList[firstIndex + 1].ToLower()) < 0))
                {
                    string checkStr = firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower();
                    if (!nameList[firstIndex - 1].ToLower().StartsWith(checkStr)
                        && !nameList[firstIndex + 1].ToLower().StartsWith(checkStr))
                    {
                        firstName = firstName.Remove(nameList[firstIndex].Length - 1 - i);
                    }
                }
                // At the start of the list only the next name matters. A non-empty topFolder
                // replaces the whole loop with the part before the first '-', for example "A" from
                // "A-C".
                if (firstIndex == 0 && nameList.Count > 0)
                {
                    if (String.IsNullOrEmpty(topFolder))
                    {
                        if (firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower().CompareTo(nameList[firstIndex + 1].ToLower()) < 0)
                        {
                            string checkStr = firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower();
                            if (!nameList[firstIndex + 1].ToLower().StartsWith(checkStr))
                            {
                                firstName = firstName.Remove(nameList[firstIndex].Length - 1 - i);
                            }
                        }
                    }
                    else
                    {
                        firstName = topFolder.Split('-')[0];
                        break;
                    }
                }
                // At the end of the list only the previous name matters.
                if (firstIndex != 0 && (firstIndex + 1) == nameList.Count
                    && firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower().CompareTo(nameList[firstIndex - 1].ToLower()) > 0)
                {
                    string checkStr = firstName.Remove(nameList[firstIndex].Length - 1 - i).ToLower();
                    if (!nameList[firstIndex - 1].ToLower().StartsWith(checkStr))
                    {
                        firstName = firstName.Remove(nameList[firstIndex].Length - 1 - i);
                    }
                }
            }
            /* Get the second folder name from the second child name.*/
            for (int i = 0; i < nameList[secondIndex].Length - 1; i++)
            {
                // Same neighbour rule for the last name of the range.
                if ((secondIndex + 1) != nameList.Count
                    && secondName.Remove(nameList[secondIndex].Length - 1 - i).ToLower().CompareTo(nameList[secondIndex - 1].ToLower()) > 0
                    && secondName.Remove(nameList[secondIndex].Length - 1 - i).ToLower().CompareTo(nameList[secondIndex + 1].ToLower()) < 0)
                {
                    string checkStr = secondName.Remove(nameList[secondIndex].Length - 1 - i).ToLower();
                    if (!nameList[secondIndex - 1].ToLower().StartsWith(checkStr)
                        && !nameList[secondIndex + 1].ToLower().StartsWith(checkStr))
                    {
                        secondName = secondName.Remove(nameList[secondIndex].Length - 1 - i);
                    }
                }
                // At the end of the list, topFolder supplies the part after '-', so sub-folder
                // labels match their parent's label.
                if ((secondIndex + 1) == nameList.Count)
                {
                    if (String.IsNullOrEmpty(topFolder))
                    {
                        if (secondName.Remove(nameList[secondIndex].Length - 1 - i).ToLower().CompareTo(nameList[secondIndex - 1].ToLower()) > 0)
                        {
                            string checkStr = secondName.Remove(nameList[secondIndex].Length - 1 - i).ToLower();
                            if (!nameList[secondIndex - 1].ToLower().StartsWith(checkStr))
                            {
                                secondName = secondName.Remove(nameList[secondIndex].Length - 1 - i);
                            }
                        }
                    }
                    else
                    {
                        secondName = topFolder.Split('-')[1];
                        break;
                    }
                }
            }
            // Names of one character are never shortened, because both loops need at least two
            // characters.
            return firstName + "-" + secondName;
        }

        /// <summary>
        /// Generates the folder name and concatenates in the find format.
        /// "Account-Accounting".
        /// </summary>
        /// <returns></returns>
        protected static string GetGroupName(string firstName, string secondName)
        {
            /* Compare the number of characters in each name, set compare value to the
             * shortest of the two names*/
            int upbound = CompareReturnSmallerValue(firstName.Length, secondName.Length);
            /* Compare the two names char by char.*/
            char[] firstChars = firstName.ToCharArray(0, upbound);
            // Builds a label from two names as their common prefix plus the first differing
            // character of each, joined by '-', or by '|' when either part already contains a
            // hyphen. Example: "Apple" and "Apricot" give "App-Apr".
            char[] secondChars = secondName.ToCharArray(0, upbound);
            string subFirst = "";
            string subSecond = "";
            for (int i = 0; i < upbound; i++)
            {
                if (firstChars[i] == secondChars[i])
                {
                    subFirst += firstChars[i];
                    subSecond += secondChars[i];
                }
                else
                {
                    // The first differing character is kept, so the two parts are always distinct.
                    subFirst += firstChars[i];
                    subSecond += secondChars[i];
                    if (!subFirst.Contains("-") &&
                        !subSecond.Contains("-"))
                    {
                        return subFirst + "-" + subSecond;
                    }
                    else
                    {
                        return subFirst + "|" + subSecond;
                    }
                }
            }
            /* When all chars are compared for limited length.
               Could be due to either name being less than the limited length.*/
            if (firstName.Length != secondName.Length)
            {
                // When one name starts with the whole of the other and the second is at least two
                // characters longer, the second is cut one character past the shorter length;
                // "Account" and "Accounting" give "Account-Accounti".
                if (secondName.Length > firstName.Length + 1)
                {
                    if (!firstName.Contains("-") &&
                        !secondName.Contains("-"))
                    {
                        return firstName + "-" + (secondName.Remove(upbound + 1));
                    }
                    else
                    {
                        return firstName + "|" + (secondName.Remove(upbound + 1));
                    }
                }
                else
                {
                    if (!firstName.Contains("-") &&
                        !secondName.Contains("-"))
                    {
                        return firstName + "-" + secondName;
                    }
                    else
                    {
                        return firstName + "|" + secondName;
                    }
                }
            }
            else
            {
                if (!firstName.Contains("-") &&
                        !secondName.Contains("-"))
                {
                    return firstName + "-" + secondName;
                }
                else
                {
                    return firstName + "|" + secondName;
                }
            }
        }

        /// <summary>
        /// Generates the group folder full name.
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="secondName"></param>
        /// <returns></returns>
        protected static string GetGroupFullName(string firstName, string secondName)
        {
            // The raw pair joined by '|' with no shortening.
            return (firstName + "|" + secondName);
        }

        protected static int CompareReturnSmallerValue(int firstValue, int secondValue)
        {
            if (firstValue > secondValue)
            {
                return secondValue;
            }
            return firstValue;
        }

        public static void PopulateSiteCache4Nav()
        {
            // Warms the per-web-application site lists so later navigation reads them from the
            // cache.
            LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString () + " : Writing SiteCache...", CoreCommon.NavigationSwitch);
            List<SPSiteContainer> slSitesTmp = new List<SPSiteContainer>();
            // Empty path and account: the constructor still resolves the zone and configuration
            // URL, and only GetWAPSites is used afterwards.
            Navigation nav = new Navigation("","");
            if (SPAccessC.isClientOM)
            {
                // The client object model caches one list keyed by the farm id and returns early,
                // before the completion trace.
                nav.GetWAPSites(null, "SITE" + SPAccessC.GetFarmId().ToString());
                return;
            }
            else
            {
                foreach (SPWebApplication spWA in SPAccessC.GetWebApplications ())
                {
                    string sCacheID = "SITE" + spWA.Id.ToString();
                    // Only configured web applications are cached, under the same "SITE" plus id
                    // key BuildWapNode reads.
                    if (SPAccessC.IsWebAppConfigured(spWA))
                    {
                        nav.GetWAPSites(spWA, sCacheID);
                    }
                }
            }

            LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString () + " : SiteCache is written", CoreCommon.NavigationSwitch);
        }

        public List<SPSiteContainer> GetWAPSites(SPWebApplication wap, string cacheID)
        {

            // Builds the sorted site list for a web application and, under the server object
            // model, stores it in the cache under cacheID.
            List<SPSiteContainer> lstSC = new List<SPSiteContainer>();
            lstSC = EnvSpecificNav.GetSortedSiteCollectionList(wap);
            if (!SPAccessC.isClientOM)
            {
                CommonCore.xcCache.StoreCacheObject(lstSC, cacheID, 0);
                // Without preloading, the key is also registered through InsertCashedDataKey.
                if (!PreloadSiteCache())
                {
                    CoreCommon.InsertCashedDataKey(cacheID);
                }
            }
            return lstSC;

        }

        public static bool PreloadSiteCache()
        {
            // A case-insensitive "true" means the site lists are warmed ahead of time and trimming
            // can be deferred to folder expansion.
            return CoreCommon.getAppSettings("PRELOADSITECACHE").ToLower() == "true";
        }

        public List<SPSiteContainer> GetSortedSiteCollectionList(SPWebApplication WAP)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetSortedSiteCollectionList: start getting the new list", SPAccess.SPAccessSwitch);

            // A null web application gives an empty list, and the error trace says so.
            if (WAP == null)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Blank WAP when getting site collections:", CoreCommon.NavigationSwitch, 138);
                return new List<SPSiteContainer>();
            }

            List<SPSiteContainer> lstSiteCollections = new List<SPSiteContainer>();
            // Each site's name and lock are read into a container and the site is disposed
            // straight away. A site that throws is logged and skipped, and the list is finally
            // sorted with SPSiteContainer.Compare.
            foreach (SPSite spSiteColl in WAP.Sites)
            {
                if (spSiteColl != null)
                {
                    try
                    {
                        SPSiteContainer siteContainer = new SPSiteContainer();
                        CPLock cpLock;
                        string sTitle;
                        siteContainer.SiteName = Common.GetSiteCollectionNameAndLock(spSiteColl, out cpLock, out sTitle, false);
                        siteContainer.Site = spSiteColl;
                        lstSiteCollections.Add(siteContainer);
                        siteContainer.Site.Dispose();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, "Exception getting site collection:" + ex, CoreCommon.NavigationSwitch, 134);
                        continue;
                    }
                    finally
                    {
                        spSiteColl.Dispose();
                    }
                }
                // Reached only for null entries, because both paths for a non-null site continue
                // the loop.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "GetSortedSiteCollectionList: one of the sites in WAP " + WAP.Name + " is null", SPAccess.SPAccessSwitch);
            }
            //sort the site collections at root level.
            lstSiteCollections.Sort(SPSiteContainer.Compare);

            return lstSiteCollections;
        }

        #endregion

        #region Generic Navigation Functions

        public static string GetChildPageParameters(string CacheId)
        {
            // Returns the cached value's text, or "" when the key is missing or has expired.
            object iActionNode = CommonCore.xcCache.getStoredCacheObject(CacheId, false);
            if (iActionNode != null)
                return iActionNode.ToString();
            return "";
        }

        public static void ClearMenuCacheInternal()
        {
            // The CacheDataKeys entry is a semicolon-separated list of keys, each removed from the
            // ASP.NET cache; afterwards the cached subsite is reset. Under the server object model
            // the web application cache is cleared too.
            object cacheDataKeys = CommonCore.xcCache.getStoredCacheObject("CacheDataKeys", true);
            if (cacheDataKeys != null)
            {
                foreach (string dataKeys in ((string)cacheDataKeys).Split(new char[] { ';' }))
                {
                    HttpContext.Current.Cache.Remove(dataKeys);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Key " + dataKeys + " was cleared from cache", CoreCommon.NavigationSwitch);
                }
                SPAccessC.ResetCPSubSite();
            }
            if (!SPAccessC.isClientOM)
            {
                CPWapClassic.ClearWapCache();
            }
        }

        public void PopulateSiteAdminTypes()
        {
            LoggingUtil.WriteMethodBeginTrace("PopulateSiteAdminType", "Begin Populate", NavigationTimingSwitch);

            // Loads the site-admin action menu into a cache entry keyed by "SiteAdminTypeActions",
            // the lowercased user and the culture tag. The actions dictionary built along the way
            // is not stored, and an empty result is not cached.
            string msCulture = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLower();

            PTFarm crmFarm = Common.getFarmObject();
            // Configuration settings are stored first when missing, because menu loading may
            // depend on them.
            if (ConfSetMethods.GetConfigSettings() == null)
                SPACompatible.StoreConfigSettings(false);

            CPUserValues oUser = null;
            if (SPAccessC.isClientOM)
            {
                oUser = RelaxedS.GetCPUserValues(sCurrentUser);
                if (oUser != null)
                {
                    string sPwd = oUser.Pwd;
                }
            }
            else
            {
                oUser = RelaxedS.GetCPUserValues(sCurrentUser);
            }
           
            // va must be set before PopulateOneType, because every action's URL is checked through
            // it.
            va = Belvovan.Core.Logic.Details.CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);

            // sCurrentUser must not be null, because ToLower is called on it.
            string sUserKeySiteAdmin = "SiteAdminTypeActions" + sCurrentUser.ToLower() + msCulture;

            Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>
                mSiteAdminActions = new Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>();

            Dictionary<string, PTAction> hActions = new Dictionary<string, PTAction>();
            Dictionary<string, string> hImages = new Dictionary<string, string>();

            PopulateOneType(hActions, mSiteAdminActions, "SiteAdminActions", "SiteAdminActions.xml");

            if (mSiteAdminActions.Count > 0)
            {
                CommonCore.xcCache.StoreCacheObject(mSiteAdminActions, sUserKeySiteAdmin, -1,-1);
            }
            WriteTrace(TraceLevel.Verbose, "PopulateSiteAdminTypes was executed by " + sCurrentUser + " " + msCulture);
            LoggingUtil.WriteMethodEndTrace("PopulateSiteAdminType", "End Populate", NavigationTimingSwitch);
        }

        public void PopulateTypes(bool force)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.PopulateTypes", "Force: " + force, NavigationTimingSwitch);
            string msCulture = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLower();
            string cacheKeyBase = "PopulateTypes" + msCulture;

            if ((!force) && CommonCore.xcCache.getStoredCacheObject(cacheKeyBase, false) != null
                && CommonCore.xcCache.getStoredCacheObject("TypeActions" + sCurrentUser.ToLower() + msCulture, false) != null)
                return;

            PTFarm crmFarm = Common.getFarmObject();
            if (ConfSetMethods.GetConfigSettings() == null)
                SPACompatible.StoreConfigSettings(false);

            CPUserValues oUser = null;
            if (SPAccessC.isClientOM)
            {
                oUser = RelaxedS.GetCPUserValues(sCurrentUser);
                if (oUser != null)
                {
                    string sPwd = oUser.Pwd;
                }
            }
            else
            {
                // The server object model refreshes the user values through SetCPUserValues, while
                // the client side only reads them.
                oUser = RelaxedS.SetCPUserValues(sCurrentUser);
            }
            
            va = Belvovan.Core.Logic.Details.CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);

            // The server object model always rebuilds once past the early return; the client
            // object model rebuilds only when the shared actions or the user's menus are missing.
            bool doPopulate = !SPAccessC.isClientOM;

            // The shared action table is created and cached empty when missing, then filled in
            // place by PopulateOneAction.
            Dictionary<string, PTAction> hActions = (Dictionary<string, PTAction>)CommonCore.xcCache.getStoredCacheObject("Actions" + msCulture, false);
            if (hActions == null)
            {
                hActions = new Dictionary<string, PTAction>();
                CommonCore.xcCache.StoreCacheObject(hActions, "Actions" + msCulture, -1, 0);
                doPopulate = true;
            }

            string sUserKeySite = "TypeActions" + sCurrentUser.ToLower() + msCulture;
            Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>
                mTypeActions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>
                    )CommonCore.xcCache.getStoredCacheObject(sUserKeySite, false);
            if (mTypeActions == null)
            {
                doPopulate = true;
            }

            if (doPopulate)
            {
                mTypeActions = new Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>();
                // ItemType.xml from App_Data lists the node types. Each type's image goes into
                // TreeImages, and its menu file is named after the type with "Actions.xml"
                // appended.
                XmlNodeList nl = GetCustomizedTree("ItemType.xml", true).GetElementsByTagName("Item");
                Dictionary<string, string> hImages = new Dictionary<string, string>();

                foreach (XmlNode node in nl)
                {
                    string type = node.Attributes["type"].Value;
                    // Add throws when ItemType.xml lists the same type twice.
                    hImages.Add(type, node.Attributes["image"].Value);
                    string menu = type + "Actions.xml";
                    PopulateOneType(hActions, mTypeActions, type, menu);
                }
                PopulateOneType(hActions, mTypeActions, "tools", "Tools.xml");

                // Tree images are stored once and are not overwritten by later runs.
                if (CommonCore.xcCache.getStoredCacheObject("TreeImages", false) == null)
                {
                    CommonCore.xcCache.StoreCacheObject(hImages, "TreeImages", -1, 0);
                }

                if (mTypeActions.Count > 0)
                {
                    CommonCore.xcCache.StoreCacheObject(mTypeActions, sUserKeySite, -1, -1);
                }
                WriteTrace(TraceLevel.Verbose, "PopulateTypes was executed by " + sCurrentUser + " ; Culture: " + msCulture);
            }
            // The culture marker is written last, so an early return requires a completed
            // population.
            CommonCore.xcCache.StoreCacheObject(true, cacheKeyBase, 0, 0);

            LoggingUtil.WriteMethodEndTrace("Navigation.PopulateTypes", "Force: " + force, NavigationTimingSwitch);
        }

        private void PopulateOneType(Dictionary<string, PTAction> hActions, 
            Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> typeActions,
            string sType, string sName)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.PopulateOneType", "Type: " + sName, NavigationTimingSwitch);
            // Reads one menu file and files its actions under sType: ACTIONFOLDER children become
            // named folders, and loose actions go into a folder keyed " ". A missing menu
            // (DatalayerException) is treated as empty and only traced. Folder names must be
            // unique within a menu, because the SortedDictionary Add throws on duplicates.
            XmlDocument xdoc = null;
                try
                {
                    xdoc = GetCustomizedTreeSP(sName, true);
                }
                catch (DatalayerException ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "PopulateOneType: " + ex.ToString(), CoreCommon.NavigationSwitch);
                    xdoc = null;
                }
            if (xdoc != null && xdoc.HasChildNodes)
            {
                XmlNode root = xdoc.DocumentElement;
                Dictionary<string, PTAction> tActions = new Dictionary<string, PTAction>();
                if (root != null)
                {
                    if (root.HasChildNodes)
                    {
                        SortedDictionary<string, Dictionary<string, PTAction>> tempActions = new SortedDictionary<string, Dictionary<string, PTAction>>();
                        foreach (XmlNode folder in root.ChildNodes)
                        {
                            if (folder.Attributes != null && folder.Attributes["type"].Value == "ACTIONFOLDER")
                            {
                                Dictionary<string, PTAction> onefolderactions = new Dictionary<string, PTAction>();
                                foreach (XmlNode action in folder.ChildNodes)
                                {
                                    PopulateOneAction(action, onefolderactions, hActions, sType, va);
                                }
                                // Compliance folders are kept only when va.Features contains "I".
                                if (folder.Attributes["action"] == null || !folder.Attributes["action"].Value.EndsWith("COMPLIANCENODE") || va.Features.IndexOf("I") >= 0)               // hide compliance section for non-upgraded customers...
                                    tempActions.Add(folder.Attributes["name"].Value, onefolderactions);
                            }
                            else
                            {
                                PopulateOneAction(folder, tActions, hActions, sType, va);
                            }
                        }
                        if (tActions.Count > 0)
                        {
                            tempActions.Add(" ", tActions);
                        }
                        // typeActions.Add throws if the same type is loaded twice into one
                        // dictionary.
                        typeActions.Add(sType, tempActions);
                    }
                }
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.PopulateOneType", "Type: " + sName, NavigationTimingSwitch);

        }

        public XmlDocument GetCustomizedTreeSP(string fileName, bool blnCustomize)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.GetCustomizedTreeSP", "File name: " + fileName, NavigationTimingSwitch);
            // Returns a menu XML document read from the configuration site's menu list. It matches
            // raw file names when not customizing, and the item's Target when customizing. A
            // culture-specific file beats a language-specific one, which beats plain files; all
            // matches of the winning kind are merged in order. It returns null when nothing
            // matches.
            string msCulture = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLower ();
            string msCultureShort = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            string rootName = fileName.ToLower ();
            // rootName drops the extension only when customizing; "SITEActions.xml" becomes
            // "siteactions".
            if ((rootName.IndexOf(".xml") > 0) & blnCustomize)
            {
                rootName = fileName.ToLower().Substring(0, fileName.ToLower().IndexOf(".xml"));  //this is the root, without the extension.
            }
            // The client object model reads menus through its own implementation, using the same
            // culture and root name values.
            if (SPAccessC.isClientOM)
            {
                return SPACompatible.GetCustomizedTreeSP(fileName, blnCustomize, this, msCulture, msCultureShort, rootName);
            }
     
            XmlDocument doc = null;
            SPWeb web = SPAccessC.GetCPConfigurationRootSite();
            SPUser currentUser = null;
            // Under pure SharePoint, items are filtered by the current user's ViewListItems
            // permission; the configuration web's user is the fallback, and with neither user no
            // filtering is done.
            if (SNames.IsTrue("PureSP"))
            {
                currentUser = SPContext.Current.Web.CurrentUser;
                if (currentUser == null)
                {
                    currentUser = web.CurrentUser;
                }
                if (currentUser == null)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Warning, "in GetCustomizedTreeSP -oUser is null: ", CoreCommon.NavigationSwitch);
                }
            }
            //Extract the content of the file.
            SPList list = null;

            try
            {
                // A missing list is logged and leaves list null, so no items match and null is
                // returned.
                list = web.Lists["ControlPoint Menus"];
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetCustomizedTreeSP: " + ex.ToString(), CoreCommon.NavigationSwitch);
                WriteTrace(TraceLevel.Info, "Problem finding a menu list in configuration site ");
            }

            List<SPListItem> results = new List<SPListItem>();
            var resultsSpec = new List<SPListItem>();
            var resultsLangSpec = new List<SPListItem>();
            if (list != null)
            {
                foreach (SPListItem item in ListItemsCommon.GetAllItems(list))
                {
                    var hasPerms = true;
                    if (SNames.IsTrue("PureSP") && (currentUser != null))
                    {
                        hasPerms = item.DoesUserHavePermissions(currentUser, SPBasePermissions.ViewListItems);
                    }

                    // Only items with a file, and that the user may view, are considered.
                    if ((item.File != null) && hasPerms)
                    {
                        string nameLower = item.File.Name.ToLower ();
                        string menuName = GetOrigin(item);
                        if ((!blnCustomize && (nameLower == rootName))
                                 || (blnCustomize && (menuName == rootName)))
                        {

                            if (blnCustomize)
                            {
                                // Example with culture fr-fr: a file ending ".fr-fr.xml" is
                                // culture-specific and one ending ".fr.xml" is language-specific.
                                // "siteactions.xml" counts as plain, while a name with an extra
                                // dotted part such as "siteactions.custom.xml" is excluded.
                                if (nameLower.EndsWith(msCulture + ".xml"))
                                {
                                    resultsSpec.Add(item);
                                }
                                else if (nameLower.EndsWith(msCultureShort + ".xml"))
                                {
                                    resultsLangSpec.Add(item);
                                }
                                else
                                {
                                    // custName is the text between the first and last dots; only
                                    // files without one count as plain.
                                    int iLastDot = nameLower.LastIndexOf(".");
                                    int iSecondDot = -1;
                                    if (iLastDot >= 0)
                                        iSecondDot = nameLower.IndexOf(".");
                                    string custName = "";
                                    if ((iSecondDot >= 0) && (iSecondDot != iLastDot))
                                    {
                                        custName = nameLower.Substring(iSecondDot + 1, iLastDot - iSecondDot - 1);
                                    }
                                    if (custName == "")
                                    {
                                        results.Add(item);
                                    }
                                }

                            }
                            else
                            {
                                // Raw lookups also record the item id, Target and Description in
                                // the instance fields; with several matches the last one wins.
                                results.Add(item);   // raw filename
                                iMenuItemId = item.ID;
                                sPrototype = item["Target"].ToString();
                                sMenuDescription = item["Description"].ToString();
                            }
                        }
                    }
                }
            }

            // When culture or language files exist, they replace the plain results completely
            // instead of being merged with them.
            if (blnCustomize)               // may have other variations to consider
            {
                if (resultsSpec.Count > 0)      // culture-specific takes precedence: TOOLBARmenu.xml.ru-RU.xml
                {
                    results = resultsSpec;
                }
                else if (resultsLangSpec.Count > 0)     // language-specific: TOOLBARmenu.ru.xml
                {
                    results = resultsLangSpec;
                }
            }
            if (results.Count == 0)
            {
                WriteTrace(TraceLevel.Warning, "GetCustomizedTreeSP - File " + fileName + " does not exist");
            }
            else
            {
                // Results are merged left to right, so later files override or extend earlier ones
                // through MergeTrees.
                doc = LoadFile(results, 0);
                for (int i = 1; i < results.Count; i++)
                {
                    XmlDocument ndoc = LoadFile(results, i);
                    doc = MergeTrees(doc, ndoc);
                }
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.GetCustomizedTreeSP", "File name: " + fileName, NavigationTimingSwitch);

            return doc;
        }

        private XmlDocument LoadFile(List<SPListItem> results, int index)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.LoadFile", "", NavigationTimingSwitch);

            XmlDocument doc = new XmlDocument();
            MemoryStream strm = null;   //stop memory leaks
            try
            {
                // A file that is not valid XML is logged, and an empty document is returned in its
                // place.
                strm = new MemoryStream(results[index].File.OpenBinary());
                doc.Load(strm);
            }
            catch (Exception)
            {
                WriteTrace(TraceLevel.Error, "File " + results[index].Title + " is not a valid xml file");
            }
            finally
            {
                if (strm != null)
                     strm.Close();
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.LoadFile", "", NavigationTimingSwitch);
            return doc;
        }

        public void PopulateOneAction(XmlNode action, Dictionary<string, PTAction> onefolderactions,
            Dictionary<string, PTAction> hActions, string sType, BelvovanValue va)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.PopulateOneAction", "action: " + action.Name + " type: " + sType, NavigationTimingSwitch);

            // Reads one action element and, unless it is filtered out, stores it in the folder and
            // in the shared table. Missing action, name, URL or type attributes throw here. FARM
            // actions get the "F-" key prefix so they stay separate from other types' actions in
            // the shared table.
            string key = action.Attributes["action"].Value;
            //action name
            string actionName = action.Attributes["name"].Value;
            //url to execute
            string URL = action.Attributes["URL"].Value;
            string actiontype = action.Attributes["type"].Value;


            if (sType == "FARM")
            {
                key = "F-" + key;
            }
            PTAction pop = new PTAction(action, sType);
            LoggingUtil.WriteTrace(TraceLevel.Info, "PopulateOneAction: before chgmgr" + key, CoreCommon.NavigationSwitch);
            // Actions whose URL fails va's isML check are dropped.
            if (!va.isML(pop.URL))
                return;
            // The web application configuration action is only offered under the server object
            // model, and only to members of the administrators group.
            if (pop.id.EndsWith("CONFIGUREWEBAPPLICATION"))
            {
                if (SPAccessC.isClientOM)
                {
                    return;
                }
                else if (!IsMemberOfControlPointAdminsGroup(sCurrentUser))
                {
                    return;
                }
            }

            // Keys ending in CHGMGR or MIGRATOR are never loaded.
            if (key.EndsWith("CHGMGR") || key.EndsWith("MIGRATOR"))
            {
                return;
            }

            pop.URL = CoreCommon.ReplaceURLConfig(pop.URL);

            // Operation exclusions are merged before evaluation, so both sets decide whether the
            // action is shown.
            MergeOperationsExclusion(pop);

            if (!ProcessExclusions(pop, false))
            {
                WriteTrace(TraceLevel.Info, "Action was excluded: " + pop.name + ", URL:" + pop.URL);
                return;
            }

            // Non-report VA actions get their name, URL-encoded, as a TITLE query parameter.
            if ((pop.actiontype == "VAACTION") && (pop.URL.IndexOf("ReportViewer.aspx") == -1))
            {
                pop.URL = pop.URL + "&TITLE=" + HttpUtility.UrlEncode(pop.name);
            }
            // Single-select actions that are not SharePoint actions, separators or the DLMGR and
            // DUPSPROP actions get NOMS=true added.
            if (!pop.isActionMultiselect()
                && pop.actiontype != "SPACTION"
                && !pop.id.EndsWith("DLMGR")
                && !pop.id.EndsWith("DUPSPROP")
                && pop.actiontype != "SEPARATOR")
            {
                pop.URL = pop.URL + "&NOMS=true";
            }

            // The first action with a key wins in its folder, while the shared table below keeps
            // the last one.
            if (!onefolderactions.ContainsKey(key))
            {
                onefolderactions.Add(key, pop);
            }
            // Online farms use the O365 variants of the column and managed metadata pages.
            if (pop.URL.IndexOf("xcSetColumnMetadata") != -1 && SPAccessC.isOnline)
                pop.URL = pop.URL.Replace("xcSetColumnMetadata", "xcSetColumnMetadataO365");

            if (pop.URL.IndexOf("xcManagedMetadata") != -1 && SPAccessC.isOnline)
                pop.URL = pop.URL.Replace("xcManagedMetadata", "xcManagedMetadataO365");

            hActions[key] = pop;
            WriteTrace(TraceLevel.Info, "Populated Action:" + pop.name + ", URL:" + pop.URL);
            LoggingUtil.WriteMethodEndTrace("Navigation.PopulateOneAction", "action: " + action.Name + " type: " + sType, NavigationTimingSwitch);
        }

        private static void MergeOperationsExclusion(PTAction act)
        {
            // Adds the operation's exclusions to the action's own, taking the union when both
            // exist.
            CPOperation oper = ProtoActions.GetOperationByAction(act.id);
            if (oper != null && oper.Exclusions.Count > 0)
            {
                if (act.exclusions == null)
                    act.exclusions = oper.Exclusions.ToArray();
                else
                    act.exclusions = oper.Exclusions.Union(act.exclusions).ToArray();
            }
        }

        public XmlDocument GetCustomizedTree(string fileName, bool blnCustomize)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.GetCustomizedTree", "FileName: " + fileName, NavigationTimingSwitch);
            // Loads a menu file from App_Data, localized when possible. When customizing, a file
            // with "_custom" before ".xml" is merged on top of it; for example, itemtype.xml is
            // merged with itemtype_custom.xml. A missing base file throws a DatalayerException.
            string sPath = this.GetFilePath(fileName, blnCustomize);
            XmlDocument doc = null;
            if (!String.IsNullOrEmpty(sPath))
            {
                doc = new XmlDocument();
                doc.Load(sPath);
                if (blnCustomize)
                {
                    string customFileName = fileName.ToLower();
                    if (customFileName.EndsWith(".xml"))
                    {
                        customFileName = customFileName.Replace(".xml", "_custom.xml");
                    }
                    else
                    {
                        customFileName = customFileName + "_custom.xml";
                    }
                    string customFilePath = this.GetFilePath(customFileName, true);
                    if (!String.IsNullOrEmpty(customFilePath))
                    {
                        XmlDocument customDoc = new XmlDocument();
                        customDoc.Load(customFilePath);
                        doc = MergeTrees(doc, customDoc);
                    }
                }
            }
            else
            {
                // sPath is empty on this path, so the message names no file.
                throw new DatalayerException("File " + sPath + "does not exist");
            }

            LoggingUtil.WriteMethodEndTrace("Navigation.GetCustomizedTree", "FileName: " + fileName, NavigationTimingSwitch);

            return doc;
        }

        public string GetFilePath(string name, bool blnLocalize)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.GetFilePath", "Name: " + name, NavigationTimingSwitch);
            // Returns the culture-specific file, then the language-specific one, then the base
            // file, or "" when none exists. en-US skips localization. Example with fr-FR: a path
            // ending "itemtype.fr-fr.xml" is tried, then "itemtype.fr.xml". Localized paths are
            // lowercased.
            string msCulture = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
            string msCultureShort = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            string sPath = GetFilePath(name);
            if ((msCulture != "en-US") & blnLocalize)   //check for culture first!
            {
                string localizedPath = sPath.ToLower().Replace(".xml", "." + msCulture + ".xml");
                if (File.Exists(localizedPath))
                {
                    return localizedPath;
                }
                else
                {
                    localizedPath = sPath.ToLower().Replace(".xml", "." + msCultureShort + ".xml");
                    if (File.Exists(localizedPath))
                    {
                        return localizedPath;
                    }
                }
            }
            if (File.Exists(sPath))
            {
                return sPath;
            }
            else
            {
                return "";
            }
        }

        public string GetFilePath(string name)
        {
            string smName = name;
            // Appends .xml when the name has none, and places the file under ApplicationPath's
            // App_Data folder.
            if (smName.ToLower().IndexOf(".xml") < 0)
            {
                smName = smName + ".xml";
            }
            return this.ApplicationPath + "\\App_Data\\" + smName;
        }

        public XmlDocument MergeTrees(XmlDocument xmain, XmlDocument xaux)
        {
            XmlDocument target = new XmlDocument();
            // Merges the first element whose name starts with "Item" from each document into a new
            // document. When only one document has such an element, that document is returned as
            // it is; when neither has one, an empty document is returned.
            XmlNode ndMain = GetFirstItem(xmain);
            XmlNode ndAux = GetFirstItem(xaux);
            if (ndMain != null)
            {
                if (ndAux != null)
                {
                    XmlNode node = this.MergeNodes(ndMain, ndAux, target);
                    target.AppendChild(node);
                }
                else
                    return xmain;
            }
            else
            {
                if (ndAux != null)
                    return xaux;
            }
            return target;
        }

        public XmlNode GetFirstItem(XmlDocument xdoc)
        {
            // Only top-level nodes are checked, and the first one whose name starts with "Item" is
            // returned.
            foreach (XmlNode nd in xdoc.ChildNodes)
            {
                if (nd.Name.StartsWith("Item"))
                {
                    return nd;
                }
            }
            return null;
        }

        public XmlNode MergeNodes(XmlNode nodemain, XmlNode nodeaux, XmlDocument target)
        {
            // Returns a copy of the main node in which named children that also appear in the aux
            // node are merged recursively, and named aux children not found in the main node are
            // appended. Aux children without a name are ignored. The result belongs to target.
            XmlNode rootChanged = target.ImportNode(nodemain, true);
            // ok, we have both. now lets recursively merge them
            // we need to via xpath for folders with name

            List<string> names = new List<string>();

            foreach (XmlNode nd in nodemain.ChildNodes)
            {
                if (nd.Attributes != null)
                {
                    XmlAttribute name = nd.Attributes["name"];
                    if (name != null)
                    {
                        string nname = name.Value;
                        foreach (XmlNode ndA in nodeaux.ChildNodes)
                        {
                            if (ndA.Attributes != null)
                            {
                                XmlAttribute nameA = ndA.Attributes["name"];
                                if (nameA != null && nameA.Value == nname)
                                {
                                    XmlNode sel = this.MergeNodes(nd, ndA, target);
                                    // The child to replace is found by element name and name
                                    // attribute in the imported copy; merging happens once for
                                    // each matching aux child.
                                    XmlNode repl = rootChanged.SelectSingleNode(sel.Name + "[@name=\"" + nname + "\"]");
                                    rootChanged.ReplaceChild(sel, repl);
                                    names.Add(nname);
                                }
                            }
                        }
                    }
                }
            }

            // Names already merged are skipped, so only new aux entries are appended.
            foreach (XmlNode ndA in nodeaux.ChildNodes)
            {
                if (ndA.Attributes != null)
                {
                    XmlAttribute nameA = ndA.Attributes["name"];
                    if (nameA != null && !names.Contains(nameA.Value))
                    {
                        XmlNode sel = target.ImportNode(ndA, true);
                        rootChanged.AppendChild(sel);
                    }
                }
            }
            return rootChanged;
        }


        public static string GetOrigin(SPListItem item)
        {
            // The Target column, lowercased, is what customizing lookups compare with the menu's
            // root name.
            return item["Target"].ToString().ToLower();
        }

        public static List<Dictionary<string, Dictionary<string, string>>> GetGovernanceMenus(string userName, string culture)
        {
            // Builds governance menus from the cached SITE type actions of a user and culture.
            // Action URLs go into group dictionaries, VA actions into a second set, and the two
            // policy actions into a "PA-policies" group. Blank and compliance groups, separators,
            // SharePoint actions and actions excluded with NOGP are skipped. When the cache is
            // empty both dictionaries come back empty.
            Dictionary<string, Dictionary<string, string>> mCustomHelpActions = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, Dictionary<string, string>> mCustomHelpVAActions = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, Dictionary<string, string>> mCustomHelpSPActions = new Dictionary<string, Dictionary<string, string>>();
            /* check all custom help menus */
            Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>
                mTypeActions = (Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>>
                    )CommonCore.xcCache.getStoredCacheObject("TypeActions" + userName.ToLower() + culture.ToLower(), false);
            if (mTypeActions != null)
            {
                SortedDictionary<string, Dictionary<string, PTAction>> onemenuactions = mTypeActions["SITE"];
                if (onemenuactions != null)
                {
                    Dictionary<string, string> pol = new Dictionary<string, string>();
                    foreach (string groupName in onemenuactions.Keys)
                    {
                        if (groupName.Trim() == "" || groupName.Trim().ToLower() == "compliance")
                            continue;
                        Dictionary<string, string> oneoperationaction = new Dictionary<string, string>();
                        Dictionary<string, string> oneVAaction = new Dictionary<string, string>();
                        Dictionary<string, PTAction> actionsMenuOperation = onemenuactions[groupName];
                        foreach (string operationName in actionsMenuOperation.Keys)
                        {
                            PTAction action = actionsMenuOperation[operationName];
                            if (action.actiontype != "SEPARATOR" && action.actiontype != "SPACTION" && !action.containsExclusion("NOGP"))
                            {
                                // The site-specific query parameters are removed and the
                                // cached-report placeholder is set to false, so the URLs work
                                // without a particular site.
                                string actionUrl = action.URL.Replace("TopType=SITE&", "").Replace("TopGuid=@@Guid@@&", "").Replace("@@Cachedrep@@", "false");
                                if (groupName.Trim().ToLower() == "compliance")
                                    actionUrl += "&cm=true";
                                Dictionary<string, string> oneActionOperation = null;
                                // Policy action ids end in CPPLCY or CPSPAMGRE; other ACTION
                                // entries stay in their group, and VAACTION entries go to the VA
                                // set.
                                if (action.actiontype == "ACTION" && (action.id.EndsWith("CPPLCY") || action.id.EndsWith("CPSPAMGRE")))
                                {
                                    oneActionOperation = pol;
                                }
                                else if (action.actiontype == "ACTION")
                                {
                                    oneActionOperation = oneoperationaction;
                                }
                                else if (action.actiontype == "VAACTION")
                                {
                                    oneActionOperation = oneVAaction;
                                }
                                oneActionOperation.Add(action.name, actionUrl);
                            }
                        }
                        if (oneoperationaction.Count > 0)
                            mCustomHelpActions.Add(groupName, oneoperationaction);
                        if (oneVAaction.Count > 0)
                            mCustomHelpVAActions.Add(groupName, oneVAaction);
                    }
                    if (pol.Count > 0)
                        mCustomHelpActions.Add("PA-policies", pol);
                }
            }
            return new List<Dictionary<string, Dictionary<string, string>>>() { mCustomHelpActions, mCustomHelpVAActions };
        }

        public bool ProcessExclusions(PTAction action, bool checkOperation)
        {
            // Actions va rejects are excluded before anything else; with no va this check is
            // skipped.
            if (va != null && !va.isML(action.URL))
                return false;
            if (checkOperation)
                MergeOperationsExclusion(action);
            // The final decision uses the current user's values and the zone converted from
            // CPZone.
            return action.ProceedWithAction(null, oUser, SPAccessC.GetCPURLZone(CPZone));
        }

        public List<System.Guid> getBASiteCollections(List<Guid> lgBAWAP)
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.GetBASiteCollections", string.Empty, NavigationTimingSwitch);
            // Returns the user's business-admin site collection ids from the admin database, and
            // refills lgBAWAP with their distinct web application ids. A non-empty BAAccessibleSC
            // is returned as it stands, without a query. Read errors are logged and the ids read
            // so far are returned.
            if (BAAccessibleSC.Count > 0)
            {
                WriteTrace(TraceLevel.Verbose, "GetBASiteCollections: early exit, BAAccessibleSC.Count.Count = " + BAAccessibleSC.Count);
                return BAAccessibleSC;
            }
            List<System.Guid> returnList = new List<Guid>();
            // The web application list is cleared even for non-business-administrators, who then
            // get two empty lists.
            lgBAWAP.Clear();
            if (oUser.isUserBusinessAdministrator)
            {
                string sname = sCurrentUser.ToLower();
                string farmguid = string.Empty;
                // The database query uses the de-claimed, lowercased account name and the local
                // farm guid.
                sname = CoreSPCompatible.DeClaimName((IxcCPWeb)null, sCurrentUser).ToLower();
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    {"@FARMGUID", galsaRio.Logic.SPAccess.getFarmGuid ().ToString()},
                    { "@USERNAME", sname}
                };
                WebDataManager sqlAdminDL = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("BALIST");
                CPSqlDataReader reader = sqlAdminDL.GetDatareader("BALIST", "SQL", "GET_BA_COLLECTIONS", param);
                try
                {
                    while (reader.Read())
                    {
                        returnList.Add((Guid)reader["SITEGUID"]);
                        Guid wapGuid = (Guid)reader["WAPGUID"];
                        // Web application ids are added once each, however many of their sites are
                        // listed.
                        if (!lgBAWAP.Contains(wapGuid))
                        {
                            lgBAWAP.Add(wapGuid);
                            WriteTrace(TraceLevel.Verbose, "GetBASiteCollections: added wap guid  = " + wapGuid);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "getBASiteCollections: " + ex.ToString(), CoreCommon.NavigationSwitch);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    sqlAdminDL.CloseAll();
                }
            }
            WriteTrace(TraceLevel.Verbose, "GetBASiteCollections: what did we find?, BAAccessibleWAP.Count = " + BAAccessibleWAP.Count);
            if (BAAccessibleWAP.Count == 0)
            {
                WriteTrace(TraceLevel.Verbose, "GetBASiteCollections: what did we have?, FarmGuid = " + galsaRio.Logic.SPAccess.getFarmGuid());
                WriteTrace(TraceLevel.Verbose, "GetBASiteCollections: what did we find?, USERNAME = " + sCurrentUser);
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.GetBASiteCollections", string.Empty, NavigationTimingSwitch);
            return returnList;
        }

        public static void SetImage(XmlNode node, string sAdd)
        {
            // Replaces the node's image with a variant for the given suffix, such as "_Disabled"
            // or "_root", through AlterImage; the node must have image and type attributes.
            string sImage = node.Attributes["image"].Value;
            string sType = node.Attributes["type"].Value;
            sImage = CommonC.AlterImage(sImage, sType, sAdd);
            node.Attributes["image"].Value = sImage;
        }
        #endregion

        #region New MFFarm support
        public void UpdateFarmCache()
        {
            LoggingUtil.WriteMethodBeginTrace("Navigation.UpdateFarmCache", string.Empty, NavigationTimingSwitch);
            List<FarmDataContract> farms = null;
            List<FarmPropertiesDataContract> farmProperties = null;
            // Rebuilds the cached farm list and farm properties from the admin database. The home
            // farm comes first, with properties built locally. Each other farm is asked for its
            // properties over WCF, retried over REST on SPV15 or later, and kept only when the
            // user has access and its multi-farm version matches. One farm's error skips that
            // farm.
            farms = CommonCore.xcCache.getStoredCacheObject("FARMLISTCACHEKEY", false) as List<FarmDataContract>;
            if ((farms == null) || (farms.Count == 0))
            {
                ProtoActions.AddHomeFarmToFarmToCache();
            }
            // The cached lists are rebuilt from scratch, not merged with the previous values.
            farms = new List<FarmDataContract>();
            farmProperties = new List<FarmPropertiesDataContract>();
            Dictionary<string, galsaRio.Logic.xcFarm> xcFarms = new Dictionary<string, galsaRio.Logic.xcFarm>();
            try
            {
                CPURLZone zone = SPAccessA.getCPWorkingZone(false);
                farms = new List<FarmDataContract>();
                Guid currFarmGuid = galsaRio.Logic.SPAccess.getFarmGuid();
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    List<xcFarm> farmsDb = null;
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        // The database read is nested in a second elevation so it runs with the
                        // application identity.
                        using (xcAdminDB ctx = Linq.createXcAdminDB())
                        {
                            farmsDb = Linq.GetFarmList(ctx).ToList();
                        }
                    }, false);
                    if (farmsDb != null)
                    {
                        foreach (xcFarm xcF in farmsDb)
                        {
                            try
                            {
                                // Every database farm goes into FRESHFARMS, even if its properties
                                // call fails below.
                                xcFarms.Add(xcF.FARMGUID.ToString(), xcF);
                                FarmPropertiesDataContract farmPropContract = new FarmPropertiesDataContract();
                                farmPropContract.FarmGuid = xcF.FARMGUID.ToString();
                                farmPropContract.Zone = zone;
                                if (xcF.FARMGUID == currFarmGuid)
                                {
                                    farms.Insert(0, Common.XCFarm2FarmDataContract(xcF));
                                    farmPropContract.Zone = zone;
                                    farmPropContract.UserHasAccess = true;
                                    farmPropContract.CentralAdminUrl = SPAccessA.getCentralAdminURL(farmPropContract.Zone);
                                    farmPropContract.isREST = CoreCommon.isMVC;
                                    ProtoActions.PopulateContractAux(farmPropContract);
                                    farmProperties.Add(farmPropContract);

                                }
                                else
                                {
                                    WCFClient client = new WCFClient(Common.GetWCFUrl(xcF, "NavigationService"), xcF);
                                    client.isClaims = xcF.IsClaims;
                                    client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                                    client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                                    {
                                        farmPropContract = proxy.GetFarmProperties(farmPropContract);
                                    });
                                    // A failed SOAP call on SPV15 or later is retried once with
                                    // REST enforced.
                                    if (!client.serviceCallSuccessful
                                        && (SPVersion.Version >= SPVersion.SPV15)
                                        && !client.enforceREST)
                                    {
                                        client.enforceREST = true;
                                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                                        {
                                            farmPropContract = proxy.GetFarmProperties(farmPropContract);
                                        });
                                    }
                                    if (client.serviceCallSuccessful)
                                    {
                                        // Farms the user cannot access, or that report a different
                                        // multi-farm version, are left out of both lists.
                                        if (farmPropContract.UserHasAccess && farmPropContract.MultiFarmVersion == MultiFarmVersion)
                                        {
                                            farms.Add(Common.XCFarm2FarmDataContract(xcF));
                                            farmProperties.Add(farmPropContract);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, "Exception in Navigation.UpdateFarmCache() for farm " + xcF.FARMGUID +
                                    ". " + ex.Message, CoreCommon.NavigationSwitch, 135);
                            }
                        }
                    }
                    // All three cache entries are written together at the end.
                    CommonCore.xcCache.StoreCacheObject(xcFarms, "FRESHFARMS", 0, 0);
                    CommonCore.xcCache.StoreCacheObject(farms, "FARMLISTCACHEKEY", 0, 0);
                    CommonCore.xcCache.StoreCacheObject(farmProperties, "FARMLISTPROPERTIESCACHEKEY2", 0, 0);
                });
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Exception in Navigation.UpdateFarmCache(). " + ex.ToString(),
                    CoreCommon.NavigationSwitch, 136);
            }
            LoggingUtil.WriteMethodEndTrace("Navigation.UpdateFarmCache", string.Empty, NavigationTimingSwitch);
        }

        public void UpdateFarmCacheConditionally()
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<xcFarm> farmsDb = null;
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (xcAdminDB ctx = Linq.createXcAdminDB())
                    {
                        farmsDb = Linq.GetFarmList(ctx).ToList();
                    }
                }, false);
                List<FarmDataContract> farms = GetFarms();
                // The full refresh runs only when there is no cached list, when the database holds
                // more farms than the cache, or when the farm list is empty.
                if (farms == null || (farmsDb != null && ((farmsDb.Count > farms.Count) || (SPAccessC.GetXcFarmList().Count == 0))))
                {
                    UpdateFarmCache();
                }
            });
        }

        public string GetCentralAdminURLForMF(string FarmId)
        {
            string AdminURL = "";
            // The home farm answers locally through EnvSpecificNav; other farms are asked over
            // WCF. Errors are logged and return "".
            bool isHomeFarm = SPAccessA.IsHomeFarm(FarmId);
            WindowsImpersonationContext ctx
                = Bridge.DetailsA.ImpersonateBelvovan(isHomeFarm);
            try
            {
                try
                {
                    if (isHomeFarm)
                    {
                        AdminURL = this.EnvSpecificNav.GetCentralAdminURL();
                    }
                    else
                    {
                        WCFClient client = Common.GetWCFClient(FarmId, "NavigationService");
                        client.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                        client.UseServiceClient<INavigationService>(delegate(INavigationService proxy)
                        {
                            AdminURL = proxy.GetCentralAdminURL();
                        });
                    }
                }
                finally
                {
                    if (ctx != null)
                        ctx.Undo();
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "GetCentralAdminURLForMF : " + ex.ToString(), CoreCommon.NavigationSwitch);
            }
            return AdminURL;
        }

        public string GetCentralAdminURL()
        {
            // Central administration URL for the current working zone.
            return SPAccessA.getCentralAdminURL(SPAccessA.getCPWorkingZone(false));
        }

        public List<FarmDataContract> GetFarms()
        {
            List<FarmDataContract> farms = null;
            farms = CommonCore.xcCache.getStoredCacheObject("FARMLISTCACHEKEY", false) as List<FarmDataContract>;
            // An empty cache is seeded with the home farm and then read again, so a list is
            // returned whenever seeding succeeds.
            if ((farms == null) || (farms.Count == 0))
            {
                ProtoActions.AddHomeFarmToFarmToCache();
            }
            return CommonCore.xcCache.getStoredCacheObject("FARMLISTCACHEKEY", false) as List<FarmDataContract>;
        }

        public static FarmDataContract GetFarm(string farmGuid)
        {
            FarmDataContract farm = null;
            List<FarmDataContract> farms = CommonCore.xcCache.getStoredCacheObject("FARMLISTCACHEKEY", false) as List<FarmDataContract>;
            if ((farms != null) && (farms.Count > 0))
            {
                // The guid is matched case-insensitively against the cached list; null is returned
                // when the cache is empty or holds no match.
                farm = farms.Where(sel => sel.FARMGUID.ToString().ToLower() == farmGuid.ToLower()).FirstOrDefault();
                return farm;
            }
            return null;
        }

        #endregion

        #region Obsolete functions
        public void GetLists(XmlNode xmlnode, PTTreeNode nd, string User)
        {
            // Opens the node's site and web and adds its groups, users and lists, without showing
            // groups that have no permissions.
            using (IxcCPSite spsite = SPAccessA.GetSite(nd.SITEGUID))
            {
                using (IxcCPWeb spweb = spsite.GetWeb(nd.guid))
                {
                    getLists(xmlnode, spweb, nd.iNodeId, User, false);
                }
            }
        }

        #endregion

        public bool IsMemberOfControlPointAdminsGroup(string userAccount)
        {
            bool bfound = false;
            // Returns whether the account belongs to the administrators group named below on the
            // configuration site. Accounts are compared by de-claimed name, ignoring case and
            // surrounding spaces. Domain-group members count when the account is in that directory
            // group. Lookup errors are logged and return false.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (IxcCPSite spSite = SPAccessC.GetSite (SPAccessC.GetCPConfigurationSite ().Url))
                {
                    using (IxcCPWeb rootWeb = spSite.RootWeb)
                    {
                        IxcCPUserCollection siteUsers = null;
                        try
                        {
                            string adminsGroupName = "ControlPoint Application Administrators";
                            // A missing group throws here and is caught below, so the check then
                            // returns false.
                            siteUsers = rootWeb.GetGroupByName(adminsGroupName).Users;
                            if (siteUsers != null)
                            {
                                string sDeclaim = CoreSPCompatible.DeClaimName(userAccount);
                                try
                                {
                                    foreach (IxcCPUser thisUser in siteUsers)
                                    {
                                        string sTest = CoreSPCompatible.DeClaimName(rootWeb, thisUser);
                                        if (thisUser.IsDomainGroup)
                                        {
                                            if (ActDirGroupUser.IsUserInADGroup(sTest, sDeclaim))
                                            {
                                                bfound = true;
                                            }
                                        }
                                        else if (sDeclaim.ToLower().Trim() == sTest.ToLower().Trim())
                                        {
                                            bfound = true;
                                        }

                                        // The loop stops at the first match.
                                        if (bfound)
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Error, "IsMemberOfControlPointAdminsGroup: Exception2: " + ex.ToString(), galsaRio.Logic.CoreCommon.NavigationSwitch);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, "IsMemberOfControlPointAdminsGroup: Exception1: " + ex.ToString(), galsaRio.Logic.CoreCommon.NavigationSwitch);
                        }
                    }
                }
            });
            return bfound;
        }
    }
}
