/*
 * Finds the earliest date in web analytics data for a selection of farm, web application, site
 * collection, web, library and list nodes. Farm and web application scopes fold their children's
 * dates through the comparer given to the constructor, while site and web scopes each query the
 * database whose connection string SPAccess.GetSSPConnectionString returns for the site. Each
 * scope checks a per-scope cache first and stores what it computed. Connections are opened per
 * connection string on demand and closed by CloseAllConnections, which the list overload calls
 * once after all nodes.
 */
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Lib;
using Microsoft.SharePoint;
using Microsoft.Office.Server;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using galsaRio.Logic;
using quaveRex.Logic.CommonProcessing;
using System.Linq;
using System.Data.SqlTypes;
using xcStandardLib;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    public class Web_Analitics_Min_Date : ActivityMinDateSaver, IActivityMinDate
    {
        /// <summary>
        /// Combines a running minimum with a new candidate; null handling is left entirely to this
        /// delegate.
        /// </summary>
        private Func<DateTime?, DateTime?, DateTime?> CompareMinDates;
        private WebDataManager DataManager { get; set; }
        /// <summary>
        /// Distinct connection strings opened so far; each string is also used as its connection
        /// name.
        /// </summary>
        private List<string> Conections { get; set; }
        public Web_Analitics_Min_Date(Func<DateTime?, DateTime?,DateTime?> comparer)
        {
            this.CompareMinDates = comparer;
        }

        /// <summary>
        /// Folds each node's date starting from null, then closes every connection once; an empty
        /// list returns null.
        /// </summary>
        public DateTime? GetMinDate(List<PTTreeNode> selection)
        {
            DateTime? minimumDate = null;
            foreach (var PTTreeNode in selection)
            {
                minimumDate = this.CompareMinDates(minimumDate, this.GetMinDate(PTTreeNode));
            }
            this.CloseAllConnections();
            return minimumDate;
        }

        /// <summary>
        /// Each close is tried on its own and exceptions are swallowed; nothing happens until a
        /// query has created the manager and the list.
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
        /// Type strings other than the six listed return null.
        /// </summary>
        public DateTime? GetMinDate(PTTreeNode item)
        {
            DateTime? minimumDate = null;
            switch (item.type)
            {
                case "FARM":
                    minimumDate= this.GetMinDate(SPFarm.Local);
                    break;
                case "WAP":
                    var wap = (SPWebApplication)SPFarm.Local.GetObject(item.WAPGUID);
                    minimumDate = this.GetMinDate(wap);
                    break;
                case "SITE":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        minimumDate = this.GetMinDate(site);
                    }
                    break;
                case "WEB":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        // The web is opened by WEBGUID inside its site collection, and both are
                        // disposed when their using blocks end, web first.
                        using (var web = site.OpenWeb(item.WEBGUID))
                        {
                            minimumDate = this.GetMinDate(web);
                        }
                    }
                    break;
                // Library nodes take the date of the web that holds them rather than a
                // library-level query.
                case "LIB":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        using (var web = site.OpenWeb(item.WEBGUID))
                        {
                            minimumDate = this.GetMinDate(web);
                        }
                    }
                    break;
                // List nodes likewise take their web's date.
                case "LIST":
                    using (var site = new SPSite(item.SITEGUID))
                    {
                        using (var web = site.OpenWeb(item.WEBGUID))
                        {
                            minimumDate = this.GetMinDate(web);
                        }
                    }
                    break;
            }
            return minimumDate;
        }

        /// <summary>
        /// Walks every service of the local farm and, for each SPWebService, folds the date of each
        /// of its web applications; other service types add nothing.
        /// </summary>
        private DateTime? GetMinDate(SPFarm farm)
        {
            DateTime? minimumDate = null;

            // Read before the cache check, but used only when the cache has no value.
            SPServiceCollection services = SPFarm.Local.Services;

            var cachedValue = this.GetCacheValue("FARM", farm.Id.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }
            foreach (SPService service in services)
            {

                if (service is SPWebService)
                {
                    SPWebApplicationCollection webApps = (service as SPWebService).WebApplications;
                    foreach (SPWebApplication webApp in webApps)
                    {
                        minimumDate = this.CompareMinDates(minimumDate, this.GetMinDate(webApp));
                    }
                }
            }
            this.SaveCacheValue("FARM", farm.Id.ToString(), minimumDate);
            return minimumDate;
        }

        /// <summary>
        /// A null application returns null without caching; otherwise its site collections are
        /// folded, each disposed after use, and the result is cached.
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
        /// A null site returns null without touching the cache.
        /// </summary>
        private DateTime? GetMinDate(SPSite site)
        {
            DateTime? minimumDate = null;
            if (site == null)
            {
                return minimumDate;
            }
            var cachedValue = this.GetCacheValue("SITE", site.ID.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }
            CPSqlDataReader result = null;
            try
            {
                // A null or empty connection string skips the query, and the resulting null is
                // still cached.
                string connectionName = OpenConnection(site);
        
                if(!string.IsNullOrEmpty(connectionName))
                {
                    var sqlCommand = DataManager.getSQL("SQL", "GET_RANGE_DATE_ANALITICS");
                    // Both placeholders receive upper-cased, trimmed GUIDs in single quotes; the
                    // @AGGGUID value is the ID WADetails.GetWAId returns for this site.
                    sqlCommand = sqlCommand.Replace("@SITEGUID", string.Format("'{0}'", site.ID.ToString().ToUpper().Trim()));
                  
                    Guid aggId = WADetails.GetWAId(site.ID);
                    sqlCommand = sqlCommand.Replace("@AGGGUID", string.Format("'{0}'", aggId.ToString().ToUpper().Trim()));
               
              
                    // SQL text that is empty or only whitespace after replacement runs nothing.
                    if (!string.IsNullOrEmpty(sqlCommand.Trim()))
                    {                   
                        result = DataManager.GetDatareader(connectionName, sqlCommand);
                        // A later non-null row overwrites an earlier value; a DB null row logs a
                        // warning with the site URL and keeps the current value.
                        while (result.Read())
                        {
                            if(result !=null && !result.IsDBNull(0))
                            {
                                minimumDate = result.GetDateTime(0);
                            }
                            else
                            {
                                var details = "Min date query result i NULL: " + site.Url;
                                LoggingUtil.WriteTrace(TraceLevel.Warning, details, SPAccessC.SPAccessSwitch);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, from opening, ID lookup or reading, gives null, which is cached
                // below.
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

            this.SaveCacheValue("SITE", site.ID.ToString(), minimumDate);
            return minimumDate;
        }
       
        /// <summary>
        /// Follows the site overload at web scope, using the web's own cache entry and the
        /// connection of its site collection.
        /// </summary>
        private DateTime? GetMinDate(SPWeb web)
        {
            DateTime? minimumDate = null;
            if (web == null)
            {
                return minimumDate;
            }
            var cachedValue = this.GetCacheValue("WEB", web.ID.ToString());
            if (cachedValue.HasValue)
            {
                minimumDate = cachedValue.Value;
                return minimumDate;
            }
            CPSqlDataReader result = null;
            try
            {
                string connectionName = OpenConnection(web.Site);
      
                if (!string.IsNullOrEmpty(connectionName))
                {
                    var sqlCommand = DataManager.getSQL("SQL", "GET_RANGE_DATE_ANALITICS");
                 
                    // Only @AGGGUID is replaced here, with the ID WADetails.GetWebWAId returns for
                    // this site and web.
                    Guid aggId = WADetails.GetWebWAId(web.Site.ID, web.ID);
                    sqlCommand = sqlCommand.Replace("@AGGGUID", string.Format("'{0}'", aggId.ToString().ToUpper().Trim()));
                    if (!string.IsNullOrEmpty(sqlCommand.Trim()))
                    {
                        result = DataManager.GetDatareader(connectionName, sqlCommand);
                        while (result.Read())
                        {
                            if (result != null && !result.IsDBNull(0))
                            {
                                minimumDate = result.GetDateTime(0);
                            }
                            else
                            {
                                var details = "Min date query result i NULL: " + web.Url;
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, details, SPAccessCore.SPAccessC.SPAccessSwitch);
                            }
                        }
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
            this.SaveCacheValue("WEB", web.ID.ToString(), minimumDate);
            return minimumDate;
        }
      
        /// <summary>
        /// Uses the site's SSP connection string as both connection name and connection string. It
        /// is recorded once in Conections before the open, so CloseAllConnections still tries it if
        /// the open throws, and the manager's OpenConnection runs on every call, even for strings
        /// already recorded.
        /// </summary>
        private string OpenConnection(SPSite site)
        {

            bool rmtSqlDbServer = false;
            string ret = galsaRio.Logic.SPAccess.GetSSPConnectionString(site, false, out rmtSqlDbServer);
            if (this.Conections == null)
            {
                this.Conections = new List<string>();
            }
            if (!this.Conections.Contains(ret))
            { 
                this.Conections.Add(ret);
            }
            if (this.DataManager == null)
            {
                this.DataManager = new WebDataManager();
            }         
            this.DataManager.OpenConnection(ret, ret);
            
            return ret;
        }
        /// <summary>
        /// A key such as Web_Analitics_Min_Date_WEB_&lt;web guid&gt; keeps these entries apart from
        /// other classes' keys for the same scope and ID.
        /// </summary>
        protected override string GetCacheKey(string type, string id)
        {
            return string.Format("{0}_{1}_{2}", this.GetType().Name, type, id);
        }
    }
}
