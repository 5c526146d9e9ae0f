/*
 * Builds report rows that count document hits per user or per document for one site collection,
 * read from usage or logging databases. ProcessAuxilliary first turns the auxiliary input array
 * into filter state: users, file extensions, excluded file names and a file-name pattern.
 * PopulateActivityData then splits the traversal selection into web nodes and list nodes and calls
 * GetActivityByUserDoc, which fills SQL parameter dictionaries, splices the filter fragments into
 * query text and returns one merged DataTable. Merge5Columns then copies each fetched row into the
 * traversal work row, resolving web guids, document names and display names. The user
 * dictionaries, the accessible-web lists and WildCardCharactersInUse are instance state shared
 * across these calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;
using System.Linq;
using quaveRex.Logic;
using Belvovan.Lib;
using Belvovan.Datalayer;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;
using galsaRio.Reports;
namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Operation that produces activity rows at site-collection level. Its state is filled in
    /// stages: constructor and InitProps, then ProcessAuxilliary or ClearUserDict, then
    /// ProcessSiteCollectionReport, then PopulateActivityData for each site collection.
    /// </summary>
    public class ActivityByUserOperation : OperationBase
    {
        /// <summary>
        /// Raw comma-separated exclude value from auxiliary slot 6; "none" and "all" are keywords,
        /// anything else is a list of names.
        /// </summary>
        private string excludeFiles = string.Empty;
        /// <summary>
        /// Raw comma-separated extension list from auxiliary slot 5. ProcessInputFileExtensions
        /// rewrites it in place when it strips characters.
        /// </summary>
        private string FileExtensions = string.Empty;
        /// <summary>
        /// Substring that document paths must contain, from auxiliary slot 7; it is lower-cased
        /// when the SQL fragment is built.
        /// </summary>
        private string fileNamePattern = string.Empty;

        /// <summary>
        /// Exclusion patterns; a "*" in a pattern becomes "%" in the NOT LIKE clauses built by
        /// GetExclusionSQLParameterString.
        /// </summary>
        private List<string> lstExcludeFiles = new List<string>();
        /// <summary>
        /// Extensions, each starting with ".", used for LIKE inclusion. When it is empty, no
        /// extension inclusion clause is produced.
        /// </summary>
        private List<string> lstFileExtensions = new List<string>();
        /// <summary>
        /// Patterns that seed lstExcludeFiles, but only when the running version is SPV12.
        /// </summary>
        protected List<string> defaultLstExcludeFiles = new List<string>();
        /// <summary>
        /// When IsMostLeastUsageOperation is set, a non-empty value becomes an extra LIKE filter on
        /// the full document URL (see MostLeastUsageParam).
        /// </summary>
        public string DocUrlPattern = string.Empty;

        /// <summary>
        /// Guid strings of the webs the current user can reach in the site collection. Row guids
        /// are lower-cased before they are looked up here, and each entry must parse as a Guid
        /// because the analytics branches build PTTreeNodes from it.
        /// </summary>
        List<string> AccessibleWebs;
        /// <summary>
        /// Web URL keyed by web guid string; used to cut the web prefix off document names on the
        /// analytics path.
        /// </summary>
        Dictionary<string, string> AccessibleWebUrls;

        /// <summary>
        /// Cache of lower-cased user names to display names, filled from query results and from
        /// principal lookups during the merge.
        /// </summary>
        Dictionary<string, string> dictUsers = new Dictionary<string, string>();
        /// <summary>
        /// Lower-cased NAME to USERNAME for every active user in the farm, reloaded whenever the
        /// user state is reset.
        /// </summary>
        Dictionary<string, string> dictAllUsers = new Dictionary<string, string>();
        /// <summary>
        /// Upper-cased "SITE" app setting, passed to AllowUserToViewItems together with whether the
        /// user is a site-collection admin.
        /// </summary>
        string ItemSecurityLevel;
        /// <summary>
        /// Set by ProcessSiteCollectionReport. When a web or list selection exists and this is
        /// false, no query runs and the result table stays empty.
        /// </summary>
        bool ViewItemsAllowed;
        /// <summary>
        /// True when the auxiliary user list contains "*". It turns off the display-name insertion
        /// into the user IN clause and switches display-name lookup to the dictUsers cache.
        /// </summary>
        bool WildCardCharactersInUse = false;
        /// <summary>
        /// Switches the query into an aggregate form, one row per user, and stops LISTNAME and
        /// LastAccessed from being copied per row.
        /// </summary>
        public bool IsMostLeastUsageOperation;

        /// <summary>
        /// Tells the base to process activity at site-collection level with a start/end date range.
        /// The security level is read once here.
        /// </summary>
        public ActivityByUserOperation()
            : base()
        {
            base.ProcessActivity = true;
            base.SCLevelReport = true;
            base.ProcessDatesParm = true;
            base.ProcessDatesParmRange = true;
            ItemSecurityLevel = galsaRio.Logic.CoreCommon.getAppSettings("SITE").ToUpper();
        }

        protected override void InitProps()
        {
            // Candidate column names for user values in result rows, registered with the base
            // list.
            UserColumNames.Add("UserName");
            UserColumNames.Add("Author");
            UserColumNames.Add("Owner");
            UserColumNames.Add("DisplayName");
            // Default exclusion that only takes effect under SPV12 (see ProcessInputExcludeFiles).
            defaultLstExcludeFiles.Add("*.asmx");

        }

        /// <summary>
        /// Resets the per-run user state the same way ProcessAuxilliary does, without parsing new
        /// input. The farm-wide user map is queried again on every call.
        /// </summary>
        public void ClearUserDict()
        {
            dictUsers.Clear();
            dictAllUsers = GetAllActiveUsersForFarm(trv.FarmId.ToString(), trv.DBManager);
            WildCardCharactersInUse = false;
        }

        /// <summary>
        /// Decides whether a logging database is used. SPV12 or an empty connection string means
        /// no. SPV15 and later mean yes without checking the connection. For other versions the
        /// answer comes from CommonC.CheckForLogging for the start date.
        /// </summary>
        public override bool CheckForLogging(string sLoggingConnString)
        {
            if ((SPVersion.Version == SPVersion.SPV12) || string.IsNullOrEmpty(sLoggingConnString))
            {
                return false;
            }else if (SPVersion.Version >= SPVersion.SPV15)
            {
                return true;
            }

            return CommonC.CheckForLogging(sLoggingConnString, trv.asOfDate);
        }

        /// <summary>
        /// Delegates to the shared profile-property filter with this operation's name, property
        /// name and value.
        /// </summary>
        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return galsaRio.Logic.PermissionsCommon.ApplyProfilePropertiesFilter(wap, OpName, userProfilePropertyName, userProfilePropertyValue, trv, InitUsersGroups);
        }

        

        /// <summary>
        /// Parses the auxiliary array: slots 0 and 1 are overwritten with the traversal start and
        /// end dates, slot 2 is the user list, and slots 3 to 7 are optional filters read only when
        /// the array is long enough. At least three elements are needed, because slot 2 is read
        /// without a length check. Returns the lower-cased users split on ";" (for example
        /// "Dom\Ann;dom\b*" gives "dom\ann" and "dom\b*" with the wildcard flag set), or null when
        /// slot 2 is empty.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            dictUsers.Clear();
            dictAllUsers = GetAllActiveUsersForFarm(trv.FarmId.ToString(), trv.DBManager);
            WildCardCharactersInUse = false;
            // The dates are written back into the caller's array, so the caller sees the traversal
            // range and not whatever it passed in.
            sAuxilliary[0] = trv.asOfDate.ToString();
            sAuxilliary[1] = trv.asOfDateEnd.ToString();
            if (sAuxilliary.Length > 3) userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[3]);
            if (sAuxilliary.Length > 4) userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[4]);

            if (sAuxilliary.Length > 5) FileExtensions = CoreCommon.xc2string(sAuxilliary[5]);
            if (sAuxilliary.Length > 6) excludeFiles = CoreCommon.xc2string(sAuxilliary[6]);

            if (sAuxilliary.Length > 7) fileNamePattern = CoreCommon.xc2string(sAuxilliary[7]);

            // An empty exclude value still splits into one empty entry. That entry is not "none",
            // so it is processed and yields an empty list, except for the SPV12 defaults.
            string[] sValues = excludeFiles.Split(',');

            // "none" skips exclusion handling entirely and leaves lstExcludeFiles as it is.
            if ((sValues.Count() > 0) && (sValues[0].ToLower() != "none"))
            {
                List<string> excludeFileList = new List<string>();
                try
                {
                    // "all" loads the names from an XML list, and the file chosen depends on
                    // whether the version is above SPV12.
                    if (sValues[0].ToLower() == "all") //read from XML file;
                    {
                        if (CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV12)
                        {
                            DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2010.xml", false, ref excludeFileList);
                        }
                        else
                        {
                            DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2007.xml", false, ref excludeFileList);
                        }
                        // Entries loaded from XML go through the same character stripping as typed
                        // entries.
                        lstExcludeFiles = ProcessInputExcludeFiles(excludeFileList);
                    }
                    else
                    {
                        // Example: "*.tmp, ~$*" yields the patterns "*.tmp" and "~$*".
                        lstExcludeFiles = ProcessInputExcludeFiles(sValues.ToList());
                    }
                }
                catch { }

            }

            // Extensions are parsed on every call, including when the exclude value was "none".
            this.lstFileExtensions = ProcessInputFileExtensions();

            List<string> userList = new List<string>();
            if (sAuxilliary[2] != null && sAuxilliary[2] != "")
            {
                // A "*" anywhere in the raw value marks the whole list as wildcard, which changes
                // how names are resolved later.
                WildCardCharactersInUse = sAuxilliary[2].Contains("*");
                userList = new List<string>();
                userList.AddRange(sAuxilliary[2].ToLower().Split(';'));
                return userList;
            }
            else
                return null;
        }

        /// <summary>
        /// Normalises exclusion entries by removing ";", "'" and "%" and trimming, so every value
        /// can later be pasted between quotes in SQL text. Under SPV12 the result starts with a
        /// copy of the defaults, for example "*.asmx" followed by the user's entries. An empty
        /// input list returns just that seed.
        /// </summary>
        private List<string> ProcessInputExcludeFiles(List<string> list)
        {
            List<string> lstExcludedFiles = new List<string>();

            if ((SPVersion.Version == SPVersion.SPV12) && (defaultLstExcludeFiles != null) && (defaultLstExcludeFiles.Count > 0))
            {
                lstExcludedFiles = defaultLstExcludeFiles.ToList();
            }

            if (list.Count > 0)
            {
                foreach (string file in list)
                {
                    // Example: " 'report;.pdf' " becomes "report.pdf".
                    string trimmedFile = file.Replace(";", "").Replace("'", "").Replace("%", "").Trim();
                    if (!string.IsNullOrEmpty(file))
                    {
                        lstExcludedFiles.Add(trimmedFile);
                    }
                }

            }

            return lstExcludedFiles;

        }

        /// <summary>
        /// Turns the raw extension text into dotted entries. An empty value or "all" returns the
        /// current list unchanged. Otherwise ";", "'" and "%" are removed, the text is split on
        /// commas, each entry is trimmed and a dot is added where missing, so "docx, .pdf,,xls"
        /// gives ".docx", ".pdf" and ".xls", and empty entries are dropped.
        /// </summary>
        private List<string> ProcessInputFileExtensions()
        {
            List<string> lstFilteredList = new List<string>();

            if (string.IsNullOrEmpty(FileExtensions) || FileExtensions.ToLower() == "all")
            {
                return this.lstFileExtensions;
            }

            // Stripping quotes and percent signs keeps each value usable inside the quoted LIKE
            // literals built by GetInclusionSQLParameterString.
            FileExtensions = FileExtensions.Replace(";", "");
            FileExtensions = FileExtensions.Replace("'", "");
            FileExtensions = FileExtensions.Replace("%", "");
            foreach (string extension in FileExtensions.Split(','))
            {
                string trimmedExtn = extension.Trim();
                if (!string.IsNullOrEmpty(trimmedExtn))
                {
                    if (!trimmedExtn.StartsWith("."))
                    {
                        lstFilteredList.Add("." + trimmedExtn);
                    }
                    else
                    {
                        lstFilteredList.Add(trimmedExtn);
                    }
                }
            }
            return lstFilteredList;
        }

        /// <summary>
        /// Does not add a row; returning false leaves row production to PopulateActivityData. It
        /// only records whether the current user may see item-level data, which
        /// GetActivityByUserDoc checks before running selection-based queries.
        /// </summary>
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            ViewItemsAllowed = AllowUserToViewItems(ItemSecurityLevel, trv.isUserSCAdmin);
            return false;
        }

        /// <summary>
        /// Keeps a row only when it has a user name and either a DOCNAME or, for the WEBPARTSUSED
        /// operation, a Page of "NONE". A user on the activity exclusion list is then dropped
        /// unless that user was named explicitly in trv.lstAux.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            if ((CoreCommon.xc2string(workRow["Username"]) != ""))
            {
                if (!(workRow["DOCNAME"] is DBNull) || (trv.sGOperationCode == "WEBPARTSUSED" && workRow["Page"].ToString() == "NONE"))
                {



                    List<string> lstExludedUsers = galsaRio.Logic.Common.GetExcludedUsers(UsersToExclude.Activity);
                    string username = CoreCommon.xc2string(workRow["Username"]);
                    // Exclusion matching uses the de-claimed, lower-cased, trimmed name.
                    string usernameToFilter = CoreSPCompatible.DeClaimName(username).ToLower().Trim();


                    if (lstExludedUsers.Contains(usernameToFilter))
                    {
                        // The explicit-request check compares the raw username, not the de-claimed
                        // one, so the form in trv.lstAux must match the stored value.
                        if (trv.lstAux == null || !trv.lstAux.Contains(username)) return false;
                    }

                    return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Fills dt with activity rows for one site collection. It builds two parameter
        /// dictionaries: webParams for site-level and web-level queries, and listParams for list
        /// queries on the analytics path. It picks the query by activity type and data source, then
        /// runs one site-wide query when nothing is selected, or one query per selected web or
        /// list. Afterwards every user name is recorded in dictUsers and, for analytics,
        /// aggregation ids in WEBGUID are turned into web guids. Any failure is logged and
        /// rethrown.
        /// </summary>
        public void GetActivityByUserDoc(ref DataTable dt, string sActivityBy, SPSite site, ref DataRow workRow, bool isLoggingConnection, List<galsaRio.Logic.PTTreeNode> webSelectionList, List<galsaRio.Logic.PTTreeNode> listSelectionList, string user)
        {

            try
            {
                // The web-analytics source is used only on SPV14 when no logging connection
                // exists. Every other combination reads the logging or SPV12 analysis tables.
                bool isWebAnalytics = ((SPVersion.Version == SPVersion.SPV14) && (!isLoggingConnection));

                // Keys prefixed with "@@" or "@@@" receive SQL fragments, not plain values, so
                // their text is built in this class.
                Dictionary<string, object> webParams = new Dictionary<string, object>();
                Dictionary<string, object> listParams = new Dictionary<string, object>();

                string sMostLeastActive_Param1 = string.Empty;
                string sMostLeastActive_Param2 = string.Empty;
                string sMostLeastActive_DocUrlPattern1 = string.Empty;
                string sMostLeastActive_DocUrlPattern2 = string.Empty;

                //FOR MOST & LEAST USED FILE EXTENSIONS AND DOC URL PATTERN
                MostLeastUsageParam(ref sMostLeastActive_Param1, ref sMostLeastActive_Param2, ref sMostLeastActive_DocUrlPattern1, ref sMostLeastActive_DocUrlPattern2, webParams);

                // The ref strings already hold the values from the first call, so the second call
                // writes the same most/least fragments into listParams.
                if (isWebAnalytics && listSelectionList.Count() > 0)
                {
                    MostLeastUsageParam(ref sMostLeastActive_Param1, ref sMostLeastActive_Param2, ref sMostLeastActive_DocUrlPattern1, ref sMostLeastActive_DocUrlPattern2, listParams);
                }

                // asOfdate required to pull all HITS from all Logging DBs
                string sStartDate = trv.asOfDate.ToString();
                // Dates are passed as strings and parsed again with DateTime.Parse for the
                // partition list, so they must round-trip through the current culture.
                string sEndDate = trv.asOfDateEnd.ToString();
                string sSiteGuid = site.ID.ToString();
                // Alternate-access URLs are needed only from SPV14 onward, where they replace
                // @@AAMLIST@@ in the query text.
                string sCommaSeparatedAAM = (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14) ? GetCommaSeparatedAAM(site.WebApplication) : string.Empty;
                WebDataManager dbman = trv.DBManager;

                // Query name inside the SQL file; the analytics branch adds "_WA", and
                // sNameForGetDataTable follows that change so list queries use the same name.
                string file = (sActivityBy == "USER") ? "GET_ACTIVITYBYUSER" : "GET_ACTIVITYBYDOC";
                string sNameForGetDataTable = file;


                string sUsersList = string.Empty;
                string sUsersListWA = string.Empty;

                // First user clause uses the real connection type to choose the column. For
                // example, ["dom\ann","dom\bob"] on SPV14 without logging gives " and (UserId in
                // ('dom\ann','dom\bob'))".
                GetUserList(trv.selection, trv.lstAux, ref sUsersList, isLoggingConnection);

                // Adding display names needs an exact-only IN clause ending in "))", which is why
                // wildcard lists are excluded here.
                if (isWebAnalytics && !string.IsNullOrEmpty(sUsersList) && !WildCardCharactersInUse)
                {
                    sUsersList = InsertUserDisplayNames(sUsersList, trv.lstAux);
                }
                // Second clause is always built as if a logging connection existed, so list
                // queries on the analytics path filter on UserLogin.
                GetUserList(trv.selection, trv.lstAux, ref sUsersListWA, true);


                webParams.Add("@PEOPLELIST", sUsersList);
                listParams.Add("@PEOPLELIST", sUsersListWA);



                // True when at least one web or list node is selected, which routes to the
                // per-node queries below; false means one query for the whole site collection.
                bool bHasNoLibsNoFeaturesDefined = false;
                if ((webSelectionList.Count != 0) || (listSelectionList.Count() != 0))
                {
                    bHasNoLibsNoFeaturesDefined = true;
                }

                // SPV12 and logging connections take adjusted date bounds. From SPV14 they also
                // take the partition ids covering the range and the farm id.
                if (CommonProcessing.VersionCompatible.VersionNumber == SPVersion.SPV12 | isLoggingConnection)
                {
                    webParams.Add("@STARTDATE", galsaRio.Reports.ReportsCommon.GetAdjustedStartDate(sStartDate));
                    webParams.Add("@ENDDATE", galsaRio.Reports.ReportsCommon.GetAdjustedEndDate(sEndDate, CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14));
                    if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        webParams.Add("@PartitionIds", galsaRio.Reports.ReportsCommon.getPartionsList(DateTime.Parse(sStartDate), DateTime.Parse(sEndDate), dbman));
                        webParams.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId());
                    }
                }
                else if (isWebAnalytics)
                {
                    // Analytics queries use the "_WA" variant with hit parameters from the
                    // traversal dates.
                    file += "_WA";
                    sNameForGetDataTable = file;

                    Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(webParams, trv.asOfDate, trv.asOfDateEnd);


                    // List parameters carry dates, partitions from "LOGDB" and hit parameters only
                    // when lists are selected, because only then are they used.
                    if (listSelectionList.Count() > 0)
                    {

                        listParams.Add("@STARTDATE", galsaRio.Reports.ReportsCommon.GetAdjustedStartDate(sStartDate));
                        listParams.Add("@ENDDATE", galsaRio.Reports.ReportsCommon.GetAdjustedEndDate(sEndDate, CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14));
                        listParams.Add("@PartitionIds", galsaRio.Reports.ReportsCommon.getPartionsList(DateTime.Parse(sStartDate), DateTime.Parse(sEndDate), dbman, "LOGDB"));
                        listParams.Add("@FARMGUID", Belvovan.SPAccessCore.SPAccessC.GetFarmId());
                        CommonProcessing.VersionCompatible.AddSQLHitParameters(listParams, trv.asOfDate, trv.asOfDateEnd);
                    }
                }

                // Each helper returns an empty string when its input list or pattern is empty, so
                // each placeholder then drops out of the query.
                string sInclusionSQLParameterString = GetInclusionSQLParameterString(isWebAnalytics);
                string sExclusionSQLParameterString = GetExclusionSQLParameterString(true, isWebAnalytics);
                string sFileNamePatternInclusionParameterString = GetFileNamePatternInclusionSQLParameterString(isWebAnalytics);

                // For analytics by-user reports, no file filters are applied at web level.
                // Otherwise @@EXCLUDEFILEEXTENSIONS takes the extension inclusion clause when
                // extensions exist, and the file-name exclusion clause when they do not.
                if (!(isWebAnalytics && sActivityBy == "USER"))
                {
                    webParams.Add("@@EXCLUDEFILEEXTENSIONS", lstFileExtensions.Count > 0 ? "" + (string.IsNullOrEmpty(sInclusionSQLParameterString) ? "" : sInclusionSQLParameterString) : "" + (string.IsNullOrEmpty(sExclusionSQLParameterString) ? "" : sExclusionSQLParameterString) );
                    webParams.Add("@@EXCLUDEFILES", lstExcludeFiles.Count > 0 ? "" + sExclusionSQLParameterString : "");
                    webParams.Add("@@INCLUDEFILENAMEPATTERN", !string.IsNullOrEmpty(sFileNamePatternInclusionParameterString) ? "" + sFileNamePatternInclusionParameterString : string.Empty);
                }
                else
                {
                    webParams.Add("@@EXCLUDEFILES", "");
                    webParams.Add("@@EXCLUDEFILEEXTENSIONS", "");
                    webParams.Add("@@INCLUDEFILENAMEPATTERN", string.Empty);  
                }

                // On the analytics path the list parameters always carry both clauses, built for
                // the analytics column A.AssetId.
                if (isWebAnalytics)
                {
                    sInclusionSQLParameterString = GetInclusionSQLParameterString(true);
                    sExclusionSQLParameterString = GetExclusionSQLParameterString(true, true);
                    listParams.Add("@@EXCLUDEFILEEXTENSIONS", string.IsNullOrEmpty(sInclusionSQLParameterString) ? "" : sInclusionSQLParameterString);
                    listParams.Add("@@EXCLUDEFILES", string.IsNullOrEmpty(sExclusionSQLParameterString) ? "" : sExclusionSQLParameterString);
                    listParams.Add("@@INCLUDEFILENAMEPATTERN", string.IsNullOrEmpty(sFileNamePatternInclusionParameterString) ? "" : sFileNamePatternInclusionParameterString);
                }

                // No selection: a single query covers the site collection, with the list
                // placeholder emptied.
                if (!bHasNoLibsNoFeaturesDefined)
                {
                    webParams.Add("@@@ListParam", "");

                    string sCommandText = "";
                    if (isWebAnalytics)
                    {
                        // Analytics rows are keyed by aggregation ids, so every accessible web
                        // becomes a tree node tagged with this site's guid, to feed the temporary
                        // guid table.
                        List<PTTreeNode> webSet = new List<PTTreeNode>();
                        foreach (string s in AccessibleWebs)
                        {
                            PTTreeNode ptTemp = new PTTreeNode(-1, new Guid(s), "WEB", "whocares", "nobody", -1);
                            ptTemp.setGuid("SITEGUID", new Guid(sSiteGuid));
                            webSet.Add(ptTemp);
                        }

                        //create temp table to hold aggregationids
                        string tempAggTable = "#tempAggTable";
                        // The temp table must exist before the query text is produced, because the
                        // query reads #tempAggTable through the added parameter.
                        ExtremeReportsOperation.CreateTempGuidTable(Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(webParams, webSet), dbman, "MAIN", tempAggTable);

                        //append to parameters
                        webParams.Add("@tempAggTable", tempAggTable);

                        Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(webParams, webSet);
                        // The second argument to GetFileByVersion is false on this path, so the
                        // analytics query file is chosen.
                        sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion("SQL", !isWebAnalytics), file, webParams);
                    }
                    else
                    {
                        // The site URL always ends in "/" and is lower-cased, so "/sites/My Team"
                        // becomes "/sites/my team/".
                        string sURL = site.ServerRelativeUrl.EndsWith("/") ? site.ServerRelativeUrl.ToLower() : site.ServerRelativeUrl.ToLower() + "/";
                        webParams.Add("@SITEURL", sURL);
                        // "%" is wrapped as "[%]" so encoded characters match literally in LIKE.
                        // Continuing the example, the value becomes "/sites/my[%]20team/".
                        webParams.Add("@ENCODEDURL", HttpUtility.UrlPathEncode(sURL).Replace("%", "[%]"));
                        
                        // The site column is SiteId from SPV14 onward and SiteGuid before that;
                        // the guid is spliced in as a quoted literal.
                        string webOrSiteColumnName = CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 ? "SiteId" : "SiteGuid";

                        sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion(), file, webParams);
                        sCommandText = sCommandText.Replace("@@WebOrSiteParam@@", webOrSiteColumnName + "='" + sSiteGuid + "'");
                        if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                        {
                            // Managed-path exclusions apply only when the site URL is "/"; the
                            // placeholder is cleared otherwise.
                            sCommandText = SetExcludeManagedPath(site, sURL, sCommandText);
                            sCommandText = sCommandText.Replace("@@AAMLIST@@", sCommaSeparatedAAM);
                        }

                    }

                    dt = dbman.GetDataTable("ActivityBy", "MAIN", sCommandText, null);
                }
                else if (ViewItemsAllowed)
                {
                    // Selected webs and lists both append to the same dt through DataTable.Merge.
                    if (webSelectionList.Count > 0)
                        ProcessWebLevel(site, ref dt, webSelectionList, webParams, dbman, file, user, isLoggingConnection, sCommaSeparatedAAM);
                    // Analytics list queries need listParams for their UserLogin clause and LOGDB
                    // partitions; the other paths reuse webParams.
                    if (listSelectionList.Count > 0)
                    {
                        if (isWebAnalytics)
                            ProcessListLevel(site, ref dt, listSelectionList, listParams, dbman, sNameForGetDataTable, isLoggingConnection, sCommaSeparatedAAM);
                        else
                            ProcessListLevel(site, ref dt, listSelectionList, webParams, dbman, sNameForGetDataTable, isLoggingConnection, sCommaSeparatedAAM);
                    }
                }

                // Collects distinct user names, lower-cased with quotes doubled, into dictUsers
                // with an empty display name so later lookups can fill them.
                DataRow[] dr = dt.Select("", "");
                string userName = "";
                for (int ii = 0; ii < dr.Count(); ii++)
                {
                    userName = CoreCommon.xc2string(dt.Rows[ii]["USERNAME"]);
                    if (!string.IsNullOrEmpty(userName))
                    {
                        userName = userName.ToLower().Replace("'", "''");
                        if (!dictUsers.ContainsKey(userName))
                            dictUsers.Add(userName, "");
                    }
                    if (isWebAnalytics)
                    {
                        // Analytics rows carry an aggregation id in WEBGUID, which is replaced
                        // here by the web guid it maps to; each value must parse as a Guid.
                        string webGuid = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetWebGuidForAggregateId(new Guid(dt.Rows[ii]["WEBGUID"].ToString())).ToString();
                        dt.Rows[ii]["WEBGUID"] = webGuid;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged before being rethrown, so callers still see the failure.
                galsaRio.Logic.Traverse.LogException(ex, "Error setting input parameters in Activity report");
                throw ex;
            }
        }
        /// <summary>
        /// Builds " AND (LOWER(col) LIKE '%.ext' OR ...)" from lstFileExtensions. The column is
        /// A.AssetId on analytics above SPV12, DocumentPath on other paths above SPV12, and
        /// ANLResource.FULLURL on SPV12. For example, ".docx" and ".pdf" on DocumentPath give " AND
        /// (LOWER(DocumentPath) LIKE '%.docx' OR LOWER(DocumentPath) LIKE '%.pdf')". An empty list
        /// gives "".
        /// </summary>
        private string GetInclusionSQLParameterString(bool isWebAnalytics)
        {
            string DOCPATH = CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV12 ? isWebAnalytics ? "A.AssetId" : "DocumentPath" : "ANLResource.FULLURL";

            List<string> lFileExtension = this.lstFileExtensions;
            string sTemp = string.Empty;

            if (lFileExtension != null && lFileExtension.Count > 0)
            {
                // The first clause opens the group with " AND (" and each later one joins with "
                // OR ".
                string space = " AND (";

                string sFileName = "LOWER(" + DOCPATH + ") LIKE '%";
                foreach (string fileExtension in lFileExtension)
                {
                    if (!string.IsNullOrEmpty(fileExtension))
                    {
                        sTemp = sTemp + space + sFileName + fileExtension.ToLower() + "'";
                        space = " OR ";
                    }
                }
                sTemp += ")";
            }

            return sTemp;
        }


        /// <summary>
        /// Builds one NOT LIKE clause per entry, with "*" turned into "%". File entries get "/"
        /// before them so they match only the last path segment. For example, "*.asmx" on
        /// DocumentPath gives " and LOWER(DocumentPath ) not like ('%/%.asmx') ". Values are pasted
        /// without escaping, so they rely on the apostrophe stripping done when the lists were
        /// built.
        /// </summary>
        private string GetExclusionSQLParameterString(bool isFiles, bool isWebAnalytics)
        {
            string SQLString = string.Empty;
            string sDOCPATH = CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV12 ? isWebAnalytics ? "A.AssetId" : "DocumentPath" : "ANLResource.FULLURL";

            string sNotLikePrefix = isFiles ? " and LOWER(" + sDOCPATH + " ) not like ('%/" : " and LOWER(" + sDOCPATH + ") not like ('%";
            // isFiles chooses between the excluded-name list and the extension list.
            List<string> InputList = isFiles ? this.lstExcludeFiles : this.lstFileExtensions;
            string sExcludeString = string.Empty;

            if (InputList != null && InputList.Count > 0)
            {
                foreach (string sExcludeItem in InputList)
                {
                    sExcludeString = sExcludeItem.ToLower();

                    if (sExcludeItem.Contains("*"))
                    {
                        sExcludeString = sExcludeString.Replace('*', '%');

                    }
                    string sExcludeClause = sNotLikePrefix + sExcludeString + "') ";
                    SQLString = SQLString + sExcludeClause;
                }
            }

            return SQLString;
        }

        /// <summary>
        /// Returns " AND LOWER(col) LIKE '%pattern%'" for the lower-cased fileNamePattern, with
        /// quotes doubled, or "" when no pattern was given. For example, "Budget" on DocumentPath
        /// gives " AND LOWER(DocumentPath) LIKE '%budget%'". "%" and "_" in the pattern still act
        /// as LIKE wildcards.
        /// </summary>
        private string GetFileNamePatternInclusionSQLParameterString(bool isWebAnalytics)
        {
            string FILENAMEPATTERN_INCLUSION_PARMSTRING = string.Empty;

            string DOCPATH = CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV12 ? isWebAnalytics ? "A.AssetId" : "DocumentPath" : "ANLResource.FULLURL";

            if(string.IsNullOrEmpty(this.fileNamePattern))
            {
                return string.Empty;
            }

            FILENAMEPATTERN_INCLUSION_PARMSTRING = " AND LOWER(" + DOCPATH  + ") LIKE '%" + this.fileNamePattern.ToLower().Replace("'", "''") + "%'";


            return FILENAMEPATTERN_INCLUSION_PARMSTRING;
        }

        /// <summary>
        /// Runs one query per selected list or library and merges the rows into dt with a LISTNAME
        /// column. Each node gets its own copy of the parameters, so per-list keys never reach the
        /// shared dictionary. The list's URL prefix, from its default view URL, is matched in both
        /// decoded and encoded form.
        /// </summary>
        private void ProcessListLevel(SPSite site, ref DataTable dt, List<galsaRio.Logic.PTTreeNode> listSelectionList, Dictionary<string, object> parameters, WebDataManager dbman, string sName, bool isLoggingConnection, string sAAM)
        {
            // isWA tests SPVersion.Version, while the web-analytics flag below also requires no
            // logging connection.
            bool isWA = SPVersion.Version >= SPVersion.SPV14;
            bool isWebAnalyticsProcessingForLibs = !isLoggingConnection && SPVersion.Version == SPVersion.SPV14;
            string webTableGuidColumn = isWA ? "WebId" : "Webguid";
            foreach (PTTreeNode listTreeNode in listSelectionList)
            {
                Dictionary<string, object> modifableParams = new Dictionary<string, object>(parameters);
                // The web is restricted by a quoted guid literal on WebId (SPV14 and later) or
                // Webguid.
                string webGuidInSQL = webTableGuidColumn + "='" + listTreeNode.WEBGUID + "'";
                // Display label without any trailing "(...)" token or "***" (see GetListName).
                string listName = GetListName(listTreeNode.name);

                string sFormattedPattern = string.Empty;

                string sURLWithDomain = string.Empty;
                string sURLWithoutDomain = string.Empty;
                string sEncodedPattern = string.Empty;

                using (SPWeb webInCollection = site.OpenWeb(listTreeNode.WEBGUID))
                {
                    // GetListFromUrl resolves the list from the node's URL within the web opened
                    // by guid; the web is disposed when the using block ends.
                    SPList list = webInCollection.GetListFromUrl(listTreeNode.url);

                    if (listTreeNode.type.Equals("LIB"))
                    {
                        sFormattedPattern = GetListOrDocLibPattern(list);
                    }
                    else
                    {
                        sFormattedPattern = GetListOrDocLibPattern(list);
                    }
                }

                // Decoded and encoded forms of the same prefix are both matched. For example,
                // "/sites/hr/Shared%20Documents/" becomes "/sites/hr/shared documents/" and
                // "/sites/hr/shared[%]20documents/".
                sURLWithDomain = HttpUtility.UrlDecode(sFormattedPattern.Trim()).ToLower();
                sURLWithoutDomain = HttpUtility.UrlPathEncode(sFormattedPattern.Trim()).Replace("%", "[%]").ToLower();

                // Before SPV14 the prefix is matched anywhere in ANLResource.FullUrl, so a leading
                // "%" is added. From SPV14 the full path is rebuilt from SiteUrl, WebUrl and
                // DocumentPath, without a doubled "/" for a root site.
                if (!isWA)
                {
                    sURLWithDomain = "%" + sURLWithDomain;
                    sURLWithoutDomain = "%" + sURLWithoutDomain;
                    modifableParams.Add("@@@ListParam", "and LOWER(ANLResource.FullUrl) like @replaceWithParameter");
                }
                else
                {
                    modifableParams.Add("@SITEURL", sURLWithDomain);
                    modifableParams.Add("@ENCODEDURL", sURLWithoutDomain);
                    modifableParams.Add("@@@ListParam", "and (LOWER((CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE WHEN webUrl <> '' and WebUrl not like '/%' THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath) like @replaceWithParameter OR LOWER((CASE WHEN SiteUrl ='/' THEN '' ELSE SiteUrl END) + (CASE WHEN webUrl <> '' and WebUrl not like '/%' THEN '/' + WebUrl ELSE WebUrl END) + DocumentPath) like @EncodedParam )");

                }

                string sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion(), sName, modifableParams);
                // The placeholders are replaced in the text after getSQL, as quoted literals with
                // quotes doubled and a trailing "%" for prefix matching.
                sCommandText = sCommandText.Replace("@replaceWithParameter", "'" + sURLWithDomain.Replace("'", "''") + "%'");
                sCommandText = sCommandText.Replace("@EncodedParam", "'" + sURLWithoutDomain.Replace("'", "''") + "%'");
                sCommandText = sCommandText.Replace("@@WebOrSiteParam@@", webGuidInSQL);
                // List queries never exclude managed paths, so this placeholder is blanked.
                sCommandText = sCommandText.Replace("@@MANAGEDPATHNOTLIKE@@", "");
                sCommandText = sCommandText.Replace("@@AAMLIST@@", sAAM);




                DataTable dtByList = new DataTable();


                // For web-analytics libraries the temp aggregation table is built from all
                // accessible webs. The command text is then fetched again from the analytics query
                // file and replaces the text built above.
                if (isWebAnalyticsProcessingForLibs)
                {
                    //create temp table to hold aggregationids

                    string siteGuid = site.ID.ToString();

                    List<PTTreeNode> webSet = new List<PTTreeNode>();
                    foreach (string s in AccessibleWebs)
                    {
                        PTTreeNode ptTemp = new PTTreeNode(-1, new Guid(s), "WEB", "whocares", "nobody", -1);
                        ptTemp.setGuid("SITEGUID", new Guid(siteGuid));
                        webSet.Add(ptTemp);
                    }
                    string tempAggTable = "#tempAggTable";
                    ExtremeReportsOperation.CreateTempGuidTable(Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(modifableParams, webSet), dbman, "MAIN", tempAggTable);

                    //append to parameters
                    modifableParams.Add("@tempAggTable", tempAggTable);

                    Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(modifableParams, webSet);
                    sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion("SQL", !isWebAnalyticsProcessingForLibs), sName, modifableParams);
                }

                dtByList = dbman.GetDataTable("ActivityBy", "MAIN", sCommandText, null);
                // Every row from this list is tagged with the cleaned list name; Merge5Columns
                // later sets LISTSCOPE from it.
                dtByList.Columns.Add("LISTNAME", typeof(string));

                foreach (DataRow row in dtByList.Rows)
                {
                    row["LISTNAME"] = listName;
                }

                // Merge adds these rows to the shared result table.
                dt.Merge(dtByList);

                modifableParams.Clear();
            }
        }


        /// <summary>
        /// Derives a list's URL prefix from its default view URL by dropping the view page, plus
        /// one more segment for document libraries. For example,
        /// "/sites/hr/Lists/Tasks/AllItems.aspx" gives "/sites/hr/Lists/Tasks/" and
        /// "/sites/hr/Docs/Forms/AllItems.aspx" gives "/sites/hr/Docs/". A null list gives "".
        /// </summary>
        private string GetListOrDocLibPattern(SPList list)
        {

            string sListOrDocLibPattern = string.Empty;
            if (list == null)
                return sListOrDocLibPattern;

            // The leading "/" is trimmed so the first segment is not empty; empty inner segments
            // are skipped below.
            string[] listUrl = list.DefaultViewUrl.TrimStart('/').Split('/');
            int iStringLength = listUrl.Length;

            if(list is SPDocumentLibrary)
            {
                iStringLength = iStringLength - 2;
            }
            else
            {
                iStringLength = iStringLength - 1;
            }

            sListOrDocLibPattern += "/";

            for (int j = 0; j < iStringLength; j++)
            {
                string portion = listUrl[j];

                if (!string.IsNullOrEmpty(portion))
                    sListOrDocLibPattern = sListOrDocLibPattern + portion + "/";
            }


            return sListOrDocLibPattern;
        }

        /// <summary>
        /// Runs one query per selected web, restricted to the web guids that
        /// FileTypeStorageOperation.AddWebGuidsSecurityTrimmed collects for the user, and merges
        /// the rows into dt with an empty LISTNAME. hshParms is the caller's dictionary, not a
        /// copy. Keys added for one iteration are removed after its query, so the next iteration's
        /// Add does not hit a duplicate key.
        /// </summary>
        private void ProcessWebLevel(SPSite site, ref DataTable dt, List<galsaRio.Logic.PTTreeNode> webSelectionList, Dictionary<string, object> hshParms, WebDataManager dbman, string sName, string user, bool isLoggingConnection, string sAAM)
        {

            bool isWA = (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14) && !isLoggingConnection;
            foreach (PTTreeNode webNode in webSelectionList)
            {
                List<string> webGuidList = new List<string>();
                string sUrl = "";

                // Each node opens its own SPSite by the node's site guid. The web opened from it
                // is disposed explicitly before the site closes.
                using (SPSite nextSite = new SPSite(webNode.SITEGUID))
                {
                    var web = nextSite.OpenWeb(webNode.WEBGUID);
                    FileTypeStorageOperation.AddWebGuidsSecurityTrimmed(ref webGuidList, web, user);
                    
                    // The web URL is lower-cased and given a trailing "/" for prefix matching.
                    sUrl = GetWebUrlForFiltering(web).ToLower();



                    if (web != null)
                        web.Dispose();
                }


                var sCommandText = "";

                // On the analytics path the guid list fills the temp aggregation table, and its
                // parameter is added only once because it persists in hshParms across iterations.
                if (isWA)
                {
                    string tempAggTable = "#tempAggTable";
                    ExtremeReportsOperation.CreateTempGuidTable(Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AddSQLHitParameters(hshParms, webNode.SITEGUID, webGuidList), dbman, "MAIN", tempAggTable);

                    //append to parameters
                    if(!hshParms.ContainsKey("@tempAggTable"))
                        hshParms.Add("@tempAggTable", tempAggTable);

                    sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion(), sName, hshParms);
                }
                else
                {
                    string webTableGuidColumn = CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 ? "WebId" : "Webguid";

                    // Other paths list the guids directly, as in "WebId IN (...)", using WebId
                    // from SPV14 and Webguid before that.
                    string webGuidListString = webTableGuidColumn + " IN (" + FileTypeStorageOperation.GetCommaSeperatedString(webGuidList) + ")";


                    hshParms.Add("@@@ListParam", "");
                    if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        hshParms.Add("@SITEURL", HttpUtility.UrlDecode(sUrl));
                        hshParms.Add("@ENCODEDURL", HttpUtility.UrlPathEncode(sUrl).Replace("%", "[%]"));
                    }
                    sCommandText = dbman.getSQL(galsaRio.Reports.ReportsCommon.GetFileByVersion(), sName, hshParms);
                    sCommandText = sCommandText.Replace("@@WebOrSiteParam@@", webGuidListString);

                    if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        sCommandText = SetExcludeManagedPath(site, sUrl, sCommandText);
                        sCommandText = sCommandText.Replace("@@AAMLIST@@", sAAM);
                    }
                }

                DataTable dtByWeb = new DataTable();
                dtByWeb = dbman.GetDataTable("ActivityBy", "MAIN", sCommandText, null);

                // The per-web keys are removed so the next node can add fresh values.
                if (!isWA)
                {
                    hshParms.Remove("@@@ListParam");
                    if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        hshParms.Remove("@SITEURL");
                        hshParms.Remove("@ENCODEDURL");
                    }
                }

                // Web rows get an empty LISTNAME so they share a schema with list rows and get
                // LISTSCOPE 0 later.
                DataColumn listNameCol = new DataColumn("LISTNAME");
                listNameCol.DataType = typeof(string);
                dtByWeb.Columns.Add(listNameCol);
                foreach (DataRow row in dtByWeb.Rows)
                    row["LISTNAME"] = "";


                dt.Merge(dtByWeb);
            }
        }

        private string SetExcludeManagedPath(SPSite site, string url, string sql)
        {
            if (url == "/")
            {
                List<string> lstManagedPaths = GetAllManagedPaths(site.WebApplication, "/");
                string sFormattedManagedPaths = GetFormattedManagedPaths(lstManagedPaths);
                sql = sql.Replace("@@MANAGEDPATHNOTLIKE@@", sFormattedManagedPaths);
            }
            else
            {
                sql = sql.Replace("@@MANAGEDPATHNOTLIKE@@", "");
            }

            return sql;
        }

        /// <summary>
        /// Returns the server-relative URL with exactly one trailing "/". "/sites/hr" gives
        /// "/sites/hr/", the root "/" stays "/", and a null web gives "".
        /// </summary>
        private static string GetWebUrlForFiltering(SPWeb web)
        {
            string currentSiteUrl = string.Empty;
            if (web == null)
                return currentSiteUrl;


            currentSiteUrl = web.ServerRelativeUrl.TrimEnd('/') + "/";

            return currentSiteUrl;
        }

        /// <summary>
        /// Rebuilds a list label from its space-separated words, drops the last word when it
        /// contains "(", and removes every "***". For example, "Shared Documents (12)" gives
        /// "Shared Documents".
        /// </summary>
        private string GetListName(string listName)
        {
            string[] parts = listName.Split(' ');
            string tempListName = "";

            int partsLength = parts.Count();

            // Any "(" in the last word counts, so a one-word name such as "(x)" ends up empty.
            if (parts[parts.Count() - 1].Contains("("))
                partsLength--;

            for (int j = 0; j < partsLength; j++)
            {


                if (j != 0)
                {
                    tempListName = tempListName + " " + parts[j];
                }
                else
                    tempListName += parts[j];
            }
            tempListName = tempListName.Replace("***", "");

            return tempListName;
        }

        /// <summary>
        /// Builds the user filter clause: exact names go into an IN list, and names with "*" become
        /// LIKE tests with "%", with all parts joined by OR inside " and (...)". The column is
        /// UserLogin (SPV14 or later with logging), UserId (SPV14 or later without logging) or
        /// AnlUser.Username before SPV14. When lstUsers is null, sUsersList is left unchanged.
        /// Example: ["dom\b*"] on SPV14 without logging gives " and (  UserId LIKE 'dom\b%')".
        /// </summary>
        private static void GetUserList(List<galsaRio.Logic.PTTreeNode> selection, List<string> lstUsers, ref string sUsersList, bool isLoggingConnection)
        {
            string sUserInConditionPartOne = string.Empty;
            string userInSql = CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 ? isLoggingConnection ? " and (UserLogin in (" : " and (UserId in (" : " and (AnlUser.Username in (";
            string userLikeSql = CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 ? isLoggingConnection ? "  UserLogin LIKE '" : "  UserId LIKE '" : "  AnlUser.Username LIKE '";
            string innerUserList = string.Empty;
            string sJoin = string.Empty;
            if (lstUsers != null)
            {
                // The list is passed to GetClaimsAwareUserList before the loop reads it.
                Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetClaimsAwareUserList(selection, lstUsers);

                foreach (string sUser in lstUsers)
                {
                    if (sUser.IndexOf('*') < 0)
                    {
                        // Quotes are doubled because each name is spliced into the SQL as a
                        // literal.
                        sUserInConditionPartOne += "'" + sUser.Replace("'", "''") + "',";
                    }
                    else
                    {
                        string userWithPercentage = sUser.Replace("'", "''");
                        innerUserList += sJoin + userLikeSql + userWithPercentage.Replace('*', '%') + "'";
                    }
                    sJoin = " or ";
                }

                if (!string.IsNullOrEmpty(sUserInConditionPartOne))
                {
                    // The trailing comma is dropped and the IN list closed. The outer group's ")"
                    // is added at the end.
                    sUserInConditionPartOne = userInSql + sUserInConditionPartOne.Substring(0, sUserInConditionPartOne.Length - 1) + ")";
                    sUsersList = sUserInConditionPartOne;
                }
                // When there are no exact names, the LIKE tests open the group themselves.
                // Otherwise they are joined to the IN list with " or ".
                if (!string.IsNullOrEmpty(innerUserList))
                    if (string.IsNullOrEmpty(sUserInConditionPartOne))
                        sUsersList = " and (" + innerUserList;
                    else
                        sUsersList += " or " + innerUserList;

                sUsersList += ")";
            }
        }
        /// <summary>
        /// Looks up active user names for the given users, filtered by Webguid when sType is "WAP"
        /// and by SiteGuid otherwise, through the admin connection. Entries that already exist in
        /// dictUsers get USERNAME as their value; NAME is lower-cased to match. Returns the last
        /// non-empty USERNAME read, or the sUsername argument when lstAllUsers is empty.
        /// </summary>
        private string FindUniqueActiveUsers(string sType, string sGuid, WebDataManager dbman, List<string> lstAllUsers, string sUsername)
        {
            if (lstAllUsers.Count > 0)
            {
                string sList = "";
                string sQuery = "";
                // The IN clause replaces @USERLIST in the text, while @GUID and @COL are passed as
                // parameters.
                sList = xcDataManager.CreateInClause(lstAllUsers, "and [USER] in (");
                sQuery = dbman.getSQL("SQL_Reports", "GET_ACTIVE_USERNAMES");
                sQuery = sQuery.Replace("@USERLIST", sList);
                Dictionary<string, object> hshTemp = new Dictionary<string, object>();

                hshTemp.Add("@GUID", sGuid);
                if (sType == "WAP")
                    hshTemp.Add("@COL", "Webguid");
                else
                    hshTemp.Add("@COL", "SiteGuid");

                string sDBName = "xcAdmin";

                CommonC.OpenAdminConnection(sDBName, dbman);

                DataTable dt = new DataTable("ActiveUserNames");

                dt = dbman.GetDataTable("ActiveUserNames", sDBName, sQuery, hshTemp);
                DataRow[] dr;
                dr = dt.Select("", "");
                sUsername = "";
                string sName = "";
                for (int ii = 0; ii < dr.Count(); ii++)
                {
                    if (!string.IsNullOrEmpty(dt.Rows[ii]["USERNAME"].ToString()))
                    {
                        sName = dt.Rows[ii]["NAME"].ToString().ToLower();
                        sUsername = dt.Rows[ii]["USERNAME"].ToString();
                        if (dictUsers.ContainsKey(sName))
                            dictUsers[sName] = sUsername;
                    }
                }
            }
            return sUsername;
        }

        /// <summary>
        /// Runs the same active-user query for the whole farm, with no user filter, and maps
        /// lower-cased NAME to USERNAME. Rows with an empty USERNAME are skipped. When a name
        /// repeats, the last row wins.
        /// </summary>
        private static Dictionary<string,string> GetAllActiveUsersForFarm(string sGuid, WebDataManager dbman)
        {
                Dictionary<string, string> dictUsersWithID = new Dictionary<string, string>();
                string sQuery = "";
                sQuery = dbman.getSQL("SQL_Reports", "GET_ACTIVE_USERNAMES");
                // Removing @USERLIST entirely turns off the per-user restriction.
                sQuery = sQuery.Replace("@USERLIST", "");
                Dictionary<string, object> hshTemp = new Dictionary<string, object>();

                hshTemp.Add("@GUID", sGuid);
                hshTemp.Add("@COL", "FarmGuid");

                string sDBName = "xcAdmin";

                // The admin connection is opened before the query on the same manager.
                CommonC.OpenAdminConnection(sDBName, dbman);

                DataTable dt = new DataTable("ActiveUserNames");

                dt = dbman.GetDataTable("ActiveUserNames", sDBName, sQuery, hshTemp);
                DataRow[] dr;
                dr = dt.Select("", "");
             
                for (int ii = 0; ii < dr.Count(); ii++)
                {
                    DataRow row = dt.Rows[ii];
                    string userName = CoreCommon.xc2string(row["USERNAME"]);
                    if (!string.IsNullOrEmpty(userName))
                    {
                        string name = CoreCommon.xc2string(row["NAME"]).ToLower();
                        if (dictUsersWithID.ContainsKey(name))
                            dictUsersWithID[name] = userName;
                        else
                            dictUsersWithID.Add(name, userName);
                    }
                }

            return dictUsersWithID;
        }

        /// <summary>
        /// Adds each requested user's farm USERNAME as another quoted value in the exact IN list by
        /// inserting before the final "))". For example, " and (UserId in ('dom\ann'))" with the
        /// map entry "dom\ann" to "Ann Lee" becomes " and (UserId in ('dom\ann','Ann Lee'))". The
        /// input must end with "))", which is true only for exact-name lists.
        /// </summary>
        private string InsertUserDisplayNames(string sUsersList, List<string> lstUsers)
        {
            string sNewList = sUsersList;
            // An empty user list returns the clause unchanged.
            if (lstUsers.Count == 0) return sNewList;
            string sDisplayNames = "";
            string sUser = "";
            foreach (string name in lstUsers)
            {
                if (dictAllUsers.ContainsKey(name))
                {
                    sUser = dictAllUsers[name].ToString();
                    if (!string.IsNullOrEmpty(sUser))
                    {
                        sDisplayNames = sDisplayNames + ",'" + sUser.Replace("'", "''") + "'";

                    }
                }
            }
            if (sDisplayNames.Length > 0)
                sNewList = sNewList.Insert(sNewList.Length - 2, sDisplayNames);

            return sNewList;

        }

        /// <summary>
        /// Resolves a login to its display name through the web application of the web with the
        /// given guid. Returns "" when the guid is empty, the principal is not found or anything
        /// throws; a thrown error is logged but not rethrown.
        /// </summary>
        public static string GetDisplayName(SPSite site, string webguid, string username)
        {
            string DisplayName = string.Empty;
            if (!string.IsNullOrEmpty(webguid))
            {
                try
                {
                    using (SPWeb web = site.OpenWeb(new Guid(webguid)))
                    {
                        SPPrincipalInfo tempSPPrincipal = SPAccessC.ResolvePrincipal(web.Site.WebApplication, username.ToLower(), false);
                        if (tempSPPrincipal != null)
                        {
                            DisplayName = tempSPPrincipal.DisplayName;

                        }
                    }
                }
                catch (Exception ex)
                {
                    galsaRio.Logic.Traverse.LogException(ex, "Error getting display name from SPsite");
                }
            }
            return DisplayName;
        }

        /// <summary>
        /// Writes the most/least-usage wrappers into hshParms. When IsMostLeastUsageOperation is
        /// set, PARAM1 and PARAM2 wrap the query as a subselect grouped by USERNAME, summing hits
        /// and taking the maximum of the other columns, and DocUrlPattern becomes a LIKE filter
        /// with quotes doubled. Otherwise every key gets "", so its placeholder disappears. SPV12
        /// uses one URL-pattern key and later versions use two.
        /// </summary>
        private void MostLeastUsageParam(ref string sMostLeastActive_Param1, ref string sMostLeastActive_Param2, ref string sMostLeastActive_DocUrlPattern1, ref string sMostLeastActive_DocUrlPattern2, Dictionary<string, object> hshParms)
        {
            //FOR MOST & LEAST USED FILE EXTENSIONS AND DOC URL PATTERN
            if (IsMostLeastUsageOperation)
            {
                sMostLeastActive_Param1 = "select ds.USERNAME, MAX(ds.fullurl) as FULLURL, '' as DOCNAME, SUM(ds.hits) as hits, MAX(ds.WEBGUID) as WEBGUID, MAX(ds.LastAccessed) as LastAccessed, Max(ds.AggregationId) as AggregationId from ( ";
                sMostLeastActive_Param2 = " ) ds group by ds.USERNAME ";

                if (!string.IsNullOrEmpty(DocUrlPattern))
                {
                    string sEscapedDocUrlPattern = DocUrlPattern.Replace("'", "''");
                    // SPV12 matches ANLResource.FULLURL. Later versions match both the rebuilt
                    // server, site, web and document path and the server plus document path.
                    if (CommonProcessing.VersionCompatible.VersionNumber == SPVersion.SPV12)
                    {
                        sMostLeastActive_DocUrlPattern1 = " AND (ANLResource.FULLURL like '%" + sEscapedDocUrlPattern + "%') ";

                    }
                    else
                    {
                        sMostLeastActive_DocUrlPattern1 = " AND (ServerUrl+(CASE WHEN SiteUrl='/' THEN '' ELSE SiteUrl END)+WebUrl+DocumentPath like '%" + sEscapedDocUrlPattern + "%') ";
                        sMostLeastActive_DocUrlPattern2 = " AND (ServerUrl+DocumentPath like '%" + sEscapedDocUrlPattern + "%') ";
                    }
                }
            }
            hshParms.Add("@MOSTLEASTACTIVE_PARAM1", sMostLeastActive_Param1);
            hshParms.Add("@MOSTLEASTACTIVE_PARAM2", sMostLeastActive_Param2);
            if (CommonProcessing.VersionCompatible.VersionNumber == SPVersion.SPV12)
            {
                hshParms.Add("@@MOSTLEASTACTIVE_DOCURLPATTERN", sMostLeastActive_DocUrlPattern1);
            }
            else
            {
                hshParms.Add("@@MOSTLEASTACTIVE_DOCURLPATTERN1", sMostLeastActive_DocUrlPattern1);
                hshParms.Add("@@MOSTLEASTACTIVE_DOCURLPATTERN2", sMostLeastActive_DocUrlPattern2);
            }

        }
        /// <summary>
        /// Copies each fetched row into the traversal work row. Rows without a user name, SPV15
        /// rows whose user name parses as a Guid, and rows whose web is not accessible are skipped.
        /// For the rest it resolves the web guid, display name, decoded URL and document name, sets
        /// the source and scope flags, and looks up the web display name through the sites cache.
        /// The first kept row fills the incoming workRow, and each later one first calls
        /// RenewRowSimple.
        /// </summary>
        private void Merge5Columns(DataTable dt, ref DataRow workRow, ref bool renewRow, Dictionary<string, string> sites, SPSite site, galsaRio.Logic.Traverse trv, bool isLoggingConnection)
        {
            Boolean bIsWebAnalytics;
            // bIsWebAnalytics is true on any version above SPV12 without a logging connection, and
            // isWA requires SPV14 or later; only the first selects the accessibility branch below.
            if ((CommonProcessing.VersionCompatible.VersionNumber == SPVersion.SPV12) | isLoggingConnection)
                bIsWebAnalytics = false;
            else
                bIsWebAnalytics = true;
            bool isWA = (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14) && !isLoggingConnection;
            // Accessible webs are checked only outside analytics. On the analytics path the list
            // is null and never read.
            var accessibleWebs = bIsWebAnalytics ? null : AccessibleWebs;

            // Per-call caches: web guid by URL prefix, list guid (used by FindWebByURL) and
            // trimmed document name by full URL.
            Dictionary<string, string> listGuidCache = new Dictionary<string, string>();
            Dictionary<string, string> webCache = new Dictionary<string, string>();
            Dictionary<string, string> docCache = new Dictionary<string, string>();
            foreach (DataRow row in dt.Rows)
            {
                string aggId = row["AGGREGATIONID"].ToString();
                string webGuid = row["WEBGUID"].ToString();
                string OrigDocName = row["DOCNAME"].ToString();
                string docName = OrigDocName;
                string OrigUser = row["USERNAME"].ToString();
                string username = OrigUser;
                if (!string.IsNullOrEmpty(username))
                {
                    if (SPVersion.Version == SPVersion.SPV15)
                    {
                        Guid userGuid = Guid.Empty;
                        if (Guid.TryParse(username, out userGuid))
                        {
                            continue;
                        }
                    }

                    if (webGuid != null)
                    {
                        // Rows for inaccessible webs are skipped, except rows with the empty guid,
                        // whose web is worked out from the URL below.
                        if (!bIsWebAnalytics && !accessibleWebs.Contains(webGuid.ToLower()))
                        {
                            if (!webGuid.Equals(Guid.Empty.ToString()))
                            {
                                continue;
                            }

                            string newUrl = row["FULLURL"].ToString();
                            //process url
                            string processUrl = newUrl;
                            // The URL is cut at "_layouts" to get the web prefix used as the cache
                            // key for webCache.
                            int indexOfLayouts = processUrl.IndexOf("_layouts");

                            if (indexOfLayouts > 0)
                            {
                                processUrl = processUrl.Remove(indexOfLayouts);
                            }

                            if (webCache.ContainsKey(processUrl))
                            {
                                webGuid = webCache[processUrl];
                                if (docCache.ContainsKey(newUrl))
                                {
                                    docName = docCache[newUrl];
                                }
                            }
                            else
                            {
                                string localWebUrl = "";

                                // FindWebByURL fills webGuid and the web's URL and records them in
                                // the caches. The document name then becomes the part after the
                                // web URL, decoded first above SPV12, and a failed Substring keeps
                                // the name as it was.
                                if (galsaRio.Logic.SPAccess.FindWebByURL(webCache, listGuidCache, ref webGuid, ref localWebUrl, newUrl))
                                {
                                    try
                                    {
                                        if (CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV12)
                                        {
                                            docName = HttpUtility.UrlDecode(docName);
                                        }
                                        docName = docName.Substring(localWebUrl.Length);
                                    }
                                    catch { }
                                    if (!docCache.ContainsKey(newUrl))
                                        docCache.Add(newUrl, docName);
                                }
                            }

                            // The resolved web must also be accessible, otherwise the row is
                            // dropped.
                            if (!accessibleWebs.Contains(webGuid.ToLower()))
                            {
                                continue;
                            }
                        }
                        else if (bIsWebAnalytics)
                        {
                            //update web guid from now improved web guid.
                            if (!aggId.Equals(Guid.Empty.ToString()))
                            {
                                // On analytics the aggregation id maps to a web guid when
                                // ExtremeReportsOperation.WebsByAggregation knows it; otherwise
                                // WEBGUID keeps the value set earlier.
                                Guid actualAggregationId = new Guid(aggId);
                                if (ExtremeReportsOperation.WebsByAggregation.ContainsKey(actualAggregationId))
                                {
                                    webGuid = ExtremeReportsOperation.WebsByAggregation[actualAggregationId].guidWeb.ToString();
                                }
                            }
                        }
                    }

                    // renewRow is false for the first kept row, so that row writes into the
                    // incoming workRow; after that each row first gets a fresh row from
                    // RenewRowSimple.
                    if (renewRow)
                    {
                        workRow = trv.RenewRowSimple(workRow, SPLevel.SPFile);
                    }
                    else
                    {
                        renewRow = true;
                    }

                    if (!string.IsNullOrEmpty(username))
                    {
                        string sDisplayName = "";

                        // Without wildcards the farm map is used, which may also swap a display
                        // name for its login. With wildcards only the dictUsers cache is
                        // consulted.
                        if(!WildCardCharactersInUse)
                        {
                            GetUserLoginAndDisplayName(ref username, ref sDisplayName);
                        }
                        else if (dictUsers.ContainsKey(username))
                        {

                            sDisplayName = dictUsers[username].ToString();
                        }

                        // As a last resort the principal is resolved through SharePoint, except
                        // for the "N/A-N/A" marker, and the result is cached in dictUsers.
                        if (string.IsNullOrEmpty(sDisplayName) && username != "N/A-N/A")
                        {
                            sDisplayName = GetDisplayName(site, webGuid, username);
                            if (!string.IsNullOrEmpty(sDisplayName))
                            {
                                if (dictUsers.ContainsKey(username))
                                    dictUsers[username] = sDisplayName;
                                else
                                    dictUsers.Add(username, sDisplayName);

                            }
                        }

                        workRow["DISPLAYNAME"] = sDisplayName;
                    }

                    //use profiles will have these in display name, claims will have these in username.
                    workRow["USERNAME"] = CoreSPCompatible.DeClaimName(username);
                    // URL and document name are written URL-decoded.
                    string url = row["FULLURL"].ToString();
                    url = HttpUtility.UrlDecode(url);
                    workRow["FULLURL"] = url;

                    docName = HttpUtility.UrlDecode(docName);

                    workRow["DOCNAME"] = docName;
                    workRow["HITS"] = row["HITS"];
                    // LISTNAME exists only when a web or list query added it; the site-wide query
                    // rows lack it.
                    bool isDataColHasListname = false;
                    foreach (DataColumn listCol in dt.Columns)
                    {
                        if (string.Equals("LISTNAME", listCol.ColumnName.ToString()))
                            isDataColHasListname = true;
                    }
                    if (!IsMostLeastUsageOperation && isDataColHasListname)
                        workRow["LISTNAME"] = row["LISTNAME"];
                    else
                        workRow["LISTNAME"] = "";

                    // "N/A-N/A" in DOCNAME or USERNAME marks a row as analytics-sourced (LoggingDB
                    // 0, AnalyticsDB 1); otherwise the row counts as a logging row (1 and 0).
                    workRow["LoggingDB"] = (row["DOCNAME"].ToString() == "N/A-N/A") ? 0 : (row["USERNAME"].ToString() == "N/A-N/A") ? 0 : 1;
                    workRow["AnalyticsDB"] = (row["DOCNAME"].ToString() == "N/A-N/A") ? 1 : (row["USERNAME"].ToString() == "N/A-N/A") ? 1 : 0;

                    // LISTSCOPE is 1 only for rows that came from a list query with a non-empty
                    // list name.
                    if (isDataColHasListname)
                        workRow["LISTSCOPE"] = (row["LISTNAME"].ToString() == "") ? 0 : 1;
                    else
                        workRow["LISTSCOPE"] = 0;

                    if (IsMostLeastUsageOperation)
                        workRow["LastAccessed"] = row["LastAccessed"];

                    workRow["WEBGUID"] = webGuid;

                    // On the analytics path the accessible web URL is removed from the document
                    // name so it reads relative to its web.
                    if (isWA && workRow["DOCNAME"].ToString() != "N/A-N/A")
                    {
                        string sAccessibleWebUrl = AccessibleWebUrls.ContainsKey(webGuid) ? AccessibleWebUrls[webGuid] : "";
                        if (sAccessibleWebUrl.Length > 0)
                        {

                            docName = docName.Replace(sAccessibleWebUrl.ToLower(), "");
                            workRow["DOCNAME"] = docName;
                        }
                    }

                    // Web display names are cached in sites by guid. The empty guid falls back to
                    // the root web's entry.
                    if (sites.ContainsKey(webGuid))
                    {
                        workRow["WEB"] = sites[webGuid];
                    }
                    else if (webGuid == Guid.Empty.ToString())
                    {
                        webGuid = site.RootWeb.ID.ToString();
                        if (sites.ContainsKey(webGuid))
                        {
                            workRow["WEB"] = sites[webGuid];
                        }
                        else
                        {

                            workRow["WEB"] = galsaRio.Logic.Common.GetDisplayName(site.RootWeb, false);
                            sites.Add(webGuid, workRow["WEB"].ToString());
                        }
                    }
                    else
                    {
                        // Opening an unknown or deleted web throws; the error is logged with the
                        // guid and site URL, and the row keeps its other values.
                        try
                        {
                            using (SPWeb web = site.OpenWeb(new Guid(webGuid)))
                            {
                                workRow["WEB"] = galsaRio.Logic.Common.GetDisplayName(web, false);
                                if (bIsWebAnalytics && workRow["DOCNAME"].ToString() == "N/A-N/A")
                                    workRow["FULLURL"] = workRow["DOCNAME"];
                                sites.Add(webGuid, workRow["WEB"].ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            galsaRio.Logic.Traverse.LogException(ex, "webguid: " + webGuid + ", site.Url: " + site.Url.ToString());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills DisplayName from the farm map when loginName is a key. Otherwise it searches the
        /// values case-insensitively, and when exactly one value matches, replaces loginName with
        /// that key. For example, "Ann Lee" with the entry "dom\ann" to "Ann Lee" becomes
        /// "dom\ann". With zero or several matches both arguments stay unchanged.
        /// </summary>
        public void GetUserLoginAndDisplayName(ref string loginName, ref string DisplayName)
        {
            string sName = loginName;

            if (dictAllUsers.ContainsKey(sName))
            {
                DisplayName = dictAllUsers[sName].ToString();
                return;
            }

            // The query is lazy and is evaluated again by each Count call and by the loop.
            var users = dictAllUsers.Where(element => element.Value.Equals(sName, StringComparison.OrdinalIgnoreCase)).Select(element => element.Key);

            if (users != null && users.Count() > 0 && users.Count() == 1)
            {
                foreach (string key in users)
                {
                    loginName = key.ToString();
                    DisplayName = dictAllUsers[loginName];
                }
            }
        }
        /// <summary>
        /// Entry point for one site collection: loads the webs and web URLs the current user can
        /// reach, keeps the selection nodes that belong to this site collection, fetches the
        /// activity table and merges it into work rows. The accessible-web fields must be set
        /// before GetActivityByUserDoc and Merge5Columns, which read them.
        /// </summary>
        public void PopulateActivityData(ref DataRow workRow, bool renewRow, SPSite spSiteColl, bool isLoggingConnection)
        {
            Dictionary<string, string> sites = new Dictionary<string, string>();

            DataTable dt = new DataTable("ActivityBy");
            // Only "ACTIVITYBYDOC" selects the document query; every other operation code is
            // treated as by-user.
            string sActivityBy = trv.sGOperationCode == "ACTIVITYBYDOC" ? "DOC" : "USER";

            AccessibleWebs = galsaRio.Reports.ReportsCommon.GetGUIDListOfAccessbleSites(spSiteColl, trv.sCurrentUser, HttpContext.Current, false);
            AccessibleWebUrls = galsaRio.Reports.ReportsCommon.GetUrlListOfAccessbleSitesByGuid(spSiteColl, trv.sCurrentUser, HttpContext.Current, false);
            List<PTTreeNode> webSelectionList = new List<PTTreeNode>();
            List<PTTreeNode> listSelectionList = new List<PTTreeNode>();

            foreach (PTTreeNode entry in trv.selection)
            {
                // Nodes from other site collections are ignored. "WEB" nodes go to the web list
                // and "LIST" or "LIB" nodes to the list list; other types are dropped.
                if (entry.SITEGUID == spSiteColl.ID)
                {
                    if (entry.type == "WEB")
                        webSelectionList.Add(entry);
                    if (entry.type == "LIST" || entry.type == "LIB")
                        listSelectionList.Add(entry);
                }

            }

            GetActivityByUserDoc(ref dt, sActivityBy, spSiteColl, ref workRow,
                isLoggingConnection, webSelectionList, listSelectionList,
                trv.sCurrentUser);
            // renewRow is a value parameter here, so the flag set inside Merge5Columns does not
            // reach the caller.
            Merge5Columns(dt, ref workRow, ref renewRow, sites, spSiteColl, trv, isLoggingConnection);

        }

        /// <summary>
        /// Returns the web application's alternate URLs, each as an absolute URI with the trailing
        /// "/" trimmed and wrapped in single quotes, joined by commas. No alternate URLs gives "".
        /// </summary>
        private string GetCommaSeparatedAAM(SPWebApplication wap)
        {
            var appBaseUrls = string.Empty;
            foreach (SPAlternateUrl alternateUrl in wap.AlternateUrls)
            {
                string url = alternateUrl.Uri.AbsoluteUri.TrimEnd('/');
                appBaseUrls = appBaseUrls + "'" + url + "',";
            }

            if (appBaseUrls.EndsWith(","))
            {
                appBaseUrls = appBaseUrls.TrimEnd(',');
            }
            return appBaseUrls;
        }

        /// <summary>
        /// Normalises each managed path prefix to "/name/" and skips the one equal to excludePath
        /// after trimming. For example, the prefix "sites" gives "/sites/", and the root prefix ""
        /// gives "/", which is skipped when excludePath is "/". A null web application gives an
        /// empty list.
        /// </summary>
        private List<string> GetAllManagedPaths(SPWebApplication wap, string excludePath)
        {
            List<string> lstManagedPaths = new List<string>();
            if (wap == null)
                return lstManagedPaths;

            foreach (SPPrefix prefix in wap.Prefixes)
            {

                var managedPath = "/" + prefix.Name.TrimEnd('/').TrimStart('/');
                if (managedPath == excludePath)
                {
                    continue;
                }

                managedPath = managedPath + "/";

                lstManagedPaths.Add(managedPath);
            }


            return lstManagedPaths;
        }

        /// <summary>
        /// Turns each path into "and DocumentPath not like '&lt;path&gt;%' ", concatenated in list
        /// order. A null or empty list gives "".
        /// </summary>
        private string GetFormattedManagedPaths(List<string> lstManagedPaths)
        {
            string sFormattedManagedPaths = string.Empty;

            if (lstManagedPaths == null)
                return sFormattedManagedPaths;

            foreach (string managedPath in lstManagedPaths)
            {
                sFormattedManagedPaths = sFormattedManagedPaths + "and DocumentPath not like '" + managedPath + "%' ";
            }

            return sFormattedManagedPaths;
        }
    }
}
