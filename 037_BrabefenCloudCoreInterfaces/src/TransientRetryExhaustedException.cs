using System;
using Brabefen.Cloud.Core;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    ///     Exception for when a retry can't be attempted because
    ///     <see cref="BrabefenErrorCode.Transient">no more retries were executed</see>
    /// </summary>
    public class TransientRetryExhaustedException : RetryExhaustedException
    {
        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Transient">no more retries were executed</see>
        /// </summary>
        public TransientRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay) : this(retriesAttempted, recommendedDelay, string.Empty, null)
        {
        }

        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Transient">no more retries were executed</see>
        /// </summary>
        public TransientRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message) : this(retriesAttempted, recommendedDelay, message, null)
        {
        }

        /// <summary>
        ///     Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Transient">no more retries were executed</see>
        /// </summary>
        public TransientRetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message, Exception innerException) : base(retriesAttempted, recommendedDelay, message, innerException)
        {
        }
    }
}
