/*
 * Runs a farm discovery pass and keeps its database tables current. FullDiscovery takes the single
 * discovery lock, repairs day and site tables, and decides through InitializeDiscovery whether a
 * time-limited run resumes at a saved web application, site collection and web. It then traverses
 * the farm, whose callbacks fill in-memory rows that are flushed to mirror tables and moved into
 * the live tables inside one transaction by FinalizeDiscovery. Per site collection, ProcessDelta
 * compares modified dates with the last discovery time and copies old rows forward when nothing
 * changed. Shared cache entries let parallel child tasks skip site collections and webs already
 * done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;

using galsaRio.Logic;

using mivaTec;
using quaveRex.Logic.CommonProcessing;

using xcStandardLib;


namespace Belvovan.Core.Logic.Operations
{
	/// <summary>
	/// Instance members answer traversal callbacks for one run and are reached through
	/// trv.Operation. Static members drive the job as a whole: starting, finalizing, analytics,
	/// sizes and telemetry.
	/// </summary>
	public class DiscoveryOperation : PermissionsOperationBase
	{
		/// <summary>
		/// Resume granularity, read from DISCOVERYRESUMELEVEL and 1 when that setting is missing or
		/// not a number. With 1, IsObjectIncluded resumes at the saved site collection. Above 1,
		/// the saved site collection's earlier counts are reloaded, and
		/// ProcessWebApplicationOperation loads the finished and unfinished site collection lists
		/// for parallel runs.
		/// </summary>
		public int CUTLEVEL = 1;
		/// <summary>
		/// Stays false while a resumed full run is still skipping objects that come before its
		/// saved resume point, and IsObjectIncluded sets it true once that point is reached.
		/// InitializeDiscovery sets it true for a fresh start and for parallel children, and then
		/// nothing is filtered.
		/// </summary>
		public bool processingStarted = false;
		/// <summary>
		/// Static, so parallel child operations compare their selection with the same value. It
		/// holds the web application to resume at, read from GET_LAST_PROCESSED. In parallel runs
		/// it is overwritten with the value from GET_LAST_PROCESSED_WAP.
		/// </summary>
		public static Guid WAPGUID;
		/// <summary>
		/// SITEGUID and WEBGUID hold the site collection and web where the previous unfinished run
		/// stopped, as read in InitializeDiscovery. IsObjectIncluded matches traversed objects
		/// against them.
		/// </summary>
		public Guid SITEGUID = Guid.Empty;
		public Guid WEBGUID = Guid.Empty;
        /// <summary>
        /// Web application read from GET_LAST_PROCESSED_WAP. SkipAddUsers2Wap treats it like
        /// WAPGUID, so users are not added again for either one.
        /// </summary>
        public Guid WAPGUID_RIGHTS = Guid.Empty;
		

        //Discovery Task Default configuration
        public const string SPEED_ANALYTICS = "A";
        /// <summary>
        /// Each letter is looked up as a substring of the SPEEDDISCOVERY setting by
        /// RunSpeedEnhancement. Because the test is IndexOf, the setting "PD" also contains "D", so
        /// enabling RUN_DELTA_PARTIAL enables RUN_DELTA as well.
        /// </summary>
        public const string SPEED_SIZE_CALC = "S";
        public const string ASYNC_UPDATES = "Y";
        public const string RUN_DELTA = "D";
		public const string IGNORE_CP_RIGHTS_CHANGES = "R";
        public const string RUN_DELTA_PARTIAL = "PD";

        //Partial Discovery
        public string sSelection = "";
		public string sSelectionXcSite = "";        

	    /// <summary>
	    /// Set from CALCCPRIGHTS equal to "true". When it is false, UpdateAdminSecurity4Site asks
	    /// each web directly about permissions. When it is true, it uses the rights cached per user
	    /// and group in CPAdmins and Groups4CPAdmins.
	    /// </summary>
	    internal bool calculateCPRights;

        /// <summary>
        /// Web application ids from ArchiveAuditLogIncludedWebApplications. DeleteAuditLog leaves
        /// audit entries alone for these.
        /// </summary>
        public List<Guid> AuditArchivedWAPs = new List<Guid>();

		//Internal cache of users and their group memberships.
		internal Dictionary<string, List<string>> Groups4CPAdmins = new Dictionary<string, List<string>>(); 

		//Internal cache of users and their CP rights
		internal Dictionary<string, CPAdminRights> CPAdmins = new Dictionary<string, CPAdminRights>();
		/// <summary>
		/// Rights entry for the user being handled between InitializeCPAdmin and CalculateCPRights.
		/// It is null when the user is not tracked, and then CalculateCPRights does nothing.
		/// </summary>
		private CPAdminRights CPAdmin;
		/// <summary>
		/// Role definition names whose permissions include ViewPages (reader) or the CP user
		/// permission (admin), collected by ProcessRoles4CPAdmins and checked by CalculateCPRights.
		/// </summary>
		List<string> rights4reader = new List<string>();
		List<string> rights4admin = new List<string>();
		
        /// <summary>
        /// Part of ProcessedWebKey, so each site collection's processed-web list has its own cache
        /// entry.
        /// </summary>
        internal Guid CurrentSiteGuid = Guid.Empty;
        
		/// <summary>
		/// Logins found to be site collection admins at the most recent root web. Non-root webs
		/// reuse the list, so a root web must be processed before its subwebs for the reuse to
		/// hold.
		/// </summary>
		List<string> rights4SCadmin;

		/// <summary>
		/// Kept in the shared cache under a fixed key so that the top-level operation and parallel
		/// children see one list. On a cache miss the getter returns a new empty list without
		/// storing it. Setting null goes through SetGuidList.
		/// </summary>
		internal List<Guid> UnfinishedSCs
		{
			get
			{
				List<Guid> result = (System.Collections.Generic.List<Guid>)xcCache.getStoredCacheObject("UnfinishedSCs");
				if (result == null)
				{
					result = new List<Guid>();
				}
				return result;
			}
			set
			{
				SetGuidList(value, "UnfinishedSCs");
			}
		}

		/// <summary>
		/// Same storage pattern as UnfinishedSCs. ProcessWebApplicationOperation fills it, and
		/// WasObjectProcessed uses it to skip whole site collections.
		/// </summary>
		internal List<Guid> FinishedSCs
		{
			get
			{
				List<Guid> result = (System.Collections.Generic.List<Guid>)xcCache.getStoredCacheObject("FinishedSCs");
				if (result == null)
				{
					result = new List<Guid>();
				}
				return result;
			}
			set
			{
				SetGuidList(value, "FinishedSCs");
			}
		}
		/// <summary>
		/// For a site guid g the key is "ProcessedWebs" followed by g, so changing CurrentSiteGuid
		/// switches which list ProcessedWebs reads and writes.
		/// </summary>
		private string ProcessedWebKey
		{
			get
			{
				return "ProcessedWebs" + CurrentSiteGuid;
			}
		}

		/// <summary>
		/// Unlike the two site collection lists, a cache miss here queries GET_PROCESSED_WEBS for
		/// the current task and site collection and stores the result, so later reads come from the
		/// cache.
		/// </summary>
		internal List<Guid> ProcessedWebs
		{
			get
			{
				List<Guid> result = (System.Collections.Generic.List<Guid>)xcCache.getStoredCacheObject(ProcessedWebKey);
				if (result == null)
				{
					result = GetProcessedWebs(trv, CurrentSiteGuid);
					xcCache.StoreCacheObject(result, ProcessedWebKey);
				}
				return result;
			}
			set
			{
				SetGuidList(value, ProcessedWebKey);
			}
		}
        /// <summary>
        /// Kept through trv's cache variables rather than the field alone, so the value
        /// ProcessDelta sets for a site collection is what later web callbacks read. It defaults to
        /// true, meaning full storage data is gathered.
        /// </summary>
        bool processDeltaStorage = true;
        public bool ProcessDeltaStorage
        {
            get
            {
                return trv.GetCacheVar<bool>(processDeltaStorage, "processDeltaStorage", true, true);
            }
            set
            {
                trv.SetCacheVar<bool>(ref processDeltaStorage, "processDeltaStorage", false, true, value);
            }
        }

        /// <summary>
        /// Security counterpart of ProcessDeltaStorage, also defaulting to true. When it is false,
        /// FillWeb skips admin security and ProcessPermissionsOperations does nothing.
        /// </summary>
        bool processDeltaSecurity = true;
        public bool ProcessDeltaSecurity
        {
            get
            {
                return trv.GetCacheVar<bool>(processDeltaSecurity, "processDeltaSecurity", true, true);
            }
            set
            {
                trv.SetCacheVar<bool>(ref processDeltaSecurity, "processDeltaSecurity", false, true, value);
            }
        }


		/// <summary>
		/// A non-null list is stored under the key. For null, the key is passed to
		/// getStoredCacheObject with the same flag that GetFailedSites passes as its remove
		/// argument. FinalizeDiscoveryForParallelSC and FinalizeDiscoveryForParallelWAP use this to
		/// drop their entries.
		/// </summary>
		private void SetGuidList(List<Guid> value, string Key)
		{
			if (value != null)
			{
				xcCache.StoreCacheObject(value, Key);
				return;
			}
			xcCache.getStoredCacheObject(Key, true);

		}

		
		/// <summary>
		/// Turns on storage, activity and site storage gathering in the base operation, and renews
		/// the row when child sites are added.
		/// </summary>
		public DiscoveryOperation()
		{
            ProcessStorage = true;
            ProcessActivity = true;
            ProcessSiteStorage = true;
            RenewRowInAddChildSites = true;

		}
		
		/// <summary>
		/// Rows that lack their key data are not worth writing. For example, an xcTopHierarchy row
		/// whose WEBGUID is Guid.Empty is rejected, and so is one with a null Template.
		/// RunUpdateDiscoveryTables uses this check through trv.isRowValuable before it attaches a
		/// pending row.
		/// </summary>
		internal override bool isRowValuable(DataRow workRow)
		{
		    if (workRow.Table.TableName.StartsWith("xcTopHierarchy"))
		    {
		        if ((workRow["SITEGUID"] is DBNull || workRow["WEBGUID"] is DBNull) ||
		            (workRow["WEBGUID"].ToString() == Guid.Empty.ToString() || workRow["Template"] is DBNull))
		        {
		            return false;
		        }
		    }

		    // Rejects xcSiteInfo rows without ListCount, USERRIGHTS or WAPRIGHTS rows without
		    // USER, and WEBPARTS rows without Name. Rows of any other table are accepted.
		    return
		        !((workRow.Table.TableName.StartsWith("xcSiteInfo") && workRow["ListCount"] is DBNull) ||
		          ((workRow.Table.TableName.StartsWith("USERRIGHTS") || workRow.Table.TableName.StartsWith("WAPRIGHTS")) &&
		           workRow["USER"] is DBNull) || (workRow.Table.TableName.StartsWith("WEBPARTS") && workRow["Name"] is DBNull));
		}
				
		/// <summary>
		/// Runs only in the top-level process, not inside parallel children. When the current web
		/// application is the resume point and parallel discovery is allowed with CUTLEVEL above 1,
		/// it loads the finished and unfinished site collection lists into the shared cache before
		/// the children start. It always returns true, so traversal goes on.
		/// </summary>
		public override bool ProcessWebApplicationOperation(SPWebApplication spWA, ref DataRow workRow, galsaRio.Logic.SPLevel level)
		{
			if (!trv.IsWithinParallelProcess)
			{
				AddUsers2WAP(spWA, ref workRow, trv.lstAux);
				if (spWA.Id == WAPGUID && Traverse.ParallelProcessingAllowed && CUTLEVEL > 1 && Traverse.ParallelDiscovery)
				{
					FinishedSCs = GetFinishedSCs(trv, WAPGUID);
					UnfinishedSCs = GetUnfinishedSCs(trv);
				}
			}
			return true;
		}

						
		
		
        /// <summary>
        /// Web parts are read only when EXCLUDEWEBPARTS is not "true" and the site collection's
        /// storage needs refreshing. When storage is up to date, ProcessDelta has already copied
        /// the old WEBPARTS rows forward.
        /// </summary>
        public override void ProcessWebReports(ref DataRow workRow, IxcCPWeb iWeb, bool include, ref bool blnContinue)
        {
            if (CoreCommon.getAppSettings("EXCLUDEWEBPARTS").ToLower() != "true" && ProcessDeltaStorage)
            {
                WebPartsOperation.fillWebParts(ref workRow, iWeb, trv, null, null);
            }

            if (!SPAccessC.isOnline)     // do not check the Custom properties in OnlineModus
            {
                RedoCustomProperties(iWeb);
            }

        }
		
	    /// <summary>
	    /// The order matters. Past sessions are logged out, then REPAIR_DAYS and REPAIR_SITEINFO
	    /// each repeat until they insert nothing, then the first-day site info is written. Only
	    /// after that are missed days read into trv.dates, which UpdateAllAnalytics later walks.
	    /// </summary>
	    public void RepairDatabase()
		{
            trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "LOGOUT_ALL_PAST");
            RepairUntilYouDrop(trv.DBManager, "REPAIR_DAYS");

            RepairUntilYouDrop(trv.DBManager, "REPAIR_SITEINFO");

            trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "FIRST_DAY_SITEINFO");

            Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
            hshSQLParms.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());

            // Each returned day is normalized through xcDate2String, so the Contains checks below
            // compare strings of the same format.
            CPSqlDataReader reader = trv.DBManager.GetDatareader("DISCOVERY", "SQL", "GET_MISSED_DAYS", hshSQLParms);
            while (reader.Read())
            {
                trv.dates.Add(CoreCommon.xcDate2String(reader[0].ToString()));
            }
            trv.DBManager.WriteEndTime();
            reader.Close();
            // With i equal to 1 and 2, yesterday and the day before are added when missing.
            // Running on the 10th, for example, ensures the 9th and 8th are present even if
            // GET_MISSED_DAYS returned neither.
            for (int i = 1; i < 3; i++)
            {
                string sDate = CoreCommon.xcDate2String(DateTime.Today.AddDays(-1 * i));

                if (!trv.dates.Contains(sDate))
                {
                    trv.dates.Add(sDate);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Discovery GET_MISSED_DAYS : {0}", sDate.ToString()), Traverse.TraverseTimingSwitch);
                }
            }
        }

        /// <summary>
        /// Flushes every table in trv.TableVault. For each table it first attaches the
        /// still-pending row from RowVault, then decides whether the table may be written now
        /// (intermediate flushes hold some tables back), writes it or copies it for async mode,
        /// clears it, and forgets the pending row.
        /// </summary>
        public void RunUpdateDiscoveryTables(bool intermediate, bool PrepareToAsync)
        {
            bool bCanUpdate;

            foreach(DataTable dt in trv.TableVault.Values)
            {
                // A pending row is attached only when it is still detached and has its key data.
                // RowNotInTableException, raised if the row was removed from its table, is ignored
                // so the flush goes on.
                if (trv.RowVault.ContainsKey(dt.TableName))
                {
                    DataRow dr = trv.RowVault[dt.TableName];
                    try
                    {
                        if (dr.RowState == DataRowState.Detached && trv.isRowValuable(dr))
                        {
                            dt.Rows.Add(dr);
                        }
                    }
                    catch (RowNotInTableException)
                    {
                    }
                }

                bCanUpdate = false;
                if (SPAccessC.isHosted)
                {
                    // Hosted mode never writes xcSiteInfo here. During intermediate flushes it
                    // also holds back xcTopHierarchy and WAPRIGHTS until the final flush.
                    bCanUpdate = (dt.TableName != "xcSiteInfo") &&
                                 (!intermediate || (dt.TableName != "xcTopHierarchy" && dt.TableName != "WAPRIGHTS"));
                }
                else
                {
                    // Outside hosted mode, a final flush writes every table, except xcSiteInfo
                    // when parallel processing is on and the time limit has expired. An
                    // intermediate flush writes everything but WAPRIGHTS and xcSiteInfo.
                    bCanUpdate = (!intermediate && (dt.TableName != "xcSiteInfo" || !trv.IsParallelProcessing || !DiscoverySingleton.DiscoveryTimeExpired))
                        ||
                                 (intermediate && (dt.TableName != "WAPRIGHTS" && dt.TableName != "xcSiteInfo"));
                }

                if (bCanUpdate)
                {
                    if (!PrepareToAsync)
                    {
                        //this is a time to fill in tables if we're not going for async mode
                        try
                        {
                            DateTime dtStart = DateTime.Now;

                            // Storage tables (xcTopHierarchy, xcSiteInfo, WEBPARTS) are written
                            // only when storage changed, and USERRIGHTS only when security
                            // changed. Unchanged data was already copied into the mirror tables by
                            // ProcessDelta.
                            var bShouldProcess = (ProcessDeltaStorage ||
                                                (dt.TableName != "xcTopHierarchy" && dt.TableName != "xcSiteInfo" && dt.TableName != "WEBPARTS")) &&
                                                (ProcessDeltaSecurity || dt.TableName != "USERRIGHTS");

                            // When runAddUsersForDiscovery is set, USERRIGHTS is never written
                            // from this table and no time is recorded for it.
                            if (dt.TableName == "USERRIGHTS" && trv.runAddUsersForDiscovery)
                            {
                                bShouldProcess = false;
                            }

                            if (bShouldProcess)
                            {
                                trv.DBManager.UpdateDataTable(dt);
                                DumpDataTable(dt, false);
                            }

                            //Record time spend for operations on USER RIGHTS for final telemetry
                            if (dt.TableName == "USERRIGHTS" && !trv.runAddUsersForDiscovery)
                            {
                                // Adds the seconds spent on USERRIGHTS to
                                // trv.totalSecondsForUserrights, a running total across all
                                // flushes.
                                double iSeconds = DateTime.Now.Subtract(dtStart).TotalSeconds;
                                trv.totalSecondsForUserrights += (decimal) iSeconds;                               
                            }
                        }
                        catch (Exception exp)
                        {
                            string sOptInfo = "";
                            // The web URL added to the error message is taken from the second row
                            // (index 1), and only when the table has more than one row.
                            if (dt.Rows.Count > 1 && dt.Columns.Contains("WEBURL"))
                            {
                                sOptInfo = ", Web URL:" + CoreCommon.xc2string(dt.Rows[1]["WEBURL"]);
                            }
                            trv.ProcessException(exp, string.Format("Error Updating Table {0} : {1}", dt.TableName, sOptInfo));
                            // Outside hosted mode, a failed table is dumped in full, but only when
                            // the timing switch is at verbose level.
                            if (!SPAccessC.isHosted)
                            {
                                DumpDataTable(dt, Traverse.TraverseTimingSwitch.TraceVerbose);
                            }
                        
                        }

                    }
                    else
                    {
                      // In async mode the table is not written here. A copy replaces any earlier
                      // copy in DiscoverySingleton.TableVault, so the original can be cleared
                      // below.
                      DiscoverySingleton.TableVault[dt.TableName] = dt.Copy();

                    }
                    //clear the table - never mind if it was updated in
                    //the loop above - we have to clear it anyway
                    trv.Sleep();
                    // xcTopHierarchy keeps its rows here, and the block below trims it to one row.
                    if (dt.TableName != "xcTopHierarchy")
                    {
                        dt.Rows.Clear();                        
                    }
                    
                    //Background: All rows in the dataaset linked to the data table appear to be in the added state:  xcTopHierarchy will always be inthe added state since we mannually insert this record.
                    if (dt.Rows.Count > 0)
                    {
                        // Removing row 0 iCount−1 times keeps only the last row. With three rows,
                        // two removals leave the third. AcceptChanges then marks it unchanged, so
                        // the next UpdateDataTable does not insert it again.
                        int iCount = dt.Rows.Count;
                        //xcTopHierarchy appeared to have more than one record at any given time. Remove all but 1.
                        if (iCount > 1)
                        {
                            for (int i = 0; i < iCount - 1; i++)
                            {
                                dt.Rows.RemoveAt(0);
                            }
                        }
                        
                        if (iCount > 0)
                        {
                            dt.Rows[0].AcceptChanges();
                        }
                    }
                    // Drops the pending row for this table so the next flush does not attach it a
                    // second time.
                    trv.RowVault.Remove(dt.TableName);                    
                }
            }
		}

    
		/// <summary>
		/// DUMPDISCOVERYRECORDS chooses tables by digit: 1 xcTopHierarchy, 2 USERRIGHTS, 3
		/// WEBPARTS, 4 WAPRIGHTS, 5 xcSiteInfo. For example, "25" dumps USERRIGHTS and xcSiteInfo.
		/// A forced dump ignores the setting and is traced at Verbose, while setting-driven dumps
		/// are traced at Error.
		/// </summary>
		private static void DumpDataTable(DataTable dt, bool force)
		{
		    string sDump = CoreCommon.getAppSettings("DUMPDISCOVERYRECORDS");
            if (!force && sDump == "")
                return;

			string sTable = dt.TableName.ToLower();
            bool bDump;
			if (!force)
            {
                bDump = ((sDump.Contains('1') && sTable.Contains("xctophierarchy")) || (sDump.Contains('2') && sTable.Contains("userrights")) ||
                     (sDump.Contains('3') && sTable.Contains("webparts")) || (sDump.Contains('4') && sTable.Contains("waprights")) ||
                     (sDump.Contains('5') && sTable.Contains("xcsiteinfo")));
            }
            else
            {
                bDump = true;
            }
		    if (bDump)
            {
                StringBuilder sb = new StringBuilder("Data: UPDATE TABLE " + dt.TableName);
                int i = 0;
                foreach(DataRow dr in dt.Rows)
                {
                    i++;
                    sb.Append(string.Format("{1}Record {0}", i, Environment.NewLine));
                    // Each row becomes "Record n" followed by comma-prefixed values. A C# null
                    // prints "NULL", but a database null (DBNull) prints as an empty string, since
                    // DBNull's ToString returns empty.
                    foreach (object o in dr.ItemArray)
                    {
                        string sValue = "NULL";
                        if (o != null)
                        {
                            sValue = o.ToString();
                        }
                        sb.Append(string.Format(",{0}", sValue));
                    }
                }
                LoggingUtil.WriteTrace(force ? TraceLevel.Verbose : TraceLevel.Error, sb.ToString(), Traverse.TraverseTimingSwitch);
            }
		}
		
		/// <summary>
		/// The SQL is loaded once and then executed until it reports zero affected rows, with each
		/// positive count traced. A statement that keeps affecting rows keeps the loop going.
		/// </summary>
		public void RepairUntilYouDrop(WebDataManager dbman, string sqlName)
		{
			int iRows = 1;
			string sSQL=null;
			
			Dictionary<string, object> hshParams = new Dictionary<string, object>();
		    // A name containing SITEINFO after its first character, such as REPAIR_SITEINFO where
		    // it starts at index 7, gets the farm id as @FARMGUID. REPAIR_DAYS runs without
		    // parameters.
		    if (sqlName.IndexOf("SITEINFO")>0)
            {
                hshParams.Add("@FARMGUID", SPAccessC.GetFarmId().ToString());
            }
		    sSQL = dbman.getSQL("SQL", sqlName, hshParams);
			while (iRows>0)
			{
				iRows = dbman.ExecuteSQL("DISCOVERY", sSQL);
                if (iRows > 0)
                {
                    string sMessage = string.Format("{0}: {1} : Inserted records : {2}", DateTime.Now.ToString("o"), sqlName, iRows);
                    LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, LoggingUtil.GeneralTraceSwitch);
                }
			}
		}
				
		/// <summary>
		/// Only webs with unique role assignments are handled. It reads the stored access rows for
		/// this web, computes three flags for every known login, updates changed rows or adds
		/// missing ones, and writes the table back in one update. Failures for one user are logged
		/// and skipped. A failure of the whole table is passed to ProcessException and nothing is
		/// written.
		/// </summary>
		public void UpdateAdminSecurity4Site(IxcCPWeb iWeb, WebDataManager dbman)
		{
			if (!iWeb.HasUniqueRoleAssignments)
			{
				return;
			}
            bool bForClassic = false;
            // The marker key "CheckFoundErrorGettingGroups" in the group cache switches to a mode
            // where stored flags of 1 are never lowered (see the row updates below).
            bForClassic = Groups4CPAdmins.ContainsKey("CheckFoundErrorGettingGroups");
            
			// The user id map is loaded on demand. If loading still leaves it null, the web is
			// skipped with an error trace, because rows are keyed by user id.
			if (trv.UserIds == null)
			{
				trv.GetUsersInfo();
			}
			if (trv.UserIds == null)
			{
				//cannot do without User ids			    
				LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Users cache is missing. Admin security for the site {0} was not updated.", iWeb.Url), Traverse.TraverseTimingSwitch, 331);
				return;
			}
		    // Site collection admins are computed again at every root web, or when no list exists
		    // yet. Deeper webs look up the list built at the last root web instead of asking each
		    // user again.
		    var bCalculateRightsForSCAdmin = iWeb.IsRootWeb || (rights4SCadmin == null);

			if (bCalculateRightsForSCAdmin)
            {
                rights4SCadmin = new List<string>();
            }

            Dictionary<string, object> parms = new Dictionary<string,object>();
			string farmID = SPAccessC.GetFarmId().ToString();
			string webID = iWeb.ID.ToString();
			string siteID = iWeb.Site.ID.ToString();
			parms.Add("@WEBGUID", webID);
            parms.Add("@SITEGUID", siteID);
            parms.Add("@FARMGUID", farmID);
            try
            {
                DataTable dtAccess = dbman.GetDataTable("xcAdminAccess", "DISCOVERY", "SQL", "GET_SECURITY_4_WEB", parms);
                // The key (UserId, WEBGUID) lets Rows.Find below locate a user's existing row for
                // this web.
                dtAccess.PrimaryKey = new DataColumn[] { dtAccess.Columns["UserId"], dtAccess.Columns["WEBGUID"] };
                foreach (string login in trv.UserIds.Keys)
                {
                    int userId = trv.UserIds[login];
                    try
                    {
                        bool bIsSCAdmin = false;
                        if (bCalculateRightsForSCAdmin)
                        {
							// In client object model mode every login counts as a site collection
							// admin, so such users get all three flags set to 1.
							bIsSCAdmin = SPAccessC.isClientOM || Details.Details1.isUserSCAdmin(((CPWeb)iWeb).GetWeb(), login, calculateCPRights?Groups4CPAdmins:null);
                            if (bIsSCAdmin)
                            {
                                rights4SCadmin.Add(login);
                            }
                        }
                        else
                        {
                            bIsSCAdmin = rights4SCadmin.Contains(login);
                        }

                        var iIsSCAdmin = CoreCommon.xcBool2Int(bIsSCAdmin);
                        // A site collection admin starts with admin and reader set as well. Only
                        // non-admins go through the permission checks below.
                        int iIsAdmin = iIsSCAdmin;
                        int iIsReader = iIsSCAdmin;
                        if (iIsSCAdmin == 0)
                        {
							string sRestoredLogin = string.Empty;
							IxcCPUser spUser = VersionCompatible.FindSPUserInSPWeb(iWeb, login);
							if (string.IsNullOrEmpty(spUser?.Name))
                            {
								CoreSPCompatible.DeClaimName(iWeb, login);
							}

                            // Without cached CP rights, each flag comes from a live permission
                            // check on the web with the de-claimed login: the CP user permission
                            // for admin, and ViewPages for reader.
                            if (!calculateCPRights)
                            {
                                var sLogin = CoreSPCompatible.DeClaimName(iWeb, login);
                                iIsAdmin = CoreCommon.xcBool2Int(iWeb.DoesUserHavePermissions(sLogin, CoreCommon.GetCPUserPermission()));
                                iIsReader = CoreCommon.xcBool2Int(iWeb.DoesUserHavePermissions(sLogin, SPBasePermissions.ViewPages));
                            }
                            else
                            {
                                //Instead we will go by into the list of CP Rights calculated for a user or its groups
                                //Newly added users will be added to the list. Doing this will save some SQL queries as well.
                                var sLogin = CoreSPCompatible.DeClaimName(iWeb, login);
                                // The cached entry is looked up by the raw login first and then by
                                // its de-claimed form. If neither is found, the raw login is used
                                // to search the group memberships below.
                                string sUserQuery = CPAdmins.ContainsKey(login) ? login :
                                    (!string.IsNullOrEmpty(sLogin) && CPAdmins.ContainsKey(sLogin) ? sLogin : null);

                                if (!string.IsNullOrEmpty(sUserQuery))
                                {
                                    CPAdminRights admin = CPAdmins[sUserQuery];
                                    iIsAdmin = CoreCommon.xcBool2Int(admin.isAdmin);
                                    iIsReader = CoreCommon.xcBool2Int(admin.isReader);
                                }
                                else
                                {
                                    sUserQuery = login;
                                }

                                //Search in CP Groups if not found by users
                                if (iIsAdmin + iIsReader < 2)
                                {
                                    foreach (string sGroup in Groups4CPAdmins.Keys)
                                    {
                                        if (iIsAdmin + iIsReader < 2 && CPAdmins.ContainsKey(sGroup) &&
                                            Groups4CPAdmins[sGroup].Contains(sUserQuery))
                                        {
                                            var group = CPAdmins[sGroup];
                                            if (iIsAdmin == 0)
                                            {
                                                iIsAdmin = CoreCommon.xcBool2Int(group.isAdmin);
                                            }
                                            if (iIsReader == 0)
                                            {
                                                iIsReader = CoreCommon.xcBool2Int(group.isReader);
                                            }
                                        }
                                    }
                                }                                
                            }
                        }


                        
                        // Rows are found by user id and web id. The column names map as follows:
                        // IsAdmin stores the site collection admin flag, and IsSiteAdmin stores
                        // the CP admin flag.
                        DataRow dr = dtAccess.Rows.Find(new object[] { userId, webID });
                        
                        if (dr != null)
                        {
                            // A column is written only when its value differs from the stored one.
                            // In the marker mode a stored 1 is kept: a row with IsReader 1 stays 1
                            // even when the computed value is 0.
                            if (CoreCommon.xc2long(dr["IsAdmin"]) != iIsSCAdmin)
                            {
                                if (!bForClassic || (bForClassic && CoreCommon.xc2long(dr["IsAdmin"]) != 1))
                                {
                                    dr["IsAdmin"] = iIsSCAdmin;
                                }
                            }
                            if (CoreCommon.xc2long(dr["IsReader"]) != iIsReader)
                            {
                                if (!bForClassic || (bForClassic && CoreCommon.xc2long(dr["IsReader"]) != 1))
                                {
                                    dr["IsReader"] = iIsReader;
                                }
                            }
                            if (CoreCommon.xc2long(dr["IsSiteAdmin"]) != iIsAdmin)
                            {
                                if (!bForClassic || (bForClassic && CoreCommon.xc2long(dr["IsSiteAdmin"]) != 1))
                                {
                                    dr["IsSiteAdmin"] = iIsAdmin;
                                }
                            }

                        }
                        else
                        {
                            // Users without a row for this web get a new row that carries the
                            // site, farm and three flags.
                            DataRow newdr = dtAccess.NewRow();
                            newdr["UserId"] = userId;
                            newdr["WEBGUID"] = webID;
                            newdr["SITEGUID"] = siteID;
                            newdr["FARMGUID"] = farmID;

                            newdr["IsAdmin"] = iIsSCAdmin;
                            newdr["IsSiteAdmin"] = iIsAdmin;
                            newdr["IsReader"] = iIsReader;

                            dtAccess.Rows.Add(newdr);
                        }
                    }
                    catch (Exception exp)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Warning, "User cannot be processed:" + login + ": " + exp.Message, Traverse.TraverseTimingSwitch);
                    }
                }
                // One database update per web, after all users are processed.
                dbman.UpdateDataTable(dtAccess);
            }
            catch (Exception exp)
            {                
                trv.ProcessException(exp, string.Format("Error Updating Administrative security for site: {0}",iWeb.ServerRelativeUrl));
            }
        }

        /// <summary>
        /// Refreshes admin security first when security changed, then the storage columns of the
        /// hierarchy row when storage changed. In hosted mode it also records the URL of the web,
        /// which appears in the final status text.
        /// </summary>
        internal void FillWeb(ref DataRow workRow, IxcCPWeb iWeb, SPLevel LevelDown, int level)
        {            
			if (ProcessDeltaSecurity)
			{
				UpdateAdminSecurity4Site(iWeb, trv.DBManager);
			}

			if (ProcessDeltaStorage) //Need to update WDS for 2013- REST API not allowing to calculate these
			{
				bool bGetWebInfo = true;
				if (SPAccessC.isClientOM)
				{
					try
					{
                        // The client object model needs web properties loaded before they are
                        // read. A ServerException here turns off the property reads below rather
                        // than failing the web.
                        var webClient = iWeb as SPAccessCore.ClientOM.CPWebClient;
                        if (webClient != null)
                        {
                            webClient.PreloadProperties(trv.sGOperationCode);
                        }
                    }
					catch (Microsoft.SharePoint.Client.ServerException se)
					{
						LoggingUtil.WriteTrace(TraceLevel.Warning, "Cannot get web properties for the web " + iWeb.Url + Environment.NewLine + se.ToString(), Traverse.TraverseTimingSwitch);
						bGetWebInfo = false;
					}

				}

                // An empty theme is stored as "Default".
                string sTheme = "Default";
				if (!string.IsNullOrEmpty(iWeb.Theme))
				{
					sTheme = iWeb.Theme;
				}
				Traverse.SetData(workRow, "Theme", sTheme);

				if (bGetWebInfo)
                {
					string sMasterPage = iWeb.MasterUrl;
					// Keeps only the file name of the master page URL. For example,
					// "/x/y/site.master" becomes "site.master". The value "N/A" is stored
					// unchanged.
					if (sMasterPage != "N/A")
					{
						sMasterPage = sMasterPage.Substring(sMasterPage.LastIndexOf("/") + 1);
					}
					Traverse.SetData(workRow, "MasterPage", sMasterPage);

                    string sTemplate = CoreCommon.GetWebTemplate(iWeb);
                    Traverse.SetData(workRow, "Template", sTemplate);
					workRow["Created"] = iWeb.Created;
					
				}
				else
				{
					// When properties could not be loaded, MasterPage and Template get "N/A" and
					// Created gets a fixed placeholder date, so the row still carries values in
					// those columns.
					Traverse.SetData(workRow, "MasterPage", "N/A");
					Traverse.SetData(workRow, "Template", "N/A");
					//Hosted client - when pre-loading properties, we may get exception for root webs and sites created in SP2007 that are not connected to an account.
					//Assigning a default value
					workRow["Created"] = new DateTime(2001, 1, 1); 
				}

				workRow["LastModified"] = iWeb.LastItemModifiedDate;
				
			}
			if (SPAccessC.isHosted)
			{
				trv.HostedSiteProcessed = " " + iWeb.Url + ".";			
			}
		}

		/// <summary>
		/// With ASYNC_UPDATES enabled, nothing is written here.
		/// </summary>
		public void UpdateDiscoveryTables(bool intermediate)
		{
			bool bAsync = RunSpeedEnhancement(ASYNC_UPDATES);
            //Update Discovery Tables:
			if (!bAsync)
			{
				RunUpdateDiscoveryTables(intermediate, false);
			}
		}

        /// <summary>
        /// Prepares trv.Operation for a run. It reads the permission settings, and for a full run
        /// with a time limit it looks for an unfinished recent run and loads that run's resume
        /// point. Otherwise it records a new start. It then builds the partial-selection filters,
        /// clears mirror data on a fresh start, and loads exclusions, archived web applications and
        /// CP rights.
        /// </summary>
        public static void InitializeDiscovery(Traverse trv, ref DateTime DiscoveryStart)
        {
            DiscoveryOperation discovery = (DiscoveryOperation) trv.Operation;
            
            // Both flags start at their defaults and change only for these exact setting values.
            // SkipDiscoveryOfPermissionsViaAD "false" turns off the skip, and
            // UseSharedAlgorithmToDiscoverPermissions "true" turns off runAddUsersForDiscovery.
            trv.skipDiscoveryOfPermisionsViaAD = true;

            //Off by default
            trv.runAddUsersForDiscovery = true;
                
            if (CoreCommon.getAppSettings("SkipDiscoveryOfPermissionsViaAD").ToLower() == "false")
            {
                trv.skipDiscoveryOfPermisionsViaAD = false;
            }

            if (CoreCommon.getAppSettings("UseSharedAlgorithmToDiscoverPermissions").ToLower() == "true")
            {
                trv.runAddUsersForDiscovery = false;
            }
            Dictionary<string, object> hshParms = new Dictionary<string, object>();
            hshParms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());

            discovery.processingStarted = true;

            if (!trv.isPartialDiscovery)
            {
                Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
                string sMinutes = CoreCommon.getAppSettings("DISCOVERYTIMERESTRICTION");
                // DISCOVERYTIMERESTRICTION sets the minutes allowed. When it is empty or not a
                // number, MinutesToRun is −1 and isDiscoveryTimeExpired never reports expiry.
                // Resuming is considered only when a limit is set.
                if (sMinutes == "" || !Int32.TryParse(sMinutes, out MinutesToRun))
                {
                    MinutesToRun = -1;
                }
                else
                {
                    // A non-MinValue start means a run started within DISCOVERYDAYS is unfinished.
                    // This run then resumes it: it skips objects until the saved point and keeps
                    // that run's task id, adopted inside GetDiscoveryStartDate.
                    DiscoveryStart = GetDiscoveryStartDate(trv, discovery, hshParms);
                    if (DiscoveryStart != DateTime.MinValue)
                    {
                        discovery.processingStarted = false;

                        hshParms.Add("@TASKID", trv.taskID);
                        CPSqlDataReader reader = trv.DBManager.GetDatareaderWParms("DISCOVERY", trv.DBManager.getSQL("SQL", "GET_LAST_PROCESSED"), hshParms);
                        if (reader.Read())
                        {
                            discovery.SITEGUID = (Guid)reader["SITEGUID"];
                            WAPGUID = (Guid)reader["WAPGUID"];
                            discovery.WEBGUID = (Guid)reader["WEBGUID"];

                        }
                        else
                        {
                            // An unfinished run with no recorded progress is treated as a fresh
                            // start.
                            discovery.processingStarted = true;
                        }

                        reader.Close();

                        reader = trv.DBManager.GetDatareaderWParms("DISCOVERY", trv.DBManager.getSQL("SQL", "GET_LAST_PROCESSED_WAP"), hshParms);
                        if (reader.Read())
                        {
                            discovery.WAPGUID_RIGHTS = (Guid)reader["WAPGUID"];
                            // In parallel mode the resume web application comes from this second
                            // query and replaces the one read above.
                            if (trv.IsParallelProcessing)
                            {
                                WAPGUID = discovery.WAPGUID_RIGHTS;

                            }

                        }
                        reader.Close();

                    }

                }
                // A fresh start asks GET_DATE for the start time and writes a new log row. A
                // resumed run keeps the earlier run's start time.
                if (discovery.processingStarted)
                {
    
                    DiscoveryStart = GetDiscoveryStartDate(trv, "GET_DATE", null);
                    DiscoveryStart = InsertDiscoveryLog(trv, DiscoveryStart);
 
                }
            }

            DiscoverySingleton.DiscoveryTimeExpired = false;
            var discoveryOperation = (DiscoveryOperation)trv.Operation;

            if (trv.isPartialDiscovery)
            {
                // The text starts as "@SELECTION" and is extended with the WHERE fragments for
                // trv.selection. The xcSiteInfo filter wraps it in an EXISTS test against
                // xcTopHierarchy on farm and site guid.
                StringBuilder sbSelection = new StringBuilder("@SELECTION", 300);
                Traverse.AddSelectionWhere(sbSelection, null, null, trv.selection);

                discovery.sSelection = sbSelection.ToString();
                discovery.sSelectionXcSite = " AND EXISTS (select SITEGUID from xcTopHierarchy where xcTopHierarchy.FARMGUID=xcSiteInfo.FARMGUID and xcTopHierarchy.SITEGUID=xcSiteInfo.SITEGUID " + discovery.sSelection + ") ";
            }
            else
            {

                discovery.sSelection = "";
                discovery.sSelectionXcSite = "";
            }
            // Mirror tables are cleared only on a fresh start. A resumed run keeps the rows it
            // already gathered.
            if (discovery.processingStarted)
            {
                DeleteMirrorData(trv.DBManager, hshParms, trv);
            }
            GetExcludedWAPs(trv);
            discovery.GetAuditArchivedWAPs();
            discovery.initializeCPAdminRights();
        }
			
		/// <summary>
		/// Old start records for the farm are deleted before the new one is inserted. The task id
		/// is passed as a Guid, so a task id that is not in Guid format makes the Guid constructor
		/// throw.
		/// </summary>
		private static DateTime InsertDiscoveryLog(Traverse trv, DateTime DiscoveryStart)
		{
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			hshSQLParms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());
			trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "DELETE_OLD_STARTS", hshSQLParms);
			
			hshSQLParms.Add("@UserPerformed", CoreCommon.xc2string(DiscoverySingleton.runningUser));
            hshSQLParms.Add("@StartTime", DiscoveryStart);
            hshSQLParms.Add("@TASKID", new Guid(trv.taskID));
			trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "INSERT_DISCOVERY_LOG", hshSQLParms);

            return DiscoveryStart;
        }
		
		/// <summary>
		/// Runs the named query and returns its START value, or MinValue when no row comes back. A
		/// non-empty TASKID in that row becomes the traverse's task id, and the job's too when
		/// there is one, so later rows are written under the earlier run's task.
		/// </summary>
		private static DateTime GetDiscoveryStartDate(Traverse trv, string sSQLName, Dictionary<string, object> hshParms)
		{
			DateTime dtStart = DateTime.MinValue;
			CPSqlDataReader reader = trv.DBManager.GetDatareaderWParms("DISCOVERY", trv.DBManager.getSQL("SQL", sSQLName), hshParms);
			if (reader.Read())
			{
				dtStart = (DateTime)(reader["START"]);
                string sTaskId = CoreCommon.xc2string(reader["TASKID"]);
                if (sTaskId != "")
                {                    
                    trv.taskID = sTaskId;
                    if (trv.job != null)
                        trv.job.TaskID = sTaskId;
                }
			}
			reader.Close();			
			return dtStart;
		}

        /// <summary>
        /// Opens its own elevated traverse and admin connection to ask whether a discovery started
        /// recently. It returns that run's task id, or an empty string when none is found. The
        /// connection is closed even when the query fails.
        /// </summary>
        public static string GetDiscoveryTaskID()
        {
            var res = string.Empty;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (var trv = new Traverse())
                {
                    DateTime dtStart = DateTime.MinValue;

                    CommonC.OpenAdminConnection("DISCOVERY", trv.DBManager);
                    try
                    {
                        DiscoveryOperation discovery = new DiscoveryOperation();
                        Dictionary<string, object> hshParms = new Dictionary<string, object>();
                        hshParms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());

                        dtStart = GetDiscoveryStartDate(trv, discovery, hshParms);
                    }
                    finally
                    {
                        trv.DBManager.CloseConnectionIfExists("DISCOVERY");
                    }

                    if (dtStart != DateTime.MinValue)
                    {
                        res = trv.taskID;
                    }
                }
            });

            return res;
        }

		private static DateTime GetDiscoveryStartDate(Traverse trv, DiscoveryOperation op, Dictionary<string, object> hshParms)
		{   
			// calculate timing for this discovery
			string sDays = CoreCommon.getAppSettings("DISCOVERYDAYS");
			LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("{0} : {1}", "DISCOVERYDAYS", sDays), Traverse.TraverseTimingSwitch);
			int iDays;
			if (!int.TryParse(sDays, out iDays))
			{
				iDays = 3;
			}
			hshParms.Add("@DAYS", iDays);
			// A failed TryParse leaves op.CUTLEVEL at 0, which is then replaced by 1.
			if (!int.TryParse(CoreCommon.getAppSettings("DISCOVERYRESUMELEVEL"), out op.CUTLEVEL))
			{
				op.CUTLEVEL = 1;
			}
			hshParms.Add("@CUTLEVEL", op.CUTLEVEL);
			LoggingUtil.WriteTrace(TraceLevel.Info, "DISCOVERYDAYS=" + iDays + ", CUTLEVEL=" + op.CUTLEVEL, Traverse.TraverseTimingSwitch);
			return GetDiscoveryStartDate(trv, "GET_DISCOVERY_STARTED", hshParms);
		}

        public static void FullDiscovery(string taskID, Traverse trv, DateTime DiscoveryStart, HttpContext context)
        {
            FullDiscovery(taskID,trv,DiscoveryStart,context,null);
        }

		/// <summary>
		/// Entry point of a full or selected run. It sets up the task or a new task id, takes the
		/// discovery lock, raises the command timeout if configured, initializes and repairs,
		/// traverses, flushes tables, finalizes unless the time ran out, and reports status. The
		/// lock, connection, traverse and timeout are released in finally.
		/// </summary>
		public static void FullDiscovery(string taskID, Traverse trv, DateTime DiscoveryStart, HttpContext context, List<PTTreeNode> selection)
		{
			// When no task is set up, a new Guid becomes the task id and progress calls are
			// skipped, and errors are rethrown instead of reported.
			var withTask = ProtoActions.InitAsyncProcessing(true, taskID, ref trv, context);
			if (!withTask)
			{
				taskID = Guid.NewGuid().ToString();
				trv.taskID = taskID;
			}

			// Only one discovery runs at a time. If the lock is not free within 100 ms, the busy
			// message goes to the HTTP cache, the task status or the trace, and this call returns
			// without running.
			if (!Monitor.TryEnter(DiscoverySingleton.Instance, 100))
			{
                if (context != null) { context.Cache["PowerShellMessage"] = xcAdminResources.TASK_FullDiscoveryRuns; }
				if (withTask)
                {
                    trv.ProgMonitor.SetFinalStatus(taskID, xcAdminResources.TASK_FullDiscoveryRuns);
                }
                else
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString("o") + ": Full Discovery is being performed now, cannot start.", LoggingUtil.GeneralTraceSwitch);
                }
				DiscoverySingleton.attemptingUser = null;
				return;
			}
			int iTimeout = 0;
			try
			{
				IAsyncResult ar = null;
				DiscoveryOperation.TaskRun deleg = null;


                bool bAsync = RunSpeedEnhancement(ASYNC_UPDATES);


			    // A selection makes the run partial. In client object model mode, a selection
			    // whose last node is the farm has that node removed and runs as a full discovery.
			    if (selection != null)
                {
                    trv.selection = selection;
                    trv.isPartialDiscovery = true;

					// This is to preserve backwards compatibility with 5.4 and lower builds
					if (SPAccessC.isClientOM && selection[selection.Count-1].type == "FARM") {
						selection.RemoveAt(selection.Count-1);
						trv.isPartialDiscovery = false;
					}
				}
			    // The start time drives the time limit in isDiscoveryTimeExpired and is what
			    // isDiscoveryRunning returns. A user queued in attemptingUser is recorded as the
			    // runner and then cleared.
			    DiscoverySingleton.start = DateTime.Now;
			    if (DiscoverySingleton.attemptingUser != null)
			    {
			        DiscoverySingleton.runningUser = DiscoverySingleton.attemptingUser;
			        DiscoverySingleton.attemptingUser = null;
			    }
			    else
			    {
			        DiscoverySingleton.runningUser = SPAccessC.GetUserName();
			    }
			    DiscoverySingleton.taskID = taskID;
			    if (withTask)
			    {
			        trv.ProgMonitor.SetStatus(taskID, xcAdminResources.Processing1);
			    }          
			    CommonC.OpenAdminConnection("DISCOVERY", trv.DBManager);
			    // A positive DISCOVERYTIMEOUT replaces the global command timeout for this run.
			    // The old value is kept in iTimeout and restored in finally.
			    string sTimeout = CoreCommon.getAppSettings("DISCOVERYTIMEOUT");
			    if (sTimeout != "")
			    {
			        int iDiscTimeOut = 0;
			        int.TryParse(sTimeout, out iDiscTimeOut);
			        if (iDiscTimeOut > 0)
			        {
			            iTimeout = xcDataManager.CommandTimeout;
			            xcDataManager.CommandTimeout = iDiscTimeOut;
			            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Command Timeout increased to " + iDiscTimeOut, Traverse.TraverseTimingSwitch);
			        }
			    }
			    // The operation must be created before RepairDatabase and InitializeDiscovery,
			    // which both work through trv.Operation.
			    OpFactory.InitializeTraverseOperation("DISCOVERY", trv);
			    DiscoveryOperation discovery = (DiscoveryOperation)trv.Operation;
			    discovery.RepairDatabase();

			    InitializeDiscovery(trv, ref DiscoveryStart);

			    string[] discDataBases = new string[] { "xcTopHierarchy" };
			    LoggingUtil.WriteTrace(TraceLevel.Info, "Full Discovery Started", LoggingUtil.GeneralTraceSwitch);

                // Check if this should run on Azure or on-prem mode.
                // Conditions required:
                //  - Caller is on Azure (isClientOM)
                //          AND
                //  - Job is coming from an Azure Web Job or similar (IsSandboxJob)
                //          AND
                //  - The DISCOVERY is not invoked from an Azure app  (HOSTEDCLIENTRUN)
                // Note: When CP framework is the one invoking the job, the job.AssemblyName is not populated due to queue collisions.
                // This is why those flags are used to identify the job execution context.
			    bool isOntoAzure = SPAccessC.isClientOM && Common.IsSandboxJob(trv) && !SNames.IsTrueOrDefault("HOSTEDCLIENTRUN");

                // Defaults to on-perm discovery mechanism.
                if (!isOntoAzure)
                {
                    // Traverses down to web level across the farm, with xcTopHierarchy as the data
                    // set.
                    trv.TraverseFarmbyTypeGuid(SPLevel.WEB, "DISCOVERY", discDataBases, "DISCOVERY", "", "FARM", false);
                }
                // Calls into the external method that invokes discovery onto Azure (this is a deledate).
                // If that delegate wasn't set, it is assumed that the job has finished as failed.
			    else if (RunDiscovery4HostedMethod != null)
                {
                    // The delegate returns true on success, so a false result marks the run as
                    // finished with errors. When the delegate is null in this mode, no traversal
                    // is done at all.
                    trv.DiscoveryFinishedWithErrors = !RunDiscovery4HostedMethod(true, DiscoverySingleton.runningUser, selection, taskID);
                }

			    // SetStatus returning false is treated as cancellation by the user. The task
			    // status is removed and the run ends before flushing or finalizing.
			    if (withTask)
			    {
			        if (!trv.ProgMonitor.SetStatus(taskID, xcAdminResources.Finalizing))
			        {
			            LoggingUtil.WriteTrace(TraceLevel.Info, " Discovery has been cancelled by user", Traverse.TraverseTimingSwitch);
			            trv.ProgMonitor.RemoveStatus(taskID);
			            return;
			        }
			    }

                if (!isOntoAzure)
                {
                    discovery.UpdateDiscoveryTables(false);
                }


				if (bAsync)
				{
					DiscoverySingleton.stopProcesssing = true;
					ar.AsyncWaitHandle.WaitOne();
					deleg.EndInvoke(ar);
				}
				// Finalization is skipped when the time limit expired, so the next scheduled run
				// can resume, and also when the thread is aborting.
				if (!DiscoverySingleton.DiscoveryTimeExpired && !discovery.isThreadAborting)
				{
                FinalizeDiscovery(trv, withTask, DiscoveryStart);
			    }
			    WriteFinalStatus(taskID, trv, withTask);
			    return;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Discovery has failed with error {0}", e.ToString()), Traverse.TraverseTimingSwitch, 332);
				Common.LogError(e, null, "FullDiscovery");
				if (withTask)
                {
                    trv.ProgMonitor.SetFinalStatus(taskID, e.ToString());
                }
                else
                {
                    throw e;
                }
                return;
			}
			finally
			{
				// Resets the expiry flag so the next run starts clean, then releases the lock.
				// Closing the connection may fail without stopping cleanup, and the traverse is
				// disposed either way.
				DiscoverySingleton.DiscoveryTimeExpired = false;
				Monitor.Exit(DiscoverySingleton.Instance);
				try
				{
				    trv.DBManager.CloseConnection("DISCOVERY");
				}
                catch (Exception)
                {
                    //always return back to well known scenario though it caused exception on previous stage.
                    //No need to do something wiser with exception.
                }
				finally
				{
					trv.Dispose();
				}
				if (iTimeout > 0)
				{
					xcDataManager.CommandTimeout = iTimeout;
				}
			}


        }
		/// <summary>
		/// For full runs only. The licensed user limit is set from the stamp: the permitted user
		/// count is computed only when stamp.People is not int.MaxValue, and otherwise 1 is passed.
		/// Online activation then runs elevated, and its failure is only traced.
		/// </summary>
		private static void SetLimits(Traverse trv)
		{
			if (!trv.isPartialDiscovery)
			{
				try
				{
                  BelvovanValue stamp = Details.CPLicenseActivator.GetStamp("", CoreCommon.GetCPCurrentVersion(false), true);
				  int iNoOfUsers = 1;
				  if (stamp.People != int.MaxValue)
				  {
					iNoOfUsers = GetPeople();
				  }

				  ProtoActionsC.setLimit(iNoOfUsers);


				  try
				  {
                      
					xcSecurity.RunWithElevatedPrivileges(delegate
					{
					  Details.CPLicenseActivator.ActivateOnline(stamp.ActivationKey);

					}, SPAccessC.isClientOM);
				  }
				  catch (Exception exfarmAdmin)
				  {
					LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Discovery- license couldn't be verified. {0}", exfarmAdmin.ToString()), Traverse.TraverseTimingSwitch);
				  }
				}
				catch (Exception e)
				{
					trv.ProcessException(e, "SetLimit");
				}
			}
		}

        /// <summary>
        /// Shared by GetPeople and RecordUsers. In client object model mode RecordUsers reuses the
        /// total that GetPeople computed instead of counting again.
        /// </summary>
        static InactiveUsersOperation opi;
        static int TotalUsersNumber;


		/// <summary>
		/// Counts permitted users across the farm and marks the operation's count as calculated.
		/// The result is also kept in TotalUsersNumber.
		/// </summary>
		public static int GetPeople()
		{
			LoggingUtil.WriteTrace(TraceLevel.Info, "Starting GetPeople", Traverse.TraverseTimingSwitch);
            opi = new InactiveUsersOperation();
			string sInListdummy = "";
            TotalUsersNumber = opi.GetTotalPermittedUsers("xcTopHierarchy.FARMGUID", SPAccessC.GetFarmId().ToString(), "", ref sInListdummy);			
			LoggingUtil.WriteTrace(TraceLevel.Info, "Ending GetPeople", Traverse.TraverseTimingSwitch);
            opi.PermittedUsersCalculated = true;
			return TotalUsersNumber;
		}

		/// <summary>
		/// The final status text goes to the progress monitor only when requested. The trace gets a
		/// finished message, or an error saying the run will resume on schedule when the time limit
		/// expired.
		/// </summary>
		private static void WriteFinalStatus(string taskID, Traverse trv, bool writeProgress)
		{
		    string sErrors = trv.DiscoveryFinishedWithErrors ? xcAdminResources.DISCERR : "";
		    string sFinishMessage=GetDiscoveryFinalStatus(trv);

		    if (writeProgress)
		    {
		       trv.ProgMonitor.SetFinalStatus(taskID, sFinishMessage);
		    }
		    if (!DiscoverySingleton.DiscoveryTimeExpired)
		    {
		        if (SPAccessC.isHosted)
		        {
		            LoggingUtil.WriteTrace(TraceLevel.Info, sFinishMessage, LoggingUtil.GeneralTraceSwitch);
		        }
		        else
		        {
		            LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Full Discovery Finished. {0}", sErrors), LoggingUtil.GeneralTraceSwitch);
		        }
		    }
		    else
		    {
		        LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Full Discovery alotted time expired. Full discovery will resume according to schedule. {0}", sErrors), LoggingUtil.GeneralTraceSwitch, 333);
		    }

		}

		/// <summary>
		/// Outside hosted mode the text is the done message plus the error note. Hosted mode
		/// removes periods from the done message, appends the "For" text and the processed site
		/// URL, and leaves out the error note.
		/// </summary>
		public static String GetDiscoveryFinalStatus(Traverse trv)
		{
			string sErrors = trv.DiscoveryFinishedWithErrors ? xcAdminResources.DISCERR : "";

			if (!SPAccessC.isHosted)
			{
				return xcAdminResources.FullDisoveryDone + sErrors;
			}
			return xcAdminResources.FullDisoveryDone.Replace(".", "") + " " + xcAdminResources.For + trv.HostedSiteProcessed;  
		}


		/// <summary>
		/// Discovers one site collection as a partial run. Unless HOSTEDCLIENTRUN is set, the
		/// selection is that site with all its children. Errors go to ProcessException, and the
		/// final status is still written to the job.
		/// </summary>
		public static void FullDiscovery4Sandbox(string SiteId, Traverse trv, xcJobDataContract job)
		{
			string[] discDataBases = new string[] { "xcTopHierarchy" };
			try
            {
                if (!SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
                {
                    trv.selection = new List<PTTreeNode>();
                    PTTreeNode sitenode = SPAccess.GetSelectionNode("SITE", SiteId);
                    sitenode.AllChildren = true;
                    trv.selection.Add(sitenode);
                }

                trv.isPartialDiscovery = true;
				OpFactory.InitializeTraverseOperation("DISCOVERY", trv);
				DiscoveryOperation discovery = (DiscoveryOperation)trv.Operation;
				trv.TraverseFarmbyTypeGuid(SPLevel.FARM, "DISCOVERY", discDataBases, "DISCOVERY", SiteId, "SITE", false);

			}
			catch (Exception e)
			{
				trv.ProcessException(e, "Full Discovery Error, Site ID:" + SiteId);
			}
			WriteFinalStatus(job.TaskID, trv, false);
			job.sStatus = GetDiscoveryFinalStatus(trv);
		}

		/// <summary>
		/// Moves gathered data into the live tables inside one transaction. It deletes replaced
		/// rows (honoring exclusions and partial selections), removes duplicates, inserts from
		/// mirror tables, repairs days, handles hosted admin access and updates the log. Afterwards
		/// the mirrors are cleared. Full non-client runs then refresh analytics, sizes and
		/// statistics.
		/// </summary>
		public static void FinalizeDiscovery(Traverse trv, bool writeProgress, DateTime DiscoveryStart)
		{
			Dictionary<string, object> hshParms = new Dictionary<string, object>();
			Guid FarmId = SPAccessC.GetFarmId();
			hshParms.Add("@FARMGUID", FarmId.ToString());
			DiscoveryOperation discovery = (DiscoveryOperation)trv.Operation;
			hshParms.Add("@@SELECTION", discovery.sSelection);
			hshParms.Add("@@PARTIALSELECTION", discovery.sSelectionXcSite);
			try
			{
				trv.DBManager.BeginTransaction("DISCOVERY");
				trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "INSERT_DAY");
				int rows = 0;
				string dsqExclude = "";
				// Exclusions apply only to full runs that have excluded web applications or URLs.
				// dsqExclude holds both kinds, written in the text of the UPDATE_ANL_ALL_ADD
				// statements.
				bool bExclude = !trv.isPartialDiscovery && (trv.WAPExclude.Count > 0 || trv.URLExclude.Count > 0);
				if (bExclude)
				{
					dsqExclude = ExcludedWAPsWhere(trv, trv.DBManager);
					if (trv.WAPExclude.Count > 0)
					{
						// For the WAPRIGHTS delete, the selection becomes only the default web
						// application clause, " AND xcTopHierarchy.WAPGUID NOT IN (...)", without
						// URLs.
						hshParms["@@SELECTION"] = ExcludedWAPsWhere(trv, trv.DBManager, "", false);
					}
				}
				var sTable = "DELETE_WAPRIGHTS";
				hshParms.Add("@TASKID", trv.taskID);
				rows = trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", sTable, hshParms);
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted " + rows + " records from WAPRIGHTS", Traverse.TraverseTimingSwitch);
				
				
				// @TABLE is added once and then overwritten for each table, because Add would
				// throw on a second insert.
				hshParms.Add("@TABLE", "notable");
				foreach (string arrtable in new string[]{"USERRIGHTS", "WEBPARTS"})
				{
					hshParms["@TABLE"] = arrtable;
					if (bExclude)
					{
						// The exclusion text refers to xcSiteInfo, so it is rewritten to name the
						// current table, USERRIGHTS or WEBPARTS.
						hshParms["@@SELECTION"] = dsqExclude.Replace("xcSiteInfo", arrtable);
					}
					rows = trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "DELETE_ALL", hshParms);

					LoggingUtil.WriteTrace(TraceLevel.Info, "Deleted " + rows + " records from " + arrtable, Traverse.TraverseTimingSwitch);

				}
				if (bExclude)
				{
					// The hierarchy update gets the default web application and URL clauses
					// together.
					hshParms["@@SELECTION"] = ExcludedWAPsWhere(trv, trv.DBManager, "", true);
				}
				trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "UPDATE_TOP_HIERACHY", hshParms);

                // xcSiteInfo and xcTopHierarchy deletes use only the partial selection, not the
                // exclusions.
                hshParms["@@SELECTION"] = discovery.sSelection;
				foreach (string arrtable in new []{"xcSiteInfo"})
				{
					hshParms["@TABLE"] = arrtable;
					rows = trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "DELETE_TODAY", hshParms);
					LoggingUtil.WriteTrace(TraceLevel.Info, "Deleted " + rows + " records from xcSiteInfo", Traverse.TraverseTimingSwitch);
				}
				rows = trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "DSC_DELETE_xcTopHierarchy", hshParms);
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "Deleted " + rows + " records from xcTopHierarchy", Traverse.TraverseTimingSwitch);

				//move data along
				string[] arrTablesWhole = GetDiscoveryTableNames();
				DiscoveryOperation disc = (DiscoveryOperation)trv.Operation;
				var hshInsertParms = new Dictionary<string, object>
                    {
                        {"@FARMGUID", FarmId},
                        {"@TASKID", new Guid(trv.taskID)}
                    };

				//To keep finalization fast, move it into transactional part of Finalization 
				foreach (string arrTable in arrTablesWhole)
				{
					// Duplicates are removed before each insert. The order of
					// GetDiscoveryTableNames is the insertion order.
					CheckForAndDeleteDuplicates(arrTable, trv);

					rows = ExecuteInsert(trv, hshInsertParms, arrTable, "DSC_INSERT_");
					
				}

				// Repairs day and site info rows again after the insert, inside the same
				// transaction.
				disc.RepairDatabase();

				string sCurrentUser = CoreCommon.xc2string(DiscoverySingleton.runningUser);
				if (sCurrentUser == "")
				{
					sCurrentUser = SPAccessC.GetUserName();
				}

				PostProcessForHosted(trv);
				// A full run updates the discovery log row for this start time. A partial run
				// records task info for the selection only.
				if (!trv.isPartialDiscovery)
				{
					Dictionary<string, object> hshSpParms = new Dictionary<string, object>();
					hshSpParms.Add("@UserPerformed", sCurrentUser);
                    hshSpParms.Add("@StartTime", DiscoveryStart);
					hshSpParms.Add("@FARMGUID", SPAccess.getFarmGuid().ToString());
					trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "UPDATE_DISCOVERY_LOG", hshSpParms);
				}
				else
				{
				    Common.SetTaskInfoSelectionOnly(trv, sCurrentUser, "Discovery");
				}

				trv.DBManager.CommitTransaction("DISCOVERY");

			   
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "Finalize Discovery: " + e.ToString(), Traverse.TraverseTimingSwitch, 334);
				// Any failure rolls back the whole transaction and is rethrown, so the live tables
				// stay as they were.
				trv.DBManager.RollbackTransaction("DISCOVERY");
				throw;
			}
			finally
			{
				// DeleteMirrorData adds @TABLE with Add, so the key has to be removed first.
				// Mirrors are kept only when DoNotDeleteMirrorTables is true.
				hshParms.Remove("@TABLE");

                if (!SNames.IsTrue("DoNotDeleteMirrorTables"))
                {
                    DeleteMirrorData(trv.DBManager, hshParms, trv);
                }
                
				// Drops the cached group map that was stored for parallel children.
				xcCache.getStoredCacheObject("Groups4CPAdmins", true);
			}

			// Statistics run after the transaction and only for full runs outside client object
			// model mode. Analytics need the "A" speed option or its implied cases, and sizes need
			// the "S" option with storage not computable through SPAccess.
			if (!trv.isPartialDiscovery && !SPAccessC.isClientOM)
			{
				LoggingUtil.WriteTrace(TraceLevel.Info, "Update statistics", LoggingUtil.GeneralTraceSwitch);			   
			    
				//Parallel operation - Updating totals after all WAP's have been processed.
			    xcSecurity.RunWithElevatedPrivileges(delegate
			    {
			        if (writeProgress)
			        {
			            trv.ProgMonitor.SetStatus(DiscoverySingleton.taskID, xcAdminResources.UPDSTATS + " I");
			        }
			        if (DiscoveryOperation.RunSpeedEnhancement(SPEED_ANALYTICS))
			        {
			            UpdateAllAnalytics(trv);
			        }
			        if (writeProgress)
			        {
			            trv.ProgMonitor.SetStatus(DiscoverySingleton.taskID, xcAdminResources.UPDSTATS + " II");
			        }
			        if (DiscoveryOperation.RunSpeedEnhancement(SPEED_SIZE_CALC) && !SPAccess.CanCalculateStorage(trv.CPSite))
			        {
			            UpdateAllSizes(trv);
			        }
			    });

                if (writeProgress)
                {
					trv.ProgMonitor.SetStatus(DiscoverySingleton.taskID, xcAdminResources.UPDSTATS + " III");
                }

                bool bRemoveLegacySC;
                if (Boolean.TryParse(CoreCommon.getAppSettings("RemoveLegacySC").ToLower(), out bRemoveLegacySC))
				{
                    trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "DELETE_SITEINFO_TABLE", hshParms);
				}

                if (writeProgress) 
                {
					trv.ProgMonitor.SetStatus(DiscoverySingleton.taskID, xcAdminResources.UPDSTATS + " IV");
                }

				// Statistics lists are updated after the size and analytics passes.
				StatsListMethods.UpdateAllStatsLists(true);

				if (!CoreCommon.isPureSP)
				{
					//Phone Home: Post Discovery telemetry
					//Register data fro portbal telemetry reporting
					SPAccessCore.Dashboard.DashboardContainer.GetContainer("").isDataAvailable = false;
					CommonProcessing.Dashboard.GetDashboardDataMethod();
				}
			}
		}

		/// <summary>
		/// The SQL name is the prefix plus the table. For example, "DSC_INSERT_" and "WEBPARTS"
		/// give "DSC_INSERT_WEBPARTS", and MirrorDeltaInsert builds
		/// "DSC_PIGGYBACK_USERRIGHTS_MIRROR". The inserted row count is traced and returned.
		/// </summary>
		private static int ExecuteInsert(Traverse trv, Dictionary<string, object> InsertParms, string sTable,
                                        string initial)
		{
			int insertedRowsCount = 0;
			{
				var sql = trv.DBManager.getSQL("SQL", initial + sTable);
				insertedRowsCount = trv.DBManager.ExecuteSQLWParams("DISCOVERY", sql, InsertParms);
				string sMessage = string.Format("Inserted {0} records into {1}", insertedRowsCount, sTable);
				LoggingUtil.WriteTrace(TraceLevel.Info, sMessage, Traverse.TraverseTimingSwitch);
			}
			return insertedRowsCount;
		}

		/// <summary>
		/// Only USERRIGHTS, WEBPARTS and WAPRIGHTS have duplicate cleanup. Other tables report 0
		/// and nothing is traced.
		/// </summary>
		public static void CheckForAndDeleteDuplicates(string sTable, Traverse trv)
		{
			string sDelDupSQL = "DSC_DEL_DUPS_" + sTable;

			Dictionary<string, object> hshDelParms = new Dictionary<string, object>();
			
            hshDelParms.Add("@TASKID", trv.taskID);
			int i = 0;
			if (sTable == "USERRIGHTS" || sTable == "WEBPARTS" || sTable == "WAPRIGHTS")
			{
				i = trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", sDelDupSQL, hshDelParms);
			}

			if (i > 0)
			{
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "Number of duplicates in " + sTable + " deleted: " + i, xcDataManager.DataSwitch);
			}
		}

        /// <summary>
        /// FinalizeDiscovery walks these names in order for duplicate removal and insertion.
        /// </summary>
        public static string[] GetDiscoveryTableNames()
        {
            return new string[] { "xcTopHierarchy", "xcSiteInfo", "USERRIGHTS", "WEBPARTS", "WAPRIGHTS" };
        }

		internal static int UpdateAnalyticsRecord(string SiteId, string processDate, WebDataManager dbman, decimal hits,
												  decimal users, Guid FarmId, string sAdd)
		{
			
			return UpdateAnalyticsRecord(SiteId, processDate, dbman, hits, users, FarmId, sAdd, false);

		}
		
        /// <summary>
        /// A null site id selects UPDATE_ANL_NO_ACTIVITY, which gets only farm and date. Otherwise
        /// site, hits and users are bound. sAdd is appended to the SQL text, and UpdateAllAnalytics
        /// uses it for the exclusion clause.
        /// </summary>
        internal static int UpdateAnalyticsRecord(string SiteId, string processDate, WebDataManager dbman, decimal hits,
                                                 decimal users, Guid FarmId, string sAdd, bool isWA)
		{
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			
			hshSQLParms.Add("@FARMGUID", FarmId);

           string sSQL = "UPDATE_ANL";

		   if (SiteId == null)
		   {
		       sSQL = "UPDATE_ANL_NO_ACTIVITY";
		   }
            
		   string sqlSP = dbman.getSQL("SQL", sSQL);

			
			// In web analytics mode the @SITEGUID placeholder in the SQL text is replaced with
			// GET_SITEGUID_BY_WAID before the parameter is bound.
			if (SiteId != null)
			{
                //In "WA only" mode we MUST update the Hit Statistics not with the site ID that comes from the database but instead with the real site ID extracted from the "WA ID" in that record
                if (isWA)
                {
                     
                    //Replace the site guid selection parameter with an internal query that reads the real SiteID from the "Web Application ID" logged into the "Site ID" and "can't find Site ID" field.
				    sqlSP = sqlSP.Replace("@SITEGUID", dbman.getSQL("SQL_14", "GET_SITEGUID_BY_WAID"));
                    
                }								
				hshSQLParms.Add("@SITEGUID", new Guid(SiteId));
				hshSQLParms.Add("@HITS", hits);
				hshSQLParms.Add("@USERS", users);
			}
			hshSQLParms.Add("@DATEPASSED", CoreCommon.xcDate2String(processDate));

			return dbman.ExecuteSQLWParams("DISCOVERY", sqlSP + sAdd, hshSQLParms);
		}

        /// <summary>
        /// SIZE is the raw size divided by 1024 and rounded to two decimals, so 1536 becomes 1.5.
        /// SIZERAW keeps the original value.
        /// </summary>
        internal static int UpdateSCSize(Guid SiteId, DateTime processDate, WebDataManager dbman, decimal filecount,
                                         decimal size, Guid FarmId)
		{
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			hshSQLParms.Add("@SITEGUID", SiteId);
			hshSQLParms.Add("@FARMGUID", FarmId);
			hshSQLParms.Add("@SIZE", Math.Round(size / 1024, 2));
            hshSQLParms.Add("@SIZERAW", size);
			hshSQLParms.Add("@FILECOUNT", filecount);
			hshSQLParms.Add("@DATEPASSED", processDate);

			return dbman.ExecuteSQLWParams("DISCOVERY", dbman.getSQL("SQL", "UPDATE_SIZE_SC"), hshSQLParms);
		}

		internal static int UpdateWebSize(Guid SiteId, Guid WebId, WebDataManager dbman, decimal size, Guid FarmId)
		{
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			hshSQLParms.Add("@SITEGUID", SiteId);
			hshSQLParms.Add("@FARMGUID", FarmId);
			hshSQLParms.Add("@SIZE", size);
			hshSQLParms.Add("@WEBGUID", WebId);

			return dbman.ExecuteSQLWParams("DISCOVERY", dbman.getSQL("SQL", "UPDATE_SIZE_WEB"), hshSQLParms);
		}


		/// <summary>
		/// Used when resuming at CUTLEVEL above 1. The saved site collection's list, site and file
		/// counts are copied into the traverse, and the old row is deleted only when one was read.
		/// </summary>
		void GetPreviousSiteInfo(Guid siteId)
		{
			//When there is a cut off for the discovery task, retrieve site collection information from the last discovery task
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			hshSQLParms.Add("@SITEGUID", siteId);
			hshSQLParms.Add("@FARMGUID", SPAccessC.GetFarmId());
			WebDataManager dbMan = trv.DBManager;

			CPSqlDataReader reader = dbMan.GetDatareaderWParms("DISCOVERY", dbMan.getSQL("SQL", "GET_LAST_SITEINFO"),hshSQLParms);
			bool bRetrieved = false;
			if (reader.Read())
			{
				trv.ListCount = (int) CoreCommon.xc2long(reader["ListCount"]);
                trv.SitesCount = (int)CoreCommon.xc2long(reader["SiteCount"]);
				trv.FileCount = (int)CoreCommon.xc2long(reader["FileCount"]);			
				bRetrieved = true; 
			}			

			reader.Close();
			if (bRetrieved)
			{
				dbMan.ExecuteSQLWParams("DISCOVERY", dbMan.getSQL("SQL", "DELETE_LAST_SITEINFO"), hshSQLParms);
			}

		}

		/// <summary>
		/// Negative hit or user counts are stored as zero.
		/// </summary>
		public static void UpdateAnalytics(string SiteId, string processDate, WebDataManager dbman, bool isLoggingConnection)
		{

			decimal[] arrHits;
					
			arrHits = GetActivities(SiteId, processDate, dbman,isLoggingConnection);
				
				
			decimal iTotal = arrHits[0]<decimal.Zero?decimal.Zero:arrHits[0];
			decimal iUsers = arrHits[1]<decimal.Zero?decimal.Zero:arrHits[1];
			UpdateAnalyticsRecord(SiteId, processDate, dbman, iTotal, iUsers, SPAccess.getFarmGuid(), "");

		}

		/// <summary>
		/// Asks for site-level activity with the same date as both report date and process date.
		/// </summary>
		public static decimal[] GetActivities(string SiteId, string processDate, WebDataManager dbman, bool isLoggingConnection)
		{
			//Resolution: Only Get Activity from current site collection: In this case the SP version was not updated prior to calling this method.
			//Logic is required to create database connection in case it was not created: It takes the SSP configuration from the old system.
			DateTime dtStartTime = DateTime.MinValue;
			DateTime dtStartDateActualTime = DateTime.MinValue;
			string sProcessDate = processDate;
		    string sReportDate = processDate;
			return galsaRio.Reports.ReportsCommon.GetActivity("SITE", sReportDate, sProcessDate, SiteId, "", dbman, ref dtStartTime, ref dtStartDateActualTime, isLoggingConnection);					
		}

		public void GetAuditArchivedWAPs()
		{
            AuditArchivedWAPs = Common.GetGuidsList(CoreCommon.getAppSettings("ArchiveAuditLogIncludedWebApplications"), "WAP for audit archiving");        
        }

		public static void DeleteMirrorData(WebDataManager dbMan, Dictionary<string, object> hshParms, Traverse trv)
		{
			hshParms.Add("@TABLE", "notable");
			string[] arrTables = { "USERRIGHTS", "WEBPARTS", "WAPRIGHTS", "xcSiteInfo", "xcTopHierarchy" };
				string sqlName = "DELETE_ALL_MIRROR";
				if (trv.isPartialDiscovery)
				{
					sqlName = "DELETE_ALL_PARTIAL_MIRROR";
					hshParms["@TASKID"] = trv.taskID;
				}
			foreach (string arrTable in arrTables)
			{
				
				hshParms["@TABLE"] = arrTable;
				dbMan.ExecuteSQL("DISCOVERY", "SQL", sqlName, hshParms);
			}

		}

		/// <summary>
		/// Audit entries are kept for web applications listed in AuditArchivedWAPs. AUDITMAXDAYS
		/// that is empty, "0" or not a number also keeps everything. Otherwise entries older than
		/// that many days are deleted, elevated. For example, 30 deletes entries older than 30 days
		/// before today.
		/// </summary>
		public static void DeleteAuditLog(SPSite site, Traverse trv)
		{
		    if (trv != null)
		    {
		        var discOp = trv.Operation as DiscoveryOperation;
		        if (discOp != null)
		        {
		            if (discOp.AuditArchivedWAPs.Contains(site.WebApplication.Id))
		            {
		                return;
		            }
		        }
		    }

		    string sAuditMaxDays = CoreCommon.getAppSettings("AUDITMAXDAYS");
			if (sAuditMaxDays == "" || sAuditMaxDays.Trim() == "0")
			{
				return;
			}
			int iDays = 0;
			if (!Int32.TryParse(sAuditMaxDays, out iDays))
			{
				return;
			}

            xcSecurity.RunWithElevatedPrivileges(delegate
			{
				site.Audit.DeleteEntries(DateTime.Today.AddDays(-1 * iDays));
			});
		}


		/// <summary>
		/// Objects are filtered only while a full run is resuming, that is, not partial and
		/// processingStarted false. Web applications other than the resume one are excluded. Site
		/// collections and webs are excluded until the saved site collection or web sets
		/// processingStarted. Everything after that point is included.
		/// </summary>
		public bool IsObjectIncluded(object o)
		{
			bool bReturn = true;
			var spwa = o as IxcCPWap;
			var iSite = o as IxcCPSite;
			var iWeb = o as IxcCPWeb;
			if (!trv.isPartialDiscovery && !processingStarted)
			{
				if (spwa != null && spwa.Id != WAPGUID)
				{
					bReturn = false;
				}
				else if (spwa != null && spwa.Id == WAPGUID && trv.IsParallelProcessing)
				{
					processingStarted = true;
				}
				else if (iSite != null)
				{
					Guid guid = Guid.Empty;
					if (iSite != null)
						guid = iSite.ID;
					bReturn = false;
					if (guid == SITEGUID)
					{
						// With CUTLEVEL 1, reaching the saved site collection starts processing
						// for the objects that follow. Above 1, its earlier counts are reloaded
						// and it is included.
						if (CUTLEVEL == 1)
						{
							processingStarted = true;
						}
						else if (CUTLEVEL > 1)
						{
							GetPreviousSiteInfo(guid);
							bReturn = true;
						}
					}
				}
				else if (iWeb != null)
				{
					bool bEqual = false;
					string sUrl = "";
					string sGuid = "";
					if (iWeb != null)
					{
						bEqual = (iWeb.GetSiteId() == SITEGUID && iWeb.ID == WEBGUID);
						sUrl = iWeb.Url;
						sGuid = iWeb.ID.ToString();
					}
					// Every web seen while skipping is traced. The saved web starts processing for
					// the objects after it.
					if (bEqual && CUTLEVEL >= 1)
					{
						processingStarted = true;
					}
					LoggingUtil.WriteTrace(TraceLevel.Info, "Discovery: Site  " + sUrl + "; GUID:" + sGuid + " is skipped.", Traverse.TraverseTimingSwitch);

					bReturn = false;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Expires only when a positive limit is set. For example, 120 minutes from a 01:00 start
		/// expires at 03:00.
		/// </summary>
		public void isDiscoveryTimeExpired()
		{

			DiscoverySingleton.DiscoveryTimeExpired = MinutesToRun > 0 && DateTime.Now >= DiscoverySingleton.start.AddMinutes(MinutesToRun);
			if (DiscoverySingleton.DiscoveryTimeExpired)
			{
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "DiscoveryTime expired; MinutesToRun= " + MinutesToRun + ", Now= " + DateTime.Now.ToString() + ", start=" + DiscoverySingleton.start.ToString(), Traverse.TraverseTimingSwitch);
			}
		}


		public bool SkipAddUsers2Wap(SPWebApplication spWap)
		{
			return (spWap.Id == WAPGUID || spWap.Id == WAPGUID_RIGHTS);
		}

		/// <summary>
		/// Probes the discovery lock for 100 ms. When another holder has it, the run's start time
		/// is returned. Because Monitor locks are reentrant, the thread that already holds the lock
		/// gets MinValue.
		/// </summary>
		public static DateTime isDiscoveryRunning()
		{
			if (!Monitor.TryEnter(DiscoverySingleton.Instance, 100))
			{
				return DiscoverySingleton.start;
			}
			Monitor.Exit(DiscoverySingleton.Instance);
			return DateTime.MinValue;
		}

		/// <summary>
		/// ABORTDISCOVERY equal to "true" (any case) makes errors abort parallel discovery.
		/// </summary>
		public static bool AbortDiscovery()
		{

            return CoreCommon.getAppSettings("ABORTDISCOVERY").ToLower() == "true";
        }

		/// <summary>
		/// Returns true when both storage and security are up to date, as computed by ProcessDelta.
		/// </summary>
		public override bool ProcessSiteCollectionReport(IxcCPSite iSite, ref DataRow workRow, SPLevel level)
		{
			return ProcessDelta(iSite);
		}
        /// <summary>
        /// Webs with unique permissions go through the base processing. Inheriting webs copy their
        /// parent web's rights rows under their own web id through SQL instead, so the parent has
        /// to be processed first.
        /// </summary>
        public override void ProcessPermissionsOperations(ref DataRow workRow, IxcCPWeb iWeb, ref List<string> Users2Delete)
        {
			if (ProcessDeltaSecurity)
			{
				if (iWeb.HasUniqueRoleAssignments)
				{
					base.ProcessPermissionsOperations(ref workRow, iWeb, ref Users2Delete);
				}
				else
				{
					try
					{
						IxcCPWeb parentWeb = iWeb.ParentWeb;
						if (parentWeb != null)
						{
							// @WEBGUID is the parent web, whose rows are copied, and @WEBGUIDNEW
							// is the inheriting web that receives them.
							Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
							hshSQLParms.Add("@SITEGUID", iWeb.GetSiteId());
							hshSQLParms.Add("@FARMGUID", SPAccess.getFarmGuid());
							hshSQLParms.Add("@WEBGUID", parentWeb.ID);
							hshSQLParms.Add("@WEBGUIDNEW", iWeb.ID);
							hshSQLParms.Add("@TASKID", trv.taskID);
							WebDataManager dbman = trv.DBManager;


							//Move data from USERRIGHTS to USERRIGHTS_MIRROR
							dbman.ExecuteSQLWParams("DISCOVERY", dbman.getSQL("SQL", "DSC_PIGGYBACK_USERRIGHTS_MIRROR_FROM_UNIQUE"), hshSQLParms);

							// Admin access rows are copied from the parent only outside client
							// object model mode.
							if (!SPAccessC.isClientOM)
							{
								dbman.ExecuteSQLWParams("DISCOVERY", dbman.getSQL("SQL", "UPDATE_ADMIN_ACCESS_FROM_UNIQUE"), hshSQLParms);
								dbman.ExecuteSQLWParams("DISCOVERY", dbman.getSQL("SQL", "INSERT_ADMIN_ACCESS_FROM_UNIQUE"), hshSQLParms);
							}
						}

					}
					catch (Exception e)
					{
						trv.ProcessException(e, "Cannot process users for non-unique site: " + iWeb.Url);
					}
				}
			}
        }

        //Initialize CP Admin Information
		internal override void InitializeCPAdmin(string user)
		{          
            
		    //Do nothing for O365 because all information about permissions comes from the database
		    if (SPAccessC.isHosted)
		    {
		        return;
		    }

		    // Matches a login against a list with VersionCompatible.AreUsersEqual, stopping at the
		    // first equal entry. An empty list gives false.
		    Func<IEnumerable<string>, string, bool> fIsUserFromList = (lusers, luser) =>
		    {
		        bool b = false;
		        foreach (string sUser in lusers)
		        {
		            if (VersionCompatible.AreUsersEqual(sUser, luser))
		            {
		                b = true;
		                break;
		            }
		        }

		        return b;
		    };

		    string sLogin = user.ToLower();
		    bool bIsUser = fIsUserFromList(trv.UserIds.Keys, user);
		    bool bIsGroup = fIsUserFromList(Groups4CPAdmins.Keys, user);


            // Rights are tracked only during discovery with cached CP rights on, and only for
            // known users or groups. The entry is keyed by the de-claimed, lowercased login and
            // created on first sight. For anyone else CPAdmin becomes null.
            if (trv.isDiscovery && calculateCPRights && (bIsUser || bIsGroup))
            {		        
		        string sReturn = string.Empty;
				sLogin = CoreSPCompatible.DeClaimName((SPWeb)null, user).ToLower();
		        if (fIsUserFromList(CPAdmins.Keys, user))
                {
                    CPAdmin = CPAdmins[sLogin];
                }
                else
                {
				    CPAdmin = new CPAdminRights();
                    CPAdmin.login = sLogin;
				    CPAdmins.Add(sLogin, CPAdmin);
                }

            }
            else
            {
                CPAdmin = null;
            }
        }

		
        /// <summary>
        /// Starts a fresh rights calculation: it loads user ids if needed and empties the per-user
        /// rights and both role lists.
        /// </summary>
        internal override void InitializeCPAdminRightsCalculation()
        {
            if (trv.isDiscovery && calculateCPRights)
            {
                if (trv.UserIds == null)
                    trv.GetUsersInfo();

                CPAdmins = new Dictionary<string, CPAdminRights>();
				rights4reader = new List<string>();
				rights4admin = new List<string>();
            }
        }

        /// <summary>
        /// Records role definition names by bit test. A role whose permission mask shares any bit
        /// with the CP user permission counts as admin, and one with ViewPages counts as reader.
        /// Each name is stored once.
        /// </summary>
        internal override void ProcessRoles4CPAdmins(string defName, SPBasePermissions basePerm)
        {
            if (trv.isDiscovery && calculateCPRights)
            {
				if (!rights4admin.Contains(defName) && (basePerm & Common.GetCPUserPermission()) > 0)
				{
					rights4admin.Add(defName);
				}
                if (!rights4reader.Contains(defName) && (basePerm & SPBasePermissions.ViewPages) > 0)
                {
					rights4reader.Add(defName);
                }
            }
        }

        /// <summary>
        /// Flags only change from false to true, so once any of the user's roles grants admin,
        /// later roles cannot remove it.
        /// </summary>
        internal override void CalculateCPRights(string roleDefinitionName)
        {
            if (CPAdmin != null)
            {
                if (!CPAdmin.isAdmin && rights4admin.Contains(roleDefinitionName))
                {
                    CPAdmin.isAdmin = true;
                }
                if (!CPAdmin.isReader && rights4reader.Contains(roleDefinitionName))
                {
                    CPAdmin.isReader = true;
                }
            }
        }
        
        /// <summary>
        /// Reloads user ids, then builds a map from lowercased group name to lowercased member
        /// logins. For example, user "u1" in groups "G1" and "g2" gives g1→[u1] and g2→[u1]. The
        /// same login can appear twice in a group's list if its groups repeat.
        /// </summary>
        internal void initializeCPAdminRights()
        {
			calculateCPRights = CoreCommon.getAppSettings("CALCCPRIGHTS").Trim().ToLower() == "true";
            trv.UserIds = null;
            trv.GetUsersInfo();

            List<string> userGroups = new List<string>();
            foreach (string login in trv.UserIds.Keys)
            {
				userGroups = CoreCommon.GetUserGroups(login, true);
				if (userGroups != null)
				{
					foreach (string g in userGroups)
					{
						string group = g.ToLower();
						List<string> luser = null;
						if (Groups4CPAdmins.ContainsKey(group))
						{
							luser = Groups4CPAdmins[group];
						}
						else
						{
							luser = new List<string>();
							Groups4CPAdmins.Add(group, luser);
						}
						luser.Add(login.ToLower());
					}
				}
            }

            // Parallel children read this map back in InitializeDiscoveryForParallel, and
            // FinalizeDiscovery removes it.
            if (trv.IsParallelProcessing)
            {
                //Keep cache of all groups and their users for future SP2007-related operations.
                xcCache.StoreCacheObject(Groups4CPAdmins, "Groups4CPAdmins");
            }

            //Get precedence permissions between roles
            RelaxedS.GetPermLevel();
        }

        /// <summary>
        /// The URL is lowercased and excluded when it contains any exclusion as a substring. The
        /// exclusions were lowercased in GetExcludedWAPs.
        /// </summary>
        public static bool IsUrlIncluded(string siteurl, Traverse trv)
        {
            siteurl = siteurl.ToLower();
            foreach(string sExcl in trv.URLExclude)
            {
                if (siteurl.IndexOf(sExcl) >= 0)
                {
                    return false;
                }
            }

            return true;
        }

		#region WAP/URL Exclude

		private static string ExcludedWAPsWhere(Traverse trv, WebDataManager dbman)
		{
			return ExcludedWAPsWhere(trv, dbman, "UPDATE_ANL_ALL_ADD", true);

		}

		private static string ExcludedWAPsWhere(Traverse trv, WebDataManager dbman, string sSQLName, bool IncludeURLs)
		{
			string sWhere = "";
            string sSQL;
            int iCount = trv.WAPExclude.Count;
			
			StringBuilder sbURLExlusions;
			if (iCount>0)
			{
				sWhere = GetWxcludedWAPsList(trv, iCount);
                sSQL = " AND xcTopHierarchy.WAPGUID NOT IN (@WAPS)";
                if (!string.IsNullOrEmpty(sSQLName))
                {
                    sSQL = dbman.getSQL("SQL", sSQLName);
                }
				sWhere = sSQL.Replace("@WAPS", sWhere);
			}

			iCount = trv.URLExclude.Count;
			sbURLExlusions = new StringBuilder();
			if (IncludeURLs && iCount>0)
			{

                sSQL = " AND xcTopHierarchy.SITEURL NOT LIKE '%@URL%'";
                if (!string.IsNullOrEmpty(sSQLName))
                {
					sSQL = dbman.getSQL("SQL", sSQLName + "_URL");
                }

				foreach (string sURL in trv.URLExclude)
				{
					sbURLExlusions.Append(sSQL.Replace("@URL", sURL == null ? sURL : sURL.Replace("'", "''")));
				}

				sWhere += sbURLExlusions.ToString();
			}
			return sWhere;
		}

		private static string GetWxcludedWAPsList(Traverse trv, int iCount)
		{
            string[] vals = new string[iCount];
			for (int i = 0; i < iCount; i++)
			{
				vals[i] = "'" + trv.WAPExclude[i].ToString() + "'";
			}

			return string.Join(",",vals);
		}

		/// <summary>
		/// Not used for partial runs. The URL list is lowercased, split on commas and replaces any
		/// previous exclusions. An empty or blank setting keeps the current list.
		/// </summary>
		public static void GetExcludedWAPs(Traverse trv)
		{
			if (trv.isPartialDiscovery)
				return;

			string sexclWaps = CoreCommon.getAppSettings("WAPEXCLUDE");
            trv.WAPExclude = Common.GetGuidsList(sexclWaps, "WAP exculded");

		    string sexclURLs = CoreCommon.getAppSettings("URLEXCLUDE").ToLower();
            if (sexclURLs.Trim() != "")
            {
                trv.URLExclude.Clear();
                trv.URLExclude.AddRange(sexclURLs.Split(','));
            }
		}
		#endregion

		#region Speed Enhancement



		/// <summary>
		/// For each activity database connection, reads site activity for every date in trv.dates
		/// within the last 31 days and writes it per site with the exclusion clause. One date or
		/// database failing is reported, and the loop goes on. Afterwards, no-activity rows are
		/// written for the same dates.
		/// </summary>
		public static void UpdateAllAnalytics(Traverse trv)
		{
			Dictionary<string, string> hshSSP = SPAccess.GetAllSSPConnectionStrings(false);
			string sqlBuildAn ="SSPConnectionForActivity";
			WebDataManager dbMan = trv.DBManager;
			string sqlWAP = ExcludedWAPsWhere(trv, dbMan);

			LoggingUtil.WriteTrace(TraceLevel.Info, "Updating All Analytics.", Traverse.TraverseTimingSwitch);

            string sFile = galsaRio.Reports.ReportsCommon.GetFileByVersion();
			string sFile15 = galsaRio.Reports.ReportsCommon.GetFileByVersion("SQL", false);
			string sql = dbMan.getSQL(sFile, "GET_ALL_SITE_ACTIVITY");

			foreach (string sspId in hshSSP.Keys)
			{
                var sConst = hshSSP[sspId];
				try
				{
					dbMan.OpenConnection(sqlBuildAn, sConst);
					foreach (string sDate in trv.dates)
					{
						// A date counts when it plus 31 days is today or later. On the 10th of a
						// month, for example, a date exactly 31 days back still counts.
						if (DateTime.Parse(sDate).AddDays(31) >= System.DateTime.Today)
						{
							try
							{
								string sqlString = sql;
								// The web analytics query is used when the version is SPV14 or
								// later and the database id starts with "0". SPV14 then binds date
								// ids, and later versions bind adjusted start and end dates.
								bool bIs15 = VersionCompatible.VersionNumber >= SPVersion.SPV14 && sspId.StartsWith("0");
								Dictionary<string, object> hshParms = new Dictionary<string, object>();

								if (bIs15)
								{
									sqlString = dbMan.getSQL(sFile15, "GET_ALL_SITE_ACTIVITY_WA");
                                    if (SPVersion.Version == SPVersion.SPV14)
                                    {
                                        int iDateId = WADetails.GetDateId(DateTime.Parse(sDate));
                                        hshParms.Add("@STARTDATE", iDateId);                                        
                                        hshParms.Add("@ENDDATE", iDateId);                                        
                                    }
                                    else
                                    {
                                        hshParms.Add("@STARTDATE", galsaRio.Reports.ReportsCommon.GetAdjustedStartDate(DateTime.Parse(sDate)));
                                        hshParms.Add("@ENDDATE", galsaRio.Reports.ReportsCommon.GetAdjustedEndDate(DateTime.Parse(sDate)));                                        
                                    }
								}
								else
								{
									// Otherwise the range runs from the date to the next day. From
									// SPV14 on, both ends are converted to UTC and the partition
									// list for the date is placed into the SQL.
									hshParms.Add("@STARTDATE", DateTime.Parse(sDate));
                                    DateTime endDate = DateTime.Parse(sDate);
									if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
									{
										hshParms["@STARTDATE"] = DateTime.Parse(sDate).ToUniversalTime();
                                        endDate = endDate.AddDays(1).ToUniversalTime();
										hshParms.Add("@FARMGUID", SPAccessC.GetFarmId());

                                        sqlString = sql.Replace("@PartitionIds", galsaRio.Reports.ReportsCommon.getPartionsList(DateTime.Parse(sDate), DateTime.Parse(sDate), dbMan, sqlBuildAn));	

									}
									hshParms.Add("@ENDDATE", endDate);
								}

								CPSqlDataReader reader =dbMan.GetDatareaderWParms(sqlBuildAn, sqlString, hshParms);
                            try {
                                while (reader.Read())
                                {
                                    decimal hits, users;
                                    string siteId;
                                    // With SPV15 and web analytics, hits and users come from
                                    // GetActivity2013 over the bound range and the site id from
                                    // ItemUri. Otherwise they come from the Hits, Users and
                                    // SiteGuid columns.
                                    if (SPVersion.Version == SPVersion.SPV15 & bIs15)
                                    {
                                        DateTime[] dates = new DateTime[2];
                                        decimal[] vals = VersionCompatible.GetActivity2013(reader, (DateTime)hshParms["@STARTDATE"], (DateTime)hshParms["@ENDDATE"], dates);
                                        hits = vals[0];
                                        users = vals[1];
                                        siteId = reader["ItemUri"].ToString();
                                    }
                                    else
                                    {
                                        hits = CoreCommon.xc2decimal(reader["Hits"]);
                                        users = CoreCommon.xc2decimal(reader["Users"]);
                                        siteId = reader["SiteGuid"].ToString();
                                    }

                                    // bIs15 is passed as isWA, so UpdateAnalyticsRecord uses the
                                    // site lookup query for those rows.
                                    UpdateAnalyticsRecord(siteId, sDate, dbMan, hits, users, trv.FarmId, sqlWAP, bIs15);

                                }
                            }
                            catch (System.Exception ex)
                            {
                                //Potentially important exceptions should not be ignored. SQL db in PROD mode may suffer exceptions due to lock escalation caused by analytics + other traffic to the database.
                                throw ex;
                            }
                            finally
                            {
                            if (dbMan != null)
                            {
                                dbMan.WriteEndTime();
                            }

                            if (reader != null)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                            reader = null;
                            }
								LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Updated Analytics for  SSP: {0} for the date {1}", sspId, sDate), Traverse.TraverseTimingSwitch);
							}
							catch (Exception e)
							{
								trv.ProcessException(e, string.Format("Error Updating Analytics for  SSP: {0} for the date {1}", sspId, sDate));
							}
						}

					}
				}
				catch (Exception e)
				{
					trv.ProcessException(e, string.Format("Error updating analytics from SSP: {0}", sspId));
				}
				finally
				{
					if (dbMan != null)
					{
						dbMan.CloseConnectionIfExists(sqlBuildAn);
					}
				}
			}
			//update no activity sites
			try
			{
				foreach (string sDate in trv.dates)
				{
					if (DateTime.Parse(sDate).AddDays(31) >= System.DateTime.Today)
					{
						// A null site id selects the no-activity statement for each recent date.
						UpdateAnalyticsRecord(null, sDate, dbMan, decimal.Zero, decimal.Zero, trv.FarmId, sqlWAP);
					}
				}
			}
			catch (Exception e)
			{
				trv.ProcessException(e, "Error updating analytics with no activity ");
			}
		}

		public static string GetWebSizesSQL(WebDataManager dbman)
        {
            string sFile = galsaRio.Reports.ReportsCommon.GetFileByVersion("SQL_Reports", false);
			string sGetSizeSQL = dbman.getSQL(sFile, "GET_WEBS_SIZES");

            //Verify whether SQL needs to be changed based on the SharePoint version.
            string sWinningEnd = "where SiteId=@SiteId";
            string sLosersEnd = "where SiteId=@SiteId and W.Id=@WebId";

            if (SPVersion.Version == SPVersion.SPV14 && sGetSizeSQL.EndsWith(sWinningEnd)) //SP2010
            {
                return sGetSizeSQL.Replace(sWinningEnd, " order by SiteId");
            }
            if (SPVersion.Version > SPVersion.SPV14 && sGetSizeSQL.EndsWith(sLosersEnd)) //Recent SP
            {
                return sGetSizeSQL.Replace(sLosersEnd, " order by SiteId");
            }

            string strErrorMessage = string.Format("UpdateAllSizes: SQL statement GET_WEBS_SIZES in {0} is corrupted - don't have {1} , note: Is is not supported por SP2007", sFile, sGetSizeSQL);

            if (!string.IsNullOrEmpty(strErrorMessage))
            {
                throw new ControlPointException(strErrorMessage);
            }

            return sGetSizeSQL;
        }

		/// <summary>
		/// For each configured, non-admin, non-excluded web application and each content database,
		/// writes every web's size, then sums files and sizes per site collection. This relies on
		/// the query returning rows grouped by SiteId. A database without a connection string is
		/// skipped, and one failing database is reported without stopping the rest.
		/// </summary>
		internal static void UpdateAllSizes(Traverse trv)
		{
			LoggingUtil.WriteTrace(TraceLevel.Info, "Updating All Sizes.", Traverse.TraverseTimingSwitch);
			const string CONNECTION = "ConnectionForSizes";
			WebDataManager dbman = trv.DBManager;

			string sGetSizeSQL = GetWebSizesSQL(dbman);
			Dictionary<string, object> hshParams = null;
			foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
			{
				if (!wa.IsAdministrationWebApplication && SPAccessC.IsWebAppConfigured(wa) && !trv.WAPExclude.Contains(wa.Id))
				{
					foreach (SPContentDatabase db in wa.ContentDatabases)
					{
                        try
                        {
                            string connectionString = db.DatabaseConnectionString;
                            if (connectionString == null)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Content database: {0} error:{1}", db.DisplayName,"Connection String is null") , Traverse.TraverseTimingSwitch);
                                continue;
                            }

                            dbman.OpenConnection(CONNECTION, connectionString);
                            CPSqlDataReader reader = dbman.GetDatareaderWParms(CONNECTION, sGetSizeSQL, hshParams);
                        try {
                            Guid LastSite = Guid.Empty;
                            decimal total = decimal.Zero;
                            decimal fileCount = decimal.Zero;
                            decimal lastRowSize = decimal.Zero;
                            decimal rowsize;

                            while (reader.Read())
                            {
                                lastRowSize = CoreCommon.xc2decimal(reader["Files"]);
                                rowsize = CoreCommon.xc2decimal(reader["TotalSize"]);
                                Guid CurrSite = (Guid)reader["SiteId"];
                                UpdateWebSize(CurrSite, (Guid)reader["Id"], dbman, rowsize, trv.FarmId);
                                // Rows (S1, 10 files, 100), (S1, 5, 50), (S2, 2, 20) give S1 with
                                // 15 files and 150 when S2 starts, and S2 with 2 and 20 after the
                                // loop. A site collection whose summed file count is zero gets no
                                // size row.
                                if (LastSite != CurrSite)
                                {
                                    if (fileCount != decimal.Zero)
                                    {
                                        UpdateSCSize(LastSite, DateTime.Today, dbman, fileCount, total, trv.FarmId);
                                    }
                                    fileCount = lastRowSize;
                                    total = rowsize;
                                    LastSite = CurrSite;
                                }
                                else
                                {
                                    fileCount += lastRowSize;
                                    total += rowsize;
                                }
                            }
                            if (fileCount != decimal.Zero)
                            {
                                UpdateSCSize(LastSite, DateTime.Today, dbman, fileCount, total, trv.FarmId);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            //Potentially important exceptions should not be ignored. SQL db in PROD mode may suffer exceptions due to lock escalation caused by sizes + other traffic to the database.
                            throw ex;
                        }
                        finally
                        {
                            if (dbman != null)
                            {
                                dbman.WriteEndTime();
                            }

                            if (reader != null && !reader.IsClosed)
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                            reader = null;
                        }
                            
                        }
                        catch (Exception e)
                        {
                            trv.ProcessException(e, "Error updating sizes for content database: " + db.DisplayName);
                        }
                        finally
                        {
                            if (dbman != null)
                            {
                                try
                                {
                                    dbman.CloseConnectionIfExists(CONNECTION);
                                }
                                catch (Exception e)
                                {
                                    LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Content database: {0} error:{1}", db.DisplayName, e.Message), Traverse.TraverseTimingSwitch);
                                }
                            }
                        }
					}
				}
			}
		}




        /// <summary>
        /// A letter is on when it appears in SPEEDDISCOVERY. "A" is also on when delta processing
        /// is on or when MaxParallelProcs is above 1. For example, an empty setting with
        /// MaxParallelProcs "4" still enables analytics.
        /// </summary>
        public static bool RunSpeedEnhancement(string letter)
        {
			if (CoreCommon.getAppSettings("SPEEDDISCOVERY").IndexOf(letter) >= 0)
			{
				return true;
			}
		    if (letter == SPEED_ANALYTICS)
		    {
			    if (RunSpeedEnhancement(RUN_DELTA))
			    {
				    return true;
			    }
			    string sMaxProcs = CoreCommon.getAppSettings("MaxParallelProcs");
			    int iMaxProcs = 0;
			    if (!int.TryParse(sMaxProcs, out iMaxProcs))
			    {
				    iMaxProcs = 0;
			    }
			    if (iMaxProcs > 1)
			    {
				    return true;
			    }
		    }
		    return false;
        }
        #endregion


        #region Delta Processing

        public bool ProcessDelta(IxcCPSite site)
        {

            // No delta decision is made, and the flags stay as they are, when delta is off, when
            // the run is partial without "PD", or in client object model mode.
            if (!RunSpeedEnhancement(RUN_DELTA) || (!RunSpeedEnhancement(RUN_DELTA_PARTIAL) && trv.isPartialDiscovery) || SPAccessC.isClientOM)
            {
                return false;
            }

            bool isWebLevel = false;
            // Parallel children working on a single web keep the flags that were set for their
            // site collection.
            if (trv.IsWithinParallelProcess && trv.selection.Count >= 1)
			{				
				if (trv.selection[0].type == SPLevel.WEB.ToString())
				{
					isWebLevel = true;
				}
			}
			if (!isWebLevel) 
			{
                // A site collection that was never discovered gets MinValue, so every modified
                // date compares as newer and everything is refreshed.
                DateTime dtDiscTime = GetLastDiscoveryTime4SC(site.ID);
                ProcessSiteStorage = true;
                //Step 1: Delta processing
                //This is easy because SP exposes information about the last time a web/site was modified.
                ProcessDeltaStorage = (site.LastContentModifiedDate >= dtDiscTime);
                Dictionary<string, object> hshInsertParms = new Dictionary<string, object>
                                                                {
                                                                    {"@FARMGUID", SPAccessC.GetFarmId()},
                                                                    {"@SITEGUID", site.ID},
                                                                    {"@TASKID", new Guid(trv.taskID)}
                                                                };
                // Unchanged content: site info, hierarchy and, unless web parts are excluded, web
                // parts rows are copied forward into the mirror tables, and site storage is not
                // gathered.
                if (!ProcessDeltaStorage)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Site Collection {0}: security is up to date.",site.Url),Traverse.TraverseTimingSwitch);

                    ProcessSiteStorage = false;
                    MirrorDeltaInsert(hshInsertParms, "xcSiteInfo_MIRROR");
                    MirrorDeltaInsert(hshInsertParms, "xcTopHierarchy_MIRROR");
                    if (!SNames.IsTrue("EXCLUDEWEBPARTS"))
                    {
                        MirrorDeltaInsert(hshInsertParms, "WEBPARTS_MIRROR");                        
                    }
                }

                // Security needs refreshing when the CP configuration site's security changed
                // since the last run (unless option "R" is set) or when this site collection's
                // security changed. Otherwise the old USERRIGHTS rows are copied forward.
                ProcessDeltaSecurity = false;                
                if (!DiscoveryOperation.RunSpeedEnhancement(IGNORE_CP_RIGHTS_CHANGES))
                {
                    IxcCPWeb webConfigSite = SPAccessC.GetCPConfigurationSite();
                    if (webConfigSite != null && webConfigSite.Site.LastSecurityModifiedDate >= dtDiscTime)
                    {
                        ProcessDeltaSecurity = true;
                    }
                }


                ProcessDeltaSecurity = ProcessDeltaSecurity || (site.LastSecurityModifiedDate >= dtDiscTime);
                if (!ProcessDeltaSecurity)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Site Collection {0}: security is up to date.",site.Url), Traverse.TraverseTimingSwitch);
                    MirrorDeltaInsert(hshInsertParms, "USERRIGHTS_MIRROR");
                }
			}
			// Example: with the last discovery at 05:00, content modified at 04:00 and security
			// modified at 06:00, storage is copied forward, security is rediscovered, and the
			// method returns false.
			bool bStorageUpToDate = !ProcessDeltaStorage;
			bool bSecurityUpToDate = !ProcessDeltaSecurity;

			LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Site Collection '{0}': Delta Process ,  There are Not new Activities:  {1}.", site.Url, bStorageUpToDate), Traverse.TraverseTimingSwitch);
			LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Site Collection '{0}': Delta Process ,  There are Not new security Settings:  {1}.", site.Url, bSecurityUpToDate), Traverse.TraverseTimingSwitch);
			bool IsLastData = bStorageUpToDate && bSecurityUpToDate;
			LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Site Collection '{0}': Allow Get New Information : {1}.", site.Url, !IsLastData), Traverse.TraverseTimingSwitch);
			return IsLastData;
        }

        /// <summary>
        /// This function returns the last discovery time for the Site Collection.
        /// </summary>
		public DateTime GetLastDiscoveryTime4SC(Guid SiteId)
		{
			Dictionary<string, object> hshSQLParms = new Dictionary<string, object>();
			hshSQLParms.Add("@FARMGUID", SPAccessC.GetFarmId());
			hshSQLParms.Add("@SITEGUID", SiteId);
			CPSqlDataReader reader = null;
			DateTime dValue = DateTime.MinValue;
			try
			{
				 reader = trv.DBManager.GetDatareaderWParms("DISCOVERY", trv.DBManager.getSQL("SQL", "LAST_DISCOVERY_FOR_SITE"), hshSQLParms);
				if (reader.Read())
				{
				    if (reader[0] is DBNull)
				    {
                        dValue = DateTime.MinValue;
				    }
				    else
				    {
					    dValue = reader.GetDateTime(0);
				    }
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			// MinValue is used when no row or a null value comes back. The value is converted to
			// UTC before ProcessDelta compares it with the site collection's modified dates.
			return dValue.ToUniversalTime();
		}

		private int MirrorDeltaInsert(Dictionary<string, object> InsertParms, string sTable)
		{
			return ExecuteInsert(trv, InsertParms, sTable, "DSC_PIGGYBACK_");		
		}

        #endregion


        #region Parallel Processing Support

        /// <summary>
        /// Prepares a parallel child traverse. It opens the admin connection, creates the
        /// operation, reads CALCCPRIGHTS and the cached group map, turns resume filtering off,
        /// loads exclusions, and sets the current site collection from the first selection node.
        /// </summary>
        public static void InitializeDiscoveryForParallel(Traverse tv)
        {
            tv.isDiscovery = true;
            tv.isAction = true;         
            tv.AbortDiscoveryOnError = AbortDiscovery();


            CommonC.OpenAdminConnection("DISCOVERY", tv.DBManager);
            OpFactory.InitializeTraverseOperation("DISCOVERY", tv);

            var disc = tv.Operation as DiscoveryOperation;
            //Part 1: Finalizing and Preparing Groups for CP Rights
            disc.calculateCPRights = CoreCommon.getAppSettings("CALCCPRIGHTS").Trim().ToLower() =="true";
            // Reads the group map stored by initializeCPAdminRights in the parent. The cast yields
            // null when no map was stored.
            disc.Groups4CPAdmins = (Dictionary<string, List<string>>)xcCache.getStoredCacheObject("Groups4CPAdmins");
            //Part 2: Finalize some WAP-Specific members
            disc.processingStarted = true;
            GetExcludedWAPs(tv);

            //Part 3: UnfinishedSCs
            if (tv.selection != null && tv.selection.Count > 0)
            {
                disc.CurrentSiteGuid = tv.selection[0].SITEGUID;
                // Processed webs are loaded only for a site selection in the resume web
                // application whose site collection is in the unfinished list.
                if (tv.selection[0].type == SPLevel.SITE.ToString() && tv.selection[0].WAPGUID == WAPGUID)
                {
                    if (disc.UnfinishedSCs.Contains(disc.CurrentSiteGuid))
                    {
                        disc.ProcessedWebs = GetProcessedWebs(tv, disc.CurrentSiteGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Clears this site collection's processed-web cache entry through the null setter path.
        /// </summary>
        public void FinalizeDiscoveryForParallelSC()
        {
            ProcessedWebs = null;        
        }

         public void FinalizeDiscoveryForParallelWAP()
         {
             FinishedSCs = null;
             UnfinishedSCs = null;
         }

        /// <summary>
        /// Site collections of the current task that are listed as unfinished, read through
        /// GET_UNFINISHED_SCS.
        /// </summary>
        private static List<Guid> GetUnfinishedSCs(Traverse trv)
        {
            List<Guid> SiteGuidList = new List<Guid>();
            Dictionary<string, object> hshSelectParms = new Dictionary<string, object>
                                                            {
                                                                {"@TASKID", new Guid(trv.taskID)},
                                                            };
            GetListofDBGuids(trv, SiteGuidList, hshSelectParms, "GET_UNFINISHED_SCS", "SITEGUID");

            return SiteGuidList;
        }

       private static List<Guid> GetProcessedWebs(Traverse trv, Guid SiteGuid)
        {

            List<Guid> WebGuids = new List<Guid>();
            Dictionary<string, object> hshSelectParms = new Dictionary<string, object>
                                                            {
                                                                {"@TASKID", new Guid(trv.taskID)},
                                                                {"@SITEGUID", SiteGuid}
                                                            };
            GetListofDBGuids(trv, WebGuids, hshSelectParms, "GET_PROCESSED_WEBS", "WEBGUID");

            return WebGuids;
        }

        private static List<Guid> GetFinishedSCs(Traverse trv, Guid WAPGuid)
        {

            List<Guid> SiteGuidList = new List<Guid>();
            Dictionary<string, object> hshSelectParms = new Dictionary<string, object>
                                                            {
                                                                {"@TASKID", new Guid(trv.taskID)},
                                                                {"@WAPGUID", WAPGuid}
                                                            };
            GetListofDBGuids(trv, SiteGuidList, hshSelectParms, "GET_FINISHED_SCS", "SITEGUID");

            return SiteGuidList;
        }
        
        /// <summary>
        /// Queries run under a 300 ms lock on the shared database manager. When the lock is not
        /// obtained in time, the list is returned unchanged, usually empty, and no error is raised.
        /// </summary>
        private static void GetListofDBGuids(Traverse trv, List<Guid> GuidList, Dictionary<string, object> hshParms, string sSQLName, string sColumnName)
        {
            CPSqlDataReader reader = null;
            //To avoid exceptions, batch all database queries of the child tasks
            if (Monitor.TryEnter(trv.DBManager, 300))
            {			
                try
                {
                    string sql = trv.DBManager.getSQL("SQL", sSQLName);
                    reader = trv.DBManager.GetDatareaderWParms("DISCOVERY", sql, hshParms);
                    while (reader.Read())
                    {
                        GuidList.Add((Guid) reader[sColumnName]);
                    }                    
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    Monitor.Exit(trv.DBManager);
                }
            }
        }
        #endregion

        #region WAP Discovery & Protocol Actions Support

        /// <summary>
        /// Only the resume web application is checked. A site collection call is skipped when the
        /// site collection is finished. A web call is skipped when its site collection is
        /// unfinished and the web is already in the processed list.
        /// </summary>
        internal bool WasObjectProcessed(IxcCPWeb iWeb, bool isWeb)
        {
            if (iWeb.Site.WebApplication.Id != WAPGUID)
            {
                return false;
            }

            if (!isWeb && FinishedSCs.Contains(iWeb.Site.ID))
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Discovery: Site Collection {0}; GUID: {1} is skipped.", iWeb.Url, iWeb.Site.ID), Traverse.TraverseTimingSwitch);
                return true;
            }


            if (isWeb  && UnfinishedSCs.Contains(iWeb.Site.ID) && ProcessedWebs.Contains(iWeb.ID))
            {
                LoggingUtil.WriteTrace(TraceLevel.Info, string.Format("Discovery: Site {0}; GUID: {1} is skipped.", iWeb.Url, iWeb.Site.ID), Traverse.TraverseTimingSwitch);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The web's custom properties are stored as XML of a CustomPropertiesData list. They are
        /// deserialized and stored through SetCustomProperties with farm, web and site ids. A web
        /// without the property is left alone.
        /// </summary>
        public static void RedoCustomProperties(IxcCPWeb iWeb)
        {
            object customProperties = iWeb.AllProperties(OperationBase.CustomPropertiesPropertyName);
            if (customProperties == null)
            {
                return;
            }
            var ss = new System.Xml.Serialization.XmlSerializer(typeof (List<CustomPropertiesData>));
            var sr = new System.IO.StringReader(customProperties.ToString());
            var lCustPropsList = (List<CustomPropertiesData>) ss.Deserialize(sr);
            VersionCompatible.SetCustomProperties(SPAccess.getFarmGuid(), iWeb.ID, iWeb.Site.ID, lCustPropsList);
        }

        #endregion

        #region Azure - Telemetry

        public static void RecordUsers()
        {
            //Required to comply with privacy policy
            if (!Meter.Telemetry.OptIn)
                return;
                       
            // Client object model mode reuses the cached permitted-user total and reports the
            // active count as "N/A". Other modes compute both totals, and a failure there ends the
            // call after tracing.
            int iTotalUsers;
            int calcActive = 0;
            string sActive = "N/A";
            if (SPAccessC.isClientOM)
            {
                if (opi == null)
                {
                    opi = new InactiveUsersOperation();
                    string sInListdummy = "";
                    TotalUsersNumber = opi.GetTotalPermittedUsers("xcTopHierarchy.FARMGUID", SPAccessC.GetFarmId().ToString(), "", ref sInListdummy);
                }
                iTotalUsers = TotalUsersNumber;


            }
            else
            {
                try
                {
                     galsaRio.Reports.ReportsCommon.CalculateUsersTotal("FARM", SPAccessC.GetFarmId().ToString(), "", 0, out iTotalUsers, out calcActive, opi);
                    sActive = calcActive.ToString();
                }
                catch (Exception exp)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Cannot calculate users totals: {0}",exp.ToString()), Traverse.TraverseTimingSwitch);
                    return;
                }
            }

            try
            {
                Dictionary<string,string> addlInfo = new Dictionary<string, string>();
                addlInfo.Add("Permitted Users Total", iTotalUsers.ToString());
                addlInfo.Add("Active Users Total", sActive);
                addlInfo.Add("DiscoveryEnabled", CoreCommon.isDiscoveryEnabled.ToString());
                CoreCommon.PhoneHomeInfo("UsersTelemetry", "Total Users, permitted and active in 30 days", SPAccessC.GetUserName(), addlInfo);
            }
            catch (Exception exp)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Cannoct write users totals telemetry: {0}", exp.ToString()), Traverse.TraverseTimingSwitch);
                return;
            }
        }

        //Special logic for Hosted client - Update Security & bring the site URL after Security.
        private static void PostProcessForHosted(Traverse trv)
        {
            // Runs during every finalization, inside its transaction. Business admin users and
            // per-group members are read elevated, and a failure there leaves both lists empty.
            // The lists then update user rights and admin access, followed by the general admin
            // access updates.
            Dictionary<string, object> hshInsertParms = new Dictionary<string, object>();
            string sFarmGuid = SPAccessC.GetFarmId().ToString();


            List<string> BusinessAdmins = new List<string>();
            Dictionary<string, List<string> > BAADGroupsAndUsers = new Dictionary<string, List<string>>();

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    BusinessAdmins = RelaxedS.GetCPBAUserList();
                    BAADGroupsAndUsers = RelaxedS.GetCPBAADGroupUserList();
                }
                catch (Exception excp)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Exception Raised getting BA group users: {0} \n {1}", excp.Message, excp.StackTrace), LoggingUtil.GeneralTraceSwitch);
                }
            });

            //Update the admin access of members from CP Admin Group for BA groups.
            if (BusinessAdmins.Count > 0)
            {
                // The logins become one SQL list of N-prefixed literals with single quotes
                // doubled. For example, a and o'b give N'a',N'o''b'. Doubled backslashes are then
                // collapsed to single ones.
                string sLoginList = "N'" + string.Join("',N'", BusinessAdmins.ConvertAll(u => u == null ? u : u.Replace("'", "''")).ToArray()) + "'";
                hshInsertParms = new Dictionary<string, object>();
                hshInsertParms.Add("@FARMGUID", sFarmGuid);
                hshInsertParms.Add("@USER_LIST", sLoginList.Replace("\\\\", "\\"));
                trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "UPDATE_USERRIGHTS_FOR_BA", hshInsertParms);
            }

            if (BAADGroupsAndUsers.Count > 0)
            {
                foreach(KeyValuePair<string, List<string>> adgroup in BAADGroupsAndUsers)
                {
                    string sADGroup = adgroup.Key;
                    string sLoginList =  "N'" + string.Join("',N'", adgroup.Value.ConvertAll(u => u == null ? u : u.Replace("'", "''")).ToArray()) + "'";

                    hshInsertParms = new Dictionary<string, object>();
                    hshInsertParms.Add("@FARMGUID", sFarmGuid);
                    hshInsertParms.Add("@ADGROUP", sADGroup.Replace("\\\\", "\\"));
                    hshInsertParms.Add("@USER_LIST", sLoginList.Replace("\\\\", "\\"));
                    trv.DBManager.ExecuteSQL("DISCOVERY", "SQL", "UPDATE_ADMIN_ACCESS_FOR_BA_MEMBERS", hshInsertParms);
                }

            }

            //Update the admin access of every single member 
            hshInsertParms = new Dictionary<string, object>();
            // These three statements always run, whether or not any business admins were found.
            hshInsertParms.Add("@FARMGUID", sFarmGuid);
            trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "UPDATE_ADMIN_ACCESS_4H", hshInsertParms);
            trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "UPDATE_ADMIN_NO_ACCESS_4H", hshInsertParms);
            trv.DBManager.ExecuteSQLWParams("DISCOVERY", "SQL", "INSERT_ADMIN_ACCESS_4H", hshInsertParms);
        }


        /// <summary>
        /// The first table of the data set is copied into a freshly initialized, emptied table of
        /// the same name and written in one update.
        /// </summary>
        public static void WriteDiscoveryTables4HostedClient(DataSet ds, Traverse trv4Dsc)
        {
            DataTable dtSource = ds.Tables[0];
            DataTable dtTarget = trv4Dsc.InitializeDataTable(dtSource.TableName);
            dtTarget.Clear();

            VersionCompatible.TransferRows(dtSource, dtTarget);
            trv4Dsc.DBManager.UpdateDataTable(dtTarget);
        }
		#endregion

		#region Delegates

		/// <summary>
		/// Returns true on success. FullDiscovery stores the negated result as "finished with
		/// errors".
		/// </summary>
		public delegate bool RunDiscovery4HostedDelegate(bool isFromScheduler, string sCurrentUser, List<PTTreeNode> selection, string taskID);
		public delegate void TaskRun(string TaskId, HttpContext context);
	    public static RunDiscovery4HostedDelegate RunDiscovery4HostedMethod;
		#endregion
		/// <summary>
		/// Checked before finalization. When it is true, FullDiscovery skips finalization.
		/// </summary>
		public bool isThreadAborting = false;

        /// <summary>
        /// Minutes allowed for a run. −1 or 0 means no limit, since isDiscoveryTimeExpired needs a
        /// positive value.
        /// </summary>
        public static int MinutesToRun = -1;

	    /// <summary>
	    /// The failed-site list per task is created and cached on the first failure and appended to
	    /// afterwards. The same site can appear more than once.
	    /// </summary>
	    public static void SetFailedSiteId(string TaskID, Guid SiteId)
	    {
			List<Guid> failedSites = GetFailedSites(TaskID, false);
			if (failedSites == null)
			{
				failedSites = new List<Guid>();
				xcCache.StoreCacheObject(failedSites, TaskID + "FailedSites");
			}
			failedSites.Add(SiteId);	        
	    }

	    public static List<Guid> GetFailedSites(string TaskID, bool remove)
	    {
			return (List<Guid>)xcCache.getStoredCacheObject(TaskID + "FailedSites", remove);
		}
	}
}
