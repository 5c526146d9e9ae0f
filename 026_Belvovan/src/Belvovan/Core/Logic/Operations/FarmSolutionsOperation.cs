/*
 * Lists the farm's solutions whose names contain a filter text, one report row per solution with
 * its deployment details. ProcessAuxilliary stores the filter in a static field shared by all
 * instances, so it must run before ProcessFarmOperation. Rows are produced under elevated
 * privileges, and only when the current user is a farm administrator; otherwise a trace line is
 * written and the table is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using galsaRio.Logic;

using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.CommonCore; using Belvovan.Datalayer; using Belvovan.Lib;
using Belvovan.CPCommon;


namespace Belvovan.Core.Logic.Operations
{
    public class FarmSolutionsOperation : OperationBase
    {
        static string SolutionName = string.Empty;

        public FarmSolutionsOperation() : base() { }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Lowercased and trimmed, and solution names are lowercased too, so "WSP" matches
            // "MySolution.wsp". An empty filter matches every solution because Contains("") is
            // true.
            SolutionName = sAuxilliary[0].ToLower().Trim();
            return null;
        }

        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            var localFarm = SPAccessC.GetFarm();
            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    // Non-administrators get no rows, only a trace message.
                    if (SPAccessC.IsUserFarmAdministrator(trv.sCurrentUser))
                    {
                        // Lazy query over the farm's solutions; the foreach below evaluates it
                        // inside the elevated block.
                        var solutions = from i in localFarm.Solutions
                                        where i.Name.ToLower().Contains(SolutionName)
                                        select i;

                        foreach (SPSolution solution in solutions)
                        {
                            var row = traverseTable.NewRow();
                            row["Farm"] = galsaRio.Logic.Common.getFarmObject().sName;
                            row["FarmGUID"] = localFarm.Id;
                            row["ContainsCASPolicy"] = solution.ContainsCasPolicy ? xcAdminResources.yes : xcAdminResources.no;
                            row["ContainsGlobalAssembly"] = solution.ContainsGlobalAssembly ? xcAdminResources.yes : xcAdminResources.no;
                            row["ContainsWebApplicationResource"] = solution.ContainsWebApplicationResource ? xcAdminResources.yes : xcAdminResources.no;
                            row["Deployed"] = (solution.Deployed ? xcAdminResources.Deployed : xcAdminResources.NotDeployed);
                            row["DeploymentState"] = GetSolutionDeploymentStateString(solution.DeploymentState);
                            row["DisplayName"] = solution.DisplayName;
                            row["SolutionFileName"] = solution.SolutionFile.Name;
                            row["TypeName"] = solution.TypeName.ToString();
                            row["Status"] = solution.Status;
                            row["LastOperationResult"] = solution.LastOperationResult;
                            row["LastOperationDetails"] = solution.LastOperationDetails;
                            row["LastOperationEndTime"] = solution.LastOperationEndTime.ToString();
                            row["SolutionID"] = solution.SolutionId.ToString();
                            row["ID"] = solution.Id.ToString();
                            row["Version"] = solution.Version.ToString();
                            traverseTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Logged in user is not a Farm Administrator on '" + localFarm.Name + "'. Report cannot be run.", Traverse.TraverseTimingSwitch);
                    }


                });
            }
            catch (Exception ex)
            {
                // Exceptions from the elevated block are traced and swallowed, and any rows
                // already added stay in the table.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, galsaRio.Logic.Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch);
            }
            // Returns false whether or not rows were added.
            return false;
        }

        /// <summary>
        /// Maps the four listed deployment states to resource text; any other value gives an empty
        /// string.
        /// </summary>
        public static string GetSolutionDeploymentStateString(SPSolutionDeploymentState dstate)
        {
            string stateStr = string.Empty;
            if (dstate == SPSolutionDeploymentState.NotDeployed)
                stateStr = xcAdminResources.NotDeployed;
            else if (dstate == SPSolutionDeploymentState.GlobalDeployed)
                stateStr = xcAdminResources.GlobalDeployed;
            else if (dstate == SPSolutionDeploymentState.WebApplicationDeployed)
                stateStr = xcAdminResources.WebApplicationDeployed;
            else if (dstate == SPSolutionDeploymentState.GlobalAndWebApplicationDeployed)
                stateStr = xcAdminResources.GlobalAndWebApplicationDeployed;

            return stateStr;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // Rows whose FARM value converts to empty text are not counted as valuable. The lookup
            // reaches the "Farm" column written above because DataRow lookup by name is
            // case-insensitive.
            return (galsaRio.Logic.Common.xc2string(workRow["FARM"]) != "");
        }
    }
}
