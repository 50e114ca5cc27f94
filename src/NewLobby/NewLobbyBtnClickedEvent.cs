/*
 * Names the lobby landing buttons and the event that reports which one was clicked.
 */
namespace VRMeeting.NewLobby
{
    public enum NewLobbyLandingBtnType
    {
        RoomLoginBtn,
        CancelRoomLoadingBtn,
        StartMeetingBtn,
        CreateMeetingBtn,
        CancelBookingMeetingBtn,
        BookMeetingBtn,
    }
}

namespace VRMeeting.NewLobby.Events.UI
{
    public class NewLobbyBtnClickedEvent
    {
        /// <summary>
        /// Readonly, so an event keeps the button it was built with.
        /// </summary>
        public readonly NewLobbyLandingBtnType btnType;

        public NewLobbyBtnClickedEvent(NewLobbyLandingBtnType inBtnType)
        {
            btnType = inBtnType;
        }
    }
}
