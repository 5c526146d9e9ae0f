/*
 * Context captured with a dispatched trace event: call stack, wall time, logical operation stack,
 * process id, thread id as a string, and a timestamp.
 */
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IDispatchTraceEventCache
    {
        string Callstack { get; }
        DateTime DateTime { get; }
        Stack<Object> LogicalOperationStack { get; }
        int ProcessId { get; }
        string ThreadId { get; }
        long Timestamp { get; }
    }
}
