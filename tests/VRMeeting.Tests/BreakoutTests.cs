/*
 * Exercises the breakout-discussion panels. The setup panel picks the number of zones, whether the
 * host is excluded, and auto or manual assignment. The overview panel places users into regions,
 * filters them by name and starts the breakout. The constructor loads the data, VR system,
 * subregion, life-cycle and keyboard managers, names the local user Alice and adds Bob, Carol and
 * Dave online. Every test therefore starts with four users in that order. Panels are instantiated
 * from Resources and driven through their view and controller handlers, and the static helpers
 * read their text and region contents back.
 */
using System.Collections.Generic;
using System.Linq;
using CommonComponent;
using SmartLocalization;
using TMPro;
using UnityEngine;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.PDS;
using VRMeeting.Events.Viverse;
using VRMeeting.GroupTeleportSummon;
using VRMeeting.Menu;
using VRMeeting.Menu.InteractionMenu;
using VRMeeting.UI.Breakout;
using VRMeeting.Users;
using VRMeeting.Viverse.VFB.OMC;
using Xunit;

namespace VRMeeting.Tests
{
    public class BreakoutTests : EngineTest
    {
        readonly UsersDataHandler users;

        public BreakoutTests()
        {
            Load("VRMeetingDataManager");
            Load("VRSystem");
            Load("VRMeetingSubregionManager");
            Load("VRMeetingAppLifeCycleManager");
            Load("MultiLanguageKeyboardManager");
            users = VRMeetingDataManager.instance.UsersData;
            users.Me.Profile.Id = "user-alice";
            users.Me.Profile.Name = "Alice";
            // The order users are added here is the order they appear in the overview's lists;
            // manual setup shows Alice, Bob, Carol, Dave.
            foreach (var (id, name) in new[] { ("user-bob", "Bob"), ("user-carol", "Carol"), ("user-dave", "Dave") }) users.AddOnlineUser(id, name);
        }

        static GameObject Panel(string name) => Object.Instantiate(Resources.Load<GameObject>("Breakout/" + name));
        static string Text(GameObject panel, string path) => panel.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
        /// <summary>
        /// Counts only active user items, so users that are assigned to a region or filtered out by
        /// a search are not listed.
        /// </summary>
        static List<string> Unassigned(GameObject overview) =>
            overview.transform.Find("Users").Cast<Transform>().Select(t => t.GetComponent<SingleBreakoutUserUiController>()).Where(u => u.gameObject.activeSelf).Select(u => u.User.Profile.Name).ToList();
        /// <summary>
        /// Reads the names held in the view's region at the given index.
        /// </summary>
        static List<string> Region(GameObject overview, int index) =>
            overview.GetComponent<BreakoutOverviewUiView>().Regions[index].UserDatasInRegion.Values.Select(u => u.Profile.Name).ToList();

