using System;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
    /// <summary>
    /// Enum denoting the severity levels
    /// </summary>
    [Flags]
    public enum SeverityLevel
    {
        /// <summary>
        /// Values are consecutive numbers, not separate bits, so test them for equality rather than
        /// with HasFlag or bitwise checks.
        /// </summary>
        Severe=0,

        Moderate=1,

        Mild=2,

        Passed=3,

        Undetectable=4,

        ModerateAndSevere=5,

        MildAndGreater=6
    }
}
