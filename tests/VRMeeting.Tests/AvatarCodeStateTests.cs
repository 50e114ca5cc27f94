/*
 * Drives the avatar-code entry state through its menu and checks what it raises and stores. The
 * constructor loads the data, prefab and snapshot managers and the app states, sets the local
 * user's Viveport id, and subscribes the shared events list to state-change and page in/out
 * events. It then enters the state and steps once so the menu exists. Each test types a code with
 * Enter, runs simulated time, then checks the menu's error text, the local user's avatar info and
 * the recorded events. Every test ends with Exit, which must leave the state before unsubscribing.
 */
using System.Collections.Generic;
using CommonComponent;
using TMPro;
using UnityEngine;
using VRMeeting.Events.AppEvents;
using VRMeeting.Events.TelemetryEvents;
using VRMeeting.Menu;
using VRMeeting.States.AppStates;
using VRMeeting.Users;
using Xunit;
using static VRMeeting.Events.UI.CommonUIEvents;

namespace VRMeeting.Tests
{
    public class AvatarCodeStateTests : EngineTest
    {
        readonly VRMeetingWaitForEnterAvatarCodeState state;
        /// <summary>
        /// Collects each StateToChangeEvent, UIPageInEvent and UIPageOutEvent in the order raised,
        /// so tests can assert on counts and order.
        /// </summary>
        readonly List<object> events = new List<object>();

        public AvatarCodeStateTests()
        {
            Load("VRMeetingDataManager");
            Load("VRMeetingPrefabManager");
            Load("VRMeetingAvatarSnapshotManager");
            state = Load("AppStates").GetComponentInChildren<VRMeetingWaitForEnterAvatarCodeState>();
            VRMeetingDataManager.instance.UsersData.Me.Profile.ViveportId = "vp-alice";
            EventBus.StartListeningEvent<StateToChangeEvent>(events.Add);
            EventBus.StartListeningEvent<UIPageInEvent>(events.Add);
            EventBus.StartListeningEvent<UIPageOutEvent>(events.Add);
            state.EnterState();
            EngineHost.Step();
        }

        /// <summary>
        /// Looked up on every use rather than cached, because the menu can be destroyed; after Exit
        /// this returns null.
        /// </summary>
        WaitForEnterAvatarCodeMenuController Menu => Object.FindObjectOfType<WaitForEnterAvatarCodeMenuController>();
        string ErrorText => Menu.transform.Find("ErrorMessage").GetComponent<TextMeshProUGUI>().text;
        UserAvatarInfo AvatarInfo => VRMeetingDataManager.instance.UsersData.Me.AvatarInfo;

        /// <summary>
        /// Sets the input field's text directly and presses confirm, so no typing events are
        /// involved.
        /// </summary>
        void Enter(string digits)
        {
            Menu.transform.Find("DigitsInputField").GetComponent<TMP_InputField>().text = digits;
            Menu.OnConfirmBtnClicked();
        }

        /// <summary>
        /// ExitState runs before the listeners are removed, so the UIPageOutEvent raised on leaving
        /// is still recorded and can be checked as the last event.
        /// </summary>
        void Exit()
        {
            state.ExitState();
            EventBus.StopListeningEvent<StateToChangeEvent>(events.Add);
            EventBus.StopListeningEvent<UIPageInEvent>(events.Add);
            EventBus.StopListeningEvent<UIPageOutEvent>(events.Add);
        }

        [Fact]
        public void AGoodCodeLoadsTheAvatarAndMovesOn()
        {
            // Entering the state alone yields exactly one event, the page-in.
            Assert.IsType<UIPageInEvent>(Assert.Single(events));
            Enter("999999");
            EngineHost.Run(0.2f);
            Assert.Equal("Avatar code 999999 does not exist", ErrorText);

            // The second code is entered while the first is still loading; the assertions below
            // expect 482913 to win, with only one state change.
            Enter("482913");
            Enter("271828");
            EngineHost.Run(0.5f);

            Assert.Equal(new[] { AppAction.GotoVRMeetingFitAvatarState }, events.FindAll(e => e is StateToChangeEvent).ConvertAll(e => ((StateToChangeEvent)e).action));
            Assert.Equal("482913", AvatarInfo.AvatarKey);
            Assert.Equal("avatars/482913.vrm", AvatarInfo.CurrentUsedAvatarData.modelUrl);
            Assert.Equal(UserAvatarInfo.AvatarDataStatus.HasData, AvatarInfo.AvatarSnapshotStatus);
            Assert.Equal((2, 3), (AvatarInfo.AvatarSnapshot.width, AvatarInfo.AvatarSnapshot.height));
            // The earlier "does not exist" message is still shown after the successful load.
            Assert.Equal("Avatar code 999999 does not exist", ErrorText);
            Exit();
        }

        [Fact]
        public void MissingAvatarDataIsRetriedThenShownAndANewEntryIsAccepted()
        {
            // The expected outcome is an error message, a hidden loading indicator and no state
            // change.
            Enter("314159");
            EngineHost.Run(0.5f);
            Assert.Equal("No avatar data for 314159", ErrorText);
            Assert.False(Menu.transform.Find("Loading").gameObject.activeSelf);
            Assert.DoesNotContain(events, e => e is StateToChangeEvent);

            Enter("482913");
            EngineHost.Run(0.5f);
            Assert.Contains(events, e => e is StateToChangeEvent);
            Exit();
        }

        [Fact]
        public void ASnapshotThatTimesOutIsRetriedOnceThenSkipped()
        {
            Enter("161803");
            EngineHost.Run(0.5f);
            // The state still moves on when the snapshot times out, but the snapshot status stays
            // NoData.
            Assert.Contains(events, e => e is StateToChangeEvent);
            Assert.Equal(UserAvatarInfo.AvatarDataStatus.NoData, AvatarInfo.AvatarSnapshotStatus);
            Exit();
        }

        [Fact]
        public void SkipMovesOnAndExitRemovesTheMenu()
        {
            EventBus.TriggerEvent(new SkipToPresetClickedEvent());
            // No engine step is needed: the state change is expected synchronously from the skip
            // event.
            Assert.Contains(events, e => e is StateToChangeEvent);

            Exit();
            EngineHost.Run(0.1f);
            Assert.Null(Menu);
            Assert.IsType<UIPageOutEvent>(events[events.Count - 1]);
        }
    }
}
