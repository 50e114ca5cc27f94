using System;

namespace VRMeeting.Session
{
    /// <summary>
    /// A room as the backend describes it.
    /// </summary>
    [Serializable]
    public class FileRoomData
    {
        public string roomId;
        public string token;
        public string name;
        public string customScene;
        public bool isPersonalOffice;
        public string creator;
    }

    public class SessionData
    {
        /// <summary>
        /// The room joined last; null before any room is joined.
        /// </summary>
        public FileRoomData CurrentFileRoomData;
    }
}
