using System;
using System.Collections;
using Caress;
using CommonComponent;
using CommonComponent.MicrophoneRecording;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UniRx;
using VRMeeting.Assistant;
using VRMeeting.Events.Assistant;
using VRMeeting.Events.HostControl;
using VRMeeting.UI;
using VRMeeting.UI.NPC;
using VRMeeting.NoneVR.UICanvas;
using VRMeeting.Events.LocalMic;
using VRMeeting.Viverse;
using VRMeeting.Viverse.Events;
using VRMeeting.Viverse.Portal;

#if !SERVER_SIDE_PROCESSING
namespace VRMeeting.AI
{
    public class AssistantManager : MonoBehaviour
    {
        protected const string TAG = "AssistantManager";
        private const float PACKET_SEND_INTERVAL = 0.025f;

        [Header("Assistant Solution")]
        [SerializeField]
        private GameObject inworldAssistant;
        [SerializeField]
        private GameObject deepQAssistant;
        [SerializeField]
        private GameObject inHouseAssistant;

        [Header("Voice Command Assistant")]
        [SerializeField]
        private bool isVoiceCommandMode = true;
        [HideInInspector]
        private bool isVoiceCommandAutoGreeting = true;
        [HideInInspector]
        private bool hasVoiceCommandAvatar;
        [SerializeField]
        private AssistantType voiceCommandAssistantType;

        [Header("Guide Assistant")]
        [SerializeField]
        private bool isGuideMode = true;
        [HideInInspector]
        private bool isGuideAutoGreeting = false;
        [HideInInspector]
        private bool hasGuideAvatar = true;
        [SerializeField]
        private AssistantType guideAssistantType;

        [HideInInspector]
        public NpcCharacterType CurrentUsingNpcCharacterType = NpcCharacterType.NotDefined;
        [SerializeField]
        GameObject[] nonHumanNpcCharacterPrefabs;
        [SerializeField]
        private GameObject aiChatPanelPrefab;

        [Header("Assistant UI")]
        [SerializeField]
        private GameObject assistantUIControllerPrefab;

        // Conversation data
        private AssistantNpcSettings currentAssistantNpcSetting;
        private System.Collections.IEnumerator getAudioEnumerator = null;
        private System.Collections.IEnumerator changeSolutionEnumerator = null;
        private bool isMute = false;
        private bool isClickToConversation;
        private bool isStartConversation = false;
        private bool isChangeSolution = false;
        private bool isGuideStart = false;
        private bool isVoiceCommandStart = false;
        private bool isInworldGuide;
        private bool isDeepQGuide;
        private bool isInHouseGuide;
        private AssistantType initVoiceCommandAssistantType;
        private AssistantType initGuideAssistantType;
        private AudioClip mic;

        // Assistant object
        private GameObject solutionAssistantObj;
        private VRMeetingVoiceChatManager vrMeetingVoiceChatManager;
        private IAssistantController currentAssistantController;

        // Assistant UI
        private AssistantUIController assistantUIController;

        // Solution
        private IAssistantController inworldAssistantController;
        private IAssistantController deepQAssistantController;
        private IAssistantController inHouseAssistantController;

        private RoomDatabase roomDatabase;
        private NpcAiChatFullUiController currentNpcAiUiController;
        private bool isNeedAutoStart;
        private Coroutine delayThenTriggerConversationCoroutine;
        private float checkNpcVsUserDisTimer;
        private const float CHECK_NPC_VS_USER_DIS_PERIOD = 0.5f;
        private const float SHOW_UI_CRITERIA_NPC_VS_USER_DIS = 4f;
        private bool isCheatingHotKeyPressed;
        private DeviceModeType deviceModeType = DeviceModeType.NONE;

