using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// The voice chat of the room.
    /// </summary>
    public class VoiceChatManager : MonoBehaviour
    {
        public static VoiceChatManager instance;

        /// <summary>
        /// Whether voice activity detection tells when the local player stops speaking.
        /// </summary>
        [SerializeField] private bool isSupportVadFeature = false;

        private void Awake()
        {
            instance = this;
        }

        public bool IsSupportVadFeature()
        {
            return isSupportVadFeature;
        }
    }
}
