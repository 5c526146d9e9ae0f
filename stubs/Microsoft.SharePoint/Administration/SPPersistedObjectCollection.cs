// Stand-in for Microsoft.SharePoint.Administration.SPPersistedObjectCollection<T>: the base of the
// farm's collections of persisted objects; the derived collection enumerates them.
namespace Microsoft.SharePoint.Administration
{
    public abstract class SPPersistedObjectCollection<T> where T : SPPersistedObject
    {
        public int Count
        {
            get
            {
                int count = 0;
                foreach (object item in (System.Collections.IEnumerable)this) count++;
                return count;
            }
        }
    }
}
