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

        /// <summary>
        /// The signed-in account's token for the services.
        /// </summary>
        public string GetAccessToken()
        {
            return VRMeetingDataManager.instance.UsersData.Me.Profile.Id ?? "";
        }

        public bool IsSignInAccount(string inAccountId)
        {
            return !string.IsNullOrEmpty(inAccountId) && inAccountId == VRMeetingDataManager.instance.UsersData.Me.Profile.Id;
        }
    }
}
