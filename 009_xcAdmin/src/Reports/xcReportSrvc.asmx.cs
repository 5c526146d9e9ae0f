/*
 * An ASMX web service exposes three web methods for reports and search. Each method hands its
 * arguments, plus the instance fields selection, isFromScheduler and sCurrentUser, to shared
 * report and search helpers and returns the DataSet they build. Nothing in this class assigns
 * those fields, so the helpers receive their initial values: an empty list, false and an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.Linq;
using galsaRio.Reports;
using Microsoft.SharePoint.Client.Taxonomy;
using Belvovan.Core.OuterModel.CommonProcessing;

using galsaRio.Search;

using xcAdmin.Logic;

using galsaRio.Logic;

namespace xcAdmin.Reports
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class xcReportSrvc : System.Web.Services.WebService
    {
        /// <summary>
        /// Shared by GetReportHeadings and Search. Both pass this same list on to the helpers.
        /// </summary>
        public List<PTTreeNode> selection = new List<PTTreeNode>(); 
        public string sCurrentUser = "";
        public string TaskID = "";

        private UsrMgrData UMData;

        public bool isFromScheduler = false;
        [WebMethod]
        public DataSet GetReportSettings(string SessionId)
        {
            return CPReportsCommon.GetReportSettings(SessionId); 
        }

        [WebMethod]        
        public DataSet GetReportHeadings(string sReportName, string sReportHeadings, string sCulture, string sTaskId, string SessionId)
        {
            DataSet ds;
            var headings = (string[])null;
            if (!string.IsNullOrEmpty(sReportHeadings))
            {
                // The split is on bare commas with no trimming, so "Name, Date" gives "Name" and "
                // Date".
                headings = sReportHeadings.Split(',');
                ds = CPReportsCommon.GetReportHeadings(sReportName, headings, sCulture, sTaskId, isFromScheduler, sCurrentUser, selection);
            }
            else
                return null;
            return ds;
        }

        [WebMethod]        
        public DataSet Search(string criteria, string guid, string RootType, string SessionId)
        {
            CPCommonA.GetCallerBySession(SessionId);
            var root = xcAdmin.Logic.Actions.EnsureGuid(RootType, guid);
            var srchResults = SearchCommon.Search(criteria, root, RootType, selection);
            // A DataSet named "UserData" is always returned. It has no tables when the search
            // yields null.
            var dataset = new DataSet("UserData");
            if (srchResults != null)
            {
                // Check42Many receives the results before they are added to the DataSet.
                ReportsCommon.Check42Many(srchResults, isFromScheduler);
                dataset.Tables.Add(srchResults);
            }
            return dataset;
        }
    }
}
