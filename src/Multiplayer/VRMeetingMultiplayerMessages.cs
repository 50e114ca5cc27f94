/*
 * Defines the payloads that players exchange in a meeting room. Every type derives from the base
 * message, so each one carries a sender's player id and that sender's serial number for the
 * message. Each type has two constructors. The empty one leaves every field at its default. The
 * full one hands sender and serial to the base constructor and then copies its own fields
 * unchanged, with no checks or clamping. Types with no fields of their own are the message by
 * their type alone.
 */
using System;

namespace VRMeeting.Multiplayer
{

    /// <summary>
    /// What every room message carries: who sent it and the sender's serial number for it.
    /// </summary>
    [Serializable]
    public class VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// The id of the player who built this message; nothing here checks it for null or empty.
        /// </summary>
        public string senderPlayerId;
        /// <summary>
        /// The sender sets this number, so the same number from two senders names two different
        /// messages. The pair of sender id and serial is what an ack refers back to.
        /// </summary>
        public int serialNum;

        /// <summary>
        /// Leaves senderPlayerId null and serialNum 0 until the fields are set.
        /// </summary>
        public VRMeetingMultiplayerMessage()
        {
        }

        /// <summary>
        /// Every full constructor of the derived types routes its first two arguments through here.
        /// </summary>
        public VRMeetingMultiplayerMessage(string inSenderPlayerId, int inSerialNum)
        {
            senderPlayerId = inSenderPlayerId;
            serialNum = inSerialNum;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerClearBigScreenContentWithScreenIndexMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// The screen is named by an int index with no range check, so a negative or too large
        /// index is carried as given.
        /// </summary>
        public int screenIndex;

        public VRMeetingMultiplayerClearBigScreenContentWithScreenIndexMessage()
        {
        }

        public VRMeetingMultiplayerClearBigScreenContentWithScreenIndexMessage(string inSenderPlayerId, int inSerialNum, int inScreenIndex) : base(inSenderPlayerId, inSerialNum)
        {
            screenIndex = inScreenIndex;
        }
    }

    /// <summary>
    /// Has no fields beyond the base ones; the type alone asks for the reload.
    /// </summary>
    [Serializable]
    public class VRMeetingMultiplayerRequestReloadBigScreenMessage : VRMeetingMultiplayerMessage
    {
        public VRMeetingMultiplayerRequestReloadBigScreenMessage()
        {
        }

