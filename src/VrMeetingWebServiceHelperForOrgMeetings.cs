using System;
using static CommonComponent.CallbackDefs;

namespace VRMeeting
{
    /// <summary>
    /// The field names are the keys of the posted JSON, so renaming one changes the request.
    /// </summary>
    [Serializable]
    public class RetrieveOrgMeetingsByOrgTypeInputData
    {
        public string orgId;
        public string orgMeetingType;
    }

    [Serializable]
    public class RetrieveMultipleOrgMeetingsInputData
    {
        public string[] orgIds;
    }

    [Serializable]
    public class RetrieveAllOrgMeetingsInputData
    {
        public string orgId;
    }

    [Serializable]
    public class RetrieveOrgMeetingTypeByRoomTokenInputData
    {
        public string roomToken;
    }

    [Serializable]
    public class RetrieveUserValidationInOrgMeetingInputData
    {
        public string roomToken;
    }

    [Serializable]
    public class RetrieveMeetingRoomLockStatusInputData
    {
        public string roomToken;
    }

    [Serializable]
    public class SetUserSelectedOrgAndContainerInputData
    {
        public string orgId;
        public string containerToken;
    }

    /// <summary>
    /// The meetings of orgs; the three meeting requests answer {"meetings":[...]}.
    /// </summary>
    public class VrMeetingWebServiceHelperForCustomScene : VrMeetingWebServiceHelper
    {
        public void RetrieveOrgMeetingsByOrgTypeRequest(RetrieveOrgMeetingsByOrgTypeInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/org/meetings/by-type", input, ok, err);
        }

        public void RetrieveMultipleOrgMeetingsRequest(RetrieveMultipleOrgMeetingsInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/org/meetings/multiple", input, ok, err);
        }

        public void RetrieveAllOrgMeetingsRequest(RetrieveAllOrgMeetingsInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/org/meetings/all", input, ok, err);
        }

        /// <summary>
        /// Answers one meeting with its type.
        /// </summary>
        public void RetrieveOrgMeetingTypeByRoomTokenRequest(RetrieveOrgMeetingTypeByRoomTokenInputData input, StringDelegate ok, StringDelegate err)
        {
            // Unlike the three requests above, ok gets one meeting object, not a meetings list.
            PostRequest("/api/org/meeting-type", input, ok, err);
        }

        /// <summary>
        /// Answers the JSON string "valid" when the user belongs to the meeting's org.
        /// </summary>
        public void RetrieveUserValidationInOrgMeeting(RetrieveUserValidationInOrgMeetingInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/org/user-validation", input, ok, err);
        }
    }

    /// <summary>
    /// A separate subclass per feature; every request goes through the inherited PostRequest.
    /// </summary>
    public class VrMeetingWebServiceHelperForLockStatus : VrMeetingWebServiceHelper
    {
        /// <summary>
        /// Answers the JSON string "lock" for a locked room.
        /// </summary>
        public void RetrieveMeetingRoomLockStatusRequest(RetrieveMeetingRoomLockStatusInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/room/lock-status", input, ok, err);
        }
    }

    public class VrMeetingWebServiceHelperForVfbUserSelectedOrg : VrMeetingWebServiceHelper
    {
        public void SetUserSelectedOrgAndContainerRequest(SetUserSelectedOrgAndContainerInputData input, StringDelegate ok, StringDelegate err)
        {
            PostRequest("/api/user/selected-org", input, ok, err);
        }
    }
}
