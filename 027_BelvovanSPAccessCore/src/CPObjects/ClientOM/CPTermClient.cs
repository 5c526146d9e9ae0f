/*
 * Wraps a client object model taxonomy Term behind IxcCPTerm, loading the term in its constructor
 * and other properties on demand through the stored ClientContext. Scalar getters load one
 * property and execute only when it is missing. Parent and TermSet load the related object's Id
 * and Name, then wrap and cache it. Child terms are wrapped lazily during enumeration, and each
 * new wrapper's constructor costs its own round trip.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public partial class CPTermClient : IxcCPTerm
    {
        /// <summary>
        /// All loads and ExecuteQuery calls go through this context, which is stored separately
        /// from the term.
        /// </summary>
        private ClientContext contextClient;
        private Term spTerm;

        /// <summary>
        /// Cached wrappers, null until first read. They stay null when the related server object is
        /// null, so such reads are re-checked each time, but without another round trip once the
        /// property is instantiated.
        /// </summary>
        private IxcCPTerm cpParentTerm;
        private IxcCPTermSet cpTermSet;

        /// <summary>
        /// One round trip per wrapper: Load and ExecuteQuery both run before the constructor
        /// returns.
        /// </summary>
        public CPTermClient(Term term, ClientContext clientContext)
        {
            spTerm = term;
            clientContext.Load(term);
            clientContext.ExecuteQuery();
            contextClient = clientContext;
        }

        public Guid Id
        {
            get
            {
                if (!spTerm.IsPropertyAvailable("Id"))
                {
                    contextClient.Load(spTerm, term => term.Id);
                    contextClient.ExecuteQuery();
                }
                return spTerm.Id;
            }
        }

        public string Name
        {
            get
            {
                if (!spTerm.IsPropertyAvailable("Name"))
                {
                    contextClient.Load(spTerm, term => term.Name);
                    contextClient.ExecuteQuery();
                }
                return spTerm.Name;
            }
        }

        public IxcCPTerm Parent
        {
            get
            {
                if (cpParentTerm == null)
                {
                    if (!spTerm.IsObjectPropertyInstantiated("Parent"))
                    {
                        contextClient.Load(spTerm, term => term.Parent.Id, term => term.Parent.Name);
                        contextClient.ExecuteQuery();
                    }
                    // When the server reports no parent object, nothing is cached and null is
                    // returned.
                    if (!spTerm.Parent.ServerObjectIsNull.Value)
                    {
                        cpParentTerm = new CPTermClient(spTerm.Parent, contextClient);
                    }
                }
                return cpParentTerm;
            }
        }

        public IxcCPTermSet TermSet
        {
            get
            {
                if (cpTermSet == null)
                {
                    if (!spTerm.IsObjectPropertyInstantiated("TermSet"))
                    {
                        contextClient.Load(spTerm, term => term.TermSet.Id, term => term.TermSet.Name);
                        contextClient.ExecuteQuery();
                    }
                    if (!spTerm.TermSet.ServerObjectIsNull.Value)
                    {
                        cpTermSet = new CPTermSetClient(spTerm.TermSet, contextClient);
                    }
                }
                return cpTermSet;
            }
        }

        public IEnumerable<IxcCPTerm> Terms
        {
            get
            {
                // Because this is an iterator, LoadTerms runs on the first MoveNext, not when the
                // property is read.
                LoadTerms();

                foreach (Term term in this.spTerm.Terms)
                {
                    // Each yielded wrapper runs its own Load and ExecuteQuery, so enumerating N
                    // children costs N round trips after LoadTerms.
                    yield return new CPTermClient(term, this.contextClient);
                }
            }
        }

        public object GetAllLabels(int lcid)
        {
            // Labels are loaded first if absent, then the collection from GetAllLabels for the
            // lcid is loaded and executed. A call therefore costs one or two round trips, and the
            // LabelCollection is returned typed as object.
            if (!spTerm.IsPropertyAvailable("Labels"))
            {
                contextClient.Load(spTerm, term => term.Labels);
                contextClient.ExecuteQuery();
            }
            LabelCollection labels = spTerm.GetAllLabels(lcid);
            contextClient.Load(labels);
            contextClient.ExecuteQuery();
            return labels;
        }

        public bool IsDeprecated
        {
            get
            {
                if (!spTerm.IsPropertyAvailable("IsDeprecated"))
                {
                    contextClient.Load(spTerm, term => term.IsDeprecated);
                    contextClient.ExecuteQuery();
                }
                return spTerm.IsDeprecated;
            }
        }

        public bool IsReused
        {
            get
            {
                if (!spTerm.IsPropertyAvailable("IsReused"))
                {
                    contextClient.Load(spTerm, term => term.IsReused);
                    contextClient.ExecuteQuery();
                }
                return spTerm.IsReused;
            }
        }

        public bool IsAvailableForTagging
        {
            get
            {
                if (!spTerm.IsPropertyAvailable("IsAvailableForTagging"))
                {
                    contextClient.Load(spTerm, term => term.IsAvailableForTagging);
                    contextClient.ExecuteQuery();
                }
                return spTerm.IsAvailableForTagging;
            }
        }

        #region IxcCPWrapper Members

        /// <summary>
        /// The raw Term, for callers that need the client object model type, such as the taxonomy
        /// field's as-cast to Term in SetFieldValueByTerm.
        /// </summary>
        public object WrappedObject
        {
            get { return spTerm; }
        }

        #endregion
    }
}
