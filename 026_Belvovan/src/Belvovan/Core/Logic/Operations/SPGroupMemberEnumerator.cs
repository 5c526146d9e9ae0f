using System;
using System.Collections;
using System.Collections.Generic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// enumerates the SPGroup and the members in a certain group
    /// </summary>
    public class SPGroupMemberEnumerator : IEnumerator<SPGroupMember>
    {
        //must be convertible to ICollection<SPGroup>
        private SPGroupMemberCollection _collection;

        //index and current referenced object
        private int curIndex;
        /// <summary>
        /// Holds the last fetched item; Reset does not clear it, so Current still shows it until
        /// MoveNext runs.
        /// </summary>
        private SPGroupMember curSPGroupMember;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="collection">the enumeratee</param>
        public SPGroupMemberEnumerator(SPGroupMemberCollection collection)
        {
            _collection = collection;
            curIndex = -1;
            curSPGroupMember = null;
        }

        /// <summary>
        /// Move to the next item
        /// </summary>
        /// <returns>false if the index is out of range</returns>
        public bool MoveNext()
        {
            //move
            if (++curIndex >= _collection.Count)
            {
                return false;
            }
            else
            {
                //fetch the object
                curSPGroupMember = _collection[curIndex];
            }

            return true;
        }

        /// <summary>
        ///  Reset the Enumerator
        /// </summary>
        public void Reset()
        {
            curIndex = -1;
        }

        /// <summary>
        /// Implementation of IDispose
        /// </summary>
        public void Dispose()
        {
            //call the work-horse
            Dispose(true);

            //inhibit finalize
            GC.SuppressFinalize(this);
        }

        //resource cleanup
        protected virtual void Dispose(bool b)
        {
        }

        //this property is missing from the generic
        object IEnumerator.Current
        {
            get { return Current; }
        }

        //the generic current property
        public SPGroupMember Current
        {
            get { return curSPGroupMember; }
        }
    }
}
