/*
 * Disposable typed message queue: put messages, get one or a batch, optionally with a visibility
 * timeout, delete a message, clear, count, or delete the queue.
 */
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IQueue<T> : IDisposable
    {
        void Put(T message);
        bool DeleteMessage(T message);
        void Clear();
        T Get();
        IEnumerable<T> Get(int count, TimeSpan visibilityTimeout);
        IEnumerable<T> Get(int count);
        void DeleteQueue();
        int GetCount();
    }
}
