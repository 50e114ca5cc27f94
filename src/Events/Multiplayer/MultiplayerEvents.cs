/*
 * Declares immutable payloads for multiplayer notices. They cover closing or unsharing screen
 * content, casting to screens, environment and volume changes, web-view cursors, alive and ack
 * messages, and changes to other players' state. Every class copies its constructor arguments into
 * public readonly fields and does nothing else. The classes up to VRMeetingMultiplayerAckEvent
 * name the sending player senderPlayerId, and the state-change classes after it name the player
 * concerned playerId. The three using directives supply the types of the avatar and user-status
 * fields.
 */
using VRAvatar;
using VRMeeting.AvatarGestureEnum;
using VRMeeting.Users;

namespace VRMeeting.Events.Multiplayer
{
    public class VRMeetingMultiplayerClosePptEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenIndex;
        public readonly string fileId;

        /// <summary>
        /// Parameter order is sender, screenIndex, fileId, whereas the picture and movie close
        /// events take fileId before screenIndex. Because int and string differ, the compiler
        /// rejects swapped arguments.
        /// </summary>
        public VRMeetingMultiplayerClosePptEvent(string inSenderPlayerId, int inScreenIndex, string inFileId)
        {
            senderPlayerId = inSenderPlayerId;
            screenIndex = inScreenIndex;
            fileId = inFileId;
        }
    }

    public class VRMeetingMultiplayerClosePicEvent
    {
        public readonly string senderPlayerId;
        public readonly string fileId;
        public readonly int screenIndex;

        /// <summary>
        /// fileId comes before screenIndex here, unlike VRMeetingMultiplayerClosePptEvent.
        /// </summary>
        public VRMeetingMultiplayerClosePicEvent(string inSenderPlayerId, string inFileId, int inScreenIndex)
        {
            senderPlayerId = inSenderPlayerId;
            fileId = inFileId;
            screenIndex = inScreenIndex;
        }
    }

    public class VRMeetingMultiplayerCloseMovEvent
    {
        public readonly string senderPlayerId;
        public readonly string fileId;
        public readonly int screenIndex;

        public VRMeetingMultiplayerCloseMovEvent(string inSenderPlayerId, string inFileId, int inScreenIndex)
        {
            senderPlayerId = inSenderPlayerId;
            fileId = inFileId;
            screenIndex = inScreenIndex;
        }
    }

    public class VRMeetingMultiplayerUnSharePdfEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenIndex;

        public VRMeetingMultiplayerUnSharePdfEvent(string inSenderPlayerId, int inScreenIndex)
        {
            senderPlayerId = inSenderPlayerId;
            screenIndex = inScreenIndex;
        }
    }

    public class VRMeetingMultiplayerScreenCloseEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenIndex;

        public VRMeetingMultiplayerScreenCloseEvent(string inSenderPlayerId, int inScreenIndex)
        {
            senderPlayerId = inSenderPlayerId;
            screenIndex = inScreenIndex;
        }
    }

    public class VRMeetingMultiplayerExtraScreenCloseEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenId;

        public VRMeetingMultiplayerExtraScreenCloseEvent(string inSenderPlayerId, int inScreenId)
        {
            senderPlayerId = inSenderPlayerId;
            screenId = inScreenId;
        }
    }

    public class VRMeetingMultiplayerClose3DModelEvent
    {
        public readonly string senderPlayerId;
        public readonly bool closeAll;
        public readonly int modelIndex;

        /// <summary>
        /// closeAll and modelIndex are stored independently, and the constructor does not relate
        /// them. modelIndex is an int, unlike the long modelId used in the 3D model events
        /// elsewhere.
        /// </summary>
        public VRMeetingMultiplayerClose3DModelEvent(string inSenderPlayerId, bool inCloseAll, int inModelIndex)
        {
            senderPlayerId = inSenderPlayerId;
            closeAll = inCloseAll;
            modelIndex = inModelIndex;
        }
    }

    public class VRMeetingMultiplayerPublicNoteEvent
    {
        /// <summary>
        /// Carries only the sender. VRMeetingMultiplayerAnnotationEvent has the same shape but is a
        /// separate type.
        /// </summary>
        public readonly string senderPlayerId;

        public VRMeetingMultiplayerPublicNoteEvent(string inSenderPlayerId)
        {
            senderPlayerId = inSenderPlayerId;
        }
    }

    public class VRMeetingMultiplayerUnShareWebViewEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// A string id. The web-view cursor events below use the same syncId field.
        /// </summary>
        public readonly string syncId;

        public VRMeetingMultiplayerUnShareWebViewEvent(string inSenderPlayerId, string inSyncId)
        {
            senderPlayerId = inSenderPlayerId;
            syncId = inSyncId;
        }
    }

    public class VRMeetingMultiplayerAnnotationEvent
    {
        public readonly string senderPlayerId;

        public VRMeetingMultiplayerAnnotationEvent(string inSenderPlayerId)
        {
            senderPlayerId = inSenderPlayerId;
        }
    }

    public class VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenIndex;
        /// <summary>
        /// Only the cast event carries this flag.
        /// VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexEvent has only the sender and the
        /// index.
        /// </summary>
        public readonly bool isOccupiedByRoomCreator;

        public VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent(string inSenderPlayerId, int inScreenIndex, bool inIsOccupiedByRoomCreator)
        {
            senderPlayerId = inSenderPlayerId;
            screenIndex = inScreenIndex;
            isOccupiedByRoomCreator = inIsOccupiedByRoomCreator;
        }
    }

    public class VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexEvent
    {
        public readonly string senderPlayerId;
        public readonly int screenIndex;

        public VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexEvent(string inSenderPlayerId, int inScreenIndex)
        {
            senderPlayerId = inSenderPlayerId;
            screenIndex = inScreenIndex;
        }
    }

    public class VRMeetingMultiplayerRequestReloadBigScreenEvent
    {
        public readonly string senderPlayerId;

        public VRMeetingMultiplayerRequestReloadBigScreenEvent(string inSenderPlayerId)
        {
            senderPlayerId = inSenderPlayerId;
        }
    }

    public class VRMeetingMultiplayerCurrentStatusResponseEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// Reports one file id and one page index, both stored as given.
        /// </summary>
        public readonly string pptFileId;
        public readonly int pptPageIndex;

        public VRMeetingMultiplayerCurrentStatusResponseEvent(string inSenderPlayerId, string inPptFileId, int inPptPageIndex)
        {
            senderPlayerId = inSenderPlayerId;
            pptFileId = inPptFileId;
            pptPageIndex = inPptPageIndex;
        }
    }

    public class VRMeetingMultiplayerChangeEnvironmentEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// The scene name is stored as given, with no check that it is empty or valid.
        /// </summary>
        public readonly string sceneName;

        public VRMeetingMultiplayerChangeEnvironmentEvent(string inSenderPlayerId, string inSceneName)
        {
            senderPlayerId = inSenderPlayerId;
            sceneName = inSceneName;
        }
    }

    public class VRMeetingMultiplayerSetMovieVolumeEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// Stored as given, with no clamping. VRMeetingMultiplayerSetWebViewVolumeEvent follows the
        /// same pattern.
        /// </summary>
        public readonly float movie01Volume;

        public VRMeetingMultiplayerSetMovieVolumeEvent(string inSenderPlayerId, float inMovie01Volume)
        {
            senderPlayerId = inSenderPlayerId;
            movie01Volume = inMovie01Volume;
        }
    }

    public class VRMeetingMultiplayerSetWebViewVolumeEvent
    {
        public readonly string senderPlayerId;
        public readonly float webView01Volume;

        public VRMeetingMultiplayerSetWebViewVolumeEvent(string inSenderPlayerId, float inWebView01Volume)
        {
            senderPlayerId = inSenderPlayerId;
            webView01Volume = inWebView01Volume;
        }
    }

    public class VRMeetingMultiplayerWebViewCursorPosEvent
    {
        public readonly string senderPlayerId;
        public readonly string syncId;
        /// <summary>
        /// Both coordinates are floats stored without clamping or any check.
        /// </summary>
        public readonly float x;
        public readonly float y;

        public VRMeetingMultiplayerWebViewCursorPosEvent(string inSenderPlayerId, string inSyncId, float inX, float inY)
        {
            senderPlayerId = inSenderPlayerId;
            syncId = inSyncId;
            x = inX;
            y = inY;
        }
    }

    public class VRMeetingMultiplayerWebViewCursorTypeEvent
    {
        public readonly string senderPlayerId;
        public readonly string syncId;
        /// <summary>
        /// The cursor type is a plain int, not an enum, so the constructor accepts any value.
        /// </summary>
        public readonly int type;

        public VRMeetingMultiplayerWebViewCursorTypeEvent(string inSenderPlayerId, string inSyncId, int inType)
        {
            senderPlayerId = inSenderPlayerId;
            syncId = inSyncId;
            type = inType;
        }
    }

    public class VRMeetingMultiplayerAliveEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// An int counter with no check for order or overflow in this class.
        /// </summary>
        public readonly int serialNum;

        public VRMeetingMultiplayerAliveEvent(string inSenderPlayerId, int inSerialNum)
        {
            senderPlayerId = inSenderPlayerId;
            serialNum = inSerialNum;
        }
    }

    public class VRMeetingMultiplayerAckEvent
    {
        public readonly string senderPlayerId;
        /// <summary>
        /// These two fields have the same types as senderPlayerId and serialNum in
        /// VRMeetingMultiplayerAliveEvent, so an ack can name a particular alive message.
        /// </summary>
        public readonly string originalSenderId;
        public readonly int originalSerialNum;

        public VRMeetingMultiplayerAckEvent(string inSenderPlayerId, string inOriginalSenderId, int inOriginalSerialNum)
        {
            senderPlayerId = inSenderPlayerId;
            originalSenderId = inOriginalSenderId;
            originalSerialNum = inOriginalSerialNum;
        }
    }

    public class VRMeetingMultiplayerOtherPlayerMuteStateChangedEvent
    {
        public readonly string playerId;
        /// <summary>
        /// One class covers both mute and unmute through the flag.
        /// </summary>
        public readonly bool isMute;

        public VRMeetingMultiplayerOtherPlayerMuteStateChangedEvent(string inPlayerId, bool inIsMute)
        {
            playerId = inPlayerId;
            isMute = inIsMute;
        }
    }

    public class VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent
    {
        public readonly string playerId;
        /// <summary>
        /// The status is stored as given.
        /// </summary>
        public readonly UserStatus status;

        public VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent(string inPlayerId, UserStatus inStatus)
        {
            playerId = inPlayerId;
            status = inStatus;
        }
    }

    public class VRMeetingMultiplayerAvatarPoseStateChangeEvent
    {
        public readonly string playerId;
        /// <summary>
        /// This class and the three after it each carry one avatar setting for one player.
        /// </summary>
        public readonly AvatarPoseState poseState;

        public VRMeetingMultiplayerAvatarPoseStateChangeEvent(string inPlayerId, AvatarPoseState inPoseState)
        {
            playerId = inPlayerId;
            poseState = inPoseState;
        }
    }

    public class VRMeetingMultiplayerAvatarIkTypeChangeEvent
    {
        public readonly string playerId;
        public readonly IKType ikType;

        public VRMeetingMultiplayerAvatarIkTypeChangeEvent(string inPlayerId, IKType inIkType)
        {
            playerId = inPlayerId;
            ikType = inIkType;
        }
    }

    public class VRMeetingMultiplayerAvatarEyeTrackingTypeChangeEvent
    {
        public readonly string playerId;
        public readonly EyeTrackingType eyeTrackingType;

        public VRMeetingMultiplayerAvatarEyeTrackingTypeChangeEvent(string inPlayerId, EyeTrackingType inEyeTrackingType)
        {
            playerId = inPlayerId;
            eyeTrackingType = inEyeTrackingType;
        }
    }

    public class VRMeetingMultiplayerAvatarLipSyncTypeChangeEvent
    {
        public readonly string playerId;
        public readonly LipSyncType lipSyncType;

        public VRMeetingMultiplayerAvatarLipSyncTypeChangeEvent(string inPlayerId, LipSyncType inLipSyncType)
        {
            playerId = inPlayerId;
            lipSyncType = inLipSyncType;
        }
    }

    public class VRMeetingMultiplayerUseRecordingChangeEvent
    {
        public readonly string playerId;
        /// <summary>
        /// The following classes each pair a playerId with one bool flag.
        /// </summary>
        public readonly bool isRecording;

        public VRMeetingMultiplayerUseRecordingChangeEvent(string inPlayerId, bool inIsRecording)
        {
            playerId = inPlayerId;
            isRecording = inIsRecording;
        }
    }

    public class VRMeetingMultiplayerUserIsHostChangeEvent
    {
        public readonly string playerId;
        public readonly bool isHost;

        public VRMeetingMultiplayerUserIsHostChangeEvent(string inPlayerId, bool inIsHost)
        {
            playerId = inPlayerId;
            isHost = inIsHost;
        }
    }

    public class VRMeetingMultiplayerOtherUserSettingsAllowPermissionRequestChangeEvent
    {
        public readonly string playerId;
        public readonly bool isAllow;

        public VRMeetingMultiplayerOtherUserSettingsAllowPermissionRequestChangeEvent(string inPlayerId, bool inIsAllow)
        {
            playerId = inPlayerId;
            isAllow = inIsAllow;
        }
    }

    public class VRMeetingMultiplayerOtherUserPlayerIsPlaying360VideoChangedEvent
    {
        public readonly string playerId;
        /// <summary>
        /// The same field name appears in
        /// VRMeetingMultiplayerOtherUserPlayerIsPlaying360ImageChangedEvent. Only the class tells
        /// video from image.
        /// </summary>
        public readonly bool isPlaying360;

        public VRMeetingMultiplayerOtherUserPlayerIsPlaying360VideoChangedEvent(string inPlayerId, bool inIsPlaying360)
        {
            playerId = inPlayerId;
            isPlaying360 = inIsPlaying360;
        }
    }

    public class VRMeetingMultiplayerOtherUserPlayerIsPlaying360ImageChangedEvent
    {
        public readonly string playerId;
        public readonly bool isPlaying360;

        public VRMeetingMultiplayerOtherUserPlayerIsPlaying360ImageChangedEvent(string inPlayerId, bool inIsPlaying360)
        {
            playerId = inPlayerId;
            isPlaying360 = inIsPlaying360;
        }
    }

    public class VRMeetingMultiplayerOtherUserPlayerIsGuestChangedEvent
    {
        /// <summary>
        /// Guest and external-guest changes are separate classes with separate flags, so one event
        /// does not update the other flag.
        /// </summary>
        public readonly string playerId;
        public readonly bool isGuest;

        public VRMeetingMultiplayerOtherUserPlayerIsGuestChangedEvent(string inPlayerId, bool inIsGuest)
        {
            playerId = inPlayerId;
            isGuest = inIsGuest;
        }
    }

    public class VRMeetingMultiplayerOtherUserPlayerIsExternalGuestChangedEvent
    {
        public readonly string playerId;
        public readonly bool isExternalGuest;

        public VRMeetingMultiplayerOtherUserPlayerIsExternalGuestChangedEvent(string inPlayerId, bool inIsExternalGuest)
        {
            playerId = inPlayerId;
            isExternalGuest = inIsExternalGuest;
        }
    }

    public class OtherPlayerLeftRoomEvent
    {
        /// <summary>
        /// Carries only the id of the player who left.
        /// </summary>
        public readonly string playerId;

        public OtherPlayerLeftRoomEvent(string inPlayerId)
        {
            playerId = inPlayerId;
        }
    }
}
