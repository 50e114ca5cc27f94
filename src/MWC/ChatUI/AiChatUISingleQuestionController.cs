using System.Collections;
using System.Collections.Generic;
using System.IO;
using CommonComponent;
using Google.Protobuf;
using UnityEngine;
using VRMeeting.Events.VoiceChat;
using VRMeeting.Menu.InteractionMenu;
using VRPrototype.VoiceRecognition.Utilities;
using Debug = UnityEngine.Debug;

namespace VRMeeting.MWC.ChatUI
{
    public class DisableAiChatDefaultQForAWhileEvent
        {
        }

        public class InformNextReturnContentNeedsTranslateEvent
        {
            public readonly string langCode;

            public InformNextReturnContentNeedsTranslateEvent(string langCode)
            {
                this.langCode = langCode;
            }
        }

    public class AiChatUISingleQuestionController : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI[] questionTexts;

        [SerializeField] private InteractButton button;

        private AiQuestionData data;
        private AudioClip audioClipFromWav;

        private Coroutine sendAudioSmoothlyCoroutine;
        private Coroutine disableBtnForAWhileCoroutine;

        private void OnEnable()
        {
            EventBus.StartListeningEvent<DisableAiChatDefaultQForAWhileEvent>(OnDisableAiChatDefaultQForAWhileEvent);
            // Hiding the object ends a running disable window before it enables the button again,
            // so the window starts again when the object is shown.
            if (disableBtnForAWhileCoroutine != null)
            {
                disableBtnForAWhileCoroutine = StartCoroutine(DisableBtnForAWhile());
            }
        }
        private void OnDisable()
        {
            EventBus.StopListeningEvent<DisableAiChatDefaultQForAWhileEvent>(OnDisableAiChatDefaultQForAWhileEvent);
        }

        private void OnDestroy()
        {
            if (disableBtnForAWhileCoroutine != null)
            {
                StopCoroutine(disableBtnForAWhileCoroutine);
                disableBtnForAWhileCoroutine = null;
            }
        }
        public void SetupData(AiQuestionData inData)
        {
            Debug.Log("[AiChatUISingleQuestionController][SetupData][Enter]");
            data = inData;
            if (data == null)
            {
                return;
            }

            for (int i = 0; i < questionTexts.Length; i++)
            {
                questionTexts[i].text = data.questText;
            }

            Debug.Log("[AiChatUISingleQuestionController][SetupData][Leave]");
        }

        public void OnPressUp()
        {
            Debug.Log("[AiChatUISingleQuestionController][OnPressUp][Enter]");

            LoadWavFileToAudioClip();
            if (null != audioClipFromWav && null != AI.AssistantManager.instance.GetCurrentAssistantController())
            {
                Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Send audio data to inworld");

                if (AI.AssistantManager.instance.GetCurrentAssistantController() is AI.InworldAssistantController)
                {
                    ByteString dataByteString = ConvertAudioClipToByteString();
                    Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Data size : " + dataByteString.Length);

                    const int chunkSize = 102400; //Under inworld limit
                    if (dataByteString.Length > chunkSize)
                    {
                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Data is too big, need to send them seperately");
                        if (sendAudioSmoothlyCoroutine != null)
                        {
                            StopCoroutine(sendAudioSmoothlyCoroutine);
                            sendAudioSmoothlyCoroutine = null;
                        }
                        sendAudioSmoothlyCoroutine = StartCoroutine(SendAudioSmoothlyCoroutine(dataByteString, chunkSize));
                    }
                    else
                    {
                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Try to send audia data via Inworld");
                        Inworld.InworldController.Instance.SendAudioData(dataByteString);
                    }

                    EventBus.TriggerEvent(new DisableAiChatDefaultQForAWhileEvent());

                    if (data.returnNeedsTranslate)
                    {
                        EventBus.TriggerEvent(new InformNextReturnContentNeedsTranslateEvent(data.translateLangCode));
                    }
                }
                else if (AI.AssistantManager.instance.GetCurrentAssistantController() is AI.SolveRelAssistantController)
                {
                    AI.SolveRelAssistantController solveRelSoutionController = AI.AssistantManager.instance.GetCurrentAssistantController() as AI.SolveRelAssistantController;

                    if (null != solveRelSoutionController)
                    {
                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Try to send audio data via SolveRel");
                        float[] dataFromAudioClip = new float[audioClipFromWav.samples * audioClipFromWav.channels];
                        audioClipFromWav.GetData(dataFromAudioClip, 0);

                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] The audio float size : " + dataFromAudioClip.Length);
                        solveRelSoutionController.InsertAudioData(dataFromAudioClip);

                        EventBus.TriggerEvent(new VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerStoppedSpeakingEvent(100));
                        EventBus.TriggerEvent(new DisableAiChatDefaultQForAWhileEvent());

                        if (data.returnNeedsTranslate)
                        {
                            EventBus.TriggerEvent(new InformNextReturnContentNeedsTranslateEvent(data.translateLangCode));
                        }
                    }
                }
                else if (AI.AssistantManager.instance.GetCurrentAssistantController() is AI.InHouseAssistantController)
                {
                    AI.InHouseAssistantController inHouseSuoutionController = AI.AssistantManager.instance.GetCurrentAssistantController() as AI.InHouseAssistantController;

                    if (null != inHouseSuoutionController)
                    {
                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] Try to send audio data via InHouseAssistantController");
                        float[] dataFromAudioClip = new float[audioClipFromWav.samples * audioClipFromWav.channels];
                        audioClipFromWav.GetData(dataFromAudioClip, 0);

                        Debug.Log("[AiChatUISingleQuestionController][OnPressUp] The audio float size : " + dataFromAudioClip.Length);
                        inHouseSuoutionController.InsertAudioData(dataFromAudioClip);

                        EventBus.TriggerEvent(new VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerStoppedSpeakingEvent(100));
                        EventBus.TriggerEvent(new DisableAiChatDefaultQForAWhileEvent());

                        if (data.returnNeedsTranslate)
                        {
                            EventBus.TriggerEvent(new InformNextReturnContentNeedsTranslateEvent(data.translateLangCode));
                        }
                    }
                }
                else
                {
                    Debug.LogError("[AiChatUISingleQuestionController][OnPressUp] Unknown AI solution");
                }

            }
            else
            {
                Debug.LogError("[AiChatUISingleQuestionController][OnPressUp] No wav file loaded to AudioClip");
            }

            Debug.Log("[AiChatUISingleQuestionController][OnPressUp][Leave]");
        }

        IEnumerator SendAudioSmoothlyCoroutine(ByteString inByteString, int inChunkSize)
        {
            WaitForSeconds tempTime = new WaitForSeconds(0.5f);

            int outChunkSize = inChunkSize / 2;
            List<ByteString> splitedByteArrays = VRMeeting.AI.Utils.ByteStringSplitter.SplitByteString(inByteString, outChunkSize);
            foreach (ByteString splitedByteStrings in splitedByteArrays)
            {
                Debug.Log("[AiChatUISingleQuestionController][SendAudioSmoothlyCoroutine] Try to send chunk size : " + splitedByteStrings.Length);
                Inworld.InworldController.Instance.SendAudioData(splitedByteStrings);
                yield return tempTime;
            }
        }
        void LoadWavFileToAudioClip()
        {
            Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip][Enter]");
            string filePath = "";
