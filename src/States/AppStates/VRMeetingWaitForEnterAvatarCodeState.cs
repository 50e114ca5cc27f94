/*
 * Shows a menu where the user types an avatar code, then runs a chain of server calls before
 * moving on to the fit-avatar state. Entering digits registers the code with the local user's
 * profile ID, then fetches the avatar data as JSON, then loads the avatar snapshot; each step
 * starts the next from its success callback. A pending flag blocks new submissions while the chain
 * runs, and two counters limit retries of the data and snapshot requests. EnterState subscribes to
 * the UI events and ExitState unsubscribes, so the handlers only run while this state is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonComponent;
using static VRMeeting.Events.UI.CommonUIEvents;
using VRMeeting;
using VRAvatar.AvatarData;
using VRMeeting.Menu;
using VRMeeting.Events.UI;
using UniRx;
using VRMeeting.Users;
using VRMeeting.Events.AppEvents;
using VRMeeting.Events.TelemetryEvents;
using VRMeeting.Session;


namespace VRMeeting.States.AppStates
{
    /// <summary>
    /// App state shown during first-time setup. It reaches the next state either through a
    /// successful avatar load or through the skip button.
    /// </summary>
    public class VRMeetingWaitForEnterAvatarCodeState : IState
    {
        /// <summary>
        /// Assigned by the coroutine one frame after the menu is instantiated, so on first entry it
        /// stays null until then.
        /// </summary>
        WaitForEnterAvatarCodeMenuController waitForEnterAvatarCodeMenuController;

        /// <summary>
        /// Set just before registration starts. It is cleared only when registration fails or the
        /// data request runs out of retries; the success path leaves it set because the state
        /// changes afterwards.
        /// </summary>
        private bool isWaitingForAvatarKeyAndViveportCallback = false;


        /// <summary>
        /// Total attempts, counting the first. With 3, the first and second failures retry and the
        /// third shows the error.
        /// </summary>
        private const int avatarDataMaxFailedCount = 3;
        /// <summary>
        /// With 2, a snapshot request is retried once, and only after a timeout.
        /// </summary>
        private const int avatarSnapshotMaxFailedCount = 2;
        private int avatarDataFailedCount = 0;
        private int avatarSnapshotFailedCount = 0;

        public override void EnterState()
        {
            EventBus.StartListeningEvent<CustomAvatarDigitsEnteredEvent>(OnCustomAvatarDigitsEntered);
            EventBus.StartListeningEvent<SkipToPresetClickedEvent>(OnSkipToPresetClicked);

            // Menu creation runs as a coroutine so it can wait a frame before reading the
            // controller.
            StartCoroutine(ShowWaitForEnterAvatarCodeMenu());
        }

        IEnumerator ShowWaitForEnterAvatarCodeMenu()
        {
            GameObject waitForEnterAvatarCodeMenuPrefab = VRMeetingPrefabManager.instance.LobbyPrefab.MenuPrefabsCategory.waitForEneterAvatarCodePrefab;
            // Placed on the Z axis and turned 180 degrees about Y.
            GameObject waitForEnterAvatarCodeMenu = Object.Instantiate(waitForEnterAvatarCodeMenuPrefab, new Vector3(0, 0, -2.827f), Quaternion.Euler(180 * Vector3.up));

            yield return null;

            waitForEnterAvatarCodeMenuController = waitForEnterAvatarCodeMenu.GetComponent<WaitForEnterAvatarCodeMenuController>();
            waitForEnterAvatarCodeMenuController.Open();

            // Telemetry testing
            EventBus.TriggerEvent(new UIPageInEvent(nameof(UIPageInEvent.Type.FTUE_AvatarCode)));
        }

        public override void ExitState()
        {
            // The short delay lets the destroy happen just after the current call finishes rather
            // than immediately.
            Object.Destroy(waitForEnterAvatarCodeMenuController.gameObject, 0.01f);

            // Telemetry testing

            EventBus.TriggerEvent(new UIPageOutEvent(nameof(UIPageInEvent.Type.FTUE_AvatarCode), ""));


            // Without these removals, digits or skip clicks from later screens would still reach
            // this state's handlers.
            EventBus.StopListeningEvent<CustomAvatarDigitsEnteredEvent>(OnCustomAvatarDigitsEntered);
            EventBus.StopListeningEvent<SkipToPresetClickedEvent>(OnSkipToPresetClicked);
        }

        public override void UpdateState()
        {
        }

        private void OnCustomAvatarDigitsEntered(CustomAvatarDigitsEnteredEvent eventArg)
        {
            // Drops repeated submissions while a registration or data request is still in flight.
            if (isWaitingForAvatarKeyAndViveportCallback)
            {
                return;
            }

            // The key is stored on the local user before the server confirms it; a failed
            // registration puts the previous key back.
            waitForEnterAvatarCodeMenuController.EnableLoading();
            string previousAvatarKey = VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarKey;
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarKey = eventArg.digits;

            VrMeetingWebServiceHelper webService = new VrMeetingWebServiceHelper();

            RegisterAvatarKeyAndViveportInputData input = new RegisterAvatarKeyAndViveportInputData();
            input.AvatarKey = eventArg.digits;
            input.ViveportId = VRMeetingDataManager.instance.UsersData.Me.Profile.ViveportId;

            // Set before the request so that a second click arriving before the callback is
            // ignored.
            isWaitingForAvatarKeyAndViveportCallback = true;
            webService.RegisterAvatarKeyAndViveportRequest(input,

                (string successMessage) =>
                {
                    Debug.Log("[VRMeetingWaitForEnterAvatarCodeState::OnCustomAvatarDigitsEntered] RegisterAvatarKeyAndViveport success");
                    // Reset on every successful registration, so each newly entered code gets its
                    // full three data attempts.
                    avatarDataFailedCount = 0;
                    RequestSelfAvatarDataFromServer();
                },

                (string failMessage) =>
                {
                    Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState::OnCustomAvatarDigitsEntered] RegisterAvatarKeyAndViveport fail: " + failMessage);
                    // Restores the key saved before the request, so a rejected code is not kept on
                    // the local user.
                    VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarKey = previousAvatarKey;
                    waitForEnterAvatarCodeMenuController.DisableLoading();
                    waitForEnterAvatarCodeMenuController.SetErrorMessage(failMessage);
                    isWaitingForAvatarKeyAndViveportCallback = false;
                }
            );
        }


        private void RequestSelfAvatarDataFromServer()
        {
            // Read here and captured by the success lambda, so the key written back on success is
            // the one this request used.
            string avatarKey = VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarKey;

            VrMeetingWebServiceHelper webService = new VrMeetingWebServiceHelper();

            RetrieveAvatarDataInputData input = new RetrieveAvatarDataInputData();
            input.avatarKey = avatarKey;

            webService.RetrieveAvatarDataRequest(input,
                (string avatarDataJson) => OnGetAvatarDataSucceed(JsonUtility.FromJson<VRAvatarModelData>(avatarDataJson), avatarKey),
                OnGetAvatarDataFailed);
        }

        private void OnGetAvatarDataSucceed(VRAvatarModelData avatarData, string avatarKey)
        {
            Debug.Log("[VRMeetingWaitForEnterAvatarCodeState::OnGetAvatarDataSucceed] Avatar Key: " + avatarKey);

            // A Unity null check, which is also false if the menu object has already been
            // destroyed.
            if (waitForEnterAvatarCodeMenuController)
            {
                waitForEnterAvatarCodeMenuController.DisableLoading();
            }

            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.CustomizedAvatarDataStatus = UserAvatarInfo.AvatarDataStatus.HasData;
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.CustomizedAvatarData = avatarData;
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarKey = avatarKey;


            // The index is set to -1 and the customized data becomes the data in use, so the
            // fetched avatar takes the place of any preset.
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarIndex = -1;
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.CurrentUsedAvatarData = VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.CustomizedAvatarData;


            // Download avatar's snapshot after got the avatar data succeed.
            avatarSnapshotFailedCount = 0;
            RequestSelfAvatarSnapshotFromServer();
        }

        private void OnGetAvatarDataFailed(string errorMessage)
        {
            // Example: after the first failure the count is 1, which is below 3, so the request is
            // sent again; the third failure reaches the error display.
            avatarDataFailedCount++;
            if (avatarDataFailedCount < avatarDataMaxFailedCount)
            {
                Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState::OnGetAvatarDataFailed] Failed count: " + avatarDataFailedCount + ", keep retrying...");
                RequestSelfAvatarDataFromServer();
                return;
            }

            Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState::OnGetAvatarDataFailed] Error Message: " + errorMessage);
            waitForEnterAvatarCodeMenuController.DisableLoading();
            waitForEnterAvatarCodeMenuController.SetErrorMessage(errorMessage);
            isWaitingForAvatarKeyAndViveportCallback = false;
        }

        private void RequestSelfAvatarSnapshotFromServer()
        {
            // Called after the avatar data is stored, so the loader receives the user with the new
            // key and data.
            VRMeetingAvatarSnapshotManager.instance.LoadAvatarSnapshot(VRMeetingDataManager.instance.UsersData.Me, OnLoadedAvatarSucceed, OnGetSnapshotFailed);
        }

        private void OnLoadedAvatarSucceed(Texture2D inTexture, int inGenderIdx, bool inIsDefaultAvatar)
        {
            Debug.Log("[VRMeetingWaitForEnterAvatarCodeState:OnLoadedAvatarSucceed] Download snapshot succeed.");

            // A null texture does not stop the flow; it is recorded as NoData and the state still
            // advances.
            if (null != inTexture)
            {
                Debug.Log("[VRMeetingWaitForEnterAvatarCodeState:OnLoadedAvatarSucceed] Texture width : " + inTexture.width + ", height : " + inTexture.height);
                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshotStatus = UserAvatarInfo.AvatarDataStatus.HasData;
                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshot = inTexture;
            }
            else
            {
                Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState:OnLoadedAvatarSucceed] Texture is null");
                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshotStatus = UserAvatarInfo.AvatarDataStatus.NoData;
            }

            GotoNextState();
        }



        /// <summary>
        /// 下載 Avatar 快照成功
        /// </summary>
        /// <param name="data"></param>
        private void OnGetSnapshotTextureSucceed(byte[] data, string inLandingPath)
        {
            // Null or empty data is treated as no snapshot; in both branches the state advances.
            if (data != null && data.Length > 0)
            {
                Debug.Log("[VRMeetingWaitForEnterAvatarCodeState:OnGetSnapshotTextureSucceed] Download snapshot succeed.");

                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshotStatus = UserAvatarInfo.AvatarDataStatus.HasData;

                // Convert data to texture
                Texture2D texture = GetTexture(data);
                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshot = texture;
            }
            else
            {
                Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState:OnGetSnapshotTextureSucceed] Snapshot is null.");

                VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshotStatus = UserAvatarInfo.AvatarDataStatus.NoData;
            }

            GotoNextState();
        }


        private void OnGetSnapshotFailed(string errorMessage)
        {
            avatarSnapshotFailedCount++;
            // Only the exact message "Request timeout" is retried. Example: the first timeout
            // gives a count of 1, below 2, so it retries; a second timeout, or any other message,
            // gives up.
            if (errorMessage == "Request timeout" && avatarSnapshotFailedCount < avatarSnapshotMaxFailedCount)
            {
                Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState::OnGetSnapshotFailed] Failed count: " + avatarSnapshotFailedCount + ", keep retrying...");
                RequestSelfAvatarSnapshotFromServer();
                return;
            }

            Debug.Log("[VRMeetingWaitForEnterAvatarCodeState::OnGetSnapshotFailed] Error Message: " + errorMessage);
            // A snapshot failure does not block progress; it is recorded as NoData and the user
            // moves on anyway.
            VRMeetingDataManager.instance.UsersData.Me.AvatarInfo.AvatarSnapshotStatus = UserAvatarInfo.AvatarDataStatus.NoData;

            GotoNextState();
        }

        private Texture2D GetTexture(byte[] bytes)
        {
            // The 16 by 16 size is only initial, since LoadImage resizes the texture to the
            // decoded image. Passing true marks it non-readable, dropping the CPU-side copy.
            Texture2D texture = new Texture2D(16, 16);
            texture.LoadImage(bytes, true);
            return texture;
        }

        private void OnSkipToPresetClicked(SkipToPresetClickedEvent eventArg)
        {
            Debug.LogError("[VRMeetingWaitForEnterAvatarCodeState::OnSkipToPresetClicked] The function is empty!!!");
            // Moves on without registering a code or changing the user's avatar data.
            GotoNextState();
        }


        private void GotoNextState()
        {
            // Every completing path ends here; the state change is requested through the event bus
            // rather than made directly.
            EventBus.TriggerEvent(new StateToChangeEvent(AppAction.GotoVRMeetingFitAvatarState));
        }
    }
}
