/*
 * Shows configuration settings in a grid and lets the user filter them by category, search them,
 * edit them, reset them to their defaults, add or delete hidden settings, and export them. Each
 * filter or command rebuilds the theSettings table with PopulateSettingsTable, which joins the
 * category, setting, hidden-setting and attribute files. It then calls ResetGrid, whose rebind
 * makes grdSettings_NeedDataSource bind that table. Setting changes go through ConfSetMethods,
 * which is skipped when SPAccessC.isClientOM is set, and are followed by
 * SPACompatible.StoreConfigSettings. The three permission flags are computed on the first load and
 * gate both the command buttons and the update, insert, reset and delete commands.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.UI;
using Telerik.Web.UI;
using Belvovan.Lib;
using xcAdmin.Logic;
using Belvovan.Core.Logic;
using System.ServiceModel;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.DirectoryServices;
using Belvovan.SPAccessAdmin;
using System.IO;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;

namespace xcAdmin
{
    public partial class ResetConfigSettings : Belvovan.Lib.xcPage
    {
        /// <summary>
        /// The current grid data. It lives in Properties under its own name, and the first read of
        /// an unset value stores an empty table that has the full settings schema, so callers never
        /// get null.
        /// </summary>
        public DataTable theSettings
        {
            get { return (Properties["theSettings"] == null) ? (DataTable)(Properties["theSettings"] = CreateSettingsTable()) : (DataTable)Properties["theSettings"]; }
            set { Properties["theSettings"] = value; }
        }
        /// <summary>
        /// The categories from the categories file, with the "-1" show-all entry at index 0.
        /// Update, insert and reset look up category names here by id.
        /// </summary>
        public List<ConfigCategoryData> theCategories
        {
            get { return (Properties["theCategories"] == null) ? (List<ConfigCategoryData>)(Properties["theCategories"] = new List<ConfigCategoryData>()) : (List<ConfigCategoryData>)Properties["theCategories"]; }
            set { Properties["theCategories"] = value; }
        }
        /// <summary>
        /// Permission flags kept in Properties. An unset flag reads as false and is stored as
        /// false. They are only computed by GetUserPermissionsForSettingsList on the first load,
        /// and later handlers read them back from Properties.
        /// </summary>
        public bool UserHasViewItems
        {
            get { return (Properties["UserHasViewItems"] == null) ? (bool)(Properties["UserHasViewItems"] = false) : (bool)Properties["UserHasViewItems"]; }
            set { Properties["UserHasViewItems"] = value; }
        }
        public bool UserHasEditItems
        {
            get { return (Properties["UserHasEditItems"] == null) ? (bool)(Properties["UserHasEditItems"] = false) : (bool)Properties["UserHasEditItems"]; }
            set { Properties["UserHasEditItems"] = value; }
        }
        public bool UserHasDeleteItems
        {
            get { return (Properties["UserHasDeleteItems"] == null) ? (bool)(Properties["UserHasDeleteItems"] = false) : (bool)Properties["UserHasDeleteItems"]; }
            set { Properties["UserHasDeleteItems"] = value; }
        }

        /// <summary>
        /// The first load builds the category menu, fills theSettings with every category and no
        /// hidden or advanced settings, and works out the permissions. The title and help are set
        /// on every request, postbacks included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack) // first time loading
            {
                MenuCommon.PageLoad(this, true);
                LoadCategories();
                theSettings = PopulateSettingsTable("-1");
                GetUserPermissionsForSettingsList();
            }
            Title = Belvovan.CommonCore.xcAdminResources.CPConfigManager;
            Master.SetTitle(Title);
            Master.SetHelp(Resources.Help.ResetConfigSettings);
        }
        private void LoadCategories()
        {
            theCategories = ConfSetMethods.readConfigCategoriesFile();
            // The show-all entry uses id "-1". PopulateSettingsTable treats that id as "no
            // category filter", and it also becomes part of theCategories, which later id lookups
            // search.
            ConfigCategoryData showAll = new ConfigCategoryData("-1", Belvovan.CommonCore.xcAdminResources.ShowAll);
            theCategories.Insert(0, showAll); // Add Show All value
            rmCategories.DataSource = theCategories;
            rmCategories.DataValueField = "categoryid";
            rmCategories.DataTextField = "category";
            rmCategories.DataBind();
            // Preselects show-all so that rmCategories.SelectedItem matches the unfiltered table
            // loaded on the first request. The checkbox handlers read that selected item.
            rmCategories.FindItemByValue("-1").Selected = true;
        }
        /// <summary>
        /// Asks for view, edit and delete permissions on the configuration site for the current
        /// user. If none is granted and the server object model is in use, the user is compared
        /// with the application pool identity, and a match grants all three.
        /// </summary>
        protected void GetUserPermissionsForSettingsList()
        {
            // Resets the flags first, so an exception from the lookups below cannot leave values
            // from an earlier call in place.
            UserHasViewItems = false;
            UserHasEditItems = false;
            UserHasDeleteItems = false;
            var configSite = SPAccessC.GetCPConfigurationSite();

            UserHasViewItems = SPAccess.DoesUserHaveViewListItemPermissions(configSite, SPAccessC.GetUserName());
            UserHasEditItems = SPAccess.DoesUserHaveEditListItemPermissions(configSite, SPAccessC.GetUserName());
            UserHasDeleteItems = SPAccess.DoesUserHaveDeleteListItemPermissions(configSite, SPAccessC.GetUserName());

            // Any single granted permission is enough to keep the list-based result and skip the
            // identity check.
            if (UserHasViewItems || UserHasEditItems || UserHasDeleteItems)
                return;

            // if Applicaton Pool then has rights
            if (!SPAccessC.isClientOM)
            {
                // Both names are lower-cased so that the comparison ignores case. The user name is
                // first passed through DeClaimName.
                var userName = CoreSPCompatible.DeClaimName(SPAccessC.GetUserName()).ToLower();
                var appPool = configSite.Site.GetWap().ApplicationPoolUserName.ToLower();
                if (userName == appPool)
                {
                    UserHasViewItems = true;
                    UserHasEditItems = true;
                    UserHasDeleteItems = true;
                }
            }
        }

        /// <summary>
        /// Clearing DataSource before Rebind makes the grid raise NeedDataSource, which rebinds it
        /// from theSettings. Every handler that replaces theSettings calls this afterwards, and the
        /// update panel is refreshed so the partial postback shows the result.
        /// </summary>
        protected void ResetGrid()
        {
            grdSettings.DataSource = null;
            grdSettings.Rebind();
            UpdatePanel2.Update();
        }
        /// <summary>
        /// Reloads the table for the clicked category id ("-1" for all) and keeps the current
        /// hidden, advanced and hidden-only options.
        /// </summary>
        protected void rmCategories_ItemClick(object sender, RadMenuEventArgs e)
        {
            theSettings = PopulateSettingsTable(e.Item.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
            ResetGrid();
        }
        /// <summary>
        /// Shows or hides one grid column from its checkbox. The checkbox ID picks the column's
        /// unique name: cbIncludeSettingColumn maps to SettingName and cbIncludeDefaultColumn maps
        /// to DefaultValue.
        /// </summary>
        protected void cbShowColumn_OnChange(object sender, EventArgs e)
        {
            var uniqueName = "";
            var cbColumn = (xcCheckBox)sender;
            switch (cbColumn.ID)
            {
                case "cbIncludeSettingColumn":
                    uniqueName = "SettingName";
                    break;
                case "cbIncludeDefaultColumn":
                    uniqueName = "DefaultValue";
                    break;
                default:
                    break;
            }

            var column = grdSettings.MasterTableView.Columns.FindByUniqueName(uniqueName);
            var columnIndex = grdSettings.MasterTableView.Columns.IndexOf(column);
            grdSettings.MasterTableView.Columns[columnIndex].Display = cbColumn.Checked;
            // The column's Display flag changes only how it is rendered. The following ResetGrid
            // reloads the rows from theSettings.
            grdSettings.MasterTableView.Rebind();

            ResetGrid();
        }
        /// <summary>
        /// Including advanced settings unchecks "hidden only", and showHiddenOnly is passed as
        /// false, so the two modes cannot be active together. cbIncludeHiddenSettings_OnChange
        /// below applies the same rule.
        /// </summary>
        protected void cbIncludeAdvancedSettings_OnChange(object sender, EventArgs e)
        {
            if (cbIncludeAdvancedSettings.Checked)
            {
                cbShowHiddenOnly.Checked = false;
            }
            theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, false);
            ResetGrid();
        }
        protected void cbIncludeHiddenSettings_OnChange(object sender, EventArgs e)
        {
            if (cbIncludeHiddenSettings.Checked)
            {
                cbShowHiddenOnly.Checked = false;
            }
            theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, false);
            ResetGrid();
        }
        /// <summary>
        /// "Hidden only" is exclusive. Checking it clears both include boxes and passes false for
        /// them. PopulateSettingsTable then replaces the setting list with the matched hidden
        /// settings.
        /// </summary>
        protected void cbShowHiddenOnly_OnChange(object sender, EventArgs e)
        {
            if (cbShowHiddenOnly.Checked)
            {
                cbIncludeHiddenSettings.Checked = false;
                cbIncludeAdvancedSettings.Checked = false;
            }
            theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, false, false, cbShowHiddenOnly.Checked);
            ResetGrid();
        }
        /// <summary>
        /// Builds the empty schema that grid rows and search results share. The column order must
        /// match the object arrays passed to LoadDataRow in PopulateSettingsTable.
        /// </summary>
        private DataTable CreateSettingsTable()
        {
            var catSettings = new DataTable
            {
                Columns =
                        {
                            { "CategoryId", typeof(string) },
                            { "Category", typeof(string) },
                            { "SettingName", typeof(string) },
                            { "SettingValue", typeof(string) },
                            { "DefaultValue", typeof(string) },
                            { "Control", typeof(string) },
                            { "ControlValues", typeof(string) },
                            { "UFName", typeof(string) },
                            { "Hidden", typeof(string) } 
                        }
            };

            return catSettings;
        }
        /// <summary>
        /// Searches user-friendly names across all categories. It loads the full table with the
        /// current options, filters it with a DataTable LIKE expression on UFName, and copies the
        /// matches into a new table with the same schema. No match gives an empty table.
        /// </summary>
        private DataTable PopulateSettingsTableFromSearch(string settingSearch, bool IncludeHidden = false, bool IncludeAdvanced = false, bool showHiddenOnly = false)
        {
            DataTable dtSettings = CreateSettingsTable();
            DataTable settings = PopulateSettingsTable("-1", IncludeHidden, IncludeAdvanced, showHiddenOnly);
            // Percent signs are dropped instead of escaped, so "50%" searches for "50".
            settingSearch = settingSearch.Replace("%", ""); // remove still existing wildcards
            var escapedSearch = new StringBuilder();
            // Escapes the search text for the DataTable expression syntax. The characters *, [ and
            // ] are wrapped in brackets so they match literally, and a quote is doubled so it
            // stays inside the string literal. For example, "a*b" becomes "a[*]b" and "O'Neil"
            // becomes "O''Neil".
            foreach (char ch in settingSearch)
            {
                if (ch == '*' || ch == '[' || ch == ']')
                    escapedSearch.Append('[').Append(ch).Append(']');
                else if (ch == '\'')
                    escapedSearch.Append("''");
                else
                    escapedSearch.Append(ch);
            }
            // The text is wrapped in % on both sides, so a match anywhere in UFName counts. The
            // filter for "a*b" is UFName LIKE '%a[*]b%'.
            DataRow[] settingsfound = settings.Select("UFName LIKE '%" + escapedSearch + "%'");
            if (settingsfound.Count() > 0)
            {
                foreach (DataRow row in settingsfound)
                {
                    dtSettings.ImportRow(row);
                }
            }

            return dtSettings;
        }
        /// <summary>
        /// Lists the hidden settings that can still be added: those whose upper-cased name is not
        /// in the current settings list. Entries are sorted by name, and each is shown by its
        /// resource text. The row value packs "name|categoryid|value" for grdSettings_InsertCommand
        /// to split.
        /// </summary>
        private DataTable PopulateHiddenSettingsTable()
        {
            DataTable dtSettings = new DataTable();
            dtSettings.Columns.Add("SettingName", typeof(string));
            dtSettings.Columns.Add("SettingValue", typeof(string));

            List<string> SettingsList = new List<string>();
            // With the client object model the list stays empty, so every hidden setting in the
            // file is offered.
            if (!SPAccessC.isClientOM)
                SettingsList = ConfSetMethods.GetAllConfigSettingsInList();

            // The value is built as paramName, categoryid and paramValue joined by "|". For
            // example, name Foo in category 3 with value true gives "Foo|3|true", which the insert
            // command reads back as indexes 0, 1 and 2.
            IEnumerable<DataRow> query = from hcsd in ConfSetMethods.readConfigHiddenSettingsFile().Where(hcsd => !(from csd in SettingsList
                                                                                                                    select csd).Contains(hcsd.paramName.ToUpper()))
                                         .OrderBy(csd => csd.paramName)
                                         select dtSettings.LoadDataRow(new object[]{
                                                                        ConfSetMethods.GetResourceText(hcsd.paramName, hcsd.paramName), 
                                                                        hcsd.paramName + "|" + hcsd.categoryid + "|" + hcsd.paramValue, 
                                                               }, 
                                                               false);
            // The query is lazy, so Count() is what first runs it. CopyToDataTable throws on an
            // empty sequence, so the copy is made only when rows exist. Otherwise the empty
            // two-column table is returned.
            if (query != null && query.Count() > 0)
            {
                dtSettings = query.CopyToDataTable<DataRow>();
            }
            return dtSettings;
        }
        /// <summary>
        /// Builds grid rows from the config files. Settings are joined to categories by categoryid,
        /// then left-joined to attributes by paramName. Rows are filtered to catFilter ("-1" means
        /// all) and ordered by category name. The current value comes from the application settings
        /// and the default from the settings file. A missing control becomes "textbox", missing
        /// control values become empty, and a missing friendly name falls back to resource text.
        /// </summary>
        private DataTable PopulateSettingsTable(string catFilter, bool IncludeHidden = false, bool IncludeAdvanced = false, bool showHiddenOnly = false)
        {
            var categories = ConfSetMethods.readConfigCategoriesFile();
            var settings = ConfSetMethods.readConfigSettingsFile();
            var hiddenSettings = ConfSetMethods.readConfigHiddenSettingsFile();
            var attrs = ConfSetMethods.readConfigSettingAttributesFile();
            var SettingsList = new List<string>();
            // On the client object model this list is empty. The hidden-settings join below then
            // yields nothing, so "include hidden" and "hidden only" add no rows.
            if (!SPAccessC.isClientOM)
                SettingsList = ConfSetMethods.GetAllConfigSettingsInList();

            // Advanced settings are those with settingType "A". They are filtered out before the
            // hidden settings are merged in.
            if (!IncludeAdvanced) // remove the settings marked advanced
                settings = settings.Where(ccd => ccd.settingType != "A").ToList();

            if (IncludeHidden || showHiddenOnly)
            {
                // Keeps only the hidden settings whose trimmed, upper-cased name appears in the
                // settings list, meaning hidden settings that have already been added.
                hiddenSettings = (from ccd in SettingsList
                                  join csd in hiddenSettings on ccd equals csd.paramName.ToUpper().Trim()
                                  select csd).ToList();
                // In hidden-only mode the merged list replaces the normal settings. Otherwise it
                // is appended, so hidden and normal settings share one grid.
                if (showHiddenOnly)
                    settings = hiddenSettings;
                else
                    settings.AddRange(hiddenSettings); // merge the hidden settings with the matching list
            }

            var catSettings = CreateSettingsTable();

            // A setting whose categoryid matches no category is dropped by the inner join. A
            // setting with no attribute entry still yields one row through DefaultIfEmpty.
            var query = from joined in
                                 // the first part of the join
                            (from ccd in categories
                             join csd in settings
                             on ccd.categoryid equals csd.categoryid
                             select new { ccd.categoryid, ccd.category, csd.paramName, csd.paramValue, csd.settingType })
                            // the second part of the join
                            .GroupJoin(attrs, intermediate => intermediate.paramName, attr => attr.paramName,
                                    // the projection of the two
                                (intermediate, gj) => new { intermediate, gj })
                        // flatten the group join into a left outer join with 0 or 1 attribute items
                        from sub in joined.gj.DefaultIfEmpty()
                        // filter on the selected category, "-1" shows all
                        where joined.intermediate.categoryid == catFilter || catFilter == "-1"
                        orderby joined.intermediate.category
                        select catSettings.LoadDataRow(new object[]{
                                                                        joined.intermediate.categoryid, 
                                                                        joined.intermediate.category, 
                                                                        joined.intermediate.paramName, 
                                                                        CoreCommon.getAppSettings(joined.intermediate.paramName),
                                                                        joined.intermediate.paramValue, 
                                                                        (sub.paramControl == null) ? "textbox" : sub.paramControl, 
                                                                        (sub.paramControlValues == null) ? string.Empty : sub.paramControlValues,
                                                                        (sub.paramUserFriendlyName == null) ? ConfSetMethods.GetResourceText(joined.intermediate.paramName, joined.intermediate.paramName) : sub.paramUserFriendlyName,
                                                                        SetHiddenImage(joined.intermediate.settingType)
                                                               }, 
                                                               false);

            // The same guard as in PopulateHiddenSettingsTable. If no row matches the category
            // filter, the empty table from CreateSettingsTable is returned with its full schema,
            // so the grid can still bind.
            if (query != null && query.Count() > 0)
            {
                return query.CopyToDataTable<DataRow>();
            }
            return catSettings;
        }
        /// <summary>
        /// Maps a setting type to the image shown in the Hidden column. Only "H" gives the checked
        /// image. Null, empty, "A" or any other value gives the empty one.
        /// </summary>
        private string SetHiddenImage(string stype)
        {
            string ret = "Images/include-check-empty.png";
            if (!string.IsNullOrEmpty(stype) && stype == "H") // empty value or "H" value are different
                ret = "Images/Include-check.png";
            return ret;
        }
        /// <summary>
        /// The grid's only data source. Every rebind, including those from ResetGrid, sorting and
        /// paging, reads the current theSettings.
        /// </summary>
        protected void grdSettings_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            grdSettings.DataSource = theSettings;
        }
        protected void grdSettings_SortCommand(object source, GridSortCommandEventArgs e)
        {
            UpdatePanel2.Update();
        }
        protected void grdSettings_PageSizeChanged(object source, GridPageSizeChangedEventArgs e)
        {
            UpdatePanel2.Update();
            // A page size below 1 is rejected by cancelling the change.
            if (e.NewPageSize < 1)
            {
                e.Canceled = true;
            }
        }
        protected void grdSettings_PageIndexChanged(object source, GridPageChangedEventArgs e)
        {
            UpdatePanel2.Update();
        }
        /// <summary>
        /// Turns a control-values string into name/value rows for the edit dropdown. "Yes|true,
        /// No|false" gives the rows (Yes, true) and (No, false) with spaces trimmed. An item
        /// without exactly one "|" is skipped, so an empty string gives an empty table.
        /// </summary>
        protected DataTable GetDropDownTable(string values)
        {
            var dtVals = new DataTable();
            dtVals.Columns.Add("ufName", typeof(string));
            dtVals.Columns.Add("value", typeof(string));

            var items = values.Split(',').ToList();
            foreach (var item in items)
            {
                var bits = item.Split('|').ToList();
                if (bits.Count == 2)
                {
                    var row = dtVals.NewRow();
                    row["ufName"] = bits[0].Trim();
                    row["value"] = bits[1].Trim();
                    dtVals.Rows.Add(row);
                }
            }
            return dtVals;
        }
        /// <summary>
        /// When the command row is created, it wires the search box so the client-side clickButton
        /// function gets each key press along with the search button's client ID. It also shows the
        /// add, edit, reset and delete buttons only to users whose permission flags allow them.
        /// </summary>
        protected void grdSettings_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridCommandItem)
            {
                var commandItem = e.Item as GridCommandItem;
                var txtSearch = (xcTextBox)commandItem.FindControl("txtSearch");
                var btnSearch = (RadButton)commandItem.FindControl("btnSearch");
                txtSearch.Attributes.Add("onkeypress", "return clickButton(event,'" + btnSearch.ClientID + "')");

                var btnAdd = (RadButton)commandItem.FindControl("btnAdd");
                var btnEdit = (RadButton)commandItem.FindControl("btnEdit");
                var btnDelete = (RadButton)commandItem.FindControl("btnDelete");
                var btnReset = (RadButton)commandItem.FindControl("btnResetSettings");

                // Add, edit and reset all depend on the edit permission, and delete depends on the
                // delete permission. The matching commands check the same flags again on the
                // server.
                btnAdd.Visible = UserHasEditItems;
                btnEdit.Visible = UserHasEditItems;
                btnDelete.Visible = UserHasDeleteItems;
                btnReset.Visible = UserHasEditItems;
            }
        }
        /// <summary>
        /// Sets up the edit form once it is bound. An insert shows the hidden-settings picker. An
        /// edit shows either a dropdown or a text box, depending on the row's CONTROL cell.
        /// </summary>
        protected void grdSettings_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                var item = e.Item as GridEditableItem;

                var pnlInsert = e.Item.FindControl("pnlInsert") as xcPanel;
                var pnlEdit = e.Item.FindControl("pnlEdit") as xcPanel;
                // Insert mode fills lstSettings from PopulateHiddenSettingsTable. Each item's
                // value is the packed "name|categoryid|value" string.
                if (e.Item.OwnerTableView.IsItemInserted)
                {
                    pnlInsert.Visible = true;
                    pnlEdit.Visible = false;

                    var lstSettings = e.Item.FindControl("lstSettings") as xcListBox;
                    lstSettings.DataSource = PopulateHiddenSettingsTable();
                    lstSettings.DataTextField = "SettingName";
                    lstSettings.DataValueField = "SettingValue";
                    lstSettings.DataBind();
                }
                else
                {
                    pnlInsert.Visible = false;
                    pnlEdit.Visible = true;

                    var drpSettingVals = e.Item.FindControl("drpNewValue") as xcDropDownList;
                    var txtSettingVal = item.FindControl("txtNewValue") as xcTextBox;
                    // The control name must be exactly "DROPDOWN" in the cell text. Any other
                    // value, including the "textbox" default, uses the text box.
                    if (item["CONTROL"].Text == "DROPDOWN")      // show the drop downs
                    {
                        drpSettingVals.Visible = true;
                        txtSettingVal.Visible = false;
                        drpSettingVals.DataSource = GetDropDownTable(item["CONTROLVALUES"].Text);
                        drpSettingVals.DataTextField = "ufName";
                        drpSettingVals.DataValueField = "value";
                        drpSettingVals.DataBind();
                        // The displayed value is lower-cased and has its <nobr> wrappers removed
                        // before it is matched against the dropdown values. If nothing matches,
                        // the dropdown keeps its default selection.
                        string curVal = item["SettingValue"].Text.ToLower().Replace("<nobr>", "").Replace("</nobr>", "");
                        if (drpSettingVals.FindItemByValue(curVal) != null)
                            drpSettingVals.FindItemByValue(curVal).Selected = true;
                    }
                    else          // usual editing of textboxes
                    {
                        txtSettingVal.Rows = 1;
                        txtSettingVal.TextMode = TextBoxMode.SingleLine;
                        txtSettingVal.MaxLength = 255;
                        txtSettingVal.Height = Unit.Pixel(30);
                        // A value longer than 20 characters switches the box to a three-row
                        // multi-line editor 120 pixels high. Shorter values stay on one 30-pixel
                        // line. The length limit is 255 characters.
                        if (txtSettingVal.Text.Length > 20)
                        {
                            txtSettingVal.TextMode = TextBoxMode.MultiLine;
                            txtSettingVal.Rows = 3;
                            txtSettingVal.Height = Unit.Pixel(120);
                        }
                        drpSettingVals.Visible = false;
                        txtSettingVal.Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Saves an edited value. Without the edit permission the command is cancelled.
        /// </summary>
        protected void grdSettings_UpdateCommand(object source, GridCommandEventArgs e)
        {
            // Update command - supporting the modification of existing situations
            if (!UserHasEditItems)
            {
                e.Canceled = true;
                return;
            }
            var item = e.Item as GridEditableItem;

            // The setting name and category id are read from the grid's data keys, by row index,
            // under these names.
            var settingName = item.OwnerTableView.DataKeyValues[item.ItemIndex]["SettingName"].ToString();
            var catId = item.OwnerTableView.DataKeyValues[item.ItemIndex]["categoryid"].ToString();

            var txtSettingVal = e.Item.FindControl("txtNewValue") as xcTextBox;
            var drpSettingVals = e.Item.FindControl("drpNewValue") as xcDropDownList;
            string newVal = "";
            // The value is read from whichever control ItemDataBound showed. The same CONTROL text
            // decides, so the two places must stay in step.
            if (item["CONTROL"].Text == "DROPDOWN")      // read from the drop down
            {
                newVal = drpSettingVals.SelectedItem.Value.ToString();
            }
            else          // usual editing of textboxes
            {
                newVal = txtSettingVal.Text;
            }

            try
            {
                // The category name for the update comes from theCategories by id. An exception
                // from any step, including a category lookup that finds no entry, is caught below.
                var category = theCategories.Where(Y => Y.CategoryId == catId).ToList();
                if (!SPAccessC.isClientOM)
                    ConfSetMethods.UpdateConfigSetting(settingName, newVal, category[0].Category);

                // Update Servers via a job
                SPACompatible.StoreConfigSettings(false);

                // Refresh Grid
                theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
                // After the write and the job call, the table is rebuilt with the current filters
                // so the grid shows the stored values.
                ResetGrid();
            }
            catch (Exception ex)
            {
                // The failure message goes into pnlMenu. Cancelling the command leaves the row
                // open with the user's input.
                MenuCommon.ShowMessage(pnlMenu, "", "Unable to update Menu. Reason: " + ex.Message, UpdatePanel2, MsgImageType.OK);
                e.Canceled = true; // keeps grid in Edit State
            }
        }
        /// <summary>
        /// Adds the hidden settings checked in lstSettings to the main settings. Each packed value
        /// is split into its name, category id and value, the setting is written, and then
        /// StoreConfigSettings runs once for the whole batch.
        /// </summary>
        protected void grdSettings_InsertCommand(object source, GridCommandEventArgs e)
        {
            // Insert command - supporting the addition of hidden settings
            if (!UserHasEditItems)
            {
                e.Canceled = true;
                return;
            }
            var item = e.Item as GridEditFormInsertItem;
            var lstSettings = item.FindControl("lstSettings") as xcListBox;
            if (lstSettings.CheckedItems.Count > 0)
            {
                foreach (var checkedItem in lstSettings.CheckedItems)
                {
                    var settingvalue = checkedItem.Value.ToString().Split('|').ToList();
                    try
                    {
                        // Each item has its own try block, so one failed write shows a message and
                        // cancels the command, but the remaining checked items are still written.
                        var category = theCategories.Where(Y => Y.CategoryId == settingvalue[1]).ToList();
                        if (!SPAccessC.isClientOM)
                            ConfSetMethods.UpdateConfigSetting(settingvalue[0], settingvalue[2], category[0].Category); // add it to the main list
                    }
                    catch (Exception ex)
                    {
                        MenuCommon.ShowMessage(pnlMenu, "", "Unable to update Menu. Reason: " + ex.Message, UpdatePanel2, MsgImageType.OK);
                        e.Canceled = true; // keeps grid in Insert State
                    }
                }
                // This runs after the loop even if some items failed, so the servers and the grid
                // get the settings that were written.
                try
                {
                    // Update Servers via a job
                    SPACompatible.StoreConfigSettings(false);

                    // Refresh Grid
                    theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
                    ResetGrid();
                }
                catch (Exception ex)
                {
                    MenuCommon.ShowMessage(pnlMenu, "", "Unable to update Menu. Reason: " + ex.Message, UpdatePanel2, MsgImageType.OK);
                    e.Canceled = true; // keeps grid in Insert State
                }
            }
        }
        /// <summary>
        /// Exports every setting, from all categories and including hidden and advanced ones, in
        /// the format chosen in the dropdown next to the clicked button. If nothing is chosen, an
        /// error is shown and nothing is exported.
        /// </summary>
        protected void btnExport_Click(object source, EventArgs e)
        {
            var drpExportType = ((xcButton)source).NamingContainer.FindControl("drpExportType") as xcDropDownList;
            string exportType = drpExportType.SelectedValue;
            if (string.IsNullOrEmpty(exportType))
            {
                MenuCommon.ShowError(pnlMenu, "Please select an Export type", UpdatePanel2);
                return;
            }
            // This replaces the filtered table, so later rebinds also show all settings until
            // another filter or command rebuilds theSettings.
            theSettings = PopulateSettingsTable("-1", true, true, false);
            // The row selection column is hidden so it does not appear in the export.
            grdSettings.MasterTableView.Columns.FindByUniqueName("ClientSelectColumn").Display = false;
            grdSettings.DataSource = theSettings;
            grdSettings.DataBind();

            grdSettings.IsExportPDF = false;
            grdSettings.ExportSettings.FileName = "CP_Config_Settings";
            grdSettings.ExportHeaderRow = new List<string> { "ControlPoint Configuration Settings" };
            switch (exportType)
            {
                case "xml":
                case "xls":
                    grdSettings.ExportSettings.Excel.FileExtension = exportType;
                    // "xml" is exported as ExcelML and "xls" as the binary Biff format. The file
                    // extension is the chosen value itself.
                    grdSettings.ExportSettings.Excel.Format = (exportType == "xml") ? GridExcelExportFormat.ExcelML : GridExcelExportFormat.Biff;
                    grdSettings.MasterTableView.ExportToExcel();
                    break;
                case "pdf":
                    grdSettings.IsExportPDF = true;
                    grdSettings.ExportSettings.Pdf.PageHeight = Unit.Parse("300mm");
                    grdSettings.ExportSettings.Pdf.PageWidth = Unit.Parse("600mm");
                    grdSettings.ExportSettings.Pdf.PageHeader.MiddleCell.Text = "ControlPoint Configuration Settings";
                    grdSettings.ExportSettings.Pdf.PageHeader.MiddleCell.TextAlign = GridPdfPageHeaderFooterCell.CellTextAlign.Right;
                    // Each column's width is the length of the longest value in that column of
                    // theSettings. For example, values "abc" and "abcdef" give 6. DefaultIfEmpty
                    // makes an empty table give 0 instead of throwing from Max.
                    grdSettings.PDFExportColWidths = new List<int>();
                    foreach (GridColumn col in grdSettings.MasterTableView.Columns)
                    {
                        if (col.Display)
                        {
                            int len = theSettings.AsEnumerable().Select(x => Convert.ToString(x[col.UniqueName]).Length).DefaultIfEmpty(0).Max();
                            grdSettings.PDFExportColWidths.Add(len);
                        }
                    }
                    grdSettings.MasterTableView.ExportToPdf();
                    break;
                default:
                    break;
            }
            // Clears the dropdown selection so the next export needs a fresh choice.
            drpExportType.SelectedItem.Selected = false;
        }
        /// <summary>
        /// Handles grid commands. An expired session and missing permissions cancel the command
        /// first, then the command name selects the action.
        /// </summary>
        protected void grdSettings_ItemCommand(object source, GridCommandEventArgs e)
        {
            // The session flag is compared as the string "True", and only when the key exists, so
            // a missing key does not count as expired.
            if (this.Properties.ContainsKey("SessionExpired") && Properties["SessionExpired"].ToString() == "True")
            {
                MenuCommon.ShowError(pnlMenu, Belvovan.CommonCore.xcAdminResources.SessionTimedOut, UpdatePanel2);
                e.Canceled = true;
                return;
            }

            // Delete needs the delete permission and reset needs the edit permission. Other
            // commands pass this check, and update and insert are checked in their own handlers.
            if ((e.CommandName == "DeleteSettings" && !UserHasDeleteItems) || (e.CommandName == "RebindGrid" && !UserHasEditItems))
            {
                e.Canceled = true;
                return;
            }

            switch (e.CommandName)
            {
                case "InitInsert":                  // adding another setting
                    #region initInsert
                    // The insert form opens on the page being viewed rather than moving to another
                    // page.
                    grdSettings.MasterTableView.InsertItemPageIndexAction = GridInsertItemPageIndexAction.ShowItemOnCurrentPage;
                    e.Item.OwnerTableView.EditFormSettings.CaptionFormatString = "Add Hidden Settings";
                    e.Item.OwnerTableView.Rebind();
                    #endregion
                    break;
                case "EditSelected":                // change an existing setting
                    #region editing
                    // The edit form caption fills {0} with the row's UFName, its friendly name.
                    e.Item.OwnerTableView.EditFormSettings.CaptionDataField = "UFName";
                    e.Item.OwnerTableView.EditFormSettings.CaptionFormatString = "Edit Setting for {0}";
                    #endregion
                    break;
                case "RebindGrid":                  // reset the selected settings to their default values
                    #region rebindgrid
                    // Selected rows are reset to their stored defaults. The default is stripped of
                    // <nobr> tags before it is stored.
                    if (grdSettings.SelectedItems.Count > 0)
                    {
                        foreach (GridDataItem row in grdSettings.SelectedItems)
                        {
                            var values = new Dictionary<string, string>();
                            // Values are taken from the row's cells, so categoryid, SettingName
                            // and DefaultValue must be columns the grid can extract.
                            row.OwnerTableView.ExtractValuesFromItem(values, row);
                            var catId = values["categoryid"];
                            var settingName = values["SettingName"];
                            // A null or empty default is written as "". For example, a stored
                            // default of "<nobr>true</nobr>" is written as "true".
                            var defaultValue = string.IsNullOrEmpty(values["DefaultValue"]) ? "" : values["DefaultValue"];
                            defaultValue = defaultValue.Replace("<nobr>", "").Replace("</nobr>", "");
                            var category = theCategories.Where(Y => Y.CategoryId == catId).ToList();
                            if (!SPAccessC.isClientOM)
                                ConfSetMethods.UpdateConfigSetting(settingName, defaultValue, category[0].Category);
                        }

                        // Update Servers via a job
                        SPACompatible.StoreConfigSettings(false);

                        // Refresh Grid
                        theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
                        ResetGrid();
                    }
                    #endregion
                    break;
                case "SearchSettings":
                    #region searchsettings
                    // The search box is found in the same naming container as the clicked button,
                    // which is the grid's command row.
                    var txtSearch = ((RadButton)e.CommandSource).NamingContainer.FindControl("txtSearch") as TextBox;
                    theSettings = PopulateSettingsTableFromSearch(txtSearch.Text, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
                    // Search results span all categories, so show-all is selected again. The box
                    // is cleared after the search.
                    rmCategories.FindItemByValue("-1").Selected = true; // unselect the category
                    txtSearch.Text = "";
                    ResetGrid();
                    #endregion
                    break;
                case "Cancel":
                    UpdatePanel2.Update();
                    break;
                case "DeleteSettings":              // Delete command - removing hidden settings from working
                    #region DeleteSettings
                    if (grdSettings.SelectedItems.Count > 0)
                    {
                        // only hidden settings can be deleted
                        var confSettings = ConfSetMethods.readConfigHiddenSettingsFile();
                        // Only names that exactly match a paramName in the hidden settings file
                        // are deleted. The comparison is case-sensitive. Selected rows that are
                        // normal settings are ignored.
                        var settingsToDelete = (from ccd in (from Telerik.Web.UI.GridDataItem row in grdSettings.SelectedItems select row["SettingName"].Text).ToList()
                                                join csd in confSettings on ccd equals csd.paramName
                                                select ccd).ToList();
                        // With the client object model nothing is deleted, but the grid is still
                        // rebuilt and the store job still runs.
                        foreach (var setting in settingsToDelete)
                        {
                            if (!SPAccessC.isClientOM)
                                ConfSetMethods.DeleteConfigSetting(setting);
                        }

                        // Refresh Grid
                        theSettings = PopulateSettingsTable(rmCategories.SelectedItem.Value, cbIncludeHiddenSettings.Checked, cbIncludeAdvancedSettings.Checked, cbShowHiddenOnly.Checked);
                        // Update Servers via a job
                        SPACompatible.StoreConfigSettings(false);
                        ResetGrid();
                    }
                    #endregion
                    break;
                case "GenResource":                 // generate the resource file for the setting names
                    #region genResource
                    // Builds a resource file from the SETTING elements of Settings.xml in the app
                    // data folder. Each entry uses PARAMNAME as both its key and its value. A
                    // missing file throws.
                    string filePath = galsaRio.Logic.Common.GetAppDataPath() + "\\Settings.xml";
                    if (System.IO.File.Exists(filePath))
                    {
                        XmlDocument doc = new XmlDocument();                    // xml Doc for reading the save file
                        // A null XmlResolver stops the document from loading external entities or
                        // DTDs while it is parsed.
                        doc.XmlResolver = null;
                        doc.Load(filePath);
                        XmlNodeList nodes = doc.GetElementsByTagName("SETTING");
                        xcSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            // ResourceWriter writes the file when it is disposed at the end of the
                            // using block, so an exception from the loop leaves no complete file.
                            using (ResourceWriter rw = new ResourceWriter(@"C:\Program Files\Common Files\Microsoft shared\web server extensions\15\TEMPLATE\LAYOUTS\Belvovan\App_GlobalResources\ConfigSettings.resources"))
                            {
                                foreach (XmlNode child in nodes)
                                {
                                    try
                                    {
                                        // If a SETTING element has no PARAMNAME attribute, this
                                        // throws. The catch below turns that into an exception
                                        // naming the file.
                                        string paramname = child.Attributes["PARAMNAME"].Value;
                                        rw.AddResource(paramname, paramname);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception("Problem in readSettingUpdateFile encounered: " + ex.Message + ".\r\nA record in the Settings file " + filePath + " lacks at least one of the attributes ");
                                    }
                                }
                            }
                        });
                    }
                    else
                    {
                        throw new Exception("File " + filePath + " does not exist");
                    }
                    #endregion
                    break;
                default:
                    break;

            }
        }
        /// <summary>
        /// Removes &lt;nobr&gt; wrappers from the cell text in Biff (xls) exports. Only cells that
        /// contain the opening tag are changed.
        /// </summary>
        protected void grdSettings_BiffExporting(object sender, GridBiffExportingEventArgs e)
        {
            foreach (var cell in e.ExportStructure.Tables[0].Cells)
            {
                if (cell.Value != null && cell.Value.ToString().Contains("<nobr>")) // trim off all the extra <nobr></nobr> tags from the Excel output
                {
                    cell.Value = cell.Value.ToString().Replace("<nobr>", "").Replace("</nobr>", "");
                }
            }
        }
        /// <summary>
        /// Removes &lt;nobr&gt; wrappers from the HTML sent to the PDF export, and rewrites
        /// "&lt;MACHINENAME&gt;" as plain text so it is not read as a tag.
        /// </summary>
        protected void grdSettings_PdfExporting(object source, GridPdfExportingArgs e)
        {
            e.RawHTML = e.RawHTML.Replace("<nobr>", "").Replace("</nobr>", "").Replace("<MACHINENAME>", "MACHINENAME"); // trim off all the extra <nobr></nobr> tags from the PDF output
        }
        /// <summary>
        /// A typed view of the master page, so SetTitle and SetHelp can be called in Page_Load. It
        /// throws if the page uses a different master type.
        /// </summary>
        public xcAdminAction Master
        {
            get { return ((xcAdminAction)(this.Page.Master)); }
        }
    }
}
