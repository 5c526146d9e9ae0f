/*
 * Turns SharePoint data into report rows and report SQL. GetFilesOperation runs in a fixed order:
 * ProcessAuxilliary stores the file limit and security level, ProcessSiteCollectionReport decides
 * per site collection whether item content may be shown, and ProcessWebReports then calls
 * AddFiles4Site. AddFiles4Site writes one item row per file returned by a database size query.
 * GetTopSitesOperation builds its SQL by replacing placeholders with values read from trv.lstAux.
 * UserName is a plain holder with a name, a display name and a group flag.
 */
namespace Belvovan.Core.Logic.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using Belvovan.CommonCore;
    using Belvovan.Core.Logic;
    using Belvovan.CPCommon;
    using Belvovan.Datalayer;
    using Belvovan.SPAccessCore;
    using Belvovan.SPObjects;

    using Microsoft.SharePoint;

    using galsaRio.Logic;
    using galsaRio.Reports;

    public class GetFilesOperation : OperationBase
    {
        /// <summary>
        /// flag to determine if admins should be allowed to view the content of the item or not
        /// </summary>
        private string ItemSecurityLevel;
        /// <summary>
        /// flag to determine if admins are currently allowed to view content item
        /// </summary>
        private bool ViewItemsAllowed;
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // The second auxiliary value becomes the file limit passed to the GETFILES query, so
            // the array needs at least two elements. MaxFiles is static, so every instance shares
            // the last value set.
            MaxFiles = sAuxilliary[1];
            // The SITE app setting is upper-cased before it reaches AllowUserToViewItems;
            // returning null supplies no auxiliary list.
            ItemSecurityLevel = CoreCommon.getAppSettings("SITE").ToUpper();
            return null;
        }



        #region Overrides of Operation


        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // Recomputed for each site collection from the stored security level and whether the
            // traversing user is a site collection admin. AddFiles4Site reads this value, and it
            // stays false until this method runs.
            ViewItemsAllowed = AllowUserToViewItems(ItemSecurityLevel, trv.isUserSCAdmin);
            return false;
        }

        #endregion

        internal override bool isRowValuable(DataRow workRow)
        {
            // Title is filled with the file's LeafName in AddFiles4Site, so rows without a file
            // name are not counted as valuable.
            return Common.xc2string(workRow["Title"]) != "";
        }

        /// <param name="workRow">Copy of incoming row</param>
        /// <param name="include">flag, if we need to provide to output (false, for example if this site is out of scope, and contains in this report only for carry out security) </param>
        /// <param name="blnContinue">flag, if we need to traverse some more (spweb.close etc)</param>
        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // The include and blnContinue flags are not used here; every web is handed to
            // AddFiles4Site.
            AddFiles4Site(spweb, ref workRow);
        }



        #region Report API

        public void AddFiles4Site(Microsoft.SharePoint.SPWeb spweb, ref DataRow workRow)
        {
            // Both checks run before any database work, so a restricted or disallowed site
            // produces no file rows at all.
            if (SNames.IsThisSetting("RestrictContent", "true") || !this.ViewItemsAllowed)
            {
                return;
            }
            // Runs the GETFILES query from the SQL_Reports file for this web, limited by MaxFiles;
            // a null or empty result ends the method.
            DataTable dtSizeInfo
                = SPAccess.GetSizeInfoFromDb(
                    spweb,
                    trv.DBManager,
                    ReportsCommon.GetFileByVersion(
                        "SQL_Reports",
                        false),
                    "GETFILES",
                    trv.blnRunFromWebService,
                    MaxFiles);

            if (dtSizeInfo == null || dtSizeInfo.Rows.Count == 0)
                return;
            int i = 0;
            int Versions = 0;
            int docsCount = 0;
            foreach (DataRow dr in dtSizeInfo.Rows)
            {
                try
                {
                    string LeafName = (string)dr["LeafName"];
                    // Each file gets a freshly renewed ITEM-level row; because workRow is passed
                    // by ref, the caller ends up holding the last renewed row.
                    workRow = trv.RenewRow(workRow, SPLevel.ITEM);
                    workRow["Title"] = LeafName;
                    workRow["Folder"] = (string)dr["DirName"];
                    // A DirName that is empty or whitespace is shown as "@" instead of a blank
                    // folder.
                    if (string.IsNullOrEmpty(dr["DirName"].ToString().Trim()))
                        workRow["Folder"] = "@";
                    // TimeLastModified is converted to local time and stored in the Created
                    // column.
                    workRow["Created"] = ((DateTime)dr["TimeLastModified"]).ToLocalTime();
                    workRow["Size"] = (decimal)dr["TotalSize"];
                    workRow["Versions"] = (decimal)dr["Versions"];
                    workRow["Version"] = (int)Common.xc2long(dr["Version"]);
                    workRow["WebParts"] = (decimal)dr["WebParts"];
                    string Type = "";
                    var sDir = SPAccessC.ConcatUrls((string)dr["DirName"], (string)dr["LeafName"]);
                    workRow["Name"] = SPAccessC.GetAlternateUrlForWorkingZone(spweb.Site.WebApplication, sDir);

                    // The extension is taken after the last dot, for example "report.v2.docx"
                    // gives index 9 and Type "docx"; a name with no dot gives an empty Type.
                    int index = LeafName.LastIndexOf(".");
                    int iCount = (int)Common.xc2long(dr["docsCount"]);

                    Versions = (int)Common.xc2long(dr["VersionCount"]);
                    docsCount = iCount + Versions;
                    // With VersionCount 0 this is 0; otherwise it is docsCount plus VersionCount
                    // minus one, for example docsCount 1 and VersionCount 3 give 3.
                    workRow["OLDVERSIONS"] = Versions == 0 ? 0 : docsCount - 1;
                    workRow["UIVersion"] = dr["UIVersionString"].ToString();

                    if (index >= 0)
                    {
                        Type = LeafName.Substring(index + 1);
                    }
                    workRow["Type"] = Type;
                    bool versioning = false;
                    // The web's lists are scanned one by one and their IDs compared as strings; if
                    // nothing matches, versioning stays false and the row shows "no".
                    if (dr["ListID"].ToString() != "00000000-0000-0000-0000-000000000000")
                    {
                        SPList spList = null;
                        foreach (SPList list in spweb.Lists)
                        {
                            System.Guid g = list.ID;
                            if (g.ToString() == dr["ListID"].ToString())
                            {
                                spList = list;
                                versioning = spList.EnableVersioning;
                                break;
                            }
                        }
                    }
                    workRow["VERSIONING"] = (versioning ? xcAdminResources.yes : xcAdminResources.no);
                    i++;
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged at Info level and the loop moves on to the
                    // next file; a row that was already renewed may be left partly filled.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetFilesOperation: AddFiles4Sites exception " + ex.ToString(), Traverse.TraverseTimingSwitch);
                }
            }
        }
        #endregion

        private static string MaxFiles = "";
    }

    public class GetTopSitesOperation : OperationBase
    {
        /// <summary>
        /// Turns on date parameter and date range handling for this report and turns off forced
        /// live site collection processing.
        /// </summary>
        public GetTopSitesOperation()
        {
            AlwaysProcessSiteCollectionLive = false;
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
        }
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // The auxiliary values are returned unchanged as a list; GetSQL4Cached later reads
            // indices 1 to 6 from trv.lstAux.
            return new List<string>(sAuxilliary);
        }

        #region Overrides of Operation

        /// <summary>
        /// Work off a sql_report
        /// </summary>
        /// <param name="sb">text of sql_report</param>
        /// <param name="guid">not used because SQL is used</param>
        /// <param name="type">one of the Brabefen.SecurityReports.Logic.Item.Types</param>
        /// <param name="hshParm">add parms to overwrite %parm% settings</param>
        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            // Index 5 is the start date and index 6 the end date. DateTime.Parse throws on text it
            // cannot read, and both dates are shifted by OffsetByDiscovery through the underscore
            // fields before being copied back.
            string asOfDate = trv.lstAux[5];
            string asOfDateEnd = trv.lstAux[6];
            trv.asOfDate = DateTime.Parse(asOfDate);
            trv.asOfDateEnd = DateTime.Parse(asOfDateEnd);
            ReportsCommon.OffsetByDiscovery(ref trv._asOfDate, ref trv._asOfDateEnd, true);
            trv.asOfDate = trv._asOfDate;
            trv.asOfDateEnd = trv._asOfDateEnd;
            sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_TOP_SITES", null));
            hshParm.Add("@STARTDATE", trv.asOfDate);
            hshParm.Add("@ENDDATE", trv.asOfDateEnd);
            StringBuilder strCriteria = new StringBuilder();
            decimal dThreshold = 0.1M;
            // If parsing fails, TryParse sets dThreshold to 0, so the 0.1 initial value is
            // replaced and a filter at 0 still applies.
            decimal.TryParse(trv.lstAux[2], out dThreshold);
            string metric = trv.lstAux[3];
            string urlPattern = trv.lstAux[4];
            // The pattern is trimmed and lower-cased, and single quotes are doubled so it fits
            // inside the SQL string literal.
            urlPattern = string.IsNullOrEmpty(urlPattern) ? string.Empty : urlPattern.Trim().ToLower();
            urlPattern = urlPattern.Replace("'", "''");
            bool blnEscape = false;
            // A literal % is escaped with '!', so "50%" becomes like '%50!%%' ESCAPE '!'.
            if (urlPattern.IndexOf("%") >= 0)
            {
                urlPattern = urlPattern.Replace("%", "!%");
                blnEscape = true;
            }
            string metricCriteria = urlPattern == string.Empty ? "(1 = 1)" : "(LOWER(SITEURL) like '%" + urlPattern + "%'" + (blnEscape ? " ESCAPE '!' " : "") + ")";

            StringBuilder strOrderBy = new StringBuilder(20);
            // A metric starting with "A" filters and sorts by Hits, anything else by Size; ending
            // with "D" gives >= and Desc, otherwise <= and Asc. For example, "AD" with threshold 5
            // gives " where Hits >= 5" and " Hits Desc".
            if (metric.StartsWith("A"))
            {
                if (dThreshold >= 0)
                {
                    strCriteria.Append(" where Hits ");
                }
                strOrderBy.Append(" Hits");
            }
            else // size
            {
                if (dThreshold >= 0)
                {
                    strCriteria.Append(" where Size ");
                }
                strOrderBy.Append(" Size");
            }
            // desc or asc
            if (metric.EndsWith("D"))
            {
                if (dThreshold >= 0)
                {
                    strCriteria.Append(">= ");
                }
                strOrderBy.Append(" Desc");
            }
            else
            {
                if (dThreshold >= 0)
                {
                    strCriteria.Append("<= ");
                }
                strOrderBy.Append(" Asc");
            }

            // now ok for threshold and metric
            if (dThreshold >= 0)
            {
                strCriteria.Append(dThreshold.ToString(CultureInfo.InvariantCulture));
                metricCriteria = " AND " + metricCriteria + " "; 
            }
            else
            {
                strCriteria = new StringBuilder();
                metricCriteria = " WHERE " + metricCriteria + " ";
            }
            int iTop;
            // If parsing fails, iTop becomes 0.
            int.TryParse(trv.lstAux[1], out iTop);
            // Each placeholder is replaced everywhere it appears in the SQL text fetched above.
            sb.Replace("@THRESHOLD", strCriteria.ToString());
            sb.Replace("@URLPATTERN", metricCriteria);
            sb.Replace("@ORDERBY", strOrderBy.ToString());
            sb.Replace("@TOP", iTop.ToString(CultureInfo.InvariantCulture));
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            // Only the Owner column's login names are cleaned after the data is loaded.
            UserNameCleaner.CleanLoginNames(ref dt, new List<string>() { "Owner" }, false);
        }

        #endregion
    }

    /// <summary>
    /// abstracts the adman and system users into a common interface
    /// </summary>
    public class UserName
    {
        public string Name
        {
            get; set;
        }
        public string DisplayName
        {
            get; set;
        }
        public bool bGroup
        {
            get; set;
        }

        /// <summary>
        /// The default constructor sets empty strings rather than null and marks the entry as not a
        /// group.
        /// </summary>
        public UserName()
        {
            Name = "";
            DisplayName = "";
            bGroup = false;
        }

        public UserName(string name, string displayname, bool bGroup)
        {
            Name = name;
            DisplayName = displayname;
            this.bGroup = bGroup;
        }
    }
}
