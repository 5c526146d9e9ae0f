// Stand-in for Microsoft.SharePoint.SPListItemInfo: the id of a list item with unique permissions.

namespace Microsoft.SharePoint
{
    public class SPListItemInfo
    {
        internal SPListItemInfo(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }
}
