/*
 * Wraps one server taxonomy term so callers see it through the product's term interface. Each
 * property reads the live term. Navigation properties (parent, term set, child terms) build new
 * wrappers on every access.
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
    /// Wrapper of a server term.
    /// </summary>
    public class CPTerm : IxcCPTerm
    {
        private readonly Term term;

        public CPTerm(Term term)
        {
            this.term = term;
        }

        public Guid Id { get { return term.Id; } }
        public string Name { get { return term.Name; } }
        /// <summary>
        /// A root term has no parent, so this yields null instead of a wrapper around null.
        /// </summary>
        public IxcCPTerm Parent { get { return term.Parent == null ? null : new CPTerm(term.Parent); } }
        public IxcCPTermSet TermSet { get { return new CPTermSet(term.TermSet); } }
        public bool IsDeprecated { get { return term.IsDeprecated; } }
        public bool IsReused { get { return term.IsReused; } }
        public bool IsAvailableForTagging { get { return term.IsAvailableForTagging; } }
        /// <summary>
        /// Exposes the raw server term so other code, such as CPTermSet.ReuseTerm, can cast it back
        /// to Term.
        /// </summary>
        public object WrappedObject { get { return term; } }

        public IEnumerable<IxcCPTerm> Terms
        {
            get { return term.Terms.Select(t => (IxcCPTerm)new CPTerm(t)).ToList(); }
        }

        public object GetAllLabels(int lcid)
        {
            return term.GetAllLabels(lcid);
        }
    }
}