#if UNITY_ANDROID && !UNITY_EDITOR
                filePath = "jar:file://" + Application.dataPath + "!/assets/Data/StreamingAssets/" + data.questWavFilename;
                Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] Load file path : " + filePath);
                WWW www = new WWW(filePath);
                Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] downloading ...");
                while (!www.isDone) {}
                Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] download completed!");
                byte[] bytes = www.bytes;
                audioClipFromWav = WaveFile.ParseWAV(Path.GetFileNameWithoutExtension(data.questWavFilename), bytes);
                Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] Loaded audio length :" + audioClipFromWav.length);
#else
            filePath = Application.dataPath + "/Resources/Data/StreamingAssets/" + data.questWavFilename;
            Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] Load wav file : " + filePath);
            if (File.Exists(filePath))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                audioClipFromWav = WaveFile.ParseWAV(Path.GetFileNameWithoutExtension(data.questWavFilename), bytes);
                Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] Loaded audio length :" + audioClipFromWav.length);
            }
            else
            {
                Debug.LogError("[AiChatUISingleQuestionController][LoadWavFileToAudioClip] File : " + filePath + " not found");
            }
#endif

            Debug.Log("[AiChatUISingleQuestionController][LoadWavFileToAudioClip][Leave]");
        }

        ByteString ConvertAudioClipToByteString()
        {
            Debug.Log("[AiChatUISingleQuestionController][ConvertAudioClipToByteString][Enter]");

            int bytesPerSample = 2;
            int samplingRate = 1;
            float[] dataFromAudioClip = new float[audioClipFromWav.samples * audioClipFromWav.channels];
            audioClipFromWav.GetData(dataFromAudioClip, 0);

            byte[] bytes = new byte[dataFromAudioClip.Length * bytesPerSample];

            try
            {
                Inworld.WavUtility.ConvertAudioClipDataToInt16ByteArray(dataFromAudioClip,
                                                                dataFromAudioClip.Length,
                                                                bytes);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[AiChatUISingleQuestionController][ConvertAudioClipToByteString] Exception: " + e.Message);
            }

            Debug.Log("[AiChatUISingleQuestionController][ConvertAudioClipToByteString][Leave]");

            return Google.Protobuf.ByteString.CopyFrom(bytes, 0, dataFromAudioClip.Length * samplingRate * bytesPerSample);
        }

        void OnDisableAiChatDefaultQForAWhileEvent(DisableAiChatDefaultQForAWhileEvent inEvent)
        {
            if(disableBtnForAWhileCoroutine != null)
            {
                StopCoroutine(disableBtnForAWhileCoroutine);
                disableBtnForAWhileCoroutine = null;
            }

            disableBtnForAWhileCoroutine = StartCoroutine(DisableBtnForAWhile());
        }

        IEnumerator DisableBtnForAWhile()
        {
            if (null != button)
            {
                button.SetBtnEnable(false);
            }

            yield return new WaitForSeconds(3.0f);
            if (null != button)
            {
                button.SetBtnEnable(true);
            }
            disableBtnForAWhileCoroutine = null;
        }
    }
}
