// Stand-in for Telerik.Web.UI.GridBoundColumn (Telerik UI for ASP.NET AJAX): a column showing one data field as text.
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridBoundColumn : GridEditableColumn
    {
        private string dataField;

        public string DataField
        {
            get { return dataField; }
            set
            {
                dataField = value;
                if (string.IsNullOrEmpty(UniqueName)) UniqueName = value;
                if (string.IsNullOrEmpty(SortExpression)) SortExpression = value;
            }
        }

        public string DataFormatString { get; set; }
        public bool HtmlEncode { get; set; }
        public string EmptyDataText { get; set; } = "&nbsp;";
        public Type DataType { get; set; }
        public int MaxLength { get; set; }

        public override string ColumnType { get { return "GridBoundColumn"; } }

        /// <summary>In an edited row a non-read-only column gets a text box.</summary>
        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (inItem is GridDataItem && inItem.IsInEditMode && !ReadOnly)
            {
                // MaxLength is not applied to this box, though Telerik's column limits its edit
                // text box by it.
                TextBox box = new TextBox();
                box.ID = "TB_" + UniqueName;
                cell.Controls.Add(box);
            }
        }

        public override void PopulateCell(TableCell cell, object dataItem)
        {
            object value = GridDataHelper.GetValue(dataItem, DataField);
            TextBox box = cell.Controls.Count > 0 ? cell.Controls[0] as TextBox : null;
            if (box != null)
            {
                box.Text = value == null || value == DBNull.Value ? "" : Convert.ToString(value);
                return;
            }
            cell.Text = FormatValue(value);
        }

        protected virtual string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return EmptyDataText;
            }
            string text = string.IsNullOrEmpty(DataFormatString) ? Convert.ToString(value) : string.Format(DataFormatString, value);
            if (text.Length == 0)
            {
                return EmptyDataText;
            }
            return HtmlEncode ? HttpUtility.HtmlEncode(text) : text;
        }
    }
}
