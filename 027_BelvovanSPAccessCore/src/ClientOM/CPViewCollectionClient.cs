/*
 * Exposes a client ViewCollection as IxcCPView wrappers, looked up by ID, position or title, or
 * enumerated. Each match or enumerated view is wrapped in a new CPViewClient, and each wrapper
 * loads its view with its own round trip. Enumerating n views therefore costs n requests, and
 * repeated lookups of one view build a new wrapper each time.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint;
using System.Linq;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPViewCollectionClient : Belvovan.SPObjects.IxcCPViewCollection
    {
        private ViewCollection viewCollection;

        public CPViewCollectionClient(ViewCollection viewCollection)
        {
            this.viewCollection = viewCollection;
        }

        #region IxcCPViewCollection Members

        public Belvovan.SPObjects.IxcCPView this[System.Guid guid]
        {
            get 
            {
                // SingleOrDefault returns null when no view matches, which gives a null result. It
                // throws InvalidOperationException if two views share the ID.
                View view = viewCollection.SingleOrDefault(v => v.Id == guid);
                if (view != null)
                {
                    return new CPViewClient(view);
                }
                return null;
            }
        }

        public Belvovan.SPObjects.IxcCPView this[int iIndex]
        {
            get
            {
                View view = viewCollection[iIndex];
                if (view != null)
                {
                    return new CPViewClient(view);
                }
                return null;
            }
        }

        public Belvovan.SPObjects.IxcCPView this[string strTitle]
        {
            get 
            {
                // The title match is exact and case-sensitive. Two views with the same title make
                // SingleOrDefault throw InvalidOperationException.
                View view = viewCollection.SingleOrDefault(v => v.Title == strTitle);
                if (view != null)
                {
                    return new CPViewClient(view);
                }
                return null; 
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable<IxcCPView> Members

        public IEnumerator<Belvovan.SPObjects.IxcCPView> GetEnumerator()
        {
            foreach (View view in viewCollection)
            {
                yield return new CPViewClient(view);
            }
        }

        #endregion
    }
}
