/*
 * Adapts a SharePoint list collection to the list-collection interface, wrapping each SPList in a
 * new CPList on every lookup or enumeration step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Collections;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// A list collection stores all the information about lists on a site.
    /// </summary>
    public class CPListCollection : Belvovan.SPObjects.IxcCPListCollection
    {
        SPListCollection spListCollection;

        public CPListCollection(SPListCollection spListCollection)
        {
            this.spListCollection = spListCollection;
        }
        #region IxcCPListCollection Members

        public Belvovan.SPObjects.IxcCPList this[Guid uniqueId]
        {
            get
            {
                SPList list = null;
                try
                {
                    // Any exception from the Guid lookup is swallowed, so an unknown id gives null
                    // instead of an error; TryGetById relies on this.
                    list = spListCollection[uniqueId];
                }
                catch (Exception)
                {
                }
                if (list != null)
                    return new CPList(list);
                return null;
            }
        }

        public Belvovan.SPObjects.IxcCPList this[int index]
        {
            get
            {
                // There is no range or null handling; the index goes straight to SharePoint.
                return new CPList(spListCollection[index]);
            }
        }

        public Belvovan.SPObjects.IxcCPList this[string strListName]
        {
            get
            {
                // Unlike the Guid indexer, this lookup has no try, so an exception from SharePoint
                // reaches the caller; only a null result becomes null.
                SPList list = spListCollection[strListName];
                if (list != null)
                    return new CPList(list);
                return null;
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Delegates to the generic enumerator below, so both enumeration paths yield the same
            // kind of wrappers.
            return (this as System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPList>).GetEnumerator();
        }

        #endregion

        #region IxcCPListCollection Members


        public int Count
        {
            get
            {
                return spListCollection.Count;
            }
        }

        #endregion

        #region IEnumerable<IxcCPList> Members

        System.Collections.Generic.IEnumerator<Belvovan.SPObjects.IxcCPList>
        System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPList>.GetEnumerator()
        {
            // Wrapping happens lazily as the caller advances. Each pass builds new CPList objects,
            // so caches held by one wrapper, such as its role assignments, are not shared with the
            // next pass.
            return spListCollection.Cast<SPList>().Select(list => new CPList(list)).Cast<Belvovan.SPObjects.IxcCPList>().GetEnumerator();
        }

        #endregion

        public Belvovan.SPObjects.IxcCPList TryGetById(System.Guid uniqueId)
        {
            return this[uniqueId];
        }

    }
}
