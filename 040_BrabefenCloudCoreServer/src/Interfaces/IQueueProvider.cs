/*
 * Disposable source of named queues of reference types within one storage scope, created, fetched
 * or deleted by name.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IQueueProvider : IDisposable
    {
        string StorageScope { get; }

        IQueue<T> CreateQueue<T>(string queueName) where T : class;
        IQueue<T> GetQueue<T>(string queueName) where T : class;
        void DeleteQueue(string queueName);
    }
}
