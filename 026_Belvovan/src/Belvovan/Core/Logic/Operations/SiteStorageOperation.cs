using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;
using galsaRio.Reports;


namespace Belvovan.Core.Logic.Operations
{
    public class SiteStorageOperation : OperationBase
    {
        public SiteStorageOperation()
            : base()
        {
            ProcessStorage = true;
            ProcessSiteStorage = true;
            SCLevelReport = true;
            ProcessDatesParm = true;
            CalculateDiscoveryOffset = true;
            AlwaysProcessSiteCollectionLive = false;
            AllowParallelProcessing = false;
        }

        #region Cached Data Management
        /// <summary>
        /// Handles the processing of the cached report data
        /// </summary>
        /// <param name="dt">DataTable that holds the cached data</param>
        public override void ProcessCachedReportData(ref System.Data.DataTable dt)
        {
            try
            {
                ReportsCommon.PrependFarmName(ref dt, this.trv);

                // Sorted largest first. rowOrder 0 is the largest site and holds the rank, but
                // only for the SITESTORAGE code, not the detail view.
                DataRow[] sortedRows = dt.Select("", "Size DESC");
                if (this.trv.sGOperationCode == "SITESTORAGE")
                {
                    int row = 0;
                    foreach (DataRow workRow in sortedRows)
                    {
                        workRow["rowOrder"] = (row++).ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessCachedReportData SiteActivityOperation exception: " + ex.ToString(),Traverse.TraverseTimingSwitch); 
            }
        }
        #endregion Cached Data Management

        #region Retrieve Data
        /// <summary>
        /// Specify which data to be processed in GetDataFromServer(). The table structures created is different from other reports.
        /// </summary>
        /// <param name="guid">GUID: site collection url</param>
        /// <param name="RootType">Level: site collection or web</param>
        /// <param name="asOfDate">Date: today</param>
        /// <param name="upperLevel">Whether go deep into further level</param>
        /// <param name="selection">Selected item: good for SCHEDULER</param>
        /// <param name="sUser">Sessionuser</param>
        /// <param name="isFromScheduler">Whether is SCHEDULER</param>
        /// <param name="TaskID">taskid</param>
        /// <returns>DataSet</returns>
        public static DataSet GetSiteStorage(string guid, string RootType, string asOfDate, string upperLevel, List<PTTreeNode> selection,
            string sUser, bool isFromScheduler, string TaskID = null)
        {
            // Specify columns need to be processed {GetDataFromServer/ProcessDataToCache -> AssignColumn}
            string[] temColumns = { "WAPINIT", "SITE", "WEB", "SITEURL", "WEBGUID", "SITEGUID", "WEBURL", 
            "STORAGE", "CONTENTDB", "Experience" }; 
            
            string opCode = "SITESTORAGE";
            bool pastData = false;
            
            // With no upper level the detail operation is used. Otherwise a date other than today
            // requests stored history instead of live data. DateTime.Parse throws on an
            // unparseable date.
            if (string.IsNullOrEmpty(upperLevel))
            {
                opCode = "SITESTORAGEDTL";
            }
            else if (DateTime.Parse(asOfDate) != DateTime.Today)
            {
                pastData = true;
            }

            DataSet dSet;
            dSet = ReportsCommon.GetTraverseDS(SPLevel.WEB, opCode, temColumns, asOfDate, guid, RootType, pastData, isFromScheduler, sUser, null, selection, TaskID);
            return dSet;
        }

        /// <summary>
        /// Filter/format data table after Traverse is completed
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            UserNameCleaner.CleanLoginNames(ref dt, new List<string> { "Owner" }, false);
        }

        #endregion Retrieve Data


    }
}
