// Part of the Telerik.Web.UI stand-in (Telerik UI for ASP.NET AJAX): reads field values, field names and sort
// order from whatever a RadGrid is bound to (data views, data rows, dictionaries, plain objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;

namespace Telerik.Web.UI
{
    internal static class GridDataHelper
    {
        public static List<object> ToList(IEnumerable data)
        {
            return data == null ? new List<object>() : data.Cast<object>().ToList();
        }

        public static object GetValue(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field))
            {
                return null;
            }
            DataRow dataRow = row as DataRow;
            if (dataRow != null)
            {
                return dataRow.Table.Columns.Contains(field) ? dataRow[field] : null;
            }
            IDictionary dictionary = row as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Contains(field) ? dictionary[field] : null;
            }
            DataRowView view = row as DataRowView;
            if (view != null)
            {
                return view.DataView.Table.Columns.Contains(field) ? view[field] : null;
            }
            return DataBinder.Eval(row, field);
        }

        public static IEnumerable<string> GetFieldNames(List<object> rows, IEnumerable data)
        {
            DataView dataView = data as DataView;
            if (dataView != null)
            {
                return dataView.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            }
            DataTable table = data as DataTable;
            if (table != null)
            {
                return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            }
            if (rows.Count == 0)
            {
                return Enumerable.Empty<string>();
            }
            object first = rows[0];
            if (first is DataRowView)
            {
                return ((DataRowView)first).DataView.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            }
            if (first is DataRow)
            {
                return ((DataRow)first).Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            }
            if (first is IDictionary)
            {
                return ((IDictionary)first).Keys.Cast<object>().Select(k => Convert.ToString(k));
            }
            return TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>()
                .Where(p => IsSimple(p.PropertyType)).Select(p => p.Name);
        }

        private static bool IsSimple(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan);
        }

        public static List<object> Sort(List<object> rows, GridSortExpressionCollection expressions)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (GridSortExpression expression in expressions)
            {
                if (expression.SortOrder == GridSortOrder.None || string.IsNullOrEmpty(expression.FieldName))
                {
                    continue;
                }
                string field = expression.FieldName;
                Func<object, object> key = r => Normalize(GetValue(r, field));
                bool descending = expression.SortOrder == GridSortOrder.Descending;
                if (ordered == null)
                {
                    ordered = descending ? rows.OrderByDescending(key, ValueComparer.Instance) : rows.OrderBy(key, ValueComparer.Instance);
                }
                else
                {
                    ordered = descending ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
                }
            }
            return ordered == null ? rows : ordered.ToList();
        }

        private static object Normalize(object value)
        {
            return value == DBNull.Value ? null : value;
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null) return y == null ? 0 : -1;
                if (y == null) return 1;
                if (x.GetType() == y.GetType() && x is IComparable)
                {
                    return ((IComparable)x).CompareTo(y);
                }
                return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture);
            }
        }
    }
}
