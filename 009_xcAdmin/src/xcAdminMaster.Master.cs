/*
 * Main admin master page. It owns the ribbon bars, the navigation and work panes, and the status
 * bar, and exposes flags and notifier methods to the hosted xcPage. The flags isRibbon,
 * isContextMenus and isSiteAdminMode live in the page's Properties dictionary, so the master and
 * the page read the same values. Page_Load applies those flags on every request and populates the
 * ribbons on first load. An AJAX request named "InitialPageLoad" loads the farm list into the
 * cache on a worker thread. initNotify must write its loader script before Notify can call
 * setProgress on the client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Web.UI;

using Belvovan.Core.Logic.Meter;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;

using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
    public class xcAdminMaster : System.Web.UI.MasterPage
    {
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.UpdatePanel updFarms;
        protected System.Web.UI.UpdatePanel updWarning;
        protected System.Web.UI.UpdatePanel updUpper;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.UpdatePanel UpdatePanelStatus;
        protected System.Web.UI.UpdatePanel updRibbon;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected Telerik.Web.UI.RadWindow SelectionPopup;
        protected Telerik.Web.UI.RadWindow PropertyPopup;
        protected Telerik.Web.UI.RadSplitter rsScreenLayout;
        protected Telerik.Web.UI.RadPane rpRibbon;
        protected Telerik.Web.UI.RadRibbonBar TopRibbon;
        protected Telerik.Web.UI.RadRibbonBar WapRibbon;
        protected Telerik.Web.UI.RadRibbonBar SiteRibbon;
        protected Telerik.Web.UI.RadRibbonBar WebRibbon;
        protected Telerik.Web.UI.RadRibbonBar ListRibbon;
        protected Telerik.Web.UI.RadRibbonBar UserRibbon;
        protected Telerik.Web.UI.RadPane rpNavLayout;
        protected Telerik.Web.UI.RadSplitter rsNavContainer;
        protected Telerik.Web.UI.RadPane rpNavClassic;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderMenus;
        protected Telerik.Web.UI.RadPane RadPaneNav;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderNavMenus;
        protected Telerik.Web.UI.RadPane rpScreenPane;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderWorkArea;
        protected Telerik.Web.UI.RadPane rpStatusBar;
        protected xcLabel lblStatus;

        /// <summary>
        /// Rebuilt by SetUpRibbon on every call, in the same order that GetRibbonType maps to type
        /// codes.
        /// </summary>
        private Telerik.Web.UI.RadRibbonBar[] Ribbons = null;
        #region << properties >>

        public string SessionId { get { return xcpage.SessionId; } }
        public xcPage xcpage { get { return (xcPage)Page; } }
        public Telerik.Web.UI.RadWindowManager radWindowManager { get { return this.RadWindowManager1; } }
        public Telerik.Web.UI.RadPane radNavigationPane { get { return this.RadPaneNav; } }
        /// <summary>
        /// Reads and writes go straight through to the hosted page's Properties, which also back
        /// the three flags below.
        /// </summary>
        public PropertyDict Properties { get { return xcpage.Properties; } set { xcpage.Properties = value; } }
        /// <summary>
        /// Passed to PopulateRibbonBar for every ribbon, and shared by all instances because it is
        /// static.
        /// </summary>
        public static int NavigationRibbonElements = 6;
        /// <summary>
        /// Defaults to true on first read and writes that default back, so later reads and the page
        /// see a stored value. The cast throws if something stores a non-bool under this key.
        /// </summary>
        public bool isRibbon
        {
            get
            {
                if (xcpage.Properties["isRibbon"] == null)
                {
                    xcpage.Properties["isRibbon"] = true;
                }
                return (bool)xcpage.Properties["isRibbon"];
            }
            set
            {
                xcpage.Properties["isRibbon"] = value;
            }
        }
        public bool isContextMenus
        {
            get
            {
                if (xcpage.Properties["isContextMenus"] == null)
                {
                    xcpage.Properties["isContextMenus"] = true;
                }
                return (bool)xcpage.Properties["isContextMenus"];
            }
            set
            {
                xcpage.Properties["isContextMenus"] = value;
            }
        }
        /// <summary>
        /// Unlike the other two flags, this one defaults to false. When true, Page_Load hides the
        /// navigation pane.
        /// </summary>
        public bool isSiteAdminMode
        {
            get
            {
                if (xcpage.Properties["isSiteAdminMode"] == null)
                {
                    xcpage.Properties["isSiteAdminMode"] = false;
                }
                return (bool)xcpage.Properties["isSiteAdminMode"];
            }
            set
            {
                xcpage.Properties["isSiteAdminMode"] = value;
            }
        }
        public bool IsSPClient
        {
            get
            {
                return SPAccessC.isClientOM;
            }
        }
        #endregion

        #region << initialize overrides >>
        protected void Page_Init(object sender, EventArgs e)
        {
        }
        private string sMessage = "";

        /// <summary>
        /// The server timeout and ribbon setup run on every request, including postbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Logic.MenuCommon.GetServerTimeOut(Page);
            if (!IsPostBack)
            {
                // Appending the current version as a query value makes browsers fetch the
                // stylesheet again whenever the version changes.
                xcpage.RegisterStyleSheet("../App_Themes/CLASSIC/xcAdmin.css?P=" + galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString());
                xcpage.IE8Compatible(SPVersion.Version);
                // FarmsLoaded starts true only in site admin mode, where the navigation pane that
                // lists farms is hidden.
                xcpage.Properties["FarmsLoaded"] = isSiteAdminMode;
                if (isSiteAdminMode)
                {
                    RadPaneNav.Visible = false;
                }
                else
                {
                    RadPaneNav.Visible = true;
                }
            }
            rpRibbon.Visible = isRibbon;
            SetUpRibbon(false);
        }

        /// <summary>
        /// Ribbons are populated only on first load or when Force is true, so ordinary postbacks
        /// keep what was already built. With ribbons off, all six bars are hidden under the same
        /// condition. Force also shows the top ribbon and refreshes updRibbon, because a forced
        /// rebuild usually happens inside a partial postback.
        /// </summary>
        public void SetUpRibbon(bool Force)
        {
            Ribbons = new Telerik.Web.UI.RadRibbonBar[] { TopRibbon, WapRibbon, SiteRibbon, WebRibbon, ListRibbon, UserRibbon };
            if (isRibbon)
            {
                foreach (Telerik.Web.UI.RadRibbonBar ribbon in Ribbons)
                {
                    if (!IsPostBack || Force)
                        xcRibbon.PopulateRibbonBar(NavigationRibbonElements, ribbon, GetRibbonType(ribbon));
                    if (Force)
                        TopRibbon.Visible = true;
                }
            }
            else
            {
                if (!IsPostBack || Force)
                    foreach (Telerik.Web.UI.RadRibbonBar ribbon in Ribbons)
                    {
                        ribbon.Visible = false;
                    }
            }
            if (Force)
                updRibbon.Update();
        }

        /// <summary>
        /// Compares by control ID against each known bar. Any bar not among the six gets an empty
        /// type code.
        /// </summary>
        public string GetRibbonType(Telerik.Web.UI.RadRibbonBar ribbon)
        {
            if (ribbon.ID == TopRibbon.ID)
                return "FARM";
            else if (ribbon.ID == WapRibbon.ID)
                return "WAP";
            else if (ribbon.ID == SiteRibbon.ID)
                return "SITE";
            else if (ribbon.ID == WebRibbon.ID)
                return "WEB";
            else if (ribbon.ID == ListRibbon.ID)
                return "LIST";
            else if (ribbon.ID == UserRibbon.ID)
                return "USER";
            else
                return "";
        }

        /// <summary>
        /// Runs on a separate thread, where HttpContext.Current starts out null. Copying the page's
        /// Context in lets MenuCommon and the cache code reach the request. The result is cached
        /// under "FarmsDD" plus the session id. Exceptions are only traced, since an unhandled
        /// exception on a worker thread would end the process.
        /// </summary>
        public void GetFarms4DD()
        {
            if (HttpContext.Current == null)
                HttpContext.Current = Context;

            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info,
                "Thread getting farms started", TreeNavigation.NavigationTimingSwitch);

            try
            {
                var farmlist = MenuCommon.GetFarms4DD(true);
                xcCache.StoreCacheObject(farmlist, "FarmsDD" + SessionId, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info,
                "Farms are put into the cache-FarmsDD" + SessionId, TreeNavigation.NavigationTimingSwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                 ex.ToString(), TreeNavigation.NavigationTimingSwitch, 1000);
            }
        }
        #endregion

        #region << Notifier >>
        /// <summary>
        /// The status label sits inside UpdatePanelStatus, so the panel must be refreshed for the
        /// new text to reach the browser during a partial postback.
        /// </summary>
        public void SetStatus(string sStatus)
        {
            this.lblStatus.Text = sStatus;
            this.UpdatePanelStatus.Update();
        }
        public void UpdateAllContent()
        {
            UpdatePanel1.Update();
        }
        /// <summary>
        /// Runs only on first load while the client is connected. It writes the loader script and
        /// the initLoader call straight into the response and flushes it, so the browser shows the
        /// splash screen before the page finishes. "%VERSION%" is replaced first, and then
        /// String.Format fills {0} with the splash text. Write errors are ignored.
        /// </summary>
        public void initNotify(string StrSplash)
        {
            if (!IsPostBack && Response.IsClientConnected)
                try
                {
                    string stmp = @"<script type='text/javascript' src='Scripts/loadingNotifier.js?P=%VERSION%'></script>
              <script language='javascript' type='text/javascript'>
              initLoader('{0}');
              </script>";
                    Response.Write(String.Format(stmp.Replace("%VERSION%", galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString()), StrSplash));
                    Response.Flush();
                }
                catch { }
        }
        /// <summary>
        /// strPercent is inserted without quotes, so it must be numeric text. strMessage goes
        /// inside single quotes. Each call flushes, so progress shows while the request is still
        /// running.
        /// </summary>
        public void Notify(string strPercent, string strMessage)
        {
            Response.Write(String.Format(@"<script language='javascript' type='text/javascript'>setProgress({0},'{1}'); </script>", strPercent, strMessage));
            Response.Flush();
        }
        #endregion
        protected void RadAjaxManager1_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e)
        {
            // Any other argument value is ignored.
            if (e.Argument == "InitialPageLoad")
            {
                // Farm loading runs on its own thread, and the AJAX request waits for it so the
                // request context stays valid while farms are loaded.
                Thread oL = new System.Threading.Thread(GetFarms4DD);
                oL.Start();
                oL.Join();
            }
            else if (e.Argument == "clearreportselection")
            {
                // remove any lingering selection. Don't call clear because tree hasn't loaded yet.
                MenuCommon.SaveSelection2Cache(new List<PTTreeNode>(), xcpage, "R");
            }
        }
    }
}
