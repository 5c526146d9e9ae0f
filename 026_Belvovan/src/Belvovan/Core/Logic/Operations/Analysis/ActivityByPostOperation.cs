/*
 * Builds one report row per blog post, holding hits, unique visitors, comment count and post
 * details. ProcessAuxilliary must run first, because it stores the date range and an optional
 * semicolon-separated login filter that the later calls read. For each web, ProcessWebReports
 * skips sites that are not blogs. GetBlogPosts reads the posts and their comment counts from the
 * site's lists, and GetActivityByPost queries either the logging database or the web analytics
 * database for each post's activity. The first post fills the row passed in, and the traversal
 * supplies a fresh row for each later post.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Operations.Support;
using galsaRio.Logic;
using System.Web;
using static galsaRio.Reports.ReportsCommon;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Blog post data, this operation is for Blog posts only
    /// </summary>
    public class Post
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public string Author { get; set; }
        public string Url { get; set; }
        public DateTime Created { get; set; }
        public DateTime Published { get; set; }
        /// <summary>
        /// Starts at zero in GetBlogPosts and goes up by one for each item in the comments list
        /// whose PostID lookup matches this post's Id.
        /// </summary>
        public int Comments { get; set; }
    }

    internal class ActivityByPostOperation : OperationBase
    {
        /// <summary>
        /// The date range is kept as raw strings and is only parsed or adjusted when a query is
        /// built, so an unparsable value fails at that point rather than here.
        /// </summary>
        private string startDate = string.Empty;
        private string endDate = string.Empty;
        /// <summary>
        /// Lower-cased login filter. When it is empty, every post is included.
        /// </summary>
        private List<string> users = new List<string>();
        private static bool wildCardCharactersInUse;

        public ActivityByPostOperation()
        {
            RenewRowInAddChildSites = true;
        }
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Expects at least three elements: [0] the user filter, [1] the start date and [2] the
            // end date. A null or empty filter leaves the previous users list in place.
            startDate = sAuxilliary[1];
            endDate = sAuxilliary[2];

            if (sAuxilliary[0] != null && sAuxilliary[0] != string.Empty)
            {
                wildCardCharactersInUse = sAuxilliary[0].Contains("*");
                users = new List<string>();
                // The filter is lower-cased and split on ';', so "Alice;BOB" becomes the entries
                // "alice" and "bob".
                users.AddRange(sAuxilliary[0].ToLower().Split(';'));
            }

            return null;
        }

        /// <summary>
        /// Decides whether the logging database is used instead of web analytics. It returns false
        /// on version 12 or when there is no connection string, true from version 15 on, and on
        /// other versions the result of the logging check for the parsed start date.
        /// </summary>
        public override bool CheckForLogging(string sLoggingConnString)
        {
            //ControlPoint logging support is implemented in SharePoint 15
            //so no need to check for logging, run report for both web analytics and non-web analytics
            if (SPVersion.Version == SPVersion.SPV12 || string.IsNullOrEmpty(sLoggingConnString))
                return false;
            else if (SPVersion.Version >= SPVersion.SPV15)
                return true;
            else
                return quaveRex.Logic.CommonProcessing.CommonC.CheckForLogging(sLoggingConnString, DateTime.Parse(startDate));
        }

        public override void ProcessWebReports(ref DataRow workRow, IxcCPWeb iWeb, bool include, ref bool blnContinue)
        {
            try{
                var web = ((CPWeb)iWeb).GetWeb();
                // Only sites built from the blog template produce rows. For any other web, workRow
                // is returned untouched.
                if (web.WebTemplate != "BLOG")
                    return;

                var posts = GetBlogPosts(web);

                // The first post writes into the row the caller passed in, and each later post
                // first asks the traversal for a new ITEM-level row, so three posts give three
                // rows.
                var renew = false;
                // iterate posts and fill rows
                foreach (var post in posts)
                {
                    // fetch data by post
                    var dtPostActivity = GetActivityByPost(web, post);

                    var uniqueVisitors = 0;
                    var hits = 0;
                    var url = string.Empty;

                    // add It Data
                    if (dtPostActivity.Rows.Count > 0)
                    {
                        // read from dt 
                        uniqueVisitors = dtPostActivity.Rows[0].Field<int>("UniqueVisitors");
                        // Only the first row of the activity table is read. When the table has no
                        // rows, the post reports zero hits and zero visitors.
                        hits = dtPostActivity.Rows[0].Field<int>("Hits");
                        url = dtPostActivity.Rows[0].Field<string>("Url");
                    }
                    /* if Url from anylitics send empty string we must take intrlly */
                    if (string.IsNullOrEmpty(url))
                    {
                        // Builds a link from the web URL and the post ID, so post 7 gives
                        // .../lists/posts/post.aspx?ID=7. Every post row therefore ends up with a
                        // non-empty POSTURL.
                        url = web.Url + "/lists/posts/post.aspx?ID=" + post.Id;
                    }

                    if (renew)
                    {                       
                        workRow = trv.RenewRowSimple(workRow,SPLevel.ITEM);
                    }
                    else
                        renew = true;
                    
                    workRow["UNIQUEVISITORS"] = uniqueVisitors;
                    workRow["HITS"] = hits;
                    workRow["COMMENTS"] = post.Comments;
                    workRow["POSTURL"] = url;
                    workRow["POSTTITLE"] = post.Title;
                    workRow["POSTAUTHOR"] = post.Author;
                    workRow["CREATIONTIME"] = post.Created.ToString();
                    workRow["PUBLISHTIME"] = post.Published.ToString();
                }
            }

            catch (Exception ex)
            {
                // Any failure, including one partway through the posts, is only traced at Verbose
                // level. Rows already filled stay as they are.
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess web site" + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
            return;
        }

        /// <summary>
        /// Picks the connection and the SQL key, then runs one query for the post. Returns null
        /// when the LOGDB connection cannot be obtained.
        /// </summary>
        private DataTable GetActivityByPost(SPWeb web, Post post)
        {
            DataTable dt = null;
            bool outLogging;

            var dbKeyVersion = "GET_BLOG_ACTIVITY";
            
            var connString = "";

            if (SPVersion.Version >= SPVersion.SPV15)
            {
                //for UG 15, Control Point logging is always used
                connString = SPAccess.GetSSPConnectionString(web.Site, true, out outLogging);
            }
            else
            {
                var loggingConnString = SPAccess.GetSSPConnectionString(web.Site, true, out outLogging);
                // Connection lookup happens in two steps. The first call gets the logging
                // connection string only so CheckForLogging can test it; the second uses that
                // answer to pick the final connection and set outLogging.
                connString = SPAccess.GetSSPConnectionString(web.Site, CheckForLogging(loggingConnString), out outLogging);
            }

            trv.DBManager.OpenConnection("LOGDB", connString);

            if (trv.DBManager.GetConnection("LOGDB", false))
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("@POSTID", post.Id);

                // outLogging selects the query flavour. True uses the base key with adjusted dates
                // and @WEBID; false uses the _WA key with hit-date parameters and the web's
                // analytics aggregation GUID.
                if (outLogging)
                {
                    // using WebAnalytics option 
                    parameters.Add("@STARTDATE", GetAdjustedStartDate(this.startDate));
                    parameters.Add("@ENDDATE", GetAdjustedEndDate(this.endDate,
                        CommonProcessing.VersionCompatible.VersionNumber >= SPVersion.SPV14));
                    parameters.Add("@WEBID", web.ID.ToString());
                }
                else
                {
                    dbKeyVersion += "_WA";
                    CommonProcessing.VersionCompatible.AddSQLHitParameters(parameters, DateTime.Parse(this.startDate), DateTime.Parse(this.endDate));
                    Guid sPWAId = WADetails.GetWebWAId(web.Site.ID, web.ID);
                    parameters.Add("@AGGGUID", sPWAId);
                }

                // The SQL text is looked up under the chosen key with the parameters applied.
                var sql = trv.DBManager.getSQL("SQL", dbKeyVersion, parameters);

                dt = trv.DBManager.GetDataTable("ActivityByPost", "LOGDB",
                    sql,
                    null);
            }
            return dt;
        }
        /// <summary>
        /// Reads every item in the posts list and keeps those whose author passes the login filter.
        /// It then walks the comments list once to count comments for the kept posts.
        /// </summary>
        private List<Post> GetBlogPosts(SPWeb web)
        {
            var posts = new List<Post>();
            // get only  blog posts and published dates from SPList 


            var list = web.Lists["posts"];
            var query = new SPQuery { ViewFields = "<FieldRef Name='Title' />" +
                                                   "<FieldRef Name='PublishedDate' />" +
                                                   "<FieldRef Name='Created' />" +
                                                   "<FieldRef Name='Author' />" };
                                                    

            foreach (SPListItem post in list.GetItems(query))
            {
                var user = new SPFieldUserValue(web, post[SPBuiltInFieldId.Author].ToString()).User;
                // Strips any claims prefix up to the first '|', so "a|b" becomes "b" before it is
                // lower-cased and matched.
                var login = user.LoginName.Contains("|") ? user.LoginName.Substring(user.LoginName.IndexOf('|') + 1) : user.LoginName;
                // Matching is exact against the whole lower-cased login.
                if (users.Count == 0 || users.Contains(login.ToLower()))
                {
                    posts.Add(new Post
                    {
                        Title = (string)post["Title"],
                        Published = (DateTime)post["PublishedDate"],
                        Id = post.ID.ToString(),
                        Created = (DateTime)post["Created"],
                        Author = login,
                        Url = post.Url,
                        Comments = 0
                    });
                }
            }

            var comments_list = web.Lists["comments"];

            var commentsQuery = new SPQuery { ViewFields = "<FieldRef Name='PostID' />" };

            
            foreach (SPListItem comment in comments_list.GetItems(commentsQuery))
            {
                var plookup = new SPFieldLookupValue((string)comment["PostID"]);
                // Linear search for each comment. Comments whose post was filtered out or not
                // found are ignored.
                var post = posts.Cast<Post>().Where(p => p.Id == plookup.LookupValue).FirstOrDefault();
                if (post != null)
                    post.Comments++;
            }

            return posts;
        }

        internal override bool isRowValuable(DataRow workRow)
        {
            // Rows without a post URL are not kept.
            return galsaRio.Logic.Common.xc2string(workRow["POSTURL"]) != "";
        }
    }
}
