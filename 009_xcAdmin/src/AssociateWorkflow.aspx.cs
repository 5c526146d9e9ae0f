/*
 * Code-behind for a page that associates a workflow with the selected targets, or removes one from
 * them. The TASK query value picks the task, and AssociateWorkflow is used when it is absent.
 * Page_Init creates an xcAssociateWorkflowController with this page as its IAssociateWorkflowView,
 * and every later handler goes through it. On the first request OnLoadComplete sets up the
 * selection tree, fills the workflow drop-down and shows the filters that fit the selection. When
 * a job is scheduled or run, jobSchedule_getParmsXML copies the inputs into the controller,
 * validates them and stores the serialized parameters and selection on the master's job schedule.
 * jobSchedule_AfterLoad restores them for an existing job opened in Update mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.Core.OuterModel.CommonProcessing;
using cpCommon = Belvovan.Core;
using xcAdmin.Logic;
using galsaRio.Logic;


using cpPresenter;
using cpPresenter.IView;
using cpPresenter.Presenter;

using Telerik.Web.UI;

using xcAdmin;

namespace xcAdmin
{
    /// <summary>
    /// This class implements a page for associating a workflow with, or removing a workflow from, the selected targets.
    /// </summary>
    public class xcAssociateWorkflow : xcPage, IAssociateWorkflowView, xcIView
    {

        /// <summary>
        /// Created in Page_Init and used by every later handler, so it must exist before Page_Load
        /// calls InitView.
        /// </summary>
        cpPresenter.Presenter.xcAssociateWorkflowController controller;

        /// <summary>
        /// Both titles are read from resources when the page object is built; InitControls picks
        /// one by TaskName.
        /// </summary>
        private string sAssociateTitle = xcAdminResources.AssociateWorkflowPageTitle;
        private string sRemoveTitle = xcAdminResources.RemoveWorkflowPageTitle;
        #region Controls

        protected UpdatePanel UpdatePanel1;
        protected xcLabel lblSource;
        protected xcDropDownList workflowDropDown;
        protected xcHyperLink lnkWorkflows;
        protected UpdatePanel UpdatePanelReusable;
        protected PlaceHolder phWorkflowAction;
        protected xcCheckBox chkDeleteTemplate;
        protected UpdatePanel updFilters;
        protected PlaceHolder phMatchBy;
        protected xcLabel lblMatchby;
        protected PlaceHolder phRemoveFilters;
        protected xcRadioButton rbNameAndTemplate;
        protected xcRadioButton rbNameOnly;
        protected xcRadioButton rbTemplateOnly;
        protected PlaceHolder phLimitsTitle;
        protected xcLabel TargetLimits;
        protected PlaceHolder phConentTypeFilter;
        protected xcLabel xcCTypes;
        protected xcTextBox txtCTypes;
        protected PlaceHolder phListFilters;
        protected xcLabel lblListName;
        protected xcTextBox txtListName;
        protected xcLabel lblListType;
        protected xcListBox lstListTypes;

        /// <summary>
        /// Hides the base Master with a typed cast, so the page only works under an xcAdminActions
        /// master page.
        /// </summary>
        public new xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }

        protected xcAdminActions myMaster
        {
            get { return Master; }
        }
        /// <summary>
        /// Run, Cancel and Reset belong to the master; these properties only forward to it, so
        /// handlers attached in Page_Load go onto the master's buttons.
        /// </summary>
        protected xcButton btnCancel
        {
            get { return Master.btnCancel; }
        }
        protected xcButton btnRun
        {
            get { return Master.btnRun; }
        }
        protected xcButton btnReset
        {
            get { return Master.btnReset; }
        }
        protected TreeBuilder TreeBuilder1
        {
            get { return myMaster.TreeBuilderMaster; }
        }
        #endregion

        /// <summary>
        /// Filled by GetSPWeb on first access and kept for the rest of the request; the setter can
        /// replace it.
        /// </summary>
        private IxcCPWeb m_Web;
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
        /// Only "AssociateWorkflow" and "RemoveWorkflow" are compared anywhere. Any other value,
        /// e.g. "X", gets the remove title, help and job code, but is not treated as a removal in
        /// jobSchedule_getParmsXML.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Request.QueryString["TASK"] == null)
                {
                    return "AssociateWorkflow";
                }
                else
                {
                    return Request.QueryString["TASK"].ToString();
                }
            }
        }


        /// <summary>
        /// Resolves the web that holds the source workflows. It starts with the current web and
        /// replaces it only when the first selected node is a WEB or SITE.
        /// </summary>
        protected IxcCPWeb GetSPWeb()
        {
           IxcCPWeb spweb = SPAccessA.GetCurrentWeb();

           List<PTTreeNode> oNodes = MenuCommon.GetSelection(Page as xcPage);
           if(oNodes == null)
           {
               // With no page selection, the cached selection is used only for ADD, POPUP or
               // STANDALONE requests. STANDALONE takes precedence and gives mode "N"; otherwise
               // the mode is "R".
               if(Page.Request.QueryString["ADD"] != null || Page.Request.QueryString["POPUP"] != null || Page.Request.QueryString["STANDALONE"] != null)
               {
                   string pickingMode = "R";
                   if(Page.Request.QueryString["STANDALONE"] != null)
                   {
                       pickingMode = "N";
                   }
                   oNodes = MenuCommon.GetSelectionFromCache(Page as xcPage, pickingMode);
               }
           }

           if(oNodes != null && oNodes.Count > 0)
           {
               PTTreeNode opt = oNodes[0];
               // Only the first node counts; a LIST or LIB node, for example, keeps the current
               // web.
               if(opt.type != "WEB" && opt.type != "SITE")
               {
                   return spweb;
               }

               // A SITE node leaves webGuid as Guid.Empty, so GetWeb receives only the site GUID.
               Guid webGuid = Guid.Empty;
               if(opt.type == "WEB")
               {
                   webGuid = opt.WEBGUID;
               }

               // The lookup runs with elevated privileges, and any failure is handed to
               // CoreCommon.ThrowNotFoundException.
               xcSecurity.RunWithElevatedPrivileges(delegate
                                                        {
                                                            try
                                                            {
                                                                spweb = SPAccessA.GetWeb(
                                                                    opt.SITEGUID, webGuid);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                CoreCommon.ThrowNotFoundException(e);
                                                            }
                                                        });
               return spweb;
           }
           else
           {
               return spweb;
           }
        }


        protected void Page_Init(object sender, EventArgs e)
        {
            this.controller = new xcAssociateWorkflowController(this, Master.ctrlr);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request; the controller is told whether this is a postback.
            this.controller.InitView(Page.IsPostBack);

            // Event wiring does not survive postbacks, so handlers are attached again on each
            // load. Run and Cancel are wired only when the master cannot run asynchronously, while
            // Reset is always wired.
            if (!Master.canRunAsync)
            {
                
                this.btnCancel.Click += new EventHandler(btnCancel_Click);
            }

            this.btnReset.Click += new EventHandler(btnReset_Click);

            if (!Master.canRunAsync)
            {
                this.btnRun.Click += new EventHandler(btnRun_Click);
            }
            // The job schedule calls back into this page to load a saved job and to collect
            // parameters when scheduling.
            Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);

            // A change of selection shows or hides the filter sections again.
            Master.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(Selection_SelectionChanged);


            Master.HelpLink = TaskName == "AssociateWorkflow"? Resources.Help.xcAssociateWorkflow : Resources.Help.xcRemoveWorkflow;
        }

        /// <summary>
        /// Runs after all Load handlers, so the master's selection is already loaded. On the first
        /// request it initializes the page, fills the workflows, shows the filters and then checks
        /// the farm.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            try
            {
                if(!Page.IsPostBack)
                {
                    InitializePage();

                    this.controller.SetSourceWorkflowAssocs();

                    List<PTTreeNode> model = new List<PTTreeNode>(Master.SelectionList);

                    this.controller.ShowFilters(model, TaskName);


                    // Only the first selected node's farm is checked; outside the home farm the
                    // controller marks the source invalid.
                    if(!SPAccessA.IsHomeFarm(myMaster.Selection.SelectionList[0].FARMGUID))
                    {
                        this.controller.SetInvalidSource();
                    }
                     
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gathers the inputs for a scheduled job and reports through e.isGood whether they can be
        /// saved.
        /// </summary>
        protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            List<string> listTypes = lstListTypes.SelectedItems.Cast<RadListBoxItem>().Select(i => i.Value).ToList();
            string lts = null;
            // Builds a list in which each value ends with ";": values "100" and "101" give
            // "100;101;". With no list type selected, lts stays null.
            foreach(var item in listTypes)
            {
                if(string.IsNullOrEmpty(lts))
                {
                    lts = item + ";";
                }
                else
                {
                    lts = lts + item + ";";
                }
            }

            // Deleting the template is only honoured for the remove task; association always
            // passes false.
            bool deleteTemplate = TaskName == "RemoveWorkflow"? chkDeleteTemplate.Checked : false;
            if(this.workflowDropDown.SelectedItem != null)
            {
                // The data must be stored in the controller before Validate, because its IsValid
                // check reads the stored values.
                this.controller.SetData(
                    this.workflowDropDown.SelectedItem.Text
                    , this.workflowDropDown.SelectedItem.Value
                    , lts
                    ,this.txtListName.Text
                    ,this.txtCTypes.Text
                    ,this.rbNameAndTemplate.Checked
                    ,this.rbNameOnly.Checked
                    ,this.rbTemplateOnly.Checked
                    ,TaskName == "RemoveWorkflow"
                    ,deleteTemplate);
            }
            else // No workflow selected
            {
                // With no workflow to choose, an error is shown and the method returns without
                // changing e.isGood or the job schedule.
                MenuCommon.ShowError(this.btnRun
                    , xcAdminResources.NoWorkFlows, UpdatePanel1);        
                return;
            }

            if(!Validate())
            {
                e.isGood = false;
                return;
            }

            // The parameters are only serialized after they have passed validation.
            Master.jobSchedule.parmXML = this.controller.SerializeData();

            //  collect selection
            List<PTTreeNode> sel = myMaster.Selection.SelectionList;
            myMaster.jobSchedule.selectionXML = Logic.xcSchedule.SerializeSelection(sel);

            e.isGood= true;
        }

        /// <summary>
        /// Refills the workflow list and link each time a schedule loads. On the first request in
        /// Update mode it also restores the saved parameters and selection.
        /// </summary>
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            controller.SetSourceWorkflowAssocs();

            this.lnkWorkflows.NavigateUrl = this.controller.GetWorkflowsURL();

            if(!IsPostBack && Master.jobSchedule.FormMaintMode == "Update")
            {
             
                string xml = Master.jobSchedule.parmXML;
                this.controller.DeserializeData(xml);

                Master.Selection.Refresh(Master.jobSchedule.selectionList);
            }
        }

        /// <summary>
        /// The master's generic checks run first, then the page's own Validate. Only when both pass
        /// are run results shown and Run hidden.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            if(!Master.GenericallyValidated)
            {
                return;
            }

            if(!Validate())
            {
                return;
            }

            Master.showRunResults();
            this.btnRun.Visible = false;
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
                ResetControls();
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Asks for cancellation of the master's current TaskID and shows a cancelling status.
            galsaRio.Logic.ProgressMonitor pm = new galsaRio.Logic.ProgressMonitor();
            pm.Cancel(Master.TaskID);
            Master.SetStatus(xcAdminResources.Cancelling);
        }

        #region Picker Events
        protected void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // The selection is copied so the controller works on its own list.
            List<PTTreeNode> model = new List<PTTreeNode>(Master.SelectionList);

            this.controller.ShowFilters(model, TaskName);
        }

        protected void Selection_AfterLoad(object sender, EventArgs e)
        {

        }
        #endregion

        #region Tool box Events
        /// <summary>
        /// A LIB or LIST first node puts quick search and the tree into LIST mode; any other type
        /// uses USERMGMNT. With no selection, both modes are left unchanged.
        /// </summary>
        private void SetTreeBuilderMode()
        {
            List<PTTreeNode> oNodes = MenuCommon.GetSelection(Page as xcPage);
            if(oNodes != null && oNodes.Count > 0)
            {
                PTTreeNode opt = oNodes[0];

                if(opt.type == "LIB" || opt.type == "LIST")
                {
                    Master.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                    Master.Selection.TreeBuilder.trvTB.Mode = "LIST";
                }
                else
                {
                    Master.Selection.TreeBuilder.QuickSearch.SetMode("USERMGMNT");
                    Master.Selection.TreeBuilder.trvTB.Mode = "USERMGMNT";
                }
            }
        }
        #endregion
        /// <summary>
        /// Turn on/off the Report Status panel and attach the report status page
        /// </summary>
        /// <param name="sUrl">the URL of the report status page</param>
        /// <param name="show">whether or not to show the panel</param>
        protected void ToggleReport(string sUrl, bool show)
        {

            Master.ToggleReport(sUrl, show);
        }

        #region Helpers

        /// <summary>
        /// Sets up the panel, the farm-rooted quick search and the title on the first request;
        /// Cancel is hidden on every call.
        /// </summary>
        private void InitializePage()
        {
            if(!IsPostBack)
            {
                myMaster.setPanelImageAndText("itemSelection", 
                    "../Images/info-panel.png", 
                    xcAdminResources.TargetSelection);


                // Quick search is rooted at the farm returned for this page, with the same GUID
                // used as both TopFarm and TopGuid.
                string sFarmGUID = xcAdmin.Logic.Actions.GetFarm(this);
                myMaster.Selection.TreeBuilder.QuickSearch.TopFarm = sFarmGUID;
                myMaster.Selection.TreeBuilder.QuickSearch.TopType = "FARM";
                myMaster.Selection.TreeBuilder.QuickSearch.TopGuid = sFarmGUID;

                // The order matters: search results are hidden, the picker click loads the
                // selection, and the target menu is cleared after that.
                myMaster.Selection.TreeBuilder.QuickSearch.ShowResults(false);
                myMaster.Selection.btnPicker_Click(false, null); //loads selection 
                myMaster.Selection.TreeBuilder.ClearTargetMenu(); // clear

                if(TaskName == "AssociateWorkflow")
                {
                   myMaster.SetTitle(xcAdminResources.AssociateWorkflowPageTitle);
                }
                else
                {
                    myMaster.SetTitle(xcAdminResources.RemoveWorkflowPageTitle);

                }
            }

            btnCancel.Visible = false;
        }

        /// <summary>
        /// The title is set on every request. Scheduling options, the job code, tree mode and list
        /// types are set only on the first request.
        /// </summary>
        public void InitControls()
        {
            MenuCommon.PageLoad(this, false);

            if (TaskName == "AssociateWorkflow")
            {
                Title = sAssociateTitle;
            }
            else
            {
                Title = sRemoveTitle;
            }

            Master.SetTitle(Title);

            if(Page.IsPostBack == false)
            {
                Master.isSchedulingAvailable = true;
                Master.enforcePolicy = true;

                Master.jobSchedule.ParentActionMode = "Action";

                if (TaskName == "AssociateWorkflow")
                {
                    Master.jobSchedule.sJobCode = "AssociateWorkflow";
                }
                else
                {
                    Master.jobSchedule.sJobCode = "RemoveWorkflow";
                }

                SetTreeBuilderMode();

                Master.IsSelectionPanelExpanded = true;
                Master.pnlPicker.Visible = false;
                Master.runTimer = true;

                // The list types come from dropdown codes for the current culture; column 0 is the
                // item text and column 1 its value.
                DataTableReader dtrMap = CPReportsCommon.GetDropdownCodes(culture.ToString(), SessionId, "ListTypesComplete", "ListTypeLables").Tables[0].CreateDataReader();

                while (dtrMap.Read())
                {
                    RadListBoxItem lbi = new RadListBoxItem(dtrMap[0].ToString(), dtrMap[1].ToString());
                    lstListTypes.Items.Add(lbi);
                }

                // This assumes the code table returns at least one row and makes the first type
                // the default.
                this.lstListTypes.Items[0].Selected = true;
            }

            // Generic run and cancel follow the master's async ability, and Reset skips validation
            // so it works on invalid input.
            Master.runGeneric = Master.canRunAsync;
            Master.canCancel = Master.canRunAsync;
            btnCancel.Visible = false;
            this.btnReset.CausesValidation = false;
        }
        #endregion

        /// <summary>
        /// Purpose: Resets all the controls on the page
        /// </summary>
        public void ResetControls()
        {
            // Restores the defaults: no status, the first workflow, the first list type, empty
            // text filters and matching by name and template. It then hides the report panel and
            // shows Run.
            this.Master.SetStatus("");

            this.workflowDropDown.SelectedIndex = 0;

            this.lstListTypes.SelectedIndex = 0;
            
            this.txtListName.Text = "";
            this.txtCTypes.Text = "";

            this.rbNameAndTemplate.Checked = true;

            this.btnCancel.Visible = false;
            this.btnRun.Visible = true;

            // The URL is only passed along with show set to false, which closes the report panel.
            string sUrl = CoreCommon.FSLayoutsBelvovan() + "xcAssociateWorkflow.aspx";
            ToggleReport(sUrl, false);

            this.btnCancel.Visible = false;
            this.btnRun.Visible = true;
            Master.jobSchedule.ParentActionMode = "Action";
        }

        /// <summary>
        /// Marks the selected source as invalid and disables running the action.
        /// </summary>
        public void SetInvalidSource()
        {
            // Collapses the selection panel, adds the invalid-source note to the label and
            // disables Run and Reset.
            myMaster.IsSelectionPanelExpanded = false;
            this.lblSource.Text = this.lblSource.Text + " " + xcAdminResources.InvalidSourceSelection;
            this.btnRun.Enabled = false;
            this.btnReset.Enabled = false;
            // Validate is called so the controller's errors appear as alerts right away.
            Validate();
        }

        /// <summary>
        /// Sets the input controls from the saved data.
        /// </summary>
        /// <param name="data"></param>
        public void SetControls(galsaRio.Logic.AssociateWorkflowData data)
        {
            // Applies saved data only on the first request, so a user's posted choices are not
            // overwritten. It restores the workflow, list type and the two text filters.
            if (Page.IsPostBack == false)
            {
                btnCancel.Visible = false;
                btnRun.Visible = true;

                this.workflowDropDown.SelectedValue = data.WorkflowAssociationName;

                this.lstListTypes.SelectedValue = data.ListType;

                this.txtListName.Text = data.ListNameContains;
                this.txtCTypes.Text = data.ContentType;
            }
        }

        /// <summary>
        /// Decide which UI sections get shown and hidden... <see cref="xcAssociateWorkflowController"/>
        /// </summary>
        /// <param name="showCTOnly"></param>
        /// <param name="showAll"></param>
        /// <param name="showRemoveOnly"></param>
        public void ShowListFilters(bool showCTOnly, bool showAll, bool showRemoveOnly) 
        {

            
            // In remove mode, match-by and remove filters are shown, the content type filter is
            // hidden, list filters follow showAll, and showCTOnly is ignored. In associate mode,
            // showAll shows the title, content type and list filters; showCTOnly shows only the
            // title and content type filter; otherwise nothing is shown.
            if(showRemoveOnly)
            {
                this.phRemoveFilters.Visible = true;
      
                this.phConentTypeFilter.Visible = false;
                // show
                this.UpdatePanelReusable.Visible = true;
                this.phMatchBy.Visible = true;

                if(showAll)
                {
                    this.phListFilters.Visible = true;
                    this.phLimitsTitle.Visible = true;
                }
                else
                {
                    this.phListFilters.Visible = false;
                    this.phLimitsTitle.Visible = false;
                }
            }
            else // associate
            {
                // always hide removefilters section

                this.phMatchBy.Visible = false;
                this.phRemoveFilters.Visible = false;
                this.UpdatePanelReusable.Visible = false;

                if(showAll)
                {
                    this.phLimitsTitle.Visible = true;
                    this.phConentTypeFilter.Visible = true;
                    this.phListFilters.Visible = true;
                }
                else if(showCTOnly)
                {
                    this.phLimitsTitle.Visible = true;
                    this.phConentTypeFilter.Visible = true;
                    this.phListFilters.Visible = false;

                }
                else // show nothing
                {
                    this.phLimitsTitle.Visible = false;
                    this.phConentTypeFilter.Visible = false;
                    this.phListFilters.Visible = false;
                }
            }

            // Both update panels are refreshed so a partial postback, such as a selection change,
            // redraws the changed sections.
            this.updFilters.Update();
            this.UpdatePanelReusable.Update();
        }

        /// <summary>
        /// Validate inputs...  requires data stored first.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // No control is picked for focus, so SetAlertProperties always receives null here.
            WebControl ctrlToFocus = null;
            List<PTTreeNode> selNodes = new List<PTTreeNode>(Master.SelectionList);

            if(!this.controller.IsValid(selNodes, this.txtListName.Text, this.lstListTypes.SelectedValue.ToString()))
            {
                // Errors are added to the page's AlertMsgs. The method fails only if that list is
                // non-empty, so a failed check with no messages still returns true.
                base.AlertMsgs.AddRange(this.controller.GetErrors());
                if(AlertMsgs.Count > 0)
                {
                    SetAlertProperties(this.btnRun, this.Master.updButtons, ctrlToFocus);
                    return false;
                }
            }
            return true;
        }

        public void SetStatus(string message)
        {
            Master.SetStatus(message);
        }

        /// <summary>
        /// Shows the source of the workflow associations in the source label.
        /// </summary>
        public void SetSourceLabel()
        {
            // Uses the same selection rules as GetSPWeb. If there is no selection on an ADD, POPUP
            // or STANDALONE request, the label is left unchanged.
            List<PTTreeNode> oNodes = MenuCommon.GetSelection(Page as xcPage);
            if(oNodes == null)
            {
                if(Page.Request.QueryString["ADD"] != null || Page.Request.QueryString["POPUP"] != null || Page.Request.QueryString["STANDALONE"] != null)
                {
                    return;
                }
            }

            if(oNodes != null && oNodes.Count > 0)
            {
                PTTreeNode opt = oNodes[0];
                string sourceName = string.Empty;
                // For a first node outside the home farm, the label and limits text stay
                // unchanged.
                if(!SPAccessA.IsHomeFarm(oNodes[0].FARMGUID))
                {
                    return;
                }

                if(opt.type == "WEB" || opt.type == "SITE")
                {
                    sourceName = Web.Title;
                }
                else if(opt.type == "LIB" || opt.type == "LIST")
                {
                    sourceName = opt.name;
                    // A trailing bracket suffix is cut off. For "Documents (42)", the length is
                    // 14, ")" is at 13 and "(" at 10, so 14 - 4 = 10 characters are kept, and
                    // trimming gives "Documents".
                    if(sourceName.EndsWith(")"))
                    {
                        int closeIndex = sourceName.LastIndexOf(")");
                        int openIndex = sourceName.LastIndexOf("(");
                        if(openIndex > -1 && closeIndex > -1)
                        {
                            int length = sourceName.Length - (closeIndex - openIndex + 1);
                            sourceName = sourceName.Substring(0, length).Trim();
                        }
                    }
                }

                // The limits text is the same for both tasks; only the source label's format
                // differs.
                this.TargetLimits.Text = xcAdminResources.AssociateWorkflowLimits;
                if(TaskName == "AssociateWorkflow")
                {
                    this.lblSource.Text = string.Format(xcAdminResources.AssociateListWorkflowFrom, sourceName);
                    return;
                }
                this.lblSource.Text = string.Format(xcAdminResources.RemoveListWorkflowFrom, sourceName);
            }
        }

        /// <summary>
        /// Fills the workflow drop down with the workflow associations.
        /// </summary>
        /// <param name="wfaDict"></param>
        public void SetWorkflowsAssocs(Dictionary<Guid, WorkflowAssociationIdentity> wfaDict)
        {
            // Binds only on the first request. Each item's value is the association GUID as a
            // string and its text is the workflow name; items are sorted ascending and the first
            // is selected.
            if(!Page.IsPostBack)
            {
                this.workflowDropDown.Items.Clear();
                this.workflowDropDown.DataTextField = "Name";
                this.workflowDropDown.DataValueField = "ID";
                this.workflowDropDown.DataSource = wfaDict.Select(pair => new { ID = pair.Key.ToString(), Name = pair.Value.WorkflowName });
                this.workflowDropDown.DataBind();
                this.workflowDropDown.Sort = RadComboBoxSort.Ascending;
                this.workflowDropDown.SelectedIndex = 0;
            }
        }

    }
}
