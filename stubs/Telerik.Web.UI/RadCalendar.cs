// Stand-in for Telerik.Web.UI.RadCalendar (Telerik UI for ASP.NET AJAX): the calendar of a date picker and its display settings.

namespace Telerik.Web.UI
{
    public class RadCalendar
    {
        public bool ShowRowHeaders { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowOtherMonthsDays { get; set; } = true;
        public bool EnableMultiSelect { get; set; }
        public System.DayOfWeek FirstDayOfWeek { get; set; }
    }
}
