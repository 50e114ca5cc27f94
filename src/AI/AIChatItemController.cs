using TMPro;
using UnityEngine;

namespace VRMeeting.AI
{
    /// <summary>
    /// One question and its answer in the AI chat panel's list.
    /// </summary>
    public class AIChatItemController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI questionText;
        [SerializeField] private TextMeshProUGUI answerText;

        public void SetText(string inQuestion, string inAnswer)
        {
            questionText.text = inQuestion;
            answerText.text = inAnswer;
        }
    }
}
