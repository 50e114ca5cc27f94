using System;
using System.Collections;
using System.IO;
using CommonComponent;
using UnityEngine;
using UnityEngine.Networking;
using VRAvatar.AvatarCreator;
using VRMeeting.Events.UI;
using VRMeeting.Npc.Event;

namespace VRAvatar.AvatarCreator
{
    /// <summary>
    /// A loaded avatar. Its model is a blank placeholder: no model loader exists in this part.
    /// </summary>
    public class AvatarBase : MonoBehaviour
    {
        /// <summary>
        /// The size of the model file it was built from; 0 for a built-in one.
        /// </summary>
        public int ModelDataLength;
    }
}

namespace VRAvatar.Npc
{
    /// <summary>
    /// An NPC avatar whose voice plays on its audio source.
    /// </summary>
    public class NpcAvatarController : MonoBehaviour
    {
        public AudioSource AudioSource => GetComponent<AudioSource>();
    }
}

namespace VRMeeting.Npc
{
    /// <summary>
    /// Makes the guide NPC speak the assistant's replies, and stops it.
    /// </summary>
    public class VRMeetingNpcController : MonoBehaviour
    {
        private void OnEnable()
        {
            EventBus.StartListeningEvent<NpcReceiveAudioClipEvent>(OnNpcReceiveAudioClipEvent);
            EventBus.StartListeningEvent<NpcResetToStartEvent>(OnNpcResetToStartEvent);
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<NpcReceiveAudioClipEvent>(OnNpcReceiveAudioClipEvent);
            EventBus.StopListeningEvent<NpcResetToStartEvent>(OnNpcResetToStartEvent);
        }

        private void OnNpcReceiveAudioClipEvent(NpcReceiveAudioClipEvent inEvent)
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.clip = inEvent.audioClip;
            audioSource.Play();
        }

        private void OnNpcResetToStartEvent(NpcResetToStartEvent inEvent)
        {
            GetComponent<AudioSource>().Stop();
        }
    }
}

namespace VRMeeting
{
    /// <summary>
    /// Builds NPC avatars: from a downloaded model file, or one of the built-in characters.
    /// </summary>
    public class VRMeetingAvatarCreatorManager : MonoBehaviour
    {
        public static VRMeetingAvatarCreatorManager instance;

        [SerializeField] private GameObject npcAvatarPrefab;
        [SerializeField] private int builtInAvatarCount = 5;

        private void Awake()
        {
            instance = this;
        }

        public void GenerateNpcAvatarByByteArray(byte[] inModelData, Vector3 inPosition, Vector3 inRotation, Action<AvatarBase> inOnSucceed, Action<string> inOnFailed)
        {
            if (inModelData == null || inModelData.Length == 0)
            {
                inOnFailed?.Invoke("The model data is empty");
                return;
            }
            // A loaded VRM model's root is named "VRM".
            inOnSucceed?.Invoke(CreateAvatar("VRM", inModelData.Length, inPosition, inRotation));
        }

        public void GenerateNpcAvatarByBuiltInFile(int inIndex, Vector3 inPosition, Vector3 inRotation, Action<AvatarBase> inOnSucceed, Action<string> inOnFailed)
        {
            if (inIndex < 0 || inIndex >= builtInAvatarCount)
            {
                inOnFailed?.Invoke("No built-in avatar " + inIndex);
                return;
            }
            inOnSucceed?.Invoke(CreateAvatar("BuiltInNpcAvatar" + inIndex, 0, inPosition, inRotation));
        }

        private AvatarBase CreateAvatar(string inName, int inModelDataLength, Vector3 inPosition, Vector3 inRotation)
        {
            GameObject avatar = Instantiate(npcAvatarPrefab, inPosition, Quaternion.Euler(inRotation));
            avatar.name = inName;
            AvatarBase avatarBase = avatar.GetComponent<AvatarBase>();
            avatarBase.ModelDataLength = inModelDataLength;
            return avatarBase;
        }
    }

    /// <summary>
    /// Downloads pictures to local files.
    /// </summary>
    public class VRMeetingDownloadImgManager : ManagerComponent<VRMeetingDownloadImgManager>
    {
        /// <summary>
        /// Saves the picture at the event's landing path and calls back with its bytes and file name; a failure is
        /// reported to inOnFailed.
        /// </summary>
        public void DownloadImgFromUrl(string inUrl, FileOpUiEvents.DownloadFileBtnClickEvent inFileInfo, Action<string> inOnFailed, Action<byte[], string> inOnSucceed)
        {
            StartCoroutine(DownloadImg(inUrl, inFileInfo, inOnFailed, inOnSucceed));
        }

        private IEnumerator DownloadImg(string inUrl, FileOpUiEvents.DownloadFileBtnClickEvent inFileInfo, Action<string> inOnFailed, Action<byte[], string> inOnSucceed)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(inUrl))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[VRMeetingDownloadImgManager][DownloadImgFromUrl] " + request.error);
                    inOnFailed?.Invoke(request.error);
                    yield break;
                }
                File.WriteAllBytes(inFileInfo.landingPath, request.downloadHandler.data);
                inOnSucceed?.Invoke(request.downloadHandler.data, inFileInfo.filename);
            }
        }
    }

    /// <summary>
    /// Puts menus in front of the user.
    /// </summary>
    public class VRMeetingFrontMenuManager : MonoBehaviour
    {
        public static VRMeetingFrontMenuManager instance;

        [SerializeField] private float distance = 1f;

        private void Awake()
        {
            instance = this;
        }

        public void MoveInFrontOfPlayerWithDelay(Transform inMenu, float inDelay)
        {
            StartCoroutine(MoveInFrontOfPlayer(inMenu, inDelay));
        }

        /// <summary>
        /// After the delay the menu stands at the distance along the user's gaze (kept level) and faces the user.
        /// </summary>
        private IEnumerator MoveInFrontOfPlayer(Transform inMenu, float inDelay)
        {
            yield return new WaitForSeconds(inDelay);
            Transform head = VRSystem.instance.HmdManager.CameraHeadObj.transform;
            Vector3 forward = new Vector3(head.forward.x, 0, head.forward.z).normalized;
            inMenu.position = head.position + forward * distance;
            inMenu.rotation = Quaternion.LookRotation(forward);
        }
    }

    /// <summary>
    /// The room's voice chat for the local player.
    /// </summary>
    public class VRMeetingVoiceChatManager : MonoBehaviour
    {
        public bool IsLocalPlayerMuted { get; private set; }

        public void MuteLocalPlayer(bool inMute)
        {
            IsLocalPlayerMuted = inMute;
        }
    }
}
