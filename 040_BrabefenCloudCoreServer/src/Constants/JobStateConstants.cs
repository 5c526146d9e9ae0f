namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Pairs such as Suspending and Suspended separate a transition in progress from the state it
	/// settles in.
	/// </summary>
	public class WellKnownJobStates
    {
        //Well known settings for representing a task's progress
        public const string Suspended = "Suspended";
        public const string Suspending = "Suspending";
        public const string Aborted = "Aborted";
        public const string Aborting = "Aborting";
        public const string Queued = "Queued";
        public const string Queuing = "Queuing";
        public const string Completed = "Completed";
        public const string Completing = "Completing";
        public const string Running = "Running";
        public const string Error = "Error";
        public const string Scheduled = "Scheduled";
        public const string Stalled = "Stalled";
        public const string WaitingForOwner = "WaitingForOwner";
        
        /// <summary>Returns a value indicating whether the given job state should have a heartbeat</summary>
        public static bool ShouldHaveHeartbeat(string jobState)
        {
            // Resting states and Error need no heartbeat; transitional states, Running, Scheduled,
            // Stalled, WaitingForOwner and any unknown string return true.
            if (jobState == Completed || jobState == Queued || jobState == Aborted || jobState == Suspended || jobState == Error) return false;
            else return true;
        }

        /// <summary>Returns a value indicating whether the given job state should be considered a final state</summary>
        public static bool IsFinal(string jobState)
        {
            // Only Completed, Aborted and Error are final; Suspended is excluded because a
            // suspended job can resume.
            if (jobState == Completed || jobState == Aborted || jobState == Error) return true;
            else return false;
        }
    }

    /// <summary>
    /// Lower-case command verbs sent to a job, unlike the capitalised state names above.
    /// </summary>
    public class WellKnownJobVerbs
    {
        //Well known settings for representing a task's progress
        public const string Abort = "abort";
        public const string Suspend = "suspend";
        public const string Resume = "resume";
    }

    public class WellKnownWorkerNames
    {
        public const string SampleWorker = "SampleWorker";
        public const string OrchestrationWorker = "OrchestrationWorker";
    }

    public class WellKnownServiceResponseMessageKeys
    {
        //Well known message keys for a ServiceResponse
        public const string DeliveryAttempts = "Delivery.Attempts";
        public const string DeliveryLastError = "Delivery.LastError";
    }

    public class WellKnownStorageScopes
    {
        public const string Core = "core";
    }

    /// <summary>
    /// Queue names stay lower case with hyphens, as the queue service requires.
    /// </summary>
    public class WellKnownQueueNames
    {
        public const string Jobs = "jobs";
        public const string JobsReply = "jobs-reply";
    }
}
