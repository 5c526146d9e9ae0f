/*
 * Indexes CPListWS objects by list ID in a dictionary and exposes them as IxcCPList by ID,
 * position or title, and through enumeration of the stored values. Entries are only added, never
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPListCollectionWS : IxcCPListCollection
    {
        Dictionary<Guid,CPListWS> lists;

        #region Constructor
        public CPListCollectionWS()
        {
            lists = new Dictionary<Guid, CPListWS>();
        }
        #endregion

        #region Public Interface
        #region Indexers
        public IxcCPList this[Guid uniqueId]
        {
            // An unknown ID throws KeyNotFoundException, while TryGetById returns null instead.
            get { return lists[uniqueId]; }
        }

        public IxcCPList this[int index]
        {
            get { return lists.Values.ElementAt(index); }
        }

        public IxcCPList this[string strListName]
        {
            // Uses an exact title match. Returns null when no list matches, and throws
            // InvalidOperationException when two lists share the title.
            get { return lists.Values.SingleOrDefault(l => l.Title == strListName); }
        }
        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<IxcCPList>)this).GetEnumerator();
        }

        #endregion

        #region ICPWEbCollection Members

        public void Add(CPListWS cpList)
        {
            // The key is the list's ID, read from its XML node, and a duplicate ID throws
            // ArgumentException.
            lists.Add(cpList.ID, cpList);
        }

        public int Count
        {
            get { return lists.Count; }
        }

        #endregion

        #region IEnumerable<IxcCPList> Members

        IEnumerator<IxcCPList> IEnumerable<IxcCPList>.GetEnumerator()
        {
            return lists.Values.Cast<IxcCPList>().GetEnumerator();
        }

        #endregion

        #region IxcCPListCollection Members


        public IxcCPList TryGetById(Guid uniqueId)
        {
            CPListWS list;
            lists.TryGetValue(uniqueId, out list);
            return list;
        }

        #endregion
        #endregion
    }
}
