// Stand-in for Microsoft.SharePoint.SPRegionalSettings: a web's locale, sort order, time zone, calendar
// and work week. Defaults come from the locale's .NET culture; time zones are the machine's, numbered
// from 1 in the order TimeZoneInfo lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPRegionalSettings
    {
        private static List<TimeZoneInfo> machineZones;
        private uint localeId;

        internal SPRegionalSettings(uint localeId)
        {
            LocaleId = localeId;
            TimeZone = new SPTimeZone(IdOf(TimeZoneInfo.Local));
            Collation = (short)GetDefaultCollation((int)localeId);
            CalendarType = (short)GetDefaultCalendarType((int)localeId);
            Time24 = GetDefaultTime24(localeId);
            // Monday to Friday: bits from Sunday (64) down to Saturday (1).
            WorkDays = 62;
            WorkDayStartHour = 480;
            WorkDayEndHour = 1020;
        }

        public uint LocaleId
        {
            get { return localeId; }
            set
            {
                localeId = value;
                CultureInfo culture = Culture(value);
                FirstDayOfWeek = (uint)culture.DateTimeFormat.FirstDayOfWeek;
                FirstWeekOfYear = (short)culture.DateTimeFormat.CalendarWeekRule;
            }
        }

        public short Collation { get; set; }
        public uint CollationLCID { get { return LocaleId; } }
        public SPTimeZone TimeZone { get; private set; }
        public bool Time24 { get; set; }
        public short CalendarType { get; set; }
        public short AlternateCalendarType { get; set; }
        public short AdjustHijriDays { get; set; }
        public short WorkDays { get; set; }
        public uint FirstDayOfWeek { get; set; }
        public short FirstWeekOfYear { get; set; }
        /// <summary>Minutes after midnight.</summary>
        public short WorkDayStartHour { get; set; }
        /// <summary>Minutes after midnight.</summary>
        public short WorkDayEndHour { get; set; }

        public SPTimeZoneCollection TimeZones { get { return GlobalTimeZones; } }

        public static SPTimeZoneCollection GlobalTimeZones
        {
            get { return new SPTimeZoneCollection(Zones().Select((z, i) => new SPTimeZone(i + 1)).ToList()); }
        }

        /// <summary>Gregorian (1) unless the locale's culture uses another calendar by default.</summary>
        public int GetDefaultCalendarType(int localeId)
        {
            Calendar calendar = Culture((uint)localeId).Calendar;
            return calendar is GregorianCalendar ? (int)SPCalendarType.Gregorian : (int)SPCalendarType.None;
        }

        /// <summary>The sort order of a locale: its culture's sort LCID.</summary>
        public int GetDefaultCollation(int localeId)
        {
            return Culture((uint)localeId).CompareInfo.LCID;
        }

        /// <summary>True when the locale writes times without AM/PM.</summary>
        public bool GetDefaultTime24(uint localeId)
        {
            return Culture(localeId).DateTimeFormat.ShortTimePattern.IndexOf('H') >= 0;
        }

        internal static TimeZoneInfo FindZone(int id)
        {
            List<TimeZoneInfo> zones = Zones();
            if (id < 1 || id > zones.Count) throw new ArgumentOutOfRangeException("id", "Time zone " + id + " does not exist.");
            return zones[id - 1];
        }

        private static int IdOf(TimeZoneInfo zone)
        {
            int index = Zones().FindIndex(z => z.Id == zone.Id);
            return index < 0 ? 1 : index + 1;
        }

        private static List<TimeZoneInfo> Zones()
        {
            if (machineZones == null)
            {
                List<TimeZoneInfo> zones = TimeZoneInfo.GetSystemTimeZones().ToList();
                if (zones.Count == 0) zones.Add(TimeZoneInfo.Utc);
                machineZones = zones;
            }
            return machineZones;
        }

        internal static CultureInfo Culture(uint localeId)
        {
            try
            {
                return CultureInfo.GetCultureInfo((int)localeId);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        /// <summary>The locales a web can use: the specific cultures .NET knows, by name.</summary>
        public SPLocaleCollection Locales
        {
            get
            {
                return new SPLocaleCollection(CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                    .OrderBy(c => c.DisplayName)
                    .Select(c => new SPLocale((uint)c.LCID, c.DisplayName)));
            }
        }
    }
}
