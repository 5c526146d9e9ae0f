/*
 * Configures and submits a PII content analysis for one selected list or site, to run now or on a
 * schedule. A presenter controller built in Page_Init works with this page through the view
 * interface; InitControls and SetControls fill the form, and ValidateInput reports errors. When
 * the master's schedule control asks for parameters, jobSchedule_getParmsXML gathers the form
 * values into PIIAnalysisData, validates them, and writes the serialized data and selection back
 * to the schedule. The master page supplies the run, reset and cancel buttons, the tree selection
 * and the scheduler, and this page attaches its handlers to them on every load.
 */
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using cpPresenter.IView;
using cpPresenter.Presenter;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Telerik.Web.UI;
using xcAdmin.Logic;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.OuterModel.CommonProcessing;

namespace xcAdmin
{
	public partial class cpSubmitPIIAnalysis : Belvovan.Lib.xcPage, ISubmitPIIAnalysisView, Belvovan.CommonCore.xcIView
    {
        #region Properties
        protected xcAdminActions myMaster
        {
            get { return (xcAdminActions)Master; }
        }

        protected xcButton btnCancel
        {
            get { return myMaster.btnCancel; }
        }

        protected xcButton btnRun
        {
            get { return myMaster.btnRun; }
        }

        protected xcButton btnReset
        {
            get { return myMaster.btnReset; }
        }

        /// <summary>
        /// Fetched once and cached in Properties; a set value replaces it, and if the stored value
        /// is null, the next read fetches it again.
        /// </summary>
        public string NextScheduledScan
        {
            get
            {
                if (Properties["NextScheduledScan"] == null)
                {
                    Properties["NextScheduledScan"] = PIIAccess.GetNextScheduledScan();
                }

                return (string)Properties["NextScheduledScan"];
            }
            set
            {
                Properties["NextScheduledScan"] = value;
            }
        }

        public bool usingTempPIILicense
        {
            get
            {
                // Recomputed on every read, so each use fetches the license stamp again.
                xcStandardLib.BelvovanValue stamp = CPLicenseActivator.GetStamp(SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);
                // True when the stamp's feature list lacks the PII feature, i.e. IndexOf returns a
                // negative value.
                return stamp.Features.IndexOf(xcStandardLib.BelvovanValue.getFeature("PII")) < 0;
            }
        }
        #endregion

        #region InterfacePropertiesAndMethods
        /// <summary>
        /// Runs before Page_Load, so controller exists by the time InitView and the event handlers
        /// use it.
        /// </summary>
        protected void Page_Init()
        {
            controller = new cpSubmitPIIAnalysisController(this, myMaster.ctrlr);
        }

        /// <summary>
        /// Runs after the event handlers, so this label overrides any set earlier; " Now" is
        /// stripped from the AnalyzeNow resource, e.g. "Analyze Now" becomes "Analyze".
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // replace the "Analyze Now" text in Apply Button with "Analyze"
            myMaster.btnRun.Text = xcAdminResources.AnalyzeNow.Replace(" Now", "").Trim();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set to Compliance on every request, then overwritten with Action on first load
            // below; on postbacks Compliance stays.
            myMaster.jobSchedule.ParentActionMode = "Compliance";
            MenuCommon.PageLoad(this, false);

            if (!IsPostBack)
            {
                // Handle temp license
                pnlTempLicense.Visible = usingTempPIILicense;
                lblTempLicense.Text = xcAdminResources.SensitiveContentMangerTempLicense;
                lblTempLicense.Visible = usingTempPIILicense;

                // Configuring Selection control
                myMaster.Selection.ChooseItems = true;
                // The tree, its builder and the quick search are all put into LIST mode, with
                // checkboxes, lists and sites allowed and only unique list items shown.
                myMaster.Selection.TreeBuilder.trvTB.allowListsAndSites = true;
                myMaster.Selection.TreeBuilder.ShowUniqueListItemsOnly = true;
                myMaster.TreeBuilderMaster.SetMode("LIST");
                myMaster.Selection.EnableCheckboxes = true;
                myMaster.Selection.TreeBuilder.QuickSearch.SetMode("LIST");
                myMaster.Selection.TreeBuilder.trvTB.Mode = "LIST";

                // Configuring schedule control
                myMaster.isSchedulingAvailable = true;
                myMaster.jobSchedule.sJobCode = "SubmitPII";
                myMaster.jobSchedule.ParentActionMode = "Action";

                // configuring Action control
                myMaster.runGeneric = myMaster.canRunAsync;
                // Cancel is offered only when the master can run asynchronously, matching
                // runGeneric.
                myMaster.canCancel = myMaster.canRunAsync;
                // Single selection only; UpdateSelection also trims any loaded multi-item
                // selection to its first item.
                myMaster.Selection.IsMultiSelection = false;
            }

