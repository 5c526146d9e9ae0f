/*
 * Clears audit log entries from site collections as a traversal action. For each site collection
 * that passes proceedWithProcessing, DeleteAuditLogs removes entries older than trv.asOfDateEnd
 * through the SharePoint audit API and saves the change. If that fails, it writes a task detail
 * and deletes that site collection's archived records between trv.asOfDate and trv.asOfDateEnd
 * from the external audit database, inside a transaction. WriteCustomAuditRecord reports success
 * without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using System.Diagnostics;
using Belvovan.Lib;
using Belvovan.Core;
using Belvovan.Datalayer;

namespace Belvovan.Core.Logic.Operations
{
    public class DeleteAuditLogsOperation : OperationBase
    {
        

        internal override bool WriteCustomAuditRecord(SPAudit audit)
        {

            // SPAudit object does not have a DELETE ANY event
            return true;
        }

        /// <summary>
        /// Always returns true, even when the site collection is excluded by content database or
        /// the deletion fails. blnIncludeChanged is not used.
        /// </summary>
        public override bool ProcessSiteCollectionAction( SPSite spSiteColl, bool blnIncludeChanged )
        {
			
            // Content DB Exclusion
            if(proceedWithProcessing(spSiteColl))
            {
                DeleteAuditLogs(spSiteColl);
            }

            return true;
        }

        private void DeleteAuditLogs(SPSite spSiteColl)
        {
            try
            {
                // count is the number of entries DeleteEntries reports as removed, and it is
                // logged below together with the cutoff time.
                int count = spSiteColl.Audit.DeleteEntries(trv.asOfDateEnd);
                spSiteColl.Audit.Update();
                
                string msg = "Deleted audit records from the site collection located at " + spSiteColl.Url;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, AuditTransfer.AuditTransferSwitch);

                msg = "Deleted " + count.ToString() + " records from the content database before " + trv.asOfDateEnd.ToString() + ".";
                LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, AuditTransfer.AuditTransferSwitch);                

                
            }
            catch
            {
                // Any failure of the local delete reaches this block. The task detail is written
                // before the external delete is tried.
                TaskWriter.WriteTaskDetail(trv.taskID,trv.DBManager,spSiteColl.WebApplication, string.Format("The site collection located at {0} has failed to clear its audit log for task {1}.  Records for this site collection have been deleted from the specified external database.",spSiteColl.Url, trv.taskID),false); 

                string msg = String.Format("The site collection located at {0} has failed to clear its audit log for task {1}.  Records for this site collection will be deleted from the specified external database.", spSiteColl.Url, trv.taskID);
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, AuditTransfer.AuditTransferSwitch, 320);

                msg = "Deleting records between " + trv.asOfDate.ToString() + " and " + trv.asOfDateEnd.ToString() + " from the archive table.";
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, AuditTransfer.AuditTransferSwitch, 321);

                // This key names a separate connection opened with AuditTransfer.ConnectionString.
                // The finally block closes it only if GetConnection reports that it exists.
                string connectionKey = "DELETE_INVALID_AUDIT_ARCHIVE";        

                try
                {

                    Dictionary<string, object> dictParams = new Dictionary<string, object>();

                    dictParams.Add("@CONTROLPOINTTASKID", trv.taskID);
                    // Both bounds are passed as UTC, so the archive range is compared in UTC
                    // whatever the local time of trv.
                    dictParams.Add("@StartTime", trv.asOfDate.ToUniversalTime());
                    dictParams.Add("@EndTime", trv.asOfDateEnd.ToUniversalTime());
                    dictParams.Add("@SITECOLLECTIONGUID", spSiteColl.ID.ToString());

                    string sql = trv.DBManager.getSQL("SQL_Actions", "DELETE_AUDIT_LOG_RECORDS");

                    trv.DBManager.OpenConnection(connectionKey, AuditTransfer.ConnectionString);
                    // If ExecuteSQLWParams throws, the commit is skipped and the exception leaves
                    // this catch block, reaching the caller of ProcessSiteCollectionAction after
                    // the finally has run.
                    trv.DBManager.BeginTransaction(connectionKey);
                    trv.DBManager.ExecuteSQLWParams(connectionKey, sql, dictParams);
                    trv.DBManager.CommitTransaction(connectionKey);

                }
                finally
                {
                    if (trv.DBManager.GetConnection(connectionKey, false))
                        trv.DBManager.CloseConnection(connectionKey);
                }
            }
        }
    }
}
