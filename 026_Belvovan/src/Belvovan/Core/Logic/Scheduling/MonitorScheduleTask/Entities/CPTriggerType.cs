/*
 * Serializable trigger kinds; Once is 0 and DEFAULT is last, at 4.
 */
using System;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    [Serializable]
    public enum CPTriggerType
    {
        Once,
        Daily,
        Weekly,
        Monthly,
        DEFAULT
    }
}