        [Fact]
        public void SetupPanelPicksTheNumberOfZones()
        {
            var setup = Panel("BreakoutDisscussionSetupUi");
            var view = setup.GetComponent<BreakoutDisscussionSetupUiView>();
            var next = setup.transform.Find("NextBtn").GetComponent<InteractButton>();
            // Next stays disabled until a zone count has been chosen.
            Assert.False(next.IsBtnEnable);

            // The second click closes the dropdown; after a step it has no item children, and a
            // third click rebuilds items 1 to 4.
            view.OnNumOfZonesDropDownClick();
            view.OnNumOfZonesDropDownClick();
            EngineHost.Step();
            Assert.Equal(0, setup.transform.Find("NumOfZonesDropDown").childCount);
            view.OnNumOfZonesDropDownClick();
            var items = setup.transform.Find("NumOfZonesDropDown").Cast<Transform>().ToList();
            Assert.Equal(new[] { "1", "2", "3", "4" }, items.Select(t => Text(t.gameObject, "Num")));
            // Item index 2 is the "3" entry, so the zone text becomes 3 and Next is enabled.
            items[2].GetComponent<SingleNumOfZonesItem>().OnClick();
            Assert.Equal("3", Text(setup, "NumOfZonesText"));
            Assert.True(next.IsBtnEnable);
            Assert.False(setup.transform.Find("NumOfZonesDropDown").gameObject.activeSelf);

            // Each toggle flips once from its initial state, giving "No" and "Manually".
            view.OnExcludeSelfSwitchOnClick();
            view.OnChooseHowToAssignAutoClick();
            Assert.Equal(("No", "Manually"), (Text(setup, "ExcludeSelfText"), Text(setup, "AssignAutoText")));
            // The language-settings event refreshes the labels in German; switching back to
            // English without another event leaves them German, and the chosen zone count is kept.
            LanguageManager.Instance.ChangeLanguage("de");
            EventBus.TriggerEvent(new PDSSettingsChangedEvent(SettingsItemId.Language, 0));
            LanguageManager.Instance.ChangeLanguage("en");
            Assert.Equal(("Gruppenarbeit", "Nein", "Manuell", "3"), (Text(setup, "TitleText"), Text(setup, "ExcludeSelfText"), Text(setup, "AssignAutoText"), Text(setup, "NumOfZonesText")));

            // A zone count of "0" disables Next again.
            view.SetNumOfZonesText("0");
            Assert.False(next.IsBtnEnable);
        }

        [Fact]
        public void AutoAssignmentGoesRoundRobin()
        {
            var included = Panel("BreakoutOverviewUi");
            // Two regions, host included, auto assignment: users go round-robin in list order,
            // Alice→0, Bob→1, Carol→0, Dave→1, so all four are assigned.
            included.GetComponent<BreakoutOverviewUiController>().SetupInitData(2, false, true, new Dictionary<string, VfbOwnerInfoBasic>());
            Assert.Equal(new[] { "Alice", "Carol" }, Region(included, 0));
            Assert.Equal(new[] { "Bob", "Dave" }, Region(included, 1));
            Assert.Equal("Assigned: 4", Text(included, "AssignedUserNumText"));

            var excluded = Panel("BreakoutOverviewUi");
            // With the host excluded, Alice stays unassigned while Bob and Dave land in region 0;
            // only region 0 and the unassigned list are checked.
            excluded.GetComponent<BreakoutOverviewUiController>().SetupInitData(2, true, true, new Dictionary<string, VfbOwnerInfoBasic> { ["user-bob"] = new VfbOwnerInfoBasic() });
            Assert.Equal(new[] { "Bob", "Dave" }, Region(excluded, 0));
            Assert.Equal(new[] { "Alice" }, Unassigned(excluded));
        }

