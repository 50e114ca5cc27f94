/*
 * Exercises the global settings menu, the polygon streaming budget and the shared-model handling
 * of ModelViewingDevice against a fake backend inside an engine test host. The constructor loads
 * the needed managers, signs in a fixed user id and clears PlayerPrefs so a budget saved by
 * another test cannot leak in. It also subscribes one shared events list to a fixed set of reply
 * event types; Dispose unsubscribes and resets the language and the beta flag. Event-bus queries
 * are answered by reading the newest captured reply, and each model test builds its own backend
 * room so that backend data from one test does not show up in another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonComponent;
using Newtonsoft.Json.Linq;
using SmartLocalization;
using TMPro;
using UnityEngine;
using VRMeeting.Events;
using VRMeeting.Events.HostControl;
using VRMeeting.Events.ModelInteraction;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.PDS;
using VRMeeting.Events.PlacedObjects;
using VRMeeting.Events.Settings;
using VRMeeting.Events.UI;
using VRMeeting.Events.WebRequest;
using VRMeeting.Menu;
using VRMeeting.Menu.InteractionMenu;
using VRMeeting.Session;
using Xunit;

namespace VRMeeting.Tests
{
    /// <summary>
    /// Implements IDisposable so xUnit calls Dispose after each test, undoing the global state that
    /// the constructor and the tests change.
    /// </summary>
    public class SettingsAndModelsTests : EngineTest, IDisposable
    {
        readonly ModelViewingDevice device;
        /// <summary>
        /// Collects every event of the listened types in arrival order; Ask relies on the newest
        /// entry being the reply to its own query.
        /// </summary>
        readonly List<object> events = new List<object>();
        /// <summary>
        /// Static so the counter is shared by all test instances, giving each JoinRoomWithModels
        /// call a distinct room token; Interlocked keeps the tokens unique even if tests run in
        /// parallel.
        /// </summary>
        static int rooms;

        public SettingsAndModelsTests()
        {
            // Each named manager is loaded before the device lookup, since FindObjectOfType only
            // finds objects already in the scene.
            foreach (var name in new[] { "VRMeetingDataManager", "VRSystem", "MultiLanguageKeyboardManager", "NetworkManager", "VRMeetingMultiplayerManager",
                "VRMeetingJoinRoomManager", "SocialManager", "ModelViewingDevice" }) Load(name);
            device = UnityEngine.Object.FindObjectOfType<ModelViewingDevice>();
            // This id must match the creator and model owner written into backend rooms by
            // JoinRoomWithModels, so that models 1 and 2 count as the signed-in user's own.
            VRMeetingDataManager.instance.UsersData.Me.Profile.Id = "user-alice";
            // Clears stored settings, including any polygon budget a previous test saved locally,
            // so budget expectations start from the quality preset.
            PlayerPrefs.DeleteAll();
            // One engine step lets the loaded components finish their start-up before any test
            // uses them.
            EngineHost.Step();
            // The true flag subscribes the events list to each listed type; Dispose passes false
            // with the same list to unsubscribe.
            foreach (var type in listened) Listen(type, events, true);
        }

        /// <summary>
        /// Only these reply types are captured, so Ask and Budget only work for queries whose reply
        /// type appears here.
        /// </summary>
        static readonly Type[] listened = { typeof(ReturnPolygonStreamingBudgetEvent), typeof(CloseModelCommandEvent), typeof(PDSMakeSelfPublishModelIsRoomCreatorCompleteEvent), typeof(ReturnSharedModelPlacedInfosEvent), typeof(RecordMemory.ReceiveModelMemoryUsageListEvent) };


        public void Dispose()
        {
            foreach (var type in listened) Listen(type, events, false);
            // Resets globals that a test may change: the language goes back to English and the
            // forced beta flag goes off.
            LanguageManager.Instance.ChangeLanguage("en");
            PDSSettingsUtils.ForceBETAFeatureConfig = false;
        }

        static GameObject Menu() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Menu/PDSGlobalSettingsMenu"));
        /// <summary>
        /// Find takes a slash-separated child path; an unknown path returns null, so the test fails
        /// with an exception rather than an assertion message.
        /// </summary>
        static string Text(GameObject root, string path) => root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
        /// <summary>
        /// Sends a retrieve query and casts the newest captured event; a reply of any other type
        /// throws InvalidCastException.
        /// </summary>
        int Budget() => ((ReturnPolygonStreamingBudgetEvent)Ask(new RetrievePolygonStreamingBudgetEvent())).polygonStreamingBudget;
        /// <summary>
        /// Assumes the reply is raised synchronously inside TriggerEvent; if nothing was ever
        /// captured, Last throws on the empty list.
        /// </summary>
        object Ask<T>(T query)
        {
            EventBus.TriggerEvent(query);
            return events.Last();
        }

        /// <summary>A room of its own on the backend with two models of alice and one of bob, joined as alice.</summary>
        string JoinRoomWithModels(bool personalOffice = false)
        {
            // The first call gives models-room-1, the next models-room-2, and so on.
            var token = "models-room-" + Interlocked.Increment(ref rooms);
            ((JArray)Backend.Data["rooms"]).Add(new JObject { ["roomId"] = token, ["password"] = "pw", ["token"] = token, ["creator"] = "user-alice",
                ["isPersonalOffice"] = personalOffice, ["customScene"] = personalOffice ? "PersonalOffice" : "Office" });
            // Three models: ids 1 and 2 are owned by the signed-in user and id 3 by another user;
            // write timestamps differ per id, e.g. model 2 gets 1765000002.
            Backend.Data["roomModels"][token] = new JArray(new[] { (1, "user-alice"), (2, "user-alice"), (3, "user-bob") }.Select(m => new JObject
            {
                ["modelId"] = m.Item1, ["objectName"] = "model" + m.Item1 + ".glb", ["modelControlOwner"] = m.Item2, ["lastWriteTimeStamp"] = 1765000000 + m.Item1,
                ["textureAccumulatedSize"] = 1048576, ["createTimeStamp"] = 1765000000
            }));
            // The join happens in two stages, a file-room join against the backend and then a
            // network join, each followed by simulated time so requests and loading can complete.
            ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom(token, "pw", null);
            EngineHost.Run(0.1f);
            NetworkManager.instance.JoinRoom(token, "user-alice", "Alice");
            EngineHost.Run(0.8f);
            return token;
        }

        List<long> ModelIds() => device.GetAllSharedModels().Select(m => m.ID).ToList();

        [Fact]
        public void SettingsMenuFollowsLanguageModeAndBetaFlag()
        {
            var menu = Menu();
            var view = menu.GetComponent<PDSGlobalSettingsMenuView>();
            LanguageManager.Instance.ChangeLanguage("de");
            view.ChangeLanguage();
            view.SetVersion("2.0");
            // In German the title and device-settings labels are translated, while the About tab
            // label and the version format stay as shown.
            Assert.Equal(("Einstellungen", "About", "Geräteeinstellungen", "Version 2.0"),
                (Text(menu, "TitleGlobalSettings"), Text(menu, "TabAboutSettings"), Text(menu, "DeviceSettingsButton/Text"), Text(menu, "Version")));
            Assert.Equal("<u>京ICP备06062296号-26A</u>", Text(menu, "ICPLicense"));

            // With VR mode on, the VR settings group shows and the viewer settings group is
            // hidden.
            VRSystem.instance.IsNonVRMode = false;
            view.EnableDeviceGeneralTabSettings();
            view.SetVersionWarningButtonInteractable(false);
            view.DisplayPolygonStreamingTriangleBudget();
            Assert.True(menu.transform.Find("General/VRSettings").gameObject.activeSelf);
            Assert.False(menu.transform.Find("General/ViewerSettings").gameObject.activeSelf);
            Assert.False(menu.transform.Find("VersionWarningButton").GetComponent<InteractButton>().IsColliderEnable);
            // The budget row stays hidden until the beta config is forced on, and it only updates
            // when DisplayPolygonStreamingTriangleBudget runs again.
            Assert.False(menu.transform.Find("General/PolygonBudget").gameObject.activeSelf);
            PDSSettingsUtils.ForceBETAFeatureConfig = true;
            view.DisplayPolygonStreamingTriangleBudget();
            Assert.True(menu.transform.Find("General/PolygonBudget").gameObject.activeSelf);
        }

        /// <summary>
        /// Each row types one value and expects the shown text, the locally saved value and the
        /// applied budget to agree. Values above 5000000 clamp to 5000000, and values below the
        /// lowest allowed fall back to the current quality preset, which is 1000000 here.
        /// </summary>
        [Theory]
        [InlineData("20", "1000000")]         // below the lowest budget: the current quality's preset
        [InlineData("777777", "777777")]      // in range: saved and applied
        [InlineData("99999999", "5000000")]   // above the highest: the highest
        public void PolygonBudgetIsClampedSavedAndApplied(string typed, string committed)
        {
            var budget = Menu().GetComponentInChildren<PDSGlobalSettingsPolygonBudgetInputController>(true);
            budget.OnInputEditBoxClick();
            // Clicking the edit box hides the displayed current budget while input is in progress.
            Assert.False(budget.transform.Find("OriginalBudget").gameObject.activeSelf);
            var keyboard = UnityEngine.Object.FindObjectOfType<MultiLanguageKeyboardBaseController>();
            keyboard.OnCharacterKeyClick(typed);
            budget.OnEnterBtnClick();

            Assert.Equal(committed, Text(budget.gameObject, "OriginalBudget"));
            Assert.Equal(committed, PDSSettingsUtils.LoadPolygonStreamingBudgetFromLocal());
            Assert.Equal(int.Parse(committed), Budget());
        }

        [Fact]
        public void BadBudgetTextKeepsThePreviousValueAndQualityFollowsTheSavedBudget()
        {
            var budget = Menu().GetComponentInChildren<PDSGlobalSettingsPolygonBudgetInputController>(true);
            // Seeds 400000 as the current value, so a non-numeric entry such as "lots" falls back
            // to it.
            budget.SetInitPolygonStreamingBudget(400000);
            budget.OnInputEditBoxClick();
            UnityEngine.Object.FindObjectOfType<MultiLanguageKeyboardBaseController>().OnCharacterKeyClick("lots");
            budget.OnEnterBtnClick();
            Assert.Equal("400000", Text(budget.gameObject, "OriginalBudget"));

            // With no budget saved (PlayerPrefs were cleared), switching quality to High applies
            // its 2000000 preset.
            EventBus.TriggerEvent(new PDSSettingsChangedEvent(SettingsItemId.VisualQuality, (int)VisualQuality.High));
            Assert.Equal(2000000, Budget());
            // Once a budget is saved locally, a later quality change applies the saved 600000
            // instead of the Low preset.
            PDSSettingsUtils.SavePolygonStreamingBudgetLocally("600000");
            EventBus.TriggerEvent(new PDSSettingsChangedEvent(SettingsItemId.VisualQuality, (int)VisualQuality.Low));
            Assert.Equal(600000, Budget());
        }

        [Fact]
        public void RoomModelsComeInAndFollowTheRoom()
        {
            JoinRoomWithModels();
            // Only ids 1 and 2, the signed-in user's models, are held as shared; model 3 of the
            // other user is not.
            Assert.Equal(new long[] { 1, 2 }, ModelIds());
            var model = device.FindSharedModel(1);
            Assert.Equal("model1.glb", model.Model.name);
            // The cache entry is named id, underscore and object name plus the metadata extension,
            // in the hard-disk cache folder.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, ModelViewingDevice.hardDiskCacheLocalFolderName, "1_model1.glb" + ModelViewingDevice.metaDataFileExtension)));

            EventBus.TriggerEvent(new VRMeetingMultiplayer3DModelSetLockEvent(1, true));
            EventBus.TriggerEvent(new VRMeetingMultiplayer3DModelSetAutoRotateEvent(1, true));
            EventBus.TriggerEvent(new VRMeetingMultiplayer3DModelSetInitScaleEvent(1, 2f));
            // The lock, auto-rotate and initial-scale events address model 1 by id; a scale of 2
            // becomes a uniform local scale of (2, 2, 2).
            Assert.Equal((true, true, Vector3.one * 2f), (model.IsLocked, model.IsAutoRotating, model.Model.transform.localScale));

            var placed = (ReturnSharedModelPlacedInfosEvent)Ask(new RetrieveSharedModelPlacedInfosEvent());
            Assert.Equal(new[] { ("glb", 1f) }, placed.placedObjectInfos.Take(1).Cast<VRMeeting.PlacedObjects.SharedModelPlacedInfo>().Select(i => (i.format, i.estMemory)));

            // After one step for the device to apply the update, only id 2 remains, and Unity's
            // overloaded == reports the first model's destroyed object as null.
            EventBus.TriggerEvent(new VRMeetingMultiplayerUpdateClosed3DModelEvent(new List<UpdateContentRoomDataCoOwnerIds> { new UpdateContentRoomDataCoOwnerIds { id = 2 } }));
            EngineHost.Step();
            Assert.Equal(new long[] { 2 }, ModelIds());
            Assert.True(model.Model == null);

            // With the remaining model's object cleared, the memory usage query must still answer
            // with a list event.
            device.FindSharedModel(2).Model = null;
            Assert.IsType<RecordMemory.ReceiveModelMemoryUsageListEvent>(Ask(new RecordMemory.GetModelMemoryUsageListEvent()));
        }

        [Fact]
        public void HostLockUnsharesOwnModels()
        {
            var token = JoinRoomWithModels();
            // A host lock request closes the user's own models and removes them from the backend,
            // leaving only model 3 of the other user.
            EventBus.TriggerEvent(new HostControlBeRequestedToLockShareEvent(true));
            EngineHost.Run(0.1f);

            Assert.Empty(ModelIds());
            Assert.Contains(events, e => e is CloseModelCommandEvent);
            Assert.Equal(new[] { 3 }, Backend.Data["roomModels"][token].Select(m => (int)m["modelId"]));
        }

        [Fact]
        public void PublishingByRoomCreatorUpdatesTheBackend()
        {
            var token = JoinRoomWithModels();
            // One request covers the user's own models and one targets model 3 by id; together
            // they flag all three backend entries, and exactly one completion event is expected.
            EventBus.TriggerEvent(new PDSMakeSelfPublishModelIsRoomCreatorEvent(true));
            EventBus.TriggerEvent(new PDSMakeModelIsRoomCreatorEvent(3, true));
            EngineHost.Run(0.1f);

            Assert.All(Backend.Data["roomModels"][token], m => Assert.True((bool?)m["isPublishedByRoomCreator"]));
            Assert.Single(events, e => e is PDSMakeSelfPublishModelIsRoomCreatorCompleteEvent);
        }

        [Fact]
        public void WebRequestErrorInOwnOfficeClosesModelsUntilSuccess()
        {
            JoinRoomWithModels(personalOffice: true);
            // In a personal office a web-request error closes the models at once, and the success
            // event reloads them after simulated time.
            EventBus.TriggerEvent(new WebRequestEncounterErrorEvent());
            Assert.Empty(ModelIds());
            EventBus.TriggerEvent(new WebRequestCheckWebRequestSuccessEvent());
            EngineHost.Run(0.8f);
            Assert.Equal(new long[] { 1, 2 }, ModelIds());
        }

        [Fact]
        public void OutdatedCacheFilesAreDeletedAtStart()
        {
            // Two empty files go into the non-owner cache folder and one is back-dated by 40 days;
            // reloading the device then runs its start-up cleanup, which must delete only the old
            // one.
            var folder = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, ModelViewingDevice.nonOwnerModelLocalFolderName)).FullName;
            var old = Path.Combine(folder, "9_old.glb");
            var recent = Path.Combine(folder, "8_recent.glb");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-40));
            Load("ModelViewingDevice");
            EngineHost.Step();
            Assert.Equal((false, true), (File.Exists(old), File.Exists(recent)));
        }
    }
}
