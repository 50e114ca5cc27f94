/*
 * Defines plain message classes sent on the event bus to drive the AI NPC chat UI. They carry text
 * for creating or appending to user and NPC bubbles, a status change, a solution name update, or
 * nothing at all. Each payload field is readonly and set only in the constructor.
 */
namespace VRMeeting.UI.Event
{
    public class AppendLatestAiNpcChatTextEvent
    {
        public readonly string text;

        public AppendLatestAiNpcChatTextEvent(string inText)
        {
            text = inText;
        }
    }
    
    public class AppendLatestUserChatTextEvent
    {
        public readonly string text;

        public AppendLatestUserChatTextEvent(string inText)
        {
            text = inText;
        }
    }
    
    /// <summary>
    /// Carries no data; receiving the type is the whole message.
    /// </summary>
    public class ClearAllAiNpcUiTextEvent
    {
    }
    
    public class CreateAiNpcChatTextEvent
    {
        public readonly string text;

        public CreateAiNpcChatTextEvent(string inText)
        {
            text = inText;
        }
    }
    
    public class CreateUserChatTextEvent
    {
        public readonly string text;

        public CreateUserChatTextEvent(string inText)
        {
            text = inText;
        }
    }

    /// <summary>
    /// When other panel opened, then lost usability, something related to closing this panel should be done.
    /// </summary>
    public class InformAiNpcUiOtherPanelOpenEvent
    {
    }
    
    public class SetAiNpcUiStatusEvent
    {
        /// <summary>
        /// One of the AiSolutionStatus values that the chat view and the name card switch on.
        /// </summary>
        public readonly AI.AiSolutionStatus status;

        public SetAiNpcUiStatusEvent(AI.AiSolutionStatus inStatus)
        {
            status = inStatus;
        }
    }
    
    public class UpdateAiSolutionNameOnUiEvent
    {
        public readonly string solutionName;

        public UpdateAiSolutionNameOnUiEvent(string inSolutionName)
        {
            solutionName = inSolutionName;
        }
    }
}
