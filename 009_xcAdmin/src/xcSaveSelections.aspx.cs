/*
 * Drives the Maintain Reusable Selections page, which lists saved tree selections in a grid and
 * lets the user create, edit and delete them. The page implements the presenter's view interfaces
 * and hands data work to an xcPermsMgrCtrlr built in Page_Init, so Page_Init must run before
 * Page_Load and before any handler that uses ctrlr. A multiview switches between the grid view and
 * an edit view. Grid commands fill the edit view's tree picker and text fields through
 * setupEditScreen, and the save button reads them back into the Reusable* properties before
 * validating and saving through the controller. After a save or cancel the fields are reset, the
 * grid view is shown again and the grid data source is dropped so NeedDataSource reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using ARX = Belvovan.AdminBridge.Logic;
using xcAdminResources = Belvovan.CommonCore.xcAdminResources;
using xcPresenter = cpPresenter;
using CL = Belvovan.Lib;
using SPA = Belvovan.SPAccessAdmin.SPAccessA;
using Logic = xcAdmin.Logic;
using CP = Belvovan.CPCommon;
using System.ServiceModel.Syndication;
using Telerik.Web.UI;
using System.Collections;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using galsaRio.Logic;
using Belvovan.AdminBridge.Logic;
using xcAdmin.Logic;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using System.Diagnostics.CodeAnalysis;

namespace xcAdmin
{
    /// <summary>
    /// Represents the Maintain Reusable Selection Page
    /// </summary>
    public class xcSaveSelections : xcPage, xcPresenter.IView.IPermsMgrView, xcIView
    {
        /// <summary>
        /// Presenter bound to this page as its view; it is created in Page_Init and used by every
        /// handler that reads, validates, saves or deletes selections, and InitializeControls also
        /// stores the user name and id on it.
        /// </summary>
        xcPresenter.Presenter.xcPermsMgrCtrlr ctrlr;

        protected RadAjaxManager RadAjaxManager1;
        protected UpdatePanel updMain;
        protected UpdateProgress UpdateProgress1;
        protected xcMultiView mvSelections;
        protected xcView vwSelectionGrid;
        protected xcPanel pnlSelections;
        protected xcLabel lblSavedSelectionDescrption;
        protected UpdatePanel updSelectScope;
        protected xcGrid grdReusableSelections;
        protected xcView vwSelectionEdit;
        protected UpdatePanel updEdit;
        protected xcButton btnSaveSelection;
        protected xcButton btnCancelSaveSelection;
        protected xcLabel lblSelectName;
        protected xcLabel lblSelectDescription;
        protected xcLabel lblSelectionScope;
        protected xcTextBox txtSaveSelection;
        protected xcTextBox txtSelectionDescription;
        protected xcRadioButton rbPublic;
        protected xcRadioButton rbPrivate;
        protected xcPanel pnlPicker;
        protected TreeBuilder SaveSelectionTree;

        /// <summary>
        /// Gets the master page
        /// </summary>
        public new xcAdminAction Master
        {
            // The cast assumes the page runs under an xcAdminAction master page.
            get { return (xcAdminAction)Page.Master; }
        }

        /// <summary>
        /// To save ReusableSelectionList
        /// </summary>
        public List<PTTreeNode> ReusableSelectionList
        {
            get
            {
                // Unlike the string properties below, this checks for a null value rather than a
                // missing key, so a stored null is also replaced by a new empty list and readers
                // such as the save handler can take Count without a null check.
                if (Properties["ReusableSelectionList"] == null)
                {
                    Properties["ReusableSelectionList"] = new List<PTTreeNode>();
                }
                return (List<PTTreeNode>)Properties["ReusableSelectionList"];
            }
            set
            {
                Properties["ReusableSelectionList"] = value;
            }
        }

        /// <summary>
        /// To save ReusableSelectionName
        /// </summary>
        public string ReusableSelectionName
        {
            get
            {
                // A missing key defaults to an empty string, so reads never return null for an
                // unset name.
                if (!Properties.ContainsKey("ReusableSelectionName"))
                {
                    Properties["ReusableSelectionName"] = "";
                }
                return (string)Properties["ReusableSelectionName"];
            }
            set
            {
                Properties["ReusableSelectionName"] = value;
            }
        }

        /// <summary>
        /// To save ReusableSelectionDescr
        /// </summary>
        public string ReusableSelectionDescr
        {
            get
            {
                if (!Properties.ContainsKey("ReusableSelectionDescr"))
                {
                    Properties["ReusableSelectionDescr"] = "";
                }
                return (string)Properties["ReusableSelectionDescr"];
            }
            set
            {
                Properties["ReusableSelectionDescr"] = value;
            }
        }

        /// <summary>
        /// To save ReusableSelectionScreen
        /// </summary>
        public string ReusableSelectionScreen
        {
            get
            {
                if (!Properties.ContainsKey("ReusableSelectionScreen"))
                {
                    Properties["ReusableSelectionScreen"] = "";
                }
                return (string)Properties["ReusableSelectionScreen"];
            }
            set
            {
                Properties["ReusableSelectionScreen"] = value;
            }
        }

        /// <summary>
        /// To save ReusableSecurityTrim
        /// </summary>
        public bool ReusableSecurityTrim
        {
            get
            {
                // Defaults to false; the save handler sets it from the Private radio button, so
                // true means Private was chosen.
                if (!Properties.ContainsKey("ReusableSecurityTrim"))
                {
                    Properties["ReusableSecurityTrim"] = false;
                }
                return (bool)Properties["ReusableSecurityTrim"];
            }
            set
            {
                Properties["ReusableSecurityTrim"] = value;
            }
        }

        /// <summary>
        /// To save ReusableSelectionKey
        /// </summary>
        public string ReusableSelectionKey
        {
            get
            {

                // Holds the CPUniqueKey of the row being edited; grdReusableSelections_ItemCommand
                // clears it for a new selection and sets it for an edit, and
                // btnSaveSelection_Click passes it to both validation and save.
                if (!Properties.ContainsKey("ReusableSelectionKey"))
                {

                    Properties["ReusableSelectionKey"] = "";

                }

                return (string)Properties["ReusableSelectionKey"];

            }
            set
            {

                Properties["ReusableSelectionKey"] = value;

            }
        }

        /// <summary>
        /// This function will occur before the page is created
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Application setup runs before the controller is built, on every request including
            // postbacks.
            Logic.MenuCommon.InitializeApplicationOnBegin();
            // The controller receives this page as its view, which is why the class implements
            // IPermsMgrView and xcIView.
            ctrlr = new xcPresenter.Presenter.xcPermsMgrCtrlr(this);
        }

        /// <summary>
        /// This function will handle all the page load events. 
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //If page is not a postback, calls PageLoad
            if (!IsPostBack)
            {
                // Menu page loading runs only on the first request; the second argument is true
                // here, while xcScheduleMaint passes false.
                Logic.MenuCommon.PageLoad(this, true);
            }

            //Initialize the view on page load.
            ctrlr.InitializeView(Page.IsPostBack);

            // The progress template is rebuilt on every request, postbacks included, and shows the
            // localized Processing text.
            UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");
        }

        /// <summary>
        /// Initializes the basic controls
        /// </summary>
        public void InitializeControls()
        {
            // User lookup, tree builder titles and modes, and the master title and help are set
            // only when the page is not a postback.
            if (!IsPostBack)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InitializeControls", galsaRio.Logic.CoreCommon.NavigationSwitch);

                //Get the information of users
                ctrlr.UserName = CoreSPCompatible.DeClaimName(SPA.GetUserName());
                // The user id is resolved from the name set on the line before, so the two
                // assignments must stay in this order.
                ctrlr.UserId = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(ctrlr.UserName);

                SaveSelectionTree.SourceTitle = xcAdminResources.AvailableItems;
                SaveSelectionTree.DestinationTitle = xcAdminResources.SelectedItems;
                SaveSelectionTree.QuickSearch.SetMode("USERMGMNT");
                SaveSelectionTree.trvTB.Mode = "USERMGMNT";

                //Set the Title and LinkButton
                Master.SetTitle("Maintain Reusable Selections");
                Master.SetHelp(Resources.Help.TabManageReusableSelection);
            }
        }

        #region Presenter Abstract Functions --------------------------------------------------
        /// <summary>
        /// To set the status bar infomation.
        /// </summary>
        /// <param name="message"></param>
        public void SetStatus(string message)
        {
        }

        /// <summary>
        /// To set the status bar infomation.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="tsTimeElapsed"></param>
        public void SetStatus(string status, TimeSpan tsTimeElapsed)
        {
            TimeSpan ts = new TimeSpan(tsTimeElapsed.Days, tsTimeElapsed.Hours, tsTimeElapsed.Minutes, tsTimeElapsed.Seconds);
        }

        /// <summary>
        /// Method for setting the state of the Permissions Task Inputs
        /// </summary>
        /// <returns></returns>
        public bool SetPermsionTaskData()
        {
            return true;
        }

        /// <summary>
        /// Returns the name and value of a control property
        /// </summary>
        /// <param name="controlname"></param>
        /// <returns>PropertyDict</returns>
        public PropertyDict GetControlValues(string controlname)
        {
            // Whatever control name is asked for, the result holds that name with empty
            // ControlValue and ControlText entries.
            PropertyDict val = new PropertyDict();
            string valControlValue = "";
            string valControlText = "";

            val.Add("ControlName", controlname);
            val.Add("ControlValue", valControlValue);
            val.Add("ControlText", valControlText);

            return val;
        }

        #endregion

        #region Page Functions
        /// <summary>
        /// Sets up the edit screen with the values of the resuable selection being editted
        /// </summary>
        /// <param name="SelectionKey"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="ispublic"></param>
        /// <param name="retXML"></param>
        protected void setupEditScreen(string SelectionKey, string name, string description, bool ispublic, string retXML)
        {
            // The result tree and target menu nodes are cleared and the tree builder panel
            // refreshed first, so nodes from a previously edited selection do not carry over into
            // this one.
            SaveSelectionTree.trvTB.cleanTree(SaveSelectionTree.trResult);
            SaveSelectionTree.ClearTargetMenuNodes();
            SaveSelectionTree.updTreeBuilder.Update();

            // The quick search is reset to the FARM top type before any saved nodes are loaded.
            SaveSelectionTree.QuickSearch.TopType = "FARM";
            SaveSelectionTree.QuickSearch.TopGuid = "a";

            // A new selection passes empty XML and leaves the tree empty; for an edit the stored
            // XML is turned back into nodes, all roots are added first, and then each node is
            // added along with the children fetched for the picker from the tree's CPURL.
            if (!string.IsNullOrEmpty(retXML))
            {
                List<PTTreeNode> selectionList = ctrlr.DeserializeSaveSelectionXml(retXML);
                Logic.MenuCommon.AddRootNodes(SaveSelectionTree.trResult, SaveSelectionTree.trvTB, selectionList);

                foreach (PTTreeNode selection in selectionList)
                {
                    List<PTTreeNode> children = ARX.CommonProcessing.SelectionCommonA.GetNode4Picker(SaveSelectionTree.trvTB.CPURL, selection);
                    Logic.MenuCommon.AddNode(selection, SaveSelectionTree.trResult, SaveSelectionTree.trvTB, children);
                }
            }
            // Search results are hidden and the tree resized once loading is done.
            SaveSelectionTree.QuickSearch.ShowResults(false);

            SaveSelectionTree.Resize();

            this.txtSaveSelection.Text = name;
            this.txtSelectionDescription.Text = description;
            // Exactly one scope button ends up checked: ispublic true checks Public, false checks
            // Private.
            this.rbPublic.Checked = ispublic;
            this.rbPrivate.Checked = !ispublic;

            updSelectScope.Update();
        }

        /// <summary>
        /// Returns Page Specific errors for use by the validation summary
        /// </summary>
        public Dictionary<string, string> GetPageErrorMessages()
        {
            // Each entry maps a validation key to its text from the page's local resources, read
            // fresh on every call.
            return new Dictionary<string, string> { { "EnterTemplateNameError", GetLocalResourceObject("EnterTemplateNameError").ToString() },
                { "EnterTemplateDescriptionError", GetLocalResourceObject("EnterTemplateDescriptionError").ToString() },
                { "EnterEndUserDescriptionError", GetLocalResourceObject("EnterEndUserDescriptionError").ToString() },
                { "SelectTemplateTypeError", GetLocalResourceObject("SelectTemplateTypeError").ToString() },
                { "SelectBaseSharePointTemplateError", GetLocalResourceObject("SelectBaseSharePointTemplateError").ToString() },
                { "DuplicateTemplateNameError", GetLocalResourceObject("DuplicateTemplateNameError").ToString() }
            };
        }

        /// <summary>
        /// Event handle for canceling an update of an existing selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSaveCancel_Click(object sender, EventArgs e)
        {
            // Discards the edit without calling the controller, restoring the defaults of empty
            // name and description with Public checked before returning to the grid.
            this.txtSaveSelection.Text = "";
            this.txtSelectionDescription.Text = "";
            this.rbPublic.Checked = true;
            this.rbPrivate.Checked = false;
            mvSelections.SetActiveView(vwSelectionGrid);
            // Clearing DataSource before Rebind makes the grid raise NeedDataSource and reload the
            // list from the controller.
            grdReusableSelections.DataSource = null;
            grdReusableSelections.Rebind();
            updMain.Update();
        }

        /// <summary>
        /// Displays the result of an operation to the user in the telrik alert window
        /// </summary>
        /// <param name="title">Title of the results</param>
        /// <param name="message">message relating to the results</param>
        /// <param name="alertType">the type of result(icon to display)</param>
        /// <param name="oWidth">width of the telrik dialog</param>
        /// <param name="oHeight">height of the telrik dialog</param>
        void ShowMessage(string title, string message, CL.xcPageProto.AlertType alertType = xcPageProto.AlertType.Information, int oWidth = 0, int oHeight = 0)
        {
            StringBuilder sb = new StringBuilder();
            // An empty title leaves only the fixed prefix; any other title is appended after that
            // prefix and a colon.
            string internalTitle = title != "" ? "ControlPoint: " + title : "ControlPoint";

            if (Page.IsPostBack)
            {
                sb.Append("<script language='javascript'>");
            }

            // The alert type's integer value is appended to an icon class name that the script
            // later adds to the popup's className; the leading space keeps it a separate CSS
            // class, so a value of 2 adds ' icon2'.
            sb.Append("var imageId = ' icon");
            sb.Append(((int)alertType).ToString());
            sb.Append("';");
            sb.Append("var oWnd = radalert('");
            sb.Append(message);
            sb.Append("',");
            // The width and height, 0 by default, are passed straight to radalert as its size
            // arguments.
            sb.Append(oWidth);
            sb.Append(",");
            sb.Append(oHeight);
            sb.Append(",'");
            sb.Append(internalTitle);
            sb.Append("');");
            sb.Append("var popupElement = oWnd.get_popupElement();");
            sb.Append("popupElement.className = popupElement.className + imageId;");
            sb.Append("</script>");

            string javascript = sb.ToString();

            // The fixed key alertCustom means only one such block is registered per request, and
            // the final false tells ScriptManager not to add script tags of its own.
            ScriptManager.RegisterClientScriptBlock(Page, typeof(System.Web.UI.Page), "alertCustom", javascript, false);
        }

        /// <summary>
        /// Saves the selection selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSaveSelection_Click(object sender, EventArgs e)
        {
            string errorMessage = "";

            // The tree selection and form fields are copied into the properties first, so the
            // checks, validation and save all work on the same values.
            ReusableSelectionList = SaveSelectionTree.trvTB.GetPickerSelection(SaveSelectionTree.trResult);
            ReusableSelectionName = this.txtSaveSelection.Text;
            ReusableSelectionDescr = this.txtSelectionDescription.Text;
            // ReusableSecurityTrim is true exactly when Private is checked.
            ReusableSecurityTrim = this.rbPrivate.Checked;

            if (ReusableSelectionList.Count == 0)
            {
                errorMessage = xcAdminResources.YourSelectionIsNotValid;
            }
            // Both checks run and the later one wins: with no nodes and a blank name the user sees
            // the name message, not the selection message.
            if (ReusableSelectionName.Trim() == "")
            {
                errorMessage = xcAdminResources.NothingSelectedInNameListSettings;
            }

            // On a local error the alert is shown, the scope panel refreshed, and nothing is sent
            // to the controller.
            if (errorMessage != "")
            {
                ShowMessage("Save Selection", errorMessage, CL.xcPageProto.AlertType.Attention);
                updSelectScope.Update();
                return;
            }

            // Any message returned by the controller stops the save here; only the first one is
            // shown.
            List<string> errors = ctrlr.ValidateSaveSelection(ReusableSelectionName, ReusableSelectionList, ReusableSelectionDescr, ReusableSecurityTrim, ReusableSelectionKey);

            if (errors.Count > 0)
            {
                // The message is shown in a radconfirm dialog whose answer goes to the client
                // function confirmSaveSelectionCallBackFn.
                string JSHandler = "radconfirm('" + errors[0].ToString() + "',confirmSaveSelectionCallBackFn);";
                // With addScriptTags set to true the call is wrapped in script tags and runs once
                // the page or partial update has loaded.
                ScriptManager.RegisterStartupScript(btnSaveSelection, typeof(xcButton), "Confirm Save Reusable Selection", JSHandler, true);

                updSelectScope.Update();
                return;
            }

            // Reached only when the local checks and the controller validation both pass; the
            // current key and ctrlr.UserName are passed along with the selection.
            ctrlr.SaveSelectionToSPList(ReusableSelectionName, ReusableSelectionList, ReusableSelectionDescr, ReusableSecurityTrim, ctrlr.UserName, ReusableSelectionKey);

            // Same reset as the cancel handler, so the form is empty and Public for the next
            // insert and the grid reloads with the saved entry.
            this.txtSaveSelection.Text = "";
            this.txtSelectionDescription.Text = "";
            this.rbPublic.Checked = true;
            this.rbPrivate.Checked = false;
            mvSelections.SetActiveView(vwSelectionGrid);
            grdReusableSelections.DataSource = null;
            grdReusableSelections.Rebind();

            updMain.Update();
        }

        /// <summary>
        /// Gets the list of selections from the database and populates the grid control
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // The grid calls this whenever it needs data, including after the Rebind calls in the
            // save, cancel and delete paths, so the list is read again from the controller each
            // time.
            grdReusableSelections.DataSource = ctrlr.GetSavedSelectionList();
        }

        /// <summary>
        /// Handles the grid item sort command
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_SortCommand(object source, GridSortCommandEventArgs e)
        {
            // Only the panel is refreshed here; the sort itself is left to the grid.
            updSelectScope.Update();
        }

        /// <summary>
        /// Handle the telrad tool bar commands
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_ItemCommand(object source, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case RadGrid.InitInsertCommandName:
                case RadGrid.EditSelectedCommandName:
                    {
                        // Cancelling the command stops the grid from opening its own insert or
                        // edit form, because the page's edit view is shown instead.
                        e.Canceled = true;
                        string name = "";
                        string description = "";
                        bool ispublic = true;
                        // For a new selection the key and fields start empty and the scope public,
                        // so setupEditScreen gets empty XML and leaves the tree empty.
                        ReusableSelectionKey = "";
                        string xmlResult = "";
                        if (e.CommandName == RadGrid.EditSelectedCommandName)
                        {
                            // Edit reads the first selected row; EnableDisableToolBar enables the
                            // Edit button only when exactly one row is selected.
                            GridDataItem item = (GridDataItem)grdReusableSelections.SelectedItems[0];
                            ReusableSelectionKey = item["CPUniqueKey"].Text;

                            Hashtable newValues = new Hashtable();
                            // ExtractValuesFromItem copies the row's column values into the
                            // hashtable keyed by column name.
                            e.Item.OwnerTableView.ExtractValuesFromItem(newValues, item);
                            name = (newValues["SelectionName"].xc2string());
                            description = (newValues["Description"].xc2string());
                            // If the text does not parse as a bool, TryParse sets ispublic to
                            // false and the selection opens as Private; for example, the text True
                            // parses to true and opens as Public.
                            Boolean.TryParse(newValues["PublicSelection"].ToString(), out ispublic);
                            xmlResult = (newValues["SelectionXML"].xc2string());
                        }

                        setupEditScreen(ReusableSelectionKey, name, description, ispublic, xmlResult);
                        mvSelections.SetActiveView(vwSelectionEdit);
                        updMain.Update();
                        break;
                    }

                case "DeleteSelectedTemplate":
                    // With nothing selected the command does nothing; otherwise the keys are
                    // collected into a list first and each is deleted in turn before one rebind.
                    if (grdReusableSelections.SelectedItems.Count > 0)
                    {
                        foreach (string key in grdReusableSelections.SelectedItems.Cast<GridDataItem>().Select(row => row["CPUniqueKey"].Text).ToList())
                        {
                            ctrlr.DeleteSavedSelection(key);
                        }
                        // Rebind makes the grid fetch the list again through NeedDataSource.
                        grdReusableSelections.Rebind();
                        updMain.Update();
                    }
                    break;

                case "RowClick":
                    // A row click refreshes the main panel only when the clicked item is a data
                    // row.
                    if (e.Item is GridDataItem)
                    {
                        updMain.Update();
                    }
                    break;
            }
        }

        /// <summary>
        /// Take care of the page size change
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_PageSizeChanged(object source, Telerik.Web.UI.GridPageSizeChangedEventArgs e)
        {
            updSelectScope.Update();
            // A page size below 1 is rejected by cancelling the change; the panel is refreshed
            // either way.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }

        /// <summary>
        /// Handles the Page Index Changed event for the grid
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_PageIndexChanged(object source, Telerik.Web.UI.GridPageChangedEventArgs e)
        {
            updSelectScope.Update();
        }

        /// <summary>
        /// Handles the Selected Index changed event for the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handle the grid delete command
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void grdReusableSelections_DeleteCommand(object source, GridCommandEventArgs e)
        {
            GridDataItem item = (GridDataItem)e.Item;

            // The key is read from the table view's data keys by row index, unlike the toolbar
            // delete, which reads the CPUniqueKey cell text.
            string key = item.OwnerTableView.DataKeyValues[item.ItemIndex]["CPUniqueKey"].ToString();
            ctrlr.DeleteSavedSelection(key);
            grdReusableSelections.Rebind();
            updSelectScope.Update();
        }

        /// <summary>
        /// Event handler for selecting or deselecting a given row in the selection grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ToggleRowSelection(object sender, EventArgs e)
        {
            ((sender as CheckBox).NamingContainer as GridDataItem).Selected = (sender as CheckBox).Checked;
            // The header box stays checked only while every row box is checked; one unchecked row
            // clears it, and with no rows it ends up checked.
            bool checkHeader = true;
            int nrOfSelected = 0;
            foreach (GridDataItem item in grdReusableSelections.MasterTableView.Items)
            {
                if ((item.FindControl("chkRowSelect") as CheckBox).Checked)
                {
                    nrOfSelected = nrOfSelected + 1;
                }
                else
                {
                    checkHeader = false;
                }
            }

            ((grdReusableSelections.MasterTableView.GetItems(Telerik.Web.UI.GridItemType.Header)[0] as GridHeaderItem).FindControl("chkHeaderSelect")
            as CheckBox).Checked = checkHeader;

            // Edit and Delete availability is recomputed from the new selection.
            EnableDisableToolBar();
        }

        /// <summary>
        /// Event handler for selecting or deselecting all the rows in the selection grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // Checking the header checks and selects every row in the master table's items;
            // unchecking clears them all.
            CheckBox chkHeaderSelect = sender as CheckBox;
            int nrOfSelected = 0;
            foreach (GridDataItem item in grdReusableSelections.MasterTableView.Items)
            {
                if (chkHeaderSelect.Checked)
                {
                    nrOfSelected = nrOfSelected + 1;
                }
                (item.FindControl("chkRowSelect") as CheckBox).Checked = chkHeaderSelect.Checked;
                item.Selected = chkHeaderSelect.Checked;
            }
            EnableDisableToolBar();
        }

        /// <summary>
        /// Event handler for enables or disables the top action toolbar. 
        /// </summary>
        protected void EnableDisableToolBar()
        {
            // Edit needs exactly one selected row because the edit handler reads only the first,
            // while Delete needs at least one; two selected rows enable Delete but not Edit.
            Control commandItem = grdReusableSelections.MasterTableView.GetItems(GridItemType.CommandItem)[0] as GridCommandItem;
            (commandItem.FindControl("btnEdit") as RadButton).Enabled = grdReusableSelections.SelectedItems.Count == 1;
            (commandItem.FindControl("btnDelete") as RadButton).Enabled = (grdReusableSelections.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Event handler for edit or save toolbar options when save panel is on display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // A null argument does nothing; otherwise only the text before the first comma is used
            // as the command.
            if (e.Argument != null)
            {
                string commandArg = (e.Argument.Split(','))[0];

                switch (commandArg)
                {
                    // Every command, Save or any other, just refreshes the edit panel.
                    case "Save":
                    default:
                        updEdit.Update();
                        break;
                }
            }
        }

        #endregion
    }
}
