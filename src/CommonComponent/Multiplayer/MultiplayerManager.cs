using UnityEngine;

namespace CommonComponent.Multiplayer
{
    /// <summary>
    /// Base of the app's multiplayer manager: numbers and sends its messages through the NetworkManager.
    /// </summary>
    public abstract class MultiplayerManager : MonoBehaviour
    {
        public string roomOwnerId;

        private int sendMessageSerialNum = 0;

        public int GetSendMessageSerialNum()
        {
            return ++sendMessageSerialNum;
        }

        public void SendMessage(MessageInfo inMsg)
        {
            NetworkManager.instance.SendMessage(inMsg);
        }

        public bool IsConnected()
        {
            return NetworkManager.instance != null && NetworkManager.instance.IsConnected;
        }

        /// <summary>
        /// Publishes the local user's values to the room as the local player's properties.
        /// </summary>
        public abstract void SetLocalPlayerInfo();
    }
}
