using Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask
{
    /// <summary>
    /// This class has some static methods to create instances of some 
    /// classes in the Entities namespace.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// This method create an Instance of a CPScheduleTriggerInfo subClass based
        /// in the TriggerType given.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>A CPScheduleTriggerInfo sub class instance</returns>
        public static CPScheduleTriggerInfo CreateTrigger(CPTriggerType type)
        {
            // Types without their own class fall back to a one-time trigger, so their extra
            // settings are not kept.
            CPScheduleTriggerInfo trigger = null;
            switch (type)
            {
                case CPTriggerType.Once:
                    trigger = new CPOneTimeTrigger();
                    break;

                case CPTriggerType.Daily:
                    trigger = new CPDailyTrigger();
                    break;

                default:
                    trigger = new CPOneTimeTrigger();
                    break;
            }
            return trigger;
        }
    }
}
