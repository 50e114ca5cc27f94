/*
 * Drives the menu for entering a personal avatar code. Each button raises one EventBus event: the
 * confirm button sends the input field's text, and the skip button sends a plain skip signal.
 * Other code then answers through the loading and error-message methods.
 */
using CommonComponent;
using TMPro;
using UnityEngine;
using static VRMeeting.Events.UI.CommonUIEvents;

namespace VRMeeting.Menu
{
    /// <summary>
    /// The menu where the user types a personal avatar code or skips to the preset avatars.
    /// </summary>
    public class WaitForEnterAvatarCodeMenuController : MonoBehaviour
    {
        [SerializeField] private TMP_InputField digitsInputField;
        [SerializeField] private GameObject loadingObj;
        [SerializeField] private TextMeshProUGUI errorMessageText;

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void EnableLoading()
        {
            loadingObj.SetActive(true);
        }

        public void DisableLoading()
        {
            loadingObj.SetActive(false);
        }

        public void SetErrorMessage(string inMessage)
        {
            errorMessageText.text = inMessage;
        }

        public void OnConfirmBtnClicked()
        {
            // Sends the field's text as typed, including an empty string; no check on the code is
            // made here.
            EventBus.TriggerEvent(new CustomAvatarDigitsEnteredEvent(digitsInputField.text));
        }

        public void OnSkipToPresetBtnClicked()
        {
            EventBus.TriggerEvent(new SkipToPresetClickedEvent());
        }
    }
}
