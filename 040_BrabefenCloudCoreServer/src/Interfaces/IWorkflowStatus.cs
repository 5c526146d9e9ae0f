/*
 * Tracks one running workflow job: its id, name, tenant and submitter, status text, milestone name
 * and progress, error and warning counts with the last message of each, metrics, a journal, and
 * wait, suspend and auto-resume details. Separate abort and suspend cancellation tokens, each
 * paired with its source, let the job be stopped or paused, and ShouldExit reports whether it
 * should stop, optionally writing to the journal.
 */
using System;
using Brabefen.Cloud.Core.Server.Interfaces.Compute;
using System.Threading;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IWorkflowStatus
    {
        CancellationToken AbortToken { get; set; }
        CancellationTokenSource AbortTokenSource { get; set; }
        /// <summary>
        /// Starting a milestone takes the service factory alongside the milestone name.
        /// </summary>
        void BeginMilestone(string name, ICoreServiceFactory factory);
        void Dispose();
        void Error(Exception ex);
        int ErrorCount { get; set; }
        Guid JobId { get; set; }
        string JobName { get; set; }
        string JobStatus { get; set; }
        IJobJournal Journal { get; }
        string LastError { get; set; }
        string LastWarning { get; set; }
        string LastWorker { get; set; }
        string Message { get; set; }
        ISupplementalsBase Metrics { get; set; }
        string Milestone { get; set; }
        int MilestoneProgress { get; set; }
        /// <summary>
        /// The milestone callbacks are settable properties, not events, so assigning one replaces
        /// the previous handler instead of adding to it.
        /// </summary>
        MilestoneCompletedHandler OnMilestoneCompleted { get; set; }
        MilestoneStartedHandler OnMilestoneStarted { get; set; }
        void SetProgress(string name, int progress);
        string StepStatus { get; set; }
        string SubmittedBy { get; set; }
        CancellationToken SuspendToken { get; set; }
        CancellationTokenSource SuspendTokenSource { get; set; }
        bool ShouldExit(bool writeJournal = false);
        string Tenant { get; set; }
        int WaitingBookmarkCount { get; set; }
        string WaitReason { get; set; }
        void Warn(string msg);
        int WarningCount { get; set; }
      DateTime? AutoResume { get; set; }
      string SuspendType { get; set; }

    }
}
