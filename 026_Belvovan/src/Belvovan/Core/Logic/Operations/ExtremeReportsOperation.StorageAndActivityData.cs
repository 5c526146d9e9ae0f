/*
 * Builds single-table DataSets and DataTables that rank site collections, sites, lists, list items
 * and users by storage or activity. Each report method first gets its base rows from a helper,
 * then, under elevated privileges, opens each row's SPSite or SPWeb by GUID and fills in names,
 * URLs, authors or owners, admin flags and hit and user counts. When the helper returns null, a
 * method creates an empty table of the matching shape; otherwise it passes the table to
 * ReportsCommon.Check42Many. The two activity methods loop over every SSP connection string. For
 * each one they build and run SQL batch by batch until the SQL builder sets noResults, then merge
 * the batches into one top-N or bottom-N table ordered by Hits.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;
using Belvovan.CPCommon;
using System.Diagnostics;
using Belvovan.CommonCore;
using Microsoft.SharePoint.Client.Taxonomy;
using System.ServiceModel;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using ControlPoint;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Lib;
using Belvovan.SPObjects;
using galsaRio.Reports;
using Belvovan.Core.Logic.Details;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Web.Services.Protocols;
using System.Data;
using System.IO;
using Brabefen.Cloud.Core.Interfaces;
using System.Web;
using Brabefen.Licensing;


namespace Belvovan.Core.Logic.Operations
{
    public partial class ExtremeReportsOperation : OperationBase
    {
        #region Site collection based functions

        /// <summary>
        /// Returns a DataSet with one table of site collections ranked by storage. The rows come
        /// from GetSiteCollByStorage. asOfDate is split into a start and an end date by
        /// ReportsCommon.ParseInputDates, and both are formatted with xcDate2String before being
        /// passed to GetActivityData for each row. The method never returns null: if there are no
        /// rows, it returns an empty CreateSiteCollUsageTable table.
        /// </summary>
        private static DataSet GetSiteCollStorageData(bool isTopStorage, string guid, string asOfDate, int iTop, decimal storageThreshold, string UrlFilter, List<PTTreeNode> selection,
            HttpContext context, bool isFromScheduler, string currentRptUser)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            Guid siteGUID;
            string siteguid = null;

            DateTime asOfDateStart = DateTime.Now; DateTime asOfDateEnd = DateTime.Now;
            string dtstart = null; string dtend = null;
            decimal[] activityData = null;
            DateTime lastAccessedDate = DateTime.MinValue;
            bool isUserSCAdmin = false;

            WebDataManager dbMan = new WebDataManager();
            // The cap is passed to GetSiteCollByStorage as its maxListCount argument.
            int maxListCount = MAX_NODE_LIST_LEN; // huge nodelist may hang the service, if not running in separate thread
            // All SharePoint object access happens inside this delegate. dt and the date strings
            // are captured locals: the delegate assigns them, and the code after the call reads
            // them.
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                dt = GetSiteCollByStorage(isTopStorage, iTop, storageThreshold, UrlFilter, selection, context, maxListCount, currentRptUser);
                // asOfDateStart and asOfDateEnd start as DateTime.Now and are overwritten through
                // the ref arguments.
                ReportsCommon.ParseInputDates(asOfDate, ref asOfDateStart, ref asOfDateEnd);
                dtstart = Common.xcDate2String(asOfDateStart);
                dtend = Common.xcDate2String(asOfDateEnd);

                if (dt != null)
                {
                    foreach (System.Data.DataRow drow in dt.Rows)
                    {
                        siteguid = (string)drow["SITEGUID"];
                        // new Guid throws on a string that is not a GUID, so every row's SITEGUID
                        // must hold a GUID string.
                        siteGUID = new Guid(siteguid);
                        // A row whose GUID equals Guid.Empty is skipped and keeps the values the
                        // helper gave it.
                        if (siteGUID.CompareTo(Guid.Empty) != 0)
                        {
                            // The site is opened in the working zone and disposed at the end of
                            // each row, before the next row's site is opened.
                            using (SPSite site = new SPSite(siteGUID, SPAccessC.GetWorkingZone(false)))
                            {
                                // The same GUID is passed in both id positions because the object
                                // here is the site collection itself. The web-level call passes
                                // the web GUID first and then the site GUID.
                                activityData = GetActivityData(site, "SITE", dtstart, dtend, siteguid, siteguid, dbMan);
                                drow["Hits"] = activityData[0];    // hits
                                drow["Users"] = activityData[1];    // users

                                String experienceVersion = CoreSPCompatible.GetExperienceVersion(siteGUID).ToString();
                                drow["Experience"] = experienceVersion; // experience version
                                drow["isANL"] = 1;

                                drow["WAPGUID"] = site.WebApplication.Id.ToString();
                                drow["WAP"] = Common.GetDisplayName(SPAccessC.GetCPWap(site), false); // wap name
                                drow["SITE"] = Common.GetDisplayName(site, false);
                                drow["SITEURL"] = site.Url;
                                drow["SiteCount"] = site.AllWebs.Count; // number of sub-sites
                                // StorageMaximumLevel is in bytes, and 1048576 is 1024 × 1024. For
                                // example, 5368709120 bytes becomes 5120.00 MB, and a quota of 0
                                // stays 0.
                                drow["Quota"] = Math.Round(site.Quota.StorageMaximumLevel / (decimal)1048576, 2); // quota in MB
                                drow["SERVER"] = "0"; // default value for service

                                // The check runs against the site's root web for the reporting
                                // user, and the result is stored as the string "1" or "0".
                                isUserSCAdmin = IsUserSCAdmin(site.RootWeb, currentRptUser);
                                drow["IsAdmin"] = isUserSCAdmin ? "1" : "0";
                                drow["IsOnline"] = SPAccessC.isOnline ? "1" : "0";

                                // Any exception from reading the owner is caught, so one site
                                // collection with inaccessible owner data still gets a row. That
                                // row carries placeholder values, and an Info trace is written.
                                try
                                {
                                    drow["OwnerUserID"] = site.Owner.ID.ToString();
                                    drow["Owner"] = site.Owner.LoginName;
                                }
                                catch
                                {
                                    drow["OwnerUserID"] = "";
                                    drow["Owner"] = "(access not authorised)";
                                    LoggingUtil.WriteTrace(TraceLevel.Info,
                                        "GetSiteCollStorageData: Access to owner info for site collection  " + drow["SITE"] + " is unauthorized.", Traverse.TraverseTimingSwitch);
                                }
                                // AcceptChanges commits the row's edits, so its state is Unchanged
                                // before the table is checked and returned.
                                drow.AcceptChanges();
                            }
                        }
                    }
                }
            });


            // Only a real result set goes through Check42Many; the empty fallback table is added
            // without it.
            if (dt != null)
            {
                ReportsCommon.Check42Many(dt, isFromScheduler);
            }
            else
            {
                dt = CreateSiteCollUsageTable();
            }

            ds.Tables.Add(dt);

            return ds;
        }

        #endregion

        #region Site based functions

        /// <summary>
        /// The web-level version of the site-collection storage report. It takes explicit StartDate
        /// and EndDate strings and parses them with the local ParseInputDates, so a date that
        /// cannot be parsed becomes DateTime.MinValue. Every row needs both a WEBGUID and a
        /// SITEGUID. The result is a single-table DataSet, and it holds an empty
        /// CreateWebUsageTable table when GetSitesByStorage returns null.
        /// </summary>
        public static DataSet GetSiteStorageData(bool isTopStorage, string guid, string StartDate, string EndDate, int iTop, decimal storageThreshold, string RequestedSiteDefinition, string UrlFilter, 
            List<PTTreeNode> selection, HttpContext context, bool isFromScheduler, string currentRptUser)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            Guid webGUID;
            string webguid = null;
            Guid siteGUID;
            string siteguid = null;
            DateTime asOfDateStart = DateTime.Now; DateTime asOfDateEnd = DateTime.Now;
            string dtstart = null; string dtend = null;
            decimal[] activityData = null;
            DateTime lastAccessedDate = DateTime.MinValue;
            bool isUserSCAdmin = false;
            WebDataManager dbMan = new WebDataManager();

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                dt = GetSitesByStorage(isTopStorage, iTop, storageThreshold, RequestedSiteDefinition, UrlFilter, selection, context, currentRptUser);
                // This is the private two-string overload defined below, not
                // ReportsCommon.ParseInputDates.
                ParseInputDates(StartDate, EndDate, ref asOfDateStart, ref asOfDateEnd);
                dtstart = Common.xcDate2String(asOfDateStart);
                dtend = Common.xcDate2String(asOfDateEnd);
                if (dt != null)
                {
                    foreach (System.Data.DataRow drow in dt.Rows)
                    {
                        webguid = (string)drow["WEBGUID"];
                        // WEBGUID and SITEGUID are both parsed before the empty check, so a row
                        // with an empty site GUID must still hold a valid web GUID string.
                        webGUID = new Guid(webguid);
                        siteguid = (string)drow["SITEGUID"];
                        siteGUID = new Guid(siteguid);
                        if (siteGUID.CompareTo(Guid.Empty) != 0)
                        {
                            using (SPSite site = new SPSite(siteGUID, SPAccessC.GetWorkingZone(false)))
                            {
                                // Activity is read before the web is looked up, but Hits and Users
                                // are written only when the web is found.
                                activityData = GetActivityData(site, "WEB", dtstart, dtend, webguid, siteguid, dbMan);
                                // The web is looked up by type "WEB" and its GUID within this site
                                // and the current farm id. The result is cast to SPWeb and
                                // disposed by the using block. A null result marks the row as
                                // deleted.
                                using (SPWeb web = (SPWeb)SPAccessC.getObjectByTypeGuid("WEB", webguid, "", "", "", site, false,SPAccessC.GetFarmId().ToString()))
                                {
                                    if (web != null)
                                    {
                                        DateTime lastAccessed = DateTime.MinValue;
                                        drow["Hits"] = activityData[0];    // hits
                                        drow["SITE"] = Common.GetDisplayName(web.Site, false);
                                        drow["SITEURL"] = web.Site.Url;
                                        drow["WEB"] = Common.GetDisplayName(web, false);
                                        drow["WEBURL"] = web.Url;
                                        drow["WEBDESCR"] = web.Description;
                                        drow["WEBDEF"] = Common.getWebTemplate(web);
                                        // If the author cannot be read, AUTHOR becomes an empty
                                        // string and AuthorUserID becomes "-1".
                                        try
                                        {
                                            drow["AUTHOR"] = web.Author.LoginName;
                                            drow["AuthorUserID"] = web.Author.ID.ToString();
                                        }
                                        catch
                                        {
                                            drow["AUTHOR"] = string.Empty;
                                            drow["AuthorUserID"] = "-1";
                                        }
                                        // Web dates are stored as returned, without the
                                        // ToLocalTime conversion the list branch applies.
                                        drow["WebCreateDate"] = web.Created;
                                        drow["WebModifyDate"] = web.LastItemModifiedDate;

                                        // lastAccessed is reset to MinValue for each row.
                                        // WebLastAccessedDate is written only when the lookup
                                        // succeeds; otherwise the column keeps the value
                                        // GetSitesByStorage gave it.
                                        if (TryGetLastAccessedDate(site, "WEB", dtstart, dtend, webguid, siteguid, dbMan, ref lastAccessed))
                                        {
                                            drow["WebLastAccessedDate"] = lastAccessed;
                                        }

                                        drow["Users"] = activityData[1];    // users
                                        drow["SERVER"] = "0"; // default value for service 
                                        // The admin check here uses the row's own web rather than
                                        // the site's root web.
                                        isUserSCAdmin = Logic.Details.Details1.isUserSCAdmin(web, currentRptUser);
                                        drow["IsAdmin"] = isUserSCAdmin ? "1" : "0";
                                    }
                                    else
                                    {
                                        // The deleted marker is built from resource strings
                                        // followed by the web GUID. Hits and Users are left
                                        // untouched on this row.
                                        drow["WEB"] = xcAdminResources.Deleted + ": " + xcAdminResources.Site + " " + webguid;
                                        drow["IsAdmin"] = "0"; // default value for service
                                        drow["WEBURL"] = string.Empty;
                                    }

                                    drow.AcceptChanges();
                                }
                            }
                        }
                    }
                }
            });

            if (dt != null)
            {
                ReportsCommon.Check42Many(dt, isFromScheduler);
            }
            else
            {
                dt = CreateWebUsageTable();
            }

            ds.Tables.Add(dt);
            return ds;
        }

        #endregion

        #region metadata storage and activity functions


        /// <summary>
        /// Builds list, item or user reports, choosing the path by rptSelector. INACTIVE_USERS
        /// builds user rows from traverse datasets. Every other selector enriches the rows from
        /// GetListData with site, web, list and item details. Both paths end with the Check42Many
        /// or empty-table step, then AddInactiveCountColumn.
        /// </summary>
        public static DataSet GetListDataSet(ListReportSelector rptSelector, bool isStorage, bool isTop,
            string guid, string RootType, int iTop, decimal Threshold, string RequestedSiteDefinition,
            string RequestedListTemplate, List<PTTreeNode> selection, HttpContext context,
            bool isFromScheduler, bool showHiddenLists, string sCulture, string UrlFilter, string asOfDate,
            string currentRptUser, UsrMgrData UMData, string TaskID, string StartDate, string EndDate)
        {
            DataSet ds = new DataSet();
            DataTable dt = null;
            // inactiveCount changes only through AddZeroActivityData. It stays 0 for top reports
            // and for every selector other than INACTIVE_USERS.
            int inactiveCount = 0;

            if (rptSelector == ListReportSelector.INACTIVE_USERS)
            {
                DataSet activityDs = null;
                Dictionary<string, UserActivityData> userActivities = new Dictionary<string, UserActivityData>();
                UserActivityData userActivity = null;
                string loginName = null;
                int hits = 0;
                DateTime lastAccessed;
                // A negative Threshold turns threshold filtering off; 0 or above turns it on.
                bool useThreshold = Threshold >= 0;
                string userSiteGuid = null;
                string userDisplayName = null;
                int userId = -1;
                string userEmail = null;
                bool isSiteAdmin = false;
                string userWebGuid = null;
                string userWebName = null;
                string userWebUrl = null;
                string traverseCommand = null;
                string[] traverseParams = null;
                string emptyParam = string.Empty;
                bool includeDetails = false;
                string[] columns = null;
                string farmId = SPAccessC.GetFarmId().ToString();
                // dt and usersTable get the same schema. usersTable collects candidate users, and
                // dt receives the final merged or copied rows.
                dt = CreateListUsageTable(rptSelector);
                DataTable usersTable = CreateListUsageTable(rptSelector);
                DataRow newRow = null;
                int zeroActivityRows = 0;
                bool zeroActivityDone = false;
                string sortColumnName = "HITS";

                // For a bottom (least active) user report, users with no activity are collected
                // first through the INACTIVEUSER traverse command.
                if (!isTop)
                {
                    string userFilter = "a";
                    columns = new string[] { "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "WEBGUID", "SITEGUID", "WEBURL", "WAPURL",
                        "USERNAME", "ACTIVE", "TActive", "TInactive", "TPermitted", "DISPLAYNAME", "FARMNAME" };
                    traverseCommand = "INACTIVEUSER";
                    traverseParams = new string[] { StartDate, EndDate, userFilter, emptyParam };
                    // AddZeroActivityData reads the first table of the traverse result, adds rows
                    // to usersTable, and updates the zero-activity row count, inactiveCount and
                    // the done flag through its ref parameters. It also receives iTop and
                    // Threshold.
                    AddZeroActivityData(ReportsCommon.GetTraverseDS(SPLevel.LIST, traverseCommand, columns, traverseParams, guid, RootType, includeDetails,
                            isFromScheduler, currentRptUser, UMData, selection, TaskID).Tables[0],
                        iTop, Threshold, "USERS", currentRptUser, ref usersTable, ref zeroActivityRows, ref inactiveCount, ref zeroActivityDone);
                }

                // Activity rows are fetched for every top report, and for a bottom report only
                // when fewer than iTop inactive users were found. For example, with iTop 10 and 4
                // inactive users, activity is fetched and merged; with 10 or more, the inactive
                // rows are copied to dt as they are.
                if (isTop || inactiveCount < iTop)
                {
                    columns = new string[] { "FARMGUID", "SERVER", "WAP", "SITE", "WEB", "SITEURL", "WEBGUID", "SITEGUID", "WEBURL", "STORAGE",
                        "ACTIVITYBYUSERDOC", "WAPURL", "DISPLAYNAME", "LASTACCESSED", "LOGGINGDB", "ANALYTICSDB", "LISTSCOPE" };
                    traverseCommand = "ACTIVITYBYUSER_MOSTLEASTUSAGE";
                    traverseParams = new string[] { asOfDate, emptyParam, StartDate, EndDate, UrlFilter };
                    activityDs = ReportsCommon.GetTraverseDS(SPLevel.LIST, traverseCommand, columns, traverseParams, guid, RootType, includeDetails,
                        isFromScheduler, currentRptUser, UMData, selection, TaskID);
                    if (activityDs != null)
                    {
                        // Rows are combined by login name, because one user can appear in several
                        // activity rows. The first row creates the entry, and each later row
                        // adjusts its hits and last-accessed date.
                        foreach (DataRow activityRow in activityDs.Tables[0].Rows)
                        {
                            loginName = (string)activityRow["USERNAME"];
                            // HITS is cast straight to int. A LastAccessed string that cannot be
                            // parsed becomes DateTime.MinValue.
                            hits = (int)activityRow["HITS"];
                            if (!DateTime.TryParse((string)activityRow["LastAccessed"], out lastAccessed))
                            {
                                lastAccessed = DateTime.MinValue;
                            }
                            if (userActivities.TryGetValue(loginName, out userActivity))
                            {
                                userActivity.AdjustHits(hits);
                                userActivity.AdjustLastAccessed(lastAccessed);
                                userActivities[loginName] = userActivity;
                            }
                            else
                            {
                                userActivity = new UserActivityData(hits, lastAccessed);
                                userActivities.Add(loginName, userActivity);
                            }
                        }

                        foreach (KeyValuePair<string, UserActivityData> entry in userActivities)
                        {
                            loginName = entry.Key;
                            userActivity = entry.Value;
                            // With no threshold, every user is kept. Top reports keep hits at or
                            // above Threshold, and bottom reports keep hits at or below it. For
                            // example, with Threshold 5, a top report keeps a user with 7 hits and
                            // drops one with 3, while a bottom report keeps users with 3 and 5
                            // hits.
                            if (!useThreshold || (isTop && userActivity.Hits >= Threshold) || (!isTop && userActivity.Hits <= Threshold))
                            {
                                // GetUserData fills the site, web and user fields for this login
                                // name and farm through its ref parameters, and the row is built
                                // from them.
                                GetUserData(farmId, loginName, currentRptUser, ref userSiteGuid, ref userDisplayName, ref userId, ref userEmail,
                                    ref isSiteAdmin, ref userWebGuid, ref userWebName, ref userWebUrl);
                                newRow = usersTable.NewRow();
                                newRow["LoginName"] = loginName;
                                newRow["SITEGUID"] = userSiteGuid;
                                newRow["HITS"] = userActivity.Hits;
                                // Only the date part of the last access time is stored.
                                newRow["LastAccessed"] = userActivity.LastAccessed.Date;
                                newRow["IsAdmin"] = "1";
                                newRow["WEBGUID"] = userWebGuid;
                                newRow["WEB"] = userWebName;
                                newRow["WEBURL"] = userWebUrl;
                                // When a user has no display name, the login name in angle
                                // brackets is shown instead.
                                newRow["UserName"] = string.IsNullOrEmpty(userDisplayName) ? "<" + loginName + ">" : userDisplayName;
                                newRow["UserId"] = userId;
                                newRow["EmailAddr"] = userEmail;
                                usersTable.Rows.Add(newRow);
                            }
                        }
                    }
                    // The candidates are merged into dt by HITS, limited to iTop, and ordered for
                    // a top or bottom report by isTop.
                    MergeDataTable(usersTable, sortColumnName, iTop, isTop, ref dt);
                }
                else
                {
                    // When there are enough inactive users, they are imported into dt without
                    // going through MergeDataTable.
                    foreach (DataRow userRow in usersTable.Rows)
                    {
                        dt.ImportRow(userRow);
                    }
                }

                // If every remaining row has zero activity, ordering by hits says nothing, so the
                // table is re-sorted by UserName.
                if (ThereAreZeroActivityRecordsOnly(dt, sortColumnName))
                {
                    dt = GetSortedTable(dt, "UserName", false);
                }
            }
            else
            {
                Guid webGUID;
                string webguid = null;
                Guid siteGUID;
                string siteguid = null;
                Guid listGUID;
                string listguid = null;
                Guid itemGUID;
                string itemguid = null;
                string listName = null;
                int maxListCount = MAX_NODE_LIST_LEN; // huge nodelist may hang the service, if not running in separate thread
                bool isUserSCAdmin = false;
                WebDataManager dbMan = new WebDataManager();

                // The requested template codes are converted before they reach GetListData.
                string convertedListTemplates = ConverstListTemplateCodes(RequestedListTemplate);
                xcSecurity.RunWithElevatedPrivileges(delegate
                {
                    dt = GetListData(rptSelector, isStorage, isTop, iTop, Threshold, RequestedSiteDefinition, convertedListTemplates, UrlFilter, asOfDate, selection,
                                    context, isFromScheduler, showHiddenLists, maxListCount, currentRptUser, StartDate, EndDate);
                    // One Traverse instance, with its culture set once, serves the image and
                    // template-name lookups for every row and is disposed after the loop.
                    using (Traverse trav = new Traverse())
                    {
                        trav.InitCulture(sCulture);
                        if (dt != null)
                        {
                            foreach (System.Data.DataRow drow in dt.Rows)
                            {
                                siteguid = (string)drow["SITEGUID"];
                                siteGUID = new Guid(siteguid);
                                webguid = (string)drow["WEBGUID"];
                                webGUID = new Guid(webguid);
                                // Rows whose site GUID equals Guid.Empty are left as GetListData
                                // returned them.
                                if (siteGUID.CompareTo(Guid.Empty) != 0)
                                {
                                    using (SPSite site = new SPSite(siteGUID, SPAccessC.GetWorkingZone(false)))
                                    {
                                        drow["CONTENTDB"] = site.ContentDatabase.Name;

                                        drow["WAP"] = Common.GetDisplayName(SPAccessC.GetCPWap(site), false); // wap name
                                        drow["SITE"] = Common.GetDisplayName(site, false);
                                        drow["SITEURL"] = site.Url;
                                        // The web is opened by GUID inside the site and disposed
                                        // at the end of each row.
                                        using (SPWeb web = site.OpenWeb(webGUID))
                                        {
                                            drow["WEB"] = Common.GetDisplayName(web, false);
                                            drow["WEBURL"] = web.Url;
                                            isUserSCAdmin = Logic.Details.Details1.isUserSCAdmin(web, currentRptUser);
                                            drow["IsAdmin"] = isUserSCAdmin ? "1" : "0";
                                            SPList list = null;
                                            // List columns are filled only for LIST_USAGE and
                                            // ESSENTIAL_METADATA_STORAGE. For other selectors,
                                            // list stays null, so the ESSENTIAL case below does
                                            // nothing with it.
                                            if (rptSelector == ListReportSelector.LIST_USAGE ||
                                                rptSelector == ListReportSelector.ESSENTIAL_METADATA_STORAGE)
                                            {
                                                drow["SharePointVersionNo"] = Core.Logic.CommonProcessing.VersionCompatible.VersionNumber; // assigning central admin version number cos web.version is not reliable
                                                // An empty LISTGUID leaves list null, so the list
                                                // columns and the item lookup are skipped.
                                                listguid = Common.xc2string(drow["LISTGUID"]);
                                                if (!String.IsNullOrEmpty(listguid))
                                                {
                                                    listGUID = new Guid(listguid);
                                                    list = web.Lists[listGUID];
                                                }
                                                if (list != null)
                                                {
                                                    listName = Common.GetDisplayName(list, false);
                                                    // A list with unique role assignments whose display
                                                    // name starts with "***" has those three characters
                                                    // removed; for example, "***Docs" becomes "Docs".
                                                    // Lists without unique assignments keep the prefix.
                                                    if (list.HasUniqueRoleAssignments && listName.StartsWith("***"))
                                                    {
                                                        listName = listName.Substring(3);
                                                    }
                                                    drow["LISTNAME"] = listName;
                                                    drow["Hidden"] = list.Hidden ? "+" : "";

                                                    // LIST_USAGE maps the URL that GetListData already
                                                    // put in the row to the working zone.
                                                    // ESSENTIAL_METADATA_STORAGE passes an empty string
                                                    // instead.
                                                    if (rptSelector == ListReportSelector.LIST_USAGE)
                                                    {
                                                        drow["URL"] = SPAccessC.GetAlternateUrlForWorkingZone(list, (string)drow["URL"]);
                                                    }
                                                    else
                                                    {
                                                        drow["URL"] = SPAccessC.GetAlternateUrlForWorkingZone(list, string.Empty);
                                                    }
                                                    drow["Img"] = trav.getImage(list.ImageUrl);
                                                    drow["Title"] = list.Title;
                                                    drow["Description"] = list.Description;
                                                    drow["BaseType"] = list.BaseType;
                                                    // The BaseTemplate enum is converted to its integer
                                                    // code as a string before the template name is
                                                    // looked up.
                                                    drow["ListTemplate"] = trav.getListTemplateName(((int)list.BaseTemplate).ToString());
                                                    // List dates are converted to local time, unlike the
                                                    // web dates in GetSiteStorageData.
                                                    drow["Created"] = list.Created.ToLocalTime();
                                                    drow["LastModified"] = list.LastItemModifiedDate.ToLocalTime();
                                                    try
                                                    {
                                                        drow["Author"] = list.Author.LoginName;
                                                        drow["AuthorUserId"] = Common.xc2string(list.Author.ID);
                                                    }
                                                    catch
                                                    {
                                                        drow["Author"] = string.Empty;
                                                        drow["AuthorUserId"] = -1;
                                                    }
                                                }
                                            }
                                            // Dealing with datetime columns
                                            string fileType = string.Empty;
                                            // These locals keep their defaults (DateTime.Now,
                                            // empty strings and -1) unless GetFileParams
                                            // overwrites them.
                                            DateTime timeCreated = DateTime.Now;
                                            DateTime timeLastModified = DateTime.Now;
                                            string creator = string.Empty;
                                            int creatorUserId = -1;
                                            string modifier = string.Empty;
                                            int modifierUserId = -1;
                                            // LIST_USAGE has no case here, so its rows get only
                                            // the list columns set above.
                                            switch (rptSelector)
                                            {
                                                case ListReportSelector.ESSENTIAL_METADATA_STORAGE:
                                                    if (list != null)
                                                    {
                                                        // ITEMGUID must hold a GUID string. The item is
                                                        // found by its unique id within the list.
                                                        itemguid = (string)drow["ITEMGUID"];
                                                        itemGUID = new Guid(itemguid);
                                                        SPListItem item = list.GetItemByUniqueId(itemGUID);
                                                        if (item != null)
                                                        {
                                                            string itemName = Common.GetDisplayName(item, false);
                                                            // The name is cut to the text after the last '/'.
                                                            // For example, "Shared Documents/a/report.docx"
                                                            // becomes "report.docx", and a name ending in '/',
                                                            // such as "folder/", becomes an empty string.
                                                            if (itemName.IndexOf('/') >= 0)
                                                            {
                                                                if (itemName.LastIndexOf('/') >= itemName.Length - 1)
                                                                {
                                                                    itemName = string.Empty;
                                                                }
                                                                else
                                                                {
                                                                    itemName = itemName.Substring(1 + itemName.LastIndexOf('/'));
                                                                }
                                                            }
                                                            drow["itemName"] = itemName;
                                                            string folder = string.Empty;
                                                            if (item.Folder != null && !string.IsNullOrEmpty(item.Folder.Name))
                                                            {
                                                                folder = item.Folder.Name;
                                                            }
                                                            drow["Folder"] = folder;
                                                            // ItemTimeLastModified first gets the default
                                                            // DateTime.Now; it is replaced below only when the
                                                            // item has an existing file.
                                                            drow["ItemTimeLastModified"] = timeLastModified;
                                                            // For items backed by an existing file, the file
                                                            // metadata is copied into the row, Owner is cleared
                                                            // and OwnerUserId is set to -1.
                                                            if (null != item.File && item.File.Exists)
                                                            {
                                                                GetFileParams(item.File, ref fileType, ref timeCreated, ref timeLastModified,
                                                                        ref creator, ref creatorUserId, ref modifier, ref modifierUserId);
                                                                drow["FileType"] = fileType;
                                                                drow["ItemTimeCreated"] = timeCreated;
                                                                drow["ItemTimeLastModified"] = timeLastModified;
                                                                drow["ItemCreatedBy"] = creator;
                                                                drow["CreatorUserId"] = creatorUserId;
                                                                drow["ItemLastModifiedBy"] = modifier;
                                                                drow["ModifierUserId"] = modifierUserId;
                                                                drow["Owner"] = string.Empty;
                                                                drow["OwnerUserId"] = -1;
                                                            }
                                                            // When isStorage is true, the row gets Hits from
                                                            // GetResourceActivity for the item URL and asOfDate;
                                                            // otherwise it gets ItemSize.
                                                            if (isStorage)
                                                            {
                                                                string url = (string)drow["ItemURL"];
                                                                drow["Hits"] = GetResourceActivity(asOfDate, siteguid, webguid, url);
                                                            }
                                                            else
                                                            {
                                                                decimal itemSizeKB = 0;
                                                                if (null != item.File && item.File.Exists)
                                                                {
                                                                    // File length is in bytes, so dividing by 1024 gives
                                                                    // KB; for example, 3072 bytes becomes 3.00. Items
                                                                    // without a file use GetListItemSize instead.
                                                                    itemSizeKB = (decimal)item.File.Length / 1024;
                                                                }
                                                                else
                                                                {
                                                                    itemSizeKB = GetListItemSize(site, web, itemguid);
                                                                }
                                                                drow["ItemSize"] = Math.Round(itemSizeKB, 2);
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case ListReportSelector.ADVANCED_METADATA_STORAGE:
                                                    string pageFullURL = (string)drow["ItemURL"];

                                                    // The file lookup runs in its own elevated delegate.
                                                    // Only an existing file fills the date, author and
                                                    // size columns.
                                                    xcSecurity.RunWithElevatedPrivileges(
                                                        delegate
                                                        {
                                                            SPFile oFile = web.GetFile(pageFullURL);
                                                            if (null != oFile && oFile.Exists)
                                                            {
                                                                GetFileParams(oFile, ref fileType, ref timeCreated, ref timeLastModified,
                                                                    ref creator, ref creatorUserId, ref modifier, ref modifierUserId);
                                                                drow["FileType"] = fileType;
                                                                drow["ItemTimeCreated"] = timeCreated;
                                                                drow["ItemTimeLastModified"] = timeLastModified;
                                                                drow["ItemCreatedBy"] = creator;
                                                                drow["CreatorUserId"] = creatorUserId;
                                                                drow["ItemLastModifiedBy"] = modifier;
                                                                drow["ModifierUserId"] = modifierUserId;
                                                                // For example, 1536 bytes becomes 1.5 KB.
                                                                drow["ItemSize"] = Math.Round(oFile.Length / 1024.0d, 2);
                                                            }
                                                        });
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }

            // A null dt falls back to an empty table whose schema matches rptSelector.
            if (dt != null)
            {
                ReportsCommon.Check42Many(dt, isFromScheduler);
            }
            else
            {
                dt = CreateListUsageTable(rptSelector);
            }

            // The inactive count column is added on every path, including to the empty fallback
            // table.
            AddInactiveCountColumn(dt, inactiveCount);
            ds.Tables.Add(dt);
            return ds;
        }

        #endregion

        #region activity functions

        /// <summary>
        /// Ranks site collections by hits across every SSP connection string and returns a plain
        /// table that may be null. StartDate and EndDate go through DateTime.Parse, so an invalid
        /// string throws here, unlike in ParseInputDates.
        /// </summary>
        private static DataTable GetSiteCollectionsByActivity(bool isTopActivity, string guid, string asOfDate, int iTop, decimal activityThreshold, string UrlFilter, 
            List<PTTreeNode> selection, HttpContext context, int maxListCount, 
            string currentRptUser, string StartDate, string EndDate)
        {

            DataTable dt = null;
            // One connection name is reused for every SSP. It is opened at the start of each
            // iteration, and the finally block closes it even if a query throws.
            string SSPConnectionName = "SSPConnectionForActivity";
            WebDataManager dbMan = new WebDataManager();

            DateTime asOfDateStart = DateTime.Parse(StartDate);
            DateTime asOfDateEnd = DateTime.Parse(EndDate);

            // The flag passed is true only when the version number is above SPV14.
            Dictionary<string, string> SSPConnectionStrings = galsaRio.Logic.SPAccess.GetAllSSPConnectionStrings((CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV14));

            // currentLookupTable is cleared for each SSP and passed by ref to the SQL builder
            // across that SSP's batches. Together with noResults, it drives the while loop.
            List<Guid> currentLookupTable = new List<Guid>();

            bool noResults = false;
            string ANLcurrentSql = null;
            string hitsSQL = "";
            string currentSql = "";

            foreach (string sspName in SSPConnectionStrings.Keys)
            {
                noResults = false;

                currentLookupTable.Clear();
                string sspConnectionString = SSPConnectionStrings[sspName];

                // has is true only when the version number is SPV14 or later and the SSP name does
                // not start with "1". It chooses between the two SQL-building paths below.
                bool has = (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 && sspName.StartsWith("1") != true);
                try
                {
                    dbMan.OpenConnection(SSPConnectionName, sspConnectionString);
                    // Nothing in this method sets noResults to true, so the loop ends only when
                    // the SQL builder sets it through its ref parameter.
                    while (noResults == false)
                    {
                        if (has == false)
                        {
                            // On this path, the builder gets true as its flag, and its SQL is
                            // wrapped by GetHitsSql to select the top or bottom iTop rows.
                            ANLcurrentSql = GetHitsSql(GetSiteCollectionSqlBySelection(true, isTopActivity, asOfDateStart, asOfDateEnd, iTop, activityThreshold, UrlFilter,
                                    selection, context, dbMan, SSPConnectionName, 
                                maxListCount, currentRptUser, true, ref currentLookupTable, ref noResults), isTopActivity, iTop, dbMan);
                            // A literal farm-GUID filter clause is removed from the generated
                            // text; if the clause is not present, Replace leaves the text
                            // unchanged.
                            ANLcurrentSql = ANLcurrentSql.Replace("and ANLHistoricalSiteUsage.FARMGUID in ('00000000-0000-0000-0000-000000000000')", " ");
                        }
                        else
                        {
                            currentSql = GetSiteCollectionSqlBySelection(true, isTopActivity, asOfDateStart, asOfDateEnd, iTop, activityThreshold, UrlFilter,
                                    selection, context, dbMan, SSPConnectionName, maxListCount, currentRptUser, false, ref currentLookupTable, ref noResults);

                            // This check reads SPVersion.Version, while the surrounding checks
                            // read VersionCompatible.VersionNumber.
                            if (SPVersion.Version >= SPVersion.SPV15)
                            {
                                hitsSQL = currentSql; // version 15 does not need additional top row select
                            }
                            else
                            {
                                hitsSQL = GetHitsSql(currentSql, isTopActivity, iTop, dbMan);
                            }
                        }
                        // The builder call that sets noResults produces no query to run, so it is
                        // skipped.
                        if (noResults == false)
                        {
                            // Below SPV14, has is always false and the ANL SQL runs as built. From
                            // SPV14 on, the ANL SQL gets its @PartitionIds placeholder filled with
                            // the partitions from the start date to one day after the end date,
                            // while the other path runs hitsSQL.
                            string currentCommand = ANLcurrentSql;
                            if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                            {
                                if (has == false)
                                {
                                    currentCommand = currentCommand.Replace("@PartitionIds", ReportsCommon.getPartionsList(asOfDateStart, asOfDateEnd.AddDays(1), dbMan, SSPConnectionName));
                                }
                                else
                                {
                                    currentCommand = hitsSQL;
                                }
                            }

                            // The first result is copied into dt. Later batches and later SSPs are
                            // merged into it by Hits, limited to iTop, so dt ends up as one
                            // combined ranking.
                            DataTable result = BuildSiteCollTable(true, string.Empty, SSPConnectionName, dbMan,
                                currentCommand, iTop, activityThreshold, isTopActivity, asOfDateStart, asOfDateEnd);
                            if (dt == null)
                            {
                                dt = result.Copy();
                            }
                            else
                            {
                                string sortColumnName = "Hits";
                                // here there should be no zero activity sites
                                MergeDataTable(result, sortColumnName, iTop, isTopActivity, ref dt);
                            }
                        }
                    }
                }
                finally
                {
                    dbMan.CloseConnectionIfExists(SSPConnectionName);
                }
            }
            // dt is null when there are no SSP connection strings or when no batch produced a
            // query.
            return dt;
        }

        /// <summary>
        /// Each date is parsed on its own. A null string or one that cannot be parsed becomes
        /// DateTime.MinValue for that end only, and no exception is thrown.
        /// </summary>
        private static void ParseInputDates(string StartDate, string EndDate, ref DateTime asOfDateStart, ref DateTime asOfDateEnd)
        {
            if (!DateTime.TryParse(StartDate, out asOfDateStart))
            {
                asOfDateStart = DateTime.MinValue;
            }
            if (!DateTime.TryParse(EndDate, out asOfDateEnd))
            {
                asOfDateEnd = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The site-level version of GetSiteCollectionsByActivity. It differs in four ways: dates
        /// are parsed with ParseInputDates, so bad input gives MinValue instead of throwing;
        /// RequestedSiteDefinition is passed to the SQL builder; there is no farm-clause removal;
        /// and results are built with BuildSiteTable.
        /// </summary>
        private static DataTable GetSitesByActivity(bool isTopActivity, string StartDate, string EndDate, int iTop, decimal activityThreshold, string RequestedSiteDefinition, string UrlFilter, List<PTTreeNode> selection,
            HttpContext context, int maxListCount, string currentRptUser)
        {
            DataTable dt = null;
            string SSPConnectionName = "SSPConnectionForActivity";
            WebDataManager dbMan = new WebDataManager();

            DateTime asOfDateStart = DateTime.Now; DateTime asOfDateEnd = DateTime.Now;
            Dictionary<string, string> SSPConnectionStrings = galsaRio.Logic.SPAccess.GetAllSSPConnectionStrings((CommonProcessing.VersionCompatible.VersionNumber > SPVersion.SPV14));
            ParseInputDates(StartDate, EndDate, ref asOfDateStart, ref asOfDateEnd);

            List<Guid> currentLookupTable = new List<Guid>();

            bool noResults = false;
            string ANLcurrentSql = "";
            string hitsSQL = "";
            string currentSql = "";

            foreach (string sspName in SSPConnectionStrings.Keys)
            {
                noResults = false;
                // The lookup list and noResults are reset for each SSP, so every connection starts
                // its batches from scratch.
                currentLookupTable.Clear();
                string sspConnectionString = SSPConnectionStrings[sspName];

                // The same has rule as in GetSiteCollectionsByActivity applies: SPV14 or later and
                // an SSP name that does not start with "1".
                bool has = (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14 && sspName.StartsWith("1") != true);
                try
                {
                    dbMan.OpenConnection(SSPConnectionName, sspConnectionString);
                    while (noResults == false)
                    {
                        if (has == false)
                        {
                            // On this path, ANLcurrentSql is always reassigned, so currentCommand
                            // below never reuses a previous SSP's text.
                            ANLcurrentSql = GetHitsSql(
                                GetSiteSqlBySelection(true, isTopActivity, asOfDateStart, asOfDateEnd, iTop, activityThreshold, RequestedSiteDefinition, UrlFilter,
                                    selection, context, dbMan, maxListCount, currentRptUser, SSPConnectionName, true, ref currentLookupTable, ref noResults), isTopActivity, iTop, dbMan);
                        }
                        else
                        {
                            currentSql = GetSiteSqlBySelection(true, isTopActivity, asOfDateStart, asOfDateEnd, iTop, activityThreshold, RequestedSiteDefinition, UrlFilter,
                                    selection, context, dbMan, maxListCount, currentRptUser, SSPConnectionName, false, ref currentLookupTable, ref noResults);

                            if (SPVersion.Version >= SPVersion.SPV15)
                            {
                                hitsSQL = currentSql; // version 15 does not need additional top row select
                            }
                            else
                            {
                                hitsSQL = GetHitsSql(currentSql, isTopActivity, iTop, dbMan);
                            }

                        }
                        if (noResults == false)
                        {
                            string currentCommand = ANLcurrentSql;
                            // From SPV14 on, the partition list or hitsSQL replaces the ANL
                            // command; below SPV14, the GetHitsSql-wrapped text runs as built.
                            if (CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14)
                            {
                                if (has == false)
                                {
                                    currentCommand = currentCommand.Replace("@PartitionIds", ReportsCommon.getPartionsList(asOfDateStart, asOfDateEnd.AddDays(1), dbMan, SSPConnectionName));
                                }
                                else
                                {
                                    currentCommand = hitsSQL;
                                }
                            }
                            // As with site collections, the first result is copied, and later
                            // results are merged into the running top-N or bottom-N table by Hits.
                            DataTable result = BuildSiteTable(true, string.Empty, SSPConnectionName, dbMan, currentCommand,
                                iTop, activityThreshold, isTopActivity, asOfDateStart, asOfDateEnd);
                            if (dt == null)
                            {
                                dt = result.Copy();
                            }
                            else
                            {
                                string sortColumnName = "Hits";
                                // here there should be no zero activity sites
                                MergeDataTable(result, sortColumnName, iTop, isTopActivity, ref dt);
                            }
                        }
                    }
                }
                finally
                {
                    // Closing in finally lets the next SSP reopen the same connection name even
                    // after a failed query.
                    dbMan.CloseConnectionIfExists(SSPConnectionName);
                }
            }
            // Returns null when no connection string produced a query.
            return dt;
        }
        #endregion
    }
}
