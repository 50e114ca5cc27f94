/*
 * Keeps one line-based JSON connection to a room server and turns the frames it receives into C#
 * events and per-type message callbacks. JoinRoom asks an HTTP endpoint for the server's host and
 * port, opens a TcpClient and starts a background thread that parses each received line into a
 * JObject and queues it. It then writes a join frame. Update drains that queue on the main thread,
 * so the player table, player properties and handlers are touched only there. Outgoing frames go
 * through Write under a lock, one compact JSON object per line. SendMessage and
 * SetLocalPlayerProperties send only after the server's "joined" frame has set LocalNetworkId.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace CommonComponent
{
    /// <summary>
    /// Sent as the member's name through ToString and read back with Enum.Parse. Renaming a member
    /// therefore changes what goes over the wire, and a received name the enum lacks makes Update
    /// throw.
    /// </summary>
    public enum NetworkTargets
    {
        ALL,
        OTHERS,
    }

    /// <summary>
    /// A message for the room: its targets, its type number and its payload.
    /// </summary>
    public class MessageInfo
    {
        public NetworkTargets targets;
        public int messageType;
        public byte[] data;
        public string targetPlayerId;
        public int targetNetworkId;

        /// <summary>
        /// The player id and network id default to "" and -1. SendMessage writes only targets, type
        /// and data, and Update builds received messages with these defaults.
        /// </summary>
        public MessageInfo(NetworkTargets inTargets, int inMessageType, byte[] inData, string inTargetPlayerId = "", int inTargetNetworkId = -1)
        {
            targets = inTargets;
            messageType = inMessageType;
            data = inData;
            targetPlayerId = inTargetPlayerId;
            targetNetworkId = inTargetNetworkId;
        }
    }

    /// <summary>
    /// Message payloads as UTF-8 JSON; a payload that cannot be read gives null.
    /// </summary>
    public static class SerializationHelper<T> where T : class
    {
        /// <summary>
        /// A null object serializes to the JSON text null, which DeserializeFromBytes turns back
        /// into null.
        /// </summary>
        public static byte[] SerializeToBytes(T inObj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(inObj));
        }

        public static T DeserializeFromBytes(byte[] inData)
        {
            // Any exception, whether from a null array or from text that is not valid JSON for T,
            // yields null. A caller cannot tell a bad payload from a serialized null.
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(inData));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A player in the room and the properties it publishes.
    /// </summary>
    public class PlayerInfo
    {
        public int networkId;
        public string playerId;
        public string playerName;
        /// <summary>
        /// Written by SetRemoteProperties for remote players. Keys that are missing from a later
        /// update are kept, not removed.
        /// </summary>
        public Dictionary<string, string> properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// The connection to the room server: joins a room, sends messages and the local player's properties, and hands
    /// what the room sends to the handlers on the main thread (in Update).
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// JsonUtility fills only [Serializable] types with public fields, and these field names
        /// must match the JSON keys host and port. A missing key leaves the field at its default,
        /// null or 0.
        /// </summary>
        [Serializable]
        private class RelayAddress
        {
            public string host;
            public int port;
        }

        /// <summary>
        /// Set in Awake, so with two instances the last one to wake wins.
        /// </summary>
        public static NetworkManager instance;

        public event Action OnJoinedRoom;
        public event Action<PlayerInfo> OnRemotePlayerJoined;
        public event Action<PlayerInfo> OnRemotePlayerLeft;
        public event Action<PlayerInfo, string, string> OnRemotePlayerPropertyChanged;

        /// <summary>
        /// Holds one handler per message type; registering a type again replaces the earlier
        /// handler without an exception.
        /// </summary>
        private readonly Dictionary<int, Action<MessageInfo>> messageHandlers = new Dictionary<int, Action<MessageInfo>>();
        /// <summary>
        /// Keyed by networkId and filled from the players list of the "joined" frame and from
        /// "join" frames.
        /// </summary>
        private readonly Dictionary<int, PlayerInfo> remotePlayers = new Dictionary<int, PlayerInfo>();
        /// <summary>
        /// The reader thread enqueues and Update dequeues on the main thread, which is why this is
        /// a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<JObject> receivedFrames = new ConcurrentQueue<JObject>();
        private TcpClient tcpClient;
        private StreamWriter writer;

        /// <summary>
        /// Stays -1 until a "joined" frame arrives, and IsConnected depends on that.
        /// </summary>
        public int LocalNetworkId { get; private set; } = -1;
        public bool IsConnected => LocalNetworkId >= 0 && tcpClient != null && tcpClient.Connected;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            // Closing the client ends the reader thread's ReadLine, either by returning null or by
            // an exception that its catch absorbs.
            tcpClient?.Close();
        }

        public void RegisterMessageHandler(int inMessageType, Action<MessageInfo> inHandler)
        {
            messageHandlers[inMessageType] = inHandler;
        }

        public void UnregisterMessageHandler(int inMessageType)
        {
            // Removing a type that has no handler does nothing. After removal, frames of that type
            // are dropped in Update.
            messageHandlers.Remove(inMessageType);
        }

        /// <summary>
        /// Asks the backend where the room server is, connects and joins the room as the player.
        /// </summary>
        public void JoinRoom(string inRoomName, string inPlayerId, string inPlayerName)
        {
            StartCoroutine(JoinRoomRoutine(inRoomName, inPlayerId, inPlayerName));
        }

        private IEnumerator JoinRoomRoutine(string inRoomName, string inPlayerId, string inPlayerName)
        {
            // The using block disposes the request when the coroutine ends, including on the early
            // yield break.
            using (UnityWebRequest request = UnityWebRequest.Get(VRMeeting.VrMeetingWebServiceHelper.ServerUrl + "/api/room/relay"))
            {
                yield return request.SendWebRequest();
                // On failure nothing is retried and no client exists, so IsConnected stays false.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[NetworkManager][JoinRoom] No room server: " + request.error);
                    yield break;
                }

                RelayAddress address = JsonUtility.FromJson<RelayAddress>(request.downloadHandler.text);
                // The constructor connects before it returns, on the main thread. If it throws,
                // the coroutine ends and no join frame is sent.
                tcpClient = new TcpClient(address.host, address.port);
                // UTF8Encoding(false) writes no byte-order mark, so the first frame starts
                // directly with its JSON. AutoFlush sends each WriteLine at once.
                writer = new StreamWriter(tcpClient.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                StreamReader reader = new StreamReader(tcpClient.GetStream(), Encoding.UTF8);
                // Marked as a background thread so that it does not keep the process alive at
                // exit.
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        // Reads until the server closes the stream. A line that is not valid JSON
                        // throws out of the loop and also ends reading.
                        while ((line = reader.ReadLine()) != null)
                        {
                            receivedFrames.Enqueue(JObject.Parse(line));
                        }
                    }
                    catch (Exception)
                    {
                        // The connection was closed.
                    }
                }) { IsBackground = true }.Start();
                // The server's "joined" reply is what sets LocalNetworkId. Until it arrives,
                // SendMessage logs and drops its input and SetLocalPlayerProperties drops it
                // silently.
                Write(new JObject { ["op"] = "join", ["room"] = inRoomName, ["playerId"] = inPlayerId, ["playerName"] = inPlayerName });
            }
        }

        public void SendMessage(MessageInfo inMsg)
        {
            if (!IsConnected)
            {
                Debug.LogError("[NetworkManager][SendMessage] Not in a room, message type " + inMsg.messageType + " is dropped");
                return;
            }
            // Targets go as the enum name and the bytes as base64 so they fit in a JSON string.
            // inMsg.data must not be null, because Convert.ToBase64String throws on null.
            Write(new JObject { ["op"] = "event", ["targets"] = inMsg.targets.ToString(), ["type"] = inMsg.messageType, ["data"] = Convert.ToBase64String(inMsg.data) });
        }

        /// <summary>
        /// Publishes the local player's properties; the room passes the changed ones on to the other players.
        /// </summary>
        public void SetLocalPlayerProperties(Dictionary<string, string> inProperties)
        {
            if (IsConnected)
            {
                // The whole dictionary is written on every call, converted to a JSON object by
                // JObject.FromObject.
                Write(new JObject { ["op"] = "props", ["props"] = JObject.FromObject(inProperties) });
            }
        }

        public int GetPlayerNetworkId(string inPlayerId)
        {
            // Scans the remote players one by one. An id not among them gives -1, and if two
            // players share an id, the first in dictionary enumeration order wins.
            foreach (PlayerInfo player in remotePlayers.Values)
            {
                if (player.playerId == inPlayerId)
                {
                    return player.networkId;
                }
            }
            return -1;
        }

        public PlayerInfo GetRemotePlayerInfo(int inNetworkId)
        {
            return remotePlayers.TryGetValue(inNetworkId, out PlayerInfo player) ? player : null;
        }

        private void Write(JObject inFrame)
        {
            // The lock keeps lines written from different threads from interleaving.
            // Formatting.None keeps each frame on a single line, which the line-based protocol
            // depends on.
            lock (writer)
            {
                writer.WriteLine(inFrame.ToString(Formatting.None));
            }
        }

        private void Update()
        {
            // Drains every queued frame on each frame. A frame that throws on a missing or
            // mistyped field has already been dequeued, and the remaining frames wait for the next
            // Update.
            while (receivedFrames.TryDequeue(out JObject frame))
            {
                // Ops that no case names fall through the switch and are ignored.
                switch ((string)frame["op"])
                {
                    case "joined":
                        LocalNetworkId = (int)frame["networkId"];
                        // Players already in the room each raise OnRemotePlayerJoined before
                        // OnJoinedRoom fires.
                        foreach (JObject player in frame["players"])
                        {
                            AddRemotePlayer(player);
                        }
                        OnJoinedRoom?.Invoke();
                        break;
                    case "join":
                        AddRemotePlayer(frame);
                        break;
                    case "leave":
                        // A leave for an unknown networkId is ignored.
                        if (remotePlayers.TryGetValue((int)frame["networkId"], out PlayerInfo leaving))
                        {
                            remotePlayers.Remove(leaving.networkId);
                            OnRemotePlayerLeft?.Invoke(leaving);
                        }
                        break;
                    case "props":
                        if (remotePlayers.TryGetValue((int)frame["networkId"], out PlayerInfo changed))
                        {
                            SetRemoteProperties(changed, (JObject)frame["props"]);
                        }
                        break;
                    case "event":
                        // The handler is looked up first, so frames of unregistered types are
                        // dropped without parsing targets or decoding data.
                        if (messageHandlers.TryGetValue((int)frame["type"], out Action<MessageInfo> handler))
                        {
                            NetworkTargets targets = (NetworkTargets)Enum.Parse(typeof(NetworkTargets), (string)frame["targets"]);
                            handler(new MessageInfo(targets, (int)frame["type"], Convert.FromBase64String((string)frame["data"])));
                        }
                        break;
                }
            }
        }

        private void AddRemotePlayer(JObject inPlayer)
        {
            // A repeated networkId replaces the stored player with a fresh one. Its properties are
            // lost and OnRemotePlayerJoined is raised again.
            PlayerInfo player = new PlayerInfo { networkId = (int)inPlayer["networkId"], playerId = (string)inPlayer["playerId"], playerName = (string)inPlayer["playerName"] };
            remotePlayers[player.networkId] = player;
            // Raised before the properties are set, so handlers see an empty properties
            // dictionary. Each property then arrives through OnRemotePlayerPropertyChanged, and
            // the frame must carry a props object or the next call throws.
            OnRemotePlayerJoined?.Invoke(player);
            SetRemoteProperties(player, (JObject)inPlayer["props"]);
        }

        /// <summary>
        /// Stores all the new values first, then reports each one that changed.
        /// </summary>
        private void SetRemoteProperties(PlayerInfo inPlayer, JObject inProperties)
        {
            List<string> changedKeys = new List<string>();
            foreach (JProperty property in inProperties.Properties())
            {
                string value = (string)property.Value;
                // Example: with {a:"1"} stored, an incoming {a:"1", b:"2"} stores and reports only
                // b. A JSON null value is stored as a null string.
                if (!inPlayer.properties.TryGetValue(property.Name, out string oldValue) || oldValue != value)
                {
                    inPlayer.properties[property.Name] = value;
                    changedKeys.Add(property.Name);
                }
            }
            foreach (string key in changedKeys)
            {
                // Reads from the dictionary after all writes are done, so a handler sees every new
                // value of this update, even for keys reported after its own.
                OnRemotePlayerPropertyChanged?.Invoke(inPlayer, key, inPlayer.properties[key]);
            }
        }
    }
}
