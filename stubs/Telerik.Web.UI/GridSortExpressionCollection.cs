// Stand-in for Telerik.Web.UI.GridSortExpressionCollection (Telerik UI for ASP.NET AJAX): what a grid table sorts
// by, in order; kept in view state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Web.UI
{
    [Serializable]
    public class GridSortExpressionCollection : List<GridSortExpression>
    {
        public void AddSortExpression(GridSortExpression expression)
        {
            RemoveAll(e => e.FieldName == expression.FieldName);
            Add(expression);
        }

        public void AddSortExpression(string expression)
        {
            string[] parts = (expression ?? "").Trim().Split(' ');
            AddSortExpression(new GridSortExpression
            {
                FieldName = parts[0],
                SortOrder = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? GridSortOrder.Descending : GridSortOrder.Ascending
            });
        }

        public GridSortOrder GetSortOrder(string fieldName)
        {
            GridSortExpression found = this.FirstOrDefault(e => e.FieldName == fieldName);
            return found == null ? GridSortOrder.None : found.SortOrder;
        }

        internal void SetSortOrder(string fieldName, GridSortOrder order, bool multiColumn)
        {
            if (!multiColumn)
            {
                RemoveAll(e => e.FieldName != fieldName);
            }
            RemoveAll(e => e.FieldName == fieldName);
            if (order != GridSortOrder.None)
            {
                Add(new GridSortExpression { FieldName = fieldName, SortOrder = order });
            }
        }

        public string GetSortString()
        {
            return string.Join(", ", this.Where(e => e.SortOrder != GridSortOrder.None).Select(e => e.ToString()));
        }
    

        public bool ContainsExpression(string expression)
        {
            return this.Any(e => e.FieldName == expression);
        }
    }
}
