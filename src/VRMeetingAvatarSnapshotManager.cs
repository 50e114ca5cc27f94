/*
 * Fetches a user's avatar snapshot over HTTP in a coroutine running on this component and returns
 * the result through callbacks. The URL is built from the server base and the escaped avatar key.
 * The response bytes are decoded into a texture, and a success also reports the gender index of
 * the avatar data in use and whether a preset avatar is active.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using VRMeeting.Users;

namespace VRMeeting
{
    /// <summary>
    /// Downloads the snapshot picture of a user's avatar from the backend.
    /// </summary>
    public class VRMeetingAvatarSnapshotManager : MonoBehaviour
    {
        public static VRMeetingAvatarSnapshotManager instance;

        [SerializeField] private int requestTimeoutSeconds = 10;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Succeeds with a null texture when the avatar has no snapshot; fails with "Request timeout" when the
        /// backend does not answer in time.
        /// </summary>
        public void LoadAvatarSnapshot(User inUser, Action<Texture2D, int, bool> onSucceed, Action<string> onFailed)
        {
            StartCoroutine(LoadAvatarSnapshotRoutine(inUser.AvatarInfo, onSucceed, onFailed));
        }

        private IEnumerator LoadAvatarSnapshotRoutine(UserAvatarInfo inAvatarInfo, Action<Texture2D, int, bool> onSucceed, Action<string> onFailed)
        {
            // A null key becomes an empty query value, so the request still goes out; escaping
            // stops characters such as & or spaces from breaking the query.
            string tempUrl = VrMeetingWebServiceHelper.ServerUrl + "/api/avatar/snapshot?avatarKey=" + Uri.EscapeDataString(inAvatarInfo.AvatarKey ?? "");
            using (UnityWebRequest request = UnityWebRequest.Get(tempUrl))
            {
                request.timeout = requestTimeoutSeconds;
                yield return request.SendWebRequest();

                // A protocol error reports the server's response body; other failures report
                // UnityWebRequest's error text.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    onFailed?.Invoke(request.result == UnityWebRequest.Result.ProtocolError ? request.downloadHandler.text : request.error);
                    yield break;
                }

                Texture2D tempTexture = null;
                // An empty body yields a null texture. The 2x2 size is only a starting size, which
                // LoadImage replaces with the decoded image's size.
                if (request.downloadHandler.data.Length > 0)
                {
                    tempTexture = new Texture2D(2, 2);
                    tempTexture.LoadImage(request.downloadHandler.data);
                }

                // Gender falls back to 0 when no avatar data is in use; the last argument is true
                // only when AvatarIndex is 0 or above.
                int tempGenderIdx = inAvatarInfo.CurrentUsedAvatarData == null ? 0 : inAvatarInfo.CurrentUsedAvatarData.gender;
                onSucceed?.Invoke(tempTexture, tempGenderIdx, inAvatarInfo.AvatarIndex >= 0);
            }
        }
    }
}
