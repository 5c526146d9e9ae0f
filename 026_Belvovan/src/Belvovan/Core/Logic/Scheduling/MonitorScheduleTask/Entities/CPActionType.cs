/*
 * Serializable enum with a single member, StartProgram, whose value is 0.
 */
using System;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    [Serializable]
    public enum CPActionType
    {
        StartProgram,
    }
}
