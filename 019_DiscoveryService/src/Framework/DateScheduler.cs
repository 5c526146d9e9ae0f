using System;
using System.Collections.Generic;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Works out when discovery runs next from a base date and an offset (minutes past the hour,
    /// a time of day, or a day count plus a time of day), as the run settings give them.
    /// </summary>
    public static class DateScheduler
    {
        // GetWeeks' last answer and the date it was given: the "by day" callers pass one of these
        // Sundays as lastTime, and only the given date tells whether that month's run has passed.
        [ThreadStatic] private static List<DateTime> askedWeeks;
        [ThreadStatic] private static DateTime askedDate;

        /// <summary>
        /// Hourly: the next hh:mm after lastTime, offset being the minutes.
        /// Daily: the day after lastTime at the offset's time (callers step lastTime back a day
        /// when today's run is still to come).
        /// Weekly: the offset's days counted from the Sunday that starts lastTime's week (Monday
        /// 1 .. Sunday 7), plus its time; a week later if that is not after lastTime.
        /// DayOfMonth: the offset's days counted from the day before the first of lastTime's
        /// month, plus its time; a month later if that is not after lastTime. When lastTime is one
        /// of the Sundays GetWeeks just gave (the monthly "by day" run), the offset's days count
        /// from that Sunday instead (Monday 1 .. Sunday 7); if that is not after the date GetWeeks
        /// was given, the same week of the next month.
        /// Any other mode: lastTime plus the offset.
        /// </summary>
        public static DateTime CalculateNextTriggerTime(DateTime lastTime, TimeSpan offset, ScheduleMode mode)
        {
            DateTime next;
            switch (mode)
            {
                case ScheduleMode.Hourly:
                    next = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, lastTime.Hour, 0, 0).Add(offset);
                    if (next <= lastTime)
                        next = next.AddHours(1);
                    break;
                case ScheduleMode.Daily:
                    next = lastTime.Date.AddDays(1).Add(offset);
                    break;
                case ScheduleMode.Weekly:
                    next = lastTime.Date.AddDays(-(int)lastTime.DayOfWeek).Add(offset);
                    if (next <= lastTime)
                        next = next.AddDays(7);
                    break;
                case ScheduleMode.DayOfMonth:
                    int week = askedWeeks == null ? -1 : askedWeeks.IndexOf(lastTime);
                    askedWeeks = null;
                    if (week >= 0)
                    {
                        next = lastTime.Add(offset);
                        if (next <= askedDate)
                        {
                            List<DateTime> following = Weeks(new DateTime(askedDate.Year, askedDate.Month, 1).AddMonths(1));
                            next = following[Math.Min(week, following.Count - 1)].Add(offset);
                        }
                        break;
                    }
                    next = MonthDay(lastTime, offset);
                    if (next <= lastTime)
                        next = MonthDay(new DateTime(lastTime.Year, lastTime.Month, 1).AddMonths(1), offset);
                    break;
                default:
                    next = lastTime.Add(offset);
                    break;
            }
            return next;
        }

        public static int DaysInMonth(DateTime date)
        {
            return DateTime.DaysInMonth(date.Year, date.Month);
        }

        /// <summary>
        /// The Sundays (at midnight) that start the weeks whose Monday falls in date's month: four
        /// or five of them. Adding a day number (Monday 1 .. Sunday 7) to the n-th gives that day
        /// of the n-th week.
        /// </summary>
        public static List<DateTime> GetWeeks(DateTime date)
        {
            askedDate = date;
            askedWeeks = Weeks(date);
            return new List<DateTime>(askedWeeks);
        }

        private static List<DateTime> Weeks(DateTime date)
        {
            List<DateTime> weeks = new List<DateTime>();
            DateTime first = new DateTime(date.Year, date.Month, 1);
            DateTime monday = first.AddDays(((int)DayOfWeek.Monday - (int)first.DayOfWeek + 7) % 7);
            for (; monday.Month == date.Month; monday = monday.AddDays(7))
            {
                weeks.Add(monday.AddDays(-1));
            }
            return weeks;
        }

        private static DateTime MonthDay(DateTime inMonth, TimeSpan offset)
        {
            int day = Math.Min(offset.Days, DaysInMonth(inMonth));
            return new DateTime(inMonth.Year, inMonth.Month, 1).AddDays(day - 1).Add(offset - TimeSpan.FromDays(offset.Days));
        }
    }
}
