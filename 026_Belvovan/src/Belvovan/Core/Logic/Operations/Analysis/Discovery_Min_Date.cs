/*
 * Finds the earliest date recorded in discovery data for a selection of tree nodes, reading one
 * date per farm or site-collection scope from SQL through a WebDataManager. The list overload
 * folds every node's date through the comparer given to the constructor. Each scope overload
 * checks a per-scope cache before querying and stores what it computed afterwards. A web
 * application's date is the fold of its site collections' dates, while farm and site scopes each
 * run one query. Connections are opened lazily on the first query and are closed by
 * CloseAllConnections, which the list overload calls once after all nodes.
 */
using Belvovan.Lib;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using galsaRio.Logic;
using quaveRex.Logic.CommonProcessing;
using Belvovan.Datalayer;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    public class Discovery_Min_Date : ActivityMinDateSaver, IActivityMinDate
    {


        /// <summary>
        /// Combines a running minimum with a new candidate; the class never compares dates itself,
        /// so how null candidates are handled depends wholly on this delegate.
        /// </summary>
        private Func<DateTime?, DateTime?, DateTime?> CompareMinDates;
        public Discovery_Min_Date(Func<DateTime?, DateTime?, DateTime?> comparer)
        {
            this.CompareMinDates = comparer;
        }

        /// <summary>
        /// Names passed to CloseAllConnections; OpenConnection adds its name on every call, so the
        /// list can hold the same name several times.
        /// </summary>
        private List<string> Conections { get; set; }
        /// <summary>
        /// Created by the first OpenConnection call and null until a query is needed, which
        /// CloseAllConnections checks before doing anything.
        /// </summary>
        private WebDataManager DataManager { get; set; }

        /// <summary>
        /// Starts from null and folds each node's date in order; with a comparer that keeps the
        /// earlier non-null value, nodes giving null, D1 and an earlier D2 yield D2.
        /// </summary>
        public DateTime? GetMinDate(List<PTTreeNode> selection)
        {
            DateTime? minimumDate = null;
            foreach (var PTTreeNode in selection)
            {
                minimumDate = this.CompareMinDates(minimumDate, this.GetMinDate(PTTreeNode));
            }
            // Connections are closed only here, after every node, so all nodes share what was
            // opened; an empty selection still reaches this call and returns null.
            this.CloseAllConnections();
            return minimumDate;
        }

        /// <summary>
        /// Each recorded name gets its own close attempt, and an exception for one is swallowed so
        /// the rest are still tried, repeated names included.
        /// </summary>
        public void CloseAllConnections()
        {
            if (this.DataManager != null && this.Conections != null)
            {
                foreach (var conection in this.Conections)
                {
                    try
                    {
                        this.DataManager.CloseConnectionIfExists(conection);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Maps the node's type string to a scope; any type other than the six listed, including a
        /// different casing, falls through and returns null.
        /// </summary>
        public DateTime? GetMinDate(PTTreeNode item)
        {
            DateTime? minimumDate = null;
            switch (item.type)
            {
                case "FARM":
                    // The farm case ignores the node's IDs and always uses the local farm.
                    minimumDate = this.GetMinDate(SPFarm.Local);
                    break;
                case "WAP":
                    // The application is looked up by WAPGUID; if the cast result is null, the
                    // overload below returns null.
                    var wap = (SPWebApplication)SPFarm.Local.GetObject(item.WAPGUID);
                    minimumDate = this.GetMinDate(wap);
                    break;
                case "SITE":
                    // The SPSite is disposed when the using block ends, after its date has been
                    // read.
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        minimumDate = this.GetMinDate(site);
                    }
                    break;
                case "WEB":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        using (var web = new SPSite(item.SITEGUID))
                        {
                            minimumDate = this.GetMinDate(web);
                        }
                    }
                    break;
                // Library nodes are answered at site-collection level from SITEGUID alone.
                case "LIB":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        minimumDate = this.GetMinDate(site);
                    }
                    break;
                // List nodes likewise take the date of their site collection.
                case "LIST":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        minimumDate = this.GetMinDate(site);
                    }
                    break;
            }
            return minimumDate;
        }

        /// <summary>
        /// Returns a cached date when one with a value exists; otherwise runs the site query, keeps
        /// the first column of the last row where it is not DB null, and caches the outcome, null
        /// included.
        /// </summary>
        private DateTime? GetMinDate(SPSite site)
        {
            DateTime? minimumDate = null;
            var cachedValue = this.GetCacheValue("SITE", site.ID.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }

            CPSqlDataReader result = null;
            try
            {
                var connectionName = this.OpenConnection();
                var sqlCommand = DataManager.getSQL("SQL", "GET_RANGE_DATE_DISCOVERY_SITE");
                // The @SITEGUID placeholder becomes the site ID in single quotes, in
                // Guid.ToString's default lowercase hyphenated form.
                sqlCommand = sqlCommand.Replace("@SITEGUID", string.Format("'{0}'", site.ID.ToString()));
                result = DataManager.GetDatareader(connectionName, sqlCommand);
                // Every row is read; a later non-null value overwrites an earlier one, and a DB
                // null row keeps the current value.
                while (result.Read())
                {
                    if (result != null && !result.IsDBNull(0))
                    {
                        minimumDate = result.GetDateTime(0);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including opening the connection or loading the SQL text, gives
                // null, which is still written to the cache below.
                minimumDate = null;
            }
            finally
            {
                // Closing in finally releases the reader whether the loop finished or threw.
                if (result != null)
                {
                    result.Close();
                    result.Dispose();
                    result = null;
                }
            }
            this.SaveCacheValue("SITE", site.ID.ToString(), minimumDate);
            return minimumDate;
        }

        /// <summary>
        /// A null application returns null without reading or writing the cache.
        /// </summary>
        private DateTime? GetMinDate(SPWebApplication wap)
        {
            DateTime? minimumDate = null;
            if (wap == null)
            {
                return minimumDate;
            }
            var cachedValue = this.GetCacheValue("WAP", wap.Id.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }
            // Each SPSite is disposed after its date is read; going through the site overload
            // reuses and fills the per-site cache entries.
            foreach (var site in wap.Sites)
            {
                using (site)
                {
                    minimumDate = this.CompareMinDates(minimumDate, this.GetMinDate(site));
                }
            }
            this.SaveCacheValue("WAP", wap.Id.ToString(), minimumDate);
            
            return minimumDate;
        }

        /// <summary>
        /// Runs the farm-wide discovery query, which has no placeholder, with the same cache, read
        /// and failure handling as the site overload, keyed by the farm ID.
        /// </summary>
        public DateTime? GetMinDate(SPFarm selection)
        {
            DateTime? minimumDate = null;
            var cachedValue = this.GetCacheValue("FARM", selection.Id.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }
            CPSqlDataReader result = null;
            try
            {
                var connectionName = this.OpenConnection();
                var sqlCommand = DataManager.getSQL("SQL", "GET_RANGE_DATE_DISCOVERY");
                result = DataManager.GetDatareader(connectionName, sqlCommand);
                while (result.Read())
                {
                    if (result != null && !result.IsDBNull(0))
                    {
                        minimumDate = result.GetDateTime(0);
                    }
                }
            }
            catch (Exception)
            {
                minimumDate = null;
            }
            finally
            {
                if (result != null)
                {
                    result.Close();
                    result.Dispose();
                    result = null;
                }
            }
            this.SaveCacheValue("FARM", selection.Id.ToString(), minimumDate);
            return minimumDate;
        }

        /// <summary>
        /// Uses one fixed connection name and the xcAdminConnectionString connection string,
        /// creating the manager and name list on first use; the name is added inside the
        /// xcSecurity.RunWithElevatedPrivileges delegate only after OpenConnection returns there.
        /// </summary>
        private string OpenConnection()
        {
            var DiscoveryConnection = "Discovery_Min_Date";
            string str = CommonC.GetConnectionString("xcAdminConnectionString");
            if (this.DataManager == null)
            {
                this.DataManager = new WebDataManager();
            }
            if (this.Conections == null)
            {
                this.Conections = new List<string>();
            }
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                this.DataManager.OpenConnection(DiscoveryConnection, str);
                this.Conections.Add(DiscoveryConnection);
            }, false);

            return DiscoveryConnection;
        }
        /// <summary>
        /// Prefixing the runtime class name gives keys such as Discovery_Min_Date_SITE_&lt;site
        /// guid&gt;, so the same scope and ID map to different keys in different classes.
        /// </summary>
        protected override string GetCacheKey(string type, string id)
        {
            return string.Format("{0}_{1}_{2}", this.GetType().Name, type, id);
        }
    }
}
