/*
 * Runs anomalous activity processing for the whole farm and saves the report under type FARM, with
 * either the farm Id or the configuration site ID.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using Belvovan.SPAccessCore;

namespace Belvovan.AdminBridge.Logic.Operations
{
    public static class CPAnomalousActivity
    {
        /// <summary>
        /// To Process all the anomalous activity.
        /// </summary>
        public static void ProcessAnomalousActivity()
        {
            List<PTTreeNode> farmSelectedScope = null;
            string farmname = "";
            Guid farmguid = Guid.Empty;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                SPObjects.IxcCPFarm cpfarm = SPAccessC.GetCPFarm();
                farmname = cpfarm.Name;
                farmguid = cpfarm.Id;
            });

            // Under the client object model, the scope comes from SplitFarmSelection(null) and the
            // report ID switches from the farm Id to the configuration site ID. Otherwise the
            // scope is built from the farm Id and name read above.
            if (SPAccessC.isClientOM)
            {
                farmSelectedScope = SPAccessAdmin.SPACompatible.SplitFarmSelection(null);
                farmguid = SPAccessC.GetCPConfigurationSite().ID;
            }
            else
            {
                farmSelectedScope = AnomalousActivityActions.GetFarmSelectionScope(farmguid, farmname);
            }

            string saveReportType = "FARM";
            string saveReportId = farmguid.ToString();
            AnomalousActivityActions.ProcessAnomalousActivity(saveReportType, saveReportId, farmSelectedScope);
        }
    }
}
