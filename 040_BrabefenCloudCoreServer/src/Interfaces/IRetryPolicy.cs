using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IRetryPolicy interface.
    /// </summary>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        /// <typeparam name="TResult">The type of the t result.</typeparam>
        /// <param name="taskFunc">The task function.</param>
        /// <returns>Task&lt;TResult&gt;.</returns>
        Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc);
        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        /// <typeparam name="TResult">The type of the t result.</typeparam>
        /// <param name="taskFunc">The task function.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task&lt;TResult&gt;.</returns>
        Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the current retry number.
        /// </summary>
        /// <value>The current retry number.</value>
        int CurrentRetryNumber { get; }

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        [DebuggerStepThrough]
        void Execute(Action action);

        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>Task.</returns>
        [DebuggerStepThrough]
        Task ExecuteAsync(Func<Task> action);

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <typeparam name="TResult">The type of the t result.</typeparam>
        /// <param name="action">The action.</param>
        /// <returns>TResult.</returns>
        [DebuggerStepThrough]
        TResult Execute<TResult>(Func<TResult> action);

        /// <summary>
        /// Occurs when [on before retry].
        /// </summary>
        event OnBeforeRetryHandler OnBeforeRetry;

        /// <summary>
        /// Occurs when [on is transient].
        /// </summary>
        event EventHandler<OnIsTransientEventArgs> OnIsTransient;

        /// <summary>
        /// Occurs when [on is throttled].
        /// </summary>
        event EventHandler<OnIsThrottledEventArgs> OnIsThrottled;

        /// <summary>
        /// Occurs when [on override delay].
        /// </summary>
        event EventHandler<OnOverrideDelayEventArgs> OnOverrideDelay;
    }
}
