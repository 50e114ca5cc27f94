using UnityEngine;

namespace VRMeeting.Menu.InteractionMenu
{
    /// <summary>
    /// A button the user presses in the room; a disabled one ignores presses, one without collider cannot be hit.
    /// </summary>
    public class InteractButton : MonoBehaviour
    {
        public bool IsBtnEnable { get; private set; } = true;
        public bool IsColliderEnable { get; private set; } = true;

        public void SetBtnEnable(bool inEnable)
        {
            IsBtnEnable = inEnable;
        }

        public void SetColliderEnable(bool inEnable)
        {
            IsColliderEnable = inEnable;
        }
    }
}
