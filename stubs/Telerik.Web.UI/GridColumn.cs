// Stand-in for Telerik.Web.UI.GridColumn (Telerik UI for ASP.NET AJAX): a column of a RadGrid table: its header
// text, unique name, sort expression and how its cells are made and filled.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridColumn
    {
        private TableItemStyle headerStyle;
        private TableItemStyle itemStyle;

        protected GridColumn()
        {
            Visible = true;
            Display = true;
            Groupable = true;
            Reorderable = true;
        }

        public GridTableView Owner { get; internal set; }
        public string UniqueName { get; set; }
        public string HeaderText { get; set; }
        public string HeaderTooltip { get; set; }
        public string SortExpression { get; set; }
        public string GroupByExpression { get; set; }
        public bool Visible { get; set; }
        public bool Display { get; set; }
        public bool Groupable { get; set; }
        public bool Reorderable { get; set; }
        public bool Resizable { get; set; }
        public bool AllowFiltering { get; set; }
        public bool AllowSorting { get; set; } = true;
        public int OrderIndex { get; set; }
        public string ColumnGroupName { get; set; }
        public string FilterControlWidth { get; set; }
        public GridKnownFunction CurrentFilterFunction { get; set; }
        public string CurrentFilterValue { get; set; } = "";
        public bool AutoPostBackOnFilter { get; set; }
        public bool ShowFilterIcon { get; set; } = true;

        public TableItemStyle HeaderStyle { get { return headerStyle ?? (headerStyle = new TableItemStyle()); } }
        public TableItemStyle ItemStyle { get { return itemStyle ?? (itemStyle = new TableItemStyle()); } }

        public abstract string ColumnType { get; }

        /// <summary>Makes the cell's content; a header cell gets the header text or the sort link.</summary>
        public virtual void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            if (inItem is GridHeaderItem)
            {
                if (headerStyle != null) cell.ApplyStyle(headerStyle);
                string text = HttpUtility.HtmlEncode(HeaderText ?? "");
                GridTableView view = inItem.OwnerTableView;
                if (view != null && view.AllowSorting && AllowSorting && !string.IsNullOrEmpty(SortExpression))
                {
                    LinkButton link = new LinkButton();
                    link.ID = "Sort" + UniqueName;
                    cell.Controls.Add(link);
                    link.Text = text;
                    link.CommandName = RadGrid.SortCommandName;
                    link.CommandArgument = SortExpression;
                    link.ToolTip = "Click here to sort";
                    GridSortOrder order = view.SortExpressions.GetSortOrder(SortExpression);
                    if (order != GridSortOrder.None)
                    {
                        cell.CssClass = order == GridSortOrder.Ascending ? "rgSorted rgSortAsc" : "rgSorted rgSortDesc";
                    }
                }
                else
                {
                    cell.Text = text;
                }
                if (!string.IsNullOrEmpty(HeaderTooltip)) cell.ToolTip = HeaderTooltip;
            }
            else if (itemStyle != null)
            {
                cell.ApplyStyle(itemStyle);
            }
        }

        /// <summary>Fills the cell of a data row from the row's data.</summary>
        public virtual void PopulateCell(TableCell cell, object dataItem)
        {
        }

        public override string ToString()
        {
            return UniqueName;
        }
    

        /// <summary>Makes the filter controls of the column's cell in the filter row: a text box and a filter button.</summary>
        protected virtual void SetupFilterControls(TableCell cell)
        {
            TextBox box = new TextBox();
            box.ID = "FilterTextBox_" + UniqueName;
            cell.Controls.Add(box);
            // This stub's filter button always posts a Contains filter command for the column and
            // ignores CurrentFilterFunction, unlike RadGrid, whose filter button opens a menu for
            // choosing the filter function.
            Button button = new Button();
            button.ID = "Filter_" + UniqueName;
            button.Text = "Filter";
            button.CommandName = RadGrid.FilterCommandName;
            button.CommandArgument = "Contains|" + UniqueName;
            cell.Controls.Add(button);
        }

        /// <summary>Shows the column's current filter value in its filter controls.</summary>
        protected virtual void SetCurrentFilterValueToControl(TableCell cell)
        {
            TextBox box = cell.Controls.Count > 0 ? cell.Controls[0] as TextBox : null;
            if (box != null) box.Text = CurrentFilterValue ?? "";
        }

        /// <summary>Reads the filter value the user entered in the column's filter controls.</summary>
        protected virtual string GetCurrentFilterValueFromControl(TableCell cell)
        {
            TextBox box = cell.Controls.Count > 0 ? cell.Controls[0] as TextBox : null;
            return box == null ? "" : box.Text;
        }

        internal void InitializeFilterCell(TableCell cell)
        {
            SetupFilterControls(cell);
            SetCurrentFilterValueToControl(cell);
        }

        internal string ReadFilterValue(TableCell cell)
        {
            return GetCurrentFilterValueFromControl(cell);
        }
    }
}
