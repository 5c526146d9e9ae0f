/*
 * Holds the SQL text that the discovery service runs against its own reporting tables and against
 * SharePoint configuration, content and usage databases. Most write paths follow one pattern. A
 * run logs its start and fills the _MIRROR tables tagged with a TASKID. It then deletes live rows
 * that the mirror duplicates and copies the mirror rows into the live tables for the same farm and
 * task. Days are numbered as the DATEDIFF in days from the fixed base Convert(datetime,36524), and
 * xcDay, xcSiteInfo and xcDiscoveryLog all share that numbering. Reporting queries join
 * xcSiteInfo, xcTopHierarchy and xcDay to read storage and activity over a date range.
 */
namespace DiscoveryService.Common
{
    public static class SqlStatements
    {
        /// <summary>
        /// Creates a per-site work row with the caller's Permissions and Analytics flags. Hiearchy
        /// is written as 0 here and in UPDATE_DISCOVERY_SITEWORK, so no statement in this class
        /// sets it to another value. Nothing checks for an existing farm/site row first;
        /// SELECT_NON_DISCOVERY_SITEWORK lists the sites that have none.
        /// </summary>
        public const string INSERT_DISCOVERY_SITEWORK = @"INSERT INTO xcDiscoverySiteWork (FARMGUID, SITEGUID, Permissions, Analytics, Hiearchy)
              VALUES (@FARMGUID, @SITEGUID, @Permissions, @Analytics, 0)";
        public const string INSERT_TASKLOG = @"INSERT   INTO xcTaskLog (FARMGUID,TaskId, UserId, TaskType, Info) VALUES (@FARMGUID, @TASKID, @USERID, @TYPE, @INFO)";
        public const string INSERT_TASK_DETAIL = @"SET ANSI_WARNINGS OFF 
             INSERT INTO xcTaskDetail ( TaskId, FARMGUID, [Subject], Operation, IsError) VALUES ( @TASKID, @FARMGUID, @SUBJECT, @OPERATION, 0)";
        /// <summary>
        /// Overwrites both flags on an existing farm/site row and resets Hiearchy to 0. When no row
        /// matches, it changes nothing and raises no error, so new sites need
        /// INSERT_DISCOVERY_SITEWORK instead.
        /// </summary>
        public const string UPDATE_DISCOVERY_SITEWORK = @"Update xcDiscoverySiteWork set Permissions = @Permissions, Analytics = @Analytics, Hiearchy = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID";
        /// <summary>
        /// Returns name, GUID and URL of each site collection (isSite = 1) of the farm. The inner
        /// join drops hierarchy sites that have no work row.
        /// </summary>
        public const string SELECT_DISCOVERY_SITEWORK = @"select xcTopHierarchy.Site, xcTopHierarchy.SiteGuid, xcTopHierarchy.SiteUrl 
                from xcTopHierarchy Inner Join xcDiscoverySiteWork ON xcDiscoverySiteWork.FARMGUID = xcTopHierarchy.FARMGUID and xcDiscoverySiteWork.SITEGUID = xcTopHierarchy.SITEGUID
               Where xcTopHierarchy.isSite = 1 and @PERMISSIONSORANALYTICS and xcTopHierarchy.FARMGUID = @FARMGUID ";
        /// <summary>
        /// Lists site GUIDs of the farm that are sites in xcTopHierarchy but have no
        /// xcDiscoverySiteWork row. Both farm and site must match for a row to count as present, so
        /// the same site GUID under another farm does not hide it.
        /// </summary>
        public const string SELECT_NON_DISCOVERY_SITEWORK = @"SELECT t.SITEGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and NOT EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID)";
        /// <summary>
        /// Returns WAP, site and web GUIDs for every hierarchy row marked ISSECURITYUNIQUE whose
        /// site has Permissions = 1 in the work table. The rows are not limited to isSite = 1, so
        /// individual webs are included. The ORDER BY groups rows by WAP and then site, so a caller
        /// walking the result sees all webs of one site together.
        /// </summary>
        public const string SELECT_SITEWORK_HIERARCHY_UNIQUE = @"Select h.WAPGUID, h.SITEGUID, h.WEBGUID
              From xcTopHierarchy h, xcDiscoverySiteWork w 
             Where h.FARMGUID = w.FARMGUID 
               and h.SITEGUID = w.SITEGUID
               and h.ISSECURITYUNIQUE = 1 
               and w.Permissions = 1
               and w.FARMGUID = @FARMGUID
              order by h.wapguid, h.SITEGUID ";
        /// <summary>
        /// Returns distinct WAPs of the farm that hold at least one site collection flagged for
        /// Permissions. A WAP whose sites are all unflagged, or lack a work row, is left out.
        /// </summary>
        public const string SELECT_WAPS_SITEWORK_PERMS = @"SELECT Distinct t.WAPGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Permissions = 1)";
        /// <summary>
        /// Same as SELECT_WAPS_SITEWORK_PERMS, but tests the Analytics flag instead of Permissions.
        /// </summary>
        public const string SELECT_WAPS_SITEWORK_ANALYTICS = @"SELECT Distinct t.WAPGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Analytics = 1)";
        /// <summary>
        /// Returns site GUIDs rather than WAPs for the farm's sites whose work row has Permissions
        /// = 1. No DISTINCT is used, so a site listed more than once as isSite in xcTopHierarchy
        /// appears more than once.
        /// </summary>
        public const string SELECT_HIEARCHY_SITEWORK_PERMS = @"SELECT t.SITEGUID from xcTopHierarchy t
                where t.IsSite = 1 and t.FarmGuid = @FARMGUID 
                  and EXISTS (Select Siteguid from xcDiscoverySiteWork w where w.SITEGUID=t.SITEGUID and w.FARMGUID = t.FARMGUID and w.Permissions = 1)";
        /// <summary>
        /// Returns every site-collection GUID of the farm from xcTopHierarchy, with no work-table
        /// filter and no ordering.
        /// </summary>
        public const string SELECT_XCTOPHIERARCHY_SITES = @"SELECT t.SITEGUID from xcTopHierarchy t where t.IsSite = 1 and t.FarmGuid = @FARMGUID ";
        /// <summary>
        /// Reads site IDs directly from the SiteMap table of the SharePoint_Config database. Rows
        /// are ordered by ApplicationId and then Path, so the sites of one application arrive
        /// together.
        /// </summary>
        public const string SELECT_SITEMAP_SITES = @"SELECT ID from [SharePoint_Config].[dbo].[SiteMap] 
               Where DeleteTransactionId = ''
               order by ApplicationId, Path";
        /// <summary>
        /// Removes only rows with both flags cleared. Clearing one flag with
        /// UPDATE_DISCOVERY_SITEWORK_PERMISSIONS or UPDATE_DISCOVERY_SITEWORK_ANALYTICS and then
        /// running this deletes the row only once the other flag is also 0. For example,
        /// Permissions 1 and Analytics 0, after clearing Permissions, becomes 0/0 and is removed.
        /// </summary>
        public const string DELETE_DISCOVERY_SITEWORK = @"DELETE From xcDiscoverySiteWork Where Permissions = 0 and Analytics = 0 and FARMGUID = @FARMGUID";
        /// <summary>
        /// Deletes every work row of the farm unconditionally, whatever its flags.
        /// </summary>
        public const string DELETE_DISCOVERY_SITEWORK_ALL = @"DELETE From xcDiscoverySiteWork Where FARMGUID = @FARMGUID";
        /// <summary>
        /// Clears only Permissions for one site; the row stays until DELETE_DISCOVERY_SITEWORK
        /// finds both flags at 0.
        /// </summary>
        public const string UPDATE_DISCOVERY_SITEWORK_PERMISSIONS = @"Update xcDiscoverySiteWork set Permissions = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID";
        /// <summary>
        /// Clears only Analytics for one site; it is the counterpart of
        /// UPDATE_DISCOVERY_SITEWORK_PERMISSIONS.
        /// </summary>
        public const string UPDATE_DISCOVERY_SITEWORK_ANALYTICS = @"Update xcDiscoverySiteWork set Analytics = 0 Where FARMGUID = @FARMGUID and SITEGUID = @SITEGUID";
        /// <summary>
        /// Adds today's xcDay row if it is absent. DayId is the day count from the fixed base date
        /// to now. FullDate is now converted to yyyy-mm-dd text with style 120 and back, which
        /// drops the time and leaves midnight. The NOT EXISTS makes repeat calls on the same day
        /// insert nothing, and IsHistorical starts at 0.
        /// </summary>
        public const string INSERT_DAY = @"INSERT INTO xcDay (DayId,FullDate,IsHistorical) 
             SELECT DATEDIFF(day,Convert(datetime,36524),GetDate()) ,
                    CONVERT(datetime,CONVERT(char(10),GETDATE(),120),120),0 
              WHERE NOT EXISTS (SELECT DayId from xcDay where DayId=DATEDIFF(day,Convert(datetime,36524),GetDate()))";
        /// <summary>
        /// Deletes live xcSiteInfo rows of the farm on the newest DayId in xcSiteInfo_MIRROR, but
        /// only for sites that have a mirror row for the farm. Running it before
        /// DSC_INSERT_XCSITEINFO, which inserts on that same DayId, makes a second run on one day
        /// replace rows instead of duplicating them. The MAX(DayId) is taken over the whole mirror
        /// table, not just this farm. An empty mirror gives NULL, and nothing is deleted.
        /// </summary>
        public const string DELETE_SITEINFO_FOR_TODAY = @"DELETE FROM xcSiteInfo  
              WHERE xcSiteInfo.FARMGUID= @FARMGUID 
                and xcSiteInfo.DayId= (SELECT MAX(DayId) from xcSiteInfo_MIRROR) 
                and EXISTS (SELECT SITEGUID FROM xcSiteInfo_MIRROR M where xcSiteInfo.SITEGUID=M.SITEGUID and M.FARMGUID = @FARMGUID ) ";
        /// <summary>
        /// Returns the latest EndTime that is strictly earlier than the farm's overall latest
        /// EndTime, i.e. the second-newest distinct end time. For end times T1 &lt; T2 &lt; T3 it
        /// returns T2, and with only one distinct end time it returns NULL. Rows still holding the
        /// unfinished-run marker from INSERT_DISCOVERY_LOG also take part, so one finished run plus
        /// one unfinished run returns that marker.
        /// </summary>
        public const string GET_PROCESS_STATS_TIME = @"SELECT max(EndTime) as ProcessStatsTime
             FROM xcDiscoveryLog WHERE FARMGUID= @FARMGUID
             AND (EndTime < (SELECT Max(EndTime) FROM xcDiscoveryLog WHERE FARMGUID= @FARMGUID))";

