/*
 * Lets a user pick SharePoint list items and folders from one source list and copy or move them
 * into a destination list. The user may run the job at once through a verification page or save it
 * as a scheduled job. The source site, web and list guids, the map of selected item ids, and the
 * destination and column-mapping settings are all kept in the base page's Properties store. Tree
 * clicks fill the grid through populateGrid, which caches a DataView per user and folder, and grid
 * events keep intItemIds current. A separate browse page returns the destination through the
 * cache, which InitializeChildParameters, UpdateUI and MapFields turn into the mapping table.
 * btnRun_Click and the schedule callback both build a MovingSiteParameters object with
 * IntializeParameters and check it with ValidateInputs, and RestoreUI replays a saved job's
 * parameters back into the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.Linq;
using Microsoft.SharePoint;
using System.Xml;
using System.IO;
using Telerik.Web.UI;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Administration;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Operations;
using galsaRio.Logic;

namespace xcAdmin
{
    /// <summary>
    /// Code-behind for the list item copy/move page. Every state property below reads and writes
    /// the inherited Properties store, under a key equal to the property's name.
    /// </summary>
    public class xcListItemCopy : Belvovan.Lib.xcPage
    {
        #region controls

        protected System.Web.UI.UpdatePanel updFarmPnl1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        /// <summary>
        /// Holds the DataView last built by populateGrid or read back from the cache in
        /// RadGrid1_NeedDataSource. populateGrid clears the old table before replacing it.
        /// </summary>
        public System.Data.DataView dt;
        public static string cacheID;
        /// <summary>
        /// Only populateGrid sets this query, scoped to the folder it fills.
        /// RadGrid1_NeedDataSource and RadGrid1_ItemCommand build their own local queries, and use
        /// them only to find the folder's guid for the cache key.
        /// </summary>
        private SPQuery spQuery;
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected Belvovan.Lib.xcTreeView xcTree;
        protected Belvovan.Lib.xcLabel lblNoRecordMessage;
        protected RadGrid RadGrid1;
        protected Belvovan.Lib.xcLabel lblTotalCount;
        protected HiddenField hdCacheID;
        protected HiddenField hdType;
        protected HiddenField hdSiteGuid;
        protected HiddenField hdWebGuid;
        protected HiddenField hdGuid;
        protected HiddenField hdDestinationUser;
        protected HiddenField hdSecurity;
        protected HiddenField hdFolderId;
        protected HiddenField hdDestinationBelvovanURL;
        protected HiddenField hdDestFarmID;
        protected HiddenField hdOvrwrtDest;
        protected HiddenField hdDestSiteURL;
        protected HiddenField hdDestBackup;
        protected HiddenField hdDestLoc;
        protected HiddenField hdRelativeDest;
        protected HiddenField hdDesGuid;
        protected HiddenField hdDestinationFields;
        protected HiddenField hdSourceFields;
        protected HiddenField hdDestListIsRootWeb;
        protected HiddenField hdDestSiteTitle;
        protected HiddenField hdDestListName;
        protected HiddenField hdDestURL;
        protected HiddenField hdServiceAccnt;
        protected PlaceHolder phRetainObjIds;
        protected Belvovan.Lib.xcLabel XcLabel3;
        protected CheckBox chkBxReatinObjIds;
        protected PlaceHolder phVersioning;
        protected Belvovan.Lib.xcLabel XcLabel10;
        protected Belvovan.Lib.xcLabel lblVersion;
        protected Belvovan.Lib.xcDropDownList ddlVersions;
        protected Belvovan.Lib.xcLabel XcLabel6;
        protected Panel Panel1;
        protected Belvovan.Lib.xcLabel lblPath;
        protected Belvovan.Lib.xcTextBox txtPath;
        protected Belvovan.Lib.xcLabel lblDstFrm;
        protected Belvovan.Lib.xcLabel XcLabel18;
        protected Belvovan.Lib.xcDropDownList ddFarmsDes;
        protected Belvovan.Lib.xcLabel XcLabel19;
        protected Belvovan.Lib.xcTextBox txtDESTURL;
        protected Belvovan.Lib.xcLabel XcLabel1;
        protected Belvovan.Lib.xcButton xcBrowseDes;
        protected Belvovan.Lib.xcLabel lblURLDes;
        protected PlaceHolder phMapping;
        protected Belvovan.Lib.xcLabel XcLabel9;
        protected Table tblControl;
        protected PlaceHolder phBackup;
        protected Belvovan.Lib.xcLabel XcLabel5;
        protected xcDelayedDelete DelayedDeleteUC;
        protected Belvovan.Lib.xcLabel lblAdvancedSettings1;
        protected Belvovan.Lib.xcCheckBox chkCompress;
        protected Belvovan.Lib.xcCheckBox chkExcludeDepend;
        protected UserCredential userCredUC;
        protected PlaceHolder phBrowseSettings;
        protected Belvovan.Lib.xcLabel XcLabel4;
        protected PlaceHolder phSecurity;
        protected Belvovan.Lib.xcLabel XcLabel8;
        protected Belvovan.Lib.xcLabel lblSecuritySett;
        protected PlaceHolder phOverwrite;
        protected Belvovan.Lib.xcLabel XcLabel2;
        protected Belvovan.Lib.xcLabel lblDestinationOverwrite;
        protected Belvovan.Lib.xcLabel XcLabel2a;
        protected Belvovan.Lib.xcLabel lblDestinationBackup;
        protected Belvovan.Lib.xcLabel XcLabel7;
        protected Belvovan.Lib.xcLabel lblDestinationBackupLoc;
        protected PlaceHolder phDestinationUser;
        protected Belvovan.Lib.xcLabel XcLabel14;
        protected Belvovan.Lib.xcLabel lblDestinationUser;

        #endregion

        #region public members...

        /// <summary>
        /// Destination settings and field lists chosen on the browse page. The getter creates an
        /// empty object when none is stored, so callers never see null here.
        /// InitializeChildParameters replaces it with the deserialized browse result, and RestoreUI
        /// replaces it with a fresh object before filling it from a saved job.
        /// </summary>
        public xcAdmin.Logic.xcCopyMoveListItemParams MappedFieldsObject
        {
            get
            {
                if (base.Properties["MappedFieldsObject"] == null)
                    base.Properties["MappedFieldsObject"] = new xcAdmin.Logic.xcCopyMoveListItemParams();
                return (xcAdmin.Logic.xcCopyMoveListItemParams)base.Properties["MappedFieldsObject"];
            }
            set { base.Properties["MappedFieldsObject"] = value; }
        }
        /// <summary>
        /// Base URL of the destination's browse pages without the page name. xcBrowseDes_Click or
        /// RestoreUI sets it. An unset value reads as an empty string, never null, so it can be
        /// passed straight to ValidateInputs and the parameter object.
        /// </summary>
        public string DestinationBelvovanUrl
        {
            get {
                if (base.Properties["DestinationBelvovanUrl"] == null)
                    base.Properties["DestinationBelvovanUrl"] = "";
                return (string)base.Properties["DestinationBelvovanUrl"]; }
            set { base.Properties["DestinationBelvovanUrl"] = value; }
        }
        /// <summary>
        /// Guard that makes jobSchedule_AfterLoad restore a saved job's controls only once per
        /// page, even though the AfterLoad event fires on every load.
        /// </summary>
        public bool ControlsDeserialized
        {
            get {
				if (base.Properties["ControlsDeserialized"] == null)
                    base.Properties["ControlsDeserialized"] = false;
                return (bool)base.Properties["ControlsDeserialized"]; }
            set { base.Properties["ControlsDeserialized"] = value; }
        }
        /// <summary>
        /// A plain auto-property, not kept in Properties, so it starts null for each new page
        /// instance. MakeSureSelectedFolderIsNotNull and getSPFolder set it again from the tree
        /// selection before the folder is needed.
        /// </summary>
        public SPFolder SelectedFolder { get; set; }
        /// <summary>
        /// The selected tree node, stored as a PTTreeNode. SetupUI sets it from the first node of
        /// the master's selection.
        /// </summary>
        public PTTreeNode SelectedNode
        {
            get { if (base.Properties["SelectedNode"] != null)
                    return (PTTreeNode)base.Properties["SelectedNode"]; return null; }
            set { base.Properties["SelectedNode"] = value; }
        }
        /// <summary>
        /// Set at the start of every Page_PreRender. populateGrid uses it in the grid cache key,
        /// while RadGrid1_NeedDataSource and RadGrid1_ItemCommand build the same key from
        /// SPAccessC.GetUserName(), so the keys match only because both come from that same call.
        /// </summary>
        public string CurrentUser
        {
            get { if (base.Properties["CurrentUser"] != null)
                    return (string)base.Properties["CurrentUser"];
                return null; }
            set { base.Properties["CurrentUser"] = value; }
        }
        public string useMVC { get { return CoreCommon.isMVC.ToString().ToLower(); } }

        /// <summary>
        /// guid of selected site in tree view
        /// </summary>
        public Guid SiteGuid
        {
            get { if (base.Properties["SiteGuid"] != null)
                    return (Guid)base.Properties["SiteGuid"];
                return Guid.Empty; }
            set { base.Properties["SiteGuid"] = value; }
        }
        /// <summary>
        /// guid of selected web in tree view
        /// </summary>
        public Guid WebGuid
        {
            get { if (base.Properties["WebGuid"] != null)
                    return (Guid)base.Properties["WebGuid"];
                return Guid.Empty; }
            set { base.Properties["WebGuid"] = value; }
        }
        /// <summary>
        /// guid of selected list in tree view
        /// </summary>
        public Guid ListGuid
        {
            get { if (base.Properties["ListGuid"] != null)
                    return (Guid)base.Properties["ListGuid"];
                return Guid.Empty; }
            set { base.Properties["ListGuid"] = value; }
        }
        /// <summary>
        /// columns shown in the grid
        /// </summary>
        public List<Logic.GridColumns> ColumnNames
        {
            get { if (base.Properties["ColumnNames"] != null)
                    return (List<xcAdmin.Logic.GridColumns>)base.Properties["ColumnNames"];
                return null; }
            set { base.Properties["ColumnNames"] = value; }
        }
        
        /// <summary>
        /// The selection map. Each key is a list item ID, and each value is the List&lt;int&gt;
        /// that ParentFolderNodeIds built for the folder open in the tree when the item was picked.
        /// The value is typed Object and cast back to List&lt;int&gt; wherever it is read. For
        /// example, item 12 picked while folder node 5 (under the root) is open is stored as 12
        /// -&gt; [5, -1]. The map stays null until the first selection handler creates it.
        /// </summary>
        public Dictionary<int, Object> intItemIds
        {
            get { if (base.Properties["intItemIds"] != null)
                    return (Dictionary<int, Object>)base.Properties["intItemIds"];
                return null; }
            set { base.Properties["intItemIds"] = value; }
        }
        #endregion


        #region protected bindings

        /// <summary>
        /// Typed access to the master page. The button and tree-builder properties below forward to
        /// its controls, so these resolve only after the master is attached.
        /// </summary>
        protected xcAdminActions myMaster { get { return (xcAdminActions)this.Master; } }
        protected Belvovan.Lib.xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected Belvovan.Lib.xcButton btnRun { get { return myMaster.btnRun; } }
        protected Belvovan.Lib.xcButton btnReset { get { return myMaster.btnReset; } }
        protected TreeBuilder TreeBuilder1 { get { return myMaster.TreeBuilderMaster; } }


        #endregion



        //initial load of the page
        //always check for the status of the current page and ajax control..
        private void Page_PreRender(object sender, EventArgs e)
        {
            // CurrentUser is refreshed on every request, postbacks included, because populateGrid
            // builds its cache key from it.
            CurrentUser = SPAccessC.GetUserName();
            String connectedUser = SPAccessC.GetUserName();

      if (!IsPostBack)
      {
        String Helplink = "";
        // Action "0" or "3" means a copy: the delayed-delete/backup panel is hidden. Any other
        // value, including a missing Action, shows the move title and the backup panel.
        // IntializeParameters later reads phBackup.Visible to choose CopyObjects or DeleteObjects,
        // so this visibility decides the job type.
        if (Request.QueryString["Action"] == "0" || Request.QueryString["Action"] == "3")
        {
          phBackup.Visible = false;
          Helplink = Resources.Help.CopyListItem;

          myMaster.SetTitle(Belvovan.CommonCore.xcAdminResources.CopyListItems);
          Page.Title = Belvovan.CommonCore.xcAdminResources.CopyListItems;
        }
        else
        {
          phBackup.Visible = true;
          myMaster.SetTitle(Belvovan.CommonCore.xcAdminResources.MoveListItems);
          Page.Title = Belvovan.CommonCore.xcAdminResources.MoveListItems;
          Helplink = Resources.Help.MoveListItem;

          (DelayedDeleteUC.FindControl("chkBackup") as Belvovan.Lib.xcCheckBox).Text = Belvovan.CommonCore.xcAdminResources.BackupSiteBeforeDeleteListItems;
        }

        myMaster.HelpLink = Helplink;

        // With SiteUI=true the tree is locked to list mode, with no mixed sites and lists, and the
        // picker opens at once. SetupUI is skipped, so no source list is loaded until the
        // SelectionChanged handler wired in Page_Load runs SetupUI.
        if (Request.QueryString["SiteUI"] == "true")
        {
          myMaster.Selection.EnableListCheckboxes = false;
          myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";
          myMaster.Selection.TreeBuilder.QuickSearch.trv.Mode = "LIST";
          myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";

          myMaster.Selection.Mode = "LIST";

          myMaster.Selection.TreeBuilder.QuickSearch.chkExpand.Visible = false;
          myMaster.Selection.TreeBuilder.SetMode("LIST");
          myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = false;
          myMaster.Selection.TreeBuilder.trvTB.allowMixedTypes = false;

          myMaster.Selection.btnPicker_Click(this, null);

          myMaster.Selection.TreeBuilder.ClearTargetMenu();
        }
        else SetupUI(sender, e);
      }
        }

        private void SetupUI(object sender, EventArgs e)
        {
            // Only the first selected node is used, and its guid is taken as the source list's id.
            // The selection must hold at least one node.
            List<PTTreeNode> Nodelists = xcAdmin.Logic.MenuCommon.GetSelection(this);
            SelectedNode = Nodelists[0];
            ListGuid = SelectedNode.guid;
            WebGuid = SelectedNode.WEBGUID;
            SiteGuid = SelectedNode.SITEGUID;
            // The list-dependent UI loads only when the node carries a web guid. Otherwise the
            // guids are stored but the versioning panel, the checkbox defaults and the grid
            // columns are left unset.
            if (WebGuid != System.Guid.Empty)
            {
                InitialUILoad();
                PopulateCoulmnNames();
                updFarmPnl1.Update();
            }
        }

        
        private void Page_Load(object sender, EventArgs e)
        {

      
            //I don't know why but when I try to set master page properties in page initialize they don't get initialized at that time. So I call them again here...
            xcAdmin.Logic.MenuCommon.PageLoad(this, false);

            // List mode is forced on every request, not only the first load, so postbacks keep the
            // tree limited to lists.
            TreeBuilder1.QuickSearch.SetMode("LIST");
            TreeBuilder1.trvTB.Mode = "LIST";

            // Opens the selection panel and turns on scheduling and item choice on the first load
            // only. Postbacks keep the master's state.
            if (!IsPostBack)
            {
                myMaster.IsSelectionPanelExpanded = true;
                myMaster.isSchedulingAvailable = true;
                myMaster.Selection.ChooseItems = true;
                // cacheID is static, so every request to this page shares one value. Each new
                // non-postback load replaces it with a new guid without dashes; the key the browse
                // page and InitializeChildParameters use is this page's copy in ViewState, and the
                // static ChildPageParameters reads the copy in the cookie. Both copies take this
                // load's own guid, not the shared field that another request may have replaced.
                string newCacheID = System.Guid.NewGuid().ToString().Replace("-", "");
                cacheID = newCacheID;
                ViewState["xcListItemCopyCacheID"] = newCacheID;
                Response.Cookies.Add(new HttpCookie("xcListItemCopyCacheID", newCacheID) { HttpOnly = true });

            }
          
            //We don't want cancel button here..Only Next
            this.btnCancel.Visible = false;
            this.btnReset.Visible = false;
            // Event subscriptions live only as long as the page instance, so these handlers have
            // to be attached again on every request, postbacks included.
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.scheduleControl.getParmsXML += new ScheduleMaint.getParmsDelegate(scheduleControl_ValidateParameters);
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SetupUI);

           
            // With no source web chosen yet, only the destination farm dropdown and the temporary
            // path are prepared. btnRun_Click is not attached in this branch.
            if (WebGuid == System.Guid.Empty)
            {
                List<RadComboBoxItem> ddItems = xcAdmin.Logic.MenuCommon.GetFarms4DD(false);
                CPCopyMove.SelectionInitialUI(ddFarmsDes, txtDESTURL, ddItems);

                // The temporary path defaults to the Path attribute of the user's saved
                // TEMPORARYLOCATION record, which InsertPersonalInfo writes on each run or
                // schedule. If that record is missing or blank, the TEMPLOCATION app setting is
                // used.
                XmlDocument personalInfo = quaveRex.Logic.CommonProcessing.CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "TEMPORARYLOCATION");
                if (personalInfo != null)
                {
                    this.txtPath.Text = personalInfo.DocumentElement.Attributes["Path"].Value;
                }
                if (this.txtPath.Text.Trim() == "")
                {
                    this.txtPath.Text = LibCommon.getAppSettings("TEMPLOCATION");
                }
            }
            else
            {
                // Page validators are bypassed for Run. btnRun_Click checks
                // myMaster.GenericallyValidated itself.
                this.btnRun.CausesValidation = false;      
                this.btnRun.Click += new EventHandler(btnRun_Click);

                // The mapping table's rows and dropdowns are added in code, so they must be
                // rebuilt on every load. Without this, the posted dropdown values and their
                // SelectedIndexChanged events would have no matching controls.
                if (MappedFieldsObject.DestinationFieldsList != null && MappedFieldsObject.DestinationFieldsList.Count > 0)
                {                    
                    MapFields(MappedFieldsObject);
                }
                if (!IsPostBack)
                {
                    myMaster.isSchedulingAvailable = true;
                    List<RadComboBoxItem> ddItems = xcAdmin.Logic.MenuCommon.GetFarms4DD(false);
                    this.ddFarmsDes.Items.Clear();
                    CPCopyMove.SelectionInitialUI(ddFarmsDes, txtDESTURL, ddItems);
                    XmlDocument personalInfo = quaveRex.Logic.CommonProcessing.CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "TEMPORARYLOCATION");
                    if (personalInfo != null)
                    {
                        this.txtPath.Text = personalInfo.DocumentElement.Attributes["Path"].Value;
                    }
                    if (this.txtPath.Text.Trim() == "")
                    {
                        this.txtPath.Text = LibCommon.getAppSettings("TEMPLOCATION");
                    }
                    // Maps Action to the schedule job code: "0"/"3" -> CopyListItem, "1"/"4" ->
                    // MoveListItem. Any other value leaves sJobCode as it was. Selection_AfterLoad
                    // repeats the same mapping.
                    if (Request.QueryString["Action"] != null)
                    {
                        string mode = Request.QueryString["Action"].ToString().ToLower();
                        switch (mode)
                        {
                            case "0":
                            case "3":
                                myMaster.scheduleControl.sJobCode = "CopyListItem";
                                break;
                            case "1":
                            case "4":
                                myMaster.scheduleControl.sJobCode = "MoveListItem";
                                break;

                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// used to restore a previously submitted job...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Fires after the schedule form loads. When a saved job is opened for editing, its
            // stored parameter XML is replayed into the page once.
            myMaster.Selection.EnableSelectionGrid(true);
            if (!IsPostBack)
            {
                if (myMaster.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
                {
                    galsaRio.Logic.SiteActions.MovingSiteParameters param = CoreCommon.DeserializeXMLToObject<galsaRio.Logic.SiteActions.MovingSiteParameters>(myMaster.jobSchedule.parmXML);
                    RestoreUI(param);
                    ControlsDeserialized = true;

                    // For a job with code DeleteSourceListItem, Run, the path box, the destination
                    // controls and the delete-days box are disabled.
                    // scheduleControl_ValidateParameters then only refreshes the action and backup
                    // fields of the stored parameters.
                    if (myMaster.jobSchedule.scheduleData.sJobCode == "DeleteSourceListItem")
                    {
                        this.btnRun.Visible = false;
                        this.txtPath.Enabled = false;
                        this.ddFarmsDes.Enabled = false;
                        this.xcBrowseDes.Enabled = false;
                        (DelayedDeleteUC.FindControl("txtDeleteDays") as Belvovan.Lib.xcTextBox).Enabled = false;

                    }
                }
            }
        }

        

        /// <summary>
        /// gets a call from the schedule control to get the parameters of this job..
        /// </summary>
        void scheduleControl_ValidateParameters(object sender, Logic.scheduleEventArgs e)
        {
            
            // Supplies the job's parameter XML to the schedule control. Any exception, whether
            // from the destination check, IntializeParameters or ValidateInputs, is logged, shown
            // next to Run, and reported back as e.isGood = false. The order matters: the
            // parameters are built before ValidateInputs runs, so a missing item selection
            // surfaces from IntializeParameters first.
            try
            {
                if (string.IsNullOrEmpty(lblURLDes.Text))
                {
                    throw new Exception(Belvovan.CommonCore.xcAdminResources.YouMustSelectADestination);
                    
                }
                if (myMaster.jobSchedule.scheduleData.sJobCode != "DeleteSourceListItem")
                {

                    galsaRio.Logic.SiteActions.MovingSiteParameters param = IntializeParameters();

                    if (userCredUC.Validate())
                    {
                        param.UseCustomCredential = true;
                        string credentials = string.Empty;
                        ActDirGroupUserSupport.Encrypt(userCredUC.Doamin + @"\" + userCredUC.UserLogin + @"\" + userCredUC.UserPassword, ref credentials);
                        param.CustomCredential = credentials;
                    }
                    else
                    {
                        param.UseCustomCredential = false;
                    }

                    // These titles and URLs are stored HTML-encoded in the job XML. Anything
                    // reading them back from the saved job gets the encoded text.
                    param.SourceTitle = HttpUtility.HtmlEncode(param.SourceTitle);
                    param.DestinationSiteTitle = HttpUtility.HtmlEncode(param.DestinationSiteTitle);
                    param.DestionationSiteURL = HttpUtility.HtmlEncode(param.DestionationSiteURL);
                    param.SourceSiteURL = HttpUtility.HtmlEncode(param.SourceSiteURL);
                    param.SourceServerRelativeUrl = HttpUtility.HtmlEncode(param.SourceServerRelativeUrl);

                    string parms = CoreCommon.SerializeObjectToXML(param, param.GetType());
                    // If the serialized text does not start with '<', exactly one leading
                    // character is removed before the XML is stored.
                    if (parms[0] != '<')
                        parms = parms.Remove(0, 1);

                    myMaster.scheduleControl.parmXML = parms;
                }
                else
                {
                    // For the delete step of a job, the stored parameters are reused as they are.
                    // Only the action is switched to DeleteObjects and the backup choice and
                    // location are refreshed from the delayed-delete control.
                    galsaRio.Logic.SiteActions.MovingSiteParameters param = CoreCommon.DeserializeXMLToObject<galsaRio.Logic.SiteActions.MovingSiteParameters>(myMaster.jobSchedule.parmXML);
                    param.Action = galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.DeleteObjects;
                    param.BackupBeforeDelete = DelayedDeleteUC.Backup;
                    param.BackupFileLocation = DelayedDeleteUC.BackupLocation;

                    string parms = CoreCommon.SerializeObjectToXML(param, param.GetType());
                    if (parms[0] != '<')
                        parms = parms.Remove(0, 1);

                    myMaster.scheduleControl.parmXML = parms;

                }
                // Validation runs after parmXML is set, but a throw here still leaves e.isGood
                // false through the catch. On success, the temporary path is saved for the user
                // and the current selection is serialized alongside the parameters.
                ValidateInputs();
                InsertPersonalInfo();
                myMaster.scheduleControl.selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(myMaster.getSelection());
            }
            catch (Exception x)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, x.ToString(), CPCopyMove.SiteActionsSwitch, 1120);
                ShowMessageToUser(x.Message, this.btnRun, myMaster.updButtons, this.btnRun);
                e.isGood = false;
                return;
            }
            e.isGood = true;
           

        }


        void Selection_AfterLoad(object sender, EventArgs e)
        {
            // Every time the selection control loads, the schedule form is reset to Insert mode
            // under the "Action" parent mode. This means a fresh schedule is created unless
            // jobSchedule_AfterLoad later switches to Update.
            myMaster.isSchedulingAvailable = true;
            myMaster.jobSchedule.ParentActionMode = "Action";
            myMaster.jobSchedule.FormMaintMode = "Insert";
            
            if (Request.QueryString["Action"] != null)
            {
                String mode = Request.QueryString["Action"].ToString().ToLower();
                switch (mode)
                {
                    case "0":
                    case "3":
                        myMaster.scheduleControl.sJobCode = "CopyListItem";
                        break;
                    case "1":
                    case "4":
                        myMaster.scheduleControl.sJobCode = "MoveListItem";
                        break;
                   
                }
            }
        }

        /// <summary>
        /// on post back select previously selcected nodes based on the session
        /// </summary>
        /// <param name="nd"></param>
        private void SelectNode(RadTreeNode nd, String nodeId)
        {
            // Depth-first search of the tree for a node whose Value equals nodeId, which RestoreUI
            // passes as a folder unique id. Each node visited is expanded, and the match is marked
            // both selected and checked. The return leaves only the current level, so the calling
            // levels go on scanning their remaining children.
            if (nd.Nodes != null)
            {
                nd.Expanded = true;
                foreach (RadTreeNode node in nd.Nodes)
                {

                    if (node.Value == nodeId)
                    {
                        node.Selected = true;
                        node.Checked = true;
                        return;
                    }

                    SelectNode(node, nodeId);

                }
            }
        }

        /// <summary>
        /// used from a published job - sets up the UI from the saved XML paramater list
        /// </summary>
        private void RestoreUI(galsaRio.Logic.SiteActions.MovingSiteParameters param)
        {
            // Replays a saved job into the page. It restores the destination farm dropdown,
            // reopens the source list from the first selected node, reselects and loads the saved
            // folder, rebuilds the selection map from the saved item ids, and copies the
            // destination settings into MappedFieldsObject and the controls. UpdateUI then shows
            // the summary.
            MappedFieldsObject = new xcAdmin.Logic.xcCopyMoveListItemParams();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (intItemIds == null)
                    intItemIds = new Dictionary<int, Object>();
                Dictionary<int, List<int>> dicItems = new Dictionary<int, List<int>>();
                CPCopyMove.ScheduleRestoreUIDestinationFarmDropDown(ddFarmsDes, param, txtDESTURL);
                
                List<PTTreeNode> ndList = myMaster.getSelection();
                SPList list;
                // get list GUID from selected Node GUID from web GUID
                using (SPSite oSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {

                    using (SPWeb oWeb = oSite.OpenWeb(ndList[0].WEBGUID))

                    {
                        list = oWeb.Lists[ndList[0].guid];
                        SiteGuid = oSite.ID;
                        WebGuid = oWeb.ID;
                        ListGuid = list.ID;

                        // The folder's grid is loaded only when a folder was saved. getSPFolder
                        // sets SelectedFolder, which populateGrid then scopes its query to.
                        if (!param.SelectedFolderID.Equals(System.Guid.Empty))
                        {
                            SelectNode(xcTree.Nodes[0], param.SelectedFolderID.ToString());
                            getSPFolder(oWeb.Lists[ListGuid].RootFolder, param.SelectedFolderID);
                            populateGrid(SelectedFolder);
                        }
                        // Saved items are looked up by unique id, and any that can't be resolved
                        // are skipped by the empty catch. Folders are left to the loop below.
                        // Every restored item gets the parent chain of the tree node currently
                        // selected, not its own folder's chain. An id already in the map is not
                        // added again.
                        foreach (galsaRio.Logic.SiteActions.xcListItems itemguid in param.ListItems)
                        {
                            try
                            {
                                SPListItem myListItem = list.GetItemByUniqueId(itemguid.ItemId);
                                //only items that are not folders are handled here
                                if (myListItem.Folder == null)
                                {
                                    List<int> ItemIds = new List<int>();
                                    if (xcTree.SelectedNode != null)
                                        ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);
                                    if (!intItemIds.ContainsKey(myListItem.ID))
                                    {
                                        intItemIds.Add(myListItem.ID, ItemIds);
                                        dicItems.Add(myListItem.ID, ItemIds);
                                    }

                                }
                            }
                            catch { continue; }
                        }
                        //including folders 
                        foreach (SPListItem item in list.Folders)
                        {
                            // Folders are matched by comparing every list folder with every saved
                            // id. This costs folders times saved items comparisons, and each match
                            // is added to both intItemIds and dicItems.
                            foreach (galsaRio.Logic.SiteActions.xcListItems itemguid in param.ListItems)
                            {
                                if (itemguid.ItemId == item.UniqueId)
                                {
                                    List<int> ItemIds = new List<int>();
                                    if (xcTree.SelectedNode != null)
                                        ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);
                                    if (!intItemIds.ContainsKey(item.ID))
                                    {
                                        intItemIds.Add(item.ID, ItemIds);
                                        dicItems.Add(item.ID, ItemIds);
                                    }
                                }
                            }
                        }
                    }
                }
                // The rebuilt map is also handed to the selection control as DirectItemsStorage.
                // IntializeParameters copies it back into intItemIds when that map is empty.
                if (intItemIds.Count > 0)
                {
                    myMaster.Selection.DirectItemsStorage = dicItems;
                }

                // For a different farm, a new random guid is stored. IntializeParameters only
                // tests whether sDestinationFarmId equals the current farm id, so any value other
                // than that id reproduces IsDestinationFarmSame = false.
                if (param.IsDestinationFarmSame)
                {
                    MappedFieldsObject.sDestinationFarmId = SPContext.Current.Site.WebApplication.Farm.Id.ToString();
                }
                else
                {
                    MappedFieldsObject.sDestinationFarmId = System.Guid.NewGuid().ToString();
                }
                // DestinationSiteGuidListItems holds the site guid when the destination is a root
                // web, and the web guid otherwise. IntializeParameters reads sSiteGuid or sWebGuid
                // back the same way.
                if (param.IsDestinationRootWeb)
                {
                    MappedFieldsObject.bIsRootWeb = true;
                    MappedFieldsObject.sSiteGuid = param.DestinationSiteGuidListItems.ToString();
                }
                else
                {
                    MappedFieldsObject.bIsRootWeb = false;
                    MappedFieldsObject.sWebGuid = param.DestinationSiteGuidListItems.ToString();
                }
                // This value is replaced a few lines below by DestionationObjectGuid.
                MappedFieldsObject.sNodeGuid = param.CopyListItemDestListId.ToString();
                if (param.CopyListItemDestFolderId != System.Guid.Empty)
                    MappedFieldsObject.sDestinationFolderId = param.CopyListItemDestFolderId.ToString();
                if (param.IsRetainObjectIdsAvaliable)
                {
                    phRetainObjIds.Visible = true;
                    if (param.RetainObjectIds)
                        chkBxReatinObjIds.Checked = true;
                    else
                        chkBxReatinObjIds.Checked = false;
                }
                else
                {
                    phRetainObjIds.Visible = false;
                    chkBxReatinObjIds.Checked = false;

                }

                txtPath.Text = param.FileLocation;

                
                MappedFieldsObject.sDestinationUser = param.ADDestinationUserName;
                MappedFieldsObject.bCopyListSecurity = param.IncludeSecurity == Microsoft.SharePoint.Deployment.SPIncludeSecurity.All ? true : false;
                // The destination list's guid is kept in the mapping object, so ListGuid still
                // refers to the source list.
                MappedFieldsObject.sNodeGuid = param.DestionationObjectGuid.ToString();
                MappedFieldsObject.sDestinationRelativeUrl = param.DestinationRelativeURL;
                // sDestinationSiteUrl is assigned twice. The DestionationSiteURL value set two
                // lines below is the one that stays.
                MappedFieldsObject.sDestinationSiteUrl = param.DestionationSiteFullURL;
                DestinationBelvovanUrl = param.DestionationFarmBelvovanURL;
                MappedFieldsObject.sDestinationSiteUrl = param.DestionationSiteURL;

                // Turns the import version into the code IntializeParameters reads back: Overwrite
                // -> "1", Append -> "0", anything else -> "2". IntializeParameters maps "2" to
                // Ignore.
                if (param.ImportVersion == Microsoft.SharePoint.Deployment.SPUpdateVersions.Overwrite)
                    MappedFieldsObject.sDestinationOverwrite = "1";
                else if (param.ImportVersion == Microsoft.SharePoint.Deployment.SPUpdateVersions.Append)
                    MappedFieldsObject.sDestinationOverwrite = "0";
                else
                    MappedFieldsObject.sDestinationOverwrite = "2";

                // Selects the version item by position: All -> 0, CurrentVersion -> 1, LastMajor
                // -> 2, LastMajorAndMinor -> 3. IntializeParameters reads the choice back through
                // SelectedValue.
                if (param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.All)
                {
                    ddlVersions.Items[0].Selected = true;
                }
                if (param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.CurrentVersion)
                {
                    ddlVersions.Items[1].Selected = true;
                }
                if (param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajor)
                {
                    ddlVersions.Items[2].Selected = true;
                }
                if (param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajorAndMinor)
                {
                    ddlVersions.Items[3].Selected = true;
                }
                // The versioning panel's visibility also feeds IsVersioningAvaliableAtSrc on the
                // next IntializeParameters call.
                phVersioning.Visible = param.IsVersioningAvaliableAtSrc;
                MappedFieldsObject.bBackupDestination = param.DestinationBackup;
                MappedFieldsObject.sBackupLocation = param.DestinationBackupFileLocation;

                // phBackup must be set here because IntializeParameters chooses CopyObjects or
                // DeleteObjects from its visibility. A move also restores the delayed-delete days,
                // location and backup flag.
                if (param.Action == galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.CopyObjects)
                {
                    myMaster.SetTitle(Belvovan.CommonCore.xcAdminResources.CopyListItems);
                    phBackup.Visible = false;

                }
                else
                {
                    myMaster.SetTitle(Belvovan.CommonCore.xcAdminResources.MoveListItems);
                    phBackup.Visible = true;
                    DelayedDeleteUC.Days = param.BackupDays;
                    DelayedDeleteUC.BackupLocation = param.BackupFileLocation;
                    DelayedDeleteUC.Backup = param.BackupBeforeDelete;
                }
                // The destination URL label doubles as the "destination chosen" flag. Run and
                // scheduling refuse to continue while it is empty.
                lblURLDes.Text = Microsoft.Security.Application.Encoder.HtmlEncode(MappedFieldsObject.sDestinationSiteUrl);

                chkCompress.Checked = param.Compress;
                chkExcludeDepend.Checked = param.ExcludeDependencies;
                if (param.MappedListItems != null && param.MappedListItems.Length != 0)
                {
                    RestoreMappedFields(param.MappedListItems);
                }
                UpdateUI();
            
            });
        }

        //UI Updation while during final submission
        private void UpdateUI()
        {
            
            // Fills the summary labels from MappedFieldsObject after a restore. An empty overwrite
            // code hides the overwrite panel, and IntializeParameters then treats destination
            // backup as off because it requires phOverwrite.Visible.
            phBrowseSettings.Visible = true;
            lblDestinationUser.Text = Microsoft.Security.Application.Encoder.HtmlEncode(MappedFieldsObject.sDestinationUser);
            // Codes: "0" append as a newer version, "1" overwrite, "2" ignore. The backup yes/no
            // and the backup location appear only inside this panel.
            if (MappedFieldsObject.sDestinationOverwrite.ToLower() != "")
            {
                phOverwrite.Visible = true;
                if (MappedFieldsObject.sDestinationOverwrite == "0")
                    lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Appendsaveasanewerversion;
                if (MappedFieldsObject.sDestinationOverwrite == "1")
                    lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Overwrite;
                if (MappedFieldsObject.sDestinationOverwrite == "2")
                    lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Ignore;
                if (MappedFieldsObject.bBackupDestination == true)
                    lblDestinationBackup.Text = Belvovan.CommonCore.xcAdminResources.yes;
                else
                    lblDestinationBackup.Text = Belvovan.CommonCore.xcAdminResources.no;
                lblDestinationBackupLoc.Text = Microsoft.Security.Application.Encoder.HtmlEncode(MappedFieldsObject.sBackupLocation);
            }
            else
            {
                phOverwrite.Visible = false;
            }
            if (MappedFieldsObject.bCopyListSecurity == true)
                lblSecuritySett.Text = Belvovan.CommonCore.xcAdminResources.yes;
            else
                lblSecuritySett.Text = Belvovan.CommonCore.xcAdminResources.no;
        }


        /// <summary>
        /// Initial UI Load
        /// </summary>
        protected void InitialUILoad()
        {
            // Shows the version choices only when the source list has versioning enabled. The
            // compress box defaults to checked unless the COMPRESS setting is "false" in any case.
            // The exclude-dependencies box defaults to checked only when COPYMOVEDEPC is "true" in
            // any case.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite oSite = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(false)))
                {

                    using (SPWeb oWeb = oSite.OpenWeb(WebGuid))
                    {
                        if (oWeb.Lists[ListGuid].EnableVersioning)
                        {
                            phVersioning.Visible = true;
                        }
                        else
                        {
                            phVersioning.Visible = false;
                        }
                    }
                }

                if (LibCommon.getAppSettings("COMPRESS").ToLower() != "false")
                    this.chkCompress.Checked = true;
                else
                    this.chkCompress.Checked = false;

                if (LibCommon.getAppSettings("COPYMOVEDEPC").ToLower() != "true")
                    this.chkExcludeDepend.Checked = false;
                else
                    this.chkExcludeDepend.Checked = true;
            
            });
        }


       
        
        /// <summary>
        /// Perform the Site Copy Or Move operation
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            // Runs the job at once. Order: generic validation, destination chosen, save personal
            // info, sync the grid's selection into intItemIds, build the parameters, validate,
            // attach credentials, then cache everything and open the verification page. Errors
            // from any step are logged and shown next to Run.
            if (!myMaster.GenericallyValidated)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(lblURLDes.Text))
                {
                    ShowMessageToUser(Belvovan.CommonCore.xcAdminResources.YouMustSelectADestination, this.btnRun, myMaster.updButtons, this.btnRun);
                    return;
                }
                // GridAllSelectAndUnselect must run before IntializeParameters, because the
                // parameters take their item list from intItemIds.
                InsertPersonalInfo();
                GridAllSelectAndUnselect();
                galsaRio.Logic.SiteActions.MovingSiteParameters param = IntializeParameters();
                ValidateInputs();
                
                if (userCredUC.Validate())
                {
                    param.UseCustomCredential = true;
                    string credentials = string.Empty;
                    ActDirGroupUserSupport.Encrypt(userCredUC.Doamin + @"\" + userCredUC.UserLogin + @"\" + userCredUC.UserPassword, ref credentials);
                    param.CustomCredential = credentials;
                }
                else
                {
                    param.UseCustomCredential = false;
                }
                
                if (param != null)
                {
                    // IntializeParameters has just called GetNewTaskID, so these keys use the new
                    // task id. For task id "t1", the parameters go under
                    // "ActionDataCopyMoveListItem_t1" and the selection XML under
                    // "SActionDataCopyMoveListItem_t1". The verification page receives the first
                    // key as its TaskID.
                    String paramCacheKey = "ActionDataCopyMoveListItem_" + myMaster.TaskID;
                    String parentPageCacheKey = "S" + paramCacheKey;
                    String selectionXML = xcAdmin.Logic.xcSchedule.SerializeSelection(myMaster.getSelection());
                    xcCache.StoreCacheObject(param, paramCacheKey, CoreCommon.GetUIChacheExpiration());
                    xcCache.StoreCacheObject(selectionXML, parentPageCacheKey, CoreCommon.GetUIChacheExpiration());
                    ScriptManager.RegisterStartupScript(this.Master.FindControl("updButtonsMaster"), typeof(String), "alertScript",
                        "Verify('xcSitePropertiesVerify.aspx?TaskID=" + paramCacheKey + "');", true);
                }
            }
            catch (Exception x)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, x.ToString(), CPCopyMove.SiteActionsSwitch, 1121);            
                ShowMessageToUser(x.Message, this.btnRun, myMaster.updButtons, this.btnRun);
            }
        }

        /// <summary>
        /// post a message to the user
        /// </summary>
        /// <param name="message"></param>
        /// <param name="displayControl"></param>
        /// <param name="updatePanel"></param>
        /// <param name="focusControl"></param>
        private void ShowMessageToUser(String message, WebControl displayControl, UpdatePanel updatePanel, WebControl focusControl)
        {
            // Wraps a single message in an array for the array overload.
            ShowMessageToUser(new String[] { message }, displayControl, updatePanel, focusControl);
        }

        /// <summary>
        /// post messages to the user
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="displayControl"></param>
        /// <param name="updatePanel"></param>
        /// <param name="focusControl"></param>
        private void ShowMessageToUser(String[] messages, WebControl displayControl, UpdatePanel updatePanel,WebControl focusControl)
        {
            xcAdmin.Logic.MenuCommon.DisplayMessages(messages, displayControl, updatePanel, focusControl);
        }

        // As user selected on another Farm URL, it has  to update Destination url text box to the selected farm url.
        protected void ddFarmsDes_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Copies the chosen farm's value into the destination URL box, HTML-encoded.
            // xcBrowseDes_Click later builds the browse URL from that text.
            txtDESTURL.Text = Microsoft.Security.Application.Encoder.HtmlEncode(ddFarmsDes.SelectedValue);
        }

       
        /// <summary>
        /// Store Mapped Columns
        /// </summary>
        /// <param name="param"></param>
        protected void StoreMappedColumns(galsaRio.Logic.SiteActions.MovingSiteParameters param)
        {
            // Turns the mapping table into pairs of [source, destination] fields on the
            // parameters. Row 0 is the header from MapFields and is skipped, so a table with a
            // header and 3 field rows gives an array of 3 pairs. Nothing is stored when the
            // mapping panel is hidden or holds only the header.
            if (phMapping.Visible && tblControl.Rows.Count > 1)
            {
                param.MappedListItems = (new galsaRio.Logic.SiteActions.xcMappedListItems[tblControl.Rows.Count - 1][]);
                bool fsrtRow = true;
                int i = 0;
                foreach (TableRow row in tblControl.Rows)
                {
                    if (fsrtRow)
                    {
                        fsrtRow = false;
                        continue;
                    }
                    TableCell sTcell = row.Cells[0];
                    TableCell dTcell = row.Cells[1];
                    // Each row must have been built by MapFields. The source label's ID is the
                    // field guid and its InternalName attribute the internal name. Its Text is the
                    // HTML-encoded title, which RestoreMappedFields decodes again.
                    Belvovan.Lib.xcLabel sLb = (Belvovan.Lib.xcLabel)sTcell.Controls[0];
                    Belvovan.Lib.xcDropDownList dDdl = (Belvovan.Lib.xcDropDownList)dTcell.Controls[0];

                    galsaRio.Logic.SiteActions.xcMappedListItems smf = new galsaRio.Logic.SiteActions.xcMappedListItems();
                    smf.ItemId = new Guid(sLb.ID);
                    smf.InternalName = sLb.Attributes["InternalName"];
                    smf.DisplayName = sLb.Text;
                    smf.DeleteThisColumn = false;

                    galsaRio.Logic.SiteActions.xcMappedListItems dmf = new galsaRio.Logic.SiteActions.xcMappedListItems();
                    // The "Empty" choice has value "", so leaving a row unmapped marks the
                    // destination half DeleteThisColumn with no id or names.
                    if (!String.IsNullOrEmpty(dDdl.SelectedValue))
                    {
                        dmf.ItemId = new Guid(dDdl.SelectedItem.Value);
                        dmf.InternalName = dDdl.SelectedItem.Attributes["InternalName"];
                        dmf.DisplayName = dDdl.SelectedItem.Text;
                    }
                    else
                        dmf.DeleteThisColumn = true;

                    param.MappedListItems[i] = new galsaRio.Logic.SiteActions.xcMappedListItems[2];
                    param.MappedListItems[i][0] = smf;
                    param.MappedListItems[i][1] = dmf;
                    i++;
                }
            }
        }

        /// <summary>
        /// Restore Mapped Columns
        /// </summary>
        /// <param name="MappedListItems"></param>
        protected void RestoreMappedFields(galsaRio.Logic.SiteActions.xcMappedListItems[][] MappedListItems)
        {
            // Rebuilds the source and destination field lists from saved pairs and redraws the
            // mapping table through MapFields. A half marked DeleteThisColumn is left out, so the
            // two lists need not line up by index. For example, a pair with an unmapped
            // destination adds only to the source list.
            if (MappedListItems == null)
                return;
            if (MappedListItems.Length == 0)
                return;
            List<Logic.xcSPFields> sourceFields = new List<Logic.xcSPFields>();
            List<Logic.xcSPFields> destinationFields = new List<Logic.xcSPFields>();
            int count = MappedListItems.Length;
            for (int i = 0; i < count; i++)
            {
                if (!MappedListItems[i][0].DeleteThisColumn)
                {
                    Logic.xcSPFields src = new Logic.xcSPFields();
                    src.Id = MappedListItems[i][0].ItemId;
                    src.InternalName = MappedListItems[i][0].InternalName;
                    src.Title = HttpUtility.HtmlDecode(MappedListItems[i][0].DisplayName);
                    sourceFields.Add(src);
                }
                if (!MappedListItems[i][1].DeleteThisColumn)
                {
                    Logic.xcSPFields dest = new Logic.xcSPFields();
                    dest.Id = MappedListItems[i][1].ItemId;
                    dest.InternalName = MappedListItems[i][1].InternalName;
                    dest.Title = HttpUtility.HtmlDecode(MappedListItems[i][1].DisplayName);
                    destinationFields.Add(dest);
                }
            }
            MappedFieldsObject.SourceFieldsList = sourceFields;
            MappedFieldsObject.DestinationFieldsList = destinationFields;
            MapFields(MappedFieldsObject);

        }

        /// <summary>
        /// Intialize the Parameters
        /// </summary>
        /// <returns></returns>
        protected galsaRio.Logic.SiteActions.MovingSiteParameters IntializeParameters()
        {
            // Builds the full MovingSiteParameters for a run or schedule from the selection, the
            // page controls and MappedFieldsObject. It throws on a missing item selection, on a
            // missing or malformed destination guid, and on items without a published major
            // version when LastMajor is chosen. btnRun_Click and
            // scheduleControl_ValidateParameters catch these and show them.
            List<PTTreeNode> ndList = myMaster.getSelection();
            galsaRio.Logic.SiteActions.MovingSiteParameters param = new galsaRio.Logic.SiteActions.MovingSiteParameters();
         
            // Both user names are read outside the elevated block, so they come from the caller's
            // context.
            String loginName = SPAccessC.GetCPConfigurationRootSite().CurrentUser.LoginName;
            String cUser = SPAccessC.GetUserName();
            
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The tree node's Value must be a folder guid string. Without a selected node,
                // SelectedFolderID is Guid.Empty, which RestoreUI treats as "no folder saved".
                if (xcTree.SelectedNode != null)
                    param.SelectedFolderID = new Guid(xcTree.SelectedNode.Value);
                else param.SelectedFolderID = Guid.Empty;
                // Copy And paste the setting into class library 
                StoreMappedColumns(param);
                // Same-farm is decided by exact string equality with the current farm id. See
                // RestoreUI for how a different farm is stored.
                if (SPContext.Current.Site.WebApplication.Farm.Id.ToString() == MappedFieldsObject.sDestinationFarmId)
                {
                    param.IsDestinationFarmSame = true;
                }
                else
                {
                    param.IsDestinationFarmSame = false;
                }
                if (MappedFieldsObject.bIsRootWeb)
                {
                    param.IsDestinationRootWeb = true;
                    param.DestinationSiteGuidListItems = new Guid(MappedFieldsObject.sSiteGuid);
                }
                else
                {
                    param.IsDestinationRootWeb = false;
                    param.DestinationSiteGuidListItems = new Guid(MappedFieldsObject.sWebGuid);
                }
                // These guids are parsed from MappedFieldsObject strings. If the browse page never
                // supplied a destination, new Guid throws here and the run is refused.
                param.CopyListItemDestListId = new Guid(MappedFieldsObject.sNodeGuid);
                if (!string.IsNullOrEmpty(MappedFieldsObject.sDestinationFolderId))
                    param.CopyListItemDestFolderId = new Guid(MappedFieldsObject.sDestinationFolderId);
                // Retaining object ids is offered only when UpdateUI showed the panel, which
                // happens when the destination list is the source list itself.
                if (phRetainObjIds.Visible)
                {
                    param.IsRetainObjectIdsAvaliable = true;
                    param.RetainObjectIds = chkBxReatinObjIds.Checked;
                }
                else
                {
                    param.RetainObjectIds = false;
                    param.IsRetainObjectIdsAvaliable = false;
                }
                param.SourceObjectType = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.ListItem;
                param.SourceObjectGuid = ndList[0].guid;

                param.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.All;

                param.FileLocation = txtPath.Text;

                param.ADDestinationUserName = MappedFieldsObject.sDestinationUser;
                string strSourceTitle;
                List<galsaRio.Logic.SiteActions.xcListItems> ListItems = new List<galsaRio.Logic.SiteActions.xcListItems>();
                List<galsaRio.Logic.SiteActions.xcAssignedItems> AssignedToLists = new List<galsaRio.Logic.SiteActions.xcAssignedItems>();

                // The version dropdown value maps "0" All, "1" CurrentVersion, "2" LastMajor, "3"
                // LastMajorAndMinor. Any other value falls back to All.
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

                strSourceTitle = "";
                param.SPUserName = loginName;
                param.IncludeSecurity = MappedFieldsObject.bCopyListSecurity ? Microsoft.SharePoint.Deployment.SPIncludeSecurity.All : Microsoft.SharePoint.Deployment.SPIncludeSecurity.None;
                ListItems = new List<galsaRio.Logic.SiteActions.xcListItems>();
                AssignedToLists = new List<galsaRio.Logic.SiteActions.xcAssignedItems>();
                // get list GUID from selected Node GUID from selected Node GUID
                using (SPSite oSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {
                    // When the node has no web guid, only the site URL is filled and no item list
                    // is built.
                    if (ndList[0].WEBGUID != System.Guid.Empty)
                    {
                        using (SPWeb oWeb = oSite.OpenWeb(ndList[0].WEBGUID))
                        {
                            SPList list = oWeb.Lists[ndList[0].guid];
                            strSourceTitle = list.Title;
                            param.IsSourceRootWeb = oWeb.IsRootWeb;
                            if (param.IsSourceRootWeb)
                                param.SourceSiteGuidListItems = oSite.ID;
                            else
                                param.SourceSiteGuidListItems = oWeb.ID;
                            param.SourceSiteURL = oWeb.Url;
                            param.SourceWebURL = galsaRio.Logic.SiteActions.GetDestRelativeUrl(oWeb.Url, oSite.ServerRelativeUrl);
                            param.SourceListBaseTemplate = list.BaseTemplate.ToString();

                            // Fails when neither this page's map nor the selection control holds
                            // any items.
                            if (myMaster.Selection.DirectItemsStorage == null && intItemIds == null)
                                throw new Exception(Belvovan.CommonCore.xcAdminResources.UmustSelectatLeastOneItem);

                            // An empty but existing map is refilled from the selection control's
                            // stored items, for example those RestoreUI handed it. A null map with
                            // stored items is left null.
                            if (myMaster.Selection.DirectItemsStorage != null && intItemIds != null && intItemIds.Count == 0)
                            {
                                Dictionary<int, List<int>> itemList = myMaster.Selection.DirectItemsStorage;
                                intItemIds = new Dictionary<int, Object>();
                                foreach (int ids in itemList.Keys)
                                    intItemIds.Add(ids, itemList[ids]);
                            }

                            if (intItemIds != null)
                            {
                                var folderIds = new List<int>();
                                var ids = new List<int>();
                                foreach (var id in intItemIds.Keys)
                                    ids.Add(id);
                                // Items are fetched in batches of 50. queryCount = count / 50 + 1,
                                // so 120 ids give 3 queries and 100 ids also give 3. Each later
                                // call passes in the list the previous call returned through
                                // processed.
                                var queryCount = ids.Count > 0 ? ids.Count / 50 + 1 : 0;
                                List<int> processed = null;
                                for (var iQuery = 0; iQuery < queryCount; iQuery++)
                                {
                                    foreach (SPListItem myListItem in Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetListItemsColl(processed == null ? ids : processed, list,
                                        "", 50, null, out processed))
                                    {
                                        // The first pass keeps only folders. Each selected folder
                                        // is recorded with deployment type Web, and its ID is
                                        // collected for the pruning step.
                                        if (null != myListItem.Folder)
                                        {

                                            if ((param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajor) && !myListItem.HasPublishedVersion)
                                                throw new Exception(Belvovan.CommonCore.xcAdminResources.ItemsDontHaveAtLeastMajorVrsn);
                                            galsaRio.Logic.SiteActions.xcListItems myListItemGuid = new galsaRio.Logic.SiteActions.xcListItems();
                                            myListItemGuid.ItemId = myListItem.UniqueId;
                                            myListItemGuid.ListItemType = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.Web;
                                            ListItems.Add(myListItemGuid);
                                            folderIds.Add(myListItem.ID);

                                            // Folders can't be copied out of a list whose base
                                            // template string is "850". Selecting any folder there
                                            // throws.
                                            if (param.SourceListBaseTemplate.Equals("850"))
                                                throw new Exception(Belvovan.CommonCore.xcAdminResources.Youcannotcopyfolderforthislist);
                                        }
                                    }
                                }
                                // Pruning: for each selected folder, highest ID first, every other
                                // selected entry whose parent chain contains that folder's ID is
                                // dropped. The folder's export already carries its contents. For
                                // example, with folder 7 -> [-1] and item 15 -> [7, -1] both
                                // selected, 15 is removed. The comparison relies on the tree
                                // tooltips holding folder item IDs.
                                List<int> targetFolderIds = intItemIds.Keys.Select(key => key).ToList();
                                foreach (int folderId in folderIds.OrderByDescending(id => id).ToList())
                                {
                                    foreach (int tfId in targetFolderIds)
                                    {
                                        bool remove = false;
                                        List<int> folderitemlist = new List<int>();
                                        if (intItemIds.ContainsKey(tfId))
                                            folderitemlist = (List<int>)intItemIds[tfId];

                                        foreach (int flistid in folderitemlist)
                                        {
                                            if (folderId == flistid && folderId != tfId)
                                            {
                                                remove = true;
                                                break;
                                            }
                                        }
                                        if (remove)
                                            intItemIds.Remove(tfId);
                                    }
                                }
                                // The ids are rebuilt after pruning, and the second pass keeps
                                // only non-folder items, each exported as a ListItem.
                                ids = new List<int>();
                                foreach (var id in intItemIds.Keys)
                                    ids.Add(id);
                                queryCount = ids.Count > 0 ? ids.Count / 50 + 1 : 0;
                                processed = null;
                                for (var iQuery = 0; iQuery < queryCount; iQuery++)
                                {
                                    foreach (SPListItem myListItem in Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.GetListItemsColl(processed == null ? ids : processed, list,
                                        "", 50, null, out processed))
                                    {

                                        if (null == myListItem.Folder)
                                        {
                                            if ((param.ExportVersion == Microsoft.SharePoint.Deployment.SPIncludeVersions.LastMajor) && !myListItem.HasPublishedVersion)
                                                throw new Exception(Belvovan.CommonCore.xcAdminResources.ItemsDontHaveAtLeastMajorVrsn);
                                            galsaRio.Logic.SiteActions.xcListItems myListItemGuid = new galsaRio.Logic.SiteActions.xcListItems();
                                            myListItemGuid.ItemId = myListItem.UniqueId;
                                            myListItemGuid.ListItemType = Microsoft.SharePoint.Deployment.SPDeploymentObjectType.ListItem;
                                            ListItems.Add(myListItemGuid);
                                            try
                                            {

                                                // An "Assigned To" value such as "5;#Name" is split
                                                // on ";#", and user 5 is looked up in the web's
                                                // AllUsers. Any failure, such as a missing field,
                                                // bad number or unknown user, is swallowed, and the
                                                // item is still exported without an assignment.
                                                if (null != myListItem["Assigned To"])
                                                {
                                                    galsaRio.Logic.SiteActions.xcAssignedItems myAssingedTo = new galsaRio.Logic.SiteActions.xcAssignedItems();
                                                    myAssingedTo.ItemId = myListItem.UniqueId;
                                                    SPUser user = oWeb.AllUsers.GetByID(Convert.ToInt32(myListItem["Assigned To"].ToString().Split(new string[] { ";#" }, StringSplitOptions.None)[0]));
                                                    myAssingedTo.AssignedTo = user.LoginName;
                                                    AssignedToLists.Add(myAssingedTo);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }

                                param.SourceAssignedItems = AssignedToLists.ToArray();
                                param.ListItems = ListItems.ToArray();
                            }
                        }
                    }
                    else
                    {
                        param.SourceSiteURL = oSite.Url;
                    }
                }
                param.DestionationObjectGuid = new Guid(MappedFieldsObject.sNodeGuid);
                param.DestinationRelativeURL = MappedFieldsObject.sDestinationRelativeUrl;
                param.DestionationSiteFullURL = MappedFieldsObject.sDestinationSiteUrl;
                param.SourceTitle = strSourceTitle;
                param.DestinationSiteTitle = MappedFieldsObject.sDestinationListName;
                // A new task id is created on every call. btnRun_Click builds its cache keys from
                // myMaster.TaskID after this call, so they match param.TaskID.
                myMaster.GetNewTaskID();
                param.TaskID = new Guid(myMaster.TaskID);
                param.SiteOwnerLogin = cUser;
                param.SourceFarmBelvovanURL = SPContext.Current.Web.Url + CoreCommon.FSLayoutsBelvovan();

                param.DestionationFarmBelvovanURL = DestinationBelvovanUrl;
                param.DestionationSiteURL = MappedFieldsObject.sDestinationSiteUrl;
                param.DestinationOverwrite = false;

                // The overwrite code "1" sets Overwrite and DestinationOverwrite = true, and "0"
                // sets Append. Any other code, including "2", sets Ignore. Only Ignore marks
                // versioning as unavailable at the destination.
                if (MappedFieldsObject.sDestinationOverwrite.ToLower().Equals("1"))
                {
                    param.ImportVersion = Microsoft.SharePoint.Deployment.SPUpdateVersions.Overwrite;
                    param.DestinationOverwrite = true;
                }
                else if (MappedFieldsObject.sDestinationOverwrite.ToLower().Equals("0"))
                {
                    param.ImportVersion = Microsoft.SharePoint.Deployment.SPUpdateVersions.Append;
                }
                else
                {
                    param.ImportVersion = Microsoft.SharePoint.Deployment.SPUpdateVersions.Ignore;
                }
                if (param.ImportVersion == Microsoft.SharePoint.Deployment.SPUpdateVersions.Ignore)
                {
                    param.IsVersioningAvaliableAtDest = false;
                }
                else
                {
                    param.IsVersioningAvaliableAtDest = true;
                }

                param.IsVersioningAvaliableAtSrc = phVersioning.Visible;
                // Destination backup is requested only when it was chosen and the overwrite panel
                // is visible, meaning an overwrite code exists. The backup location is copied
                // either way.
                if (MappedFieldsObject.bBackupDestination && phOverwrite.Visible)
                {
                    param.DestinationBackup = true;
                    param.DestinationBackupFileLocation = MappedFieldsObject.sBackupLocation;
                }
                else
                {
                    param.DestinationBackup = false;
                    param.DestinationBackupFileLocation = MappedFieldsObject.sBackupLocation;
                }




                // A move is sent as DeleteObjects together with the delayed-delete days, backup
                // location and backup flag. A copy, with the panel hidden, is CopyObjects.
                if (!phBackup.Visible)
                {
                    param.Action = galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.CopyObjects;
                }
                else
                {
                    param.Action = galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.DeleteObjects;
                    param.BackupDays = this.DelayedDeleteUC.Days;
                    param.BackupFileLocation = this.DelayedDeleteUC.BackupLocation;
                    param.BackupBeforeDelete = this.DelayedDeleteUC.Backup;
                }


                bool documentsearch = false;
                // On SharePoint 14 or later, the source site collection is checked for one
                // specific feature by its fixed id.
                if (SPACompatible.VersionNumber() >= SPVersion.SPV14)
                {
                    using (SPSite oSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        if (oSite.Features[new Guid("B50E3104-6812-424F-A011-CC90E6327318")] != null)
                            documentsearch = true;
                    }
                }

                // Document ids are carried over only for a move, and only when that feature is
                // active on the source site collection.
                param.CopyDocumentID = (documentsearch && param.Action == galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.DeleteObjects);

                param.Compress = chkCompress.Checked;

                param.ExcludeDependencies = chkExcludeDepend.Checked;
            });
            return param;
        }


        /// <summary>
        /// Validate the input parameters to move that to an enterprise activity with all the tasks that can be run later in the tasks list..
        /// </summary>
        protected void ValidateInputs()
        {
            // Throws on the first failed check. The temporary path must be non-empty, and both the
            // current user and the web application's pool account must pass the location check for
            // it.
            if (String.IsNullOrEmpty(txtPath.Text))
                throw new Exception(Belvovan.CommonCore.xcAdminResources.TemprorayLocationIsCannotBeEmpty);
            CPCopyMove.ValidateSecurityCopyLocation(SPAccessC.GetUserName(), txtPath.Text, true);

            CPCopyMove.ValidateSecurityCopyLocation(SPContext.Current.Site.WebApplication.ApplicationPool.Username, txtPath.Text, true);

            // The backup location is checked for both accounts only in move mode with backup
            // chosen. Its text box is reached inside the delayed-delete control by ID.
            if (phBackup.Visible)
                if (DelayedDeleteUC.Backup)
                {

                    CPCopyMove.ValidateSecurityCopyLocation(SPAccessC.GetUserName(), (DelayedDeleteUC.FindControl("txtBackupLoc") as Belvovan.Lib.xcTextBox).Text, false);
                    CPCopyMove.ValidateSecurityCopyLocation(SPContext.Current.Site.WebApplication.ApplicationPool.Username, (DelayedDeleteUC.FindControl("txtBackupLoc") as Belvovan.Lib.xcTextBox).Text, false);

                }
            // A null or empty map both fail. ShowSelectionOnError is set first so the selection
            // can be shown along with the error.
            if (intItemIds == null)
            {
                ShowSelectionOnError = true;
                throw new Exception(Belvovan.CommonCore.xcAdminResources.UmustSelectatLeastOneItem);
            }
            else if (intItemIds.Count < 1)
            {
                ShowSelectionOnError = true;
                throw new Exception(Belvovan.CommonCore.xcAdminResources.UmustSelectatLeastOneItem);
            }

            //check that the current user has permission
            List<PTTreeNode> ndList = myMaster.getSelection();
            String currentUsr = SPAccessC.GetUserName();
            // The user check against the source site collection runs elevated. Only the user name
            // captured before elevation is passed in.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite curSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {
                    galsaRio.Logic.SiteActions.ValidateUser(curSite, currentUsr);
                }
            });

            // This access check runs only when the destination farm id equals the current farm's
            // id. Its messages are added to AlertMsgs rather than thrown, so they don't stop the
            // run.
            if (MappedFieldsObject.sDestinationFarmId == SPContext.Current.Site.WebApplication.Farm.Id.ToString())
            {
                List<string> ErrorMessages = Logic.Actions.CheckCrossFarmTempAccess(
                    MappedFieldsObject.sDestinationUser, txtPath.Text, this.DestinationBelvovanUrl, userCredUC.Doamin, userCredUC.UserLogin, userCredUC.UserPassword);
                if (ErrorMessages.Count > 0)
                    this.AlertMsgs.AddRange(ErrorMessages);
                
            }
        }


        protected void InsertPersonalInfo()
        {
            
            // In move mode, the backup location is saved under DELETESITELOCATION. The temporary
            // path is always saved under TEMPORARYLOCATION, and Page_Load reads it back as the
            // default on the next first load. Both are stored as a <Location Path="..."/> element.
            if (phBackup.Visible)
            {
                XmlDocument delay = new XmlDocument();
                XmlElement locationElement = delay.CreateElement("Location");
                locationElement.SetAttribute("Path", (DelayedDeleteUC.FindControl("txtBackupLoc") as Belvovan.Lib.xcTextBox).Text.Trim());
                delay.AppendChild(locationElement);
                quaveRex.Logic.CommonProcessing.CommonC.SetPersonalInfo(delay, SPAccessC.GetUserName(), "", null, "DELETESITELOCATION");
            }
            XmlDocument personalInfo = new XmlDocument();
            XmlElement elmLocation = personalInfo.CreateElement("Location");
            elmLocation.SetAttribute("Path", txtPath.Text.Trim());
            personalInfo.AppendChild(elmLocation);
            quaveRex.Logic.CommonProcessing.CommonC.SetPersonalInfo(personalInfo, SPAccessC.GetUserName(), "", null, "TEMPORARYLOCATION");
        }



        // to populate Column name
        protected void PopulateCoulmnNames()
        {
            // Opens the source list elevated and fills ColumnNames. populateGrid depends on this
            // having run first.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite oSite = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(false)))
                {

                    using (SPWeb oWeb = oSite.OpenWeb(WebGuid))
                    {

                        populateColumnNames(oWeb.Lists[ListGuid]);

                    }
                }
            });
        }


        /// <summary>
        /// Event Hanlder for xcTreeview control node click for binding data in grid
        /// </summary>
        protected void xcTree_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
            // Loads the clicked folder into the grid. The node Value is the folder's unique id.
            // populateGrid has to cache the DataView before the Rebind, because Rebind raises
            // RadGrid1_NeedDataSource, which reads only that cache.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                String nodeId = e.Node.Value;
                // get list GUID from selected Node GUID from web GUID
                using (SPSite oSite = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(false)))
                {

                    using (SPWeb oWeb = oSite.OpenWeb(WebGuid))
                    {
                        getSPFolder(oWeb.Lists[ListGuid].RootFolder, new Guid(nodeId));
                        SPFolder cFolder = SelectedFolder;
                        populateGrid(cFolder);

                    }
                }
                // Filters set for the previous folder are cleared so they don't hide rows of the
                // new one.
                clrFilters_Click(null, null);
                RadGrid1.Rebind();

               updFarmPnl1.Update();

            });
        }
        /// <summary>
        /// get selected Folder in tree view
        /// </summary>
        protected void getSPFolder(SPFolder rootFolder, Guid Id)
        {
            // Depth-first search from the list root for the folder with the given unique id. The
            // match becomes SelectedFolder and is written to the grid's FolderGuid attribute. When
            // nothing matches, SelectedFolder keeps its previous value.
            if (rootFolder.UniqueId == Id)
            {
                SelectedFolder = rootFolder;
                RadGrid1.Attributes.Add("FolderGuid", Id.ToString());
                return;
            }
            // Only direct subfolders are compared at this level. The recursive call then goes one
            // level down, and the loop keeps going after a match found deeper.
            foreach (SPFolder subFolder in rootFolder.SubFolders)
            {
                if (subFolder.UniqueId == Id)
                {
                    SelectedFolder = subFolder;
                    RadGrid1.Attributes.Add("FolderGuid", Id.ToString());
                    return;
                }
                getSPFolder(subFolder, Id);

            }
        }

        /// <summary>
        /// Populate the Column Names
        /// </summary>
        /// <param name="list"></param>
        protected void populateColumnNames(SPList list)
        {
            // Columns follow the default view's field order, with each field's type taken from the
            // list. Fields in the view that the list doesn't define are dropped.
            List<Logic.GridColumns> ColumnList = new List<Logic.GridColumns>();
            foreach (string fieldName in list.DefaultView.ViewFields)
            {
                foreach (SPField fld in list.Fields)
                {
                    if (fieldName == fld.InternalName)
                    {
                        Logic.GridColumns fieldnames = new Logic.GridColumns();
                        fieldnames.ColumnName = fieldName;
                        fieldnames.ColumnType = fld.Type;
                        ColumnList.Add(fieldnames);
                    }
                }
            }

            // ID is moved to the front. If the view has no ID field, a synthetic integer ID column
            // is added there. The grid handlers read an item's ID from Cells[3].
            Boolean isIdExist = false;
            List<Logic.GridColumns> reArrangeColumnList = new List<Logic.GridColumns>();
            foreach (Logic.GridColumns column in ColumnList)
            {
                if (column.ColumnName.ToLower() == "id")
                {
                    isIdExist = true;
                    reArrangeColumnList.Add(column);
                }
            }
            if (!isIdExist)
            {
                Logic.GridColumns fieldnames = new Logic.GridColumns();
                fieldnames.ColumnName = "ID";
                fieldnames.ColumnType = SPFieldType.Integer;
                reArrangeColumnList.Add(fieldnames);
            }
            foreach (Logic.GridColumns column in ColumnList)
            {
                if (column.ColumnName.ToLower() != "id")
                {
                    reArrangeColumnList.Add(column);
                }
            }
            ColumnNames = reArrangeColumnList;
        }

        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            // The checkbox sits in a cell inside the grid row, so its grandparent is the GridItem
            // whose selection follows the box.
            CheckBox roCheckBox = sender as CheckBox;
            (roCheckBox.Parent.Parent as GridItem).Selected = roCheckBox.Checked;
        }
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // Select-all/clear-all handler for the grid's current rows, which keeps intItemIds in
            // step with every row.
            if (intItemIds == null)
                intItemIds = new Dictionary<int, Object>();
            foreach (GridDataItem dataItem in RadGrid1.MasterTableView.Items)
            {
                int curId;
                Int32.TryParse(dataItem.Cells[3].Text, out curId);
                // When checking, the open folder and its ancestors (chain values other than -1 and
                // 0) are removed from the map, so a selected ancestor folder gives way to its
                // explicitly chosen children. Each row is then added with the folder chain.
                if ((sender as CheckBox).Checked)
                {
                    ((dataItem.FindControl("CheckBox1") as CheckBox)).Checked = true;
                    dataItem.Selected = true;
                    List<int> ItemIds = new List<int>();
                    if (xcTree.SelectedNode != null)
                    {
                        ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);
                        foreach (int ID in ItemIds)
                        {
                            if (ID != -1 && ID != 0)
                                intItemIds.Remove(ID);
                        }
                    }
                    if (!intItemIds.ContainsKey(curId))
                        intItemIds.Add(curId, ItemIds);
                }
                else
                {
                    (dataItem.FindControl("CheckBox1") as CheckBox).Checked = false;
                    dataItem.Selected = false;
                    intItemIds.Remove(curId);
                }

                // validating for folder item selection, if the user selects any folder item all it's child items are selected automatically.
                if (dataItem["DocIcon"].Text == "&nbsp;")
                {
                    // newCurId is parsed from the same cell as curId, so the test reduces to "this
                    // folder row is selected". Every entry whose chain contains the folder's ID is
                    // then dropped, because the folder now stands for its contents.
                    int newCurId;
                    Int32.TryParse(dataItem.Cells[3].Text, out newCurId);

                    if (dataItem.Selected && newCurId == curId)
                    {
                        List<int> listInIntItems = new List<int>();
                        foreach (int id in intItemIds.Keys)
                        {
                            listInIntItems.Add(id);
                        }

                        foreach (int ID in listInIntItems)
                        {
                            bool unselect = false;
                            List<int> itemidList = (List<int>)intItemIds[ID];
                            foreach (int itemid in itemidList)
                            {
                                if (curId == itemid && curId != ID)
                                    unselect = true;
                            }
                            if (unselect)
                                intItemIds.Remove(ID);
                        }
                    }
                }
            }
        }

        protected void populateGrid(SPFolder folder)
        {
            // Queries the folder with a row limit from GetQueryLimit. The grid columns are rebuilt
            // as the client select column plus one filter column per ColumnNames entry found in
            // the table. ColumnNames must be filled already.
            uint rowlimit = CoreSPCompatible.GetQueryLimit();
            spQuery = new SPQuery();
            spQuery.RowLimit = rowlimit;
            spQuery.Folder = folder;

            Logic.MyCustomFilteringColumnCS cs = new Logic.MyCustomFilteringColumnCS();
            if (dt != null)
                dt.Table.Clear();


            dt = cs.GetDataTable(new Belvovan.SPAccessCore.CPQuery(spQuery), SiteGuid, WebGuid, ListGuid);
            this.RadGrid1.MasterTableView.Columns.Clear();

            GridClientSelectColumn selectColumn = new GridClientSelectColumn();
            this.RadGrid1.MasterTableView.Columns.Add(selectColumn);

            if (dt != null)
            {

                foreach (Logic.GridColumns columnname in ColumnNames)
                {
                    System.Data.DataColumn dataColumn = dt.Table.Columns[columnname.ColumnName];
                    if (dataColumn != null)
                    {
                        Logic.MyCustomFilteringColumnCS filterColumn = new Logic.MyCustomFilteringColumnCS();
                        RadGrid1.MasterTableView.Columns.Add(filterColumn);
                        filterColumn.DataType = dataColumn.DataType;
                        filterColumn.DataField = dataColumn.ColumnName;
                        filterColumn.HeaderText = dataColumn.Caption;
                        filterColumn.AllowSorting = true;
                        filterColumn.AllowFiltering = true;

                        // Icon and ID columns can be neither sorted nor filtered, and DateTime
                        // columns can't be filtered.
                        if (dataColumn.ColumnName == "DocIcon" || dataColumn.ColumnName == "TypeImage" || dataColumn.ColumnName.ToLower() == "id")
                        {
                            filterColumn.AllowSorting = false;
                            filterColumn.AllowFiltering = false;
                        }

                        if (filterColumn.DataType == System.Type.GetType("System.DateTime"))
                        {
                            filterColumn.AllowFiltering = false;
                        }

                    }
                }
            }

            RadGrid1.DataSource = dt;
            if (dt != null)
            {
                lblNoRecordMessage.Visible = false;
                string folderGuid = "";
                if (spQuery.Folder != null)
                {
                    folderGuid = spQuery.Folder.UniqueId.ToString();
                }
                // The DataView is cached under "ListItems" + user + folder guid. For user "user1"
                // and folder g, the key is "ListItems" + "user1" + g. Both the folder-less key and
                // the old folder key are removed first. RadGrid1_NeedDataSource and
                // RadGrid1_ItemCommand read the same key.
                this.Cache.Remove("ListItems" + CurrentUser);
                if (!string.IsNullOrEmpty(folderGuid))
                {
                    this.Cache.Remove("ListItems" + CurrentUser + folderGuid);
                }
                xcCache.StoreCacheObject(dt, "ListItems" + CurrentUser + folderGuid, galsaRio.Logic.Common.GetCacheDuration());

            }
            else
            {
                lblNoRecordMessage.Visible = true;


            }
        }

        public static System.Type MapSPFieldTypeToSystemType(int fieldtype)
        {
            // Maps the integer codes listed here to CLR types. Codes 0 and 4 give Int32, 7 gives
            // Boolean, and any code not listed gives String.
            System.Type typeString = null;
            switch (fieldtype)
            {
                case 0:
                case 4:
                    typeString = System.Type.GetType("System.Int32");
                    break;

                case 3:
                    typeString = System.Type.GetType("System.String");
                    break;

                case 7:
                    typeString = System.Type.GetType("System.Boolean");
                    break;

                case 8:
                    typeString = System.Type.GetType("System.Double");
                    break;

                case 9:
                    typeString = System.Type.GetType("System.Decimal");
                    break;

                default:
                    typeString = System.Type.GetType("System.String");
                    break;
            }
            return typeString;

        }

        /// <summary>
        /// Make sure that selected folder is not null.
        /// </summary>
        private void MakeSureSelectedFolderIsNotNull()
        {
            // Re-finds SelectedFolder from the tree's selected node, since it isn't kept between
            // requests. Nothing happens when no site is known or no node is selected.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (SelectedFolder == null && SiteGuid != System.Guid.Empty)
                {
                    using (SPSite oSite = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(false)))
                    {
                        using (SPWeb oWeb = oSite.OpenWeb(WebGuid))
                        {
                            if (xcTree.SelectedNode != null)
                                getSPFolder(oWeb.Lists[ListGuid].RootFolder, new Guid(xcTree.SelectedNode.Value));

                        }
                    }
                }
            });

        }
        protected void RadGrid1_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {

            // The grid's data comes only from the cache populateGrid filled. The query object here
            // serves only to get the folder guid for the key. A cache miss leaves the grid with a
            // null data source.
            MakeSureSelectedFolderIsNotNull();

          

            SPQuery spQuery = new SPQuery();
            spQuery.RowLimit = CoreSPCompatible.GetQueryLimit();
            spQuery.Folder = SelectedFolder;
            xcAdmin.Logic.MyCustomFilteringColumnCS cs = new xcAdmin.Logic.MyCustomFilteringColumnCS();


            string folderGuid = "";
            if (spQuery.Folder != null)
            {
                folderGuid = spQuery.Folder.UniqueId.ToString();
            }



            dt = (System.Data.DataView) xcCache.getStoredCacheObject("ListItems" + SPAccessC.GetUserName() + folderGuid, false);
          
            RadGrid1.DataSource = dt;
               updFarmPnl1.Update();
        }

        protected void RadGrid1_ColumnCreating(object sender, GridColumnCreatingEventArgs e)
        {
            // When the grid recreates its columns, columns whose saved type name is
            // MyCustomFilteringColumnCS are rebuilt as that class, so they keep their filter
            // behaviour.
            if (e.ColumnType == typeof(xcAdmin.Logic.MyCustomFilteringColumnCS).Name)
            {
                e.Column = new xcAdmin.Logic.MyCustomFilteringColumnCS();
            }
        }

        protected void GridAllSelectAndUnselect()
        {
            // When every row or no row on the page is selected, the map is cleared first and
            // rebuilt from these rows only. For example, 10 of 10 selected leaves exactly those
            // 10. With a partial selection, entries from other folders are kept and only this
            // page's rows are added or removed.
            if ((RadGrid1.SelectedItems.Count == RadGrid1.Items.Count) || (RadGrid1.SelectedItems.Count == 0))
            {
                if (intItemIds != null)
                    intItemIds.Clear();
            }
            if (intItemIds == null)
                intItemIds = new Dictionary<int, Object>();
            // An ID cell that can't be parsed gives ID 0. Selected rows are added with the open
            // folder's chain, and unselected rows are removed.
            foreach (GridDataItem dataItem in RadGrid1.Items)
            {
                int curId = 0;
                if (dataItem.Cells.Count > 2)
                {
                    Int32.TryParse(dataItem.Cells[3].Text, out curId);
                }

                if (dataItem.Selected)
                {
                    List<int> ItemIds = new List<int>();
                    if (xcTree.SelectedNode != null)
                    {
                        ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);

                    }
                    if (!intItemIds.ContainsKey(curId))
                        intItemIds.Add(curId, ItemIds);
                }
                else
                {
                    if (intItemIds.ContainsKey(curId))
                        intItemIds.Remove(curId);
                }
            }
        }
        /// <summary>
        /// gets parents of the folder to find the nodes of the tree
        /// </summary>
        /// <param name="Ids"></param>
        /// <param name="folderNode"></param>
        public static void ParentFolderNodeIds(List<int> Ids, RadTreeNode folderNode)
        {
            // Walks from the given node up to the root, adding each non-root node's tooltip as an
            // int and finishing with -1 for the root. Root > A (tooltip 4) > B (tooltip 9),
            // starting at B, gives [9, 4, -1]. The root alone gives [-1]. A non-numeric tooltip
            // throws.
            if (folderNode.ParentNode != null)
            {
                Ids.Add(Convert.ToInt32(folderNode.ToolTip));
                ParentFolderNodeIds(Ids, folderNode.ParentNode);
            }
            else
                Ids.Add(-1);
        }

        private bool ConfirmToSelect()
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {

                string script = "<script language='javascript'> Sys.Application.add_load(function(){radconfirm('Click Ok to continue...</b>!',confirmCallBackFn);})</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "radalert", script);

            });
            return true;
        }

        protected void Button1_Click(object sender, EventArgs e)
        { }

        protected void Button2_Click(object sender, EventArgs e)
        { }

        protected void UpdateSelectionByConfimation(bool proceed)
        {
            // Applies the answer to the selection prompt, using the first selected grid row as the
            // clicked item. On true, entries outside the open folder or deeper than it are
            // removed. On false, only the clicked item is unselected. The grid is then rebound.
            if (intItemIds == null)
                intItemIds = new Dictionary<int, Object>();
            List<int> ItemIds = new List<int>();
            if (xcTree.SelectedNode != null)
            {
                ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);

            }
            int curId;
            Int32.TryParse((RadGrid1.SelectedItems[0] as GridDataItem).Cells[3].Text, out curId);
            if (xcTree.SelectedNode != null)
            {
                // On true, the open folder's own chain entries (other than -1 and 0) are removed
                // when the clicked item is found as a tree folder.
                foreach (int ID in ItemIds)
                {
                    if (ID != -1 && ID != 0 && IsCurrentItemFolder(curId.ToString(), xcTree.Nodes[0]))
                    {
                        if (proceed)
                            intItemIds.Remove(ID);
                    }
                }
                // On true, entries whose chain lacks the open folder's ID, or is longer than the
                // open folder's chain, are removed. For example, with the open folder 4 -> [4,
                // -1]: 20 -> [9, 4, -1] goes (longer), 30 -> [8, -1] goes (lacks 4), and 21 -> [4,
                // -1] stays.
                List<int> listInIntItems = new List<int>();
                foreach (int id in intItemIds.Keys)
                {
                    listInIntItems.Add(id);
                }
                foreach (int ID in listInIntItems)
                {
                    List<int> itemidList = (List<int>)intItemIds[ID];
                    if (!itemidList.Contains(Convert.ToInt32(xcTree.SelectedNode.ToolTip)))
                    {
                        if (proceed)
                            intItemIds.Remove(ID);
                    }
                    else if (itemidList.Contains(Convert.ToInt32(xcTree.SelectedNode.ToolTip)) && itemidList.Count > ItemIds.Count)
                    {
                        if (proceed)
                            intItemIds.Remove(ID);
                    }
                }

            }
            // On false, only the clicked item leaves the map, and its row is unselected before the
            // rebind.
            if (intItemIds.ContainsKey(curId) && !proceed)
            {
                intItemIds.Remove(curId);
                RadGrid1.SelectedItems[0].Selected = false;
            }
            RadGrid1.Rebind();
        }

        protected void RadGrid1_ItemCommand(object source, GridCommandEventArgs e)
        {
            //AJAX call has been performed

            string curUsr = SPAccessC.GetUserName();
            // Handles grid commands in elevated mode. Filter commands clear every column's filter,
            // and row clicks update intItemIds and the row icons. The selected count label is
            // refreshed at the end.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Every filter command resets all columns' current filter values and functions to
                // none.
                if (e.CommandName == RadGrid.FilterCommandName)
                {
                    foreach (GridColumn column in e.Item.OwnerTableView.Columns)
                    {
                        column.CurrentFilterValue = string.Empty;
                        column.CurrentFilterFunction = GridKnownFunction.NoFilter;
                    }
                }
                // Row click: the open folder's chain is built once here and used for every item
                // added below.
                if (e.CommandName == "RowClick")
                {
                    if (intItemIds == null)
                        intItemIds = new Dictionary<int, Object>();
                    List<int> ItemIds = new List<int>();
                    if (xcTree.SelectedNode != null)
                        ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);
                    if (e.Item is GridDataItem)
                    {
                        int curId;
                        Int32.TryParse((e.Item as GridDataItem).Cells[3].Text, out curId);

                        // Selecting a row inside a subfolder while an entry from outside that
                        // folder, or from deeper inside it, is in the map registers a confirm
                        // prompt once per such entry. RadAjaxManager1_AjaxRequest turns a
                        // "true"/"false" second argument into UpdateSelectionByConfimation.
                        if ((e.Item as GridDataItem).Selected)
                        {

                            if (xcTree.SelectedNode != null)
                            {
                                List<int> listInIntItems = new List<int>();
                                foreach (int id in intItemIds.Keys)
                                {
                                    listInIntItems.Add(id);
                                }
                                foreach (int ID in listInIntItems)
                                {
                                    List<int> itemidList = (List<int>)intItemIds[ID];
                                    if (!itemidList.Contains(Convert.ToInt32(xcTree.SelectedNode.ToolTip)))
                                    {
                                        string script = "radconfirm('" + Belvovan.CommonCore.xcAdminResources.SelectingLstItmMsg + "',confirmCallBackFn);";
                                        ScriptManager.RegisterStartupScript(this, this.GetType(), "radalert", script, true);
                                    }
                                    else if (itemidList.Contains(Convert.ToInt32(xcTree.SelectedNode.ToolTip)) && itemidList.Count > ItemIds.Count)
                                    {
                                        string script = "radconfirm('" + Belvovan.CommonCore.xcAdminResources.SelectingLstItmMsg + "',confirmCallBackFn);";
                                        ScriptManager.RegisterStartupScript(this, this.GetType(), "radalert", script, true);
                                    }

                                }
                            }
                            if (!intItemIds.ContainsKey(curId))
                                intItemIds.Add(curId, ItemIds);

                        }
                        else
                        {
                            // Unselecting a row while the open folder itself is in the map also
                            // prompts. AnyParentIsSelected checks only that folder's own tooltip
                            // ID.
                            if (xcTree.SelectedNode != null)
                                if (xcTree.SelectedNode.ToolTip != "-1")
                                    if (intItemIds != null)
                                        if (AnyParentIsSelected(xcTree.SelectedNode, intItemIds))
                                        {
                                            string script = "radconfirm('" + Belvovan.CommonCore.xcAdminResources.SelectingLstItmMsg + "',confirmCallBackFn);";
                                            ScriptManager.RegisterStartupScript(this, this.GetType(), "radalert", script, true);
                                        }
                            intItemIds.Remove(curId);
                        }
                        // Every row gets a folder or generic icon, placed in DocIcon or, if that
                        // column is missing, in TypeImage. Any unselected row is dropped from the
                        // map.
                        foreach (GridDataItem row in ((RadGrid)source).Items)
                        {
                            Image imgObj = new Image();
                            try
                            {
                                row["DocIcon"].Controls.Add(imgObj);
                                if (IsCurrentItemFolder(row.Cells[3].Text, xcTree.Nodes[0]))
                                {
                                    imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().Url + "/_layouts/images/folder.gif";
                                }
                                else
                                {
                                    imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().Url + "/_layouts/images/icgen.gif";
                                }
                            }
                            catch
                            {
                                try
                                {
                                    row["TypeImage"].Controls.Add(imgObj);
                                    if (IsCurrentItemFolder(row.Cells[3].Text, xcTree.Nodes[0]))
                                    {
                                        imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/folder.gif";
                                    }
                                    else
                                    {
                                        imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/icgen.gif";
                                    }

                                }
                                catch { }

                            }

                            if (!row.Selected)
                            {
                                int rowId;
                                Int32.TryParse(row.Cells[3].Text, out rowId);
                                intItemIds.Remove(rowId);
                            }

                        }

                        // Re-reads this folder's cached rows to work on all of its items, not only
                        // the visible page. A missing cache entry makes dtView null.
                        SPQuery spQuery = new SPQuery();
                        spQuery.RowLimit = CoreSPCompatible.GetQueryLimit();
                        MakeSureSelectedFolderIsNotNull();
                        spQuery.Folder = SelectedFolder;

                        string folderGuid = "";
                        if (spQuery.Folder != null)
                        {
                            folderGuid = spQuery.Folder.UniqueId.ToString();
                        }

                        DataView dtView = (DataView)xcCache.getStoredCacheObject("ListItems" + curUsr + folderGuid, false);

                        // When the open folder itself is selected, every sibling row not yet in
                        // the map, other than the clicked one, is added with the folder's chain.
                        // This way a selected folder keeps its children selected.
                        foreach (DataRow row in dtView.Table.Rows)
                        {
                            int siblingId;
                            Int32.TryParse(row["ID"].ToString(), out siblingId);
                            if (xcTree.SelectedNode != null)
                                if (xcTree.SelectedNode.ToolTip != "-1")
                                    if (!intItemIds.ContainsKey(siblingId))
                                        if (siblingId != curId)
                                            if (intItemIds.ContainsKey(Convert.ToInt32(xcTree.SelectedNode.ToolTip)))
                                            {
                                                intItemIds.Add(siblingId, ItemIds);
                                            }

                            try
                            {

                                if (intItemIds == null)
                                    intItemIds = new Dictionary<int, Object>();
                                int rowItemId;
                                Int32.TryParse(row["ID"].ToString(), out rowItemId);
                                // When the clicked row was unselected, every entry whose chain
                                // contains its ID is removed, which clears a folder's descendants.
                                // Exceptions in this block are swallowed.
                                if (!(e.Item as GridDataItem).Selected)
                                {
                                    if (rowItemId == curId)
                                    {

                                        List<int> listInIntItems = new List<int>();
                                        foreach (int id in intItemIds.Keys)
                                        {
                                            listInIntItems.Add(id);
                                        }

                                        foreach (int ID in listInIntItems)
                                        {
                                            bool unselect = false;
                                            List<int> itemidList = (List<int>)intItemIds[ID];
                                            foreach (int itemid in itemidList)
                                            {
                                                if (curId == itemid && curId != ID)
                                                    unselect = true;
                                            }
                                            if (unselect)
                                                intItemIds.Remove(ID);
                                        }
                                    }

                                }

                            }
                            catch (Exception)
                            {
                            }

                        }
                    }

                }
                // The label is encoded and shows the map's size, e.g. "Total Selected Objects: 3".
                if (intItemIds != null)
                    lblTotalCount.Text = Microsoft.Security.Application.Encoder.HtmlEncode("Total Selected Objects: " + intItemIds.Count.ToString());
            });
        }

        protected void UnselectAllChildItems(Guid folderId)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite oSite = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(false)))
                {

                    using (SPWeb oWeb = oSite.OpenWeb(WebGuid))
                    {
                        SPListItem folder = oWeb.Lists[ListGuid].Folders[folderId];
                    }
                }

            });
        }

        protected void clrFilters_Click(object sender, EventArgs e)
        {
            // Clears every column filter and the filter expression, then rebinds, which reads the
            // cache through RadGrid1_NeedDataSource.
            foreach (GridColumn column in RadGrid1.MasterTableView.Columns)
            {
                column.CurrentFilterFunction = GridKnownFunction.NoFilter;
                column.CurrentFilterValue = string.Empty;
            }
            RadGrid1.MasterTableView.FilterExpression = string.Empty;
            RadGrid1.MasterTableView.Rebind();
        }

        private bool AnyParentIsSelected(RadTreeNode SelectedNode, Dictionary<int, Object> intItemIds)
        {
            // True only when the given node's own tooltip ID is a key in the map. Ancestors are
            // not looked at.
            if (intItemIds.ContainsKey(Convert.ToInt32(SelectedNode.ToolTip)))
                return true;
            else
                return false;
        }

        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Cleans each cell, restores row selection from intItemIds and the folder state, and
            // adds the row icon.
            if (e.Item is GridDataItem)
            {
                GridDataItem gridItem = e.Item as GridDataItem;

                for (int i = 0; i < gridItem.Cells.Count; i++)
                {
                    string content = string.Empty;
                    if (!string.IsNullOrEmpty(gridItem.Cells[i].Text))
                    {
                        // Tags are stripped with a non-greedy pattern. Text that changes, such as
                        // "<b>Due</b>", is replaced by the encoded result "Due". Text with no tags
                        // is left as it is.
                        content = Regex.Replace(gridItem.Cells[i].Text, "<(.|\\n)*?>", string.Empty);
                        if (string.IsNullOrEmpty(content))
                        {
                            content = "&nbsp;";
                        }
                        else if (!content.Equals(gridItem.Cells[i].Text))
                        {
                            gridItem.Cells[i].Text = Microsoft.Security.Application.Encoder.HtmlEncode(content);
                        }
                    }
                }

                // Rows whose ID is already in the map are shown selected.
                int intItemId = -1;
                if (intItemIds != null)
                {
                    Int32.TryParse(gridItem.Cells[3].Text, out intItemId);
                    if (intItemIds.ContainsKey(intItemId))
                        gridItem.Selected = true;
                }
                // Inside a subfolder whose node is in the map, each row is selected and added to
                // the map with the folder's chain. Otherwise, rows not in the map are shown
                // unselected.
                if (xcTree.SelectedNode != null)
                    if (xcTree.SelectedNode.ToolTip != "-1")
                    {
                        int curId;
                        Int32.TryParse((e.Item as GridDataItem).Cells[3].Text, out curId);
                        if (intItemIds != null)
                            if (AnyParentIsSelected(xcTree.SelectedNode, intItemIds))
                            {
                                gridItem.Selected = true;
                                if (xcTree.SelectedNode.ParentNode != null)
                                    if (intItemIds != null)
                                        if (!intItemIds.ContainsKey(Convert.ToInt32(xcTree.SelectedNode.ToolTip)))
                                        {
                                            gridItem.Selected = false;
                                        }
                                List<int> ItemIds = new List<int>();
                                ParentFolderNodeIds(ItemIds, xcTree.SelectedNode);

                                if (!intItemIds.ContainsKey(curId) && gridItem.Selected)
                                    intItemIds.Add(curId, ItemIds);
                            }
                            else
                                if (!intItemIds.ContainsKey(curId))
                                    gridItem.Selected = false;
                    }


                // The image ID is the row's item index. It goes in DocIcon or, failing that,
                // TypeImage, and folder rows are recognised by IsCurrentItemFolder.
                Image imgObj = new Image();
                imgObj.ID = e.Item.ItemIndex.ToString();
                imgObj.EnableViewState = true;
                try
                {
                    gridItem["DocIcon"].Controls.Add(imgObj);
                    if (IsCurrentItemFolder((e.Item as GridDataItem).Cells[3].Text, xcTree.Nodes[0]))
                        imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/folder.gif";
                    else
                        imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/icgen.gif";
                }
                catch
                {
                    try
                    {
                        gridItem["TypeImage"].Controls.Add(imgObj);
                        if (IsCurrentItemFolder((e.Item as GridDataItem).Cells[3].Text, xcTree.Nodes[0]))
                            imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/folder.gif";
                        else
                            imgObj.ImageUrl = SPAccessC.GetCPConfigurationRootSite().ToString() + "/_layouts/images/icgen.gif";
                    }
                    catch { }
                }
            }
        }

        protected bool IsCurrentItemFolder(string Id, RadTreeNode node)
        {
            // Depth-first search of the tree below node for a node whose ID equals Id, returning
            // true on the first match.
            if (node.Nodes != null)
            {
                foreach (RadTreeNode nd in node.Nodes)
                {
                    if (nd.ID == Id)
                        return true;
                    else
                        if (IsCurrentItemFolder(Id, nd))
                            return true;
                }
            }
            return false;
        }


        protected void xcBrowseDes_Click(object sender, EventArgs e)
        {
            // Opens the destination browse page. It builds the browse URL from the destination
            // box, refuses source lists whose template is blocked, syncs the grid selection, and
            // registers a script that calls Confirm with the URL.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                String url = "";
                bool valid = false;
                string sURL = "";
                // The URL is lower-cased, trimmed, and stripped of trailing slashes. "valid" is
                // set true when the text does not start with "http", and in that case the
                // URL-not-valid message is shown and the browse page is not opened.
                url = this.txtDESTURL.Text.ToLower().Trim().TrimEnd('/');
                if (!url.StartsWith("http"))
                    valid = true;
                url = url + CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
                if (valid)
                {
                    ShowMessageToUser(Belvovan.CommonCore.xcAdminResources.URLisnotvalid, this.xcBrowseDes, null, this.xcBrowseDes);
                }
                // The stored base URL drops "xcbrowse.aspx". This works only because the URL was
                // lower-cased above.
                DestinationBelvovanUrl = url.ToLower().Replace("xcbrowse.aspx", "");
                List<PTTreeNode> ndList = myMaster.getSelection();
                // A new guid is written to hdCacheID. The browse URL passes the ViewState cache
                // key as CID instead.
                hdCacheID.Value = System.Guid.NewGuid().ToString().Replace("-", "");
                string ListName = "";
                string listtemp = "";
                using (SPSite oSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {
                    sURL = oSite.Url;
                    using (SPWeb oWeb = oSite.OpenWeb(ndList[0].WEBGUID))
                    {

                        SPList list = oWeb.Lists[ndList[0].guid];
                        ListName = list.RootFolder.Name;
                        listtemp = list.BaseTemplate.ToString();
                        try
                        {
                            // The template string has "#" replaced by "-" before the check. Only
                            // an explicit false blocks the copy; null or true lets it continue. A
                            // block is logged, shown next to Run, and ends the method.
                            bool? allowed = galsaRio.Logic.SiteActions.OverwriteBlockedSiteTemplate(list.BaseTemplate.ToString().Replace('#', '-'), "L-L");
                            if (allowed.HasValue && allowed.Value == false)
                                throw new Exception(Belvovan.CommonCore.xcAdminResources.YouCannotCopyThisListItem);
                        }
                        catch (Exception ex)
                        {
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(), CPCopyMove.SiteActionsSwitch, 1122);
                            ShowMessageToUser(ex.Message, this.btnRun, myMaster.updButtons, this.btnRun);
                            return;
                        }
                    }
                }

                // Tells the browse page whether the source site uses claims, via IsClaim.
                bool claimsEnabled = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(sURL);

                if (!valid) // if Destination URL is correct format (Starts with HTTP)
                {
                    // The grid selection is saved into intItemIds before leaving for the browse
                    // page.
                    GridAllSelectAndUnselect();                                        
                    string rootSiteUrl = SPAccessC.GetCPConfigurationRootSite().Url;
                    // When INBOUNDCONTROLPOINTURL is set, the home farm URL is sent as SSURL
                    // instead of the configuration root site.
                    if (!string.IsNullOrEmpty(LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL")))
                    {
                        rootSiteUrl = CoreCommon.GetHomeFarmUrl();
                    }
                    // The browse page gets this page's cache key as CID; the destination choice comes
                    // back through that cache entry.
                    string browseUrl = url + "?ListName=" + ListName + "&Action=CPYLI&SSURL=" + rootSiteUrl + "&CID=" + Convert.ToString(ViewState["xcListItemCopyCacheID"]) + "&FarmID="
                                       + SPContext.Current.Site.WebApplication.Farm.Id.ToString() + "&SListTemp=" + listtemp + "&SListID=" + ndList[0].guid + "&IsClaim=" + claimsEnabled.ToString();
                    // The URL is encoded as a quoted JavaScript string before it is placed inside
                    // the Confirm call.
                    ScriptManager.RegisterStartupScript(xcBrowseDes, typeof(String), "alertScript1",
                                                        "Confirm(" + Microsoft.Security.Application.Encoder.JavaScriptEncode(browseUrl, true) + ");", true);


                    
                }
                
            });
        }
        [System.Web.Services.WebMethod]
        public static string ChildPageParameters()
        {
            // The key comes from the cookie set with it, so this returns the entry of the page
            // this user loaded most recently.
            string userCacheID = xcAdmin.Logic.MenuCommon.RequestCookieValue("xcListItemCopyCacheID");
            // Returns the cached text, or an empty string when the key has no entry.
            if (HttpContext.Current.Cache.Get(userCacheID) != null)
            {
                return HttpContext.Current.Cache.Get(userCacheID).ToString();
            }
            else
                return "";

        }


        /// <summary>
        /// Ajax request for service accounts
        /// </summary>        
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument is comma-separated. A second value of "true" or "false" answers the
            // selection prompt. Any other value marks a finished run: Run is hidden, the results
            // are shown, and the status includes a warning when the value is "Yes", as in "x,Yes".
            if (e.Argument != null)
            {
                String[] args = e.Argument.Split(',');
                if (args[1] != "true" && args[1] != "false")
                {
                    this.btnRun.Visible = false;
                    myMaster.showRunResults();
                    ActionDataHolder actionData = new ActionDataHolder();
                    if (args[1] == "Yes")
                        actionData.addWarning("Warning");
                    this.myMaster.SetStatus(xcAdmin.Logic.MenuCommon.GetActionStatus(actionData) + " " + Belvovan.CommonCore.xcAdminResources.REPORTGEN);
                }
                else
                {
                    if (args[1] == "true")
                    {
                        UpdateSelectionByConfimation(true);
                    }
                    else
                    {
                        UpdateSelectionByConfimation(false);
                    }
                }
            }
        }

        protected void InitializeChildParameters(object sender, EventArgs e)
        {
            // Reads the browse page's result from the cache under this page's own key and
            // deserializes it into MappedFieldsObject. The entry is then removed so it is applied
            // only once.
            string pageCacheID = Convert.ToString(ViewState["xcListItemCopyCacheID"]);
            if (Cache[pageCacheID] != null)
            {
                String destParms = Cache.Get(pageCacheID).ToString();
                MappedFieldsObject = CoreCommon.DeserializeXMLToObject<xcAdmin.Logic.xcCopyMoveListItemParams>(destParms);
                Cache.Remove(pageCacheID);
                if (MappedFieldsObject.DestinationFieldsList != null && MappedFieldsObject.DestinationFieldsList.Count > 0)
                {
                    // A destination on another SharePoint version or experience version is
                    // refused. Clearing lblURLDes makes Run and scheduling report that no
                    // destination is chosen.
                    if (MappedFieldsObject.iDestinationSPVersion != Belvovan.SPAccessAdmin.SPACompatible.VersionNumber())
                    {
                        lblURLDes.Text = String.Empty;
                        AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.You_Cannot_Copy_Dif_Vrs);
                        return;
                    }
                    if (Belvovan.SPAccessAdmin.SPACompatible.GetExperienceVersion(myMaster.getSelection()[0].SITEGUID).ToString() != MappedFieldsObject.sDestinationExpVersion)
                    {
                        lblURLDes.Text = String.Empty;
                        AlertMsgs.Add(Belvovan.CommonCore.xcAdminResources.You_Cannot_Copy_Dif_Exp_Vrs);
                        return;
                    }
                    // The source fields are reloaded from the list each time so MapFields compares
                    // them with this destination's fields.
                    MappedFieldsObject.SourceFieldsList = GetSelectedScopeFieldsList();

                    UpdateUI(MappedFieldsObject);
                    this.myMaster.ToggleToolbar("itemParameters");
                }
            }
        }

        private List<Logic.xcSPFields> GetSelectedScopeFieldsList()
        {
            // Builds the source list's field descriptions, one per entry from GetListFieldsProp.
            // Each property list is read by position.
            List<Logic.xcSPFields> xcSPFieldsList = new List<Logic.xcSPFields>();
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<PTTreeNode> ndList = myMaster.getSelection();
                
                List<SPField> fieldsInList;
                using (SPSite oSite = new SPSite(ndList[0].SITEGUID, SPAccessC.GetWorkingZone(false)))
                {
                    using (SPWeb oWeb = oSite.OpenWeb(ndList[0].WEBGUID))
                    {
                        fieldsInList = galsaRio.Logic.SiteActions.PopulateFields(oWeb.Lists[ndList[0].guid]);

                    }
                }
                Dictionary<string, List<string>> listFieldsProp = galsaRio.Logic.SiteActions.GetListFieldsProp(fieldsInList);
                foreach (KeyValuePair<string, List<string>> kp in listFieldsProp)
                {
                    List<string> fieldProp = kp.Value;
                    Logic.xcSPFields xx = new Logic.xcSPFields();
                    // Positions: 0 is the type name (parsed ignoring case), 1 the internal name, 2
                    // the title, 3 the field guid, 4 the list id. A bad type name or guid throws.
                    xx.FieldType = (SPFieldType)Enum.Parse(typeof(SPFieldType), fieldProp[0], true);
                    xx.InternalName = fieldProp[1];
                    xx.Title = fieldProp[2];
                    xx.Id = new Guid(fieldProp[3]);
                    xx.ListId = fieldProp[4];
                    xcSPFieldsList.Add(xx);
                }
            });
            return xcSPFieldsList;
        }

        //UI Updation while during final submission
        private void UpdateUI(xcAdmin.Logic.xcCopyMoveListItemParams destmappedfields)
        {
            // Shows the destination chosen on the browse page: it builds the mapping table and
            // fills the summary labels.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                List<PTTreeNode> ndList = myMaster.getSelection();
                // Retaining object ids is offered only when the destination list guid equals the
                // source list's guid.
                if (destmappedfields.sNodeGuid == ndList[0].guid.ToString())
                {
                    phRetainObjIds.Visible = true;
                }
                MapFields(destmappedfields);
                lblURLDes.Text = Microsoft.Security.Application.Encoder.HtmlEncode(destmappedfields.sDestinationSiteUrl);
                phBrowseSettings.Visible = true;
                lblDestinationUser.Text = Microsoft.Security.Application.Encoder.HtmlEncode(destmappedfields.sDestinationUser);
                if (destmappedfields.sDestinationOverwrite.ToLower() != "")
                {
                    phOverwrite.Visible = true;
                    if (destmappedfields.sDestinationOverwrite == "0")
                        lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Appendsaveasanewerversion;
                    if (destmappedfields.sDestinationOverwrite == "1")
                        lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Overwrite;
                    if (destmappedfields.sDestinationOverwrite == "2")
                        lblDestinationOverwrite.Text = Belvovan.CommonCore.xcAdminResources.Ignore;
                    lblDestinationBackup.Text = (destmappedfields.bBackupDestination == true ? Belvovan.CommonCore.xcAdminResources.yes : Belvovan.CommonCore.xcAdminResources.no);
                }
                else
                {
                    phOverwrite.Visible = false;
                }
                lblSecuritySett.Text = (destmappedfields.bCopyListSecurity == true ? Belvovan.CommonCore.xcAdminResources.yes : Belvovan.CommonCore.xcAdminResources.no);
            });
        }

        /// <summary>
        /// This is the method to filter the source and dest lists and later on map'em during copy
        /// </summary>
        /// <param name="sourcefields"></param>
        /// <param name="destfields"></param>
        private List<Logic.xcSPFields> filterfields(List<Logic.xcSPFields> sourcefields, List<Logic.xcSPFields> destfields, bool sourcefirst)
        {
            // Returns the fields of the first list that should be offered for mapping, logging
            // both lists at Verbose level. A field counts as matched only when Id, InternalName
            // and Title are all equal.
            string loglinetwo = (sourcefirst == true) ? "***** Begin source fields in destination fields *****" : "***** Begin destination fields in source fields *****";
            string itemLogFormat = (sourcefirst == true) ? "src ListId: {0}, src Id: {1},  src InteralName: {2},  src Title: {3}" : "dest ListId: {0}, dest Id: {1},  dest InteralName: {2},  dest Title: {3}";
            string itemxLogFormat = (sourcefirst == true) ? "dest ListId: {0}, dest Id: {1},  dest InteralName: {2},  dest Title: {3}" : "src ListId: {0}, src Id: {1},  src InteralName: {2},  src Title: {3}";
            string loglinethree = (sourcefirst == true) ? "***** End source fields in destination fields *****" : "***** End destination fields in source fields *****";
            List<Logic.xcSPFields> finalfields = new List<Logic.xcSPFields>();
            foreach (Logic.xcSPFields item in sourcefields)
            {
                bool contains = false;
                bool colnexistindest = false;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, loglinetwo, CoreCommon.NavigationSwitch);
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format(itemLogFormat, item.ListId, item.Id.ToString(), item.InternalName, item.Title), CoreCommon.NavigationSwitch);
                foreach (Logic.xcSPFields itemx in destfields)
                {
                    if (!string.IsNullOrEmpty(item.ListId) && item.ListId.Equals(itemx.ListId))
                    {
                        colnexistindest = true;
                    }
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format(itemxLogFormat, itemx.ListId, itemx.Id.ToString(), itemx.InternalName, itemx.Title), CoreCommon.NavigationSwitch);
                    if (item.Id.Equals(itemx.Id) && item.InternalName.Equals(itemx.InternalName) && item.Title.Equals(itemx.Title))
                    {
                        contains = true;
                    }
                }
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, loglinethree, CoreCommon.NavigationSwitch);
                // User fields are always offered, whether matched or not.
                if (item.FieldType == SPFieldType.User)
                {
                    finalfields.Add(item);
                    continue;
                }
                // An unmatched field without a ListId is offered. For example, source "Priority2"
                // with no match in the destination is included, while "Status" with identical id,
                // internal name and title is left out.
                if (!contains && string.IsNullOrEmpty(item.ListId))
                {
                    finalfields.Add(item);
                }
                // An unmatched field with a ListId is offered only when some field in the other
                // list has the same ListId.
                if (!contains && !string.IsNullOrEmpty(item.ListId) && colnexistindest)
                {
                    finalfields.Add(item);
                }
            }
            return finalfields;
        }
        private void MapFields(xcAdmin.Logic.xcCopyMoveListItemParams destFields)
        {
            // Does nothing when either field list is empty. The existing table and panel are then
            // left as they were.
            if (destFields.SourceFieldsList.Count == 0 || destFields.DestinationFieldsList.Count == 0)
                return;

            // Cleared first because Page_Load rebuilds the table on every postback.
            tblControl.Rows.Clear();
            // Both directions are filtered. The source side supplies the rows, and the destination
            // side supplies the dropdown choices.
            List<Logic.xcSPFields> srcfields = filterfields(destFields.SourceFieldsList, destFields.DestinationFieldsList, true);
            List<Logic.xcSPFields> destfields = filterfields(destFields.DestinationFieldsList, destFields.SourceFieldsList, false);


            int count = srcfields.Count;
            if (count > 0)
                phMapping.Visible = true;
            else
                phMapping.Visible = false;
            // Index -1 builds the header row, so the table always has one more row than there are
            // source fields. StoreMappedColumns skips that header.
            for (int i = -1; i < count; i++)
            {
                TableRow row = new TableRow();
                TableCell sTCell = new TableCell();
                TableCell dTCell = new TableCell();
                if (i == -1)
                {
                    Belvovan.Lib.xcLabel sLabel = new Belvovan.Lib.xcLabel();
                    sLabel.ID = "lbl1";
                    sLabel.Text = Belvovan.CommonCore.xcAdminResources.SourceColumns;
                    sLabel.Font.Underline = true;
                    sLabel.Font.Bold = true;

                    Belvovan.Lib.xcLabel dLabel = new Belvovan.Lib.xcLabel();
                    dLabel.ID = "lbl2";
                    dLabel.Text = Belvovan.CommonCore.xcAdminResources.DestinationColumns;
                    dLabel.Font.Underline = true;
                    dLabel.Font.Bold = true;

                    sTCell.Controls.Add(sLabel);
                    dTCell.Controls.Add(dLabel);
                }
                else
                {
                    //for Source Fields
                    if (i < srcfields.Count)
                    {
                        Belvovan.Lib.xcLabel sLabel = new Belvovan.Lib.xcLabel();
                        sLabel.ID = srcfields[i].Id.ToString();
                        sLabel.Text = Microsoft.Security.Application.Encoder.HtmlEncode(srcfields[i].Title);
                        sLabel.Attributes.Add("InternalName", srcfields[i].InternalName);
                        sLabel.Font.Bold = true;
                        sTCell.Controls.Add(sLabel);
                    }

                    //for destination fields...
                    if (i < srcfields.Count)
                    {
                        Belvovan.Lib.xcDropDownList ddl = new Belvovan.Lib.xcDropDownList();
                        // Fixed IDs ("lbl1", "lbl2", field guids, "ddl-0", "ddl-1", ...) let
                        // controls rebuilt on postback pick up their posted values.
                        // StoreMappedColumns parses the label ID back into a Guid.
                        ddl.ID = "ddl-" + i;

                        // The first item, "Empty" with value "", means "don't map".
                        // StoreMappedColumns turns it into DeleteThisColumn, and
                        // ddl_SelectedIndexChanged resets clashing dropdowns to it.
                        RadComboBoxItem ddlliNone = new RadComboBoxItem();
                        ddlliNone.Value = "";
                        ddlliNone.Text = Microsoft.Security.Application.Encoder.HtmlEncode("Empty");

                        ddl.Items.Add(ddlliNone);
                        foreach (Logic.xcSPFields itemx in destfields)
                        {
                            RadComboBoxItem ddlli = new RadComboBoxItem(itemx.Title, itemx.Id.ToString());
                            ddlli.Attributes.Add("InternalName", itemx.InternalName);
                            // A destination field is offered only when its type matches the source
                            // field. A field with a ListId that isn't a User field also needs the
                            // same ListId as the source field.
                            if (srcfields[i].FieldType == itemx.FieldType)
                            {
                                //for null ListId   
                                if (string.IsNullOrEmpty(itemx.ListId) || itemx.FieldType == SPFieldType.User)
                                {
                                    ddl.Items.Add(ddlli);
                                }
                                //for other ListId, need to check whether it matches source listId...if its the case then only add as dest field
                                else
                                {
                                    if (srcfields[i].ListId == itemx.ListId)
                                    {
                                        ddl.Items.Add(ddlli);
                                    }
                                }
                            }
                        }
                        // AutoPostBack makes each choice post back at once, so clashing choices
                        // are reset right away.
                        ddl.SelectedIndexChanged += new RadComboBoxSelectedIndexChangedEventHandler(ddl_SelectedIndexChanged);

                        //set auto post back to true
                        ddl.AutoPostBack = true;
                        dTCell.Controls.Add(ddl);
                    }
                }
                row.Cells.Add(sTCell);
                row.Cells.Add(dTCell);
                tblControl.Rows.Add(row);

            }
        }

        private void ddl_SelectedIndexChanged(Object o, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            //When a destination column is chosen, reset any other drop down mapped to the same destination column
            Belvovan.Lib.xcDropDownList ddlCur = o as Belvovan.Lib.xcDropDownList;
            // Goes from the dropdown to its cell, row and table, then skips the header row.
            Table tbl = (Table)ddlCur.Parent.Parent.Parent;
            bool isFirst = true;
            foreach (TableRow row in tbl.Rows)
            {
                if (isFirst)
                {
                    isFirst = false;
                    continue;
                }
                TableCell dTcell = row.Cells[1];
                if (dTcell.Controls.Count > 0)
                {
                    Belvovan.Lib.xcDropDownList ddl = (Belvovan.Lib.xcDropDownList)dTcell.Controls[0];
                    // Choices of "Empty" never clash. For example, if ddl-0 already holds field X
                    // and ddl-2 now picks X, ddl-0 is reset to index 0 ("Empty").
                    if (ddl.ID != ddlCur.ID && ddl.SelectedValue == ddlCur.SelectedValue && ddl.SelectedValue != "")
                    {
                        ddl.SelectedIndex = 0;
                    }
                }
            }
        }

       
    }
}
