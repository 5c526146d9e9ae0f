/*
 * Pairs a storage command string with a local predicate filter and a cancellation token.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IStorageQuery<T>
    {
        String StorageCommand { get; set; }
        Predicate<T> LocalFilter { get; set; }
        System.Threading.CancellationToken Cancellation { get; set; }
    }
}
