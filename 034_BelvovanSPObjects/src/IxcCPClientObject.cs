/*
 * Generic hook for loading selected properties of a T, where each property is named by a lambda
 * expression.
 */
using System;
using System.Linq.Expressions;

namespace Belvovan.SPObjects
{
    public interface IxcCPClientObject<T>
    {
        /// <summary>
        /// Each retrieval is an expression such as x =&gt; x.Title; because of params, callers may
        /// pass any number of them, including none.
        /// </summary>
        void InitializeProperties(params Expression<Func<T, object>>[] retrievals);
    }
}
