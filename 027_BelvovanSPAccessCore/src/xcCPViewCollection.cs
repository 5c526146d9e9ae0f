/*
 * Adapts SharePoint view and view field collections to the IxcCPViewCollection and
 * IxcCPViewFieldCollection interfaces. Looking up a view by GUID, position or title, or
 * enumerating views, builds a new CPView around each SharePoint view. The field collection passes
 * field names through as plain strings and forwards add, delete and existence checks to
 * SharePoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belvovan.SPObjects;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    public class CPViewCollection : IxcCPViewCollection
    {
        SPViewCollection spViewCollection;

        public CPViewCollection(SPViewCollection spViewCollection)
        {
            this.spViewCollection = spViewCollection;
        }

        public IxcCPView this[Guid guid]
        {
            get { return new CPView(spViewCollection[guid]); }
        }

        public IxcCPView this[int iIndex]
        {
            get { return new CPView(spViewCollection[iIndex]); }
        }

        public IxcCPView this[string strTitle]
        {
            get { return new CPView(spViewCollection[strTitle]); }
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Delegates to the generic enumerator, so both interfaces produce the same lazy
            // sequence.
            return (this as IEnumerable<IxcCPView>).GetEnumerator();
        }

        #endregion

        #region IEnumerable<IxcCPView> Members

        public IEnumerator<IxcCPView> GetEnumerator()
        {
            // Lazy: a CPView is created for each view only as the caller advances.
            foreach (SPView view in spViewCollection)
            {
                yield return new CPView(view);
            }
        }

        #endregion
    }

    public class CPViewFieldCollection : IxcCPViewFieldCollection
    {
        SPViewFieldCollection spViewFieldCollection;

        public CPViewFieldCollection(SPViewFieldCollection spViewFieldCollection)
        {
            this.spViewFieldCollection = spViewFieldCollection;
        }

        public string this[int iIndex]
        {
            get { return spViewFieldCollection[iIndex]; }
        }

        public int Count
        {
            get { return spViewFieldCollection.Count; }
        }

        public void Add(IxcCPField field)
        {
            CPField objField = field as CPField;
            // A field that is not a CPField is ignored without error; otherwise its underlying
            // SharePoint field is added.
            if (objField != null)
                spViewFieldCollection.Add(objField.GetField());
        }

        public void Add(string strField)
        {
            spViewFieldCollection.Add(strField);
        }

        public bool Exists(string name)
        {
            return spViewFieldCollection.Exists(name);
        }

        public void Delete(string strField)
        {
            spViewFieldCollection.Delete(strField);
        }

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // The public non-generic enumerator forwards to the explicitly implemented generic
            // one, which yields each field name in collection order.
            return (this as IEnumerable<string>).GetEnumerator();
        }

        #endregion

        #region IEnumerable<string> Members

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            foreach (string viewField in spViewFieldCollection)
            {
                yield return viewField;
            }
        }

        #endregion

    }
}
