using System;
using System.Collections;
using System.Collections.Generic;
using CommonComponent;
using CommonComponent.MicrophoneRecording;
using UnityEngine;
using VRMeeting;
using VRMeeting.Events.SpeechToText;
using VRPrototype.VoiceRecognition.Definitions;
using VRPrototype.VoiceRecognition.Utilities;

namespace VRPrototype.VoiceRecognition.SpeechToTextService
{
    [Serializable]
    public class SpeechToTextAlternative
    {
        public string text;
    }

    [Serializable]
    public class SpeechToTextRecognizeResult
    {
        /// <summary>
        /// True when the speaker finished the sentence.
        /// </summary>
        public bool final;
        public SpeechToTextAlternative[] alternatives;
    }

    public enum SpeechToTextHandlerProcessingStatus
    {
        Recognizing,
        RecognizingFinalAndSuccess,
        RecognizingFailed,
    }

    public class SpeechToTextHandlerProcessingResponse
    {
        public SpeechToTextHandlerProcessingStatus reason;
    }

    /// <summary>
    /// Streams what the microphone records to the speech-to-text service while asked to
    /// (LocalStartSpeechToTextEventEx until LocalStopSpeechToTextEvent) and reports what it recognizes.
    /// </summary>
    public class SpeechToTextClient : MonoBehaviour
    {
        [Serializable]
        private class RecognizeInputData
        {
            public string languageCode;
            public string audio;
        }

        /// <summary>
        /// Seconds between sends, so about four requests a second while audio keeps arriving.
        /// </summary>
        private const float SEND_INTERVAL = 0.25f;

        private Coroutine recognizeCoroutine;

        private void OnEnable()
        {
            EventBus.StartListeningEvent<LocalStartSpeechToTextEventEx>(OnLocalStartSpeechToText);
            EventBus.StartListeningEvent<LocalStopSpeechToTextEvent>(OnLocalStopSpeechToText);
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<LocalStartSpeechToTextEventEx>(OnLocalStartSpeechToText);
            EventBus.StopListeningEvent<LocalStopSpeechToTextEvent>(OnLocalStopSpeechToText);
        }

        private void OnLocalStartSpeechToText(LocalStartSpeechToTextEventEx inEvent)
        {
            // Stops a running recognition first, so at most one loop posts audio.
            OnLocalStopSpeechToText(null);
            recognizeCoroutine = StartCoroutine(Recognize(inEvent));
        }

        private void OnLocalStopSpeechToText(LocalStopSpeechToTextEvent inEvent)
        {
            if (recognizeCoroutine != null)
            {
                StopCoroutine(recognizeCoroutine);
                recognizeCoroutine = null;
            }
        }

        /// <summary>
        /// Sends the audio of the sentence being spoken, from where the recording stood at the start; once the service
        /// answers a final result, the next sentence starts.
        /// </summary>
        private IEnumerator Recognize(LocalStartSpeechToTextEventEx inEvent)
        {
            AudioClip mic = MicrophoneRecordingManager.GetRecordedClip();
            int lastPosition = MicrophoneRecordingManager.GetWritingPositionInSamples();
            List<float> sentence = new List<float>();
            while (true)
            {
                // WaitForSeconds uses scaled time, so with Time.timeScale at 0 no audio is sent.
                yield return new WaitForSeconds(SEND_INTERVAL);
                int position = MicrophoneRecordingManager.GetWritingPositionInSamples();
                // Nothing was recorded since the last pass, so no request is made.
                if (position == lastPosition)
                {
                    continue;
                }
                // The modulo handles the wrap of the looping clip: with 1000 samples, going from
                // 900 to 100 gives (100-900+1000)%1000 = 200.
                float[] samples = new float[(position - lastPosition + mic.samples) % mic.samples];
                mic.GetData(samples, lastPosition);
                lastPosition = position;
                // The sentence grows until a final result, and each request sends all of it, not
                // only the new samples.
                sentence.AddRange(samples);

                AudioClip sentenceClip = AudioClip.Create("Sentence", sentence.Count, 1, mic.frequency, false);
                sentenceClip.SetData(sentence.ToArray(), 0);
                RecognizeInputData input = new RecognizeInputData();
                input.languageCode = inEvent.languageCode.ToString();
                input.audio = Convert.ToBase64String(WaveFile.CreateWAV(sentenceClip, 16));
                new VrMeetingWebServiceHelper().PostRequest("/api/speech-to-text", input, (string inStr) =>
                {
                    SpeechToTextRecognizeResult result = JsonUtility.FromJson<SpeechToTextRecognizeResult>(inStr);
                    // A result with no alternatives is ignored and the sentence is kept.
                    if (result.alternatives.Length == 0)
                    {
                        return;
                    }
                    // onRecognize gets interim results as well as final ones.
                    inEvent.onRecognize?.Invoke(result);
                    if (result.final)
                    {
                        sentence.Clear();
                        inEvent.onProcessingNotify?.Invoke(new SpeechToTextHandlerProcessingResponse { reason = SpeechToTextHandlerProcessingStatus.RecognizingFinalAndSuccess });
                    }
                }, (string inErr) => inEvent.onProcessingNotify?.Invoke(new SpeechToTextHandlerProcessingResponse { reason = SpeechToTextHandlerProcessingStatus.RecognizingFailed }));
            }
        }
    }
}
