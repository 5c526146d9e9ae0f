// Stand-in for Telerik.Data's DataRow (Silverlight): one value a column of its table.
using System;
using System.Collections.Generic;

namespace Telerik.Data
{
    public class DataRow
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal DataRow(DataTable table)
        {
            Table = table;
        }

        public DataTable Table { get; private set; }

        /// <summary>The value of a column of the table (null until set); other names throw.</summary>
        public object this[string columnName]
        {
            get
            {
                CheckColumn(columnName);
                object value;
                return values.TryGetValue(columnName, out value) ? value : null;
            }
            set
            {
                CheckColumn(columnName);
                values[columnName] = value;
            }
        }

        private void CheckColumn(string columnName)
        {
            if (!Table.ContainsColumn(columnName))
                throw new ArgumentException("Column '" + columnName + "' does not belong to the table.");
        }
    }
}
