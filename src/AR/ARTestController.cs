/*
 * Hides or shows an office scene object as lobby buttons are pressed, and joins a fixed file room
 * for an AR test. While enabled it listens for NewLobbyBtnClickedEvent on the shared event bus.
 * Room login, start meeting and create meeting hide the office, while cancel room loading, cancel
 * booking and book meeting show it. OnClickARTest hides the office and asks the join room manager
 * to join, and the callback shows the office again if the join fails.
 */
using UnityEngine;
using VRMeeting.NewLobby;
using VRMeeting.NewLobby.Events.UI;

namespace VRMeeting.AR
{
    public class ARTestController : MonoBehaviour
    {
        [SerializeField] private GameObject officeObj;
        
        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the handler registered only while
        /// the component is active.
        /// </summary>
        private void OnEnable()
        {
            CommonComponent.EventBus.StartListeningEvent<NewLobbyBtnClickedEvent>(OnLobbyBtnClickedEvent);
        }

        private void OnDisable()
        {
            CommonComponent.EventBus.StopListeningEvent<NewLobbyBtnClickedEvent>(OnLobbyBtnClickedEvent);
        }

        private void OnLobbyBtnClickedEvent(NewLobbyBtnClickedEvent theEvent)
        {
            // Button types with no case leave the office as it is.
            switch (theEvent.btnType)
            {
                case NewLobbyLandingBtnType.RoomLoginBtn:
                    officeObj.SetActive(false);
                    break;
                case NewLobbyLandingBtnType.CancelRoomLoadingBtn:
                    officeObj.SetActive(true);
                    break;
                
                case NewLobbyLandingBtnType.StartMeetingBtn:
                    officeObj.SetActive(false);
                    break;
                
                case NewLobbyLandingBtnType.CreateMeetingBtn:
                    officeObj.SetActive(false);
                    break;
                case NewLobbyLandingBtnType.CancelBookingMeetingBtn:
                    officeObj.SetActive(true);
                    
                    break;
                
                case NewLobbyLandingBtnType.BookMeetingBtn:
                    officeObj.SetActive(true);
                    break;
            }
        }
        
        public void OnClickARTest()
        {
            // The office is hidden before the join call; a failed join shows it again.
            officeObj.SetActive(false);
            CommonComponent.ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom("YOUR_ROOM_ID", "YOUR_ROOM_PASSWORD",
                JoinArTestRoomCallback);
        }

        /// <summary>
        /// Any result other than Success counts as failure and shows the office again; sMsg is not
        /// used.
        /// </summary>
        private void JoinArTestRoomCallback(JoinRoomResultType result, string sMsg)
        {
            if (result == JoinRoomResultType.Success)
            {
                Debug.Log($"[ARTestController] Join ArTestRoom success");
            }
            else
            {
                Debug.LogError($"[ARTestController] Join ArTestRoom Fail");
                officeObj.SetActive(true);
            }
        }
    }
    
}
