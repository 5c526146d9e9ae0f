namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    /// <summary>
    /// Repetition is stored as named enum values that must match the scheduler's strings exactly.
    /// </summary>
    public class CPRepetition
    {
	    /// <summary>
	    /// This property is used to set and get the how long the task will repeat
	    /// </summary>
        public CPTimeRepetition Duration { get; set; }

        /// <summary>
        /// This property is used to set and get the interval between repetitions of the task
        /// </summary>
        public CPTimeRepetition Interval { get; set; }
    }
}
