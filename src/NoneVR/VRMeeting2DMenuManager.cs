using UnityEngine;

namespace VRMeeting.NoneVR.UICanvas
{
    public enum ViewerModeUiPlatform
    {
        Desktop,
        MobilePhone,
        Ipad,
    }

    /// <summary>
    /// The 2D screen UI of viewer (non-VR) mode.
    /// </summary>
    public class VRMeeting2DMenuManager : MonoBehaviour
    {
        public static VRMeeting2DMenuManager instance;
        public static ViewerModeUiPlatform UiPlatform = ViewerModeUiPlatform.Desktop;

        private void Awake()
        {
            instance = this;
        }
    }

    /// <summary>
    /// The panel of the 2D screen where content windows (such as the NPC chat) are put.
    /// </summary>
    public class ViewerContentWindowPanelController : MonoBehaviour
    {
    }

    /// <summary>
    /// The 2D screen's room state canvas.
    /// </summary>
    public class OnlineRoomStateCanvasController : MonoBehaviour
    {
        [SerializeField] private GameObject mwc2025QrCodeUi;

        public void ShowMwc2025QrCodeUi()
        {
            mwc2025QrCodeUi.SetActive(true);
        }
    }
}
