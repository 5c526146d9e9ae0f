/*
 * Wraps a CSOM ListCollection so callers can find lists by Id, title or position and enumerate
 * them through IxcCPListCollection. Every lookup and every enumeration step builds a new
 * CPListClient around the matching List, so wrappers are never shared or cached between calls. Id
 * and title lookups scan the client-side collection with LINQ, so the collection must already hold
 * its lists when they run. TryGetById is the Guid indexer under another name.
 */
namespace Belvovan.SPAccessCore.ClientOM
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Belvovan.SPObjects;

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection" />
    /// </summary>
    public class CPListCollectionClient : IxcCPListCollection
    {
        #region Fields

        /// <summary>
        /// The wrapped CSOM collection; every member below reads from it and never changes it.
        /// </summary>
        private ListCollection listCollection;
        private ClientContext context;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CPListCollectionClient"/> class.
        /// </summary>
        /// <param name="context">Context of Client SharePoint</param>
        /// <param name="listCollection">Sharepoint Object to wrap up</param>
        public CPListCollectionClient(ClientContext context, ListCollection listCollection)
        {
            this.listCollection = listCollection;
            this.context = context;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection.this[System.Guid]" />
        /// </summary>
        public IxcCPList this[Guid uniqueID]
        {
            get
            {
                // SingleOrDefault gives null when no list has this Id, which the caller sees as a
                // null result, and throws InvalidOperationException if more than one list matches.
                List list = listCollection.SingleOrDefault(l2 => l2.Id == uniqueID);
                if (list != null)
                {
                    return new CPListClient(list, false);
                }

                return null;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection.this[int]" />
        /// </summary>
        public IxcCPList this[int index] => new CPListClient(listCollection[index], false);

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection.this[string]" />
        /// </summary>
        public IxcCPList this[string strListName]
        {
            get
            {
                // Titles are compared with ordinal, case-sensitive string equality; when two lists
                // share a title, SingleOrDefault throws instead of picking one.
                List list = listCollection.SingleOrDefault(l2 => l2.Title == strListName);
                if (list != null)
                {
                    return new CPListClient(list, false);
                }

                return null;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection.Count" />
        /// </summary>
        public int Count => listCollection.Count;

        #endregion

        /// <summary>
        /// <inheritdoc cref="Belvovan.SPObjects.IxcCPListCollection.TryGetById" />
        /// </summary>
        public IxcCPList TryGetById(Guid uniqueID) => this[uniqueID];

        #region Public Methods

        /// <summary>
        /// <inheritdoc cref="System.Collections.IEnumerable.GetEnumerator" />
        /// </summary>
        public IEnumerator GetEnumerator() => ((IEnumerable<IxcCPList>)this).GetEnumerator();

        /// <summary>
        /// <inheritdoc cref="System.Collections.Generic.IEnumerable{IxcCPList}.GetEnumerator" />
        /// </summary>
        IEnumerator<IxcCPList> IEnumerable<IxcCPList>.GetEnumerator()
        {
            // Yields lazily, so a fresh CPListClient is built for each list only as the caller
            // advances, and each enumeration builds new ones.
            foreach (List list in listCollection)
            {
                yield return new CPListClient(list, false);
            }
        }

        #endregion
    }
}
