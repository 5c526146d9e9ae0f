/*
 * Pairs an exception with a Result flag; Result defaults to false.
 */
using System;
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class OnIsTransientEventArgs : EventArgs
    {
        public Exception Exception;
        public bool Result;
    }
}
