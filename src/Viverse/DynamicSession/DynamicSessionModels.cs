using System;
using static CommonComponent.CallbackDefs;

namespace VRMeeting.Viverse.DynamicSession
{
    /// <summary>
    /// A booked session in a dynamic space; times are timestamps in seconds.
    /// </summary>
    [Serializable]
    public class DynamicSessionData
    {
        public long sessionStartTime;
        public long sessionEndTime;
        public bool removed;
        public string creatorAccountId;
    }

    [Serializable]
    public class DynamicSessionDataArray
    {
        public DynamicSessionData[] sessions;
    }

    /// <summary>
    /// A session being created, before it has an id.
    /// </summary>
    [Serializable]
    public class AddDynamicSessionInputModel
    {
        public string token;
        public long sessionStartTime;
        public long sessionEndTime;
    }

    [Serializable]
    public class RetrieveDynamicSessionTimePreiodInputModel
    {
        public long startTimestamp;
        public long endTimestamp;
        public string token;
    }

    [Serializable]
    public class CheckUserValidationOfCurrentDynamicSessionInputModel
    {
        public string token;
    }

    public class VrMeetingWebServiceHelperForVfbDynamicSession : VrMeetingWebServiceHelper
    {
        /// <summary>
        /// Answers {"sessions":[...]} with the sessions of the space that overlap the window.
        /// </summary>
        public void RetrieveDynamicSessionTimePeriodRequest(RetrieveDynamicSessionTimePreiodInputModel input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/dynamic-session/time-period", input, ok, err);
        }

        /// <summary>
        /// Answers the JSON string "valid" when the user may enter the space now.
        /// </summary>
        public void CheckUserValidationOfCurrentDynamicSpaceRequest(CheckUserValidationOfCurrentDynamicSessionInputModel input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/dynamic-session/user-validation", input, ok, err);
        }
    }
}
