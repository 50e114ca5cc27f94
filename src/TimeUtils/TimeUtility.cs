using System;

namespace VRMeeting.TimeUtils
{
    /// <summary>
    /// Timestamps are Unix time in seconds.
    /// </summary>
    public static class TimeUtility
    {
        public static long DateTimeToTimestamp(DateTime inDateTime)
        {
            return new DateTimeOffset(inDateTime).ToUnixTimeSeconds();
        }

        /// <summary>
        /// The UTC time of a timestamp.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp(long inTimestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(inTimestamp).UtcDateTime;
        }

        public static long GetCurTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
