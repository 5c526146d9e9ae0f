// Stand-in for Telerik.Web.UI.GridEditableColumn (Telerik UI for ASP.NET AJAX): a column whose cells turn into
// editors in an edited row.
namespace Telerik.Web.UI
{
    public abstract class GridEditableColumn : GridColumn, IGridEditableColumn
    {
        public bool ReadOnly { get; set; }
        public bool ForceExtractValue { get; set; }

        public virtual bool IsEditable { get { return !ReadOnly; } }

        public GridColumn Column { get { return this; } }
    }
}
