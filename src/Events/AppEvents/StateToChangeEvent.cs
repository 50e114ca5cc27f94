namespace VRMeeting.Events.AppEvents
{
    public enum AppAction
    {
        GotoVRMeetingFitAvatarState,
    }

    /// <summary>
    /// Asks the app's state machine to move on.
    /// </summary>
    public class StateToChangeEvent
    {
        public readonly AppAction action;

        public StateToChangeEvent(AppAction inAction)
        {
            action = inAction;
        }
    }
}
