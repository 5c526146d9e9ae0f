/*
 * Races a task against a delay of the given length. If the task finishes first, its result or
 * exception is passed on. Otherwise a TimeoutException is thrown, and the original task is not
 * cancelled.
 */
namespace Brabefen.Cloud.Core.Web.Extensions
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    public static class TaskTimeoutExtensions
    {
        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                // WhenAny returns whichever task completes first, and comparing it to task picks
                // the branch; e.g. with a 30-second timeout and a task done in 2 seconds, the
                // first branch runs.
                if (await Task.WhenAny(task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false) == task)
                {
                    // Refetch the task to throw any inner exceptions
                    cts.Cancel();
                    // WhenAny never faults, so awaiting the finished task is what surfaces its
                    // exception.
                    await task;
                    return;
                }
                else
                {
                    throw new TimeoutException($"Request attempt timed out after {timeout.TotalSeconds} seconds.");
                }
            }
        }
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout, HttpRequestMessage request = null)
        {
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                if (await Task.WhenAny(task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false) == task)
                {
                    // Refetch the task to throw any inner exceptions
                    cts.Cancel();
                    return await task;
                }
                else
                {
                    // request is optional; when null, its method and URI interpolate as empty
                    // text.
                    throw new TimeoutException($"Request {request?.Method}   {request?.RequestUri} attempt timed out after {timeout.TotalSeconds} seconds.");
                }
            }
        }
    }
}
