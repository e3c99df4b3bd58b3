// Game-server stand-in: the HTTP side on 127.0.0.1: the server list at /serverlist.php and the chat WebSocket at /chat.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public partial class HttpFront
    {
        private readonly World _world;
        private readonly int _httpPort;
        private readonly int _minBundle;
        private readonly HttpListener _listener = new HttpListener();

        public HttpFront(World world, int httpPort, int minBundle)
        {
            _world = world;
            _httpPort = httpPort;
            _minBundle = minBundle;
            _listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/serverlist.php":
                        Reply(context, 200, "application/json; charset=utf-8", ServerList(context.Request.QueryString["bundleCode"]));
                        break;
                    case "/chat":
                        _ = ServeChat(context);
                        break;
                    default:
                        Reply(context, 404, "text/plain", "not found");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: http error: " + e.Message);
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public string ServerList(string bundleCodeText)
        {
            if (!int.TryParse(bundleCodeText, out var bundleCode) || bundleCode < _minBundle)
            {
                return new JsonObject
                {
                    ["error_code"] = "100",
                    ["error_msg"] = "update required",
                    ["ads"] = null,
                    ["clusters"] = null,
                    ["chat"] = null
                }.ToJsonString();
            }

            var clusters = new JsonObject();
            lock (_world.Sync)
            {
                foreach (var server in _world.Servers.Take(_world.ListedServers))
                {
                    var rooms = new JsonArray();
                    var online = 0;
                    foreach (var room in _world.Rooms)
                    {
                        if (room.Server != server)
                            continue;
                        online += room.Players.Count;
                        rooms.Add(new JsonObject { ["id"] = room.Id, ["online"] = room.Players.Count, ["type"] = (int) room.Type });
                    }
                    if (clusters[server.Cluster] == null)
                        clusters[server.Cluster] = new JsonObject { ["servers"] = new JsonObject() };
                    clusters[server.Cluster]["servers"][server.Id.ToString()] = new JsonObject
                    {
                        ["server_id"] = server.Id,
                        ["protocol"] = World.Protocol,
                        ["cluster"] = server.Cluster,
                        ["ip"] = "127.0.0.1",
                        ["host"] = null,
                        ["ws"] = null,
                        ["wss"] = null,
                        ["https"] = "http://127.0.0.1:" + _httpPort,
                        ["port"] = server.Port,
                        ["online"] = online,
                        ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ["rooms"] = rooms
                    };
                }
            }

            return new JsonObject
            {
                ["error_code"] = null,
                ["error_msg"] = null,
                ["ads"] = null,
                ["clusters"] = clusters,
                ["chat"] = new JsonObject
                {
                    ["uri"] = "ws://127.0.0.1:" + _httpPort + "/chat",
                    ["secureUri"] = "",
                    ["rooms"] = string.Join(",", World.ChatRoomNames.Take(_world.ListedChatRooms))
                }
            }.ToJsonString();
        }
    }
}