        [Fact]
        public void ManualAssignmentThenStart()
        {
            var overview = Panel("BreakoutOverviewUi");
            var controller = overview.GetComponent<BreakoutOverviewUiController>();
            var assignBtn = overview.transform.Find("AssignUsersBtn").GetComponent<InteractButton>();
            controller.SetupInitData(2, false, false, new Dictionary<string, VfbOwnerInfoBasic>());
            Assert.Equal(new[] { "Alice", "Bob", "Carol", "Dave" }, Unassigned(overview));
            // In manual mode nobody is assigned and the assign button is disabled while no one is
            // checked.
            Assert.False(assignBtn.IsBtnEnable);

            var items = overview.transform.Find("Users").Cast<Transform>().Select(t => t.GetComponent<SingleBreakoutUserUiController>()).ToList();
            // Items 1 and 3 are Bob and Dave; checking them enables assign and shows the count 2.
            items[1].OnCheckOffBtnClick();
            items[3].OnCheckOffBtnClick();
            Assert.True(assignBtn.IsBtnEnable);
            Assert.Equal("Assign (2)", Text(overview, "CheckedUserNumText"));
            controller.OnAssignUserBtnClick();
            // Picking region 1 in the dialog moves the checked users there and clears the checks,
            // disabling assign again.
            overview.GetComponentInChildren<BrkoutOvrAssignUsersDialogueController>().OnRegionBtnClick(1);
            EngineHost.Step();
            Assert.Equal(new[] { "Bob", "Dave" }, Region(overview, 1));
            Assert.Equal(new[] { "Alice", "Carol" }, Unassigned(overview));
            Assert.False(assignBtn.IsBtnEnable);

            // After this call, assign is clicked again and region 0 is picked in the dialog; the
            // dialog object is inactive after its first use, so the lookup passes true to include
            // inactive children.
            controller.OnAssignRestUserBtnClick();
            controller.OnAssignUserBtnClick();
            overview.GetComponentInChildren<BrkoutOvrAssignUsersDialogueController>(true).OnRegionBtnClick(0);
            // Removing Dave from every region returns him to the unassigned list; Alice and Carol
            // are assigned by then.
            controller.RemoveUsersFromAllRegion(new List<User> { users.GetOnlineUser("user-dave") });
            EngineHost.Run(0.2f);
            Assert.Equal(new[] { "Dave" }, Unassigned(overview));
            overview.transform.Find("Users").Cast<Transform>().Select(t => t.GetComponent<SingleBreakoutUserUiController>()).Single(u => u.gameObject.activeSelf).OnCheckOffBtnClick();
            // Checking the one visible user and removing checked users leaves the checked set
            // empty.
            overview.GetComponent<BreakoutOverviewUiView>().RemoveCheckedUsers();
            EngineHost.Step();
            Assert.Empty(overview.GetComponent<BreakoutOverviewUiView>().GetAllCheckedUsers());

            controller.OnStartBreakoutBtnClick();
            EngineHost.Step();
            // Starting records each user's zone and moves the VR rig to subregion 0, Alice's
            // region.
            Assert.Equal((0, 1, 0), (GroupTeleportSummonDevice.UserZones["user-alice"], GroupTeleportSummonDevice.UserZones["user-bob"], GroupTeleportSummonDevice.UserZones["user-carol"]));
            Assert.Equal(VRMeetingSubregionManager.instance.Subregions[0].position, VRSystem.instance.transform.position);
            // UnityEngine.Object overloads ==, so a destroyed panel compares equal to null
            // although the reference is not null; Assert.Null would not see that.
            Assert.True(overview == null);
        }

        [Fact]
        public void SearchFiltersUnassignedUsersByName()
        {
            var overview = Panel("BreakoutOverviewUi");
            var controller = overview.GetComponent<BreakoutOverviewUiController>();
            var noResult = overview.transform.Find("NoSearchResult").gameObject;
            controller.SetupInitData(2, false, false, new Dictionary<string, VfbOwnerInfoBasic>());

            controller.OnSearchTextFieldPress();
            var keyboard = Object.FindObjectOfType<MultiLanguageKeyboardBaseController>();
            // "AR" leaves only Carol visible, so the name filter must ignore case.
            keyboard.OnCharacterKeyClick("AR");
            Assert.Equal("AR", overview.GetComponent<BreakoutOverviewUiView>().GetSearchFieldText());
            keyboard.OnEnterKeyClick();
            Assert.Equal(new[] { "Carol" }, Unassigned(overview));
            // Pressing Enter on the keyboard applies the search and closes the keyboard.
            Assert.Null(Object.FindObjectOfType<MultiLanguageKeyboardBaseController>());

            overview.GetComponent<BreakoutOverviewUiView>().SetSearchFieldText("zed");
            controller.OnSearchButtonPress();
            Assert.Empty(Unassigned(overview));
            // A query with no match hides every user and shows the no-result marker.
            Assert.True(noResult.activeSelf);
            controller.OnSearchButtonPress();
            overview.GetComponent<BreakoutOverviewUiView>().SetSearchFieldText("");
            controller.OnSearchButtonPress();
            // Searching again, even with empty text, keeps the no-result marker shown.
            Assert.True(noResult.activeSelf);

            // Stopping the search restores all four users, hides the marker and puts the
            // placeholder text back.
            controller.OnStopSearchButtonPress();
            Assert.Equal(4, Unassigned(overview).Count);
            Assert.False(noResult.activeSelf);
            Assert.Equal("Search by name", overview.GetComponent<BreakoutOverviewUiView>().GetSearchFieldText());
            // The placeholder text is not used as a query: all four users stay visible.
            controller.OnSearchButtonPress();
            Assert.Equal((4, false), (Unassigned(overview).Count, noResult.activeSelf));
        }

