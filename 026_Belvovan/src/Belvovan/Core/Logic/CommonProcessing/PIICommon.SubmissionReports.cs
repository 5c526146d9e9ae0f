/*
 * Loads compliance submission and action data through named SQL queries on an admin connection,
 * reshapes the rows into DataTables for display, and decides whether a job's serialized scope
 * falls inside a user's tree selection. Each data method builds a parameter dictionary, declares
 * the columns it expects, loads a reader, logs and swallows any failure, closes the reader and
 * connection in finally, then copies rows into a cloned table while adding derived text or
 * averages. The two date-range methods keep only rows that pass IsJobScopeInFormScopeNoms. That
 * check compares the first deserialized node of the job scope with the first selected node by
 * farm, web application, site and web ids, and for some list and web cases it looks up parent webs
 * live. IsJobScopeInHierarchy is a separate, coarser ancestor check that no other method here
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Belvovan.Core.Logic.Selection;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// Common class to contain functionality and variables
    /// used by the GUI and the Commands
    /// </summary>
    public partial class PIICommon {

        /// <summary>
        /// Populates a DataTable with Submission names, ids, types, dates
        /// </summary>
        public static DataTable GetPiiSubmissionsByDateEtc(DateTime dtStart, DateTime dtEnd, string submissionType, List<PTTreeNode> nds, String cpSubmissionId) {
            //Open DB Connection
            WebDataManager webData = CommonC.OpenAdminConnection("DBCONN");
            //Create Parameter Set for DB call
            Dictionary<string, object> dtpSet = new Dictionary<string, object>();
            // Defaults to the date-range query; the branch below swaps in the by-id query when an
            // id is supplied.
            string QUERY_NAME = "GET_SUBMISSIONS";

            // With an id, the date range and submission type are not sent at all, so
            // GET_SUBMISSIONS_BY_ID receives only the id; an empty string is treated the same as
            // null.
            if (string.IsNullOrEmpty(cpSubmissionId)) {
                dtpSet.Add("@StartDate", dtStart);
                dtpSet.Add("@EndDate", dtEnd);
                dtpSet.Add("@SubType", submissionType);
            }
            else {
                dtpSet.Add("@cpPiiSubmissionId", cpSubmissionId);
                QUERY_NAME = "GET_SUBMISSIONS_BY_ID";
            }

            //Generate Table to hold results
            DataTable tblSubmission = new DataTable();
            // The declared columns fix the types of the fields read later; DataTable.Load adds any
            // further columns the reader returns to this schema.
            tblSubmission.Columns.Add("cpPiiSubmissionId", typeof(String));
            tblSubmission.Columns.Add("Inserted",          typeof(DateTime));
            tblSubmission.Columns.Add("SubmissionName",    typeof(String));
            tblSubmission.Columns.Add("SubmissionText",    typeof(String));
            tblSubmission.Columns.Add("SubmissionType",    typeof(String));
            tblSubmission.Columns.Add("Reviewed",          typeof(String));
            tblSubmission.Columns.Add("Submitted",         typeof(String));
            tblSubmission.Columns.Add("Returned",          typeof(String));
            tblSubmission.Columns.Add("ActionsTaken",      typeof(String));
            tblSubmission.Columns.Add("JobScope",          typeof(String));
            // The query does not fill Selected; the copy loop below sets it to false on every row
            // it keeps.
            tblSubmission.Columns.Add(new DataColumn("Selected", typeof(bool)));
            // With cpPiiSubmissionId as the key, Load merges reader rows that share an id into one
            // row instead of adding duplicates, and Clone carries the key to the returned table.
            tblSubmission.PrimaryKey = new[] { tblSubmission.Columns["cpPiiSubmissionId"] };

           
            // Declared outside the try so the finally block can close it even when GetDatareader
            // or Load throws.
            CPSqlDataReader dr = null;
            try {
                dr = webData.GetDatareader("DBCONN", "SQL", QUERY_NAME, dtpSet);
                tblSubmission.Load(dr);
               }
            catch (Exception ex) {
                // Failures are logged at warning level and swallowed, so the method goes on with
                // whatever rows were loaded, possibly none, and callers get a table rather than an
                // exception.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem Retrieving Compliance Submissions " + ex.ToString(), SDASwitch);
                string strMessage = ex.Message;
            }
            finally {
                if (dr != null) {
                    dr.Close();
                }
                // Runs on every path, so the admin connection opened at the top is released even
                // after a failed query.
                webData.CloseAll();
            }

            // Clone copies the schema, including columns added by Load and the primary key, but no
            // rows.
            DataTable tblReturned = tblSubmission.Clone();
           
            for (int x = 0; x < tblSubmission.Rows.Count; x++) {
                DataRow row    = tblReturned.NewRow();
                DataRow getrow = tblSubmission.Rows[x];
               
                // Only rows whose JobScope passes the scope check are kept. If nds is empty, a row
                // is kept when its scope deserializes to at least one node. If nds is null, the
                // check throws internally, returns false, and no rows are kept.
                if (IsJobScopeInFormScopeNoms(getrow["JobScope"].ToString(), nds)) {
                    // All values are copied first, and then three fields are overwritten, so the
                    // returned row keeps everything else the query produced.
                    row.ItemArray = getrow.ItemArray;
                    row["Selected"] = false;
                    // Replaces the stored Reviewed value with text built from two counts, e.g.
                    // Returned 3 and Submitted 5 give "3 of 5"; a DBNull value concatenates as
                    // empty text, giving " of 5".
                    row["Reviewed"] = getrow["Returned"] + " of " + getrow["Submitted"];
                    // E.g. an ActionsTaken value of 7 becomes "7 files affected", so the column
                    // holds display text rather than a number.
                    row["ActionsTaken"] = getrow["ActionsTaken"] + " files affected";

                    tblReturned.Rows.Add(row);
                }
            }
            return tblReturned;
        }

        /// <summary>
        /// Populates a DataTable with Action Taken names and ids
        /// </summary>
        public static DataTable GetPiiActionsTakensByDateEtc(DateTime dtStart, DateTime dtEnd, List<PTTreeNode> nds) {
            //Open DB Connection
            WebDataManager webData = CommonC.OpenAdminConnection("DBCONN");
            //Create Parameter Set for DB Call
            Dictionary<string, object> dtpSet = new Dictionary<string, object>();
            // Unlike the submissions query, no type or id is sent; every action row in the range
            // comes back, and only the scope check narrows it.
            dtpSet.Add("@StartDate",   dtStart);
            dtpSet.Add("@EndDate",     dtEnd);

            // Generate a Table to Hold results
            DataTable tblSubmission = new DataTable();
            // The schema differs from the submissions table by the Remove column, which nothing in
            // this method fills; JobScope is not declared and has to arrive from the query through
            // Load.
            tblSubmission.Columns.Add("cpPiiSubmissionId", typeof(String));
            tblSubmission.Columns.Add("Inserted",          typeof(DateTime));
            tblSubmission.Columns.Add("SubmissionName",    typeof(String));
            tblSubmission.Columns.Add("SubmissionText",    typeof(String));
            tblSubmission.Columns.Add("SubmissionType",    typeof(String));
            tblSubmission.Columns.Add("Remove", typeof(String));
            tblSubmission.Columns.Add("Reviewed", typeof(String));
            tblSubmission.Columns.Add("Submitted", typeof(String));
            tblSubmission.Columns.Add("Returned", typeof(String));
            tblSubmission.Columns.Add("ActionsTaken", typeof(String));
            tblSubmission.Columns.Add(new DataColumn("Selected", typeof(bool)));

            // The key again makes Load merge duplicate submission ids into a single row.
            tblSubmission.PrimaryKey = new[] { tblSubmission.Columns["cpPiiSubmissionId"] };

            CPSqlDataReader dr = null;
            try {
                dr = webData.GetDatareader("DBCONN", "SQL", "GET_ACTIONS_TAKEN", dtpSet);
                tblSubmission.Load(dr);
            }
            catch (Exception ex) {
                // Failures are logged and swallowed as in the submissions query, leaving a
                // possibly empty table.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem Retrieving Compliance Submissions " + ex.ToString(), SDASwitch);
                string strMessage = ex.Message;
            }
            finally
            {
                if (dr != null) {
                    dr.Close();
                }
                // Closes the admin connection whether or not the query succeeded.
                webData.CloseAll();
            }

            // The clone includes any columns Load added, such as JobScope, so the copied ItemArray
            // lines up.
            DataTable tblReturned = tblSubmission.Clone();

            for (int x = 0; x < tblSubmission.Rows.Count; x++)
            {
                DataRow row    = tblReturned.NewRow();
                DataRow getrow = tblSubmission.Rows[x];
               
                // Reads JobScope, which this method's own column list lacks, so the result set
                // from GET_ACTIONS_TAKEN must supply it; rows failing the scope check are dropped.
                if (IsJobScopeInFormScopeNoms(getrow["JobScope"].ToString(), nds)) {
                    row.ItemArray               = getrow.ItemArray;
                    row["Selected"]             = false;
                    // Same "Returned of Submitted" text as the submissions list, e.g. "2 of 4".
                    row["Reviewed"]             = getrow["Returned"] + " of " + getrow["Submitted"];
                    // Same "N files affected" text, which turns the count into a display string.
                    row["ActionsTaken"]         = getrow["ActionsTaken"] + " files affected";
                    tblReturned.Rows.Add(row);
                }
            }
            return tblReturned;
        }

        /// <summary>
        /// Populates a DataTable with Submission names, ids, types, dates
        /// </summary>
        public static DataTable GetPiiSubmissionDataById(string subGuid) {
            //Open DB Connection
            WebDataManager webData = CommonC.OpenAdminConnection("DBCONN");
            //Create Parameter Set for DB call
            Dictionary<string, object> dtpSet = new Dictionary<string, object>();
            // Looks up one submission by its id; no scope filtering is applied to the result.
            dtpSet.Add("@SubGuid", subGuid);

            //Generate Table to hold results
            DataTable tblSubmission = new DataTable();
            tblSubmission.Columns.Add("cpPiiSubmissionId", typeof(String));
            tblSubmission.Columns.Add("Inserted",          typeof(DateTime));
            tblSubmission.Columns.Add("ResultStatus",      typeof(String));
            tblSubmission.Columns.Add("SubmissionName",    typeof(String));
            tblSubmission.Columns.Add("SubmissionText",    typeof(String));
            tblSubmission.Columns.Add("SubmissionType",    typeof(String));
            tblSubmission.Columns.Add("Reviewed",          typeof(String));
            // Submitted is typed int because the loop below unboxes it directly with a cast.
            tblSubmission.Columns.Add("Submitted",         typeof(int));
            tblSubmission.Columns.Add("Returned",          typeof(int));
            tblSubmission.Columns.Add("Passed",            typeof(int));
            tblSubmission.Columns.Add("Severe",            typeof(int));
            tblSubmission.Columns.Add("Moderate",          typeof(int));
            tblSubmission.Columns.Add("Mild",              typeof(int));
            // ScanDuration is a decimal total from which the loop derives AverageSeconds per
            // submitted item.
            tblSubmission.Columns.Add("ScanDuration",      typeof(decimal));
            tblSubmission.Columns.Add("AverageSeconds",    typeof(decimal));
            tblSubmission.Columns.Add("ActionsTaken",      typeof(int));
            
            // The key makes Load merge rows with the same submission id into one.
            tblSubmission.PrimaryKey = new[] { tblSubmission.Columns["cpPiiSubmissionId"] };

            CPSqlDataReader dr = null;
            try {
                // Runs the by-id detail query with the single @SubGuid parameter.
                dr = webData.GetDatareader("DBCONN", "SQL", "GET_SUBMISSION_DATA_BY_ID", dtpSet);
                tblSubmission.Load(dr);
                
            }
            catch (Exception ex) {
                // Failures are logged and swallowed, so an unknown id and a failed query both
                // return an empty table.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem Retrieving Compliance Submissions " + ex.ToString(), SDASwitch);
                string strMessage = ex.Message;
            }
            finally {
                if (dr != null) {
                    dr.Close();
                }
                // Like the two list queries above, this method also closes the admin connection.
                webData.CloseAll();
            }

            DateTime dtIn  = DateTime.MinValue;
            DateTime dtOut = DateTime.MinValue;
            decimal avgSec = 0;
            int submitted  = 0;
            decimal secTot = 0;

            DataTable tblReturned = tblSubmission.Clone();

            for (int x = 0; x < tblSubmission.Rows.Count; x++) {
                // Get the row, calculate the rubric
                DataRow row    = tblReturned.NewRow();
                DataRow getrow = tblSubmission.Rows[x];
                // Copies every loaded value; AverageSeconds and Reviewed are then recomputed and
                // overwrite whatever the query returned.
                row.ItemArray       = getrow.ItemArray;

                // Requires a non-null Submitted in every row, because the unboxing cast sits
                // outside the try block and a DBNull here would throw to the caller.
                submitted           = (int) getrow["Submitted"];
                // A null duration counts as zero seconds, which makes the average zero.
                secTot              = getrow["ScanDuration"] is DBNull ? 0 : (decimal) getrow["ScanDuration"];
                // Guards the division, since a zero Submitted count would otherwise throw
                // DivideByZeroException.
                if (submitted != 0) {
                    // E.g. ScanDuration 10 and Submitted 3 give 3.3333…, which rounds to 3.33.
                    // decimal.Round uses banker's rounding by default, so 2.345 becomes 2.34 and
                    // not 2.35.
                    avgSec = secTot/submitted;
                    avgSec = decimal.Round(avgSec, 2);
                }
                else
                {
                    avgSec = 0;
                }

                // Overwrites any AverageSeconds value that came from the query with the value
                // computed here.
                row["AverageSeconds"] = avgSec;

                // Builds "Returned of Submitted" text, e.g. "4 of 6", in the string-typed Reviewed
                // column.
                row["Reviewed"]       = getrow["Returned"] + " of " + getrow["Submitted"];
                tblReturned.Rows.Add(row);
            }
            return tblReturned;
        }
        /// <summary>
        /// Fetches one submission's action summary through GET_ACTIONS_TAKEN_BY_ID. It has the same
        /// shape as GetPiiSubmissionDataById, with extra per-action count columns such as
        /// Quarantine, NoAction, Alert, Approval and Undetectable, and computes AverageSeconds and
        /// Reviewed in the same way.
        /// </summary>
        public static DataTable GetPiiActionsTakenBySubmissionId(string subGuid) {
            //Open DB Connection
            WebDataManager webData = CommonC.OpenAdminConnection("DBCONN");
            //Create Parameter Set for DB call
            Dictionary<string, object> dtpSet = new Dictionary<string, object>();
            dtpSet.Add("@SubGuid", subGuid);

            //Generate Table to hold results
            DataTable tblSubmission = new DataTable();
            tblSubmission.Columns.Add("cpPiiSubmissionId", typeof(String));
            tblSubmission.Columns.Add("Inserted",          typeof(DateTime));
            tblSubmission.Columns.Add("ResultStatus",      typeof(String));
            tblSubmission.Columns.Add("SubmissionName",    typeof(String));
            tblSubmission.Columns.Add("SubmissionText",    typeof(String));
            tblSubmission.Columns.Add("SubmissionType",    typeof(String));
            tblSubmission.Columns.Add("Quarantine",        typeof(int));
            tblSubmission.Columns.Add("NoAction",          typeof(int));
            tblSubmission.Columns.Add("Alert",             typeof(int));
            tblSubmission.Columns.Add("Approval",          typeof(int));
            tblSubmission.Columns.Add("Reviewed",          typeof(String));
            tblSubmission.Columns.Add("Submitted",         typeof(int));
            tblSubmission.Columns.Add("Returned",          typeof(int));
            tblSubmission.Columns.Add("Passed",            typeof(int));
            tblSubmission.Columns.Add("Severe",            typeof(int));
            tblSubmission.Columns.Add("Moderate",          typeof(int));
            tblSubmission.Columns.Add("Mild",              typeof(int));
            tblSubmission.Columns.Add("Undetectable",      typeof(int));
            tblSubmission.Columns.Add("AverageSeconds",    typeof(decimal));
            // The column order differs from the previous method, which does not matter because
            // Load matches reader fields to columns by name.
            tblSubmission.Columns.Add("ScanDuration",      typeof(decimal));
            tblSubmission.Columns.Add("ActionsTaken",      typeof(int));

            // The key makes Load merge rows sharing a submission id.
            tblSubmission.PrimaryKey = new[] { tblSubmission.Columns["cpPiiSubmissionId"] };

            CPSqlDataReader dr = null;
            try {
                // Failures are logged under an actions message and swallowed, so the caller still
                // receives a table.
                dr = webData.GetDatareader("DBCONN", "SQL", "GET_ACTIONS_TAKEN_BY_ID", dtpSet);
                tblSubmission.Load(dr);
                
            }
            catch (Exception ex) {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem Retrieving Compliance Actions " + ex.ToString(), SDASwitch);
                string strMessage = ex.Message;
            }
            finally {
                if (dr != null) {
                    dr.Close();
                }
                webData.CloseAll();
            }

            DateTime dtIn  = DateTime.MinValue;
            DateTime dtOut = DateTime.MinValue;
            decimal avgSec = 0;
            int submitted  = 0;
            decimal secTot = 0;

            DataTable tblReturned = tblSubmission.Clone();

            for (int x = 0; x < tblSubmission.Rows.Count; x++) {
                // Get the row, calculate the rubric
                DataRow row    = tblReturned.NewRow();
                DataRow getrow = tblSubmission.Rows[x];
                // Copies all values before the average and Reviewed text are recomputed.
                row.ItemArray = getrow.ItemArray;

                // Submitted must be non-null here as well, because the cast is outside any try
                // block.
                submitted     = (int) getrow["Submitted"];
                secTot        = getrow["ScanDuration"] is DBNull ? 0 : (decimal) getrow["ScanDuration"];
                if (submitted != 0) {
                    // Same average as above, e.g. a ScanDuration of 7 over Submitted 2 gives 3.50.
                    avgSec = secTot/submitted;
                    avgSec = decimal.Round(avgSec, 2);
                } else {
                    avgSec = 0;
                }
                row["AverageSeconds"]  = avgSec;
                // Reviewed becomes text such as "1 of 2", built from the Returned and Submitted
                // counts.
                row["Reviewed"]        = getrow["Returned"] + " of " + getrow["Submitted"];
                tblReturned.Rows.Add(row);
            }
            return tblReturned;
        }

        /// <summary>
        /// Populates a DataTable with Submission names, ids, types, dates
        /// </summary>
        public static DataTable GetPiiActionsTakenDetailsBySubmissionId(string subGuid) {
            //Open DB Connection
            WebDataManager webData = CommonC.OpenAdminConnection("DBCONN");
            //Create Parameter Set for DB call
            Dictionary<string, object> dtpSet = new Dictionary<string, object>();
            // Returns one row per document action for the given submission.
            dtpSet.Add("@SubGuid", subGuid);

            //Generate Table to hold results
            DataTable tblDetails = new DataTable();
            // No primary key is set on this table, so several rows with the same submission id all
            // stay.
            tblDetails.Columns.Add("cpPiiSubmissionId", typeof(String));
            tblDetails.Columns.Add("ScanDate",          typeof(DateTime));
            tblDetails.Columns.Add("ResultStatus",      typeof(String));
            tblDetails.Columns.Add("ScanName",          typeof(String));
            tblDetails.Columns.Add("SubmissionText",    typeof(String));
            tblDetails.Columns.Add("SubmissionType",    typeof(String));
            tblDetails.Columns.Add("cpDocPiiID"   ,     typeof(String));
            tblDetails.Columns.Add("FileName",          typeof(String));
            tblDetails.Columns.Add("Url",               typeof(String));
            tblDetails.Columns.Add("ActionTaken",       typeof(String));
            tblDetails.Columns.Add("ActionTakenDate",   typeof(DateTime));
            tblDetails.Columns.Add("SeverityLevel",     typeof(String));

            CPSqlDataReader dr = null;
            try {
                // Load also brings in result columns not declared above; the loop below reads two
                // of them, Title and Attachment.
                dr = webData.GetDatareader("DBCONN", "SQL", "GET_DETAILED_ACTIONS_TAKEN_BY_ID", dtpSet);
                tblDetails.Load(dr);

                // Filter/Change the names as needed
                foreach (DataRow row in tblDetails.Rows) {
                    // Rows without a Title are left unchanged; the Title column exists only if the
                    // query returns it.
                    if (!(row["Title"] is DBNull)) {
                        int attchId;
                        // If the value does not parse, TryParse leaves attchId at 0, so the row is
                        // not changed.
                        Int32.TryParse(row["Attachment"].ToString(), out attchId);
                        if (attchId == 2) {
                            // Column lookup by name falls back to a case-insensitive match, so
                            // "Filename" writes into the declared FileName column, replacing it
                            // with the Title when Attachment equals 2.
                            row["Filename"] = row["Title"];
                        }
                    }

                }
            }
            catch (Exception ex) {
                // If an exception occurs partway through the loop, rows already processed keep
                // their new file names and the table is still returned.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Problem Retrieving Compliance Detail Actions " + ex.ToString(), SDASwitch);
                string strMessage = ex.Message;
            }
            finally {
                if (dr != null) {
                    dr.Close();
                }
                // Closes the admin connection on every path.
                webData.CloseAll();
            }
            // Returns the loaded table itself without cloning, so the extra columns from the
            // query, such as Title and Attachment, remain in it.
            return tblDetails;
        }
        #region Job Scope methods
        //Notes:  node types are Farm, Wap (Web Application), Site, web, library, list, list item
        //        Waps, Webs, Libs, Lists, Items, sites should all exist within the farm type.
        //        Sites should exist within a web app.
        //        Libs and lists should exist within the web if the submitted web 
        //        items should exist in the list and therefor in the web.

        public static bool IsJobScopeInHierarchy(string jobScope, List<PTTreeNode> nds) {
            // Returns true when the first node of the job scope is the selected root node itself,
            // or an ancestor of it. An ancestor is recognised when the root node's stored ancestor
            // id equals the job node's id at that level.
            bool found = false;
            // Deserialize the selections
            // The elements hold (guid)type (ListItem) - (FarmId)aFarmGuid

            if (nds != null && nds.Count > 0) {
                // Only the first selected node is compared; any further nodes in nds are ignored,
                // and a null or empty list returns false.
                PTTreeNode rootnode = nds[0];
                try {
                    // Deserialize the selection
                    List<PTTreeNode> jobSelections = SelectionCommon.DeserializeSelection(jobScope);
                    if (jobSelections != null && jobSelections.Count > 0) {
                        // Check the first one for a match
                        PTTreeNode jobnode = jobSelections[0];
                        // An exact match needs both the same guid and the same type.
                        if (jobnode.guid == rootnode.guid && jobnode.type == rootnode.type) {
                            found = true;
                        }
                        else {
                            // When the root is a farm, only the exact match above counts, because
                            // nothing sits above a farm.
                            if (!rootnode.type.Equals("FARM")) {
                                // A web-application root matches only a farm job that has the same
                                // farm id.
                                if (rootnode.type.Equals("WAP")) {
                                    if (jobnode.type.Equals("FARM")) {
                                        if (rootnode.FARMGUID == jobnode.FARMGUID)
                                            found = true;
                                    }
                                }
                                else if (rootnode.type.Equals("SITE")) {
                                    // A site root matches a farm job by farm id or a
                                    // web-application job by web-application id.
                                    if (jobnode.type.Equals("FARM")) {
                                        if (rootnode.FARMGUID == jobnode.FARMGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("WAP")) {
                                        if (rootnode.WAPGUID == jobnode.WAPGUID)
                                            found = true;
                                    }
                                } // Begin else if (rootnode.type.Equals(NodeTypes.WEB))
                                else if (rootnode.type.Equals("WEB")) {
                                    // A web root also accepts a site job with the same site id.
                                    if (jobnode.type.Equals("FARM")) {
                                        if (rootnode.FARMGUID == jobnode.FARMGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("WAP")) {
                                        if (rootnode.WAPGUID == jobnode.WAPGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("SITE")) {
                                        if (rootnode.SITEGUID == jobnode.SITEGUID)
                                            found = true;
                                    }
                                }
                                else {
                                    // Any other root type, such as a library, list or list item,
                                    // accepts a farm, web-application, site or web job when the
                                    // matching ancestor id is equal.
                                    if (jobnode.type.Equals("FARM")) {
                                        if (rootnode.FARMGUID == jobnode.FARMGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("WAP")) {
                                        if (rootnode.WAPGUID == jobnode.WAPGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("SITE")) {
                                        if (rootnode.SITEGUID == jobnode.SITEGUID)
                                            found = true;
                                    }
                                    else if (jobnode.type.Equals("WEB")) {
                                        if (rootnode.WEBGUID == jobnode.WEBGUID)
                                            found = true;
                                    }
                                }
                            }
                        } // End Else,  ie not an exact match, try different
                    } // End if (jobSelections != null && jobSelections.Count > 0)
                } // End try
                catch (Exception ex) {
                    // Any exception, including one from the ancestor comparisons, forces the
                    // result to false.
                    found = false;
                    // The placeholders are filled out of order: the root type and guid go to the
                    // positions labelled 2 and 3, and the exception message and stack trace go to
                    // 0 and 1.
                    string msg = String.Format("Problem retrieving last scan for selected scope '{2}' - '{3}'. '{0}'. '{1}'",
                        ex.Message, ex.StackTrace, rootnode.type, rootnode.guid);
                    LoggingUtil.WriteTrace(TraceLevel.Warning, msg, SDASwitch);
                }
            } // End if (nds != null && nds.Count > 0)
            return found;
        }
        /// <summary>
        /// New function to replace the one above with finer filter functionality
        /// </summary>
        public static Boolean IsJobScopeInFormScopeNoms(string jobScope, List<PTTreeNode> nds) {
            // state holds the answer and flag records that a decision has been made; most later
            // blocks run only while flag is false. state starts true, so a case that no rule
            // decides is accepted.
            Boolean state = true;
            Boolean flag  = false;
            string tagOne = "";
            string tagTwo = "";
            try {
                // Deserialize the selections
                // The elements hold (guid)type (ListItem) - (FarmId)aFarmGuid

                // Deserialize the selection
                List<PTTreeNode> jobSelections = SelectionCommon.DeserializeSelection(jobScope);

                //Get number of selections
                if (nds.Count == 0) {
                    // With no selected nodes there is nothing to filter by, so a non-empty job
                    // scope is accepted as it is; if nds is null, Count throws and the catch
                    // returns false.
                    flag = true;
                }
                

                /* Lets cut down the processing time by comparing farm ids
                 * if they do not match, automatic mark invalid
                 * doing this makes it an easy test for farm to the scope of the new submission
                 */
                // Check the first one for a match

                if (jobSelections.Count == 0) {
                    // A scope that deserializes to no nodes is always rejected, even when nds is
                    // empty.
                    flag = true;
                    state = false;
                }

                // Different farms always reject. This is the first real comparison, and every
                // later rule can assume the two farm ids are equal.
                if (!flag && jobSelections[0].FARMGUID != nds[0].FARMGUID) {
                    flag = true;
                    state = false;
                }
                else if (!flag) {
                    // A farm selection accepts every job in the same farm.
                    if (nds[0].type == "FARM") {
                        state = true;
                        flag  = true;
                    }
                }

               



                if (!flag) {
                    // tagOne is the job's node type and tagTwo the selected node's type; the
                    // remaining rules are written as pairs of the two.
                    tagOne = jobSelections[0].type;
                    tagTwo = nds[0].type;

                    // With equal types only the same node matches, so, for example, a job on one
                    // web never matches a selection of a different web, even its parent.
                    if (jobSelections[0].type == nds[0].type) {
                        if (jobSelections[0].guid == nds[0].guid)
                        {
                            state = true;
                            flag = true;
                        }
                        else
                        {
                            state = false;
                            flag = true;
                        }
                    }
                }
                    // This first pass rejects job scopes that are broader than the selection or
                    // are a sibling type of it; a WAP or FARM job over a LISTITEM selection is
                    // accepted right away.
                    if (!flag) {
                        //List of possibilities
                        //Farm              Any comparison to FARM with TWO must be true...make state true   
                        //WAP -> (SITE, WEB, LIB, LIST) compare wapguid -> must be same otherwise false 
                        //              LISTITEM must fall here too
                        //WEB -> (LIB, or LIST) false so long as its not a LISTITEM with the same webguid
                        //SITE -> (LIB, LIST, or WEB) make state false so long as its not a LISTITEM with the same siteguid
                        //LIB -> (LIST) false
                        //LIST -> (LIB) false
                        //LISTITEM -> (compare selection for no exlcuding paramter) if exlcuded excaped as false
                        //               if not escaped as first check of state=true, acutal scope can change



                        if (tagOne == "WEB") {
                            // A job on a whole web is broader than a selected library or list, so
                            // it is rejected.
                            if (tagTwo == "LIB" || tagTwo == "LIST") {
                                state = false;
                                flag  = true;
                            }
                        }
                        else if (tagOne == "SITE") {
                            // A site job is broader than a selected library, list or web, so it is
                            // rejected.
                            if (tagTwo == "LIB" || tagTwo == "LIST" || tagTwo == "WEB") {
                                state = false;
                                flag  = true;
                            }
                        }
                        else if (tagOne == "WAP") {
                            // A web-application job is rejected for any selection beneath it,
                            // except a list item in the same web application, which is accepted.
                            if (tagTwo == "SITE" || tagTwo == "LIB" || tagTwo == "LIST" || tagTwo == "WEB") {
                                state = false;
                                flag  = true;
                            }
                            else if (tagTwo == "LISTITEM" && jobSelections[0].WAPGUID == nds[0].WAPGUID) {
                                state = true;
                                flag  = true;
                            }
                        }
                        else if (tagOne == "FARM") {
                            // At this point the selection cannot be FARM, because that case was
                            // decided earlier, so a farm job is rejected first.
                            if (tagTwo != "FARM") {
                                state = false;
                                flag  = true;
                            }
                            // The farm ids already matched above, so a LISTITEM selection under a
                            // FARM job always turns the result back to true.
                            if (tagTwo == "LISTITEM" && nds[0].FARMGUID == jobSelections[0].FARMGUID) {
                                state = true;
                                flag  = true;
                            }
                        }
                        else if (tagOne == "LIB" && tagTwo == "LIST") {
                            // A library and a list are siblings, so neither contains the other and
                            // the job is rejected.
                            state = false;
                            flag  = true;
                        }

                        else if (tagOne == "LIST" && tagTwo == "LIB") {
                            state = false;
                            flag  = true;
                        }

                        // This second pass accepts a job when it lies under the selection,
                        // comparing the job's ancestor ids or looking up its parent web.
                        if (!flag) {
                            #region LIB OR LIST
                            // Covers jobs on a library, a list or a single list item.
                            if (tagOne == "LIB" || tagOne == "LIST" || tagOne == "LISTITEM") {
                                if (tagTwo == "LIB" || tagTwo == "LIST") {
                                    // Only a list-item job reaches a decision here: it matches a
                                    // selected library or list when its guid equals the
                                    // selection's guid.
                                    if (tagOne == "LISTITEM") {
                                        if (jobSelections[0].guid == nds[0].guid) {
                                            state = true;
                                            flag = true;
                                        }
                                        else {
                                            state = false;
                                            flag = true;
                                        }
                                    }
                                }
                                // A selected site contains the job when the selection's own guid
                                // equals the job's site id. For example, a LIST job whose SITEGUID
                                // is the selected site is accepted.
                                if (tagTwo == "SITE") {
                                    if (nds[0].guid == jobSelections[0].SITEGUID) {
                                        state = true;
                                        flag = true;
                                    }
                                    else {
                                        state = false;
                                        flag = true;
                                    }
                                }
                                // A selected web application is matched on the web-application id
                                // that both nodes carry.
                                if (tagTwo == "WAP") {
                                    if (nds[0].WAPGUID == jobSelections[0].WAPGUID) {
                                        state = true;
                                        flag = true;
                                    }
                                    else {
                                        state = false;
                                        flag = true;
                                    }
                                }
                                if (!flag) {
                                    // When still undecided, the job's list is looked up from its
                                    // site, web and own guid. This lookup also runs when the
                                    // selection is a list item, and any failure in it ends in the
                                    // catch, which returns false.
                                    Guid lWeb = jobSelections[0].WEBGUID;
                                    Guid lSite = jobSelections[0].SITEGUID;
                                    Guid listOrLibId = jobSelections[0].guid;
                                    IxcCPList parentB = ListItemsCommon.GetXcList(lSite, lWeb, listOrLibId);

                                    if (tagTwo == "WEB") {
                                        using (IxcCPSite site = SPAccessC.GetSite(nds[0].SITEGUID)) {
                                            using (IxcCPWeb webR = site.GetWeb(nds[0].WEBGUID)) {
                                                // Accepts when the selected web is the list's parent
                                                // web, or the root web of that parent's site
                                                // collection. For example, a list in a subweb
                                                // matches a selection of that subweb or of the
                                                // collection's root web, but not a selection of an
                                                // intermediate web.
                                                if (nds[0].WEBGUID == parentB.ParentWeb.ID || nds[0].WEBGUID == parentB.ParentWeb.ParentSite.RootWeb.ID) {
                                                    state = true;
                                                    flag = true;
                                                }
                                                else {
                                                    state = false;
                                                    flag = true;
                                                }
                                            }
                                        }
                                    }

                                }
                            }

                            // This check is not guarded by flag, so it applies to any job type
                            // that reaches the second pass: a selected list item matches when it
                            // is in the same web as the job.
                            if (tagTwo == "LISTITEM") {
                                if (nds[0].WEBGUID == jobSelections[0].WEBGUID) {
                                    state = true;
                                    flag = true;
                                }
                                else {
                                    state = false;
                                    flag = true;
                                }
                            }

                            #endregion
                            if (tagOne == "WEB") {
                                #region WEB
                                // A web job under a selected site matches on the site id.
                                if (tagTwo == "SITE") {
                                    if (nds[0].SITEGUID == jobSelections[0].SITEGUID) {
                                        state = true;
                                        flag = true;
                                    }
                                    else {
                                        state = false;
                                        flag = true;
                                    }
                                }

                                // A web job under a selected web application matches on the
                                // web-application id.
                                if (tagTwo == "WAP") {
                                    if (nds[0].WAPGUID == jobSelections[0].WAPGUID) {
                                        state = true;
                                        flag = true;
                                    }
                                    else {
                                        state = false;
                                        flag = true;
                                    }
                                }

                                if (tagTwo == "WEB") {
                                    using (IxcCPSite site = SPAccessC.GetSite(nds[0].SITEGUID)) {
                                        using (IxcCPWeb webB = site.GetWeb(jobSelections[0].WEBGUID)) {
                                            using (IxcCPWeb webR = site.GetWeb(nds[0].WEBGUID)) {
                                                if (nds[0].WEBGUID == webB.ParentWeb.ID || nds[0].WEBGUID == webB.ParentWeb.ParentSite.RootWeb.ID) {
                                                    state = true;
                                                    flag = true;
                                                }
                                                else {
                                                    state = false;
                                                    flag = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (tagOne == "SITE") {
                                #region SITE
                                // For a site job, the else branch rejects every selection other
                                // than a WAP with the same id, overwriting the list-item result
                                // set above.
                                if (tagTwo == "WAP" && nds[0].WAPGUID == jobSelections[0].WAPGUID) {
                                    state = true;
                                    flag = true;
                                }
                                else {
                                    state = false;
                                    flag = true;
                                }

                                // The list-item result is then restored to true when the selected
                                // item is in the same site as the job, so for a site job the site
                                // id decides.
                                if (tagTwo == "LISTITEM" && nds[0].SITEGUID == jobSelections[0].SITEGUID) {
                                    state = true;
                                    flag = true;
                                }
                                #endregion
                            }
                        }
                    }
                    
            }
            catch {
                // Any exception, including a null or unreadable scope, a null nds or a failed list
                // or site lookup, makes the job count as outside the selection.
                state = false;
            }
           // E.g. a selection of a SITE with a LIST job in that site passes the farm check and the
           // type checks, then returns true at the SITE comparison in the list block.
           return state;
        }
        #endregion

    }
}
