// Stand-in for Telerik.Web.UI.IGridEditableColumn (Telerik UI for ASP.NET AJAX): a grid column that has an editor.
namespace Telerik.Web.UI
{
    public interface IGridEditableColumn
    {
        bool IsEditable { get; }
        GridColumn Column { get; }
    }
}
