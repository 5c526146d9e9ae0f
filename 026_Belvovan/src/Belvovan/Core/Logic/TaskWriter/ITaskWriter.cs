using galsaRio.Logic;

namespace Belvovan.Core.Logic.TaskWriter
{
    /// <summary>
    /// Records a task's header information and its progress or error lines, either through a
    /// database manager passed as object or through a Traverse.
    /// </summary>
    public interface ITaskWriter
    {
        /// <summary>
        /// Write task details.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="dbman">With type of DbManager</param>
        /// <param name="taskMessage">The message.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        void WriteTaskDetail(string taskId, object dbman, string taskMessage, bool isError = false);

        /// <summary>
        /// Write task details.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="dbman">With type of DbManager</param>
        /// <param name="o">The object.</param>
        /// <param name="taskMessage">The message.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError = false);

        /// <summary>
        /// Write task details.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="trv">The WebPartTraverse object</param>
        /// <param name="o">The object.</param>
        /// <param name="taskMessage">The message.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <param name="eventType">The event type.</param>
        void WriteTaskDetail(string taskId, Traverse trv, object o, string taskMessage, bool isError = false, string eventType = null);

        /// <summary>
        /// Write task details.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="dbman">With type of DbManager</param>
        /// <param name="o">The object.</param>
        /// <param name="taskMessage">The message.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <param name="trv">The WebPartTraverse object</param>
        /// <param name="eventType">The event type.</param>
        void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError, Traverse trv, object eventType = null);

        /// <summary>
        /// Write task info.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="xmlinfo">The XML info.</param>
        /// <param name="userName">Name of the user to create task on behalf of.</param>
        /// <param name="type">The type.</param>
        void WriteTaskInfo(string taskId, string xmlinfo, string userName, string type);

        /// <summary>
        /// Writes the task info.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="xmlinfo">The xmlinfo.</param>
        /// <param name="userName">Name of the user to create task on behalf of.</param>
        /// <param name="type">The type.</param>
        /// <param name="trv">The WebPartTraverse object</param>
        void WriteTaskInfo(string taskId, string xmlinfo, string userName, string type, Traverse trv);

        /// <summary>
        /// Write task info.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="xmlinfo">The XML info.</param>
        /// <param name="userName">Name of the user to create task on behalf of.</param>
        /// <param name="dbman">With type of DbManager</param>
        /// <param name="type">The type.</param>
        void WriteTaskInfo(string taskId, string xmlinfo, string userName, object dbman, string type);
    }
}
