// Game-server stand-in: friendships (a tag per side), pending friend requests and the FriendList packet.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public static partial class Op
    {
        public const int RequestAddFriend = 0x0401;
        public const int FriendRequest = 0x0402;
        public const int RequestAnswerFriend = 0x0403;
        public const int FriendList = 0x0404;
        public const int RequestEditFriend = 0x0405;
        public const int RequestRemoveFriend = 0x0406;
        public const int RequestFriendList = 0x0407;
    }

    public class PendingFriendRequest
    {
        public int Id;
        public int FromId;
        public int ToId;
        public string Tag = "";
        public DateTime LastChatNotice;
    }

    public partial class Account
    {
        public const int MaxTagLength = 32;

        // The name last played under, kept while offline; the name last sent in chat, for accounts that have not played yet.
        public string LastName = "";
        public string ChatName = "";

        public string SocialName
        {
            get
            {
                if (!string.IsNullOrEmpty(Nick))
                    return Nick;
                if (!string.IsNullOrEmpty(LastName))
                    return LastName;
                return string.IsNullOrEmpty(ChatName) ? "Player " + Id : ChatName;
            }
        }

        // Seconds since the account was last connected; 0 while online.
        public int SecondsOffline
        {
            get { return Online != null ? 0 : Math.Max(0, (int) (DateTime.UtcNow - LastSeen).TotalSeconds); }
        }

        public static string CleanTag(string tag)
        {
            tag = (tag ?? "").Trim();
            return tag.Length > MaxTagLength ? tag.Substring(0, MaxTagLength) : tag;
        }
    }

    public partial class World
    {
        public const int AnswerAccept = 0;
        public const int AnswerDecline = 1;
        public const int AnswerBusy = 2;

        private readonly Dictionary<int, PendingFriendRequest> _friendRequests = new Dictionary<int, PendingFriendRequest>();
        private int _nextFriendRequestId = 1;

        public Account FindAccount(int id)
        {
            return AccountsById.TryGetValue(id, out var account) ? account : null;
        }

        public PendingFriendRequest FindFriendRequest(int fromId, int toId)
        {
            return _friendRequests.Values.FirstOrDefault(r => r.FromId == fromId && r.ToId == toId);
        }

        // Keeps (or refreshes) the pending request from -> to; null when it makes no sense (self, unknown, already friends).
        public PendingFriendRequest AddFriendRequest(Account from, int toId, string tag)
        {
            var to = FindAccount(toId);
            if (to == null || to == from || from.Friends.ContainsKey(toId))
                return null;
            var request = FindFriendRequest(from.Id, toId);
            if (request == null)
            {
                request = new PendingFriendRequest { Id = _nextFriendRequestId++, FromId = from.Id, ToId = toId };
                _friendRequests.Add(request.Id, request);
                if (!to.FriendRequestsFrom.Contains(from.Id))
                    to.FriendRequestsFrom.Add(from.Id);
            }
            if (tag != null)
                request.Tag = Account.CleanTag(tag);
            return request;
        }

        // The answerer names the request by its id, or by the requester's id when the id is -1.
        public void AnswerFriendRequest(Account answerer, int requestId, int answer, int requesterId)
        {
            PendingFriendRequest request;
            if (requestId >= 0)
                _friendRequests.TryGetValue(requestId, out request);
            else
                request = FindFriendRequest(requesterId, answerer.Id);
            if (request == null || request.ToId != answerer.Id)
            {
                // A clan invite that comes while a request is open is answered busy with this packet too.
                if (answer == AnswerBusy && requestId < 0 && _clanInvites.Any(i => i.TargetId == answerer.Id && i.InviterId == requesterId))
                    TellChat(requesterId, answerer.SocialName + " is busy");
                return;
            }
            // A busy answer keeps the request and tells the requester's chat.
            if (answer == AnswerBusy)
            {
                TellChat(request.FromId, answerer.SocialName + " is busy");
                return;
            }

            _friendRequests.Remove(request.Id);
            answerer.FriendRequestsFrom.Remove(request.FromId);
            NoteAnswer("friend", answerer.Id, request.FromId, request.FromId);
            var requester = FindAccount(request.FromId);
            if (answer != AnswerAccept || requester == null)
                return;

            requester.Friends[answerer.Id] = request.Tag;
            if (!answerer.Friends.ContainsKey(requester.Id))
                answerer.Friends[requester.Id] = "";
            // A crossed request the other way is settled by this answer too.
            var crossed = FindFriendRequest(answerer.Id, requester.Id);
            if (crossed != null)
            {
                _friendRequests.Remove(crossed.Id);
                requester.FriendRequestsFrom.Remove(answerer.Id);
            }
            SendFriendList(requester);
            SendFriendList(answerer);
            Console.WriteLine("GameServer: " + requester.Id + " and " + answerer.Id + " are friends");
        }

        public void EditFriend(Account account, int friendId, string tag)
        {
            if (!account.Friends.ContainsKey(friendId))
                return;
            account.Friends[friendId] = Account.CleanTag(tag);
            SendFriendList(account);
        }

        public void RemoveFriend(Account account, int friendId)
        {
            var friend = FindAccount(friendId);
            if (!account.Friends.Remove(friendId))
                return;
            SendFriendList(account);
            if (friend != null && friend.Friends.Remove(account.Id))
                SendFriendList(friend);
        }

        public void SendFriendList(Account account)
        {
            account.Online?.Send(Packets.FriendList(this, account));
        }
    }

    public static partial class Packets
    {
        public static byte[] FriendRequest(int requestId, Account from)
        {
            return new WireWriter(Op.FriendRequest).D(requestId).U(from.SocialName).D(from.Level).ToFrame();
        }

        // Online friends first, then by name.
        public static byte[] FriendList(World world, Account owner)
        {
            var friends = owner.Friends
                .Select(f => (Friend: world.FindAccount(f.Key), Tag: f.Value))
                .Where(f => f.Friend != null)
                .OrderBy(f => f.Friend.Online == null)
                .ThenBy(f => f.Friend.SocialName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            var w = new WireWriter(Op.FriendList).D(friends.Count);
            foreach (var (friend, tag) in friends)
            {
                w.D(friend.Id).U(tag).U(friend.SocialName).H(friend.Level);
                WritePresence(w, friend);
            }
            return w.ToFrame();
        }

        // C online, D seconds offline, A cluster, H serverId, C roomType, H roomId (None and zeros when not in a room).
        public static void WritePresence(WireWriter w, Account a)
        {
            var room = a.Online?.Room;
            w.C(a.Online != null ? 1 : 0).D(a.SecondsOffline);
            if (room != null)
                w.A(room.Server.Cluster).H(room.Server.Id).C((int) room.Type).H(room.Id);
            else
                w.A("").H(0).C((int) RoomType.None).H(0);
        }
    }

    public partial class GameSession
    {
        private void OnRequestAddFriend(WireReader r)
        {
            var targetId = r.D();
            var tag = r.U();
            var fromChat = r.C() == 1;
            var me = _player.Account;
            var request = _world.AddFriendRequest(me, targetId, tag);
            if (request == null)
                return;
            var target = _world.FindAccount(targetId);
            // From the chat the request also went over the chat socket; the packet is sent only when that cannot reach.
            var chatReaches = fromChat && _world.HasChat(me.Id) && _world.HasChat(targetId);
            if (target.Online != null && !chatReaches)
                target.Online.Send(Packets.FriendRequest(request.Id, me));
            Console.WriteLine("GameServer: friend request " + request.Id + " from " + me.Id + " to " + targetId);
        }

        private void OnRequestAnswerFriend(WireReader r)
        {
            var requestId = r.D();
            var answer = r.D();
            var requesterId = r.D();
            _world.AnswerFriendRequest(_player.Account, requestId, answer, requesterId);
        }

        private void OnRequestEditFriend(WireReader r)
        {
            var friendId = r.D();
            _world.EditFriend(_player.Account, friendId, r.U());
        }

        private void OnRequestRemoveFriend(WireReader r)
        {
            _world.RemoveFriend(_player.Account, r.D());
        }

        private void OnRequestFriendList(WireReader r)
        {
            _world.SendFriendList(_player.Account);
        }
    }
}
