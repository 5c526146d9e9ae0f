// Stand-in for Microsoft.SharePoint.SPRecycleBinItemCollection: a web's recycle bin, holding the items
// and lists recycled in the web (in memory); DeleteAll empties it.
namespace Microsoft.SharePoint
{
    public class SPRecycleBinItemCollection
    {
        internal SPRecycleBinItemCollection()
        {
        }

        public void DeleteAll()
        {
            items.Clear();
        }

        internal void Add(SPRecycleBinItem item)
        {
            items.Add(item);
        }

        private readonly System.Collections.Generic.List<SPRecycleBinItem> items = new System.Collections.Generic.List<SPRecycleBinItem>();

        public int Count { get { return items.Count; } }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
