// Stand-in for Microsoft.SharePoint.Administration.SPMinuteSchedule: every Interval minutes, at a
// second between BeginSecond and EndSecond.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPMinuteSchedule : SPSchedule
    {
        public SPMinuteSchedule()
        {
            Interval = 1;
            EndSecond = 59;
        }

        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }
        public int Interval { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            int interval = Math.Max(1, Interval);
            DateTime next = datum.Date.AddMinutes((int)(datum.TimeOfDay.TotalMinutes / interval) * interval).AddSeconds(BeginSecond);
            while (next < datum) next = next.AddMinutes(interval);
            return next;
        }

        public override string ToString()
        {
            return string.Format("every {0} minutes between {1} and {2}", Interval, BeginSecond, EndSecond);
        }
    }
}
