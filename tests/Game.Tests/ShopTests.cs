/*
 * Tests for the shop. Each end-to-end test starts a GameRun, feeds the player a script of wait,
 * call, click, type and show commands, and asserts on the printed output. Play prepends the prefs
 * and the Open script, and appends quit. The rule tests build shop components directly, reach
 * private members by reflection and advance the game with Engine.Frame.
 * StandardPurchasingModule.TestPaid, SettingsManager.userAccessToken and the
 * SynchronizationContext are static state that a test changes, so each test sets them back before
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.Network;
using Battle.Skins;
using Managers;
using Network;
using Network.Models;
using Red;
using UI.Windows.ShopWindow;
using UI.Windows.ShopWindow.Shop;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Issue: the shop. Job tests run the server stand-in and a player; rule tests call the classes.</summary>
public class ShopTests
{
    /// <summary>
    /// Prefs JSON that marks the tutorial complete, so the player starts without it.
    /// </summary>
    const string Done = "{\"ints\":{\"TutorialComplete\":1}}";
    /// <summary>
    /// Opens the shop from the start panel and lets it settle; every Play script runs after this,
    /// with the shop window already open.
    /// </summary>
    const string Open = "wait 4\ncall GameStartPanel ShopClick\nwait 0.5\n";

    /// <summary>
    /// Counts literal, non-overlapping occurrences; Regex.Escape makes characters such as "(" or
    /// "." match themselves.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    static string Play(string script)
    {
        // Each call gets its own GameRun and disposes it, so no two Play calls share a player or a
        // server.
        using var run = new GameRun();
        run.Prefs("p", Done);
        return run.Play("p", Open + script + "quit\n");
    }

    /// <summary>
    /// Calls Engine.Frame every 10 ms until done returns true or the timeout passes. It never fails
    /// on timeout; the caller's asserts do. RunFrames(() =&gt; false, 1) simply runs frames for
    /// about one second.
    /// </summary>
    static void RunFrames(Func<bool> done, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            Engine.Frame();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void TheShopOpensFromTheStartPanelAndSwitchesItsFourTabs()
    {
        var output = Play("show ShopWindow\nclick TabsRoot/Smiles\nshow ShopWindow\nclick TabsRoot/Boosts\nshow ShopWindow\n" +
                          "click TabsRoot/Coins\nshow ShopWindow\nclick TabsRoot/Skins\nshow ShopWindow\n");
        // Splitting on the echoed command and dropping the first piece leaves one section per
        // show, in script order: the opening Skins tab, then Smiles, Boosts, Coins and Skins
        // again.
        var shown = output.Split("> show ShopWindow").Skip(1).ToArray();
        var pages = new[] { "SkinsPage", "SmilesPage", "BoostsPage", "CoinsPage", "SkinsPage" };
        for (var i = 0; i < pages.Length; i++)
            Assert.Equal(new[] { pages[i] }, Regex.Matches(shown[i], @"\w+Page\b").Select(m => m.Value).ToArray());
        // A name from the page's items is also checked in each of the first four sections.
        Assert.Contains("Watermelon", shown[0]);
        Assert.Contains("Angry", shown[1]);
        Assert.Contains("ShowMass", shown[2]);
        Assert.Contains("MEDIUM_PACK", shown[3]);
    }

    [Fact]
    public void BuyingASmileAndABoostSpendsCoinsAndWhatCostsMoreCannotBeClicked()
    {
        var output = Play("show coinsText\nclick TabsRoot/Smiles\nshow SmilesPage/Angry\ncall SmilesPage/Smile Click\nwait 0.5\n" +
                          "show SmilesPage/Smile\nclick TabsRoot/Boosts\ncall BoostsPage/Mass Click\nwait 0.5\nshow BoostsPage\nshow coinsText\n");
        // The account starts with 100 coins.
        Assert.Contains("coinsText \"100\"", output);
        // Angry costs 150, more than the 100 coins, so its BuyButton prints as off.
        Assert.Matches("Angry\\n.*\\n.*\\n  BuyButton \\[button off\\]\\n  PriceText \"150\"", output);
        Assert.Matches("Smile\\n  countText \"x5\"\\n  currentCountText \"5\"", output);
        // The boost has just started, so the remaining time prints as 10m or, after rounding down,
        // 9m.
        Assert.Matches("Mass\\n.*\\n\\s+infoButton\\n\\s+timeText \"(10|9)m\"", output);
        Assert.Matches("Union\\n.*\\n.*\\n\\s+BuyButton \\[button off\\]", output);
        Assert.Matches("ShowMass\\n.*\\n.*\\n\\s+BuyButton \\[button\\]", output);
        // 100 - 40 = 60 coins spent on the smile and the Mass boost together; with 40 left, Union
        // is off and ShowMass stays clickable.
        Assert.Contains("coinsText \"40\"", output);
    }

    [Fact]
    public void BoostsOpenedBeforeTheShopDataArrivesDescribeItsAmounts()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // Unlike Open, the script waits only 0.3 s before clicking Boosts and then waits 4 s, so
        // the shop data arrives while the page is already open.
        var output = run.Play("p", "call GameStartPanel ShopClick\nwait 0.3\nclick TabsRoot/Boosts\nwait 4\nshow BoostsPage\nquit\n");
        Assert.Contains("description \"Start with 50 extra mass\"", output);
        Assert.Contains("description \"Merge cells 20% faster\"", output);
    }

    [Fact]
    public void WatchingAVideoPaysCoinsAndCountsTheVideosDown()
    {
        // One watch clicks the video item and waits for the rewarded ad.
        const string watch = "call CoinsPage/Video Click\nwait 0.5\n";
        var output = Play("click TabsRoot/Coins\nshow CoinsPage/Video\n" + watch + "show CoinsPage/Video\nshow coinsText\n" +
                          watch + watch + watch + watch + "show CoinsPage/Video\n");
        Assert.Contains("Ad shown: rewardedVideo", output);
        // Before any watch, 5 videos are left and each pays 20 coins.
        Assert.Contains("leftText \"Videos left today: 5\"\n  coinsRewardText \"x20\"", output);
        Assert.Contains("leftText \"Videos left today: 4\"", output);
        // One watch: 100 + 20 = 120 coins.
        Assert.Contains("coinsText \"120\"", output);
        // None left: the button is off.
        var last = output.Substring(output.LastIndexOf("> show CoinsPage/Video"));
        Assert.Contains("leftText \"Videos left today: 0\"", last);
        Assert.Contains("BuyButton [button off]", last);
    }

    [Fact]
    public void ALockedSkinIsUnlockedByAVideoAndTheChosenSkinIsPlayedAndKept()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // Moon is clicked twice. The first click unlocks it through an ad, the second selects it,
        // and then a round is started so the skin is played.
        var output = run.Play("p", Open + "show skinsPanel/Moon\nclick skinsPanel/Moon\nwait 0.5\nclick skinsPanel/Default\nshow skinsPanel/Default\n" +
                                   "click skinsPanel/Moon\nshow skinsPanel/Moon\ncall ShopWindow Close\ncall GameStartPanel OnPlayClick\nwait 1\nquit\n");
        Assert.Contains("Moon\n  nameText \"Moon\"\n  SelectableImage\n  LockImage", output);
        // Exactly one ad: the second click on the unlocked Moon shows none.
        Assert.Equal(1, Count(output, "Ad shown: rewardedVideo"));
        Assert.Contains("Default\n  nameText \"Classic\"\n  SelectableImage\n    selectFrame", output);
        Assert.Contains("Moon\n  nameText \"Moon\"\n  SelectableImage\n    selectFrame\n  LockImage", output);
        // The server keeps the skin last played with: the next start selects it.
        Assert.Contains("Moon\n    nameText \"Moon\"\n    SelectableImage\n      selectFrame", run.Play("p", Open + "show skinsPanel\nquit\n"));
    }

    [Fact]
    public void TheChosenBackgroundIsShownAndKeptForTheNextStart()
    {
        using var run = new GameRun();
        run.Prefs("p", Done);
        // Both Play calls use the same GameRun and prefs, so the second start sees what the first
        // one chose.
        Assert.Contains("Space\n  backSelectFrame", run.Play("p", Open + "click skinsPanel/Space\nshow skinsPanel/Space\nquit\n"));
        Assert.Contains("Space\n  backSelectFrame", run.Play("p", Open + "show skinsPanel/Space\nquit\n"));
    }

    [Fact]
    public void StorePurchasesFailUnpaidAndGrantNothing()
    {
        // With TestPaid false, both the coin pack and the skins purchase go to the store and are
        // refused.
        var output = Play("click TabsRoot/Coins\ncall CoinsPage/SMALL_PACK Click\nwait 0.5\nclick TabsRoot/Skins\nclick skinsPanel/buyButton\nwait 0.5\n" +
                          "show coinsText\nshow skinsPanel/buyButton\nshow LoadingPopup\n");
        // One failure for each of the two attempts.
        Assert.Equal(2, Count(output, "IAP purchase failed"));
        // The coins stay at 100, the skins button stays clickable and the loading popup is closed
        // again.
        Assert.Contains("coinsText \"100\"", output);
        Assert.Contains("buyButton [button]", output);
        Assert.Contains("error: LoadingPopup is not active", output);
    }

    // The paid branch: a test's own call makes the store stand-in pay; the game's network manager
    // talks to the server stand-in over TCP.
    [Fact]
    public void APaidPurchaseIsConfirmedByTheServerAndGrantedAndOwnedOnesAreSentAgainAfterLogin()
    {
        using var run = new GameRun();
        // The NetworkManager runs in the test process against the run's TCP port, logged in as
        // account "shop-paid-a".
        var (manager, purchases) = Connect(run.TcpPort, "shop-paid-a");
        var infos = new List<MyPlayerInfo>();
        var results = new List<SyncInAppResult>();
        // Records every account packet and every purchase result the client receives, in order.
        manager.AddPacketHook(p => { if (p is MyPlayerInfo i) infos.Add(i); if (p is SyncInAppResult r) results.Add(r); });
        PurchaseManager.PurchaseResult? result = null;
        // TestPaid is static and makes every store purchase succeed; the finally block resets it
        // so later tests see unpaid purchases.
        StandardPurchasingModule.TestPaid = true;
        try
        {
            purchases.BuyCoins(CoinsShopType.SMALL_PACK, r => result = r);
            // The purchase is done once an account packet arrives.
            RunFrames(() => infos.Count > 0);
            Assert.Equal(PurchaseManager.PurchaseResult.Success, result);
            // A fresh account has 100 coins (see the last assert), so the small pack adds 500.
            Assert.Equal(600, infos.Last().coins);

            result = null;
            purchases.BuyUnlimitedSkins(r => result = r);
            // The second account packet follows the skins purchase.
            RunFrames(() => infos.Count > 1);
            Assert.Equal(PurchaseManager.PurchaseResult.Success, result);
            Assert.True(infos.Last().skinsUnlocked);
        }
        finally
        {
            StandardPurchasingModule.TestPaid = false;
        }

        // After the next login (here on another account, as after a new install) the owned skins,
        // and only they, are sent again and restored.
        var order = results.Last().orderId;
        // Reconnecting the same manager with a new token logs into a different account.
        SettingsManager.userAccessToken = "shop-paid-b";
        results.Clear();
        infos.Clear();
        manager.ServerConnect(new ServerConfig { ip = "127.0.0.1", port = run.TcpPort });
        RunFrames(() => infos.Count > 0);
        // Asks the store for owned non-consumables and resends them to the server. The test waits
        // for a second account packet, the first being the one sent at login.
        purchases.SyncNonConsumable();
        RunFrames(() => infos.Count > 1);
        // The token is cleared so later connections do not log in as this account.
        SettingsManager.userAccessToken = "";
        // Single proves the consumable coin pack was not resent.
        var resent = Assert.Single(results);
        Assert.Equal((order, SyncInAppResult.RESULT_SUCCESS, "bacteria.unlimitedskins"), (resent.orderId, resent.result, resent.SKU));
        Assert.True(infos.Last().skinsUnlocked);
        // The new account keeps its starting 100 coins: only the skins were restored.
        Assert.Equal(100, infos.Last().coins);
    }

    /// <summary>
    /// Ensures a LoadingPopup exists, since the purchase flow shows and hides it. Reuses
    /// PurchaseManager.Instance if there is one, then runs one frame so the new components start.
    /// </summary>
    static PurchaseManager Purchases()
    {
        if (LoadingPopup.instance == null)
            new GameObject("LoadingPopup", typeof(RectTransform)).AddComponent<LoadingPopup>();
        var purchases = PurchaseManager.Instance ?? new GameObject("PurchaseManager").AddComponent<PurchaseManager>();
        Engine.Frame();
        return purchases;
    }

    /// <summary>
    /// Creates InfoMessage if missing and drops any existing NetworkManager before adding a new
    /// one. It then connects with the given token and waits until authenticated. The Assert is
    /// needed because RunFrames does not fail on timeout.
    /// </summary>
    static (NetworkManager, PurchaseManager) Connect(int port, string token)
    {
        if (InfoMessage.Instance == null)
            new GameObject("InfoMessage", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(InfoMessage));
        var purchases = Purchases();
        InProcessOrder.DropNetworkManager();
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        SettingsManager.userAccessToken = token;
        manager.ServerConnect(new ServerConfig { ip = "127.0.0.1", port = port });
        RunFrames(NetworkManager.ConnectedAndAuthed);
        Assert.True(NetworkManager.ConnectedAndAuthed());
        // One more second of frames before returning to the caller.
        RunFrames(() => false, 1);
        return (manager, purchases);
    }

    /// <summary>
    /// Adds the component to an inactive object, so Unity does not run Awake or OnEnable until set
    /// has filled in the fields.
    /// </summary>
    static T Item<T>(Action<T> set) where T : ShopItem
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var item = go.AddComponent<T>();
        set(item);
        return item;
    }

    [Fact]
    public void EveryShopItemHasACatalogueEntryAndTakesOnlyItsOwn()
    {
        var items = new List<ShopItem> { Item<VideoShopItem>(_ => { }) };
        // Skip(1) leaves out the first MassSkin value.
        items.AddRange(Enum.GetValues<MassSkin>().Skip(1).Select(s => Item<SkinShopItem>(i => i.skin = s)));
        items.AddRange(Enum.GetValues<BoostType>().Select(b => Item<BoostShopItem>(i => i.boostType = b)));
        items.AddRange(Enum.GetValues<CoinsShopType>().Select(c => Item<CoinsShopItem>(i => i.type = c)));
        // The server catalogue is turned into client entries; GoodType is cast through int between
        // the two enums.
        var entries = GameServer.Shop.Catalogue.Select(g => new ShopEntry { goodType = (GoodType) (int) g.Type, goodId = g.GoodId }).ToArray();
        var filter = typeof(ShopItem).GetMethod("Filter", BindingFlags.NonPublic | BindingFlags.Instance);
        // Filter is private, so it is called by reflection.
        bool Takes(ShopItem item, ShopEntry entry) => (bool) filter.Invoke(item, new object[] { entry });

        foreach (var item in items)
            Assert.Single(entries, e => Takes(item, e));
        foreach (var entry in entries)
            Assert.Equal(entry.goodType == GoodType.Skin ? 0 : 1, items.Count(i => Takes(i, entry)));
    }

    [Fact]
    public void ASmileCanBeBoughtOnlyWithTheCoinsForItsPriceAndBelowTheLimit()
    {
        var account = new ReactiveProperty<AccountInfo>(new AccountInfo { coins = 100 });
        // The wallet's coin count follows the account property, so setting account.Value updates
        // the item.
        var wallet = new CShopWallet { AccountInfo = account, Coins = account.Select(a => a.coins).ToReadOnlyReactiveProperty() };
        var shelf = new CShopShelf();
        var context = new RContainer();
        context.Register(wallet);
        context.Register(shelf);
        var item = Item<SkinShopItem>(i => i.skin = MassSkin.Angry);
        item.gameObject.SetActive(true);
        item.StartConstruct(context);
        // The shelf publishes the Angry smile at price 150, amount 5.
        shelf.Stream.OnNext(new ShopEntry { goodType = GoodType.Smile, goodId = (int) MassSkin.Angry, price = 150, amount = 5 });
        var button = item.GetComponentInChildren<UnityEngine.UI.Button>(true);

        // Replaces the account and reads whether the buy button is clickable.
        bool CanBuy(int coins, int smiles)
        {
            var packet = new MyPlayerInfo { coins = coins };
            packet.smiles[(int) MassSkin.Angry] = smiles;
            account.Value = new AccountInfo(packet);
            return button.interactable;
        }

        // 149 coins is one short of the price.
        Assert.False(CanBuy(149, 0));
        Assert.True(CanBuy(150, 0));
        // With enough coins, buying works up to one below the limit and stops once the limit is
        // reached.
        Assert.True(CanBuy(1000, Config.MASS_SKIN_LIMIT - 1));
        Assert.False(CanBuy(1001, Config.MASS_SKIN_LIMIT));
    }

    [Fact]
    public void BoostsRunForTheirSecondsAndATimedSkinUnlocksOverEightHours()
    {
        var packet = new MyPlayerInfo { massBoostLeft = 600, showMassLeft = 30, selectedSkin = (int) PlayerSkin.Moon };
        packet.skins[(int) PlayerSkin.Earth] = 2 * 3600;
        var info = new AccountInfo(packet);
        Assert.True(info.isMassBoost() && info.isShowMass());
        Assert.False(info.isUnionBoost());
        // The ranges allow for one second passing since the packet was read.
        Assert.InRange(info.GetMassBoostSecondsLeft(), 599, 600);
        Assert.InRange(info.GetShowMassSecondsLeft(), 29, 30);
        Assert.Equal(0, info.GetUnionBoostSecondsLeft());

        // The contract's async init waits for the account contract; the test must not wait for it.
        var context = SynchronizationContext.Current;
        // With no context, the component's async start is not tied to the test's context. The
        // previous context is restored right after.
        SynchronizationContext.SetSynchronizationContext(null);
        if (App.Common.Resolve<CSkinsManager>() == null)
            new GameObject("SkinsManager").AddComponent<SkinsManager>();
        SynchronizationContext.SetSynchronizationContext(context);
        var skins = App.Common.Resolve<CSkinsManager>();
        skins.DataReceivedCommand.Execute(info);
        var earth = skins.Skins[(int) PlayerSkin.Earth];
        Assert.True(earth.IsAvailable && !earth.IsUnlimited);
        // Earth has 2 * 3600 = 7200 s of an 8 h (28800 s) unlock done, so 1 - 7200 / 28800 = 0.75
        // is still locked.
        Assert.InRange(earth.LockPercent, 0.74f, 0.76f);
        Assert.False(skins.Skins[(int) PlayerSkin.Moon].IsAvailable);
        Assert.Equal(1f, skins.Skins[(int) PlayerSkin.Moon].LockPercent);
        // The selected skin is no longer available: the default is current.
        Assert.Equal(PlayerSkin.Default, skins.Current.Value);

        // With skinsUnlocked, every skin is unlimited, so the selected Moon becomes current again.
        skins.DataReceivedCommand.Execute(new AccountInfo(new MyPlayerInfo { skinsUnlocked = true, selectedSkin = (int) PlayerSkin.Moon }));
        Assert.All(skins.Skins.Values, s => Assert.True(s.IsUnlimited));
        Assert.Equal(PlayerSkin.Moon, skins.Current.Value);
    }

    /// <summary>
    /// Keeps the controller from initialization and the bought product. ProcessPurchase returns
    /// Pending, so the listener never completes the purchase itself.
    /// </summary>
    class Listener : IStoreListener
    {
        public IStoreController Controller;
        public Product Bought;
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) => Controller = controller;
        public void OnInitializeFailed(InitializationFailureReason error) { }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { Bought = e.purchasedProduct; return PurchaseProcessingResult.Pending; }
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p) { }
    }

    [Fact]
    public void AStoreReceiptIsParsedAndSentAsTheGooglePlayOrderAndSignature()
    {
        var listener = new Listener();
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct("mass", ProductType.Consumable, new IDs { { "bacteria.massboost", "GooglePlay" } });
        UnityPurchasing.Initialize(listener, builder);
        // TestPaid is on only around this one purchase.
        StandardPurchasingModule.TestPaid = true;
        listener.Controller.InitiatePurchase("mass");
        StandardPurchasingModule.TestPaid = false;
        RunFrames(() => listener.Bought != null, 5);

        var purchase = new GooglePurchase(listener.Bought);
        // The order id is the product's transactionID and the signature is "test".
        Assert.Equal((listener.Bought.transactionID, "bacteria.massboost", "test"), (purchase.orderId, purchase.SKU, purchase.signature));
        var json = Newtonsoft.Json.Linq.JObject.Parse(purchase.originalJson);
        // The original JSON carries the same order id and product id.
        Assert.Equal((purchase.orderId, purchase.SKU), ((string) json["orderId"], (string) json["productId"]));

        var request = new RequestSyncInApp(listener.Bought);
        var size = new PacketSizeCalculator();
        // The first pass measures the packet size; the second writes it into a buffer of that
        // size.
        request.Write(size);
        var stream = new ByteArrayOutputStream(size.PacketSize);
        request.Write(stream);
        // The first two bytes are skipped before reading.
        var wire = new GameServer.WireReader(stream.GetData().Skip(2).ToArray());
        // Expects op 0x0301 and a header value of 0, followed by the original JSON and the
        // signature as two strings in that order.
        Assert.Equal((0x0301, 0, purchase.originalJson, "test"), (wire.Op, (int) wire.H(), wire.U(), wire.U()));
    }

    /// <summary>
    /// Drops every posted callback, so work posted to this context never runs.
    /// </summary>
    class HeldBack : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { }
    }

    [Fact]
    public void APurchaseSucceedsOnlyWhenTheServerConfirmsItAndReportsOnce()
    {
        var purchases = Purchases();
        var results = new List<PurchaseManager.PurchaseResult>();
        // The store's answer is held back, as while a purchase waits for the server's reply.
        SynchronizationContext.SetSynchronizationContext(new HeldBack());
        // The store's answer is held back, so results come only from the SyncInAppResult packets
        // processed below.
        purchases.BuyCoins(CoinsShopType.SMALL_PACK, results.Add);
        new SyncInAppResult { SKU = "bacteria.smallcoinspack", orderId = "a", result = SyncInAppResult.RESULT_WRONG_SIGNATURE }.Process();
        purchases.BuyCoins(CoinsShopType.SMALL_PACK, results.Add);
        new SyncInAppResult { SKU = "bacteria.smallcoinspack", orderId = "b", result = SyncInAppResult.RESULT_SUCCESS }.Process();
        // The same successful order "b" arrives twice, but only one Success is reported.
        new SyncInAppResult { SKU = "bacteria.smallcoinspack", orderId = "b", result = SyncInAppResult.RESULT_SUCCESS }.Process();
        SynchronizationContext.SetSynchronizationContext(null);
        // Wrong signature gives Fail, the confirmed order gives Success, and the duplicate gives
        // nothing.
        Assert.Equal(new[] { PurchaseManager.PurchaseResult.Fail, PurchaseManager.PurchaseResult.Success }, results);

        purchases.BuyUnlimitedSkins(results.Add);
        // With the context cleared, the unpaid store answer runs and reports Fail.
        RunFrames(() => results.Count > 2, 5);
        Assert.Equal(PurchaseManager.PurchaseResult.Fail, results.Last());
        // The loading popup is hidden after the failure.
        Assert.False(LoadingPopup.instance.gameObject.activeSelf);
    }
}
