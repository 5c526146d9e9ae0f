using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// AAUserCollection only provides IEnumerator interface for convenient enumeration
    /// Use its indexer to access the contain User object
    /// </summary>
    public class SPGroupMemberCollection : ICollection<SPGroupMember>
    {
        //AAUserCollection will act on behalf of this inner collection
        private List<SPGroupMember> innerCol;
        /// <summary>
        /// Never assigned here, so IsReadOnly always reports false.
        /// </summary>
        bool isRO;

        /// <summary>
        /// Implementation of IEnumerable<T> interface
        /// </summary>
        /// <returns></returns>
        public IEnumerator<SPGroupMember> GetEnumerator()
        {
            return new SPGroupMemberEnumerator(this);
        }

        /// <summary>
        /// Implementation of non-generic IEnumerable interface
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SPGroupMemberEnumerator(this);
        }

        /// <summary>
        /// Instantiate AAUserCollection and inner collection
        /// </summary>
        public SPGroupMemberCollection()
        {
            innerCol = new List<SPGroupMember>();
        }

        /// <summary>
        /// Indexer for convenient access
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public SPGroupMember this[int index]
        {
            get { return innerCol[index]; }
            set { innerCol[index] = value; }
        }

        /// <summary>
        /// Implementation of ICollection<T>.Contains
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(SPGroupMember item)
        {
            bool contains = false;
            // Linear scan with no early exit; the cost is O(n) per check, so many Adds cost O(n²).
            foreach (SPGroupMember m in innerCol)
            {
                if (m.Equals(item))
                {
                    contains = true;
                }
            }
            return contains;
        }

        /// <summary>
        /// Helper function to check if the item exists in the collection
        /// </summary>
        /// <param name="item">SPGroupMember object to be checked</param>
        /// <param name="comp">customized EqualityComparer object</param>
        /// <returns></returns>
        public bool Contains(SPGroupMember item, EqualityComparer<SPGroupMember> comp)
        {
            bool contains = false;
            foreach (SPGroupMember m in innerCol)
            {
                if (comp.Equals(m, item))
                {
                    contains = true;
                }
            }
            return contains;
        }

        /// <summary>
        /// Implementation of ICollection<T>.Add
        /// </summary>
        /// <param name="item"></param>
        public void Add(SPGroupMember item)
        {
            //use default comparer to check for existance
            if (!Contains(item))
            {
                // Duplicates by login name are dropped silently, because Contains uses
                // SPGroupMember.Equals and so SameMember.
                innerCol.Add(item);
            }
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        public void Clear()
        {
            innerCol.Clear();
        }

        /// <summary>
        /// Implementation of ICollection<T>.CopyTo
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(SPGroupMember[] array, int arrayIndex)
        {
            // Items are copied starting at array position arrayIndex.
            for(int i=0; i<innerCol.Count; i++)
            {
                array[i + arrayIndex] = innerCol[i];
            }
        }

        /// <summary>
        /// Implementaion of ICollection<T>.Count
        /// </summary>
        public int Count
        {
            get { return innerCol.Count; }
        }

        /// <summary>
        /// Implementation of ICollection<T>.IsReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            //external mod is not allowed
            get { return isRO; }
        }

        /// <summary>
        /// Remove a certain item from the collection
        /// </summary>
        /// <param name="item">Item to be removed, with its info being identical to the one in the collection</param>
        /// <returns></returns>
        public bool Remove(SPGroupMember item)
        {
            //use customized comparer to locate and remove
            bool remove = false;

            // Removes only the first match; the loop stops once one item is removed.
            for (int i = 0; i < innerCol.Count; ++i)
            {
                SPGroupMember curItem = innerCol[i];
                SameMember compare = new SameMember();
                if (compare.Equals(curItem, item))
                {
                    innerCol.RemoveAt(i);
                    remove = true;
                    break;
                }
            }
            return remove;
        }
    }
}
