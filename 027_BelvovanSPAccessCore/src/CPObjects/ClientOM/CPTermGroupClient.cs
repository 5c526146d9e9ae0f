/*
 * Wraps SharePoint client-object-model taxonomy objects: a term store, its groups, their term sets
 * and their terms. Each wrapper holds a client object plus the ClientContext it came from, and
 * passes that same context to every child wrapper it creates. Scalar properties load lazily: if a
 * value hasn't been fetched, the getter loads just that property and runs ExecuteQuery in one
 * server round trip, after which the client object caches it. Collections are exposed as
 * iterators, so their loading happens only when enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public partial class CPTermGroupClient:IxcCPTermGroup
    {
        private TermGroup spGroupTerm;
        private ClientContext contextClient;

        public CPTermGroupClient(TermGroup groupTerm, ClientContext context)
        {
            contextClient=context;
            spGroupTerm = groupTerm;
        }

        #region IxcCPTermGroup Members

        /// <summary>
        /// Every scalar getter in these classes follows this pattern. On a fresh object, reading
        /// Id, Name and IsSystemGroup costs three round trips, while a second read of Id costs
        /// none.
        /// </summary>
        public Guid Id
        {
            get {
                if (!spGroupTerm.IsPropertyAvailable("Id"))
                {
                    contextClient.Load(spGroupTerm,gr=>gr.Id);
                    contextClient.ExecuteQuery();
                }

                return spGroupTerm.Id; 
            }
        }

        public string Name
        {
            get {
                if (!spGroupTerm.IsPropertyAvailable("Name"))
                {
                    contextClient.Load(spGroupTerm, gr => gr.Name);
                    contextClient.ExecuteQuery();
                }
                return spGroupTerm.Name; 
            }
        }

        /// <summary>
        /// Iterator: LoadTermSets and the walk over spGroupTerm.TermSets run only when enumeration
        /// begins, and they run again on each new enumeration.
        /// </summary>
        public IEnumerable<IxcCPTermSet> TermSets
        {
            get {
                LoadTermSets();
                foreach (TermSet termset in spGroupTerm.TermSets)
                {
                    yield return new CPTermSetClient(termset,contextClient);
                }

              }
        }

        public bool IsSystemGroup
        {
            get {
                if (!spGroupTerm.IsPropertyAvailable("IsSystemGroup"))
                {
                    contextClient.Load(spGroupTerm, gr=>gr.IsSystemGroup);
                    contextClient.ExecuteQuery();
                }
                return spGroupTerm.IsSystemGroup;
            }
        }

        public bool IsSiteCollectionGroup
        {
            get {
                if (!spGroupTerm.IsPropertyAvailable("IsSiteCollectionGroup"))
                {
                    contextClient.Load(spGroupTerm,gr=>gr.IsSiteCollectionGroup);
                    contextClient.ExecuteQuery();
                }
                return spGroupTerm.IsSiteCollectionGroup;
            }
        }

        /// <summary>
        /// Returns a new empty list on every read, so nothing added to it is kept.
        /// </summary>
        public List<Guid> SiteCollectionAccessIds
        {
            get {
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Scans the group's term sets in order comparing Id, and returns a wrapper for the first
        /// match or null when none matches.
        /// </summary>
        public IxcCPTermSet this[Guid guid]
        {
            get {
                CPTermSetClient termSet =null;
                LoadTermSets();
                foreach (TermSet  item in spGroupTerm.TermSets)
                {
                    if (item.Id.Equals(guid))
                    {
                        termSet = new CPTermSetClient(item,contextClient);
                        break;
                    }
                }

                return termSet;
            }
        }

        #endregion
    }

    public partial class CPTermSetClient:IxcCPTermSet
    {
        ClientContext contextClient;
        TermSet spTermSet;
        
        public CPTermSetClient(TermSet termSet, ClientContext clientContex )
        {
            contextClient = clientContex;
            spTermSet = termSet;
        }

        #region IxcCPTermSet Members

        public Guid Id
        {
            get
            {
                if (!spTermSet.IsPropertyAvailable("Id"))
                {
                    contextClient.Load<TermSet>(spTermSet, ts => ts.Id);
                    contextClient.ExecuteQuery();
                }
                return spTermSet.Id;
            }
        }

        public string Name
        {
            get
            {
                if (!spTermSet.IsPropertyAvailable("Name"))
                    {
                        contextClient.Load<TermSet>(spTermSet,ts=>ts.Name);
                        contextClient.ExecuteQuery();
                    }
                return spTermSet.Name;
            }
        }

        public IEnumerable<IxcCPTerm> Terms
        {
           get
            {
                LoadTerms();
                foreach (Term term in spTermSet.Terms)
                {
                    yield return new CPTermClient(term, contextClient);
                }
            }
        }

        public bool IsAvailableForTagging
        {
            get
            {
                if (!spTermSet.IsPropertyAvailable("IsAvailableForTagging"))
                    {
                        contextClient.Load<TermSet>(spTermSet,ts=>ts.IsAvailableForTagging);
                        contextClient.ExecuteQuery();
                    }
                return spTermSet.IsAvailableForTagging;
            }
        }

        /// <summary>
        /// Fetches the collection returned by GetAllTerms with one Load and ExecuteQuery once
        /// enumeration starts, then wraps each term with the shared context.
        /// </summary>
        public IEnumerable<IxcCPTerm> GetAllTerms()
        {
            
            TermCollection allTerms = spTermSet.GetAllTerms();
            contextClient.Load(allTerms);
            contextClient.ExecuteQuery();
            foreach (Term term in allTerms)
            {
                yield return new CPTermClient(term, contextClient);
            }
        }

        public bool IsOpenForTermCreation
        {
            get {
                if (!spTermSet.IsPropertyAvailable("IsOpenForTermCreation"))
                {
                    contextClient.Load<TermSet>(spTermSet,termSet=>termSet.IsOpenForTermCreation);
                    contextClient.ExecuteQuery();
                }
                return spTermSet.IsOpenForTermCreation;
            }
        }

        /// <summary>
        /// Always returns a wrapper. No query runs here and ServerObjectIsNull isn't checked,
        /// unlike in GetTermSet, so the term's properties load only on first read.
        /// </summary>
        public IxcCPTerm GetTerm(Guid guid)
        {
            LoadTerms();
            Term term=spTermSet.GetTerm(guid);
            return new CPTermClient(term, contextClient);
        }


        /// <summary>
        /// The term must wrap a client Term in WrappedObject, or the cast throws. The call is only
        /// queued on its client object and reaches the server with the next ExecuteQuery on the
        /// context.
        /// </summary>
        public void ReuseTerm(IxcCPTerm term, bool reuseBranch)
        {
            spTermSet.ReuseTerm((Term)term.WrappedObject, reuseBranch);
            
        }

        #endregion
    }

    public partial class CPTermStoreClient : IxcCPTermStore
    {
        TermStore spTermStore;
        ClientContext contextClient;
        List<IxcCPTermGroup> termGroups;
        #region IxcCPTermStore Members

        public CPTermStoreClient(TermStore spTermStore,ClientContext clientContext) 
        {
            contextClient = clientContext;
            this.spTermStore = spTermStore;
        }

        public Guid Id
        {
            get { 
                if (!spTermStore.IsPropertyAvailable("Id"))
                {
                    contextClient.Load(spTermStore, termStore => termStore.Id);
                    contextClient.ExecuteQuery();
                }
                return spTermStore.Id; 
                
            }
        }

        public string Name
        {
            get {
                if (!spTermStore.IsPropertyAvailable("Name"))
                {
                    contextClient.Load(spTermStore, termStore => termStore.Name);
                    contextClient.ExecuteQuery();
                }
               
                return spTermStore.Name; 
            }
        }

        /// <summary>
        /// Same iterator pattern as TermSets: LoadGroups runs when enumeration begins, and each
        /// group wrapper gets the store's context.
        /// </summary>
        public IEnumerable<IxcCPTermGroup> Groups
        {
            get {
                LoadGroups();
                foreach (TermGroup termGroup in spTermStore.Groups)
                {
                    yield return new CPTermGroupClient(termGroup, contextClient);
                }
            } 
        }

        /// <summary>
        /// Scans the store's groups for a matching Id and returns null when none matches. A new
        /// wrapper is made on each successful lookup.
        /// </summary>
        public IxcCPTermGroup this[Guid guid]
        {
            get {
                LoadGroups();
                CPTermGroupClient group = null;
                foreach (TermGroup termGroup in spTermStore.Groups)
                {
                    if (termGroup.Id.Equals(guid))
                    {
                        group = new CPTermGroupClient(termGroup, contextClient);
                        break;
                    }
                }
                return group;

            }
        }


        /// <summary>
        /// Same lazy pattern, applied to the store's content type publishing hub URL.
        /// </summary>
        public string ContentTypePublishingHub
        {
            get {
                if (!spTermStore.IsPropertyAvailable("ContentTypePublishingHub"))
                {
                    contextClient.Load(spTermStore,termStore=>termStore.ContentTypePublishingHub);
                    contextClient.ExecuteQuery();
                }

                return spTermStore.ContentTypePublishingHub; 
            }
        }

        /// <summary>
        /// Returns null when the store has no term set with this id.
        /// </summary>
        public IxcCPTermSet GetTermSet(Guid guid)
        {
            // Loading Id forces one round trip, after which ServerObjectIsNull reports whether the
            // server found the term set.
            TermSet termSet = spTermStore.GetTermSet(guid);
            contextClient.Load(termSet, ts => ts.Id);
            contextClient.ExecuteQuery();
            return termSet.ServerObjectIsNull == false ? new CPTermSetClient(termSet, contextClient) : null;
        }

        #endregion
    }
}
