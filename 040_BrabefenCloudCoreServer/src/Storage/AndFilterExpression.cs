/*
 * An And node over two or more filters.
 */
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// And
    /// </summary>
    public class AndFilterExpression : CompositeFilterExpression
    {
        /// <summary>
        /// The children go into the base class's fields; with no extra filters, params supplies an
        /// empty array.
        /// </summary>
        public AndFilterExpression(IFilterExpression left, IFilterExpression right, params IFilterExpression[] otherFilters)
        {
            _left = left;
            _right = right;
            _others = otherFilters;
        }
    }
}
