/*
 * Reports, for one site collection, how many distinct users visited per month and per value of a
 * chosen user profile property, what share of the month's visitors they make up, and on how many
 * days they came. ProcessAuxilliary stores the date range and the property name first.
 * ProcessSiteCollectionReport then loads activity rows through GetLoggingActivityByUser, looks up
 * each user's profile value, and groups logins into nested dictionaries keyed by "Month, Year" and
 * then by value. Users with no value are kept apart and only enlarge the percentage denominator.
 * The grouped data is written out as one report row per month and value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.Core.Logic.Operations.Support;
using static galsaRio.Reports.ReportsCommon;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Collects the visitors for one property value within one month. Both collections hold
    /// lower-cased logins with no duplicates.
    /// </summary>
    internal class PropertyValueActivity
    {
        /// <summary>
        /// The key is the day of the month, and each list holds the logins active that day, so the
        /// number of keys is the number of active days.
        /// </summary>
        public Dictionary<int, List<string>> DayVisitors { get; set; }
        
        public List<string> UniqueVisitors { get; set; }

        public PropertyValueActivity()
        {
            DayVisitors = new Dictionary<int, List<string>>();
            UniqueVisitors = new List<string>();
        }
    }

    public class ActivityByProfileOperation : OperationBase
    {
        /// <summary>
        /// Set by GetLoggingActivityByUser and copied into every row. It is true only below version
        /// 15, when the web analytics source is used.
        /// </summary>
        private bool analyticsDB;
        private string startDate = string.Empty;
        private string endDate = string.Empty;

        public ActivityByProfileOperation()
        {
            ProcessCommonAux = true;
        }

        /// <summary>
        /// Same decision as in the post report, except that the version-14 check uses the
        /// traversal's as-of date instead of the start date.
        /// </summary>
        public override bool CheckForLogging(string sLoggingConnString)
        {
            //ControlPoint logging support is implemented in SharePoint 15
            //so no need to check for logging, run report for both web analytics and non-web analytics
            if (SPVersion.Version == SPVersion.SPV12 || string.IsNullOrEmpty(sLoggingConnString))
                return false;            
            else if (SPVersion.Version >= SPVersion.SPV15)
                return true;
            else
                return quaveRex.Logic.CommonProcessing.CommonC.CheckForLogging(sLoggingConnString, trv.asOfDate);
        }

        //userProfilePropertyName is processed here
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Expects [0] the start date, [1] the end date and [2] the property name. The name is
            // converted with xc2string before it is stored.
            startDate = sAuxilliary[0];
            endDate = sAuxilliary[1];
            userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[2]);

            return null;
        }

        //Modified code from SSP logging - all value actives by Month and property value are fetched for SC, 
        //then properties values are fetched for users from User Profiles, activity data is matched against
        //values for particular property
        public override bool ProcessSiteCollectionReport(IxcCPSite iSite, ref DataRow workrow, SPLevel level)
        {
            try
            {
                var cpSite = iSite as CPSite;

                //Month, Year, User, Day
                var data = GetLoggingActivityByUser(cpSite);

                //Outer key - Month, inner key - property value, inner value - PropertyValueActivity
                var map = new Dictionary<string, Dictionary<string, PropertyValueActivity>>();

                // For each "Month, Year" key, holds the distinct logins whose profile has no value
                // for the property. They are counted only in the percentage denominator.
                var userPropertyNullOrEmptyMap = new Dictionary<string, List<string>>();

                foreach (DataRow row in data.Rows)
                {
                    var year = row.Field<int>("LastAccessedYear");
                    var month = row.Field<int>("LastAccessedMonth");
                    var day = row.Field<int>("LastAccessedDay");

                    var login = row.Field<string>("Users");

                    // The month number from the data indexes the months table, so it must be 1 to
                    // 12. With year 2014 and month 3, the group key is "March, 2014".
                    var monthString = months[month];

                    if (string.IsNullOrEmpty(login))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Record for activity it cannot be procceded due to the userlogin is empty", Traverse.TraverseTimingSwitch);
                        continue;
                    }

                    // Rows whose login does not resolve to a user, or resolves to a domain group,
                    // are skipped without a trace.
                    IxcCPUser user = iSite.GetUser(login);

                    if (user == null)
                        continue;

                    if (user.IsDomainGroup)
                        continue;

                    // The resolved login is lower-cased so the same person seen with different
                    // casing counts once.
                    login = user.Login.ToLower();

                    // The profile is looked up once per activity row, so a user with many rows is
                    // looked up many times.
                    List<string> propertyValues = GetProfilePropertyValue(cpSite.GetSPSite(), user.Login, userProfilePropertyName);

                    //if user profile is not found, i.e. no user profile for the person or the person is guest user, the property value is null
                    if (!map.ContainsKey(monthString + ", " + year))
                        map.Add(monthString + ", " + year, new Dictionary<string, PropertyValueActivity>());

                    // The month key was added above even for users with no value, so a month in
                    // which nobody has a value stays empty and yields no rows. When a property has
                    // several values, only the first one is used.
                    if (propertyValues != null && propertyValues.Count > 0)
                    {
                        if (!map[monthString + ", " + year].ContainsKey(propertyValues[0]))
                            map[monthString + ", " + year].Add(propertyValues[0], new PropertyValueActivity());

                        // The same login on several rows of a month counts once. For example, one
                        // user active on days 3 and 5 gives 1 unique visitor and 2 days.
                        if (!map[monthString + ", " + year][propertyValues[0]].UniqueVisitors.Contains(login))
                            map[monthString + ", " + year][propertyValues[0]].UniqueVisitors.Add(login);

                        if (!map[monthString + ", " + year][propertyValues[0]].DayVisitors.ContainsKey(day))
                                map[monthString + ", " + year][propertyValues[0]].DayVisitors.Add(day, new List<string>());

                        if (!map[monthString + ", " + year][propertyValues[0]].DayVisitors[day].Contains(login))
                            map[monthString + ", " + year][propertyValues[0]].DayVisitors[day].Add(login);
                    }
                    else
                    {
                        if (!userPropertyNullOrEmptyMap.ContainsKey(monthString + ", " + year))
                            userPropertyNullOrEmptyMap.Add(monthString + ", " + year, new List<string>());

                        if (!userPropertyNullOrEmptyMap[monthString + ", " + year].Contains(login))
                            userPropertyNullOrEmptyMap[monthString + ", " + year].Add(login);
                    }
                }

                // The first group fills the incoming row, and each later group asks the traversal
                // for a new FOLDER-level row.
                var renew = false;
                foreach (var outer in map)
                {
                    // Sum of the per-value unique counts for the month. Because every inner entry
                    // holds at least one visitor, the denominator below is never zero.
                    int monthVisitors = outer.Value.Values.Sum(v => v.UniqueVisitors.Count);
                    foreach (var inner in outer.Value)
                    {
                        if (renew)
                        {
                            workrow =
                                trv.RenewRowSimple(
                                    workrow,
                                    SPLevel.FOLDER);
                        }
                        else
                            renew = true;

                        workrow["MONTH"] = outer.Key;
                        workrow["PROPERTYNAME"] = inner.Key;
                        workrow["UNIQUEVISITORS"] = inner.Value.UniqueVisitors.Count;

                        var valuePercentage = 0;
                        if (userPropertyNullOrEmptyMap.ContainsKey(outer.Key))
                        {
                            valuePercentage = userPropertyNullOrEmptyMap[outer.Key].Count;
                        }

                        // Integer percentage of this value's visitors against all visitors of the
                        // month with any value plus the users with no value; for example 3 of 3 and
                        // 1 give 3*100/4 = "75%". Other property values are counted in the denominator.
                        workrow["PERCENTAGEVISITORS"] = (((inner.Value.UniqueVisitors.Count * 100) / (monthVisitors + valuePercentage)).ToString() + "%");

                        // Number of distinct days on which any user with this value was active.
                        workrow["DAYS"] = inner.Value.DayVisitors.Count;
                        workrow["ANALYTICSDB"] = analyticsDB;
                    }
                }

            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess SiteCollection" + e.ToString(),
                    Traverse.TraverseTimingSwitch);
            }
            // Returns true even when processing failed, because errors are only traced.
            return true;
        }

        /// <summary>
        /// Chooses the logging or web analytics source, builds the parameters and returns the
        /// activity table. Returns null when LOGDB cannot be opened.
        /// </summary>
        private DataTable GetLoggingActivityByUser(CPSite cpSite)
        {
            Guid siteGuid = cpSite.ID;
            bool outLogging; 
            var dbKeyVersion = "GET_SITE_LOGG_ACTIVITY";
            var connString = "";

            if (SPVersion.Version >= SPVersion.SPV15)
            {
                //for UG 15, Control Point logging is always used
                connString = SPAccess.GetSSPConnectionString(cpSite.GetSPSite(), true, out outLogging);
                analyticsDB = false;
            }
            else
            {
                var loggingConnString = SPAccess.GetSSPConnectionString(cpSite.GetSPSite(), true, out outLogging);
                // Connection lookup happens in two steps. The first string is only tested by
                // CheckForLogging, and the second call uses that answer and sets outLogging.
                connString = SPAccess.GetSSPConnectionString(cpSite.GetSPSite(), CheckForLogging(loggingConnString), out outLogging);                
                // Records which source the rows came from: true means web analytics.
                analyticsDB = !outLogging;
            }

            trv.DBManager.OpenConnection("LOGDB", connString);

            if (trv.DBManager.GetConnection("LOGDB", false))
            {
                var parameters = new Dictionary<string, object>();
                // The logging database flavour filters by the adjusted date range, this site
                // collection's ID and the farm ID.
                if (outLogging)
                {
                    // using WebAnalytics option 
                    parameters.Add("@STARTDATE", GetAdjustedStartDate(this.startDate));
                    parameters.Add("@ENDDATE", GetAdjustedEndDate(this.endDate,
                        CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14));
                    parameters.Add("@SITEID", siteGuid);
                    parameters.Add("@FARMID", SPAccessC.GetFarmId());
                }
                else
                {
                    dbKeyVersion += "_WA";
                    // The web analytics flavour builds one node for each site the current user can
                    // access, each tagged with this site collection's ID. These nodes fill a
                    // temporary GUID table that the _WA query reads under the name passed as
                    // @tempAggTable.
                    var ptTreeNodeList = new List<PTTreeNode>();
                    var accessebleSitesGUIDList = galsaRio.Reports.ReportsCommon.GetGUIDListOfAccessbleSites(cpSite, trv.sCurrentUser, HttpContext.Current, false);
                    foreach (var siteGUID in accessebleSitesGUIDList)
                    {
                        var node = new PTTreeNode(-1, new Guid(siteGUID), "WEB",
                            "whocares", "nobody", -1);
                        node.setGuid("SITEGUID", siteGuid);
                        ptTreeNodeList.Add(node);
                    }
                    CommonProcessing.VersionCompatible.AddSQLHitParameters(parameters, DateTime.Parse(this.startDate), DateTime.Parse(this.endDate));
                    var tempAggTableName = "#tempAggTable";
                    // The temporary table is created on the LOGDB connection before the query
                    // runs, because a '#' table exists only within that connection's session.
                    ExtremeReportsOperation.CreateTempGuidTable(CommonProcessing.VersionCompatible.AddSQLHitParameters(parameters, ptTreeNodeList), trv.DBManager, "LOGDB", tempAggTableName);
                    parameters.Add("@tempAggTable", tempAggTableName);
                    CommonProcessing.VersionCompatible.AddSQLHitParameters(parameters, ptTreeNodeList);
                }

                var sql = trv.DBManager.getSQL("SQL", dbKeyVersion, parameters);

                return trv.DBManager.GetDataTable("ActivityByProperty", "LOGDB",
                    sql,
                    null);
            }
            return null;
        }
        private List<string> GetProfilePropertyValue(SPSite site, string userName, string propertyName)
        {
            // Thin wrapper. The caller treats a null or empty result as no value.
            return UserProfilesCommon.GetProfilePropertyValuesForUser(site, userName, propertyName);
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // Rows without a property value are not kept.
            return Common.xc2string(workRow["PROPERTYNAME"]) != "";
        }

        /// <summary>
        /// Maps month numbers to English names, which build the "Month, Year" keys written to the
        /// MONTH column.
        /// </summary>
        private static Dictionary<int, string> months = new Dictionary<int, string>() { 
            { 1, "January" },
            { 2, "February" },
            { 3, "March" },
            { 4, "April" },
            { 5, "May" },
            { 6, "June" },
            { 7, "July" },
            { 8, "August" },
            { 9, "September" },
            { 10, "October" },
            { 11, "November" },
            { 12, "December" }
            };
    }
}
