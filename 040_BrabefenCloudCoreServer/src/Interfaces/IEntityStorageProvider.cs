using System;
using System.Collections.Generic;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Storage backend for one entity type; check HasCapability before relying on optional
    /// features.
    /// </summary>
    public interface IEntityStorageProvider<T>
    {
        /// <summary>
        /// Returns the entity as stored, which may carry values set by storage.
        /// </summary>
        T Create(T entity);

        [Obsolete("Please use ExecuteQuery(IQueryOptions queryOptions) method instead.")]
        IEnumerable<T> ExecuteQuery(IFilterExpression query);
        IEnumerable<T> ExecuteQuery(IQueryOptions queryOptions);
        T Update(T entity);

        /// <summary>
        /// Only the named properties are written; others keep their stored values.
        /// </summary>
        T UpdateProperties(T entity, IEnumerable<string> properties);

        /// <summary>
        /// Deletes the given entity.
        /// </summary>
        /// <param name="entity">Entity values can be provided in any partial context to locate the entity and delete it.</param>
        /// <returns>True if delete was successful, otherwise false.</returns>
        bool Delete(T entity);

        /// <summary>
        /// Deletes the entities found from the given query options.
        /// </summary>
        /// <param name="queryOptions">Options that will provide the context for looking for the entities and deleting them.</param>
        /// <returns>Returns the amount of entities deleted from the storage.</returns>
        int Delete(IQueryOptions queryOptions);
        /// <summary>
        /// Reports whether this backend supports the given capability.
        /// </summary>
        bool HasCapability(StorageCapabilities ability);
        /// <summary>
        /// Locates the stored entity from the identifying values in the argument.
        /// </summary>
        T Fetch(T entity);

        /// <summary>
        /// This will attempt to count the entity based on the criteria of the entity that was passed in, and will return the amount of entities found in the storage source.
        /// </summary>
        /// <param name="entity">Entity values can be provided in any partial context to locate the entities and count them.</param>
        /// <returns>Returns the count of all found entities.</returns>
        int Count(T entity);

        /// <summary>
        /// This will attempt to count the entities based on the query options that were passed in, and will return the amount of entities found in the storage source.
        /// </summary>
        /// <param name="queryOptions">Options that will provide the context for looking for and counting the entities.</param>
        /// <returns>Returns the count of all found entities.</returns>
        int Count(IQueryOptions queryOptions);
    }
}
