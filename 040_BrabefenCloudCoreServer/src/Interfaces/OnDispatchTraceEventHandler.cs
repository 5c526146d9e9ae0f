/*
 * Delegate signature for handlers that receive dispatched trace event arguments.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public delegate void OnDispatchTraceEventHandler(object sender, OnDispatchTraceEventArgs args);
}
