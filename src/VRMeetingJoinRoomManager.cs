using System;
using UnityEngine;
using VRMeeting.Session;

namespace VRMeeting
{
    public enum JoinRoomResultType
    {
        Success,
        Fail,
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

        /// <summary>
        /// Calls back once: Success, or Fail with the backend's message.
        /// </summary>
        public void JoinFileRoom(string roomId, string password, Action<JoinRoomResultType, string> callback)
        {
            JoinFileRoomInputData input = new JoinFileRoomInputData { roomId = roomId, password = password };
            new VrMeetingWebServiceHelper().PostRequest("/api/room/join", input,
                (string inStr) =>
                {
                    VRMeetingDataManager.instance.SessionData.CurrentFileRoomData = JsonUtility.FromJson<FileRoomData>(inStr);
                    Debug.Log("[VRMeetingJoinRoomManager][JoinFileRoom] Joined room " + roomId);
                    callback?.Invoke(JoinRoomResultType.Success, "");
                },
                (string inErr) => callback?.Invoke(JoinRoomResultType.Fail, inErr));
        }
    }
}
