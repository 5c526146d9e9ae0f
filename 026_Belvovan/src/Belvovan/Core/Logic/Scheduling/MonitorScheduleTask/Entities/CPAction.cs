using System;
using System.Xml.Serialization;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle the derived class through a CPAction reference.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CPStartProgramAction))]
    public abstract class CPAction
    {
        /// <summary>
        /// This property returns the type of action represented by this instance.
        /// </summary>
        public abstract CPActionType Type
        {
            get;
        }
    }
}
