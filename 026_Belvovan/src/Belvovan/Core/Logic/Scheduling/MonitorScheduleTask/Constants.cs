/*
 * Shared string constants: the error text for a missing program path, the separator between folder
 * and task names, and two date layouts.
 */
namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask
{
    public class Constants
    {
        #region Errors Constants
        public const string ProgramPathInActionNotSpecified = "Program/script to run as an action is not specified.";
        #endregion

        public const string TaskPathSeparator = "\\";
        public const string DateTimeFormat = "dd-MM-yyyy h:mm:ss";
        /// <summary>
        /// Sortable 24-hour layout; ConvertToComFormat writes trigger start and end boundaries in
        /// it when tasks are updated from a table row.
        /// </summary>
        public const string DateTimeFormatExpectedByCOM = "yyyy-MM-ddTHH:mm:ss";
    }
}
