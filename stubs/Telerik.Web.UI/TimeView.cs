// Stand-in for Telerik.Web.UI.TimeView (Telerik UI for ASP.NET AJAX): the list of times a time picker offers.
using System;

namespace Telerik.Web.UI
{
    public class TimeView
    {
        public int Columns { get; set; } = 3;
        public TimeSpan Interval { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; } = TimeSpan.FromHours(24);
        public bool ShowHeader { get; set; } = true;
        public string TimeFormat { get; set; }
    }
}
