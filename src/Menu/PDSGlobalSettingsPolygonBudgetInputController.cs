/*
 * Lets the user type a polygon streaming triangle budget on the shared on-screen keyboard and
 * commits it. A click on the edit box opens the MultiLanguageKeyboardManager keyboard in front of
 * the head, wired with callbacks that differ between non-VR and VR mode, and hides the label
 * showing the committed value. Pressing the keyboard's output key copies the typed text into the
 * field and label and closes the keyboard. OnEnterBtnClick parses the field, clamps or resets
 * out-of-range values against the ModelViewingDevice limits, saves the result through
 * PDSSettingsUtils and raises a settings event on the EventBus. cachedInputText carries the last
 * committed text back into the keyboard the next time it opens.
 */
using UnityEngine;
using TMPro;
using VRMeeting.Viverse.OmniInputCursor;

namespace VRMeeting.Menu
{
    /// <summary>
    /// Controller for polygon streaming budget input field
    /// </summary>
    public class PDSGlobalSettingsPolygonBudgetInputController : MonoBehaviour
    {
        /// <summary>
        /// originalBudgetText shows the committed budget and is hidden while editing; the input
        /// field holds the text being typed.
        /// </summary>
        [SerializeField] private TextMeshProUGUI originalBudgetText;
        [SerializeField] private TMP_InputField inputEditBoxInputField;
        [SerializeField] private TextInputCursor inputEditBoxCursor;
        [SerializeField] private GameObject inputEditBoxHighlight;

        /// <summary>
        /// Last committed or restored budget text; it starts empty, is changed only in
        /// OnEnterBtnClick and is loaded into the keyboard by OpenKeyboard.
        /// </summary>
        private string cachedInputText = string.Empty;


