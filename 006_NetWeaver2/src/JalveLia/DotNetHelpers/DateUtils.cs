/*
 * Converts between OLE Automation date doubles (whole days plus a fraction of a day) and their
 * calendar parts, the current local time, and Unix seconds, using DateTime.FromOADate and
 * ToOADate.
 */
using System;

namespace JalveLia.DotNetHelpers
{
    public static class DateUtils
    {
        public const int SECS_PER_DAY = 86400;
        public const int UNIX_TIME_OFFSET = 25569;

        public static void DecodeDateTime(double oa, out ushort yr, out ushort mo, out ushort dy, out ushort hr, out ushort mn, out ushort sec, out ushort msec)
        {
            DateTime d = DateTime.FromOADate(oa);

            yr = (ushort)d.Year;
            mo = (ushort)d.Month;
            dy = (ushort)d.Day;
            hr = (ushort)d.Hour;
            mn = (ushort)d.Minute;
            sec = (ushort)d.Second;
            msec = (ushort)d.Millisecond;
        }

        public static double EncodeDateTime(ushort yr, ushort mo, ushort dy, ushort hr, ushort mn, ushort sec, ushort msec)
        {
            DateTime d = new(yr, mo, dy, hr, mn, sec, msec);
            return d.ToOADate();
        }

        public static double Today()
        {
            return DateTime.Now.ToOADate();
        }

        public static double UnixToDateTime(long ut)
        {
            // Turns seconds into days and shifts them by the epoch offset. For example, 86400
            // seconds gives 1 + 25569 = 25570.
            return ut / (double)SECS_PER_DAY + UNIX_TIME_OFFSET;
        }
    }
}
