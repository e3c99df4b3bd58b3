// Game-server stand-in: social ids linked to accounts (RequestLinkAccount, RequestUnlinkAccount).
using System;

namespace GameServer
{
    public static partial class Op
    {
        // Client -> server
        public const int RequestLinkAccount = 0x0408;
        public const int RequestUnlinkAccount = 0x0409;

        // Server -> client (same two bytes as RequestUnlinkAccount, the other direction)
        public const int LinkAccountResult = 0x0409;
    }

    public enum LinkAction
    {
        DryRun = 0,
        AcceptLocal = 1,
        AcceptRemote = 2,
        Swap = 3,
        Add = 4
    }

    public enum LinkResult
    {
        Linked = 0,
        Exists = 1,
        Swap = 2,
        NotExists = 3,
        Error = 10
    }

    public partial class Account
    {
        // Social networks 1 VK, 2 FB, 3 Google Play, 4 Apple Game Center, 5 Twitter; one id per network.
        public const int MinSocial = 1;
        public const int MaxSocial = 5;

        public bool HasLink(int social, string userId)
        {
            return Linked.TryGetValue(social, out var link) && link.UserId == userId;
        }
    }

    public partial class World
    {
        // The account that holds this social id, or null.
        public Account FindLinked(int social, string userId)
        {
            foreach (var account in AccountsById.Values)
            {
                if (account.HasLink(social, userId))
                    return account;
            }
            return null;
        }
    }

    public static partial class Packets
    {
        public static byte[] LinkAccountResult(LinkResult result, int level, string accessKey)
        {
            return new WireWriter(Op.LinkAccountResult).D((int) result).D(level).A(accessKey).ToFrame();
        }
    }

    public partial class GameSession
    {
        // 04 08: C action, C social, U userId, A token, U fullName.
        private void OnRequestLinkAccount(WireReader r)
        {
            var action = (LinkAction) r.C();
            var social = (int) r.C();
            var userId = r.U();
            r.A(); // the network's access token: sign-in is not checked here
            var fullName = r.U();

            var account = _player.Account;
            if (social < Account.MinSocial || social > Account.MaxSocial || string.IsNullOrEmpty(userId))
            {
                Send(Packets.LinkAccountResult(LinkResult.Error, 0, ""));
                return;
            }
            var holder = _world.FindLinked(social, userId);
            var other = holder != null && holder != account ? holder : null;
            var link = new LinkedAccount { Social = social, UserId = userId, Name = fullName };

            switch (action)
            {
                case LinkAction.DryRun:
                    // Never LINKED: the client waits for the real request's answer.
                    if (other != null)
                        Send(Packets.LinkAccountResult(LinkResult.Exists, other.Level, ""));
                    else if (account.Linked.ContainsKey(social) && holder != account)
                        Send(Packets.LinkAccountResult(LinkResult.Swap, account.Level, ""));
                    else
                        Send(Packets.LinkAccountResult(LinkResult.NotExists, account.Level, ""));
                    return;

                case LinkAction.Add:
                    // A plain add: the id is free and this network has no id here yet (else EXISTS/SWAP first).
                    if (other != null || (account.Linked.ContainsKey(social) && holder != account))
                        break;
                    account.Linked[social] = link;
                    LinkedDone(account, account.Level, "");
                    return;

                case LinkAction.Swap:
                    if (other != null)
                        break;
                    account.Linked[social] = link;
                    LinkedDone(account, account.Level, "");
                    return;

                case LinkAction.AcceptLocal:
                    // Keep this account: the id moves here (replacing this account's id of that network).
                    if (other != null)
                    {
                        other.Linked.Remove(social);
                        other.Online?.Send(Packets.GameAccountInfo(other));
                    }
                    account.Linked[social] = link;
                    LinkedDone(account, account.Level, "");
                    return;

                case LinkAction.AcceptRemote:
                    // Play the other account: its access token goes back as the key; the client saves it and reconnects.
                    if (other == null)
                        break;
                    other.Linked[social] = link;
                    Console.WriteLine("GameServer: player " + _player.Id + " switches to account " + other.Id);
                    LinkedDone(other, other.Level, other.AccessToken);
                    return;
            }
            Console.WriteLine("GameServer: player " + _player.Id + " link " + action + " of " + social + ":" + userId + " refused");
            Send(Packets.LinkAccountResult(LinkResult.Error, 0, ""));
        }

        private void LinkedDone(Account shown, int level, string key)
        {
            Console.WriteLine("GameServer: player " + _player.Id + " linked, account " + shown.Id + " has " + shown.Linked.Count + " link(s)");
            Send(Packets.LinkAccountResult(LinkResult.Linked, level, key));
            Send(Packets.GameAccountInfo(shown));
        }

        // 04 09: C social. The last link stays (the client refuses it too): the answer is then the unchanged list.
        private void OnRequestUnlinkAccount(WireReader r)
        {
            var social = (int) r.C();
            var account = _player.Account;
            if (account.Linked.Count > 1)
                account.Linked.Remove(social);
            else if (account.Linked.ContainsKey(social))
                Console.WriteLine("GameServer: player " + _player.Id + " unlink of the last link refused");
            Send(Packets.GameAccountInfo(account));
        }
    }
}
