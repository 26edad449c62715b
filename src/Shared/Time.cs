/*
 * Supplies a replaceable clock plus DateTime and TimeSpan formatting helpers. Now and the default
 * offset both read the Shift delegate, so swapping Shift moves every caller of Now and also
 * changes which instant the offset is computed for. Reset restores both delegates to the real UTC
 * clock and runs from the static constructor before first use. The string helpers build fixed
 * zero-padded numeric formats by hand. Readable and ToPretty turn an elapsed span into wording
 * such as "2 hours, 5 minutes ago".
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace SELROVIA.Shared
{
    /// <summary>
    ///     Provides a time abstraction that allows easy replacement of the
    ///     system clock.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// Public, writable delegates. Assigning null makes Now throw NullReferenceException,
        /// because Now invokes Shift without a check.
        /// </summary>
        public static Func<DateTime> Shift;
        public static Func<TimeSpan> Zone;
        public static readonly TimeSpan Second;
        public static readonly TimeSpan Day;
        public static readonly DateTime Epoch;

        /// <summary>
        ///     Gets the current time.
        /// </summary>
        public static DateTime Now
        {
            // With the default Shift this returns DateTime.UtcNow, a UTC value and not local time.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Shift(); }
        }

        /// <summary>
        ///     Gets the difference between UTC and local time.
        /// </summary>
        public static TimeSpan UtcOffset
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // Converts the current clock value to local time and asks the system time zone for
                // its offset at that moment. The result therefore follows daylight-saving changes
                // at the instant Shift reports.
                var tz = TimeZone.CurrentTimeZone;
                var local = Now.ToLocalTime();
                return tz.GetUtcOffset(local);
            }
        }

        static Time()
        {
            Second = TimeSpan.FromSeconds(1);
            Day = TimeSpan.FromDays(1);
            Epoch = new DateTime(1970, 1, 1);
            // Second, Day and Epoch are assigned before Reset. Epoch is built with Kind
            // Unspecified.
            Reset();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TimeSpan GetUtcOffset()
        {
            var tz = TimeZone.CurrentTimeZone;
            // This is the default Zone. It matches UtcOffset and is also driven by whatever Shift
            // currently returns.
            var local = Now.ToLocalTime();
            return tz.GetUtcOffset(local);
        }

        public static DateTime SetKind(this DateTime date, DateTimeKind newkind)
        {
            // The tick count is kept and only the Kind label changes, so no time-zone conversion
            // happens.
            return new DateTime(date.Ticks, newkind);
        }

        /// <summary>
        ///     Resets the Time methods to represent reality
        /// </summary>
        public static void Reset()
        {
            Shift = GetUtcNow;
            Zone = GetUtcOffset;
        }

        /// <summary>
        ///     Trims the date to the period defined by the ticks.
        /// </summary>
        /// <param name="date"> The date. </param>
        /// <param name="ticks"> The period in ticks to trim with. </param>
        public static DateTime Trim(DateTime date, long ticks)
        {
            // Subtracts the remainder so the result is rounded down to a whole multiple of the
            // period. For example, 10:15:42 trimmed by TimeSpan.TicksPerMinute gives 10:15:00.
            // Kind is kept. A ticks value of zero throws DivideByZeroException.
            return new DateTime(date.Ticks - date.Ticks % ticks, date.Kind);
        }

        public static string ToIsoString(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            // Produces "yyyy-MM-dd HH:mm:ss" with a space separator and no time-zone suffix.
            // ToFriendlyString below returns the same text.
            return year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
        }

        public static string ToFileString(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            // Compact form "yyyyMMdd_HHmmss", with no separators inside the date or the time.
            return year + month + day + "_" + hour + minute + second;
        }

        public static string To8601String(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            // Same as ToIsoString but with "T" between date and time. ToJsString returns identical
            // text, and ToJsDateString stops at the minutes.
            return year + "-" + month + "-" + day + "T" + hour + ":" + minute + ":" + second;
        }

        public static string ToJsString(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            var dd = year + "-" + month + "-" + day;
            var hh = hour + ":" + minute + ":" + second;
            return dd + "T" + hh;
        }

        public static string ToJsDateString(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            var dd = year + "-" + month + "-" + day;
            var hh = hour + ":" + minute;
            return dd + "T" + hh;
        }

        public static string ToFriendlyString(this DateTime value)
        {
            var year = value.Year.ToString("0000");
            var month = value.Month.ToString("00");
            var day = value.Day.ToString("00");
            var hour = value.Hour.ToString("00");
            var minute = value.Minute.ToString("00");
            var second = value.Second.ToString("00");
            return year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second;
        }

        public static string Readable(DateTime value)
        {
            return Readable(value, DateTime.Now);
        }

        public static string ReadableUtc(DateTime value)
        {
            return Readable(value, DateTime.UtcNow);
        }

        public static string Readable(DateTime value, DateTime now)
        {
            // The period is positive when value lies in the past. Either argument may be local or
            // UTC, but both must use the same convention, which is why Readable and ReadableUtc
            // pick a matching "now".
            var period = now - value;

            if (period > TimeSpan.FromDays(7))
                return value.ToPretty();

            // This branch also catches every future value, because its period is negative.
            if (period <= TimeSpan.FromSeconds(5))
                return "Few seconds ago";

            // Only the day-of-month is compared. Within the seven-day window that means the same
            // calendar date. For example, an event 3 hours earlier on the same date reads "3 hours
            // ago", and one 8 hours earlier reads "HH:mm:ss". An earlier date uses the current
            // culture's weekday name.
            if (value.Day == now.Day)
            {
                if (period <= TimeSpan.FromHours(6))
                    return period.ToPretty() + " ago";
                return value.ToString("HH:mm:ss");
            }
            return value.ToString("dddd, HH:mm:ss");
        }

        public static string ToPretty(this TimeSpan value)
        {
            // Works on the absolute span, and the sign is only used for the " ago" suffix at the
            // end.
            var p = TimeSpan.FromMilliseconds(Math.Abs(value.TotalMilliseconds));

            if (p.TotalSeconds < 5)
                return "Just now";

            var output = "";

            var days = (int) p.TotalDays;
            if (days >= 1)
            {
                output = days + " day" + (days > 1 ? "s" : String.Empty);
                p = p.Add(TimeSpan.FromDays(-1 * days));
            }

            var hours = (int) p.TotalHours;
            if (hours >= 1)
            {
                if (days >= 1)
                    output += ", ";
                output += hours + " hour" + (hours > 1 ? "s" : String.Empty);
                p = p.Add(TimeSpan.FromHours(-1 * hours));
            }

            var minutes = (int) p.TotalMinutes;
            if (minutes >= 1)
            {
                if (hours >= 1 || days >= 1)
                    output += ", ";
                output += minutes + " minute" + (minutes > 1 ? "s" : String.Empty);
            }

            var seconds = (int) p.TotalSeconds;
            // Seconds are shown only when the minutes part is zero, so 2 minutes 30 seconds gives
            // "2 minutes". One hour and 30 seconds gives "1 hour, 30 seconds".
            if (seconds >= 1 && minutes == 0)
            {
                if (minutes >= 1 || hours >= 1 || days >= 1)
                    output += ", ";
                output += seconds + " second" + (seconds > 1 ? "s" : String.Empty);
            }

            // Only negative spans reach this point, because a zero span already returned "Just
            // now".
            if (value <= TimeSpan.Zero)
                output += " ago";

            return output;
        }

        public static string ToReadable(this TimeSpan value)
        {
            // Same breakdown as ToPretty, but with no "Just now" threshold and no " ago" suffix. A
            // span under one second yields an empty string.
            var p = TimeSpan.FromMilliseconds(Math.Abs(value.TotalMilliseconds));

            var output = "";

            var days = (int) p.TotalDays;
            if (days >= 1)
            {
                output = days + " day" + (days > 1 ? "s" : String.Empty);
                p = p.Add(TimeSpan.FromDays(-1 * days));
            }

            var hours = (int) p.TotalHours;
            if (hours >= 1)
            {
                if (days >= 1)
                    output += ", ";
                output += hours + " hour" + (hours > 1 ? "s" : String.Empty);
                p = p.Add(TimeSpan.FromHours(-1 * hours));
            }

            var minutes = (int) p.TotalMinutes;
            if (minutes >= 1)
            {
                if (hours >= 1 || days >= 1)
                    output += ", ";
                output += minutes + " minute" + (minutes > 1 ? "s" : String.Empty);
            }

            var seconds = (int) p.TotalSeconds;
            if (seconds >= 1 && minutes == 0)
            {
                if (minutes >= 1 || hours >= 1 || days >= 1)
                    output += ", ";
                output += seconds + " second" + (seconds > 1 ? "s" : String.Empty);
            }
            return output;
        }

        public static string ToPretty(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static bool IsNowValid(this DateTime value)
        {
            // Accepts years 2020 through 2030 inclusive. Month and day are not checked.
            if (value.Year < 2020)
                return false;
            if (value.Year > 2030)
                return false;
            return true;
        }

        public static DateTime StartOfWeek(this DateTime dt)
        {
            return StartOfWeek(dt, DayOfWeek.Monday);
        }

        public static string GetShortDayOfWeek(this DateTime value)
        {
            switch (value.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "Mon";
                case DayOfWeek.Tuesday:
                    return "Tue";
                case DayOfWeek.Thursday:
                    return "Thu";
                case DayOfWeek.Wednesday:
                    return "Wed";
                case DayOfWeek.Friday:
                    return "Fri";
                case DayOfWeek.Saturday:
                    return "Sat";
                case DayOfWeek.Sunday:
                    return "Sun";
                default:
                    return "";
            }
        }

        public static string GetShortMonth(this DateTime value)
        {
            switch (value.Month)
            {
                case 1:
                    return "Jan";
                case 2:
                    return "Feb";
                case 3:
                    return "Mar";
                case 4:
                    return "Apr";
                case 5:
                    return "May";
                case 6:
                    return "Jun";
                case 7:
                    return "Jul";
                case 8:
                    return "Aug";
                case 9:
                    return "Sep";
                case 10:
                    return "Oct";
                case 11:
                    return "Nov";
                case 12:
                    return "Dec";
                default:
                    return "Ups";
            }
        }

        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Counts the days back to the start day, wrapping with modulo 7. With Monday as the
            // start, Sunday gives (7 + (0 − 1)) % 7 = 6 and Wednesday gives 2. The result is at
            // midnight, because Date drops the time of day.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.Date.AddDays(-diff);
        }
    }
}
