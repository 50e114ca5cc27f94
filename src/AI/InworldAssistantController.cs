/*
 * Streams microphone audio to the Inworld controller and turns each character reply into the
 * assistant's bus events. Init subscribes to the controller's reply event and OnDestroy
 * unsubscribes. SessionConnect turns sending on or off, and Clear turns it off. Each
 * StartConversation call sends the samples recorded since the previous call as 16-bit bytes; the
 * first call of a conversation only marks where to start. A reply raises, in order, the wait-end,
 * new message, Responding status, question, answer and audio events.
 */
using System;
using Google.Protobuf;
using UnityEngine;
using VRMeeting.Events.Assistant;
using VRMeeting.UI.Event;

namespace VRMeeting.AI
{
    /// <summary>
    /// The Inworld solution: the microphone's audio goes to the Inworld character through its SDK, and the
    /// character's replies come back as text and speech.
    /// </summary>
    public class InworldAssistantController : IAssistantController
    {
        private bool isInit = false;
        private bool isConnected = false;
        private int lastMicPosition = 0;

        public override bool IsInit => isInit;

        private void OnDestroy()
        {
            Inworld.InworldController.Instance.OnCharacterReply -= OnCharacterReply;
        }

        internal override void Init()
        {
            // The reply handler is attached only while isInit is false, so calling Init again does
            // not add a second subscription and double every reply.
            if (!isInit)
            {
                Inworld.InworldController.Instance.OnCharacterReply += OnCharacterReply;
            }
            isInit = true;
        }

        /// <summary>
        /// Sends the audio recorded since the last call.
        /// </summary>
        internal override void StartConversation(AudioClip mic, int micPos, bool isFirstGetAudio)
        {
            if (isFirstGetAudio)
            {
                lastMicPosition = micPos;
                return;
            }
            // The microphone clip is a ring buffer, so adding mic.samples before the modulo keeps
            // the count right when the position wraps: with 16000 samples, last 15000 and micPos
            // 1000, (1000 - 15000 + 16000) % 16000 = 2000.
            int length = (micPos - lastMicPosition + mic.samples) % mic.samples;
            // Returns before lastMicPosition moves.
            if (!isConnected || length == 0)
            {
                return;
            }
            float[] samples = new float[length];
            mic.GetData(samples, lastMicPosition);
            lastMicPosition = micPos;

            // Two bytes per sample, because the converter writes each float as a 16-bit integer.
            byte[] bytes = new byte[length * 2];
            Inworld.WavUtility.ConvertAudioClipDataToInt16ByteArray(samples, length, bytes);
            Inworld.InworldController.Instance.SendAudioData(ByteString.CopyFrom(bytes));
        }

        internal override void SessionConnect(bool isConnect)
        {
            Debug.Log(string.Format("[{0}][Inworld][SessionConnect] isConnect={1}", TAG, isConnect));
            isConnected = isConnect;
        }

        internal override void Clear()
        {
            isConnected = false;
        }

        public override void SendTextToAi(string inText)
        {
            if (!string.IsNullOrEmpty(inText))
            {
                // The waiting state is raised before the text goes out; OnCharacterReply lowers it
                // when the answer arrives.
                CommonComponent.EventBus.TriggerEvent(new WaitResponseStatusEvent(true));
                Inworld.InworldController.Instance.SendText(inText);
            }
        }

        /// <summary>
        /// The character keeps its own memory; nothing is kept here.
        /// </summary>
        public override void ClearHistoryList()
        {
        }

        /// <summary>
        /// Replies come whole from the SDK; nothing is downloading here.
        /// </summary>
        public override void ForceDropCurDownloadingData()
        {
        }

        /// <summary>
        /// A reply ends the wait first, then opens a new message and sets the NPC to Responding, so
        /// the question, answer and audio that follow land in that message.
        /// </summary>
        private void OnCharacterReply(Inworld.InworldReply inReply)
        {
            CommonComponent.EventBus.TriggerEvent(new WaitResponseStatusEvent(false));
            CommonComponent.EventBus.TriggerEvent(new CreateNewMessageEvent());
            CommonComponent.EventBus.TriggerEvent(new SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));
            CommonComponent.EventBus.TriggerEvent(new CreateUserChatTextEvent(inReply.question));
            CommonComponent.EventBus.TriggerEvent(new CreateAiNpcChatTextEvent(inReply.answer));
            CommonComponent.EventBus.TriggerEvent(new SaveAudioResponseEvent(inReply.audio));
        }
    }
}
