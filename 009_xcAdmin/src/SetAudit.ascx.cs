using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Telerik.Web.UI;
using Belvovan.OuterModel.Operations;
using galsaRio.Logic;
namespace xcAdmin
{
    /// <summary>
    /// This is a user control responsible for displaying the SetAudit
    /// UI. The mode in which it is hosted can add/remove certain behaviors.
    /// enum SetAuditMode - this shows control modes which are currently supported
    /// 1. When hosted in site collection properties it removes the '*' marker from the audit checkbox labels.
    /// 2. When hosted in stand alone view, it does not show the 'No Task' radio and
    /// shows a different label for the 'Break Inheritance' option.
    /// </summary>
    public partial class SetAudit : UserControl
    {
        /// <summary>
        /// The modes in which this control can be hosted.
        /// </summary>
        public enum SetAuditMode
        {
            SiteCollectionProperties = 1,
            StandAlone = 2
        }
        #region "Page members"
        /// <summary>
        /// This is to host an array of chekcboxes
        /// that need to be 'handled' based on the different
        /// behaviors exposed by this control.
        /// </summary>
        private xcCheckBox[] AuditBoxes;
        #endregion
        #region "Values and Modes"

        [Browsable(false)]
        public SetAuditMode Mode
        {
            get
            {
                // Defaults to StandAlone when no mode was stored, and stores that default so later
                // reads return the same value.
                if (ViewState["Mode"] == null)
                    ViewState["Mode"] = SetAuditMode.StandAlone;

                return (SetAuditMode)ViewState["Mode"];
            }
            set
            {
                ViewState["Mode"] = value;
            }
        }

        #endregion

        #region "Page Events"

        #region Page Load

        protected void Page_Load(object sender, EventArgs e)
        {
            // The order of this array is the index order of the bool arrays passed to SetDefaults
            // and built in SetData, so reordering it changes which audit flag each position means.
            // It is rebuilt on every request because fields do not survive a postback.
            AuditBoxes = new xcCheckBox[] {this.chckCheckInOut,this.chckCopyMove,this.chckDeleteRestore,
                            this.chckEditI,this.chckEditS,this.chckEditU,this.chckSearch,this.chckView,this.chckWF,
                            this.chckDeleteChild};
            CPAudit.Initialize();
            if (!Page.IsPostBack)
            {
                // On the first load auditing starts off: the add/replace options are hidden and
                // the checkboxes disabled until enable is chosen.
                pnlEnableOption.Visible = false;
                LibCommon.ToggleEnable(AuditBoxes, false);
                this.chckCheckInOut.Text = xcAdminResources.chckCheckInOutText;
                this.chckCopyMove.Text = xcAdminResources.chckCopyMoveText;
                this.chckDeleteChild.Text = xcAdminResources.chckDeleteChildText;
                this.chckDeleteRestore.Text = xcAdminResources.chckDeleteRestoreText;
                this.chckEditI.Text = xcAdminResources.chckEditIText;
                this.chckEditS.Text = xcAdminResources.chckEditSText;
                this.chckEditU.Text = xcAdminResources.chckEditUText;
                this.chckSearch.Text = xcAdminResources.chckSearchText;
                this.chckView.Text = xcAdminResources.chckViewText;
                this.chckWF.Text = xcAdminResources.chckWFText;
                this.lblItems.Text = xcAdminResources.lblItemsText;
                this.lblSites.Text = xcAdminResources.lblSitesText;
                this.lblWorkflow.Text = xcAdminResources.lblWorkflowText;
                this.rbAdd.Text = xcAdminResources.rbAddText;
                this.rbDisableAudit.Text = xcAdminResources.rbDisableAuditText;
                this.rbEnableAudit.Text = xcAdminResources.rbEnableAuditText;
                this.rbNoAuditSet.Text = xcAdminResources.rbNoAuditSetText;
                this.rbReset.Text = xcAdminResources.rbResetText;
                this.lblSiteCollectionsOnly.Text = GetLocalResourceObject("lblSiteCollectionsOnlyResource1.Text").ToString();
                this.lblSiteCollectionsOnly.ToolTip = GetLocalResourceObject("lblSiteCollectionsOnlyResource1.ToolTip").ToString();
                this.lblAllSharepointObjects.Text = GetLocalResourceObject("lblAllSharepointObjectsResource1.Text").ToString();
                this.lblAllSharepointObjects.ToolTip = GetLocalResourceObject("lblAllSharepointObjectsResource1.ToolTip").ToString();
            }
            // Done on every request, after AuditBoxes is rebuilt, so the select/deselect control
            // always works on the current checkbox instances.
            checkAudit1.AddAssociatedCheckBoxes(AuditBoxes);
            checkAudit1.updPanel = updAudit;
        }
        #endregion
      
