/*
 * Finds the earliest activity date available for a report selection, which tells activity reports
 * how far back their data goes. ProcessMinDate() decides from the report name whether the report
 * reads cached discovery data or the logging sources. ProcessMinDate(bool) runs the matching
 * lookup with elevated privileges and stores the result in Mindate. For non-cache reports on
 * version 14, the web analytics date is also read and the earlier of the two is kept. Selection
 * must be set before either call, and the constructors do this.
 */
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Operations.Analysis;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Diagnostics;
using galsaRio.Logic;
using System.Linq;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// ActivityMinDateOperation calculate MinDate ,it must be a separate   operation taht will be ran before all other operations.
    /// </summary>
    public class ActivityMinDateOperation: OperationBase
    {

        /// <summary>
        ///  The current MinDate Value after running  ProcessMinDate
        /// </summary>
        public DateTime? Mindate {
            // Stays null when no source returned a date or when the lookup threw.
            get;
            set;
        }

        /// <summary>
        ///  Tree Selection of the report
        /// </summary>
        public List<PTTreeNode> Selection {
            get;
            set;
        }

        /// <summary>
        /// Name or the type of the property
        /// </summary>
        public string ReportName {
            get;
            set;
        }

        /// <summary>
        /// Supplying the report name lets the parameterless ProcessMinDate choose a source.
        /// </summary>
        public ActivityMinDateOperation(List<PTTreeNode> select,string reportName)
        {
            Selection = select;
            ReportName = reportName;           
        }

        /// <summary>
        /// Without a report name, the parameterless ProcessMinDate returns at once, so callers must
        /// use ProcessMinDate(bool).
        /// </summary>
        public ActivityMinDateOperation(List<PTTreeNode> select)
        {
            Selection = select;          
        }

        public void ProcessMinDate()
        {
            if (string.IsNullOrEmpty(ReportName))
                return;
            if (!IsActivityReport(ReportName))
                return;        
            // Cache reports are tested first. A name found in neither list leaves Mindate
            // unchanged.
            if (CacheReports.Contains(ReportName))
            {
                ProcessMinDate(true);
                return;
            } else if (NO_CacheReports.Contains(ReportName))
            {
                ProcessMinDate(false);
            }     
        }


        /// <summary>
        ///  ProcessMinDate 
        /// </summary>
        public  void ProcessMinDate(bool isCache)
        {
            LoggingUtil.WriteMethodBeginTrace("ProcessMinDate-start", "Activity", SPAccessC.SPAccessSwitch);
            // Runs under elevated privileges, so the lookups read the data as the application pool
            // account rather than the current user.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    if (isCache)
                    {
                        // Each lookup class receives GetMinDate as a delegate.
                        var min_Date = new Discovery_Min_Date(GetMinDate);
                        Mindate = min_Date.GetMinDate(Selection);
                    }
                    else
                    {
                        var min_Date = new WSS_Logging_Min_Date(GetMinDate);
                        Mindate = min_Date.GetMinDate(Selection);
                        if (SPVersion.Version == SPVersion.SPV14)
                        {
                            var analyticsMinDate = new Web_Analitics_Min_Date(GetMinDate);
                            // Combines the logging and analytics dates and keeps the earlier one.
                            // A null from either side leaves the other value.
                            Mindate = GetMinDate(analyticsMinDate.GetMinDate(Selection), Mindate);
                        }
                    }
                    LoggingUtil.WriteTrace(TraceLevel.Verbose,
                        string.Format("AntivityMinDateOperation.ProcessMinDate  MinDate:{0}  Cache={1}  ",
                        Mindate != null ? Mindate.Value.ToString() : "null",isCache),
                            SPAccessC.SPAccessSwitch);
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged. Mindate keeps whatever was set before the
                    // failure, such as the logging date when the analytics lookup throws.
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error getting Min Activity Date   :{0}",
                            ex.StackTrace), SPAccessC.SPAccessSwitch);
                }
            });
            LoggingUtil.WriteMethodEndTrace("ProcessMinDate-End", "Activity", SPAccessC.SPAccessSwitch);
        }


        /// <summary>
        /// List of Report 
        /// </summary>
        public static List<string> CacheReports = new List<string>
        {
             "xcrActivityReport", "xcrTrendReport", "xcrInactiveUsers"
        };
        /// <summary>
        /// Because CacheReports is tested first, a name listed in both lists would take the cache
        /// path.
        /// </summary>
        public static List<string> NO_CacheReports = new List<string>
        {
             "xcrSocialFeaturesByUser", "xcrActivityByProfile",
                                    "xcrSiteActivityReport","xcrActivityByUser",
                                    "xcrActivityByProfile","xcrActivityByDoc","xcrActivityByPostOrUser"
        };

        /// <summary>
        ///  IsActivityReport
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static bool IsActivityReport(string reportName)
        {
            // Null or empty names are rejected before the lists are searched.
            if (String.IsNullOrEmpty(reportName))
                return false;
            return
                CacheReports.Contains(reportName) ||
                NO_CacheReports.Contains(reportName);
        }

        /// <summary>
        /// Returns the smallest date from 2 dates, affected by nullable
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        private DateTime? GetMinDate(DateTime? d1, DateTime? d2)
        {
            // A null means no date: the other value wins, and two nulls give null. For example, 1
            // May and 3 June give 1 May, and on equal dates d2 is returned.
            DateTime? bigDate = null;
            if (!d1.HasValue && !d2.HasValue)
            { //If All dates null return null
                return bigDate;
            }
            if (!d1.HasValue && d2.HasValue)
            {
                return d2;
            }
            if (d1.HasValue && !d2.HasValue)
            {
                return d1;
            }
            if (d1.HasValue && d2.HasValue)
            {
                if (d1 >= d2)
                {
                    bigDate = d2;
                }
                else
                {
                    bigDate = d1;
                }
            }
            return bigDate;
        }

        /// <summary>
        ///  Returns the biggest date from 2 dates, affected by nullable
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        private DateTime? GetMaxDate(DateTime? d1, DateTime? d2)
        {
            // Mirror of GetMinDate that returns the later date. On a tie, d1 is returned.
            DateTime? bigDate = null;
            if (!d1.HasValue && !d2.HasValue)
            { //If All dates null return null
                return bigDate;
            }
            if (!d1.HasValue && d2.HasValue)
            {
                return d2;
            }
            if (d1.HasValue && !d2.HasValue)
            {
                return d1;
            }
            if (d1.HasValue && d2.HasValue)
            {
                if (d1 >= d2)
                {
                    bigDate = d1;
                }
                else
                {
                    bigDate = d2;
                }
            }
            return bigDate;
        }
    } // ActivityMinDateOperation
} //Belvovan.Core.Logic.Operations.Analysis
