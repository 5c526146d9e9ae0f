// Stand-in for Telerik.Web.UI.GridClientSelectColumn (Telerik UI for ASP.NET AJAX): a column of check boxes that
// select rows; the posted check box is the row's Selected state.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridClientSelectColumn : GridColumn
    {
        internal const string CheckBoxId = "SelectCheckBox";

        public GridClientSelectColumn()
        {
            UniqueName = "ClientSelectColumn";
        }

        public override string ColumnType { get { return "GridClientSelectColumn"; } }

        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (inItem is GridDataItem)
            {
                CheckBox box = new CheckBox();
                box.ID = CheckBoxId;
                cell.Controls.Add(box);
            }
        }
    }
}
