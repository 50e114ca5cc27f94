/*
 * Collects the user's speech, or takes typed text, and posts it to the solve endpoint, turning the
 * answer into the assistant's bus events. While the component is enabled, it listens for the local
 * player stopping speaking. Each StartConversation call, when connected, appends the samples
 * recorded since the previous call to spokenAudio. That event then packs them into a mono WAV clip
 * and posts it as base64. SessionConnect, Clear and ClearHistoryList empty the buffer, and
 * InsertAudioData replaces it. A reply is used only when its requestId is still the latest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.Events.Assistant;
using VRMeeting.Events.VoiceChat;
using VRMeeting.UI.Event;

namespace VRMeeting.AI
{
    /// <summary>
    /// The DeepQ solution: what the user said since the last reply goes to the DeepQ service when the user stops
    /// speaking; the service answers the question with text and speech.
    /// </summary>
    public class SolveRelAssistantController : IAssistantController
    {
        [Serializable]
        private class SolveInputData
        {
            public string text;
            public string audio;
            public string language;
        }

        [Serializable]
        private class SolveOutputData
        {
            public string question;
            public string answer;
            public string audio;
        }

        /// <summary>
        /// The sample rate, in samples per second, declared for the question clip built from
        /// spokenAudio.
        /// </summary>
        private const int AUDIO_RATE = 16000;

        private bool isInit = false;
        private bool isConnected = false;
        private int lastMicPosition = 0;
        private List<float> spokenAudio = new List<float>();
        /// <summary>
        /// Only the reply to the latest request is shown; a dropped or older one is ignored.
        /// </summary>
        private int requestId = 0;

        public override bool IsInit => isInit;

        private void OnEnable()
        {
            CommonComponent.EventBus.StartListeningEvent<VoiceChatLocalPlayerStoppedSpeakingEvent>(OnLocalPlayerStoppedSpeaking);
        }

        private void OnDisable()
        {
            CommonComponent.EventBus.StopListeningEvent<VoiceChatLocalPlayerStoppedSpeakingEvent>(OnLocalPlayerStoppedSpeaking);
        }

        internal override void Init()
        {
            isInit = true;
        }

        /// <summary>
        /// Keeps the audio recorded since the last call.
        /// </summary>
        internal override void StartConversation(AudioClip mic, int micPos, bool isFirstGetAudio)
        {
            // The wrap-safe count of new samples, e.g. 16000 samples, last 15900, micPos 100 gives
            // 200.
            int length = (micPos - lastMicPosition + mic.samples) % mic.samples;
            // The first call of a conversation, a disconnected session, or no new samples adds
            // nothing.
            if (!isFirstGetAudio && isConnected && length > 0)
            {
                float[] samples = new float[length];
                mic.GetData(samples, lastMicPosition);
                spokenAudio.AddRange(samples);
            }
            // The position moves on every call, including skipped ones, so audio recorded while
            // skipping is never picked up later.
            lastMicPosition = micPos;
        }

        internal override void SessionConnect(bool isConnect)
        {
            Debug.Log(string.Format("[{0}][SolveRel][SessionConnect] isConnect={1}", TAG, isConnect));
            isConnected = isConnect;
            // Both connecting and disconnecting start from an empty buffer, so speech from an
            // earlier session is never sent.
            spokenAudio.Clear();
        }

        internal override void Clear()
        {
            isConnected = false;
            spokenAudio.Clear();
        }

        /// <summary>
        /// What the user said, in place of what was recorded.
        /// </summary>
        public void InsertAudioData(float[] inAudioFloatData)
        {
            // Replaces rather than appends, so the next stop-speaking event sends exactly this
            // data.
            spokenAudio.Clear();
            spokenAudio.AddRange(inAudioFloatData);
        }

        public override void SendTextToAi(string inText)
        {
            if (!string.IsNullOrEmpty(inText))
            {
                Solve(new SolveInputData { text = inText });
            }
        }

        public override void ClearHistoryList()
        {
            spokenAudio.Clear();
        }

        public override void ForceDropCurDownloadingData()
        {
            // Bumping the counter makes the pending request's captured id stale, so its success
            // handler returns without raising events; the error handler has no such check.
            requestId++;
        }

        private void OnLocalPlayerStoppedSpeaking(VoiceChatLocalPlayerStoppedSpeakingEvent inEvent)
        {
            // A stop with nothing recorded sends no request.
            if (spokenAudio.Count == 0)
            {
                return;
            }
            // The sample count becomes the clip length, in one channel at AUDIO_RATE.
            AudioClip clip = AudioClip.Create("Question", spokenAudio.Count, 1, AUDIO_RATE, false);
            clip.SetData(spokenAudio.ToArray(), 0);
            spokenAudio.Clear();
            // The buffer is emptied before posting, so speech after this point goes into the next
            // question; only the audio field is set here and text stays null.
            Solve(new SolveInputData { audio = Convert.ToBase64String(VRPrototype.VoiceRecognition.Utilities.WaveFile.CreateWAV(clip, 16)) });
        }

        private void Solve(SolveInputData inInput)
        {
            // Text and audio requests both carry the user's preferred language from personal
            // settings.
            inInput.language = VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.preferedLanguage;
            // Pre-increment gives the first request id 1; each callback keeps its own copy to
            // compare with the field later.
            int tempRequestId = ++requestId;
            CommonComponent.EventBus.TriggerEvent(new WaitResponseStatusEvent(true));
            new VrMeetingWebServiceHelper().PostRequest("/api/deepq/solve", inInput,
                (string inStr) =>
                {
                    // If requests 1 and 2 are both pending, the reply to 1 arrives while requestId
                    // is 2 and is dropped; only the reply to 2 clears the waiting state.
                    if (tempRequestId != requestId)
                    {
                        return;
                    }
                    // JsonUtility fills SolveOutputData's fields by matching names in the response
                    // JSON.
                    SolveOutputData output = JsonUtility.FromJson<SolveOutputData>(inStr);
                    CommonComponent.EventBus.TriggerEvent(new WaitResponseStatusEvent(false));
                    CommonComponent.EventBus.TriggerEvent(new CreateNewMessageEvent());
                    CommonComponent.EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));
                    CommonComponent.EventBus.TriggerEvent(new CreateUserChatTextEvent(output.question));
                    CommonComponent.EventBus.TriggerEvent(new CreateAiNpcChatTextEvent(output.answer));
                    // The speech arrives base64-encoded and is passed on as raw bytes.
                    CommonComponent.EventBus.TriggerEvent(new SaveAudioResponseEvent(Convert.FromBase64String(output.audio)));
                },
                (string inErr) =>
                {
                    // A failed request still ends the waiting state before reporting the error, so
                    // the UI does not stay waiting.
                    CommonComponent.EventBus.TriggerEvent(new WaitResponseStatusEvent(false));
                    CommonComponent.EventBus.TriggerEvent(new ErrorResponseEvent());
                });
        }
    }
}
