/*
 * Builds a report of each user's social activity (ratings, comments, tags and status-message
 * changes) within a date window, limited to the part of the farm the traversal selected.
 * ProcessAuxilliary runs first: it parses the parameter array into the feature choices, the detail
 * flag, the by-item flag and an optional login list. ProcessSiteCollectionReport is then called
 * once per site collection. It finds the user profile application name and queues users, either
 * from the login list or from every web's users. For each queued user it calls the per-feature
 * methods, which write rows through PopulateRowWithTraverseDetails and add to running totals. The
 * set of processed users and the totals persist across site collections, and PostProcessReportData
 * finally appends one summary row built from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.Office.Server.SocialData;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Newtonsoft.Json;
using galsaRio.Logic;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Instance fields are not reset between calls, so totals, the processed-user map and the web
    /// GUID cache keep growing across every site collection this instance handles.
    /// </summary>
    public class SocialActivityAnalysisOperation : OperationBase
    {
        /// <summary>
        /// Running totals, summed over every site collection, that are only written out in the
        /// summary row by PostProcessReportData. Items count here when their URL is within scope,
        /// even if no detail row is written for them.
        /// </summary>
        private long totalRatingsCount;
        private long totalCommentsCount;
        private long totalTagsCount;
        private long totalStatusMessageCount;
        /// <summary>
        /// Set from parameter index 5. When false, no rating, comment, tag or status-message rows
        /// are written, but the totals are still counted.
        /// </summary>
        private bool includeDetails;
        /// <summary>
        /// Set from parameter index 7. When true, status messages are skipped entirely, because
        /// they have no item URL to report against.
        /// </summary>
        private bool isReportByItem = false;
        /// <summary>
        /// Filled by ProcessAuxilliary with "RATINGS", "COMMENTS", "TAGS" and/or "STATUSMESSAGE".
        /// If it stays empty, users are still queued and marked processed, but no activity is
        /// gathered for them.
        /// </summary>
        private List<string> featureChoices = new List<string>();

        /// <summary>
        /// Reassigned from trv.lstAux on each site collection. A null list means every user of
        /// every web is enumerated. An empty list means no user is processed.
        /// </summary>
        private List<string> UsersFromParameter = new List<string>();
        /// <summary>
        /// Queue for the current site collection, keyed by lower-cased login. The value lists the
        /// user profile application names the user is queued under. It is cleared at the end of
        /// every site collection.
        /// </summary>
        private Dictionary<string, List<string>> UsersNotProcessed = new Dictionary<string, List<string>>();
        /// <summary>
        /// Survives across site collections and maps each login to the profile application names it
        /// has already been processed under. Its key count becomes USERSCOUNT, so a login processed
        /// under two applications still counts once.
        /// </summary>
        private Dictionary<string, List<string>> UsersAlreadyProcessed = new Dictionary<string, List<string>>();
        /// <summary>
        /// Lazily filled cache of web GUID strings, covering selected webs whose selection includes
        /// child webs, plus those children. IsWebWithinScope uses it for membership tests.
        /// </summary>
        private List<string> parentAndChildWebGuidsInSelection = new List<string>();
        /// <summary>
        /// Name of the user profile service proxy for the current site collection's web
        /// application. It pairs each login with an application in both user dictionaries, and it
        /// keeps its last value between site collections.
        /// </summary>
        private string defaultUPAName = string.Empty;
        /// <summary>
        /// Looked up by web application id before the proxy scan. When an entry exists for the id,
        /// the scan is skipped.
        /// </summary>
        private Dictionary<Guid, string> defaultUPAForWAP = new Dictionary<Guid, string>();

        /// <summary>
        /// Static switch that every trace call in this class passes, shared by all instances.
        /// </summary>
        public static System.Diagnostics.TraceSwitch SocialSwitch = new System.Diagnostics.TraceSwitch("SocialActivityAnalysisSwitch", "SocialAA");
        
        public SocialActivityAnalysisOperation()
        {
            // Both flags enable date handling in the base operation. The Get methods below filter
            // on the resulting trv.asOfDate and trv.asOfDateEnd.
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
        }

        /// <summary>
        /// Returns true on every path, including failures, which are logged instead of propagated.
        /// Only a failure to create the profile manager also sets trv.bTraversedWithErrors.
        /// </summary>
        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // trv.lstAux may already have been filled by ApplyProfilePropertiesFilter with the
            // users whose profile property matched.
            UsersFromParameter = trv.lstAux;
            UserProfileManager upManager = null;
            UserProfile userProfile = null;
            trv.isAction = false;
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Processing Site Collection: " + Common.GetDisplayName(spSiteColl, false), SocialSwitch);
            try
            {
                // This one context serves the profile manager and all three social data managers
                // used for this site collection.
                SPServiceContext context = SPServiceContext.GetContext(spSiteColl);
                if (defaultUPAForWAP != null)
                {
                    if (!defaultUPAForWAP.ContainsKey(spSiteColl.WebApplication.Id))
                    {
                        // Scans the web application's default proxies for a type whose name
                        // contains "UserProfileApplicationProxy". If more than one matches, the
                        // last one's name is kept.
                        foreach (object proxy in spSiteColl.WebApplication.ServiceApplicationProxyGroup.DefaultProxies)
                        {
                            if (proxy.GetType().Name.Contains("UserProfileApplicationProxy"))
                            {
                                defaultUPAName = ((Microsoft.SharePoint.Administration.SPPersistedObject)proxy).Name;
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The proxy type name is: " + proxy.GetType().Name + " The default UPA name is: " + defaultUPAName, SocialSwitch);
                            }
                        }
                        
                    }

                    else
                    {
                        defaultUPAName = (string.IsNullOrEmpty(defaultUPAForWAP[spSiteColl.WebApplication.Id])) ?
                                    defaultUPAForWAP[spSiteColl.WebApplication.Id] : "Dummy name for User Profile Application";
                    }
                }

                try
                {
                    // No user can be processed without the profile manager, so the whole site
                    // collection is abandoned here after flagging the traversal as having errors.
                    upManager = new UserProfileManager(context);
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Social Activity Analysis: User profile manager couldn't be instantiated. Please try running the report again.: " + e.ToString(), SocialSwitch, 600);
                    trv.bTraversedWithErrors = true;
                    return true;
                }

                // With no explicit login list, every web in the site collection is visited. Each
                // SPWeb from AllWebs is disposed in the finally block, so one failing web does not
                // stop the others.
                if (UsersFromParameter == null)
                {
                    foreach (SPWeb spWeb in spSiteColl.AllWebs)
                    {
                        try
                        {
                            // May return null, in which case usersCount is 0 and the inner loop
                            // does nothing.
                            List<SPUser> allUsers = VersionCompatible.GetAllUsersInSPWeb(spWeb);
                            int usersCount = allUsers != null ? allUsers.Count : 0;
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1: Checking if web.AllUsers+SiteUsers is null is it? => It is " + (allUsers == null ? "null" : "not null Number of users in AllUsersList=" + usersCount), SocialSwitch);
                            
                            try
                            {
                                for (int allUserIterator = 0; allUserIterator < usersCount; ++allUserIterator)
                                {
                                    SPUser spUser = null;
                                    // A failure to read one entry is logged and leaves spUser
                                    // null, so only that entry is skipped.
                                    try {
                                        spUser = allUsers[allUserIterator];
                                    } catch {
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1: Couldnt get this user.", SocialSwitch);
                                    }

                                    if (spUser != null)
                                    {
                                        string userLoginName = string.Empty;

                                        // On claims-enabled web applications the de-claimed name
                                        // is preferred, falling back to the raw login name when it
                                        // is empty. Either way the result is lower-cased, so the
                                        // same account seen in several webs collapses into one
                                        // dictionary key.
                                        if (SPAccess14C.IsClaimsEnabled(spWeb.Site.WebApplication))
                                        {
                                            string name = CoreSPCompatible.DeClaimName(spWeb, spUser);

                                            userLoginName = !string.IsNullOrEmpty(name) ? name.ToLower() : (spUser.LoginName != null ? spUser.LoginName.ToLower() : "");
                                        }
                                        else
                                        {
                                            userLoginName = spUser.LoginName != null ? spUser.LoginName.ToLower() : "";
                                        }

                                        AddNotProcessedUsersToDict(userLoginName);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1: Error exc: " + ex.ToString(), SocialSwitch, 601);
                            }
                            
                        }
                        catch (Exception e) {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Path1: Exception while enlisting all users: " + e.ToString(), SocialSwitch);
                        }
                        finally
                        {
                            if (spWeb != null)
                            {
                                spWeb.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    foreach (string user in UsersFromParameter)
                    {
                        // Logins from the parameter are lower-cased again because this list may
                        // also come from the profile property filter.
                        AddNotProcessedUsersToDict(user.ToLower());
                    }
                }

                // Each queued user is looked up by login. If the lookup throws, the user is only
                // logged, is not marked processed and is left out of USERSCOUNT.
                foreach (string user in UsersNotProcessed.Keys)
                {
                    try
                    {
                        userProfile = upManager.GetUserProfile(user);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetUserProfile did not throw any error.", SocialSwitch);
                        var tempContext = System.Web.HttpContext.Current;
                        // HttpContext.Current is set to null while the social data managers run
                        // and is put back from tempContext afterwards.
                        HttpContext.Current = null;

                        if (context != null && userProfile != null)
                        {
                            if (featureChoices.Contains("RATINGS"))
                            {
                                GetAllRatingsForUserInTimeFrame(userProfile, context, ref workRow);
                            }
                            if (featureChoices.Contains("COMMENTS"))
                            {
                                GetAllCommentsForUserInTimeFrame(userProfile, context, ref workRow);
                            }
                            if (featureChoices.Contains("TAGS"))
                            {
                                GetAllTagsForUserInTimeFrame(userProfile, context, ref workRow);
                            }
                            // In by-item mode status messages are left out, since they are tied to
                            // a profile rather than a list item.
                            if (!isReportByItem && featureChoices.Contains("STATUSMESSAGE"))
                            {
                                GetAllStatusMessagesForUserInTimeFrame(userProfile, context, ref workRow);
                            }
                        }
                        HttpContext.Current = tempContext;
                        // The user is marked processed for the current profile application even
                        // when the profile came back null, so later site collections served by the
                        // same application skip the user.
                        AddProcessedUsersToDict(user);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Just finished processing user successfully: " + user, SocialSwitch);
                    }
                    catch (Exception e)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Failed to get the data for User (so not included in the count): " + user + e.ToString(), SocialSwitch);
                    }
                }

                // Only the per-site-collection queue is emptied. UsersAlreadyProcessed is kept so
                // that work is not repeated in later site collections.
                UsersNotProcessed.Clear();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "------------Process Finished for Site Collection : " + spSiteColl.RootWeb.Name + " -------------------" + UsersNotProcessed.Count, SocialSwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "ProcessSiteCollectionReport: An outer level exception has been caught: " + ex.ToString(), SocialSwitch, 602);
            }
            return true;
        }

        private void AddNotProcessedUsersToDict(string loginName)
        {
            if (!String.IsNullOrEmpty(loginName) && !IsUserAlreadyProcessedForUPA(loginName, defaultUPAName))
            {
                if (UsersNotProcessed.ContainsKey(loginName))
                {
                    if (!UsersNotProcessed[loginName].Contains(defaultUPAName) && !(loginName == @"sharepoint\system" || loginName == @"nt authority\local service" || loginName == @"nt authority\authenticated users"))
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1*: Adding user to not processed list : " + loginName, SocialSwitch);
                        UsersNotProcessed[loginName].Add(defaultUPAName);
                    }
                }
                else
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1*: Adding user to not processed list : " + loginName, SocialSwitch);
                    UsersNotProcessed.Add(loginName, new List<string> { defaultUPAName});
                }
            }
        }

        /// <summary>
        /// Records that the login was processed under the current application. A repeat of the same
        /// login and application pair is only logged, so no list ever holds an application name
        /// twice.
        /// </summary>
        private void AddProcessedUsersToDict(string loginName)
        {
            if (!String.IsNullOrEmpty(loginName))
            {
                if (UsersAlreadyProcessed.ContainsKey(loginName))
                {
                    if (!UsersAlreadyProcessed[loginName].Contains(defaultUPAName))
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1**: Adding user to processed list : " + loginName, SocialSwitch);
                        UsersAlreadyProcessed[loginName].Add(defaultUPAName);
                    }
                    else
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User sneaked in and has been processed twice: " + loginName, SocialSwitch);
                    }
                }
                else
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Path1**: Adding user to processed list : " + loginName, SocialSwitch);
                    UsersAlreadyProcessed.Add(loginName, new List<string> { defaultUPAName});
                }
            }
        }

        /// <summary>
        /// Returns true only when the login's list contains a name equal to defaultUPA under
        /// ordinal string equality. An unknown login returns false.
        /// </summary>
        private bool IsUserAlreadyProcessedForUPA(string loginName, string defaultUPA)
        {
            if (UsersAlreadyProcessed.ContainsKey(loginName))
            {
                foreach (string upa in UsersAlreadyProcessed[loginName])
                {
                    if (upa == defaultUPA)
                        return true;
                }
            }
            return false;
        }

        // Extra auxilliary elements parsing
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Parameter layout: index 2 holds the semicolon-separated logins, 3 the profile
            // property name, 4 its value, 5 the detail flag, 6 the feature codes and 7 the by-item
            // flag. Indexes 5 and 7 go through bool.Parse, which throws on text other than true or
            // false.
            if (sAuxilliary.Length > 3)
                userProfilePropertyName = CoreCommon.xc2string(sAuxilliary[3]);

            if (sAuxilliary.Length > 4)
                userProfilePropertyValue = CoreCommon.xc2string(sAuxilliary[4]);

            if (sAuxilliary.Length > 5)
                includeDetails = bool.Parse(CoreCommon.xc2string(sAuxilliary[5]));
            
            // Parse Feature selections
            if (sAuxilliary.Length > 6 && !string.IsNullOrEmpty(sAuxilliary[6].ToString()))
            {
                // "All" is compared against the raw value, without xc2string, and selects all four
                // features.
                if (sAuxilliary[6] == "All")
                {
                    featureChoices.Add("RATINGS");
                    featureChoices.Add("COMMENTS");
                    featureChoices.Add("TAGS");
                    featureChoices.Add("STATUSMESSAGE");
                }
                else {
                    // The codes RT, CM, TG and SM are matched exactly and case-sensitively, and
                    // parts are not trimmed, so in "RT, CM" only RT matches. Unknown codes are
                    // ignored.
                    string[] selectedFeatures = CoreCommon.xc2string(sAuxilliary[6]).Split(',');
                    foreach (string selectedFeature in selectedFeatures)
                    {
                        if (selectedFeature == "RT")
                            featureChoices.Add("RATINGS");
                        if (selectedFeature == "CM")
                            featureChoices.Add("COMMENTS");
                        if (selectedFeature == "TG")
                            featureChoices.Add("TAGS");
                        if (selectedFeature == "SM")
                            featureChoices.Add("STATUSMESSAGE");

                    }
                }
            }

            if (sAuxilliary.Length > 7)
                isReportByItem = bool.Parse(CoreCommon.xc2string(sAuxilliary[7]));

            // Index 2 is read without a length check, so callers must pass at least three
            // elements. "a;B;" yields "a", "b" and an empty string, and AddNotProcessedUsersToDict
            // later ignores the empty entry. Null is returned when no logins were given.
            if (sAuxilliary[2] != null && sAuxilliary[2] != "")
            {
                List<string> auxLogins = null;
                auxLogins = new List<string>();
                auxLogins.AddRange(sAuxilliary[2].ToLower().Split(new char[] { ';' }));
                return auxLogins;
            }
            return null;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // A row counts as valuable only when its USERNAME column holds a non-empty string.
            return Common.xc2string(workRow["USERNAME"]) != "" ? true : false;
        }

        //The only way in which we have the ability to add dummy rows is when we override the PostProcessReportData operation.
        public override void PostProcessReportData(ref DataTable dt)
        {
            // The summary row carries the totals accumulated across every site collection and the
            // number of distinct logins processed. All other columns are left at the table's
            // defaults.
            DataRow dr = dt.NewRow();

            dr["COMMENTSCOUNT"] = totalCommentsCount;
            dr["RATINGSCOUNT"] = totalRatingsCount;
            dr["STATUSMESSAGECOUNT"] = totalStatusMessageCount;
            dr["TAGSCOUNT"] = totalTagsCount;
            dr["USERSCOUNT"] = UsersAlreadyProcessed.Keys.Count;

            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Keeps ratings whose last-modified time, converted to local time, lies strictly between
        /// trv.asOfDate and trv.asOfDateEnd, so a rating made exactly at either bound is excluded.
        /// Any exception stops processing of this user's remaining ratings and is only logged.
        /// </summary>
        private void GetAllRatingsForUserInTimeFrame(UserProfile userProfile, SPServiceContext context, ref DataRow workRow)
        {
            try
            {
                SocialRatingManager ratingManager = new SocialRatingManager(context);
                foreach (SocialRating rating in ratingManager.GetRatings(userProfile))
                {
                    if (TimeZone.CurrentTimeZone.ToLocalTime(rating.LastModifiedTime) < trv.asOfDateEnd &&
                        TimeZone.CurrentTimeZone.ToLocalTime(rating.LastModifiedTime) > trv.asOfDate)
                    {
                        bool isUrlWithinScope;
                        // The ref parameter may replace workRow with a fresh row. The call returns
                        // true only when details were requested and the access check passed, so
                        // only then is there a filled row to add.
                        if (PopulateRowWithTraverseDetails(ref workRow, rating.Url.ToString(), out isUrlWithinScope))
                        {
                            workRow["DISPLAYNAME"] = userProfile.DisplayName;
                            workRow["USERNAME"] = userProfile["AccountName"].Value.ToString();
                            workRow["FEATURETYPE"] = "RATINGS";
                            workRow["FEATUREVALUE"] = rating.Rating;
                            workRow["DOCNAME"] = rating.Title;
                            workRow["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(rating.LastModifiedTime);
                            // Each row added here came from a new RenewRowSimple call inside
                            // PopulateRowWithTraverseDetails, so later iterations never overwrite
                            // a row already in the table.
                            workRow.Table.Rows.Add(workRow);
                        }
                        // Counting depends only on scope and not on whether a row was written.
                        // With includeDetails false, the total still grows while no rows appear.
                        if (isUrlWithinScope)
                        {
                            totalRatingsCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetAllRatingsForUserInTimeFrame Error for user: " + userProfile.DisplayName + " " + ex.ToString(), SocialSwitch);
            }
        }
        
        /// <summary>
        /// The link demand requires the immediate caller to have full trust.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        private void GetAllTagsForUserInTimeFrame(UserProfile userProfile, SPServiceContext context, ref DataRow workRow)
        {
            try
            {
                SocialTagManager tagManager = new SocialTagManager(context);

                foreach (SocialTag tag in tagManager.GetTags(userProfile))
                {
                    if (TimeZone.CurrentTimeZone.ToLocalTime(tag.LastModifiedTime) < trv.asOfDateEnd &&
                        TimeZone.CurrentTimeZone.ToLocalTime(tag.LastModifiedTime) > trv.asOfDate)
                    {
                        bool isUrlWithinScope;
                        if (PopulateRowWithTraverseDetails(ref workRow, tag.Url.ToString(), out isUrlWithinScope))
                        {
                            workRow["DISPLAYNAME"] = userProfile.DisplayName;
                            workRow["USERNAME"] = userProfile["AccountName"].Value.ToString();
                            workRow["FEATURETYPE"] = "TAGS";
                            // Private tags get a " (P)" suffix, so a private tag with the term
                            // "Budget" shows as "Budget (P)". The same flag is also stored in
                            // ISPRIVATE.
                            workRow["FEATUREVALUE"] = tag.Term.Name + (tag.IsPrivate ? " (P)" : "");
                            workRow["DOCNAME"] = tag.Title;
                            workRow["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(tag.LastModifiedTime);
                            workRow["ISPRIVATE"] = tag.IsPrivate;
                            workRow.Table.Rows.Add(workRow);
                        }
                        if (isUrlWithinScope)
                        {
                            totalTagsCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetAllTagsForUserInTimeFrame Error for user: " + userProfile.DisplayName + " " + ex.ToString(), SocialSwitch);
            }
        }

        /// <summary>
        /// Follows the same pattern as the ratings method: the same local-time window, the same
        /// scope-based counting and the same per-user exception handling.
        /// </summary>
        private void GetAllCommentsForUserInTimeFrame(UserProfile userProfile, SPServiceContext context, ref DataRow workRow)
        {
            try
            {
                SocialCommentManager commentManager = new SocialCommentManager(context);
                foreach (SocialComment comment in commentManager.GetComments(userProfile))
                {
                    if (TimeZone.CurrentTimeZone.ToLocalTime(comment.LastModifiedTime) < trv.asOfDateEnd &&
                        TimeZone.CurrentTimeZone.ToLocalTime(comment.LastModifiedTime) > trv.asOfDate)
                    {
                        bool isUrlWithinScope;
                        if (PopulateRowWithTraverseDetails(ref workRow, comment.Url.ToString(), out isUrlWithinScope))
                        {
                            workRow["DISPLAYNAME"] = userProfile.DisplayName;
                            workRow["USERNAME"] = userProfile["AccountName"].Value.ToString();
                            workRow["FEATURETYPE"] = "COMMENTS";
                            // Tags are stripped before entities are decoded, so an encoded "&lt;"
                            // in the text is not mistaken for markup. For example "<b>a &lt;
                            // b</b>" becomes "a &lt; b" and then "a < b".
                            workRow["FEATUREVALUE"] = HttpUtility.HtmlDecode(StripHTMLTagsCharArray(comment.Comment));
                            workRow["DOCNAME"] = comment.Title;
                            workRow["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(comment.LastModifiedTime);
                            workRow.Table.Rows.Add(workRow);
                        }
                        if (isUrlWithinScope)
                        {
                            totalCommentsCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetAllCommentsForUserInTimeFrame Error for user: " + userProfile.DisplayName + " " + ex.ToString(), SocialSwitch);
            }
        }

        /// <summary>
        /// Status messages come from the profile's change log rather than from a social data
        /// manager. Rows are built directly, with locations taken from the user's personal site.
        /// </summary>
        private void GetAllStatusMessagesForUserInTimeFrame(UserProfile userProfile, SPServiceContext context, ref DataRow workRow)
        {
            try
            {
                // dateOfInterest works out to UtcNow minus (UtcNow minus trv.asOfDate), which is
                // trv.asOfDate to within the ticks between the two clock reads. It serves as the
                // start token of the change query.
                TimeSpan spanSinceAsOfDate = DateTime.UtcNow.Subtract(trv.asOfDate);
                DateTime dateOfInterest = DateTime.UtcNow.Subtract(spanSinceAsOfDate);
                UserProfileChangeQuery statusMessageQuery = new UserProfileChangeQuery(false, true);
                UserProfileChangeToken changeToken = new UserProfileChangeToken(dateOfInterest);
                statusMessageQuery.ChangeTokenStart = changeToken;
                // Restricts the query to single-value property changes, which the cast below
                // expects.
                statusMessageQuery.SingleValueProperty = true;
                foreach (UserProfileChange change in userProfile.GetChanges(statusMessageQuery))
                {
                    UserProfileSingleValueChange singleValueChange = change as UserProfileSingleValueChange;
                    // Only changes to the SPS-StatusNotes profile property whose event time lies
                    // strictly inside the window are considered.
                    if (singleValueChange != null && singleValueChange.ProfileProperty.URI == "urn:schemas-microsoft-com:sharepoint:portal:profile:SPS-StatusNotes" && change.EventTime < trv.asOfDateEnd && change.EventTime > trv.asOfDate)
                    {
                        // A detail row is written only for a non-empty new value when details were
                        // requested. Clearing a status, which gives an empty value, neither writes
                        // a row nor counts.
                        if (!string.IsNullOrEmpty(CoreCommon.xc2string(singleValueChange.NewValue)) && includeDetails)
                        {
                            string spUrl = string.Empty;
                            string siteUrl = string.Empty;
                            string wapName = string.Empty;
                            Guid farmGuid = Guid.Empty;
                            Guid SPSiteGuid = Guid.Empty;
                            Guid SPSiteId = Guid.Empty;
                            Guid WAPGuid = Guid.Empty;
                            string webName = string.Empty;
                            string siteName = string.Empty;

                            try
                            {
                                // Any failure reading the personal site is swallowed and leaves
                                // the locals empty. The fallbacks below then apply: "N/A", the
                                // public profile URL and the farm GUID from SPAccess.
                                using (var site = userProfile.PersonalSite)
                                {
                                    spUrl = site.RootWeb.Url;
                                    siteUrl = site.Url;
                                    SPSiteGuid = site.RootWeb.ID;
                                    SPSiteId = site.ID;
                                    farmGuid = site.WebApplication.Farm.Id;
                                    WAPGuid = site.WebApplication.Id;
                                    wapName = site.WebApplication.Name;
                                    webName = Common.GetDisplayName(site.RootWeb, false);
                                    siteName = Common.GetDisplayName(site, false);
                                }
                            }
                            catch (Exception) { }

                            // A separate row is built so that the caller's workRow is left
                            // unchanged. The new row is added to the same table.
                            DataRow workRowSM = trv.RenewRowSimple(workRow, SPLevel.ITEM);
                            Uri userProfileUrl;
                            if (!string.IsNullOrEmpty(spUrl))
                            {
                                userProfileUrl = new Uri(spUrl);
                            }
                            else
                            {
                                userProfileUrl = userProfile.PublicUrl;
                            }
                            workRowSM["DISPLAYNAME"] = userProfile.DisplayName;
                            workRowSM["USERNAME"] = userProfile["AccountName"].Value.ToString();
                            workRowSM["FEATURETYPE"] = "STATUSMESSAGE";
                            workRowSM["FEATUREVALUE"] = singleValueChange.NewValue;
                            workRowSM["LASTMODIFIED"] = TimeZone.CurrentTimeZone.ToLocalTime(singleValueChange.EventTime);

                            workRowSM["RELATIVEDOCURL"] = userProfileUrl.AbsolutePath;
                            // Status rows point at the profile page, so DOCNAME is fixed to
                            // "person.aspx".
                            workRowSM["DOCNAME"] = "person.aspx";
                            workRowSM["FULLURL"] = userProfileUrl.AbsoluteUri;
                            workRowSM["FARMGUID"] = farmGuid != Guid.Empty ? farmGuid : galsaRio.Logic.SPAccess.getFarmGuid();
                            workRowSM["LISTURL"] = String.Empty;
                            workRowSM["WEBGUID"] = SPSiteGuid;
                            workRowSM["WEBURL"] = !string.IsNullOrEmpty(siteUrl) ? siteUrl : "N/A";

                            workRowSM["WEB"] = !string.IsNullOrEmpty(webName) ? webName : "N/A";
                            workRowSM["SITEGUID"] = SPSiteId;
                            workRowSM["SITEURL"] = !string.IsNullOrEmpty(spUrl) ? spUrl : "N/A";
                            workRowSM["SITE"] = !string.IsNullOrEmpty(siteName) ? siteName : "N/A";
                            workRowSM["WAPGUID"] = WAPGuid;
                            workRowSM["WAP"] = !string.IsNullOrEmpty(wapName) ? wapName : "N/A" ;
                            workRowSM["LISTNAME"] = "None";
                            workRowSM["LISTGUID"] = Guid.Empty;
                            workRow.Table.Rows.Add(workRowSM);
                        }
                        if (!string.IsNullOrEmpty(CoreCommon.xc2string(singleValueChange.NewValue)))
                        {
                            totalStatusMessageCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetAllStatusMessagesForUserInTimeFrame Error for user: " + userProfile.DisplayName + " " + ex.ToString(), SocialSwitch);
            }

        }
        
        /// <summary>
        /// Opens the site and web that own the URL and decides scope first, through the item's list
        /// or the web. Only when details are requested and the current user passes the access check
        /// does it replace dr with a fresh row holding the location columns. If the URL or site
        /// cannot be opened, both outputs stay false.
        /// </summary>
        private bool PopulateRowWithTraverseDetails(ref DataRow dr, string url, out bool isUrlWithinScope)
        {
            isUrlWithinScope = false;
            bool canUserAccessItem = false;
            Uri fullUrl = null;

            try
            {
                fullUrl = new Uri(url);
                using (SPSite site = new SPSite(url))
                {
                     using (SPWeb web = site.OpenWeb())
                     {
                        try
                        {
                            string listName = string.Empty;
                            string listId = string.Empty;
                            string fullListURL = string.Empty;

                            // URLs that are not list items, such as folders or pages, fall through
                            // to the folder and web branch.
                            SPListItem listItem = web.GetListItem(fullUrl.AbsolutePath);

                            if (listItem == null)
                            {
                                SPFolder spFolder = web.GetFolder(fullUrl.AbsolutePath);
                                // Non-item URLs are scoped by their web alone.
                                isUrlWithinScope = IsWebWithinScope(web);
                                if (spFolder != null)
                                {
                                    try
                                    {
                                        // GetList may throw for folders outside a list. The name
                                        // then stays empty and is later shown as "Others (Failed
                                        // to find list name)".
                                        SPList spList = web.GetList(spFolder.Url);
                                        if (spList != null)
                                        {
                                            listName = spList.Title;
                                        }
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                // Items are in scope when their list is selected directly or when
                                // their web is. The list title, id and default view URL for the
                                // working zone are kept for the row.
                                isUrlWithinScope = IsListItemWithinScope(listItem);
                                listName = listItem.ParentList.Title;
                                listId = listItem.ParentList.ID.ToString();
                                fullListURL = SPAccessC.GetAlternateUrlForWorkingZone(listItem.ParentList, listItem.ParentList.DefaultViewUrl);
                            }

                            // The access check is made only when details are requested, so with
                            // includeDetails false this method always returns false.
                            if (isUrlWithinScope && includeDetails)
                            {
                                CPUserValues cpUserValue = galsaRio.Logic.RelaxedS.GetCPUserValues(trv.sCurrentUser);
                                SPUser currentUser = null;

                                if (listItem != null)
                                {
                                    // Items need site access first and then a passing list
                                    // security check. Without site access, canUserAccessItem stays
                                    // false.
                                    bool isSiteAccessible = Details1.isSiteAccessible(web, cpUserValue.sUser, false, System.Web.HttpContext.Current, false, false, false);
                                    if (isSiteAccessible)
                                    {
                                        IxcCPUser cpUser = new CPUser(currentUser);

                                        canUserAccessItem = Details1.CheckListSecurity(ref cpUser, new CPWeb(web), new CPSecurableObject(listItem), Details1.isUserSCAdmin(web, cpUserValue.sUser), cpUserValue, cpUserValue.sUser);
                                    }
                                }
                                else 
                                {
                                    // Non-item URLs need only site access.
                                    canUserAccessItem = Details1.isSiteAccessible(web, cpUserValue.sUser, false, System.Web.HttpContext.Current, false, false, false);
                                }

                                if (canUserAccessItem)
                                {
                                    // RenewRowSimple supplies a new row, which replaces the
                                    // caller's row through ref.
                                    dr = trv.RenewRowSimple(dr, SPLevel.ITEM);
                                    // Non-item URLs have no list URL, so LISTURL falls back to the
                                    // decoded full URL.
                                    dr["LISTURL"] = !string.IsNullOrEmpty(fullListURL) ? fullListURL : HttpUtility.UrlDecode(fullUrl.AbsoluteUri);
                                    dr["FULLURL"] = HttpUtility.UrlDecode(fullUrl.AbsoluteUri);
                                    dr["RELATIVEDOCURL"] = HttpUtility.UrlDecode(fullUrl.AbsolutePath);
                                    dr["FARMGUID"] = site.WebApplication.Farm.Id;
                                    dr["WEBGUID"] = web.ID;
                                    dr["WEBURL"] = web.Url;
                                    dr["WEB"] = Common.GetDisplayName(web, false);
                                    dr["SITEGUID"] = site.ID;
                                    dr["SITEURL"] = site.Url;
                                    dr["SITE"] = Common.GetDisplayName(site, false);
                                    dr["WAPGUID"] = site.WebApplication.Id;
                                    dr["WAP"] = site.WebApplication.Name;
                                    dr["LISTNAME"] = string.IsNullOrEmpty(listName) ? "Others (Failed to find list name)" : listName;
                                    dr["LISTGUID"] = listId;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Exception PopulateRowWithTraverseDetails: URL: " + url + " " + e.ToString(), SocialSwitch);
                        }
                    }
                }
            }
            catch { }
            return canUserAccessItem;
        }

        /// <summary>
        /// Applies only when both the property name and value are set. trv.lstAux is created if
        /// null and filled with the matching users, so even when nothing matches, the non-null
        /// empty list leads ProcessSiteCollectionReport to process no users instead of all of them.
        /// </summary>
        public override bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            if (!string.IsNullOrEmpty(userProfilePropertyName) && !string.IsNullOrEmpty(userProfilePropertyValue))
            {
                if (trv.lstAux == null)
                {
                    trv.lstAux = new List<string>();
                }
                // Returns true whenever GetUserProfiles returns true. Otherwise, if
                // InitUsersGroups is set and users were found, their AD groups are loaded and
                // false is returned.
                if (UserProfilesCommon.GetUserProfiles(trv.lstAux, wap, userProfilePropertyName, userProfilePropertyValue, trv))
                {
                    return true;
                }
                else if (InitUsersGroups && trv.lstAux.Count > 0)
                {
                    trv.LoadUserADGroups(trv.lstAux);
                }
            }
            return false;
        }

        private bool IsListItemWithinScope(SPListItem spListItem)
        {
            // Selection nodes of rank greater than 4 are compared with the item's parent list
            // GUID. If none match, the item falls back to its web's scope.
            Guid SPListGuid = spListItem.ParentList.ID;

            //Adding select node by node. Was not able to do this using 
            //LINQ since this table is extracted from the DataRow of a
            //DataTable. Table.AsEnumerable doesn't exist in V2 (and AsQueryable doesn't either => apparently LINQ in V2
            //works only with the SQL Server Access Provider).
            foreach (PTTreeNode sel in trv.selection)
            {
                if ((sel.Rank() > 4) && (sel.guid == SPListGuid))
                    return true;
            }
            return IsWebWithinScope(spListItem.ParentList.ParentWeb);
        }

        /// <summary>
        /// The selection ranks match against different GUIDs: rank 1 against the farm, 2 against
        /// the web application, 3 against the site collection and 4 against the web. A rank-4 node
        /// matches only its own web when AllChildren is false, and its whole subtree when
        /// AllChildren is true. The first matching node returns true.
        /// </summary>
        private bool IsWebWithinScope(SPWeb spWeb)
        {
            Guid SPWebGuid = spWeb.ID;
            Guid SPSiteId = spWeb.Site.ID;
            Guid SPWAPId = spWeb.Site.WebApplication.Id;
            Guid FarmGuid = galsaRio.Logic.SPAccess.getFarmGuid();
            foreach (PTTreeNode sel in trv.selection)
            {
                // AllChildren is compared through its lower-cased string form.
                if (sel.Rank() == 4 && sel.AllChildren.ToString().ToLower() == "false" && sel.guid == SPWebGuid) return true;
                if (sel.Rank() == 4 && sel.AllChildren.ToString().ToLower() == "true")
                {
                    if (parentAndChildWebGuidsInSelection != null)
                    {
                        // The selection's own web GUID is used to check whether its subtree was
                        // already gathered. The cache is shared across nodes and calls, so each
                        // subtree is opened only once.
                        if (!parentAndChildWebGuidsInSelection.Contains(sel.WEBGUID.ToString()))
                            AddSelectionCollWebGuids(sel, ref parentAndChildWebGuidsInSelection);
                    }

                    if (parentAndChildWebGuidsInSelection != null && parentAndChildWebGuidsInSelection.Contains(SPWebGuid.ToString()))
                        return true;
                }
                if (sel.Rank() == 3 && sel.guid == SPSiteId) return true;
                if (sel.Rank() == 2 && sel.guid == SPWAPId) return true;
                if (sel.Rank() == 1 && sel.guid == FarmGuid) return true;
            }
            return false;
        }

        private static void AddSelectionCollWebGuids(PTTreeNode selection, ref List<string> parentAndChildWebGuids)
        {
            // Opens the selected site and web by GUID and hands the web to
            // FileTypeStorageOperation.AddWebGuids, which adds the web GUIDs to the list. Both
            // objects are disposed by the using blocks.
            using (SPSite site = new SPSite(selection.SITEGUID))
            {
                using (SPWeb web = site.OpenWeb(selection.WEBGUID))
                {
                    FileTypeStorageOperation.AddWebGuids(ref parentAndChildWebGuids, web);
                }
            }
        }

        /// <summary>
        /// Drops every character from a '&lt;' up to and including the next '&gt;', and also drops
        /// any '&gt;' found outside a tag. For example, "a&lt;b&gt;c" becomes "ac" and "x &gt; y"
        /// becomes "x  y". An unclosed '&lt;' drops the rest of the string.
        /// </summary>
        private static string StripHTMLTagsCharArray(string source)
        {
            // The output can never be longer than the input, so a buffer of the source length is
            // enough. A null source throws, and GetAllCommentsForUserInTimeFrame catches and logs
            // that.
            char[] array = new char[source.Length];
            int arrayIndex = 0;
            bool inside = false;

            for (int i = 0; i < source.Length; i++)
            {
                char let = source[i];
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[arrayIndex] = let;
                    arrayIndex++;
                }
            }
            return new string(array, 0, arrayIndex);
        }
    }
}