        /// <summary>
        /// Returns the farm's newest EndTime. If the farm has no rows the result is NULL, and if it
        /// has only unfinished runs the result is their marker value.
        /// </summary>
        public const string LAST_DISCOVERY = @"select Max(EndTime) from xcDiscoveryLog WHERE FARMGUID= @FARMGUID";
        /// <summary>
        /// Returns the newest INSERTED among all of the site's hierarchy rows, webs included, or
        /// NULL when the site has none.
        /// </summary>
        public const string LAST_DISCOVERY_FOR_SITE = @"select Max(INSERTED) from xcTopHierarchy WHERE FARMGUID= @FARMGUID and SITEGUID= @SITEGUID";
        /// <summary>
        /// Returns INSERTED for one web, or the current server time when no row matches. The inner
        /// SELECT is used as a scalar, so SQL Server raises an error if more than one row matches
        /// the farm/site/web triple.
        /// </summary>
        public const string LAST_DISCOVERY_FOR_WEB = @"Select ISNULL((select Inserted from xcTopHierarchy WHERE FARMGUID= @FARMGUID and WEBGUID= @WEBGUID and SITEGUID= @SITEGUID), GETDATE())";
        /// <summary>
        /// Fills one missing day per gap. For every xcDay row whose next DayId is absent and whose
        /// FullDate is more than a day before now, it inserts DayId+1 with FullDate+1 and the same
        /// IsHistorical. NOT EXISTS sees the table as it was before the insert, so rows 100 and 104
        /// get only 101 on the first run and need three runs to close the gap. The newest row also
        /// gets a successor once it is older than now minus one day.
        /// </summary>
        public const string REPAIR_DAYS = @"INSERT INTO xcDay   (DayId, FullDate, IsHistorical) SELECT DayId+1, FullDate+1, IsHistorical
                                              FROM xcDay where NOT EXISTS (Select DayId from xcDay d where d.DayId=xcDay.DayId+1) and xcDay.FullDate<GetDate() - 1";
        /// <summary>
        /// Returns the server's current time as the datetime START and as style-120 text DT.
        /// </summary>
        public const string GET_DATE = @"SELECT GetDate()as START, CONVERT(char, GETDATE(), 120) as DT, '' as TASKID";
        /// <summary>
        /// Opens a run row. EndTime is set to the unfinished-run marker that UPDATE_DISCOVERY_LOG
        /// and DELETE_OLD_STARTS look for, and DayId is today's day number computed as in
        /// INSERT_DAY.
        /// </summary>
        public const string INSERT_DISCOVERY_LOG = @"INSERT INTO xcDiscoveryLog (FARMGUID,StartTime, EndTime, UserPerformed, DayId, TASKID) VALUES(@FARMGUID, @StartTime, Convert(datetime,'1900-01-01'), @UserPerformed, DATEDIFF(day,Convert(datetime,36524),GetDate()), @TASKID)";
        public const string UPDATE_DISCOVERY_LOG = @"UPDATE xcDiscoveryLog SET EndTime=GetDate(), DayId= DATEDIFF(day,Convert(datetime,36524),GetDate()) WHERE FARMGUID= @FARMGUID  and StartTime= @StartTime and EndTime=Convert(datetime,'1900-01-01')";
        /// <summary>
        /// Returns StartTime and TASKID of the farm's runs whose DayId maps to an xcDay row dated
        /// today, finished and unfinished alike. The join drops a run whose DayId has no xcDay row,
        /// so today's row from INSERT_DAY must exist for runs to be found.
        /// </summary>
        public const string GET_DISCOVERY_STARTED = @"select StartTime as START, TASKID from xcDiscoveryLog, xcDay
               where xcDiscoveryLog.DayId = xcDay.DayId
                 and xcDiscoveryLog.FARMGUID= @FARMGUID 
                 and xcDay.FullDate = Convert(date,GetDate())";
       public const string GET_LAST_PROCESSED = @"SELECT TOP 1 SITEGUID,WAPGUID,WEBGUID from xcTopHierarchy_MIRROR WHERE FARMGUID = @FARMGUID and SLEVEL <= @CUTLEVEL and TASKID= @TASKID ORDER BY INSERTED DESC";
       /// <summary>
       /// Reads every mirror site-info row for one farm and site, across all tasks.
       /// </summary>
       public const string GET_LAST_SITEINFO = @"SELECT * from xcSiteInfo_MIRROR  WHERE FARMGUID = @FARMGUID and SITEGUID= @SITEGUID";
       /// <summary>
       /// Deletes the mirror site-info rows for one farm and site, across all tasks.
       /// </summary>
       public const string DELETE_LAST_SITEINFO = @"DELETE from xcSiteInfo_MIRROR  WHERE FARMGUID = @FARMGUID and SITEGUID= @SITEGUID";
       /// <summary>
       /// Deletes every run row of the farm that still carries the unfinished-run marker, including
       /// a run that is in progress. UPDATE_DISCOVERY_LOG then finds nothing to close for that run.
       /// </summary>
       public const string DELETE_OLD_STARTS = @"delete from xcDiscoveryLog where EndTime=CONVERT(datetime,'1900-01-01') and FARMGUID= @FARMGUID";
       /// <summary>
       /// Returns the newest WAP among the task's WAPRIGHTS_MIRROR rows that has no
       /// xcTopHierarchy_MIRROR row at all. The inner check is not limited to a farm or task, so
       /// any mirror hierarchy row for that WAP excludes it.
       /// </summary>
       public const string GET_LAST_PROCESSED_WAP = @"SELECT TOP 1 WAPGUID from WAPRIGHTS_MIRROR w WHERE FARMGUID = @FARMGUID and TASKID= @TASKID AND 
             NOT EXISTS (SELECT WAPGUID from xcTopHierarchy_MIRROR m WHERE m.WAPGUID=w.WAPGUID ) ORDER BY INSERTED DESC";
       public const string GET_STORAGE = @"SELECT 1, Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, xcTopHierarchy.WAPGUID, xcTopHierarchy.WAP, 
  Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL, xcTopHierarchy.CONTENTDB as CONTENTDB, 
  xcTopHierarchy.WEBURL, xcSiteInfo.ListCount, xcSiteInfo.SiteCount, 
  xcSiteInfo.FileCount, xcSiteInfo.Owner, xcSiteInfo.Size, xcSiteInfo.SizeRaw, xcSiteInfo.Quota, xcSiteInfo.Inserted, 0 as rowOrder
  FROM xcSiteInfo 
  INNER JOIN xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
  INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId where xcDay.FullDate <= @ENDDATE AND xcDay.FullDate >= @STARTDATE 
  And xcTopHierarchy.FARMGUID= @FARMGUID";
       public const string GET_STORAGE_OLD = @"SELECT xcAdminAccess.isAdmin, Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, xcTopHierarchy.WAPGUID, xcTopHierarchy.WAP, 
  Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL, xcTopHierarchy.CONTENTDB as CONTENTDB, 
  xcTopHierarchy.WEBURL, xcSiteInfo.ListCount, xcSiteInfo.SiteCount, 
  xcSiteInfo.FileCount, xcSiteInfo.Owner, xcSiteInfo.Size, xcSiteInfo.SizeRaw, xcSiteInfo.Quota, xcSiteInfo.Inserted, 0 as rowOrder
  FROM xcSiteInfo 
  INNER JOIN xcUser INNER JOIN xcAdminAccess ON xcUser.UserId = xcAdminAccess.UserId AND xcUser.UserName= @USERNAME and xcAdminAccess.IsSiteAdmin=1 
  INNER JOIN xcTopHierarchy ON xcAdminAccess.WEBGUID = xcTopHierarchy.WEBGUID and xcAdminAccess.SITEGUID = xcTopHierarchy.SITEGUID and xcAdminAccess.FARMGUID = xcTopHierarchy.FARMGUID 
            ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
  INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId where xcDay.FullDate <= @ENDDATE AND xcDay.FullDate >= @STARTDATE 
  And xcTopHierarchy.FARMGUID= @FARMGUID";
       public const string GET_ACTIVITY = @"SELECT ( 1 & (xcTopHierarchy.isHistorical +1)) as isAdmin ,
  Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID,
  xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
   Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, 
   xcTopHierarchy.WAP,
   Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, 
   xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
   Convert(varchar(50),xcTopHierarchy.WEBURL) as WEBURL,
   (select S.ListCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as ListCount,
   (select S.SiteCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as SiteCount,   
   (select S.filecount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as FileCount,
   (select S.Owner from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as Owner,
   (SELECT MIN(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId  where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as MinDate,
   (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId  where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1) as MaxDate,
   (SELECT SUM(S.Hits) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID  and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE ) as Hits,
   (SELECT SUM(S.USERS)/(DateDiff(day, (select MIN(D1.FullDate) 
      from xcSiteInfo S1 
      INNER JOIN xcDay D1 on S1.DayId = D1.DayId 
      where S1.isANL=1 and S1.SITEGUID=xcTopHierarchy.SITEGUID and S1.FARMGUID = xcTopHierarchy.FARMGUID and D1.FullDate <= @ENDDATE AND D1.FullDate >= @STARTDATE AND S1.USERS>0), @ENDDATE) +1) 
   from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
   where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as OldUsers,
     (select isnull(sum(users),0)/(select datediff (day, @STARTDATE, @ENDDATE )+ 1)
 from xcSiteInfo s, xcDay d where d.dayid = s.dayid and s.isANL=1 and s.siteguid = xcTopHierarchy.SITEGUID
 and D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as Users,
    1 as isANL, '' as Experience,  
    0 as rowOrder, 
    xcTopHierarchy.isHistorical,
   (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID   and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
   FROM xcTopHierarchy  
   where exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and S.isANL = 1)  
   and xcTopHierarchy.IsSite=1 
   and xcTopHierarchy.FARMGUID= @FARMGUID  
union
 SELECT (1 & (xcTopHierarchy.isHistorical +1)) as isAdmin ,Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
   Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, xcTopHierarchy.WAP,
   Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
   xcTopHierarchy.WEBURL, xcSiteInfo.ListCount, xcSiteInfo.SiteCount, xcSiteInfo.FileCount, xcSiteInfo.Owner, xcDay.FullDate as MinDate, xcDay.FullDate as MaxDate,
   Hits, 0 as OldUsers, Users, 0 as isANL, '' as Experience, 0 as rowOrder, xcTopHierarchy.isHistorical,
    (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
   FROM xcSiteInfo 
       INNER JOIN xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
       INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId 
  where not exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId 
            and  D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE 
            and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and S.isANL = 1)  and 
  xcDay.FullDate = @ENDDATE and isANL=0 and xcTopHierarchy.FARMGUID= @FARMGUID 
  ORDER BY 17 desc";


       public const string GET_ACTIVITY_OLD = @"SELECT ( xcAdminAccess.isAdmin & (xcTopHierarchy.isHistorical +1)) as isAdmin ,
  Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID,
  xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
   Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, 
   xcTopHierarchy.WAP,
   Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, 
   xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
   Convert(varchar(50),xcTopHierarchy.WEBURL) as WEBURL,
   (select S.ListCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as ListCount,
   (select S.SiteCount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as SiteCount,   
   (select S.filecount from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as FileCount,
   (select S.Owner from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where  S.SITEGUID=xcTopHierarchy.SITEGUID  and S.FARMGUID = xcTopHierarchy.FARMGUID   and  D.FullDate = @ENDDATE) as Owner,
   (SELECT MIN(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId  where S.isANL=1 and xcTopHierarchy.IsSite=1 and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as MinDate,
   (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId  where S.isANL=1 and xcTopHierarchy.IsSite=1) as MaxDate,
   (SELECT SUM(S.Hits) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID  and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE ) as Hits,
   (SELECT SUM(S.USERS)/(DateDiff(day, (select MIN(D1.FullDate) 
      from xcSiteInfo S1 
      INNER JOIN xcDay D1 on S1.DayId = D1.DayId 
      where S1.isANL=1 and S1.SITEGUID=xcTopHierarchy.SITEGUID and S1.FARMGUID = xcTopHierarchy.FARMGUID and D1.FullDate <= @ENDDATE AND D1.FullDate >= @STARTDATE AND S1.USERS>0), @ENDDATE) +1) 
   from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId 
   where S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and  D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as OldUsers,
     (select isnull(sum(users),0)/(select datediff (day, @STARTDATE, @ENDDATE )+ 1)
 from xcSiteInfo s, xcDay d where d.dayid = s.dayid and s.isANL=1 and s.siteguid = xcTopHierarchy.SITEGUID
 and D.FullDate <= @ENDDATE AND D.FullDate >= @STARTDATE) as Users,
    1 as isANL, '' as Experience,  
    0 as rowOrder, 
    xcTopHierarchy.isHistorical,
   (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID   and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
   FROM xcUser INNER JOIN xcAdminAccess ON xcUser.UserId = xcAdminAccess.UserId AND xcUser.UserName= @UserName and xcAdminAccess.IsSiteAdmin=1 
   INNER JOIN xcTopHierarchy ON xcAdminAccess.WEBGUID = xcTopHierarchy.WEBGUID and xcAdminAccess.SITEGUID = xcTopHierarchy.SITEGUID and xcAdminAccess.FARMGUID = xcTopHierarchy.FARMGUID 
   where exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and S.isANL = 1)  
   and xcTopHierarchy.IsSite=1 
   and xcTopHierarchy.FARMGUID= @FARMGUID  
union
 SELECT (xcAdminAccess.isAdmin & (xcTopHierarchy.isHistorical +1)) as isAdmin ,Convert(varchar(50),xcTopHierarchy.FARMGUID) as FARMGUID, xcTopHierarchy.SERVERGUID, xcTopHierarchy.SERVER, 
   Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID, xcTopHierarchy.WAP,
   Convert(varchar(50),xcTopHierarchy.SITEGUID) as SITEGUID, xcTopHierarchy.SITE, xcTopHierarchy.SITEURL,
   xcTopHierarchy.WEBURL, xcSiteInfo.ListCount, xcSiteInfo.SiteCount, xcSiteInfo.FileCount, xcSiteInfo.Owner, xcDay.FullDate as MinDate, xcDay.FullDate as MaxDate,
   Hits, 0 as OldUsers, Users, 0 as isANL, '' as Experience, 0 as rowOrder, xcTopHierarchy.isHistorical,
    (SELECT MAX(D.FullDate) from xcSiteInfo S INNER JOIN xcDay D on S.DayId = D.DayId where S.Hits > 0 and S.isANL=1 and S.SITEGUID=xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID ) as LastAccessed
   FROM xcSiteInfo 
       INNER JOIN xcUser INNER JOIN xcAdminAccess ON xcUser.UserId = xcAdminAccess.UserId AND xcUser.UserName= @UserName and xcAdminAccess.IsSiteAdmin=1 
       INNER JOIN xcTopHierarchy  ON xcAdminAccess.WEBGUID = xcTopHierarchy.WEBGUID and xcAdminAccess.SITEGUID = xcTopHierarchy.SITEGUID and xcAdminAccess.FARMGUID = xcTopHierarchy.FARMGUID 
           ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.IsSite=1 
       INNER JOIN xcDay ON xcSiteInfo.DayId = xcDay.DayId 
  where not exists  (SELECT 1 from xcSiteInfo S, xcDay D where S.DayId = D.DayId 
            and  D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE 
            and  S.SITEGUID = xcTopHierarchy.SITEGUID and S.FARMGUID = xcTopHierarchy.FARMGUID and S.isANL = 1)  and 
  xcDay.FullDate = @ENDDATE and isANL=0 and xcTopHierarchy.FARMGUID= @FARMGUID 
  ORDER BY 17 desc";

        /// <summary>
        /// Join fragment with a leading space and no FROM keyword, to be placed after a FROM. Its
        /// inner joins keep only hierarchy rows for which the user has a matching xcAdminAccess row
        /// that passes the flag test.
        /// </summary>
        public const string ADD_SECURITY = @" xcUser INNER JOIN xcAdminAccess ON xcUser.UserId = xcAdminAccess.UserId AND xcUser.UserName= @UserName and xcAdminAccess.@AdminColumn=1 
               INNER JOIN xcTopHierarchy  ON xcAdminAccess.WEBGUID = xcTopHierarchy.WEBGUID and xcAdminAccess.SITEGUID = xcTopHierarchy.SITEGUID and xcAdminAccess.FARMGUID = xcTopHierarchy.FARMGUID ";
        /// <summary>
        /// Counterpart of ADD_SECURITY in which the outer joins keep every xcTopHierarchy row, with
        /// NULL access columns where the user has no access row, so no hierarchy row is filtered
        /// out by rights.
        /// </summary>
        public const string ADD_ADMIN_SECURITY = @" xcUser LEFT OUTER JOIN xcAdminAccess ON xcUser.UserId = xcAdminAccess.UserId AND xcUser.UserName= @UserName  
               RIGHT OUTER JOIN xcTopHierarchy ON xcAdminAccess.WEBGUID = xcTopHierarchy.WEBGUID and xcAdminAccess.SITEGUID = xcTopHierarchy.SITEGUID and xcAdminAccess.FARMGUID = xcTopHierarchy.FARMGUID ";

        /// <summary>
        /// Builds a per-WAP summary for the farm on one snapshot day: the largest DayId whose
        /// FullDate is not after the farm's newest discovery EndTime. Three UNION branches split
        /// WAPs by the highest isANL among their non-historical sites in the range. A value of 1
        /// gives Hits as the positive analytics sum over the range; any other value, or NULL, gives
        /// minus the snapshot-day Hits. The separate NULL branch exists because NULL &lt;&gt; 1 is
        /// not true in SQL, so WAPs without analytics rows would otherwise drop out. ORDER BY 1
        /// sorts by FARMGUID.
        /// </summary>
        public const string SUMMARYWAP = @"SELECT   xcTopHierarchy.FARMGUID,xcTopHierarchy.WAP,1 as AppCount,Sum(xcTopHierarchy.IsSite) as SiteCollection, SUM(xcSiteInfo.ListCount) as ListCount,
 SUM(xcSiteInfo.SiteCount) as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
 SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
 (SELECT  SUM(S.Hits) FROM   xcSiteInfo S
 INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
  INNER JOIN xcDay D ON S.DayId = D.DayId  where T.WAPGUID=xcTopHierarchy.WAPGUID
 and D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE and isANL = 1) as HITS,
 1 as isANL,Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity, 'a' as URL,
 'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
FROM  xcSiteInfo 
  INNER JOIN xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID and xcTopHierarchy.isSite=1  
WHERE xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID)) 
 and (SELECT MAX(S.isANL) from xcSiteInfo AS S 
        INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID  and T.IsSite=1 and T.IsHistorical = 0
          INNER JOIN  xcDay D ON S.DayId = D.DayId  
           and  D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE
            where T.WAPGUID=xcTopHierarchy.WAPGUID) = 1
GROUP BY  xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
UNION
SELECT    xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP,1 as AppCount, Sum(xcTopHierarchy.IsSite) as SiteCollection, SUM(xcSiteInfo.ListCount) as ListCount, SUM(xcSiteInfo.SiteCount)as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
 SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
SUM(-1*xcSiteInfo.Hits) as HITS, 0 as isANL, Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity,'a' as URL,  'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
FROM         xcSiteInfo INNER JOIN
                      xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID  and xcTopHierarchy.isSite=1 and xcTopHierarchy.IsHistorical = 0
WHERE   xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID)) 
 and  (SELECT MAX(S.isANL) from xcSiteInfo AS S 
   INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID  and T.IsSite=1 and T.IsHistorical = 0
   INNER JOIN xcDay D ON S.DayId = D.DayId 
      and  D.FullDate <= @ENDDATE
      and  D.FullDate >= @STARTDATE
        where T.WAPGUID=xcTopHierarchy.WAPGUID )<> 1
GROUP BY  xcTopHierarchy.FARMGUID,xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
UNION
SELECT    xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP,1 as AppCount, Sum(xcTopHierarchy.IsSite) as SiteCollection, SUM(xcSiteInfo.ListCount) as ListCount, SUM(xcSiteInfo.SiteCount)as SiteCount, SUM(xcSiteInfo.FileCount) as FileCount, SUM(xcSiteInfo.Size) as Size,
 SUM(xcSiteInfo.Quota) as Quota, MIN(xcSiteInfo.Quota) as MinQuota, 
SUM(-1*xcSiteInfo.Hits) as HITS, 0 as isANL, Convert(varchar(50),xcTopHierarchy.WAPGUID) as WAPGUID,'a' as AppPool, 'a' as AppIdentity,'a' as URL,  'a' as CDName,'a' as CDServer,0 as CurrentSites,0 as MaxSites
FROM         xcSiteInfo INNER JOIN
                      xcTopHierarchy ON xcSiteInfo.SITEGUID = xcTopHierarchy.SITEGUID and xcSiteInfo.FARMGUID = xcTopHierarchy.FARMGUID  and xcTopHierarchy.isSite=1  
WHERE   xcSiteInfo.FARMGUID= @FARMGUID and xcSiteInfo.DayId=(SELECT MAX(DayId) from xcDay where xcDay.FullDate<=(select Max(EndTime) from xcDiscoverylog where FARMGUID= @FARMGUID)) 
 and 
       (SELECT MAX(S.isANL) from xcSiteInfo AS S INNER JOIN xcTopHierarchy AS T ON S.SITEGUID = T.SITEGUID and S.FARMGUID = T.FARMGUID and T.IsSite=1 and T.IsHistorical = 0
       INNER JOIN xcDay D ON S.DayId = D.DayId  
          and  D.FullDate <= @ENDDATE and D.FullDate >= @STARTDATE
       where T.WAPGUID=xcTopHierarchy.WAPGUID )is NULL
GROUP BY  xcTopHierarchy.FARMGUID, xcTopHierarchy.WAP, xcTopHierarchy.WAPGUID,xcSiteInfo.DayId
ORDER BY 1";
        /// <summary>
        /// Copies the task's mirror hierarchy rows for the farm into xcTopHierarchy, keeping each
        /// row's INSERTED value. SqlDeletexcTopHierarchy must run first with the same farm and
        /// task; otherwise webs present in both tables end up twice.
        /// </summary>
        public const string DSC_INSERT_XCTOPHIERARCHY = @"INSERT INTO xcTopHierarchy (FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL) 
                 SELECT FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, INSERTED, ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL 
                   FROM xcTopHierarchy_MIRROR  
                  where xcTopHierarchy_MIRROR.FARMGUID = @FARMGUID and xcTopHierarchy_MIRROR.TASKID = @TASKID";
        /// <summary>
        /// Copies the task's mirror site rows into xcSiteInfo. Every row takes the farm's newest
        /// DayId in xcSiteInfo_MIRROR, across all tasks, instead of its own, so a mirror holding
        /// days 900 and 901 writes all rows as day 901. DELETE_SITEINFO_FOR_TODAY clears that day
        /// beforehand.
        /// </summary>
        public const string DSC_INSERT_XCSITEINFO = @"INSERT INTO xcSiteInfo (FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, DayId, INSERTED, isANL)
                 SELECT FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, (SELECT MAX(DayId) from xcSiteInfo_MIRROR A where A.FARMGUID=xcSiteInfo_MIRROR.FARMGUID), INSERTED, isANL
                   FROM xcSiteInfo_MIRROR  
                  WHERE FARMGUID= @FARMGUID and TASKID= @TASKID";
        /// <summary>
        /// Copies the task's WAP rights into WAPRIGHTS. FARMGUID filters the mirror rows but is not
        /// a target column. DSC_DEL_DUPS_WAPRIGHTS runs before this to remove the live rights of
        /// every WAP in the mirror set.
        /// </summary>
        public const string DSC_INSERT_WAPRIGHTS =@"INSERT INTO  WAPRIGHTS (WAPGUID, [USER], ZONE, [GROUP], SYSTEM, ADMINISTRATOR, AUDITOR, FULLCONTROL, FULLREAD, DENYWRITE, DENYALL, CUSTOM,USERNAME, INSERTED)
                 SELECT WAPGUID, [USER], ZONE, [GROUP], SYSTEM, ADMINISTRATOR, AUDITOR, FULLCONTROL, FULLREAD, DENYWRITE, DENYALL, CUSTOM,USERNAME, INSERTED
                   FROM WAPRIGHTS_MIRROR 
                  Where FARMGUID= @FARMGUID and TASKID= @TASKID";
        /// <summary>
        /// Copies all of the task's mirror user rights for the farm in one statement;
        /// DSC_INSERT_USERRIGHTS does the same for a single site.
        /// </summary>
        public const string DSC_INSERT_USERRIGHTS_OLD = @"INSERT INTO  USERRIGHTS (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL)
                 SELECT FARMGUID,WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL
                   FROM USERRIGHTS_MIRROR where FARMGUID= @FARMGUID and TASKID= @TASKID";
        /// <summary>
        /// Copies one site's rights from USERRIGHTS_MIRROR. DSC_DEL_DUPS_USERRIGHTS must run first
        /// for the same task and site, so the webs being replaced are emptied before their new rows
        /// arrive.
        /// </summary>
        public const string DSC_INSERT_USERRIGHTS = @"INSERT INTO  USERRIGHTS (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL)
                 SELECT FARMGUID,WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,ISEXTERNAL
                   FROM USERRIGHTS_MIRROR where FARMGUID= @FARMGUID and SITEGUID = @SITEGUID and TASKID= @TASKID";
        /// <summary>
        /// Copies the task's web parts into WEBPARTS, after DSC_DEL_DUPS_WEBPARTS has removed live
        /// parts with the same farm, site, web, Name and Page.
        /// </summary>
        public const string DSC_INSERT_WEBPARTS = @"INSERT INTO WEBPARTS (FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden)
                 SELECT FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden
                   FROM WEBPARTS_MIRROR 
                  Where FARMGUID= @FARMGUID and TASKID= @TASKID";
        public const string SqlDeletexcTopHierarchy = @"DELETE FROM xcTopHierarchy where FARMGUID= @FARMGUID1 and exists (select FARMGUID from xcTopHierarchy_MIRROR M where M.FARMGUID = @FARMGUID2 and M.SITEGUID=xcTopHierarchy.SITEGUID and M.WEBGUID=xcTopHierarchy.WEBGUID and M.TASKID = @TASKID)";
        /// <summary>
        /// Marks every hierarchy row of the farm as historical. If this runs before
        /// SqlDeletexcTopHierarchy and DSC_INSERT_XCTOPHIERARCHY, only rows that are not replaced
        /// keep IsHistorical = 1. That flag drives isAdmin in GET_ACTIVITY.
        /// </summary>
        public const string SqlUpdatexcTopHierarchy = "UPDATE xcTopHierarchy set IsHistorical=1 where FARMGUID= @FARMGUID";
        /// <summary>
        /// Returns all site collections of the farm, ordered by WAP and then SITEURL so each WAP's
        /// sites arrive together.
        /// </summary>
        public const string SqlSelectxcTopHiearchySitesByFarm = "SELECT WAPGUID, SITEGUID FROM xcTopHierarchy Where IsSite = 1 and FARMGUID= @FARMGUID order by WAPGUID, SITEURL";
        /// <summary>
        /// Same as the farm-wide query but for a single WAP, ordered by SITEURL.
        /// </summary>
        public const string SqlSelectxcTopHiearchySitesByWap = "SELECT WAPGUID, SITEGUID FROM xcTopHierarchy Where IsSite = 1 and FARMGUID= @FARMGUID and WAPGUID = @WAPGUID order by SITEURL";


        /// <summary>
        /// Returns distinct user values from userrights that have siteadmin or Administrator marked
        /// '+' but no xcuser row with the same UserName; the LEFT OUTER JOIN with IS NULL keeps
        /// only unmatched rows. Matching here is by exact name, whereas the
        /// INSERT_ADMIN_ACCESS_CPUSER statements also accept xcUser names ending in '|' followed by
        /// the user.
        /// </summary>
        public const string GET_NEW_CP_USERS = "SELECT Distinct [user] newuser" + "\r\n" +
                "                FROM userrights LEFT OUTER JOIN xcuser ON (userrights.[user] = xcuser.UserName)" + "\r\n" +
               "               WHERE xcuser.UserName IS NULL and (userrights.siteadmin ='+' or userrights.Administrator = '+')";

        /// <summary>
        /// Adds one access row to xcAdminAccess_Mirror for the task. DSC_DEL_DUPS_XCADMINACCESS and
        /// DSC_INSERT_XCADMINACCESS later move these rows into xcAdminAccess.
        /// </summary>
        public const string UPDATE_SECURITY_4_WEB ="INSERT INTO xcAdminAccess_Mirror ([FARMGUID], [SITEGUID], [WEBGUID], [UserId], [IsAdmin], [IsSiteAdmin], [IsReader], [TASKID])" + "\r\n" +
		           "\t\t           VALUES (@FARMGUID, @SITEGUID, @WEBGUID, @USERID, @IsAdmin, @IsSiteAdmin, @IsReader, @TASKID)";

        /// <summary>
        /// Copies the task's mirror access rows for the farm into xcAdminAccess.
        /// DSC_DEL_DUPS_XCADMINACCESS must run first; if it ran afterwards, it would delete the
        /// rows just inserted, because they match the mirror on every key.
        /// </summary>
        public const string DSC_INSERT_XCADMINACCESS = @"Insert into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
         Select UserId, FarmGuid, SiteGuid, WebGuid, IsAdmin, IsSiteAdmin, IsReader 
           from xcAdminAccess_Mirror where xcAdminAccess_Mirror.FARMGUID= @FARMGUID and xcAdminAccess_Mirror.TASKID= @TASKID";
        /// <summary>
        /// Deletes live access rows whose user, farm, site and web match a mirror row of this farm
        /// and task. Afterwards the live table holds no row that DSC_INSERT_XCADMINACCESS would
        /// duplicate.
        /// </summary>
        public const string DSC_DEL_DUPS_XCADMINACCESS = @"DELETE From xcAdminAccess
               Where Exists (Select 1 FROM xcAdminAccess_Mirror 
               Where xcAdminAccess.UserId = xcAdminAccess_Mirror.UserId 
                 and xcAdminAccess.FarmGuid = xcAdminAccess_Mirror.FarmGuid 
                 and xcAdminAccess.SiteGuid = xcAdminAccess_Mirror.SiteGuid 
                 and xcAdminAccess.WebGuid = xcAdminAccess_Mirror.WebGuid  
                 and xcAdminAccess_Mirror.FARMGUID = @FARMGUID
	             and xcAdminAccess_Mirror.TASKID = @TASKID)";

        public const string UPDATE_ADMIN_ACCESS_FROM_UNIQUE ="UPDATE xcAdminAccess Set IsAdmin=(select IsAdmin from xcAdminAccess model " + "\r\n" +
           "           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId) ," + "\r\n" +
           "           IsSiteAdmin=(select IsSiteAdmin from xcAdminAccess model " + "\r\n" +
           "           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId) ," + "\r\n" +
           "           IsReader=(select IsReader from xcAdminAccess model " + "\r\n" +
           "           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId)  " + "\r\n" +
           "           where xcAdminAccess.FARMGUID= @FARMGUID and  xcAdminAccess.SITEGUID= @SITEGUID and  xcAdminAccess.WEBGUID= @WEBGUIDNEW and" + "\r\n" +
           "           exists (select IsSiteAdmin from xcAdminAccess model " + "\r\n" +
           "           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUID and xcAdminAccess.UserId=model.UserId)";

        public const string INSERT_ADMIN_ACCESS_FROM_UNIQUE =@"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
           SELECT  UserId,FARMGUID,SITEGUID,@WEBGUIDNEW,IsAdmin,IsSiteAdmin,IsReader from xcAdminAccess
           where xcAdminAccess.FARMGUID= @FARMGUID and  xcAdminAccess.SITEGUID= @SITEGUID and  xcAdminAccess.WEBGUID= @WEBGUID and
           not exists (select IsSiteAdmin from xcAdminAccess model 
           where model.FARMGUID= @FARMGUID and model.SITEGUID= @SITEGUID and model.WEBGUID= @WEBGUIDNEW and xcAdminAccess.UserId=model.UserId)";

        /// <summary>
        /// Sets SITEADMIN to '+' on the farm's rights rows that already have ADMINISTRATOR '+' for
        /// the listed users, so statements that test SITEADMIN '+' also pick those rows up.
        /// </summary>
        public const string UPDATE_USERRIGHTS_FOR_BA =@"Update USERRIGHTS Set SITEADMIN='+'
              Where USERRIGHTS.FARMGUID= @FARMGUID
              And USERRIGHTS.ADMINISTRATOR = '+'
              And USERRIGHTS.[USER] in (@USER_LIST)";

        public const string INSERT_ADMIN_ACCESS_FOR_BA_MEMBERS = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
              SELECT @MEMBERUSERID,FARMGUID,SITEGUID,WEBGUID,1,1,1 from USERRIGHTS
               where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+' and USERRIGHTs.[USER]= N'@ADGROUP' 
                 and not exists (select IsSiteAdmin from xcAdminAccess  
             where xcAdminAccess.FARMGUID=USERRIGHTS.FARMGUID 
               and xcAdminAccess.SITEGUID=USERRIGHTS.SITEGUID 
               and xcAdminAccess.WEBGUID=USERRIGHTS.WEBGUID 
               and xcAdminAccess.UserId=@MEMBERUSERID)";

        /// <summary>
        /// Sets all three flags to 1 on the listed users' existing access rows for every web where
        /// the group's rights row has SITEADMIN '+'. The column list inside EXISTS is ignored; only
        /// whether a row exists matters.
        /// </summary>
        public const string UPDATE_ADMIN_ACCESS_FOR_BA_MEMBERS = @"UPDATE xcAdminAccess Set IsAdmin=1,IsSiteAdmin=1,IsReader=1 where exists (
          SELECT FARMGUID,SITEGUID,WEBGUID,1,1,1
          from USERRIGHTS
          where xcAdminAccess.UserId in (Select xcUser.UserId from xcUser Where xcUser.UserName in (@USER_LIST))
          and USERRIGHTS.FARMGUID= @FARMGUID
          and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
          and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID
          and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID
          and USERRIGHTS.SITEADMIN='+'
          and USERRIGHTs.[USER]= N'@ADGROUP')";

        /// <summary>
        /// Site-admin tier: listed users get 1,1,1 on each web where a rights row has SITEADMIN
        /// '+'. A rights user matches an xcUser name either exactly or as the text after '|'; for
        /// example, UserName 'abc|def' matches user 'def'. DISTINCT folds several matching rights
        /// rows for one user and web into one insert. NOT EXISTS skips pairs already in
        /// xcAdminAccess, so whichever tier runs first for a pair sets its initial flags.
        /// </summary>
        public const string INSERT_ADMIN_ACCESS_CPUSER_SITEADMIN =@"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+'
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)";

        /// <summary>
        /// Administrator tier: inserts 1,0,1 for rights rows with ADMINISTRATOR '+' whose SITEADMIN
        /// equals the literal tested here, which excludes '+'. If this runs before
        /// INSERT_ADMIN_ACCESS_CPUSER_SITEADMIN, a user who is also site admin through another
        /// rights row on the same web keeps IsSiteAdmin 0 until UPDATE_ADMIN_SITEADMIN_ACCESS
        /// raises it.
        /// </summary>
        public const string INSERT_ADMIN_ACCESS_CPUSER_ADMIN = @"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,0,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='' and USERRIGHTS.ADMINISTRATOR='+'
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)";

        /// <summary>
        /// Reader tier: inserts 0,0,1 for rights rows where both SITEADMIN and ADMINISTRATOR equal
        /// the tested literal and at least one of CONTRIBUTOR, EDITOR, WEBDESIGNER or READER is
        /// '+'. A NULL in SITEADMIN or ADMINISTRATOR fails these equality tests. GUEST, NONE and
        /// OTHER on their own grant nothing.
        /// </summary>
        public const string INSERT_ADMIN_ACCESS_CPUSER_READER =@"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader) 
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,0,0,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID
             and (USERRIGHTS.SITEADMIN='' and USERRIGHTS.ADMINISTRATOR='')
			 and (USERRIGHTS.CONTRIBUTOR = '+' or USERRIGHTS.EDITOR = '+' or USERRIGHTS.WEBDESIGNER = '+' or USERRIGHTS.READER = '+')
             and xcUser.UserId in (@USER_LIST)
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)";

        /// <summary>
        /// Site-admin tier for every xcUser, with no user-list filter; the join and NOT EXISTS
        /// rules are otherwise the same as in INSERT_ADMIN_ACCESS_CPUSER_SITEADMIN.
        /// </summary>
        public const string INSERT_ADMIN_ACCESS_4H =@"INSERT into xcAdminAccess (UserId,FARMGUID,SITEGUID,WEBGUID,IsAdmin,IsSiteAdmin,IsReader)
             SELECT DISTINCT UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.SITEADMIN='+'
             and NOT EXISTS (SELECT UserId from xcAdminAccess 
             where xcAdminAccess.UserId=xcUser.UserId 
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID)";

        /// <summary>
        /// Raises IsAdmin and IsReader to 1 on existing access rows where any matching rights row
        /// for that user and web has ADMINISTRATOR '+'. It never lowers a flag;
        /// UPDATE_ADMIN_NO_ACCESS handles that.
        /// </summary>
        public const string UPDATE_ADMIN_ADMIN_ACCESS =@"UPDATE xcAdminAccess Set IsAdmin=1,IsReader=1 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1
             from USERRIGHTS
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) and xcUser.UserId = xcAdminAccess.UserId
             where USERRIGHTS.FARMGUID= @FARMGUID
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.ADMINISTRATOR='+')";

        /// <summary>
        /// Raises IsSiteAdmin and IsReader on existing rows backed by a SITEADMIN '+' rights row.
        /// If the same user has another rights row on that web whose SITEADMIN is not '+',
        /// UPDATE_ADMIN_NO_SITE_ADMIN_ACCESS also matches, so the final IsSiteAdmin depends on
        /// which of the two runs last.
        /// </summary>
        public const string UPDATE_ADMIN_SITEADMIN_ACCESS =@"UPDATE xcAdminAccess Set IsSiteAdmin=1,IsReader=1 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1
             from USERRIGHTS
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) and xcUser.UserId = xcAdminAccess.UserId
             where USERRIGHTS.FARMGUID= @FARMGUID
             and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.SITEADMIN='+')";

        /// <summary>
        /// Lowers IsSiteAdmin to 0 when any matching rights row for that user and web has SITEADMIN
        /// other than '+'. A NULL SITEADMIN compares as unknown and does not count, and IsReader is
        /// left unchanged.
        /// </summary>
        public const string UPDATE_ADMIN_NO_SITE_ADMIN_ACCESS =@"UPDATE xcAdminAccess Set IsSiteAdmin=0 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.SITEADMIN <> '+' and xcUser.UserId = xcAdminAccess.UserId)";

        /// <summary>
        /// Lowers IsAdmin to 0 in the same way for rights rows whose ADMINISTRATOR is other than
        /// '+', leaving IsSiteAdmin and IsReader unchanged.
        /// </summary>
        public const string UPDATE_ADMIN_NO_ACCESS =@"UPDATE xcAdminAccess Set IsAdmin=0 where exists (
             SELECT  UserId,FARMGUID,SITEGUID,WEBGUID,1,1,1 
             from USERRIGHTS 
             inner join xcUSER on (USERRIGHTs.[USER]=xcUser.UserName OR xcUser.UserName like '%|' + USERRIGHTs.[USER]) 
             where USERRIGHTS.FARMGUID= @FARMGUID and USERRIGHTS.FARMGUID=xcAdminAccess.FARMGUID 
             and USERRIGHTS.SITEGUID=xcAdminAccess.SITEGUID 
             and USERRIGHTS.WEBGUID=xcAdminAccess.WEBGUID 
             and USERRIGHTS.ADMINISTRATOR <> '+' and xcUser.UserId = xcAdminAccess.UserId)";

        /// <summary>
        /// Copies the site's newest xcSiteInfo row into the mirror under the task, stamped with the
        /// newest DayId in xcDay rather than its own. A row last stored on day 800 is therefore
        /// carried forward to xcDay's latest day, which DSC_INSERT_XCSITEINFO then uses.
        /// </summary>
        public const string DSC_PIGGYBACK_XCSITEINFO_MIRROR = @"INSERT INTO xcSiteInfo_MIRROR (FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, DayId, isANL, TASKID)
          SELECT FARMGUID, SITEGUID, ListCount, SiteCount, FileCount, Owner, Size, SizeRaw, Quota, Hits, Users, (SELECT MAX(DayId) from xcDay),  isANL, @TASKID
          FROM xcSiteInfo where FARMGUID= @FARMGUID  and SITEGUID= @SITEGUID and DayId=(Select max(DayId) from xcSiteInfo S where S.FARMGUID= @FARMGUID and S.SITEGUID= @SITEGUID )";

        /// <summary>
        /// Copies every live rights row of the site into the mirror under the task, keeping each
        /// row's INSERTED value. DSC_DEL_DUPS_USERRIGHTS and DSC_INSERT_USERRIGHTS later return
        /// these rows to the live table.
        /// </summary>
        public const string DSC_PIGGYBACK_USERRIGHTS_MIRROR = @"INSERT INTO  USERRIGHTS_MIRROR (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, TASKID)
                                                                SELECT FARMGUID,WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, @TASKID
                                                                  FROM USERRIGHTS where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID ";

        /// <summary>
        /// Copies the site's live web parts into WEBPARTS_MIRROR under the task, in the same way as
        /// the rights copy.
        /// </summary>
        public const string DSC_PIGGYBACK_WEBPARTS_MIRROR = @"INSERT INTO WEBPARTS_MIRROR (FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden,TASKID)
                                                              SELECT FARMGUID,WEBGUID, Title, Name, Author, Size, Created, Folder, ListID, Modified, Page, LastAuthor, INSERTED, SITEGUID,Closed,Hidden, @TASKID
                                                                FROM WEBPARTS where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID ";

        /// <summary>
        /// Copies the site's hierarchy rows, webs included, into the mirror under the task.
        /// INSERTED is not in the column list, so the live INSERTED value is not carried over.
        /// </summary>
        public const string DSC_PIGGYBACK_XCTOPHIERARCHY_MIRROR = @"INSERT INTO xcTopHierarchy_MIRROR (FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, 
                                                                                ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB,WAID,SLEVEL,TASKID)
                                                                    SELECT FARMGUID, SERVERGUID, SERVER, WAPGUID, WAP, SITEGUID, SITE, SITEURL, WEBGUID, WEB, WEBURL, IsHistorical, IsSite, 
                                                                           ISSECURITYUNIQUE, Template, MasterPage, Pages, Size, Theme, Created, LastModified, CONTENTDB, WAID, SLEVEL, @TASKID
                                                                      FROM xcTopHierarchy where xcTopHierarchy.FARMGUID= @FARMGUID and xcTopHierarchy.SITEGUID= @SITEGUID ";
        public const string INSERT_USERRIGHTS_MIRROR_DIRECT = @"insert into USERRIGHTS_MIRROR 
                     (FARMGUID, SITEGUID, WEBGUID, [USER], USERNAME, GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, NONE, OTHER, ISGROUP, GROUPADHIERARCHY, TASKID)
              values (@FARMGUID, @SITEGUID, @WEBGUID , @USERLOGINNAME, @USERDISPLAYNAME, @GROUPID, @GROUPNAME, @SITEADMIN, @ADMINISTRATOR, @CONTRIBUTOR, @WEBDESIGNER, @READER, @EDITOR, @GUEST, @NONE, @OTHER, @ISGROUP, @GROUPADHIERARCHY, @TASKID)";
        public const string DSC_PIGGYBACK_USERRIGHTS_MIRROR_FROM_UNIQUE = @"INSERT INTO  USERRIGHTS_MIRROR (FARMGUID, WEBGUID, [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY,TASKID)
                SELECT FARMGUID, @WEBGUIDNEW , [USER], GROUPID, [GROUP], SITEADMIN, ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER, READER, EDITOR, GUEST, INSERTED, NONE, OTHER, SITEGUID,USERNAME,ISGROUP,GROUPADHIERARCHY, @TASKID
                  FROM USERRIGHTS_MIRROR where FARMGUID= @FARMGUID and SITEGUID= @SITEGUID and WEBGUID= @WEBGUID and TASKID= @TASKID ";

