/*
 * Manages search terms, each a named regular expression with a description and a visibility,
 * through a Telerik grid view and an edit view in the multiview mvComplianceTerms. The page acts
 * as the IComplianceProfileMgrView for cpComplianceProfileMgrCtrlr. The controller is created in
 * Page_Init, reads form values back through GetControlValues, supplies the grid data, and does the
 * create, update, delete and regex test work. Grid commands either open the edit view for a new or
 * selected term, or delete the selected terms while skipping built-in ones and ones attached to
 * profiles. Built-in terms are shown read-only, and most handlers stop early with a timeout error
 * when Properties marks the session as expired.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using cpPresenter.Presenter;
using Belvovan.Lib;
using cpPresenter.IView;
using xcAdmin.Logic;
using galsaRio.Logic;
using System.Collections.Generic;
using Telerik.Web.UI;

namespace xcAdmin
{
    public partial class cpSearchTermsMaint : xcPage, IComplianceProfileMgrView
    {


        /// <summary>
        /// Created in Page_Init on every request, so it exists before Page_Load and every event
        /// handler; it also carries the current term id, regex id and visibility between the grid
        /// command and the edit screen.
        /// </summary>
        private cpComplianceProfileMgrCtrlr ctrlr;
        public static string cacheID;

        #region Properties
        public xcAdminAction Master
        {
            get
            {
                return (xcAdminAction)Page.Master;
            }
        }

        /// <summary>
        /// The lower-case text of CoreCommon.isMVC, so it always reads "true" or "false".
        /// </summary>
        public string useMVC { get { return CoreCommon.isMVC.ToString().ToLower(); } }
        #endregion

        #region Events
        /// <summary>
        /// Runs before Page_Load, so ctrlr is ready when InitializeView and the handlers use it.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            MenuCommon.InitializeApplicationOnBegin();
            ctrlr = new cpComplianceProfileMgrCtrlr(this);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                MenuCommon.PageLoad(this, true);
            }

            // InitializeView runs on every request and receives the postback flag; the progress
            // template is rebuilt each time because templates are not kept in view state.
            ctrlr.InitializeView(Page.IsPostBack);
            this.UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=" + '"' + "lblProgress" + '"'
                + "  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");


        }

        // sub routine to initialize and display the initial state of the controls on the client before any post
        // back has happened.
        public void InitControls()
        {
            Title = xcAdminResources.ComplianceTermsManagerResource;
            Master.SetTitle(Title);
            Master.SetHelp(Resources.Help.cpSearchTermsMaint);

        }

        /// <summary>
        /// Clears the edit fields, then either fills them from an existing term or sets defaults
        /// for a new one. Any id that xc2Int turns into a value below 1, such as "-1", means
        /// create. A new term starts with the public box checked and Global visibility.
        /// </summary>
        protected void setupEditScreen(string TermId)
        {

            txtTermName.Text = "";
            txtDescription.Text = "";
            txtRegexName.Text = "";
            txtRegex.Text = "";

            string termvis = "";

            int iTermId = CoreCommon.xc2Int(TermId);
            DataTable dtTerm = new DataTable();

            if (iTermId < 1)
            {
                lblAction.Text = xcAdminResources.lblCreateSearchTerm;
                btnOK.Text = xcAdminResources.lblCreateResource;
                chkPublic.Checked = true;
                chkPublic.Visible = true;
                ctrlr.CurrentSearchTermVisibility = Convert.ToString((int)PIIItemVisibility.Global);
                txtSampleText.Text = string.Empty;
            }
            else
            {
                lblAction.Text = xcAdminResources.lblEditSearchTerm;
                btnOK.Text = xcAdminResources.btnUpdateResource;

                // Reads the first row for the term; the "(Private)" marker is removed from the
                // title so it isn't edited as part of the name.
                DataRow dr = ctrlr.GetTerm(TermId).Rows[0];

                txtTermName.Text = dr["Title"].ToString().Replace("(Private)", "");
                txtDescription.Text = dr["Description"].ToString();
                termvis = dr["Visibility"].ToString();
                txtSampleText.Text = string.Empty;
                DataTable dtRegex = ctrlr.GetTermRegEx(TermId);
                // A term may have no regex row; in that case the regex fields stay blank and
                // CurrentSearchTermRegexId keeps the "-1" set by the grid command.
                if (dtRegex.Rows.Count > 0)
                {
                    DataRow drRegex = dtRegex.Rows[0];
                    ctrlr.CurrentSearchTermRegexId = drRegex["RegexId"].ToString();
                    txtRegexName.Text = drRegex["Name"].ToString().Replace("(Private)", "");
                    txtRegex.Text = drRegex["RegularExpression"].ToString();
                }
                

                // The stored visibility drives the checkbox: it is checked only for Global and
                // hidden for BuiltIn, so a built-in term's visibility can't be toggled.
                ctrlr.CurrentSearchTermVisibility = termvis;
                if (termvis == Convert.ToString((int)PIIItemVisibility.Global))
                {
                    chkPublic.Checked = true;
                }
                else
                {
                    chkPublic.Checked = false;
                }

                if (termvis == Convert.ToString((int)PIIItemVisibility.BuiltIn))
                {
                    chkPublic.Visible = false;
                }
                else
                {
                    chkPublic.Visible = true;
                }

                
            }
            // Read-only state is applied last, after the fields have been filled.
            disableEnableSearchTerm_EditScreen(TermId);
        }

        /// <summary>
        /// Finds the term in the controller's AllSearchTermList by id. If the term is BuiltIn,
        /// every edit field and the OK and Test buttons are disabled; otherwise all of them are
        /// enabled. A new term with id -1 finds no match and stays editable.
        /// </summary>
        protected void disableEnableSearchTerm_EditScreen(string TermId)
        {
            int termId = CoreCommon.xc2Int(TermId);
            var termApplyInfo = this.ctrlr.AllSearchTermList.Where(s => s.SubQuestion.SubQuestionId == termId).FirstOrDefault();
            if (termApplyInfo != null && termApplyInfo.SubQuestion.Visibility == Convert.ToInt32(PIIItemVisibility.BuiltIn))
            {
                txtTermName.Enabled = false;
                txtDescription.Enabled = false;
                txtRegexName.Enabled = false;
                txtRegex.Enabled = false;
                btnTest.Enabled = false;
                btnOK.Enabled = false;
                txtSampleText.Enabled = false;
            }
            else
            {
                txtTermName.Enabled = true;
                txtDescription.Enabled = true;
                txtRegexName.Enabled = true;
                txtRegex.Enabled = true;
                btnTest.Enabled = true;
                btnOK.Enabled = true;
                txtSampleText.Enabled = true;
            }
        }
        #endregion

        #region "Interface"

        #region Set/Get
        /// <summary>
        /// Always returns an empty dictionary, so this view reports no page-level errors to the
        /// controller.
        /// </summary>
        public Dictionary<string, string> GetPageErrorMessages()
        {
            Dictionary<string, string> errorMessages = new Dictionary<string, string>();

            return errorMessages;
        }

        /// <summary>
        /// Lets the controller read the edit form by control name: text values come back trimmed,
        /// chkPublic comes back as a bool, and an unknown name returns an empty string.
        /// </summary>
        public object GetControlValues(string controlname)
        {
            object returnValue = "";

            switch (controlname)
            {
                case "txtTermName":
                    returnValue = txtTermName.Text.Trim();
                    break;

                case "txtDescription":
                    returnValue = txtDescription.Text.Trim();
                    break;

                case "txtRegexName":
                    returnValue = txtRegexName.Text.Trim();
                    break;

                case "txtRegex":
                    returnValue = txtRegex.Text.Trim();
                    break;

                case "chkPublic":
                    returnValue = chkPublic.Checked;
                    break;

            }

            return returnValue;
        }
        #endregion


        #endregion

        protected void btnOK_Click(object sender, EventArgs e)
        {


            try
            {
                // A SessionExpired entry whose text is "True" stops the save and shows the timeout
                // error in pnlTerms.
                if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
                {
                    MenuCommon.ShowError(this.pnlTerms, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                    return;
                }

                // success based upon the updateorcreate
                if (ctrlr.UpdateSearchTerm(ctrlr.CurrentSearchTermId))
                {
                    // On success the page returns to the grid and rebinds it, so the created or
                    // updated term appears.
                    mvComplianceTerms.SetActiveView(vwTermGrid);
                    grdSearchTerms.Rebind();
                    updTemplateMgr.Update();
                }
                else
                {
                    // else show any error message.
                    string errMsg = ctrlr.GetErrorMessages();
                    MenuCommon.ShowMessage(this.btnOK, "", errMsg, this.updEdit, MsgImageType.Info);
                }
            }
            catch (Exception ee)
            {
                // Any exception is shown as an error, with its message appended to the UpdateError
                // text.
                MenuCommon.ShowMessage(this.btnOK, "", xcAdminResources.UpdateError + ee.Message, this.updEdit, MsgImageType.Error);
            }

        }

        /// <summary>
        /// Discards edits by returning to the rebound grid, after the same session check as
        /// btnOK_Click.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(this.pnlTerms, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                return;
            }


            mvComplianceTerms.SetActiveView(vwTermGrid);
            grdSearchTerms.Rebind();
            updTemplateMgr.Update();
        }

        /// <summary>
        /// Requires both a regex and sample text, then asks the controller for the matches of the
        /// trimmed regex in the trimmed sample. Non-empty matches are listed one per line after
        /// MatchesFound. An empty result, or one holding only empty matches, gives MatchNotFound.
        /// The messages are shown when updTemplateMgr refreshes.
        /// </summary>
        protected void btnTest_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtRegex.Text))
            {
                AlertMsgs.Add(xcAdminResources.RegExRequired);
            }

            if (string.IsNullOrEmpty(txtSampleText.Text))
            {
                AlertMsgs.Add(xcAdminResources.SampleTextRequired);
            }

            if (!string.IsNullOrEmpty(txtRegex.Text) && !string.IsNullOrEmpty(txtSampleText.Text))
            {
                List<string> result = ctrlr.TestRegexSampleText(txtRegex.Text.Trim(), txtSampleText.Text.Trim());
                string data = string.Empty;
                if (result.Count > 0)
                {
                    foreach(string term in result)
                    {
                        if (!string.IsNullOrEmpty(term)) data += ("\n" + term);
                    }
                    if (!string.IsNullOrEmpty(data))
                    {
                        AlertMsgs.Add(xcAdminResources.MatchesFound + data);
                    }
                    else
                    {
                        AlertMsgs.Add(xcAdminResources.MatchNotFound);
                    }
                }
                else
                {
                    AlertMsgs.Add(xcAdminResources.MatchNotFound);
                }
            }
            updTemplateMgr.Update();
        }

        protected void grdSearchTerms_ItemCreated(Object sender, GridItemEventArgs e)
        {
            if (e.Item is GridCommandItem)
            {
                var commandItem = e.Item;
            }
        }

        /// <summary>
        /// The grid always binds to the controller's SearchTermsDataTable; the Rebind calls
        /// elsewhere in this page raise this event.
        /// </summary>
        protected void grdSearchTerms_NeedDataSource(Object source, GridNeedDataSourceEventArgs e)
        {
            grdSearchTerms.DataSource = ctrlr.SearchTermsDataTable;
        }

        /// <summary>
        /// Sorting is handled by the grid itself; the handler only refreshes the panel.
        /// </summary>
        protected void grdSearchTerms_SortCommand(object source, GridSortCommandEventArgs e)
        {
            updTemplateMgr.Update();
        }

        protected void grdSearchTerms_ItemCommand(object source, GridCommandEventArgs e)
        {
            // Cancelling the command on an expired session stops the grid from carrying out the
            // command after the timeout error is shown.
            if (this.Properties.ContainsKey("SessionExpired") && this.Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(this.pnlTerms, xcAdminResources.SessionTimedOut, this.updTemplateMgr);
                e.Canceled = true;
                return;
            }

            // Both ids are reset to "-1" before every command, so InitInsert opens a blank create
            // form and EditSelected replaces only the term id.
            ctrlr.CurrentSearchTermId = "-1";  //this indicates what we're doing is a new resource.
            ctrlr.CurrentSearchTermRegexId = "-1";  //this indicates what we're doing is a new resource.
            switch (e.CommandName)
            {
                case "InitInsert":
                case "EditSelected":

                    // Cancelling stops the grid's own insert or edit form, because the page shows
                    // its own edit view instead; EditSelected with nothing selected does nothing.
                    e.Canceled = true;
                    if (e.CommandName == "EditSelected")
                    {
                        if (grdSearchTerms.SelectedItems.Count == 0) break;
                        var gridEditForm = grdSearchTerms.SelectedItems[0] as GridDataItem;
                        ctrlr.CurrentSearchTermId = gridEditForm["SubQuestionId"].Text;
                    }
                    setupEditScreen(ctrlr.CurrentSearchTermId);
                    mvComplianceTerms.SetActiveView(vwTermEdit);
                    updTemplateMgr.Update();
                    break;

                case "DeleteSelectedSearchTerm":
                    if (grdSearchTerms.SelectedItems.Count > 0)
                    {
                        // Each selected id is checked in turn. Ids that parse to 0 or are not in
                        // AllSearchTermList are skipped. Built-in terms are gathered into one
                        // message, terms used by any profile are listed with the titles of those
                        // profiles, and all other terms are deleted one by one. For example,
                        // selecting one built-in term and one term used by two profiles deletes
                        // neither and produces two messages.
                        List<string> selectedTerms = grdSearchTerms.SelectedItems.Cast<GridDataItem>().Select(row => row["SubQuestionId"].Text).ToList();
                        StringBuilder builtInTermsError = new StringBuilder(xcAdminResources.SearchTermNotDeletedMsg);
                        StringBuilder profilesStError = new StringBuilder(xcAdminResources.DeleteErrorLinkedStToProfile);
                        bool linkedBuildInTerms = false;
                        bool linkedToProfiles = false;
                        // Both lists are reset, so only the messages from this deletion are shown.
                        this.ctrlr.ErrorsFound = new List<string>();
                        this.AlertMsgs = new List<string>();
                        foreach (var selectedTerm in selectedTerms)
                        {
                            int termId = CoreCommon.xc2Int(selectedTerm);
                            if (termId == 0) continue;
                            var termApplyInfo = this.ctrlr.AllSearchTermList.SingleOrDefault(st1 => st1.SubQuestion.SubQuestionId == termId);
                            if (termApplyInfo == null) continue;
                            if (termApplyInfo.SubQuestion.Visibility != Convert.ToInt32(PIIItemVisibility.BuiltIn))
                            {
                                if (!this.ctrlr.ProfilesList.Any(p => p.SearchTerms.Any(st2 => st2.Id == CoreCommon.xc2Int(termApplyInfo.SubQuestion.SubQuestionId))))
                                {
                                    this.ctrlr.DeleteSearchTerm(selectedTerm);
                                }
                                else
                                {
                                    List<string> profilesNames = this.ctrlr.ProfilesList.Where(p => p.SearchTerms.Any(st2 => st2.Id == CoreCommon.xc2Int(termApplyInfo.SubQuestion.SubQuestionId))).Select(p => p.Title).ToList();
                                    profilesStError.Append(string.Format("\n\n{0} attached to the following profiles:", termApplyInfo.SubQuestion.Title));
                                    foreach (string profileName in profilesNames)
                                    {
                                        profilesStError.Append(string.Format("\n&nbsp;&nbsp;&nbsp;&nbsp;{0}", profileName));
                                    }
                                    linkedToProfiles = true;
                                }
                            }
                            else
                            {
                                builtInTermsError.Append("\n" + termApplyInfo.SubQuestion.Title);
                                linkedBuildInTerms = true;
                            }
                        }
                        // Each message, with its resource header, is added only when at least one
                        // term of that kind was found.
                        if (linkedBuildInTerms)
                        {
                            this.ctrlr.ErrorsFound.Add(builtInTermsError.ToString());
                        }
                        if (linkedToProfiles)
                        {
                            this.ctrlr.ErrorsFound.Add(profilesStError.ToString());
                        }
                        foreach (var er in this.ctrlr.ErrorsFound)
                        {
                            this.AlertMsgs.Add(er);
                        }
                        // Rebinding reloads the grid so deleted terms disappear and blocked ones
                        // remain.
                        grdSearchTerms.Rebind();
                        updTemplateMgr.Update();
                    }
                    break;

            }
        }
    }
}
