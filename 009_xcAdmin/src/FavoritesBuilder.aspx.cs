/*
 * Lets a user edit a tree of menu items in one of two modes kept in ViewState: "V" edits the
 * current user's personal favorites, which are loaded from and saved back to per-user personal
 * info, while "M" lets a user who passes the menu-edit check pick a stored custom menu in a grid
 * and edit and save it to a library. Page_Load reads Mode and Title from the query string on the
 * first request, fills the source drop-down through PopulateLists, and then either loads the
 * favorites document or checks menu-editing rights. The XML document being edited is kept in
 * Properties under TreeProp and bound into TreeBuilder1's result tree. Adding or editing a node
 * opens a client dialog through CallProperties, and the dialog's pipe-separated reply comes back
 * through the AJAX manager to UpdateEdit, where isNewNode chooses between changing the selected
 * node and inserting a child under it. Grid events keep MenuId and TargetMenu in step with the
 * custom menu chosen in the grid.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Telerik.Web.UI;

using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic;

using galsaRio.Logic;
using xcAdmin.Logic;

namespace xcAdmin
{
    public partial class FavoritesBuilder : xcPage
    {
        #region State Properties

        /// <summary>
        /// Kept in ViewState so it survives postbacks; the first read stores an empty string, so
        /// the cast never sees null.
        /// </summary>
        public string SelectedTreeValue
        {
            get
            {
                if (this.ViewState["SelectedTreeValue"] == null)
                {
                    this.ViewState["SelectedTreeValue"] = "";
                }
                return (string)this.ViewState["SelectedTreeValue"];
            }
            set
            {
                this.ViewState["SelectedTreeValue"] = value;
            }
        }

        /// <summary>
        /// Set to true by the Add button and to false by the Update button before the item dialog
        /// opens. The dialog's reply arrives on a later postback, so the flag lives in ViewState.
        /// UpdateEdit(List) reads it and resets it after a successful edit or insert.
        /// </summary>
        public bool isNewNode
        {
            get
            {
                if (this.ViewState["isNewNode"] == null)
                {
                    this.ViewState["isNewNode"] = false;
                }
                return (bool)this.ViewState["isNewNode"];
            }
            set
            {
                this.ViewState["isNewNode"] = value;
            }
        }

        /// <summary>
        /// Page mode, where "V" edits favorites and "M" edits custom menus. The getter falls back
        /// to "M", but on the first request Page_Load sets "V" unless the query string supplies
        /// another value.
        /// </summary>
        public string Mode
        {
            get
            {
                if (this.ViewState["Mode"] == null)
                {
                    this.ViewState["Mode"] = "M";
                }
                return (string)this.ViewState["Mode"];
            }
            set
            {
                this.ViewState["Mode"] = value;
            }
        }

        /// <summary>
        /// Id of the custom menu last inserted or updated, or -1 for none. grdMenus_PreRender uses
        /// it to reselect that row after the grid rebinds.
        /// </summary>
        public int MenuId
        {
            get
            {
                if (this.ViewState["MenuId"] == null)
                {
                    this.ViewState["MenuId"] = -1;
                }
                return (int)this.ViewState["MenuId"];
            }
            set
            {
                this.ViewState["MenuId"] = value;
            }
        }

        /// <summary>
        /// Target column of the custom menu selected in the grid. PopulateLists in a "C" mode uses
        /// it as the only file filter, and CallProperties passes it to the item dialog as BaseMenu.
        /// </summary>
        public string TargetMenu
        {
            get
            {
                if (this.ViewState["TargetMenu"] == null)
                {
                    this.ViewState["TargetMenu"] = "";
                }
                return this.ViewState["TargetMenu"].ToString();
            }
            set
            {
                this.ViewState["TargetMenu"] = value;
            }
        }

        /// <summary>
        /// Menu types collected when PopulateLists runs in "I" mode, which happens only on the
        /// first request. grdMenus_ItemDataBound fills each edit row's type drop-down from this
        /// list, so it must survive postbacks in ViewState.
        /// </summary>
        public List<string> MenuTypes
        {
            get
            {
                if (this.ViewState["MenuTypes"] == null)
                {
                    this.ViewState["MenuTypes"] = new List<string>();
                }
                return (List<string>)this.ViewState["MenuTypes"];
            }
            set
            {
                this.ViewState["MenuTypes"] = value;
            }
        }
        #endregion

        /// <summary>
        /// Key under which the XmlDocument being edited is kept in Properties. populateTreeFromXML
        /// is given this key rather than the document, and UpdateEdit(bool) reads the document back
        /// through it.
        /// </summary>
        protected const string TreeProp = "TREESTORAGE";
        /// <summary>
        /// Default file filters that PopulateLists uses whenever its mode does not end in "C".
        /// </summary>
        protected string[] sFilters = new string[] { "tools", "managecp" };

        /// <summary>
        /// The one-time setup runs only on the first request. The progress template and the two
        /// TreeBuilder1 handlers are attached on every request, because event handlers wired in
        /// code are not kept across postbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            MenuCommon.PageLoad(this, false);

            if (!IsPostBack)
            {
                // Favorites mode is the default, and a Mode query value overrides it. A value
                // other than "V" or "M" falls to the default case below and gets neither setup.
                Mode = "V";
                string pageTitle = null;
                if (Request.QueryString["Mode"] != null)
                {
                    Mode = Request.QueryString["Mode"];
                }
                if (Request.QueryString["Title"] != null)
                {
                    // The caller-supplied title is HTML-encoded before it reaches the master page.
                    // Without a Title parameter the master page receives null.
                    pageTitle = Microsoft.Security.Application.Encoder.HtmlEncode(Request.QueryString["Title"]);
                }

                Master.SetTitle(pageTitle);
                TreeBuilder1.Resize();
                if (Mode == "M")
                {
                    TreeBuilder1.SourceTitle = "@";
                }

                // Fills the source drop-down in initial ("I") mode under elevated privileges. This
                // is the only call that also stores MenuTypes.
                xcSecurity.RunWithElevatedPrivileges(() => PopulateLists("I"));

                switch (Mode)
                {
                    case "V":
                        Title = pageTitle = xcAdminResources.FavoritesMaint;

                        XmlDocument doc = null;
                        string user = SPAccessC.GetUserName();
                        // Any exception while reading the stored favorites is logged as a warning
                        // and treated like a missing document, so a damaged store starts over with
                        // a fresh tree instead of failing the page.
                        try
                        {
                            doc = quaveRex.Logic.CommonProcessing.CommonC.GetPersonalInfo(user, "FAVORITES");
                        }
                        catch
                        {
                            TreeBuilder1.trvTB.WriteTrace(System.Diagnostics.TraceLevel.Warning, "User's " + SPAccessC.GetUserName() + " favorites menu got corrupted. Start anew.");
                        }

                        // With no stored favorites, a new document holding a single root folder is
                        // built. Its link reopens this page in favorites mode.
                        if (doc == null)
                        {
                            doc = new XmlDocument();
                            int iNodeId = 0;
                            XmlElement root = TreeBuilder1.trvTB.createXMLNode(doc, false, xcAdminResources.Favorites, "FavoritesBuilder.aspx?Mode=V&Title=" + xcAdminResources.FavoritesMaint, "FOLDER", System.Guid.Empty, -1, "", null, ref iNodeId);
                            root.SetAttribute("image", "images/Favorites.gif");
                            doc.AppendChild(root);
                        }

                        // The document must be stored under TreeProp before binding, because
                        // populateTreeFromXML looks it up by that key.
                        Properties[TreeProp] = doc;
                        TreeBuilder1.trvTB.populateTreeFromXML(TreeBuilder1.trResult, TreeProp, false, true, false);
                        TreeBuilder1.DestinationTitle = xcAdminResources.FavoritesMenu;

                        // Saving a custom menu does not apply to favorites, and the menu grid
                        // panel is hidden. Add and Update are enabled from the start because the
                        // favorites tree is already loaded.
                        btnSaveMenu.Visible = false;

                        Master.SetHelp(Resources.Help.FavoritesBuilder);
                        pnlMenu.Visible = false;
                        btnRealAdd.Enabled = true;
                        btnUpdate.Enabled = true;

                        break;

                    case "M":
                        btnSave.Visible = false;

                        bool CanUserEditMenus = true;
                        // Any exception from the rights check counts as having no rights.
                        try
                        {
                            CanUserEditMenus = SPAccessA.CanUserEditMenus("ControlPoint Menus");
                        }
                        catch (Exception)
                        {
                            CanUserEditMenus = false;
                        }
                        // A user without menu-edit rights gets every editing control disabled and
                        // an alert. The return also skips the build-mode setup at the end of this
                        // block.
                        if (!CanUserEditMenus)
                        {
                            pnlMenu.Visible = false;
                            ToggleNewMenuControls(false);
                            MenuCommon.PopupAlert(xcAdminResources.MENUDENIED, TreeBuilder1.btnDelete);
                            return;
                        }

                        // Editing controls stay disabled until a menu is picked in the grid.
                        // grdMenus_SelectedIndexChanged enables them once the chosen menu has a
                        // root node.
                        ToggleNewMenuControls(false);

                        TreeBuilder1.QuickSearch.ToggleTop(false);
                        Master.SetHelp(Resources.Help.MenuMaint);
                        break;

                    default:
                        break;
                }

                 // Both the quick-search panel and the result tree are switched to build mode. A
                 // user denied menu rights never reaches this.
                 TreeBuilder1.QuickSearch.SetMode("BUILD");
                 TreeBuilder1.trvTB.Mode = "BUILD";
            }
            UpdateProgress1.ProgressTemplate = new xcTemplate(" <div id=\"lblProgress\"  style=\"padding-left: 3px; padding-top: 3px; font-size: 8pt;\"  >" + xcAdminResources.Processing + " </div>");

            TreeBuilder1.trResult.NodeClick += new RadTreeViewEventHandler(trResult_NodeClick);
            TreeBuilder1.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
        }

        void QuickSearch_TreeNodeClick(object sender, EventArgs e)
        {
        }

        #region Custom Menu Functions
        /// <summary>
        /// Builds the grid's data source from the menus XML string. When the string is null or
        /// empty, it returns a DataSet with one empty table whose Id, Name, Description and Target
        /// columns match what the grid binds, so the grid shows no rows instead of failing.
        /// Otherwise DataSet.ReadXml infers the tables from the XML.
        /// </summary>
        private System.Data.DataSet PopulateMenuGrid()
        {
            string mydata = SPActions.GetCustomControlPointMenus("ControlPoint Menus");
            System.Data.DataSet ds = new System.Data.DataSet();
            if (String.IsNullOrEmpty(mydata))
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add(new System.Data.DataColumn("Id"));
                dt.Columns.Add(new System.Data.DataColumn("Name"));
                dt.Columns.Add(new System.Data.DataColumn("Description"));
                dt.Columns.Add(new System.Data.DataColumn("Target"));
                ds.Tables.Add(dt);
            }
            else
            {
                System.Xml.XmlTextReader objXMLReader = new System.Xml.XmlTextReader(new System.IO.StringReader(mydata));
                ds.ReadXml(objXMLReader);
            }

            return ds;
        }
        #endregion Custom Menu Functions

        /// <summary>
        /// Result-tree clicks reuse the selection handler, which reads the selected node from the
        /// tree itself, so it can be passed null event arguments.
        /// </summary>
        private void trResult_NodeClick(object sender, RadTreeNodeEventArgs e)
        {
            trMenu_SelectedNodeChanged(sender, null);
        }
        /// <summary>
        /// Enables or disables, as one group, every control that changes a custom menu: the save,
        /// add and update buttons, the source drop-down, and TreeBuilder1's add and delete buttons.
        /// </summary>
        public void ToggleNewMenuControls(bool blnNew)
        {
            btnSaveMenu.Enabled = blnNew;
            btnRealAdd.Enabled = blnNew;
            btnUpdate.Enabled = blnNew;
            drpMenus.Enabled = blnNew;
            TreeBuilder1.btnDelete.Enabled = blnNew;
            TreeBuilder1.btnAdd.Enabled = blnNew;
        }

        /// <summary>
        /// Loads the chosen source into the quick-search tree. "NONE" is the placeholder and does
        /// nothing. "FARM" switches quick search to its search prompt instead of loading a file.
        /// Any other value is treated as a menu file name, and a load failure shows a file-invalid
        /// alert and returns before the visuals are updated. PopulateLists also calls this handler
        /// directly with null arguments.
        /// </summary>
        protected void drpMenus_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (drpMenus.SelectedIndex >= 0)
            {
                if (drpMenus.SelectedItem.Value == "NONE")
                {
                    return;
                }

                var actionObj = new Actions(this, TreeBuilder1.QuickSearch.trv);

                if (drpMenus.SelectedItem.Value != "FARM")
                {
                    try
                    {
                        XmlDocument doc = TreeBuilder1.QuickSearch.trv.populateTreeFromXML(TreeBuilder1.QuickSearch.tvQS, drpMenus.SelectedItem.Value);
                        TreeBuilder1.QuickSearch.ShowResults(doc, true);
                    }
                    catch (Exception)
                    {
                        MenuCommon.PopupAlert(string.Format(xcAdminResources.FILEINVALID, drpMenus.SelectedItem.Value), TreeBuilder1.btnDelete);
                        TreeBuilder1.Refresh4Popup();
                        return;
                    }

                    TreeBuilder1.QuickSearch.ToggleTop(false);
                    TreeBuilder1.QuickSearch.setTopTitle(drpMenus.SelectedItem.Text, "");
                }
                else
                {
                    TreeBuilder1.QuickSearch.ShowResults(false);
                    TreeBuilder1.QuickSearch.ToggleTop(true);
                    TreeBuilder1.QuickSearch.setTopTitle(xcAdminResources.ClickSearch, "HintWatermark");
                }
                TreeBuilder1.QuickSearch.UpdateVisuals();
            }
        }

        /// <summary>
        /// Update is available for any selected node, but Add is enabled only when the node's
        /// target contains FOLDER or ROOT in any letter case. For example, a target of "folder"
        /// enables Add, while a page target leaves it disabled.
        /// </summary>
        protected void trMenu_SelectedNodeChanged(object sender, EventArgs e)
        {
            btnRealAdd.Enabled = false;
            btnUpdate.Enabled = true;

            RadTreeNode selectednode = TreeBuilder1.trResult.SelectedNode;
            if (selectednode.Target.ToUpper().Contains("FOLDER") || selectednode.Target.ToUpper().Contains("ROOT"))
            {
                btnRealAdd.Enabled = true;
            }

            // The buttons sit in their own update panel, which must be refreshed for the new
            // enabled states to reach the browser during a partial postback.
            this.updSaveButtons.Update();
        }

        /// <summary>
        /// Marks the pending dialog reply as an edit of the selected node, then opens the dialog
        /// prefilled with that node's values.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            this.isNewNode = false;

            this.CallProperties();
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Marks the pending dialog reply as a new child of the selected node, then opens an empty
        /// dialog.
        /// </summary>
        protected void btnRealAdd_Click(object sender, EventArgs e)
        {
            this.isNewNode = true;

            this.CallProperties(true);
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds XML from the result tree and stores it as the current user's favorites. It then
        /// registers a script that calls refreshFavorites on the parent window, so the surrounding
        /// page can show the change.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // save new personal info
            quaveRex.Logic.CommonProcessing.CommonC.SetPersonalInfo(TreeBuilder1.trvTB.RebuildXmlTree(TreeBuilder1.trResult), SPAccessC.GetUserName(), "", null, "FAVORITES");

            string script = "parent.refreshFavorites();";
            ScriptManager.RegisterClientScriptBlock(this.btnSave,
                  typeof(xcButton), "refreshFavorites", script, true);

            this.UpdatePanel2.Update();
        }

        /// <summary>
        /// Writes the rebuilt tree to the menu library under the menu item id held by the tree
        /// control, then confirms with an alert.
        /// </summary>
        protected void btnSaveMenu_Click(object sender, EventArgs e)
        {
            SPAccessA.SaveMenuDocToLibrary(TreeBuilder1.trvTB.RebuildXmlTree(TreeBuilder1.trResult), TreeBuilder1.trvTB.iMenuItemId);
            MenuCommon.PopupAlert(xcAdminResources.MenuSaved, TreeBuilder1.btnDelete);
            UpdatePanel2.Update();
        }
        protected void btnGoToList_Click(object sender, EventArgs e)
        {
            Response.Redirect("/ControlPoint%20Menus/Forms/Custom%20Menus.aspx");
        }
        /// <summary>
        /// Refills the source list for the current TargetMenu, then clears the quick-search tree
        /// and its title so results from the previous source do not remain.
        /// </summary>
        protected void drpBelvovanType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.PopulateLists("C");
            TreeBuilder1.QuickSearch.tvQS.Nodes.Clear();
            TreeBuilder1.QuickSearch.setTopTitle("", "");

            this.UpdatePanel2.Update();
        }

        /// <summary>
        /// Checks that name, description and type are all non-empty, then saves the entry through
        /// SaveMenuItemToLibrary, which fills id by reference. A missing type gets its own message,
        /// and any other missing field gets the general one; for example, name "Sales", an empty
        /// description and type "Tools" show EnterMenuData. When the save returns false, the entry
        /// is reported as an existing menu. The method returns true only after a successful save,
        /// and any exception from the save reaches the caller.
        /// </summary>
        protected bool ValidateMenuData(string name, string descr, string type, ref int id)
        {
            string message = "";

            if (name == "" || descr == "" || type == "")
            {
                if (type == "")
                {
                    message = xcAdminResources.EnterTargetMenu;
                }
                else
                {
                    message = xcAdminResources.EnterMenuData;
                }
            }

            if (!String.IsNullOrEmpty(message))
            {
                MenuCommon.ShowMessage(pnlMenu, "", message, UpdatePanel2, MsgImageType.OK);
                return false;
            }

            if (message == "" && !SPAccessA.SaveMenuItemToLibrary(name, descr, type, ref id))
            {
                message = xcAdminResources.MenuExists;
                MenuCommon.ShowMessage(pnlMenu, "", message, UpdatePanel2, MsgImageType.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// On the grid's command row, when isPureSP is set, the go-to-list link is rebuilt against
        /// the site URL farm property. The site's trailing slash is removed, and everything in the
        /// link before its last slash is dropped. For example, site "S/" and link "A/B/List.aspx"
        /// give "S/List.aspx", while a link with no slash is appended whole.
        /// </summary>
        protected void grdMenus_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridCommandItem && galsaRio.Logic.CoreCommon.isPureSP)
            {
                string CPSite = SPAccessC.GetFarmProperty("ControlPointSiteURL");
                if (CPSite.EndsWith("/"))
                {
                    CPSite = CPSite.Substring(0, CPSite.Length - 1);
                }
                RadButton lnkGoToList = (RadButton)(e.Item as GridCommandItem).FindControl("lnkGoToList");
                string NavigateUrl = lnkGoToList.NavigateUrl;
                int nPosition = NavigateUrl.LastIndexOf("/");
                if (nPosition >= 0)
                {
                    NavigateUrl = NavigateUrl.Substring(nPosition);
                }
                lnkGoToList.NavigateUrl = CPSite + NavigateUrl;
            }
        }

        /// <summary>
        /// Runs only for rows in edit mode. The type drop-down is rebuilt as a Select entry
        /// followed by every entry of MenuTypes. Insert rows start with empty text boxes and a
        /// selectable type. Existing rows show their stored Target with the type locked, so an edit
        /// cannot change a menu's type.
        /// </summary>
        protected void grdMenus_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = (GridEditableItem)e.Item;
                item.FindControl("lblCreate");
                xcTextBox txtFile = item.FindControl("txtNewFile") as xcTextBox;
                xcTextBox txtDescr = item.FindControl("txtDescription") as xcTextBox;
                xcDropDownList ddTarget = item.FindControl("drpBelvovanType") as xcDropDownList;

                ddTarget.Items.Clear();
                ddTarget.Items.Add(new RadComboBoxItem(xcAdminResources.Select, xcAdminResources.Select));
                if (MenuTypes.Count > 0)
                {
                    MenuTypes.ForEach(delegate(string menuitem)
                    {
                        ddTarget.Items.Add(new RadComboBoxItem(menuitem, menuitem));
                    });
                }

                if (e.Item is GridEditFormInsertItem || e.Item is GridDataInsertItem)
                {
                    txtFile.Text = "";
                    txtDescr.Text = "";
                    ddTarget.Enabled = true;
                }
                else
                {
                    ddTarget.Enabled = false;
                    ddTarget.SelectedValue = DataBinder.Eval(e.Item.DataItem, "Target").ToString();
                }
            }
        }

        /// <summary>
        /// SelectMenuGridItem ignores -1, so this only acts after an insert or update has set
        /// MenuId.
        /// </summary>
        protected void grdMenus_PreRender(object sender, EventArgs e)
        {
            RadGrid grdMenus = sender as RadGrid;
            if (grdMenus.MasterTableView.Items.Count > 0 && grdMenus.SelectedIndexes.Count == 0)
            {
                // this is the grid view re-association after earlier postbacks
                SelectMenuGridItem(MenuId);
            }
        }
        /// <summary>
        /// Deletes the row's menu by its Id data key and rebinds. It then clears the builder and
        /// resets MenuId, so nothing still points at the deleted menu.
        /// </summary>
        protected void grdMenus_DeleteCommand(object source, GridCommandEventArgs e)
        {
            int id = Convert.ToInt32((e.Item as GridDataItem).OwnerTableView.DataKeyValues[e.Item.ItemIndex]["Id"].ToString());
            SPAccessA.DeleteMenuItemFromLibrary(id);
            grdMenus.Rebind();
            ClearTreeBuilder();
            MenuId = -1;
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Reads the edit row's fields and saves them through ValidateMenuData with the row's
        /// existing Id. On success MenuId records the id, so PreRender reselects the row. On a
        /// validation failure or an exception the command is cancelled, so the grid does not leave
        /// edit mode.
        /// </summary>
        protected void grdMenus_UpdateCommand(object source, GridCommandEventArgs e)
        {
            GridEditableItem editedItem = e.Item as GridEditableItem;
            int id = Convert.ToInt32((editedItem.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["Id"].ToString()));

            xcTextBox txtFile = editedItem.FindControl("txtNewFile") as xcTextBox;
            xcTextBox txtDescr = editedItem.FindControl("txtDescription") as xcTextBox;
            xcDropDownList ddTarget = editedItem.FindControl("drpBelvovanType") as xcDropDownList;
            string name = txtFile.Text;
            string descr = txtDescr.Text;
            string type = ddTarget.SelectedValue.ToString();
            try
            {
                if (ValidateMenuData(name, descr, type, ref id))
                {
                    MenuId = id;
                    grdMenus.Rebind();
                    UpdatePanel2.Update();
                }
                else
                {
                    e.Canceled = true;
                }
            }
            catch (Exception ex2)
            {
                MenuCommon.ShowMessage(pnlMenu, "", "Unable to update Menu. Reason: " + ex2.Message, UpdatePanel2, MsgImageType.OK);
                e.Canceled = true;
            }
        }

        /// <summary>
        /// Follows the same flow as the update command, but id starts at -1 so the save creates a
        /// new entry and reports its id back. The error message text is the same as for update.
        /// </summary>
        protected void grdMenus_InsertCommand(object source, GridCommandEventArgs e)
        {
            Control item = e.Item as GridEditableItem;

            xcTextBox txtFile = item.FindControl("txtNewFile") as xcTextBox;
            xcTextBox txtDescr = item.FindControl("txtDescription") as xcTextBox;
            xcDropDownList ddTarget = item.FindControl("drpBelvovanType") as xcDropDownList;
            string name = txtFile.Text;
            string descr = txtDescr.Text;
            string type = ddTarget.SelectedValue.ToString();
            try
            {
                int id = -1;
                if (ValidateMenuData(name, descr, type, ref id))
                {
                    MenuId = id;
                    grdMenus.Rebind();
                    UpdatePanel2.Update();
                }
                else
                {
                    e.Canceled = true;
                }
            }
            catch (Exception ex2)
            {
                MenuCommon.ShowMessage(pnlMenu, "", "Unable to update Menu. Reason: " + ex2.Message, UpdatePanel2, MsgImageType.OK);
                e.Canceled = true;
            }
        }

        /// <summary>
        /// The grid raises this whenever it needs data, including after each Rebind, so the menu
        /// list is read again from storage every time.
        /// </summary>
        protected void grdMenus_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            grdMenus.DataSource = PopulateMenuGrid();
        }

        protected void grdMenus_SortCommand(object source, GridSortCommandEventArgs e)
        {
            UpdatePanel2.Update();
        }

        protected void grdMenus_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            UpdatePanel2.Update();
            // A page size below 1 is rejected by cancelling the change.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }

        protected void grdMenus_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Loads the menu chosen in the grid into the result tree. Editing controls are disabled
        /// and TargetMenu is cleared first, so a failed load leaves nothing editable. The
        /// destination title is the file name without ".xml" plus the description; for example,
        /// "Tools.xml" with "Main" gives "Tools - Main". Any exception shows a file-invalid alert
        /// and returns before UpdatePanel2 is refreshed.
        /// </summary>
        protected void grdMenus_SelectedIndexChanged(object sender, EventArgs e)
        {
            ToggleNewMenuControls(false);
            TargetMenu = "";
            var item = grdMenus.SelectedItems[0] as GridDataItem;
            if (item != null)
            {
                string file = item["Name"].Text;
                string descr = item["Description"].Text;
                TargetMenu = item["Target"].Text;

                var actionObj = new Actions(this, TreeBuilder1.QuickSearch.trv);
                try
                {
                    XmlDocument customMenuDoc = TreeBuilder1.trvTB.populateTreeFromXML(TreeBuilder1.trResult, file);
                    // An empty menu file gets a root Tools folder with target "@", which is stored
                    // and bound, so even an empty menu has an editable root.
                    if (customMenuDoc.FirstChild == null)
                    {
                        int dupint = 0;
                        XmlElement root = TreeBuilder1.trvTB.createXMLNode(customMenuDoc, false, xcAdminResources.Tools, "@", "FOLDER", System.Guid.Empty, -1, "", null, ref dupint);
                        root.SetAttribute("image", "images/Global.png");
                        customMenuDoc.AppendChild(root);
                        Properties[TreeProp] = customMenuDoc;
                        TreeBuilder1.trvTB.populateTreeFromXML(TreeBuilder1.trResult, TreeProp, false, true, false);
                    }
                    Properties[TreeProp] = customMenuDoc;
                    TreeBuilder1.DestinationTitle = file.Replace(".xml", "") + " - " + descr;

                    // Refills the source list restricted to TargetMenu, now that the value has
                    // been read from the row.
                    PopulateLists("C");

                    // Editing controls are enabled only when the tree has a root node, which is
                    // selected so that Add and Update have a target.
                    if (TreeBuilder1.trResult.Nodes.Count > 0)
                    {
                        TreeBuilder1.trResult.Nodes[0].Selected = true;
                        ToggleNewMenuControls(true);
                    }

                    TreeBuilder1.QuickSearch.tvQS.Nodes.Clear();
                    TreeBuilder1.QuickSearch.setTopTitle("", "");
                }
                catch (Exception)
                {
                    MenuCommon.PopupAlert(string.Format(xcAdminResources.FILEINVALID, file), TreeBuilder1.btnDelete);
                    TreeBuilder1.Refresh4Popup();
                    return;
                }
            }
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Opening an insert or edit form clears the builder and resets MenuId. The tree then never
        /// shows one menu while the grid edits another, and PreRender does not reselect a row
        /// during editing.
        /// </summary>
        protected void grdMenus_ItemCommand(object source, GridCommandEventArgs e)
        {
            string command = e.CommandName;
            switch (command)
            {
                case "InitInsert":
                case "Edit":
                    ClearTreeBuilder();
                    MenuId = -1;
                    e.Item.Edit = true;
                    UpdatePanel2.Update();
                    break;

                case "Cancel":
                    UpdatePanel2.Update();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Finds each grid row whose Id data key equals selectedMenuId and fires its Select
        /// command, which raises grdMenus_SelectedIndexChanged to load that menu; the drop-down and
        /// the save button are then enabled again. It does nothing for -1. If no row on the current
        /// page matches, the editing controls stay disabled.
        /// </summary>
        protected void SelectMenuGridItem(int selectedMenuId = -1)
        {
            if (selectedMenuId != -1)
            {
                ToggleNewMenuControls(false);
                for (int i = 0; i < grdMenus.Items.Count; i++)
                {
                    int nCurrentId = Convert.ToInt32(grdMenus.Items[i].GetDataKeyValue("Id").ToString());
                    if (selectedMenuId == nCurrentId)
                    {
                        this.grdMenus.Items[i].FireCommandEvent("Select", string.Empty);
                        this.drpMenus.Enabled = true;
                        this.btnSaveMenu.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the item dialog for the selected result node, or shows an alert and stops when no
        /// node is selected. The dialog mode joins INSERT or EDIT with MENU or FAV; for example,
        /// adding in favorites mode gives "INSERTFAV". For an insert, the selected node's target is
        /// sent as ParentType. For an edit, the node's target, text and url are packed into the URL
        /// through PassObjectInURL.
        /// </summary>
        protected void CallProperties(bool InsertNew = false)
        {
            if (!this.CheckSelectedNodesOnResultTree())
            {
                return;
            }

            var dict = new Dictionary<string, string>();

            RadTreeNode selectedNode = TreeBuilder1.trResult.SelectedNode;
            PTTreeNode info = TreeBuilder1.trvTB.getNodeInfo(selectedNode);
            string parentTarget = InsertNew ? selectedNode.Target : "";
            string mode = (InsertNew ? "INSERT" : "EDIT") + (Mode == "M" ? "MENU" : "FAV");

            if (!InsertNew)
            {
                dict.Add("Target", selectedNode.Target);
                dict.Add("Name", selectedNode.Text);
                dict.Add("Url", info.url);
            }

            // The placeholders take the session id, a fixed dialog title, the dialog mode, the
            // parent target and TargetMenu, in that order.
            string sURL = "MenuItemSelection.aspx?SessionId={0}&DialogTitle={1}&Mode={2}&ParentType={3}&BaseMenu={4}";
            string url = CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan() + string.Format(sURL, SessionId, "Custom menu item", mode, parentTarget, TargetMenu);
            url = MenuCommon.PassObjectInURL(dict, url);

            // The whole URL is JavaScript-encoded before it is placed inside the startup script
            // call.
            ScriptManager.RegisterStartupScript(this.btnRealAdd, typeof(xcButton),
                                                               "CustomMenuItem", "OpenMenuItemWindow(" + Microsoft.Security.Application.Encoder.JavaScriptEncode(url) + ");", true);
            this.UpdatePanel2.Update();
        }

        /// <summary>
        /// The dialog's reply arrives as a pipe-separated argument. UpdateEdit(List) uses part 1 as
        /// the name and part 2 as the target, and passes part 0 only to a new node on insert, so
        /// the reply needs at least three parts.
        /// </summary>
        protected void RadAjaxManager1_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument != null)
            {
                var result = new List<string>(e.Argument.Split('|'));
                this.UpdateEdit(result);
            }
        }

        #region TreeBuilder1 functionality

        private List<string> ItemValues(string value)
        {
            return new List<string>(value.Split('|'));
        }

        /// <summary>
        /// Refills drpMenus from the menu store. A mode ending in "C" limits the files to the
        /// lowercased TargetMenu, or to none when it is empty, and any other mode uses sFilters.
        /// Mode "T" keeps the existing items and adds no NONE placeholder. After sorting, "FARM"
        /// (favorites mode only) and then "NONE" are each inserted at the top, so NONE ends up
        /// first and FARM second.
        /// </summary>
        public void PopulateLists(string pMode)
        {
            List<string> files = new List<string>();
            if (pMode.EndsWith("C")) //if editing
            {
                if (!string.IsNullOrEmpty(TargetMenu))
                    files.Add(TargetMenu.ToLower());
            }
            else
            {
                files.AddRange(sFilters);
            }

            if (pMode != "T")
            {
                drpMenus.Items.Clear();
            }

            string selecttarget = "";
            bool blnTarget = false;

            FillDropDownsFromMenus(pMode, files, ref selecttarget, ref blnTarget);

            drpMenus.SortItems();

            if (Mode == "V")
            {
                drpMenus.Items.Insert(0, new RadComboBoxItem(xcAdminResources.Farm, "FARM"));
            }

            if (pMode != "T")
            {
                drpMenus.Items.Insert(0, new RadComboBoxItem(xcAdminResources.SelectFile, "NONE"));
            }

            // When the lookup names an item to select and blnTarget is false, that item is
            // selected and the change handler runs to load it.
            if (selecttarget != "" && !blnTarget)
            {
                RadComboBoxItem selItem = drpMenus.Items.FindItemByText(selecttarget);
                if (selItem != null)
                {
                    selItem.Selected = true;
                }
                drpMenus_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Asks SPActions for the menus that match files and collects the results into the lists
        /// passed in. On the first request in "I" mode, the Item query value is passed along as
        /// well. Only addToSel is added to drpMenus, and the type list replaces MenuTypes only in
        /// "I" mode.
        /// </summary>
        private void FillDropDownsFromMenus(string pMode, List<string> files, ref string selecttarget, ref bool blnTarget)
        {
            string item = "";
            List<string> addToMenus = new List<string>();
            List<string> addToSel = new List<string>();
            List<string> typeMenus = new List<string>();
            if (pMode == "I" && !IsPostBack && Request.QueryString["Item"] != null)
            {
                item = Request.QueryString["Item"];
            }

            SPActions.GetBelvovanMenusInfo(pMode, files, ref selecttarget, ref blnTarget, item, addToMenus, addToSel, typeMenus, Mode, "ControlPoint Menus");

            if (pMode == "I")
            {
                MenuTypes = typeMenus;
            }

            AddItemsToDropDown(addToSel, drpMenus);
        }

        /// <summary>
        /// Adds each string with the same text and value, which the handlers rely on when they read
        /// SelectedItem.Value as a file name.
        /// </summary>
        private void AddItemsToDropDown(List<string> addToMenus, xcDropDownList dd)
        {
            if (addToMenus.Count > 0)
            {
                addToMenus.ForEach(delegate(string menuitem)
                {
                    dd.Items.Add(new RadComboBoxItem(menuitem, menuitem));
                });
            }
        }

        /// <summary>
        /// Empties the quick-search tree, both titles and the result tree, and clears the target
        /// menu nodes. It then refreshes TreeBuilder1's update panel, so the change shows during a
        /// partial postback.
        /// </summary>
        private void ClearTreeBuilder()
        {
            TreeBuilder1.QuickSearch.tvQS.Nodes.Clear();
            TreeBuilder1.QuickSearch.setTopTitle("", "");
            TreeBuilder1.DestinationTitle = "";
            TreeBuilder1.trvTB.cleanTree(TreeBuilder1.trResult);
            TreeBuilder1.ClearTargetMenuNodes();
            TreeBuilder1.updTreeBuilder.Update();
        }

        /// <summary>
        /// Requires a selected result node. When saveFile is true, the document under TreeProp is
        /// written into App_Data under the name currently selected in drpMenus. The result tree is
        /// then refreshed and isNewNode reset.
        /// </summary>
        public virtual void UpdateEdit(bool saveFile)
        {
            if (!this.CheckSelectedNodesOnResultTree())
            {
                return;
            }

            XmlDocument doc = (XmlDocument)Properties[TreeProp];
            TreeBuilder1.trvTB.getNodeInfo(TreeBuilder1.trResult.SelectedNode);

            if (saveFile)
            {
                doc.Save(Server.MapPath("App_Data/" + this.drpMenus.SelectedItem.Value));
            }

            TreeBuilder1.RefreshResultTree();

            this.isNewNode = false;
        }

        /// <summary>
        /// Shared guard for the dialog and edit paths: when the result tree has no selected node,
        /// it alerts and returns false.
        /// </summary>
        private bool CheckSelectedNodesOnResultTree()
        {
            if (TreeBuilder1.trResult.SelectedNode == null)
            {
                string message = string.Format(xcAdminResources.SelectNode, xcAdminResources.Target);
                this.PopupAlert(message);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Anchors the alert on the add button and refreshes the main panel, so the alert shows
        /// during a partial postback.
        /// </summary>
        public void PopupAlert(string message)
        {
            MenuCommon.PopupAlert(message, btnRealAdd);
            UpdatePanel2.Update();
        }

        /// <summary>
        /// Applies the dialog reply to the selected node, and an empty target becomes "@". For an
        /// edit, the name and url are copied into the node info and onto the node. The image is
        /// recalculated from the node type except on the tree's first top-level node, which keeps
        /// its own image.
        /// </summary>
        public void UpdateEdit(List<string> values)
        {
            RadTreeNode node = TreeBuilder1.trResult.SelectedNode;
            PTTreeNode info = TreeBuilder1.trvTB.getNodeInfo(node);

            string target = string.IsNullOrEmpty(values[2]) ? "@" : values[2];

            if (!this.isNewNode)
            {
                info.name = values[1];
                info.url = target;

                if (node != node.TreeView.Nodes[0])
                {
                    info.image = CoreCommon.getImagebyType(info.type);
                }

                node.Text = info.name;
                node.ImageUrl = info.image;
            }
            else
            {
                // For an insert, a child node is created under the selected node with the selected
                // node's id as its parent, an image chosen by type, and an action id of "zCUSTOM"
                // followed by the current tick count. On an error, an alert is shown and the
                // method returns with isNewNode still set.
                try
                {
                    int retval = -1;

                    var newInfo = new PTTreeNode(-1, System.Guid.Empty, values[0], values[1], target, info.iNodeId);
                    newInfo.image = CoreCommon.getImagebyType(newInfo.type);
                    newInfo.actionId = "zCUSTOM" + System.DateTime.Now.Ticks;

                    node = TreeBuilder1.trvTB.createNode(newInfo, node, ref retval);
                }
                catch (Exception ex)
                {
                    MenuCommon.PopupAlert(ex.Message, TreeBuilder1.btnDelete);
                    TreeBuilder1.Refresh4Popup();
                    return;
                }
            }

            this.isNewNode = false;

            this.UpdatePanel2.Update();
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool isTargetAction()
        {
            return true;
        }

        /// <summary>
        /// Typed access to the page's master, hiding the base Master property so SetTitle and
        /// SetHelp can be called on it.
        /// </summary>
        public new xcAdminAction Master
        {
            get { return ((xcAdminAction)this.Page.Master); }
        }
        #endregion

        protected void txtDescription_TextChanged(object sender, EventArgs e)
        {

        }

        protected void txtURL_TextChanged(object sender, EventArgs e)
        {

        }
    }
}