        [Fact]
        public void SetupEventNextOpensTheOverviewAndBackReopensSetup()
        {
            Load("VRMeetingViverseForBusinessManager");
            var owners = new Dictionary<string, VfbOwnerInfoBasic> { ["user-bob"] = new VfbOwnerInfoBasic { id = "user-bob", name = "Bob" } };
            EventBus.TriggerEvent(new VfbShowBreakoutSetupPanelEvent(owners));
            var setup = Object.FindObjectOfType<BreakoutDisscussionSetupUiController>();
            // With no zone count chosen yet, Next opens no overview.
            setup.OnNextBtnClick();
            Assert.Null(Object.FindObjectOfType<BreakoutOverviewUiController>());

            var view = setup.GetComponent<BreakoutDisscussionSetupUiView>();
            view.OnNumOfZonesDropDownClick();
            // Child 1 is the "2" entry, giving two regions.
            setup.transform.Find("NumOfZonesDropDown").GetChild(1).GetComponent<SingleNumOfZonesItem>().OnClick();
            view.OnExcludeSelfSwitchOnClick();
            view.OnChooseHowToAssignAutoClick();
            setup.OnNextBtnClick();
            EngineHost.Step();
            Assert.True(setup == null);
            var overview = Object.FindObjectOfType<BreakoutOverviewUiController>();
            Assert.Equal(2, overview.NumOfRegions);
            // Names are decorated from the owners dictionary and the local user: "(me)" for Alice
            // and "(owner)" for Bob.
            Assert.Equal(new[] { "Alice (me)", "Bob (owner)", "Carol", "Dave" }, overview.transform.Find("Users").Cast<Transform>().Select(t => Text(t.gameObject, "Name")));

            overview.OnSearchTextFieldPress();
            // Back from the overview, with the keyboard open, destroys the overview, closes the
            // keyboard and reopens the setup panel.
            overview.OnBackBtnClick();
            EngineHost.Step();
            Assert.True(overview == null);
            Assert.False(ManagerComponent<MultiLanguageKeyboardManager>.Instance.IsOpen);
            Assert.NotNull(Object.FindObjectOfType<BreakoutDisscussionSetupUiController>());
        }

        [Fact]
        public void RoomChangesRefreshTheList()
        {
            var overview = Panel("BreakoutOverviewUi");
            var controller = overview.GetComponent<BreakoutOverviewUiController>();
            // One region, host excluded, manual assignment.
            controller.SetupInitData(1, true, false, new Dictionary<string, VfbOwnerInfoBasic>());

            users.AddOnlineUser("user-erin", "Erin");
            // A leave event for an id that was never added still makes the list refresh and show
            // Erin without any engine step.
            EventBus.TriggerEvent(new OtherPlayerLeftRoomEvent("user-frank"));
            Assert.Contains("Erin", Unassigned(overview));
            users.RemoveOnlineUser("user-erin");
            // The engine is unpaused and stepped before checking that the removed user is gone
            // from the list.
            EngineHost.Pause(false);
            EngineHost.Step();
            Assert.DoesNotContain("Erin", Unassigned(overview));
        }
    }
}
