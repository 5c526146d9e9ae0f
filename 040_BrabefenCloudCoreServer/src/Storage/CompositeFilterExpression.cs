using System.Collections.Generic;
using System.Linq;
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// Base of the filter tree nodes: a left and a right operand plus any further operands.
    /// </summary>
    public abstract class CompositeFilterExpression : IFilterExpression
    {
        protected IFilterExpression _left;
        protected IFilterExpression _right;
        protected IFilterExpression[] _others;

        public virtual bool IsUnary
        {
            get { return false; }
        }

        public IEnumerable<IFilterExpression> Children
        {
            get
            {
                return new[] { _left, _right }.Concat(_others ?? new IFilterExpression[0]).Where(child => child != null);
            }
        }
    }
}
