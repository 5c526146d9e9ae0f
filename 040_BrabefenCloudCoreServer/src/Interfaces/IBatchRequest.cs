/*
 * Groups requests under one BatchUrl and exposes them read-only, along with Count and
 * RequestLimit.
 */
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IBatchRequest
    {
        Uri BatchUrl { get; }

        int RequestLimit { get; }

        IReadOnlyList<IRequest> AllRequests { get; }

        int Count { get; }

        void AddRequest<T>(IRequest<T> request) where T : class;
    }
}
