/*
 * Runs the chat panel for talking with an AI NPC. While enabled, it listens on the EventBus and
 * passes chat text and status changes to the view. It turns button clicks into start or stop
 * conversation events and AssistantManager calls. It places the panel in one of two ways: docked
 * into the 2D window panel in full mode, or floating beside the NPC and turned toward the camera
 * each frame in simple mode. The field lastStatus holds the previous status and decides whether a
 * listen click must stop the current work first, and whether the end of audio playback restarts
 * listening.
 */
using UnityEngine;
using CommonComponent;
using VRMeeting.Menu;
using VRMeeting.NoneVR.UICanvas;
using VRMeeting.AI;
using VRMeeting.UI.Event;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VRMeeting.Events.UI;
using CommonComponent.ControllerInput;
using VRMeeting.Events.Assistant;

namespace VRMeeting.UI.NPC
{
    public class NpcAiChatFullUiController : MonoBehaviour
    {
        #region Variables

        [SerializeField] private NpcAiChatFullUiView chatUIView;
        [SerializeField] private BaseKeyBoardSpawner keyboardSpawner;

        /// <summary>
        /// Holds the previous status and starts as Standby. It is written only at the end of
        /// OnSetAiNpcUiStatusEvent, so while that handler's switch runs it still holds the status
        /// before the current event.
        /// </summary>
        private AiSolutionStatus lastStatus = AiSolutionStatus.Standby;
        /// <summary>
        /// World height used both for placing the panel and for the point it looks at. Because both
        /// share this y, LookAt only turns the panel around the vertical axis.
        /// </summary>
        private const float SIMPLE_MODE_UI_HEIGHT = 2.46f;
        /// <summary>
        /// Handle of the running face-the-camera loop. Both setup methods stop it before going on,
        /// so at most one loop runs at a time.
        /// </summary>
        private Coroutine uiFaceUserAvatarCoroutine;

		#endregion

	    #region MonoBehavior functions

	    private void OnEnable()
	    {
	        EventBus.StartListeningEvent<CreateUserChatTextEvent>(OnCreateUserChatTextEvent);
	        EventBus.StartListeningEvent<CreateAiNpcChatTextEvent>(OnCreateAiNpcChatTextEvent);
	        EventBus.StartListeningEvent<AppendLatestUserChatTextEvent>(OnAppendLatestUserChatTextEvent);
	        EventBus.StartListeningEvent<AppendLatestAiNpcChatTextEvent>(OnAppendLatestAiNpcChatTextEvent);
	        EventBus.StartListeningEvent<SetAiNpcUiStatusEvent>(OnSetAiNpcUiStatusEvent);
	        EventBus.StartListeningEvent<ClearAllAiNpcUiTextEvent>(OnClearAllAiNpcUiTextEvent);
	        EventBus.StartListeningEvent<UpdateAiSolutionNameOnUiEvent>(OnUpdateAiSolutionNameOnUiEvent);

	        // The greeting is shown on every enable, because OnDisable clears the AI history and
	        // each opening starts a new conversation.
	        chatUIView.ShowGreetingText();
	        EventBus.StartListeningEvent<InformAiNpcUiOtherPanelOpenEvent>(OnInformAiNpcUiOtherPanelOpenEvent);
		}

		private void OnDisable()
	    {
	        // Standby is raised before the listeners are removed, so this component's own status
	        // handler can still receive it and reset the icon and greeting.
	        EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Standby));
	        EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
	        EventBus.StopListeningEvent<CreateUserChatTextEvent>(OnCreateUserChatTextEvent);
	        EventBus.StopListeningEvent<CreateAiNpcChatTextEvent>(OnCreateAiNpcChatTextEvent);
	        EventBus.StopListeningEvent<AppendLatestUserChatTextEvent>(OnAppendLatestUserChatTextEvent);
	        EventBus.StopListeningEvent<AppendLatestAiNpcChatTextEvent>(OnAppendLatestAiNpcChatTextEvent);
	        EventBus.StopListeningEvent<SetAiNpcUiStatusEvent>(OnSetAiNpcUiStatusEvent);
	        EventBus.StopListeningEvent<ClearAllAiNpcUiTextEvent>(OnClearAllAiNpcUiTextEvent);
	        EventBus.StopListeningEvent<UpdateAiSolutionNameOnUiEvent>(OnUpdateAiSolutionNameOnUiEvent);

