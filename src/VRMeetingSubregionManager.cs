/*
 * Exposes the subregion transforms assigned in the inspector through a static instance set in
 * Awake. Subregions returns the component's own list, so callers that change it change this
 * component's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRMeeting
{
    /// <summary>
    /// The zones (subregions) of the current space.
    /// </summary>
    public class VRMeetingSubregionManager : MonoBehaviour
    {
        public static VRMeetingSubregionManager instance;

        [SerializeField] private List<Transform> subregions = new List<Transform>();

        public List<Transform> Subregions => subregions;

        private void Awake()
        {
            instance = this;
        }

        public int GetSubregionCount()
        {
            return subregions.Count;
        }
    }
}
