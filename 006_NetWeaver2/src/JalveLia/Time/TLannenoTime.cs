/*
 * Converts the current UTC time and compact 12-digit time strings to and from Unix seconds held in
 * a uint, passing through the OLE Automation date doubles of DateUtils.
 */
using System;
using JalveLia.DotNetHelpers;

namespace JalveLia.Time
{
    internal class TLannenoTime
    {
        public static uint LannenoNowUnix()
        {
            // UNIX_TIME_OFFSET (25569) is the OLE date of the Unix epoch, so days since then times
            // SECS_PER_DAY gives Unix seconds.
            uint result = (uint)Convert.ToInt32(System.Math.Truncate((LannenoNowUTC() - DateUtils.UNIX_TIME_OFFSET) * DateUtils.SECS_PER_DAY));
            return result;
        }

        public static double LannenoNowUTC()
        {
            return DateTime.UtcNow.ToOADate();
        }

        public static uint TightStrToTime(string s)
        {
            double d;
            // Characters 0-3 are the year, 4-5 the month, 6-7 the day, 8-9 the hour and 10-11 the
            // minute, with seconds set to zero. Any failure, such as a string shorter than 12
            // characters or an invalid month, falls back to the current UTC time.
            try
            {
                int yr = SysUtils.StrToInt(s.Substring(0, 4));
                int mo = SysUtils.StrToInt(s.Substring(4, 2));
                int dd = SysUtils.StrToInt(s.Substring(6, 2));
                int hr = SysUtils.StrToInt(s.Substring(8, 2));
                int mn = SysUtils.StrToInt(s.Substring(10, 2));
                d = DateUtils.EncodeDateTime((ushort)yr, (ushort)mo, (ushort)dd, (ushort)hr, (ushort)mn, 0, 0);
            }
            catch (Exception E)
            {
                d = LannenoNowUTC();
                System.Diagnostics.Debug.WriteLine(E.Message);
            }

            uint result = (uint)Convert.ToInt32(System.Math.Truncate((d - DateUtils.UNIX_TIME_OFFSET) * DateUtils.SECS_PER_DAY));
            return result;
        }

        public static string TimeToTightStr(uint t)
        {
            string result = null;
            double d = DateUtils.UnixToDateTime(t);

            SysUtils.DateTimeToString(ref result, "yyyymmddhhmm", d);

            // The result of the unshown SysUtils formatting call gets "UTC" appended.
            return result + "UTC";
        }
    }
}
