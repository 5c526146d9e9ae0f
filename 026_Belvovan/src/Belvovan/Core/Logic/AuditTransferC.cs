using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// Writes one slice of audit records to the archive database in one transaction, so a slice is
    /// either archived whole or not at all (and then stays in the platform log).
    /// </summary>
    public static class AuditTransferC
    {
        /// <summary>The archive table; each column of the audit report goes to the column of the same name.</summary>
        public const string ArchiveTable = "AuditLog";

        public static bool SaveAuditReport(DataTable auditReport, string taskId, string connectionString, TraceSwitch traceSwitch)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction))
                    {
                        bulkCopy.DestinationTableName = ArchiveTable;
                        foreach (DataColumn column in auditReport.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }
                        bulkCopy.WriteToServer(auditReport);
                    }
                    transaction.Commit();
                }
            }
            Trace.WriteLineIf(traceSwitch != null && traceSwitch.TraceVerbose, string.Format("Task {0}: archived {1} audit records.", taskId, auditReport.Rows.Count));
            return true;
        }
    }
}
