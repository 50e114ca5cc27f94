/*
 * Telemetry page events. An in event names the page that was entered. An out event names the page
 * that was left and the page that comes next. Both are fixed at construction.
 */
namespace VRMeeting.Events.TelemetryEvents
{
    public class UIPageInEvent
    {
        public enum Type
        {
            FTUE_AvatarCode,
        }

        public readonly string pageName;

        public UIPageInEvent(string inPageName)
        {
            pageName = inPageName;
        }
    }

    public class UIPageOutEvent
    {
        public readonly string pageName;
        public readonly string nextPageName;

        public UIPageOutEvent(string inPageName, string inNextPageName)
        {
            pageName = inPageName;
            nextPageName = inNextPageName;
        }
    }
}
