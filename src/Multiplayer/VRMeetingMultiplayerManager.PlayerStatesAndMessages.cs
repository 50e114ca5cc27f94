/*
 * Applies synced state changes from other players to the shared users data, and sends and receives
 * the room's typed network messages. Each OnOtherPlayer handler checks the player id is non-empty
 * and that the player is still in UsersData's online list. It then stores the new flag through
 * VRMeetingDataManager.instance.UsersData and raises an EventBus event. Each Send method stamps a
 * message with the local profile id and a serial number from GetSendMessageSerialNum, serializes
 * it with SerializationHelper, wraps it in a MessageInfo with a target set and a message-type int,
 * and passes it to SendMessage. Each OnReceive handler deserializes the bytes, drops a null
 * result, and turns the message into an EventBus event. The PDS cast and uncast senders call their
 * own receive handlers directly when not connected.
 */
using UnityEngine;
using CommonComponent;
using CommonComponent.Multiplayer;
using Com.User;
using VRMeeting.Users;
using VRMeeting.Extensions;
using VRMeeting.UserAndRoom;
using VRMeeting.UserPage;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events;
using VRMeeting.Events.BRB;
using SyncStringUtils = VRMeeting.Extensions.SyncStringUtils;

namespace VRMeeting.Multiplayer
{
    public partial class VRMeetingMultiplayerManager : MultiplayerManager
    {
        /// <summary>
        /// Handles a BRB toggle by the local user, in two ordered steps. The flag is stored in
        /// UsersData first, and SetLocalPlayerInfo runs afterwards. Whatever that call reads from
        /// UsersData therefore already holds the new value rather than the previous one.
        /// </summary>
        void OnLocalBRBModeChanged(OnLocalBRBModeChangedEvent eventArg)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnLocalBRBModeChanged] isBRBMode: " + eventArg.isBRBMode);
            VRMeetingDataManager.instance.UsersData.SetMyIsBRBMode(eventArg.isBRBMode);
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// Mirrors a remote player's BRB flag into UsersData and announces it with
        /// OnOtherPlayerBRBModeChangedEvent. A null or empty id is ignored, with nothing logged
        /// beyond the first line. Unlike the guest handlers below, there is no check for an
        /// unchanged value, so a repeated false still rewrites the data and fires the event again.
        /// </summary>
        void OnOtherPlayerIsBRBModeChanged(string playerId, bool isBRBMode)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsBRBModeChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", isBRBMode: " + isBRBMode);
            if (!string.IsNullOrEmpty(playerId))
            {
                // A null lookup means the id is no longer among the online users. The handler then
                // logs and leaves both the data and the event bus untouched, so listeners never
                // hear about a player they cannot find.
                User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (targetUser == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsBRBModeChanged] Try to get player who has been removed. PlayerId: " + playerId);
                    return;
                }
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsBRBModeChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to isBRBMode: " + isBRBMode);
                VRMeetingDataManager.instance.UsersData.SetOnlineUserIsBRBMode(playerId, isBRBMode);
                EventBus.TriggerEvent(new OnOtherPlayerBRBModeChangedEvent(playerId, isBRBMode));
            }
        }
        /// <summary>
        /// Same flow as the BRB handler for the flag that says whether this remote player accepts
        /// permission requests. An empty id is skipped silently, a player missing from the online
        /// list is logged as an error, and otherwise the value is stored and
        /// VRMeetingMultiplayerOtherUserSettingsAllowPermissionRequestChangeEvent is raised.
        /// </summary>
        void OnOtherPlayerAllowPermissionRequestChanged(string playerId, bool inAllow)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAllowPermissionRequestChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + "  inAllow : " + inAllow);
            if (!string.IsNullOrEmpty(playerId))
            {
                User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (targetUser == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerAllowPermissionRequestChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                    return;
                }
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAllowPermissionRequestChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to inAllow: " + inAllow);
                VRMeetingDataManager.instance.UsersData.SetOnlineUserAllowPermissionRequest(playerId, inAllow);
                EventBus.TriggerEvent(new VRMeetingMultiplayerOtherUserSettingsAllowPermissionRequestChangeEvent(playerId, inAllow));
            }
        }

        /// <summary>
        /// Tracks whether a remote player is playing a 360 video. Unlike the BRB and permission
        /// handlers, an empty id is reported with an error log before returning. The setter and
        /// event run on every call, even when the value matches what UsersData already holds.
        /// </summary>
        void OnOtherPlayerIsPlaying360VideoChanged(string playerId, bool inIsplaying360)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360VideoChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", is playing 360 video : " + inIsplaying360);
            if (string.IsNullOrEmpty(playerId))
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360VideoChanged] playerId is null");
                return;
            }

            // The lookup result is only used as an existence test. The write below goes through
            // UsersData by id, not through this User object.
            User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
            if (targetUser == null)
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360VideoChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                return;
            }

            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360VideoChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to inIsplaying360: " + inIsplaying360);
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsPlaying360Video(playerId, inIsplaying360);
            EventBus.TriggerEvent(new VRMeetingMultiplayerOtherUserPlayerIsPlaying360VideoChangedEvent(playerId, inIsplaying360));
        }
        /// <summary>
        /// Same structure as the 360 video handler, but it writes the separate 360 image flag and
        /// raises its own event type. A listener for one of the two does not see changes to the
        /// other.
        /// </summary>
        void OnOtherPlayerIsPlaying360ImageChanged(string playerId, bool inIsplaying360)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360ImageChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", is playing 360 image : " + inIsplaying360);
            if (string.IsNullOrEmpty(playerId))
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360ImageChanged] playerId is null");
                return;
            }

            User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
            if (targetUser == null)
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360ImageChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                return;
            }

            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsPlaying360ImageChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to inIsplaying360: " + inIsplaying360);
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsPlaying360Image(playerId, inIsplaying360);
            EventBus.TriggerEvent(new VRMeetingMultiplayerOtherUserPlayerIsPlaying360ImageChangedEvent(playerId, inIsplaying360));
        }
        /// <summary>
        /// Updates a remote player's guest flag, with one extra step over the handlers above. The
        /// stored value is compared first, and an unchanged value ends the call before any write or
        /// event. For example, with IsGuest already true, a true update only logs, while a false
        /// update stores false and raises the event once.
        /// </summary>
        void OnOtherPlayerIsGuestChanged(string playerId, bool isGuest)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsGuestChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", isGuest : " + isGuest);
            if (string.IsNullOrEmpty(playerId))
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsGuestChanged] playerId is null");
                return;
            }

            User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
            if (targetUser == null)
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsGuestChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                return;
            }

            // This comparison is what suppresses duplicate guest events. Removing it would make
            // listeners react to every resend of the same state.
            if (targetUser.IsGuest == isGuest)
            {
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsGuestChanged] The isGuest value not changed! Ignore it. PlayerId: " + SyncStringUtils.GetHideString(playerId) + " isGuest: " + isGuest);
                return;
            }
            // Unlike the other handlers, there is no separate log of the new value before storing
            // it. The early-return log above covers only the unchanged case.
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsGuest(playerId, isGuest);
            EventBus.TriggerEvent(new VRMeetingMultiplayerOtherUserPlayerIsGuestChangedEvent(playerId, isGuest));
        }
        /// <summary>
        /// External-guest counterpart of OnOtherPlayerIsGuestChanged, with the same three exits: an
        /// empty id, a player who is no longer online, and an unchanged value. It stores and
        /// announces the flag only when it actually differs from the stored IsExternalGuest.
        /// </summary>
        void OnOtherPlayerIsExternalGuestChanged(string playerId, bool isExternalGuest)
        {
            Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerIsExternalGuestChanged] PlayerId: {playerId}, isExternalGuest :{isExternalGuest}");
            if (string.IsNullOrEmpty(playerId))
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsExternalGuestChanged] playerId is null");
                return;
            }

            User targetUser = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
            if (targetUser == null)
            {
                Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsExternalGuestChanged] Try to get player who has been removed. PlayerId: " + playerId);
                return;
            }

            if (targetUser.IsExternalGuest == isExternalGuest)
            {
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsGuestChanged] The isExternalGuest value not changed! Ignore it. PlayerId: " + playerId + " isExternalGuest: " + isExternalGuest);
                return;
            }
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsExternalGuest(playerId, isExternalGuest);
            EventBus.TriggerEvent(new VRMeetingMultiplayerOtherUserPlayerIsExternalGuestChangedEvent(playerId, isExternalGuest));
        }


        /// <summary>
        /// Broadcasts a request to close the screen without naming one. It is targeted at ALL, as
        /// the other screen and volume messages are, whereas the environment, cursor, alive, ack
        /// and light messages target OTHERS.
        /// </summary>
        public void SendCloseScreenMessage()
        {
            // The serial number is fetched once and stored in the message. The log line then reads
            // it back from message.serialNum, so the logged and sent numbers match.
            VRMeetingMultiplayerCloseScreenMessage message = new VRMeetingMultiplayerCloseScreenMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum());
            Debug.Log("[VRMeetingMultiplayerManager][SendCloseScreenMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.CloseScreen, SerializationHelper<VRMeetingMultiplayerCloseScreenMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Receive side of SendCloseScreenMessage. It raises the same
        /// VRMeetingMultiplayerScreenCloseEvent that the indexed variant uses.
        /// </summary>
        void OnReceiveCloseScreenMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerCloseScreenMessage message = SerializationHelper<VRMeetingMultiplayerCloseScreenMessage>.DeserializeFromBytes(messageInfo.data);
            // A null result from DeserializeFromBytes is treated as an unreadable payload and
            // dropped without a log or an event. Every receive handler in this file does the same.
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveCloseScreenMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum);
            // -1 is passed as the screen index because this message carries none. Listeners can
            // tell an unindexed close (-1) apart from OnReceiveCloseScreenWithScreenIndexMessage,
            // which forwards the real index, for example 2.
            EventBus.TriggerEvent(new VRMeetingMultiplayerScreenCloseEvent(message.senderPlayerId, -1));
        }

        /// <summary>
        /// Indexed form of the close request. The screen index travels inside the message alongside
        /// the sender id and serial number, and it goes to ALL under its own message-type value.
        /// </summary>
        public void SendCloseScreenWithScreenIndexMessage(int screenIndex)
        {

            VRMeetingMultiplayerCloseScreenWithScreenIndexMessage message = new VRMeetingMultiplayerCloseScreenWithScreenIndexMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), screenIndex);
            Debug.LogError("[VRMeetingMultiplayerManager][SendCloseScreenWithScreenIndexMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", screenIndex: " + screenIndex);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.CloseScreenWithScreenIndex, SerializationHelper<VRMeetingMultiplayerCloseScreenWithScreenIndexMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }
        /// <summary>
        /// Unpacks the indexed close and forwards message.screenIndex unchanged into the shared
        /// close event. No range check is made here, so any int the sender chose reaches the
        /// listeners.
        /// </summary>
        void OnReceiveCloseScreenWithScreenIndexMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerCloseScreenWithScreenIndexMessage message = SerializationHelper<VRMeetingMultiplayerCloseScreenWithScreenIndexMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.LogError("[VRMeetingMultiplayerManager][OnReceiveCloseScreenWithScreenIndexMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum + ", screenIndex: " + message.screenIndex);
            EventBus.TriggerEvent(new VRMeetingMultiplayerScreenCloseEvent(message.senderPlayerId, message.screenIndex));
        }



        /// <summary>
        /// Closes an extra screen identified by screenId rather than by index. It uses its own
        /// message type and, on receipt, its own event type, so it does not mix with the regular
        /// close event.
        /// </summary>
        public void SendCloseExtraScreenMessage(int screenId)
        {
            VRMeetingMultiplayerCloseExtraScreenMessage message = new VRMeetingMultiplayerCloseExtraScreenMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), screenId);
            Debug.Log("[VRMeetingMultiplayerManager][SendCloseExtraScreenMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", screenId: " + message.screenId);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.CloseExtraScreen, SerializationHelper<VRMeetingMultiplayerCloseExtraScreenMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }
        /// <summary>
        /// Receive side of SendCloseExtraScreenMessage. It passes the sender id and screenId into
        /// VRMeetingMultiplayerExtraScreenCloseEvent.
        /// </summary>
        void OnReceiveCloseExtraScreenMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerCloseExtraScreenMessage message = SerializationHelper<VRMeetingMultiplayerCloseExtraScreenMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveCloseExtraScreenMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum + ", screenId: " + message.screenId);
            EventBus.TriggerEvent(new VRMeetingMultiplayerExtraScreenCloseEvent(message.senderPlayerId, message.screenId));
        }

        /// <summary>
        /// Announces casting to a PDS screen slot, along with whether the room creator occupies it.
        /// The message is fully built and serialized before the connection check, so the same
        /// MessageInfo serves both the offline and online paths.
        /// </summary>
        public void SendCastPDSScreenWithScreenIndexMessage(int inScreenIndex, bool inIsOccupiedByRoomCreator)
        {
            VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage message = new VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), inScreenIndex, inIsOccupiedByRoomCreator);
            Debug.Log("[VRMeetingMultiplayerManager][SendCastPDSScreenWithScreenIndexMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", screenIndex: " + inScreenIndex + ", inIsOccupiedByRoomCreator : " + inIsOccupiedByRoomCreator);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.CastPDSScreenWithScreenIndex, SerializationHelper<VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage>.SerializeToBytes(message));
            // When not connected, the message skips the network and goes straight to the local
            // receive handler. The local client still deserializes it and raises the cast event,
            // so offline use behaves like receiving one's own broadcast.
            if (IsConnected() == false)
            {
                OnReceiveCastPDSScreenWithScreenIndexMessage(msgInfo);
            }
            else
            {
                SendMessage(msgInfo);
            }
        }
        /// <summary>
        /// The shared endpoint for both paths of SendCastPDSScreenWithScreenIndexMessage. It
        /// forwards screenIndex and isOccupiedByRoomCreator into
        /// VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent, although the log records only the
        /// sender and serial.
        /// </summary>
        void OnReceiveCastPDSScreenWithScreenIndexMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage message = SerializationHelper<VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveCastPDSScreenWithScreenIndexMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum);
            EventBus.TriggerEvent(new VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent(message.senderPlayerId, message.screenIndex, message.isOccupiedByRoomCreator));
        }

        /// <summary>
        /// Reverses a PDS cast for one screen index. It follows the same offline loopback rule as
        /// the cast sender: the message goes through the local receive handler when disconnected
        /// and through SendMessage to ALL otherwise.
        /// </summary>
        public void SendUnCastPDSScreenWithScreenIndexMessage(int inScreenIndex)
        {
            VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage message = new VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), inScreenIndex);
            Debug.Log("[VRMeetingMultiplayerManager][SendUnCastPDSScreenWithScreenIndexMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", screenIndex: " + inScreenIndex);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.UnCastPDSScreenWithScreenIndex, SerializationHelper<VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage>.SerializeToBytes(message));
            if (IsConnected() == false)
            {
                OnReceiveUnCastPDSScreenWithScreenIndexMessage(msgInfo);
            }
            else
            {
                SendMessage(msgInfo);
            }
        }
        /// <summary>
        /// Receive side of the uncast. It raises
        /// VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexEvent with the sender and the screen
        /// index.
        /// </summary>
        void OnReceiveUnCastPDSScreenWithScreenIndexMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage message = SerializationHelper<VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveUnCastPDSScreenWithScreenIndexMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum);
            EventBus.TriggerEvent(new VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexEvent(message.senderPlayerId, message.screenIndex));
        }

        /// <summary>
        /// Tells the other clients to switch to the named scene. It targets OTHERS, so the sender
        /// gets no copy back, and the local switch is not triggered through this path.
        /// </summary>
        public void SendChangeEnvironmentMessage(string sceneName)
        {
            VRMeetingMultiplayerChangeEnvironmentMessage message = new VRMeetingMultiplayerChangeEnvironmentMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), sceneName);
            Debug.Log("[VRMeetingMultiplayerManager][SendChangeEnvironmentMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", new scene name: " + sceneName);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.OTHERS, (int)VRMeetingMultiplayerMessageType.ChangeEnvironment, SerializationHelper<VRMeetingMultiplayerChangeEnvironmentMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Raises VRMeetingMultiplayerChangeEnvironmentEvent with the scene name exactly as
        /// received. The name is not validated here.
        /// </summary>
        void OnReceiveChangeEnvironmentMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerChangeEnvironmentMessage message = SerializationHelper<VRMeetingMultiplayerChangeEnvironmentMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveChangeEnvironmentMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum + ", new scene name: " + message.sceneName);
            EventBus.TriggerEvent(new VRMeetingMultiplayerChangeEnvironmentEvent(message.senderPlayerId, message.sceneName));
        }

        /// <summary>
        /// Shares a movie volume value with everyone in the room. The float is copied into the
        /// message as given, with no clamping, so any range rule has to be enforced by the caller
        /// or by the event listeners.
        /// </summary>
        public void SendSetMovieVolumeMessage(float movie01Volume)
        {
            VRMeetingMultiplayerSetMovieVolumeMessage message = new VRMeetingMultiplayerSetMovieVolumeMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), movie01Volume);
            Debug.Log("[VRMeetingMultiplayerManager][SendSetMovieVolumeMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", volume: " + message.movie01Volume);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.SetMovieVolume, SerializationHelper<VRMeetingMultiplayerSetMovieVolumeMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Forwards the received movie volume and the sender id to
        /// VRMeetingMultiplayerSetMovieVolumeEvent.
        /// </summary>
        void OnReceiveSetMovieVolumeMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerSetMovieVolumeMessage message = SerializationHelper<VRMeetingMultiplayerSetMovieVolumeMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveSetMovieVolumeMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum + ", volume: " + message.movie01Volume);
            EventBus.TriggerEvent(new VRMeetingMultiplayerSetMovieVolumeEvent(message.senderPlayerId, message.movie01Volume));
        }

        /// <summary>
        /// Web view equivalent of SendSetMovieVolumeMessage. It has a separate message type and
        /// event, so the two volumes are synced independently.
        /// </summary>
        public void SendSetWebViewVolumeMessage(float webView01Volume)
        {
            VRMeetingMultiplayerSetWebViewVolumeMessage message = new VRMeetingMultiplayerSetWebViewVolumeMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), webView01Volume);
            Debug.Log("[VRMeetingMultiplayerManager][SendSetWebViewVolumeMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum + ", volume: " + message.webView01Volume);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.ALL, (int)VRMeetingMultiplayerMessageType.SetWebViewVolume, SerializationHelper<VRMeetingMultiplayerSetWebViewVolumeMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Forwards the received web view volume and the sender id to
        /// VRMeetingMultiplayerSetWebViewVolumeEvent.
        /// </summary>
        void OnReceiveSetWebViewVolumeMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerSetWebViewVolumeMessage message = SerializationHelper<VRMeetingMultiplayerSetWebViewVolumeMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveSetWebViewVolumeMessage] Sender: " + message.senderPlayerId + ", serialNum: " + message.serialNum + ", volume: " + message.webView01Volume);
            EventBus.TriggerEvent(new VRMeetingMultiplayerSetWebViewVolumeEvent(message.senderPlayerId, message.webView01Volume));
        }

        /// <summary>
        /// Sends a cursor position for the web view identified by syncId to the other clients.
        /// There is no logging here, and each call still consumes a serial number from
        /// GetSendMessageSerialNum.
        /// </summary>
        public void SendWebViewCursorPosMessage(string syncId, float x, float y)
        {
            VRMeetingMultiplayerWebViewCursorPosMessage message = new VRMeetingMultiplayerWebViewCursorPosMessage(
                VRMeetingDataManager.instance.UsersData.Me.Profile.Id,
                GetSendMessageSerialNum(),
                syncId,
                x,
                y);
            MessageInfo msgInfo = new MessageInfo(
                NetworkTargets.OTHERS,
                (int)VRMeetingMultiplayerMessageType.WebViewCursorPos,
                SerializationHelper<VRMeetingMultiplayerWebViewCursorPosMessage>.SerializeToBytes(message)
            );
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Relays the cursor position to VRMeetingMultiplayerWebViewCursorPosEvent with the sender,
        /// syncId, x and y passed through unchanged.
        /// </summary>
        void OnReceiveWebViewCursorPosMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerWebViewCursorPosMessage message = SerializationHelper<VRMeetingMultiplayerWebViewCursorPosMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null) return;

            EventBus.TriggerEvent(new VRMeetingMultiplayerWebViewCursorPosEvent(
                message.senderPlayerId,
                message.syncId,
                message.x,
                message.y
            ));
        }

        /// <summary>
        /// Sends the cursor type for a synced web view as a plain int to the other clients. Like
        /// the position message it has no log line.
        /// </summary>
        public void SendWebViewCursorTypeMessage(string syncId, int type)
        {
            VRMeetingMultiplayerWebViewCursorTypeMessage message = new VRMeetingMultiplayerWebViewCursorTypeMessage(
                VRMeetingDataManager.instance.UsersData.Me.Profile.Id,
                GetSendMessageSerialNum(),
		        syncId,
                type);
            MessageInfo msgInfo = new MessageInfo(
            NetworkTargets.OTHERS,
                (int)VRMeetingMultiplayerMessageType.WebViewCursorType,
                SerializationHelper<VRMeetingMultiplayerWebViewCursorTypeMessage>.SerializeToBytes(message)
            );
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Raises VRMeetingMultiplayerWebViewCursorTypeEvent with the sender, syncId and the int
        /// type exactly as sent.
        /// </summary>
        void OnReceiveWebViewCursorTypeMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerWebViewCursorTypeMessage message = SerializationHelper<VRMeetingMultiplayerWebViewCursorTypeMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }

            EventBus.TriggerEvent(new VRMeetingMultiplayerWebViewCursorTypeEvent(message.senderPlayerId, message.syncId, message.type));
        }


        /// <summary>
        /// Sends a liveness ping to the other clients and returns the serial number it used. The
        /// number is taken before the message is built, because the caller needs it to match a
        /// later ack.
        /// </summary>
        public int SendAliveMessage()
        {
            int serialNum = GetSendMessageSerialNum();
            VRMeetingMultiplayerAliveMessage message = new VRMeetingMultiplayerAliveMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, serialNum);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.OTHERS, (int)VRMeetingMultiplayerMessageType.Alive, SerializationHelper<VRMeetingMultiplayerAliveMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
            // This is the value that SendAckMessage carries back as originalSerialNum. For
            // example, a ping sent with serial 17 is answered by an ack whose originalSerialNum is
            // 17, next to the id of the player who pinged.
            return serialNum;
        }

        /// <summary>
        /// Passes the pinging player's id and serial into VRMeetingMultiplayerAliveEvent. The
        /// sender id and serial are the two values SendAckMessage expects as originalSender and
        /// originalSerialNum.
        /// </summary>
        void OnReceiveAliveMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerAliveMessage message = SerializationHelper<VRMeetingMultiplayerAliveMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            EventBus.TriggerEvent(new VRMeetingMultiplayerAliveEvent(message.senderPlayerId, message.serialNum));
        }

        /// <summary>
        /// Acknowledges a message from another player. The ack takes a fresh serial number of its
        /// own and carries the acknowledged sender id and serial separately, so those two values
        /// identify which message is being answered.
        /// </summary>
        public void SendAckMessage(string originalSender, int originalSerialNum)
        {
            VRMeetingMultiplayerAckMessage message = new VRMeetingMultiplayerAckMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), originalSender, originalSerialNum);
            // The ack goes to OTHERS rather than only to the original sender. Each receiver gets
            // every ack and must use originalSenderId to tell whether it concerns them.
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.OTHERS, (int)VRMeetingMultiplayerMessageType.Ack, SerializationHelper<VRMeetingMultiplayerAckMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }

        /// <summary>
        /// Raises VRMeetingMultiplayerAckEvent with three values: the acknowledging player, the
        /// original sender, and the original serial number.
        /// </summary>
        void OnReceiveAckMessage(MessageInfo messageInfo)
        {
            VRMeetingMultiplayerAckMessage message = SerializationHelper<VRMeetingMultiplayerAckMessage>.DeserializeFromBytes(messageInfo.data);
            if (message == null)
            {
                return;
            }
            EventBus.TriggerEvent(new VRMeetingMultiplayerAckEvent(message.senderPlayerId, message.originalSenderId, message.originalSerialNum));
        }

        /// <summary>
        /// Sends a light animator change, an animator id and a string value, to the other clients.
        /// The log records only the sender and the serial number, not the animator id or value.
        /// </summary>
        public void SendLightAnimChangeMessage(string animatorId, string animatorValue)
        {
            VRMeetingMultiplayerLightAnimChangeMessage message = new VRMeetingMultiplayerLightAnimChangeMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, GetSendMessageSerialNum(), animatorId, animatorValue);
            Debug.Log("[VRMeetingMultiplayerManager][SendLightAnimMessageChange] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + message.serialNum);
            MessageInfo msgInfo = new MessageInfo(NetworkTargets.OTHERS, (int)VRMeetingMultiplayerMessageType.LightAnimChange, SerializationHelper<VRMeetingMultiplayerLightAnimChangeMessage>.SerializeToBytes(message));
            SendMessage(msgInfo);
        }
    }
}
