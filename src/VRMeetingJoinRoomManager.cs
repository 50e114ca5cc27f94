using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using VRMeeting.Session;

namespace VRMeeting
{
    public enum JoinRoomResultType
    {
        Success,
        Fail,
        NetworkError,
    }

    /// <summary>
    /// Joins rooms on the backend; a joined room becomes the session's current room.
    /// </summary>
    public class VRMeetingJoinRoomManager : CommonComponent.ManagerComponent<VRMeetingJoinRoomManager>
    {
        /// <summary>
        /// The custom scene of personal offices.
        /// </summary>
        public string PersonalOfficeCustomScene = "PersonalOffice";

        [Serializable]
        private class JoinFileRoomInputData
        {
            public string roomId;
            public string password;
        }

        public void JoinFileRoom(string roomId, string password, Action<JoinRoomResultType, string> callback)
        {
            StartCoroutine(JoinFileRoomRoutine(new JoinFileRoomInputData { roomId = roomId, password = password }, callback));
        }

        private IEnumerator JoinFileRoomRoutine(JoinFileRoomInputData input, Action<JoinRoomResultType, string> callback)
        {
            using (UnityWebRequest request = new UnityWebRequest(VrMeetingWebServiceHelper.ServerUrl + "/api/room/join", "POST"))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(input)));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                yield return request.SendWebRequest();

                switch (request.result)
                {
                    case UnityWebRequest.Result.Success:
                        VRMeetingDataManager.instance.SessionData.CurrentFileRoomData = JsonUtility.FromJson<FileRoomData>(request.downloadHandler.text);
                        Debug.Log("[VRMeetingJoinRoomManager][JoinFileRoom] Joined room " + input.roomId);
                        callback?.Invoke(JoinRoomResultType.Success, "");
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError("[VRMeetingJoinRoomManager][JoinFileRoom] " + request.downloadHandler.text);
                        callback?.Invoke(JoinRoomResultType.Fail, request.downloadHandler.text);
                        break;
                    default:
                        Debug.LogError("[VRMeetingJoinRoomManager][JoinFileRoom] " + request.error);
                        callback?.Invoke(JoinRoomResultType.NetworkError, request.error);
                        break;
                }
            }
        }
    }
}
