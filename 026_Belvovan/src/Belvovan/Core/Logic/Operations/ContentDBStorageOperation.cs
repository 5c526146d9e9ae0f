/*
 * Builds a storage report of SharePoint content databases from the cached traversal data.
 * GetSQL4Cached supplies the base query. ProcessCachedReportData then walks the selected nodes on
 * the home farm and gathers every content database they reach into dictCDB: the whole farm, one
 * web application, or the database of one site collection. It then copies those values into each
 * result row whose database and web application match. AddCDBtoDict reads site counts and status
 * from the object model, and under elevated privileges queries the database itself for data, log
 * and audit table sizes. It also adds a row of its own for a database with no sites. dictCDB lives
 * on the instance and is never cleared, so a database gathered once is not queried again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.Lib;
using Belvovan.Datalayer;
using galsaRio.Reports;


namespace Belvovan.Core.Logic.Operations
{
    public class ContentDBStorageOperation : OperationBase    {
        /// <summary>
        /// Cache of database details keyed by the lowercased database name followed by the
        /// lowercased web application display name; for example "WSS_Content" in "Portal" gives
        /// "wss_contentportal". It is created the first time ProcessCachedReportData runs and is
        /// kept for later calls.
        /// </summary>
        private Dictionary<string, cdbInfo> dictCDB;
        /// <summary>
        /// Every value is a string because each one is copied straight into the string columns that
        /// CreateCDBColumns adds. The size fields start as the localized "NA" text and keep it
        /// whenever the database query gives nothing.
        /// </summary>
        public class cdbInfo
        {
            public string connectString;
            public string Name;
            public string dbSize;
            public string dbSpaceUsed;
            public string logSize;
            public string logSpaceUsed;
            public string numSites;
            public string Warning;
            public string maxSites;
            public string status;
            public string serverName;
            public string id;
            public string auditLogSize;
            public string auditLogRowNum;
        }

        /// <summary>
        /// site collections are not always processed live
        /// </summary>
        public ContentDBStorageOperation()  
        {
            this.AlwaysProcessSiteCollectionLive = false;
        }

        /// <summary>
        /// SQL statement using tables built by the Traverse task
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="hshParm"></param>
        public override void GetSQL4Cached(System.Text.StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            // The statement is fetched by name from the "SQL_Reports" store. guid, type and
            // hshParm are not used, so every selection gets the same SQL.
            string strSQL = trv.DBManager.getSQL("SQL_Reports", "GET_SITES_STORAGE_4CDB", null);
            sb.Append(strSQL);
        }

        /// <summary>
        /// process extral logic after getting data from working database
        /// get other data like size
        /// </summary>
        /// <param name="dt"></param>
        public override void ProcessCachedReportData(ref DataTable dt)
        {
            string msg = string.Empty;
            SPFarm farm = SPAccessC.GetFarm();
            // With no farm the table comes back as it was, without even the extra storage columns.
            if (farm == null)
            {
                return;
            }

            // Columns are added before the selection is walked because AddCDBtoDict may add whole
            // rows during that walk. Any exception below is logged with id 500 and swallowed, so
            // the caller gets the table in whatever state it reached.
            try
            {
                // before we process the report's results - create a dictionary of the
                // content databases on the farm

                CreateCDBColumns(ref dt);

                // The dictionary is created only once per instance, so databases gathered by an
                // earlier call are skipped here and their zero-site rows are not added again.
                if (dictCDB == null)
                {
                    dictCDB = new Dictionary<string, cdbInfo>();
                }
                string key = string.Empty;              // CDB.Name + WABP.Name
                string WAPdisp = string.Empty;          // Web application display name
                cdbInfo cdb;

                // Each selected node adds databases according to its type. Nodes of other farms
                // are skipped, and their rows get no storage values in the fill loop below.
                foreach (PTTreeNode paTN in trv.selection)
                {
                    if (SPAccessC.IsHomeFarm(paTN.FARMGUID))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "CDB storage processCachedReport : Selection - - Node type=" + paTN.type.ToString(), Traverse.TraverseTimingSwitch);
                        // For a FARM node, every database of every web application in the content
                        // service is gathered.
                        if (paTN.type == "FARM")    // traverse the entire farm
                        {
                            foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
                            {
                                WAPdisp = wap.DisplayName.ToLower();
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "CDB storage: Farm processing WAP: " + WAPdisp, Traverse.TraverseTimingSwitch);
                                foreach (SPContentDatabase contentDB in wap.ContentDatabases)
                                {
                                    //not all DB belongs to each site is not in dictionary
                                    key = contentDB.Name.ToLower() + WAPdisp;
                                    // The Contains check keeps dictCDB.Add from throwing on a
                                    // duplicate key. Because the key includes the web application
                                    // name, a database reached under two web applications gets two
                                    // entries.
                                    if (!dictCDB.Keys.Contains(key))
                                    {
                                        AddCDBtoDict(contentDB, wap.DisplayName.ToString(), ref dt);
                                    }
                                }
                            }
                        }   

                        if (paTN.type == "WAP")         // traverse only WAP
                        {
                            // The explicit cast throws if the guid resolves to something other
                            // than a web application, and a null result fails on DisplayName.
                            // Either way the outer catch ends the whole run.
                            SPWebApplication wap = (SPWebApplication)farm.GetObject(paTN.guid);
                            WAPdisp = wap.DisplayName.ToLower();
                            foreach (SPContentDatabase contentDB in wap.ContentDatabases)
                            {
                                //not all DB belongs to each site is not in dictionary
                                key = contentDB.Name.ToLower() + WAPdisp;
                                if (!dictCDB.Keys.Contains(key))
                                {
                                    AddCDBtoDict(contentDB, wap.DisplayName.ToString(), ref dt);
                                }
                            }
                        }

                        // For a SITE node, only that site collection's database is added. The web
                        // application name comes from the node's WAPNAME, not from the object
                        // model, and the SPSite is disposed when the using block ends.
                        if (paTN.type == "SITE")    // traverse each selected site
                        {
                            // for each site - read it's corresponding content DB and then add that to the dictionary
                            using (SPSite spsitecoll = new SPSite(paTN.guid))
                            {
                                SPContentDatabase contentDB = spsitecoll.ContentDatabase;
                                string wapName = paTN.WAPNAME;
                                key = contentDB.Name.ToLower() + wapName.ToLower();
                                //not all DB belongs to each site is not in dictionary
                                if (!dictCDB.Keys.Contains(key))                            
                                {
                                    AddCDBtoDict(contentDB, wapName.ToString(), ref dt);
                                }
                            }
                        }
                    }
                }

                // by this point - we've used the report traversal to 
                // create the dictionary of CDBs - 
                // now we go back to all of the hits that we had and 
                // fill in that information from the dictionary

                foreach (DataRow row in dt.Rows)
                {

                    // Rows are matched with a key of the same shape. For example, CONTENTDB
                    // "WSS_Content" and WAP "Portal" give "wss_contentportal".
                    key = row["CONTENTDB"].ToString().ToLower() + row["WAP"].ToString().ToLower();
                    if (dictCDB.Keys.Contains(key))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Appending row for dictCDB key " + key, Traverse.TraverseTimingSwitch);
                        cdb = dictCDB[key];
                        row["LOGSIZE"] = cdb.logSize;
                        row["LOGUSED"] = cdb.logSpaceUsed;
                        row["CDBSIZE"] = cdb.dbSize;
                        row["CDBUSED"] = cdb.dbSpaceUsed;
                        row["NUMSITES"] = cdb.numSites;
                        row["CDBWARNING"] = cdb.Warning;
                        row["CDBMAXSITES"] = cdb.maxSites;
                        row["CDBSTATUS"] = cdb.status;
                        row["SERVER"] = cdb.serverName;
                        // CONTENTDB is overwritten with the name stored in the dictionary, which
                        // replaces the row's original casing.
                        row["CONTENTDB"] = cdb.Name;
                        row["CDB_ID"] = cdb.id;
                        row["AUDITLOG_SIZE"] = cdb.auditLogSize;
                        row["AUDITLOG_ROWNUM"] = cdb.auditLogRowNum;
                    }
                    else
                    {
                        // A row with no match keeps empty storage columns.
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "No dictCDB for key " + key, Traverse.TraverseTimingSwitch);
                    }
                }

                // The farm name is added only when nothing above threw, because this call sits
                // inside the try.
                ReportsCommon.PrependFarmName(ref dt, trv);

            }
            catch (Exception e)
            {
                msg = "ProcessCachedReportData: ContentDBStorage - Exception:  " + e.ToString();
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, Traverse.TraverseTimingSwitch, 500);
            }
        }

        /// <summary>
        /// creates CDB columns & adds to datatable
        /// </summary>
        /// <param name="dt">datatable</param>
        public void CreateCDBColumns(ref DataTable dt)
        {
            // Each column is added only if it is missing, so a second call on the same table adds
            // nothing.
            if (!dt.Columns.Contains("LOGSIZE"))
                dt.Columns.Add(new System.Data.DataColumn("LOGSIZE", typeof(System.String)));
            if (!dt.Columns.Contains("LOGUSED"))
                dt.Columns.Add(new System.Data.DataColumn("LOGUSED", typeof(System.String)));
            if (!dt.Columns.Contains("CDBSIZE"))
                dt.Columns.Add(new System.Data.DataColumn("CDBSIZE", typeof(System.String)));
            if (!dt.Columns.Contains("CDBUSED"))
                dt.Columns.Add(new System.Data.DataColumn("CDBUSED", typeof(System.String)));
            if (!dt.Columns.Contains("NUMSITES"))
                dt.Columns.Add(new System.Data.DataColumn("NUMSITES", typeof(System.String)));
            if (!dt.Columns.Contains("CDBWARNING"))
                dt.Columns.Add(new System.Data.DataColumn("CDBWARNING", typeof(System.String)));
            if (!dt.Columns.Contains("CDBMAXSITES"))
                dt.Columns.Add(new System.Data.DataColumn("CDBMAXSITES", typeof(System.String)));
            if (!dt.Columns.Contains("CDBSTATUS"))
                dt.Columns.Add(new System.Data.DataColumn("CDBSTATUS", typeof(System.String)));
            if (!dt.Columns.Contains("CDB_ID"))
                dt.Columns.Add(new System.Data.DataColumn("CDB_ID", typeof(System.String)));
            if (!dt.Columns.Contains("AUDITLOG_SIZE"))
                dt.Columns.Add(new System.Data.DataColumn("AUDITLOG_SIZE", typeof(System.String)));
            if (!dt.Columns.Contains("AUDITLOG_ROWNUM"))
                dt.Columns.Add(new System.Data.DataColumn("AUDITLOG_ROWNUM", typeof(System.String)));
        }

        /// <summary>
        /// adds a CDB to the CDB dictionary info object
        /// </summary>
        /// <param name="cdb">Content DB object from the farm</param>
        /// <param name="WAPName">Web application display name</param>
        public bool  AddCDBtoDict(SPContentDatabase cdb, string WAPName, ref DataTable dt)
        {
            string cdbName = "";
            string connectStr = "";
            string errMsg = "";
            CPSqlDataReader dr = null;
            bool result = true;
        
            // A fresh record is built on every call. It reaches dictCDB only if the code reaches
            // the Add below without an exception.
            cdbInfo info = new cdbInfo();

            connectStr = cdb.DatabaseConnectionString.ToString();
            cdbName = cdb.DisplayName.ToString();

            // The key is built from the display name in the same name-plus-WAP shape that the
            // callers check and that the fill loop looks up.
            string key = cdbName.ToLower() + WAPName.ToLower();
            if (connectStr == null)
            {
                errMsg = "AddCDBtoDict connectStr is null - return ";
                LoggingUtil.WriteTrace(TraceLevel.Verbose, errMsg, Traverse.TraverseTimingSwitch);
                return false;
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "AddCDBtoDict for key: " + key, Traverse.TraverseTimingSwitch);


            // Failures in this block are logged with id 501, and the method still returns true. If
            // the failure comes before dictCDB.Add, no entry is stored, and a later call for the
            // same key tries again.
            try
            {
                // always add that key with the datalayer...
                info.connectString = connectStr;
                info.Name = cdbName;
                info.numSites = cdb.CurrentSiteCount.ToString();
                info.Warning = cdb.WarningSiteCount.ToString();
                info.maxSites = cdb.MaximumSiteCount.ToString();
                info.status = cdb.Status.ToString();
                info.serverName = cdb.Server.ToString();

                // build in the dictionary only ... but obtain values and then add to the row this time only ...
                string sNA = Traverse.ResourceManager.GetString("NA", trv.resourceCulture) + " ";

                info.dbSize = sNA;
                info.dbSpaceUsed = sNA;
                info.logSize = sNA;
                info.logSpaceUsed = sNA;
                info.id = cdb.Id.ToString();
                info.auditLogSize = sNA;

                // The queries run under elevated privileges on a connection named after the
                // database and opened with its own connection string.
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    trv.DBManager.OpenConnection(cdbName, connectStr);
                    dr = trv.DBManager.GetDatareader(cdbName, "SQL_Reports", "GET_CDB_TOTAL_SPACE", null);

                    // Each row of GET_CDB_TOTAL_SPACE is told apart by its type in column 3.
                    // Column 0 holds the total size and column 1 the used space. Rows of any other
                    // type are ignored.
                    while (dr.Read())
                    {
                        if (dr[3].ToString() == "Data") //first row - data
                        {
                            info.dbSize = dr[0].ToString();
                            info.dbSpaceUsed = dr[1].ToString();

                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "info.dbSize =" + info.dbSize + "; info.dbSpaceUsed=" + info.dbSpaceUsed, Traverse.TraverseTimingSwitch);
                        }
                        else if (dr[3].ToString() == "Log")  //second row - log
                        {
                            info.logSize = dr[0].ToString();
                            info.logSpaceUsed = dr[1].ToString();

                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "info.logSize =" + info.logSize + "; info.logSpaceUsed=" + info.logSpaceUsed, Traverse.TraverseTimingSwitch);
                        }
                    }
                    // The reader is closed before GetTableSize runs its query on the same named
                    // connection. It is set to null so the finally block does not close it a
                    // second time.
                    if (dr != null)
                    {
                        if (!dr.IsClosed)
                        {
                            dr.Close();
                            dr.Dispose();
                        }
                        dr = null;
                    }

                    info.auditLogSize = sNA;
                    info.auditLogRowNum = sNA;
                    // The AUDITDATA table is sized in MB with precision 2. If that query fails or
                    // finds no row, both audit values stay "NA".
                    GetTableSize(trv.DBManager, cdbName, "AUDITDATA", 2, false, sNA, sNA,  ref info.auditLogSize, ref info.auditLogRowNum);
                });

                // Add throws on a duplicate key. Callers check Contains first, and any throw here
                // is caught by this method's catch.
                dictCDB.Add(key, info);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,"key added to dictCDB: " + key, Traverse.TraverseTimingSwitch);

                // A database with zero sites has no site rows for the fill loop to complete, so it
                // is written as a row of its own here. For example, a CurrentSiteCount of 0 passes
                // this test and 5 does not.
                if ((!String.IsNullOrEmpty(info.numSites)) && Convert.ToInt32(info.numSites) <= 0)
                {
                    WriteInfoToRow(info, WAPName, ref dt);
                }
            }
            catch (Exception e)
            {
                errMsg = "AddCDBtoDict exception: cdb - " + cdbName + "; error: " + e.ToString();
                LoggingUtil.WriteTrace(TraceLevel.Error, errMsg, Traverse.TraverseTimingSwitch, 501);
            }
            finally
            {
                // This closes the reader if the elevated block left early through an exception.
                // The connection is then closed by its connection string, and a failure there is
                // only logged as a warning.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                }
                dr = null;
                if (trv.DBManager!= null)
                {
                    try
                    {
                        trv.DBManager.CloseConnectionIfExists(connectStr);
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, string.Format("Content database: {0} error:{1}", cdb.DisplayName, ex.Message), Traverse.TraverseTimingSwitch);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// adds a row with info from cdbInfo (dictionary)
        /// </summary>
        /// <param name="info"></param>
        public void WriteInfoToRow(cdbInfo info, string WAPName, ref DataTable dt)
        {
            // The report limit caps rows. With a limit of 1000 and 1000 rows already present, this
            // database row is dropped.
            if (dt.Rows.Count >= trv.ReportLimit)
                return;

            DataRow dr = dt.NewRow();
            string msg = "WriteInfoToRow: CDBname =" + info.Name + "; server=" + info.serverName + "; dbSize=" + info.dbSize;
            LoggingUtil.WriteTrace(TraceLevel.Verbose, msg, Traverse.TraverseTimingSwitch);

            dr["WAP"] = WAPName;
            dr["CDBSIZE"] = info.dbSize;
            dr["CDBUSED"] = info.dbSpaceUsed;
            dr["LOGSIZE"] = info.logSize;
            dr["LOGUSED"] = info.logSpaceUsed;
            dr["NUMSITES"] = info.numSites;
            dr["CDBWARNING"] = info.Warning;
            dr["CDBMAXSITES"] = info.maxSites;
            dr["CDBSTATUS"] = info.status;
            dr["CONTENTDB"] = info.Name;
            // SITEGUID "NA" marks the row as standing for the database itself rather than a site
            // collection.
            dr["SITEGUID"] = "NA";
            dr["SERVER"] = info.serverName;
            dr["CDB_ID"] = info.id; ;
            dr["AUDITLOG_SIZE"] = info.auditLogSize;
            dr["AUDITLOG_ROWNUM"] = info.auditLogRowNum;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Get the used size and the row count of a database table.
        /// </summary>
        /// <param name="dbman"></param>
        /// <param name="connName"></param>
        /// <param name="tabSize"></param>
        private void GetTableSize(WebDataManager dbman, string connName, string tableName,  int precision, bool sizeInGB, string defaultValSize, string defaultValRowNum, ref string tabSize, ref string tabRowNum)
        {

            CPSqlDataReader dr = null;
            // The outputs are set to the defaults before the query, so a failure, or a result with
            // no row, leaves the defaults in place.
            tabSize = defaultValSize;
            tabRowNum = defaultValRowNum;

            // sizeInGB picks the result column: true reads USED_GB, false reads USED_MB. The table
            // name is upper-cased for the @TBLNAME parameter.
            string fieldSize = sizeInGB ? "USED_GB" : "USED_MB";
            Dictionary<string, object> hshParms = new Dictionary<string, object>();
            hshParms.Add("@TBLNAME", tableName.ToUpper());
            hshParms.Add("@PRECISION", precision.ToString());

            try
            {
                dr = dbman.GetDatareader(connName, "SQL_Reports", "GET_DB_TABLE_SIZE", hshParms);
                
                if (dr.Read())
                {
                    tabSize = dr[fieldSize].ToString();
                    tabRowNum = dr["TABLE_ROWS"].ToString();
                }
            }
            catch (Exception)
            {
                // Do nothing....
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                }
                dr = null;
            }
        }

    }
}
