// Stand-in for Telerik.Web.UI.PagerButtonFieldType (Telerik UI for ASP.NET AJAX): the kinds of button field of a data pager.

namespace Telerik.Web.UI
{
    public enum PagerButtonFieldType
    {
        Numeric,
        FirstPrev,
        NextLast,
        Prev,
        Next,
        First,
        Last,
        FirstPrevNextLast,
    }
}
