/*
 * Keeps the data of the most recently opened panel in public read-only properties, and places
 * every panel through the shared ShowPanel step. The two ShowDynamicSessionUi overloads share one
 * panel and one set of properties: the create overload clears the edit data, and the edit overload
 * clears the create data. Hide methods only deactivate a panel and leave its properties as they
 * were.
 */
using System.Collections.Generic;
using CommonComponent;
using UnityEngine;
using VRMeeting.Events.Viverse;
using VRMeeting.UI.Breakout;
using VRMeeting.Viverse.DynamicSession;

namespace VRMeeting.Viverse.VFB.UI
{
    /// <summary>
    /// Opens and closes the dynamic session panels: create or edit a session, invite participants, session info.
    /// Each panel is shown at the given position and rotation (euler angles) with the data it was given.
    /// The breakout setup panel opens on its event with the event's owner map.
    /// </summary>
    public class VfbUiHandler : MonoBehaviour
    {
        [SerializeField] private GameObject dynamicSessionUi;
        [SerializeField] private GameObject inviteParticipantUi;
        [SerializeField] private GameObject dynamicSessionInfoUi;
        [SerializeField] private GameObject breakoutSetupUiPrefab;

        /// <summary>
        /// Shared by the session panel and the invite panel: ShowInviteParticipantUi also writes it
        /// and replaces the value a create call stored.
        /// </summary>
        public AddDynamicSessionInputModel SessionInputData { get; private set; }
        public bool IsCreateOrUpdateFailedBack { get; private set; }
        public DynamicSessionData EditingSessionData { get; private set; }
        public List<string> EditingSessionEmails { get; private set; }

        public string InviteOrgId { get; private set; }
        public string InviteSpaceId { get; private set; }
        public string InviteSpaceName { get; private set; }
        public string InviteEditingSessionId { get; private set; }
        public bool InviteNeedToSendReminderEmail { get; private set; }

        public List<DynamicSessionData> InfoSessionDatas { get; private set; }
        public string InfoRoomId { get; private set; }
        public string InfoSpaceName { get; private set; }
        public string InfoCustomSceneName { get; private set; }

        /// <summary>
        /// Subscribing on enable and unsubscribing on disable means a disabled or destroyed handler
        /// gets no breakout events.
        /// </summary>
        void OnEnable()
        {
            EventBus.StartListeningEvent<VfbShowBreakoutSetupPanelEvent>(OnVfbShowBreakoutSetupPanelEvent);
        }

        void OnDisable()
        {
            EventBus.StopListeningEvent<VfbShowBreakoutSetupPanelEvent>(OnVfbShowBreakoutSetupPanelEvent);
        }

        /// <summary>
        /// Each event instantiates a new setup panel at the prefab's own position and does not keep
        /// or destroy earlier ones. The prefab must carry BreakoutDisscussionSetupUiController;
        /// otherwise GetComponent returns null and the call throws.
        /// </summary>
        private void OnVfbShowBreakoutSetupPanelEvent(VfbShowBreakoutSetupPanelEvent inEvent)
        {
            Instantiate(breakoutSetupUiPrefab).GetComponent<BreakoutDisscussionSetupUiController>().SetupInitData(inEvent.spaceOwnerMap);
        }

        /// <summary>
        /// Create mode: clears the edit data so the panel sees only the new session input.
        /// </summary>
        public void ShowDynamicSessionUi(Vector3 inPos, Vector3 inRot, AddDynamicSessionInputModel inData, bool inIsCreateOrUpdateFailedBack)
        {
            SessionInputData = inData;
            IsCreateOrUpdateFailedBack = inIsCreateOrUpdateFailedBack;
            EditingSessionData = null;
            EditingSessionEmails = null;
            ShowPanel(dynamicSessionUi, inPos, inRot);
        }

        /// <summary>
        /// Edit mode: clears SessionInputData and resets the failed flag to false, so values from
        /// an earlier create do not carry into the edit.
        /// </summary>
        public void ShowDynamicSessionUi(Vector3 inPos, Vector3 inRot, DynamicSessionData inData, List<string> inEmails)
        {
            SessionInputData = null;
            IsCreateOrUpdateFailedBack = false;
            EditingSessionData = inData;
            EditingSessionEmails = inEmails;
            ShowPanel(dynamicSessionUi, inPos, inRot);
        }

        /// <summary>
        /// Only deactivates the panel; the stored data stays until the next Show call overwrites
        /// it.
        /// </summary>
        public void HideDynamicSessionUi()
        {
            dynamicSessionUi.SetActive(false);
        }

        /// <summary>
        /// Changes only the invite values and SessionInputData, and leaves the edit and info
        /// properties as they are.
        /// </summary>
        public void ShowInviteParticipantUi(string inOrgId, string inSpaceId, string inSpaceName, AddDynamicSessionInputModel inAddData,
            string inEditingSessionId, bool inNeedToSendReminderEmail, Vector3 inPos, Vector3 inRot)
        {
            InviteOrgId = inOrgId;
            InviteSpaceId = inSpaceId;
            InviteSpaceName = inSpaceName;
            SessionInputData = inAddData;
            InviteEditingSessionId = inEditingSessionId;
            InviteNeedToSendReminderEmail = inNeedToSendReminderEmail;
            ShowPanel(inviteParticipantUi, inPos, inRot);
        }

        public void HideInviteParticipantUi()
        {
            inviteParticipantUi.SetActive(false);
        }

        public void ShowDynamicSessionInfoUi(Vector3 inPos, Vector3 inRot, List<DynamicSessionData> inSessionDatas, string inRoomId, string inSpaceName, string inCustomSceneName)
        {
            InfoSessionDatas = inSessionDatas;
            InfoRoomId = inRoomId;
            InfoSpaceName = inSpaceName;
            InfoCustomSceneName = inCustomSceneName;
            ShowPanel(dynamicSessionInfoUi, inPos, inRot);
        }

        public void HideDynamicSessionInfoUi()
        {
            dynamicSessionInfoUi.SetActive(false);
        }

        /// <summary>
        /// Position and rotation are set before activation, so the panel's first active frame is
        /// already in place. inRot is in euler degrees; for example, (0, 90, 0) turns the panel a
        /// quarter turn about the vertical axis.
        /// </summary>
        private void ShowPanel(GameObject inPanel, Vector3 inPos, Vector3 inRot)
        {
            inPanel.transform.position = inPos;
            inPanel.transform.rotation = Quaternion.Euler(inRot);
            inPanel.SetActive(true);
        }
    }
}
