/*
 * Base page that keeps its per-page state in a PropertyDict held in the ASP.NET cache under a GUID
 * stored in view state. SaveViewState writes the dictionary to the cache and LoadViewState reads
 * it back on postback, marking SessionExpired when the entry is gone. Alert messages queued during
 * the request become a radalert script at PreRender, using settings from SetAlertProperties, which
 * therefore has to be called before PreRender. Unhandled errors are sent to an error page, with
 * the message stored under a key. Helpers add stylesheet links and a compatibility meta tag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telerik.Web.UI;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;

namespace Belvovan.Lib
{
 public class xcPageProto : RadAjaxPage, Belvovan.CommonCore.xcIView
{
        /// <summary>
        /// LoadViewState replaces this with the cached dictionary for the page id, and
        /// SaveViewState caches the same object again, so values written before SaveViewState carry
        /// over to the next postback.
        /// </summary>
        protected galsaRio.Logic.PropertyDict m_properties = new galsaRio.Logic.PropertyDict();
        public galsaRio.Logic.PropertyDict Properties
        {
            get { return m_properties; }
            set { m_properties = value; }
        }

        public string SessionId
        {
            get
            {
                // A missing key reads as an empty string rather than null.
                return this.Properties["SessionId"] == null ? "" : (string)this.Properties["SessionId"];
            }
            set
            {
                this.Properties["SessionId"] = value;
            }
        }

        /// <summary>
        /// Aliases share the numbers of the five base values, so Alert, Warn and Attention all give
        /// 3; ShowMessage appends that number to the popup's icon class name.
        /// </summary>
        public enum AlertType
        {
            None,
            Info,
            OK,
            Warning,
            Error,
            Information = Info,
            Success = OK,
            Warn = Warning,
            Attention = Warning,
            Alert = Warning,
            Simple = None,
        }

        public bool isMainPage
        {
            get
            {
                // Unset reads as false. InsertCache uses this flag to choose the STIMEOUT setting,
                // and CacheRemoved checks the same key in the cached dictionary.
                return this.Properties["isMainPage"] == null ? false : (bool)this.Properties["isMainPage"];
            }
            set
            {
                this.Properties["isMainPage"] = value;
            }
        }


        /// <summary>
        /// Any message added here during the request makes PreRender show the alert; an empty list
        /// shows nothing.
        /// </summary>
        private List<string> alertMsgs = new List<string>();
        public List<string> AlertMsgs
        {
            get { return alertMsgs; }
            set { alertMsgs = value; }
        }

        private string alertTitle = String.Empty;
        /// <summary>
        /// Static, so it is shared by every page and by the static CacheRemoved callback as the
        /// level filter for trace writes.
        /// </summary>
        public static TraceSwitch xcPageSwitch = new TraceSwitch("xcPageSwitch", "Page Object Switch");
        private AlertType alertType = AlertType.Info;
        /// <summary>
        /// Chooses which tab the alert script toggles: itemSelection when true, itemParameters
        /// otherwise.
        /// </summary>
        private bool showselectiononerror = false;

        public bool ShowSelectionOnError
        {
            get { return showselectiononerror; }
            set { showselectiononerror = value; }
        }

        /// <summary>
        /// Window size passed to radalert. Both stay zero unless SetAlertProperties sets them.
        /// </summary>
        int oWidth = 0, oHeight = 0;
        /// <summary>
        /// Owner under which the alert script is registered. When it is null, the page itself is
        /// used.
        /// </summary>
        private Control submitCtrl;
        private UpdatePanel updatePnl;

        public System.Globalization.CultureInfo culture;
        public System.Globalization.CultureInfo uiculture;

        public xcPageProto()
        { 
             // Hooked in the constructor, so every derived page runs the alert check without
             // overriding PreRender.
             this.PreRender += new System.EventHandler(this.xcPage_PreRender);
           
        }

        private void xcPage_PreRender(object sender, EventArgs e)
        {
            if (alertMsgs.Count > 0)
                ShowMessage();
        }

        /// <summary>
        /// Builds a single client script that opens a radalert with all queued messages, adds the
        /// alert-type number to the popup's class and opens a tab. On postback the script is
        /// wrapped in script tags and registered as a client block. On a first request it is
        /// escaped into a setTimeout string and registered as a startup script.
        /// </summary>
        private void ShowMessage()
        {
            StringBuilder sb = new StringBuilder();

            // The field itself is rewritten, so from here on this request sees the prefixed title,
            // for example "ControlPoint: Save".
            if (alertTitle != "")
                alertTitle = "ControlPoint: " + alertTitle;
            else
                alertTitle = "ControlPoint";

            if (Page.IsPostBack)
            {
                 sb.Append("<script language='javascript'>");
            }

            // The leading space keeps the icon class separate from the existing class names when
            // it is concatenated below. With Warning this gives " icon3".
            sb.Append("var imageId = ' icon");
            sb.Append(((Int32)alertType).ToString());
            sb.Append("';");

            sb.Append("var oWnd = radalert('");
            // The messages are HTML-encoded by ConsolidateMessages and then
            // JavaScript-string-encoded, so they fit inside the single-quoted argument.
            sb.Append(HttpUtility.JavaScriptStringEncode(ConsolidateMessages()));
            sb.Append("',");
            sb.Append(oWidth.ToString());
            sb.Append(",");
            sb.Append(oHeight.ToString());
            sb.Append(",'");
            sb.Append(HttpUtility.JavaScriptStringEncode(alertTitle));
            sb.Append("');");

            // Create JavaScript to Apply the CSS Class
            sb.Append("var popupElement = oWnd.get_popupElement();");
            sb.Append("popupElement.className = popupElement.className + imageId;");

            if (ShowSelectionOnError)
            {            
                sb.Append("toggleTabItem('itemSelection',true);");
            }
            else
            {
                sb.Append("toggleTabItem('itemParameters',true);");
            }
            if (Page.IsPostBack)
            {
                sb.Append("</script>");
            }

            string result = sb.ToString();

            // Both branches use the same key "alertCustom", so the alert script is registered only
            // once per owner type in a request.
            if (Page.IsPostBack)
            {
                if (submitCtrl != null)
                    ScriptManager.RegisterClientScriptBlock(submitCtrl, submitCtrl.GetType(), "alertCustom", result, false);
                else
                    ScriptManager.RegisterClientScriptBlock(this.Page, typeof(Page), "alertCustom", result, false);
            }
            else //from redirect, should wait for all the stylesheets and scripts to load   
            {
                // The whole script becomes a string literal for setTimeout, so it is encoded a
                // second time and run after 515 ms. addScriptTags is true here because the
                // first-request branch never added script tags.
                result = "setTimeout(\"" + HttpUtility.JavaScriptStringEncode(result) + "\",515);";
                if (submitCtrl != null)
                    ScriptManager.RegisterStartupScript(submitCtrl, submitCtrl.GetType(), "alertCustom", result, true);
                else
                    ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "alertCustom", result, true);
            } //otherwise, it acts as Page scope - script wont be executed after postback

            // Requests a refresh of the panel in this partial postback, so its content is sent
            // back together with the alert.
            if (updatePnl != null)
            {
                updatePnl.Update();
            }
        }

        // Consolidate all the alert messages into one single
        private string ConsolidateMessages()
        {  
            StringBuilder sb = new StringBuilder();
            foreach (string s in alertMsgs)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("; <br/> ");
                    }
                    // Each non-empty message is HTML-encoded, newlines become <br/>, carriage
                    // returns are dropped and apostrophes become &#39;; messages are joined with
                    // "; <br/> ". For example "a\r\nb" and "c" give "a<br/>b; <br/> c".
                    sb.Append(HttpUtility.HtmlEncode(s).Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;")); // replacing carriage return
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Registers a script that calls focus on the element whose id is the control's UniqueID,
        /// 700 ms after the script runs.
        /// </summary>
        private static void SetFocusLater(Control ctrl) 
        {
            string strScript = "setTimeout(\" $get('" + ctrl.UniqueID + "').focus();\",700);";
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "setfocus", strScript, true);
        } 

        // This method to be called in Page Load to set all the Alert Properties
        public void SetAlertProperties(Control submitCtrl, string alertTitle,
            UpdatePanel updatePanel, AlertType alertType,
             WebControl ctrlSetFocus = null, int windowWidth = 0, int windowHeight = 0)
        {
            this.submitCtrl = submitCtrl;
            this.alertTitle = alertTitle;
            this.alertType = alertType;
            updatePnl = updatePanel;

            oWidth = windowWidth;
            oHeight = windowHeight;

            // Focus is scheduled right here, whether or not any alert is shown later in the
            // request.
            if (ctrlSetFocus != null)
            {
                SetFocusLater(ctrlSetFocus);

                if (updatePanel != null)
                {
                    updatePanel.Update(); 
                }
            }
        }

        public void SetAlertProperties(Control submitCtrl, string alertTitle,
            UpdatePanel updatePanel, WebControl ctrlSetFocus)
        {
            // The shorter overloads use the Info alert type and a zero window size, and some also
            // use an empty title or no focus control.
            SetAlertProperties(submitCtrl, alertTitle, updatePanel, AlertType.Info, ctrlSetFocus, 0, 0);
        }

        public void SetAlertProperties(Control submitCtrl, 
            UpdatePanel updatePanel, WebControl ctrlSetFocus)
        {
            SetAlertProperties(submitCtrl, "", updatePanel, AlertType.Info, ctrlSetFocus, 0, 0);
        }

        public void SetAlertProperties(Control submitCtrl,
            UpdatePanel updatePanel)
        {
            SetAlertProperties(submitCtrl, "", updatePanel, AlertType.Info, null, 0, 0);
        }

        public void NoClientChache()
        {
            // Sends no-cache headers so the browser requests the page again instead of reusing a
            // stored copy. PageLoad calls this only on the first request.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }

        protected override void InitializeCulture()
        {
            base.InitializeCulture();
            // Read after base has applied the page's culture settings, so both fields hold the
            // cultures resolved for this request.
            culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            uiculture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// The id is created on first use and kept in view state. Postbacks of the same page
        /// therefore reuse one cache key, while a new GET gets a new GUID.
        /// </summary>
        public string GetUniqueId()
        {
            string pageId = (string) this.ViewState["PagePTID"];
            if (string.IsNullOrEmpty(pageId))
            {
                pageId = System.Guid.NewGuid().ToString();
                this.ViewState["PagePTID"] = pageId;
                string sTraceInfo = System.DateTime.Now.ToString() + ": Page " + LibCommon.xc2string(Title) + " was initialized with unique ID:" + pageId;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(
                    TraceLevel.Verbose,
                    sTraceInfo,
                    xcPageSwitch);
            }
            return pageId;
        }

        /// <summary>
        /// Runs on postback once view state is restored, so the id read here is the one saved on
        /// the previous render. A null cache entry, after expiry or removal, is replaced by an
        /// empty dictionary marked SessionExpired, which callers can check.
        /// </summary>
        protected override void LoadViewState(Object savedState)
        {
            base.LoadViewState(savedState);

            string pageId = GetUniqueId();
            Properties = (galsaRio.Logic.PropertyDict) Cache[pageId];

            if (Properties == null)
            {
                Properties = new galsaRio.Logic.PropertyDict();
                // The id is already in view state at this point, so nId equals pageId.
                string nId = GetUniqueId();
                Properties["SessionExpired"] = true;
                string sTraceInfo = System.DateTime.Now.ToString() + ": Page " + LibCommon.xc2string(Title) + "  with unique ID:" + nId + " was initialized with new properties";
                Belvovan.CPCommon.LoggingUtil.WriteTrace(
                    TraceLevel.Verbose,
                    sTraceInfo,
                    xcPageSwitch);
            }
        }

        /// <summary>
        /// Keys listed here are put back with no expiry whenever the cache removes them as
        /// underused. CacheRemoved reads this list for every Underused removal.
        /// </summary>
        public static List<string> NonremovableCacheKeys;

        /// <summary>
        /// InsertCache runs before base.SaveViewState. On a first request GetUniqueId creates the
        /// id here, and that is early enough for the id to be included in the saved view state.
        /// </summary>
        protected override Object SaveViewState()
        {
            string nId = GetUniqueId();
            InsertCache(nId);
            return base.SaveViewState();
        }

        /// <summary>
        /// Uses a sliding expiry: the CACHEREPORT4 setting normally, STIMEOUT for the main page,
        /// and 20 minutes when the chosen setting is empty. For example, STIMEOUT "600" keeps a
        /// main page's state for 600 minutes after its last access. A non-numeric setting makes
        /// double.Parse throw.
        /// </summary>
        public void InsertCache(string sId)
        {
            string timeoutMinutes = LibCommon.getAppSettings("CACHEREPORT4");
            if (this.isMainPage)
                timeoutMinutes = LibCommon.getAppSettings("STIMEOUT");

            if (timeoutMinutes == "")
                timeoutMinutes = "20";
            // Mono's cache throws when Insert replaces a NotRemovable item, so the old one is removed first.
            Cache.Remove(sId);
            // NotRemovable keeps the entry from being evicted under memory pressure, so it leaves
            // by expiry or explicit removal, and either one is reported to CacheRemoved.
            Cache.Insert(
                   sId,
                   Properties,
                   null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration,
                   TimeSpan.FromMinutes(double.Parse(timeoutMinutes)),  //timeout in minutes 20 min for report
                   System.Web.Caching.CacheItemPriority.NotRemovable,
                   new System.Web.Caching.CacheItemRemovedCallback(CacheRemoved)
                   );
            string sTraceInfo = System.DateTime.Now.ToString() + ": Page " + LibCommon.xc2string(Title) + "  with unique ID:" + sId + " save properties for " + timeoutMinutes + " minutes";
            Belvovan.CPCommon.LoggingUtil.WriteTrace(
                TraceLevel.Verbose,
                sTraceInfo,
                xcPageSwitch);
        }

        // This will insert an object in cache with no absolute cache timeout and no sliding expiration
        public void InsertCacheNoExp(string sId, object cacheObject)
        {
            // Uses the same remove-then-insert order as InsertCache. With no expiry of either
            // kind, the object stays until it is removed by key.
            Cache.Remove(sId);
            Cache.Insert(sId, cacheObject, null, 
                System.Web.Caching.Cache.NoAbsoluteExpiration, 
                System.Web.Caching.Cache.NoSlidingExpiration,
                System.Web.Caching.CacheItemPriority.NotRemovable,
                new System.Web.Caching.CacheItemRemovedCallback(CacheRemoved)
            );
        }


        public HttpContext getContext()
        {
            return this.Context;
        }
        
        /// <summary>
        /// Static because the cache calls it after the page has gone, which is also why it uses
        /// HttpRuntime.Cache instead of the page's Cache. Every removal is traced. Underused
        /// entries may be re-inserted, expired entries are only logged, and other reasons get no
        /// further action.
        /// </summary>
        public static void CacheRemoved(string key, object obj, System.Web.Caching.CacheItemRemovedReason reason)
        {
            string sInfo = reason.ToString();
            string sTraceInfo = System.DateTime.Now.ToString() + ": Key " + key + " removed from cache, reason :" + sInfo;

            Belvovan.CPCommon.LoggingUtil.WriteTrace(
                TraceLevel.Verbose,
                sTraceInfo,
                xcPageSwitch);

            System.Diagnostics.Debug.WriteLine(sTraceInfo);
            
            if (reason == System.Web.Caching.CacheItemRemovedReason.Underused)
            {
                // The main-page check applies only when the cached object is a Hashtable, and it
                // expects the flag to be a bool.
                Hashtable htObj = obj as Hashtable;
                if (htObj!= null && htObj.Contains("isMainPage") && (bool)htObj["isMainPage"])
                {
                    // re-insert the control center page data
                    string timeoutMinutes = LibCommon.getAppSettings("STIMEOUT");
                    if (timeoutMinutes == "")
                        timeoutMinutes = "600"; // minutes => 10 hours
                    
                    HttpRuntime.Cache.Insert(
                        key,
                        obj,
                        null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(double.Parse(timeoutMinutes)),  //timeout in minutes
                        System.Web.Caching.CacheItemPriority.NotRemovable,
                        new System.Web.Caching.CacheItemRemovedCallback(CacheRemoved)
                        );

                    System.Diagnostics.Debug.WriteLine(key + " Cache key set to expire in " + timeoutMinutes + " minutes");
                }
              //!! Studio object should be "NotRemovable" in order to preserve the state!
              //!! Force them to stay in the pool!
              if (NonremovableCacheKeys.Contains(key))
              {
                // Reached for any Underused removal, including main-page state re-inserted just
                // above. In that case this insert with no expiry replaces the sliding one.
                HttpRuntime.Cache.Insert(
                       key,
                      obj,
                      null,
                      System.Web.Caching.Cache.NoAbsoluteExpiration,
                      System.Web.Caching.Cache.NoSlidingExpiration,
                      System.Web.Caching.CacheItemPriority.NotRemovable,
                      new System.Web.Caching.CacheItemRemovedCallback(CacheRemoved)
                      );

                  System.Diagnostics.Debug.WriteLine(key + " Cache key set to never expire");
              }

            }
            else if (reason == System.Web.Caching.CacheItemRemovedReason.Expired)
            {
                    // Nothing is restored here. The next LoadViewState for this page finds the
                    // entry gone and marks SessionExpired.
                    System.Diagnostics.Debug.WriteLine("\r\n Let us know when user's session is expired:" + "Regular page can only track it using Cache Removed event.");
            }
        }  //cacheremoved

        /// <summary>
        /// Stores the object in application state through xcCache and returns its key. Page_Error
        /// uses this to pass the error text to the error page in the query string.
        /// </summary>
        public string StoreObject(object oPassed)
        {
            return Belvovan.CommonCore.xcCache.StoreObject(base.Application, oPassed);
        }

        public object getStoredObject(string key, bool blnRemove)
        {
            return Belvovan.CommonCore.xcCache.getStoredObject(base.Application, key, blnRemove);
        }

        /// <summary>
        /// The one-argument form always removes the object as it reads it.
        /// </summary>
        public object getStoredObject(string key)
        {
            return getStoredObject(key, true);
        }

        /// <summary>
        /// Virtual entry point for derived pages. The base version only turns off client caching on
        /// the first request.
        /// </summary>
        public virtual void PageLoad()
        {
            if (!IsPostBack)
            {
                NoClientChache();
            }
        }

        /// <summary>
        /// Runs the whole handler with elevated privileges. It resolves the error page, chooses the
        /// exception to report, stores its message under a key, traces and logs it, then redirects
        /// with that key. Any failure in LogError or in the redirect is swallowed.
        /// </summary>
        protected void Page_Error(object sender, EventArgs e)
        {
            string sDefaultPage = "DefaultErrors.htm";
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate
            {
                sDefaultPage = GetErrorPage(sDefaultPage);
                Exception exc = Server.GetLastError();
                Exception eMain = null;
                // A ControlPointException is reported as it is. Any other exception is treated as
                // a wrapper and its inner exception is used, or the base exception when there is
                // no inner one.
                if (exc is Belvovan.CommonCore.ControlPointException)
                {
                    eMain = exc;
                }
                else
                {
                    eMain = exc.InnerException;
                }
                if (eMain == null)
                    eMain = exc.GetBaseException();

                string sError = ErrorMessage(eMain);
                // When the failing request is itself the error page called with a key, the earlier
                // stored message is read, which also removes it, and appended. The new key then
                // carries both texts.
                if (Request.Url.ToString().IndexOf(sDefaultPage + "?key") >= 0)
                    sError = sError + "\r\n" + (string)this.getStoredObject(Request.QueryString["key"]);
                string key = StoreObject(sError);
                string source = this.Page + GetUniqueId() + " - " + LibCommon.xc2string(this.Title);
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Info, System.DateTime.Now.ToString() + ": " + source + " - " + GetUserName() + " " + sError, galsaRio.Logic.CoreCommon.NavigationSwitch);
                try
                {
                    LogError(eMain, SessionId, source);
                }
                catch { }
                try
                {
                    Response.Redirect(sDefaultPage + "?key=" + key);
                 }
                catch { }
            });
        }

        public virtual string GetUserName()
        {
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            // Notice: The user name from the context is different from the winId
        }

        /// <summary>
        /// Empty by default. Derived pages override it to record errors, and Page_Error catches
        /// anything it throws.
        /// </summary>
        public virtual void LogError(Exception e, string SessionId, string source)
        {
        }

        /// <summary>
        /// Opens the web.config for the path from GetRootURLPath up to, but not including, its last
        /// slash. Returns customErrors' defaultRedirect when it is set, otherwise the default that
        /// was passed in.
        /// </summary>
        public static string GetErrorPage(string sDefaultPage)
        {
            string sURL = galsaRio.Logic.CoreCommon.GetRootURLPath("", System.Web.HttpContext.Current);
            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(sURL.Substring(0, sURL.LastIndexOf('/')));
            if (config != null)
            {
                System.Web.Configuration.CustomErrorsSection section = (System.Web.Configuration.CustomErrorsSection)config.GetSection("system.web/customErrors");
                if (section != null)
                {
                    if (!String.IsNullOrEmpty(section.DefaultRedirect))
                        sDefaultPage = section.DefaultRedirect;
                }
            }
           return sDefaultPage;
        }

        /// <summary>
        /// A DEVENV value of true returns the full exception text with its stack. Otherwise
        /// HideAllExceptions true returns a fixed message and false returns just the exception
        /// message. Values that do not parse as a boolean count as false.
        /// </summary>
        public virtual string ErrorMessage(Exception ex)
        {
             bool bIsDevenv;
            bool.TryParse(LibCommon.getAppSettings("DEVENV").ToLower(), out bIsDevenv);

            bool bHideExceptions;
            bool.TryParse(LibCommon.getAppSettings("HideAllExceptions").ToLower(), out bHideExceptions);

            if (bIsDevenv)
                return ex.ToString();
            else
            {
                if (bHideExceptions)
                {
                    return "An unanticipated error has occurred. The xcAdmin.log file may contain additional information.";
                }
                else
                    return ex.Message;
            }
        }

        /// <summary>
        /// Static lookup of another page's state by its unique id. When none is cached it returns a
        /// new empty dictionary that is not added to the cache.
        /// </summary>
        public static galsaRio.Logic.PropertyDict GetProperties(string UniqueId)
        {
            galsaRio.Logic.PropertyDict Properties = (galsaRio.Logic.PropertyDict)HttpContext.Current.Cache[UniqueId];
            if (Properties == null)
                Properties = new galsaRio.Logic.PropertyDict();
            return Properties;
        }

        #region stylesheet reference
        /// <summary>
		/// Registers client side stylesheet files inside head tag
		/// </summary>
		/// <param name="styleSheetFilePath"></param>
		public void RegisterStyleSheet(string styleSheetFilePath)
		{
			RegisterStyleSheetFileDynamic(styleSheetFilePath,this);
		}

        /// <summary>
        /// Regsiters a stylesheet client side file with a Page;
        /// If using Master page and ContentPane; place headerhead tag in header; Header tag controls will be hidden when using ContentPlaceHolder.
        /// </summary>
        /// <param name="styleSheetFilePath">Url to the StyleSheet file relative to the HTML page</param>
        /// <param name="page">Page object must be passed so the control header can be found</param>
        /// <returns>True or False on whether or not the stylesheet was set succecssfully. False can occur if there's no Header control on the Page or Master Page</returns>
        public static bool RegisterStyleSheetFileDynamic(string styleSheetFilePath, Page page)
        {
            // *** Make sure the stylesheet path is properly app relative
            styleSheetFilePath = page.ResolveClientUrl(styleSheetFilePath);

            if (page != null)
            {
                System.Web.UI.HtmlControls.HtmlHead head = page.Header;
                // Set to true when a head link with the same resolved href is found. The link is
                // added only while it stays false, so repeated calls add nothing.
                bool FileIsNotRegistered = false;
                foreach (Control c in head.Controls)
                {
                    if (c is System.Web.UI.HtmlControls.HtmlLink && ((System.Web.UI.HtmlControls.HtmlLink)c).Attributes["href"] == styleSheetFilePath)
                    {
                        FileIsNotRegistered = true; // make sure not register more than once
                        break;
                    }
                }
                if (!FileIsNotRegistered)
                {
                    // *** Create an HTML link for the Stylesheet reference and add the attributes
                    System.Web.UI.HtmlControls.HtmlLink link = new System.Web.UI.HtmlControls.HtmlLink();
                    link.Attributes.Add("href", page.ResolveClientUrl(styleSheetFilePath));
                    link.Attributes.Add("type", "text/css");
                    link.Attributes.Add("rel", "stylesheet");

                    // *** Add it to the header
                    head.Controls.Add(link);
                }
                // Returns true whether the link was just added or was already present.
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// All sub-classes must be implement
        /// </summary>
        public static List<string> implementedThemes = new List<string> { "BELLTOWN", "CLASSIC", "WHEAT" };

        /// <summary>
        /// Only browsers reporting IE, MOZILLA or INTERNETEXPLORER get the tag. It is inserted as
        /// the first head control, where an X-UA-Compatible tag has to appear for the browser to
        /// honour it.
        /// </summary>
        public void IE8Compatible(int version)
        {
            List<string> browsers = new List<string>();
            browsers.Add("IE");
            browsers.Add("MOZILLA");
            browsers.Add("INTERNETEXPLORER");

            string browser = Request.Browser.Browser.ToUpper();  //MOZILLA //IE //INTERNETEXPLORER
            int majorVersion = Request.Browser.MajorVersion;
            string id = Request.Browser.Id;

            if (!browsers.Contains(browser))
                return;

            // Only version 12 together with a browser major version above 8 switches to IE=9.
            // Every other case keeps EmulateIE8.
            string mode = "IE=EmulateIE8";
            switch (version)
            {
                case 12:
                    if (Request.Browser.MajorVersion > 8)
                        mode = "IE=9";
                    break;
                case 13:
                    break;
                case 14:
                    break;
                case 15:
                    break;
            }

            // Add Meta tag to head
            System.Web.UI.HtmlControls.HtmlMeta meta = new System.Web.UI.HtmlControls.HtmlMeta();
            meta.Content = mode;
            meta.HttpEquiv = "X-UA-Compatible";
            Header.Controls.AddAt(0, meta);

        }
        #endregion

    }
}
