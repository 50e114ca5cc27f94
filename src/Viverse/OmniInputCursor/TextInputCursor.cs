using UnityEngine;

namespace VRMeeting.Viverse.OmniInputCursor
{
    /// <summary>
    /// The blinking caret of an input field, put after the text being edited.
    /// </summary>
    public class TextInputCursor : MonoBehaviour
    {
        public int CaretPosition { get; private set; }

        public void EnableCursor(string inText)
        {
            CaretPosition = inText.Length;
            gameObject.SetActive(true);
        }

        public void DisableCursor()
        {
            gameObject.SetActive(false);
        }
    }
}
