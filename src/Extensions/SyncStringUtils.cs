namespace VRMeeting.Extensions
{
    public static class SyncStringUtils
    {
        /// <summary>
        /// Masks an id for logs: only its first three characters stay.
        /// </summary>
        public static string GetHideString(string inString)
        {
            if (string.IsNullOrEmpty(inString) || inString.Length <= 3)
            {
                return inString;
            }
            return inString.Substring(0, 3) + new string('*', inString.Length - 3);
        }
    }
}

namespace CommonComponent
{
    /// <summary>
    /// VRMeeting.Extensions.SyncStringUtils where that namespace is not imported.
    /// </summary>
    public static class SyncStringUtils
    {
        public static string GetHideString(string inString)
        {
            return VRMeeting.Extensions.SyncStringUtils.GetHideString(inString);
        }
    }
}
