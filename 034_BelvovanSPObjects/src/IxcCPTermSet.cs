/*
 * Term set exposing its terms both as the Terms property and as GetAllTerms(), lookup of one term
 * by Guid, and tagging and term-creation flags. ReuseTerm brings an existing term into the set,
 * and the reuseBranch flag controls whether its branch comes with it.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTermSet
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<IxcCPTerm> Terms { get; }
        IEnumerable<IxcCPTerm> GetAllTerms();
        bool IsAvailableForTagging { get; }
        bool IsOpenForTermCreation { get; }
        IxcCPTerm GetTerm(Guid guid);
        void ReuseTerm(IxcCPTerm term, bool reuseBranch);
    }
}
