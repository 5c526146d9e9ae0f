using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belvovan.CommonCore;
using galsaRio.Logic;
using galsaRio.Reports;
using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.Operations
{   
    /// <summary>
    /// Extend OperationBase class to provide processing details of site storage detail
    /// </summary>
    public class SiteStorageDTLOperation : OperationBase
    {
        /// <summary>
        /// Initialize Boleean to indicate processing path  
        /// </summary>
        public SiteStorageDTLOperation() : base()
        {
            ProcessSiteStorage = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
        }

        /// <summary>
        /// Processes the rows of data which get collected from data source during the Traverse process
        /// </summary>
        /// <param name="workRow">Each row of data traversed from data source</param>
        /// <returns>Boolean to indicate processing state</returns>
        internal override bool isRowValuable(DataRow workRow)
        {
            // Only rows that resolved to a web URL are kept.
            return Common.xc2string(workRow["WEBURL"]) != "";
        }

        /// <summary>
        /// Get the storage info specified in web level report
        /// </summary>
        public static long GetWebSizeInfo(SPWeb spweb)
        {
            long totalSize = 0;

            DataTable dtSizeInfo = SPAccess.GetSizeInfo(spweb);
            if (null == dtSizeInfo)
                return -1;
            foreach (DataRow dr in dtSizeInfo.Rows)
            {
                if(dr["Type"].ToString() != "Web")//filter the web storage of site
                    totalSize += (long)dr["TotalSize"];
            }
            return totalSize;
        }

        /// <summary>
        /// Filter/format data table after Traverse is completed
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            UserNameCleaner.CleanLoginNames(ref dt, new List<string> { "Owner" }, false);
        }
    }
}
