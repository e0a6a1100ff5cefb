// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. It initialises with the products the game adds, sells nothing and holds no receipts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IGooglePlayStoreExtensions : IStoreExtension
    {
        Dictionary<string, string> GetProductJSONDictionary();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return s_instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, id, type));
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

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        // No store answers here, so there is no localized price: the game keeps the prices of its own tables.
        public string localizedPriceString { get { return string.Empty; } }
        public string localizedTitle { get { return string.Empty; } }
        public string localizedDescription { get { return string.Empty; } }
        public string isoCurrencyCode { get { return string.Empty; } }
        public decimal localizedPrice { get { return 0m; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get { return null; } }
        public string receipt { get { return null; } }
    }

    public class ProductCollection
    {
        readonly Product[] m_products;

        internal ProductCollection(Product[] products) { m_products = products; }

        public Product[] all { get { return m_products; } }

        public Product WithID(string id) { return m_products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new UnpaidStore(listener, builder.Products.Select(d => new Product(d)).ToArray());
            listener.OnInitialized(store, store);
        }
    }

    // The store behind Initialize: every purchase fails as unavailable, restores find nothing, and no receipt is ever given.
    class UnpaidStore : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
    {
        readonly IStoreListener m_listener;

        public UnpaidStore(IStoreListener listener, Product[] all)
        {
            m_listener = listener;
            products = new ProductCollection(all);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product, string payload)
        {
            m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { errorCallback(); }

        public void RestoreTransactions(Action<bool> callback) { callback(false); }

        public Dictionary<string, string> GetProductJSONDictionary() { return new Dictionary<string, string>(); }
    }

    public class AppleAppStore { public const string Name = "AppleAppStore"; }
    public class GooglePlay { public const string Name = "GooglePlay"; }
    public class AmazonApps { public const string Name = "AmazonAppStore"; }
    public class MacAppStore { public const string Name = "MacAppStore"; }

    public static class MiniJson
    {
        public static object JsonDecode(string json) { return JsonObjects.Parse(json); }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
