// Stands in for Microsoft.SharePoint.Client.RegionalSettings of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class RegionalSettings : ClientObject
    {
        public uint LocaleId { get { return Get<uint>(); } }
        public bool Time24 { get { return Get<bool>(); } }
        public short WorkDays { get { return Get<short>(); } }
        public short WorkDayStartHour { get { return Get<short>(); } }
        public short WorkDayEndHour { get { return Get<short>(); } }
        public short FirstDayOfWeek { get { return Get<short>(); } }
        public short FirstWeekOfYear { get { return Get<short>(); } }
        public short CalendarType { get { return Get<short>(); } }
        public short AlternateCalendarType { get { return Get<short>(); } }
        public short Collation { get { return Get<short>(); } }
        public uint CollationLCID { get { return Get<uint>(); } }
        public TimeZone TimeZone { get { return Child<TimeZone>("TimeZone"); } }
        public TimeZoneCollection TimeZones { get { return Child<TimeZoneCollection>("TimeZones"); } }
    }
}
