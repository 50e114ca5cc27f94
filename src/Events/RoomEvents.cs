/*
 * Message types for rooms, players, captions, voice chat, avatars and UI. Most classes put their
 * constructor arguments into readonly fields and have no behavior, so a payload cannot change once
 * it is built. Classes with no fields are plain signals, where the type alone is the message.
 * Events about another player pair that player's id with the new value, and events about the local
 * user carry only the value. The download click payload is the one exception: its fields are
 * public and writable, and they are set after construction.
 */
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
        /// <summary>
        /// Stored exactly as given, with no null or empty check, so a listener sees whatever id the
        /// sender passed.
        /// </summary>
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
        /// <summary>
        /// Set once by the constructor. A listener branches on it to choose between clearing
        /// everything and a narrower clear.
        /// </summary>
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
        /// <summary>
        /// A plain int with no range check here, so any value reaches the listeners unchanged.
        /// </summary>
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
        /// <summary>
        /// One flag covers both captions and meetings, so this event alone cannot tell a listener
        /// which of the two made it true.
        /// </summary>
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

    /// <summary>
    /// Unlike OnOtherPlayerBRBModeChangedEvent it carries no player id; it holds only the mode
    /// flag.
    /// </summary>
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
    /// <summary>
    /// The local player stopped speaking; the count is how many voice packets the speech took.
    /// </summary>
    public class VoiceChatLocalPlayerStoppedSpeakingEvent
    {
        public readonly int packetCount;

        public VoiceChatLocalPlayerStoppedSpeakingEvent(int inPacketCount)
        {
            packetCount = inPacketCount;
        }
    }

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
        /// <summary>
        /// The same controller object the sender holds is handed on. There is no lookup by id, so
        /// listeners act on it directly.
        /// </summary>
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
    /// <summary>
    /// This class has no fields, so start and stop are two separate types rather than one event
    /// with a flag.
    /// </summary>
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

    public class FileOpUiEvents
    {
        /// <summary>
        /// A file to download: where it lands, its name and the folder (owner) it belongs under.
        /// </summary>
        public class DownloadFileBtnClickEvent
        {
            /// <summary>
            /// Public and writable, unlike the readonly fields of the other payloads. A sender
            /// fills these with an object initializer, and a listener could change them in flight.
            /// </summary>
            public string landingPath;
            public string filename;
            public string underFolder;
        }
    }
}

namespace VRMeeting.Events.FriendGraph
{
    public class FriendGraphCurrentUserDataChanged
    {
    }
}
