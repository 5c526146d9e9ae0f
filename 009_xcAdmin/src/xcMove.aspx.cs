/*
 * Drives a site copy, site move or move-to-another-content-database operation for the node
 * selected in the admin tree, where the query-string Action value picks the mode and the
 * scheduling job code. The destination is chosen in a child browse page opened from
 * xcBrowseDes_Click, and the child's answers come back through the cache entry keyed by this
 * page's cache ID. InitializeChildParameters parses those answers into ReturnedParameters, keeps
 * them in ViewState and shows them through UpdateUI. Running, scheduling or exporting to XML
 * converts each ReturnedParameters plus the form controls into SiteActions.MovingSiteParameters
 * through IntializeParameters. Those lists are then cached for a verify page, serialized into the
 * schedule's parmXML, or written to a file, and RestoreUI rebuilds the form from a stored
 * schedule.
 */
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Selection;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Security.Principal;
using xcStandardLib;
using Action = System.Action;
using Microsoft.SharePoint;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Deployment;
using xcAdmin.Logic;
using galsaRio.Logic;
using xcAdmin.xcAdminService;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Web.Security;
using System.Web.Services;
using System.Globalization;
using Microsoft.SharePoint.Taxonomy;
using System.DirectoryServices;
using System.ServiceModel;
using Telerik.Web.UI;
using CommonProcessing = quaveRex.Logic.CommonProcessing;
using VersionCompatible = Belvovan.Core.Logic.CommonProcessing.VersionCompatible;
using LibCommon = Belvovan.Lib.LibCommon;


namespace xcAdmin
{
    public partial class xcMove : xcPage
    {
        /// <summary>
        /// Set only on the first GET that carries an Action value: a new GUID with its dashes
        /// removed, so 32 hex characters. It is also stored in ViewState and in a cookie, because
        /// this field is empty again on every postback and other code reads the ViewState or cookie
        /// copy instead.
        /// </summary>
        public String cacheID = "";

        /// <summary>
        /// Holds one destination's settings as strings, with flags kept as "true"/"false". Marked
        /// Serializable because a list of these lives in ViewState under lstReturnedParams and must
        /// survive postbacks.
        /// </summary>
        [Serializable]
        public class ReturnedParameters
        {
            /// <summary>
            /// Full destination URL. IntializeParameters takes its last '/' segment as the relative
            /// URL.
            /// </summary>
            public String hdDestinationUrl { get; set; }
            /// <summary>
            /// Destination object type: "WAP", "SITE" or "WEB". UpdateUI and IntializeParameters
            /// branch on it.
            /// </summary>
            public String hdType { get; set; }
            /// <summary>
            /// Destination GUID text. IntializeParameters passes it to new Guid(), so it must be a
            /// valid GUID string there.
            /// </summary>
            public String hdGuid { get; set; }
            public String hdOverwrite { get; set; }
            public String hdSecurity { get; set; }
            public String hdShowQuickLunch { get; set; }
            public String hdDisplayTopLinkBar { get; set; }
            public String hdUseParentTopLinkBar { get; set; }
            public String hdBackup { get; set; }
            public String hdBackupLocation { get; set; }
            public String hdDestinationUserName { get; set; }
            public String hdDestinationSiteURL { get; set; }
            public String hdSPDestinationUser { get; set; }
            /// <summary>
            /// Destination farm ID. IntializeParameters compares it with the current farm's ID to
            /// decide IsDestinationFarmSame, and ValidateInputs uses it to choose the cross-farm
            /// rules.
            /// </summary>
            public String hddesFarmID { get; set; }
            public String hdDesTitle { get; set; }
            public String hdSiteTemplate { get; set; }
            public String hdContentDB { get; set; }
            /// <summary>
            /// Compared with SPACompatible.VersionNumber() when the child returns; any mismatch
            /// rejects the destination.
            /// </summary>
            public String DestinationVersionNumber { get; set; }
            public String DestinationExperienceVersion { get; set; }
            /// <summary>
            /// Experience versions that a web application destination accepts. It is filled by
            /// splitting the last token on '|'.
            /// </summary>
            public List<String> DestinationWAPExperienceRange { get; set; }

            /// <summary>
            /// Used by RestoreUI and InitializeParametersForContentDBAction, which set the fields
            /// one by one instead of parsing a string.
            /// </summary>
            public ReturnedParameters()
            {

            }

            /// <summary>
            /// Parses one child-page answer whose fields are separated by "@@,@@" in fixed
            /// positions 0 to 19. Fewer than 20 tokens throws IndexOutOfRangeException, and any
            /// extra tokens are ignored.
            /// </summary>
            public ReturnedParameters(string p)
            {
                // StringSplitOptions.None keeps empty tokens, so a blank field still takes up its
                // slot and the later positions stay aligned.
                string[] tokens = p.Split(new string[] { "@@,@@" }, StringSplitOptions.None);
                hdDestinationUrl = tokens[0];
                hdType = tokens[1];
                hdGuid = tokens[2];
                hdOverwrite = tokens[3];
                hdSecurity = tokens[4];
                hdShowQuickLunch = tokens[5];
                hdDisplayTopLinkBar = tokens[6];
                hdUseParentTopLinkBar = tokens[7];
                hdBackup = tokens[8];
                hdBackupLocation = tokens[9];
                hdDestinationUserName = tokens[10];
                hdDestinationSiteURL = tokens[11];
                hdSPDestinationUser = tokens[12];
                hddesFarmID = tokens[13];
                hdDesTitle = tokens[14];
                hdSiteTemplate = tokens[15];
                hdContentDB = tokens[16];
                DestinationVersionNumber = tokens[17];
                DestinationExperienceVersion = tokens[18];
                // Token 19 is a '|'-separated list: "14|15" becomes ["14","15"]. An empty token
                // gives a one-item list holding "", which matches no experience version.
                string wapExperienceRange = tokens[19];
                DestinationWAPExperienceRange = wapExperienceRange.Split('|').ToList();

            }
        }


        /// <summary>
        /// ViewState flag that defaults to false. InitialLoadCDBWdw does its one-time setup only
        /// while it is false. It is set to true after that setup, after a run with no error in the
        /// copy/move branch, and by the Ajax completion handler.
        /// </summary>
        protected bool flagInitialLoad
        {
            get
            {
                if (ViewState["flagInitialLoad"] == null)
                {
                    ViewState["flagInitialLoad"] = false;
                }
                return (Boolean)ViewState["flagInitialLoad"];
            }
            set { ViewState["flagInitialLoad"] = value; }
        }

        /// <summary>
        /// Returns "true" or "false" in lower case, so markup can drop it straight into client
        /// script.
        /// </summary>
        public string useMVC
        {
            // ReSharper disable once UnusedMember.Global , This method is being called in mark up
            get { return CoreCommon.isMVC.ToString().ToLower(); }
        }


        /// <summary>
        /// Tells the browse page whether to offer security options, as "yes" or "no". Like
        /// WebTemplate, LCID and IsClaim, it is a plain property and is not kept in ViewState.
        /// InitializeProperties must fill it in the same request that builds the browse URL.
        /// </summary>
        public string ShowSecurityOptions
        {
            get;
            set;
        }
        /// <summary>
        /// Source template as "TEMPLATE-CONFIGURATION", for example "STS-0". It is built with a
        /// dash here, while IntializeParameters builds SourceWebTemplate with '#'.
        /// </summary>
        public string WebTemplate
        {
            get;
            set;
        }
        /// <summary>
        /// Source language ID as text. IntializeParameters also overwrites it with the source web's
        /// language.
        /// </summary>
        public string LCID
        {
            get;
            set;
        }
        /// <summary>
        /// "true" or "false", depending on whether the source URL's web application uses claims. It
        /// is passed to the browse page.
        /// </summary>
        public string IsClaim { get; set; }
        /// <summary>
        /// Casts the master page. The page only works under an xcAdminActions master, and any other
        /// master throws InvalidCastException on first use.
        /// </summary>
        protected xcAdminActions myMaster
        {
            get
            {
                return (xcAdminActions)this.Master;
            }
        }
        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }


        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        /// <summary>
        /// The master's reset button doubles as the Create XML button. brnCreateXML_Click checks
        /// the button text to decide what a click means.
        /// </summary>
        protected xcButton btnCreateXML
        {
            get { return myMaster.btnReset; }
        }

        /// <summary>
        /// Stops a scheduled job's stored parameters from being applied to the controls more than
        /// once. jobSchedule_AfterLoad sets it after RestoreUI.
        /// </summary>
        public bool ControlsDeserialized
        {
            get
            {
                if (ViewState["ControlsDeserialized"] == null)
                {
                    ViewState["ControlsDeserialized"] = false;
                }
                return (Boolean)ViewState["ControlsDeserialized"];
            }
            set { ViewState["ControlsDeserialized"] = value; }
        }

        /// <summary>
        /// Holds the localized resource text of the current mode, not a code. Every mode test
        /// compares against xcAdminResources strings, so the move-to-content-database branches
        /// depend on that exact resource text. The default is "".
        /// </summary>
        protected string ActionType
        {
            get
            {
                if (ViewState["ActionType"] == null)
                {
                    ViewState["ActionType"] = "";
                }
                return ViewState["ActionType"].ToString();
            }
            set { ViewState["ActionType"] = value; }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing has been stored yet. Callers that index
        /// [0] or enumerate it rely on InitializeChildParameters or RestoreUI having run first.
        /// </summary>
        protected List<ReturnedParameters> lstReturnedParams
        {
            get
            {
                if (ViewState["lstReturnedParams"] == null)
                {
                    return null;
                }
                return (List<ReturnedParameters>)ViewState["lstReturnedParams"];
            }
            set { ViewState["lstReturnedParams"] = value; }
        }

        #region header

        /// <summary>
        /// Restores the title from ActionType on every request, wires the event handlers, and does
        /// the one-time setup of mode, cache ID, remembered paths and defaults on the first GET.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            String sHelp = "";

            // ActionType comes from ViewState, so postbacks keep the title chosen on the first
            // load without reading the query string again.
            if (!string.IsNullOrEmpty(ActionType))
            {
                myMaster.SetTitle(ActionType);
                Page.Title = ActionType;
            }
            // Web Forms does not keep delegates between requests, so the run handler and the
            // handlers at the end of this method are attached again on each request.
            btnRun.Click += new EventHandler(btnRun_Click);
            if (!IsPostBack)
            {
                MenuCommon.PageLoad(this);
                btnCancel.Visible = false;
                btnCancel.Click += new EventHandler(btnCancel_Click);
                myMaster.isSchedulingAvailable = true;
                myMaster.btnCancel.Visible = false;

                // Action "0" is copy, "1" is move and "2" is move to another content database.
                // Values 3 to 5 only change the job code further down. Any other value sets no
                // mode, so ActionType stays "".
                if (Request.QueryString["Action"] != null)
                {
                    if (Request.QueryString["Action"].ToString().ToLower().Equals("0"))
                    {
                        phBackup.Visible = false;
                        // In copy mode the Content and None scope buttons do not post back. In
                        // move mode they do, so their CheckedChanged handlers can force the scope
                        // back to All.
                        rbContent.AutoPostBack = false;
                        rbNone.AutoPostBack = false;
                        myMaster.SetTitle(xcAdminResources.CopySite);
                        Page.Title = xcAdminResources.CopySite;
                        sHelp = Resources.Help.CopySite;
                        ActionType = xcAdminResources.CopySite;
                        myMaster.scheduleControl.sJobCode = "CopySite";
                    }
                    else if (Request.QueryString["Action"].ToString().ToLower().Equals("1"))
                    {
                        phBackup.Visible = true;
                        rbContent.AutoPostBack = true;
                        rbNone.AutoPostBack = true;
                        myMaster.SetTitle(xcAdminResources.MoveSite);
                        Page.Title = xcAdminResources.MoveSite;
                        sHelp = Resources.Help.MoveSite;
                        ActionType = xcAdminResources.MoveSite;
                        myMaster.scheduleControl.sJobCode = "MoveSite";
                    }
                    else if (Request.QueryString["Action"].ToString().ToLower().Equals("2"))
                    {
                        // ContentDBInitialUI throws when the caller lacks the needed rights. The
                        // message is shown and the method returns, so no cache ID, cookie or
                        // default paths are set for this page.
                        try
                        {
                            ContentDBInitialUI();
                        }
                        catch (Exception ex)
                        {
                            MenuCommon.ShowMessage(btnRun, "Error Message", ex.Message, null);
                            return;
                        }
                        ActionType = xcAdminResources.MoveSitetoNewContentDatabase;
                        myMaster.scheduleControl.sJobCode = "Move_Site_to_New_Content_Database";
                        sHelp = Resources.Help.MoveToContentDB;
                        phCopyMoveAdvancedSettings.Visible = false;
                    }

                    // Dashes are removed so the ID is a plain 32-character key. It goes into
                    // ViewState for later postbacks and into an HttpOnly cookie for the static
                    // ChildPageParameters method, which has no page instance.
                    cacheID = Guid.NewGuid().ToString().Replace("-", "");
                    ViewState["xcMoveCacheID"] = cacheID;
                    Response.Cookies.Add(new HttpCookie("xcMoveCacheID", cacheID) { HttpOnly = true });
                    myMaster.HelpLink = sHelp;
                    btnCreateXML.Visible = false;
                }

                // Resets the farm dropdown, version, dependency and compression defaults before
                // the remembered per-user paths below are applied.
                InitialUI();
                XmlDocument tempoaryLocation;

                // Reads the temporary-location path this user saved last time through
                // InsertPersonalInfo. The stored XML is a Location element with a Path attribute.
                tempoaryLocation = CommonProcessing.CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "TEMPORARYLOCATION");
                if (tempoaryLocation != null)
                {
                    txtPath.Text = tempoaryLocation.DocumentElement.Attributes["Path"].Value;
                }

                XmlDocument copyLocation;
                // Same per-user store, with the key that InsertPersonalInfo writes only in move
                // mode. The value fills the delayed-delete backup location box.
                copyLocation = CommonProcessing.CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "DELETESITELOCATION");
                if (copyLocation != null)
                {
                    ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text = copyLocation.DocumentElement.Attributes["Path"].Value;
                }

