/*
 * Wraps Unity IAP. Start registers six products with per-store ids and begins initialization, and
 * OnInitialized caches the controller and each product's localized title, price and description. A
 * Buy method stores one callback and starts a purchase. ProcessPurchase sends the product to the
 * game server and returns Pending, so the store keeps the transaction open until
 * RegisterOnServerReply confirms it and passes the result to the callback. SyncNonConsumable sends
 * already-receipted products the same way, once. When the client is not connected, sync packets
 * are queued to be sent on connect.
 */
using System;
using System.Collections.Generic;
using MiriZa.SDK.Core;
using UI.Windows.ShopWindow.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set by the first instance to wake. Any later instance destroys its own GameObject, so
    /// Instance keeps pointing at the first.
    /// </summary>
    private static PurchaseManager _instance;
    public static PurchaseManager Instance => _instance;

    // products
    private static string productUnlimitedSkins = "skins";

    /// <summary>
    /// These are the cross-store ids used as dictionary keys; Start maps each one to its Google
    /// Play and App Store ids.
    /// </summary>
    private static string productMassBoost = "mass";
    private static string productUnionBoost = "union";
    private static string productShowMassBoost = "showmass";
    private static string productCoinsPackSmall = "smallIcons";
    private static string productCoinsPackMedium = "mediumIcons";

    /// <summary>
    /// Keyed by the cross-store id and filled only in OnInitialized. Until the store initializes,
    /// or if it returns no such product, the price getters return null.
    /// </summary>
    private readonly Dictionary<string, string> _productTitle = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _productDesc = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _productPrice = new Dictionary<string, string>();

    /// <summary>
    /// There is one static slot, so a second Buy call before the first one resolves replaces the
    /// callback, and only the newest receives the result.
    /// </summary>
    private static Action<PurchaseResult> _lastCallback = null;
    IStoreController _controller;
    IExtensionProvider _extensions;
    bool _loaded;
    bool _processingPurchase;

    /// <summary>
    /// Holds products sent to the server but not yet confirmed, keyed by transaction id; sending
    /// the same id again replaces its entry.
    /// </summary>
    Dictionary<string, Product> _pendingProducts = new Dictionary<string, Product>();
    /// <summary>
    /// Makes SyncNonConsumable do its work at most once for each loaded store.
    /// </summary>
    bool _syncedWithServer;

    void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("Purchase Manager already loaded...");
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
            Log.Verbose("Purchase Manager loading...");
        }
    }

    void Start()
    {
        // Each AddProduct maps the cross-store id to its per-store ids by store name. Only
        // unlimited skins is NonConsumable; the rest are Consumable.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(productUnlimitedSkins, ProductType.NonConsumable,
            new IDs {{"bacteria.unlimitedskins", "GooglePlay"}, {"unlimitedskins", "AppleAppStore"}});
        builder.AddProduct(productMassBoost, ProductType.Consumable,
            new IDs {{"bacteria.massboost", "GooglePlay"}, {"massboost", "AppleAppStore"}});
        builder.AddProduct(productUnionBoost, ProductType.Consumable,
            new IDs {{"bacteria.unionboost", "GooglePlay"}, {"unionboost", "AppleAppStore"}});
        builder.AddProduct(productShowMassBoost, ProductType.Consumable,
            new IDs {{"bacteria.showmass", "GooglePlay"}, {"showmass", "AppleAppStore"}});
        builder.AddProduct(productCoinsPackSmall, ProductType.Consumable,
            new IDs {{"bacteria.smallcoinspack", "GooglePlay"}, {"smallcoinspack", "AppleAppStore"}});
        builder.AddProduct(productCoinsPackMedium, ProductType.Consumable,
            new IDs {{"bacteria.mediumcoinspack", "GooglePlay"}, {"mediumcoinspack", "AppleAppStore"}});

        // Initialization completes asynchronously. Until OnInitialized runs, _controller is null,
        // and BuySku and Restore dereference the controller and extensions, so buying requires
        // initialization to have succeeded.
        UnityPurchasing.Initialize(this, builder);
    }

    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _loaded = true;
        _controller = controller;
        _extensions = extensions;

        foreach (var product in controller.products.all)
        {
            _productTitle[product.definition.id] = product.metadata.localizedTitle;
            _productPrice[product.definition.id] = product.metadata.localizedPriceString;
            _productDesc[product.definition.id] = product.metadata.localizedDescription;
        }
    }

    public void SyncNonConsumable()
    {
        // Returns before setting the flag when the store is not loaded, so an early call can
        // simply be repeated later.
        if (_syncedWithServer || !_loaded)
            return;

        // The flag is set before the loop, so if an exception occurs partway through, it is logged
        // and the sync is not retried.
        _syncedWithServer = true;

        try
        {
            foreach (var product in _controller.products.all)
            {
                // Every product holding a receipt is sent, whatever its type, each through
                // RegisterOnServer.
                if (product.hasReceipt)
                {
                    Debug.Log("Sync NonConsumable: " + product.definition.id);
                    RegisterOnServer(product);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// After a failure _loaded stays false, so SyncNonConsumable does nothing and every price
    /// getter returns null.
    /// </summary>
    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("IAP Init failed");
    }

    /// <summary>
    /// Returning Pending leaves the transaction open in the store until ConfirmPendingPurchase is
    /// called from RegisterOnServerReply; the callback is not invoked here.
    /// </summary>
    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
    {
        _processingPurchase = false;
        RegisterOnServer(e.purchasedProduct);
        return PurchaseProcessingResult.Pending;
    }

    void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.LogWarning("IAP purchase failed");
        _processingPurchase = false;
        CallBack(PurchaseResult.Fail);
    }

    /// <summary>
    /// LoadingPopup.Hide runs even when no callback is set. Clearing the slot afterwards means a
    /// later server reply with no new Buy call invokes nothing.
    /// </summary>
    private void CallBack(PurchaseResult result)
    {
        LoadingPopup.Hide();
        if (_lastCallback != null)
            _lastCallback(result);
        _lastCallback = null;
    }

    #region Buy

    public void BuyUnlimitedSkins(Action<PurchaseResult> callback)
    {
        _lastCallback = callback;
        BuySku(productUnlimitedSkins);
    }

    /// <summary>
    /// The callback is stored before the type is checked. With an unknown type no purchase starts,
    /// but that callback still receives whatever result CallBack reports next.
    /// </summary>
    public void BuyBoost(BoostType type, Action<PurchaseResult> callback)
    {
        _lastCallback = callback;

        // find sku for type
        string sku = null;
        switch (type)
        {
            case BoostType.Mass:
                sku = productMassBoost;
                break;
            case BoostType.Union:
                sku = productUnionBoost;
                break;
            case BoostType.ShowMass:
                sku = productShowMassBoost;
                break;
            default:
                Debug.LogError("Unknown boost type: " + type);
                return;
        }

        BuySku(sku);
    }

    public void BuyCoins(CoinsShopType type, Action<PurchaseResult> callback)
    {
        _lastCallback = callback;

        // find sku for type
        string sku = null;
        switch (type)
        {
            case CoinsShopType.SMALL_PACK:
                sku = productCoinsPackSmall;
                break;
            case CoinsShopType.MEDIUM_PACK:
                sku = productCoinsPackMedium;
                break;
            default:
                Debug.LogError("Unknown coins type: " + type);
                return;
        }

        BuySku(sku);
    }

    #endregion

    /// <summary>
    /// Shows the loading popup; CallBack hides it when the server replies or the store reports
    /// failure.
    /// </summary>
    private void BuySku(string sku)
    {
        _processingPurchase = true;
        LoadingPopup.Show();
        _controller.InitiatePurchase(sku);
    }

    #region Getters

    public string GetUnlimPrice()
    {
        if (_productPrice.ContainsKey(productUnlimitedSkins))
            return _productPrice[productUnlimitedSkins];
        return null;
    }

    /// <summary>
    /// Returns null both for a type with no product and for prices not loaded yet. For example,
    /// Mass looks up "mass" in _productPrice.
    /// </summary>
    public string GetBoostPrice(BoostType boostType)
    {
        string sku = null;
        switch (boostType)
        {
            case BoostType.Mass:
                sku = productMassBoost;
                break;
            case BoostType.Union:
                sku = productUnionBoost;
                break;
            case BoostType.ShowMass:
                sku = productShowMassBoost;
                break;
            default:
                return null;
        }

        if (_productPrice.ContainsKey(sku))
            return _productPrice[sku];

        return null;
    }

    public string GetCoinsPrice(CoinsShopType type)
    {
        string sku = null;
        switch (type)
        {
            case CoinsShopType.SMALL_PACK:
                sku = productCoinsPackSmall;
                break;
            case CoinsShopType.MEDIUM_PACK:
                sku = productCoinsPackMedium;
                break;
            default:
                return null;
        }

        if (_productPrice.ContainsKey(sku))
            return _productPrice[sku];

        return null;
    }

    #endregion

    #region networkSync

    /// <summary>
    /// The product is stored before sending so the reply can find it by transaction id. When not
    /// connected and authenticated, GameBoard queues the packet to send on the next connection.
    /// </summary>
    private void RegisterOnServer(Product product)
    {
        _pendingProducts[product.transactionID] = product;
        var packet = new RequestSyncInApp(product);
        if (NetworkManager.ConnectedAndAuthed())
        {
            Debug.Log("Sending purchase sync SKU:" + product.definition.id + " order:" + product.transactionID);
            NetworkManager.Instance.SendPacket(packet);
        }
        else
        {
            Debug.Log("Scheduling purchase sync SKU:" + product.definition.id + " order:" + product.transactionID);
            GameBoard.Instance.ScheduleOnConnect(packet);
        }
    }

    /// <summary>
    /// The entry is removed whether or not it existed. A known order is confirmed with the store
    /// even when success is false. An unknown or already handled id confirms nothing, but still
    /// reports its result to the current callback.
    /// </summary>
    public void RegisterOnServerReply(string orderId, string SKU, bool success)
    {
        // find order in pending
        var order = _pendingProducts.GetOrDefault(orderId);
        _pendingProducts.Remove(orderId);

        if (order != null)
            _controller.ConfirmPendingPurchase(order);

        if (success)
            CallBack(PurchaseResult.Success);
        else
            CallBack(PurchaseResult.Fail);
    }

    #endregion

    /// <summary>
    /// Uses the Apple extension to restore earlier transactions; the completion handler only hides
    /// the popup and ignores its result flag.
    /// </summary>
    public void Restore()
    {
        LoadingPopup.Show();
        _extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
        {
            LoadingPopup.Hide();
        });
    }

    #region nested

    public enum PurchaseResult
    {
        Fail,
        Success,
        Delayed
    }

    #endregion
}
