/*
 * Produces the farm's web application summary, expanding each cached web application row into one
 * row per content database. ProcessCachedReportData dispatches on the object model: under the
 * client OM it leaves the table as it is, otherwise ProcessSummaryWAP replaces it. That method
 * adds the extra columns, stamps the farm name, appends rows for farm web applications missing
 * from the cache and loads the exclusion list into trv.WAPExclude. It then builds a new table from
 * live SPWebApplication and content database data. GetGuid supplies the lower-cased key that both
 * the cache scan and the farm scan compare.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using galsaRio.Logic;
using galsaRio.Reports;

using Belvovan;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.CommonProcessing;

using Belvovan.Core.Logic;


namespace Belvovan.Core.Logic.Operations
{
    public class SummaryWapOperation : OperationBase
    {
        public SummaryWapOperation()
            : base()
        {
            ProcessDatesParm = true;
            CalculateDiscoveryOffset = true;
        }

        public override void ProcessCachedReportData(ref DataTable dt)
        {
            if (SPAccessC.isClientOM)
            {
                ProcessSummaryWAPOnline(ref dt);
            }
            else
            {
                // The returned table replaces dt, which is why dt is passed by ref.
                dt = ProcessSummaryWAP(ref dt);
            }
        }
      
        public static DataSet GetWAPSummary(string asOfDate, List<PTTreeNode> selection, System.Web.HttpContext Context)
        {
            string[] rgAux = new string[0];
            // Runs a farm-level SUMMARYWAP traversal with no auxiliary options for the given as-of
            // date and selection.
            return ReportsCommon.GetTraverseDS(SPLevel.FARM, "SUMMARYWAP", rgAux, asOfDate, "", "FARM", true, false, null, null, selection, "");
        }

        private DataTable ProcessSummaryWAP(ref DataTable dt)
        {
            // clone to retrive the schema, then add the customized columns
            DataTable newDtTable = dt.Clone();
            // The clone is taken before AddColumns, then both tables get the same added columns in
            // the same order, so column indexes line up for the copy below.
            AddColumns(ref dt);
            AddColumns(ref newDtTable);

            IxcCPFarm farm = SPAccessC.GetCPFarm();
            string farmID = farm.Id.ToString();
            string farmName = Linq.GetFarm(farmID).FARMNAME;

            // Must run before the main loop: it fills FARMNAME and collects the GUIDs that
            // SearchNewProcessedItems uses to avoid duplicating cached web applications.
            List<string> processedGuids = LoadProcesedGuids(ref dt, farmName);
            SearchNewProcessedItems(ref dt, processedGuids, farm);

            // Fills trv.WAPExclude, which is read below to mark excluded web applications.
            DiscoveryOperation.GetExcludedWAPs(trv);

            foreach (DataRow row in dt.Rows)
            {
                string sGuid = GetGuid(row);
                //workRow["WAPGUID"] doesn't contain Guid for catched TCBs - it returns wap number in this case.
                SPWebApplication WebApplication = (SPWebApplication)farm.GetObject(new Guid(sGuid));
                string url = string.Empty;
                bool isClaimEnabled = false;
                if (WebApplication != null)
                {
                    // Get the url of the web application
                    url = SPAccessC.GetWAPUrl(WebApplication);
                    // Claims are checked only on SPV14 or later; older versions report false.
                    isClaimEnabled = VersionCompatible.VersionNumber >= SPVersion.SPV14 ? VersionCompatible.IsClaimsEnabled(WebApplication) : false;
                }
                // A row whose web application cannot be resolved or has no URL produces no output
                // rows, so it drops out of the returned table.
                if (url != "") // this is a valid web app
                {
                    // Get and set data about its Content Databases
                    int cdCounter = 0;
                    foreach (SPContentDatabase cd in WebApplication.ContentDatabases)
                    {
                        DataRow newRow = newDtTable.NewRow();
                        //copy the original data
                        for (int i = 0; i < (newDtTable.Columns.Count - 3); i++)
                        {
                            // Copies all but the last three columns; the added report columns are
                            // set explicitly below.
                            newRow[i] = row[i];
                        }
                        if (trv.WAPExclude.Contains(WebApplication.Id))
                        {
                            newRow["WAP"] = newRow["WAP"].ToString() + " " + xcAdminResources.ExcludedFromDiscovery;
                            newRow["EXCLUDED"] = "1";
                        }
                        else
                        {
                            newRow["EXCLUDED"] = "0";
                        }
                        newRow["ClaimsEnabled"] = isClaimEnabled;
                        newRow["URL"] = url;
                        newRow["CDName"] = cd.Name;
                        newRow["CDServer"] = cd.Server;
                        newRow["CurrentSites"] = cd.CurrentSiteCount;
                        newRow["MaxSites"] = cd.MaximumSiteCount;
                        newRow["SiteCollection"] = WebApplication.Sites.Count;
                        newRow["AppPool"] = WebApplication.ApplicationPool.Name;
                        newRow["AppIdentity"] = WebApplication.ApplicationPool.Username;
                        newRow["FARMNAME"] = farmName;
                        newDtTable.Rows.Add(newRow);


                        // Aggregate counts stay only on a web application's first content database
                        // row. For example, with three databases and Size 500, the rows carry 500,
                        // 0 and 0, so summing them gives 500. CurrentSites and MaxSites remain per
                        // database.
                        if (cdCounter > 0)
                        {
                            // beware: If this is used in a loop, these data should be assigned only once (on the first row).
                            // Otherwise you can get to astronomically high number in these columns, 
                            // multiplying each with the number of anchestor levels

                            newRow["AppCount"] = 0;
                            newRow["ListCount"] = 0;
                            newRow["SiteCount"] = 0;
                            newRow["FileCount"] = 0;
                            newRow["Size"] = 0;
                            newRow["SiteCollection"] = 0;
                            newRow["HITS"] = 0;
                        }
                        cdCounter++;
                    }
                }
            }
            return newDtTable;
        }

        private void ProcessSummaryWAPOnline(ref DataTable dt)
        {
        }

        /// <summary>
        /// The three report columns are always added; SITE, SITEURL and SITEGUID are added only
        /// when absent.
        /// </summary>
        private void AddColumns(ref DataTable dt)
        {
            dt.Columns.Add(new DataColumn("ClaimsEnabled", typeof(Boolean)));
            dt.Columns.Add(new DataColumn("FARMNAME", typeof(String)));
            dt.Columns.Add(new DataColumn("EXCLUDED", typeof(String)));
            if ( !dt.Columns.Contains("SITE"))
            {
                dt.Columns.Add(new DataColumn("SITE", typeof(String)));
            }
            if ( !dt.Columns.Contains("SITEURL"))
            {
                dt.Columns.Add(new DataColumn("SITEURL", typeof(String)));
            }
            if ( !dt.Columns.Contains("SITEGUID"))
            {
                dt.Columns.Add(new DataColumn("SITEGUID", typeof(String)));
            }
        }

        private string GetGuid(DataRow row)
        {
            // Lower-cased so it matches the lower-cased web application IDs compared in
            // SearchNewProcessedItems.
            return (SPAccessC.isClientOM ? row["SITEGUID"].ToString() : row["WAPGUID"].ToString()).ToString().ToLower();
        }

        private List<string> LoadProcesedGuids(ref DataTable dt, string farmName)
        {
            List<string> Guids = new List<string>();
            foreach (DataRow wapRow in dt.Rows)
            {
                wapRow["FARMNAME"] = farmName;
                string sGuid = GetGuid(wapRow);
                if (!Guids.Contains(sGuid))
                {
                    Guids.Add(sGuid);
                }
            }
            return Guids;
        }

        
        /// <summary>
        /// Adds a placeholder row for each farm web application absent from the cached data:
        /// AppCount 1, its site collection count, all other totals zero and isANL set to 1.
        /// </summary>
        private void SearchNewProcessedItems(ref DataTable dt, List<String> Guids, IxcCPFarm farm)
        {
            foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
            {
                string cuid = wap.Id.ToString().ToLower();
                if (!Guids.Contains(cuid))
                {
                    DataRow NewRow = dt.NewRow();
                    NewRow["FARMGUID"] = farm.Id.ToString();
                    NewRow["WAP"] = Common.GetDisplayName(SPAccessC.GetCPWap(wap), false);
                    NewRow["AppCount"] = 1 ;
                    NewRow["SiteCollection"] = wap.Sites.Count ;
                    NewRow["ListCount"] = 0 ;
                    NewRow["SiteCount"] = 0 ;
                    NewRow["FileCount"] = 0 ;
                    NewRow["Size"] = 0 ;
                    NewRow["MinQuota"] = -0;
                    NewRow["HITS"] = 0 ;
                    NewRow["isANL"] = 1;
                    NewRow["WAPGUID"] = cuid;
                    dt.Rows.Add(NewRow);
                }
            }            
        }
    }

}
