/*
 * Serves an admin page that lists governance policies with their instances in a nested Telerik
 * grid, and lets users create, edit, convert, delete, activate and scope them. Grid commands and
 * toolbar buttons first load the chosen row into view-state properties (policy id, type id and
 * column values). NavigateWizard then either redirects to Governance/Categories.aspx, switches the
 * multiview to the instance-selection view, or saves the instance and returns to the grid.
 * Instance scopes are the tree selection list serialized to a string and handed to the
 * GovernancePolicy data layer. Event handlers are wired again in Page_Load on every request,
 * because state lives only in ViewState and the inherited Properties store.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
using Telerik.Web.UI;
using System.Data;
using xcAdmin.Logic;
using System.Collections;
using galsaRio.Logic;
using SPWeb = Microsoft.SharePoint.Client.Web;
using Microsoft.SharePoint;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.OuterModel.CommonProcessing;
using System.Collections.Generic;
using Resources;
using Belvovan.Core.Logic.Operations.Support;
using System.Security;
using System.Data.SqlClient;
using Belvovan.AdminUtils;
using System.Text;
using System.Linq;
using System.Xml.Linq;

namespace xcAdmin
{
    /// <summary>
    /// Page class built on xcPage, which supplies the Properties store and SessionId used below;
    /// every handler shares state through the view-state properties declared here.
    /// </summary>
    public class xcGovernancePolicy : xcPage
    {
        private const string xcAdminConn = "xcAdmin";

        /// <summary>
        /// Protected fields follow the ASP.NET code-behind convention and bind by ID to the server
        /// controls declared in the page markup.
        /// </summary>
        protected Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager2;
        protected Telerik.Web.UI.RadAjaxLoadingPanel loadingPanel1;
        protected Belvovan.Lib.xcPanel LoadPanel;
        protected Belvovan.Lib.xcLabel lblManageGovPolicyTitle;
        protected Belvovan.Lib.xcLabel lblLoggedInUser;
        protected Belvovan.Lib.xcHyperLink lnkHelp;
        protected System.Web.UI.UpdatePanel updStatus;
        protected Belvovan.Lib.xcLabel lblStatus;
        protected System.Web.UI.Timer TimerMaster1;
        protected System.Web.UI.UpdatePanel updWizardPolicy;
        protected Belvovan.Lib.xcMultiView mvGovPolicy;
        protected Belvovan.Lib.xcView vwGovPolicies;
        protected System.Web.UI.UpdatePanel updgrd;
        protected Belvovan.Lib.xcGrid grdGovPolicy;
        protected Belvovan.Lib.xcView vwGovWizard;
        protected xcGovernanceWizard GovernanceWizard;
        protected Belvovan.Lib.xcView vwGovPolicyInstanceSelection;
        protected Belvovan.Lib.xcLabel lblWizardInstanceTitle;
        protected Belvovan.Lib.xcLabel lblInstance;
        protected Belvovan.Lib.xcTextBox txtInstanceName;
        protected Belvovan.Lib.xcPanel pnlSelection;
        protected Selection1 InstanceScopeSelection;
        protected System.Web.UI.UpdatePanel updInstanceButtons;
        protected Belvovan.Lib.xcButton btnAddInstance;
        protected Belvovan.Lib.xcButton btnUpdateInstance;
        protected Belvovan.Lib.xcButton btnCancelInstance;

        // Support page properties


        protected override void OnLoadComplete(EventArgs e)
        {
            // This runs after Page_Load, so on the first request these settings override the
            // USERMGMNT mode Page_Load set on the same tree controls. The scope picker ends in
            // SITE mode with minimum rank 3 and no mixed node types.
            base.OnLoadComplete(e);
            if (!IsPostBack)
            {
                InstanceScopeSelection.isMainPageSelection = false;
                InstanceScopeSelection.TreeBuilder.QuickSearch.SetMode("SITE");
                InstanceScopeSelection.TreeBuilder.QuickSearch.trv.allowMixedTypes = false;
                InstanceScopeSelection.TreeBuilder.QuickSearch.trv.minimumRank = 3;
                InstanceScopeSelection.TreeBuilder.trvTB.Mode = "SITE";
                InstanceScopeSelection.TreeBuilder.trvTB.allowMixedTypes = false;
                InstanceScopeSelection.TreeBuilder.trvTB.minimumRank = 3;
            }
        }
      
        /// <summary>
        /// Exposes the page's help link to other controls.
        /// </summary>
        public xcHyperLink lnkAddHelp
        {
            get { return lnkHelp; }
        }

        /// <summary>
        /// View-state flag that TimerMaster_Tick reads to decide whether to poll the wizard's
        /// cache. The first read stores false, and SetTimerValues writes it.
        /// </summary>
        public bool browseOpen
        {
            get
            {
                if (this.ViewState["browseOpen"] == null)
                    this.ViewState["browseOpen"] = false;
                return (bool)this.ViewState["browseOpen"];
            }
            set
            {
                this.ViewState["browseOpen"] = value;
            }
        }

        public int savedInterval
        {
            get
            {
                if (this.ViewState["savedInterval"] == null)
                    this.ViewState["savedInterval"] = -1;
                return (int)this.ViewState["savedInterval"];
            }
            set
            {
                this.ViewState["savedInterval"] = value;
            }
        }

        /// <summary>
        /// The first read of TaskID creates a new GUID string and stores it in Properties. Later
        /// reads return that same id until something assigns a different one.
        /// </summary>
        private string TaskID
        {
            get
            {
                if (!Properties.ContainsKey("TaskID"))
                {
                    Properties["TaskID"] = Guid.NewGuid().ToString();
                }
                return (string)Properties["TaskID"];
            }
            set { Properties["TaskID"] = value; }
        }

        /// <summary>
        /// Defaults to default(DateTime), which is DateTime.MinValue, when nothing was stored.
        /// </summary>
        private DateTime dtStarted
        {
            get
            {
                if (this.ViewState["dtStarted"] == null)
                    this.ViewState["dtStarted"] = default(DateTime);
                return (DateTime)this.ViewState["dtStarted"];
            }
            set
            {
                this.ViewState["dtStarted"] = value;
            }

        }

        /// <summary>
        /// Column values of the selected policy row, filled in place by ExtractValuesFromItem in
        /// GetValuesFromSelectedRow. The getter returns the instance held in ViewState, so those
        /// additions persist across postbacks. grdGovPolicy_ItemCommand replaces it with an empty
        /// table before each command, and callers read its "PolicyName" key.
        /// </summary>
        private Hashtable CurrentPolicyValues
        {
            get
            {
                if (this.ViewState["CurrentPolicyValues"] == null)
                    this.ViewState["CurrentPolicyValues"] = new Hashtable();
                return (Hashtable)this.ViewState["CurrentPolicyValues"];
            }
            set
            {
                this.ViewState["CurrentPolicyValues"] = value;
            }
        }

        private Hashtable CurrentPolicyInstanceValues
        {
            get
            {
                if (this.ViewState["CurrentPolicyInstanceValues"] == null)
                    this.ViewState["CurrentPolicyInstanceValues"] = new Hashtable();
                return (Hashtable)this.ViewState["CurrentPolicyInstanceValues"];
            }
            set
            {
                this.ViewState["CurrentPolicyInstanceValues"] = value;
            }
        }

        /// <summary>
        /// Id of the selected policy. It defaults to 0, and grdGovPolicy_ItemCommand resets it to
        /// -1. OnWizardCompleted treats -1 as a newly created policy, and the edit path in
        /// NavigateWizard acts only on values above 0.
        /// </summary>
        private int CurrentPolicyId
        {
            get
            {
                if (this.ViewState["CurrentPolicyId"] == null)
                    this.ViewState["CurrentPolicyId"] = 0;
                return (int)this.ViewState["CurrentPolicyId"];
            }
            set
            {
                this.ViewState["CurrentPolicyId"] = value;
            }
        }

        /// <summary>
        /// Text of the xcGovernanceTypeId cell of the selected row; NavigateWizard checks it before
        /// it allows an edit.
        /// </summary>
        private string CurrentTypeId
        {
            get
            {
                if (this.ViewState["CurrentTypeId"] == null)
                    this.ViewState["CurrentTypeId"] = "";
                return (string)this.ViewState["CurrentTypeId"];
            }
            set
            {
                this.ViewState["CurrentTypeId"] = value;
            }
        }

        /// <summary>
        /// Instance id used for edit, delete and activation. grdGovPolicy_ItemCommand resets it to
        /// -1, and GetCurrentInstanceId sets 0 when a policy row has no nested instance rows.
        /// ItemDataBound also overwrites it while binding each instance row.
        /// </summary>
        private int CurrentPolicyInstanceId
        {
            get
            {
                if (this.ViewState["CurrentPolicyInstanceId"] == null)
                    this.ViewState["CurrentPolicyInstanceId"] = -1;
                return (int)this.ViewState["CurrentPolicyInstanceId"];
            }
            set
            {
                this.ViewState["CurrentPolicyInstanceId"] = value;
            }
        }

        // Private properties for managing state
        private List<galsaRio.Logic.PTTreeNode> SiteCollectionSelection
        {
            // Returns null until a list has been stored. The setter skips null, so once a list is
            // stored it can only be replaced, never cleared back to null.
            get
            {
                if (Properties["SiteCollectionSelection"] == null)
                    return null;
                else
                    return (List<galsaRio.Logic.PTTreeNode>)Properties["SiteCollectionSelection"];
            }
            set
            {
                if (value != null && value != null)
                    Properties["SiteCollectionSelection"] = value;
            }
        }

        /// <summary>
        /// Operation code of the current policy, fetched when the instance selection view opens; it
        /// reads as an empty string until then.
        /// </summary>
        private string OperationCode
        {
            get
            {
                if (Properties["OperationCode"] == null)
                    Properties["OperationCode"] = "";
                return Properties["OperationCode"].ToString();
            }
            set
            {
                Properties["OperationCode"] = value;
            }
        }

        /// <summary>
        /// Handlers are attached on every request because delegate subscriptions are not kept
        /// between postbacks. ASP.NET raises control postback events after Load, so the wizard,
        /// timer and selection events must be wired here for them to reach this page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // load Quick Links for Content and Back end
            MenuCommon.PageLoad(this, false);

            // Initialize events in the web user controls for page logic processing
            GovernanceWizard.WizardCompleted += new WizardCompletedEventHandler(OnWizardCompleted);
            TimerMaster1.Tick += new EventHandler<EventArgs>(TimerMaster_Tick);

            // The selection control gets these names on every request, before its events fire.
            InstanceScopeSelection.NodeSelectionName = "NODESELECTIONGPI";
            InstanceScopeSelection.CommonScopeName = "COMMONSCOPEGPI";

            InstanceScopeSelection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);
            InstanceScopeSelection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);

            if (!IsPostBack)
            {
                lblLoggedInUser.Text = string.Format("Current User: {0}", SPAccessC.GetUserName());

                InstanceScopeSelection.isMainPageSelection = false;
                InstanceScopeSelection.TreeBuilder.trvTB.Mode = "USERMGMNT";
                InstanceScopeSelection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");

                // The grid view is set up only on the first request; later postbacks keep the
                // multiview state from ViewState.
                InitializePolicies();
            }
        }

        #region Policy Support 

        /// <summary>
        /// Returns the page to the first view of the multiview and refreshes its update panel.
        /// Save, cancel, activation and wizard completion all call this to come back to the grid.
        /// </summary>
        protected void InitializePolicies()
        {
            lblManageGovPolicyTitle.Text = WizardQuestions.ManageGovPolicyTitle;
            mvGovPolicy.ActiveViewIndex = 0;
            updWizardPolicy.Update();
        }

        /// <summary>
        /// Builds a new DataSet holding the policy table and then the instance table, reading both
        /// from the data layer. Every grid rebind therefore shows current data.
        /// </summary>
        protected DataSet LoadGovernancePoliciesGrid()
        {
            DataSet data = new DataSet();
            DataTable policyData = GovernancePolicy.LoadGovernancePolicies();
            DataTable instanceData = GovernancePolicy.LoadPolicyInstances();
            data.Tables.Add(policyData);
            data.Tables.Add(instanceData);
            return data;
        }

        // Common Navigation for Wizard using Branch and Navigate Commands
        protected void NavigateWizard(string CommandName)
        {
            // Any earlier status text is cleared before the command runs.
            lblStatus.Text = "";
            string redirectionUrl = "";

            // In pure SharePoint mode the redirects get the full redirection URL as a prefix;
            // otherwise the relative path is used as is.
            if (CoreCommon.isPureSP)
            {
                redirectionUrl = SPAccessC.GetRedirectionFullUrl();
            }

            switch (CommandName)
            {
                case "CreatePolicy":
                    // Clears cached editor data for id -1 before redirecting with PolicyId=-1, so
                    // the category editor starts empty. A redirect with endResponse true stops the
                    // request, so the panel updates at the end do not run.
                    GovernancePolicy.ClearCache(SessionId, "-1");
                    Response.Redirect(redirectionUrl + "Governance/Categories.aspx?SessionId=" + SessionId + "&PolicyId=-1", true);
                    break;
                case ("GbcEditPolicy"):
                case ("EditSelected"):
                    string PolicyId = CurrentTypeId;
                    // Rows whose type id text differs from Guid.Empty.ToString() get the ConvertGP
                    // message instead of the editor.
                    if (PolicyId != Guid.Empty.ToString())
                    {
                        ShowMessage(xcAdminResources.ConvertGP);
                        break;
                    }

                    // Only a positive policy id is redirected. With 0 or -1 the case just falls
                    // through to the panel updates.
                    if (CurrentPolicyId > 0)
                    {
                        GovernancePolicy.ClearCache(SessionId, CurrentPolicyId.ToString());
                        Response.Redirect(redirectionUrl + "Governance/Categories.aspx?SessionId=" + this.SessionId + "&PolicyId=" + CurrentPolicyId, true);
                    }
                    break;
                case ("GbcAddInstance"):
                case ("GbcEditInstance"):
                    // Each opening of the selection view starts with a new, empty list, so no
                    // nodes carry over from an earlier instance.
                    this.SiteCollectionSelection = new List<galsaRio.Logic.PTTreeNode>();

                    OperationCode = GovernancePolicy.GetPolicyOperationCode(CurrentPolicyId);
                    string PolicyName = "";
                    if (CurrentPolicyValues.ContainsKey("PolicyName"))
                        PolicyName = CurrentPolicyValues["PolicyName"].ToString();

                    // With these values neither the (3,3) nor the (5,3) pair matches, so
                    // currentMode is "USERMGMNT". Since 1 differs from 4, mixedTree is true and
                    // the minimum rank is 1.
                    int  minRank=1, maxRank=4;
                    string farm = xcAdmin.Logic.Actions.GetFarm(this);
                    string currentMode = (minRank == 3 && maxRank == 3) ? "SITE" : (minRank == 5 && maxRank == 3) ? "LIST" : "USERMGMNT";
                    bool mixedTree = minRank != maxRank;

                    // The quick search and the tree are rooted at the farm returned by
                    // Actions.GetFarm, then both get the same mode, mixing rule and minimum rank.
                    InstanceScopeSelection.TreeBuilder.QuickSearch.TopFarm = farm;
                    InstanceScopeSelection.TreeBuilder.QuickSearch.TopType = "FARM";
                    InstanceScopeSelection.TreeBuilder.QuickSearch.TopGuid = farm;

                    InstanceScopeSelection.TreeBuilder.QuickSearch.SetMode(currentMode);
                    InstanceScopeSelection.TreeBuilder.QuickSearch.trv.allowMixedTypes = mixedTree;
                    InstanceScopeSelection.TreeBuilder.QuickSearch.trv.minimumRank = minRank;

                    InstanceScopeSelection.TreeBuilder.trvTB.Mode = currentMode;
                    InstanceScopeSelection.TreeBuilder.trvTB.allowMixedTypes = mixedTree;
                    InstanceScopeSelection.TreeBuilder.trvTB.minimumRank = minRank;

                    // Nodes checked during an earlier visit are cleared from the quick-search
                    // tree.
                    InstanceScopeSelection.TreeBuilder.tvQS.UnselectAllNodes();

                    // The local resource text is a format string that takes the policy name as its
                    // {0} argument.
                    string sFmtStrInstance = base.GetLocalResourceObject("lblWizardInstanceTitle.Text").ToString();
                    lblWizardInstanceTitle.Text = string.Format(sFmtStrInstance, PolicyName);

                    // There is an issue here with how the radtreeview is drawn - in design they are visible! - so turn off
                    InstanceScopeSelection.btnApplyPicker.Visible = false;
                    InstanceScopeSelection.btnCancelPicker.Visible = false;
                    InstanceScopeSelection.TreeBuilder.QuickSearch.ShowResults(false);

                    // For an add, this new object is what decides which of the Add and Update
                    // buttons show below.
                    PolicyInstance instance = new PolicyInstance();

                    if (CommandName == "GbcEditInstance")
                    {
                        // Loads the instance whose id grdGovPolicy_ItemCommand found through
                        // GetCurrentInstanceId, which is the first nested instance row of the
                        // selected policy.
                        instance = GovernancePolicy.GetPolicyInstance(CurrentPolicyInstanceId);

                        if (instance.xcGovPolicyInstanceId > 0)
                        {
                            // The stored scope string is deserialized into the selection control,
                            // copied into SiteCollectionSelection and drawn into the tree. The
                            // picker click is then called with null arguments, just as a user
                            // click would call it.
                            InstanceScopeSelection.SelectionList = xcSchedule.DeserializeSelection(instance.PolicyScope);
                            this.SiteCollectionSelection.AddRange(InstanceScopeSelection.SelectionList);
                            InstanceScopeSelection.Refresh(InstanceScopeSelection.SelectionList);
                            InstanceScopeSelection.TreeBuilder.QuickSearch.ShowResults(false);
                            // Simply simulate another click for the Picker
                            InstanceScopeSelection.btnPicker_Click(null, null);
                        }
                    }

                    // An id of 0 shows only Add, a positive id shows only Update, and a negative
                    // id hides both.
                    btnAddInstance.Visible = (instance.xcGovPolicyInstanceId == 0);
                    btnUpdateInstance.Visible = (instance.xcGovPolicyInstanceId > 0);

                    // For a new instance, the selection, picker and target menu are reset, so the
                    // tree opens with nothing chosen.
                    if (instance.xcGovPolicyInstanceId == 0)
                    {
                        InstanceScopeSelection.ClearSelection();
                        InstanceScopeSelection.btnPicker_Click(false, null);
                        InstanceScopeSelection.TreeBuilder.ClearTargetMenu();
                        InstanceScopeSelection.TreeBuilder.QuickSearch.ShowResults(false);
                    }

                    mvGovPolicy.SetActiveView(vwGovPolicyInstanceSelection);
                    break;
                case "AddInstance":
                case "UpdateInstance":
                case "CancelInstance":
                    // Cancel skips saving but still rebinds the grid and returns to it. A failed
                    // validation breaks out first, leaving the user on the selection view with the
                    // error messages shown.
                    bool bSuccess = true;
                    if (CommandName != "CancelInstance")
                        bSuccess = UpdateInstanceProcess(CommandName); // Validate and set the Selection for this Instance
                    if (!bSuccess)
                    {
                        break;
                    }
                    grdGovPolicy.Rebind();
                    InitializePolicies();
                    break;
                case ("ConvertPolicy"):
                    // Messages from the conversion are shown only when there are any; the grid is
                    // rebound either way so converted policies appear.
                    List<string> convertPolicyMessages = GovernancePolicy.ConvertGovernancePolicyProcess();
                    if (convertPolicyMessages.Count > 0)
                    {
                        string msg = MenuCommon.ConsolidateMessages(convertPolicyMessages.ToArray());
                        MenuCommon.ShowMessage(lblStatus, "", msg, updStatus, MsgImageType.OK);
                    }
                    grdGovPolicy.Rebind();
                    break;
               
            }
            // Both update panels are refreshed after any command so that partial postbacks render
            // the new view and status.
            updWizardPolicy.Update();
            updStatus.Update();
        }

        // Handle back to Governance Policies
        protected void btnPolicy_Click(object sender, EventArgs e)
        {
            string sCmdName = "";
            Button btn = sender as Button;
            ImageButton iBtn = sender as ImageButton;
            RadButton radBtn = sender as RadButton;
            if (btn != null)
                sCmdName = btn.CommandName;
            if (iBtn != null)
                sCmdName = iBtn.CommandName;
            if (radBtn != null)
                sCmdName = radBtn.CommandName;
            NavigateWizard(sCmdName);
        }

        // Update Selection for the Policy Instance
        protected bool UpdateInstanceProcess(string action)
        {
            string[] sInsMessage = new string[3];
            bool bResult = true;
            if (InstanceScopeSelection.TreeBuilder.Visible)
            {
                // The picker result is negated, so a true from ApplyPicker counts as a failure.
                // Slot 0 is preset to NOVALIDSELECTION for that case.
                bResult = !InstanceScopeSelection.ApplyPicker();
                sInsMessage[0] = xcAdminResources.NOVALIDSELECTION;
            }

            // Now validate both prompts first
            bResult = bResult && ValidatePrompts(sInsMessage, action);
            if (!bResult)
            {
                MenuCommon.DisplayMessages(sInsMessage, btnCancelInstance, updInstanceButtons, btnCancelInstance);
                return false;
            }
            string userName = SPAccessC.GetUserName();
            // The scope is stored as the serialized selection list, the same format NavigateWizard
            // deserializes when editing.
            string PolicyScope = xcSchedule.SerializeSelection(InstanceScopeSelection.SelectionList);
            switch (action)
            {
                case "AddInstance":
                    // The instance name is HTML-encoded before it is stored.
                    CreatePolicyScope(CurrentPolicyId, Microsoft.Security.Application.Encoder.HtmlEncode(txtInstanceName.Text), PolicyScope, userName);
                    break;
                case "UpdateInstance":
                    UpdatePolicyScope(CurrentPolicyInstanceId, Microsoft.Security.Application.Encoder.HtmlEncode(txtInstanceName.Text), PolicyScope, userName);
                    break;
                default:
                    break;
            }
            return true;
        }

        // Validate page prompts
        protected bool ValidatePrompts(string[] sMessage, string action)
        {
            int i = 0;
            bool bResult = true;

            // Policy can have default empty instance names

            if (txtInstanceName.Text == "")
                txtInstanceName.Text = CurrentPolicyId.ToString();
            else
            {
                // A name that already exists for this policy is accepted only when it belongs to
                // the instance in CurrentPolicyInstanceId. For example, editing instance 7 and
                // keeping its name returns 7 and passes, while a name owned by instance 9 fails.
                int id = GovernancePolicy.GetInstanceId(CurrentPolicyId, txtInstanceName.Text);
                if (id > -1) // new instance name must not be already in archive for this new entry
                {
                    if (id != CurrentPolicyInstanceId)
                    {
                        sMessage[i] = "You must enter a Unique Instance Name";
                        i++;
                        bResult = false;
                    }
                }
            }

            // At least one target must be chosen in the scope tree.
            if (InstanceScopeSelection.SelectionList.Count == 0)
            {
                sMessage[i] = xcAdminResources.YouMustSelectTarget;
                i++;
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Fetches the instance's policy data. Any message the data layer returns by ref is shown
        /// through ShowMessage, which also clears the grid selection.
        /// </summary>
        protected GovernancePolicyData GetPolicyScopeData(int InstanceId)
        {
            string message = "";
            GovernancePolicyData Policy = GovernancePolicy.GetPolicyInstanceData(InstanceId, ref message);
            if (!string.IsNullOrEmpty(message))
                ShowMessage(message);
            return Policy;
        }

        /// <summary>
        /// The success text is built first and passed by ref, so lblStatus shows whatever text the
        /// data layer leaves in it.
        /// </summary>
        protected bool CreatePolicyScope(int PolicyId, string InstanceName, string PolicyScope, string sUser)
        {
            string sMessage = "";
            string sPolicyName = "";
            if (CurrentPolicyValues.ContainsKey("PolicyName"))
                sPolicyName = CurrentPolicyValues["PolicyName"].ToString();
            sMessage = string.Format(WizardQuestions.PolicyInstanceHasBeenCreated, sPolicyName);

            bool bResult = GovernancePolicy.CreatePolicyScope(PolicyId, InstanceName, PolicyScope, sUser, ref sMessage);
            lblStatus.Text = sMessage;
            return bResult;
        }

        /// <summary>
        /// Passes the page's CurrentPolicyId together with the given instance id and policy name.
        /// As with creation, lblStatus shows the ref message that comes back.
        /// </summary>
        protected bool UpdatePolicyScope(int InstanceId, string InstanceName, string PolicyScope, string sUser)
        {
            string sMessage, sFmtStr;
            string sPolicyName = "";
            if (CurrentPolicyValues.ContainsKey("PolicyName"))
                sPolicyName = CurrentPolicyValues["PolicyName"].ToString();
            sFmtStr = string.Format(WizardQuestions.PolicyInstanceHasBeenUpdated, sPolicyName);

            bool bResult = GovernancePolicy.UpdatePolicyScope(CurrentPolicyId, InstanceId, InstanceName, PolicyScope, sUser, sPolicyName, ref sFmtStr);
            sMessage = sFmtStr;
            lblStatus.Text = sMessage;


            return bResult;
            
        }

        #endregion

        #region Grid events and operations

        /// <summary>
        /// Telerik raises this whenever the grid needs data, including after every Rebind call on
        /// this page.
        /// </summary>
        protected void grdGovPolicy_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            grdGovPolicy.DataSource = LoadGovernancePoliciesGrid();
        }
        /// <summary>
        /// Replaces the built-in sort for the two named tables with a three-state cycle. A new
        /// column starts Descending. Clicking the same column again moves Descending to Ascending,
        /// Ascending to None, and None back to Descending. For example, three clicks on PolicyName
        /// give Descending, Ascending, None.
        /// </summary>
        protected void grdGovPolicy_SortCommand(object source, GridSortCommandEventArgs e)
        {
            GridTableView currentMasterTable = e.Item.OwnerTableView;
            if (currentMasterTable.Name == "xcGovernancePolicy" || currentMasterTable.Name == "xcGovPolicyInstance")
            {
                e.Canceled = true; //disable the beginning sort
                GridSortExpression expression = new GridSortExpression();
                expression.FieldName = e.SortExpression; //set the sortexpression to the target

                // Set the sort order in four steps
                if (currentMasterTable.SortExpressions.Count == 0 || currentMasterTable.SortExpressions[0].FieldName != e.SortExpression)
                {
                    expression.SortOrder = GridSortOrder.Descending;
                }
                else
                {
                    if (currentMasterTable.SortExpressions[0].SortOrder == GridSortOrder.Descending)
                    {
                        expression.SortOrder = GridSortOrder.Ascending;
                    }
                    else if (currentMasterTable.SortExpressions[0].SortOrder == GridSortOrder.Ascending)
                    {
                        expression.SortOrder = GridSortOrder.None;
                    }
                    else if (currentMasterTable.SortExpressions[0].SortOrder == GridSortOrder.None)
                    {
                        expression.SortOrder = GridSortOrder.Descending;
                    }
                }
                currentMasterTable.SortExpressions.AddSortExpression(expression);
                currentMasterTable.Rebind(); // finally rebinding the nestedgrid
                updWizardPolicy.Update();
            }
        }

        // Set State of Controls
        protected void grdGovPolicy_ItemDataBound(Object sender, GridItemEventArgs e)
        {
            // Labled Add as Create Policy
            if (e.Item is Telerik.Web.UI.GridCommandItem)
            {
                GridCommandItem footerItem = e.Item as GridCommandItem;
                RadButton btn = (RadButton)footerItem.FindControl("btnAddGP1");
                bool bResult = (GovernancePolicy.GetGovPoliciesForConverstion().Rows.Count > 0);
                btn.Visible = bResult;
                grdGovPolicy.Columns.FindByUniqueName("TypeName").Visible=bResult;
                return;
            }

            if (e.Item is GridDataItem)
            {
                // Icons use local paths under the client object model, and otherwise the _layouts
                // images under the base URL.
                string sCPPATH = CPCommonA.GetCPBaseURL();
                GridDataItem dataItem = e.Item as GridDataItem;
                string sTableName = dataItem.OwnerTableView.Name;
                switch (sTableName)
                {
                    case "xcGovernancePolicy": // Same as for Link in other lists
                        ((ImageButton)dataItem["GbcEditPolicy"].Controls[0]).ImageUrl = SPAccessC.isClientOM ? "images/edit.gif" : sCPPATH + "/_layouts/images/edit.gif";

                        // The add-instance icon shows only on policies whose PolicyInstances count
                        // is 0.
                        ImageButton ios = (ImageButton)dataItem["GbcAddInstance"].Controls[0];
                        ios.ImageUrl = SPAccessC.isClientOM ? "images/add.gif" : sCPPATH + "/_layouts/images/createcontent.gif";

                        DataRowView dr = (DataRowView)dataItem.DataItem;
                        var count=CoreCommon.xc2Int(dr["PolicyInstances"].ToString());
                        ios.Visible = (count == 0) ? true : false;

                        string sPolicyName = dataItem["PolicyName"].Text;
                        ((ImageButton)dataItem["DeletePolicy"].Controls[0]).Attributes.Add("onclick", string.Format("return confirm('Are you sure you want to delete Policy: {0}')", Microsoft.Security.Application.Encoder.JavaScriptEncode(sPolicyName, false)));
                        dataItem["PolicyName"].Font.Bold = true;
                        break;
                    case "xcGovPolicyInstance":
                        // Set proper Id for Nested Items
                        CurrentPolicyInstanceId = CoreCommon.xc2Int(dataItem.OwnerTableView.DataKeyValues[dataItem.ItemIndex]["xcGovPolicyInstanceId"].ToString());
                        var d=GetPolicyScopeData(CurrentPolicyInstanceId);
                        ((ImageButton)dataItem["GbcEditInstance"].Controls[0]).ImageUrl = SPAccessC.isClientOM ? "images/edit.gif" : sCPPATH + "/_layouts/images/edit.gif";
                        ((ImageButton)dataItem["GbcScheduleJob"].Controls[0]).ImageUrl = "images/action.png";

                        // The scope XML is rewritten as one line per Item element, with its URL
                        // and name attributes HTML-encoded. For example, <Item URL="/sites/a"
                        // name="A"/> becomes "/sites/a (A)<br/>". Empty scope text is left
                        // unchanged.
                        string PolicyScope = dataItem["PolicyScope"].Text;
                        if (!string.IsNullOrEmpty(PolicyScope))
                        {
                            var scopeItems = from listitem in XElement.Parse(PolicyScope).Elements("Item")
                                    select Microsoft.Security.Application.Encoder.HtmlEncode(listitem.Attribute("URL").Value) + " (" + Microsoft.Security.Application.Encoder.HtmlEncode(listitem.Attribute("name").Value) + ")";
                            if (scopeItems.Count() > 0)
                            {
                                StringBuilder sBuilder = new StringBuilder("");
                                foreach (string listItem in scopeItems)
                                {
                                    sBuilder.Append(string.Format("{0}<br/>", listItem));
                                }
                                dataItem["PolicyScope"].Text = sBuilder.ToString();

                            }
                        }
                       break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles both deletion buttons and ignores command sources that are not a RadButton. For
        /// btnDelete, a first pass checks every selected policy for provisioning templates that use
        /// it. If any are found, the whole delete is cancelled and they are listed. Otherwise the
        /// second pass deletes each selected policy, or its first instance for btnDeleteScope.
        /// </summary>
        protected void grdGovPolicy_DeleteCommand(object source, GridCommandEventArgs e)
        {
            string msg = "";
            string sConfMessage = "";
            string sMessage = "";
            string sProvDataContractDelSP = "";
            string sAnswersDelSP = "";
            string sProvDelSP = "";
            string sCPInstanceDeleteSP = "";
            string sCPJobSP = "";

            var button = e.CommandSource as RadButton;
            if (button == null)
                return;
            int index = 0;
            if (button.ID == "btnDelete")
            {
                string cancelMsg = "";
                foreach (GridDataItem item in grdGovPolicy.SelectedItems)
                {
                    string tableName = item.OwnerTableView.Name;
                    if (tableName == "xcGovernancePolicy")
                    {
                        GridDataItem selectedItem = GetValuesFromSelectedRow(index);
                        DataTable dt = ProvisionActions.GetProvisionTemplatePoliciesByPolicyId(CurrentPolicyId);
                        if (dt.Rows.Count > 0)
                        {
                            e.Canceled = true;
                            // The plural suffix follows the row count: 1 template gives "" and 2
                            // give "s".
                            string letterS = dt.Rows.Count > 1 ? "s" : "";
                            List<string> arrayList = dt.AsEnumerable().Select(dr => dr.Field<string>("Name")).ToList();
                            cancelMsg = AddMessage(cancelMsg, string.Format(WizardQuestions.Cancel_Delete_Policy, CurrentPolicyValues["PolicyName"].ToString(), letterS, string.Join(",", arrayList.ToArray())));
                        }
                    }
                    index++;
                }
                if (e.Canceled)
                {
                    ShowMessage(cancelMsg);
                    return;
                }
            }

            // Second pass. Each policy row gets its own parameter set, and the procedure names
            // chosen here are passed to DeletePolicyOrInstance.
            index = 0;
            bool errors = false;
            foreach (GridDataItem item in grdGovPolicy.SelectedItems)
            {
                string tableName = item.OwnerTableView.Name;
                if (tableName == "xcGovernancePolicy")
                {
                    string successMsg = "";
                    Dictionary<string, object> parms = new Dictionary<string, object>();
                    GridDataItem selectedItem = GetValuesFromSelectedRow(index);
                    string sPolicyName = CurrentPolicyValues["PolicyName"].ToString();
                    // A policy delete names five procedures, keyed by the policy id. A scope
                    // delete names only the job and instance procedures, keyed by the instance id,
                    // and the other three names stay empty.
                    if (button.ID == "btnDelete")
                    {
                        // Delete Governance Policy - all instances and other instance stuff
                        sCPJobSP = "UPDATE_SCHEDULEDJOB_FOR_POLICY";
                        sProvDataContractDelSP = "DELETE_DATACONTRACT_FOR_POLICY";
                        sAnswersDelSP = "DELETE_ANSWERS_FOR_POLICY";
                        sCPInstanceDeleteSP = "DELETE_INSTANCE_FOR_POLICY";
                        sProvDelSP = "DELETE_POLICY";
                        parms.Add("@xcGovernancePolicyId", CurrentPolicyId);
                        successMsg = string.Format(WizardQuestions.PolicyHasBeenDeleted, sPolicyName);
                        sConfMessage = string.Format(WizardQuestions.PolicyHasBeenDeleted, sPolicyName);
                        sMessage = "DeleteGovernancePolicy";
                    }
                    else if (button.ID == "btnDeleteScope")
                    {
                        // Takes the first nested instance of the policy row. When there is none
                        // the id is 0, a NoScope message is added and the row is skipped.
                        GetCurrentInstanceId(selectedItem);

                        if (CurrentPolicyInstanceId != 0)
                        {
                            // Delete Instance
                            sCPJobSP = "UPDATE_SCHEDULEDJOB_FOR_INSTANCE";
                            sCPInstanceDeleteSP = "DELETE_INSTANCE_FOR_INSTANCE";
                            parms.Add("@xcGovPolicyInstanceId", CurrentPolicyInstanceId);
                            successMsg = string.Format(WizardQuestions.PolicyInstanceHasBeenDeleted, sPolicyName);
                            string sInstanceDeleted = string.Format(WizardQuestions.PolicyInstanceHasBeenDeleted, sPolicyName);
                            string sPolicyNameText = string.Format(WizardQuestions.GovPolicyName, sPolicyName);
                            sConfMessage = sInstanceDeleted + " for " + sPolicyNameText;
                            sMessage = "DeleteGovernancePolicyInstance";
                        }
                        else
                        {
                            msg = AddMessage(msg, string.Format(WizardQuestions.GovPolicyName, sPolicyName) + ": " + xcAdminResources.NoScope);
                            index++;
                            continue;
                        }
                    }

                    // Each row has its own try block, so one failure is traced and reported while
                    // the remaining rows are still processed. The errors flag picks the summary
                    // prefix.
                    try
                    {
                        GovernancePolicy.DeletePolicyOrInstance(CurrentPolicyId, sProvDataContractDelSP, sAnswersDelSP, sProvDelSP, sCPInstanceDeleteSP, sCPJobSP, parms);
                        GovernancePolicy.SetTaskInfo(sConfMessage, sMessage);
                        msg = AddMessage(msg, successMsg);
                    }
                    catch (Exception ex)
                    {
                        errors = true;
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Deleting Policies or Policy Scope: " + ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch);
                        if (button.ID == "btnDelete")
                            msg = AddMessage(msg, string.Format(Belvovan.CommonCore.xcAdminResources.ErrorDeletingPolicy, sPolicyName, ex.Message));
                        else
                            msg = AddMessage(msg, string.Format(Belvovan.CommonCore.xcAdminResources.ErrorDeletingScope, sPolicyName, ex.Message));
                    }
                }
                index++;
            }
            // The summary starts with the completed or completed-with-errors text, followed by the
            // messages collected for each row.
            msg = (errors ? Belvovan.CommonCore.xcAdminResources.ProcessCompletedWithSomeErrors : Belvovan.CommonCore.xcAdminResources.ProcessCompleted) + ": " + msg;
            grdGovPolicy.Rebind();
            lblStatus.Text = msg;
            updWizardPolicy.Update();
            updStatus.Update();
        }

        /// <summary>
        /// Shows an OK message and clears the grid selection, so follow-up actions need a new
        /// selection.
        /// </summary>
        private void ShowMessage(string smessage)
        {
            MenuCommon.ShowMessage(lblStatus, "", smessage, updStatus, MsgImageType.OK);
            grdGovPolicy.SelectedIndexes.Clear();
            updWizardPolicy.Update();
        }

        /// <summary>
        /// Sets CurrentPolicyInstanceId to the first data key of the row's first nested table view.
        /// It stays 0 when there is no child item, no nested view or no key, and callers read 0 as
        /// a policy with no scope.
        /// </summary>
        private void GetCurrentInstanceId(GridDataItem selRow)
        {
            CurrentPolicyInstanceId = 0;

            if (selRow.ChildItem != null && selRow.ChildItem.NestedTableViews.Count() > 0)
            {
                if (selRow.ChildItem.NestedTableViews[0].DataKeyValues.Count > 0)
                {
                    string sid = selRow.ChildItem.NestedTableViews[0].DataKeyValues[0]["xcGovPolicyInstanceId"].ToString();
                    CurrentPolicyInstanceId = Convert.ToInt32(sid);
                }
            }
        }

        /// <summary>
        /// Joins messages through GovernancePolicy.AddMessage, so every handler on the page formats
        /// accumulated messages the same way.
        /// </summary>
        private string AddMessage(string msg, string add)
        {
            return GovernancePolicy.AddMessage(msg, add);
        }

        /// <summary>
        /// All current-row state is cleared first so that nothing from an earlier command leaks
        /// into this one. Edit and instance commands use only the first selected policy row,
        /// skipping instance rows, and return after navigating. EditSelected cancels the grid's own
        /// handling and reads SelectedItems[0] directly.
        /// </summary>
        protected void grdGovPolicy_ItemCommand(object source, GridCommandEventArgs e)
        {
            CurrentTypeId = "";
            CurrentPolicyId = -1;
            CurrentPolicyInstanceId = -1;
            CurrentPolicyValues = new Hashtable();
            CurrentPolicyInstanceValues = new Hashtable();

            switch (e.CommandName)
            {
                case "CreatePolicy":
                case "ConvertPolicy":
                    NavigateWizard(e.CommandName);
                    break;
                case "GbcEditPolicy":
                case "GbcAddInstance":
                case "GbcEditInstance":
                    int index = 0;
                    foreach (GridDataItem item in grdGovPolicy.SelectedItems)
                    {
                        string tableName = item.OwnerTableView.Name;
                        if (tableName == "xcGovernancePolicy")
                        {
                            GridDataItem selectedItem = GetValuesFromSelectedRow(index);
                            if (e.CommandName == "GbcEditInstance")
                            {
                                GetCurrentInstanceId(selectedItem);
                            }
                            NavigateWizard(e.CommandName);
                            return;
                        }
                        index++;
                    }
                    break;
                case "EditSelected":
                    e.Canceled = true;
                    GetValuesFromSelectedRow(0);
                    NavigateWizard(e.CommandName);
                    break;
            }
        }

        /// <summary>
        /// Every data contract whose code is "ManagePolicy" is deserialized into a job contract and
        /// processed at once, under elevated privileges. Contracts with other codes are left to the
        /// scheduler.
        /// </summary>
        protected void runNowControlPoint_Policy(GovernancePolicyData governancePolicyData)
        {
            foreach (var dataContract in governancePolicyData.xcDataContracts)
            {
                if (dataContract.DataContractCode == "ManagePolicy")
                {
                    xcSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        xcJobDataContract contract = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(dataContract.DataContractXml);
                        xcSchedule.ProcessJob(contract, contract.IsFromScheduler);
                        return;
                    });
                }
            }
        }

        /// <summary>
        /// Activates each selected policy through its first instance. The instance needs at least
        /// one data contract, otherwise a NoScope message is added. Any existing schedule is
        /// deleted before the instance is scheduled again, and the policy then runs at once whether
        /// or not scheduling succeeded.
        /// </summary>
        protected void grdGovPolicy_UpdateCommand(object source, GridCommandEventArgs e)
        {
            int index = 0;
            string msg = "";
            bool errors = false;
            foreach (GridDataItem item2 in grdGovPolicy.SelectedItems)
            {
                string tableName = item2.OwnerTableView.Name;
                if (tableName == "xcGovernancePolicy")
                {
                    string appendMsg = "";
                    // Keeps "N/A" when a failure happens before the row's name has been read, so
                    // the error message still has a name.
                    string policyName = "N/A";
                    try
                    {
                        GridDataItem selectedItem = GetValuesFromSelectedRow(index);
                        policyName = CurrentPolicyValues["PolicyName"].ToString();
                        GetCurrentInstanceId(selectedItem);

                        if (CurrentPolicyInstanceId != 0)
                        {
                            GovernancePolicyData Data = GetPolicyScopeData(CurrentPolicyInstanceId);

                            if (Data.xcDataContracts.Count == 0)
                            {
                                msg = AddMessage(msg, string.Format(WizardQuestions.GovPolicyName, policyName) + ": " + xcAdminResources.NoScope);
                                index++;
                                continue;
                            }
                            GovernancePolicy.DeleteScheduledPolicyInstance(CurrentPolicyInstanceId);

                            // msg goes by ref, so the scheduler can add its own text. The
                            // scheduled-instance line is added only when scheduling reports
                            // success.
                            if (GovernancePolicy.SchedulePolicyInstance(CurrentPolicyId, CurrentPolicyInstanceId, Data, ref msg))
                            {
                                appendMsg = string.Format(WizardQuestions.PolicyInstanceScheduled, policyName, Data.xcPolicyInstance.InstanceName);
                            }
                            runNowControlPoint_Policy(Data);
                        }
                        else
                        {
                            msg = AddMessage(msg, string.Format(WizardQuestions.GovPolicyName, policyName) + ": " + xcAdminResources.NoScope);
                            index++;
                            continue;
                        }
                        msg = AddMessage(msg, appendMsg);
                    }
                    catch (Exception ex)
                    {
                        errors = true;
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Activating Policies : " + ex.ToString(), Belvovan.Core.Logic.Operations.PolicyActions.PolicyTraceSwitch);
                        msg = AddMessage(msg, string.Format(Belvovan.CommonCore.xcAdminResources.ErrorActivatingPolicy, policyName, ex.Message));
                    }
                }
                index++;
            }
            lblStatus.Text = (errors ? Belvovan.CommonCore.xcAdminResources.ProcessCompletedWithSomeErrors : Belvovan.CommonCore.xcAdminResources.ProcessCompleted) + ": " + msg;
            updStatus.Update();
            grdGovPolicy.Rebind();
            InitializePolicies();
        }

        /// <summary>
        /// Loads the selected item at position i into CurrentPolicyId, CurrentTypeId and
        /// CurrentPolicyValues. The id cell text must parse as an integer. The extracted values are
        /// merged into the existing table rather than a fresh one, so within one loop each row
        /// overwrites the previous row's keys.
        /// </summary>
        private GridDataItem GetValuesFromSelectedRow(int i)
        {
            GridDataItem rowItem = (GridDataItem)grdGovPolicy.SelectedItems[i];
            CurrentPolicyId = Convert.ToInt32(rowItem["xcGovernancePolicyId"].Text);
            CurrentTypeId = rowItem["xcGovernanceTypeId"].Text;
            rowItem.OwnerTableView.ExtractValuesFromItem(CurrentPolicyValues, rowItem);
            return rowItem;
        }

        /// <summary>
        /// Makes sure the selection list exists before use. On the first request the control's
        /// current selection is merged into it right away.
        /// </summary>
        private void Selection_AfterLoad(object sender, EventArgs e)
        {
            if ((SiteCollectionSelection == null) || (SiteCollectionSelection.Count() == 0))
                SiteCollectionSelection = new List<galsaRio.Logic.PTTreeNode>();
            
            if (!IsPostBack)
                UpdateSelection();
        }

        /// <summary>
        /// On postbacks the list is merged whenever the user changes the selection; the first
        /// request is covered by Selection_AfterLoad.
        /// </summary>
        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {
            if (IsPostBack)
                UpdateSelection();
        }


        /// <summary>
        /// Appends the control's selection, then keeps one node per key from theMatcher. For
        /// example, two SITE nodes with the same SITEGUID collapse into a single entry.
        /// </summary>
        private void UpdateSelection()
        {
            SiteCollectionSelection.AddRange(InstanceScopeSelection.SelectionList);
            SiteCollectionSelection = SiteCollectionSelection.Distinct(node => theMatcher(node)).ToList();
        }

        /// <summary>
        /// Key used for de-duplication. FARM, WAP, SITE and WEB nodes use the GUID of their own
        /// level, and any other type uses the node's guid.
        /// </summary>
        private Func<galsaRio.Logic.PTTreeNode, object> theMatcher = (node) =>
            {
                if (node.type == "FARM")
                {
                    return node.FARMGUID;
                }
                else if (node.type == "WAP")
                {
                    return node.WAPGUID;
                }
                else if (node.type == "SITE")
                {
                    return node.SITEGUID;
                }
                else if (node.type == "WEB")
                {
                    return node.WEBGUID;
                }
                else {
                    // Otherwise a list or unique item...
                    return node.guid;
                }
            };

        // Wizard Completed
        protected void OnWizardCompleted(object sender, WizardCompleteArgs e)
        {
            if (!e.bCancelled)
            {
                string sFormatStr = CurrentPolicyId == -1 ? WizardQuestions.PolicyHasBeenCreated : WizardQuestions.PolicyHasBeenUpdated;
                string successMsg = string.Format(sFormatStr, e.policyName);

                string sMessage = CurrentPolicyId == -1 ? "CreateGovernancePolicy" : "UpdateGovernancePolicy";
                GovernancePolicy.SetTaskInfo(successMsg, sMessage);
                // The resource prefix is joined to sFormatStr before formatting, so it becomes
                // part of the format string and receives the same policy name argument.
                lblStatus.Text = string.Format(xcAdminResources.ProcessCompleted + ": " + sFormatStr, e.policyName);
                updStatus.Update();
            }

            grdGovPolicy.Rebind();
            InitializePolicies();
        }

        protected void SetStatus(string title)
        {
            lblStatus.Text = title;
            updStatus.Update();
        }

        /// <summary>
        /// Rebuilds the TimeSpan from days, hours, minutes and seconds to drop fractions. For
        /// example, 1.02:03:04.567 is shown as "1.02:03:04 - status".
        /// </summary>
        protected void SetStatus(string status, TimeSpan tsTimeElapsed)
        {
            TimeSpan ts = new TimeSpan(tsTimeElapsed.Days, tsTimeElapsed.Hours, tsTimeElapsed.Minutes, tsTimeElapsed.Seconds);
            SetStatus(ts.ToString() + " - " + status);
        }

        /// <summary>
        /// The date is written with DateTime.ToString() in the current culture, ahead of the
        /// status.
        /// </summary>
        protected void SetStatus(string status, DateTime dtDateTime)
        {
            SetStatus(dtDateTime.ToString() + ": " + status);
        }

        #endregion
        /// <summary>
        /// Runs on each timer tick but polls the wizard only while browseOpen is true, which
        /// SetTimerValues allows only when browsing for a list.
        /// </summary>
        protected void TimerMaster_Tick(object sender, EventArgs e)
        {
            // Check for updates if we need to...
            if (browseOpen)
            {
                // Cache any Updates to the Modified Lists or Webs as necessary
                GovernanceWizard.CheckCacheUpdated();
            }
        }

        #region Support Functions

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The help link is set only on the first request. Both properties are assigned after
            // view-state tracking has started, so they persist across postbacks.
            if (!IsPostBack)
            {
                //code to display help icon for Add anc Edit Governance Policy Instance (from where it is displayed for user to add scope)
                lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + Resources.Help.xcGovernancePolicy + "');";
                lnkHelp.Visible = true;
            }
           

        }

        /// <summary>
        /// The argument has the form "Command|flag". For example, "ConfirmSavePending|True"
        /// lowercases to "true" and saves the wizard data, "ConfirmSavePending|false" raises wizard
        /// completion, and "ConfirmIncomplete|false" does nothing.
        /// </summary>
        protected void RadAjaxManager2_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {

            if (e.Argument != null)
            {
                string[] args = e.Argument.Split('|');
                switch (args[0])
                {
                    case "ConfirmIncomplete":
                    case "ConfirmSavePending":
                        if (args[1].ToLower().Equals("true"))
                        {
                            GovernanceWizard.UpdateData();
                        }
                        else
                        {
                            if (args[0].Equals("ConfirmSavePending"))
                            {
                                // Trigger Wizard Completed
                                OnWizardCompleted(this, new WizardCompleteArgs(true, ""));
                            }
                        }
                        break;
                }
            }
        }

        // Wizard Helpers - supporting listbuilder operations
        public void SetTimerValues(bool enabled, bool browsingforlist)
        {
            if (enabled == true && browsingforlist == true)// only turn on if we are browsing for list!
                browseOpen = true;
            else
                browseOpen = false;

            // Turn on or off the Timer
            TimerMaster1.Enabled = enabled;
        }

        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            // Applies the row checkbox to the grid selection, then refreshes which toolbar buttons
            // are enabled.
            TogleRowSelection(sender, grdGovPolicy);
            EnableDisableToolBar(grdGovPolicy);
        }

        private static void TogleRowSelection(object sender, Belvovan.Lib.xcGrid grid)
        {
            CheckBox checkBox = sender as CheckBox;
            ((sender as CheckBox).NamingContainer as GridDataItem).Selected = checkBox.Checked;
            // The header checkbox ends up checked only if every master row is checked; with no
            // rows the loop never clears it, so it ends checked.
            bool headerCheckBox = true;
            int CountChecked = 0;
            foreach (GridDataItem item in grid.MasterTableView.Items.OfType<Telerik.Web.UI.GridDataItem>())
            {
                CheckBox box = (CheckBox)item.FindControl("chkRowSelect");

                if (box.Checked)
                {
                    CountChecked++;
                }
                else
                    headerCheckBox = false;
            }
            // The first header item of the master table holds the select-all checkbox.
            GridHeaderItem headerItem = (grid.MasterTableView.GetItems(Telerik.Web.UI.GridItemType.Header).OfType<Telerik.Web.UI.GridHeaderItem>().ToArray())[0];
            ((CheckBox)headerItem.FindControl("chkHeaderSelect")).Checked = headerCheckBox;
        }

        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // Applies the header checkbox to all master rows, then refreshes the toolbar.
            ToggleSelectedState(sender, grdGovPolicy);
            EnableDisableToolBar(grdGovPolicy);
        }

        private static void ToggleSelectedState(object sender, Belvovan.Lib.xcGrid grid)
        {
            var headerCheckBox = (sender as CheckBox);
            int CountChecked = 0;
            // Sets each master row's checkbox and selected state to match the header checkbox.
            foreach (GridDataItem item in grid.MasterTableView.Items)
            {
                if (headerCheckBox.Checked)
                {
                    CountChecked++;
                }
                ((CheckBox)item.FindControl("chkRowSelect")).Checked = headerCheckBox.Checked;
                item.Selected = headerCheckBox.Checked;
            }
        }

        protected void EnableDisableToolBar(Belvovan.Lib.xcGrid grid)
        {
            // The first command item of the master table holds the toolbar buttons.
            GridCommandItem toolbar = (GridCommandItem)grid.MasterTableView.GetItems(Telerik.Web.UI.GridItemType.CommandItem)[0];
           
            var single = new List<string> { "btnEdit", "btnEditScope" };
            var multiple = new List<string> { "btnDelete", "btnDeleteScope", "btnActivate"  };
            // Edit buttons are enabled only when exactly one item is selected. The delete and
            // activate buttons are set enabled whatever the selection count.
            bool enableSingle = (grid.SelectedItems.Count == 1);
            foreach (var button in single)
            {
                ((RadButton)toolbar.FindControl(button)).Enabled = enableSingle;
            }
            foreach (var button in multiple)
            {
                ((RadButton)toolbar.FindControl(button)).Enabled = true;
            }

        }
        #endregion

    }
}
