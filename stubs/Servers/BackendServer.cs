// Stand-in for the meeting backend and the services the program talks to (not their code): a small HTTP server on
// 127.0.0.1, in memory, whose answers are computed from the request and the seed data in backend-seed.json beside it.
// A path ending in "/" serves every path below it.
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
    public partial class BackendServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<JObject, (int status, object body)>> routes;
        /// <summary>The seed data, changed by the requests that store something.</summary>
        public JObject Data { get; }
        public string Url { get; }
        /// <summary>The room server the backend hands out.</summary>
        public RoomRelay Relay { get; } = new RoomRelay();
        readonly long started = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public BackendServer()
        {
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Servers", "backend-seed.json")));
            routes = new Dictionary<string, Func<JObject, (int, object)>>
            {
                ["/api/room/join"] = JoinRoom,
                ["/api/room/relay"] = r => (200, new JObject { ["host"] = "127.0.0.1", ["port"] = Relay.Port }.ToString()),
                ["/api/avatar/register"] = RegisterAvatarKey,
                ["/api/avatar/data"] = AvatarData,
                ["/api/avatar/snapshot"] = AvatarSnapshot,
                ["/api/org/meetings/by-type"] = r => Meetings(m => (string)m["orgId"] == (string)r["orgId"] && (string)m["orgMeetingType"] == (string)r["orgMeetingType"]),
                ["/api/org/meetings/multiple"] = r => Meetings(m => r["orgIds"].Values<string>().Contains((string)m["orgId"])),
                ["/api/org/meetings/all"] = r => Meetings(m => (string)m["orgId"] == (string)r["orgId"]),
                ["/api/org/meeting-type"] = MeetingType,
                ["/api/org/user-validation"] = r => (200, IsOrgMember(Meeting((string)r["roomToken"]), (string)r["_user"]) ? "\"valid\"" : "\"invalid\""),
                ["/api/room/lock-status"] = r => (200, Data["lockedRooms"].Values<string>().Contains((string)r["roomToken"]) ? "\"lock\"" : "\"unlock\""),
                ["/api/dynamic-session/time-period"] = SessionsInWindow,
                ["/api/dynamic-session/user-validation"] = DynamicSpaceValidation,
                ["/api/user/selected-org"] = SaveSelectedOrg,
                ["/api/omc/user-buildings"] = UserBuildings,
                ["/api/room/models"] = r => (200, new JObject { ["models"] = RoomModels((string)r["roomToken"]) }.ToString()),
                ["/api/room/models/remove"] = RemoveRoomModel,
                ["/api/room/models/publish-by-room-creator"] = PublishByRoomCreator,
                ["/api/omc/space-info"] = r => Meeting((string)r["token"]) is JToken space
                    ? (200, new JObject { ["space"] = new JObject { ["is_owner"] = (string)space["owner"] == (string)r["_user"] } }.ToString()) : (404, $"No space {r["token"]}"),
            };
            AddAiRoutes();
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
                    request["_user"] = context.Request.Headers["AuthKey"];
                    var path = context.Request.Url.AbsolutePath;
                    request["_path"] = path;
                    var route = routes.TryGetValue(path, out var exact) ? exact
                        : routes.Where(r => r.Key.EndsWith("/") && path.StartsWith(r.Key)).Select(r => r.Value).FirstOrDefault();
                    lock (Data) answer = route != null ? route(request) : (404, "No such endpoint");
                }
                catch (Exception e) { answer = (400, e.Message); }
                var bytes = answer.body as byte[] ?? Encoding.UTF8.GetBytes((string)answer.body);
                try
                {
                    context.Response.StatusCode = answer.status;
                    context.Response.ContentType = answer.body is byte[] ? "application/octet-stream" : "application/json";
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

        JToken Meeting(string token) => Data["meetings"].FirstOrDefault(m => (string)m["roomToken"] == token);

        bool IsOrgMember(JToken meeting, string userId) =>
            meeting != null && Data["orgs"].Any(o => (string)o["orgId"] == (string)meeting["orgId"] && o["members"].Values<string>().Contains(userId));

        static JObject MeetingModel(JToken meeting) => new JObject
        {
            ["roomToken"] = meeting["roomToken"], ["orgMeetingType"] = meeting["orgMeetingType"], ["belongToContainer"] = meeting["belongToContainer"] ?? ""
        };

        (int, object) Meetings(Func<JToken, bool> which) =>
            (200, new JObject { ["meetings"] = new JArray(Data["meetings"].Where(which).Select(MeetingModel)) }.ToString());

        (int, object) MeetingType(JObject request) =>
            Meeting((string)request["roomToken"]) is JToken meeting ? (200, MeetingModel(meeting).ToString()) : (404, $"No meeting {request["roomToken"]}");

        /// <summary>Session times in the seed are minutes from when the server started.</summary>
        IEnumerable<JObject> Sessions(string token) => Data["dynamicSessions"].Where(d => (string)d["token"] == token).Select(d => new JObject
        {
            ["sessionStartTime"] = started + 60 * (long)d["startMinutes"], ["sessionEndTime"] = started + 60 * (long)d["endMinutes"],
            ["removed"] = d["removed"], ["creatorAccountId"] = d["creatorAccountId"], ["invitees"] = d["invitees"]
        });

        (int, object) SessionsInWindow(JObject request) => (200, new JObject
        {
            ["sessions"] = new JArray(Sessions((string)request["token"])
                .Where(d => (long)d["sessionStartTime"] < (long)request["endTimestamp"] && (long)d["sessionEndTime"] > (long)request["startTimestamp"]))
        }.ToString());

        /// <summary>Valid for a member of the space's org, or for one invited to the session running now.</summary>
        (int, object) DynamicSpaceValidation(JObject request)
        {
            var user = (string)request["_user"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool invited = Sessions((string)request["token"]).Any(d => !(bool)d["removed"] && (long)d["sessionStartTime"] <= now && now < (long)d["sessionEndTime"]
                && (d["invitees"]?.Values<string>().Contains(user) ?? false));
            return (200, invited || IsOrgMember(Meeting((string)request["token"]), user) ? "\"valid\"" : "\"invalid\"");
        }

        (int, object) SaveSelectedOrg(JObject request)
        {
            Data["selectedOrgs"][(string)request["_user"] ?? ""] = new JObject { ["orgId"] = request["orgId"], ["containerToken"] = request["containerToken"] };
            return (200, "\"ok\"");
        }

        /// <summary>The buildings (containers) of the user's orgs.</summary>
        (int, object) UserBuildings(JObject request)
        {
            var user = (string)request["userId"];
            var buildings = Data["meetings"].Where(m => (string)m["orgMeetingType"] == "container" && IsOrgMember(m, user))
                .Select(m => new JObject { ["building_id"] = m["roomToken"], ["is_owner"] = (string)m["owner"] == user });
            return (200, new JObject { ["buildings"] = new JArray(buildings) }.ToString());
        }

        JArray RoomModels(string token) => (JArray)(Data["roomModels"][token ?? ""] ??= new JArray());

        /// <summary>Only the model's owner stops sharing it.</summary>
        (int, object) RemoveRoomModel(JObject request)
        {
            var model = RoomModels((string)request["roomToken"]).FirstOrDefault(m => (long)m["modelId"] == (long)request["id"]);
            if (model == null) return (404, $"No model {request["id"]} in the room");
            if ((string)model["modelControlOwner"] != (string)request["_user"]) return (403, "Only the model's owner can stop sharing it");
            model.Remove();
            return (200, "\"ok\"");
        }

        /// <summary>The room's creator may mark any of its models; anyone else only their own.</summary>
        (int, object) PublishByRoomCreator(JObject request)
        {
            var user = (string)request["_user"];
            var room = Data["rooms"].FirstOrDefault(r => (string)r["token"] == (string)request["belongRoomToken"]);
            var models = RoomModels((string)request["belongRoomToken"]).Where(m => request["ids"].Values<long>().Contains((long)m["modelId"])).ToList();
            bool allowed = (string)request["byRoomCreator"] == "True" ? (string)room?["creator"] == user : models.All(m => (string)m["modelControlOwner"] == user);
            if (!allowed) return (403, "Not allowed to change these models");
            models.ForEach(m => m["isPublishedByRoomCreator"] = request["isPublishedByRoomCreator"]);
            return (200, "\"ok\"");
        }

        public void Dispose()
        {
            listener.Close();
            Relay.Dispose();
        }
    }
}
