// Game-server stand-in: one TCP client: sends the key, reads frames and answers them through the opcode handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace GameServer
{
    public partial class GameSession
    {
        public const string WelcomeText = "Welcome to the test server";

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly World _world;
        private readonly GameServerInfo _server;
        private readonly object _sendLock = new object();
        private readonly Dictionary<int, Action<WireReader>> _handlers;
        private readonly int _keyInt = Random.Shared.Next();
        private Player _player;
        private volatile bool _closed;

        public GameSession(TcpClient client, World world, GameServerInfo server)
        {
            _client = client;
            _client.NoDelay = true;
            _client.SendTimeout = 5000;
            _stream = client.GetStream();
            _world = world;
            _server = server;
            // Handlers run under World.Sync.
            _handlers = new Dictionary<int, Action<WireReader>>
            {
                [Op.AuthLogin] = OnAuthLogin,
                [Op.Ping] = OnPing,
                [Op.RequestPlay] = OnRequestPlay,
                [Op.RequestMove] = OnRequestMove,
                [Op.RequestAction] = OnRequestAction,
                [Op.RequestSpectate] = OnRequestSpectate,
                [Op.RequestBuy] = OnRequestBuy,
                [Op.RequestSyncInApp] = OnRequestSyncInApp,
                [Op.RequestLinkAccount] = OnRequestLinkAccount,
                [Op.RequestUnlinkAccount] = OnRequestUnlinkAccount,
                [Op.RequestAddFriend] = OnRequestAddFriend,
                [Op.RequestAnswerFriend] = OnRequestAnswerFriend,
                [Op.RequestEditFriend] = OnRequestEditFriend,
                [Op.RequestRemoveFriend] = OnRequestRemoveFriend,
                [Op.RequestFriendList] = OnRequestFriendList,
                [Op.RequestClan] = OnRequestClan,
                [Op.RequestRemoveClanMember] = OnRequestRemoveClanMember,
                [Op.RequestDissolveClan] = OnRequestDissolveClan,
                [Op.CancelClanDissolve] = OnCancelClanDissolve,
                [Op.RequestCreateClan] = OnRequestCreateClan,
                [Op.RequestClanInvite] = OnRequestClanInvite,
                [Op.RequestClanInviteAnswer] = OnRequestClanInviteAnswer,
                [Op.RequestLeaveClan] = OnRequestLeaveClan,
                [Op.RequestEditClan] = OnRequestEditClan,
                [Op.RequestClanRatings] = OnRequestClanRatings
            };
        }

        // Runs on the connection's own thread until the peer goes away.
        public void Run()
        {
            try
            {
                // The client times out unless a byte arrives within 3 s of connecting.
                Send(Packets.Key(_keyInt));
                while (!_closed)
                {
                    var body = FrameIO.ReadBody(_stream);
                    if (body == null)
                        break;
                    Dispatch(new WireReader(body));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidDataException || e is SocketException)
            {
                if (!_closed)
                    Console.WriteLine("GameServer: connection error: " + e.Message);
            }
            finally
            {
                Drop();
                lock (_world.Sync)
                {
                    if (_player != null)
                    {
                        _world.Leave(_player);
                        if (_player.Account.Online == _player)
                            _player.Account.Online = null;
                        _player.Account.LastSeen = DateTime.UtcNow;
                        Console.WriteLine("GameServer: player " + _player.Id + " left");
                    }
                }
            }
        }

        private void Dispatch(WireReader reader)
        {
            if (!_handlers.TryGetValue(reader.Op, out var handler))
            {
                Console.WriteLine("GameServer: ignored packet " + Op.Name(reader.Op));
                return;
            }
            if (_player == null && reader.Op != Op.AuthLogin && reader.Op != Op.Ping)
            {
                Console.WriteLine("GameServer: packet " + Op.Name(reader.Op) + " before login ignored");
                return;
            }
            lock (_world.Sync)
            {
                handler(reader);
            }
        }

        // Safe from any thread; a peer that stops reading is dropped rather than blocking the others.
        public void Send(byte[] frame)
        {
            if (_closed)
                return;
            try
            {
                lock (_sendLock)
                {
                    _stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                Drop();
            }
        }

        // Closes the socket; the read loop then ends and takes the player out of its room.
        private void Drop()
        {
            _closed = true;
            _client.Close();
        }

        private void OnAuthLogin(WireReader r)
        {
            var key = r.D();
            var protocol = r.D();
            var accessToken = r.A();
            var desiredRoom = r.D();
            var roomType = (RoomType) r.D();
            r.D(); // referer

            if (_player != null)
                return;
            if (protocol != _world.LoginProtocol)
            {
                Send(Packets.AuthLoginResult(1, 0));
                return;
            }
            if (key != _keyInt || string.IsNullOrEmpty(accessToken))
            {
                Send(Packets.AuthLoginResult(2, 0));
                return;
            }

            var account = _world.GetOrCreateAccount(accessToken);
            // A second login of the same account replaces the first connection.
            var previous = account.Online;
            if (previous != null)
            {
                _world.Leave(previous);
                previous.Kick();
            }
            _player = new Player { Account = account, Send = Send, Kick = Drop, ClanTag = _world.ClanTagOf(account) };
            account.Online = _player;
            account.LastSeen = DateTime.UtcNow;

            Send(Packets.AuthLoginResult(0, account.Id));
            // Prices before coins: the shop items weigh the coins against the prices they hold when the coins change.
            Send(Packets.ShopInfo(Shop.Catalogue));
            Send(Packets.MyPlayerInfo(account));
            // A member's client knows its clan (the leader's invite button in the chat) only from ClanInfo.
            if (account.ClanId > 0)
                _world.SendClanInfo(account, account.ClanId);
            Send(Packets.GameAccountInfo(account));
            // The client knows its friends (leaderboard colours, markers) only from FriendList.
            _world.SendFriendList(account);
            Send(Packets.SendMessage(WelcomeText));
            JoinRoom(_world.FindRoom(_server, desiredRoom, roomType));
        }

        private void JoinRoom(Room room)
        {
            _world.Join(_player, room);
            Send(Packets.RoomJoined(room));
            foreach (var other in room.Players)
            {
                if (other != _player && other.Playing)
                    Send(Packets.PlayerConnected(other));
            }
            foreach (var frame in Packets.SpawnObjects(room.Objects.Values.ToList(), false))
                Send(frame);
            Send(Packets.RoomJoinEnd());
            Console.WriteLine("GameServer: player " + _player.Id + " joined room " + room.Id + " (" + room.Type + ", server " + room.Server.Id + ")");
        }

        private void OnPing(WireReader r)
        {
            Send(Packets.Pong());
        }
    }
}
