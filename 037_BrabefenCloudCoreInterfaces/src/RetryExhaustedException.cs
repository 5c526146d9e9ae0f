using System;
using System.Text;
using Brabefen.Cloud.Core;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    /// Being an OperationCanceledException, this type and its throttled and transient subclasses
    /// are caught by cancellation handlers unless a narrower catch comes first.
    /// </summary>
    public class RetryExhaustedException : OperationCanceledException
    {
        /// <summary>
        ///  Exception for when a retry can't be attempted because
        ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
        ///     before another retry attempt is made.</see>
        /// <see cref="BrabefenErrorCode.Throttled"> The endpoint has been throttled</see>
        /// </summary>
        /// <param name="retriesAttempted">The number  of retries already attempted</param>
        /// <param name="recommendedDelay">The amount of time to retry after</param>
        public RetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay) : this(retriesAttempted, recommendedDelay, string.Empty, null)
        {
        }

      /// <summary>
      ///  Exception for when a retry can't be attempted because
      ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
      ///     before another retry attempt is made.</see>
      /// <see cref="BrabefenErrorCode.Throttled"> The endpoint has been throttled</see>
      /// </summary>
      /// <param name="retriesAttempted">The number of retries already attempted</param>
      /// <param name="recommendedDelay">The amount of time to retry after</param>
      /// <param name="message">The message explaining the error</param>
      public RetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message) : this(retriesAttempted, recommendedDelay, message, null)
      {
      }

      /// <summary>
      ///   Exception for when a retry can't be attempted because
      ///     <see cref="BrabefenErrorCode.Throttled">more time should elapse
      ///     before another retry attempt is made.</see>
      /// <see cref="BrabefenErrorCode.Throttled"> The endpoint has been throttled</see>
      /// </summary>
      /// <param name="retriesAttempted">The number of retries already attempted</param>
      /// <param name="recommendedDelay">The amount of time to retry after</param>
      /// <param name="message">The message explaining the error</param>
      /// <param name="innerException">The inner exception</param>
      public RetryExhaustedException(int retriesAttempted, TimeSpan recommendedDelay, string message, Exception innerException) : base(message, innerException)
        {
            // Both values are stored unchecked, so a negative count or delay passes through as
            // given.
            RetriesAttempted = retriesAttempted;
            // TimeSpan.Zero is a valid value and gives no hint about when to retry.
            RecommendedDelay = recommendedDelay;
        }

        /// <summary>
        /// The amount of time recommended to delay before making another attempt
        /// </summary>
        public TimeSpan RecommendedDelay { get; }

        /// <summary>
        /// The number of retries this operation has already experienced
        /// </summary>
        public Int32 RetriesAttempted { get; }


        /// <summary>
        /// Displays the <see cref="Exception"/> as it is displayed by .NET <seealso cref="Exception"/>
        /// </summary>
        /// <returns>String representation of the <see cref="Exception"/></returns>
        public override string ToString()
        {
            var exString = new StringBuilder();
            exString.AppendLine($"{GetType().Name}: {Message}");
            // The delay prints in the default TimeSpan format, so 90 seconds shows as 00:01:30.
            exString.AppendLine($"{nameof(RecommendedDelay)}={RecommendedDelay}");
            exString.AppendLine($"{nameof(RetriesAttempted)}={RetriesAttempted}");
            // Inner exception text is appended only when present, with a marker line closing it
            // before this stack trace.
            if (InnerException != null)
            {
                exString.AppendLine($" ---> {InnerException}");
                exString.AppendLine("End of inner excepton stack trace");
            }
            // StackTrace is null for an exception never thrown, and appending null adds nothing.
            exString.Append(StackTrace);
            return exString.ToString();
        }
    }
}
