/*
 * Builds change-log report rows for one web or a whole site collection.
 * ProcessSiteCollectionReport opens the content database under the "CHANGELOG" name, which
 * GetChangeLog later reads to enrich changes by id. ProcessWebReports passes each web to
 * GetChangeLog, which queries changes between the traversal's start and end dates, keeps those the
 * user may see, and writes one row per change, renewing the row after the first. The URL,
 * event-type and action filters work by blanking Event, which isRowValuable then reports as not
 * valuable. PostProcessReportData cleans the login names in ModifiedBy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore.CPObjects.Classic;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;
using galsaRio.Reports;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Change-log report operation; it works through the shared Traverse state (trv) supplied by
    /// OperationBase.
    /// </summary>
    public class ChangeLogOperation : OperationBase
    {
        /// <summary>
        /// Turns on the base class's date parameter, date range and row renewal options;
        /// GetChangeLog reads both trv.asOfDate and trv.asOfDateEnd.
        /// </summary>
        public ChangeLogOperation()
            : base()
        {
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
            RenewRowInAddChildSites = true;
        }

        /// <summary>
        /// A row counts only when Event is non-empty. GetChangeLog blanks Event to filter a change
        /// out, so this check is what drops those rows.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return (Common.xc2string(workRow["Event"]) != "");
        }

        /// <summary>
        /// Keeps auxiliary entries 2 and 3 as a two-item list. GetChangeLog reads trv.lstAux in the
        /// same order: index 0 holds the event types and index 1 the URL filter. The array needs at
        /// least four entries, or the indexing throws.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // the type of event and the URL are passed in the auxilliary parameters
            // auxilliary[2] - events list
            // auxilliary[3] - URL
            return new List<string> {
                Common.xc2string(sAuxilliary[2]),
                Common.xc2string(sAuxilliary[3])
            };
        }

        // open the content database of this site collection
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // Failing to open the database is fatal for this site collection, and the exception
            // message carries its URL.
            if (!SPAccess.OpenContenDatabase("CHANGELOG", spSiteColl, trv.DBManager))
            {
                throw new Exception("Cannot access content database for " + spSiteColl.Url);
            }
            // Returns false whenever the database opens.
            return false;
        }

        // get the change log of this web
        public override void ProcessWebReports(ref DataRow workRow, IxcCPWeb spweb, bool include, ref bool blnContinue)
        {
            // True only for an included root web while children are included. A root web with
            // include=true and blnIncludeChildren=true qualifies; a subweb never does.
            var isSC = (include && spweb.IsRootWeb && trv.blnIncludeChildren);
            // Site-collection admins and users with either report-security override skip per-web
            // permission checks. Only they get the single site-scoped query.
            var skipRSChecks = (trv.isUserSCAdmin || trv.oUser.isReportSecurityOverride || trv.oUser.isRSOverrideWithPermChecked);
            // Non-admins get the root web's own changes at web scope; the traversal then visits
            // the child webs.
            GetChangeLog(spweb, isSC && skipRSChecks, ref workRow, trv);

            // On Site Collection level - grab SC data and go no further
            if (isSC && skipRSChecks)
            {
                // The site-scoped query already covered every web in the collection, so descending
                // into child webs would repeat rows.
                blnContinue = false;
            }
        }

        /// <summary>
        /// Writes the changes into rows of the traversal's table, starting with the given row. On
        /// return, workRow is the last row written, so the caller continues from there. When
        /// getSCdata is true and the web is the root, it reads the whole site collection at WEB
        /// level; otherwise it reads this web at ITEM level.
        /// </summary>
        public static void GetChangeLog(IxcCPWeb web, bool getSCdata, ref DataRow workRow, Traverse trv)
        {
            // currentRow moves forward as rows are renewed. It is copied back to workRow after the
            // elevated block, even when that block returns early.
            DataRow currentRow = workRow;
            xcCPAlertsMgrData actionData = trv.ActionData as xcCPAlertsMgrData;
            // Action mode is on when the traversal carries alerts-manager data. It switches the
            // query flags and replaces the URL and event-type filters with a web-change-only
            // filter.
            bool isAction = (actionData != null);
            xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    // The first change fills the incoming row; every later change gets a renewed
                    // row.
                    bool firstRun = false;

                    SPChangeCollection.CollectionScope scope = SPChangeCollection.CollectionScope.Web;
                    Guid guid = web.ID;
                    IxcCPSite spsite = web.Site;

                    // Site scope queries by the site collection's id and renews rows at WEB level
                    // instead of ITEM.
                    bool isSiteScope = getSCdata && web.IsRootWeb;
                    SPLevel theLevel = SPLevel.ITEM;
                    if (isSiteScope)
                    {
                        scope = SPChangeCollection.CollectionScope.Site;
                        guid = web.Site.ID;
                        theLevel = SPLevel.WEB;
                    }

                    DateTime useDateStart = trv.asOfDate;
                    // Moves the start forward when it falls before the retained log. For example,
                    // with 60 days of retention the limit is today's midnight minus 60 days plus
                    // one minute, and any earlier asOfDate is raised to that limit.
                    if (spsite.WebApplication.ChangeLogExpirationEnabled)
                    {
                        DateTime oChangeLogEnt = DateTime.Today;
                        oChangeLogEnt = oChangeLogEnt.AddDays(-1 * spsite.WebApplication.ChangeLogRetentionPeriod.Days);
                        // Need to add minutes as on v10 filter is not using the same rounding !
                        DateTime oChangeLogEntplus = oChangeLogEnt.AddMinutes(1);
                        if (trv.asOfDate < oChangeLogEntplus)
                        {
                            useDateStart = oChangeLogEntplus;
                        }
                    }

                    // Change times are compared in UTC below, so both bounds are converted.
                    useDateStart = useDateStart.ToUniversalTime();
                    DateTime useDateEnd = trv.asOfDateEnd.ToUniversalTime();

                    IxcCPChangeCollection changes = null;

                    // Membership-group and role-assignment changes are left out except in action
                    // mode, which can ask for role assignments.
                    bool excludeMembershipGroups = !isAction;
                    bool excludeRoleAssignments = !isAction;

                    IxcCPChangeQuery query = web.GetChangeQuery(excludeMembershipGroups, excludeRoleAssignments);
                    // Tokens made from the two dates bound the query at the chosen scope and id.
                    IxcCPChangeToken startToken = query.GetChangeToken(scope, guid, useDateStart);
                    IxcCPChangeToken endToken = query.GetChangeToken(scope, guid, useDateEnd);

                    query.ChangeTokenStart = startToken;
                    query.ChangeTokenEnd = endToken;

                    try
                    {
                        // Action queries always run at site-collection level, always include web
                        // changes, and add item creation or permission changes only for the alert
                        // types requested.
                        if (isAction)
                        {
                            if (actionData.EventTypes.Contains(xcAlertType.AddContent))
                            {
                                query.Add = true;
                            }
                            if (actionData.EventTypes.Contains(xcAlertType.UserPermModifications))
                            {
                                query.RoleAssignmentAdd = true;
                                query.List = true;
                                query.Item = true;
                            }
                            query.Web = true;
                            changes = web.Site.GetChanges(query);
                        }
                        else
                        {
                            if (isSiteScope)
                            {
                                changes = web.Site.GetChanges(query);
                            }
                            else
                            {
                                changes = web.GetChanges(query);
                            }
                        }
                    }
                    catch (SPException ex)
                    {
                        // For this error code alone, the query is retried from the web's creation
                        // date with no end token. Before SPV14 the start token is null. The retry
                        // picks the same site or web target as the first attempt, and the date
                        // window is still applied when the results are filtered.
                        if (ex.ErrorCode == -2130575172) // change token start is too old
                        {
                            IxcCPChangeToken webChangeStartToken = web.GetChangeQuery(excludeMembershipGroups, excludeRoleAssignments).GetChangeToken(scope, guid, web.Created);
                            query.ChangeTokenStart = VersionCompatible.VersionNumber < Belvovan.SPAccessCore.SPVersion.SPV14 ? null : webChangeStartToken;
                            query.ChangeTokenEnd = null;
                            if (isAction)
                            {
                                changes = web.Site.GetChanges(query);
                            }
                            else
                            {
                                if (isSiteScope)
                                {
                                    changes = web.Site.GetChanges(query);
                                }
                                else
                                {
                                    changes = web.GetChanges(query);
                                }
                            }
                        }
                        else
                        {
                            // Any other failure is traced and the method ends without writing
                            // rows; workRow stays as it was.
                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Change Log Exception: " + ex.ToString(), Traverse.TraverseTimingSwitch);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Warning, "Change Log Exception: " + ex.ToString(), Traverse.TraverseTimingSwitch);
                        return;
                    }

                    // With no changes, nothing is written and workRow is returned unchanged.
                    if (changes != null && changes.Count > 0)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Change Log: Site Collection " + spsite.Url + " - got " + changes.Count + " entries", Traverse.TraverseTimingSwitch);

                        List<object> eventTypes = new List<object>();
                        if (!isAction)
                        {
                            // Each selected name is parsed as a server SPChangeType and then as a
                            // client ChangeType, and both nullable values are stored so Contains
                            // can match either enum. If the server parse fails, the client parse
                            // is skipped, except for "DeleteObject", which is added as a client
                            // value. If only the client parse fails, the server value is already
                            // stored.
                            if (trv.lstAux != null && trv.lstAux.Count > 1 && trv.lstAux[0] != "")
                            {
                                foreach (string ev in ReportsCommon.GetListBoxParameters(trv.lstAux[0]))
                                {
                                    // Get results for either server or client object model enumeration.
                                    try
                                    {
                                        eventTypes.Add(Enum.Parse(typeof(SPChangeType), ev) as SPChangeType?);
                                        eventTypes.Add(Enum.Parse(typeof(Microsoft.SharePoint.Client.ChangeType), ev) as Microsoft.SharePoint.Client.ChangeType?);
                                    }
                                    catch
                                    {
                                        // There is a deleteobject change type that is currently only supported in client object model. We know it won't have a matching SPChangeType value
                                        // so no need to trace a warning in this case.
                                        if (ev == "DeleteObject")
                                        {
                                            eventTypes.Add(Enum.Parse(typeof(Microsoft.SharePoint.Client.ChangeType), "DeleteObject") as Microsoft.SharePoint.Client.ChangeType?);
                                        }
                                        else
                                        {
                                            LoggingUtil.WriteTrace(TraceLevel.Warning, "Change Log: failed to process event type parameter " + ev, Traverse.TraverseTimingSwitch);
                                        }
                                    }
                                }
                            }
                        }

                        // The URL filter applies only outside action mode and is compared trimmed
                        // and lower-cased.
                        bool filterByURL = (!isAction && trv.lstAux != null && trv.lstAux.Count > 1 && !String.IsNullOrEmpty(trv.lstAux[1]));
                        string filterUrl = "";
                        if (filterByURL)
                        {
                            filterUrl = trv.lstAux[1].Trim().ToLower();
                        }
                        // Ids of the webs the current user can access, used to drop changes from
                        // other webs.
                        List<string> webIds = ReportsCommon.GetGUIDListOfAccessbleSites(web.Site, trv.sCurrentUser, HttpContext.Current, false);
                        Dictionary<string, IxcCPChange> changeIdToChangeDic;
                        List<IxcCPChange> accessibleChanges;
                        if (changes.CanAccessDB)
                        {
                            // Keeps changes inside the UTC window and keys them by GetKey. Changes
                            // with an empty key are dropped, so on this path they never become
                            // rows.
                            changeIdToChangeDic = changes.Where(c => c.Time <= useDateEnd && c.Time >= useDateStart).Select(c => new KeyValuePair<string, IxcCPChange>(GetKey(c), c)).Where(p => !String.IsNullOrEmpty(p.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                            if (changeIdToChangeDic.Count > 0)
                            {
                                // All keys go to the GET_CHANGE_DATA query as one comma-separated
                                // @ChangeIds value, so there is one database round trip per web or
                                // site collection.
                                Dictionary<string, object> daramsDic = new Dictionary<string, object>
                                {
                                    {
                                        "@ChangeIds", string.Join(",", changeIdToChangeDic.Keys.ToArray()) 
                                    }
                                };
                                CPSqlDataReader changeDetailsReader = trv.DBManager.GetDatareader("CHANGELOG", trv.DBManager.getSQL("SQL_Reports", "GET_CHANGE_DATA", daramsDic));
                                // The inverse of the skip-checks condition in ProcessWebReports.
                                bool restrictedUser = !(trv.isUserSCAdmin || trv.oUser.isReportSecurityOverride || trv.oUser.isRSOverrideWithPermChecked);
                                while (changeDetailsReader.Read())
                                {
                                    string webId = Common.xc2string(changeDetailsReader["WebId"]);
                                    // A row with an empty WebId is kept; otherwise the web must be
                                    // in the list of sites the current user can access. Changes
                                    // whose row is skipped are dropped for users without an
                                    // admin or report-security override.
                                    if (webId == "" || webIds.Contains(webId))
                                    {
                                        string changeId = changeDetailsReader["Id"].ToString();
                                        IxcCPChange change;
                                        // A database row with no matching key is ignored. A
                                        // matched change gets its URL, web id and modifier from
                                        // the database.
                                        if (changeIdToChangeDic.TryGetValue(changeId, out change))
                                        {
                                            change.RecoveredId = changeId;
                                            change.RecoveredWebId = webId;
                                            change.RecoveredUrl = Common.xc2string(changeDetailsReader["ItemFullUrl"]);
                                            change.RecoveredModifiedBy = Common.xc2string(changeDetailsReader["ModifiedBy"]);
                                        }
                                    }
                                    else if (restrictedUser)
                                    {
                                        // A restricted user gets no change from a web they cannot open.
                                        changeIdToChangeDic.Remove(changeDetailsReader["Id"].ToString());
                                    }
                                }
                                changeDetailsReader.Close();
                            }
                            // Ordered by web id so that rows from the same web come out together.
                            // Changes with no accessible database row keep an empty RecoveredWebId
                            // and sort first.
                            accessibleChanges = changeIdToChangeDic.Select(d => d.Value).OrderBy(x => x.RecoveredWebId).ToList();
                        }
                        else
                        {
                            // Without database access, only the time window is applied: there is
                            // no per-web access filtering and no database details.
                            accessibleChanges = changes.Where(c => c.Time <= useDateEnd && c.Time >= useDateStart).ToList();
                        }

                        // Localized event names for the current culture, keyed by change-type
                        // name; a name not in this dictionary is shown raw.
                        Dictionary<String, string> ETypeDict = ReportsCommon.GetEventTypeDictionary<SPChangeType>(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());

                        foreach (var change in accessibleChanges)
                        {
                            string sWebGuid = String.Empty;
                            IxcCPWeb changeWeb = null;

                            // Once the traversal reports too many rows, the remaining changes are
                            // skipped without writing anything.
                            if (!trv.TooManyRows)
                            {
                                // At site scope no web is known yet, so each change looks up its
                                // own web below.
                                changeWeb = (getSCdata ? null : web);
                                if (!firstRun)
                                {
                                    firstRun = true;
                                }
                                else
                                {
                                    // RenewRow is given the current row and theLevel, which is WEB
                                    // for site scope and ITEM otherwise.
                                    currentRow = trv.RenewRow(currentRow, theLevel);
                                }

                                currentRow["URL"] = String.IsNullOrEmpty(change.RecoveredUrl)
                                    ? xcAdminResources.None
                                    : change.RecoveredUrl;

                                currentRow["ModifiedBy"] = String.IsNullOrEmpty(change.RecoveredModifiedBy)
                                    ? xcAdminResources.None
                                    : change.RecoveredModifiedBy;

                                currentRow["EventTime"] = change.Time.ToLocalTime();

                                String eType = change.ChangeType.ToString();
                                if (ETypeDict.ContainsKey(eType))
                                {
                                    currentRow["Event"] = ETypeDict[eType];
                                }
                                else
                                {
                                    currentRow["Event"] = eType;
                                }

                                // Keeps the event text before any filter below blanks Event.
                                Traverse.SetData(currentRow, "EventRaw", currentRow["Event"].ToString());

                                // Both columns start with the change's text, and PopulateChanges
                                // runs after these assignments.
                                currentRow["Description"] = change.ToString();
                                currentRow["Object"] = change.ToString();

                                if (!string.IsNullOrEmpty(change.RecoveredWebId))
                                {
                                    sWebGuid = change.RecoveredWebId;
                                }

                                // At site scope, a change with a known web id opens that web to
                                // fill WEBURL, WEBGUID and the WEB display name. If the lookup
                                // throws, WEB is marked as deleted and changeWeb falls back to the
                                // shared web.
                                if (getSCdata && !String.IsNullOrEmpty(sWebGuid))
                                {
                                    if (changeWeb == null || changeWeb.ID.ToString() != sWebGuid)
                                    {
                                        if (changeWeb != null)
                                        {
                                            changeWeb.Dispose();
                                        }
                                        if (!String.IsNullOrEmpty(sWebGuid))
                                        {
                                            try
                                            {
                                                changeWeb = spsite.GetWeb(new Guid(sWebGuid));
                                                Traverse.SetData(currentRow, "WEBURL", changeWeb.Url);
                                                Traverse.SetData(currentRow, "WEBGUID", sWebGuid);
                                                currentRow["WEB"] = Common.GetDisplayName(changeWeb, false);
                                            }
                                            catch
                                            {
                                                currentRow["WEB"] = "Web site deleted";
                                            }
                                        }
                                    }
                                }

                                // The shared web is used as a fallback only for PopulateChanges;
                                // it is never disposed below.
                                if (changeWeb == null)
                                {
                                    changeWeb = web;
                                }

                                change.PopulateChanges(currentRow, spsite, changeWeb);
                                // Stores the Description cell in its string form after
                                // PopulateChanges.
                                currentRow["Description"] = currentRow["Description"].ToString();

                                if (isAction)
                                {
                                    // In action mode only web-level changes keep their Event.
                                    if (!(change is IxcCPChangeWeb))
                                    {
                                        currentRow["Event"] = "";
                                    }
                                }
                                else
                                {
                                    // filter on URL
                                    if (filterByURL && !ReportsCommon.CompareURLs(Common.xc2string(currentRow["URL"]).Trim().ToLower(), filterUrl))
                                    {
                                        currentRow["Event"] = "";
                                    }

                                    // filter out some events if applicable
                                    if (eventTypes.Count > 0 && !eventTypes.Contains(change.ChangeType))
                                    {
                                        currentRow["Event"] = "";
                                    }
                                }
                            }

                            // Disposes only webs opened for this change at site scope; the shared
                            // web passed in is never disposed here.
                            if (getSCdata && changeWeb != null && changeWeb != web)
                            {
                                changeWeb.Dispose();
                            }
                        }
                    }
                });
            workRow = currentRow;
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            // Cleans the login names in the ModifiedBy column across the whole result table.
            UserNameCleaner.CleanLoginNames(ref dt, new List<string>() { "ModifiedBy" }, false);
        }

        /// <summary>
        /// Reads the change's id from element 1 of a non-public m_row array on the underlying
        /// SharePoint object. The key is compared against the Id column of the database rows. It
        /// returns an empty string for non-CPChange instances, when the field is missing, or when
        /// the field is null, and the caller drops those changes.
        /// </summary>
        private static string GetKey(IxcCPChange change)
        {
            CPChange cpChange = change as CPChange;
            if (cpChange != null)
            {
                object baseChange = cpChange.GetSharePointObject();
                System.Reflection.MemberInfo[] info = baseChange.GetType().GetMember("m_row", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                if (info != null && info.Length > 0 && info[0] is System.Reflection.FieldInfo)
                {
                    object[] changeProperties = ((info[0] as System.Reflection.FieldInfo).GetValue(baseChange) as object[]);
                    if (changeProperties != null)
                    {
                        return changeProperties[1].ToString();
                    }
                }
            }
            return string.Empty;
        }
    }
}
