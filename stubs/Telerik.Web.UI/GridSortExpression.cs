// Stand-in for Telerik.Web.UI.GridSortExpression (Telerik UI for ASP.NET AJAX): one field and direction a grid sorts by.
using System;

namespace Telerik.Web.UI
{
    [Serializable]
    public class GridSortExpression
    {
        public string FieldName { get; set; }
        public GridSortOrder SortOrder { get; set; }

        public override string ToString()
        {
            return FieldName + (SortOrder == GridSortOrder.Descending ? " DESC" : " ASC");
        }
    }
}
