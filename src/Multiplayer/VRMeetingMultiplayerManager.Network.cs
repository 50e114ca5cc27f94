/*
 * Connects the meeting's room manager to the network layer. Awake builds two lookup tables, one
 * from message type number to receive handler and one from player property name to change handler.
 * OnEnable and OnDisable register and unregister these tables with NetworkManager, along with the
 * EventBus listeners. On joining a room, the local user's state is published as string properties,
 * which other clients parse back through the property table. 3D model sharing uses a message that
 * only tells receivers to fetch the model list from the backend and raise close and play events
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommonComponent;
using CommonComponent.Multiplayer;
using VRAvatar;
using VRMeeting.AvatarGestureEnum;
using VRMeeting.Events.AvatarEvents;
using VRMeeting.Events.BRB;
using VRMeeting.Events.FriendGraph;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.UI;
using VRMeeting.Events.VoiceChat;
using VRMeeting.Menu;
using UnityEngine;
using VRMeeting.Users;

namespace VRMeeting.Multiplayer
{
    /// <summary>
    /// Type numbers of the room messages that have no fixed number of their own.
    /// </summary>
    public enum VRMeetingMultiplayerMessageType
    {
        /// <summary>
        /// Members after this one take consecutive numbers, so ChangeEnvironment is 1305 and
        /// Play3DModel is 1313. Inserting or reordering members shifts the wire numbers of every
        /// member after the change.
        /// </summary>
        CloseScreen = 1300,
        CloseScreenWithScreenIndex,
        CloseExtraScreen,
        CastPDSScreenWithScreenIndex,
        UnCastPDSScreenWithScreenIndex,
        ChangeEnvironment,
        SetMovieVolume,
        SetWebViewVolume,
        WebViewCursorPos,
        WebViewCursorType,
        Alive,
        Ack,
        LightAnimChange,
        Play3DModel,
    }

    public partial class VRMeetingMultiplayerManager : MultiplayerManager
    {
        /// <summary>
        /// Assigned in Awake, so it stays null until this component has awakened.
        /// </summary>
        public static VRMeetingMultiplayerManager instance;

        /// <summary>
        /// Keys are wire message types: the fixed numbers below 1300 and the enum values from 1300
        /// up. OnEnable and OnDisable walk the keys to register and unregister each handler.
        /// </summary>
        private Dictionary<int, Action<MessageInfo>> messageHandlers;

        /// <summary>
        /// key player property name, value the handler of another player's change of it
        /// </summary>
        private Dictionary<string, Action<PlayerInfo, string>> otherPlayerPropertyHandlers;

        /// <summary>
        /// Unity runs Awake before OnEnable, so both tables exist by the time OnEnable iterates
        /// them.
        /// </summary>
        private void Awake()
        {
            instance = this;

            // The indexer initializer assigns rather than adds, so a repeated key would silently
            // keep only the last handler instead of throwing. The fixed numbers 1202, 1028, 1006
            // and 1008 all sit below the enum's range of 1300 to 1313.
            messageHandlers = new Dictionary<int, Action<MessageInfo>>
            {
                [1202] = OnReceiveRequestReloadBigScreenDataMessage,
                [1028] = OnReceiveClearAllMessage,
                [1006] = OnReceiveCurrentStatusResponseMessage,
                [1008] = OnReceiveAvatarPoseStateChangeMessage,
                [(int)VRMeetingMultiplayerMessageType.CloseScreen] = OnReceiveCloseScreenMessage,
                [(int)VRMeetingMultiplayerMessageType.CloseScreenWithScreenIndex] = OnReceiveCloseScreenWithScreenIndexMessage,
                [(int)VRMeetingMultiplayerMessageType.CloseExtraScreen] = OnReceiveCloseExtraScreenMessage,
                [(int)VRMeetingMultiplayerMessageType.CastPDSScreenWithScreenIndex] = OnReceiveCastPDSScreenWithScreenIndexMessage,
                [(int)VRMeetingMultiplayerMessageType.UnCastPDSScreenWithScreenIndex] = OnReceiveUnCastPDSScreenWithScreenIndexMessage,
                [(int)VRMeetingMultiplayerMessageType.ChangeEnvironment] = OnReceiveChangeEnvironmentMessage,
                [(int)VRMeetingMultiplayerMessageType.SetMovieVolume] = OnReceiveSetMovieVolumeMessage,
                [(int)VRMeetingMultiplayerMessageType.SetWebViewVolume] = OnReceiveSetWebViewVolumeMessage,
                [(int)VRMeetingMultiplayerMessageType.WebViewCursorPos] = OnReceiveWebViewCursorPosMessage,
                [(int)VRMeetingMultiplayerMessageType.WebViewCursorType] = OnReceiveWebViewCursorTypeMessage,
                [(int)VRMeetingMultiplayerMessageType.Alive] = OnReceiveAliveMessage,
                [(int)VRMeetingMultiplayerMessageType.Ack] = OnReceiveAckMessage,
                [(int)VRMeetingMultiplayerMessageType.Play3DModel] = OnReceivePlay3DModelMessage,
            };

            // Values arrive as strings in the form SetLocalPlayerInfo writes them: bool.Parse
            // reads "True" or "False", and int.Parse reads the enum numbers. A value that fails to
            // parse throws FormatException inside the handler. The AvatarPoseState entry also
            // reads the same player's SitPoseHmdHeight with invariant culture, falling back to 0
            // when that property is missing. SitPoseHmdHeight has no entry of its own, so a change
            // to it alone triggers nothing here.
            otherPlayerPropertyHandlers = new Dictionary<string, Action<PlayerInfo, string>>
            {
                ["OrgId"] = (p, v) => OnOtherPlayerOrgIdChanged(p.playerId, v),
                ["MuteState"] = (p, v) => OnOtherPlayerMuteStateChanged(p.playerId, bool.Parse(v)),
                ["IsAcceptState"] = (p, v) => OnOtherPlayerIsAcceptStateChanged(p.playerId, bool.Parse(v)),
                ["IsRoomOwnerState"] = (p, v) => OnOtherPlayerIsRoomOwnerStateChanged(p.playerId, bool.Parse(v)),
                ["CommunityData"] = (p, v) => OnOtherPlayerCommunityDataChanged(p.playerId, v),
                ["CaptionLanguage"] = (p, v) => OnOtherPlayerCaptionLanguageChanged(p.playerId, int.Parse(v)),
                ["IsCaptionOrMeetingAvailable"] = (p, v) => OnOtherPlayerIsCaptionOrMeetingAvailableChanged(p.playerId, bool.Parse(v)),
                ["IsCaptionStarted"] = (p, v) => OnOtherPlayerIsCaptionStartedChanged(p.playerId, bool.Parse(v)),
                ["AvatarPoseState"] = (p, v) => OnOtherPlayerAvatarPoseStateChanged(p.playerId, (AvatarPoseState)int.Parse(v),
                    p.properties.TryGetValue("SitPoseHmdHeight", out string height) ? float.Parse(height, CultureInfo.InvariantCulture) : 0f),
                ["AvatarIkType"] = (p, v) => OnOtherPlayerAvatarIkTypeChanged(p.playerId, (IKType)int.Parse(v)),
                ["AvatarEyeTrackingType"] = (p, v) => OnOtherPlayerAvatarEyeTrackingTypeChanged(p.playerId, (EyeTrackingType)int.Parse(v)),
                ["AvatarLipSyncType"] = (p, v) => OnOtherPlayerAvatarLipSyncTypeChanged(p.playerId, (LipSyncType)int.Parse(v)),
                ["IsRecording"] = (p, v) => OnOtherPlayerIsRecordingChanged(p.playerId, bool.Parse(v)),
                ["IsHost"] = (p, v) => OnOtherPlayerIsHostChanged(p.playerId, bool.Parse(v)),
                ["IsBRBMode"] = (p, v) => OnOtherPlayerIsBRBModeChanged(p.playerId, bool.Parse(v)),
                ["AllowPermissionRequest"] = (p, v) => OnOtherPlayerAllowPermissionRequestChanged(p.playerId, bool.Parse(v)),
                ["IsPlaying360Video"] = (p, v) => OnOtherPlayerIsPlaying360VideoChanged(p.playerId, bool.Parse(v)),
                ["IsPlaying360Image"] = (p, v) => OnOtherPlayerIsPlaying360ImageChanged(p.playerId, bool.Parse(v)),
                ["IsGuest"] = (p, v) => OnOtherPlayerIsGuestChanged(p.playerId, bool.Parse(v)),
                ["IsExternalGuest"] = (p, v) => OnOtherPlayerIsExternalGuestChanged(p.playerId, bool.Parse(v)),
            };
        }

        /// <summary>
        /// Each line here is mirrored in OnDisable; keep the two lists in step. For the C# events,
        /// a missing removal would leave a disabled manager subscribed. NetworkManager.instance
        /// must already exist when this object is enabled.
        /// </summary>
        private void OnEnable()
        {
            foreach (KeyValuePair<int, Action<MessageInfo>> pair in messageHandlers)
            {
                NetworkManager.instance.RegisterMessageHandler(pair.Key, pair.Value);
            }
            // Runs on every room join, so the local properties are republished each time a room is
            // joined.
            NetworkManager.instance.OnJoinedRoom += SetLocalPlayerInfo;
            NetworkManager.instance.OnRemotePlayerJoined += OnRemotePlayerJoined;
            NetworkManager.instance.OnRemotePlayerLeft += OnRemotePlayerLeft;
            NetworkManager.instance.OnRemotePlayerPropertyChanged += OnRemotePlayerPropertyChanged;

            EventBus.StartListeningEvent<VoiceChatLocalPlayerMuteStateChangedEvent>(OnLocalPlayerMuteStateChangeEvent);
            EventBus.StartListeningEvent<FriendGraphCurrentUserDataChanged>(OnLocalPlayerCommunityDataChanged);
            EventBus.StartListeningEvent<CreateAvatarEvent>(OnAvatarCreateEvent);
            EventBus.StartListeningEvent<SyncLocalAvatarInfoToNetworkEvent>(OnSyncLocalAvatarInfoToNetworkEvent);
            EventBus.StartListeningEvent<StartRecordingButtonClickEvent>(OnStartRecording);
            EventBus.StartListeningEvent<StopRecordingButtonClickEvent>(OnStopRecording);
            EventBus.StartListeningEvent<OnLocalBRBModeChangedEvent>(OnLocalBRBModeChanged);
        }

        private void OnDisable()
        {
            // Walks the same keys as OnEnable and removes each handler by its type number alone.
            foreach (int messageType in messageHandlers.Keys)
            {
                NetworkManager.instance.UnregisterMessageHandler(messageType);
            }
            NetworkManager.instance.OnJoinedRoom -= SetLocalPlayerInfo;
            NetworkManager.instance.OnRemotePlayerJoined -= OnRemotePlayerJoined;
            NetworkManager.instance.OnRemotePlayerLeft -= OnRemotePlayerLeft;
            NetworkManager.instance.OnRemotePlayerPropertyChanged -= OnRemotePlayerPropertyChanged;

            EventBus.StopListeningEvent<VoiceChatLocalPlayerMuteStateChangedEvent>(OnLocalPlayerMuteStateChangeEvent);
            EventBus.StopListeningEvent<FriendGraphCurrentUserDataChanged>(OnLocalPlayerCommunityDataChanged);
            EventBus.StopListeningEvent<CreateAvatarEvent>(OnAvatarCreateEvent);
            EventBus.StopListeningEvent<SyncLocalAvatarInfoToNetworkEvent>(OnSyncLocalAvatarInfoToNetworkEvent);
            EventBus.StopListeningEvent<StartRecordingButtonClickEvent>(OnStartRecording);
            EventBus.StopListeningEvent<StopRecordingButtonClickEvent>(OnStopRecording);
            EventBus.StopListeningEvent<OnLocalBRBModeChangedEvent>(OnLocalBRBModeChanged);
        }

        /// <summary>
        /// Publishes UsersData.Me under the property names the other players' handlers read.
        /// </summary>
        public override void SetLocalPlayerInfo()
        {
            // The keys here must match otherPlayerPropertyHandlers, plus SitPoseHmdHeight, which
            // is read only alongside AvatarPoseState. Null strings become "", bools use ToString
            // ("True"/"False"), and enums are sent as their int values. The height uses invariant
            // culture because a comma-decimal locale would write 1.6 as "1,6", which the
            // receiver's invariant float.Parse reads as 16.
            User me = VRMeetingDataManager.instance.UsersData.Me;
            // Null when no file room is current; IsRoomOwnerState is then published as False.
            Session.FileRoomData room = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData;
            NetworkManager.instance.SetLocalPlayerProperties(new Dictionary<string, string>
            {
                ["OrgId"] = me.Profile.OrgId ?? "",
                ["MuteState"] = me.IsMute.ToString(),
                ["IsAcceptState"] = me.IsAccept.ToString(),
                ["IsRoomOwnerState"] = (room != null && room.creator == me.Profile.Id).ToString(),
                ["CommunityData"] = me.CommunityData ?? "",
                ["CaptionLanguage"] = me.CaptionLanguage.ToString(),
                ["IsCaptionOrMeetingAvailable"] = me.IsCaptionOrMeetingAvailable.ToString(),
                ["IsCaptionStarted"] = me.IsCaptionStarted.ToString(),
                ["SitPoseHmdHeight"] = me.SitPoseHmdHeight.ToString(CultureInfo.InvariantCulture),
                ["AvatarPoseState"] = ((int)me.UserAvatarPoseState).ToString(),
                ["AvatarIkType"] = ((int)me.AvatarInfo.IkType).ToString(),
                ["AvatarEyeTrackingType"] = ((int)me.AvatarInfo.EyeTrackingType).ToString(),
                ["AvatarLipSyncType"] = ((int)me.AvatarInfo.LipSyncType).ToString(),
                ["IsRecording"] = me.IsRecording.ToString(),
                ["IsHost"] = me.IsHost.ToString(),
                ["IsBRBMode"] = me.IsBRBMode.ToString(),
                ["AllowPermissionRequest"] = me.AllowPermissionRequest.ToString(),
                ["IsPlaying360Video"] = me.IsPlaying360Video.ToString(),
                ["IsPlaying360Image"] = me.IsPlaying360Image.ToString(),
                ["IsGuest"] = me.IsGuest.ToString(),
                ["IsExternalGuest"] = me.IsExternalGuest.ToString(),
            });
        }

        /// <summary>
        /// Request body posted to the models endpoint. It carries the current room's token, or null
        /// when no file room is current.
        /// </summary>
        [Serializable]
        private class Current3DModelStateInputData
        {
            public string roomToken;
        }

        /// <summary>
        /// The response shape read by JsonUtility.FromJson. Its public models field name must match
        /// the JSON key for the list to be filled.
        /// </summary>
        [Serializable]
        private class Current3DModelState
        {
            public List<ModelMetadata> models;
        }

        /// <summary>
        /// Fetches the room's shared 3D models from the backend: the models gone from the room are closed
        /// (VRMeetingMultiplayerUpdateClosed3DModelEvent) and the ones listed are played (VRMeetingMultiplayerPlay3DModelEvent).
        /// </summary>
        public void GetCurrent3DModelState(string callerTag, Action<List<ModelMetadata>> callback)
        {
            Debug.Log("[VRMeetingMultiplayerManager][GetCurrent3DModelState] caller: " + callerTag);
            Current3DModelStateInputData input = new Current3DModelStateInputData();
            // The ?. operator yields a null token instead of throwing when no file room is
            // current.
            input.roomToken = VRMeetingDataManager.instance.SessionData.CurrentFileRoomData?.token;
            // On failure only an error is logged, and callback is not invoked, so a caller waiting
            // on it gets no reply.
            new VrMeetingWebServiceHelper().PostRequest("/api/room/models", input,
                (string inStr) =>
                {
                    List<ModelMetadata> models = JsonUtility.FromJson<Current3DModelState>(inStr).models;
                    // The close event gets one entry per listed model, each carrying only the
                    // model id. The play event then gets the same list, and the callback runs
                    // last.
                    EventBus.TriggerEvent(new VRMeetingMultiplayerUpdateClosed3DModelEvent(models.ConvertAll(m => new Session.UpdateContentRoomDataCoOwnerIds { id = m.modelId })));
                    EventBus.TriggerEvent(new VRMeetingMultiplayerPlay3DModelEvent(models));
                    callback?.Invoke(models);
                },
                (string inErr) => Debug.LogError("[VRMeetingMultiplayerManager][GetCurrent3DModelState] " + callerTag + " failed: " + inErr));
        }

        /// <summary>
        /// Tells the targets to fetch the room's 3D model state again.
        /// </summary>
        public void SendPlay3DModelMessage(NetworkTargets targets)
        {
            // Carries only the sender's id and a serial number; receivers read the model state
            // from the backend, not from this message.
            VRMeetingMultiplayerPlay3DModelMessage message = new VRMeetingMultiplayerPlay3DModelMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum());
            Debug.Log("[VRMeetingMultiplayerManager][SendPlay3DModelMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum);
            // Sent as type Play3DModel (1313), which matches the receive entry registered in
            // messageHandlers.
            SendMessage(new MessageInfo(targets, (int)VRMeetingMultiplayerMessageType.Play3DModel, SerializationHelper<VRMeetingMultiplayerPlay3DModelMessage>.SerializeToBytes(message)));
        }

        private void OnReceivePlay3DModelMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerPlay3DModelMessage message = SerializationHelper<VRMeetingMultiplayerPlay3DModelMessage>.DeserializeFromBytes(messageInfo.data);
            // A payload that fails to deserialize is dropped; apart from this check, the message's
            // fields are not read.
            if (message == null)
            {
                return;
            }
            // Passes no callback, so only the events raised by GetCurrent3DModelState act on the
            // fetched list.
            GetCurrent3DModelState("[OnReceivePlay3DModelMessage]", null);
        }

        private void OnRemotePlayerJoined(PlayerInfo inPlayer)
        {
            // Online users are keyed by the network playerId.
            VRMeetingDataManager.instance.UsersData.AddOnlineUser(inPlayer.playerId, inPlayer.playerName);
        }

        private void OnRemotePlayerLeft(PlayerInfo inPlayer)
        {
            VRMeetingDataManager.instance.UsersData.RemoveOnlineUser(inPlayer.playerId);
            // Raised after the user is removed from UsersData.
            EventBus.TriggerEvent(new OtherPlayerLeftRoomEvent(inPlayer.playerId));
        }

        private void OnRemotePlayerPropertyChanged(PlayerInfo inPlayer, string inName, string inValue)
        {
            // Property names without an entry, including SitPoseHmdHeight, are ignored.
            if (otherPlayerPropertyHandlers.TryGetValue(inName, out Action<PlayerInfo, string> handler))
            {
                handler(inPlayer, inValue);
            }
        }
    }
}
