/*
 * Builds a duplicate files report. A SQL query is assembled from the list type, extension,
 * excluded-name and name-pattern filters and run against each content database found for the tree
 * selection. Each returned row that falls inside the selection is grouped in a dictionary keyed by
 * file name and size. GetDuplicateFilesDataSet does this under elevated privileges, then hands
 * each group with enough files to its holder's CheckSecurity, which fills the shared result table.
 * The excluded-name and extension choices come from XML files in the app data folder.
 */
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using galsaRio.Logic;
using galsaRio.Reports;

namespace Belvovan.Core.Logic.Operations
{
	public class DuplicateFilesOperation : OperationBase
	{
		/// <summary>
		/// These are the option values the report parameters are compared with; a list type other
		/// than these three adds no list filter in GetDocumentSql.
		/// </summary>
		public const string LIST_BASE_TYPE_ALL = "All";

		public const string LIST_BASE_TYPE_DOCUMENT_LIBRARY = "1";

		public const string LIST_BASE_TYPE_ATTACHMENTS_TO_LIST_ITEMS = "100";

		public const string INCL_FILE_EXT_ALL = "All";

		public const string EXCL_FILE_NAME_NONE = "None";

		public const string EXCL_FILE_NAME_ALL_COMMON = "AllCommon";

		public const string SORT_BY_FILENAME = "FileNam";

		public const string SORT_BY_DUPLICATE_NUM = "DuplNum";

		public const string SORT_BY_FILESIZE = "FileSize";

		/// <summary>
		/// Holds the grouped rows; which keys count as equal depends on the FileKey comparer
		/// created with the constructor's threshold.
		/// </summary>
		private Dictionary<FileKey, DuplicateFilesHolder> fileDataDict;

		/// <summary>
		/// Row cap, read once at construction; reaching it during a fetch aborts the fetch with an
		/// exception.
		/// </summary>
		private int _maxEntryNum;

		/// <summary>
		/// Counts rows added to the dictionary in the current fetch; it is reset when a fetch
		/// starts and checked against _maxEntryNum before each add.
		/// </summary>
		private int _totalFileCountInDict;

		public DuplicateFilesOperation(decimal fileSizeCompareThreshold)
		{
			fileDataDict = new Dictionary<FileKey, DuplicateFilesHolder>(new FileKey.EqualityComparer(fileSizeCompareThreshold));
			_maxEntryNum = GetDictFileNumLimit();
		}

