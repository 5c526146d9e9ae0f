// Stand-in for Microsoft.SharePoint.SPBaseCollection: the untyped base of the object model's
// collections; enumerating it walks the collection's own items.
using System;
using System.Collections;

namespace Microsoft.SharePoint
{
    public abstract class SPBaseCollection : ICollection
    {
        public IEnumerator GetEnumerator()
        {
            // The typed collection re-implements IEnumerable, so this reaches its own enumerator.
            return ((IEnumerable)this).GetEnumerator();
        }

        int ICollection.Count
        {
            get
            {
                int count = 0;
                foreach (object item in (IEnumerable)this) count++;
                return count;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (object item in (IEnumerable)this) array.SetValue(item, index++);
        }

        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }
    }
}
