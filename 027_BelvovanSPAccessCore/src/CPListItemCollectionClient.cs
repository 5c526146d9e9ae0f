/*
 * Wraps a client object model list item collection, together with its ClientContext and owning
 * list, behind IxcCPListItemCollection. Each positional read, enumeration step or id lookup builds
 * a fresh CPListItemClient that shares that context and parent, so two reads of the same item give
 * distinct wrapper objects. Only items already loaded into the collection are visited; nothing
 * here runs a query. Lookup by unique id and adding items are not supported.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Client-side wrapper over the SPListItemCollection
    /// </summary>
    public class CPListItemCollectionClient : IxcCPListItemCollection
    {
        private ListItemCollection listItemCollection;
        private ClientContext context;
        private ClientOM.CPListClient parent;
        
        public CPListItemCollectionClient(ClientContext context, ListItemCollection listItemCollection, ClientOM.CPListClient parent )
        {
            this.context = context;
            this.listItemCollection = listItemCollection;
            this.parent = parent;
        }

        public IxcCPListItem this[int iIndex]
        {
            get
            {
                ListItem item = listItemCollection[iIndex];
                // A null underlying item comes back as null rather than being wrapped.
                if (item != null)
            { return new ClientOM.CPListItemClient(context, item , false, this.parent); }
            else { return null; }
            }
        }

        public IxcCPListItem this[Guid uniqueId]
        {
            get { throw new NotSupportedException(); }
        }

        public IxcCPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            throw new NotSupportedException();
        }

        public IEnumerator GetEnumerator()
        {
            // The non-generic enumerator goes through the explicit generic implementation, so both
            // forms yield the same wrappers.
            return ((IEnumerable<IxcCPListItem>)this).GetEnumerator();
        }

        public int Count
        {
            get
            {
                // A null underlying collection reports 0, which agrees with the enumerator: it
                // yields no items in that case.
                if (listItemCollection == null) { return 0; }
                else { return listItemCollection.Count; }
            }
        }

        IEnumerator<IxcCPListItem> IEnumerable<IxcCPListItem>.GetEnumerator()
        {
            // The iterator is lazy, so wrappers are created one at a time as the caller advances,
            // and a null collection ends enumeration at once.
            if (listItemCollection != null)
            {
                foreach (ListItem item in listItemCollection)
                {
                    yield return new ClientOM.CPListItemClient(context, item, false, this.parent);
                }
            }

        }

        public IxcCPList List
        {
            get { return parent; }
        }

        public IxcCPListItemCollectionPosition ListItemCollectionPosition
        {
            get
            {
                // CSOM leaves the position null when there are no further pages. That case, or a
                // null collection, is returned as null instead of an empty wrapper.
                if (listItemCollection != null && listItemCollection.ListItemCollectionPosition != null)
                {
                    return new ClientOM.CPListItemCollectionPositionClient(listItemCollection.ListItemCollectionPosition);
                }
                else { return null; }
            }
        }

        public IxcCPListItem TryGetById(int itemId)
        {
            // Looks the item up by its list id among the loaded items; null when none matches.
            if (listItemCollection != null)
            {
                foreach (ListItem item in listItemCollection)
                {
                    if (item.Id == itemId)
                    { return new ClientOM.CPListItemClient(context, item, false, this.parent); }
                }
            }
            return null;
        }

        public ListItemCollection GetItemCollection()
        {
            return listItemCollection;
        }



    }
}
