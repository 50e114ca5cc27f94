using System;
using System.Collections.Generic;
using System.Linq;
using CommonComponent;
using StandInServers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRMeeting.AI;
using VRMeeting.Assistant;
using VRMeeting.Events.Assistant;
using VRMeeting.UI.Event;
using VRMeeting.UI.NPC;
using VRMeeting.Viverse.Events;
using Xunit;

namespace VRMeeting.Tests
{
    public class AssistantTests : EngineTest, IDisposable
    {
        readonly List<object> events = new List<object>();
        /// <summary>
        /// Dispose removes listeners for this same list, so every type added here is also
        /// unsubscribed.
        /// </summary>
        static readonly Type[] listened = { typeof(SetAiNpcUiStatusEvent), typeof(CreateUserChatTextEvent), typeof(CreateAiNpcChatTextEvent),
            typeof(ErrorResponseEvent), typeof(ViverseUseSuperAppPortalTransitToOtherRoomEvent), typeof(StopAssistantConversationEvent),
            typeof(AppendLatestAiNpcChatTextEvent), typeof(VRMeeting.Events.HostControl.AIChatPanelOpenEvent), typeof(VRMeeting.Events.HostControl.AIChatPanelCloseEvent) };

        public AssistantTests()
        {
            Load("VRMeetingDataManager", "VRSystem", "VRMeetingPrefabManager", "VRMeetingAppLifeCycleManager", "AssistantManager", "VRMeetingAvatarCreatorManager",
                "VRMeetingDownloadImgManager", "VRMeetingFrontMenuManager", "VoiceChatManager", "SpeechToTextClient", "ViverseSuperAppPortalManager",
                "VRMeeting2DMenuManager", "MultiLanguageKeyboardManager", "SocialManager", "VRMeetingJoinRoomManager");
            // PlayerPrefs is cleared so that a choice saved by another test cannot leak in. Tests
            // below count on unset keys reading as -1.
            VRMeetingDataManager.instance.UsersData.Me.Profile.Id = "user-alice";
            PlayerPrefs.DeleteAll();
            foreach (var type in listened) Listen(type, events, true);
        }


        public void Dispose()
        {
            foreach (var type in listened) Listen(type, events, false);
        }

        static AssistantManager Manager => AssistantManager.instance;
        static Transform Head => VRSystem.instance.HmdManager.CameraHeadObj.transform;
        static NpcAiChatFullUiController Panel => UnityEngine.Object.FindObjectOfType<NpcAiChatFullUiController>();
        List<AiSolutionStatus> Statuses => events.OfType<SetAiNpcUiStatusEvent>().Select(e => e.status).ToList();

        /// <summary>The scene of a room whose guide is the given NPC, with the user standing away from it.</summary>
        void LoadGallery(string npcId = "npc-gallery-guide")
        {
            var settings = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Assistant/GalleryNpcSettings"));
            settings.GetComponent<AssistantNpcSettings>().NpcId = npcId;
            // The guide stands at z = 3 (see the next test), so z = -5 puts the user 8 units away,
            // outside the range that opens the panel.
            Head.position = new Vector3(0, 1.6f, -5);
            SceneManager.LoadScene("Gallery");
            EngineHost.Run(0.5f);
        }

        void WalkUpAndListen()
        {
            // Here the user is 2 units from the guide, close enough for the panel to open within
            // the 0.6 s run.
            Head.position = new Vector3(0, 1.6f, 1);
            EngineHost.Run(0.6f);
            Panel.OnStartListeningButtonClick();
            EngineHost.Run(0.2f);
        }

