/*
 * Runs one keyboard for the whole app. Key components forward each click to the single manager,
 * which keeps the typed text and the callbacks of whoever opened the keyboard last. Each opening
 * under an id resets the text, the callbacks and the registered input field. Only a close carrying
 * that same id hides the keyboard, so an earlier owner cannot close a later owner's keyboard.
 * Character and backspace keys edit the text, mirror it into the registered field and notify the
 * dirty and text-changed callbacks, while Output, Enter and Close only hand off to callbacks. The
 * spawner opens the keyboard under its own instance id.
 */
using System;
using System.Collections.Generic;
using CommonComponent;
using TMPro;
using UnityEngine;

namespace VRMeeting.Menu
{
    public enum CurrentKeyboardPlace
    {
        Room,
    }

    public enum KeyboardLanguageType
    {
        /// <summary>
        /// Types in the language of the registered input field.
        /// </summary>
        TARGET_INPUTFIELD,
    }

    /// <summary>
    /// The keyboard panel and its keys: character keys add to the text, Output and Enter hand the text to the
    /// key pressed callback, Close to the close callback.
    /// </summary>
    public class MultiLanguageKeyboardBaseController : MonoBehaviour
    {
        public enum KeyType
        {
            OUTPUT,
            ENTER,
        }

        /// <summary>
        /// Appends to the end of the text. The manager keeps no caret position, so keys can never
        /// insert in the middle.
        /// </summary>
        public void OnCharacterKeyClick(string inCharacters)
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.InputCharacters(inCharacters);
        }

