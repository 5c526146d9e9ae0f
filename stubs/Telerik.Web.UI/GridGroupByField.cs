// Stand-in for Telerik.Web.UI.GridGroupByField (Telerik UI for ASP.NET AJAX): a field of a grouping expression.
namespace Telerik.Web.UI
{
    public class GridGroupByField
    {
        public string FieldName { get; set; }
        public string FieldAlias { get; set; }
        public string HeaderText { get; set; }
        public string FormatString { get; set; }
        public GridSortOrder SortOrder { get; set; }
    

        public string HeaderValueSeparator { get; set; } = ": ";
    }
}
