/*
 * Shows the documents held in PII quarantine in a grid and lets the user release the selected ones
 * from quarantine or delete them. If the SUBMISSIONID query value is present, the grid lists that
 * submission's documents. Otherwise it uses the master page's tree selection and shows a
 * submission-name column. PopulateGrid stores the fetched list in ViewState, so a later postback
 * can map the grid's selected rows back to full document objects in GetSelectedDocuments. Each
 * button handler acts on those documents under a new task id, shows the run results, then rebinds
 * the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.CommonCore;
using xcAdmin.Logic;
using System.Data.SqlClient;
using Telerik.Web.UI;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.CommonProcessing;

namespace xcAdmin
{
    public partial class ManagePIIQuarantineDocuments : xcPage
    {
        protected void Page_Init(object sender, EventArgs e)
        {

            // Cleared on every request, postbacks included, so a message from an earlier click
            // does not carry over; the button handlers run later and can set ErrorLabel again.
            MessageLabel.Text = string.Empty;
            ErrorLabel.Text = string.Empty;

        }
        protected xcAdminActions myMaster
        {
            // The cast throws unless the page runs under an xcAdminActions master; every use of
            // the action tabs and selection depends on it.
            get { return (xcAdminActions)Master; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            // True when no submission id is passed, meaning the page works from the tree
            // selection, so the selection panel is left visible.
            bool fromSifter = Request.QueryString["SUBMISSIONID"] == null;

            if (!IsPostBack)
            {
                bool cm = false;
                // The comparison ignores case, so cm=TRUE passes; a missing value or any other
                // text fails.
                if (Request.QueryString["cm"] != null && Request.QueryString["cm"].ToLower() == "true")
                {
                    cm = true;
                }

                if (!cm)
                {
                    // Throwing on first load stops the page from rendering outside compliance
                    // mode; postbacks skip this check.
                    throw new Exception("ControlPoint's Compliance features can only be accessed from with the ControlPoint application. Please open ControlPoint to utilize these features.");
                }
                this.Page.Title = "Manage Quarantine Document";

                // Disable Tabs
                myMaster.btnRun.Visible = false;
                myMaster.btnReset.Visible = false;
                myMaster.btnCancel.Visible = false;
                myMaster.btnXml.Visible = false;

                // Set the title for the action tab
                myMaster.SetTitle("Manage Quarantine Document");
                myMaster.showResults = false;
                if (!fromSifter)
                {
                    // With a submission id the grid is already scoped, so the tree selection panel
                    // is hidden.
                    myMaster.showSelection = false;
                }
            }
        }

        protected void QuarantineGrid_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Passes false because the grid binds the DataSource itself after this event, so no
            // DataBind call is needed here.
            PopulateGrid(false);
        }

        protected void RemoveButton_Click(object sender, EventArgs e)
        {
            // A fresh task id is requested on every click, even when the selection turns out to be
            // empty.
            string taskID = myMaster.GetNewTaskID();
            List<PIIQuarantineDocument> result = GetSelectedDocuments();

            if (result != null && result.Count > 0)
            {
                PIICommon.DeQuarantineDocuments(result, taskID);
            }
            else
            {
                ErrorLabel.Text = "Please select a document to remove from quarantine.";
            }

            // Results are shown and the grid is refetched in both branches, so the grid and the
            // button states match the quarantine after the action.
            myMaster.showRunResults();

            // True forces DataBind, because outside NeedDataSource the grid would not rebind from
            // the new DataSource on its own.
            PopulateGrid(true);
        }

        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            string taskID = myMaster.GetNewTaskID();
            List<PIIQuarantineDocument> result = GetSelectedDocuments();

            if (result != null && result.Count > 0)
            {
                PIICommon.DeleteQuarantineDocuments(result, taskID);
            }
            else
            {
                ErrorLabel.Text = "Please select a document to delete.";
            }

            myMaster.showRunResults();

            PopulateGrid(true);
        }

        private List<PIIQuarantineDocument> GetSelectedDocuments()
        {
            // Relies on PopulateGrid having stored the list in ViewState on an earlier request;
            // selected rows are matched against it by cpPiiQuarantineDocumentId.
            List<PIIQuarantineDocument> result = (List<PIIQuarantineDocument>)ViewState["result"];
            // get the selected documents
            List<PIIQuarantineDocument> doc = new List<PIIQuarantineDocument>();

            foreach (GridDataItem item in QuarantineGrid.SelectedItems)
            {
                // Each selected row's data key is unboxed as a Guid and looked up; if no stored
                // document has that id, Find yields null and that null is added.
                doc.Add(result.Find(i => i.cpPiiQuarantineDocumentId == (Guid)item.GetDataKeyValue("cpPiiQuarantineDocumentId")));
            }

            return doc;
        }

        private void PopulateGrid(bool dataBind)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            // set default settings for the submission and treenode values
            QuarantineGrid.Columns.FindByUniqueName("SubmissionName").Visible = false;
            // hide certain buttons initially
            RemoveButton.Enabled = false;
            // Both buttons start disabled and are enabled only when the fetch returns documents,
            // so an empty quarantine offers no actions.
            DeleteButton.Enabled = false;

            string submissionId = Request.QueryString["SUBMISSIONID"];

            if (!string.IsNullOrEmpty(submissionId))
            {
                // A submission id scopes the query, so a null selection is passed in place of the
                // tree selection.
                selection = null;
            }
            else
            {
                // get the selection
                selection = MenuCommon.GetSelection(this);
                // When the tree selection drives the query, rows can come from several
                // submissions, so the submission column is shown.
                QuarantineGrid.Columns.FindByUniqueName("SubmissionName").Visible = true;
            }

            List<PIIQuarantineDocument> result = PIICommon.GetAllQuarantineDocuments(submissionId, selection);
            QuarantineGrid.DataSource = result;

            if (dataBind)
            {
                QuarantineGrid.DataBind();
            }

            // Saved on every fetch so the next postback's GetSelectedDocuments can resolve the
            // selected rows; anything stored in ViewState must be serializable.
            this.ViewState["result"] = result;

            if (result.Count != 0 && result != null)
            {
                RemoveButton.Enabled = true;
                DeleteButton.Enabled = true;
            }
        }
    }
}
