/*
 * Code-behind for a page that maintains compliance profiles: a grid lists profiles, and an edit
 * view holds a profile's name, description, public flag, three weights and two term grids (terms
 * available to add, and terms already in the profile). Page_Init creates the controller with the
 * page as its view, and Page_Load asks the controller to initialize it. The profile grid's
 * commands set the controller's CurrentProfileId and call setupEditScreen, and OK and Cancel
 * return to the grid view. State is shared through controller properties such as CurrentProfileId,
 * CurrentProfileVisibility, CurrentSearchTermId and ProfilesList. A profile whose visibility is
 * ReadOnly cannot be edited, deleted or have its terms changed from this page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.Core.Logic.CommonProcessing;
using cpPresenter.IView;
using cpPresenter.Presenter;
using System.Text;
using Telerik.Web.UI;

namespace xcAdmin
{
    public class cpComplianceProfileMaint : xcPage, IComplianceProfileMgrView
    {
        /// <summary>
        /// Created in Page_Init, before Page_Load and every event handler, all of which work
        /// through it.
        /// </summary>
        private cpComplianceProfileMgrCtrlr ctrlr;

        public static string cacheID;

        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updTemplateMgr;
        protected UpdateProgress UpdateProgress1;
        protected xcMultiView mvComplianceProfiles;
        protected xcView vwProfileGrid;
        protected xcPanel pnlProfiles;
        protected UpdatePanel updgrd;
        protected xcTextBox DeleteProfileConfirmationMessage;
        protected xcTextBox DeleteSearchTermConfirmationMessage;
        protected xcGrid grdProfiles;
        protected xcView vwTemplateEdit;
        protected UpdatePanel updEdit;
        protected xcLabel lblProfileAction;
        protected xcButton btnOK;
        protected xcButton btnCancel;
        protected xcLabel lblProfileTitle;
        protected xcTextBox txtProfileName;
        protected xcLabel lblDescription;
        protected xcTextBox txtDescription;
        protected xcCheckBox chkPublic;
        protected xcLabel lblMildWeight;
        protected xcLabel lblModerateWeight;
        protected xcLabel lblSevereWeight;
        protected xcNumericTextBox txtMildWeight;
        protected xcNumericTextBox txtModerateWeight;
        protected xcNumericTextBox txtSevereWeight;
        protected UpdatePanel pnlSearchTerms;
        protected xcGrid grdSearchTerms;
        protected UpdatePanel updTerms;
        protected xcGrid grdTerms;

        /// <summary>
        /// Gets MasterPageAction
        /// </summary>
        public xcAdminAction Master
        {
            get
            {
                // Direct cast of the master page, so it throws InvalidCastException when the
                // page's master is not an xcAdminAction.
                return (xcAdminAction)this.Page.Master;
            }
        }

        public string useMVC
        {
            get
            {
                // Lower-cases the flag's text form, so a boolean True is emitted as true.
                return galsaRio.Logic.CoreCommon.isMVC.ToString().ToLower();
            }
        }

        /// <summary>
        /// Display Weights as drop down List
        /// </summary>
        private List<ListItem> weights = new List<ListItem>()
                    {
                        new ListItem("1","1"),
                        new ListItem("2","2"),
                        new ListItem("3","3"),
                        new ListItem("4","4"),
                        new ListItem("5","5"),
                        new ListItem("6","6"),
                        new ListItem("7","7"),
                        new ListItem("8","8"),
                        new ListItem("9","9"),
                        new ListItem("10","10")
                    };

        #region Events


        /// <summary>
        ///  Performs Application initialization task
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Application start-up work runs in Init, before the controller exists.
            xcAdmin.Logic.MenuCommon.InitializeApplicationOnBegin();

            // Hands the page to the controller as its IComplianceProfileMgrView, so the controller
            // reads form values through GetControlValues and sets up the page through
            // InitControls.
            this.ctrlr = new cpComplianceProfileMgrCtrlr(this);
        }

        /// <summary>
        /// On Page Load
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Menu page-load work runs only on the first GET, while the controller's
            // InitializeView below runs on every request and is told whether this is a postback.
            if (!this.IsPostBack) xcAdmin.Logic.MenuCommon.PageLoad(this, true);
            this.ctrlr.InitializeView(this.Page.IsPostBack);

            // The progress template is assigned on every request, postbacks included, and wraps
            // the Processing resource text in a small styled div.
            this.UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");

            // Both boxes receive their delete-confirmation wording from resources on every
            // request.
            this.DeleteProfileConfirmationMessage.Text = xcAdminResources.DeleteProfileConfirmationMessage;
            this.DeleteSearchTermConfirmationMessage.Text = xcAdminResources.DeleteSearchTermConfirmationMessage;
            
        }
        #endregion

        #region Methods
        #region Methods / Utilities
        #region Methods / Utilities / UI
        /// <summary>
        /// Initializes controls - Implementation for the Interface 
        /// </summary>
        public void InitControls()
        {
            // The resource title is set on the page and then passed on to the master page,
            // together with this page's help entry.
            this.Title = xcAdminResources.ComplianceProfileManagerResource;
            this.Master.SetTitle(this.Title);
            this.Master.SetHelp(Resources.Help.cpComplianceProfileMaint);
        }


        /// <summary>
        /// Fills the edit view for one profile id. Any id that converts to a number below 1 means
        /// create mode. For example, the "-1" set by grdProfiles_ItemCommand for InitInsert gives
        /// the Create caption, a checked public box and Public visibility.
        /// </summary>
        protected void setupEditScreen(string ProfileId)
        {
            // Fields are reset to blanks and default weights first, so no values from an earlier
            // edit remain in create mode.
            this.txtProfileName.Text = "";
            this.txtDescription.Text = "";
            this.txtMildWeight.Text=Convert.ToString(PIICommon.DefaultMildWeight);
            this.txtModerateWeight.Text = Convert.ToString(PIICommon.DefaultModerateWeight);
            this.txtSevereWeight.Text = Convert.ToString(PIICommon.DefaultSevereWeight);
            string currentProfileVisibility = "";
            int intProfileId = galsaRio.Logic.CoreCommon.xc2Int(ProfileId);
            DataTable dt = new DataTable();
            // The controller's original-profile snapshot starts empty on each call. In update mode
            // it is filled by CacheOriginalProfileData.
            this.ctrlr.OriginalProfilesInfo = new ComplianceProfile();

            
            
            if (intProfileId < 1)
            {
                this.lblProfileAction.Text = xcAdminResources.lblCreateComplianceProfile;
                this.btnOK.Text = xcAdminResources.lblCreateResource;
                this.chkPublic.Checked = true;
                this.chkPublic.Visible = true;
                // Visibility is stored as the enum's integer in text form, which is how the later
                // checks in this file compare it.
                this.ctrlr.CurrentProfileVisibility= Convert.ToString((int)PIIItemVisibility.Public);
            }
            else
            {
                this.lblProfileAction.Text = xcAdminResources.lblTemplateActionUpdate;
                this.btnOK.Text = xcAdminResources.btnUpdateResource;

                // The profile's original data is cached before the form is filled. Cancel later
                // calls ResetProfileListData with the same CurrentProfileId.
                this.ctrlr.CacheOriginalProfileData(ProfileId);
                // Takes the first row of the result, so the id must match a stored profile or
                // Rows[0] throws.
                DataRow dr = this.ctrlr.GetProfile(ProfileId).Rows[0];
                this.txtProfileName.Text = dr["ProfileName"].ToString();
                this.txtDescription.Text = dr["ProfileDescription"].ToString();
                currentProfileVisibility = dr["ProfileVisibility"].ToString();

                // A null or empty threshold falls back to its default. A DBNull value gives ""
                // from ToString and so shows PIICommon.DefaultMildWeight; the same applies to the
                // two lines below.
                this.txtMildWeight.Text = (string.IsNullOrEmpty(dr["MildThreshold"].ToString()) ? Convert.ToString(PIICommon.DefaultMildWeight) : dr["MildThreshold"].ToString());
                this.txtModerateWeight.Text = (string.IsNullOrEmpty(dr["ModerateThreshold"].ToString()) ? Convert.ToString(PIICommon.DefaultModerateWeight) : dr["ModerateThreshold"].ToString());
                this.txtSevereWeight.Text = (string.IsNullOrEmpty(dr["SevereThreshold"].ToString()) ? Convert.ToString(PIICommon.DefaultSevereWeight) : dr["SevereThreshold"].ToString());

                this.ctrlr.CurrentProfileVisibility = currentProfileVisibility;
                // The public box is checked only when the stored visibility text equals Public's
                // integer text; any other value leaves it unchecked.
                if (currentProfileVisibility == Convert.ToString((int)PIIItemVisibility.Public))
                {
                    this.chkPublic.Checked = true;
                }
                else
                {
                    this.chkPublic.Checked = false;
                }

                // ReadOnly profiles hide the public box, so their visibility cannot be changed
                // from the form.
                if (currentProfileVisibility == Convert.ToString((int)PIIItemVisibility.ReadOnly))
                {
                    this.chkPublic.Visible = false;
                }
                else
                {
                    this.chkPublic.Visible = true;
                }
            }

            // Prepares the controller's working set of this profile's terms before the two term
            // grids rebind.
            this.ctrlr.SetupProfileSearchTermsForEdit(ProfileId);

            // Clearing DataSource and calling Rebind makes each grid raise NeedDataSource, so both
            // reload from the controller for this profile.
            this.grdSearchTerms.DataSource = null;
            this.grdTerms.DataSource = null;
            this.grdSearchTerms.Rebind();
            this.grdTerms.Rebind();
            // Enabled states are applied last, after the fields are filled.
            this.disableEnable_EditScreen(ProfileId);
        }

        protected void disableEnable_EditScreen(string ProfileId)
        {
            // SingleOrDefault returns null when no profile has this id, as with "-1" in create
            // mode, and that leads to the enabled branch. It throws if two profiles share the id.
            ComplianceProfile profile = this.ctrlr.ProfilesList.SingleOrDefault(p => p.ProfileId == ProfileId); 
            // Only ReadOnly profiles lock the text fields and OK. The public box is not touched
            // here because setupEditScreen already hides it for them.
            if(null != profile && profile.Visibility == Convert.ToString((int)PIIItemVisibility.ReadOnly))
            {
                this.txtProfileName.Enabled = false;
                this.txtDescription.Enabled = false;
                this.txtMildWeight.Enabled = false;
                this.txtModerateWeight.Enabled = false;
                this.txtSevereWeight.Enabled = false;                
                this.btnOK.Enabled = false;
            }
            else
            {
                this.txtProfileName.Enabled = true;
                this.txtDescription.Enabled = true;
                this.txtMildWeight.Enabled = true;
                this.txtModerateWeight.Enabled = true;
                this.txtSevereWeight.Enabled = true;
                
                this.btnOK.Enabled = true;
            }
        }

        #endregion
        #region Methods / Utilities / Validations
        /// <summary>
        /// Get all errors in pages
        /// </summary>
        /// <returns>Returns error messages</returns>
        public Dictionary<string, string> GetPageErrorMessages()
        {
            // The page reports no errors of its own. Validation messages come from the
            // controller's GetErrorMessages instead.
            return new Dictionary<string, string>();
        }
        #endregion
        #region Methods / Utilities / Data
        /// <summary>
        /// Get Control values, given the control ID
        /// </summary>
        /// <param name="controlname">Control ID</param>
        /// <returns>Control Value</returns>
        public object GetControlValues(string controlname)
        {
            object values = "";
            // Keys are the names the controller asks for, and "txtTempName" returns the
            // profile-name box. chkPublic yields a bool, the others yield trimmed text, and an
            // unknown key yields an empty string.
            switch (controlname)
            {
                case "txtTempName":
                    values = this.txtProfileName.Text.Trim();
                    break;
                case "txtDescription":
                    values = this.txtDescription.Text.Trim();
                    break;
                case "chkPublic":
                    values = this.chkPublic.Checked;
                    break;
                case "txtMildWeight":
                    values = this.txtMildWeight.Text.Trim();
                    break;
                case "txtModerateWeight":
                    values = this.txtModerateWeight.Text.Trim();
                    break;
                case "txtSevereWeight":
                    values = this.txtSevereWeight.Text.Trim();
                    break;
            }
            return values;
        }
        #endregion
        #endregion
        #region Methods / Event Handlers
        #region Methods / Event Handlers / Edit Window
        #region Methods / Event Handlers / Edit Window / Details
        /// <summary>
        /// OK event handler for template Edit
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Arguments</param>
        protected void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // A session counts as expired only when Properties holds SessionExpired with the
                // text "True". The error then shows on the profile panel and the save is skipped.
                if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
                {
                    xcAdmin.Logic.MenuCommon.ShowError(this.pnlProfiles, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                    return;
                }
                // When UpdateProfile succeeds for the current id, the page switches back to the
                // grid, rebinds it and refreshes the outer panel. On failure the edit view stays
                // open.
                if (this.ctrlr.UpdateProfile(this.ctrlr.CurrentProfileId))
                {
                    this.mvComplianceProfiles.SetActiveView(this.vwProfileGrid);
                    this.grdProfiles.Rebind();
                    this.updTemplateMgr.Update();                    
                }
                else
                {
                    string message = this.ctrlr.GetErrorMessages();
                    // Controller errors appear as an info message beside OK, inside the edit
                    // panel.
                    xcAdmin.Logic.MenuCommon.ShowMessage(this.btnOK, "", message, this.updEdit, xcAdmin.Logic.MsgImageType.Info);
                }
            }
            catch (Exception ex)
            {
                // Any exception while saving is shown as an error message containing the exception
                // text, and the edit view stays open.
                xcAdmin.Logic.MenuCommon.ShowMessage(this.btnOK, "", "Unable to update Menu. Reason: " + ex.Message, updEdit, xcAdmin.Logic.MsgImageType.Error);
            }
        }


        protected void btnCancel_Click(object sender, EventArgs e)
        {
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(this.pnlProfiles, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                return;
            }
            // Revert changes to the profile if Cancel button is clicked
            this.ctrlr.ResetProfileListData(this.ctrlr.CurrentProfileId);           
            // Returns to the grid and rebinds it, so the reverted profile data is what gets
            // displayed.
            this.mvComplianceProfiles.SetActiveView(this.vwProfileGrid);
            this.grdProfiles.Rebind();
            this.updTemplateMgr.Update();
        }

        #endregion
        #region Methods / Event Handlers / Edit Window / Template Terms
        #region Methods / Event Handlers / Edit Window / Template Terms / Search Term Grid
        /// <summary>
        /// Template Ajax request
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event Arguments</param>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument is comma-separated and only its first token is matched. For example,
            // "RefreshAvailableSearchTerms,x" rebinds the available-terms grid, while any other
            // token does nothing.
            if (e.Argument != null)
            {
                string var = e.Argument.Split(',')[0].Trim();
                switch (var)
                {
                    case "RefreshAvailableSearchTerms":
                        this.RebindSearchtermGrid();
                        break;
                };
            }
        }

        protected void RebindSearchtermGrid()
        {
            // Takes the controller's updated list of available terms, then refreshes the outer
            // panel so the rebinding reaches the browser during the partial postback.
            this.grdSearchTerms.DataSource = this.ctrlr.GetUpdatedSearchTermList();
            this.grdSearchTerms.Rebind();
            this.updTemplateMgr.Update();
        }
        #endregion
        #endregion
        #endregion
        #region Methods / Event Handlers / Grid
        #region Methods / Event Handlers / Grid / Guide Grid
        /// <summary>
        /// Item Created in grid
        /// </summary>
        /// <param name="sender">Grid Object</param>
        /// <param name="e">Event Arguments</param>
        protected void grdProfiles_ItemCreated(object sender, GridItemEventArgs e)
        {
        }

        /// <summary>
        /// Need data source of grid event handler
        /// </summary>
        /// <param name="source">Grid Object</param>
        /// <param name="e">Event Arguments</param>
        protected void grdProfiles_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // The profile grid always binds to the controller's ProfilesDataTable. This handler
            // runs whenever the grid is rebound, paged or sorted.
            this.grdProfiles.DataSource = this.ctrlr.ProfilesDataTable;
        }

        protected void grdProfiles_SortCommand(object source, GridSortCommandEventArgs e)
        {
            // The grid sorts its own data. Here only the outer update panel is refreshed so the
            // new order is sent back.
            this.updTemplateMgr.Update();

        }

        /// <summary>
        /// Item Commands in grid
        /// </summary>
        /// <param name="source">Grid Object</param>
        /// <param name="e">Event Arguments</param>
        protected void grdProfiles_ItemCommand(object source, GridCommandEventArgs e)
        {
          
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(this.pnlProfiles, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                e.Canceled = true;
                return;
            }
            // Resetting to "-1" before the switch means InitInsert reaches setupEditScreen with an
            // id below 1, which puts it in create mode.
            this.ctrlr.CurrentProfileId = "-1";

            switch (e.CommandName)
            {
                case "InitInsert":
                case "EditSelected":
                    // Cancelling stops the grid's own insert or edit form. The page's separate
                    // edit view is shown instead.
                    e.Canceled = true;
                    if (e.CommandName == "EditSelected")
                    {
                        // Only the first selected row is edited when several are selected, and at
                        // least one row must be selected or the index throws.
                        GridDataItem dataItem = (GridDataItem)this.grdProfiles.SelectedItems[0];
                        this.ctrlr.CurrentProfileId = dataItem["ProfileID"].Text;
                    }

                    this.setupEditScreen(this.ctrlr.CurrentProfileId);
                    this.mvComplianceProfiles.SetActiveView(this.vwTemplateEdit);
                    this.updTemplateMgr.Update();
                    break;

                case "DeleteSelectedProfile":

                    // Errors are cleared so that only problems from this delete are reported.
                    this.ctrlr.ErrorsFound = new List<string>();
                    // The message starts with the not-deleted text, and the title of each ReadOnly
                    // profile is appended on a new line. For example, read-only profiles A and B
                    // give the text followed by "\nA\nB", added as one error.
                    StringBuilder errorDetails = new StringBuilder(xcAdminResources.ProfileNotDeletedMsg);
                    Boolean isDeleteFailure = false;
                    
                    if (this.grdProfiles.SelectedItems.Count > 0)
                    {
                        List<string> Ids = ((from row in this.grdProfiles.SelectedItems.Cast<GridDataItem>()
                                             select row["ProfileID"].Text)).ToList<string>();

                        foreach (string id in Ids)
                        {
                            ComplianceProfile deleteProfile = this.ctrlr.ProfilesList.SingleOrDefault(
                                p => p.ProfileId == id);

                            // Ids that are not in ProfilesList are skipped without any message.
                            if (null != deleteProfile)
                            {
                                // Only profiles that are not ReadOnly are passed to DeleteProfile.
                                if (deleteProfile.Visibility != Convert.ToString((int)PIIItemVisibility.ReadOnly))
                                {
                                    this.ctrlr.DeleteProfile(id);
                                }
                                else
                                {
                                    errorDetails.Append("\n" + deleteProfile.Title);
                                    isDeleteFailure = true;
                                }
                            }
                        }
                        if (isDeleteFailure){
                            this.ctrlr.ErrorsFound.Add(errorDetails.ToString());
                        }
                        // Each entry in ErrorsFound is passed to AlertMsgs.
                        foreach (string errorMessage in this.ctrlr.ErrorsFound)
                        {
                            this.AlertMsgs.Add(errorMessage);
                        }
                        // The grid rebinds only when rows were selected; with no selection the
                        // command does nothing.
                        this.grdProfiles.Rebind();
                        this.updTemplateMgr.Update();
                    }
                    break;
            }
        }

        #endregion

        protected void grdSearchTerms_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Available terms are requested for the current profile id, which is "-1" for a new
            // profile.
            this.grdSearchTerms.DataSource = this.ctrlr.GetAvailableSearchTerms(this.ctrlr.CurrentProfileId);
        }


        protected void grdSearchTerms_SortCommand(object source, GridSortCommandEventArgs e)
        {
            this.updTemplateMgr.Update();
        }

        protected void grdSearchTerms_ItemCommand(object source, GridCommandEventArgs e)
        {
            
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(this.pnlSearchTerms, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                e.Canceled = true;
                return;
            }
            switch (e.CommandName)
            {
                case "InitInsert":
                    

                    // In this grid, InitInsert means "add the selected terms to the profile", so
                    // the grid's insert form is cancelled and nothing happens without a selection.
                    e.Canceled = true;
                    if (this.grdSearchTerms.SelectedItems.Count > 0)
                    {
                        List <string> Ids = ((from row in this.grdSearchTerms.SelectedItems.Cast<GridDataItem>()
                                                        select (row["SubQuestionId"].Text))).ToList<string>();

                        this.ctrlr.AddSearchTermsToProfile(this.ctrlr.CurrentProfileId, Ids);                        
                        // Both grids rebind, because added terms leave the available list and join
                        // the profile's list.
                        this.grdSearchTerms.Rebind();
                        this.grdTerms.Rebind();
                        this.updTemplateMgr.Update();
                    }
                    break;
            }
        }

        protected void grdTerms_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Lists the terms that the controller holds for the current profile.
            DataTable dt = this.ctrlr.GetProfileTerms(this.ctrlr.CurrentProfileId);
            this.grdTerms.DataSource = dt;
        }


        protected void grdTerms_SortCommand(object source, GridSortCommandEventArgs e)
        {
            this.updTemplateMgr.Update();
        }

        protected void grdTerms_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            // The panel is refreshed before the check, so a page size below 1 is cancelled but the
            // panel still updates.
            this.updTerms.Update();

            if (e.NewPageSize < 1)
                e.Canceled = true;
        }

        // page changed
        protected void grdTerms_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            // A page change refreshes updgrd.
            this.updgrd.Update();
        }

        protected void grdTerms_ItemCommand(object source, GridCommandEventArgs e)
        {
            
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                xcAdmin.Logic.MenuCommon.ShowError(this.pnlSearchTerms, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                e.Canceled = true;
                return;
            }

            switch (e.CommandName)
            {
                case "EditSelected":
                    // The edit form's caption is built from the row's Title field using the
                    // resource format string.
                    e.Item.OwnerTableView.EditFormSettings.CaptionDataField = "Title";
                    e.Item.OwnerTableView.EditFormSettings.CaptionFormatString = xcAdminResources.EditSearchTermWeightTitle;
                    // The first selected row's SubQuestionId is kept for grdTerms_UpdateCommand.
                    // The command is not cancelled, so the grid goes on into its edit form.
                    GridDataItem dataItem = (GridDataItem)this.grdTerms.SelectedItems[0];
                    this.ctrlr.CurrentSearchTermId = dataItem["SubQuestionId"].Text;

                    break;

                case "DeleteSelectedProfileTerm":
                    if (this.grdTerms.SelectedItems.Count > 0)
                    {
                        // Ids are converted to int here, unlike the string ids used when adding,
                        // so each SubQuestionId cell must hold integer text or Convert.ToInt32
                        // throws.
                        List<int> Ids = ((from row in this.grdTerms.SelectedItems.Cast<GridDataItem>()
                                          select Convert.ToInt32(row["SubQuestionId"].Text))).ToList<int>();
                        this.ctrlr.RemoveProfileSearchTermsForEdit(Ids);
                        this.grdTerms.Rebind();
                        // The available-terms grid also rebinds, because removed terms become
                        // available again.
                        this.grdSearchTerms.Rebind();
                        this.updTemplateMgr.Update();
                    }
                    break;
            }
        }

        protected void grdTerms_CancelCommand(object source, GridCommandEventArgs e)
        {
            // Rebinding throws away the open edit form and shows the stored weights.
            this.grdTerms.Rebind();
            this.updTemplateMgr.Update();
        }

        protected void grdTerms_UpdateCommand(object source, GridCommandEventArgs e)
        {
            // The new weight is the value selected in the edit form's drop-down, which
            // grdTerms_ItemDataBound filled.
            String weight = (((e.Item as GridEditableItem).FindControl("drpTermWeight") as xcDropDownList).SelectedValue);
            this.ctrlr.ModifyProfileSearchTerm(this.ctrlr.CurrentProfileId, this.ctrlr.CurrentSearchTermId, weight); 
            // The stored term id goes back to "-1" once the weight has been passed to the
            // controller.
            this.ctrlr.CurrentSearchTermId = "-1";
            this.grdTerms.Rebind();
            this.updTemplateMgr.Update();
        }

        protected void grdTerms_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // In edit mode the drop-down gets the weights 1 through 10 and is preset to the row's
            // current Weight. For example, a Weight of "7" selects 7, and a weight outside 1 to 10
            // makes setting SelectedValue throw.
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem editItem = (e.Item as GridEditableItem);
                xcDropDownList drp = (e.Item.FindControl("drpTermWeight") as xcDropDownList);

                drp.DataSource = weights;
                drp.DataBind();
                drp.SelectedValue = editItem["Weight"].Text;
            }

            // For a ReadOnly profile, each bound row is disabled and made unselectable, so the
            // edit and delete commands have no rows to act on.
            if (this.ctrlr.CurrentProfileVisibility == Convert.ToString((int)PIIItemVisibility.ReadOnly))
            {
                e.Item.Enabled = false;
                e.Item.SelectableMode = GridItemSelectableMode.None;

            }
            else
            {
                e.Item.Enabled = true;
                e.Item.SelectableMode = GridItemSelectableMode.ServerAndClientSide;
            }
        }

        protected void grdSearchTerms_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Applies the same ReadOnly rule as grdTerms_ItemDataBound, so no available terms can
            // be selected for adding to a ReadOnly profile.
            if (this.ctrlr.CurrentProfileVisibility == Convert.ToString((int)PIIItemVisibility.ReadOnly))
            {
                e.Item.Enabled = false;
                e.Item.SelectableMode = GridItemSelectableMode.None;

            }
            else
            {
                e.Item.Enabled = true;
                e.Item.SelectableMode = GridItemSelectableMode.ServerAndClientSide;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
