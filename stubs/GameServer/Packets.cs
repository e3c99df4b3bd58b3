// Game-server stand-in: builds the frames the server sends, in the field order the client reads them.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Packets
    {
        private const int SpawnChunk = 2000;

        public static byte[] Key(int randomInt)
        {
            return new WireWriter(Op.Key).D(randomInt).D(0).D(0).D(0).ToFrame();
        }

        public static byte[] AuthLoginResult(int result, int playerId)
        {
            return new WireWriter(Op.AuthLoginResult).D(result).D(playerId).ToFrame();
        }

        public static byte[] MyPlayerInfo(Account a)
        {
            var w = new WireWriter(Op.MyPlayerInfo).D(a.Coins);
            w.H(a.Smiles.Count);
            foreach (var smile in a.Smiles)
                w.H(smile.Key).H(smile.Value);
            w.C(a.SkinsUnlocked ? 1 : 0);
            w.H(a.Skins.Count);
            foreach (var skin in a.Skins)
                w.H(skin.Key).D(Account.SecondsUntil(skin.Value));
            w.C(a.VideosLeft);
            w.D(a.SecondsLeft(BoostType.Mass)).D(a.SecondsLeft(BoostType.Union));
            w.D(a.SelectedSkin);
            w.D(a.SecondsLeft(BoostType.ShowMass));
            w.D(a.Level).Q(a.Exp).U(a.Nick).D(a.ClanId).D(a.ClanPerms);
            return w.ToFrame();
        }

        // {"<goodTypeId>":{"<goodId>":{goodTypeId, price, amount, time, percent, goodId}}}
        public static byte[] ShopInfo(IEnumerable<ShopGood> goods)
        {
            var json = new JsonObject();
            foreach (var good in goods)
            {
                var typeKey = ((int) good.Type).ToString();
                if (json[typeKey] == null)
                    json[typeKey] = new JsonObject();
                json[typeKey][good.GoodId.ToString()] = new JsonObject
                {
                    ["goodTypeId"] = (int) good.Type,
                    ["price"] = good.Price,
                    ["amount"] = good.Amount,
                    ["time"] = good.Time,
                    ["percent"] = good.Percent,
                    ["goodId"] = good.GoodId
                };
            }
            return new WireWriter(Op.ShopInfo).U(json.ToJsonString()).ToFrame();
        }

        public static byte[] GameAccountInfo(Account a)
        {
            var w = new WireWriter(Op.GameAccountInfo).C(a.Linked.Count);
            foreach (var linked in a.Linked.Values)
                w.C(linked.Social).A(linked.UserId).U(linked.Name);
            return w.ToFrame();
        }

        public static byte[] SendMessage(string text)
        {
            return new WireWriter(Op.SendMessage).U(text).ToFrame();
        }

        public static byte[] RoomJoined(Room room)
        {
            return new WireWriter(Op.RoomJoined).D(room.Id).D((int) room.Type).D(Room.BoardSize).ToFrame();
        }

        public static byte[] PlayerConnected(Player p)
        {
            return new WireWriter(Op.PlayerConnected)
                .D(p.Id).U(p.Name).D(p.Skin).D(p.Material).Col(p.R, p.G, p.B)
                .H(p.Account.Level).C(p.Team).D(p.Account.ClanId).U(p.ClanTag)
                .ToFrame();
        }

        public static byte[] PlayerDisconnected(int playerId)
        {
            return new WireWriter(Op.PlayerDisconnected).D(playerId).ToFrame();
        }

        // One frame per SpawnChunk objects, so a frame stays under the 64 KB limit.
        public static List<byte[]> SpawnObjects(IReadOnlyList<BattleObject> objects, bool withInertia)
        {
            var frames = new List<byte[]>();
            for (var start = 0; start < objects.Count || start == 0; start += SpawnChunk)
            {
                var count = System.Math.Min(SpawnChunk, objects.Count - start);
                var w = new WireWriter(Op.SpawnObjects).C(withInertia ? 1 : 0).H(count);
                for (var i = start; i < start + count; i++)
                {
                    var o = objects[i];
                    w.C((int) o.Type);
                    if (o.Type == BattleObjectType.Blob)
                        w.D(o.Owner).Col(o.R, o.G, o.B).C(o.Skin).C(o.Material);
                    else if (o.Type == BattleObjectType.Mass)
                        w.D(o.Owner).Col(o.R, o.G, o.B).C(o.Skin);
                    w.D(o.Id).H((int) o.Mass).HF(o.X).HF(o.Y);
                    if (withInertia)
                        w.HF(o.VX).HF(o.VY);
                }
                frames.Add(w.ToFrame());
            }
            return frames;
        }

        public static byte[] RoomJoinEnd()
        {
            return new WireWriter(Op.RoomJoinEnd).ToFrame();
        }

        public static byte[] RemoveObject(IReadOnlyList<int> ids)
        {
            var w = new WireWriter(Op.RemoveObject).H(ids.Count);
            foreach (var id in ids)
                w.D(id);
            return w.ToFrame();
        }

        public static byte[] Pong()
        {
            return new WireWriter(Op.Pong).ToFrame();
        }
    }
}