        [Fact]
        public void SceneLoadBuildsTheGuideFromItsProfile()
        {
            LoadGallery();
            var avatar = UnityEngine.Object.FindObjectOfType<VRAvatar.AvatarCreator.AvatarBase>();
            Assert.Equal(new Vector3(0, 0, 3), avatar.transform.position);
            Assert.Equal("Ava", avatar.GetComponentInChildren<NpcAiNameCardController>().transform.Find("Name").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal((2, 3), (Manager.AssistantUIController.RoleAvatarHeadIconTexture.width, Manager.AssistantUIController.RoleAvatarHeadIconTexture.height));
            // The default of -1 proves the scene load wrote the key, not just that it reads back
            // zero.
            Assert.Equal((DeviceModeType.VIEWERMODE, (int)AssistantType.InHouse), (Manager.GetDeviceModeType, PlayerPrefs.GetInt("GuideAssistantType", -1)));
            Assert.IsType<InHouseAssistantController>(Manager.GetCurrentAssistantController());
        }

        [Fact]
        public void AGuideWithoutModelIsThePod()
        {
            LoadGallery("npc-lobby-host");
            EngineHost.Run(0.2f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VRAvatar.AvatarCreator.AvatarBase>());
            Assert.Equal(new Vector3(0, 0, 3), Manager.AssistantUIController.GetGuideNpcAvatarPos());
        }

        [Fact]
        public void WalkingUpOpensTheSimplePanelAndWalkingAwayClosesIt()
        {
            LoadGallery();
            Assert.Null(Panel);
            // At 0.5 units away the simple panel opens; at z = -3, 6 units away, the panel object
            // is gone altogether, not just hidden.
            Head.position = new Vector3(0, 1.6f, 0.5f);
            EngineHost.Run(0.6f);
            Assert.True(Panel.transform.Find("Simple").gameObject.activeSelf);
            // 2.46 is compared to two decimal places.
            Assert.Equal(2.46f, Panel.transform.position.y, 2);

            Head.position = new Vector3(0, 1.6f, -3);
            EngineHost.Run(0.6f);
            Assert.Null(Panel);
        }

        [Fact]
        public void ASpokenQuestionIsAnsweredAndPlayed()
        {
            LoadGallery();
            WalkUpAndListen();
            Microphone.Feed(StandInSpeech.Encode("Where is the lab", 16000));
            EngineHost.Run(1.5f);

            Assert.Equal("Where is the lab", events.OfType<CreateUserChatTextEvent>().Single().text);
            var bubbles = Panel.GetComponentsInChildren<NpcAiChatBubbleController>(true).Select(b => b.transform.Find("Npc/Text").GetComponent<TextMeshProUGUI>().text).ToList();
            Assert.Equal("Ava here. You asked: Where is the lab That is a good question.", bubbles.Last());
            // Statuses may repeat, so only the order of their first appearances is checked.
            Assert.Equal(new[] { AiSolutionStatus.Listening, AiSolutionStatus.Processing, AiSolutionStatus.Responding },
                Statuses.Distinct().Take(3));
            Assert.True(UnityEngine.Object.FindObjectOfType<VRAvatar.AvatarCreator.AvatarBase>().GetComponent<AudioSource>().isPlaying);
            // Four more seconds let the reply audio end, and the last status must then say so.
            EngineHost.Run(4f);
            Assert.Equal(AiSolutionStatus.AudioPlayingFinished, Statuses.Last());
        }

        [Fact]
        public void TypedTextIsSentButNotEmptyText()
        {
            LoadGallery();
            WalkUpAndListen();
            // An empty edit must send nothing, so "Hello there" is the only user text recorded.
            Panel.OnUserInputTextEndEdit("");
            Manager.SendTextToCurrentAiSolution("Hello there");
            EngineHost.Run(0.5f);
            Assert.Equal(new[] { "Hello there" }, events.OfType<CreateUserChatTextEvent>().Select(e => e.text));
        }

        [Fact]
        public void AServerErrorIsReported()
        {
            // This NPC id makes the server fail, and the failure must be reported exactly once.
            LoadGallery("npc-unknown");
            Manager.SendTextToCurrentAiSolution("Anyone there?");
            EngineHost.Run(1.5f);
            Assert.Single(events.OfType<ErrorResponseEvent>());
        }

        [Fact]
        public void TabCyclesTheSolutionsAndResumeStopsTheConversation()
        {
            LoadGallery();
            WalkUpAndListen();
            var names = new List<string>();
            // Starting from InHouse, Tab cycles Inworld, SolveRel, InHouse and back to Inworld.
            for (int i = 0; i < 4; i++)
            {
                EngineHost.PressKey(KeyCode.Tab);
                EngineHost.Run(0.3f);
                names.Add(Manager.GetCurrentAssistantController().GetType().Name);
            }
            Assert.Equal(new[] { "InworldAssistantController", "SolveRelAssistantController", "InHouseAssistantController", "InworldAssistantController" }, names);
            // Coming back to Inworld must reuse its controller, not add a second one.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<InworldAssistantController>());
            Assert.Equal((int)AssistantType.Inworld, PlayerPrefs.GetInt("GuideAssistantType"));

            EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
            Assert.True(Manager.IsStartConversation);
            // Resuming from a pause stops a conversation that was running.
            EngineHost.Pause(false);
            Assert.False(Manager.IsStartConversation);
        }

        [Fact]
        public void ZTogglesTheGuideAwayFromTheNpc()
        {
            LoadGallery();
            EngineHost.PressKey(KeyCode.Z);
            EngineHost.Step();
            Assert.True(Manager.IsGuideStart && Manager.IsStartConversation);
            EngineHost.PressKey(KeyCode.Z);
            EngineHost.Step();
            Assert.False(Manager.IsGuideStart || Manager.IsStartConversation);
        }

        [Fact]
        public void TransitOpensThePortalInFrontOfTheUser()
        {
            LoadGallery();
            // Joining a room first gives the assistant a current room token to work with.
            ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom("2000001", "acme", null);
            EngineHost.Run(0.1f);
            Manager.TransitToRoom("Nowhere");
            Manager.GotoNextGsRoom();
            EngineHost.Run(0.1f);

            var portal = GameObject.Find("ViverseSuperAppPortal(Clone)");
            // The portal opens 2 units ahead of the head along +z.
            Assert.Equal(Head.position + new Vector3(0, 0, 2), portal.transform.position);
            Assert.Equal("gs-room-usc", events.OfType<ViverseUseSuperAppPortalTransitToOtherRoomEvent>().Single().portalModel.RoomToken);
        }

        [Fact]
        public void PerRoomNpcChoiceAndTheRest()
        {
            LoadGallery();
            // -1 means nothing is saved: first with no room joined, then in a room with no choice
            // made yet.
            Assert.Equal(-1, Manager.LoadSavedSelectedNpcDataByRoomToken());
            ManagerComponent<VRMeetingJoinRoomManager>.Instance.JoinFileRoom("2000001", "acme", null);
            EngineHost.Run(0.1f);
            Assert.Equal(-1, Manager.LoadSavedSelectedNpcDataByRoomToken());
            Manager.SaveCurSelectedNpcDataByRoomToken(AssistantManager.NpcCharacterType.CartoonishMale);
            // CartoonishMale is stored as 3, and the same value is read back for this room.
            Assert.Equal(3, Manager.LoadSavedSelectedNpcDataByRoomToken());

            var generated = new List<string>();
            Manager.GenerateNonHumanNpcCharacter(AssistantManager.NpcCharacterType.ViversePod, Vector3.one, Vector3.zero, go => generated.Add(go.name), () => generated.Add("failed"));
            Manager.GenerateNonHumanNpcCharacter(AssistantManager.NpcCharacterType.DefaultMale, Vector3.one, Vector3.zero, go => generated.Add(go.name), () => generated.Add("failed"));
            // Only the pod can be generated this way. DefaultMale goes to the failure callback and
            // gives no object.
            Assert.Equal(new[] { "ViversePod(Clone)", "failed" }, generated);

            Manager.ShowQrCodeUi();
            Assert.True(GameObject.Find("VRMeeting2DMenuManager").transform.Find("Canvas/OnlineRoomState/Mwc2025QrCode").gameObject.activeSelf);
        }

        [Fact]
        public void ChatPanelFollowsTheStatus()
        {
            LoadGallery();
            WalkUpAndListen();
            var view = Panel.transform;
            bool Active(string path) => view.Find(path).gameObject.activeSelf;

            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Processing));
            // Processing shows only the processing view and also stops the conversation.
            // AudioPlayingFinished brings back the stop button and the conversation.
            Assert.Equal((true, false, false), (Active("Full/Processing"), Active("Full/Listening"), Active("Full/StopButton")));
            Assert.False(Manager.IsStartConversation);
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.AudioPlayingFinished));
            Assert.True(Active("Full/StopButton") && Manager.IsStartConversation);

            // Appended text joins the latest NPC text, so "Hel" + "lo" becomes "Hello" in both the
            // full bubble and the simple line.
            EventBus.TriggerEvent(new CreateAiNpcChatTextEvent("Hel"));
            EventBus.TriggerEvent(new AppendLatestAiNpcChatTextEvent("lo"));
            Assert.Equal(("Hello", "Hello"), (Panel.GetComponentsInChildren<NpcAiChatBubbleController>(true).Last().transform.Find("Npc/Text").GetComponent<TextMeshProUGUI>().text,
                view.Find("Simple/NpcText").GetComponent<TextMeshProUGUI>().text));

            Panel.OnToFullModeBtnClick();
            // Full mode moves the panel under the viewer content window.
            Assert.Equal(view.parent, UnityEngine.Object.FindObjectOfType<VRMeeting.NoneVR.UICanvas.ViewerContentWindowPanelController>().transform);
        }

        [Fact]
        public void NameCardHighlightsWhileTheNpcTalks()
        {
            LoadGallery();
            var card = UnityEngine.Object.FindObjectOfType<NpcAiNameCardController>().transform;
            bool Highlighted() => card.Find("Bg").gameObject.activeSelf && !card.Find("WhiteBg").gameObject.activeSelf;
            // Responding before any conversation has started does not highlight the card. Once a
            // conversation has started, Processing clears the highlight and Responding sets it.
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));
            Assert.False(Highlighted());
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.AudioPlayingFinished));
            Assert.True(Highlighted());
            EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Processing));
            Assert.False(Highlighted());
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));
            Assert.True(Highlighted());

            // With the user level with the guide at x = 5, the card must turn to face the user,
            // giving a yaw of 270 degrees to one decimal place.
            Head.position = new Vector3(5, 1.6f, 3);
            EngineHost.Step();
            Assert.Equal(270f, card.eulerAngles.y, 1);
        }

        /// <summary>
        /// The answer is the latest created NPC text plus every piece appended after it. Earlier
        /// answers are left out.
        /// </summary>
        static string NpcAnswer(List<object> events) =>
            ((CreateAiNpcChatTextEvent)events.Last(e => e is CreateAiNpcChatTextEvent)).text + string.Concat(events.SkipWhile(e => e != events.Last(x => x is CreateAiNpcChatTextEvent)).OfType<AppendLatestAiNpcChatTextEvent>().Select(e => e.text));

        [Fact]
        public void TypedChatPanelAsksThePersonaService()
        {
            LoadGallery();
            EngineHost.PressKey(KeyCode.F12);
            EngineHost.Run(1.2f);
            var panel = UnityEngine.Object.FindObjectOfType<AIChatPanelController>();
            Assert.Single(events.OfType<VRMeeting.Events.HostControl.AIChatPanelOpenEvent>());
            // The panel opens 1 unit ahead of the head, which stands at z = -5.
            Assert.Equal(new Vector3(0, 1.6f, -4), panel.transform.position);
            var content = panel.transform.Find("ScrollView/Content");
            Assert.Equal(1, content.childCount);

            // A submit with nothing typed adds no entry; the content grows from 1 to 2 only after
            // the real question.
            panel.OnSubmitClick();
            panel.OnInputEditBoxClick();
            var keyboard = UnityEngine.Object.FindObjectOfType<VRMeeting.Menu.MultiLanguageKeyboardBaseController>();
            keyboard.OnCharacterKeyClick("Who built this?");
            keyboard.OnEnterKeyClick();
            panel.OnSubmitClick();
            EngineHost.Run(0.3f);

            Assert.Equal(2, content.childCount);
            Assert.Equal("Ava here. You asked: Who built this? That is a good question.", content.GetChild(1).Find("Answer").GetComponent<TextMeshProUGUI>().text);
            Assert.True(GameObject.Find("VRM").GetComponent<AudioSource>().isPlaying);
            // After an answer the view is scrolled to the bottom.
            Assert.Equal(0f, panel.transform.Find("ScrollView").GetComponent<ScrollRect>().verticalNormalizedPosition);

            // Outside non-VR mode the keyboard's output key hands over the text in place of the
            // enter key.
            VRSystem.instance.IsNonVRMode = false;
            panel.OnInputEditBoxClick();
            keyboard.OnCharacterKeyClick("And when?");
            keyboard.OnOutputKeyClick();
            panel.OnSubmitClick();
            EngineHost.Run(0.3f);
            Assert.Equal("Ava here. You asked: And when? That is a good question.", content.GetChild(2).Find("Answer").GetComponent<TextMeshProUGUI>().text);

            panel.OnCloseBtnClick();
            EngineHost.Step();
            Assert.Single(events.OfType<VRMeeting.Events.HostControl.AIChatPanelCloseEvent>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<AIChatPanelController>());
        }

        /// <summary>Ends every read at the given position once, as a network read may.</summary>
        class SplitReads : System.IO.MemoryStream
        {
            readonly int cut;
            public SplitReads(byte[] data, int cut) : base(data) { this.cut = cut; }
            /// <summary>
            /// While Position is before cut, a read stops at cut. For example, with cut 10,
            /// Position 4 and count 100, only 6 bytes come back. Later reads are not limited.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Position < cut ? (int)Math.Min(count, cut - Position) : count);
        }

        [Fact]
        public async System.Threading.Tasks.Task AReadEndingInsideTheBoundaryAfterTheAudioKeepsTheTextThatFollows()
        {
            static string Part(string headers, string content) => $"--boundary\r\n{headers}\r\n\r\n{content}\r\n";
            var body = Part("X-Stream-Type: transcription", "Hi") + Part("X-Stream-Type: llm_response", "Hello ")
                + Part("X-Stream-Type: text_to_speech\r\nContent-Type: audio/wav", new string('a', 100)) + Part("X-Stream-Type: llm_response", "again.") + "--boundary--\r\n";
            var handler = new InHouseAssistantController.HttpClientStreamHandler(0, new List<object>());
            // The body is ASCII, so this cut lands 5 bytes into the delimiter that follows the
            // audio part. The answer must still join both llm_response parts and drop the
            // transcription and the audio.
            await handler.ProcessStreamAsync(new SplitReads(System.Text.Encoding.UTF8.GetBytes(body), body.LastIndexOf("--boundary\r\n") + 5), default);
            Assert.Equal("Hello again.", handler.Answer);
        }

        [Theory]
        [InlineData(0, "Inworld here. You asked: What can I see in this gallery? That is a good question.", AiSolutionStatus.Listening)]
        [InlineData(1, "DeepQ here. You asked: What can I see in this gallery? That is a good question.", AiSolutionStatus.Processing)]
        [InlineData(2, "Ava here. You asked: What can I see in this gallery? That is a good question.", AiSolutionStatus.Processing)]
        public void PresetQuestionIsAskedByEverySolution(int tabs, string answer, AiSolutionStatus firstStatus)
        {
            LoadGallery();
            WalkUpAndListen();
            // One press reaches Inworld, two reach SolveRel and three reach InHouse, which is why
            // the replies name Inworld, DeepQ and Ava.
            for (int i = 0; i < tabs + 1; i++)
            {
                EngineHost.PressKey(KeyCode.Tab);
                EngineHost.Run(0.3f);
            }
            EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
            EngineHost.Run(0.2f);
            var buttons = new[] { "gallery_question.wav", "missing.wav" }.Select(file =>
            {
                var button = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("MWC/AiChatQuestionButton")).GetComponent<VRMeeting.MWC.ChatUI.AiChatUISingleQuestionController>();
                button.SetupData(new VRMeeting.MWC.ChatUI.AiQuestionData { questText = "What can I see in this gallery?", questWavFilename = file });
                return button;
            }).ToList();
            Assert.Equal("What can I see in this gallery?", buttons[0].transform.Find("SimpleModeText").GetComponent<TextMeshProUGUI>().text);

            // A question whose audio file is missing sends no question and gets no answer.
            buttons[1].OnPressUp();
            Assert.DoesNotContain(events, e => e is AppendLatestAiNpcChatTextEvent || e is CreateUserChatTextEvent);
            // The first status is taken only from events after this mark, so earlier statuses do
            // not count.
            int mark = events.Count;
            buttons[0].OnPressUp();
            // Turning the other button off and on again must not re-enable it while the answer
            // runs. It comes back only about two seconds later.
            buttons[1].gameObject.SetActive(false);
            buttons[1].gameObject.SetActive(true);
            EngineHost.Run(1.5f);

            Assert.Equal(firstStatus, events.Skip(mark).OfType<SetAiNpcUiStatusEvent>().First().status);
            Assert.Equal(answer, NpcAnswer(events));
            Assert.False(buttons[1].GetComponent<VRMeeting.Menu.InteractionMenu.InteractButton>().IsBtnEnable);
            EngineHost.Run(2f);
            Assert.True(buttons[1].GetComponent<VRMeeting.Menu.InteractionMenu.InteractButton>().IsBtnEnable);
        }
    }
}
