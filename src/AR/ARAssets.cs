/*
 * Holds prefab references for doors, windows, seats, a table top and a table leg in one class with
 * no logic of its own.
 */
using System;
using UnityEngine;

namespace VRMeeting.AR
{
    /// <summary>
    /// [Serializable] lets Unity save an instance of this class inline when it is a field of a
    /// component, so the prefab slots show and persist as one group.
    /// </summary>
    [Serializable]
    public class ARAssets
    {
        public GameObject door100Prefab;
        public GameObject door190Prefab;
        public GameObject door280Prefab;
        public GameObject door370Prefab;
        public GameObject door460Prefab;
        public GameObject door550Prefab;
        public GameObject window95Prefab;
        public GameObject window170Prefab;
        public GameObject window245Prefab;
        public GameObject window320Prefab;
        public GameObject window395Prefab;
        public GameObject window470Prefab;
        public GameObject window545Prefab;
        public GameObject seat70Prefab;
        public GameObject seat90Prefab;
        public GameObject seat160Prefab;
        public GameObject seat230Prefab;
        public GameObject seat300Prefab;
        public GameObject seat370Prefab;
        public GameObject seat440Prefab;
        public GameObject seat510Prefab;
        public GameObject tableTop200Prefab;
        public GameObject tableLegPrefab;
    }
    
    
}
