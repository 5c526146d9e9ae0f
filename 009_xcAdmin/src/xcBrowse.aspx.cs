/*
 * Lets the user pick a destination in the QuickSearch1 farm tree and hands the choice back through
 * the xcActionSvc web service cache, keyed by the CID query-string value. The Action query-string
 * value drives the flow. Page_Load sets the tree mode from it, and RadAjaxManager1_AjaxRequest
 * routes each node click to a *NavTreeClick method that shows or hides option panels.
 * btnSelect_Click then routes the final choice to a btnSelect* method that builds parameter
 * strings or XML. Only Action, prms, SelectedNodeIds and SelectedNode survive postbacks, through
 * ViewState; the other destination properties are refilled each request before validation reads
 * them.
 */
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using xcAdmin.Logic;
using xcAdmin.UserControls;
using galsaRio.Logic;
using xcStandardLib;
using System.ServiceModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Threading;
using System.Web.UI.WebControls.WebParts;


namespace xcAdmin
{
    public partial class xcBrowse : Belvovan.Lib.xcPage
    {
        private bool error;
        /// <summary>
        /// Helper created in the constructor with this page. It turns RadTreeNode objects from
        /// tvQSearch into PTTreeNode records through getNodeInfo and getNodesInfo. Page_Load sets
        /// its sCurrentUser on first load only.
        /// </summary>
        private Logic.TreeNavigation treenav;
        public string bckgcolor = "";

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
        }

        /// <summary>
        /// Get the URL the user has filled for the destination
        /// </summary>
        public string DestinationURL { get; set; }

        /// <summary>
        /// Get Destination object type Site,Web,WAP
        /// </summary>
        public string DestinationType { get; set; }

        /// <summary>
        /// Get destination object GUID
        /// </summary>
        public Guid DestinationObjectID { get; set; }

        /// <summary>
        /// Get whether the user wants to overwrite the destination object
        /// </summary>
        public bool OverwriteDestinationObject { get; set; }

        /// <summary>
        /// Get whether the user wants to include the security
        /// </summary>
        public bool SecurityIncluded { get; set; }

        /// <summary>
        /// Get whether the user wants to Show parent Link in QickLunch
        /// </summary>
        public bool ShowQuickLunch { get; set; }

        /// <summary>
        /// Get whether the user wants to add the toplink bar items to the new destination
        /// </summary>
        public bool DisplayInTopLinkBar { get; set; }

        /// <summary>
        /// Get whether the user wants to add the toplink bar items from parent to the new destination
        /// </summary>
        public bool UseParentTopLinkBar { get; set; }

        /// <summary>
        /// Get whether the user wants to back-up the destination
        /// </summary>
        public bool Backup { get; set; }

        /// <summary>
        /// Get the back-up location for the destination
        /// </summary>
        public string BackupLocation { get; set; }

        /// <summary>
        /// Plain auto-properties like this one are not kept in ViewState, so they hold a value only
        /// for the current request. desFarmID is reassigned from SPAccessC.GetFarmId in every
        /// btnSelect path that reads it.
        /// </summary>
        public string desFarmID { get; set; }
        /// <summary>
        /// Filled by InitializeProperties from WindowsIdentity.GetCurrent().Name, read inside its
        /// RunWithElevatedPrivileges delegate. It is then written as the eleventh field of the
        /// copy/move site parameter string.
        /// </summary>
        public string ADDestinationUserName { get; set; }
        public string SPDestinationUserName { get; set; }

        /// <summary>
        /// Navigation Action
        /// </summary>
        public string Action
        {
            get
            {
                // Returns null until Page_Load stores the lower-cased Action query value on first
                // load. OperationBaseValidation and ScheduleNavTreeClick compare against this
                // stored copy. btnSelect_Click, btnCancel_Click and the AJAX handler read
                // Request.QueryString directly instead.
                return ViewState["action"] != null ? (string)ViewState["action"] : null;
            }
            set { ViewState["action"] = value; }
        }

        /// <summary>
        /// Parameters to be sent over the admin service
        /// </summary>
        public List<string> prms
        {
            get
            {
                if (ViewState["prms"] == null)
                {
                    ViewState["prms"] = null;
                }
                // Stays null until Page_Load assigns an empty list on first load. Every btnSelect
                // path calls Clear or Add on it, so they depend on that first-load assignment
                // having run.
                return (List<string>)ViewState["prms"];
            }

            // Stored in ViewState, so the list and its strings travel to the browser and back with
            // each postback. This is how the confirmation path can send them on a later AJAX
            // request.
            set { ViewState["prms"] = value; }
        }

        /// <summary>
        /// holds destination object title
        /// </summary>        
        public string DestinationTitle { get; set; }

        /// <summary>
        /// holds the destination site url, used for Site Mailbox and Site/Item permissions mapping
        /// </summary>
        public string DestinationSiteURL { get; set; }

        /// <summary>
        /// selected node ids
        /// </summary>
        public List<string> SelectedNodeIds
        {
            get
            {
                if (ViewState["SelectedNodeIds"] == null)
                {
                    ViewState["SelectedNodeIds"] = null;
                }
                return (List<string>)ViewState["SelectedNodeIds"];
            }

            set { ViewState["SelectedNodeIds"] = value; }
        }

        /// <summary>
        /// selected node
        /// </summary>
        public PTTreeNode SelectedNode
        {
            get
            {
                // Holds the PTTreeNode from the last tree click. Because it lives in ViewState,
                // PTTreeNode has to be serializable. The btnSelect methods, CheckSiteTemplate,
                // PopulateContentDBs and both radio-button handlers read it on later postbacks
                // rather than querying the tree again.
                return ViewState["SelectedNodeBrowse"] != null ? (PTTreeNode)ViewState["SelectedNodeBrowse"] : null;
            }

            set { ViewState["SelectedNodeBrowse"] = value; }
        }

        /// <summary>
        /// the guid of the site collection that the selected node is in
        /// used for decision of maintaining SOM experience in the destination site/site collection
        /// </summary>
        private Guid SelectedNodeSiteGuid { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="xcBrowse"/> class.
        /// </summary>
        public xcBrowse()
        {
            // Built once per page instance, so the helper never outlives a single request.
            treenav = new Logic.TreeNavigation(this);
        }

        /// <summary>
        /// Initializes the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Controls added during Init exist before view state and posted data are loaded, so
            // they take part in every request. Page_Load can then find the LogInAs control by ID.
            // Nothing is added when SPAccessC.isClientOM is true.
            if (!SPAccessC.isClientOM)
            {
                // The user control path is the layouts folder returned by CoreCommon plus
                // UserControls/LogAsAnother15.ascx. The ID set next is the one Page_Load looks up.
                LogAsAnother15 logAsAnother = (LogAsAnother15)LoadControl(CoreCommon.FSLayoutsBelvovan() + "UserControls/LogAsAnother15.ascx");
                logAsAnother.ID = "LogInAs";
                LogAsAnotherPlaceHolder.Controls.Add(logAsAnother);

                // One localized error message is shared by both URL name validators.
                string msg = (string)GetLocalResourceObject("ValidateURLResource1.ErrorMessage");

                // xcSubSiteRelative holds the sub-site name used when copying under a SITE or WEB
                // node. xcRelative holds the path typed for a WAP destination, as
                // InitializeProperties shows when it builds DestinationURL.
                UrlNameValidator subSiteUrlValidator = new UrlNameValidator();
                subSiteUrlValidator.ControlToValidate = "xcSubSiteRelative";
                subSiteUrlValidator.ErrorMessage = msg;
                this.ValidateURLHolder.Controls.Add(subSiteUrlValidator);

                // Second validator guards the WAP path box; it lives in its own placeholder so it
                // shows beside that box.
                BaseValidator chldVal = new UrlNameValidator();
                chldVal.ControlToValidate = "xcRelative";
                chldVal.ErrorMessage = msg;
                this.ValidateURLHolder2.Controls.Add(chldVal);
            }
            // Set on every request, outside the isClientOM guard, so the client handler
            // ClientNodeClicked is wired in both modes.
            QuickSearch1.tvQS.OnClientNodeClicked = "ClientNodeClicked";
        }

        /// <summary>
        /// Handles the Load event of the page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            ((ImageButton)QuickSearch1.FindControl("btnGo")).Click += new ImageClickEventHandler(Search_Click);
            // Blocks the Enter key (key code 13) in the two URL boxes so pressing it does not
            // submit the form. Any other key returns true and is typed normally.
            xcRelative.Attributes.Add("onkeydown", "if(event.which || event.keyCode){if ((event.which == 13) || (event.keyCode == 13)) {return false;} else {return true};}");
            xcSubSiteRelative.Attributes.Add("onkeydown", "if(event.which || event.keyCode){if ((event.which == 13) || (event.keyCode == 13)) {return false;} else {return true};}");
            Page.Title = xcAdminResources.DestinationSelectionPage;
            // Like the btnGo click handler just above, this subscription is added again on every
            // request, because event handlers are not kept between postbacks.
            QuickSearch1.ContextMenuItemClick += new QuickSearch.ContextMenuItemClickEventDrelegate(tree_ContextClicked);

            // LogInAs exists only when Page_Init added it, hence the same isClientOM guard and the
            // null check.
            if (!SPAccessC.isClientOM)
            {
                LogAsAnother15 logAsAnother = (LogAsAnother15)FindControl("LogInAs");
                if (logAsAnother != null)
                {
                    logAsAnother.SetVisibility();
                }
            }

            // First-load setup only. On postbacks these values come back from ViewState and
            // control state.
            if (!IsPostBack)
            {
                // These empty lists are the starting values for the ViewState-backed properties;
                // without them the getters return null.
                prms = new List<string>();
                SelectedNodeIds = new List<string>();
                QuickSearch1.tvQS.MultipleSelect = false;

                // Example: ?Action=CPYS is stored as "cpys". It selects USERMGMNT mode, calls
                // InitialSiteTemplate and turns on multi-select. An unknown action keeps
                // NAVIGATION mode, and no Action at all skips this block.
                string action = Request.QueryString["Action"];
                if (action != null)
                {
                    Action = action.ToLower();
                    string mode = "NAVIGATION";
                    switch (Action)
                    {
                        case "cpys":
                        case "mvs":
                        case "cpyl":
                        case "mvl":
                        case "distsite":
                        case "picktemplate":
                            mode = "USERMGMNT";
                            // Only cpys and mvs preset the site template checkbox from the WTemp
                            // query value.
                            if (Action == "cpys" || Action == "mvs")
                            {
                                InitialSiteTemplate();
                            }
                            // Multi-select is turned on only for cpys and cpyl. For mvs and mvl
                            // the nav-tree handlers also undo any second selection.
                            if (Action == "cpys" || Action == "cpyl")
                            {
                                QuickSearch1.tvQS.MultipleSelect = true;
                            }
                            break;
                        // cpyli and schl each get their own tree mode; distsite and picktemplate
                        // share USERMGMNT with the copy and move actions.
                        case "cpyli":
                            mode = "LIST";
                            break;
                        case "schl":
                            mode = "LIBONLY";
                            break;
                    }
                    // The mode string is passed unchanged to QuickSearch1.SetMode.
                    QuickSearch1.SetMode(mode);

                    // The backup tooltip says "site" for cpys and mvs. It says "list" for every
                    // other action, including cpyli, schl and picktemplate.
                    string objectName = Action == "cpys" || Action == "mvs" ? xcAdminResources.Site.ToLower() : xcAdminResources.List.ToLower();
                    DelayedDeleteControl.BackupControl.ToolTip = xcAdminResources.IfCheckedABackupOfTheDestination + " " + objectName + " " + xcAdminResources.willBeTakenBeforeItIsOverwritten;
                }

                // Select stays disabled until a tree click passes the checks in one of the
                // *NavTreeClick handlers.
                btnSelect.Enabled = false;
                ((xcLabel)DelayedDeleteControl.FindControl("XcLabel1")).Visible = false;
                ((xcLabel)DelayedDeleteControl.FindControl("XcLabel2")).Visible = false;
                ((xcTextBox)DelayedDeleteControl.FindControl("txtDeleteDays")).Visible = false;
                ((CheckBox)DelayedDeleteControl.FindControl("chkBackup")).Text = xcAdminResources.BackupDestinationBeforeOverwrite;
                ((CheckBox)DelayedDeleteControl.FindControl("chkBackup")).Font.Bold = false;
                ((xcCheckBox)QuickSearch1.FindControl("chkExpand")).Visible = false;

                // Remaining first-load setup of the delayed-delete control, the search box and the
                // tree.
                MenuCommon.PageLoad(this, false);
                treenav.sCurrentUser = SPAccess.GetUserName();
                // Context menus are turned off for the tree. AddFarmRefreshMenu later puts back a
                // single menu, FARMSMenu, on the root node only.
                QuickSearch1.trv.AddContextMenus = false;
                QuickSearch1.tvQS.OnClientContextMenuShown = "";
                QuickSearch1.trv.AddCount = true;
                // The tree root is the farm returned by Actions.GetFarm for this page. The menu
                // call right after attaches the refresh item to that first node.
                QuickSearch1.TopFarm = Actions.GetFarm(this);
                QuickSearch1.ShowResults(false);
                AddFarmRefreshMenu();
                // The advanced settings panel stays hidden until a copy or move nav handler calls
                // ShowAdvanced.
                rpbAll1.Visible = false;
            }

