// Stand-in for Microsoft.SharePoint.Administration.SPHourlySchedule: every hour, at a minute between
// BeginMinute and EndMinute.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPHourlySchedule : SPSchedule
    {
        public SPHourlySchedule()
        {
            EndMinute = 59;
        }

        public int BeginMinute { get; set; }
        public int EndMinute { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            DateTime next = datum.Date.AddHours(datum.Hour).AddMinutes(BeginMinute);
            return next < datum ? next.AddHours(1) : next;
        }

        public override string ToString()
        {
            return string.Format("hourly between {0} and {1}", BeginMinute, EndMinute);
        }
    }
}
