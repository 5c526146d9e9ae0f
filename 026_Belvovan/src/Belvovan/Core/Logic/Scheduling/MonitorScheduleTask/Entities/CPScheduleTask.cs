using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    /// <summary>
    /// Entity for one scheduled task, filled from or turned into a COM task definition.
    /// </summary>
    [Serializable]
    public class CPScheduleTask
    {
        /// <summary>
        /// This property is used to set and get the name of the task, this name must be unique among the folder where this
        /// task is created.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// This property is used to set and get a description.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// This property is used to set and get the creator name of the task.
        /// </summary>
        public String Author { get; set; }
                
        /// <summary>
        /// This property is used to set and get the system path where the task is located.
        /// </summary>
        public String Path { get; set;}

        /// <summary>
        /// This property is used to set and get the list of triggers configured for this task.
        /// </summary>
        [Browsable(false)]
        public List<CPScheduleTriggerInfo> Triggers { get; set; }

        /// <summary>
        /// This property is used to set and get the list of Actions configured for this task,
        /// the Action is all the work that this task must do.
        /// </summary>
        [Browsable(false)]
        public List<CPAction> Actions { get; set; }

        /// <summary>
        /// This property is used to set and get the TaskSetting object configured for this task.
        /// </summary>
        [Browsable(false)]
        public CPTaskSettings Settings { get; set; }
    }

}
