using System;
using System.Data;

namespace cpPresenter.IView
{
    /// <summary>
    /// Interface for the Schedule Tasks view.
    /// </summary>
    public interface IScheduleTasksView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Event that loads the tasks.
        /// </summary>
        event EventHandler LoadScheduledTasks;

        /// <summary>
        /// Datatable with the scheduled tasks.
        /// </summary>
        DataTable ScheduledTasks { set; }
    }
}
