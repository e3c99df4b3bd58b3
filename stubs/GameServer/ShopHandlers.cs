// Game-server stand-in: the shop: coin buys (RequestBuy), video rewards and the store receipts (RequestSyncInApp).
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Op
    {
        // Client -> server
        public const int RequestBuy = 0x0105;
        public const int RequestSyncInApp = 0x0301;

        // Server -> client
        public const int SyncInAppResult = 0x0302;
    }

    public static partial class Shop
    {
        // The client's PlayerSkin ids are 1..7 (0 is the free default); Config.UNLOCK_TIME is the video unlock.
        public const int MaxSkinId = 7;
        public const int VideoUnlockSeconds = 8 * 3600;
        // Config.MASS_SKIN_LIMIT: the client stops offering a smile at this count.
        public const int SmileLimit = 150;
        // A store boost is the "week" boost of the shop texts.
        public const int StoreBoostSeconds = 7 * 86400;
        // Only receipts the store stand-in makes under StandardPurchasingModule.TestPaid carry this signature.
        public const string TestSignature = "test";
        public const int SyncOk = 0;
        public const int SyncBadSignature = 1;

        // Applies one store product (store id with or without the "bacteria." prefix); false when unknown.
        public static bool GrantProduct(Account account, string productId)
        {
            var id = productId.StartsWith("bacteria.", StringComparison.Ordinal) ? productId.Substring(9) : productId;
            switch (id)
            {
                case "unlimitedskins":
                    account.SkinsUnlocked = true;
                    return true;
                case "smallcoinspack":
                    return GrantCoinsPack(account, 0);
                case "mediumcoinspack":
                    return GrantCoinsPack(account, 1);
                case "massboost":
                    AddBoost(account, BoostType.Mass, StoreBoostSeconds);
                    return true;
                case "unionboost":
                    AddBoost(account, BoostType.Union, StoreBoostSeconds);
                    return true;
                case "showmass":
                    AddBoost(account, BoostType.ShowMass, StoreBoostSeconds);
                    return true;
                default:
                    return false;
            }
        }

        private static bool GrantCoinsPack(Account account, int packId)
        {
            var good = Find(GoodType.Coins, packId);
            if (good == null)
                return false;
            account.Coins += good.Amount;
            return true;
        }

        public static void AddBoost(Account account, BoostType boost, int seconds)
        {
            var now = DateTime.UtcNow;
            var from = account.Boosts.TryGetValue(boost, out var until) && until > now ? until : now;
            account.Boosts[boost] = from.AddSeconds(seconds);
        }
    }

    public partial class World
    {
        // Store order ids already granted, to any account.
        public readonly HashSet<string> GrantedOrders = new HashSet<string>();
    }

    public static partial class Packets
    {
        public static byte[] SyncInAppResult(string sku, string orderId, int result)
        {
            return new WireWriter(Op.SyncInAppResult).U(sku).U(orderId).D(result).ToFrame();
        }
    }

    public partial class GameSession
    {
        // 01 05: C GoodType, then D id for Skin/Smile/Boost. A refused buy changes nothing and sends nothing.
        private void OnRequestBuy(WireReader r)
        {
            var type = (GoodType) r.C();
            var id = type == GoodType.Skin || type == GoodType.Smile || type == GoodType.Boost ? r.D() : 0;
            var account = _player.Account;
            if (!Buy(account, type, id))
            {
                Console.WriteLine("GameServer: player " + _player.Id + " buy " + type + " " + id + " refused");
                return;
            }
            Send(Packets.MyPlayerInfo(account));
        }

        private static bool Buy(Account account, GoodType type, int id)
        {
            switch (type)
            {
                case GoodType.Skin:
                {
                    // The client sends this after a watched video (SkinsManager.SelectSkin): no coins, eight hours.
                    if (id < 1 || id > Shop.MaxSkinId)
                        return false;
                    if (!account.SkinsUnlocked)
                    {
                        var until = DateTime.UtcNow.AddSeconds(Shop.VideoUnlockSeconds);
                        if (!account.Skins.TryGetValue(id, out var current) || current < until)
                            account.Skins[id] = until;
                    }
                    return true;
                }
                case GoodType.Smile:
                {
                    var good = Shop.Find(GoodType.Smile, id);
                    account.Smiles.TryGetValue(id, out var count);
                    if (good == null || account.Coins < good.Price || count >= Shop.SmileLimit)
                        return false;
                    account.Coins -= good.Price;
                    account.Smiles[id] = count + good.Amount;
                    return true;
                }
                case GoodType.Boost:
                {
                    var good = Shop.Find(GoodType.Boost, id);
                    if (good == null || account.Coins < good.Price)
                        return false;
                    account.Coins -= good.Price;
                    Shop.AddBoost(account, (BoostType) id, good.Time);
                    return true;
                }
                case GoodType.CoinsVideo:
                {
                    var good = Shop.Find(GoodType.CoinsVideo, 0);
                    if (good == null || account.VideosLeft <= 0)
                        return false;
                    account.VideosLeft--;
                    account.Coins += good.Amount;
                    return true;
                }
                default:
                    // Coin packs come only through the store (RequestSyncInApp).
                    return false;
            }
        }

        // 03 01: H system (0 Android: U json, U signature; 3 iOS: U json).
        private void OnRequestSyncInApp(WireReader r)
        {
            var system = r.H();
            string json;
            string signature = null;
            if (system == 0)
            {
                json = r.U();
                signature = r.U();
            }
            else if (system == 3)
            {
                json = r.U();
            }
            else
            {
                Console.WriteLine("GameServer: unknown in-app system " + system);
                return;
            }

            string orderId = "";
            string sku = "";
            try
            {
                var receipt = JsonNode.Parse(json);
                orderId = (string) receipt?["orderId"] ?? "";
                sku = (string) receipt?["productId"] ?? "";
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
            }

            var account = _player.Account;
            // Nothing can be paid for real here: only the store stand-in's test receipts count.
            if (system != 0 || signature != Shop.TestSignature || orderId.Length == 0)
            {
                Send(Packets.SyncInAppResult(sku, orderId, Shop.SyncBadSignature));
                return;
            }
            if (_world.GrantedOrders.Contains(orderId))
            {
                Send(Packets.SyncInAppResult(sku, orderId, Shop.SyncOk));
                // An owned purchase sent again after login (e.g. from a new install): the skins, the one
                // non-consumable, come back to this account.
                if (sku.EndsWith("unlimitedskins", StringComparison.Ordinal) && !account.SkinsUnlocked)
                {
                    account.SkinsUnlocked = true;
                    Send(Packets.MyPlayerInfo(account));
                }
                return;
            }
            if (!Shop.GrantProduct(account, sku))
            {
                Console.WriteLine("GameServer: unknown product " + sku);
                Send(Packets.SyncInAppResult(sku, orderId, Shop.SyncBadSignature));
                return;
            }
            _world.GrantedOrders.Add(orderId);
            Console.WriteLine("GameServer: player " + _player.Id + " granted " + sku + " (order " + orderId + ")");
            Send(Packets.SyncInAppResult(sku, orderId, Shop.SyncOk));
            Send(Packets.MyPlayerInfo(account));
        }
    }
}
