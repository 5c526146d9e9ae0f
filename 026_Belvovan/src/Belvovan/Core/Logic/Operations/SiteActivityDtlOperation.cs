/*
 * Produces per-web site activity figures and two elevated usage queries. ProcessWebReports writes
 * hit and user counts, plus the first and last access dates, into each web's row for the
 * traversal's date range. GetTopPages and GetPageData are static helpers that read usage data
 * through an SSP query set up by ReportsCommon. The static startDate is set by ProcessAuxilliary
 * and read by CheckForLogging.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Lib;
using System.Diagnostics;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Reports;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    public class SiteActivityDtlOperation : OperationBase
    {
        /// <summary>
        /// Static, so every instance shares it. It keeps its last value (initially the default
        /// DateTime) when no new start date is parsed.
        /// </summary>
        private static DateTime startDate = new DateTime();

        public SiteActivityDtlOperation()
        {
            ProcessActivity = true;
            ProcessDatesParm = true;
            SiteLevelReport = true;
            RenewRowInAddChildSites = true;
            ProcessDatesParmRange = true;
        }

        /// <summary>
        /// Rows whose WEBURL converts to an empty string are not kept as valuable.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return Common.xc2string(workRow["WEBURL"]) != "";
        }

        /// <summary>
        /// Parses the first value only when more than two values are given. A parse failure is
        /// logged verbosely and leaves startDate unchanged. The method always returns null.
        /// </summary>
        public override List<string> ProcessAuxilliary(String[] sAuxilliary)
        {
            try
            {
                if (sAuxilliary.Count() > 2)
                {
                    startDate = DateTime.Parse(sAuxilliary[0]);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess parameters of Site Activity operation" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }

            return null;
        }

        public override bool CheckForLogging(String sLoggingConnString)
        {
            return SPAccess.CheckForLogging(startDate);
        }

        /// <summary>
        /// iMin starts at the web's creation date and is raised to asOfDate if earlier. iMax starts
        /// at a fixed early sentinel. Both are passed by ref to GetActivity. Without a connection,
        /// the four counts stay zero and the dates keep these initial values.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, Microsoft.SharePoint.SPWeb spweb, bool include, ref bool blnContinue)
        {
            decimal[] vals = new decimal[4];
            DateTime iMin = spweb.Created;
            DateTime iMax = DateTime.Parse("01/01/1900");

            if (iMin < trv.asOfDate)
            {
                iMin = trv.asOfDate;
            }

            bool isCon = false;

            // Newer versions read the LOGDB connection with isAnl true. Older ones use MAIN and
            // take isAnl from the traversal's logging-connection flag.
            bool isAnl = (VersionCompatible.VersionNumber >= SPVersion.SPV15);

            if (isAnl)
            {
                isCon = trv.DBManager.GetConnection("LOGDB", false);
            }
            else
            {
                isCon = trv.DBManager.GetConnection("MAIN", false);
                isAnl = this.trv.isLoggingConnection;
            }

            if (isCon)
            {
                vals = ReportsCommon.GetActivity("WEB", trv.asOfDate.ToString(), trv.asOfDateEnd.ToString(), spweb.ID.ToString(), spweb.Site.ID.ToString(), trv.DBManager, ref iMin, ref iMax, isAnl);
            }

            workRow["Hits"] = vals[0];
            workRow["Users"] = vals[1];
            workRow["HPHits"] = vals[2];
            workRow["HPUsers"] = vals[3];
            workRow["MinDate"] = iMin;
            workRow["LastAccessed"] = iMax;
            // The isANL column receives trv.typeOfUsage, not the local isAnl used for the query.
            workRow["isANL"] = trv.typeOfUsage;
        }

        /// <summary>
        /// Returns null for business administrators and for users with either override flag, and
        /// also when isMossInstalled returns false. When the selection has several nodes, or a
        /// single node that is not "SITE", sGuid is cleared so the query is not limited to one
        /// guid. A null parms result leaves the return value null.
        /// </summary>
        public static DataTable GetTopPages(string dtstart, string dtend, string sGuid, int iTop, List<PTTreeNode> selection)
        {
            CPUserValues userinfo = RelaxedS.GetCPUserValues(SPAccessC.GetUserName());

            if( userinfo != null )
            {
                if (userinfo.isUserBusinessAdministrator || userinfo.isASOverrideWithPermChecked || userinfo.isRSOverrideWithPermChecked)
                {
                    return null;
                }
            }

            if (!SPAccess.isMossInstalled())
            {
                return null;
            }

            DataTable dt = null;

            Belvovan.Lib.WebDataManager dbman = null;
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // to get top pages across all selction. We need to remove guids to avoid wrong filtering 
                if (selection != null && selection.Count > 0)
                {
                    if (selection.Count > 1 || selection[0].type != "SITE")
                    {
                        sGuid = "";
                    }
                }

                // Init
                Dictionary<string, object> parms = ReportsCommon.InitSSPQuery(dtstart, dtend, sGuid, ref dbman);

                if (parms != null)
                {
                    // Tweak to allow top pages
                    parms.Add("@TOP", iTop.ToString());

                    string sqlOp = ReportsCommon.GetFileByVersion();

                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        parms.Add("@PartitionIds", ReportsCommon.getPartionsList(DateTime.Parse(dtstart), DateTime.Parse(dtend), dbman));
                        parms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());
                    }
                    dt = dbman.GetDataTable("TopPages", "MAIN", sqlOp, "GET_TOP_PAGES", parms);

                    dbman.CloseAll();
                }
            });

            return dt;
        }

        public static DataTable GetPageData(string dtstart, string dtend, string sGuid, string sFullURL)
        {
            if (!SPAccess.isMossInstalled())
            {
                return null;
            }

            DataTable dt = null;

            Belvovan.Lib.WebDataManager dbman = null;
            xcSecurity.RunWithElevatedPrivileges(delegate ()
            {

                // Init
                Dictionary<string, object> parms = ReportsCommon.InitSSPQuery(dtstart, dtend, sGuid, ref dbman);

                if (parms != null)
                {
                    parms.Remove("@LEN");

                    // Tweak to allow bring specific page
                    parms.Add("@FULLURL", sFullURL);

                    string sqlOp = ReportsCommon.GetFileByVersion();

                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        parms.Add("@PartitionIds", ReportsCommon.getPartionsList(DateTime.Parse(dtstart), DateTime.Parse(dtend), dbman));
                        parms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());
                    }
                    dt = dbman.GetDataTable("PageData", "MAIN", sqlOp, "GET_PAGE_DATA", parms);

                    dbman.CloseAll();
                }
            });

            return dt;
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            base.PostProcessReportData(ref dt);
        }

    }
}
