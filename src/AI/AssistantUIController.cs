/*
 * Runs the assistant's presentation side: while enabled it listens on the event bus, queues
 * incoming question text, answer text and answer audio in a ResponseInfo, and a long-running
 * coroutine drains those queues and re-posts each item as UI or NPC events. Questions go first,
 * then answer text, then audio, and each clip waits until the previous one has stopped. At Start
 * it picks the NPC character from the per-room saved selection. For the InHouse guide type it also
 * fetches the role avatar's profile and model bytes over HTTP and waits up to 10 seconds for them
 * before spawning an avatar, falling back to the ViversePod character when the data is missing or
 * unusable. The spawned avatar, its audio source and the voice-command audio objects live in two
 * content holders that the spawn, playback, reset and NPC-cycling paths all share. Update polls
 * the active audio source to keep IsStopPlayAudio current. Coroutine handles are kept in fields so
 * that each restart stops the previous run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using VRMeeting.Assistant;
using VRMeeting.Events.AI;
using VRMeeting.Events.Assistant;
using VRMeeting.Npc.Event;
using VRMeeting.UI;
using VRMeeting.UI.Event;
using VRMeeting.UI.NPC;
using VRMeeting.VoiceRecognition;
using CommonComponent.VRInput;
using CommonComponent;
using System.Linq;
using PDS;
using VRMeeting.Events.UI;
using VRMeeting.Npc;
using VRAvatar.AvatarCreator;

namespace VRMeeting.AI
{
    /// <summary>
    /// The main purpose of this class is to manage the UI display and interaction of the assistant helper
    /// </summary>
    public class AssistantUIController : MonoBehaviour
    {
        /// <summary>
        /// Prefix put in brackets at the start of every log line written by this class.
        /// </summary>
        protected const string TAG = "AssistantUIController";

        /// <summary>
        /// Guide-mode objects. avatar and audioSource are filled in by OnAvatarLoaded or by the
        /// ViversePod spawn callback, and audioSource is a component on the avatar object itself.
        /// chatPanel is only moved or hidden when it is non-null.
        /// </summary>
        class GuideUIContent
        {
            public GameObject chatPanel { get; set; }
            public NpcAiChatFullUiController npcAiChatFullUiController { get; set; }
            public GameObject avatar { get; set; }
            public AudioSource audioSource { get; set; }
        }

        /// <summary>
        /// Voice-command objects. audioSource and assistantAudioController are both taken from one
        /// instance of voiceCommandAudioSourcePrefab in SwitchAvatarAndAudioSource, so they share a
        /// GameObject.
        /// </summary>
        class VoiceCommandUIContent
        {
            public GameObject chatPanel { get; set; }
            public NpcAiChatFullUiController npcAiChatFullUiController { get; set; }
            public AudioSource audioSource { get; set; }

            public AssistantAudioController assistantAudioController { get; set; }
        }

        // [guide chatPanel setting data]
        private Vector3 ChatPanelToAvatarOffset = new Vector3(-1.3f, 1.5f, 0.5f);
        /// <summary>
        /// Used with the offset above as local values while the guide chat panel is briefly
        /// parented to the avatar. The panel therefore lands 1.3 to the avatar's left, 1.5 up and
        /// 0.5 forward in avatar space, turned 180 degrees in yaw relative to the avatar.
        /// </summary>
        private Vector3 ChatPanelToAvatarRotation = new Vector3(0, 180, 0);
        private static readonly float AVATAR_PC_HEIGHT_OFFSET = 1.619259f;
        private static readonly float AVATAR_VR_HEIGHT_OFFSET = 0.997327f;
        /// <summary>
        /// In VR mode UpdateUITransform pins the voice-command panel to head height plus this
        /// value, instead of following the gaze point's height.
        /// </summary>
        private static readonly float CHATPANEL_VR_HEIGHT_OFFSET = 0.3f;


        [SerializeField]
        private GameObject guideChatUIViewerPC;

        [SerializeField]
        private GameObject voiceCommandChatUIViewerPC;

        /// <summary>
        /// Instantiated once per SwitchAvatarAndAudioSource call in voice-command mode. It needs
        /// both an AudioSource and an AssistantAudioController, because both are read from it
        /// without a null check.
        /// </summary>
        [SerializeField]
        private GameObject voiceCommandAudioSourcePrefab;

        [SerializeField]
        private GameObject loadingCircle;

        private GuideUIContent guideUIContent = new GuideUIContent();
        private VoiceCommandUIContent voiceCommandUIContent = new VoiceCommandUIContent();

        /// <summary>
        /// Created in Start. The Save* event handlers enqueue into it, StartShowUIResponse dequeues
        /// from it, and ClearResponseData empties all of its queues at once.
        /// </summary>
        private ResponseInfo responseInfo;

        /// <summary>
        /// Starts true. CheckAudioSourceState rewrites it every frame while a conversation is
        /// active, and it keeps its last value once the conversation stops.
        /// </summary>
        public bool IsStopPlayAudio { get => isStopPlayAudio; set => isStopPlayAudio = value; }
        private bool isStopPlayAudio = true;

        private DeviceModeType deviceModeType;

        /// <summary>
        /// Set by the start event and cleared by the stop event. It only gates the per-frame audio
        /// polling, not the display loop.
        /// </summary>
        private bool isStartAssistantConversation;

        /// <summary>
        /// Computed by UpdateUITransform before the one-frame yield in the start coroutine and
        /// applied to the voice-command panel after it.
        /// </summary>
        private Vector3 voiceCommandChatPanelPosition;
        private Vector3 voiceCommandChatPanelRotation;
        private Vector3 voiceCommandAudioSourcePosition;

        /// <summary>
        /// Each running coroutine is kept here so that a restart, a reset or OnDestroy can stop the
        /// earlier instance before starting or clearing it.
        /// </summary>
        private IEnumerator showChatResponseEnumerator;
        private IEnumerator startAssistantConversationEnumerator;
        private IEnumerator delaySwitchAvatarAndAudioSourceCoroutine;
        private Coroutine waitAudioEnquedDataHandledAndPlayingCoroutine;

        /// <summary>
        /// Starts at ViversePod. InitUI replaces it with the saved per-room selection, the
        /// Change*Npc methods step it through the cycle, and each change is mirrored into
        /// AssistantManager.CurrentUsingNpcCharacterType.
        /// </summary>
        private AssistantManager.NpcCharacterType currentNpc = AssistantManager.NpcCharacterType.ViversePod;

        /// <summary>
        /// GetAvatarFromNpcIdCoroutine may replace this with the staging base and then overwrites
        /// it with the ToServerUrl result. The request URL is this base, then the NPC id, then the
        /// suffix below.
        /// </summary>
        private string npcIdToAvatarIdBaseUrl = "https://npc-profile.example/api/ai-npc/v1/npc/";
        private const string npcIdToAvatarIdUrlSuffix = "/basic";
        private string currentNpcId = string.Empty;

        /// <summary>
        /// Only a fetched roleAvatarType equal to one of these two values lets the downloaded model
        /// bytes be used. Any other type falls back to the ViversePod character.
        /// </summary>
        private const string AvatarTypePublic = "public";
        private const string AvatarTypeCustom = "custom";
        /// <summary>
        /// Filled by GetAvatarFromNpcIdCoroutine on a successful profile request, and nowhere else
        /// in this class. With no successful fetch the name stays empty, so OnAvatarLoaded skips
        /// the namecard.
        /// </summary>
        private string roleAvatarName = string.Empty;
        private string roleAvatarId = string.Empty;
        private string roleAvatarType = string.Empty;
        private string roleAvatarDataUrl = string.Empty;
        /// <summary>
        /// Raw head-icon image bytes from the download callback. RoleAvatarHeadIconTexture decodes
        /// them on first read and caches the texture.
        /// </summary>
        private byte[] roleAvatarHeadIconBinaryData;
        private Texture2D roleAvatarHeadIconTexture;
        private byte[] roleAvatarModelBinaryData;
        /// <summary>
        /// Set true only after a successful profile request and the model download that follows it,
        /// whether or not that download succeeded. After a failed profile request it stays false,
        /// so DelaySwitchAvatarAndAudioSourceCoroutine waits out its full 10 second timeout.
        /// </summary>
        private bool obtainedRoleAvatarId;
        private IEnumerator getAvatarFromNpcIdCoroutine;

        #region Life Cycle
        /// <summary>
        /// When the device mode is NONE, Start returns before the avatar fetch and InitUI. No
        /// avatar or audio source is created, and the display loop is only started later by a
        /// start-conversation event.
        /// </summary>
        void Start()
        {
            Debug.Log($"[{TAG}][Start][Entry]");
            responseInfo = new ResponseInfo();

            deviceModeType = AssistantManager.instance.GetDeviceModeType;
            if (deviceModeType == DeviceModeType.NONE)
            {
                Debug.LogError($"[{TAG}][Start] Error: Can't find device type.");
                return;
            }
            // Runs before InitUI so that the profile fetch is already under way when the delayed
            // avatar switch starts waiting for obtainedRoleAvatarId.
            InitInHouseAssistantAvatarInfo();
            InitUI();

            Debug.Log($"[{TAG}][Start][Leave]");
        }

        /// <summary>
        /// Stops the start and display coroutines and clears their handles.
        /// </summary>
        void OnDestroy()
        {
            Debug.Log($"[{TAG}][OnDestroy][Entry]");

            if (showChatResponseEnumerator != null)
            {
                StopCoroutine(showChatResponseEnumerator);
                showChatResponseEnumerator = null;
            }

            if (startAssistantConversationEnumerator != null)
            {
                StopCoroutine(startAssistantConversationEnumerator);
                startAssistantConversationEnumerator = null;
            }

            Debug.Log($"[{TAG}][OnDestroy][Leave]");
        }

        void Update()
        {
            CheckAudioSourceState();
        }

        /// <summary>
        /// Every handler added here is removed again in OnDisable. Keep the two lists matched, so
        /// that a disabled component stops reacting and re-enabling does not register a handler
        /// twice.
        /// </summary>
        void OnEnable()
        {
            Debug.Log($"[{TAG}][OnEnable][Enter]");
            EventBus.StartListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StartListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);

            EventBus.StartListeningEvent<SaveAnswerTextResponseEvent>(OnSaveAnswerTextResponseEvent);
            EventBus.StartListeningEvent<SaveQuestionTextResponseEvent>(OnSaveQuestionTextResponseEvent);
            EventBus.StartListeningEvent<SaveAudioResponseEvent>(OnSaveAudioResponseEvent);
            EventBus.StartListeningEvent<CreateNewMessageEvent>(OnCreateNewMessageEvent);
            EventBus.StartListeningEvent<ErrorResponseEvent>(OnErrorResponseEvent);
            EventBus.StartListeningEvent<WaitResponseStatusEvent>(OnWaitResponseStatusEvent);

            EventBus.StartListeningEvent<ChangeAssistantSolutionEvent>(OnChangeAssistantSolutionEvent);
            Debug.Log($"[{TAG}][OnEnable][Leave]");
        }

        void OnDisable()
        {
            Debug.Log($"[{TAG}][OnDisable][Enter]");
            EventBus.StopListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StopListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);

            EventBus.StopListeningEvent<SaveAnswerTextResponseEvent>(OnSaveAnswerTextResponseEvent);
            EventBus.StopListeningEvent<SaveQuestionTextResponseEvent>(OnSaveQuestionTextResponseEvent);
            EventBus.StopListeningEvent<SaveAudioResponseEvent>(OnSaveAudioResponseEvent);
            EventBus.StopListeningEvent<CreateNewMessageEvent>(OnCreateNewMessageEvent);
            EventBus.StopListeningEvent<ErrorResponseEvent>(OnErrorResponseEvent);
            EventBus.StopListeningEvent<WaitResponseStatusEvent>(OnWaitResponseStatusEvent);

            EventBus.StopListeningEvent<ChangeAssistantSolutionEvent>(OnChangeAssistantSolutionEvent);
            Debug.Log($"[{TAG}][OnDisable][Leave]");
        }
        #endregion

        /// <summary>
        /// A second start event stops a start coroutine that has not finished yet, so only the
        /// newest one positions the panel and launches the display loop.
        /// </summary>
        private void OnStartAssistantConversationEvent(StartAssistantConversationEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnStartAssistantConversationEvent][Enter]");
            if (startAssistantConversationEnumerator != null)
            {
                StopCoroutine(startAssistantConversationEnumerator);
                startAssistantConversationEnumerator = null;
            }

            // The event's isVoiceCommand flag only chooses the log message. The start coroutine
            // decides between voice-command and guide behaviour from AssistantManager's flags.
            if (theEvent.isVoiceCommand)
            {
                Debug.Log($"[{TAG}][OnStartAssistantConversationEvent] VoiceCommand Assistant UI Start.");
            }
            else
            {
                Debug.Log($"[{TAG}][OnStartAssistantConversationEvent] Guide Assistant UI Start.");
            }

            // Set before the coroutine starts, so CheckAudioSourceState begins polling on this
            // same frame.
            isStartAssistantConversation = true;
            startAssistantConversationEnumerator = OnStartAssistantConversationEvent();
            StartCoroutine(startAssistantConversationEnumerator);
            Debug.Log($"[{TAG}][OnStartAssistantConversationEvent][Leave]");
        }

        /// <summary>
        /// Only turns off the audio polling. The display loop keeps running and IsStopPlayAudio
        /// stays at whatever it was last set to.
        /// </summary>
        private void OnStopAssistantConversationEvent(StopAssistantConversationEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnStopAssistantConversationEvent][Entry]");
            isStartAssistantConversation = false;

            Debug.Log($"[{TAG}][OnStopAssistantConversationEvent][Leave]");
        }

        private void OnSaveQuestionTextResponseEvent(SaveQuestionTextResponseEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnSaveQuestionTextResponseEvent][Entry]");

            // The uId stays with the text in the queue and is logged as the QuestionId when
            // StartShowUIResponse displays it.
            responseInfo.EnqueueQuestionText(theEvent.uId, theEvent.textContent);
            Debug.Log($"[{TAG}][OnSaveQuestionTextResponseEvent][Leave]");
        }

        private void OnSaveAnswerTextResponseEvent(SaveAnswerTextResponseEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnSaveAnswerTextResponseEvent][Entry]");

            responseInfo.EnqueueAnswerText(theEvent.textContent);
            Debug.Log($"[{TAG}][OnSaveAnswerTextResponseEvent][Leave]");
        }

        private void OnSaveAudioResponseEvent(SaveAudioResponseEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnSaveAudioResponseEvent][Entry]");

            responseInfo.EnqueueAnswerAudio(theEvent.audioContent);
            Debug.Log($"[{TAG}][OnSaveAudioResponseEvent][Leave]");
        }

        private void OnCreateNewMessageEvent(CreateNewMessageEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnCreateNewMessageEvent][Entry]");
            //Clear last message UI/State
            ClearResponseData();
            // Done after the queue is emptied so nothing left over from the previous exchange is
            // still playing or waiting to be played when the new message's responses start to
            // arrive.
            ResetAvatarAnimationAndStopAudio();
            Debug.Log($"[{TAG}][OnCreateNewMessageEvent][Leave]");
        }

        private void OnErrorResponseEvent(ErrorResponseEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnErrorResponseEvent][Entry]");
            Debug.Log($"[{TAG}][OnErrorResponseEvent][Leave]");
        }

        private void OnWaitResponseStatusEvent(WaitResponseStatusEvent theEvent)
        {
            Debug.Log($"[{TAG}][OnWaitResponseStatusEvent][Entry]");
            // isShow true maps to the Processing status and false to Listening. No other status is
            // posted here.
            if (theEvent.isShow)
            {
                EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Processing));
            }
            else
            {
                EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Listening));
            }

            Debug.Log($"[{TAG}][OnWaitResponseStatusEvent][Leave]");
        }

        /// <summary>
        /// Drops queued responses and stops playback, then wipes all chat text and posts a fresh
        /// greeting, so after a solution change the panel shows only the greeting.
        /// </summary>
        private void OnChangeAssistantSolutionEvent(ChangeAssistantSolutionEvent theEvent)
        {
            ClearResponseData();
            ResetAvatarAnimationAndStopAudio();

            EventBus.TriggerEvent(new ClearAllAiNpcUiTextEvent());
            EventBus.TriggerEvent(new CreateAiNpcChatTextEvent("Greetings"));
        }
        #region AvatarSelection

        private void SwitchNpcNext()
        {
            // Nothing happens until an avatar has spawned. Cycling while the first avatar is still
            // loading, or after a failed spawn, is ignored.
            if (null == guideUIContent.avatar)
                return;

            // 1. Destroy pre-generated ChatPanel
            if (null != voiceCommandUIContent.chatPanel)
                Destroy(voiceCommandUIContent.chatPanel);
            // The voice-command audio object is destroyed here because SwitchAvatarAndAudioSource
            // instantiates a new one at the end of this method.
            if (null != voiceCommandUIContent.audioSource && null != voiceCommandUIContent.audioSource.gameObject)
                Destroy(voiceCommandUIContent.audioSource.gameObject);

            if (null != guideUIContent.chatPanel)
                Destroy(guideUIContent.chatPanel);
            // The guide audio source is a component on the avatar object, so this line already
            // queues the avatar itself for destruction before step 2.
            if (null != guideUIContent.audioSource && null != guideUIContent.audioSource.gameObject)
                Destroy(guideUIContent.audioSource.gameObject);

            // 2. Destroy pre-generated Npc
            if (null != guideUIContent.avatar)
                Destroy(guideUIContent.avatar);

            // 3. Stop conversation if it has
            EventBus.TriggerEvent(new StopAssistantConversationEvent(false, CommonComponent.Hand.RIGHT));

            // 4. Change Npc and save to Preference setting
            ChangeToNextNpc();

            // 5. Save cur npc
            AssistantManager.instance.SaveCurSelectedNpcDataByRoomToken(currentNpc);

            // Change the npc setting accordingly
            AssistantManager.instance.ReInitAssistantController();

            // 6. Generate new ChatPanel (for new pos infos)
            InitChatPanel();

            // 7. Start to create new Npc
            SwitchAvatarAndAudioSource(currentNpc);
        }

        /// <summary>
        /// Same teardown, save and respawn sequence as SwitchNpcNext. The only difference is that
        /// it steps backward through the cycle.
        /// </summary>
        private void SwitchNpcPrevious()
        {
            if (null == guideUIContent.avatar)
                return;

            // 1. Destroy pre-generated ChatPanel
            if (null != voiceCommandUIContent.chatPanel)
                Destroy(voiceCommandUIContent.chatPanel);
            if (null != voiceCommandUIContent.audioSource && null != voiceCommandUIContent.audioSource.gameObject)
                Destroy(voiceCommandUIContent.audioSource.gameObject);

            if (null != guideUIContent.chatPanel)
                Destroy(guideUIContent.chatPanel);
            if (null != guideUIContent.audioSource && null != guideUIContent.audioSource.gameObject)
                Destroy(guideUIContent.audioSource.gameObject);

            // 2. Destroy pre-generated Npc
            if (null != guideUIContent.avatar)
                Destroy(guideUIContent.avatar);

            // 3. Stop conversation if it has
            EventBus.TriggerEvent(new StopAssistantConversationEvent(false, CommonComponent.Hand.RIGHT));

            // 4. Change Npc and save to Preference setting
            ChangeToPreviousNpc();

            // 5. Save cur npc
            AssistantManager.instance.SaveCurSelectedNpcDataByRoomToken(currentNpc);

            // Change the npc setting accordingly
            AssistantManager.instance.ReInitAssistantController();

            // 6. Generate new ChatPanel (for new pos infos)
            InitChatPanel();

            // 7. Start to create new Npc
            SwitchAvatarAndAudioSource(currentNpc);
        }

        /// <summary>
        /// Cycle order: BlackJacketMale, CartoonishMale, CartoonishFemale, ViversePod, then back to
        /// BlackJacketMale. DefaultMale, DefaultFemale and any value not listed enter the cycle at
        /// BlackJacketMale, so the two defaults never come back once left. For example,
        /// CartoonishFemale becomes ViversePod.
        /// </summary>
        private void ChangeToNextNpc()
        {
            switch (currentNpc)
            {
                case AssistantManager.NpcCharacterType.DefaultMale:
                case AssistantManager.NpcCharacterType.DefaultFemale:
                    currentNpc = AssistantManager.NpcCharacterType.BlackJacketMale;
                    break;
                case AssistantManager.NpcCharacterType.BlackJacketMale:
                    currentNpc = AssistantManager.NpcCharacterType.CartoonishMale;
                    break;
                case AssistantManager.NpcCharacterType.CartoonishMale:
                    currentNpc = AssistantManager.NpcCharacterType.CartoonishFemale;
                    break;
                case AssistantManager.NpcCharacterType.CartoonishFemale:
                    currentNpc = AssistantManager.NpcCharacterType.ViversePod;
                    break;
                case AssistantManager.NpcCharacterType.ViversePod:
                    currentNpc = AssistantManager.NpcCharacterType.BlackJacketMale;
                    break;
                default:
                    currentNpc = AssistantManager.NpcCharacterType.BlackJacketMale;
                    break;
            }
            // Keeps the manager's current character equal to this class's copy, so later reads of
            // the manager see the new choice.
            AssistantManager.instance.CurrentUsingNpcCharacterType = currentNpc;
            Debug.Log($"[{TAG}][ChangeToNextNpc] Changed AssistantManager.instance.CurrentUsingNpcCharacter: {AssistantManager.instance.CurrentUsingNpcCharacterType.ToString()}");
        }

        /// <summary>
        /// Reverse of ChangeToNextNpc: ViversePod to CartoonishFemale to CartoonishMale to
        /// BlackJacketMale to ViversePod. DefaultMale and DefaultFemale step back to ViversePod,
        /// while any value not listed goes to BlackJacketMale. For example, BlackJacketMale becomes
        /// ViversePod.
        /// </summary>
        private void ChangeToPreviousNpc()
        {
            switch (currentNpc)
            {
                case AssistantManager.NpcCharacterType.DefaultMale:
                case AssistantManager.NpcCharacterType.DefaultFemale:
                    currentNpc = AssistantManager.NpcCharacterType.ViversePod;
                    break;
                case AssistantManager.NpcCharacterType.BlackJacketMale:
                    currentNpc = AssistantManager.NpcCharacterType.ViversePod;
                    break;
                case AssistantManager.NpcCharacterType.CartoonishMale:
                    currentNpc = AssistantManager.NpcCharacterType.BlackJacketMale;
                    break;
                case AssistantManager.NpcCharacterType.CartoonishFemale:
                    currentNpc = AssistantManager.NpcCharacterType.CartoonishMale;
                    break;
                case AssistantManager.NpcCharacterType.ViversePod:
                    currentNpc = AssistantManager.NpcCharacterType.CartoonishFemale;
                    break;
                default:
                    currentNpc = AssistantManager.NpcCharacterType.BlackJacketMale;
                    break;
            }
            AssistantManager.instance.CurrentUsingNpcCharacterType = currentNpc;
            Debug.Log($"[{TAG}][ChangeToNextNpc] Changed AssistantManager.instance.CurrentUsingNpcCharacter: {AssistantManager.instance.CurrentUsingNpcCharacterType.ToString()}");
        }
        #endregion

        private void InitUI()
        {
            Debug.Log($"[{TAG}][InitUI][Entry]");
            // Init ChatPanel first
            InitChatPanel();

            // -1 means no selection was saved for this room. Any other value is cast straight to
            // the enum, without a range check.
            int _savedSelectedNpc = AssistantManager.instance.LoadSavedSelectedNpcDataByRoomToken();
            if (_savedSelectedNpc != -1)
            {
                currentNpc = (AssistantManager.NpcCharacterType)_savedSelectedNpc;
                AssistantManager.instance.CurrentUsingNpcCharacterType = currentNpc;
            }

            // Stops an earlier pending delayed spawn so that only one avatar spawn starts from
            // InitUI.
            if (this.delaySwitchAvatarAndAudioSourceCoroutine != null)
            {
                StopCoroutine(this.delaySwitchAvatarAndAudioSourceCoroutine);
            }

            this.delaySwitchAvatarAndAudioSourceCoroutine = DelaySwitchAvatarAndAudioSourceCoroutine();
            StartCoroutine(this.delaySwitchAvatarAndAudioSourceCoroutine);
            Debug.Log($"[{TAG}][InitUI][Leave]");
        }

        /// <summary>
        /// For the InHouse guide type it polls once per frame until obtainedRoleAvatarId is true or
        /// 10 seconds of scaled frame time have passed, which is about 600 frames at 60 fps. On
        /// timeout it spawns anyway, and with roleAvatarId still empty that spawns the ViversePod
        /// character. Other assistant types spawn on the first call, without waiting.
        /// </summary>
        private IEnumerator DelaySwitchAvatarAndAudioSourceCoroutine()
        {
            // Since inHouse role avatar id is obtained after delay, we need to wait for it.
            if (AssistantManager.instance.GetGuideAssistantType == AssistantType.InHouse)
            {
                float timer = 0.0f;
                while (!obtainedRoleAvatarId && timer < 10f)
                {
                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            Debug.Log($"[{TAG}][DelaySwitchAvatarAndAudioSourceCoroutine] Execute SwitchAvatarAndAudioSource");
            SwitchAvatarAndAudioSource(currentNpc);
        }

        #region Avatar Initialize/Generate

        /// <summary>
        /// Writes a log entry only. InitUI and both NPC-cycling methods call it before spawning an
        /// avatar.
        /// </summary>
        private void InitChatPanel()
        {
            Debug.Log($"[{TAG}][InitChatPanel][Entry]");
        }

        /// <summary>
        /// Spawns the non-human ViversePod character at the guide position and rotation from the
        /// settings. The settings' own NpcCharacterType only appears in the log messages.
        /// </summary>
        private void GenerateViversePodAvatar(AssistantNpcSettings npcSetting)
        {
            Action<GameObject> onNpcCharacterInitCompleted = delegate (GameObject characterObj)
            {
                Debug.Log($"[{TAG}][GenerateViversePodAvatar] avatarBase init success: {npcSetting.NpcCharacterType.ToString()}");
                guideUIContent.avatar = characterObj;
                guideUIContent.audioSource = characterObj.GetComponent<AudioSource>();
                if (null != guideUIContent.chatPanel)
                {
                    // Parent, set local pose, then unparent. Because SetParent keeps the world
                    // pose by default, the panel stays at the avatar-relative spot computed at
                    // spawn time but does not follow the avatar afterwards.
                    guideUIContent.chatPanel.transform.SetParent(characterObj.transform);
                    guideUIContent.chatPanel.transform.localPosition = ChatPanelToAvatarOffset;
                    guideUIContent.chatPanel.transform.localEulerAngles = ChatPanelToAvatarRotation;
                    guideUIContent.chatPanel.transform.SetParent(null);
                }
            };

            // Only logs. guideUIContent.avatar is left as it was, so after a first-spawn failure
            // the NPC-cycling methods keep returning early.
            Action onNpcCharacterInitFailed = delegate ()
            {
                Debug.LogError($"[{TAG}][GenerateViversePodAvatar] Generate npc character failed: {npcSetting.NpcCharacterType.ToString()}");
            };

            AssistantManager.instance.GenerateNonHumanNpcCharacter(AssistantManager.NpcCharacterType.ViversePod, npcSetting.GuidePosition, npcSetting.GuideRotation, onNpcCharacterInitCompleted, onNpcCharacterInitFailed);
        }

        /// <summary>
        /// Voice-command and guide setup are independent, and both run when both modes are on. The
        /// guide side chooses the spawn source. InHouse with usable downloaded bytes loads those
        /// bytes. A non-InHouse built-in character loads from its built-in file. Every other case
        /// spawns the ViversePod character.
        /// </summary>
        private void SwitchAvatarAndAudioSource(AssistantManager.NpcCharacterType npcCharacterType)
        {
            Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][Entry]");

            if (AssistantManager.instance.IsVoiceCommandMode)
            {
                // ----------------------------------
                // Init AudioSource for VoiceCommand
                // ----------------------------------
                GameObject tempAudioSourceObj = Instantiate(voiceCommandAudioSourcePrefab);
                // A fresh instance is created on every call. The NPC-cycling methods destroy the
                // previous one before calling here. InitUI's path does not.
                voiceCommandUIContent.audioSource = tempAudioSourceObj.GetComponent<AudioSource>();
                voiceCommandUIContent.assistantAudioController = tempAudioSourceObj.GetComponent<AssistantAudioController>();
            }

            if (AssistantManager.instance.IsGuideMode)
            {
                AssistantNpcSettings tempNpcSetting = AssistantManager.instance.CurrentAssistantNpcSetting;
                if (tempNpcSetting == null)
                {
                    // Returning here skips only the guide avatar. The voice-command audio object
                    // above has already been created.
                    return;
                }

                Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource] Init Guide Assistant, npc character for non-inHouse solutions: {tempNpcSetting.NpcCharacterType.ToString()}");

                // If it's inHouse solution, switch to assistant role npc character
                if (AssistantManager.instance.GetGuideAssistantType == AssistantType.InHouse)
                {
                    Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][InHouse] Init Guide Assistant, npc avatar id for inHouse solution: {roleAvatarId}");

                    if (string.IsNullOrEmpty(roleAvatarId))
                    {
                        // If not obtain avatar id from server, use built-in npc character
                        Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][InHouse] roleAvatarId is null or empty, thus generate viverse pod npc.");
                        GenerateViversePodAvatar(tempNpcSetting);
                    }
                    else
                    {
                        // Both conditions are needed for the downloaded model: a recognised type,
                        // and model bytes that arrived. Either one failing gives the ViversePod
                        // fallback.
                        if (roleAvatarType == AvatarTypeCustom || roleAvatarType == AvatarTypePublic)
                        {
                            if (roleAvatarModelBinaryData != null)
                            {
                                Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][InHouse] roleAvatarType is {roleAvatarType}, generate it by id.");
                                VRMeetingAvatarCreatorManager.instance.GenerateNpcAvatarByByteArray(roleAvatarModelBinaryData, tempNpcSetting.GuidePosition, tempNpcSetting.GuideRotation, OnAvatarLoaded, OnAvatarLoadFailed);
                            }
                            else
                            {
                                Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][InHouse] roleAvatarType is {roleAvatarType}, but avatar vrm binary data is null, generate viverse pod npc.");
                                GenerateViversePodAvatar(tempNpcSetting);
                            }
                        }
                        else
                        {
                            Debug.LogError($"[{TAG}][SwitchAvatarAndAudioSource][InHouse] roleAvatarType is {roleAvatarType}, thus generate viverse pod avatar.");
                            GenerateViversePodAvatar(tempNpcSetting);
                        }
                    }
                }
                else if(npcCharacterType < AssistantManager.NpcCharacterType.ViversePod)
                {
                    Debug.Log($"[{TAG}][SwitchAvatarAndAudioSource][Not-InHouse] currentNpc type is {npcCharacterType.ToString()}, generate it by built-in file.");

                    // If it's not inHouse solution, switch to local npc character
                    VRMeetingAvatarCreatorManager.instance.GenerateNpcAvatarByBuiltInFile((int)npcCharacterType, tempNpcSetting.GuidePosition, tempNpcSetting.GuideRotation, OnAvatarLoaded, OnAvatarLoadFailed);
                }
                else
                {
                    Debug.LogError($"[{TAG}][SwitchAvatarAndAudioSource][Not-InHouse] currentNpc type is {npcCharacterType.ToString()}, thus generate viverse pod avatar.");
                    GenerateViversePodAvatar(tempNpcSetting);
                }
            }
        }

        /// <summary>
        /// Shared success callback for both the byte-array and built-in-file spawns. It adds a
        /// VRMeetingNpcController to the new avatar and records its AudioSource for playback and
        /// polling.
        /// </summary>
        private void OnAvatarLoaded(AvatarBase avatarBase)
        {
            Debug.Log($"[{TAG}][OnAvatarLoaded] avatarBase init success.");
            guideUIContent.avatar = avatarBase.gameObject;
            guideUIContent.audioSource = avatarBase.gameObject.GetComponent<AudioSource>();
            guideUIContent.avatar.AddComponent<VRMeetingNpcController>();

            // roleAvatarName is only set by the InHouse profile fetch, so built-in characters for
            // other assistant types get no namecard and log this error instead.
            if (!string.IsNullOrEmpty(roleAvatarName))
            {
                GenerateAiNpcNamecard(avatarBase.gameObject);
            }
            else
            {
                Debug.LogError($"[{TAG}][OnAvatarLoaded] roleAvatarName is null or empty, didn't create namecard for AI NPC");
            }

            if (null != guideUIContent.chatPanel)
            {
                guideUIContent.chatPanel.transform.SetParent(avatarBase.gameObject.transform);
                guideUIContent.chatPanel.transform.localPosition = ChatPanelToAvatarOffset;
                guideUIContent.chatPanel.transform.localEulerAngles = ChatPanelToAvatarRotation;
                guideUIContent.chatPanel.transform.SetParent(null);
            }
        }

        /// <summary>
        /// Places the namecard as a child of the avatar so it follows it, 2.1 units above the
        /// avatar's origin in local space. Copying the avatar's world rotation leaves the card with
        /// identity local rotation: an avatar at yaw 90 gives a card at world yaw 90 and local yaw
        /// 0.
        /// </summary>
        void GenerateAiNpcNamecard(GameObject inAiNpcGo)
        {
            Debug.Log($"[{TAG}][GenerateAiNpcNamecard][Enter]");
            GameObject nameCardObj = GameObject.Instantiate(VRMeetingPrefabManager.instance.InMeetingPrefab.IndicatorPrefabsCategory.aiNpcNameCardPrefab);
            nameCardObj.transform.SetParent(inAiNpcGo.transform);
            nameCardObj.transform.localScale = Vector3.one;

            nameCardObj.transform.localPosition = new Vector3(0, 2.1f, 0);
            // The card takes the avatar's world rotation.
            nameCardObj.transform.rotation = inAiNpcGo.transform.rotation;
            NpcAiNameCardController aiNameCard = nameCardObj.GetComponent<NpcAiNameCardController>();
            if (aiNameCard != null)
            {
                aiNameCard.SetNpcName(roleAvatarName);
            }
            else
            {
                Debug.LogError($"[{TAG}][GenerateAiNpcNamecard] Unable to get NpcAiNameCardController");
            }
            Debug.LogError($"[{TAG}][GenerateAiNpcNamecard][Leave]");
        }

        /// <summary>
        /// Only logs. No fallback avatar is spawned on this path.
        /// </summary>
        private void OnAvatarLoadFailed(string errorMsg)
        {
            Debug.LogError($"[{TAG}][OnAvatarLoadFailed] errorMsg: {errorMsg}");
        }
        #endregion

        #region UI Update

        /// <summary>
        /// The head pose is captured before the one-frame yield and applied after it. The
        /// voice-command branch posts the greeting before showing the panel. The display loop is
        /// then restarted, and this coroutine's own handle is cleared because it has finished, so
        /// later stop calls skip it.
        /// </summary>
        private IEnumerator OnStartAssistantConversationEvent()
        {
            UpdateUITransform();
            yield return null;
            if (AssistantManager.instance.IsVoiceCommandStart)
            {
                voiceCommandUIContent.chatPanel.transform.localPosition = voiceCommandChatPanelPosition;
                voiceCommandUIContent.chatPanel.transform.localRotation = Quaternion.Euler(voiceCommandChatPanelRotation);

                EventBus.TriggerEvent(new CreateAiNpcChatTextEvent("Greetings"));
                voiceCommandUIContent.chatPanel.SetActive(true);
            }
            else if (AssistantManager.instance.IsGuideStart)
            {
                EventBus.TriggerEvent(new UpdateAiSolutionNameOnUiEvent(AssistantManager.instance.GetGuideAssistantType.ToString()));
            }

            if (showChatResponseEnumerator != null)
            {
                StopCoroutine(showChatResponseEnumerator);
                showChatResponseEnumerator = null;
            }

            showChatResponseEnumerator = StartShowUIResponse();
            StartCoroutine(showChatResponseEnumerator);
            startAssistantConversationEnumerator = null;
        }

        /// <summary>
        /// The point is 2 units along the eye camera's forward from the head. The yaw is the head's
        /// yaw plus 180, with pitch and roll dropped, so the panel's forward axis points back
        /// toward the user. Example: head at (0, 1.6, 0) looking straight along +Z with yaw 0 gives
        /// panelPos (0, 1.6, 2) and yaw 180. VR mode then pins the height, giving (0, 1.9, 2).
        /// </summary>
        private void UpdateUITransform()
        {
            // Handle pos and rot for VoiceCommand UI
            Vector3 headPos = CommonComponent.VRSystem.instance.HmdManager.CameraHeadObj.transform.position;
            Vector3 panelPos = headPos + CommonComponent.VRSystem.instance.HmdManager.CameraEyeObj.transform.forward * 2f;

            float yawAngle = CommonComponent.VRSystem.instance.HmdManager.CameraHeadObj.transform.rotation.eulerAngles.y + 180f;

            voiceCommandChatPanelRotation = new Vector3(0, yawAngle, 0);
            if (deviceModeType == DeviceModeType.VRMODE)
            {
                voiceCommandChatPanelPosition = new Vector3(panelPos.x, headPos.y + CHATPANEL_VR_HEIGHT_OFFSET, panelPos.z);
            }
            else
            {
                voiceCommandChatPanelPosition = panelPos;
            }
        }

        /// <summary>
        /// An endless loop, stopped only by StopCoroutine. Each pass handles one item, in priority
        /// order questions, then answer text, then audio. The question and text branches do not
        /// yield, so every queued question and answer text is drained within a single frame. Only
        /// the audio branch and the idle branch give up the frame.
        /// </summary>
        private IEnumerator StartShowUIResponse()
        {
            Debug.Log($"[{TAG}][ShowUIResponse][Entry]");

            while (true)
            {
                if (responseInfo.IsAnyResponseAvailable)
                {
                    if (responseInfo.GetQuestionTextResponseCount() > 0)
                    {
                        ResponseInfo.QuestionInfo tempQuestionInfo = responseInfo.TryDequeueQuestionText();
                        Debug.Log($"[{TAG}][ShowUIResponse] Display Question ID: {tempQuestionInfo.QuestionId}");
                        EventBus.TriggerEvent(new CreateUserChatTextEvent(tempQuestionInfo.QuestionText));
                        // Posted once for each displayed question, right after its text is shown.
                        EventBus.TriggerEvent(new VoiceSentToServerEvent());
                    }
                    else
                    {
                        if (responseInfo.GetAnswerTextResponseCount() > 0)
                        {
                            string chatContent = responseInfo.TryDequeueAnswerText();
                            // Null or empty answer text is dropped with a log entry and is not
                            // posted to the UI.
                            if (string.IsNullOrEmpty(chatContent))
                            {
                                Debug.Log($"[{TAG}][DisplayAndPlayResponse] chatContent is null.");
                            }
                            else
                            {
                                EventBus.TriggerEvent(new CreateAiNpcChatTextEvent(chatContent));
                            }
                        }
                        else
                        {
                            // Waits until the current clip has stopped, so clips play one after
                            // another in queue order, one per pass.
                            yield return WaitForAudioToFinishPlaying();
                            DisplayAndPlayResponse();
                            yield return null;
                        }
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Watches the voice-command source when voice-command is active, and otherwise the guide
        /// avatar's source when guide is active. With neither mode started it finishes at once.
        /// </summary>
        private IEnumerator WaitForAudioToFinishPlaying()
        {
            Debug.Log($"[{TAG}][WaitForAudioToFinishPlaying][Entry]");
            if (AssistantManager.instance.IsVoiceCommandStart)
            {
                yield return new WaitUntil(() => !voiceCommandUIContent.audioSource.isPlaying);
            }
            else if (AssistantManager.instance.IsGuideStart)
            {
                yield return new WaitUntil(() => !guideUIContent.audioSource.isPlaying);
            }
            Debug.Log($"[{TAG}][WaitForAudioToFinishPlaying][Leave]");
        }

        private void DisplayAndPlayResponse()
        {
            Debug.Log($"[{TAG}][DisplayAndPlayResponse][Entry]");

            // A null result means there was no audio to play. The method returns without changing
            // the UI status or starting the completion watcher.
            byte[] chatAudioArray = responseInfo.TryDequeueAnswerAudio();
            if (chatAudioArray == null)
            {
                Debug.Log($"[{TAG}][DisplayAndPlayResponse] chatAudio is null.");
                return;
            }
            else
            {
                // The dequeued bytes are parsed as WAV data, and the clip's length drives the
                // completion watcher started below.
                AudioClip chatAudio = VRPrototype.VoiceRecognition.Utilities.WaveFile.ParseWAV("chatAudio", chatAudioArray);
                Debug.Log($"[{TAG}][DisplayAndPlayResponse] Try to play audio, length : {chatAudio.length}");

                // The watcher is restarted for each clip, so only the watcher for the most recent
                // clip can post AudioPlayingFinished.
                if (waitAudioEnquedDataHandledAndPlayingCoroutine != null)
                {
                    StopCoroutine(waitAudioEnquedDataHandledAndPlayingCoroutine);
                    waitAudioEnquedDataHandledAndPlayingCoroutine = null;
                }
                waitAudioEnquedDataHandledAndPlayingCoroutine = StartCoroutine(WaitAudioEnquedDataHandledAndPlaying(
                    chatAudio.length,
                    () => {
                        EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.AudioPlayingFinished));
                    })); 

                // Guide playback goes through the NPC by event. Voice-command playback goes
                // straight to the audio controller. If neither mode is active the clip is parsed
                // and timed but not played.
                if (AssistantManager.instance.IsGuideStart)
                {
                    EventBus.TriggerEvent(new NpcReceiveAudioClipEvent(chatAudio));
                }
                else if (AssistantManager.instance.IsVoiceCommandStart)
                {
                    voiceCommandUIContent.assistantAudioController.PlayAudioSource(chatAudio, null);
                }
            }
            Debug.Log($"[{TAG}][DisplayAndPlayResponse][Leave]");
        }

        /// <summary>
        /// Three phases before the callback runs. First it waits the clip's length. Then it waits
        /// while more audio is still queued, for at most 5 seconds. Then it waits a fixed 2
        /// seconds. A 3.2 second clip with an empty queue fires the callback about 5.2 seconds
        /// after it starts. If another clip is queued, the display loop soon calls
        /// DisplayAndPlayResponse again, which replaces this coroutine, so the finished status
        /// follows only the last clip.
        /// </summary>
        private IEnumerator WaitAudioEnquedDataHandledAndPlaying(float inAudioLength, CallbackDefs.VoidDelegate inCb = null)
        {
            Debug.Log($"[{TAG}][WaitAudioEnquedDataHandledAndPlaying][Enter] inAudioLength : {inAudioLength}");
            float timer = 0;
            while (timer < inAudioLength)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            float timeoutTimer = 0;
            while (responseInfo != null && responseInfo.GetAnswerAudioResponseCount() > 0 && timeoutTimer < 5.0f)
            {
                timeoutTimer += Time.deltaTime;
                // Logged once on the frame the 5 second limit is reached. The loop then exits and
                // the wait continues with the fixed delay.
                if (timeoutTimer >= 5.0f)
                {
                    Debug.LogError($"[{TAG}][WaitAudioEnquedDataHandledAndPlaying] Wait audio queue processing too long!");
                }
                yield return null;
            }
            
            yield return new WaitForSeconds(2.0f);

            if (inCb != null)
            {
                inCb();
            }

            Debug.Log($"[{TAG}][WaitAudioEnquedDataHandledAndPlaying][Leave]");
        }

        #endregion

        #region Reset

        /// <summary>
        /// Stops the coroutines first so the display loop cannot dequeue or start playback while
        /// the queues, text and audio are being cleared.
        /// </summary>
        private void ResetChatUI(bool isVoiceCommand)
        {
            Debug.Log($"[{TAG}][ResetChatUI][Entry]");

            StopResponseCoroutine();
            ClearResponseData();
            ClearChatUI(isVoiceCommand);
            ClearAudioSource(isVoiceCommand);

            Debug.Log($"[{TAG}][ResetChatUI][Leave]");
        }

        /// <summary>
        /// Stops both the start and display coroutines and clears their handles. It leaves the
        /// audio completion watcher running.
        /// </summary>
        private void StopResponseCoroutine()
        {
            Debug.Log($"[{TAG}][StopShowUIEnumerator][Entry]");

            if (startAssistantConversationEnumerator != null)
            {
                StopCoroutine(startAssistantConversationEnumerator);
                startAssistantConversationEnumerator = null;
            }

            if (showChatResponseEnumerator != null)
            {
                StopCoroutine(showChatResponseEnumerator);
                showChatResponseEnumerator = null;
            }

            Debug.Log($"[{TAG}][StopShowUIEnumerator][Leave]");
        }

        /// <summary>
        /// Empties the question, answer-text and answer-audio queues together. The display loop, if
        /// running, just idles until new items arrive.
        /// </summary>
        public void ClearResponseData()
        {
            Debug.Log($"[{TAG}][ClearResponseState][Entry]");

            responseInfo.Clear();

            Debug.Log($"[{TAG}][ClearResponseState][Leave]");
        }

        /// <summary>
        /// Cancels a pending completion watcher, so AudioPlayingFinished is not posted for the clip
        /// it was timing.
        /// </summary>
        public void StopWaitAudioPlayingFinished()
        {
            Debug.Log($"[{TAG}][StopWaitAudioPlayingFinished][Enter]");
            if (waitAudioEnquedDataHandledAndPlayingCoroutine != null)
            {
                StopCoroutine(waitAudioEnquedDataHandledAndPlayingCoroutine);
                waitAudioEnquedDataHandledAndPlayingCoroutine = null;
            }
            Debug.Log($"[{TAG}][StopWaitAudioPlayingFinished][Leave]");
        }

        #endregion

        #region ChatUI

        /// <summary>
        /// Hides the panel for the requested mode, then clears all chat text whichever mode was
        /// passed.
        /// </summary>
        private void ClearChatUI(bool isVoiceCommand)
        {
            Debug.Log($"[{TAG}][ClearChatUI][Entry]");

            if (isVoiceCommand)
            {
                voiceCommandUIContent.chatPanel.SetActive(false);
            }
            else
            {
                if (null != guideUIContent.chatPanel)
                {
                    guideUIContent.chatPanel.SetActive(false);
                }
                else
                {
                    Debug.Log($"[{TAG}][ClearChatUI] guideUIContent.chatPanel is null");
                }
            }

            EventBus.TriggerEvent(new ClearAllAiNpcUiTextEvent());

            Debug.Log($"[{TAG}][ClearChatUI][Leave]");
        }

        #endregion

        #region AudioSource

        /// <summary>
        /// Picks the mode from the argument, unlike ResetAvatarAnimationAndStopAudio, which reads
        /// AssistantManager's flags. In guide mode the NPC is reset by event instead of stopping a
        /// source directly.
        /// </summary>
        public void ClearAudioSource(bool isVoiceCommand)
        {
            Debug.Log($"[{TAG}][ClearAudioSource][Entry]");

            if (isVoiceCommand)
            {
                voiceCommandUIContent.assistantAudioController.StopAudioSource();
            }
            else
            {
                EventBus.TriggerEvent(new NpcResetToStartEvent());
            }

            Debug.Log($"[{TAG}][ClearAudioSource][Leave]");
        }

        /// <summary>
        /// Uses the manager's active-mode flags, preferring guide. When neither mode is started it
        /// does nothing.
        /// </summary>
        private void ResetAvatarAnimationAndStopAudio()
        {
            Debug.Log($"[{TAG}][ResetAvatarAnimationAndStopAudio][Entry]");

            if (AssistantManager.instance.IsGuideStart)
            {
                EventBus.TriggerEvent(new NpcResetToStartEvent());
            }
            else if (AssistantManager.instance.IsVoiceCommandStart)
            {
                voiceCommandUIContent.assistantAudioController.StopAudioSource();
            }

            Debug.Log($"[{TAG}][ResetAvatarAnimationAndStopAudio][Leave]");
        }
        #endregion

        /// <summary>
        /// Reads the bytes as signed 16-bit samples in the machine's byte order and divides by
        /// 32768, which maps them into the range -1 to just under 1. On a little-endian machine the
        /// bytes 0x00, 0x40 give 16384, which becomes 0.5. It expects an even length, because each
        /// step reads two bytes.
        /// </summary>
        private float[] ConvertByteToFloat(byte[] bytes)
        {
            float[] floatArray = new float[bytes.Length / 2];
            for (int i = 0; i < bytes.Length; i += 2)
            {
                short tempSample = BitConverter.ToInt16(bytes, i);
                floatArray[i / 2] = tempSample / (32768.0f);
            }
            return floatArray;
        }
        /// <summary>
        /// Guide mode only: posts the assistant type's enum name as the solution name shown on the
        /// UI.
        /// </summary>
        public void UpdateSolutionName()
        {
            if (AssistantManager.instance.IsGuideStart)
            {
                EventBus.TriggerEvent(new UpdateAiSolutionNameOnUiEvent(AssistantManager.instance.GetGuideAssistantType.ToString()));
            }
        }
        /// <summary>
        /// Guide mode only. Voice-command mode gets no Processing status from this method.
        /// </summary>
        public void DisplayWaitSolution()
        {
            Debug.Log($"[{TAG}][DisplayWaitSolution][Entry]");
            if(AssistantManager.instance.IsGuideStart)
            {
                EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Processing));
            }
            Debug.Log($"[{TAG}][DisplayWaitSolution][Leave]");
        }

        /// <summary>
        /// Called from Update every frame. A missing or silent source in the active mode counts as
        /// stopped. Outside a conversation, or with neither mode started, the flag is left
        /// unchanged.
        /// </summary>
        private void CheckAudioSourceState()
        {
            if (isStartAssistantConversation)
            {
                if (AssistantManager.instance.IsVoiceCommandStart)
                {
                    if (voiceCommandUIContent.audioSource == null || !voiceCommandUIContent.audioSource.isPlaying)
                    {
                        IsStopPlayAudio = true;
                    }
                    else
                    {
                        IsStopPlayAudio = false;
                    }
                }
                else if (AssistantManager.instance.IsGuideStart)
                {
                    if (guideUIContent.audioSource == null || !guideUIContent.audioSource.isPlaying)
                    {
                        IsStopPlayAudio = true;
                    }
                    else
                    {
                        isStopPlayAudio = false;
                    }
                }
            }
        }

        #region Guide Assistant
        /// <summary>
        /// Returns Vector3.zero when no avatar exists, so callers cannot tell that case from an
        /// avatar standing at the world origin.
        /// </summary>
        public Vector3 GetGuideNpcAvatarPos()
        {
            if (guideUIContent != null)
            {
                if (null != guideUIContent.avatar)
                {
                    return guideUIContent.avatar.transform.position;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Returns null when no avatar has spawned, or after the NPC-cycling methods destroyed it
        /// and before the new one loads.
        /// </summary>
        public Transform GetGuideNpcAvatarTransform()
        {
            if (guideUIContent != null)
            {
                if (null != guideUIContent.avatar)
                {
                    return guideUIContent.avatar.transform;
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes on first read after the icon bytes arrive. The 1x1 texture is resized by
        /// LoadImage to the image's real size. Before the bytes arrive it returns null, and once a
        /// texture exists it is returned as is, even if the bytes change later.
        /// </summary>
        public Texture2D RoleAvatarHeadIconTexture
        {
            get
            {
                if (roleAvatarHeadIconTexture == null && roleAvatarHeadIconBinaryData != null)
                {
                    roleAvatarHeadIconTexture = new Texture2D(1, 1);
                    roleAvatarHeadIconTexture.LoadImage(roleAvatarHeadIconBinaryData);
                }
                return roleAvatarHeadIconTexture;
            }
        }

        #endregion

        #region InHouse
        /// <summary>
        /// Starts the profile fetch for any assistant type that has a non-empty NpcId, not only
        /// InHouse. With null settings or an empty id no fetch starts and obtainedRoleAvatarId
        /// stays false.
        /// </summary>
        void InitInHouseAssistantAvatarInfo()
        {
            if (AssistantManager.instance.CurrentAssistantNpcSetting == null)
            {
                Debug.LogError($"[{TAG}][InitInHouseAssistantAvatarInfo] CurrentAssistantNpcSetting is null");
                return;
            }

            currentNpcId = AssistantManager.instance.CurrentAssistantNpcSetting.NpcId;
            Debug.Log($"[{TAG}][InitInHouseAssistantAvatarInfo] currentNpcId: {currentNpcId}");

            if (!string.IsNullOrEmpty(currentNpcId))
            {
                if (getAvatarFromNpcIdCoroutine != null)
                {
                    StopCoroutine(getAvatarFromNpcIdCoroutine);
                }
                getAvatarFromNpcIdCoroutine = GetAvatarFromNpcIdCoroutine(currentNpcId);
                StartCoroutine(getAvatarFromNpcIdCoroutine);
            }
        }

        /// <summary>
        /// Sends an authenticated GET for the NPC's basic profile and polls once per frame until it
        /// completes. On success it stores the role avatar's id, name, type and model URL, starts
        /// the head-icon download in the background, then downloads the model bytes. Only after
        /// that download finishes does it set obtainedRoleAvatarId, so the delayed spawn never sees
        /// a true flag with the model download still pending.
        /// </summary>
        IEnumerator GetAvatarFromNpcIdCoroutine(string npcId)
        {
            if (PDSSettingsUtils.ForceStageServerLocationConfig)
            {
                npcIdToAvatarIdBaseUrl = "https://npc-profile-stage.example/api/ai-npc/v1/npc/";
            }
            
            npcIdToAvatarIdBaseUrl = VrMeetingWebServiceHelper.ToServerUrl(npcIdToAvatarIdBaseUrl);
            var tempReqUrl = $"{npcIdToAvatarIdBaseUrl}{npcId}{npcIdToAvatarIdUrlSuffix}";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(tempReqUrl))
            {
                var token = SocialManager.instance.GetAccessToken();
                // The social access token is sent in an AuthKey header. The staging configuration
                // also overrides the User-Agent header.
                webRequest.SetRequestHeader("AuthKey", token);
                if (PDSSettingsUtils.ForceStageServerLocationConfig)
                {
                    webRequest.SetRequestHeader("User-Agent", "YOUR_STAGE_USER_AGENT");
                }
                webRequest.SendWebRequest();

                while (!webRequest.isDone)
                {
                    yield return null;
                }

                if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError($"[{TAG}][GetAvatarIdFromNpcIdCoroutine] Error: " + webRequest.error);
                }
                else
                {
                    var responseJson = webRequest.downloadHandler.text;
                    InHouseBasicAvatarData basicAvatarData = JsonConvert.DeserializeObject<InHouseBasicAvatarData>(responseJson);
                    Debug.Log($"[{TAG}][GetAvatarIdFromNpcIdCoroutine] Response: {responseJson}");
                    Debug.Log($"[{TAG}][GetAvatarIdFromNpcIdCoroutine] roleAvatarId: {basicAvatarData.data.roleAvatarId}, roleAvatarType: {basicAvatarData.data.roleAvatarType}");
                    roleAvatarId = basicAvatarData.data.roleAvatarId;
                    roleAvatarName = basicAvatarData.data.name;
                    roleAvatarType = basicAvatarData.data.roleAvatarType;
                    roleAvatarDataUrl = basicAvatarData.data.avatarData.vrmBinaryDataUrl;

                    if (!string.IsNullOrEmpty(basicAvatarData.data.avatarData.headIconDataUrl))
                    {
                        FileOpUiEvents.DownloadFileBtnClickEvent downloadFileEvent = new FileOpUiEvents.DownloadFileBtnClickEvent();
                        string tempFileName = basicAvatarData.data.roleAvatarId;
                        // The icon lands at persistentDataPath/temp/<roleAvatarId>, with
                        // backslashes turned into forward slashes. The directory is created first
                        // so the download has somewhere to write.
                        string tempFileDownloadPath = Path.Combine(Path.Combine(Application.persistentDataPath, "temp"), tempFileName).Replace('\\', '/');
                        Directory.CreateDirectory(Path.GetDirectoryName(tempFileDownloadPath));
                        downloadFileEvent.landingPath = tempFileDownloadPath;
                        downloadFileEvent.filename = tempFileName;
                        downloadFileEvent.underFolder = VRMeetingDataManager.instance.UsersData.Me.Profile.Id;
                        ManagerComponent<VRMeetingDownloadImgManager>.Instance.DownloadImgFromUrl(
                            basicAvatarData.data.avatarData.headIconDataUrl,
                            downloadFileEvent,
                            null,
                            OnDownloadAiNpcHeadIconComplete);
                    }

                    // The model download is awaited here, but the head-icon download is not, so
                    // the icon bytes may arrive after the avatar has spawned.
                    yield return GetNpcAvatarBinaryDataCoroutine();
                    obtainedRoleAvatarId = true;

                }
            }
        }

        /// <summary>
        /// Downloads the model file from roleAvatarDataUrl and keeps the raw bytes. On a connection
        /// or protocol error roleAvatarModelBinaryData stays null, which makes
        /// SwitchAvatarAndAudioSource spawn the ViversePod character.
        /// </summary>
        IEnumerator GetNpcAvatarBinaryDataCoroutine()
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(roleAvatarDataUrl))
            {
                webRequest.SendWebRequest();

                while (!webRequest.isDone)
                {
                    yield return null;
                }

                if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError($"[{TAG}][GetNpcAvatarBinaryDataCoroutine] Error: {webRequest.error}");
                }
                else
                {
                    roleAvatarModelBinaryData = webRequest.downloadHandler.data;
                    Debug.Log($"[{TAG}][GetNpcAvatarBinaryDataCoroutine] Response byte array: {roleAvatarModelBinaryData}");
                }
            }
        }

        /// <summary>
        /// Stores the bytes as they are, null included. The texture is built later, on first read
        /// of RoleAvatarHeadIconTexture.
        /// </summary>
        private void OnDownloadAiNpcHeadIconComplete(byte[] inData, string inFilename)
        {
            Debug.Log($"[{TAG}][OnDownloadAiNpcHeadIconComplete][Enter]");

            roleAvatarHeadIconBinaryData = inData;

            if (roleAvatarHeadIconBinaryData != null)
            {
                Debug.Log($"[{TAG}][OnDownloadAiNpcHeadIconComplete] roleAvatarHeadIconBinaryData length : {roleAvatarHeadIconBinaryData.Length}");
            }

            Debug.Log($"[{TAG}][OnDownloadAiNpcHeadIconComplete][Leave]");
        }
        #endregion
    }
}
