/*
 * Builds the main administration page: navigation trees for the farm hierarchy, favorites, tools,
 * dashboards and quick search, a ribbon or context menus, a warning area, and a work pane that
 * shows the chosen page. Page_Init creates the TreeNavigation, Actions and MainCtrlr helpers that
 * every later handler uses. Page_Load runs SLPism for the license check, then SetUpNavigation; on
 * first load it fills the trees and picks the first content, and on postback it handles ribbon and
 * favorites events. Clicks pass through tree_NodeClick, tree_ContextClicked or RibbonItemClicked
 * to InitiateActionFromMenuClick and TreeNodeClick, which fill URL placeholders and check
 * compliance membership and exclusions before ChangeAdminURL emits the client script. Values that
 * must outlast a request, such as the navigation mode, the selected action and the site admin
 * selection, live in the Properties store, and site admin mode replaces the trees with a single
 * selection menu.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Xml;


namespace xcAdmin
{
    using System.Xml.Linq;

    using Belvovan.AdminBridge.Logic;
    using Belvovan.AdminBridge.Logic.Bridge;
    using Belvovan.AdminBridge.Logic.Data;
    using Belvovan.AdminBridge.Logic.Operations;
    using Belvovan.CommonCore;
    using Belvovan.Lib;
    using Belvovan.Core.Logic;
    using Belvovan.Core.Logic.CommonProcessing;
    using Belvovan.Core.OuterModel.CommonProcessing;
    using Belvovan.SPAccessAdmin;
    using Belvovan.Core.Logic.DataContract;
    using Belvovan.Core.Logic.Navigation;
    using Belvovan.CPCommon;
    using Belvovan.SPAccessCore;
    using Belvovan.Services;

    using cpPresenter;
    using cpPresenter.IView;
    using cpPresenter.Presenter;

    using Telerik.Web.UI;

    using xcAdmin.Logic;
    
    using quaveRex.Logic.CommonProcessing;
    
    using galsaRio.Logic;

    /// <summary>
    /// Implements IMainView and xcIView, and hands itself to the MainCtrlr, TreeNavigation and
    /// Actions objects it builds in Page_Init, so those objects work through this page instance.
    /// </summary>
    public class xcMain : xcPage, IMainView, xcIView
    {
        #region Controls

        /// <summary>
        /// ASP.NET binds protected fields to server controls whose IDs in the markup match the
        /// field names. Renaming a field without renaming its markup ID leaves the field null at
        /// runtime.
        /// </summary>
        protected UpdatePanel updHidden;
        protected UpdatePanel UpdatePanel2;
        protected UpdateProgress UpdateProgress1;
        protected UpdatePanel upMenu;
        protected UpdatePanel upTools;
        protected UpdatePanel updFavorites;
        protected RadSplitter RadSplitter2;
        protected RadPane rpHeader;
        protected xcLabel XcLabel1;
        protected xcLabel XcLabel2;
        protected RadPane rpCPNavLayout;
        protected RadSplitter RadSplitter3;
        protected RadPane rpCPNavMenus;
        protected UpdatePanel updWhatToDo;
        protected xcLabel lblDashboardTab;
        protected xcLabel lblHierarchyTab;
        protected xcLabel lblManageTab;
        protected xcLabel lblFavoritesTab;
        protected xcLabel lblSearchTab;
        protected RadPane rpSiteAdmin;
        protected UpdatePanel updMenu;
        protected RadMenu SelectionMenu;
        protected RadPane RadFooterPane;
        /// <summary>
        /// These four hide...ForInvalidLicense rows are hidden together by SLPism when the license
        /// check fails, and licenseLinktr is shown at the same time.
        /// </summary>
        protected HtmlTableRow hideAvailableFarmsLabelForInvalidLicense;
        protected xcLabel lblFarms;
        protected HtmlTableRow hideAvailableFarmsDopdownForInvalidLicense;
        protected UpdatePanel updFarms;
        protected xcDropDownList drpFarms;
        protected HtmlTableRow licenseLinktr;
        protected RadButton lnkLicensePage;
        protected HtmlTableRow hideHelpTabForInvalidLicense;
        protected RadButton lnkHelp;
        protected HtmlTableRow hideAboutTabForInvalidLicense;
        protected RadButton lnkAboutPage;
        protected xcLabel XcLabel3;
        protected UpdatePanel updDashboard;
        protected xcPanel pnlDashboard;
        protected xcTreeView tvDashboard;
        protected RadTreeViewContextMenu RadTreeViewContextMenu1;
        protected RadTreeViewContextMenu RadTreeViewContextMenu2;
        protected RadTreeViewContextMenu RadTreeViewContextMenu3;
        protected RadTreeViewContextMenu RadTreeViewContextMenu4;
        protected RadTreeViewContextMenu RadTreeViewContextMenu5;
        protected RadTreeViewContextMenu RadTreeViewContextMenu6;
        protected RadTreeViewContextMenu RadTreeViewContextMenu7;
        protected RadTreeViewContextMenu RadTreeViewContextMenu8;
        protected xcLabel lblFarmMgmt;
        protected xcPanel pnlFarmTree;
        protected xcTreeView trMenu;
        /// <summary>
        /// Farm tree context menus end in CMenu and favorites menus end in FMenu, matching the
        /// ContextMenuAdd suffixes that Page_Load assigns to trMenu and trFav.
        /// </summary>
        protected RadTreeViewContextMenu EmptyMenu;
        protected RadTreeViewContextMenu FARMCMenu;
        protected RadTreeViewContextMenu WAPCMenu;
        protected RadTreeViewContextMenu SITECMenu;
        protected RadTreeViewContextMenu WEBCMenu;
        protected RadTreeViewContextMenu ONEDRIVECMenu;
        protected RadTreeViewContextMenu ONEDRIVEFOLDERCMenu;
        protected RadTreeViewContextMenu LISTCMenu;
        protected RadTreeViewContextMenu GROUPCMenu;
        protected RadTreeViewContextMenu USERCMenu;
        protected xcLabel lblTools;
        protected xcPanel pnlToolsTree;
        protected xcTreeView trTools;
        protected xcLabel lblFavorites;
        protected xcPanel pnlFavTree;
        protected xcTreeView trFav;
        protected RadTreeViewContextMenu EmptyMenu1;
        protected RadTreeViewContextMenu FARMFMenu;
        protected RadTreeViewContextMenu WAPFMenu;
        protected RadTreeViewContextMenu SITEFMenu;
        protected RadTreeViewContextMenu WEBFMenu;
        protected RadTreeViewContextMenu LISTFMenu;
        protected RadTreeViewContextMenu GROUPFMenu;
        protected RadTreeViewContextMenu USERFMenu;
        protected xcLabel lblSimpleSearchTerms;
        protected xcTextBox txtSearch;
        protected xcHyperLink lnkSearch;
        protected xcHyperLink lnkAdvanced;
        protected xcLabel lblQSearch;
        protected xcPanel pnlQSearchUC;
        protected QuickSearch QuickSearchUC;
        protected RadSplitter rsWorkAreaContainer;
        protected RadPane rpTopPane;
        protected HtmlTableCell tdSearch;
        protected System.Web.UI.WebControls.PlaceHolder LogAsAnotherPlaceHolder;
        protected xcDropDownList ddLogAsAnother;
        protected UpdatePanel updWarning;
        protected xcLabel lblWarning;
        protected xcPanel pnlMinimize;
        protected xcHyperLink lnkOpen;
        protected RadPane rpBottomPane;
        protected RadSplitter rpWorkContainer;
        protected RadPane RadPaneWork;
        protected RadPane RadPane1;
        /// <summary>
        /// Most scripts in this page are registered against HiddenField1. Refreshing updHidden is
        /// what carries them to the browser on partial postbacks.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField HiddenField1;
        protected System.Web.UI.WebControls.HiddenField hfLastLink;
        protected System.Web.UI.WebControls.HiddenField hfShowPane;
        protected System.Web.UI.WebControls.HiddenField hfHidePane;
        /// <summary>
        /// hfShow holds an identifier of the visible navigation panel, which RibbonItemClicked
        /// reads to choose the tree that a ribbon action applies to.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfShow;
        protected System.Web.UI.WebControls.HiddenField hfHide;
        protected System.Web.UI.WebControls.HiddenField hfLoading;
        /// <summary>
        /// Receives SessionId on first load so the browser side can read it.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfID;

        #endregion
        #region Members

        /// <summary>
        /// SLPism sets this to false when it catches a LicenseException, and Page_Load checks it
        /// right after SLPism to choose between normal setup and the license-issue path.
        /// </summary>
        private bool licenseValid = true;
        /// <summary>
        /// RibbonOffset returns this only while the master page is in ribbon mode.
        /// </summary>
        private string riboffset = "110";

        /// <summary>
        /// Collects every warning shown in the current request, joined with semicolons, so
        /// DisplayWarning adds to earlier text instead of replacing it.
        /// </summary>
        private string sMessage = string.Empty;

        /// <summary>
        /// Read only in OnPreRender, where true forces UpdatePanel2 to refresh; Button1_Click sets
        /// it back to false.
        /// </summary>
        bool updUpdatePanel2 = false;

        /// <summary>
        /// treenav, actions and ctrlr are created in Page_Init before any handler runs, and the
        /// handlers use them without creating them again.
        /// </summary>
        private TreeNavigation treenav;
        private Actions actions;
        public MainCtrlr ctrlr;
        
        #endregion
        #region Properties
        /// <summary>
        /// Casts the master page, yielding null when the master is not an xcAdminMaster.
        /// </summary>
        public xcAdminMaster myMaster
        {
            get
            {
                return (this.Master as xcAdminMaster);
            }
        }

        /// <summary>
        /// Holds URL fragments of the compliance screens. A URL that contains any of them triggers
        /// the compliance-admin membership checks in tree_NodeClick and
        /// InitiateActionFromMenuClick, and gets &amp;cm=true appended in ChangeAdminURL. The
        /// REPORT= entries match report URLs by their query text. A new list is built on every
        /// access.
        /// </summary>
        public List<string> PIIScreens
        {
            get
            {
                return new List<string> { "cpComplianceProfileMaint.aspx", "cpSearchTermsMaint.aspx", "cpComplianceUserMaint.aspx", "cpAnalysisMaint.aspx", "cpSubmitPIIAnalysis.aspx", "cpComplianceSummary.aspx", "cpDetailedClassificationAnalysis.aspx", "PPIProfileRulesManagement.aspx", "ManagePIIQuarantineDocuments.aspx", "SensitiveDocumentActivity.aspx", "REPORT=xcrScanResultsByScope", "REPORT=xcrScanResultsByTerms" };
            }
        }

        /// <summary>
        /// Lower-case text of CoreCommon.isMVC, either "true" or "false", in a form that client
        /// script can compare directly.
        /// </summary>
        public string useMVC
        {
            get
            {
                return CoreCommon.isMVC.ToString().ToLower();
            }
        }

        public string UserName
        {
            get
            {
                return SPAccessC.GetUserName().Replace("\\", "\\\\");
            }
        }
        /// <summary>
        /// The action last picked from a tree or menu, kept in Properties so later requests can
        /// read it. The cast yields null when nothing has been stored. AddToSelection and site
        /// admin clicks depend on it.
        /// </summary>
        public PTAction actionSelected
        {
            get
            {
                return ((PTAction)(Properties["actionSelected"]));
            }
            set
            {
                Properties["actionSelected"] = value;
            }
        }
        /// <summary>
        /// Creates and stores an empty list on first access, so a caller's Add on the returned list
        /// stays in Properties. In site admin mode it holds the node resolved from the SiteGuid and
        /// WebGuid query values. When it is not empty, TreeNodeClick passes this list as the scope
        /// instead of the tree's selection.
        /// </summary>
        public List<PTTreeNode> SiteAdminSelection
        {
            get
            {
                if (Properties["SiteAdminSelection"] == null)
                {
                    Properties["SiteAdminSelection"] = new List<PTTreeNode>();
                }
                return ((List<PTTreeNode>)(Properties["SiteAdminSelection"]));
            }
            set
            {
                this.Properties["SiteAdminSelection"] = value;
            }
        }
        /// <summary>
        /// Holds the URL returned through the out parameter of CPCommonA.GetSiteAdminNode. In site
        /// admin mode TreeNodeClick uses it in place of any URL starting with @. It is an empty
        /// string when unset, never null.
        /// </summary>
        public string SiteAdminURL
        {
            get
            {
                if (Properties["SiteAdminURL"] == null)
                {
                    Properties["SiteAdminURL"] = string.Empty;
                }
                return ((string)(Properties["SiteAdminURL"]));
            }
            set
            {
                this.Properties["SiteAdminURL"] = value;
            }
        }

        

        /// <summary>
        /// The SiteGuid query value is kept so that SelectionMenu_ItemClick can rebuild
        /// SiteAdminSelection if it is empty on a later request.
        /// </summary>
        public string SiteAdminSiteGuid
        {
            get
            {
                if (this.Properties["SiteAdminSiteGuid"] == null)
                {
                    this.Properties["SiteAdminSiteGuid"] = string.Empty;
                }
                return (String)(Properties["SiteAdminSiteGuid"]);
            }
            set
            {
                Properties["SiteAdminSiteGuid"] = value;
            }
        }

        /// <summary>
        /// Paired with SiteAdminSiteGuid; SelectionMenu_ItemClick rebuilds the selection only when
        /// both are non-empty.
        /// </summary>
        public string SiteAdminWebGuid
        {
            get
            {
                if (Properties["SiteAdminWebGuid"] == null)
                {
                    Properties["SiteAdminWebGuid"] = string.Empty;
                }
                return ((string)(Properties["SiteAdminWebGuid"]));
            }
            set
            {
                Properties["SiteAdminWebGuid"] = value;
            }
        }

        /// <summary>
        /// Example: with isRibbon true this returns riboffset, "110" from both the field
        /// initializer and SLPism; with isRibbon false it returns "0". SLPism turns isRibbon off
        /// when the license fails, so the offset drops to "0" then.
        /// </summary>
        public string RibbonOffset
        {
            get
            {
                return myMaster.isRibbon ? this.riboffset : "0";
            }

        }

        #endregion
        #region Methods
        /// <summary>
        /// Runs the shared license and setup check through MenuCommon.PageLoad and reports license
        /// problems on the page. On first load it prepares the server or client object model
        /// context and shows any warning the check returned. A LicenseException marks the page as
        /// unlicensed, and Page_Load then skips all navigation setup.
        /// </summary>
        protected void SLPism(bool onLoad)
        {
            try
            {
                // Runs on every request, postbacks included; only the environment setup and the
                // warning display below are limited to the first load.
                string warning = MenuCommon.PageLoad(this, true);
                if (!Page.IsPostBack)
                {
                    // With the server object model, the configuration root site is resolved and
                    // remote cloud farms are checked. With the client object model, the Windows
                    // account name is stored instead and the license link row is hidden.
                    if (!SPAccessC.isClientOM)
                    {
                        SPAccessC.GetCPConfigurationRootSite();
                        MenuCommon.CheckForRemoteCloudFarms(this);
                    }
                    else
                    {
                        Navigation.StoreWindowsAccount(Page.User.Identity.Name);
                        licenseLinktr.Visible = false;
                    }

                    if (!string.IsNullOrEmpty(warning))
                    {
                        DisplayWarning(warning);
                    }

                    riboffset = "110";
                }
            }
            catch (LicenseException licenseEx)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, licenseEx.ToString(), CoreCommon.NavigationSwitch);
                // Warnings for expiry within 7, 30, 60 or 90 days show the exception's own
                // message; any other license failure shows the generic NoLicense text.
                if (licenseEx.LicenseExType == LicenseException.LicenseExInfo.LICENSE_EXPIRE_WITHIN_7_DAYS ||
                     licenseEx.LicenseExType == LicenseException.LicenseExInfo.LICENSE_EXPIRE_WITHIN_30_DAYS ||
                     licenseEx.LicenseExType == LicenseException.LicenseExInfo.LICENSE_EXPIRE_WITHIN_60_DAYS ||
                     licenseEx.LicenseExType == LicenseException.LicenseExInfo.LICENSE_EXPIRE_WITHIN_90_DAYS)
                {
                    this.DisplayWarning(string.Format("{0}", licenseEx.Message));

                }
                else
                {
                    DisplayWarning(xcAdminResources.NoLicense);
                }
                // From here the page runs unlicensed: ribbon mode is turned off and the help,
                // farms and about rows are hidden. The license link is left visible except under
                // the client object model.
                this.licenseValid = false;
                myMaster.isRibbon = false;
                this.hideHelpTabForInvalidLicense.Visible = this.hideAvailableFarmsLabelForInvalidLicense.Visible = this.hideAvailableFarmsDopdownForInvalidLicense.Visible =
               this.hideAboutTabForInvalidLicense.Visible = false;
                licenseLinktr.Visible = !SPAccessC.isClientOM;
                // OpenLicensePage() is registered as a startup script so the license page opens
                // when the page loads.
                string script1 = "OpenLicensePage();";
                if (!ClientScript.IsStartupScriptRegistered("ConsolidatedJS"))
                    ClientScript.RegisterStartupScript(GetType(), ",ConsolidatedJS", script1, true);
            }
        }

        /// <summary>
        /// Creates the helpers that Page_Load, the event handlers and TreeNodePopulate all use, so
        /// this must happen in Init. AddCount is switched on before the TreeNavigation is handed to
        /// Actions. Only a server object model older than SPV15 gets the LogAsAnother15 user
        /// control. Adding a dynamic control in Init on every request lets it take part in view
        /// state and postback events. Later versions and the client model use the ddLogAsAnother
        /// drop-down instead.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            MenuCommon.InitializeApplicationOnBegin();

            treenav = new TreeNavigation(this);
            treenav.AddCount = true;
            actions = new Actions(this, treenav);
            ctrlr = new MainCtrlr(this);

            if (!SPAccessC.isClientOM && SPVersion.Version < SPVersion.SPV15)
            {
                UserControls.LogAsAnother15 logasanother = (UserControls.LogAsAnother15)LoadControl(CoreCommon.FSLayoutsBelvovan() + "UserControls/LogAsAnother15.ascx");
                logasanother.ID = "LogInAs";
                LogAsAnotherPlaceHolder.Controls.Add(logasanother);
            }
        }

        /// <summary>
        /// Called from Page Load event
        /// </summary>
        public void DisplayWarning()
        {
            // On first load with discovery enabled, a last discovery date before today produces a
            // warning. A date of today leaves sWarning empty, and DisplayWarning("") then changes
            // the label only if no other message was collected in this request.
            string sWarning = "";
            if (!IsPostBack)
            {
                if (CoreCommon.isDiscoveryEnabled)
                {
                    DateTime d = CPReportsCommon.GetLastDiscoveryTime();
                    if (d.Date < DateTime.Now.Date)
                    {
                        if (d.Date < DateTime.Now.Date.AddYears(-25)) //not registered - no discovery
                        {
                            sWarning = xcAdminResources.NoDiscovery;
                        }
                        else
                        {
                            // Example: if discovery last ran yesterday, the label shows
                            // DiscoveryWarning, a space, yesterday's date and time, and a period.
                            // DisplayWarning shows it in gray because it contains
                            // DiscoveryWarning.
                            sWarning = xcAdminResources.DiscoveryWarning + " " + d.ToString() + "."; ;
                        }
                    }
                    DisplayWarning(sWarning);
                }
            }

            // The DiscoveryRunning entry in the master's Properties records that the
            // running-discovery warning was already shown. isDiscoveryRunning returns
            // DateTime.MinValue when no discovery is running, so this branch fires once when a run
            // is first seen and returns before the clearing check.
            if (myMaster.Properties["DiscoveryRunning"] == null && CPDiscovery.isDiscoveryRunning() != DateTime.MinValue)
            {
                DisplayWarning(xcAdminResources.TASK_FullDiscoveryRuns1 + " " + DiscoverySingleton.start.ToString() + ".");
                myMaster.Properties["DiscoveryRunning"] = "DiscoveryRunning";
                return;
            }

            // When the entry is set but no run is active any more, the entry is removed and
            // DisplayWarning("") clears the label, unless other text was collected in this
            // request.
            if (myMaster.Properties["DiscoveryRunning"] != null && CPDiscovery.isDiscoveryRunning() == DateTime.MinValue)
            {
                myMaster.Properties.Remove("DiscoveryRunning");
                DisplayWarning(string.Empty);
            }
        }

        /// <summary>
        /// Displays alert message in the upper left corner
        /// </summary>
        /// <param name="sMsg">Message to be displayed</param>
        public void DisplayAlert(string sMsg)
        {
            // Uses MenuCommon.ShowMessage with an empty title, writing into the same lblWarning
            // label and updWarning panel that DisplayWarning uses.
            MenuCommon.ShowMessage(lblWarning, "", sMsg, updWarning);
        }

        /// <summary>
        /// On first load, fills the login drop-down with the current user, then the ANOTHERUSER and
        /// SIGHNOUT entries. Under the server object model the name is first passed through
        /// DeClaimName with a null web. The change handler is attached on every request, because
        /// event wiring made in code is not kept between requests.
        /// </summary>
        public void DisplayClientLogin()
        {
            if (!IsPostBack)
            {
                this.ddLogAsAnother.Visible = true;

                if (SPAccessC.isClientOM)
                {
                    this.ddLogAsAnother.Items.Add(new RadComboBoxItem(DetailsA.GetLoggedInUser()));
                }
                else
                {
                    string userName = SPAccessC.GetUserName();
                    userName = CoreSPCompatible.DeClaimName((Microsoft.SharePoint.SPWeb)null, userName);
                    this.ddLogAsAnother.Items.Add(new RadComboBoxItem(userName));

                }

                this.ddLogAsAnother.Items.Add(new RadComboBoxItem(xcAdminResources.ANOTHERUSER, "ANOTHERUSER"));
                this.ddLogAsAnother.Items.Add(new RadComboBoxItem(xcAdminResources.SIGHNOUT, "SIGHNOUT"));

            }

            this.ddLogAsAnother.SelectedIndexChanged += new RadComboBoxSelectedIndexChangedEventHandler(ddLogAsAnother_SelectedIndexChanged);
        }

        /// <summary>
        /// Handles the two action entries of ddLogAsAnother. The authentication cookie name is the
        /// current farm's display name followed by cpauthc. For SIGHNOUT, and for ANOTHERUSER under
        /// the client object model, the AUTHHOSTED session entry and the request cookie are
        /// removed. A response cookie with the same name, dated yesterday, is then added so the
        /// browser drops its copy.
        /// </summary>
        private void ddLogAsAnother_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            string cpCookieName = SPAccessC.GetCPFarm().DisplayName + "cpauthc";
            if (e.Value == "ANOTHERUSER" && SPAccessC.isClientOM)
            {
                HttpContext.Current.Session.Remove("AUTHHOSTED");
                HttpContext.Current.Request.Cookies.Remove(cpCookieName);
                HttpContext.Current.Response.Cookies.Add(new HttpCookie(cpCookieName) { Expires = DateTime.Now.AddDays(-1) });
                // Client object model users sign in again through Helper/CPLogin.aspx.
                Page.Response.Redirect("Helper/CPLogin.aspx");
            }

            else if (e.Value == "ANOTHERUSER" && !SPAccessC.isClientOM)
            {
                // Under the server object model the user is sent to closeConnection.aspx with
                // loginasanotheruser=true, and the source points back to xcMain.aspx. siteUrl is a
                // prefix of the current web URL that ends before /_layouts when that segment is
                // found after the first character; otherwise the full URL is used.
                string url = Microsoft.SharePoint.SPContext.Current.Web.Url.ToString();
                string siteUrl = url;

                if (!SPAccessC.isClientOM)
                {
                    int i = url.ToLower().IndexOf("/_layouts");
                    if (i > 0)
                    {
                        siteUrl = url.Substring(0, i - 1);
                    }

                    Page.Response.Redirect(siteUrl + @"/_layouts/closeConnection.aspx?loginasanotheruser=true&source=" + siteUrl + "/_layouts/belvovan/xcMain.aspx");

                }
                else
                {
                    Page.Response.Redirect("/_layouts/closeConnection.aspx?loginasanotheruser=true&source=" + CoreCommon.FSLayoutsBelvovan() + "xcMain.aspx");
                }
            }
            else if (e.Value == "SIGHNOUT")
            {
                HttpContext.Current.Session.Remove("AUTHHOSTED");
                HttpContext.Current.Request.Cookies.Remove(cpCookieName);
                HttpContext.Current.Response.Cookies.Add(new HttpCookie(cpCookieName) { Expires = DateTime.Now.AddDays(-1) });
                // Signing out ends by asking the browser to close the window. The script is tied
                // to HiddenField1, and updHidden is refreshed so that a partial postback carries
                // it.
                System.Web.UI.ScriptManager.RegisterClientScriptBlock(HiddenField1, typeof(xcLabel), "OK", "window.close();", true);
                updHidden.Update();

            }
        }

        /// <summary>
        /// Displays warning on the navigation pane
        /// </summary>
        /// <param name="sWarning">Warning to be displayed</param>
        public void DisplayWarning(string sWarning)
        {
            // Handles three cases. An empty warning with nothing collected clears the label text
            // and height. A non-empty warning is appended to sMessage. An empty warning after
            // earlier messages returns without touching the label, so earlier text from the same
            // request stays. Example: "A", then "B", then "" leaves the label showing "A;B".
            if (string.IsNullOrEmpty(sWarning) && this.sMessage == "")
            {
                lblWarning.Text = "";
                lblWarning.Height = System.Web.UI.WebControls.Unit.Empty;
            }
            else if (!string.IsNullOrEmpty(sWarning))
            {
                if (this.sMessage == "")
                {
                    this.sMessage = sWarning;
                }
                else
                {
                    this.sMessage = this.sMessage + ";" + sWarning;
                }
                lblWarning.Text = this.sMessage;
                // The whole collected text decides the colour: gray if it contains either
                // discovery text, red otherwise. A license warning joined with a discovery warning
                // is therefore also gray.
                if (this.sMessage.Contains(xcAdminResources.DiscoveryWarning) ||
                    this.sMessage.Contains(xcAdminResources.NoDiscovery))
                {
                    lblWarning.ForeColor = System.Drawing.Color.Gray;
                }
                else
                {
                    lblWarning.ForeColor = System.Drawing.Color.Red;
                }
                // The label gets a fixed 20-pixel height only while it shows text, and the panel
                // update at the end sends the change on partial postbacks.
                lblWarning.Height = System.Web.UI.WebControls.Unit.Pixel(20);
            }
            else
            {
                return;
            }
            updWarning.Update();
        }

        /// <summary>
        /// Does nothing in site admin mode, where Page_Load hides these links. Both links run
        /// client functions with the session id built into them, and advanced search opens
        /// xcSearch.aspx scoped to the farm. Without discovery both links are disabled and given
        /// the RequiresDiscovery2 tooltip.
        /// </summary>
        public void SetSearchLinks(string SessionId)
        {
            if (myMaster.isSiteAdminMode) return;
            lnkSearch.NavigateUrl = "javascript:this.launchSearch('" + SessionId + "');";
            string url = "javascript:this.loadURL('xcSearch.aspx?TopType=FARM&SessionId=" + SessionId + "&Advanced=yes','" + xcAdminResources.ASEARCH + "');";
            lnkAdvanced.NavigateUrl = url;

            if (!CoreCommon.isDiscoveryEnabled)
            {

                lnkAdvanced.Enabled = false;
                lnkAdvanced.ToolTip = Belvovan.CommonCore.xcAdminResources.RequiresDiscovery2;
                lnkSearch.Enabled = false;
                lnkSearch.ToolTip = Belvovan.CommonCore.xcAdminResources.RequiresDiscovery2;
            }
        }

        /// <summary>
        /// Order matters here. SLPism runs first because it sets licenseValid, and SetUpNavigation
        /// runs before the trees are filled because it decides between ribbon and context menus.
        /// The first-load branch builds every tree and picks the first work-pane content. The
        /// postback branch handles favorites refresh and ribbon clicks and reloads the farm list
        /// from cache. The progress template, login drop-down, warnings and SPV12 dashboard script
        /// are then applied on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // RadWindow instances minimize into pnlMinimize; only the first window of the master's
            // manager is set up this way.
            myMaster.radWindowManager.Windows[0].MinimizeZoneID = pnlMinimize.ClientID;
            SLPism(true);

            // Under the client object model the current user name is copied into treenav and its
            // nav object on every request.
            if (SPAccessC.isClientOM)
            {

                treenav.sCurrentUser = SPAccessC.GetUserName();
                treenav.nav.sCurrentUser = treenav.sCurrentUser;
            }

            ctrlr = new MainCtrlr(this);
            treenav.sMenuControlId = trMenu.UniqueID;

            if (this.licenseValid)
            {
                // Site admin mode is chosen only on first load, from Mode=siteadmin in the query
                // string with case ignored, and stored on the master for later requests.
                if (!IsPostBack && Request.QueryString["Mode"] != null)
                {
                    myMaster.isSiteAdminMode = (Request.QueryString["Mode"].ToLower() == "siteadmin");
                }

                SetUpNavigation();
                if (!Page.IsPostBack)
                {
                    this.isMainPage = true;
                    hfID.Value = this.SessionId;

                    string sContent;
                    if (myMaster.isSiteAdminMode)
                    {
                        txtSearch.Visible = false;
                        lnkAdvanced.Visible = false;
                        lnkSearch.Visible = false;
                        drpFarms.Visible = false;
                    }
                    else
                    {
                        // Farms for the drop-down come from MenuCommon.GetFarms4DD here; on
                        // postbacks the list is reloaded from the FarmsDD cache entry instead.
                        List<RadComboBoxItem> items = MenuCommon.GetFarms4DD(false);
                        drpFarms.Items.AddRange(items);


                        // Pressing Enter in the search box clicks the search link instead of
                        // submitting the form. The link's client id is derived by replacing $ with
                        // _ in its UniqueID. The box text and its tooltip both start as the
                        // EnterSearch prompt.
                        txtSearch.Attributes.Add("onkeydown", "if(event.which || event.keyCode){if ((event.which == 13) || (event.keyCode == 13)) {document.getElementById('" + lnkSearch.UniqueID.Replace("$", "_") + "').click();return false;}} else {return true}; ");
                        txtSearch.Text = txtSearch.ToolTip = xcAdminResources.EnterSearch;
                    }
                    SetSearchLinks(SessionId);


                    string admIURL = SPAccessA.getCentralAdminURL(SPAccessA.getCPWorkingZone(false));

                    // When a key query value is present, the discovery warning check is skipped on
                    // this load.
                    if (Request.QueryString["key"] == null)
                        DisplayWarning();


                    // The farm node's name is copied into the shared farm object and cached under
                    // FarmName with no expiry.
                    CPCommonA.getFarmObject().sName = CommonC.getFarmNode().name;
                    InsertCacheNoExp("FarmName", CPCommonA.getFarmObject().sName);

                    if (!myMaster.isSiteAdminMode)
                    {
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update Farm cache, starting ...");

                        // The farm cache is refreshed with elevated privileges. For requests from
                        // the home URL over plain HTTP, the navigation service client is called
                        // with the configured timeout and flagged to run asynchronously. Otherwise
                        // a Navigation object rooted at the application path updates the cache in
                        // process.
                        xcSecurity.RunWithElevatedPrivileges(delegate
                        {
                            if (xcSchedule.IsRequestsFromTheHomeUrl() && HttpContext.Current.Request.Url.Scheme != Uri.UriSchemeHttps)
                            {
                                var navClient = Common.GetWCFClient(SPAccessC.GetFarmId().ToString(), "NavigationService");
                                navClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                                navClient.CallAsync = true;//call this method async
                                navClient.UseServiceClient<INavigationService>((client) => client.UpdateFarmCacheConditionally());
                            }
                            else
                            {
                                if (!Page.IsPostBack)
                                {
                                    new Navigation(System.Web.Hosting.HostingEnvironment.MapPath("~"), "").UpdateFarmCacheConditionally();
                                }
                            }
                        });

                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Info, "Update Farm cache, leaving ...");
                    }

                    xcPageProto.NonremovableCacheKeys = new List<string> { "CentralAdminURL", "FarmName" };
                    // The thread culture is set to the page's culture while the trees and ribbon
                    // load, then switched to xcAdminResources.Culture once that is done.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    if (!myMaster.isSiteAdminMode)
                    {
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Populate Types, starting ...");
                        // Action types are filled only outside site admin mode, which has no farm
                        // trees to serve.
                        treenav.PopulateTypes();
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Populate Types, Ending ...");
                    }
                    // Ribbon files load only in ribbon mode, with the context menu flag passed
                    // along; SetUpNavigation can leave both modes on at once.
                    if (treenav.isRibbon)
                    {

                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Load Ribbon, starting ...");
                        xcRibbon.PopulateRibbonFiles(xcAdminMaster.NavigationRibbonElements, this, treenav.EnableContextMenus);
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Load Ribbon, leaving ...");
                    }
                    // NAVMODE from the query string is used only when it equals SITE; any other
                    // value, or none, falls back to the MODE app setting. Example:
                    // ?NAVMODE=REALTIME is ignored and MODE decides. The result is stored in
                    // Properties, and a missing value on a later postback is treated as an expired
                    // session.
                    string Mode = Request.QueryString["NAVMODE"];
                    if (string.IsNullOrEmpty(Mode) || Mode != "SITE")
                    {
                        Mode = LibCommon.getAppSettings("MODE");
                    }
                    Properties["NAVMODE"] = Mode;
                    // The first content URL is chosen before the mode branches so that SITE mode
                    // can replace it with the WEBURL value.
                    sContent = InitContentScreen(SessionId);

                    if (!myMaster.isSiteAdminMode)
                    {
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Info, "Add context menu items to the navigational trees, starting ...");
                        // These suffixes match the endings of the declared context menu fields
                        // such as FARMCMenu and FARMFMenu; AddContextMenuItems then fills each
                        // tree's menus.
                        trMenu.ContextMenuAdd = "CMenu";
                        trFav.ContextMenuAdd = "FMenu";
                        QuickSearchUC.tvQS.ContextMenuAdd = "SMenu";
                        treenav.AddContextMenuItems(trMenu);
                        treenav.AddContextMenuItems(trFav);
                        this.QuickSearchUC.trv.AddContextMenuItems(QuickSearchUC.tvQS);

                        // REALTIME clears the cached menus and starts a discovery instead of
                        // loading the farm tree from stored XML.
                        if (Mode == "REALTIME")
                        {
                            xcActionSvc action = new xcActionSvc();
                            action.ClearMenuCacheInternal();

                            actions.Discovery(false, null);
                        }
                        else if (Mode == "SITE")
                        {
                            // SITE mode shows one site. WEBURL becomes the work-pane URL only if
                            // IsWebUrl accepts it, and the tree switches to CHILD mode. The site
                            // tree loads only when both WEBURL and SITEGUID are present.
                            sContent = CoreCommon.xc2string(Request.QueryString["WEBURL"]);
                            if (!IsWebUrl(sContent))
                            {
                                sContent = string.Empty;
                            }
                            treenav.Mode = "CHILD";
                            string siteguid = CoreCommon.xc2string(Request.QueryString["SITEGUID"]);
                            if (sContent != "" && siteguid != "")
                            {
                                actions.GetSiteTree(sContent, siteguid);
                            }
                        }
                        else
                        {

                            // Every other mode loads the full farm tree from XML and keeps the
                            // XmlDocument in Properties under FarmTree.
                            XmlDocument farmTreeDoc = treenav.populateTreeFromXML(trMenu, "FullFarm", false, false, false);
                            Properties["FarmTree"] = farmTreeDoc;

                        }
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Info, "Add context menu items to the navigational trees, leaving ...");
                    }

                    System.Threading.Thread.CurrentThread.CurrentCulture = xcAdminResources.Culture;

                    string spVer = SPVersion.Version.ToString();

                    if (myMaster.isSiteAdminMode)
                    {
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Load Site Admin UI, starting ...");
                        // Site admin mode hides the farm trees and builds the selection menu. If
                        // no node could be resolved, the work pane falls back to the help init
                        // screen.
                        PrepareSiteAdminUI();

                        if (this.SiteAdminSelection.Count == 0)
                        {
                            RadPaneWork.ContentUrl = Resources.Help.InitScreen;
                            treenav.WriteTrace(System.Diagnostics.TraceLevel.Info, "Site admin Mode URL: " + RadPaneWork.ContentUrl);
                        }
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Load Site Admin UI, leaving ...");

                    }
                    else
                    {
                        // Outside site admin mode the site admin pane and its menu are hidden, and
                        // help opens through OpenHelpEx.
                        rpSiteAdmin.Visible = false;
                        SelectionMenu.Visible = false;
                        lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.General + "');";


                        // Favorites, tools and dashboards are skipped in SITE mode. The
                        // OLDSTYLETOOLS setting picks the Tools or ManageCP XML section for the
                        // tools tree and renames its label. Dashboards are added only above SPV12.
                        if (Mode != "SITE")
                        {
                            PopulateFavorites();
                            bool oldStyleTools = LibCommon.getAppSettings("OLDSTYLETOOLS").ToLower() == "true";
                            treenav.populateTreeFromXML(trTools, (oldStyleTools ? "Tools" : "ManageCP"), true, false, true);
                            trTools.ExpandAll();
                            if (oldStyleTools)
                                lblTools.Text = xcAdminResources.ActionsAndAnalysis;

                            if (SPVersion.Version > SPVersion.SPV12)
                            {
                                PopulateDashboards();
                            }
                        }

                        RadPaneWork.ContentUrl = sContent;
                        // When the dashboard is turned off and the browser matches the chrome
                        // check (by user agent on version 14, by Request.Browser otherwise), the
                        // server requests the first content URL itself. A Content-Security-Policy
                        // header with frame-ancestors 'self' lets only the same origin frame the
                        // page, so an explanatory message is placed in the work pane.
                        if (spVer == "14")
                        {
                            if (this.Request.UserAgent.ToLower().Contains("chrome") && SNames.IsTrue(SNames.NoDashboard))
                            {
                                System.Net.HttpWebRequest webReq = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(sContent);
                                System.Net.HttpWebResponse webRes = (System.Net.HttpWebResponse)webReq.GetResponse();
                                if (webRes.Headers["Content-Security-Policy"] != null)
                                {
                                    string header = webRes.Headers["Content-Security-Policy"].ToString();
                                    if (!AxExtensions.IsNullOrEmpty(header) && header.Contains("frame-ancestors 'self'"))
                                    {
                                        string message = string.Format(xcAdminResources.ContentSecurityPolicyError, sContent);
                                        MenuCommon.ShowMessage(this.RadPaneWork, xcAdminResources.InitialScreenMessegeTitle, message, this.UpdatePanel2);
                                    }
                                }
                            }
                        }
                        else if (Request.Browser.Browser.ToUpper() == "CHROME" && SNames.IsTrue(SNames.NoDashboard))
                        {
                            System.Net.HttpWebRequest webReq = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(sContent);
                            System.Net.HttpWebResponse webRes = (System.Net.HttpWebResponse)webReq.GetResponse();
                            if (webRes.Headers["Content-Security-Policy"] != null)
                            {
                                string header = webRes.Headers["Content-Security-Policy"].ToString();
                                if (!AxExtensions.IsNullOrEmpty(header) && header.Contains("frame-ancestors 'self'"))
                                {
                                    string message = string.Format(xcAdminResources.ContentSecurityPolicyError, sContent);
                                    MenuCommon.ShowMessage(this.RadPaneWork, xcAdminResources.InitialScreenMessegeTitle, message, this.UpdatePanel2);
                                }
                            }
                        }
                        // Localized tooltip and loading texts go into hidden fields where client
                        // script can read them.
                        hfShowPane.Value = xcAdminResources.ShowPaneToolTip;
                        hfHidePane.Value = xcAdminResources.HidePaneToolTip;
                        hfLoading.Value = xcAdminResources.Loading;
                        // On first load, ResizeNavigation only sets up a resize of the quick
                        // search control when a saved size exists.
                        ResizeNavigation();
                    }
                }

                else // Postback
                {
                    // NAVMODE is written on every first load, licensed or not, so a missing value
                    // on postback means the stored page state is gone; the request ends with an
                    // exception.
                    if (Properties["NAVMODE"] == null)
                    {
                        throw new Exception ("Your Session has expired");
                    }

                    // __EVENTTARGET and __EVENTARGUMENT are the ASP.NET postback fields that name
                    // the posting control and its argument. A target ending in trFav with the
                    // argument Refresh reloads favorites. A target ending in Ribbon passes the
                    // argument to RibbonItemClicked as the action id.
                    string eventTarget = Request.Params.Get("__EVENTTARGET");
                    string eventArg = Request.Params.Get("__EVENTARGUMENT");

                    if (eventTarget.EndsWith("trFav") && eventArg == "Refresh") PopulateFavorites();
                    else if (eventTarget.EndsWith("Ribbon")) RibbonItemClicked(eventArg, eventTarget);

                    if (!myMaster.isSiteAdminMode)
                    {
                        // Farms cached under FarmsDD plus the session id replace the drop-down
                        // items and refresh updFarms; when there is no cache entry, the existing
                        // items stay.
                        List<Telerik.Web.UI.RadComboBoxItem> farms = Belvovan.CommonCore.xcCache.getStoredCacheObject("FarmsDD" + this.SessionId, true) as List<RadComboBoxItem>;
                        if (farms != null)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Farms are taken from the cache-FarmsDD" + this.SessionId, TreeNavigation.NavigationTimingSwitch);
                            drpFarms.Items.Clear();
                            drpFarms.Items.AddRange(farms);
                            updFarms.Update();
                        }

                    }
                }
            }
            else
            {
                // Unlicensed first loads still record a NAVMODE, so their later postbacks are not
                // treated as expired.
                if (!Page.IsPostBack)
                {
                    Properties["NAVMODE"] = "LicenseIssue";
                }



            }
            //Need to be called on every page refresh
            UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"float: left; padding-left: 3px; padding-top: 0px; font-size: 8pt;color:white;\"  >" + xcAdminResources.Processing + " </div>");
            // Keeps nodes added by trMenu_TreeNodePopulate across postbacks.
            trMenu.PersistLoadOnDemandNodes = true;

            // The login drop-down is used under the client object model and from SPV15 on; older
            // server versions get the LogAsAnother15 control in Page_Init instead.
            if (SPAccessC.isClientOM || SPVersion.Version >= SPVersion.SPV15)
            {
                if (!myMaster.isSiteAdminMode)
                {
                    DisplayClientLogin();
                }
            }

            if (IsPostBack)
            {
                // Common message must be updated also on Post backs
                // Common method will handle messages retrieved from licensing to be shown on page load 
                // and not on any other postback
                DisplayWarning();
            }

            // On SPV12 the dashboard tab is hidden by script on every request. On first load this
            // is a startup script; on postbacks it is a client script block with an updHidden
            // refresh so the partial update carries it.
            if (SPVersion.Version == SPVersion.SPV12)
            {
                string script = "hideDashBoard();";
                if (!Page.IsPostBack)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "hide" + this.ClientID, script, true);
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(this, GetType(), "hide" + this.ClientID, script, true);
                    updHidden.Update();
                }
            }
        }

        /// <summary>
        /// Picks the first work-pane URL. The MVC dashboard wins when the version is SPV15 or
        /// later, MVC is on and the dashboard is not disabled. Otherwise the InitScreen app setting
        /// is used, or the help init screen when that setting is empty. Example: session id abc
        /// with MVC on gives MVCUI followed by /Dashboard/Index/abc.
        /// </summary>
        private static string InitContentScreen(string sessionId)
        {
            String sContent = CoreCommon.getAppSettings("InitScreen");

            if (SPVersion.Version >= SPVersion.SPV15 && CoreCommon.isMVC && !SNames.IsTrue(SNames.NoDashboard))
            {
                sContent = CoreCommon.MVCUI + @"/Dashboard/Index/" + sessionId;
            }
            else if (string.IsNullOrEmpty(sContent))
            {
                sContent = global::Resources.Help.InitScreen;
            }
            return sContent;
        }

        /// <summary>
        /// Selects a navigation tab in the browser. On first load a startup script runs after the
        /// page loads. On postbacks a client script block plus an updHidden refresh is needed,
        /// because only updated panels deliver scripts in a partial response. The key includes the
        /// tab name, so one tab is registered at most once per request.
        /// </summary>
        public void ToggleToolbar(string ActiveToolBar)
        {
            string script = "toggleNavTabItem('" + ActiveToolBar + "',true);";
            if (!Page.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(HiddenField1, typeof(xcButton), "toggleToolbar" + ActiveToolBar, script, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(HiddenField1, typeof(xcButton), "toggleToolbar" + ActiveToolBar, script, true);
                updHidden.Update();
            }
        }

        /// <summary>
        /// Uses the same first-load and postback split as ToggleToolbar under a fixed key, so
        /// setupTabs() is registered at most once per request.
        /// </summary>
        public void SetupTabPages()
        {
            string script = "setupTabs();";
            if (!Page.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(HiddenField1, typeof(xcButton), "setupTabsReset", script, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(HiddenField1, typeof(xcButton), "setupTabsReset", script, true);
            }
        }

        /// <summary>
        /// Maps a ribbon click to a tree node and an action. hfShow tells which tree is visible:
        /// Div6 or empty means the farm tree, the favorites panel's client id means favorites, and
        /// Div13 means quick search; any other value leaves no tree. The ribbon type is the text of
        /// the posting control's id between the first underscore and Ribbon, where TOP means farm.
        /// </summary>
        private void RibbonItemClicked(string ActionID, string RibbonId)
        {
            RadTreeView tree = null;
            bool permit = false, expansion = false;
            if (hfShow.Value == "Div6" || hfShow.Value == "")
                tree = trMenu;
            else if (hfShow.Value == pnlFavTree.ClientID)
                tree = trFav;
            else if (hfShow.Value == "Div13")
                tree = QuickSearchUC.tvQS;
            RadTreeNode node = null;
            if (tree != null)
            {

                // Example: RibbonId x_SiteRibbon gives iStart 1 and iEnd 6, so the four characters
                // from index 2 are Site, upper-cased to SITE. x_TopRibbon gives TOP, which is
                // replaced with PTGlobals.NT_FARM.
                int iStart = RibbonId.IndexOf("_");
                int iEnd = RibbonId.IndexOf("Ribbon");
                string sRibbonType = "";
                if (iStart >= 0 && iEnd >= 0)
                {
                    sRibbonType = RibbonId.Substring(iStart + 1, iEnd - iStart - 1).ToUpper().Replace("TOP", PTGlobals.NT_FARM);
                }

                // Uses the first enabled selected node whose RibbonType attribute equals that
                // type; a LIST ribbon also accepts LIB nodes.
                if (tree.SelectedNodes.Count > 0)
                {
                    foreach (RadTreeNode curNode in tree.SelectedNodes)
                    {
                        PTTreeNode xcNode = treenav.getNodeInfo(curNode);
                        if (xcNode.isEnabled())
                        {
                            // With PostponeSecurityTrim on, an unexpanded site node has not had
                            // its permissions checked yet, so HasPermissionToRun is called now.
                            // Denied nodes are skipped, and the two flags record that a check ran
                            // and whether any node passed.
                            if (!curNode.Expanded && LibCommon.getAppSettings("PostponeSecurityTrim").ToLower() == "true" && xcNode.type == PTGlobals.NT_SITE)
                            {
                                expansion = true;
                                if (!treenav.HasPermissionToRun(curNode, false, false))
                                    continue;
                                else
                                    permit = true;
                            }
                            string sNodeRibbontype = curNode.Attributes["RibbonType"];
                            if (sNodeRibbontype == sRibbonType || (sRibbonType == PTGlobals.NT_LIST && sNodeRibbontype == "LIB"))
                            {
                                node = curNode;
                                break;
                            }
                        }
                    }
                }
            }
            // CONTEXTMENUS ids are system actions, so they go ahead without a matching node.
            // Otherwise the alert says no permission only when a check ran and no node passed, and
            // no valid selection in every other case.
            if (node != null || ActionID.StartsWith("CONTEXTMENUS"))
            {
                InitiateActionFromMenuClick(node, ActionID);
            }
            else if (tree != null && tree.SelectedNodes.Count > 0)
            {
                if (expansion && !permit)

                    AlertMsgs.Add(xcAdminResources.NoPermissionOnNode);
                else

                    AlertMsgs.Add(xcAdminResources.NOVALIDSELECTION);
            }
            else
            {
                AlertMsgs.Add(xcAdminResources.NOVALIDSELECTION);
            }
        }

        /// <summary>
        /// On first load, decides ribbon or context menus and stores the choice on the master; on
        /// every request it copies the master's flags into treenav and the quick search navigator.
        /// A NAVIGATIONMODE setting of R forces the ribbon and C forces context menus; any other
        /// value defers to the person's saved mode. Site admin mode never uses the ribbon.
        /// </summary>
        public void SetUpNavigation()
        {
            if (!Page.IsPostBack)
            {
                string navMode = MainCtrlr.GetNavModeForPerson();
                string navModeFromConfig = CoreCommon.getAppSettings("NAVIGATIONMODE");
                // Examples with the setting empty: person mode C gives ribbon off and context
                // menus on; person mode R gives ribbon on and context menus off; any other person
                // mode turns both on.
                myMaster.isRibbon = !myMaster.isSiteAdminMode && (
                  (navModeFromConfig == "R") || ((navModeFromConfig != "C") && (navMode != "C")));

                myMaster.isContextMenus = (navModeFromConfig == "C") || ((navModeFromConfig != "R") && (navMode != "R"));
                treenav.isRibbon = myMaster.isRibbon;
                if (myMaster.isRibbon)
                {
                    // In ribbon mode, quick search node clicks go through the onNodeClicking
                    // client handler.
                    QuickSearchUC.tvQS.OnClientNodeClicking = "onNodeClicking";
                }
            }
            else
            {
                treenav.isRibbon = myMaster.isRibbon;
            }
            QuickSearchUC.trv.isRibbon = myMaster.isRibbon;
            treenav.EnableContextMenus = myMaster.isContextMenus;
            QuickSearchUC.trv.EnableContextMenus = myMaster.isContextMenus;
        }

        /// <summary>
        /// Resizes the quick search control before a search runs.
        /// </summary>
        private void QuickSearchUC_BeforeSearch(object sender, EventArgs e)
        {
            ResizeSearchControl(sender, e);
        }

        /// <summary>
        /// Does nothing in site admin mode. On first load the quick search control takes the farm
        /// tree's height and the navigation pane's width less 5 pixels. On postbacks the sizing
        /// goes to the client ResizeNavigation script. ResizeNavigation also attaches this method
        /// to QuickSearchUC.Load, which is why it has an event-handler signature.
        /// </summary>
        private void ResizeSearchControl(object sender, EventArgs e)
        {
            if (!myMaster.isSiteAdminMode)
            {
                if (!Page.IsPostBack)
                {
                    this.QuickSearchUC.Height = (int)trMenu.Height.Value;
                    this.QuickSearchUC.Width = (int)myMaster.radNavigationPane.Width.Value - 5;  // Minus Border Size
                    this.QuickSearchUC.Resize();
                }
                else
                {
                    this.ResizeNavigation();
                }
            }
        }

        /// <summary>
        /// A non-zero first entry from GetSizeFromPerson means a saved size exists, so on first
        /// load the quick search resize waits for that control's Load event. On postbacks
        /// ResizeNavigation(0,0) runs in the browser instead.
        /// </summary>
        private void ResizeNavigation()
        {
            if (!Page.IsPostBack)
            {
                //save size in javascript with post back - save panels size and location 
                if (ctrlr.GetSizeFromPerson()[0] != 0 && !Page.IsPostBack)
                {
                    QuickSearchUC.Load += new EventHandler(ResizeSearchControl);
                }
            }
            else
            {
                RunScript("ResizeNavigation", "ResizeNavigation(0,0);");
            }
        }

        /// <summary>
        /// Sends a script with the response by registering it against HiddenField1 and refreshing
        /// updHidden, which lets it reach the browser during a partial postback. ScriptManager
        /// keeps one script per type and key, so if two calls use the same ScriptName in one
        /// request, only the first body runs.
        /// </summary>
        private void RunScript(string ScriptName, string ScriptBody)
        {
            ScriptManager.RegisterClientScriptBlock(HiddenField1, typeof(System.Web.UI.WebControls.HiddenField), ScriptName, ScriptBody, true);
            updHidden.Update();
        }

        /// <summary>
        /// Loads the user's favorites XML. A failure is traced and leaves the document null, which
        /// the trace describes as showing an empty menu. The document is stored under FAVORITES,
        /// the same key name passed to populateTreeFromXML. On postbacks updFavorites is refreshed
        /// so the rebuilt tree reaches the browser.
        /// </summary>
        public void PopulateFavorites()
        {
            XmlDocument xdoc = null;
            try
            {
                xdoc = CommonC.GetPersonalInfo(SPAccessC.GetUserName(), PTGlobals.EN_FAVORITES);
            }
            catch (Exception)
            {
                treenav.WriteTrace(System.Diagnostics.TraceLevel.Warning, "User's " + SPAccessC.GetUserName() + " favorites menu got corrupted. Show empty.");
            }

            Properties["FAVORITES"] = xdoc;
            treenav.populateTreeFromXML(trFav, "FAVORITES", true, true, false);
            if (IsPostBack)
            {
                updFavorites.Update();
            }
        }

        public void PopulateDashboards()
        {
            //Need to add a root level node

            XElement child = new XElement("Item",
                                          new XAttribute("type", "ROOT"),
                                          new XAttribute("name", "Dashboards"),
                               new XAttribute("URL", "@"),
                               new XAttribute("id", "1000001"),
                               new XAttribute("guid", ""),
                               new XAttribute("parentid", "-1"),
                               new XAttribute("action", ""),
                               new XAttribute("image", "images/Global.png"))
                               ;

            XElement dummy = new XElement("Item",
                                          new XAttribute("type", "ACTION"),
                                          new XAttribute("name", "Farm Summary Dashboard"),
                               new XAttribute("URL", @CoreCommon.MVCUI + "/Dashboard/Index/@@SessionId@@"),
                               new XAttribute("id", "1000002"),
                               new XAttribute("guid", ""),
                               new XAttribute("parentid", "1000001"),
                               new XAttribute("action", "10-T-SUMMARYDASHBOARD"),
                               new XAttribute("image", "images/action.png"),
                               new XAttribute("exclusions", "NOCA,NOMF,NOSP7")
                               )
                               ;

            XElement dummyGdpr = new XElement("Item",
                              new XAttribute("type", "ACTION"),
                              new XAttribute("name", "GDPR Dashboard"),
                   new XAttribute("URL", "GDPRDashboard.aspx?SessionId=@@SessionId@@"),
                   new XAttribute("id", "1000003"),
                   new XAttribute("guid", ""),
                   new XAttribute("parentid", "1000001"),
                   new XAttribute("action", "20-T-GDPRDASHBOARD"),
                   new XAttribute("image", "images/action.png"),
                   new XAttribute("exclusions", "NOCA,NOMF,NOSP7")
                   )
                   ;

            if (SPVersion.Version >= SPVersion.SPV15 && CoreCommon.isMVC)
            {
               child.Add(dummy);
            }
            child.Add(dummyGdpr);

            // Properties holds XmlDocument values for the other trees, so the XDocument is read
            // into an XmlDocument. The declaration is then copied across and placed before the
            // root element.
            XDocument dashboardsXDoc = new XDocument(

                        new XDeclaration("1.0", "utf-8", "yes"),
                            new object[] { child });
            XmlDocument dashboardsDoc = new XmlDocument();
            using (XmlReader xmlReader = dashboardsXDoc.CreateReader())
            {
                dashboardsDoc.Load(xmlReader);
            }
            XDeclaration decl = dashboardsXDoc.Declaration;
            if (decl != null)
            {
                XmlDeclaration nodeDecl = dashboardsDoc.CreateXmlDeclaration(
                    decl.Version, decl.Encoding, decl.Standalone);

                dashboardsDoc.InsertBefore(nodeDecl, dashboardsDoc.FirstChild);
            }


            // Stored under DASHBOARDS, the key name then given to populateTreeFromXML;
            // updDashboard is refreshed only on postbacks.
            Properties["DASHBOARDS"] = dashboardsDoc;
            treenav.populateTreeFromXML(tvDashboard, "DASHBOARDS", true, true, false);
            if (IsPostBack)
            {
                updDashboard.Update();
            }
        }


        /// <summary>
        /// Clears updUpdatePanel2 so OnPreRender skips the UpdatePanel2 refresh.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            updUpdatePanel2 = false;
        }

        /// <summary>
        /// Adds the clicked tree's selection to a multi-select action. It works only when the
        /// remembered actionSelected is an ACTION or VAACTION that allows multiselect; in any other
        /// state it shows the SelectAction error. Single-farm actions reject the whole selection as
        /// soon as one node belongs to another farm. The nodes are cached under Add2Selection plus
        /// the session id with the argument 5. The client AddToSelection function runs even when
        /// the selection is empty.
        /// </summary>
        private void AddToSelection(RadTreeNode node)
        {
            if (actionSelected != null)
            {
                if ((actionSelected.actiontype == PTGlobals.EN_ACTION || actionSelected.actiontype == "VAACTION") && actionSelected.isActionMultiselect())
                {
                    List<PTTreeNode> nodes = treenav.GetSelectionFromTree((xcTreeView)node.TreeView);
                    if (nodes != null && nodes.Count > 0)
                    {
                        if (!actionSelected.isActionMultiFarm())
                        {
                            Guid FarmId = SPAccessC.GetFarmId();
                            foreach (PTTreeNode n in nodes)
                            {
                                if (FarmId != n.FARMGUID)
                                {
                                    DisplayAlert(xcAdminResources.NoMultiFarmSelection);
                                    return;
                                }

                            }
                        }
                        xcCache.StoreCacheObject(nodes, "Add2Selection" + SessionId, 5);
                    }
                    string script = "this.AddToSelection();";
                    RunScript("AddToSelectionS", script);
                    return;
                }
            }
            MenuCommon.ShowError(HiddenField1, xcAdminResources.SelectAction, updHidden);
        }

        /// <summary>
        /// Opens the object properties page for a node. Disabled nodes do nothing, and online farms
        /// get only an alert. The URL starts from the node farm's base URL and adds type, guid,
        /// group id, session id, zone number and farm id, plus siteguid when the node has a site
        /// guid.
        /// </summary>
        private void CallProperties(PTTreeNode nd)
        {
            if (!nd.isEnabled())
            {
                return;
            }
            FarmPropertiesDataContract fdc = ProtoActions.GetFarmProperties(nd.FARMGUID.ToString());
            if (fdc != null && fdc.IsOnline)
            {
                AlertMsgs.Add(xcAdminResources.PropertiesNotAvailableForOnline);
                return;
            }
            string thisUrl = CPCommonA.GetBelvovanBaseUrl(nd.FARMGUID.ToString());

            // The zone is passed as its integer value through the cast.
            string sUrl = thisUrl + "/xcObjProperties.aspx?type=" + nd.type + "&guid=" + nd.guid.ToString() + "&groupid=" + nd.GroupId + "&SessionId=" + this.SessionId + "&zone=" + (int)this.treenav.CPZone + "&farmid=" + nd.FARMGUID.ToString();
            if (nd.SITEGUID != Guid.Empty)
            {
                sUrl = sUrl + "&siteguid=" + nd.SITEGUID.ToString();
            }
            string urlScript = "this.openProperties('" + sUrl + "');";
            RunScript("urlchange", urlScript);
        }

        /// <summary>
        /// Scopes quick search to the node's action parent, shows the results, resizes the control
        /// and runs ShowSearch() in the browser. A null action parent does nothing, and search
        /// errors are shown as a message instead of being thrown.
        /// </summary>
        public void CallQuickSearch(PTTreeNode nd)
        {
            if (!nd.isEnabled())
            {
                return;
            }
            PTTreeNode topParent = treenav.GetActionParent(nd);
            if (topParent != null)
            {
                QuickSearchUC.TopType = topParent.type;
                QuickSearchUC.TopGuid = topParent.guid.ToString();

                try
                {
                    QuickSearchUC.ShowResults(true);
                    this.ResizeSearchControl(null, null);
                    QuickSearchUC.UpdateVisuals();
                    string script = "ShowSearch();";
                    RunScript("ShowSearch1", script);
                }
                catch (Exception ex)
                {
                    MenuCommon.ShowError(HiddenField1, ex.Message, updHidden);
                }
            }
        }

        /// <summary>
        /// Shortcut with no node and no registration launch, so the disabled-node check and the
        /// client ActionId step below never apply.
        /// </summary>
        protected void ChangeAdminURL(string sUrl, string sName, bool isSPACTION)
        {
            ChangeAdminURL(sUrl, sName, isSPACTION, null, false);
        }

        /// <summary>
        /// Turns a resolved URL into the client script that loads it. In order: compliance URLs get
        /// &amp;cm=true, the URL is encoded for a JavaScript string, and the client object model
        /// adds the node's ActionId. A script is then chosen for the work pane, a pop-up or a new
        /// window; registration may replace it, and it is sent at once or at startup. Failures are
        /// only traced, so the user sees nothing happen.
        /// </summary>
        protected void ChangeAdminURL(string sUrl, string sName, bool isSPACTION, PTTreeNode node, bool bLaunchRegistration)
        {
            // Stops only disabled nodes that run a SharePoint action; a disabled node with any
            // other action still navigates.
            if ((node != null && !node.isEnabled()) && isSPACTION)
            {
                return;
            }

            treenav.WriteTrace(System.Diagnostics.TraceLevel.Info,
                "Changing Admin URL: " + sUrl);

            try
            {
                // Only the first matching compliance page adds the flag, so it is added once.
                // Example: cpAnalysisMaint.aspx?SessionId=1 becomes
                // cpAnalysisMaint.aspx?SessionId=1&cm=true.
                foreach (string page in PIIScreens)
                {
                    if (sUrl.Contains(page))
                    {
                        sUrl = sUrl + "&cm=true";
                        break;
                    }
                }

                // HTML encoding is undone for ampersands so query separators survive. Quote, space
                // and backslash are then percent-encoded so the URL can sit inside a single-quoted
                // script argument. Example: Page.aspx?a=1&t=My Site becomes
                // Page.aspx?a=1&t=My%20Site.
                string sEncodedUrl = Server.HtmlEncode(sUrl).Replace("&amp;", "&").Replace("'", "%27").Replace(" ", "%20").Replace("\\", "%5C");
                if (SPAccessC.isClientOM && node != null)
                {
                    // Example: x.aspx with action id 7 becomes x.aspx?&ActionId=7, and x.aspx?a=1
                    // becomes x.aspx?a=1&ActionId=7.
                    sEncodedUrl = string.Format("{0}{1}&{2}={3}", sEncodedUrl, (sEncodedUrl.IndexOf('?') > -1) ? string.Empty : "?", "ActionId", node.actionId);
                }
                string sname = LibCommon.JavaScriptEncode(sName);

                // sContent closes the first quoted argument and opens the second, so loadURL
                // receives the URL and the encoded display name as two arguments.
                string sContent = sEncodedUrl + "','" + sname;

                string urlScript = "this.loadURL('" + sContent + "');";

                // This is for opening the page in a new window:
                bool openInNewWindow = MenuCommon.OpenInANewWindow(isSPACTION, node, sEncodedUrl); // Determine wheter to open in a new window or not
                // A request that always wants pop-ups overrides the new-window rule and opens the
                // bare URL with OpenGivenURL.
                if (MenuCommon.AlwaysOpenPopUp(this.Request))
                {
                    urlScript = "this.OpenGivenURL('" + sEncodedUrl + "',true);";
                }
                else if (openInNewWindow)
                {
                    // New windows default to 800 by 600 and resizable. Actions whose id ends in
                    // GOVPOLMGR take the browser's outer size and cannot be resized. A missing
                    // node or action id only adds a warning trace and keeps the defaults.
                    string width = "800";
                    string height = "600";
                    string resizable = "true";
                    if (node != null && node.actionId != null)
                    {
                        if (node.actionId.EndsWith("GOVPOLMGR"))
                        {
                            width = "window.outerWidth";
                            height = "window.outerHeight";
                            resizable = "false";
                        }
                    }
                    else
                    {
                        treenav.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Node : {0}", node == null ? "is null" : (node.actionId == null ? "nodeActionId is null" : "ActionId-" + node.actionId)));
                    }
                    // Spaces in the combined text become underscores for OpenPageEx. The encoded
                    // URL has no spaces left, so only the display name changes.
                    urlScript = "this.OpenPageEx('" + sContent.Replace(" ", "_") + "', " + width + ", " + height + ", null, null, 'C', " + resizable + ");";
                }

                // When compliance registration is needed, the target URL and name are packed into
                // the cpRegistrationPII.aspx URL and that page loads instead, whatever window
                // choice was made above.
                if (bLaunchRegistration)
                {
                    string pageUrl = "cpRegistrationPII.aspx?SessionId=" + myMaster.SessionId;
                    pageUrl = MenuCommon.PassObjectInURL("'" + sEncodedUrl + "'|'" + sname + "'", pageUrl);
                    string encodedRegistrationUrl = Server.HtmlEncode(pageUrl).Replace("&amp;", "&").Replace("'", "%27").Replace(" ", "%20").Replace("\\", "%5C");
                    urlScript = "this.loadURL('" + encodedRegistrationUrl + "');";
                }

                // On postbacks RunScript sends the script at once. On first load it is wrapped in
                // a 50 ms setTimeout and registered as a startup script.
                if (Page.IsPostBack)
                {
                    RunScript("urlchange", urlScript);
                }
                else
                {
                    urlScript = "setTimeout(function(){" + urlScript + "},50);";
                    ScriptManager.RegisterStartupScript(HiddenField1, typeof(System.Web.UI.WebControls.HiddenField), "urlchange", urlScript, true);
                }

                treenav.WriteTrace(System.Diagnostics.TraceLevel.Info,
                "End Changing Admin URL. Redirect to : " + sUrl);
            }
            catch (Exception ex)
            {
                string sMessage = string.Format("Error to redirect action. URL: {0}. Error Message : {1}", sUrl, ex.Message + ex.StackTrace);

                treenav.WriteTrace(System.Diagnostics.TraceLevel.Error, sMessage);
            }
        }

        /// <summary>
        /// Fills a node's children when the tree asks for them on demand. If PopulateNodefromXML
        /// reports failure, the node's context menu is turned off. Setting ExpandMode to ClientSide
        /// afterwards lets the browser expand the node from then on without calling the server.
        /// </summary>
        protected void trMenu_TreeNodePopulate(object sender, RadTreeNodeEventArgs e)
        {
            bool expanded = false;

            if (treenav == null)
            {
                //this is a hack, which will handle cases, when user clicks on a tree node
                //most of the times when something is wrong with the connectivity to SP
                //then session will be empty 
                SLPism(false);
            }
            if (!treenav.PopulateNodefromXML((xcTreeView)sender, e.Node, expanded, false))
            {
                e.Node.EnableContextMenu = false;
            }
            e.Node.ExpandMode = TreeNodeExpandMode.ClientSide;
        }

        /*####################################EVENTS###########################################*/

        protected override void OnPreRender(System.EventArgs e)
        {
            // On first load outside site admin mode, the farm hierarchy tab is selected and the
            // tabs are set up. UpdatePanel2 is refreshed only when updUpdatePanel2 is true, and
            // base.OnPreRender runs last.
            if (!Page.IsPostBack && !myMaster.isSiteAdminMode)
            {
                ToggleToolbar("FarmHierarchy");
                SetupTabPages();
            }

            if (updUpdatePanel2)
            {
                UpdatePanel2.Update();
            }
            base.OnPreRender(e);

        }

        /// <summary>
        /// Called from JS to logout the session on window close
        /// </summary>
        /// <param name="SessionId">the key value to CachedObjects</param>
        [WebMethod]
        public static void Logout(string SessionId)
        {
            // This is a static page method, so it has no page instance or controls and acts only
            // on the given session id.
            CPCommonA.LogoutSession(SessionId);
        }

        /// <summary>
        /// Called from the JS code on end of window resize
        /// </summary>
        /// <param name="height">Height of the navigational tree panel</param>
        /// <param name="width">Width of the collapsible navigational pane</param>
        [WebMethod]
        public static void SaveSize(int height, int width)
        {
            // Static, so the size goes straight to the person's saved settings; GetSizeFromPerson
            // reads them back on a later first load.
            MainCtrlr.SaveSize2Person(height, width);
        }

        /// <summary>
        /// Called from MainCtrlr_SizeChanged. Sets sizes of
        /// the navigational pane and collapsible navigational panes
        /// </summary>
        /// <param name="height">Height of the navigational tree panel</param>
        /// <param name="width">Width of the collapsible navigational pane</param>
        public void SetSize(int height, int width)
        {
            // Sizes are raised to at least 400 high and 125 wide, and only the width is applied,
            // to the master's navigation pane. Example: SetSize(300, 100) makes the pane 125
            // pixels wide.
            if (height < 400) height = 400;
            if (width < 125) width = 125;
            myMaster.radNavigationPane.Width = System.Web.UI.WebControls.Unit.Pixel(width);
        }

        /// <summary>
        /// Quick search passes the clicked RadTreeNode as the sender; it is handled as a plain
        /// click with no action and no registration launch.
        /// </summary>
        public void search_TreeClick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                TreeNodeClick((RadTreeNode)sender, null, false);
            }
        }

        /// <summary>
        /// Handles a plain node click. A node that carries an action id makes that action the
        /// remembered actionSelected. Compliance URLs require membership in the compliance admins
        /// group, and members are sent through registration when ComplianceInfo is not registered.
        /// The loop stops at the first denial or the first pending registration.
        /// </summary>
        protected void tree_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
            RadTreeNode node = e.Node;
            
                if (node != null)
                {
                    PTTreeNode tNode = treenav.getNodeInfo(node);

                    if (!string.IsNullOrEmpty(tNode.actionId))
                        actionSelected = GetActionObject(tNode.actionId);

                    bool bCFLaunch = false;
                    bool status = true;
                    string username = SPAccessC.GetUserName();
                    foreach (string page in PIIScreens)
                    {
                        if (tNode.url.Contains(page))
                        {
                            if (!PIICommon.IsMemberOfComplianceAdminsGroup(username, false))
                            {
                                status = false;
                            }
                            else
                            { bCFLaunch = (!ComplianceInfo.Load().Registered); }
                            if (!status | bCFLaunch) break;

                        }
                    }

                    // A denial shows only an alert. Otherwise TreeNodeClick runs with no action,
                    // so the node's own URL is used.
                    if (!status)
                    {
                        DisplayAlert(xcAdminResources.ComplianceAdminErrorMsg);
                    }
                    else
                    {
                        TreeNodeClick(node, null, bCFLaunch);
                    }
                }
            
        }


        /// <summary>
        /// Handles a context menu pick on a node. Under the client object model, an item whose
        /// image name contains _grayed is not allowed and only raises an alert. With
        /// PostponeSecurityTrim on, an unexpanded site node has its permissions checked now. The
        /// menu item's value is the action id passed to InitiateActionFromMenuClick.
        /// </summary>
        protected void tree_ContextClicked(object sender, RadTreeViewContextMenuEventArgs e)
        {
            RadMenuItem menuItem = e.MenuItem;
            if (SPAccessC.isClientOM && !string.IsNullOrEmpty(menuItem.ImageUrl) && menuItem.ImageUrl.Contains("_grayed"))
            {
                DisplayAlert(xcAdminResources.SandboxNotAllowed);
                return;
            }
            bool permit = true;
            if (!e.Node.Expanded)
            {
                if (LibCommon.getAppSettings("PostponeSecurityTrim").ToLower() == "true" && treenav.getNodeInfo(e.Node).type == PTGlobals.NT_SITE && !treenav.HasPermissionToRun(e.Node, false, false))
                {
                    permit = false;
                    DisplayAlert(xcAdminResources.NoPermissionOnNode);
                }
            }
            if (permit)
            {
                string actionId = menuItem.Value;
                InitiateActionFromMenuClick(e.Node, actionId);
            }
        }

        /// <summary>
        /// Runs a cached action on a node from the context menu or the ribbon. Ribbon mode first
        /// shows the ribbon for the node's type, with lists shown as LIST. Single-farm actions
        /// refuse selections that span farms, folders excepted. Single-select actions force the
        /// selection to this node and expand up to two ancestor levels. Compliance checks then
        /// decide whether TreeNodeClick runs. Ids missing from the action cache are system actions,
        /// and RIBBON or CONTEXTMENUS ids switch the menu style.
        /// </summary>
        private void InitiateActionFromMenuClick(RadTreeNode node, string actionId)
        {
            PTAction action = GetActionObject(actionId);
            bool nodeSelected = false;
            if (action != null)
            {
                if (treenav.isRibbon)
                {
                    PTTreeNode xcNode = treenav.getNodeInfo(node);
                    string ribbontype = xcNode.isList() ? PTGlobals.NT_LIST : xcNode.type;
                    string script = "DisplayRibbon4Type('" + ribbontype + "');";
                    RunScript("ChangeRibbon", script);
                }

                if (!action.isActionMultiFarm())
                {
                    Guid FarmId = SPAccessC.GetFarmId();
                    foreach (RadTreeNode n in node.TreeView.SelectedNodes)
                    {
                        PTTreeNode xcNode = treenav.getNodeInfo(n);
                        if (FarmId != xcNode.FARMGUID && !xcNode.isFolder())
                        {
                            DisplayAlert(xcAdminResources.NoMultiFarmSelection);
                            return;
                        }

                    }
                }
                if (!action.isActionMultiselect())
                {
                    {
                        // Inside the single-select branch, this reselects when the node is not
                        // selected or when the selection is not exactly one node. Example: this
                        // node plus one other gives a count of 2, so the selection is reset to
                        // this node alone.
                        if (!action.isActionMultiselect() && node.Selected == false || node.TreeView.SelectedNodes.Count != 1)
                        {
                            node.TreeView.UnselectAllNodes();
                            node.Selected = true;
                            nodeSelected = true;
                            RadTreeNode pNode = node.ParentNode;
                            if (pNode != null && !pNode.Expanded)
                            {
                                pNode.Expanded = true;
                                if (pNode.ParentNode != null && !pNode.ParentNode.Expanded)
                                {
                                    pNode.ParentNode.Expanded = true;
                                }
                            }
                        }
                    }
                }
                // After a forced reselect, the panel holding the tree is refreshed according to
                // its ID: Menu refreshes the farm and tools panels, Fav refreshes favorites, and
                // QS refreshes quick search.
                if (nodeSelected)
                {
                    string id = node.TreeView.ID;
                    if (id.Contains("Menu"))
                    {
                        this.ResizeNavigation();
                        upMenu.Update();
                        upTools.Update();

                    }
                    else if (id.Contains("Fav"))
                    {
                        updFavorites.Update();
                    }
                    else if (id.Contains("QS"))
                    {
                        QuickSearchUC.UpdateVisuals();
                    }
                }
                // nocacentral records the second membership check, the one called with true; it
                // becomes false when that check fails.
                bool bCFLaunch = false;
                bool status = true;
                bool nocacentral = true;
                string username = SPAccessC.GetUserName();
                foreach (string page in PIIScreens)
                {
                    if (action.URL.Contains(page))
                    {
                        if (!PIICommon.IsMemberOfComplianceAdminsGroup(username, false))
                        {
                            status = false;
                        }
                        else
                        { bCFLaunch = (!Belvovan.Core.Logic.CommonProcessing.ComplianceInfo.Load().Registered); }

                        if (!PIICommon.IsMemberOfComplianceAdminsGroup(username, true))
                        {
                            nocacentral = false;
                        }
                        if (!status | bCFLaunch) break;

                    }
                }
                // URLs containing quarantine also need that second membership and are blocked with
                // their own message. Example: a compliance admin who fails the second check gets
                // the quarantine error for ManagePIIQuarantineDocuments.aspx but can still open
                // the other compliance screens.
                if (action.URL.ToLower().Contains("quarantine") && !nocacentral)
                {
                    DisplayAlert(xcAdminResources.ComplianceQuarantineAdminErrorMsg);
                    return;
                }

                if (!status)
                {
                    DisplayAlert(xcAdminResources.ComplianceAdminErrorMsg);
                }
                else
                {
                    TreeNodeClick(node, action, bCFLaunch);
                }
            }
            else // it is a system action
            {
                if (actionId.StartsWith("RIBBON") || actionId.StartsWith("CONTEXTMENUS"))
                {
                    SwitchMenus(actionId);
                }
            }
        }

        /// <summary>
        /// Looks up an action in the per-culture dictionary cached under Actions plus the thread
        /// culture's lower-case IETF tag, so en-US reads Actionsen-us. An unknown id returns null
        /// and writes a warning trace; callers treat null as a system action or skip the work.
        /// </summary>
        private Belvovan.AdminBridge.Logic.Data.PTAction GetActionObject(string actionId)
        {
            Dictionary<string, PTAction> dAction = (Dictionary<string, PTAction>)xcCache.getStoredCacheObject("Actions" + System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag.ToLower(), false);

            PTAction action = null;

            if (dAction.ContainsKey(actionId))
            {
                action = dAction[actionId];
            }

            if (action == null)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Action is null"), CoreCommon.NavigationSwitch);
            }
            return (action);
        }

        /// <summary>
        /// Central click handler. It takes the action's URL for context calls and the node's URL
        /// otherwise, then fills placeholders, applies exclusions and URL processing, and records
        /// usage stats. Finally it dispatches to a built-in action by id, to navigation through
        /// ChangeAdminURL, or to a server-side action through Actions.ExecuteAction. A farm with no
        /// central admin URL shows a FarmIsDown alert; other errors are only traced.
        /// </summary>
        public void TreeNodeClick(RadTreeNode node, PTAction action, bool bLauchRegistration)
        {
            PTTreeNode nNode = treenav.getNodeInfo(node);

            try
            {

                if (nNode != null)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                                       string.Format("Start to get the url for action. NodeActionId : {0} - ActionId : {1}", nNode.actionId == null ? "is null" : nNode.actionId,
                                                     (action != null && action.id != null ? action.id : "is null")),
                                       CoreCommon.NavigationSwitch);

                    string sUrl = nNode.url;
                    bool isContextCall = action != null;
                    if (isContextCall)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                        string.Format("Is ContextCall Action. SelectNodeUrl : {0} - ActionUrl : {1}", nNode.url == null ? "is null" : nNode.url,action != null && action.URL != null ? action.URL : "is null"),
                                       CoreCommon.NavigationSwitch);

                       sUrl = action.URL;
                    }

                    if (!string.IsNullOrEmpty(sUrl))
                    {

                        // @@CentralAdmin@@ is replaced with the node farm's central admin URL for
                        // the current zone. A null result raises CPFarmDownException with the
                        // farm's name, or its guid when the farm has no name. @@UserURL@@ is
                        // replaced with the node's own URL only for user nodes.
                        if (sUrl.Contains("@@CentralAdmin@@"))
                        {

                            string admIURL = SPAccessA.GetCentralAdminURL(nNode.FARMGUID.ToString(), treenav.CPZone);
                            if (admIURL == null)
                            {
                                throw new CPFarmDownException(string.IsNullOrEmpty(nNode.FARMNAME) ? nNode.FARMGUID.ToString() : nNode.FARMNAME);
                            }
                            sUrl = sUrl.Replace("@@CentralAdmin@@", admIURL);
                        }
                        else if (sUrl.Contains("@@UserURL@@") && nNode.type == PTGlobals.NT_USER)
                        {
                            sUrl = sUrl.Replace("@@UserURL@@", nNode.url);
                        }
                        // For plain clicks, container nodes (WAP, enabled site, web, farm and
                        // list) map to @, meaning there is no page to load. VAACTION nodes add
                        // their node name as TITLE.
                        if (!isContextCall)
                        {
                            if (nNode.type == "WAP" || (nNode.type == PTGlobals.NT_SITE && nNode.isEnabled()) || nNode.type == PTGlobals.NT_WEB || nNode.type == PTGlobals.NT_FARM || nNode.isList())
                            {
                                sUrl = "@";
                            }

                            if (nNode.type == "VAACTION")
                            {
                                sUrl = sUrl + "&TITLE=" + nNode.name;
                            }
                        }

                        // URL processing runs when there is no action or when ProcessExclusions
                        // allows it. Otherwise a non-farm node under a central admin URL, with a
                        // NOCA exclusion, shows the NOCA alert and becomes @. Any other exclusion
                        // leaves the URL unprocessed.
                        if (sUrl != "@")
                        {
                            if (null == action || treenav.ProcessExclusions(action, nNode))
                            {
                                MenuCommon.ProcessURL(ref sUrl, nNode, this, treenav.CPZone);
                            } 
                            else
                            {
                                bool isfarm = nNode.type.Equals(PTGlobals.NT_FARM);
                                if (!isfarm)
                                {
                                    bool noCA = action.containsExclusion("NOCA");
                                    bool cadmin = SPAccessA.isURLCentralAdmin(nNode, treenav.CPZone);
                                    if (noCA && cadmin && !isfarm)
                                    {
                                        DisplayAlert(Belvovan.CommonCore.xcAdminResources.NOCA);
                                        sUrl = "@";
                                    }
                                }

                            }
                        }
                    } 
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Action Url is null or empty"), CoreCommon.NavigationSwitch);
                    }
                    // In site admin mode an @ URL falls back to the page resolved for the selected
                    // site.
                    if (myMaster.isSiteAdminMode && sUrl.StartsWith("@"))
                    {
                        sUrl = SiteAdminURL;
                    }
                    // Write Action Stats
                    try
                    {
                        // Usage stats use the action's id and name, or the node's for plain
                        // clicks. Failures are traced and never stop the click.
                        Common.PhoneHomeInfo(action == null ? nNode.actionId : action.id, action == null ? nNode.name : action.name, SPAccessC.GetUserName());
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Failed to write stats Info. Error Message : {0} ", ex.Message + ex.StackTrace);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, message, CoreCommon.NavigationSwitch);
                    }

                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                                           string.Format("Determine type of action to process. Action Id : {0}",
                                                         isContextCall && action.id != null ? action.id : "is null"),
                                           CoreCommon.NavigationSwitch);


                    // Check for the Actions that have known code base and are actions.
                    if (isContextCall && action.id != null && action.id.IndexOf("SRCH-Q") >= 0)
                    {
                        CallQuickSearch(nNode);
                    }
                    else if (isContextCall && action.id != null && action.id.IndexOf("OBJPROP") >= 0)
                    { CallProperties(nNode); }
                    else if (isContextCall && action.id != null && action.id.EndsWith("ADD2"))
                    {
                        AddToSelection(node);
                    }
                    else if (isContextCall && action.id != null && action.id.EndsWith("FRESH"))
                    {

                        // Refresh clears the menu cache, rebuilds the context menus of all three
                        // trees and reloads the tools tree. It then fills this node's children
                        // again from XML, resets the tabs and refreshes UpdatePanel2.
                        xcActionSvc action1 = new xcActionSvc();
                        action1.ClearMenuCacheInternal();

                        this.treenav.AddContextMenuItems(this.trMenu);
                        this.treenav.AddContextMenuItems(this.trFav);
                        this.QuickSearchUC.trv.AddContextMenuItems(this.QuickSearchUC.tvQS);

                        var oldStyleTools = LibCommon.getAppSettings("OLDSTYLETOOLS").ToLower() == "true";

                        treenav.populateTreeFromXML(trTools, (oldStyleTools ? "Tools" : "ManageCP"), true, false, true);


                        node.Nodes.Clear();
                        this.treenav.PopulateNodefromXML((xcTreeView)node.TreeView, node, false, true);
                        node.ExpandMode = TreeNodeExpandMode.ClientSide;
                        this.ToggleToolbar("FarmHierarchy");
                        this.SetupTabPages();

                        this.UpdatePanel2.Update();

                    }
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                                               string.Format("Determine type of action. Action id : {0} - NodeActionId : {1}",
                                                             isContextCall && action.id != null ? action.id : "is null",
                                                             nNode.actionId == null ? "is null" : nNode.actionId),
                                               CoreCommon.NavigationSwitch);

                        // Navigation is the default for any URL that is set and does not start
                        // with @, unless the node's action is LOGIN.
                        if (!string.IsNullOrEmpty(sUrl) && !sUrl.StartsWith("@"))
                        {
                            // this is hardcoded and need to replace the way this is done now
                            if (string.IsNullOrEmpty(nNode.actionId) || !(nNode.actionId == "LOGIN"))
                            {
                                string aName = nNode.name;
                                // Context calls, and clicks made while a site admin selection
                                // exists, pass scope along; other plain clicks only get their
                                // configuration placeholders replaced. In site admin mode the
                                // remembered actionSelected replaces the action.
                                if (isContextCall || SiteAdminSelection.Count > 0)
                                {
                                    // compare nodes and set actions
                                    if (myMaster.isSiteAdminMode)
                                    {
                                        action = actionSelected;
                                    }
                                    aName = action.name;
                                    // The custom-action exemption needs both a node action id
                                    // starting with zCustom and a node URL starting with http; if
                                    // either is missing, scope is passed.
                                    if (sUrl.IndexOf("ReportViewer.aspx") == -1 && action.actiontype != PTGlobals.EN_SPACTION && (nNode.actionId == null || !nNode.actionId.StartsWith("zCustom") || nNode.url == null || !nNode.url.StartsWith("http"))) // We do not want to pass in scope to SharePoint based Custom Actions also do not need to pass if it is a report.
                                    { // we are here means that there are selected items and they need to be passed over to the new window or workarea
                                        List<PTTreeNode> nodes = null;

                                        // The scope comes from the first available source: the
                                        // site admin selection, the tree's selection for
                                        // multiselect actions, or a clone of this node alone,
                                        // marked AllChildren when it is a container.
                                        if (SiteAdminSelection.Count > 0)
                                        {
                                            nodes = SiteAdminSelection;
                                        }
                                        else if (action.isActionMultiselect())//to avoid duplication of nodes in multiselection
                                        {
                                            nodes = treenav.GetSelectionFromTree((xcTreeView)node.TreeView);
                                        }
                                        else
                                        {
                                            nodes = new List<PTTreeNode>();
                                            PTTreeNode pNode = nNode.clone();
                                            pNode.AllChildren = pNode.IsContainer();
                                            nodes.Add(pNode);
                                        }
                                        //make sure this action has an id parameter
                                        if (action.id != null)
                                        {
                                            // PassSelectionInURL runs only when chgmgrMIG is true,
                                            // and any id that does not end in CHGMGR sets it.
                                            bool chgmgrMIG = false;

                                            if (action.id.EndsWith("CHGMGR"))
                                            {
                                                if (action.id.EndsWith("MIGRATOR"))
                                                {
                                                    chgmgrMIG = true;
                                                }
                                            }
                                            else
                                            { 
                                                chgmgrMIG = true;
                                            }

                                            if (chgmgrMIG)
                                            { 
                                                sUrl = MenuCommon.PassSelectionInURL(nodes, sUrl);
                                            }
                                        } else
                                        {
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "xcMain.TreeNodeClick - Action Id is null", CoreCommon.NavigationSwitch);
                                        }
                                    }
                                }
                                else
                                {
                                    sUrl = CoreCommon.ReplaceURLConfig(sUrl);
                                }

                                if (action != null)
                                    actionSelected = action;

                                // Client object model nodes keep only the text after the last
                                // hyphen of the action id. Example: 10-T-SUMMARYDASHBOARD gives
                                // position 4 and SUMMARYDASHBOARD, which ChangeAdminURL then
                                // appends as ActionId.
                                if (SPAccessC.isClientOM && action != null && !String.IsNullOrEmpty(action.id))
                                {
                                    int pos = action.id.LastIndexOf("-");
                                    if (pos > 0)
                                        nNode.actionId = action.id.Substring(pos + 1).Trim();
                                }
                                
                                // The SharePoint-action flag is set when either the action or the
                                // node is typed as a SharePoint action.
                                ChangeAdminURL(sUrl, aName, (action != null && action.actiontype == PTGlobals.EN_SPACTION) || nNode.type == PTGlobals.NT_SPACTION, nNode, bLauchRegistration);
                                return;
                            }
                        }

                        // A node with no navigable URL but with an action id runs that action on
                        // the server. LOGIN then redirects to the node's URL, and ids ending in
                        // SCFRESH restart caching.
                        if (!string.IsNullOrEmpty(nNode.actionId))
                        {
                            //POST codebase 
                            actions.ExecuteAction(nNode.actionId);

                            if (nNode.actionId == "LOGIN")
                            {
                                Response.Redirect(nNode.url);
                            }
                            if (nNode.actionId.EndsWith("SCFRESH"))
                            {
                                CPCommonA.InitiateCaching();
                            }

                        }
                    }
                }
            }
            catch (CPFarmDownException fe)
            {
                DisplayAlert(Belvovan.CommonCore.xcAdminResources.FarmIsDown + ":" + fe.FarmName);
            }
            catch (Exception ex)
            {
                string message = string.Format("failed in TreeNodeClick. ActionId : {0}. Error Message : {1}", (action == null ? nNode.actionId : action.id), ex.Message + ex.StackTrace);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, message, CoreCommon.NavigationSwitch);

            }
        }

        private void SwitchMenus(string menuSwitch)
        {
            if (MainCtrlr.SwitchMenus(menuSwitch))
            {
                string script = "alert('" + Belvovan.CommonCore.xcAdminResources.CompatibilityViewRibbon + "'); window.location.href='xcMain.aspx';";
                RunScript("ChangeLocation", script);
                return;
            }
            string url = xcAdmin.Services.ServicesCommon.GetServiceURL(string.Empty, string.Empty);
            if (string.IsNullOrEmpty(url))
            {
                url = this.Request.Url.ToString();
                int index = url.ToLower().LastIndexOf("/");
                if (index > 0)
                {
                    url = url.Substring(0, index + 1);
                }
            }
            url = url + "xcMain.aspx";
            Response.Redirect(url);
        }
        #endregion
        #region Site Admin

        private void PrepareSiteAdminUI()
        {
            string siteGUID = "";
            string webGUID = "";
            string sURL = "";
            string sTitle = "";
            pnlFarmTree.Visible = false;
            pnlFavTree.Visible = false;
            pnlQSearchUC.Visible = false;
            rpCPNavMenus.Visible = false;
            lblFarms.Visible = false;
            drpFarms.Visible = false;
            rpSiteAdmin.Visible = true;
            SelectionMenu.Visible = true;
            SelectionMenu.ItemClick += new RadMenuEventHandler(this.SelectionMenu_ItemClick);
            if (Request.QueryString["WorkZoneURL"] != null)
            {
                sURL = Request.QueryString["WorkZoneURL"];
            }
            sURL = Server.UrlDecode(sURL);
            if (!string.IsNullOrEmpty(sURL))
            {
                sURL = sURL.Replace("@@63@@", "?").Replace("@@amp@@", "&");
                if (!IsWebUrl(sURL))
                {
                    sURL = string.Empty;
                }
            }
            if (Request.QueryString["SiteGuid"] != null)
            {
                siteGUID = Request.QueryString["SiteGuid"];
            }
            if (Request.QueryString["WebGuid"] != null)
            {
                webGUID = Request.QueryString["WebGuid"];
            }
            // The raw guids are stored so SelectionMenu_ItemClick can resolve the node again on a
            // later request.
            SiteAdminSiteGuid = siteGUID;
            SiteAdminWebGuid = webGUID;

            if (!string.IsNullOrEmpty(Request.QueryString["TITLE"]))
            {
                sTitle = Request.QueryString["TITLE"];
            }
            else
            {
                sTitle = "Site Permissions by Site";
            }
            string sMessage;
            // GetSiteAdminNode returns the node, plus through its out parameter the URL kept as
            // SiteAdminURL. With a node and a work zone URL, the selection is embedded in that URL
            // and loaded under the title. With no node the selection stays empty, and
            // CreateSiteAdminMenu builds nothing.
            PTTreeNode selectedNode = CPCommonA.GetSiteAdminNode(siteGUID, webGUID, treenav.CPZone, out sMessage);
            if (selectedNode != null)
            {
                this.SiteAdminSelection.Add(selectedNode);
                SiteAdminURL = sMessage;
                if (!string.IsNullOrEmpty(sURL))
                {
                    string url = MenuCommon.PassObjectInURL(this.SiteAdminSelection, sURL);
                    ChangeAdminURL(url, sTitle,  false);
                }
            }

            CreateSiteAdminMenu();
        }

        private static bool IsWebUrl(string url)
        {
            if (url.Any(char.IsControl))
            {
                return false;
            }
            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            return !uri.IsAbsoluteUri || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Runs a site admin menu action on the selection. An empty selection is rebuilt from the
        /// stored guids, and missing guids or an unresolved node end the click without a message.
        /// Item values starting with xc are flagged as SharePoint actions. A value with
        /// JUSTONE=true shows only an alert when more than one node is selected.
        /// </summary>
        protected void SelectionMenu_ItemClick(object sender, RadMenuEventArgs e)
        {
            if (SiteAdminSelection.Count == 0)
            {
                if (string.IsNullOrEmpty(SiteAdminSiteGuid) || string.IsNullOrEmpty(SiteAdminWebGuid))
                {
                    return;
                }
                else
                {
                    string sMessage;
                    PTTreeNode selectedNode = CPCommonA.GetSiteAdminNode(SiteAdminSiteGuid, SiteAdminWebGuid, treenav.CPZone, out sMessage);
                    if (selectedNode != null)
                    {
                        this.SiteAdminSelection.Add(selectedNode);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            RadMenuItem item = e.Item;
            string value = item.Value;
            bool isSPAction = value.StartsWith("xc");
            string scriptMessage = null;
            if (value.IndexOf("JUSTONE=true") > -1 && this.SiteAdminSelection.Count > 1)
            {
                scriptMessage = "radalert('" + xcAdminResources.SBMONO + "',0,0,'ControlPoint');";
                ScriptManager.RegisterClientScriptBlock(this.SelectionMenu, this.SelectionMenu.GetType(), "run", scriptMessage, true);
                updMenu.Update();
                return;
            }

            // The flag is removed, placeholders are processed against the first selected node, and
            // the whole selection is appended before the page opens with the item text as its
            // title.
            value = value.Replace("&JUSTONE=true", "");
            xcAdmin.Logic.MenuCommon.ProcessURL(ref value, SiteAdminSelection[0], this, treenav.CPZone);
            value = xcAdmin.Logic.MenuCommon.PassSelectionInURL(SiteAdminSelection, value);
            ChangeAdminURL(value, item.Text, isSPAction);
        }

        /// <summary>
        /// Builds SelectionMenu from the site admin action types, only when a selection exists.
        /// Items are cleared first, so a second call rebuilds the menu rather than adding
        /// duplicates. When treenav is missing, a new TreeNavigation does the lookup.
        /// </summary>
        public void CreateSiteAdminMenu()
        {
            treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Create site admin menu, starting ...");

            if (this.SiteAdminSelection.Count == 0)
            {
                return;
            }
            this.SelectionMenu.Items.Clear();
            TreeNavigation traveller = null;
            if (this.treenav == null)
            {
                traveller = new TreeNavigation(this);
            }
            else
            {
                traveller = this.treenav;
            }
            Dictionary<string, SortedDictionary<string, Dictionary<string, PTAction>>> menuItems = traveller.getSiteAdminTypeActions();
            if (menuItems != null)
            {
                traveller.CreateActionMenu(this.SelectionMenu, "SiteAdminActions", menuItems, true);
                updMenu.Update();
            }

            treenav.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Create site admin menu, leaving ...");
        }
        #endregion
    }
}
