/*
 * Finds the earliest date in the logging data for a selection of farm, web application, site
 * collection and web nodes, by running SQL against each site's connection string. Selection nodes
 * are dispatched by type to overloads that walk down the hierarchy. A farm folds in its web
 * applications, a web application folds in its site collections, and sites and webs run the date
 * query filtered by their own ID. Each level first checks a cache keyed by type and ID, and
 * afterwards saves its result, null included. Connections opened along the way are remembered in
 * Conections and closed once the whole selection is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    public class WSS_Logging_Min_Date : ActivityMinDateSaver, IActivityMinDate
    {
        /// <summary>
        /// Injected function that combines the running date with one more result; every fold in
        /// this class goes through it, starting from null.
        /// </summary>
        private Func<DateTime?, DateTime?, DateTime?> CompareMinDates;
        private WebDataManager DataManager { get; set; }
        /// <summary>
        /// Every connection string opened so far, without duplicates, so CloseAllConnections can
        /// close each one.
        /// </summary>
        private List<string> Conections { get; set; }

        public WSS_Logging_Min_Date(Func<DateTime?, DateTime?, DateTime?> comparer)
        {
            CompareMinDates = comparer;
        }

        /// <summary>
        /// Folds each node's date into minDate and then closes all connections; calling the
        /// single-node overload on its own leaves its connections open.
        /// </summary>
        public DateTime? GetMinDate(List<galsaRio.Logic.PTTreeNode> selection)
        {
            DateTime? minDate = null;
            foreach (var item in selection)
            {
                minDate = CompareMinDates(minDate, GetMinDate(item));
            }

            CloseAllConnections();

            return minDate;
        }

        public void CloseAllConnections()
        {
            // Does nothing if no connection was ever opened; a failure to close one connection is
            // swallowed so the rest still get closed.
            if(DataManager != null && Conections != null)
            {
                foreach(string con in Conections)
                {
                    try
                    {
                        DataManager.CloseConnectionIfExists(con);
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        public DateTime? GetMinDate(PTTreeNode item)
        {
            DateTime? minDate = null;

            // LIB and LIST nodes are answered at web level, using the web that holds them; an
            // unknown type returns null.
            switch (item.type)
            {
                case "FARM":
                    minDate = GetMinDate(SPFarm.Local);
                    break;
                case "WAP":
                    // The web application is looked up by GUID through the local farm; a null
                    // result makes the WAP overload return null.
                    SPWebApplication wap = (SPWebApplication)SPFarm.Local.GetObject(item.WAPGUID);

                    minDate = GetMinDate(wap);
                    break;
                case "SITE":
                    // SPSite objects created here are disposed by using, and a web is opened and
                    // disposed inside its site.
                    using (SPSite site = new SPSite(item.SITEGUID))
                    {
                        minDate = GetMinDate(site);
                    }
                    break;
                case "WEB":
                    using (SPSite site = new SPSite(item.SITEGUID))
                    {
                        using (SPWeb web = site.OpenWeb(item.WEBGUID))
                        {
                            minDate = GetMinDate(web);
                        }
                    }
                    break;
                case "LIB":
                    using (SPSite site = new SPSite(item.SITEGUID))
                    {
                        using (SPWeb web = site.OpenWeb(item.WEBGUID))
                        {
                            minDate = GetMinDate(web);
                        }
                    }
                    break;
                case "LIST":
                    using (SPSite site = new SPSite(item.SITEGUID))
                    {
                        using (SPWeb web = site.OpenWeb(item.WEBGUID))
                        {
                            minDate = GetMinDate(web);
                        }
                    }
                    break;
                default:
                    break;
            }

            return minDate;
        }

        private DateTime? GetMinDate(SPFarm farm)
        {
            DateTime? minDate = null;

            SPServiceCollection services = SPFarm.Local.Services;

            // A cached date returns at once; a missing or null cache entry falls through, and the
            // farm is recomputed.
            var result = GetCacheValue("FARM", farm.Id.ToString());
            if (result != null && result.HasValue)
            {
                minDate = result;
                return minDate;
            }

            foreach (var service in services)
            {
                // Only SPWebService services hold web applications; each application's date is
                // folded in.
                if (service is SPWebService)
                {
                    var webServices = (service as SPWebService);
                    foreach (SPWebApplication wap in webServices.WebApplications)
                    {
                        minDate = CompareMinDates(minDate, GetMinDate(wap));
                    }
                }
            }

            // The result is cached under the farm's ID even when it is null.
            SaveCacheValue("FARM", farm.Id.ToString(), minDate);

            return minDate;
        }

        private DateTime? GetMinDate(SPWebApplication wap)
        {
            DateTime? minDate = null;

            if(wap == null)
            {
                return minDate;
            }

            var result = GetCacheValue("WAP", wap.Id.ToString());
            if (result != null && result.HasValue)
            {
                minDate = result;
                return minDate;
            }

            SPSiteCollection sites = wap.Sites;
            foreach (SPSite site in sites)
            {
                // Each SPSite enumerated from the collection is disposed after its date is read.
                using (site)
                {
                    minDate = CompareMinDates(minDate, GetMinDate(site));
                }
            }

            SaveCacheValue("WAP", wap.Id.ToString(), minDate);
            return minDate;
        }

        private DateTime? GetMinDate(SPSite site)
        {
            DateTime? minDate = null;

            if (site == null)
            {
                return minDate;
            }

            var result = GetCacheValue("SITE", site.ID.ToString());
            if (result != null && result.HasValue)
            {
                minDate = result;
                return minDate;
            }

            CPSqlDataReader sqlReader = null;
            try
            {
                // OpenConnection registers and opens the connection string; an empty string skips
                // the query and leaves minDate null.
                string connection_string = OpenConnection(site);
                if (!string.IsNullOrEmpty(connection_string))
                {
                    string queryText = DataManager.getSQL("SQL", "GET_RANGE_DATE_WSLOGGING");

                    // The filter is a where clause on SiteId; an empty filter skips the query, so
                    // an unfiltered query never runs.
                    string filter = FilterQuery("SITE", site.ID.ToString());
                    if (!string.IsNullOrEmpty(filter.Trim()))
                    {
                        queryText = string.Format("{0}\n{1}", queryText, filter);
                        sqlReader = DataManager.GetDatareader(connection_string, queryText);

                        // Each row's first column replaces minDate, so the last non-null row wins;
                        // a null column only logs a warning.
                        while (sqlReader.Read())
                        {
                            if (sqlReader != null && !sqlReader.IsDBNull(0))
                            {
                                minDate = sqlReader.GetDateTime(0);
                            }
                            else
                            {
                                string msg = "Min date query result is NULL: " + site.Url;
                                LoggingUtil.WriteTrace(TraceLevel.Warning, msg, SPAccessC.SPAccessSwitch);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in connecting, querying or reading yields null, which is still
                // cached below.
                minDate = null;
            }
            finally
            {
                // The reader is closed and disposed whether or not the query succeeded; the
                // connection itself stays open until CloseAllConnections.
                if (sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                    sqlReader = null;
                }
            }

            SaveCacheValue("SITE", site.ID.ToString(), minDate);
            return minDate;
        }

        private DateTime? GetMinDate(SPWeb web)
        {
            DateTime? minDate = null;
            
            if(web == null)
            {
                return minDate;
            }

            var result = GetCacheValue("WEB", web.ID.ToString());
            if (result != null && result.HasValue)
            {
                minDate = result;
                return minDate;
            }

            CPSqlDataReader sqlReader = null;
            try
            {

                // Webs use their site collection's connection string and differ from the site
                // overload only in the WebId filter and the cache key.
                string connection_string = OpenConnection(web.Site);
                if (!string.IsNullOrEmpty(connection_string))
                {
                    string queryText = DataManager.getSQL("SQL", "GET_RANGE_DATE_WSLOGGING");
                    string filter = FilterQuery("WEB", web.ID.ToString());
                    if (!string.IsNullOrEmpty(filter.Trim()))
                    {
                        queryText = string.Format("{0}\n{1}", queryText, filter);
                        sqlReader = DataManager.GetDatareader(connection_string, queryText);

                        while (sqlReader.Read())
                        {
                            if (sqlReader != null && !sqlReader.IsDBNull(0))
                            {
                                minDate = sqlReader.GetDateTime(0);
                            }
                            else
                            {
                                string msg = "Min date query result i NULL: " + web.Url;
                                LoggingUtil.WriteTrace(TraceLevel.Warning, msg, SPAccessC.SPAccessSwitch);
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
                minDate = null;
            }
            finally
            {
                if (sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                    sqlReader = null;
                }
            }

            SaveCacheValue("WEB", web.ID.ToString(), minDate);
            return minDate;
        }

        /// <summary>
        /// Builds a where clause from a type and an ID; the ID is first parsed as a Guid and
        /// rewritten in standard form, and text that is not a Guid returns an empty string.
        /// </summary>
        private string FilterQuery(string type, string id)
        {
            string filter = string.Empty;

            Guid parsedId;
            if (!Guid.TryParse(id, out parsedId))
            {
                return string.Empty;
            }
            id = parsedId.ToString();

            switch (type)
            {
                case "FARM":
                    filter += string.Format(" R.FarmId = '{0}' or", id);
                    break;
                case "WAP":
                    filter += string.Format(" R.WebApplicationId='{0}' or", id);
                    break;
                case "SITE":
                    filter += string.Format(" R.SiteId='{0}' or", id);
                    break;
                case "WEB":
                    filter += string.Format(" R.WebId='{0}' or", id);
                    break;
                // List, library and list item types get no filter, so callers skip the query for
                // them.
                case "LIST":
                    filter = string.Empty;
                    break;
                case "LIB":
                    filter = string.Empty;
                    break;
                case "LISTITEM":
                    filter = string.Empty;
                    break;
                default:
                    filter = null;
                    break;
            }

            // Removes the trailing " or" (three characters): for SITE with Guid g, " R.SiteId='g'
            // or" becomes " R.SiteId='g'" and then "where  R.SiteId='g'".
            if (filter.EndsWith("or"))
            {
                filter = filter.Substring(0, filter.Count() - 3);
            }

            if (!string.IsNullOrEmpty(filter.Trim()))
            {
                filter = string.Format("where {0}", filter);
            }

            return filter;
        }

        /// <summary>
        /// Gets the site's connection string, records it once in Conections, creates the shared
        /// WebDataManager on first use, and opens the connection, passing the string as both
        /// arguments; the returned string is later passed to GetDatareader.
        /// </summary>
        private string OpenConnection(SPSite site)
        {
            bool isCurrentUserCredential = false;
            string result = SPAccess.GetSSPConnectionString(site, true, out isCurrentUserCredential);
            if (Conections == null)
            {
                Conections = new List<string>();
            }

            if (!Conections.Contains(result))
            {
                Conections.Add(result);
            }

            if (DataManager == null)
            {
                DataManager = new WebDataManager();
            }

            DataManager.OpenConnection(result, result);

            return result;
        }

        /// <summary>
        /// Keys combine the runtime class name, the level and the ID, for example
        /// WSS_Logging_Min_Date_SITE_ followed by the site ID, so different levels and subclasses
        /// do not share entries.
        /// </summary>
        protected override string GetCacheKey(string type, string id)
        {
            return string.Format(@"{0}_{1}_{2}", this.GetType().Name, type, id);
        }
    }
}