        /// <summary>
        /// Counts the live rights rows for one farm and web; 0 means the web has none.
        /// </summary>
        public const string DSC_CHECK_USERRIGHTS = @"select count(1) AS RightsFound from USERRIGHTS where farmguid = @FARMGUID and webguid = @WEBGUID";
        /// <summary>
        /// Counts mirror rights rows that match the task, farm, site, web, user and group.
        /// </summary>
        public const string DSC_CHECK_USERRIGHTS_MIRROR = @"select count(1) AS MirrorFound from USERRIGHTS_MIRROR where TASKID= @TASKID and farmguid = @FARMGUID and siteguid = @SITEGUID and webguid = @WEBGUID and [user] = '@USER' and [group] = '@GROUP'";
        /// <summary>
        /// Counts live web parts that have a mirror twin for the task on farm, site, web, Name and
        /// Page.
        /// </summary>
        public const string DSC_CHECK_WEBPARTS = @"select count(1) from WEBPARTS wp inner join WEBPARTS_MIRROR wm on  TASKID='@TASKID' and wm.farmguid = wp.farmguid and wm.siteguid = wp.siteguid and wm.webguid = wp.webguid and wm.[Name] = wp.[Name] and wm.[Page] = wp.[Page]";
        /// <summary>
        /// Counts live WAP rights rows that have a mirror twin for the task on WAP, zone, user and
        /// group.
        /// </summary>
        public const string DSC_CHECK_WAPRIGHTS = @"select count(1) from WAPRIGHTS wa inner join WAPRIGHTS_MIRROR wm on  TASKID='@TASKID' and wm.wapguid = wa.wapguid and wm.zone = wa.zone  and wm.[user] = wa.[user] and wa.[group] = wm.[group]";
        /// <summary>
        /// Deletes all live rights for each web of the given site that has at least one mirror row
        /// in the task, a whole web at a time rather than user by user. Webs of the site with no
        /// mirror rows keep their live rights. The three-part table names point the statement at
        /// the named database whatever database the connection is using.
        /// </summary>
        public const string DSC_DEL_DUPS_USERRIGHTS = @"DELETE [xcAdmin].[dbo].[USERRIGHTS] FROM [xcAdmin].[dbo].[USERRIGHTS] UR INNER JOIN [xcAdmin].[dbo].[USERRIGHTS_MIRROR] URM 
            ON UR.FARMGUID = URM.FARMGUID and UR.SITEGUID = URM.SITEGUID and UR.webguid = URM.webguid
            WHERE URM.TASKID = @TASKID and URM.SITEGUID = @SITEGUID ";
        /// <summary>
        /// Deletes live web parts that the task's mirror holds on farm, site, web, Name and Page.
        /// Live parts with no mirror twin stay in place.
        /// </summary>
        public const string DSC_DEL_DUPS_WEBPARTS = @"delete from WEBPARTS where exists (select webguid from WEBPARTS_MIRROR wm  where  TASKID= @TASKID and wm.farmguid = WEBPARTS.farmguid and wm.siteguid = WEBPARTS.siteguid and wm.webguid = WEBPARTS.webguid and wm.[Name] = WEBPARTS.[Name] and wm.[Page] = WEBPARTS.[Page])";
        /// <summary>
        /// Deletes all live rights of any WAP that has mirror rows for the task and farm; a WAP
        /// with no mirror rows keeps its rights.
        /// </summary>
        public const string DSC_DEL_DUPS_WAPRIGHTS = @"delete from WAPRIGHTS where exists (select wapguid from WAPRIGHTS_MIRROR wm  where wm.TASKID= @TASKID and wm.FARMGUID = @FARMGUID and wm.wapguid = WAPRIGHTS.wapguid)";

