// Stand-in for Telerik.Reporting.ObjectDataSource (Telerik Reporting): a data source handing an object (a data set, table or list) to a report, with the member of it to use.
using System.Data;

namespace Telerik.Reporting
{
    public class ObjectDataSource
    {
        public ObjectDataSource()
        {
        }

        public ObjectDataSource(object dataSource, string dataMember)
        {
            DataSource = dataSource;
            DataMember = dataMember;
        }

        public string Name { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }

        /// <summary>The rows this source yields: the DataMember table of a data set, a table's rows, or the items of a list.</summary>
        internal DataTable ToTable()
        {
            DataSet set = DataSource as DataSet;
            if (set != null)
            {
                if (!string.IsNullOrEmpty(DataMember) && set.Tables.Contains(DataMember)) return set.Tables[DataMember];
                return set.Tables.Count > 0 ? set.Tables[0] : null;
            }
            if (DataSource is DataTable) return (DataTable)DataSource;
            if (DataSource is DataView) return ((DataView)DataSource).ToTable();
            return null;
        }
    }
}
