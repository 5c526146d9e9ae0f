using System;
using System.Data;

namespace cpPresenter.IView
{
    /// <summary>
    /// Interface for the Schedule Task Edit view.
    /// </summary>
    public interface IScheduleTaskEditView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Event to retrieve the specific task the user wants to load for editing.
        /// </summary>
        event EventHandler LoadScheduleTask;

        /// <summary>
        /// Event to update the task set up by the user.
        /// </summary>
        event EventHandler UpdateScheduledTask;

        /// <summary>
        /// Datatable that carries the scheduled task the user wants to edit.
        /// </summary>
        DataTable TaskEdit { set; }

        /// <summary>
        /// Datatable with the tasks the user wants to update.
        /// </summary>
        DataTable TaskUpdate { get; set; }

        /// <summary>
        /// Path of the scheduled task.
        /// </summary>
        string TaskPath { get; }
    }
}
