/*
 * Retry policy that never retries: every Execute or ExecuteAsync overload calls the delegate once
 * and hands back its result or exception. CurrentRetryNumber is always 0, and the declared events
 * are never raised here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// Runs the action once; a failure is passed straight to the caller and nothing is retried.
    /// </summary>
    public class NoRetryPolicy : IRetryPolicy
    {
        public int CurrentRetryNumber
        {
            get { return 0; }
        }

        public event OnBeforeRetryHandler OnBeforeRetry;
        public event EventHandler<OnIsTransientEventArgs> OnIsTransient;
        public event EventHandler<OnIsThrottledEventArgs> OnIsThrottled;
        public event EventHandler<OnOverrideDelayEventArgs> OnOverrideDelay;

        public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc)
        {
            // The delegate is not awaited or wrapped, so an exception thrown before it returns a
            // task escapes from ExecuteAsync directly rather than as a faulted task.
            return taskFunc();
        }

        public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken)
        {
            // Cancellation is checked once before the call; the token is not passed on to
            // taskFunc.
            cancellationToken.ThrowIfCancellationRequested();
            return taskFunc();
        }

        public void Execute(Action action)
        {
            action();
        }

        public Task ExecuteAsync(Func<Task> action)
        {
            return action();
        }

        public TResult Execute<TResult>(Func<TResult> action)
        {
            return action();
        }
    }
}
