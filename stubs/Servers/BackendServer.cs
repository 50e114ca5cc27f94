// Stand-in for the meeting backend (not its code): a small HTTP server on 127.0.0.1, in memory, whose answers are
// computed from the request and the seed data in backend-seed.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public class BackendServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<JObject, (int status, object body)>> routes;
        /// <summary>The seed data, changed by the requests that store something.</summary>
        public JObject Data { get; }
        public string Url { get; }

        public BackendServer()
        {
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Servers", "backend-seed.json")));
            routes = new Dictionary<string, Func<JObject, (int, object)>>
            {
                ["/api/room/join"] = JoinRoom,
                ["/api/avatar/register"] = RegisterAvatarKey,
                ["/api/avatar/data"] = AvatarData,
                ["/api/avatar/snapshot"] = AvatarSnapshot,
            };
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                (int status, object body) answer;
                try
                {
                    var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    var request = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    foreach (string key in context.Request.QueryString) request[key] = context.Request.QueryString[key];
                    lock (Data)
                        answer = routes.TryGetValue(context.Request.Url.AbsolutePath, out var route) ? route(request) : (404, "No such endpoint");
                }
                catch (Exception e) { answer = (400, e.Message); }
                var bytes = answer.body as byte[] ?? Encoding.UTF8.GetBytes((string)answer.body);
                try
                {
                    context.Response.StatusCode = answer.status;
                    context.Response.ContentType = answer.body is byte[] ? "image/png" : "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
                catch (Exception) { } // the client gave up waiting
            }
        }

        (int, object) JoinRoom(JObject request)
        {
            var room = Data["rooms"].FirstOrDefault(r => (string)r["roomId"] == (string)request["roomId"]);
            if (room == null) return (404, $"Room {request["roomId"]} does not exist");
            if ((string)room["password"] != (string)request["password"]) return (403, "Wrong room password");
            var answer = (JObject)room.DeepClone();
            answer.Remove("password");
            return (200, answer.ToString());
        }

        /// <summary>Binds an avatar key to a Viveport id, unless another id holds it.</summary>
        (int, object) RegisterAvatarKey(JObject request)
        {
            var key = (string)request["AvatarKey"];
            if (!(Data["avatars"][key ?? ""] is JObject avatar)) return (404, $"Avatar code {key} does not exist");
            if ((string)avatar["viveportId"] is string holder && holder != (string)request["ViveportId"])
                return (409, $"Avatar code {key} belongs to another account");
            avatar["viveportId"] = request["ViveportId"];
            return (200, "\"ok\"");
        }

        (int, object) AvatarData(JObject request) =>
            Data["avatars"][(string)request["avatarKey"] ?? ""] is JObject avatar && avatar["modelUrl"] != null
                ? (200, new JObject { ["gender"] = avatar["gender"], ["modelUrl"] = avatar["modelUrl"] }.ToString())
                : (404, $"No avatar data for {request["avatarKey"]}");

        /// <summary>The avatar's picture (an empty answer when it has none), after the avatar's seeded delay.</summary>
        (int, object) AvatarSnapshot(JObject request)
        {
            if (!(Data["avatars"][(string)request["avatarKey"] ?? ""] is JObject avatar)) return (404, $"No snapshot for {request["avatarKey"]}");
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds((double?)avatar["snapshotDelaySeconds"] ?? 0));
            return (200, avatar["snapshot"] == null ? new byte[0] : Convert.FromBase64String((string)avatar["snapshot"]));
        }

        public void Dispose() => listener.Close();
    }
}
