/*
 * Base type for schedule-task adapters: subclasses create, read, update and dispose scheduled
 * tasks, while the shared GetData flattens a list of tasks into a DataTable. Its columns match the
 * Windows adapter's GetTemplate, so a table built here can be edited and handed to UpdateTask.
 * That adapter's ConfigureTriggers reads those same columns back by name.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities;
using System.Data;


namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask
{
    /// <summary>
    /// Dispose is left abstract, so each subclass decides how its own resources are released.
    /// </summary>
    public abstract class IScheduleTaskAdapter : IDisposable
    {
        public abstract bool CreateTask(CPScheduleTask task);

        public abstract bool DeleteTask(string nameTask);

        public abstract List<CPScheduleTask> GetTasks(string path);

        public abstract CPScheduleTask GetTask(string path);

        public abstract bool UpdateTask(DataTable taskItem);

        public abstract DataTable GetTemplate();

        #region IDisposable Members

        /// <summary>
        /// Builds one row per task, in list order; taskList must not be null, since the foreach
        /// reads it directly. A task with no triggers gets a row with only Name, Path and Author
        /// set, and every other column stays DBNull.
        /// </summary>
        public DataTable GetData(List<CPScheduleTask> taskList)
        {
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


            foreach (CPScheduleTask currentTask in taskList)
            {
                DataRow row = tblTasks.NewRow();
                row["Name"] = currentTask.Name;
                row["Path"] = currentTask.Path;
                row["Author"] = currentTask.Author;
                if (currentTask.Triggers != null && currentTask.Triggers.Count > 0)
                {
                    //For now only are supporting a trigger per task.
                    CPScheduleTriggerInfo trigger = currentTask.Triggers[0];
                    row["RunInfo"] = trigger.ToString();
                    // Written in 24-hour form; ConfigureTriggers parses it back
                    // with Convert.ToDateTime.
                    row["StartDate"] = trigger.StartTime.ToString("yyyy-MM-dd HH:mm:ss");


                    // True for every trigger type except Once; the Once case below writes false
                    // again.
                    row["Recurrency"] = CPTriggerType.Once != trigger.Type;
                    // Stores the enum name, for example "Daily"; ConfigureTriggers parses it back
                    // with Enum.Parse.
                    row["IntervalType"] = trigger.Type.ToString();
                    row["DoesExpire"] = trigger.DoesExpire;
                    row["Active"] = trigger.Enabled;
                    if (trigger.DoesExpire)
                    {
                        // Left unset when the trigger does not expire, so EndDate stays DBNull.
                        row["EndDate"] = trigger.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    // Repetition counts as present only when Interval is not UNKNOW; both values
                    // are then stored as enum names.
                    bool doesRepetition = (CPTimeRepetition.UNKNOW != trigger.Repetition.Interval);
                    row["DoesRepetition"] = doesRepetition;
                    if (doesRepetition)
                    {
                        row["RepetitionDuration"] = trigger.Repetition.Duration.ToString();
                        row["RepetitionInterval"] = trigger.Repetition.Interval.ToString();
                    }

                    switch (trigger.Type)
                    {
                        // Weekly and Monthly triggers leave Interval unset.
                        case CPTriggerType.Weekly:
                            break;

                        case CPTriggerType.Monthly:
                            break;

                        case CPTriggerType.Once:
                            row["Recurrency"] = false;
                            break;

                        case CPTriggerType.Daily:
                            CPDailyTrigger dailyTrigger = trigger as CPDailyTrigger;
                            // Holds the day spacing, for example 2 for every other day;
                            // ConfigureTriggers reads it back with Convert.ToInt16.
                            row["Interval"] = dailyTrigger.DaysInterval;
                            break;
                    }
                }
                tblTasks.Rows.Add(row);
            }
            return tblTasks;
        }

        public abstract void Dispose();

        #endregion
    }
}
