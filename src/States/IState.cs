using UnityEngine;

namespace VRMeeting.States
{
    /// <summary>
    /// An app state; the app's state machine enters it, updates it each frame and exits it.
    /// </summary>
    public abstract class IState : MonoBehaviour
    {
        public abstract void EnterState();
        public abstract void ExitState();
        public abstract void UpdateState();
    }
}
