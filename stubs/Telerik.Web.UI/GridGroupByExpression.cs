// Stand-in for Telerik.Web.UI.GridGroupByExpression (Telerik UI for ASP.NET AJAX): how a grid groups its rows.
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class GridGroupByExpression
    {
        private readonly List<GridGroupByField> selectFields = new List<GridGroupByField>();
        private readonly List<GridGroupByField> groupByFields = new List<GridGroupByField>();

        public GridGroupByExpression()
        {
        }

        /// <summary>
        /// Only keeps the string: SelectFields and GroupByFields stay empty in this stub, unlike
        /// Telerik, which parses the expression into select and group-by fields.
        /// </summary>
        public GridGroupByExpression(string expression)
        {
            Expression = expression;
        }

        public GridGroupByExpression(GridColumn column)
        {
            GridBoundColumn bound = column as GridBoundColumn;
            string field = bound != null ? bound.DataField : column.UniqueName;
            selectFields.Add(new GridGroupByField { FieldName = field, HeaderText = column.HeaderText });
            groupByFields.Add(new GridGroupByField { FieldName = field });
        }

        public string Expression { get; set; }
        public List<GridGroupByField> SelectFields { get { return selectFields; } }
        public List<GridGroupByField> GroupByFields { get { return groupByFields; } }
    }
}
