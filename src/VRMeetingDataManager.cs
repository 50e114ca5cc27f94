using UnityEngine;
using VRMeeting.Session;
using VRMeeting.Users;

namespace VRMeeting
{
    /// <summary>
    /// Holds the data of the local user, the other users and the current session for the whole app.
    /// </summary>
    public class VRMeetingDataManager : MonoBehaviour
    {
        public static VRMeetingDataManager instance;

        public UsersData UsersData { get; private set; } = new UsersData();
        public SessionData SessionData { get; private set; } = new SessionData();

        private void Awake()
        {
            instance = this;
        }
    }
}
