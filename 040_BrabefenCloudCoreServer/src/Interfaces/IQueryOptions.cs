/*
 * Query options: Where, Select and OrderBy filter expressions plus Skip and Top paging counts.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IQueryOptions
    {
        IFilterExpression OrderBy { get; set; }
        int Skip { get; set; }
        int Top { get; set; }
        IFilterExpression Where { get; set; }
        IFilterExpression Select { get; set; }
    }
}
