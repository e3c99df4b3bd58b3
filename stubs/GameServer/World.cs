// Game-server stand-in: the in-memory state (accounts by access token, servers, rooms with their players and objects).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public enum RoomType
    {
        FFA = 0,
        None = 1,
        Team = 2,
        Tutorial = 3
    }

    public enum BattleObjectType
    {
        Food = 0,
        Blob = 1,
        Virus = 2,
        Mass = 3
    }

    public enum GoodType
    {
        Skin = 0,
        Smile = 1,
        Boost = 2,
        Coins = 3,
        CoinsVideo = 4
    }

    public enum BoostType
    {
        Mass = 0,
        Union = 1,
        ShowMass = 2
    }

    public class LinkedAccount
    {
        public int Social;
        public string UserId;
        public string Name;
    }

    public partial class Account
    {
        public int Id;
        public string AccessToken;
        public string Nick = "";
        public int Coins = 100;
        public int Level = 1;
        public long Exp;
        public int VideosLeft = 5;
        public int SelectedSkin;
        public bool SkinsUnlocked;
        public int ClanId;
        public int ClanPerms;
        public Dictionary<int, int> Smiles = new Dictionary<int, int>();
        public Dictionary<int, DateTime> Skins = new Dictionary<int, DateTime>();
        public Dictionary<BoostType, DateTime> Boosts = new Dictionary<BoostType, DateTime>();
        public Dictionary<int, string> Friends = new Dictionary<int, string>();
        public List<int> FriendRequestsFrom = new List<int>();
        public Dictionary<int, LinkedAccount> Linked = new Dictionary<int, LinkedAccount>();
        public DateTime LastSeen = DateTime.UtcNow;
        // The player of the live connection, null when offline.
        public Player Online;

        public int SecondsLeft(BoostType boost)
        {
            return Boosts.TryGetValue(boost, out var until) ? SecondsUntil(until) : 0;
        }

        public static int SecondsUntil(DateTime until)
        {
            return Math.Max(0, (int) Math.Ceiling((until - DateTime.UtcNow).TotalSeconds));
        }
    }

    // One connection's presence in a room; the room sends to it through Send.
    public partial class Player
    {
        public Account Account;
        public Room Room;
        public Action<byte[]> Send;
        public Action Kick;
        public bool Playing;
        public string Name = "";
        public int Skin;
        public int Material;
        public byte R = 255;
        public byte G = 255;
        public byte B = 255;
        public int Team;
        public string ClanTag = "";

        public int Id
        {
            get { return Account.Id; }
        }
    }

    public class BattleObject
    {
        public int Id;
        public BattleObjectType Type;
        public int Owner = -1;
        public float Mass;
        public float X;
        public float Y;
        public float VX;
        public float VY;
        public byte R = 255;
        public byte G = 255;
        public byte B = 255;
        public int Skin;
        public int Material;
    }

    public class GameServerInfo
    {
        public int Id;
        public string Cluster;
        public int Port;
    }

    public partial class Room
    {
        // The board's side; set from the command line (a smaller board lets cells meet in a short run).
        public static int BoardSize = 2000;

        public readonly int Id;
        public readonly GameServerInfo Server;
        public readonly RoomType Type;
        public readonly List<Player> Players = new List<Player>();
        public readonly Dictionary<int, BattleObject> Objects = new Dictionary<int, BattleObject>();
        private readonly Random _random = new Random();
        private int _nextObjectId = 1;

        public Room(int id, GameServerInfo server, RoomType type)
        {
            Id = id;
            Server = server;
            Type = type;
        }

        public BattleObject Add(BattleObject obj)
        {
            obj.Id = _nextObjectId++;
            Objects.Add(obj.Id, obj);
            return obj;
        }

        public BattleObject AddFood()
        {
            var half = BoardSize / 2f;
            return Add(new BattleObject
            {
                Type = BattleObjectType.Food,
                Mass = 1,
                X = (float) (_random.NextDouble() * BoardSize - half),
                Y = (float) (_random.NextDouble() * BoardSize - half),
                R = (byte) _random.Next(64, 256),
                G = (byte) _random.Next(64, 256),
                B = (byte) _random.Next(64, 256)
            });
        }

        public void Broadcast(byte[] frame, Player except)
        {
            foreach (var player in Players)
            {
                if (player != except)
                    player.Send(frame);
            }
        }
    }

    // All state; callers hold Sync while they read or change it.
    public partial class World
    {
        public const int Protocol = 19;
        // What logins must carry, and how many servers the list names: both set from the command line.
        public int LoginProtocol = Protocol;
        public int ListedServers = int.MaxValue;
        // The level new accounts start at (set from the command line; the clan button shows from level 5).
        public int StartLevel = 1;

        public readonly object Sync = new object();
        public readonly List<GameServerInfo> Servers = new List<GameServerInfo>();
        public readonly List<Room> Rooms = new List<Room>();
        public readonly Dictionary<string, Account> AccountsByToken = new Dictionary<string, Account>();
        public readonly Dictionary<int, Account> AccountsById = new Dictionary<int, Account>();
        private int _nextPlayerId = 1;

        public World()
        {
            var roomId = 1;
            foreach (var (id, cluster) in new[] { (1, "eu"), (2, "ru") })
            {
                var server = new GameServerInfo { Id = id, Cluster = cluster };
                Servers.Add(server);
                Rooms.Add(new Room(roomId++, server, RoomType.FFA));
                Rooms.Add(new Room(roomId++, server, RoomType.Team));
            }
        }

        public Account GetOrCreateAccount(string accessToken)
        {
            if (!AccountsByToken.TryGetValue(accessToken, out var account))
            {
                account = new Account { Id = _nextPlayerId++, AccessToken = accessToken, Level = StartLevel,
                    Exp = StartLevel > 1 ? Room.LevelEnd(StartLevel - 1) : 0 };
                AccountsByToken.Add(accessToken, account);
                AccountsById.Add(account.Id, account);
            }
            return account;
        }

        // Of the server's rooms: the desired room when it exists, else the first room of the type, else the first room.
        public Room FindRoom(GameServerInfo server, int desiredRoom, RoomType type)
        {
            var rooms = Rooms.Where(r => r.Server == server).ToList();
            return rooms.FirstOrDefault(r => r.Id == desiredRoom)
                ?? rooms.FirstOrDefault(r => r.Type == type)
                ?? rooms[0];
        }

        public void Join(Player player, Room room)
        {
            player.Room = room;
            room.Players.Add(player);
        }

        // Takes the player out of its room with its objects, telling the others when it was playing.
        public void Leave(Player player)
        {
            var room = player.Room;
            if (room == null)
                return;
            room.Players.Remove(player);
            player.Room = null;
            var own = room.Objects.Values.Where(o => o.Owner == player.Id).Select(o => o.Id).ToList();
            foreach (var id in own)
                room.Objects.Remove(id);
            if (own.Count > 0)
                room.Broadcast(Packets.RemoveObject(own), null);
            if (player.Playing)
                room.Broadcast(Packets.PlayerDisconnected(player.Id), null);
            player.Playing = false;
        }
    }
}