		/// <summary>
		/// Only a positive integer setting replaces the default: "500" gives 500, while "abc", "0"
		/// or "-5" leave TryParse's result at or below 0, so the limit stays 1000000.
		/// </summary>
		private static int GetDictFileNumLimit()
		{
			int limit = 1000000;
			int configured = 0;
			if (!String.IsNullOrEmpty(CoreCommon.getAppSettings("DuplicateFilesReportLimit")))
			{
				Int32.TryParse(CoreCommon.getAppSettings("DuplicateFilesReportLimit"), out configured);
			}
			if (configured > 0)
			{
				limit = configured;
			}
			return limit;
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside a quoted SQL literal, e.g. it's.doc
		/// becomes it''s.doc; null and empty are returned unchanged.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return String.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Appends " and ..." conditions to the stored GET_DUPLICATE_FILES query, so that query
		/// must end where an AND condition can follow; empty or "All"/"None" parameters add
		/// nothing.
		/// </summary>
		private static string GetDocumentSql(string requestedListTemplate, string includeFileExtensions, string excludeFileNames, string fileNamePattern, WebDataManager dbMan)
		{
			string uiName = "GET_DUPLICATE_FILES";
			string sql = dbMan.getSQL("SQL_Reports", uiName, null);
			if (!String.IsNullOrEmpty(requestedListTemplate) && requestedListTemplate != LIST_BASE_TYPE_ALL)
			{
				if (requestedListTemplate == LIST_BASE_TYPE_DOCUMENT_LIBRARY)
				{
					sql += " and (L.tp_BaseType = 1)";
				}
				else if (requestedListTemplate == LIST_BASE_TYPE_ATTACHMENTS_TO_LIST_ITEMS)
				{
					sql += " and not (L.tp_BaseType in (1,4))";
				}
			}
			if (!String.IsNullOrEmpty(includeFileExtensions) && includeFileExtensions != INCL_FILE_EXT_ALL)
			{
				string extensionCond = GetCondByCommaSeparatedList(includeFileExtensions);
				if (!String.IsNullOrEmpty(extensionCond))
				{
					// The whole list is lower-cased with its quotes, e.g. "DOCX, pdf" gives in
					// ('docx','pdf'); a null extension is compared as an empty string.
					sql = sql + " and (IsNull(d.Extension,'') in (" + extensionCond.ToLower() + "))";
				}
			}
			if (!String.IsNullOrEmpty(excludeFileNames) && excludeFileNames != EXCL_FILE_NAME_NONE)
			{
				GetExcludeFileNamesCond(excludeFileNames, ref sql);
			}
			if (!String.IsNullOrEmpty(fileNamePattern) && fileNamePattern.Trim() != string.Empty)
			{
				// The trimmed pattern matches anywhere in the leaf name, e.g. report gives like
				// '%report%'.
				sql = sql + " and (d.LeafName like '%" + EscapeSqlLiteral(fileNamePattern.Trim()) + "%')";
			}
			return sql;
		}

		/// <summary>
		/// Turns a comma list into quoted, escaped SQL values, skipping blank items: " a, ,b'c "
		/// gives 'a','b''c'; blank input gives an empty string.
		/// </summary>
		private static string GetCondByCommaSeparatedList(string source)
		{
			string condition = string.Empty;
			if (!String.IsNullOrEmpty(source) && source.Trim() != string.Empty)
			{
				string[] values = source.Split(',');
				foreach (string value in values)
				{
					if (value.Trim() != string.Empty)
					{
						if (condition.Trim() != string.Empty)
						{
							condition += ",";
						}
						condition = condition + "'" + EscapeSqlLiteral(value.Trim()) + "'";
					}
				}
			}
			return condition;
		}

		/// <summary>
		/// Trims the value, turns null into an empty string and adds it once; the Contains check is
		/// case-sensitive, and a null list is left untouched.
		/// </summary>
		private static void AddIfNotExists(ref List<string> filenames, string value)
		{
			string item = String.IsNullOrEmpty(value) ? string.Empty : value.Trim();
			if (filenames != null && !filenames.Contains(item))
			{
				filenames.Add(item);
			}
		}

		/// <summary>
		/// Names with an asterisk become NOT LIKE conditions and the rest become one NOT IN
		/// condition; both compare against the lower-cased leaf name.
		/// </summary>
		private static void GetExcludeFileNamesCond(string excludeFileNames, ref string sSQL)
		{
			string condition = string.Empty;
			List<string> wildcardNames = new List<string>();
			List<string> fileNames = new List<string>();
			string name = null;
			// "AllCommon" swaps the user's list for the built-in wildcard and name lists read from
			// XML.
			if (excludeFileNames == EXCL_FILE_NAME_ALL_COMMON)
			{
				PrepareBuiltInFileNameLists(ref wildcardNames, ref fileNames);
			}
			else
			{
				string[] parts = excludeFileNames.Split(',');
				foreach (string part in parts)
				{
					if (part == null)
					{
						continue;
					}
					name = part.Trim();
					if (name != string.Empty)
					{
						if (name.IndexOf("*") >= 0)
						{
							AddIfNotExists(ref wildcardNames, name);
						}
						else
						{
							AddIfNotExists(ref fileNames, name);
						}
					}
				}
			}
			if (wildcardNames.Count > 0)
			{
				foreach (string pattern in wildcardNames)
				{
					// Only patterns starting or ending with * and holding no "**" are used:
					// "*.tmp" becomes '%.tmp', while "a*b" or "**x" add no condition.
					if (pattern.StartsWith("*") || pattern.EndsWith("*"))
					{
						if (pattern.IndexOf("**") < 0)
						{
							name = pattern.Replace("*", "%");
							sSQL = sSQL + " and (not (lower(d.LeafName) like '" + EscapeSqlLiteral(name.ToLower()) + "'))";
						}
					}
				}
			}
			if (fileNames.Count <= 0)
			{
				return;
			}
			foreach (string fileName in fileNames)
			{
				if (!String.IsNullOrEmpty(fileName))
				{
					if (condition.Trim() != string.Empty)
					{
						condition += ",";
					}
					condition += fileName.Trim();
				}
			}
			// The names are joined and split again so they are trimmed, quoted and escaped in one
			// pass; the result is lower-cased to match lower(d.LeafName).
			condition = GetCondByCommaSeparatedList(condition);
			if (!String.IsNullOrEmpty(condition))
			{
				sSQL = sSQL + " and (not (lower(d.LeafName) in (" + condition.ToLower() + ")))";
			}
		}

		/// <summary>
		/// Wildcard entries come first, then plain names, each block sorted on its own unless
		/// sortIt sorts the whole list.
		/// </summary>
		private static List<string> GetCombinedFileNameList(bool sortIt)
		{
			List<string> combined = new List<string>();
			List<string> filenames_Wildcard = new List<string>();
			List<string> filenames = new List<string>();
			PrepareBuiltInFileNameLists(ref filenames_Wildcard, ref filenames);
			combined.AddRange(filenames_Wildcard);
			combined.AddRange(filenames);
			if (sortIt)
			{
				combined.Sort();
			}
			return combined;
		}

		/// <summary>
		/// The first two entries are "AllCommon" and "None", as option values or as their display
		/// texts, followed by the built-in names unsorted as a whole.
		/// </summary>
		public static List<string> GetFileNameList(bool useValue)
		{
			List<string> result = new List<string>();
			string[] values = new string[2] { EXCL_FILE_NAME_ALL_COMMON, EXCL_FILE_NAME_NONE };
			string[] displayNames = new string[2]
			{
				xcAdminResources.Exclude_FileName_AllBuiltIn,
				xcAdminResources.Exclude_FileName_None
			};
			if (useValue)
			{
				result.AddRange(values);
			}
			else
			{
				result.AddRange(displayNames);
			}
			result.AddRange(GetCombinedFileNameList(false));
			return result;
		}

		/// <summary>
		/// "All" or its display text comes first, then the extensions from the XML file in sorted
		/// order.
		/// </summary>
		public static List<string> GetFileExtensionList(bool useValue)
		{
			List<string> result = new List<string>();
			List<string> extensions = new List<string>();
			string[] values = new string[1] { INCL_FILE_EXT_ALL };
			string[] displayNames = new string[1] { xcAdminResources.ALL };
			FillFileNameListFromXML("DuplicateFiles_Extensions.xml", true, ref extensions);
			extensions.Sort();
			if (useValue)
			{
				result.AddRange(values);
			}
			else
			{
				result.AddRange(displayNames);
			}
			result.AddRange(extensions);
			return result;
		}

		/// <summary>
		/// Reads the Name attribute of every Extension or CommonFileName element and adds each
		/// distinct value to lst, keeping what lst already holds.
		/// </summary>
		public static void FillFileNameListFromXML(string xmlFileName, bool isExtensionData, ref List<string> lst)
		{
			string path = null;
			string str_Type = isExtensionData ? "Extension" : "CommonFileName";
			string str_Attribute = "Name";
			string message = null;
			path = Path.Combine(galsaRio.Logic.Common.GetAppDataPath(), xmlFileName);
			if (File.Exists(path))
			{
				XDocument document = XDocument.Load(path);
				if (document != null)
				{
					IEnumerable<XElement> elements = from el in document.Descendants(str_Type)
						select el;
					string value = "";
					foreach (XElement element in elements)
					{
						value = element.Attribute(str_Attribute).Value.ToString();
						AddIfNotExists(ref lst, value);
					}
				}
			}
			else
			{
				// A missing file is only traced, so lst keeps its earlier contents and the caller
				// gets no error.
				message = "The file " + path + " does not exist.";
				LogMessage(null, message);
			}
		}

		private static void LogMessage(Exception ex, string message)
		{
			string str = ((ex != null) ? (": " + ex.ToString()) : string.Empty);
			LoggingUtil.WriteTrace(TraceLevel.Info, "DuplicateFilesOperation: " + message + str, Traverse.TraverseTimingSwitch);
		}

		private static void PrepareBuiltInFileNameLists(ref List<string> filenames_Wildcard, ref List<string> filenames)
		{
			// When the platform version equals SPVersion.SPV12 the ...2007 name file is loaded,
			// otherwise the ...2010 file; the wildcard file is the same in both cases.
			bool isVersion2007 = VersionCompatible.VersionNumber == Belvovan.SPAccessCore.SPVersion.SPV12;
			FillFileNameListFromXML("DuplicateFiles_CommonFileNames_Wildcards.xml", false, ref filenames_Wildcard);
			filenames_Wildcard.Sort();
			if (isVersion2007)
			{
				FillFileNameListFromXML("DuplicateFiles_CommonFileNames2007.xml", false, ref filenames);
			}
			else
			{
				FillFileNameListFromXML("DuplicateFiles_CommonFileNames2010.xml", false, ref filenames);
			}
			filenames.Sort();
		}

		/// <summary>
		/// Sums the file counts of all holders, counting every file of every group.
		/// </summary>
		private int GetTotalFileCountInDict()
		{
			int count = 0;
			foreach (KeyValuePair<FileKey, DuplicateFilesHolder> entry in fileDataDict)
			{
				count += entry.Value.GetFileCount();
			}
			return count;
		}

		/// <summary>
		/// Returns true once any selected node covers the row; sSiteGuid and sWebGuid must be valid
		/// GUID strings or the Guid constructor throws.
		/// </summary>
		private bool ValuesMatchSelection(string sSiteGuid, string sWebGuid, SPContentDatabase db, List<PTTreeNode> selection)
		{
			bool result = false;
			Guid siteGuid = new Guid(sSiteGuid);
			Guid webGuid = new Guid(sWebGuid);
			foreach (PTTreeNode node in selection)
			{
				// Direct hits: a FARM node covers everything, WAP matches the database's web
				// application, SITE the site, and WEB needs both web and site to match.
				if (node.type == "FARM" || (node.type == "WAP" && db.WebApplication.Id.CompareTo(node.guid) == 0) || (node.type == "SITE" && siteGuid.CompareTo(node.guid) == 0) || (node.type == "WEB" && webGuid.CompareTo(node.guid) == 0 && siteGuid.CompareTo(node.SITEGUID) == 0))
				{
					result = true;
					break;
				}
				bool done = false;
				SPWeb web = null;
				// Only WEB nodes marked AllChildren on the row's own site go on to the
				// parent-chain walk; each such check opens the site and the row's web.
				if (node.type != "WEB" || !node.AllChildren || !(node.SITEGUID == siteGuid))
				{
					continue;
				}
				using (SPSite site = new SPSite(node.SITEGUID))
				{
					using (SPWeb openedWeb = site.OpenWeb(webGuid))
					{
						try
						{
							web = openedWeb;
							// Walks up from the row's web until its parent is the node or the root
							// web: for root R > A > B > C with node A, C moves to B, whose parent
							// id is A, so it matches.
							while (!done)
							{
								if (web == null)
								{
									result = false;
									done = true;
								}
								if (web.ParentWeb.IsRootWeb)
								{
									if (web.ParentWebId == node.guid)
									{
										result = true;
									}
									else
									{
										result = false;
									}
									done = true;
								}
								else if (web.ParentWebId == node.guid)
								{
									result = true;
									done = true;
								}
								else
								{
									web = web.ParentWeb;
								}
							}
						}
						catch
						{
							result = false;
						}
					}
				}
				if (result)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Runs one query per content database and groups the matching rows in fileDataDict; each
		/// reader and connection is closed in the finally block even when the limit exception is
		/// thrown.
		/// </summary>
		private void GetFileDataFromContentDatabases(string requestedListTemplate, string includeFileExtensions, string excludeFileNames, string fileNamePattern, List<PTTreeNode> selection, HttpContext context, bool isFromScheduler, string currentRptUser)
		{
			string connectionName = "ConnectionForDuplicateFiles";
			WebDataManager dbMan = new WebDataManager();
			List<SPContentDatabase> contentDatabases = ExtremeReportsOperation.GetContentDBListBySelection(selection, "WEB");
			string documentSql = GetDocumentSql(requestedListTemplate, includeFileExtensions, excludeFileNames, fileNamePattern, dbMan);
			CPSqlDataReader reader = null;
			int fileSize = 0;
			string siteGuid = string.Empty;
			string webGuid = string.Empty;
			string listGuid = string.Empty;
			string docGuid = string.Empty;
			_totalFileCountInDict = 0;
			foreach (SPContentDatabase contentDb in contentDatabases)
			{
				try
				{
					dbMan.OpenConnection(connectionName, contentDb.DatabaseConnectionString);
					LogMessage(null, "Connection '" + connectionName + "' has been opened. Database: " + contentDb.Name);
					reader = dbMan.GetDatareader(connectionName, documentSql);
					while (reader.Read())
					{
						string fileName = (string)reader["FileName"];
						fileSize = (int)reader["FileSize"];
						siteGuid = (string)reader["SiteGuid"];
						webGuid = (string)reader["WebGuid"];
						listGuid = (string)reader["ListGuid"];
						docGuid = (string)reader["DocGuid"];
						FileKey fileKey = new FileKey(fileName, fileSize);
						// The limit is checked before the selection test, so with a limit of 3 the
						// fourth row read after three added rows throws even if it would not
						// match.
						if (_totalFileCountInDict >= _maxEntryNum)
						{
							bool isLimitConfigured = !String.IsNullOrEmpty(CoreCommon.getAppSettings("DuplicateFilesReportLimit"));
							string errorMessage = string.Empty;
							string logText = string.Empty;
							if (isLimitConfigured)
							{
								// The message names the setting only when
								// DuplicateFilesReportLimit is present, since only then can
								// raising it change the limit.
								logText = "The total number of fetched files has exceeded the maximum allowed limit " + _maxEntryNum + " specified by the setting DuplicateFilesReportLimit.\r\nPlease refine the file selection criteria in the Duplicate Files report or increase the limit.\r\nWarning: A significant increase of this limit may result in an out-of-memory exception.";
								errorMessage = string.Format(xcAdminResources.DuplicateFiles_SettingLimitExceeded, _maxEntryNum.ToString(), "DuplicateFilesReportLimit");
							}
							else
							{
								logText = "The total number of fetched files has exceeded the maximum allowed limit " + _maxEntryNum + ".\r\nPlease refine the file selection criteria in the Duplicate Files report.";
								errorMessage = string.Format(xcAdminResources.DuplicateFiles_LimitExceeded, _maxEntryNum.ToString());
							}
							if (!String.IsNullOrEmpty(logText))
							{
								LogMessage(null, logText);
							}
							if (!String.IsNullOrEmpty(errorMessage))
							{
								throw new Exception(errorMessage);
							}
						}
						else if (ValuesMatchSelection(siteGuid, webGuid, contentDb, selection))
						{
							DuplicateFilesHolder fileList = null;
							if (fileDataDict.TryGetValue(fileKey, out fileList))
							{
								fileList.AddFile(siteGuid, webGuid, listGuid, docGuid, fileSize);
								fileDataDict[fileKey] = fileList;
							}
							else
							{
								fileList = new DuplicateFilesHolder();
								fileList.AddFile(siteGuid, webGuid, listGuid, docGuid, fileSize);
								fileDataDict.Add(fileKey, fileList);
							}
							_totalFileCountInDict++;
						}
					}
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
					dbMan.CloseConnectionIfExists(connectionName);
					LogMessage(null, "Connection '" + connectionName + "' has been closed.");
				}
			}
		}

		/// <summary>
		/// Fetches the rows, then turns the groups into table rows; the fetch and security checks
		/// run inside one elevated delegate.
		/// </summary>
		public DataSet GetDuplicateFilesDataSet(string guid, string SessionId, int minDuplicateNum, string requestedListTemplate, string includeFileExtensions, string excludeFileNames, string fileNamePattern, string sortBy, string sCulture, List<PTTreeNode> selection, HttpContext context, bool isFromScheduler, string currentRptUser)
		{
			DataSet result = new DataSet();
			DataTable dt = CreateBlankDuplicateFilesTable();
			string isAdminStr = string.Empty;
			xcSecurity.RunWithElevatedPrivileges(delegate
			{
				GetFileDataFromContentDatabases(requestedListTemplate, includeFileExtensions, excludeFileNames, fileNamePattern, selection, context, isFromScheduler, currentRptUser);
				foreach (KeyValuePair<FileKey, DuplicateFilesHolder> item in fileDataDict)
				{
					int fileCount = item.Value.GetFileCount();
					// Groups below the threshold are emptied and skipped: with minDuplicateNum 2,
					// a name and size seen once gives no rows.
					if (fileCount < minDuplicateNum)
					{
						item.Value.Clear();
						continue;
					}
					// CheckSecurity gets dt and isAdminStr by reference, so every group appends to
					// the same table and shares one admin flag.
					item.Value.CheckSecurity(context, currentRptUser, isFromScheduler, fileCount, item.Key._size, item.Key._fileName, ref isAdminStr, ref dt);
				}
			});
			// A null table is replaced by an empty one, so the DataSet always holds exactly one
			// table.
			if (dt != null)
			{
				ReportsCommon.Check42Many(dt, isFromScheduler);
			}
			else
			{
				dt = CreateBlankDuplicateFilesTable();
			}
			result.Tables.Add(dt);
			return result;
		}

		/// <summary>
		/// Divides bytes by 1048576 and rounds to three places: 1500000 gives 1.431, 5242880 gives
		/// 5.000.
		/// </summary>
		public static decimal GetFileSizeMB(decimal size)
		{
			return Math.Round(size / 1048576m, 3);
		}

		private static DataTable CreateBlankDuplicateFilesTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("SERVER", typeof(string));
			table.Columns.Add("WAP", typeof(string));
			table.Columns.Add("IsAdmin", typeof(string));
			table.Columns.Add("SITEGUID", typeof(string));
			table.Columns.Add("SITE", typeof(string));
			table.Columns.Add("SITEURL", typeof(string));
			table.Columns.Add("CONTENTDB", typeof(string));
			table.Columns.Add("WEBGUID", typeof(string));
			table.Columns.Add("WEB", typeof(string));
			table.Columns.Add("WEBURL", typeof(string));
			table.Columns.Add("LISTGUID", typeof(string));
			table.Columns.Add("LISTNAME", typeof(string));
			table.Columns.Add("Title", typeof(string));
			table.Columns.Add("Description", typeof(string));
			table.Columns.Add("URL", typeof(string));
			table.Columns.Add("BaseType", typeof(short));
			table.Columns.Add("Hidden", typeof(string));
			table.Columns.Add("ITEMGUID", typeof(string));
			table.Columns.Add("ItemURL", typeof(string));
			table.Columns.Add("FileName", typeof(string));
			table.Columns.Add("FileSize", typeof(decimal));
			table.Columns.Add("AvgFileSize", typeof(decimal));
			table.Columns.Add("FileLength", typeof(long));
			table.Columns.Add("FileSize_Individual", typeof(string));
			table.Columns.Add("DuplicateNum", typeof(int));
			table.Columns.Add("FileUrl", typeof(string));
			table.Columns.Add("FileVersion", typeof(string));
			table.Columns.Add("TimeCreated", typeof(DateTime));
			table.Columns.Add("TimeLastModified", typeof(DateTime));
			table.Columns.Add("LastModifiedBy", typeof(string));
			table.Columns.Add("LastModifiedBy_Name", typeof(string));
			table.Columns.Add("ModifierUserId", typeof(int));
			// Every column accepts nulls, so rows can leave fields unset.
			foreach (DataColumn column in table.Columns)
			{
				column.AllowDBNull = true;
			}
			return table;
		}
	}
}
