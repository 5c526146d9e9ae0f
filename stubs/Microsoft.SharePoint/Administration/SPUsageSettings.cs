// Stand-in for Microsoft.SharePoint.Administration.SPUsageSettings: whether and when the farm
// processes its usage logs each day.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPUsageSettings
    {
        internal SPUsageSettings()
        {
            UsageProcessingEnabled = true;
            ProcessingStartTime = DateTime.Today.AddHours(1);
            ProcessingEndTime = DateTime.Today.AddHours(3);
        }

        public bool UsageProcessingEnabled { get; set; }
        public DateTime ProcessingStartTime { get; private set; }
        public DateTime ProcessingEndTime { get; private set; }

        public void SetProcessingInterval(int startHour, int startMinute, int endHour, int endMinute)
        {
            ProcessingStartTime = DateTime.Today.AddHours(startHour).AddMinutes(startMinute);
            ProcessingEndTime = DateTime.Today.AddHours(endHour).AddMinutes(endMinute);
        }

        /// <summary>The settings are the farm's own object, so changes stand once made.</summary>
        public void Update()
        {
        }
    }
}
