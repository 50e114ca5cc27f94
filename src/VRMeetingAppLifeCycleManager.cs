using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRMeeting
{
    /// <summary>
    /// The order in which the parts of the app hear that the app pauses or resumes.
    /// </summary>
    public enum VRMeetingAppLifeCyclePriority
    {
        AssistantManager,
        BreakoutGroupOverviewUi,
    }

    /// <summary>
    /// Tells the registered parts, in priority order, when the app pauses or resumes.
    /// </summary>
    public class VRMeetingAppLifeCycleManager : MonoBehaviour
    {
        public static VRMeetingAppLifeCycleManager instance;

        private readonly SortedDictionary<VRMeetingAppLifeCyclePriority, List<Action<bool>>> pauseCallbacks = new SortedDictionary<VRMeetingAppLifeCyclePriority, List<Action<bool>>>();

        private void Awake()
        {
            instance = this;
        }

        public void RegisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority inPriority, Action<bool> inCallback)
        {
            if (!pauseCallbacks.ContainsKey(inPriority))
            {
                pauseCallbacks[inPriority] = new List<Action<bool>>();
            }
            pauseCallbacks[inPriority].Add(inCallback);
        }

        public void UnregisterApplicationPauseCallback(VRMeetingAppLifeCyclePriority inPriority, Action<bool> inCallback)
        {
            if (pauseCallbacks.ContainsKey(inPriority))
            {
                pauseCallbacks[inPriority].Remove(inCallback);
            }
        }

        /// <summary>
        /// The engine's message when the app is paused (true) or resumed (false).
        /// </summary>
        private void OnApplicationPause(bool inPause)
        {
            foreach (List<Action<bool>> callbacks in pauseCallbacks.Values)
            {
                foreach (Action<bool> callback in callbacks.ToArray())
                {
                    callback(inPause);
                }
            }
        }
    }
}
