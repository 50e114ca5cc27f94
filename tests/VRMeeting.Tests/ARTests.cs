using System.Collections.Generic;
using CommonComponent;
using UnityEngine;
using VRMeeting.AR;
using VRMeeting.NewLobby;
using VRMeeting.NewLobby.Events.UI;
using Xunit;

namespace VRMeeting.Tests
{
    public class ARTests : EngineTest
    {
        [Fact]
        public void LobbyButtonsHideOrShowTheOffice()
        {
            // The office is looked up once, and every click below is checked against this same
            // object.
            var office = Load("ARTest").transform.Find("Office").gameObject;
            var expected = new Dictionary<NewLobbyLandingBtnType, bool>
            {
                [NewLobbyLandingBtnType.RoomLoginBtn] = false,
                [NewLobbyLandingBtnType.CancelRoomLoadingBtn] = true,
                [NewLobbyLandingBtnType.StartMeetingBtn] = false,
                [NewLobbyLandingBtnType.BookMeetingBtn] = true,
                [NewLobbyLandingBtnType.CreateMeetingBtn] = false,
                [NewLobbyLandingBtnType.CancelBookingMeetingBtn] = true,
            };
            // Each click is checked on its own, so the table says what each button leaves the
            // office at, whatever came before it.
            foreach (var (btnType, shown) in expected)
            {
                EventBus.TriggerEvent(new NewLobbyBtnClickedEvent(btnType));
                Assert.Equal(shown, office.activeSelf);
            }
            // The login click hides the office first. The undefined button value that follows must
            // then leave it hidden.
            EventBus.TriggerEvent(new NewLobbyBtnClickedEvent(NewLobbyLandingBtnType.RoomLoginBtn));
            EventBus.TriggerEvent(new NewLobbyBtnClickedEvent((NewLobbyLandingBtnType)99));
            Assert.False(office.activeSelf);
        }

        [Fact]
        public void ARTestJoinsTheRoomTheBackendHolds()
        {
            Load("VRMeetingDataManager");
            Load("VRMeetingJoinRoomManager");
            var arTest = Load("ARTest");
            // The loaded objects get one step before the click.
            EngineHost.Step();

            arTest.GetComponent<ARTestController>().OnClickARTest();
            // The office hides as soon as the button is clicked, before any answer from the
            // backend.
            Assert.False(arTest.transform.Find("Office").gameObject.activeSelf);
            EngineHost.Run(0.5f);

            // The token is stored only once the join completes within the half second run above.
            Assert.Equal("room-token-ar-test", VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token);
        }

        [Fact]
        public void JoinFileRoomReportsTheBackendsRefusal()
        {
            Load("VRMeetingDataManager");
            Load("VRMeetingJoinRoomManager");
            var results = new List<(JoinRoomResultType, string)>();

            // Both joins are sent before time runs. The results must come back in call order, and
            // neither failure may leave a current room behind.
            CommonComponent.ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom("YOUR_ROOM_ID", "wrong", (r, m) => results.Add((r, m)));
            CommonComponent.ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom("no-such-room", "", (r, m) => results.Add((r, m)));
            EngineHost.Run(0.5f);

            Assert.Equal(new[] { (JoinRoomResultType.Fail, "Wrong room password"), (JoinRoomResultType.Fail, "Room no-such-room does not exist") }, results);
            Assert.Null(VRMeetingDataManager.instance.SessionData.CurrentFileRoomData);
        }
    }
}
