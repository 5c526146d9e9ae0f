/*
 * Works through the discovery queue in the database for a local run. ProcessJob works out the
 * current and following scheduled times from DiscoveryRunSettings and creates queue rows when none
 * exist. It then takes the fetched records one at a time: each is marked in progress, handed to
 * the Logic task class named by its QueueName, marked complete with the later scheduled time, and
 * its elapsed time is recorded. A row in xcDiscoveryLog tracks the run: InitializeFullDiscovery
 * opens it before tasks other than statistics, and FinalizeDiscovery closes it when the xcStats
 * record comes up. The connection string and settings properties must be set before ProcessJob,
 * which creates and disposes its own DataAccessObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using DiscoveryService.DataLayer;
using DiscoveryService.Common;
using DiscoveryService.Logic;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// This is the main process layer within the Local version of the DiscoveryService. 
    /// </summary>
    public class SharePointLocalService : IDiscoveryService
    {
        private const string ServiceName = "DiscoveryService";

        /// <summary>
        /// Used for the local DataAccessObject and passed on to every task object.
        /// </summary>
        public string DatabaseConnectionString { get; set; }
        public DiscoveryRunSettings DiscoveryConfigSettings { get; set; }
        public PermissionsSettings PermissionConfigSettings { get; set; }
        public AnalyticsSettings AnalyticsConfigSettings { get; set; }


        /// <summary>
        /// Created at the start of ProcessJob. The private helpers and InitializeDiscovery use it,
        /// so they work only once ProcessJob has run.
        /// </summary>
        private DataAccessObject _DAO { get; set; }

        /// <summary>
        /// The discovery run id passed to each task. It is loaded from xcDiscoveryLog by
        /// InitializeFullDiscovery, or set to a new Guid when it is still empty.
        /// </summary>
        private Guid TaskId { get; set; }
        private List<string> JobResults { get; set; }
        /// <summary>
        /// When true, InitializeDiscovery does nothing.
        /// </summary>
        private bool isPartialDiscovery { get; set; }
        /// <summary>
        /// Minutes read from DISCOVERYTIMERESTRICTION, or -1 when the value is empty or not a
        /// number.
        /// </summary>
        private int MinutesToRun { get; set; }
        /// <summary>
        /// True when ProcessJob found at least one queue record at its start; ServiceWorker reads
        /// it afterwards.
        /// </summary>
        public bool RestartOnExit { get; set; }


        /// <summary>
        /// Begins the discovery process
        /// </summary>
        public void ProcessJob()
        {

            JobResults = new List<string>();

            _DAO = new DataAccessObject(DatabaseConnectionString);

            //take the current datetime and check if its the right time to run a discovery, if not then find the ideal time.

            DateTime NDTLIMIT = this.GetNextDiscoveryDateTime(DateTime.Now, DiscoveryConfigSettings);
            // The trigger after the first one. Completed queue records are rescheduled to it
            // unless the swap below applies.
            DateTime NDTFUTURE = this.GetNextDiscoveryDateTime(NDTLIMIT, DiscoveryConfigSettings);

            // When the next trigger is still ahead, records are fetched against the current time.
            // Completed records are then moved to that coming trigger instead of the one after it.
            if (NDTLIMIT > DateTime.Now)
            {
                NDTFUTURE = NDTLIMIT;
                NDTLIMIT = DateTime.Now;
            }

            // Creates queue rows only when DoesQueueRecordsExist reports none.
            if (!_DAO.DoesQueueRecordsExist())
            {
                int rowsInserted = _DAO.CreateDiscoveryQueue();
                Log.Instance.WriteTrace(TraceLevel.Verbose,
                                        String.Format(
                                                "{0} Queue records created",rowsInserted),TraceSwitches.GeneralTrace);
            }

            Log.Instance.WriteTrace(TraceLevel.Verbose,
                                    String.Format(
                                            "Checking for Next Discovery Date of {0}", 
                                            NDTLIMIT.ToString()),TraceSwitches.GeneralTrace);


            // Records are fetched against NDTLIMIT only once; the loop below works through this
            // list and never reloads it.
            List<QueueRecord> queueRecords = _DAO.GetQueueRecords(NDTLIMIT);
            RestartOnExit = queueRecords.Count > 0;


            // Separate from the TaskId property. This Guid is new on each ProcessJob call and keys
            // the task log and task detail rows, while TaskId goes to the task objects.
            Guid taskId = Guid.NewGuid();

            // A do-while loop: with an empty list the body does no work, and the condition then
            // ends the loop.
            do
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose,
                                    String.Format("{0} Queue records", queueRecords.Count),TraceSwitches.GeneralTrace);

                //This will check to see if an queue record is already being processed.
                if (queueRecords.Count > 0)
                {
                    // If the first record is already in progress, the method returns at once and
                    // leaves the rest of the list untouched.
                    if (queueRecords[0].QueueStatus == (int)Enumerations.QueueStatus.InProgress)
                    {
                        Log.Instance.WriteTrace(TraceLevel.Verbose,
                                    String.Format("{0} Job in progress", queueRecords[0].QueueName),TraceSwitches.GeneralTrace);
                        return;
                    }

                    string queueName = queueRecords[0].QueueName;
                    // xcStats closes today's open xcDiscoveryLog row before it runs. Any other
                    // name makes sure a row exists and loads TaskId from it.
                    if (queueName == "xcStats")
                    {
                        //If its a statistics task ending the job then close the discovery log entry
                        this.FinalizeDiscovery();
                    }
                    else
                    {
                        //This check will ensure that one run of discovery is in progress and assign a taskId
                        this.InitializeFullDiscovery();
                    }

                    // Covers a TaskId that was never loaded, for example when xcStats comes first,
                    // because FinalizeDiscovery does not set it.
                    if (TaskId == System.Guid.Empty)
                    {
                        TaskId = System.Guid.NewGuid();
                        
                    }

                    // Marked in progress with the current time before the task runs; the check
                    // above returns early when a fetched first record has this status.
                    _DAO.UpdateQueue(queueRecords[0], (int)Enumerations.QueueStatus.InProgress, DateTime.Now);

                    Log.Instance.WriteLine(String.Format("Starting {0} Task", queueRecords[0].QueueName), true);
                    switch (queueName)
                    {
                        // Both spellings select the top hierarchy task. Only this task writes the
                        // task log row for taskId.
                        case "xcTopHierarcy":
                        case "xcTopHierarchy":
                            _DAO.InsertDiscoveryTaskLog(taskId);

                            DiscoveryService.Logic.TopHierarchy th = new Logic.TopHierarchy()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,
                                PermissionConfigSettings = this.PermissionConfigSettings,
                                AnalyticsConfigSettings=this.AnalyticsConfigSettings,
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId
                            };
                            th.ProcessTask();
                            th.Dispose();

                            break;
                        case "xcSiteInfo":
                            SiteInfo si = new Logic.SiteInfo()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId,
                                AnalyticsConfigSettings=this.AnalyticsConfigSettings
                            };
                            si.ProcessTask();
                            si.Dispose();
                            break;
                        case "xcUserRights":
                            UserRights ur = new Logic.UserRights()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId,
                                PermissionConfigSettings = this.PermissionConfigSettings
                            };
                            ur.ProcessTask();
                            ur.Dispose();
                            break;
                        case "xcWapRights":
                            WapRights wr = new Logic.WapRights()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,                                
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId
                            };
                            wr.ProcessTask();
                            wr.Dispose();
                            break;
                        case "xcStats":

                            Statistics _stats = new Logic.Statistics()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId,
                                AnalyticsConfigSettings=this.AnalyticsConfigSettings
                            };
                            _stats.ProcessTask();
                            _stats.Dispose();
                            
                            break;
                        case "xcUsers":

                            CPUsers cpus = new Logic.CPUsers()
                            {
                                DatabaseConnectionString = this.DatabaseConnectionString,
                                QueueId = queueRecords[0].QueueId,
                                TaskId = TaskId
                            };
                            
                            cpus.ProcessTask();
                            
                            cpus.Dispose();

                            break;

                        // When DiscoverBA is not Yes, the task body is skipped, but the record is
                        // still marked complete below.
                        case "xcBAUsers":
                            //check if BA permissions are set
                            if (this.PermissionConfigSettings.DiscoverBA == (int)Enumerations.DiscoverBusinessAdmin.Yes)
                            {
                                DiscoveryService.Logic.BAUsers baUsers = new DiscoveryService.Logic.BAUsers()
                                {
                                    DatabaseConnectionString = this.DatabaseConnectionString,
                                    QueueId = queueRecords[0].QueueId,
                                    TaskId = TaskId

                                };
                                baUsers.ProcessTask();
                                baUsers.Dispose();
                            }
                                                        
                            break;
                    }

                    // The record is stored as complete with NDTFUTURE as its next time. A name
                    // that matches no case also reaches this line and is marked complete without
                    // any task running.
                    _DAO.UpdateQueue(queueRecords[0], (int)Enumerations.QueueStatus.Complete, NDTFUTURE);
                    
                    // Elapsed minutes are read from the database for this queue id and stored as a
                    // task detail line under taskId.
                    int elapseTime = _DAO.GetQueueTaskElapseTime(queueRecords[0].QueueId);

                    _DAO.InsertDiscoveryTaskDetail(taskId, queueRecords[0].QueueName, String.Format("Task took {0} minutes", elapseTime));

                    Log.Instance.WriteLine(String.Format("Ending {0} Task", queueRecords[0].QueueName), true);
                    // Removing the head moves the next record to index 0, which the next pass
                    // processes.
                    queueRecords.RemoveAt(0);




                }
            } while (queueRecords.Count > 0);

            // Disposed once the list is empty.
            _DAO.Dispose();


        }

        /// <summary>
        /// Returns the list ProcessJob created, or null before ProcessJob has run; ProcessJob adds
        /// no entries to it.
        /// </summary>
        public List<string> GetJobResults()
        {
            return JobResults;
        }














        /// <summary>
        /// Method responsible for determining whether discovery has been run for the current
        /// database.
        /// </summary>
        public void InitializeDiscovery()
        {
            // The parameter set grows as the method runs: FARMGUID first, then TASKID and CUTLEVEL
            // for the resume queries.
            Dictionary<string, object> spwa = new Dictionary<string, object>();
            spwa.Add("@FARMGUID", SharePointHelper.FarmId);


            bool needFullDiscovery = true;

            if(!isPartialDiscovery)
            {
                //isPartialDiscovery denotes whether the system is to continue discovery or to restart discovery
                string MinuteRestriction = SharePointHelper.getAppSettings("DISCOVERYTIMERESTRICTION");
                int Minutes;

                // An empty or non-numeric value sets MinutesToRun to -1 and leads straight to a
                // full discovery.
                if (MinuteRestriction == "" || !Int32.TryParse(MinuteRestriction, out Minutes))
                {
                    //Not Defined or unacceptable value
                    MinutesToRun = -1;
                }
                else
                {
                    MinutesToRun = Minutes;

                    // Looks for today's xcDiscoveryLog row for this farm. If there is none,
                    // StartDate stays DateTime.MinValue and a full discovery follows.
                    DiscoveryLog dlStartDate = this.GetDiscoveryStartDate(spwa);
                    TaskId = dlStartDate.TaskId;

                    if (dlStartDate.StartDate != DateTime.MinValue)
                    {
                        //This will be to restart discovery being continued.

                        needFullDiscovery = false;
                        spwa.Add("@TASKID", TaskId);
                        // An unparsable DISCOVERYRESUMELEVEL falls back to cut level 1.
                        int CutLevel;
                        if (!Int32.TryParse(SharePointHelper.getAppSettings("DISCOVERYRESUMELEVEL"), out CutLevel))
                        {
                            CutLevel = 1;
                        }
                        spwa.Add("@CUTLEVEL", CutLevel);

                        // Takes the most recently inserted mirror row for this run whose SLEVEL is
                        // at most CutLevel; e.g. CutLevel 2 accepts SLEVEL 1 and 2.
                        System.Data.DataTable dt = _DAO.GetDataTable("SELECT TOP 1 SITEGUID,WAPGUID,WEBGUID from xcTopHierarchy_MIRROR WHERE FARMGUID = @FARMGUID and SLEVEL <= @CUTLEVEL and TASKID= @TASKID ORDER BY INSERTED DESC", spwa);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow dr = dt.Rows[0];
                            Guid SITEGUID = (Guid)dr["SITEGUID"];
                            Guid WAPGUID = (Guid)dr["WAPGUID"];
                            Guid WEBGUID = (Guid)dr["WEBGUID"];

                            // Looks for the most recent WAP in the rights mirror for this run that
                            // has no row in the hierarchy mirror.
                            dt = _DAO.GetDataTable("SELECT TOP 1 WAPGUID from WAPRIGHTS_MIRROR w WHERE FARMGUID = @FARMGUID and TASKID= @TASKID AND \r\n " +

                                "            NOT EXISTS (SELECT WAPGUID from xcTopHierarchy_MIRROR m WHERE m.WAPGUID=w.WAPGUID ) ORDER BY INSERTED DESC", spwa);

                            if (dt != null && dt.Rows.Count > 0)
                            {
                                DataRow drIdentified = dt.Rows[0];
                                Guid BeginWap = (Guid)drIdentified["WAPGUID"];

                            }
                        }
                        else
                        {
                            // No matching mirror rows for this run means there is nothing to
                            // resume from, so a full discovery starts instead.
                            needFullDiscovery = true;
                        }



                    }
                }


                if (needFullDiscovery)
                {
                    InitializeFullDiscovery();
                }
            }

        }

        /// <summary>
        /// Returns the next trigger after lastTime for runmode H, D, W or M; any other value keeps
        /// a zero offset in hourly mode. The result comes from
        /// DateScheduler.CalculateNextTriggerTime with an offset built here. Any exception is
        /// logged at Verbose, and the input time is returned unchanged.
        /// </summary>
        private DateTime GetNextDiscoveryDateTime(DateTime lastTime, DiscoveryRunSettings drs)
        {
            TimeSpan triggerOffset = new TimeSpan(0, 0, 0, 0);
            ScheduleMode scheduleMode = ScheduleMode.Hourly;
            DateTime NDTime = lastTime;

            try
            {
                switch (drs.runmode)
                {
                    case "H":
                        // The offset is minutes past the hour, e.g. startbymins 15 gives 0:15.
                        int startbymins = System.Convert.ToInt32(drs.Hourly.startbymins);
                        triggerOffset = new TimeSpan(0, 0, startbymins, 0, 0);
                        scheduleMode = ScheduleMode.Hourly;
                        break;
                    case "D":
                        triggerOffset = ToTimeSpan(drs.Daily.startby.runbyHour, drs.Daily.startby.runbyMin);

                        // If today's trigger time is not yet past, the base moves back one day.
                        // Example: trigger 01:00 and lastTime at 00:30 give a base of the previous
                        // day at 00:30.
                        if (triggerOffset >= lastTime.TimeOfDay)
                        {
                            lastTime = lastTime.AddDays(-1);
                        }

                        scheduleMode = ScheduleMode.Daily;
                        break;
                    case "W":
                        int weekdayincrement = System.Convert.ToInt32(drs.Weekly.startDayOfWeek);
                        // The offset is days plus time of day, e.g. startDayOfWeek "7" with "01
                        // AM" and "00" gives 7 days 1 hour.
                        triggerOffset = this.ToTimeSpan(drs.Weekly.startby.runbyHour, drs.Weekly.startby.runbyMin) + new TimeSpan(weekdayincrement, 0, 0, 0);
                        scheduleMode = ScheduleMode.Weekly;
                        break;
                    case "M":
                        if (drs.Monthly.byDateOrDay == 0)
                        {
                            //by date
                            int daysInMonth = DateScheduler.DaysInMonth(lastTime);

                            // The leap-year test uses the current date: during February of a leap
                            // year, the month length becomes 29.
                            if (DateTime.IsLeapYear(DateTime.Now.Year))
                            {
                                if (DateTime.Now.Month == 2)
                                    daysInMonth = 29;
                            }

                            int dayOfMonth = System.Convert.ToInt32(drs.Monthly.ByDateDayOfMonth);

                            // A day past the month's end is clamped, e.g. "31" in a 30-day month
                            // becomes 30.
                            if (dayOfMonth > daysInMonth)
                            {
                                dayOfMonth = daysInMonth;
                            }

                            triggerOffset = this.ToTimeSpan(drs.Monthly.ByDateTime.runbyHour, drs.Monthly.ByDateTime.runbyMin) + new TimeSpan(dayOfMonth, 0, 0, 0);

                        }
                        else
                        {

                            int dayNumber = System.Convert.ToInt32(drs.Monthly.byDayDayNum);
                            List<DateTime> dt = DateScheduler.GetWeeks(lastTime);
                            int weekNumber = System.Convert.ToInt32(drs.Monthly.byDayWeekNum);

                            // Week number 4 selects the last entry from GetWeeks, whatever the
                            // count. Other values index the list directly; an index past the end
                            // throws, and the catch then returns the unchanged input time.
                            if (weekNumber == 4)
                            {
                                weekNumber = dt.Count - 1;
                            }

                            // The base is replaced by the chosen week's entry, and the offset adds
                            // byDayDayNum days plus the time of day.
                            lastTime = dt[weekNumber];
                            triggerOffset = this.ToTimeSpan(drs.Monthly.ByDayTime.runbyHour, drs.Monthly.ByDayTime.runbyMin) + new TimeSpan(dayNumber, 0, 0, 0);
                        }
                        scheduleMode = ScheduleMode.DayOfMonth;
                        break;

                }
                NDTime = DateScheduler.CalculateNextTriggerTime(lastTime, triggerOffset, scheduleMode);
            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Verbose,
                                    String.Format("Error getting Next Discovery date time {0}", ex.Message),TraceSwitches.GeneralTrace);
            }

            return NDTime;

        }


        /// <summary>
        /// The hour text must be two digits, a space and AM or PM. For example "01 AM" with "00"
        /// becomes "01:00 AM" and yields 1:00, and "12 AM" yields 0:00. Shorter strings throw from
        /// Substring.
        /// </summary>
        private TimeSpan ToTimeSpan(string hourstring, string minstring)
        {
            return DateTime.ParseExact(hourstring.Substring(0, 2) + ":" + minstring + " " + hourstring.Substring(3, 2),
                                 "h:mm tt",
                                 System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;

        }














        /// <summary>
        /// Determines whether this is a full run of discovery, if so then start it, set the Job State to running.
        /// </summary>
        private void InitializeFullDiscovery()
        {
            Dictionary<string, object> spwa = new Dictionary<string, object>();
            spwa.Add("@FARMGUID", SharePointHelper.FarmId);

            DiscoveryLog dlStartDate = this.GetDiscoveryStartDate(spwa);

            // With no row for today, SQL Server's clock supplies the start time along with an
            // empty TASKID, which GetDiscoveryStartDate turns into a new Guid, and the row is
            // inserted. Later calls on the same day find that row and insert nothing.
            if (dlStartDate.StartDate == DateTime.MinValue)
            {
                dlStartDate = GetDiscoveryStartDate("SELECT GetDate()as START, CONVERT(char, GETDATE(), 120) as DT, '' as TASKID", null);
                this.InsertDiscoveryLog(dlStartDate);
            }

            // TaskId comes from today's row, whether it was found or just created.
            TaskId = dlStartDate.TaskId;


        }
        /// <summary>
        /// Returns the start time it was given. The inserted row's EndTime holds the 1900-01-01
        /// value that FinalizeDiscovery and the delete below treat as still open.
        /// </summary>
        private DateTime InsertDiscoveryLog(DiscoveryLog DiscoveryLogValues)
        {
            Dictionary<string, object> spwa = new Dictionary<string, object>();

            spwa.Add("@FARMGUID", SharePointHelper.FarmId);

            // delete out any incomplete entries where the start time is set but the end time is not
            _DAO.ExecuteSql("delete from xcDiscoveryLog where EndTime=CONVERT(datetime,'1900-01-01') and FARMGUID= @FARMGUID", spwa);

            // The application pool account, passed through DeClaimName and lowercased, is stored
            // as the user who ran discovery.
            string UserPerformed = AccessableObjects.DeClaimName(SharePointHelper.getControlPointAppPoolAccount()).ToLower();
            spwa.Add("@UserPerformed", UserPerformed);
            spwa.Add("@StartTime", DiscoveryLogValues.StartDate);
            spwa.Add("@TASKID", DiscoveryLogValues.TaskId); 

            // DayId is computed in SQL with the same DATEDIFF expression FinalizeDiscovery uses;
            // the lookup joins it to xcDay.
            _DAO.ExecuteSql("INSERT INTO xcDiscoveryLog (FARMGUID,StartTime, EndTime, UserPerformed, DayId, TASKID) " +
                "VALUES(@FARMGUID, @StartTime, Convert(datetime,'1900-01-01'), @UserPerformed, DATEDIFF(day,Convert(datetime,36524),GetDate()), @TASKID)", spwa);

            return DiscoveryLogValues.StartDate;
        }

        private DiscoveryLog GetDiscoveryStartDate(Dictionary<string, object> hshParms)
        {

            // Finds today's row for the farm through xcDay. EndTime is not checked, so a run
            // already closed today still counts as found.
            return GetDiscoveryStartDate("select StartTime as START, TASKID from xcDiscoveryLog, xcDay\r\n " +
                "              where xcDiscoveryLog.DayId = xcDay.DayId\r\n " +
                "                and xcDiscoveryLog.FARMGUID= @FARMGUID \r\n " +
                "                and xcDay.FullDate = Convert(date,GetDate())", hshParms);



        }
        /// <summary>
        /// Defaults are DateTime.MinValue and Guid.Empty when the query returns no rows; callers
        /// test StartDate against MinValue.
        /// </summary>
        private DiscoveryLog GetDiscoveryStartDate(string sSQLName, Dictionary<string, object> hshParms)
        {
            DiscoveryLog dlValues = new DiscoveryLog();
            dlValues.StartDate = DateTime.MinValue;
            dlValues.TaskId = System.Guid.Empty;

            DataTable dt = _DAO.GetDataTable(sSQLName, hshParms);

            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                dlValues.StartDate = (DateTime)dr["START"];
                // An empty TASKID gets a new Guid. Non-empty text must parse as a Guid, or the
                // constructor throws.
                string sTaskId = Conversions.xc2string(dr["TASKID"]);

                if (string.IsNullOrEmpty(sTaskId))
                {
                    dlValues.TaskId = System.Guid.NewGuid();
                }
                else
                {
                    dlValues.TaskId = new System.Guid(sTaskId);
                }
            }

            return dlValues;
        }

        /// <summary>
        /// When Statistics Task is run, this will be the end of the discovery process. Update the
        /// xcDiscoveryLog table to close the current discovery run.
        /// </summary>
        private void FinalizeDiscovery()
        {
            Dictionary<string, object> spwa = new Dictionary<string, object>();
            spwa.Add("@FARMGUID", SharePointHelper.FarmId);

            // Looks up today's start time; the update below closes only the open row with exactly
            // that start.
            DiscoveryLog dlStartDate = this.GetDiscoveryStartDate(spwa);
            spwa.Add("@StartTime", dlStartDate.StartDate);


            // Sets EndTime to now and recomputes DayId, so the row leaves the open state that the
            // delete in InsertDiscoveryLog targets.
            _DAO.ExecuteSql("UPDATE xcDiscoveryLog SET EndTime=GetDate(), DayId= DATEDIFF(day,Convert(datetime,36524),GetDate()) " +
                "WHERE FARMGUID= @FARMGUID  and StartTime= @StartTime and EndTime=Convert(datetime,'1900-01-01')", spwa);
        }

    }
}
