// Game-server stand-in: the chat WebSocket at /chat: rooms of sockets relaying JSON text actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
    // One open chat socket; everything it sends goes through Outbox, so a single loop writes to the socket.
    public class ChatClient
    {
        public readonly WebSocket Socket;
        public readonly Channel<string> Outbox = Channel.CreateBounded<string>(new BoundedChannelOptions(256) { FullMode = BoundedChannelFullMode.DropWrite });
        public Account Account;
        public string Room;

        public ChatClient(WebSocket socket)
        {
            Socket = socket;
        }

        public void Send(JsonNode json)
        {
            Outbox.Writer.TryWrite(json.ToJsonString());
        }

        public async Task RunSendLoop()
        {
            try
            {
                await foreach (var text in Outbox.Reader.ReadAllAsync())
                {
                    if (Socket.State != WebSocketState.Open)
                        break;
                    // A peer that stops reading for 5 s is aborted rather than holding the queue.
                    using var timeout = new CancellationTokenSource(5000);
                    await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, timeout.Token);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
            {
            }
        }
    }

    public class ChatLine
    {
        public string Name;
        public string Text;
        public int UserId;
        public int Level;
        public int ClanId;
        public string ClanTag;
        public DateTime At = DateTime.UtcNow;

        public JsonObject ToJson()
        {
            return new JsonObject
            {
                ["action"] = "message",
                ["name"] = Name,
                ["message"] = Text,
                ["userId"] = UserId,
                ["level"] = Level,
                ["secondsAgo"] = Math.Max(0, (int) (DateTime.UtcNow - At).TotalSeconds),
                ["clanId"] = ClanId,
                ["clanTag"] = ClanTag
            };
        }

        public static ChatLine FromSystem(string text)
        {
            return new ChatLine { Name = "System", Text = text, UserId = -1, ClanTag = "" };
        }
    }

    public class ChatReport
    {
        public int ReporterId;
        public int UserId;
        public string Nick;
        public string Message;
        public DateTime At = DateTime.UtcNow;
    }

    public partial class World
    {
        private const int ChatHistoryKept = 30;
        private const int ChatHistorySent = 15;
        private const int ChatMessageMax = 200;
        private const int AnswerMemorySeconds = 60;
        public static readonly string[] ChatRoomNames = { "eu", "ru", "en" };

        // How many of ChatRoomNames the server list names (--chat-rooms).
        public int ListedChatRooms = ChatRoomNames.Length;

        public readonly List<ChatReport> ChatReports = new List<ChatReport>();
        private readonly List<ChatClient> _chatClients = new List<ChatClient>();
        private readonly Dictionary<string, Queue<ChatLine>> _chatHistory = new Dictionary<string, Queue<ChatLine>>();
        // Who to tell about an answer already handled over TCP: (kind, answerer, requester or clan) -> (when, whom).
        private readonly Dictionary<(string, int, int), (DateTime At, int NotifyId)> _recentAnswers = new Dictionary<(string, int, int), (DateTime, int)>();

        public bool HasChat(int accountId)
        {
            return _chatClients.Any(c => c.Account != null && c.Account.Id == accountId);
        }

        // Sends to every chat socket of the account; false when it has none.
        public bool SendChatAction(int accountId, JsonNode json)
        {
            var reached = false;
            foreach (var client in _chatClients)
            {
                if (client.Account != null && client.Account.Id == accountId)
                {
                    client.Send(json);
                    reached = true;
                }
            }
            return reached;
        }

        // {"action", "userId", "clanId", "clanTag", "level", "name"} describing the sender.
        public JsonObject ChatAction(string action, Account from, Clan clan)
        {
            return new JsonObject
            {
                ["action"] = action,
                ["userId"] = from.Id,
                ["clanId"] = clan?.Id ?? 0,
                ["clanTag"] = clan?.Tag ?? "",
                ["level"] = from.Level,
                ["name"] = from.SocialName
            };
        }

        private void NoteAnswer(string kind, int answererId, int otherId, int notifyId)
        {
            foreach (var old in _recentAnswers.Where(p => (DateTime.UtcNow - p.Value.At).TotalSeconds > AnswerMemorySeconds).Select(p => p.Key).ToList())
                _recentAnswers.Remove(old);
            _recentAnswers[(kind, answererId, otherId)] = (DateTime.UtcNow, notifyId);
        }

        private int RecentAnswerNotify(string kind, int answererId, int otherId)
        {
            return _recentAnswers.TryGetValue((kind, answererId, otherId), out var a) && (DateTime.UtcNow - a.At).TotalSeconds <= AnswerMemorySeconds ? a.NotifyId : 0;
        }

        public void LeaveChat(ChatClient client)
        {
            _chatClients.Remove(client);
        }

        // One text frame from a chat socket; callers hold Sync.
        public void OnChatText(ChatClient client, string text)
        {
            JsonObject json;
            try
            {
                json = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                json = null;
            }
            if (json == null)
                return;
            var action = Str(json, "action");
            if (action == "join")
            {
                JoinChat(client, Str(json, "deviceId"), Str(json, "room"));
                return;
            }
            var me = client.Account;
            if (me == null)
                return;
            switch (action)
            {
                case "message":
                    ChatMessage(client, Str(json, "name"), Str(json, "message"));
                    break;
                case "report":
                    var report = new ChatReport { ReporterId = me.Id, UserId = Int(json, "userId"), Nick = Str(json, "nick"), Message = Str(json, "message") };
                    ChatReports.Add(report);
                    Console.WriteLine("GameServer: chat report by " + me.Id + " on " + report.UserId + " (" + report.Nick + "): " + report.Message);
                    client.Send(ChatLine.FromSystem("Report on " + report.Nick + " received").ToJson());
                    break;
                case "requestFriend":
                    var request = AddFriendRequest(me, Int(json, "targetId"), null);
                    if (request != null && (DateTime.UtcNow - request.LastChatNotice).TotalSeconds >= ChatNoticeRepeatSeconds
                        && SendChatAction(request.ToId, ChatAction("friendRequest", me, ClanOf(me))))
                        request.LastChatNotice = DateTime.UtcNow;
                    break;
                case "requestClanInvite":
                    InviteToClan(me, Int(json, "targetId"));
                    break;
                case "friendAnswer":
                    var requesterId = Int(json, "requesterId");
                    if (FindFriendRequest(requesterId, me.Id) != null || RecentAnswerNotify("friend", me.Id, requesterId) != 0)
                        TellChat(requesterId, me.SocialName + (Bool(json, "answer") ? " accepted" : " declined") + " your friend request");
                    break;
                case "clanInviteAnswer":
                    var clanId = Int(json, "requesterId");
                    var inviterId = FindClanInvite(me.Id, clanId)?.InviterId ?? RecentAnswerNotify("clan", me.Id, clanId);
                    if (inviterId != 0)
                        TellChat(inviterId, me.SocialName + (Bool(json, "answer") ? " accepted" : " declined") + " your clan invitation");
                    break;
                default:
                    Console.WriteLine("GameServer: chat action ignored: " + action);
                    break;
            }
        }

        private void TellChat(int accountId, string text)
        {
            SendChatAction(accountId, ChatLine.FromSystem(text).ToJson());
        }

        // The access token names the account; the last lines of the room follow (or a greeting, so the spinner goes).
        private void JoinChat(ChatClient client, string token, string room)
        {
            if (string.IsNullOrEmpty(token))
                return;
            room = (room ?? "").Trim();
            if (room.Length == 0 || room.Length > 16)
                room = "eu";
            client.Account = GetOrCreateAccount(token);
            client.Room = room;
            if (!_chatClients.Contains(client))
                _chatClients.Add(client);
            if (_chatHistory.TryGetValue(room, out var history) && history.Count > 0)
            {
                foreach (var line in history.Skip(Math.Max(0, history.Count - ChatHistorySent)))
                    client.Send(line.ToJson());
            }
            else
            {
                client.Send(ChatLine.FromSystem("Welcome to the " + room + " chat").ToJson());
            }
            Console.WriteLine("GameServer: chat join of " + client.Account.Id + " to " + room);
        }

        private void ChatMessage(ChatClient client, string name, string text)
        {
            var me = client.Account;
            text = (text ?? "").Trim();
            if (text.Length == 0)
                return;
            if (text.Length > ChatMessageMax)
                text = text.Substring(0, ChatMessageMax);
            name = (name ?? "").Trim();
            if (name.Length > 0)
                me.ChatName = name.Length > 24 ? name.Substring(0, 24) : name;
            var clan = ClanOf(me);
            var line = new ChatLine { Name = me.SocialName, Text = text, UserId = me.Id, Level = me.Level, ClanId = clan?.Id ?? 0, ClanTag = clan?.Tag ?? "" };
            if (!_chatHistory.TryGetValue(client.Room, out var history))
                _chatHistory[client.Room] = history = new Queue<ChatLine>();
            history.Enqueue(line);
            while (history.Count > ChatHistoryKept)
                history.Dequeue();
            var json = line.ToJson();
            foreach (var other in _chatClients)
            {
                if (other.Room == client.Room)
                    other.Send(json);
            }
        }

        private static string Str(JsonObject json, string key)
        {
            return json[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "";
        }

        private static int Int(JsonObject json, string key)
        {
            if (json[key] is not JsonValue v)
                return 0;
            if (v.TryGetValue<int>(out var i))
                return i;
            return v.TryGetValue<string>(out var s) && int.TryParse(s, out i) ? i : 0;
        }

        private static bool Bool(JsonObject json, string key)
        {
            if (json[key] is not JsonValue v)
                return false;
            if (v.TryGetValue<bool>(out var b))
                return b;
            return v.TryGetValue<int>(out var i) && i != 0;
        }
    }

    public partial class HttpFront
    {
        private const int ChatFrameMax = 16 * 1024;

        private async Task ServeChat(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                Reply(context, 400, "text/plain", "websocket expected");
                return;
            }
            WebSocket socket;
            try
            {
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            }
            catch (Exception e) when (e is WebSocketException || e is HttpListenerException || e is InvalidOperationException)
            {
                Console.WriteLine("GameServer: chat handshake failed: " + e.Message);
                return;
            }
            var client = new ChatClient(socket);
            var sending = client.RunSendLoop();
            var closeStatus = WebSocketCloseStatus.NormalClosure;
            try
            {
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (message.Length > ChatFrameMax)
                    {
                        closeStatus = WebSocketCloseStatus.MessageTooBig;
                        break;
                    }
                    if (!result.EndOfMessage)
                        continue;
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int) message.Length);
                        lock (_world.Sync)
                        {
                            _world.OnChatText(client, text);
                        }
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is HttpListenerException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: chat error: " + e);
            }
            finally
            {
                lock (_world.Sync)
                {
                    _world.LeaveChat(client);
                }
                client.Outbox.Writer.TryComplete();
                await sending;
                try
                {
                    if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                    {
                        using var timeout = new CancellationTokenSource(2000);
                        await socket.CloseOutputAsync(closeStatus, "", timeout.Token);
                    }
                }
                catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
                {
                }
                socket.Dispose();
                if (client.Account != null)
                    Console.WriteLine("GameServer: chat of " + client.Account.Id + " closed");
            }
        }
    }
}
