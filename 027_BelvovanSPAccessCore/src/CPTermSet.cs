/*
 * Wraps a server term set. It reads the set's identity and flags and wraps its terms on demand. It
 * can also reuse a term from elsewhere into the set, committing the term store at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wrapper of a server term set.
    /// </summary>
    public class CPTermSet : IxcCPTermSet
    {
        private readonly TermSet termSet;

        public CPTermSet(TermSet termSet)
        {
            this.termSet = termSet;
        }

        public Guid Id { get { return termSet.Id; } }
        public string Name { get { return termSet.Name; } }
        public bool IsAvailableForTagging { get { return termSet.IsAvailableForTagging; } }
        public bool IsOpenForTermCreation { get { return termSet.IsOpenForTermCreation; } }

        public IEnumerable<IxcCPTerm> Terms
        {
            // Only the set's top-level terms; GetAllTerms below returns every term of the set.
            get { return termSet.Terms.Select(t => (IxcCPTerm)new CPTerm(t)).ToList(); }
        }

        public IEnumerable<IxcCPTerm> GetAllTerms()
        {
            return termSet.GetAllTerms().Select(t => (IxcCPTerm)new CPTerm(t)).ToList();
        }

        public IxcCPTerm GetTerm(Guid guid)
        {
            Term term = termSet.GetTerm(guid);
            return term == null ? null : new CPTerm(term);
        }

        /// <summary>Reuses a server term (wrapped) in this term set; with reuseBranch its children come along.</summary>
        public void ReuseTerm(IxcCPTerm term, bool reuseBranch)
        {
            // The argument must wrap a server Term, because WrappedObject is cast directly; a
            // wrapper of another kind fails the cast.
            termSet.ReuseTerm((Term)term.WrappedObject, reuseBranch);
            // Commits every pending change of the whole term store, not only this reuse, before
            // the method returns.
            termSet.TermStore.CommitAll();
        }
    }
}
