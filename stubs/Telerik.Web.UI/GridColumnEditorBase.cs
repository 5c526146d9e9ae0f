// Stand-in for Telerik.Web.UI.GridColumnEditorBase (Telerik UI for ASP.NET AJAX): the editor of a column in an edited row.
namespace Telerik.Web.UI
{
    public abstract class GridColumnEditorBase
    {
    }
}
