using UnityEngine;

namespace CommonComponent
{
    public enum Hand
    {
        LEFT,
        RIGHT,
    }

    /// <summary>
    /// The headset: the objects that follow the user's head and eyes.
    /// </summary>
    public class VRHmdManager : MonoBehaviour
    {
        public GameObject CameraHeadObj;
        public GameObject CameraEyeObj;
    }

    /// <summary>
    /// The local player's rig; in non-VR (viewer) mode the user works with mouse and keyboard on a screen.
    /// </summary>
    public class VRSystem : MonoBehaviour
    {
        public static VRSystem instance;

        public bool IsNonVRMode = true;
        public VRHmdManager HmdManager;

        private void Awake()
        {
            instance = this;
        }
    }
}
