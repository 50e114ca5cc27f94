/*
 * Tests room messaging between two players. The local player alice goes through the program's
 * NetworkManager and multiplayer manager, while bob talks to the backend relay directly over TCP
 * in newline-delimited JSON frames. The constructor loads the managers, sets alice's id and
 * subscribes the events list to each listened type by reflection; Dispose undoes this and closes
 * bob's socket. JoinBoth puts both players in a fresh room and starts a thread that queues every
 * frame bob receives. BobSends and BobRaises write a frame and run the engine for 0.2 s so the
 * program can process it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommonComponent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRMeeting.Events.BRB;
using VRMeeting.Events.Multiplayer;
using VRMeeting.Events.UI;
using VRMeeting.Multiplayer;
using VRMeeting.Users;
using Xunit;

namespace VRMeeting.Tests
{
    /// <summary>The local player (alice) through the program's own NetworkManager; bob over a plain relay connection.</summary>
    public class MultiplayerTests : EngineTest, IDisposable
    {
        readonly VRMeetingMultiplayerManager manager;
        readonly List<object> events = new List<object>();
        /// <summary>
        /// Bob's raw connection to the relay.
        /// </summary>
        readonly TcpClient bob = new TcpClient();
        /// <summary>
        /// Filled by the background reader thread while the test thread enumerates it, hence a
        /// concurrent queue.
        /// </summary>
        readonly ConcurrentQueue<JObject> bobReceived = new ConcurrentQueue<JObject>();
        /// <summary>
        /// Set in JoinBoth; tests that never join leave it null and must not send as bob.
        /// </summary>
        StreamWriter bobWriter;
        /// <summary>
        /// Static so the counter survives the new instance created for each test, giving each test
        /// its own room name: the first JoinBoth uses "room-1", the next "room-2".
        /// </summary>
        static int room;

        public MultiplayerTests()
        {
            Load("VRMeetingDataManager");
            Load("NetworkManager");
            manager = Load("VRMeetingMultiplayerManager").GetComponent<VRMeetingMultiplayerManager>();
            VRMeetingDataManager.instance.UsersData.Me.Profile.Id = "user-alice";
            foreach (var type in listened)
                Listen(type, events, true);
        }

        /// <summary>
        /// Only events of these types are recorded, so Assert.Single on the list ignores any other
        /// event the program raises.
        /// </summary>
        static readonly Type[] listened = { typeof(VRMeetingMultiplayerScreenCloseEvent), typeof(VRMeetingMultiplayerChangeEnvironmentEvent),
                typeof(VRMeetingMultiplayerAliveEvent), typeof(VRMeetingMultiplayerAckEvent), typeof(VRMeetingMultiplayerUserIsHostChangeEvent),
                typeof(VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent), typeof(OnOtherPlayerBRBModeChangedEvent), typeof(VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent),
                typeof(VRMeetingMultiplayerCurrentStatusResponseEvent) };


        public void Dispose()
        {
            foreach (var type in listened) Listen(type, events, false);
            // Closing the socket makes the reader thread's ReadLine return null or throw
            // IOException, which ends the thread.
            bob.Close();
        }

        void JoinBoth()
        {
            var roomName = "room-" + Interlocked.Increment(ref room);
            // Alice joins and the engine runs before bob connects, so bob joins a room that alice
            // is already in.
            NetworkManager.instance.JoinRoom(roomName, "user-alice", "Alice");
            EngineHost.Run(0.2f);
            bob.Connect("127.0.0.1", Backend.Relay.Port);
            // The writer emits no byte-order mark, so the first frame starts directly with its
            // JSON, and it flushes after every line.
            bobWriter = new StreamWriter(bob.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(bob.GetStream());
            // Parses each received line as one JSON frame until the stream ends.
            new Thread(() => { try { for (string l; (l = reader.ReadLine()) != null;) bobReceived.Enqueue(JObject.Parse(l)); } catch (IOException) { } }) { IsBackground = true }.Start();
            BobSends(new JObject { ["op"] = "join", ["room"] = roomName, ["playerId"] = "user-bob", ["playerName"] = "Bob" });
        }

        void BobSends(JObject frame)
        {
            bobWriter.WriteLine(frame.ToString(Formatting.None));
            EngineHost.Run(0.2f);
        }

        /// <summary>
        /// The message is serialized to JSON, UTF-8 encoded and base64 encoded into "data", with
        /// the numeric message type in "type" and addressed to the other players.
        /// </summary>
        void BobRaises(VRMeetingMultiplayerMessageType type, object message) => BobSends(new JObject
        {
            ["op"] = "event", ["targets"] = "OTHERS", ["type"] = (int)type, ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)))
        });

        /// <summary>
        /// Returns a snapshot of the frames bob has received so far with the given op, in arrival
        /// order.
        /// </summary>
        List<JObject> BobGot(string op) => bobReceived.Where(f => (string)f["op"] == op).ToList();

        [Fact]
        public void RoomMessagesReachTheirTargets()
        {
            JoinBoth();
            manager.SendCloseScreenWithScreenIndexMessage(2);
            manager.SendChangeEnvironmentMessage("Beach");
            manager.SendLightAnimChangeMessage("lamp", "on");
            BobRaises(VRMeetingMultiplayerMessageType.CloseExtraScreen, new VRMeetingMultiplayerCloseExtraScreenMessage("user-bob", 7, 3));
            // A frame whose data is not JSON; the program must not add any listened event for it.
            BobSends(new JObject { ["op"] = "event", ["targets"] = "OTHERS", ["type"] = 1006, ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("not json")) });

            // The only recorded event is alice's own screen close, with alice as sender and screen
            // index 2.
            var screenClose = Assert.IsType<VRMeetingMultiplayerScreenCloseEvent>(Assert.Single(events));
            Assert.Equal(("user-alice", 2), (screenClose.senderPlayerId, screenClose.screenIndex));
            // Bob receives alice's three messages as event frames, in the order they were sent.
            Assert.Equal(new[] { (int)VRMeetingMultiplayerMessageType.CloseScreenWithScreenIndex, (int)VRMeetingMultiplayerMessageType.ChangeEnvironment,
                (int)VRMeetingMultiplayerMessageType.LightAnimChange }, BobGot("event").Select(f => (int)f["type"]));
            // Decodes the second event frame the same way BobRaises encodes: base64, then UTF-8,
            // then JSON.
            var beach = JsonConvert.DeserializeObject<VRMeetingMultiplayerChangeEnvironmentMessage>(Encoding.UTF8.GetString(Convert.FromBase64String((string)BobGot("event")[1]["data"])));
            Assert.Equal(("user-alice", "Beach"), (beach.senderPlayerId, beach.sceneName));
        }

        [Fact]
        public void CastingWhileOfflineIsHandledLocally()
        {
            // Without joining a room, the cast is raised locally as one event with the
            // room-creator flag kept.
            manager.SendCastPDSScreenWithScreenIndexMessage(1, true);
            var cast = Assert.IsType<VRMeetingMultiplayerCastPDSScreenWithScreenIndexEvent>(Assert.Single(events));
            Assert.True(cast.isOccupiedByRoomCreator);
        }

        [Fact]
        public void AliveAndAckCarryTheOriginalSerial()
        {
            JoinBoth();
            // The serial returned here is echoed back in bob's ack, so the ack can be matched to
            // this message.
            int serial = manager.SendAliveMessage();
            BobRaises(VRMeetingMultiplayerMessageType.Ack, new VRMeetingMultiplayerAckMessage("user-bob", 9, "user-alice", serial));
            BobRaises(VRMeetingMultiplayerMessageType.Alive, new VRMeetingMultiplayerAliveMessage("user-bob", 10));

            var alive = JsonConvert.DeserializeObject<VRMeetingMultiplayerAliveMessage>(Encoding.UTF8.GetString(Convert.FromBase64String((string)BobGot("event").Single()["data"])));
            Assert.Equal(serial, alive.serialNum);
            // Events are recorded in arrival order: the ack first, then bob's alive message with
            // serial 10.
            var ack = Assert.IsType<VRMeetingMultiplayerAckEvent>(events[0]);
            Assert.Equal(("user-bob", "user-alice", serial), (ack.senderPlayerId, ack.originalSenderId, ack.originalSerialNum));
            Assert.Equal(10, Assert.IsType<VRMeetingMultiplayerAliveEvent>(events[1]).serialNum);
        }

        [Fact]
        public void TheLocalPlayersStateIsPublished()
        {
            JoinBoth();
            EventBus.TriggerEvent(new OnLocalBRBModeChangedEvent(true));
            EventBus.TriggerEvent(new StartRecordingButtonClickEvent());
            EngineHost.Run(0.2f);

            Assert.True(VRMeetingDataManager.instance.UsersData.Me.IsBRBMode);
            // The most recent props frame carries the local state as strings, "True" for BRB and
            // for recording.
            var props = BobGot("props").Last()["props"];
            Assert.Equal(("True", "True"), ((string)props["IsBRBMode"], (string)props["IsRecording"]));
        }

        [Fact]
        public void AnotherPlayersStateIsApplied()
        {
            JoinBoth();
            var users = VRMeetingDataManager.instance.UsersData;
            // After joining, bob is the only online user alice sees.
            Assert.Equal("user-bob", users.AllOnlineUsers.Single().Profile.Id);

            // Of the four frames, the first and the last add no expected event: IsHost "False"
            // changes nothing, and bob is no longer an online user when the last one arrives.
            BobSends(new JObject { ["op"] = "props", ["props"] = new JObject { ["IsHost"] = "False" } });
            BobSends(new JObject { ["op"] = "props", ["props"] = new JObject { ["IsHost"] = "True", ["CommunityData"] = "{\"OnlineStatus\":\"busy\"}" } });
            BobSends(new JObject { ["op"] = "props", ["props"] = new JObject { ["IsBRBMode"] = "True" } });
            users.RemoveOnlineUser("user-bob");
            BobSends(new JObject { ["op"] = "props", ["props"] = new JObject { ["IsBRBMode"] = "False" } });

            Assert.Equal(new[] { typeof(VRMeetingMultiplayerUserIsHostChangeEvent), typeof(VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent),
                typeof(OnOtherPlayerBRBModeChangedEvent) }, events.Select(e => e.GetType()));
            // The "busy" value inside the CommunityData JSON is read as UserStatus.Busy.
            Assert.Equal(UserStatus.Busy, ((VRMeetingMultiplayerOtherPlayerOnlineStatusChangedEvent)events[1]).status);
        }
    }
}
