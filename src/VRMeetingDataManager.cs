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

        public UsersDataHandler UsersData { get; private set; } = new UsersDataHandler();
        public SessionData SessionData { get; private set; } = new SessionData();
        public PersonalSavedData PersonalSavedData { get; private set; } = new PersonalSavedData();

        private void Awake()
        {
            instance = this;
        }
    }
}
