// Stand-in for Microsoft.SharePoint.Administration.SPSchedule: when a timer job runs.
using System;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPSchedule
    {
        /// <summary>The first time at or after the given time when the job is due.</summary>
        public abstract DateTime NextOccurrence(DateTime datum);
    }
}
