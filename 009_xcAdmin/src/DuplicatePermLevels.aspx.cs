/*
 * An ASP.NET page that gathers the options for duplicating a permission level and either runs the
 * action now or hands it to a job scheduler. The options are a level chosen from a drop-down, an
 * override check box, and one of three radio choices for inheritance. Page_Init creates the
 * controller with this page as its view. Page_Load attaches the button and schedule handlers on
 * every request, and on first load OnLoadComplete scopes the selection tree and calls
 * InitializePage. When a job is saved, getParmsXML reads the controls into a data object, gives it
 * to the controller, and stores the serialized parameters with the selected tree nodes. AfterLoad
 * reloads the level list and, in update mode, restores saved parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Web.Services;

using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.CPCommon;
using Belvovan.CommonCore;

using xcAdmin.Logic;

using cpPresenter.IView;
using cpPresenter.Presenter;


using galsaRio.Logic;
using Belvovan.Lib;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

using Telerik.Web.UI;

namespace xcAdmin
{
    public class xcDuplicatePermLevels : xcPage, IDuplicatePermLevelsView, xcIView
    {
        /// <summary>
        /// Created in Page_Init, so every later page event and handler in this request can use it.
        /// </summary>
        private xcDuplicatePermLevelsController controller;
        /// <summary>
        /// Per-request cache behind the Web property; it is not kept in ViewState, so each postback
        /// resolves the web again.
        /// </summary>
        private IxcCPWeb m_Web;

        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected xcLabel lblModel;
        protected xcLabel lblSource;
        protected xcLabel XcLabel1;
        protected xcDropDownList levelsDropDown;
        protected xcHyperLink lnkLevels;
        protected xcLabel lblWarning;
        protected xcLabel XcLabel5;
        /// <summary>
        /// Read only by InitializeDataFromPage and set by SetControls and ResetControls; rbSkipIt
        /// takes precedence over rbBreakInheritance, and AddToRootSite is the fallback.
        /// </summary>
        protected xcRadioButton rbAddToRootSite;
        protected xcRadioButton rbBreakInheritance;
        protected xcRadioButton rbSkipIt;
        protected xcCheckBox chkOverride;

        /// <summary>
        /// Held in ViewState under "data" so it survives postbacks; returns null until a value has
        /// been assigned.
        /// </summary>
        public SiteData ViewState_data
        {
            get
            {
                object o = ViewState["data"];
                if (o != null)
                {
                    return (SiteData)o;
                }

                return null;
            }
            set { ViewState["data"] = value; }
        }

        protected xcAdminActions myMaster { get { return (xcAdminActions)Master; } }
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }
        protected TreeBuilder TreeBuilder1 { get { return myMaster.TreeBuilderMaster; } }
        private string sRealTitle = xcAdminResources.DuplicatePermissionLevelsPageTitle;

        /// <summary>
        /// Returns Guid.Empty when nothing is stored; a non-Guid value under "Guid" would make the
        /// cast throw.
        /// </summary>
        public Guid NodeGuid
        {
            get
            {
                object o = ViewState["Guid"];
                if (o != null)
                {
                    return (Guid)o;
                }

                return Guid.Empty;
            }
            set { ViewState["Guid"] = value; }
        }

        /// <summary>
        /// Returns an empty string rather than null when no type has been stored.
        /// </summary>
        public string NodeType
        {
            get
            {
                object o = ViewState["Type"];
                if (o != null)
                {
                    return (string)o;
                }

                return string.Empty;
            }
            set { ViewState["Type"] = value; }
        }

        /// <summary>
        /// Resolved through GetSPWeb on first read and reused for the rest of the request;
        /// assigning a value bypasses the lookup.
        /// </summary>
        public IxcCPWeb Web
        {
            get
            {
                if (m_Web == null)
                {
                    m_Web = GetSPWeb();
                }

                return m_Web;
            }
            set { m_Web = value; }
        }

        /// <summary>
        /// Falls back to the current web unless exactly one WEB or SITE node from this farm is
        /// selected. For a single WEB node, both its site and web GUIDs are used. For a SITE node,
        /// the web GUID stays empty.
        /// </summary>
        protected IxcCPWeb GetSPWeb()
        {
            IxcCPWeb oCurWeb = SPAccessA.GetCurrentWeb();
            List<PTTreeNode> selection = MenuCommon.GetSelection(this);
            if (selection == null)
            {
                // With nothing selected on the page, the ADD, POPUP and STANDALONE query flags
                // fall back to the selection cached for another window.
                if ((Request.QueryString["ADD"] != null) ||
                    (Request.QueryString["POPUP"] != null) ||
                    (Request.QueryString["STANDALONE"] != null))
                {
                    // STANDALONE wins: with both POPUP and STANDALONE present, mode becomes "N".
                    string mode = "R";
                    if (Request.QueryString["STANDALONE"] != null)
                    {
                        mode = "N";
                    }
                    selection = MenuCommon.GetSelectionFromCache(this, mode);
                }
            }

            if ((selection != null) && (selection.Count > 0))
            {
                if (selection.Count > 1)
                {
                    return oCurWeb;
                }
                else
                {
                    if (myMaster.CheckForOtherFarm(selection[0]))
                    {
                        return oCurWeb;
                    }

                    PTTreeNode n = selection[0];
                    if ((n.type != "WEB") && (n.type != "SITE"))
                    {
                        return oCurWeb;
                    }

                    // Stays Guid.Empty for a SITE node, so GetWeb receives only the site GUID.
                    Guid webGuid = Guid.Empty;
                    if (n.type == "WEB")
                    {
                        webGuid = n.WEBGUID;
                    }
                    // The lookup runs elevated; because the delegate writes the captured oCurWeb,
                    // the return below sees the new web. Any exception is passed to
                    // CoreCommon.ThrowNotFoundException.
                    xcSecurity.RunWithElevatedPrivileges(delegate() {
                    try
                    {
                        oCurWeb = SPAccessA.GetWeb(n.SITEGUID, webGuid);
                    }
                    catch (Exception x)
                    {
                        CoreCommon.ThrowNotFoundException(x);
                    }
                    });
                }
                return oCurWeb;
            }

            return oCurWeb;
        }
        /// <summary>
        /// Messages copied to jobSchedule.sMessage when validation fails; Array.CopyTo throws if
        /// that target holds fewer than 13 elements.
        /// </summary>
        string[] sMessage = new string[13];

        protected void Page_Init(object sender, EventArgs e)
        {
            // controller will hook itself up to view and subscribe to the event notifications
            controller = new xcDuplicatePermLevelsController(this, myMaster.ctrlr);
        }

        /// <summary>
        /// Handlers are attached on every request because event wiring done in code is not
        /// persisted across postbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            // normal page loaded code
            controller.InitView(Page.IsPostBack);
            //Initialize the inital value of the controls
            if (!Page.IsPostBack)
            {
                myMaster.isSchedulingAvailable = true;

                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "DuplicatePermissionLevels";
                myMaster.HelpLink = Resources.Help.DuplicatePermissionLevels;
                myMaster.runTimer = true;
                myMaster.enforcePolicy = true;
                myMaster.IsSelectionPanelExpanded = true;
            }

            // Cancel is offered only when the action can run asynchronously, matching the
            // condition that decides whether Run and Cancel get local handlers below.
            myMaster.canCancel = myMaster.canRunAsync;

            //Start Event handlers
            if (!myMaster.canRunAsync)
            {
                btnCancel.Click += new EventHandler(btnCancel_Click);
            }
            btnReset.Click += new EventHandler(btnReset_Click);
            if (!myMaster.canRunAsync)
            {
                btnRun.Click += new EventHandler(btnRun_Click);
            }

            // The scheduler raises these while it saves or loads a job, so the page supplies
            // parameters and refills its controls.
            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
        }

        /// <summary>
        /// Runs after Page_Load, so controller.InitView has already been called; any exception is
        /// shown through DisplayUserMessage instead of failing the page.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    myMaster.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
                    myMaster.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
                    InitializePage();
                    myMaster.isSchedulingAvailable = true;
                }
            }
            catch (System.Exception x)
            {
                DisplayUserMessage(Color.Red, x.ToString());
            }
        }
        /// <summary>
        /// Builds the job parameters from the current controls. The controller is given the new
        /// data before SerializeData is called. A failed validation copies the messages to the
        /// scheduler and sets isGood to false, so nothing is stored.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            DuplicatePermLevelsData data = new DuplicatePermLevelsData();
            InitializeDataFromPage(data);
            controller.SetData(data);
            if (!Validate())
            {
                sMessage.CopyTo(myMaster.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }

            myMaster.jobSchedule.parmXML = controller.SerializeData();

            // The selected tree nodes are saved beside the parameters, and AfterLoad hands them
            // back to the selection panel.
            List<PTTreeNode> nodeList = myMaster.Selection.SelectionList;
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(nodeList);
            e.isGood = true;
        }
        /// <summary>
        /// The level list and link are refreshed on every load. Saved parameters and the selection
        /// are restored only on first load of an existing job, so later postbacks keep the user's
        /// edits.
        /// </summary>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            controller.SetPermissionLevels();
            lnkLevels.NavigateUrl = controller.GetLevelsURL();
            if (!Page.IsPostBack)
            {
                if (myMaster.jobSchedule.FormMaintMode == "Update")
                {
                    string sParms = myMaster.jobSchedule.parmXML;
                    controller.DeserializeData(sParms);
                    myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
                }
            }
        }
        /// <summary>
        /// Nothing starts if the master's generic checks or Validate fail. If getting a task ID
        /// throws, Cancel stays hidden, but the results panel is still shown and Run hidden.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            if (myMaster.GenericallyValidated == false)
            {
                return;
            }

            if (!Validate())
            {
                return;
            }

            try
            {
                myMaster.GetNewTaskID();
                btnCancel.Visible = true;
            }
            catch (Exception)
            {
            }
            myMaster.showRunResults();
            btnRun.Visible = false;
        }

        protected void btnReset_Click(object sender, System.EventArgs e)
        {
            // start again
            ResetControls();


        }
        /// <summary>
        /// Cancels the task whose ID the master holds, then shows the cancelling status.
        /// </summary>
        protected void btnCancel_Click(object sender, System.EventArgs e)
        {
            new ProgressMonitor().Cancel(myMaster.TaskID);
            myMaster.SetStatus(xcAdminResources.Cancelling);
        }
        /// <summary>
        /// Passes an empty URL because the report is only being hidden.
        /// </summary>
        protected void btnHide_Click(object sender, System.EventArgs e)
        {
            ToggleReport("", false);
        }
        /// <summary>
        /// On first load the quick search is rooted at the farm, with the farm value serving as
        /// both TopFarm and TopGuid. Cancel is hidden on every call.
        /// </summary>
        protected void InitializePage()
        {
            if (!Page.IsPostBack)
            {
                string farm = Actions.GetFarm(this);
                myMaster.Selection.TreeBuilder.QuickSearch.TopFarm = farm;
                myMaster.Selection.TreeBuilder.QuickSearch.TopType = "FARM";
                myMaster.Selection.TreeBuilder.QuickSearch.TopGuid = farm;
                myMaster.Selection.TreeBuilder.QuickSearch.ShowResults(false);
                myMaster.Selection.btnPicker_Click(false, null);
                myMaster.Selection.TreeBuilder.ClearTargetMenu();
                myMaster.SetTitle(xcAdminResources.DuplicatePermissionLevelsPageTitle);
                myMaster.setPanelImageAndText("itemSelection", "../Images/info-panel.png", xcAdminResources.TargetSelection);
            }
            btnCancel.Visible = false;

        }

        /// <summary>
        /// Shows the message next to the Run button and writes it to the trace at error level with
        /// event ID 1100.
        /// </summary>
        protected void DisplayUserMessage(Color color, String message)
        {
            MenuCommon.ShowError(btnRun, message, myMaster.updButtons);
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, message, CoreCommon.NavigationSwitch, 1100);
        }
        #region Implementation of IDuplicatePermLevelsView

        /// <summary>
        /// Both runGeneric and canCancel follow canRunAsync, so async-capable runs go through the
        /// master's generic runner.
        /// </summary>
        public void InitControls()
        {
            {
                MenuCommon.PageLoad(this, false);
                Page.Title = sRealTitle;
                myMaster.SetTitle(sRealTitle);
                myMaster.isSchedulingAvailable = true;
                myMaster.enforcePolicy = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "DuplicatePermissionLevels";
                myMaster.pnlPicker.Visible = false;
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
                myMaster.HelpLink = Resources.Help.DuplicatePermissionLevels;
                myMaster.runTimer = true;
                myMaster.runGeneric = myMaster.canRunAsync;
                myMaster.canCancel = myMaster.canRunAsync;
                btnCancel.Visible = false;
                btnReset.CausesValidation = false;
            }
        }

        /// <summary>
        /// Applied only on first load, so choices made during postbacks are not overwritten. An
        /// InheritBehavior matching none of the three values leaves every radio button as it was.
        /// </summary>
        public void SetControls(DuplicatePermLevelsData data)
        {
            if (!Page.IsPostBack)
            {
                btnCancel.Visible = false;
                btnRun.Visible = true;
                chkOverride.Checked = data.Override;
                if (data.InheritBehavior == DuplicatePermLevelsData.LevelBehavior.AddToRootSite)
                {
                    rbAddToRootSite.Checked = true;
                }
                else if (data.InheritBehavior == DuplicatePermLevelsData.LevelBehavior.BreakInheritance)
                {
                    rbBreakInheritance.Checked = true;
                }
                else if (data.InheritBehavior == DuplicatePermLevelsData.LevelBehavior.DoNotBreakInheritance)
                {
                    rbSkipIt.Checked = true;
                }

                levelsDropDown.SelectedValue = data.PermissionLevelName;
            }
        }
        /// <summary>
        /// Defaults are override on, skip inheritance and the first level. The report is hidden
        /// with this page's URL, and UpdatePanel1.Update pushes the reset controls in a partial
        /// postback.
        /// </summary>
        public void ResetControls()
        {
            myMaster.SetStatus("");
            btnCancel.Visible = false;
            btnRun.Visible = true;
            chkOverride.Checked = true;
            rbSkipIt.Checked = true;
            levelsDropDown.SelectedIndex = 0;
            string sURL = CoreCommon.FSLayoutsBelvovan() + "xcDuplicatePermLevels.aspx";
            ToggleReport(sURL, false);
            btnRun.Visible = true;
            myMaster.jobSchedule.ParentActionMode = "Action";
            UpdatePanel1.Update();
        }
        public void SetOverride()
        {

        }
        private void PopCustomLevels(int lcidWeb)
        {
        }
        private bool Validate()
        {
            return true;
        }
        /// <summary>
        /// Replaces the items with the given names and selects the first one.
        /// </summary>
        public void SetPermLevels(List<string> value)
        {
            levelsDropDown.Items.Clear();
            levelsDropDown.DataSource = value;
            levelsDropDown.DataBind();
            levelsDropDown.SelectedIndex = 0;
        }
        /// <summary>
        /// Reading Web can trigger GetSPWeb, so the label shows the title of the single selected
        /// web or site, or of the current web.
        /// </summary>
        public void SetSourceLabel()
        {
            string sTitle = Web.Title;
            lblSource.Text = sTitle;
        }
        #endregion
        /// <summary>
        /// Text on a drop-down list yields the selected value. With rbBreakInheritance checked and
        /// rbSkipIt not checked, InheritBehavior becomes BreakInheritance. With neither checked, it
        /// becomes AddToRootSite.
        /// </summary>
        protected void InitializeDataFromPage(DuplicatePermLevelsData Data)
        {
            Data.Override = chkOverride.Checked;
            Data.PermissionLevelName = levelsDropDown.Text;
            Data.InheritBehavior = rbSkipIt.Checked ? DuplicatePermLevelsData.LevelBehavior.DoNotBreakInheritance : rbBreakInheritance.Checked ? DuplicatePermLevelsData.LevelBehavior.BreakInheritance : DuplicatePermLevelsData.LevelBehavior.AddToRootSite;

        }

        /// <summary>
        /// Passes through to the master's selection list.
        /// </summary>
        public List<PTTreeNode> SelectionList { get { return myMaster.SelectionList; } }


        /// <summary>
        /// Delegates to the master, which owns the report panel.
        /// </summary>
        protected void ToggleReport(string sUrl, bool show)
        {
            myMaster.ToggleReport(sUrl, show);
        }
    }
}
