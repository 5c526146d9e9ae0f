// Stand-in for Microsoft.SharePoint.SPRecycleBinItemCollection: a web's recycle bin. The stand-in
// deletes items outright, so the bin holds nothing and DeleteAll empties it.
namespace Microsoft.SharePoint
{
    public class SPRecycleBinItemCollection
    {
        internal SPRecycleBinItemCollection()
        {
        }

        public void DeleteAll()
        {
        }

        private readonly System.Collections.Generic.List<SPRecycleBinItem> items = new System.Collections.Generic.List<SPRecycleBinItem>();

        public int Count { get { return items.Count; } }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
