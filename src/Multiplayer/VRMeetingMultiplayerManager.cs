/*
 * Handles part of the meeting's network traffic and the syncing of each player's state. Outgoing
 * messages are built with the local profile id and a serial number from GetSendMessageSerialNum,
 * turned into bytes by SerializationHelper and sent in a MessageInfo that has a numeric code and a
 * target of ALL or OTHERS. Receivers turn the bytes back into the same message type, log them and
 * raise matching EventBus events. Handlers for remote player properties write into the shared
 * VRMeetingDataManager.instance.UsersData store, and some of them raise an event only when the
 * stored value really changes. Local changes update the user's own record first and then call
 * SetLocalPlayerInfo.
 */
using Photon.Pun;
using Photon.Realtime;
using CommonComponent;
using VRMeeting.Events;
using System;
using ExitGames.Client.Photon;
using VRMeeting.AvatarGestureEnum;
using VRMeeting.PDS;
using AOT;
using Caress;
using VRMeeting.Users;
using VRMeeting.Events.Caption;
using VRMeeting.HandModel;
using VRMeeting.BallPen;
using StarterAssets;
using VRMeeting.ARAvatar.Simple;
using byteseverywhere.VoIP;
using VRMeeting.Chat;
using VRMeeting;
using VRMeeting.Events.VivePrivateLogInfo;
using VRMeeting.ViveVoiceCommand;
using VRMeeting.VIVE_Login;
using UnityEngine;
using VRAvatar;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.Draw3D;
using VRMeeting.Events.PDS.UI.ContentWindow;
using VRMeeting.Events.FriendGraph;

namespace VRMeeting.Multiplayer
{
    /// <summary>
    /// Manage network player syncing.
    /// </summary>
    public partial class VRMeetingMultiplayerManager : CommonComponent.Multiplayer.MultiplayerManager
    {
        #region Receiver

        /// <summary>
        /// Clears the content of one screen. The five close events go out in this fixed order and
        /// each carries the sender id and the screenIndex from the message. The file or name string
        /// argument of each event is left empty.
        /// </summary>
        private void OnReceiveClearBigScreenContentWithScreenIndexMessage(CommonComponent.MessageInfo messageInfo)
        {
            VRMeetingMultiplayerClearBigScreenContentWithScreenIndexMessage inMsg = SerializationHelper<VRMeetingMultiplayerClearBigScreenContentWithScreenIndexMessage>.DeserializeFromBytes(messageInfo.data);

            // If the bytes cannot be read back as this message type, the method returns before
            // logging, so nothing is logged and no events are raised.
            if (inMsg == null)
            {
                return;
            }

            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveClearBigScreenContentWithScreenIndexMessage] Sender: " + inMsg.senderPlayerId + ", serialNum: " + inMsg.serialNum + ", screenIndex: " + inMsg.screenIndex);

