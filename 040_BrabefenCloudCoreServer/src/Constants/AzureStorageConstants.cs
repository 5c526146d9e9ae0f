using System;

namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Names and partition values used by the storage layer; these strings are persisted or looked
	/// up elsewhere, so renaming breaks existing configuration and rows.
	/// </summary>
	public class AzureStorage
	{
        //
        // Connection
        //

        /// <summary>The storage connection key name</summary>
        public const string ConnectionKeyName = "Storage";

        //
        // Azure Tables
        //

        /// <summary>The partition used to separate data in the AzureTable that hold active <see cref="OAuthClient"/>s</summary>
        public const string AzureTablePartitionProperty = "Tenant";
    }

    /// <summary>
    /// The two timeouts below must stay ordered: the safe timeout is 5 minutes below the maximum
    /// (115 versus 120 minutes), so a returned message stays within the two-hour window.
    /// </summary>
    public class QueueStorage
	{
        /// <summary>
        /// An arbitrary amount of time (~5 minutes less than the max) to use when a queue message has retrieved the max age (2 hours). By returning a queue message
        /// back with this visibility timeout, we maintain our two-hour completion window, but ensure visibility (with some arbitrary in between wiggle room)
        /// </summary>
        public static readonly TimeSpan SafeQueueVisibilityTimeout = TimeSpan.FromMinutes(115);

        /// <summary>
        /// The maximum amount of time we will keep a message locked from other processors <see cref="IStorageValetFacade.GetQueueMessage{TMessage}"/>.
        /// If processing time exceeds this, then another worker will be notified of the same message and start the whole process again.
        /// </summary>
        public static readonly TimeSpan MaxQueueVisibilityTimeout = TimeSpan.FromHours(2);

        /// <summary>When attempting to read a message off the queue, the number of attempts to read before throwing an exception</summary>
        public static readonly int MaxQueueReadAttempts = 3;
    }
}
