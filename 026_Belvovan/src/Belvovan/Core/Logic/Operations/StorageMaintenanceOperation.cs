/*
 * Runs a scheduled storage maintenance job. The parameter XML becomes StorageMaintenanceData and
 * UpdateActionData merges in the job and its selection. The action manager then runs it, and the
 * resulting warnings become the job's status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using galsaRio.Logic;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations
{
    public class StorageMaintenanceOperation : OperationBase
    {
        public override void ProcessJob(string taskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager actionManager = new ActionManager();
            StorageMaintenanceData act = CoreCommon.DeserializeXMLToObject<StorageMaintenanceData>(job.sParmXml);
            try
            {
                SchedulingCommon.UpdateActionData(job, selection, act);
                actionManager.StorageMaintenanceAction(taskID, act, true);
                job.sStatus = act.sWarnings;
            }
            catch (Exception ex)
            {
                // Exceptions are traced by message only and not rethrown, so the job status keeps
                // its earlier value.
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message, Traverse.TraverseTimingSwitch);
            }
        }
    }
}
