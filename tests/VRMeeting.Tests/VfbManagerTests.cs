/*
 * Tests the business manager's org meeting caches, its lock and membership checks, session
 * ownership, and its selection and session panels against a fake backend. The constructor loads
 * the data, prefab, join-room and OMC managers before the manager under test and signs in a
 * default user id; tests switch users with SignIn before any call that depends on the user.
 * Callbacks append strings to calls, so after EngineHost.Run lets simulated time pass, each test
 * checks both which callbacks fired and in what order.
 */
using System.Collections.Generic;
using CommonComponent;
using TMPro;
using UnityEngine;
using VRMeeting.Data;
using VRMeeting.Viverse.DynamicSession;
using VRMeeting.Viverse.VFB.Events;
using VRMeeting.Viverse.VFB.OMC;
using VRMeeting.Viverse.VFB.UI;
using Xunit;

namespace VRMeeting.Tests
{
    public class VfbManagerTests : EngineTest
    {
        readonly VRMeetingViverseForBusinessManager manager;
        /// <summary>
        /// Callback results in firing order; the assertions compare the whole sequence, so an extra
        /// or missing callback fails the test.
        /// </summary>
        readonly List<string> calls = new List<string>();

        public VfbManagerTests()
        {
            Load("VRMeetingDataManager");
            Load("VRMeetingPrefabManager");
            Load("VRMeetingJoinRoomManager");
            Load("VRMeetingVFBOMCManager");
            manager = Load("VRMeetingViverseForBusinessManager").GetComponent<VRMeetingViverseForBusinessManager>();
            SignIn("user-alice");
        }

        /// <summary>
        /// Sets the profile id that the manager reads as the current user.
        /// </summary>
        static void SignIn(string userId) => VRMeetingDataManager.instance.UsersData.Me.Profile.Id = userId;

        /// <summary>
        /// Joins with a fixed password and lets 0.1 s of simulated time pass so the join request
        /// can complete.
        /// </summary>
        static void Join(string roomId)
        {
            ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom(roomId, "acme", null);
            EngineHost.Run(0.1f);
        }

        [Fact]
        public void MeetingsOfOrgsAreSortedByType()
        {
            // With an empty org token neither callback fires, which is why no entry from this call
            // appears in the expected list.
            manager.RetrieveAllMeetingsOfOrg("", () => calls.Add("empty"), e => calls.Add(e));
            manager.RetrieveAllMeetingsOfOrg("org-acme", () => calls.Add("acme"), e => calls.Add(e));
            // The raw JSON reply is parsed here only to read the first meeting's room token.
            manager.RetrieveContainerMeetingsByOrg("org-globex", s => calls.Add(JsonUtility.FromJson<OrgMeetingAndTypeModels>(s).meetings[0].roomToken), null);
            EngineHost.Run(0.1f);
            Assert.Equal(new[] { "acme", "globex-tower" }, calls);
            // The retrieved org's meetings are split by type into three caches keyed by room
            // token; the dynamic meetings keep their backend order.
            Assert.Equal(new[] { "acme-hq" }, manager.ContainerMeetings.Keys);
            Assert.Equal(new[] { "acme-lab" }, manager.PersistentMeetings.Keys);
            Assert.Equal(new[] { "acme-standup", "acme-retro" }, manager.DynamicMeetings.Keys);

            // The org list includes a null entry, which must be tolerated; retrieving for all of
            // the user's orgs adds the other org's container to the existing cache rather than
            // replacing it.
            VRMeetingDataManager.instance.UsersData.Me.MyVfbUserInfo = new VfbUserInfo { org = new List<VfbOrgInfo> { new VfbOrgInfo { org_id = "org-globex" }, null } };
            manager.RetrieveAllMeetingsOfSelfBelongedOrgs();
            EngineHost.Run(0.1f);
            Assert.Equal(new[] { "acme-hq", "globex-tower" }, manager.ContainerMeetings.Keys);
        }

