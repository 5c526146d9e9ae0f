// Part of the client object model stand-in: finds the client collection a LINQ query over client objects starts from.
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Microsoft.SharePoint.Client
{
    internal static class ClientObjectQuery
    {
        private static readonly ConditionalWeakTable<object, ClientObject> sources = new ConditionalWeakTable<object, ClientObject>();

        /// <summary>Notes the collection a LINQ source over client objects stands for.</summary>
        public static void Register(object query, ClientObject collection)
        {
            sources.Add(query, collection);
        }

        public static ClientObject SourceOf(object query)
        {
            ClientObject direct = query as ClientObject;
            if (direct != null)
                return direct;
            IQueryable queryable = query as IQueryable;
            if (queryable == null)
                return null;
            Finder finder = new Finder();
            finder.Visit(queryable.Expression);
            return finder.Source;
        }

        private class Finder : ExpressionVisitor
        {
            public ClientObject Source;

            protected override Expression VisitConstant(ConstantExpression node)
            {
                ClientObject source;
                if (Source == null && node.Value != null && sources.TryGetValue(node.Value, out source))
                    Source = source;
                return node;
            }
        }
    }
}
