/*
 * Event data for asking whether an exception means throttling. Result stays false unless a handler
 * sets it.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class OnIsThrottledEventArgs : EventArgs
    {
        public Exception Exception;

        public bool Result;
    }
}