        #endregion
        #region "AuditMode Handlers"
        protected void rbDisableAudit_CheckedChanged(object sender,EventArgs e)
        {
            // Disabling clears every audit checkbox before locking them, so no stale selection is
            // carried into SetData.
            CheckAuditCheckboxes(false);
            SetAuditView(false);
        }
        protected void rbEnableAudit_CheckedChanged(object sender,EventArgs e)
        {
            SetAuditView(true);
        }
        /// <summary>
        /// Method to set the UI State of Audit Control
        /// </summary>
        public void SetAuditView(bool Enable)
        {
            LibCommon.ToggleEnable(AuditBoxes, Enable);
            pnlEnableOption.Visible = Enable;
            // Both update panels are refreshed so the enabled state and the option panel change
            // together on a partial postback.
            updAuditOptions.Update();
            updAudit.Update();
        }
        /// <summary>
        /// Records the UI state into the collection data
        /// </summary>
        public void RecordPageControls(ref CollectionData ctrlstate)
        {
            ctrlstate.rbDisableAuditChecked = this.rbDisableAudit.Checked;
            ctrlstate.rbEnableAuditChecked = this.rbEnableAudit.Checked;
            ctrlstate.rbNoAuditSetChecked = this.rbNoAuditSet.Checked;

        }
        public void RestorePageControls(CollectionData data)
        {
            this.rbNoAuditSet.Checked = data.rbNoAuditSetChecked ;
            this.rbDisableAudit.Checked = data.rbDisableAuditChecked;
            this.rbEnableAudit.Checked = data.rbEnableAuditChecked ;
            // Checkbox values are restored before SetAuditView so the boxes carry the saved
            // choices whether or not they end up enabled.
            SetDefaults(CPAudit.GetDefaultValues(data));
            SetAuditView(this.rbEnableAudit.Checked );
            // The add/replace choice is restored only when auditing is enabled, since its panel is
            // hidden otherwise.
            if(this.rbEnableAudit.Checked)
            {
                this.rbAdd .Checked  = data.addAudit ;
                // rbAdd and rbReset are kept opposite so exactly one of them is checked.
                this.rbReset.Checked = !this.rbAdd.Checked ;
            }
        }
        #endregion
        #region "UI Support Methods"
        /// <summary>
        /// Checks or unchecks all audit checkboxes.
        /// </summary>
        public void CheckAuditCheckboxes(bool Check)
        {
            LibCommon.CheckCheckboxes(Check, AuditBoxes);
        }
        /// <summary>
        /// The SetData method is called by the containing page
        /// to fill the data structure that reflects the
        /// Audit page state at that point in time.
        /// </summary>
        public void SetData(CollectionData data)
        {
            bool[] SelectedItems = new bool[AuditBoxes.Length];
            if (this.rbDisableAudit.Checked)
            {
                // When disabling, every flag is passed as false because the array is freshly
                // allocated and never filled.
                CPAudit.SetAuditFlags(data, SelectedItems, true);

            }
            else if (this.rbEnableAudit.Checked)
            {
                for (int i = 0; i < AuditBoxes.Length; i++)
                {
                    // Position i of SelectedItems matches position i of AuditBoxes, the same order
                    // SetDefaults reads.
                    SelectedItems[i] = this.AuditBoxes[i].Checked;
                }
                CPAudit.SetAuditFlags(data, SelectedItems, false);
                data.addAudit = this.rbAdd.Checked;
            }
            // Both the disable and enable choices mark the task as setting audit; only the 'No
            // Task' radio leaves setAudit untouched.
            if (!this.rbNoAuditSet.Checked)
            {
                data.setAudit = true;
            }
        }
        /// <summary>
        /// Method that will validate user input and return a meaningful
        /// message within the hosting context that caused this methode to be invoked.
        /// </summary>
        public bool ValidateInput(ref string sErrorMessage)
        {
            bool bCheckAuditBoxes = false;
            foreach (xcCheckBox chkBoxAudit in AuditBoxes)
            {
                // Once one checked box is found, the flag stays true for the rest of the loop.
                if (bCheckAuditBoxes == false)
                    bCheckAuditBoxes = chkBoxAudit.Checked;
            }

            // Enabling audit with no action selected is rejected.
            if (this.rbEnableAudit.Checked && bCheckAuditBoxes == false)
            {
                sErrorMessage = xcAdminResources.SpecifyAudit;
                return false;
            }
            if (this.rbDisableAudit.Checked == false && this.rbEnableAudit.Checked == false)
            {
                // When the 'No Task' radio is hidden (StandAlone mode), picking neither enable nor
                // disable is always an error; when it is shown, the error applies only if it is
                // unchecked too.
                if ((this.rbNoAuditSet.Visible == false) || (this.rbNoAuditSet.Visible == true && this.rbNoAuditSet.Checked == false))
                {
                    sErrorMessage = xcAdminResources.NoTask;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// This is the method that is invoked by the hosting container when the task requires
        /// some default values to be shown.
        /// Some examples are when the page is loaded and UI is shown.
        /// </summary> 
        public void SetDefaults(bool[] CheckedCheckboxes)
        {
            if (CheckedCheckboxes == null)
            {
                CheckAuditCheckboxes(false);
            }
            else
            {
                for (int i = 0; i < CheckedCheckboxes.Length; i++)
                {
                    // Indexes AuditBoxes by the incoming array's length, so an array longer than
                    // the ten boxes throws, and a shorter one leaves the remaining boxes as they
                    // were.
                    this.AuditBoxes[i].Checked = CheckedCheckboxes[i];
                }

            }
        }

        public void Reset()
        {
            // Only in SiteCollectionProperties mode is the 'No Task' radio selected; in StandAlone
            // mode it stays hidden and unchecked.
            if (Mode == SetAuditMode.SiteCollectionProperties)
                this.rbNoAuditSet.Checked = true;
            this.rbDisableAudit.Checked = false;
            this.rbEnableAudit.Checked = false;
            this.rbReset.Checked = true;
            this.rbAdd.Checked = false;
            CheckAuditCheckboxes(false);
            LibCommon.ToggleEnable(AuditBoxes, false);
            pnlEnableOption.Visible = false;
            this.rbReset.Checked = true;
        }

        public bool NoTask()
        {
            return this.rbNoAuditSet.Checked;
        }

        public void SetMode(SetAuditMode mode)
        {
            Mode = mode;
            if (mode == SetAuditMode.StandAlone)
            {
                this.rbNoAuditSet.Visible = false;
                this.rbNoAuditSet.Checked = false;
                this.rbDisableAudit.Text = xcAdminResources.DisableInheritAudit;
            }
            else
            {
                foreach (xcCheckBox xcb in AuditBoxes)
                {

                    // The cast to CheckBox reaches the Text property that carries the '*' marker
                    // removed in this mode.
                    CheckBox ctrl = xcb;
                    ctrl.Text = ctrl.Text.Replace("*", "");
                }
            }
        }
        #endregion

    }
}
