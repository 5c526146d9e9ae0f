// Stand-in for Microsoft.SharePoint.SPTimeZone: a time zone a web can be set to, numbered by ID, over
// the machine's own time zones (SPRegionalSettings.GlobalTimeZones).
using System;

namespace Microsoft.SharePoint
{
    public class SPTimeZone
    {
        private int id;
        private TimeZoneInfo zone;

        internal SPTimeZone(int id)
        {
            ID = (ushort)id;
        }

        /// <summary>Setting the ID moves the web to that zone of the global list.</summary>
        public ushort ID
        {
            get { return (ushort)id; }
            set
            {
                id = value;
                zone = SPRegionalSettings.FindZone(value);
            }
        }

        public string Description { get { return zone.DisplayName; } }

        public DateTime UTCToLocalTime(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), zone);
        }

        public DateTime LocalTimeToUTC(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), zone);
        }
    }
}
