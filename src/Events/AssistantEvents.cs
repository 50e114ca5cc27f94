/*
 * Defines immutable event payloads spread over several namespaces: assistant conversation,
 * host-control panels, synced menus, the local mic, speech to text, AI, NPCs and portal transit.
 * Each class only copies its constructor arguments into public readonly fields and has no other
 * behavior. Classes with no members carry their meaning through their type alone.
 */
namespace VRMeeting.Events.Assistant
{
    public class StartAssistantConversationEvent
    {
        /// <summary>
        /// StopAssistantConversationEvent carries the same two fields, so a start and a stop
        /// describe the input mode and hand in the same way.
        /// </summary>
        public readonly bool isVoiceCommand;
        public readonly CommonComponent.Hand hand;

        public StartAssistantConversationEvent(bool inIsVoiceCommand, CommonComponent.Hand inHand)
        {
            isVoiceCommand = inIsVoiceCommand;
            hand = inHand;
        }
    }

    public class StopAssistantConversationEvent
    {
        public readonly bool isVoiceCommand;
        public readonly CommonComponent.Hand hand;

        public StopAssistantConversationEvent(bool inIsVoiceCommand, CommonComponent.Hand inHand)
        {
            isVoiceCommand = inIsVoiceCommand;
            hand = inHand;
        }
    }

    /// <summary>
    /// Has no fields, so the type itself is the whole message, as with the other empty classes
    /// here.
    /// </summary>
    public class ChangeAssistantSolutionEvent
    {
    }

    public class SaveQuestionTextResponseEvent
    {
        public readonly int uId;
        public readonly string textContent;

        public SaveQuestionTextResponseEvent(int inUId, string inTextContent)
        {
            uId = inUId;
            textContent = inTextContent;
        }
    }

    public class SaveAnswerTextResponseEvent
    {
        public readonly string textContent;

        public SaveAnswerTextResponseEvent(string inTextContent)
        {
            textContent = inTextContent;
        }
    }

    public class SaveAudioResponseEvent
    {
        /// <summary>
        /// The array reference is stored, not copied, so later changes to the caller's array show
        /// through this event.
        /// </summary>
        public readonly byte[] audioContent;

        public SaveAudioResponseEvent(byte[] inAudioContent)
        {
            audioContent = inAudioContent;
        }
    }

    public class CreateNewMessageEvent
    {
    }

    public class ErrorResponseEvent
    {
    }

    public class WaitResponseStatusEvent
    {
        /// <summary>
        /// A single class with a flag, whereas the NPC chat UI below uses a separate empty class
        /// for showing and for hiding.
        /// </summary>
        public readonly bool isShow;

        public WaitResponseStatusEvent(bool inIsShow)
        {
            isShow = inIsShow;
        }
    }

    public class ShowNpcAiChatUiEvent
    {
    }

    public class HideNpcAiChatUiEvent
    {
    }
}

namespace VRMeeting.Events.HostControl
{
    public class AIChatPanelOpenEvent
    {
        /// <summary>
        /// Holds a reference to a scene object. If that object is destroyed later, the reference
        /// compares equal to null in Unity.
        /// </summary>
        public readonly UnityEngine.GameObject panel;

        public AIChatPanelOpenEvent(UnityEngine.GameObject inPanel)
        {
            panel = inPanel;
        }
    }

    public class AIChatPanelCloseEvent
    {
    }
}

namespace VRMeeting.Events.SyncMenu
{
    public class PDSClosePanelEvent
    {
        public enum PanelType
        {
            HostControlPanel,
        }

        /// <summary>
        /// Readonly, so the panel kind is fixed at construction.
        /// </summary>
        public readonly PanelType panelType;

        public PDSClosePanelEvent(PanelType inPanelType)
        {
            panelType = inPanelType;
        }
    }
}

namespace VRMeeting.Events.LocalMic
{
    public class LocalMicMuteEvent
    {
    }

    public class LocalMicUnmuteEvent
    {
    }
}

namespace VRMeeting.Events.SpeechToText
{
    public class LocalStartSpeechToTextEventEx
    {
        /// <summary>
        /// Neither callback is checked, so a null passed in is stored as null.
        /// </summary>
        public readonly System.Action<VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextRecognizeResult> onRecognize;
        public readonly System.Action<VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextHandlerProcessingResponse> onProcessingNotify;
        public readonly VRPrototype.VoiceRecognition.Definitions.LanguageCode languageCode;

        public LocalStartSpeechToTextEventEx(System.Action<VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextRecognizeResult> inOnRecognize, System.Action<VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextHandlerProcessingResponse> inOnProcessingNotify, VRPrototype.VoiceRecognition.Definitions.LanguageCode inLanguageCode)
        {
            onRecognize = inOnRecognize;
            onProcessingNotify = inOnProcessingNotify;
            languageCode = inLanguageCode;
        }
    }

    public class LocalStopSpeechToTextEvent
    {
    }
}

namespace VRMeeting.Events.AI
{
    public class VoiceSentToServerEvent
    {
    }
}

namespace VRMeeting.Npc.Event
{
    public class NpcReceiveAudioClipEvent
    {
        /// <summary>
        /// The clip reference is stored as given, not copied.
        /// </summary>
        public readonly UnityEngine.AudioClip audioClip;

        public NpcReceiveAudioClipEvent(UnityEngine.AudioClip inAudioClip)
        {
            audioClip = inAudioClip;
        }
    }

    public class NpcResetToStartEvent
    {
    }
}

namespace VRMeeting.Viverse.Events
{
    public class ViverseUseSuperAppPortalTransitToOtherRoomEvent
    {
        public readonly VRMeeting.Viverse.Portal.ViverseSuperAppPortalModel portalModel;
        /// <summary>
        /// The callback is stored here and never invoked by this class.
        /// </summary>
        public readonly System.Action onPortalOpened;

        public ViverseUseSuperAppPortalTransitToOtherRoomEvent(VRMeeting.Viverse.Portal.ViverseSuperAppPortalModel inPortalModel, System.Action inOnPortalOpened)
        {
            portalModel = inPortalModel;
            onPortalOpened = inOnPortalOpened;
        }
    }
}
