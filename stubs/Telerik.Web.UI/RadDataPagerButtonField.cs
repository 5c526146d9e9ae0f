// Stand-in for Telerik.Web.UI.RadDataPagerButtonField (Telerik UI for ASP.NET AJAX): one button field of a data pager: a row of page buttons.

namespace Telerik.Web.UI
{
    public class RadDataPagerButtonField
    {
        public PagerButtonFieldType FieldType { get; set; }
        public int PageButtonCount { get; set; } = 10;
    }
}