        /// <summary>
        /// Only logs the local positions of the label and the input field; no state changes here.
        /// </summary>
        private void OnEnable()
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnable][Enter]");
            if (null != originalBudgetText)
            {
                Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnable] originalBudgetText position : {originalBudgetText.rectTransform.localPosition.ToString()}");
            }
            if (null != inputEditBoxInputField)
            {
                RectTransform rectTransform = inputEditBoxInputField.GetComponent<RectTransform>();
                if (null != rectTransform)
                {
                    Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnable] inputEditBoxInputField position : {rectTransform.localPosition.ToString()}");
                }
            }
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnable][Leave]");
        }


        /// <summary>
        /// Entry point from the edit box. originalBudgetText is used without a null check here and
        /// in the keyboard handlers, so it must be assigned.
        /// </summary>
        public void OnInputEditBoxClick()
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnInputEditBoxClick][Enter]");
            OpenKeyboard();
            EnableInputEditBoxCursor();
            // Hides the committed value while editing. It is shown again on Enter, when the
            // budget is committed, or when the keyboard is closed.
            originalBudgetText.gameObject.SetActive(false);
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnInputEditBoxClick][Leave]");
        }


        /// <summary>
        /// Places the keyboard 0.65 units along the head's forward direction and 0.55 units below
        /// it, at 0.0005 scale; e.g. a head at (0, 1.6, 0) facing +Z puts it at (0, 1.05, 0.65).
        /// </summary>
        private void OpenKeyboard()
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OpenKeyboard][Enter]");
            var headTransform = CommonComponent.VRSystem.instance.HmdManager.CameraHeadObj.transform;
            var outputPos = headTransform.position + headTransform.forward * 0.65f + new Vector3(0, -0.55f, 0);
            // Tilts the keyboard 50 degrees further in pitch, with the head's yaw and roll.
            var rotation = new Vector3(headTransform.rotation.eulerAngles.x + 50.0f, headTransform.rotation.eulerAngles.y, headTransform.rotation.eulerAngles.z);
            // The field is cleared first and the keyboard text is set to cachedInputText at the
            // end, so the keyboard starts from the last committed value rather than from the
            // field's content.
            SetInputEditBoxText(string.Empty);
            EnableInputEditBoxCursor();
            CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetPrivate(false);
            // Non-VR mode binds the keyboard to the input field itself and keeps editing after
            // end-edit; VR mode instead routes keys through OnVrKeyboardKeyPressed, passes
            // OnInputDirty and draws the keyboard in the foreground render queue.
            if (CommonComponent.VRSystem.instance.IsNonVRMode)
            {
                // The GameObject's instance ID identifies this keyboard owner; CloseKeyboard in
                // the handlers below is passed the same ID.
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.CreateOrReOpenKeyboard(
                    gameObject.GetInstanceID(),
                    outputPos,
                    Vector3.one * 0.0005f,
                    rotation,
                    CurrentKeyboardPlace.Room,
                    false,
                    OnKeyboardCloseBtnClicked,
                    OnViewerCanvasEnterKeyPressed,
                    null,
                    null,
                    null,
                    false,
                    null);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.RegisterInputField(inputEditBoxInputField);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyboardLanguage(KeyboardLanguageType.TARGET_INPUTFIELD);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetInputStringChangedCallback(OnViewerKeyboardInputChange);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetContinueEditAfterEndEdit(true);
            }
            else
            {
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.CreateOrReOpenKeyboard(
                    gameObject.GetInstanceID(),
                    outputPos,
                    Vector3.one * 0.0005f,
                    rotation,
                    CurrentKeyboardPlace.Room,
                    false,
                    OnKeyboardCloseBtnClicked,
                    OnVrKeyboardKeyPressed,
                    OnInputDirty,
                    null,
                    null,
                    false,
                    null);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetInputStringChangedCallback(OnKeyboardInputChange);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetToForegroundRenderQueue();
            }
            CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetText(cachedInputText);
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OpenKeyboard][Leave]");
        }


        /// <summary>
        /// Cancels editing: closes the keyboard under the same instance ID, unregisters the field,
        /// hides the cursor and shows the label again with its unchanged text; nothing is saved.
        /// </summary>
        private void OnKeyboardCloseBtnClicked()
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnKeyboardCloseBtnClicked][Enter]");
            CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(gameObject.GetInstanceID());
            CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.UnRegisterInputField(inputEditBoxInputField);
            DisableInputEditBoxCursor();
            originalBudgetText.gameObject.SetActive(true);
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnKeyboardCloseBtnClicked][Leave]");
        }


        /// <summary>
        /// Acts only on the OUTPUT key. It copies the typed string into both the field and the
        /// label but does not parse, clamp, save or update cachedInputText; only OnEnterBtnClick
        /// does those.
        /// </summary>
        private void OnViewerCanvasEnterKeyPressed(MultiLanguageKeyboardBaseController.KeyType keyType, string enterString)
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnViewerCanvasEnterKeyPressed] {keyType}, {enterString}");
            if (MultiLanguageKeyboardBaseController.KeyType.OUTPUT == keyType)
            {
                Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnViewerCanvasEnterKeyPressed] User press enter, close keyboard, enterString : {enterString}");
                SetInputEditBoxText(enterString);
                originalBudgetText.text = enterString;
                originalBudgetText.gameObject.SetActive(true);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(gameObject.GetInstanceID());
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.UnRegisterInputField(inputEditBoxInputField);
                DisableInputEditBoxCursor();
            }
        }

        
        /// <summary>
        /// Only logs the changed string.
        /// </summary>
        private void OnViewerKeyboardInputChange(string inStr)
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnViewerKeyboardInputChange] inStr : {inStr}");
        }


        /// <summary>
        /// VR counterpart of OnViewerCanvasEnterKeyPressed with the same steps, without the log of
        /// every key.
        /// </summary>
        private void OnVrKeyboardKeyPressed(MultiLanguageKeyboardBaseController.KeyType keyType, string enterString)
        {
            if (MultiLanguageKeyboardBaseController.KeyType.OUTPUT == keyType)
            {
                Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnVrKeyboardKeyPressed] User press enter, close keyboard, enterString : {enterString}");
                SetInputEditBoxText(enterString);
                originalBudgetText.text = enterString;
                originalBudgetText.gameObject.SetActive(true);
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(gameObject.GetInstanceID());
                CommonComponent.ManagerComponent<MultiLanguageKeyboardManager>.Instance.UnRegisterInputField(inputEditBoxInputField);
                DisableInputEditBoxCursor();
            }
        }


        /// <summary>
        /// Keyboard input change call back
        /// </summary>
        private void OnKeyboardInputChange(string inStr)
        {
        }


        /// <summary>
        /// Passed to the VR keyboard as its dirty-state callback; the flag is ignored.
        /// </summary>
        private void OnInputDirty(bool isDirty)
        {
        }



        /// <summary>
        /// SetTextWithoutNotify updates the field without firing its value-changed listeners.
        /// </summary>
        private void SetInputEditBoxText(string inStr)
        {
            if (null != inputEditBoxInputField)
            {
                inputEditBoxInputField.SetTextWithoutNotify(inStr);
            }
        }


        /// <summary>
        /// Passes the field's current text to the cursor and turns on the highlight;
        /// DisableInputEditBoxCursor does not turn the highlight off.
        /// </summary>
        public void EnableInputEditBoxCursor()
        {
            if (null != inputEditBoxCursor)
            {
                inputEditBoxCursor.EnableCursor(inputEditBoxInputField.text);
            }
            SetInputEditBoxHighlight(true);
        }


        private void DisableInputEditBoxCursor()
        {
            if (null != inputEditBoxCursor)
            {
                inputEditBoxCursor.DisableCursor();
            }
        }


        private void SetInputEditBoxHighlight(bool bEnable)
        {
            if (null != inputEditBoxHighlight)
            {
                inputEditBoxHighlight.SetActive(bEnable);
            }
        }


        /// <summary>
        /// Sets the field and the label to the same number, e.g. 300000 shows 300000 in both.
        /// Unlike SetInputEditBoxText it assigns .text, so the field's value-changed listeners
        /// fire. cachedInputText stays as it was.
        /// </summary>
        public void SetInitPolygonStreamingBudget(int inBudget)
        {
            inputEditBoxInputField.text = inBudget.ToString();
            originalBudgetText.text = inBudget.ToString();
            originalBudgetText.gameObject.SetActive(true);
        }


        /// <summary>
        /// Commits the field text. A non-integer keeps the label's current text, and a value below
        /// POLYGON_STREAMING_LOWEST_BUDGET falls back to the current visual quality's triangle
        /// budget. A value above POLYGON_STREAMING_HIGHEST_BUDGET is clamped to it. Each numeric
        /// case saves the text and raises an event before the label is shown again.
        /// </summary>
        public void OnEnterBtnClick()
        {
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnterBtnClick][Enter]");
            if (null == inputEditBoxInputField)
            {
                Debug.LogError($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnterBtnClick] inputEditBoxInputField is null");
                return;
            }

            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnterBtnClick] inputEditBoxInputField.text : {inputEditBoxInputField.text}, originalBudgetText.text : {originalBudgetText.text}");
            //Default initialize
            cachedInputText = originalBudgetText.text;

            // The label text is the fallback: if parsing fails, cachedInputText stays equal to it
            // and the label is rewritten with the same value.
            int result = 0;
            // int.TryParse rejects empty text, decimals and values outside the int range, e.g.
            // 12.5 or 9999999999 take the else branch.
            if (int.TryParse(inputEditBoxInputField.text, out result))
            {
                cachedInputText = inputEditBoxInputField.text;
                // The field is emptied so that only the label shows the committed value
                // afterwards.
                inputEditBoxInputField.SetTextWithoutNotify(string.Empty);
                //input below lowest budget
                if (result < ModelViewingDevice.POLYGON_STREAMING_LOWEST_BUDGET)
                {
                    //reset to the budget of the current visual quality
                    cachedInputText = ModelViewingDevice.GetTriangleBudget(PDSSettingsUtils.GetVisualQuality()).ToString();
                    // Unlike the other branches, the event carries the visual quality rather than
                    // a number, while the fallback budget derived from that quality is what gets
                    // saved and shown.
                    PDSSettingsUtils.SavePolygonStreamingBudgetLocally(cachedInputText);
                    CommonComponent.EventBus.TriggerEvent(new Events.Settings.SetPolygonStreamingBudgetByQualitySettingsEvent(PDSSettingsUtils.GetVisualQuality()));
                    originalBudgetText.text = cachedInputText;
                }
                //input in range
                else if (result >= ModelViewingDevice.POLYGON_STREAMING_LOWEST_BUDGET && result <= ModelViewingDevice.POLYGON_STREAMING_HIGHEST_BUDGET)
                {
                    // result.ToString() normalizes the typed text, so leading zeros, a leading +
                    // sign or surrounding spaces are dropped before saving.
                    cachedInputText = result.ToString();
                    PDSSettingsUtils.SavePolygonStreamingBudgetLocally(cachedInputText);
                    CommonComponent.EventBus.TriggerEvent(new Events.Settings.SetPolygonStreamingBudgetEvent(result));
                    originalBudgetText.text = cachedInputText;
                }
                //input above highest budget
                else
                {
                    // Values above the range are clamped rather than rejected: the highest budget
                    // is saved, sent in the event and shown.
                    cachedInputText = ModelViewingDevice.POLYGON_STREAMING_HIGHEST_BUDGET.ToString();
                    PDSSettingsUtils.SavePolygonStreamingBudgetLocally(cachedInputText);
                    CommonComponent.EventBus.TriggerEvent(new Events.Settings.SetPolygonStreamingBudgetEvent(ModelViewingDevice.POLYGON_STREAMING_HIGHEST_BUDGET));
                    originalBudgetText.text = cachedInputText;
                }
                originalBudgetText.gameObject.SetActive(true);
            }
            else
            {
                // On a parse failure the field is cleared and the label shows cachedInputText,
                // which equals its previous text, so nothing is saved and no event is raised.
                inputEditBoxInputField.SetTextWithoutNotify(string.Empty);
                originalBudgetText.text = cachedInputText;
                originalBudgetText.gameObject.SetActive(true);
            }
            Debug.Log($"[PDSGlobalSettingsPolygonBudgetInputController][OnEnterBtnClick][Leave]");
        }
    }
}