namespace GameServer
{
    public class ShopGood
    {
        public GoodType Type;
        public int GoodId;
        public int Price;
        public int Amount;
        public int Time;
        public int Percent;
    }

    public static partial class Shop
    {
        // Smile ids are the client's MassSkin values, coin packs its CoinsShopType, boosts BoostType.
        public static readonly ShopGood[] Catalogue =
        {
            new ShopGood { Type = GoodType.Skin, GoodId = 1, Price = 200, Time = 86400 },
            new ShopGood { Type = GoodType.Skin, GoodId = 2, Price = 300, Time = 86400 },
            new ShopGood { Type = GoodType.Skin, GoodId = 3, Price = 400, Time = 86400 },
            new ShopGood { Type = GoodType.Smile, GoodId = 1, Price = 10, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 2, Price = 10, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 3, Price = 15, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 4, Price = 15, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 5, Price = 20, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 6, Price = 20, Amount = 5 },
            new ShopGood { Type = GoodType.Smile, GoodId = 7, Price = 150, Amount = 5 },
            new ShopGood { Type = GoodType.Boost, GoodId = (int) BoostType.Mass, Price = 50, Amount = 50, Time = 600 },
            new ShopGood { Type = GoodType.Boost, GoodId = (int) BoostType.Union, Price = 50, Percent = 20, Time = 600 },
            new ShopGood { Type = GoodType.Boost, GoodId = (int) BoostType.ShowMass, Price = 30, Time = 600 },
            new ShopGood { Type = GoodType.Coins, GoodId = 0, Amount = 500 },
            new ShopGood { Type = GoodType.Coins, GoodId = 1, Amount = 1500 },
            new ShopGood { Type = GoodType.CoinsVideo, GoodId = 0, Amount = 20 }
        };

        public static ShopGood Find(GoodType type, int goodId)
        {
            foreach (var good in Catalogue)
            {
                if (good.Type == type && good.GoodId == goodId)
                    return good;
            }
            return null;
        }
    }
}