        public VRMeetingMultiplayerRequestReloadBigScreenMessage(string inSenderPlayerId, int inSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerClearAllMessage : VRMeetingMultiplayerMessage
    {
        public VRMeetingMultiplayerClearAllMessage()
        {
        }

        public VRMeetingMultiplayerClearAllMessage(string inSenderPlayerId, int inSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerCurrentStatusResponseMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// Together with the page index below, this is the file id and page that the sender reports
        /// as currently open.
        /// </summary>
        public string currentlyOpenedPptFileId;
        public int currentlyOpenedPptPageIndex;

        public VRMeetingMultiplayerCurrentStatusResponseMessage()
        {
        }

        public VRMeetingMultiplayerCurrentStatusResponseMessage(string inSenderPlayerId, int inSerialNum, string inCurrentlyOpenedPptFileId, int inCurrentlyOpenedPptPageIndex) : base(inSenderPlayerId, inSerialNum)
        {
            currentlyOpenedPptFileId = inCurrentlyOpenedPptFileId;
            currentlyOpenedPptPageIndex = inCurrentlyOpenedPptPageIndex;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerAvatarPoseStateChangeMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// The pose state travels as a plain int, not a named enum, so sender and receiver must
        /// agree on what its values mean.
        /// </summary>
        public int avatarPoseState;

        public VRMeetingMultiplayerAvatarPoseStateChangeMessage()
        {
        }

        public VRMeetingMultiplayerAvatarPoseStateChangeMessage(string inSenderPlayerId, int inSerialNum, int inAvatarPoseState) : base(inSenderPlayerId, inSerialNum)
        {
            avatarPoseState = inAvatarPoseState;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerCloseScreenMessage : VRMeetingMultiplayerMessage
    {
        public VRMeetingMultiplayerCloseScreenMessage()
        {
        }

        public VRMeetingMultiplayerCloseScreenMessage(string inSenderPlayerId, int inSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
        }
    }

    /// <summary>
    /// Names the screen by index, unlike the close screen message, which carries no screen at all.
    /// </summary>
    [Serializable]
    public class VRMeetingMultiplayerCloseScreenWithScreenIndexMessage : VRMeetingMultiplayerMessage
    {
        public int screenIndex;

        public VRMeetingMultiplayerCloseScreenWithScreenIndexMessage()
        {
        }

        public VRMeetingMultiplayerCloseScreenWithScreenIndexMessage(string inSenderPlayerId, int inSerialNum, int inScreenIndex) : base(inSenderPlayerId, inSerialNum)
        {
            screenIndex = inScreenIndex;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerCloseExtraScreenMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// This is named screenId, not screenIndex like the other screen messages, and it is the
        /// only field this message adds.
        /// </summary>
        public int screenId;

        public VRMeetingMultiplayerCloseExtraScreenMessage()
        {
        }

        public VRMeetingMultiplayerCloseExtraScreenMessage(string inSenderPlayerId, int inSerialNum, int inScreenId) : base(inSenderPlayerId, inSerialNum)
        {
            screenId = inScreenId;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage : VRMeetingMultiplayerMessage
    {
        public int screenIndex;
        /// <summary>
        /// The caller supplies this flag alongside the index; the message does not derive it.
        /// </summary>
        public bool isOccupiedByRoomCreator;

        public VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage()
        {
        }

        public VRMeetingMultiplayerCastPDSScreenWithScreenIndexMessage(string inSenderPlayerId, int inSerialNum, int inScreenIndex, bool inIsOccupiedByRoomCreator) : base(inSenderPlayerId, inSerialNum)
        {
            screenIndex = inScreenIndex;
            isOccupiedByRoomCreator = inIsOccupiedByRoomCreator;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// Carries only the index, with no flag, unlike the cast message above.
        /// </summary>
        public int screenIndex;

        public VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage()
        {
        }

        public VRMeetingMultiplayerUnCastPDSScreenWithScreenIndexMessage(string inSenderPlayerId, int inSerialNum, int inScreenIndex) : base(inSenderPlayerId, inSerialNum)
        {
            screenIndex = inScreenIndex;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerChangeEnvironmentMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// The scene name is sent as text; null or empty is passed through as given.
        /// </summary>
        public string sceneName;

        public VRMeetingMultiplayerChangeEnvironmentMessage()
        {
        }

        public VRMeetingMultiplayerChangeEnvironmentMessage(string inSenderPlayerId, int inSerialNum, string inSceneName) : base(inSenderPlayerId, inSerialNum)
        {
            sceneName = inSceneName;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerSetMovieVolumeMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// A float sent as given with no range enforced, so any value, including a negative one,
        /// reaches the receiver.
        /// </summary>
        public float movie01Volume;

        public VRMeetingMultiplayerSetMovieVolumeMessage()
        {
        }

        public VRMeetingMultiplayerSetMovieVolumeMessage(string inSenderPlayerId, int inSerialNum, float inMovie01Volume) : base(inSenderPlayerId, inSerialNum)
        {
            movie01Volume = inMovie01Volume;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerSetWebViewVolumeMessage : VRMeetingMultiplayerMessage
    {
        public float webView01Volume;

        public VRMeetingMultiplayerSetWebViewVolumeMessage()
        {
        }

        public VRMeetingMultiplayerSetWebViewVolumeMessage(string inSenderPlayerId, int inSerialNum, float inWebView01Volume) : base(inSenderPlayerId, inSerialNum)
        {
            webView01Volume = inWebView01Volume;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerWebViewCursorPosMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// Names which synced view the position below belongs to.
        /// </summary>
        public string syncId;
        /// <summary>
        /// x and y are plain floats; their units and range are not set here.
        /// </summary>
        public float x;
        public float y;

        public VRMeetingMultiplayerWebViewCursorPosMessage()
        {
        }

        public VRMeetingMultiplayerWebViewCursorPosMessage(string inSenderPlayerId, int inSerialNum, string inSyncId, float inX, float inY) : base(inSenderPlayerId, inSerialNum)
        {
            syncId = inSyncId;
            x = inX;
            y = inY;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerWebViewCursorTypeMessage : VRMeetingMultiplayerMessage
    {
        public string syncId;
        /// <summary>
        /// The cursor type is a plain int, paired with syncId the same way as in the position
        /// message.
        /// </summary>
        public int type;

        public VRMeetingMultiplayerWebViewCursorTypeMessage()
        {
        }

        public VRMeetingMultiplayerWebViewCursorTypeMessage(string inSenderPlayerId, int inSerialNum, string inSyncId, int inType) : base(inSenderPlayerId, inSerialNum)
        {
            syncId = inSyncId;
            type = inType;
        }
    }

    /// <summary>
    /// No payload: the type and the base fields are the whole message.
    /// </summary>
    [Serializable]
    public class VRMeetingMultiplayerAliveMessage : VRMeetingMultiplayerMessage
    {
        public VRMeetingMultiplayerAliveMessage()
        {
        }

        public VRMeetingMultiplayerAliveMessage(string inSenderPlayerId, int inSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerAckMessage : VRMeetingMultiplayerMessage
    {
        /// <summary>
        /// These two fields name the message being acknowledged, while the base fields name the
        /// acknowledgment itself. For example, if player A sends serial 7 and player B acknowledges
        /// it, B builds an ack with B's own id and serial, followed by A and 7.
        /// </summary>
        public string originalSenderId;
        public int originalSerialNum;

        public VRMeetingMultiplayerAckMessage()
        {
        }

        public VRMeetingMultiplayerAckMessage(string inSenderPlayerId, int inSerialNum, string inOriginalSenderId, int inOriginalSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
            originalSenderId = inOriginalSenderId;
            originalSerialNum = inOriginalSerialNum;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerLightAnimChangeMessage : VRMeetingMultiplayerMessage
    {
        public string animatorId;
        /// <summary>
        /// Both the animator id and its value are strings, so any number or state sent here must be
        /// parsed by the receiver.
        /// </summary>
        public string animatorValue;

        public VRMeetingMultiplayerLightAnimChangeMessage()
        {
        }

        public VRMeetingMultiplayerLightAnimChangeMessage(string inSenderPlayerId, int inSerialNum, string inAnimatorId, string inAnimatorValue) : base(inSenderPlayerId, inSerialNum)
        {
            animatorId = inAnimatorId;
            animatorValue = inAnimatorValue;
        }
    }

    [Serializable]
    public class VRMeetingMultiplayerPlay3DModelMessage : VRMeetingMultiplayerMessage
    {
        public VRMeetingMultiplayerPlay3DModelMessage()
        {
        }

        public VRMeetingMultiplayerPlay3DModelMessage(string inSenderPlayerId, int inSerialNum) : base(inSenderPlayerId, inSerialNum)
        {
        }
    }
}