            controller.InitView(IsPostBack);
            // Event subscriptions do not survive postbacks, so these handlers are attached on
            // every request and not only on first load.
            myMaster.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
            myMaster.jobSchedule.getParmsXML += jobSchedule_getParmsXML;
            btnReset.Click += new EventHandler(resetPanels);
            myMaster.Selection.AfterLoad += new Selection1.AfterLoadDelegate(Selection_AfterLoad);
            myMaster.Selection.SelectionChanged += new Selection1.SelectionChangedDelegate(SelectionChanged);
            // With the client object model, the policy button and its label are hidden.
            if (SPAccessC.isClientOM)
            {
                lblCPPolicy.Visible = false;
                btnCPPolicy.Visible = false;
            }
            // Set actions title
            this.Title = xcAdminResources.PIISUB;
            myMaster.SetTitle(xcAdminResources.PIISUB);

            myMaster.HelpLink = Resources.Help.AnalyzeContent;
        }

		#region Initialization
        protected void jobSchedule_AfterLoad(object sender, EventArgs e)
        {
            // Stored data is restored only when an existing schedule is being edited on first
            // load: the controller reads the parameter XML, and the saved selection is reloaded
            // into the tree.
            if (!IsPostBack && myMaster.jobSchedule.FormMaintMode == "Update")
            {
                string jdXML = myMaster.jobSchedule.parmXML;

                controller.DeserializeData(jdXML);

                PIIAnalysisData data = CoreCommon.DeserializeXMLToObject<PIIAnalysisData>(myMaster.jobSchedule.parmXML);
                myMaster.Selection.Refresh(myMaster.jobSchedule.selectionList);
            }
        }

