// Stand-in for Microsoft.SharePoint.SPListItemVersionCollection: the versions of an item. The farm
// keeps no history, so a saved item has its current version only.
namespace Microsoft.SharePoint
{
    public class SPListItemVersionCollection
    {
        private readonly SPListItem item;

        internal SPListItemVersionCollection(SPListItem item)
        {
            this.item = item;
        }

        public int Count { get { return item.ID == 0 ? 0 : 1; } }
    }
}
