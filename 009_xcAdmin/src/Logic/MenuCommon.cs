/*
 * Shared static helpers for the admin pages. They cover one-time application start-up, per-request
 * login and culture setup, placeholder substitution in action URLs, and farm lists for drop-downs.
 * They also edit RadTreeView menus together with the XML that backs them, and build client-side
 * alert and focus scripts. Menu editing goes through a TreeNavigation object, which maps each
 * RadTreeNode to its PTTreeNode data. After structural edits the tree is rebuilt from, or saved
 * back to, the page property named by TreeProp. Message display funnels through ShowMessage, which
 * escapes text with ConsolidateMessages and registers the script with the ScriptManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Telerik.Web.UI;
using Belvovan.AdminBridge.Logic;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Meter;
using galsaRio.Logic;
using Belvovan.Services;
using Belvovan.CommonCore;

namespace xcAdmin.Logic
{
    public class MenuCommon
    {
        /// <summary>
        /// Key in the page's Properties bag where DeleteFromMenu stores the rebuilt tree XML and
        /// where refreshMenu reads it back to repopulate the tree.
        /// </summary>
        public const string TreeProp = "TREESTORAGE";
        public const string ContextMenu = "CMenu";

        internal static void InitializeApplicationOnBegin()
        {
            // Global.InitializedAlready gates the elevated start-up block so it runs once per
            // application, unless it fails.
            if (!Global.InitializedAlready)
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    // The flag is raised before the work starts, so a second request arriving
                    // during initialization skips the block rather than repeating it.
                    Global.InitializedAlready = true;
                    try
                    {
                        galsaRio.Logic.Traverse.CallProcessOperation = cpPresenter.Services.xcScheduleProto.CallProcessOperation;
                        Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.InitializeApplication();

                        Telemetry.StartApplication();
                    }
                    catch (Exception ex)
                    {
                        // Lowering the flag on failure lets the next request try the whole
                        // initialization again.
                        Global.InitializedAlready = false;
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error Initializing request: " + ex.ToString(), xcPageProto.xcPageSwitch, 871);
                    }

                });
                // End-user services and the version trace run whenever the flag was false on
                // entry, even if the elevated block above just failed.
                EndUserProvisioningServices.EndUserProvisioning eup = new EndUserProvisioningServices.EndUserProvisioning();
                eup.InitializeEndUserServices();
                try
                {
                    // Any failure to read the version is reduced to a trace line, so start-up
                    // continues without it.
                    Version v = CPCommonA.GetCPCurrentVersion(false);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Application_start. Version:" + v.ToString() + "; SharePoint Version:" + Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber, LoggingUtil.GeneralTraceSwitch);
                }
                catch
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Application_start.Version is not available", LoggingUtil.GeneralTraceSwitch);
                }                
            }
            // Runs on every call, outside the one-time block, so a change to the DiscoveryEnabled
            // setting is picked up without a restart.
            galsaRio.Logic.CoreCommon.isDiscoveryEnabled = galsaRio.Logic.SNames.IsTrueOrDefault("DiscoveryEnabled");
        }

        public static string SubBelvovanURL(string sourceTxt, string replaceTxt, string strToFind)
        {
            int iSlash = replaceTxt.LastIndexOf("/");
            if (iSlash > 0)
                replaceTxt = replaceTxt.Substring(0, iSlash + 1);
            return sourceTxt.Replace(strToFind, replaceTxt);
        }



        /// <summary>
        /// Per-request entry for pages: login handling, then thread culture, then the bridge's own
        /// PageLoad, whose string result is returned. An empty string is returned only when
        /// ProcessLoginResults reports false.
        /// </summary>
        public static string PageLoad(xcPage page, bool createSession = false)
        {
            if (!ProcessLoginResults(page))
                return "";
            
            // Under the client object model, the Windows identity name is kept in session as
            // WindowsLoggedInUser.
            if (SPAccessC.isClientOM)
            {
                HttpContext.Current.Session["WindowsLoggedInUser"] = page.User.Identity.Name;
            }
            #region Set Culture
            Thread.CurrentThread.CurrentCulture = page.culture;
            // The UI culture is only replaced when the page's UI culture is a specific culture;
            // for a neutral one the thread keeps its current UI culture.
            if (!page.uiculture.IsNeutralCulture)
                Thread.CurrentThread.CurrentUICulture = page.uiculture;
            // Resource lookups follow the thread's formatting culture (CurrentCulture), not the UI
            // culture set just above.
            Belvovan.CommonCore.xcAdminResources.Culture = Thread.CurrentThread.CurrentCulture;
            #endregion

            return Belvovan.AdminBridge.Logic.Bridge.MenuCommonA.PageLoad(page, createSession);
        } 
      
        /// <summary>
        /// Does its work only on the first, non-postback request. Every path returns true. When a
        /// redirect to the login page is issued, Response.Redirect ends the response, so code after
        /// it does not run.
        /// </summary>
        public static bool ProcessLoginResults(xcPage page)
        {            
            if (!page.IsPostBack)
            {
                if (SPAccessC.isClientOM)
                {
                    // Client object model: redirect when no client login exists and no saved user
                    // is stored, or when a login exists but no stored non-empty password is found
                    // for that domain user.
                    bool Redirect = false;
                    if (!DetailsA.isClientUserLoggedIn())
                    {
                        if (DetailsA.GetSavedUser() == null)
                        {
                            Redirect = true;
                        }
                    }
                    else
                    {
                        string domainUser = DetailsA.GetLoggedInUser();
                        CPUserValues usr = DetailsA.GetUserValues(domainUser);
                        if (usr != null && usr.Pwd != "")
                        {
                            // A stored password for the logged-in domain user is used to
                            // re-establish the remembered login.
                            DetailsA.RememberMe(page, domainUser, usr.Pwd);
                        }
                        else
                        {
                            Redirect = true;
                        }
                    }
                    if (Redirect)
                    {
                        RedirectToLogin(page);
                    }
                }
                else
                {
                    // Non-client mode: if a cloud account is known, the credential kept in session
                    // as LoggedInChruken is re-applied through RememberMe.
                    string Account = Belvovan.Core.Logic.Navigation.Navigation.GetCloudUser();
                    if (!String.IsNullOrEmpty(Account))
                    {
                        string Chruken = (string)HttpContext.Current.Session["LoggedInChruken"];
                        // Only an empty-string credential is excluded here. A missing session
                        // value (null) still reaches RememberMe.
                        if (Account != null && Chruken != "")
                        {
                            DetailsA.RememberMe(page, Account, Chruken);
                        }
                    }
                }
            }
            
            return true;
        }

        public static void RedirectToLogin(xcPage page)
        {
            // The current absolute URL goes URL-encoded in REQUESTOR, so the login page receives
            // the address of the page that sent the user there.
            page.Response.Redirect(galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "Helper/CPLogin.aspx?REQUESTOR=" + HttpUtility.UrlEncode(page.Request.Url.AbsoluteUri));
        }


        /// <summary>
        /// Builds the URL of a report page, choosing between two routes by the Source parameter.
        /// Source "GovPolicy" returns the governance policy edit URL built from GovPolicyId, RuleId
        /// and SessionId. Any other value is treated as the target page under the farm's layouts
        /// folder.
        /// </summary>
        public static string GetRedirectReportURL(System.Collections.Specialized.NameValueCollection parameters)
        {
            string farmguid = parameters["FARMGUID"];
            string goToFile = parameters["Source"];
            if (goToFile == "GovPolicy")
            {
                return GovernancePolicy.GetEditUrl(parameters["GovPolicyId"], parameters["RuleId"], parameters["SessionId"]);
            }

            // Source is read before ConstructQueryString removes it from the collection, so it can
            // still serve as the page name here.
            string queryString = goToFile + "?" + ConstructQueryString(parameters);

            // With no FARMGUID parameter the local farm is used. FARMGUID, when present, is also
            // carried along inside the query string, because only Source and Prefix are stripped.
            if (string.IsNullOrEmpty(farmguid))
            {
                farmguid = SPAccessC.GetFarmId().ToString();
            }

            return CPCommonA.GetFarmUrl(farmguid) + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + queryString;
        }

        /// <summary>
        /// Changes the caller's collection: Source and Prefix are removed from it, so the
        /// collection must be writable. Values are URL-encoded but keys are not. For example,
        /// FARMGUID=g and a="b c" give "FARMGUID=g&amp;a=b+c". An empty collection gives an empty
        /// string.
        /// </summary>
        public static string ConstructQueryString(System.Collections.Specialized.NameValueCollection parameters)
        {
            parameters.Remove("Source");
            parameters.Remove("Prefix");
            List<String> parms = new List<String>();
            foreach (string key in parameters)
            {
                parms.Add(key + "=" + HttpUtility.UrlEncode(parameters[key]));
            }
            return String.Join("&", parms.ToArray());
        }



        /// <summary>
        /// When remote cloud farms exist and no cloud account is stored, this checks the saved user
        /// against the remote farm. It redirects to login if there is no usable account.
        /// </summary>
        public static void CheckForRemoteCloudFarms(xcPage page)
        {
            string RemoteCloudFarmId = quaveRex.Logic.CommonProcessing.CommonC.IsThereCloudFarms();
            if (RemoteCloudFarmId != null)
            {
                string Account = Belvovan.Core.Logic.Navigation.Navigation.GetCloudUser();
                if (string.IsNullOrEmpty(Account))
                {
                    Account = DetailsA.GetSavedUser();
                    // The saved user value "IgnoreCloud" skips the remote check but still counts
                    // as an account, so no redirect follows.
                    if (Account != null && Account != "IgnoreCloud")
                    {
                        string loggedInUser = (string)HttpContext.Current.Session["LoggedInUser"];
                        string loggedInChruken = (string)HttpContext.Current.Session["LoggedInChruken"];
                        // A rejected remote check clears both session credentials and the account,
                        // which sends the user to the login page below.
                        if (!CheckRemoteUser(RemoteCloudFarmId, loggedInUser, loggedInChruken)) { HttpContext.Current.Session["LoggedInUser"] = null; HttpContext.Current.Session["LoggedInChruken"] = null; Account = null; } 
                    }
                    if (Account == null)
                    {
                        RedirectToLogin(page);
                    }
                }
            }
        }

        /// <summary>
        /// Public check that also stores the account and credential through
        /// Navigation.StoreCloudAccount when the remote farm accepts them. It returns false when no
        /// cloud farm exists or the check fails.
        /// </summary>
        public static bool CheckRemoteUser(string Account, string Chruken)
        {
            string RemoteCloudFarmId = quaveRex.Logic.CommonProcessing.CommonC.IsThereCloudFarms();
            if (RemoteCloudFarmId != null)
            {
                if (CheckRemoteUser(RemoteCloudFarmId, Account, Chruken)) { Belvovan.Core.Logic.Navigation.Navigation.StoreCloudAccount(Account, Chruken); return true; }
            }
            return false;
        }

        /// <summary>
        /// Asks the remote farm's NavigationService, with elevated privileges and the configured
        /// navigation timeout, whether the account and credential match. The result is passed out
        /// of the nested delegates through the captured local, which stays false unless the service
        /// call sets it.
        /// </summary>
        private static bool CheckRemoteUser(string RemoteCloudFarmId, string Account, string Chruken)
        {
            bool Authenticated = false;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                WCFClient wcfClient = galsaRio.Logic.Common.GetWCFClient(RemoteCloudFarmId, "NavigationService");
                wcfClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                wcfClient.UseServiceClient<Belvovan.Services.INavigationService>(client =>
                {
                    Authenticated = client.CheckChrucken(Account, Chruken);
                });
            });
            return Authenticated;
        }


        /// <summary>
        /// Builds the farm drop-down items: the item text is the farm name and the value is the
        /// farm's start URL. The current farm is preselected. With check set, each other farm is
        /// asked through its action web service whether it is available, and unavailable farms are
        /// left out.
        /// </summary>
        public static List<RadComboBoxItem> GetFarms4DD(bool check = false)
        {
            List<RadComboBoxItem> Radlst = new List<RadComboBoxItem>();
            List<xcFarm> farms = new List<xcFarm>();
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (xcAdminDB db = galsaRio.Logic.Linq.createXcAdminDB())
                    {
                        farms = galsaRio.Logic.Linq.GetFarmList(db).ToList();
                    }
                }, false);
                // The database read finishes before the loop, so the connection is not held open
                // while remote farms are being probed.
                foreach (xcFarm farm in farms)
                {
                    // Trailing '/' and '\' are trimmed first so the layouts path can be appended
                    // without a double separator.
                    string url = farm.URL.TrimEnd("/\\".ToCharArray());
                    string adminServiceUrl = "";
                    bool avail = true;

                    if (!url.ToLower().Contains("_layouts"))
                    {
                        adminServiceUrl = url + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx";
                        //Append the default page
                        url = url + CoreCommon.FSLayoutsBelvovan() + "xcMain.aspx";
                    }
                    else
                    {
                        adminServiceUrl = Actions.GetAdminServiceURL(url);
                    }
                    bool isCurrentFarm = farm.FARMGUID.ToString() == SPAccessC.GetFarmId().ToString();

                    // The non-short-circuit & evaluates both sides. The current farm is never
                    // probed, and with check false no farm is probed, so all farms are listed as
                    // available.
                    if (!isCurrentFarm & check)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Checking " + farm.FARMNAME, TreeNavigation.NavigationTimingSwitch);
                        try
                        {
                            xcAdmin.xcAdminService.xcActionSvc actSvc = Actions.InitializeAdminService();

                            actSvc.Url = adminServiceUrl;
                            // Web service timeout in milliseconds: 120000 gives each farm up to
                            // two minutes to answer.
                            actSvc.Timeout = 120000;
                            avail = actSvc.IsAvailable();
                        }
                        catch (Exception)
                        {
                            // Any failure of the probe counts as "not available" and only removes
                            // that farm from the list.
                            avail = false;
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Farm " + farm.FARMNAME + " is not available for user " + SPAccessC.GetUserName(), TreeNavigation.NavigationTimingSwitch);
                        }
                    }

                    if (avail)
                    {
                        RadComboBoxItem na = new RadComboBoxItem(farm.FARMNAME, url);
                        na.Selected = isCurrentFarm;
                        Radlst.Add(na);
                    }
                }
            }
            catch (Exception ex)
            { LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "GetFarms4DD:" + ex.ToString(), TreeNavigation.NavigationTimingSwitch, 870); }
            
            return Radlst;
        }

        /// <summary>
        /// The value of the current request's cookie of this name, or an empty string when the
        /// request has none. Pages keep a user's cache key there for their static page methods.
        /// </summary>
        public static string RequestCookieValue(string name)
        {
            HttpCookie c = HttpContext.Current.Request.Cookies[name];
            return c != null && c.Value != null ? c.Value : string.Empty;
        }

        [Obsolete]
        public static string PassObjectInURL(HttpContext context, Object oPassed, string sUrl)
        {
            // The context argument is ignored; the call goes straight to the two-argument
            // overload.
            return PassObjectInURL(oPassed, sUrl);
        }

        public static string PassObjectInURL(Object oPassed, string sUrl)
        {
            return Belvovan.AdminBridge.Logic.Bridge.MenuCommonA.PassObjectInURL(oPassed, sUrl);
        }

        /// <summary>
        /// Adds the selection to the URL through the bridge, then appends the users found in the
        /// selection as a comma-separated Users parameter when there are any.
        /// </summary>
        public static string PassSelectionInURL(List<PTTreeNode> list, string sUrl)
        {
            string CSVUsers = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.ProcessUsers(list);
  
            sUrl = PassObjectInURL(list, sUrl);

            if (CSVUsers != "")
            {
                // The users text is JavaScript-encoded, and each escaped \' is turned back into a
                // plain apostrophe.
                sUrl = sUrl + "&Users=" + LibCommon.JavaScriptEncode(CSVUsers).Replace("\\'", "'");
            }
            return sUrl;
        }

        /// <summary>
        /// Opens a small pop-up that downloads the XML. The XML itself travels through
        /// PassObjectInURL, and the file name gets ".xml" added and is URL-encoded into FILENAME.
        /// </summary>
        public static void CallDownloadPage(string sXml, WebControl ctrl, UpdatePanel upd, string filename)
        {
            string sUrl = "Helper/Download.aspx?FILENAME=" + HttpContext.Current.Server.UrlEncode(filename + ".xml");
            sUrl = PassObjectInURL(sXml, sUrl);
            string sScript = "window.open('" + sUrl + "', " + "'ControlPointDownload', " + "'width=30, height=30," + "status=no,toolbar=no,menubar=no,location=no,scrollbars=no,resizable=no');";
            // Registered under the fixed key "download" for the control's type, so ScriptManager
            // adds it only once per request for that type.
            ScriptManager.RegisterStartupScript(ctrl, ctrl.GetType(), "download", sScript, true);

            // Updating the panel makes a partial postback send the registered startup script to
            // the browser.
            if (upd != null)
                upd.Update();
        }

        /// <summary>
        /// Looks up the object stored under the XKey query-string value, and removes it from the
        /// cache when blnRemove is set. Returns null when the page has no XKey.
        /// </summary>
        public static object GetObjectFromURL(xcPage page, bool blnRemove)
        {
            string xkey = page.Request.QueryString["XKey"];
            object oItem = null;
            if (xkey != null)
            {
                oItem = xcCache.getStoredCacheObject(xkey, blnRemove);
            }
            return oItem;
        }

        public static string GetActionStatus(ActionDataHolder data)
        {
            // Uses the server's local time and default DateTime formatting, followed by the
            // "discovery done" resource text. A warning line is added only when the data holds
            // warnings.
            string sStatus = DateTime.Now + ": " + xcAdminResources.FullDisoveryDone;
            if (!String.IsNullOrEmpty(data.sWarnings))
                sStatus += "</br>" + xcAdminResources.CHECKWARN;
            return sStatus;
        }

        public static bool isRootSite(PTTreeNode ptn)
        {
            // A root site is recognised only by its display name: a WEB node whose name ends with
            // " - " followed by the localized root-site text.
            return ptn.type == "WEB" && ptn.name.EndsWith(" - " + xcAdminResources.ROOTSITE);
        }

        /// <summary>
        /// Returns the site collections a business administrator may reach and fills lgBAWAP with
        /// their distinct web application ids. A non-empty cached TreeNavigation.BAAccessibleSC is
        /// returned at once, and then lgBAWAP is left untouched. Otherwise lgBAWAP is cleared, and
        /// a user who is not a business administrator gets an empty list.
        /// </summary>
        public static List<Guid> getBASiteCollections(TreeNavigation treenav, List<Guid> lgBAWAP)
        {
            if (treenav.BAAccessibleSC.Count > 0)
                return treenav.BAAccessibleSC;

            List<Guid> retlist = new List<Guid>();
            lgBAWAP.Clear();
            if (treenav.oUser.isUserBusinessAdministrator)
            {
                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());
                parms.Add("@USERNAME", treenav.sCurrentUser);
                WebDataManager conn = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("BALIST");
                // The query takes the local farm id and the tree's current user name; each row
                // gives one SITEGUID and its WAPGUID.
                CPSqlDataReader dr = conn.GetDatareader("BALIST", "SQL", "GET_BA_COLLECTIONS", parms);
                try
                {
                    while (dr.Read())
                    {
                        retlist.Add((Guid)dr["SITEGUID"]);
                        Guid WAPGUID = (Guid)dr["WAPGUID"];
                        // Several site collections share a web application, so WAPGUIDs are added
                        // only once.
                        if (!lgBAWAP.Contains(WAPGUID))
                        {
                            lgBAWAP.Add(WAPGUID);
                        }
                    }
                }
                finally
                {
                    // The reader and all connections are closed even when a row fails to convert.
                    if (dr != null)
                        dr.Close();
                    conn.CloseAll();
                }
            }
            return retlist;
        }

        /// <summary>
        /// Replaces @@...@@ placeholders in the action URL with values from the tree node, page and
        /// farm. Returns with no change for a null node. Failures are logged and swallowed, so sUrl
        /// keeps whatever substitutions had been made before the error.
        /// </summary>
        public static void ProcessURL(ref string sUrl, PTTreeNode nd, xcPage page, CPURLZone zone)
        {
            if (nd == null)
                return;
            try
            {
                if (sUrl.IndexOf("@@Guid@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@Guid@@", nd.guid.ToString());
                }
                if (sUrl.IndexOf("@@SiteURL@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@SiteURL@@", HttpUtility.UrlPathEncode(nd.url));
                }
                if (sUrl.IndexOf("@@SiteGuid@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@SiteGuid@@", nd.SITEGUID.ToString());
                }
                if (sUrl.IndexOf("@@WebGuid@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@WebGuid@@", nd.WEBGUID.ToString());
                }
                if (sUrl.IndexOf("@@SessionId@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@SessionId@@", page.SessionId);
                }
                // Resolves one @@aux-key@@ token from the node's auxRsc dictionary. For
                // "x@@aux-Key@@y": iFrom=1 and iTo=10, so the key is Substring(7, 3)="Key" and the
                // token is Substring(1, 11)="@@aux-Key@@". Only the first key found is handled per
                // call, but every occurrence of that same token is replaced.
                if (sUrl.IndexOf("@@aux-") >= 0)
                {
                    int iFrom = sUrl.IndexOf("@@aux-");
                    // The search for the closing @@ starts inside "@@aux-", after its opening @@,
                    // so it finds the closing pair instead of the opening one.
                    int iTo = sUrl.IndexOf("@@", iFrom + 5);
                    if (iTo < 0)
                    {
                        throw new Exception("URL " + sUrl + " cannot be processed.");
                    }
                    string sAuxKey = sUrl.Substring(iFrom + 6, iTo - iFrom - 6);
                    // A key missing from auxRsc throws here, which the catch below logs.
                    string sAuxVal = nd.auxRsc[sAuxKey];
                    sUrl = sUrl.Replace(sUrl.Substring(iFrom, iTo - iFrom + 2), sAuxVal);
                }
                if (sUrl.IndexOf("@@NAME@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@NAME@@", HttpUtility.UrlEncode(nd.name));
                }
                if (sUrl.IndexOf("@@URL@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@URL@@", HttpUtility.UrlPathEncode(nd.url));
                }
                // EditURL is substituted only when the node's auxRsc has that entry; otherwise the
                // placeholder stays in the URL.
                if (sUrl.IndexOf("@@EditURL@@") >= 0 && nd.auxRsc != null && nd.auxRsc.ContainsKey("EditURL"))
                {
                    sUrl = sUrl.Replace("@@EditURL@@", HttpUtility.UrlPathEncode(nd.getProp<string>("EditURL")));
                }
                if (sUrl.IndexOf("@@BelvovanURL@@") >= 0)
                {
                    // Becomes the folder of the current request URL; see SubBelvovanURL.
                    sUrl = SubBelvovanURL(sUrl, page.Request.Url.ToString(), "@@BelvovanURL@@");
                }
                if (sUrl.IndexOf("@@CPConfigURL@@") >= 0)
                {
                    sUrl = sUrl.Replace("@@CPConfigURL@@", SPAccessC.GetCPConfigurationSite().Url);
                }
                if (sUrl.Contains("@@CentralAdmin@@"))
                {
                    sUrl = sUrl.Replace("@@CentralAdmin@@", HttpUtility.UrlPathEncode(SPAccessA.getCentralAdminURL(zone)));
                }
                // Under the client object model, a server-relative SharePoint action URL gets the
                // HOSTEDCONFIGURL setting put in front of it.
                if (SPAccessC.isClientOM && nd.type == "SPACTION" && sUrl.StartsWith("/"))
                {
                    sUrl = CoreCommon.getAppSettings("HOSTEDCONFIGURL") + sUrl;
                }
                if (sUrl.Contains("@@SourceUrl@@"))
                {
                    sUrl = sUrl.Replace("@@SourceUrl@@", HttpUtility.UrlPathEncode(nd.url));
                    // @@UrlType@@ is only replaced when @@SourceUrl@@ was present as well.
                    if (sUrl.Contains("@@UrlType@@"))
                    {
                        sUrl = sUrl.Replace("@@UrlType@@", nd.type);
                    }
                }
            }
            catch (Exception ex)
            {
                string currenterror = String.Format("Error in ProcessURL. Url : {0} - NodeGuid : {1} - NodeSiteGuid : {2} - NodeWebGuid : {3} - NodeName : {4} - NodeUrl : {5}"
                        , sUrl
                        , nd.guid != null ? "is not null" : "is null"
                        , nd.SITEGUID != null ? "is not null" : "is null"
                        , nd.WEBGUID != null ? "is not null" : "is null"
                        , nd.name != null ? nd.name : "is null"
                        , nd.url != null ? nd.url : "is null");
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, currenterror + String.Format("Error Message : {0}", ex.Message + ex.StackTrace), TreeNavigation.NavigationSwitch);
            } 
        }


        /// <summary>
        /// True for mobile devices, and for Safari or Chrome on any platform other than WinNT.
        /// </summary>
        public static bool AlwaysOpenPopUp(HttpRequest Request)
        {
            return Request.Browser.IsMobileDevice ||
            ((Request.Browser.Browser.ToLower().IndexOf("safari") >= 0 ||
               Request.Browser.Browser.ToLower().IndexOf("chrome") >= 0) &&
               Request.Browser.Platform != "WinNT");
        }

        /// <summary>
        /// Decides whether an action opens in a new window. The base value is the PopUpDefault
        /// setting, or a SharePoint action under forms login from a remote client whose URL does
        /// not contain "PageShell". After that, the node can force it on in three ways, checked in
        /// this order: a GOVPOLMGR action, a SharePoint action on SPV15 or later, or a SharePoint
        /// action on another farm that is online.
        /// </summary>
        public static bool OpenInANewWindow(bool isSPACTION, PTTreeNode node, string url)
        {
            bool blnOpenInANewWindow = SNames.IsTrue("PopUpDefault") ||
                isSPACTION && DetailsA.isForms() && !HttpContext.Current.Request.IsLocal && !url.Contains("PageShell");

            // Without a node only the base value applies, and a warning is logged.
            if (node == null)
            {
                string trace = String.Format("Warning in check for open action in a new window. Node object is null");
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, trace, TreeNavigation.NavigationSwitch);
                return blnOpenInANewWindow;
            }

            try
            {
                LoggingUtil.WriteTrace(
                    System.Diagnostics.TraceLevel.Verbose,
                    String.Format("Check for open action in a new window. NodeActionId : {0} - NodeFarmGuid : {1}"
                    , node.actionId != null ? node.actionId : "is null"
                    , node.FARMGUID != null ? node.FARMGUID.ToString() : "is null"),
                    TreeNavigation.NavigationSwitch);

                // Governance policy manager actions always open in a new window, whatever the base
                // value.
                if (node != null && node.actionId != null && node.actionId.EndsWith("GOVPOLMGR"))
                {
                    blnOpenInANewWindow = true;
                }
                else if (!blnOpenInANewWindow && isSPACTION && node != null && Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV15)
                {
                    blnOpenInANewWindow = true;
                }
                else if (!blnOpenInANewWindow && isSPACTION && node != null && !SPAccessC.IsHomeFarm(node.FARMGUID))
                {
                    // For a remote farm, the result follows the farm's IsOnline flag; if no
                    // properties are returned, the value stays false.
                    Belvovan.Core.Logic.DataContract.FarmPropertiesDataContract farmDc = galsaRio.Logic.ProtoActions.GetFarmProperties(node.FARMGUID.ToString());
                    if (farmDc != null)
                    {
                        blnOpenInANewWindow = farmDc.IsOnline;
                    }
                }
            }
            catch (Exception ex)
            {
                string currenterror = String.Format("Error in check for open action in a new window. NodeActionId : {0} - NodeFarmGuid : {1}"
                    , node.actionId != null ? node.actionId : "is null"
                    , node.FARMGUID != null ? node.FARMGUID.ToString() : "is null");

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, currenterror, TreeNavigation.NavigationSwitch);
            }

            return blnOpenInANewWindow;
        }

        /// <summary>
        /// Leaves exactly one selected element in the document: every element with select='true' is
        /// reset to false, then the given node is marked true. The node must belong to a document,
        /// because OwnerDocument is used.
        /// </summary>
        public static void SelectXMLNodeinDoc(XmlNode myNode)
        {
            foreach (XmlElement xn in myNode.OwnerDocument.SelectNodes("//*[@select='true']"))
            {
                ToggleSelectXMLNode(xn, false);
            }

            ToggleSelectXMLNode(myNode, true);
        }

        /// <summary>
        /// The node must be an XmlElement. The attribute is written as lowercase "true" or "false",
        /// which is the form the XPath in SelectXMLNodeinDoc matches.
        /// </summary>
        public static void ToggleSelectXMLNode(XmlNode myNode, bool blnSelect)
        {
            ((XmlElement)myNode).SetAttribute("select", blnSelect.ToString().ToLower());
        }

        /// <summary>
        /// Linear search over every node. Returns the first whose FullPath equals the given path
        /// exactly, or null.
        /// </summary>
        public static RadTreeNode FindNodeByFullPath(RadTreeView tree, string ValuePath)
        {
            foreach (RadTreeNode node in tree.GetAllNodes())
            {
                if (node.FullPath == ValuePath)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the selected menu item one step up or down in the XML and then rebuilds the tree
        /// from it. The item can pass into a neighbouring branch, into an empty folder, or out to
        /// the level above.
        /// </summary>
        public static void MoveVertically(xcTreeView tree, bool blnUp, TreeNavigation trv, xcButton btnRemove)
        {
            // Nothing moves when no node is selected or the chosen node is at root level.
            if ((tree.SelectedNode == null && tree.PrevSelectedNode == null) ||
                (tree.SelectedNode ?? tree.PrevSelectedNode).ParentNode == null) //not allowed to change order of root folders
                return;


            XmlNode inputNode = GetSelectedNode(tree, trv);
            XmlNode oParent = inputNode.ParentNode;
            XmlNode xSibling = null;
            if (blnUp)
            {
                xSibling = inputNode.PreviousSibling;
            }
            else
            {
                xSibling = inputNode.NextSibling;
            }
            XmlNode originalParent = oParent;
            if (oParent != null)
            {
                XmlDocument xmloParent = oParent as XmlDocument;
                XmlDocument siblingDoc = null;
                if (xSibling != null)
                {
                    siblingDoc = xSibling as XmlDocument;
                }
                // A sibling with children is entered: moving up puts the node after that sibling's
                // last child, moving down puts it before the first child. Flipping blnUp turns the
                // insertion at the end into InsertAfter or InsertBefore.
                if (xSibling != null && xSibling.ChildNodes.Count > 0)
                {
                    oParent = xSibling;
                    if (blnUp)
                    {
                        xSibling = xSibling.ChildNodes[xSibling.ChildNodes.Count - 1];
                    }
                    else
                    {
                        xSibling = xSibling.ChildNodes[0];
                    }
                    blnUp = !blnUp;
                }
                else if (xSibling != null && xSibling.ChildNodes.Count == 0)
                {
                    XmlElement xsiblingEl = xSibling as XmlElement;
                    // An empty sibling is entered only if its type attribute contains FOLDER; the
                    // node is then appended as its only child. Any other empty sibling simply
                    // swaps places with the node.
                    if (xsiblingEl != null && xsiblingEl.Attributes["type"] != null && xsiblingEl.Attributes["type"].Value.IndexOf("FOLDER") >= 0)
                    {
                        oParent = xSibling;
                    }


                }
                else if (xSibling == null)
                {
                    // At the first or last position the node leaves its parent. The old parent
                    // becomes the anchor and the grandparent the new parent, so the node lands
                    // just before (up) or after (down) its former parent. The loop runs once
                    // unless the parent is the document itself.
                    while (xSibling == null)
                    {
                        if (oParent == null || xmloParent != null)
                        {
                            break;
                        }
                        xSibling = oParent;
                        oParent = oParent.ParentNode;
                    }
                }
                // No move happens when the parent or the chosen sibling is the XmlDocument, so
                // nodes are never placed at document level.
                if (xSibling != null && siblingDoc == null && xmloParent == null)
                {
                    originalParent.RemoveChild(inputNode);
                    if (oParent != null)
                    {
                        if (oParent.ChildNodes != null && oParent.ChildNodes.Count > 0)
                        {
                            if (blnUp)
                            {
                                oParent.InsertBefore(inputNode, xSibling);
                            }
                            else
                            {
                                oParent.InsertAfter(inputNode, xSibling);
                            }
                        }
                        else
                        {
                            oParent.AppendChild(inputNode);
                        }
                    }
                }
            }

            // The moved node is marked as the selected one in the XML, and the tree is rebuilt
            // from the stored XML with that selection restored.
            SelectXMLNodeinDoc(inputNode);

            refreshMenu(tree, false, "", trv, btnRemove);
        }

        /// <summary>
        /// Repopulates the tree from the XML kept under TreeProp, then picks the node to select.
        /// After a delete that is nothing; otherwise it is the node at valuePath, or the current
        /// selection when no path is given. If none is found it falls back to the first root. The
        /// chosen node is selected, expanded, and shown with its ancestors open.
        /// </summary>
        public static void refreshMenu(xcTreeView tree, bool blnDelete, string valuePath, TreeNavigation trv, xcButton btnRemove)
        {
            //recreate the menu
            trv.ResetNextGenerator("treegenerator");
            // The generator named "treegenerator" is reset first, so the repopulated nodes get
            // their ids from a fresh sequence.
            trv.populateTreeFromXML(tree, TreeProp, true, true, false);

            if (!blnDelete)
            {
                RadTreeNode currSelected = null;
                if (!string.IsNullOrEmpty(valuePath))
                {
                    currSelected = FindNodeByFullPath(tree, valuePath);
                }
                else
                {
                    currSelected = tree.SelectedNode;
                }
                tree.PrevSelectedNode = currSelected;
            }
            else
            {
                tree.PrevSelectedNode = null;
            }
            if (tree.PrevSelectedNode == null && tree.Nodes != null && tree.Nodes.Count > 0)
            {
                tree.PrevSelectedNode = tree.Nodes[0];
            }
            if (tree.PrevSelectedNode != null && !tree.PrevSelectedNode.Selected)
            {
                tree.PrevSelectedNode.Selected = true;
            }
            if (tree.PrevSelectedNode != null)
            {
                tree.PrevSelectedNode.Expanded = true;
                tree.PrevSelectedNode.ExpandParentNodes();
            }
        }

        /// <summary>
        /// Removes the selected nodes and saves the rebuilt XML under TreeProp. Returns false only
        /// when nothing is selected. Removing a child selects its parent and also drops its entry
        /// from FarmNodes by node id. Root nodes are removed only when blnDeleteRoot is set.
        /// </summary>
        public static bool DeleteFromMenu(xcTreeView tree, bool blnDeleteRoot, TreeNavigation trv)
        {
            if (tree.SelectedNodes.Count < 1)
                return false;

            foreach (RadTreeNode node in tree.SelectedNodes)
            {
                if (node.ParentNode != null)
                {
                    node.ParentNode.Selected = true;
                    node.Remove();
                    PTTreeNode pDel = trv.getNodeInfo(node);
                    trv.FarmNodes.Remove(pDel.iNodeId);
                }
                else if (blnDeleteRoot && tree.Nodes.Contains(node))
                {
                    tree.Nodes.Remove(node);
                }

            }
            ((xcPage)tree.Page).Properties[TreeProp] = trv.RebuildXmlTree(tree);
            return true;

        }

        public static XmlNode GetSelectedNode(xcTreeView tree, TreeNavigation trv)
        {
            RadTreeNode node = tree.SelectedNode; 
            // PrevSelectedNode wins when it differs from the current selection or when nothing
            // is currently selected.
            if (tree.PrevSelectedNode != null && (tree.SelectedNode == null || tree.PrevSelectedNode.FullPath != tree.SelectedNode.FullPath))
            {
                node = tree.PrevSelectedNode;
            }
            // Returns the XML node behind the chosen tree node, through its PTTreeNode data.
            return trv.getNodeInfo(node).xmlNode;
        }

        /// <summary>
        /// Shows the localized "select a node" alert with the tree's name filled in.
        /// </summary>
        public static void SelectNodeFirst(xcButton btn, string sTreeName)
        {
            MenuCommon.PopupAlert(String.Format(xcAdminResources.SelectNode, sTreeName), btn);
        }

        /// <summary>
        /// A node counts as disabled when its image path contains "disabled" in any letter case;
        /// the XML element must have an image attribute.
        /// </summary>
        public static bool IsNodeEnabled(XmlNode node)
        {
            return node.Attributes["image"].Value.ToLower().IndexOf("disabled") == -1;
        }

        public static bool IsNodeEnabled(RadTreeNode node)
        {
            return node.ImageUrl.ToLower().IndexOf("disabled") == -1;
        }

        /// <summary>
        /// Rewrites the element's image through AlterImage, using its type and the given suffix.
        /// Both the image and type attributes must exist.
        /// </summary>
        public static void SetImage(XmlNode node, string sAdd)
        {
            string sImage = node.Attributes["image"].Value;
            string sType = node.Attributes["type"].Value;
            sImage = quaveRex.Logic.CommonProcessing.CommonC.AlterImage(sImage, sType, sAdd);
            node.Attributes["image"].Value = sImage;
        }

        /// <summary>
        /// Case-sensitive: "web_Disabled.gif" becomes "web.gif", but a lower-case "_disabled" is
        /// left unchanged.
        /// </summary>
        public static string GetEnabledImage(string imageURL)
        {
            return imageURL.Replace("_Disabled", "");
        }

        /// <summary>
        /// Adds the local farm as a root node, with its type image and the Central Administration
        /// URL as its link.
        /// </summary>
        public static void AddRoot(xcTreeView tree, TreeNavigation trv)
        {
            int childId = -1;
            PTTreeNode node = quaveRex.Logic.CommonProcessing.CommonC.getFarmNode();
            node.image = trv.getImagebyType(node.type);
            node.url = trv.nav.GetCentralAdminURLForMF(node.FARMGUID.ToString());
            RadTreeNode treenode = trv.createNode(node, null, ref childId);
            tree.Nodes.Add(treenode);
        }

        /// <summary>
        /// Adds one root per distinct farm among the given nodes. A farm whose node cannot be built
        /// is skipped.
        /// </summary>
        public static void AddRootNodes(xcTreeView tree, TreeNavigation trv, List<PTTreeNode> nodes)
        {
            List<Guid> farmGuids = (from p in nodes select p.FARMGUID).Distinct().ToList();

            foreach (Guid farmGuid in farmGuids)
            {
                PTTreeNode node = null;
                int childId = -1;
                // Impersonating the zero token reverts the thread to the process identity; the
                // returned context goes to the farm lookup.
                WindowsImpersonationContext currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                node = MenuCommonA.GetFarmNodeMF(farmGuid, node, currentContext);

                if (node != null)
                {
                    node.image = trv.getImagebyType(node.type);
                    node.url = trv.nav.GetCentralAdminURLForMF(node.FARMGUID.ToString());
                    RadTreeNode treenode = trv.createNode(node, null, ref childId);
                    tree.Nodes.Add(treenode);
                }
            }
        }

        /// <summary>
        /// Copies the selected source-tree nodes into the target tree. It returns false after
        /// showing an alert when the source has no selection, or in BUILD mode when the target has
        /// nodes but none is selected. Outside BUILD mode, the target's selection is cleared and
        /// farm roots are created first if the target is empty. The results of the per-node adds
        /// are ignored, so the method returns true once it gets that far.
        /// </summary>
        public static bool AddNodes(xcTreeView tvSource, xcTreeView tree, bool blnSubtree,  TreeNavigation trvSource, TreeNavigation trv, xcButton btnRemove )
        {
            if ((!tvSource.MultipleSelect && tvSource.SelectedNode == null) || 
                (tvSource.MultipleSelect && tvSource.SelectedNodes.Count == 0))
            {
                SelectNodeFirst(btnRemove, xcAdminResources.Source);
                return false;
            }
            if (trv.Mode == "BUILD")
            {
                if (tree.Nodes.Count > 0 && tree.SelectedNode == null)
                {
                    SelectNodeFirst(btnRemove, xcAdminResources.Target);
                    return false;
                }
            }
            if (trv.Mode != "BUILD")
            {
                tree.SelectedNodes.Clear();
            }

            if (tree.Nodes.Count == 0 && trv.Mode != "BUILD")
            {
                List<PTTreeNode> selection = trvSource.getNodesInfo(tvSource.SelectedNodes);
                AddRootNodes(tree, trv, selection);
            }
            

            foreach (RadTreeNode selnode in tvSource.SelectedNodes)
            {
                 AddNode(selnode, tree, blnSubtree, trvSource, trv);
            }
            return true;
        }

        public static bool AddNode(RadTreeNode selnode, xcTreeView tree, bool blnSubtree, TreeNavigation trvSource, TreeNavigation trv)
        {
            return AddNode(selnode, tree, blnSubtree, trvSource, trv, null);
        }

        /// <summary>
        /// Adds one source node to the target tree. In BUILD mode it goes under an explicit parent,
        /// the selected folder, or the first root, or it becomes a new root. In other modes folders
        /// are refused and the node is placed under its real ancestor path. When blnSubtree is set,
        /// the children follow recursively.
        /// </summary>
        public static bool AddNode(RadTreeNode selnode, xcTreeView tree, bool blnSubtree, TreeNavigation trvSource, TreeNavigation trv, RadTreeNode parentNode)
        {
            PTTreeNode nd = trvSource.getNodeInfo(selnode);

            // With mixed types allowed, a container covers its whole subtree only when the subtree
            // is being copied. SITE, USERMGMNT and LIST modes then force whole-subtree coverage
            // for every container.
            if (nd.IsContainer() && trv.allowMixedTypes)
                nd.AllChildren = blnSubtree;

            if (nd.IsContainer())
            {
                if (trv.Mode == "SITE" || trv.Mode == "USERMGMNT" || trv.Mode == "LIST")
                {
                    nd.AllChildren = true;
                }
            }

            int iParent = -1;
            bool blnAdded = false;
            RadTreeNode root = null;
            if (trv.Mode == "BUILD")
            {
                RadTreeNode parent = parentNode;
                if (parentNode == null)
                {
                    // A selection that is not a folder cannot take children, so the selection
                    // moves to the first root, which then serves as the parent.
                    if (tree.SelectedNode != null)
                        if (!(trv.getNodeInfo(tree.SelectedNode).type.Contains("FOLDER")))
                        {
                            tree.SelectedNode.Selected = false;
                            tree.Nodes[0].Selected = true;
                        }
                    parent = tree.SelectedNode;
                }
                if (parent == null)
                {

                    root = trv.createNode(nd, null, ref iParent);
                    root.Selected = true;
                    tree.Nodes.Add(root);
                }
                else
                {
                    root = trv.createNode(nd, parent, ref iParent);
                    parent.Expanded = true;
                }
                blnAdded = true;
            }
            else
            {
                if (nd.isFolder())
                {
                    return false;
                }
                List<PTTreeNode> pnodes;


                // Ancestors come from the bridge's lookup on the home farm. For other farms they
                // come from walking up the source tree (see GetNodeFullPath).
                if (SPAccessC.IsHomeFarm(nd.FARMGUID))
                {
                    pnodes = MenuCommonA.getParentsList(nd);
                }
                else
                {
                    pnodes = GetNodeFullPath(selnode,trvSource);
                }

                root = AddNode(nd, tree, trv, pnodes);
                blnAdded = true;
            }
            // Children are added under the new node. Outside BUILD mode the parent argument is not
            // used, and each child finds its own ancestor path.
            if (root != null && blnSubtree)
            {
                foreach (RadTreeNode child in selnode.Nodes)
                {
                    AddNode(child, tree, blnSubtree, trvSource, trv, root);
                }
            }
            return blnAdded;
        }

        /// <summary>
        /// Inserts a node under its ancestor chain, which runs from nearest to farthest, and
        /// returns the tree node. An existing copy is reused and updated. It returns null when a
        /// checked ancestor already covers the node. With no ancestor list, nothing new is added.
        /// </summary>
        public static RadTreeNode AddNode(PTTreeNode nd, xcTreeView tree, TreeNavigation trv, List<PTTreeNode> parents)
        {
            RadTreeNode exists = isNodeInTree(nd, tree, trv);
            if (exists != null)
            {
                exists.Selected = true;
                exists.ExpandParentNodes();
                // A non-checkable existing node here is an ancestor that was created earlier as a
                // placeholder.
                if (!exists.Checkable)
                {
                    //handle case where web under root has content parent (a normal web)
                    if (nd.type == "WEB" || nd.isList())
                    {
                        PTTreeNode ptn = trv.getNodeInfo(exists);
                        // A disabled placeholder takes the real node's image, which turns it into
                        // a real entry.
                        if (!ptn.isEnabled())
                        {
                            ptn.image = nd.image;
                            exists.ImageUrl = nd.image;
                        }

                        //allow list or sites must be the choice they make if they don't then we need to remove the lists if they are a web
                        if (nd.type == "WEB" && !trv.allowListsAndSites && exists.Nodes.Count > 0)
                        {
                            List<RadTreeNode> deleteLst = new List<RadTreeNode>();
                            foreach (RadTreeNode child in exists.Nodes)
                            {
                                if (trv.getNodeInfo(child).isList())
                                {
                                    deleteLst.Add(child);
                                }
                            }
                            if (deleteLst.Count > 0)
                            {
                                foreach (RadTreeNode rdn in deleteLst)
                                { rdn.Remove(); }
                            }
                        }
                    }
                    return exists;
                }
                else if (nd.AllChildren)
                {
                    exists.Checked = true;
                    //remove all children because they are included anyways
                    if (exists.Nodes.Count > 0)
                        exists.Nodes.Clear();
                }
                return exists;
            }

            bool blnHasParent = false;
            int iParent = -1;
            RadTreeNode parent = null;
            if (parents != null)
            {
                // Scans ancestors from the nearest. The first one already in the tree becomes the
                // parent, and later ones are ignored.
                for (int i = 0; i < parents.Count; i++)
                {
                    if (!blnHasParent)
                    {
                        PTTreeNode parentNode = parents[i];
                        RadTreeNode exist = isNodeInTree(parentNode, tree, trv);
                        if (exist != null)
                        {
                            // The ancestor covers the node when it is checked, or when the node is
                            // a list within two levels of its own enabled web. Such coverage
                            // allows the insert only under a list ancestor, which is unchecked so
                            // the list can be picked, or for a list when lists and sites may be
                            // mixed. Otherwise the method returns null.
                            if (exist.Checkable && exist.Checked || 
                                (nd.isList() &&
                                i < 2 &&
                                parentNode.type == "WEB" &&
                                IsNodeEnabled(exist) &&
                                parentNode.guid == nd.WEBGUID))
                            {
                                if (parentNode.isList() || (nd.isList() && trv.allowListsAndSites))
                                {
                                    if (parentNode.isList())
                                    {
                                        exist.Checked = false;
                                    }
                                    blnHasParent = true;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                blnHasParent = true;
                            }
                            if (blnHasParent)
                            {
                                // A disabled list ancestor keeps the image from the ancestor list,
                                // on both the tree node and its data.
                                if (parentNode.isList() && !parentNode.isEnabled())
                                {
                                    exist.ImageUrl = parentNode.image;
                                    PTTreeNode tNode = trv.getNodeInfo(exist);
                                    if (tNode != null)
                                    {
                                        tNode.image = parentNode.image;
                                    }
                                }
                                iParent = i;
                                parent = exist;
                            }
                        }

                    }
                }


                // With no ancestor present, the chain hangs under the first root, if any, and all
                // ancestors are created. For parents [web W, site S, farm F] with only F present:
                // S is created under F, then W under S, then the node under W.
                if (!blnHasParent)
                {
                    if (tree.Nodes.Count > 0)
                    {
                        parent = tree.Nodes[0];
                    }
                    iParent = parents.Count;
                }
                int childId ;
                // Missing ancestors are created from farthest to nearest. Webs and lists among
                // them get "_Disabled" images, marking them as path placeholders; others get
                // context menus.
                for (int i = iParent - 1; i >= 0; i--)
                {
                    childId = -1;
                    exists = trv.createNode(parents[i], parent, ref childId);
                    if (parents[i].type == "WEB" || parents[i].isList())
                    {
                        PTTreeNode currentNode = trv.getNodeInfo(exists);
                        currentNode.image = quaveRex.Logic.CommonProcessing.CommonC.AlterImage(currentNode.image, currentNode.type, "_Disabled");
                        exists.ImageUrl = currentNode.image;
                    }
                    else
                    {
                        trv.AddContextMenuNode(tree, parents[i], exists);
                    }
                    parent = exists;
                }
                childId = -1;
                exists = trv.createNode(nd, parent, ref childId);
                // USERMGMNTGROUP mode does not select the node it adds.
                if (trv.Mode != "USERMGMNTGROUP")
                {
                    exists.Selected = true;
                }
                exists.Checked = nd.AllChildren;
                trv.AddContextMenuNode(tree, nd, exists);
                exists.ExpandParentNodes();
                return exists;
            }
            return exists;
        }

        /// <summary>
        /// Collects the data of each ancestor of the source node, nearest first and folders
        /// skipped, in the order that AddNode expects.
        /// </summary>
        public static List<PTTreeNode> GetNodeFullPath(RadTreeNode selnode, TreeNavigation trvSource)
        {
            List<PTTreeNode> parents = new List<PTTreeNode>();
            for (RadTreeNode parentNode = selnode.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
            {
                PTTreeNode pnd = trvSource.getNodeInfo(parentNode);
                if (!pnd.isFolder())
                {
                    parents.Add(pnd);
                }
            }
            return parents;
        }

        /// <summary>
        /// Linear scan using PTTreeNode.isEqual; returns the first match or null.
        /// </summary>
        public static RadTreeNode isNodeInTree(PTTreeNode selnode, xcTreeView tree, TreeNavigation trv)
        {
            foreach (RadTreeNode node in tree.GetAllNodes())
            {
                if (trv.getNodeInfo(node).isEqual(selnode))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a LIB node whose guid matches the given node. The FindNode call then removes the
        /// first LIB node with that guid.
        /// </summary>
        public static void RemoveLibNode(PTTreeNode sel, xcTreeView trMenu, TreeNavigation trv)
        {
            RadTreeNode libTreeNode = null;
            foreach (RadTreeNode node in trMenu.GetAllNodes())
            {
                PTTreeNode ptn = trv.getNodeInfo(node);
                if (ptn.guid == sel.guid && ptn.type == "LIB")
                {
                    libTreeNode = node;
                }
            }
            if (libTreeNode != null)
            {
                trMenu.FindNode(n => trv.getNodeInfo(n).guid == trv.getNodeInfo(libTreeNode).guid && trv.getNodeInfo(n).type == "LIB").Remove();
            }
        }

        /// <summary>
        /// Creates an XML element for the source node. It copies the tree image and marks a WEB
        /// whose image ends in "_notinherited" with security="unique". iNodeId is reset to -1
        /// before createXMLNode sets it through ref. With blnSubtree, the source node's inner XML
        /// is copied under the new element.
        /// </summary>
        private static XmlElement AddNode(TreeNavigation trvSource, TreeNavigation trv, RadTreeNode tnode, XmlDocument myXml, int iParentId, bool blnSubtree, ref int iNodeId)
        {
            PTTreeNode nd = trvSource.getNodeInfo(tnode); 
            iNodeId = -1;
            XmlElement subnoderet = trv.createXMLNode(myXml, true, nd.name, nd.url, nd.type, nd.guid, iParentId, nd.actionId, nd.auxRsc, ref iNodeId);
            subnoderet.SetAttribute("image", tnode.ImageUrl);
            if (nd.type == "WEB" && tnode.ImageUrl.EndsWith("_notinherited"))
            {
                subnoderet.SetAttribute("security", "unique");
            }
            if (blnSubtree)
            {
                subnoderet.InnerXml = nd.xmlNode.InnerXml;
            }
            return subnoderet;
        }

        /// <summary>
        /// Checkable nodes by mode. In USERMGMNT and LIST, and in USERMGMNTGROUP with mixed types,
        /// containers and webs other than root sites are checkable. In SITE mode, containers other
        /// than SITE are checkable. In USERMGMNT and LIST with chooseitems, lists are checkable
        /// too. In USERMGMNTGROUP with allowGroupsChecked, every node is checkable.
        /// </summary>
        public static bool isNodeCheckable(PTTreeNode nd, TreeNavigation trn)
        {
            string mode = trn.Mode;
            bool isCheckable = false;
            //In the cast of mixed types in the target tree allow users to pick folders
            if ((mode == "USERMGMNT" || mode == "LIST" || (mode == "USERMGMNTGROUP" && trn.allowMixedTypes)) && (nd.IsContainer() || (nd.type == "WEB" && !isRootSite(nd))) ||
                (mode == "SITE" && nd.IsContainer() && nd.type != "SITE") ||
                ((mode == "USERMGMNT" || mode == "LIST") && (nd.isList() && trn.chooseitems))
                )
            {
                isCheckable = true;
            }

            if (!isCheckable && mode == "USERMGMNTGROUP" && (trn.allowGroupsChecked))
            {
                isCheckable = true;
            }
            return isCheckable;
        }

        /// <summary>
        /// Returns null when the panel item or the control is missing. A control of another type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static T find<T>(RadPanelBar bar, string itemname, string name)
            where T : Control
        {
            RadPanelItem item = bar.FindItemByValue(itemname);
            if (item != null)
            {
                return (T)item.FindControl(name);
            }
            return null;
        }

        public static void UpdateUPanel(RadPanelBar bar, string itemname, string panelname)
        {
            UpdatePanel upd = find<UpdatePanel>(bar, itemname, panelname);
            if (upd != null)
            {
                upd .Update();
            }
        }

        /// <summary>
        /// Adds a context menu named name to the tree. Each dictionary entry becomes an item whose
        /// value is the key and whose text is the entry's value, all with the same arrow image.
        /// </summary>
        public static void AddContextMenu(xcTreeView tree, string name, Dictionary<string, string> items)
        {
            RadTreeViewContextMenu mnu = new RadTreeViewContextMenu();
            mnu.Skin = "Outlook";
            mnu.ID = name;
            mnu.ExpandAnimation.Type = AnimationType.InOutQuad;
            mnu.ExpandAnimation.Duration = 30;
            mnu.CollapseAnimation.Type = AnimationType.None;
            mnu.CollapseAnimation.Duration = 0;
            mnu.Font.Size = FontUnit.Point(10);
            if (items != null)
            {
                foreach (string key in items.Keys)
                {
                    RadMenuItem mnuitem = new RadMenuItem(items[key]);
                    mnuitem.Value = key;
                    mnuitem.ImageUrl = "~/Images/nextpg.gif";
                    mnu.Items.Add(mnuitem);
                }
            }
            tree.ContextMenus.Add(mnu);
        }

        /// <summary>
        /// Shows the joined messages as an alert. The focus script and panel update happen only
        /// when a focus control is given.
        /// </summary>
        public static void DisplayMessages(string[] sMessage, WebControl DisplayControl, UpdatePanel updpanel, WebControl ctrlSetFocus)
        {
            PopupAlert(ConsolidateMessages(sMessage), DisplayControl);
            if (ctrlSetFocus != null)
            {
                SetFocusLater(ctrlSetFocus);
                if (updpanel != null)
                    updpanel.Update();
            }
        }

        /// <summary>
        /// Joins non-empty messages with "; &lt;br/&gt; " after HTML-escaping line breaks and
        /// quotes. Null or empty entries are skipped. For example, ["a\nb", "", "it's"] gives
        /// "a&lt;br/&gt;b; &lt;br/&gt; it&amp;#39;s".
        /// </summary>
        public static string ConsolidateMessages(string[] sMessages)
        {
            StringBuilder sbReturn = new StringBuilder();

            foreach (string sMessage in sMessages)
            {
                if (!String.IsNullOrEmpty(sMessage))
                {
                    if (sbReturn.Length > 0)
                    {
                        sbReturn.Append(@"; <br/> ");
                    }
                    // Line breaks become <br/> and single quotes become &#39;, so the text can sit
                    // inside a quoted script string.
                    sbReturn.Append(sMessage.Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;")); // encoded for '
                }
            }
            return sbReturn.ToString();
        }

        public static void DisplayMessages(string[] sMessage, string title, WebControl DisplayControl, UpdatePanel updpanel, WebControl ctrlSetFocus)
        {
            string consolidatedMessage = ConsolidateMessages( sMessage);
            // The title is put in front of the messages with no separator.
            PopupAlert(title + consolidatedMessage, DisplayControl);
            if (ctrlSetFocus != null)
            {
                SetFocusLater(ctrlSetFocus);
                if (updpanel != null)
                    updpanel.Update();
            }
        }

        public static void SetFocusLater(Control ctrl)
        {
            // Focus is applied 700 ms later in the browser, after the page has settled. Under the
            // fixed key "setfocus", ScriptManager adds only one such block per request for the
            // control's type.
            string sScript = "setTimeout(\" var ctrl = $get('" + ctrl.UniqueID + "'); " + "if (ctrl != null) { ctrl.focus(); } \", 700);";
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "setfocus", sScript, true);
        }

        /// <summary>
        /// Builds a radalert call with the message, a "ControlPoint" title and an icon class picked
        /// by the image type. On a postback the script goes in as a raw block with its own script
        /// tags. On the first load it runs through setTimeout after 515 ms, with backslashes and
        /// double quotes escaped for the wrapping string.
        /// </summary>
        public static void ShowMessage(Control control, string stitle, string smessage, UpdatePanel upd, MsgImageType imageType)
        {
            StringBuilder sScript = new StringBuilder("");

            if (stitle != "")
            {
                stitle = "ControlPoint: " + stitle;
            }
            else
            {
                stitle = "ControlPoint";
            }

            if (control.Page.IsPostBack)
            {
                sScript.Append("<script language='javascript'>");
            }

            // The leading space lets the icon class be appended straight onto the pop-up's
            // existing class names.
            sScript.Append("var imageId = ' icon");
            sScript.Append(((int)imageType).ToString());
            sScript.Append("';");

            //Translate line feed to html break and remove line feed and escape character
            sScript.Append("var oWnd = radalert('");
            // Quotes are doubled first and then turned into &#39; by ConsolidateMessages, so every
            // ' reaches the browser as an entity.
            sScript.Append(MenuCommon.ConsolidateMessages(new String[] { smessage.Replace("'", "''") }));
            sScript.Append("',0,0,'");
            sScript.Append(stitle);
            sScript.Append("');");

            sScript.Append("var popupElement = oWnd.get_popupElement();");
            sScript.Append("popupElement.className = popupElement.className + imageId;");
            // Pages under the xcAdminActions master also switch to the selection or parameters
            // tab, as that master's ShowSelectionOnError says.
            if (upd != null && upd.Page.Master is xcAdminActions)
            {
                if (((xcAdminActions)upd.Page.Master).ShowSelectionOnError)
                {
                    sScript.Append("toggleTabItem('itemSelection',true);");
                }else{
                    sScript.Append("toggleTabItem('itemParameters',true);");
                }
            }

            if (control.Page.IsPostBack)
            {
                sScript.Append("</script>");
            }
           
            string btnscript = sScript.ToString();

            if (control.Page.IsPostBack)
            {
                // The key "alertCustom" is fixed, so ScriptManager keeps only the first message
                // registered in a request for this control type.
                ScriptManager.RegisterClientScriptBlock(control, control.GetType(), "alertCustom", btnscript, false);
            }
            else if (!String.IsNullOrEmpty(btnscript))
            {
                btnscript = "setTimeout(\"" + btnscript.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",515);";
                ScriptManager.RegisterStartupScript(control, control.GetType(), "alertCustom", btnscript, true);
            }
            
                if (upd != null)
                    upd.Update();
            
        }

        public static void ShowMessage(Control control, string stitle, string smessage, UpdatePanel upd = null)
        {
            MenuCommon.ShowMessage(control, stitle, smessage, upd, MsgImageType.Info);
        }

        public static void ShowError(Control control, string smessage, UpdatePanel upd)
        {
            MenuCommon.ShowMessage(control, xcAdminResources.Error, smessage, upd, MsgImageType.Error);
        }

        /// <summary>
        /// Escapes apostrophes as \' and shows an info message with the default title.
        /// </summary>
        public static void PopupAlert(string message, WebControl ctrl)
        {
            MenuCommon.ShowMessage(ctrl, "", message.Replace("'","\\'"), null);
        }

        public static void PopupAlert(string message, string title, WebControl ctrl)
        {
            MenuCommon.ShowMessage(ctrl, title, message.Replace("'", "\\'"),null);
        }


        /// <summary>
        /// Selects tnode and unselects other selected nodes of a different type, though lists of
        /// different types may stay selected together. Returns true when the selection was changed
        /// in any way.
        /// </summary>
        public static Boolean SetTreeSelection(RadTreeNode tnode, PTTreeNode nd, TreeNavigation treenav)
        {
            xcTreeView curtree = (xcTreeView)tnode.TreeView;
            Boolean blnNodeAlreadySelected = false;
            //remove other node types
            //can't come here with selected Websites only sites will be left selected
            if (curtree.SelectedNodes != null && curtree.SelectedNodes.Count > 0)
            {
                foreach (RadTreeNode node in curtree.SelectedNodes)
                {
                    if (node != tnode)
                    {
                        PTTreeNode ptn = treenav.getNodeInfo(node);
                        if (ptn.type != nd.type)
                        {
                            if (!ptn.isList() || !nd.isList())
                            {
                                blnNodeAlreadySelected = true;
                                node.Selected = false;
                            }
                        }
                    }
                }
            }

            if (!tnode.Selected)
            {
                tnode.Selected = true;
                blnNodeAlreadySelected = true;
            }

            return blnNodeAlreadySelected;
        }

        public static void SaveSelection2Cache(List<PTTreeNode> selection, xcPage page, string sMode)
        {
            // The cached selection is keyed by the page's session id and the mode string.
            cpPresenter.Presenter.SelectionCtrlr.SaveSelection2Cache(selection, page.SessionId, sMode);
        }

        public static List<PTTreeNode> GetSelectionFromCache(xcPage page, string sMode)
        {
            return cpPresenter.Presenter.SelectionCtrlr.GetSelectionFromCache(page.SessionId, sMode);
        }

        // Get Selection from URL or forms
        public static List<PTTreeNode> GetSelection(xcPage page)
        {
            // A selection posted with the page takes priority. Otherwise it is read from the cache
            // object named in XKey, which stays in the cache.
            List<PTTreeNode> selection = Selection1.getSelection(page);
            if (selection == null)
            {
                selection = GetObjectFromURL(page, false) as List<PTTreeNode>;
            }

            return selection;
        }

        /// <summary>
        /// Sets the async postback timeout in seconds from the SERVERTIMEOUT setting, using 900
        /// when that setting is missing or not a number. The page must have a ScriptManager.
        /// </summary>
        public static void GetServerTimeOut(System.Web.UI.Page page)
        {
            ScriptManager smScriptManager = ScriptManager.GetCurrent(page);
            int serverTimeout;
            //default is 90 seconds. We want to extend it to 15 minutes to accomodate longer running operations
            if (int.TryParse(LibCommon.getAppSettings("SERVERTIMEOUT"), out serverTimeout))
            {
                smScriptManager.AsyncPostBackTimeout = serverTimeout;
            }
            else
            {
                smScriptManager.AsyncPostBackTimeout = 900;
            }          
        }
    }

}