        /// <summary>
        /// Fills one missing day per gap for each site still current in xcTopHierarchy
        /// (isHistorical = 0). For each of the farm's rows whose next DayId has no row and whose
        /// DayId is below the newest xcDay, it copies the row to DayId+1 with isANL 0 and with Hits
        /// and Users forced negative, so 7 becomes -7 and -7 stays -7. Rows on days 300 and 303
        /// yield 301 on this run and 302 on the next. UPDATE_ANL_NO_ACTIVITY later resets these
        /// negative rows.
        /// </summary>
        public const string REPAIR_SITEINFO = @"INSERT INTO xcSiteInfo (FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, Hits, Users, DayId,  isANL)
  SELECT FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, -1*ABS(Hits), -1*ABS(Users), DayId+1,  0
  FROM xcSiteInfo  where EXISTS (SELECT SITEGUID from xcTopHierarchy H where H.SITEGUID=xcSiteInfo.SITEGUID and H.FARMGUID=xcSiteInfo.FARMGUID  and isHistorical=0) and NOT EXISTS (Select DayId from xcSiteInfo d where d.DayId=xcSiteInfo.DayId+1 and d.SITEGUID=xcSiteInfo.SITEGUID and  d.FARMGUID=xcSiteInfo.FARMGUID) and DayId<(Select Max(DayId) from xcDay) and xcSiteInfo.FARMGUID= @FARMGUID";

