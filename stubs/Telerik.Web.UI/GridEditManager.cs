// Stand-in for Telerik.Web.UI.GridEditManager (Telerik UI for ASP.NET AJAX): gives the editor of a column in an
// edited grid row.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridEditManager
    {
        private readonly GridEditableItem item;

        internal GridEditManager(GridEditableItem item)
        {
            this.item = item;
        }

        public GridColumnEditorBase GetColumnEditor(IGridEditableColumn column)
        {
            return GetColumnEditor(column.Column.UniqueName);
        }

        public GridColumnEditorBase GetColumnEditor(string columnUniqueName)
        {
            TableCell cell = item[columnUniqueName];
            foreach (System.Web.UI.Control control in cell.Controls)
            {
                if (control is CheckBox) return new GridBoolColumnEditor((CheckBox)control);
                if (control is RadComboBox) return new GridDropDownColumnEditor((RadComboBox)control);
                if (control is RadDatePicker) return new GridDateTimeColumnEditor((RadDatePicker)control);
                if (control is TextBox) return new GridTextColumnEditor((TextBox)control);
            }
            return new GridTextColumnEditor(cell);
        }
    }
}
