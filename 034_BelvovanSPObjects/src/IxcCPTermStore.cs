/*
 * Term store holding term groups, which are enumerable or looked up by Guid, plus a content type
 * publishing hub string and term-set lookup by Guid.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTermStore
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<IxcCPTermGroup> Groups { get; }
        IxcCPTermGroup this[Guid guid] { get; }
        string ContentTypePublishingHub { get; }
        IxcCPTermSet GetTermSet(Guid termSetId);
    }
}
