using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TaskScheduler;
using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities;
using System.Data;
using System.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask
{
    /// <summary>
    /// Adapter over the Task Scheduler 2.0 COM service; the service object is created with the
    /// instance and connected lazily before each operation.
    /// </summary>
    public class CPWinScheduleTaskAdapter : IScheduleTaskAdapter
    {

        private bool isDisposed;

        #region WindowsTaskScheduler

        /// <summary>
        /// Single COM service object for the whole instance; Dispose releases it, so no method may
        /// be called afterwards.
        /// </summary>
        private TaskScheduler.ITaskService taskService = new TaskScheduler.TaskScheduler();

        /// <summary>
        /// This method creates a task.
        /// </summary>
        /// <param name="task">The task that you want to create</param>
        /// <returns>
        /// this method returns true if the task was created successfully and false in other case.
        /// </returns>
        public override bool CreateTask(CPScheduleTask task)
        {
            // A backslash would make the name a path into a subfolder, while registration here
            // always targets the root folder.
            if (task.Name.Contains("\\"))
                throw new ApplicationException("Wrong Format for Task Name");

            bool ret = true;

            try
            {
                // Connect must precede NewTask and GetFolder, which fail on an unconnected
                // service.
                ConnectTaskSchedulerService();
                TaskScheduler.ITaskDefinition definition = TransformToRegisteredTask(task);
                // TASK_CREATE_OR_UPDATE means an existing task with the same name in the root
                // folder is replaced, not rejected.
                taskService.GetFolder("\\").RegisterTaskDefinition(task.Name, definition, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null,
                                                                  _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);

            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false rather than thrown, unlike UpdateTask
                // and GetTask which rethrow.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error at moment to create a windows task : " + task.Name + ". MessageError :" + ex.ToString(), ScheduleWindowsTaskManager);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Update all the fields of all the task in the DataTable task, from the row taskItem
        /// </summary>
        /// <param name="taskItem">The windows available task</param>
        public override bool UpdateTask(DataTable taskItem)
        {
            bool ret = true;
            // A null or empty table is a no-op and returns true.
            if (taskItem != null && taskItem.Rows.Count > 0)
            {
                TaskScheduler.ITaskFolder folder = null;
                TaskScheduler.IRegisteredTask task = null;
                TaskScheduler.ITaskDefinition definition = null;
                string taskName = string.Empty;


                try
                {
                    ConnectTaskSchedulerService();
                    // Each row is registered as it is read, so a failure on a later row leaves
                    // earlier rows already updated.
                    foreach (DataRow row in taskItem.Rows)
                    {
                        // Kept outside the COM calls so the error log can name the row that
                        // failed.
                        taskName = row["Name"].ToString();
                        // The Path column holds the full task path; the folder part is taken from
                        // it, e.g. "\Mon\Job1" gives folder "\Mon".
                        folder = GetFolder(row["Path"].ToString());
                        task = folder.GetTask(row["Name"].ToString());
                        definition = SetUpdateFields(task, row);
                        folder.RegisterTaskDefinition(row["Name"].ToString(), definition, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null,
                                                      _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);

                        // Released per row so COM references do not build up across a long table.
                        ReleaseComObject(folder);
                        ReleaseComObject(task);
                        ReleaseComObject(definition);
                    }
                }

                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "Error at moment to update windows task : " + taskName + ". MessageError :" + ex.ToString(), ScheduleWindowsTaskManager);

                    ReleaseComObject(folder);
                    ReleaseComObject(task);
                    ReleaseComObject(definition);
                    ret = false;


                    // Rethrown after logging, so the return of false set above never reaches the
                    // caller.
                    throw;
                }

            }

            return ret;
        }


        /// <summary>
        /// This method does not remove any task yet.
        /// </summary>
        /// <param name="nameTask">The name of the task.</param>
        /// <returns>
        /// Always returns true.
        /// </returns>
        public override bool DeleteTask(string nameTask)
        {
            return true;
        }


        /// <summary>
        /// This method returns all the tasks registered in all folders
        /// </summary>
        /// <returns>
        /// Returns a List of CPScheduleTask that represents information about the tasks registered.
        /// </returns>
        public override List<CPScheduleTask> GetTasks(string path)
        {
            // Stays null when connecting or enumerating fails, so callers must handle null as well
            // as an empty list.
            List<CPScheduleTask> tasks = null;

            try
            {

                ConnectTaskSchedulerService();
                tasks = new List<CPScheduleTask>();
                // GetData walks all subfolders recursively and releases the folder it is given.
                GetData(taskService.GetFolder(path), tasks);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error at moment to get  windows tasks from Path : " + path + ". MessageError :" + ex.ToString(), ScheduleWindowsTaskManager);


            }
            return tasks;

        }


        public override CPScheduleTask GetTask(string taskPath)
        {
            CPScheduleTask task = null;

            // Accepts only a non-blank path that does not end with the separator, so the task name
            // part is never empty.
            if (!ValidateTaskPath(taskPath))
                throw new ApplicationException("Wrong Format for Task Name");

            int lastIndex = taskPath.LastIndexOf(Constants.TaskPathSeparator);
            // For "\Job1" the folder part is empty and becomes the root "\"; for "Job1" without a
            // separator lastIndex is -1 and Substring throws.
            string foldername = taskPath.Substring(0, lastIndex);

            if (string.IsNullOrWhiteSpace(foldername))
                foldername = Constants.TaskPathSeparator;

            string taskName = taskPath.Substring(lastIndex + 1);

            TaskScheduler.ITaskFolder folder = null;
            TaskScheduler.IRegisteredTask registeredTask = null;

            try
            {
                ConnectTaskSchedulerService();

                folder = taskService.GetFolder(foldername);
                registeredTask = folder.GetTask(taskName);

                task = TransformToTask(registeredTask);
            }
            catch (Exception ex)
            {
                // COM references are released only on failure; on success they stay held until
                // collected.
                if (registeredTask != null)
                    ReleaseComObject(registeredTask);

                if (folder != null)
                    ReleaseComObject(folder);

                LoggingUtil.WriteTrace(TraceLevel.Error, "Error at moment to get  windows task from Path : " + taskPath + ". MessageError :" + ex.ToString(), ScheduleWindowsTaskManager);
                throw;
            }

            return task;
        }

        /// <summary>
        /// Returns an empty table with the columns used to show and update the tasks
        /// </summary>
        /// <returns></returns>
        public override DataTable GetTemplate()
        {
            // Column names and types must match GetData and the row reads in
            // ConfigureTriggers(ITaskDefinition, DataRow).
            DataTable tblTasks = new DataTable("ScheduleTasks");
            tblTasks.Columns.Add("Name", typeof(string));
            tblTasks.Columns.Add("Path", typeof(string));
            tblTasks.Columns.Add("StartDate", typeof(string));
            tblTasks.Columns.Add("EndDate", typeof(string));
            tblTasks.Columns.Add("Recurrency", typeof(bool));
            tblTasks.Columns.Add("Interval", typeof(string));
            tblTasks.Columns.Add("IntervalType", typeof(string));
            tblTasks.Columns.Add("Author", typeof(string));
            tblTasks.Columns.Add("Active", typeof(bool));
            tblTasks.Columns.Add("DoesExpire", typeof(bool));
            tblTasks.Columns.Add("DoesRepetition", typeof(bool));
            tblTasks.Columns.Add("RepetitionDuration", typeof(string));
            tblTasks.Columns.Add("RepetitionInterval", typeof(string));
            tblTasks.Columns.Add("RunInfo", typeof(string));

            return tblTasks;
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Locks on the instance so concurrent disposal releases the COM object only once.
        /// </summary>
        public void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!isDisposed)
                {
                    // The COM object is released on both explicit and finalizer paths; only the
                    // field clearing waits for explicit disposal.
                    ReleaseComObject(taskService);


                    if (disposing)
                    {
                        taskService = null;
                    }

                    //Indicate that the instance has been disposed.
                    isDisposed = true;
                }
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region _Private_Methods

        /// <summary>
        /// This method set all the fields of ITaskDefinition based in the row passed as an argument,
        /// </summary>
        /// <param name="task">The task that you want to get the information</param>
        /// <param name="rowItem"> contains the new information to apply in te Task</param>
        /// <returns>
        /// this method returns the ITaskDefinition of the task.
        /// <seealso cref="ITaskDefinition"/>
        /// </returns>
        private TaskScheduler.ITaskDefinition SetUpdateFields(TaskScheduler.IRegisteredTask task, DataRow rowItem)
        {
            // The definition is read from the registered task and must be registered again to take
            // effect.
            TaskScheduler.ITaskDefinition definition = task.Definition;

            // Tasks without triggers keep their definition unchanged; the row is ignored.
            if (definition.Triggers != null && definition.Triggers.Count > 0)
            {
                ConfigureTriggers(definition, rowItem);
            }

            return definition;
        }


        /// <summary>
        /// This method convert the datetime passed as an argument to the format expected by the COM.
        /// </summary>
        /// <param name="datatime">The date that you want to convert</param>
        /// <returns>
        /// Returns the datetime converted to the format expected by the COM.
        /// </returns>
        private static string ConvertToComFormat(string datatime)
        {
            // Parses with the current culture, then writes ISO-like local time, e.g. "5/3/2024
            // 2:05:00 PM" in en-US gives "2024-05-03T14:05:00".
            return Convert.ToDateTime(datatime).ToString(Constants.DateTimeFormatExpectedByCOM);
        }


        



        /// <summary>
        /// Returns the task folder given a path
        /// </summary>
        /// <param name="taskPath">the path of the ITaskFolder</param>
        /// <returns>
        /// Returns the ITaskFolder, or null if the path is not valid or the folder cannot be obtained.
        /// </returns>
        private TaskScheduler.ITaskFolder GetFolder(string taskPath)
        {
            // Returns null for an invalid path; UpdateTask then fails on the null folder and
            // rethrows.
            if (!ValidateTaskPath(taskPath))
                return null;

            int lastIndex = taskPath.LastIndexOf(Constants.TaskPathSeparator);
            string foldername = taskPath.Substring(0, lastIndex);

            if (string.IsNullOrWhiteSpace(foldername))
                foldername = Constants.TaskPathSeparator;

            TaskScheduler.ITaskFolder folder = null;

            try
            {
                ConnectTaskSchedulerService();

                folder = taskService.GetFolder(foldername);

            }
            catch (Exception)
            {

            }
            return folder;
        }


        /// <summary>
        /// This method configure a task with the information contains on the row that represent a scheduled task
        /// </summary>
        /// <param name="taskItem"></param>
        /// <returns></returns>
        private TaskScheduler.ITaskDefinition TransformToRegisteredTask(DataRow taskItem)
        {
            return null;
        }


        /// <summary>
        /// This method configure a task with the information passed as an argument
        /// </summary>
        /// <param name="taskItem"></param>
        /// <returns></returns>
        private TaskScheduler.ITaskDefinition TransformToRegisteredTask(CPScheduleTask task)
        {
            // NewTask requires a connected service; flags must be 0.
            TaskScheduler.ITaskDefinition definition = taskService.NewTask(0);

            definition.RegistrationInfo.Description = task.Description;
            definition.RegistrationInfo.Author = task.Author;

            definition.Settings.Enabled = task.Settings.Enabled;
            definition.Settings.Hidden = task.Settings.Hidden;
            //This is the property to create task compatible with WindowsTaskScheduler 2.1
            definition.Settings.Compatibility = _TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2_1;

            ConfigureTriggers(definition, task);
            ConfigureActions(definition, task);

            return definition;
        }


        /// <summary>
        /// This method is used to convert a string to an Enum type.
        /// </summary>
        /// <param name="typeEnum"> Enum type</param>
        /// <param name="value">String that represent a enum</param>
        /// <returns> returns the value converted to Enum type if the string pass as an argument is a valid element of the Enum passed as argument.</returns>
        private static object StringToEnum(Type typeEnum, string value)
        {
            // Case-sensitive and throws ArgumentException for unknown names, so table strings must
            // match enum member names exactly.
            return Enum.Parse(typeEnum, value);
        }


        /// <summary>
        /// This method obtain the Triggers and configure them based on the row passed as argument.
        /// </summary>
        /// <param name="taskDefinition">Contains the Triggers and configuration of this Triggers</param>
        /// <param name="item">The row from where was obtained all the configuration for the triggers</param>
        private static void ConfigureTriggers(TaskScheduler.ITaskDefinition taskDefinition, DataRow item)
        {
            TaskScheduler.ITriggerCollection triggers = taskDefinition.Triggers;
            string intervalType = item["IntervalType"].ToString();
            // Parsed before the trigger check so a bad IntervalType throws even when nothing would
            // be changed.
            CPTriggerType type = (CPTriggerType)StringToEnum(typeof(CPTriggerType), intervalType);
            _TASK_TRIGGER_TYPE2 twcType = MapTriggerType(type);

            if (triggers != null && triggers.Count > 0)
            {
                // COM trigger collections are 1-based.
                TaskScheduler.ITrigger trigger = triggers[1];

                // A trigger's type cannot be changed in place, so a different type means removing
                // and creating a new trigger.
                if (trigger.Type != twcType)
                {
                    triggers.Remove(1);
                    trigger = triggers.Create(twcType);
                }

                // Direct casts throw if the row holds DBNull, so Active, DoesExpire and
                // DoesRepetition must always be set.
                trigger.Enabled = (bool)item["Active"];
                trigger.StartBoundary = ConvertToComFormat(item["StartDate"].ToString());
                bool doesexpire = (bool)item["DoesExpire"];
                // A null end boundary means the trigger never expires.
                trigger.EndBoundary = doesexpire ? ConvertToComFormat(item["EndDate"].ToString()) : null;
                bool doesRepetition = (bool)item["DoesRepetition"];

                trigger.Repetition.Interval = doesRepetition ? item["RepetitionInterval"].ToString() : null;
                // The "indefinitely" value maps to a null duration, which the scheduler treats as
                // repeating without end.
                trigger.Repetition.Duration = doesRepetition
                                                   ? item["RepetitionDuration"].ToString()
                                                     == CPTimeRepetition.indefinitely.ToString()
                                                         ? null
                                                         : item["RepetitionDuration"].ToString()
                                                   : null;
                switch (type)
                {
                    // Convert.ToInt16 throws on an empty or non-numeric Interval, so Daily and
                    // Weekly rows need a number there.
                    case CPTriggerType.Daily:
                        (trigger as TaskScheduler.IDailyTrigger).DaysInterval = Convert.ToInt16(item["Interval"].ToString());
                        break;
                    case CPTriggerType.Weekly:
                        (trigger as TaskScheduler.IWeeklyTrigger).WeeksInterval = Convert.ToInt16(item["Interval"].ToString());
                        if ((trigger as TaskScheduler.IWeeklyTrigger).DaysOfWeek == 0)
                            (trigger as TaskScheduler.IWeeklyTrigger).DaysOfWeek = 1;
                        break;
                    case CPTriggerType.Monthly:
                        break;
                }
            }
        }


        /// <summary>
        /// This method obtain the Triggers and configure them based on the CPScheduleTask passed as argument,
        /// the Triggers are added to the definition of ITaskDefinition if there is not configured otherwise will be updated
        /// with the new information.
        /// </summary>
        /// <param name="definition">The ITaskDefinition that contains the triggers that will be configured.</param>
        /// <param name="task">The task that contains the Triggers information</param>
        private static void ConfigureTriggers(TaskScheduler.ITaskDefinition taskDefinition, CPScheduleTask task)
        {
            // Triggers are appended to the new definition; a task with null Triggers is registered
            // without any.
            if (task.Triggers != null)
            {
                TaskScheduler.ITriggerCollection triggers = taskDefinition.Triggers;
                foreach (CPScheduleTriggerInfo triggerItem in task.Triggers)
                {
                    TaskScheduler.ITrigger trigger = triggers.Create(MapTriggerType(triggerItem.Type));
                    trigger.Enabled = triggerItem.Enabled;
                    // Same layout as Constants.DateTimeFormatExpectedByCOM, written in local time
                    // without an offset.
                    trigger.StartBoundary = triggerItem.StartTime.ToString("yyyy-MM-ddTHH:mm:ss");
                    if (triggerItem.DoesExpire)
                    {
                        trigger.EndBoundary = triggerItem.EndTime.ToString("yyyy-MM-ddTHH:mm:ss");
                    }
                    switch (triggerItem.Type)
                    {
                        case CPTriggerType.Daily:
                            TaskScheduler.IDailyTrigger dailyTrigger = trigger as TaskScheduler.IDailyTrigger;
                            // The as-cast gives null unless the trigger entity is a
                            // CPDailyTrigger, and the next line then throws.
                            CPDailyTrigger cpDailyTrigger = triggerItem as CPDailyTrigger;
                            dailyTrigger.DaysInterval = cpDailyTrigger.DaysInterval;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// This method obtain the Actions and configure them based on the CPScheduleTask passed as argument,
        /// </summary>
        /// <param name="taskDefinition">The ITaskDefinition where the task will be added</param>
        /// <param name="task">The task that contains the actions information</param>
        private static void ConfigureActions(TaskScheduler.ITaskDefinition taskDefinition, CPScheduleTask task)
        {
            TaskScheduler.IActionCollection actions = taskDefinition.Actions;

            // Each action becomes an exec action, since MapActionType always returns
            // TASK_ACTION_EXEC.
            if (task.Actions != null)
            {
                foreach (CPAction actionItem in task.Actions)
                {
                    _TASK_ACTION_TYPE actionType = MapActionType(actionItem.Type);
                    TaskScheduler.IAction newAction = actions.Create(actionType);
                    switch (actionType)
                    {
                        case _TASK_ACTION_TYPE.TASK_ACTION_EXEC:
                            ConfigureExecAction(newAction, actionItem);
                            break;
                    }
                }
            }
        }


        private static void ConfigureExecAction(TaskScheduler.IAction action, CPAction actionInfo)
        {
            TaskScheduler.IExecAction execAction = action as TaskScheduler.IExecAction;
            // Only CPStartProgramAction carries a program and arguments; other CPAction types give
            // null here.
            CPStartProgramAction startProgramInfo = actionInfo as CPStartProgramAction;

            execAction.Path = startProgramInfo.ProgramToRun;
            execAction.Arguments = startProgramInfo.Arguments;
        }





        /// <summary>
        /// This method is used at moment to obtain all the tasks from TaskSchedulerService, this tasks will
        /// be loaded in a list.
        /// </summary>
        /// <param name="folder">The Folder that contains the tasks</param>
        /// <param name="tasks">The list were the task will be loaded</param>
        private static void GetData(TaskScheduler.ITaskFolder folder, List<CPScheduleTask> tasks)
        {
            // TASK_ENUM_HIDDEN includes hidden tasks in the listing.
            foreach (TaskScheduler.IRegisteredTask currentTask in folder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN))
            {
                // Converted before release, because TransformToTask reads the COM object.
                tasks.Add(TransformToTask(currentTask));
                ReleaseComObject(currentTask);
            }

            foreach (TaskScheduler.ITaskFolder currentFolder in folder.GetFolders((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN))
            {
                GetData(currentFolder, tasks);
            }

            // Releases the folder passed in, so callers must not use it after this call.
            ReleaseComObject(folder);
        }


        /// <summary>
        /// This method obtain CPScheduleTask, starting on a given IRegisteredTask
        /// </summary>
        /// <param name="task">The IRegisteredTask that contains the information necessary to build a new CPScheduleTask</param>
        /// <returns>Returns the CPScheduleTask converted from the Task.</returns>
        private static CPScheduleTask TransformToTask(TaskScheduler.IRegisteredTask task)
        {
            CPScheduleTask cpTask = new CPScheduleTask();

            cpTask.Name = task.Name;
            cpTask.Path = task.Path;

            // The definition holds the settings, registration info, triggers and actions read
            // below.
            TaskScheduler.ITaskDefinition definition = task.Definition;
            TaskScheduler.ITaskSettings settings = definition.Settings;
            cpTask.Settings = new CPTaskSettings();
            cpTask.Settings.Enabled = settings.Enabled;
            cpTask.Settings.Hidden = settings.Hidden;

            TaskScheduler.IRegistrationInfo info = definition.RegistrationInfo;
            cpTask.Description = info.Description;
            cpTask.Author = info.Author;

            FillTriggersInfo(definition, cpTask);
            FillActionsInfo(definition, cpTask);

            return cpTask;
        }


        /// <summary>
        /// This method return the triggers information in the CPScheduleTask passed as an argument
        /// </summary>
        /// <param name="taskDefinition">Contains the triggers</param>
        /// <param name="cpTask">The CPScheduleTask where the triggers information was added</param>
        private static void FillTriggersInfo(TaskScheduler.ITaskDefinition taskDefinition, CPScheduleTask cpTask)
        {
            if (taskDefinition.Triggers != null && taskDefinition.Triggers.Count > 0)
            {
                List<CPScheduleTriggerInfo> triggerList = new List<CPScheduleTriggerInfo>();
                foreach (TaskScheduler.ITrigger triggerItem in taskDefinition.Triggers)
                {
                    // Factory gives CPOneTimeTrigger for every type except Once and Daily, so
                    // Weekly and Monthly come back as a one-time object.
                    CPScheduleTriggerInfo cpTrigger = Factory.CreateTrigger(MapTriggerType(triggerItem.Type));
                    cpTrigger.StartTime = Convert.ToDateTime(triggerItem.StartBoundary);
                    // A null end boundary means no expiry; EndTime is left at its default.
                    if (triggerItem.EndBoundary != null)
                    {
                        cpTrigger.EndTime = Convert.ToDateTime(triggerItem.EndBoundary);
                        cpTrigger.DoesExpire = true;
                    }
                    else
                    {
                        cpTrigger.DoesExpire = false;
                    }

                    if (!string.IsNullOrEmpty(triggerItem.Repetition.Interval))
                    {
                        // The scheduler stores an interval string; Enum.Parse throws unless it
                        // equals a CPTimeRepetition member name.
                        cpTrigger.Repetition.Interval =
                            (CPTimeRepetition)StringToEnum(typeof(CPTimeRepetition), triggerItem.Repetition.Interval);

                        // An empty duration with an interval means repeat without end, the reverse
                        // of the mapping in ConfigureTriggers.
                        if (string.IsNullOrEmpty(triggerItem.Repetition.Duration))
                            cpTrigger.Repetition.Duration = CPTimeRepetition.indefinitely;
                        else
                            cpTrigger.Repetition.Duration = (CPTimeRepetition)StringToEnum(typeof(CPTimeRepetition),
                                                                                   triggerItem.Repetition.Duration);
                    }

                    cpTrigger.Enabled = triggerItem.Enabled;

                    switch (cpTrigger.Type)
                    {
                        case CPTriggerType.Daily:
                            FillDailyTriggerInfo(triggerItem, cpTrigger);
                            break;
                        case CPTriggerType.Weekly:
                            FillWeelkyTriggerInfo(triggerItem, cpTrigger);
                            break;
                    }


                    triggerList.Add(cpTrigger);
                }
                cpTask.Triggers = triggerList;
            }
        }

        /// <summary>
        /// This method return the daily triggers information in the CPScheduleTriggerInfo passed as an argument
        /// </summary>
        /// <param name="trigger">The ITrigger object that contains the daily Trigger configured</param>
        /// <param name="cpTrigger">The CPScheduleTriggerInfo where the daily Trigger information was added</param>
        private static void FillDailyTriggerInfo(ITrigger trigger, CPScheduleTriggerInfo cpTrigger)
        {
            TaskScheduler.IDailyTrigger dailyTrigger = trigger as TaskScheduler.IDailyTrigger;
            CPDailyTrigger cpDailyTrigger = cpTrigger as CPDailyTrigger;
            if (dailyTrigger != null && cpDailyTrigger != null)
            {
                cpDailyTrigger.DaysInterval = dailyTrigger.DaysInterval;
            }
        }


        private static void FillWeelkyTriggerInfo(ITrigger trigger, CPScheduleTriggerInfo cpTrigger)
        {

        }



        /// <summary>
        /// This method reads the available actions of the task definition
        /// </summary>
        /// <param name="taskDefinition">Contains the Actions</param>
        /// <param name="cpTask">The CPScheduleTask of the definition</param>
        private static void FillActionsInfo(TaskScheduler.ITaskDefinition taskDefinition, CPScheduleTask cpTask)
        {
            if (taskDefinition.Actions != null)
            {
                int count = taskDefinition.Actions.Count;
            }
        }


        /// <summary>
        /// This method map the trigger type defined in CPTriggerType to the type defined as _TASK_TRIGGER_TYPE2
        /// </summary>
        /// <param name="type">The CPTriggerType type to map.</param>
        /// <returns></returns>
        private static TaskScheduler._TASK_TRIGGER_TYPE2 MapTriggerType(CPTriggerType type)
        {
            // Default for unmapped values; the switch below assigns every case anyway.
            TaskScheduler._TASK_TRIGGER_TYPE2 twcType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME;
            switch (type)
            {
                case CPTriggerType.Daily:
                    twcType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;
                    break;
                case CPTriggerType.Weekly:
                    twcType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                    break;
                case CPTriggerType.Monthly:
                    twcType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY;
                    break;
                case CPTriggerType.Once:
                default:
                    twcType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME;
                    break;
            }
            return twcType;
        }


        /// <summary>
        /// This method map the _TASK_TRIGGER_TYPE2 defined by TaskScheduler.dll to the type defined as CPTriggerType
        /// </summary>
        /// <param name="type">The _TASK_TRIGGER_TYPE2 type to map.</param>
        /// <returns></returns>
        private static CPTriggerType MapTriggerType(TaskScheduler._TASK_TRIGGER_TYPE2 type)
        {
            // Event and other trigger types fall into the default and read back as Once.
            CPTriggerType localType = new CPTriggerType();
            switch (type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                    localType = CPTriggerType.Daily;
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    localType = CPTriggerType.Weekly;
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    localType = CPTriggerType.Monthly;
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME:
                default:
                    localType = CPTriggerType.Once;
                    break;
            }
            return localType;
        }


        /// <summary>
        /// This method map the action type defined in CPActionType to the type defined as _TASK_ACTION_TYPE
        /// </summary>
        /// <param name="type">The CPActionType type to map.</param>
        /// <returns></returns>
        private static _TASK_ACTION_TYPE MapActionType(CPActionType type)
        {
            _TASK_ACTION_TYPE actionType = new _TASK_ACTION_TYPE();

            //In this moment we only supports actions of type run an script or program.
            actionType = _TASK_ACTION_TYPE.TASK_ACTION_EXEC;

            return actionType;
        }


        /// <summary>
        /// This method validates that the Task Path must not be empty in order that it could be a valid path and must not
        /// end with the char defines how separator in Task Path.
        /// </summary>
        /// <param name="taskPath">Path of the task that can be empty, with a directory name or directory name//task</param>
        /// <returns>Returns true if the path its not empty and not end with the separator.</returns>
        private static bool ValidateTaskPath(string taskPath)
        {
            bool valid = false;
            if (!string.IsNullOrWhiteSpace(taskPath))
            {
                int lastIndex = taskPath.LastIndexOf(Constants.TaskPathSeparator);
                // lastIndex is at least -1 always, so only the trailing-separator rule takes
                // effect; e.g. "\Mon\" is rejected.
                if (lastIndex >= -1 && lastIndex != taskPath.Length - 1)
                    valid = true;
            }

            return valid;
        }


        private static void ReleaseComObject(object comObject)
        {

            // Decrements the runtime callable wrapper count; the object must not be used after the
            // call.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
        }

        private void ConnectTaskSchedulerService()
        {
            try
            {
                // Connects only once per instance; later calls reuse the existing connection.
                if (!taskService.Connected)
                {
                    // Type.Missing for every argument connects to the local machine as the current
                    // user.
                    taskService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion


        /// <summary>
        /// Shared switch that controls which trace levels from this adapter are written.
        /// </summary>
        public static TraceSwitch ScheduleWindowsTaskManager = new System.Diagnostics.TraceSwitch("CPWinScheduleTaskAdapter", "Windows Task Manager");
    }
}
