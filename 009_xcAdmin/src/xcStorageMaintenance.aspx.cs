/*
 * Runs a purge of historical data for a chosen farm and month count, either immediately or as the
 * parameters of a scheduled "PurgeData" job. The buttons and schedule control belong to the
 * xcAdminActions master page, and all data work goes through an xcStorageMaintenanceCtrlr
 * presenter created in Page_Init and started from Page_Load. Running and scheduling share one
 * path: ValidateInputs checks the raw controls, a StorageMaintenanceData is built, and
 * ValidateData asks the controller for data errors. Messages from both checks are collected in
 * AlertMsgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Diagnostics;

using Belvovan.CommonCore;
using cpPresenter.IView;
using cpPresenter.Presenter;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.Lib;
using Belvovan.CPCommon;

namespace xcAdmin
{
    public partial class xcStorageMaintenance : Belvovan.Lib.xcPage, IStorageMaintenanceView
    {
        /// <summary>
        /// Casts the base Master to the admin master so its buttons, schedule control and status
        /// helpers can be reached; a master of any other type makes the cast throw.
        /// </summary>
        public xcAdminActions Master
        {
            get { return (xcAdminActions)base.Master; }
        }
        protected xcAdminActions myMaster
        {
            get { return Master; }
        }
        /// <summary>
        /// The Run, Reset and Cancel buttons live on the master page, so these properties forward
        /// to it.
        /// </summary>
        protected xcButton btnCancel { get { return myMaster.btnCancel; } }
        protected xcButton btnRun { get { return myMaster.btnRun; } }
        protected xcButton btnReset { get { return myMaster.btnReset; } }

        private cpPresenter.Presenter.xcStorageMaintenanceCtrlr controller;
        /// <summary>
        /// Creating the controller in Init means it exists before Page_Load calls InitView; it gets
        /// this page as its view and the master's own controller.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            controller = new cpPresenter.Presenter.xcStorageMaintenanceCtrlr(this, myMaster.ctrlr);
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Handlers are attached on every request, postbacks included, because event wiring
            // done in code is not kept between requests.
            btnRun.Click += new EventHandler(btnRun_Click);
            btnReset.Click += new EventHandler(btnReset_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);

            myMaster.jobSchedule.AfterLoad += new ScheduleMaint.AfterLoadDelegate(jobSchedule_AfterLoad);
            myMaster.jobSchedule.getParmsXML += new ScheduleMaint.getParmsDelegate(jobSchedule_getParmsXML);
            // Passes the master's current selection to the schedule control in serialized form on
            // every load.
            myMaster.scheduleControl.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());

            myMaster.HelpLink = Resources.Help.StorageMaintenance;
            MenuCommon.PageLoad(this, false);
            controller.InitView(this.IsPostBack);
        }

        #region Buttons
        void btnReset_Click(object sender, EventArgs e)
        {
            ResetControls();
        }
        void btnCancel_Click(object sender, EventArgs e)
        {
            myMaster.CancelJob();
            myMaster.updButtons.Update();
        }
        /// <summary>
        /// Both validations must pass before Run is hidden and a task ID is requested, so bad input
        /// changes nothing but the alerts. The selected farm value becomes a GUID and month text
        /// such as "6" becomes 6.
        /// </summary>
        protected void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputs())
            {
                return;
            }
            var Data = new galsaRio.Logic.StorageMaintenanceData(new Guid(ddFarms.SelectedItem.Value), Convert.ToInt32(txtMonths.Text));
            if (!ValidateData(Data))
            {
                return;
            }
            btnRun.Visible = false;
            myMaster.updButtons.Update();
            myMaster.GetNewTaskID();
            // On exception, the exception text goes to SetStatus and the form is reset, which
            // makes Run visible again; run results are shown in both cases.
            try
            {
                controller.SetData(Data);
                controller.PurgeData();

            }
            catch (Exception ex)
            {
                myMaster.SetStatus(CoreCommon.GetExceptionString(ex));
                btnReset_Click(null, null);
            }
            myMaster.showRunResults();
        }
        #endregion Buttons

        #region Properties and Mandatory Methods

        /// <summary>
        /// ViewState-backed flag that reads as false until set; it records that a scheduled job's
        /// parameters were loaded into the controls, so AfterLoad does that only once.
        /// </summary>
        public bool ControlsDeserialized
        {
            get
            {
                if (ViewState["ControlsDeserialized"] == null)
                {
                    ViewState["ControlsDeserialized"] = false;
                }
                return ((bool)(ViewState["ControlsDeserialized"]));
            }
            set { ViewState["ControlsDeserialized"] = value; }
        }

        #region IStorageMaintenanceView Members

        public void InitControls(bool isPostBack)
        {
            btnCancel.Visible = false;
            myMaster.showSelection = false;
            myMaster.canCancel = true;
            myMaster.SetTitle(xcAdminResources.PurgeHistoricalData);
            // Scheduling defaults are applied only on first load, so later postbacks do not
            // overwrite them.
            if (!isPostBack)
            {
                myMaster.isSchedulingAvailable = true;
                myMaster.jobSchedule.ParentActionMode = "Action";
                myMaster.jobSchedule.sJobCode = "PurgeData";
            }
        }

        public void SetControls(galsaRio.Logic.StorageMaintenanceData data)
        {
            ddFarms.SelectedValue = data.FarmGuid.ToString();
            txtMonths.Text = data.Months.ToString();
        }

        /// <summary>
        /// Index 0 is the blank entry that SetFarms puts first, so a reset selects no farm, which
        /// ValidateInputs then rejects.
        /// </summary>
        public void ResetControls()
        {
            myMaster.SetStatus("");

            ddFarms.SelectedIndex = 0;
            txtMonths.Text = string.Empty;

            btnRun.Visible = true;
            //Scheduling
            myMaster.jobSchedule.ParentActionMode = "Action";
            myMaster.ToggleReport("", false);
        }


        /// <summary>
        /// Puts an empty key and value first so the dropdown opens on a blank choice; a farm with
        /// an empty key would collide with it and make Add throw. Keys are bound as item values and
        /// dictionary values as display text.
        /// </summary>
        public void SetFarms(Dictionary<string, string> Farms)
        {
            Dictionary<string, string> dFarms = new Dictionary<string, string>();
            dFarms.Add(string.Empty, string.Empty);
            foreach (var sKey in Farms.Keys)
            {
                dFarms.Add(sKey, Farms[sKey]);
            }

            ddFarms.Items.Clear();
            ddFarms.DataSource = dFarms;
            ddFarms.DataValueField = "Key";
            ddFarms.DataTextField = "Value";
            ddFarms.DataBind();
        }

        #endregion


        #region Scheduling

        /// <summary>
        /// Called when the schedule control needs job parameters. For valid input the controller
        /// serializes the data into parmXML and the event is marked good. In every case the
        /// collected alerts are copied into the schedule control's message array, starting at index
        /// 0.
        /// </summary>
        void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            if (ValidateInputs())
            {
                var Data = new galsaRio.Logic.StorageMaintenanceData(new Guid(ddFarms.SelectedItem.Value), Convert.ToInt32(txtMonths.Text));
                if (ValidateData(Data))
                {
                    controller.SetData(Data);
                    myMaster.jobSchedule.parmXML = controller.SerializeData();
                    e.isGood = true;
                }
            }
            else
            {
                e.isGood = false;
            }
            (AlertMsgs).ToArray().CopyTo(myMaster.jobSchedule.sMessage, 0);
        }

        void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Only on the first load of an existing job in "Update" mode, and only once thanks to
            // ControlsDeserialized, is the saved parameter XML handed to the controller to restore
            // the form.
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update" && !ControlsDeserialized)
            {
                var sXML = myMaster.jobSchedule.parmXML;
                controller.DeserializeData(sXML);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "sXML " + sXML, xcPageProto.xcPageSwitch);
                ControlsDeserialized = true;
            }
        }
        #endregion

        #endregion

        #region validations
        /// <summary>
        /// Collects every input error before returning, so one click can report both a missing farm
        /// and a bad month count. Convert.ToInt32 throws on text such as "", "abc" or
        /// "99999999999", and each case is caught as the same error.
        /// </summary>
        public bool ValidateInputs()
        {
            var errors = new List<string>();

            // Validate inputs
            if (ddFarms.SelectedItem.Value == string.Empty)
            {
                errors.Add(GetLocalResourceObject("FarmIsNotSelected").ToString());
            }

            try
            {
                Convert.ToInt32(txtMonths.Text);
            }
            catch (Exception)
            {
                errors.Add(GetLocalResourceObject("NumOfMonthsIsNumber").ToString());
            }
            AlertMsgs.AddRange(errors);
            return errors.Count == 0;
        }

        /// <summary>
        /// Domain checks are left to the controller; the page only forwards its errors to
        /// AlertMsgs.
        /// </summary>
        public bool ValidateData(galsaRio.Logic.StorageMaintenanceData data)
        {
            var errors = controller.DataErrors(data);
            AlertMsgs.AddRange(errors);
            return errors.Count == 0;
        }
        #endregion


    }

}
