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
        readonly Dictionary<string, Func<JObject, (int status, string body)>> routes;
        /// <summary>The seed data, changed by the requests that store something.</summary>
        public JObject Data { get; }
        public string Url { get; }

        public BackendServer()
        {
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Servers", "backend-seed.json")));
            routes = new Dictionary<string, Func<JObject, (int, string)>>
            {
                ["/api/room/join"] = JoinRoom,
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
                (int status, string body) answer;
                try
                {
                    var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    var request = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    lock (Data)
                        answer = routes.TryGetValue(context.Request.Url.AbsolutePath, out var route) ? route(request) : (404, "No such endpoint");
                }
                catch (Exception e) { answer = (400, e.Message); }
                var bytes = Encoding.UTF8.GetBytes(answer.body);
                context.Response.StatusCode = answer.status;
                context.Response.ContentType = answer.body.StartsWith("{") || answer.body.StartsWith("\"") ? "application/json" : "text/plain";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        (int, string) JoinRoom(JObject request)
        {
            var room = Data["rooms"].FirstOrDefault(r => (string)r["roomId"] == (string)request["roomId"]);
            if (room == null) return (404, $"Room {request["roomId"]} does not exist");
            if ((string)room["password"] != (string)request["password"]) return (403, "Wrong room password");
            var answer = (JObject)room.DeepClone();
            answer.Remove("password");
            return (200, answer.ToString());
        }

        public void Dispose() => listener.Close();
    }
}
