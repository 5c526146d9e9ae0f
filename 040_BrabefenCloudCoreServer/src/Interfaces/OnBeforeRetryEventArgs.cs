/*
 * Event data passed before a retry attempt, carrying the exception that caused the retry and the
 * number of that retry.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class OnBeforeRetryEventArgs : EventArgs
    {
        public OnBeforeRetryEventArgs(Exception ex, int retryNumber)
        {
            this._retryNumber = retryNumber;
            this._ex = ex;
        }

        public Exception Exception
        {
            get
            {
                return this._ex;
            }
        }

        public int RetryNumber
        {
            get
            {
                return this._retryNumber;
            }
        }

        private Exception _ex;

        /// <summary>
        /// The initializer has no effect, because the only constructor always overwrites it.
        /// </summary>
        private int _retryNumber = 1;
    }
}
