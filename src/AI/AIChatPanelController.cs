/*
 * Runs a chat panel that sends typed questions to an NPC chat service and shows each question and
 * answer as a list item while playing the spoken reply. Awake fixes the endpoint and NPC id, and
 * Start finds the avatar's AudioSource and sends a first request. OnSubmitClick copies the input
 * into mQuestion and starts SendChatRequest, which sends the question with the rolling
 * mHistoryList and appends the returned pair. OpenKeyboard attaches an on-screen keyboard whose
 * callbacks either submit or feed text into the input field, depending on whether VR mode is off.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Bunny83.SimpleJSON;
using System;
using System.Text;
using VRAvatar.Npc;
using VRMeeting.Events.SyncMenu;
using VRMeeting.Events.HostControl;
using TMPro;
using VRMeeting;
using CommonComponent;
using VRMeeting.Menu;

namespace VRMeeting.AI
{
public class AIChatPanelController : MonoBehaviour
{
    [SerializeField] TMP_InputField _inputField;
    [SerializeField] ScrollRect _scrollRect;
    [SerializeField] GameObject _contentListView;
    [SerializeField] GameObject _aiChatItem;
    [SerializeField] AudioSource _audioSource;

    /// <summary>
    /// Default endpoint; Awake may replace it with the stage host before passing it through
    /// ToServerUrl.
    /// </summary>
    private string apiUrl = "https://persona.example/api/ai-npc/v1/chat/completions";
    private string mQuestion = "";
    void Awake()
    {
        if (PDSSettingsUtils.ForceStageServerLocationConfig)
        {
            apiUrl = "https://persona-stage.example/api/ai-npc/v1/chat/completions";
        }
        apiUrl = VrMeetingWebServiceHelper.ToServerUrl(apiUrl);
        // When no assistant setting exists, currentNpcId stays null and is serialized as null in
        // every request.
        if(AssistantManager.instance.CurrentAssistantNpcSetting != null)
        {
            currentNpcId = AssistantManager.instance.CurrentAssistantNpcSetting.NpcId;
            Debug.Log("[AIChatPanelController][Awake] Npc ID: " + currentNpcId);
        }

    }
    void Start()
    {
        // Replaces the serialized _audioSource whenever a root object named "VRM" carries an
        // NpcAvatarController. If none matches, the inspector value is kept.
        foreach (var rootGameObject in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (rootGameObject.name == "VRM")
            {
                NpcAvatarController npcController = rootGameObject.GetComponent<NpcAvatarController>();
                if(npcController != null)
                {
                    _audioSource = npcController.GetComponent<AudioSource>();
                }
            }
        }
        _inputField.onSubmit.AddListener(OnSubmit);

        // Clears any chat items left in the list so the history shown starts empty.
        foreach (Transform child in _contentListView.transform)
        {
            Destroy(child.gameObject);
        }

        // A single space passes the empty check in OnSubmitClick, so the panel sends a request as
        // soon as it starts.
        _inputField.text = " ";
        OnSubmitClick();
    }

    /// <summary>
    /// Started after a chat item is added, so the scroll runs once the layout includes the new
    /// item.
    /// </summary>
    private IEnumerator ScrollToBottomNextFrame()
    {
        yield return null; // Wait for layout update
        _scrollRect.verticalNormalizedPosition = 0f; // 0 = bottom
    }

    void OnSubmit(string text)
    {
        OnSubmitClick();
    }

    public void OnCloseBtnClick()
    {
        EventBus.TriggerEvent<AIChatPanelCloseEvent>(new AIChatPanelCloseEvent());
        EventBus.TriggerEvent(new VRMeeting.Events.SyncMenu.PDSClosePanelEvent(PDSClosePanelEvent.PanelType.HostControlPanel));

        // Both close events are raised before the panel is destroyed. Any request still running
        // stops with it.
        Destroy(this.gameObject);
    }


    public void OnSubmitClick()
    {

        // The "waiting..." placeholder counts as empty, so submitting again while a request is
        // in flight sends nothing.
        if (string.IsNullOrEmpty(_inputField.text) || _inputField.text == "waiting...")
        {
            return;
        }
        Debug.Log("OnSubmitClick _inputData.text=" + _inputField.text);
        mQuestion = _inputField.text;
        _inputField.text = "waiting...";
        // A new question typed over the placeholder is still sent while a request is in flight,
        // so replies can arrive and be listed out of order.
        StartCoroutine(SendChatRequest());
    }

    private IEnumerator SendChatRequest()
    {
        // Copied into a local because a later submit may overwrite mQuestion before this request
        // finishes.
        var question = mQuestion;
        // Trimming runs before the payload is built, so at most 20 history entries are sent. For
        // example, 22 entries after the last reply become 20 by dropping the two oldest.
        TrimHistoryList();
        var GPTRequestData = new 
        {
            npcId = currentNpcId,
            inputData = new {
                text = question,
                inputType = "text/plain"
            },
            history = mHistoryList.ToArray(),
            audioConfig = new
            {
                languageCode = VRMeetingDataManager.instance ? VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.preferedLanguage : "en-US",
                outputFormat = "audio/wav"
            }
        };
        string json = JsonConvert.SerializeObject(GPTRequestData, Formatting.Indented);

        using (UnityWebRequest req = new UnityWebRequest(apiUrl, "POST"))
        {
            if (!string.IsNullOrEmpty(json))
            {
                byte[] jsonToSend = new UTF8Encoding().GetBytes(json);
                req.uploadHandler = new UploadHandlerRaw(jsonToSend);
                req.downloadHandler = new DownloadHandlerBuffer();

                req.SetRequestHeader("Content-Type", "application/json");
                req.SetRequestHeader("accept", "application/json");
                var access_token = SocialManager.instance.GetAccessToken();
                // The access token travels in a custom AuthKey header, not in Authorization.
                req.SetRequestHeader("AuthKey", access_token);
                if (PDSSettingsUtils.ForceStageServerLocationConfig)
                {
                    req.SetRequestHeader("User-Agent", "VRSDET");
                }
                yield return req.SendWebRequest();

                if (req.result == UnityWebRequest.Result.Success)
                {
                    var jsonResult = JSON.Parse(req.downloadHandler.text);
                    // The question and answer are the last two entries of the returned history.
                    // With 4 entries, items 2 and 3 are read, and the server's copy of the
                    // question replaces the local one.
                    int index = jsonResult["data"]["history"].AsArray.Count;
                    question = jsonResult["data"]["history"][index - 2]["content"].Value;
                    var answer = jsonResult["data"]["history"][index - 1]["content"].Value;

                    // The reply audio is base64 text. It is decoded to WAV bytes and parsed into a
                    // clip, which plays once on the NPC's AudioSource if one was found.
                    byte[] audioBytes = Convert.FromBase64String(jsonResult["data"]["chatOutput"]["outputData"].Value);
                    AudioClip clip = VRPrototype.VoiceRecognition.Utilities.WaveFile.ParseWAV("chatAudio", audioBytes);
                    if (_audioSource!=null)
                    {
                        _audioSource.clip = clip;
                        _audioSource.loop = false;
                        _audioSource.Play();
                    }

                    // Pairs are stored as anonymous objects with content and role, so they
                    // serialize straight into the history array of the next request.
                    mHistoryList.Add(new { content = question, role = "user" });
                    mHistoryList.Add(new { content = answer, role = "assistant" });

                    Debug.Log($"Q:{question} A:{answer} _inputData={mQuestion}");

                    GameObject newChatItem = Instantiate(_aiChatItem, _contentListView.transform);
                    var chatItemController = newChatItem.GetComponent<AIChatItemController>();
                    chatItemController.SetText(question, answer);

                    StartCoroutine(ScrollToBottomNextFrame());
                }
                else
                {
                    Debug.LogError("Error: " + req.error);
                }
                // Runs after both success and failure. It removes the "waiting..." placeholder so
                // submitting works again, and it also wipes any text typed while the request was
                // pending.
                _inputField.text = "";
            }
        }
    }


    public void OnInputEditBoxClick()
    {
        OpenKeyboard();
    }

    private void OpenKeyboard()
    {
        var headLocalTransform = VRSystem.instance.HmdManager.CameraHeadObj.transform;

        // Places the keyboard 0.65 units along the head's forward direction and 0.55 units below.
        var targetPosition = headLocalTransform.position + (headLocalTransform.forward * 0.65f + new Vector3(0, -0.55f, 0));
        // Tilted 50 degrees down from the head pitch, with the head's yaw and roll.
        var targetRotation = new Vector3(headLocalTransform.rotation.eulerAngles.x + 50f, headLocalTransform.rotation.eulerAngles.y, headLocalTransform.rotation.eulerAngles.z);

        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetPrivate(false);
        // Outside VR, the keyboard writes directly into the registered input field and Enter
        // submits. In VR, typed text is copied in through OnKeyboardInputChange, and the OUTPUT
        // key only closes the keyboard.
        if (VRSystem.instance.IsNonVRMode)
        {
            //room
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.CreateOrReOpenKeyboard(
                gameObject.GetInstanceID(), targetPosition, Vector3.one * 0.0005f, targetRotation, CurrentKeyboardPlace.Room,
                closeBtnCallback: OnKeyboardCloseBtnClicked, enterKeyCallback: OnViewerCanvasEnterKeyPressed,
                inputDirtyFunc: null,
                keyboardType: null,
                hasCloseButton: false,
                inputStringChangedCallback: null);

            ManagerComponent<MultiLanguageKeyboardManager>.Instance.RegisterInputField(_inputField);
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetKeyboardLanguage(KeyboardLanguageType.TARGET_INPUTFIELD);
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetInputStringChangedCallback(OnViewerKeyboardInputChange);
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetContinueEditAfterEndEdit(true);
        }
        else
        {
            //panel
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.CreateOrReOpenKeyboard(
                gameObject.GetInstanceID(), targetPosition, Vector3.one * 0.0005f, targetRotation, CurrentKeyboardPlace.Room,
                closeBtnCallback: OnKeyboardCloseBtnClicked, enterKeyCallback: OnEnterKeyPressed,
                inputDirtyFunc: OnInputDirty,
                keyboardType: null,
                hasCloseButton: false,
                inputStringChangedCallback: null);
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetInputStringChangedCallback(OnKeyboardInputChange);
        }

        // Clears the keyboard's buffer on every open.
        ManagerComponent<MultiLanguageKeyboardManager>.Instance.SetText("");
    }

    private void OnKeyboardCloseBtnClicked()
    {
        // Uses the same instance id the keyboard was opened with. Unregistering matters only
        // outside VR, where the field was registered.
        ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(this.gameObject.GetInstanceID());
        ManagerComponent<MultiLanguageKeyboardManager>.Instance.UnRegisterInputField(_inputField);
    }

    private void OnViewerCanvasEnterKeyPressed(MultiLanguageKeyboardBaseController.KeyType keyType, string enterString)
    {
        if (keyType == MultiLanguageKeyboardBaseController.KeyType.ENTER)
        {
            Debug.Log("ENTER");
            // Only the ENTER key type submits. Other key types reaching this callback are ignored.
            OnSubmitClick();
        }
    }

    private void OnViewerKeyboardInputChange(string inStr)
    {
        Debug.Log("OnViewerKeyboardInputChange Text:" + inStr);
    }


    void OnEnterKeyPressed(MultiLanguageKeyboardBaseController.KeyType keyType, string enterString)
    {
        if (MultiLanguageKeyboardBaseController.KeyType.OUTPUT == keyType)
        {
            ManagerComponent<MultiLanguageKeyboardManager>.Instance.CloseKeyboard(this.gameObject.GetInstanceID());
        }
    }
    void OnKeyboardInputChange(string inStr)
    {
        Debug.Log("OnKeyboardInputChange Text:" + inStr);
        // Overwrites the whole field with the keyboard's string, including the "waiting..."
        // placeholder while a request is pending.
        _inputField.text = inStr;
    }

    private void OnInputDirty(bool isDirty)
    {
    }

    /// <summary>
    /// Removes from the front, so the oldest entries go first and question/answer pairs stay
    /// aligned because entries are only ever added in pairs.
    /// </summary>
    void TrimHistoryList()
    {
        while (mHistoryList.Count > 20)
        {
            mHistoryList.RemoveAt(0);
        }
    }

    List<object> mHistoryList = new List<object>();
    private string currentNpcId;
}
}
