/*
 * Wraps a SharePoint item collection, such as a query result page, producing a new CPListItem for
 * each index, lookup or enumeration step. The result's paging position is exposed through
 * CPListItemCollectionPosition, whose raw SharePoint object can be handed back to a query to fetch
 * the next page.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    public class CPListItemCollection : Belvovan.SPObjects.IxcCPListItemCollection
    {
        /// <summary>
        /// The wrapped collection; GetListItems hands it out unchanged, for example to build a
        /// DataTable.
        /// </summary>
        SPListItemCollection spListItemCollection;

        public CPListItemCollection(SPListItemCollection spListItemCollection)
        {
            this.spListItemCollection = spListItemCollection;
        }

        #region IxcCPListItemCollection Members

        public Belvovan.SPObjects.IxcCPListItem this[Guid uniqueId]
        {
            get
            {
                // Only a null result is mapped to null; an exception from the lookup reaches the
                // caller.
                SPListItem spListItem = spListItemCollection[uniqueId];
                if (spListItem != null)
                    return new CPListItem(spListItem);
                return null;
            }
        }

        public Belvovan.SPObjects.IxcCPListItem this[int iIndex]
        {
            get
            {
                return new CPListItem(spListItemCollection[iIndex]);
            }
        }

        public Belvovan.SPObjects.IxcCPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            // A null result from SharePoint is passed on as null rather than wrapped.
            SPListItem spListItem = spListItemCollection.Add(folderUrl, underlyingObjectType, leafName);
            if (spListItem != null)
                return new CPListItem(spListItem);
            return null;
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Delegates to the generic iterator, which wraps items lazily as the caller advances.
            return (this as System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPListItem>).GetEnumerator();
        }

        #endregion

        #region IxcCPListItemCollection Members

        public int Count
        {
            get
            {
                return spListItemCollection.Count;
            }
        }

        public SPListItemCollection GetListItems()
        {
            return spListItemCollection;
        }


        #endregion

        #region IEnumerable<IxcCPListItem> Members

        System.Collections.Generic.IEnumerator<Belvovan.SPObjects.IxcCPListItem>
        System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPListItem>.GetEnumerator()
        {
            foreach (SPListItem item in spListItemCollection)
            {
                // A fresh wrapper is built per item on every pass, so wrapper caches are not
                // shared between passes.
                yield return new CPListItem(item);
            }
        }

        #endregion

        public Belvovan.SPObjects.IxcCPList List
        {
            get
            {
                // A new CPList wrapper is built on every read.
                return new CPList(spListItemCollection.List);
            }
        }

        public Belvovan.SPObjects.IxcCPListItemCollectionPosition ListItemCollectionPosition
        {
            get
            {
                // if the spListItemCollectionPosition is null, then there is no next page
                if (spListItemCollection.ListItemCollectionPosition != null)
                {
                    return new CPListItemCollectionPosition(spListItemCollection.ListItemCollectionPosition);
                }
                return null;
            }
        }

        /// <summary>
        /// Looks the item up by its list id among the collection's items; null when none matches.
        /// </summary>
        public Belvovan.SPObjects.IxcCPListItem TryGetById(int itemId)
        {
            // Scans the items in collection order and returns the first whose ID matches. Only
            // items in this collection count, so for a paged result an item on another page is not
            // found; each call is a linear pass.
            foreach (SPListItem spListItem in spListItemCollection)
            {
                if (spListItem.ID == itemId)
                    return new CPListItem(spListItem);
            }
            return null;
        }

    }

    public class CPListItemCollectionPosition : Belvovan.SPObjects.IxcCPListItemCollectionPosition
    {

        SPListItemCollectionPosition spListItemCollectionPosition;

        public CPListItemCollectionPosition(SPListItemCollectionPosition spListItemCollectionPosition)
        {
            this.spListItemCollectionPosition = spListItemCollectionPosition;
        }

        public string PagingInfo
        {
            get
            {
                // Reads and writes go to the wrapped position object, so a change is seen by
                // anything else holding it, such as a query it was assigned to.
                return spListItemCollectionPosition.PagingInfo;
            }
            set
            {
                spListItemCollectionPosition.PagingInfo = value;
            }
        }

        public Microsoft.SharePoint.SPListItemCollectionPosition GetSPListItemCollectionPosition()
        {
            // Returns the same raw object, ready to assign to a query's
            // ListItemCollectionPosition.
            return spListItemCollectionPosition;
        }
    }
}
