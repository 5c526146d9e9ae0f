/*
 * Keeps a grid of domain accounts (domain, user name and a masked password) that can be added,
 * edited and deleted. The grid's table is loaded once from ActDirGroupUserSupport and then cached
 * in ViewState, and each command handler changes that cached copy and rebinds it through LoadGrid.
 * An edit is stored through SaveGridRecord only after the credentials validate against the domain,
 * the domain has a suffix and no other row holds the same account. Delete stores the change first
 * and then removes the row from the cache. Insert adds a placeholder row only to the cache, and it
 * is stored when it is first saved.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data;
using Telerik.Web.UI;
using Belvovan.Core;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.Logic;
using System.Collections;
using System.DirectoryServices.AccountManagement;
using Belvovan.CommonCore;
using Belvovan.Lib;
using xcAdmin.Logic;

namespace xcAdmin
{
    public class xcForestAccess : xcPage
    {
        #region Member Variables

        protected UpdatePanel updForestPnl;
        /// <summary>
        /// Placeholder text for the fields of a new row; IsUserInputValid treats it, in any case,
        /// as empty input.
        /// </summary>
        private const String UNDEFINED_MSG = "undefined";
        protected RadAjaxManager RadAjaxManager1;
        protected xcGrid xcGridForest;

        #endregion Member Variables

        #region Private Methods

        /// <summary>
        /// Loads the table on first read and caches it in ViewState under "_gds". Later edits
        /// change this cached table object, so they are kept between postbacks without storing it
        /// again.
        /// </summary>
        private DataTable GridSource
        {
            get
            {
                object storedTable = ViewState["_gds"];

                if (storedTable != null)
                {
                    return (DataTable)storedTable;
                }
                else
                {
                    DataTable table = GetTableSource();
                    ViewState["_gds"] = table;
                    return table;
                }
            }
        }

        private void UpdateGridSource(DataTable table)
        {
            ViewState["_gds"] = table;
        }

        /// <summary>
        /// Use to get Gridview Data Table
        /// </summary>
        /// <returns></returns>
        private DataTable GetTableSource()
        {
            // set the data table structure
            return ActDirGroupUserSupport.GetTableSource();
        }

        private void LoadGrid()
        {
            xcGridForest.DataSource = GridSource;
            xcGridForest.DataBind();
        }

        /// <summary>
        /// Reads the "ID" data key of the item being acted on; Convert.ToInt32 throws if the key is
        /// not a whole number.
        /// </summary>
        private int GetRecordId(GridCommandEventArgs e)
        {
            // declare local variables
            Hashtable keyValues = (e.Item as GridDataItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex];

            String id = keyValues["ID"].ToString();
            int recordId = Convert.ToInt32(id);

            return recordId;
        }

        /// <summary>
        /// Removes the first row with a matching Id. AcceptChanges then removes the deleted row for
        /// good, so later Select calls and row reads never reach a row marked as deleted.
        /// </summary>
        private void DeleteRow(int RecId)
        {
            foreach (DataRow row in GridSource.Rows)
            {
                if ((int)row["Id"] == RecId)
                {
                    row.Delete();
                    break;
                }
            }

            GridSource.AcceptChanges();
        }

        /// <summary>
        /// Updates the cached row to match what SaveGridRecord stored. The grid gets a fixed run of
        /// asterisks, not the entered password.
        /// </summary>
        private void UpdateRow(int RecId, string domain, string uname, string upass)
        {
            foreach (DataRow row in GridSource.Rows)
            {
                if ((int)row["Id"] == RecId)
                {
                    row["Domain"] = domain;
                    row["UserName"] = uname;
                    row["Password"] = "**********";
                    break;
                }
            }

            GridSource.AcceptChanges();
        }

        /// <summary>
        /// Returns true only when the domain name has no whitespace and the domain accepts the user
        /// name and password. Any exception, for example an unreachable domain, is caught and the
        /// result stays false.
        /// </summary>
        private bool AreDomainParamsValid(string domain, string uname, string upass)
        {
            bool valid = false;

            try
            {
                if (!domain.Any(c => Char.IsWhiteSpace(c)))
                {
                    using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, domain, uname, upass))
                    {
                        valid = pc.ValidateCredentials(uname, upass);
                    }
                }
                else
                {
                    valid = false;
                }
            }
            catch { }

            return valid;
        }

        /// <summary>
        /// Needs a dot that is neither the first nor the last character. For example, "corp.com"
        /// (dot at index 4, length 8) passes, while ".com" and "corp." fail.
        /// </summary>
        private bool DoesDomainNameHaveSuffix(string domain)
        {
            bool containsDomainSuffix = false;

            if (!string.IsNullOrEmpty(domain))
            {
                // does it have a valid suffix
                // .org | .com | .gov etc.
                int idx = domain.IndexOf(".");

                if (idx > 0 && idx < (domain.Length - 1))
                {
                    containsDomainSuffix = true;
                }
            }

            return (containsDomainSuffix);
        }

        private bool IsRecordAlreadyEntered(string domain, string uname)
        {
            return IsRecordAlreadyEntered(domain, uname, null);
        }

        /// <summary>
        /// Compares domain and user name without regard to case or outer spaces, skipping the row
        /// being edited. For the same domain, a plain name also matches its "domain\name" form in
        /// either direction. For example, input "CORP.COM\jdoe" matches a row with domain
        /// "corp.com" and user name "jdoe".
        /// </summary>
        private bool IsRecordAlreadyEntered(string domain, string uname, int? excludeId)
        {
            bool AlreadyEntered = false;

            string dname, rowUname;
            dname = rowUname = string.Empty;
            string nDomain = string.IsNullOrEmpty(domain) ? string.Empty : domain.Trim().ToLower();
            string nUname = string.IsNullOrEmpty(uname) ? string.Empty : uname.Trim().ToLower();

            foreach (DataRow row in GridSource.Rows)
            {
                if (excludeId.HasValue && (int)row["Id"] == excludeId.Value) continue;
                dname = row["Domain"].ToString().Trim().ToLower();
                rowUname = row["UserName"].ToString().Trim().ToLower();
                if (dname == nDomain)
                {
                    if (rowUname == nUname ||
                        rowUname == (nDomain + @"\" + nUname) ||
                        nUname == ((dname + @"\" + rowUname)))
                    {
                        AlreadyEntered = true;
                        break;
                    }
                }
            }

            return (AlreadyEntered);
        }

        /// <summary>
        /// Rejects empty input and the "undefined" placeholder, so a new row cannot be saved with
        /// its initial values.
        /// </summary>
        private bool IsUserInputValid(ServerValidateEventArgs args)
        {
            // declare local variables
            string userInput = args.Value.Trim();

            // text box will always have some value
            return (userInput != string.Empty && userInput.ToLower() != UNDEFINED_MSG.ToLower());
        }

        #endregion Private Methods

        #region Event Handlers

        protected void DomainValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = IsUserInputValid(args);
        }

        protected void AccountNameValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = IsUserInputValid(args);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                ((xcAdminAction)Master).SetTitle(Title);
                LoadGrid();
            }
        }

        /// <summary>
        /// Checks the credentials first, then the domain suffix, then duplicates. Only when all
        /// three pass is the record stored and the cached row updated; otherwise one message is
        /// shown. The grid is rebound in every case.
        /// </summary>
        protected void xcGridForest_UpdateCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            string[] sMessages = new string[1];
            int recordId = GetRecordId(e);
            string domainValue = ((TextBox)e.Item.FindControl("DOMAINTextBox")).Text;
            string unameValue = ((TextBox)e.Item.FindControl("USERNAMETextBox")).Text;
            string upassValue = ((TextBox)e.Item.FindControl("PASSWORDTextBox")).Text;

            // domain and username and password should not be left empty
            if (AreDomainParamsValid(domainValue, unameValue, upassValue))
            {
                // check if end user specified fully qualified domain name
                // e.g. domainname.com
                if (!DoesDomainNameHaveSuffix(domainValue))
                {
                    sMessages[0] = Belvovan.CommonCore.xcAdminResources.FOREST_NoDomainNameSuffix;
                    MenuCommon.DisplayMessages(sMessages, this.xcGridForest, null, null);
                }
                else if (IsRecordAlreadyEntered(domainValue, unameValue, recordId))
                {
                    sMessages[0] = Belvovan.CommonCore.xcAdminResources.FOREST_RecordEntered;
                    MenuCommon.DisplayMessages(sMessages, this.xcGridForest, null, null);
                }
                else
                {
                    ActDirGroupUserSupport.SaveGridRecord(recordId, domainValue, unameValue, upassValue);
                    UpdateRow(recordId, domainValue, unameValue, upassValue);
                }
            }
            else
            {
                sMessages[0] = Belvovan.CommonCore.xcAdminResources.FOREST_RecordInvalid;
                MenuCommon.DisplayMessages(sMessages, this.xcGridForest, null, null);
            }

            LoadGrid();
        }

        protected void xcGridForest_DeleteCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            int recordId = GetRecordId(e);

            ActDirGroupUserSupport.DeleteGridRecord(recordId);
            DeleteRow(recordId);
            LoadGrid();
        }

        protected void xcGridForest_CancelCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            LoadGrid();
        }

        protected void xcGridForest_EditCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            LoadGrid();
        }

        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            LoadGrid();
        }

        /// <summary>
        /// Adds a placeholder row to the cached table only; nothing is stored until it is saved.
        /// The new Id is one more than the highest existing Id, or 1 for an empty table; for
        /// example, with Ids 1, 3 and 7 the new row gets 8.
        /// </summary>
        protected void LinkButtonInitInsert_Click(object sender, EventArgs e)
        {
            DataTable table = GridSource;
            DataRow newRow = table.NewRow();

            // Id has to be unique
            DataRow[] dr = table.Select("", "Id", DataViewRowState.CurrentRows);

            newRow["Id"] = (dr.Length != 0) ? (int)dr[dr.Length - 1]["Id"] + 1 : 1;
            newRow["Domain"] = UNDEFINED_MSG;
            newRow["UserName"] = UNDEFINED_MSG;
            newRow["Password"] = UNDEFINED_MSG;
            table.Rows.Add(newRow);
            GridSource.AcceptChanges();
            LoadGrid();

            // Puts the last grid item into edit mode; the second LoadGrid rebinds so the edit form
            // is drawn.
            xcGridForest.Items[(xcGridForest.Items.Count - 1)].Edit = true;
            LoadGrid();
        }

        /// <summary>
        /// Discards the cached table and edits that were never saved, and reloads the records from
        /// their source.
        /// </summary>
        protected void LinkButtonRefresh_Click(object sender, EventArgs e)
        {
            UpdateGridSource(GetTableSource());
            LoadGrid();
        }

        /// <summary>
        /// Adds the client-side focus and blur script calls to the domain and account text boxes.
        /// Cells that hold no such text box return null from FindControl and are skipped.
        /// </summary>
        protected void xcGridForest_PreRender(object sender, EventArgs e)
        {
            // add focus handling
            foreach (GridDataItem item in xcGridForest.MasterTableView.Items)
            {
                TextBox domainText = (TextBox)((GridEditableItem)item)["DOMAIN"].FindControl("DOMAINTextBox");
                if (domainText != null)
                {
                    domainText.Attributes.Add("onfocus", "prepareOnFocus('" + domainText.ClientID + "')");
                    domainText.Attributes.Add("onblur", "prepareOnBlur('" + domainText.ClientID + "')");
                }

                TextBox accountText = (TextBox)((GridEditableItem)item)["USERNAME"].FindControl("USERNAMETextBox");
                if (accountText != null)
                {
                    accountText.Attributes.Add("onfocus", "prepareOnFocus('" + accountText.ClientID + "')");
                    accountText.Attributes.Add("onblur", "prepareOnBlur('" + accountText.ClientID + "')");
                }
            }
        }

        #endregion Event Handlers

        protected void xcGridForest_ItemDataBound(object sender, GridItemEventArgs e)
        {
        }

    }

}
