/*
 * UI payloads nested in one holder class: the digits a user typed for a custom avatar, and a
 * field-less skip signal.
 */
namespace VRMeeting.Events.UI
{
    public class CommonUIEvents
    {
        public class CustomAvatarDigitsEnteredEvent
        {
            public readonly string digits;

            public CustomAvatarDigitsEnteredEvent(string inDigits)
            {
                digits = inDigits;
            }
        }

        public class SkipToPresetClickedEvent
        {
        }
    }
}
