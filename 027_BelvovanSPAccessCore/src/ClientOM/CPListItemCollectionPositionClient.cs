/*
 * Wraps a CSOM ListItemCollectionPosition so paging state can pass through
 * IxcCPListItemCollectionPosition; CPQueryClient unwraps it with GetListItemCollectionPosition and
 * hands that same instance to its CamlQuery.
 */
namespace Belvovan.SPAccessCore.ClientOM
{
    using Belvovan.SPObjects;

    using Microsoft.SharePoint.Client;

    public class CPListItemCollectionPositionClient : IxcCPListItemCollectionPosition
    {
        private readonly ListItemCollectionPosition listItemCollectionPosition;

        public CPListItemCollectionPositionClient(ListItemCollectionPosition listItemCollectionPosition)
        {
            this.listItemCollectionPosition = listItemCollectionPosition;
        }

        public string PagingInfo
        {
            get
            {
                return this.listItemCollectionPosition.PagingInfo;
            }

            set
            {
                // Writes straight to the wrapped position, so a query already holding it sees the
                // new paging text.
                this.listItemCollectionPosition.PagingInfo = value;
            }
        }

        public ListItemCollectionPosition GetListItemCollectionPosition()
        {
            return this.listItemCollectionPosition;
        }
    }
}
