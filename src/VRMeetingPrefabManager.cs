/*
 * Holds prefab references assigned in the inspector, grouped into nested serializable classes by
 * app area (init, lobby, in-meeting) and then by category, and publishes the component through a
 * static instance set in Awake. Each group is created by a field initializer, so code can read a
 * path such as InMeetingPrefab.MenuPrefabsCategory.npcAiChatUiPrefab without null checks on the
 * groups.
 */
using System;
using UnityEngine;

namespace VRMeeting
{
    /// <summary>
    /// The prefabs the app instantiates, by the part of the app that uses them.
    /// </summary>
    public class VRMeetingPrefabManager : MonoBehaviour
    {
        /// <summary>
        /// [Serializable] lets Unity show and save these nested groups as fields of the component.
        /// </summary>
        [Serializable]
        public class LobbyMenuPrefabs
        {
            public GameObject waitForEneterAvatarCodePrefab;
        }

        [Serializable]
        public class LobbyPrefabs
        {
            public LobbyMenuPrefabs MenuPrefabsCategory = new LobbyMenuPrefabs();
        }

        [Serializable]
        public class DynamicBoardPrefabs
        {
            public GameObject ftuSelectOrgUiPrefab;
            public GameObject ftuSelectBuildingUiPrefab;
            public GameObject ftuNewSelectBuildingUiPrefab;
        }

        [Serializable]
        public class InitPrefabs
        {
            public DynamicBoardPrefabs DynamicBoardCategory = new DynamicBoardPrefabs();
        }

        [Serializable]
        public class InMeetingMenuPrefabs
        {
            public GameObject npcAiChatUiPrefab;
        }

        [Serializable]
        public class InMeetingIndicatorPrefabs
        {
            public GameObject aiNpcNameCardPrefab;
        }

        [Serializable]
        public class InMeetingPrefabs
        {
            public InMeetingMenuPrefabs MenuPrefabsCategory = new InMeetingMenuPrefabs();
            public InMeetingIndicatorPrefabs IndicatorPrefabsCategory = new InMeetingIndicatorPrefabs();
        }

        public static VRMeetingPrefabManager instance;

        public InMeetingPrefabs InMeetingPrefab = new InMeetingPrefabs();

        public InitPrefabs InitPrefab = new InitPrefabs();
        public LobbyPrefabs LobbyPrefab = new LobbyPrefabs();

        /// <summary>
        /// Any later instance that awakes replaces this reference.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }
    }
}
