/*
 * Supplies the report pages with DataTables and DataSets: farm feature lists, usage activity
 * figures, task and scheduled-job audit rows, project assignments, dropdown and date-picker lists,
 * server disk data read over WMI, and traversal results. Most database methods open an admin
 * connection, fetch a named query text, add parameters or hand-built WHERE fragments, run it and
 * close the connection before returning. Report queries are capped with SET ROWCOUNT at the
 * configured limit plus one, so a table that reaches the limit can be marked as cut off with a
 * '-1' value. Many public methods first set the thread culture from a culture string, so resource
 * labels and date text follow the caller's settings. State that outlives a call sits in a cache:
 * the Columns.xml column definitions loaded once by createColumns, and the orphaned-user list
 * stored after an '@GHOST@' traversal.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Linq;
using System.Data;
using Belvovan.Datalayer;
using System.Management;
using Microsoft.SharePoint.Workflow;
using System.Text;
using Microsoft.SharePoint.Client;
using System.Xml;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Diagnostics;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using galsaRio.Logic;

#endregion

namespace galsaRio.Reports
{
	/// <summary>
	/// Every member is static, so the class serves as a function library and holds no per-instance
	/// state.
	/// </summary>
	public class ReportsCommon
	{
		/// <summary>
		/// Code value meaning 'no filter'. It is the first value of several dropdown lists, is
		/// written into the first row of the site definitions table, and is used as a column name
		/// in GetReportSelection.
		/// </summary>
		public const string WEB_TEMPLATE_CODE_ALL = "All";
		public static System.Diagnostics.TraceSwitch SPAccessSwitch = new System.Diagnostics.TraceSwitch("SPAccessSwitch", "SP Access Switch");

		#region Features

		/// <summary>
		/// Fills the table with the farm's feature definitions of the given scope
		/// </summary>
		public static void GetFarmFeatureDefinitions(SPFeatureScope scope, System.Globalization.CultureInfo culture,
																								bool bShowHidden, ref DataTable dt, galsaRio.Logic.Traverse trv)
		{
			// Adds one row per feature definition that passes every filter: matching scope,
			// visible unless bShowHidden, and on versions other than SPV12 not flagged
			// AutoActivateInCentralAdmin. Rows are added through AddNextFeatureToList, which also
			// drops repeated display names. dt must not already hold these columns, because adding
			// a column name that already exists throws.
			SPFarm farm = Belvovan.SPAccessCore.SPAccessC.GetFarm();
			// Display names already added. AddNextFeatureToList reads and extends this list
			// through ref, so a repeated name is caught across iterations.
			List<string> lstKeys = new List<string>();
			string displayName = "";
			try
			{
				createColumns(new String[] { "DisplayName", "Status", "FeatureDescription", "Hidden", "ID" }, dt);
				dt.Columns.Add("HiddenB", typeof(Boolean));
				foreach (var featureDef in farm.FeatureDefinitions)
				{
					// Per-feature try: a definition whose properties throw is logged and skipped,
					// and the remaining definitions are still listed.
					try
					{
                        displayName = featureDef.DisplayName.ToString();
                        if (featureDef.Scope == scope)
                        {
							if (bShowHidden || (!bShowHidden && !featureDef.Hidden))
							{
								// On SPV12 every definition passes this test. On other versions,
								// features flagged AutoActivateInCentralAdmin are left out.
								if (VersionCompatible.VersionNumber == SPVersion.SPV12 || !featureDef.AutoActivateInCentralAdmin)
								{
									// On SPV12 one feature is skipped by name, compared
									// case-insensitively under the current culture.
									if (SPVersion.Version == SPVersion.SPV12 && string.Compare(displayName, "ControlPointSiteAdminPermsMgtMenu", StringComparison.CurrentCultureIgnoreCase) == 0)
									{
										continue;
									}
									AddNextFeatureToList(scope, culture, featureDef, ref lstKeys, ref displayName, ref dt);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Traverse.LogException(ex, "GetFarmFeatureDefinitions: enumerate features failure:");
					}
				}
			}
			catch (Exception ex)
			{
				Traverse.LogException(ex, "GetFarmFeatureDefinitions ");
			}

		}

		internal static void AddNextFeatureToList(SPFeatureScope scope, System.Globalization.CultureInfo culture, SPFeatureDefinition featureDef, 
																				ref List<string> lstKeys, ref string displayName, ref DataTable dt)
		{
			try
			{
				// Fills a new row from the definition, writes its display name back through the
				// ref parameter, and adds the row only when that name is not yet in lstKeys.
				// Example: two definitions both titled 'Publishing' give one row, the first one
				// seen.
				DataRow row = dt.NewRow();
				// gets some values in the datarow itself
				if (!FeatureDefinitionNameDesc(featureDef, culture, ref row))
				{
					// Unable to get a useful value... just drop this feature from the list being returned
					return;
				}
				// HiddenB is the Boolean twin of Hidden. The lowercase 'true'/'false' text is
				// converted by the column type when it is assigned.
				row["HiddenB"] = row["Hidden"].ToString();
				row["ID"] = row["ID"].ToString();

				displayName = row["DisplayName"].ToString();
				// A null or empty key list means nothing has been added yet. The row goes in and a
				// fresh list is created, which the caller then sees through ref.
				if ((lstKeys == null) || (lstKeys.Count == 0))
				{
					dt.Rows.Add(row);
					lstKeys = new List<string>();
					lstKeys.Add(displayName);
				}
				else
				{
					if (!lstKeys.Contains(displayName))
					{
						dt.Rows.Add(row);
						lstKeys.Add(displayName);
					}
				}
			}
			catch (Exception ex)
			{
				Traverse.LogException(ex, "AddNextFeatureToList fail:");
			}
		}

		public static Boolean FeatureDefinitionNameDesc(SPFeatureDefinition featureDef, System.Globalization.CultureInfo culture, ref DataRow row)
		{
			// Returns true only when every column was filled from the definition. On false,
			// AddNextFeatureToList discards the row.
			Boolean retval = false;
			string featureDispName = featureDef.DisplayName.ToString();
			try
			{
				// When the title resource cannot be resolved for the culture, the result starts
				// with '$Resources'. That case is retried in en-us below.
				string title = featureDef.GetTitle(culture);
				row["ID"] = featureDef.Id.ToString().ToLower();
				// Example: a title of '$Resources:core,X' in the requested culture triggers an
				// en-us lookup. If en-us gives a readable name, the English name and English
				// description are used. If en-us also starts with '$', the unresolved title and
				// the culture's description are kept.
				if (title.Length >= 10 && title.Substring(0, 10) == "$Resources")
				{
					System.Globalization.CultureInfo americanCulture = new System.Globalization.CultureInfo("en-us");
					String coreName = featureDef.GetTitle(americanCulture);
					if (coreName.Substring(0, 1) == "$")
					{
						row["DisplayName"] = title;
						row["FeatureDescription"] = featureDef.GetDescription(culture);
					}
					else
					{
						row["DisplayName"] = coreName;
						row["FeatureDescription"] = featureDef.GetDescription(americanCulture);
					}
				}
				else
				{
					row["DisplayName"] = title;
					row["FeatureDescription"] = featureDef.GetDescription(culture);
				}
				// Status and Hidden are stored as lowercase text, for example 'false' for a
				// visible feature. The ID above is stored as lowercase Guid text.
				row["Status"] = featureDef.Status.ToString().ToLower();
				row["Hidden"] = featureDef.Hidden.ToString().ToLower();
				retval = true;
			}
			catch (Exception ex)
			{
				// When the definition has a display name, the row gets placeholder values: the
				// name prefixed with '*', the exception message as description, '?' for status and
				// hidden, and an empty ID. Both branches log the exception, and false is returned.
				if (featureDispName.Length > 0)
				{
					Traverse.LogException(ex, "FeatureDefinitionNameDesc - missing or corrupt feature.xml for " + featureDispName);
					row["DisplayName"] = '*' + featureDispName;
					row["FeatureDescription"] = ex.Message;
					row["Status"] = "?";
					row["Hidden"] = "?";
					row["ID"] = "";
				}
				Traverse.LogException(ex, "FeatureDefinitionNameDesc" + featureDispName);
			}
			return retval;
		}
		#endregion

		#region Task Analysis

		public static decimal[] GetActivity(string type, string dtstart, string dtend, string sGuid, string siteGuid, Belvovan.Lib.WebDataManager dbman, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
		{
			decimal[] vals = null;
			// Dispatches on version and connection type. The local implementation runs unless the
			// version is SPV14 and the query targets the main rather than the logging database; in
			// that case VersionCompatible.GetActivity does the work. Both fill a four-value array
			// and update MinDate and LastAccessed through ref.
			if (VersionCompatible.VersionNumber != SPVersion.SPV14 || isLoggingConnection)
			{
				vals = GetActivityInt(type, dtstart, dtend, sGuid, siteGuid, dbman, ref MinDate, ref LastAccessed, isLoggingConnection);
			}
			else
			{
				vals = VersionCompatible.GetActivity(type, dtstart, dtend, sGuid, siteGuid, dbman, ref MinDate, ref LastAccessed, isLoggingConnection);
            }
            return vals;
        }
        public static decimal[] GetActivityInt(string type, string dtstart, string dtend, string sGuid, string siteGuid, Belvovan.Lib.WebDataManager dbman, ref DateTime MinDate, ref DateTime LastAccessed, bool isLoggingConnection)
		{
			// Result layout: [0] hits, [1] users, [2] home-page hits, [3] home-page users; the
			// last two are read only for type WEB. Entries that are not read stay 0.
			decimal[] vals = new decimal[4];
			Dictionary<string, object> parms = new Dictionary<string, object>();
			DateTime idStart = GetAdjustedStartDate(DateTime.Parse(dtstart), isLoggingConnection);
			DateTime idEnd = GetAdjustedEndDate(DateTime.Parse(dtend), isLoggingConnection);

			parms.Add("@GUID", sGuid);
			// This is for 2013 if has become parameterized to improve performance
			if (SPVersion.Version >= SPVersion.SPV15 && !isLoggingConnection) parms.Add("@GUIDG", new Guid(sGuid));

			// Query set: a non-logging query on version 15 and up reads SQL_15, other queries read
			// SQL_14 on 14 and up, and older versions read SQL. This works because
			// isLoggingConnection is passed as DontAlterInVersion15.
			string sTableName = GetFileByVersion("SQL", isLoggingConnection);
			// legacy code does not adjust start date either
			idStart = DateTime.Parse(dtstart);

			string sql;
			CPSqlDataReader dr = null;
			// The effective range is the start exactly as parsed and the last second of the end
			// day. Example: an end of day D at 00:00 becomes D at 23:59:59.
			DateTime dend = DateTime.Parse(dtend);
			dend = dend.AddDays(1);
			idEnd = dend.Subtract(new TimeSpan(0, 0, 1));
			string sConnName = null;


			// Type 'WEB' selects the web query and also reads the home-page columns. Any other
			// value uses the site query.
			if (type == "WEB")
			{
				sql = "GET_WEB_ACTIVITY";
			}
			else
			{
				sql = "GET_SITE_ACTIVITY";
			}

			sql = dbman.getSQL(sTableName, sql);

			parms.Add("@STARTDATE", idStart);
			parms.Add("@ENDDATE", idEnd);

			sConnName = null;
			// Logging-database queries on version 14 and up go to the LOGDB connection. Everything
			// else uses MAIN.
			if (isLoggingConnection && VersionCompatible.VersionNumber >= SPVersion.SPV14)
				sConnName = "LOGDB";
			else
				sConnName = "MAIN";

			// Logging queries are partitioned. The @PartitionIds token in the SQL text is replaced
			// by the comma list from getPartionsList, or by -1 when no partition matches, and the
			// farm id is added as a parameter.
			if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && isLoggingConnection)
			{
				string PartionIdWhere;
				PartionIdWhere = getPartionsList(idStart, idEnd, dbman, sConnName);
				sql = sql.Replace("@PartitionIds", PartionIdWhere);
				parms.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId());
			}

			// Excluded users become NOT LIKE filters that replace the @ExcludedUsers token; with
			// none, the token is removed. Example: logins 'svc' and "o'k" give " and UserLogin Not
			// like N'%svc%'  and UserLogin Not like N'%o''k%' ". The quote is doubled so the value
			// stays inside its string literal.
			var lstUsers = Common.GetExcludedUsers(UsersToExclude.Activity);
			if (lstUsers.Count == 0)
			{
				sql = sql.Replace(@"@ExcludedUsers", "");
			}
			else
			{
				List<string> lstWhere = new List<string>();
				foreach (var s in lstUsers)
				{
					lstWhere.Add(string.Format("UserLogin Not like N'%{0}%' ", s.Replace("'", "''")));
				}
				string where = " and " + string.Join(" and ", lstWhere.ToArray());
				sql = sql.Replace(@"@ExcludedUsers", where);
			}

			dr = null;

			// The reader is opened before the try block, so a failure here leaves the method
			// without running the finally block.
			dr = dbman.GetDatareaderWParms(sConnName, sql, parms);
			try
			{
				// Only the first row is read.
				if (dr.Read())
				{
					// On version 15 against the main database, the row and the date range go to
					// VersionCompatible.GetActivity2013. It returns hits and users and writes the
					// first and last dates into dts2013.
					if (SPVersion.Version >= SPVersion.SPV15 && !isLoggingConnection)
					{
						DateTime[] dts2013 = new DateTime[2];
						DateTime dts = (DateTime)parms["@STARTDATE"];
						DateTime dte = (DateTime)parms["@ENDDATE"];
						decimal[] vals2013 = VersionCompatible.GetActivity2013(dr, dts, dte, dts2013);
						// Home-page figures are not read on this path; both slots are set to -2.
						vals[0] = vals2013[0]; vals[1] = vals2013[1]; vals[2] = -2; vals[3] = -2;
						MinDate = dts2013[0];
						LastAccessed = dts2013[1];
					}
					else
					{
						Common.xc2decimal(dr["Hits"]);
						Common.xc2decimal(dr["Users"]);
						// Each column is copied only when it is not DBNull. A missing value
						// therefore leaves 0 in the array, or leaves the caller's date unchanged.
						if (!(dr["Hits"] is System.DBNull))
							vals[0] = Common.xc2decimal(dr["Hits"]);

						if (!(dr["Users"] is System.DBNull))
							vals[1] = Common.xc2decimal(dr["Users"]);
						if (type == "WEB")
						{
							if (!(dr["HPHits"] is System.DBNull))
								vals[2] = Common.xc2decimal(dr["HPHits"]);
							if (!(dr["HPUsers"] is System.DBNull))
								vals[3] = Common.xc2decimal(dr["HPUsers"]);
						}
						if (!(dr["MinDate"] is System.DBNull))
							MinDate = dr.GetDateTime(dr.GetOrdinal("MinDate"));
						if (!(dr["LastAccessed"] is System.DBNull))
							LastAccessed = dr.GetDateTime(dr.GetOrdinal("LastAccessed"));
					}
					// A last-access time later than now is replaced by MinDate.
					if (!(dr["LastAccessed"] is System.DBNull) && LastAccessed > System.DateTime.Now)
						LastAccessed = MinDate;
				}
				else if (SPVersion.Version >= 1)
				{
					// if NO rows are returned, set mindate to the end of the historical date range selected by the user
					MinDate = (DateTime)parms["@ENDDATE"];
				}

				// Users are rounded to two decimals, and a negative value is reported as 0.
				if (vals[1] >= 0)
				{
					vals[1] = Math.Round(vals[1], 2);
				}
				else
				{
					vals[1] = 0;
				}
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Warning, string.Format("Error processing activity by WEB or SITE: '{0}'. '{1}'", ex.Message, ex.StackTrace), new TraceSwitch("GeneralTrace", "GeneralTrace"));
				throw ex;
			}
			finally
			{
				// Runs after a successful read and after a rethrown error alike: the end time is
				// recorded and the reader is closed.
				dbman.WriteEndTime();
				dr.Close();
			}
			return vals;
		}

		#region Web/Site Analysis
		public static DataTable GetTaskTable(string TaskId, string sTableName)
		{
			// Reads the task's Info column, which holds XML, into a DataSet and returns the table
			// named sTableName. The result is null when the task id is empty, no row matches, Info
			// is null, or the XML has no such table.
			if (String.IsNullOrEmpty(TaskId))
				return null;

			Belvovan.Datalayer.xcDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			parms.Add("@TaskId", TaskId);
			// The key '@xcTaskLog.Info,' is passed with its own text as value. GetTaskData passes
			// a different expression under the same key to change what is selected.
			parms.Add("@xcTaskLog.Info,", "xcTaskLog.Info,");
			CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "GET_TASK", parms);
			DataTable dt = null;
			if (dr.Read())
			{
				int iCol = dr.GetOrdinal("Info");
				if (!(dr[iCol] is System.DBNull))
				{
					string retVal;
					retVal = (string)dr.GetValue(iCol);
					DataSet ds = new DataSet("UserData");
					System.IO.StringReader strReader = new System.IO.StringReader(retVal);
					ds.ReadXml(strReader);
					if (ds.Tables.Contains(sTableName))
					{
						dt = ds.Tables[sTableName];
					}
					if (dt != null)
					{
						// A DataTable can belong to only one DataSet, so the table is removed from
						// the temporary set before it is returned for use elsewhere.
						ds.Tables.Remove(dt);
					}
				}
			}
			dr.Close();
			dbman.CloseAll();
			return dt;
		}
		/// <summary>
		/// method will return a dictionary containing user name, schedule type warnings and date/time that propagate task execution
		/// </summary>
		/// <param name="TaskId">id of the task</param>
		public static Dictionary<string, object> GetTaskData(string TaskId)
		{
			// Returns INSERTED, UserName, TaskType and Warnings from the task's first row, or null
			// when no row matches.
			Belvovan.Datalayer.xcDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			Dictionary<string, object> retVal = null;
			parms.Add("@TaskId", TaskId);
			// Under the key that GetTaskTable also uses, this expression selects the text of the
			// WARNINGS node under UserData/TopInfo in the Info XML, aliased as Warnings.
			string sWarningsColumn = "xcTaskLog.Info.query('UserData/TopInfo/WARNINGS').value('.','varchar(max)') as Warnings,";
			parms.Add("@xcTaskLog.Info,", sWarningsColumn);
			string sql = dbman.getSQL("SQL", "GET_TASK", parms);
			// If getSQL inserted the expression with its single quotes doubled, this replacement
			// restores the original, so the XML path and value() arguments keep single quotes.
			sql = sql.Replace(sWarningsColumn.Replace("'", "''"), sWarningsColumn);
			CPSqlDataReader dr = dbman.GetDatareader("MAIN", sql);
			if (dr.Read())
			{
				retVal = new Dictionary<string, object>();

				DateTime dtime = dr.GetDateTime(dr.GetOrdinal("INSERTED"));
				retVal.Add("INSERTED", dtime);

				string uname = dr.GetString(dr.GetOrdinal("UserName"));
				retVal.Add("UserName", uname);

				string ttype = dr.GetString(dr.GetOrdinal("TaskType"));
				retVal.Add("TaskType", ttype);

				string warns = dr.GetString(dr.GetOrdinal("Warnings"));
				retVal.Add("Warnings", warns);

			}

			dr.Close();
			dbman.CloseAll();
			return retVal;
		}

		public static DataTable GetTaskDetails(string TaskId, string sSearch)
		{
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			parms.Add("@TaskId", TaskId);
			string sTableName = "TASKAUDITDETAIL";
			// Sets the farm id as a parameter. The sentinel search '@@TASKID@@' selects the
			// TASKAUDITDETAIL2 query (the string and the int concatenate) and skips the @SEARCH
			// substitution.
			parms.Add("@FARMGUID", SPFarm.Local.Farm.Id.ToString());

			// Indicates that we have to return the full details list
			if (sSearch == "@@TASKID@@")
				sTableName += 2;

			StringBuilder sql = new StringBuilder(dbman.getSQL("SQL_Reports", sTableName ));

			// We need the parameter here even when it is empty
			if (sSearch != "@@TASKID@@")
				sql.Replace("@SEARCH", Common.xc2string(sSearch).Replace("'", "''"));

			// The query text goes through AddSecurity2SQL with the current user name before it is
			// run.
			Traverse.AddSecurity2SQL(sql, false, dbman, Belvovan.SPAccessCore.SPAccessC.GetUserName());
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", sql.ToString(), parms, true);
			dbman.CloseAll();

			// One node object is reused for every row to compute PATH from the farm, WAP, site and
			// web names. The names are cleared at the end of each row, so a row without a web or
			// site does not take the previous row's values.
			PTTreeNode node = new PTTreeNode(1, Guid.Empty, "FARM", "", "", 1);
			foreach (DataRow row in dt.Rows)
			{
				string url = "";
				// URL comes from WEBURL when the row has a web, otherwise from SITEURL.
				if (!(row["WEB"] is System.DBNull))
				{
					url = row["WEBURL"].ToString();
					node.WEBNAME = row["WEB"].ToString();
				}
				else
				{
					url = row["SITEURL"].ToString();
				}
				if (!(row["SITE"] is System.DBNull))
				{
					node.SITENAME = row["SITE"].ToString();
				}
				if (!(row["WAP"] is System.DBNull))
				{
					node.WAPNAME = row["WAP"].ToString();
				}
				node.FARMNAME = row["FARMNAME"].ToString();
				row["URL"] = url;
				row["PATH"] = node.Path;
				node.WEBNAME = String.Empty;
				node.SITENAME = String.Empty;
				node.WAPNAME = String.Empty;
			}
			return dt;
		}
		#endregion
		#region Error
		public static DataTable GetErrorLog(string guid, string RootType, string asOfDate, string asOfDateEnd, string SessionId)
		{
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			try
			{
				// Caps the next statement on this connection at the report limit plus one row
				// before the error log query runs.
				ReportsCommon.EnforceReportLimitonSQL(false, dbman);
				Dictionary<string, object> parms = new Dictionary<string, object>();
				string queryName = "ERRORLOG";
				parms.Add("@STARTDATE", DateTime.Parse(asOfDate));
				parms.Add("@ENDDATE", DateTime.Parse(asOfDateEnd));
				Guid farmGuid = Belvovan.SPAccessCore.SPAccessC.GetFarmId();
				parms.Add("@FARMGUID", farmGuid);
				DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", dbman.getSQL("SQL_Reports", queryName), parms, true);
				// Reaching the limit means the result was cut off, so every row gets '-1' in
				// SERVER. Example: with a limit of 1000, a result of 1000 or 1001 rows is marked.
				int iLimit = ReportsCommon.ReportLimit(false);
				if (dt.Rows.Count >= iLimit)
				{
					// set server to 'too many'
					ReportsCommon.SetTooManyRows(dt, "SERVER");
				}
				return dt;
			}
			finally
			{
				// Closing happens in finally, so a date parse error or query failure still
				// releases the connection.
				if (dbman != null)
					dbman.CloseAll();
			}
		}
		public static void SetTooManyRows(DataTable dt, string colName)
		{
			// Writes '-1' into colName on every row. The column must exist, otherwise the indexer
			// throws.
			dt.Rows.Cast<DataRow>().Select(row => row).ToList().ForEach(row => row[colName] = "-1");
		}
		#endregion
		#region TASK AUDIT

		/// <summary>
		/// Returns report of task execution logs
		/// </summary>
		/// <param name="Administrator">Name of user to filter on, "all" to not</param>
		/// <param name="TaskType">TaskType to filter on, "all" to not</param>
		/// <param name="sSearch">search will be done against the taskinfo: [File System Path, Farm GUID, FIND, List, Package, Report or Policy, Results, Site GUID, Site Path, Source, StartDate, TARGET, Type, Warnings, Web GUID, Web Path]</param>
		/// <param name="TaskID">if passed, search on this only, otherwise do not search on this column</param>
		/// <param name="FarmId">if passed, search on this only, otherwise default to current location</param>
		public static DataTable GetTaskAudit(string culture, string Administrator, string TaskType, string StartDate, string EndDate,
			string sSearch, string TaskID, string FarmId, bool isFromScheduler, string sCurrentUser)
		{
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// Builds one of two query shapes. The filtered report uses user, task type, date range
			// and search text. When TaskID is given, a single task is read with the current farm
			// id as an extra condition. Either way the parameters go to getSQL rather than
			// GetDataTable, and the text passes through AddSecurity2SQL with sCurrentUser.
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			DataTable dt = null;
			try
			{
				// Sets SET ROWCOUNT to the limit plus one on MAIN before the report query runs.
				EnforceReportLimitonSQL(isFromScheduler, dbman);
				Dictionary<string, object> parms = new Dictionary<string, object>();
				string queryName = "TASKAUDITREPORT";
				string sTaskId = galsaRio.Logic.Common.xc2string(TaskID);
				StringBuilder sql;
				if (String.IsNullOrEmpty(sTaskId))
				{
					// tools often check for administrator = all and tasktype = all, this insures all is passed
					if (Administrator.StartsWith("<")) Administrator = "";
					if (TaskType.StartsWith("<")) TaskType = "";
					DateTime dtstart = DateTime.Parse(StartDate);
					DateTime dtend = DateTime.Parse(EndDate);

					parms.Add("@USERNAME", Administrator);
					parms.Add("@TASKTYPE", TaskType);
					// Dates are passed as text produced by xcDate2String, not as DateTime values.
					parms.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(dtstart));
					parms.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(dtend));
					parms.Add("@SEARCH", (galsaRio.Logic.Common.xc2string(sSearch)));
					if (string.IsNullOrEmpty(FarmId)) FarmId = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();

					parms.Add("@TASKID", sTaskId);
				}
				else
				{
					queryName = "TASKAUDITREPORTWITHTASKID";
					parms.Add("@TASKID", sTaskId);
					// a special condition to not allow direct query-string methods to gain access to other users records
					parms.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString());
				}

				sql = new StringBuilder(dbman.getSQL("SQL_Reports", queryName, parms));

				Traverse.AddSecurity2SQL(sql, false, dbman, sCurrentUser);

				dt = dbman.GetDataTable("TraverseSet", "MAIN", sql.ToString(), null);

				// Over the limit, only the first row is marked, with RPT_URL '-1', and the per-row
				// enrichment below is skipped.
				if (Check42Many(dt, isFromScheduler))
				{
					dt.Rows[0]["RPT_URL"] = "-1";
				}
				else
				{
					// All this is just to prepend the farm name to the WAP:
					PTTreeNode node = new PTTreeNode(1, Guid.Empty, "FARM", "", "", 1);
					// Each row gets URL, PATH, a display login, a readable Info summary, an
					// RPT_URL and a localized TaskType. Any exception inside a row is swallowed,
					// the row keeps whatever was converted so far, and the loop moves on.
					foreach (DataRow row in dt.Rows)
					{
						try
						{
							string url = "";
							if (!(row["WEB"] is System.DBNull))
							{
								url = row["WEBURL"].ToString();
								node.WEBNAME = row["WEB"].ToString();
							}
							else
							{
								url = row["SITEURL"].ToString();
							}
							if (!(row["SITE"] is System.DBNull))
							{
								node.SITENAME = row["SITE"].ToString();
							}
							if (!(row["WAP"] is System.DBNull))
							{
								node.WAPNAME = row["WAP"].ToString();
							}
							node.FARMNAME = row["FARMNAME"].ToString();
							row["URL"] = url;
							row["PATH"] = node.Path;

							row["UserName"] = Belvovan.SPAccessCore.SPAccessC.GetUserDisplayLogin(null, CoreCommon.xc2string(row["UserName"]));

							// TaskInfo2String returns [summary, users, guid, task type]. The
							// summary replaces the raw XML in Info.
							string[] args = TaskInfo2String(row["Info"].ToString());
							row["Info"] = args[0];
							string taskUsers = args[1];
							string taskGUID = args[2];
							string taskPath = args[3];
							
							// check if user selection was defined and added to information
							if (row["TaskType"].ToString().IndexOf("User") >= 0 && !row["TaskType"].ToString().StartsWith("AddUser"))
							{
								// Only task types that contain 'User' and do not start with
								// 'AddUser' get a report link. The link points to ReportVwr.aspx
								// showing rights by site user, rooted at the task's type and guid,
								// with backslashes in the user list doubled. Other rows get '.' as
								// RPT_URL.
								string rptUrl = CoreCommon.ReplaceURLConfig(CoreCommon.GetHomeFarmUrl()
									+ CoreCommon.FSLayoutsBelvovan() + "ReportVwr.aspx?Reports=xcrrightsBySiteUser&RootType=" + taskPath + "&RootGuid=" + taskGUID
									+ "&isCached=false&isExpanded=true&Users=" + taskUsers.Replace("\\", "\\\\") + "&TaskId=" + row["TaskId"].ToString());
								row["RPT_URL"] = rptUrl;
							}
							else
							{
								row["RPT_URL"] = ".";
							}

							// Parse the task type as a resource for multiple Languages
							string sTaskTypeLabel = Belvovan.CommonCore.xcAdminResources.ResourceManager.GetString("TaskType" + row["TaskType"].ToString());
							// The resource key is 'TaskType' plus the stored type. When no such
							// resource exists, the stored type is kept.
							if (sTaskTypeLabel != null)
								row["TaskType"] = sTaskTypeLabel;
						}
						catch
						{ }
					}
				}
			}
			finally
			{
				if (dbman != null)
					dbman.CloseAll();
			}
			return dt;
		}
		#endregion
		#region SUBMISSION DETAILS
		public static DataTable GetSubmissionResults(string culture, string SubmissionId, string sCurrentUser)
		{
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// Builds a five-column string table from the job result for SubmissionId, one row per
			// file result, with SeverityLevel as Result and WeightNumber as Score. A result with
			// no file results gives an empty table that still has its columns.
			DataTable dt = new DataTable("SubmissionResults");
			dt.Columns.Add("FileId", typeof(System.String));
			dt.Columns.Add("FileName", typeof(System.String));
			dt.Columns.Add("Result", typeof(System.String));
			dt.Columns.Add("Score", typeof(System.String));
			dt.Columns.Add("Status", typeof(System.String));
			SCMJobResultInfo result = Belvovan.Core.Logic.CommonProcessing.PIICommon.GetSubmissionResults(SubmissionId, "");
			if (result.FileResults != null && result.FileResults.Count > 0)
			{
				foreach (JobFileResultInfo ji in result.FileResults)
				{
					DataRow row = dt.NewRow();
					row["FileId"] = ji.FileId;
					row["FileName"] = ji.FileName;
					row["Result"] = ji.SeverityLevel;
					row["Score"] = ji.WeightNumber.ToString();
					row["Status"] = ji.Status;
					dt.Rows.Add(row);
				}
			}
			return dt;
		}
		#endregion
		#region PROJECT ACTIVITY

		/// <summary>
		/// Get information from assignments
		/// </summary>
		/// <param name="StartDate"> Task has begun or is scheduled to be on/after this date start</param>
		/// <param name="EndDate">Task has begun or is scheduled to be on/before this date</param>
		/// <param name="ProjectUID">if not empty or "all" then limit to the selected project</param>
		/// <param name="ResourceUID">if not empty or "all" then limit to the selected resource</param>
		/// <param name="TaskStatus">Task complete, in progress, or not started</param>
		/// <param name="AssignmentStatus">assignment has started, not started, etc</param>
		/// <param name="TaskNameContains">if not empty, name must contain the string (can include % wildcards)</param>
		public static DataTable GetProjectActivity(string culture, string StartDate, string EndDate,
			string ProjectUID, string ResourceUID, string TaskStatus, string AssignmentStatus,
			string TaskNameContains, bool isFromScheduler, string sCurrentUser)
		{
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			DataTable dt = null;
			// With the FakeProjectReport setting on, two fixed sample assignments are returned and
			// the database is not used.
			if (SNames.IsTrue("FakeProjectReport"))
			{
				// test ONLY
				dt = createEmptyTable(new String[] { "SERVER", "ProjectName", "TaskName", "ResourceName" }, "ProjectAssignments");
				dt.Columns.Add("ProjectUID", typeof(System.Guid));
				dt.Columns.Add("TaskUID", typeof(System.Guid));
				dt.Columns.Add("AssignmentUID", typeof(System.Guid));
				dt.Columns.Add("TaskCost", typeof(System.Decimal));
				dt.Columns.Add("AssignmentCost", typeof(System.Decimal));
				dt.Columns.Add("TaskFinishDate", typeof(System.DateTime));
				dt.Columns.Add("AssignmentFinishDate", typeof(System.DateTime));
				dt.Columns.Add("AssignmentStartDate", typeof(System.DateTime));
				dt.Columns.Add("TaskStartDate", typeof(System.DateTime));
				dt.Columns.Add("TaskPercentCompleted", typeof(System.Int16));
				dt.Columns.Add("TaskPriority", typeof(System.Int16));
				dt.Columns.Add("AssignmentPercentWorkCompleted", typeof(System.Int16));

				DataRow row = dt.NewRow();
				row["ProjectName"] = "Test Project";
				row["TaskName"] = "Task 1";
				row["TaskName"] = "Prepare Document 1";
				row["ResourceName"] = "John Smith";
				row["ProjectUID"] = System.Guid.NewGuid();
				row["TaskUID"] = System.Guid.NewGuid();
				row["AssignmentUID"] = System.Guid.NewGuid();
				row["TaskCost"] = 15.0;
				row["AssignmentCost"] = 12.5;
				row["TaskFinishDate"] = DateTime.Now;
				row["AssignmentFinishDate"] = DateTime.Now;
				row["AssignmentStartDate"] = DateTime.Now;
				row["TaskStartDate"] = DateTime.Now;
				row["TaskPercentCompleted"] = 50;
				row["TaskPriority"] = 2;
				row["AssignmentPercentWorkCompleted"] = 50;
				dt.Rows.Add(row);

				row = dt.NewRow();
				row["ProjectName"] = "Test Project";
				row["TaskName"] = "Task 2";
				row["TaskName"] = "Prepare Document 1";
				row["ResourceName"] = "Jack The Ripper";
				row["ProjectUID"] = System.Guid.NewGuid();
				row["TaskUID"] = System.Guid.NewGuid();
				row["AssignmentUID"] = System.Guid.NewGuid();
				row["TaskCost"] = 10.0;
				row["AssignmentCost"] = 9.8;
				row["TaskFinishDate"] = DateTime.Now;
				row["AssignmentFinishDate"] = DateTime.Now;
				row["AssignmentStartDate"] = DateTime.Now;
				row["TaskStartDate"] = DateTime.Now;
				row["TaskPercentCompleted"] = 20;
				row["TaskPriority"] = 2;
				row["AssignmentPercentWorkCompleted"] = 20;
				dt.Rows.Add(row);

				return dt;
			}
			// Opens the PWA reporting connection as MAIN and caps the rows. Optional filters are
			// then built and put in place of @@EXTENSION_PARAMETER@@ in the GET_PRJ_ASSMNTS query.
			Belvovan.Lib.WebDataManager dbman = new Belvovan.Lib.WebDataManager();
			try
			{
				quaveRex.Logic.CommonProcessing.CommonC.OpenConnection(
					"PWA_ReportingConnectionString", "MAIN", dbman);

				ReportsCommon.EnforceReportLimitonSQL(isFromScheduler, dbman);

				Dictionary<string, object> parms = new Dictionary<string, object>();
				parms.Add("@STARTDATE", DateTime.Parse(StartDate));
				parms.Add("@ENDDATE", DateTime.Parse(EndDate));
				var sbWhere = new StringBuilder();

				// Project and resource ids are parsed as Guids, so a non-Guid string throws
				// FormatException here.
				if (!String.IsNullOrEmpty(ProjectUID))
				{
					sbWhere.Append(" AND MSP_EpmAssignment.ProjectUID =@PROJECTUID ");
					parms.Add("@PROJECTUID", new Guid(ProjectUID));
				}

				if (!String.IsNullOrEmpty(ResourceUID))
				{
					sbWhere.Append(" AND MSP_EpmAssignment.ResourceUID =@RESOURCEUID ");
					parms.Add("@RESOURCEUID", new Guid(ResourceUID));
				}

				if (!String.IsNullOrEmpty(TaskStatus))
				{
					// Status filters come from ProjectStatusParameterWhere as literal SQL built
					// from the comma list, not as parameters.
					string sWhere = ProjectStatusParameterWhere(TaskStatus, "MSP_EpmTask.TaskPercentCompleted");
					sbWhere.Append(sWhere);
				}

				if (!String.IsNullOrEmpty(AssignmentStatus))
				{
					string sWhere = ProjectStatusParameterWhere(AssignmentStatus,
						"MSP_EpmAssignment.AssignmentPercentWorkCompleted");
					sbWhere.Append(sWhere);
				}

				if (!String.IsNullOrEmpty(TaskNameContains))
				{
					sbWhere.Append(" AND  MSP_EpmTask.TaskName like @TASKNAME ");
					// The name is wrapped in '%' on both sides for LIKE. A '%' typed by the user
					// remains a wildcard.
					parms.Add("@TASKNAME", "%" + TaskNameContains + "%");
				}
				string sql = dbman.getSQL("SQL_Reports", "GET_PRJ_ASSMNTS").Replace("@@EXTENSION_PARAMETER@@", sbWhere.ToString());
				dt = dbman.GetDataTable("TraverseSet", "MAIN", sql, parms, true);

				// Over the limit, the first row's SERVER is set to '-1'.
				if (Check42Many(dt, isFromScheduler))
				{
					dt.Rows[0]["SERVER"] = "-1";
				}
			}
			finally
			{
				// Closes MAIN only if it was opened.
				if (dbman != null)
					dbman.CloseConnectionIfExists("MAIN");
			}
			return dt;
		}

		/// <summary>
		/// Return all projects as a table
		/// </summary>
		/// <returns>table with a ProjectData</returns>
		public static DataTable GetProjectDropDown(string SQLName)
		{
			DataTable dt = null;
			Belvovan.Lib.WebDataManager dbman = new Belvovan.Lib.WebDataManager();
			try
			{
				quaveRex.Logic.CommonProcessing.CommonC.OpenConnection(
					"PWA_ReportingConnectionString", "MAIN", dbman);
				// The query's first column must accept a Guid and its second a string. The 'All'
				// row writes Guid.Empty and the localized label by position and is inserted at
				// index 0.
				dt = dbman.GetDataTable("TraverseSet", "MAIN", dbman.getSQL("SQL_Reports", SQLName), null, false);

				// Add global 'All' at top
				DataRow row = dt.NewRow();
				row[1] = Belvovan.CommonCore.xcAdminResources.ALL;
				row[0] = System.Guid.Empty;
				dt.Rows.InsertAt(row, 0);
			}
			finally
			{
				if (dbman != null)
					dbman.CloseConnectionIfExists("MAIN");
			}
			return dt;
		}

		/// <summary>
		/// Return all task status codes as a table
		/// </summary>
		public static DataTable GetTaskStatusCodes()
		{
			// The values 'ALL', 'Completed', 'InProgress' and 'NotStarted' are the exact strings
			// ProjectStatusParameterWhere looks for. Changing one side without the other stops the
			// filter from matching.
			DataTable returnVal = new DataTable
			{
				Columns = { { "sLabel", typeof( string ) }, { "sValue", typeof( string ) } }
			};
			DataRow row = returnVal.NewRow();
			row["sLabel"] = Belvovan.CommonCore.xcAdminResources.ALL;//"All tasks"
			row["sValue"] = "ALL";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = Belvovan.CommonCore.xcAdminResources.TASKCOMPLETED;//"Task Completed";
			row["sValue"] = "Completed";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = Belvovan.CommonCore.xcAdminResources.TASKINPROGRESS;//"Task In-progress";
			row["sValue"] = "InProgress";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = Belvovan.CommonCore.xcAdminResources.TASKNOTSTARTED;//"Task Not Started";
			row["sValue"] = "NotStarted";
			returnVal.Rows.Add(row);

			return returnVal;
		}

		private static string ProjectStatusParameterWhere(string sStatus, string FieldName)
		{
			// Turns a comma list of statuses into an ' and (...)' clause on a percent-complete
			// field. Completed means >=100, NotStarted means <=0, and InProgress means strictly
			// between. Example: 'Completed,NotStarted' gives ' and (F>=100 or F<=0)'. 'InProgress'
			// alone first builds ' or F < 100 and F > 0', and the leading ' or ' is cut off. ALL,
			// or all three statuses together, returns '' with no filter.
			if (String.IsNullOrEmpty(sStatus))
				return "";

			// Return a where clause dynamically to reduce the # of SQL server calls
			string returnVal = "";

			// Entries are matched exactly and case-sensitively, so a space after a comma keeps an
			// entry from matching.
			string[] Statuses = sStatus.Split(',');

			// no way to filter it all out. So just report all
			if (Statuses.Contains("ALL"))
				return "";

			// Task Completed
			bool isCompleted = Statuses.Contains("Completed");
			// Task in progress
			bool isinProgress = Statuses.Contains("InProgress");
			// Task not started
			bool isnotStarted = Statuses.Contains("NotStarted");

			// single case where this could be all statuses, do no filter in that case.
			if (isCompleted && isinProgress && isnotStarted)
				return "";

			// based on above - this logic will be fine
			if (isCompleted)
				returnVal = FieldName + ">=100";

			if (isnotStarted)
				returnVal = returnVal + " or " + FieldName + "<=0";
			if (isinProgress)
				returnVal = returnVal + " or " + FieldName + " < 100 and " + FieldName + " > 0";
			if (returnVal.StartsWith(" or "))
				returnVal = returnVal.Substring(4);

			// Add parenthesis now for safety
			returnVal = " and (" + returnVal + ")";

			return returnVal;
		}
		#endregion
		#region ScheduledTasks
		private static void EnforceReportLimitonSQL(bool isFromScheduler, Belvovan.Lib.WebDataManager dbman)
		{
			// Limit the report to the first 1,001st row of the values are overflow
			int iLimit = ReportLimit(isFromScheduler);
			// A limit of 0 or less adds no cap. Otherwise one row beyond the limit is allowed, so
			// callers can tell an overflow from an exact fit: a limit of 1000 sets ROWCOUNT 1001.
			// SET ROWCOUNT applies to the following statements on the same session.
			if (iLimit > 0)
			{
				dbman.ExecuteSQL("MAIN", "SET ROWCOUNT " + Common.xc2string(iLimit + 1));
			}
		}

		/// <summary>
		/// return a list of User Profile properties
		/// </summary>
		public static DataSet GetProfileProperties(string sessionId, string sCulture, List<PTTreeNode> ScopeList)
		{
			var lstIgnoredMsgs = new List<string>();
			var props = new Dictionary<string, UserProfileProperty>();

			// Only WAP groups whose farm key is the home farm are read. props is shared across the
			// calls, so every WAP adds into one dictionary.
			foreach (var setWAP in UserProfilesCommon.GetDistinctWAPs(ScopeList))
			{
				if (SPAccessC.IsHomeFarm(setWAP.Key.ToString()))
				{
					foreach (var wapGuid in setWAP.Value)
					{
						List<string> lstIgnored = new List<string>();
						LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Before GetUserProfileProperties", new System.Diagnostics.TraceSwitch("GeneralTrace", "GeneralTrace"));
						UserProfilesCommon.GetUserProfileProperties(wapGuid, props, lstIgnored);
						LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "After GetUserProfileProperties", new System.Diagnostics.TraceSwitch("GeneralTrace", "GeneralTrace"));
						if (lstIgnored.Count > 0)
						{
							lstIgnoredMsgs.AddRange(lstIgnored);
						}
					}
				}
			}
			// Properties are sorted by display name before the requested culture is applied to the
			// thread.
			var lstUpp = props.OrderBy(kv => kv.Value.DisplayName).Select(kv => kv.Value).ToList();
			if (!string.IsNullOrEmpty(sCulture))
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sCulture);
				xcAdminResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			}

			DataTable dtRet = new DataTable("ProfilePropertiesDS");
			dtRet.Columns.Add("DataTextField", typeof(String));
			dtRet.Columns.Add("DataValueField", typeof(String));

			// The first row is the localized Select prompt with value '0'. Property rows follow,
			// with the display name as text and the internal name as value.
			DataRow row = dtRet.NewRow();
			row["DataTextField"] = Belvovan.CommonCore.xcAdminResources.Select;
			row["DataValueField"] = "0";
			dtRet.Rows.Add(row);

			foreach (var upp in lstUpp)
			{
				row = dtRet.NewRow();
				row["DataTextField"] = upp.DisplayName;
				row["DataValueField"] = upp.Name;
				dtRet.Rows.Add(row);
			}
			DataSet dsRet = new DataSet("ProfilePropertiesDS");
			dsRet.Tables.Add(dtRet);
			return dsRet;
		}


		/// <summary>
		/// Return Scheduled Tasks with last audit info
		/// </summary>
		public static DataTable GetScheduledJobs(string culture, int nUserid, bool isFromScheduler, int isAdmin, string FarmId, string sURLBase, Dictionary<string, object> hshFilters)
		{

			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// All filters come from hshFilters. @SCHEDSTATUS, @JOBSTATUS, @JOBNAME, @STARTDATE,
			// @ENDDATE, @JOBTYPES and the bool @SUPPRESSCHILD must be present, since the
			// dictionary indexer throws on a missing key. Several parms entries, @PARENTJOBID and
			// the @@ keys, carry SQL fragments rather than plain values.
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			int iLimit = ReportLimit(isFromScheduler);
			// Same cap as EnforceReportLimitonSQL: the limit plus one row.
			if (iLimit > 0)
			{
				dbman.ExecuteSQL("MAIN", "SET ROWCOUNT " + Common.xc2string(iLimit + 1));
			}

			// Status, from, to, UserName
			Dictionary<string, object> parms = new Dictionary<string, object>();

			string queryName = "GET_SCHEDULE_AND_LAST_AUDIT_INFO";

			string parentJobWhere = " and ParentJobId = 0 ";
			// limit the SQL statement to the selected start/end date

			string sScheduleStatus = hshFilters["@SCHEDSTATUS"].ToString();
			string sJobStatus = hshFilters["@JOBSTATUS"].ToString();
			string sJobName = hshFilters["@JOBNAME"].ToString();

			DataTable dt;

			string sStartDate = hshFilters["@STARTDATE"].ToString();
			string sEndDate = hshFilters["@ENDDATE"].ToString();
			DateTime dtstart, dtend;
			dtstart = DateTime.Parse(sStartDate);
			dtend = DateTime.Parse(sEndDate);

			parms.Add("@STARTDATE", galsaRio.Logic.Common.xcDate2String(dtstart));
			parms.Add("@ENDDATE", galsaRio.Logic.Common.xcDate2String(dtend));


			parms.Add("@UserId", nUserid);
			parms.Add("@isAdmin", isAdmin);

			// Suppressing child jobs passes ' and ParentJobId = 0 ' as the @PARENTJOBID fragment.
			// Otherwise the fragment is empty.
			bool suppressChildJob = (bool)hshFilters["@SUPPRESSCHILD"];
			if (suppressChildJob)
			{
				parms.Add("@PARENTJOBID", parentJobWhere);
			}
			else
			{
				parms.Add("@PARENTJOBID", "");
			}

			string sField = string.Empty;
			string sAndOr = string.Empty;
			string sFinalPar = string.Empty;

			// Schedule and job status are combined with OR inside one parenthesis when both are
			// set. Example: schedule 'Pending,Running' with job 'Failed' gives " and (
			// ScheduleStatus in ('Pending','Running')" followed by "  or   JobStatus in
			// ('Failed'))". When only one is set, it is ANDed alone. A schedule list containing
			// the localized All label adds no schedule filter.
			if (string.IsNullOrEmpty(sScheduleStatus))
			{
				parms.Add("@@SCHEDULESTATUS", "");
			}
			else if (sScheduleStatus.Contains(xcAdminResources.ALL))
			{
				parms.Add("@@SCHEDULESTATUS", "");
			}
			else
			{
				// Commas become "','" to form an IN list, and single quotes are doubled so each
				// value stays inside its string literal.
				sField = " ScheduleStatus in ('" + sScheduleStatus.Replace("'", "''").Replace(",", "','") + "')";
				sField = string.IsNullOrEmpty(sJobStatus) ? " and " + sField : " and ( " + sField;
				parms.Add("@@SCHEDULESTATUS", sField);
			}

			if (string.IsNullOrEmpty(sJobStatus))
			{
				parms.Add("@@JOBSTATUS", "");
			}
			else
			{
				if (String.IsNullOrEmpty(sField))
				{
					sAndOr = " and ";
					sFinalPar = string.Empty;
				}
				else
				{
					sAndOr = " or ";
					sFinalPar = ")";
				}

				// sFinalPar closes the parenthesis opened in the schedule fragment only when that
				// fragment exists.
				string au = " " + sAndOr + "  JobStatus in ('" + sJobStatus.Replace("'", "''").Replace(",", "','") + "')" + sFinalPar;
				parms.Add("@@JOBSTATUS", au);
			}

			string sNameWhere = "";
			if (!String.IsNullOrEmpty(sJobName))
			{
				// The job name filter is a contains match with quotes doubled. An empty name
				// passes an empty fragment.
				sNameWhere = String.Format(" and JobName Like '%{0}%'", sJobName.Replace("'", "''"));
			}
			parms.Add("@@JOBNAME", sNameWhere);

			string szJobType = hshFilters["@JOBTYPES"].ToString();
			string sJobTypeWhere = "";
			if (!String.IsNullOrEmpty(szJobType))
			{
				// The localized All label expands to the four job types that GetScheduledJobTypes
				// offers.
				if (szJobType.Contains(xcAdminResources.ALL))
				{
					sJobTypeWhere = " and JobType in ('Report', 'Action', 'Alert', 'Compliance')";
				}
				else
				{
					sJobTypeWhere = " and JobType in ('" + szJobType.Replace("'", "''").Replace(",", "','") + "')";
				}
			}

			parms.Add("@@JOBTYPE", sJobTypeWhere);

			if (string.IsNullOrEmpty(FarmId)) FarmId = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
			parms.Add("@FARMGUID", FarmId);
			// GetDataTable receives the query set name, the query name and parms, not prepared
			// text.
			dt = dbman.GetDataTable("TraverseSet", "MAIN", "SQL_Reports", queryName, parms);
			CoreCommon.Check42Many(dt, iLimit);
			dbman.CloseAll();

			// retrieve only login name without claims prefix
			if (dt.Columns.Contains("UserName"))
			{
				// Every UserName is replaced by the DeClaimName result in lowercase.
				dt.Rows.Cast<DataRow>().Select(row => row).ToList().ForEach(row => row["UserName"] = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(row["UserName"].ToString()).ToLower());
			}
			return dt;

		}

		private static string StatusParameterWhere(string sScheduleStatus, string FieldName)
		{
			// Return a where clause dynamically to reduce the # of SQL server calls
			string returnVal = "";
			// Builds " and F  in ('a','b')" from a comma list. Example: 'Pending,Running' gives "
			// and ScheduleStatus  in ('Pending','Running')". A list containing the localized All
			// label returns ''.
			bool isAll = false;
			string[] Statuses = sScheduleStatus.Split(',');

			int iStatus = 0;
			if (sScheduleStatus.Contains(xcAdminResources.ALL))
				isAll = true;

			// no way to filter it all out. So just report all
			if (!(isAll))
			{
				foreach (var s in Statuses)
				{
					// add all non "ALL" statuses.
					if (iStatus == 0)
					{
						returnVal = returnVal + "'" + s + "'";
						iStatus++;
					}
					else
						returnVal = returnVal + ",'" + s + "'";
				}
				returnVal = "(" + returnVal + ")";
				returnVal = " and " + FieldName + "  in " + returnVal;
				sScheduleStatus = returnVal;
			}
			return returnVal;
		}

		/// <summary>
		/// Return the audit records of a scheduled job
		/// </summary>
		/// <param name="StartDate">to start at iff object has a last execution date</param>
		/// <param name="EndDate">to end by iff object has a last execution date</param>
		/// <param name="isFromScheduler">bypass configuration limits only if true</param>
		public static DataTable GetScheduledJobAudit(string culture, string StartDate, string EndDate, int ScheduledJobId, bool isFromScheduler)
		{
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			// Same limit-plus-one cap, then returns the audit rows of one scheduled job between
			// the two dates.
			int iLimit = ReportLimit(isFromScheduler);
			if (iLimit > 0)
			{
				dbman.ExecuteSQL("MAIN", "SET ROWCOUNT " + Common.xc2string(iLimit + 1));
			}

			Dictionary<string, object> parms = new Dictionary<string, object>();
			string queryName = "GET_AUDIT_AND_TASKTYPE";
			DateTime dtstart = DateTime.Parse(StartDate);
			DateTime dtend = DateTime.Parse(EndDate);
			parms.Add("@ScheduledJobId", ScheduledJobId);
			parms.Add("@StartDate", dtstart);
			parms.Add("@EndDate", dtend);
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", dbman.getSQL("SQL_Reports", queryName), parms, true);
			Check42Many(dt, isFromScheduler);
			dbman.CloseAll();

			return dt;
		}
		#endregion
		#region Body
		#region DropDowns
		public static DataTable GetSiteDefinitions(string sCulture)
		{
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(sCulture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sCulture);

			Belvovan.Datalayer.xcDataManager dbman =
                quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", "SQL_Reports", "GET_WEB_TEMPLATE", null);
			dbman.CloseAll();
			// The query's first row is overwritten with the 'All' code and localized label to
			// serve as the no-filter entry. Tables with no rows or a single column are returned as
			// read.
			if (dt.Rows.Count > 0 && dt.Columns.Count > 1)
			{
				dt.Rows[0][0] = WEB_TEMPLATE_CODE_ALL;
				dt.Rows[0][1] = xcAdminResources.ALL;
			}
			return dt;
		}
		[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
		public static DataSet GetServerWmiData()
		{
			var ds = new DataSet();
			// Everything runs inside RunWithElevatedPrivileges. The DataSet gets one table per
			// farm server that accepts a WMI connection, with a row per disk that passes the
			// drive-type check, each row repeating the server's OS fields.
			Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
			{
				Belvovan.Datalayer.xcDataManager dbman = new Belvovan.Lib.WebDataManager();
				string scriptName = "";
				string pcName = "";
				List<string> serverList = new List<string>();

				// Queries
				string cimRoot = dbman.getSQL("WMI", "CIMROOT");
				string osQuery = dbman.getSQL("WMI", "GET_WIN32_OPERATINGSYSTEM");
				string diskQuery = dbman.getSQL("WMI", "GET_WIN32_LOGICALDISK");

				// Add server names to the list 
				SPFarm farm = SPFarm.Local;
				int index = 0;
				// Server names are uppercased and compared with Environment.MachineName to choose
				// between a local and a remote scope.
				foreach (SPServer server in farm.Servers)
				{
					serverList.Add(server.DisplayName.ToUpper());
					index++;
				};

				ManagementScope scope;
				string localMachine = System.Environment.MachineName;
				string sWindowsDir = "";
				string sOsCaption = "";
				string sOsVersion = "";
				string sOsManufacturer = "";

				// Get Operating System info
				foreach (var serverName in serverList)
				{
					pcName = serverName;
					ObjectQuery wql;
					ManagementObjectSearcher srch;
					// The local machine uses the default ManagementScope. Other servers use a path
					// made of two backslashes, the server name and the CIMROOT text from the WMI
					// query set.
					if (pcName == localMachine)
					{
						scope = new ManagementScope();
					}
					else
					{
						scriptName = "\\\\" + pcName + cimRoot;
						scope = new ManagementScope(scriptName);
					}
					try
					{
						// A server that refuses the connection is logged and skipped, and no table
						// is added for it.
						scope.Connect();
					}
					catch (Exception ex)
					{
						LoggingUtil.WriteTrace(TraceLevel.Error, "WMI connection is failed. Machine Name:" + scriptName + "\n Error Stack Trace:" + ex.ToString(), Traverse.TraverseTimingSwitch, 240);
						continue;
					}

					// Temp table
					var dt = new DataTable();
					dt.Columns.Add("Server", typeof(string));
					dt.Columns.Add("WindowsDirectory", typeof(string));
					dt.Columns.Add("Caption", typeof(string));
					dt.Columns.Add("Version", typeof(string));
					dt.Columns.Add("Manufacturer", typeof(string));
					dt.Columns.Add("DriveType", typeof(UInt32));
					dt.Columns.Add("Name", typeof(string));
					dt.Columns.Add("Description", typeof(string));
					dt.Columns.Add("MediaType", typeof(string));
					dt.Columns.Add("DiskSize", typeof(System.UInt64));
					dt.Columns.Add("FreeDiskSpace", typeof(decimal));
					dt.Columns.Add("UsedDiskSpace", typeof(decimal));
					dt.Columns.Add("FreeDiskSpacePercent", typeof(double));
					dt.Columns.Add("UsedDiskSpacePercent", typeof(double));

					wql = new ObjectQuery(osQuery);
					srch = new ManagementObjectSearcher(scope, wql);
					// OS fields come from the last object the OS query returns and are copied into
					// every disk row of this server.
					foreach (ManagementObject osObject in srch.Get())
					{
						sWindowsDir = osObject["WindowsDirectory"].ToString();
						sOsCaption = osObject["Caption"].ToString();
						sOsVersion = osObject["Version"].ToString();
						sOsManufacturer = osObject["Manufacturer"].ToString();
					}

					decimal nDiskSize = 0;
					decimal nFreeDisk = 0;
					decimal nUsedDisk = 0;
					decimal nFreePercent = 0;
					decimal nUsedPercent = 0;

					wql = new ObjectQuery(diskQuery);
					srch = new ManagementObjectSearcher(scope, wql);
					foreach (ManagementObject diskObject in srch.Get())
					{
						// Check if Local Disk
						if (!diskObject["DriveType"].ToString().Equals("3")) continue;

						DataRow row = dt.NewRow();
						row["WindowsDirectory"] = sWindowsDir;
						row["Caption"] = sOsCaption;
						row["Version"] = sOsVersion;
						row["Manufacturer"] = sOsManufacturer;
						row["Server"] = pcName;
						row["DriveType"] = diskObject["DriveType"].ToString();
						row["Name"] = diskObject["Name"].ToString();
						row["Description"] = diskObject["Description"].ToString();
						row["MediaType"] = diskObject["MediaType"].ToString();

						// Sizes are divided by 1024³ and rounded to one decimal, and percentages
						// are the share times 100. Example: Size 536870912000 and FreeSpace
						// 134217728000 give DiskSize 500.0, FreeDiskSpace 125.0, UsedDiskSpace
						// 375.0, 25.0 percent free and 75.0 percent used. A size of 0 gives 0 for
						// both percentages.
						nDiskSize = Common.xc2decimal(diskObject["Size"]);
						nFreeDisk = Common.xc2decimal(diskObject["FreeSpace"]);
						nUsedDisk = nDiskSize - nFreeDisk;

						if (nDiskSize != 0)
						{
							nFreePercent = nFreeDisk / nDiskSize;
							nUsedPercent = nUsedDisk / nDiskSize;
						}
						else
						{
							nFreePercent = 0;
							nUsedPercent = 0;
						}

						row["DiskSize"] = Math.Round((nDiskSize / 1073741824m), 1);
						row["FreeDiskSpace"] = Math.Round((nFreeDisk / 1073741824m), 1);
						row["UsedDiskSpace"] = Math.Round((nUsedDisk / 1073741824m), 1);
						row["FreeDiskSpacePercent"] = Math.Round((nFreePercent * 100m), 1);
						row["UsedDiskSpacePercent"] = Math.Round((nUsedPercent * 100m), 1);

						dt.Rows.Add(row);
					}
					ds.Tables.Add(dt);
				}
			});
			return ds;
		}
		#endregion
		/// <summary>
		/// Get drop-down of Schedule Status codes
		/// </summary>
		public static DataTable GetScheduleStatusCodes()
		{
			DataTable returnVal = new DataTable()
			{
				Columns = { { "sLabel", typeof( string ) }, { "sValue", typeof( string ) } }
			};
			DataRow row = returnVal.NewRow();
			// The All entry uses the localized label as its value too; GetScheduledJobs tests
			// @SCHEDSTATUS for that label with Contains.
			row["sLabel"] = xcAdminResources.ALL;
			row["sValue"] = xcAdminResources.ALL;
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.Pending;
			row["sValue"] = "Pending";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.Running;
			row["sValue"] = "Running";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.Retired;
			row["sValue"] = "Retired";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.CancellingJob;
			row["sValue"] = "Cancelling";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.CancelledJob;
			row["sValue"] = "Cancelled";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["sLabel"] = xcAdminResources.Inactive;
			row["sValue"] = "Inactive";
			returnVal.Rows.Add(row);

			return returnVal;
		}
		public static DataTable GetScheduledJobTypes()
		{
			DataTable returnVal = new DataTable()
			{
				Columns = { { "JobTypeLabel", typeof( string ) }, { "JobTypeValue", typeof( string ) } }
			};
			DataRow row = returnVal.NewRow();
			row["JobTypeLabel"] = xcAdminResources.ALL;
			// As with schedule statuses, the localized All label is the value that
			// GetScheduledJobs expands to the four types listed below.
			row["JobTypeValue"] = xcAdminResources.ALL;
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["JobTypeLabel"] = xcAdminResources.ScheduledJobType_Actions;
			row["JobTypeValue"] = "Action";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["JobTypeLabel"] = xcAdminResources.ScheduledJobType_Alerts;
			row["JobTypeValue"] = "Alert";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["JobTypeLabel"] = xcAdminResources.ScheduledJobType_Reports;
			row["JobTypeValue"] = "Report";
			returnVal.Rows.Add(row);

			row = returnVal.NewRow();
			row["JobTypeLabel"] = xcAdminResources.ScheduledJobType_Compliance;
			row["JobTypeValue"] = "Compliance";
			returnVal.Rows.Add(row);

			return returnVal;
		}
		public static DataTable GetAvailablePermissionsBackups(string siteGuid, string webGuid)
		{
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			string queryName = "GET_AVAILABLE_PERMISSIONS_BACKUPS";
			// Backups are filtered by the current farm id and by the given site and web guids, all
			// passed as strings.
			parms.Add("@FarmGuid", Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString());
			parms.Add("@SiteGuid", siteGuid);
			parms.Add("@WebGuid", webGuid);
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", "SQL_Reports", queryName, parms);
			dbman.CloseAll();
			return dt;
		}
		public static string GetPermissionBackup(string backupId)
		{
			Belvovan.Datalayer.xcDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			string sCsvPermissionList = string.Empty;
			parms.Add("@BackupId", backupId);
			CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL_Reports", "GET_PERMISSIONS_BACKUP", parms);
			// Returns the PermissionList text of the first matching backup, or an empty string
			// when none matches.
			if (dr.Read())
			{
				sCsvPermissionList = dr["PermissionList"].ToString();
			}
			dr.Close();
			dbman.CloseAll();
			return sCsvPermissionList;

		}
		public static DataTable GetCachedAnomalousActivity()
		{
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", "SQL_Actions", "GET_ANOMALOUS_ACTIVITY_DATA", parms);

			dbman.CloseAll();
			return dt;
		}
		#endregion

		public static void createColumns(string[] sAttributes, DataTable dt)
		{
			// Adds columns to dt for each name in sAttributes. Definitions come from Columns.xml,
			// parsed once into a dictionary from TYPE NAME to column list and kept in the cache
			// under REPORTCOLUMNS, so later calls reuse it. A name with a definition expands to
			// all of its ReportColumn entries; any other name becomes one string column in upper
			// case.
			Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
			{
				Dictionary<string, List<ReportColumn>> cols = (Dictionary<string, List<ReportColumn>>)Belvovan.CommonCore.xcCache.getStoredCacheObject("REPORTCOLUMNS", false);
				if (cols == null)
				{
					System.Xml.XmlDocument doc = null;
					// Hosted support
					if (Belvovan.SPAccessCore.SPAccessC.isHosted)
					{
						// Hosted installations read Columns.xml through the app-data
						// configuration. Others load it from the default path for the current
						// HttpContext, when the file exists.
						doc = Belvovan.Core.Logic.ConfSetMethods.GetAppDataByFileName("Columns.xml", Belvovan.Lib.ConfigSetMethods.CPWeb);
					}
					else
					{
						string fileName;
						System.Web.HttpContext context = System.Web.HttpContext.Current;
						fileName = CoreCommon.getDefaultPath("Columns.xml", context);
						if (System.IO.File.Exists(fileName))
						{
							doc = new System.Xml.XmlDocument();
							// With no XmlResolver, loading does not fetch external DTDs or
							// entities.
							doc.XmlResolver = null;
							doc.Load(fileName);
						}
					}
					if (doc != null)
					{
						XmlNodeList attNodes = doc.GetElementsByTagName("TYPE");
						cols = new Dictionary<string, List<ReportColumn>>();
						foreach (System.Xml.XmlNode node in attNodes)
						{
							// Every TYPE element needs a NAME attribute, and NAME values must be
							// unique, because Dictionary.Add throws on a repeated key.
							string nodeName = node.Attributes["NAME"].Value;
							List<ReportColumn> lstNodes = new List<ReportColumn>();
							foreach (System.Xml.XmlNode columnNode in node.ChildNodes)
							{
								lstNodes.Add(new ReportColumn(columnNode));
							}
							cols.Add(nodeName, lstNodes);
						}
						Belvovan.CommonCore.xcCache.StoreCacheObject(cols, "REPORTCOLUMNS", -1);
					}
					else
					{
						// Without a document nothing is cached, and the exception leaves this
						// method. GetFarmFeatureDefinitions, for one, catches and logs it.
						throw new Exception("File Columns.xml doesn't exist");
					}
				}

				foreach (string att in sAttributes) // e.g. ROLEASSIGNMENT
				{
					if (!cols.ContainsKey(att))
					{
						// Example: 'Type' without a definition becomes column 'TYPE'. Access by
						// 'Type' still finds it, because DataColumnCollection falls back to a
						// case-insensitive match. Adding a name that already exists in dt throws.
						dt.Columns.Add(att.ToUpper(), typeof(System.String));
					}
					else
					{
						foreach (ReportColumn colDef in cols[att])
						{
							colDef.addColumn(dt);
						}
					}
				}
			});
		}

		public static DataTable createEmptyTable(string[] sColumns, string sTableName)
		{
			// Creates a table named sTableName and applies createColumns to it.
			DataTable dt = new DataTable(sTableName);
			createColumns(sColumns, dt);
			return dt;
		}

		public static List<string> GetGUIDListOfAccessbleSites(SPSite site, string user, System.Web.HttpContext context, bool isAction)
		{
			var lstWebGuids = new List<string>();
			// Lists the ids of the webs in the site collection that Details1.isSiteAccessible
			// accepts for the user. A site collection failing isSCUsageProcessable returns an
			// empty list.
			if (ExtremeReportsOperation.isSCUsageProcessable(site))
			{
				foreach (SPWeb web in site.AllWebs)
				{
					if (Details1.isSiteAccessible(web, user, true, context, isAction))
					{
						lstWebGuids.Add(web.ID.ToString());
					}
					// Each SPWeb handed out by AllWebs is disposed here, whether accessible or
					// not, so its resources are released during the loop.
					web.Dispose();
				}
			}
			return lstWebGuids;
		}

		/// <summary>
		/// method will return list of sites guids that are accessible by given user
		/// </summary>
		public static List<String> GetGUIDListOfAccessbleSites(Belvovan.SPObjects.IxcCPSite site, string user, System.Web.HttpContext context, bool isAction)
		{
			var lstWebGuids = new List<string>();

			// Dispatches by wrapper type. A server-side CPSite is unwrapped to its SPSite and
			// handled by the overload above. A client-object-model site is walked by web guid
			// without the isSCUsageProcessable check. Any other type yields an empty list.
			if (site is Belvovan.SPAccessCore.CPSite)
			{
				return GetGUIDListOfAccessbleSites(((Belvovan.SPAccessCore.CPSite)site).GetSPSite(), user, context, isAction);
			}
			if (site is Belvovan.SPAccessCore.ClientOM.CPSiteClient)
			{
				var cpSite = site as Belvovan.SPAccessCore.ClientOM.CPSiteClient;
				foreach (var web in cpSite.AllWebGuids())
				{
					if (Details1.isSiteAccessible(cpSite.GetWeb(web), user, true, context, isAction))
					{
						lstWebGuids.Add(web.ToString());
					}
				}
			}
			return lstWebGuids;
		}

		/// <summary>
		/// returns dictionary where key=guid and value=web url
		/// </summary>
		public static Dictionary<string, string> GetUrlListOfAccessbleSitesByGuid(SPSite site, string user, System.Web.HttpContext context, bool isAction)
		{
			var dictWebGuids2Url = new Dictionary<string, string>();
			// Same filter as the SPSite overload of GetGUIDListOfAccessbleSites, but keeps each
			// web's Url under its id.
			if (ExtremeReportsOperation.isSCUsageProcessable(site))
			{
				foreach (SPWeb web in site.AllWebs)
				{
					if (Details1.isSiteAccessible(web, user, true, context, isAction))
					{
						dictWebGuids2Url.Add(web.ID.ToString(), web.Url);
					}
					web.Dispose();
				}
			}
			return dictWebGuids2Url;
		}

		/// <summary>
		/// Returns the partition list for the loggingn database
		/// </summary>
		public static string getPartionsList(DateTime dtstart, DateTime dtend, Belvovan.Lib.WebDataManager dbman)
		{
			// Uses the MAIN connection.
			return getPartionsList(dtstart, dtend, dbman, "MAIN");
		}
		/// <summary>
		/// Returns the partition list for the database connection name given
		/// </summary>
		public static string getPartionsList(DateTime dtstart, DateTime dtend, Belvovan.Lib.WebDataManager dbman, string Conname)
		{
			StringBuilder partIds = new StringBuilder(20);
			Dictionary<string, object> parms = new Dictionary<string, object>();
			// if start date start is 365 or more days prior to current date, to get all of the partitions
			DateTime start = dtstart;
			DateTime end = dtend;
			// A range starting more than 365 whole days ago is replaced by the last year up to
			// now, so the given end is ignored in that case. Example: a start 400 days back gives
			// a start one year before now and an end of now.
			System.TimeSpan diff = System.DateTime.Now.Subtract(start);
			if (diff.Days > 365)
			{
				start = System.DateTime.Now.AddYears(-1);
				end = System.DateTime.Now;
			}
			parms.Add("@STARTDATE", start);
			// The end moves to one second before the next day at the same time of day: an end of
			// day D at 00:00 becomes D at 23:59:59.
			parms.Add("@ENDDATE", end.AddDays(1).AddSeconds(-1));
			CPSqlDataReader dr = null;
			try
			{
				dr = dbman.GetDatareaderWParms(Conname, dbman.getSQL("SQL_14", "GET_PARTITIONS"), parms);
				while (dr.Read())
				{
					partIds.Append(Common.xc2string(dr["PartitionId"]) + ",");
				}
				// The result is a comma list such as '3,4,7' after the trailing comma is trimmed.
				// With no partitions it is '-1', so the IN list substituted into the caller's SQL
				// is never empty. On an error the exception is logged and the text collected so
				// far is returned.
				if (partIds.Length > 0)
				{
					partIds.Remove(partIds.Length - 1, 1);
				}
				else
				{
					partIds.Append("-1");
				}
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error getting partition ID's: '{0}' - '{1}'", ex.Message, ex.StackTrace), Traverse.TraverseTimingSwitch);
			}
			finally
			{
				dbman.WriteEndTime();
				if (dr != null && !dr.IsClosed)
				{
					dr.Close();
				}
			}
			return partIds.ToString();
		}

		/// <summary>
		/// Returns the list box parameters by comma separation
		/// </summary>
		public static String[] GetListBoxParameters(string sParms)
		{
			// Plain comma split without trimming: 'a, b' gives 'a' and ' b'.
			String[] arParameters = sParms.Split(',');
			return arParameters;
		}

		/// <summary>
		/// Returns the list box parameters by comma separation
		/// </summary>
		public static string[] GetListBoxParameters(string sParms, bool toLower)
		{
			if (toLower) sParms = sParms.ToLower();
			return GetListBoxParameters(sParms);
		}
		/// <summary>
		/// Returns the SQL file name by version, depending on the SharePoint version
		/// </summary>
		public static string GetFileByVersion()
		{
			return GetFileByVersion("SQL");
		}
		/// <summary>
		/// Return the file by version - depending on the SharePoint version
		/// </summary>
		public static string GetFileByVersion(string sFileName)
		{
			return GetFileByVersion(sFileName, true);
		}
		public static string GetFileByVersion(string sFileName, bool DontAlterInVersion15)
		{
			// The given name is replaced, not suffixed. Example: on version 15 with
			// DontAlterInVersion15 false the result is 'SQL_15'. On 15 with true, or on 14, it is
			// 'SQL_14'. Below 14 the given name is returned. The parameterless and one-argument
			// overloads pass true, so they never return 'SQL_15'.
			if (VersionCompatible.VersionNumber >= SPVersion.SPV15
				&& !DontAlterInVersion15)
			{
				sFileName = "SQL_15";
			}
			else if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
			{
				sFileName = "SQL_14";
			}
			return sFileName;
		}

		/// <summary>
		/// Get the User name by ID
		/// </summary>
		public static string GetWebUserNameById(int UserId, SPWeb site)
		{
			// User id -1 maps to the SharePoint system account text. An id that cannot be resolved
			// yields '#' plus the id, for example '#42', because lookup errors are swallowed.
			if (UserId == -1) return "SHAREPOINT\\System";
			string name = "#" + UserId;
			try
			{
				SPUser user = site.AllUsers.GetByID(UserId);
				if (user != null) name = user.Name;
			}
			catch
			{
			}
			return name;
		}
		public static string GetWebUserNameById(int UserId, Belvovan.SPObjects.IxcCPWeb site)
		{
			// The client object model resolves through the wrapper's user collection, with the
			// same -1 and '#id' rules. Server mode unwraps to SPWeb and reuses the overload above.
			if (Belvovan.SPAccessCore.SPAccessC.isClientOM)
			{
				if (UserId == -1) return "SHAREPOINT\\System";
				string name = "#" + UserId;
				try
				{
					Belvovan.SPObjects.IxcCPUser user = site.GetAllUsers().GetByID(UserId);
					if (user != null) name = user.Name;
				}
				catch
				{
				}
				return name;
			}
			else
			{
				SPWeb postSite = ((Belvovan.SPAccessCore.CPWeb)site).GetWeb();
				return GetWebUserNameById(UserId, postSite);
			}
		}

		/// <summary>
		/// Get the User name by ID as well as user login
		/// </summary>
		public static string GetWebUserNameAndLoginById(int UserId, SPWeb site, out string userLogin)
		{
			userLogin = "";
			// Same rules as GetWebUserNameById, also returning the login; an unresolved id leaves
			// userLogin empty.
			if (UserId == -1)
			{
				userLogin = "SHAREPOINT\\System";
				return "SHAREPOINT\\System";
			}
			string name = "#" + UserId;
			try
			{
				SPUser user = site.AllUsers.GetByID(UserId);
				if (user != null)
				{
					name = user.Name;
					userLogin = user.LoginName;
				}
			}
			catch
			{
			}
			return name;
		}

		/// <summary>
		/// GetUserDeletedFromContentDB from the content DB
		/// </summary>
		/// <param name="UserId">User ID</param>
		/// <param name="site">SPWeb object</param>
		/// <param name="userLogin">User login</param>
		/// <returns>the user name read from the DB, or 'User Deleted' if it can't be retrieved</returns>
		public static string GetUserDeletedFromContentDB(int UserId, SPWeb site, out string userLogin)
		{
			string name = string.Empty;
			string strDeleted = string.Format("User Deleted");

			// Server mode asks the content database for the user, and a non-empty login returns
			// that name and login. The client object model and a missing user both return 'User
			// Deleted' with an empty login.
			if (!SPAccessC.isClientOM)
			{
				userLogin = "";
				KeyValuePair<string, string> kvp = Common.GetUserInfoFronDB(site.Site, UserId);

				//return user from SQL
				if (!string.IsNullOrEmpty(kvp.Key))
				{
					name = kvp.Value;
					userLogin = kvp.Key;
				}
				else
				{
					userLogin = string.Empty;
					name = strDeleted;
				}
			}
			else
			{
				userLogin = string.Empty;
				name = strDeleted;
			}

			return name;
		}

		#region AVAILABLE DATES
		public static DataSet GetDatesAvailable(string culture)
		{
			// Rows come in this order: the static LAST entries when MOSS is installed, today as
			// the Cumulative entry, then the previous days when MOSS is installed. DateFull holds
			// DateTime.ToString() in the current culture, and DisplayDate holds the label or the
			// short date.
			DataTable dt = new DataTable("AvailDates");
			dt.Columns.Add("DisplayDate", typeof(System.String));
			dt.Columns.Add("DateFull", typeof(System.String));

			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// Static Values:
			if (SPAccess.isMossInstalled())
				addStaticDateValues(dt, false);

			// Get the Current Culture
			DataRow row = dt.NewRow();
			// The Cumulative row carries today's date.
			DateTime dtd = System.DateTime.Today;
			row["DateFull"] = dtd.ToString();
			row["DisplayDate"] = xcAdminResources.Cumulative;
			dt.Rows.Add(row);

			// 31 Days from Today
			if (SPAccess.isMossInstalled())
			{
				for (int i = 1; i <= 31; i++)
				{
					row = dt.NewRow();
					// i runs from 1 to 31, so the list ends 31 days before today.
					DateTime lastNdays = System.DateTime.Today.AddDays(-1 * i);
					row["DateFull"] = lastNdays.ToString();
					row["DisplayDate"] = lastNdays.ToShortDateString();
					dt.Rows.Add(row);
				}
			}
			return new DataSet("UserData") { Tables = { dt } };
		}
		/// <summary>
		/// Returns the dates available in the log, optionally with the static values
		/// </summary>
		public static DataSet GetXcDatesAvailable(string culture, bool AddStaticValues, bool removeCumulative)
		{
			DataTable dt = new DataTable("AvailDates");
			dt.Columns.Add("DisplayDate", typeof(System.String));
			dt.Columns.Add("DateFull", typeof(System.String));
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
				xcAdminResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			}
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			string add2Query = "";
			// With static values, the query name gets the suffix '1' (GET_DATE_AVAIL_XC1). Without
			// them, a 'NOW' entry comes first instead.
			if (AddStaticValues)
			{
				add2Query = "1";
			}
			else
			{
				DataRow nowRow = dt.NewRow();
				nowRow["DateFull"] = "NOW";
				nowRow["DisplayDate"] = xcAdminResources.Now;
				dt.Rows.Add(nowRow);
			}
			// Static Values:
			if (AddStaticValues && SPAccess.isMossInstalled())
				addStaticDateValues(dt, false);

			CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "GET_DATE_AVAIL_XC" + add2Query);
			bool bGoOn = true;
			string sDispDate = null;
			bool bFirst = true;
			// The non-short-circuit '&' calls Read before bGoOn is tested. When static values are
			// requested, the first date is relabeled Cumulative. Without MOSS, bGoOn then stops
			// the loop after that one row.
			while (dr.Read() & bGoOn)
			{
				DateTime dtr = (DateTime)(dr["FullDate"]);
				sDispDate = dtr.ToShortDateString();
				if (bFirst & AddStaticValues)
				{
					bFirst = false;
					sDispDate = xcAdminResources.Cumulative;
					if (AddStaticValues && !SPAccess.isMossInstalled())
						bGoOn = false;
				}
				DataRow row = dt.NewRow();
				// DateFull uses the sortable 's' pattern, year-month-day then 'T' and time, rather
				// than the culture format.
				row["DateFull"] = dtr.ToString("s");
				row["DisplayDate"] = sDispDate;
				// Today's date is dropped only when removeCumulative is set and MOSS is installed;
				// every other row is kept.
				if (!(dtr.Date == DateTime.Today) || !removeCumulative || !SPAccess.isMossInstalled())
				{
					dt.Rows.Add(row);
				}
			}
			dr.Close();
			dbman.CloseAll();
			return new DataSet("UserData") { Tables = { dt } };
		}
		#endregion

		public static void FillRulesArrays(ref List<string> lstLabels, ref List<string> lstValues)
		{
			Dictionary<string, string> dct = new Dictionary<string, string>(); ;
			// Policy rule keys go to labels and values go to values, in the dictionary's
			// enumeration order. Both lists are appended to, not cleared.
			dct = Belvovan.Core.Logic.Operations.PolicyActions.GetPolicyRules(xcAdminResources.ALL);
			foreach (string s in dct.Keys)
			{
				lstLabels.Add(s);
				lstValues.Add(dct[s].ToString());
			}
		}
		public static DataSet GetDropdownCodes(string culture, string SessionId, string dropdown, string dsname)
		{
			DataTable dt = new DataTable("Dropdown_DS");
			// Builds a two-column sLabel/sValue table for one named dropdown. Each candidate is a
			// pair of lists in Codes and Label under the same key; row i takes Label[key][i] as
			// sLabel and Codes[key][i] as sValue. Both lists must therefore have the same length
			// and order. An unknown dropdown name gives an empty table.
			bool bIsCompleteList = false;
			if (dropdown == "ListTypesComplete")
			{
				bIsCompleteList = true;
			}
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
				xcAdminResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			}
			String[] TypeCode = new String[] { ReportsCommon.WEB_TEMPLATE_CODE_ALL, "ACT", "DEACT" };
			String[] Type = new String[] { xcAdminResources.Any, xcAdminResources.Activated, xcAdminResources.Deactivated };
			String[] TrendCode = new String[] { "ST", "AT", "SC", "AL" };
			String[] TrendDesc = new String[] { xcAdminResources.StorageMB, xcAdminResources.Activity, xcAdminResources.SiteCount, xcAdminResources.All1 };
			String[] SolCode = new String[] { "Any", "farmonly", "sandboxedonly" };
			String[] SolDesc = new String[] { xcAdminResources.ALL, xcAdminResources.FarmSolutionsOnly, xcAdminResources.SandboxedSolutionsOnly };
			// remove the Activity report for client OM
			if (SPAccessC.isClientOM)
			{
				// In client object model mode the activity trend is removed from both arrays, so
				// codes and descriptions stay aligned.
				TrendCode = TrendCode.Where(x => (x != "AT")).ToArray();
				TrendDesc = TrendDesc.Where(x => (x != xcAdminResources.Activity)).ToArray();
			}
			String[] PermType = new String[] { "Available", "Defined", "Used", "NotInUse", "DefinedNotInUse" };
			String[] PermDesc = new String[] { xcAdminResources.Available, xcAdminResources.Defined, xcAdminResources.InUse, xcAdminResources.AvailableNotInUse, xcAdminResources.DefinedNotInUse };
			String[] spStatusCode = new String[] { SPWorkflowState.All.ToString(), SPWorkflowState.Cancelled.ToString(), SPWorkflowState.Completed.ToString(), SPWorkflowState.Expired.ToString(), SPWorkflowState.Expiring.ToString(), SPWorkflowState.Faulting.ToString(), SPWorkflowState.HasNewEvents.ToString(), SPWorkflowState.Locked.ToString(), SPWorkflowState.None.ToString(), SPWorkflowState.NotStarted.ToString(), SPWorkflowState.Orphaned.ToString(), SPWorkflowState.Running.ToString(), SPWorkflowState.Suspended.ToString(), SPWorkflowState.Terminated.ToString() };
			String[] spStatusDesc = new String[] { xcAdminResources.ALL, xcAdminResources.SPCancelled, xcAdminResources.SPCompleted, xcAdminResources.SPExpired, xcAdminResources.SPExpiring, xcAdminResources.SPFaulting, xcAdminResources.SPHasNewEvents, xcAdminResources.SPLocked, xcAdminResources.SPNone, xcAdminResources.SPNotStarted, xcAdminResources.SPOrphaned, xcAdminResources.SPRunning, xcAdminResources.SPSuspended, xcAdminResources.SPTerminated };
			string sMostActive = xcAdminResources.UsageListItemMostActive;
			// On SPV12 the most-active item label is the last-30-days variant.
			if (VersionCompatible.VersionNumber == SPVersion.SPV12)
			{
				sMostActive = xcAdminResources.UsageListItemMostActive_Last30;
			}
			String[] usageUsageTypeCode = new String[] { "NOT_SELECTED", "ALL", "LLS", "LSS", "LLIN", "LSIN", "LIMA", "LILS", "LISS", "PMA", "WMA", "WLA", "WLS", "WSS", "SMA", "SLA", "SLS", "SSS", "UMA", "ULA" };
			String[] usageUsageTypeDesc = new String[] { xcAdminResources.Select, xcAdminResources.ALL, xcAdminResources.UsageListLargestStorage, xcAdminResources.UsageListSmallestStorage, xcAdminResources.UsageListLargestItemNo, xcAdminResources.UsageListSmallestItemNo, sMostActive, xcAdminResources.UsageListItemLargestStorage, xcAdminResources.UsageListItemSmallestStorage, xcAdminResources.UsagePageMostActive, xcAdminResources.UsageWebMostActive, xcAdminResources.UsageWebLeastActive, xcAdminResources.UsageWebLargestStorage, xcAdminResources.UsageWebSmallestStorage, xcAdminResources.UsageSiteMostActive, xcAdminResources.UsageSiteLeastActive, xcAdminResources.UsageSiteLargestStorage, xcAdminResources.UsageSiteSmallestStorage, xcAdminResources.UsageUserMostActive, xcAdminResources.UsageUserLeastActive };
			String[] usageListTypeCode = new String[] { ReportsCommon.WEB_TEMPLATE_CODE_ALL, SPListTemplateType.GenericList.ToString(), SPListTemplateType.DocumentLibrary.ToString(), SPListTemplateType.DiscussionBoard.ToString(), SPListTemplateType.Survey.ToString(), SPListTemplateType.IssueTracking.ToString() };
			String[] usageListTypeDesc = new String[] { xcAdminResources.ALL, xcAdminResources.ListBaseType_GenericList, xcAdminResources.ListBaseType_DocLibrary, xcAdminResources.ListBaseType_DiscussionBoard, xcAdminResources.ListBaseType_Survey, xcAdminResources.ListBaseType_IssueTracking };
			String[] DuplTypeCode = new String[] { ReportsCommon.WEB_TEMPLATE_CODE_ALL, "1", "100" };
			String[] DuplDesc = new String[] { xcAdminResources.ALL, xcAdminResources.ListBaseType_DocLibraries, xcAdminResources.ListBaseType_ListItemAttachments };
			String[] DuplTypeExts = DuplicateFilesOperation.GetFileExtensionList(true).ToArray();
			String[] DuplTypeExtsNot = DuplicateFilesOperation.GetFileExtensionList(false).ToArray();
			String[] DuplTypeFNms = DuplicateFilesOperation.GetFileNameList(true).ToArray();
			String[] DuplTypeFNmsNot = DuplicateFilesOperation.GetFileNameList(false).ToArray();
			String[] DuplSortByCode = new String[] { "FileNam", "DuplNum", "FileSize" };
			String[] DuplSortByDesc = new String[] { xcAdminResources.SortByFileName, xcAdminResources.SortByDuplicateNum, xcAdminResources.SortByFileSize };

			// Policy rules are loaded only when that dropdown is requested; otherwise these lists
			// stay empty and produce no rows.
			List<string> PolicyRules = new List<string>();
			List<string> PolDesc = new List<string>();

			if (dropdown == "PolicyRules")
				FillRulesArrays(ref PolDesc, ref PolicyRules);

			List<string> OrphanedCode = new List<string>() { xcAdminResources.ShowAllOrphans, xcAdminResources.DisabledOrphan, xcAdminResources.DeletedOrphan };
			List<string> OrphanedDesc = new List<string>() { ReportsCommon.WEB_TEMPLATE_CODE_ALL, Convert.ToString(OrphanedType.Disabled), Convert.ToString(OrphanedType.Deleted) };

			List<string> VersionTypeDesc = new List<string>() { ReportsCommon.WEB_TEMPLATE_CODE_ALL, "No Versioning", "Major Versions Only", "Major and Minor Versions", "Any Versioning" };
            List<string> VersionTypeCode = new List<string>() { ReportsCommon.WEB_TEMPLATE_CODE_ALL, Convert.ToString(VersionHistoryType.NoVersioning), Convert.ToString(VersionHistoryType.MajorVersions), Convert.ToString(VersionHistoryType.MajorAndMinorVersions), Convert.ToString(VersionHistoryType.AnyVersioning) };

			// The numeric entries are paired by position with the ltmp_code_ resources of the same
			// numbers in the description list below.
			List<string> ListTypeCodeComplete = new List<string>() { ReportsCommon.WEB_TEMPLATE_CODE_ALL, SPListTemplateType.DocumentLibrary.ToString(), SPListTemplateType.XMLForm.ToString(), SPListTemplateType.WebPageLibrary.ToString(), SPListTemplateType.PictureLibrary.ToString(), SPListTemplateType.DataConnectionLibrary.ToString(), 1300.ToString(), 2100.ToString(), 433.ToString(), SPListTemplateType.Announcements.ToString(), SPListTemplateType.Contacts.ToString(), SPListTemplateType.DiscussionBoard.ToString(), SPListTemplateType.Links.ToString(), SPListTemplateType.Events.ToString(), SPListTemplateType.Tasks.ToString(), SPListTemplateType.GanttTasks.ToString(), SPListTemplateType.IssueTracking.ToString(), SPListTemplateType.Survey.ToString(), SPListTemplateType.GenericList.ToString(), 1301.ToString(), 432.ToString(), SPListTemplateType.TasksWithTimelineAndHierarchy.ToString() };
			List<string> ListTypeDescComplete = new List<string>() { xcAdminResources.ALL, xcAdminResources.ltmp_code_101, xcAdminResources.ltmp_code_115, xcAdminResources.ltmp_code_119, xcAdminResources.ltmp_code_109, xcAdminResources.ltmp_code_130, xcAdminResources.ltmp_code_1300, xcAdminResources.ltmp_code_2100, xcAdminResources.ltmp_code_433, xcAdminResources.ltmp_code_104, xcAdminResources.ltmp_code_105, xcAdminResources.ltmp_code_108, xcAdminResources.ltmp_code_103, xcAdminResources.ltmp_code_106, xcAdminResources.ltmp_code_107, xcAdminResources.ltmp_code_150, xcAdminResources.ltmp_code_1100, xcAdminResources.ltmp_code_102, xcAdminResources.ltmp_code_100, xcAdminResources.ltmp_code_1301, xcAdminResources.ltmp_code_432, xcAdminResources.ltmp_code_171 };

			List<string> SPGpsCode = new List<string>() { xcAdminResources.Any, xcAdminResources.GRPSEMPTY, xcAdminResources.GRPSUNUSED, xcAdminResources.GRPSFUNCTIONING };

			dt.Columns.Add("sLabel", typeof(System.String));
			dt.Columns.Add("sValue", typeof(System.String));

			Dictionary<string, List<string>> Codes = new Dictionary<string, List<string>>();
			Dictionary<string, List<string>> Label = new Dictionary<string, List<string>>();

			Codes.Add("Trend", new List<string>(TrendDesc));
			Label.Add("Trend", new List<string>(TrendCode));
			Codes.Add("Summary", new List<string>(Type));
			Label.Add("Summary", new List<string>(TypeCode));
			Codes.Add("Status", new List<string>(spStatusDesc));
			Label.Add("Status", new List<string>(spStatusCode));
			Codes.Add("ContentTypes", new List<string>(PermDesc));
			Label.Add("ContentTypes", new List<string>(PermType));
			Codes.Add("PolicyRules", new List<string>(PolicyRules));
			Label.Add("PolicyRules", new List<string>(PolDesc));
			// usage types for Hierarchy
			Codes.Add("Usage_UsageTypes", new List<string>(usageUsageTypeCode));
			Label.Add("Usage_UsageTypes", new List<string>(usageUsageTypeDesc));
			Codes.Add("Usage_ListBaseTypes", new List<string>(usageListTypeCode));
			Label.Add("Usage_ListBaseTypes", new List<string>(usageListTypeDesc));

			Codes.Add("LimitOrphans", new List<string>(OrphanedCode));
			Label.Add("LimitOrphans", new List<string>(OrphanedDesc));

			Codes.Add("SolutionTypes", new List<string>(SolCode));
			Label.Add("SolutionTypes", new List<string>(SolDesc));
			Codes.Add("VersionTypes", VersionTypeCode);
			Label.Add("VersionTypes", VersionTypeDesc);
			Codes.Add("ListTypesComplete", ListTypeCodeComplete);
			Label.Add("ListTypesComplete", ListTypeDescComplete);

			// SP Groups
			Codes.Add("SPGpsLOV", new List<string>() { "SPGROUPSALL", xcAdminResources.GRPSEMPTY, xcAdminResources.GRPSUNUSED, xcAdminResources.GRPSFUNCTIONING });
			Label.Add("SPGpsLOV", SPGpsCode);

			Codes["SPGpsLOV"][0] = "SPGROUPSALL";
			// removing the unused filter when in client OM
			if (SPAccessC.isClientOM)
			{
				// GRPSUNUSED is removed from both lists, which keeps them aligned.
				Codes["SPGpsLOV"].Remove(xcAdminResources.GRPSUNUSED);
				Label["SPGpsLOV"].Remove(xcAdminResources.GRPSUNUSED);
			}

			Codes.Add("Duplicates_ListBaseTypes", new List<string>(DuplTypeCode));
			Label.Add("Duplicates_ListBaseTypes", new List<string>(DuplDesc));

			Codes.Add("Duplicates_FileExtensions", new List<string>(DuplTypeExts));
			Label.Add("Duplicates_FileExtensions", new List<string>(DuplTypeExtsNot));

			Codes.Add("Duplicates_ExcludeFileNames", new List<string>(DuplTypeFNms));
			Label.Add("Duplicates_ExcludeFileNames", new List<string>(DuplTypeFNmsNot));

			Codes.Add("Duplicates_SortByClause", new List<string>(DuplSortByCode));
			Label.Add("Duplicates_SortByClause", new List<string>(DuplSortByDesc));

			// Only the key equal to dropdown produces rows.
			foreach (string s in Label.Keys)
			{
				if (s == dropdown)
				{
					for (int i = 0; i < Label[s].Count; i++)
					{
						DataRow row = dt.NewRow();
						row["sLabel"] = Label[s][i];
						row["sValue"] = Codes[s][i];
						dt.Rows.Add(row);
					}
				}
			}

			// ListTypesComplete is re-sorted by sLabel. A copy is sorted through its DefaultView,
			// the original is refilled row by row, and AcceptChanges then marks the rows
			// unchanged.
			if (bIsCompleteList)
			{
                // Order the list types by label: copy the table, sort the copy and refill the original
                DataRow row = null;
                DataTable dtTemp = dt.Copy();
                dtTemp.DefaultView.Sort = "sLabel ASC";
                dt.Rows.Clear();
                foreach (DataRowView dr in dtTemp.DefaultView)
                {
                    row = dt.NewRow();
                    row["sLabel"] = dr["sLabel"];
                    row["sValue"] = dr["sValue"];
                    dt.Rows.Add(row);
                }
                dt.AcceptChanges();

			}
			// The DataSet is named after dsname, trimmed, or 'Permissions' when dsname is null or
			// empty.
			return new DataSet(string.IsNullOrEmpty(dsname) ? "Permissions" : dsname.Trim()) { Tables = { dt } };
		}
		public static DataSet GetDBDatesAvailable(string culture, bool blnPages)
		{
			DataTable dt = new DataTable("AvailDates");

			dt.Columns.Add("DisplayDate", typeof(System.String));
			dt.Columns.Add("DateFull", typeof(System.String));

			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// Collects distinct dates from every non-empty SSP connection string. Each one is read
			// under elevated privileges on the same dbman, which is opened as MAIN and fully
			// closed for each connection string.
			Dictionary<string, string> dicSSPConnectionStrings = SPAccess.GetAllSSPConnectionStrings();

			// use a new connection per db.
			Belvovan.Lib.WebDataManager dbman = new Belvovan.Lib.WebDataManager();
			foreach (string sConnString in dicSSPConnectionStrings.Values)
			{
				if (sConnString != "")
				{
					Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
					{
						dbman.OpenConnection("MAIN", sConnString);
						string dateSqlName = "GET_DATE_AVAIL";
						// Web analytics databases use the GET_DATE_AVAIL_WA query and others use
						// GET_DATE_AVAIL. Both come from GetFileByVersion(), which gives SQL_14 on
						// version 14 and up and SQL otherwise.
						if (SPAccess.isConnectionWA(sConnString))
							dateSqlName = "GET_DATE_AVAIL_WA";
						CPSqlDataReader dr = dbman.GetDatareader("MAIN", GetFileByVersion(), dateSqlName);
						while (dr.Read())
						{
							DateTime dtr = (DateTime)dr["FullDate"];

							if (blnPages == true)
							{
								// For page reports, only dates from the last 31 days are kept.
								if (dtr < DateTime.Today.AddDays(-31)) continue;
							}

							// only add if not already in display column
							if (dt.Select("DisplayDate ='" + dtr.ToShortDateString() + "'").Length == 0)
							{
								// A date already present by its short display text is skipped, so
								// the same day from several databases appears once.
								DataRow row = dt.NewRow();
								row["DateFull"] = dtr.ToString("s");
								row["DisplayDate"] = dtr.ToShortDateString();
								dt.Rows.Add(row);
							}
						}
						dr.Close();

						dbman.CloseAll();
					});
				}
			}
			//Sort
			DataTable dtn = dt.Clone();
			// The result starts with the static LAST entries, only LAST30 for pages, followed by
			// the dates newest first. Sorting DateFull as text works because the 's' pattern
			// orders lexically in time order.
			addStaticDateValues(dtn, blnPages);
			foreach (DataRow row in dt.Select("", "DateFull DESC"))
			{
				DataRow newRow = dtn.NewRow();
				newRow.ItemArray = row.ItemArray;
				dtn.Rows.Add(newRow);
			}

			return new DataSet("UserData") { Tables = { dtn } };
		}
		private static void addStaticDateValues(DataTable dt, bool blnPages)
		{
			// Adds LAST30, LAST60, LAST90, LAST6M and LAST12M, or only LAST30 when blnPages, with
			// labels taken from Traverse resources under the same keys. ParseInputDates turns
			// these codes back into date ranges.
			string[] sDays = new string[] { "30", "60", "90", "6M", "12M" };
			int iMOff = sDays.Length;
			if (blnPages) iMOff = 1;
			for (int i = 0; i < iMOff; i++)
			{
				DataRow row = dt.NewRow();
				string sValue = "LAST" + sDays[i];
				row["DateFull"] = sValue;
				row["DisplayDate"] = Traverse.ResourceManager.GetString(sValue, System.Threading.Thread.CurrentThread.CurrentCulture);
				dt.Rows.Add(row);
			}
		}
		#endregion

		public static Dictionary<string, object> InitWAQuery(DateTime dtstart, DateTime dtend, string sGuid, string sWebGuid, ref Belvovan.Lib.WebDataManager dbman)
		{
			string conStr = null;
			bool isQueryLoggingConnection = false;
			
			// Opens a new dbman on the site's SSP connection and returns the query parameters. It
			// returns null and leaves dbman untouched when sGuid is empty or no connection string
			// is found.
			if (!string.IsNullOrEmpty(sGuid))
			{
				// The SPSite is opened only to look up the connection string and is disposed by
				// the using block.
				using (SPSite site = new SPSite(new Guid(sGuid)))
				{
					bool bSCHierarchy = VersionCompatible.VersionNumber >= SPVersion.SPV15;
					conStr = SPAccess.GetSSPConnectionString(site, bSCHierarchy, out isQueryLoggingConnection);
				}
			}

			if (!string.IsNullOrEmpty(conStr))
			{
				dbman =	new Belvovan.Lib.WebDataManager();
				dbman.OpenConnection("MAIN", conStr);

				Dictionary<string, object> parms = new Dictionary<string, object>();
				// On version 15 and up, dates go through the adjusters with isLoggingConnection
				// true: the start is converted to UTC and the end is moved one day later in UTC.
				// The farm id and site guid are added. Below 15, a non-logging connection uses
				// analytics date ids and the analytics id of the site, or of the web when sWebGuid
				// is given. A logging connection below 15 gets an empty dictionary.
				if (SPVersion.Version >= SPVersion.SPV15)
				{
					parms.Add("@STARTDATE", GetAdjustedStartDate(dtstart));
					parms.Add("@ENDDATE", GetAdjustedEndDate(dtend, true));
					parms.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId());
					parms.Add("@GUID", sGuid);
				}
				else if (!isQueryLoggingConnection)
				{
					parms.Add("@STARTDATE", WADetails.GetDateId(dtstart));
					parms.Add("@ENDDATE", WADetails.GetDateId(dtend));
					Guid waId = Guid.Empty;
					if (string.IsNullOrEmpty(sWebGuid))
						waId = WADetails.GetWAId(new Guid(sGuid));
					else
						waId = WADetails.GetWebWAId(new Guid(sGuid), new Guid(sWebGuid));
					parms.Add("@GUID", waId);
				}

				return parms;
			}
			return null;
		}

		#region GET HIERARCHY
		public static Dictionary<string, object> InitSSPQuery(	string dtstart, string dtend, string sGuid, ref Belvovan.Lib.WebDataManager dbman)
		{

			string conStr = null;
			// @LEN is the length of the site collection URL as text, for example '27' for a
			// 27-character URL, or '1' when no site is given.
			string len = "1"; // The SC found on the database will be excluded
			if (sGuid != "")
			{
                using (SPSite site = new SPSite(new Guid(sGuid)))
				{
					bool isQueryLoggingConnection = false;
					bool bSCHierarchy = VersionCompatible.VersionNumber >= SPVersion.SPV14;
					conStr = SPAccess.GetSSPConnectionString(site, bSCHierarchy, out isQueryLoggingConnection);
					len = site.Url.Length.ToString();
				}
			}
			else
			{
				// Without a site guid, the first connection string from
				// GetAllSSPConnectionStrings(true) is used, and @GUID becomes the empty Guid text.
				Dictionary<string, string> dicSSPConnStr;
				dicSSPConnStr = SPAccess.GetAllSSPConnectionStrings(true);
				if (dicSSPConnStr.Count > 0)
				{
					bool bFirst = false;

					foreach (String sVal in dicSSPConnStr.Values)
					{
						if (!bFirst)
						{
							conStr = sVal;
							bFirst = true;
						}

					}
				}
				sGuid = Guid.Empty.ToString();
			}
			if (!string.IsNullOrEmpty(conStr))
			{
				dbman =	new Belvovan.Lib.WebDataManager();
				dbman.OpenConnection("MAIN", conStr);

				Dictionary<string, object> parms = new Dictionary<string, object>();

				// Dates stay strings. The start is converted to UTC text on version 14 and up. The
				// end is moved to one second before the next day and converted to UTC on 14 and
				// up; otherwise it is passed through xcDate2String.
				parms.Add("@STARTDATE", GetAdjustedStartDate(dtstart));
				parms.Add("@ENDDATE", GetAdjustedEndDate(dtend, (VersionCompatible.VersionNumber >= SPVersion.SPV14)));
				parms.Add("@GUID", sGuid);
				parms.Add("@LEN", len);
				return parms;
			}
			return null;
		}
		/// <summary>
		/// Get report start and end dates from the given date strings
		/// </summary>
		public static void ParseInputDates(string[] sAuxilliary, ref DateTime asOfDate, ref DateTime asOfDateEnd)
		{
			try
			{
				// Expects [start, end]. Any failure, including an array with fewer than two
				// entries, falls back to the widest range from MinValue to MaxValue.
				asOfDate = DateTime.Parse(sAuxilliary[0]);
				asOfDateEnd = DateTime.Parse(sAuxilliary[1]);
			}
			catch (Exception)
			{
				asOfDate = DateTime.MinValue;
				asOfDateEnd = DateTime.MaxValue;
			}
		}
		public static void ParseInputDates(string sAuxilliary, ref DateTime asOfDate, ref DateTime asOfDateEnd)
		{
			// Handles the codes from addStaticDateValues, with the end set to yesterday. For
			// 'LAST30', 'LAST60' and 'LAST90', the two characters after LAST are a day count.
			// 'LAST6M' means 6 months and 'LAST12M' 12 months, counted back from yesterday.
			// Example: LAST30 gives today-30 to today-1.
			if (sAuxilliary.StartsWith("LAST"))
			{
				// Substring(4, 2) needs at least six characters. 'LAST6M' yields '6M', which does
				// not end in 0, so the month branch runs.
				string sLast = sAuxilliary.Substring(4, 2);
				asOfDateEnd = DateTime.Today.AddDays(-1);
				if (sLast.EndsWith("0"))
				{
					int iLastDays = Int32.Parse(sLast);
					asOfDate = DateTime.Today.AddDays(-1 * iLastDays);
				}
				else
				{
					int iLastMonths = 6;
					if (sLast == "12")
						iLastMonths = 12;
					asOfDate = asOfDateEnd.AddMonths(-1 * iLastMonths);
				}
			}
			else
			{
				// 'NOW' sets only the start, to MinValue, and leaves asOfDateEnd as the caller
				// passed it. Any other text is a single day: start and end both become that date,
				// or yesterday if it does not parse.
				if (sAuxilliary == "NOW")
					asOfDate = DateTime.MinValue;
				else
				{
					try
					{
						asOfDate = DateTime.Parse(sAuxilliary);
					}
					catch (Exception)
					{
						asOfDate = DateTime.Today.AddDays(-1);
					}
					asOfDateEnd = asOfDate;
				}
			}
		}

		/// <summary>
		/// This method will adjust the requested date range to the most recent discovery, if no
		/// discovery has been executed, the start and end date won't be adjusted 
		/// </summary>
		public static void OffsetByDiscovery(ref DateTime startDateTime, ref DateTime endDateTime, bool bOffsetAsOfDate)
		{
			// Equal dates describe a single point and are never shifted.
			if (startDateTime == endDateTime)
				return;

			DateTime dtLastProcess = GetLastDiscoveryTime().Date;
			DateTime dtToday = DateTime.Now.Date;
			// Shifts only when a discovery date is known, the range does not end after today, and
			// discovery ran before the range end. Example: a range from 20 to 10 days ago with
			// discovery 13 days ago gives nDaysDiff -3. The end becomes 13 days ago and, with
			// bOffsetAsOfDate, the start 23 days ago, which keeps the range length.
			if (dtLastProcess > DateTime.MinValue && endDateTime <= dtToday && dtLastProcess < endDateTime)
			{
				int nDaysDiff = (int)((dtLastProcess - endDateTime).TotalDays);
				if (bOffsetAsOfDate)
					startDateTime = startDateTime.AddDays(nDaysDiff);
				endDateTime = dtLastProcess;
				LoggingUtil.WriteTrace(TraceLevel.Info,
						"Changing the date range according to last Discovery execution date",
						Traverse.TraverseDetailsSwitch);
			}
		}

		#region Discovery and Jobs: Used to log discovery jobs
		public static DateTime GetLastDiscoveryTime()
		{
			return GetLastDiscoveryTime("F");
		}
		public static DateTime GetLastDiscoveryTime(string Mode)
		{
			Belvovan.Datalayer.xcDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Dictionary<string, object> parms = new Dictionary<string, object>();
			parms.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString());
			CPSqlDataReader dr = dbman.GetDatareader("MAIN", "SQL", "LAST_DISCOVERY", parms);
			// Returns the first column of the first LAST_DISCOVERY row for the current farm. When
			// there is no row or the value is null it returns DateTime.MinValue, which
			// OffsetByDiscovery treats as no discovery.
			DateTime dt = System.DateTime.MinValue;
			if (dr.Read())
			{
				if (dr[0] is System.DBNull)
				{
					dt = DateTime.MinValue;
				}
				else
				{
					dt = dr.GetDateTime(0);
				}
			}
			dr.Close();
			dbman.CloseAll();
			return dt;
		}
		#endregion
		#region SECURITY REPORT

		#region Permissions
		public static DataSet PopulatePermissions(string culture, string guid, string type, string SessionId, List<PTTreeNode> selection, bool includeAnonymous)
		{
			// Defaults: no Select row, the site admin entry included, and no restriction to one
			// site collection.
			return PopulatePermissions(culture, guid, type, SessionId, false, true, selection, includeAnonymous);
		}
		public static DataSet PopulatePermissions(string culture, string guid, string type, string SessionId,
			bool useSelect, bool includeSiteAdmin, List<PTTreeNode> selection, bool includeAnonymous)
		{
			return PopulatePermissions(culture, guid, type, SessionId, useSelect, includeSiteAdmin, false, selection, includeAnonymous);
		}
		/// <summary>
		/// From the Query Strings, USER and GROUPDETAILS
		/// </summary>
		public static DataSet PopulatePermissions(string culture, string guid, string type, string SessionId, 
			bool useSelect, bool includeSiteAdmin, bool limitScopetoSC, List<PTTreeNode> selection1, bool includeAnonymous)
		{
			// Works on a copy because list nodes are replaced by web nodes below; the caller's
			// list stays as passed.
			List<PTTreeNode> selection = new List<PTTreeNode>(selection1); 

			DataTable dt = new DataTable("Permissions");
			dt.Columns.Add("PERMISSION", typeof(System.String));
			dt.Columns.Add("PERMVALUE", typeof(System.String));

			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
				xcAdminResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			}
			// permAr and stdVals are parallel lists. Each standard code is paired with the
			// localized label at the same index, and both lists get SITEADMIN appended or their
			// first entry replaced by SELECT together.
			List<string> permAr = new List<string>() { "ANY", "ADMINISTRATOR", "CONTRIBUTOR", "WEBDESIGNER", "GUEST", "READER", "EDITOR" };
			List<string> stdVals = new List<string>() { xcAdminResources.Any, xcAdminResources.FullControl, xcAdminResources.Contribute, xcAdminResources.Design, xcAdminResources.Guest, xcAdminResources.Read, xcAdminResources.Edit };
			if (includeSiteAdmin)
			{
				permAr.Add("SITEADMIN");
				stdVals.Add(xcAdminResources.SITEADMIN);
			}
			if (useSelect)
			{
				permAr[0] = "SELECT";
				stdVals[0] = xcAdminResources.Select;
			}

			foreach (var v in permAr.Select((x, i) => new { Item = x, Index = i }))
			{
				DataRow rowPerms = dt.NewRow();
				rowPerms["PERMVALUE"] = v.Item;
				rowPerms["PERMISSION"] = stdVals[v.Index];
				dt.Rows.Add(rowPerms);
			}

			Dictionary<string, object> hshParms = new Dictionary<string, object>();
			hshParms.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString());
			// Restricting to one site collection uses a dedicated query with @SITEGUID. Otherwise
			// the custom-permission query is restricted by the tree selection.
			if (limitScopetoSC)
			{
				hshParms.Add("@SITEGUID", guid);
			}
			Belvovan.Lib.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() =>
			{
				try
				{
					CPSqlDataReader dr;
					if (limitScopetoSC)
					{
						dr = dbman.GetDatareader("MAIN", "SQL_Reports", "POPULATE_SC_CUSTOM_PERMISSIONS", hshParms);
					}
					else
					{
						StringBuilder sql = new StringBuilder(300);
						sql.Append(dbman.getSQL("SQL_Reports", "POPULATE_CUSTOM_PERMISSIONS", hshParms));
						// Iterates a ToList copy because nodes are added to and removed from
						// selection inside the loop, which would break an enumeration of the list
						// itself. Each list node is replaced by a WEB node with the same farm,
						// WAP, site and web ids, added only when IsNodeInSelection does not
						// already find it.
						selection.ToList().ForEach(node =>
						{
							/* check if node is a list
							 *		if so:	restructure node with WEB values
							 * 				if such WEB does not exist on current selection, add it
							 * 				remove node from list
							 */
							if (node.isList())
							{
								PTTreeNode checkNode = new PTTreeNode(1, node.WEBGUID, "WEB", node.WEBNAME, node.url, 0);
								checkNode.FARMGUID = node.FARMGUID;
								checkNode.WAPGUID = node.WAPGUID;
								checkNode.SITEGUID = node.SITEGUID;

								if (Belvovan.Core.Logic.Selection.SelectionCommon.IsNodeInSelection(selection, checkNode, false, false) == -1)
								{
									selection.Add(checkNode);
								}

								selection.Remove(node);
							}
						});

						if (!includeAnonymous)
						{
							// Anonymous rows are excluded by comparing USERRIGHTS.[USER] with the
							// localized anonymous user name.
							string cWhere = string.Format(" AND USERRIGHTS.[USER] != '{0}' ", Belvovan.CommonCore.xcAdminResources.Anonymous_User);
							sql.Append(cWhere);
						}

						// The @SELECTION token is appended before AddSelectionWhere receives the
						// builder and the adjusted selection.
						sql.Append("@SELECTION");


						Traverse.AddSelectionWhere(sql, null, null, selection, "xcTOPHierarchy");

						dr = dbman.GetDatareader("MAIN", sql.ToString());
					}

					// Ordering necessary for outer join
					SortedList slOtherList = new SortedList();
					int nIndex = 0;
					while (dr.Read())
					{
						string[] splOther = Common.xc2string(dr["Other"]).Split(',');
						foreach (string sOther in splOther)
						{
							if (!slOtherList.Contains(sOther) && !permAr.Contains(sOther))
							{
								slOtherList.Add(sOther, sOther);
							}
						}
					}
					dr.Close();
					IList keyList = slOtherList.GetKeyList();
					for (nIndex = 0; nIndex < keyList.Count; nIndex++)
					{
						DataRow rowPerms = dt.NewRow();
						rowPerms["PERMVALUE"] = keyList[nIndex];
						rowPerms["PERMISSION"] = keyList[nIndex];
						dt.Rows.Add(rowPerms);
					}
				}
				finally
				{
					// Closes MAIN only when GetConnection reports it open, whether or not the
					// query failed.
					if (dbman.GetConnection("MAIN"))
					{ dbman.CloseConnection("MAIN"); }
				}
			});
			return new DataSet("Permissions") { Tables = { dt } };
		}
		#endregion
		#endregion
		#region Display Name Utility Method
		/// <summary>
		/// Get a WAP as a string. WAP will return as 'http://www.contoso.com:142' as 'http://www.contoso.com 80142'
		/// Added Culture based on Application Management
		/// </summary>
		public static string GetWAPName(SPWebApplication spWA)
		{
			return Belvovan.SPAccessCore.SPAccessC.GetWAPName(spWA);
		}
		#endregion
		#endregion

		#region Task dates
		/// <summary>
		/// Earliest task date, first row holding the start/end date pickers min/max range.
		/// </summary>
		public static DataTable GetFirstTaskDate(string culture)
		{
			// Check at the latest to the last minute prior to enter this method that the current session holds the user's config settings
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);

			// FIRSTTASK must return at least one row with three columns. Column 0 holds the
			// earliest task date. Columns 1 and 2 are overwritten with that date (today when it is
			// null) and with today, as short date strings for the pickers' range.
			Belvovan.Datalayer.xcDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
			DataTable dt = dbman.GetDataTable("TraverseSet", "MAIN", "SQL_Reports", "FIRSTTASK", null);
			DateTime dtFirst = DateTime.Today;
			if (dt.Rows.Count > 0 && !(dt.Rows[0][0] is System.DBNull))
			{
				dtFirst = (DateTime)dt.Rows[0][0];
			}
			dbman.CloseAll();
			dt.Rows[0][1] = dtFirst.ToShortDateString();
			dt.Rows[0][2] = DateTime.Today.ToShortDateString();
			return dt;
		}
		#endregion

		#region xcTask analysis
		public static string[] TaskInfo2String(string taskInfo)
		{
			// Parses task Info XML and returns [summary, USERS, GUID, TYPE] from the first TopInfo
			// element. The summary joins 'NAME: text  ' for every child except GUID, children
			// whose text is exactly 'a', and blank ones. Example: TopInfo with TYPE 'Web', USERS
			// 'u1' and a GUID gives 'TYPE: Web  USERS: u1  ', 'u1', the guid text and 'Web'.
			// Invalid XML or a missing TopInfo is logged, and four nulls are returned.
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading does not fetch external references.
			doc.XmlResolver = null;

			// Task Description
			string[] columns = new string[4];
			try
			{
				doc.LoadXml(taskInfo);
				StringBuilder sbTraverseInfo = new StringBuilder(100);
				String sUsers = "";
				String sGUID = "";
				String sTaskType = "";
				foreach (XmlNode child in doc.GetElementsByTagName("TopInfo")[0])
				{
					if (child.Name != "GUID" && child.InnerText != "a" && child.InnerText.Trim() != "")
					{
						sbTraverseInfo.Append(child.Name + ": " + child.InnerText + "  ");
					}
					if (child.Name == "GUID")
					{
						sGUID = child.InnerText;
					}
					if (child.Name == "USERS")
					{
						sUsers = child.InnerText;
					}
					if (child.Name == "TYPE")
					{
						sTaskType = child.InnerText;
					}
				}
				columns[0] = sbTraverseInfo.ToString();
				columns[1] = sUsers;
				columns[2] = sGUID;
				columns[3] = sTaskType;

			}
			catch (Exception ex)
			{ //no taskinfo or not in xml format
				LoggingUtil.WriteTrace(TraceLevel.Warning, ex.StackTrace.ToString(), Traverse.TraverseTimingSwitch);
			}
			return columns;
		}
		#endregion

		#region Report limits and selection
		public static int ReportLimit()
		{
			return ReportLimit(false);
		}
		public static int ReportLimit(bool isFromScheduler)
		{
			return CoreCommon.ReportLimit(isFromScheduler);
		}
		public static bool Check42Many(DataTable dt, bool isFromScheduler)
		{
			// True when dt reaches the limit that applies to this caller type; the comparison
			// itself is done by CoreCommon.Check42Many.
			return CoreCommon.Check42Many(dt, ReportLimit(isFromScheduler));
		}

		/// <summary>
		/// Returns a table describing the selected nodes
		/// </summary>
		public static DataTable GetReportSelection(List<PTTreeNode> selection)
		{
			// Builds one row per selected node. The first column is named after
			// WEB_TEMPLATE_CODE_ALL and holds node.All.
			string[] sColumns = new string[] { WEB_TEMPLATE_CODE_ALL, "Type", "Name", "URL", "Path" };
			DataTable dt = new DataTable("TraverseSet");
			createColumns(sColumns, dt);
			foreach (PTTreeNode node in selection)
			{
				DataRow row = dt.NewRow();
				row[WEB_TEMPLATE_CODE_ALL] = node.All;
				string sLayouts = CoreCommon.FSLayoutsBelvovan();
				// The layouts prefix is stripped from node.image in place, so the caller's node
				// keeps the shortened image path afterwards.
				if (!string.IsNullOrEmpty(node.image) && !string.IsNullOrEmpty(sLayouts) && node.image.StartsWith(sLayouts))
				{
					node.image = node.image.Replace(sLayouts, "");
				}
				row["Type"] = node.image;
				row["URL"] = node.url;
				row["Path"] = node.Path;
				row["Name"] = node.name;
				dt.Rows.Add(row);
			}
			return dt;
		}

		public static string GetRootSiteName(string name)
		{
			// Appends ' - ' and the localized root-site label unless the name already contains it,
			// so calling it twice gives the same result.
			if (name.IndexOf(xcAdminResources.ROOTSITE) == -1)
			{
				return name + " - " + xcAdminResources.ROOTSITE;
			}
			return name;
		}
		#endregion

		#region Event types
		/// <summary>
		/// Returns the localized names of the audit event, change or audit item types
		/// </summary>
		public static DataSet GetEventTypes<T>(string culture)
		{
			// Builds a sorted EventTypeName/EventType table for one SharePoint enum T
			// (SPAuditEventType, SPChangeType or SPAuditItemType), starting with an All row whose
			// code is empty. Labels come from resources keyed by a prefix plus the member name.
			// Members without a resource are left out.
			DataTable dt = new DataTable("EventTypes");
			dt.Columns.Add("EventTypeName", typeof(System.String));
			dt.Columns.Add("EventType", typeof(System.String));
			System.Globalization.CultureInfo ci = null;
			if (!String.IsNullOrEmpty(culture))
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
			if (!String.IsNullOrEmpty(culture))
				ci = new System.Globalization.CultureInfo(culture);

			bool bHasDeleteObject = false;
			bool bAddDeleteObject = false;

			DataRow row = dt.NewRow();
			row["EventTypeName"] = xcAdminResources.ALL;
			row["EventType"] = "";
			dt.Rows.Add(row);

			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (int iValue in Enum.GetValues(typeof(T)))
			{
				// default(T) boxes the enum's zero value, so the 'is' tests identify which of the
				// three enums T is. Any other T yields only the All row.
				T sample = default(T);
				string sName = null;
				string sLabel = null;
				if (sample is SPAuditEventType)
				{
					sName = ((SPAuditEventType)iValue).ToString();
					// In client object model mode, the View audit event is left out.
					if (!SPAccessC.isClientOM || iValue != (int)SPAuditEventType.View)
					{
						if (ci != null)
							sLabel = xcAdminResources.ResourceManager.GetString("SPAuditEventType_" + sName, ci);
						else
							sLabel = xcAdminResources.ResourceManager.GetString("SPAuditEventType_" + sName);
					}
				}
				else if (sample is SPChangeType)
				{
					sName = ((SPChangeType)iValue).ToString();
					// The client object model skips Delete and records that DeleteObject should be
					// present. If the enum has no DeleteObject member, it is added after the loop
					// with its resource label.
					if (SPAccessC.isClientOM && sName == SPChangeType.Delete.ToString())
						continue;
					if (ci != null)
						sLabel = xcAdminResources.ResourceManager.GetString("SPChangeType_" + sName, ci);
					else
						sLabel = xcAdminResources.ResourceManager.GetString("SPChangeType_" + sName);
					if (SPAccessC.isClientOM)
						bAddDeleteObject = true;
					if (sName == "DeleteObject")
						bHasDeleteObject = true;
				}
				else if (sample is SPAuditItemType)
				{
					sName = ((SPAuditItemType)iValue).ToString();
					// For audit item types, the client object model uses the 'Online_' resource
					// prefix.
					if (ci != null)
					{
						if (!SPAccessC.isClientOM)
							sLabel = xcAdminResources.ResourceManager.GetString("SPAuditItemType_" + sName, ci);
						else
							sLabel = xcAdminResources.ResourceManager.GetString("Online_SPAuditItemType_" + sName, ci);
					}
					else if (!SPAccessC.isClientOM)
						sLabel = xcAdminResources.ResourceManager.GetString("SPAuditItemType_" + sName);
					else
						sLabel = xcAdminResources.ResourceManager.GetString("Online_SPAuditItemType_" + sName);
				}
				if (sLabel != null)
				{
					values.Add(sName, sLabel);
				}
			}
			if (!bHasDeleteObject && bAddDeleteObject)
			{
				string sKey = "DeleteObject";
				string sLabel = xcAdminResources.ResourceManager.GetString("SPChangeType_" + sKey);
				values.Add(sKey, sLabel);
			}
			// Rows are ordered by label text, not by enum value.
			foreach (string sKey in values.Keys.OrderBy(k => values[k]))
			{
				row = dt.NewRow();
				row["EventType"] = sKey;
				row["EventTypeName"] = values[sKey];
				dt.Rows.Add(row);
			}
			return new DataSet("UserData") { Tables = { dt } };
		}

		public static Dictionary<string, string> GetEventTypeDictionary<T>(string culture)
		{
			// Maps each code to its label from GetEventTypes, including the All row under the
			// empty code.
			Dictionary<string, string> dctTypes = new Dictionary<string, string>();
			DataSet ds = GetEventTypes<T>(culture);
			if (ds.Tables.Count > 0 && ds.Tables[0].Columns["EventType"] != null && ds.Tables[0].Columns["EventTypeName"] != null)
			{
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					dctTypes.Add(Convert.ToString(row["EventType"]), Convert.ToString(row["EventTypeName"]));
				}
			}
			return dctTypes;
		}

		public static string GetEventTypeNames<T>(string spEventTypes, string culture)
		{
			// Labels are looked up in the thread's current culture. Example: 'Update,Delete' gives
			// the two labels joined by a comma. Codes without a label are skipped, and an empty
			// input yields ''.
			Dictionary<string, string> dctTypes = GetEventTypeDictionary<T>(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
			string[] arTypes = spEventTypes.Split(',');
			string sNames = "";
			foreach (string sType in arTypes)
			{
				if (dctTypes.ContainsKey(sType))
				{
					if (sNames.Length > 0)
						sNames += ",";
					sNames += dctTypes[sType];
				}
			}
			return sNames;
		}

		/// <summary>
		/// Returns the names of the flags set in intflags, or sNone/sAll
		/// </summary>
		public static string GetEnumDescription<T>(long intflags, long flagNone, long flagAll, string sNone, string sAll)
		{
			string sDescription = "";
			// 0 gives sNone, and exactly flagAll gives sAll. Otherwise every enum member other
			// than flagAll that shares a bit with intflags is named, in enum value order, joined
			// by ', '. Example: with A=1, B=2, C=4, All=7 and intflags 5, the result is 'A, C'.
			if (intflags == 0)
			{
				sDescription = sNone;
			}
			else if (intflags == flagAll)
			{
				sDescription = sAll;
			}
			else
			{
				List<string> lstNames = new List<string>();
				foreach (object oValue in Enum.GetValues(typeof(T)))
				{
					long lValue = Convert.ToInt64(oValue);
					T tValue = (T)Enum.Parse(typeof(T), lValue.ToString());
					if (lValue != flagAll && (intflags & lValue) != 0)
					{
						lstNames.Add(tValue.ToString());
					}
				}
				sDescription = string.Join(", ", lstNames.ToArray());
			}
			return sDescription;
		}

		/// <summary>
		/// Compares a url against a restriction that may start or end with a '*' wildcard
		/// </summary>
		public static bool CompareURLs(string sURL, string sRestrictTo)
		{
			// Without '*', the result is true when the two are equal ignoring case, or when the
			// restriction contains the URL. Example: '/sites/a' matches the restriction
			// '/sites/a/docs'.
			if (sRestrictTo.IndexOf("*") < 0)
			{
				return sURL.ToLower().Equals(sRestrictTo.ToLower()) || sRestrictTo.ToLower().Contains(sURL.ToLower());
			}
			sRestrictTo = sRestrictTo.ToLower();
			string sPattern = sRestrictTo.Replace("*", string.Empty);
			sURL = sURL.ToLower();
			// With '*', the stars are removed to form the pattern: '*x*' tests contains, 'x*'
			// starts-with and '*x' ends-with. A star only in the middle falls through to an exact
			// comparison with the restriction text, star included.
			if (sRestrictTo.EndsWith("*"))
			{
				if (sRestrictTo.StartsWith("*"))
					return sURL.IndexOf(sPattern) >= 0;
				return sURL.StartsWith(sPattern);
			}
			if (sRestrictTo.StartsWith("*"))
				return sURL.EndsWith(sPattern);
			return sURL == sRestrictTo;
		}
		#endregion

		#region Date adjustment
		public static DateTime GetAdjustedEndDate(DateTime dtend)
		{
			return GetAdjustedEndDate(dtend, true);
		}
		public static DateTime GetAdjustedEndDate(DateTime dtend, bool isLoggingConnection)
		{
			// Logging connections and version 14 get the start of the next day in UTC: an end of
			// day D at local midnight becomes midnight of D+1 converted to UTC. Version 15 and up
			// on the main database go through TrimDateFor2013. Older versions return the date
			// unchanged.
			if (VersionCompatible.VersionNumber == SPVersion.SPV14 || isLoggingConnection)
				return dtend.AddDays(1).ToUniversalTime();
			if (VersionCompatible.VersionNumber >= SPVersion.SPV15)
				return TrimDateFor2013(dtend);
			return dtend;
		}
		/// <summary>
		/// Keeps the date within the last 36 months and not after today
		/// </summary>
		private static DateTime TrimDateFor2013(DateTime dtend)
		{
			// After adding a day, clamps the date to between 36 months before today and today, in
			// UTC, and drops the time. Example: a date 40 months back becomes today minus 36
			// months, and tomorrow becomes today. Both adjusters call this, so a start date on
			// version 15 also moves forward one day before clamping.
			DateTime dtTrimmed = dtend.ToUniversalTime().AddDays(1);
			if (dtTrimmed.AddMonths(36) < DateTime.Today.ToUniversalTime())
				dtTrimmed = DateTime.Today.ToUniversalTime().AddMonths(-36);
			if (dtTrimmed > DateTime.Today.ToUniversalTime())
				dtTrimmed = DateTime.Today.ToUniversalTime();
			return new DateTime(dtTrimmed.Year, dtTrimmed.Month, dtTrimmed.Day);
		}
		public static DateTime GetAdjustedStartDate(DateTime dtstart)
		{
			return GetAdjustedStartDate(dtstart, true);
		}
		public static DateTime GetAdjustedStartDate(DateTime dtstart, bool isLoggingConnection)
		{
			// For logging connections and version 14, start dates are only converted to UTC, with
			// no day added.
			if (VersionCompatible.VersionNumber == SPVersion.SPV14 || isLoggingConnection)
				return dtstart.ToUniversalTime();
			if (VersionCompatible.VersionNumber >= SPVersion.SPV15)
				return TrimDateFor2013(dtstart);
			return dtstart;
		}
		public static string GetAdjustedStartDate(string dtstart)
		{
			DateTime dtParsed;
			// On version 14 and up, a parseable start is converted to UTC before formatting.
			// Unparseable text, or an older version, passes the original text through
			// xcDate2String.
			if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && DateTime.TryParse(dtstart, out dtParsed))
				return Common.xcDate2String(dtParsed.ToUniversalTime());
			return Common.xcDate2String(dtstart);
		}
		public static string GetAdjustedEndDate(string dtend, bool adjustToEndOfTheDay)
		{
			DateTime dtParsed;
			TimeSpan oneSecond = new TimeSpan(0, 0, 1);
			// With adjustToEndOfTheDay, the end becomes one second before the next midnight,
			// converted to UTC: day D becomes D at 23:59:59 local. Otherwise the text is formatted
			// as is.
			if (adjustToEndOfTheDay && DateTime.TryParse(dtend, out dtParsed))
			{
				DateTime dtEndOfDay = dtParsed.AddDays(1);
				dtEndOfDay = dtEndOfDay.Subtract(oneSecond);
				return Common.xcDate2String(dtEndOfDay.ToUniversalTime());
			}
			return Common.xcDate2String(dtend);
		}
		#endregion

		#region Reset Totals for Scope

		/// <summary>
		/// method will calculate total users and return a number of users that are currently active
		/// </summary>
		public static void CalculateUsersTotal(string type, string guid, string siteguid, int GroupId,
			out int totalUsers, out int activeUsers, InactiveUsersOperation op = null)
		{
			Dictionary<string, UserName> lstAllUsers = new Dictionary<string, UserName>();
			List<string> lstActiveUsers = new List<string>();
			// When no operation is passed, a new InactiveUsersOperation is created.
			if (op == null)
			{
				op = new Belvovan.Core.Logic.Operations.InactiveUsersOperation();
			}
			DateTime today = DateTime.Today;
			// The activity window is the last 30 days up to today.
			DateTime whiteDays = today.AddDays(-30);
			op.GetUsersLists(type, guid, siteguid, GroupId, ref lstAllUsers, ref lstActiveUsers, whiteDays, today);

			// active
			Dictionary<string, UserName> lstNonActiveUsers = new Dictionary<string, UserName>();
			List<string> ignoredActive = new List<string>();
			Dictionary<string, UserName> ignoredInactive = new Dictionary<string, UserName>();
			op.CreateActiveLists(lstNonActiveUsers, ignoredActive, ignoredInactive, lstActiveUsers, lstAllUsers);

			// activeUsers counts distinct logins in the active list, so a repeated login counts
			// once. totalUsers is the number of entries CreateActiveLists leaves in
			// lstNonActiveUsers.
			HashSet<string> unique = new HashSet<string>(lstActiveUsers);
			totalUsers = lstNonActiveUsers.Count;
			activeUsers = unique.Count;
		}
		#endregion

		#region Traverse
		public static DataSet GetTraverseDS(galsaRio.Logic.SPLevel level, string sOperationCode,
			string[] sAttributes, string sAxulliary, string guid, string type, bool isCached,
			bool isFromScheduler, string sUser, UsrMgrData UMData, List<PTTreeNode> selection, string TaskID)
		{
			// A single auxiliary string is wrapped in a one-element array. Every overload ends in
			// the full form, with isPartialJob false unless it is given.
			string[] aux = new string[] { sAxulliary };
			bool TraversedWithErrors = false;
			return GetTraverseDS(level, sOperationCode, sAttributes, aux, guid, type, isCached, isFromScheduler, sUser, UMData, selection, TaskID, ref TraversedWithErrors);
		}

		public static DataSet GetTraverseDS(galsaRio.Logic.SPLevel level, string sOperationCode,
			string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached,
			bool isFromScheduler, string sUser, ActionDataHolder UMData, List<PTTreeNode> selection, string TaskID)
		{
			bool TraversedWithErrors = false;
			return GetTraverseDS(level, sOperationCode, sAttributes, sAxulliary, guid, type, isCached, isFromScheduler, sUser, UMData, selection, TaskID, ref TraversedWithErrors);
		}

		public static DataSet GetTraverseDS(galsaRio.Logic.SPLevel level, string sOperationCode,
			string[] sAttributes, string sAxulliary, string guid, string type, bool isCached,
			bool isFromScheduler, string sUser, UsrMgrData UMData, List<PTTreeNode> selection, string TaskID, ref bool TraversedWithErrors)
		{
			string[] aux = new string[] { sAxulliary };
			return GetTraverseDS(level, sOperationCode, sAttributes, aux, guid, type, isCached, isFromScheduler, sUser, UMData, selection, TaskID, ref TraversedWithErrors);
		}

		public static DataSet GetTraverseDS(galsaRio.Logic.SPLevel level, string sOperationCode,
			string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached,
			bool isFromScheduler, string sUser, ActionDataHolder UMData, List<PTTreeNode> selection, string TaskID, ref bool TraversedWithErrors)
		{
			return GetTraverseDS(level, sOperationCode, sAttributes, sAxulliary, guid, type, isCached, isFromScheduler, sUser, UMData, selection, TaskID, ref TraversedWithErrors, false);
		}

		public static DataSet GetTraverseDS(galsaRio.Logic.SPLevel level, string sOperationCode,
			string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached,
			bool isFromScheduler, string sUser, ActionDataHolder UMData, List<PTTreeNode> selection, string TaskID, ref bool TraversedWithErrors, bool isPartialJob)
		{
			DataTable dtFinal;

			// The Traverse is disposed when the using block ends, after its DISCOVERY connection
			// has been closed.
			using (Traverse trv = TraverseFactory.CreateTraverse(UMData, isFromScheduler, sUser))
			{
				// The selection is assigned only when no action data is given, or for partial
				// jobs. Partial jobs with action data become actions, except WORKFLOWANALYSIS.
				if (UMData == null || isPartialJob)
					trv.selection = selection;

				if (isPartialJob && UMData != null && sOperationCode != "WORKFLOWANALYSIS")
					trv.isAction = true;

				if (!string.IsNullOrEmpty(TaskID)) trv.taskID = TaskID;

				if (sOperationCode == "DISCOVERY")
				{
					DiscoveryOperation.InitializeDiscoveryForParallel(trv);
				}
				// An empty guid traverses the whole farm.
				if (String.IsNullOrEmpty(guid))
				{
					type = "FARM";
					guid = "";
				}
				trv.bTraversedWithErrors = false;

				dtFinal = trv.TraverseFarmbyTypeGuid(level, sOperationCode, sAttributes, sAxulliary, guid, type, isCached);

				TraversedWithErrors = trv.bTraversedWithErrors;
				// For the '@GHOST@' auxiliary value and a result under the limit, the traversal's
				// orphaned users, or an empty list, are cached with the argument 120 under
				// ALLDELETED plus type and guid. The operation must be a UserRightsOperation here,
				// or the cast throws.
				if (!Check42Many(dtFinal, isFromScheduler)
					&& sAxulliary != null && sAxulliary.Length != 0 && sAxulliary[0] == "@GHOST@")
				{
					List<string> orphanedList = ((UserRightsOperation)trv.Operation).GetOrphanedUsers();
					if (orphanedList == null)
					{
						orphanedList = new List<string>();
					}

					Belvovan.CommonCore.xcCache.StoreCacheObject(orphanedList, "ALLDELETED" + type + guid, 120);
				}
				if (sOperationCode == "DISCOVERY")
				{
					trv.DBManager.CloseConnectionIfExists("DISCOVERY");
				}
			}
			return DataSetWrap(dtFinal);
		}

		public static DataSet DataSetWrap(DataTable dt)
		{
			DataSet ds = new DataSet("UserData");
			// A DataTable can belong to only one DataSet, so all tables are cleared from its
			// current DataSet before it is added to a new 'UserData' set. A null table gives an
			// empty set.
			if (dt != null)
			{
				if (dt.DataSet != null)
				{
					dt.DataSet.Tables.Clear();
				}
				ds.Tables.Add(dt);
			}
			return ds;
		}

		/// <summary>
		/// Prepends the farm name to the WAP column for multi farm reports
		/// </summary>
		public static void PrependFarmName(ref DataTable dt, Traverse trv)
		{
			try
			{
				// Applies only to tables with a WAP column in multi-farm-enabled reports over a
				// multi-farm selection: each non-empty WAP becomes 'FarmName > WAP'. Errors are
				// logged, and rows already changed stay changed.
				if (dt.Columns.Contains("WAP") && trv.Operation.ReportIsMultiFarmEnabled && Common.IsMultiFarmOperation(trv.selection))
				{
					string sFarmName = Common.getFarmObject().sName;
					LoggingUtil.WriteTrace(TraceLevel.Verbose, "ReportsCommon.PrependFarmName: " + sFarmName, Traverse.TraverseDetailsSwitch);
					foreach (DataRow row in dt.Rows)
					{
						if (!string.IsNullOrEmpty(row["WAP"].ToString()))
						{
							row["WAP"] = sFarmName + " > " + row["WAP"].ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "ReportsCommon.PrependFarmName " + ex.ToString(), Traverse.TraverseDetailsSwitch, 241);
			}
		}

		/// <summary>
		/// Logs whether the requested date range is covered by the last Discovery execution
		/// </summary>
		public static void LogDiscoveryExecutionDate(DateTime startDateTime, DateTime endDateTime, string sqlQueryTemplate)
		{
			System.TimeZone tz = System.TimeZone.CurrentTimeZone;
			// Compares in UTC. An end not after today but later than the last discovery day logs a
			// warning. An end after today logs an info message. Only traces are written; nothing
			// is changed.
			DateTime dtLastDiscovery = tz.ToUniversalTime(GetLastDiscoveryTime().Date);
			DateTime dtToday = tz.ToUniversalTime(DateTime.Now.Date);
			DateTime dtEnd = tz.ToUniversalTime(endDateTime);
			if (dtEnd <= dtToday && dtLastDiscovery < dtEnd)
			{
				LoggingUtil.WriteTrace(TraceLevel.Warning, "You need to execute the Discovery process to have updating cached data and so the '" + sqlQueryTemplate + "' query works with latest info", Traverse.TraverseDetailsSwitch);
				return;
			}
			if (dtEnd > dtToday)
			{
				LoggingUtil.WriteTrace(TraceLevel.Info, "You are trying to run the '" + sqlQueryTemplate + "' query with an off date range of the real", Traverse.TraverseDetailsSwitch);
			}
		}
		#endregion
	}

}
