// Stand-in for Telerik.Web.UI.GridKnownFunction (Telerik UI for ASP.NET AJAX): the filter functions of a grid column.
namespace Telerik.Web.UI
{
    public enum GridKnownFunction
    {
        NoFilter,
        Contains,
        DoesNotContain,
        StartsWith,
        EndsWith,
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
        Between,
        NotBetween,
        IsEmpty,
        NotIsEmpty,
        IsNull,
        NotIsNull,
        Custom,
    }
}