        /// <summary>
        /// Adds the day before a site's first xcSiteInfo row when that first row falls exactly one
        /// day after the site's Created day. For example, Created on day 500 with a first row on
        /// 501 inserts day 500, with Hits and Users negated and isANL 0. A second run inserts
        /// nothing, because day 500 is now the first row and no longer equals Created+1.
        /// </summary>
        public const string FIRST_DAY_SITEINFO =@"INSERT INTO xcSiteInfo (FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, Hits, Users, DayId,  isANL)
  SELECT FARMGUID,SITEGUID, ListCount, SiteCount, FileCount, [Owner], [Size], SizeRaw, Quota, -1*ABS(Hits), -1*ABS(Users), DayId-1,  0 
  from xcSiteInfo where NOT Exists (select Inserted from xcSiteInfo  S where xcSiteInfo.SITEGUID=S.SITEGUID  and S.FARMGUID=xcSiteInfo.FARMGUID and 
xcSiteInfo.DayId > S.DayId) and  DayId= (Select DATEDIFF(dd, Convert(datetime,36524), Created)+1  from
xcTopHierarchy T where T.SITEGUID=xcSiteInfo.SITEGUID and T.FARMGUID=xcSiteInfo.FARMGUID and isSite=1 and isHistorical=0)";

        /// <summary>
        /// Lists, as style-121 text, the distinct days more than a day old that hold farm rows with
        /// isANL = 0. The EXISTS check is not tied to the farm, so the list stays empty until some
        /// isANL = 1 row exists anywhere in xcSiteInfo.
        /// </summary>
        public const string GET_MISSED_DAYS =@"SELECT DISTINCT convert(nvarchar,xcDay.FullDate,121) as Missing_Day FROM xcDay INNER JOIN xcSiteInfo ON xcDay.DayId = xcSiteInfo.DayId
                                                 where xcSiteInfo.isANL=0 and exists (SELECT d.DayId FROM xcDay d INNER JOIN xcSiteInfo s ON d.DayId = s.DayId where s.isANL=1) 
                                                   and xcDay.FullDate<GetDate()-1 and xcSiteInfo.FARMGUID= @FARMGUID";
        public const string UPDATE_SIZE_SC =@"UPDATE xcSiteInfo SET FileCount= @FILECOUNT,Size= @SIZE, SizeRaw= @SIZERAW where xcSiteInfo.SITEGUID= @SITEGUID and 
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime,@DATEPASSED,120))";
        /// <summary>
        /// Stores one web's size on its hierarchy row, separately from the per-day sizes kept in
        /// xcSiteInfo.
        /// </summary>
        public const string UPDATE_SIZE_WEB = @"UPDATE xcTopHierarchy SET Size= @SIZE where xcTopHierarchy.SITEGUID= @SITEGUID and 
             xcTopHierarchy.FARMGUID= @FARMGUID  and xcTopHierarchy.WEBGUID= @WEBGUID";
        /// <summary>
        /// Computes the content-database size of each web of one site as the sum of seven parts.
        /// These are current documents (size, metadata and unversioned metadata, plus 152 per row),
        /// versions of current documents, list item versions, list web parts, page personalization,
        /// ComMD rows, and recycle bin entries with BinId 1. Each part is wrapped in ISNULL, so a
        /// part with no rows adds 0 instead of making the total NULL. The total is divided by 1024
        /// and rounded to two decimals, and Files counts Docs rows with a non-null Size.
        /// </summary>
        public const string GET_WEBS_SIZES = @"SELECT DISTINCT ROUND((
