using System;
using Brabefen.Cloud.Core;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    ///     Exception for when a retry can't be attempted because
    ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
    ///         before another retry attempt is made.</see>
    /// </summary>
    public class ThrottledRetryExhaustedException : RetryExhaustedException
    {
        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
        ///         before another retry attempt is made.</see>
        /// </summary>
        public ThrottledRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay) : this(retriesAttempted, recommendedDelay, string.Empty, null)
        {
        }

        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
        ///         before another retry attempt is made.</see>
        /// </summary>
        public ThrottledRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message) : this(retriesAttempted, recommendedDelay, message, null)
        {
        }

        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
        ///         before another retry attempt is made.</see>
        /// </summary>
        public ThrottledRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message, Exception innerException) : base(retriesAttempted, recommendedDelay, message, innerException)
        {
        }
    }
}
