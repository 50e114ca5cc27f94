// Stand-in for the game's room server (not its code): a plain relay on loopback TCP. Players join a room with a
// player id, set properties (passed on to the others) and raise events to ALL (sender included) or OTHERS; joins
// and leaves are passed on too. One JSON object a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public class RoomRelay : IDisposable
    {
        class Player
        {
            public int networkId;
            public string playerId, playerName, room;
            public JObject props = new JObject();
            public StreamWriter writer;
            public void Send(JObject frame)
            {
                try { lock (writer) writer.WriteLine(frame.ToString(Formatting.None)); }
                catch (Exception) { } // the player is gone; its reader reports the leave
            }
        }

        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<Player> players = new List<Player>();
        int nextNetworkId;
        public int Port { get; }

        public RoomRelay()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // stopped
        }

        void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var player = new Player { writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true } };
            var reader = new StreamReader(stream, Encoding.UTF8);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (players) Handle(player, JObject.Parse(line));
            }
            catch (IOException) { }
            lock (players)
            {
                if (players.Remove(player)) Others(player).ForEach(p => p.Send(new JObject { ["op"] = "leave", ["networkId"] = player.networkId }));
            }
            client.Close();
        }

        List<Player> Others(Player player) => players.Where(p => p != player && p.room == player.room).ToList();

        static JObject Describe(Player p) => new JObject { ["networkId"] = p.networkId, ["playerId"] = p.playerId, ["playerName"] = p.playerName, ["props"] = p.props.DeepClone() };

        void Handle(Player player, JObject frame)
        {
            switch ((string)frame["op"])
            {
                case "join":
                    player.networkId = ++nextNetworkId;
                    player.playerId = (string)frame["playerId"];
                    player.playerName = (string)frame["playerName"];
                    player.room = (string)frame["room"];
                    player.Send(new JObject { ["op"] = "joined", ["networkId"] = player.networkId, ["players"] = new JArray(Others(player).Select(Describe)) });
                    var join = Describe(player);
                    join["op"] = "join";
                    Others(player).ForEach(p => p.Send(join));
                    players.Add(player);
                    break;
                case "props":
                    var props = (JObject)frame["props"];
                    player.props.Merge(props);
                    Others(player).ForEach(p => p.Send(new JObject { ["op"] = "props", ["networkId"] = player.networkId, ["props"] = props }));
                    break;
                case "event":
                    frame["networkId"] = player.networkId;
                    var targets = (string)frame["targets"] == "ALL" ? Others(player).Append(player) : Others(player);
                    targets.ToList().ForEach(p => p.Send(frame));
                    break;
            }
        }

        public void Dispose() => listener.Stop();
    }
}