        [Fact]
        public void RoomTokenQuestionsAnswerFromTheCaches()
        {
            // Both callbacks are expected to fire, including the one for an unknown token, which
            // then maps to an empty type string.
            manager.RetrieveOrgMeetingTypeByRoomToken("acme-lab", () => calls.Add("lab"));
            manager.RetrieveOrgMeetingTypeByRoomToken("no-such-room", () => calls.Add("none"));
            EngineHost.Run(0.1f);
            Assert.Equal(new[] { "lab", "none" }, calls);
            Assert.True(manager.IsMeetingOrgTypePersistent("acme-lab"));
            Assert.False(manager.IsMeetingOrgTypeContainer("acme-lab"));
            Assert.Equal("persistent", manager.GetOrgMeetingType("acme-lab"));
            Assert.Equal("", manager.GetOrgMeetingType("no-such-room"));

            Join("2000001");
            manager.RetrieveOrgMeetingTypeByCurrentRoomToken();
            // Right after the call the current-room lookup is still flagged as running; the flag
            // clears once simulated time has passed alongside the org's meetings being loaded.
            Assert.True(manager.IsRetrievingOrgMeetingTypeByCurrentRoomToken);
            manager.RetrieveAllMeetingsOfOrg("org-acme", null, null);
            EngineHost.Run(0.1f);
            Assert.False(manager.IsRetrievingOrgMeetingTypeByCurrentRoomToken);
            Assert.True(manager.IsMeetingOrgTypeContainer("acme-hq"));
            Assert.Equal("acme-hq", manager.GetOrgMeetingData("acme-retro").belongToContainer);
            // Spaces in the same container come back in cache order, persistent before dynamic,
            // and the container itself is excluded.
            Assert.Equal(new[] { "acme-lab", "acme-standup", "acme-retro" }, manager.GetSameContainerSpaces("acme-hq").ConvertAll(m => m.roomToken));

            // Clearing empties every cache, so lookups return null or an empty list instead of
            // stale entries.
            manager.ClearMeetingsData();
            Assert.Null(manager.GetOrgMeetingData("acme-lab"));
            Assert.Empty(manager.GetSameContainerSpaces("acme-hq"));
        }

        [Fact]
        public void LockAndAccessComeFromTheBackend()
        {
            // The empty-token error is expected first even though it comes from the fifth call, so
            // it must be reported before any backend reply arrives.
            manager.CheckMeetingRoomLocked("acme-lab", b => calls.Add("locked " + b), e => calls.Add(e));
            manager.CheckMeetingRoomLocked("acme-hq", b => calls.Add("locked " + b), e => calls.Add(e));
            manager.CheckUserValidationOfContainerOrPersistentSpace("acme-hq", b => calls.Add("member " + b), e => calls.Add(e));
            manager.CheckUserValidationOfContainerOrPersistentSpace("globex-tower", b => calls.Add("member " + b), e => calls.Add(e));
            manager.CheckUserValidationOfCurrentDynamicSpace("", b => calls.Add("invited " + b), e => calls.Add(e));
            EngineHost.Run(0.1f);
            // After switching users, the dynamic-space checks expect this user to be invited to
            // one session and not to the other.
            SignIn("user-carol");
            manager.CheckUserValidationOfCurrentDynamicSpace("acme-standup", b => calls.Add("invited " + b), e => calls.Add(e));
            manager.CheckUserValidationOfCurrentDynamicSpace("acme-retro", b => calls.Add("invited " + b), e => calls.Add(e));
            EngineHost.Run(0.1f);

            Assert.Equal(new[] { "Input token is null or empty", "locked True", "locked False", "member True", "member False", "invited True", "invited False" }, calls);
        }

        [Theory]
        [InlineData("2000001", "user-alice", true)]   // the container's owner
        [InlineData("2000001", "user-bob", false)]
        [InlineData("2000002", "user-bob", true)]     // the persistent space's owner, from the OMC space info
        [InlineData("2000003", "user-bob", true)]     // the creator of the session running now
        [InlineData("2000003", "user-alice", false)]  // owns the container, but someone else's session runs
        [InlineData("2000004", "user-alice", true)]   // no session runs: the container's owner
        public void SessionOwnershipFollowsTheSpaceType(string roomId, string userId, bool owner)
        {
            // Each row joins as the given user, loads the org's meetings and that user's OMC
            // buildings, then asks whether the user owns the session of the current container
            // space.
            SignIn(userId);
            Join(roomId);
            manager.RetrieveAllMeetingsOfOrg("org-acme", null, null);
            VRMeetingVFBOMCManager.Instance.GetUserBuildings(userId, manager.CacheOmcUserBuildingInfo, null);
            EngineHost.Run(0.1f);

            // The answer arrives through the callback after simulated time, and exactly one result
            // is expected.
            manager.IsSelfCurContainerSpaceSessionOwner(o => calls.Add(o.ToString()));
            EngineHost.Run(0.1f);

            Assert.Equal(new[] { owner.ToString() }, calls);
            // The current-room-owner check is synchronous and holds only in room 2000001 for its
            // owner.
            Assert.Equal(roomId == "2000001" && owner, manager.IsSelfCurrentRoomOwner());
        }

