/*
 * Builds zero-activity usage reports for SharePoint content and filters cached report data.
 * GetAccessibleZeroActivitySites walks a selection of tree nodes (single web, site collection, web
 * application or whole farm) down to individual webs and passes each to ProcessZeroActivityWeb,
 * which adds rows to one shared table passed by reference. AddZeroActivitySiteCollDataForCached
 * gets zero-activity site collections, copies up to iTop of them with AddZeroActivityData, tops
 * them up with cached rows that IsSiteCollRecordPresent finds missing, then merges, re-sorts and
 * annotates the result. Two static filters strip zero-hit or duplicate site collection rows from
 * cached data sets. Smaller classes build the policy report query from auxiliary parameters and
 * decide which copy/move audit entries are written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belvovan.Datalayer;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Details;
using Belvovan.SPAccessCore;
using System.Linq;

namespace Belvovan.Core.Logic.Operations
{
    public partial class ExtremeReportsOperation : OperationBase
    {
        /// <summary>
        ///   Get Accessible ZeroActivity SiteCollection records.
        /// </summary>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="RequestedSiteDefinition"></param>
        /// <param name="UrlFilter"></param>
        /// <param name="selection"> Nodes coming from PT </param>
        /// <returns></returns>
        private static DataTable GetAccessibleZeroActivitySites(string StartDate, string EndDate, string RequestedSiteDefinition, string UrlFilter, List<galsaRio.Logic.PTTreeNode> selection, HttpContext context, Lib.WebDataManager dbMan, string currentRptUser)
        {
            // The single result table is created here and handed by ref to every
            // ProcessZeroActivityWeb call, so rows from all selected nodes collect in one table.
            DataTable LocalTable = CreateWebUsageTable();
            // Both dates default to the current time; ParseInputDates can overwrite them through
            // its ref parameters.
            DateTime StartDate_asDate = DateTime.Now;
            DateTime EndDate_asDate = DateTime.Now;
            string StartDate_asString = null;
            string EndDate_asString = null;
            //
            // Verify dates
            //
            ParseInputDates(StartDate, EndDate, ref StartDate_asDate, ref EndDate_asDate);
            //
            // Convert dates back to strings yyyy-mm-dd
            //
            StartDate_asString = galsaRio.Logic.Common.xcDate2String(StartDate_asDate);
            // The string forms are built once before the loop, so every processed web receives the
            // same date range.
            EndDate_asString = galsaRio.Logic.Common.xcDate2String(EndDate_asDate);
            //
            // Now process selection
            //
            bool accessChecked = false;
            // Each node is handled by its type; a node whose type is not WEB, SITE, WAP or FARM
            // adds no rows.
            foreach (var node in selection)
            {
                if (node.type == "WEB")
                {
                    // For a WEB node the containing site collection is opened from node.SITEGUID
                    // in the working zone; the using blocks dispose both site and web once the web
                    // is processed.
                    using (SPSite site = new SPSite(node.SITEGUID, SPAccessC.GetWorkingZone(false)))
                    {
                        using (SPWeb web = (SPWeb)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(), "", "", "", site, false, SPAccessC.GetFarmId().ToString()))
                        {
                            // A web that cannot be resolved from its guid is skipped without
                            // error.
                            if (web != null)
                            {
                                ProcessZeroActivityWeb(web,
                                    RequestedSiteDefinition,
                                    UrlFilter,
                                    currentRptUser,
                                    accessChecked,
                                    context,
                                    StartDate_asString,
                                    EndDate_asString,
                                    dbMan,
                                    ref LocalTable);

                            }
                        }
                    }
                    // Moves to the next node, since a WEB node matches none of the later type
                    // tests.
                    continue;
                }
                if (node.type == "SITE")
                {
                    // A SITE node is resolved from its guid alone, with no parent site object
                    // passed in.
                    SPSite site = (SPSite)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(), "", "", "", null, false, SPAccessC.GetFarmId().ToString());
                    if (site != null)
                    {
                        // isSCUsageProcessable gates the whole collection; a collection that fails
                        // it adds no rows but is still disposed below.
                        if (isSCUsageProcessable(site))
                        {
                            // AllWebs yields every web in the collection, including subwebs, and
                            // each one is disposed by the using block once processed.
                            foreach (SPWeb web in site.AllWebs)
                            {
                                using (web)
                                {
                                    // Webs flagged by IsBadSite are skipped and add no rows.
                                    if (!galsaRio.Logic.SPAccess.IsBadSite(web))
                                    {
                                        ProcessZeroActivityWeb(web,
                                            RequestedSiteDefinition,
                                            UrlFilter,
                                            currentRptUser,
                                            accessChecked,
                                            context,
                                            StartDate_asString,
                                            EndDate_asString,
                                            dbMan,
                                            ref LocalTable);
                                    }
                                }
                            }
                        }
                        // The collection was not opened in a using block, so it is disposed
                        // explicitly before moving on.
                        site.Dispose(); continue;
                    }
                    continue;
                }
                if (node.type == "WAP")
                {
                    // A WAP node is resolved as a web application, using the farm guid carried by
                    // the node.
                    SPWebApplication webApp = (SPWebApplication)SPAccessC.getObjectByTypeGuid(node.type, node.guid.ToString(), "", 0, null, node.FARMGUID.ToString());
                    if (webApp != null)
                    {
                        // Every site collection of the web application is visited; each is
                        // disposed when its webs are done.
                        foreach (SPSite site in webApp.Sites)
                        {
                            using (site)
                            {
                                if (isSCUsageProcessable(site))
                                {
                                    foreach (SPWeb web in site.AllWebs)
                                    {
                                        using (web)
                                        {
                                            if (!galsaRio.Logic.SPAccess.IsBadSite(web))
                                            {
                                                ProcessZeroActivityWeb(web,
                                                RequestedSiteDefinition,
                                                UrlFilter,
                                                currentRptUser,
                                                accessChecked,
                                                context,
                                                StartDate_asString,
                                                EndDate_asString,
                                                dbMan,
                                                ref LocalTable);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (node.type == "FARM")
                {

                    // A FARM node covers every web application of the local content service,
                    // whatever guid the node holds.
                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    {
                        foreach (SPSite site in webApp.Sites)
                        {
                            using (site)
                            {
                                if (isSCUsageProcessable(site))
                                {
                                    foreach (SPWeb web in site.AllWebs)
                                    {
                                        using (web)
                                        {
                                            if (!galsaRio.Logic.SPAccess.IsBadSite(web))
                                            {
                                                ProcessZeroActivityWeb(web,
                                                RequestedSiteDefinition,
                                                UrlFilter,
                                                currentRptUser,
                                                accessChecked,
                                                context,
                                                StartDate_asString,
                                                EndDate_asString,
                                                dbMan,
                                                ref LocalTable);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Holds the rows from all processed webs; it is the empty table from
            // CreateWebUsageTable when no node yields a web.
            return LocalTable;
        }

        /// <summary>
        /// Add ZeroActivity data to the data source.
        /// </summary>
        /// <param name="dtZero"></param>
        /// <param name="iTop"></param>
        /// <param name="Threshold"></param>
        /// <param name="caseSelector"></param>
        /// <param name="currentRptUser"></param>
        /// <param name="adjustmentTbl"></param>
        /// <param name="addedZeroActivityRows"></param>
        /// <param name="inactiveRowNum"></param>
        /// <param name="isTotalZeroActivityRecordAdded"></param>
        private static void AddZeroActivityData(DataTable dtZero,
                                        int iTop,
                                        decimal Threshold,
                                        string caseSelector,
                                        string currentRptUser,
                                         ref DataTable adjustmentTbl,
                                         ref int addedZeroActivityRows,
                                         ref int inactiveRowNum,
                                         ref bool isTotalZeroActivityRecordAdded)
        {
            DataRow drNew = null;
            string existingUserLoginName = null;
            string culturalSiteGUID = null;
            bool isUserAdmin = false;
            // The three ref outputs are reset on entry, so the caller always sees values for this
            // call alone, even when an input is null.
            inactiveRowNum = 0;
            addedZeroActivityRows = 0;
            isTotalZeroActivityRecordAdded = false;

            // A null source or target table leaves both counters at zero and copies nothing.
            if (dtZero != null && adjustmentTbl != null)
            {
                // For USERS the inactive count comes from the TInactive column of the first row,
                // stored as a string; every other selector counts the source rows.
                if (caseSelector == "USERS")
                {
                    // An empty table or a null TInactive gives a count of zero, so no user rows
                    // are copied.
                    if (dtZero.Rows.Count == 0 || dtZero.Rows[0]["TInactive"] is System.DBNull)
                    {
                        inactiveRowNum = 0;
                    }
                    else if (!int.TryParse((string)dtZero.Rows[0]["TInactive"], out inactiveRowNum))
                    {
                        // A TInactive value that is not an integer string also gives zero.
                        inactiveRowNum = 0;
                    }
                }
                else
                {
                    // For example, a seven-row source table gives an inactive count of 7, whatever
                    // iTop is.
                    inactiveRowNum = dtZero.Rows.Count;
                }
                // Nothing is copied when the count is zero or less, even if the source table has
                // rows.
                if (inactiveRowNum > 0)
                {
                    if (caseSelector == "USERS")
                    {
                        foreach (DataRow drZero in dtZero.Rows)
                        {
                            // The new row uses the target table's schema; every listed user is
                            // given zero hits.
                            drNew = adjustmentTbl.NewRow();
                            drNew["LoginName"] = drZero["USERNAME"] is System.DBNull ? string.Empty : (string)drZero["USERNAME"];
                            existingUserLoginName = (string)drNew["LoginName"];
                            drNew["HITS"] = 0;
                            isUserAdmin = false;
                            // A missing SITEGUID becomes ZERO_GUID, which also skips the
                            // SharePoint lookup below.
                            culturalSiteGUID = drZero["SITEGUID"] is System.DBNull ? ZERO_GUID : (string)drZero["SITEGUID"];
                            drNew["SITEGUID"] = culturalSiteGUID;
                            // These defaults stay in place when the site is unknown, the user is
                            // not found or the lookup throws.
                            drNew["UserId"] = -1;
                            drNew["EmailAddr"] = string.Empty;
                            if (culturalSiteGUID != ZERO_GUID)
                            {
                                // The site collection is opened to check whether the report user
                                // is a collection admin and to look up the listed user in the root
                                // web.
                                using (SPSite site = new SPSite(new Guid(culturalSiteGUID), SPAccessC.GetWorkingZone(false)))
                                {
                                    isUserAdmin = Details1.isUserSCAdmin(site.RootWeb, currentRptUser);
                                    try
                                    {
                                        // The AllUsers indexer can throw for a login it does not
                                        // know; the catch restores the default id and email.
                                        SPUser spUser = site.RootWeb.AllUsers[existingUserLoginName];
                                        if (spUser != null)
                                        {
                                            drNew["UserId"] = spUser.ID;
                                            drNew["EmailAddr"] = (string.IsNullOrEmpty(spUser.Email)) ? string.Empty : spUser.Email;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        drNew["UserId"] = -1;
                                        drNew["EmailAddr"] = string.Empty;
                                    }
                                }
                            }
                            // IsAdmin holds the string "1" or "0" and reflects the report user,
                            // not the listed user.
                            drNew["IsAdmin"] = isUserAdmin ? "1" : "0";
                            //
                            // Set up traversal
                            //
                            drNew["WEBGUID"] = drZero["WEBGUID"] is System.DBNull ? ZERO_GUID : (string)drZero["WEBGUID"];
                            // WEB and WEBURL default to empty strings when the source holds nulls.
                            drNew["WEB"] = drZero["WEB"] is System.DBNull ? string.Empty : (string)drZero["WEB"];
                            drNew["WEBURL"] = drZero["WEBURL"] is System.DBNull ? string.Empty : (string)drZero["WEBURL"];
                            //
                            // Set UI title for display
                            //
                            drNew["UserName"] = drZero["DISPLAYNAME"] is System.DBNull ? string.Empty : (string)drZero["DISPLAYNAME"];
                            //
                            // Check if we have enough rows
                            //
                            if (addedZeroActivityRows >= iTop)
                            {
                                // The limit is tested before adding, so at most iTop rows are
                                // added; with iTop = 5 the loop stops on the sixth row, and an
                                // iTop of zero or less adds none.
                                break;
                            }
                            //
                            // If not add the new row to the bottom of local table (for DISPLAY)
                            //
                            adjustmentTbl.Rows.Add(drNew);
                            // This counter goes back to the caller as the number of rows actually
                            // added.
                            addedZeroActivityRows = addedZeroActivityRows + 1;
                        }
                    }
                    else
                    {
                        // Every other selector copies source rows unchanged; ImportRow matches
                        // columns by name into the target schema.
                        foreach (DataRow drZero in dtZero.Rows)
                        {
                            //
                            // Check if we have enough rows
                            //
                            if (addedZeroActivityRows >= iTop)
                            {
                                // Stops once iTop rows have been copied, the same limit as in the
                                // USERS branch.
                                break;
                            }
                            //
                            // If not add the new row to the bottom of local table (for DISPLAY)
                            //
                            adjustmentTbl.ImportRow(drZero);
                            // Counts imported rows so the caller can compare them with iTop.
                            addedZeroActivityRows = addedZeroActivityRows + 1;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check whether the specified data row contains the site collection record.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static bool IsSiteCollRecordPresent(DataRow dr, DataTable dt)
        {
            // Returns false when either argument is null or the source row has no usable SITEGUID.
            bool res = false;
            string GUIDSiteCSource = null;
            string GUIDSiteCTarget = null;

            if (dt != null && dr != null)
            {
                // A missing column or a value that is not a string throws; the catch leaves the
                // value null, so the method returns false.
                try { GUIDSiteCSource = dr["SITEGUID"] is System.DBNull ? ZERO_GUID : (string)dr["SITEGUID"]; } catch { }

                //
                // We need to get binding with site collection
                //
                if (!string.IsNullOrEmpty(GUIDSiteCSource))
                {
                    // Both sides are lowercased, so the guid match ignores case; a null SITEGUID
                    // on both sides maps to ZERO_GUID and counts as a match.
                    GUIDSiteCSource = GUIDSiteCSource.ToLower();
                    foreach (DataRow drdr in dt.Rows)
                    {
                        GUIDSiteCTarget = null;
                        // A target row whose SITEGUID cannot be read as a string is skipped.
                        try { GUIDSiteCTarget = drdr["SITEGUID"] is System.DBNull ? ZERO_GUID : (string)drdr["SITEGUID"]; } catch { }
                        //
                        // Check if we found it
                        //
                        if (!string.IsNullOrEmpty(GUIDSiteCTarget) &&
                            GUIDSiteCSource == GUIDSiteCTarget.ToLower()
                            )
                        {
                            // The first match ends the search.
                            res = true;
                            break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Add ZeroActivity SiteColl data to the data source for Cached.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="iTop"></param>
        /// <param name="Threshold"></param>
        /// <param name="UrlFilter"></param>
        /// <param name="asOfDate"></param>
        /// <returns></returns>
        public static DataSet AddZeroActivitySiteCollDataForCached(DataSet ds, int iTop, decimal Threshold, string UrlFilter, string asOfDate, string currentRptUser,
                                                        List<galsaRio.Logic.PTTreeNode> selection,
                                                        HttpContext context,
                                                        bool isFromScheduler,
                                                        string StartDate,
                                                        string EndDate)
        {
            // These three values are filled by AddZeroActivityData below.
            int addedZeroActivityRows = 0;
            int inactiveRowsNum = 0;
            bool isTotalZeroActivityRecordAdded = false;
            DataSet fres = new DataSet();
            // The result table copies the layout of the cached data set; if it cannot be built, an
            // empty DataSet is returned.
            DataTable dtResult = CreateSiteCollUsageTableForCached(ds);

            if (dtResult != null)
            {
                //
                // Get accessible sitecollections and backup information from them
                //
                Lib.WebDataManager dbMan = new Belvovan.Lib.WebDataManager();
                // Collects the site collections with no activity across the selection, with access
                // checks against the report user and the date range.
                DataTable dtAccessible = GetAccessibleZeroActivitySiteCollections(UrlFilter, asOfDate,
                    currentRptUser,
                    selection,
                    context,
                    dbMan,
                    true,
                    StartDate,
                    EndDate);
                // HITS is the column used both to merge rows and to decide whether any row shows
                // activity.
                string fillerTableName = "HITS";
                //
                // Fill zero activity rows
                //
                DataTable ztTbl = CreateSiteCollUsageTableForCached(ds);

                //
                // There is no source table in the case of zero activity report - fill it
                //
                if (ztTbl != null)
                {
                    // The SITECOLL_CACHED selector takes the plain copy branch, so inactiveRowsNum
                    // becomes the full row count of dtAccessible while at most iTop rows are
                    // copied.
                    AddZeroActivityData(dtAccessible, iTop, Threshold, "SITECOLL_CACHED", currentRptUser, ref ztTbl, ref addedZeroActivityRows, ref inactiveRowsNum, ref isTotalZeroActivityRecordAdded);
                    foreach (DataRow drall in ztTbl.Rows)
                    {
                        // Each copied zero-activity row is completed by FillSiteCollRow before any
                        // cached rows are added.
                        FillSiteCollRow(drall, currentRptUser, true);
                    }

                    // Cached rows are added only while zero-activity rows fall short of iTop; with
                    // iTop = 10 and 4 inactive collections, cached rows for other collections are
                    // imported.
                    if (inactiveRowsNum < iTop)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // Rows whose SITEGUID already appears in the table are skipped, so a
                            // collection is not listed twice.
                            if (!IsSiteCollRecordPresent(dr, ztTbl))
                            {
                                //Now import the specified row
                                ztTbl.ImportRow(dr);
                            }
                        }
                    }

                    // Moves the collected rows into dtResult, with the HITS column and iTop passed
                    // on.
                    MergeDataTable(ztTbl, fillerTableName, iTop, false, ref dtResult);
                    //
                    // OK - if we don't have active rows - reset sorting to Site
                    //
                    if (ThereAreZeroActivityRecordsOnly(dtResult, fillerTableName))
                    {
                        // When no row has a positive HITS value, ordering by hits says nothing, so
                        // the table is sorted by Site instead.
                        string nextSort = "Site";
                        dtResult = GetSortedTable(dtResult, nextSort, false);
                    }
                    // The inactive count added here is the full number found, not capped by iTop.
                    AddInactiveCountColumn(dtResult, inactiveRowsNum);
                }
                //
                // Check 42Many
                //
                galsaRio.Reports.ReportsCommon.Check42Many(dtResult, isFromScheduler);
                //
                // Add processed table
                //
                fres.Tables.Add(dtResult);
            }
            //
            // Return
            //
            return fres;
        }

        /// <summary>
        /// Filter out zero activity rows for the cached data.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DataSet FilterOutZeroActivityRowsForCached(DataSet source)
        {
            // A null source gives a null result.
            DataSet fres = null;
            if (source != null)
            {

                bool columnFound = false;
                // The new table copies the source layout but starts empty.
                DataTable newTable = CreateSiteCollUsageTableForCached(source);
                fres = new DataSet();

                // The HITS column is found without regard to case.
                foreach (DataColumn dc in newTable.Columns)
                {
                    if (dc.ColumnName.ToUpper() == "HITS")
                    {
                        columnFound = true;
                        break;
                    }
                }

                if (columnFound)
                {
                    foreach (DataRow dr in source.Tables[0].Rows)
                    {
                        // HITS is cast to int; rows with any non-zero value are kept, so zero-hit
                        // rows are dropped.
                        if ((int)(dr["HITS"]) != 0)
                        {
                            newTable.ImportRow(dr);
                        }
                    }
                    // The inactive count is set to zero because every zero-activity row has been
                    // removed.
                    AddInactiveCountColumn(newTable, 0);
                    fres.Tables.Add(newTable);
                }
                else
                {
                    // Without a HITS column nothing can be filtered, so the source set is returned
                    // as it is.
                    return source;
                }
            }
            return fres;
        }



        /// <summary>
        /// Filter duplicate site collection for cached.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DataSet FilterDuplicateSiteCollectionsForCached(DataSet source)
        {
            // A null source gives a null result.
            DataSet fres = null;
            if (source != null)
            {

                DataTable newTable = CreateSiteCollUsageTableForCached(source);
                fres = new DataSet();

                foreach (DataRow dr in source.Tables[0].Rows)
                {
                    // The first row for each SITEGUID is kept in source order, and later rows with
                    // the same guid are dropped.
                    if (!newTable.Select("SITEGUID = '" + dr["SITEGUID"].ToString() + "'").Any())
                    {
                        newTable.ImportRow(dr);
                    }
                }
                fres.Tables.Add(newTable);
            }
            return fres;
        }


        /// <summary>
        /// Check whether the specified datatable if for zero activity records. 
        /// true for yes and false for no.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="decisionColName"></param>
        /// <returns></returns>
        private static bool ThereAreZeroActivityRecordsOnly(DataTable dt, string decisionColName)
        {
            // Defaults to true, so a null or empty table or a missing column name counts as zero
            // activity only.
            bool res = true;
            if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrEmpty(decisionColName))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A null value counts as zero; only a positive value marks the table as having
                    // activity, so negative values also count as no activity.
                    int decisionVal = (dr[decisionColName] is System.DBNull) ? 0 : (int)dr[decisionColName];
                    if (decisionVal > 0)
                    {
                        res = false;
                        break;
                    }
                }
            }
            return res;
        }

        #region Aggregate-related

        /// <summary>
        /// Mapping of sites that represent the same URL - used to not to lose data when aggregating activity tables.
        /// key - original site guid, value - site guid to be explored.
        /// </summary>
        public static Dictionary<Guid, Guid> SitesByAggregation = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Mapping of webs that represent the same URL for sites with above duplicates - used to not to lose data when aggregating activity tables.
        /// key - original site guid, value - object including original web and web to be explored ("original site-mapped site" pair).
        /// </summary>
        public static Dictionary<Guid, galsaRio.Logic.SiteWebGuids> WebsByAggregation = new Dictionary<Guid, galsaRio.Logic.SiteWebGuids>();

        #endregion

        /// <summary>
        /// This method checks if currently logged-in (i.e. working) user has administrative privilege for current sitecollecion
        /// If currently logged in user IsSCAdmin,
        /// then reports are run for all users. Otherwise, the regular set of credentials is checked.
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        private static bool IsUserSCAdmin(SPWeb web, string currentRptUser)
        {
            // The user counts as admin when the collection check passes or the user's settings
            // carry the report security override.
            bool res = Details1.isUserSCAdmin(web, currentRptUser);
            bool resO = galsaRio.Logic.RelaxedS.GetCPUserValues(currentRptUser).isReportSecurityOverride;
            // The non-short-circuit OR evaluates both lookups before combining them.
            return res | resO;
        }
    }
    #region Authority Report

    /// <summary>
    /// Class for ControlPoint policies
    /// </summary>
    public class GetControlPointPoliciesOperation : OperationBase
    {
        /// <summary>
        /// These filters are set by ProcessAuxilliary and read by GetSQL4Cached, so
        /// ProcessAuxilliary must run first.
        /// </summary>
        internal string sPolicyOwners = "";
        internal string sPolicyRules = "";
        internal List<string> lstPolicyOwners = new List<string>();
        internal List<string> lstPolicyRules = new List<string>();
        internal string sActive = "";
        internal string sPolicyLike = "";
        internal Dictionary<string, string> dictRules = new Dictionary<string, string>();

        internal override bool isRowValuable(DataRow workRow)
        {
            // Rows with an empty Owner value are not treated as valuable.
            return galsaRio.Logic.Common.xc2string(workRow["Owner"]) != "";
        }

        /// <summary>
        /// Expects at least four entries: owner logins, a policy-name fragment, an active flag and
        /// rule ids.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Owners are lowercased and split on commas or semicolons, then trimmed; for example
            // "a; b ,c" gives a, b and c.
            sPolicyOwners = sAuxilliary[0].ToLower();
            if (!string.IsNullOrEmpty(sPolicyOwners))
            {
                lstPolicyOwners.AddRange(sPolicyOwners.ToLower().Split(new char[] { ',', ';' }));
                lstPolicyOwners = lstPolicyOwners.ConvertAll(i => i.Trim());
            }
            // Empty name or active entries leave the earlier values in place.
            if (!string.IsNullOrEmpty(sAuxilliary[1]))
            {
                sPolicyLike = sAuxilliary[1];
            }
            if (!string.IsNullOrEmpty(sAuxilliary[2]))
            {
                sActive = sAuxilliary[2];
            }
            // Rule ids are split on commas only and trimmed.
            sPolicyRules = sAuxilliary[3].ToLower();
            if (!string.IsNullOrEmpty(sPolicyRules))
            {
                lstPolicyRules.AddRange(sPolicyRules.ToLower().Split(new char[] { ',' }));
                lstPolicyRules = lstPolicyRules.ConvertAll(i => i.Trim());
            }
            // Always returns null.
            return null;
        }
        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            string sIn = "";
            string sPolicyNameClause = "";
            // Single quotes are doubled because the name fragment is placed inside a quoted LIKE
            // pattern.
            sPolicyLike = sPolicyLike.Replace("'", "''");

            // Starts from the stored GET_POLICIES query, whose @INCLAUSE placeholder is replaced
            // at the end.
            sb.Append(trv.DBManager.getSQL("SQL_Reports", "GET_POLICIES"));

            // Restricts the query to the nodes in the current selection.
            galsaRio.Logic.Traverse.AddSelectionWhere(sb, guid, type, trv.selection, "Nod", true, true);

            if (lstPolicyOwners.Count > 0)
            {
                // The owner LIKE clause starts the inserted text; every later clause is appended
                // with a leading "and".
                sIn = Datalayer.xcDataManager.CreateMultiLikeClause(lstPolicyOwners, "p.LOGINNAME");
            }
            if (!string.IsNullOrEmpty(sPolicyLike))
            {
                // Matches policy names containing the fragment anywhere.
                sPolicyNameClause = " and p.POLICYNAME like '%" + sPolicyLike + "%'";

                sIn += sPolicyNameClause;
            }
            // Only the value "true", in any case, limits results to active policies.
            if (!string.IsNullOrEmpty(sActive) && sActive.ToLower() == "true")
            {
                sIn += " and p.ACTIVE=1";
            }
            if (lstPolicyRules.Count > 0)
            {
                // Limits policies to the listed rule ids.
                sIn += Datalayer.xcDataManager.CreateInClause(lstPolicyRules, " and p.RULEID in (");
            }
            // The query is always limited to the current farm.
            sIn += Datalayer.xcDataManager.CreateInClause(new List<string> { Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString() }, " and n.FarmGuid in (");

            // StringBuilder.Replace changes the builder in place, so the caller's builder holds
            // the finished query.
            sb = sb.Replace("@INCLAUSE", sIn);
        }
    }
    #endregion

    public class GetTaskUsersOperation : OperationBase
    {
    }

    public class CopyListItemOperation : OperationBase
    {
    }

    /// <summary>
    /// Takes its audit record rule from CopySiteOperation.
    /// </summary>
    public class CopyListOperation : CopySiteOperation
    {
    }

    #region CopyMove Report

    /// <summary>
    /// Class for copy/move page report operations
    /// </summary>
    public class CopySiteOperation : OperationBase
    {
        internal override bool WriteCustomAuditRecord(SPAudit audit)
        {
            // Delegates to the static check so other code can apply the same rule.
            return WriteCopyMoveAudit(audit);
        }

        internal static bool WriteCopyMoveAudit(SPAudit audit)
        {
            // An audit entry is written only when it carries at least one audit flag.
            return audit.AuditFlags != 0;
        }
    }
    #endregion
}
