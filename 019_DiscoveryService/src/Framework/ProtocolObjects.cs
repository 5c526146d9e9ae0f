/*
 * Declares how often a schedule runs and the named trace switches. Each switch carries a
 * Description attribute that code can read through reflection or TypeDescriptor.
 */
using System.Runtime.Serialization.Json;
using System.ComponentModel;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Values are numbered from zero in declaration order, so Hourly is 0 and SpecificInterval is
    /// 6.
    /// </summary>
    public enum ScheduleMode { Hourly, Daily, Weekly, FirstDayOfMonth, LastDayOfMonth, DayOfMonth, SpecificInterval };

    public enum TraceSwitches
    {
        /// <summary>
        /// Each Description text equals its member name, so reading the attribute gives the same
        /// string as calling ToString on the value.
        /// </summary>
        [Description("TraverseHierarchy")] TraverseHierarchy,
        [Description("TraverseSiteInfo")] TraverseSiteInfo,
        [Description("TraverseUserRights")] TraverseUserRights,
        [Description("TraverseWapRights")] TraverseWapRights,
        [Description("GeneralTrace")] GeneralTrace,
        [Description("DatabaseTiming")] DatabaseTiming,
        [Description("Statistics")] Statistics,
        [Description("CPUsers")] CPUsers,
        [Description("BAUsers")] BAUsers
    };
}
