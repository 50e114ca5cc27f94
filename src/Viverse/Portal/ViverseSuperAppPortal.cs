using System;
using CommonComponent;
using UnityEngine;
using VRMeeting.Viverse.Events;

namespace VRMeeting.Viverse.Portal
{
    /// <summary>
    /// A portal to another room: where it leads and where it opens.
    /// </summary>
    [Serializable]
    public class ViverseSuperAppPortalModel
    {
        public string RoomId;
        public string RoomToken;
        public string Password;
        public string sceneKey;
        public Vector3 OpenOnPosition;
        public Vector3 OpenOnRotation;
    }

    /// <summary>
    /// A portal standing in the room, leading to the room of its model.
    /// </summary>
    public class ViverseSuperAppPortal : MonoBehaviour
    {
        public ViverseSuperAppPortalModel PortalModel { get; set; }
    }

    /// <summary>
    /// Opens the portal a transit asks for (ViverseUseSuperAppPortalTransitToOtherRoomEvent).
    /// </summary>
    public class ViverseSuperAppPortalManager : MonoBehaviour
    {
        [SerializeField] private GameObject viverseSuperAppPortalPrefab;

        private void OnEnable()
        {
            EventBus.StartListeningEvent<ViverseUseSuperAppPortalTransitToOtherRoomEvent>(OnTransitToOtherRoom);
        }

        private void OnDisable()
        {
            EventBus.StopListeningEvent<ViverseUseSuperAppPortalTransitToOtherRoomEvent>(OnTransitToOtherRoom);
        }

        private void OnTransitToOtherRoom(ViverseUseSuperAppPortalTransitToOtherRoomEvent inEvent)
        {
            GameObject portal = Instantiate(viverseSuperAppPortalPrefab, inEvent.portalModel.OpenOnPosition, Quaternion.Euler(inEvent.portalModel.OpenOnRotation));
            portal.GetComponent<ViverseSuperAppPortal>().PortalModel = inEvent.portalModel;
            inEvent.onPortalOpened?.Invoke();
        }
    }
}
