/*
 * Holds, as string constants, the SQL for the PII submission workflow. The workflow's tables are
 * jobs (cpPiiSubmission), per-document rows (cpDocPiiSubmission), documents (cpDocPii) and scan
 * results (cpDocPiiReturn, cpPiiReturn). Work moves through them in order. Rows in 'Send pending'
 * are claimed for an upload thread and read back by that thread. They then move on to later
 * statuses, and finally scan results are written or merged. The constants use three binding
 * styles: {0}/{1} format slots, quoted '@Name' tokens that are plain SQL text, and unquoted @Name
 * parameters. Each constant must be prepared the way its own text needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CPCACommon
{
    /// <summary>
    /// Constants only, with no state. Because they are const, their text is compiled into calling
    /// assemblies as literals, so callers must be rebuilt to pick up a change.
    /// </summary>
    public static class SqlStatements
    {
        /// <summary>
        /// {0} sits inside single quotes, so the formatted value becomes a string literal compared
        /// against UserName.
        /// </summary>
        public const String CREATE_CP_USER = "INSERT INTO xcUser (UserName) VALUES ('{0}')";
        /// <summary>
        /// Looks up the UserId for a user name through the same quoted {0} slot used by
        /// CREATE_CP_USER.
        /// </summary>
        public const String GET_CP_USER = "SELECT UserId from xcUser where Username = '{0}'";

        /// <summary>
        /// Reads up to 100 'Send pending' rows. The join gives each row its document's location
        /// GUIDs and file data, its own status and audit columns, and its job's ProfileId and
        /// UserId. Ordering by cpPiiSubmissionId keeps the rows of one job together, and TOP 100
        /// caps the batch, so more than 100 waiting rows need further calls.
        /// </summary>
        public const string GET_PENDING_DOCSUBMISSIONS = 
            @"SELECT TOP 100 doc.FARMGUID, doc.WAPGUID, doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo, doc.FileName, doc.Attachment, doc.Url, doc.cpDocPiiID, 
                docS.Status as Status, docs.Reason, docs.cpDocPiiSubmissionId, docS.CreatedBy as CreatedBy, docS.LastModifiedBy as LastModifiedBy, docS.INSERTED as INSERTED, 
			            sub.cpPiiSubmissionId, sub.ProfileId as ProfileId, sub.UserId  
                FROM cpPiiSubmission sub, cpDocPiiSubmission docS, cpDocPii doc 
                WHERE docS.Status = 'Send pending' AND sub.cpPiiSubmissionId = docS.cpPiiSubmissionId and docS.cpDocPiiID = doc.cpDocPiiID ORDER BY docS.cpPiiSubmissionId";

        /// <summary>
        /// Same shape as GET_PENDING_DOCSUBMISSIONS plus SubmissionType, but limited to rows whose
        /// UploadThread equals {0}. This is how a thread reads back the batch it stamped with
        /// UPDATE_TOP_PENDING_FILES or UPDATE_TOP_PENDING_FILES_ALL, so it returns nothing until
        /// one of those has run for that thread value.
        /// </summary>
        public const string GET_THREAD_PENDING_DOCSUBMISSIONS =
            @"SELECT TOP 100 doc.FARMGUID, doc.WAPGUID, doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo, doc.FileName, doc.Attachment, doc.Url, doc.cpDocPiiID, 
                docS.Status as Status, docs.Reason, docs.cpDocPiiSubmissionId, docS.CreatedBy as CreatedBy, docS.LastModifiedBy as LastModifiedBy, docS.INSERTED as INSERTED, 
			            sub.cpPiiSubmissionId, sub.ProfileId as ProfileId, sub.UserId, sub.SubmissionType   
                FROM cpPiiSubmission sub, cpDocPiiSubmission docS, cpDocPii doc 
                WHERE docS.Status = 'Send pending' and docS.UploadThread = '{0}' AND sub.cpPiiSubmissionId = docS.cpPiiSubmissionId and docS.cpDocPiiID = doc.cpDocPiiID 
                ORDER BY docS.cpPiiSubmissionId";

        /// <summary>
        /// Claims a batch by setting UploadThread = {0} on at most 100 unclaimed 'Send pending'
        /// rows, lowest job id first. Rows that already carry a thread are skipped, so calls made
        /// one after another tag different rows. Example: with 250 unclaimed rows, the first call
        /// tags 100, the second 100 and the third the last 50.
        /// </summary>
        public const String UPDATE_TOP_PENDING_FILES = @"UPDATE cpDocPiiSubmission SET UploadThread = '{0}' WHERE cpDocPiiSubmissionId IN
                                                    (SELECT TOP 100 docs.cpDocPiiSubmissionId FROM cpDocPiiSubmission docS 
                                                        WHERE docS.Status = 'Send pending' and UploadThread is null ORDER BY docS.cpPiiSubmissionId)";
        /// <summary>
        /// Claims every unclaimed 'Send pending' row for thread {0} with no 100-row cap, so a
        /// single call can take the whole queue.
        /// </summary>
        public const String UPDATE_TOP_PENDING_FILES_ALL = @"UPDATE cpDocPiiSubmission SET UploadThread = '{0}' WHERE Status = 'Send pending' and UploadThread is null ";

        /// <summary>
        /// Counts all 'Send pending' rows, claimed or not, so the total can exceed what one TOP 100
        /// read returns.
        /// </summary>
        public const string GET_PENDING_DOCSUBMISSIONS_COUNT = @"SELECT COUNT(1) FROM cpDocPiiSubmission doc WHERE doc.Status = 'Send pending'";

        /// <summary>
        /// Lists the scan returns for every document of one job, with the job id placed through a
        /// quoted {0}. The inner join drops documents that have no return row yet.
        /// </summary>
        public const String GET_JOB_DOCS_REVIEWED = @"select pr.cpDocPiiId, pr.SeverityLevel, pr.cpDocPiiReturnId, pr.cpDocPiiSubmissionID 
                                                    from cpDocPiiReturn pr, cpDocPiiSubmission ps1 
                                                    where ps1.cpDocPiiSubmissionId = pr.cpDocPiiSubmissionId 
                                                    and ps1.cpPiiSubmissionId = '{0}'";

        public const String GET_RETURN_ITEMS_FOR_REVIEW = @"select dps.cpPiiSubmissionId, dpr.cpDocPiiSubmissionId, dpr.cpDocPiiID, dpr.WeightNumber, dpr.SeverityLevel, 
                                                                doc.FARMGUID, doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo, doc.FileName, Url, Attachment
                                                            from cpDocPiiSubmission dps, cpDocPiiReturn dpr, cpDocPii doc 
                                                        where dpr.cpDocPiiSubmissionId = dps.cpDocPiiSubmissionId and dps.cpDocPiiId = doc.cpDocPiiId 
                                                            and dps.cpPiiSubmissionId = '@cpPiiSubmissionId'
                                                        order by doc.SITEGUID, doc.WEBGUID, doc.LISTGUID, doc.ListItemNo";

        public const String GET_JOB_DOCS_FOR_ACTIONS = @"Select SiteGuid, WEBGUID, LISTGUID, ListItemNo, cpPiiSubmissionId, d.cpDocPiiID as cpDocPiiID, d.Attachment as attachmentType, d.Url as Url, d.FileName as fileName, d.Title as title 
                                                        FROM cpDocPiiSubmission ds, cpDocPii d WHERE ds.cpDocPiiID = d.cpDocPiiID and cpDocPiiSubmissionId = '@FileId'";

        /// <summary>
        /// Returns the cpPiiActionsTaken rows recorded for one document-submission, or no rows when
        /// none exist.
        /// </summary>
        public const String GET_JOB_DOCS_ACTIONTAKEN = @"Select cpPiiSubmissionId, cpDocPiiSubmissionId, cpDocPiiId 
                                                        From cpPiiActionsTaken where cpDocPiiSubmissionId='@cpDocPiiSubmissionId'";

        /// <summary>
        /// Fetches one rule by id when it is global (FarmId null) or belongs to the given farm.
        /// Both tokens are quoted text to be replaced before running.
        /// </summary>
        public const String GET_REQUESTED_PII_RULE_BY_ID = @"Select cpPiiRuleId, RuleName, SeverityLevel, UserCreatedBy, UpdateDtTime, MildLevelActionDetails, ModerateLevelActionDetails, SevereLevelActionDetails, Status 
                                                            From cpPiiRules 
                                                            Where cpPiiRuleId = '@RuleId' AND (FarmId is null or FarmId = '@FarmId')";

        /// <summary>
        /// Lists the jobs with a given bound ResultStatus, oldest first. Each job carries a
        /// Submitted count of its documents still in 'Submitted', 'In Progress' or any status
        /// beginning with 'Queue'. WITH (NOLOCK) reads without shared locks, so the rows and counts
        /// can reflect uncommitted changes.
        /// </summary>
        public const string GET_SUBMISSIONS_FOR_RETURN_PROCESS_BY_STATUS = @"select cpPiiSubmissionId, SubmissionName, SubmissionText, Inserted, SubmissionType, ScanDuration, JobScope, cpPiiRuleId, UserId,
                                                                        (Select Count(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc 
                                                                            Where doc.cpPiiSubmissionId = s.cpPiiSubmissionId and (doc.Status in ('Submitted', 'In Progress') or doc.status like 'Queue%')) as Submitted 
                                                                            from cpPiiSubmission s WITH (NOLOCK) where ResultStatus = @Status Order by s.Inserted ASC";

        public const string GET_SUBMISSIONS_FOR_RETURN_BY_JOBID = @"select cpPiiSubmissionId, SubmissionName, SubmissionText, Inserted, SubmissionType, ScanDuration, JobScope, cpPiiRuleId, UserId,
                                                                (Select Count(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc 
                                                                    Where doc.cpPiiSubmissionId = s.cpPiiSubmissionId and (doc.Status in ('Submitted', 'In Progress') or doc.status like 'Queue%')) as Submitted 
                                                                    from cpPiiSubmission s WITH (NOLOCK) where cpPiiSubmissionId=@JobId Order by s.Inserted ASC";

        /// <summary>
        /// Maps a document-submission to its cpDocPiiId and to its job's cpPiiReturnId. The left
        /// outer join still returns the row, with a null cpPiiReturnId, when the job has no
        /// cpPiiReturn yet.
        /// </summary>
        public const String GET_DOCID_FROM_SUB = @"select cpDocPiiId, cpPiiReturnId from cpDocPiiSubmission ds
             left outer join cpPiiReturn s on ds.cpPiiSubmissionId = s.cpPiiSubmissionid where ds.cpDocPiiSubmissionId = '@cpDocPiiSubmissionId' ";

        /// <summary>
        /// Counts a job's documents still in 'Send pending', 'Submitted', 'In Progress' or any
        /// 'Queue…' status. Unlike the Submitted subqueries it also counts 'Send pending', so zero
        /// means every document has left all of these states.
        /// </summary>
        public const string GET_SUBMITTED_DOCS_COUNT = @"select COUNT(doc.cpDocPiiSubmissionId) FROM cpDocPiiSubmission doc WITH (NOLOCK) 
             where  (doc.Status in ('Send pending', 'Submitted', 'In Progress') or doc.status like 'Queue%') and doc.cpPiiSubmissionId = @SubGuid ";

        /// <summary>
        /// Releases the claims held by threads missing from the {0} list, so a listed thread can
        /// claim those rows again. {0} must be a non-empty, comma-separated list of quoted values,
        /// since IN () is invalid. Example: with 'T1','T2', pending rows held by T3 are set back to
        /// null. Rows whose UploadThread is already null are untouched, because NOT IN never
        /// matches null.
        /// </summary>
        public const string UPDATE_SUBDOC_THREADS = "update cpDocPiiSubmission set UploadThread = null where Status = 'Send pending' and UploadThread NOT IN ({0})";
        /// <summary>
        /// Sets the status {0} on every document-submission whose id appears in {1}. {1} needs the
        /// same ready-to-run, comma-separated form as the thread list.
        /// </summary>
        public const string UPDATE_PIISUBDOC = "Update cpDocPiiSubmission set Status = '{0}' where cpDocPiiSubmissionId in ({1})";
        /// <summary>
        /// Parameter-bound form that changes the status of a single document-submission.
        /// </summary>
        public const string Update_PIISUBDOCOLD = @"Update cpDocPiiSubmission set Status = @newStatus where cpDocPiiSubmissionId = @cpDocPiiSubmissionId ";

        /// <summary>
        /// Writes one return row using the id supplied by the caller and the server's GETDATE().
        /// Unlike UPDATE_DOC_RETURN it never checks for an existing row first.
        /// </summary>
        public const string INSERT_DOC_PII_Return = @"Insert into cpDocPiiReturn (cpDocPiiReturnId, cpDocPiiID, cpDocPiiSubmissionId, PiiDetail, FileName, WeightNumber, SeverityLevel, cpPiiRuleId, INSERTED)
     values ( @cpDocPiiReturnId, @cpDocPiiID, @cpDocPiiSubmissionId, @PiiDetail, @FileName, @WeightNumber, @SeverityLevel, @cpPiiRuleId, GETDATE() ) ";

        /// <summary>
        /// Sets a job's ResultStatus together with its ScanDuration. Update_Pii_Submission_Status
        /// sets only the status, and Update_Pii_Submission_Rule_And_Status sets the status with the
        /// rule id.
        /// </summary>
        public const string Update_PIISubResultDurationAndStatus = @"Update cpPiiSubmission set ResultStatus = @piiStatus, ScanDuration = @duration where cpPiiSubmissionId = @cpPiiSubmissionId ";

        public const string Update_Pii_Submission_Status = @"Update cpPiiSubmission set ResultStatus = @piiStatus where cpPiiSubmissionId = @cpPiiSubId ";

        /// <summary>
        /// Changes the status on the document row itself, separate from the per-job status kept in
        /// cpDocPiiSubmission.
        /// </summary>
        public const string Update_PIIDoc_RESULTS = "Update cpDocPii set Status = @newStatus where cpDocPiiId = @cpDocPiiId ";

        /// <summary>
        /// Replaces the detail text and rule of one return row, leaving its weight and severity as
        /// they are.
        /// </summary>
        public const string Update_PIIReturn_RESULTS = "Update cpDocPiiReturn set PIIDetail = @piiDetail, cpPiiRuleId = @piiRuleId where cpDocPiiReturnId = @cpDocPiiReturnId ";

        public const string Update_PIIDoc_Return_Results = "Update cpDocPiiReturn set SeverityLevel = @SeverityLevel where cpDocPiiReturnId = @cpDocPiiReturnId";

        public const string Update_Pii_Submission_Rule_And_Status = @"Update cpPiiSubmission set ResultStatus = @piiStatus, cpPiiRuleId = @cpPiiRuleId where cpPiiSubmissionId = @cpPiiSubId ";

        /// <summary>
        /// Adds a job-level scan summary row, stamped with the server time.
        /// </summary>
        public const string INSERT_PII_FILE_RETURN = @"INSERT INTO cpPiiReturn (cpPiiReturnId, cpPiiSubmissionId, FileResults, ScanDuration, INSERTED, FilesProcessed, ScanStatus)
                                                   values (@cpPiiReturnId, @cpPiiSubmissionId, @FileResults, @ScanDuration, GETDATE(), @FilesProcessed, @ScanStatus) ";

        public const string INSERT_TASK_DETAIL =
            @"SET ANSI_WARNINGS OFF
            INSERT INTO xcTaskDetail (TaskId, FARMGUID, WAPGUID, WAP, SITEGUID, [SITE], SITEURL, WEBGUID, [Subject], Operation, WEB, WEBURL, IsError)
            VALUES ( '@TaskId', '@FARMGUID', '@WAPGUID', '@WAPNAME', '@SITEGUID', '@SITENAME', '@SITEURL', '@WEBGUID', '@Subject', '@Operation', '@WEBNAME', '@WEBURL', @IsError)";

        /// <summary>
        /// Reads the stored compliance token, refresh token and expiry for a farm and a user name,
        /// both given as quoted text tokens.
        /// </summary>
        public const string GET_COMPLIANCE_INFO =
            @"SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry FROM cpPiiUser pu, xcUser cu WHERE pu.UserId = cu.UserId AND pu.FARMGUID = '@FARMGUID' AND cu.UserName = '@USERNAME'";

        /// <summary>
        /// Same values found by bound farm and user id, also returning UserName.
        /// </summary>
        public const string GET_COMPLIANCE_INFO_BY_ID =
            @"SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry, UserName FROM cpPiiUser pu, xcUser cu WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID AND cu.UserId = @USERID";

        /// <summary>
        /// Returns every user's compliance tokens and user id for one farm.
        /// </summary>
        public const string GET_COMPLIANCE_INFO_ALL =
            @"SELECT ComplianceToken, ComplianceRefreshToken, ComplianceExpiry, UserName, cu.UserId FROM cpPiiUser pu, xcUser cu WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID";

        public const string UPDATE_USER_COMPLIANCE = @"BEGIN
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
        END";


        public const string UPDATE_DOC_ATTACHMENTS = @"BEGIN
            DECLARE @CPDOCID UNIQUEIDENTIFIER;
            DECLARE @CPDOCSUBID UNIQUEIDENTIFIER;
            DECLARE @CPSUBID UNIQUEIDENTIFIER;
            DECLARE @SEARCHTERMID VARCHAR(MAX);
  		    DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @SID INT;

	        SELECT @CPDOCID = c.cpDocPiiID, @CPSUBID = s.cpPiiSubmissionId
	        FROM cpDocPii d, cpDocPiiSubmission s, cpDocPii c
	        WHERE d.cpDocPiiID = s.cpDocPiiID 
	        AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        AND d.FarmGuid = c.FARMGUID AND d.WAPGuid = c.WAPGUID AND d.SITEGUID = c.SITEGUID
	        AND d.WEBGUID = c.WEBGUID AND d.LISTGUID = c.LISTGUID AND d.ListItemNo = c.ListItemNo
	        AND d.Url = c.Url AND c.Attachment = 4
	        AND c.FileName = @FILENAME

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN
		        SELECT @CPDOCSUBID = cpDocPiiSubmissionId
		        FROM cpDocPiiSubmission 
		        WHERE cpDocPiiID = @CPDOCID AND cpPiiSubmissionId = @CPSUBID
	        END

	        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
	        BEGIN
		        SELECT @CPDOCRETURNID = cpDocPiiReturnId
		        FROM cpDocPiiReturn
		        WHERE cpDocPiiSubmissionId = @CPDOCSUBID and cpDocPiiID = @CPDOCID
	        END

	        IF @CPDOCID IS NOT NULL AND LEN(@CPDOCID) > 0
	        BEGIN

		        UPDATE cpDocPii SET status = @STATUS
		        WHERE cpDocPiiID = @CPDOCID

		        IF @CPDOCSUBID IS NOT NULL AND LEN(@CPDOCSUBID) > 0
		        BEGIN
			        UPDATE cpDocPiiSubmission SET status = @STATUS
			        WHERE cpDocPiiSubmissionId = @CPDOCSUBID
		        END
		        ELSE
		        BEGIN
			        SET @CPDOCSUBID = NEWID()
						  
			        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
			        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
			        FROM cpDocPiiSubmission s 
			        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
		
		        IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
		        BEGIN
			        UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAILS, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
			        WHERE cpDocPiiReturnId = @CPDOCRETURNID
		        END
		        ELSE
		        BEGIN
			        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
			        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
			        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
		        END
	        END
	        ELSE
	        BEGIN
		        SET @CPDOCID = NEWID()
		        SET @CPDOCSUBID = NEWID()
						  
		        Insert Into cpDocPii (FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, [status], [FileName],  Attachment, cpDocPiiID)
		        SELECT FarmGuid, WAPGuid, SITEGUID, WEBGUID, LISTGUID, ListItemNo, Url, d.[status], @FILENAME, 4, @CPDOCID 
			        from cpDocPii d, cpDocPiiSubmission s 
		        where d.cpDocPiiID = s.cpDocPiiID AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiSubmission (cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, cpDocPiiSubmissionId, cpDocPiiID)
		        SELECT cpPiiSubmissionId, SubmissionItemNo, Reason, [Status], CreatedBy, LastModifiedBy, @CPDOCSUBID, @CPDOCID
		        FROM cpDocPiiSubmission s 
		        where s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID

		        INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], cpPiiRuleId, [FileName], cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
		        SELECT @PIIDETAILS, @WEIGHTNUMBER, @SEVERITYLEVEL, cpPiiRuleId, @FILENAME, @CPDOCSUBID, @CPDOCID ,NEWID()
		        FROM cpDocPiiReturn r where r.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
	        END

        	set @SEARCHTERMID = @SEARCHTERMS

	        WHILE charindex(',',@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId
  				  FROM cpPiiDocSearchTermXref
				 WHERE cpDocPiiSubmissionId = @CPDOCSUBID
				   AND SearchTermId = left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1)

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , left(@SEARCHTERMID,charindex(',',@SEARCHTERMID)-1))
                END

                set @SEARCHTERMID = right(@SEARCHTERMID,len(@SEARCHTERMID)-charindex(',',@SEARCHTERMID))
	        END

	        if LEN(@SEARCHTERMID) > 0
	        BEGIN
		        SET @SID = NULL
		        SELECT @SID = SearchTermId FROM cpPiiDocSearchTermXref WHERE cpDocPiiSubmissionId = @CPDOCSUBID AND SearchTermId = @SEARCHTERMID

                IF @SID IS NULL
		        BEGIN
                    INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId , SearchTermId) VALUES (@CPDOCSUBID , @SEARCHTERMID)
                END
	        END

        END";

        public const string UPDATE_DOC_RETURN = @"BEGIN
            DECLARE @CPDOCRETURNID UNIQUEIDENTIFIER;
            DECLARE @CPDOCID UNIQUEIDENTIFIER;

            SELECT @CPDOCID = d.cpDocPiiID
                FROM cpDocPii d, cpDocPiiSubmission s
                WHERE d.cpDocPiiID = s.cpDocPiiID 
                AND s.cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
            
            select @CPDOCRETURNID = cpDocPiiReturnId
              from cpDocPiiReturn 
             where cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID
               and cpDocPiiID = @CPDOCID

   		
	            IF @CPDOCRETURNID IS NOT NULL AND LEN(@CPDOCRETURNID) > 0
                BEGIN
                    UPDATE cpDocPiiReturn set PiiDetail = @PIIDETAIL, WeightNumber = @WEIGHTNUMBER, SeverityLevel = @SEVERITYLEVEL
 		             WHERE cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID and cpDocPiiID = @CPDOCID
                END
                ELSE
                BEGIN
                    INSERT INTO cpDocPiiReturn (PiiDetail, [WeightNumber], [SeverityLevel], [FileName], cpPiiRuleId, cpDocPiiSubmissionID, cpDocPiiID, cpDocPiiReturnId)
                    VALUES( @PIIDETAIL, @WEIGHTNUMBER, @SEVERITYLEVEL, @FILENAME, @CPPIIRULEID, @CPDOCPIISUBMISSIONID, @CPDOCID, NEWID() )
                END
        END";

        /// <summary>
        /// Lists every document-submission still in 'Submitted', 'In Progress' or 'Queued' across
        /// all jobs, oldest job first. Attachment rows of the kind UPDATE_DOC_ATTACHMENTS creates
        /// (Attachment = 4) are left out. Only the exact status 'Queued' matches here, whereas the
        /// count queries accept anything beginning with 'Queue'. The (NOLOCK) hint applies to
        /// cpdocpii alone.
        /// </summary>
        public const string GET_FILE_SUBMISSIONS_FOR_RETURN =
            @"select s.cpPiiSubmissionId, s.Inserted, s.SubmissionType, s.cpPiiRuleId, s.UserId, sd.cpDocPiiSubmissionId, sd.Status, d.SITEGUID, d.WEBGUID, d.LISTGUID, d.ListItemNo, d.Attachment
   from cpPiiSubmission s, cpDocPiiSubmission sd, cpdocpii d (NOLOCK) 
  where sd.cpPiiSubmissionId = s.cpPiiSubmissionId 
    and d.cpDocPiiID = sd.cpDocPiiID
  	and sd.Status in ('Submitted', 'In Progress', 'Queued') 
    and d.Attachment <> 4 
  Order by s.Inserted ASC";

        /// <summary>
        /// Reads the search term ids linked to one document-submission, as added by
        /// UPDATE_DOC_ATTACHMENTS or INSERT_FILE_SEARCHTERM_XREF.
        /// </summary>
        public const string GET_All_SEARCH_TERMS = "SELECT SearchTermId FROM cpPiiDocSearchTermXref Where cpDocPiiSubmissionId = @CPDOCPIISUBMISSIONID";

        /// <summary>
        /// Adds one link without checking for an existing pair, unlike the loop in
        /// UPDATE_DOC_ATTACHMENTS, which skips pairs already present.
        /// </summary>
        public const string INSERT_FILE_SEARCHTERM_XREF = "INSERT INTO cpPiiDocSearchTermXref (cpDocPiiSubmissionId, SearchTermId) VALUES (@CPDOCPIISUBMISSIONID, @SEARCHTERMID)";
    }
}
