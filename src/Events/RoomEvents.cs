namespace VRMeeting.Events.Annotation
{
    public class ClearAllLocalAnnotationEvent
    {
    }
}

namespace VRMeeting.Events.TableEvents
{
    public class RemoteCloseTableEvent
    {
        public readonly string senderPlayerId;

        public RemoteCloseTableEvent(string inSenderPlayerId)
        {
            senderPlayerId = inSenderPlayerId;
        }
    }
}

namespace VRMeeting.Events.Draw3D
{
    public class ClearDrawingLineEvent
    {
        public readonly bool isClearAll;

        public ClearDrawingLineEvent(bool inIsClearAll)
        {
            isClearAll = inIsClearAll;
        }
    }
}

namespace VRMeeting.Events.PDS.UI.ContentWindow
{
    public class PDSForcedClearAllPublishContentWindowEvent
    {
    }
}

namespace VRMeeting.Events.Caption
{
    public class CaptionOtherPlayerCaptionLanguageUpdateEvent
    {
        public readonly string playerId;
        public readonly int captionLanguage;

        public CaptionOtherPlayerCaptionLanguageUpdateEvent(string inPlayerId, int inCaptionLanguage)
        {
            playerId = inPlayerId;
            captionLanguage = inCaptionLanguage;
        }
    }

    public class CaptionOtherPlayerIsCaptionStartedUpdateEvent
    {
        public readonly string playerId;
        public readonly bool isCaptionStarted;

        public CaptionOtherPlayerIsCaptionStartedUpdateEvent(string inPlayerId, bool inIsCaptionStarted)
        {
            playerId = inPlayerId;
            isCaptionStarted = inIsCaptionStarted;
        }
    }

    public class OtherPlayerIsCaptionOrMeetingAvailableUpdateEvent
    {
        public readonly string playerId;
        public readonly bool isCaptionOrMeetingAvailable;

        public OtherPlayerIsCaptionOrMeetingAvailableUpdateEvent(string inPlayerId, bool inIsCaptionOrMeetingAvailable)
        {
            playerId = inPlayerId;
            isCaptionOrMeetingAvailable = inIsCaptionOrMeetingAvailable;
        }
    }
}

namespace VRMeeting.Events.BRB
{
    public class OnOtherPlayerBRBModeChangedEvent
    {
        public readonly string playerId;
        public readonly bool isBRBMode;

        public OnOtherPlayerBRBModeChangedEvent(string inPlayerId, bool inIsBRBMode)
        {
            playerId = inPlayerId;
            isBRBMode = inIsBRBMode;
        }
    }

    public class OnLocalBRBModeChangedEvent
    {
        public readonly bool isBRBMode;

        public OnLocalBRBModeChangedEvent(bool inIsBRBMode)
        {
            isBRBMode = inIsBRBMode;
        }
    }
}

namespace VRMeeting.Events.VoiceChat
{
    public class VoiceChatLocalPlayerMuteStateChangedEvent
    {
        public readonly bool isMute;

        public VoiceChatLocalPlayerMuteStateChangedEvent(bool inIsMute)
        {
            isMute = inIsMute;
        }
    }
}

namespace VRMeeting.Events.AvatarEvents
{
    public class CreateAvatarEvent
    {
        public readonly bool isLocal;
        public readonly VRAvatar.AvatarController avatarController;

        public CreateAvatarEvent(bool inIsLocal, VRAvatar.AvatarController inAvatarController)
        {
            isLocal = inIsLocal;
            avatarController = inAvatarController;
        }
    }

    public class SyncLocalAvatarInfoToNetworkEvent
    {
    }
}

namespace VRMeeting.Events.UI
{
    public class StartRecordingButtonClickEvent
    {
    }

    public class StopRecordingButtonClickEvent
    {
    }

    /// <summary>
    /// A click the user makes on the UI (for its sound).
    /// </summary>
    public class ClickEvent
    {
    }
}

namespace VRMeeting.Events.FriendGraph
{
    public class FriendGraphCurrentUserDataChanged
    {
    }
}
