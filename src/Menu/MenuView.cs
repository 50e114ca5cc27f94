using UnityEngine;

namespace VRMeeting.Menu
{
    /// <summary>
    /// Base of the menus' views.
    /// </summary>
    public class MenuView : MonoBehaviour
    {
    }
}