                // When the user has no saved temporary location, the TEMPLOCATION application
                // setting fills the box instead.
                if (txtPath.Text.Trim() == "")
                {
                    txtPath.Text = LibCommon.getAppSettings("TEMPLOCATION");
                }

                // Puts the embedded schedule form into insert mode for a new action.
                // jobSchedule_AfterLoad restores stored values only when the form reports Update.
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.FormMaintMode = "Insert";
                if (Request.QueryString["Action"] != null)
                {
                    // Actions 3 to 5 only pick the job code. Action 5 also hides the advanced copy
                    // settings, but the content database UI from ContentDBInitialUI is not run
                    // here.
                    if (Request.QueryString["Action"].ToString().ToLower().Equals("3"))
                    {
                        myMaster.scheduleControl.sJobCode = "CopySite";
                    }
                    else if (Request.QueryString["Action"].ToString().ToLower().Equals("4"))
                    {
                        myMaster.scheduleControl.sJobCode = "MoveSite";
                    }
                    else if (Request.QueryString["Action"].ToString().ToLower().Equals("5"))
                    {
                        myMaster.scheduleControl.sJobCode = "Move_Site_to_New_Content_Database";
                        phCopyMoveAdvancedSettings.Visible = false;
                    }
                }

                // Hides and clears the workflow option when CPCopyMove says it is not available
                // for this session. An unchecked box skips all workflow gathering in
                // IntializeParameters.
                if (!CPCopyMove.showWorkflowOption(this.SessionId))
                {
                    this.IncludeWorkflowsCheckBox.Checked = false;
                    this.IncludeWorkflowsCheckBox.Visible = false;
                }
            }
            if (Request.QueryString["Action"] != null)
            {
                // The content database setup has to run after the schedule control loads its
                // selection, so modes 2 and 5 hook InitialLoadCDBWdw to that event on each
                // request.
                if (Request.QueryString["Action"].ToString().ToLower().Equals("2") || Request.QueryString["Action"].ToString().ToLower().Equals("5"))
                {
                    myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(InitialLoadCDBWdw);
                }
            }
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.scheduleControl.getParmsXML += new ScheduleMaint.getParmsDelegate(ScheduleInsert);

        }

        /// <summary>
        /// One-time setup for content database mode. It shows the site's current database, fills
        /// the list of alternative databases and sets the report link. flagInitialLoad keeps it
        /// from running again on later loads.
        /// </summary>
        private void InitialLoadCDBWdw(object sender, EventArgs e)
        {
            try
            {
                if (!flagInitialLoad)
                {
                    // Uses the live selection first and falls back to the cached selection when
                    // the page has none.
                    List<PTTreeNode> nav = MenuCommon.GetSelection(this);
                    if (nav == null)
                    {
                        nav = MenuCommon.GetSelectionFromCache(this, "N");
                    }
                    try
                    {
                        if (nav[0].type == "SITE")
                        {
                            // Opens the site only to check that it exists. If that fails, the
                            // error is logged and the method returns before flagInitialLoad is
                            // set, so the setup is tried again on the next load.
                            using (SPSite ste = new SPSite(nav[0].SITEGUID)) { }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1123);
                        return;
                    }
                    // The database name is HTML-encoded before it goes into the label.
                    lblCurrentContentDB.Text = Microsoft.Security.Application.Encoder.HtmlEncode(GetCurrentContentDB());
                    PopulateContentDBs();
                    SetContentDBReportLink();
                }
                // Set even when the selected node is not a SITE, so a non-site selection is not
                // checked again.
                flagInitialLoad = true;
            }
            catch (Exception ex)
            {
                MenuCommon.ShowMessage(btnRun, "Error Message", ex.Message, null);
            }
        }

        /// <summary>
        /// Changes the form into content database mode by hiding the copy/move, temporary location,
        /// credentials and backup controls and showing the database picker. It also enforces the
        /// permission rule and sets the template checkbox from the source site.
        /// </summary>
        private void ContentDBInitialUI()
        {
            // The initial template choice is shown only on versions older than SPV14. From SPV14
            // on, the template box is simply checked further down.
            if (SPACompatible.VersionNumber() < SPVersion.SPV14)
            {
                phInitialTemplate.Visible = true;
            }
            chkMoveMethod.Visible = false;
            phBackup.Visible = false;
            phContentDBSelection.Visible = true;
            phContent.Visible = false;
            phTempLoc.Visible = false;
            phUserCred.Visible = false;
            DelayedDeleteUC.BackupControl.Visible = false;
            DelayedDeleteUC.HideDeleteSettings.Visible = false;
            XcLabel5.Text = xcAdminResources.BackupSettings;
            ActionType = xcAdminResources.MoveSitetoNewContentDatabase;
            myMaster.SetTitle(xcAdminResources.MoveSiteColl2AnotherContentDB);
            Page.Title = xcAdminResources.MoveSiteColl2AnotherContentDB;
            phBrowseSettings.Visible = false;
            // Starts with the move method unchecked, which matches the disabled backup location
            // box below. chkMoveMethod_CheckedChanged keeps the two in step afterwards.
            chkMoveMethod.Checked = false;
            ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Enabled = false;

            // Element 1 of the returned pair is the top GUID, which is opened as a site collection
            // below.
            string[] topElement = Actions.GetTopTypeAndTopGuid(this);
            // Continues when the code runs in restricted mode or the web application's pool
            // account is a farm administrator. Otherwise it throws, and Page_Load and
            // jobSchedule_AfterLoad catch that and show the message.
            if (CoreCommon.isRunningRestricted() || DetailsA.isUserFarmAdministrator(SPContext.Current.Site.WebApplication.ApplicationPool.Username))
            {
                ;
            }
            else
            {
                throw new Exception(xcAdminResources.MoveSiteCollToAnotherContentDb);
            }
            try
            {
                using (SPSite site = new SPSite(new Guid(topElement[1])))
                {
                    // Builds "TEMPLATE-CONFIGURATION", for example "STS-0", which
                    // CPCopyMove.InitialSiteTemplate uses on older versions to decide whether the
                    // source template can be kept.
                    string wt = site.RootWeb.WebTemplate + "-" + site.RootWeb.Configuration.ToString(CultureInfo.InvariantCulture);
                    if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                    {
                        chkTemplate1.Checked = true;
                    }
                    else
                    {
                        chkTemplate1.Checked = CPCopyMove.InitialSiteTemplate(wt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from opening the site are logged and swallowed, so the UI stays in
                // content database mode with the template box untouched.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1124);
                return;
            }
        }

        /// <summary>
        /// Fills ddlContentDB with the web application's content databases. It then removes the
        /// "let SharePoint choose" entry and the database that already holds the site, so only real
        /// alternative targets are left. If none remain, the user is told.
        /// </summary>
        protected void PopulateContentDBs()
        {
            List<PTTreeNode> nav = MenuCommon.GetSelection(this);
            if (nav[0].type == "SITE")
            {
                using (SPSite ste = new SPSite(nav[0].guid))
                {
                    CPCopyMove.PopulateContentDB(ste.WebApplication.Id, ddlContentDB);

                    // The first loop counts positions until the "let SharePoint choose" entry is
                    // found. The removal happens after the loop, because removing inside a foreach
                    // would change the collection while it is being enumerated.
                    int i = 0;
                    bool exists = false;
                    foreach (RadComboBoxItem it in ddlContentDB.Items)
                    {
                        if (it.Text == xcAdminResources.LetSharePointChoose)
                        {
                            exists = true;
                            break;
                        }
                        i++;
                    }
                    if (exists)
                    {
                        ddlContentDB.Items[i].Remove();
                    }

                    int j = 0;
                    bool removeCurrent = false;
                    // This loop keeps the index of the last item whose text equals the site's
                    // current database name, and that item is removed after the loop.
                    foreach (RadComboBoxItem it in ddlContentDB.Items)
                    {
                        if (it.Text == ste.ContentDatabase.Name)
                        {
                            j = it.Index;
                            removeCurrent = true;
                        }
                    }
                    if (removeCurrent)
                    {
                        ddlContentDB.Items[j].Remove();
                    }

                    // Warns but does not disable Run. InitializeParametersForContentDBAction later
                    // also reports when there is no selected database.
                    if (ddlContentDB.Items.Count == 0)
                    {
                        ShowMessageToUser(xcAdminResources.NoAlternateCDB, btnRun, myMaster.updButtons, btnRun);
                    }
                }
            }
        }

        /// <summary>
        /// Points the report link at the content database storage report for the selected site's
        /// web application. The web application is passed as a WAP node in the URL.
        /// </summary>
        protected void SetContentDBReportLink()
        {
            Guid webAppGuid = Guid.Empty;
            String webAppDisplayName = "";
            String webAppUrl = "";
            List<PTTreeNode> nav = MenuCommon.GetSelection(this);
            // For any selection other than SITE, webAppGuid stays Guid.Empty and the names stay
            // empty, so the link is built for an empty web application node.
            if (nav[0].type == "SITE")
            {
                using (SPSite ste = new SPSite(nav[0].guid, SPAccessC.GetWorkingZone()))
                {
                    webAppGuid = ste.WebApplication.Id;
                    webAppDisplayName = ste.WebApplication.Name;
                    webAppUrl = SPAccessC.GetWAPUrl(ste.WebApplication);

                }
            }
            Dictionary<string, string> dicAux = SelectionCommon.populateAuxRes(SPAccessC.GetCPFarm());
            PTTreeNode PTNode = new PTTreeNode(webAppGuid, "WAP", webAppDisplayName, webAppUrl, dicAux);
            // AllChildren asks the report to cover every child of the web application node, not
            // only the node itself.
            PTNode.AllChildren = true;
            List<PTTreeNode> ActionNodes = new List<PTTreeNode>();
            ActionNodes.Add(PTNode);

            linkContentDBReport.NavigateUrl = MenuCommon.PassObjectInURL(ActionNodes, SPAccessC.GetCPConfigurationRootSite().Url + CoreCommon.FSLayoutsBelvovan() + "xcReport.aspx?REPORT=xcrContentDBReport&SessionId=" + Request.QueryString["SessionId"] + "&TopType=WAP&TopGuid=" + webAppGuid.ToString() + "&TITLE=Content Database Storage &STANDALONE=true");
        }

        /// <summary>
        /// Keeps scheduling turned on after the selection control reloads on the first GET.
        /// </summary>
        private void Selection_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                myMaster.isSchedulingAvailable = true;
            }
        }

        /// <summary>
        /// When an existing scheduled job is opened for editing, this rebuilds the form from the
        /// job's stored XML, one time only. Jobs in the delete-source stage are locked down.
        /// </summary>
        private void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
            {
                string sParmXML = myMaster.jobSchedule.parmXML;
                List<SiteActions.MovingSiteParameters> prms = new List<SiteActions.MovingSiteParameters>();
                // The stored XML is the serialized List of MovingSiteParameters written by
                // ScheduleInsert. The first entry decides the mode.
                prms = CoreCommon.DeserializeXMLToObject<List<SiteActions.MovingSiteParameters>>(sParmXML);

                RestoreUI(prms);
                if (prms[0].Action == SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                {
                    try
                    {
                        // For a stored content database move, the content database UI is set up
                        // again first so the dropdown exists, and then the stored database, backup
                        // location and method are put back.
                        ContentDBInitialUI();
                        InitializeParametersForContentDBAction();
                        foreach (RadComboBoxItem it in ddlContentDB.Items)
                        {
                            // The stored database name is matched against item values. If none
                            // match, the dropdown keeps the selection PopulateContentDBs left.
                            if (it.Value == prms[0].DestinationContentDBName)
                            {
                                it.Selected = true;
                            }
                        }
                        hdBackupLocation.Value = prms[0].BackupFileLocation;
                        // The template box is the inverse of UseBlankSiteTemplate: a stored false
                        // means the source template is kept, so the box is checked.
                        chkTemplate1.Checked = !prms[0].UseBlankSiteTemplate;
                        chkMoveMethod.Checked = prms[0].UseBackupRestore;
                    }
                    catch (Exception ex)
                    {
                        MenuCommon.ShowMessage(btnRun, "Error Message", ex.Message, null);
                        return;
                    }
                }
                ControlsDeserialized = true;
                // For a job already in its DeleteSourceSite stage, Run and the copy inputs are
                // disabled, and only the delayed-delete backup settings stay editable for
                // ScheduleInsert to save.
                if (myMaster.jobSchedule.scheduleData.sJobCode == "DeleteSourceSite")
                {
                    myMaster.btnRun.Visible = false;
                    txtPath.Enabled = false;
                    rbAll.Enabled = false;
                    rbContent.Enabled = false;
                    rbNone.Enabled = false;
                    ddFarmsDes.Enabled = false;
                    xcBrowseDes.Enabled = false;
                    ((xcTextBox)DelayedDeleteUC.FindControl("txtDeleteDays")).Enabled = false;
                }
            }
        }

        /// <summary>
        /// Called by the schedule control when it saves a job. It fills parmXML and selectionXML
        /// and tells the control through e.isGood whether it may save. Any exception is shown to
        /// the user and marks the event as failed.
        /// </summary>
        private void ScheduleInsert(object sender, scheduleEventArgs e)
        {
            try
            {
                // Copy and move need a destination: either the multi-destination list is visible
                // or the single destination label has text.
                if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
                {
                    if (!lbDestinationUrls.Visible && string.IsNullOrEmpty(lblDestinationURL.Text))
                    {
                        throw new Exception(xcAdminResources.YouMustSelectADestination);
                    }
                }
                // Remembers the temporary and backup paths for this user before validation, so
                // they are saved even when a later check fails.
                InsertPersonalInfo();
                ReturnedParameters rtnPrms = null;
                if (ActionType == xcAdminResources.MoveSitetoNewContentDatabase)
                {
                    rtnPrms = InitializeParametersForContentDBAction();
                }

                List<SiteActions.MovingSiteParameters> prms = new List<SiteActions.MovingSiteParameters>();
                if (myMaster.jobSchedule.scheduleData.sJobCode != "DeleteSourceSite")
                {
                    if (ActionType == xcAdminResources.MoveSitetoNewContentDatabase)
                    {
                        SiteActions.MovingSiteParameters param = IntializeParameters(rtnPrms);
                        // A content database move checks paths and permissions only when it goes
                        // through backup/restore, because those are the only cases that touch the
                        // file locations.
                        if (param.UseBackupRestore)
                        {
                            ValidateInputs();
                        }
                        prms.Add(param);
                    }
                    else
                    {
                        ValidateInputs();
                        prms = ValidateAndInitializeParameters();
                    }

                    string serializedData = "";
                    serializedData = CoreCommon.SerializeObjectToXML(prms, prms.GetType());
                    // CoreCommon.SerializeObjectToXML can return text with one character before
                    // the first '<'. That character is dropped so the stored parmXML starts with
                    // the XML declaration or the root element.
                    if (serializedData[0] != '<')
                    {
                        serializedData = serializedData.Remove(0, 1);
                    }
                    myMaster.scheduleControl.parmXML = serializedData;

                    // If any destination does not overwrite, a recurring schedule would fail on
                    // its second run because the target already exists, so recurrence is turned
                    // off.
                    foreach (SiteActions.MovingSiteParameters param in prms)
                    {
                        if (param.DestinationOverwrite == false)
                        {
                            myMaster.scheduleControl.bAllowRecurring = false;
                            break;
                        }
                    }
                }
                else
                {
                    // In the DeleteSourceSite stage the job's existing parameters are loaded, and
                    // only the first entry is changed: its action is set to MoveSite and its
                    // backup settings are taken from the delayed-delete control, before it is
                    // serialized again.
                    ValidateInputs();

                    List<SiteActions.MovingSiteParameters> prmsConverted = CoreCommon.DeserializeXMLToObject<List<SiteActions.MovingSiteParameters>>(myMaster.jobSchedule.parmXML);
                    SiteActions.MovingSiteParameters param = prmsConverted[0];
                    param.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveSite;
                    param.BackupBeforeDelete = DelayedDeleteUC.Backup;
                    param.BackupFileLocation = DelayedDeleteUC.BackupLocation;
                    prmsConverted[0] = param;
                    string serializedData = CoreCommon.SerializeObjectToXML(prmsConverted, prmsConverted.GetType());
                    if (serializedData[0] != '<')
                    {
                        serializedData = serializedData.Remove(0, 1);
                    }
                    myMaster.scheduleControl.parmXML = serializedData;
                }
                // The selection is always saved with the job, so RestoreUI and the job itself can
                // find the source again.
                myMaster.scheduleControl.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());

            }
            catch (Exception ex)
            {
                ShowMessageToUser(ex.Message, btnRun, myMaster.updButtons, btnRun);
                e.isGood = false;
                return;
            }
            e.isGood = true;
        }
        #endregion header

        /// <summary>
        /// Sets the destination farm dropdown and the export version, dependency and compression
        /// defaults from application settings. It is run on first load and again by Cancel.
        /// </summary>
        protected void InitialUI()
        {

            phBrowseSettings.Visible = false;
            List<RadComboBoxItem> ddFarms4DD = MenuCommon.GetFarms4DD();
            CPCopyMove.SelectionInitialUI(ddFarmsDes, txtDESTURL, ddFarms4DD);

            ((xcCheckBox)DelayedDeleteUC.FindControl("chkBackup")).Font.Bold = false;

            // Maps COPYMOVEVERSION to a dropdown index: "1" gives index 2, "2" gives 1, "3" gives
            // 3, and "4" or anything else gives 0. RestoreUI pairs index 0 with All, 1 with
            // CurrentVersion, 2 with LastMajor and 3 with LastMajorAndMinor.
            switch (LibCommon.getAppSettings("COPYMOVEVERSION"))
            {
                case "1":
                    ddlVersions.SelectedIndex = 2;
                    break;
                case "2":
                    ddlVersions.SelectedIndex = 1;
                    break;
                case "3":
                    ddlVersions.SelectedIndex = 3;
                    break;
                case "4":
                    ddlVersions.SelectedIndex = 0;
                    break;
                default:
                    ddlVersions.SelectedIndex = 0;
                    break;
            }
            // Dependencies are excluded by default. Only a COPYMOVEDEPC value of "false", in any
            // case, clears the box. COMPRESS works the other way round: only "true" checks its
            // box.
            if (LibCommon.getAppSettings("COPYMOVEDEPC").ToLower() != "false")
            {
                chkExcludeDepend.Checked = true;
            }
            else
            {
                chkExcludeDepend.Checked = false;
            }

            if (LibCommon.getAppSettings("COMPRESS").ToLower() != "true")
            {
                chkCompress.Checked = false;
            }
            else
            {
                chkCompress.Checked = true;
            }

        }

        /// <summary>
        /// A page method that client script can call. Being static, it has no ViewState, so it
        /// finds the cache key through the xcMoveCacheID cookie set in Page_Load. It returns the
        /// cached object's ToString(), or "" when nothing is cached under that key.
        /// </summary>
        [WebMethod]
        public static string ChildPageParameters()
        {
            string userCacheID = MenuCommon.RequestCookieValue("xcMoveCacheID");
            if (HttpContext.Current.Cache[userCacheID] != null)
            {
                return HttpContext.Current.Cache[userCacheID].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the name of the content database holding the selected site collection, or ""
        /// when the selection is not a SITE. The cached selection is used when the page has none.
        /// </summary>
        protected string GetCurrentContentDB()
        {
            List<PTTreeNode> nav = MenuCommon.GetSelection(this);
            if (nav == null)
            {
                nav = MenuCommon.GetSelectionFromCache(this, "N");
            }
            string currentContentDB = "";
            if (nav[0].type == "SITE")
            {
                using (SPSite ste = new SPSite(nav[0].SITEGUID)) { currentContentDB = ste.ContentDatabase.Name; }
            }
            return currentContentDB;
        }

        /// <summary>
        /// Fills LCID, WebTemplate, ShowSecurityOptions and IsClaim from the source node for the
        /// browse URL. A SITE always offers security options. A WEB offers them only when it has
        /// its own role assignments, since otherwise its permissions come from its parent.
        /// </summary>
        protected void InitializeProperties()
        {
            try
            {
                List<PTTreeNode> nav = myMaster.getSelection();
                string type = nav[0].type;
                IsClaim = VersionCompatible.IsClaimsEnabled(nav[0].url) ? "true" : "false";
                // Get Web Template/Configuration and language of the Source
                if (type == "SITE")
                {
                    using (SPSite ste = new SPSite(nav[0].guid))
                    {
                        LCID = ste.RootWeb.Language.ToString();
                        // For example, template "STS" with configuration 1 gives "STS-1". The
                        // invariant culture keeps the number free of locale formatting.
                        WebTemplate = ste.RootWeb.WebTemplate + "-" + ste.RootWeb.Configuration.ToString(CultureInfo.InvariantCulture);
                    }
                    ShowSecurityOptions = "yes";
                }
                else if (type == "WEB")
                {
                    using (SPSite ste = new SPSite(nav[0].SITEGUID))
                    {
                        using (SPWeb web = ste.OpenWeb(nav[0].guid))
                        {
                            LCID = web.Language.ToString();
                            WebTemplate = web.WebTemplate + "-" + web.Configuration.ToString(CultureInfo.InvariantCulture);
                            if (web.HasUniqueRoleAssignments)
                            {
                                ShowSecurityOptions = "yes";
                            }
                            else
                            {
                                ShowSecurityOptions = "no";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs only in move mode, where the Content scope is not allowed. The scope is forced back
        /// to All and the explanatory label is shown. Copy mode turns off the postback, so the
        /// choice stays.
        /// </summary>
        protected void rbContent_CheckedChanged(object sender, EventArgs e)
        {
            if (phBackup.Visible)
            {
                rbAll.Checked = true;
                rbContent.Checked = false;
                lblMoveSiteContentSett.Visible = true;
            }
        }

        /// <summary>
        /// Same rule as rbContent_CheckedChanged: in move mode the None scope is not allowed
        /// either, so it is turned back into All.
        /// </summary>
        protected void rbNone_CheckedChanged(object sender, EventArgs e)
        {
            if (phBackup.Visible)
            {
                rbAll.Checked = true;
                rbNone.Checked = false;
                lblMoveSiteContentSett.Visible = true;
            }
        }

        /// <summary>
        /// The backup location box is usable only when the backup/restore move method is checked,
        /// because IntializeParameters reads that box as the file location for content database
        /// moves.
        /// </summary>
        protected void chkMoveMethod_CheckedChanged(object sender, EventArgs e)
        {
            if (chkMoveMethod.Checked)
            {
                ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Enabled = true;
            }
            else
            {
                ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Enabled = false;
            }


        }

        /// <summary>
        /// Copies the chosen farm's value into the destination URL box, HTML-encoded.
        /// GetDestinationBelvovanUrl later reads the box.
        /// </summary>
        protected void ddFarmsDes_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            txtDESTURL.Text = Microsoft.Security.Application.Encoder.HtmlEncode(ddFarmsDes.SelectedValue);
        }

        /// <summary>
        /// Works out the destination's browse page URL and the source properties under elevated
        /// privileges, then opens that page through the client-side Confirm function. Errors in
        /// either step stop the page from opening.
        /// </summary>
        protected void xcBrowseDes_Click(object sender, EventArgs e)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {

                string destinationURL = "";
                bool errorFound = false;
                GetDestinationBelvovanUrl(ref destinationURL, ref errorFound);
                try
                {
                    // A failure while reading source properties only sets errorFound. No message
                    // is shown for it here, and the browse page is simply not opened.
                    InitializeProperties();
                }
                catch (Exception ex)
                {
                    errorFound = true;
                }

                // instantiate new cache guid for child pages
                hdCacheID.Value = Guid.NewGuid().ToString().Replace("-", "");
                // this value needs to be set for report to work correctly
                myMaster.TaskID = hdCacheID.Value;

                // Each click gets a new hdCacheID and TaskID. The CID parameter, however, is the
                // page's fixed cache ID, which is the key InitializeChildParameters reads when
                // results come back.
                if (!errorFound)
                {
                    // Only Action "1" makes the child work in move mode ("MVS"). Every other mode,
                    // including content database moves, asks for a copy destination ("CPYS").
                    string childType = "CPYS";
                    if (Request.QueryString["Action"].ToString() == "1")
                    {
                        childType = "MVS";
                    }
                    string url = Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite().Url; // Wherever this page is launched from, modal is always CP modal
                    // When INBOUNDCONTROLPOINTURL is set, the home farm URL replaces the
                    // configuration root site URL, so the child calls back to that farm.
                    if (!string.IsNullOrEmpty(LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL")))
                    {
                        url = url = CoreCommon.GetHomeFarmUrl();
                    }
                    List<PTTreeNode> prms = myMaster.getSelection();
                    // Passes the template, language, mode, source site URL, cache ID, security
                    // flag, farm ID, source GUID and type, and claims flag that the child page
                    // uses to filter and check destinations.
                    string browseUrl = destinationURL + "?WTemp=" + WebTemplate + "&LCID=" + LCID + "&Action=" + childType + "&SSURL=" + url + "&CID=" + Convert.ToString(ViewState["xcMoveCacheID"]) + "&SHWSEC=" + ShowSecurityOptions
                        + "&FarmID=" + SPContext.Current.Site.WebApplication.Farm.Id.ToString() + "&SiteGuid=" + prms[0].guid.ToString() + "&SourceType=" + prms[0].type + "&IsClaim=" + IsClaim;
                    // The URL is JavaScript-encoded because it is placed inside a single-quoted
                    // script string.
                    ScriptManager.RegisterStartupScript(xcBrowseDes, typeof(string), "alertScript1", "Confirm('" + Microsoft.Security.Application.Encoder.JavaScriptEncode(browseUrl, false)
                        + "');"
                        , true);
                }
            }
            );

        }
        /// <summary>
        /// Normalizes the destination box text, checks that it is an absolute http or https URL,
        /// and derives both the browse page URL and the base layouts URL kept in
        /// hdDestinationBelvovanURL. Even when the check fails, both values are still set.
        /// </summary>
        private void GetDestinationBelvovanUrl(ref string destinationURL, ref bool errorFound)
        {
            // Lower-cases the text, trims spaces and removes every trailing slash, so "X//" and
            // "X" give the same base before the layouts path is added.
            destinationURL = txtDESTURL.Text.ToLower().Trim().TrimEnd('/');
            if (!destinationURL.StartsWith("http"))
            {
                errorFound = true;
            }
            destinationURL = destinationURL + CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
            if (errorFound)
            {
                ShowMessageToUser(xcAdminResources.URLisnotvalid, xcBrowseDes, null, xcBrowseDes);
            }
            // Keeps the layouts base without the page name. IntializeParameters and the cross-farm
            // checks use it as the destination farm endpoint, for example by adding
            // "xcActionSvc.asmx".
            hdDestinationBelvovanURL.Value = destinationURL.ToLower().Replace("xcbrowse.aspx", "");
        }

        /// <summary>
        /// Takes the child page's answer from the cache under the page's cache ID and removes it,
        /// so each answer is used only once. A string entry is discarded and the method returns at
        /// once. A List&lt;string&gt; holds one "@@,@@" record per chosen destination, each of
        /// which is checked and kept.
        /// </summary>
        protected void InitializeChildParameters(object sender, EventArgs e)
        {
            string pageCacheID = Convert.ToString(ViewState["xcMoveCacheID"]);
            if (Cache[pageCacheID] != null)
            {
                if (Cache[pageCacheID] is string)
                {
                    Cache.Remove(pageCacheID);
                    return;
                }
                else
                {
                    List<string> returnedParams = (List<string>)Cache[pageCacheID];
                    Cache.Remove(pageCacheID);
                    if (returnedParams != null)
                    {
                        lstReturnedParams = new List<ReturnedParameters>();
                        lbDestinationUrls.Items.Clear();
                        // With more than one destination, the list box replaces the single label.
                        // ScheduleInsert and ValidateAndInitializeParameters check those two
                        // controls to confirm a destination was chosen.
                        if (returnedParams.Count > 1) // if multiple items where return
                        {
                            phDestinationUrls.Visible = true;
                            lblDestinationURL.Visible = false;
                        }
                        else
                        {
                            phDestinationUrls.Visible = false;
                            lblDestinationURL.Visible = true;
                        }
                        // These are the first record's tokens. Its URL fills the label only when
                        // there is exactly one record.
                        string[] tokens = returnedParams[0].Split(new string[] { "@@,@@" }, StringSplitOptions.None);
                        ReturnedParameters rtnedPrms = null;
                        foreach (string childPrm in returnedParams)
                        {
                            RadListBoxItem item = new RadListBoxItem(Microsoft.Security.Application.Encoder.HtmlEncode(childPrm.Split(new string[] { "@@,@@" }, StringSplitOptions.None)[0]));
                            lbDestinationUrls.Items.Add(item);
                            if (returnedParams.Count == 1)
                            {
                                lblDestinationURL.Text = Microsoft.Security.Application.Encoder.HtmlEncode(tokens[0]);
                            }
                            else
                            {
                                lblDestinationURL.Text = string.Empty;
                            }
                            // The whole record is HTML-encoded before parsing, so every field
                            // stored in lstReturnedParams holds encoded text.
                            ReturnedParameters param = new ReturnedParameters(Microsoft.Security.Application.Encoder.HtmlEncode(childPrm));
                            string rightVersion = SPACompatible.VersionNumber().ToString();
                            // The destination's version number must equal this farm's. On the
                            // first mismatch the label is cleared, an alert is queued, and the
                            // method returns without calling UpdateUI, leaving only the records
                            // checked so far in lstReturnedParams.
                            if (param.DestinationVersionNumber != rightVersion)
                            {
                                lblDestinationURL.Text = string.Empty;
                                this.AlertMsgs.Add(xcAdminResources.You_Cannot_Copy_Dif_Vrs);
                                return;
                            }
                            if (param.hdType == "WEB" || param.hdType == "SITE" || param.hdType == "WAP")
                            {
                                // The source experience version is read from the selected node's
                                // site collection and compared as text.
                                string srcExperienceVrs = SPACompatible.GetExperienceVersion(myMaster.getSelection()[0].SITEGUID).ToString();
                                if (param.hdType == "WAP")
                                {
                                    // A web application destination must list the source
                                    // experience version in its accepted range. For example,
                                    // source "14" against the range ["15"] is rejected, and the
                                    // alert names "2010" for 14 and "2013" for anything else.
                                    if (!param.DestinationWAPExperienceRange.Contains(srcExperienceVrs))
                                    {
                                        lblDestinationURL.Text = string.Empty;
                                        string versionToComplain = srcExperienceVrs == "14" ? "2010" : "2013";
                                        this.AlertMsgs.Add(string.Format(xcAdminResources.Wap_Does_Not_Support_Experience, versionToComplain));
                                        return;
                                    }
                                }
                                else if (srcExperienceVrs != param.DestinationExperienceVersion)
                                {
                                    lblDestinationURL.Text = string.Empty;
                                    this.AlertMsgs.Add(xcAdminResources.You_Cannot_Copy_Dif_Exp_Vrs);
                                    return;

                                }
                            }
                            // The first record that passes the checks is shown. The list box keeps
                            // the same order as lstReturnedParams, so an index in one is an index
                            // in the other.
                            if (rtnedPrms == null)
                            {
                                rtnedPrms = param;
                            }
                            lstReturnedParams.Add(param);

                        }
                        UpdateUI(rtnedPrms);
                    }
                }
            }
            myMaster.ToggleToolbar("itemParameters");

        }
        /// <summary>
        /// Shows the settings of the chosen destination. This depends on lbDestinationUrls and
        /// lstReturnedParams being filled in the same order by InitializeChildParameters or
        /// RestoreUI.
        /// </summary>
        protected void lbDestinationUrls_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI(lstReturnedParams[lbDestinationUrls.SelectedIndex]);
        }

        /// <summary>
        /// Builds a ReturnedParameters for a content database move without any child page. The
        /// destination is the selected site's own web application and URL, on this farm, with
        /// overwrite and security on and destination backup off.
        /// </summary>
        private ReturnedParameters InitializeParametersForContentDBAction()
        {
            ReturnedParameters rtnPrms = new ReturnedParameters();
            List<PTTreeNode> nav = myMaster.getSelection();
            string destinationURL = "";
            bool errorFound = false;
            // Called for its effect on hdDestinationBelvovanURL, taken from the URL box. If that
            // text is not an http URL, the invalid-URL message is shown.
            GetDestinationBelvovanUrl(ref destinationURL, ref errorFound);
            rtnPrms.hdType = "WAP";
            rtnPrms.hdGuid = nav[0].SITEGUID.ToString();
            rtnPrms.hdOverwrite = "true";
            rtnPrms.hdSecurity = "true";
            rtnPrms.hdBackup = "false";
            rtnPrms.hdBackupLocation = DelayedDeleteUC.BackupLocation;
            rtnPrms.hdSPDestinationUser = SPAccessC.GetCPConfigurationRootSite().CurrentUser.LoginName;
            rtnPrms.hddesFarmID = SPContext.Current.Site.WebApplication.Farm.Id.ToString();
            rtnPrms.hdDesTitle = nav[0].name;
            using (SPSite ste = new SPSite(nav[0].guid, SPAccessC.GetWorkingZone()))
            {
                // Filling the label means the destination checks in ScheduleInsert and
                // ValidateAndInitializeParameters find a destination.
                lblDestinationURL.Text = Microsoft.Security.Application.Encoder.UrlEncode(ste.Url);
                rtnPrms.hdDestinationSiteURL = ste.Url;
                rtnPrms.hdDestinationUrl = ste.Url;
                rtnPrms.hdSiteTemplate = "true";
                rtnPrms.hdDestinationUserName = SPAccessC.GetUserName();
            }
            // Reads the target database except when a new Action 5 schedule is being inserted,
            // where the field stays null and IntializeParameters stores an empty database name.
            if (!Request.QueryString["Action"].ToString().ToLower().Equals("5") || myMaster.jobSchedule.FormMaintMode == "Update")
            {
                if (ddlContentDB.SelectedItem == null)
                {
                    ShowMessageToUser(xcAdminResources.NoContentDBAvail, btnRun, myMaster.updButtons, btnRun);
                }
                rtnPrms.hdContentDB = ddlContentDB.SelectedItem.Text;
            }
            return rtnPrms;
        }
        /// <summary>
        /// Turns a ReturnedParameters into the read-only settings panel and enables Run. A null
        /// value hides the panel, which happens when RestoreUI gets an empty list.
        /// </summary>
        protected void UpdateUI(ReturnedParameters prms)
        {
            btnRun.Enabled = true;
            if (prms != null)
            {
                phBrowseSettings.Visible = true;
                if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                {
                    phInitialsiteTemp.Visible = false;
                }
                // The backup labels are part of the overwrite block because a destination is
                // backed up only when it is replaced.
                if (prms.hdOverwrite.ToLower() == "true")
                {
                    phOverwrite.Visible = true;
                    lblDestinationOverwrite.Text = xcAdminResources.yes;
                    if (prms.hdBackup.ToLower() == "true")
                    {
                        lblBackupDestinationSite.Text = xcAdminResources.yes;
                        lblDestinationBackupLoc.Text = Microsoft.Security.Application.Encoder.HtmlEncode(prms.hdBackupLocation);
                    }
                    else
                    {
                        lblBackupDestinationSite.Text = xcAdminResources.no;
                        lblDestinationBackupLoc.Text = Microsoft.Security.Application.Encoder.HtmlEncode(prms.hdBackupLocation);
                    }

                }
                else
                {
                    phOverwrite.Visible = false;
                }
                if (prms.hdSecurity.ToLower() == "true")
                {
                    lblDestinationSecurity.Text = xcAdminResources.Included;
                }
                else
                {
                    lblDestinationSecurity.Text = xcAdminResources.NotIncluded;
                }
                // Navigation settings apply when a new site or web is created under a parent. For
                // example, a "SITE" destination with overwrite "true" is shown here and then
                // hidden just below, and a "WAP" destination never shows them.
                if (prms.hdType == "WEB" || prms.hdType == "SITE")
                {
                    phNavigationSettings.Visible = true;

                    lblQuickLunch.Text = prms.hdShowQuickLunch.ToLower() == "true" ? xcAdminResources.yes : xcAdminResources.no;
                    lblDisplayTopLinkBar.Text = prms.hdDisplayTopLinkBar.ToLower() == "true" ? xcAdminResources.yes : xcAdminResources.no;
                    lblUseTopLinkBar.Text = prms.hdUseParentTopLinkBar.ToLower() == "true" ? xcAdminResources.yes : xcAdminResources.no;
                }
                else
                {
                    phNavigationSettings.Visible = false;
                }
                if (prms.hdType == "SITE")
                {
                    if (prms.hdOverwrite.ToLower() == "true")
                    {
                        phNavigationSettings.Visible = false;
                    }
                }
                if (prms.hdBackup.ToLower() == "true")
                {
                    lblBackupDestinationSite.Text = xcAdminResources.yes;
                    lblDestinationBackupLoc.Text = prms.hdBackupLocation;
                }
                else
                {
                    lblBackupDestinationSite.Text = xcAdminResources.no;
                    lblDestinationBackupLoc.Text = prms.hdBackupLocation;
                }
                if (prms.hdType == "WAP")
                {
                    phNavigationSettings.Visible = false;
                }
                if (prms.hdSiteTemplate == "true")
                {
                    lblDestinationTemplate.Text = xcAdminResources.yes;
                }
                else
                {
                    lblDestinationTemplate.Text = xcAdminResources.no;
                }
                string destUser = prms.hdDestinationUserName;
                // When the SharePoint account differs from the directory account, the SharePoint
                // account is the one shown.
                if ((prms.hdType == "WAP" || prms.hdType == "SITE" || prms.hdType == "WEB") && (prms.hdSPDestinationUser != prms.hdDestinationUserName))
                {
                    destUser = prms.hdSPDestinationUser;
                }
                lblDestinationUser.Text = Microsoft.Security.Application.Encoder.HtmlEncode(destUser);
                // The content database row appears only for content database moves, which are the
                // only ones that set hdContentDB.
                if (!string.IsNullOrEmpty(prms.hdContentDB))
                {
                    phContentDB.Visible = true;
                    lblContentDB.Text = Microsoft.Security.Application.Encoder.HtmlEncode(prms.hdContentDB);
                }
                else
                {
                    phContentDB.Visible = false;
                    lblContentDB.Text = string.Empty;
                }
            }
            else
            {
                phBrowseSettings.Visible = false;
            }
        }

        /// <summary>
        /// Handles the Ajax callback sent when the action finishes. The argument is comma-separated
        /// and must have at least two parts. When the second part is "Yes", a warning is added to
        /// the status. The buttons are then hidden, and after a 500 ms pause the run results are
        /// shown.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {
                flagInitialLoad = true;
                String[] arg = e.Argument.Split(',');

                ActionDataHolder data = new ActionDataHolder();

                if (arg[1] == "Yes")
                {
                    data.addWarning("Warning");
                }
                myMaster.SetStatus(MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN);
                btnRun.Visible = false; btnCancel.Visible = false;
                System.Threading.Thread.Sleep(500);
                myMaster.showRunResults();
            }
        }

        /// <summary>
        /// Saves the user's temporary location, and in move mode the delayed-delete backup
        /// location, as Location elements with a Path attribute. Page_Load reads them back under
        /// the same keys on the next visit.
        /// </summary>
        protected void InsertPersonalInfo()
        {
            // save the Copy Location
            if (phBackup.Visible)
            {
                XmlDocument copySettings = new XmlDocument();
                XmlElement copy = copySettings.CreateElement("Location");
                XmlAttribute attCopySettings;
                attCopySettings = copySettings.CreateAttribute("Path");
                attCopySettings.Value = ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text.Trim();
                copy.SetAttributeNode(attCopySettings);
                copySettings.AppendChild(copy);
                CommonProcessing.CommonC.SetPersonalInfo(copySettings, SPAccessC.GetUserName(), "", null, "DELETESITELOCATION");
            }
            // save the Temporary Location
            XmlDocument tempLocation = new XmlDocument();
            XmlElement locationElement;
            locationElement = tempLocation.CreateElement("Location");
            XmlAttribute att;

            att = tempLocation.CreateAttribute("Path");
            att.Value = txtPath.Text.Trim();
            locationElement.SetAttributeNode(att);

            tempLocation.AppendChild(locationElement);
            CommonProcessing.CommonC.SetPersonalInfo(tempLocation, SPAccessC.GetUserName(), "", null, "TEMPORARYLOCATION");

        }


        /// <summary>
        /// Switches the master page to the report viewer and sets the form back to its defaults,
        /// with the scope on All and no destination label.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            string reportUrl = CoreCommon.FSLayoutsBelvovan() + "xcReportVwr.aspx";
            myMaster.ToggleReport(reportUrl, true);
            // clear variables
            lblDestinationURL.Text = "";
            InitialUI();
            rbAll.Checked = true;
            rbContent.Checked = false;
            rbNone.Checked = false;

        }

        /// <summary>
        /// The master's reset button is used for two things. If its text is not the Create XML
        /// caption, the click opens the schedule review. Otherwise it builds and validates the
        /// parameters and writes them to an XML file in the temporary location for editing.
        /// </summary>
        protected void brnCreateXML_Click(object sender, EventArgs e)
        {
            if (((xcButton)sender).Text != xcAdminResources.CreateXML)
            {
                xcAdmin.Logic.xcSchedule.ReviewSchedule();
                return;
            }
            try
            {
                List<SiteActions.MovingSiteParameters> prms = ValidateAndInitializeParameters();

                // The name is "MultipleCopy_", then the action, then
                // month_day_year_hour_minute_second, with the hour on a 12-hour clock.
                string xmlFileName = Path.Combine(txtPath.Text, "MultipleCopy_" + prms[0].Action + "_" + string.Format("{0:M_d_yyyy_hh_mm_ss}", DateTime.Now) + ".xml");
                // Impersonate(IntPtr.Zero) returns the thread to the process account, so the file
                // is written and read back as the application pool identity. Undo restores the
                // previous identity afterwards.
                WindowsImpersonationContext oRestoreImpersonation = WindowsIdentity.Impersonate(IntPtr.Zero); ;
                prms[0].Serialize<List<SiteActions.MovingSiteParameters>>(prms, xmlFileName);

                var doc = XDocument.Load(xmlFileName); // needed beacuse data has to be in UI operation.

                // These elements are dropped from the exported file because the code fills them in
                // when the job runs.
                string[] array = { "sWarnings",
                                    "blnPropagate2Lists" ,"blnPropagate2Items" , "SelectedFolderID", "BackupDays" , "BackupBeforeDelete",
                                    "SourceListHasUniquePermission","IsRetainObjectIdsAvaliable","RetainObjectIds","CopyListItemDestListId","CopyListItemDestFolderId",
                                    "DestinationSiteGuidListItems","SourceSiteGuidListItems","IsVersioningAvaliableAtSrc","IsVersioningAvaliableAtDest","DoExport",
                                    "DestinationRelativeURL"}; // this details will be set by code there is no need for them to exist in xml
                foreach (string str in array)
                {
                    doc.Descendants(str).Select(c => c).Remove();
                }

                AddComment(doc);
                doc.Save(xmlFileName);
                if (oRestoreImpersonation != null)
                    oRestoreImpersonation.Undo();

                // Backslashes are doubled so the path keeps its separators when the message is
                // placed inside a script string.
                ShowMessageToUser(xmlFileName.Replace("\\", "\\\\"), btnCreateXML, myMaster.updButtons, btnCreateXML);
            }
            catch (Exception exc)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, exc.ToString(), CPCopyMove.SiteActionsSwitch, 1125);
                ShowMessageToUser(exc.Message, btnCreateXML, myMaster.updButtons, btnCreateXML);
            }

        }
        #region AddComment

        /// <summary>
        /// Adds a hint next to each exported element, saying whether it may be edited and which
        /// values are allowed. The element names must match the serialized names exactly, including
        /// their spelling.
        /// </summary>
        private void AddComment(XDocument doc)
        {
            string notEditable = xcAdminResources.NotEditable;
            string trueOrFalse = xcAdminResources.trueorfalse;

            var param = new SiteActions.MovingSiteParameters();

            SiteActions.AddComment(doc.Descendants("Action").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("DestionationSiteFullURL").Select(c => c), "Relative Url is editable");
            SiteActions.AddComment(doc.Descendants("DestinationOverwrite").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("IncludeSecurity").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("FileLocation").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("Compress").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("ExportVersion").Select(c => c), "None or All");
            SiteActions.AddComment(doc.Descendants("IncludeDescendants").Select(c => c), "All,Content and None");
            SiteActions.AddComment(doc.Descendants("ExcludeDependencies").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("UseBlankSiteTemplate").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("DestinationBackup").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("DestinationContentDBName").Select(c => c), "Content Database name");
            SiteActions.AddComment(doc.Descendants("SourceObjectType").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceSiteLCID").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceTitle").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceObjectGuid").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceSiteURL").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("InsertTaskInfo").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("IsDestinationFarmSame").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("TaskID").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceWebTemplate").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("UseSourceSiteTemplate").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("DestionationObjectType").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("DestionationObjectGuid").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("DestionationSiteURL").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("DestinationSiteTitle").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("UseTopLinkBarFromParent").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("DisplayThisSiteInParentTopLinkBar").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("DisplayThisSiteInQuickLunchAtParent").Select(c => c), trueOrFalse);
            SiteActions.AddComment(doc.Descendants("SPDestinationUserName").Select(c => c), "SP User Account for destination");
            SiteActions.AddComment(doc.Descendants("ADDestinationUserName").Select(c => c), "AD User Account for destination");
            SiteActions.AddComment(doc.Descendants("SPUserName").Select(c => c), "SP User Account Name");
            SiteActions.AddComment(doc.Descendants("SiteOwnerLogin").Select(c => c), "Destination site owner");
            SiteActions.AddComment(doc.Descendants("SiteOwnerName").Select(c => c), "Destination site owner name");
            SiteActions.AddComment(doc.Descendants("SiteOwnerEmail").Select(c => c), "Destination site owner email");
            SiteActions.AddComment(doc.Descendants("DestionationFarmBelvovanURL").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("IsDestinationRootWeb").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("IsSourceRootWeb").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceFarmBelvovanURL").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("SourceSiteListNames").Select(c => c), notEditable);
            SiteActions.AddComment(doc.Descendants("ImportVersion").Select(c => c), notEditable);

        }
        #endregion

        /// <summary>
        /// Checks that a destination was chosen, validates the inputs, saves the user's paths, gets
        /// a new task ID, and builds one MovingSiteParameters per destination in lstReturnedParams.
        /// Because GetNewTaskID runs before the loop, all entries share one TaskID.
        /// </summary>
        private List<SiteActions.MovingSiteParameters> ValidateAndInitializeParameters()
        {
            if (lbDestinationUrls.Visible == false && string.IsNullOrEmpty(lblDestinationURL.Text))
            {
                throw new Exception(xcAdminResources.YouMustSelectADestination);
            }
            ValidateInputs();
            InsertPersonalInfo();
            List<SiteActions.MovingSiteParameters> prms = new List<SiteActions.MovingSiteParameters>();
            myMaster.GetNewTaskID();
            foreach (ReturnedParameters prm in lstReturnedParams)
            {
                SiteActions.MovingSiteParameters param = IntializeParameters(prm);
                // When the credential control holds valid input, the domain, login and password
                // are joined with backslashes, encrypted, and stored on each entry.
                if (userCredUC.Validate())
                {
                    param.UseCustomCredential = true;
                    string enc = string.Empty;
                    ActDirGroupUserSupport.Encrypt(userCredUC.Doamin + "\\" + userCredUC.UserLogin + "\\" + userCredUC.UserPassword, ref enc);
                    param.CustomCredential = enc;
                }
                else
                {
                    param.UseCustomCredential = false;
                }
                prms.Add(param);
            }
            return prms;
        }

        /// <summary>
        /// Builds the parameters and hands them to the verify page through the cache. Nothing runs
        /// here. GenericallyValidated must pass first.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // validate
            if (!myMaster.GenericallyValidated) { return; }
            bool errorExist = false;
            if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
            {
                try
                {
                    List<SiteActions.MovingSiteParameters> param = new List<SiteActions.MovingSiteParameters>();
                    param = ValidateAndInitializeParameters();
                    if (param.Count > 0)
                    {
                        // record the DATA
                        string cacheKey = "ActionDataCopyMoveSite_" + myMaster.TaskID;
                        string cacheKeySelection = "S" + cacheKey;
                        string serializedData = xcSchedule.SerializeSelection(myMaster.getSelection());
                        xcCache.StoreCacheObject(param, cacheKey, CoreCommon.GetUIChacheExpiration());
                        xcCache.StoreCacheObject(serializedData, cacheKeySelection, CoreCommon.GetUIChacheExpiration());
                        ScriptManager.RegisterStartupScript(Page.Master.FindControl("updButtonsMaster"), typeof(string), "alertScript", "Verify('xcSitePropertiesVerify.aspx?TaskID=" + cacheKey + "');", true);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1126);
                    errorExist = true;
                    ShowMessageToUser(ex.Message, btnRun, myMaster.updButtons, btnRun);
                }
            }
            else
            {
                try
                {
                    InsertPersonalInfo();
                    ReturnedParameters rtnPrms = InitializeParametersForContentDBAction();
                    SiteActions.MovingSiteParameters param = IntializeParameters(rtnPrms);
                    if (param.UseBackupRestore)
                    {
                        ValidateInputs();
                    }
                    List<SiteActions.MovingSiteParameters> prms = new List<SiteActions.MovingSiteParameters>();
                    prms.Add(param);

                    try
                    {
                        if (param != null)
                        {
                            xcCache.StoreCacheObject(prms, "ActionDataCopyMoveSite_" + myMaster.TaskID, CoreCommon.GetUIChacheExpiration());
                            ScriptManager.RegisterStartupScript(Page.Master.FindControl("updButtonsMaster"), typeof(string), "alertScript", "Verify('xcSitePropertiesVerify.aspx?TaskID=" + "ActionDataCopyMoveSite_" + myMaster.TaskID + "');", true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1127);
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1128);
                    ShowMessageToUser(ex.Message, btnRun, myMaster.updButtons, btnRun);
                }
            }
            // errorExist is set only in the copy/move branch, so a failure in the content database
            // branch still leaves flagInitialLoad true.
            if (!errorExist) { flagInitialLoad = true; }

        }

        /// <summary>
        /// Clears the cached tree entries listed in "CacheDataKeys", which holds
        /// semicolon-separated keys, and then runs discovery again to rebuild the tree from its
        /// root.
        /// </summary>
        protected void RefreshMenu()
        {
            // remove cached nodes
            object cacheKeys = xcCache.getStoredCacheObject("CacheDataKeys");
            if (cacheKeys != null)
            {
                string[] keys = ((string)cacheKeys).Split(';');
                foreach (string key in keys)
                {
                    Context.Cache.Remove(key);
                }
            }

            // Load the root node
            TreeNavigation nav = new TreeNavigation(this);
            Actions act = new Actions(this, nav);
            act.Discovery(false, null);

        }

        /// <summary>
        /// Reverses IntializeParameters for a stored job. Each MovingSiteParameters becomes a
        /// ReturnedParameters for lstReturnedParams, and the form controls are set from the stored
        /// values. Controls shared by all entries end up showing the last entry's values.
        /// </summary>
        private void RestoreUI(List<SiteActions.MovingSiteParameters> prms)
        {
            lbDestinationUrls.Items.Clear();
            CPCopyMove.ScheduleRestoreUIDestinationFarmDropDown(ddFarmsDes, prms[0], txtDESTURL);

            lstReturnedParams = new List<ReturnedParameters>();
            ReturnedParameters initialParams = null;
            foreach (SiteActions.MovingSiteParameters param in prms)
            {
                ReturnedParameters rtnP = new ReturnedParameters();
                // A different farm gets a random GUID instead of the real remote farm ID. That
                // still never equals the local farm ID, so IntializeParameters and ValidateInputs
                // treat the destination as cross-farm again.
                if (param.IsDestinationFarmSame)
                {
                    rtnP.hddesFarmID = SPContext.Current.Site.WebApplication.Farm.Id.ToString();
                }
                else
                {
                    rtnP.hddesFarmID = Guid.NewGuid().ToString();
                }
                rtnP.hdDestinationUserName = param.ADDestinationUserName;
                rbAll.Checked = false;
                rbContent.Checked = false;
                rbNone.Checked = false;
                switch (param.IncludeDescendants)
                {
                    case SPIncludeDescendants.All:
                        rbAll.Checked = true;
                        break;
                    case SPIncludeDescendants.Content:
                        rbContent.Checked = true;
                        break;
                    case SPIncludeDescendants.None:
                        rbNone.Checked = true;
                        break;
                }
                chkCompress.Checked = param.Compress;
                chkExcludeDepend.Checked = param.ExcludeDependencies;
                // Version index mapping is 0 All, 1 CurrentVersion, 2 LastMajor and 3
                // LastMajorAndMinor. Any other value falls back to index 0.
                switch (param.ExportVersion)
                {
                    case SPIncludeVersions.All:
                        ddlVersions.SelectedIndex = 0;
                        break;
                    case SPIncludeVersions.CurrentVersion:
                        ddlVersions.SelectedIndex = 1;
                        break;
                    case SPIncludeVersions.LastMajor:
                        ddlVersions.SelectedIndex = 2;
                        break;
                    case SPIncludeVersions.LastMajorAndMinor:
                        ddlVersions.SelectedIndex = 3;
                        break;
                    default:
                        ddlVersions.SelectedIndex = 0;
                        break;
                }
                rtnP.hdType = param.DestionationObjectType;
                if (param.DestinationOverwrite == true)
                {
                    rtnP.hdOverwrite = "true";
                }
                else
                {
                    rtnP.hdOverwrite = "false";
                }
                txtPath.Text = param.FileLocation;
                if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
                {
                    ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text = param.FileLocation;
                }
                if (param.IncludeSecurity == SPIncludeSecurity.All)
                {
                    rtnP.hdSecurity = "true";
                }
                else
                {
                    rtnP.hdSecurity = "false";
                }
                if (param.DestinationBackup == true)
                {
                    rtnP.hdBackup = "true";
                }
                else
                {
                    rtnP.hdBackup = "false";
                }
                if (param.DestinationBackupFileLocation != null)
                {
                    rtnP.hdBackupLocation = param.DestinationBackupFileLocation;
                }
                if (param.DisplayThisSiteInQuickLunchAtParent)
                {
                    rtnP.hdShowQuickLunch = "true";
                }
                else
                {
                    rtnP.hdShowQuickLunch = "false";
                }
                if (param.DisplayThisSiteInParentTopLinkBar)
                {
                    rtnP.hdDisplayTopLinkBar = "true";
                }
                else
                {
                    rtnP.hdDisplayTopLinkBar = "false";
                }
                if (param.UseTopLinkBarFromParent)
                {
                    rtnP.hdUseParentTopLinkBar = "true";
                }
                else
                {
                    rtnP.hdUseParentTopLinkBar = "false";
                }
                rtnP.hdGuid = param.DestionationObjectGuid.ToString();
                rtnP.hdDesTitle = param.DestinationSiteTitle;
                // With several destinations, each URL is added to the list box in the same order
                // as lstReturnedParams. A single destination goes into the label, HTML-encoded.
                if (prms.Count > 1)
                {
                    lblDestinationURL.Visible = false;
                    phDestinationUrls.Visible = true;
                    RadListBoxItem item = new RadListBoxItem(param.DestionationSiteFullURL);
                    lbDestinationUrls.Items.Add(item);
                }
                else
                {
                    lblDestinationURL.Text = Microsoft.Security.Application.Encoder.HtmlEncode(param.DestionationSiteFullURL);
                }
                rtnP.hdDestinationUrl = param.DestionationSiteFullURL;
                rtnP.hdDestinationSiteURL = param.DestionationSiteURL;
                if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveSite)
                {
                    phBackup.Visible = true; myMaster.SetTitle(xcAdminResources.MoveSite);
                }
                else if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.CopySite)
                {
                    phBackup.Visible = false; myMaster.SetTitle(xcAdminResources.CopySite);
                }
                else if (param.Action == SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB)
                {
                    phBackup.Visible = true; myMaster.SetTitle(xcAdminResources.MoveSiteColl2AnotherContentDB);
                }
                DelayedDeleteUC.Backup = param.BackupBeforeDelete;
                DelayedDeleteUC.BackupLocation = param.BackupFileLocation;
                DelayedDeleteUC.Days = param.BackupDays;

                rtnP.hdSPDestinationUser = param.SPDestinationUserName;
                hdDestinationBelvovanURL.Value = param.DestionationFarmBelvovanURL;
                // The stored TaskID is put back, so IntializeParameters reuses it when this job is
                // saved again.
                myMaster.TaskID = param.TaskID.ToString();
                // hdSiteTemplate is the inverse of UseBlankSiteTemplate, matching the conversion
                // in IntializeParameters.
                if (param.UseBlankSiteTemplate == false)
                {
                    rtnP.hdSiteTemplate = "true";
                }
                else
                {
                    rtnP.hdSiteTemplate = "false";
                }
                rtnP.hdContentDB = param.DestinationContentDBName;
                rtnP.hdDestinationUrl = param.DestionationSiteFullURL;

                if (initialParams == null) { initialParams = rtnP; }
                lstReturnedParams.Add(rtnP);
            }
            // The first entry is shown. When prms is empty, initialParams stays null and the
            // settings panel is hidden.
            UpdateUI(initialParams);
        }

        /// <summary>
        /// Returns a new MovingSiteParameters with none of its fields set.
        /// </summary>
        public SiteActions.MovingSiteParameters IntializeParameters()
        {
            SiteActions.MovingSiteParameters param = new SiteActions.MovingSiteParameters();
            string cUser = SPAccessC.GetUserName();
            string cUserEmail = SPAccessC.GetCPConfigurationRootSite().CurrentUser.Email;
            return param;
        }
        /// <summary>
        /// Turns one destination's ReturnedParameters plus the current form state into a
        /// MovingSiteParameters, under elevated privileges. The source details come from the
        /// selected node, and the destination details from rtnP. Any exception is shown to the user
        /// and then thrown again to the caller.
        /// </summary>
        public SiteActions.MovingSiteParameters IntializeParameters(ReturnedParameters rtnP)
        {
            SiteActions.MovingSiteParameters param = new SiteActions.MovingSiteParameters();
            string cUser = SPAccessC.GetUserName();
            string cUserEmail = SPAccessC.GetCPConfigurationRootSite().CurrentUser.Email;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // The farm ID text is compared exactly. RestoreUI's random GUID for other
                    // farms therefore always gives false.
                    if (SPContext.Current.Site.WebApplication.Farm.Id.ToString() == rtnP.hddesFarmID)
                    {
                        param.IsDestinationFarmSame = true;
                    }
                    else
                    {
                        param.IsDestinationFarmSame = false;
                    }
                    if (!String.IsNullOrEmpty(rtnP.hdDestinationUserName))
                    {
                        param.ADDestinationUserName = rtnP.hdDestinationUserName;
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdContentDB))
                    {
                        param.DestinationContentDBName = rtnP.hdContentDB;
                    }
                    else
                    {
                        param.DestinationContentDBName = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdBackupLocation))
                    {
                        param.DestinationBackupFileLocation = rtnP.hdBackupLocation;
                    }
                    param.ImportVersion = Microsoft.SharePoint.Deployment.SPUpdateVersions.Overwrite;
                    param.Compress = chkCompress.Checked;
                    param.ExcludeDependencies = chkExcludeDepend.Checked;
                    // Uses the dropdown value, not its index: "0" to "3" map to All,
                    // CurrentVersion, LastMajor and LastMajorAndMinor, and anything else falls
                    // back to All.
                    switch (ddlVersions.SelectedValue)
                    {
                        case "0":
                            param.ExportVersion = Microsoft.SharePoint.Deployment.SPIncludeVersions.All;
                            break;
                        case "1":
                            param.ExportVersion = Microsoft.SharePoint.Deployment.SPIncludeVersions.CurrentVersion;
                            break;
                        case "2":
                            param.ExportVersion = Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajor;
                            break;
                        case "3":
                            param.ExportVersion = Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajorAndMinor;
                            break;
                        default:
                            param.ExportVersion = Microsoft.SharePoint.Deployment.SPIncludeVersions.All;
                            break;
                    }
                    param.SPUserName = SPAccessC.GetCPConfigurationRootSite().CurrentUser.LoginName;
                    // The scope buttons are checked in the order None, Content, All. If none is
                    // checked, IncludeDescendants keeps its default value.
                    if (rbNone.Checked)
                    {
                        param.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.None;
                    }
                    else if (rbContent.Checked)
                    {
                        param.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.Content;
                    }
                    else if (rbAll.Checked)
                    {
                        param.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.All;
                    }
                    List<PTTreeNode> myNodes = myMaster.getSelection();
                    string selType = myNodes[0].type;
                    SPWeb web = null;
                    param.SourceCompatabilityLevel = SPACompatible.VersionNumber();
                    if (myNodes[0].type == "SITE")
                    {
                        param.SourceObjectType = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.Site;
                        using (SPSite site = new SPSite(myNodes[0].guid, SPAccessC.GetWorkingZone()))
                        {
                            param.SiteOwnerLogin = cUser;
                            param.SiteOwnerName = cUser;
                            param.SiteOwnerEmail = cUserEmail;
                            param.SourceServerRelativeUrl = site.ServerRelativeUrl;
                            param.SourceSiteURL = site.Url;
                            param.SourceSiteLCID = site.RootWeb.Language;
                            LCID = param.SourceSiteLCID.ToString();
                            param.SourceCompatabilityLevel = site.CompatibilityLevel;
                            param.SourceWebTemplate = site.RootWeb.WebTemplate;
                            // The template is stored as "TEMPLATE#CONFIGURATION", for example
                            // "STS#0", replacing the plain template name set on the line above.
                            param.SourceWebTemplate = site.RootWeb.WebTemplate + "#" + site.RootWeb.Configuration.ToString(CultureInfo.InvariantCulture);
                            SiteActions.ValidateUser(site, param.SiteOwnerLogin);
                            // Site collection administrators are recorded only when the
                            // destination is a web application or an existing site that will be
                            // overwritten.
                            if (rtnP.hdType == "WAP" || (rtnP.hdType == "SITE" && rtnP.hdOverwrite.ToLower() == "true"))
                            {
                                param.SourceSiteCollectionAdmins = SiteActions.GetSiteCollectionAdmins(site.RootWeb).ToArray();
                            }
                            var sitelists = SiteActions.GetSiteLists(site.RootWeb);
                            for (int i = 0; i < sitelists.Length; i++)
                            {
                                // List names, title and URLs are HTML-encoded before they are
                                // stored in the parameters.
                                sitelists[i] = HttpUtility.HtmlEncode(sitelists[i]);
                            }
                            param.SourceSiteListNames = sitelists;
                            param.SourceTitle = HttpUtility.HtmlEncode(site.RootWeb.Title);
                            param.SourceSiteURL = HttpUtility.HtmlEncode(param.SourceSiteURL);
                            param.SourceServerRelativeUrl = HttpUtility.HtmlEncode(param.SourceServerRelativeUrl);
                            web = site.RootWeb;
                        }
                    }
                    else if (myNodes[0].type == "WEB")
                    {
                        param.SourceObjectType = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.Web;
                        // For a WEB source, the site collection comes from SITEGUID and the web
                        // from the node's own GUID.
                        using (SPSite site = new SPSite(myNodes[0].SITEGUID, SPAccessC.GetWorkingZone()))
                        {
                            param.SiteOwnerLogin = cUser;
                            param.SiteOwnerName = cUser;
                            param.SiteOwnerEmail = cUserEmail;
                            param.SourceCompatabilityLevel = site.CompatibilityLevel;
                            SiteActions.ValidateUser(site, param.SiteOwnerLogin);
                            using (SPWeb myWeb = site.OpenWeb(myNodes[0].guid))
                            {
                                param.SourceSiteLCID = myWeb.Language;
                                LCID = param.SourceSiteLCID.ToString();
                                param.SourceSiteURL = myWeb.Url;
                                param.SourceServerRelativeUrl = myWeb.ServerRelativeUrl;
                                param.SourceWebTemplate = myWeb.WebTemplate + "#" + myWeb.Configuration.ToString(CultureInfo.InvariantCulture);
                                web = myWeb;
                                // get the site lists
                                var sitelists = SiteActions.GetSiteLists(myWeb);
                                for (int i = 0; i < sitelists.Length; i++)
                                {
                                    sitelists[i] = HttpUtility.HtmlEncode(sitelists[i]);
                                }
                                param.SourceSiteListNames = sitelists;
                                param.SourceTitle = HttpUtility.HtmlEncode(myWeb.Title);
                                param.SourceSiteURL = HttpUtility.HtmlEncode(param.SourceSiteURL);
                                param.SourceServerRelativeUrl = HttpUtility.HtmlEncode(param.SourceServerRelativeUrl);
                            }
                        }
                    }
                    param.SourceObjectGuid = myNodes[0].guid;
                    string path = txtPath.Text;
                    // Content database moves take their file location from the backup location box
                    // instead of the temporary location.
                    if (ActionType == xcAdminResources.MoveSitetoNewContentDatabase)
                    {
                        path = ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text;
                    }
                    param.FileLocation = path;
                    // Each string flag is applied only when it is present, so an empty field
                    // leaves the MovingSiteParameters default in place.
                    if (!string.IsNullOrEmpty(rtnP.hdSecurity))
                    {
                        if (rtnP.hdSecurity.ToLower() == "true")
                        {
                            param.IncludeSecurity = Microsoft.SharePoint.Deployment.SPIncludeSecurity.All;
                        }
                        else
                        {
                            param.IncludeSecurity = Microsoft.SharePoint.Deployment.SPIncludeSecurity.None;
                        }
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdOverwrite))
                    {
                        if (rtnP.hdOverwrite.ToLower() == "true")
                        {
                            param.DestinationOverwrite = true;
                        }
                        else
                        {
                            param.DestinationOverwrite = false;
                        }
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdBackup))
                    {
                        if (rtnP.hdBackup.ToLower() == "true")
                        {
                            param.DestinationBackup = true;
                        }
                        else
                        {
                            param.DestinationBackup = false;
                        }
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdBackupLocation))
                    {
                        param.DestinationBackupFileLocation = rtnP.hdBackupLocation;
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdShowQuickLunch))
                    {
                        if (rtnP.hdShowQuickLunch.ToLower() == "true")
                        {
                            param.DisplayThisSiteInQuickLunchAtParent = true;
                        }
                        else
                        {
                            param.DisplayThisSiteInQuickLunchAtParent = false;
                        }
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdDisplayTopLinkBar))
                    {
                        if (rtnP.hdDisplayTopLinkBar.ToLower() == "true")
                        {
                            param.DisplayThisSiteInParentTopLinkBar = true;
                        }
                        else
                        {
                            param.DisplayThisSiteInParentTopLinkBar = false;
                        }
                    }
                    if (!string.IsNullOrEmpty(rtnP.hdUseParentTopLinkBar))
                    {
                        if (rtnP.hdUseParentTopLinkBar.ToLower() == "true")
                        {
                            param.UseTopLinkBarFromParent = true;
                        }
                        else
                        {
                            param.UseTopLinkBarFromParent = false;
                        }
                    }
                    param.DestionationObjectType = rtnP.hdType;
                    param.DestionationObjectGuid = new Guid(rtnP.hdGuid);
                    if (!string.IsNullOrEmpty(rtnP.hdDesTitle))
                    {
                        param.DestinationSiteTitle = rtnP.hdDesTitle;
                    }
                    // The relative URL is the part after the last '/'. For example,
                    // ".../sites/team/sub" gives "sub", and a URL ending in '/' gives "".
                    string[] splittedURL = rtnP.hdDestinationUrl.Split('/');
                    int count = splittedURL.Count<string>() - 1; // so we can get the last element which is relative Url
                    param.DestinationRelativeURL = splittedURL[count];
                    param.DestionationSiteURL = rtnP.hdDestinationSiteURL; // does not contains relative url
                    param.DestionationSiteFullURL = rtnP.hdDestinationUrl;
                    // Set the workflow association migration details.
                    if (IncludeWorkflowsCheckBox.Checked)
                    {
                        bool isSrcClaimsEnabled = false;
                        bool isDestClaimsEnabled = false;
                        // Claims are checked only on versions older than SPV15. A destination on
                        // another farm is asked through its action service, using the custom
                        // credentials if valid and the default credentials otherwise, with a
                        // 360000 ms timeout.
                        if (VersionCompatible.VersionNumber < SPVersion.SPV15)
                        {
                            isSrcClaimsEnabled = VersionCompatible.IsClaimsEnabled(param.SourceSiteURL);
                            if (param.IsDestinationFarmSame)
                            {
                                isDestClaimsEnabled = VersionCompatible.IsClaimsEnabled(param.DestionationSiteFullURL);
                            }
                            else
                            {
                                xcAdminService.xcActionSvc fCall = new xcAdminService.xcActionSvc();
                                xcAdminService.xcSoapHeader xchdr = new xcAdminService.xcSoapHeader();
                                xchdr.xcHdrKy = xcActionStd.rAction();
                                fCall.xcSoapHeaderValue = xchdr;
                                fCall.Url = hdDestinationBelvovanURL.Value + "xcActionSvc.asmx";
                                if (userCredUC.Validate())
                                {
                                    fCall.Credentials = new System.Net.NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                                }
                                else
                                {
                                    fCall.Credentials = System.Net.CredentialCache.DefaultCredentials;
                                }
                                fCall.Timeout = 360000;
                                isDestClaimsEnabled = fCall.IsClaimsEnabled(param.DestionationSiteFullURL);
                            }
                        }
                        // A claims source going to a non-claims destination records the conflict
                        // message and carries no workflow data.
                        if (isSrcClaimsEnabled && !isDestClaimsEnabled)
                        {
                            param.ClaimsConflict = xcAdminResources.WorkflowsClaimsConflictMessage;
                        }
                        else
                        {
                            List<WorkflowAssociationMigrationData> ootbWorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
                            List<WorkflowAssociationMigrationData> designerWorkflowAssociationData = new List<WorkflowAssociationMigrationData>();
                            List<string> officalFileNames = new List<string>();
                            List<WebsiteWorkflowAssociationMigrationData> websiteWorkflowAssociationData = new List<WebsiteWorkflowAssociationMigrationData>();
                            // SharePoint 2007 only supports webwide workflows- lists and subsites workflows are not associated.
                            if (VersionCompatible.VersionNumber > SPVersion.SPV12)
                            {
                                param.IncludeWebWorkflowAssociations = (rbAll.Checked || rbContent.Checked || rbNone.Checked);
                            }
                            param.IncludeListWorkflowAssociations = (rbAll.Checked || rbContent.Checked);
                            param.IncludeSubsitesWorkflowAssociations = rbAll.Checked;
                            // web is set only when the source was a SITE or a WEB. Otherwise no
                            // site or web is opened and null is passed to the loader. The using
                            // blocks dispose of both objects afterwards.
                            using (SPSite wfSite = web != null ? new SPSite(myNodes[0].type == "WEB" ? myNodes[0].SITEGUID : myNodes[0].guid, SPAccessC.GetWorkingZone()) : null)
                            using (SPWeb wfWeb = wfSite != null ? (myNodes[0].type == "WEB" ? wfSite.OpenWeb(myNodes[0].guid) : wfSite.OpenWeb()) : null)
                            {
                                VersionCompatible.LoadWebWorkflowAssociationDetails(wfWeb,
                                                                                    param.IncludeListWorkflowAssociations,
                                                                                    param.IncludeSubsitesWorkflowAssociations,
                                                                                    out ootbWorkflowAssociationData,
                                                                                    out designerWorkflowAssociationData,
                                                                                    out officalFileNames,
                                                                                    out websiteWorkflowAssociationData);
                            }
                            param.OOTB_WorkflowAssociationData = ootbWorkflowAssociationData;
                            param.Designer_WorkflowAssociationData = designerWorkflowAssociationData;
                            param.WebsiteMigrationData = websiteWorkflowAssociationData;
                            param.ReusableWorkflowNames = officalFileNames;
                        }
                    }
                    // Move mode, shown by the visible backup section, turns the action into
                    // MoveSite with the delayed-delete settings. A backup that is checked with no
                    // location highlights the box in red and throws.
                    if (phBackup.Visible && ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
                    {
                        param.BackupBeforeDelete = DelayedDeleteUC.Backup;
                        param.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveSite;
                        if (String.IsNullOrEmpty(DelayedDeleteUC.BackupLocation) && DelayedDeleteUC.Backup)
                        {
                            DelayedDeleteUC.BackupLocationControl.BorderColor = System.Drawing.Color.Red;
                            throw new Exception(xcAdminResources.BackupLocationIsRequired);
                        }
                        param.BackupFileLocation = DelayedDeleteUC.BackupLocation;
                        param.BackupDays = DelayedDeleteUC.Days;
                    }
                    else
                    {
                        param.Action = SiteActions.MovingSiteParameters.ActionTypes.CopySite;
                    }
                    // Content database mode overrides the action set above and adds the source
                    // database, the backup location and the move method.
                    if (ActionType == xcAdminResources.MoveSitetoNewContentDatabase)
                    {
                        param.Action = SiteActions.MovingSiteParameters.ActionTypes.MoveToAnotherContentDB;
                        param.SourceContentDBName = GetCurrentContentDB();
                        param.BackupFileLocation = DelayedDeleteUC.BackupLocation;
                        param.UseBackupRestore = chkMoveMethod.Checked;
                    }
                    param.SPDestinationUserName = rtnP.hdSPDestinationUser;
                    param.SourceFarmBelvovanURL = SPContext.Current.Web.Url + CoreCommon.FSLayoutsBelvovan();
                    param.DestionationFarmBelvovanURL = hdDestinationBelvovanURL.Value;
                    // myMaster.TaskID must hold a GUID string here. Otherwise new Guid() throws
                    // and the exception reaches the outer catch.
                    param.TaskID = new Guid(myMaster.TaskID);
                    if (rtnP.hdSiteTemplate == "true")
                    {
                        param.UseBlankSiteTemplate = false;
                    }
                    else
                    {
                        param.UseBlankSiteTemplate = true;
                    }
                });
            }
            catch (Exception ex)
            {
                ShowMessageToUser(ex.Message, btnRun, myMaster.updButtons, btnRun);
                throw;
            }
            return param;
        }

        /// <summary>
        /// Shows the explanation in a 480x300 Telerik alert. The resource text is placed directly
        /// inside a single-quoted script string.
        /// </summary>
        protected void btnWhatdoes_Click(object sender, EventArgs e)
        {
            string txt = xcAdminResources.WhatdoesThisMeanMsg;
            string script = "radalert('" + txt + "',480,300,'" + xcAdminResources.WhatdoesThisMean + "');";
            ScriptManager.RegisterStartupScript(this, GetType(), "radalert", script, true);
        }


        /// <summary>
        /// Checks the given account's access to the temporary location, except for content database
        /// moves. In move mode with backup checked, it also checks access to the delayed-delete
        /// backup location.
        /// </summary>
        protected void ValidateInputsBody(string accountName)
        {
            if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
            {
                CPCopyMove.ValidateSecurityCopyLocation(accountName, txtPath.Text, true);
            }
            if (phBackup.Visible && DelayedDeleteUC.Backup) { CPCopyMove.ValidateSecurityCopyLocation(accountName, ((xcTextBox)DelayedDeleteUC.FindControl("txtBackupLoc")).Text, false); }
        }

        /// <summary>
        /// Validates the current mode before anything runs. The temporary location must be set
        /// except for content database moves. Path access is checked for the user (if it is a
        /// Windows account) and always for the pool account, and the user is validated on the
        /// source site. Mode-specific database-owner and farm rules follow.
        /// </summary>
        protected void ValidateInputs()
        {
            if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
            {
                if (string.IsNullOrEmpty(txtPath.Text))
                {
                    throw new Exception(xcAdminResources.TemprorayLocationIsCannotBeEmpty);
                }
            }

            string cUser = SPAccessC.GetUserName();

            // Path access for the user is checked only when the account is a Windows account. The
            // application pool account is always checked.
            if (VersionCompatible.IsWindowsAccount(cUser))
            {
                ValidateInputsBody(cUser);
            }

            ValidateInputsBody(SPContext.Current.Site.WebApplication.ApplicationPool.Username);
            List<PTTreeNode> nodelist = myMaster.getSelection();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite MySite = new SPSite(nodelist[0].SITEGUID))
                {
                    SiteActions.ValidateUser(MySite, SPAccessC.GetUserName());
                }
            });
            // For a content database move, the identity current inside the elevated block must own
            // the chosen target database. The database is found by comparing display names with
            // the dropdown value.
            if (ActionType == xcAdminResources.MoveSitetoNewContentDatabase)
            {
                xcSecurity.RunWithElevatedPrivileges(
                    delegate ()
                    {
                        using (SPSite MySite = new SPSite(nodelist[0].SITEGUID))
                        {
                            foreach (SPContentDatabase db in MySite.WebApplication.ContentDatabases)
                            {
                                if (ddlContentDB.SelectedValue == db.DisplayName)
                                {
                                    if (Details1.CheckIfUserIsDbOwner(db.DatabaseConnectionString, WindowsIdentity.GetCurrent().Name) != true)
                                    {
                                        throw new Exception(xcAdminResources.Move_Dif_Content_DB);
                                    }
                                }
                            }
                        }
                    });
            }
            if (ActionType != xcAdminResources.MoveSitetoNewContentDatabase)
            {
                // For a destination on another farm, the temporary path must start with a
                // backslash, as a share path such as "\\host\share" does. A local path such as
                // "C:\temp" is rejected.
                if (lstReturnedParams[0].hddesFarmID != SPContext.Current.Site.WebApplication.Farm.Id.ToString())
                {
                    if (!string.IsNullOrEmpty(txtPath.Text) && !txtPath.Text.StartsWith(@"\"))
                    {
                        throw new Exception(xcAdminResources.TempLocationUNC);
                    }
                }
                else
                {
                    // In this branch the access check returns messages. They are added to
                    // AlertMsgs and do not throw, so validation still passes.
                    List<string> retErrMsgs = Actions.CheckCrossFarmTempAccess(lstReturnedParams[0].hdDestinationUserName, txtPath.Text, hdDestinationBelvovanURL.Value,
                                                                               userCredUC.Doamin, userCredUC.UserLogin, userCredUC.UserPassword);
                    if (retErrMsgs.Count > 0)
                    {
                        this.AlertMsgs.AddRange(retErrMsgs);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a single message through the common display helper. The overload below takes
        /// several messages.
        /// </summary>
        private void ShowMessageToUser(string message, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            MenuCommon.DisplayMessages(new string[] { message }, displayControl, updatePanel, focusControl);
        }

        private void ShowMessageToUser(string[] messages, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            MenuCommon.DisplayMessages(messages, displayControl, updatePanel, focusControl);
        }

    }

}
