/*
 * Members PT5M to P1D spell ISO 8601 durations; UNKNOW is 0.
 */
namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    public enum CPTimeRepetition
    {
        UNKNOW,
        PT5M,
        PT10M,
        PT15M,
        PT30M,
        PT1H,
        PT12H,
        P1D,
        indefinitely
    }
}
