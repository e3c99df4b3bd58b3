// Stand-in for UnityEngine.Purchasing: a store whose purchases fail as unpaid unless a test sets StandardPurchasingModule.TestPaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule
    {
        public static bool TestPaid;

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            _byStore[store] = id;
        }

        internal string ForStore(string store)
        {
            string id;
            return _byStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _byStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the GooglePlay entry of the store ids counts; without one the product id is
            // used.
            var storeId = storeIDs?.ForStore(Store.Name) ?? id;
            Products.Add(new Product(new ProductDefinition(id, storeId, type)));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // Every product gets price $0.99 and its id as title instead of store metadata.
            metadata = new ProductMetadata
            {
                localizedPriceString = "$0.99",
                localizedTitle = definition.id,
                localizedDescription = string.Empty
            };
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Calls OnInitialized at once and never reports failure, whereas Unity initializes
        /// asynchronously.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.Products.ToArray());
            listener.OnInitialized(store, store);
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public const string Name = "GooglePlay";

        private readonly IStoreListener _listener;

        public Store(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(string productId)
        {
            var product = products.all.FirstOrDefault(p => p.definition.id == productId);
            var context = SynchronizationContext.Current;
            // An unknown product fails as well, reported with a null product.
            if (product == null || !StandardPurchasingModule.TestPaid)
            {
                BestHTTP.MainThread.Post(context, () => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }

            var order = "GPA." + Guid.NewGuid().ToString("N");
            var json = JsonConvert.SerializeObject(new
            {
                orderId = order,
                productId = product.definition.storeSpecificId,
                purchaseToken = Guid.NewGuid().ToString("N")
            });
            var payload = JsonConvert.SerializeObject(new { json, signature = "test" });
            product.transactionID = order;
            // The receipt mimics Google Play's layout but its signature is the fixed text test.
            product.receipt = JsonConvert.SerializeObject(new { Store = Name, TransactionID = order, Payload = payload });
            BestHTTP.MainThread.Post(context, () => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            // Only consumables lose their receipt here, so a non-consumable keeps hasReceipt true
            // after confirming.
            if (product.definition.type == ProductType.Consumable)
            {
                product.receipt = null;
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            // Casts the store itself, so asking for any extension but IAppleExtensions throws an
            // invalid cast.
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // Restores nothing and always reports success at once.
            callback?.Invoke(true);
        }
    }
}
