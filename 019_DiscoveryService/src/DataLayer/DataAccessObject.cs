/*
 * Wraps one dbConnection and holds the SQL for a discovery run. The SQL covers bulk loads into
 * *_MIRROR staging tables tagged with a task id, deletes of main-table rows that mirror rows
 * replace, and mirror-to-main copies. It also repairs day and site-info gaps, keeps the site-work
 * and queue tables, and derives xcAdminAccess from USERRIGHTS. The main-table deletes and the
 * ExecuteInsert copies both select mirror rows by farm and task, so a task's mirror rows must be
 * loaded before either runs. Nearly every method runs on the shared oConnection, so nothing works
 * after Dispose; GetSizeInfoBySite also needs that connection to point at a content database.
 * Values reach SQL either as SqlParameter lists or inlined as single-quoted literals through
 * QuotedString and GetParamFilledSQL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using System.Linq;
using System.Text;

using DiscoveryService.Common;
using DiscoveryService.Framework;

namespace DiscoveryService.DataLayer
{
    /// <summary>
    /// Owns one dbConnection for its whole lifetime. Each public method builds one statement, or a
    /// short fixed series, and returns a rows-affected count, a DataTable, or values mapped from
    /// one.
    /// </summary>
    public class DataAccessObject : IDisposable
    {
        public const string CONN1   = "MAIN";
        public const string CONN2   = "SECOND";
        public const string CONN3   = "THIRD";
        public const string CONNLOGDB = "LOGDB";
        /// <summary>
        /// Format that wraps a value in single quotes to inline it as a SQL literal, e.g. a Guid
        /// becomes '&lt;guid text&gt;'. It only adds the outer quotes; embedded quotes are doubled
        /// separately where strings are inlined, as in GetParamFilledSQL and CreateDiscoveryUser.
        /// </summary>
        public const string QuotedString = "'{0}'";
        private string _dbconnectionstring { get; set; }


        // Track whether Dispose has been called. 
        private Boolean alreadyDisposed = false;
        /// <summary>
        /// The connection that every method except GetSitesFromSiteMap and
        /// GetWebPermissionsFromContentDB runs on. Dispose sets it to null, so any data call made
        /// afterwards throws NullReferenceException.
        /// </summary>
        private dbConnection oConnection;

        /// <summary>
        /// Builds the shared dbConnection from the given connection string and keeps the string
        /// alongside it.
        /// </summary>
        public DataAccessObject(string connectionstring)
        {
            _dbconnectionstring = connectionstring;
            oConnection = new dbConnection(connectionstring);
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // Releases the shared connection and drops the reference; every data method
            // dereferences oConnection, so none can be used after this.
            oConnection.Dispose();
            oConnection = null;
        }


        /// <summary>
        /// Hands the SQL and name-to-value map straight to the connection; the reader comes back to
        /// the caller, who is then responsible for closing it, as the reader-based methods further
        /// down do in their finally blocks.
        /// </summary>
        public SqlDataReader GetDatareaderWParms(string sSQL, Dictionary<string, object> hshParm)
        {
            return oConnection.GetDatareaderWParms( sSQL, hshParm);
        }

        #region Common Functions
        // This module is for all functions that are shared across multiple discovery Steps

        /// <summary>
        /// Erases the contents of the mirror table for the taskid and farmid passed in
        /// </summary>
        /// <param name="table"></param>
        /// <param name="InsertParms"></param>
        /// <returns></returns>
        public int ClearMirrorTable(string table, DeltaTableParameters InsertParms)
        {
            // The farm filter is always applied; task and site filters are added only for
            // non-empty Guids. Example: table "USERRIGHTS", farm F, empty task, site S gives
            // DELETE FROM USERRIGHTS_MIRROR WHERE FARMGUID = 'F'  AND SITEGUID = 'S'.
            string sWhereClause = string.Format("FARMGUID = '{0}'", InsertParms.FarmId);
            string sTaskClause = "";
            string sSiteClause = "";
            if (InsertParms.TaskId != Guid.Empty)
            {
                sTaskClause = string.Format("AND TASKID = '{0}'", InsertParms.TaskId);
            }
            //supplied for our site chunking, else it is also done at the beginning of each run.
            if (InsertParms.SiteId != Guid.Empty)
            {
                sSiteClause = string.Format("AND SITEGUID = '{0}'", InsertParms.SiteId);
            }

            // The _MIRROR suffix is appended here, so callers pass the main table name; a name
            // that already ends in _MIRROR would target a table carrying the suffix twice.
            string sqlClearMirror = string.Format("DELETE FROM {0}_MIRROR WHERE {1} {2} {3}", table, sWhereClause, sTaskClause, sSiteClause);

            // Returns the number of mirror rows the DELETE removed.
            return oConnection.executeNonQuery(sqlClearMirror);
        }
        //added for xcTopHierarchy_MIRROR for now, this overloaded method can also be used else where
        public int ClearMirrorTable(string table, Guid farmGuid)
        {
            // TaskId and SiteId stay Guid.Empty in the new parameters object, so only the farm
            // filter applies and every mirror row of that farm in the table is removed.
            DeltaTableParameters InsertParms = new DeltaTableParameters() { FarmId = farmGuid };
            return ClearMirrorTable(table, InsertParms);
        }

        /// <summary>
        /// Builds an in-memory DataTable whose column names match WAPRIGHTS_MIRROR, adds one row
        /// per item, and bulk loads it; returns the count reported by executeInsertQueryBatch. An
        /// empty list still sends an empty table.
        /// </summary>
        public int InsertWapRightsMirrorBatch(List<WapRightsMirrorData> WAPRights)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("TASKID", typeof(Guid));
            dt.Columns.Add("FARMGUID", typeof(Guid));
            dt.Columns.Add("WAPGUID", typeof(Guid));
            dt.Columns.Add("USER", typeof(string));
            dt.Columns.Add("USERNAME", typeof(string));
            dt.Columns.Add("ZONE", typeof(string));
            dt.Columns.Add("GROUP", typeof(string));
            dt.Columns.Add("SYSTEM", typeof(string));
            dt.Columns.Add("ADMINISTRATOR", typeof(string));
            dt.Columns.Add("AUDITOR", typeof(string));
            dt.Columns.Add("FULLCONTROL", typeof(string));
            dt.Columns.Add("FULLREAD", typeof(string));
            dt.Columns.Add("DENYWRITE", typeof(string));
            dt.Columns.Add("DENYALL", typeof(string));
            dt.Columns.Add("CUSTOM", typeof(string));

            // The column map is derived from the table's own columns, each name mapped to itself,
            // so a column added above is copied without touching the map.
            List<colMap> wapColMap = dt.Columns.Cast<DataColumn>().Select(dc => new colMap { colfrom = dc.ColumnName, colto = dc.ColumnName }).ToList();
            #region New 
            WAPRights.ForEach(delegate(WapRightsMirrorData h)
            {
                // Each SetField name must match a column added above; a name that matches no
                // column makes SetField throw while the row is being filled.
                DataRow r = dt.NewRow();
                r.SetField("TASKID", h.TaskId);
                r.SetField("FARMGUID", h.FarmGuid);
                r.SetField("WAPGUID", h.WapGuid);
                r.SetField("USER", h.sUser);
                r.SetField("USERNAME", h.sUserName);
                r.SetField("ZONE", h.sZone);
                r.SetField("GROUP", h.sGroup);
                r.SetField("SYSTEM", h.sSystem);
                r.SetField("ADMINISTRATOR", h.sAdministrator);
                r.SetField("AUDITOR", h.sAuditor);
                r.SetField("FULLCONTROL", h.sFullControl);
                r.SetField("FULLREAD", h.sFullRead);
                r.SetField("DENYWRITE", h.sDenyWrite);
                r.SetField("DENYALL", h.sDenyAll);
                r.SetField("CUSTOM", h.sCustom);

                dt.Rows.Add(r);
            });
            #endregion 

            return oConnection.executeInsertQueryBatch("WAPRIGHTS_MIRROR", dt, wapColMap);
        }

        /// <summary>
        /// Streams the list to xcTopHierarchy_MIRROR through a data reader built from the objects'
        /// properties. The map below names source and destination explicitly, identical on both
        /// sides, so only the listed properties are loaded.
        /// </summary>
        public int InsertxcTopHierarchyMirror(List<xcTopHierarchy_MIRROR> theHierarchy)
        {
            var hierarchyColMap = new List<colMap>();
            hierarchyColMap.Add(new colMap { colfrom = "TASKID", colto = "TASKID" });
            hierarchyColMap.Add(new colMap { colfrom = "FARMGUID", colto = "FARMGUID" });
            hierarchyColMap.Add(new colMap { colfrom = "SERVERGUID", colto = "SERVERGUID" });
            hierarchyColMap.Add(new colMap { colfrom = "SERVER", colto = "SERVER" });
            hierarchyColMap.Add(new colMap { colfrom = "WAPGUID", colto = "WAPGUID" });
            hierarchyColMap.Add(new colMap { colfrom = "WAP", colto = "WAP" });
            hierarchyColMap.Add(new colMap { colfrom = "SITEGUID", colto = "SITEGUID" });
            hierarchyColMap.Add(new colMap { colfrom = "SITE", colto = "SITE" });
            hierarchyColMap.Add(new colMap { colfrom = "SITEURL", colto = "SITEURL" });
            hierarchyColMap.Add(new colMap { colfrom = "WEBGUID", colto = "WEBGUID" });
            hierarchyColMap.Add(new colMap { colfrom = "WEB", colto = "WEB" });
            hierarchyColMap.Add(new colMap { colfrom = "WEBURL", colto = "WEBURL" });
            hierarchyColMap.Add(new colMap { colfrom = "IsHistorical", colto = "IsHistorical" });
            hierarchyColMap.Add(new colMap { colfrom = "IsSite", colto = "IsSite" });
            hierarchyColMap.Add(new colMap { colfrom = "ISSECURITYUNIQUE", colto = "ISSECURITYUNIQUE" });
            hierarchyColMap.Add(new colMap { colfrom = "Template", colto = "Template" });
            hierarchyColMap.Add(new colMap { colfrom = "MasterPage", colto = "MasterPage" });
            hierarchyColMap.Add(new colMap { colfrom = "Pages", colto = "Pages" });
            hierarchyColMap.Add(new colMap { colfrom = "Size", colto = "Size" });
            hierarchyColMap.Add(new colMap { colfrom = "Theme", colto = "Theme" });
            hierarchyColMap.Add(new colMap { colfrom = "CONTENTDB", colto = "CONTENTDB" });
            hierarchyColMap.Add(new colMap { colfrom = "WAID", colto = "WAID" });
            hierarchyColMap.Add(new colMap { colfrom = "SLEVEL", colto = "SLEVEL" });
            hierarchyColMap.Add(new colMap { colfrom = "Created", colto = "Created" });
            hierarchyColMap.Add(new colMap { colfrom = "LastModified", colto = "LastModified" });
            hierarchyColMap.Add(new colMap { colfrom = "INSERTED", colto = "INSERTED" });

            // ConvertToDataReader presents the list as an IDataReader; the reader is closed and
            // disposed only after the batch insert has consumed it.
            IDataReader dr = theHierarchy.ConvertToDataReader<xcTopHierarchy_MIRROR>();
            int iReturn = oConnection.executeInsertQueryBatchNoTrans("xcTopHierarchy_MIRROR", dr, hierarchyColMap);
            hierarchyColMap = null;
            theHierarchy = null;
            dr.Close();
            dr.Dispose();
            return iReturn;
        }
        #endregion New Common Functions

        #region New Methods for DSC

        /// <summary>
        /// Across all farms, deletes every xcSiteInfo row whose site has no row at all on the
        /// newest xcDay day, so a site absent from the latest day loses its whole history.
        /// </summary>
        public int DeleteLegacySiteInfoRecords()
        {
            string sqlSiteDeleteInfo = @"Delete from [xcAdmin].[dbo].[xcSiteInfo]
Where [SITEGUID] Not in (Select [SITEGUID] from [xcAdmin].[dbo].[xcSiteInfo]
where [DayId]=(Select TOP 1 [DayID] from [xcAdmin].[dbo].[xcDay]
ORDER BY [DayID] DESC))";

            int iReturn = oConnection.executeNonQuery(sqlSiteDeleteInfo);

            return iReturn;
        }

        /// <summary>
        /// Clears this farm's main xcSiteInfo rows on the newest DayId found anywhere in
        /// xcSiteInfo_MIRROR, limited to sites with a mirror row for the farm. The
        /// DSC_INSERT_XCSITEINFO copy in ExecuteInsert writes onto that newest mirror day, so
        /// running this first keeps that copy from landing beside an older row for the same site
        /// and day.
        /// </summary>
        public int DeleteSiteInfoRecordsForRunDay(Guid farmGuid)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = farmGuid;

            int iReturn = oConnection.executeDeleteQuery(@"DELETE FROM xcSiteInfo  
              WHERE xcSiteInfo.FARMGUID= @FARMGUID 
                and xcSiteInfo.DayId= (SELECT MAX(DayId) from xcSiteInfo_MIRROR) 
                and EXISTS (SELECT SITEGUID FROM xcSiteInfo_MIRROR M where xcSiteInfo.SITEGUID=M.SITEGUID and M.FARMGUID = @FARMGUID ) ", sqlp);
            sqlp = null;
            return iReturn;
        }

        public int DeletexcTopHierarchyHistory(Guid taskid, Guid farmGuid, List<string> selection)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID1", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = farmGuid;
            sqlp.Add(new SqlParameter("@FARMGUID2", SqlDbType.UniqueIdentifier));
            sqlp[1].Value = farmGuid;
            sqlp.Add(new SqlParameter("@TASKID", SqlDbType.UniqueIdentifier));
            sqlp[2].Value = taskid;

            int iReturn = oConnection.executeDeleteQuery(@"DELETE FROM xcTopHierarchy where FARMGUID= @FARMGUID1 and exists (select FARMGUID from xcTopHierarchy_MIRROR M where M.FARMGUID = @FARMGUID2 and M.SITEGUID=xcTopHierarchy.SITEGUID and M.WEBGUID=xcTopHierarchy.WEBGUID and M.TASKID = @TASKID)", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Removes xcAdminAccess rows sharing user, farm, site and web with a mirror row of this
        /// task and farm. Copying the mirror in afterwards with DSC_INSERT_XCADMINACCESS then
        /// yields one row per such key rather than two.
        /// </summary>
        public int DeletexcAdminAccessHistory(Guid taskid, Guid farmGuid, List<string> selection)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = farmGuid;
            sqlp.Add(new SqlParameter("@TASKID", SqlDbType.UniqueIdentifier));
            sqlp[1].Value = taskid;

            int iReturn = oConnection.executeDeleteQuery(@"DELETE From xcAdminAccess
               Where Exists (Select 1 FROM xcAdminAccess_Mirror 
               Where xcAdminAccess.UserId = xcAdminAccess_Mirror.UserId 
                 and xcAdminAccess.FarmGuid = xcAdminAccess_Mirror.FarmGuid 
                 and xcAdminAccess.SiteGuid = xcAdminAccess_Mirror.SiteGuid 
                 and xcAdminAccess.WebGuid = xcAdminAccess_Mirror.WebGuid  
                 and xcAdminAccess_Mirror.FARMGUID = @FARMGUID
	             and xcAdminAccess_Mirror.TASKID = @TASKID)", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Copies this task's mirror hierarchy rows into xcTopHierarchy; TASKID is not among the
        /// copied columns. The statement matches the DSC_INSERT_XCTOPHIERARCHY case in
        /// ExecuteInsert, but here farm and task are bound as parameters instead of inlined.
        /// </summary>
        public int InsertxcTopHierarchyNew(Guid taskid, Guid farmGuid)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = farmGuid;
            sqlp.Add(new SqlParameter("@TASKID", SqlDbType.UniqueIdentifier));
            sqlp[1].Value = taskid;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"INSERT INTO xcTopHierarchy (FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL) 
                 SELECT FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL 
                   FROM xcTopHierarchy_MIRROR  
                  where xcTopHierarchy_MIRROR.FARMGUID = @FARMGUID and xcTopHierarchy_MIRROR.TASKID = @TASKID", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Marks every hierarchy row of the farm as historical, with no site or task filter.
        /// </summary>
        public int UpdatexcTopHierarchyHistory(Guid farmGuid, List<string> selection)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = farmGuid;

            int iReturn = oConnection.executeUpdateQuery("UPDATE xcTopHierarchy set IsHistorical=1 where FARMGUID= @FARMGUID", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Reads the latest EndTime logged for the farm. Any exception from the query or the
        /// conversion is swallowed and DateTime.MinValue comes back, so callers must read MinValue
        /// as "no known run".
        /// </summary>
        public DateTime GetLastDiscoveryTime(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;
            DateTime oReturnTime = DateTime.MinValue;
            try
            {
                oReturnTime = oConnection.executeSingleColumnQuery("select Max(EndTime) from xcDiscoveryLog WHERE FARMGUID= @FARMGUID", sqlp);
            }
            catch
            {
            }

            sqlp = null;
            return oReturnTime;
        }

        /// <summary>
        /// Newest INSERTED stamp for one site of the farm, passed through ToUniversalTime, which
        /// treats an Unspecified value as local time. A failure falls back to MinValue before that
        /// conversion.
        /// </summary>
        public DateTime GetLastDiscoveryTime4SC(Guid FarmId, Guid SiteId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;
            sqlp.Add(new SqlParameter("@SITEGUID", SqlDbType.UniqueIdentifier));
            sqlp[1].Value = SiteId;
            DateTime oReturnTime = DateTime.MinValue;
            try
            {
                oReturnTime = oConnection.executeSingleColumnQuery("select Max(INSERTED) from xcTopHierarchy WHERE FARMGUID= @FARMGUID and SITEGUID= @SITEGUID", sqlp);
            }
            catch
            {
            }

            sqlp = null;
            return oReturnTime.ToUniversalTime();
        }

        /// <summary>
        /// Unlike the two lookups above, the ids are inlined as quoted literals. A web with no row
        /// yields the database server's current time through ISNULL(..., GETDATE()) rather than
        /// MinValue. MinValue comes back only when the query throws, for instance when the subquery
        /// finds more than one row for the web.
        /// </summary>
        public DateTime GetLastDiscoveryTime4Web(Guid FarmId, Guid WebId, Guid SiteId)
        {
            DateTime dt = DateTime.MinValue;
            try
            {
              
                string sqlLastDt = "Select ISNULL((select Inserted from xcTopHierarchy WHERE FARMGUID= @FARMGUID and WEBGUID= @WEBGUID and SITEGUID= @SITEGUID), GETDATE())";

                sqlLastDt = sqlLastDt.Replace("@FARMGUID", string.Format(QuotedString, FarmId.ToString()));
                sqlLastDt = sqlLastDt.Replace("@WEBGUID", string.Format(QuotedString, WebId.ToString()));
                sqlLastDt = sqlLastDt.Replace("@SITEGUID", string.Format(QuotedString, SiteId.ToString()));
                dt = oConnection.executeSingleColumnQuery(sqlLastDt);
            }
            catch
            {
            }

            return dt;
        }

        /// <summary>
        /// True when USERRIGHTS holds at least one row for this farm and web; any error reads as
        /// false.
        /// </summary>
        public bool WebHasUserRights(Guid FarmId, Guid WebId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;
            sqlp.Add(new SqlParameter("@WEBGUID", SqlDbType.UniqueIdentifier));
            sqlp[1].Value = WebId;

            bool bContinue = false;
            try
            {
           
                bContinue = (oConnection.executeSingleIntegerColumnQuery("select count(1) AS RightsFound from USERRIGHTS where farmguid = @FARMGUID and webguid = @WEBGUID", sqlp) > 0);
            }
            catch
            {
            }

            sqlp = null;
            return bContinue;
        }

        //Proc called by Get_Log 
        public DataTable GetDataTable(string sql, Dictionary<string, object> hshParm)
        {
            return oConnection.executeSelectQuery(sql, hshParm);
        }

        /// <summary>
        /// Picks one of four fixed queries by sqlName, inlines the site and web ids, and runs it on
        /// this object's connection. That connection must reach the Webs, AllDocs and related
        /// tables the queries read. Each query returns one row per web with TotalSize, Id, Files,
        /// Title and SiteId. A name outside the four leaves sqlMain empty.
        /// </summary>
        public DataTable GetSizeInfoBySite(Guid SiteId, Guid WebId, int MaxFiles, string sqlName)
        {
            string sqlMain = "";
            switch (sqlName)
            {
                case "GET_WEBS_SIZES":
                    // TotalSize adds seven byte totals for the web and divides by 1024, rounded to
                    // two places. The totals are live documents plus a fixed amount per document,
                    // versions, versioned list data, web parts, personalization, ComMD, and
                    // recycle-bin rows with BinId 1. Example: 2,097,152 bytes gives 2048.00. Files
                    // multiplies its count by 1.0, so it comes back as a decimal.
                    sqlMain = @"SELECT DISTINCT ROUND((
(SELECT 
	  ISNULL(SUM(CAST(ISNULL(Docs.Size, 0) AS BIGINT) +
    CAST(ISNULL(Docs.MetaInfoSize, 0) AS BIGINT) +
    CAST(ISNULL(Docs.UnVersionedMetaInfoSize,0) AS BIGINT) +
    CAST(152 AS BIGINT)),0) 
    FROM
        AllDocs as Docs WITH (NOLOCK) 
    WHERE
        WebId = W.Id and Docs.DeleteTransactionId=0x
)

+

(SELECT 
	(ISNULL((SUM(CAST((ISNULL(DocVersions.Size, 0) + ISNULL(DocVersions.MetaInfoSize, 0)) AS BIGINT))),0))
     FROM
        AllDocs as Docs WITH (NOLOCK)
        JOIN  
        AllDocVersions as DocVersions WITH (NOLOCK)
			on Docs.ID=DocVersions.ID  and 
			Docs.DeleteTransactionId=0x  and 
			DocVersions.DeleteTransactionId=0x and
			Docs.IsCurrentVersion = 1
    WHERE
        WebId = W.Id
)
	+

( SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        UserDataVersioned WITH (NOLOCK) 
    Inner JOIN 
        AllLists WITH (NOLOCK) 
    on UserDataVersioned.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    )

+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        WebParts WITH (NOLOCK) 
    JOIN 
        AllLists WITH (NOLOCK) 
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    WHERE
        tp_Deleted = 0

)
+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        Personalization WITH (NOLOCK) 
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=Personalization.tp_PageUrlId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    WHERE
       
        tp_Deleted = 0
)
+
(
    SELECT 
       (ISNULL((SUM(CAST((ISNULL(ComMd.Size, 0)) AS BIGINT))),0))
    FROM
        ComMD WITH (NOLOCK)
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=ComMd.DocId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    

)
   +
(
    SELECT 
        ISNULL(SUM(Size),0)
    FROM
        RecycleBin WITH (NOLOCK)
    WHERE
        WebId = W.Id AND
        BinId = 1
))*1.0/1024,2) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title,SiteId from Webs W where SiteId= @SITEGUID";
                    break;
                // query against SP2010 no SP2013 content db schema
                case "GET_WEBS_SIZES_1":
                    // Returns structure only: TotalSize is the constant 0.0, so callers get ids,
                    // titles and file counts without any size work.
                    sqlMain = @"SELECT 0.0 as TotalSize, Id, (Select Count(Size) from Docs WITH (NOLOCK) where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,Title,SiteId 
                              from Webs W WITH (NOLOCK) where SiteId= @SITEGUID";
                    break;
                // query against content database in SharePoint 2013
                case "GET_WEBS_SIZES_14":
                    // Same size arithmetic as GET_WEBS_SIZES; it differs only by the NOLOCK hint
                    // on the Docs count that feeds Files.
                    sqlMain = @"SELECT DISTINCT
ROUND((
(SELECT 
	  ISNULL(SUM(CAST(ISNULL(Docs.Size, 0) AS BIGINT) +
    CAST(ISNULL(Docs.MetaInfoSize, 0) AS BIGINT) +
    CAST(ISNULL(Docs.UnVersionedMetaInfoSize,0) AS BIGINT) +
    CAST(152 AS BIGINT)),0) 
    FROM
        AllDocs as Docs WITH (NOLOCK) 
    WHERE
        WebId = W.Id and Docs.DeleteTransactionId=0x
)

+

(SELECT 
	(ISNULL((SUM(CAST((ISNULL(DocVersions.Size, 0) + ISNULL(DocVersions.MetaInfoSize, 0)) AS BIGINT))),0))
     FROM
        AllDocs as Docs WITH (NOLOCK)
        JOIN  
        AllDocVersions as DocVersions WITH (NOLOCK)
			on Docs.ID=DocVersions.ID  and 
			Docs.DeleteTransactionId=0x  and 
			DocVersions.DeleteTransactionId=0x and
			Docs.IsCurrentVersion = 1
    WHERE
        WebId = W.Id
)
	+

( SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        UserDataVersioned WITH (NOLOCK) 
    Inner JOIN 
        AllLists WITH (NOLOCK) 
    on UserDataVersioned.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    )

+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        WebParts WITH (NOLOCK) 
    JOIN 
        AllLists WITH (NOLOCK) 
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    WHERE
        tp_Deleted = 0

)
+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        Personalization WITH (NOLOCK) 
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=Personalization.tp_PageUrlId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    WHERE
       
        tp_Deleted = 0
)
+
(
    SELECT 
       (ISNULL((SUM(CAST((ISNULL(ComMd.Size, 0)) AS BIGINT))),0))
    FROM
        ComMD WITH (NOLOCK)
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=ComMd.DocId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    

)
   +
(
    SELECT 
        ISNULL(SUM(Size),0)
    FROM
        RecycleBin WITH (NOLOCK)
    WHERE
        WebId = W.Id AND
        BinId = 1
))*1.0/1024,2) as TotalSize, Id, (Select Count(Size) from Docs WITH (NOLOCK)  where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title,SiteId from Webs W where SiteId= @SITEGUID";
                    break;

                // query to use when Web is known
                case "GET_WEBS_SIZES_15":
                    // Limited to the single web given by @WEBGUID. It sums
                    // StorageMetricsChanges.DeltaSize plus web-part sizes, and unlike the other
                    // cases the total is neither divided by 1024 nor rounded.
                    sqlMain = @"SELECT (( 
	 ( SELECT ISNULL(SUM(StorageMetricsChanges.DeltaSize),0) 
	 from StorageMetricsChanges inner join Docs ON Docs.Id=StorageMetricsChanges.DocId  AND StorageMetricsChanges.SiteId=Docs.SiteId  
	 where Docs.WebId= W.Id ) 
+
 (   SELECT  
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM 
        AllWebParts as WebParts WITH (NOLOCK)  
    JOIN  
        AllLists WITH (NOLOCK)  
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x  
    WHERE 
        tp_Deleted = 0 and tp_WebId=W.Id ) 
)) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,  
Title,SiteId from Webs W where SiteId= @SITEGUID and W.Id= @WEBGUID";
                    break;
            }

            // Both ids are substituted as quoted literals; the @WEBGUID Replace changes nothing in
            // the three queries that lack it, and the null list means no parameters are bound.
            sqlMain = sqlMain.Replace("@SITEGUID", string.Format(QuotedString, SiteId.ToString()));
            sqlMain = sqlMain.Replace("@WEBGUID", string.Format(QuotedString, WebId.ToString()));
            return oConnection.executeSelectQuery(sqlMain, (List<SqlParameter>)null);
        }

        /// <summary>
        /// Runs the two repair loops, days first. REPAIR_SITEINFO fills only up to the highest
        /// xcDay DayId, so it depends on the day rows the first loop adds.
        /// </summary>
        public int RepairDiscoveryDays(Guid farmGuid)
        {
            int iReturn = 0;

            // Log gaps in record progression due to issues
            RepairUntilYouDrop("REPAIR_DAYS", Guid.Empty);
            RepairUntilYouDrop("REPAIR_SITEINFO", farmGuid);

            // Update the days with sites that were not run during the most current discovery
            // must do that AFTER all days are repaired
            oConnection.executeNonQuery(@"INSERT INTO xcSiteInfo (FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, Hits, Users, DayId,  isANL)
  SELECT FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, -1*ABS(Hits), -1*ABS(Users), DayId-1,  0 
  from xcSiteInfo where NOT Exists (select Inserted from xcSiteInfo  S where xcSiteInfo.SITEGUID=S.SITEGUID  and S.FARMGUID=xcSiteInfo.FARMGUID and 
xcSiteInfo.DayId > S.DayId) and  DayId= (Select DATEDIFF(dd, Convert(datetime,36524), Created)+1  from
xcTopHierarchy T where T.SITEGUID=xcSiteInfo.SITEGUID and T.FARMGUID=xcSiteInfo.FARMGUID and isSite=1 and isHistorical=0)");
            
            return iReturn;
        }

        /// <summary>
        /// Collects, as Conversions.xcDate2String strings, the dates of this farm's rows with isANL
        /// = 0, which is what the repair inserts write. Dates are kept only if more than a day
        /// before the server's current time, and only if some isANL = 1 row exists anywhere.
        /// Yesterday and the day before are then appended when absent.
        /// </summary>
        public List<string> GetMissingDays(Guid FarmGuid)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            SqlParameter sqlpFarmGuid = new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier);
            sqlpFarmGuid.Value = FarmGuid;
            sqlp.Add(sqlpFarmGuid);
            string sqlGetMissedDays = @"SELECT DISTINCT convert(nvarchar,xcDay.FullDate,121) as Missing_Day FROM xcDay INNER JOIN xcSiteInfo ON xcDay.DayId = xcSiteInfo.DayId
                                                 where xcSiteInfo.isANL=0 and exists (SELECT d.DayId FROM xcDay d INNER JOIN xcSiteInfo s ON d.DayId = s.DayId where s.isANL=1) 
                                                   and xcDay.FullDate<GetDate()-1 and xcSiteInfo.FARMGUID= @FARMGUID";

            List<string> dayList = new List<string>();
            DataTable dt = oConnection.executeSelectQuery(sqlGetMissedDays, sqlp);
            // With no rows the list stays empty and only the two fallback days below are added.
            if (dt.Rows.Count > 0)
            {
                // Each style-121 date string is passed through Conversions.xcDate2String so it has
                // the same form as the fallback day strings that Contains compares against below.
                dayList = dt.AsEnumerable().Select(row => Conversions.xcDate2String(row["Missing_Day"].ToString())).ToList();
            }

            // Must add today's date since days was partly repaired
            // and if task takes more than a day - many sites will not be included
            // In this process will be replaces by actual counts if the site has where actually processed
            for (int i = 1; i < 3; i++)
            {
                // i takes 1 and 2, giving the days one and two before DateTime.Today on this
                // machine's clock, not the database server's; each is added only when the list
                // does not already hold it.
                string DispCurrentDay = Conversions.xcDate2String(DateTime.Today.AddDays(-1 * i));
                if (!dayList.Contains(DispCurrentDay))
                {
                    dayList.Add(DispCurrentDay);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Discovery GET_MISSED_DAYS : {0}", DispCurrentDay.ToString()), TraceSwitches.DatabaseTiming, true);
                }
            }
            sqlp = null;
            return dayList;
        }

        //sqlID will be REPAIR_DAYS OR REPAIR_SITEINFO

        private void RepairUntilYouDrop(string sqlName, Guid FarmGuid)
        {
            // Log gaps in record progression due to issues
            #region Repair loop
            int iReturn = 1;       // force entering loop
            // Reruns the chosen insert until it affects no rows. Each pass fills only the day
            // right after an existing row, so a gap of n days needs n passes plus a final pass
            // that inserts nothing. Example for a gap alone: DayId 100 and 103 give 101 on the
            // first pass, 102 on the second, then nothing.
            string sqlToExecute = "";
            while (iReturn > 0)
            {
                switch (sqlName)
                {
                    case "REPAIR_DAYS":
                        // Copies a day forward one step (DayId+1, FullDate+1) wherever the next
                        // DayId is missing and the day's date is more than a day before the
                        // server's current time. The newest day is therefore also extended one
                        // step per pass until that limit.
                        sqlToExecute = @"INSERT INTO xcDay   (DayId, FullDate, IsHistorical) SELECT DayId+1, FullDate+1, IsHistorical
                                              FROM xcDay where NOT EXISTS (Select DayId from xcDay d where d.DayId=xcDay.DayId+1) and xcDay.FullDate<GetDate() - 1";
                        break;
                    case "REPAIR_SITEINFO":
                        // Copies a site's info row to the following day where that day is missing,
                        // up to the highest xcDay DayId, and only for sites that are current
                        // (isHistorical=0) in xcTopHierarchy. The farm id is inlined. Hits and
                        // Users are stored as -ABS and isANL as 0, so copied rows are told apart
                        // by these values.
                        sqlToExecute = @"INSERT INTO xcSiteInfo (FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, Hits, Users, DayId,  isANL)
  SELECT FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, -1*ABS(Hits), -1*ABS(Users), DayId+1,  0
  FROM xcSiteInfo  where EXISTS (SELECT SITEGUID from xcTopHierarchy H where H.SITEGUID=xcSiteInfo.SITEGUID and H.FARMGUID=xcSiteInfo.FARMGUID  and isHistorical=0) and NOT EXISTS (Select DayId from xcSiteInfo d where d.DayId=xcSiteInfo.DayId+1 and d.SITEGUID=xcSiteInfo.SITEGUID and  d.FARMGUID=xcSiteInfo.FARMGUID) and DayId<(Select Max(DayId) from xcDay) and xcSiteInfo.FARMGUID= @FARMGUID".Replace("@FARMGUID", string.Format(QuotedString, FarmGuid.ToString()));
                        break;
                }
                // A statement that keeps returning a positive count keeps the loop running; there
                // is no pass limit.
                iReturn = oConnection.executeNonQuery(sqlToExecute);

                if (iReturn > 0)
                {
                    string sDate = string.Format("{0}: {1} : Inserted records : {2}", DateTime.Now.ToString("o"), sqlName, iReturn);
                    Log.Instance.WriteTrace(TraceLevel.Verbose, sDate, TraceSwitches.DatabaseTiming, true);
                }


            }
            #endregion
        }

        public DataTable GetTopHiearchySites(Guid FarmGuid)
        {
            return GetTopHiearchySites(FarmGuid, Guid.Empty);
        }

        /// <summary>
        /// Sites (IsSite = 1) of the farm. Guid.Empty as WapGuid, which the one-argument overload
        /// passes, means all WAPs.
        /// </summary>
        public DataTable GetTopHiearchySites(Guid FarmGuid, Guid WapGuid)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            SqlParameter sqlpFarmGuid = new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier);
            sqlpFarmGuid.Value = FarmGuid;
            sqlp.Add(sqlpFarmGuid);
            // The unfiltered query orders by WAPGUID first, so each WAP's sites come out together
            // and sorted by URL.
            string sqlGetSites = "SELECT WAPGUID, SITEGUID FROM xcTopHierarchy Where IsSite = 1 and FARMGUID= @FARMGUID order by WAPGUID, SITEURL";

            if (WapGuid != Guid.Empty)
            {
                SqlParameter sqlpWapGuid = new SqlParameter("@WAPGUID", SqlDbType.UniqueIdentifier);
                sqlpWapGuid.Value = WapGuid;
                sqlp.Add(sqlpWapGuid);
                // With a WAP filter, the order is by SITEURL alone, since every row has the same
                // WAPGUID.
                sqlGetSites = "SELECT WAPGUID, SITEGUID FROM xcTopHierarchy Where IsSite = 1 and FARMGUID= @FARMGUID and WAPGUID = @WAPGUID order by SITEURL";
            }
            DataTable dt = oConnection.executeSelectQuery(sqlGetSites, sqlp);
            sqlp = null;
            return dt;
        }

        // Function assumes you will enter either a site or a web
        public bool DoesValueExistInMirror(UserRightsMirrorData urm)
        {
            // True only when one mirror row matches task, farm, site, web, user and group
            // together; all six values take part. Any exception is swallowed and reported as
            // false.
            bool bReturn = false;

            string ssqlMirror = @"select count(1) AS MirrorFound from USERRIGHTS_MIRROR where TASKID= @TASKID and farmguid = @FARMGUID and siteguid = @SITEGUID and webguid = @WEBGUID and [user] = @USER and [group] = @GROUP";

            try
            {
                List<SqlParameter> sqlp = new List<SqlParameter>();
                sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
                sqlp.Add(new SqlParameter("@SITEGUID", SqlDbType.UniqueIdentifier));
                sqlp.Add(new SqlParameter("@WEBGUID", SqlDbType.UniqueIdentifier));
                sqlp.Add(new SqlParameter("@TASKID", SqlDbType.UniqueIdentifier));
                sqlp.Add(new SqlParameter("@USER", SqlDbType.NVarChar));
                sqlp.Add(new SqlParameter("@GROUP", SqlDbType.NVarChar));
                sqlp[0].Value = urm.FARMGUID;
                sqlp[1].Value = urm.SITEGUID;
                sqlp[2].Value = urm.WEBGUID;
                sqlp[3].Value = urm.TASKID;
                sqlp[4].Value = urm.USER;
                sqlp[5].Value = urm.GROUP;
                bReturn = oConnection.executeSingleIntegerColumnQuery(ssqlMirror, sqlp) > 0;
                sqlp = null;

            }
            catch (Exception ex)
            {
                ex.ToString();
            }


            return bReturn;
        }

        /// <summary>
        /// Runs caller-supplied SQL that must return a single integer, such as a count; errors are
        /// not caught here.
        /// </summary>
        public int CheckForRecords(string sql)
        {
            int iReturn = 0;

            iReturn = oConnection.executeSingleIntegerColumnQuery(sql, null);

            return iReturn;

        }

        #region Delta Processing
        //For this is Piggyback table
        public int MirrorDeltaInsert(DeltaTableParameters InsertParms, string sTable)
        {
            // Builds keys of the form DSC_PIGGYBACK_<table>; sTable must be the mirror table name,
            // e.g. "USERRIGHTS_MIRROR" selects DSC_PIGGYBACK_USERRIGHTS_MIRROR.
            return ExecuteInsert(InsertParms, sTable, "DSC_PIGGYBACK_");
        }

        //For this is site segment tables
        public int SegmentedInsert(DeltaTableParameters InsertParms, string sTable)
        {
            // Builds keys of the form DSC_INSERT_<table> from the main table name, e.g.
            // "xcSiteInfo" selects DSC_INSERT_XCSITEINFO after upper-casing.
            return ExecuteInsert(InsertParms, sTable, "DSC_INSERT_");
        }

        //for all tables in case
        public int ExecuteInsert(DeltaTableParameters InsertParms, string sTableName, string sSqlSuffix)
        {
            // The key is upper-cased before the switch, so the case of the table name passed in
            // does not matter.
            string sCheckName = sSqlSuffix + sTableName;
            int iRecords = 0;

            string ssqlSegInsert = "";

            switch (sCheckName.ToUpper())
            {

                case "DSC_INSERT_XCTOPHIERARCHY":
                    ssqlSegInsert = @"INSERT INTO xcTopHierarchy (FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL) 
                 SELECT FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL 
                   FROM xcTopHierarchy_MIRROR  
                  where xcTopHierarchy_MIRROR.FARMGUID = @FARMGUID and xcTopHierarchy_MIRROR.TASKID = @TASKID";

                    break;

                case "DSC_INSERT_XCSITEINFO":
                    // Every copied row takes the newest DayId among this farm's mirror rows, not
                    // the DayId stored on the row itself.
                    ssqlSegInsert = @"INSERT INTO xcSiteInfo (FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, DayId, INSERTED, isANL)
                 SELECT FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, (SELECT MAX(DayId) from xcSiteInfo_MIRROR A where A.FARMGUID=xcSiteInfo_MIRROR.FARMGUID), INSERTED, isANL
                   FROM xcSiteInfo_MIRROR  
                  WHERE FARMGUID= @FARMGUID and TASKID= @TASKID";

                    break;

                case "DSC_INSERT_USERRIGHTS":
                    // The only DSC_INSERT case that filters on @SITEGUID, so InsertParms.SiteId
                    // must be non-empty for it; the DSC_PIGGYBACK cases need it too.
                    ssqlSegInsert = @"INSERT INTO  USERRIGHTS (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL)
                 SELECT FARMGUID,WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL
                   FROM USERRIGHTS_MIRROR where FARMGUID= @FARMGUID and SITEGUID = @SITEGUID and TASKID= @TASKID";

                    break;

                case "DSC_INSERT_WAPRIGHTS":
                    // The column list has no FARMGUID or TASKID for WAPRIGHTS; farm and task only
                    // choose which mirror rows are copied.
                    ssqlSegInsert = @"INSERT INTO  WAPRIGHTS (WAPGUID, [USER], ZONE, [GROUP], SYSTEM, ADMINISTRATOR, AUDITOR, FULLCONTROL, FULLREAD, DENYWRITE, DENYALL, CUSTOM,USERNAME, INSERTED)
                 SELECT WAPGUID, [USER], ZONE, [GROUP], SYSTEM, ADMINISTRATOR, AUDITOR, FULLCONTROL, FULLREAD, DENYWRITE, DENYALL, CUSTOM,USERNAME, INSERTED
                   FROM WAPRIGHTS_MIRROR 
                  Where FARMGUID= @FARMGUID and TASKID= @TASKID";

                    break;

                case "DSC_INSERT_WEBPARTS":
                    ssqlSegInsert = @"INSERT INTO WEBPARTS (FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden)
                 SELECT FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden
                   FROM WEBPARTS_MIRROR 
                  Where FARMGUID= @FARMGUID and TASKID= @TASKID";

                    break;

                case "DSC_INSERT_XCADMINACCESS":
                    ssqlSegInsert = @"Insert into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
         Select UserId, FarmGuid, SiteGuid, WebGuid, IsAdmin, IsSiteAdmin, IsReader 
           from xcAdminAccess_Mirror where xcAdminAccess_Mirror.FARMGUID= @FARMGUID and xcAdminAccess_Mirror.TASKID= @TASKID";

                    break;

                case "DSC_PIGGYBACK_XCTOPHIERARCHY_MIRROR":
                    //Here we want to grab the top hierarchy data for the sites already processed, that will NOT show up in row 2
                    //on this run. It will have top-level site information. All the CP discovery stuff, not filled in.
                    ssqlSegInsert = @"INSERT INTO xcTopHierarchy_MIRROR (FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, 
                                                                                ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL,TASKID)
                                                                    SELECT FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, 
                                                                           ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB, WAID, SLEVEL, @TASKID
                                                                      FROM xcTopHierarchy where xcTopHierarchy.FARMGUID= @FARMGUID and xcTopHierarchy.SITEGUID= @SITEGUID ";
                    break;

                case "DSC_PIGGYBACK_XCSITEINFO_MIRROR":
                    //Here we want to grab the top hierarchy data for the sites already processed, that will NOT show up in row 2
                    //on this run. It will have top-level site information. All the CP discovery stuff, not filled in.
                    ssqlSegInsert = @"INSERT INTO xcSiteInfo_MIRROR (FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, DayId, isANL, TASKID)
          SELECT FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, (SELECT MAX(DayId) from xcDay),  isANL, @TASKID
          FROM xcSiteInfo where FARMGUID= @FARMGUID  and SITEGUID= @SITEGUID and DayId=(Select max(DayId) from xcSiteInfo S where S.FARMGUID= @FARMGUID and S.SITEGUID= @SITEGUID )";

                    break;

                case "DSC_PIGGYBACK_USERRIGHTS_MIRROR":
                    //Here we want to grab the top hierarchy data for the sites already processed, that will NOT show up in row 2
                    //on this run. It will have top-level site information. All the CP discovery stuff, not filled in.
                    ssqlSegInsert = @"INSERT INTO  USERRIGHTS_MIRROR (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, TASKID)
                                                                SELECT FARMGUID,WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, @TASKID
                                                                  FROM USERRIGHTS where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID ";

                    break;

                case "DSC_PIGGYBACK_WEBPARTS_MIRROR":
                    //Here we want to grab the top hierarchy data for the sites already processed, that will NOT show up in row 2
                    //on this run. It will have top-level site information. All the CP discovery stuff, not filled in.
                    ssqlSegInsert = @"INSERT INTO WEBPARTS_MIRROR (FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden,TASKID)
                                                              SELECT FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden, @TASKID
                                                                FROM WEBPARTS where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID ";

                    break;
                // An unmatched key is only logged; ssqlSegInsert stays an empty string and is
                // still handed to executeNonQuery below.
                default:
                    //No Sql to execute
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Bad Sql {0}, ", sCheckName.ToUpper()), TraceSwitches.DatabaseTiming, true);
                    break;

            }

            //now that we've got which sql need to run and against which table, set the parameter of the command

            ssqlSegInsert = ssqlSegInsert.Replace("@FARMGUID", string.Format(QuotedString, InsertParms.FarmId));
            // Farm and task are always substituted as quoted literals, even when empty. The site
            // id is substituted only when non-empty, so with an empty SiteId any @SITEGUID in the
            // chosen statement stays as written.
            ssqlSegInsert = ssqlSegInsert.Replace("@TASKID", string.Format(QuotedString, InsertParms.TaskId));
            if (InsertParms.SiteId != Guid.Empty)
            {
                ssqlSegInsert = ssqlSegInsert.Replace("@SITEGUID", string.Format(QuotedString, InsertParms.SiteId));
            }

            // Returns the affected-row count and logs it under the table name as given.
            iRecords = oConnection.executeNonQuery(ssqlSegInsert);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Inserted {0} records into {1}", iRecords, sTableName), TraceSwitches.DatabaseTiming, true);
            return iRecords;
        }

        public int SegmentedDelete(Guid TaskId, string sTable)
        {
            DeltaTableParameters deltaPerms = new DeltaTableParameters { TaskId = TaskId };
            return ExecuteDelete(deltaPerms, sTable, "DSC_DEL_DUPS_");
        }

        public int SegmentedDelete(DeltaTableParameters deltaPerms, string sTable)
        {
            // Full-parameter form: the USERRIGHTS case needs SiteId and the WAPRIGHTS case needs
            // FarmId.
            return ExecuteDelete(deltaPerms, sTable, "DSC_DEL_DUPS_");
        }

        //removes the duplicates of the mirror rows from the main table
        public int ExecuteDelete(DeltaTableParameters deltaPerms, string sTableName, string sSqlSuffix)
        {
            // Same key scheme as ExecuteInsert: sSqlSuffix plus the table name, upper-cased, e.g.
            // DSC_DEL_DUPS_ with "UserRights" selects DSC_DEL_DUPS_USERRIGHTS.
            string sCheckName = sSqlSuffix + sTableName;
            int iRecords = 0;

            string ssqlSegDelete = "";

            switch (sCheckName.ToUpper())
            {
                case "DSC_DEL_DUPS_USERRIGHTS":
                    // Deletes all main rights for every web of the site that has any mirror row in
                    // this task, not only rows of matching users, so the mirror's rows then
                    // replace that web's rights wholesale.
                    ssqlSegDelete = @"DELETE [xcAdmin].[dbo].[USERRIGHTS] FROM [xcAdmin].[dbo].[USERRIGHTS] UR INNER JOIN [xcAdmin].[dbo].[USERRIGHTS_MIRROR] URM 
            ON UR.FARMGUID = URM.FARMGUID and UR.SITEGUID = URM.SITEGUID and UR.webguid = URM.webguid
            WHERE URM.TASKID = @TASKID and URM.SITEGUID = @SITEGUID ";
                    break;

                case "DSC_DEL_DUPS_WEBPARTS":
                    // Web parts are matched on farm, site, web, Name and Page, so only parts the
                    // task's mirror holds again are removed.
                    ssqlSegDelete = @"delete from WEBPARTS where exists (select webguid from WEBPARTS_MIRROR wm  where  TASKID= @TASKID and wm.farmguid = WEBPARTS.farmguid and wm.siteguid = WEBPARTS.siteguid and wm.webguid = WEBPARTS.webguid and wm.[Name] = WEBPARTS.[Name] and wm.[Page] = WEBPARTS.[Page])";
                    break;

                case "DSC_DEL_DUPS_WAPRIGHTS":
                    // Removes all main rights of a WAP as soon as the task's mirror has any row
                    // for that WAP in this farm.
                    ssqlSegDelete = @"delete from WAPRIGHTS where exists (select wapguid from WAPRIGHTS_MIRROR wm  where wm.TASKID= @TASKID and wm.FARMGUID = @FARMGUID and wm.wapguid = WAPRIGHTS.wapguid)";
                    break;

                default:
                    //No Sql to execute
                    Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Bad Sql {0}, ", sCheckName.ToUpper()), TraceSwitches.DatabaseTiming, true);
                    break;
            }

            // Same substitution rule as for inserts, except that the farm id is also skipped when
            // empty.
            ssqlSegDelete = ssqlSegDelete.Replace("@TASKID", string.Format(QuotedString, deltaPerms.TaskId));
            if (deltaPerms.FarmId != Guid.Empty)
            {
                ssqlSegDelete = ssqlSegDelete.Replace("@FARMGUID", string.Format(QuotedString, deltaPerms.FarmId));
            }
            if (deltaPerms.SiteId != Guid.Empty)
            {
                ssqlSegDelete = ssqlSegDelete.Replace("@SITEGUID", string.Format(QuotedString, deltaPerms.SiteId));
            }

            iRecords = oConnection.executeNonQuery(ssqlSegDelete);
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Delete {0} records from {1}", iRecords, sTableName), TraceSwitches.DatabaseTiming, true);
            return iRecords;
        }

        #endregion Delta Processing

        #endregion New Methods for DSC

        #region GetSet database SQL functions

        /// <summary>
        /// Finds the farm row by a fixed FarmName. No rows gives Guid.Empty; more than one makes
        /// SingleOrDefault throw InvalidOperationException.
        /// </summary>
        public Guid GetFarmIDFromDb()
        {
            Guid farmId = Guid.Empty;
            string sqlGetFarmId = @"Select FARMGUID from xcFarm Where FarmName = 'Online Site Collections'";
            DataTable dt = oConnection.executeSelectQuery(sqlGetFarmId, (List<SqlParameter>)null);
            if (dt.Rows.Count > 0)
            {
                farmId = dt.AsEnumerable().Select(row => row.Field<Guid>("FARMGUID")).SingleOrDefault();
            }

            return farmId;
        }

        public int GetMaxDay()
        {
            // MAX over an empty xcDay is NULL, so ISNULL falls back to a day number computed from
            // the server's current date; either way exactly one row comes back.
            string sqlMaxDay = @"Select ISNULL(max(DayId), DATEDIFF(day,Convert(datetime,36524),GetDate())) as MaxDayId from xcDay";
            DataTable dt = oConnection.executeSelectQuery(sqlMaxDay, (List<SqlParameter>)null);
            return dt.AsEnumerable().Select(row => row.Field<int>("MaxDayId")).SingleOrDefault();

        }

        /// <summary>
        /// Bulk loads access rows into xcAdminAccess_Mirror straight from the objects' properties,
        /// passing no column map.
        /// </summary>
        public int InsertAdminAccessMirrorBatch(List<xcAdminAccessMirrorData> theWebs)
        {

            IDataReader dr = theWebs.ConvertToDataReader<xcAdminAccessMirrorData>();
            int iReturn = oConnection.executeInsertQueryBatchNoTrans("xcAdminAccess_Mirror", dr, null);
            theWebs = null;
            dr.Close();
            dr.Dispose();
            return iReturn;
        }

        public int InsertxcSiteInfoMirror(List<xcSiteInfo> theSites)
        {
            // build columns from table (required column)
            List<colMap> siteColMap = new List<colMap>();
            // Maps object property names (colfrom) to mirror column names (colto), e.g. FarmGuid
            // feeds FARMGUID and TaskId feeds TASKID, which the mirror-to-main copies filter on.
            siteColMap.Add(new colMap { colfrom = "FarmGuid", colto = "FARMGUID" });
            siteColMap.Add(new colMap { colfrom = "SiteGuid", colto = "SITEGUID" });
            siteColMap.Add(new colMap { colfrom = "ListCount", colto = "ListCount" });
            siteColMap.Add(new colMap { colfrom = "SiteCount", colto = "SiteCount" });
            siteColMap.Add(new colMap { colfrom = "FileCount", colto = "FileCount" });
            siteColMap.Add(new colMap { colfrom = "Owner", colto = "Owner" });
            siteColMap.Add(new colMap { colfrom = "Size", colto = "Size" });
            siteColMap.Add(new colMap { colfrom = "SizeRaw", colto = "SizeRaw" });
            siteColMap.Add(new colMap { colfrom = "Quota", colto = "Quota" });
            siteColMap.Add(new colMap { colfrom = "Hits", colto = "Hits" });
            siteColMap.Add(new colMap { colfrom = "Users", colto = "Users" });
            siteColMap.Add(new colMap { colfrom = "DayId", colto = "DayId" });
            siteColMap.Add(new colMap { colfrom = "isANL", colto = "isANL" });
            siteColMap.Add(new colMap { colfrom = "Inserted", colto = "INSERTED" });
            siteColMap.Add(new colMap { colfrom = "TaskId", colto = "TASKID" });

            IDataReader dr = theSites.ConvertToDataReader<xcSiteInfo>();
            // Bulk add (for thread safety, don't use the transaction)
            int iReturn = oConnection.executeInsertQueryBatchNoTrans("xcSiteInfo_MIRROR", dr, siteColMap);
            siteColMap = null;
            theSites = null;
            dr.Close();
            dr.Dispose();
            return iReturn;
        }

        /// <summary>
        /// Writes a task detail row with IsError fixed at 0 in the SQL; the farm always comes from
        /// SharePointHelper.FarmId, not from an argument.
        /// </summary>
        public int InsertDiscoveryTaskDetail(Guid TaskId, string subject, string message)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("@TaskId", TaskId);
            dictionary.Add("@FARMGUID", SharePointHelper.FarmId);
            dictionary.Add("@Subject", subject);
            dictionary.Add("@Operation", message);
            dictionary.Add("@IsError", 0);

            // SET ANSI_WARNINGS OFF makes SQL Server truncate an over-long Subject or Operation
            // instead of failing the insert.
            string sql = @"SET ANSI_WARNINGS OFF 
             INSERT INTO xcTaskDetail ( TaskId, FARMGUID, [Subject], Operation, IsError) VALUES ( @TASKID, @FARMGUID, @SUBJECT, @OPERATION, 0)";

            int iRets = ExecuteSql(sql, dictionary);

            return iRets;
        }

        public int InsertDiscoveryTaskLog(Guid TaskId)
        {
            // This code seems strange - I'm not quite sure why we created a DiscoveryUser - nor
            // why we are attaching this value to the task if it is not tied to a user
            string _user = SharePointHelper.getControlPointAppPoolAccount().ToLower();
            // GetDiscoverdUserId returns -1 when the lower-cased account has no xcUser row. That
            // triggers CreateDiscoveryUser and a second lookup. If creation reports no row, the
            // error is logged and -1 is written as UserId.
            int userId = GetDiscoverdUserId(_user);
            if (userId < 0)
            {
                if (CreateDiscoveryUser(_user) > 0)
                {
                    userId = GetDiscoverdUserId(_user);
                }
                else
                {
                    Log.Instance.WriteTrace(TraceLevel.Error, "Cannot insert a new user:" + _user, TraceSwitches.CPUsers, true);
                }
            }

            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("@FARMGUID", SharePointHelper.FarmId);
            dictionary.Add("@TASKID", TaskId);
            dictionary.Add("@USERID", userId);
            dictionary.Add("@TYPE", "Discovery");
            dictionary.Add("@INFO", "<UserData><TopInfo><Operation>Discovery Service</Operation></TopInfo></UserData>");

            string sql = @"INSERT   INTO xcTaskLog (FARMGUID,TaskId, UserId, TaskType, Info) VALUES (@FARMGUID, @TASKID, @USERID, @TYPE, @INFO)";

            int iRets = ExecuteSql(sql, dictionary);

            return iRets;
        }

        /// <summary>
        /// Runs the text as given, with no parameters.
        /// </summary>
        public int ExecuteSql(string sql)
        {
            return oConnection.executeNonQuery(sql);
        }

        /// <summary>
        /// Converts the name-to-value map into SqlParameters through the connection, then runs the
        /// statement with executeNonQueryTranaction.
        /// </summary>
        public int ExecuteSql(string sql, Dictionary<string, object> hshParm)
        {
            List<SqlParameter> parameters = ConvertToSqlParameters(hshParm);
            int iRets = oConnection.executeNonQueryTranaction(sql, parameters);
            parameters = null;
            return iRets;
        }

        public int ExecuteSql(string sql, List<SqlParameter> sqlParameters)
        {
            return oConnection.executeNonQueryTranaction(sql, sqlParameters);
        }

        /// <summary>
        /// Bulk loads site-work rows with no column map; the inserted count is not passed back.
        /// </summary>
        public void InsertDiscoverySiteWorkBatch(List<xcSiteWork> list)
        {
            IDataReader dr = list.ConvertToDataReader<xcSiteWork>();
            int iReturn = oConnection.executeInsertQueryBatchNoTrans("xcDiscoverySiteWork", dr, null);
            list = null;
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// Registers a site for work: the two booleans become TinyInt 1 or 0, and Hiearchy starts
        /// at 0.
        /// </summary>
        public int InsertDiscoverySiteWork(Guid FarmGuid, Guid SiteGuid, Boolean Permissions, Boolean Analytics)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FarmGuid", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@SiteGuid", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@Permissions", SqlDbType.TinyInt));
            sqlp.Add(new SqlParameter("@Analytics", SqlDbType.TinyInt));
            sqlp[0].Value = FarmGuid;
            sqlp[1].Value = SiteGuid;
            sqlp[2].Value = Permissions ? 1 : 0;
            sqlp[3].Value = Analytics ? 1 : 0;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"INSERT INTO xcDiscoverySiteWork (FARMGUID, SITEGUID, Permissions, Analytics, Hiearchy)
              VALUES (@FARMGUID, @SITEGUID, @Permissions, @Analytics, 0)", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Sets both flags on an existing site-work row and puts Hiearchy back to 0. When the site
        /// has no row, nothing is inserted and the count is 0.
        /// </summary>
        public int UpdateDiscoverySiteWork(Guid FarmGuid, Guid SiteGuid, Boolean Permissions, Boolean Analytics)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FarmGuid", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@SiteGuid", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@Permissions", SqlDbType.TinyInt));
            sqlp.Add(new SqlParameter("@Analytics", SqlDbType.TinyInt));
            sqlp[0].Value = FarmGuid;
            sqlp[1].Value = SiteGuid;
            sqlp[2].Value = Permissions ? 1 : 0;
            sqlp[3].Value = Analytics ? 1 : 0;

            int iReturn = oConnection.executeInsertQueryNoTrans("Update xcDiscoverySiteWork set Permissions = @Permissions, Analytics = @Analytics, Hiearchy = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID", sqlp);
            sqlp = null;
            return iReturn;
        }

        public int DeleteDiscoverySiteWork(Guid FarmGuid, Boolean bDeleteAll = false)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            int iReturn = 0;
            // Without bDeleteAll, only rows with Permissions and Analytics both 0 go. That is the
            // state the three-argument UpdateDiscoverySiteWork leaves once both flags have been
            // cleared.
            if (bDeleteAll)
            {
                iReturn = oConnection.executeDeleteQuery("DELETE From xcDiscoverySiteWork Where FARMGUID = @FARMGUID", sqlp);
            }
            else
            {
                iReturn = oConnection.executeDeleteQuery("DELETE From xcDiscoverySiteWork Where Permissions = 0 and Analytics = 0 and FARMGUID = @FARMGUID", sqlp);
            }
            sqlp = null;
            return iReturn;
        }

        public int UpdateDiscoverySiteWork(Guid FarmGuid, Guid SiteGuid, Boolean Permissions)
        {
            // Permissions chooses which flag to clear, not its value: true clears Permissions,
            // false clears Analytics. Example: one call with true and one with false leave the row
            // for DeleteDiscoverySiteWork's default delete.
            string sqlup = Permissions ? "Update xcDiscoverySiteWork set Permissions = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID" : "Update xcDiscoverySiteWork set Analytics = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID";

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FarmGuid", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@SiteGuid", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;
            sqlp[1].Value = SiteGuid;

            int iReturn = oConnection.executeUpdateQueryNoTrans(sqlup, sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Reads site ids from the config database's SiteMap, ordered by application and path. It
        /// uses its own dbConnection built from connstring and disposes it before returning. A null
        /// or empty table gives an empty list.
        /// </summary>
        public List<Guid> GetSitesFromSiteMap(string connstring)
        {
            List<Guid> foundSites = new List<Guid>();
            dbConnection sharedesignconfig = new dbConnection(connstring);


            string sql = @"SELECT ID from [SharePoint_Config].[dbo].[SiteMap] 
               Where DeleteTransactionId = ''
               order by ApplicationId, Path";

            DataTable dtSiteMap = sharedesignconfig.executeSelectQuery(sql, (List<SqlParameter>)null);
            if (dtSiteMap != null && dtSiteMap.Rows.Count > 0)
            {
                foundSites = dtSiteMap.AsEnumerable().Select(r => r.Field<Guid>("ID")).ToList();
            }
            sharedesignconfig.Dispose();
            return foundSites;
        }


        public List<Guid> GetDiscoveredSites(Guid FarmGuid)
        {
            List<Guid> foundSites = new List<Guid>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            // Sites of the farm whose xcDiscoverySiteWork row still has Permissions = 1.
            string sqlGetSiteList = @"SELECT t.SITEGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Permissions = 1)";

            // Errors are logged and end as an empty list, the same result as no matching sites.
            try
            {
                DataTable dtSiteMap = oConnection.executeSelectQuery(sqlGetSiteList, sqlp);
                if (dtSiteMap != null && dtSiteMap.Rows.Count > 0)
                {
                    foundSites = dtSiteMap.AsEnumerable().Select(r => r.Field<Guid>("SITEGUID")).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("In GetDiscoveredSites - {0}", ex.Message), TraceSwitches.DatabaseTiming, true);
            }

            sqlp = null;
            return foundSites;
        }

        /// <summary>
        /// Groups webs with unique security, in sites flagged for permissions work, by WAPGUID.
        /// Rows come ordered by WAP then site, so each list is in site order. An exception partway
        /// is logged and leaves the dictionary holding the entries added so far.
        /// </summary>
        public Dictionary<Guid, List<SiteWorkUniquePerms>> GetDiscoveredSiteWorkUnique(Guid FarmGuid)
        {

            Dictionary<Guid, List<SiteWorkUniquePerms>> foundSites = new Dictionary<Guid, List<SiteWorkUniquePerms>>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            string sqlGetSiteList = @"Select h.WAPGUID, h.SITEGUID, h.WEBGUID
              From xcTopHierarchy h, xcDiscoverySiteWork w 
             Where h.FARMGUID = w.FARMGUID 
               and h.SITEGUID = w.SITEGUID
               and h.ISSECURITYUNIQUE = 1 
               and w.Permissions = 1
               and w.FARMGUID = @FARMGUID
              order by h.wapguid, h.SITEGUID ";

            try
            {
                DataTable dtSiteMap = oConnection.executeSelectQuery(sqlGetSiteList, sqlp);
                if (dtSiteMap != null && dtSiteMap.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtSiteMap.Rows)
                    {
                        // The first row of a WAP creates its list; later rows of that WAP append
                        // to it.
                        if (!foundSites.ContainsKey((Guid)dr["WAPGUID"]))
                        {
                            foundSites.Add((Guid)dr["WAPGUID"], new List<SiteWorkUniquePerms>());
                        }
                        var foundSiteWork = foundSites[((Guid)dr["WAPGUID"])];
                        SiteWorkUniquePerms foundSiteWorkItem = new SiteWorkUniquePerms();
                        foundSiteWorkItem.SiteGuid = (Guid)dr["SITEGUID"];
                        foundSiteWorkItem.WebGuid = (Guid)dr["WEBGUID"];
                        foundSiteWork.Add(foundSiteWorkItem);
                        foundSites[((Guid)dr["WAPGUID"])] = foundSiteWork;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("In GetDiscoveredSiteWorkUnique - {0}", ex.Message), TraceSwitches.DatabaseTiming, true);
            }

            sqlp = null;
            return foundSites;
        }


        /// <summary>
        /// bFindPerms picks which site-work flag a WAP's sites must carry: true uses Permissions,
        /// false uses Analytics. Distinct returns each WAP once.
        /// </summary>
        public List<Guid> GetDiscoveredWAPs(Guid FarmGuid, Boolean bFindPerms = true)
        {
            List<Guid> foundWAPs = new List<Guid>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            string sqlGetSiteList = bFindPerms ? @"SELECT Distinct t.WAPGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Permissions = 1)" :
                @"SELECT Distinct t.WAPGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Analytics = 1)";

            try
            {
                DataTable dtWapMap = oConnection.executeSelectQuery(sqlGetSiteList, sqlp);
                if (dtWapMap != null && dtWapMap.Rows.Count > 0)
                {
                    foundWAPs = dtWapMap.AsEnumerable().Select(r => r.Field<Guid>("WAPGUID")).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("In GetDiscoveredWAPs - {0}", ex.Message), TraceSwitches.DatabaseTiming, true);
            }

            sqlp = null;
            return foundWAPs;
        }


        /// <summary>
        /// Sites in the hierarchy that have no xcDiscoverySiteWork row at all, i.e. the ones
        /// InsertDiscoverySiteWork has not yet registered.
        /// </summary>
        public List<Guid> GetSitesNotInSiteWork(Guid FarmGuid)
        {
            List<Guid> foundSites = new List<Guid>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            string sqlGetSiteList = @"SELECT t.SITEGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and NOT EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID)";

            try
            {
                DataTable dtSiteMap = oConnection.executeSelectQuery(sqlGetSiteList, sqlp);
                if (dtSiteMap != null && dtSiteMap.Rows.Count > 0)
                {
                    foundSites = dtSiteMap.AsEnumerable().Select(r => r.Field<Guid>("SITEGUID")).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("In GetSitesNotInSiteWork - {0}", ex.Message), TraceSwitches.DatabaseTiming, true);
            }

            sqlp = null;
            return foundSites;
        }

        /// <summary>
        /// Returns name, id and URL of sites whose work row has every requested flag set, joined
        /// with AND. Example: Permissions and Analytics true give "xcDiscoverySiteWork.Permissions
        /// = 1 and xcDiscoverySiteWork.Analytics = 1". At least one flag must be true; with none
        /// the placeholder becomes empty, the statement fails, and the catch logs it and returns an
        /// empty list.
        /// </summary>
        public List<SiteCollectionDetails> GetSiteWorkDetails(Guid FarmGuid, Boolean Permissions, Boolean Analytics, Boolean Hierachy = false)
        {
            List<SiteCollectionDetails> siteDetails = new List<SiteCollectionDetails>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmGuid;

            List<string> siteWorkCat = new List<string>();
            if (Permissions) { siteWorkCat.Add("xcDiscoverySiteWork.Permissions = 1"); }
            if (Analytics) { siteWorkCat.Add("xcDiscoverySiteWork.Analytics = 1"); }
            if (Hierachy) { siteWorkCat.Add("xcDiscoverySiteWork.Hiearchy = 1"); }

            string PermissionsOrAnalytics = string.Join(" and ", siteWorkCat.ToArray());

            string sqlGetSiteAddress = @"select xcTopHierarchy.Site, xcTopHierarchy.SiteGuid, xcTopHierarchy.SiteUrl 
                from xcTopHierarchy Inner Join xcDiscoverySiteWork ON xcDiscoverySiteWork.FARMGUID = xcTopHierarchy.FARMGUID and xcDiscoverySiteWork.SITEGUID = xcTopHierarchy.SITEGUID
               Where xcTopHierarchy.isSite = 1 and @PERMISSIONSORANALYTICS and xcTopHierarchy.FARMGUID = @FARMGUID ".Replace("@PERMISSIONSORANALYTICS", PermissionsOrAnalytics)
                                            .Replace("@FARMGUID", string.Format(QuotedString, FarmGuid.ToString()));
            try
            {
                DataTable dtSites = oConnection.executeSelectQuery(sqlGetSiteAddress, (List<SqlParameter>)null);
                if (dtSites != null && dtSites.Rows.Count > 0)
                {
                    siteDetails = dtSites.AsEnumerable().Select(r => new SiteCollectionDetails { SiteGuid = r.Field<Guid>("SiteGuid"), SiteName = r.Field<string>("Site"), SiteUrl = r.Field<string>("SiteUrl"), IsOneDriveSite = false }).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("{0} - {1}", sqlGetSiteAddress, ex.Message), TraceSwitches.DatabaseTiming, true);
            }

            return siteDetails;
        }


        /// <summary>
        /// True when the current farm has any xcdiscoveryQueue row. The farm id is inlined, and
        /// errors read as false.
        /// </summary>
        public bool DoesQueueRecordsExist()
        {
            bool bReturn = false;
            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();

            string sqlQueueChk = @"Select count(*) as RecNum From xcdiscoveryQueue where FarmGuid = @FARMGUID";

            sqlQueueChk = sqlQueueChk.Replace("@FARMGUID", string.Format(QuotedString, sFarmGuid));
            try
            {
                bReturn = oConnection.executeSingleIntegerColumnQuery(sqlQueueChk, null) > 0;
            }
            catch
            {
            }
            return bReturn;
        }

        /// <summary>
        /// Seeds the farm's queue with seven fixed rows, QueueID and QueueOrder 1 to 7, all active
        /// with status 1, first due 365 days after the server's current time. IDENTITY_INSERT goes
        /// on in the first batch and off in the last, and the explicit QueueID values in between
        /// need it still on. Returns the summed insert counts, 7 when all succeed.
        /// </summary>
        public int CreateDiscoveryQueue()
        {
            int iReturn = 0;
            // {0} takes ON or OFF. In the row template, {0} to {4} are QueueID, Title, Active,
            // QueueOrder and FarmGuid.
            string sqlInsert = "SET IDENTITY_INSERT xcDiscoveryQueue {0} ";
            string sqlTableList = "INSERT xcDiscoveryQueue ([QueueID], [QueueDateTime], [Title], [Status], [Active], [QueueOrder], [LastRunStartDate], [LastRunEndDate], [FarmGuid], [QueueMessage], [ElapseTime]) \r\n                                 VALUES ({0}, GETDATE() + 365, N'{1}', 1, {2}, {3}, null, null, N'{4}', N'Task Finsihed', 0)";

            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();
            string finalSql = string.Format(sqlInsert, "ON");
            finalSql += string.Format(sqlTableList, 1, "xcTopHierarchy", 1, 1, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 2, "xcUserRights", 1, 2, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 3, "xcUsers", 1, 3, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 4, "xcWapRights", 1, 4, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 5, "xcSiteInfo", 1, 5, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 6, "xcBAUsers", 1, 6, sFarmGuid);
            iReturn += oConnection.executeNonQuery(finalSql);
            finalSql = string.Format(sqlTableList, 7, "xcStats", 1, 7, sFarmGuid);
            // OFF is appended to the seventh insert's batch so identity insertion ends switched
            // off.
            finalSql += " " + string.Format(sqlInsert, "OFF");
            iReturn += oConnection.executeNonQuery(finalSql);
            return iReturn;
        }

        public List<QueueRecord> GetQueueRecords(DateTime RunDate)
        {
            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();
            List<QueueRecord> returnList = new List<QueueRecord>();

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@RUNDATE", SqlDbType.DateTime));
            sqlp[0].Value = RunDate;
            Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Retriving Queue records for {0}", sqlp[0].Value), TraceSwitches.DatabaseTiming, true);

            // Style 120 turns both times into yyyy-mm-dd hh:mi:ss text and back, dropping
            // fractional seconds, so a row due within the same second as RunDate is included.
            string sqlQueueGet = @"Select QueueID, QueueDateTime, Title, Status, QueueOrder, LastRunStartDate, LastRunEndDate
                             From xcdiscoveryQueue 
                            Where active = 1 
                              and FarmGuid = @FARMGUID
                              and CONVERT(DATETIME, CONVERT(VARCHAR(20), QueueDateTime, 120)) <= CONVERT(DATETIME, CONVERT(VARCHAR(20), @RUNDATE, 120)) 
                            Order by Status, QueueDateTime, QueueOrder";

            // The farm id is inlined while RunDate stays a bound parameter.
            sqlQueueGet = sqlQueueGet.Replace("@FARMGUID", string.Format(QuotedString, sFarmGuid));
            try
            {
                DataTable dt = oConnection.executeSelectQuery(sqlQueueGet, sqlp);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The casts require QueueID and Status as int and a non-null QueueDateTime. A
                    // row that breaks this throws into the empty catch, and the list comes back
                    // empty.
                    returnList = dt.Rows.Cast<DataRow>().Select( dr => new QueueRecord() { QueueId = (int)dr["QueueID"], QueueName = dr["Title"].ToString(), QueueStatus = (int)dr["Status"], QueueDate = (DateTime)dr["QueueDateTime"] }).ToList();
                }
            }
            catch
            {
            }

            sqlp = null;
            return returnList;
        }

        /// <summary>
        /// Builds the SET list from status. Every status writes status and QueueMessage. InProgress
        /// also stamps the start time and resets end and elapsed time. Complete moves QueueDateTime
        /// to nextRunDate, stamps the end, and stores minutes since LastRunStartDate, which
        /// GetQueueTaskElapseTime reads. Other statuses change only status and message.
        /// </summary>
        public int UpdateQueue(QueueRecord record, int status, DateTime nextRunDate)
        {
            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();

            string sqlQueueUpd = "update xcdiscoveryQueue {0} Where QueueId = @QueueId and FarmGuid = @FARMGUID";
            sqlQueueUpd = sqlQueueUpd.Replace("@FARMGUID", string.Format(QuotedString, sFarmGuid));
            List<string> statement = new List<string> { "status = @Status", "QueueMessage = @QueueMessage" };

            switch (status)
            {
                case (int)Enumerations.QueueStatus.InProgress: //Task Started
                    statement.Add("LastRunStartDate = GetDate()");
                    statement.Add("LastRunEndDate = null");
                    statement.Add("ElapseTime = 0");
                    break;
                case (int)Enumerations.QueueStatus.Complete: //Task Finished
                    statement.Add("QueueDateTime = @NEXTRUNDATE");
                    statement.Add("LastRunEndDate = GetDate()");
                    statement.Add("ElapseTime = DATEDIFF(MINUTE, LastRunStartDate , GetDate())");
                    break;
            }

           // Example for Complete: "set status = @Status,QueueMessage =
           // @QueueMessage,QueueDateTime = @NEXTRUNDATE,LastRunEndDate = GetDate(),ElapseTime =
           // DATEDIFF(MINUTE, LastRunStartDate , GetDate())" fills the {0} slot.
           sqlQueueUpd = string.Format(sqlQueueUpd, "set " + string.Join(",", statement.ToArray()));

           List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@QueueId", SqlDbType.Int));
            sqlp.Add(new SqlParameter("@Status", SqlDbType.Int));
            sqlp.Add(new SqlParameter("@QueueMessage", SqlDbType.Text));
            sqlp[0].Value = record.QueueId;
            sqlp[1].Value = status;
            // Only InProgress gets the started text; every other status, Complete or not, gets the
            // finished text.
            sqlp[2].Value = status == (int)Enumerations.QueueStatus.InProgress ? "Task Started" : "Task Finsihed";
            if (status == (int)Enumerations.QueueStatus.Complete)
            {
                // Index 3 is valid because exactly three parameters were added above; @NEXTRUNDATE
                // is bound only when the Complete branch put it into the SET list.
                sqlp.Add(new SqlParameter("@NEXTRUNDATE", SqlDbType.DateTime));
                sqlp[3].Value = nextRunDate;
            }

            int iReturn = oConnection.executeUpdateQuery(sqlQueueUpd, sqlp);
            sqlp = null;
            return iReturn;
        }

        public int UpdateQueueMessage(int QueueId, string sMessage)
        {
            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();

            // Overwrites only the message of one queue row of the current farm, whose id is
            // inlined.
            string sqlQueueUpd = "update xcdiscoveryQueue set QueueMessage = @QueueMessage Where QueueId = @QueueId and FarmGuid = @FARMGUID";
            sqlQueueUpd = sqlQueueUpd.Replace("@FARMGUID", string.Format(QuotedString, sFarmGuid));

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@QueueId", SqlDbType.Int));
            sqlp.Add(new SqlParameter("@QueueMessage", SqlDbType.Text));
            sqlp[0].Value = QueueId;
            sqlp[1].Value = sMessage;

            int iReturn = oConnection.executeUpdateQuery(sqlQueueUpd, sqlp);
            sqlp = null;
            return iReturn;
        }


        /// <summary>
        /// Minutes stored by the last Complete update of this queue row; 0 when the query fails.
        /// </summary>
        public int GetQueueTaskElapseTime(int QueueId)
        {
            string sFarmGuid = DiscoveryService.Common.SharePointHelper.FarmId.ToString();

            string sqlElapsedtime = @"Select ElapseTime from xcdiscoveryQueue Where QueueId = @QueueId and FarmGuid = @FARMGUID";
            sqlElapsedtime = sqlElapsedtime.Replace("@FARMGUID", string.Format(QuotedString, sFarmGuid));

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@QueueId", SqlDbType.Int));
            sqlp[0].Value = QueueId;

            int elapsedTime = 0;
            try
            {
                elapsedTime = oConnection.executeSingleIntegerColumnQuery(sqlElapsedtime, sqlp);
            }
            catch
            {
            }
            sqlp = null;
            return elapsedTime;
        }

        /// <summary>
        /// Maps null to an empty string, so permission columns hold '' rather than NULL. The
        /// admin-access queries below test SITEADMIN='' and ADMINISTRATOR='', which a NULL would
        /// never satisfy.
        /// </summary>
        private string setPermission(string perm)
        {
            if (!string.IsNullOrEmpty(perm))
            { return perm; }
            else
            { return ""; }
        }

        /// <summary>
        /// bInsert only picks which executor runs the caller's statement; the statement itself
        /// decides what changes.
        /// </summary>
        public int UpdateUniquePermissionsInUserRightsMirror(string SqlStatment, Dictionary<string, object> hshParm, Boolean bInsert = true)
        {
            List<SqlParameter> parameters = ConvertToSqlParameters(hshParm);

            // we can insert into USERRIGHTS_MIRROR withouth the transaction if we are using dataReader which is used in the following fundction
            int iReturn = bInsert ? oConnection.executeInsertQueryNoTrans(SqlStatment, parameters) : oConnection.executeUpdateQueryNoTrans(SqlStatment, parameters);
            parameters = null;
            return iReturn;
        }

        public int InsertPermissionsInUserRightsMirror(UserRightsMirrorData urm)
        {
            // Always takes the row-by-row path with inlined values.
            return InsertPermissionsInUserRightsMirrorByDirectInsert(urm);
        }


        /// <summary>
        /// Fills a single INSERT with literals via GetParamFilledSQL: strings are quoted with
        /// embedded quotes doubled, Guids are quoted, and ISGROUP goes in as a bare integer. Each
        /// key must appear in the text exactly as added here.
        /// </summary>
        private int InsertPermissionsInUserRightsMirrorByDirectInsert(UserRightsMirrorData urm)
        {
            Dictionary<string, object> hshParm = new Dictionary<string, object>();

            hshParm.Add("@TASKID", urm.TASKID);
            hshParm.Add("@FARMGUID", urm.FARMGUID);
            hshParm.Add("@SITEGUID", urm.SITEGUID);
            hshParm.Add("@WEBGUID", urm.WEBGUID);
            hshParm.Add("@USERLOGINNAME", urm.USER);
            hshParm.Add("@USERDISPLAYNAME", urm.USERNAME);
            hshParm.Add("@GROUPID", urm.GROUPID);
            hshParm.Add("@GROUPNAME", urm.GROUP);
            hshParm.Add("@GROUPADHIERARCHY", urm.GROUPADHIERARCHY);
            hshParm.Add("@ISGROUP", urm.ISGROUP);

            hshParm.Add("@SITEADMIN", setPermission(urm.SITEADMIN));
            hshParm.Add("@ADMINISTRATOR", setPermission(urm.ADMINISTRATOR));
            hshParm.Add("@CONTRIBUTOR", setPermission(urm.CONTRIBUTOR));
            hshParm.Add("@WEBDESIGNER", setPermission(urm.WEBDESIGNER));
            hshParm.Add("@READER", setPermission(urm.READER));
            hshParm.Add("@EDITOR", setPermission(urm.EDITOR));
            hshParm.Add("@GUEST", setPermission(urm.GUEST));
            hshParm.Add("@NONE", setPermission(urm.NONE));
            hshParm.Add("@OTHER", setPermission(urm.OTHER));
            hshParm.Add("@ISEXTERNAL", setPermission(urm.ISEXTERNAL));

            string sqlInsUrBase = GetParamFilledSQL(@"insert into USERRIGHTS_MIRROR 
                     (FARMGUID, SITEGUID, WEBGUID, [USER], USERNAME, GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, NONE, OTHER, ISGROUP, GROUPADHIERARCHY, ISEXTERNAL, TASKID)
              values (@FARMGUID, @SITEGUID, @WEBGUID , @USERLOGINNAME, @USERDISPLAYNAME, @GROUPID, @GROUPNAME, @SITEADMIN, @ADMINISTRATOR, @CONTRIBUTOR, @WEBDESIGNER, @READER, @EDITOR, @GUEST, @NONE, @OTHER, @ISGROUP, @GROUPADHIERARCHY, @ISEXTERNAL, @TASKID)", hshParm);
            return oConnection.executeNonQuery(sqlInsUrBase);
        }

        /// <summary>
        /// Bulk form of the same insert. Unlike the direct path it also maps INSERTED from the
        /// objects. The permission values go in as they are, without the null-to-empty step of
        /// setPermission.
        /// </summary>
        public int InsertPermissionsInUserRightsMirrorByBatch(List<UserRightsMirrorData> urmList)
        {

            // build columns from table (required column)
            List<colMap> userRightMirrorColMap = new List<colMap>();
            userRightMirrorColMap.Add(new colMap { colfrom = "TASKID", colto = "TASKID" });
            userRightMirrorColMap.Add(new colMap { colfrom = "FARMGUID", colto = "FARMGUID" });
            userRightMirrorColMap.Add(new colMap { colfrom = "SITEGUID", colto = "SITEGUID" });
            userRightMirrorColMap.Add(new colMap { colfrom = "WEBGUID", colto = "WEBGUID" });
            userRightMirrorColMap.Add(new colMap { colfrom = "USER", colto = "USER" });
            userRightMirrorColMap.Add(new colMap { colfrom = "USERNAME", colto = "USERNAME" });
            userRightMirrorColMap.Add(new colMap { colfrom = "GROUPID", colto = "GROUPID" });
            userRightMirrorColMap.Add(new colMap { colfrom = "GROUP", colto = "GROUP" });
            userRightMirrorColMap.Add(new colMap { colfrom = "GROUPADHIERARCHY", colto = "GROUPADHIERARCHY" });
            userRightMirrorColMap.Add(new colMap { colfrom = "ISGROUP", colto = "ISGROUP" });

            userRightMirrorColMap.Add(new colMap { colfrom = "SITEADMIN", colto = "SITEADMIN" });
            userRightMirrorColMap.Add(new colMap { colfrom = "ADMINISTRATOR", colto = "ADMINISTRATOR" });
            userRightMirrorColMap.Add(new colMap { colfrom = "CONTRIBUTOR", colto = "CONTRIBUTOR" });
            userRightMirrorColMap.Add(new colMap { colfrom = "WEBDESIGNER", colto = "WEBDESIGNER" });
            userRightMirrorColMap.Add(new colMap { colfrom = "READER", colto = "READER" });
            userRightMirrorColMap.Add(new colMap { colfrom = "EDITOR", colto = "EDITOR" });
            userRightMirrorColMap.Add(new colMap { colfrom = "GUEST", colto = "GUEST" });
            userRightMirrorColMap.Add(new colMap { colfrom = "NONE", colto = "NONE" });
            userRightMirrorColMap.Add(new colMap { colfrom = "OTHER", colto = "OTHER" });
            userRightMirrorColMap.Add(new colMap { colfrom = "ISEXTERNAL", colto = "ISEXTERNAL" });

            userRightMirrorColMap.Add(new colMap { colfrom = "INSERTED", colto = "INSERTED" });

            IDataReader dr = urmList.ConvertToDataReader<UserRightsMirrorData>();
            int iReturn = oConnection.executeInsertQueryBatchNoTrans("USERRIGHTS_MIRROR", dr, userRightMirrorColMap);
            userRightMirrorColMap = null;
            urmList = null;
            dr.Close();
            dr.Dispose();
            return iReturn;
        }

        /// <summary>
        /// Returns user names with '+' in siteadmin or Administrator that have no xcuser row of the
        /// same name, each name once. The finally block closes the reader even if reading throws.
        /// </summary>
        public List<string> GetNewCPUsers()
        {

            List<string> foundUsers = new List<string>();
            string sqlSiteAdmins = "SELECT Distinct [user] newuser\r\n                FROM userrights LEFT OUTER JOIN xcuser ON (userrights.[user] = xcuser.UserName)\r\n               WHERE xcuser.UserName IS NULL and (userrights.siteadmin ='+' or userrights.Administrator = '+')";

            SqlDataReader dr = oConnection.executeDataReader(sqlSiteAdmins);
            try
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        foundUsers.Add(dr.GetString(0));
                    }
                }
            }
            finally
            {
                dr.Close();
                dr.Dispose();
                dr = null;
            }
            return foundUsers;
        }

        /// <summary>
        /// Maps UserName to UserId for every xcUser row. Dictionary.Add throws on a repeated name,
        /// and the finally block still closes the reader.
        /// </summary>
        public Dictionary<string, int> GetDiscoveredUsers()
        {
            Dictionary<string, int> discoveredUsers = new Dictionary<string, int>();

            string sqlGetUsers = "SELECT UserId, UserName from xcUser";

            SqlDataReader dr = oConnection.executeDataReader(sqlGetUsers);
            try
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        discoveredUsers.Add(dr.GetString(1), dr.GetInt32(0));
                    }
                }
            }
            finally
            {
                dr.Close();
                dr.Dispose();
                dr = null;
            }
            return discoveredUsers;
        }

        /// <summary>
        /// Inlines the name with single quotes doubled, so a'b is sent as 'a''b' and stored as a'b;
        /// null becomes an empty name. InsertDiscoveryTaskLog uses the returned count to decide
        /// whether to look the id up again.
        /// </summary>
        public int CreateDiscoveryUser(string user)
        {
            string sqlCreateUser = string.Format(@"INSERT INTO xcUser (UserName) VALUES ('{0}')", (user ?? "").Replace("'", "''"));

            return oConnection.executeNonQuery(sqlCreateUser);
        }

        /// <summary>
        /// -1 means no match; when several rows share the name, the first one read wins.
        /// </summary>
        public int GetDiscoverdUserId(string user)
        {
            int userId = -1;

            string sqlGetUserName = string.Format("SELECT UserId from xcUser where Username = '{0}'", (user ?? "").Replace("'", "''"));
            SqlDataReader dr = oConnection.executeDataReader(sqlGetUserName);
            try
            {
                if (dr.HasRows)
                {
                    dr.Read();
                    userId = dr.GetInt32(0);
                }
            }
            finally
            {
                dr.Close();
                dr.Dispose();
                dr = null;
            }
            return userId;
        }

        /// <summary>
        /// Sets SITEADMIN to '+' on farm rows that already have ADMINISTRATOR '+' and whose user
        /// appears in users. users is pasted into IN (...) unchanged, so it must already be a
        /// comma-separated list of quoted names.
        /// </summary>
        public int UpdateUserRightsForBA(Guid FarmId, string users)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"Update USERRIGHTS Set SITEADMIN='+'
              Where USERRIGHTS.FARMGUID= @FARMGUID
              And USERRIGHTS.ADMINISTRATOR = '+'
              And USERRIGHTS.[USER] in (@USER_LIST)".Replace("@USER_LIST", users), sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Inserts xcAdminAccess rows for the listed user ids, with flags by sqltype: 1 gives site
        /// admins 1,1,1; 2 gives administrators without site admin 1,0,1; 3 gives users with only
        /// contributor, editor, designer or reader rights 0,0,1. A user matches on exact name or on
        /// an xcUser name ending in '|' plus that name. NOT EXISTS skips keys already present.
        /// </summary>
        public int AddAdminAcessForCPUsers(Guid FarmId, string cpusers, int sqltype)
        {

            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            string sql = "";
            switch (sqltype)
            {
                case 1:
                    // cpusers is pasted into IN (...) as text, so it must be a comma-separated
                    // list of numeric UserIds.
                    sql = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+'
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)".Replace("@USER_LIST", cpusers);
                    break;
                case 2:

                    sql = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,0,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='' and USERRIGHTS.ADMINISTRATOR='+'
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)".Replace("@USER_LIST", cpusers);
                    break;
                case 3:

                    sql = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader) 
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,0,0,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID
             and (USERRIGHTS.SITEADMIN='' and USERRIGHTS.ADMINISTRATOR='')
			 and (USERRIGHTS.CONTRIBUTOR = '+' or USERRIGHTS.EDITOR = '+' or USERRIGHTS.WEBDESIGNER = '+' or USERRIGHTS.READER = '+')
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)".Replace("@USER_LIST", cpusers);
                    break;
            }

            // For a sqltype other than 1, 2 or 3, sql is still the empty string when it reaches
            // the executor.
            int iReturn = oConnection.executeInsertQueryNoTrans(sql, sqlp);
            sqlp = null;

            return iReturn;
        }

        /// <summary>
        /// Gives memberId full access (1,1,1) on every farm site and web where the group named
        /// adGroup is site admin, skipping keys the member already has. Farm id, group name and
        /// member id are all inlined by text replacement.
        /// </summary>
        public int InsertAdminAccessForBAMembers(Guid FarmId, string adGroup, int memberId)
        {
            string sqlInsAdminAccess = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
              SELECT @MEMBERUSERID,FARMGUID,SITEGUID,WEBGUID,1,1,1 from USERRIGHTS
               where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+' and USERRIGHTs.[USER]= N'@ADGROUP' 
                 and not exists (select IsSiteAdmin from xcAdminAccess  
             where xcAdminAccess.FARMGUID=USERRIGHTS.FARMGUID 
               and xcAdminAccess.SITEGUID=USERRIGHTS.SITEGUID 
               and xcAdminAccess.WEBGUID=USERRIGHTS.WEBGUID 
               and xcAdminAccess.UserId=@MEMBERUSERID)";

            sqlInsAdminAccess = sqlInsAdminAccess.Replace("@FARMGUID", string.Format(QuotedString, FarmId.ToString()));

            // Quotes in adGroup are doubled because the value lands inside N'...'.
            sqlInsAdminAccess = sqlInsAdminAccess.Replace("@ADGROUP", adGroup.ToString().Replace("'", "''"));
            sqlInsAdminAccess = sqlInsAdminAccess.Replace("@MEMBERUSERID", memberId.ToString());
            return oConnection.executeNonQuery(sqlInsAdminAccess);
        }

        /// <summary>
        /// For existing xcAdminAccess rows of the listed member names, sets all three flags
        /// wherever adGroup is site admin on the same farm, site and web. members goes into IN
        /// (...) as text and must be a ready list of quoted names. A null adGroup removes its
        /// placeholder, leaving a comparison with N''.
        /// </summary>
        public int UpdateAdminAccessForBAMembers(Guid FarmId, string adGroup, string members)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"UPDATE xcAdminAccess Set IsAdmin=1,IsSiteAdmin=1,IsReader=1 where exists (
          SELECT FARMGUID,SITEGUID,WEBGUID,1,1,1
          from USERRIGHTS
          where xcAdminAccess.UserId in (Select xcUser.UserId from xcUser Where xcUser.UserName in (@USER_LIST))
          and USERRIGHTS.FARMGUID= @FARMGUID
          and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
          and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID
          and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID
          and USERRIGHTS.SITEADMIN='+'
          and USERRIGHTs.[USER]= N'@ADGROUP')".Replace("@ADGROUP", adGroup == null ? null : adGroup.Replace("'", "''")).Replace("@USER_LIST", members), sqlp);
            sqlp = null;
            return iReturn;
        }


        /// <summary>
        /// Sets IsSiteAdmin and IsReader on existing access rows whose user, matched by exact or
        /// '|'-suffixed name, is site admin on the same farm, site and web; it never adds rows.
        /// </summary>
        public int UpdateSiteAdminAccessForFarm(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"UPDATE xcAdminAccess Set IsSiteAdmin=1,IsReader=1 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1
             from USERRIGHTS
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) and xcUser.UserId = xcAdminAccess.UserId
             where USERRIGHTS.FARMGUID= @FARMGUID
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.SITEADMIN='+')", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Counterpart of UpdateSiteAdminAccessForFarm driven by ADMINISTRATOR; it sets IsAdmin and
        /// IsReader instead.
        /// </summary>
        public int UpdateAdminAccessForFarm(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"UPDATE xcAdminAccess Set IsAdmin=1,IsReader=1 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1
             from USERRIGHTS
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) and xcUser.UserId = xcAdminAccess.UserId
             where USERRIGHTS.FARMGUID= @FARMGUID
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.ADMINISTRATOR='+')", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Clears IsSiteAdmin on the farm's access rows where a USERRIGHTS row for the same farm,
        /// site and web has SITEADMIN other than '+'. A NULL SITEADMIN does not satisfy &lt;&gt;
        /// '+', so such rows never trigger the clear.
        /// </summary>
        public int UpdateAdminNoSiteAdminAccessForFarm(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"UPDATE xcAdminAccess Set IsSiteAdmin=0 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.SITEADMIN <> '+')", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Same pattern as the previous method, applied to ADMINISTRATOR and IsAdmin.
        /// </summary>
        public int UpdateAdminNoAccessForFarm(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"UPDATE xcAdminAccess Set IsAdmin=0 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.ADMINISTRATOR <> '+')", sqlp);
            sqlp = null;
            return iReturn;
        }

        /// <summary>
        /// Farm-wide form of sqltype 1 in AddAdminAcessForCPUsers with no user-list filter: every
        /// matched site admin gets a 1,1,1 row unless that key is already present.
        /// </summary>
        public int AddToAdminAccessForFarm(Guid FarmId)
        {
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@FARMGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = FarmId;

            int iReturn = oConnection.executeInsertQueryNoTrans(@"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+'
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)", sqlp);
            sqlp = null;
            return iReturn;
        }

        public int UpdateAdminAccessForWeb(Dictionary<string, object> hshParm)
        {
            // Adds one xcAdminAccess_Mirror row for a task with values inlined by
            // GetParamFilledSQL. The map must hold every placeholder key, and only string, Guid,
            // DateTime and int values are substituted.
            string url = GetParamFilledSQL(@"INSERT INTO xcAdminAccess_Mirror ([FARMGUID], [SITEGUID], [WEBGUID], [UserId], [IsAdmin], [IsSiteAdmin], [IsReader], [TASKID])
		           VALUES (@FARMGUID, @SITEGUID, @WEBGUID, @USERID, @IsAdmin, @IsSiteAdmin, @IsReader, @TASKID)", hshParm);

            int iReturn = oConnection.executeNonQuery(url);

            return iReturn;

        }

        #endregion


        #region Utility functions

        public string GetParamFilledSQL(string sSQL, Dictionary<string, object> hshParm)
        {
            string ret = sSQL;
            if (hshParm != null)
            {
                // put the parameters in if they were passed
                foreach (string key in hshParm.Keys)
                {
                    object objValue = hshParm[key];

                    if (objValue is System.String)
                    {
                        ret = ret.Replace(key, string.Format(QuotedString, ((string)objValue).Replace("'", "''")));
                    }
                    else if (objValue is System.Guid)
                    {
                        ret = ret.Replace(key, string.Format(QuotedString, objValue));
                    }
                    else if (objValue is System.DateTime)
                    {
                        // A DateTime goes through string.Format, so it is written in the current
                        // culture's default date and time format.
                        ret = ret.Replace(key, string.Format(QuotedString, objValue));
                    }
                    else if (objValue is System.Int32)
                    {
                        ret = ret.Replace(key, objValue.ToString());
                    }
                }
            }
            return ret;
        }

        public List<SqlParameter> ConvertToSqlParameters(Dictionary<string, object> hshParm)
        {
            // Leaves the map-to-parameter conversion to the connection.
            return oConnection.SetSQLParameters(hshParm);
        }


        //WITH (NOLIOCK) below to get rid of errors while reading db are remover there is an error in sql server in being unable to read 
        //tempdb during long running jobs

        public List<UserRightsMirrorData> GetWebPermissionsFromContentDB(string connectionStringContentDb, Guid SiteGuid, Guid WebGuid, Guid FarmGuid, Guid TaskGuid)
        {
            // Reads web permissions from a content database over its own dbConnection, disposed
            // before return. The UNION combines role assignments made to users directly with
            // assignments made to groups, expanded to their members. Roles.Type 1 is excluded, and
            // Fullurl = ScopeUrl keeps scopes whose URL equals the web's. Each result row becomes
            // one UserRightsMirrorData for the given farm and task.
            dbConnection permDb = new dbConnection(connectionStringContentDb);
            List<SqlParameter> sqlp = new List<SqlParameter>();
            sqlp.Add(new SqlParameter("@SITEGUID", SqlDbType.UniqueIdentifier));
            sqlp.Add(new SqlParameter("@WEBGUID", SqlDbType.UniqueIdentifier));
            sqlp[0].Value = SiteGuid;
            sqlp[1].Value = WebGuid;

            DataTable dataTable = permDb.executeSelectQuery(@"Select SiteGuid, WebGuid, Account, SharePointGroup, Username, IsGroup, ADGroupHiearchy, GroupId, RoleType, RoleTitle, IsSiteAdmin From 
(SELECT DISTINCT Webs.SiteId as SiteGuid, Webs.Id as WebGuid, UserInfo.tp_Login As Account,
Null AS SharePointGroup,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN UserInfo.tp_Login ELSE UserInfo.tp_Title END AS Username,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN 1 ELSE 0 END AS IsGroup,
Null AS ADGroupHiearchy,
Null as GroupId,
Roles.Type as RoleType,
Roles.Title AS RoleTitle,
UserInfo.tp_SiteAdmin as IsSiteAdmin  
FROM
dbo.RoleAssignment 
INNER JOIN dbo.UserInfo ON RoleAssignment.SiteId = UserInfo.tp_SiteID AND UserInfo.tp_ID = RoleAssignment.PrincipalId
INNER JOIN dbo.Perms ON Perms.SiteId = RoleAssignment.SiteId AND Perms.ScopeId = RoleAssignment.ScopeId 
INNER JOIN dbo.Roles ON RoleAssignment.SiteId = Roles.SiteId AND RoleAssignment.RoleId = Roles.RoleId
INNER JOIN dbo.Webs ON Roles.SiteId = Webs.SiteId AND Roles.WebId = Webs.Id
WHERE Roles.Type<>1 AND tp_Deleted=0 and Fullurl = ScopeUrl 
and Roles.SiteId = @SITEGUID 
and Roles.WebId = @WEBGUID 
UNION 
SELECT DISTINCT Webs.SiteId as SiteGuid, Webs.Id as WebGuid, UserInfo.tp_Login As Account,
Groups.Title AS SharePointGroup,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN UserInfo.tp_Login ELSE UserInfo.tp_Title END AS Username,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN 1 ELSE 0 END AS IsGroup,
Groups.Title AS ADGroupHiearchy,
Groups.ID as GroupId,
Roles.Type as RoleType,
Roles.Title AS RoleTitle,
0 as IsSiteAdmin 
FROM
dbo.RoleAssignment
INNER JOIN dbo.Roles ON RoleAssignment.SiteId = Roles.SiteId AND RoleAssignment.RoleId = Roles.RoleId
INNER JOIN dbo.Perms ON Perms.SiteId = RoleAssignment.SiteId AND Perms.ScopeId = RoleAssignment.ScopeId 
INNER JOIN dbo.Webs ON Roles.SiteId = Webs.SiteId AND Roles.WebId = Webs.Id
INNER JOIN dbo.Groups ON RoleAssignment.SiteId = Groups.SiteId AND RoleAssignment.PrincipalId = Groups.ID
INNER JOIN dbo.GroupMembership ON GroupMembership.SiteId = Groups.SiteId AND GroupMembership.GroupId = Groups.ID
INNER JOIN dbo.UserInfo ON GroupMembership.SiteId = UserInfo.tp_SiteID AND GroupMembership.MemberId = UserInfo.tp_ID
WHERE Roles.Type<>1 AND tp_Deleted=0 and Fullurl = ScopeUrl 
and Roles.SiteId = @SITEGUID 
and Roles.WebId = @WEBGUID ) as S
Order by SiteGuid, WebGuid, Account, SharePointGroup", sqlp);

            List<UserRightsMirrorData> urm = new List<UserRightsMirrorData>();
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                // TranslatePerm puts '+' into one column by RoleType: 5 ADMINISTRATOR, 4
                // WEBDESIGNER, 3 CONTRIBUTOR, 2 READER, 1 GUEST, 0 NONE, 6 EDITOR; other values
                // set none. Example: RoleType 3 gives CONTRIBUTOR '+' and '' elsewhere. With Type
                // 1 filtered out, GUEST is always ''. SITEADMIN is '+' only when IsSiteAdmin reads
                // "1", and group rows carry 0.
                urm = dataTable.Rows.Cast<DataRow>().Select(dr => new UserRightsMirrorData
                {
                    TASKID = TaskGuid,
                    FARMGUID = FarmGuid,
                    SITEGUID = (Guid)dr["SiteGuid"],
                    WEBGUID = (Guid)dr["WebGuid"],
                    USER = dr["Account"].ToString(),
                    USERNAME = dr["Username"].ToString(),
                    GROUP = dr["SharePointGroup"].ToString(),
                    GROUPADHIERARCHY = dr["ADGroupHiearchy"].ToString(),
                    GROUPID = dr["GroupId"].ToString(),
                    ISGROUP = (int)dr["IsGroup"],
                    ADMINISTRATOR = TranslatePerm((int)dr["RoleType"], 5),
                    WEBDESIGNER = TranslatePerm((int)dr["RoleType"], 4),
                    CONTRIBUTOR = TranslatePerm((int)dr["RoleType"], 3),
                    READER = TranslatePerm((int)dr["RoleType"], 2),
                    GUEST = TranslatePerm((int)dr["RoleType"], 1),
                    NONE = TranslatePerm((int)dr["RoleType"], 0),
                    OTHER = dr["RoleTitle"].ToString(),
                    EDITOR = TranslatePerm((int)dr["RoleType"], 6),
                    SITEADMIN = (dr["IsSiteAdmin"].ToString() == "1") ? "+" : ""
                }).ToList();
            }

            permDb.Dispose();
            sqlp = null;
            return urm;

        }

        /// <summary>
        /// Returns '+' on an exact match and '' otherwise, the marker pair the USERRIGHTS queries
        /// test for.
        /// </summary>
        private string TranslatePerm(int RoleType, int RoleCheckValue)
        {
            string sReturn = "";
            if (RoleType == RoleCheckValue)
            {
                sReturn = "+";
            }
            return sReturn;
        }

        #endregion

    }
}
