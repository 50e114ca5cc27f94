/*
 * Event payloads for the dynamic session panels. Show events carry where to place a panel
 * (position and euler rotation) and the data to fill it, hide events carry nothing, and a query
 * and return pair asks whether the user is a guest allowed back to the container. Every field is
 * readonly and set once in the constructor. Lists and models are stored by reference, so a
 * receiver that changes them changes the sender's objects as well.
 */
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.Viverse.DynamicSession;

namespace VRMeeting.Viverse.VFB.Events
{
    public class VfbShowCreateSessionUiEvent
    {
        public readonly Vector3 pos;
        public readonly Vector3 rot;
        public readonly AddDynamicSessionInputModel data;
        public readonly bool isCreateOrUpdateFailedBack;

        public VfbShowCreateSessionUiEvent(Vector3 inPos, Vector3 inRot, AddDynamicSessionInputModel inData, bool inIsCreateOrUpdateFailedBack)
        {
            pos = inPos;
            rot = inRot;
            data = inData;
            isCreateOrUpdateFailedBack = inIsCreateOrUpdateFailedBack;
        }
    }

    /// <summary>
    /// The fields match the edit overload of VfbUiHandler.ShowDynamicSessionUi, which takes the
    /// same position, rotation, session data and email list.
    /// </summary>
    public class VfbShowEditSessionUiEvent
    {
        public readonly Vector3 pos;
        public readonly Vector3 rot;
        public readonly DynamicSessionData data;
        public readonly List<string> emails;

        public VfbShowEditSessionUiEvent(Vector3 inPos, Vector3 inRot, DynamicSessionData inData, List<string> inEmails)
        {
            pos = inPos;
            rot = inRot;
            data = inData;
            emails = inEmails;
        }
    }

    /// <summary>
    /// Carries the same eight values, in the same order, as the parameters of
    /// VfbUiHandler.ShowInviteParticipantUi.
    /// </summary>
    public class VfbShowInviteParticipantUiEvent
    {
        public readonly string orgId;
        public readonly string spaceId;
        public readonly string spaceName;
        public readonly AddDynamicSessionInputModel addDynamicSessionInputData;
        public readonly string editingSessionId;
        public readonly bool needToSendReminderEmail;
        public readonly Vector3 pos;
        public readonly Vector3 rot;

        public VfbShowInviteParticipantUiEvent(string inOrgId, string inSpaceId, string inSpaceName, AddDynamicSessionInputModel inAddDynamicSessionInputData,
            string inEditingSessionId, bool inNeedToSendReminderEmail, Vector3 inPos, Vector3 inRot)
        {
            orgId = inOrgId;
            spaceId = inSpaceId;
            spaceName = inSpaceName;
            addDynamicSessionInputData = inAddDynamicSessionInputData;
            editingSessionId = inEditingSessionId;
            needToSendReminderEmail = inNeedToSendReminderEmail;
            pos = inPos;
            rot = inRot;
        }
    }

    /// <summary>
    /// Matches the parameters of VfbUiHandler.ShowDynamicSessionInfoUi one for one.
    /// </summary>
    public class VfbShowDynamicSessionInfoUiEvent
    {
        public readonly Vector3 pos;
        public readonly Vector3 rot;
        public readonly List<DynamicSessionData> sessionDatas;
        public readonly string roomId;
        public readonly string spaceName;
        public readonly string customSceneName;

        public VfbShowDynamicSessionInfoUiEvent(Vector3 inPos, Vector3 inRot, List<DynamicSessionData> inSessionDatas, string inRoomId, string inSpaceName, string inCustomSceneName)
        {
            pos = inPos;
            rot = inRot;
            sessionDatas = inSessionDatas;
            roomId = inRoomId;
            spaceName = inSpaceName;
            customSceneName = inCustomSceneName;
        }
    }

    /// <summary>
    /// Hide events have no fields; the event type alone is the signal.
    /// </summary>
    public class VfbHideCreateSessionUiEvent
    {
    }

    public class VfbHideInviteParticipantUiEvent
    {
    }

    public class VfbHideDynamicSessionInfoUiEvent
    {
    }

    /// <summary>
    /// The answer to VfbQueryIsGuestAndBackToContainerEvent.
    /// </summary>
    public class VfbReturnIsGuestAndBackToContainerEvent
    {
        /// <summary>
        /// One flag covers both conditions, being a guest and being allowed back to the container,
        /// so false does not tell which condition failed.
        /// </summary>
        public readonly bool isGuestAndAllowToContainer;

        public VfbReturnIsGuestAndBackToContainerEvent(bool inIsGuestAndAllowToContainer)
        {
            isGuestAndAllowToContainer = inIsGuestAndAllowToContainer;
        }
    }

    public class VfbQueryIsGuestAndBackToContainerEvent
    {
    }
}
