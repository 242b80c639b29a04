using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public class CalendarItemTimes
    {
        public CalendarItemTimes(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end in local time, clipped to the local range; null when the item
        /// ends before the range starts or starts after it ends.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var start = ToLocalTime(item.Start, timeZone);
            var end = ToLocalTime(item.End, timeZone);
            if (end <= from || start >= to)
            {
                return null;
            }
            return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
        }

        /// <summary>
        /// A time is read in the zone Graph gives with it when this system knows that zone, else in
        /// the mailbox's zone.
        /// </summary>
        private static DateTime ToLocalTime(DateTimeTimeZone time, TimeZoneInfo mailboxTimeZone)
        {
            var zone = time.TimeZone != null && TimeZoneInfo.TryFindSystemTimeZoneById(time.TimeZone, out var own) ? own : mailboxTimeZone;
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), zone, TimeZoneInfo.Local);
        }
    }
}
