/*
 * Grants access rights through Details1.UpdateRights, either during farm traversal or through
 * ActionManager when run as a scheduled job. With the server object model it passes the
 * configuration site's application pool account and the configuration root site URL. With the
 * client object model both stay empty strings.
 */
using System.Collections.Generic;

using System.Data;

using quaveRex.Logic.CommonProcessing;

using galsaRio.Logic;

using Microsoft.SharePoint;

using Belvovan.Core.Logic.Scheduling;

using Belvovan.CPCommon;
using Belvovan.Core.Logic.Details;

namespace Belvovan.Core.Logic.Operations.Actions
{
    public class GrantAccessRightsOperation : OperationBase
    {
        public GrantAccessRightsOperation()
        {
        }

        /// <summary>
        /// What gets granted depends only on the two values above and the task ID; the method
        /// always returns false.
        /// </summary>
        public override bool ProcessFarmOperation(System.Data.DataTable traverseTable, string type, string guid)
        {
            string AppPoolIDToAdd = "";
            if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
            {
                AppPoolIDToAdd = Belvovan.SPAccessCore.CoreSPCompatible.GetCPConfigSite().Site.WebApplication.ApplicationPoolUserName;
            }

            string rootWebUrl = "";
            if (!Belvovan.SPAccessCore.SPAccessC.isClientOM)
            { 
                rootWebUrl = Belvovan.SPAccessCore.SPAccessC.GetCPConfigurationRootSite().Url; 
            }

            Belvovan.Core.Logic.Details.Details1.UpdateRights(
                AppPoolIDToAdd,
                rootWebUrl,
                false,
                false,
                false,
                trv.taskID);

            return false;
        }

        /// <summary>
        /// Builds action data from the job and selection and lets ActionManager grant the rights,
        /// copying its warnings into the job status.
        /// </summary>
        public override void ProcessJob(string TaskID, galsaRio.Logic.xcJobDataContract job, List<galsaRio.Logic.PTTreeNode> selection, galsaRio.Logic.PTTreeNode common)
        {
            ActionManager am = new ActionManager();
            galsaRio.Logic.ActionDataHolder adh = new galsaRio.Logic.ActionDataHolder();
            SchedulingCommon.UpdateActionData(job, selection, adh);
            am.GrantAccessRights(job.TaskID, adh, common.guid.ToString(), common.type, true);
            job.sStatus = adh.sWarnings;
        }
    }
}
