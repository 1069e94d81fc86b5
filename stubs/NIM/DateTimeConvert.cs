// Stand-in for NimUtility (not served by any package registry): only the members this project uses.
using System;

namespace NimUtility
{
    public static class DateTimeConvert
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, the unit of NIMIMMessage.TimeStamp.
        /// </summary>
        public static long ToTimetag(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }
    }
}