        // Instance
        private static AssistantManager _instance;
        public static AssistantManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType(typeof(AssistantManager)) as AssistantManager;
                    if (_instance == null)
                    {
                        Debug.LogError("AssistantManager There need to be one active AssistantManager script on a GameObject in your scene.");
                    }
                }
                return _instance;
            }
        }

        public bool IsGuideStart { get => isGuideStart; set => isGuideStart = value; }
        public bool IsVoiceCommandStart { get => isVoiceCommandStart; set => isVoiceCommandStart = value; }
        public bool IsStartConversation { get => isStartConversation; }
        public bool IsVoiceCommandMode { get => isVoiceCommandMode; }
        public bool IsGuideMode { get => isGuideMode; }
        public bool IsVoiceCommandAutoGreeting { get => isVoiceCommandAutoGreeting; }
        public bool IsGuideAutoGreeting { get => isGuideAutoGreeting; }
        public DeviceModeType GetDeviceModeType { get => deviceModeType; }
        public AssistantType GetVoiceCommandAssistantType { get => voiceCommandAssistantType; }
        public AssistantType GetGuideAssistantType { get => guideAssistantType; }
        public AssistantUIController AssistantUIController { get => assistantUIController; }
        public AssistantNpcSettings CurrentAssistantNpcSetting { get => currentAssistantNpcSetting; }

        private void Awake()
        {
            if (isVoiceCommandMode)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
            }
            initVoiceCommandAssistantType = voiceCommandAssistantType;
            initGuideAssistantType = guideAssistantType;
        }

        private void Start()
        {
            roomDatabase = Resources.Load<RoomDatabase>("AssistantRoomDatas/RoomDatabase");
            if (roomDatabase == null)
            {
                Debug.LogError("[AssistantManager][Start] roomDatabase could not be loaded.");
            }
        }

        private void OnDestroy()
        {
            Debug.Log("[AssistantManager][OnDestroy] Entry");
            if (isVoiceCommandMode)
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
            }
            if (getAudioEnumerator != null)
            {
                StopCoroutine(getAudioEnumerator);
                getAudioEnumerator = null;
            }
            Debug.Log("[AssistantManager][OnDestroy] Leave");
        }

        private void OnEnable()
        {
            EventBus.StartListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StartListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);
            EventBus.StartListeningEvent<LocalMicMuteEvent>(OnLocalMicMuteEvent);
            EventBus.StartListeningEvent<LocalMicUnmuteEvent>(OnLocalMicUnmuteEvent);

            EventBus.StartListeningEvent<ChangeAssistantSolutionEvent>(OnChangeAssistantSolutionEvent);
            EventBus.StartListeningEvent<ViverseUseSuperAppPortalTransitToOtherRoomEvent>(OnViverseUseSuperAppPortalTransitToOtherRoomEvent);
            EventBus.StartListeningEvent<ShowNpcAiChatUiEvent>(OnShowNpcAiChatUiEvent);
            EventBus.StartListeningEvent<HideNpcAiChatUiEvent>(OnHideNpcAiChatUiEvent);

            VRMeetingAppLifeCycleManager.instance.RegisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority.AssistantManager, OnAppPause);
        }
        private void OnDisable()
        {
            EventBus.StopListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StopListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);
            EventBus.StopListeningEvent<LocalMicMuteEvent>(OnLocalMicMuteEvent);
            EventBus.StopListeningEvent<LocalMicUnmuteEvent>(OnLocalMicUnmuteEvent);

            EventBus.StopListeningEvent<ChangeAssistantSolutionEvent>(OnChangeAssistantSolutionEvent);
            EventBus.StopListeningEvent<ViverseUseSuperAppPortalTransitToOtherRoomEvent>(OnViverseUseSuperAppPortalTransitToOtherRoomEvent);
            EventBus.StopListeningEvent<ShowNpcAiChatUiEvent>(OnShowNpcAiChatUiEvent);
            EventBus.StopListeningEvent<HideNpcAiChatUiEvent>(OnHideNpcAiChatUiEvent);

            VRMeetingAppLifeCycleManager.instance.UnregisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority.AssistantManager, OnAppPause);
        }

        private void Update()
        {
            if (isChangeSolution) return;

            TriggerConversation();
            TriggerConversationByNpcVsUserDistance();
        }

        public void GenerateNonHumanNpcCharacter(NpcCharacterType npcCharacter, Vector3 position, Vector3 rotation, Action<GameObject> OnGenerateSucceed, Action OnGenerateFailed)
        {


            int tmpIndex = (int)npcCharacter - (int)NpcCharacterType.ViversePod;
            if (tmpIndex < 0 || tmpIndex >= nonHumanNpcCharacterPrefabs.Length)
            {
                OnGenerateFailed?.Invoke();
                return;
            }

            var tmpNonHumanCharacter =
            Instantiate(
                nonHumanNpcCharacterPrefabs[tmpIndex]
            );

            tmpNonHumanCharacter.transform.position = position;
            tmpNonHumanCharacter.transform.eulerAngles = rotation;
            OnGenerateSucceed?.Invoke(tmpNonHumanCharacter);
        }

        #region Event_Region
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Debug.Log("[AssistantManager][OnSceneLoaded] change scene to: " + scene.name);

            currentAssistantNpcSetting = null;
            CurrentUsingNpcCharacterType = NpcCharacterType.NotDefined;

            AssistantNpcSettings tmpAssistantNpcSettings = FindObjectOfType<AssistantNpcSettings>();

            if (tmpAssistantNpcSettings != null)
            {
                currentAssistantNpcSetting = tmpAssistantNpcSettings;
                CurrentUsingNpcCharacterType = currentAssistantNpcSetting.NpcCharacterType;
            }

            GetDeviceType();
            Init();
            ResetCheatingHotKeyPressed();
        }

        private void OnStartAssistantConversationEvent(StartAssistantConversationEvent theEvent)
        {
            if (!isStartConversation)
            {
                isStartConversation = true;
            }

            if (theEvent.isVoiceCommand)
            {
                if (inworldAssistantController == null)
                {
                    solutionAssistantObj = Instantiate(inworldAssistant);
                    inworldAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                }
                currentAssistantController = inworldAssistantController;
                if (!currentAssistantController.IsInit)
                {
                    currentAssistantController.Init();
                }
            }
            else
            {
                if (isInworldGuide)
                {
                    currentAssistantController = inworldAssistantController;
                }
                else if (isDeepQGuide)
                {
                    currentAssistantController = deepQAssistantController;
                }
                else if (isInHouseGuide)
                {
                    currentAssistantController = inHouseAssistantController;
                }
            }
            StartConversation(isStartConversation);
        }

        private void OnStopAssistantConversationEvent(StopAssistantConversationEvent theEvent)
        {
            if (isStartConversation)
            {
                isStartConversation = false;
            }
            StartConversation(isStartConversation);
        }

        private void OnLocalMicMuteEvent(LocalMicMuteEvent theEvent)
        {
            if (!isMute)
            {
                isMute = true;
            }
            Debug.Log(string.Format("[{0}][OnLocalMicMuteEvent] isMute: {1}", TAG, isMute));
        }

        private void OnLocalMicUnmuteEvent(LocalMicUnmuteEvent theEvent)
        {
            if (isMute)
            {
                isMute = false;
            }
            Debug.Log(string.Format("[{0}][OnLocalMicUnmuteEvent] isMute: {1}", TAG, isMute));
        }

        private void OnChangeAssistantSolutionEvent(ChangeAssistantSolutionEvent theEvent)
        {
            Debug.Log("[AssistantManager][OnChangeAssistantSolutionEvent][Entry]");
            if (getAudioEnumerator != null)
            {
                StopCoroutine(getAudioEnumerator);
                getAudioEnumerator = null;
            }
            if (isGuideStart)
            {
                Debug.Log("[AssistantManager][OnChangeAssistantSolutionEvent] currentAssistantController SessionConnect false");
                currentAssistantController.SessionConnect(false);
            }
            if (changeSolutionEnumerator != null)
            {
                StopCoroutine(changeSolutionEnumerator);
                changeSolutionEnumerator = null;
            }
            changeSolutionEnumerator = ChangeAssistantSolution();
            StartCoroutine(changeSolutionEnumerator);

        }

        private void OnViverseUseSuperAppPortalTransitToOtherRoomEvent(ViverseUseSuperAppPortalTransitToOtherRoomEvent inEvent)
        {
            if (isGuideStart)
            {
                isGuideStart = false;
                EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
            }
            else if (isVoiceCommandStart)
            {
                isVoiceCommandStart = false;
                EventBus.TriggerEvent(new StopAssistantConversationEvent(true, Hand.RIGHT));
            }
        }

        private void OnShowNpcAiChatUiEvent(ShowNpcAiChatUiEvent inEvent)
        {
            if (null == currentNpcAiUiController)
            {
                GameObject tmpGameObject = Instantiate(VRMeetingPrefabManager.instance.InMeetingPrefab.MenuPrefabsCategory.npcAiChatUiPrefab);
                if (null != tmpGameObject)
                {
                    currentNpcAiUiController = tmpGameObject.GetComponent<NpcAiChatFullUiController>();
                    if (currentNpcAiUiController != null)
                    {
                        currentNpcAiUiController.SetupUiLocation(assistantUIController.GetGuideNpcAvatarTransform());

                        currentNpcAiUiController.gameObject.SetActive(true);
                        currentNpcAiUiController.SwitchToSimpleMode();
                        Debug.Log("[AssistantManager][OnShowNpcAiChatUiEvent] Show Npc Ai Chat UI.");
                    }
                    else
                    {
                        Debug.LogError("[AssistantManager][OnShowNpcAiChatUiEvent] currentNpcAiUiController is null.");
                    }
                }
                else
                {
                    Debug.LogError("[AssistantManager][OnShowNpcAiChatUiEvent] npcAiChatUiPrefab is null.");
                }
            }

            isGuideStart = true;
        }

        private void OnHideNpcAiChatUiEvent(HideNpcAiChatUiEvent inEvent)
        {
            if (null != currentNpcAiUiController)
            {
                Destroy(currentNpcAiUiController.gameObject);
                currentNpcAiUiController = null;
            }
            isGuideStart = false;
        }

        private void OnAppPause(bool isPause)
        {
            Debug.Log($"[{TAG}][OnAppPause] isPause={isPause}");

            if (isPause)
            {
                return;
            }

            if (isStartConversation)
            {
                if (isGuideStart)
                {
                    EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
                }
                else if (isVoiceCommandStart)
                {
                    EventBus.TriggerEvent(new StopAssistantConversationEvent(true, Hand.RIGHT));
                }
                isClickToConversation = false;
                isStartConversation = false;
                isGuideStart = false;
                isVoiceCommandStart = false;
            }
        }
        #endregion

        #region Function_Region

        private void GetDeviceType()
        {
            if (CommonComponent.VRSystem.instance.IsNonVRMode)
            {
                if (VRMeeting2DMenuManager.UiPlatform == ViewerModeUiPlatform.MobilePhone
                    || VRMeeting2DMenuManager.UiPlatform == ViewerModeUiPlatform.Ipad)
                {
                    deviceModeType = DeviceModeType.ANDROIDMODE;
                }
                else
                {
                    deviceModeType = DeviceModeType.VIEWERMODE;
                }
            }
            else
            {
                deviceModeType = DeviceModeType.VRMODE;
            }
            Debug.Log(string.Format("[{0}][GetDeviceType] deviceModeType: {1}", TAG, deviceModeType));
        }

        public void DelayThenTriggerConversation(float inDelay)
        {
            if (delayThenTriggerConversationCoroutine != null)
            {
                StopCoroutine(delayThenTriggerConversationCoroutine);
                delayThenTriggerConversationCoroutine = null;
            }
            delayThenTriggerConversationCoroutine = StartCoroutine(DelayThenTriggerConversationCoroutine(inDelay));
        }

        private System.Collections.IEnumerator DelayThenTriggerConversationCoroutine(float inDelay)
        {
            Debug.Log(string.Format("[{0}][DelayThenTriggerConversationCoroutine] inDelay: {1}", TAG, inDelay));
            float autoStartDelayTimer = 0f;
            while (autoStartDelayTimer < inDelay)
            {
                autoStartDelayTimer += Time.deltaTime;
                yield return null;
            }
            isNeedAutoStart = true;
            Debug.Log("[AssistantManager][DelayThenTriggerConversationCoroutine] Raised isNeedAutoStart flag ");
        }

        private void TriggerConversation()
        {
            if (DeviceModeType.NONE == deviceModeType)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.F12))
            {
                Debug.Log("[AssistantManager][TriggerConversation] press F12 to launch aiChatMenuPrefab");
                GameObject tmpAiPanelObj = Instantiate(aiChatPanelPrefab);
                VRMeetingFrontMenuManager.instance.MoveInFrontOfPlayerWithDelay(tmpAiPanelObj.transform, 1f);
                EventBus.TriggerEvent(new AIChatPanelOpenEvent(tmpAiPanelObj));
                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                Debug.Log("[AssistantManager][TriggerConversation] trigger Tab.");
                if (isGuideMode && currentAssistantNpcSetting != null)
                {
                    if (!isGuideStart) return;
                    isChangeSolution = true;
                    EventBus.TriggerEvent(new ChangeAssistantSolutionEvent());
                }
                return;
            }

            // Auto start.
            if (!isNeedAutoStart && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.Z) && !VRSystem.instance.Input.GetPressUp(ButtonId.APPLICATION_MENU, Hand.LEFT))
            {
                return;
            }
            if (currentAssistantController == null)
            {
                Debug.LogError("[AssistantManager][TriggerConversation] currentAssistantController isn't init.");
                return;
            }
            if (!currentAssistantController.IsInit)
            {
                Debug.LogError("[AssistantManager][TriggerConversation] currentAssistantController.IsInit is false.");
                return;
            }
            if (assistantUIController == null)
            {
                Debug.LogError("[AssistantManager][TriggerConversation] assistantUIController isn't init.");
                return;
            }

            if (isNeedAutoStart || Input.GetKeyDown(KeyCode.Z) || VRSystem.instance.Input.GetPressUp(ButtonId.APPLICATION_MENU, Hand.LEFT))
            {
                Debug.Log("[AssistantManager][TriggerConversation] trigger Z or autoStart.");

                if (delayThenTriggerConversationCoroutine != null)
                {
                    StopCoroutine(delayThenTriggerConversationCoroutine);
                    delayThenTriggerConversationCoroutine = null;
                }

                isNeedAutoStart = false;
                if (isGuideMode && currentAssistantNpcSetting != null)
                {
                    if (isVoiceCommandStart)
                    {
                        Debug.Log("[AssistantManager][TriggerConversation] Voice Command Assistant is Start.");
                        return;
                    }

                    isGuideStart = !isGuideStart;
                    if (isGuideStart)
                    {
                        Debug.Log(string.Format("[{0}][TriggerConversation] isGuideStart: {1}", TAG, isGuideStart));
                        EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
                    }
                    else
                    {
                        Debug.Log(string.Format("[{0}][TriggerConversation] isGuideStart: {1}", TAG, isGuideStart));
                        EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
                    }
                }
                return;
            }

            Debug.Log("[AssistantManager][TriggerConversation] trigger Space.");
            if (isGuideStart)
            {
                Debug.Log("[AssistantManager][TriggerConversation] Guide Assistant is Start.");
                return;
            } 
        }

        private void TriggerConversationByNpcVsUserDistance()
        {
            if (null == assistantUIController) return;
            Vector3 tmpNpcPos = assistantUIController.GetGuideNpcAvatarPos();
            if (tmpNpcPos == Vector3.zero) return;

            if (checkNpcVsUserDisTimer > CHECK_NPC_VS_USER_DIS_PERIOD)
            {
                checkNpcVsUserDisTimer = 0;
                Vector3 tmpUserPos = VRSystem.instance.HmdManager.CameraHeadObj.transform.position;
                if (Math.Abs(tmpUserPos.y - tmpNpcPos.y) < SHOW_UI_CRITERIA_NPC_VS_USER_DIS)
                {
                    float tmpDist = (float)Math.Sqrt((tmpNpcPos.x - tmpUserPos.x) * (tmpNpcPos.x - tmpUserPos.x) + (tmpNpcPos.z - tmpUserPos.z) * (tmpNpcPos.z - tmpUserPos.z));
                    if (tmpDist < SHOW_UI_CRITERIA_NPC_VS_USER_DIS)
                    {
                        EventBus.TriggerEvent(new ShowNpcAiChatUiEvent());
                    }
                    else
                    {
                        EventBus.TriggerEvent(new HideNpcAiChatUiEvent());
                    }
                }
                else
                {
                    EventBus.TriggerEvent(new HideNpcAiChatUiEvent());
                }
            }
            else
            {
                checkNpcVsUserDisTimer += Time.deltaTime;
            }
        }

        private void ResetCheatingHotKeyPressed()
        {
            isCheatingHotKeyPressed = false;
        }

        private void Init()
        {
            Debug.Log("[AssistantManager][Init] Entry");

            // Generate solution of assistant
            InitSolution();

            // Generate UI control for assistant
            var tmpAssistantUIController = Instantiate(assistantUIControllerPrefab);
            assistantUIController = tmpAssistantUIController.GetComponent<AssistantUIController>();
        }

        private void InitSolution()
        {
            voiceCommandAssistantType = initVoiceCommandAssistantType;
            guideAssistantType = initGuideAssistantType;
            Debug.Log(string.Format("[{0}][Init] voiceCommandAssistantType: {1}", TAG, voiceCommandAssistantType));
            Debug.Log(string.Format("[{0}][Init] guideAssistantType: {1}", TAG, guideAssistantType));

            if (voiceCommandAssistantType != guideAssistantType)
            {
                voiceCommandAssistantType = guideAssistantType;
            }

            IAssistantController tmpNextAssistantController = null;
            // Init Voice Command Solution
            if (isVoiceCommandMode)
            {
                if (voiceCommandAssistantType == AssistantType.Inworld)
                {
                    if (inworldAssistantController == null) //only instantiate once for each solution
                    {
                        Debug.Log("[AssistantManager][Init] create Inworld assistant.");
                        PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                        PlayerPrefs.Save();
                        solutionAssistantObj = Instantiate(inworldAssistant);
                        tmpNextAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                        inworldAssistantController = tmpNextAssistantController;
                    }
                    else
                    {
                        tmpNextAssistantController = inworldAssistantController;
                    }

                    deepQAssistantController = null;
                    inHouseAssistantController = null;
                }
                else if (voiceCommandAssistantType == AssistantType.DeepQ)
                {
                    if (deepQAssistantController == null) //only instantiate once for each solution
                    {
                        Debug.Log("[AssistantManager][Init] create DeepQ assistant.");
                        PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                        PlayerPrefs.Save();
                        solutionAssistantObj = Instantiate(deepQAssistant);
                        tmpNextAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                        deepQAssistantController = tmpNextAssistantController;
                    }
                    else
                    {
                        tmpNextAssistantController = deepQAssistantController;
                    }

                    inworldAssistantController = null;
                    inHouseAssistantController = null;
                }
                else if (voiceCommandAssistantType == AssistantType.InHouse)
                {
                    if (inHouseAssistantController == null) //only instantiate once for each solution
                    {
                        Debug.Log("[AssistantManager][Init] create InHouse assistant.");
                        PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                        PlayerPrefs.Save();
                        solutionAssistantObj = Instantiate(inHouseAssistant);
                        tmpNextAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                        inHouseAssistantController = tmpNextAssistantController;
                    }
                    else
                    {
                        tmpNextAssistantController = inHouseAssistantController;
                    }

                    inworldAssistantController = null;
                    deepQAssistantController = null;
                }
                else
                {
                    Debug.LogError("[AssistantManager][Init] Not suppported solution");
                    return;
                }

                if (null != tmpNextAssistantController)
                {
                    tmpNextAssistantController.Init();
                }
                currentAssistantController = tmpNextAssistantController;
            }



            // Init Guide Solution
            if (isGuideMode && currentAssistantNpcSetting != null)
            {
                if (guideAssistantType == AssistantType.Inworld)
                {
                    Debug.Log("[AssistantManager][Init] aleardy create Inworld assistant.");
                    PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                    PlayerPrefs.Save();
                    isInworldGuide = true;
                    isDeepQGuide = false;
                    isInHouseGuide = false;
                }
                else if (guideAssistantType == AssistantType.DeepQ)
                {
                    Debug.Log("[AssistantManager][Init] create DeepQ assistant.");
                    PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                    PlayerPrefs.Save();
                    isInworldGuide = false;
                    isDeepQGuide = true;
                    isInHouseGuide = false;
                }
                else if (guideAssistantType == AssistantType.InHouse)
                {
                    Debug.Log("[AssistantManager][Init] create InHouse assistant.");
                    PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                    PlayerPrefs.Save();
                    isInworldGuide = false;
                    isDeepQGuide = false;
                    isInHouseGuide = true;
                }
                else
                {
                    Debug.Log("[AssistantManager][Init] CurrentAssistantTAG can't match assistant solution: Inworld or DeepQ.");
                    return;
                }
            }
        }

        private void StartConversation(bool isStart)
        {
            Debug.Log("[AssistantManager][StartConversation] Entry");
            Debug.Log(string.Format("[{0}][StartConversation] isStartConversation: {1}", TAG, isStart));

            if (getAudioEnumerator != null)
            {
                StopCoroutine(getAudioEnumerator);
                getAudioEnumerator = null;
            }

            currentAssistantController.SessionConnect(isStart);
            if (isStart)
            {
                getAudioEnumerator = StartGetAudio();
                StartCoroutine(getAudioEnumerator);
            }

            Debug.Log("[AssistantManager][StartConversation] Leave");
        }

        // Send Audio to currentAssistantController
        // 有關於音檔的處理在這邊
        // 這一波是整個對話的傳輸過程。
        private IEnumerator StartGetAudio()
        {
            Debug.Log("[AssistantManager][StartGetAudio] Entry");
            bool isFirstGetAudio = true;

            yield return null;

            while (isStartConversation)
            {
                int currentPosition = MicrophoneRecordingManager.GetWritingPositionInSamples();
                if (isFirstGetAudio)
                {
                    mic = MicrophoneRecordingManager.GetRecordedClip();
                    if (mic != null)
                    {
                        currentAssistantController.StartConversation(mic, currentPosition, isFirstGetAudio);
                        isFirstGetAudio = false;
                    }
                }
                else
                {
                    if (mic == null)
                    {
                        mic = MicrophoneRecordingManager.GetRecordedClip();
                    }

                    if (mic != null)
                    {
                        currentAssistantController.StartConversation(mic, currentPosition, isFirstGetAudio);
                    }
                }

                // Delay for more than 0.025 sec to send a new packet to Inworld server.
                // 這邊的等待多久可以調整，以不同解決方案去抽換
                if (isVoiceCommandStart || isInworldGuide)
                {
                    yield return new WaitForSecondsRealtime(PACKET_SEND_INTERVAL);
                }
                else if (isDeepQGuide || isInHouseGuide)
                {
                    yield return null;
                }
            }
            Debug.Log("[AssistantManager][StartGetAudio] Leave");
        }

        private IEnumerator ChangeAssistantSolution()
        {
            Debug.Log("[AssistantManager][ChangeAssistantSolution][Entry]");

            if (isGuideMode == false) // not in the VRMeetingMode.GUIDE mode
            {
                Debug.Log("[AssistantManager][ChangeAssistantSolution] isGuideMode is false.");
                yield break;
            }
            if (currentAssistantNpcSetting == null) // not in galleryRoom or isMeetingRoom
            {
                Debug.Log("[AssistantManager][ChangeAssistantSolution] is not in GalleryRoom or isMeetingRoom.");
                yield break;
            }

            // Setup Wait Solution.
            assistantUIController.DisplayWaitSolution();
            yield return null; // Wait for next frame in Setup Wait Solution

            //End current guide session & init next ai solution
            if (guideAssistantType == AssistantType.Inworld)
            {
                // Change Solution to DeepQ
                Debug.Log("[AssistantManager][ChangeAssistantSolution] solution change to deepQ");
                guideAssistantType = AssistantType.DeepQ;
                PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                PlayerPrefs.Save();
                isInworldGuide = false;
                isDeepQGuide = true;
                isInHouseGuide = false;
                if (deepQAssistantController != null)
                {
                    currentAssistantController = deepQAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(deepQAssistant);
                    deepQAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = deepQAssistantController;
                    currentAssistantController.Init();
                }
            }
            else if (guideAssistantType == AssistantType.DeepQ)
            {
                // Change Solution to InHouse
                guideAssistantType = AssistantType.InHouse;
                PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                PlayerPrefs.Save();
                isInworldGuide = false;
                isDeepQGuide = false;
                isInHouseGuide = true;
                if (inHouseAssistantController != null)
                {
                    currentAssistantController = inHouseAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(inHouseAssistant);
                    inHouseAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = inHouseAssistantController;
                    currentAssistantController.Init();
                }
            }
            else if (guideAssistantType == AssistantType.InHouse)
            {
                // Change Solution to Inworld
                guideAssistantType = AssistantType.Inworld;
                PlayerPrefs.SetInt("GuideAssistantType", (int)guideAssistantType);
                PlayerPrefs.Save();
                isInworldGuide = true;
                isDeepQGuide = false;
                isInHouseGuide = false;
                if (inworldAssistantController != null)
                {
                    currentAssistantController = inworldAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(inworldAssistant);
                    inworldAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = inworldAssistantController;
                    currentAssistantController.Init();
                }
            }
            else
            {
                Debug.Log("[AssistantManager][ChangeAssistantSolution] currentAssistantTAG can't match assistant technology.");
                yield break;
            }

            //End current voice session & init next ai solution
            if (voiceCommandAssistantType == AssistantType.Inworld)
            {
                // Change Solution to DeepQ
                Debug.Log("[AssistantManager][ChangeAssistantSolution] solution change to deepQ");
                voiceCommandAssistantType = AssistantType.DeepQ;
                PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                PlayerPrefs.Save();
                if (deepQAssistantController != null)
                {
                    currentAssistantController = deepQAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(deepQAssistant);
                    deepQAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = deepQAssistantController;

                    if (currentAssistantController.IsInit == false)
                    {
                        currentAssistantController.Init();
                    }
                }
            }
            else if (voiceCommandAssistantType == AssistantType.DeepQ)
            {
                // Change Solution to InHouse
                voiceCommandAssistantType = AssistantType.InHouse;
                PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                PlayerPrefs.Save();
                if (inHouseAssistantController != null)
                {
                    currentAssistantController = inHouseAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(inHouseAssistant);
                    inHouseAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = inHouseAssistantController;

                    if (currentAssistantController.IsInit == false)
                    {
                        currentAssistantController.Init();
                    }
                }
            }
            else if (voiceCommandAssistantType == AssistantType.InHouse)
            {
                // Change Solution to Inworld
                voiceCommandAssistantType = AssistantType.Inworld;
                PlayerPrefs.SetInt("voiceCommandAssistantType", (int)voiceCommandAssistantType);
                PlayerPrefs.Save();
                if (inworldAssistantController != null)
                {
                    currentAssistantController = inworldAssistantController;
                }
                else
                {
                    solutionAssistantObj = Instantiate(inworldAssistant);
                    inworldAssistantController = solutionAssistantObj.GetComponent<IAssistantController>();
                    currentAssistantController = inworldAssistantController;

                    if (currentAssistantController.IsInit == false)
                    {
                        currentAssistantController.Init();
                    }
                }
            }
            yield return null;

            yield return new WaitUntil(() => currentAssistantController.IsInit);

            if (isGuideStart)
            {
                currentAssistantController.SessionConnect(true);
                getAudioEnumerator = StartGetAudio();
                StartCoroutine(getAudioEnumerator);
            }
            assistantUIController.UpdateSolutionName();
            isChangeSolution = false;
            changeSolutionEnumerator = null;
        }

        public void ReInitAssistantController()
        {
            Debug.Log("[AssistantManager][ReInitAssistantController] Entry");
            if (currentAssistantController != null)
            {
                Debug.Log("[AssistantManager][ReInitAssistantController] currentAssistant controller init");
                currentAssistantController.Init();
            }
            Debug.Log("[AssistantManager][ReInitAssistantController] Leave");
        }

        private void MutePhotonAudio(bool isStart)
        {
            Debug.Log("[AssistantManager][MutePhotonAudio] Entry, isStart : " + isStart.ToString());
            if (vrMeetingVoiceChatManager == null)
            {
                vrMeetingVoiceChatManager = FindObjectOfType<VRMeetingVoiceChatManager>();
            }

            if (vrMeetingVoiceChatManager == null)
            {
                Debug.Log("[AssistantManager][MutePhotonAudio] vrMeetingVoiceChatManager is null");
            }
            else
            {
                vrMeetingVoiceChatManager.MuteLocalPlayer(isStart);
            }
            Debug.Log("[AssistantManager][MutePhotonAudio] Leave");
        }



        #endregion

        #region Voice Command Method Region
        public void TransitToRoom(string roomName)
        {
            Debug.Log("[AssistantManager][TransitToRoom][Entry]");
            // search roomInfo by roomName
            if (roomDatabase == null)
            {
                Debug.LogError("[AssistantManager][TransitToRoom] roomDatabase is null.");
                return;
            }

            if (roomDatabase.PortalRooms == null)
            {
                Debug.LogError("[AssistantManager][TransitToRoom] roomDatabase.PortalRooms is null.");
                return;
            }

            InworldVoiceCommandRoomInfo tmpRoomInfo = roomDatabase.PortalRooms.Find(room => room.RoomName == roomName);
            if (tmpRoomInfo != null)
            {
                Debug.Log("[AssistantManager][TransitToRoom] Transit to " + tmpRoomInfo.RoomName + ".");

                if (VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token == tmpRoomInfo.RoomToken)
                {
                    Debug.LogError("[AssistantManager][TransitToRoom] User is already in target meeting room, no need to transit.");
                    return;
                }
                ViverseSuperAppPortalModel tmpPortalModel = new ViverseSuperAppPortalModel
                {
                    RoomId = tmpRoomInfo.RoomId,
                    RoomToken = tmpRoomInfo.RoomToken,
                    Password = tmpRoomInfo.Password,
                    sceneKey = tmpRoomInfo.SceneKey,
                };
                if (CommonComponent.VRSystem.instance.IsNonVRMode)
                {
                    tmpPortalModel.OpenOnPosition = new Vector3(-15.44f, 0.83f, 61.81f);//特別的為了電腦測試
                    tmpPortalModel.OpenOnRotation = new Vector3(0, 180, 0);
                }

                EventBus.TriggerEvent(new ViverseUseSuperAppPortalTransitToOtherRoomEvent(tmpPortalModel, null));

                IsVoiceCommandStart = false;
                EventBus.TriggerEvent(new StopAssistantConversationEvent(true, Hand.RIGHT));
            }
            else
            {
                Debug.LogError("[AssistantManager][TransitToRoom] roomInfo is null.");
                return;
            }

            StartCoroutine(UpdateAppPortalTransform());
            Debug.Log("[AssistantManager][TransitToRoom][Leave]");
        }

        public void GotoNextGsRoom()
        {
            if (VRMeetingDataManager.instance.SessionData == null)
            {
                return;
            }

            switch (VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token)
            {
                case "oORZlUPQSEKx3ZPjshlgGw==": //gallery
                case "RDTFcp3+0Emm1PeOvytD5g==": //gallery - lab
                    TransitToRoom("GsRoom");
                    break;

                case "IrkKn4BMCki6Aa4ViD7WDA==": //fatpolice
                case "TcKqf9x6rEKGaj+cvvqjxg==": //fatpolice - lab
                    TransitToRoom("GsRoomFatPolice");
                    break;
                case "xuA+BxR2pkyml5S0QjvbjQ==": //14F
                case "6/4y8Nw9K0yZ996T+nkL3Q==": //14F - lab
                    TransitToRoom("GsRoomBraribex14F");
                    break;
                case "D1PP7LW61Eau2yyzF8CZww==": //USC
                case "UVs35Gq3OkCm6TZBCwcMAA==": //USC - lab
                default:
                    TransitToRoom("GsRoomUSC");
                    break;
            }
        }

        private IEnumerator UpdateAppPortalTransform()
        {
            Debug.Log("[AssistantManager][UpdateAppPortalTransform][Entry]");
            yield return new WaitUntil(() => GameObject.Find("ViverseSuperAppPortal(Clone)") != null);

            GameObject tmpGameObject = GameObject.Find("ViverseSuperAppPortal(Clone)");
            (Vector3 avatarSpawnPos, Vector3 avatarSpawnRot) = GetTransform();

            Debug.Log(string.Format("[{0}][UpdateAppPortalTransform] avatarSpawnPos: {1}, avatarSpawnRot: {2}",
                TAG, avatarSpawnPos, avatarSpawnRot));
            tmpGameObject.transform.position = avatarSpawnPos;
            tmpGameObject.transform.rotation = Quaternion.Euler(avatarSpawnRot);
            Debug.Log("[AssistantManager][UpdateAppPortalTransform][Leave]");
        }

        private (Vector3, Vector3) GetTransform()
        {
            Vector3 avatarSpawnPos = VRSystem.instance.HmdManager.CameraHeadObj.transform.position + VRSystem.instance.HmdManager.CameraEyeObj.transform.forward * 2f;
            float avatarSpawnRotY = VRSystem.instance.HmdManager.CameraHeadObj.transform.rotation.eulerAngles.y;
            Vector3 avatarSpawnRot = new Vector3(0, avatarSpawnRotY, 0);
            return (avatarSpawnPos, avatarSpawnRot);
        }

        public void SaveCurSelectedNpcDataByRoomToken(NpcCharacterType inNpc)
        {
            if (VRMeetingDataManager.instance.SessionData == null || VRMeetingDataManager.instance.SessionData.CurrentFileRoomData == null)
            {
                return;
            }

            string tmpSaveKey = "MWC2025-" + VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;
            PlayerPrefs.SetInt(tmpSaveKey, (int)inNpc);
            PlayerPrefs.Save();
            Debug.Log($"[AssistantManager][SaveCurSelectedNpcDataByRoomToken] Save key : {tmpSaveKey}, value : {inNpc}");
        }

        public int LoadSavedSelectedNpcDataByRoomToken()
        {
            if (VRMeetingDataManager.instance.SessionData == null || VRMeetingDataManager.instance.SessionData.CurrentFileRoomData == null)
            {
                return -1;
            }

            string tmpSaveKey = "MWC2025-" + VRMeetingDataManager.instance.SessionData.CurrentFileRoomData.token;
            var tmpValue = PlayerPrefs.GetInt(tmpSaveKey, -1);
            Debug.Log($"[AssistantManager][LoadSavedSelectedNpcDataByRoomToken] Load key : {tmpSaveKey}, value : {tmpValue}");
            return tmpValue;
        }

        public void ShowQrCodeUi()
        {
            Debug.Log("[AssistantManager][ShowQrCodeUi][Enter]");
            var tmpOnlineRoomStateController = VRMeeting2DMenuManager.instance.GetComponentInChildren<OnlineRoomStateCanvasController>();
            if (null != tmpOnlineRoomStateController)
            {
                tmpOnlineRoomStateController.ShowMwc2025QrCodeUi();
            }
            else
            {
                Debug.LogError($"[{TAG}][ShowQrCodeUi] Unable to find OnlineRoomStateCanvasController");
            }
            Debug.Log("[AssistantManager][ShowQrCodeUi][Leave]");
        }
        #endregion

        #region UGS Visual Scripting Usage

        public IAssistantController GetCurrentAssistantController()
        {
            return currentAssistantController;
        }

        public void SetCustomSceneDataByVisualScripting(AssistantNpcSettings assistantNpcSettings)
        {
            if (assistantNpcSettings == null)
            {
                Debug.LogError($"[AssistantManager][SetCustomSceneDataByVisualScripting] AssistantNpcSettings is null.");
                return;
            }
            currentAssistantNpcSetting = assistantNpcSettings;
            CurrentUsingNpcCharacterType = assistantNpcSettings.NpcCharacterType;
            Debug.Log($"[{TAG}][SetCustomSceneDataByVisualScripting] AssistantNpcSettings= ({assistantNpcSettings.NpcId}, {assistantNpcSettings.NpcCharacterType}, {assistantNpcSettings.GuidePosition}, {assistantNpcSettings.GuideRotation})");

            InitSolution();
        }

        public void SendTextToCurrentAiSolution(string inText)
        {
            if (null != currentAssistantController)
            {
                currentAssistantController.SendTextToAi(inText);
                return;
            }

            Debug.LogError($"[AssistantManager][SendTextToCurrentAiSolution] currentAssistantController is null.");
        }

        public void ClearCurrentAiSolutionHistory()
        {
            if (null != currentAssistantController)
            {
                currentAssistantController.ClearHistoryList();
                return;
            }

            Debug.LogError($"[AssistantManager][ClearCurrentAiSolutionHistory] currentAssistantController is null.");
        }

        public void StopCurrentAiSolutionDownloadingData()
        {
            if (null != currentAssistantController)
            {
                currentAssistantController.ForceDropCurDownloadingData();
                return;
            }

            Debug.LogError($"[AssistantManager][StopCurrentAiSolutionDownloadingData] currentAssistantController is null.");
        }
        #endregion

        public enum NpcCharacterType
        {
            NotDefined = -1,
            DefaultMale = 0,
            DefaultFemale = 1,
            BlackJacketMale = 2,
            CartoonishMale = 3,
            CartoonishFemale = 4,
            ViversePod = 100,
        }
    }
}
#endif