(SELECT 
	  ISNULL(SUM(CAST(ISNULL(Docs.Size, 0) AS BIGINT) +
    CAST(ISNULL(Docs.MetaInfoSize, 0) AS BIGINT) +
    CAST(ISNULL(Docs.UnVersionedMetaInfoSize,0) AS BIGINT) +
    CAST(152 AS BIGINT)),0) 
    FROM
        AllDocs as Docs WITH (NOLOCK) 
    WHERE
        WebId = W.Id and Docs.DeleteTransactionId=0x
)

+

(SELECT 
	(ISNULL((SUM(CAST((ISNULL(DocVersions.Size, 0) + ISNULL(DocVersions.MetaInfoSize, 0)) AS BIGINT))),0))
     FROM
        AllDocs as Docs WITH (NOLOCK)
        JOIN  
        AllDocVersions as DocVersions WITH (NOLOCK)
			on Docs.ID=DocVersions.ID  and 
			Docs.DeleteTransactionId=0x  and 
			DocVersions.DeleteTransactionId=0x and
			Docs.IsCurrentVersion = 1
    WHERE
        WebId = W.Id
)
	+

( SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        UserDataVersioned WITH (NOLOCK) 
    Inner JOIN 
        AllLists WITH (NOLOCK) 
    on UserDataVersioned.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    )

