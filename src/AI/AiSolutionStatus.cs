/*
 * States of an AI solution, shown on the NPC's UI through SetAiNpcUiStatusEvent.
 */
namespace VRMeeting.AI
{
    public enum AiSolutionStatus
    {
        Standby,
        Listening,
        Processing,
        Responding,
        AudioPlayingFinished,
    }
}
