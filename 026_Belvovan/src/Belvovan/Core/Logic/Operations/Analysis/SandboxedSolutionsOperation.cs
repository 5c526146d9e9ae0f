/*
 * Lists the sandboxed solutions in each site collection's Solution Gallery, one row per gallery
 * item whose name matches the filter given to ProcessAuxilliary. Only site collections where the
 * current user is a site collection admin are read. Each row carries the file name, version,
 * modified time and solution ID. It also carries a status, taken from the site's installed
 * solution when one with that ID exists, and a resource usage value rounded to two decimals.
 * isRowValuable then keeps only rows that got a file name.
 */
namespace Belvovan.Core.Logic.Operations.Analysis
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using Microsoft.SharePoint;
    using galsaRio.Logic;
    using Belvovan.Core.Logic.Details;
    using Belvovan.CommonCore;
    using Belvovan.CPCommon;
    using Belvovan.SPAccessCore;
    using Belvovan.Core.Logic.CommonProcessing;

    public class SandboxedSolutionsOperation : OperationBase
    {
        #region Properties

        /// <summary>
        /// Static, so the filter set by ProcessAuxilliary is shared by every instance of this
        /// operation; empty means every solution matches.
        /// </summary>
        private static string SolutionName = string.Empty;

        #endregion

        #region Methods

        public SandboxedSolutionsOperation() { }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Lowercased and trimmed so the case-insensitive Contains test below works; the method
            // returns no user list.
            SolutionName = sAuxilliary[0].ToLower().Trim();
            return null;
        }

        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            try
            {
                if (Details1.isUserSCAdmin(spSiteColl.RootWeb, this.trv.sCurrentUser, null))
                {
                    SPList spList = spSiteColl.RootWeb.Lists["Solution Gallery"];
                    string webTitle = galsaRio.Logic.Common.GetDisplayName(spSiteColl.RootWeb, false);
                    workRow["Web"] = webTitle;

                    List<int> indexList = new List<int>();
                    int pages = 0;
                    // Pages of 50 items: 120 items give 120/50 + 1 = 3 pages, and 100 items also
                    // give 3, the last page then holding nothing. Each call passes in the index
                    // list that the previous GetListItemsColl call returned.
                    pages = (spList.ItemCount / 50) + 1;
                    string solutionId = string.Empty;
                    Guid gSolutionId = Guid.Empty;
                    string status = string.Empty;

                    if (pages > 0)
                    {
                        List<int> nextLinkIndexList = null;

                        for (int i = 0; i < pages; ++i)
                        {
                            SPListItemCollection spItemColl = ListItemsCommon.GetListItemsColl((nextLinkIndexList == null) ? indexList : nextLinkIndexList, spList, string.Empty, 50, null, out nextLinkIndexList);

                            foreach (SPListItem spListItem in spItemColl)
                            {
                                // Name is compared in lowercase, so a filter "crm" matches
                                // "MyCRM.wsp".
                                if (string.IsNullOrEmpty(SolutionName) || spListItem["Name"].ToString().ToLower().Contains(SolutionName))
                                {
                                    workRow["SolutionFileName"] = (spListItem["Name"] != null) ? spListItem["Name"].ToString() : string.Empty;
                                    workRow["Version"] = (spListItem["Version"] != null) ? spListItem["Version"].ToString() : string.Empty;
                                    workRow["Modified"] = (spListItem["Modified"] != null) ? spListItem["Modified"] : string.Empty;

                                    solutionId = (spListItem["SolutionId"] != null) ? spListItem["SolutionId"].ToString() : string.Empty;
                                    workRow["SolutionID"] = solutionId.ToString();
                                    status = (spListItem["Status"] != null) ? spListItem["Status"].ToString() : string.Empty;

                                    // The gallery's own Status text is kept unless it and the ID
                                    // are both present and the site's Solutions collection holds
                                    // an SPUserSolution with that ID. In that case the solution's
                                    // status enum is mapped to display text.
                                    if (!string.IsNullOrEmpty(status) && !string.IsNullOrEmpty(solutionId))
                                    {
                                        gSolutionId = new Guid(solutionId);
                                        SPUserSolution spUserSolution = spSiteColl.Solutions.Cast<SPUserSolution>().Where(s => s.SolutionId == gSolutionId).FirstOrDefault();

                                        if (spUserSolution != null)
                                        {
                                            status = GetSolutionStatusString(spUserSolution.Status);
                                        }
                                    }

                                    string resourceUsage = string.Empty;

                                    if (spListItem["Resource Usage"] != null)
                                    {
                                        string lookupFieldName = "LookupQuota";
                                        // Stays "0.00" when the lookup field is missing or empty;
                                        // when "Resource Usage" itself is null, the value stays
                                        // empty.
                                        resourceUsage = "0.00";

                                        if (spList.Fields.ContainsField(lookupFieldName))
                                        {
                                            Guid usageGuid = spList.Fields[lookupFieldName].Id;
                                            if (spListItem[usageGuid] != null)
                                            {
                                                // Keeps the part before the first semicolon and
                                                // rounds it to two decimals: "3.14159;..." becomes
                                                // "3.14", while 1.5 prints as "1.5" because ToString
                                                // drops trailing zeros.
                                                resourceUsage = spListItem[usageGuid].ToString().Split(';')[0].ToString();

                                                if (!string.IsNullOrEmpty(resourceUsage))
                                                {
                                                    resourceUsage = Math.Round(System.Convert.ToDouble(resourceUsage), 2).ToString();
                                                }
                                            }
                                        }
                                    }

                                    workRow["ResourceUsage"] = resourceUsage;
                                    workRow["Status"] = status;

                                    // The filled row is handed to RenewRowSimple, and the returned
                                    // row becomes the one the next matching item writes into.
                                    workRow = this.trv.RenewRowSimple(workRow, level);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the rest of this site collection and is traced at Verbose
                // level; the method returns false in every path.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "ProcessSiteCollectionReport: " + ex.ToString(), Traverse.TraverseTimingSwitch);
            }

            return false;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // A row counts only if it got a solution file name.
            return galsaRio.Logic.Common.xc2string(workRow["SolutionFileName"]) != "";
        }

        /// <summary>
        /// returns string value from the sandboxed solution status.
        /// </summary>
        public static string GetSolutionStatusString(SPUserSolutionStatus status)
        {
            string strStatus = string.Empty;

            if (status == SPUserSolutionStatus.Activated)
            {
                strStatus = xcAdminResources.Activated;
            }
            else if (status == SPUserSolutionStatus.Deactivated)
            {
                strStatus = xcAdminResources.Deactivated;
            }
            else if (status == SPUserSolutionStatus.Disabled)
            {
                strStatus = xcAdminResources.Disabled2;
            }

            return strStatus;
        }

        #endregion
    }
}
