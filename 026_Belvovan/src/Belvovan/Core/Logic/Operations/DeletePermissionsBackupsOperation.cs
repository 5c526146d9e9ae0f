/*
 * Deletes selected permission backups: ProcessJob deserializes the job XML into
 * DupOrRestorePermParameters, stamps the task id on it and passes it to
 * PermissionsCommon.DeleteSelectedFromBackup. The string that call returns is discarded by
 * ProcessJob.
 */
using System.Collections.Generic;

using Belvovan.SPObjects;
using galsaRio.Logic;


namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Class implements Delete Permissions Backups Operation
    /// </summary>
    public class DeletePermissionsBackupsOperation : OperationBase
    {

        public DeletePermissionsBackupsOperation() { }

        #region ===== OperationBase Class Methods =====

        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            DupOrRestorePermParameters configData = CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(job.sParmXml);

            // The task id is carried inside the parameters because DeletePermissionsBackups
            // receives only them.
            configData.taskId = TaskID;

            DeletePermissionsBackups(configData);
        }

        #endregion

        public static string DeletePermissionsBackups(DupOrRestorePermParameters parms)
        {
            return PermissionsCommon.DeleteSelectedFromBackup(parms, parms.taskId);
        }
    }
}
