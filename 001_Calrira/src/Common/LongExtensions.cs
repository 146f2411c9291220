/*
 * Converts Unix epoch counts to DateTime values of Utc kind. For example, 1500 milliseconds gives
 * 1970-01-01 00:00:01.5. Values outside DateTimeOffset's range throw ArgumentOutOfRangeException.
 */
using System;

namespace Calrira.Common
{
    internal static class LongExtensions
    {
        public static DateTime FromUnixTimeMillisecondsToUtc(this long unixTimeMilliseconds)
        {
            var utcDateTime = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeMilliseconds).UtcDateTime;
            return utcDateTime;
        }

        public static DateTime FromUnixTimeSecondsToUtc(this long unixTimeSeconds)
        {
            var utcDateTime = DateTimeOffset.FromUnixTimeSeconds(unixTimeSeconds).UtcDateTime;
            return utcDateTime;
        }
    }
}