+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        WebParts WITH (NOLOCK) 
    JOIN 
        AllLists WITH (NOLOCK) 
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    WHERE
        tp_Deleted = 0

)
+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        Personalization WITH (NOLOCK) 
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=Personalization.tp_PageUrlId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    WHERE
       
        tp_Deleted = 0
)
+
(
    SELECT 
       (ISNULL((SUM(CAST((ISNULL(ComMd.Size, 0)) AS BIGINT))),0))
    FROM
        ComMD WITH (NOLOCK)
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=ComMd.DocId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    

)
   +
(
    SELECT 
        ISNULL(SUM(Size),0)
    FROM
        RecycleBin WITH (NOLOCK)
    WHERE
        WebId = W.Id AND
        BinId = 1
))*1.0/1024,2) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title,SiteId from Webs W where SiteId={0}";

        /// <summary>
        /// Returns the same columns as the size queries but with TotalSize fixed at 0.0, so only
        /// Files, Id, Title and SiteId carry data.
        /// </summary>
        public const string GET_WEBS_SIZES_1 =@"SELECT 0.0 as TotalSize, Id, (Select Count(Size) from Docs WITH (NOLOCK) where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,Title,SiteId 
                              from Webs W WITH (NOLOCK) where SiteId= @SITEGUID";

        /// <summary>
        /// Computes the size of a single web as StorageMetricsChanges.DeltaSize summed over the
        /// web's documents, plus its list web part sizes. Unlike GET_WEBS_SIZES_14, the total is
        /// neither divided by 1024 nor rounded, so its values are on a different scale.
        /// </summary>
        public const string GET_WEBS_SIZES_15 = @"SELECT (( 
	 ( SELECT ISNULL(SUM(StorageMetricsChanges.DeltaSize),0) 
	 from StorageMetricsChanges inner join Docs ON Docs.Id=StorageMetricsChanges.DocId  AND StorageMetricsChanges.SiteId=Docs.SiteId  
	 where Docs.WebId= W.Id ) 
