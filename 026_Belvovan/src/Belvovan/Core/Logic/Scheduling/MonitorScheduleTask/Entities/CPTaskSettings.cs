using System;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    /// <summary>
    /// Only Enabled and Hidden are copied to and from the scheduler by the adapter.
    /// </summary>
    [Serializable]
    public class CPTaskSettings
    {
        /// <summary>
        /// This property is used to set and get the UserAccount if this is set, the TaskScheduler
        /// configure a task to be excecuted by the user stablished.
        /// </summary>
        public string UserAccount { get; set; }

        /// <summary>
        /// This property is used to set and get the value that establishes if a task must be excecuted,
        /// only when the user account owner of the task opens a session in the system.
        /// </summary>
        public bool RunOnlyWhenUserIsLoggedOn { get; set; }

        /// <summary>
        /// This property is used to set and get if a task is enabled for or not.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// This property is used to set and get if a task is hidden to the users, and only can be seen by administrators.
        /// </summary>
        public bool Hidden { get; set; }
    }
}
