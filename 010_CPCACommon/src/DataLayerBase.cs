/*
 * Provides a base for data-access classes that wraps the dbConnection in oConnection, which must
 * be set before any method runs. It looks up or creates users in xcUser and stores compliance
 * access and refresh tokens per user and farm in cpPiiUser. A token within ten minutes of expiry
 * is refreshed, and the new pair is saved before it is returned. It also writes task audit rows to
 * xcTaskDetail and reads up to 100 send-pending document submissions for one upload thread as
 * PIIBatchItem objects. Some queries send values as parameters through oConnection; the others
 * build SQL text, with single quotes doubled by EscapeSqlLiteral.
 */
using static ConfigFrameWork.ServiceConfiguration;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace CPCACommon
{
    public abstract class DataLayerBase
    {   
        /// <summary>
        /// Every database call here goes through this connection; nothing in this class assigns it.
        /// </summary>
        public dbConnection oConnection;
        public string dbconnectionstring { get; set; }
        /// <summary>
        /// Read by ValidateUserToken for ComplianceClientId and ComplianceAuthURL, so it must be
        /// set before a token refresh can run.
        /// </summary>
        public List<AppSetting> settings { get; set; }


        public DataLayerBase()
        {

        }

        public SqlDataReader GetDatareaderWParms(string sSQL, Dictionary<string, object> hshParm)
        {
            return oConnection.GetDatareaderWParms(sSQL, hshParm);
        }

        /// <summary>
        /// Returns Guid.Empty when no farm row matches the fixed name; if several match, only the
        /// first row read is used.
        /// </summary>
        public Guid GetFarmIDFromDb()
        {
            Guid retVal = Guid.Empty;
            string sql = "Select FARMGUID from xcFarm Where FarmName = 'Online Site Collections'";
            SqlDataReader sqldr = oConnection.executeDataReader(sql);
            try
            {
                if (sqldr.HasRows)
                {   
                    sqldr.Read();
                    retVal = sqldr.GetGuid(0);
                }
            }
            finally
            {
                // The finally closes the reader even when GetGuid throws, for example on a NULL
                // FARMGUID.
                sqldr.Close();
                sqldr.Dispose();
                sqldr = null;
            }
            return retVal;
        }

        /// <summary>
        /// Find-or-create: a user not found (-1) is inserted and then read back to get the new
        /// UserId. If the insert reports nothing above zero, the error is logged and -1 is
        /// returned.
        /// </summary>
        public int GetAccountUserId(string userName)
        {
            int accountId = this.GetDiscoverdUserId(userName);
            if (accountId < 0)
            {
                if (this.CreateDiscoveryUser(userName) > 0)
                {
                    accountId = this.GetDiscoverdUserId(userName);
                }
                else
                {
                    WriteTrace(TraceLevel.Error, "Cannot insert a new user:" + userName, TraceSwitches.CPSP);
                }
            }
            return accountId;
        }

        public int CreateDiscoveryUser(string user)
        {
            // Single quotes are doubled so a name such as ab'c is stored as ab'c, not cut short. A
            // null user is stored as an empty name.
            String sql = String.Format("INSERT INTO xcUser (UserName) VALUES ('{0}')", EscapeSqlLiteral(user ?? string.Empty));
            // Its return value is what GetAccountUserId treats as success when it is above zero.
            return this.oConnection.executeNonQuery(sql);
        }
        
        public int GetDiscoverdUserId(string user)
        {
            // -1 means no xcUser row has this name; if several match, the first row read is used.
            int retVal = -1;
            string sql = string.Format("SELECT UserId from xcUser where Username = '{0}'", EscapeSqlLiteral(user ?? string.Empty));
            SqlDataReader sqldr = oConnection.executeDataReader(sql);
            try
            {
                if (sqldr.HasRows)
                {   
                    sqldr.Read();
                    retVal = sqldr.GetInt32(0);
                }
            }
            finally
            {
                sqldr.Close();
                sqldr.Dispose();
                sqldr = null;
            }
            return retVal;
        }

        public List<SqlParameter> ConvertToSqlParameters(Dictionary<string, object> hshParm)
        {
            return oConnection.SetSQLParameters(hshParm);
        }

        public string GetParamFilledSQL(string sSQL, Dictionary<string, object> hshParm)
        {
            return oConnection.GetParamFilledSQL(sSQL,hshParm);
        }

        /// <summary>
        /// One SQL batch updates the cpPiiUser row for this user and the current farm if it exists
        /// and inserts one otherwise, so a second call for the same pair updates rather than adds.
        /// The filled text is run with no parameter list, so it carries the values itself. The
        /// method returns false in every case.
        /// </summary>
        public bool SetComplianceDBInfo(string token, string refreshToken, DateTime expiry, int userId) 
        {
            bool retVal = false;
            string farmID = SharePointHelper.FarmId.ToString();
            
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@COMPLIANCETOKEN", token);
            parms.Add("@COMPLIANCEREFRESHTOKEN", refreshToken);
            parms.Add("@COMPLIANCEEXPIRY", expiry);
            parms.Add("@USERID", userId);
            parms.Add("@FARMGUID", farmID);

            string MyQuery = GetParamFilledSQL(@"BEGIN
            DECLARE @PIIUSERID INT;

            SELECT @PIIUSERID = pu.UserId
                FROM [xcAdmin].[dbo].[cpPiiUser] pu, [xcAdmin].[dbo].[xcUser] cu
            WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID AND cu.UserId = @USERID
			
		    IF @PIIUSERID IS NOT NULL AND LEN(@PIIUSERID) > 0
            BEGIN
	            UPDATE [xcAdmin].[dbo].[cpPiiUser]
	                SET [ComplianceToken] = @COMPLIANCETOKEN, [ComplianceRefreshToken] = @COMPLIANCEREFRESHTOKEN, [ComplianceExpiry] = @COMPLIANCEEXPIRY      
	            WHERE [UserId] = @PIIUSERID AND FARMGUID = @FARMGUID 
            END
            ELSE
            BEGIN
			    INSERT INTO [xcAdmin].[dbo].[cpPiiUser] ([ComplianceToken],[ComplianceRefreshToken],[ComplianceExpiry],[UserId],[FARMGUID])
                VALUES (@COMPLIANCETOKEN,@COMPLIANCEREFRESHTOKEN,@COMPLIANCEEXPIRY,@USERID,@FARMGUID)
            END
        END", parms);

            oConnection.executeNonQuery(MyQuery);
            return retVal;
        }

        /// <summary>
        /// Reads the stored tokens and then passes them through ValidateUserToken, so a token close
        /// to expiry comes back refreshed and already saved.
        /// </summary>
        public UserTokenInfo GetUserAuthToken(int Userid) 
        {
            UserTokenInfo uti = GetUserTokenFromDb(Userid);
            uti = ValidateUserToken(uti);
            return uti;
        }

        public UserTokenInfo ValidateUserToken(UserTokenInfo uti) 
        {
            UserTokenInfo retUti = uti;
            // An expiry of DateTime.MinValue skips the refresh and returns the token unchanged.
            if (uti.UserTokens.ExpiryDate != DateTime.MinValue)
            {
                // The stored expiry is compared with UTC now, so it is treated as UTC. The refresh
                // window opens ten minutes early: with ExpiryDate at 12:00, any call after 11:50
                // refreshes.
                if (DateTime.Now.ToUniversalTime() > (uti.UserTokens.ExpiryDate.AddMinutes(-10)))
                {
                    String ClientId = settings.SingleOrDefault(s => s.Name == "ComplianceClientId").Value;
                    Uri ComplianceAuthURL = new Uri(settings.SingleOrDefault(s => s.Name == "ComplianceAuthURL").Value);
                    AuthenticationHelper ah = new AuthenticationHelper(ClientId, ComplianceAuthURL);
                    TokenInfo ti = ah.GetRefreshToken(retUti.UserTokens.RefreshToken);
                    // The refreshed tokens are saved before they are returned, so the stored row
                    // and the caller stay in step. A failed refresh (errmsg set) keeps both as they were.
                    if (string.IsNullOrEmpty(ti.errmsg))
                    {
                        SetComplianceDBInfo(ti.Token, ti.RefreshToken, ti.ExpiryDate, uti.UserId);
                        retUti = new UserTokenInfo() {UserId = uti.UserId, UserTokens = new TokenInfo() {
                                            Token = ti.Token, RefreshToken = ti.RefreshToken, ExpiryDate = ti.ExpiryDate } };
                    }
                }
            }
            return retUti;
        }

        /// <summary>
        /// If no row matches or the read fails, returns a freshly constructed UserTokenInfo. If
        /// several rows match, the loop keeps the last one read.
        /// </summary>
        public UserTokenInfo GetUserTokenFromDb(int userId) 
        {            
            string farmIDString = SharePointHelper.FarmId.ToString();
            UserTokenInfo retUti = new UserTokenInfo();   
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@USERID", userId);
            // The farm ID is turned back into a Guid so the parameter is sent as a Guid, not as
            // text.
            parms.Add("@FARMGUID", new Guid(farmIDString));
            SqlDataReader sqldr = null;
            WriteTrace(TraceLevel.Verbose, string.Format("Getting compliance information for user: {0}", userId), TraceSwitches.CPSP);
            try
            {
                string sql = $@"SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry, UserName FROM cpPiiUser pu, xcUser cu WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID AND cu.UserId = @USERID";
                sqldr = oConnection.GetDatareaderWParms(sql,parms);
                while (sqldr.Read())
                {                
                    retUti = new UserTokenInfo() { UserId = userId, UserTokens = new TokenInfo()
                        {Token = sqldr["ComplianceToken"].ToString(), RefreshToken = sqldr["ComplianceRefreshToken"].ToString(), ExpiryDate = DateTime.Parse(sqldr["ComplianceExpiry"].ToString()) } };                
                }            
                sqldr.Close();
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and swallowed, so a database failure looks to the
                // caller like a missing row.
                WriteTrace(TraceLevel.Warning, "Problem encountered getting Send Pending files  " + ex.ToString(), TraceSwitches.CPSP);
            }
            finally
            {
                if (sqldr != null)
                {
                    sqldr.Close();
                }
            }
            return retUti;
        }

        /// <summary>
        /// Returns one entry per cpPiiUser row on the current farm. Unlike GetUserTokenFromDb, it
        /// also selects cu.UserId, so each entry carries its own user.
        /// </summary>
        public List<UserTokenInfo> GetUserTokensFromDb() 
        {            
            List<UserTokenInfo> retVal = new List<UserTokenInfo>();
            string farmIDString = SharePointHelper.FarmId.ToString();
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", new Guid(farmIDString));
            SqlDataReader sqldr = null;
            WriteTrace(TraceLevel.Verbose, "Getting All compliance information for farm", TraceSwitches.CPSP);
            try
            {
                string sql = $@"SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry, UserName, cu.UserId FROM cpPiiUser pu, xcUser cu WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID";
                sqldr = oConnection.GetDatareaderWParms(sql, parms);
                while (sqldr.Read())
                {
                    var uti = new UserTokenInfo();                
                    // A row whose expiry cannot be parsed throws and ends the loop; rows already
                    // added are still returned, because retVal is returned after the catch.
                    uti = new UserTokenInfo()
                    {
                        UserId = DataConversion.xc2Int(sqldr["UserId"]),
                        UserTokens = new TokenInfo()
                        {
                            Token = sqldr["ComplianceToken"].ToString(),
                            RefreshToken =
                                sqldr["ComplianceRefreshToken"].ToString(),
                            ExpiryDate = DateTime.Parse(sqldr["ComplianceExpiry"].ToString())
                        }
                    };
                    retVal.Add(uti);
                }
                sqldr.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting Send Pending files  " + ex.ToString(), TraceSwitches.CPSP);
            }
            finally
            {
                if (sqldr != null)
                {
                    sqldr.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes one xcTaskDetail row per message: JobId and Message change per row, and all other
        /// columns come from hshParm. hshParm must hold every key read below, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void WriteToTaskAudit(List<TaskAuditResult> taskLogMsgs, Dictionary<string, object> hshParm)
        {
            foreach (TaskAuditResult ta in taskLogMsgs)
            {
                var hshParms = new Dictionary<string, object>();
                hshParms.Add("@TaskId", ta.JobId);
                hshParms.Add("@FARMGUID", hshParm["@FARMGUID"]);
                hshParms.Add("@Subject", hshParm["@Subject"]);
                hshParms.Add("@Operation", ta.Message);
                hshParms.Add("@IsError", hshParm["@IsError"]);
                hshParms.Add("@WAPNAME", hshParm["@WAPNAME"]);
                hshParms.Add("@WAPGUID", hshParm["@WAPGUID"]);
                hshParms.Add("@SITENAME", hshParm["@SITENAME"]);
                hshParms.Add("@SITEGUID", hshParm["@SITEGUID"]);
                hshParms.Add("@SITEURL", hshParm["@SITEURL"]);
                hshParms.Add("@WEBNAME", hshParm["@WEBNAME"]);
                hshParms.Add("@WEBGUID", hshParm["@WEBGUID"]);
                hshParms.Add("@WEBURL", hshParm["@WEBURL"]);
                this.WriteTaskDetail(hshParms);
            }
        }

        /// <summary>
        /// Builds the insert by plain text replacement of quoted placeholders, so every value,
        /// IsError included, goes in as a quoted string literal with its single quotes doubled.
        /// </summary>
        public void WriteTaskDetail(Dictionary<string, object> hshParm)
        {
            // With ANSI_WARNINGS OFF, SQL Server truncates strings that are too long for a column
            // instead of failing the insert.
            var insertsql = @"SET ANSI_WARNINGS OFF
            INSERT INTO xcTaskDetail (TaskId, FARMGUID, WAPGUID, WAP, SITEGUID, [SITE], SITEURL, WEBGUID, [Subject], Operation, WEB, WEBURL, IsError)
            VALUES ( '@TaskId', '@FARMGUID', '@WAPGUID', '@WAPNAME', '@SITEGUID', '@SITENAME', '@SITEURL', '@WEBGUID', '@Subject', '@Operation', '@WEBNAME', '@WEBURL', '@IsError')";

            // No placeholder name is a prefix of another (for example @SITENAME, @SITEGUID and
            // @SITEURL), so each Replace touches only its own slot.
            insertsql = insertsql.Replace("@TaskId", EscapeSqlLiteral(hshParm["@TaskId"]));
            insertsql = insertsql.Replace("@FARMGUID", EscapeSqlLiteral(hshParm["@FARMGUID"]));
            insertsql = insertsql.Replace("@Subject", EscapeSqlLiteral(hshParm["@Subject"]));
            insertsql = insertsql.Replace("@Operation", EscapeSqlLiteral(hshParm["@Operation"]));
            insertsql = insertsql.Replace("@IsError", EscapeSqlLiteral(hshParm["@IsError"]));
            insertsql = insertsql.Replace("@WAPNAME", EscapeSqlLiteral(hshParm["@WAPNAME"]));
            insertsql = insertsql.Replace("@WAPGUID", EscapeSqlLiteral(hshParm["@WAPGUID"]));
            insertsql = insertsql.Replace("@SITENAME", EscapeSqlLiteral(hshParm["@SITENAME"]));
            insertsql = insertsql.Replace("@SITEGUID", EscapeSqlLiteral(hshParm["@SITEGUID"]));
            insertsql = insertsql.Replace("@SITEURL", EscapeSqlLiteral(hshParm["@SITEURL"]));
            insertsql = insertsql.Replace("@WEBNAME", EscapeSqlLiteral(hshParm["@WEBNAME"]));
            insertsql = insertsql.Replace("@WEBGUID", EscapeSqlLiteral(hshParm["@WEBGUID"]));
            insertsql = insertsql.Replace("@WEBURL", EscapeSqlLiteral(hshParm["@WEBURL"]));
            // The values are already inside the text, so no parameters are passed.
            this.oConnection.executeInsertQueryNoTrans(insertsql, null);
        }

        /// <summary>
        /// Reads at most 100 rows with status 'Send pending' claimed by the given upload thread,
        /// ordered by submission id. It joins the submission, document-submission and document
        /// tables into one row per document.
        /// </summary>
        public List<PIIBatchItem> GetFileForSubmissions(string threadGuid)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            List<PIIBatchItem> retVal = new List<PIIBatchItem>();
            SqlDataReader sqlDR = null;
            try
            {
                // A null threadGuid throws here inside the try, so it is logged and an empty list
                // is returned.
                parms.Add("@UPLOADTHREAD", threadGuid.ToString());
                string sql = @"SELECT TOP 100 doc.FARMGUID, doc.WAPGUID, doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo, doc.FileName, doc.Attachment, doc.Url, doc.cpDocPiiID, 
                docS.Status as Status, docs.Reason, docs.cpDocPiiSubmissionId, docS.CreatedBy as CreatedBy, docS.LastModifiedBy as LastModifiedBy, docS.INSERTED as INSERTED, 
			            sub.cpPiiSubmissionId, sub.ProfileId as ProfileId, sub.UserId, sub.SubmissionType   
                FROM cpPiiSubmission sub, cpDocPiiSubmission docS, cpDocPii doc 
                WHERE docS.Status = 'Send pending' and docS.UploadThread = @UPLOADTHREAD AND sub.cpPiiSubmissionId = docS.cpPiiSubmissionId and docS.cpDocPiiID = doc.cpDocPiiID 
                ORDER BY docS.cpPiiSubmissionId";

                sqlDR = this.GetDatareaderWParms(sql, parms);
                while (sqlDR.Read())
                {
                    string farmguid = sqlDR["FARMGUID"].ToString();
                    string wapguid = sqlDR["WAPGUID"].ToString();
                    string siteguid = sqlDR["SITEGUID"].ToString();
                    string webguid = sqlDR["WEBGUID"].ToString();
                    string listguid = sqlDR["LISTGUID"].ToString();
                    int listitemno = Convert.ToInt32(sqlDR["ListItemNo"]);
                    string status = sqlDR["Status"].ToString();
                    string reason = sqlDR["Reason"].ToString();
                    string subMiscId = sqlDR["cpPiiSubmissionId"].ToString();
                    string filename = sqlDR["FileName"].ToString();
                    short is_attachment = Convert.ToInt16(sqlDR["Attachment"].ToString());
                    string docurl = sqlDR["Url"].ToString();
                    string docID = sqlDR["cpDocPiiID"].ToString();
                    string docSubId = sqlDR["cpDocPiiSubmissionId"].ToString();
                    string createdBy = sqlDR["CreatedBy"].ToString();
                    string lastModifiedBy = sqlDR["LastModifiedBy"].ToString();
                    // The date goes through its string form, so it is parsed with the current
                    // culture.
                    DateTime timeLastModified = DateTime.Parse(sqlDR["INSERTED"].ToString());
                    string profileId = sqlDR["ProfileId"].ToString();
                    string userId = sqlDR["UserId"].ToString();
                    string submissionType = sqlDR["SubmissionType"].ToString();

                    // docID is passed as CreatePIIBatchItem's DocSubId parameter. DocSubmissionId
                    // is then overwritten with docSubId two lines down, and DocId takes docID.
                    PIIBatchItem pibi = CreatePIIBatchItem(subMiscId, docID, farmguid, siteguid, webguid, listguid, filename, is_attachment, docurl);
                    if (pibi != null)
                    {
                        pibi.listItemNo = listitemno;
                        pibi.submitStatus = status;
                        pibi.Reason = reason;
                        pibi.DocId = docID;
                        pibi.DocSubmissionId = docSubId;
                        pibi.CreatedBy = createdBy;
                        pibi.LastModifiedBy = lastModifiedBy;
                        pibi.TimeLastModified = timeLastModified;
                        // Items read by this query are always marked as first submissions.
                        pibi.ReSubmittedItem = false;
                        pibi.ProfileId = profileId;
                        pibi.UserId = userId;
                        pibi.SubmissionType = submissionType;
                        retVal.Add(pibi);
                    }
                }
                sqlDR.Close();
            }
            catch (Exception ex)
            {
                WriteTrace(TraceLevel.Warning, "Problem encountered getting Send Pending files  " + ex.ToString(), TraceSwitches.CPSP);
            }
            finally
            {
                if (sqlDR != null)
                {
                    sqlDR.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only assigns fields; if an assignment throws, the error is logged and null is returned,
        /// and GetFileForSubmissions skips null items.
        /// </summary>
        public PIIBatchItem CreatePIIBatchItem(string subId, string DocSubId, string farmguid, string siteguid, string webguid, string listguid, string filename, int is_attachment, string docurl)
        {
            PIIBatchItem pibi = new PIIBatchItem();
            try
            {
                pibi.SubmissionId = subId;
                pibi.DocSubmissionId = DocSubId;
                pibi.farmguid = farmguid;
                pibi.siteguid = siteguid;
                pibi.webguid = webguid;
                pibi.listguid = listguid;
                pibi.filename = filename;
                pibi.isAttachment = is_attachment;
                pibi.URL = docurl;
            }
            catch (Exception ex)
            {
                this.WriteTrace(TraceLevel.Error, "PIIOperation: CreatePIIBatchItem failed: jobID: " + subId + "; fileID: " + DocSubId + "; ex: " + ex.ToString(), TraceSwitches.CPSP);
                pibi = null;
            }
            return pibi;
        }

        public void WriteTrace(TraceLevel tl, string message, TraceSwitches ts)
        {
            Logger.Log.WriteTrace(tl, message, ts, true);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal: ab'c becomes 'ab''c'.
        /// A null value throws on ToString, so the user-name callers pass an empty string instead
        /// of null.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return value.ToString().Replace("'", "''");
        }

    }
}
