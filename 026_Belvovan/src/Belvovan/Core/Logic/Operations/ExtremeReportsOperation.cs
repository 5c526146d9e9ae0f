/*
 * Helpers for SharePoint usage "extreme" reports: they normalise report parameters, reshape the
 * user's tree selection into site-collection-level nodes, gather the content databases those nodes
 * cover, and read storage and activity figures from SharePoint objects or report SQL. Selection
 * nodes move through GetAcceptableSelection, which folds web-or-lower nodes into pseudo site
 * nodes, then GetContentDBListBySelection and GetTrimmedSelection, which keep only site
 * collections that isSCUsageProcessable accepts. The SQL helpers open a WebDataManager, build
 * parameters, run named statements from the report SQL file and always close the connection in a
 * finally block. Most database work runs under xcSecurity.RunWithElevatedPrivileges and swallows
 * exceptions, so callers get 0 or empty defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio;
using galsaRio.Logic;
using galsaRio.Reports;
using xcStandardLib;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.Details;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public partial class ExtremeReportsOperation : OperationBase
    {
        #region Properties
		/// <summary>
		/// Usage report type codes; a request string is searched by substring for these, so several
		/// codes can be combined in one string (see IsSiteCollectionUsageReportRequested).
		/// </summary>
		public const string USAGE_TYPE_NONE = "NOT_SELECTED";
		public const string USAGE_TYPE_ALL = "ALL";
		public const string USAGE_TYPE_LIST_LARGEST_STORAGE = "LLS";
		public const string USAGE_TYPE_LIST_SMALLEST_STORAGE = "LSS";
		public const string USAGE_TYPE_LIST_LARGEST_ITEM_NO = "LLIN";
		public const string USAGE_TYPE_LIST_SMALLEST_ITEM_NO = "LSIN";
		public const string USAGE_TYPE_LIST_ITEM_LARGEST_STORAGE = "LILS";
		public const string USAGE_TYPE_LIST_ITEM_SMALLEST_STORAGE = "LISS";
		public const string USAGE_TYPE_LIST_ITEM_MOST_ACTIVE = "LIMA";
		public const string USAGE_TYPE_LIST_ITEM_LEAST_ACTIVE = "LILA";
		public const string USAGE_TYPE_PAGE_MOST_ACTIVE = "PMA";
		public const string USAGE_TYPE_PAGE_LEAST_ACTIVE = "PLA";
		public const string USAGE_TYPE_USER_MOST_ACTIVE = "UMA";
		public const string USAGE_TYPE_USER_LEAST_ACTIVE = "ULA";
		public const string USAGE_TYPE_SITE_MOST_ACTIVE = "SMA";
		public const string USAGE_TYPE_SITE_LEAST_ACTIVE = "SLA";
		public const string USAGE_TYPE_SITE_LARGEST_STORAGE = "SLS";
		public const string USAGE_TYPE_SITE_SMALLEST_STORAGE = "SSS";
		public const string USAGE_TYPE_WEB_MOST_ACTIVE = "WMA";
		public const string USAGE_TYPE_WEB_LEAST_ACTIVE = "WLA";
		public const string USAGE_TYPE_WEB_LARGEST_STORAGE = "WLS";
		public const string USAGE_TYPE_WEB_SMALLEST_STORAGE = "WSS";
        public const string LIST_BASE_TYPE_ALL = "All";
        public const string LIST_BASE_TYPE_GENERIC_LIST = "0";
        public const string LIST_BASE_TYPE_DOCUMENT_LIBRARY = "1";
        public const string LIST_BASE_TYPE_DISCUSSION_BOARD = "3";
        public const string LIST_BASE_TYPE_SURVEY = "4";
        public const string LIST_BASE_TYPE_ISSUE_TRACKING = "5";
        /// <summary>
        /// Marker meaning every list template; ConverstListTemplateCodes and GetListTemplateCond
        /// treat it as "no filter".
        /// </summary>
        public const string LIST_TEMPLATE_CODE_ALL = "All";
        /// <summary>
        /// Marker meaning every web template; IsWebTemplateCodeAcceptable accepts any web when this
        /// or an empty definition is requested.
        /// </summary>
        public const string WEB_TEMPLATE_CODE_ALL = "All";

        /// <summary>
        /// Sentinel GetUserData uses for "no site or web found"; the SPSite lookup runs only when
        /// the site guid differs from it.
        /// </summary>
        private const string ZERO_GUID = "00000000-0000-0000-0000-000000000000";

        private const int MAX_NODE_LIST_LEN = 250000;
        private const int MAX_SQL_UNION_NUM = 5;
        private const int ROW_NUM_MULTIPLIER = 10;

        private const int MAX_DEFAULT_ITERATION_NUM = 300;
        private const string MAX_ITERATION_NUM_CP_LIST_SETTING_NAME = "MAXITERATIONNUM";
        #endregion

        #region Constructors
        public ExtremeReportsOperation()
        { }
        #endregion

        #region Protected methods

        /// <summary>
        /// When skipVersion14 is false or the farm is SharePoint 2007, every relative range (LAST30
        /// through LAST12M) collapses to LAST30, and a parseable date older than 31 days is clamped
        /// to midnight 31 days before today. For example, a date 90 days ago becomes today minus 31
        /// days in sortable format. Unparseable strings, recent dates and all input when the skip
        /// applies on newer versions come back unchanged.
        /// </summary>
        public static string GetSubstituteDate(string asOfDate, bool skipVersion14)
        {
			string subsOfDate = asOfDate;
            if (!(skipVersion14) || VersionCompatible.VersionNumber == SPVersion.SPV12)
			{
				if (asOfDate == "LAST30" || asOfDate == "LAST60" || asOfDate == "LAST90" || asOfDate == "LAST6M" || asOfDate == "LAST12M")
				{
					subsOfDate = "LAST30";
				}
				else
				{
					DateTime givenDate;
					if (DateTime.TryParse(asOfDate, out givenDate))
					{
						if (givenDate < DateTime.Today.AddDays(- 31))
						{
							// Fixed sortable format so the clamped value parses the same way as
							// the incoming date strings.
							subsOfDate = DateTime.Today.AddDays(- 31).ToString("yyyy-MM-ddTHH:mm:ss");
						}
					}
				}
			}
            return subsOfDate;
		}

		/// <summary>
		/// Looks up a login in the report database for one farm and, when it maps to a site
		/// collection, fills root web details and the user's ID and e-mail from that site. All
		/// outputs are reset first, so on an empty login or any failure the caller sees the
		/// sentinel guid, -1 and empty strings, except values already set before the failure.
		/// </summary>
		private static void GetUserData(string farmGuid, string loginName, string currentRptUser, ref string siteGuid, ref string displayName, ref int userID, ref string emailAddr, ref bool isUserSCAdmin, ref string webGuid, ref string webName, ref string webURL)
		{
            // Login is trimmed and lowered for the database query, but the SharePoint user lookup
            // later uses the original loginName.
            string s_loginName = string.IsNullOrEmpty(loginName) ? string.Empty : loginName.Trim().ToLower();
            WebDataManager dbman = null;
            CPSqlDataReader dr = null;
            Dictionary<string, object> Params = new Dictionary<string, object>();
            siteGuid = ZERO_GUID;

            displayName = string.Empty;
            userID = -1;
            emailAddr = string.Empty;
            isUserSCAdmin = false;

            webGuid = ZERO_GUID;
            webName = string.Empty;
            webURL = string.Empty;

            if (s_loginName != string.Empty)
            {
                // Placeholder display name kept when the query returns no row, e.g. login
                // "dom\ann" shows as "<dom\ann>".
                displayName = "<" + s_loginName + ">";

                try
                {
                    dbman = CommonC.OpenAdminConnection("MAIN");
                    Params.Add("@FARMGUID", farmGuid);
                    Params.Add("@LOGIN_NAME", s_loginName);

                    dr = dbman.GetDatareader("MAIN", "SQL", "GET_USER_DATA", Params);

                    // Only the first returned row is used; later rows are ignored.
                    if (dr.Read())
                    {
                        siteGuid = (string)dr["SITEGUID"];
                        displayName = (string)dr["USERNAME"];
                    }

                    if (siteGuid != ZERO_GUID)
                    {
                        // The site is opened in the working zone so the root web URL returned
                        // matches the zone the reports use; using disposes the SPSite.
                        using (SPSite site = new SPSite(new Guid(siteGuid), SPAccessC.GetWorkingZone(false)))
                        {
                            // Admin status is checked for the user running the report, not for the
                            // looked-up login.
                            isUserSCAdmin = Details1.isUserSCAdmin(site.RootWeb, currentRptUser);
                            webGuid = site.RootWeb.ID.ToString();
							webName = Common.GetDisplayName(site.RootWeb, false);
                            webURL = site.RootWeb.Url;

							// A missing or unreadable user entry leaves userID at -1 and emailAddr
							// empty while keeping the web data already filled.
							try
							{
								SPUser user = site.RootWeb.AllUsers[loginName];
								if (user != null)
								{
									userID = user.ID;
									emailAddr = string.IsNullOrEmpty(user.Email) ? string.Empty : user.Email;
								}
							}
							catch { }
                        } 
                    }
                }
                catch
                { 
                    // Any failure ends the lookup quietly; the finally block still closes the
                    // reader and the connection.
                    return;
                }
                finally
                {
                    if (dr != null)
                        dr.Close();

                    if (dbman != null)
                        dbman.CloseAll();
                }
            }
        }

        /// <summary>
        /// Turns a comma separated list of template codes into numeric IDs, e.g. "101,GenericList"
        /// becomes "101,100": numbers pass through and names are parsed case-insensitively as
        /// SPListTemplateType. If the All marker appears anywhere in the string, the result is just
        /// that marker; names that fail to parse add no number.
        /// </summary>
        private static string ConverstListTemplateCodes(string RequestedListTemplate)
        {
            string retVal = string.Empty;

            if (!string.IsNullOrEmpty(RequestedListTemplate))
            {
                if (RequestedListTemplate.IndexOf(ExtremeReportsOperation.LIST_TEMPLATE_CODE_ALL) >= 0)
                {
                    retVal = ExtremeReportsOperation.LIST_TEMPLATE_CODE_ALL;
                }
                else
                {
                    int templateID = -1;
                    SPListTemplateType template;

                    string[] templateCodeArr = RequestedListTemplate.Split(new char[] { ',' });
                    foreach (string code in templateCodeArr)
                    {
                        // The comma goes in before the current code is handled, so it separates it
                        // from the previous output.
                        if (retVal.Trim() != string.Empty)
                        {
                            retVal += ",";
                        }

                        if (int.TryParse(code, out templateID))
                        {
                            retVal += code;
                        }
                        else
                        {
                            try
                            {
                                template = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), code, true);

                                retVal += ((int)template).ToString();
                            }
                            catch { }
                        }
                    }
                }
            }

            return retVal;
        }

		/// <summary>
		/// Walks every site collection of a web application and adds a site node, with ID 1, farm
		/// and web application guids, for each site whose ID is in siteGuidList. Each SPSite from
		/// the enumeration is disposed in finally, whether or not it matched.
		/// </summary>
		private static void ProcessWAPSites(SPWebApplication wap, List<Guid> siteGuidList, ref List<PTTreeNode> wrkSelection)
		{
            CPLock OwnerLock;
            string webName = null;
            string SiteCollName = null;
            PTTreeNode siteColl = null;

			if (wap != null && siteGuidList != null && wrkSelection != null)
			{
				foreach (SPSite site in wap.Sites)
				{
                    try
                    { 
					    if (siteGuidList.Contains(site.ID))
					    {
						    SiteCollName = Common.GetSiteCollectionNameAndLock(site, out OwnerLock, out webName, false);
                            // Every node built here gets the same node ID 1; callers tell them
                            // apart by guid.
                            siteColl = new PTTreeNode(1, site.ID, PTTreeNode.ST_SITE, SiteCollName, site.Url, 0);
                            siteColl.FARMGUID = wap.Farm.Id;
                            siteColl.WAPGUID = wap.Id;

						    wrkSelection.Add(siteColl);
					    }
                    }
                    finally
                    {
                        if (site != null)
                            site.Dispose();
                    }
				}
			}
		}

        /// <summary>
        /// Collects acceptable site collections from User-Data Report selection. 
        /// </summary>
        /// <param name="db">Content database containing the acceptable site collections</param>
        /// <param name="origSelection">Presumably acceptable selection</param>
		public static List<galsaRio.Logic.PTTreeNode> GetTrimmedSelection(SPContentDatabase db, List<galsaRio.Logic.PTTreeNode> origSelection)
		{
			// Stays empty when db or the selection is missing, or when the database holds no
			// processable site collection.
			List<galsaRio.Logic.PTTreeNode> ret = new List<galsaRio.Logic.PTTreeNode>();

			if (db != null && origSelection != null && origSelection.Count > 0)
			{
				// Runs elevated so every site in the content database can be enumerated regardless
				// of the report user's rights.
				xcSecurity.RunWithElevatedPrivileges(new Action(delegate()
				{
					SPSiteCollection sites = db.Sites;
					List<Guid> siteGuidList = new List<Guid>();

					// First pass: gather IDs of sites in this database that are not locked by a
					// content mobility import; each SPSite is disposed right after the check.
					foreach (SPSite site in sites)
                    {
                        try
                        {
						    if (site != null && ExtremeReportsOperation.isSCUsageProcessable(site))
						    {
							    siteGuidList.Add(site.ID);
						    }
						 }
                        finally
                        { 
                            if (site != null)
                                site.Dispose();
                        }
					}

					if (siteGuidList.Count > 0)
					{
						// Second pass: web nodes are kept by their SITEGUID, site nodes by their
						// own guid, and web application and farm nodes expand into site nodes for
						// matching sites; nodes of any other type are dropped.
						foreach (galsaRio.Logic.PTTreeNode nodeProp in origSelection)
						{
							if (nodeProp.type == PTTreeNode.ST_WEB)
							{
								if (siteGuidList.Contains(nodeProp.SITEGUID))
								{
									ret.Add(nodeProp);
								}
							}
							else if (nodeProp.type == PTTreeNode.ST_SITE)
							{
								if (siteGuidList.Contains(nodeProp.guid))
								{
									ret.Add(nodeProp);
								}
							}
							else if (nodeProp.type == PTTreeNode.ST_WAP)
							{
								// The web application is resolved from the node's type, guid and
								// farm guid before its sites are scanned.
								ProcessWAPSites(
									(SPWebApplication)SPAccessC.getObjectByTypeGuid(nodeProp.type, nodeProp.guid.ToString(), string.Empty, 0, null, nodeProp.FARMGUID.ToString()), 
									siteGuidList, ref ret);
							}
							else if (nodeProp.type == PTTreeNode.ST_FARM)
							{
								foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)

								{
									ProcessWAPSites(wap, siteGuidList, ref ret);
								}
							}
						}
					}
				}));
			}

			return ret;
		}

		/// <summary>
		/// Fills file metadata with defaults first (empty strings, -1 IDs, current time) so a null
		/// file or a failing author/editor lookup still leaves usable values. The extension is the
		/// text after the last dot, e.g. "plan.v2.docx" gives "docx", and a name with no dot leaves
		/// it empty.
		/// </summary>
		private static void GetFileParams(SPFile file, ref string fileType, ref DateTime timeCreated, ref DateTime timeLastModified, ref string creator, ref int creatorUserId, ref string modifier, ref int modifierUserId)
		{
			fileType = string.Empty;
			timeCreated = DateTime.Now;
			timeLastModified = DateTime.Now;
			creator = string.Empty;
			creatorUserId = -1;
			modifier = string.Empty;
			modifierUserId = -1;

			if (file != null)
			{
				int dotPos = file.Name.LastIndexOf(".");
				if (dotPos >= 0)
				{
					fileType = file.Name.Substring(dotPos + 1);
				}

				timeCreated = file.TimeCreated;
				timeLastModified = file.TimeLastModified;

				// Author and editor are read in separate try blocks so a failure on one does not
				// lose the other; the ID is set before LoginName is read, so a failure there keeps
				// the ID.
				try
				{

					creatorUserId = file.Author.ID;
					if (!string.IsNullOrEmpty(file.Author.LoginName))
					{
						creator = file.Author.LoginName;
					}
				}
				catch { }
				try
				{
					modifierUserId = file.ModifiedBy.ID;
					if (!string.IsNullOrEmpty(file.ModifiedBy.LoginName))
					{
						modifier = file.ModifiedBy.LoginName;
					}
				}
				catch { }
			}
		}

        /// <summary>
        /// Sums the COUNT column of the GET_RESOURCE_ACTIVITY query for one URL over the parsed
        /// date range. On 2007 it runs only when MOSS is installed and uses the SSP query; on later
        /// versions it uses the WA query with site and web guids. Any failure returns whatever had
        /// been summed so far, 0 if nothing.
        /// </summary>
        private static int GetResourceActivity(string asOfDate, string siteGuid, string webGuid, string sFullURL)
        {
            int retKB = 0;

            DataTable dt = null;
            WebDataManager dbman = null;
            // Both bounds default to now and are replaced only when asOfDate is given.
            DateTime dtAsOfDate = DateTime.Now;
            DateTime dtAsOfDateEnd = DateTime.Now;
            bool is2007 = (VersionCompatible.VersionNumber == SPVersion.SPV12);

            if (SPAccess.isMossInstalled() || !(is2007))
            {
                try
                {
                    if (!string.IsNullOrEmpty(asOfDate))
                    {
                        ReportsCommon.ParseInputDates(asOfDate, ref dtAsOfDate, ref dtAsOfDateEnd);
                    }

                    xcSecurity.RunWithElevatedPrivileges(new Action(delegate()
                    {
                        Dictionary<string, object> Params = new Dictionary<string, object>();
                        if (is2007)
                        {
                            // The query helpers open dbman through the ref argument and return
                            // null parameters when they cannot set up the query, which skips the
                            // rest.
                            Params = ReportsCommon.InitSSPQuery(dtAsOfDate.ToString(), dtAsOfDateEnd.ToString(), siteGuid, ref dbman);
                        }
                        else
                        {
                            Params = ReportsCommon.InitWAQuery(dtAsOfDate, dtAsOfDateEnd, siteGuid, webGuid, ref dbman);
                        }

                        if (Params != null)
                        {
                            string commandText = string.Empty;
                            if (SPVersion.Version >= SPVersion.SPV15)
                            {
                                Uri fullUrl = new Uri(sFullURL);
                                sFullURL = HttpUtility.UrlPathEncode(sFullURL.Substring((fullUrl.Scheme + "://" + fullUrl.Authority).Length));
                            }
                            Params.Add("@FULLURL", sFullURL.ToLower());
                            if (is2007)
                            {
                                // The 2007 statement takes a web guid instead of @LEN, so the
                                // parameter set is adjusted before the query runs.
                                Params.Remove("@LEN");
                                Params.Add("@WEBGUID", webGuid);
                            }

                            commandText = dbman.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", false), "GET_RESOURCE_ACTIVITY", null);
                            dt = dbman.GetDataTable("ResourceActivity", "MAIN", commandText, Params);

                            if (dt != null)
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    // Each COUNT value goes through Common.xc2long and is then
                                    // cast to int before being added.
                                    retKB += (int)Common.xc2long(row["COUNT"]);
                                }
                            }
                        }
                    }
                    ));
                }
                catch
                {
                }
                finally
                {
                    if (dbman != null)
                        dbman.CloseAll();
                }
            }

            return retKB;
        }

        /// <summary>
        /// Returns the TotalSize of one document, identified by its unique ID, read straight from
        /// the site's content database with the partial list item storage query; 0 when site or web
        /// is missing or the query fails.
        /// </summary>
        private static decimal GetListItemSize(SPSite parentSite, SPWeb parentWeb, string uniqueId)
        {
            decimal retKB = 0;

            DataTable dt = null;
            WebDataManager dbman = null;

            if (parentSite != null && parentWeb != null)
            {
                try
                {
                    xcSecurity.RunWithElevatedPrivileges(new Action(delegate()
                    {
                        Dictionary<string, object> Params = null;
                        string commandText = string.Empty;

                        string webTempTable = "#webGuids";
                        string siteTempTable = "#siteGuids";

                        //Init webdata manager
                        dbman = new WebDataManager();
                        // The connection goes directly to the site's own content database, not to
                        // the report database.
                        dbman.OpenConnection("MAIN", parentSite.ContentDatabase.DatabaseConnectionString);

                        // inserting guid in temp table
                        ExtremeReportsOperation.CreateTempGuidTable(new List<string>(new string[] { parentSite.ID.ToString() }), dbman, "MAIN", siteTempTable);
                        ExtremeReportsOperation.CreateTempGuidTable(new List<string>(new string[] { parentWeb.ID.ToString() }), dbman, "MAIN", webTempTable);

                        commandText = dbman.getSQL(ReportsCommon.GetFileByVersion("SQL_Reports", false), "GET_LIST_ITEM_STORAGE_EXTREMES_PARTIAL", null);
                        // Placeholders in the SQL text are replaced by the temp table names and by
                        // filters that restrict web parts, doc versions and docs to this site and
                        // document; web and file type filters are emptied.
                        commandText = commandText.Replace("@siteTempTable", siteTempTable);
                        commandText = commandText.Replace("@webTempTable", webTempTable);
                        commandText = commandText.Replace("@SELECTION_WEBPARTS", " AND WebParts.tp_SiteId = '@SITEGUID' ");
                        commandText = commandText.Replace("@SELECTION_DOCVERSIONS", " AND DocVersions.SiteId = '@SITEGUID' ");
                        commandText = commandText.Replace("@SELECTION_DOCS", " AND Docs.Id = '@DOCGUID' ");
                        commandText = commandText.Replace("@SELECTION_WEBS", "");
                        commandText = commandText.Replace("@FILETYPE", "");

                        Params = new Dictionary<string, object>();
                        Params.Add("@SITEGUID", parentSite.ID.ToString());
                        Params.Add("@DOCGUID", uniqueId);

                        dt = dbman.GetDataTable("ItemData", "MAIN", commandText, Params);

                        if (dt != null)
                        {
                            // Only the first row is read; an empty result throws, which the catch
                            // turns into a 0 return.
                            retKB = (decimal)dt.Rows[0]["TotalSize"];
                        }
                    }));
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (dbman != null)
                        dbman.CloseAll();
                }
            }

            return retKB;
        }

        /// <summary>
        /// True when any node of the selection is a web or something below it (lists, libraries,
        /// items, folders, group folders); false for null or empty selections.
        /// </summary>
        public static bool IsLowerNodeTypeSelected(List<PTTreeNode> selection)
        {
            bool ret = false;
            List< String> webOrLowerNodeTypes = GetWebOrLowerNodeTypes();

            if (selection != null && selection.Count > 0)
            {
                ret = Selection.SelectionCommon.IsTypeInSelection(webOrLowerNodeTypes, selection);
            }
            
            return ret;
        }

        /// <summary>
        /// Node types at web level or below; the literal "GROUP" appears here alongside the
        /// PTTreeNode constants.
        /// </summary>
        private static List<string> GetWebOrLowerNodeTypes()
        {
            return new List<string>(new string[] { PTTreeNode.ST_WEB, "GROUP", 
                PTTreeNode.ST_LIST, PTTreeNode.ST_LIB, PTTreeNode.ST_LISTITEM, 
                PTTreeNode.ST_WEBGROUPFOLDER, PTTreeNode.ST_LISTGROUPFOLDER, PTTreeNode.ST_SITEGROUPFOLDER,
                PTTreeNode.ST_FOLDER});
        }

        /// <summary>
        /// Node types at site collection level or above, used to decide whether a lower node
        /// already has a covering parent in the selection.
        /// </summary>
        private static List<string> GetSiteCollOrHigherNodeTypes()
        {
            return new List<string>(new string[] { PTTreeNode.ST_FARM, PTTreeNode.ST_WAP, 
                PTTreeNode.ST_SITE});
        }

        /// <summary>
        /// Checks that (in case of the currently selected node type) the node is a web node or it is lower in the hierarchy
        /// </summary>
        /// <param name="node">(current) node</param>
        /// <returns>true, if node type of the (current) node is a web node or it is lower in the hierarchy, otherwise false</returns>
        private static bool IsWebNodeOrLower(PTTreeNode node)
        {
            bool ret = false;
            List<string> webOrLowerNodeTypes = GetWebOrLowerNodeTypes();

            if (node != null && webOrLowerNodeTypes.Contains(node.type))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Removes every web-or-lower node and, for each one with no site, web application or farm
        /// ancestor in the selection, adds a pseudo site collection node built from its site
        /// fields. For example, [site S1, web W1 in S1, web W2 in S2] becomes [S1, pseudo S2]. Null
        /// or empty input gives an empty list.
        /// </summary>
        public static List<PTTreeNode> GetAcceptableSelection(List<PTTreeNode> origSelection)
        {
            List<PTTreeNode> newSelection = new List<PTTreeNode>();
            List<PTTreeNode> trimmedSelection = new List<PTTreeNode>();
            List<PTTreeNode> wrkSelection = new List<PTTreeNode>();
            List<string> siteCollOrHigherNodeTypes = GetSiteCollOrHigherNodeTypes();

            //eliminate web nodes and smaller which do not belong to a siteCollection node
            if (origSelection != null && origSelection.Count > 0)
            {
                //collect web nodes and smaller nodes in trimmedSelection
                foreach (PTTreeNode node in origSelection)
                {
                    if (IsWebNodeOrLower(node))
                    {
                        trimmedSelection.Add(node);
                    }
                }

                bool foundParentNode = false;
                // Pseudo node IDs count down from int.MaxValue, so the first is MaxValue-1, the
                // next MaxValue-2, and they stay distinct from each other.
                int siteCollID = int.MaxValue;
                foreach (PTTreeNode node in trimmedSelection)
                {
                    foundParentNode = false;
                    foreach (PTTreeNode origNode in origSelection)
                    {
                        if (node.isNodeAChildOf(origNode) &&
                            !node.isEqual(origNode) &&
                            siteCollOrHigherNodeTypes.Contains(origNode.type))
                        {
                            foundParentNode = true;
                            break;
                        }
                    }

                    // No deduplication: two orphan webs in the same site produce two pseudo nodes
                    // with the same SITEGUID but different IDs.
                    if (!foundParentNode)
                    {
                        //create psuedo SiteColl node
                        siteCollID--;
                        PTTreeNode siteColl = new PTTreeNode(siteCollID, node.SITEGUID, PTTreeNode.ST_SITE, node.SITENAME, "", 0);
                        siteColl.FARMGUID = node.FARMGUID;
                        siteColl.FARMNAME = node.FARMNAME;
                        siteColl.WAPGUID = node.WAPGUID;
                        siteColl.SITEGUID = node.SITEGUID;

                        wrkSelection.Add(siteColl);
                    }
                }

                //wrkSelection holds a pseudo SiteColl node for every web node 
                //which does not belong to a siteColl node.
                foreach (PTTreeNode node in origSelection)
                {
                    // Higher nodes are kept in their original order; pseudo nodes are appended
                    // after them.
                    if (!(trimmedSelection.Contains(node)))
                    {
                        newSelection.Add(node);
                    }
                }

                newSelection.AddRange(wrkSelection);
            }

            return newSelection;
        }

		/// <summary>
		/// Substring test on the request string: true when it contains ALL or any of the four site
		/// collection codes, e.g. "LLS,SMA" gives true and "LLS,PMA" gives false.
		/// </summary>
		public static bool IsSiteCollectionUsageReportRequested(string requestedUsageTypes)
		{
			bool ret = false;
			if (!string.IsNullOrEmpty(requestedUsageTypes))
			{
                ret = requestedUsageTypes.IndexOf(ExtremeReportsOperation.USAGE_TYPE_ALL) >= 0 ||
                      requestedUsageTypes.IndexOf(ExtremeReportsOperation.USAGE_TYPE_SITE_MOST_ACTIVE) >= 0 ||
                      requestedUsageTypes.IndexOf(ExtremeReportsOperation.USAGE_TYPE_SITE_LEAST_ACTIVE) >= 0 ||
					  requestedUsageTypes.IndexOf(ExtremeReportsOperation.USAGE_TYPE_SITE_LARGEST_STORAGE) >= 0 ||
                      requestedUsageTypes.IndexOf(ExtremeReportsOperation.USAGE_TYPE_SITE_SMALLEST_STORAGE) >= 0;
			}

			return ret;
        }

        /// <summary>
        /// Numbers the rows of the first table 1..n in their current order, so the caller must sort
        /// before calling. A table that already has a RANK column (any case) is left untouched, and
        /// no tables means no change.
        /// </summary>
        public static void AddRankColumn(DataSet ds)
        {
            DataTable dt = null;
            bool AlreadyAdded = false;
            int rank = 0;

            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                dt = ds.Tables[0];

                foreach (DataColumn column in dt.Columns)
                {
                    if (column.ColumnName.ToUpper() == "RANK")
                    {
                        AlreadyAdded = true;
                        break;
                    }
                }

                if (!AlreadyAdded)
                {
                    dt.Columns.Add("RANK", typeof(int));
                    dt.Columns["RANK"].AllowDBNull = true;
                    // AcceptChanges after adding the column and after each value keeps the rows in
                    // the Unchanged state, so the ranking does not show up as pending edits.
                    dt.AcceptChanges();

                    foreach (DataRow row in dt.Rows)
                    {
                        rank++;
                        row["RANK"] = rank;
                        row.AcceptChanges();
                    }
                } 
            }

        }

        /// <summary>
        /// Adds an InactiveCount column if missing and writes one value into every row:
        /// inactiveCount when the table has fewer rows than that, otherwise 0. For example, 3 rows
        /// with inactiveCount 5 each get 5, while 5 or more rows each get 0.
        /// </summary>
        private static void AddInactiveCountColumn(DataTable dt, int inactiveCount)
        {
            bool AlreadyAdded = false;
            int icPerRow = inactiveCount;

            if (dt != null)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    if (column.ColumnName.ToUpper() == "INACTIVECOUNT")
                    {
                        AlreadyAdded = true;
                        break;
                    }
                }

                if (!AlreadyAdded)
                {
                    dt.Columns.Add("InactiveCount", typeof(int));
                    dt.Columns["InactiveCount"].AllowDBNull = true;
                    dt.AcceptChanges();
                }

                if (dt.Rows.Count >= inactiveCount)
                {
                    icPerRow = 0;
                }

                foreach (DataRow row in dt.Rows)
                {
                    row["InactiveCount"] = icPerRow;
                    row.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Queries whether a site collection is processable for storage evaluation
        /// </summary>
        /// <param name="site">site collection being queried</param>
        /// <returns>Whether the passed site collection is processable</returns>
        public static bool isSCUsageProcessable(SPSite site)
        {
            // A site collection is excluded only while its lock is InContentMobilityImport; every
            // other lock state counts as processable.
            return SPAccessC.GetLock(site) != CPLock.InContentMobilityImport;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds an SQL condition on Lists.tp_ServerTemplate from the comma separated IDs, e.g.
        /// "101, 104, x" gives " and (Lists.tp_ServerTemplate in (101,104)) ". Only entries that
        /// parse as integers go into the text; an empty request, "All" or no valid integer gives an
        /// empty string.
        /// </summary>
        private static string GetListTemplateCond(string RequestedListTemplate)
        {
            string retVal = string.Empty;

            if (!string.IsNullOrEmpty(RequestedListTemplate) && RequestedListTemplate.Trim()!="All")
            {
                List<string> templateIds = new List<string>();
                foreach (string code in RequestedListTemplate.Split(new char[] { ',' }))
                {
                    int templateId;
                    if (int.TryParse(code.Trim(), out templateId))
                    {
                        templateIds.Add(templateId.ToString());
                    }
                }

                if (templateIds.Count > 0)
                {
                    retVal = " and (Lists.tp_ServerTemplate in (" + string.Join(",", templateIds) + ")) ";
                }
            }

            return retVal;
        }

        /// <summary>
        /// Queries whether a web's template is equal to RequestedSiteDefinition
        /// </summary>
        /// <param name="web">web being queried</param>
        /// <param name="RequestedSiteDefinition">template being queried</param>
        /// <returns>Whether the template is equal</returns>
        private static bool IsWebTemplateCodeAcceptable(SPWeb web, string RequestedSiteDefinition)
        {
            // An empty definition or the All marker accepts every web without reading its
            // template.
            bool ret = false;

            if (string.IsNullOrEmpty(RequestedSiteDefinition) || RequestedSiteDefinition == ExtremeReportsOperation.WEB_TEMPLATE_CODE_ALL)
            {
                ret = true;
            }
            else
            {
                int pos = 0;
                string webTemplate = Common.getWebTemplate(web);
                webTemplate = string.IsNullOrEmpty(webTemplate) ? string.Empty : webTemplate.Trim().ToUpper();

                // A parenthesised suffix is cut off, e.g. "Blank Site (In Progress)" becomes
                // "BLANK SITE", before the check.
                pos = webTemplate.IndexOf(" (");
                if (pos >= 0)
                {
                    //eliminate infix e.g. "Blank Site (In Progress)"
                    webTemplate = webTemplate.Substring(0, pos).Trim().ToUpper();
                }

                //RequestedSiteDefinition contains a webTemplateCode?
                ret = webTemplate != string.Empty && RequestedSiteDefinition.ToUpper().IndexOf(webTemplate) >= 0;
            }

            return ret;
        }

        /// <summary>
        /// Queries whether the UrlFilter (e.g. sites/testsubweb2/lists) is part of the passed host URL
        /// </summary>
        /// <param name="host">host being queried</param>
        /// <param name="UrlFilter">UrlFilter being queried</param>
        /// <param name="DirName">urlDirName needed to calculate a list's alternateUrl</param>
        /// <param name="LeafName">urlAlternateName needed to calculate a list's alternateUrl</param>
        /// <returns>Host URL contains UrlFilter</returns>
        private static bool IsUrlPatternAcceptable(object host, string UrlFilter, string DirName = null, string LeafName = null)
        {
            // An empty or blank filter accepts everything. Otherwise the filter is trimmed and
            // lowered and must appear as a substring of the host's URL: the web URL, the list's
            // alternate URL for the working zone built from DirName and LeafName, or the site URL
            // plus the item's relative URL.
            bool ret = false;

            SPWeb web = host as SPWeb;
            SPList list = host as SPList;
            SPListItem item = host as SPListItem;

            if (string.IsNullOrEmpty(UrlFilter) || UrlFilter.Trim() == string.Empty)
            {
                ret = true;
            }
            else
            {
                string loweredURlFilter = UrlFilter.Trim().ToLower();
                string definiteUrl = string.Empty;

                if (web != null)
                {
                    definiteUrl = web.Url;
                }
                else if (list != null)
                {
                    definiteUrl = SPAccessC.GetAlternateUrlForWorkingZone(list, DirName, LeafName);
                }
                else if (item != null)
                {
                    definiteUrl = item.ParentList.ParentWeb.Site.Url + item.Url;
                }

                // A host that is none of SPWeb, SPList or SPListItem leaves the URL empty, so a
                // non-empty filter rejects it.
                ret = definiteUrl.ToLower().IndexOf(loweredURlFilter) >= 0;
            }

            return ret; 
        }

        /// <summary>
        /// Queries whether the guids given in dtResult table (usually from a subsequent reportOperation) contain the passed web's guid 
        /// </summary>
        /// <param name="web">web being queried</param>
        /// <param name="dtResult">table being searched for the web's guid</param>
        /// <returns>Whether dtResult table contains the guid of web</returns>
        private static bool IsWebProcessed(SPWeb web, DataTable dtResult)
        {
            // Linear scan that parses the WEBGUID string of each row and compares it to the web's
            // ID; stops at the first match.
            bool ret = false;

            string guidString = null;
            foreach (DataRow row in dtResult.Rows)
            {
                guidString = (string)row["WEBGUID"];
                if (new Guid(guidString).CompareTo(web.ID) == 0)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Queries whether the guids given in dtResult table (usually from a subsequent reportOperation) contain the passed siteCollection's guid 
        /// </summary>
        /// <param name="site">site being queried</param>
        /// <param name="dtResult">table being searched for the site's guid</param>
        /// <returns>Whether dtResult table contains the guid of site</returns>
        private static bool IsSiteProcessed(SPSite site, DataTable dtResult)
        {
            // Linear scan that parses the SITEGUID string of each row and compares it to the
            // site's ID; stops at the first match.
            bool ret = false;

            string guidString = null;
            foreach (DataRow row in dtResult.Rows)
            {
                guidString = (string)row["SITEGUID"];
                if (new Guid(guidString).CompareTo(site.ID) == 0)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the corresponding content dbs for all given selection items
        /// </summary>
        /// <param name="selection">selection being queried</param>
        /// <param name="startNodeType">Type of starterNode which called this method</param>
        /// <returns>list of cdbMembers</returns>
		public static List<SPContentDatabase> GetContentDBListBySelection(List<galsaRio.Logic.PTTreeNode> selection, string startNodeType)
		{
			// Collects the content databases covering the selection, each added once. Web nodes
			// count only when the caller starts from a web node, site nodes add their own database
			// if the site can be processed, and web application and farm nodes add all databases
			// of configured, non-administration web applications. Nodes of other types add
			// nothing.
			List<SPContentDatabase> dbList = new List<SPContentDatabase>();

            foreach (galsaRio.Logic.PTTreeNode node in selection)
            {
                if (startNodeType == galsaRio.Logic.PTTreeNode.ST_WEB && node.type == galsaRio.Logic.PTTreeNode.ST_WEB)
                {
                    // The site is opened by the web node's SITEGUID in the working zone and
                    // disposed by the using block once its database is recorded.
                    using (SPSite site = new SPSite(node.SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        if (site != null && ExtremeReportsOperation.isSCUsageProcessable(site))
                        {
                            if (!dbList.Contains(site.ContentDatabase))
                            {
                                dbList.Add(site.ContentDatabase);
                            }
                        }
                    } 
                }
                else if (node.type == galsaRio.Logic.PTTreeNode.ST_SITE)
                {
					SPSite site = (SPSite)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(), string.Empty, string.Empty, string.Empty, null, false, node.FARMGUID.ToString());
                    try
                    {
                        if (site != null && ExtremeReportsOperation.isSCUsageProcessable(site))
                        {
                            if (!dbList.Contains(site.ContentDatabase))
                            {
                                dbList.Add(site.ContentDatabase);
                            }
                        }
                    }
                    finally
                    {
                        // The resolved SPSite is disposed in finally whether or not its database
                        // was added.
                        if (site != null)
                            ((IDisposable)site).Dispose();
                    }
                }
                else if (node.type == galsaRio.Logic.PTTreeNode.ST_WAP)
                {
                    SPWebApplication wap = (SPWebApplication)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(), string.Empty, 0, null, node.FARMGUID.ToString());
                    if (wap != null && !wap.IsAdministrationWebApplication && SPAccessC.IsWebAppConfigured(wap))
                    {
                        foreach (SPContentDatabase db in wap.ContentDatabases)
                        {
                            if (!dbList.Contains(db))
                            {
                                dbList.Add(db);
                            }
                        }
                    }
                }
                else if (node.type == galsaRio.Logic.PTTreeNode.ST_FARM)
                {
                    foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
                    {
                        if (wap != null && !wap.IsAdministrationWebApplication && SPAccessC.IsWebAppConfigured(wap))
                        {
                            foreach (SPContentDatabase db in wap.ContentDatabases)
                            {
                                if (!dbList.Contains(db))
                                {
                                    dbList.Add(db);
                                }
                            }
                        }
                    }
                }
			}

			return dbList;
		}
        /// <summary>
        /// When SPAccess.CanCalculateStorage is false for the web's site, the size is the sum of
        /// TotalSize over rows of GET_WEBS_SIZES whose Id equals the web's ID. Otherwise it is
        /// SiteStorageDTLOperation.GetWebSizeInfo divided by 1024 and rounded to two decimals, e.g.
        /// 2560 gives 2.50.
        /// </summary>
        private static decimal GetWebSize(SPWeb web)
        {
            decimal webSizeKB = 0;

            if (!(SPAccess.CanCalculateStorage(web.Site)))
            {
                DataTable dtWebSize = new DataTable();
                Guid curId;
                //Init webdata manager
                WebDataManager dbman = new WebDataManager();

                dtWebSize = SPAccess.GetSizeInfoFromDb(web, dbman, ReportsCommon.GetFileByVersion("SQL_Reports", false), "GET_WEBS_SIZES");

                foreach (DataRow row in dtWebSize.Rows)
                {
                    curId = (Guid)row["Id"];
                    if (curId.CompareTo(web.ID) == 0)
                    {
                        webSizeKB += (decimal)row["TotalSize"];
                    }
                }
            }
            else 
            {
                webSizeKB = (decimal)Math.Round(
                    (SiteStorageDTLOperation.GetWebSizeInfo(web) / (1024.00d)), 2);
            }

            return webSizeKB;
        }

        /// <summary>
        /// Converts the site's storage usage from bytes to megabytes with two decimals, e.g.
        /// 5,767,168 bytes gives 5.50; a null site gives 0.
        /// </summary>
        private static decimal GetSiteCollSizeMB(SPSite siteColl)
        {
            decimal sizeMB = 0;
            if (siteColl != null)
            {
                sizeMB = Math.Round((siteColl.Usage.Storage / (1024.00M * 1024.00M)), 2);
            }

            return sizeMB;
        }
        #endregion
    }
}
