// Stand-in for Microsoft.SharePoint.Utilities.DateOptions: date and time display choices of a locale
// and calendar; GetHoursString gives the 24 hour labels for a work-day hour picker.
using System.Globalization;

namespace Microsoft.SharePoint.Utilities
{
    public class DateOptions
    {
        private readonly CultureInfo culture;

        public DateOptions(string lcid, SPCalendarType calendarType, string workWeek, string firstDayOfWeek, string firstWeekOfYear, string timeZone, string hijriAdjustment)
        {
            int id;
            culture = int.TryParse(lcid, out id) ? SPRegionalSettings.Culture((uint)id) : CultureInfo.InvariantCulture;
        }

        /// <summary>Hour labels from midnight: "13:00" when time24, else "1 PM" in the locale's designators.</summary>
        public string[] GetHoursString(bool time24, bool leadingZero)
        {
            string[] hours = new string[24];
            string am = culture.DateTimeFormat.AMDesignator;
            string pm = culture.DateTimeFormat.PMDesignator;
            if (am.Length == 0) am = "AM";
            if (pm.Length == 0) pm = "PM";
            for (int h = 0; h < 24; h++)
            {
                if (time24)
                    hours[h] = (leadingZero ? h.ToString("00") : h.ToString()) + ":00";
                else
                    hours[h] = (h % 12 == 0 ? 12 : h % 12) + " " + (h < 12 ? am : pm);
            }
            return hours;
        }
    }
}
