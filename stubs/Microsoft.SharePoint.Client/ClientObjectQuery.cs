// Part of the client object model stand-in: finds the client collection a LINQ query over client objects starts from.
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    internal static class ClientObjectQuery
    {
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
                if (Source == null)
                    Source = node.Value as ClientObject;
                return node;
            }
        }
    }
}