        [Fact]
        public void SelectionPanelsShowTheUsersOrgsAndBuildings()
        {
            var userInfo = new VfbUserInfo { org = new List<VfbOrgInfo> { new VfbOrgInfo { org_id = "org-acme" }, new VfbOrgInfo { org_id = "org-globex" } } };
            manager.CreateOrgSelectionUi(userInfo, Vector3.zero, Vector3.zero);
            // Calling twice must still leave a single org panel; the exact type match excludes
            // subclasses that FindObjectsOfType would also return.
            manager.CreateOrgSelectionUi(userInfo, Vector3.zero, Vector3.zero);
            manager.CreateContainerSelectionUi(userInfo, Vector3.zero, Vector3.zero, false);
            // The new container panel is placed at the given position; its list marks containers
            // the user owns with "(owner)", and it shows the first org as selected.
            manager.CreateNewContainerSelectionUi(userInfo, new Vector3(0, 1, 2), new Vector3(0, 180, 0));
            EngineHost.Run(0.1f);

            Assert.Single(Object.FindObjectsOfType<VfbSelectOrgUiController>(), c => c.GetType() == typeof(VfbSelectOrgUiController));
            Assert.False(Object.FindObjectOfType<VfbSelectContainerUiController>().transform.Find("BackBtn").gameObject.activeSelf);
            var newPanel = Object.FindObjectOfType<VfbNewSelectContainerUiController>();
            Assert.Equal(new Vector3(0, 1, 2), newPanel.transform.position);
            Assert.Equal("acme-hq (owner)", newPanel.transform.Find("ContainerList").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("org-acme", newPanel.transform.Find("SelectedOrg").GetComponent<TextMeshProUGUI>().text);

            manager.CloseNewContainerSelectionUi();
            // Saving the selection is expected to store the chosen container token under the
            // signed-in user's id in the backend.
            manager.SaveUserSelectedOrgAndContainer("org-acme", "acme-hq");
            EngineHost.Run(0.1f);
            Assert.Null(Object.FindObjectOfType<VfbNewSelectContainerUiController>());
            Assert.Equal("acme-hq", (string)Backend.Data["selectedOrgs"]["user-alice"]["containerToken"]);
        }

        [Fact]
        public void SessionEventsOpenAndCloseThePanels()
        {
            var handler = Object.FindObjectOfType<VfbUiHandler>();
            var session = new DynamicSessionData { creatorAccountId = "user-bob" };
            // Each show event carries a pose and data; the handler keeps the edited session, the
            // invite space id and the info room id.
            EventBus.TriggerEvent(new VfbShowEditSessionUiEvent(new Vector3(1, 2, 3), new Vector3(0, 90, 0), session, new List<string> { "bob@acme.example" }));
            EventBus.TriggerEvent(new VfbShowInviteParticipantUiEvent("org-acme", "acme-standup", "Stand-up", new AddDynamicSessionInputModel(), "s-1", true, Vector3.zero, Vector3.zero));
            EventBus.TriggerEvent(new VfbShowDynamicSessionInfoUiEvent(Vector3.zero, Vector3.zero, new List<DynamicSessionData> { session }, "2000003", "Stand-up", "Office"));

            var sessionUi = handler.transform.Find("DynamicSessionUi");
            Assert.True(sessionUi.gameObject.activeSelf);
            Assert.Equal(new Vector3(1, 2, 3), sessionUi.position);
            // Compared to three decimal places because Euler angles read back from a transform
            // carry float rounding.
            Assert.Equal(90f, sessionUi.eulerAngles.y, 3);
            Assert.Same(session, handler.EditingSessionData);
            Assert.Equal("acme-standup", handler.InviteSpaceId);
            Assert.Equal("2000003", handler.InfoRoomId);

            // Each hide event must switch its own panel off, and all three are checked afterwards.
            EventBus.TriggerEvent(new VfbHideCreateSessionUiEvent());
            EventBus.TriggerEvent(new VfbHideInviteParticipantUiEvent());
            EventBus.TriggerEvent(new VfbHideDynamicSessionInfoUiEvent());
            Assert.All(new[] { "DynamicSessionUi", "InviteParticipantUi", "DynamicSessionInfoUi" }, n => Assert.False(handler.transform.Find(n).gameObject.activeSelf));
        }
    }
}