        protected void jobSchedule_getParmsXML(object sender, xcAdmin.Logic.scheduleEventArgs e)
        {
            // Three lists come from the same list box: the selected values, all available values,
            // and the selected display texts.
            List<string> fileFormats = lstFileFormat.SelectedItems.Cast<RadListBoxItem>().Select(i => i.Value).ToList();
            List<string> availFileFormats = lstFileFormat.Items.Cast<RadListBoxItem>().Select(i => i.Value).ToList();
            List<string> uiFileFormats = lstFileFormat.SelectedItems.Cast<RadListBoxItem>().Select(i => i.Text).ToList();
            if (string.IsNullOrEmpty(txtScanName.Text))
            {
                // An empty scan name is replaced by one stamped with the current local time in the
                // culture's default format, and UpdatePanelA is refreshed so the user sees it.
                txtScanName.Text = "Compliance Scan " + DateTime.Now.ToString();
                UpdatePanelA.Update();
            }

            // The user id is looked up from the current user name with its claim prefix removed.
            string userId = CommonC.GetUserId(CoreSPCompatible.DeClaimName(SPAccessC.GetUserName())).ToString();

            PIIAnalysisData data = controller.PopulateData(myMaster.TaskID, fileFormats, availFileFormats, uiFileFormats,
                chckResubmit.Checked,
                chckAttachments.Checked,
                txtScanName.Text,
                txtScanDescription.Text,
                drpProfileValue.SelectedValue,
                userId);
            // On failure, e.isGood is false and the schedule's parameter and selection XML are
            // left unchanged.
            if (!ValidateInput())
            {
                e.isGood = false;
                return;
            }

            // jobSchedule_AfterLoad later reads this serialized payload back from parmXML when the
            // schedule is edited.
            myMaster.jobSchedule.parmXML = galsaRio.Logic.CoreCommon.SerializeObjectToXML(data, typeof(PIIAnalysisData));
            myMaster.jobSchedule.selectionXML = xcSchedule.SerializeSelection(myMaster.getSelection());
            e.isGood = true;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// reset the file format selections when the scope is changed
        /// </summary>
        protected void SelectionChanged(object sender, EventArgs e)
        {
            controller.resetFormats();
        }

        // If the selection is more than one, reset to top element in treeview (level 0)
        // Restricting to mutiple selections
        protected void UpdateSelection()
        {
            // Keeps only the first node, e.g. a loaded selection of three nodes is cut to one,
            // then the tree is refreshed and a status message is sent to the browser.
            if (myMaster.SelectionList.Count > 1)
            {
                myMaster.SelectionList.RemoveRange(1, myMaster.SelectionList.Count - 1);
                myMaster.Selection.Refresh(myMaster.SelectionList);
                string msg = "SetStatusEx('" + xcAdminResources.Irrelevant + "');";
                // On a postback the message is registered as a client script block; on first
                // render it is registered as a startup script.
                if (Page.IsPostBack)
                    ScriptManager.RegisterClientScriptBlock(Page, typeof(Control), "SetStatus", msg, true);
                else
                    ScriptManager.RegisterStartupScript(Page, typeof(Page), "SetStatus", msg, true);
            }
        }

        protected void btnCPPolicy_Click(object sender, EventArgs e)
        {
            string rootURL = string.Empty;
            // In PureSP mode the redirection URL is the root; otherwise the current URL is cut
            // just after its last slash, e.g. one ending in /app/Submit.aspx ends at /app/.
            if (SNames.IsTrue("PureSP"))
            {
                rootURL = SPAccessC.GetRedirectionFullUrl();
            }
            else
            {
                rootURL = Request.Url.ToString();
                int index = rootURL.ToLower().LastIndexOf("/");
                if (index > 0)
                {
                    rootURL = rootURL.Substring(0, index + 1);
                }
            }

            if (!string.IsNullOrEmpty(rootURL))
            {
                // The current tree selection is cached under a key built from the session id
                // before the policy URL is built.
                string uniqueId = "SubmitAnalysisKey" + SessionId;
                List<PTTreeNode> selectionList = new List<PTTreeNode>(myMaster.Selection.SelectionList);
                Belvovan.CommonCore.xcCache.StoreCacheObject(selectionList, uniqueId, CoreCommon.GetUIChacheExpiration());

                // The session's cached selection is passed in the URL to xcPolicy.aspx, and the
                // page opens in the same window.
                string url = MenuCommon.PassObjectInURL(
                    SelectionCtrlr.GetSelectionFromCache(SessionId, "N"),
                    rootURL + "xcPolicy.aspx?SessionId=" + SessionId);

                // The URL is JavaScript-encoded because it goes inside a quoted script literal.
                string script = "window.open('" + System.Web.HttpUtility.JavaScriptStringEncode(url) + "', '_self');";

                ScriptManager.RegisterStartupScript(btnCPPolicy, btnCPPolicy.GetType(), "Policy", script, true);
            }
        }
        #endregion

        private string GetRootType()
        {
            return Actions.GetRootType(this);
        }

        private string GetGuid()
        {
            return Actions.GetGuid(this);
        }

        protected void resetPanels(Object sender, EventArgs e)
        {
            ResetControls();
        }
		#endregion
        #region InterfaceMethods
        /// <summary>
        /// Restores the defaults: only the first file-format item selected, both checkboxes off,
        /// empty texts, cancel hidden and run shown; Items[0] requires the list that InitControls
        /// fills to be non-empty.
        /// </summary>
        public void ResetControls()
        {
            lstFileFormat.ClearSelection();
            lstFileFormat.Items[0].Selected = true;
            chckResubmit.Checked = false;
            chckAttachments.Checked = false;
            txtScanName.Text = "";
            txtScanDescription.Text = "";
            btnCancel.Visible = false;
            myMaster.SetStatus(string.Empty);
            myMaster.btnRun.Visible = true;
            myMaster.ToggleReport("", false);
        }

        /// <summary>
        /// Collects messages in AlertMsgs. Under a temporary license, a reached submission limit
        /// blocks the run unless resubmit is checked; in that case the controller's own checks are
        /// skipped, so only the limit message shows. Any message makes the method set the alert on
        /// the run button, with ctrl null, and return false.
        /// </summary>
        public bool ValidateInput()
        {
            WebControl ctrl = default(WebControl);
            AlertMsgs.Clear();
            bool usedAllCredits = false;

            if (usingTempPIILicense)
            {
                string alert = controller.HasUserReachSubmitLimit();
                if (!string.IsNullOrEmpty(alert) && !chckResubmit.Checked)
                {
                    usedAllCredits = true;
                    AlertMsgs.Add(alert);                
                }
            }
            if (!usedAllCredits)
            {
                if (!controller.IsValid())
                {
                    AlertMsgs.AddRange(controller.GetErrors());
                }
            }

            if (AlertMsgs.Count > 0)
            {
                base.SetAlertProperties(btnRun, myMaster.updButtons, ctrl);
                return false;
            }
            return true;
        }

        public void InitControls(bool isPostBack)
        {
            // Check if compliance mode
            if (!isPostBack)
            {
                bool cm = false;
                // This check ignores case, and if the value is not true, first load throws, as on
                // the quarantine page; postbacks skip it.
                if (Request.QueryString["cm"] != null && Request.QueryString["cm"].ToLower() == "true")
                {
                    cm = true;
                }

                if (!cm)
                {
                    throw new Exception("ControlPoint's Compliance features can only be accessed from with the ControlPoint application. Please open ControlPoint to utilize these features.");
                }

                btnCancel.Visible = false;


                // Populate profile values
                DataTable profiles = controller.GetComplianeProfiles();
                // The profile table must have DataTextField and DataValueField columns; the first
                // profile is preselected.
                drpProfileValue.DataTextField = "DataTextField";
                drpProfileValue.DataValueField = "DataValueField";
                drpProfileValue.DataSource = profiles;
                drpProfileValue.DataBind();
                // selecting the first one as default
                drpProfileValue.SelectedIndex = 0;

                // Populating file format list
                DataSet ds = CPReportsCommon.GetDropdownCodes(culture.ToString(), SessionId, "ListTypesComplete", "ListTypeLables");

                // First, populate the listview with table dropdowns
                foreach (DataRow rw in ds.Tables[0].Rows)
                {

                    // Each row gives the text from column 0 and the value from column 1; item 0 is
                    // preselected, and ResetControls and SetControls both treat item 0 as the
                    // default choice.
                    RadListBoxItem item = new RadListBoxItem(rw[0].ToString(), rw[1].ToString());
                    lstFileFormat.Items.Add(item);
                }

                //initializing the controls
                lstFileFormat.Items[0].Selected = true;
                chckResubmit.Checked = false;
                chckAttachments.Checked = false;
                btnCPPolicy.Text = xcAdminResources.btnCPPolicyText;
                btnCPPolicy.ToolTip = Belvovan.CommonCore.xcAdminResources.btnCPPolicyToolTip;
                // Reading NextScheduledScan fetches the date and caches it on first access.
                lblNextScanDate.Text = NextScheduledScan;
            }
        }

        public void SetControls(PIIAnalysisData data)
        {
            // Populate the UI controls with the existing saved data (when loading an existing submission)
            if (!IsPostBack)
            {
                btnCancel.Visible = false;
                btnRun.Visible = true;

                txtScanName.Text = data.ScanName;
                txtScanDescription.Text = data.ScanDescription;
                chckResubmit.Checked = data.bAllowResubmitFiles;
                chckAttachments.Checked = data.bIncludeAttachments;

                // checking the appropriate file formats ("All" by default)
                List<string> selFormats = data.SelectedFileFormats;
                // If the saved formats include the All resource text, item 0 is selected;
                // otherwise item 0 is cleared and each saved value is found and selected by its
                // value.
                if (selFormats.Contains(xcAdminResources.All1))
                {
                    lstFileFormat.Items[0].Selected = true;
                }
                else
                {
                    lstFileFormat.Items[0].Selected = false;
                    foreach (string format in selFormats)
                    {
                        lstFileFormat.FindItemByValue(format).Selected = true;
                    }
                }

                // Set the profile value
                drpProfileValue.SelectedValue = data.ProfileId;
            }
        }

        void Selection_AfterLoad(object sender, EventArgs e)
        {
            // The loaded selection is trimmed to one item only on first load; later selections are
            // limited by the single-selection setting.
            if (!IsPostBack)
            {
                UpdateSelection();
            }
        }
        #endregion
    }
}
