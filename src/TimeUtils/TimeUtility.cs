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

        public static long GetCurTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
