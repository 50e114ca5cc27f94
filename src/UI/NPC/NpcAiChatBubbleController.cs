/*
 * Shows one chat line in the NPC chat panel. SelectChatBubble picks the NPC bubble or the user
 * bubble and decides which text later appends go to.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRMeeting.AI;

namespace VRMeeting.UI.NPC
{
    /// <summary>
    /// One chat line of the NPC chat panel: the NPC's (with its head image) or the user's, with its time.
    /// </summary>
    public class NpcAiChatBubbleController : MonoBehaviour
    {
        [SerializeField] private GameObject npcBubbleRoot;
        [SerializeField] private GameObject selfBubbleRoot;
        [SerializeField] private TextMeshProUGUI npcChatText;
        [SerializeField] private TextMeshProUGUI selfChatText;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private RawImage avatarHeadImage;

        /// <summary>
        /// False until SelectChatBubble is called, so any append before that goes to the user's
        /// text.
        /// </summary>
        private bool isNpc;

        public void SelectChatBubble(bool inIsNpc)
        {
            isNpc = inIsNpc;
            npcBubbleRoot.SetActive(inIsNpc);
            selfBubbleRoot.SetActive(!inIsNpc);
        }

        public void AppendChatText(string inStr)
        {
            TextMeshProUGUI chatText = isNpc ? npcChatText : selfChatText;
            // Adds to the text rather than replacing it, so a line built from pieces such as "Hel"
            // then "lo" shows "Hello".
            chatText.text += inStr;
        }

        public void UpdateTimeText(string inStr)
        {
            timeText.text = inStr;
        }

        public void UpdateAvatarHeadImage()
        {
            // Reads the head texture from the assistant manager's instance at call time.
            avatarHeadImage.texture = AssistantManager.instance.AssistantUIController.RoleAvatarHeadIconTexture;
        }
    }
}