            // Send event.
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerClosePptEvent(inMsg.senderPlayerId, inMsg.screenIndex, ""));
            // The argument order is not the same on every event. ClosePpt takes the index before
            // the string, but ClosePic and CloseMov take the string first and the index last. Keep
            // the right order when editing these calls.
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerClosePicEvent(inMsg.senderPlayerId, "", inMsg.screenIndex));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerCloseMovEvent(inMsg.senderPlayerId, "", inMsg.screenIndex));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerUnSharePdfEvent(inMsg.senderPlayerId, inMsg.screenIndex));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerScreenCloseEvent(inMsg.senderPlayerId, inMsg.screenIndex));
        }

        /// <summary>
        /// Asks for the big screen data to be reloaded. The request carries only the sender id and
        /// a serial number, and it goes to ALL rather than OTHERS, unlike the status response and
        /// pose messages.
        /// </summary>
        public void SendRequestReloadBigScreenDataMessage()
        {
            VRMeetingMultiplayerRequestReloadBigScreenMessage outMsg = new VRMeetingMultiplayerRequestReloadBigScreenMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, this.GetSendMessageSerialNum());
            Debug.Log("[VRMeetingMultiplayerManager][SendRequestReloadBigScreenDataMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + outMsg.serialNum);
            // The payload must be serialized as VRMeetingMultiplayerRequestReloadBigScreenMessage,
            // because OnReceiveRequestReloadBigScreenDataMessage reads the bytes back as that
            // exact type.
            CommonComponent.MessageInfo msgInfo = new CommonComponent.MessageInfo(NetworkTargets.ALL, 1202, SerializationHelper<VRMeetingMultiplayerRequestReloadBigScreenMessage>.SerializeToBytes(outMsg), "", -1);
            this.SendMessage(msgInfo);
        }

        /// <summary>
        /// Reads the reload request and raises one event that holds only the requester's id. The
        /// serial number is only written to the log.
        /// </summary>
        public void OnReceiveRequestReloadBigScreenDataMessage(CommonComponent.MessageInfo inMsg)
        {
            VRMeetingMultiplayerRequestReloadBigScreenMessage dataMsg = SerializationHelper<VRMeetingMultiplayerRequestReloadBigScreenMessage>.DeserializeFromBytes(inMsg.data);
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveRequestReloadBigScreenDataMessage] Sender: " + dataMsg.senderPlayerId + ", serialNum: " + dataMsg.serialNum);

            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerRequestReloadBigScreenEvent(dataMsg.senderPlayerId));
        }

        /// <summary>
        /// Send a VRMeetingMultiplayerClearAllMessage object to other players.
        /// </summary>
        public void SendClearAllMessage()
        {
            // Each message takes a new serial number from GetSendMessageSerialNum. In this file
            // the receivers only log that number and never compare it.
            VRMeetingMultiplayerClearAllMessage outMsg = new VRMeetingMultiplayerClearAllMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, this.GetSendMessageSerialNum());
            Debug.Log("[VRMeetingMultiplayerManager][SendClearAllMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + outMsg.serialNum);
            // Code 1028 with target ALL. The same code and message type are built again in
            // LocalClearAllMessage, so change both together.
            CommonComponent.MessageInfo msgInfo = new CommonComponent.MessageInfo(NetworkTargets.ALL, 1028, SerializationHelper<VRMeetingMultiplayerClearAllMessage>.SerializeToBytes(outMsg), "", -1);
            this.SendMessage(msgInfo);
        }

        /// <summary>
        /// Runs the full clear-all on this client only. It builds and serializes the same message
        /// that SendClearAllMessage sends, but then passes it straight to OnReceiveClearAllMessage
        /// instead of SendMessage. A local clear therefore takes the exact same path through
        /// deserialization and events as a remote one. It still uses up a serial number.
        /// </summary>
        public void LocalClearAllMessage()
        {
            Debug.Log("[VRMeetingMultiplayerManager][LocalClearAllMessage][Enter]");
            VRMeetingMultiplayerClearAllMessage outMsg = new VRMeetingMultiplayerClearAllMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, this.GetSendMessageSerialNum());
            CommonComponent.MessageInfo msgInfo = new CommonComponent.MessageInfo(NetworkTargets.ALL, 1028, SerializationHelper<VRMeetingMultiplayerClearAllMessage>.SerializeToBytes(outMsg), "", -1);
            // Calling the receiver directly, instead of sending, keeps the effect on this client.
            // The payload goes through serialization and back, so a message type that cannot
            // round-trip would make the receiver return without clearing anything.
            this.OnReceiveClearAllMessage(msgInfo);
            Debug.Log("[VRMeetingMultiplayerManager][LocalClearAllMessage][Leave]");
        }

        /// <summary>
        /// Receive a VRMeetingMultiplayerClearAllMessage object from other players.
        /// </summary>
        /// <param name="messageInfo">The network message.</param>
        private void OnReceiveClearAllMessage(CommonComponent.MessageInfo messageInfo)
        {
            // A payload that fails to deserialize ends the method here, so none of the clear
            // events are raised.
            VRMeetingMultiplayerClearAllMessage inMsg = SerializationHelper<VRMeetingMultiplayerClearAllMessage>.DeserializeFromBytes(messageInfo.data);

            if (inMsg == null)
            {
                return;
            }

            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveClearAllMessage] Sender: " + inMsg.senderPlayerId + ", serialNum: " + inMsg.serialNum);

            // Send event.
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerClosePptEvent(inMsg.senderPlayerId, 0, ""));
            // Clear-all passes fixed arguments where the per-screen clear passes the message's
            // screenIndex. It uses 0 for the ppt, 3D model, picture, movie, pdf and extra-screen
            // events, -1 for ScreenClose and "ALL" for the web view.
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerClose3DModelEvent(inMsg.senderPlayerId, true, 0));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerPublicNoteEvent(inMsg.senderPlayerId));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerClosePicEvent(inMsg.senderPlayerId, "", 0));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerCloseMovEvent(inMsg.senderPlayerId, "", 0));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerUnSharePdfEvent(inMsg.senderPlayerId,0));
            // The drawing-line clear is raised with true and takes no sender id, unlike most of
            // the events around it.
            CommonComponent.EventBus.TriggerEvent(new ClearDrawingLineEvent(true));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerScreenCloseEvent(inMsg.senderPlayerId, -1));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerUnShareWebViewEvent(inMsg.senderPlayerId, "ALL"));
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerExtraScreenCloseEvent(inMsg.senderPlayerId, 0));
            // Local annotations are cleared first, and then the multiplayer annotation event is
            // raised with the sender id.
            CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Annotation.ClearAllLocalAnnotationEvent());
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerAnnotationEvent(inMsg.senderPlayerId));
            CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.TableEvents.RemoteCloseTableEvent(inMsg.senderPlayerId));
            // The last step forces every published content window to clear. It takes no arguments,
            // so it does not depend on who sent the message.
            CommonComponent.EventBus.TriggerEvent(new PDSForcedClearAllPublishContentWindowEvent());

        }

        /// <summary>
        /// Send a CurrentStatusResponse to new joined player.
        /// </summary>
        /// <param name="pptFileId">The opened PPT file id.</param>
        /// <param name="pptPageIndex">The opened PPT page index.</param>
        public void SendCurrentStatusResponseMessage(string pptFileId, int pptPageIndex)
        {
            // Replies with the ppt file id and page index exactly as the caller gives them.
            // Nothing is checked. The reply uses code 1006 and target OTHERS, so the sender never
            // gets its own status back.
            VRMeetingMultiplayerCurrentStatusResponseMessage outMsg = new VRMeetingMultiplayerCurrentStatusResponseMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, this.GetSendMessageSerialNum(), pptFileId, pptPageIndex);
            Debug.Log("[VRMeetingMultiplayerManager][SendCurrentStatusResponseMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + outMsg.serialNum + ", ppt id: " + pptFileId + ", page: " + pptPageIndex);
            CommonComponent.MessageInfo msgInfo = new CommonComponent.MessageInfo(NetworkTargets.OTHERS, 1006, SerializationHelper<VRMeetingMultiplayerCurrentStatusResponseMessage>.SerializeToBytes(outMsg), "", -1);
            this.SendMessage(msgInfo);
        }

        /// <summary>
        /// Receive a CurrentStatusResponse from other players.
        /// </summary>
        /// <param name="messageInfo">The network message.</param>
        private void OnReceiveCurrentStatusResponseMessage(CommonComponent.MessageInfo messageInfo)
        {
            // Deserializes the status response and, when it is not null, passes the sender id, ppt
            // file id and page index on unchanged in a CurrentStatusResponse event.
            VRMeetingMultiplayerCurrentStatusResponseMessage inMsg = SerializationHelper<VRMeetingMultiplayerCurrentStatusResponseMessage>.DeserializeFromBytes(messageInfo.data);

            if (inMsg == null)
            {
                return;
            }

            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveCurrentStatusResponseMessage] Sender: " + inMsg.senderPlayerId + ", serialNum: " + inMsg.serialNum + ", ppt id: " + inMsg.currentlyOpenedPptFileId + ", page: " + inMsg.currentlyOpenedPptPageIndex);

            // Send event.
            CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerCurrentStatusResponseEvent(inMsg.senderPlayerId, inMsg.currentlyOpenedPptFileId, inMsg.currentlyOpenedPptPageIndex));
        }
        #endregion

        #region Player Info.

        /// <summary>
        /// Receive local player mute state change notify.
        /// </summary>
        /// <param name="eventArg">The mute state.</param>
        private void OnLocalPlayerMuteStateChangeEvent(VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerMuteStateChangedEvent eventArg)
        {
            // The new mute flag is stored in the user's own record in UsersData before
            // SetLocalPlayerInfo is called. The recording, avatar and community handlers below
            // follow the same order.
            Debug.Log("[VRMeetingMultiplayerManager][OnLocalPlayerMuteStateChangeEvent] " + eventArg.isMute);
            VRMeetingDataManager.instance.UsersData.SetMyIsMute(eventArg.isMute);
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// Called when a remote player's orgId changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="orgId">The org id.</param>
        private void OnOtherPlayerOrgIdChanged(string playerId, string orgId)
        {
            // There is no empty-id check in this handler, so playerId and orgId go to
            // SetOnlineUserOrgId exactly as received. The log shows both values only in the masked
            // form from GetHideString.
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerOrgIdChanged] Player Id: " + SyncStringUtils.GetHideString(playerId) + ", orgId: " + SyncStringUtils.GetHideString(orgId));
            VRMeetingDataManager.instance.UsersData.SetOnlineUserOrgId(playerId, orgId);
        }

        /// <summary>
        /// Called when a remote player's mute state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isMute">The mute state.</param>
        private void OnOtherPlayerMuteStateChanged(string playerId, bool isMute)
        {
            // An empty or null id is ignored. Unlike the other remote handlers, this one does not
            // write the mute state into UsersData. It only raises the OtherPlayerMuteStateChanged
            // event.
            if (!string.IsNullOrEmpty(playerId))
            {
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerMuteStateChanged] Player Id: " + playerId + ", isMute: " + isMute);
                CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerOtherPlayerMuteStateChangedEvent(playerId, isMute));
            }
        }

        /// <summary>
        /// Called when a remote player's accept state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isAccept">The accept state.</param>
        private void OnOtherPlayerIsAcceptStateChanged(string playerId, bool isAccept)
        {
        }

        /// <summary>
        /// Called when a remote player's Room Owner State changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isRoomOwner">The Room Owner state.</param>
        private void OnOtherPlayerIsRoomOwnerStateChanged(string playerId, bool isRoomOwner)
        {
            // Acts only when isRoomOwner is true. A false value leaves roomOwnerId as it was, so
            // losing ownership is not recorded here.
            if (!string.IsNullOrEmpty(playerId))
            {
                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsRoomOwnerStateChanged] Player Id: " + playerId + ", isRoomOwner: " + isRoomOwner);
                if (isRoomOwner)
                {
                    // Turns the player id into a network id and then into that player's
                    // PlayerInfo, and stores PlayerInfo.playerId in roomOwnerId. If no remote
                    // player matches, the lookup returns null and roomOwnerId stays unchanged.
                    CommonComponent.PlayerInfo player = CommonComponent.NetworkManager.instance.GetRemotePlayerInfo(CommonComponent.NetworkManager.instance.GetPlayerNetworkId(playerId));
                    if (player != null)
                    {
                        roomOwnerId = player.playerId;
                    }
                }
            }
        }

        /// <summary>
        /// Called when local player's community data changed.
        /// </summary>
        /// <param name="eventArg">The community data change event.</param>
        private void OnLocalPlayerCommunityDataChanged(FriendGraphCurrentUserDataChanged eventArg)
        {
            // The fields of the event are not read. Any change to the local community data just
            // republishes the local player info.
            Debug.Log($"[VRMeetingMultiplayerManager][OnLocalPlayerCommunityDataChanged]");
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// Called when a remote player's community data changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="communityData">The Json string of community data.</param>
        private void OnOtherPlayerCommunityDataChanged(string playerId, string communityData)
        {
            // Once the id is non-empty, the raw community string is stored first, every time. It
            // stays stored even if friend graph is unsupported or the JSON fails to parse. A
            // status change is raised only when the parsed status differs from the stored one.
            if (!string.IsNullOrEmpty(playerId))
            {
                Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerCommunityDataChanged] Player Id: {playerId}");
                VRMeetingDataManager.instance.UsersData.SetOnlineUserCommunityData(playerId, communityData);
                try
                {
                    // When friend graph support is off, the method stops after storing the raw
                    // string. Online status is then never derived from the community data.
                    if(AddressBookUtils.IsSupportFriendGraph)
                    {
                        // JsonConvert throws on a null or malformed string, and the catch below
                        // logs the error. A JSON literal null gives a null result instead, and the
                        // next check skips it.
                        var communityRelationShip = Newtonsoft.Json.JsonConvert.DeserializeObject<FriendGraph.Model.UserRelationship>(communityData);
                        if (communityRelationShip != null)
                        {
                            // GetStatusType maps the OnlineStatus string to a UserStatus value.
                            // That mapped value, not the raw string, is compared with the user's
                            // current Status.
                            VRMeeting.Users.UserStatus pStatusType = AddressBook.UserStatusUtils.GetStatusType(communityRelationShip.OnlineStatus);
                            Users.User user = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                            if (user == null)
                            {
                                Debug.LogError($"[VRMeetingMultiplayerManager][OnOtherPlayerCommunityDataChanged] Player {playerId} not found.");
                            }
                            else if (user.Status != pStatusType)
                            {
                                VRMeetingDataManager.instance.UsersData.SetOnlineUserStatus(playerId, pStatusType);
                                Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerCommunityDataChanged] Player {playerId}, status string: {communityRelationShip.OnlineStatus}, user status: {pStatusType}");
                                CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent(playerId, pStatusType));
                            }
                            else
                            {
                                Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerCommunityDataChanged] Player {playerId} status not change.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch covers parsing and every step after it. An error therefore only
                    // logs, and the raw community string stored above stays in place.
                    Debug.LogError($"[VRMeetingMultiplayerManager][OnOtherPlayerCommunityDataChanged] Failed to deserialize community string of {playerId}. Ex: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Called when a remote player's caption language changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="captionLanguage">The Player's caption language.</param>
        private void OnOtherPlayerCaptionLanguageChanged(string playerId, int captionLanguage)
        {
            // The caption language is stored and its event raised every time the handler is
            // called. There is no empty-id check and no check that the value changed, so the same
            // value arriving again raises the event again.
            Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerCaptionLanguageChanged] Player Id: {SyncStringUtils.GetHideString(playerId)} Caption Language: {captionLanguage}");
            VRMeetingDataManager.instance.UsersData.SetOnlineUserCaptionLanguage(playerId, captionLanguage);

            CommonComponent.EventBus.TriggerEvent(new CaptionOtherPlayerCaptionLanguageUpdateEvent(playerId, captionLanguage));
        }

        /// <summary>
        /// Called when a remote player's IsCaptionOrMeetingAvailable changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isCaptionOrMeetingAvailable">The Player's IsCaptionOrMeetingAvailable.</param>
        private void OnOtherPlayerIsCaptionOrMeetingAvailableChanged(string playerId, bool isCaptionOrMeetingAvailable)
        {
            // Follows the same store-then-raise pattern as the caption language handler, with no
            // empty-id or change check.
            Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerIsCaptionOrMeetingAvailableChanged] Player Id: {SyncStringUtils.GetHideString(playerId)} isCaptionOrMeetingAvailable: {isCaptionOrMeetingAvailable}");
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsCaptionOrMeetingAvailable(playerId, isCaptionOrMeetingAvailable);

            CommonComponent.EventBus.TriggerEvent(new OtherPlayerIsCaptionOrMeetingAvailableUpdateEvent(playerId, isCaptionOrMeetingAvailable));
        }

        /// <summary>
        /// Called when a remote player's IsCaptionStarted changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isCaptionStarted">The Player's isCaptionStarted.</param>
        private void OnOtherPlayerIsCaptionStartedChanged(string playerId, bool isCaptionStarted)
        {
            // The caption started flag is stored and then broadcast on every call, even when it
            // has not changed.
            Debug.Log($"[VRMeetingMultiplayerManager][OnOtherPlayerIsCaptionStartedChanged] Player Id: {SyncStringUtils.GetHideString(playerId)} isCaptionStarted: {isCaptionStarted}");
            VRMeetingDataManager.instance.UsersData.SetOnlineUserIsCaptionStarted(playerId, isCaptionStarted);

            CommonComponent.EventBus.TriggerEvent(new CaptionOtherPlayerIsCaptionStartedUpdateEvent(playerId, isCaptionStarted));
        }

        #endregion

        #region Avatar Poses

        /// <summary>
        /// Reacts only to the local avatar. It copies the new avatar's pose state and the sit pose
        /// HMD height from VRMeetingAvatarManager into the user's own record, and only then
        /// publishes the player info.
        /// </summary>
        private void OnAvatarCreateEvent(VRMeeting.Events.AvatarEvents.CreateAvatarEvent eventArg)
        {
            if (!eventArg.isLocal)
            {
                return;
            }

            AvatarPoseState avatarPoseState = eventArg.avatarController.AvatarPoseState;
            Debug.Log("[VRMeetingMultiplayerManager][OnAvatarCreateEvent] Self avatar is created. Pose state = " + avatarPoseState);
            // The return values of these two setters are written straight to the log.
            Debug.Log(VRMeetingDataManager.instance.UsersData.SetMyAvatarPoseState(avatarPoseState));
            Debug.Log(VRMeetingDataManager.instance.UsersData.SetMySitPoseHmdHeight(VRMeetingAvatarManager.instance.SitPoseHmdHeight));
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// A plain request to republish. Nothing is stored before SetLocalPlayerInfo is called.
        /// </summary>
        private void OnSyncLocalAvatarInfoToNetworkEvent(VRMeeting.Events.AvatarEvents.SyncLocalAvatarInfoToNetworkEvent eventArg)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnSyncLocalAvatarInfoToNetworkEvent]");
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// Sets the user's own recording flag to true and then publishes it. OnStopRecording is the
        /// mirror of this and sets the flag to false.
        /// </summary>
        private void OnStartRecording(VRMeeting.Events.UI.StartRecordingButtonClickEvent inEvent)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnStartRecording]");
            VRMeetingDataManager.instance.UsersData.SetMyIsRecording(true);
            SetLocalPlayerInfo();
        }

        private void OnStopRecording(VRMeeting.Events.UI.StopRecordingButtonClickEvent inEvent)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnStopRecording]");
            VRMeetingDataManager.instance.UsersData.SetMyIsRecording(false);
            SetLocalPlayerInfo();
        }

        /// <summary>
        /// Send a VRMeetingMultiplayerAvatarPoseStateChangeMessage object to other players.
        /// </summary>
        public void SendAvatarPoseStateChangeMessage(AvatarPoseState poseState)
        {
            // The pose state travels as an int and is sent to OTHERS with code 1008. The sender's
            // own pose therefore reaches remote players this way and not through this client's
            // receiver.
            VRMeetingMultiplayerAvatarPoseStateChangeMessage outMsg = new VRMeetingMultiplayerAvatarPoseStateChangeMessage(VRMeetingDataManager.instance.UsersData.Me.Profile.Id, this.GetSendMessageSerialNum(), (int)poseState);
            Debug.Log("[VRMeetingMultiplayerManager][SendAvatarPoseStateChangeMessage] Sender: " + VRMeetingDataManager.instance.UsersData.Me.Profile.Id + ", serialNum: " + outMsg.serialNum + ", poseState: " + poseState);
            CommonComponent.MessageInfo msgInfo = new CommonComponent.MessageInfo(NetworkTargets.OTHERS, 1008, SerializationHelper<VRMeetingMultiplayerAvatarPoseStateChangeMessage>.SerializeToBytes(outMsg), "", -1);
            this.SendMessage(msgInfo);
        }

        /// <summary>
        /// Receive a VRMeetingMultiplayerAvatarPoseStateChangeMessage object from other players.
        /// </summary>
        /// <param name="messageInfo">The network message.</param>
        private void OnReceiveAvatarPoseStateChangeMessage(CommonComponent.MessageInfo messageInfo)
        {
            // A payload that cannot be deserialized is dropped here without any log.
            VRMeetingMultiplayerAvatarPoseStateChangeMessage inMsg = SerializationHelper<VRMeetingMultiplayerAvatarPoseStateChangeMessage>.DeserializeFromBytes(messageInfo.data);

            if (inMsg == null)
            {
                return;
            }

            // The int is cast back to AvatarPoseState without a range check, so a number outside
            // the declared values is still passed on as that enum.
            Debug.Log("[VRMeetingMultiplayerManager][OnReceiveAvatarPoseStateChangeMessage] Sender: " + inMsg.senderPlayerId + ", serialNum: " + inMsg.serialNum + ", poseState: " + (AvatarPoseState)inMsg.avatarPoseState);

            // The message holds no HMD height. The two-argument overload below supplies one by
            // reading the height already stored for that user.
            OnOtherPlayerAvatarPoseStateChanged(inMsg.senderPlayerId, (AvatarPoseState)inMsg.avatarPoseState);
        }

        /// <summary>
        /// Called when a remote player's avatar pose state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="newState">The new pose state.</param>
        private void OnOtherPlayerAvatarPoseStateChanged(string playerId, AvatarPoseState newState)
        {
            // Looks up the user, logs an error and returns if the user is gone, and otherwise
            // forwards the stored SitPoseHmdHeight. For example, if the stored height is 1.2, then
            // 1.2 is passed on and written back, so the height does not change.
            if (!string.IsNullOrEmpty(playerId))
            {
                User user = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (user == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarPoseStateChanged] Try to get player who has been removed (f1). PlayerId: " + playerId);
                    return;
                }

                OnOtherPlayerAvatarPoseStateChanged(playerId, newState, user.SitPoseHmdHeight);
            }
        }

        /// <summary>
        /// Called when a remote player's avatar pose state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="newState">The new pose state.</param>
        /// <param name="sitPoseHmdHeight">The HMD height in sit pose.</param>
        private void OnOtherPlayerAvatarPoseStateChanged(string playerId, AvatarPoseState newState, float sitPoseHmdHeight)
        {
            if (!string.IsNullOrEmpty(playerId))
            {
                // The user is looked up again because the three-argument overload can also be
                // called directly, and it must cope with a user who has already been removed.
                User user = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (user == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarPoseStateChanged] Try to get player who has been removed. PlayerId: " + playerId);
                    return;
                }

                // Nothing happens unless the pose actually changes. A new sitPoseHmdHeight that
                // comes with the same pose is ignored, because the height is written only inside
                // this branch.
                if (user.UserAvatarPoseState != newState)
                {
                    Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarPoseStateChanged] PlayerId: " + playerId + ", changed to new state: " + newState);
                    VRMeetingDataManager.instance.UsersData.SetOnlineUserAvatarPoseState(playerId, newState);
                    // The pose and the height are both written before the event is raised, so
                    // subscribers see the stored values already updated.
                    VRMeetingDataManager.instance.UsersData.SetOnlineUserSitPoseHmdHeight(playerId, sitPoseHmdHeight);

                    CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerAvatarPoseStateChangeEvent(playerId, newState));
                }
            }
        }

        /// <summary>
        /// Called when a remote player's Avatar Ik type changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="ikType">The IK Type.</param>
        private void OnOtherPlayerAvatarIkTypeChanged(string playerId, IKType ikType)
        {
            if (!string.IsNullOrEmpty(playerId))
            {
                // The short-circuit && skips an unknown player silently, with no error log, unlike
                // the pose handlers. The event is raised only when the IK type differs from the
                // stored one.
                if (VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId) != null && VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId).AvatarInfo.IkType != ikType)
                {
                    Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarIkTypeChanged] PlayerId: " + playerId + ", changed to new ik type: " + ikType);
                    VRMeetingDataManager.instance.UsersData.SetOnlineUserIkType(playerId, ikType);

                    CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerAvatarIkTypeChangeEvent(playerId, ikType));
                }
            }
        }

        /// <summary>
        /// Called when a remote player's Avatar Eye Tracking type changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="eyeTrackingType">The Eye Tracking Type.</param>
        private void OnOtherPlayerAvatarEyeTrackingTypeChanged(string playerId, EyeTrackingType eyeTrackingType)
        {
            if (!string.IsNullOrEmpty(playerId))
            {
                // Works the same way as the IK handler: an unknown player is skipped, and the
                // store and event happen only on a real change of eye tracking type.
                if (VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId) != null && VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId).AvatarInfo.EyeTrackingType != eyeTrackingType)
                {
                    Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarEyeTrackingTypeChanged] PlayerId: " + playerId + ", changed to new eye tracking type: " + eyeTrackingType);
                    VRMeetingDataManager.instance.UsersData.SetOnlineUserEyeTrackingType(playerId, eyeTrackingType);

                    CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerAvatarEyeTrackingTypeChangeEvent(playerId, eyeTrackingType));
                }
            }
        }

        /// <summary>
        /// Called when a remote player's Avatar Lip Sync type changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="lipSyncType">The Lip Sync Type.</param>
        private void OnOtherPlayerAvatarLipSyncTypeChanged(string playerId, LipSyncType lipSyncType)
        {
            if (!string.IsNullOrEmpty(playerId))
            {
                // Works the same way as the IK handler: an unknown player is skipped, and the
                // store and event happen only on a real change of lip sync type.
                if (VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId) != null && VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId).AvatarInfo.LipSyncType != lipSyncType)
                {
                    Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerAvatarLipSyncTypeChanged] PlayerId: " + playerId + ", changed to new lip sync type: " + lipSyncType);
                    VRMeetingDataManager.instance.UsersData.SetOnlineUserLipSyncType(playerId, lipSyncType);

                    CommonComponent.EventBus.TriggerEvent(new VRMeetingMultiplayerAvatarLipSyncTypeChangeEvent(playerId, lipSyncType));
                }
            }
        }


        /// <summary>
        /// Called when a remote player's Recording state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isRecording">The recording state.</param>
        private void OnOtherPlayerIsRecordingChanged(string playerId, bool isRecording)
        {
            // The log line comes before the empty-id guard, so an empty id is still logged in
            // masked form before the method does nothing.
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsRecordingChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + "  isRecording : " + isRecording);
            if (!string.IsNullOrEmpty(playerId))
            {
                User user = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (user == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsRecordingChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                    return;
                }

                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsRecordingChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to isRecording: " + isRecording);
                // There is no check for a changed value here. Every call stores the flag and
                // raises UseRecordingChange again, unlike the host handler below.
                VRMeetingDataManager.instance.UsersData.SetOnlineUserIsRecording(playerId, isRecording);

                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Multiplayer.VRMeetingMultiplayerUseRecordingChangeEvent(playerId, isRecording));

            }
        }

        /// <summary>
        /// Called when a remote player's host state changed.
        /// </summary>
        /// <param name="playerId">The player id.</param>
        /// <param name="isHost">The host state.</param>
        private void OnOtherPlayerIsHostChanged(string playerId, bool isHost)
        {
            Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsHostChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", isHost : " + isHost);
            if (!string.IsNullOrEmpty(playerId))
            {
                User user = VRMeetingDataManager.instance.UsersData.GetOnlineUser(playerId);
                if (user == null)
                {
                    Debug.LogError("[VRMeetingMultiplayerManager][OnOtherPlayerIsHostChanged] Try to get player who has been removed. PlayerId: " + SyncStringUtils.GetHideString(playerId));
                    return;
                }
                // The same host value arriving again only logs and returns, so UserIsHostChange
                // fires only on a real change.
                if (user.IsHost == isHost)
                {
                    Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsHostChanged] The isHost value not changed! Ignore it. PlayerId: " + SyncStringUtils.GetHideString(playerId) + " isHost: " + isHost);
                    return;
                }

                Debug.Log("[VRMeetingMultiplayerManager][OnOtherPlayerIsHostChanged] PlayerId: " + SyncStringUtils.GetHideString(playerId) + ", changed to isHost: " + isHost);
                VRMeetingDataManager.instance.UsersData.SetOnlineUserIsHost(playerId, isHost);

                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Multiplayer.VRMeetingMultiplayerUserIsHostChangeEvent(playerId, isHost));
            }
        }

        #endregion
    }
}
