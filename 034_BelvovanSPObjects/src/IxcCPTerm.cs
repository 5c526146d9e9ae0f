/*
 * One term in a term set: its id, name, parent term, owning set and child Terms form a tree. Flags
 * report whether the term is deprecated, reused or available for tagging, and WrappedObject gives
 * the underlying term untyped.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTerm
    {
        Guid Id { get; }
        string Name { get; }
        IxcCPTerm Parent { get; }
        IxcCPTermSet TermSet { get; }
        IEnumerable<IxcCPTerm> Terms { get; }

        bool IsDeprecated { get; }
        bool IsReused { get; }
        bool IsAvailableForTagging { get; }

        object WrappedObject { get; }

        /// <summary>
        /// Labels are fetched for one lcid value and returned as an untyped object.
        /// </summary>
        object GetAllLabels(int lcid);
    }
}
