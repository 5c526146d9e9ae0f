/*
 * A Telerik RadGrid bound column that swaps the grid's default filter textbox for a load-on-demand
 * RadComboBox whose suggestions come from a SharePoint list, followed by serializable parameter
 * classes. SetupFilterControls builds the combo. Typing in it raises list_ItemsRequested, which
 * reads site, web, list, folder, view and security settings from attributes on the owning RadGrid,
 * builds a DataView row filter that suits the column's data type, and binds the combo to the
 * result of GetDataTable. Picking an item fires the grid's Filter command. The GetDataTable
 * overloads fill in defaults and chain down to one that turns list items into a DataTable with
 * extra IsFolder and role-assignment columns, flattened taxonomy values and link-folder titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Web.UI;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Diagnostics;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.SPAccessAdmin;
using System.Xml;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint.Taxonomy;

namespace xcAdmin.Logic
{
    public class MyCustomFilteringColumnCS : GridBoundColumn
    {

        #region Variables
        /// <summary>
        /// Static, so one switch is shared by every column instance; the name "SiteActions" lets
        /// its level be set from configuration.
        /// </summary>
        public static TraceSwitch SiteActionsSwitch = new TraceSwitch("SiteActions", "Site Actions Timing switch");
        public const string CHOSENCOLUMN = "ItemChosen4Selection";
        public Guid SiteGuid { get; set; }
        public Guid WebGuid { get; set; }
        public Guid ListGuid { get; set; }
        /// <summary>
        /// Shared state written by getSPFolder and then read by list_ItemsRequested to scope the
        /// query to one folder.
        /// </summary>
        public IxcCPFolder selectedFolder { get; set; }
        /// <summary>
        /// Set by the last GetDataTable overload to the list it last read.
        /// </summary>
        public IxcCPList List { get; set; }
        #endregion

        protected override void SetupFilterControls(TableCell cell)
        {
            base.SetupFilterControls(cell);
            // Removes the base filter control at index 0. After the combo is inserted at 0, the
            // next base control moves to index 1 and is removed as well. Both filter-value methods
            // below rely on the combo staying at index 0.
            cell.Controls.RemoveAt(0);
            var list = new RadComboBox();
            list.ID = "SeverityLevel" + UniqueName;
            list.ShowToggleImage = false;
            list.Skin = "Office2007";
            list.EnableLoadOnDemand = true;
            list.AutoPostBack = true;
            list.Width = Unit.Pixel(150);
            list.MarkFirstMatch = true; list.Height = Unit.Pixel(100);
            list.ItemsRequested += list_ItemsRequested;
            list.SelectedIndexChanged += list_SelectedIndexChanged;
            list.ShowDropDownOnTextboxClick = false;
            // Returns false for Enter (key code 13) so pressing Enter in the combo does not
            // trigger the browser's default action, such as a form submit; every other key passes
            // through.
            list.Attributes.Add("onkeydown", "if(event.which || event.keyCode){if ((event.which == 13) || (event.keyCode == 13)) {return false;} else {return true};}");
            cell.Controls.AddAt(0, list);
            cell.Controls.RemoveAt(1);
        }

        private void AdjustSecurity(string sCheckSecurity)
        {
            bool bCheckSecurity = false;
            // Null, empty or any text other than "true"/"false" fails to parse and is treated as
            // false, so impersonation is reverted unless the attribute explicitly says true.
            if (!bool.TryParse(sCheckSecurity, out bCheckSecurity))
                bCheckSecurity = false;

            if (!bCheckSecurity)
                WindowsIdentity.Impersonate(IntPtr.Zero);
        }

        protected override void SetCurrentFilterValueToControl(TableCell cell)
        {
            base.SetCurrentFilterValueToControl(cell);
            var list = (RadComboBox)cell.Controls[0];
            // Only overwrites the combo text when a filter is active, so an empty filter leaves
            // whatever the user typed.
            if (CurrentFilterValue != string.Empty)
                list.Text = CurrentFilterValue;
        }

        protected override string GetCurrentFilterValueFromControl(TableCell cell)
        {
            return ((RadComboBox)cell.Controls[0]).Text;
        }

        /// <summary>
        /// Depth-first search. The root is compared first, then each child is compared before its
        /// own subtree is searched. If no folder matches, selectedFolder keeps its previous value.
        /// </summary>
        protected void getSPFolder(IxcCPFolder rootFolder, string folderId)
        {
            if (rootFolder.UniqueId == folderId)
            {
                selectedFolder = rootFolder;
                return;
            }
            foreach (IxcCPFolder folder in rootFolder.GetSubFolders())
            {
                if (folder.UniqueId == folderId)
                {
                    selectedFolder = folder;
                    return;
                }
                getSPFolder(folder, folderId);
            }
        }

        private void list_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            // When DataField is empty the column's UniqueName is used, and the combo shows and
            // submits that same column for both its text and its value.
            string selectedField = DataField;
            if (selectedField == "")
            {
                selectedField = UniqueName;
            }
            var comboBox = o as RadComboBox;
            comboBox.DataTextField = selectedField;
            comboBox.DataValueField = selectedField;
            string selectedFieldDataType = DataType.ToString();

            IxcCPQuery query = SPAccessC.GetQuery();
            Guid webGuid = Guid.Empty;
            Guid siteGuid = Guid.Empty;
            if (!string.IsNullOrEmpty(e.Text))
            {
                // The grid is found by climbing exactly six Parent levels from the combo through
                // the filter cell and row, so this cast depends on RadGrid's control nesting.
                var grid = (RadGrid)((comboBox).Parent.Parent.Parent.Parent.Parent.Parent);
                AdjustSecurity(grid.Attributes["checkSecurity"]);
                // new Guid throws if the SiteGuid or WebGuid attribute is missing or malformed.
                siteGuid = new Guid(grid.Attributes["SiteGuid"]);
                webGuid = new Guid(grid.Attributes["WebGuid"]);

                using (IxcCPWeb taxonomyWeb = SPAccessA.GetWeb(siteGuid, webGuid))
                {
                    // The query is scoped to a folder only when the grid carries a FolderGuid
                    // attribute; otherwise query.Folder is left as GetQuery returned it.
                    if (grid.Attributes["FolderGuid"] != null)
                    {
                        getSPFolder(taxonomyWeb.RootFolder, grid.Attributes["FolderGuid"]);
                        query.Folder = selectedFolder;
                    }
                }
            }

            string sFilter = "";

            switch (selectedFieldDataType)
            {
                case ("System.Int32"):
                    int iVal;
                    // A parsed number becomes an equality test, e.g. column Age with text "42"
                    // gives "Age = 42". Unparsable text gives "1 = 0", which matches no rows, so
                    // the combo shows nothing.
                    sFilter = int.TryParse(e.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out iVal) ? UniqueName + " = " + iVal.ToString(CultureInfo.InvariantCulture) : "1 = 0";
                    break;

                case ("System.String"):
                    // Quotes are doubled for the DataView expression syntax and "*" makes it a
                    // prefix match: text O'Br on column Name gives "Name LIKE 'O''Br*'".
                    sFilter = UniqueName + " LIKE '" + e.Text.Replace("'", "''") + "*'";
                    break;

                case ("System.Boolean"):
                    bool bVal;
                    sFilter = bool.TryParse(e.Text, out bVal) ? UniqueName + " = " + bVal.ToString() : "1 = 0";
                    break;

                case ("System.Double"):
                    double dVal;
                    // The "R" round-trip format with invariant culture writes the value back
                    // without losing digits or using a locale decimal comma.
                    sFilter = double.TryParse(e.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dVal) ? UniqueName + " = " + dVal.ToString("R", CultureInfo.InvariantCulture) : "1 = 0";
                    break;

                case ("System.Decimal"):
                    decimal mVal;
                    sFilter = decimal.TryParse(e.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out mVal) ? UniqueName + " = " + mVal.ToString(CultureInfo.InvariantCulture) : "1 = 0";
                    break;

                case ("System.DateTime"):
                    // AM/PM markers are stripped and the text is wrapped in #, the DataView
                    // date-literal delimiter; the remaining text is not validated.
                    sFilter = UniqueName + " = #" + (e.Text).Replace("AM", "").Replace("am", "").Replace("PM", "").Replace("pm", "") + "#";
                    break;
                default:
                    sFilter = UniqueName + " LIKE '" + e.Text.Replace("'", "''") + "*'";
                    break;
            }

            // Data is only fetched for non-empty text; with empty text the filter built above is
            // not used and the combo's DataSource is left unset.
            if (!string.IsNullOrEmpty(e.Text))
            {
                var grid = (RadGrid)((comboBox).Parent.Parent.Parent.Parent.Parent.Parent);
                // The filter always targets UniqueName, even when the combo itself is bound to
                // DataField.
                comboBox.DataSource = GetDataTable(query, siteGuid, webGuid, new Guid(grid.Attributes["ListGuid"]), sFilter, grid.Attributes["ViewName"], grid.Attributes["checkSecurity"]);
                comboBox.DataBind();
            }
        }

        private void list_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // The combo's NamingContainer is the filtering row, which can raise the grid's Filter
            // command for this column.
            var filteringItem = (GridFilteringItem)((RadComboBox)o).NamingContainer;

            if (UniqueName == "Index")
            {
                // The Pair carries the filter function name and the column UniqueName, which
                // RadGrid reads when it handles the Filter command.
                filteringItem.FireCommandEvent("Filter", new Pair("EqualTo", UniqueName));

            }

            if (DataType.ToString() == "System.String")
            {
                // String columns filter with Contains, although the suggestions were fetched with
                // a prefix LIKE.
                filteringItem.FireCommandEvent("Filter", new Pair("Contains", UniqueName));
            }
            if (DataType.ToString() == "System.Double" || DataType.ToString() == "System.Int32" || DataType.ToString() == "System.Boolean" || DataType.ToString() == "System.Decimal" || DataType.ToString() == "System.DateTime")
            {
                filteringItem.FireCommandEvent("Filter", new Pair("EqualTo", UniqueName));
            }
        }


        /// <summary>
        /// Each shorter overload passes an empty string for the next missing argument. An empty
        /// filter means no RowFilter restriction, and an empty checkSecurity reverts impersonation.
        /// </summary>
        public DataView GetDataTable(IxcCPQuery query, Guid SiteGuid, Guid WebGuid, Guid ListGuid)
        {
            return GetDataTable(query, SiteGuid, WebGuid, ListGuid, "");
        }

        public DataView GetDataTable(IxcCPQuery query, Guid SiteGuid, Guid WebGuid, Guid ListGuid, string filter)
        {
            return GetDataTable(query, SiteGuid, WebGuid, ListGuid, filter, "");
        }

        public DataView GetDataTable(IxcCPQuery query, Guid SiteGuid, Guid WebGuid, Guid ListGuid, string filter, string ViewName)
        {
            return GetDataTable(query, SiteGuid, WebGuid, ListGuid, filter, ViewName, "");
        }

        public DataView GetDataTable(IxcCPQuery query, Guid SiteGuid, Guid WebGuid, Guid ListGuid, string filter, string ViewName, string checkSecurity)
        {
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetDataTable of ListItems Start: ", SiteActionsSwitch);
            // Stores the identifiers on the column so they reflect the most recent load.
            this.SiteGuid = SiteGuid;
            this.WebGuid = WebGuid;
            this.ListGuid = ListGuid;
            DataView dataview = null;
            AdjustSecurity(checkSecurity);
            string sLogMessage;

            // With the client object model and a chosen folder, the list comes from the folder's
            // parent list, so ListGuid is not used on this path.
            if (SPAccessC.isClientOM && query.Folder != null)
            {
                var list = query.Folder.GetParentList();
                dataview = GetDataTable(query, filter, ViewName, list);
            }
            else
            {
                // The web is disposed when the using block ends, after the list has been read and
                // the DataTable built.
                using (IxcCPWeb web = SPAccessA.GetWeb(SiteGuid, WebGuid))
                {
                    IxcCPList list = web.GetListByID(ListGuid);
                    dataview = GetDataTable(query, filter, ViewName, list);
                }
            }
            sLogMessage = dataview == null ? "DataView Is Null" : "DataView retrieved";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "GetDataTable of ListItems End: " + sLogMessage, SiteActionsSwitch);
            return dataview;
        }

        public DataView GetDataTable(IxcCPQuery query, string filter, string ViewName, IxcCPList list)
        {
            List = list;
            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Start Populating DataTable for List {0}", list.Title), SiteActionsSwitch);
            DataView dataview = null;
            string sLogMessage;

            // Row i of tblItems is matched to SPListItems[i] below, so both must keep the same
            // order and count.
            IxcCPListItemCollection SPListItems = ListItemsCommon.GetListItemsByQueryAndFolder(query, ViewName, list);
            DataTable tblItems = list.GetDataTable(SPListItems);

            sLogMessage = tblItems == null ? "DataTable is Empty" : "Datatable has " + tblItems.Rows.Count;
            LoggingUtil.WriteTrace(TraceLevel.Verbose, sLogMessage, SiteActionsSwitch);
            if (tblItems != null)
            {
                // These extra columns are filled per row. HasUniqueRoleAssignments is only ever
                // set to true, so items without unique permissions keep DBNull rather than false.
                tblItems.Columns.Add(new DataColumn("HasUniqueRoleAssignments", typeof(System.Boolean)));
                tblItems.Columns.Add(new DataColumn("IsFolder", typeof(string)));

                List<string> taxonomyFields = new List<string>();
                foreach (var field in list.Fields)
                {
                    // Both single and multi managed-metadata field types are collected by internal
                    // name so their raw values can be simplified.
                    if (field.TypeAsString == "TaxonomyFieldType" || field.TypeAsString == "TaxonomyFieldTypeMulti")
                    {
                        taxonomyFields.Add(field.InternalName);
                    }
                }

                for (int i = 0; i < tblItems.Rows.Count; i++)
                {
                    if (SPListItems[i].HasUniqueRoleAssignments == true)
                    {
                        tblItems.Rows[i]["HasUniqueRoleAssignments"] = true;
                    }
                    if (SPListItems[i].FileSystemObjectType == SPFileSystemObjectType.Folder)
                    {
                        tblItems.Rows[i]["IsFolder"] = "1";
                    }
                    else
                    {
                        tblItems.Rows[i]["IsFolder"] = "0";
                    }

                    foreach (string sTaxon in taxonomyFields)
                    {
                        // Only taxonomy fields that actually came through as table columns are
                        // rewritten.
                        if (tblItems.Columns.Contains(sTaxon))
                            tblItems.Rows[i][sTaxon] = FormatMMDString(tblItems.Rows[i][sTaxon].ToString());
                    }
                }
            }

            if (list.BaseTemplate == SPListTemplateType.Links)
            {
                // Any failure here, including a null tblItems or a missing URLwMenu column, is
                // logged with event id 860 and the table is returned unchanged.
                try
                {
                    Dictionary<string, string> dctFolders = new Dictionary<string, string>();
                    foreach (var folder in list.Folders)
                    {
                        // Keyed by folder Id text so it can be matched against each row's ID
                        // value. Add throws on duplicate keys, which lands in the catch below.
                        dctFolders.Add(folder.Id.ToString(), folder.Title);
                    }

                    // Commits pending row changes first, so the edits below start from an accepted
                    // state.
                    tblItems.AcceptChanges();
                    foreach (DataRow datarow in tblItems.Rows)
                    {
                        if (datarow["ID"] != null && dctFolders.ContainsKey(datarow["ID"].ToString()))
                        {
                            datarow.BeginEdit();
                            // For a row that is itself a folder, the link column shows the
                            // folder's title instead of a URL.
                            datarow["URLwMenu"] = dctFolders[datarow["ID"].ToString()];
                            datarow.EndEdit();
                        }

                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Link List Data Table tried to update folder url fields values" + ex.ToString(), SiteActionsSwitch, 860);
                }
            }

            if (tblItems != null)
            {
                tblItems.TableName = "tblItems";
                // The filter is applied as a DataView RowFilter over the in-memory table. When no
                // table was produced, null is returned.
                dataview = new DataView(tblItems);
                dataview.RowFilter = filter;
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Finished Populating DataTable for List {0}", list.Title), SiteActionsSwitch);
            return dataview;
        }

        /// <summary>
        /// Keeps only the label before the first "|" of each ";"-separated term: "Red|abc;Blue|def"
        /// becomes "Red, Blue". Empty input returns an empty string.
        /// </summary>
        private string FormatMMDString(string input)
        {
            List<string> output = new List<string>();
            string[] sValues = input.Split(';');
            foreach (string value in sValues)
            {
                output.Add(value.Split('|')[0]);
            }
            
            return string.Join(", ", output);
        }
    }

    /// <summary>
    /// Marked [Serializable] so instances can be stored through .NET binary serialization.
    /// </summary>
    [Serializable]
    public class GridColumns
    {
        public string ColumnName { get; set; }
        public SPFieldType ColumnType { get; set; }
    }

    [Serializable]
    public class xcSPFields
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string InternalName { get; set; }
        public SPFieldType FieldType { get; set; }
        public string ListId { get; set; }
    }


    /// <summary>
    /// Collects the settings for a copy or move of list items, including the source and destination
    /// field lists used to line up columns.
    /// </summary>
    [Serializable]
    public class xcCopyMoveListItemParams
    {
        public bool bIsRootWeb { get; set; }
        public bool bBackupDestination { get; set; }
        public bool bCopyListSecurity { get; set; }
        public int iDestinationSPVersion { get; set; }
        public string sDestinationFarmId { get; set; }
        public string sSiteGuid { get; set; }
        public string sWebGuid { get; set; }
        public string sNodeGuid { get; set; }
        public string sDestinationOverwrite { get; set; }
        public string sDestinationUser { get; set; }
        public string sDestinationFolderId { get; set; }
        public string sDestinationFolderUrl { get; set; }
        public string sDestinationRelativeUrl { get; set; }
        public string sBackupLocation { get; set; }
        public string sWebName { get; set; }
        public string sDestinationListName { get; set; }
        public string sDestinationSiteUrl { get; set; }
        public string sDestinationExpVersion { get; set; }

        public List<xcSPFields> SourceFieldsList { get; set; }
        public List<xcSPFields> DestinationFieldsList { get; set; }
    }

    /// <summary>
    /// Holds the identifiers and options for working with a site template, serializable like the
    /// other parameter classes.
    /// </summary>
    [Serializable]
    public class xcTemplateSiteParams
    {
        public string sWebName { get; set; }
        public string sFarmId { get; set; }
        public string sSiteGuid { get; set; }
        public string sWebGuid { get; set; }
        public string sSiteUrl { get; set; }
        public string sExpVersion { get; set; }
        public bool bIsRootWeb { get; set; }
    }
}
