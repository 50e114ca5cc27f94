using UnityEngine;
using VRMeeting;

namespace CommonComponent
{
    /// <summary>
    /// The signed-in account (signing in itself is outside this part).
    /// </summary>
    public class SocialManager : MonoBehaviour
    {
        public static SocialManager instance;

        private void Awake()
        {
            instance = this;
        }

        public bool IsSignInAccount(string inAccountId)
        {
            return !string.IsNullOrEmpty(inAccountId) && inAccountId == VRMeetingDataManager.instance.UsersData.Me.Profile.Id;
        }
    }
}