            // Runs on every request: from SPV14 onward the initial destination site template
            // section is never shown.
            if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
            {
                phInitialDestSiteTempSPVersion.Visible = false;
            }
        }

        /// <summary>
        /// Sets the login as different user menu item go to page URL.
        /// </summary>
        private void SetLoginAsDifferentUserMenuItemGoToPageUrl()
        {
        }

        #region Custom Event - Handling Tree Node Event

        /// <summary>
        /// Handles the custom event when the tree node is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xcBrowse_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
        }

        #endregion Custom Event - Handling Tree Node Event

        /// <summary>
        /// Selects the node to get the url from where the query string parameter is passed to the source
        /// </summary>
        protected void btnSelectScheduleSPListOrReport()
        {
            // Handles schl and distsite, both single-select, so only one string ends up in prms.
            prms.Clear();
            PTTreeNode selectedNode = SelectedNode;
            string listUrl = "";
            // The Action query value must be present; a missing value makes ToString throw.
            string action = Request.QueryString["Action"].ToString().ToLower();
            this.desFarmID = SPAccessC.GetFarmId().ToString();

            // For schl, a FOLDER node already carries its URL, while a LIST or LIB node needs
            // GetListFullUrl, run elevated. Every other action uses the web URL of the chosen SITE
            // or WEB node.
            if (action == "schl")
            {

                if (selectedNode.type == "FOLDER")
                {
                    listUrl = selectedNode.url;
                }
                else
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate
                    {
                        listUrl = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.GetListFullUrl(selectedNode);
                    });
                }

            }
            else
                listUrl = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.GetWebUrl(selectedNode);


            // Six comma-separated fields in fixed order: node guid, URL, site guid, web guid,
            // lower-cased action and farm id. Example for a folder: "<node guid>,<folder
            // url>,<site guid>,<web guid>,schl,<farm id>".
            string parms = selectedNode.guid.ToString() + "," +
                   listUrl + "," +
                   selectedNode.SITEGUID.ToString() + "," +
                   selectedNode.WEBGUID + "," +
                   Request.QueryString["Action"].ToString().ToLower() + "," +
                   SPAccessC.GetFarmId().ToString();

            prms.Add(parms);

            // Only schl asks for a checkout warning; distsite sends an empty warning parameter.
            string checkoutWarning = action == "schl" ? Belvovan.AdminBridge.Logic.Operations.CPCopyMove.GetListCheckoutWarning(selectedNode) : string.Empty;
            // The redirect target starts with the farmURL query value, then the layouts helper
            // page, with the chosen URL and the warning appended as link and warning parameters.
            string urlDest = Request.QueryString["farmURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "Helper/CrossDomainRedirect.aspx?link=" + listUrl + "&warning=" + checkoutWarning;

            // GP only has to be present; its value is never read.
            string gp = Request.QueryString["GP"] != null ? "Y" : "N"; //this was created to fix the [0]/[1] tags issue when comming back from a quicklink
            // JavaScriptStringEncode escapes quotes and backslashes so the URL stays inside the
            // single-quoted script argument.
            string returnToParent = "returnToParent('" + HttpUtility.JavaScriptStringEncode(urlDest) + "', '" + gp + "');";
            // ReturnParametersToParent posts prms to the cache. For schl and distsite it then runs
            // this script in place of self.close().
            ReturnParametersToParent(returnToParent);
        }

        /// <summary>
        /// Selects the selected node to get the destination parameters to perform the copy move site
        /// </summary>
        protected void btnSelectCopyMoveSite()
        {

            // prms is rebuilt from scratch, so a repeated click does not append a second set of
            // destinations.
            prms.Clear();
            int noOfNodes = SelectedNodeIds.Count;
            // Every node selected in tvQSearch becomes one destination, in the order getNodesInfo
            // returns them. SelectedNode marks only the last clicked node.
            List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);
            PTTreeNode selectedNode = SelectedNode;
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                // count tallies per-node validation failures. Only the first 20 are written into
                // the confirmation text (count < 21); later ones are only logged.
                int count = 0;

                // The first node fills DestinationType and OverwriteDestinationObject, which
                // OperationBaseValidation reads. That check covers the whole operation, so it runs
                // once before the loop, and a failure there aborts everything. An empty selection
                // makes selectedNodeList[0] throw, which the outer catch reports.
                InitializeProperties(selectedNodeList[0]);
                OperationBaseValidation();

                foreach (PTTreeNode nd in selectedNodeList)
                {
                    // A failing node does not stop the loop. Its message is collected and its
                    // parameter string is still added, so the user can proceed from the
                    // confirmation page.
                    try
                    {
                        InitializeProperties(nd);
                        IndividualObjectValidation();
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                        count++;
                        if (count < 21)
                        {
                            // Each entry is one line of the form "<message>(<DestinationURL>) / ".
                            stringBuilder.AppendLine(ex.Message + "(" + DestinationURL + ") / ");
                        }
                    }

                    string ADDestinationUserName = this.ADDestinationUserName;
                    string SPDestinationUserName = this.SPDestinationUserName;

                    // When phBackup is hidden, InitializeProperties never sets BackupLocation. It
                    // stays null for this request and adds an empty field to the string.
                    string destBackuploc = this.BackupLocation;
                    string connDB = "";
                    // A content database name is sent only when the picker is visible and the
                    // target is a WAP, or a SITE being overwritten. Otherwise the field is empty.
                    if ((this.DestinationContentDB.Visible && DestinationType == "WAP") || (this.DestinationContentDB.Visible && DestinationType == "SITE" && OverwriteDestinationObject))
                    {
                        connDB = ddlContentDB.SelectedItem.Text;
                    }
                    // From SPV14 the template checkbox is forced on, so the template field below
                    // is always "true" there.
                    if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                    {
                        chkTemplate.Checked = true;
                    }

                    string sDestinationexpVersion = "";
                    string sDestinationexpRange = "";
                    // WEB and SITE send the experience version of the selected node's site
                    // collection. WAP sends its allowed range joined with '|' instead; a range of
                    // [1, 2] becomes "1|2". DestinationType may already read WEB here, because
                    // IndividualObjectValidation switches it when ValidateSiteOrWeb returns true.
                    if (DestinationType == "WEB" || DestinationType == "SITE")
                    {
                        sDestinationexpVersion = SPACompatible.GetExperienceVersion(SelectedNodeSiteGuid).ToString();
                    }
                    else if (DestinationType == "WAP")
                    {
                        List<int> defaultExpRange = SPACompatible.GetWAPExperienceRange(DestinationObjectID);
                        sDestinationexpRange = string.Join("|", defaultExpRange.ConvertAll<string>(delegate(int i) { return i.ToString(); }).ToArray());
                    }



                    // Twenty fields joined by the literal separator "@@,@@", in this order: URL,
                    // type, object id, overwrite, security, quick launch, top link bar, parent top
                    // link bar, backup, backup location, AD user, site URL, SP user, farm id,
                    // title, template flag, content DB, SharePoint version, experience version,
                    // experience range. Booleans use bool.ToString ("True"/"False"), except the
                    // template flag, which is lower-cased. Reordering fields shifts every position
                    // a reader depends on.
                    string parms = DestinationURL + "@@,@@" +
                        DestinationType + "@@,@@" +
                        DestinationObjectID.ToString() + "@@,@@" +
                        OverwriteDestinationObject.ToString() + "@@,@@" +
                        SecurityIncluded.ToString() + "@@,@@" +
                        ShowQuickLunch.ToString() + "@@,@@" +
                        DisplayInTopLinkBar.ToString() + "@@,@@" +
                        UseParentTopLinkBar.ToString() + "@@,@@" +
                        Backup.ToString() + "@@,@@" +
                        destBackuploc + "@@,@@" +
                        ADDestinationUserName + "@@,@@" +
                        DestinationSiteURL + "@@,@@" +
                        SPDestinationUserName + "@@,@@" +
                        desFarmID + "@@,@@" +
                        DestinationTitle + "@@,@@" +
                        chkTemplate.Checked.ToString().ToLower() + "@@,@@" +
                        connDB + "@@,@@" +
                        SPACompatible.VersionNumber() + "@@,@@" +
                        sDestinationexpVersion + "@@,@@" +
                        sDestinationexpRange;

                    prms.Add(parms);
                }
            }

            catch (Exception exe)
            {
                // Reached only by failures outside the per-node try: the first node's
                // InitializeProperties, OperationBaseValidation, or building a string. Nothing is
                // sent to the service in that case.
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                ShowMessageToUser(exe.Message, btnSelect, null, btnSelect);
                return;
            }

            // Any per-node failure diverts to a confirmation page. The collected messages are
            // cached under a fresh GUID, and the Confirm script is given the xcConfirmation.aspx
            // URL carrying that id. prms stays in ViewState, and an AJAX request whose argument
            // starts with "true" later sends it through ReturnParametersToParent.
            if (stringBuilder.Length > 0)
            {
                string confirmChacheID = Guid.NewGuid().ToString();
                xcCache.StoreCacheObject(stringBuilder, confirmChacheID, CoreCommon.GetUIChacheExpiration());
                ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "alertScript3", "Confirm('" + CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan() + "xcConfirmation.aspx?cacheid=" + confirmChacheID + "&confirm=Proceed');", true);
            }
            else
            {
                // No failures, so prms goes straight to the service and the window closes.
                ReturnParametersToParent(string.Empty);
            }
        }

        /// <summary>
        /// Sends the selected node name and id to the admin service cache.
        /// </summary>
        protected void btnSelectSchedule()
        {
            PTTreeNode selectedNode = SelectedNode;
            string parms = selectedNode.name + "@" + selectedNode.guid;

            xcActionSvc svc = new xcActionSvc();
            xcSoapHeader header = new xcSoapHeader();
            header.xcHdrKy = xcActionStd.rAction();
            svc.xcSoapHead = header;
            svc.InsertIntoCache(parms, Request.QueryString["CID"].ToString());
        }

        /// <summary>
        /// Selects the selected node to get the destination parameters to perform the copy move list item
        /// </summary>
        protected void btnSelectCopyMoveListItem()
        {
            // Single-destination path for cpyli; the destination is SelectedNode from the last
            // tree click.
            PTTreeNode selectedNode = SelectedNode;
            string currentUser = SPAccessC.GetUserName();

            try
            {
                // With Action cpyli and DestinationType still unset, the policy, sub-site and WAP
                // checks in OperationBaseValidation do not apply. Only its backup-location check
                // can fail here.
                OperationBaseValidation();
            }
            catch (Exception exe)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                ShowMessageToUser(exe.Message, btnSelect, null, btnSelect);
                return;
            }

            // Everything that reads SharePoint or calls the service runs inside the elevated
            // delegate, including the close script at its end.
            xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    // A null SelectedNode skips the whole block: nothing is sent and the window
                    // stays open.
                    if (selectedNode != null)
                    {
                        try
                        {
                            string destinationListName = "";
                            string destinationFolderUrl = "";
                            Dictionary<string, List<string>> DestinationFieldsNames = new Dictionary<string, List<string>>();
                            string destinationRelativeUrl = "";
                            string webName = "";
                            bool isRootWeb = false;
                            string file_Name = "";
                            string versionOperation = "";
                            string destinationFolderId = "";

                            desFarmID = SPAccessC.GetFarmId().ToString();

                            // PrepareCopyMoveListItem fills every ref value from the xcTree
                            // control and the node, including the field map read below.
                            Belvovan.AdminBridge.Logic.Operations.CPCopyMove.PrepareCopyMoveListItem(xcTree, selectedNode, ref destinationListName, ref destinationFolderUrl, ref DestinationFieldsNames, ref destinationRelativeUrl, ref webName, ref isRootWeb, ref file_Name, ref destinationFolderId);

                            List<xcAdmin.Logic.xcSPFields> DestinationFields = new List<xcAdmin.Logic.xcSPFields>();

                            // Each map value is a positional list: [0] SPFieldType name, parsed
                            // case-insensitively; [1] internal name; [2] title; [3] field id as a
                            // GUID string; [4] list id. A bad type name or GUID throws, and the
                            // outer catch reports it.
                            foreach (KeyValuePair<string, List<string>> pair in DestinationFieldsNames)
                            {
                                List<string> values = pair.Value;
                                xcAdmin.Logic.xcSPFields CurrentField = new xcAdmin.Logic.xcSPFields();

                                CurrentField.FieldType = (SPFieldType)Enum.Parse(typeof(SPFieldType), values[0], true);
                                CurrentField.InternalName = values[1];
                                CurrentField.Title = values[2];
                                CurrentField.Id = new Guid(values[3]);
                                CurrentField.ListId = values[4];

                                DestinationFields.Add(CurrentField);
                            }


                            // The ddlVersions choice is sent only while the versioning panel is
                            // shown; otherwise the overwrite field stays an empty string.
                            if (phVersioning.Visible)
                            {
                                versionOperation = ddlVersions.SelectedValue;
                            }
                            // Backup counts only while its panel is visible, so a box left ticked
                            // from an earlier selection is ignored.
                            bool backup = (DelayedDeleteControl.Backup) && (phBackup.Visible);
                            // The experience version comes from the destination node's own site
                            // collection.
                            string sDestinationexpVersion = SPACompatible.GetExperienceVersion(selectedNode.SITEGUID).ToString();
                            // All options are serialized to XML. The folder URL gets "/" plus the
                            // file name appended, while sDestinationSiteUrl receives the bare
                            // folder URL.
                            string xmlObjectString = CoreCommon.SerializeObjectToXML(
                                            new xcAdmin.Logic.xcCopyMoveListItemParams
                                            {
                                                sDestinationFarmId = this.desFarmID,
                                                sSiteGuid = selectedNode.SITEGUID.ToString(),
                                                sWebGuid = selectedNode.WEBGUID.ToString(),
                                                sNodeGuid = selectedNode.guid.ToString(),
                                                sDestinationUser = currentUser,
                                                bCopyListSecurity = chkListSecurity.Checked,
                                                sDestinationFolderId = destinationFolderId,
                                                sDestinationFolderUrl = destinationFolderUrl + "/" + file_Name,
                                                DestinationFieldsList = DestinationFields,
                                                sDestinationRelativeUrl = destinationRelativeUrl,
                                                sDestinationOverwrite = versionOperation,
                                                bBackupDestination = backup,
                                                sBackupLocation = DelayedDeleteControl.BackupLocation,
                                                bIsRootWeb = isRootWeb,
                                                sWebName = webName,
                                                sDestinationListName = destinationListName,
                                                sDestinationSiteUrl = destinationFolderUrl,
                                                iDestinationSPVersion = SPACompatible.VersionNumber(),
                                                sDestinationExpVersion = sDestinationexpVersion
                                            },
                                            typeof(xcAdmin.Logic.xcCopyMoveListItemParams)
                                            );

                            WindowsImpersonationContext currentContext = null;
                            // Impersonate(IntPtr.Zero) reverts the thread to the process identity,
                            // so DefaultCredentials are the process account unless userCredUC
                            // supplies explicit ones. Undo in the finally restores the previous
                            // identity even when the call throws.
                            currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                            try
                            {

                                ICredentials defaultCredentials = CredentialCache.DefaultCredentials;

                                xcAdmin.xcAdminService.xcActionSvc svc = new xcAdmin.xcAdminService.xcActionSvc();
                                svc.xcSoapHeaderValue = new xcAdmin.xcAdminService.xcSoapHeader { xcHdrKy = xcActionStd.rAction() };
                                // The service address is the SSURL query value, plus the layouts
                                // folder, plus xcActionSvc.asmx.
                                svc.Url = Request.QueryString["SSURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx";
                                // Explicit credentials from userCredUC are used whenever its
                                // Validate() passes.
                                if (userCredUC.Validate())
                                {
                                    svc.Credentials = new NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                                }
                                else
                                {
                                    svc.Credentials = defaultCredentials;
                                }
                                // Timeout is in milliseconds: 360000 ms is six minutes.
                                svc.Timeout = 360000;
                                // The XML string is stored under the CID query value, the same key
                                // every other path of this page writes to.
                                svc.InsertIntoCache(xmlObjectString, Request.QueryString["CID"].ToString());
                            }
                            catch (Exception exe)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                                // This catch does not return, so the sleep and close script at the
                                // end of the delegate still run after a service failure.
                                ShowMessageToUser(exe.Message + " " + xcAdminResources.RemoteServiceAccntMsg, btnSelect, null, btnSelect);
                            }
                            finally
                            {
                                if (currentContext != null)
                                {
                                    currentContext.Undo();
                                }
                            }
                        }
                        catch (Exception exe)
                        {
                            // Failures while preparing or serializing return early, which leaves
                            // the window open with the message.
                            LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                            ShowMessageToUser(exe.Message, btnSelect, null, btnSelect);
                            return;
                        }
                        // Holds the response for 1.5 seconds before registering self.close(),
                        // which runs when the response reaches the browser.
                        System.Threading.Thread.Sleep(1500);
                        ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "ReturnToParentScript", "self.close()", true);
                    }
                });
        }

        /// <summary>
        /// Selects the selected node to get the destination parameters to perform the copy move list 
        /// </summary>
        protected void btnSelectCopyMoveList()
        {
            // Starts from an empty prms list so only this click's destinations are sent.
            prms.Clear();

            //instead of the only the selected node, must do for all the list of selected nodes
            List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);

            // desFarmID is written in the first string field of every destination.
            desFarmID = SPAccessC.GetFarmId().ToString();
            // ListName and ListTitle describe the source list. Each destination is compared
            // against them, and both must be in the query string.
            string sourceListnm = Request.QueryString["ListName"].ToString();
            string sourceListTitle = Request.QueryString["ListTitle"].ToString();
            string cUser = SPAccessC.GetUserName();

            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    // One parameter string per selected node. DestinationSiteURL and
                    // DestinationType end up holding the values of the last node.
                    foreach (PTTreeNode nd in selectedNodeList)
                    {
                        DestinationSiteURL = nd.url;
                        bool sameListName = false;
                        string DestContentDB = "";
                        bool destListOverwriteRequest = false;
                        string destListTitle = sourceListTitle;
                        // PrepareCopyMoveList reports whether the destination has a list with the
                        // same name, its content database, whether an overwrite is needed, and the
                        // existing list's title.
                        Belvovan.AdminBridge.Logic.Operations.CPCopyMove.PrepareCopyMoveList(sourceListnm, nd, ref sameListName, ref DestContentDB, ref destListOverwriteRequest, ref destListTitle);

                        // Overwrite is allowed when the existing list has the same title, compared
                        // case-insensitively, or when the user ticked chkOverwriteList; otherwise
                        // the exception aborts the whole batch. Example: source "Tasks" against
                        // destination "tasks" overwrites silently, while "Old Tasks" needs the
                        // checkbox.
                        if (destListOverwriteRequest)
                        {
                            if (destListTitle.ToLower() == sourceListTitle.ToLower() || chkOverwriteList.Checked)
                            {
                                OverwriteDestinationObject = true;
                                Backup = DelayedDeleteControl.Backup;
                                BackupLocation = DelayedDeleteControl.BackupLocation;
                            }
                            else
                            {
                                throw new Exception(string.Format(xcAdminResources.SameInternalNameOnListMessage, destListTitle));
                            }
                        }
                        else
                        {
                            // Only Backup is cleared for a new list; BackupLocation keeps any
                            // value set for an earlier node in this loop.
                            OverwriteDestinationObject = false;
                            Backup = false;
                        }

                        string sDestinationexpVersion = SPACompatible.GetExperienceVersion(nd.SITEGUID).ToString();
                        DestinationType = nd.type;

                        // Fourteen "@@,@@"-separated fields: farm id, overwrite, site URL, backup,
                        // backup location, content DB, node guid, list security, user, same-name
                        // flag, site guid, web guid, SharePoint version, experience version.
                        // Overwrite and backup are lower-cased; list security and the same-name
                        // flag keep "True"/"False".
                        string parms = desFarmID + "@@,@@" +
                                        OverwriteDestinationObject.ToString().ToLower() + "@@,@@" +
                                        DestinationSiteURL + "@@,@@" +
                                        Backup.ToString().ToLower() + "@@,@@" +
                                        BackupLocation + "@@,@@" +
                                        DestContentDB + "@@,@@" +
                                        nd.guid.ToString() + "@@,@@" +
                                        chkListSecurity.Checked.ToString() + "@@,@@" +
                                        cUser + "@@,@@" +
                                        sameListName.ToString() + "@@,@@" +
                                        nd.SITEGUID + "@@,@@" +
                                        nd.WEBGUID + "@@,@@" +
                                        SPACompatible.VersionNumber() + "@@,@@" +
                                        sDestinationexpVersion;


                        prms.Add(parms);
                    }
                });



                // Runs after the loop, so it sees the last node's OverwriteDestinationObject and
                // DestinationType. For cpyl and mvl it also runs the policy check over every
                // selected node, and any throw means nothing is sent.
                OperationBaseValidation();
            }
            catch (Exception exe)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                ShowMessageToUser(exe.Message, btnSelect, null, btnSelect);
                return;
            }

            WindowsImpersonationContext currentContext = null;
            // Same identity revert and credential choice as the other send paths, but the whole
            // prms array goes in one call.
            currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);
            try
            {
                ICredentials cm = CredentialCache.DefaultCredentials;

                xcAdmin.xcAdminService.xcActionSvc svc = new xcAdmin.xcAdminService.xcActionSvc();
                svc.xcSoapHeaderValue = new xcAdmin.xcAdminService.xcSoapHeader { xcHdrKy = xcActionStd.rAction() };
                svc.Url = Request.QueryString["SSURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx";
                if (userCredUC.Validate())
                {
                    svc.Credentials = new NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                }
                else
                {
                    svc.Credentials = cm;
                }
                svc.Timeout = 360000;
                // A string array is stored here, while the cpyli and picktemplate paths store a
                // single XML string under the same CID key.
                svc.InsertIntoCache(prms.ToArray(), Request.QueryString["CID"].ToString());

            }
            catch (Exception exe)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                ShowMessageToUser(exe.Message + " " + xcAdminResources.RemoteServiceAccntMsg, btnSelect, null, btnSelect);
                return;
            }
            finally
            {
                if (currentContext != null)
                {
                    currentContext.Undo();
                }
            }

            System.Threading.Thread.Sleep(1500);
            ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "ReturnToParentScript", "self.close()", true);
        }

        /// <summary>
        /// Add template/site (WEB/SITE) - Selects the selected node to get the destination parameters for the template site.
        /// </summary>
        protected void btnSelectTemplateSite()
        {
            // Handles picktemplate. The XML string below is what gets sent; prms is only cleared.
            prms.Clear();
            PTTreeNode selectedNode = SelectedNode;

            desFarmID = SPAccessC.GetFarmId().ToString();

            string currentUser = SPAccessC.GetUserName();
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                if (selectedNode != null)
                {
                    try
                    {
                        string templateUrl = "";
                        string teplateSiteTitle = "";
                        bool isRootWeb = false;

                        desFarmID = SPAccessC.GetFarmId().ToString();


                        string sDestinationexpVersion = SPACompatible.GetExperienceVersion(selectedNode.SITEGUID).ToString();

                        // PrepareSelectTemplateSite supplies the isRootWeb flag written into the
                        // XML.
                        Belvovan.AdminBridge.Logic.Operations.CPCopyMove.PrepareSelectTemplateSite(selectedNode, ref templateUrl, ref teplateSiteTitle, ref isRootWeb);
                        // sWebName falls back to the site name when the node's web guid is
                        // Guid.Empty.
                        string xmlObjectString = CoreCommon.SerializeObjectToXML(
                                        new xcAdmin.Logic.xcTemplateSiteParams
                                        {
                                            sWebName = selectedNode.WEBGUID == Guid.Empty ? selectedNode.SITENAME : selectedNode.WEBNAME,
                                            sFarmId = this.desFarmID,
                                            sSiteGuid = selectedNode.SITEGUID.ToString(),
                                            sWebGuid = selectedNode.WEBGUID.ToString(),
                                            bIsRootWeb = isRootWeb,
                                            sSiteUrl = selectedNode.url,
                                            sExpVersion = sDestinationexpVersion
                                        },
                                        typeof(xcAdmin.Logic.xcTemplateSiteParams)
                                        );

                        WindowsImpersonationContext currentContext = null;
                        // Same identity revert, credential choice and six-minute timeout as
                        // btnSelectCopyMoveListItem.
                        currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                        try
                        {

                            ICredentials defaultCredentials = CredentialCache.DefaultCredentials;
                            xcAdmin.xcAdminService.xcActionSvc svc = new xcAdmin.xcAdminService.xcActionSvc();
                            svc.xcSoapHeaderValue = new xcAdmin.xcAdminService.xcSoapHeader { xcHdrKy = xcActionStd.rAction() };
                            svc.Url = Request.QueryString["SSURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx";
                            if (userCredUC.Validate())
                            {
                                svc.Credentials = new NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                            }
                            else
                            {
                                svc.Credentials = defaultCredentials;
                            }
                            svc.Timeout = 360000;
                            svc.InsertIntoCache(xmlObjectString, Request.QueryString["CID"].ToString());
                        }
                        catch (Exception exe)
                        {
                            LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                            ShowMessageToUser(exe.Message + " " + xcAdminResources.RemoteServiceAccntMsg, btnSelect, null, btnSelect);
                        }
                        finally
                        {
                            if (currentContext != null)
                            {
                                currentContext.Undo();
                            }
                        }
                    }
                    catch (Exception exe)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                        ShowMessageToUser(exe.Message, btnSelect, null, btnSelect);
                        return;
                    }
                    // As in the list item path, a service failure caught above does not return, so
                    // the close script is still registered.
                    System.Threading.Thread.Sleep(1500);
                    ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "ReturnToParentScript", "self.close()", true);
                }
            }
);
        }


        /// <summary>
        /// Handles the Click event of the btnSelect control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnSelect_Click(object sender, EventArgs e)
        {
            // Routes on the raw query value, lower-cased, not on the ViewState Action. An action
            // missing from this switch does nothing, and a missing Action makes ToString throw.
            switch (Request.QueryString["Action"].ToString().ToLower())
            {
                case "cpys":
                case "mvs":
                    btnSelectCopyMoveSite();
                    break;
                case "cpyl":
                case "mvl":
                    btnSelectCopyMoveList();
                    break;
                case "cpyli":
                    btnSelectCopyMoveListItem();
                    break;
                case "schl":
                case "distsite":
                    btnSelectScheduleSPListOrReport();
                    break;
                case "picktemplate":
                    btnSelectTemplateSite();
                    break;
            }
        }


        /// <summary>
        /// Initializes the properties.
        /// </summary>
        /// <param name="destinationNode"></param>
        private void InitializeProperties(PTTreeNode destinationNode)
        {
            // Fills the per-request destination properties from one node and the current control
            // values. btnSelectCopyMoveSite calls it once per selected node, so each call
            // overwrites the previous node's values.
            PTTreeNode nd = destinationNode;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                desFarmID = SPAccessC.GetFarmId().ToString();

                //base
                OverwriteDestinationObject = rbOverwrite.Checked;
                // DestinationType and DestinationObjectID are taken straight from the node, before
                // any type-specific branch.
                DestinationType = nd.type;
                DestinationObjectID = nd.guid;

                //site
                if (nd.type == "SITE" || nd.type == "WEB")
                {
                    // The value in the Title control applies to every selected node in the batch.
                    DestinationTitle = this.Title.Value;
                    SelectedNodeSiteGuid = nd.SITEGUID;
                    // For SITE and WEB, SecurityIncluded follows RadCreateUniqueSubweb. A SITE
                    // being overwritten switches to chkCryPermSiteCol just below.
                    SecurityIncluded = RadCreateUniqueSubweb.Checked;
                    string srcWebUrl = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.GetWebUrl(nd);

                    // Overwrite targets the node's own web URL, while copy-under appends the
                    // sub-site name. Example: web URL "S" with "/team" typed gives "S/team" after
                    // leading slashes and backslashes are trimmed.
                    if (rbOverwrite.Checked)
                    {
                        DestinationURL = srcWebUrl;
                        DestinationSiteURL = srcWebUrl;
                    }
                    else
                    {
                        DestinationSiteURL = srcWebUrl;
                        DestinationURL = srcWebUrl + "/" + xcSubSiteRelative.Text.TrimStart(new char[] { '/', '\\' });
                    }

                }
                //siteCol
                else if (nd.type == "WAP")
                {
                    SecurityIncluded = chkCryPermSiteCol.Checked;

                    // A WAP URL is the node URL without its trailing slash, plus the chosen prefix
                    // text, plus the relative path. Example: node URL "U/", prefix "/sites/" and
                    // path "hr" give "U/sites/hr".
                    DestinationURL = nd.url.TrimEnd(new char[] { '/' }) + xcPrefix.SelectedItem.Text + xcRelative.Text.TrimStart(new char[] { '/', '\\' });
                    DestinationSiteURL = nd.url.TrimEnd(new char[] { '/' });
                }
                // This overrides the RadCreateUniqueSubweb value set above for a SITE node being
                // overwritten.
                if (nd.type == "SITE" && rbOverwrite.Checked)
                {
                    SecurityIncluded = chkCryPermSiteCol.Checked;
                }


                // Backup is set only when the box is ticked and its panel shows. Otherwise it
                // keeps the default false of a fresh request, since it is not in ViewState.
                if (DelayedDeleteControl.Backup && phBackup.Visible)
                {
                    Backup = true;
                    BackupLocation = DelayedDeleteControl.BackupLocation;
                }
                else if (phBackup.Visible) // needed for avoid the desturion of BackupLocation when performing overwrite without Backup of the destination object
                {
                    BackupLocation = DelayedDeleteControl.BackupLocation;
                }
                ShowQuickLunch = chkShwPrntQuickLunch.Checked;
                DisplayInTopLinkBar = chkDsplyStTpLnkBar.Checked;
                UseParentTopLinkBar = chkUseTpLinkBarfromParent.Checked;

                // Read inside the elevated delegate; the nested RunWithElevatedPrivileges call
                // wraps only the SharePoint user lookup.
                ADDestinationUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    SPDestinationUserName = SPAccessC.GetUserName();
                });


                // Trailing '/' and '\' are removed last. An empty sub-site box in copy-under mode
                // therefore yields the bare web URL, and OperationBaseValidation rejects that case
                // for cpys and mvs through its own text check.
                DestinationURL = DestinationURL.TrimEnd(new char[] { '/', '\\' });

            });
        }

        /// <summary>
        /// validates the required PT required properties before the operation
        /// </summary>
        private void IndividualObjectValidation()
        {
            // Validates the one destination InitializeProperties just loaded. Any failure is
            // logged and rethrown to the caller's per-node catch.
            string cUser = SPAccessC.GetUserName();

            bool isUserFarmAdmin = false;
            // Farm-admin status comes from SPAccessC when CoreCommon reports restricted mode, and
            // from DetailsA otherwise.
            if (CoreCommon.isRunningRestricted())
            {
                isUserFarmAdmin = SPAccessC.IsUserFarmAdministrator(cUser, true);

            }
            else
            {
                isUserFarmAdmin = DetailsA.isUserFarmAdministrator();
            }

            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate
                {


                    if (DestinationType == "SITE" || DestinationType == "WEB")
                    {
                        // When ValidateSiteOrWeb returns true, the destination is switched to
                        // overwriting its own URL as a WEB. These changed properties are what the
                        // parameter string built right after this call uses.
                        if (Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSiteOrWeb(cUser, isUserFarmAdmin, SelectedNodeSiteGuid, OverwriteDestinationObject, DestinationURL, chkOverwriteUrl.Checked))
                        {
                            OverwriteDestinationObject = true;
                            DestinationSiteURL = DestinationURL;
                            DestinationType = "WEB";
                        }
                    }
                    else if (DestinationType == "WAP")
                    {
                        // Only farm administrators may target a WAP; the exception text becomes
                        // this node's line on the confirmation page.
                        if (!isUserFarmAdmin)
                            throw new Exception(xcAdminResources.OnlyfarmAdministratorCanCreateNewSiteCollection);

                        // ValidateSiteURL receives the WAP base URL and the full URL built in
                        // InitializeProperties.
                        Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSiteURL(DestinationSiteURL, DestinationURL);

                    }
                    // The template check runs for every destination type, after the type-specific
                    // checks.
                    CheckSiteTemplate();
                });
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging so btnSelectCopyMoveSite can collect its
                // message for this node.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                error = true;
                throw ex;
            }

        }






        /// <summary>
        /// Perform validations that a valid for the whole operation.
        /// </summary>
        private void OperationBaseValidation()
        {
            // Checks that apply once to the whole operation. They read Action, DestinationType and
            // OverwriteDestinationObject, so callers must set those properties first.
            string cUser = SPAccessC.GetUserName();
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                if (Action == "cpyl" || Action == "mvl") //perform policy checks in destination site if any
                {
                    // -1 is sent when ListTemp is absent. A non-numeric ListTemp makes
                    // Convert.ToInt32 throw, and the caller's catch shows the message.
                    int policyTemplateId = -1;
                    if (!string.IsNullOrEmpty(Request.QueryString["ListTemp"]))
                    {
                        policyTemplateId = Convert.ToInt32(Request.QueryString["ListTemp"].ToString());

                    }
                    List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);
                    foreach (PTTreeNode nd in selectedNodeList)
                    {
                        // The first selected node whose policy check returns true stops the
                        // operation, and that node's URL leads the message.
                        if (Belvovan.Core.Logic.Operations.PolicyActions.CPPolicyEventReceiverListAdding(SPAccessC.GetUserName(), nd.SITEGUID, nd.WEBGUID, policyTemplateId))
                        {
                            throw new Exception(nd.url + "--" + xcAdminResources.PolicyPreventionMsg);
                        }
                    }
                }


                // A sub-site name is required only when copying under, not overwriting, a non-WAP
                // node for cpys or mvs. A lone "/" or "\" counts as empty.
                if (!OverwriteDestinationObject && DestinationType != "WAP")
                {
                    if (Action == "cpys" || Action == "mvs")
                    {
                        if (string.IsNullOrEmpty(xcSubSiteRelative.Text) || xcSubSiteRelative.Text == "/" || xcSubSiteRelative.Text == "\\")
                        {
                            // The red border marks the bad field. The else branch restores the
                            // normal colour, borrowed from xcSiteColOverwrite.
                            xcSubSiteRelative.BorderColor = System.Drawing.Color.Red;
                            throw new Exception(xcAdminResources.SiteURLIsRequired);
                        }
                        else
                        {
                            xcSubSiteRelative.BorderColor = xcSiteColOverwrite.BorderColor;
                        }
                    }
                }

                // With backup requested, the location must be non-empty and must pass
                // ValidateSecurityCopyLocation twice: once for the current user and once for
                // "AppPool".
                if (DelayedDeleteControl.Backup && phBackup.Visible)
                {
                    if (string.IsNullOrEmpty(DelayedDeleteControl.BackupLocation))
                    {
                        DelayedDeleteControl.BackupLocationControl.BorderColor = System.Drawing.Color.Red;
                        throw new Exception(xcAdminResources.BackupLocationIsRequired);
                    }
                    // Either call is expected to throw on failure; their return values are not
                    // checked.
                    Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSecurityCopyLocation(cUser, DelayedDeleteControl.BackupLocation, false);
                    Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSecurityCopyLocation("AppPool", DelayedDeleteControl.BackupLocation, false);
                    DelayedDeleteControl.BackupLocationControl.BorderColor = xcSiteColOverwrite.BorderColor;
                }

                if (DestinationType == "WAP")
                {
                    // Because && binds tighter than ||, a lone "/" or "\" fails whatever the
                    // prefix is. An empty box fails only for a prefix value starting with "W".
                    if (xcPrefix.SelectedItem.Value.StartsWith("W") && string.IsNullOrEmpty(xcRelative.Text) || (xcRelative.Text == "/" || xcRelative.Text == "\\"))
                    {
                        xcRelative.BorderColor = System.Drawing.Color.Red;
                        throw new Exception(xcAdminResources.SiteURLIsRequired);
                    }
                    else
                    {
                        xcRelative.BorderColor = xcSiteColOverwrite.BorderColor;
                    }
                }
            });

        }

        /// <summary>
        /// Validate source template agains target SharePoint farm
        /// </summary>
        private void CheckSiteTemplate()
        {
            string templateId = null;
            // lcid stays 1033 when LCID is missing. If LCID is not a valid unsigned number,
            // TryParse sets lcid to 0.
            uint lcid = 1033;
            if (Request.QueryString["WTemp"] != null)
            {
                templateId = Request.QueryString["WTemp"].ToString();
                // Every '-' in WTemp becomes '#' before the lookup; for example "A-1" becomes
                // "A#1".
                templateId = templateId.Replace('-', '#');
            }
            if (Request.QueryString["LCID"] != null)
            {
                uint.TryParse(Request.QueryString["LCID"].ToString(), out lcid);
            }
            // Without WTemp no template check is made at all.
            if (!string.IsNullOrEmpty(templateId))
            {
                PTTreeNode nd = SelectedNode;
                // SITE and WEB nodes are checked against their site collection guid. A WAP is
                // checked against the central admin URL, where new site collections are created.
                if (nd.type == "SITE" || nd.type == "WEB")
                {
                    bool templateExist = false;
                    try
                    {
                        Belvovan.AdminBridge.Logic.Operations.CPCopyMove.CheckTemplates(nd.SITEGUID, templateId, ref templateExist, lcid, nd.type);
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                        // throw; keeps the original stack trace for the caller's log entry.
                        throw;
                    }

                    //check template existance
                    if (!templateExist)
                        throw new Exception(xcAdminResources.SourceSiteTemplateIsNotExistAtTheDestinationFarm);
                }
                else if (nd.type == "WAP")
                {
                    // Same existence rule as the SITE/WEB branch; only the place searched differs.
                    bool templateExist = false;
                    try
                    {
                        //this to make check on the central admin
                        Belvovan.AdminBridge.Logic.Operations.CPCopyMove.CheckTemplates(SPAccessC.GetCentralAdminURL(), templateId, ref templateExist, lcid, nd.type);
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                        throw;
                    }
                    //check template existance
                    if (!templateExist)
                        throw new Exception(xcAdminResources.SourceSiteTemplateIsNotExistAtTheDestinationFarm);
                }
            }
        }

        public void search_TreeClick(object sender)
        {
            if (sender != null)
                TreeNodeClick((RadTreeNode)sender, null);
        }

        public void TreeNodeClick(RadTreeNode node, Belvovan.AdminBridge.Logic.Data.PTAction action)
        {

        }

        /// <summary>
        /// Handles the ContextMenuClick event of the tree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.RadTreeViewContextMenuEventArgs"/> instance containing the event data.</param>
        protected void tree_ContextClicked(object sender, RadTreeViewContextMenuEventArgs e)
        {
            // FARMREFRESH is the value AddFarmRefreshMenu gives its only menu item. After the menu
            // cache is cleared and the results redrawn, the menu has to be attached again.
            if (e.MenuItem.Value == "FARMREFRESH")
            {
                xcActionSvc svc = new xcActionSvc();
                svc.ClearMenuCacheInternal(); //need to clear
                QuickSearch1.ShowResults(false);
                AddFarmRefreshMenu();
                QuickSearch1.UpdateVisuals();
            }

        }

        /// <summary>
        /// Used to add the farm refresh menu items to farms
        /// </summary>
        private void AddFarmRefreshMenu()
        {
            // Only the first root node gets FARMSMenu, and an empty tree leaves the menu
            // untouched.
            if (QuickSearch1.tvQS.Nodes != null && (QuickSearch1.tvQS.Nodes.Count > 0))
            {
                RadTreeNode currNode = null;
                currNode = QuickSearch1.tvQS.Nodes[0];

                RadContextMenu selectedMenuObject = Logic.TreeNavigation.FindMenuByID(QuickSearch1.tvQS, "FARMSMenu");
                if (selectedMenuObject != null)
                {
                    // The menu is cleared first, so repeated calls after a refresh leave exactly
                    // one item.
                    selectedMenuObject.Items.Clear();
                    RadMenuItem refreshMenu = new Telerik.Web.UI.RadMenuItem(xcAdminResources.RefreshSharePointHierarchy);
                    refreshMenu.ImageUrl = @"images/Action.png";
                    refreshMenu.Value = "FARMREFRESH";
                    selectedMenuObject.Items.Add(refreshMenu);
                    currNode.ContextMenuID = "FARMSMenu";
                    currNode.ToolTip = "";
                }

            }

        }


        /// <summary>
        /// Handles the Click event of the search button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.ImageClickEventArgs"/> instance containing the event data.</param>
        private void Search_Click(object sender, ImageClickEventArgs e)
        {
            // A new search resets the destination panel: no view, option panels hidden, Select
            // disabled and the label cleared. Nothing from the old selection can then be
            // submitted.
            xcMVFrSite.ActiveViewIndex = -1;
            PHSubSiteSettings.Visible = false;
            PHSiteCollSettings.Visible = false;
            phBackup.Visible = false;
            phListOverwrite.Visible = false;
            phSecurityList.Visible = false;
            rpbAll1.Visible = false;
            btnSelect.Enabled = false;
            lblSelection.Text = "";
        }

        protected void RadTreeView2_NodeClick(object sender, RadTreeNodeEventArgs e)
        {

        }

        /// <param name="returnToParentScript"></param>
        protected void ReturnParametersToParent(string returnToParentScript)
        {
            // Sends the whole prms list to the service cache under CID. It then registers either
            // self.close() or, for schl and distsite with a non-empty script, the given
            // returnToParent call.
            WindowsImpersonationContext currentContext = null;
            currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);

            try
            {
                ICredentials defaultCredentials = CredentialCache.DefaultCredentials;

                xcAdmin.xcAdminService.xcActionSvc svc = new xcAdmin.xcAdminService.xcActionSvc();
                svc.xcSoapHeaderValue = new xcAdmin.xcAdminService.xcSoapHeader { xcHdrKy = xcActionStd.rAction() };
                // The service is reached at SSURL plus the layouts folder, with explicit
                // userCredUC credentials when they validate and process credentials otherwise.
                svc.Url = Request.QueryString["SSURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx";
                if (userCredUC.Validate())
                {
                    svc.Credentials = new NetworkCredential(userCredUC.UserLogin, userCredUC.UserPassword, userCredUC.Doamin);
                }
                else
                {
                    svc.Credentials = defaultCredentials;
                }
                svc.Timeout = 360000;
                svc.InsertIntoCache(prms.ToArray(), Request.QueryString["CID"].ToString());
            }
            catch (Exception exe)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                ShowMessageToUser(exe.Message + " " + xcAdminResources.RemoteServiceAccntMsg, btnSelect, null, btnSelect);
                // On failure the method returns before registering any script, so the window stays
                // open showing the error.
                return;
            }
            finally
            {
                if (currentContext != null)
                    currentContext.Undo();
            }

            // Every action closes the window by default; only schl and distsite can swap in the
            // caller's script.
            string script = "self.close()";

            // An empty returnToParentScript, as sent by btnCancel_Click and the confirmation path,
            // keeps self.close().
            if ((Request.QueryString["Action"].ToString().ToLower() == "schl") || (Request.QueryString["Action"].ToString().ToLower() == "distsite"))
            {
                if (!string.IsNullOrEmpty(returnToParentScript))
                {
                    script = returnToParentScript;
                }
            }

            Thread.Sleep(1500);
            ScriptManager.RegisterStartupScript(btnSelect, typeof(string), "ReturnToParentScript", script, true);
        }

        /// <summary>
        /// Handles the AjaxRequest event of the RadAjaxManager1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {

            try
            {
                // An argument whose first comma-separated part is "true" sends the prms already in
                // ViewState and ends the request. For example "true,x" sends, while "false" or a
                // node value falls through to the tree-click handling.
                if ((e.Argument != null) && (e.Argument.Split(new char[] { ',' })[0] == "true"))
                {
                    ReturnParametersToParent(string.Empty);
                    return;
                }

            }
            catch (Exception exe)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                // The full exception text is shown, and handling then continues with the
                // tree-click code below.
                ShowMessageToUser(exe.ToString(), btnSelect, null, btnSelect);
            }

            // SelectedNode is refreshed from the tree's single SelectedNode before dispatch; the
            // copy and move handlers may replace it with the node matched by the argument.
            SelectedNode = treenav.getNodeInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNode);

            // For cpys and mvs the argument is the clicked node's Value, used to find it among the
            // selected nodes.
            if (Request.QueryString["Action"].ToString().ToLower() == "cpys" || Request.QueryString["Action"].ToString().ToLower() == "mvs")
            {
                CopyMoveSiteNavTreeClick(sender, e.Argument);
            }


            // cpyl and mvl receive the whole event so they can match e.Argument themselves.
            if (Request.QueryString["Action"].ToString().ToLower() == "cpyl" || Request.QueryString["Action"].ToString().ToLower() == "mvl")
            {
                CopyMoveListNavTreeClick(sender, e);
            }


            // The three single-select actions share one validation handler.
            if (Request.QueryString["Action"].ToString().ToLower() == "schl" || Request.QueryString["Action"].ToString().ToLower() == "distsite" || Request.QueryString["Action"].ToString().ToLower() == "picktemplate")
            {
                ScheduleNavTreeClick(sender, e);
            }
            if (Request.QueryString["Action"].ToString().ToLower() == "cpyli")
            {
                CopyMoveListItemNavTreeClick(sender, e);
            }

            // After the action-specific handler, copy and move actions bring the security options
            // in line with the claims setting.
            if (Request.QueryString["Action"].ToString().ToLower() == "cpys" ||
                Request.QueryString["Action"].ToString().ToLower() == "mvs" ||

                Request.QueryString["Action"].ToString().ToLower() == "cpyl" ||
                Request.QueryString["Action"].ToString().ToLower() == "mvl" ||

                Request.QueryString["Action"].ToString().ToLower() == "cpyli"
                )
            {
                List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);

                bool isClaims = false;

                bool shwscurity = false;
                // IsClaim defaults to false when absent. Convert.ToBoolean accepts only "true" or
                // "false", ignoring case.
                if (!string.IsNullOrEmpty(Request.QueryString["IsClaim"]))
                {
                    isClaims = Convert.ToBoolean(Request.QueryString["IsClaim"].ToString());
                }


                // If any selected node's claims setting differs from the source's, permission
                // carrying is forced off: inherited is chosen and every security control is
                // disabled.
                foreach (PTTreeNode nd in selectedNodeList)
                {
                    if (SPACompatible.IsClaimsEnabled(nd.url) != isClaims)
                    {
                        shwscurity = true;
                        RadCreateInheritedSubweb.Checked = true;
                        RadCreateUniqueSubweb.Checked = false;
                        RadCreateInheritedSubweb.Enabled = false;
                        RadCreateUniqueSubweb.Enabled = false;
                        chkListSecurity.Checked = false;
                        chkListSecurity.Enabled = false;
                        chkCryPermSiteCol.Checked = false;
                        chkCryPermSiteCol.Enabled = false;
                    }
                }

                // Security options are re-enabled only when no node mismatched and the caller
                // passed SHWSEC=yes. Otherwise they keep the state the handlers gave them.
                if (!shwscurity && Request.QueryString["SHWSEC"] == "yes")
                {
                    RadCreateInheritedSubweb.Enabled = true;
                    RadCreateUniqueSubweb.Enabled = true;
                    chkListSecurity.Enabled = true;
                    chkCryPermSiteCol.Enabled = true;
                }

            }
        }

        /// <summary>
        /// Schedules the nav tree click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        private void ScheduleNavTreeClick(object sender, AjaxRequestEventArgs e)
        {
            // Validates a single click for schl, distsite and picktemplate, and enables Select
            // only for an allowed node type.
            PTTreeNode currentNode = treenav.getNodeInfo(QuickSearch1.tvQS.SelectedNode);
            string SelectedObjectText = "";
            bool valid = false;
            // The label is cleared first, so an invalid click leaves no stale selection text.
            lblSelection.Text = SelectedObjectText;
            SelectedNode = currentNode;
            if (currentNode != null)
            {
                // Uses the ViewState Action stored on first load, not the query string.
                switch (Action)
                {
                    case "schl":
                        // schl accepts LIST, LIB and FOLDER nodes, except a FOLDER whose web guid
                        // is Guid.Empty.
                        if (((currentNode.type == "LIST") || (currentNode.type == "LIB") || (currentNode.type == "FOLDER"))
                            && !((currentNode.type == "FOLDER") && (currentNode.WEBGUID == Guid.Empty)))
                        {
                            SelectedObjectText = currentNode.name;
                            valid = true;
                        }
                        break;
                    case "distsite":
                    // distsite and picktemplate accept only SITE and WEB nodes.
                    case "picktemplate":
                        if (currentNode.type == "SITE" || currentNode.type == "WEB")
                        {
                            SelectedObjectText = currentNode.name;
                            valid = true;
                        }
                        break;
                }
            }

            // A null node or an unmatched Action leaves valid false, which disables Select.
            btnSelect.Enabled = valid;
            if (valid)
                SetSelectionText(SelectedObjectText);
        }

        /// <summary>
        /// Handles the NodeClick event of the xcTree control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.RadTreeNodeEventArgs"/> instance containing the event data.</param>
        protected void xcTree_NodeClick(object sender, Telerik.Web.UI.RadTreeNodeEventArgs e)
        {
            string SelectedObjectId = e.Node.Value;
            SetSelectionText(e.Node.FullPath);
        }

        private void SetSelectionText(string selectionText)
        {
            lblSelection.Text = "<b>" + xcAdminResources.YouHaveSelected + "</b> <u>" + selectionText + "</u>";
        }


        /// <summary>
        /// Copies the move list item nav tree click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        private void CopyMoveListItemNavTreeClick(object sender, AjaxRequestEventArgs e)
        {
            // Prepares the cpyli option panels for the clicked node; only LIST and LIB nodes are
            // accepted destinations.
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                PTTreeNode currentNode = treenav.getNodeInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNode);
                SelectedNode = currentNode;




                // Preset before the checks; the catch below replaces it with the template-mismatch
                // message.
                xcLabel123.Text = xcAdminResources.YourSelectionIsNotValid;
                ShowAdvanced();
                DestinationSiteTemplate.Visible = false;
                DestinationContentDB.Visible = false;

                try
                {
                    btnSelect.Enabled = true;

                    // Any other node type shows view 1 with every option panel hidden and Select
                    // disabled, then returns.
                    if ((currentNode.type != "LIST") && (currentNode.type != "LIB"))
                    {
                        xcMVFrSite.ActiveViewIndex = 1;
                        PHSubSiteSettings.Visible = false;
                        PHSiteCollSettings.Visible = false;
                        phBackup.Visible = false;
                        phListOverwrite.Visible = false;
                        phSecurityList.Visible = false;
                        btnSelect.Enabled = false;
                        rpbAll1.Visible = false;
                        phVersioning.Visible = false;
                        return;

                    }
                    phBackup.Visible = false;

                    string selectedSiteUrl = "";
                    // SetVersioningVisible decides whether the version choice appears and fills
                    // selectedSiteUrl, which becomes the selection text. A throw here is reported
                    // as a template mismatch between source and destination list.
                    phVersioning.Visible = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SetVersioningVisible(xcTree, currentNode, ref selectedSiteUrl);
                    if (phVersioning.Visible)
                    {
                        ((CheckBox)DelayedDeleteControl.FindControl("chkBackup")).Text = xcAdminResources.BackupDestinationSiteBeforeOverwriteListItems;
                    }
                    SetSelectionText(selectedSiteUrl);

                    // View 2 with list security shown is the accepted state for cpyli.
                    xcMVFrSite.ActiveViewIndex = 2;
                    phSecurityList.Visible = true;
                    btnSelect.Enabled = true;

                    chkListSecurity.Enabled = true;
                }
                catch (Exception exe)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                    // Same hidden layout as the reject path above, but with a message saying the
                    // templates differ.
                    xcLabel123.Text = xcAdminResources.Sourcelistisdifferenttemplatethanthedestinationlist;
                    xcMVFrSite.ActiveViewIndex = 1;
                    PHSubSiteSettings.Visible = false;
                    PHSiteCollSettings.Visible = false;
                    phBackup.Visible = false;
                    phListOverwrite.Visible = false;
                    phSecurityList.Visible = false;
                    phVersioning.Visible = false;
                    btnSelect.Enabled = false;
                    rpbAll1.Visible = false;
                }
            });
        }

        /// <summary>
        /// Hides the list destination UI.
        /// </summary>
        private void HideListDestinationUI()
        {
            // Shared reject state for the list handlers: view 1, panels hidden, Select disabled.
            xcMVFrSite.ActiveViewIndex = 1;
            PHSubSiteSettings.Visible = false;
            PHSiteCollSettings.Visible = false;
            phBackup.Visible = false;
            phListOverwrite.Visible = false;
            phSecurityList.Visible = false;
            rpbAll1.Visible = false;
            btnSelect.Enabled = false;
        }

        /// <summary>
        /// Copies the move list nav tree click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        private void CopyMoveListNavTreeClick(object sender, AjaxRequestEventArgs e)
        {
            // These locals are captured by the delegate; CanMoveList writes sameListName and
            // destListTitle through out parameters.
            bool sameListName = false;
            string destListTitle = "";
            string sourceListTitle = "";

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);
                ShowAdvanced();
                DestinationSiteTemplate.Visible = false;
                DestinationContentDB.Visible = false;

                PTTreeNode currentNode = null;
                RadTreeNode matchedRadNode = null;

                // e.Argument carries the clicked node's Value. The last selected node whose Value
                // matches becomes currentNode.
                foreach (Telerik.Web.UI.RadTreeNode iNode in ((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes)
                {
                    if (iNode.Value == e.Argument)
                    {
                        currentNode = treenav.getNodeInfo(iNode);
                        matchedRadNode = iNode;
                    }
                }

                // With no match, the first still-selected node is used. With nothing selected the
                // panel is cleared and view 2 shown.
                if (currentNode == null)
                {
                    if (selectedNodeList.Count > 0)
                    {
                        currentNode = selectedNodeList[0];
                    }
                    else
                    {
                        HideListDestinationUI();
                        xcMVFrSite.ActiveViewIndex = 2;
                        lblSelection.Text = "";
                        return;
                    }
                }
                // mvl allows one destination: a second selection is undone and the method returns.
                if (Request.QueryString["Action"].ToLower() == "mvl")
                {
                    if (selectedNodeList.Count > 1)
                    {
                        matchedRadNode.Selected = false;
                        QuickSearch1.UpdateVisuals();
                        return;
                    }
                }

                SelectedNode = currentNode;


                // Farms, WAPs, group folders, groups, lists, libraries and folders cannot receive
                // a list. Such a node is deselected, and if nothing remains selected the panel is
                // hidden.
                if ((currentNode.type == "FARM") ||
                     (currentNode.type == "WAP") ||
                     (currentNode.type == "SITEGROUPFOLDER") ||
                     (currentNode.type == "WEBGROUPFOLDER") ||
                     (currentNode.type == "LISTGROUPFOLDER") ||
                     (currentNode.type == "GROUP") ||
                     (currentNode.type == "LIST") ||
                     (currentNode.type == "LIB") ||
                     (currentNode.type == "FOLDER")
                     )
                {
                    matchedRadNode.Selected = false;
                    QuickSearch1.UpdateVisuals();

                    if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count == 0)
                    {
                        HideListDestinationUI();
                    }
                    return;
                }

                // From here the selection is accepted; the view is cleared and list security
                // shown.
                xcMVFrSite.ActiveViewIndex = -1;
                phSecurityList.Visible = true;
                SetSelectionText(currentNode.name);

                string listName = Request.QueryString["ListName"].ToString();
                sourceListTitle = Request.QueryString["ListTitle"].ToString();
                // ListGuid must be a GUID string, or new Guid throws.
                Guid sourceListid = new Guid(Request.QueryString["ListGuid"]);


                // Scanning stops once any selected node already has a list with the source's
                // internal name.
                foreach (PTTreeNode iNode in selectedNodeList)
                {
                    if (sameListName) { break; }

                    // A false result shows the CannotMovListItself message, hides the panel and
                    // returns.
                    if (!Belvovan.AdminBridge.Logic.Operations.CPCopyMove.CanMoveList(sourceListid, iNode, listName, out sameListName, out destListTitle))
                    {
                        HideListDestinationUI();
                        ShowMessageToUser(xcAdminResources.CannotMovListItself, btnCancel, null, btnCancel);
                        return;
                    }

                    // On SITE and WEB nodes, the overwrite and backup panels appear only when a
                    // same-named list exists there.
                    if ((iNode.type == "WEB") || (iNode.type == "SITE"))
                    {
                        if (!sameListName)
                        {
                            phListOverwrite.Visible = false;
                            phBackup.Visible = false;
                        }
                        else
                        {
                            phListOverwrite.Visible = true;
                            phBackup.Visible = true;
                            phSecurityList.Visible = true;

                            ((CheckBox)DelayedDeleteControl.FindControl("chkBackup")).Text = xcAdminResources.BackupDestinationSiteBeforeOverwriteList;
                        }
                    }
                }

                btnSelect.Enabled = true;
                // List security is offered only when the caller passed SHWSEC=yes.
                if (Request.QueryString["SHWSEC"] == "yes")
                {
                    chkListSecurity.Enabled = true;
                }
                else
                {
                    chkListSecurity.Enabled = false;
                }
                // chkOverwriteList stays disabled unless the internal names match while the titles
                // differ.
                chkOverwriteList.Enabled = false;
                chkOverwriteList.Text = GetLocalResourceObject("chkOverwriteListResource3.Text").ToString();
                // Then it is enabled and unchecked, and btnSelectCopyMoveList refuses the
                // overwrite until the user ticks it. Example: names match, titles "Tasks" and
                // "Team Tasks".
                if (sameListName && destListTitle.ToLower() != sourceListTitle.ToLower())
                {
                    chkOverwriteList.Text = xcAdminResources.SameInternalNameOnListLabel;
                    chkOverwriteList.Enabled = true;
                    chkOverwriteList.Checked = false;
                    ShowMessageToUser(string.Format(xcAdminResources.SameInternalNameOnListMessage, destListTitle), btnCancel, null, btnCancel);
                }


            });
        }

        /// <summary>
        /// Initials the Site Template according to source type.
        /// </summary>
        private void InitialSiteTemplate()
        {
            // Presets chkTemplate from the WTemp query value; called only on first load for cpys
            // and mvs.
            chkTemplate.Checked = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.InitialSiteTemplate(Request.QueryString["WTemp"]);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the xcPrefix control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs"/> instance containing the event data.</param>
        protected void xcPrefix_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Prefix values starting with "E" hide the relative path box. OperationBaseValidation
            // requires a path when it is empty only for values starting with "W".
            if (xcPrefix.SelectedItem.Value.StartsWith("E"))
            {
                xcRelative.Visible = false;
            }
            else
            {
                xcRelative.Visible = true;
            }
        }


        /// <summary>
        /// Determines whether the node or any of its parents has the specified id.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="guid">The id.</param>
        /// <returns>
        /// 	<c>true</c> if the node or a parent has the id; otherwise, <c>false</c>.
        /// </returns>
        private bool AnyParentHasSameId(RadTreeNode node, string guid)
        {

            // Compares GUID strings, so guid must use the default Guid.ToString() format; a value
            // in upper case or with braces never matches.
            if (treenav.getNodeInfo(node).guid.ToString() == guid)
            {
                return true;
            }
            // Recurses up ParentNode until a match or the root. For example, a node three levels
            // below the source returns true at the third step.
            if ((node.ParentNode != null) && AnyParentHasSameId(node.ParentNode, guid))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Copies the move site nav tree click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="SelectedNodeId">The id of the clicked node.</param>
        private void CopyMoveSiteNavTreeClick(object sender, string SelectedNodeId)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate
            {

                // SiteGuid is the source site's id, used below to block a move into its own
                // subtree.
                string sSelectedAction = Request.QueryString["Action"];
                string sSelectedObjectGuid = Request.QueryString["SiteGuid"];
                RadTreeNode currentRadNode = new RadTreeNode();
                List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);

                PTTreeNode currentNode = null;
                RadTreeNode matchedRadNode = null;
                // SelectedNodeId is the AJAX argument, the clicked node's Value.
                foreach (Telerik.Web.UI.RadTreeNode iNode in ((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes)
                {
                    if (iNode.Value == SelectedNodeId)
                    {
                        currentNode = treenav.getNodeInfo(iNode);
                        matchedRadNode = iNode;
                    }
                }



                // With no match, the first selected node is used, and the site collection panel
                // shows if any selected node is a WAP. An empty selection clears the panel.
                if (currentNode == null)
                {
                    if (selectedNodeList.Count > 0)
                    {
                        currentNode = selectedNodeList[0];
                        bool isWapType = false;
                        foreach (PTTreeNode nd in selectedNodeList)
                        {
                            if (nd.type == "WAP")
                            {
                                isWapType = true;
                            }
                        }
                        PHSiteCollSettings.Visible = isWapType;
                    }
                    else
                    {
                        xcMVFrSite.ActiveViewIndex = 2;
                        PHSubSiteSettings.Visible = false;
                        PHSiteCollSettings.Visible = false;
                        phBackup.Visible = false;
                        btnSelect.Enabled = false;
                        rpbAll1.Visible = false;
                        lblSelection.Text = "";
                        return;
                    }
                }


                // mvs takes a single destination; a second selection is reverted.
                if (sSelectedAction.ToLower() == "mvs")
                {
                    if (selectedNodeList.Count > 1)
                    {
                        matchedRadNode.Selected = false;
                        QuickSearch1.UpdateVisuals();
                        return;

                    }
                }

                // With several destinations chkOverwriteUrl appears, and at most one WAP may be
                // selected; the click that adds a second WAP is reverted with a message.
                if (selectedNodeList.Count > 1)
                {
                    chkOverwriteUrl.Visible = true;

                    //this is added to not allow more than one web application selection in copymove
                    int wapCount = 0;
                    foreach (PTTreeNode nd in selectedNodeList)
                    {
                        if (nd.type == "WAP")
                        {
                            wapCount++;
                            if (wapCount >= 2)
                            {
                                ShowMessageToUser("You can only select one web application", btnSelect, null, btnSelect);
                                matchedRadNode.Selected = false;
                                QuickSearch1.UpdateVisuals();
                                return;

                            }
                        }
                    }
                }
                else
                {
                    chkOverwriteUrl.Visible = false;
                }




                // A move may not target the source site or anything beneath it. AnyParentHasSameId
                // walks from the tree's selected node up to the root.
                if ((AnyParentHasSameId(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNode, sSelectedObjectGuid)) && (sSelectedAction.ToLower() == "mvs"))
                {
                    ShowMessageToUser(xcAdminResources.CannotMovSiteItself, btnCancel, null, btnCancel);
                    xcMVFrSite.ActiveViewIndex = 1;
                    PHSubSiteSettings.Visible = false;
                    PHSiteCollSettings.Visible = false;
                    phBackup.Visible = false;
                    btnSelect.Enabled = false;
                    rpbAll1.Visible = false;
                    return;
                }
                // Defaults for a fresh pick: copy-under checked, overwrite off.
                rbCopyUnder.Visible = true;
                rbCopyUnder.Enabled = true;
                rbOverwrite.Enabled = true;
                rbCopyUnder.Checked = true;
                rbOverwrite.Checked = false;

                ShowAdvanced();

                // Permission controls are enabled only when the caller passed SHWSEC=yes.
                if (Request.QueryString["SHWSEC"] == "yes")
                {
                    chkCryPermSiteCol.Enabled = true;
                    RadCreateInheritedSubweb.Enabled = true;
                    RadCreateUniqueSubweb.Enabled = true;
                }
                else
                {
                    chkCryPermSiteCol.Enabled = false;
                    RadCreateInheritedSubweb.Enabled = false;
                    RadCreateUniqueSubweb.Enabled = false;
                }

                btnSelect.Enabled = true;
                // Clears any red borders left by an earlier failed validation.
                xcSubSiteRelative.BorderColor = xcSiteColOverwrite.BorderColor;
                DelayedDeleteControl.BackupLocationControl.BorderColor = xcSiteColOverwrite.BorderColor;
                xcRelative.BorderColor = xcSiteColOverwrite.BorderColor;

                // Backup appears only after the user picks overwrite in
                // rbOverwrite_CheckedChanged.
                phBackup.Visible = false;
                // Must be set before PopulateContentDBs below, which reads SelectedNode.WAPGUID.
                SelectedNode = currentNode;
                SetSelectionText(currentNode.name);

                rbCopyUnder.Text = xcAdminResources.CopyUnder + " selection";
                rbOverwrite.Text = xcAdminResources.Overwrite + " selection " + xcAdminResources.AndItsChildren;
                RadCreateInheritedSubweb.Text = xcAdminResources.InheritFrom + " new parent";
                RadCreateUniqueSubweb.Text = xcAdminResources.CarryFromSourceAndCreateUniquePermissions;

                // For a WAP, the URL and prefixes come from GetWapUrlAndPrefixes.
                if (currentNode.type == "WAP")
                {
                    Dictionary<string, string> urlPrefixes = null;
                    string sUrl = Belvovan.AdminBridge.Logic.Operations.CPCopyMove.GetWapUrlAndPrefixes(currentNode.WAPGUID, out urlPrefixes).TrimEnd(new char[] { '/', '\\' });

                    xcWapURL.Text = sUrl;
                    if ((selectedNodeList.Count == 0) && (currentNode.type == "WAP")) lblDynamicURL.Text = sUrl;
                    FullURL.Value = sUrl;
                    xcPrefix.Items.Clear();
                    // Null prefixes reject the node: view 1, panels hidden, Select disabled.
                    if (urlPrefixes == null)
                    {
                        xcMVFrSite.ActiveViewIndex = 1;
                        PHSubSiteSettings.Visible = false;
                        PHSiteCollSettings.Visible = false;
                        phBackup.Visible = false;
                        btnSelect.Enabled = false;
                        rpbAll1.Visible = false;
                        return;
                    }
                    xcPrefix.Items.Clear();
                    // Each prefix becomes a combo item with the dictionary value as text and the
                    // key as value. InitializeProperties puts the text into the URL, and
                    // validation tests the first letter of the value.
                    foreach (string key in urlPrefixes.Keys)
                    {
                        RadComboBoxItem li = new RadComboBoxItem(urlPrefixes[key], key);
                        xcPrefix.Items.Add(li);
                    }
                    // For a WAP both radios are locked with copy-under checked. The content
                    // database picker is shown and filled for this WAP.
                    xcMVFrSite.ActiveViewIndex = 0;
                    rbCopyUnder.Enabled = false;
                    rbOverwrite.Enabled = false;
                    rbCopyUnder.Checked = true;
                    rbOverwrite.Checked = false;
                    ShowOrHideDesContentDatabase(true);
                    PopulateContentDBs(false);
                    if (selectedNodeList.Count == 1)
                    {
                        PHSubSiteSettings.Visible = false;
                    }
                    PHSiteCollSettings.Visible = true;
                    phWapSelected.Visible = true;
                    phWapNotSelected.Visible = false;
                    // Applies the same "E" rule as xcPrefix_SelectedIndexChanged to the prefix
                    // selected after the list is refilled.
                    if (xcPrefix.SelectedItem.Value.StartsWith("E"))
                    {
                        xcRelative.Visible = false;
                    }


                }
                else if (currentNode.type == "WEB" || currentNode.type == "SITE")
                {
                    // The destination title defaults to the clicked node's name.
                    Title.Value = currentNode.name;
                    bool isWapType = false;
                    // If a WAP is among several selected nodes, the radios are locked below.
                    if (selectedNodeList.Count > 1)
                    {
                        foreach (PTTreeNode nd in selectedNodeList)
                        {
                            if (nd.type == "WAP")
                            {
                                isWapType = true;
                                break;
                            }

                        }
                    }

                    if (!isWapType)
                    {
                        rbCopyUnder.Enabled = true;
                        rbOverwrite.Enabled = true;
                    }
                    else
                    {
                        rbCopyUnder.Enabled = false;
                        rbOverwrite.Enabled = false;
                    }

                    if (selectedNodeList.Count == 1)
                    {
                        phWapSelected.Visible = false;
                    }
                    if (!isWapType)
                    {
                        phWapNotSelected.Visible = true;
                    }

                    try
                    {
                        // CPWeb is opened by site and web guid to read the URLs stored in the
                        // hidden fields. Any failure shows the recentlycreatedorupdatedsite
                        // message and rejects the node.
                        using (CPWeb web = new CPWeb(currentNode.SITEGUID, currentNode.WEBGUID))
                        {
                            lblDynamicURL.Text = web.Url.TrimEnd(new char[] { '/', '\\' });
                            FullURL.Value = lblDynamicURL.Text;
                            RelativeURL.Value = web.ServerRelativeUrl;
                        }
                        if ((currentNode.type == "WEB") || (currentNode.type == "SITE"))
                        {
                            xcMVFrSite.ActiveViewIndex = 0;

                            PHSubSiteSettings.Visible = true;
                            // The site collection panel is hidden only for a single non-WAP
                            // selection; with several nodes it keeps its current state.
                            if ((selectedNodeList.Count < 2) && (isWapType == false))
                            {
                                PHSiteCollSettings.Visible = false;
                            }


                            // The picker still shows if any selected node is a WAP; only when it
                            // is hidden is the list emptied.
                            ShowOrHideDesContentDatabase(false);
                            if (!(this.DestinationContentDB.Visible))
                            {
                                PopulateContentDBs(true);
                            }

                            rbCopyUnder.Checked = true;
                            rbOverwrite.Checked = false;
                            xcSubSiteRelative.Visible = true;
                            xcSubSiteRelative.Enabled = true;
                        }
                    }
                    catch (Exception exe)
                    {
                        // The catch hides both settings panels and the advanced panel, but does
                        // not disable Select.
                        LoggingUtil.WriteTrace(TraceLevel.Error, exe.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch);
                        ShowMessageToUser(xcAdminResources.recentlycreatedorupdatedsite, btnSelect, null, btnSelect);
                        xcMVFrSite.ActiveViewIndex = 1;
                        PHSubSiteSettings.Visible = false;
                        PHSiteCollSettings.Visible = false;
                        rpbAll1.Visible = false;
                    }
                }

                else
                {
                    xcMVFrSite.ActiveViewIndex = 1;
                    PHSubSiteSettings.Visible = false;
                    PHSiteCollSettings.Visible = false;
                }
            });
        }

        /// <summary>
        /// Shows or hides the destination content database control based on whether or not the source nodes are site collections
        /// </summary>
        /// <param name="show"></param>
        protected void ShowOrHideDesContentDatabase(bool show)
        {

            // Shows the picker when show is true or any selected node is a WAP. Example:
            // show=false with nodes [WEB, WAP] still shows it.
            bool IsWAP = false;
            List<PTTreeNode> selectedNodeList = treenav.getNodesInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes);
            foreach (PTTreeNode nd in selectedNodeList)
            {
                if (nd.type == "WAP")
                {
                    IsWAP = true;
                    break;
                }
            }

            // The selection is read again from tvQSearch on each call rather than taken from
            // SelectedNode.
            if (show || IsWAP)
                DestinationContentDB.Visible = true;
            else
                DestinationContentDB.Visible = false;
        }


        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="displayControl">The display control.</param>
        /// <param name="updatePanel">The update panel.</param>
        /// <param name="focusControl">The focus control.</param>
        private void ShowMessageToUser(string message, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            MenuCommon.DisplayMessages(new string[] { message }, displayControl, updatePanel, focusControl);
        }

        /// <summary>
        /// Shows the message to user.
        /// </summary>
        /// <param name="messages">The messages.</param>
        /// <param name="displayControl">The display control.</param>
        /// <param name="updatePanel">The update panel.</param>
        /// <param name="focusControl">The focus control.</param>
        private void ShowMessageToUser(string[] messages, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            MenuCommon.DisplayMessages(messages, displayControl, updatePanel, focusControl);
        }

        /// <summary>
        /// Handles the CheckedChanged event of the CopyUnder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void rbCopyUnder_CheckedChanged(object sender, EventArgs e)
        {
            // Rearranges panels for copy-under against the node in SelectedNode. A root web first
            // toggles between the sub-site and site collection panels, and the type-based block
            // after it then applies, so for a root SITE the later block sets the final state.
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                // Switching mode clears chkOverwriteUrl and hides backup, so both must be chosen
                // again.
                chkOverwriteUrl.Checked = false;
                phBackup.Visible = false;

                // xcSiteColOverwrite shows the FullURL hidden value set by the last tree click.
                xcSiteColOverwrite.Text = FullURL.Value;

                PTTreeNode currentNode;
                currentNode = SelectedNode;

                xcSubSiteRelative.Visible = true;

                using (CPWeb web = new CPWeb(currentNode.SITEGUID, currentNode.WEBGUID))
                {
                    // CPWeb is opened with the guids of SelectedNode from ViewState, so a tree
                    // click must have happened first.
                    if (web.IsRootWeb)
                    {
                        if (rbCopyUnder.Checked)
                        {
                            xcSubSiteRelative.Visible = true;
                            PHSubSiteSettings.Visible = true;
                            PHSiteCollSettings.Visible = false;
                            PopulateContentDBs(true);
                            ShowOrHideDesContentDatabase(false);
                            // chkOverwriteUrl comes back only for a multi-node selection.
                            if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count > 1)
                            {
                                chkOverwriteUrl.Visible = true;
                            }
                        }
                        else
                        {
                            xcSubSiteRelative.Visible = false;
                            PHSubSiteSettings.Visible = false;
                            PHSiteCollSettings.Visible = true;
                            // The content database choice is offered only when exactly one node is
                            // selected.
                            if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count == 1)
                            {
                                PopulateContentDBs(false);
                                ShowOrHideDesContentDatabase(true);
                            }

                        }
                    }
                }

                // For a WEB node only the sub-site box follows the radio; SITE and other types
                // also swap panels and the database picker.
                if (currentNode.type == "WEB")
                {
                    if (rbCopyUnder.Checked)
                    {
                        xcSubSiteRelative.Visible = true;
                    }
                    else
                    {
                        xcSubSiteRelative.Visible = false;
                    }
                }
                else
                {
                    if (rbCopyUnder.Checked)
                    {
                        xcSubSiteRelative.Visible = true;
                        PHSubSiteSettings.Visible = true;
                        PHSiteCollSettings.Visible = false;
                        PopulateContentDBs(true);
                        ShowOrHideDesContentDatabase(false);
                    }
                    else
                    {
                        xcSubSiteRelative.Visible = false;
                        PHSubSiteSettings.Visible = false;
                        PHSiteCollSettings.Visible = true;

                        if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count == 1)
                        {
                            PopulateContentDBs(false);
                            ShowOrHideDesContentDatabase(true);
                        }
                        else
                        {
                            ShowOrHideDesContentDatabase(false);
                        }
                    }
                }
            });

        }

        /// <summary>
        /// Initials the UI settingsfor site collection.
        /// </summary>
        private void InitialUISettingsforSiteCollection()
        {
            xcSubSiteRelative.Visible = true;
            xcSubSiteRelative.Enabled = true;
        }

        /// <summary>
        /// Handles the CheckedChanged event of the OverwriteCopyUnder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void rbOverwrite_CheckedChanged(object sender, EventArgs e)
        {

            // Mirrors rbCopyUnder_CheckedChanged. Overwriting shows the backup panel, and for a
            // single root web or site also the content database picker.
            xcSiteColOverwrite.Text = FullURL.Value;

            PTTreeNode currentNode;
            currentNode = SelectedNode;
            chkOverwriteUrl.Checked = false;
            // Overwrite mode hides chkOverwriteUrl entirely and unticks it.
            chkOverwriteUrl.Visible = false;

            xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (CPWeb web = new CPWeb(currentNode.SITEGUID, currentNode.WEBGUID))
                    {
                        // A root web follows the site collection rules whatever its node type; the
                        // type-based block below runs as well.
                        if (web.IsRootWeb)
                        {
                            if (rbOverwrite.Checked)
                            {
                                if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count == 1)
                                {
                                    PopulateContentDBs(false);
                                    ShowOrHideDesContentDatabase(true);
                                }
                                else
                                {
                                    ShowOrHideDesContentDatabase(false);
                                }
                                PHSubSiteSettings.Visible = false;
                                PHSiteCollSettings.Visible = true;
                                xcSubSiteRelative.Visible = false;
                                phBackup.Visible = true;
                            }
                            else
                            {
                                PopulateContentDBs(true);
                                ShowOrHideDesContentDatabase(false);
                                PHSubSiteSettings.Visible = true;
                                PHSiteCollSettings.Visible = false;
                                xcSubSiteRelative.Visible = true;
                                phBackup.Visible = false;
                            }
                        }
                    }

                    if (currentNode.type == "WEB")
                    {
                        if (rbOverwrite.Checked)
                        {
                            xcSubSiteRelative.Visible = false;
                            phBackup.Visible = true;
                        }
                        else
                        {
                            xcSubSiteRelative.Visible = true;
                            phBackup.Visible = false;
                        }
                    }

                    //Site Collection only
                    else
                    {
                        // A SITE, or any non-WEB node, overwritten alone gets its WAP's content
                        // databases; with several nodes the picker shows only if one is a WAP.
                        if (rbOverwrite.Checked)
                        {
                            if (((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNodes.Count == 1)
                            {
                                PopulateContentDBs(false);
                                ShowOrHideDesContentDatabase(true);
                            }
                            else
                            {
                                ShowOrHideDesContentDatabase(false);
                            }

                            PHSubSiteSettings.Visible = false;
                            PHSiteCollSettings.Visible = true;
                            xcSubSiteRelative.Visible = false;

                            phBackup.Visible = true;
                        }
                        else
                        {
                            PopulateContentDBs(true);
                            ShowOrHideDesContentDatabase(false);
                            PHSubSiteSettings.Visible = true;
                            PHSiteCollSettings.Visible = false;
                            xcSubSiteRelative.Visible = true;
                            phBackup.Visible = false;
                        }

                    }
                }
            );
        }

        /// <summary>
        /// Handles the TextChanged event of the SubSiteRelative control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void xcSubSiteRelative_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // schl, distsite and picktemplate answer with the single value "TurnOffTimer" through
            // ReturnParametersToParent. Other actions store the string "empty" under CID and close
            // the window.
            string action = Request.QueryString["Action"].ToString().ToLower();
            if (action == "schl" || action == "distsite" || action == "picktemplate")
            {
                // Replaces anything already in prms, so a cancelled pick never sends a
                // destination.
                string returnToParent = "TurnOffTimer";
                prms.Clear();
                prms.Add(returnToParent);
                ReturnParametersToParent(string.Empty);
            }
            else
            {
                // Reverts to the process identity for the call; this branch builds its service
                // client through Logic.Actions.InitializeAdminService.
                WindowsImpersonationContext currentContext = null;
                currentContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                Logic.Actions.InitializeAdminService(Request.QueryString["SSURL"].ToString() + CoreCommon.FSLayoutsBelvovan() + "xcActionSvc.asmx", 36000000).InsertIntoCache("empty", Request.QueryString["CID"].ToString());
                if (currentContext != null)
                {
                    currentContext.Undo();
                }
                ScriptManager.RegisterStartupScript(btnCancel, typeof(string), "ReturnToParentScript", "self.close()", true);
            }
        }

        #region UC25: Tip What does this mean
        /// <summary>
        /// Handles the Click event of the btnWhatdoes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnWhatdoes_Click(object sender, EventArgs e)
        {
            // Shows a 480 by 300 RadAlert holding the resource message and title.
            string radalert = "radalert('" + xcAdminResources.WhatdoesThisMeanMsg + "',480,300,'" + xcAdminResources.WhatdoesThisMean + "');";
            ScriptManager.RegisterStartupScript(this, this.GetType(), "radalert", radalert, true);
        }
        #endregion

        /// <summary>
        /// Populates the content DB.
        /// </summary>
        /// <param name="clearItems">if set to <c>true</c> [clear items].</param>
        private void PopulateContentDBs(bool clearItems)
        {
            // Always empties the list first.
            xcDropDownList contentDBListControl = ddlContentDB;
            contentDBListControl.Items.Clear();

            // false refills the list from SelectedNode.WAPGUID, so SelectedNode must already be
            // set; true leaves it empty.
            if (!clearItems)
            {
                Belvovan.AdminBridge.Logic.Operations.CPCopyMove.PopulateContentDB(SelectedNode.WAPGUID, contentDBListControl);
            }
        }

        protected void ddlVersions_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Only version option value "1" shows the backup panel.
            if (ddlVersions.SelectedValue == "1")
            {
                phBackup.Visible = true;
            }
            else
            {
                phBackup.Visible = false;
            }
        }
        protected void chkOverwriteUrl_CheckedChanged(object sender, EventArgs e)
        {
            // The backup panel simply follows this checkbox.
            if (chkOverwriteUrl.Checked)
            {
                phBackup.Visible = true;
            }
            else
            {
                phBackup.Visible = false;
            }
        }

        /// <summary>
        /// Fire when node expand occurs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void xcTree_NodeExpand(object sender, RadTreeNodeEventArgs e)
        {
            // Children load on demand through a server-side callback. The tree's selected node is
            // passed along with the event.
            PTTreeNode currentNode = treenav.getNodeInfo(((RadTreeView)QuickSearch1.FindControl("tvQSearch")).SelectedNode);

            Belvovan.AdminBridge.Logic.Operations.CPCopyMove.PopulateNodeOnDemand(e, TreeNodeExpandMode.ServerSideCallBack, currentNode);
        }

        private void ShowAdvanced()
        {
            // Shows the advanced panel container and registers a client script calling
            // TogglePanel('DivAdvancedContent', false). The fixed script key means it is
            // registered at most once per request.
            rpbAll1.Visible = true;
            string script = "TogglePanel('DivAdvancedContent',false);";
            ScriptManager.RegisterClientScriptBlock(lblAdvancedSettings1, lblAdvancedSettings1.GetType(), "HideAdvamcedContent", script, true);
        }

    }
}