	        Debug.Log("[NpcAiChatFullUiController][OnDisable] Clear AI history when UI closed");
	        // Clearing history on every close means a reopened panel has no earlier context.
	        AssistantManager.instance.ClearCurrentAiSolutionHistory();
	        EventBus.StopListeningEvent<InformAiNpcUiOtherPanelOpenEvent>(OnInformAiNpcUiOtherPanelOpenEvent);
	    }
    
	    /// <summary>
	    /// If the component was enabled, OnDisable has already removed its listeners here, so the
	    /// Standby event below reaches only other listeners. Playback, pending downloads and stored
	    /// responses are stopped so no audio outlives the panel.
	    /// </summary>
	    private void OnDestroy()
	    {
            Debug.Log("[NpcAiChatFullUiController][OnDestroy][Enter]");
	        EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));

		    Debug.Log("[NpcAiChatFullUiController][OnDestroy] Try to stop NPC audio playing, downloading data handling, and handled response info");
		    AssistantManager.instance.StopCurrentAiSolutionDownloadingData();
		    AssistantManager.instance.AssistantUIController.ClearAudioSource(false);
		    AssistantManager.instance.AssistantUIController.ClearResponseData();
		    AssistantManager.instance.AssistantUIController.StopWaitAudioPlayingFinished();

		    EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Standby));
	        Debug.Log("[NpcAiChatFullUiController][OnDestroy][Leave]");
		}

	    #endregion

	    /// <summary>
	    /// Full-mode placement. It first sets a world position near the NPC at eye level. In non-VR
	    /// mode it then reparents the panel under the window panel and replaces that world
	    /// placement with local values. In all cases it stops the facing loop so the pose stays
	    /// fixed.
	    /// </summary>
	    public void SetupUiLocation(Transform inAiNpcTrans)
	    {
	        Debug.Log("[NpcAiChatFullUiController][SetupUiLocation][Enter]");

	        // The point lies 1 unit in front of the NPC, swung -80 degrees about the NPC's up
	        // axis.
	        Vector3 tempTrans = RotateAroundTransformForward(inAiNpcTrans, 1.0f, -80.0f);
	        // Only y is replaced, with the camera head height, so the panel sits at eye level.
	        tempTrans = new Vector3(tempTrans.x, VRSystem.instance.HmdManager.CameraHeadObj.transform.position.y, tempTrans.z);
	        transform.position = tempTrans;

	        if (VRSystem.instance.IsNonVRMode)
	        {
	            // If no window panel is found, the world placement set above is kept.
	            ViewerContentWindowPanelController tempPanel = VRMeeting2DMenuManager.instance.GetComponentInChildren<ViewerContentWindowPanelController>();
	            if (null != tempPanel)
	            {
	                CanvasScaler tempCanvasScaler = tempPanel.transform.parent.GetComponent<CanvasScaler>();

	                float tempChatUiScale = 1.0f;
	                // w340, h50
	                float tempX = 340, tempY = 50;
	                if (null != tempCanvasScaler)
	                {
	                    Debug.Log("[NpcAiChatFullUiController][SetupUiLocation] Screen.width : " + Screen.width + " Screen.height : " + Screen.height);
	                    Debug.Log("[NpcAiChatFullUiController][SetupUiLocation] tempCanvasScaler res : " + tempCanvasScaler.referenceResolution);
	                    // Example: a reference height of 720 gives 720 * 0.8 / 880 ≈ 0.6545, and a
	                    // height of 880 gives 0.8.
	                    tempChatUiScale = tempCanvasScaler.referenceResolution.y * 0.8f / 880.0f;

						// Setup local position
						// In 640x480
						if (tempCanvasScaler.referenceResolution.x == 640)
						{
	                        // A 640-wide reference uses a fixed x of 280. For a height of 480, y
	                        // is 480 * 0.06 = 28.8.
	                        tempX = 280;
	                        tempY = tempCanvasScaler.referenceResolution.y * 0.06f;
						}
						// In 1280x720
						else
						{
	                        // Example for 1280x720: the scale is ≈0.6545, so x = 640 - 600 *
	                        // 0.6545 / 2 - 10 ≈ 433.6 and y = 720 * 0.06 = 43.2.
	                        tempX = tempCanvasScaler.referenceResolution.x / 2.0f - 600.0f * tempChatUiScale / 2.0f - 10.0f;
	                        tempY = tempCanvasScaler.referenceResolution.y * 0.06f;
						}
					}
					else
	                {
	                    Debug.LogError("[NpcAiChatFullUiController][SetupUiLocation] tempCanvasScaler is null");
	                    // Without a CanvasScaler the real screen size is used instead. For
	                    // 1920x1080: scale = 864 / 880 ≈ 0.982, x = 960 - 294.5 - 15 ≈ 650.5, and
	                    // y is a fixed 50.
	                    tempChatUiScale = Screen.height * 0.8f / 880.0f;
	                    tempX = Screen.width / 2.0f - 600.0f * tempChatUiScale / 2.0f - 15.0f;
	                    tempY = 50;
	                }

					// Setup local position
	                transform.SetParent(tempPanel.transform, false);
	                // SetParent was called with worldPositionStays false, so these local values
	                // are measured in the window panel's space and the earlier world position is
	                // not kept.
	                transform.localPosition = new Vector3(tempX, tempY, 0);
	                transform.localRotation = Quaternion.identity;
	                transform.localScale = new Vector3(tempChatUiScale, tempChatUiScale, tempChatUiScale);
	                chatUIView.SetCanvasByDevice();
	            }
	            else
	            {
	                Debug.LogError("[NpcAiChatFullUiController][SetupUiLocation] OnlineRoomStateCanvasController is null");
	            }
	        }

	        // Stopping the loop is needed here, or a loop left running from simple mode would
	        // re-aim the docked panel every frame.
	        if( null != uiFaceUserAvatarCoroutine)
	        {
	            StopCoroutine(uiFaceUserAvatarCoroutine);
	            uiFaceUserAvatarCoroutine = null;
	        }

            Debug.Log("[NpcAiChatFullUiController][SetupUiLocation][Leave]");
	    }

	    /// <summary>
	    /// Simple-mode placement. The panel is moved to the scene root and placed at the NPC's x
	    /// and z at the fixed height, taking the NPC's rotation turned 180 degrees. It is given a
	    /// small world scale, and a fresh facing loop is started after any old one is stopped.
	    /// </summary>
	    private void SetupSimpleModeUiPos(Transform inAiNpcTrans)
	    {
            Debug.Log("[NpcAiChatFullUiController][SetupSimpleModeUiPos][Enter]");

            transform.SetParent(null);
            transform.position = new Vector3(inAiNpcTrans.position.x, SIMPLE_MODE_UI_HEIGHT, inAiNpcTrans.position.z);
            transform.rotation = inAiNpcTrans.rotation;
            transform.Rotate(0, 180, 0);
            transform.localScale = new Vector3(0.002f, 0.002f, 0.002f);

            if (null != uiFaceUserAvatarCoroutine)
            {
                StopCoroutine(uiFaceUserAvatarCoroutine);
                uiFaceUserAvatarCoroutine = null;
            }
            uiFaceUserAvatarCoroutine = StartCoroutine(UiFaceUserAvatar());

            Debug.Log("[NpcAiChatFullUiController][SetupSimpleModeUiPos][Leave]");
        }

	    /// <summary>
	    /// Runs until it is stopped. Each frame it aims the panel at the camera head, with the head
	    /// flattened to the fixed height, and then flips it 180 degrees. The panel's forward axis
	    /// therefore points away from the viewer.
	    /// </summary>
	    private System.Collections.IEnumerator UiFaceUserAvatar()
	    {
	        while (true)
	        {
	            Vector3 tempTrans = VRSystem.instance.HmdManager.CameraHeadObj.transform.position;
	            tempTrans = new Vector3(tempTrans.x, SIMPLE_MODE_UI_HEIGHT, tempTrans.z);
                transform.LookAt(tempTrans);
                transform.Rotate(0, 180, 0);
	            yield return null;
	        }
	    }

	    /// <summary>
	    /// Returns the center position plus the center's forward vector scaled by radius and
	    /// rotated by angleDegrees about the center's up axis. A null center logs an error and
	    /// returns Vector3.zero. Example: an NPC at the origin facing +Z, with radius 1 and -80
	    /// degrees, gives about (-0.985, 0, 0.174).
	    /// </summary>
	    private Vector3 RotateAroundTransformForward(Transform inCenterTransform, float radius, float angleDegrees)
	    {
            if( inCenterTransform == null)
            {
                Debug.LogError("[NpcAiChatFullUiController][RotateAroundTransformForward] inCenterTransform is null");
                return Vector3.zero;
            }

	        // 計算中心物件的座標
	        Vector3 tempCenter = inCenterTransform.position;

	        // 計算旋轉中心物件的偏移量，使其位於中心物件的前方
	        Vector3 tempOffset = inCenterTransform.forward * radius;

	        // 計算旋轉後的物件座標
	        Vector3 tempFinalPosition = tempCenter + tempOffset;

	        // 根據角度和中心物件的上方向量計算旋轉四元數
	        Quaternion tempRotation = Quaternion.AngleAxis(angleDegrees, inCenterTransform.up);

	        // 計算旋轉向量
	        Vector3 tempDirection = tempFinalPosition - tempCenter;

	        // 應用旋轉四元數到旋轉向量
	        Vector3 tempRotatedDirection = tempRotation * tempDirection;

	        // 設置旋轉物件的座標
	        return (tempCenter + tempRotatedDirection);
	    }

        #region UI event functions    

        /// <summary>
        /// For Responding, Processing or Standby, the current conversation, playback, downloads and
        /// response data are cleared first. For any other status this step is skipped. A new
        /// conversation is then always started, and the Listening status is raised after the start
        /// event.
        /// </summary>
        public void OnStartListeningButtonClick()
        {
            Debug.Log("[NpcAiChatFullUiController][OnStartListeningButtonClick][Enter]");
            if (lastStatus == AiSolutionStatus.Responding || lastStatus == AiSolutionStatus.Processing || lastStatus == AiSolutionStatus.Standby)
            {
                Debug.Log("[NpcAiChatFullUiController][OnStartListeningButtonClick] Last status is : " + lastStatus + ", stop conversation first" );
                EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));

                Debug.Log("[NpcAiChatFullUiController][OnStartListeningButtonClick] Try to stop NPC audio playing, downloading data handling, and handled response info");
                AssistantManager.instance.StopCurrentAiSolutionDownloadingData();
                AssistantManager.instance.AssistantUIController.ClearAudioSource(false);
                AssistantManager.instance.AssistantUIController.ClearResponseData();
                AssistantManager.instance.AssistantUIController.StopWaitAudioPlayingFinished();
            }
            EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Listening));
	        Debug.Log("[NpcAiChatFullUiController][OnStartListeningButtonClick][Leave]");
        }

        public void OnStopListeningButtonClick()
        {
            Debug.Log("[NpcAiChatFullUiController][OnStopListeningButtonClick][Enter]");
            // Standby is raised first, so the status handler shows the greeting before the
            // conversation stop event goes out.
            EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Standby));
            EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
            Debug.Log("[NpcAiChatFullUiController][OnStopListeningButtonClick][Leave]");
        }

        public void OnChatTextFieldClick()
        {
            Debug.Log("[NpcAiChatFullUiController][OnChatTextFieldClick][Enter]");
            // Nothing happens when no spawner is assigned. The key callback is registered only in
            // VR mode and only when the spawned keyboard is in use.
            if (keyboardSpawner != null)
            {
                ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetPrivate(false);
                keyboardSpawner.CreateOrReOpenInRoomKeyboard(null, CurrentKeyboardPlace.Room);

                if (!VRSystem.instance.IsNonVRMode && keyboardSpawner.IsCurrentKeyboardUsed())
                {
                    ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyPressedCallback(OnKeyPress);
                }
            }
            Debug.Log("[NpcAiChatFullUiController][OnChatTextFieldClick][Leave]");
        }

        public void OnSwitchToKeyboardInputModeBtnClick()
        {
        }

	    public void OnSwitchToListeningInputModeBtnClick()
        {
        }

        /// <summary>
        /// Sends the view's current text and then clears the field.
        /// </summary>
        public void OnSendTextBtnClick()
        {
            string tempStr = chatUIView.GetUserKeyboardInput();
            AssistantManager.instance.SendTextToCurrentAiSolution(tempStr);
            chatUIView.ClearUserKeyboardInput();
        }

        public void OnToFullModeBtnClick()
        {
            Debug.Log("[NpcAiChatFullUiController][OnToFullModeBtnClick][Enter]");
            // Full and simple mode are both placed relative to the guide NPC transform that
            // AssistantManager's UI controller returns.
            SetupUiLocation(AssistantManager.instance.AssistantUIController.GetGuideNpcAvatarTransform());
            Debug.Log("[NpcAiChatFullUiController][OnToFullModeBtnClick][Leave]");
        }

        public void OnToSimpleModeBtnClick()
        {
            Debug.Log("[NpcAiChatFullUiController][OnToSimpleModeBtnClick][Enter]");
            SetupSimpleModeUiPos(AssistantManager.instance.AssistantUIController.GetGuideNpcAvatarTransform());
            Debug.Log("[NpcAiChatFullUiController][OnToSimpleModeBtnClick][Leave]");
        }

        public void OnUserInputTextEndEdit(string inStr)
        {
            // Null or empty text is ignored. After a send, the field is cleared and made active
            // again for the next message.
            if (!string.IsNullOrEmpty(inStr))
            {
                AssistantManager.instance.SendTextToCurrentAiSolution(inStr);
                chatUIView.ClearUserKeyboardInput();
                chatUIView.SetUserInputActivate();
            }
        }
        #endregion

        #region MultiLanguageKeyboard functions
        /// <summary>
        /// Every key press raises a ClickEvent. Only OUTPUT and ENTER copy the keyboard manager's
        /// whole current text into the view, replacing the field rather than appending to it.
        /// </summary>
        private void OnKeyPress(MultiLanguageKeyboardBaseController.KeyType type, string text)
        {
            EventBus.TriggerEvent(new ClickEvent());
            if (type == MultiLanguageKeyboardBaseController.KeyType.OUTPUT || type == MultiLanguageKeyboardBaseController.KeyType.ENTER)
            {
                chatUIView.SetUserKeyboardInput(ManagerComponent<MultiLanguageKeyboardManager>.Instance.GetText());
            }
        }
        #endregion

        #region Ai event functions

        private void OnCreateUserChatTextEvent(CreateUserChatTextEvent inEvent)
        {
            chatUIView.CreateSelfChatBubble(inEvent.text);
        }

        private void OnCreateAiNpcChatTextEvent(CreateAiNpcChatTextEvent inEvent)
        {
            Debug.Log("[NpcAiChatFullUiController][OnCreateAiNpcChatTextEvent][Enter]");
            chatUIView.CreateNpcAiChatBubble(inEvent.text);
            Debug.Log("[NpcAiChatFullUiController][OnCreateAiNpcChatTextEvent][Leave]");
        }

        private void OnAppendLatestUserChatTextEvent(AppendLatestUserChatTextEvent inEvent)
        {
            chatUIView.AppendCurSelfChatBubble(inEvent.text);
        }

        private void OnAppendLatestAiNpcChatTextEvent(AppendLatestAiNpcChatTextEvent inEvent)
        {
            chatUIView.AppendCurNpcAiChatBubble(inEvent.text);
        }

        private void OnSetAiNpcUiStatusEvent(SetAiNpcUiStatusEvent inEvent)
        {
            Debug.Log("[NpcAiChatFullUiController][OnSetAiNpcUiStatusEvent][Enter] status : " + inEvent.status);
            // The icon is updated for every status, including ones the switch below ignores.
            chatUIView.SetIconStatus(inEvent.status);

            switch (inEvent.status)
            {
                case AiSolutionStatus.Standby:
                    chatUIView.ShowGreetingText();
                    break;
                
                case AiSolutionStatus.Processing:
                case AiSolutionStatus.Responding:
	                // While the AI is processing or responding, the microphone conversation is
	                // stopped and the view's listen button is set to its stopped state.
	                EventBus.TriggerEvent(new StopAssistantConversationEvent(false, Hand.RIGHT));
	                chatUIView.OnStopListeningButtonClick();
	                break;

                case AiSolutionStatus.AudioPlayingFinished:
                    // Listening restarts automatically after playback ends, but only when the
                    // previous status was Processing or Responding. A finish arriving while already
                    // Listening, or after the user stopped listening (Standby), starts no session.
                    if (lastStatus == AiSolutionStatus.Processing
	                    || lastStatus == AiSolutionStatus.Responding)
                    {
	                    EventBus.TriggerEvent(new StartAssistantConversationEvent(false, Hand.RIGHT));
	                    chatUIView.OnStartListeningButtonClick();
                    }
                    break;

                default:
                    break;
            }

            // Assigned after the switch so the AudioPlayingFinished case can compare against the
            // previous status.
            lastStatus = inEvent.status;
            Debug.Log("[NpcAiChatFullUiController][OnSetAiNpcUiStatusEvent][Leave]");
        }

        private void OnClearAllAiNpcUiTextEvent(ClearAllAiNpcUiTextEvent inEvent)
        {
            chatUIView.ClearAllChatBubbles();
        }

        private void OnUpdateAiSolutionNameOnUiEvent(UpdateAiSolutionNameOnUiEvent inEvent)
        {
        }

        private void OnInformAiNpcUiOtherPanelOpenEvent(InformAiNpcUiOtherPanelOpenEvent inEvent)
        {
	        // Only in non-VR mode does another panel opening shrink this panel to simple mode. The
	        // controller's placement and the view's mode state are switched together.
	        if (VRSystem.instance.IsNonVRMode)
	        {
		        OnToSimpleModeBtnClick();
		        chatUIView.OnToSimpleModeBtnClick();
	        }
        }

		#endregion

        /// <summary>
        /// Does the same as the panel-open handler but without the non-VR check, so it also applies
        /// in VR mode.
        /// </summary>
        public void SwitchToSimpleMode()
        {
            Debug.Log("[NpcAiChatFullUiController][SwitchToSimpleMode][Enter]");
            OnToSimpleModeBtnClick();
            chatUIView.OnToSimpleModeBtnClick();
            Debug.Log("[NpcAiChatFullUiController][SwitchToSimpleMode][Leave]");
        }
    }
}
