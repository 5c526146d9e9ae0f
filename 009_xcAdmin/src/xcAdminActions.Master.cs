/*
 * Hosts the shared frame of the admin action pages: a selection tree, a parameters area filled by
 * the content page, a schedule editor, a results report and a button bar for run, dry run, cancel,
 * reset, XML export and save-and-close. Nearly all state lives in the content page's Properties
 * dictionary, through getters that write their default on first read. Page_Init creates the
 * controller, Page_Load reads the query string and sets tab labels and buttons, and OnPreRender
 * picks the tab to show. A run passes from btnRun_Click through validation to RunGeneric, and
 * timer ticks poll the controller until FinalizeTask restores the UI. Client behaviour comes from
 * scripts registered with ScriptManager: startup scripts on first load, mostly client script
 * blocks on postbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Selection;
using Belvovan.Lib;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Telerik.Web.UI;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using AdminBridge = Belvovan.AdminBridge.Logic.Bridge;
using xcSPAccessAdmin =Belvovan.SPAccessAdmin.xcSecurity;
using Belvovan.AdminBridge.Logic;
using Belvovan.SPAccessAdmin;
using xcAdmin.Logic;

namespace xcAdmin
{
    /// <summary>
    /// Implements both view interfaces so that the controller built in Page_Init can read and drive
    /// the page through them. Content pages reach the buttons, panels and flags through the public
    /// members below.
    /// </summary>
    public class xcAdminActions : System.Web.UI.MasterPage, cpPresenter.IView.IAdminActionsView, xcIView
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.WebControls.PlaceHolder headPlaceHolder;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected ScriptManager ScriptManager;
        protected System.Web.UI.WebControls.PlaceHolder FormDigestHolder;
        protected RadWindowManager RadWindowManager1;
        protected RadSplitter rsContainer;
        protected RadPane rpContainer;
        protected RadSplitter rsHeader;
        protected RadPane rpTabHeader;
        protected xcLabel labelTitle;
        protected xcLabel lblCurrent;
        protected xcHyperLink lnkHelp;
        protected xcLabel lblNext;
        protected UpdateProgress UpdateProgress1;
        protected UpdatePanel updStatus;
        protected xcLabel lblStatus;
        /// <summary>
        /// Shown and preset only by SetPageControlsForOperation on the client-object-model path.
        /// RunGeneric copies its Checked state into job.IsSandboxJob.
        /// </summary>
        protected xcCheckBox chkRunInsideSandbox;
        protected RadPane RadPaneContent;
        protected UpdatePanel UpdatePanel1;
        protected xcPanel pnlSelection;
        protected Selection1 Selection1;
        protected xcPanel pnlParams;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
        protected xcPanel pnlSchedule;
        protected ScheduleMaint ScheduleMaint;
        protected UpdatePanel updateFrame;
        protected System.Web.UI.WebControls.Literal LiteralResults;
        protected xcPanel pnlReport;
        protected RadSplitBar rsbTabPane;
        protected RadPane rpRightSideTabs;
        protected RadSplitter rsRightSideTabs;
        protected RadPane rpRightSideTabsMenuTop;
        protected xcLabel lblSelectionTab;
        protected xcLabel lblParametersTab;
        protected xcLabel lblScheduleTab;
        protected xcLabel lblResultsTab;
        protected RadPane rpRightSideTabsMenuBottom;
        protected UpdatePanel updButtonsMaster;
        protected xcButton btnRun1;
        protected xcButton btnDryRun1;
        protected xcButton btnCancel1;
        protected xcButton btnReset1;
        protected xcButton btnXml1;
        protected xcButton btnSaveClose;
        /// <summary>
        /// Polling timer for a running job. RunGeneric enables it, and RestoreButtons and
        /// FinalizeTask disable it. Its Tick handler is attached only on postbacks where
        /// runGeneric, runTimer or runBrowseTimer is set.
        /// </summary>
        protected System.Web.UI.Timer TimerMaster1;
        /// <summary>
        /// Holds the name of the tab shown on the client, such as itemResults, across postbacks.
        /// ResetToolbarItems reads it on ordinary postbacks and ToggleReport writes it.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfCurrentItemShowing;
        protected System.Web.UI.WebControls.HiddenField hfLoadStatus;

        #region IView members
        /// <summary>
        /// While this stays empty, OnPreRender leaves the help link as the markup defines it.
        /// </summary>
        private string helpLink = "";
        private string helpLinkResults = "";
        /// <summary>
        /// Passed unchanged to the controller's RunGeneric with each generic run.
        /// </summary>
        public bool NOMF = false;
        /// <summary>
        /// Starts true and is overwritten by every RunClickWithValidation call, so content pages
        /// can check after the call whether validation passed.
        /// </summary>
        public bool GenericallyValidated = true;

        /// <summary>
        /// Reads the controller's start time, which RunClickWithValidation sets just after
        /// validation succeeds. Reading it before Page_Init has created ctrlr throws.
        /// </summary>
        public DateTime dtStarted
        {
            get
            {
                return ctrlr.dtStarted;
            }
        }


        public xcButton btnCancel
        {
            get { return btnCancel1; }
        }

        public xcButton btnDryRun
        {
            get { return btnDryRun1; }
        }

        public xcButton btnReset
        {
            get { return btnReset1; }
        }

        public xcButton btnRun
        {
            get { return btnRun1; }
        }

        public xcButton btnXml
        {
            get { return btnXml1; }
        }

        public System.Web.UI.Timer TimerMaster
        {
            get { return TimerMaster1; }
        }

        public xcHyperLink lnkAddHelp
        {
            get
            {
                return lnkHelp;
            }
        }

        public System.Web.UI.WebControls.HiddenField CurrentItemShowing
        {
            get { return hfCurrentItemShowing; }
        }

        /// <summary>
        /// Null until Page_Init runs. Every member that forwards to it (dtStarted, TaskID,
        /// GetNewTaskID, TimerChecks, CancelJob, RunGeneric) needs Page_Init to have run first.
        /// </summary>
        public cpPresenter.Presenter.xcAdminActionsCtrlr ctrlr { get; set; }

        public delegate void TaskDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised by FinalizeTask with a null sender and null event args, before the buttons are
        /// restored, so subscribers must not rely on either argument.
        /// </summary>
        public
            event TaskDelegate TaskCompleted;

        public xcCheckBox CheckBoxRunSandInbox
        {
            get { return chkRunInsideSandbox; }
        }

        #endregion

        #region IView Implementation


        /// <summary>
        /// Forwards to the selection control on every read and keeps no copy here.
        /// </summary>
        public List<galsaRio.Logic.PTTreeNode> SelectionList
        {
            get
            {
                return this.Selection.SelectionList;
            }
        }

        /// <summary>
        /// Looks up the current user's values on every access, with no caching. Page_Load hides the
        /// XML button when this is true.
        /// </summary>
        public bool isUserBAdmin
        {
            get
            {
                return
                     AdminBridge.DetailsA.GetUserValues(SPAccessC.GetUserName()).isUserBusinessAdministrator;
            }
        }

        public Selection1 Selection
        {
            get { return Selection1; }
        }

        public ScheduleMaint jobSchedule
        {
            get { return this.ScheduleMaint; }
        }

        public TreeBuilder TreeBuilderMaster
        {
            get
            {
                return Selection.TreeBuilder;
            }
        }

        public xcPanel pnlPicker
        {
            get
            {
                return Selection.pnlPicker1;
            }
        }

        /// <summary>
        /// Casts the content page, so any page using this master must derive from xcPage, or this
        /// and Properties throw InvalidCastException.
        /// </summary>
        public xcPage xcPageMaster
        {
            get
            {
                return (xcPage)this.Page;
            }
        }

        /// <summary>
        /// The dictionary belongs to the content page, not to this master. Every lazily defaulted
        /// flag below reads and writes it, so those flags last exactly as long as the page's
        /// dictionary does.
        /// </summary>
        public galsaRio.Logic.PropertyDict Properties
        {
            get
            {
                return ((xcPage)Page).Properties;
            }
            set
            {
                ((xcPage)Page).Properties = value;
            }
        }

        public System.Web.UI.UpdatePanel updButtons
        {
            get { return updButtonsMaster; }
        }

        public System.Web.UI.WebControls.Literal ResultsLiteral
        {
            get { return LiteralResults; }
        }

        public xcPanel panelReport
        {
            get { return pnlReport; }
        }

        public System.Web.UI.UpdatePanel updframe
        {
            get { return updateFrame; }
        }

        public ScheduleMaint scheduleControl
        {
            get
            {
                return this.ScheduleMaint;
            }
        }

        /// <summary>
        /// Reading has a side effect: the first read stores the default, here "45px", in the
        /// dictionary, and later reads return it until the setter replaces it. The getters that
        /// follow use the same pattern, each with its own default.
        /// </summary>
        public string ButtonCellWidth
        {
            get
            {
                if (this.Properties["ButtonCellWidth"] == null)
                {
                    this.Properties["ButtonCellWidth"] = "45px";
                }
                return (string)this.Properties["ButtonCellWidth"];
            }
            set
            {
                this.Properties["ButtonCellWidth"] = value;
            }
        }

        public string ButtonCellHeight
        {
            get
            {
                if (this.Properties["ButtonCellHeight"] == null)
                {
                    this.Properties["ButtonCellHeight"] = "22px";
                }
                return (string)this.Properties["ButtonCellHeight"];
            }
            set
            {
                this.Properties["ButtonCellHeight"] = value;
            }
        }

        public string CancelButtonText
        {
            get
            {
                if (this.Properties["CancelButtonText"] == null)
                {
                    this.Properties["CancelButtonText"] = xcAdminResources.Cancel;
                }
                return (string)this.Properties["CancelButtonText"];
            }
            set
            {
                this.Properties["CancelButtonText"] = value;
            }
        }

        /// <summary>
        /// Besides storing the flag, the setter shows the XML button when the value is true, but
        /// keeps it hidden whenever isInSaveParametersMode is already true at the moment of
        /// setting. Page_Load also changes the Run button text to the run-now resource when this
        /// flag is on.
        /// </summary>
        public bool isSchedulingAvailable
        {
            get
            {
                if (this.Properties["isSchedulingAvailable"] == null)
                {
                    this.Properties["isSchedulingAvailable"] = false;
                }
                return (bool)this.Properties["isSchedulingAvailable"];
            }
            set
            {
                this.Properties["isSchedulingAvailable"] = value;
                // Reads isInSaveParametersMode at this moment. If the mode flag is set later, the
                // button's visibility is not revisited here, although Page_Load hides it
                // explicitly in that mode.
                btnXml1.Visible = isInSaveParametersMode ? false : value;
            }
        }
        public bool isDryRunVisible
        {
            get
            {
                if (this.Properties["isDryRunVisible"] == null)
                {
                    this.Properties["isDryRunVisible"] = false;
                }
                return (bool)this.Properties["isDryRunVisible"];
            }
            set
            {
                this.Properties["isDryRunVisible"] = value;
            }
        }

        public bool isDryRunClicked
        {
            get
            {
                if (this.Properties["isDryRunClicked"] == null)
                {
                    this.Properties["isDryRunClicked"] = false;
                }
                return (bool)this.Properties["isDryRunClicked"];
            }
            set
            {
                this.Properties["isDryRunClicked"] = value;
            }
        }

        /// <summary>
        /// Setting true relabels the parameters tab with the upper-cased results text at once.
        /// Page_Load applies the same label again on first load.
        /// </summary>
        public bool usePiiParametersTab
        {
            get
            {
                if (this.Properties["usePiiParametersTab"] == null)
                {
                    this.Properties["usePiiParametersTab"] = false;
                }
                return (bool)this.Properties["usePiiParametersTab"];
            }
            set
            {
                this.Properties["usePiiParametersTab"] = value;
                if (value)
                {
                    setPanelImageAndText("itemParameters", "../Images/info-panel.png", xcAdminResources.Results.ToUpper());
                }
            }
        }

        /// <summary>
        /// Setting true relabels the schedule tab at once. On first load Page_Load recomputes the
        /// label, and there enforcePolicySync wins over this flag.
        /// </summary>
        public bool enforcePolicy
        {
            get
            {
                if (this.Properties["enforcePolicy"] == null)
                {
                    this.Properties["enforcePolicy"] = false;
                }
                return (bool)this.Properties["enforcePolicy"];
            }
            set
            {
                this.Properties["enforcePolicy"] = value;
                if (value)
                {
                    setPanelImageAndText("itemSchedule", "../Images/info-panel.png", xcAdminResources.Enforce_Policy);
                }
            }
        }

        /// <summary>
        /// On first load this label takes precedence over both enforcePolicy and the
        /// save-parameters schedule label.
        /// </summary>
        public bool enforcePolicySync
        {
            get
            {
                if (this.Properties["enforcePolicySync"] == null)
                {
                    this.Properties["enforcePolicySync"] = false;
                }
                return (bool)this.Properties["enforcePolicySync"];
            }
            set
            {
                this.Properties["enforcePolicySync"] = value;
                if (value)
                {
                    setPanelImageAndText("itemSchedule", "../Images/info-panel.png", xcAdminResources.Enforce_Policy_Sync);
                }
            }
        }

        /// <summary>
        /// Set from the FormMode query value on first load only. In this mode only Save &amp; Close
        /// and Cancel are shown, and Cancel closes the form instead of cancelling a job.
        /// </summary>
        public bool isInSaveParametersMode
        {
            get
            {
                if (this.Properties["isInSaveParametersMode"] == null)
                {
                    this.Properties["isInSaveParametersMode"] = false;
                }
                return (bool)this.Properties["isInSaveParametersMode"];
            }
            set
            {
                this.Properties["isInSaveParametersMode"] = value;
            }
        }

        /// <summary>
        /// Defaults to an empty string. btnSaveClose_Click uses it as the cache key and falls back
        /// to a fresh GUID when it is empty.
        /// </summary>
        public string ContractKey
        {
            get
            {
                if (this.Properties["ContractKey"] == null)
                {
                    this.Properties["ContractKey"] = "";
                }
                return (string)this.Properties["ContractKey"];
            }
            set
            {
                this.Properties["ContractKey"] = value;
            }
        }

        /// <summary>
        /// The default of -2 marks a request without a GovPolicyId. Page_Load stores -1 when the
        /// query value is present but not an integer.
        /// </summary>
        public int GovPolicyId
        {
            get
            {
                if (this.Properties["GovPolicyId"] == null)
                {
                    this.Properties["GovPolicyId"] = -2;
                }
                return (int)this.Properties["GovPolicyId"];
            }
            set
            {
                this.Properties["GovPolicyId"] = value;
            }
        }

        /// <summary>
        /// True for any stored value above -2, including the -1 from an unparsable query value. For
        /// example, GovPolicyId=abc gives -1, so the policy branch of btnSaveClose_Click is taken.
        /// </summary>
        public bool IsFromGovPolicy
        {
            get
            {
                return GovPolicyId > -2;
            }
        }

        /// <summary>
        /// Stored on the controller, not in Properties. showRunResults builds the audit report URL
        /// from it.
        /// </summary>
        public string TaskID
        {
            get
            {
                return this.ctrlr.TaskID;
            }
            set
            {
                this.ctrlr.TaskID = value;
            }
        }

        public string GetNewTaskID()
        {
            return this.ctrlr.GetNewTaskID();
        }

        /// <summary>
        /// When false, RunClickWithValidation stops after validation and leaves the actual run to
        /// the content page. It is also one of the three flags that decide whether the timer's Tick
        /// handler is attached.
        /// </summary>
        public bool runGeneric
        {
            get
            {
                if (this.Properties["runGeneric"] == null)
                {
                    this.Properties["runGeneric"] = false;
                }
                return (bool)this.Properties["runGeneric"];
            }
            set
            {
                this.Properties["runGeneric"] = value;
            }
        }

        /// <summary>
        /// Page_Load resets it to false on first load. When true, each timer tick asks the schedule
        /// control to check whether its cache has been updated.
        /// </summary>
        public bool runBrowseTimer
        {
            get
            {
                if (this.Properties["runBrowseTimer"] == null)
                {
                    this.Properties["runBrowseTimer"] = false;
                }
                return (bool)this.Properties["runBrowseTimer"];
            }
            set
            {
                this.Properties["runBrowseTimer"] = value;
            }
        }

        public bool runTimer
        {
            get
            {
                if (this.Properties["runTimer"] == null)
                {
                    this.Properties["runTimer"] = false;
                }
                return (bool)this.Properties["runTimer"];
            }
            set
            {
                this.Properties["runTimer"] = value;
            }
        }

        /// <summary>
        /// Defaults to true. ValidateGenericSelection then rejects a run while the tree builder
        /// (the picker) is visible.
        /// </summary>
        public bool checkPicker
        {
            get
            {
                if (this.Properties["checkPicker"] == null)
                {
                    this.Properties["checkPicker"] = true;
                }
                return (bool)this.Properties["checkPicker"];
            }
            set
            {
                this.Properties["checkPicker"] = value;
            }
        }

        /// <summary>
        /// Gates both showing the Cancel button during a run and the CancelJob call from
        /// btnCancel_Click outside save-parameters mode.
        /// </summary>
        public bool canCancel
        {
            get
            {
                if (this.Properties["canCancel"] == null)
                {
                    this.Properties["canCancel"] = false;
                }
                return (bool)this.Properties["canCancel"];
            }
            set
            {
                this.Properties["canCancel"] = value;
            }
        }

        /// <summary>
        /// The dictionary key is "ShowSelection", not the property name. Code that reads Properties
        /// directly must use that spelling, and the same holds for ShowParameters and ShowResults.
        /// </summary>
        public bool showSelection
        {
            get
            {
                if (this.Properties["ShowSelection"] == null)
                {
                    this.Properties["ShowSelection"] = true;
                }
                return (bool)this.Properties["ShowSelection"];
            }
            set
            {
                this.Properties["ShowSelection"] = value;
            }
        }

        public bool showParameters
        {
            get
            {
                if (this.Properties["ShowParameters"] == null)
                {
                    this.Properties["ShowParameters"] = true;
                }
                return (bool)this.Properties["ShowParameters"];
            }
            set
            {
                this.Properties["ShowParameters"] = value;
            }
        }


        public bool showResults
        {
            get
            {
                if (this.Properties["ShowResults"] == null)
                {
                    this.Properties["ShowResults"] = true;
                }

                return (bool)this.Properties["ShowResults"];
            }
            set
            {
                this.Properties["ShowResults"] = value;
            }
        }

        /// <summary>
        /// A one-shot request: ResetToolbarItems opens the results tab once when results are
        /// enabled, then clears the flag.
        /// </summary>
        public bool showResultsOnLoad
        {
            get
            {
                if (this.Properties["showResultsOnLoad"] == null)
                {
                    this.Properties["showResultsOnLoad"] = false;
                }

                return (bool)this.Properties["showResultsOnLoad"];
            }
            set
            {
                this.Properties["showResultsOnLoad"] = value;
            }
        }
        /// <summary>
        /// Defaults to true. btnReset_Click then refreshes UpdatePanel1 after resetting.
        /// </summary>
        public bool UpdatePanelOnReset
        {
            get
            {
                if (this.Properties["UpdatePanelOnReset"] == null)
                {
                    this.Properties["UpdatePanelOnReset"] = true;
                }
                return (bool)this.Properties["UpdatePanelOnReset"];
            }
            set
            {
                this.Properties["UpdatePanelOnReset"] = value;
            }
        }
        /// <summary>
        /// Read only by ToggleReport when building the script that shows the results tab.
        /// </summary>
        public bool OpenPanelsPr
        {
            get
            {
                if (this.Properties["OpenPanelsPr"] == null)
                {
                    this.Properties["OpenPanelsPr"] = false;
                }
                return (bool)this.Properties["OpenPanelsPr"];
            }
            set
            {
                this.Properties["OpenPanelsPr"] = value;
            }
        }

        /// <summary>
        /// Evaluated by a static call on every access and never stored.
        /// </summary>
        public bool canRunAsync
        {
            get
            {
                return Belvovan.Core.OuterModel.CommonProcessing.CPCommonA.canRunAsync();
            }
        }

        /// <summary>
        /// Used only on first load by OnPreRender, which places it inside a javascript: URL for the
        /// help link.
        /// </summary>
        public string HelpLink
        {
            get
            {
                return this.helpLink;
            }
            set
            {
                this.helpLink = value;
            }
        }
        //  To change the link of the help if different operation modes are 
        //  in the same ASPX page
        public string HelpLinkResults
        {
            get
            {
                return this.helpLinkResults;
            }
            set
            {
                this.helpLinkResults = value;
            }
        }
        #endregion
        #region IView Implementation Refactoring
        /// <summary>
        /// Never returns null: a missing entry yields a new empty list, which is not stored back.
        /// When the entry exists, the stored list object itself is returned.
        /// </summary>
        public List<PTTreeNode> getSelection()
        {
            List<PTTreeNode> selection = (List<PTTreeNode>)this.Properties[SelectionCtrlr.NodeSelection];

            if (selection == null)
            {
                selection = new List<PTTreeNode>();
            }
            return selection;
        }
        public string SessionId
        {
            get
            {
                return this.xcPageMaster.SessionId;
            }
        }
        public string BaseCulture { get; set; }
        /// <summary>
        /// Forwards to the content page, so alert messages collected here and on the page are the
        /// same list.
        /// </summary>
        public List<string> AlertMsgs
        {
            get
            {
                return this.xcPageMaster.AlertMsgs;
            }
            set
            {
                this.xcPageMaster.AlertMsgs = value;
            }
        }

        public bool ShowSelectionOnError
        {
            get
            {
                return this.xcPageMaster.ShowSelectionOnError;
            }
            set
            {
                this.xcPageMaster.ShowSelectionOnError = value;
            }
        }
        #endregion
        #region Extended implementation
        /// <summary>
        /// Runs after Page_Load and any click handlers, so the tab chosen here sees flags those
        /// handlers changed. Passing false means that on ordinary postbacks the tab saved in
        /// hfCurrentItemShowing is kept.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The help link is set up only on first load, when a link has been given. On postbacks
            // it keeps the state it already has.
            if (!this.IsPostBack && HelpLink != string.Empty)
            {
                this.lnkHelp.NavigateUrl = "javascript:this.OpenHelpEx('" + HelpLink + "');";
                this.lnkHelp.Visible = true;
            }
            this.ResetToolbarItems(false);
        }
        #endregion

        #region Initial events

        /// <summary>
        /// The controller is created here, before Load, because Page_Load and the event handlers
        /// forward to it through ctrlr.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Stores the UI culture's numeric identifier as text, for example "1033" for en-US.
            BaseCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID.ToString();
            this.ctrlr = new xcAdminActionsCtrlr(this);
            // The SharePoint form digest is added only when running on the server object model.
            // For the SPV15 version the core.js script link is also registered on demand.
            if (!SPAccessC.isClientOM)
            {
                Microsoft.SharePoint.WebControls.FormDigest fd = new Microsoft.SharePoint.WebControls.FormDigest();
                FormDigestHolder.Controls.Add(fd);
                if (SPACompatible.VersionNumber() == SPVersion.SPV15)
                {
                    FormDigestHolder.Controls.Add(new Microsoft.SharePoint.WebControls.ScriptLink { Name = "core.js", Language = "javascript", ManageAxdScripts = false, OnDemand = true, Localizable = false });
                }
            }
            
}
/// <summary>
/// Handles the Load event of the Page control.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">The <see cref="System.EventArgs"/&gt; instance containing the event data.</param>
protected void Page_Load(object sender, EventArgs e)
        {
            // Sets up text and styles on every request, but reads query values and sets tab labels
            // and button states only on first load. Event handlers are attached on every request,
            // because Web Forms does not keep delegates between requests.
            MenuCommon.GetServerTimeOut(this.Page);
            btnReset1.Text = xcAdminResources.Reset1;
            btnCancel.Text = CancelButtonText;
            // Derives the XML button caption from another resource by swapping one word. If that
            // resource contained "Save XML Instructions", the caption would read "Save XML As".
            btnXml.Text = xcAdminResources.SaveXMLInstructions.Replace("Instructions", "As");

            //Check if properties are empty, if so, then kicked out back to default.
            if (this.IsPostBack)
            {
                // A postback whose Properties dictionary is missing or empty has lost its page
                // state, so the request stops with an expired-page exception instead of running on
                // defaults.
                if (this.Properties == null || this.Properties.Count == 0)
                {
                    throw new Belvovan.CommonCore.ControlPointException(xcAdminResources.YourPageisExpired);
                }
            }

            // Appends the product version as a query parameter, so the stylesheet URL changes with
            // each version and browsers fetch the new file instead of a cached one.
            this.xcPageMaster.RegisterStyleSheet("../App_Themes/CLASSIC/xcAdmin.css?P=" + galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString());

            if (!IsPostBack)
            {
                //Check Isparameters
                isInSaveParametersMode = false;

                if (this.Request.QueryString["FormMode"] != null)
                {
                    // The comparison is case-insensitive, so FormMode=SetParams also turns on
                    // save-parameters mode.
                    isInSaveParametersMode = this.Request.QueryString["FormMode"].ToLower() == "setparams";
                }

                if (this.Request.QueryString["ContractKey"] != null)
                {
                    ContractKey = this.Request.QueryString["ContractKey"].ToString();
                }

                if (this.Request.QueryString["GovPolicyId"] != null)
                {
                    int policyId = -1;

                    // A present but non-numeric GovPolicyId leaves -1, which IsFromGovPolicy still
                    // counts as a policy request.
                    if (!int.TryParse(this.Request.QueryString["GovPolicyId"], out policyId))
                    {
                        policyId = -1;
                    }
                    GovPolicyId = policyId;
                }

                // IE8 Compatible mode
                this.xcPageMaster.IE8Compatible(SPVersion.Version);
                // The default results help link is filled in only when the content page has not
                // already set one.
                if (this.HelpLinkResults == "")
                {
                    this.HelpLinkResults = Resources.Help.ResultsA;
                }

                setPanelImageAndText("itemResults", "../Images/info-panel.png", xcAdminResources.Results);
                setPanelImageAndText("itemSelection", "../Images/info-panel.png", xcAdminResources.Selection);
                string ssPar = xcAdminResources.Parameters;
                // Read after the content page's earlier code has had a chance to set the flag, so
                // the parameters tab can carry the upper-cased results label instead.
                if (usePiiParametersTab)
                {
                    ssPar = xcAdminResources.Results.ToUpper();
                }
                setPanelImageAndText("itemParameters", "../Images/info-panel.png", ssPar);
                string ssSched = xcAdminResources.Schedule;

                // Label order for the schedule tab: the base schedule text, replaced in
                // save-parameters mode, then by the sync enforcement text, or else by the
                // enforcement text. The last applicable choice wins.
                if (isInSaveParametersMode)
                {
                    ssSched = xcAdminResources.SchedPolicyRule;
                }

                if (enforcePolicySync)
                {
                    ssSched = xcAdminResources.Enforce_Policy_Sync;
                }
                else if (enforcePolicy)
                {
                    ssSched = xcAdminResources.Enforce_Policy;
                }

                setPanelImageAndText("itemSchedule", "../Images/info-panel.png", ssSched);

                // Dry run visibility follows the content page's flag only on first load. Later
                // changes go through RunGeneric, FinalizeTask and RestoreButtons.
                btnDryRun.Visible = isDryRunVisible;
                runBrowseTimer = false;

                // Must run after the query values are read, because it uses the schedule control's
                // job code and the request's ActionId, JobType and JobCode.
                this.SetPageControlsForOperation();

                if (isUserBAdmin)
                {
                    btnXml.Visible = false;
                }

                btnSaveClose.Visible = false;
                // Save-parameters mode keeps only Save & Close and Cancel, turns off the selection
                // and results tabs, and hooks AfterLoad so that an empty selection is seeded with
                // the farm.
                if (isInSaveParametersMode)
                {
                    btnSaveClose.Visible = true;
                    btnCancel1.Visible = true;
                    btnRun1.Visible = false;
                    btnDryRun1.Visible = false;
                    btnXml1.Visible = false;
                    btnReset1.Visible = false;
                    showSelection = false;
                    showResults = false;
                    Selection.AfterLoad += Selection_AfterLoad;
                }
            }
            else
            {
                // Ticks always arrive as postbacks, so the handler is needed only then, and only
                // while one of the three timer flags is set.
                if (runGeneric || runTimer || runBrowseTimer)
                {
                    TimerMaster.Tick += TimerMaster_Tick;
                }
            }

            if (this.isSchedulingAvailable)
            {
                this.btnRun.Text = xcAdminResources.RunNow;
            }
            // The picker handlers enable or disable Run and Dry Run around the selection picker.
            // getParmsXML lets the schedule control ask this page to validate the selection.
            Selection.btnApplyPicker.Click += btnApplyPreCancel_Click;
            Selection.btnCancelPicker.Click += btnApplyCancelPicker_Click;
            Selection.lnkPicker.Click += lnkPicker_Click;
            this.scheduleControl.getParmsXML += scheduleControl_getParmsXML;
            btnDryRun.Click += btnDryRun_Click;

        }

        /// <summary>
        /// Seeds the selection with the whole farm, but only on first load, only in save-parameters
        /// mode, and only when the selection control has no nodes of its own.
        /// </summary>
        protected void Selection_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Selection.SelectionList == null || Selection.SelectionList.Count == 0)
                {
                    if (isInSaveParametersMode)
                    {
                        Selection.Refresh(GetFarmSelection());
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-node selection for the current farm, marking it as covering all children.
        /// The node is made and added inside the elevated-privileges delegate, and the list is
        /// returned after that call.
        /// </summary>
        public List<PTTreeNode> GetFarmSelection()
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                PTTreeNode farmNode = new PTTreeNode(EntityType.Farm, SPAccessC.GetFarmId(), "FARM",
                                                                         SPAccessC.GetFarmName(), "", 1);
                // The farm node refers to itself as its own farm, by copying its id and name into
                // the farm fields.
                farmNode.FARMGUID = farmNode.guid;
                farmNode.FARMNAME = farmNode.name;
                farmNode.AllChildren = true;

                selection.Add(farmNode);
            });
            return selection;
        }

        /// <summary>
        /// Resets the toolbar items.
        /// </summary>
        /// <param name="reset">if set to <c>true</c> [reset].</param>
        public void ResetToolbarItems(bool reset)
        {
            string sItemToShow = "";

            // Uses the non-short-circuit |, which gives the same result here as ||, since both
            // operands are plain booleans.
            if (!IsPostBack | reset)
            {
                //by default selection panel toolbar is not shown on page load unless selection panel is already visible
                //also if list item is present in selection then keep selection parameter toolbar visible

                bool isSelectionTreeVisible = false;

                if (!showSelection)
                {
                    hidePanelItem("itemSelection", true);
                }
                else
                {
                    bool containsList = false;

                    // Reads the stored selection through the selection control's static helper,
                    // not through Selection.SelectionList.
                    List<PTTreeNode> selection = xcAdmin.Selection1.getSelection((xcPage)this.Page);
                    if (selection != null && selection.Count > 0)
                    {
                        // A single list node in the selection is enough to set containsList.
                        PTTreeNode listNode = (from node in selection
                                               where node.isList()
                                               select node).FirstOrDefault();

                        if (listNode != null)
                        {
                            containsList = true;
                        }
                    }

                    // The selection tab is preferred when it is already expanded, or when item
                    // choosing is on and the selection holds a list. Otherwise the parameters tab
                    // usually takes over below.
                    if (IsSelectionPanelExpanded || (Selection.ChooseItems && containsList))
                    {
                        sItemToShow = "itemSelection";
                        isSelectionTreeVisible = true;
                    }
                }

                if (!showParameters)
                {
                    hidePanelItem("itemParameters", true);

                    if (showSelection)
                    {
                        sItemToShow = "itemSelection";
                    }
                }
                else
                {
                    // Equivalent to !showSelection || !isSelectionTreeVisible. For example, with
                    // selection shown but not expanded and no list node, the parameters tab is
                    // chosen.
                    if (!showSelection || (showSelection && !isSelectionTreeVisible))
                    {
                        sItemToShow = "itemParameters";
                    }
                }

                if (!isSchedulingAvailable)
                {
                    hidePanelItem("itemSchedule", true);
                }

                if (!showResults)
                {
                    hidePanelItem("itemResults", true);
                }
                else
                {
                    // The results tab overrides any earlier choice. The flag is cleared right
                    // after, so the next reset does not open results again.
                    if (showResultsOnLoad)
                    {
                        sItemToShow = "itemResults";
                    }
                    showResultsOnLoad = false;

                }

            }
            else
            {
                // An ordinary postback keeps whatever tab the client or ToggleReport last recorded
                // in the hidden field. An empty value shows no tab.
                sItemToShow = hfCurrentItemShowing.Value;
            }

            if (!string.IsNullOrEmpty(sItemToShow))
            {
                ToggleToolbar(sItemToShow);
            }
            SetupTabPages();
        }

        /// <summary>
        /// Sets the page controls for operation.
        /// </summary>
        private void SetPageControlsForOperation()
        {
            if (!SPAccessC.isClientOM) //on server
            {
                // Looks up the operation by the schedule control's job code. When no operation is
                // found, multi-farm selection is left as the control set it.
                CPOperation operation = ProtoActions.GetOperation(this.jobSchedule.sJobCode);
                if (operation != null)
                {
                    if (operation.Exclusions.Contains("NOMF"))
                    {
                        Selection.AllowMultiFarm = false;
                    }
                }
            }
            else // Silverlight App
            {
                if (SNames.IsTrue("AllowSandboxProcessing"))
                {
                    // Check the ActionId, operation type (Sandbox or CPEngine) and JobCode (to have a chance to determnie STORM job)
                    string sActionId = this.Request.QueryString["ActionId"];
                    string sJobType = this.Request.QueryString["JobType"];
                    string sJobCode = this.Request.QueryString["JobCode"];

                    CPOperation operation = null;

                    // ActionId takes precedence. JobCode is used only when JobType is present, so
                    // a request with only JobCode finds no operation and leaves the sandbox
                    // checkbox as the markup set it.
                    if (!string.IsNullOrEmpty(sActionId))
                    {
                        //We have an Action Id, use this to determine the operation
                        operation = ProtoActions.GetOperationByAction(sActionId);
                    }
                    else if (!string.IsNullOrEmpty(sJobType))
                    {
                        operation = ProtoActions.GetOperation(sJobCode);
                    }
                    if (operation != null)
                    {
                        //show the run sandbox check unless this is specified no sandbox.
                        if (!operation.Exclusions.Contains("NOSANDBOX"))
                        {
                            chkRunInsideSandbox.Visible = true;
                        }
                        if (!String.IsNullOrEmpty(sJobType))
                        {
                            //If jobtype is specified then it means its sandbox job
                            if (sJobType.Contains("Sandbox"))
                            {
                                chkRunInsideSandbox.Checked = true;
                                //Make this run as sandbox only
                            }
                        }
                        // NOCLIENT locks the checkbox checked, but only when it was made visible
                        // above, that is, when NOSANDBOX is absent.
                        if (operation.Exclusions.Contains("NOCLIENT"))
                        {
                            if (chkRunInsideSandbox.Visible)
                            {
                                chkRunInsideSandbox.Enabled = false;
                                chkRunInsideSandbox.Checked = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Only records that Dry Run was pressed. RestoreButtons later reads the flag, clears it
        /// and shows Run again.
        /// </summary>
        private void btnDryRun_Click(object sender, EventArgs e)
        {
            this.isDryRunClicked = true;
        }

        /// <summary>
        /// Called by the schedule control when it builds its parameter XML. On a postback with the
        /// selection tab in use, an empty selection fails with the no-valid-selection message in
        /// sMessage[0]. The first page load always passes.
        /// </summary>
        private void scheduleControl_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (this.IsPostBack)
            {

                if (showSelection)
                {
                    if (Selection.SelectionList == null || Selection.SelectionList.Count == 0)
                    {
                        scheduleControl.sMessage[0] = xcAdminResources.NOVALIDSELECTION;
                        e.isGood = false;
                        return;
                    }
                }
            }
            e.isGood = true;
        }

        /// <summary>
        /// Opening the picker disables Run and Dry Run, and refreshes the button panel so the
        /// partial response shows them disabled.
        /// </summary>
        private void lnkPicker_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            btnRun.Enabled = false;
            btnDryRun.Enabled = false;
            this.updButtons.Update();
        }

        /// <summary>
        /// Applying an empty selection leaves Run and Dry Run disabled. Only a non-empty selection
        /// goes on to re-enable them.
        /// </summary>
        private void btnApplyPreCancel_Click(object sender, EventArgs e)
        {
            if (Selection.SelectionList.Count > 0)
            {
                btnApplyCancelPicker_Click(null, null);
            }
        }
        /// <summary>
        /// Also called directly, with null arguments, by the apply handler above.
        /// </summary>
        private void btnApplyCancelPicker_Click(object sender, EventArgs e)
        {
            btnRun.Enabled = true;
            btnDryRun.Enabled = true;
            this.updButtons.Update();
        }

        /// <summary>
        /// Each tick first checks the browse cache when browse polling is on. The controller is
        /// polled only for generic or timer runs.
        /// </summary>
        private void TimerMaster_Tick(object sender, EventArgs e)
        {
            if (this.runBrowseTimer) //check cache updated for browse.
            {
                this.scheduleControl.CheckCacheUpdated();
            }
            if (!this.runGeneric && !this.runTimer)
            {
                return;
            }
            this.TimerChecks(true);
        }

        /// <summary>
        /// Handles general timer checks such as:
        /// 1) Determine whether job is complete or not complete
        /// 2) Update status information
        /// </summary>
        /// <returns>true if job is to be continually processed, false if end the timer checks</returns>
        public bool TimerChecks(bool showrunResults)
        {
            bool isCancelled;
            return ctrlr.TimerChecks(showrunResults, out isCancelled, this.Request.Url);
        }

        /// <summary>
        /// Do final steps to restore UI back to proper look and feel.
        /// Usually after job completes.
        /// </summary>
        public void FinalizeTask(bool showrunResults, string status)
        {
            {
                if (this.TaskCompleted != null)
                {
                    this.TaskCompleted(null, null);
                }
            }

            RestoreButtons();

            // always scroll to top unless completed, in which event scroll to bottom

            ScrollToTopBottom(status != xcAdminResources.ProcessCompleted);

            // A ShowReport property of exactly "False" suppresses the report, and the Run buttons
            // return in its place.
            if (showrunResults && ((xcPage)this.Page).Properties["ShowReport"].xc2string() != "False")
                showRunResults();
            else
            {
                btnRun.Visible = true;
                btnDryRun.Visible = isDryRunVisible;
            }
            TimerMaster.Enabled = false;

        }

        /// <summary>
        /// Same as the other overload, but passes the controller's cancellation flag back to the
        /// caller.
        /// </summary>
        public bool TimerChecks(bool showrunResults, out bool isCancelled)
        {
            return this.ctrlr.TimerChecks(showrunResults, out isCancelled, this.Request.Url);
        }

        public void updP1()
        {
            UpdatePanel1.Update();
        }


        /// <summary>
        /// Trims the title. A null title throws a NullReferenceException.
        /// </summary>
        public void SetTitle(string title)
        {
            this.labelTitle.Text = title.Trim();
        }

        /// <summary>
        /// Refreshes the status update panel so the new text reaches the client in a partial
        /// postback.
        /// </summary>
        public void SetStatus(string title)
        {
            this.lblStatus.Text = title;
            this.updStatus.Update();
        }

        /// <summary>
        /// Rebuilds the span without its fractional seconds before formatting. For example, 1 day 2
        /// h 3 min 4.567 s becomes "1.02:03:04 - status".
        /// </summary>
        public void SetStatus(string status, TimeSpan tsTimeElapsed)
        {
            TimeSpan ts = new TimeSpan(tsTimeElapsed.Days, tsTimeElapsed.Hours, tsTimeElapsed.Minutes, tsTimeElapsed.Seconds);
            SetStatus(ts.ToString() + " - " + status);
        }

        /// <summary>
        /// The timestamp is formatted with the current culture's default date and time pattern.
        /// </summary>
        public void SetStatus(string status, DateTime dtDateTime)
        {
            SetStatus(dtDateTime.ToString() + ": " + status);
        }
        /// <summary>
        /// Emits hideTabItem with the panel name and the flag in lower case. For example,
        /// ("itemSchedule", true) gives hideTabItem('itemSchedule',true);. Each panel has its own
        /// script key, so different panels do not collide.
        /// </summary>
        public void hidePanelItem(string panelName, bool show)
        {
            string sScript = "hideTabItem('" + panelName + "'," + show.ToString().ToLower() + ");";
            // On first load a startup script runs after the page has rendered. On postbacks a
            // client script block is used instead, and UpdatePanel1 is refreshed so the partial
            // response carries it.
            if (!this.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(this.btnReset, typeof(xcButton),
                    "hidetab" + panelName, sScript, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(this.btnReset, typeof(xcButton),
                    "hidetab" + panelName, sScript, true);

                UpdatePanel1.Update();
            }
        }

        public void RegisterPostBackControl(System.Web.UI.Control control)
        {
            ScriptManager.RegisterPostBackControl(control);
        }

        /// <summary>
        /// Registers setupTabPages() under one fixed key. The value read as sEventTarget is
        /// actually the postback's event argument.
        /// </summary>
        public void SetupTabPages()
        {
            string sScript = "setupTabPages();";
            string sEventTarget = this.Request.Params.Get("__EVENTARGUMENT");   // null/from a postback
            // An ItemsChosen postback is treated like a first load, so the setup runs as a startup
            // script after the updated markup is in place.
            if (!this.IsPostBack || sEventTarget == "ItemsChosen")
            {
                ScriptManager.RegisterStartupScript(this.btnReset, typeof(xcButton),
                    "setupTabPagesReset", sScript, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(this.btnReset, typeof(xcButton),
                    "setupTabPagesReset", sScript, true);
            }
        }

        /// <summary>
        /// Sets a tab label as given. Unknown panel names are ignored.
        /// </summary>
        public void setPanelText(string panelName, string text)
        {
            switch (panelName)
            {
                case "itemSelection":
                    lblSelectionTab.Text = text;
                    break;
                case "itemParameters":
                    lblParametersTab.Text = text;
                    break;
                case "itemSchedule":
                    lblScheduleTab.Text = text;
                    break;
                case "itemResults":
                    lblResultsTab.Text = text;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same label mapping as setPanelText, except that the text is upper-cased first. A null
        /// text throws.
        /// </summary>
        public void setPanelImageAndText(string panelName, string imageUrl, string text)
        {
            text = text.ToUpper();
            switch (panelName)
            {
                case "itemSelection":
                    lblSelectionTab.Text = text;
                    break;
                case "itemParameters":
                    lblParametersTab.Text = text;
                    break;
                case "itemSchedule":
                    lblScheduleTab.Text = text;
                    break;
                case "itemResults":
                    lblResultsTab.Text = text;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// In save-parameters mode, Cancel registers a script that closes the form with a Close
        /// result. Otherwise it cancels the running job, but only when canCancel is true; if not,
        /// nothing happens.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            if (this.isInSaveParametersMode)
            {
                string sClosePanelAction = "CloseForm('Close','Close');";

                ScriptManager.RegisterClientScriptBlock(this.btnCancel, typeof(xcButton),
                        "closeform", sClosePanelAction, true);
                updButtonsMaster.Update();
            }
            else if (canCancel)
            {
                CancelJob();
            }
        }

        public void CancelJob()
        {
            ctrlr.CancelJob();
        }

        /// <summary>
        /// Resets the schedule control first. Report pages rebuild their own panels; other pages
        /// recompute the tabs with reset forced, so flags override the saved hidden field.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            jobSchedule.initControlsAndObjects();

            if (this.Page is xcReport)
            {
                // reports don't have defined Selection and Parameter panels.  It's done
                // dynamically in JavaScript, so give it a chance to rebuild.
                ((xcReport)this.Page).reset_Click(sender, e);
            }
            else
            {
                ResetToolbarItems(true);
            }
            // Clears the dry-run flag so that the next RestoreButtons does not show Run again on
            // its behalf.
            this.isDryRunClicked = false;

            if (this.UpdatePanelOnReset)
            {
                UpdatePanel1.Update();
            }
        }

        /// <summary>
        /// Runs only when the schedule control can fill its data. The policy branch checks the rule
        /// and returns values to the opener. Otherwise the serialized job is cached and the opener
        /// receives the cache key. Both branches end by registering a CloseForm script.
        /// </summary>
        protected void btnSaveClose_Click(object sender, EventArgs e)
        {
            if (scheduleControl.PopulateScheduleObject(false))
            {
                string clientscript = "";

                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    xcJobDataContract scheduleData = this.jobSchedule.scheduleData;

                    if (this.IsFromGovPolicy)
                    {
                        string strRuleName = scheduleData.sJobName;
                        bool isEmptyJobname = false;

                        if (string.IsNullOrEmpty(scheduleData.sJobName))
                        {
                            //allow default policy rule name (for rule 23/24, underneath name should be unique)
                            //But empty name wont be allowed
                            isEmptyJobname = true;
                            // An empty job name falls back to the page title for the rule name.
                            // The flag is kept so that a later duplicate result can report an
                            // empty name instead of a duplicate.
                            strRuleName = this.Page.Title; //it equals to poclicyName
                        }

                        if (scheduleData.sJobCode == "ManagePolicy")
                        {
                            //for policy template configuration, the real policy name means something else                            
                            PolicyData policyData = CoreCommon.DeserializeXMLToObject<PolicyData>(this.jobSchedule.scheduleData.sParmXml);

                            // Rules 23 and 24 always take the policy name as the first underscore
                            // part. For example, "Old" becomes "Policy_" plus a new GUID, and
                            // "Old_a_b" becomes "Policy_a_b".
                            if (policyData.RuleId == 23 || policyData.RuleId == 24)
                            {
                                if (string.IsNullOrEmpty(scheduleData.sJobName))
                                {
                                    //set default policy rule name + guid
                                    isEmptyJobname = true;
                                    strRuleName = string.Format("{0}_{1}", policyData.PolicyName, Guid.NewGuid().ToString());
                                }
                                else
                                {
                                    List<string> fractionsOfJobName = scheduleData.sJobName.Split('_').ToList();

                                    if (fractionsOfJobName.Count == 1)
                                        fractionsOfJobName.Add(Guid.NewGuid().ToString());

                                    fractionsOfJobName[0] = policyData.PolicyName;
                                    strRuleName = string.Join("_", fractionsOfJobName.ToArray());
                                }
                            }
                        }

                        scheduleData.sJobName = strRuleName;

                        // The adjusted name is written into the schedule data before the check, so
                        // the rule is checked under the final name.
                        List<string> results = Belvovan.Core.Logic.Operations.Support.GovernancePolicy.CheckPolicyRule(
                            this.GovPolicyId,
                            scheduleData,
                            SessionId,
                            this.ContractKey);

                        // Three or more results close the form with the first three values joined
                        // by colons. A single "toUpdate" shows an alert and keeps the form open.
                        // Any other result leaves the close script empty.
                        if (results != null)
                        {
                            //To handle saving both rule parms and rule setting (stepId) returned by CheckPolicyRule
                            if (results.Count > 2)
                            {
                                clientscript = string.Format("CloseForm('Save','{0}:{1}:{2}');",
                                                     HttpUtility.JavaScriptStringEncode(results[0]),
                                                     HttpUtility.JavaScriptStringEncode(results[1]),
                                                     HttpUtility.JavaScriptStringEncode(results[2]));
                            }
                            else if (results.Count == 1 && results[0].Equals("toUpdate"))
                            {
                                if (isEmptyJobname)
                                {
                                    //The duplicated instance shouldn't be saved with the message that it has yet another empty name.
                                    //this.Page is the webform
                                    string emptyNameMessage = xcAdminResources.EmptyPolicyRuleName;
                                    ScriptManager.RegisterStartupScript(this.Page,
                                                                        this.Page.GetType(),
                                                                        "text",
                                                                        "alert('" + emptyNameMessage + "');",
                                                                        true);

                                    // Returning here, inside the delegate, skips the close-form
                                    // registration, so the dialog stays open after the alert.
                                    return;
                                }
                                else
                                {
                                    //Warn duplicated name
                                    //this.Page is the webform
                                    string duplicateNameMessage = xcAdminResources.DuplicatedPolicyRuleName;
                                    ScriptManager.RegisterStartupScript(this.Page,
                                                                        this.Page.GetType(),
                                                                        "text",
                                                                        "alert('" + duplicateNameMessage + "');",
                                                                        true);


                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The job is serialized and stored in the cache with the number 10 as its
                        // third argument. The opener reads it back by the key passed to CloseForm.
                        string serializedXml = CoreCommon.SerializeObjectToXML(scheduleData, typeof(xcJobDataContract));

                        string key = this.ContractKey;

                        if (string.IsNullOrEmpty(key))
                        {
                            key = Guid.NewGuid().ToString().Trim();
                        }

                        xcCache.StoreCacheObject(serializedXml, key, 10);

                        clientscript = string.Format("CloseForm('Save','{0}');",
                                                             HttpUtility.JavaScriptStringEncode(key));

                    }


                    ScriptManager.RegisterClientScriptBlock(this.btnCancel, typeof(xcButton),
                        "closeform", clientscript, true);
                    updButtonsMaster.Update();
                });
            }
        }
        /// <summary>
        /// Returns false and shows an error on the Run button when the session has expired, when
        /// the picker is still open while checkPicker is on, or when the selection is empty or has
        /// nothing valid for the job. On success with selection shown, the selection is replaced by
        /// its filtered form.
        /// </summary>
        public bool ValidateGenericSelection()
        {
            bool isValidateSelected = true;
            
            // An expired session is detected from a "SessionExpired" entry whose text is "True".
            // It stops validation before any selection checks.
            if (this.IsPostBack && this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(btnRun, xcAdminResources.SessionTimedOut, updButtons);
                return false;
            }

            if ((checkPicker && TreeBuilderMaster.Visible) || (showSelection && (Selection.SelectionList == null || Selection.SelectionList.Count == 0)))
            {
                isValidateSelected = false;
            }
            else if (showSelection)
            {
                // Keeps only the nodes that suit the schedule control's job code. An empty result
                // fails validation; a non-empty one is written back into the selection control.
                List<PTTreeNode> opSelection = SelectionCommon.FilterSelection4Operation(
                    Selection.SelectionList, scheduleControl.sJobCode);

                if (opSelection.Count == 0)
                {
                    isValidateSelected = false;
                }
                else
                {
                    Selection.Refresh(opSelection);
                }
            }
            if (!isValidateSelected)
            {
                // Asks the content page to reopen the selection tab, so the user sees what must be
                // fixed.
                this.ShowSelectionOnError = true;
                // The session-timeout explanation is appended only when the selection control
                // reports a timeout; otherwise a trailing space follows the message.
                string message = string.Format("{0} {1}", xcAdminResources.NOVALIDSELECTION,
                                        Selection.SessionTimeOut ? xcAdminResources.NoValidSelection_SessionTimeOut : string.Empty);
                Logic.MenuCommon.ShowError(btnRun, message, updButtons);
                
            }
            return isValidateSelected;
        }
        /// <summary>
        /// Records the outcome in GenericallyValidated and the start time on the controller. When
        /// runGeneric is off it stops there, so the content page can run its own work after the
        /// call.
        /// </summary>
        public void RunClickWithValidation()
        {
            GenericallyValidated = ValidateGenericSelection();
            if (!GenericallyValidated)
            {
                return;
            }
            
            ctrlr.dtStarted = System.DateTime.Now;

            // For pick and xml operations, just allow the control validate the form then code 
            // whatever they need to do in the page code.
            if (!this.runGeneric)
            {
                return;
            }

            RunClick();
        }
           

        /// <summary>
        /// Builds the job from the schedule control. If that fails, nothing else happens. Online,
        /// the page user's name is recorded on the job. The job is set up as one-time before being
        /// started.
        /// </summary>
        public void RunClick()
        {
            if (scheduleControl.PopulateScheduleObject(false))
            {              
                ScrollToTopBottom(true);
                if (SPAccessC.isOnline)
                {
                    this.scheduleControl.scheduleData.sOtherUser = this.Page.User.Identity.Name;
                }
                CoreCommon.InitializeOneTimeJob(this.scheduleControl.scheduleData, SPAccessC.GetUserName());
                RunGeneric(scheduleControl.scheduleData);
            }
        }

        protected void btnRun_Click(object sender, EventArgs e)
        {
            RunClickWithValidation();
        }

        /// <summary>
        /// Serializes the job to XML and hands it to the download helper, named after the page
        /// title. Nothing is sent if the schedule control cannot fill its data.
        /// </summary>
        protected void btnXml_Click(object sender, EventArgs e)
        {
            if (scheduleControl.PopulateScheduleObject(false))
            {
                //Set Job in XML format in Session State
                xcAdmin.Logic.MenuCommon.CallDownloadPage(
                    AdminBridge.xcScheduleA.SerializeOperation2XML(scheduleControl.scheduleData)
                    , this.btnRun, this.updButtons, this.Page.Title);
            }
        }

        protected void btnXmlLink_Click(object sender, EventArgs e) //Obsolete
        {
            string sXml = this.Properties["OperationXml"].ToString();

            if (!string.IsNullOrEmpty(sXml))
                SaveAsXml(this.Page.Response, sXml, this.Server.UrlEncode(this.Page.Title + ".xml"));
        }

        /// <summary>
        /// Save As xml file. Recommended: CoreHelper.ForceDowload()
        /// </summary>
        /// <param name="sXml">The s XML.</param>
        /// <param name="filename">The filename.</param>
        public void SaveAsXml(HttpResponse response, string sXml, string filename)
        {
            response.Clear();
            response.Charset = "";
            // lets assume this is a CPEngine or CPSearch xml...
            string sMimeType = "application/xml";

            response.ContentType = sMimeType;

            if (filename == "") filename = "ControlPoint.xml";

            response.AddHeader("Content-Disposition", "attachment;filename=" + filename);

            response.Write(sXml);
            response.End();
        }

        public void UpdatePickerVisuals()
        {

        }

        /// <summary>
        /// showRunResults - toggles report display.
        /// </summary>
        public void showRunResults()
        {
            if (Belvovan.SPAccessCore.SPAccessC.IsMultiFarmOperation(this.Selection.SelectionList))
            {
                int iSecondsWait;
                if (!int.TryParse(CoreCommon.getAppSettings("MultiFarmReportDelay"), out iSecondsWait))
                {
                    iSecondsWait = 100;
                }
                System.Threading.Thread.Sleep(iSecondsWait);
            }

            const string reportWinForm = "xcTelerikReportVwr.aspx";

            // Update status panel with report link.
            string sReportUrlX = string.Format("{0}?REPORT=xcrTaskAuditReport&SessionId={1}&ExpandDetails=true&TaskID={2}&HeaderColor=@@HeaderColor@@&HeaderFontColor=@@HeaderFontColor@@&GroupColor=@@GroupColor@@", reportWinForm, this.xcPageMaster.SessionId, this.TaskID);

            // The DASHBOARD query value is compared case-insensitively, so a value of TRUE also
            // adds the flag to the report URL.
            if (this.Page.Request.QueryString["DASHBOARD"].xc2string().ToLower() == "true")
            {
                sReportUrlX += "&DASHBOARD=true";
            }
            sReportUrlX = CoreCommon.ReplaceURLConfig(sReportUrlX);

            ToggleReport(sReportUrlX, true);
        }



        /// <summary>
        /// Showing loads the URL into the report frame when the report panel is visible, opens the
        /// results tab and records it in the hidden field. Hiding switches to parameters, or to
        /// selection when it is shown and expanded. Scripts run as startup scripts on first load
        /// and as client script blocks on postbacks.
        /// </summary>
        public void ToggleReport(string sUrl, bool show)
        {
            string activeToolBar = null;
            string sScriptKey = "";

            if (show)
            {
                if (panelReport.Visible)
                {
                    // HtmlEncode is undone for &amp;, &lt; and &gt;, and single quotes are
                    // escaped. This lets the URL sit inside a single-quoted script string. For
                    // example, "a.aspx?X=1&Y=2" passes through unchanged. Entities such as &quot;
                    // stay encoded.
                    activeToolBar = "this.loadURL('" + this.Server.HtmlEncode(sUrl).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("'", "\\'") + "');";
                }
                else
                {
                    activeToolBar = "";
                }

                if (!this.IsPostBack || OpenPanelsPr)
                {
                    activeToolBar += "toggleTabItem('itemResults',true);";
                }
                else
                {
                    activeToolBar += "toggleTabItem('itemResults',true);";
                }

                sScriptKey = "toggleritemResults";

                this.hfCurrentItemShowing.Value = "itemResults";
            }
            else
            {
                // The selection check runs second, so an expanded selection tab wins over
                // parameters. If neither applies, no script is emitted but the tab setup still
                // runs.
                if (showParameters)
                {
                    sScriptKey = "toggleritemParameters";
                    activeToolBar = "toggleTabItem('itemParameters',true);";
                    this.hfCurrentItemShowing.Value = "itemParameters";
                }
                if (showSelection)
                {
                    if (IsSelectionPanelExpanded)
                    {
                        sScriptKey = "toggleritemSelection";
                        activeToolBar = "toggleTabItem('itemSelection',true);";
                        this.hfCurrentItemShowing.Value = "itemSelection";
                    }
                }
            }


            if (activeToolBar != null)
            {
                if (this.IsPostBack)
                {
                    ScriptManager.RegisterClientScriptBlock(this.btnRun, typeof(xcButton), sScriptKey, activeToolBar, true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this.btnRun, typeof(xcButton), sScriptKey, activeToolBar, true);
                }

            }

            if (!show) //enable panel selection tabs when we show
            {
                SetupTabPages();
            }

            updButtons.Update();
        }

        /// <summary>
        /// toggles the toolbar buttons text.
        /// </summary>
        /// <param name="ActiveToolBar">if set to <c>true</c> [active tool bar].</param>
        public void ToggleToolbar(string ActiveToolBar)
        {
            bool addToSelection = (this.Request.Params.Get("__EVENTARGUMENT") == "AddToSelection");

            string sScript = "toggleTabItem('" + ActiveToolBar + "',true);";
            if (addToSelection)
            {
                sScript += "toggleParentSplitter(true);";
            }

            if (!this.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(this.btnRun, typeof(xcButton),
                    "toggleToolbar" + ActiveToolBar, sScript, true);
            }
            else
            {
                if (Selection.ChooseItems || addToSelection)
                {
                    ScriptManager.RegisterStartupScript(this.btnRun, typeof(xcButton),
                        "toggleToolbar" + ActiveToolBar, sScript, true);
                }
                else
                {
                    ScriptManager.RegisterClientScriptBlock(this.btnRun, typeof(xcButton),
                        "toggleToolbar" + ActiveToolBar, sScript, true);
                }

                updButtons.Update();
            }
        }

        /// <summary>
        /// Registers one fixed splitter-toggle script, as a startup script on first load and as a
        /// script block on postbacks. No update panel is refreshed here.
        /// </summary>
        public void CollapseNavigationPane(bool collapse)
        {
            const string sScript = "toggleParentSplitter(true);";

            if (!this.IsPostBack)
            {
                ScriptManager.RegisterStartupScript(this.btnRun, typeof(xcButton), "toggleParentSplitter", sScript, true);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(this.btnRun, typeof(xcButton), "toggleParentSplitter", sScript, true);
            }
        }

        /// <summary>
        /// Scrolls after a 500 ms delay, either to the top or to the body's full height. For
        /// example, true gives setTimeout("javascript:scroll(0,0);",500);. The button panel is
        /// refreshed so the script reaches the client in a partial postback.
        /// </summary>
        public void ScrollToTopBottom(bool isTop)
        {
            string sScrollString = "setTimeout(\"javascript:scroll(" + (isTop ? "0,0);\",500);" : "0,document.body.clientHeight);\",500);");

            ScriptManager.RegisterClientScriptBlock(this.btnRun, typeof(xcButton), "ScrollToTopBottom", sScrollString, true);
            updButtons.Update();
        }

        /// <summary>
        /// Does nothing when the job has no job type. Otherwise it hides Reset, Run and Dry Run,
        /// enables the timer and asks the controller to start the job. A refused start shows an
        /// error and brings the buttons back.
        /// </summary>
        public void RunGeneric(xcJobDataContract job)
        {
            if (!(String.IsNullOrEmpty(job.sJobType)))
            {
                //set checkbox
                job.IsSandboxJob = chkRunInsideSandbox.Checked;

                // The timer and button changes are made before the controller runs the job. A
                // failed start has to undo them, which is done below.
                TimerMaster.Enabled = true;
                if (canCancel) btnCancel.Visible = true;

                btnReset.Visible = false;
                btnRun.Visible = false;
                btnDryRun.Visible = false;
                bool isNoMFSelected;

                if (!ctrlr.RunGeneric(job, this.NOMF,out isNoMFSelected))
                {
                    // A refused start caused by the multi-farm rule also opens the selection tab
                    // and uses the multi-farm message instead of the general one.
                    if(isNoMFSelected)
                    {
                        this.ToggleToolbar("itemSelection");
                    }
                    MenuCommon.ShowError(btnRun, isNoMFSelected ? xcAdminResources.NoMultiFarmSelection : xcAdminResources.NOVALIDSELECTION, updButtons);
                    RestoreButtons();
                    btnRun.Visible = true;
                    btnDryRun.Visible = isDryRunVisible;
                }
            }
        }

        /// <summary>
        /// Stops the timer, hides Cancel, and shows Reset unless ShowReport is "False". Run comes
        /// back here only after a dry run; callers that need Run visible set it themselves.
        /// </summary>
        private void RestoreButtons()
        {
            TimerMaster.Enabled = false;
            if (((xcPage)this.Page).Properties["ShowReport"].xc2string() != "False")
            {
                btnReset.Visible = true;
            }

            btnCancel.Visible = false;

            if (this.isDryRunClicked)
            {
                this.isDryRunClicked = false;
                btnRun.Visible = true;
            }
        }

        /// <summary>
        /// Returns true when the node's farm GUID differs from the local farm's id, and then tries
        /// to show the not-multi-farm status. Any error while setting that status is caught and
        /// ignored, so the result is still returned.
        /// </summary>
        public bool CheckForOtherFarm(PTTreeNode nd)
        {
            bool isOtherFarm = nd.FARMGUID != SPAccessA.GetFarm().Id;
            if (isOtherFarm)
            {
                try
                {
                    SetStatus(xcAdminResources.CurrentNOMF);
                }
                catch (Exception)
                {
                }
            }
            return isOtherFarm;
        }

        #region Task Management

        /// <summary>
        /// Defaults to false. ResetToolbarItems and ToggleReport read it to decide whether the
        /// selection tab should take precedence.
        /// </summary>
        public bool IsSelectionPanelExpanded
        {
            get
            {
                if (this.Properties["IsSelectionPanelExpanded"] == null)
                {
                    this.Properties["IsSelectionPanelExpanded"] = false;
                }
                return (bool)this.Properties["IsSelectionPanelExpanded"];
            }
            set
            {
                this.Properties["IsSelectionPanelExpanded"] = value;
            }
        }
        #endregion

        #endregion
    }

}
