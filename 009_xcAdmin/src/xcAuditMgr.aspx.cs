/*
 * Sets auditing on a selected object, either run at once or saved as a "SetAudit" scheduled job.
 * The audit choices live in the SetAudit user control, while the buttons, tree builder and
 * schedule control come from the xcAdminActions master. The first load configures the master.
 * LoadComplete then resets the form and, for a schedule being updated, restores the control once
 * from the saved XML, tracked in view state. SetData gathers the input into a CollectionData that
 * is either passed to ActionManager.ManageAudit or serialized for the schedule. Default audit
 * flags are read with elevated privileges.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.OuterModel.Operations;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using global::Resources;
using Microsoft.SharePoint;
using xcAdmin.Logic;
using galsaRio.Logic;
using cpPresenter;

namespace xcAdmin
{
    public class xcAuditMgr : xcPage
    {
        bool setAuditDefaults;
        protected UpdatePanel UpdatePanel2;
        protected xcLabel lblAuditHeader;
        protected SetAudit SetAudit;
        protected System.Web.UI.Timer Timer1;
        protected xcButton btnCancel { get { return Master.btnCancel; } }
        protected xcButton btnRun { get { return Master.btnRun; } }
        protected xcButton btnReset { get { return Master.btnReset; } }
        protected TreeBuilder TreeBuilder1 { get { return Master.TreeBuilderMaster; } }

        public new xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }

        /// <summary>
        /// Keeps a saved schedule's settings from being restored into the control more than once.
        /// When unset it reads false and stores that default.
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
            set 
            { 
                ViewState["ControlsDeserialized"] = value; 
            }
        }
        
        /// <summary>
        /// Falls back to "DeleteUser" when nothing is stored. On the first request, Page_Load
        /// stores the TASK query value or "SetAudit" instead.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "DeleteUser";
                }
                return (String)Properties["TaskName"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                Master.isSchedulingAvailable = true;
                Master.enforcePolicy = true;
                Master.jobSchedule.ParentActionMode = "Action";
                Master.jobSchedule.sJobCode = "SetAudit";
                if (!Master.isInSaveParametersMode)
                {
                    // Cancel stays visible only while the master is in save-parameters mode.
                    btnCancel.Visible = false;
                }

                Properties["TaskName"] = Request.QueryString["TASK"];
                // An absent or empty TASK parameter falls back to "SetAudit".
                if (Properties["TaskName"] == null || TaskName == "")
                {
                    Properties["TaskName"] = "SetAudit";
                }

                Master.pnlPicker.Visible = false;

                TreeBuilder1.trvTB.Mode = "LIST";
                TreeBuilder1.QuickSearch.SetMode("LIST");
                SetAudit.Mode = SetAudit.SetAuditMode.StandAlone;
                Master.HelpLink = Help.SetAudit;
                ControlsDeserialized = false;

                Master.SetTitle(Title);
                // Added only on the first request, so the reset and the one-time restore run after
                // every control has finished loading.
                LoadComplete += new EventHandler(xcAuditMgr_LoadComplete);
                // Generic run and cancel are enabled only when the master can run asynchronously.
                // Otherwise this page's own run and cancel handlers are attached further down.
                Master.runGeneric = Master.canRunAsync;
                Master.canCancel = Master.canRunAsync;
            }
            else
            {
                // Forces form digest to be updated after initial application pool warmup
                try
                {
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        // The returned digest is not used; only the call matters.
                        string formDigest = SPAccessA.GetFormDigestString();
                    });
                }
                catch
                {
                    // Do nothing if this fails...
                }
            }
            if (!Master.canRunAsync)
                btnCancel.Click += new EventHandler(btnCancel_Click);
            btnReset.Click += new EventHandler(btnReset_Click);
            if (!Master.canRunAsync)
                btnRun.Click += new EventHandler(btnRun_Click);
            // The schedule save callback is attached on every request because the schedule control
            // raises it on a postback.
            Master.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
        }

        private void xcAuditMgr_LoadComplete(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                InitialSettings();
                if (Master.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
                {
                    String parmXML = Master.jobSchedule.parmXML;
                    CollectionData collectionData=null;
                    // Saved parameters containing "CollectionDataMirror" use an older format and
                    // are converted from the schedule data. All other saved parameters are
                    // deserialized directly as CollectionData.
                    if (parmXML.Contains("CollectionDataMirror"))
                    {
                        collectionData=CoreCommon.PreProcessPreviousDataFormat<CollectionDataMirror, CollectionData>(Master.jobSchedule.scheduleData);
                    }
                    else
                        collectionData = CoreCommon.DeserializeXMLToObject<CollectionData>(parmXML);
                    SetAudit.RestorePageControls(collectionData);
                    ControlsDeserialized = true;
                }
                SetAudit.SetMode(SetAudit.SetAuditMode.StandAlone);
            }
        }

        /// <summary>
        /// Schedule save: it validates, builds the CollectionData, records the control's page state
        /// into it, then stores it as XML along with the selection held in the shared Properties
        /// dictionary.
        /// </summary>
        private void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
        {
            if (!ValidateInput()) {
                e.isGood = false;
                return;
            }
            CollectionData data = SetData(true);
            SetAudit.RecordPageControls(ref data);
            String theXML = CoreCommon.SerializeObjectToXML(data, typeof(CollectionData));

            Master.jobSchedule.parmXML = theXML;
            Master.jobSchedule.selectionXML = xcSchedule.SerializeSelection((List<PTTreeNode>)Properties[cpPresenter.Presenter.SelectionCtrlr.NodeSelection]);

            e.isGood = true;
        }


        protected void Timer1_Tick(object sender, EventArgs e)
        {
        }

        
        /// <summary>
        /// Immediate run: it passes the current task id, the user name and the page's root guid and
        /// type to ManageAudit. The status shows either the action summary with the report text or
        /// the exception text, and results are shown in both cases.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInput()) 
                return;

            ActionManager am = new ActionManager();
            CollectionData data = SetData(true);

            if (data == null)
                return;
            try
            {
                am.ManageAudit(Master.TaskID, SPAccessC.GetUserName(), data, Actions.GetGuid(this), Actions.GetRootType(this), false);
                Master.SetStatus(MenuCommon.GetActionStatus(data) + " " + xcAdminResources.REPORTGEN);
            }
            catch (Exception er)
            {
                Master.SetStatus(CoreCommon.GetExceptionString(er));
            }
            Master.showRunResults();
            // Stays hidden until Reset or InitialSettings shows it again.
            btnRun.Visible = false;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Master.SetStatus(xcAdminResources.Cancelling);
        }

        protected void btnReset_Click(object sender, EventArgs e)
        {
            Reset();
        }

        private void Reset()
        {
            InitialSettings();
            Master.SetStatus("");
            // SetDefaultValues runs again after SetAudit.Reset so the defaults are applied on top
            // of the control's own reset.
            SetAudit.Reset();
            SetDefaultValues();
            UpdatePanel2.Update();
        }
 
       
       private void InitialSettings()
       {
           if (!Master.isInSaveParametersMode)
           {
               btnRun.Visible = true;
               btnCancel.Visible = false;
           }

           // Each reset takes a fresh task id from the master, so a later run is tracked
           // separately.
           Master.GetNewTaskID();
           SetDefaultValues();
           Master.ToggleReport("", false);
           UpdatePanel2.Update();
       }

       public CollectionData SetData(bool blnRun)
       {
           CollectionData data = new CollectionData();
           // Both limits start at -1 before the SetAudit control fills its fields. The selection
           // list is taken from the master.
           data.Limit2 = -1;
           data.Limit1 = -1;
           SetAudit.SetData(data);
           data.selection = Master.Selection.SelectionList;
           return data;
       }

       private bool ValidateInput()
       {
           bool IsValid = true;
           WebControl ctl = null;
           // Only the first slot is filled: either the no-task message or the text that
           // SetAudit.ValidateInput writes back through the ref argument.
           String[] errors = new String[10];
           if (SetAudit.NoTask())
           {
               errors[0] = xcAdminResources.NoTask;
               IsValid = false;
           }
           else
           {
               IsValid &= SetAudit.ValidateInput(ref errors[0]);

           }
           if (!IsValid)
           {
               MenuCommon.DisplayMessages(errors, btnRun, Master.updButtons, ctl);
           }

           return IsValid;
       }

       /// <summary>
       /// Returns null when the selection is empty, has more than one node, or CheckForOtherFarm
       /// flags the node. Selecting two sites, for example, gives null, so no defaults are loaded.
       /// </summary>
       protected PTTreeNode GetSelectedSPObject()
       {
           List<PTTreeNode> selection = Master.Selection.SelectionList;
           if ((selection == null) || (selection.Count == 0))
               return null;
           if ((selection.Count > 1) || ((xcAdminActions)Page.Master).CheckForOtherFarm(selection[0]))                       // no multi-selections, no cross-farm selections
               return null;
           return selection[0];
       }
       protected void SetDefaultValues()
       {
           // With no usable single selection, the control keeps its current values.
           xcSecurity.RunWithElevatedPrivileges(() =>
           {
               PTTreeNode selectedObject = GetSelectedSPObject();
               if (selectedObject != null)
               {
                   bool[] nodePermissionFlags = CPAudit.GetDefaultValues(selectedObject);
                   SetAudit.SetDefaults(nodePermissionFlags);
               }
           });
       }
    }
}
