/*
 * Keeps an NPC name card turned toward the player's head and switches its background between a
 * white image and a colored one as the AI status changes. While enabled it listens on the event
 * bus for status events and for assistant conversation start and stop. The start and stop events
 * set a flag that chooses between two rules in the status handler. Update turns the card toward
 * the head each frame.
 */
using CommonComponent;
using UnityEngine;
using TMPro;
using VRMeeting.AI;
using VRMeeting.Events.Assistant;
using VRMeeting.NewLobby;
using UnityEngine.UI;
using VRMeeting.UI.Event;

namespace VRMeeting.UI.NPC
{
    public class NpcAiNameCardController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI npcNameText;
        [SerializeField] private Image bgImage;
        [SerializeField] private Image whiteBgImage;

        /// <summary>
        /// Set by the start and stop events. OnEnable does not reset it, so it keeps its value
        /// across a disable and re-enable, and any events sent while disabled are missed.
        /// </summary>
        private bool isAssistantConversationStarted = false;

        private void OnEnable()
        {
            EventBus.StartListeningEvent<SetAiNpcUiStatusEvent>(OnSetAiNpcUiStatusEvent);
            EventBus.StartListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StartListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);

            // Each enable begins with the white background, whatever the last status was.
            whiteBgImage.gameObject.SetActive(true);
            bgImage.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<SetAiNpcUiStatusEvent>(OnSetAiNpcUiStatusEvent);
            EventBus.StopListeningEvent<StartAssistantConversationEvent>(OnStartAssistantConversationEvent);
            EventBus.StopListeningEvent<StopAssistantConversationEvent>(OnStopAssistantConversationEvent);
        }

        public void SetNpcName(string inStr)
        {
            if (null != npcNameText)
            {
                npcNameText.text = inStr;
            }
        }

        /// <summary>
        /// LookAt points the card's forward axis at the head, and the 180 degree turn about y then
        /// makes the opposite face point at it. The target's height is fixed at 2.1, so a head at
        /// (1, 1.6, 3) gives the target (1, 2.1, 3), and the card tilts toward that height instead
        /// of the real head height.
        /// </summary>
        private void Update()
        {
            var theHeadPos = CommonComponent.VRSystem.instance.HmdManager.CameraHeadObj.transform.position;
            var adjustedTargetPos = new Vector3(theHeadPos.x, 2.1f, theHeadPos.z);
            transform.LookAt(adjustedTargetPos);
            transform.Rotate(0, 180, 0);
        }
        
        private void OnSetAiNpcUiStatusEvent(SetAiNpcUiStatusEvent inEvent)
        {
            Debug.Log($"[NpcAiNameCardController][OnSetAiNpcUiStatusEvent][Enter] status : {inEvent.status.ToString()}");
            // Before a conversation starts, only AudioPlayingFinished gives the colored
            // background; every other status shows white.
            if (!isAssistantConversationStarted)
            {
                if (AiSolutionStatus.AudioPlayingFinished == inEvent.status)
                {
                    // change image from bg to baby-blue
                    whiteBgImage.gameObject.SetActive(false);
                    bgImage.gameObject.SetActive(true);
                    return;
                }
                else
                {
                    // preserve bg image
                    whiteBgImage.gameObject.SetActive(true);
                    bgImage.gameObject.SetActive(false);
                    Debug.Log($"[NpcAiNameCardController][OnSetAiNpcUiStatusEvent][Leave] Not started, treat it as standby status");
                    return;
                }
            }

            // Once started, Listening, AudioPlayingFinished and Responding show the colored image,
            // while Processing, Standby and any other status show white.
            switch (inEvent.status)
            {
                case AiSolutionStatus.Listening:
                case AiSolutionStatus.AudioPlayingFinished:
                case AiSolutionStatus.Responding:
                    whiteBgImage.gameObject.SetActive(false);
                    bgImage.gameObject.SetActive(true);
                    break;

                default:
                    // preserve bg image
                    whiteBgImage.gameObject.SetActive(true);
                    bgImage.gameObject.SetActive(false);
                    break;
            }
            Debug.Log($"[NpcAiNameCardController][OnSetAiNpcUiStatusEvent][Leave]");
        }
        
        /// <summary>
        /// Only the flag changes; the background updates at the next status event.
        /// </summary>
        private void OnStartAssistantConversationEvent(StartAssistantConversationEvent inEvent)
        {
            isAssistantConversationStarted = true;
        }
        
        private void OnStopAssistantConversationEvent(StopAssistantConversationEvent inEvent)
        {
            isAssistantConversationStarted = false;
        }
    }
}
