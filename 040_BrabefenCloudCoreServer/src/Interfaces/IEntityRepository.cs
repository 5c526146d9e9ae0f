using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Entity access layered over storage; methods mirror IEntityStorageProvider.
    /// </summary>
    public interface IEntityRepository<T>
    {
        T Add(T entity);
        bool Delete(T entity); // This will attempt to locate and delete the entity using whatever identifier (by ID, if possible) within the context.
        int Delete(IQueryOptions queryOptions); // This will delete entities based off of the query options.
        /// <summary>
        /// Returns the stored entity matching the identifying values in the given one.
        /// </summary>
        T Fetch(T entity);
        IEnumerable<T> FindWhere(IFilterExpression filter);
        IEnumerable<T> FindWhere(IQueryOptions queryOptions);
        T Update(T entity);

        /// <summary>
        /// Writes only the named properties, leaving the other stored values untouched.
        /// </summary>
        T UpdateProperties(T entity, IEnumerable<string> properties);

        int Count(T entityWithCriteria); // will return the count of entities based on the given entity data.
        int Count(IQueryOptions queryOptions); // This will attempt to count entities given the context of the query options.  No context will return the count of everything for the given entity.
    }
}