+
 (   SELECT  
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM 
        AllWebParts as WebParts WITH (NOLOCK)  
    JOIN  
        AllLists WITH (NOLOCK)  
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x  
    WHERE 
        tp_Deleted = 0 and tp_WebId=W.Id ) 
)) as TotalSize, Id, (Select Count(Size) from Docs where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files,  
Title,SiteId from Webs W where SiteId= @SITEGUID and W.Id= @WEBGUID";

        public const string GET_WEBS_SIZES_14 = @"SELECT DISTINCT
ROUND((
(SELECT 
	  ISNULL(SUM(CAST(ISNULL(Docs.Size, 0) AS BIGINT) +
    CAST(ISNULL(Docs.MetaInfoSize, 0) AS BIGINT) +
    CAST(ISNULL(Docs.UnVersionedMetaInfoSize,0) AS BIGINT) +
    CAST(152 AS BIGINT)),0) 
    FROM
        AllDocs as Docs WITH (NOLOCK) 
    WHERE
        WebId = W.Id and Docs.DeleteTransactionId=0x
)

+

(SELECT 
	(ISNULL((SUM(CAST((ISNULL(DocVersions.Size, 0) + ISNULL(DocVersions.MetaInfoSize, 0)) AS BIGINT))),0))
     FROM
        AllDocs as Docs WITH (NOLOCK)
        JOIN  
        AllDocVersions as DocVersions WITH (NOLOCK)
			on Docs.ID=DocVersions.ID  and 
			Docs.DeleteTransactionId=0x  and 
			DocVersions.DeleteTransactionId=0x and
			Docs.IsCurrentVersion = 1
    WHERE
        WebId = W.Id
)
	+

( SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        UserDataVersioned WITH (NOLOCK) 
    Inner JOIN 
        AllLists WITH (NOLOCK) 
    on UserDataVersioned.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    )

+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        WebParts WITH (NOLOCK) 
    JOIN 
        AllLists WITH (NOLOCK) 
    on WebParts.tp_ListId=AllLists.tp_ID and AllLists.tp_WebId=W.Id and AllLists.tp_DeleteTransactionId=0x
    WHERE
        tp_Deleted = 0

)
+
 (   SELECT 
       (ISNULL((SUM(CAST((ISNULL(tp_Size, 0)) AS BIGINT))),0))
    FROM
        Personalization WITH (NOLOCK) 
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=Personalization.tp_PageUrlId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    WHERE
       
        tp_Deleted = 0
)
+
(
    SELECT 
       (ISNULL((SUM(CAST((ISNULL(ComMd.Size, 0)) AS BIGINT))),0))
    FROM
        ComMD WITH (NOLOCK)
    INNER JOIN 
        AllDocs WITH (NOLOCK) 
    on AllDocs.Id=ComMd.DocId and AllDocs.WebId=W.Id and AllDocs.DeleteTransactionId=0x
    

)
   +
(
    SELECT 
        ISNULL(SUM(Size),0)
    FROM
        RecycleBin WITH (NOLOCK)
    WHERE
        WebId = W.Id AND
        BinId = 1
))*1.0/1024,2) as TotalSize, Id, (Select Count(Size) from Docs WITH (NOLOCK)  where Docs.WebId=W.Id and Not Docs.Size is NULL)*1.0 as Files, Title,SiteId from Webs W where SiteId= @SITEGUID";

        /// <summary>
        /// Returns hits and average daily users for one aggregation over the range. MetricType 1
        /// rows feed Hits and MetricType 2 rows feed Users, through a UNION that puts 0 in the
        /// other column. Users is Convert(decimal, sum) divided by the inclusive day count, so 45
        /// over 10 days gives 4.5 rather than 4. LastAccessed is the newest MetricType 1 DateId of
        /// the aggregation, regardless of the range.
        /// </summary>
        public const string GET_ACTIVITY_WA = @"select SUM(Hits) as Hits, Convert(decimal,SUM(Users))/(select datediff(day,@STARTDATE,@ENDDATE)+1) as Users, Min(DateId) as MinDate, 
                    (select max(DateId) from WATrafficAggregationByDate  WITH (NOLOCK) where  AggregationId= @AGGGUID and MetricType=1) as LastAccessed
               from (select Frequency as Hits, 0 as Users, DateId  from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId >= @STARTDATE and DateId <= @ENDDATE  and AggregationId= @AGGGUID and MetricType=1
              UNION
             select  0 as Hits, Frequency as Users ,DateId from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId >= @STARTDATE and DateId <= @ENDDATE  and AggregationId= @AGGGUID and MetricType=2) as a";

        public const string GET_SITE_ACTIVITY_14 = @"SELECT SUM(Hits) as Hits, 
                    Convert(decimal,Count(Users))/(CASE WHEN DateDiff(day,MIN(MinDate),@ENDDATE)>0 THEN DateDiff(day,MIN(MinDate),@ENDDATE) ELSE 1 END) as Users,
                    MIN(MinDate) as MinDate, MAX(LastAccessed) as LastAccessed 
              From (Select PartitionId, Count(RequestUsage.RequestCount) AS Hits, Lower(UserLogin) AS Users, MIN(LogTime) as MinDate, MAX(logTime) as LastAccessed
                      from RequestUsage  WITH (NOLOCK) 
                     where LogTime>= @STARTDATE and LogTime< @ENDDATE and PartitionId in (@PartitionIds) 
                       and WebId<>'00000000-0000-0000-0000-000000000000' and  SiteId = @GUID and FarmId= @FARMGUID and HttpStatus='200'
                     group by Lower(UserLogin), PartitionId ) as a";
        public const string GET_ALL_SITE_ACTIVITY_14 = @"SELECT SiteId as SiteGuid,SUM(Hits) as Hits, 
                    CASE WHEN (DateDiff(day, MIN(MinDate), @ENDDATE)=0) THEN (Convert(decimal,Count(Users))/1.0) ELSE (Convert(decimal,Count(Users))/(DateDiff(day,MIN(MinDate),@ENDDATE))) END as Users,
                    MIN(MinDate)  as MinDate 
              From (Select SiteId,PartitionId,Count(RequestUsage.RequestCount) AS Hits, Lower(UserLogin) AS Users, MIN(LogTime) as MinDate
                      from RequestUsage WITH (NOLOCK) 
                     where LogTime>= @STARTDATE and LogTime< @ENDDATE and PartitionId in (@PartitionIds) 
                       and WebId<>'00000000-0000-0000-0000-000000000000' and FarmId= @FARMGUID and HttpStatus='200'
                     group by Lower(UserLogin), PartitionId ,SiteId )  as a  group by SiteId";
        public const string GET_ALL_SITE_ACTIVITY_WA_14 = @"select AggregationId as SiteGuid,SUM(Hits) as Hits, Convert(decimal,SUM(Users))/( @ENDDATE - MIN(DateId)+1) as Users, Min(DateId) as MinDate
               from (select AggregationId,Frequency as Hits, 0 as Users, DateId  from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId>= @STARTDATE and DateId<= @ENDDATE  and MetricType=1
                      UNION
                     select AggregationId,0 as Hits, Frequency as Users ,DateId from WATrafficAggregationByDate  WITH (NOLOCK) where  DateId>= @STARTDATE and DateId<= @ENDDATE  and MetricType=2 ) as a 
             group by AggregationId";
        public const string GET_SITE_ACTIVITY_15 = @"SELECT TOP 1 dbo.fn_GetDaySlot(LastProcessingTime,0) as DayNumber, dbo.fn_GetDaySlot( @STARTDATE ,0) as StartDayNumber, dbo.fn_GetDaySlot( @ENDDATE ,0) as EndDayNumber,
                          dbo.fn_GetMonthSlot(LastProcessingTime,0) as MonthNumber, dbo.fn_GetMonthSlot( @STARTDATE ,0) as StartMonthNumber, dbo.fn_GetMonthSlot( @ENDDATE ,0) as EndMonthNumber,
                          dbo.fn_GetDaySlot(dbo.fn_GetFirstDayOfMonth(LastProcessingTime),0 ) as FirstDay, LastProcessingTime  as LastAccessed, *
               FROM [dbo].[AnalyticsItemData] WITH (INDEX=IX_AnalyticsItemData_LastProcessingTime, NOLOCK)
              Where ItemUri= @GUID and ScopeId='00000000-0000-0000-0000-000000000000' and AggregationLevel=0 and 
                    EventType=1 and LastProcessingTime>= @STARTDATE and TotalHitsCount > 0
              order by LastProcessingTime desc";
        /// <summary>
        /// Same as GET_SITE_ACTIVITY_15 but without an item filter; TOP 1 keeps only the single
        /// newest row across all items, not one per item.
        /// </summary>
        public const string GET_ALL_SITE_ACTIVITY_WA_15 = @"SELECT TOP 1 dbo.fn_GetDaySlot(LastProcessingTime,0) as DayNumber, dbo.fn_GetDaySlot( @STARTDATE ,0) as StartDayNumber, dbo.fn_GetDaySlot( @ENDDATE ,0) as EndDayNumber,
                          dbo.fn_GetMonthSlot(LastProcessingTime,0) as MonthNumber, dbo.fn_GetMonthSlot( @STARTDATE ,0) as StartMonthNumber, dbo.fn_GetMonthSlot( @ENDDATE ,0) as EndMonthNumber,
                          dbo.fn_GetDaySlot(dbo.fn_GetFirstDayOfMonth(LastProcessingTime),0 ) as FirstDay, LastProcessingTime  as LastAccessed, *
               FROM [dbo].[AnalyticsItemData] WITH (INDEX=IX_AnalyticsItemData_LastProcessingTime, NOLOCK)
              Where ItemUri <> '00000000-0000-0000-0000-000000000000' and ScopeId='00000000-0000-0000-0000-000000000000'
                and AggregationLevel=0 and EventType=1 and LastProcessingTime>= @STARTDATE and TotalHitsCount > 0
              order by LastProcessingTime desc";
        /// <summary>
        /// Stores analytics for one site and day and marks the row isANL = 1. The day is found as
        /// in UPDATE_SIZE_SC, and a site or day with no existing row is not inserted.
        /// </summary>
        public const string UPDATE_ANL = @"UPDATE xcSiteInfo SET Hits= @HITS,Users= @USERS, isANL=1 where xcSiteInfo.SITEGUID= @SITEGUID and 
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime, @DATEPASSED,120))";
        /// <summary>
        /// For the given farm and day, sets Hits and Users to 0 and isANL to 1 on rows whose Users
        /// is still negative, as written by REPAIR_SITEINFO and FIRST_DAY_SITEINFO. The fragments
        /// below begin with AND and reference xcSiteInfo, so they can extend this WHERE clause.
        /// </summary>
        public const string UPDATE_ANL_NO_ACTIVITY = @"UPDATE xcSiteInfo SET Hits=0,Users=0, isANL=1 where Users < 0 and
             xcSiteInfo.FARMGUID= @FARMGUID and DayId=DATEDIFF(day,Convert(datetime,36524),Convert(datetime, @DATEPASSED,120))";
        /// <summary>
        /// WHERE fragment beginning with AND that excludes sites whose hierarchy row belongs to one
        /// of the listed WAPs.
        /// </summary>
        public const string UPDATE_ANL_ALL_ADD = @" AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.WAPGUID in (@WAPS))";

        /// <summary>
        /// WHERE fragment that excludes sites whose hierarchy SITEURL contains the given text
        /// anywhere, using LIKE with % on both sides.
        /// </summary>
        public const string UPDATE_ANL_ALL_ADD_URL = @" AND NOT EXISTS(SELECT SITEGUID from xcTopHierarchy where xcTopHierarchy.SITEGUID= xcSiteInfo.SITEGUID and xcTopHierarchy.FARMGUID= xcSiteInfo.FARMGUID  and xcTopHierarchy.SITEURL like '%@URL%' )";

        public const string GET_SITEGUID_BY_WAID = @"(SELECT SITEGUID from xcTopHierarchy where IsSite = 1 and WAID= @SITEGUID)";
        public const string GET_PARTITIONS = @"SELECT PartitionId from dbo.fn_PartitionIdRangeMonthly( @STARTDATE, @ENDDATE)";
        /// <summary>
        /// Reads web permissions from a content database as a UNION of two kinds of assignment.
        /// Direct assignments are a user or domain group holding a role, with SharePointGroup and
        /// GroupId NULL and IsSiteAdmin taken from UserInfo. Group assignments are expanded to each
        /// member through GroupMembership, with the group title in SharePointGroup and
        /// ADGroupHiearchy and IsSiteAdmin 0. Username is the login for domain groups and the
        /// display title otherwise, and Fullurl = ScopeUrl keeps only scopes whose URL equals the
        /// web's own. The ordering puts each account's rows together per site and web.
        /// </summary>
        public const string GET_WEB_PERMS_FROM_CONTENTDB = @"Select SiteGuid, WebGuid, Account, SharePointGroup, Username, IsGroup, ADGroupHiearchy, GroupId, RoleType, RoleTitle, IsSiteAdmin From 
(SELECT DISTINCT Webs.SiteId as SiteGuid, Webs.Id as WebGuid, UserInfo.tp_Login As Account,
Null AS SharePointGroup,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN UserInfo.tp_Login ELSE UserInfo.tp_Title END AS Username,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN 1 ELSE 0 END AS IsGroup,
Null AS ADGroupHiearchy,
Null as GroupId,
Roles.Type as RoleType,
Roles.Title AS RoleTitle,
UserInfo.tp_SiteAdmin as IsSiteAdmin  
FROM
dbo.RoleAssignment 
INNER JOIN dbo.UserInfo ON RoleAssignment.SiteId = UserInfo.tp_SiteID AND UserInfo.tp_ID = RoleAssignment.PrincipalId
INNER JOIN dbo.Perms ON Perms.SiteId = RoleAssignment.SiteId AND Perms.ScopeId = RoleAssignment.ScopeId 
INNER JOIN dbo.Roles ON RoleAssignment.SiteId = Roles.SiteId AND RoleAssignment.RoleId = Roles.RoleId
INNER JOIN dbo.Webs ON Roles.SiteId = Webs.SiteId AND Roles.WebId = Webs.Id
WHERE Roles.Type<>1 AND tp_Deleted=0 and Fullurl = ScopeUrl 
and Roles.SiteId = @SITEGUID 
and Roles.WebId = @WEBGUID 
UNION 
SELECT DISTINCT Webs.SiteId as SiteGuid, Webs.Id as WebGuid, UserInfo.tp_Login As Account,
Groups.Title AS SharePointGroup,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN UserInfo.tp_Login ELSE UserInfo.tp_Title END AS Username,
CASE WHEN UserInfo.tp_DomainGroup>0 THEN 1 ELSE 0 END AS IsGroup,
Groups.Title AS ADGroupHiearchy,
Groups.ID as GroupId,
Roles.Type as RoleType,
Roles.Title AS RoleTitle,
0 as IsSiteAdmin 
FROM
dbo.RoleAssignment
INNER JOIN dbo.Roles ON RoleAssignment.SiteId = Roles.SiteId AND RoleAssignment.RoleId = Roles.RoleId
INNER JOIN dbo.Perms ON Perms.SiteId = RoleAssignment.SiteId AND Perms.ScopeId = RoleAssignment.ScopeId 
INNER JOIN dbo.Webs ON Roles.SiteId = Webs.SiteId AND Roles.WebId = Webs.Id
INNER JOIN dbo.Groups ON RoleAssignment.SiteId = Groups.SiteId AND RoleAssignment.PrincipalId = Groups.ID
INNER JOIN dbo.GroupMembership ON GroupMembership.SiteId = Groups.SiteId AND GroupMembership.GroupId = Groups.ID
INNER JOIN dbo.UserInfo ON GroupMembership.SiteId = UserInfo.tp_SiteID AND GroupMembership.MemberId = UserInfo.tp_ID
WHERE Roles.Type<>1 AND tp_Deleted=0 and Fullurl = ScopeUrl 
and Roles.SiteId = @SITEGUID 
and Roles.WebId = @WEBGUID ) as S
Order by SiteGuid, WebGuid, Account, SharePointGroup";
    }
}
