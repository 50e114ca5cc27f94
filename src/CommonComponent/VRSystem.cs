using System.Collections.Generic;
using UnityEngine;

namespace CommonComponent
{
    public enum Hand
    {
        LEFT,
        RIGHT,
    }

    public enum ButtonId
    {
        APPLICATION_MENU,
    }

    /// <summary>
    /// The controllers' buttons; a press released now is seen in the next frame.
    /// </summary>
    public class VRControllerInput : MonoBehaviour
    {
        private readonly HashSet<(ButtonId, Hand)> releasedButtons = new HashSet<(ButtonId, Hand)>();
        private int releasedFrame = -1;

        public void PressUp(ButtonId inButton, Hand inHand)
        {
            if (releasedFrame != Time.frameCount + 1)
            {
                releasedButtons.Clear();
                releasedFrame = Time.frameCount + 1;
            }
            releasedButtons.Add((inButton, inHand));
        }

        public bool GetPressUp(ButtonId inButton, Hand inHand)
        {
            return releasedFrame == Time.frameCount && releasedButtons.Contains((inButton, inHand));
        }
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
        public VRControllerInput Input;

        private void Awake()
        {
            instance = this;
        }
    }
}
