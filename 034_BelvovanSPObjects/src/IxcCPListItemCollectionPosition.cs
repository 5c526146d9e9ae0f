/*
 * Paging marker stored as a string in PagingInfo. An item collection exposes one and a query
 * accepts one, so a position read from results can be set on a query.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPListItemCollectionPosition
    {
        string PagingInfo { get; set; }
    }
}
