/*
 * Filter expression node whose Children nest further expressions into a tree.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IFilterExpression
    {
        IEnumerable<IFilterExpression> Children { get; }
    }
}
