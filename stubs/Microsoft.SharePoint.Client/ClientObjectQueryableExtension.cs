// Stands in for Microsoft.SharePoint.Client.ClientObjectQueryableExtension: Include names what to load of each member.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            // This stub adds the retrievals to the source collection and returns the same
            // queryable, while the library builds a new query.
            ClientObjectCollection<T> collection = ClientObjectQuery.SourceOf(clientObjects) as ClientObjectCollection<T>;
            if (collection != null)
                collection.ItemRetrievals.AddRange(retrievals);
            return clientObjects;
        }
    }
}