        public void OnBackspaceKeyClick()
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.DeleteCharacter();
        }

        public void OnOutputKeyClick()
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.PressKey(KeyType.OUTPUT);
        }

        public void OnEnterKeyClick()
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.PressKey(KeyType.ENTER);
        }

        public void OnCloseKeyClick()
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.PressClose();
        }
    }

    /// <summary>
    /// The one on-screen keyboard of the app. Whoever opens it (by an id) gets its text and key callbacks until
    /// it is closed or opened by another; a registered input field shows the typed text.
    /// </summary>
    public class MultiLanguageKeyboardManager : ManagerComponent<MultiLanguageKeyboardManager>
    {
        [SerializeField] private GameObject keyboardObj;

        /// <summary>
        /// -1 marks that no owner holds the keyboard. CloseKeyboard puts this value back after
        /// hiding the keyboard.
        /// </summary>
        private int currentKeyboardId = -1;
        /// <summary>
        /// This field is never null: it starts empty, an opening resets it to empty and SetText
        /// turns null into empty. The edit methods therefore read Length without a null check.
        /// </summary>
        private string text = "";
        private TMP_InputField registeredInputField;
        private Action closeBtnCallback;
        private Action<MultiLanguageKeyboardBaseController.KeyType, string> keyPressedCallback;
        private Action<bool> inputDirtyFunc;
        private Action<string> inputStringChangedCallback;

        public bool IsPrivate { get; private set; }
        /// <summary>
        /// Reads the object's own active flag, so an inactive parent does not make this false.
        /// </summary>
        public bool IsOpen => keyboardObj.activeSelf;
        public int CurrentKeyboardId => currentKeyboardId;
        public KeyboardLanguageType KeyboardLanguage { get; private set; }
        public bool ContinueEditAfterEndEdit { get; private set; }
        public bool HasCloseButton { get; private set; }

        /// <summary>
        /// Opens the keyboard at the pose for the caller's id; the callbacks of an earlier opening are dropped.
        /// </summary>
        public void CreateOrReOpenKeyboard(int id, Vector3 pos, Vector3 scale, Vector3 rot, CurrentKeyboardPlace place, bool isPrivate = false,
            Action closeBtnCallback = null, Action<MultiLanguageKeyboardBaseController.KeyType, string> enterKeyCallback = null, Action<bool> inputDirtyFunc = null,
            Transform parent = null, KeyboardLanguageType? keyboardType = null, bool hasCloseButton = true, Action<string> inputStringChangedCallback = null)
        {
            // The new id takes over at once, and a later CloseKeyboard with the previous owner's
            // id does nothing.
            currentKeyboardId = id;
            IsPrivate = isPrivate;
            this.closeBtnCallback = closeBtnCallback;
            keyPressedCallback = enterKeyCallback;
            this.inputDirtyFunc = inputDirtyFunc;
            this.inputStringChangedCallback = inputStringChangedCallback;
            // The field, the edit-after-end flag and the text are cleared on every opening. A
            // caller must register its input field again after each open.
            registeredInputField = null;
            ContinueEditAfterEndEdit = false;
            text = "";

            HasCloseButton = hasCloseButton;
            // When no type is passed, the language chosen at the previous opening stays.
            if (keyboardType.HasValue)
            {
                KeyboardLanguage = keyboardType.Value;
            }
            // Without a parent the keyboard keeps its current parent. Position and rotation below
            // are set in world space, but the scale is local, so it multiplies with the parent's
            // scale.
            if (parent != null)
            {
                keyboardObj.transform.SetParent(parent, false);
            }
            keyboardObj.transform.position = pos;
            keyboardObj.transform.rotation = Quaternion.Euler(rot);
            keyboardObj.transform.localScale = scale;
            keyboardObj.SetActive(true);
        }

        /// <summary>
        /// An id that no longer owns the keyboard is ignored. The callbacks are not cleared; only
        /// the next opening replaces them.
        /// </summary>
        public void CloseKeyboard(int id)
        {
            if (id == currentKeyboardId)
            {
                keyboardObj.SetActive(false);
                currentKeyboardId = -1;
            }
        }

        public void SetPrivate(bool inIsPrivate) => IsPrivate = inIsPrivate;
        public void RegisterInputField(TMP_InputField inInputField) => registeredInputField = inInputField;
        public void SetKeyboardLanguage(KeyboardLanguageType inLanguage) => KeyboardLanguage = inLanguage;
        public void SetInputStringChangedCallback(Action<string> inCallback) => inputStringChangedCallback = inCallback;
        /// <summary>
        /// Replaces the callback given at opening. Passing null makes Output and Enter do nothing.
        /// </summary>
        public void SetKeyPressedCallback(Action<MultiLanguageKeyboardBaseController.KeyType, string> inCallback) => keyPressedCallback = inCallback;
        public void SetContinueEditAfterEndEdit(bool inContinue) => ContinueEditAfterEndEdit = inContinue;

        /// <summary>
        /// The keyboard is drawn over the room; nothing to change where nothing is drawn.
        /// </summary>
        public void SetToForegroundRenderQueue()
        {
        }

        /// <summary>
        /// Clears the field only when the same field is passed, so a late unregister from an older
        /// field does not detach a newer one.
        /// </summary>
        public void UnRegisterInputField(TMP_InputField inInputField)
        {
            if (registeredInputField == inInputField)
            {
                registeredInputField = null;
            }
        }

        public string GetText() => text;

        public void SetText(string inText)
        {
            // SetTextWithoutNotify updates the field without firing its value-changed event. The
            // keyboard's own dirty and text-changed callbacks are invoked by the edit methods
            // instead.
            text = inText ?? "";
            if (registeredInputField != null)
            {
                registeredInputField.SetTextWithoutNotify(text);
            }
        }

        /// <summary>
        /// Goes through SetText first so the field shows the new text, then reports dirty and the
        /// new text. For example, text "ab" plus "c" hands "abc" to the text-changed callback.
        /// </summary>
        public void InputCharacters(string inCharacters)
        {
            SetText(text + inCharacters);
            inputDirtyFunc?.Invoke(true);
            inputStringChangedCallback?.Invoke(text);
        }

        public void DeleteCharacter()
        {
            // On empty text nothing happens and no callback fires. Otherwise one UTF-16 char is
            // dropped, so "abc" becomes "ab".
            if (text.Length > 0)
            {
                SetText(text.Substring(0, text.Length - 1));
                inputDirtyFunc?.Invoke(true);
                inputStringChangedCallback?.Invoke(text);
            }
        }

        public void PressKey(MultiLanguageKeyboardBaseController.KeyType inKeyType)
        {
            // Passes the key type with the current text and leaves the text as it is. The callback
            // decides whether to reset it.
            keyPressedCallback?.Invoke(inKeyType, text);
        }

        public void PressClose()
        {
            // Only invokes the callback and does not hide the keyboard. Hiding is up to the
            // callback, as the spawner's handler shows.
            closeBtnCallback?.Invoke();
        }
    }

    /// <summary>
    /// Opens the app's keyboard in the room in front of this spawner, for the panel that holds it.
    /// </summary>
    public class BaseKeyBoardSpawner : MonoBehaviour
    {
        /// <summary>
        /// Kept apart from the manager's single close slot, so several listeners can attach to one
        /// spawner.
        /// </summary>
        private readonly List<Action> onCloseBtnClickedCallbacks = new List<Action>();

        public void CreateOrReOpenInRoomKeyboard(Transform inParent, CurrentKeyboardPlace inPlace)
        {
            // The instance id is the owner id, so only this spawner's opening matches
            // IsCurrentKeyboardUsed and CloseInRoomKeyboard. The spawner's world pose is used,
            // with 0.0005 on each axis as the local scale.
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.CreateOrReOpenKeyboard(GetInstanceID(), transform.position, Vector3.one * 0.0005f,
                transform.eulerAngles, inPlace, closeBtnCallback: OnCloseBtnClicked, parent: inParent);
        }

        public bool IsCurrentKeyboardUsed()
        {
            // True only while the keyboard is shown and this spawner opened it most recently.
            return ManagerComponent<MultiLanguageKeyboardManager>.Instance.IsOpen && ManagerComponent<MultiLanguageKeyboardManager>.Instance.CurrentKeyboardId == GetInstanceID();
        }

        public void CloseInRoomKeyboard()
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(GetInstanceID());
        }

        public void AddOnCloseBtnClickedCallback(Action inCallback) => onCloseBtnClickedCallbacks.Add(inCallback);
        public void RemoveOnCloseBtnClickedCallback(Action inCallback) => onCloseBtnClickedCallbacks.Remove(inCallback);

        /// <summary>
        /// Closes first, then runs the listeners over a copy of the list. A listener may therefore
        /// remove itself or add another without breaking the loop.
        /// </summary>
        private void OnCloseBtnClicked()
        {
            CloseInRoomKeyboard();
            foreach (Action callback in onCloseBtnClickedCallbacks.ToArray())
            {
                callback();
            }
        }
    }
}
