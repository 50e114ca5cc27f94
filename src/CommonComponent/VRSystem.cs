using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// The local player's rig; in non-VR (viewer) mode the user works with mouse and keyboard on a screen.
    /// </summary>
    public class VRSystem : MonoBehaviour
    {
        public static VRSystem instance;

        public bool IsNonVRMode = true;

        private void Awake()
        {
            instance = this;
        }
    }
}
