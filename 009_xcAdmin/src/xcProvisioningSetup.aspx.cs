using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Data;
using galsaRio.Logic;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.CommonCore;
using galsaRio;
using xcAdmin.Logic;

namespace xcAdmin
{
    public class xcProvisioningSetup : xcPage
    {
        private const string sometext = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum";

        protected UpdatePanel updAccount;
        protected xcPanel pnlAccounts;
        protected xcGrid grdAccount;

        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);
            if (!IsPostBack)
            {
                Title = xcAdminResources.ManageOnlineCredentialsResource;
                Master.SetTitle(Title);
                Master.SetHelp(Resources.Help.xcProvisioningSetup);
                // The account table is loaded only on the first request; postbacks reuse the copy
                // kept in Properties until an insert, update or delete reloads it.
                theAccounts = ProvisionActions.GetProvisioningSetup();
            }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Event is fired while the Grid is binding
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdAccount_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Binds from the cached table rather than the store, so the grid shows the data as of
            // the last reload.
            grdAccount.DataSource = theAccounts;
        }

        protected void grdAccount_CancelCommand(object source, GridCommandEventArgs e)
        {
            LoadGrid();
        }
        /// <summary>
        /// Saves only when validation returns an empty or null message; a non-empty message is
        /// shown to the user and nothing is saved. Returns false in that case so the caller can
        /// keep the edit form open.
        /// </summary>
        protected bool ProcessAccount(string account, string password, int accounttype, int accountid)
        {
            bool retValue = true;
            string retType = ProvisionActions.ValidateAccountAndPassword(account, password, accounttype, accountid);
            if (String.IsNullOrEmpty(retType))
            {
                retValue = ProvisionActions.UpdateProvisionSetup(account, password, accounttype, accountid);
            }
            else
            {
                MenuCommon.ShowMessage(pnlAccounts, "", retType, updAccount, xcAdmin.Logic.MsgImageType.Error);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Method is called when the user inserts a new account in the grid
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdAccount_InsertCommand(object source, GridCommandEventArgs e)
        {
            GridEditFormInsertItem container = e.Item as GridEditFormInsertItem;

            var txtAccountName = container.FindControl("txtAccountName") as xcTextBox;
            var txtPassword = container.FindControl("txtPassword") as xcTextBox;
            var drpAccountType = container.FindControl("drpAccountType") as xcDropDownList;

            string account = txtAccountName.Text;
            string password = txtPassword.Text;
            int accounttype = CoreCommon.xc2Int(drpAccountType.SelectedItem.Value.ToString());
            // An id of -1 marks a new account for validation and saving, as opposed to an existing
            // row's key.
            int accountid = -1;
            try
            {
                if (ProcessAccount(account, password, accounttype, accountid))
                {
                    //rebind the data.
                    theAccounts = ProvisionActions.GetProvisioningSetup();
                    LoadGrid();
                }
                else
                {
                    // Cancelling keeps the insert form open with the user's entries after a
                    // validation failure.
                    e.Canceled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from saving are shown in the panel instead of being thrown, and the
                // form stays open.
                MenuCommon.ShowMessage(pnlAccounts, "", "Unable to update Account. Reason: " + ex.Message, updAccount, xcAdmin.Logic.MsgImageType.Error);
                e.Canceled = true;
                return;
            }

        }

        /// <summary>
        /// Method is called when the user clicks on the Update link in the grid
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdAccount_UpdateCommand(object source, GridCommandEventArgs e)
        {

            GridEditableItem editedItem = e.Item as GridEditableItem;
            // The id comes from the grid's data keys for the edited row, so xcAccountSetupId must
            // be listed in the table view's DataKeyNames.
            int accountid = Convert.ToInt32((editedItem.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["xcAccountSetupId"]).ToString());

            var txtAccountName = editedItem.FindControl("txtAccountName") as xcTextBox;
            var txtPassword = editedItem.FindControl("txtPassword") as xcTextBox;
            var drpAccountType = editedItem.FindControl("drpAccountType") as xcDropDownList;

            string account = txtAccountName.Text;
            string password = txtPassword.Text;
            int accounttype = CoreCommon.xc2Int(drpAccountType.SelectedItem.Value.ToString());
            try
            {
                if (ProcessAccount(account, password, accounttype, accountid))
                {
                    //rebind the data.
                    theAccounts = ProvisionActions.GetProvisioningSetup();
                    LoadGrid();
                }
                else
                {
                    e.Canceled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                MenuCommon.ShowMessage(pnlAccounts, "", "Unable to update Account. Reason: " + ex.Message, updAccount, xcAdmin.Logic.MsgImageType.Error);
                e.Canceled = true;
                return;
            }


        }

        private void LoadGrid()
        {
            // Clearing the data source makes Rebind raise NeedDataSource, which reassigns
            // theAccounts.
            grdAccount.DataSource = null;
            grdAccount.Rebind();
            updAccount.Update();
        }
        /// <summary>
        /// Method is called when the user clicks on the Edit link in the grid
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdAccount_EditCommand(object source, GridCommandEventArgs e)
        {
            LoadGrid();
        }

        /// <summary>
        /// Method is called when the grid bind data item to a grid row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdAccount_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Only rows in edit mode have the dropdown; the insert form binds with no data item,
            // so it keeps the dropdown's default selection.
            if (e.Item is GridEditableItem && e.Item.IsInEditMode && e.Item.DataItem != null)
            {
                var drpAccountType = (e.Item as GridEditableItem).FindControl("drpAccountType") as xcDropDownList;
                drpAccountType.SelectedValue = DataBinder.Eval(e.Item.DataItem, "AccountType").ToString();
            }
        }

        protected void grdAccount_ItemCommand(object source, GridCommandEventArgs e)
        {
            // A session-expired flag blocks every grid command before any change is made.
            if (Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(pnlAccounts, xcAdminResources.SessionTimedOut, updAccount);
                e.Canceled = true;
                return;
            }
            if (e.CommandName == RadGrid.InitInsertCommandName)
            {
                e.Item.OwnerTableView.EditFormSettings.CaptionFormatString = "Add Managed Account";
                // Rebinding after the caption is set makes the insert form appear with the new
                // caption.
                e.Item.OwnerTableView.Rebind();
            }
            else if (e.CommandName == "EditSelected")
            {
                e.Item.OwnerTableView.EditFormSettings.CaptionDataField = "AccountName";
                e.Item.OwnerTableView.EditFormSettings.CaptionFormatString = "Edit Account {0}";
            }
            else if (e.CommandName == "DeleteSelected")
            {

                // Gets a collection of the selected items for delete operation.
                if (grdAccount.SelectedItems.Count > 0)
                {
                    // The ids are read from the xcAccountSetupId cell text of each selected row,
                    // so that column must be part of the grid. Each one is deleted individually; a
                    // failure partway leaves the earlier deletes in place.
                    List<string> list = grdAccount.SelectedItems.Cast<GridDataItem>().Select(row => row["xcAccountSetupId"].Text).ToList();
                    foreach (string item in list)
                    {
                        ProvisionActions.DeleteProvisionSetup(CoreCommon.xc2Int(item));
                    }
                    // The table is reloaded after deleting so the cached copy no longer shows the
                    // removed rows.
                    theAccounts = ProvisionActions.GetProvisioningSetup();
                    grdAccount.Rebind();
                    this.updAccount.Update();
                }
            }
        }

        #endregion



        #region Public Properties
        public xcAdminAction Master
        {
            get { return (xcAdminAction)(Page.Master); }
        }

        /// <summary>
        /// Never returns null: a missing entry is replaced by an empty DataTable, so the grid binds
        /// with no rows.
        /// </summary>
        public DataTable theAccounts
        {
            get
            {
                if (Properties["theAccounts"] == null)
                    Properties["theAccounts"] = new DataTable();
                return (DataTable)Properties["theAccounts"];
            }
            set
            {
                Properties["theAccounts"] = value;
            }
        }
        #endregion


    }
}
