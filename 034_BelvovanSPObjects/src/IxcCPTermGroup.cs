/*
 * Term group holding term sets, which are enumerable or looked up by Guid. It has flags for system
 * and site-collection groups and a list of site collection access ids.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTermGroup
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<IxcCPTermSet> TermSets { get; }
        bool IsSystemGroup { get; }        
        bool IsSiteCollectionGroup { get; }
        List<Guid> SiteCollectionAccessIds { get; } 
        IxcCPTermSet this[Guid guid] { get; }
    }
}
