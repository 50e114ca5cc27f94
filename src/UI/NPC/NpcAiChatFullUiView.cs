/*
 * Renders the AI NPC chat panel in two layouts: a full mode with a scrolling history of chat
 * bubbles, and a simple mode with one NPC text and a status icon. Bubbles are cloned from a
 * template under a content root, and the latest user and NPC bubbles are remembered so streamed
 * text can be appended to them. After every create or append, and on switching to full mode, one
 * coroutine is restarted that scrolls the content to the bottom a frame later. Other methods
 * toggle start and stop buttons, voice and keyboard input areas, canvas scale for VR or non-VR,
 * and the status icons for an AiSolutionStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VRMeeting.AI;
using VRMeeting.Menu.InteractionMenu;
using VRMeeting.NewLobby;
using TMPro;
using VRMeeting.UI.Util;

namespace VRMeeting.UI.NPC
{
    public class NpcAiChatFullUiView : MonoBehaviour
    {
        /// <summary>
        /// Start and stop buttons exist in both layouts; the listening click handlers keep both
        /// pairs in step, with one button of each pair visible.
        /// </summary>
        [SerializeField] private InteractButton fullModeStartButton;
        [SerializeField] private InteractButton fullModeStopButton;
        
        [SerializeField] private InteractButton simpleModeStartButton;
        [SerializeField] private InteractButton simpleModeStopButton;
        
        /// <summary>
        /// Cloned once per message; each clone is activated explicitly, so the template itself can
        /// stay inactive in the scene.
        /// </summary>
        [SerializeField] private NpcAiChatBubbleController chatBubbleTemplate;
        /// <summary>
        /// Viewport whose height is compared with the content height to decide whether a scroll is
        /// needed.
        /// </summary>
        [SerializeField] private RectTransform chatBubbleScrollViewRect;
        /// <summary>
        /// Parent of all bubbles; its RectTransform is the scroll content that is moved to bring
        /// the newest bubble into view.
        /// </summary>
        [SerializeField] private Transform chatBubblesRoot;
        [SerializeField] private Canvas fullModeCanvas;
        [SerializeField] private Canvas simpleModeCanvas;
        /// <summary>
        /// The input mode handlers keep exactly one of this root and the keyboard root active.
        /// </summary>
        [SerializeField] private GameObject listeningModeUiRoot;
        [SerializeField] private GameObject keyboardModeUiRoot;
        [SerializeField] private TMP_InputField userInput;
        
        [SerializeField] private GameObject fullModeRootGo;
        [SerializeField] private GameObject simpleModeRootGo;
        
        /// <summary>
        /// Simple mode shows only the current NPC reply here, not the history.
        /// </summary>
        [SerializeField] private TextMeshProUGUI simpleModeNpcText;
        
        /// <summary>
        /// Full-mode status indicators; SetIconStatus hides them all and then turns on the one for
        /// the current status.
        /// </summary>
        [SerializeField] private GameObject aiStandbyIcon;
        [SerializeField] private ManualSpriteAnimator aiListeningStatusSpriteAnim;
        [SerializeField] private ManualSpriteAnimator aiProcessingStatusSpriteAnim;
        [SerializeField] private ManualSpriteAnimator aiRespondingStatusSpriteAnim;
        
        // for simple UI
        [SerializeField] private GameObject simpleModeAiStatusIconRootGo;
        /// <summary>
        /// Simple-mode counterparts of the full-mode indicators, with an animated standby state.
        /// </summary>
        [SerializeField] private ManualSpriteAnimator simpleModeAiStandbyStatusSpriteAnim;
        [SerializeField] private ManualSpriteAnimator simpleModeAiListeningStatusSpriteAnim;
        [SerializeField] private ManualSpriteAnimator simpleModeAiProcessingStatusSpriteAnim;
        [SerializeField] private ManualSpriteAnimator simpleModeAiRespondingStatusSpriteAnim;
        
        /// <summary>
        /// Every bubble created, in order, so ClearAllChatBubbles can destroy them all.
        /// </summary>
        private List<NpcAiChatBubbleController> chatBubbles = new();
        /// <summary>
        /// Append targets for each side. ClearAllChatBubbles does not reset them, but once Unity
        /// has destroyed a bubble its overloaded null check reports null, so appends to that side
        /// are skipped until a new bubble is created.
        /// </summary>
        private NpcAiChatBubbleController latestSelfChatBubble;
        private NpcAiChatBubbleController latestNpcAiChatBubble;
        /// <summary>
        /// Handle of the pending scroll. Each of the four callers stops it before starting a new
        /// one, so at most one scroll runs.
        /// </summary>
        private Coroutine autoMoveChatBubbleContentDownToBottomCoroutine;

        /// <summary>
        /// Create and show a chat content on chat bubble as self,
        /// Note that let the chat bubble located at the bottom of the UI,
        /// the content in UI would move up automatically after a few frames
        /// </summary>
        /// <param name="inStr">the chat content string</param>
        public void CreateSelfChatBubble(string inStr)
        {
            Debug.Log($"[NpcAiChatFullUiView][CreateSelfChatBubble][Enter]");
            // update text on UI
            CreateChatBubble(false, inStr);
            
            // Restarting instead of stacking means a burst of messages in one frame leaves only
            // the last scroll, which then measures the final layout.
            if (autoMoveChatBubbleContentDownToBottomCoroutine != null)
            {
                // try to avoid coroutine problems
                StopCoroutine(autoMoveChatBubbleContentDownToBottomCoroutine);
                autoMoveChatBubbleContentDownToBottomCoroutine = null;
            }
            
            autoMoveChatBubbleContentDownToBottomCoroutine = StartCoroutine(AutoMoveChatBubbleContentDownToBottom());
            Debug.Log($"[NpcAiChatFullUiView][CreateSelfChatBubble][Leave]");
        }

        /// <summary>
        /// Append the content on the latest chat bubble as self,
        /// Note that let the chat bubble located at the bottom of the UI,
        /// the content in UI would move up automatically after a few frames
        /// </summary>
        /// <param name="inStr">the chat content string</param>
        public void AppendCurSelfChatBubble(string inStr)
        {
            Debug.Log($"[NpcAiChatFullUiView][AppendCurSelfChatBubble][Enter]");
            
            // With no self bubble yet, the text is dropped, but the scroll below still runs.
            if (null != latestSelfChatBubble)
            {
                latestSelfChatBubble.AppendChatText(inStr);
            }
            
            if (autoMoveChatBubbleContentDownToBottomCoroutine != null)
            {
                // try to avoid coroutine problems
                StopCoroutine(autoMoveChatBubbleContentDownToBottomCoroutine);
                autoMoveChatBubbleContentDownToBottomCoroutine = null;
            }
            
            autoMoveChatBubbleContentDownToBottomCoroutine = StartCoroutine(AutoMoveChatBubbleContentDownToBottom());
            Debug.Log($"[NpcAiChatFullUiView][AppendCurSelfChatBubble][Leave]");
        }

        /// <summary>
        /// Create and show a chat content on chat bubble as NpcAi,
        /// Note that let the chat bubble located at the bottom of the UI,
        /// the content in UI would move up automatically after a few frames
        /// </summary>
        /// <param name="inStr">the chat content string</param>
        public void CreateNpcAiChatBubble(string inStr)
        {
            Debug.Log($"[NpcAiChatFullUiView][CreateNpcAiChatBubble][Enter]");
            // update text on UI
            CreateChatBubble(true, inStr);
            
            // also for simple Ui
            if (null != simpleModeNpcText)
            {
                // Replaced rather than appended, so each new NPC message starts fresh in simple
                // mode while full mode keeps the history.
                simpleModeNpcText.text = inStr;
            }
            
            if (autoMoveChatBubbleContentDownToBottomCoroutine != null)
            {
                // try to avoid coroutine problems
                StopCoroutine(autoMoveChatBubbleContentDownToBottomCoroutine);
                autoMoveChatBubbleContentDownToBottomCoroutine = null;
            }
            
            autoMoveChatBubbleContentDownToBottomCoroutine = StartCoroutine(AutoMoveChatBubbleContentDownToBottom());
            Debug.Log($"[NpcAiChatFullUiView][CreateNpcAiChatBubble][Leave]");
        }

        /// <summary>
        /// Looks up the localized default greeting by key and posts it as a new NPC bubble, then
        /// sets the icons to Standby. SetIconStatus hides simpleModeNpcText, so after this the
        /// greeting is visible in full mode only.
        /// </summary>
        public void ShowGreetingText()
        {
            Debug.Log($"[NpcAiChatFullUiView][ShowGreetingText][Enter]");
            var greetingsText =
                SmartLocalization.LanguageManager.Instance.GetTextValue("STRING_AI_NPC_Default_Greetings");
            CreateNpcAiChatBubble(greetingsText);
            // also status to standby
            SetIconStatus(AiSolutionStatus.Standby);
            Debug.Log($"[NpcAiChatFullUiView][ShowGreetingText][Leave]");
        }

        /// <summary>
        /// Append the content on the latest chat bubble as NpcAi,
        /// Note that let the chat bubble located at the bottom of the UI,
        /// the content in UI would move up automatically after a few frames
        /// </summary>
        /// <param name="inStr">the chat content string</param>
        public void AppendCurNpcAiChatBubble(string inStr)
        {
            Debug.Log($"[NpcAiChatFullUiView][AppendCurNpcAiChatBubble][Enter]");
            
            // Same rule as the self append: text is dropped when no NPC bubble exists.
            if (null != latestNpcAiChatBubble)
            {
                latestNpcAiChatBubble.AppendChatText(inStr);
            }
            
            // also for simple Ui
            if (null != simpleModeNpcText)
            {
                // The compact text gets the piece appended too, so it shows the whole reply like
                // the bubble: appending "lo" after "Hel" shows "Hello" in both.
                simpleModeNpcText.text += inStr;
            }
            
            if (autoMoveChatBubbleContentDownToBottomCoroutine != null)
            {
                // try to avoid coroutine problems
                StopCoroutine(autoMoveChatBubbleContentDownToBottomCoroutine);
                autoMoveChatBubbleContentDownToBottomCoroutine = null;
            }
            
            autoMoveChatBubbleContentDownToBottomCoroutine = StartCoroutine(AutoMoveChatBubbleContentDownToBottom());
            Debug.Log($"[NpcAiChatFullUiView][AppendCurNpcAiChatBubble][Leave]");
        }

        /// <summary>
        /// Returns early, with an error log, if the template or the root is unassigned; then no
        /// bubble is added and the latest-bubble fields keep their previous values.
        /// </summary>
        private void CreateChatBubble(bool isNpc, string inStr)
        {
            Debug.Log($"[NpcAiChatFullUiView][CreateChatBubble][Enter]");
            if (null == chatBubbleTemplate)
            {
                Debug.LogError($"[NpcAiChatFullUiView][CreateChatBubble][Leave] chatBubbleTemplate is null");
                return;
            }
            
            if (null == chatBubblesRoot)
            {
                Debug.LogError($"[NpcAiChatFullUiView][CreateChatBubble][Leave] chatBubblesRoot is null");
                return;
            }
            
            // The clone is made without a parent and then attached with worldPositionStays false,
            // so it takes its place in the root's layout instead of keeping the template's world
            // transform.
            GameObject createdChatBubbleObj = Instantiate(chatBubbleTemplate.gameObject);
            if (null != createdChatBubbleObj)
            {
                createdChatBubbleObj.transform.SetParent(chatBubblesRoot, false);
                NpcAiChatBubbleController chatBubbleController =
                    createdChatBubbleObj.GetComponent<NpcAiChatBubbleController>();
                if (null != chatBubbleController)
                {
                    chatBubbleController.gameObject.SetActive(true);
                    chatBubbleController.SelectChatBubble(isNpc);
                    chatBubbleController.AppendChatText(inStr);
                    // A 12-hour hour with the "tt" AM/PM marker, so 14:05:09 shows as
                    // "02:05:09 PM"; the marker text depends on the current culture.
                    chatBubbleController.UpdateTimeText(DateTime.Now.ToString("hh:mm:ss tt"));
                    chatBubbles.Add(chatBubbleController);
                    
                    // Only NPC bubbles get the avatar head image, and the new bubble becomes the
                    // append target for its own side.
                    if (isNpc)
                    {
                        chatBubbleController.UpdateAvatarHeadImage();
                        latestNpcAiChatBubble = chatBubbleController;
                    }
                    else
                    {
                        latestSelfChatBubble = chatBubbleController;
                    }
                }
                else
                {
                    Debug.LogError($"[NpcAiChatFullUiView][CreateChatBubble] Instantiate chatBubbleTemplate failed, unable to get NpcAiChatBubbleController");
                }
            }
            else
            {
                Debug.LogError($"[NpcAiChatFullUiView][CreateChatBubble] Instantiate chatBubbleTemplate failed");
            }
            
            Debug.Log($"[NpcAiChatFullUiView][CreateChatBubble][Leave]");
        }

        /// <summary>
        /// Waits one frame so layout can resize the content for the new text, then, if the content
        /// is taller than the viewport, sets its local y to the overflow. For example, content 900
        /// high in a 600 viewport gives y = 300, raising the content by 300. Content that fits is
        /// left where it is, and a missing content RectTransform or viewport skips the scroll.
        /// </summary>
        private IEnumerator AutoMoveChatBubbleContentDownToBottom()
        {
            Debug.Log($"[NpcAiChatFullUiView][AutoMoveChatBubbleContentDownToBottom][Enter]");
            yield return null;
            RectTransform contentRect = chatBubblesRoot.GetComponent<RectTransform>();
            if (null != contentRect && null != chatBubbleScrollViewRect)
            {
                if (contentRect.rect.height > chatBubbleScrollViewRect.rect.height)
                {
                    Debug.Log($"[NpcAiChatFullUiView][AutoMoveChatBubbleContentDownToBottom] try to scroll to bottom");
                    contentRect.localPosition = new Vector3(contentRect.localPosition.x,
                        contentRect.rect.height - chatBubbleScrollViewRect.rect.height, contentRect.localPosition.z);
                }
            }
            Debug.Log($"[NpcAiChatFullUiView][AutoMoveChatBubbleContentDownToBottom][Leave]");
        }
        
        /// <summary>
        /// Destroys every tracked bubble and empties the list. Unity carries out Destroy at the end
        /// of the frame, and the simple-mode text is left untouched.
        /// </summary>
        public void ClearAllChatBubbles()
        {
            Debug.Log($"[NpcAiChatFullUiView][ClearAllChatBubbles][Enter]");
            for (int i = 0; i < chatBubbles.Count; i++)
            {
                Destroy(chatBubbles[i].gameObject);
            }
            
            chatBubbles.Clear();
            Debug.Log($"[NpcAiChatFullUiView][ClearAllChatBubbles][Leave]");
        }

        /// <summary>
        /// Shows the stop buttons and hides the start buttons in both layouts; the ?. calls skip a
        /// button field that is null.
        /// </summary>
        public void OnStartListeningButtonClick()
        {
            Debug.Log($"[NpcAiChatFullUiView][OnStartListeningButtonClick][Enter]");
            fullModeStopButton?.gameObject.SetActive(true);
            fullModeStartButton?.gameObject.SetActive(false);
            simpleModeStopButton?.gameObject.SetActive(true);
            simpleModeStartButton?.gameObject.SetActive(false);
            Debug.Log($"[NpcAiChatFullUiView][OnStartListeningButtonClick][Leave]");
        }

        /// <summary>
        /// Reverse of the start handler. Neither handler starts or stops listening itself; they
        /// only change which button is visible.
        /// </summary>
        public void OnStopListeningButtonClick()
        {
            Debug.Log($"[NpcAiChatFullUiView][OnStopListeningButtonClick][Enter]");
            fullModeStartButton?.gameObject.SetActive(true);
            fullModeStopButton?.gameObject.SetActive(false);
            simpleModeStartButton?.gameObject.SetActive(true);
            simpleModeStopButton?.gameObject.SetActive(false);
            Debug.Log($"[NpcAiChatFullUiView][OnStopListeningButtonClick][Leave]");
        }

        /// <summary>
        /// Shows the keyboard input area and hides the voice one; the listening handler below does
        /// the reverse.
        /// </summary>
        public void OnSwitchToKeyboardInputModeBtnClick()
        {
            listeningModeUiRoot.gameObject.SetActive(false);
            keyboardModeUiRoot.gameObject.SetActive(true);
        }
        
        public void OnSwitchToListeningInputModeBtnClick()
        {
            listeningModeUiRoot.gameObject.SetActive(true);
            keyboardModeUiRoot.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Also re-runs the bottom scroll, so bubbles added while full mode was hidden end in view
        /// when the list appears again.
        /// </summary>
        public void OnToFullModeBtnClick()
        {
            fullModeRootGo.SetActive(true);
            simpleModeRootGo.SetActive(false);
            
            // try to adjust position
            if (autoMoveChatBubbleContentDownToBottomCoroutine != null)
            {
                // try to avoid coroutine problems
                StopCoroutine(autoMoveChatBubbleContentDownToBottomCoroutine);
                autoMoveChatBubbleContentDownToBottomCoroutine = null;
            }
            
            autoMoveChatBubbleContentDownToBottomCoroutine = StartCoroutine(AutoMoveChatBubbleContentDownToBottom());
        }
        
        /// <summary>
        /// No scroll is needed, since simple mode shows a single text.
        /// </summary>
        public void OnToSimpleModeBtnClick()
        {
            fullModeRootGo.SetActive(false);
            simpleModeRootGo.SetActive(true);
        }

        /// <summary>
        /// Non-VR mode keeps unit scale. In VR both canvases are scaled to 0.0012, so a canvas 1000
        /// UI units wide becomes 1.2 world units.
        /// </summary>
        public void SetCanvasByDevice()
        {
            if (CommonComponent.VRSystem.instance.IsNonVRMode)
            {
                fullModeCanvas.transform.localScale = new Vector3(1, 1, 1);
                simpleModeCanvas.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                fullModeCanvas.transform.localScale = new Vector3(0.0012f, 0.0012f, 0.0012f);
                simpleModeCanvas.transform.localScale = new Vector3(0.0012f, 0.0012f, 0.0012f);
            }
        }

        /// <summary>
        /// Thin wrappers over the TMP input field. Clearing writes an empty string, and
        /// ActivateInputField gives the field focus so typing goes straight in.
        /// </summary>
        public string GetUserKeyboardInput()
        {
            return userInput.text;
        }
        
        public void SetUserKeyboardInput(string inStr)
        {
            userInput.text = inStr;
        }
        
        public void ClearUserKeyboardInput()
        {
            userInput.text = string.Empty;
        }

        public void SetUserInputActivate()
        {
            userInput.ActivateInputField();
        }

        /// <summary>
        /// Hides every full and simple status indicator first, then enables and plays the one that
        /// matches inStatus, so at most one per layout is visible. AudioPlayingFinished reuses the
        /// listening animation, and Standby or any unlisted status falls to the default case. Every
        /// branch shows the simple icon root and hides simpleModeNpcText, so the simple NPC text is
        /// hidden after any status change.
        /// </summary>
        public void SetIconStatus(AiSolutionStatus inStatus)
        {
            Debug.Log($"[NpcAiChatFullUiView][SetIconStatus][Enter] inStatus : {inStatus.ToString()}");
            aiStandbyIcon?.SetActive(false);
            
            aiListeningStatusSpriteAnim?.gameObject.SetActive(false);
            aiProcessingStatusSpriteAnim?.gameObject.SetActive(false);
            aiRespondingStatusSpriteAnim?.gameObject.SetActive(false);

            simpleModeAiStandbyStatusSpriteAnim?.gameObject.SetActive(false);
            simpleModeAiListeningStatusSpriteAnim?.gameObject.SetActive(false);
            simpleModeAiProcessingStatusSpriteAnim?.gameObject.SetActive(false);
            simpleModeAiRespondingStatusSpriteAnim?.gameObject.SetActive(false);
            
            switch (inStatus)
            {
                case AiSolutionStatus.Listening:
                case AiSolutionStatus.AudioPlayingFinished:
                    aiListeningStatusSpriteAnim?.gameObject.SetActive(true);
                    aiListeningStatusSpriteAnim?.Play();
                    
                    // for simple mode
                    simpleModeAiStatusIconRootGo?.SetActive(true);
                    simpleModeAiListeningStatusSpriteAnim?.gameObject.SetActive(true);
                    simpleModeAiListeningStatusSpriteAnim?.Play();
                    simpleModeNpcText.gameObject.SetActive(false);
                    break;
                case AiSolutionStatus.Processing:
                    aiProcessingStatusSpriteAnim?.gameObject.SetActive(true);
                    aiProcessingStatusSpriteAnim?.Play();
                    // for simple mode
                    simpleModeAiStatusIconRootGo?.SetActive(true);
                    simpleModeAiProcessingStatusSpriteAnim?.gameObject.SetActive(true);
                    simpleModeAiProcessingStatusSpriteAnim?.Play();
                    simpleModeNpcText.gameObject.SetActive(false);
                    break;
                case AiSolutionStatus.Responding:
                    aiRespondingStatusSpriteAnim?.gameObject.SetActive(true);
                    aiRespondingStatusSpriteAnim?.Play();
                    // for simple mode
                    simpleModeAiStatusIconRootGo?.SetActive(true);
                    simpleModeAiRespondingStatusSpriteAnim?.gameObject.SetActive(true);
                    simpleModeAiRespondingStatusSpriteAnim?.Play();
                    simpleModeNpcText.gameObject.SetActive(false);
                    break;
                default:
                    // Standby and others
                    aiStandbyIcon?.SetActive(true);
                    // for simple mode
                    simpleModeAiStatusIconRootGo?.SetActive(true);
                    simpleModeAiStandbyStatusSpriteAnim?.gameObject.SetActive(true);
                    simpleModeAiStandbyStatusSpriteAnim?.Play();
                    simpleModeNpcText.gameObject.SetActive(false);
                    break;
            }
            Debug.Log($"[NpcAiChatFullUiView][SetIconStatus][Leave]");
        }
    }
}
