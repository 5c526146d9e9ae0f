/*
 * Event data letting a handler replace a retry delay, carrying the exception, throttling flag,
 * retry number and count, and the delay already computed.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class OnOverrideDelayEventArgs : EventArgs
    {
        public Exception Exception;

        public bool IsThrottled;

        public int RetryNumber;

        public int RetryCount;

        public TimeSpan ComputedDelay;

        public TimeSpan Result;

        /// <summary>
        /// Every field except Result is set here, so Result stays TimeSpan.Zero until a handler
        /// assigns it.
        /// </summary>
        public OnOverrideDelayEventArgs(Exception exception, bool isThrottled, int retryNumber, int retryCount, TimeSpan computedDelay)
        {
            Exception = exception;
            IsThrottled = isThrottled;
            RetryNumber = retryNumber;
            RetryCount = retryCount;
            ComputedDelay = computedDelay;
        }
    }
}
