// Stand-in for Telerik.Data's DataTable (Silverlight): a table of typed, named columns and rows.
using System.Collections.Generic;

namespace Telerik.Data
{
    public class DataTable
    {
        public DataTable()
        {
            Columns = new List<DataColumn>();
            Rows = new List<DataRow>();
        }

        public List<DataColumn> Columns { get; private set; }

        public List<DataRow> Rows { get; private set; }

        /// <summary>A new empty row of this table; it joins Rows once added there.</summary>
        public DataRow NewRow()
        {
            return new DataRow(this);
        }

        public bool ContainsColumn(string columnName)
        {
            return Columns.Exists(c => c.ColumnName == columnName);
        }
    }
}
