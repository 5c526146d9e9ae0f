using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    /// Turns filter expressions into where and order-by clause text, which the two properties then
    /// expose.
    /// </summary>
    public interface IPlatformFilterVisitor
    {
        /// <summary>
        /// Gets the where clause for filtering result.
        /// </summary>
        string FilterWhereClause { get; }

        /// <summary>
        /// Gets the order by clause.
        /// </summary>
        string FilterOrderByClause { get; }

        /// <summary>
        /// given the string passed to platform service from Microsoft.Data.OData.  Method traverse the filter expression extracting the parse clauses and attributes applicable to filtering the result or column selection.
        /// </summary>
        bool ParseWhereString(IFilterExpression where);

        /// <summary>
        /// The boolean result reports whether the order-by expression was parsed.
        /// </summary>
        bool ParseOrderByString(IFilterExpression orderBy);
    }
}
