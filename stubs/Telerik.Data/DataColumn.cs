// Stand-in for Telerik.Data's DataColumn (Silverlight): a column's name and value type.
using System;

namespace Telerik.Data
{
    public class DataColumn
    {
        public string ColumnName { get; set; }

        public Type DataType { get; set; }
    }
}
