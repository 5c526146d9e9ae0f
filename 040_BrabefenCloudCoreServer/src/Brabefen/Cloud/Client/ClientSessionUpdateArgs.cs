/*
 * Event data for a session update: the session id and the stored token before and after the
 * change.
 */
using System;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.Cloud.Client
{
    public class ClientSessionUpdateArgs
    {
        public Guid SessionId { get; internal set; }
        public IAccessToken PreviousSession { get; internal set; }
        public IAccessToken NewSession { get; internal set; }
    }
}
