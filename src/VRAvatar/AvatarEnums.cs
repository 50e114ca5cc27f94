using UnityEngine;
using VRMeeting.AvatarGestureEnum;

namespace VRMeeting.AvatarGestureEnum
{
    public enum AvatarPoseState
    {
        Stand,
        Sit,
    }
}

namespace VRAvatar
{
    public enum IKType
    {
        HeadAndHands,
        FullBody,
    }

    public enum EyeTrackingType
    {
        None,
        EyeTracking,
    }

    public enum LipSyncType
    {
        Volume,
        Viseme,
    }

    /// <summary>
    /// Drives a user's avatar in the room; its pose state is what the room sees.
    /// </summary>
    public class AvatarController : MonoBehaviour
    {
        public AvatarPoseState AvatarPoseState;
    }
}
