using System.Collections.Generic;
using System.Data;

namespace galsaRio.Logic
{
    /// <summary>
    /// Two permission rows are the same when every column holds the same value (the principal,
    /// the place, the level and each permission flag).
    /// </summary>
    public class MyPermissionDataRowComparer : IEqualityComparer<DataRow>
    {
        public bool Equals(DataRow x, DataRow y)
        {
            return DataRowComparer.Default.Equals(x, y);
        }

        public int GetHashCode(DataRow row)
        {
            return DataRowComparer.Default.GetHashCode(row);
        }
    }
}
