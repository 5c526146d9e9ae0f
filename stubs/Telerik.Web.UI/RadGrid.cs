// Stand-in for Telerik.Web.UI.RadGrid (Telerik UI for ASP.NET AJAX): a data-bound grid built on ASP.NET's
// CompositeDataBoundControl. It asks for its data through NeedDataSource, sorts and pages it itself, renders
// a plain HTML table of its columns and rows, and raises the item, command, sort and page events.
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadGrid : CompositeDataBoundControl
    {
        public const string SortCommandName = "Sort";
        public const string PageCommandName = "Page";
        public const string SelectCommandName = "Select";
        public const string DeselectCommandName = "Deselect";
        public const string EditCommandName = "Edit";
        public const string EditSelectedCommandName = "EditSelected";
        public const string UpdateCommandName = "Update";
        public const string CancelCommandName = "Cancel";
        public const string DeleteCommandName = "Delete";
        public const string DeleteSelectedCommandName = "DeleteSelected";
        public const string InitInsertCommandName = "InitInsert";
        public const string PerformInsertCommandName = "PerformInsert";
        public const string RebindGridCommandName = "RebindGrid";
        public const string RowClickCommandName = "RowClick";
        public const string FilterCommandName = "Filter";
        public const string ExportToExcelCommandName = "ExportToExcel";
        public const string ExportToCsvCommandName = "ExportToCsv";
        public const string ExportToPdfCommandName = "ExportToPdf";
        public const string ExportToWordCommandName = "ExportToWord";
        public const string ChangePageSizeCommandName = "ChangePageSize";

        private GridTableView masterTableView;
        private GridClientSettings clientSettings;
        private GridExportSettings exportSettings;
        private GridGroupingSettings groupingSettings;
        private bool boundThisRequest;
        private bool rebindRequested;

        public RadGrid()
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView
        {
            get
            {
                if (masterTableView == null)
                {
                    masterTableView = new GridTableView(this);
                }
                return masterTableView;
            }
        }

        internal StateBag GridState { get { return ViewState; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns { get { return MasterTableView.Columns; } }

        public GridDataItemCollection Items { get { return MasterTableView.Items; } }

        public GridItemCollection SelectedItems
        {
            get
            {
                GridItemCollection selected = new GridItemCollection();
                // Only the master table's items are gathered here, while Telerik's grid also
                // collects selected items from its detail tables.
                foreach (GridDataItem item in MasterTableView.Items)
                {
                    if (item.Selected)
                    {
                        selected.Add(item);
                    }
                }
                return selected;
            }
        }

        public GridIndexCollection SelectedIndexes
        {
            get
            {
                GridIndexCollection indexes = new GridIndexCollection();
                foreach (GridDataItem item in MasterTableView.Items)
                {
                    if (item.Selected)
                    {
                        indexes.Add(item.ItemIndex.ToString());
                    }
                }
                return indexes;
            }
        }

        public bool AllowPaging { get { return MasterTableView.AllowPaging; } set { MasterTableView.AllowPaging = value; } }
        public bool AllowCustomPaging { get { return MasterTableView.AllowCustomPaging; } set { MasterTableView.AllowCustomPaging = value; } }
        public int PageSize { get { return MasterTableView.PageSize; } set { MasterTableView.PageSize = value; } }
        public int CurrentPageIndex { get { return MasterTableView.CurrentPageIndex; } set { MasterTableView.CurrentPageIndex = value; } }
        public int VirtualItemCount { get { return MasterTableView.VirtualItemCount; } set { MasterTableView.VirtualItemCount = value; } }
        public bool AllowSorting { get { return MasterTableView.AllowSorting; } set { MasterTableView.AllowSorting = value; } }
        public bool AutoGenerateColumns { get { return MasterTableView.AutoGenerateColumns; } set { MasterTableView.AutoGenerateColumns = value; } }
        public bool ShowHeader { get { return MasterTableView.ShowHeader; } set { MasterTableView.ShowHeader = value; } }

        public bool AllowMultiRowSelection
        {
            get { object o = ViewState["AllowMultiRowSelection"]; return o != null && (bool)o; }
            set { ViewState["AllowMultiRowSelection"] = value; }
        }

        public bool AllowFilteringByColumn
        {
            get { object o = ViewState["AllowFilteringByColumn"]; return o != null && (bool)o; }
            set { ViewState["AllowFilteringByColumn"] = value; }
        }

        public string Skin
        {
            get { return (string)ViewState["Skin"] ?? ""; }
            set { ViewState["Skin"] = value; }
        }

        public RenderMode RenderMode
        {
            get { object o = ViewState["RenderMode"]; return o == null ? RenderMode.Classic : (RenderMode)o; }
            set { ViewState["RenderMode"] = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridClientSettings ClientSettings
        {
            get { return clientSettings ?? (clientSettings = new GridClientSettings()); }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridExportSettings ExportSettings
        {
            get { return exportSettings ?? (exportSettings = new GridExportSettings()); }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridGroupingSettings GroupingSettings
        {
            get { return groupingSettings ?? (groupingSettings = new GridGroupingSettings()); }
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridItemEventHandler ItemCreated;
        public event GridItemEventHandler ItemDataBound;
        public event GridItemEventHandler ItemEvent;
        public event GridCommandEventHandler ItemCommand;
        public event GridSortCommandEventHandler SortCommand;
        public event GridPageChangedEventHandler PageIndexChanged;
        public event GridPageSizeChangedEventHandler PageSizeChanged;
        public event GridCommandEventHandler EditCommand;
        public event GridCommandEventHandler UpdateCommand;
        public event GridCommandEventHandler CancelCommand;
        public event GridCommandEventHandler DeleteCommand;
        public event GridCommandEventHandler InsertCommand;
        public event EventHandler SelectedIndexChanged;
        public event GridColumnCreatingEventHandler ColumnCreating;
        public event GridColumnCreatedEventHandler ColumnCreated;
        public event GridDetailTableDataBindEventHandler DetailTableDataBind;
        public event OnGridExportingEventHandler GridExporting;
        public event EventHandler<GridBiffExportingEventArgs> BiffExporting;
        public event OnGridPdfExportingEventHandler PdfExporting;
        public event EventHandler<GridHTMLExportingEventArgs> HTMLExporting;
        public event EventHandler<ExportCellFormattingEventArgs> ExportCellFormatting;
        public event GridExcelBuilder.GridExcelMLExportStylesCreatedEventHandler ExcelMLExportStylesCreated;
        public event EventHandler<GridExcelBuilder.GridExcelMLWorkBookCreatedEventArgs> ExcelMLWorkBookCreated;
        public event GridExcelBuilder.GridExcelMLExportRowCreatedEventHandler ExcelMLExportRowCreated;

        /// <summary>Asks for the data again (NeedDataSource) and binds it.</summary>
        public void Rebind()
        {
            rebindRequested = true;
            OnNeedDataSource(new GridNeedDataSourceEventArgs(GridRebindReason.ExplicitRebind));
            DataBind();
        }

        protected virtual void OnNeedDataSource(GridNeedDataSourceEventArgs e)
        {
            if (NeedDataSource != null)
            {
                NeedDataSource(this, e);
            }
        }

        public override void DataBind()
        {
            boundThisRequest = true;
            base.DataBind();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The first request (or one whose items are not kept) asks for the data itself.
            if (!boundThisRequest && (ViewState["GridBound"] == null || !EnableViewState))
            {
                OnNeedDataSource(new GridNeedDataSourceEventArgs(Page != null && Page.IsPostBack ? GridRebindReason.PostBackEvent : GridRebindReason.InitialLoad));
                DataBind();
            }
            base.OnPreRender(e);
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            ViewState["GridBound"] = true;
        }

        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            Controls.Add(MasterTableView);
            return MasterTableView.CreateItems(dataSource, dataBinding);
        }

        internal void RaiseItemCreated(GridItem item)
        {
            OnItemCreated(new GridItemEventArgs(item));
        }

        internal void RaiseItemEvent(GridItemEventArgs e)
        {
            if (ItemEvent != null) ItemEvent(this, e);
        }

        internal void RaiseItemDataBound(GridItem item)
        {
            OnItemDataBound(new GridItemEventArgs(item));
        }

        internal void RaiseColumnCreating(GridColumnCreatingEventArgs e)
        {
            if (ColumnCreating != null) ColumnCreating(this, e);
        }

        internal void RaiseColumnCreated(GridColumn column)
        {
            if (ColumnCreated != null) ColumnCreated(this, new GridColumnCreatedEventArgs(column, MasterTableView));
        }

        protected virtual void OnItemCreated(GridItemEventArgs e)
        {
            if (ItemCreated != null) ItemCreated(this, e);
        }

        protected virtual void OnItemDataBound(GridItemEventArgs e)
        {
            if (ItemDataBound != null) ItemDataBound(this, e);
        }

        internal void RaiseDetailTableDataBind(GridDetailTableDataBindEventArgs e)
        {
            if (DetailTableDataBind != null) DetailTableDataBind(this, e);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            GridCommandEventArgs e = args as GridCommandEventArgs;
            if (e == null)
            {
                return false;
            }
            HandleCommand(e);
            return true;
        }

        internal void HandleCommand(GridCommandEventArgs e)
        {
            if (ItemCommand != null) ItemCommand(this, e);
            if (e.Canceled)
            {
                return;
            }
            GridTableView view = e.Item != null ? e.Item.OwnerTableView : MasterTableView;
            // Commands without a case here, such as the export commands, EditSelected,
            // DeleteSelected and RowClick, only reach ItemCommand in this stub, whereas Telerik's
            // grid exports its data on the export commands.
            switch (e.CommandName)
            {
                case SortCommandName:
                    {
                        string expression = Convert.ToString(e.CommandArgument);
                        GridSortOrder oldOrder = view.SortExpressions.GetSortOrder(expression);
                        GridSortOrder newOrder = oldOrder == GridSortOrder.None ? GridSortOrder.Ascending
                            : oldOrder == GridSortOrder.Ascending ? GridSortOrder.Descending : GridSortOrder.None;
                        GridSortCommandEventArgs se = new GridSortCommandEventArgs(e.Item, e.CommandSource, expression, oldOrder, newOrder);
                        if (SortCommand != null) SortCommand(this, se);
                        if (!se.Canceled)
                        {
                            view.SortExpressions.SetSortOrder(expression, newOrder, view.AllowMultiColumnSorting);
                            Rebind();
                        }
                        break;
                    }
                case PageCommandName:
                    {
                        int newIndex = view.GetPageIndexFromArgument(Convert.ToString(e.CommandArgument));
                        GridPageChangedEventArgs pe = new GridPageChangedEventArgs(e.Item, e.CommandSource, newIndex);
                        if (PageIndexChanged != null) PageIndexChanged(this, pe);
                        if (!pe.Canceled)
                        {
                            view.CurrentPageIndex = pe.NewPageIndex;
                            Rebind();
                        }
                        break;
                    }
                case ChangePageSizeCommandName:
                    {
                        int newSize = Convert.ToInt32(e.CommandArgument);
                        GridPageSizeChangedEventArgs pe = new GridPageSizeChangedEventArgs(e.Item, e.CommandSource, newSize);
                        if (PageSizeChanged != null) PageSizeChanged(this, pe);
                        if (!pe.Canceled)
                        {
                            view.PageSize = pe.NewPageSize;
                            view.CurrentPageIndex = 0;
                            Rebind();
                        }
                        break;
                    }
                case SelectCommandName:
                case DeselectCommandName:
                    {
                        GridDataItem item = e.Item as GridDataItem;
                        if (item != null)
                        {
                            if (!AllowMultiRowSelection && e.CommandName == SelectCommandName)
                            {
                                view.ClearSelectedItems();
                            }
                            item.Selected = e.CommandName == SelectCommandName;
                            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
                        }
                        break;
                    }
                case EditCommandName:
                    if (EditCommand != null) EditCommand(this, e);
                    if (!e.Canceled && e.Item != null)
                    {
                        e.Item.Edit = true;
                        Rebind();
                    }
                    break;
                case CancelCommandName:
                    if (CancelCommand != null) CancelCommand(this, e);
                    if (!e.Canceled)
                    {
                        view.ClearEditItems();
                        view.IsItemInserted = false;
                        Rebind();
                    }
                    break;
                case UpdateCommandName:
                    if (UpdateCommand != null) UpdateCommand(this, e);
                    if (!e.Canceled)
                    {
                        view.ClearEditItems();
                        Rebind();
                    }
                    break;
                case PerformInsertCommandName:
                    if (InsertCommand != null) InsertCommand(this, e);
                    if (!e.Canceled)
                    {
                        view.IsItemInserted = false;
                        Rebind();
                    }
                    break;
                case InitInsertCommandName:
                    view.IsItemInserted = true;
                    Rebind();
                    break;
                case DeleteCommandName:
                    if (DeleteCommand != null) DeleteCommand(this, e);
                    if (!e.Canceled)
                    {
                        Rebind();
                    }
                    break;
                case FilterCommandName:
                    {
                        string[] parts = Convert.ToString(e.CommandArgument).Split('|');
                        GridColumn column = parts.Length > 1 ? view.GetColumnSafe(parts[1]) : null;
                        if (column != null && e.Item != null)
                        {
                            // The filter function named in the argument is ignored and Contains is
                            // always used here, whereas Telerik's grid applies the function the
                            // user chose.
                            column.CurrentFilterFunction = GridKnownFunction.Contains;
                            view.FilterValues[column.UniqueName] = column.ReadFilterValue(e.Item[column.UniqueName]);
                            view.CurrentPageIndex = 0;
                            Rebind();
                        }
                        break;
                    }
                case RebindGridCommandName:
                    Rebind();
                    break;
            }
        }

        internal void RaiseGridExporting(GridExportingArgs e)
        {
            if (GridExporting != null) GridExporting(this, e);
        }

        internal void RaiseHtmlExporting(GridHTMLExportingEventArgs e)
        {
            if (HTMLExporting != null) HTMLExporting(this, e);
        }

        internal void RaiseBiffExporting(GridBiffExportingEventArgs e)
        {
            if (BiffExporting != null) BiffExporting(this, e);
        }

        internal void RaisePdfExporting(GridPdfExportingArgs e)
        {
            if (PdfExporting != null) PdfExporting(this, e);
        }

        internal void RaiseExportCellFormatting(ExportCellFormattingEventArgs e)
        {
            if (ExportCellFormatting != null) ExportCellFormatting(this, e);
        }

        internal void RaiseExcelMLExportStylesCreated(GridExcelBuilder.GridExportExcelMLStyleCreatedArgs e)
        {
            if (ExcelMLExportStylesCreated != null) ExcelMLExportStylesCreated(this, e);
        }

        internal void RaiseExcelMLWorkBookCreated(GridExcelBuilder.GridExcelMLWorkBookCreatedEventArgs e)
        {
            if (ExcelMLWorkBookCreated != null) ExcelMLWorkBookCreated(this, e);
        }

        internal void RaiseExcelMLExportRowCreated(GridExcelBuilder.GridExportExcelMLRowCreatedArgs e)
        {
            if (ExcelMLExportRowCreated != null) ExcelMLExportRowCreated(this, e);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string css = CssClass;
            string skin = string.IsNullOrEmpty(Skin) ? "" : " RadGrid_" + Skin;
            CssClass = ("RadGrid" + skin + " " + css).Trim();
            base.AddAttributesToRender(writer);
            CssClass = css;
        }
    }
}
