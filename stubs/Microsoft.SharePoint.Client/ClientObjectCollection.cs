// Stands in for Microsoft.SharePoint.Client.ClientObjectCollection<T>: a client-side proxy of a farm collection.
// Loading it wraps every farm object of the collection in a loaded proxy; it is queryable with LINQ for LoadQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public class ClientObjectCollection<T> : ClientObject, IQueryable<T> where T : ClientObject
    {
        private List<T> items;
        internal readonly List<Expression<Func<T, object>>> ItemRetrievals = new List<Expression<Func<T, object>>>();

        protected ClientObjectCollection()
        {
        }

        public ClientObjectCollection(ClientRuntimeContext context) : base(context)
        {
        }

        internal override void OnRefresh(object server)
        {
            items = new List<T>();
            IEnumerable farmItems = server as IEnumerable;
            if (farmItems == null)
                return;
            foreach (object farmItem in farmItems.Cast<object>().ToList())
            {
                T item = Create<T>(Context, () => farmItem);
                item.Parent = this;
                item.Refresh();
                foreach (Expression<Func<T, object>> retrieval in ItemRetrievals)
                    LoadRetrieved(retrieval.Compile()(item), item);
                items.Add(item);
            }
        }

        private List<T> Items
        {
            get
            {
                if (items == null)
                    throw new CollectionNotInitializedException();
                return items;
            }
        }

        public bool AreItemsAvailable { get { return items != null; } }

        public int Count { get { return Items.Count; } }

        public T this[int index] { get { return Items[index]; } }

        /// <summary>Adds a proxy made by an Add call, so that the loaded collection shows it at once.</summary>
        internal void Added(T item)
        {
            item.Parent = this;
            if (items != null)
                items.Add(item);
        }

        internal void Removed(T item)
        {
            if (items != null)
                items.Remove(item);
        }

        /// <summary>The proxy of the collection member that the farm lookup finds when the batch runs.</summary>
        internal T Member(Func<IEnumerable<object>, object> find)
        {
            T member = Create<T>(Context, delegate
            {
                IEnumerable farmItems = Server as IEnumerable;
                return farmItems == null ? null : find(farmItems.Cast<object>());
            });
            member.Parent = this;
            return member;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private EnumerableQuery<T> query;

        /// <summary>LINQ over the collection runs on its items as they stand when the query is enumerated.</summary>
        private EnumerableQuery<T> Query
        {
            get
            {
                if (query == null)
                {
                    query = new EnumerableQuery<T>(Live());
                    ClientObjectQuery.Register(query, this);
                }
                return query;
            }
        }

        private IEnumerable<T> Live()
        {
            foreach (T item in Items)
                yield return item;
        }

        Type IQueryable.ElementType { get { return typeof(T); } }

        Expression IQueryable.Expression { get { return ((IQueryable)Query).Expression; } }

        IQueryProvider IQueryable.Provider { get { return Query; } }
    }
}
