using System;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Lookups on client object collections that load the collection first.
    /// </summary>
    public static class ClientObjectCollectionExtensions
    {
        /// <summary>The first element the predicate accepts, after loading the collection; null when none does.</summary>
        public static TItem GetFirst<TCollection, TItem>(this TCollection collection, Func<TItem, bool> predicate)
            where TCollection : ClientObjectCollection<TItem>
            where TItem : ClientObject
        {
            collection.Context.Load(collection);
            collection.Context.ExecuteQuery();
            return collection.FirstOrDefault(predicate);
        }
    }
}
