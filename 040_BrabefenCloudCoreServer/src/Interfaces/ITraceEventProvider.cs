using System;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// A component that can be used to trace activity.
    /// </summary>
    public interface ITraceEventProvider
    {
        /// <summary>
        /// Trace information.
        /// </summary>
        /// <param name="format">A message.</param>
        /// <param name="parameters">A set of formatting properties that will be used to generate a message from the format string.</param>
        /// <remarks>This is appropriate to notify when an operation has completed successfully and for providing diagnostic information.</remarks>
        void TraceInfo(string format, params object[] parameters);

        /// <summary>
        /// Plain message overload that takes no format arguments.
        /// </summary>
        void TraceInfo(string message);

        /// <summary>
        /// Trace information.
        /// </summary>
        /// <param name="expensiveDataProvider">A delegate used to provide trace information only if the event provider is listened to.</param>
        /// <remarks>This is appropriate to notify when an operation has completed successfully and for providing diagnostic information.</remarks>
        void TraceInfo(Func<string> expensiveDataProvider);

        /// <summary>
        /// Trace warning information.
        /// </summary>
        /// <param name="format">A message.</param>
        /// <param name="parameters">A set of formatting properties that will be used to generate a message from the format string.</param>
        /// <remarks>This is appropriate only when something has happened that was not expected and made the operation more difficult, but still successful.  Performance degradations from a use case that was almost met.  Job didn't take as long as predictd, yet end result is ok, but cause is unexpected.</remarks>
        void TraceWarning(string format, params object[] parameters);

        /// <summary>
        /// Plain message overload that takes no format arguments.
        /// </summary>
        void TraceWarning(string message);

        /// <summary>
        /// Trace details to notify about granular steps taking place.
        /// </summary>
        /// <param name="format">A message.</param>
        /// <param name="parameters">A set of formatting properties that will be used to generate a message from the format string.</param>
        /// <remarks>This is generally useful only when diagnosing a problem, but could also be useful for high performance environments as insight into what's happening can be captured for a set amount of time.  This is not used as an infomrational only trace (something that would be viewed by an end user).  This method fits more in the category of audit details and is not critical to end operations.  </remarks>
        void TraceDetails(string format, params object[] parameters);
        /// <summary>
        /// Trace details of an event for diagnostics, in a format      that was contructed on-the-fly that shouldn't be constructed if this   
        /// trace method was not enabled.
        /// </summary>
        /// <param name="expensiveDataProvider">A delegate used to provide trace information only if the event provider is listened to.</param>
        /// <remarks>This is generally useful only when diagnosing a problem, but could also be useful for high performance environments as insight into what's happening can be captured for a set amount of time.  This is not used as an infomrational only trace (something that would be viewed by an end user).  This method fits more in the category of audit details and is not critical to end operations.  </remarks>
        void TraceDetails(Func<string> expensiveDataProvider);

        /// <summary>
        /// Trace an end user or developer error.  The error must be resolved by the calling application.
        /// </summary>
        /// <param name="format">A message to trace.</param>
        /// <param name="parameters">A set of formatting properties that will be used to generate a message from the format string.</param>
        /// <remarks>This is appropriate only when something has happened that resulted in a failure of an operation.</remarks>
        void TraceError(string format, params object[] parameters);

        /// <summary>
        /// Plain message overload that takes no format arguments.
        /// </summary>
        void TraceError(string message);

        /// <summary>
        /// Trace an exception.
        /// </summary>
        /// <param name="ex">The exception to trace.</param>
        /// <remarks>This is appropriate only when something has happened that resulted in a failure of an operation.</remarks>
        void TraceError(Exception ex);

        /// <summary>
        /// Trace an exception using a specified call token value.
        /// </summary>
        /// <param name="ex">The exception to trace.</param>
        /// <param name="callToken">The ID used to identify the call.</param>
        /// <remarks>This is appropriate only when something has happened that resulted in a failure of an operation.</remarks>
        void TraceError(Exception ex, Guid callToken);

        /// <summary>
        /// Trace an exception.
        /// </summary>
        /// <param name="ex">The exception to trace.</param>
        /// <param name="includeStackTrace">A value indicating whether the call stack should be included in trace output.</param>
        /// <remarks>This is appropriate only when something has happened that resulted in a failure of an operation.</remarks>
        void TraceError(Exception ex, bool includeStackTrace);

        /// <summary>
        /// Trace an exception using a specified call token value.
        /// </summary>
        /// <param name="ex">The exception to trace.</param>
        /// <param name="includeStackTrace">A value indicating whether the call stack should be included in trace output.</param>
        /// <param name="callToken">The ID used to identify the call.</param>
        /// <remarks>This is appropriate only when something has happened that resulted in a failure of an operation.</remarks>
        void TraceError(Exception ex, bool includeStackTrace, Guid callToken);

        /// <summary>
        /// Marks entry into a call and returns a call token; pass it to TraceOut to pair exit with
        /// entry.
        /// </summary>
        Guid TraceIn(params object[] inParameters);

        /// <summary>
        /// Entry trace without parameters; the returned token links the matching exit.
        /// </summary>
        Guid TraceIn();

        /// <summary>
        /// Entry trace that reuses a token the caller already holds.
        /// </summary>
        void TraceIn(Guid callToken);

        /// <summary>
        /// Marks exit from a call, logging the given out values.
        /// </summary>
        void TraceOut(params object[] outParameters);

        /// <summary>
        /// Exit trace without values or a token.
        /// </summary>
        void TraceOut();

        /// <summary>
        /// Exit trace tied to the token from the matching TraceIn.
        /// </summary>
        void TraceOut(Guid callToken, params object[] outParameters);

        /// <summary>
        /// Starts a timed scope and returns the start ticks; hand them to TraceEndScope.
        /// </summary>
        long TraceStartScope(string scope, params object[] parameters);

        /// <summary>
        /// Timed scope without parameters.
        /// </summary>
        long TraceStartScope(string scope);

        /// <summary>
        /// Timed scope tied to an existing call token.
        /// </summary>
        long TraceStartScope(string scope, Guid callToken);

        /// <summary>
        /// startTicks must be the value from the matching TraceStartScope; returns a long.
        /// </summary>
        long TraceEndScope(string scope, long startTicks);

        /// <summary>
        /// Ends the scope opened with the same call token.
        /// </summary>
        long TraceEndScope(string scope, long startTicks, Guid callToken);
    }
}
