/*
 * Lets an administrator activate or deactivate farm features, either at once or as a scheduled
 * job. Page_Load configures the master page, fills the grid from the farm feature list and wires
 * the run, reset, sort and schedule handlers again on every request. Both the immediate run and
 * the schedule path first call ValidatePrompts, then SetData, which copies the radio buttons,
 * check boxes and selected grid rows into the shared xcFeatureData instance. The immediate run
 * passes that object to Actions.ManageFeatures; the schedule path serializes it to XML, and
 * jobSchedule_AfterLoad turns the saved XML back into control state when an existing job is
 * edited.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.SPAccessCore;
using Belvovan.Core;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint;
using Belvovan.Core.OuterModel.CommonProcessing;
using xcAdmin.Logic;
using galsaRio.Logic;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using xcAdmin;
using Belvovan.CommonCore;
using Belvovan.Lib;

namespace xcAdmin
{
    public class xcFeatureMgr : xcPage
    {
        /// <summary>
        /// Validation messages for MenuCommon.DisplayMessages; nMsg is the next free slot and is
        /// reset to 0 on each Page_Load, and ValidatePrompts fills at most two of the three slots.
        /// </summary>
        string[] sMessage = new string[3];
        protected DateTime lowDate = DateTime.Today.AddYears(-10);

        protected xcFeatureData data = new xcFeatureData();

        /// <summary>
        /// Kept in ViewState so it survives postbacks; the first read stores and returns an empty
        /// string, never null.
        /// </summary>
        public string sXMLSelection
        {
            get
            {
                if (ViewState["sXMLSelection"] == null)
                    ViewState["sXMLSelection"] = "";
                return (string)ViewState["sXMLSelection"];
            }

            set
            {
                ViewState["sXMLSelection"] = value;
            }
        }

        /// <summary>
        /// Kept in Properties; a null value reads back as "CollectionFeatures". For example, a
        /// request without a TASK query value stores null in Page_Load, and the next read returns
        /// "CollectionFeatures".
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "CollectionFeatures";

                return (string)Properties["TaskName"];
            }
            set { Properties["TaskName"] = value; }
        }


        protected UpdatePanel updMain;
        protected int nMsg;
        protected RadWindowManager RadWindowManager1;
        protected RadAjaxManager RadAjaxManager1;
        protected xcRadioButton rbActivate;
        protected xcRadioButton rdDeactivate;
        protected xcCheckBox chckHidden;
        protected xcCheckBox chckForce;
        protected xcGrid grdFeatures;

        protected void Page_Load(object sender, EventArgs e)
        {

            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                Master.TreeBuilderMaster.SetMode("USERMGMNT");


                Master.isSchedulingAvailable = true;
                Master.enforcePolicy = true;
                Master.jobSchedule.ParentActionMode = "Action";

                // Set before the mode switch and ShowGrid below, because both read TaskName to
                // choose between site-level and web-level features.
                TaskName = Request.QueryString["TASK"];
                Master.jobSchedule.sJobCode = TaskName;
                
                ShowGrid(false);

                if (TaskName == "CollectionFeatures")
                    Master.TreeBuilderMaster.SetMode("SITE");
                else
                    Master.TreeBuilderMaster.SetMode("USERMGMNT");

                grdFeatures.AllowSorting = true;
                Master.btnRun.Visible = true;
                Master.btnReset.Visible = true;
                Master.btnCancel.Visible = false;
                Master.HelpLink = Resources.Help.ManageFeatures;
                grdFeatures.MasterTableView.AllowMultiColumnSorting = false;
                Master.runGeneric = Master.canRunAsync;
                Master.canCancel = Master.canRunAsync;
            }
            // The title depends on TaskName, so it is set on every request; the master gets it
            // only on the first one.
            if (TaskName == "CollectionFeatures")
                Title = Belvovan.CommonCore.xcAdminResources.MgSiteFieatures;
            else
                Title = Belvovan.CommonCore.xcAdminResources.MgWebFieatures;

            if (!IsPostBack)
                Master.SetTitle(this.Title);
            
            nMsg = 0;
            // Event handlers added in code are not kept between requests, so these are attached on
            // every load, postbacks included.
            Master.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);

            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            
            // When the master can run the job asynchronously, this page attaches no click handler
            // to the run button.
            if (!Master.canRunAsync)
                Master.btnRun.Click += new EventHandler(btnRun_Click);

            Master.btnReset.Click += new EventHandler(btnReset_Click);
            this.grdFeatures.SortCommand += new GridSortCommandEventHandler(this.grdFeatures_SortCommand);
        }

        /// <summary>
        /// Sorts the table cached by ShowGrid instead of fetching the features again. For example,
        /// a descending sort on DisplayName builds "DisplayName DESC"; with no cached table nothing
        /// is rebound.
        /// </summary>
        private void grdFeatures_SortCommand(object source, GridSortCommandEventArgs e)
        {
            var strSortExpression = e.SortExpression + (e.NewSortOrder == GridSortOrder.Descending ? " DESC" : " ASC");
            DataTable dt = (DataTable)Properties["DataSource"];
            if (dt != null)
            {
                // A sort order of None binds the table unsorted.
                if (e.NewSortOrder == GridSortOrder.None)
                grdFeatures.DataSource = dt;
                else
                {
                DataView dv = new DataView(dt, "", strSortExpression, DataViewRowState.Added);
                grdFeatures.DataSource = dv;
                }
                grdFeatures.DataBind();
                updMain.Update();
            }
        }

        /// <summary>
        /// Returns the page to its first state: no action or option chosen, grid reloaded without
        /// hidden features, run button shown again and the report area hidden.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            rbActivate.Checked = false;
            rdDeactivate.Checked = false;
            chckHidden.Checked = false;
            chckForce.Checked = false;
            ShowGrid(false);
            Master.btnRun.Visible = true;

            Master.ToggleReport("", false);

            Master.updButtons.Update();
        }

        /// <summary>
        /// Runs the feature job at once for the current user. Validation stops it early; otherwise
        /// any exception is shown as the status text, and in both cases the results are shown and
        /// the run button is hidden.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            Actions act = new Actions(Context);
            if (!ValidatePrompts())
                return;
            SetData();

            try
            {
                // A new task ID must exist before ManageFeatures, which receives Master.TaskID.
                Master.GetNewTaskID();

                act.ManageFeatures(Master.TaskID, SPAccessC.GetUserName(), data, Actions.GetGuid(this), Actions.GetRootType(this), false);
                Master.SetStatus(xcAdmin.Logic.MenuCommon.GetActionStatus(act.getDataHolder()) + " " + xcAdminResources.REPORTGEN);
            }
            catch (Exception exp)
            {
                Master.SetStatus(galsaRio.Logic.CoreCommon.GetExceptionString(exp));
            }
            Master.showRunResults();
            Master.btnRun.Visible = false;
            Master.updButtons.Update();

        }


        /// <summary>
        /// Called by the job schedule control when a scheduled job is saved. On failed validation
        /// the messages are copied into the schedule control and isGood is false, so it stores
        /// nothing.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!ValidatePrompts())
            {
                sMessage.CopyTo(Master.jobSchedule.sMessage, 0);
                e.isGood = false;
                return;
            }
            SetData();

            
            // The schedule holds the options as serialized xcFeatureData, and
            // jobSchedule_AfterLoad reads them back in the same form.
            Master.jobSchedule.parmXML = CoreCommon.SerializeObjectToXML(data, typeof(xcFeatureData));
            Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection(Selection1.getSelection(this));
            e.isGood = true;
        }

        /// <summary>
        /// Copies the form into data. Feature IDs and display names come from the grid data keys
        /// and are added to two parallel lists, so Features[i] and FeatureNames[i] describe the
        /// same row.
        /// </summary>
        void SetData()
        {
            data.blnDeactivate = rdDeactivate.Checked;
            data.TaskName = TaskName;
            
            foreach (GridDataItem ite in this.grdFeatures.SelectedItems)
            {
                string id = ite.OwnerTableView.DataKeyValues[ite.ItemIndex]["ID"].ToString();
                data.Features.Add(id);
                string name = ite.OwnerTableView.DataKeyValues[ite.ItemIndex]["DisplayName"].ToString();
                data.FeatureNames.Add(name);
            }

            data.selection = Master.Selection.SelectionList;
            data.blnShowHidden = chckHidden.Checked;
            data.force = chckForce.Checked;

        }
        /// <summary>
        /// On the first request of an edited job, restores the saved options: it deserializes data,
        /// refreshes the site selection, rebinds the grid with hidden features when they were
        /// saved, and selects every grid row whose ID is in data.Features.
        /// </summary>
        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Master.jobSchedule.FormMaintMode == "Update")
                {
                    string sXML = Master.jobSchedule.parmXML;

                    // This replaces the field's object, so later reads of data use the restored
                    // values.
                    data = CoreCommon.DeserializeXMLToObject<xcFeatureData>(sXML);

                    Master.Selection.Refresh(Master.jobSchedule.selectionList);

                    this.chckHidden.Checked = data.blnShowHidden;
                    if (data.blnShowHidden)
                        ShowGrid(true);

                    rbActivate.Checked = !data.blnDeactivate;
                    rdDeactivate.Checked = data.blnDeactivate;
                    chckForce.Checked = data.force;

                    foreach (GridDataItem i in this.grdFeatures.Items)
                    {
                        foreach (string sp in data.Features)
                        {
                            string id = i.OwnerTableView.DataKeyValues[i.ItemIndex]["ID"].ToString();
                            if (id == sp)
                            {
                                i.Selected = true;
                            }
                        }
                    }
                }

            }
        }

        protected void chckHidden_OnChange(object sender, EventArgs e)
        {
            this.ShowGrid(this.chckHidden.Checked);
        }

        /// <summary>
        /// Loads the farm features (site scope when TaskName is "CollectionFeatures") in the
        /// current thread culture, and sets the Hidden column to an icon path from the boolean
        /// HiddenB column.
        /// </summary>
        public void ShowGrid(bool ShowHidden)
        {
            DataTable dt = CPCommonA.GetFarmFeatures(TaskName == "CollectionFeatures", ShowHidden, System.Threading.Thread.CurrentThread.CurrentCulture);
            foreach (DataRow row in dt.Rows)
            {
                if ((bool)row["HiddenB"] == true)
                    row["Hidden"] = "Images/Include-check.png";
                else
                    row["Hidden"] = "Images/include-check-empty.png";
            }


            // Cached so grdFeatures_SortCommand can sort without another fetch.
            Properties["DataSource"] = dt;
            grdFeatures.DataSource = dt;
            grdFeatures.DataBind();
            // On the first request the whole page renders, so the update panel only needs a
            // refresh on postbacks.
            if (IsPostBack)
                updMain.Update();
        }

  
        /// <summary>
        /// Requires an action (activate or deactivate) and at least one selected feature. Each
        /// failure adds a message; when both fail, two messages are shown and wc ends up as the
        /// grid, the last failing control.
        /// </summary>
        protected bool ValidatePrompts()
        {
            bool blnGood = true;
            WebControl wc = null;

            if (!rbActivate.Checked && !rdDeactivate.Checked)
            {
                blnGood = false;
                sMessage[nMsg] = xcAdminResources.NoTask;
                nMsg++;
                wc = rbActivate;
            }


            if (grdFeatures.SelectedItems == null || grdFeatures.SelectedItems.Count == 0)
            {
                blnGood = false;
                sMessage[nMsg] = xcAdminResources.MustSelect;
                nMsg++;
                wc = grdFeatures;
            }

            if (!blnGood)
                MenuCommon.DisplayMessages(sMessage, Master.btnRun, Master.updButtons, wc);

            return blnGood;
        }
        
        #region xcAdmin Overrides
        
        /// <summary>
        /// Gives typed access to the master page; the cast throws if the page is hosted in a master
        /// of another type.
        /// </summary>
        public new xcAdminActions Master
        {
            get
            {
                return (xcAdminActions)base.Master;
            }
        }
        #endregion

    }
}
