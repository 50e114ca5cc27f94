using UnityEngine;

namespace VRMeeting
{
    /// <summary>
    /// The avatar settings of the local user.
    /// </summary>
    public class VRMeetingAvatarManager : MonoBehaviour
    {
        public static VRMeetingAvatarManager instance;

        /// <summary>
        /// The HMD height while the avatar sits.
        /// </summary>
        public float SitPoseHmdHeight = 1.2f;

        private void Awake()
        {
            instance = this;
        }
    }
}
