using System;
using System.Collections.Generic;
using UnityEngine;
using VRMeeting.AI;

namespace VRMeeting.Assistant
{
    public enum AssistantType
    {
        Inworld,
        DeepQ,
        InHouse,
    }

    public enum DeviceModeType
    {
        NONE,
        VRMODE,
        VIEWERMODE,
        ANDROIDMODE,
    }

    /// <summary>
    /// The guide NPC of a scene: which character, which NPC of the profile service, and where it stands.
    /// </summary>
    public class AssistantNpcSettings : MonoBehaviour
    {
        public AssistantManager.NpcCharacterType NpcCharacterType = AssistantManager.NpcCharacterType.ViversePod;
        public string NpcId;
        public Vector3 GuidePosition;
        public Vector3 GuideRotation;
    }

    [Serializable]
    public class InworldVoiceCommandRoomInfo
    {
        public string RoomName;
        public string RoomId;
        public string RoomToken;
        public string Password;
        public string SceneKey;
    }

    /// <summary>
    /// The rooms the voice command can take the user to.
    /// </summary>
    public class RoomDatabase : ScriptableObject
    {
        public List<InworldVoiceCommandRoomInfo> PortalRooms = new List<InworldVoiceCommandRoomInfo>();
    }

    /// <summary>
    /// The assistant's replies waiting to be shown and played, each kind in arrival order.
    /// </summary>
    public class ResponseInfo
    {
        public class QuestionInfo
        {
            public int QuestionId;
            public string QuestionText;
        }

        private readonly Queue<QuestionInfo> questionTexts = new Queue<QuestionInfo>();
        private readonly Queue<string> answerTexts = new Queue<string>();
        private readonly Queue<byte[]> answerAudios = new Queue<byte[]>();

        public bool IsAnyResponseAvailable => questionTexts.Count + answerTexts.Count + answerAudios.Count > 0;

        public void EnqueueQuestionText(int inUId, string inText) => questionTexts.Enqueue(new QuestionInfo { QuestionId = inUId, QuestionText = inText });
        public void EnqueueAnswerText(string inText) => answerTexts.Enqueue(inText);
        public void EnqueueAnswerAudio(byte[] inAudio) => answerAudios.Enqueue(inAudio);

        public int GetQuestionTextResponseCount() => questionTexts.Count;
        public int GetAnswerTextResponseCount() => answerTexts.Count;
        public int GetAnswerAudioResponseCount() => answerAudios.Count;

        public QuestionInfo TryDequeueQuestionText() => questionTexts.Count > 0 ? questionTexts.Dequeue() : null;
        public string TryDequeueAnswerText() => answerTexts.Count > 0 ? answerTexts.Dequeue() : null;
        public byte[] TryDequeueAnswerAudio() => answerAudios.Count > 0 ? answerAudios.Dequeue() : null;

        public void Clear()
        {
            questionTexts.Clear();
            answerTexts.Clear();
            answerAudios.Clear();
        }
    }

    /// <summary>
    /// Plays the voice command assistant's replies.
    /// </summary>
    public class AssistantAudioController : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;

        public void PlayAudioSource(AudioClip inClip, Action inOnFinished)
        {
            audioSource.clip = inClip;
            audioSource.Play();
            if (inOnFinished != null)
            {
                StartCoroutine(WaitForFinished(inOnFinished));
            }
        }

        private System.Collections.IEnumerator WaitForFinished(Action inOnFinished)
        {
            yield return new WaitUntil(() => !audioSource.isPlaying);
            inOnFinished();
        }

        public void StopAudioSource()
        {
            audioSource.Stop();
        }
    }
}

namespace VRMeeting.AI
{
    /// <summary>
    /// An AI solution the assistant talks through: it gets the microphone's audio while a conversation runs and
    /// raises the assistant events with what it hears and answers.
    /// </summary>
    public abstract class IAssistantController : MonoBehaviour
    {
        protected const string TAG = "AssistantController";

        public abstract bool IsInit { get; }
        internal abstract void Init();
        internal abstract void StartConversation(AudioClip mic, int micPos, bool isFirstGetAudio);
        internal abstract void SessionConnect(bool isConnect);
        internal abstract void Clear();
        public abstract void SendTextToAi(string inText);
        public abstract void ClearHistoryList();
        public abstract void ForceDropCurDownloadingData();
    }

    /// <summary>
    /// The NPC profile service's answer.
    /// </summary>
    public class InHouseBasicAvatarData
    {
        public class AvatarData
        {
            public string vrmBinaryDataUrl;
            public string headIconDataUrl;
        }

        public class Data
        {
            public string roleAvatarId;
            public string name;
            /// <summary>
            /// "public" or "custom"
            /// </summary>
            public string roleAvatarType;
            public AvatarData avatarData;
        }

        public Data data;
    }
}
